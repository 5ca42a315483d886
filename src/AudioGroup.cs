/*
 * Play picks a random clip and pitch, then plays the clip once through the AudioSource on this
 * object, which is found on first use and kept.
 */
using UnityEngine;

/// <summary>
/// Plays one clip, picked at random from Clips, through the object's audio source.
/// </summary>
public class AudioGroup : MonoBehaviour
{
    public AudioClip[] Clips;
    public float Volume = 1f;
    public float PitchMin = 1f;
    public float PitchMax = 1f;

    private AudioSource audioSource;

    public AudioSource Audio
    {
        get
        {
            // A null result is not cached, so an object without a source is searched again on each
            // call.
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();
            }
            return audioSource;
        }
    }

    public void Play()
    {
        if (Audio == null || Clips == null || Clips.Length == 0)
        {
            return;
        }

        Audio.pitch = Random.Range(PitchMin, PitchMax);
        // The int overload excludes its maximum, so with three clips the index is 0, 1 or 2.
        Audio.PlayOneShot(Clips[Random.Range(0, Clips.Length)], Volume);
    }
}
