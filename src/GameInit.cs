/*
 * Game-specific startup on top of the base initializer. It supplies fixed values the base reads
 * (name, app id, UGC and analytics switches), preloads catalogs and registers sprite aliases, and
 * tears down saving and networking on quit. When launched with "-dedicated" it switches into
 * dedicated-server mode. That mode mutes audio, waits a frame and loads the main menu scene with
 * the dedicated start panel selected.
 */
using Logic.Events;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using RenderHeads.Media.AVProVideo;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class GameInit : BaseGameInit
{
    /// <summary>
    /// Returned unchanged by SteamAppId.
    /// </summary>
    private const int SteamAppIdPlaceholder = 0;

    private bool dedicatedServer;

    public override string GameName
    {
        get
        {
            return "FarmTogether";
        }
    }

    public override int SteamAppId
    {
        get
        {
            return SteamAppIdPlaceholder;
        }
    }

    public override bool UseUGC
    {
        get
        {
            return true;
        }
    }

    public static GameInit Instance
    {
        get
        {
            // The as cast yields null when the base instance is not a GameInit.
            return BaseGameInit.instance as GameInit;
        }
    }

    public override bool EnableGoogleAnalytics
    {
        get
        {
            return true;
        }
    }

    protected override void Preload()
    {
        // Catalog refreshes and preloads run before any alias is registered and before
        // base.Preload.
        ShopManager.RefreshCollection();
        CharacterManager.RefreshCollection();
        VehicleManager.RefreshCollection();
        PetManager.RefreshCollection();
        EventManager.RefreshCollection();
        QuestLoreData.Preload();
        DLCManager.RefreshCollection();
        WelcomeMessageManager.Preload();

        // Each call pairs a brace-wrapped token with a sprite name, such as "{Coins}" with
        // "Game_Coins"; the token string includes the braces.
        Localization.SetSpriteAlias("{RedEs}", "Game_RedEs");
        Localization.SetSpriteAlias("{Coins}", "Game_Coins");
        Localization.SetSpriteAlias("{Bills}", "Game_Bills");
        Localization.SetSpriteAlias("{Medals}", "Game_Medals");
        Localization.SetSpriteAlias("{Tickets}", "Game_Tickets");

        Localization.SetSpriteAlias("{Clock}", "Game_Clock");
        Localization.SetSpriteAlias("{Feed}", "Game_Feed");
        Localization.SetSpriteAlias("{Harvest}", "Game_Harvest");
        Localization.SetSpriteAlias("{XP}", "Game_XP");
        Localization.SetSpriteAlias("{Level}", "Game_Level");
        Localization.SetSpriteAlias("{Favorite}", "Game_Favorite");
        Localization.SetSpriteAlias("{Effort}", "Game_Effort");
        Localization.SetSpriteAlias("{Bus}", "Game_Bus");
        Localization.SetSpriteAlias("{Locked}", "Game_Locked");
        Localization.SetSpriteAlias("{PlayerLevel}", "Game_PlayerLevel");
        Localization.SetSpriteAlias("{Fuel}", "Game_Fuel");
        Localization.SetSpriteAlias("{Water}", "Game_Water");

        Localization.SetSpriteAlias("{Spring}", "Game_SeasonSpring");
        Localization.SetSpriteAlias("{Summer}", "Game_SeasonSummer");
        Localization.SetSpriteAlias("{Fall}", "Game_SeasonAutumn");
        Localization.SetSpriteAlias("{Winter}", "Game_SeasonWinter");

        Localization.SetSpriteAlias("{Animal}", "Game_ShopAnimal");
        Localization.SetSpriteAlias("{Building}", "Game_ShopBuilding");
        Localization.SetSpriteAlias("{Decoration}", "Game_ShopDecoration");
        Localization.SetSpriteAlias("{Fence}", "Game_ShopFence");
        Localization.SetSpriteAlias("{Pond}", "Game_ShopPond");
        Localization.SetSpriteAlias("{FlowerCat}", "Game_ShopFlower");
        Localization.SetSpriteAlias("{Crop}", "Game_ShopCrop");
        Localization.SetSpriteAlias("{Tree}", "Game_ShopTree");
        Localization.SetSpriteAlias("{Wonder}", "Game_ShopWonder");
        Localization.SetSpriteAlias("{Road}", "Game_ShopRoad");

        Localization.SetSpriteAlias("{HouseTool}", "Game_HouseTool");
        Localization.SetSpriteAlias("{HouseWall}", "Game_HouseWall");
        Localization.SetSpriteAlias("{HouseFloor}", "Game_HouseFloor");
        Localization.SetSpriteAlias("{HouseDoor}", "Game_HouseDoor");
        Localization.SetSpriteAlias("{HouseStorage}", "Game_HouseStorage");
        Localization.SetSpriteAlias("{HouseDecoration}", "Game_HouseDecoration");
        Localization.SetSpriteAlias("{HouseAccessory}", "Game_HouseAccessory");
        Localization.SetSpriteAlias("{HouseAppliance}", "Game_HouseAppliance");
        Localization.SetSpriteAlias("{HouseFurniture}", "Game_HouseFurniture");

        Localization.SetSpriteAlias("{QuestEvent}", "Game_QuestEvent");
        Localization.SetSpriteAlias("{QuestVeryShort}", "Game_QuestVeryShort");
        Localization.SetSpriteAlias("{QuestShort}", "Game_QuestShort");
        Localization.SetSpriteAlias("{QuestMedium}", "Game_QuestMedium");
        Localization.SetSpriteAlias("{QuestLong}", "Game_QuestLong");

        Localization.SetSpriteAlias("{Local}", "Game_VisibilityLocal");
        Localization.SetSpriteAlias("{Private}", "Game_VisibilityPrivate");
        Localization.SetSpriteAlias("{Public}", "Game_VisibilityPublic");

        Localization.SetSpriteAlias("{PingGood}", "Game_ConnectionGood");
        Localization.SetSpriteAlias("{PingMedium}", "Game_ConnectionMedium");
        Localization.SetSpriteAlias("{PingBad}", "Game_ConnectionBad");

        Localization.SetSpriteAlias("{Mute}", "Game_Mute");
        Localization.SetSpriteAlias("{Talk}", "Game_Talk");
        Localization.SetSpriteAlias("{Host}", "Game_Host");

        // Casts the ints 0 through 16 to FarmResourceType; a member named Foo yields "{Foo}"
        // paired with "Game_ResourceFoo", while an int with no named member would produce its
        // digits instead.
        for (int i = 0; i < 17; i++)
        {
            FarmResourceType resource = (FarmResourceType)i;
            Localization.SetSpriteAlias("{" + resource.ToString() + "}", "Game_Resource" + resource.ToString());
        }

        Localization.SetSpriteAlias("{GoldNugget}", "Game_Gold");

        // Shop chunk preloading runs as a coroutine with a 0.5f delay argument rather than inline.
        StartCoroutine(Coroutines.DelayTask(0.5f, ShopManager.PreloadChunks(), true));

        // Base preload runs last, after every alias exists.
        base.Preload();
    }

    protected override void OnApplicationQuit()
    {
        // The farm is saved before any network shutdown, and NetworkServer.Reset runs whether or
        // not a server or client was active.
        if (StageScript.HasInstance)
        {
            StageScript.Instance.ExitGame(false);
        }

        if(FarmManager.HasInstance)
        {
            FarmManager.Instance.Save();
        }

        var session = GameManager.GetGameData<FarmWithFriendsGameData>();

        if(session != null && session.IsOnline)
        {
            session.StopOnline();
        }

        if (NetworkServer.active)
        {
            NetworkServer.Shutdown();
        }

        if(NetworkClient.active)
        {
            NetworkClient.ShutdownAll();
        }

        NetworkServer.Reset();

        base.OnApplicationQuit();
    }

    protected override void Initialized()
    {
        var args = Environment.GetCommandLineArgs();

        // Linq Contains compares whole arguments exactly and case-sensitively, so "-Dedicated" or
        // "-dedicated=1" do not trigger it.
        if (args.Contains("-dedicated"))
        {
            StartDedicated();
        }
    }

    public void StartDedicated()
    {
        // Sets the flag exposed by DedicatedServer and mutes all audio through the global listener
        // volume before the scene change.
        dedicatedServer = true;
        AudioListener.volume = 0;
        StartCoroutine(_StartDedicated());
    }

    public bool DedicatedServer
    {
        get
        {
            return dedicatedServer;
        }
    }

    private IEnumerator _StartDedicated()
    {
        // Waits one frame before changing scenes; StartPanel is static and is assigned before
        // LoadScene, so it is already set when the MainMenu scene's objects start.
        yield return null;
        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Dedicated;
        SceneManager.LoadScene("MainMenu");
    }
    /// <summary>
    /// Base font update runs first, then the controller binding text is refreshed if needed.
    /// </summary>
    protected override void UpdateFonts()
    {
        base.UpdateFonts();
        ControllerBindsText.RefreshIfNeeded();
    }
}
