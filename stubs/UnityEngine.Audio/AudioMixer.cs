// Stand-in for UnityEngine.Audio (Unity engine): the mixer keeps its groups, snapshots and exposed values.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public AudioMixerGroup[] groups = new AudioMixerGroup[0];
        public AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[0];

        /// <summary>
        /// Takes any name and returns true; Unity returns false for a parameter that is not
        /// exposed.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return values.TryGetValue(name, out value);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return System.Array.FindAll(groups, g => g != null && g.name.IndexOf(subPath, System.StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            return System.Array.Find(snapshots, s => s != null && s.name == name);
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
