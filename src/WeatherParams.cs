/*
 * Sends weather values to global shader properties. Every frame it sends the snow, rain and tint
 * amounts and a water tint that eases toward a night or day color. Each local player's camera also
 * sets a fade target just before culling, holding a point in xyz and a radius in w. The most
 * recent instance to wake becomes the singleton and disables the one before it.
 */
using UnityEngine;

public class WeatherParams : MonoBehaviour {
    [Range(0,1)]
    public float SnowAmount;
	[Range(0,1)]
    public float RainAmount;
    [Range(0, 1)]
    public float TintAmount;
	int snowHash;
	int rainHash;
	int tintHash;

    public bool IsNight;

    int waterTintHash;
    Color waterTint;
    Color nightWaterTint;
    Color dayWaterTint;
	[ContextMenu("Reset Params")]
	public void ResetParams()
	{
		Shader.SetGlobalFloat(SnowAmountName, SnowAmount);
		Shader.SetGlobalFloat(RainAmountName, RainAmount);
		Shader.SetGlobalFloat(TintAmountName, TintAmount);
		// Moves the fade target far away and gives it a radius of 0.
		Shader.SetGlobalVector(FadeTargetName, new Vector4(1000,1000,1000,0));
	}
	const string SnowAmountName = "_SnowAmount";
	const string RainAmountName = "_RainAmount";
	const string TintAmountName = "_GlobalTintAmount";
	const string FadeTargetName = "_FadeTarget";
	int fadeTargetHash;
	Vector4 fadeTarget;

    void Start() {
        waterTint = new Color(0, 0, 0, 0);
        nightWaterTint = Color.white;
        dayWaterTint = nightWaterTint;
        // The day tint is the night tint with zero alpha, so lerping between them changes only the
        // alpha.
        dayWaterTint.a = 0;

        if (StageScript.HasInstance) {
            foreach (var lp in StageScript.Instance.LocalPlayers) {
                // Subscribing per camera gives each local player's camera its own fade target
                // before it culls.
                lp.Controller.ThirdPersonCamera.GetComponent<CameraScript>().OnPrecull += WeatherParams_OnPrerender;
            }
        }
    }

	void WeatherParams_OnPrerender(CameraScript cam) {
		var lp = cam.Player;
		var tpc = cam.ThirdPersonCamera;

		var pos = lp.transform.position + new Vector3(0, 0.6f, 0);

        fadeTarget = pos;
        fadeTarget.w = 0.6f * 0.7f;

        if (StageScript.Instance.PhotoMode || (lp.IsBusy && !lp.IsInHouse && lp.BusyState == LocalPlayerScript.BusyStates.Shop)) {//iso camera
            var camPos = cam.transform.position + cam.transform.forward * 0.001f;//mulitply is for iso camera when near ground
            fadeTarget.x = camPos.x;
            // The target is lifted 1000 units above the camera, with a radius of 0.
            fadeTarget.y = camPos.y + 1000;
            fadeTarget.z = camPos.z;
            fadeTarget.w = 0;
        } else {
            // Example: at IsoDistance the lerp is 1, so the radius is 0.6 * 1.3 = 0.78; at
            // ThirdPersonDistance it stays 0.6.
            var lerp = Mathf.Clamp01(Mathf.InverseLerp(tpc.ThirdPersonDistance, tpc.IsoDistance, tpc.CurrentDistance));
            fadeTarget.w = 0.6f;
            fadeTarget.w *= Mathf.Lerp(1f, 1.3f, lerp);
        }
		Shader.SetGlobalVector(fadeTargetHash, fadeTarget);
	}

	void OnEnable(){
	
		snowHash = Shader.PropertyToID(SnowAmountName);
		rainHash = Shader.PropertyToID(RainAmountName);
		tintHash = Shader.PropertyToID(TintAmountName);
        waterTintHash = Shader.PropertyToID("_WaterColorOverride");
		fadeTargetHash = Shader.PropertyToID(FadeTargetName);
	}
	
	// Update is called once per frame
	void Update () {
		Shader.SetGlobalFloat(snowHash, SnowAmount);
		Shader.SetGlobalFloat(rainHash, RainAmount );
		Shader.SetGlobalFloat(tintHash, TintAmount);

        var ni = IsNight;
        // The night water tint is suppressed when reflections are off, when there is no stage or
        // no local player, or when the local player is in a house.
        if (WeatherScript.Instance != null && !WeatherScript.Instance.EnableReflections || (StageScript.Instance == null || !StageScript.Instance.HasLocalPlayer || StageScript.Instance.LocalPlayer.IsInHouse)) {
            ni = false;
        }
        // Lerping by deltaTime closes part of the remaining gap each frame, about 1.7% at 60
        // frames per second, so the tint eases in rather than switching at once.
        waterTint = Color.Lerp(waterTint, ni ? nightWaterTint : dayWaterTint, Time.deltaTime);
        Shader.SetGlobalColor(waterTintHash, waterTint);
	}

	static WeatherParams instance;
	public static WeatherParams Instance {
		get { return instance;}
	}

	
	void Awake () {
		if (instance != this && instance != null) {
			instance.enabled = false;
		}
		instance = this;
	}
}
