// Stand-in for UnityEngine.Events (Unity engine): events with runtime listeners and calls named by a prefab.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call named by a prefab: a public method of the target, with an optional fixed argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField]
        private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal readonly List<Delegate> m_Calls = new List<Delegate>();

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        /// <summary>As Unity: the prefab's calls first, then the runtime listeners in the order they were added.</summary>
        internal void InvokeAll(object[] args, Action<Delegate> runtimeCall)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                foreach (MethodInfo m in call.target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != call.method || ps.Length > 1 || ps.Length == 1 && call.argument == null && args.Length == 0)
                    {
                        continue;
                    }
                    object[] values = ps.Length == 0 ? new object[0]
                        : call.argument != null ? new[] { ps[0].ParameterType.IsEnum ? Enum.Parse(ps[0].ParameterType, call.argument) : Convert.ChangeType(call.argument, ps[0].ParameterType) }
                        : args;
                    m.Invoke(call.target, values);
                    break;
                }
            }
            foreach (Delegate d in m_Calls.ToArray())
            {
                runtimeCall(d);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls.Remove(call);
        }

        public void Invoke()
        {
            InvokeAll(new object[0], d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
        }
    }
}
