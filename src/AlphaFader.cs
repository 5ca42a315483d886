/*
 * Fades the alpha of this object's renderer material from a start value to an end value over a
 * number of seconds. A coroutine does the fading, and calling Fade again stops any fade still
 * running before starting the new one.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Renderer))]
public class AlphaFader : MonoBehaviour 
{
	Material mat;
	Coroutine fadeCoroutine;

	public void Fade(float time, float startValue = 0, float endValue = 1) 
	{
		var rend = GetComponent<Renderer>();
		
		mat = rend.material;
		
		if (mat == null)
			return;
		
		if (fadeCoroutine != null)
			StopCoroutine(fadeCoroutine);
		
		var col = mat.color;
		// Alpha jumps to the start value at once, so the first frame already shows it.
		col.a = startValue;
		mat.color = col;
		
		fadeCoroutine = StartCoroutine(doFade(time, startValue, endValue));
	}

	IEnumerator doFade(float time, float startValue = 0, float endValue = 1) 
	{
		var startTime = Time.time;
		
		while (Time.time - startTime < time) 
		{
			var col = mat.color;
			
			// Example: with time 2, start 0 and end 1, one second in gives alpha 0.5.
			col.a = Mathf.Lerp(startValue, endValue, Mathf.Clamp01((Time.time - startTime)/time));
			
			mat.color = col;
			yield return null;
		}
		if (time > 0)
		{
			var endCol = mat.color;
			endCol.a = endValue;
			mat.color = endCol;
		}
		fadeCoroutine = null;
		
		mat = null;
	}
}
