/*
 * Applies the jukebox's shared AudioSource preset to its source in Awake. In each LateUpdate it
 * moves this object onto the main camera's AudioListener, matching position and rotation, so the
 * partly spatialized source stays centered on the listener.
 */
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class SpatializeStereo : MonoBehaviour {

    private AudioListener listener;

    private void Awake() {
        var source = GetComponent<AudioSource>();
        // Set defaults
        JukeboxScript.ApplyAudioSettings(source);
    }

    private void LateUpdate() {
        // Searches under Camera.main each frame until a listener is found, then keeps using it.
        if(listener == null) {
            listener = Camera.main.GetComponentInChildren<AudioListener>();
        }
        if(listener != null) {
            transform.position = listener.transform.position;
            transform.rotation = listener.transform.rotation;
        }
    }

}
