/*
 * Asset describing a player effect: prefab, trigger flag, sound, optional mixer group override,
 * whether to use player scale, and a position offset.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PlayerFX", menuName = "Definitions/FX/Player")]
public class PlayerEffectDefinition : ScriptableObject
{
	[Header("Player Properties")]
	public GameObject FxPrefab;
	public bool PlayOnTrigger;
	public ClipGroup Sound;
	public UnityEngine.Audio.AudioMixerGroup OverrideMixerGroup;
	public bool UsePlayerScale = true;
	public Vector3 Offset;
}
