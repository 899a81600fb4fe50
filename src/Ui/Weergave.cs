/*
 * Keeps the desktop game window usable. EersteKeer switches once per install to borderless
 * fullscreen at desktop size. Resoluties and Huidige build the offered sizes and find the one
 * nearest the current size. Bewaak enlarges a window that is smaller than Minimum allows. Heeft
 * makes EersteKeer and Bewaak do nothing in the editor and on mobile. Bewaak keeps its request
 * state in static fields across calls and waits for each resize to land before judging the window
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Ui {
    // ------------------------------------------------------------------------
    //  Résolution et plein écran.
    // ------------------------------------------------------------------------
    public static class Weergave {
        public const int MinBreedte = 1280;

        public const int MinHoogte = 720;

        // On passe en plein écran à la taille du bureau au premier départ,
        // et l'on mémorise que c'est fait.
        const string Ingesteld = "weergave_v1";

        /// <summary>
        /// Bewaak state: the last size accepted, the size requested (zero when none is pending),
        /// the size the window had when that request was made, and the unscaled time it was made.
        /// </summary>
        static Vector2Int _gecontroleerd, _gevraagd, _gevraagdVan;
        static float _gevraagdOp;

        // Écrans tactiles, éditeur : rien à reprendre.
        public static bool Heeft => !Application.isMobilePlatform && !Application.isEditor;

        // Une fois, au premier départ : plein écran à la taille du bureau.
        public static void EersteKeer() {
            if (!Heeft || PlayerPrefs.GetInt(Ingesteld) == 1)
                return;
            // The flag is saved before the resize is requested, so a resize that fails is not
            // retried on a later launch.
            PlayerPrefs.SetInt(Ingesteld, 1);
            PlayerPrefs.Save();
            var d = Display.main;
            Screen.SetResolution(d.systemWidth, d.systemHeight, FullScreenMode.FullScreenWindow);
        }

        // Gangbaar : vensterformaten die naast die van het scherm worden aangeboden.
        static readonly Vector2Int[] Gangbaar = [
            new(1280, 720), new(1366, 768), new(1600, 900), new(1920, 1080),
            new(2560, 1440), new(3200, 1800),
        ];

        public static List<Vector2Int> Resoluties(bool venster = false) {
            IEnumerable<Vector2Int> ruim = Screen.resolutions.Select(r => new Vector2Int(r.width, r.height));
            if (venster) {
                Display d = Display.main;
                // In windowed mode every size must be narrower than the desktop and leave 80
                // pixels of height spare. On a 1920×1080 desktop, 1600×900 stays but 1920×1080 is
                // dropped.
                ruim = ruim.Concat(Gangbaar).Where(r => r.x < d.systemWidth && r.y <= d.systemHeight - 80);
            }
            var lijst = ruim.Distinct().Where(r => r.x >= 1024).OrderBy(r => r.x).ThenBy(r => r.y).ToList();

            var passend = lijst.Where(r => r.x >= MinBreedte && r.y >= MinHoogte).ToList();
            if (passend.Count > 0)
                return passend;
            // Falls back to the undersized entries, then to a single Minimum entry for the main
            // display, so the result is never empty.
            return lijst.Count > 0 ? lijst : new() { Minimum(Display.main.systemWidth, Display.main.systemHeight) };
        }

        // De aangeboden resolutie die het dichtst bij de huidige ligt.
        public static Vector2Int Huidige() {
            bool venster = Screen.fullScreenMode == FullScreenMode.Windowed;
            var doel = venster
                ? new Vector2Int(Screen.width, Screen.height)
                : new Vector2Int(Screen.currentResolution.width, Screen.currentResolution.height);
            var lijst = Resoluties(venster);
            return lijst.Count == 0 ? doel
                : lijst.OrderBy(r => Mathf.Abs(r.x - doel.x) + Mathf.Abs(r.y - doel.y)).First();
        }

        public static void Zet(Vector2Int grootte, FullScreenMode modus)
            => Screen.SetResolution(grootte.x, grootte.y, modus);

        public static Vector2Int Minimum(int schermBreedte, int schermHoogte) {
            // Each axis is clamped between 1 and the minimum: a 1024×600 display gets 1024×600,
            // and a 2560×1440 display gets 1280×720.
            int b = Mathf.Min(MinBreedte, Mathf.Max(1, schermBreedte));
            int h = Mathf.Min(MinHoogte, Mathf.Max(1, schermHoogte));
            return new Vector2Int(b, h);
        }

        public static Vector2Int Groei(int breedte, int hoogte, int schermBreedte, int schermHoogte) {
            var plafond = Minimum(schermBreedte, schermHoogte);
            // Only raises, never shrinks: a 900×500 window on a 1920×1080 display becomes
            // 1280×720.
            return new Vector2Int(Mathf.Max(breedte, plafond.x), Mathf.Max(hoogte, plafond.y));
        }

        // Agrandit une fenêtre trop petite jusqu'au minimum.
        public static void Bewaak() {
            if (!Heeft || Screen.fullScreenMode != FullScreenMode.Windowed)
                return;

            var nu = new Vector2Int(Screen.width, Screen.height);

            // Pas de nouvelle demande pendant 0,5 s après la précédente.
            if (nu == _gecontroleerd)
                return;
            if (_gevraagd != Vector2Int.zero && Time.unscaledTime < _gevraagdOp + 0.5f)
                return;

            var scherm = Display.main;
            var doel = Groei(nu.x, nu.y, scherm.systemWidth, scherm.systemHeight);
            // If the window still has the size it had when the last request was made, the resize
            // did not take. That size is accepted instead of being requested again on every call.
            if (doel == nu || nu == _gevraagdVan) {
                _gecontroleerd = nu;
                _gevraagd = Vector2Int.zero;
                return;
            }

            _gevraagdVan = nu;
            _gevraagd = doel;
            _gevraagdOp = Time.unscaledTime;
            Screen.SetResolution(doel.x, doel.y, FullScreenMode.Windowed);
        }
    }
}
