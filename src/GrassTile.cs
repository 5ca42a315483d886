/*
 * Grass tile whose LOD group cross-fades with a narrow fade band on its first level. SetLODValue
 * moves that level's screen-height switch point. SetEnabled activates the object only while the
 * static EnableGrass flag is true, and deactivates it otherwise.
 */
using Lorrevia.Utils;
using UnityEngine;

class GrassTile : MonoBehaviour, AutoDisabler.IAutoDisable
{
	public static bool EnableGrass = false;

	void Awake()
	{
		var lod = GetComponent<LODGroup>();
		if (lod == null)
			return;

		lod.fadeMode = LODFadeMode.CrossFade;

		var lods = lod.GetLODs();

		lods[0].fadeTransitionWidth = 0.01f;

		lod.SetLODs(lods);
	}

	public void SetLODValue(float lodValue)
	{
		var lod = GetComponent<LODGroup>();
		if (lod == null)
			return;

		var lods = lod.GetLODs();
		lods[0].screenRelativeTransitionHeight = lodValue;

		lod.SetLODs(lods);
	}

	public void SetEnabled(bool value)
	{
		if (value && EnableGrass)
			gameObject.SetActive(value);
		else
			gameObject.SetActive(false);
	}
}
