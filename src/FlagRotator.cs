/*
 * Gives each flag a fixed yaw between -80 and 80 degrees from Perlin noise of its ground position.
 */
using Lorrevia.Utils;
using UnityEngine;

public class FlagRotator : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		var noisev = transform.position._XZ() * 0.173f;
		transform.rotation = Quaternion.AngleAxis(Mathf.Lerp(-80, 80, Mathf.PerlinNoise(noisev.x, noisev.y)), Vector3.up);
	}
}
