// Stand-in for the Unity engine: immediate-mode GUI. Nothing is drawn; controls answer the event
// of the pass (GuiLus) and, in the Repaint pass, labels, buttons and text fields are written to
// the screen's text (Beeld).
namespace UnityEngine
{
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1 }

    public static class GUI
    {
        static Matrix4x4 _matrix = Matrix4x4.identity;
        static GUISkin _skin;

        public static Matrix4x4 matrix
        {
            get => _matrix;
            set { _matrix = value; GuiLus._terug = value.inverse; }
        }

        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static GUISkin skin => _skin ??= new GUISkin();

        public static void Label(Rect positie, GUIContent inhoud) => Label(positie, inhoud, skin.label);
        public static void Label(Rect positie, string tekst, GUIStyle stijl) => Label(positie, new GUIContent(tekst), stijl);
        public static void Label(Rect positie, GUIContent inhoud, GUIStyle stijl) => GuiLus.Teken(positie, stijl.Zichtbaar(inhoud.text), "tekst");

        public static bool Button(Rect positie, string tekst, GUIStyle stijl) => Button(positie, new GUIContent(tekst), stijl);

        // True on the mouse up over the button that took the mouse down.
        public static bool Button(Rect positie, GUIContent inhoud, GUIStyle stijl)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && GuiLus.Raak(positie)) { GUIUtility.hotControl = id; e.Use(); }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl != id) break;
                    GUIUtility.hotControl = 0;
                    e.Use();
                    return GuiLus.Raak(positie);
                case EventType.Repaint:
                    GuiLus.Teken(positie, stijl.Zichtbaar(inhoud.text), "knop");
                    break;
            }
            return false;
        }

        // A click gives the field the keyboard; typed characters are added up to the maximum length,
        // Backspace takes the last one off. Return and Tab are left for the code around the field.
        public static string TextField(Rect positie, string tekst, int maxLengte)
        {
            int id = GUIUtility.GetControlID(FocusType.Keyboard);
            tekst ??= "";
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (enabled && GuiLus.Raak(positie)) { GUIUtility.keyboardControl = GUIUtility.hotControl = id; e.Use(); }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id) e.Use();
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
                    break;
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl != id || !enabled || e.keyCode == KeyCode.Tab || e.character == '\t' || e.character == '\n') break;
                    // Editing happens only at the end of the text in this stub. Unity's field
                    // keeps a cursor and a selection, so arrow keys, Delete and pasting also work
                    // there.
                    if (e.keyCode == KeyCode.Backspace) { if (tekst.Length > 0) tekst = tekst.Substring(0, tekst.Length - 1); }
                    else if (e.character != 0 && tekst.Length < maxLengte) tekst += e.character;
                    e.Use();
                    break;
                case EventType.Repaint:
                    GuiLus.Teken(positie, tekst, "veld");
                    break;
            }
            return tekst;
        }

        // A press on the bar puts the value under the mouse, and dragging moves it.
        public static float HorizontalSlider(Rect positie, float waarde, float links, float rechts)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            Event e = Event.current;
            if (e.type == EventType.MouseDown && enabled && GuiLus.Raak(positie)) GUIUtility.hotControl = id;
            else if (GUIUtility.hotControl != id || e.type != EventType.MouseDrag && e.type != EventType.MouseUp) return waarde;
            if (e.type == EventType.MouseUp) GUIUtility.hotControl = 0;
            float deel = Mathf.Clamp01((e.mousePosition.x - positie.x) / positie.width);
            e.Use();
            return links + (rechts - links) * deel;
        }

        /// <summary>
        /// These overloads have empty bodies here and add nothing to the screen's text. Unity draws
        /// the texture in the Repaint pass.
        /// </summary>
        public static void DrawTexture(Rect positie, Texture beeld) { }
        public static void DrawTexture(Rect positie, Texture beeld, ScaleMode schaal) { }
        public static void DrawTexture(Rect positie, Texture beeld, ScaleMode schaal, bool alfa) { }
        public static void DrawTextureWithTexCoords(Rect positie, Texture beeld, Rect coordinaten) { }

        public static void BeginGroup(Rect positie) => GuiLus.Open(positie, Vector2.zero, 0, new Rect(0, 0, positie.width, positie.height));
        public static void EndGroup() => GuiLus.Sluit();

        public static Vector2 BeginScrollView(Rect positie, Vector2 scroll, Rect inhoud) => BeginScrollView(positie, scroll, inhoud, false, false);

        // The content is shifted by the scroll position and clipped to the view; a scroll wheel
        // over the view (EndScrollView) moves it 20 per step from the next pass on.
        public static Vector2 BeginScrollView(Rect positie, Vector2 scroll, Rect inhoud, bool altijdH, bool altijdV)
        {
            // The two flags for always showing the bars are ignored. This stub draws no
            // scrollbars, so only the wheel moves the view, while Unity draws bars that take up
            // room and can be dragged.
            int id = GUIUtility.GetControlID(FocusType.Passive);
            if (GuiLus._scrollNa.Remove(id, out Vector2 na)) scroll = na;
            scroll = GuiLus.Binnen(scroll, positie, inhoud);
            GuiLus.Open(positie, scroll, id, inhoud);
            return scroll;
        }

        public static void EndScrollView()
        {
            var vak = GuiLus.Sluit();
            Event e = Event.current;
            if (vak.Id == 0 || e.type != EventType.ScrollWheel || !vak.Zicht.Contains(GuiLus.VoorMatrix(e._muis))) return;
            GuiLus._scrollNa[vak.Id] = GuiLus.Binnen(vak.Scroll + e.delta * 20f, vak.Positie, vak.Inhoud);
            e.Use();
        }

        public static void SetNextControlName(string naam) => GuiLus._volgendeNaam = naam;

        public static void FocusControl(string naam)
        {
            GUIUtility.keyboardControl = 0;
            foreach (var paar in GuiLus._namen) if (paar.Value == naam) GUIUtility.keyboardControl = paar.Key;
        }

        public static string GetNameOfFocusedControl() => GuiLus._namen.TryGetValue(GUIUtility.keyboardControl, out string naam) ? naam : "";
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }
        /// <summary>
        /// This is a plain string in this stub. In Unity it reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";

        /// <summary>
        /// Both overloads ignore the hint and the focus type, so an id depends only on the order of
        /// calls within a behaviour's pass. In Unity the hint helps keep ids stable when controls
        /// come and go.
        /// </summary>
        public static int GetControlID(FocusType focus) => GuiLus.NieuwId();
        public static int GetControlID(int hint, FocusType focus) => GuiLus.NieuwId();
    }
}
