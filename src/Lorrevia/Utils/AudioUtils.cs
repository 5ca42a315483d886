/*
 * Plays 2D interface sounds through two AudioSources attached to one shared AudioListener. It also
 * keeps a list of listener objects used to set volume by distance. Before each play,
 * initializeSound finds the first active AudioListener, or adds one to the main camera or any
 * camera. Important sounds play as one-shots on a high-priority source, and all others share a
 * low-priority source. FakeStereoSpatializer reads listenerTransforms and playerMultiplierVol to
 * set a source's volume by hand when more than one listener is registered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Lorrevia.Utils {
    public static class AudioUtils {

        /// <summary>
        /// This replaces mListener even if one is already set, and it also registers the listener's
        /// object in listenerTransforms.
        /// </summary>
        public static void SetListener(AudioListener listener) {
            initializeSound(listener);
            AddListenerTransform(listener.gameObject);
        }

        public static AudioSource PlaySound(AudioClip clip, bool important = false) {
            return PlaySound(clip, 1f, 1f, important);
        }

        public static AudioSource PlaySound(AudioClip clip, float volume, bool important = false) {
            return PlaySound(clip, volume, 1f, important);
        }

        public static AudioSource PlaySound(AudioClip clip, float volume, float pitch, bool important = false) {
            return PlaySound(clip, volume, pitch, 0f, important);
        }

        /// <summary>
        /// Makes the source plain 2D: no effects, no reverb zones, no doppler, and spatialBlend 0.
        /// The 50 to 100 linear rolloff only matters once spatialBlend is raised. Output goes to
        /// the first mixer group matching "Menu" when JukeboxScript.Instance exists.
        /// </summary>
        private static void setupAudioSource(AudioSource source) {
            source.bypassEffects = true;
            source.bypassListenerEffects = true;
            source.bypassReverbZones = true;
            source.spatialBlend = 0f;
            source.dopplerLevel = 0f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 50f;
            source.maxDistance = 100f;

            if (JukeboxScript.Instance != null) {
                AudioMixerGroup[] groups = JukeboxScript.Instance.MixerGroup.audioMixer.FindMatchingGroups("Menu");
                if (groups != null && groups.Length > 0) {
                    source.outputAudioMixerGroup = groups[0];
                }
            }
        }

        static AudioListener mListener;
        static AudioSource mAudioSourceImportant;
        static AudioSource mAudioSourceNotImportant;

        /// <summary>
        /// AsOneShot selects the important source. Pan is applied only to the non-important source.
        /// Nothing plays without an enabled, active listener.
        /// </summary>
        public static void PlaySound(ClipGroup clip, float pan = 0f) {
            if(clip == null) {
                return;
            }
            initializeSound();

            if (mListener != null && mListener.enabled && mListener.gameObject.GetActive()) {
                if (!clip.AsOneShot) {
                    mAudioSourceNotImportant.panStereo = pan;
                }

                clip.Play(clip.AsOneShot ? mAudioSourceImportant : mAudioSourceNotImportant);
            }
        }

        /// <summary>
        /// Searches only when mListener is missing or not active according to GetActive. If there
        /// is no listener and no camera, mListener stays null and the calling play method does
        /// nothing.
        /// </summary>
        static void initializeSound() {
            if (mListener == null || !mListener.GetActive()) {
                AudioListener[] listeners = Object.FindObjectsOfType<AudioListener>();
                AudioListener alis = null;
                for (int i = 0; i < listeners.Length; ++i) {
                    if (listeners[i] == null) {
                        continue;
                    }

                    if (!listeners[i].GetActive()) {
                        continue;
                    }

                    alis = listeners[i];
                    break;
                }

                if (alis == null) {
                    Camera cam = Camera.main;
                    if (cam == null) {
                        cam = Object.FindObjectOfType(typeof(Camera)) as Camera;
                    }

                    if (cam != null) {
                        alis = cam.gameObject.AddComponent<AudioListener>();
                    }
                }

                if (alis != null) {
                    initializeSound(alis);
                }
            }
        }

        /// <summary>
        /// Each call adds two new AudioSource components to the listener's object and points the
        /// statics at them. Unity serves lower priority numbers first when voices run short, so 50
        /// outranks 200.
        /// </summary>
        private static void initializeSound(AudioListener listener) {
            mListener = listener;
            mAudioSourceImportant = mListener.gameObject.AddComponent<AudioSource>();
            mAudioSourceNotImportant = mListener.gameObject.AddComponent<AudioSource>();
            setupAudioSource(mAudioSourceImportant);
            setupAudioSource(mAudioSourceNotImportant);

            mAudioSourceImportant.priority = 50;
            mAudioSourceNotImportant.priority = 200;
        }

        public static AudioSource PlaySound(AudioClip clip, float volume, float pitch, float pan, bool important = false) {
            // Volumes of 0.01 or below are dropped and return null. Null is also returned when no
            // usable listener exists.
            if (clip != null && volume > 0.01f) {
                initializeSound();

                if (mListener != null && mListener.enabled && mListener.gameObject.GetActive()) {
                    // PlayOneShot lets important clips overlap each other, but pitch and pan are
                    // not applied to them.
                    if (important && mAudioSourceImportant != null) {
                        mAudioSourceImportant.PlayOneShot (clip, volume);
                        return mAudioSourceImportant;
                    }
                    else if (mAudioSourceNotImportant != null) {
                        // Setting clip and calling Play cuts off any non-important sound already
                        // playing, so at most one such sound plays at a time.
                        mAudioSourceNotImportant.clip = clip;
                        mAudioSourceNotImportant.volume = volume;
                        mAudioSourceNotImportant.pitch = pitch;
                        mAudioSourceNotImportant.Play ();
                        mAudioSourceNotImportant.panStereo = pan;
                        return mAudioSourceNotImportant;
                    }
                }
            }

            return null;
        }

        private static List<GameObject> listenerTransforms = new List<GameObject>(4);
        private static float playerMultiplierVol = 1f;
        public static bool HasMultipleListeners {
            get {
                // Only non-null entries are counted, so destroyed listener objects left in the
                // list are ignored.
                if (listenerTransforms == null || listenerTransforms.Count <= 1) {
                    return false;
                } else {
                    int count = 0;
                    for (int i = 0; i < listenerTransforms.Count; ++i) {
                        if (listenerTransforms[i] != null) {
                            count++;
                        }
                    }
                    return count > 1;
                }
            }
        }

        /// <summary>
        /// Only listeners beyond the first lower the volume. One listener gives 1.0, two give
        /// Lerp(1, 0.85, 1/3) = 0.95, and four or more give 0.85 because Lerp clamps t to 1.
        /// </summary>
        static void updatePlayerMultiplierVol() {
            int count = 0;
            if (listenerTransforms != null) {
                count = Mathf.Max(count, listenerTransforms.Count - 1);
            }
            playerMultiplierVol = Mathf.Lerp(1f, 0.85f, (float)count / 3f);
        }

        public static void AddListenerTransform(GameObject listener) {
            cleanListenerTransforms();
            if(!listenerTransforms.Contains(listener)) {
                listenerTransforms.Add(listener);
            }
            updatePlayerMultiplierVol();
        }

        public static void RemoveListenerTransform(GameObject listener) {
            listenerTransforms.Remove(listener);
            cleanListenerTransforms();
            updatePlayerMultiplierVol();
        }

        static void cleanListenerTransforms() {
            if (listenerTransforms != null && listenerTransforms.Count > 0) {
                listenerTransforms.RemoveAll((GameObject item) => item == null);
            }
        }

        /// <summary>
        /// Resets the list to just mListener's object, or to an empty list when there is no
        /// listener.
        /// </summary>
        public static void ClearListenerTransforms() {
            listenerTransforms.Clear();
            if (mListener != null) {
                listenerTransforms.Add(mListener.gameObject);
            }
        }

        /// <summary>
        /// With at most one live listener, returns mListener's object, or target itself if there is
        /// none. Otherwise returns the registered object nearest to target, comparing sqrMagnitude
        /// of the _XZ() position difference, which avoids a square root.
        /// </summary>
        public static GameObject GetClosestListener(GameObject target) {
            if (!HasMultipleListeners) {
                if (mListener != null) {
                    return mListener.gameObject;
                }
                return target;
            }

            if (listenerTransforms.Count == 1) {
                return listenerTransforms[0];
            } else {
                float minDist = float.MaxValue;
                GameObject bestMatch = null;
                float currDist = 0f;
                for (int i = 0; i < listenerTransforms.Count; ++i) {
                    GameObject t = listenerTransforms[i];
                    if (t == null) {
                        continue;
                    }

                    currDist = (target.transform.position._XZ() - listenerTransforms[i].transform.position._XZ()).sqrMagnitude;
                    if (currDist < minDist) {
                        minDist = currDist;
                        bestMatch = listenerTransforms[i];
                    }
                }

                return bestMatch;
            }
        }

        /// <summary>
        /// Fakes the stereo spatializer. Call this every frame for the source, as it modifies .spatialBlend.
        /// </summary>
        /// <param name="aSource">AudioSource.</param>
        /// <param name="listener">Listener.</param>
        /// <param name="baseVolume">Base volume.</param>
        public static void FakeStereoSpatializer(AudioSource aSource, GameObject listener, float baseVolume) {
            if (listener == null) {
                aSource.volume = baseVolume;
                aSource.spatialBlend = 1f;
                return;
            }

            // With a single listener the source is left untouched, keeping its current
            // spatialBlend and volume.
            if (!HasMultipleListeners) {
                return;
            }

            aSource.spatialBlend = 0f;

            float squareVal = (aSource.transform.position._XZ() - listener.transform.position._XZ()).sqrMagnitude;
            float squareMin = aSource.minDistance * aSource.minDistance;
            float squareMax = aSource.maxDistance * aSource.maxDistance;
            // For min 50, max 100 and distance 80: 1 − (6400 − 2500) / 10000 = 0.61, and two
            // listeners then scale this by 0.95. vol is not clamped, so a source inside
            // minDistance yields more than 1.
            float vol = 1f - (squareVal - squareMin) / (squareMax);
            aSource.volume = playerMultiplierVol * vol * baseVolume;
        }

        public static void FakeStereoSpatializer(AudioSource aSource, float baseVolume) {
            FakeStereoSpatializer(aSource, GetClosestListener(aSource.gameObject), baseVolume);
        }

        public static void FakeStereoSpatializer(this AudioSource aSource) {
            // The base volume is the source's current volume.
            FakeStereoSpatializer(aSource, GetClosestListener(aSource.gameObject), aSource.volume);
        }
    }
}
