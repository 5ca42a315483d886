/*
 * Turns the _FARM_WALL shader keyword on or off for the materials of every renderer under a
 * GameObject; Start turns it on for this object's own hierarchy.
 */
using UnityEngine;

public class FarmWall : MonoBehaviour {
	// Use this for initialization
	void Start () {
		FarmWall.SetFarmWall(gameObject);
	}

	public static void SetFarmWall(GameObject go, bool enable = true)
	{
		var mats = go.GetComponentsInChildren<Renderer>();

		foreach (var mat in mats)
		{
			FarmWall.SetFarmWall(mat.material, enable);
		}
	}
	public static void SetFarmWall(Material mat, bool enable = true)
	{
		if (enable)
		{
			mat.EnableKeyword("_FARM_WALL");
		}
		else
		{
			mat.DisableKeyword("_FARM_WALL");
		}
	}
}
