/// <summary>
/// Quest lengths from VeryShort 0 to Long 3; Count is 4.
/// </summary>
public enum QuestLengths { VeryShort, Short, Medium, Long, Count };
