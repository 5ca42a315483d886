/*
 * Groups three volume settings, sound, music and menu, each a float parameter whose default comes
 * from the constructor. The section and its sound parameter share the name Sound, which gives
 * nested XML like <Sound><Sound>…</Sound><Music>…</Music><Menu>…</Menu></Sound>. Gather and Apply
 * only defer to the base class, so nothing here pushes the volumes into audio.
 */
namespace Lorrevia.GameUtils.Config
{
	public class SoundConfigSection : ConfigSection
	{
		private const string SOUND = "Sound";
		private const string SOUND_VOLUME = "Sound";
		private const string MUSIC_VOLUME = "Music";
		private const string MENU_VOLUME = "Menu";

		public SoundConfigSection(float defaultSoundVolume, float defaultMusicVolume, float defaultMenuVolume) : base(SOUND)
		{
			AddItem(ConfigParameter.CreateFloatParameter(SOUND_VOLUME, defaultSoundVolume));
			AddItem(ConfigParameter.CreateFloatParameter(MUSIC_VOLUME, defaultMusicVolume));
			AddItem(ConfigParameter.CreateFloatParameter(MENU_VOLUME, defaultMenuVolume));
		}

		public float MusicVolume
		{
			get { return GetItem<float>(MUSIC_VOLUME).Value; }
			set { GetItem<float>(MUSIC_VOLUME).Value = value; }
		}

		public float SoundVolume
		{
			get { return GetItem<float>(SOUND_VOLUME).Value; }
			set { GetItem<float>(SOUND_VOLUME).Value = value; }
		}

		public float MenuVolume
		{
			get { return GetItem<float>(MENU_VOLUME).Value; }
			set { GetItem<float>(MENU_VOLUME).Value = value; }
		}


		protected override void Gather()
		{
			base.Gather();
		}

		public override void Apply()
		{
			base.Apply();
		}
	}
}
