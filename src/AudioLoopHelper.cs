/*
 * Keeps a looping AudioSource playing only while it can be heard, and lowers its volume when the
 * listener faces away. Awake forces looping, keeps the inspector volume as the base and fixes a
 * random pitch. doChangeRefTransform takes the closest listener as the reference. doUpdate
 * recomputes the volume, applies it, and passes distance and volume to CheckLoopConditions to
 * start or stop playback.
 */
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioLoopHelper : DistanceBasedUpdate
{
    public static Vector3 ForwardVector = new Vector3(0f, 0f, 1f);

    [Range(0f, 1f)]
    public float BackFactor = 1f;

    [Range(0f, 0.5f)]
    public float PitchVariation;

    private AudioSource audioSource;

    private float currentVolume;

    private float baseVolume;

    public AudioSource Audio
    {
        get { return audioSource; }
    }

    public float Volume
    {
        get { return baseVolume; }
        set { baseVolume = value; }
    }

    protected override float MaxDistance
    {
        get { return audioSource.maxDistance; }
    }

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource.enabled)
        {
            audioSource.Play();
        }
        baseVolume = audioSource.volume;
        currentVolume = baseVolume;
        audioSource.loop = true;
        audioSource.playOnAwake = false;
        // With PitchVariation 0.1 the pitch lands between 0.9 and 1.1, and it stays fixed for this
        // instance.
        audioSource.pitch = UnityEngine.Random.Range(1f - PitchVariation, 1f + PitchVariation);
        FastUpdateRate = 0.06666667f;
        SlowUpdateRate = 0.2f;
    }

    protected override void OnEnable()
    {
        if (!audioSource.isPlaying)
        {
            audioSource.UnPause();
            EnableDistanceBasedUpdate = true;
        }
        base.OnEnable();
    }


    protected override void OnDisable()
    {
        audioSource.Pause();
        audioSource.Stop();
        base.OnDisable();
    }


    /// <summary>
    /// Ignores non-looping sources. Starting seeks to a random sample, so restarts don't always
    /// begin at the start of the clip.
    /// </summary>
    public static void CheckLoopConditions(AudioSource source, bool enable)
    {
        if (!source.loop)
        {
            return;
        }

        if (enable && !source.isPlaying)
        {
            if (source.clip != null)
            {
                source.timeSamples = Mathf.FloorToInt(UnityEngine.Random.value * source.clip.samples);
            }
            source.Play();
        }
        else if (!enable && source.isPlaying)
        {
            source.Stop();
        }
    }

    protected override void doChangeRefTransform()
    {
        GameObject closestListener = Lorrevia.Utils.AudioUtils.GetClosestListener(gameObject);
        if (closestListener != null)
        {
            RefTransform = closestListener.transform;
        }
    }
    protected override void doUpdate()
    {
        if (BackFactor < 1f && RefTransform != null)
        {
            Vector3 normalized = (RefTransform.position - transform.position);
            normalized.Normalize();
            // t is 0 when the listener faces the source and 1 when it faces straight away. With
            // BackFactor 0.2 the target falls from base to 0.2 × base, and the Lerp by
            // unscaledDeltaTime × 8 closes 40% of the gap on a 0.05 s step.
            float t = (Vector3.Dot(normalized, RefTransform.rotation * ForwardVector) + 1f) / 2f;
            currentVolume = Mathf.Lerp(currentVolume, baseVolume * Mathf.Lerp(1f, BackFactor, t), Time.unscaledDeltaTime * 8f);
        }
        else
        {
            currentVolume = baseVolume;
        }

        if (AudioUtils.HasMultipleListeners)
        {
            AudioUtils.FakeStereoSpatializer(audioSource, currentVolume);
        }
        else
        {
            audioSource.volume = currentVolume;
        }

        CheckLoopConditions(audioSource, CurrentDist < MaxDistance && currentVolume > 0f);
    }
}
