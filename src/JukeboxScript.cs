/*
 * Plays music through two child AudioSources and crossfades between them: the current clip is on
 * channel 0 and the fading one on the last channel. Play swaps channels, starts the new clip
 * silent and resets fadeStart. LateUpdate then ramps the main channel up and the other down over
 * FadeTime of real time, stopping the old one once it is silent. The static members reach the
 * mixer through this instance or the stage and set exposed parameters, converting linear volumes
 * to decibels.
 */
using Lorrevia.Utils;
using System;
using UnityEngine;
using UnityEngine.Audio;

public class JukeboxScript : MonoBehaviour {
    /// <summary>
    /// The most recent Awake wins, and only that same object's OnDestroy clears it.
    /// </summary>
    private static JukeboxScript instance;

    public static JukeboxScript Instance {
        get => instance;
    }


    /// <summary>
    /// Uses the instance's mixer group first, then the stage's mixer, and returns null when neither
    /// exists.
    /// </summary>
    public static AudioMixer MainMixer {
        get {
            if (instance != null && instance.MixerGroup != null) {
                return instance.MixerGroup.audioMixer;
            } else if (BaseStageScript.HasInstance && BaseStageScript.Instance.Mixer != null) {
                return BaseStageScript.Instance.Mixer;
            } else {
                return null;
            }
        }
    }

    public AudioClip StartingSong;
    public AudioMixerGroup MixerGroup;
    [Range(0.1f, 10)]
    public float FadeTime = 2;
    public AudioMixerSnapshot Snapshot;

    private float fadeStart;

    private AudioSource[] channels;
    private AudioListener listener;

    /// <summary>
    /// Channels are swapped in place, so these always mean index 0 and the last index, which is 1.
    /// </summary>
    private AudioSource MainChannel {
        get => channels[0];
    }
    private AudioSource AltChannel {
        get => channels[channels.Length - 1];
    }

    public void SetMixerGroup(AudioMixerGroup group) {
        foreach (var audio in channels) {
            audio.outputAudioMixerGroup = group;
        }
    }

    private void OnDestroy() {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Converts decibels to linear gain, e.g. -20 dB gives 0.1 and 0 dB gives 1.
    /// </summary>
    public static float dBToVolume(float dB) {
        return Mathf.Pow(10f, 0.05f * dB);
    }

    /// <summary>
    /// The inverse, e.g. 0.5 gives about -6.02 dB; 0 gives negative infinity, which SetParamVolume
    /// avoids.
    /// </summary>
    public static float VolumeTodB(float volume) {
        return 20f * Mathf.Log10(volume);
    }

    public bool IsPlaying {
        get => MainChannel.isPlaying;
    }

    public static void SetParamValue(string paramName, float value) {
        if (!MainMixer.SetFloat(paramName, value))
            Debug.LogWarning("JukeboxScript - AudioMixer parameter not found: " + paramName);
    }
    /// <summary>
    /// Volume is clamped to 0..1, and zero maps to -80 dB instead of log(0); e.g. 0.1 sets -20 dB.
    /// </summary>
    public static void SetParamVolume(string paramName, float volume) {
        volume = Mathf.Clamp01(volume);
        if (volume <= 0) {
            if (!MainMixer.SetFloat(paramName, -80))
                Debug.LogWarning("JukeboxScript - AudioMixer parameter not found: " + paramName);
        } else {
            if (!MainMixer.SetFloat(paramName, VolumeTodB(volume)))
                Debug.LogWarning("JukeboxScript - AudioMixer parameter not found: " + paramName);
        }
    }
    public static void SetChatVolume(float volume) {
        SetParamVolume("ChatVolume", volume);
    }
    public static void SetMusicVolume(float volume) {
        SetParamVolume("MusicVolume", volume);
    }
    public static void SetSoundVolume(float volume) {
        SetParamVolume("SoundVolume", volume);
    }
    public static void SetMenuVolume(float volume) {
        SetParamVolume("MenuVolume", volume);
    }
    /// <summary>
    /// Returns the first group matching the name, or null when none matches.
    /// </summary>
    public static AudioMixerGroup GetMixerGroup(string groupName) {
        var groups = MainMixer.FindMatchingGroups(groupName);
        if (groups != null && groups.Length > 0) {
            return groups[0];
        }
        return null;
    }

    /// <summary>
    /// Shared preset: it bypasses effects, ignores listener pause and volume, loops, uses top
    /// priority 0, and blends partly into 3D with no Doppler.
    /// </summary>
    public static void ApplyAudioSettings(AudioSource audio) {
        audio.bypassEffects = true;
        audio.bypassListenerEffects = true;
        audio.bypassReverbZones = true;
        audio.ignoreListenerPause = true;
        audio.ignoreListenerVolume = true;
        audio.minDistance = 50;
        audio.maxDistance = 100;
        audio.dopplerLevel = 0;
        audio.rolloffMode = AudioRolloffMode.Logarithmic;
        audio.spread = 200;
        audio.spatialBlend = 0.45f;
        audio.loop = true;
        audio.priority = 0;
        audio.playOnAwake = false;
    }

    /// <summary>
    /// Two channels sit half a unit ahead of this object, which follows the listener in LateUpdate.
    /// </summary>
    private void Awake() {
        channels = new AudioSource[2];
        for (int i = 0; i < channels.Length; i++) {
            var go = new GameObject("Channel" + i);
            go.tag = gameObject.tag;
            go.layer = gameObject.layer;
            go.transform.parent = transform;
            SceneUtils.Reset(go.transform);
            go.transform.localPosition = new Vector3(0, 0, 0.5f);
            AudioSource audio = go.AddComponent<AudioSource>();
            audio.outputAudioMixerGroup = MixerGroup;
            ApplyAudioSettings(audio);
            channels[i] = audio;
        }

        instance = this;
    }

    private void Start() {
        // Skipped if a clip was already assigned, e.g. by a Play call before Start.
        if (StartingSong != null && MainChannel.clip == null) {
            Play(StartingSong);
        }
    }

    /// <summary>
    /// Only clips with more than one audio channel are played. Playback starts at full volume at
    /// once, because fadeStart is set FadeTime in the past and LateUpdate's t is then 1.
    /// </summary>
    public void ForcePlay(string resource) {
        var clip = Resources.Load<AudioClip>(resource);
        if (clip != null && clip.channels > 1) {
            ForceStop();
            MainChannel.clip = clip;
            MainChannel.volume = 1;
            fadeStart = Time.realtimeSinceStartup - FadeTime;
            MainChannel.Play();
        }
    }

    private void swapChannels() {
        var temp = channels[1];
        channels[1] = channels[0];
        channels[0] = temp;
    }

    [ContextMenu("Play")]
    public void Play() {
        Play(StartingSong);
    }

    public void Play(AudioClip clip) {
        // The same clip, including null when nothing is loaded, is not restarted.
        if (MainChannel.clip == clip) {
            return; // No need to change
        }

        if (Snapshot != null) {
            Snapshot.TransitionTo(FadeTime);
        }

        // Carries the playback position over, e.g. sample 300000 into a 200000-sample clip starts
        // at 100000; stopped playback or position 0 starts from the beginning.
        int time = -1;
        if (MainChannel.clip != null && MainChannel.isPlaying) {
            time = MainChannel.timeSamples;
        }
        // The old clip moves to the alternate channel to fade out; if main was empty it is reused
        // without a swap.
        if (MainChannel.clip != null) {
            swapChannels();
        }
        MainChannel.clip = clip;

        if (time > 0 && MainChannel.clip != null) {
            MainChannel.timeSamples = time % MainChannel.clip.samples;
        }

        // Starts silent and LateUpdate ramps it up; with a null clip, main stays silent while the
        // old clip fades out.
        MainChannel.volume = 0;
        if (clip != null) {
            fadeStart = Time.realtimeSinceStartup;
            MainChannel.Play();
        }

    }

    public void Play(string resource) {
        var clip = Resources.Load<AudioClip>(resource);
        if (clip != null) {
            Play(clip);
        }
    }

    public void ForceStop() {
        foreach (var a in channels)
            a.Stop();
    }

    [ContextMenu("Stop")]
    public void Stop() {
        // Clears the alternate channel and swaps, so the current song fades out on the alternate
        // and the empty channel becomes main.
        AltChannel.Stop();
        AltChannel.clip = null;
        swapChannels();

        fadeStart = Time.realtimeSinceStartup;
    }

    public void Resume() {
        if (MainChannel.clip != null)
            MainChannel.Play();
        if (AltChannel.clip != null)
            AltChannel.Play();
    }

    private void LateUpdate() {
        var chan = AltChannel;
        // Stops the old channel once the previous frame's fade has brought it to zero.
        if (chan.clip != null && chan.volume <= 0 && chan.isPlaying) {
            chan.Stop();
        }

        // With FadeTime 2 and 0.5 s after fadeStart, t = 0.25: main gets 0.25 and the other
        // channel 0.75.
        float t = Mathf.Clamp01((Time.realtimeSinceStartup - fadeStart) / FadeTime);
        MainChannel.volume = t;
        chan.volume = 1 - t;

        // Looks under Camera.main until a listener is found, then keeps it; following it keeps the
        // partly 3D channels centered on the listener.
        if (listener == null) {
            listener = Camera.main.GetComponentInChildren<AudioListener>();
        }
        if (listener != null) {
            transform.position = listener.transform.position;
            transform.rotation = listener.transform.rotation;
        }
    }


}
