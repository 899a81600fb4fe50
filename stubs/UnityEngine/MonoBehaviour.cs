// Stand-in for the Unity engine: Behaviour and MonoBehaviour (messages found by reflection).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool _aan = true;
        internal bool _ontwaakt, _gestart, _ingeschakeld;

        public bool enabled
        {
            get => _aan;
            set
            {
                if (_aan == value) return;
                _aan = value;
                if (!_ontwaakt || !gameObject.activeInHierarchy) return;
                if (value) Speellus.Activeer(this); else Speellus.Deactiveer(this, false);
            }
        }

        public bool isActiveAndEnabled => _aan && !_vernietigd && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> _berichten = new Dictionary<(Type, string), MethodInfo>();

        public bool useGUILayout { get; set; } = true;

        /// <summary>
        /// Only the IEnumerator overload exists; Unity also starts a coroutine from a method name
        /// given as a string.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Speellus.StartRoutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Speellus.StopRoutine(this, routine, null);
        public void StopCoroutine(IEnumerator routine) => Speellus.StopRoutine(this, null, routine);
        public void StopAllCoroutines() => Speellus.StopRoutine(this, null, null);

        // Calls the parameterless message (private or public) if the type has it; an exception is
        // logged as the engine's console does and the caller carries on. A Start that returns an
        // IEnumerator runs as a coroutine.
        internal void Roep(string bericht)
        {
            var m = Zoek(GetType(), bericht);
            if (m == null) return;
            try
            {
                object uit = m.Invoke(this, null);
                if (uit is IEnumerator e) StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static MethodInfo Zoek(Type t, string bericht)
        {
            lock (_berichten)
            {
                if (_berichten.TryGetValue((t, bericht), out var m)) return m;
                for (Type k = t; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    m = k.GetMethod(bericht, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                _berichten[(t, bericht)] = m;
                return m;
            }
        }
    }
}
