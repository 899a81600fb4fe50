/*
 * Drives a Unity immediate-mode GUI screen with two tabs, the newspaper and the chronicle, plus a
 * one-off night report overlay. Teken is called on every GUI pass with the screen width. A report
 * that is present takes priority, and only the report is drawn. Data arrives through Api.Get
 * coroutines started by the injected delegate. Their callbacks replace the response fields, the
 * next draw pass reads them, and a failure's text is shown above the content. Switching tab, scope
 * or season starts a reload, and the scroll height measured in one pass sizes the scroll view in
 * the next.
 */
using System;
using System.Collections;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    // DE KRANT en DE KRONIEK.
    //
    // DE KRANT toont de koppen van de ochtend en wat er daarna nog bij kwam,
    // voor de stad of het land. DE KRONIEK is het archief: de gebeurtenissen
    // per seizoen. Daarnaast toont dit scherm eenmalig het nachtrapport.
    public sealed class Krantscherm
    {
        /// <summary>
        /// Tab indices in the same order as the two labels passed to Stijl.Tabs in Teken, so the
        /// returned index can be stored in Tab directly.
        /// </summary>
        public const int Krant = 0, Kroniek = 1;

        private readonly Api _api;
        /// <summary>
        /// Every request runs through this delegate, which turns an IEnumerator from Api.Get into a
        /// running coroutine.
        /// </summary>
        private readonly Func<IEnumerator, Coroutine> _start;

        public bool Open { get; private set; }
        public int Tab { get; private set; }        // Krant | Kroniek
        /// <summary>
        /// Sent as the bereik query value; the chips in TekenKrant only ever set "stad" or "land".
        /// </summary>
        private string _bereik = "stad";            // stad | land
        /// <summary>
        /// Stays set across tab switches and reopening, so the chronicle keeps showing the season
        /// last picked.
        /// </summary>
        private int _seizoen = -1;                  // -1 = dit seizoen

        /// <summary>
        /// Laad never clears these, so the previous response stays on screen until the new one
        /// replaces it.
        /// </summary>
        private KrantAntwoord _krant;
        private KroniekAntwoord _kroniek;
        private Nachtrapport _rapport;
        private Vector2 _scroll;
        private string _melding = "";

        // De inhoudshoogte van de vorige ronde.
        private float _inhoudHoogte = 600f;

        /// <summary>
        /// A fetched report with aanwezig false counts as closed; setting _rapport to null is how
        /// every close path hides it.
        /// </summary>
        public bool RapportOpen => _rapport != null && _rapport.aanwezig;

        public Krantscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        // ---------------- openen / sluiten -------------------------------

        // Nogmaals dezelfde tab openen sluit het scherm.
        public void Wissel(int tab)
        {
            if (Open && Tab == tab) { Open = false; return; }
            // Opening always resets the scroll and fetches again, even for a tab that was closed a
            // moment ago.
            Open = true;
            Tab = tab;
            _scroll = Vector2.zero;
            Laad();
        }

        public void Sluit() { Open = false; }

        private void Laad()
        {
            // Clears an old error before the new request, so the message only reflects the latest
            // failure reported through Fout.
            _melding = "";
            if (Tab == Krant)
            {
                _start(_api.Get<KrantAntwoord>("/api/krant?bereik=" + _bereik,
                    a => _krant = a, Fout));
            }
            else
            {
                // With _seizoen 3 the path becomes "/api/kroniek?seizoen=3"; with -1 no query is
                // added.
                var q = _seizoen >= 0 ? "?seizoen=" + _seizoen : "";
                _start(_api.Get<KroniekAntwoord>("/api/kroniek" + q,
                    a => _kroniek = a, Fout));
            }
        }

        private void Fout(long code, string tekst)
        {
            // The status code is ignored; only the text is kept and drawn in Teken.
            _melding = tekst;
        }

        // Haalt het nachtrapport op; bij een fout blijft er geen rapport.
        public void LaadNachtrapport()
        {
            // A failure drops any earlier report, so RapportOpen becomes false.
            _start(_api.Get<Nachtrapport>("/api/krant/nachtrapport",
                a => { _rapport = a; }, (c, t) => { _rapport = null; }));
        }

        // ---------------- tekenen ---------------------------------------

        public void Teken(float breedte)
        {
            // The overlay is drawn whether or not the screen is open, and the normal window is
            // skipped while it shows.
            if (RapportOpen) { TekenRapport(breedte); return; }
            if (!Open) return;
            Stijl.Laad();

            var titel = Tab == Krant ? Taal.T("krant") : Taal.T("kroniek");
            var venster = Stijl.Venster(breedte, 860, titel, out var dicht);
            if (dicht) { Open = false; return; }

            var y = venster.y + 52;
            int gekozen = Stijl.Tabs(venster.x + 20, ref y, venster.xMax - 20,
                new[] { Taal.T("krant_tab_krant"), Taal.T("krant_tab_kroniek") }, Tab, 28f);
            // A tab click here reloads like Wissel, but clicking the current tab does nothing
            // instead of closing.
            if (gekozen != Tab)
            {
                Tab = gekozen;
                _scroll = Vector2.zero;
                Laad();
            }

            if (!string.IsNullOrEmpty(_melding))
            {
                float mh = Stijl.Hoogte(_melding, Stijl.Tekst, venster.width - 40);
                GUI.Label(new Rect(venster.x + 20, y, venster.width - 40, mh),
                    "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                y += mh + 4;
            }

            var buiten = new Rect(venster.x + 10, y, venster.width - 20, venster.yMax - y - 10);
            // The content is at least the viewport height minus 4. Its height comes from the
            // previous pass because the bottom is only known after drawing. Content that ended at
            // 990 last pass gives a 1000 px view now.
            var inhoud = new Rect(0, 0, buiten.width - 18, Mathf.Max(_inhoudHoogte, buiten.height - 4));
            _scroll = Aanraak.BeginScrollView(buiten, _scroll, inhoud, false, false);
            // The content is 18 px narrower than the viewport, and every row below is laid out
            // against this width.
            float b = inhoud.width;

            float onder = Tab == Krant ? TekenKrant(0, b) : TekenKroniek(0, b);
            GUI.EndScrollView();
            // Adds 10 px below the last item; it only takes effect on the next pass.
            _inhoudHoogte = onder + 10;
        }

        // ---------------- de krant --------------------------------------

        // Eén alinea, geklemd aan zijn wrap-hoogte.
        private static float Alinea(float ry, float x, float w, string tekst, GUIStyle stijl)
        {
            // Null or empty text draws nothing and takes no height, so callers' added spacing
            // still applies.
            if (string.IsNullOrEmpty(tekst)) return ry;
            float h = Stijl.Hoogte(tekst, stijl, w);
            GUI.Label(new Rect(x, ry, w, h), tekst, stijl);
            return ry + h;
        }

        private float TekenKrant(float ry, float b)
        {
            // Before the first response, or after a failed one, only the loading line shows, with
            // any error message above it.
            if (_krant == null) { Stijl.LeegRegel(ref ry, b, Taal.T("krant_laden")); return ry; }
            ry += 4;

            var titel = "<color=#c9a24f>" + _krant.titel.ToUpperInvariant() + "</color>";
            ry = Alinea(ry, 12, b - 24, titel, Stijl.Titel) + 2;
            Stijl.Vlak(new Rect(12, ry, b - 24, 2), Stijl.Rand);
            Stijl.Vlak(new Rect(12, ry + 4, b - 24, 1), Stijl.Rand);
            ry += 10;
            ry = Alinea(ry, 12, b - 24,
                "<color=#9c9488>" + _krant.datum + "  ·  <i>" + _krant.motto + "</i></color>", Stijl.Klein) + 8;

            // Stad / land.
            float x = 12;
            foreach (var (b2, sleutel) in new[] { ("stad", "krant_stad"), ("land", "krant_land") })
            {
                string naam = Taal.T(sleutel);
                float w = Stijl.ChipBreedte(naam) + 14;
                // The second check stops a reload when the already active scope chip is clicked
                // again.
                if (Stijl.ChipKnop(new Rect(x, ry, w, 26), naam, _bereik == b2) && _bereik != b2)
                {
                    _bereik = b2;
                    Laad();
                }
                x += w + 6;
            }
            // Covers the 26 px chip row plus an 8 px gap.
            ry += 34;

            // ---- De voorpagina: wat de krant vanochtend bracht. ----
            Stijl.SectieKop(ref ry, b, Taal.T("krant_ochtend"));
            if (_krant.koppen == null || _krant.koppen.Length == 0)
            {
                Stijl.LeegRegel(ref ry, b, _krant.leeg);
            }
            else
            {
                // Only the first morning headline gets the front-page style; later ones and every
                // "laatste" item are drawn plainly.
                for (int i = 0; i < _krant.koppen.Length; i++)
                    ry = TekenKop(ry, b, _krant.koppen[i], i == 0);
            }

            // ---- Wat er nog staat. ----
            Stijl.SectieKop(ref ry, b, Taal.T("krant_laatste"));
            if (_krant.laatste == null || _krant.laatste.Length == 0)
            {
                Stijl.LeegRegel(ref ry, b, _krant.leeg_laatste);
            }
            else
            {
                foreach (var k in _krant.laatste) ry = TekenKop(ry, b, k, false);
            }
            return ry;
        }

        // Eén kop: rubriek en plek boven, de kop zelf — op de voorpagina groter —
        // en de tekst eronder.
        private static float TekenKop(float ry, float b, Kop k, bool voorpagina)
        {
            float w = b - 24;
            string meta = "<size=11><color=#c9a24f>" + (k.rubriek ?? "").ToUpperInvariant() +
                "</color><color=#9c9488>  ·  " + k.plek + "</color></size>";
            string kop = voorpagina ? "<size=22>" + k.kop + "</size>" : k.kop;

            float kopH = Stijl.Hoogte(kop, Stijl.Kop, w);
            float tekstH = string.IsNullOrEmpty(k.tekst) ? 0 : Stijl.Hoogte(k.tekst, Stijl.Klein, w);
            // The height is 20 px for the meta line, then the headline, the text and 10 px of
            // padding. With kopH 30 and no text it is 60, and the next item starts 64 px lower.
            float hoogte = 20 + kopH + tekstH + 10;

            // The same gold tint, stronger on the front page (alpha 0.09 against 0.04).
            Stijl.Vlak(new Rect(0, ry, b, hoogte), new Color(0.79f, 0.64f, 0.31f, voorpagina ? 0.09f : 0.04f));
            GUI.Label(new Rect(12, ry + 4, w, 16), meta, Stijl.Klein);
            GUI.Label(new Rect(12, ry + 20, w, kopH), kop, Stijl.Kop);
            if (tekstH > 0)
                GUI.Label(new Rect(12, ry + 20 + kopH, w, tekstH), "<i>" + k.tekst + "</i>", Stijl.Klein);
            return ry + hoogte + 4;
        }

        // ---------------- de kroniek ------------------------------------

        private float TekenKroniek(float ry, float b)
        {
            if (_kroniek == null) { Stijl.LeegRegel(ref ry, b, Taal.T("krant_laden")); return ry; }
            ry += 4;

            ry = Alinea(ry, 12, b - 24, "<color=#c9a24f>" + Taal.T("kroniek_titel").ToUpperInvariant() + "</color>", Stijl.Titel) + 2;
            ry = Alinea(ry, 12, b - 24, "<color=#9c9488><i>" + _kroniek.motto + "</i></color>", Stijl.Klein) + 8;

            // Eén tabje per seizoen.
            var namen = new string[_kroniek.seizoenen?.Length ?? 0];
            // Falls back to the first tab when no season number matches the season this response
            // covers.
            int gekozen = 0;
            for (int i = 0; i < namen.Length; i++)
            {
                var s = _kroniek.seizoenen[i];
                namen[i] = s.naam + " (" + s.aantal + ")";
                // _kroniek.seizoen is the season the server answered for, so the highlighted tab
                // follows the data and not _seizoen.
                if (s.nr == _kroniek.seizoen) gekozen = i;
            }
            if (namen.Length > 0)
            {
                int nieuw = Stijl.Tabs(12, ref ry, b - 12, namen, gekozen, 26f);
                if (nieuw != gekozen)
                {
                    // Stores the season number rather than the tab index. The new response's
                    // seizoen then selects the matching tab.
                    _seizoen = _kroniek.seizoenen[nieuw].nr;
                    Laad();
                }
            }

            Stijl.SectieKop(ref ry, b, _kroniek.naam);
            if (_kroniek.feiten == null || _kroniek.feiten.Length == 0)
            {
                Stijl.LeegRegel(ref ry, b, _kroniek.leeg);
                return ry;
            }

            // A running row counter passed to RijVlak, starting at 0 for the first fact.
            int i0 = 0;
            foreach (var f in _kroniek.feiten)
            {
                float w = b - 24;
                string meta = "<size=11><color=#c9a24f>" + (f.soort_naam ?? "").ToUpperInvariant() +
                    "</color><color=#9c9488>  ·  " + f.datum + "  ·  " + f.plek + "</color></size>";
                float tekstH = Stijl.Hoogte(f.tekst, Stijl.Tekst, w);
                // The height is 22 px for the meta line, then the wrapped text and 8 px of
                // padding; rows are then separated by 2 px.
                float hoogte = 22 + tekstH + 8;

                Stijl.RijVlak(new Rect(0, ry, b, hoogte), i0++);
                GUI.Label(new Rect(12, ry + 4, w, 16), meta, Stijl.Klein);
                GUI.Label(new Rect(12, ry + 22, w, tekstH), f.tekst, Stijl.Tekst);
                ry += hoogte + 2;
            }
            return ry;
        }

        // ---------------- het nachtrapport ------------------------------

        // Een verduisterd venster met de regels van de nacht; sluiten of
        // doorgaan naar de krant, Escape sluit het ook.
        private void TekenRapport(float breedte)
        {
            Stijl.Laad();
            // A null list is treated as empty, so the empty-report text is shown instead.
            var regels = _rapport.regels ?? Array.Empty<string>();

            // The panel is at most 560 px wide and keeps 16 px free on each side of narrower
            // screens; the text column is 24 px in from each edge.
            float b = Mathf.Min(560, breedte - 32);
            float tb = b - 48;
            float thoogte = 0;
            foreach (string r in regels)
                thoogte += Stijl.Hoogte("• " + r, Stijl.Tekst, tb) + 4;
            string krantKop = string.IsNullOrEmpty(_rapport.kop) ? "" : Taal.T("nacht_in_krant", _rapport.kop);
            if (krantKop.Length > 0) thoogte += Stijl.Hoogte(krantKop, Stijl.Klein, tb) + 10;
            if (regels.Length == 0) thoogte += Stijl.Hoogte(_rapport.leeg ?? "", Stijl.Klein, tb) + 6;
            // The height is 120 px of header and buttons, plus the measured text and 50 px, capped
            // at Basishoogte minus 80. With 200 px of text it is 370.
            float h = Mathf.Min(Stijl.Basishoogte - 80, 120 + thoogte + 50);

            Stijl.Verduister(breedte);
            var venster = new Rect(Mathf.Round(breedte / 2 - b / 2),
                Mathf.Round((Stijl.Basishoogte - h) / 2), b, h);
            Stijl.PaneelVlak(venster, Stijl.PaneelVol);

            GUI.Label(new Rect(venster.x + 24, venster.y + 16, tb, 32), _rapport.titel, Stijl.Titel);
            GUI.Label(new Rect(venster.x + 24, venster.y + 48, tb, 20),
                "<i>" + _rapport.onder + "</i>", Stijl.Klein);
            Stijl.Vlak(new Rect(venster.x + 24, venster.y + 72, tb, 1), Stijl.Rand);

            float ry = venster.y + 82;
            foreach (string r in regels)
            {
                float rh = Stijl.Hoogte("• " + r, Stijl.Tekst, tb);
                // Once the height cap leaves no room above the 56 px button strip, the remaining
                // lines are dropped.
                if (ry + rh > venster.yMax - 56) break;
                GUI.Label(new Rect(venster.x + 24, ry, tb, rh), "• " + r, Stijl.Tekst);
                ry += rh + 4;
            }
            if (regels.Length == 0)
                ry = Alinea(ry, venster.x + 24, tb, "<i>" + _rapport.leeg + "</i>", Stijl.Klein) + 6;
            // The newspaper headline is shown only while at least 70 px remain above the bottom
            // edge.
            if (krantKop.Length > 0 && ry < venster.yMax - 70)
                Alinea(ry + 6, venster.x + 24, tb, "<color=#c9a24f>" + krantKop + "</color>", Stijl.Klein);

            string naarKrant = Taal.T("nacht_lees");
            float kw = Stijl.KnopBreedte(naarKrant) + 8;
            float sw = Stijl.KnopBreedte(Taal.T("sluiten")) + 8;
            // Because of the else-if, only one of the two buttons is handled per pass.
            if (GUI.Button(new Rect(venster.xMax - 24 - sw, venster.yMax - 46, sw, 32),
                    Taal.T("sluiten"), Stijl.Knop))
            {
                _rapport = null;
            }
            else if (GUI.Button(new Rect(venster.xMax - 24 - sw - 8 - kw, venster.yMax - 46, kw, 32),
                    naarKrant, Stijl.Knop))
            {
                _rapport = null;
                // Closing first makes Wissel open and reload the Krant tab, instead of toggling it
                // shut when it was already open.
                Open = false;
                Wissel(Krant);
            }

            var e = Event.current;
            // The null check skips this when a button closed the report in the same pass. Use
            // consumes the key so other GUI code does not also react to it.
            if (_rapport != null && e.type == EventType.KeyDown && e.keyCode == KeyCode.Escape)
            {
                _rapport = null;
                e.Use();
            }
        }

        // ---------------- antwoorden vanuit de server -------------------

        [Serializable] public class Kop { public string kop; public string tekst; public string soort; public string rubriek; public string plek; }
        /// <summary>
        /// The server response for the newspaper tab; TekenKrant reads titel, datum, motto, koppen,
        /// laatste, leeg and leeg_laatste.
        /// </summary>
        [Serializable] public class KrantAntwoord
        {
            public string titel, datum, bereik, plek, motto;
            public Kop[] koppen, laatste;
            public string leeg, leeg_laatste;
            public bool verrijkt;
        }
        /// <summary>
        /// TekenKroniek reads nr, naam and aantal; the label becomes "naam (aantal)".
        /// </summary>
        [Serializable] public class Seizoen { public int nr; public string naam; public int aantal; public bool nu; }
        /// <summary>
        /// Only soort_naam, datum, plek and tekst are drawn for each fact.
        /// </summary>
        [Serializable] public class Feit { public int id, seizoen; public double t; public string soort, soort_naam, tekst, plek, datum; }
        [Serializable] public class KroniekAntwoord
        {
            public int seizoen; public string naam, leeg, motto;
            public Seizoen[] seizoenen;
            public Feit[] feiten;
        }
        [Serializable] public class Nachtrapport
        {
            /// <summary>
            /// Must be true for RapportOpen, otherwise the fetched report is never shown.
            /// </summary>
            public bool aanwezig;
            public string titel, onder, leeg, kop;
            public int uren;
            public string[] regels;
        }
    }
}
