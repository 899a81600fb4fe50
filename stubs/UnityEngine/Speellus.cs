// Stand-in for the Unity engine: the scene and the player loop. The host creates the scene's
// objects through the public API and calls Frame() once per frame (pacing the frames itself) until
// Gestopt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Speellus
    {
        static readonly List<GameObject> _objecten = new List<GameObject>();
        static readonly List<Object> _weg = new List<Object>();
        static readonly List<Coroutine> _routines = new List<Coroutine>();

        public static bool Gestopt { get; internal set; }

        // One frame, in the engine's order.
        public static void Frame()
        {
            // No FixedUpdate pass runs in this loop; Unity calls FixedUpdate on its fixed timestep
            // before Update.
            Time.Vooruit();
            GuiLus.BeginFrame();
            foreach (var b in Gedrag(false))
                if (!b._gestart && b.isActiveAndEnabled) { b._gestart = true; b.Roep("Start"); }
            foreach (var b in Gedrag(true)) if (b.isActiveAndEnabled) b.Roep("Update");
            Routines(false);
            foreach (var b in Gedrag(true)) if (b.isActiveAndEnabled) b.Roep("LateUpdate");
            GuiLus.Frame(Gedrag(true).FindAll(b => b.isActiveAndEnabled));
            Routines(true);
            Ruim();
            GuiLus.EindeFrame();
        }

        internal static void Voeg(GameObject go) => _objecten.Add(go);

        // Every MonoBehaviour of the scene, roots in creation order, each followed by its children.
        static List<MonoBehaviour> Gedrag(bool gestart)
        {
            // Behaviours run in hierarchy order here; Unity promises no order among scripts unless
            // a script execution order is set.
            var lijst = new List<MonoBehaviour>();
            foreach (var go in _objecten.ToArray()) if (go.transform.parent == null) Verzamel(go, lijst, gestart);
            return lijst;
        }

        static void Verzamel(GameObject go, List<MonoBehaviour> lijst, bool gestart)
        {
            if (go._vernietigd || !go.activeInHierarchy) return;
            foreach (var d in go._delen.ToArray())
                if (d is MonoBehaviour b && !b._vernietigd && b.enabled && (!gestart || b._gestart)) lijst.Add(b);
            foreach (var kind in go.transform._kinderen.ToArray()) Verzamel(kind.gameObject, lijst, gestart);
        }

        internal static IEnumerable<GameObject> Objecten => _objecten;

        // Awake (once) and OnEnable for a behaviour that became active and enabled.
        internal static void Activeer(Behaviour b)
        {
            if (b is not MonoBehaviour m) { b._ontwaakt = true; return; }
            if (!m._ontwaakt) { m._ontwaakt = true; m.Roep("Awake"); }
            if (m.isActiveAndEnabled && !m._ingeschakeld) { m._ingeschakeld = true; m.Roep("OnEnable"); }
        }

        internal static void Deactiveer(Behaviour b, bool objectUit)
        {
            if (b is not MonoBehaviour m) return;
            if (m._ingeschakeld) { m._ingeschakeld = false; m.Roep("OnDisable"); }
            if (objectUit) StopRoutine(m, null, null);
        }

        // Runs a change to an object (activation, parent) and sends the messages it causes below it.
        internal static void Verander(GameObject go, Action verandering)
        {
            var voor = new List<(Behaviour, bool)>();
            Onder(go, b => voor.Add((b, b.gameObject.activeInHierarchy)));
            verandering();
            foreach (var (b, was) in voor)
            {
                bool nu = b.gameObject.activeInHierarchy && !b._vernietigd;
                if (was && !nu) Deactiveer(b, true);
                else if (!was && nu) Activeer(b);
            }
        }

        static void Onder(GameObject go, Action<Behaviour> doe)
        {
            foreach (var d in go._delen.ToArray()) if (d is Behaviour b && !b._vernietigd) doe(b);
            foreach (var kind in go.transform._kinderen.ToArray()) Onder(kind.gameObject, doe);
        }

        internal static void Vernietig(Object o)
        {
            if (!_weg.Contains(o)) _weg.Add(o);
        }

        // End of frame: what Destroy marked goes, with OnDisable and OnDestroy.
        static void Ruim()
        {
            while (_weg.Count > 0)
            {
                var o = _weg[0];
                _weg.RemoveAt(0);
                if (o._vernietigd) continue;
                if (o is GameObject go)
                {
                    Onder(go, Weg);
                    Markeer(go);
                    go.transform.parent?._kinderen.Remove(go.transform);
                }
                else if (o is Component c)
                {
                    if (c is Behaviour b) Weg(b);
                    c._vernietigd = true;
                    c.gameObject._delen.Remove(c);
                }
                else o._vernietigd = true;
            }
            _objecten.RemoveAll(g => g._vernietigd);
        }

        static void Weg(Behaviour b)
        {
            if (b.gameObject.activeInHierarchy) Deactiveer(b, true);
            else if (b is MonoBehaviour mb) StopRoutine(mb, null, null);
            if (b is MonoBehaviour m && m._ontwaakt) m.Roep("OnDestroy");
        }

        static void Markeer(GameObject go)
        {
            go._vernietigd = true;
            foreach (var d in go._delen) d._vernietigd = true;
            foreach (var kind in go.transform._kinderen) Markeer(kind.gameObject);
        }

        internal static Coroutine StartRoutine(MonoBehaviour eigenaar, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!eigenaar.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{eigenaar.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { _eigenaar = eigenaar, _wortel = routine };
            c._stapel.Push(routine);
            _routines.Add(c);
            Stap(c);
            return c;
        }

        internal static void StopRoutine(MonoBehaviour eigenaar, Coroutine c, IEnumerator routine)
        {
            foreach (var r in _routines)
                if (r._eigenaar == (object)eigenaar && (c == null && routine == null || r == c || r._wortel == routine)) r._klaar = true;
            _routines.RemoveAll(r => r._klaar);
        }

        // Resumes the coroutines whose wait is over: after Update, or at the end of the frame for
        // those waiting on WaitForEndOfFrame.
        static void Routines(bool eindeFrame)
        {
            foreach (var c in _routines.ToArray())
            {
                if (c._klaar) continue;
                bool verder = c._wacht switch
                {
                    WaitForEndOfFrame => eindeFrame,
                    _ when eindeFrame => false,
                    Coroutine andere => andere._klaar,
                    WaitForSeconds w => c._wachtSinds < Time.frameCount && Time.time >= w._seconden + c._wachtTijd,
                    AsyncOperation a => c._wachtSinds < Time.frameCount && a.isDone,
                    _ => c._wachtSinds < Time.frameCount,
                };
                if (verder) Stap(c);
            }
            _routines.RemoveAll(r => r._klaar);
        }

        // Runs a coroutine to its next wait; nested enumerators run as sub-coroutines.
        static void Stap(Coroutine c)
        {
            while (!c._klaar)
            {
                if (c._stapel.Count == 0) { c._klaar = true; break; }
                var top = c._stapel.Peek();
                bool meer;
                try { meer = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c._klaar = true; break; }
                if (c._klaar) break;
                if (!meer) { c._stapel.Pop(); continue; }
                object nu = top.Current;
                if (nu is IEnumerator sub) { c._stapel.Push(sub); continue; }
                c._wacht = nu;
                c._wachtSinds = Time.frameCount;
                c._wachtTijd = Time.time;
                break;
            }
        }
    }
}
