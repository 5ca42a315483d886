/*
 * Pushes the bend curvature, scale and flat margin to global shader properties every frame, in the
 * editor too. It sets the bend origin to the player, to the photo-mode center, or to this object
 * when no stage instance exists.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BendWorld : MonoBehaviour {

	[Range(0, 500)]
	public float BendCurvature = 50;
	[Range(1, 1000)]
	public float BendScale = 200;
	[Range(0, 500)]
	public float BendFlatMargin = 100;

	private int bendOriginHash;
	private int bendCurvatureHash;
	private int bendMarginHash;
	private int bendScaleHash;

	
	static BendWorld instance;
	public static BendWorld Instance {
		get { return instance;}
	}

	void Awake () {
		instance = this;
	}
	void OnEnable () {
		// The property IDs are looked up here so that they exist before the first Update uses
		// them.
		bendOriginHash = Shader.PropertyToID("_BendOrigin");
		bendCurvatureHash = Shader.PropertyToID("_BendCurvature");
		bendMarginHash = Shader.PropertyToID("_BendFlatMargin");
		bendScaleHash = Shader.PropertyToID("_BendScale");
	}
	
	// Update is called once per frame
	void Update () {
		Shader.SetGlobalFloat(bendCurvatureHash, BendCurvature);
		Shader.SetGlobalFloat(bendMarginHash, BendFlatMargin);
		Shader.SetGlobalFloat(bendScaleHash, BendScale);
		if (BaseStageScript.HasInstance) {
			// Photo mode removes the flat margin and halves the curvature, so 50 becomes 25, and
			// bends around the photo-mode center.
			if (StageScript.Instance.PhotoMode) {
				Shader.SetGlobalFloat(bendMarginHash, 0);
				Shader.SetGlobalVector(bendOriginHash, StageScript.Instance.PhotoModeBehaviour.CenterPosition);
				Shader.SetGlobalFloat(bendCurvatureHash, BendCurvature * 0.5f);
			} else if (StageScript.Instance.Player != null) {
				Shader.SetGlobalVector(bendOriginHash, StageScript.Instance.Player.transform.position);
			}
		} else {
			Shader.SetGlobalVector(bendOriginHash, transform.position);
		}
	}
}
