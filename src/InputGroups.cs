/// <summary>
/// Action ids of the character's input group read by the HUD.
/// </summary>
public static class InputGroups
{
    public const int UI_Chat = (int)CharacterInput.InputActions.TextChat;
    public const int Action_ShowGameGUI = (int)CharacterInput.InputActions.ShowPlayers;
}
