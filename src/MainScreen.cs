/*
 * Drives the main menu: it shows Resume or New Farm depending on whether any farm exists. Its
 * actions continue the first farm, create a farm, search for online games, switch profile or quit.
 * PlayFarm is the shared entry point that checks the farm version, online permission and save
 * time. _PlayFarm then sets up and starts the game, and either opens the network status panel or
 * loads the stage directly.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Logic.Mode;
using System.Collections.Generic;
using Lorrevia.Game;

/// <summary>
/// Logic for the main screen itself.
/// </summary>
public class MainScreen : MilkPanel
{
    void OnEnable()
    {
        GameObject goResume = gameObject.GetChildWithSuffix("Resume", true);
        GameObject goNewFarm = gameObject.GetChildWithSuffix("NewFarm", true);
        GameObject goChangeUser = gameObject.GetChildWithSuffix("ChangeUser", true);

        Selectable selectable;

        // With no farms, New Farm replaces Resume; a null FarmManager falls to the else branch and
        // shows Resume.
        if (FarmManager.Instance != null && FarmManager.Instance.Farms.Count == 0)
        {
            goResume.SetActive(false);
            goNewFarm.SetActive(true);
            selectable = goNewFarm.GetComponentInChildren<Selectable>();
        }
        else
        {
            goResume.SetActive(true);
            goNewFarm.SetActive(false);
            selectable = goResume.GetComponentInChildren<Selectable>();
        }

        // We don't need to reselect each time, it's kind of annoying if you leave and
        //  come back.
        if (selectable != startSelected)
        {
            startSelected = selectable;
            // All of these extra checks ensure focus is not stolen from friends panel etc.
            if(LastSelectedWidget != null && !LastSelectedWidget.gameObject.activeSelf)
            {
                startSelected.Select();
            }
        }

        // Change User is hidden on every enable.
        goChangeUser.SetActive(false);
    }

    protected override void OnInteractable(bool value)
    {
        base.OnInteractable(value);

        if (value)
        {
            // Reruns the enable logic so the Resume/New Farm choice matches the current farm
            // count, then updates the news text if a news panel exists.
            OnEnable();

            UI.Menu.NewsPanel np = GetComponentInChildren<UI.Menu.NewsPanel>();
            if(np != null)
            {
                np.UpdateText();
            }
        }
    }

    public void ActionExit()
    {
        PanelManager.Instance.ShowDialog(Localization.Get("ExitGame", true), Localization.Get("ExitGameConfirm", true), false, OnExitDialog);
    }

    public void ActionSwitchProfile()
    {
        // Needs a main player and that player's main gamepad; without either, nothing happens.
        if (GameManager.MainPlayerIndex == null)
            return;

        Lorrevia.Game.ISignedInGamer p = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

        if (!p.MainGamepad.HasValue)
            return;
        GamepadIndex slot = p.MainGamepad.Value;

        // Switches to the title panel and hands the player's gamepad slot to its PressedA.
        GameObject check = PanelManager.Instance.Switch("UI/Menu/Title", true);
        var pressStart = check.GetComponent<PressAToStart>();
        pressStart.PressedA(slot, true);
    }

    public void ActionContinue()
    {
        // FarmManager is created for PlayerIndex.One if missing, then the first farm in the list
        // is played, or nothing happens when there are none.
        if (FarmManager.Instance == null)
        {
            FarmManager.Initialize(PlayerIndex.One);
        }

        if (FarmManager.Instance.Farms.Count == 0)
            return;

        var farm = FarmManager.Instance.Farms[0];
        PlayFarm(farm);
    }

    public void ActionCreate()
    {
        FarmListScreen.CreateFarm(farmCreated);
    }

    public void ActionFindFarms()
    {
        Lorrevia.Game.ISignedInGamer p = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

        if (p != null && !BaseGameInit.AllowOnlineSessions(p))
        {
            // After the restriction message, permission is checked again, and Find Games opens
            // only if online play is now allowed.
            GameInit.Instance.ShowOnlineRestrictionMessage(p.PlayerIndex, () => 
            {
                if (BaseGameInit.AllowOnlineSessions(p))
                {
                    PanelManager.Instance.Push("UI/Menu/FindGames");
                }
            });
        }
        else
        {
            PanelManager.Instance.Push("UI/Menu/FindGames");
        }
    }

    private void farmCreated(bool success, Logic.Mode.LocalFarmHeader lfh)
    {
        if (success)
            PlayFarm(lfh);
    }

    public static void PlayFarm(Logic.Mode.LocalFarmHeader farm, bool forceLocal = false, List<SplitScreenScreen.SplitScreenSlotSelection> splitScreen = null)
    {
        // Farm headers with a Version above 126 are refused with a mismatch message.
        if (farm.Version > 126)
        {
            PanelManager.Instance.ShowMessageBox(Localization.Get("VersionMismatchTitle", true), Localization.Get("VersionMismatchText", true));
            
            return;
        }

        bool isSplitScreen = splitScreen != null;

        // Applies only to a single-screen farm that is not forced local and whose PlayMode is not
        // Local. In this branch splitScreen is null and forceLocal is false, so the retry
        // PlayFarm(farm) keeps the same arguments. If permission is still refused, local play is
        // offered instead.
        if (!isSplitScreen && !forceLocal && farm.PlayMode != PlayMode.Local)
        {
            Lorrevia.Game.ISignedInGamer p = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);

            if (p != null && !BaseGameInit.AllowOnlineSessions(p))
            {
                GameInit.Instance.ShowOnlineRestrictionMessage(p.PlayerIndex, () => 
                {
                    if (BaseGameInit.AllowOnlineSessions(p))
                    {
                        PlayFarm(farm);
                    }
                    else
                    {
                        ShowOnlineFarmError(farm);
                    }
                });
                return;
            }
        }

        // A last save more than 24 hours after the current time shows a warning: 25 hours ahead
        // warns, 23 hours plays normally. Only a confirmation applies the penalty and plays the
        // farm; declining opens nothing.
        if (farm.LastSave > PlatformInterface.Instance.CurrentTime + new System.TimeSpan(24, 0, 0))
        {
            Debug.LogWarning("Time Travel Cheat detected!");
            PanelManager.Instance.ShowDialog(Localization.Get("Warning", true), Localization.Get("CheatPenaltyWarning", true), true, (bool b) => 
            {
                if (b)
                {
                    Debug.LogWarning("Time Travel Cheat Penalty Applied");
                    FarmManager.Instance.ApplyCheatPenalty();
                    _PlayFarm(farm, forceLocal, splitScreen);
                }
            });
        }
        else
        {
            _PlayFarm(farm, forceLocal, splitScreen);
        }
        
    }

    private static void _PlayFarm(Logic.Mode.LocalFarmHeader farm, bool forceLocal = false, List<SplitScreenScreen.SplitScreenSlotSelection> splitScreen = null)
    {
        bool isSplitScreen = splitScreen != null;

        // The setup is set before StartGame, and the game data that SetFarm fills is read after
        // it.
        FarmWithFriendsGameSetup setup = new FarmWithFriendsGameSetup(GameManager.MainPlayerIndex.Value, splitScreen);
        GameManager.SetSetup(setup);
        GameManager.StartGame();
        FarmWithFriendsGameData data = GameManager.GetGameData<FarmWithFriendsGameData>();

        data.SetFarm(farm, FarmManager.Instance.MainPreset.Avatar);

        // Online farms go to the network status panel in Public or Private mode by PlayMode. Local
        // or split-screen farms prepare the round and stage, mark the stage section for loading
        // and push the loading panel.
        if (!isSplitScreen && !forceLocal && farm.PlayMode != PlayMode.Local)
        {
            GameObject goNetStatus = PanelManager.Instance.Push("UI/Menu/NetworkStatus");

            NetworkMenuScript script = goNetStatus.GetComponent<NetworkMenuScript>();
            script.SetMode(farm.PlayMode == PlayMode.Public ? NetworkMenuScript.Mode.Public : NetworkMenuScript.Mode.Private);
        }
        else
        {
            GameManager.PrepareNextRound();
            GameManager.GetCurrentRound<FarmWithFriendsGameRound>().PrepareStage();

            StageLoader.LoadSection = StageLoader.Sections.Stage;

            PanelManager.Instance.Push("UI/Menu/Loading");
        }
    }

    public static void ShowOnlineFarmError(Logic.Mode.LocalFarmHeader farm)
    {
        if (PanelManager.Instance != null)
        {
            PanelManager.Instance.ShowDialog(Localization.Get("OnlineRestrictionTitle", true), Localization.Get("OnlineRestriction_SetLocalQuestion", true), true, (bool b) =>
            {
                // Confirming replays the farm with forceLocal set, which skips the online check.
                if (b)
                    PlayFarm(farm, true);
            });
        }
    }

    private void OnExitDialog(bool ok)
    {
        // Quits only when the exit dialog was confirmed.
        if (ok)
        {
            Debug.Log("Exiting game");
            Application.Quit();
        }
    }
}
