/*
 * Typed settings section titled "Game" that keeps every value as a generic config item keyed by a
 * string constant, with each property reading and writing that item through GetItem. Enum-valued
 * settings are stored as ints and cast back on read, so the stored number is the member's position
 * in its enum. The constructor registers each key with its default. Gather refreshes the vibration
 * item from the live gamepad state. Apply pushes the current values out to the gamepad, the
 * network voice layer and analytics.
 */
using Lorrevia.GameUtils.Config;
using Lorrevia.Game.Network;
using Lorrevia.Input;

namespace Config
{
    public class GameConfigSection : ConfigSection
    {
        /// <summary>
        /// Stored as an int: Disabled is 0, EnabledSmall 1 and Enabled 2, and Enabled is the
        /// default the constructor registers.
        /// </summary>
        public enum IconSize
        {
            Disabled,
            EnabledSmall,
            Enabled
        }

        public enum TextChatSettingsValues
        {
            /// <summary>
            /// Count is 3, the number of members before it; stored ints are positions, so inserting
            /// or reordering members changes what saved values mean.
            /// </summary>
            Enabled_Censor, Enabled_NoCensor, Disabled, Count
        }

        public enum VoiceChatSettingsValues
        {
            /// <summary>
            /// Count is 4; Apply checks OpenMic, PushToTalk and ReceiveOnly to decide voice
            /// enabling and sending, and Disabled matches none of those checks, so it turns voice
            /// off in both branches.
            /// </summary>
            OpenMic, PushToTalk, ReceiveOnly, Disabled, Count
        }

        public enum SplitScreenModes
        {
            /// <summary>
            /// Horizontal (0) is the default layout, and Count (2) follows the last real mode.
            /// </summary>
            Horizontal,
            Vertical,
            Count
        }

        public enum SafeAreaSizes
        {
            /// <summary>
            /// Default is 0 and is the value the constructor registers.
            /// </summary>
            Default,
            Big
        }

        public enum InterfaceSizes
        {
            /// <summary>
            /// Small is 0, so Default is 1, and Default is the value the constructor registers.
            /// </summary>
            Small,
            Default,
            Big,
            Bigger
        }

        public enum PoiFilter
        {
            /// <summary>
            /// BusStation (0) is the default preferred point of interest.
            /// </summary>
            BusStation,
            Closest
        }

        /// <summary>
        /// Key strings identify the items; the getters, setters and constructor must use the same
        /// constant, and changing a string changes which stored item a property binds to.
        /// </summary>
        private const string SECTION_TITLE = "Game";
        private const string VIBRATION_ENABLED = "Vibration";
        private const string MOUSE_SENSITIVITY = "MouseSensitivity";
        private const string GAMEPAD_SENSITIVITY = "GamepadSensitivity";
        private const string INVERT_X = "InvertX";
        private const string INVERT_Y = "InvertY";
        private const string SHOW_TUTORIAL = "ShowTutorial";
        private const string SHOW_RECYCLE_CONFIRM = "ShowRecycleConfirm";
        private const string DEFAULT_CAMERA = "DefaultCamera";
        private const string EXPERT_MODE = "ExpertMode";
        private const string COMPASS = "Compass";
        private const string RUN_TOGGLE = "RunToggle";
        private const string SHOW_3D_ICONS = "Show3DIcons";
        private const string ENABLE_STATS = "EnableStats";
        private const string INTERFACE_SIZE = "InterfaceSize";
        private const string SAFE_AREA = "SafeArea";
        private const string SPLIT_SCREEN_MODE = "SplitScreenMode";
        private const string SPLIT_SCREEN_BIG_UI = "SplitScreenBigUI";
        private const string PREFERRED_POI = "PreferredPoI";
        private const string VOICE_CHAT_VOLUME = "VoiceChatVolume";
        private const string VOICE_CHAT_SETTINGS = "VoiceChatSettings";
        private const string TEXT_CHAT_SETTINGS = "TextChatSettings";
        private const string RESET_CAMERA_TELEPORT = "ResetCameraTeleport";
        private const string DISABLE_AUDIO_BACKGROUND = "DisableBackgroundAudio";

        /// <summary>
        /// Each property looks its item up on every access rather than caching it, and the generic
        /// argument must match the type the key was registered with in the constructor (bool here).
        /// </summary>
        public bool VibrationEnabled { get { return GetItem<bool>(VIBRATION_ENABLED).Value; } set { GetItem<bool>(VIBRATION_ENABLED).Value = value; } }
        public float GamepadSensitivity { get { return GetItem<float>(GAMEPAD_SENSITIVITY).Value; } set { GetItem<float>(GAMEPAD_SENSITIVITY).Value = value; } }
        public float MouseSensitivity { get { return GetItem<float>(MOUSE_SENSITIVITY).Value; } set { GetItem<float>(MOUSE_SENSITIVITY).Value = value; } }
        public bool InvertX { get { return GetItem<bool>(INVERT_X).Value; } set { GetItem<bool>(INVERT_X).Value = value; } }
        public bool InvertY { get { return GetItem<bool>(INVERT_Y).Value; } set { GetItem<bool>(INVERT_Y).Value = value; } }
        public bool ExpertMode { get { return GetItem<bool>(EXPERT_MODE).Value; } set { GetItem<bool>(EXPERT_MODE).Value = value; } }
        public bool Compass { get { return GetItem<bool>(COMPASS).Value; } set { GetItem<bool>(COMPASS).Value = value; } }
        public bool RunToggle { get { return GetItem<bool>(RUN_TOGGLE).Value; } set { GetItem<bool>(RUN_TOGGLE).Value = value; } }

        public float VoiceChatVolume { get { return GetItem<float>(VOICE_CHAT_VOLUME).Value; } set { GetItem<float>(VOICE_CHAT_VOLUME).Value = value; } }
        /// <summary>
        /// The item holds an int: the setter stores the member's numeric value and the getter casts
        /// it back, so an int outside the enum's range comes back as an unnamed enum value instead
        /// of failing.
        /// </summary>
        public VoiceChatSettingsValues VoiceChatSettings { get { return (VoiceChatSettingsValues)GetItem<int>(VOICE_CHAT_SETTINGS).Value; } set { GetItem<int>(VOICE_CHAT_SETTINGS).Value = (int)value; } }
        public TextChatSettingsValues TextChatSettings { get { return (TextChatSettingsValues)GetItem<int>(TEXT_CHAT_SETTINGS).Value; } set { GetItem<int>(TEXT_CHAT_SETTINGS).Value = (int)value; } }

        public bool ShowTutorial { get { return GetItem<bool>(SHOW_TUTORIAL).Value; } set { GetItem<bool>(SHOW_TUTORIAL).Value = value; } }
        public bool ShowRecycleConfirm { get { return GetItem<bool>(SHOW_RECYCLE_CONFIRM).Value; } set { GetItem<bool>(SHOW_RECYCLE_CONFIRM).Value = value; } }
        public IconSize Show3DIcons { get { return (IconSize)GetItem<int>(SHOW_3D_ICONS).Value; } set { GetItem<int>(SHOW_3D_ICONS).Value = (int)value; } }

        public SplitScreenModes SplitScreenMode { get { return (SplitScreenModes)GetItem<int>(SPLIT_SCREEN_MODE).Value; } set { GetItem<int>(SPLIT_SCREEN_MODE).Value = (int)value; } }
        public bool SplitScreenBigUI { get { return GetItem<bool>(SPLIT_SCREEN_BIG_UI).Value; } set { GetItem<bool>(SPLIT_SCREEN_BIG_UI).Value = value; } }

        public SafeAreaSizes SafeArea { get { return (SafeAreaSizes)GetItem<int>(SAFE_AREA).Value; } set { GetItem<int>(SAFE_AREA).Value = (int)value; } }
        public InterfaceSizes InterfaceSize { get { return (InterfaceSizes)GetItem<int>(INTERFACE_SIZE).Value; } set { GetItem<int>(INTERFACE_SIZE).Value = (int)value; } }
        public PoiFilter PreferredPoi { get { return (PoiFilter)GetItem<int>(PREFERRED_POI).Value; } set { GetItem<int>(PREFERRED_POI).Value = (int)value; } }

        public bool EnableStats { get { return GetItem<bool>(ENABLE_STATS).Value; } set { GetItem<bool>(ENABLE_STATS).Value = value; } }

        /// <summary>
        /// Camera mode is kept as an int of an enum declared on the camera class, defaulting to
        /// ThirdPerson.
        /// </summary>
        public MilkThirdPersonCamera.CameraModes DefaultCamera { get { return (MilkThirdPersonCamera.CameraModes)GetItem<int>(DEFAULT_CAMERA).Value; } set { GetItem<int>(DEFAULT_CAMERA).Value = (int)value; } }

        public bool DisableBackgroundAudio { get { return GetItem<bool>(DISABLE_AUDIO_BACKGROUND).Value; } set { GetItem<bool>(DISABLE_AUDIO_BACKGROUND).Value = value; } }
        public bool ResetCameraOnTeleport { get { return GetItem<bool>(RESET_CAMERA_TELEPORT).Value; } set { GetItem<bool>(RESET_CAMERA_TELEPORT).Value = value; } }

        /// <summary>
        /// Passes "Game" as the section title, then registers one item per key with its default; a
        /// key not added here has no item behind its property.
        /// </summary>
        public GameConfigSection() : base(SECTION_TITLE)
        {
            AddItem(ConfigParameter.CreateBoolParameter(VIBRATION_ENABLED, true));
            AddItem(ConfigParameter.CreateBoolParameter(INVERT_X, false));
            AddItem(ConfigParameter.CreateBoolParameter(INVERT_Y, false));
            AddItem(ConfigParameter.CreateBoolParameter(EXPERT_MODE, false));
            AddItem(ConfigParameter.CreateBoolParameter(COMPASS, false));

            // Mouse defaults to 4 and gamepad to 0.5, each as its own float item.
            AddItem(ConfigParameter.CreateFloatParameter(MOUSE_SENSITIVITY, 4));
            AddItem(ConfigParameter.CreateFloatParameter(GAMEPAD_SENSITIVITY, 0.5f));

            AddItem(ConfigParameter.CreateFloatParameter(VOICE_CHAT_VOLUME, 0.8f));
            // Voice chat defaults to PushToTalk and text chat to Enabled_Censor, both stored as
            // ints.
            AddItem(ConfigParameter.CreateIntParameter(VOICE_CHAT_SETTINGS, (int)VoiceChatSettingsValues.PushToTalk));
            AddItem(ConfigParameter.CreateIntParameter(TEXT_CHAT_SETTINGS, (int)TextChatSettingsValues.Enabled_Censor));

            AddItem(ConfigParameter.CreateBoolParameter(SHOW_TUTORIAL, true));
            AddItem(ConfigParameter.CreateBoolParameter(SHOW_RECYCLE_CONFIRM, true));

            AddItem(ConfigParameter.CreateBoolParameter(RUN_TOGGLE, false));
            AddItem(ConfigParameter.CreateBoolParameter(ENABLE_STATS, true));
            AddItem(ConfigParameter.CreateIntParameter(DEFAULT_CAMERA, (int)MilkThirdPersonCamera.CameraModes.ThirdPerson));
            AddItem(ConfigParameter.CreateIntParameter(SHOW_3D_ICONS, (int)IconSize.Enabled));

            AddItem(ConfigParameter.CreateIntParameter(SAFE_AREA, (int)SafeAreaSizes.Default));
            AddItem(ConfigParameter.CreateIntParameter(INTERFACE_SIZE, (int)InterfaceSizes.Default));
            AddItem(ConfigParameter.CreateIntParameter(PREFERRED_POI, (int)PoiFilter.BusStation));

            AddItem(ConfigParameter.CreateIntParameter(SPLIT_SCREEN_MODE, (int)SplitScreenModes.Horizontal));
            AddItem(ConfigParameter.CreateBoolParameter(SPLIT_SCREEN_BIG_UI, true));
            AddItem(ConfigParameter.CreateBoolParameter(RESET_CAMERA_TELEPORT, false));
            AddItem(ConfigParameter.CreateBoolParameter(DISABLE_AUDIO_BACKGROUND, false));
        }

        /// <summary>
        /// Runs base.Gather first and then overwrites the vibration item with the gamepad's current
        /// flag, so that flag is the last value written to the item.
        /// </summary>
        protected override void Gather()
        {
            base.Gather();
            GetItem<bool>(VIBRATION_ENABLED).Value = Lorrevia.Input.Gamepad.VibrationEnabled;
        }

        public override void Apply()
        {
            // Base Apply runs before the values below are pushed out, and vibration is copied to
            // the gamepad on every Apply.
            base.Apply();

            Gamepad.VibrationEnabled = GetItem<bool>(VIBRATION_ENABLED).Value;

            // Without a network instance all voice settings are skipped on this call.
            if(NetworkInterface.Instance != null)
            {
                // With Default voice support only PushToTalk and OpenMic enable voice, and neither
                // volume nor send mode is set in this branch.
                if(NetworkInterface.Instance.VoiceSupport == VoiceSupportMode.Default)
                {
                    NetworkInterface.Instance.VoiceEnabled = VoiceChatSettings == VoiceChatSettingsValues.PushToTalk || VoiceChatSettings == VoiceChatSettingsValues.OpenMic;
                }
                else
                {
                    // Here ReceiveOnly also enables voice: ReceiveOnly gives VoiceEnabled true and
                    // SendVoice false, OpenMic gives both true, and PushToTalk gives VoiceEnabled
                    // true with SendVoice false; volume is copied in every case.
                    NetworkInterface.Instance.VoiceEnabled = VoiceChatSettings == VoiceChatSettingsValues.PushToTalk || VoiceChatSettings == VoiceChatSettingsValues.OpenMic || VoiceChatSettings == VoiceChatSettingsValues.ReceiveOnly;
                    NetworkInterface.Instance.VoiceVolume = VoiceChatVolume;
                    NetworkInterface.Instance.SendVoice = VoiceChatSettings == VoiceChatSettingsValues.OpenMic;
                }
            }

            // Opt-out is the inverse of EnableStats, so EnableStats true passes false; the call is
            // skipped when no analytics instance exists.
            if(GoogleAnalyticsV4.instance != null)
            {
                GoogleAnalyticsV4.instance.SetAppLevelOptOut(!EnableStats);
            }
        }
    }
}
