/*
 * Plays effects for a farmhand: a teleport effect when it spawns, at both ends of a teleport and
 * where it is destroyed, plus work effects when it starts a job. Start subscribes to the
 * farmhand's events and adds one shared 3D AudioSource. On a work start, the interaction animation
 * selects a WorkEffectDefinition. Its parts play at once or, when flagged to play on trigger,
 * after the interaction's time inside a coroutine.
 */
using Config;
using Logic;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using UnityEngine.Windows;
using static CharacterAnimator;

public class FarmhandAnimatorFX : MonoBehaviour
{
	public AudioMixerGroup MixerGroup;

	[Header("Work FX")]
	public WorkEffectDefinition PlowFX;
	public WorkEffectDefinition PlantFX;
	public WorkEffectDefinition FeedFX;
	public WorkEffectDefinition FishFX;
	public WorkEffectDefinition WaterFX;
	public WorkEffectDefinition ResourcesFX;
	public WorkEffectDefinition HarvestCropFX;
	public WorkEffectDefinition HarvestTreeFX;

	[Header("Jump Fence")]
	public ClipGroup JumpFenceSound;

	[Header("Other FX")]
	public GameObject TeleportFXPrefab;

	FarmhandScript farmhand;
	AudioSource _audio;

	CharacterFootsteps footsteps;

	void Start()
	{
		farmhand = GetComponent<FarmhandScript>();
		footsteps = GetComponentInChildren<CharacterFootsteps>(true);

		if (farmhand != null)
		{
			farmhand.OnStartWork += Player_OnStartWork;
			footsteps.EnableVibration = false;

			farmhand.OnTeleport += Player_OnTeleport;
			farmhand.OnStateChanged += Player_OnStateChanged;
			farmhand.OnDestroyed += Player_OnDestroy;

			UnityEngine.Object.Instantiate(TeleportFXPrefab, farmhand.transform.position, Quaternion.identity);
		}

		// The source is fully 3D, fades linearly to silence at 15 units and has no doppler.
		_audio = gameObject.AddComponent<AudioSource>();
		_audio.outputAudioMixerGroup = MixerGroup;
		_audio.spatialBlend = 1;
		_audio.rolloffMode = AudioRolloffMode.Linear;
		_audio.minDistance = 1;
		_audio.maxDistance = 15;
		_audio.priority = 100;
		_audio.dopplerLevel = 0;
	}

	/// <summary>
	/// Resets the mixer group because playPlayerFX may have left an override group on the shared
	/// source.
	/// </summary>
	void playClipGroup(ClipGroup clip)
	{
		if (clip == null)
			return;

		_audio.outputAudioMixerGroup = MixerGroup;
		clip.Play(_audio);
	}

	void Player_OnStateChanged(FarmhandScript.FarmhandState state)
	{

	}


	void OnDestroy()
	{
	}

	/// <summary>
	/// Leaves a teleport effect where the farmhand was when it is destroyed.
	/// </summary>
	void Player_OnDestroy(FarmhandScript player)
	{
		if (TeleportFXPrefab != null)
			UnityEngine.Object.Instantiate(TeleportFXPrefab, player.transform.position, Quaternion.identity);
	}

	void Player_OnTeleport(Vector3 posNew, Vector3 posOld)
	{
		if (TeleportFXPrefab != null)
		{
			UnityEngine.Object.Instantiate(TeleportFXPrefab, posNew, Quaternion.identity);
			UnityEngine.Object.Instantiate(TeleportFXPrefab, posOld, Quaternion.identity);
		}
	}

	void Player_OnStartWork(FarmhandScript player)
	{
		// Effects play only while a stage with a local player exists. The value returned by
		// GetInteractionTime becomes the coroutine's trigger delay.
		if (!BaseStageScript.HasInstance || !StageScript.Instance.HasLocalPlayer)
			return;

		var inter = CharacterAnimator.GetInteractionAnimation(player);
		var delay = 0F;
		var clip = GetInteractionTime(inter, out delay);

		StartCoroutine(DelayedAnimFX(inter, clip));
	}

	/// <summary>
	/// Spawns the effect as a child of the farmhand. Without UsePlayerScale, the effect's scale and
	/// offset are multiplied by 1 / localScale.x to cancel the parent's scale; e.g. 0.8 gives 1.25,
	/// keeping the world size and offset as authored.
	/// </summary>
	void playPlayerFX(WorkEffectDefinition def)
	{
		if (def.FxPrefab != null)
		{
			var fxObject = Instantiate(def.FxPrefab, transform);
			if (!def.UsePlayerScale)
			{
				var scale = 1.0f / transform.localScale.x;
				fxObject.transform.localScale = new Vector3(scale, scale, scale);
				fxObject.transform.localPosition = def.Offset * scale;
			}
			else
			{
				fxObject.transform.localPosition = def.Offset;
			}
		}

		if (def.Sound != null && def.Sound.HasClips)
		{
			if (def.OverrideMixerGroup != null)
				_audio.outputAudioMixerGroup = def.OverrideMixerGroup;
			else
				_audio.outputAudioMixerGroup = MixerGroup;

			def.Sound.Play(_audio);
		}
	}

	/// <summary>
	/// Tile effects spawn unparented at the farmhand's work tile, so they stay behind when it
	/// moves.
	/// </summary>
	void playTileFX(WorkEffectDefinition def)
	{
		if (def.TileFxPrefab == null)
			return;

		if (farmhand == null)
			return;

		var pos = farmhand.WorkTile.WorldPosition;

		Instantiate(def.TileFxPrefab, pos, Quaternion.identity);
	}

	/// <summary>
	/// Interactions without a mapping play nothing. Parts not flagged for the trigger play
	/// immediately. If any part waits, the coroutine sleeps for the delay, resets footsteps, then
	/// plays the flagged parts.
	/// </summary>
	IEnumerator DelayedAnimFX(InteractionAnimation anim, float delay)
	{
		WorkEffectDefinition fxDefinition = null;
		switch (anim)
		{
			case InteractionAnimation.Plow:
				fxDefinition = PlowFX;
				break;
			case InteractionAnimation.Plant:
				fxDefinition = PlantFX;
				break;
			case InteractionAnimation.FeedAnimal:
				fxDefinition = FeedFX;
				break;
			case InteractionAnimation.HarvestFish:
				fxDefinition = FishFX;
				break;
			case InteractionAnimation.HarvestCrop:
				fxDefinition = HarvestCropFX;
				break;
			case InteractionAnimation.HarvestTree:
				fxDefinition = HarvestTreeFX;
				break;
			case InteractionAnimation.Water:
				fxDefinition = WaterFX;
				break;
			case InteractionAnimation.RefillGas:
			case InteractionAnimation.BuySellResources:
				fxDefinition = ResourcesFX;
				break;

		}

		if (fxDefinition != null)
		{
			if (!fxDefinition.PlayOnTrigger)
				playPlayerFX(fxDefinition);
			if (!fxDefinition.TilePlayOnTrigger)
				playTileFX(fxDefinition);

			if (fxDefinition.AnyPlayOnTrigger)
			{
				if (delay > 0)
					yield return new WaitForSeconds(delay);

				if (footsteps != null)
					footsteps.Reset();

				if (fxDefinition.PlayOnTrigger)
					playPlayerFX(fxDefinition);
				if (fxDefinition.TilePlayOnTrigger)
					playTileFX(fxDefinition);
			}
		}
	}
}
