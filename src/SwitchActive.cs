/*
 * Each time it is enabled, waits DelayTime scaled seconds and then flips the active state of every
 * listed object.
 */
using System.Collections;
using UnityEngine;
public class SwitchActive : MonoBehaviour {
	public GameObject[] Objects;
	public float DelayTime = 1f;
	private void OnEnable()
	{
		// Disabling stops the pending coroutine, and each enable starts a new one.
		StartCoroutine(SwitchAfter(DelayTime));
	}

	private IEnumerator SwitchAfter(float seconds)
	{
		yield return new WaitForSeconds(seconds);

		foreach (GameObject go in Objects)
		{
			go.SetActive(!go.activeSelf);
		}
	}
}
