/*
 * Spawns short-lived text labels in the UI and keeps each one over a point in the world. Log
 * filters by photo mode, by each local player's busy state and by distance. It then makes one
 * instance per qualifying player, bound to that player's camera, and starts its play coroutine.
 * Each frame, Update projects the stored world position through that camera into canvas
 * coordinates. The coroutine plays the animation after the delay and destroys the object once the
 * lifetime has passed.
 */
using Lorrevia.Utils;
using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A flashy fun text shown in the UI that shows for a brief moment where something happens in the world.
/// </summary>
[DisallowMultipleComponent]
public partial class FloatingText : MonoBehaviour {

	public const string DefaultFloatingText = "UI/FloatingText";
	public const string ErrorFloatingText = "UI/FloatingTextError";
	public const string LevelUpFloatingText = "UI/FloatingTextLevelUp";

	public TextMeshProUGUI Label;

	private float lifeTime;
	private float startTime;
	private Vector3 position;

	public FloatingText() {
		position = Vector3.zero;
	}

	private Camera camera;
	private CameraEffects cameraEffects;

	public Vector3 Position {
		get {
			return position;
		}
		set {
			position = value;
		}
	}

	private void Awake() {
		PanelManager.Instance.AddToWorldUI(transform);
		// Until Update places it, the new label sits far outside the visible area.
		transform.position = new Vector3(-9999, -9999);

		// Detect lifetime
		lifeTime = 2;
		// Lifetime is the child animation's clip length, or 2 seconds when there is none; it is
		// waited in real time, so the time scale does not stretch it.
		Animation anim = GetComponentInChildren<Animation>();

		if (anim != null) {
			lifeTime = anim.clip.length;
		}

		startTime = Time.realtimeSinceStartup;
	}

	private IEnumerator playCoroutine(float delay) {

		yield return new WaitForSecondsRealtime(delay);

		Animation anim = GetComponentInChildren<Animation>();
		if (anim != null) {
			anim.Play();
		}

		yield return new WaitForSecondsRealtime(lifeTime);
		Destroy(gameObject);
	}

	public Camera Camera {
		set {
			camera = value;
			if (camera != null) {
				// When present, the CameraEffects component supplies the viewport rectangle that
				// Update uses instead of the camera's own rect.
				cameraEffects = camera.GetComponent<CameraEffects>();
			}
			else {
				cameraEffects = null;
			}
		}
	}

	private void Update() {
		if (camera == null) {
			Camera = Camera.main;
		}

		if (camera == null) {
			return;
		}

		PanelManager manager = PanelManager.Instance;

		if (manager == null) {
			return;
		}

		Vector3 screenPos = camera.WorldToViewportPoint(position);

		// Behind camera or out of bound: move offscreen
		if (screenPos.z < 0 || !GameMath.InsideBounds(Vector2.zero, Vector2.one, GameMath._XY(screenPos))) {
			screenPos = new Vector3(0, 0, -100000);
			return;
		}



		// Example: viewport point (0.5, 0.5) with rect (0.5, 0, 0.5, 1) on a 1920x1080 screen at
		// scale factor 1 gives x = (0.5*0.5+0.5)*1920 = 1440 and y = 0.5*1080 = 540.
		Rect rect = cameraEffects != null ? cameraEffects.ViewportRect : camera.rect;
		// Account for aspect ratio.
		screenPos.x *= rect.width;
		screenPos.y *= rect.height;

		// Account for camera offset
		screenPos.x += rect.x;
		screenPos.y += rect.y;

		// Account for screen resolution
		screenPos.x *= Screen.width;
		screenPos.y *= Screen.height;

		// Account for canvas scale factor
		screenPos.x /= manager.Canvas.scaleFactor;
		screenPos.y /= manager.Canvas.scaleFactor;

		transform.localPosition = screenPos;
	}

	public static bool CheckDistance(LocalPlayerScript player, Vector3 worldPos) {
		const float DrawingDistance = 24;
		float maxDistance = DrawingDistance * DrawingDistance;

		// Height is ignored and squared lengths are compared: with the 24 unit range the limit is
		// 576, so an XZ offset of (20, 15) gives 625 and fails.
		if ((GameMath._XZ(player.transform.position) - GameMath._XZ(worldPos)).sqrMagnitude <= maxDistance) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Floating text in gameplay.
	/// </summary>
	public static void Log(string text, Vector3 worldPos) {
		// The Perlin noise gives a delay of roughly 0 to 0.4 seconds that is fixed for a given
		// spot but differs between spots.
		Log(text, worldPos, DefaultFloatingText, Mathf.PerlinNoise(worldPos.x * 3.74f, worldPos.z * 4.21f) * 0.4f);
	}

	public static void LogError(string text, Vector3 worldPos) {
		Log(text, worldPos, ErrorFloatingText, 0);
	}

	/// <summary>
	/// Floating text in gameplay.
	/// </summary>
	public static void Log(string text, Vector3 worldPos, string textPrefab = DefaultFloatingText, float delay = 0) {
		if (string.IsNullOrEmpty(text)) {
			return;
		}

		if (StageScript.Instance.PhotoMode) {
			return; // Don't show text in photomode.
		}

		for (int i = 0, l = StageScript.Instance.LocalPlayers.Count; i < l; i++) {
			LocalPlayerScript player = StageScript.Instance.LocalPlayers[i];
			if (player == null) {
				continue;
			}

			// Players busy in chat still get the text; any other busy state skips that player.
			if (player.IsBusy && player.BusyState != LocalPlayerScript.BusyStates.Chat) {
				continue;
			}

			if (!CheckDistance(player, worldPos)) {
				continue;
			}

			GameObject go = Instantiate(Resources.Load(textPrefab)) as GameObject;
			FloatingText instance = go.GetComponent<FloatingText>();
			if (instance.Label != null) {
				instance.Label.text = text;
			}
			instance.position = worldPos;
			instance.Camera = player.Controller.Camera;

			instance.StartCoroutine(instance.playCoroutine(delay));
		}

	}
}
