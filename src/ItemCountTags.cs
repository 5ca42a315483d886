// This enum is not sent by the network. If any value is added, it must be added at the end, so previous values do not change
public enum ItemCountTags { None, Ball }
