/*
 * Subclass of UILocalizeLabel whose Awake only runs the base Awake.
 */
using UnityEngine;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(TextMeshProUGUI))]
public class UILocalizeLabel_PS4 : UILocalizeLabel {
	protected override void Awake()
	{
		base.Awake();
	}
}  
