// Stand-in for the Unity engine: Color, Color32 and ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);
        public static Color magenta => new Color(1f, 0f, 1f, 1f);

        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            if (s == 0f) return new Color(v, v, v);
            h = (h - (float)Math.Floor(h)) * 6f;
            int i = (int)Math.Floor(h);
            float f = h - i, p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i % 6)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }

        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
        /// <summary>
        /// Each channel is compared exactly in this stub. Unity compares the two colours as
        /// Vector4s, so channels that differ only by a tiny rounding error still count as equal
        /// there.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        public bool Equals(Color o) => this == o;
        public override bool Equals(object o) => o is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c)
        {
            Color32 k = c;
            return $"{k.r:X2}{k.g:X2}{k.b:X2}";
        }

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or one of the engine's colour names.
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = new Color(0f, 0f, 0f, 0f);
            if (string.IsNullOrEmpty(s)) return false;
            if (s[0] != '#')
            {
                string hex = Naam(s.ToLowerInvariant());
                if (hex == null) return false;
                s = "#" + hex;
            }
            string h = s.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                var lang = new System.Text.StringBuilder();
                foreach (char ch in h) lang.Append(ch).Append(ch);
                h = lang.ToString();
            }
            if (h.Length != 6 && h.Length != 8) return false;
            if (!uint.TryParse(h, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint w)) return false;
            if (h.Length == 6) w = (w << 8) | 0xFF;
            color = new Color32((byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w);
            return true;
        }

        static string Naam(string n) => n switch
        {
            "red" => "FF0000", "cyan" => "00FFFF", "blue" => "0000FF", "darkblue" => "0000A0", "lightblue" => "ADD8E6",
            "purple" => "800080", "yellow" => "FFFF00", "lime" => "00FF00", "fuchsia" => "FF00FF", "white" => "FFFFFF",
            "silver" => "C0C0C0", "grey" => "808080", "black" => "000000", "orange" => "FFA500", "brown" => "A52A2A",
            "maroon" => "800000", "green" => "008000", "olive" => "808000", "navy" => "000080", "teal" => "008080",
            "aqua" => "00FFFF", "magenta" => "FF00FF", _ => null
        };
    }
}
