/*
 * Moves AudioSources whose output group belongs to another AudioMixer onto the matching group of
 * the shared static Mixer. As a component, it does this once for its own source in Awake and then
 * removes itself. RestoreMixer does the same for every AudioSource under a GameObject, including
 * inactive ones. Mixer has to be assigned before either runs.
 */
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class RestoreAudioMixer : MonoBehaviour {

    private static AudioMixer mixer;

    /// <summary>
    /// A single mixer shared by all instances and by RestoreMixer.
    /// </summary>
    public static AudioMixer Mixer {
        get => mixer;
        set => mixer = value;
    }

    private void Awake() {
        // With no mixer, only a warning is logged and the component returns before it would remove
        // itself.
        if(mixer == null) {
            Debug.LogWarning("Mixer not set! " + SceneUtils.GetHierarchy(gameObject));
            return;
        }

        var audio = GetComponent<AudioSource>();
        if (audio != null) {
            var mixerGroup = audio.outputAudioMixerGroup;
            // Sources with no group, or already on the shared mixer, are left unchanged here.
            if (mixerGroup != null && mixerGroup.audioMixer != mixer) {
                // Matching is by group name against the shared mixer, and the first match wins;
                // for example, a source routed to a group named Music in another mixer moves to
                // the shared mixer's Music group.
                var groups = mixer.FindMatchingGroups(mixerGroup.name);
                if (groups.Length > 1) {
                    Debug.LogWarning("Found more than one matching mixer group! " + SceneUtils.GetHierarchy(gameObject));
                }
                if (groups.Length > 0) {
                    audio.outputAudioMixerGroup = groups[0];
                } else {
                    Debug.LogWarning("Couldn't find a matching mixer group! " + SceneUtils.GetHierarchy(gameObject));
                }
            }
        }

        // Removes only this component; the GameObject and its AudioSource stay.
        Destroy(this);
    }

    public static void RestoreMixer(GameObject gameObject) {
        var sources = gameObject.GetComponentsInChildren<AudioSource>(true);
        foreach (var a in sources) {
            var mixerGroup = a.outputAudioMixerGroup;
            // A source with no group gets a warning and falls back to the first group matching
            // "Effects", if there is one.
            if (mixerGroup == null) {
                Debug.LogWarning("Audiosource doesn't have a mixer group! " + SceneUtils.GetHierarchy(a.gameObject));
                var gs = mixer.FindMatchingGroups("Effects");
                if (gs.Length > 0)
                    a.outputAudioMixerGroup = gs[0];
                continue;
            } else if (mixerGroup.audioMixer != mixer) {
                var groups = mixer.FindMatchingGroups(mixerGroup.name);
                if (groups.Length > 1) {
                    Debug.LogWarning("Found more than one matching mixer group! " + SceneUtils
                        .GetHierarchy(a.gameObject));
                }
                if (groups.Length > 0) {
                    a.outputAudioMixerGroup = groups[0];
                } else {
                    Debug.LogWarning("Couldn't find a matching mixer group! " + SceneUtils
                        .GetHierarchy(a.gameObject) + " " + mixerGroup.name);
                }
            }
        }
    }

}
