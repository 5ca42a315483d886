/*
 * Turns the particle emission on at Start only when the current quality level is at least
 * MinimumQuality.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
class DisableParticlesBasedOnQuality : MonoBehaviour {

    public bool Consoles;
    public int MinimumQuality = 2;

    private void Start() {
        OnSettingsChanged();
    }

    private void OnSettingsChanged() {
        var enabled = true;

        // The level equal to the minimum counts, e.g. MinimumQuality 2 enables emission at levels
        // 2 and above.
        enabled = QualitySettings.GetQualityLevel() >= MinimumQuality;

        var particles = GetComponent<ParticleSystem>();
        var emission = particles.emission;
        emission.enabled = enabled;
    }

}
