/*
 * Shows one tool prop at a time on a character, scaling it in and out. Work animations and emotes
 * are turned into a PropType, and ShowProp maps that to an inspector object, hides the previous
 * prop and starts one grow coroutine. Only one routine handle is kept, so every new request or
 * StopAnim cancels the routine in flight.
 */
using UnityEngine;
using System.Collections;

public class CharacterProps : MonoBehaviour
{
	public enum PropType
	{
		None,
		Hoe,
		Shovel,
		Drill,
		Basket,
		FeedProp,
		WaterProp,
		FishProp,
		SellProp,
		PaintProp,
		CookProp
	}

	/// <summary>
	/// Seconds for one grow or one shrink; StartWorkLerp takes two of these off the requested
	/// duration so grow, hold and shrink fit inside it.
	/// </summary>
	private const float FadeInTime = 0.15f;
	/// <summary>
	/// Seconds a shrunk prop stays at zero scale before it is deactivated.
	/// </summary>
	private const float DisappearTime = 2f;

	[Header("Farm Tools")]
	public GameObject PlowProp;
	public GameObject HarvestProp;
	public GameObject FeedProp;
	public GameObject WaterProp;
	public GameObject PlantProp;

	public GameObject BuildProp;
	public GameObject FishProp;
	public GameObject BuyResourcesProp;

	[Header("House Tools")]
	public GameObject CookProp;
	public GameObject BrushProp;

	// private
	private GameObject currentProp;
	/// <summary>
	/// Handle of the single grow or shrink routine; currentProp keeps pointing at the last prop
	/// even after it is hidden.
	/// </summary>
	private Coroutine waitWorkCoroutine;

	/// <summary>
	/// Hides every assigned prop until ShowProp picks one.
	/// </summary>
	private void Awake()
	{
		if(PlowProp != null)
		{
			PlowProp.SetActive(false);
		}
		if(HarvestProp != null)
		{
			HarvestProp.SetActive(false);
		}
		if(FeedProp != null)
		{
			FeedProp.SetActive(false);
		}
		if(WaterProp != null)
		{
			WaterProp.SetActive(false);
		}
		if(PlantProp != null)
		{
			PlantProp.SetActive(false);
		}
		if(BuildProp != null)
		{
			BuildProp.SetActive(false);
		}
		if(FishProp != null)
		{
			FishProp.SetActive(false);
		}
		if(BuyResourcesProp != null)
		{
			BuyResourcesProp.SetActive(false);
		}
		if(CookProp != null)
		{
			CookProp.SetActive(false);
		}
		if(BrushProp != null)
		{
			BrushProp.SetActive(false);
		}
	}

	public void ShowProp(PropType prop, float duration)
	{
		// Cancel the running routine first, or it could later resize or hide the prop chosen
		// below.
		if(waitWorkCoroutine != null)
		{
			StopCoroutine(waitWorkCoroutine);
			waitWorkCoroutine = null;
		}

		if(currentProp != null)
		{
			currentProp.SetActive(false);
		}

		// Coroutines cannot start on an inactive GameObject, so only the hide happens.
		if(!gameObject.activeInHierarchy)
		{
			return;
		}

		// Enum and field names differ: Drill uses BuildProp, Basket HarvestProp, Shovel PlantProp,
		// Hoe PlowProp, SellProp BuyResourcesProp, PaintProp BrushProp. None, or an empty
		// inspector slot, leaves currentProp null and nothing shows.
		switch(prop)
		{
			case PropType.Drill:
				currentProp = BuildProp;
				break;

			case PropType.FishProp:
				currentProp = FishProp;
				break;

			case PropType.Basket:
				currentProp = HarvestProp;
				break;

			case PropType.Shovel:
				currentProp = PlantProp;
				break;

			case PropType.Hoe:
				currentProp = PlowProp;
				break;

			case PropType.WaterProp:
				currentProp = WaterProp;
				break;

			case PropType.FeedProp:
				currentProp = FeedProp;
				break;

			case PropType.SellProp:
				currentProp = BuyResourcesProp;
				break;

			case PropType.CookProp:
				currentProp = CookProp;
				break;

			case PropType.PaintProp:
				currentProp = BrushProp;
				break;

			default:
				currentProp = null;
				break;
		}

		if(currentProp != null)
		{
			ParticleSystem particles = currentProp.GetComponentInChildren<ParticleSystem>();
			if(particles != null)
			{
				particles.Play();
			}

			Animation anim = currentProp.GetComponentInChildren<Animation>();
			if(anim != null)
			{
				anim.Play();
			}

			// A zero or negative duration keeps the prop up until StopAnim or the next ShowProp.
			waitWorkCoroutine = StartCoroutine(StartWorkLerp(duration));
		}
	}

	public void StartEmoteAnim(ResourceEmoteDefinition emoteRes)
	{
		if(emoteRes.Prop == PropType.None)
		{
			return;
		}

		// Clips of 0.5 s and 1.2 s would show the prop for 1.7 s; looped emotes keep -1 so it
		// stays.
		float journeyDuration = -1f;
		if(!emoteRes.IsLooped)
		{
			journeyDuration = emoteRes.StartAnim.TimeLength + emoteRes.MiddleAnim.TimeLength;
		}

		ShowProp(emoteRes.Prop, journeyDuration);
	}

	public void StartWorkAnim(CharacterAnimator.InteractionAnimation anim)
	{
		PropType prop = PropType.None;

		switch(anim)
		{
			case CharacterAnimator.InteractionAnimation.Build:
				prop = PropType.Drill;
				break;

			case CharacterAnimator.InteractionAnimation.HarvestFish:
				prop = PropType.FishProp;
				break;

			case CharacterAnimator.InteractionAnimation.HarvestTree:
				prop = PropType.Basket;
				break;

			case CharacterAnimator.InteractionAnimation.Plant:
				prop = PropType.Shovel;
				break;

			case CharacterAnimator.InteractionAnimation.Plow:
				prop = PropType.Hoe;
				break;

			case CharacterAnimator.InteractionAnimation.Water:
				prop = PropType.WaterProp;
				break;

			case CharacterAnimator.InteractionAnimation.FeedAnimal:
				prop = PropType.FeedProp;
				break;

			case CharacterAnimator.InteractionAnimation.BuySellResources:
				prop = PropType.SellProp;
				break;

			case CharacterAnimator.InteractionAnimation.Recipe_Cook:
				prop = PropType.CookProp;
				break;

			case CharacterAnimator.InteractionAnimation.Recipe_Paint:
				prop = PropType.PaintProp;
				break;
			default:
				prop = PropType.None;
				break;
		}

		// Animations without a prop leave any prop already showing untouched.
		if(prop != PropType.None)
		{
			float workDuration = 0f;
			CharacterAnimator.GetInteractionTime(anim, out workDuration);
			ShowProp(prop, workDuration);
		}
	}

	/// <summary>
	/// With time 1: 0.15 s grow, 0.7 s hold, 0.15 s shrink, so the prop reaches zero scale at one
	/// second and is deactivated DisappearTime later.
	/// </summary>
	private IEnumerator StartWorkLerp(float time)
	{
		float journeyStart = Time.time;
		float fraction = 0;
		currentProp.transform.localScale = Vector3.zero;
		currentProp.SetActive(true);

		while(fraction < 1)
		{
			fraction = Mathf.Clamp01((Time.time - journeyStart) / FadeInTime);
			currentProp.transform.localScale = new Vector3(fraction, fraction, fraction);
			yield return null;
		}
		currentProp.transform.localScale = Vector3.one;

		if(time > 0)
		{
			yield return new WaitForSeconds(time - 2f * FadeInTime);
			yield return EndWorkLerp();
		}
	}

	/// <summary>
	/// Does nothing when no prop was ever chosen or this GameObject is inactive.
	/// </summary>
	public void StopAnim()
	{
		if(currentProp != null && gameObject.activeSelf)
		{
			if(waitWorkCoroutine != null)
			{
				StopCoroutine(waitWorkCoroutine);
				waitWorkCoroutine = null;
			}
			waitWorkCoroutine = StartCoroutine(EndWorkLerp());
		}
	}

	private IEnumerator EndWorkLerp()
	{
		// A prop that is already hidden makes this end at once, so repeated StopAnim calls do
		// nothing more.
		if(currentProp.activeSelf)
		{
			currentProp.transform.localScale = Vector3.one;

			float journeyStart = Time.time;
			float fraction = 0;

			while(fraction < 1)
			{
				fraction = Mathf.Clamp01((Time.time - journeyStart) / FadeInTime);
				currentProp.transform.localScale = new Vector3(1f - fraction, 1f - fraction, 1f - fraction);
				yield return null;
			}
			currentProp.transform.localScale = Vector3.zero;

			// Wait TWO seconds before disappearing
			yield return new WaitForSeconds(DisappearTime);

			currentProp.SetActive(false);
			waitWorkCoroutine = null;
			currentProp.transform.localScale = Vector3.zero;
		}
	}
}
