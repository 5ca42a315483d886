/*
 * Boots the game from a single persistent MonoBehaviour and then drives per-frame platform, input
 * and cursor upkeep. Awake opens a file log, writes system details, and sets up the Steam
 * platform, gamepads, config, input, invites and sign-out handling; any exception is recorded as
 * an initialization error instead of being rethrown. Each Update ticks the platform and input,
 * switches button glyphs between gamepad and keyboard, applies cursor lock and auto-hide, and
 * shows a gamepad-disconnected panel when needed. Focus changes gate input, background audio and
 * framerate. Invite callbacks store their arguments for menus to read and clear, and then either
 * join directly or reload MainMenu.
 */
using UnityEngine;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Storage;
using Lorrevia.Game.Network;
using Lorrevia.Input;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Lorrevia.Input.Controller;
using Lorrevia.Input.SDL2;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Steam.Network;
using Logic.Mode;
using cInput = Lorrevia.Input.Controller.GameControllerManager;
using Debug = UnityEngine.Debug;

public abstract partial class BaseGameInit : MonoBehaviour
{
    /// <summary>
    /// Resource paths handed to PanelManager.Push; the gamepad one is pushed by
    /// CheckGamepadDisconnect when the main player's pad drops.
    /// </summary>
    [Header ("UI Panels")]
    public string GamepadDisconnectedPanel = "UI/Menu/GamepadDisconnected";
    public string DataCorruptedPanel = "UI/Menu/DataCorrupted";

    /// <summary>
    /// Realtime of the last mouse motion or button press, driving the 1.5-second auto-hide;
    /// resetting it to zero makes the cursor hide on the next check.
    /// </summary>
    private float lastMouseMove;
    private Vector3 lastMousePosition;
    /// <summary>
    /// When false, CheckHideMouse hides the cursor whatever the mouse does.
    /// </summary>
    private bool showCursor = true;
    /// <summary>
    /// Requested lock mode; CheckHideMouse copies it into Cursor.lockState each frame, sometimes
    /// after a one-frame step through None.
    /// </summary>
    private CursorLockMode lockMode;
    /// <summary>
    /// Mirrors the config LockCursor flag; when false, the CursorLockMode setter turns a Confined
    /// request into None.
    /// </summary>
    private bool lockCursor = true;

    /// <summary>
    /// True after a gamepad button press and false again after any keyboard key event; it selects
    /// which glyph set UpdateFonts publishes.
    /// </summary>
    private bool gamepadInput = false;
    private GamepadTypes gamepadType;
    /// <summary>
    /// Realtime of the last switch to gamepad glyphs; Update waits 0.5 seconds after it before
    /// switching again.
    /// </summary>
    private float lastControllerFontUpdate;

    public abstract string GameName { get; }
    public abstract int SteamAppId { get; }
    public abstract bool UseUGC { get; }
    /// <summary>
    /// Reused as the target of Event.PopEvent in CheckAnyKeyPressed.
    /// </summary>
    private Event anyKeyEvent = new Event();

    /// <summary>
    /// Path, timer and lock for the file log; the lock serializes appends because Unity may raise
    /// the threaded log callback from any thread.
    /// </summary>
    private string logFilePath;
    private Stopwatch logStopwatch;
    private object logLockObject = new object();
    
    /// <summary>
    /// Invite arguments kept after the network callback fires, until a menu reads them and calls
    /// the matching Clear method.
    /// </summary>
    private InviteAcceptedArgs inviteAccepted;
    private InviteAcceptedArgs invitePartyAccepted;
    private PartyJoinGameArgs partyJoinGameArgs;
    /// <summary>
    /// Set when Awake catches an exception; the component is then disabled, so Update stops
    /// running.
    /// </summary>
    protected bool initializationError = false;
    protected Exception initializationException = null;

    /// <summary>
    /// The first BaseGameInit to reach Awake; any later instance destroys its own GameObject.
    /// </summary>
    protected static BaseGameInit instance;

    /// <summary>
    /// Defaults to false; when a subclass returns true, Awake instantiates the analytics prefab
    /// unless "-nostats" is on the command line.
    /// </summary>
    public virtual bool EnableGoogleAnalytics
    {
        get { return false; }
    }

    /// <summary>
    /// Hook run in Awake after platform, config and input setup and before invites are registered.
    /// </summary>
    protected virtual void Preload ()
    {
    }

    /// <summary>
    /// Hook run from the storage-device callback that InitializePlatform requests when player one's
    /// storage is not ready.
    /// </summary>
    protected virtual void OnInitializePlayerData ()
    {
    }

    /// <summary>
    /// Subscribed at the end of Awake; reacts only when the signed-out player is the main player,
    /// and then returns to player select with a message.
    /// </summary>
    private void OnSignedOut (PlayerIndex playerIndex, Lorrevia.Game.ISignedInGamer gamer)
    {
        if (GameManager.MainPlayerIndex != null && playerIndex == GameManager.MainPlayerIndex.Value) {
            StartCoroutine (BackToPlayerSelect (true));
        }
    }

    /// <summary>
    /// Default target after sign-out; it runs only after BackToPlayerSelect has cleared the game,
    /// main player and input indices.
    /// </summary>
    protected virtual void OnSignOut ()
    {
        Application.LoadLevel ("MainMenu");
    }

    /// <summary>
    /// Teardown is deferred to the end of the frame, and Time.timeScale is put back to 1 before
    /// game state is cleared.
    /// </summary>
    private IEnumerator BackToPlayerSelect (bool showSignedOutMessage = true)
    {
        Debug.Log ("Signing out Main player");

        yield return new WaitForEndOfFrame ();

        Debug.Log ("Clearing game");
        Time.timeScale = 1.0f;

        GameManager.Clear ();
        GameManager.ClearMainPlayer ();
        InputManager.ClearIndices ();
        OnSignOut ();

        // The message box goes up only after one more end-of-frame wait, so it comes after
        // OnSignOut has run.
        if (showSignedOutMessage) {
            yield return new WaitForEndOfFrame ();

            PanelManager.Instance.ShowMessageBox (Localization.Get ("SignedOutTitle", true).ToUpper (), Localization.Get ("SignedOutText", true));
        }
    }

    public bool ShowCursor
    {
        get { return showCursor; }
        set { showCursor = value; }
    }

    /// <summary>
    /// The setter only stores the value: a Confined request is stored as None when lockCursor is
    /// false, and every other mode is stored unchanged. CheckHideMouse applies it later.
    /// </summary>
    public CursorLockMode CursorLockMode
    {
        get { return lockMode; }
        set
        {
            if (value == CursorLockMode.Confined) {
                lockMode = lockCursor ? CursorLockMode.Confined : CursorLockMode.None;
            }
            else {
                lockMode = value;
            }
        }
    }

    public bool GamepadInput
    {
        get { return gamepadInput; }
    }

    public GamepadTypes GamepadType
    {
        get { return gamepadType; }
    }

    /// <summary>
    /// Runs every frame; it returns early unless there is a main player who is still signed in and
    /// has a valid gamepad assigned.
    /// </summary>
    private void CheckGamepadDisconnect ()
    {
        if (!GameManager.MainPlayerIndex.HasValue || PanelManager.Instance == null)
            return;

        ISignedInGamer mainGamer = PlatformInterface.Instance.GetGamer (GameManager.MainPlayerIndex.Value);
        if (mainGamer == null)
            return; //No longer signed in

        if (!mainGamer.MainGamepad.HasValue || mainGamer.MainGamepad.Value == GamepadIndex.Invalid)
            return; //This player doesn't need a gamepad

        Gamepad mainGamepad = Gamepad.Instance(mainGamer.MainGamepad.Value);
        // The panel is shown only if that pad is disconnected and there is no current panel or the
        // current one allows leaving on disconnect.
        if (!mainGamepad.Connected && (PanelManager.Instance.CurrentPanel == null || PanelManager.Instance.CurrentPanel.ExitOnGamepadDisconnect)) {
            Debug.Log ("Loading Gamepad disconnected panel - Previous panel: " + (PanelManager.Instance.CurrentPanel != null ? PanelManager.Instance.CurrentPanel.name : string.Empty));
            bool loadPanel = true;
            bool wasPaused = true;
            // While a stage is loading, no panel is shown. During play with more than one local
            // player, no panel is shown either. In single-player play the stage is paused, and
            // WasPaused is set false so the panel knows the pause was not the player's. Any other
            // state shows the panel with WasPaused true.
            if (BaseStageScript.HasInstance) {
                switch (BaseStageScript.Instance.BaseState) {
                    case BaseStageScript.BaseStageState.Loading:
                        loadPanel = false;
                        break;
                    case BaseStageScript.BaseStageState.Playing:
                        if (StageScript.Instance.LocalPlayers.Count > 1) {
                            loadPanel = false;
                        }
                        else {
                            wasPaused = false;
                            StageScript.Instance.Pause ();
                        }

                        break;
                }
            }

            if (!loadPanel)
                return;
            
            // Existing disconnected panels are removed before the new one is pushed, leaving one
            // on the stack; they are collected first so the stack isn't changed while it is being
            // enumerated.
            List<MilkPanel> toRemove = new List<MilkPanel>();
            foreach (MilkPanel panel in PanelManager.Instance.PanelStack) {
                if ((panel == null) || panel.GetComponent<GamepadDisconnectedScript>() == null)
                    continue;

                toRemove.Add (panel);
            }

            foreach (MilkPanel panel in toRemove) {
                PanelManager.Instance.RemoveFromStack (panel);
            }

            GameObject panelObj = PanelManager.Instance.Push (GamepadDisconnectedPanel);
            GamepadDisconnectedScript disconnectedPanel = panelObj.GetComponent<GamepadDisconnectedScript>();
            disconnectedPanel.WasPaused = wasPaused;
        }
    }

    /// <summary>
    /// Skipped on a headless device with no graphics. Otherwise it applies the requested lock mode
    /// and then sets visibility from recent mouse activity.
    /// </summary>
    private void CheckHideMouse ()
    {
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            return; // Skip for headless mode

        // Switching directly between Locked and Confined goes through None for one frame. Example:
        // the state is Locked and lockMode is Confined, so the first frame sets None and the next
        // frame sets Confined.
        CursorLockMode currentLockMode = Cursor.lockState;
        if (currentLockMode == CursorLockMode.Locked && lockMode == CursorLockMode.Confined) {
            Cursor.lockState = CursorLockMode.None;
        }
        else if (currentLockMode == CursorLockMode.Confined && lockMode == CursorLockMode.Locked) {
            Cursor.lockState = CursorLockMode.None;
        }
        else {
            Cursor.lockState = lockMode;
        }

        // A locked cursor, or ShowCursor false, always hides the cursor and skips the idle timer.
        if (lockMode == CursorLockMode.Locked || !ShowCursor) {
            Cursor.visible = false;
            return;
        }

        Vector3 mousePos = Input.mousePosition;
        if (mousePos != lastMousePosition) {
            lastMousePosition = mousePos;
            lastMouseMove = Time.realtimeSinceStartup;
        }

        if (Input.GetMouseButton (0) || Input.GetMouseButton (1)) {
            lastMouseMove = Time.realtimeSinceStartup;
        }

        // When the actual state is still Locked but another mode is requested, the timer is
        // zeroed, so the cursor stays hidden after unlocking until the mouse moves.
        if (currentLockMode != lockMode && currentLockMode == CursorLockMode.Locked) {
            lastMouseMove = 0.0f;
            return;
        }

        // Example: the last move was at 10.0 s. The cursor is visible at 11.4 s and hidden from
        // 11.5 s.
        if (Time.realtimeSinceStartup - lastMouseMove >= 1.5f) {
            Cursor.visible = false;
        }
        else {
            Cursor.visible = true;
        }

    }

    /// <summary>
    /// PS4 pads get the "PS4_" glyph prefix; every other type, including Unknown, gets "XboxOne_".
    /// Each menu action token is then mapped to a gamepad glyph or a keyboard or mouse glyph.
    /// Example: with a PS4 pad in use, {Cancel} becomes "PS4_Gamepad_B", and with a keyboard it
    /// becomes "Key_Escape".
    /// </summary>
    public void UpdateMenuSprites(bool usingGamepad)
    {
        string gamepadSpriteAlias;
        switch (gamepadType) {
            case GamepadTypes.Xbox360:
            case GamepadTypes.XboxOne:
            case GamepadTypes.Unknown:
            default:
                gamepadSpriteAlias = "XboxOne_";
                break;
            case GamepadTypes.PS4:
                gamepadSpriteAlias = "PS4_";
                break;
        }

        Localization.SetSpriteAlias ("{Interact}", usingGamepad ? gamepadSpriteAlias + "Gamepad_A" : "Key_Enter");
        Localization.SetSpriteAlias("{Secondary}", usingGamepad ? gamepadSpriteAlias + "Gamepad_X" : "Key_Control");
        Localization.SetSpriteAlias("{Terciary}", usingGamepad ? gamepadSpriteAlias + "Gamepad_Y" : "Key_Alt");
        Localization.SetSpriteAlias("{Cancel}", usingGamepad ? gamepadSpriteAlias + "Gamepad_B" : "Key_Escape");
        Localization.SetSpriteAlias("{NextPage}", usingGamepad ? gamepadSpriteAlias + "Gamepad_RightShoulder" : "Key_PgDown");
        Localization.SetSpriteAlias("{PrevPage}", usingGamepad ? gamepadSpriteAlias + "Gamepad_LeftShoulder" : "Key_PgUp");
        Localization.SetSpriteAlias("{Mouse_Terciary}", usingGamepad ? gamepadSpriteAlias + "Gamepad_Y" : "Mouse_Button2");
        Localization.SetSpriteAlias("{Mouse_Fourth}", usingGamepad ? gamepadSpriteAlias + "Gamepad_LeftStick" : "Mouse_Button2");
    }

    /// <summary>
    /// Publishes {Escape}, then the menu tokens for the current input, then the fixed {Gamepad_*}
    /// tokens. The {Gamepad_*} tokens always point at gamepad glyphs for the current pad type, even
    /// while gamepadInput is false.
    /// </summary>
    protected virtual void UpdateFonts ()
    {
        Debug.Log ("Updating font (Gamepad " + (gamepadInput ? "ON" : "OFF") + ")");
        Localization.SetSpriteAlias("{Escape}", "Key_Escape");
        UpdateMenuSprites (gamepadInput);
       
        string gamepadSpriteAlias;
        switch (gamepadType)
        {
            case GamepadTypes.Xbox360:
            case GamepadTypes.XboxOne:
            case GamepadTypes.Unknown:
            default:
                gamepadSpriteAlias = "XboxOne_";
                break;
            case GamepadTypes.PS4:
                gamepadSpriteAlias = "PS4_";
                break;
        }

        Localization.SetSpriteAlias ("{Gamepad_ButtonA}", gamepadSpriteAlias + "Gamepad_A");
        Localization.SetSpriteAlias ("{Gamepad_ButtonX}", gamepadSpriteAlias + "Gamepad_X");
        Localization.SetSpriteAlias ("{Gamepad_ButtonY}", gamepadSpriteAlias + "Gamepad_Y");
        Localization.SetSpriteAlias ("{Gamepad_Start}", gamepadSpriteAlias + "Gamepad_Start");
        Localization.SetSpriteAlias ("{Gamepad_ButtonB}", gamepadSpriteAlias + "Gamepad_B");
        Localization.SetSpriteAlias ("{Gamepad_LStick}", gamepadSpriteAlias + "Gamepad_LStick");
        Localization.SetSpriteAlias ("{Gamepad_RStick}", gamepadSpriteAlias + "Gamepad_RStick");
        Localization.SetSpriteAlias ("{Gamepad_LeftShoulder}", gamepadSpriteAlias + "Gamepad_LeftShoulder");
        Localization.SetSpriteAlias ("{Gamepad_RightShoulder}", gamepadSpriteAlias + "Gamepad_RightShoulder");
        Localization.SetSpriteAlias ("{Gamepad_LT}", gamepadSpriteAlias + "Gamepad_LT");
        Localization.SetSpriteAlias ("{Gamepad_RT}", gamepadSpriteAlias + "Gamepad_RT");
    }

    /// <summary>
    /// Callback given to GlobalConfig.LoadConfig in Awake. It pushes the saved volumes and the
    /// cursor-lock flag, then refreshes framerate and glyphs.
    /// </summary>
    public void OnConfigLoaded ()
    {
        JukeboxScript.SetSoundVolume (Config.GlobalConfig.SoundVolume);
        JukeboxScript.SetMusicVolume (Config.GlobalConfig.MusicVolume);
        JukeboxScript.SetMenuVolume (Config.GlobalConfig.MenuVolume);

        lockCursor = Config.GlobalConfig.Instance.LockCursor;

        UpdateFramerate();

        UpdateFonts();
    }

    /// <summary>
    /// Reassigns lockMode through the property so that a Confined request becomes None once locking
    /// is turned off. A Locked request is left as it is.
    /// </summary>
    private void OnSettingsChanged ()
    {
        lockCursor = Config.GlobalConfig.Instance.LockCursor;
        if (lockMode != CursorLockMode.Locked) {
            CursorLockMode = lockMode;
        }

        UpdateFramerate();

        UpdateFonts ();
    }

    /// <summary>
    /// Uses TargetFramerate while the window has focus and BGFramerate otherwise; it is called on
    /// config load, on settings change and on every focus change.
    /// </summary>
    protected void UpdateFramerate()
    {
        Application.targetFrameRate = Application.isFocused ? Config.GlobalConfig.Instance.TargetFramerate : Config.GlobalConfig.Instance.BGFramerate;
    }

    /// <summary>
    /// Called only while gamepadInput is true. It drains queued GUI events, discarding non-key
    /// ones; the first key event switches back to keyboard glyphs and ends the loop, leaving any
    /// later events queued.
    /// </summary>
    private void CheckAnyKeyPressed ()
    {
        while (Event.GetEventCount () > 0) {
            if (Event.PopEvent (anyKeyEvent)) {
                if (!anyKeyEvent.isKey)
                    continue;

                gamepadInput = false;
                UpdateFonts ();
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing until both the platform and gamepad managers exist.
    /// </summary>
    private void OnApplicationFocus (bool isFocused)
    {
        if (PlatformInterface.Instance != null && GamepadManager.Instance != null) {
            if (isFocused) {
                Debug.Log ("Won focus");
            } else {
                Debug.Log ("Lost focus");
            }

            // Input stays off while the platform overlay is visible; when
            // AllowInputOnlyWhenInFocus is set, it is also off while unfocused.
            if (InputManager.Instance.AllowInputOnlyWhenInFocus) {
                InputManager.Instance.Enabled = isFocused && !PlatformInterface.Instance.IsGuideVisible;
            }
            else {
                InputManager.Instance.Enabled = !PlatformInterface.Instance.IsGuideVisible;
            }

            // Volume is muted on focus loss only when DisableBackgroundAudio is set; otherwise it
            // is held at 1 in both states.
            if (Config.GameConfig.Initialized) {
                float vol = 1.0f;
                if (Config.GameConfig.GameConfigSection.DisableBackgroundAudio) {
                    vol = isFocused ? 1 : 0;
                }

                AudioListener.volume = vol;
            }

            UpdateFramerate();

            // On regaining focus, a Locked cursor is demoted to Confined.
            if (isFocused && Cursor.lockState == CursorLockMode.Locked) {
                Cursor.lockState = CursorLockMode.Confined;
            }
        }
    }

    /// <summary>
    /// Ticks the platform interface when one exists; OnApplicationQuit hands it to
    /// TaskManager.EndAllTasks.
    /// </summary>
    private void UpdatePlatform ()
    {
        if (PlatformInterface.Instance != null) {
            PlatformInterface.Instance.Update ();
        }
    }

    /// <summary>
    /// Order on quit: tasks are ended first, then the gamepad manager and storage are disposed, and
    /// the platform interface is disposed last and only outside the editor.
    /// </summary>
    protected virtual void OnApplicationQuit ()
    {
        Debug.Log ("OnApplicationQuit");
        Lorrevia.Game.Tasks.TaskManager.Instance.EndAllTasks (UpdatePlatform);
        if (GamepadManager.Instance != null) {
            GamepadManager.Instance.Dispose ();
        }

        if (StorageManager.Instance != null) {
            StorageManager.Instance.Dispose ();
        }
        
        if (!Application.isEditor && PlatformInterface.Instance != null) {
            PlatformInterface.Instance.Dispose ();
        }
    }

    /// <summary>
    /// Subscribed in Awake. Each message is appended to the log file with a bracketed timer prefix
    /// and a blank line after it. Asserts are written without their stack trace; every other type
    /// has its stack trace appended.
    /// </summary>
    private void Application_logMessageReceivedThreaded (string condition, string stackTrace, LogType type)
    {
        try {
            lock (logLockObject) {
                // Prefix value is the stopwatch's ElapsedTicks divided by TimeSpan.TicksPerSecond,
                // formatted with one decimal.
                float ms = (logStopwatch.ElapsedTicks / (float)TimeSpan.TicksPerSecond);
                string msString = "[" + Lorrevia.Utils.GameMath.FloatToString(ms, "0.0") + "] ";
                if (type == LogType.Assert) {
                    File.AppendAllText(logFilePath, msString + condition + Environment.NewLine + Environment.NewLine);
                }
                else {
                    File.AppendAllText(logFilePath, msString + condition + Environment.NewLine + Environment.NewLine + stackTrace + Environment.NewLine);
                }
            }
        } finally {

        }
    }

    /// <summary>
    /// An Error result throws, and Awake catches it as an initialization error. A CloseSteam result
    /// quits and returns, skipping every later step here.
    /// </summary>
    private void InitializePlatform ()
    {
        SteamPlatformInterface.InitResult initResult = SteamPlatformInterface.Init(this, (uint)SteamAppId);
        if (initResult == SteamPlatformInterface.InitResult.Error) {
            throw new Exception ("Error initializing Steam. Start steam before running the game.");
        }
        else if (initResult == SteamPlatformInterface.InitResult.CloseSteam) {
            Debug.Log ("Steam asked the game to close, closing!");
            Application.Quit ();
            return;
        }

        Debug.Log ("Steam API initialized");
        SteamNetworkInterface.Init ();

        string[] cmdLineArgs = System.Environment.GetCommandLineArgs();
        // "-profile" turns on the binary profiler log only in debug builds; "-disableController"
        // swaps the SDL2 gamepad manager for the dummy one.
        if (Debug.isDebugBuild && cmdLineArgs.Contains ("-profile")) {
            UnityEngine.Profiling.Profiler.logFile = "profile";
            UnityEngine.Profiling.Profiler.enableBinaryLog = true;
            UnityEngine.Profiling.Profiler.enabled = true;
        }

        if (cmdLineArgs.Contains("-disableController")) {
            DummyGamepadManager.Init();
        } else {
            SDL2GamepadManager.Init();
        }

        // "-allowBackground" lets input stay enabled while unfocused; OnApplicationFocus checks
        // this flag.
        if (cmdLineArgs.Contains ("-allowBackground")) {
            InputManager.Instance.AllowInputOnlyWhenInFocus = false;
        }

        PlatformInterface.Instance.InitStatManager ();
        PlatformInterface.Instance.InitAwardManager ();
        PlatformInterface.Instance.InitDLCManager ();

        // If player one is already signed in without a ready storage device, a device is
        // requested, and OnInitializePlayerData runs once it is chosen.
        ISignedInGamer mainGamer = PlatformInterface.Instance.GetGamer (PlayerIndex.One);
        if (mainGamer != null && !StorageManager.Instance.PlayerStorageDeviceReady (mainGamer.PlayerIndex)) {
            StorageManager.Instance.AskForStorageDevice (mainGamer.PlayerIndex, (IStorageDevice device, PlayerIndex who) =>
            {
                OnInitializePlayerData ();
            });
        }
    }

    /// <summary>
    /// Invite handlers are registered only when a network interface exists; without one, the invite
    /// properties stay null.
    /// </summary>
    private void SetupInvites ()
    {
       if (NetworkInterface.Instance != null) {
            NetworkInterface.Instance.RegisterInviteAccepted (_InviteAccepted);
            NetworkInterface.Instance.RegisterPartyInviteAccepted (_PartyInviteAccepted);
        }
    }

    /// <summary>
    /// Set by _InviteAccepted and kept until ClearInviteAccepted, so a menu loaded later can still
    /// act on it.
    /// </summary>
    public InviteAcceptedArgs InviteAccepted
    {
        get { return inviteAccepted; }
    }

    public void ClearInviteAccepted ()
    {
        inviteAccepted = null;
    }

    public InviteAcceptedArgs InvitePartyAccepted
    {
        get { return invitePartyAccepted; }
    }

    public void ClearInvitePartyAccepted ()
    {
        invitePartyAccepted = null;
    }

    public PartyJoinGameArgs PartyJoinGameArgs
    {
        get { return partyJoinGameArgs; }
    }

    public void ClearPartyJoinGameArgs ()
    {
        partyJoinGameArgs = null;
    }

    /// <summary>
    /// Has three outcomes. MessageQueued runs the waiting coroutine. Show opens a localized box and
    /// calls onFinished when it closes. Anything else, including Show with no PanelManager, calls
    /// onFinished at once. onFinished may be null.
    /// </summary>
    public void ShowOnlineRestrictionMessage (PlayerIndex player, Action onFinished = null)
    {
        OnlineRestrictionNotifyResult notifyResult = Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionMessage(player, UseUGC);
        if (notifyResult == OnlineRestrictionNotifyResult.MessageQueued) {
            StartCoroutine (ShowOnlineRestrictionCoroutine (player, onFinished));
        }
        else if (notifyResult == OnlineRestrictionNotifyResult.Show && PanelManager.Instance != null) {
            PanelManager.Instance.ShowMessageBox (
                Localization.Get ("OnlineRestrictionTitle", true),
                Localization.Get ("OnlineRestrictionText", true),
                (bool b) =>
                {
                    if (onFinished != null) {
                        onFinished();
                    }
                });
        }
        else {
            if (onFinished != null) {
                onFinished();
            }
        }
    }

    /// <summary>
    /// A please-wait panel is pushed while the platform coroutine runs. It is popped only if it is
    /// still the current panel, so a panel pushed above it is left alone.
    /// </summary>
    private IEnumerator ShowOnlineRestrictionCoroutine (PlayerIndex player, Action onFinished)
    {
        GameObject panel = null;
        if (PanelManager.Instance != null) {
            panel = PanelManager.Instance.Push ("UI/Menu/PleaseWait");
        }

        Lorrevia.Utils.Future<OnlineRestrictionNotifyResult> result = new Lorrevia.Utils.Future<OnlineRestrictionNotifyResult>();
        yield return Lorrevia.Game.PlatformInterface.Instance.ShowOnlineRestrictionCoroutine(player, UseUGC, result);
        if (PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null && PanelManager.Instance.CurrentPanel.gameObject == panel) {
            PanelManager.Instance.Pop ();    
        }

        if (onFinished != null)
            onFinished ();
    }

    /// <summary>
    /// Stores the arguments first. If the invited gamer is the main player, it checks online
    /// permission and either shows the restriction message or joins. Otherwise it resets the
    /// MainMenu start panel to Default and loads MainMenu, with the invite still stored. Exceptions
    /// are logged, not propagated to the network caller.
    /// </summary>
    private void _InviteAccepted (object sender, InviteAcceptedArgs args)
    {
        try {
            Debug.Log ("[Network]Invite accepted! Gamer: " + args.Gamer.Gamertag);
            inviteAccepted = args;
            
            if (GameManager.MainPlayerIndex == args.Gamer.PlayerIndex && GameManager.MainPlayerIndex != null) {
                ISignedInGamer gamer = PlatformInterface.Instance.GetGamer (args.Gamer.PlayerIndex);
                if (gamer != null && !AllowOnlineSessions(gamer)) {
                   ShowOnlineRestrictionMessage(args.Gamer.PlayerIndex);
                }
                else {
                    JoinInvited ();
                }
            }
            else {
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
                UnityEngine.SceneManagement.SceneManager.LoadScene ("MainMenu");
            }
        }
        catch (Exception e) {
            Debug.LogException (e);
        }
    }

    /// <summary>
    /// Same flow as _InviteAccepted, but it stores the party arguments and calls JoinPartyInvited.
    /// </summary>
    private void _PartyInviteAccepted (object sender, InviteAcceptedArgs args)
    {
        try {
            Debug.Log ("[Network]Party invite accepted! Gamer: " + args.Gamer.Gamertag);
            invitePartyAccepted = args;
            
            if (GameManager.MainPlayerIndex == args.Gamer.PlayerIndex && GameManager.MainPlayerIndex != null) {
                ISignedInGamer gamer = PlatformInterface.Instance.GetGamer (args.Gamer.PlayerIndex);
                if (gamer != null && !AllowOnlineSessions (gamer)) {
                    ShowOnlineRestrictionMessage (args.Gamer.PlayerIndex);
                }
                else {
                    JoinPartyInvited ();
                }
            }
            else {
                MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Default;
                UnityEngine.SceneManagement.SceneManager.LoadScene ("MainMenu");
            }
        }
        catch (Exception e) {
            Debug.LogException (e);
        }
    }

    /// <summary>
    /// Leaves any running stage, stops an online session, clears GameManager, and starts a fresh
    /// setup for the main player before loading MainMenu on its JoinInvited panel. It reads
    /// MainPlayerIndex.Value, so a main player must be set.
    /// </summary>
    public virtual void JoinInvited ()
    {
        if (BaseStageScript.HasInstance) {
            StageScript.Instance.ExitGame (false);
        }

        FarmWithFriendsGameData currData;
        if (GameManager.TryGetGameData (out currData) && currData.IsOnline) {
            currData.StopOnline ();
        }

        GameManager.Clear ();

        FarmWithFriendsGameSetup ffGameSetup = new FarmWithFriendsGameSetup (GameManager.MainPlayerIndex.Value, null);
        GameManager.SetSetup (ffGameSetup);
        GameManager.StartGame ();

        MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.JoinInvited;
        UnityEngine.SceneManagement.SceneManager.LoadScene ("MainMenu");
    }

    /// <summary>
    /// Empty defaults for subclasses that support parties.
    /// </summary>
    public virtual void JoinPartyInvited ()
    {
    }

    public virtual void JoinPartyGame (PartyJoinGameArgs inviteArgs)
    {
    }

    /// <summary>
    /// Order each frame: platform tick, gamepad status, input, glyph switching, the runInBackground
    /// guard, cursor, disconnect check, and finally the party update.
    /// </summary>
    protected virtual void Update ()
    {
        if (PlatformInterface.Instance != null) {
            PlatformInterface.Instance.Update ();
        }

        Gamepad.UpdateStatus ();
        InputManager.Instance.Update ();

        float now = Time.realtimeSinceStartup;
        Buttons pressedButton;
        GamepadIndex pressedGamepad = default(GamepadIndex);
        bool anyButtonPressed = Gamepad.AnyButtonPressed (out pressedButton, ref pressedGamepad);
        // Switches to gamepad glyphs on any button press while keyboard glyphs are active, at most
        // once per 0.5 s. Example: after a switch at 3.0 s, presses before 3.5 s are ignored.
        if (anyButtonPressed && !gamepadInput && now - lastControllerFontUpdate >= 0.5f) {
            ISignedInGamer mainGamer = GameManager.MainPlayerIndex != null ? PlatformInterface.Instance.GetGamer (GameManager.MainPlayerIndex.Value) : null;
            // A press counts when there is no main player, or when the main player has a valid
            // gamepad; a main player without a pad never flips the glyphs.
            if (mainGamer == null || (mainGamer.MainGamepad.HasValue && mainGamer.MainGamepad.Value != GamepadIndex.Invalid)) {
                gamepadInput = true;
                gamepadType = GamepadManager.Instance.GetGamepadType (pressedGamepad);
                lastControllerFontUpdate = now;

                UpdateFonts ();
            }
        }
        else if (gamepadInput) {
            CheckAnyKeyPressed ();
        }

        // runInBackground is forced back to true every frame, with a log line each time it had
        // been turned off.
        if (!Application.runInBackground) {
            Application.runInBackground = true;
            Debug.Log ("Re-Setting Application.runInBackground to TRUE at: " + Time.realtimeSinceStartup);
        }

        CheckHideMouse ();
        CheckGamepadDisconnect ();

        if (MilkParty.HasParty) {
            MilkParty.Instance.Update ();
        }
    }

    public bool InitializationError
    {
        get { return initializationError; }
    }
    public Exception InitializationException
    {
        get { return initializationException; }
    }

    public static BaseGameInit Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Folds Path.Combine from left to right; a null first path or null array throws
    /// ArgumentNullException. Example: ("a", "b", "c") becomes Path.Combine(Path.Combine("a", "b"),
    /// "c").
    /// </summary>
    public static string CombinePaths(string path1, params string[] paths)
    {
        if (path1 == null)
        {
            throw new ArgumentNullException("path1");
        }
        if (paths == null)
        {
            throw new ArgumentNullException("paths");
        }
        return paths.Aggregate(path1, Path.Combine);
    }

    /// <summary>
    /// File name is the product name, "_log_" and the local time to the minute, so runs started in
    /// the same minute share a file. The folder is LocalLow/company/product, reached through ".."
    /// from the AppData environment variable.
    /// </summary>
    private string GetLogPath ()
    {
        string fileName = Application.productName + "_log_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".txt";
        return CombinePaths (Environment.GetEnvironmentVariable ("AppData"), "..", "LocalLow", Application.companyName, Application.productName, fileName);
    }

    /// <summary>
    /// Static, so the one-time setup in Awake runs once per process even when more than one
    /// instance awakes.
    /// </summary>
    protected static bool initialized = false;

    /// <summary>
    /// Later instances destroy themselves and stop. The log handler is hooked first so every later
    /// step is captured in the file.
    /// </summary>
    protected virtual void Awake ()
    {
        if (instance == null) {
            instance = this;
        } else {
            DestroyImmediate (gameObject);
            return;
        }

        if (!initialized) {
            try {
                logFilePath = GetLogPath();
                logStopwatch = new Stopwatch();
                logStopwatch.Start();
                Application.logMessageReceivedThreaded += Application_logMessageReceivedThreaded;
                Debug.Log("Log file initialized - " + logFilePath);

                Debug.Log("Initializing platform");

                StringBuilder logMsg = new StringBuilder();
                logMsg.Append("Game version: " + GameGlobals.GAME_VERSION + "\n");
                logMsg.Append("Date: " + DateTime.UtcNow.ToShortDateString() + " " + DateTime.UtcNow.ToShortTimeString() + "\n");
                logMsg.Append("OS: " + SystemInfo.operatingSystem + "\n");
                logMsg.Append("Processor: " + SystemInfo.processorType + " - Count:" + SystemInfo.processorCount + " - Mhz:" + SystemInfo.processorFrequency + "\n");
                logMsg.Append("System RAM:" + SystemInfo.systemMemorySize + "MB\n");
                logMsg.Append("Graphics card: " + SystemInfo.graphicsDeviceName + " - Version: " + SystemInfo.graphicsDeviceVersion + " - RAM: " + SystemInfo.graphicsMemorySize + "MB\n");
                logMsg.Append("Platform: " + SystemInfo.deviceName + " " + SystemInfo.deviceModel + " " + (IntPtr.Size == 8 ? "64bit" : "32bit") + "\n");
                logMsg.Append("System language: " + Application.systemLanguage + "\n");
                logMsg.Append("Resolution: " + Screen.currentResolution.width + "x" + Screen.currentResolution.height + "@" + Screen.currentResolution.refreshRate + " Fullscreen:" + (Screen.fullScreen ? "True" : "False") + " Mode:" + Screen.fullScreenMode + "\n");
                string[] cmdLineArgs = System.Environment.GetCommandLineArgs();
                logMsg.Append("Arguments:");
                if (cmdLineArgs.Length > 0) {
                    foreach (string arg in cmdLineArgs) {
                        logMsg.Append(" " + arg);
                    }
                }
                else {
                    logMsg.Append(" None");
                }

                Debug.Log(logMsg.ToString());

                // Globals come before the platform, and the platform before config and input; an
                // exception at any step skips the rest, including the SignedOut subscription and
                // the initialized flag.
                GameGlobals.Init();
                InitializePlatform();
                Config.GlobalConfig.LoadConfig(OnConfigLoaded);
                cInput.Init();

                Application.runInBackground = true;
                Application.backgroundLoadingPriority = ThreadPriority.High;

                if (EnableGoogleAnalytics && !cmdLineArgs.Contains("-nostats"))
                {
                    GameObject obj = Instantiate(Resources.Load<GameObject>("GoogleAnalytics"));
                    obj.GetComponent<GoogleAnalyticsV4>().bundleVersion = GameGlobals.GAME_VERSION;
                    obj.SetActive(true);
                }

                Preload();

                SetupInvites ();

                // Hook for subclasses, run after all setup above and just before the initialized
                // flag is set.
                Initialized();

                initialized = true;

                PlatformInterface.Instance.SignedOut += OnSignedOut;
            }
            catch (Exception e) {
                initializationException = e;
                Debug.LogException (e, this);
                initializationError = true;
                enabled = false;
            }
        }

        // The object survives scene loads even after an initialization error; glyphs are published
        // only when setup succeeded.
        DontDestroyOnLoad (gameObject);
        
        if (!initializationError) {
            UpdateFonts ();
        }
        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen from dimming.
        Screen.sleepTimeout = -1;

        // The cursor starts confined unless the device is headless.
        if (SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Null) {
            Cursor.lockState = CursorLockMode.Confined;
        }
    }

    /// <summary>
    /// Override this method to do things that have to happen right after the GameInit is initialized
    /// </summary>
    protected virtual void Initialized ()
    {
    }

    /// <summary>
    /// Requires online permission, and UGC permission as well only when the game's UseUGC is true.
    /// Example: with UseUGC false, a gamer who may go online but not use UGC is allowed. It reads
    /// the static Instance, so it must run after Awake.
    /// </summary>
    public static bool AllowOnlineSessions (ISignedInGamer gamer)
    {
        return gamer.AllowOnlineSessions && (!Instance.UseUGC || gamer.AllowUGC);
    }
}
