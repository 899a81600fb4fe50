// Stand-in for the Unity engine: GUIStyle, GUIStyleState, GUIContent and GUISkin. Nothing is drawn;
// text is measured by a plain rule: a letter is 0.55 of the font size wide (0.6 bold), a line
// 1.3 of it high (13 when the size is 0), plus the padding.
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2 }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6 }

    public enum TextClipping { Overflow = 0, Clip = 1 }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public string tooltip { get; set; }

        public static GUIContent none => new GUIContent("");

        public GUIContent() : this("") { }
        public GUIContent(string text) : this(text, "") { }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true, richText = true, padding = new RectOffset(2, 2, 1, 2) };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter, richText = true, padding = new RectOffset(6, 6, 3, 3) };
        public GUIStyle textField { get; set; } = new GUIStyle { clipping = TextClipping.Clip, padding = new RectOffset(3, 3, 1, 2) };
    }

    public class GUIStyle
    {
        static readonly Regex Tags = new Regex("<(/?[bi]|(size|color|material)=[^>]*|/(size|color|material))>");

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }

        public static GUIStyle none { get; } = new GUIStyle();

        public GUIStyle() { }

        public GUIStyle(GUIStyle andere)
        {
            normal = Kopie(andere.normal); hover = Kopie(andere.hover); active = Kopie(andere.active);
            focused = Kopie(andere.focused); onNormal = Kopie(andere.onNormal);
            padding = new RectOffset(andere.padding.left, andere.padding.right, andere.padding.top, andere.padding.bottom);
            border = new RectOffset(andere.border.left, andere.border.right, andere.border.top, andere.border.bottom);
            font = andere.font; fontSize = andere.fontSize; fontStyle = andere.fontStyle; alignment = andere.alignment;
            clipping = andere.clipping; wordWrap = andere.wordWrap; richText = andere.richText;
        }

        static GUIStyleState Kopie(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        /// <summary>
        /// The style's font plays no part in these measures in this stub. In Unity the font's glyph
        /// widths decide how wide and how high text comes out.
        /// </summary>
        float Maat => fontSize > 0 ? fontSize : 13;
        float Letter => Maat * (fontStyle == FontStyle.Bold ? 0.6f : 0.55f);

        // The text as it shows: rich-text tags are markup only when the style takes them.
        internal string Zichtbaar(string tekst) => richText ? Tags.Replace(tekst ?? "", "") : tekst ?? "";

        public Vector2 CalcSize(GUIContent inhoud)
        {
            string[] regels = Zichtbaar(inhoud.text).Split('\n');
            int langst = 0;
            foreach (string r in regels) langst = Mathf.Max(langst, r.Length);
            return new Vector2(langst * Letter + padding.horizontal, regels.Length * Maat * 1.3f + padding.vertical);
        }

        public float CalcHeight(GUIContent inhoud, float breedte)
        {
            int per = Mathf.Max(1, (int)((breedte - padding.horizontal) / Letter)), n = 0;
            foreach (string regel in Zichtbaar(inhoud.text).Split('\n'))
            {
                n++;
                if (!wordWrap) continue;
                // Words go on the line while they fit; a word longer than a line is broken.
                int lengte = 0;
                foreach (string woord in regel.Split(' '))
                {
                    if (lengte > 0 && lengte + 1 + woord.Length > per) { n++; lengte = 0; }
                    lengte += (lengte > 0 ? 1 : 0) + woord.Length;
                    while (lengte > per) { n++; lengte -= per; }
                }
            }
            return n * Maat * 1.3f + padding.vertical;
        }
    }
}
