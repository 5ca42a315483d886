/*
 * Shrinks this RectTransform once at start to Scale when the screen's width-to-height ratio is
 * below MinAspectRatio.
 */
using UnityEngine;

public class UIAspectRatioScaler : MonoBehaviour {

	public float MinAspectRatio = 1.3f;
	public float Scale = 0.8f;

	private void Start () {
		float aspectRatio = (float) Screen.width / (float) Screen.height;
		if (aspectRatio < MinAspectRatio) {
			GetComponent<RectTransform> ().localScale = new Vector3 (Scale, Scale, 1f);
		}
	}
}
