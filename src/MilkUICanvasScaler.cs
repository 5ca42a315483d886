/*
 * Scales the CanvasScaler's reference resolution by a factor chosen from the configured interface
 * size. It applies the factor when the component is enabled and restores the captured default when
 * it is disabled, so a disabled scaler does not keep a scaled value.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Allows us to set a custom canvas size based on the interface size parameter
/// </summary>
[RequireComponent(typeof(CanvasScaler))]
public class MilkUICanvasScaler : MonoBehaviour
{
	private CanvasScaler scaler;
	private Vector2 defaultScale;

	private void Awake()
	{
		scaler = GetComponent<CanvasScaler>();
		defaultScale = scaler.referenceResolution;
	}

	private void OnEnable()
	{
		OnSettingsChanged();
	}

	private void OnDisable()
	{
		if (scaler == null)
			return;

		scaler.referenceResolution = defaultScale;
	}

	private void OnSettingsChanged()
	{
		if (scaler == null)
			return;

		float factor;

		switch (Config.GameConfig.GameConfigSection.InterfaceSize)
		{
			case Config.GameConfigSection.InterfaceSizes.Big:
				factor = 0.95F;
				break;
			case Config.GameConfigSection.InterfaceSizes.Bigger:
				factor = 0.9F;
				break;
			case Config.GameConfigSection.InterfaceSizes.Small:
				factor = 1.1F;
				break;
			default:
				factor = 1F;
				break;
		}

		// Example: a 1920x1080 default at Bigger (0.9) becomes 1728x972, and at Small (1.1) it
		// becomes 2112x1188.
		scaler.referenceResolution = defaultScale * factor;
	}
}
