/*
 * Central place for touch-versus-keyboard decisions and UI scaling. Touch mode, DPI and a
 * safe-area override are read once, lazily, from command-line arguments; otherwise they come from
 * the platform and Screen. Indeling turns the safe area into a scale factor Px and a virtual
 * Breedte and Hoogte, which stay cached until the screen size or the safe area changes. NaarScherm
 * maps virtual rects back to screen pixels from the safe area's top-left. BeginScrollView adds
 * finger dragging and momentum to GUI.BeginScrollView, tracking one gesture at a time in static
 * fields.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace VeltaVan.Ui
{
    // Eén plek voor alles wat "toetsenbord" of "aanraak" betekent.
    public static class Aanraak
    {
        public const float LeesbaarDp = 0.85f;

        public const float MinHoogte = 480f;
        public const float MinBreedte = 540f;
        public const float TabletInch = 4f;

        public const float TabletKort = 800f;

        private static bool _gelezen;
        private static bool _testAan;
        private static float _testDpi;

        private static RectOffset _testVeilig;

        public static bool Aan
        {
            get
            {
                LeesArgumenten();
                return _testAan || Application.isMobilePlatform;
            }
        }

        public static bool Toetsenbord { get { return !Aan; } }

        public static float Dpi
        {
            get
            {
                LeesArgumenten();
                if (_testDpi > 0f) return _testDpi;
                if (Screen.dpi > 1f) return Screen.dpi;
                // Without a usable value, touch devices assume 400 and others 96.
                return Aan ? 400f : 96f;
            }
        }

        private static int _w = -1;
        private static int _h = -1;
        private static float _px = 1f;
        private static float _hoogte = 720f;
        private static float _breedte = 1280f;

        private static Rect _veiligBron;
        private static Vector2 _oorsprong;

        public static float Px { get { Indeling(); return _px; } }
        public static float Hoogte { get { Indeling(); return _hoogte; } }
        public static float Breedte { get { Indeling(); return _breedte; } }
        public static Vector2 Oorsprong { get { Indeling(); return _oorsprong; } }

        /// <summary>
        /// Both thresholds are in virtual units after scaling, not screen pixels.
        /// </summary>
        public static bool Smal { get { return Breedte < 960f || (Aan && Breedte < 1300f); } }

        public static bool Vol { get { return Breedte < 760f; } }

        // Wat er achter de flitslamp, de camera en de afgeronde hoek zit, als daar een bord overheen hangt.
        public static Rect Veilig
        {
            get
            {
                LeesArgumenten();
                if (_testVeilig != null)
                    return Rect.MinMaxRect(_testVeilig.left, _testVeilig.top, Screen.width - _testVeilig.right, Screen.height - _testVeilig.bottom);

                Rect r = Screen.safeArea;
                // A safe area narrower or shorter than 10 pixels is treated as absent.
                if (r.width < 10f || r.height < 10f) return new Rect(0, 0, Screen.width, Screen.height);

                // Screen.safeArea has its origin at the bottom-left; flipping y gives the top-left
                // origin that IMGUI uses.
                return new Rect(r.x, Screen.height - r.yMax, r.width, r.height);
            }
        }

        private static void Indeling()
        {
            Rect s = Veilig;
            // Recomputes only when the width, height or safe area differ from the cached values;
            // the -1 starting size forces the first call through.
            if (Screen.width == _w && Screen.height == _h && s == _veiligBron) return;
            _w = Screen.width;
            _h = Screen.height;
            _veiligBron = s;

            _px = Schaal(s.width, s.height, Aan, Dpi);
            _hoogte = s.height / _px;
            _breedte = s.width / _px;
            _oorsprong = s.position;
        }

        public static bool IsTablet(float w, float h, float dpi) { return dpi > 1f && Mathf.Min(w, h) / dpi >= TabletInch; }
        public static bool Tablet { get { return Aan && IsTablet(Screen.width, Screen.height, Dpi); } }

        /// <summary>
        /// Desktop scales height against 720. Touch phones take the larger of that and a DPI-based
        /// size, capped so that at least 480 by 540 virtual units fit. For example, 1080×2340 at
        /// 400 dpi gives max(3.25, 2.125) = 3.25, then 1080/540 caps it to 2. Tablets use the
        /// larger of short side/800 and the DPI size. The result never drops below 0.01.
        /// </summary>
        public static float Schaal(float w, float h, bool aanraak, float dpi)
        {
            float px = h / 720f;
            if (!aanraak) return Mathf.Max(0.01f, px);
            if (IsTablet(w, h, dpi))
                return Mathf.Max(0.01f, Mathf.Max(Mathf.Min(w, h) / TabletKort, dpi / 160f * LeesbaarDp));
            px = Mathf.Max(px, dpi / 160f * LeesbaarDp);
            px = Mathf.Min(px, h / MinHoogte);
            px = Mathf.Min(px, w / MinBreedte);
            return Mathf.Max(0.01f, px);
        }

        /// <summary>
        /// Converts points to virtual units: pt * dpi / 160 gives pixels, which are then divided by
        /// Px.
        /// </summary>
        public static float Pt(float pt) { return pt * Dpi / 160f / Px; }

        /// <summary>
        /// On touch screens a tap target is at least 44 points high.
        /// </summary>
        public static float Tik(float hoogte) { return Aan ? Mathf.Max(hoogte, Pt(44f)) : hoogte; }

        // Van dezelfde schaal naar schermpixels, vanaf de linkerbovenkant van het vlak.
        public static Rect NaarScherm(Rect r)
        {
            float px = Px;
            Vector2 o = Oorsprong;
            return new Rect(o.x + r.x * px, o.y + r.y * px, r.width * px, r.height * px);
        }

        private static bool Zelfde(Rect a, Rect b)
        {
            // Rects are rebuilt on each OnGUI pass, so a scroll view is recognised again by
            // position and size within half a unit.
            return Mathf.Abs(a.x - b.x) < 0.5f
                && Mathf.Abs(a.y - b.y) < 0.5f
                && Mathf.Abs(a.width - b.width) < 0.5f
                && Mathf.Abs(a.height - b.height) < 0.5f;
        }

        private static readonly int SleepHash = "AanraakSleep".GetHashCode();

        private static int _vaartFrame = -1;

        public static Vector2 BeginScrollView(Rect vak, Vector2 scroll, Rect inhoud, bool altijdH = false, bool altijdV = false)
        {
            // Fetched on every event, touch or not, so the control IDs that follow keep the same
            // order across passes. Callers close the view with GUI.EndScrollView.
            int id = GUIUtility.GetControlID(SleepHash, FocusType.Passive);
            if (Aan) scroll = Veeg(id, vak, scroll, inhoud);
            return GUI.BeginScrollView(vak, scroll, inhoud, altijdH, altijdV);
        }

        private static Rect _neerVak, _vaartVak;
        private static Vector2 _neer, _vaart;
        private static bool _sleept = false;
        private static bool _neerGezien = false;

        private static Vector2 Veeg(int id, Rect vak, Vector2 scroll, Rect inhoud)
        {
            Event e = Event.current;
            // The furthest scroll offset on each axis; zero when the content fits.
            Vector2 max = new Vector2(Mathf.Max(0f, inhoud.width - vak.width), Mathf.Max(0f, inhoud.height - vak.height));

            switch (e.type)
            {
                case EventType.MouseDown:
                    if (e.button == 0 && vak.Contains(e.mousePosition))
                    {
                        _neerVak = vak;
                        _neer = e.mousePosition;
                        _sleept = false;
                        _neerGezien = true;
                        _vaart = Vector2.zero;
                    }
                    break;

                case EventType.MouseDrag:
                    if (_neerGezien && Zelfde(vak, _neerVak))
                    {
                        // Movement up to the larger of 8 units and 8 points stays a tap for the
                        // controls inside; beyond that, the view takes hot control and clears
                        // keyboard focus.
                        if (!_sleept && (e.mousePosition - _neer).magnitude > Mathf.Max(8f, Pt(8f)))
                        {
                            _sleept = true;
                            GUIUtility.hotControl = id;
                            GUIUtility.keyboardControl = 0;
                        }
                        if (_sleept)
                        {
                            Vector2 d = e.delta;
                            if (max.x <= 0f) d.x = 0f;
                            if (max.y <= 0f) d.y = 0f;
                            scroll -= d;
                            // Velocity per second, smoothed toward the latest drag step; the 5 ms
                            // floor keeps a very short frame from producing a huge spike.
                            float sec = Mathf.Max(Time.unscaledDeltaTime, 0.005f);
                            _vaart = Vector2.Lerp(_vaart, -d / sec, 0.4f);
                            e.Use();
                        }
                    }
                    break;

                case EventType.MouseUp:
                    if (_neerGezien && Zelfde(vak, _neerVak))
                    {
                        _neerGezien = false;
                        if (_sleept)
                        {
                            _sleept = false;
                            if (GUIUtility.hotControl == id) GUIUtility.hotControl = 0;
                            _vaartVak = vak;
                            e.Use();
                        }
                        else _vaart = Vector2.zero;
                    }
                    break;

                case EventType.Repaint:
                    // Momentum runs only after release, only for the view last flung, and at most
                    // once per frame even when several repaints arrive.
                    if (!_sleept && _vaart.sqrMagnitude > 1f
                        && Zelfde(vak, _vaartVak)
                        && _vaartFrame != Time.frameCount)
                    {
                        _vaartFrame = Time.frameCount;
                        float sec = Time.unscaledDeltaTime;
                        scroll += _vaart * sec;
                        // The velocity falls to about 2% after one second, and an axis stops once
                        // it reaches either end.
                        _vaart *= Mathf.Exp(-4f * sec);
                        if (scroll.y <= 0f || scroll.y >= max.y) _vaart.y = 0f;
                        if (scroll.x <= 0f || scroll.x >= max.x) _vaart.x = 0f;
                    }
                    break;
            }
            // Clamping keeps both drags and momentum between 0 and max on each axis.
            return new Vector2(Mathf.Clamp(scroll.x, 0f, max.x), Mathf.Clamp(scroll.y, 0f, max.y));
        }

        private static void LeesArgumenten()
        {
            if (_gelezen) return;
            _gelezen = true;
            string[] a = Environment.GetCommandLineArgs();
            _testAan = Array.IndexOf(a, "-touch") >= 0;
            int i = Array.IndexOf(a, "-dpi");
            // A -dpi value that fails to parse leaves zero, which Dpi ignores.
            if (i >= 0 && i + 1 < a.Length) float.TryParse(a[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out _testDpi);
            i = Array.IndexOf(a, "-veilig");
            if (i >= 0 && i + 1 < a.Length)
            {
                // Expects "-veilig l,b,r,t"; unless all four parse as integers, the override stays
                // unset. RectOffset takes left, right, top, bottom, hence the reordering.
                string[] d = a[i + 1].Split(',');
                int l, b, r, t;
                if (d.Length == 4
                    && int.TryParse(d[0], out l)
                    && int.TryParse(d[1], out b)
                    && int.TryParse(d[2], out r)
                    && int.TryParse(d[3], out t)) _testVeilig = new RectOffset(l, r, t, b);
            }
        }
    }
}
