/*
 * Stores display settings (vsync, resolution, refresh rate, fullscreen mode and quality level) and
 * applies them to Unity. The constructor reads the current screen and quality state as the
 * defaults, so SetDefaults returns to whatever was active when the section was built. Fullscreen
 * mode is stored as an int of the game's own enum and translated to and from Unity's
 * FullScreenMode. Apply sets quality-related globals and changes the resolution only when
 * something differs from the current screen.
 */
using Lorrevia.Utils;
using UnityEngine;

namespace Lorrevia.GameUtils.Config
{
	public class GraphicsConfigSection : ConfigSection
	{
		/// <summary>
		/// These values are saved as ints, so their numbers must stay fixed once config files
		/// exist.
		/// </summary>
		public enum FullScreenModes
		{
			Windowed = 0,
			Fullscreen = 1,
			FullscreenWindowed = 2
		}

		private const string GRAPHICS = "Graphics";
		private const string RESOLUTION = "Resolution";
		private const string REFRESH_RATE = "RefreshRate";
		private const string FULLSCREEN_MODE = "FullscreenMode";
		private const string QUALITY = "Quality";
		private const string VSYNC = "VSync";

		public GraphicsConfigSection() : base(GRAPHICS)
		{
			AddItem(ConfigParameter.CreateBoolParameter(VSYNC, QualitySettings.vSyncCount != 0));
			AddItem(ConfigParameter.CreateInt2Parameter(RESOLUTION, new Int2(Screen.width, Screen.height)));
			AddItem(ConfigParameter.CreateIntParameter(FULLSCREEN_MODE, (int) (ToGameFSMode(Screen.fullScreenMode))));
			AddItem(ConfigParameter.CreateIntParameter(REFRESH_RATE, Screen.currentResolution.refreshRate));
			AddItem(ConfigParameter.CreateIntParameter(QUALITY, QualitySettings.GetQualityLevel()));
		}

		public bool VSync
		{
			get { return GetItem<bool>(VSYNC).Value; }
			set { GetItem<bool>(VSYNC).Value = value; }
		}

		public Int2 Resolution
		{
			get { return GetItem<Int2>(RESOLUTION).Value; }
			set { GetItem<Int2>(RESOLUTION).Value = value; }
		}

		public int RefreshRate
		{
			get { return GetItem<int>(REFRESH_RATE).Value; }
			set { GetItem<int>(REFRESH_RATE).Value = value; }
		}

		public int Quality
		{
			get { return GetItem<int>(QUALITY).Value; }
			set { GetItem<int>(QUALITY).Value = value; }
		}

		public FullScreenModes FullscreenMode
		{
			get { return (FullScreenModes) GetItem<int>(FULLSCREEN_MODE).Value; }
			set { GetItem<int>(FULLSCREEN_MODE).Value = (int) value; }
		}

		/// <summary>
		/// MaximizedWindow and Windowed both map to Windowed, so a maximized window is restored as
		/// a plain window. Any value not listed counts as Fullscreen.
		/// </summary>
		public static FullScreenModes ToGameFSMode(FullScreenMode fsMode)
		{
			switch (fsMode)
			{
				case FullScreenMode.ExclusiveFullScreen:
					return FullScreenModes.Fullscreen;
				case FullScreenMode.FullScreenWindow:
					return FullScreenModes.FullscreenWindowed;
				case FullScreenMode.MaximizedWindow:
				case FullScreenMode.Windowed:
					return FullScreenModes.Windowed;
				default:
					return FullScreenModes.Fullscreen;
			}
			
		}

		/// <summary>
		/// An out-of-range stored int, for example 5, falls through to the default and becomes
		/// ExclusiveFullScreen.
		/// </summary>
		private static FullScreenMode ToUnityFSMode(FullScreenModes fsMode)
		{
			switch (fsMode)
			{
				case FullScreenModes.Windowed:
					return FullScreenMode.Windowed;
				case FullScreenModes.FullscreenWindowed:
					return FullScreenMode.FullScreenWindow;
				default:
					return FullScreenMode.ExclusiveFullScreen;
			}
		}

		protected override void Gather()
		{
			base.Gather();
		}

		public override void Apply()
		{
			base.Apply();

			// Quality 0 turns grass off and caps shader LOD at 150, Quality 1 turns grass on with
			// LOD 150, and 2 or more gives grass with LOD 300.
			QualitySettings.SetQualityLevel(Quality, true);
			GrassTile.EnableGrass = Quality >= 1;
			if (Quality <= 1)
			{
				Shader.globalMaximumLOD = 150;
			}
			else
			{
				Shader.globalMaximumLOD = 300;
			}
			
			Resolution resolution = Screen.currentResolution;
			Int2 screenResolution = Resolution;
			int rate = RefreshRate;
			FullScreenMode fsMode = ToUnityFSMode(FullscreenMode);

			bool changeResolution = false;

			// A change of mode forces a resize even when the size and rate already match.
			if (Screen.fullScreenMode != fsMode)
			{
				changeResolution = true;
			}
			else if (Screen.width != screenResolution.x || Screen.height != screenResolution.y ||
			         resolution.refreshRate != rate)
			{
				changeResolution = true;
			}

			// A stored resolution with a zero width or height, for example 0x0, never triggers a
			// change.
			if (changeResolution && screenResolution.x != 0 && screenResolution.y != 0)
			{
				Debug.Log(
					"Setting resolution to " + screenResolution.x + "x" + screenResolution.y + "@" + rate + "Hz Fullscreen:" + fsMode);
				Screen.SetResolution(screenResolution.x, screenResolution.y, fsMode, rate);

				// Also records the chosen size and mode in PlayerPrefs under the Screenmanager
				// keys.
				PlayerPrefs.SetInt("Screenmanager Resolution Width", screenResolution.x);
				PlayerPrefs.SetInt("Screenmanager Resolution Height", screenResolution.y);
				PlayerPrefs.SetInt("Screenmanager Fullscreen mode", (int) fsMode);
			}
			else
			{
				Debug.Log(
					"Reported resolution: " + screenResolution.x + "x" + screenResolution.y + "@" + rate + "Hz Fullscreen:" + fsMode +
					", no need to change");
			}

			QualitySettings.vSyncCount = VSync ? 1 : 0;
		}
	}
}
