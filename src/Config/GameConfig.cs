/*
 * Holds the per-machine settings file "config.xml" as a single static instance that contains a
 * game section and a sound section. InitInstance creates and loads it once. When machine storage
 * is unsupported, it also adds the global config as a section. ClearInstance saves it and drops
 * it, and SaveConfig saves without dropping it. The volume getters fall back to built-in defaults
 * while no instance exists. The section getters do not, and need InitInstance to have run first.
 */
using System;
using Lorrevia;
using Lorrevia.Game.Storage;
using Lorrevia.GameUtils.Config;
using UnityEngine;

namespace Config
{
    /// <summary>
    /// Singleton machine config. Store only machine config items in this file.
    /// </summary>
    class GameConfig : Lorrevia.GameUtils.Config.ConfigFile
    {        

        #region -=Settings=- 
        private const float DefaultSoundVolume = 0.8f;
        private const float DefaultMusicVolume = 0.5f;
        private const float DefaultMenuVolume = 0.6f;
        private const float DefaultChatVolume = 0.8f;

        private static GameConfig instance;

        // game config props
        GameConfigSection gameConfig;

        SoundConfigSection soundConfig;

        #endregion
        #region -=Initialization=-
        /// <summary>
        /// Sections are added in this order before any load, so loading fills them from the file
        /// and saving writes them out.
        /// </summary>
        public GameConfig(PlayerIndex playerIndex)
            : base(@"config.xml", "Config", playerIndex)
        {
            gameConfig = new GameConfigSection();
            AddItem(gameConfig);

			// Sound volumes start from the default constants, and values read from the file can
			// then replace them.
			soundConfig = new SoundConfigSection(DefaultSoundVolume, DefaultMusicVolume, DefaultMenuVolume);
			AddItem(soundConfig);
        }
        #endregion
        #region -=Static Methods=-
        public static GameConfig Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Calls made after the first one do nothing and do not invoke configLoaded again, even
        /// when a different playerIndex is passed.
        /// </summary>
        public static void InitInstance(PlayerIndex playerIndex, Action configLoaded = null)
        {
            if (instance == null)
            {
                instance = new GameConfig(playerIndex);

                if (!StorageManager.Instance.SupportsMachineStorage)
                {
                    // Without machine storage, global config settings are kept inside this file as
                    // one more section.
                    instance.AddItem(GlobalConfig.Instance);
                }    

                instance.Load(configLoaded);
            }
            
        }

        /// <summary>
        /// Saves before releasing, so a later InitInstance reloads what was saved. It is harmless
        /// to call when no instance exists.
        /// </summary>
        public static void ClearInstance()
        {
            if (instance != null)
            {
                instance.Save();
            }

            instance = null;
        }

        public static bool Initialized
        {
            get
            {
                // True only once the instance exists and its load has finished, which can be later
                // than InitInstance returning.
                return (instance != null) && (instance.ConfigLoaded == true);
            }
        }
        #endregion


        /// <summary>
        /// Get-only with an initializer, so it is always true.
        /// </summary>
        public static bool ShareDeviceFarm { get; } = true;

        public static GameConfigSection GameConfigSection
        {
            get
            {
                // Reads instance without a null check, so calling this before InitInstance throws
                // NullReferenceException. SoundConfig below has the same precondition.
                return instance.gameConfig;
            }
        }

        public static SoundConfigSection SoundConfig
        {
            get
            {
                return instance.soundConfig;
            }
        }
        public static float SoundVolume
        {
            get
            {
                // Returns the default constant until InitInstance has created the instance, so
                // this is usable at startup.
                return instance == null ? DefaultSoundVolume : instance.soundConfig.SoundVolume;
            }
        }
        public static float MusicVolume
        {
            get
            {
                return instance == null ? DefaultMusicVolume : instance.soundConfig.MusicVolume;
            }
        }
        public static float MenuVolume
        {
            get
            {
                return instance == null ? DefaultMenuVolume : instance.soundConfig.MenuVolume;
            }
        }

        /// <summary>
        /// Does nothing when no instance exists.
        /// </summary>
        public static void SaveConfig()
        {
            if(instance != null)
            {
                instance.Save();
            }
        }

    }
}
