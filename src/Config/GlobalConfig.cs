/*
 * Process-wide configuration file, created once by the static constructor, that groups the
 * general, graphics and sound sections with a set of top-level graphics and framerate items.
 * Static accessors expose the single instance and its sections. SaveConfig and LoadConfig choose
 * between this file and the per-player GameConfig depending on whether the storage manager
 * supports machine storage. Without machine storage, loading falls back to defaults and reports
 * completion one frame later.
 */
using Lorrevia.GameUtils.Config;
using UnityEngine;
using System;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;

namespace Config
{
    class GlobalConfig : ConfigFile
    {
        /// <summary>
        /// These three are passed to the sound section; the first two are also what SoundVolume and
        /// MusicVolume return while instance is null.
        /// </summary>
        private const float DefaultSoundVolume = 0.8f;
        private const float DefaultMusicVolume = 0.5f;
        private const float DefaultMenuVolume = 0.6f;

        private static GlobalConfig instance;

        private GraphicsConfigSection graphicsConfig;
        private GeneralConfigSection generalConfig;
        private SoundConfigSection soundConfig;

        private const string ANTIALIASING = "Antialiasing";
        private const string AMBIENT_OCCLUSION = "AmbientOcclusion";
        private const string MOTION_BLUR = "MotionBlur";
        private const string DEPTH_OF_FIELD = "DepthOfField";
        private const string RENDER_SIZE = "RenderSize";
        private const string INITIAL_CONFIG = "InitialConfig";
        private const string LOCK_CURSOR = "LockCursor";
        private const string TARGET_FRAMERATE = "TargetFramerate";
        private const string BG_FRAMERATE = "BGFramerate";

        /// <summary>
        /// Runs before any static member is first used, so Instance and the section accessors see a
        /// constructed object; while this constructor is still running new GlobalConfig(), instance
        /// is null.
        /// </summary>
        static GlobalConfig()
        {
            instance = new GlobalConfig();
        }

        public GlobalConfig() : base("global_config.xml", "Config")
        {
            // Each section is kept in a field so the static accessors can return it directly, and
            // sections are added before the plain items.
            generalConfig = new GeneralConfigSection();
            AddItem(generalConfig);

            graphicsConfig = new GraphicsConfigSection();
            AddItem(graphicsConfig);

            soundConfig = new SoundConfigSection(DefaultSoundVolume, DefaultMusicVolume, DefaultMenuVolume);
            AddItem(soundConfig);

            AddItem(ConfigParameter.CreateIntParameter(AMBIENT_OCCLUSION, (int)AmbientOcclusionLevel.Medium));
            AddItem(ConfigParameter.CreateIntParameter(ANTIALIASING, (int)AntiAliasQuality.Medium));
            AddItem(ConfigParameter.CreateIntParameter(DEPTH_OF_FIELD, (int)DepthOfFieldLevel.Low));
            AddItem(ConfigParameter.CreateIntParameter(MOTION_BLUR, (int)MotionBlurQuality.Low));
            AddItem(ConfigParameter.CreateFloatParameter(RENDER_SIZE, 1));
            AddItem(ConfigParameter.CreateBoolParameter(INITIAL_CONFIG, true));
            AddItem(ConfigParameter.CreateBoolParameter(LOCK_CURSOR, true));
            // Foreground framerate defaults to 200 and background framerate to 60.
            AddItem(ConfigParameter.CreateIntParameter(TARGET_FRAMERATE, 200));
            AddItem(ConfigParameter.CreateIntParameter(BG_FRAMERATE, 60));
        }

        public static GlobalConfig Instance { get { return instance; } }
        public static GraphicsConfigSection GraphicsConfig { get { return instance.graphicsConfig; } }
        public static GeneralConfigSection GeneralConfig { get { return instance.generalConfig; } }
        public static SoundConfigSection SoundConfig { get { return instance.soundConfig; } }

        /// <summary>
        /// The null check only matters for reads made while the static constructor is still
        /// building the instance; SoundVolume then returns 0.8 and MusicVolume 0.5.
        /// </summary>
        public static float SoundVolume { get { return instance == null ? DefaultSoundVolume : instance.soundConfig.SoundVolume; } }
        public static float MusicVolume { get { return instance == null ? DefaultMusicVolume : instance.soundConfig.MusicVolume; } }
        public static float MenuVolume { get { return instance == null ? DefaultSoundVolume : instance.soundConfig.MenuVolume; } }

        public AntiAliasQuality Antialiasing { get { return (AntiAliasQuality)GetItem<int>(ANTIALIASING).Value; } set { GetItem<int>(ANTIALIASING).Value = (int)value; } }
        public MotionBlurQuality MotionBlur { get { return (MotionBlurQuality)GetItem<int>(MOTION_BLUR).Value; }  set { GetItem<int>(MOTION_BLUR).Value = (int)value; } }
        public AmbientOcclusionLevel AmbientOcclusion { get { return (AmbientOcclusionLevel)GetItem<int>(AMBIENT_OCCLUSION).Value; }  set { GetItem<int>(AMBIENT_OCCLUSION).Value = (int)value; } }
        public DepthOfFieldLevel DepthOfField { get { return (DepthOfFieldLevel)GetItem<int>(DEPTH_OF_FIELD).Value; }  set { GetItem<int>(DEPTH_OF_FIELD).Value = (int)value; } }
        public bool LockCursor { get { return GetItem<bool>(LOCK_CURSOR).Value; }  set { GetItem<bool>(LOCK_CURSOR).Value = value; } }
        public int TargetFramerate { get { return GetItem<int>(TARGET_FRAMERATE).Value; } set { GetItem<int>(TARGET_FRAMERATE).Value = value; } }
        public int BGFramerate { get { return GetItem<int>(BG_FRAMERATE).Value; } set { GetItem<int>(BG_FRAMERATE).Value = value; } }
        public bool DoInitialConfig { get { return GetItem<bool>(INITIAL_CONFIG).Value; } set { GetItem<bool>(INITIAL_CONFIG).Value = value; } }
        public float RenderSize { get { return GetItem<float>(RENDER_SIZE).Value; } set { GetItem<float>(RENDER_SIZE).Value = value; } }
        
        /// <summary>
        /// With machine storage this file is saved; otherwise only GameConfig is saved, and only if
        /// it has an instance, so this file's values are not written.
        /// </summary>
        public static void SaveConfig()
        {
            if(StorageManager.Instance.SupportsMachineStorage)
            {
                instance.Save();
            }
            else
            {
                if(GameConfig.Instance != null)
                {
                    GameConfig.Instance.Save();
                }
            }
        }

        /// <summary>
        /// With machine storage the callback is handed to Load; otherwise defaults replace the
        /// current values, and the loaded flag and callback follow one frame later through a
        /// coroutine on BaseGameInit.
        /// </summary>
        public static void LoadConfig(Action configLoaded)
        {
            if(StorageManager.Instance.SupportsMachineStorage)
            {
                instance.Load(configLoaded);
            }
            else
            {
                instance.SetDefaults();
                BaseGameInit.Instance.StartCoroutine(Coroutines.DelayOneFrame(() =>
                {
                    // The flag is set before the callback, so anything the callback triggers sees
                    // the config as loaded.
                    instance.configLoaded = true;
                    configLoaded.Invoke();
                }, false));
            }
        }

        public override void Apply()
        {
            base.Apply();
        }
    }
}
