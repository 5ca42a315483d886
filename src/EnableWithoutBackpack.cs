/*
 * Shows this object's skinned mesh only while no backpack is worn.
 */
using UnityEngine;

public class EnableWithoutBackpack : MonoBehaviour
{
	public void Refresh(bool hasBackpack)
	{
		var renderer = GetComponent<SkinnedMeshRenderer>();
		if(renderer != null)
		{
			renderer.enabled = !hasBackpack;
		}
	}
}
