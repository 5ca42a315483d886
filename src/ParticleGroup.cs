using UnityEngine;

/// <summary>
/// Plays the particle systems under its object together, as one effect of Length seconds.
/// </summary>
public class ParticleGroup : MonoBehaviour
{
    public float Length = 1f;

    private ParticleSystem[] systems;

    private ParticleSystem[] Systems => systems ?? (systems = GetComponentsInChildren<ParticleSystem>(true));

    public bool isPlaying
    {
        get
        {
            foreach (var system in Systems)
            {
                if (system != null && system.isPlaying)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void Play()
    {
        foreach (var system in Systems)
        {
            if (system != null)
            {
                system.Play();
            }
        }
    }
}
