/*
 * Plays the sibling AudioGroup repeatedly at random intervals while enabled. OnEnable starts one
 * RandomPlay coroutine only if the group and its Audio exist and none is running; OnDisable stops
 * it and clears the handle so a later enable restarts it.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioGroup))]
[RequireComponent(typeof(AudioSource))]
public class AudioGroupRandom : MonoBehaviour
{
	private AudioGroup aGroup;

	private float distSq;

	private Coroutine coroutine;

	public float TimeMin = 4f;

	public float TimeMax = 6f;


	private void Awake()
	{
		aGroup = GetComponent<AudioGroup>();
		coroutine = null;
	}


	private void OnEnable()
	{
		if (aGroup != null && aGroup.Audio != null && coroutine == null)
		{
			distSq = aGroup.Audio.maxDistance;
			distSq *= distSq;
			coroutine = StartCoroutine(RandomPlay());
		}
	}


	private void OnDisable()
	{
		if (coroutine != null)
		{
			StopCoroutine(coroutine);
		}
		coroutine = null;
	}


	private IEnumerator RandomPlay()
	{
		Camera mainCam = null;
		while (true)
		{
			// Clamped on every pass: a TimeMin of 0 becomes 0.1, and then a TimeMax of 0.05
			// becomes 0.1.
			TimeMin = Math.Max(0.1f, TimeMin);
			TimeMax = Math.Max(TimeMin, TimeMax);
			if (mainCam == null)
			{
				mainCam = Camera.main;
			}

			yield return new WaitForSeconds(GameMath.Random.NextFloat(TimeMin, TimeMax));

			aGroup.Play();
		}
	}
}
