// Stand-in for UnityEngine (Unity engine): Animator (parameters kept), Animation, clips, curves and particle systems; nothing plays.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class Motion : Object
    {
    }

    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }

        // FNV-1a: the same id for a name in every run.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }

        private T Get<T>(int id)
        {
            object v;
            return parameters.TryGetValue(id, out v) && v is T ? (T)v : default(T);
        }

        public void SetFloat(int id, float value) { parameters[id] = value; }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        /// <summary>
        /// The trigger is stored as true and stays true until ResetTrigger, because no state
        /// machine runs here to consume it as Unity's transitions do.
        /// </summary>
        public void SetTrigger(int id) { parameters[id] = true; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { parameters[id] = false; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }

        /// <summary>
        /// This is empty, so it advances nothing, where Unity's Animator.Update steps the state
        /// machine by deltaTime.
        /// </summary>
        public void Update(float deltaTime)
        {
        }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            // This is always false, even after Play returns true, because no clip ever plays.
            get { return false; }
        }

        public bool Play()
        {
            return clip != null;
        }

        public void Rewind()
        {
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        /// <summary>
        /// The array itself is exposed, so writing keys[i] changes the curve, where Unity's keys
        /// getter returns a copy.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public int length
        {
            get { return keys.Length; }
        }

        // Linear interpolation between keys, clamped at both ends.
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1];
                    Keyframe b = keys[i];
                    // Keys carry no tangents here, so between keys the value runs on a straight
                    // line, where Unity's curve follows the Hermite tangents.
                    return b.time > a.time ? Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private bool emissionEnabled = true;
        private MinMaxGradient startColor = new MinMaxGradient(Color.white);

        public struct MinMaxGradient
        {
            public Color color;

            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool enableEmission
        {
            get { return emissionEnabled; }
            set { emissionEnabled = value; }
        }

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        public int particleCount { get { return 0; } }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Clear()
        {
        }
    }
}
