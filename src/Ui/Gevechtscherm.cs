/*
 * Draws a modal fight screen with Unity's immediate-mode GUI: while Open, Teken runs every GUI
 * pass and shows either one fight report being replayed or the sections of targets, revenge, feuds
 * and past reports. Each section stacks below the last through the running ry value. Data comes
 * from a GET on /api/gevecht into _data. It is fetched on opening, every Verversen seconds while
 * idle with no replay showing, and after a replay is closed. Every button goes through Actie,
 * which allows one POST at a time through _bezig, replaces _data with the answer and starts a
 * replay when the answer carries a report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het gevechtscherm: doelwitten, panden, basissen, families en ladingen om aan te vallen, wraak, vetes en
    /// de verslagen van eerdere gevechten. Een verslag wordt regel voor regel afgespeeld.
    /// </summary>
    public sealed class Gevechtscherm
    {
        /// <summary>
        /// A person target as received in doelwitten. When kan is false both attack buttons are
        /// disabled and reden, if any, is added under the row; hier highlights the name.
        /// </summary>
        [Serializable]
        public class Doelwit
        {
            public int id;
            public string naam, titel, band, band_tekst, clan;
            public bool wraak, vete;
            public string quote;
            public bool hier, kan;
            public string reden;
            public bool gezocht;
            public string gezocht_tekst;
        }
        /// <summary>
        /// A family target. Its id is a string and is URL-escaped before going into the request
        /// path; verzwakt above zero adds a weakened note to the row.
        /// </summary>
        [Serializable]
        public class FamilieDoel
        {
            public string id;
            public string naam, soort;
            public int sterkte;
            public int verzwakt;
            public string wijk;
            public bool thuis;
            public int kosten;
            public bool kan;
            public string reden;
        }
        /// <summary>
        /// A building target; staat is passed as the third argument of the gv_pand_regel text.
        /// </summary>
        [Serializable]
        public class PandDoel
        {
            public int id;
            public string naam, wijk;
            public bool hier;
            public string eigenaar, clan;
            public int staat;
            public string band_tekst;
            public bool kan;
            public string reden;
        }
        /// <summary>
        /// A cargo target; uur is shown with one decimal through Opmaak.Getal1.
        /// </summary>
        [Serializable]
        public class LadingDoel
        {
            public int id;
            public string product, maat;
            public float uur;
            public string clan;
            public bool kan;
            public string reden;
        }
        /// <summary>
        /// A base target; kosten is formatted as money in the row text.
        /// </summary>
        [Serializable]
        public class BasisDoel
        {
            public int id;
            public string naam, clan, wijk;
            public bool hier;
            public string band_tekst;
            public string buiten;
            public int kosten;
            public bool kan;
            public string reden;
        }
        [Serializable]
        public class Wraak { public int gevecht; public string wie, soort_naam; public int sterren; public float uur; }
        [Serializable]
        public class VeteRij { public int id; public string tegen; public bool door_ons; public float dagen; public bool kan_beeindigen; }
        /// <summary>
        /// One fight report, used both for the history list and for a fresh result. aanwezig
        /// decides whether an action answer starts a replay, tijd is read as Unix seconds and
        /// truncated to whole seconds, and the sign of buit picks a green plus or a red minus.
        /// </summary>
        [Serializable]
        public class Verslag
        {
            public bool aanwezig;
            public int id;
            public double tijd;
            public string soort, soort_naam, rol, wie;
            public bool openlijk;
            public int sterren;
            public string uitslag;
            public string[] regels;
            public string cijfers, gevolgen;
            public long buit;
        }
        /// <summary>
        /// The player's own standing. mensen above zero unlocks the afrekening buttons and header
        /// image, and kan_vete shows the feud section with its tag field even when no feuds exist.
        /// </summary>
        [Serializable]
        public class Stand
        {
            public float schild_uur;
            public bool nieuw;
            public float nieuw_uur;
            public int score;
            public string quote;
            public int mensen;
            public string wapen;
            public bool vrij;
            public string clan;
            public bool kan_vete;
        }
        /// <summary>
        /// One answer shape for the GET and for every POST, so any action reply replaces the whole
        /// screen. verborgen counts targets that are not listed, and melding is shown above the
        /// content.
        /// </summary>
        [Serializable]
        public class GevechtAntwoord
        {
            public string plaats_naam;
            public long geld;
            public int kosten;
            public string uitleg;
            public Stand stand;
            public Doelwit[] doelwitten;
            public int verborgen;
            public PandDoel[] panden;
            public LadingDoel[] ladingen;
            public FamilieDoel[] families;
            public BasisDoel[] basissen;
            public Wraak[] wraak;
            public VeteRij[] vetes;
            public Verslag[] verslagen;
            public Verslag verslag;
            public string melding;
        }

        /// <summary>
        /// Seconds of real time after which Teken fetches fresh data.
        /// </summary>
        private const float Verversen = 20f;
        /// <summary>
        /// Seconds between two report lines appearing during a replay.
        /// </summary>
        public const float RegelTempo = 0.7f;

        private readonly Api _api;
        /// <summary>
        /// Starts the coroutines returned by the Api calls; the class derives from nothing, so it
        /// cannot start them itself.
        /// </summary>
        private readonly Func<IEnumerator, Coroutine> _start;
        /// <summary>
        /// Invoked after every successful action, so the owner can react to changed state.
        /// </summary>
        public System.Action Vernieuwen;
        private GevechtAntwoord _data;
        /// <summary>
        /// Non-null switches Teken into replay mode, hides the melding line and pauses the
        /// automatic refresh.
        /// </summary>
        private Verslag _verslag; // het gevecht dat nu wordt afgespeeld
        /// <summary>
        /// Real time at which the replay started; all line timing is measured from here, and
        /// skipping moves it back.
        /// </summary>
        private float _verslagStart;
        /// <summary>
        /// True while an action POST is outstanding; it disables every button and blocks new
        /// actions and automatic reloads.
        /// </summary>
        private bool _bezig;
        private Vector2 _scroll;
        public bool Open { get; private set; }

        private static GUIStyle _kop;

        public Gevechtscherm(Api api, Func<IEnumerator, Coroutine> start) { _api = api; _start = start; }

        /// <summary>
        /// Opening clears the message and any replay, then fetches data; closing keeps _data, so
        /// reopening shows the previous data until the new answer arrives.
        /// </summary>
        public void Wissel()
        {
            Open = !Open;
            if (Open) { _melding = ""; _verslag = null; Laad(); }
        }

        public void Sluit() { Open = false; }
        private string _melding = "";
        private string _veteTag = "";
        private bool _openlijk = true;
        /// <summary>
        /// Starts far enough in the past that the first age check in Teken already exceeds
        /// Verversen.
        /// </summary>
        private float _opgehaald = -100f;
        /// <summary>
        /// Content height measured at the end of the previous pass and used as the scroll view
        /// height in the next one, so it lags one frame behind.
        /// </summary>
        private float _inhoudHoogte = 600f;

        /// <summary>
        /// Clamps to 0 to 3 and pads with hollow stars to three in total: 2 gives two filled and
        /// one hollow, 5 gives three filled, -1 gives three hollow.
        /// </summary>
        public static string Sterren(int n)
        {
            n = Mathf.Clamp(n, 0, 3);
            return "<color=#c9a24f>" + new string('★', n) + "</color><color=#5a544c>" + new string('☆', 3 - n) + "</color>";
        }

        /// <summary>
        /// The first line shows at once, then one more every RegelTempo seconds. With 5 lines and
        /// 1.5 s elapsed: 1 + floor(1.5 / 0.7) = 3 lines. Negative time counts as zero, and a
        /// report with no lines gives 0.
        /// </summary>
        public static int ZichtbareRegels(int totaal, float verstreken)
            => Mathf.Clamp(1 + Mathf.FloorToInt(Mathf.Max(0f, verstreken) / RegelTempo), 0, totaal);

        /// <summary>
        /// Stamps the fetch time before the request goes out, so Teken does not start a second
        /// fetch while this one is pending. It neither checks nor sets _bezig.
        /// </summary>
        private void Laad()
        {
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get("/api/gevecht", (GevechtAntwoord a) => _data = a, Fout));
        }
        /// <summary>
        /// Shared failure callback for the GET and every POST; clearing _bezig makes the buttons
        /// usable again, and the error text becomes the melding.
        /// </summary>
        private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }
        /// <summary>
        /// Silently ignores a press while another action is pending. The melding is cleared first,
        /// so an old message does not stay up while the request runs.
        /// </summary>
        private void Actie(string pad, object body)
        {
            if (_bezig) return;
            _bezig = true; _melding = "";
            _start(_api.Post(pad, body, (GevechtAntwoord a) =>
            {
                _bezig = false;
                _data = a;
                // A null answer also clears the melding and leaves _data null, which makes Teken
                // show the loading text.
                _melding = a?.melding ?? "";
                // Only a report marked aanwezig starts a replay; otherwise the refreshed lists are
                // shown.
                if (a?.verslag != null && a.verslag.aanwezig) ToonVerslag(a.verslag);
                Vernieuwen?.Invoke();
            }, Fout));
        }
        /// <summary>
        /// Every attack sends its kind together with the current open-or-silent choice made with
        /// the chips in TekenStand.
        /// </summary>
        private void Aanvallen(string pad, string soort)
        {
            Actie(pad, new AanvalBody { soort = soort, openlijk = _openlijk });
        }

        /// <summary>
        /// Restarts line timing from now and scrolls back to the top, so a report picked from the
        /// bottom of the history list is visible.
        /// </summary>
        private void ToonVerslag(Verslag v)
        {
            _verslag = v;
            _verslagStart = Time.realtimeSinceStartup;
            _scroll = Vector2.zero;
        }

        /// <summary>
        /// Must be called from a GUI pass. It draws the frame and title, then either the replay or
        /// all sections in a fixed order, and stores the measured content height for the next pass.
        /// </summary>
        public void Teken(float breedte)
        {
            if (!Open) return;
            // No automatic refresh during a replay or while an action runs, so the data behind a
            // report or a pending reply is not replaced.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig && _verslag == null) Laad();
            Stijl.Verduister(breedte);

            // Window width is capped at 960 and keeps a 12-pixel margin on each side of narrow
            // screens.
            var w = Mathf.Min(960f, breedte - 24f);
            var vak = Stijl.VensterVak(breedte, w, Hulp.HoofdstukVan("gevecht"));
            Stijl.PaneelVlak(vak, Stijl.PaneelVol);
            var x = vak.x + 20f;
            var sluiten = Taal.T("gv_sluiten");
            var sluitBreedte = Stijl.KnopBreedte(sluiten);
            var titel = _data != null && !string.IsNullOrEmpty(_data.plaats_naam)
                ? Taal.T("gv_titel") + "  <color=#9c9488>·</color>  " + _data.plaats_naam
                : Taal.T("gv_titel");
            GUI.Label(new Rect(x, vak.y + 12f, vak.width - sluitBreedte - 50f, 32f), titel, Stijl.Titel);
            // Returns before any scroll view is begun, so no EndScrollView is owed for this pass.
            if (GUI.Button(new Rect(vak.xMax - sluitBreedte - 16f, vak.y + 14f, sluitBreedte, 30f), sluiten, Stijl.Knop))
                { Open = false; return; }

            var y = vak.y + 52f;
            // The message is hidden during a replay, because the report itself shows the outcome.
            if (!string.IsNullOrEmpty(_melding) && _verslag == null)
            {
                var h = Stijl.Tekst.CalcHeight(new GUIContent(_melding), vak.width - 40f);
                GUI.Label(new Rect(x, y, vak.width - 40f, h), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                y += h + 6f;
            }
            var gebied = new Rect(vak.x + 10f, y, vak.width - 20f, vak.yMax - y - 10f);
            // Returns before the scroll view begins while no data has arrived yet.
            if (_data == null) { GUI.Label(new Rect(gebied.x + 10f, gebied.y + 10f, gebied.width - 20f, 24f), Taal.T("gv_laden"), Stijl.Tekst); return; }

            // The content rectangle is at least as tall as the visible area, even when the
            // measured content is shorter.
            var hoogte = System.Math.Max(_inhoudHoogte, gebied.height - 4f);
            var beeld = new Rect(0f, 0f, gebied.width - 18f, hoogte);
            // Paired with the GUI.EndScrollView call below; every path between them must reach it.
            _scroll = Aanraak.BeginScrollView(gebied, _scroll, beeld);
            var rw = beeld.width;
            var ry = 0f;
            if (_verslag != null)
            {
              ry = BeeldBank.Kopbeeld(ry, rw, BeeldBank.Nacht(BeeldBank.GevechtNaam(_verslag.soort)));
                ry = TekenVerslag(ry, rw);
            }
            else
            {
                // The header image follows whether the player has people, the same condition that
                // unlocks afrekening buttons.
                var afrekening = _data.stand != null && _data.stand.mensen > 0;
                ry = BeeldBank.Kopbeeld(ry, rw, BeeldBank.Nacht(BeeldBank.GevechtNaam(afrekening ? "afrekening" : "straat")));
                ry = Alinea(ry, rw, _data.uitleg, Stijl.Klein);
                ry = TekenStand(ry, rw);
                ry = TekenWraak(ry, rw);
                ry = TekenDoelwitten(ry, rw);
                ry = TekenPanden(ry, rw);
                ry = TekenBasissen(ry, rw);
                ry = TekenFamilies(ry, rw);
                ry = TekenLadingen(ry, rw);
                ry = TekenVetes(ry, rw);
                ry = TekenVerslagen(ry, rw);
            }
            GUI.EndScrollView();
            // Ten pixels of padding are added below the last section.
            _inhoudHoogte = ry + 10f;
        }

        /// <summary>
        /// Empty or null text draws nothing and returns ry unchanged, so callers may pass an empty
        /// string for an optional paragraph.
        /// </summary>
        private static float Alinea(float ry, float w, string tekst, GUIStyle stijl)
        {
            if (string.IsNullOrEmpty(tekst)) return ry;
            var h = stijl.CalcHeight(new GUIContent(tekst), w - 20f);
            GUI.Label(new Rect(10f, ry, w - 20f, h), tekst, stijl);
            return ry + h + 4f;
        }

        private static void Kop(ref float ry, float w, string tekst) { Stijl.SectieKop(ref ry, w, tekst); }
        private static void Leeg(ref float ry, float w, string tekst) { Stijl.LeegRegel(ref ry, w, tekst); }
        /// <summary>
        /// Adds 12 per non-empty label plus 12 overall; empty labels reserve nothing. Labels 80 and
        /// 60 wide give 92 + 72 + 12 = 176.
        /// </summary>
        private static float Knopruimte(params string[] knoppen)
            => knoppen.Where(k => !string.IsNullOrEmpty(k)).Sum(k => Stijl.KnopKlein.CalcSize(new GUIContent(k)).x + 12f) + 12f;
        /// <summary>
        /// Places buttons from right to left: each call moves rechts left by its width, then by a
        /// 6-pixel gap, so the first call ends up rightmost. It resets GUI.enabled to true after
        /// drawing.
        /// </summary>
        private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            var breedte = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            rechts -= breedte;
            GUI.enabled = aan && !_bezig;
            var gedrukt = GUI.Button(new Rect(rechts, y, breedte, 28f), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            rechts -= 6f;
            return gedrukt;
        }

        /// <summary>
        /// Built once on first use as a wrapping copy of Stijl.Kop and then shared by every row.
        /// </summary>
        private static GUIStyle KopVrij => _kop ?? (_kop = new GUIStyle(Stijl.Kop) { wordWrap = true });

        /// <summary>
        /// Draws a shaded row with a heading and a detail line, leaving ruimte free for buttons on
        /// the right, and returns the row height. A 22 heading with an 18 detail gives max(44, 22 +
        /// 2 + 18 + 4) = 46. licht picks the stronger shade for alternating rows.
        /// </summary>
        private static float Rij(float ry, float w, string kop, string regel, float ruimte, bool licht)
        {
            var be = w - ruimte - 24f;
            var hk = Mathf.Max(22f, KopVrij.CalcHeight(new GUIContent(kop), be));
            var hr = Stijl.Klein.CalcHeight(new GUIContent(regel), be);
            var hoogte = Mathf.Max(44f, hk + 2f + hr + 4f);
            Stijl.Vlak(new Rect(0f, ry, w, hoogte), new Color(1f, 1f, 1f, licht ? 0.07f : 0.035f));
            GUI.Label(new Rect(12f, ry + 2f, be, hk), kop, KopVrij);
            GUI.Label(new Rect(12f, ry + hk + 2f, be, hoogte - hk - 2f), regel, Stijl.Klein);
            return hoogte;
        }

        /// <summary>
        /// Shows the heading and result, then the lines visible so far. Once every line is shown it
        /// adds loot, consequences and figures, and it ends with a button that skips or closes the
        /// replay.
        /// </summary>
        private float TekenVerslag(float ry, float w)
        {
            var v = _verslag;
            var koptekst = v.soort_naam + "  <color=#9c9488>·</color>  " + v.wie;
            var hkop = KopVrij.CalcHeight(new GUIContent(koptekst), w - 24f);
            GUI.Label(new Rect(12f, ry, w - 24f, hkop), "<color=#9c9488>" + koptekst + "</color>", KopVrij);
            ry += hkop + 6f;
            var uitslag = "<color=#c9a24f>" + v.uitslag + "</color>   <size=26>" + Sterren(v.sterren) + "</size>";
            var hu = Mathf.Max(34f, Stijl.Titel.CalcHeight(new GUIContent(uitslag), w - 24f));
            GUI.Label(new Rect(12f, ry, w - 24f, hu), uitslag, Stijl.Titel);
            ry += hu + 10f;
            // A report without lines counts as empty and is done at once.
            var regels = v.regels ?? Array.Empty<string>();
            var zichtbaar = ZichtbareRegels(regels.Length, Time.realtimeSinceStartup - _verslagStart);
            for (int i = 0; i < zichtbaar; i++)
            {
                // The first line is set in italics.
                var tekst = i == 0 ? "<i>" + regels[i] + "</i>" : regels[i];
                var h = Stijl.Tekst.CalcHeight(new GUIContent(tekst), w - 40f);
                // de regel die er juist bij komt faden, dan zit er beweging in wat anders een bericht is
                var fade = i == zichtbaar - 1
                    ? Mathf.Clamp01((Time.realtimeSinceStartup - _verslagStart - i * RegelTempo) / 0.4f) : 1f;
                // The previous GUI color is saved and restored around each line, so the fade does
                // not leak into later labels.
                var kleur = GUI.color;
                // The alpha never drops below 0.15, so a new line is visible even in its first
                // frame.
                GUI.color = new Color(1f, 1f, 1f, Mathf.Max(0.15f, fade));
                GUI.Label(new Rect(20f, ry, w - 40f, h), tekst, Stijl.Tekst);
                GUI.color = kleur;
                ry += h + 6f;
            }
            // With zero lines, zero visible already counts as done.
            var klaar = zichtbaar >= regels.Length;
            if (klaar)
            {
                ry += 6f;
                if (v.buit != 0)
                {
                    // A loss is negated before formatting, so the amount itself is shown without a
                    // sign.
                    var b = v.buit > 0 ? "<color=#7fa66a>+" + Opmaak.Geld(v.buit) + "</color>" : "<color=#c8553d>−" + Opmaak.Geld(-v.buit) + "</color>";
                    ry = Alinea(ry, w, b, Stijl.Kop);
                }
                ry = Alinea(ry, w, string.IsNullOrEmpty(v.gevolgen) ? "" : "<color=#9c9488>" + v.gevolgen + "</color>", Stijl.Klein);
                ry = Alinea(ry, w, string.IsNullOrEmpty(v.cijfers) ? "" : "<color=#5a544c>" + v.cijfers + "</color>", Stijl.Klein);
            }
            ry += 8f;
            var knoptekst = klaar ? Taal.T("gv_verder") : Taal.T("gv_overslaan");
            var breedte = Stijl.KnopBreedte(knoptekst);
            if (GUI.Button(new Rect(12f, ry, breedte, 30f), knoptekst, Stijl.Knop))
            {
                // Closing the replay clears the message and fetches fresh data. Skipping moves the
                // start back by lines times tempo, so on the next pass every line is visible and
                // the last line's fade value exceeds 1.
                if (klaar) { _verslag = null; _melding = ""; Laad(); }
                else _verslagStart -= RegelTempo * regels.Length; // meteen alles tonen
            }
            return ry + 40f;
        }

        private float TekenStand(float ry, float w)
        {
            // A missing standing is drawn with default values rather than skipped.
            var st = _data.stand ?? new Stand();
            var delen = new List<string>();
            if (st.nieuw) delen.Add("<color=#7fa66a>" + Taal.T("gv_nieuw", Opmaak.Getal1(st.nieuw_uur)) + "</color>");
            if (st.schild_uur > 0f) delen.Add("<color=#7fa66a>" + Taal.T("gv_schild", Opmaak.Getal1(st.schild_uur)) + "</color>");
            delen.Add(Taal.T("gv_score", st.score));
            delen.Add(Taal.T("gv_wapen", st.wapen));
            delen.Add(Taal.T("gv_mensen", st.mensen));
            if (!string.IsNullOrEmpty(st.quote)) delen.Add(Taal.T("gv_jouw_quote", st.quote));
            ry = Alinea(ry, w, string.Join("  ·  ", delen), Stijl.Klein);
            ry += 4f;

            var x = 12f;
            // The two chips set _openlijk, which is not reset by Wissel, so the choice lasts
            // across reloads and reopenings.
            foreach (var (naam, waarde) in new[] { (Taal.T("gv_openlijk"), true), (Taal.T("gv_stil"), false) })
            {
                var breedte = Stijl.ChipBreedte(naam) + 16f;
                if (Stijl.ChipKnop(new Rect(x, ry, breedte, 26f), naam, _openlijk == waarde)) _openlijk = waarde;
                x += breedte + 6f;
            }
            var uitleg = Taal.T(_openlijk ? "gv_openlijk_uitleg" : "gv_stil_uitleg")
                + "  " + Taal.T("gv_kosten", Opmaak.Geld(_data.kosten));
            var be = w - x - 12f;
            var hu = Stijl.Klein.CalcHeight(new GUIContent(uitleg), be);
            GUI.Label(new Rect(x + 4f, ry + 2f, be, hu), "<color=#9c9488>" + uitleg + "</color>", Stijl.Klein);
            // Reserves at least 34 pixels, the chip row height plus gap.
            return ry + Mathf.Max(34f, hu + 8f);
        }

        /// <summary>
        /// Omitted when there are no revenge entries. Both buttons post to the same revenge path
        /// and differ only in the kind they send.
        /// </summary>
        private float TekenWraak(float ry, float w)
        {
            var rijen = _data.wraak ?? Array.Empty<Wraak>();
            if (rijen.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("gv_wraak_kop"));
            var afrekening = _data.stand != null && _data.stand.mensen > 0;
            foreach (var r in rijen)
            {
                var ruimte = Knopruimte(Taal.T("gv_terugslaan"), afrekening ? Taal.T("gv_afrekenen") : "");
                var kop = r.wie + "  <size=12>" + Sterren(r.sterren) + "</size>";
                var regel = Taal.T("gv_wraak_regel", r.soort_naam, Opmaak.Getal1(r.uur));
                var hoogte = Rij(ry, w, kop, regel, ruimte, true);
                var rechts = w - 8f;
                // Drawn first, so afrekenen sits rightmost and terugslaan to its left.
                if (afrekening && KnopRechts(ref rechts, ry + 8f, Taal.T("gv_afrekenen")))
                    Aanvallen($"/api/gevecht/wraak/{r.gevecht}", "afrekening");
                if (KnopRechts(ref rechts, ry + 8f, Taal.T("gv_terugslaan")))
                    Aanvallen($"/api/gevecht/wraak/{r.gevecht}", "straat");
                ry += hoogte + 4f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// The heading is always drawn, with a placeholder line when no target is listed. Buttons
        /// stay visible but disabled when kan is false.
        /// </summary>
        private float TekenDoelwitten(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("gv_doelwitten"));
            var doelwitten = _data.doelwitten ?? Array.Empty<Doelwit>();
            if (doelwitten.Length == 0) Leeg(ref ry, w, Taal.T("gv_niemand"));
            var afrekening = _data.stand != null && _data.stand.mensen > 0;
            for (int i = 0; i < doelwitten.Length; i++)
            {
                var d = doelwitten[i];
                var ruimte = Knopruimte(Taal.T("gv_beroven"), afrekening ? Taal.T("gv_afrekenen") : "");
                var clan = string.IsNullOrEmpty(d.clan) ? "" : "  <size=12><color=#9c9488>[" + d.clan + "]</color></size>";
                var hier = d.hier ? "<color=#e3c27a>" + d.naam + "</color>" : d.naam;
                var gezocht = d.gezocht ? "  <size=12><color=#c9a24f>" + d.gezocht_tekst + "</color></size>" : "";
                var wraak = d.wraak ? "  <size=12><color=#c8553d>" + Taal.T("gv_wraak_merk") + "</color></size>" : "";
                var vete = d.vete ? "  <size=12><color=#c8553d>" + Taal.T("gv_vete_merk") + "</color></size>" : "";
                var kop = hier + clan + gezocht + wraak + vete;
                var regel = d.titel + " · " + d.band_tekst
                    + (string.IsNullOrEmpty(d.quote) ? "" : " · " + d.quote);
                if (!d.kan && !string.IsNullOrEmpty(d.reden)) regel += "\n<color=#9c9488>" + d.reden + "</color>";
                // Even rows get the lighter shade, so adjacent rows are easy to tell apart.
                var hoogte = Rij(ry, w, kop, regel, ruimte, i % 2 == 0);
                var rechts = w - 8f;
                if (afrekening && KnopRechts(ref rechts, ry + 8f, Taal.T("gv_afrekenen"), d.kan))
                    Aanvallen($"/api/gevecht/aanval/{d.id}", "afrekening");
                if (KnopRechts(ref rechts, ry + 8f, Taal.T("gv_beroven"), d.kan))
                    Aanvallen($"/api/gevecht/aanval/{d.id}", "straat");
                ry += hoogte + 4f;
            }
            // Hidden targets are only counted, never listed.
            if (_data.verborgen > 0) Leeg(ref ry, w, Taal.T("gv_verborgen", _data.verborgen));
            return ry + 8f;
        }

        /// <summary>
        /// Omitted when the list is empty; each row posts the pand kind to its own building path.
        /// </summary>
        private float TekenPanden(float ry, float w)
        {
            var panden = _data.panden ?? Array.Empty<PandDoel>();
            if (panden.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("gv_panden"));
            for (int i = 0; i < panden.Length; i++)
            {
                var p = panden[i];
                var ruimte = Knopruimte(Taal.T("gv_overvallen"));
                var clan = string.IsNullOrEmpty(p.clan) ? "" : "  <size=12><color=#9c9488>[" + p.clan + "]</color></size>";
                var kop = p.naam + "  <size=12><color=#9c9488>" + p.wijk + "</color></size>" + clan;
                var regel = Taal.T("gv_pand_regel", p.eigenaar, p.band_tekst, p.staat);
                if (!p.kan && !string.IsNullOrEmpty(p.reden)) regel += "\n<color=#9c9488>" + p.reden + "</color>";
                var hoogte = Rij(ry, w, kop, regel, ruimte, i % 2 == 0);
                var rechts = w - 8f;
                if (KnopRechts(ref rechts, ry + 8f, Taal.T("gv_overvallen"), p.kan))
                    Aanvallen($"/api/gevecht/pand/{p.id}", "pand");
                ry += hoogte + 4f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Omitted when empty; the explanation paragraph sits between the heading and the rows.
        /// </summary>
        private float TekenBasissen(float ry, float w)
        {
            var basissen = _data.basissen ?? Array.Empty<BasisDoel>();
            if (basissen.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("gv_basissen"));
            ry = Alinea(ry, w, "<color=#9c9488>" + Taal.T("gv_basissen_uitleg") + "</color>", Stijl.Klein);
            for (int i = 0; i < basissen.Length; i++)
            {
                var b = basissen[i];
                var knop = Taal.T("gv_basis_overvallen");
                var clan = string.IsNullOrEmpty(b.clan) ? "" : "  <size=12><color=#9c9488>[" + b.clan + "]</color></size>";
                var kop = Taal.T("gv_basis_van", b.naam) + "  <size=12><color=#9c9488>" + b.wijk + "</color></size>" + clan;
                var regel = Taal.T("gv_basis_regel", b.band_tekst, b.buiten, Opmaak.Geld(b.kosten));
                if (!b.kan && !string.IsNullOrEmpty(b.reden)) regel += "\n<color=#9c9488>" + b.reden + "</color>";
                var hoogte = Rij(ry, w, kop, regel, Knopruimte(knop), i % 2 == 0);
                var rechts = w - 8f;
                if (KnopRechts(ref rechts, ry + 8f, knop, b.kan))
                    Aanvallen($"/api/gevecht/basis/{b.id}", "basis");
                ry += hoogte + 4f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Omitted when empty. The weakened note is passed as an empty string when verzwakt is
        /// zero, so the row text must accept that.
        /// </summary>
        private float TekenFamilies(float ry, float w)
        {
            var families = _data.families ?? Array.Empty<FamilieDoel>();
            if (families.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("gv_families"));
            ry = Alinea(ry, w, "<color=#9c9488>" + Taal.T("gv_families_uitleg") + "</color>", Stijl.Klein);
            for (int i = 0; i < families.Length; i++)
            {
                var f = families[i];
                var knop = Taal.T("gv_familie_aanvallen");
                var verzwakt = f.verzwakt > 0 ? Taal.T("gv_familie_verzwakt", f.verzwakt) : "";
                var regel = Taal.T("gv_familie_regel", f.soort, f.sterkte, verzwakt, f.wijk)
                    + "  " + Taal.T("gv_familie_kosten", Opmaak.Geld(f.kosten));
                if (!f.kan && !string.IsNullOrEmpty(f.reden)) regel += "\n<color=#9c9488>" + f.reden + "</color>";
                var hoogte = Rij(ry, w, f.naam, regel, Knopruimte(knop), i % 2 == 0);
                var rechts = w - 8f;
                if (KnopRechts(ref rechts, ry + 8f, knop, f.kan))
                    Aanvallen("/api/gevecht/familie/" + Uri.EscapeDataString(f.id), "familie");
                ry += hoogte + 4f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Omitted when empty; each row posts the lading kind to its cargo path.
        /// </summary>
        private float TekenLadingen(float ry, float w)
        {
            var ladingen = _data.ladingen ?? Array.Empty<LadingDoel>();
            if (ladingen.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("gv_ladingen"));
            for (int i = 0; i < ladingen.Length; i++)
            {
                var l = ladingen[i];
                var ruimte = Knopruimte(Taal.T("gv_onderscheppen"));
                var clan = string.IsNullOrEmpty(l.clan) ? "" : "  <size=12><color=#9c9488>[" + l.clan + "]</color></size>";
                var kop = l.product + "  <size=12><color=#9c9488>" + l.maat + "</color></size>" + clan;
                var regel = Taal.T("gv_lading_regel", Opmaak.Getal1(l.uur));
                if (!l.kan && !string.IsNullOrEmpty(l.reden)) regel += "\n<color=#9c9488>" + l.reden + "</color>";
                var hoogte = Rij(ry, w, kop, regel, ruimte, i % 2 == 0);
                var rechts = w - 8f;
                if (KnopRechts(ref rechts, ry + 8f, Taal.T("gv_onderscheppen"), l.kan))
                    Aanvallen($"/api/gevecht/lading/{l.id}", "lading");
                ry += hoogte + 4f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Shown when feuds exist or a new one may be started. Ending a feud posts with a null
        /// body.
        /// </summary>
        private float TekenVetes(float ry, float w)
        {
            var vetes = _data.vetes ?? Array.Empty<VeteRij>();
            var st = _data.stand ?? new Stand();
            if (vetes.Length == 0 && !st.kan_vete) return ry;
            Kop(ref ry, w, Taal.T("gv_vetes"));
            foreach (var v in vetes)
            {
                var knop = v.kan_beeindigen ? Taal.T("gv_beeindigen") : "";
                var regel = Taal.T(v.door_ons ? "gv_vete_door_ons" : "gv_vete_tegen_ons", Opmaak.Getal1(v.dagen));
                var hoogte = Rij(ry, w, "[" + v.tegen + "]", regel, Knopruimte(knop), true);
                var rechts = w - 8f;
                if (v.kan_beeindigen && KnopRechts(ref rechts, ry + 8f, knop))
                    Actie($"/api/gevecht/vete/{v.id}/beeindigen", null);
                ry += hoogte + 4f;
            }
            if (st.kan_vete)
            {
                // een bendetag intypen om tegen die bende een vete te beginnen
                var label = Taal.T("gv_vete_tag");
                var bl = Stijl.Klein.CalcSize(new GUIContent(label)).x + 8f;
                GUI.Label(new Rect(12f, ry + 6f, bl, 22f), label, Stijl.Klein);
                // The field takes at most four characters and is upper-cased on every pass, so
                // _veteTag always holds the upper-case form.
                _veteTag = GUI.TextField(new Rect(12f + bl, ry + 2f, 90f, 30f), _veteTag ?? "", 4)
                    .ToUpperInvariant();
                var verzoek = Taal.T("gv_vete_uitroepen");
                var vb = Stijl.KnopKlein.CalcSize(new GUIContent(verzoek)).x + 6f;
                // Declaring a feud needs at least two characters after trimming, and no pending
                // action.
                GUI.enabled = !_bezig && _veteTag.Trim().Length >= 2;
                if (GUI.Button(new Rect(12f + bl + 98f, ry + 2f, vb, 30f), verzoek, Stijl.KnopKlein))
                    Actie("/api/gevecht/vete/" + Uri.EscapeDataString(_veteTag.Trim()), null);
                GUI.enabled = true;
                ry += 40f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// The heading is always drawn. Each row is an invisible button covering the whole row,
        /// drawn before its label; a click replays that stored report without checking aanwezig.
        /// </summary>
        private float TekenVerslagen(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("gv_verslagen"));
            var rijen = _data.verslagen ?? Array.Empty<Verslag>();
            if (rijen.Length == 0) { Leeg(ref ry, w, Taal.T("gv_geen_verslagen")); return ry; }
            foreach (var v in rijen)
            {
                // tijd is read as Unix seconds and shown in local time as day-month and
                // hour:minute.
                var tijd = System.DateTimeOffset.FromUnixTimeSeconds((long)v.tijd).ToLocalTime().ToString("dd-MM HH:mm");
                // Only the role "doel" counts as being the target; any other value is shown as
                // attacker.
                var rol = Taal.T(v.rol == "doel" ? "gv_rol_doel" : "gv_rol_aanvaller");
                var regel = "<color=#9c9488>" + tijd + "</color>  " + Sterren(v.sterren) + "  " + v.soort_naam
                    + " · " + rol + " · " + v.wie + " · " + v.uitslag;
                var hoogte = Mathf.Max(26f, Stijl.Klein.CalcHeight(new GUIContent(regel), w - 24f) + 6f);
                if (GUI.Button(new Rect(0f, ry, w, hoogte), GUIContent.none, GUIStyle.none)) ToonVerslag(v);
                GUI.Label(new Rect(12f, ry + 3f, w - 24f, hoogte - 3f), regel, Stijl.Klein);
                ry += hoogte + 2f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Request body for every attack: the attack kind and whether it is open.
        /// </summary>
        [Serializable] private class AanvalBody { public string soort; public bool openlijk; }
    }
}
