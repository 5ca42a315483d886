/*
 * Sets the light's shadows at Start from the quality level: none below MinimumQuality, otherwise
 * soft or hard according to Soft.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
class DisableShadowsBasedOnQuality : MonoBehaviour {

    public bool Consoles;
    public bool Soft = true;
    public int MinimumQuality = 2;

    private void Start() {
        OnSettingsChanged();
    }

    private void OnSettingsChanged() {
        var enabled = true;

        enabled = QualitySettings.GetQualityLevel() >= MinimumQuality;

        var l = GetComponent<Light>();
        if (l != null) {
            l.shadows = enabled ? (Soft ? LightShadows.Soft : LightShadows.Hard) : LightShadows.None;
        }
    }

}
