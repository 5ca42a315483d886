/// <summary>
/// Chat message sources and levels, numbered from PlayerLocal 0 to PlayerRemote 5.
/// </summary>
public enum ChatMsgType { PlayerLocal, SystemLog, SystemDebug, SystemError, PlayerRemote_Ourselves, PlayerRemote };
