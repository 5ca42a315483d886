using UnityEngine;

/// <summary>
/// Receives the animation events of a character body (footsteps, gesture sounds) and plays them
/// at the volume and pitch that the animators set.
/// </summary>
public class CharacterAnimatorEvents : MonoBehaviour
{
    public AudioSource Source;

    public float Volume = 1f;
    public float Pitch = 1f;

    public void PlaySound(AudioClip clip)
    {
        if (Source == null || clip == null)
        {
            return;
        }

        Source.pitch = Pitch;
        Source.PlayOneShot(clip, Volume);
    }
}
