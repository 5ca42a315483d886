/*
 * Extends the player effect with a tile prefab, its own trigger flag and a vibration;
 * AnyPlayOnTrigger is true when either trigger flag is set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WorkFX", menuName = "Definitions/FX/Work")]
public class WorkEffectDefinition : PlayerEffectDefinition
{
	[Header("Tile Properties")]
	public GameObject TileFxPrefab;
	public bool TilePlayOnTrigger;

	[Header("Rumble Properties")]
	public CharacterAnimatorFX.VibrationEffectDefinition Vibration;

	public bool AnyPlayOnTrigger { get { return TilePlayOnTrigger || PlayOnTrigger; } }
}
