/*
 * Sets analog hour and minute hands from the system clock, once at start and then at each whole
 * minute, and can ring a bell on minutes divisible by RingEachMinutes.
 */
using System;
using System.Collections;
using UnityEngine;

public class ClockHands : MonoBehaviour
{
	public GameObject HourHand;
	public GameObject MinuteHand;
	[Header("Bell Properties")]
	public AudioGroup BellSound;
	[Range(0, 60)] public int RingEachMinutes;

	private void Start()
	{
		StartCoroutine(updateClock());
	}

	private IEnumerator updateClock()
	{
		updateHands();
		// Waits out the rest of the current minute, e.g. 18 s at 10:04:42.
		yield return new WaitForSeconds(60 - DateTime.Now.Second);
		while(true)
		{
			updateHands();
			yield return new WaitForSeconds(60);
		}
	}

	private void updateHands()
	{
		var date = DateTime.Now;
		int hour = date.Hour;
		if(hour >= 12)
		{
			hour = hour - 12;
		}
		float minutePercent = date.Minute / 60f; // 0-1
		float hourPercent = date.Hour / 12f + (1f / 12f) * minutePercent;

		HourHand.transform.localRotation = Quaternion.AngleAxis(-hourPercent * 360f, Vector3.forward);
		MinuteHand.transform.localRotation = Quaternion.AngleAxis(-minutePercent * 360f, Vector3.forward);

		if(RingEachMinutes > 0 && BellSound != null)
		{
			// With 15 the bell rings at :00, :15, :30 and :45, including at start; 0 turns it off.
			if(date.Minute % RingEachMinutes == 0)
			{
				BellSound.Play();
			}
		}
	}
}
