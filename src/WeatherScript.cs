/*
 * Drives the farm's day, night and season look from the farm's season progress. Each frame
 * LateUpdate eases Progress toward the farm clock, maps the farm season to a WeatherData index and
 * calls Refresh. Refresh blends the nearest DaySpots and the neighbouring seasons into sun,
 * ambient, fog and skybox settings, then turns the sun. Init does its setup on the first call
 * only: it clones the sun into a house light, hooks each local player's camera precull so lights
 * and skyboxes switch per view, and gives each player their own weather and season particles.
 * updateFX then eases rain, snow and heat amounts and starts or stops particles, the rainbow and
 * the aurora.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using Logic.Farm.House;
using Lorrevia.Utils;

public class WeatherScript : MonoBehaviour {
	[Header("Weather Properties")]
	public WeatherSpotDefinition[] DaySpots; //We could use an array of key values to just specify spots we need, all in one list.
	/// <summary>
	/// Progress as it stood when the current LateUpdate began; it is compared with the new value to
	/// detect a spot change.
	/// </summary>
	float lastProgress;

	/// <summary>
	/// Index into WeatherData. LateUpdate overwrites it from the farm's current season, with Spring
	/// as 0 through Winter as 3.
	/// </summary>
	[Range(0, 3)]
	public int Season;
	public WeatherSeasonDefinition[] WeatherData;

	/// <summary>
	/// Spots at or after this index count as night. FirstNightSpotIndex / DaySpots.Length is also
	/// the share of Progress spent in daytime.
	/// </summary>
	public int FirstNightSpotIndex;

	/// <summary>
	/// Position in the season cycle. ProgressToSpot wraps it, so a value of 1 maps back to spot 0.
	/// </summary>
	[Range(0, 1)]
	public float Progress = 0.5f;

	Light sunlight;
	Light houseLight;
	Color sunColorOutside;
	Material skyboxMaterial;
	ReflectionProbe reflection;
	GameObject target;
	public Light Sunlight { get { return sunlight; } }
	public Color SunColorOutside { get { return sunColorOutside; } }
	public Material SkyboxMaterial { get { return skyboxMaterial; } }
	public ReflectionProbe Reflection { get { return reflection; } }
	/// <summary>
	/// Reads false while split screen has disabled reflections, whatever the stored flag says. The
	/// setter applies the same combination to the probe straight away.
	/// </summary>
	public bool EnableReflections {
		get {
			return enableReflections && !reflectionsDisabledDueToSplitScreen; 
		}
		set {
			enableReflections = value;
			if ( reflection != null ) {
				reflection.enabled = value && !reflectionsDisabledDueToSplitScreen;
			}
		}
	}
	public bool SunlightCookie { get { return sunlightCookie; } set { sunlightCookie = value; } }
	bool enableReflections = true;
	/// <summary>
	/// Set by Init when there is more than one local player, and never cleared in this class.
	/// </summary>
	bool reflectionsDisabledDueToSplitScreen;
	bool sunlightCookie = true;

	/// <summary>
	/// Season progress divided by the daytime share, clamped to 0..1. With 6 of 8 spots as day,
	/// progress 0.375 gives 0.5, and anything from 0.75 on gives 1.
	/// </summary>
	public float DayProgress {
		get {
			return Mathf.Clamp01(StageScript.Instance.FarmData.SeasonProgress / ((float)FirstNightSpotIndex / (float)DaySpots.Length));
		}
	}

	[Header("Weather FX")]
	public Transform WeatherFX;
	public ParticleSystem RainParticles;
	public ParticleSystem RainCameraParticles;
	public ParticleSystem SnowParticles;
	public ParticleSystem HeatParticles;
	public ParticleSystem NightParticles;

	public GameObject Rainbow;
	Material rainbowMat;
	float rainbowIntensity;
	bool isRainbowSeason;

	public GameObject Aurora;
	Material auroraMat;
	float auroraIntensity;
	bool isAuroraSeason;

	[Header("Season FX")]
	public Transform SeasonFX;
	public ParticleSystem SpringParticles;
	public ParticleSystem SummerParticles;
	public ParticleSystem FallParticles;
	public ParticleSystem WinterParticles;

	/// <summary>
	/// One player's own set of weather and season particles. Rain for the camera sits under that
	/// player's camera, and the rest sits under a WeatherFX object on the player.
	/// </summary>
	class PlayerData {
		public Transform weatherFX;
		public ParticleSystem springParticles;
		public ParticleSystem summerParticles;
		public ParticleSystem fallParticles;
		public ParticleSystem winterParticles;
		public ParticleSystem rainParticles;
		public ParticleSystem rainCameraParticles;
		public ParticleSystem snowParticles;
		public ParticleSystem heatParticles;
		public ParticleSystem nightParticles;
		public LocalPlayerScript player;
	}
	PlayerData[] playerData;
	/// <summary>
	/// Hidden input to checkParticles. updateFX sets it for each player before checking that
	/// player's systems.
	/// </summary>
	bool particlesPlayerInHouse;

	[Header("Skybox FX")]
	public GameObject SkyboxFarm;
	public GameObject SkyboxHouse;
	
	Material skyboxHouseMaterial;
	WeatherEffects currentWeather;
	/// <summary>
	/// HouseSkyboxColor plus 0.1 per channel, computed once in Awake, so later changes to
	/// HouseSkyboxColor don't reach it.
	/// </summary>
	Color houseSkyboxHighlight;
	public Color HouseSkyboxColor = new Color(0.75f, 0.7f, 0.64f);

	public GameObject HouseReflection;
	Renderer houseReflectionWalls;
	Renderer houseReflectionFloor;
	Renderer houseReflectionCeiling;

	Light houseReflectionLight;

	/// <summary>
	/// The house room whose OnMaterialChanged is subscribed. Keeping it lets the handler be removed
	/// when the room changes or the player leaves the house.
	/// </summary>
	HouseRoom lastRoom;
	/// <summary>
	/// Shader property IDs cached by GetShaderIDs, so the per-frame SetColor and SetFloat calls
	/// avoid string lookups.
	/// </summary>
	int skyColorHash;
	int cloudColorHash;
	int equatorColorHash;
	int starColorHash;
	int groundColorHash;
	int sunColorHash;
	int sunSizeHash;
	int sunGlowSizeHash;
	int sunGlowIntensityHash;
	int sunVisibilityHash;
	int rotationHash;
	int sunDirectionHash;
	
	void GetShaderIDs() {
		skyColorHash = Shader.PropertyToID("_SkyColor");
		cloudColorHash = Shader.PropertyToID("_CloudColor");
		equatorColorHash = Shader.PropertyToID("_EquatorColor");
		starColorHash = Shader.PropertyToID("_StarColor");
		groundColorHash = Shader.PropertyToID("_GroundColor");
		sunColorHash = Shader.PropertyToID("_SunColor");
		sunSizeHash = Shader.PropertyToID("_SunSize");
		sunGlowSizeHash = Shader.PropertyToID("_SunGlowSize");
		sunGlowIntensityHash = Shader.PropertyToID("_SunGlowIntensity");
		sunVisibilityHash = Shader.PropertyToID("_SunVisibility");
		sunDirectionHash = Shader.PropertyToID("_SunDirection");
		rotationHash = Shader.PropertyToID("_Rotation");
	}

	static WeatherScript instance;
	public static WeatherScript Instance { get { return instance; } }
	/// <summary>
	/// Minimum real-time seconds between reflection probe renders. Negative values are stored as
	/// their absolute value.
	/// </summary>
	public float ProbeUpdateInternal { 
		get {
			return probeUpdateInterval;
		}
		set {
			probeUpdateInterval = Mathf.Abs(value);
		}
	}
	float probeUpdateInterval = 2;
	float lastReflectionUpdate;
	/// <summary>
	/// Registers the singleton. When HouseReflection is set, it must have Ceiling, Floor and Walls
	/// children with renderers, and those renderers receive room materials later.
	/// </summary>
	void Awake() {
		instance = this;
		reflection = GetComponentInChildren<ReflectionProbe>( true );
		houseSkyboxHighlight = HouseSkyboxColor + new Color( 0.1f, 0.1f, 0.1f );
		if ( HouseReflection != null ) {
			houseReflectionCeiling = SceneUtils.GetChild( HouseReflection, "Ceiling", true ).GetComponent<Renderer>();
			houseReflectionFloor = SceneUtils.GetChild( HouseReflection, "Floor", true ).GetComponent<Renderer>();
			houseReflectionWalls = SceneUtils.GetChild( HouseReflection, "Walls", true ).GetComponent<Renderer>();
			houseReflectionLight = HouseReflection.GetComponentInChildren<Light>();
		}
	}

	// Use this for initialization
	void Start () {
		// Init runs first so that playerData exists before the photo-mode or season events can
		// fire.
		Init();

		if ( BaseStageScript.HasInstance ) {
			// Starting from the saved progress keeps the first LateUpdate from treating the
			// initial value as a spot change.
			Progress = StageScript.Instance.FarmData.SeasonProgress;
			lastProgress = Progress;

			StageScript.Instance.OnPhotoMode += OnPhotoMode;
			StageScript.Instance.FarmData.OnSeasonChange += OnSeasonChange;
		}

		RenderSettings.fog = true;

		if ( Rainbow != null ) {
			updateRainbowSeason();
			Renderer rendererRainbow = Rainbow.GetComponentInChildren<Renderer>();
			if ( rendererRainbow != null ) {
				// Renderer.material returns this renderer's own instance. Alpha starts at 0 so
				// updateFX can fade the rainbow in.
				rainbowMat = rendererRainbow.material;
				rainbowMat.color = new Color( 1, 1, 1, 0 );

			}
		}


		if ( Aurora != null ) {
			Renderer rendererAurora = Aurora.GetComponentInChildren<Renderer>();
			if ( rendererAurora != null ) {
				auroraMat = rendererAurora.material;
				auroraMat.color = new Color( 0, 0, 0, 0 );
				updateAuroraSeason();

			}
		}
	}
	void updateAuroraSeason() {
		// The aurora shows only in winter with snow weather.
		isAuroraSeason = StageScript.Instance.FarmData.CurrentSeason == global::Season.Winter &&  StageScript.Instance.FarmData.CurrentWeather == WeatherEffects.Snow;

		if ( Aurora != null ) {
			Aurora.SetActive( isAuroraSeason );

			if ( isAuroraSeason && auroraMat != null ) {
				// Seeding from the farm's current seed means the same seed always gives the same
				// rotation and palette.
				FastRandom random = new FastRandom( StageScript.Instance.FarmData.FarmRandom.CurrentSeed );

				Aurora.transform.localRotation = Quaternion.AngleAxis( random.NextFloat() * 360, Vector3.up );
				// Each case sets alpha to 0, so updateFX fades the chosen palette in from
				// invisible.
				switch ( random.Next( 0, 5 ) ) {
					case 0: auroraMat.color = new Color( 0.67f, 0.37f, 0.84f, 0.0f ); break;
					case 1: auroraMat.color = new Color( 0.61f, 0.84f, 0.37f, 0.0f ); break;
					case 2: auroraMat.color = new Color( 0.83f, 0.68f, 0.37f, 0.0f ); break;
					case 3: auroraMat.color = new Color( 0.37f, 0.83f, 0.38f, 0.0f ); break;
					case 4: auroraMat.color = new Color( 0.27f, 0.85f, 0.71f, 0.0f ); break;
				}
			}

		}
	}
	void updateRainbowSeason() {
		// The rainbow shows in spring with rain. It also shows on one fixed calendar day read from
		// the local clock, in any season.
		isRainbowSeason = StageScript.Instance.FarmData.CurrentSeason == global::Season.Spring && StageScript.Instance.FarmData.CurrentWeather == WeatherEffects.Rain;

		DateTime now = DateTime.Now;
		isRainbowSeason |= now.Month == 6 && now.Day == 28;

		if ( Rainbow != null ) {
			Rainbow.SetActive( isRainbowSeason );
			if ( isRainbowSeason ) {
				FastRandom random = new FastRandom( StageScript.Instance.FarmData.FarmRandom.CurrentSeed );

				Rainbow.transform.localRotation = Quaternion.AngleAxis( random.NextFloat() * 360, Vector3.up );
			}

		}
	}
	void OnSeasonChange( Season season, WeatherEffects weather ) {
		updateRainbowSeason();
		updateAuroraSeason();
	}
	/// <summary>
	/// Photo mode moves a player's WeatherFX in world space, as seen in LateUpdate. Leaving photo
	/// mode snaps every WeatherFX back onto its player.
	/// </summary>
	void OnPhotoMode( bool photoMode ) {
		if ( !photoMode && playerData != null ) {
			foreach ( PlayerData pd in playerData ) {
				pd.weatherFX.localPosition = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// All the work sits behind the sunlight null check, so Refresh can call this every frame and
	/// only the first call builds state. SkyboxFarm and SkyboxHouse need renderers, and a child
	/// Light must be found by the Sunlight suffix lookup.
	/// </summary>
	public void Init() {
		if ( sunlight == null ) {

			sunlight = gameObject.GetComponentInChildrenWithSuffix<Light>( "Sunlight" );
			if ( sunlightCookie == false ) {
				sunlight.cookie = null;
			}

			// The house light is a copy of the sun, including the cleared cookie, and starts
			// disabled. The camera precull handler enables it in place of the sun for views inside
			// the house.
			houseLight = Instantiate( sunlight.gameObject ).GetComponent<Light>();
			houseLight.transform.parent = sunlight.transform.parent;
			houseLight.enabled = false;
            
			reflection = GetComponentInChildren<ReflectionProbe>(true);
			reflection.enabled = enableReflections && !reflectionsDisabledDueToSplitScreen;
			skyboxMaterial = SkyboxFarm.GetComponent<Renderer>().material;
			skyboxHouseMaterial = SkyboxHouse.GetComponent<Renderer>().material;
			GetShaderIDs();
            
			RenderSettings.ambientMode = AmbientMode.Trilight;
			if ( StageScript.Instance != null ) {
				Progress = StageScript.Instance.FarmData.SeasonProgress;
				target = StageScript.Instance.Player;

				foreach ( LocalPlayerScript p in StageScript.Instance.LocalPlayers ) {
					p.Controller.ThirdPersonCamera.GetComponent<CameraScript>().OnPrecull += WeatherScript_OnPrerender;
				}

				// With more than one local player the probe is switched off, so EnableReflections
				// reads false from then on.
				if (StageScript.Instance.LocalPlayers.Count > 1) {
					reflectionsDisabledDueToSplitScreen = true;
					reflection.enabled = false;
				}
				playerData = new PlayerData[StageScript.Instance.LocalPlayers.Count];
				for (int i = 0; i < StageScript.Instance.LocalPlayers.Count; ++i) {
					LocalPlayerScript p = StageScript.Instance.LocalPlayers[i];
					playerData[i] = new PlayerData();
					playerData[i].player = p;

					//WeatherFX
					GameObject wfx = new GameObject( "WeatherFX" );
					wfx.transform.parent = p.transform;
					wfx.transform.localPosition = Vector3.zero;
					wfx.transform.localRotation = Quaternion.identity;
					playerData[i].weatherFX = wfx.transform;

					// The first player takes the scene's own particle systems; each later player
					// gets a clone, so no system is shared between players.
					bool clone = i > 0;

					playerData[i].fallParticles = MoveParticles( FallParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );
					playerData[i].winterParticles = MoveParticles( WinterParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );
					playerData[i].springParticles = MoveParticles( SpringParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );
					playerData[i].summerParticles = MoveParticles( SummerParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );

					playerData[i].snowParticles = MoveParticles( SnowParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );
					playerData[i].nightParticles = MoveParticles( NightParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );
					playerData[i].heatParticles = MoveParticles( HeatParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );

					//Rain is special for camera (must be rendered over things in distance)
					playerData[i].rainParticles = MoveParticles( RainParticles, wfx.transform, p.PlayerSelection.SplitScreenSlot, clone );
					// This one is parented to the player's camera instead of WeatherFX.
					playerData[i].rainCameraParticles = MoveParticles( RainCameraParticles, p.Controller.ThirdPersonCamera.transform, p.PlayerSelection.SplitScreenSlot, clone );

				}
			}

			// Sets the cubemap for the spot Progress maps to at startup. Later swaps happen in
			// LateUpdate when the spot changes.
			RenderSettings.customReflection = DaySpots[CurrentSpot].FakeReflection;
		}

	}

	/// <summary>
	/// Either reparents ps or instantiates a copy under parent, keeping ps's local position and
	/// rotation in both cases. It then puts the GameObject on LayerPlayerSpecific0 + slot, so slot
	/// 2 lands two layers after it. Only that GameObject's own layer is set.
	/// </summary>
	ParticleSystem MoveParticles( ParticleSystem ps, Transform parent, byte slot, bool clone ) {
		if ( clone ) {
			GameObject go = Instantiate( ps.gameObject, parent );
			go.transform.localPosition = ps.transform.localPosition;
			go.transform.localRotation = ps.transform.localRotation;
			ParticleSystem newPs = go.GetComponent<ParticleSystem>();
			go.layer = GameGlobals.LayerPlayerSpecific0 + slot;
			return newPs;
		} else {
			Vector3 lp = ps.transform.localPosition;
			Quaternion lr = ps.transform.localRotation;
			ps.transform.SetParent( parent );
			ps.transform.localPosition = lp;
			ps.transform.localRotation = lr;
			ps.gameObject.layer = GameGlobals.LayerPlayerSpecific0 + slot;
			return ps;
		}
	}

	/// <summary>
	/// Runs before each player camera culls. Because the lights and skyboxes switch per camera, one
	/// split-screen view can be inside the house while another is outside. The active skybox is
	/// moved onto the camera.
	/// </summary>
	void WeatherScript_OnPrerender(CameraScript obj) {
		bool isHouse = obj.Player.IsInHouse;
		sunlight.enabled = !isHouse;
		houseLight.enabled = isHouse;

		SkyboxFarm.SetActive( !isHouse );
		SkyboxHouse.SetActive( isHouse );

		if ( isHouse ) {
			SkyboxHouse.transform.position = obj.transform.position;
		} else {
			SkyboxFarm.transform.position = obj.transform.position;
		}
	}

	public event Action<int> OnSpotChange;
	public int CurrentSpot { get { return ProgressToSpot( Progress ); } }
	/// <summary>
	/// Floors progress times the spot count, then wraps. With 8 spots, 0.3 gives 2, 0.999 gives 7
	/// and 1.0 gives 0.
	/// </summary>
	public int ProgressToSpot( float progress ) {
		return Mathf.FloorToInt(progress * DaySpots.Length) % DaySpots.Length;
	}

	public bool IsNight { get { return CurrentSpot >= FirstNightSpotIndex; } }

	void LateUpdate() {
		if ( StageScript.Instance == null ) {
			return;
		}

		if ( sunlight != null ) {
			sunlight.transform.localPosition = Vector3.zero;
		}

        // Saved before Progress changes, so the spot comparison below sees only this frame's step.
        lastProgress = Progress;

		// Extrapolates the farm clock: SeasonProgress plus the real time since LastTickTime. Every
		// 1.02e10 DateTime ticks adds 1.0, and at 100 ns per tick that is 1020 seconds.
		float p = StageScript.Instance.FarmData.SeasonProgress + (float)(System.DateTime.Now.Ticks - StageScript.Instance.FarmData.LastTickTime) / 1.02e+10f;
		Season season = StageScript.Instance.FarmData.CurrentSeason;
		currentWeather = StageScript.Instance.FarmData.CurrentWeather;
		
		// There are three cases. A gap over 0.05 that isn't a season wrap jumps straight to p. A
		// small gap eases toward p by Time.deltaTime. Otherwise p has wrapped past 1 while
		// Progress is still near 1. For example, Progress 0.99 and p 0.01 takes the third path:
		// Progress - 1, about -0.01, eases toward 0.01 and is wrapped back to about 0.991.
		if ( Math.Abs(p - Progress) > 0.05f && Math.Abs(p - (Progress - 1)) > 0.05f ) {
			Progress = p;
		} else if ( Math.Abs( p - Progress ) < 0.5f ) {
			Progress = Mathf.Lerp( Progress, p, Time.deltaTime );
		} else {
			// Repeat keeps Progress below 1, so while Progress trails behind a wrap, the visuals
			// use the previous season.
			Progress = Mathf.Repeat( Mathf.Lerp( Progress - 1, p, Time.deltaTime ), 1 );
			if ( Progress < 1 )
				season = SeasonsHelper.PrevSeason( season );
		}

		// Converts the farm season to the WeatherData index that Refresh reads.
		switch (season) {
			case global::Season.Spring: Season = 0; break;
			case global::Season.Summer: Season = 1; break;
			case global::Season.Fall: Season = 2; break;
			case global::Season.Winter: Season = 3; break;
		}

		// Only the primary local player decides where the probe goes.
		bool playerInHouse = StageScript.Instance.LocalPlayer.IsInHouse;
		if ( playerInHouse ) {
			// Inside, the probe sits 1.2 above the room copy placed 50 below the player's house
			// chunk, with a short clip range. Outside, it floats 20 above this object with a long
			// range.
			HouseReflection.transform.position = GameGlobals.House_BaseChunkPosition( StageScript.Instance.LocalPlayer.HouseSlot ) - new Vector3( 0, 50, 0 );
			reflection.transform.position = HouseReflection.transform.position + new Vector3( 0, 1.2f, 0 );
			reflection.nearClipPlane = 0.3f;
			reflection.farClipPlane = 30.0f;
		} else {
			reflection.transform.localPosition = new Vector3( 0, 20, 0 );
			reflection.nearClipPlane = 10;
			reflection.farClipPlane = 500;
			// Leaving the house drops the room subscription, so re-entering resubscribes and
			// force-renders the probe.
			if ( lastRoom != null ) {
				lastRoom.OnMaterialChanged -= updateReflectionMaterials;
				lastRoom = null;
			}
		}


		Refresh();

		int oldSpot = ProgressToSpot( lastProgress );
		int newSpot = ProgressToSpot( Progress );

		// Only a spot change swaps the custom reflection cubemap and raises OnSpotChange.
		if ( newSpot != oldSpot ) {
			RenderSettings.customReflection = DaySpots[newSpot].FakeReflection;
			
			if ( OnSpotChange != null ) {
				OnSpotChange( newSpot );
			}
		}

		if ( StageScript.Instance.PhotoMode ) {
			// In photo mode the weather object sits at half of FarmWorldSize._X0Y(), and the photo
			// player's WeatherFX sits 1.5 below the photo camera.
			transform.position = GameGlobals.FarmWorldSize._X0Y() * 0.5f;
			if ( playerData != null ) {
				byte slot = StageScript.Instance.PhotoModeBehaviour.Player.PlayerSelection.SplitScreenSlot;
				// Skips the move if the photo player's slot has no entry in playerData.
				if ( slot < playerData.Length ) {
					playerData[slot].weatherFX.position = StageScript.Instance.PhotoModeBehaviour.transform.position + new Vector3( 0, -1.5f, 0 );
				}
			}
		} else if ( target != null ) {
			transform.position = target.transform.position;
		}

		updateFX();
	}

	/// <summary>
	/// Each amount moves toward 1 or 0 at 0.2 times unscaled delta time, so time scale doesn't
	/// affect it. Rain and snow snap to 0 below 0.02 once their weather is gone, which lets the
	/// &gt; 0 particle checks turn off; the tint has no snap.
	/// </summary>
	void updateFX() {
		WeatherParams.Instance.RainAmount = Mathf.Lerp( WeatherParams.Instance.RainAmount, currentWeather == WeatherEffects.Rain ? 1 : 0, Time.unscaledDeltaTime * 0.2f );
		if ( WeatherParams.Instance.RainAmount < 0.02f && currentWeather != WeatherEffects.Rain ) {
			WeatherParams.Instance.RainAmount = 0;
		}

		WeatherParams.Instance.SnowAmount = Mathf.Lerp( WeatherParams.Instance.SnowAmount, currentWeather == WeatherEffects.Snow ? 1 : 0, Time.unscaledDeltaTime * 0.2f );
		if ( WeatherParams.Instance.SnowAmount < 0.02f && currentWeather != WeatherEffects.Snow ) {
			WeatherParams.Instance.SnowAmount = 0;
		}

		WeatherParams.Instance.TintAmount = Mathf.Lerp( WeatherParams.Instance.TintAmount, currentWeather == WeatherEffects.Heat ? 1 : 0, Time.unscaledDeltaTime * 0.2f );
		WeatherParams.Instance.IsNight = IsNight;

		Season currentSeason = StageScript.Instance.FarmData.CurrentSeason;

		if ( playerData != null ) {
			for ( int i = 0; i < playerData.Length; ++i ) {
				PlayerData pd = playerData[i];
				// This must be set before this player's checkParticles calls, which read it.
				particlesPlayerInHouse = pd.player.IsInHouse;
				checkParticles( pd.rainParticles, WeatherParams.Instance.RainAmount > 0 );
				checkParticles( pd.rainCameraParticles, WeatherParams.Instance.RainAmount > 0 );
				// Snow and heat particles wait until their amount passes 0.3, and heat also needs
				// daytime.
				checkParticles( pd.snowParticles, WeatherParams.Instance.SnowAmount > 0.3f );
				checkParticles( pd.heatParticles, !IsNight && WeatherParams.Instance.TintAmount > 0.3f );
				checkParticles( pd.nightParticles, WeatherParams.Instance.IsNight );

				checkParticles( pd.springParticles, currentSeason == global::Season.Spring );
				checkParticles( pd.summerParticles, currentSeason == global::Season.Summer );
				checkParticles( pd.fallParticles, currentSeason == global::Season.Fall );
				checkParticles( pd.winterParticles, currentSeason == global::Season.Winter );
			}
		}

		// Eases only while the rainbow condition holds. Alpha peaks at 0.2 and eases toward 0 once
		// Progress reaches 0.6.
		if ( isRainbowSeason && rainbowMat != null ) {
			rainbowIntensity = Mathf.Lerp( rainbowIntensity, isRainbowSeason && Progress < 0.6f ? 1 : 0, Time.deltaTime * 0.2f );
			rainbowMat.color = new Color( 1, 1, 1, 0.2f * rainbowIntensity );
		}

		if ( isAuroraSeason && auroraMat != null ) {
			// Fades in only at night and before Progress 0.98, peaking at alpha 0.4. The palette
			// picked in updateAuroraSeason is kept.
			auroraIntensity = Mathf.Lerp( auroraIntensity, isAuroraSeason && IsNight && Progress < 0.98f ? 1 : 0, Time.deltaTime * 0.2f );
			auroraMat.color = new Color( auroraMat.color.r, auroraMat.color.g, auroraMat.color.b, 0.4f * auroraIntensity );
		}
	}

	/// <summary>
	/// A system that should be off is stopped and deactivated once its last particle is gone. A
	/// system that should be on is stopped and cleared while the player is inside. Outside, a
	/// stopped system is reactivated and played.
	/// </summary>
	void checkParticles( ParticleSystem ps, bool shouldBePlaying ) {
		if ( ps == null )
			return;
		
		bool playerInHouse = particlesPlayerInHouse;
		if ( shouldBePlaying == false ) {
			if ( ps.isPlaying ) {
				ps.Stop();
			}
			if ( ps.gameObject.activeSelf && ps.particleCount == 0) { // Once the particles don't exist, we can stop running this object.
				ps.gameObject.SetActive( false );
			}
		} else if ( playerInHouse && ps.isPlaying ) {
			ps.Stop();
			ps.Clear();
		} else if ( playerInHouse == false && ps.isStopped ) {
			if ( ps.gameObject.activeSelf == false ) {
				ps.gameObject.SetActive( true );
			}
			ps.Play();
		}
	}

	/// <summary>
	/// Calls Init first, so it also works before Start has run.
	/// </summary>
	public void Refresh() {
		Init();

		int weatherSpots = DaySpots.Length;
		int firstNightSpot = Mathf.Clamp(FirstNightSpotIndex, 0, weatherSpots - 1);

		//static weather seasons

		int idx = Mathf.FloorToInt(Progress * weatherSpots) % weatherSpots;
		WeatherSeasonDefinition a = WeatherData[Season];
		WeatherSeasonDefinition b = a;
		int seasonIndexA = Season;
		float seasonLerp = 0;

		// During the first 5% of a season, colours blend in from the previous season. At Progress
		// 0.02, seasonLerp is 0.4 of the way to the current season.
		if (Progress < 0.05f) //interpolate past season 
		{
			seasonIndexA = (Season - 1 + 4) % 4;
			b = WeatherData[seasonIndexA];
			seasonLerp = Progress / 0.05f;
		}

		//interpolate between spots?

		float spotProgress = Mathf.InverseLerp(idx, idx + 1, Progress * weatherSpots);
		float spotSubProgress = 0;
		int indexA = idx, indexB = idx; //for lerping between 2 closest spots 

		if (spotProgress < 0.1f) //interpolate previous spot 
		{
			indexA = (idx - 1 + weatherSpots) % weatherSpots;
			spotSubProgress = (spotProgress + 0.1f) / 0.2f;
		}
		else if (spotProgress > 0.9f) //interpolate next spot
		{
			indexB = (idx + 1) % weatherSpots;
			spotSubProgress = (spotProgress - 0.9f) / 0.2f;
		}

		indexA = Mathf.Clamp(indexA, 0, DaySpots.Length - 1);
		indexB = Mathf.Clamp(indexB, 0, DaySpots.Length - 1);

		LerpBetweenSpots(DaySpots[indexA], DaySpots[indexB], spotSubProgress, b, a, seasonLerp );

		//dynamic weather progress

		float dayProgress = (float)FirstNightSpotIndex / (float)weatherSpots;
		float dayLerp = Mathf.Clamp01(Progress / dayProgress);

		//do some rotating outside
		skyboxMaterial.SetFloat(rotationHash, dayLerp * 360);

		// During the day the sun pitches from 20 to 160 degrees. At night it stays at the 160
		// pitch and turns up to 180 degrees around the vertical axis. With a 0.75 day share,
		// Progress 0.875 gives a 90 degree turn.
		if (idx < FirstNightSpotIndex)
		{
			sunlight.transform.rotation = GetSunPitch(dayLerp);
		}
		else
		{
			float subNightProgress = Mathf.Clamp01((Progress - dayProgress) / (1 - dayProgress));
			sunlight.transform.rotation = Quaternion.AngleAxis(subNightProgress * 180, Vector3.up) * GetSunPitch( 1.0f );
		}

		// The skybox gets the sun's facing so its sun drawing matches the light.
		Vector3 sunDirection = sunlight.transform.forward;
		skyboxMaterial.SetVector( sunDirectionHash, new Vector4( sunDirection.x, sunDirection.y, sunDirection.z, 0 ) );

		renderReflection();
	}

	/// <summary>
	/// Renders only an enabled probe with intensity above 0. Without force, renders are at least
	/// probeUpdateInterval real seconds apart.
	/// </summary>
	void renderReflection( bool force = false ) {
		if ( reflection != null && reflection.enabled && reflection.intensity > 0) {
			if ( force || Time.realtimeSinceStartup - lastReflectionUpdate > probeUpdateInterval ) {
				lastReflectionUpdate = Time.realtimeSinceStartup;
				reflection.RenderProbe();
			}
		}
	}

	/// <summary>
	/// Yaw is fixed at -65 degrees and pitch goes from 20 to 160. While the local player is inside,
	/// pitch is held at 0.4 of the way, which is 76 degrees.
	/// </summary>
	Quaternion GetSunPitch(float progress)
	{
		if ( StageScript.Instance.LocalPlayer.IsInHouse ) {
			progress = 0.4f;
		}
		return Quaternion.AngleAxis( -65, Vector3.up ) * Quaternion.AngleAxis(Mathf.Lerp(20, 160, progress), Vector3.right);
	}

	/// <summary>
	/// Grey from the channel average plus offset, clamped to 0..1. For example, (0.9, 0.6, 0.3)
	/// gives 0.6, and a 0.3 lerp back toward the original then yields (0.69, 0.6, 0.51).
	/// </summary>
	Color getGray( Color original, float offset = 0 ) {
		float mid = Mathf.Clamp01( (original.r + original.g + original.b) / 3f + offset );
		return new Color( mid, mid, mid, 1 );
	}

	/// <summary>
	/// Runs after LerpBetweenSpots has set the outdoor values and derives the indoor ones from
	/// them. The house reflection light stays between 0.6 and 1 in intensity.
	/// </summary>
	void lerpHouseSpots() {
		houseReflectionLight.color = sunlight.color;
		houseReflectionLight.intensity = Mathf.Max( 0.6f, Mathf.Clamp01( sunlight.intensity ) );

		houseLight.color = Color.Lerp( getGray(sunlight.color), sunlight.color, 0.3f);

		Color ambientSkyColor = RenderSettings.ambientSkyColor;
		Color ambientGroundColor = RenderSettings.ambientGroundColor;
		Color ambientEquatorColor = RenderSettings.ambientEquatorColor;
		// The new ambient sky comes from the desaturated old ground colour, and the new ambient
		// ground from the old sky colour.
		RenderSettings.ambientSkyColor = Color.Lerp( getGray( ambientGroundColor ), ambientGroundColor, 0.3f );
		RenderSettings.ambientEquatorColor = Color.Lerp( getGray( RenderSettings.ambientEquatorColor ), RenderSettings.ambientEquatorColor, 0.3f );
		RenderSettings.ambientGroundColor = Color.Lerp( getGray( ambientSkyColor ), ambientSkyColor, 0.3f );

		houseLight.intensity = Mathf.Max( 0.3f, sunlight.intensity * 0.6f);
		// The house skybox takes 75% HouseSkyboxColor over the old ambient colours. The equator
		// uses the brightened highlight with alpha 0.75, and the ground uses alpha 0.
		Color skyColor = Color.Lerp( ambientSkyColor, HouseSkyboxColor, 0.75f );
		skyColor.a = ambientSkyColor.a;
		skyboxHouseMaterial.SetColor( skyColorHash, skyColor );
		skyboxHouseMaterial.SetColor( cloudColorHash, skyColor );
		skyboxHouseMaterial.SetColor( sunColorHash, skyColor );

		skyColor = Color.Lerp( ambientEquatorColor, houseSkyboxHighlight, 0.75f );
		skyColor.a = 0.75f;
		skyboxHouseMaterial.SetColor( equatorColorHash, skyColor );

		skyColor = Color.Lerp( ambientGroundColor, HouseSkyboxColor, 0.75f );
		skyColor.a = 0;
		skyboxHouseMaterial.SetColor( groundColorHash, skyColor );

		if ( StageScript.Instance.LocalPlayer.CurrentHouseTile != null && HouseReflection != null ) {
			HouseRoom currentRoom = StageScript.Instance.LocalPlayer.CurrentHouseTile.Room;

			if (currentRoom != lastRoom) {
				// Moving into a new room swaps the reflection room's materials. The probe render
				// is forced only when no room was tracked before, such as on entering the house.
				updateReflectionMaterials(currentRoom, lastRoom == null);

				if ( lastRoom != null ) {
					lastRoom.OnMaterialChanged -= updateReflectionMaterials;
				}
				lastRoom = currentRoom;
				currentRoom.OnMaterialChanged += updateReflectionMaterials;
            }
		}
	}
    
	/// <summary>
	/// Copies the room's wall, ceiling and floor materials from the shop resources onto the
	/// reflection room, then re-renders the probe.
	/// </summary>
	void updateReflectionMaterials(HouseRoom currentRoom, bool forceRender) {
		HouseRoomWallResourceDefinition wallResource = ShopManager.GetResources<HouseRoomWallResourceDefinition>(currentRoom.Wall);
		HouseRoomFloorResourceDefinition floorResource = ShopManager.GetResources<HouseRoomFloorResourceDefinition>(currentRoom.Floor);
		houseReflectionWalls.material = wallResource.WallMaterial;
		houseReflectionCeiling.material = wallResource.CeilingMaterial;
		houseReflectionFloor.material = floorResource.FloorMaterial;

		renderReflection(forceRender);
	}

	/// <summary>
	/// Handler form for OnMaterialChanged. Edits to the room's materials always force a probe
	/// render.
	/// </summary>
	void updateReflectionMaterials(HouseRoom currentRoom) {
		updateReflectionMaterials(currentRoom, true);
	}

	/// <summary>
	/// The season tint multiplies the sun, ambient and skybox colours but not the fog. The t blend
	/// covers every per-spot value.
	/// </summary>
	void LerpBetweenSpots(WeatherSpotDefinition from, WeatherSpotDefinition to, float t, WeatherSeasonDefinition fromSeason, WeatherSeasonDefinition toSeason, float seasonLerp)
	{
		Color seasonColor = Color.Lerp(fromSeason.Color, toSeason.Color, seasonLerp);

		sunlight.intensity = Mathf.Lerp(from.LightIntensity, to.LightIntensity, t);
		sunColorOutside = Color.Lerp(from.LightColor, to.LightColor, t) * seasonColor;
		sunlight.color = sunColorOutside;
		sunlight.shadowStrength = Mathf.Lerp(from.LightShadowStrength, to.LightShadowStrength, t);

		RenderSettings.ambientSkyColor = Color.Lerp(from.AmbientSky, to.AmbientSky, t) * seasonColor;
		RenderSettings.ambientEquatorColor = Color.Lerp(from.AmbientEquator, to.AmbientEquator, t) * seasonColor;
		RenderSettings.ambientGroundColor = Color.Lerp(from.AmbientGround, to.AmbientGround, t) * seasonColor;

		RenderSettings.fogColor = Color.Lerp(from.FogColor, to.FogColor, t);
		RenderSettings.fogStartDistance = Mathf.Lerp(from.FogStart, to.FogStart, t);
		RenderSettings.fogEndDistance = Mathf.Lerp(from.FogEnd, to.FogEnd, t);

		// House lighting is computed if any local player is inside, since the precull handler may
		// show it in any view.
		bool atleastOneInHouse = false;

		foreach ( LocalPlayerScript player in StageScript.Instance.LocalPlayers ) {
			if ( player.IsInHouse ) {
				atleastOneInHouse = true;
				break;
			}
		}

		if ( atleastOneInHouse ) {
			lerpHouseSpots();
		}

		skyboxMaterial.SetColor(skyColorHash, Color.Lerp(from.SkyColor, to.SkyColor, t) * seasonColor);
		skyboxMaterial.SetColor(cloudColorHash, Color.Lerp(from.CloudColor, to.CloudColor, t) * seasonColor);
		skyboxMaterial.SetColor(equatorColorHash, Color.Lerp(from.EquatorColor, to.EquatorColor, t) * seasonColor);
		skyboxMaterial.SetColor(starColorHash, Color.Lerp(from.StarColor, to.StarColor, t) * seasonColor);
		skyboxMaterial.SetColor(sunColorHash, Color.Lerp(from.SunColor, to.SunColor, t) * seasonColor);
		skyboxMaterial.SetColor(groundColorHash, Color.Lerp(from.GroundColor, to.GroundColor, t) * seasonColor);

		skyboxMaterial.SetFloat(sunSizeHash, Mathf.Lerp(from.SunSize, to.SunSize, t));
		skyboxMaterial.SetFloat(sunGlowSizeHash, Mathf.Lerp(from.SunGlowSize, to.SunGlowSize, t));
		skyboxMaterial.SetFloat(sunGlowIntensityHash, Mathf.Lerp(from.SunGlowIntensity, to.SunGlowIntensity, t));
	}

	/// <summary>
	/// Clears the singleton only if it still points here, and unsubscribes from the stage and farm
	/// events.
	/// </summary>
	void OnDestroy() {
		if (instance == this)
			instance = null;
		
		if ( BaseStageScript.HasInstance ) {
			StageScript.Instance.OnPhotoMode -= OnPhotoMode;
			StageScript.Instance.FarmData.OnSeasonChange -= OnSeasonChange;
		}
		if (rainbowMat != null) {
			Destroy(rainbowMat);
		}
    }
}
