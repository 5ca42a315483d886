/*
 * Waits on the loading screen until the game config and the farm manager are both initialized,
 * then hands off once. A corrupted-data message box is shown first if needed, and Continue then
 * routes to an accepted invite or to the main menu.
 */
using UnityEngine;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;

public class LoadingPlayerScript : MilkPanel
{
    /// <summary>
    /// Guards the one-time handoff, since Update keeps being called afterwards.
    /// </summary>
    private bool switched = false;

    public override void Update()
    {
        if (!switched && Config.GameConfig.Initialized && Logic.Mode.FarmManager.Instance.Initialized)
        {
            switched = true;

            // With corrupted data, Continue runs only from the message box's callback.
            if (Logic.Mode.FarmManager.Instance.DataCorrupted)
            {
                PanelManager.Instance.ShowMessageBox(GameInit.Instance.DataCorruptedPanel, Localization.Get("DataCorruptedTitle"), Localization.Get("DataCorruptedText"), ok => Continue());
                return;
            }

            Continue();
        }
    }

    private void Continue()
    {
        // A game invite is checked before a party invite, and only one of them is handled.
        if (GameInit.Instance.InviteAccepted != null)
        {
            // The invite is used only when it was for the main player; otherwise it is dropped.
            if (GameManager.MainPlayerIndex != null && GameManager.MainPlayerIndex == GameInit.Instance.InviteAccepted.Gamer.PlayerIndex)
            {
                ISignedInGamer profile = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

                if(profile != null && !BaseGameInit.AllowOnlineSessions(profile))
                {
                    GameInit.Instance.ShowOnlineRestrictionMessage(GameManager.MainPlayerIndex.Value, null);
                    GameInit.Instance.ClearInviteAccepted();
                }
                else
                {
                    // Joining returns straight away and skips the main menu switch below; every
                    // other game-invite path ends on the main menu.
                    GameInit.Instance.JoinInvited();
                    return;
                }
            }
            else
            {
                GameInit.Instance.ClearInviteAccepted();
            }
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
        }
        else if (GameInit.Instance.InvitePartyAccepted != null)
        {
            if (GameManager.MainPlayerIndex != null && GameManager.MainPlayerIndex == GameInit.Instance.InvitePartyAccepted.Gamer.PlayerIndex)
            {
                ISignedInGamer profile = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

                if (profile != null && !BaseGameInit.AllowOnlineSessions(profile))
                {
                    GameInit.Instance.ShowOnlineRestrictionMessage(GameManager.MainPlayerIndex.Value, null);
                    GameInit.Instance.ClearInvitePartyAccepted();
                }
                else
                {
                    // Unlike a game invite, a party join still switches to the main menu
                    // afterwards.
                    GameInit.Instance.JoinPartyInvited();
                }
            }
            else
            {
                GameInit.Instance.ClearInvitePartyAccepted();
            }
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
        }
        else
        {
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true);
        }
    }
}
