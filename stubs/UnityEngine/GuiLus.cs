// Stand-in for the Unity engine: the IMGUI passes of a frame (Layout, each input event, Repaint),
// the input the host gives between frames (Invoer) and the text the last Repaint put on screen (Beeld).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class GuiLus
    {
        // A group or scroll view: where its content's origin lies and what of it shows, both in the
        // coordinates before GUI.matrix.
        internal struct Vak
        {
            public Vector2 Oorsprong, Scroll;
            public Rect Zicht, Positie, Inhoud;
            public int Id;
        }

        static readonly List<Vak> _vakken = new List<Vak> { new Vak { Zicht = new Rect(-1e7f, -1e7f, 2e7f, 2e7f) } };
        static readonly List<Event> _wachtrij = new List<Event>(), _events = new List<Event>();
        static readonly Dictionary<MonoBehaviour, int> _nummer = new Dictionary<MonoBehaviour, int>(), _diepte = new Dictionary<MonoBehaviour, int>();
        static List<Tekstvak> _tekst;
        static int _basis, _teller;

        internal static Matrix4x4 _terug = Matrix4x4.identity;
        internal static readonly Dictionary<int, string> _namen = new Dictionary<int, string>();
        internal static readonly Dictionary<int, Vector2> _scrollNa = new Dictionary<int, Vector2>();
        internal static string _volgendeNaam;

        static Vak Boven => _vakken[_vakken.Count - 1];

        internal static Vector2 VoorMatrix(Vector2 scherm) => _terug.MultiplyPoint(scherm);
        internal static Vector2 Lokaal(Vector2 scherm) => VoorMatrix(scherm) - Boven.Oorsprong;

        // Whether the mouse of the current event is on the rect and in the part of it that shows.
        internal static bool Raak(Rect r)
        {
            Vector2 p = VoorMatrix(Event.current._muis);
            return Boven.Zicht.Contains(p) && r.Contains(p - Boven.Oorsprong);
        }

        internal static int NieuwId()
        {
            int id = _basis + ++_teller;
            if (_volgendeNaam != null) _namen[id] = _volgendeNaam; else _namen.Remove(id);
            _volgendeNaam = null;
            return id;
        }

        internal static Vector2 Binnen(Vector2 scroll, Rect positie, Rect inhoud) => new Vector2(
            Mathf.Clamp(scroll.x, 0f, Mathf.Max(0f, inhoud.width - positie.width)),
            Mathf.Clamp(scroll.y, 0f, Mathf.Max(0f, inhoud.height - positie.height)));

        internal static void Open(Rect positie, Vector2 scroll, int id, Rect inhoud)
        {
            var boven = Boven;
            _vakken.Add(new Vak
            {
                Oorsprong = boven.Oorsprong + positie.position - scroll - inhoud.position,
                Zicht = Snijd(new Rect(boven.Oorsprong + positie.position, positie.size), boven.Zicht),
                Scroll = scroll, Positie = positie, Inhoud = inhoud, Id = id,
            });
        }

        internal static Vak Sluit()
        {
            if (_vakken.Count == 1) return default;
            var vak = Boven;
            _vakken.RemoveAt(_vakken.Count - 1);
            return vak;
        }

        static Rect Snijd(Rect a, Rect b) => Rect.MinMaxRect(Mathf.Max(a.xMin, b.xMin), Mathf.Max(a.yMin, b.yMin),
            Mathf.Max(Mathf.Max(a.xMin, b.xMin), Mathf.Min(a.xMax, b.xMax)), Mathf.Max(Mathf.Max(a.yMin, b.yMin), Mathf.Min(a.yMax, b.yMax)));

        static bool Los(Rect a, Rect b) => a.xMin >= b.xMax || a.xMax <= b.xMin || a.yMin >= b.yMax || a.yMax <= b.yMin;

        // In the Repaint pass: the text on the part of the rect that shows on screen.
        internal static void Teken(Rect r, string tekst, string soort)
        {
            if (_tekst == null || Event.current.type != EventType.Repaint || soort != "veld" && string.IsNullOrWhiteSpace(tekst)) return;
            var vak = new Rect(r.position + Boven.Oorsprong, r.size);
            if (Los(vak, Boven.Zicht)) return;
            vak = Snijd(vak, Boven.Zicht);
            Vector2 a = GUI.matrix.MultiplyPoint(vak.min), b = GUI.matrix.MultiplyPoint(vak.max);
            var scherm = new Rect(0, 0, Screen.width, Screen.height);
            vak = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            if (!Los(vak, scherm)) _tekst.Add(new Tekstvak(tekst, Snijd(vak, scherm), GUI.enabled, soort));
        }

        internal static void BeginFrame()
        {
            _events.AddRange(_wachtrij);
            _wachtrij.Clear();
        }

        // Lower GUI.depth is drawn later, on top, and so gets the input first.
        internal static void Frame(IReadOnlyList<MonoBehaviour> gedrag)
        {
            var teken = gedrag.Select((b, i) => (b, i)).OrderByDescending(p => _diepte.GetValueOrDefault(p.b)).ThenBy(p => p.i).Select(p => p.b).ToList();
            var invoer = Enumerable.Reverse(teken).ToList();
            Ronde(Nieuw(EventType.Layout), teken);
            foreach (var e in _events)
            {
                EventType soort = e.type;
                Ronde(e, invoer);
                if (e.type == EventType.Used) continue;
                // A click nothing took drops the keyboard focus; a release nothing took ends a press.
                if (soort == EventType.MouseDown) GUIUtility.keyboardControl = 0;
                if (soort == EventType.MouseUp) GUIUtility.hotControl = 0;
            }
            _tekst = new List<Tekstvak>();
            Ronde(Nieuw(EventType.Repaint), teken);
            Beeld.Tekst = _tekst;
            _tekst = null;
        }

        internal static void EindeFrame()
        {
            _events.Clear();
            Input._neer.Clear();
            Input._op.Clear();
            for (int i = 0; i < 3; i++) Input._knopNeer[i] = Input._knopOp[i] = false;
            Input._wiel = Vector2.zero;
        }

        // One event for every behaviour's OnGUI, each starting from the engine's GUI state, until one uses it.
        static void Ronde(Event e, List<MonoBehaviour> gedrag)
        {
            EventType soort = e.type;
            foreach (var b in gedrag)
            {
                if (soort == EventType.Layout && !b.useGUILayout) continue;
                e.type = soort;
                Event.current = e;
                if (!_nummer.TryGetValue(b, out int n)) _nummer[b] = n = _nummer.Count + 1;
                _basis = n * 100000;
                _teller = 0;
                _vakken.RemoveRange(1, _vakken.Count - 1);
                GUI.matrix = Matrix4x4.identity;
                GUI.color = Color.white;
                GUI.enabled = true;
                GUI.depth = _diepte.GetValueOrDefault(b);
                b.Roep("OnGUI");
                _diepte[b] = GUI.depth;
                if (e.type == EventType.Used) break;
            }
        }

        static Event Nieuw(EventType soort) => new Event { type = soort, _muis = Input._muis, shift = Input.GetKey(KeyCode.LeftShift) };

        internal static void Voeg(Event e)
        {
            e._muis = Input._muis;
            e.shift = Input.GetKey(KeyCode.LeftShift);
            _wachtrij.Add(e);
        }
    }

    // What the host gives between frames, in GUI coordinates of the screen (origin top left). It
    // counts from the next frame; Down and Up hold for that one frame.
    public static class Invoer
    {
        public static void MuisNaar(float x, float y)
        {
            var van = Input._muis;
            Input._muis = new Vector2(x, y);
            if (Input._knop.Contains(true)) GuiLus.Voeg(new Event { type = EventType.MouseDrag, _delta = Input._muis - van });
        }

        public static void MuisOmlaag(int knop = 0)
        {
            Input._knop[knop] = Input._knopNeer[knop] = true;
            GuiLus.Voeg(new Event { type = EventType.MouseDown, button = knop });
        }

        public static void MuisOmhoog(int knop = 0)
        {
            Input._knop[knop] = false;
            Input._knopOp[knop] = true;
            GuiLus.Voeg(new Event { type = EventType.MouseUp, button = knop });
        }

        // Return and Tab carry their character, as the engine's key events do.
        public static void ToetsOmlaag(KeyCode toets)
        {
            Input._vast.Add(toets);
            Input._neer.Add(toets);
            char teken = toets == KeyCode.Return || toets == KeyCode.KeypadEnter ? '\n' : toets == KeyCode.Tab ? '\t' : '\0';
            GuiLus.Voeg(new Event { type = EventType.KeyDown, keyCode = toets, character = teken });
        }

        public static void ToetsOmhoog(KeyCode toets)
        {
            Input._vast.Remove(toets);
            Input._op.Add(toets);
            GuiLus.Voeg(new Event { type = EventType.KeyUp, keyCode = toets });
        }

        public static void Typ(char teken) => GuiLus.Voeg(new Event { type = EventType.KeyDown, character = teken });

        // Wheel steps as Input.mouseScrollDelta gives them: positive is away from the player, which
        // scrolls the content up.
        public static void Scroll(float stappen)
        {
            Input._wiel += new Vector2(0f, stappen);
            GuiLus.Voeg(new Event { type = EventType.ScrollWheel, _delta = new Vector2(0f, -stappen) });
        }

        public static void Aanrakingen(params Touch[] aanrakingen) => Input._aanraking = aanrakingen;
    }

    // The screen's text: every label, button and text field of the last complete Repaint, in the
    // order drawn (what comes later lies on top).
    public static class Beeld
    {
        public static IReadOnlyList<Tekstvak> Tekst { get; internal set; } = new List<Tekstvak>();
    }

    public sealed class Tekstvak
    {
        public string Tekst { get; }
        public Rect Vak { get; }      // on screen, in GUI coordinates (origin top left)
        public bool Aan { get; }      // GUI.enabled when drawn
        public string Soort { get; }  // "knop", "tekst" or "veld"

        public Tekstvak(string tekst, Rect vak, bool aan, string soort) { Tekst = tekst; Vak = vak; Aan = aan; Soort = soort; }
    }
}
