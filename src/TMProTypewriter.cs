using System;
using UnityEngine;
using Lorrevia.Utils;
using TMPro;
using System.Collections;

[RequireComponent (typeof (TMP_Text))]
public class TMProTypewriter : MonoBehaviour {

	/// <summary>
	///     Contains the information on how long a character should last in the animation state based
	///     on the time when it is triggered.
	/// </summary>
	private struct CharAnimState {
		/// <summary>
		///     How long the character has been animated.
		/// </summary>
		public float Life;

		/// <summary>
		///     The rotation of the character.
		/// </summary>
		public float Rotation;
	}

	[Header ("Typewriter Properties")]

	/// <summary>
	///     The time between each characters
	/// </summary>
	[Range (0.016f, 0.5f)]
	public float TimePerChar = 0.02f;

	/// <summary>
	///     Stop for this amount of seconds after Full Stops.
	/// </summary>
	[Range (0f, 1f)]
	public float TimerPerFullStop = 0.75f;

	[Header ("Animation Properties")]

	/// <summary>
	///     How long a character should be animated in the animation state.
	/// </summary>
	[Range (0.016f, 0.5f)]
	public float AnimationPerChar = 0.2f;

	/// <summary>
	///     The maximum rotation variation for a character.
	/// </summary>
	[Range(0f, 180f)]
	public float RotationVariation = 25f;

    /// <summary>
    ///     How transparent the character should be, based on the life since it was animated.
    /// </summary>
    public AnimationCurve Transparency = new AnimationCurve (new Keyframe[] {
		new Keyframe(0f, 0f),
		new Keyframe(1f, 1f),
	});

	/// <summary>
	///     How big the character should be, based on the life since it was animated.
	/// </summary>
	public AnimationCurve Scale = new AnimationCurve (new Keyframe[] {
		new Keyframe(0f, 1f),
		new Keyframe(1f, 0f),
	});

	/// <summary>
	///     How big the animation should be relative to it's default size.
	/// </summary>
	public float ScaleIntensity = 1f;

	/// <summary>
	///     How much the character should be offset horizontally, based on the life since it was animated.
	/// </summary>
	public AnimationCurve HorizontalOffset = new AnimationCurve (new Keyframe[] {
		new Keyframe(0f, 0 ),
		new Keyframe(1f, 0 ),
	});

	/// <summary>
	///     How much the character should be offset vertically, based on the life since it was animated.
	/// </summary>
	public AnimationCurve VerticalOffset = new AnimationCurve (new Keyframe[] {
		new Keyframe(0, 1 ),
		new Keyframe(1f, 0 ),
	});

    /// <summary>
    ///     How intense the horizontal offset should be.
    /// </summary>
    public float HorizontalIntensity;

	/// <summary>
	///     How intense the vertical offset should be.
	/// </summary>
	public float VerticalIntensity;

	/// <summary>
	///     Draw all of the text again once the typewriter has finished.
	/// </summary>
	public bool Loop;

	public bool PlayOnEnable;

	/// <summary>
	///     Called when the typewriter has finished typing.
	/// </summary>
	public event Action OnTypewriterFinish;

	private CanvasGroup canvas;
	private TextMeshProUGUI textComponent;

	private CharAnimState[] charState;

	private AudioSource aSource;
	private float volume;

	private Coroutine coroutine;

	private void OnEnable () {
		if (PlayOnEnable)
			Play ();
	}

	private void Awake () {
		textComponent = GetComponent<TextMeshProUGUI> ();
		aSource = GetComponent<AudioSource> ();
		if (aSource != null)
			volume = aSource.volume;
		// The CanvasGroup hides the whole text before the first character. It never blocks clicks
		// to the UI behind it.
		canvas = gameObject.AddMissingComponent<CanvasGroup> ();
		canvas.blocksRaycasts = false;
		canvas.interactable = false;
	}

	/// <summary>
	///     Resets the typerwriter. Will remove all text being typed and all transforms being edited.
	/// </summary>
	public void Reset () {
		init ();

		if (textComponent != null) {

			textComponent.ClearMesh ();
			textComponent.ForceMeshUpdate ();
		}
	}

	private void init () {

		if (canvas != null)
			canvas.alpha = 1f;

		// Stops the audio source.
		if (aSource != null) {
			aSource.Stop ();
		}

		// Stops the coroutine.
		if (coroutine != null) {
			StopCoroutine (coroutine);
		}
	}

	[ContextMenu ("Play")]
	/// <summary>
	///     Create typerwriter action and later animation sequence has set intervals.
	/// </summary>
	public void Play () {
		init ();

		if (!Loop) {
			// The text starts invisible so the full text doesn't flash for a frame before the mesh
			// is rewritten.
			canvas.alpha = 0;
		}

		// Loads the typewritting coroutine.
		coroutine = StartCoroutine (AnimateText ());
	}

	private IEnumerator AnimateText () {
		while (true) {
			// This waits one frame so TMP has built its text info before it is read.
			yield return null;

			TMP_TextInfo textInfo = textComponent.textInfo;
			// Gets a copy of the mesh before it has started being modified, so it can be knowned on how scale should look.
			TMP_MeshInfo[] originalMeshArr = textInfo.CopyMeshInfoVertexData ();
			int charCount = textInfo.characterCount;

			// Resets the state of all chars.
			if (charState == null || charCount > charState.Length) {
				charState = new CharAnimState[charCount];
			}

			for (int i = 0; i < charCount; i++) {
				charState[i].Life = 0;
				charState[i].Rotation = UnityEngine.Random.Range (-RotationVariation, RotationVariation);
			}

			yield return null;

			float timer1 = UnityEngine.Time.time;
			float timer2 = UnityEngine.Time.time;
			bool fullStop = false;
			float secondsPerChar = TimePerChar;
			byte alpha = 0;
			int i2C = 0;

			if (aSource != null) {
				aSource.pitch = 1f + UnityEngine.Random.Range (-0.15f, 0.15f);
				aSource.volume = 0;

				aSource.Play ();
			}

			// The loop ends once the last character has finished its animation. It is skipped
			// entirely when there are no characters.
			while (charState.Length > 0 && charCount > 0 && charCount <= charState.Length && charState[charCount - 1].Life <= AnimationPerChar) {
				timer1 = UnityEngine.Time.time;
				yield return null;

				// Get deltaTime since last frame.
				float deltaTime = UnityEngine.Time.time - timer1;

				// Looks if the current character looks like a period " . ". If so, increase delay before next letter by Timer.
				secondsPerChar = TimePerChar;
				if (fullStop) {
					secondsPerChar += TimerPerFullStop;
				}

				if (aSource != null) {
					aSource.volume = fullStop ? 0 : volume;
				}

				// i2C increases 1 after it's time to animate a new character.
				if (UnityEngine.Time.time - timer2 > secondsPerChar) {
					// This is capped at charCount, so the character lookup below stays in range.
					// It only runs once i2C is at least 1, so i2C - 1 is never negative.
					i2C = Mathf.Min (charCount, i2C + 1);
					timer2 = UnityEngine.Time.time;
					fullStop = textInfo.characterInfo[i2C - 1].character == '.';
				}

				for (int i = 0; i < charCount; i++) {

					// Gets the vertex info and character index
					if (i < i2C) {
						charState[i].Life += deltaTime;
					}
					int charIndex = textInfo.characterInfo[i].materialReferenceIndex;
					int vertexIndex = textInfo.characterInfo[i].vertexIndex;

					// If character isn't visible, no animation will be run.
					if (!textInfo.characterInfo[i].isVisible)
						continue;

					// Life is normalised for the curves. For example, 0.1 s into an
					// AnimationPerChar of 0.2 gives 0.5.
					float lifePct = Mathf.Clamp01 (charState[i].Life / AnimationPerChar);

					// Transparency.
					Color32[] color = textInfo.meshInfo[charIndex].colors32;
					alpha = (byte) Mathf.Lerp (0f, 255, Transparency.Evaluate (lifePct));
					color[vertexIndex + 0].a = alpha;
					color[vertexIndex + 1].a = alpha;
					color[vertexIndex + 2].a = alpha;
					color[vertexIndex + 3].a = alpha;

					// Scale & rotation
					Vector3[] originalVertices = originalMeshArr[charIndex].vertices;
					Vector3[] vertices = textInfo.meshInfo[charIndex].vertices;

					// Scale and rotate around the center of the character.

					Vector2 origin = (originalVertices[vertexIndex + 0] + originalVertices[vertexIndex + 2]) / 2;

					Vector3 offset = origin;

	                vertices[vertexIndex + 0] = originalVertices[vertexIndex + 0] - offset;
	                vertices[vertexIndex + 1] = originalVertices[vertexIndex + 1] - offset;
	                vertices[vertexIndex + 2] = originalVertices[vertexIndex + 2] - offset;
	                vertices[vertexIndex + 3] = originalVertices[vertexIndex + 3] - offset;

	                // The curve value adds to a base of 1. With the default curve a character
	                // starts at twice its size and ends at normal size.
	                float scale = Scale.Evaluate (lifePct) * ScaleIntensity + 1f;
	                float rotate = Mathf.Lerp (charState [i].Rotation, 0f, lifePct);
					Vector3 position = new Vector3 (HorizontalOffset.Evaluate (lifePct) * HorizontalIntensity, VerticalOffset.Evaluate (lifePct) * VerticalIntensity, 0);
					Matrix4x4 matrix = Matrix4x4.TRS (position * 1, Quaternion.Euler (0, 0, rotate), Vector3.one * scale);

					vertices[vertexIndex + 0] = matrix.MultiplyPoint3x4 (vertices[vertexIndex + 0]);
					vertices[vertexIndex + 1] = matrix.MultiplyPoint3x4 (vertices[vertexIndex + 1]);
					vertices[vertexIndex + 2] = matrix.MultiplyPoint3x4 (vertices[vertexIndex + 2]);
					vertices[vertexIndex + 3] = matrix.MultiplyPoint3x4 (vertices[vertexIndex + 3]);

					vertices[vertexIndex + 0] += offset;
					vertices[vertexIndex + 1] += offset;
					vertices[vertexIndex + 2] += offset;
					vertices[vertexIndex + 3] += offset;
				}

	            // Apply all the changes to the mesh.
	            for (int i = 0; i < textInfo.meshInfo.Length && i < textInfo.materialCount; i++) {
					textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
					textComponent.UpdateGeometry (textInfo.meshInfo[i].mesh, i);
				}

				// Loop mode leaves the canvas transparency untouched
				if (!Loop)
					canvas.alpha = Mathf.Clamp01 (charState[0].Life / TimePerChar);
				
	            textComponent.UpdateVertexData();
			}

			// Waits TimerPerFullStop seconds unless the text ended on a full stop.
			if (!fullStop) {
				yield return new WaitForSeconds (TimerPerFullStop);
			}

			if (Loop) {
				continue;
			}
            
			if (aSource != null) {
				aSource.Stop ();
			}

			canvas.alpha = 1;
			coroutine = null;

			if (OnTypewriterFinish != null) {
				OnTypewriterFinish ();
			}

			yield break;
		}
	}
}
