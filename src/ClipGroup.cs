/*
 * Holds a set of clips with volume and pitch settings and plays a random one on a given
 * AudioSource. RandomClip avoids repeating the previous pick. Play either overlays a one-shot or
 * replaces the source's clip; a replaced clip gets a random pitch offset and, with one listener, a
 * range check.
 */
using Lorrevia.Utils;
using UnityEngine;

[CreateAssetMenu(menuName = "Definitions/Lorrevia/Clip Group")]
public class ClipGroup : ScriptableObject
{
    public AudioClip[] Clips;

    public bool AsOneShot;

    public bool ApplyPitchVariation = true;

    [Range(0f, 1f)]
    public float Volume = 1f;

    [Range(0.5f, 2f)]
    public float Pitch = 1f;

    public bool HasClips
    {
        get { return Clips != null && Clips.Length > 0; }
    }

    /// <summary>
    /// Length of the longest clip, or 0 for an empty array.
    /// </summary>
    public float MaxLength
    {
        get
        {
            float num = 0f;
            AudioClip[] clips = Clips;
            for (int i = 0; i < clips.Length; i++)
            {
                AudioClip audioClip = clips[i];
                num = Mathf.Max(audioClip.length, num);
            }
            return num;
        }
    }

    public AudioClip RandomClip
    {
        get
        {
            if (!HasClips)
            {
                return null;
            }

            var index = GameMath.Random.Next(Clips.Length);

            // A repeat of the last pick moves to the next index, wrapping: with 3 clips and a last
            // index of 2, a draw of 2 becomes 0. A single clip still repeats. lastIndex lives on
            // the asset, so all users of it share this state.
            if (index == lastIndex)
            {
                index++;
                if (index >= Clips.Length)
                {
                    index = 0;
                }
            }
            lastIndex = index;
            return Clips[index];
        }
    }

    private int lastIndex = -1;


    public void Play(AudioSource source,
                     float basePitch = 1f,
                     float baseVolume = 1f)
    {
        if (!HasClips ||
            baseVolume < 0.0001f)
        {
            return;
        }
        // With one listener, a one-shot group or a busy source overlays the clip with PlayOneShot
        // at basePitch, without pitch variation. Otherwise the source's clip is replaced.
        if (!AudioUtils.HasMultipleListeners &&
            (AsOneShot ||
             source.isPlaying))
        {
            source.pitch = basePitch;
            source.PlayOneShot(RandomClip,
                               Volume * baseVolume);
        }
        else
        {
            source.clip = RandomClip;
            if (ApplyPitchVariation)
            {
                source.pitch = basePitch + PitchVariation;
            }
            else
            {
                source.pitch = basePitch;
            }

            if (AudioUtils.HasMultipleListeners)
            {
                AudioUtils.FakeStereoSpatializer(source,
                                                 Volume * baseVolume);
                if (source.volume > 0f)
                {
                    source.Play();
                }
            }
            else
            {
                source.volume = Volume * baseVolume;
                if (source.volume > 0f)
                {
                    var source2 = AudioUtils.GetClosestListener(source.gameObject);

                    // Plays only when the closest listener is within maxDistance.
                    if ((source.transform.position - source2.transform.position).sqrMagnitude <
                        source.maxDistance * source.maxDistance)
                    {
                        source.Play();
                    }
                }
            }
        }
    }


    public float FinalPitch
    {
        get
        {
            if (ApplyPitchVariation)
            {
                return 1f + PitchVariation;
            }
            return 1f;
        }
    }


    /// <summary>
    /// Gives a new random offset between -0.06 and 0.1 on every read, so FinalPitch and each Play
    /// get their own.
    /// </summary>
    public static float PitchVariation
    {
        get { return UnityEngine.Random.Range(-0.06f, 0.1f); }
    }
}
