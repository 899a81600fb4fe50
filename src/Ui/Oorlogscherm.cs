/*
 * Draws the clan war screen as an immediate-mode IMGUI panel and posts the player's war actions to
 * the server. Teken runs every frame while Open. It reloads the war state through Laad once more
 * than 15 seconds of real time have passed and no action is pending, then lays out rows from top
 * to bottom; each drawing helper takes a y position and returns or advances the next one. Requests
 * run as coroutines through the injected start delegate, and their callbacks replace _data,
 * _ranglijst and _melding. Actie allows one post at a time through _bezig, and the content height
 * measured in one frame sizes the scroll area in the next.
 */
using System;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>De clanoorlogen. Alleen een baas onderhandelt over voorstellen.</summary>
    public sealed class Oorlogscherm
    {
        /// <summary>
        /// Seconds between automatic reloads while the screen is open. It is compared against
        /// Time.realtimeSinceStartup, so the interval keeps running even when Time.timeScale is
        /// zero.
        /// </summary>
        private const float Verversen = 15f;

        private readonly Api _api;
        /// <summary>
        /// Every Api request is handed to this delegate to run as a coroutine; the class holds no
        /// MonoBehaviour of its own.
        /// </summary>
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;

        public bool Open { get; private set; }
        /// <summary>
        /// Called after each successful action so other screens can refresh; it may stay null.
        /// </summary>
        public Action Vernieuwen;

        /// <summary>
        /// Stays null until the first GET or POST succeeds; until then Teken draws only a loading
        /// line.
        /// </summary>
        private OorlogAntwoord _data;
        private RanglijstAntwoord _ranglijst;
        private bool _toonRanglijst;
        /// <summary>
        /// True while a POST from Actie is outstanding. It blocks further actions and the automatic
        /// reload, disables every KnopRechts button, and is reset by the success callback or by
        /// Fout.
        /// </summary>
        private bool _bezig;
        private string _melding = "";
        /// <summary>
        /// Holds the surrender path of the war whose surrender button was pressed once; a second
        /// press on the same war sends it. It is cleared on opening and by every action.
        /// </summary>
        private string _bevestig = "";
        private Vector2 _scroll;
        /// <summary>
        /// Set far in the past so that Teken finds a reload due even if no load has happened yet.
        /// </summary>
        private float _opgehaald = -100f;
        /// <summary>
        /// Content height measured in the previous frame; 600 is only the starting value before the
        /// first measurement.
        /// </summary>
        private float _inhoudHoogte = 600f;

        public Oorlogscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        public void Wissel()
        {
            Open = !Open;
            // Opening clears the old message and any armed surrender, then loads at once instead
            // of waiting for the timer.
            if (Open) { _melding = _bevestig = ""; Laad(); }
        }

        public void Sluit() => Open = false;

        /// <summary>
        /// Maps a result string to a hex colour for a rich-text tag. Anything other than winst or
        /// verlies, null included, gets the grey.
        /// </summary>
        public static string Kleur(string uitslag) => uitslag switch
        {
            "winst" => "#7fa66a",
            "verlies" => "#c8553d",
            _ => "#9c9488",
        };

        /// <summary>
        /// Examples: 0 or a negative count gives "0", 3 gives "★★★", and 31 gives "★×31" so that
        /// long counts stay short.
        /// </summary>
        public static string Sterren(int n) => n > 30 ? $"★×{n}" : (n > 0 ? new string('★', n) : "0");

        // ---------- laden en sturen ----------

        private void Laad()
        {
            // The timestamp is set before the request starts, so a failing request still waits the
            // full interval before the next try.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<OorlogAntwoord>("/api/oorlog", a => _data = a, Fout));
            // The ranking is fetched only while its tab is shown; switching tabs in TekenTabs does
            // its own fetch.
            if (_toonRanglijst)
                _start(_api.Get<RanglijstAntwoord>("/api/oorlog/ranglijst", a => _ranglijst = a, Fout));
        }

        /// <summary>
        /// Shared error callback for every request. The status code is ignored and the server text
        /// becomes the visible message.
        /// </summary>
        private void Fout(long code, string tekst)
        {
            _bezig = false;
            _melding = tekst;
        }

        private void Actie(string pad)
        {
            // A second press while a post is still running is ignored.
            if (_bezig) return;
            _bezig = true;
            _bevestig = "";
            // Every action posts with no body and gets the full war state back. That state
            // replaces _data directly, so no extra GET is needed.
            _start(_api.Post<OorlogAntwoord>(pad, null, a =>
            {
                _bezig = false;
                _data = a;
                // A null response clears the message.
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        // ---------- tekenen ----------

        public void Teken(float breedte)
        {
            if (!Open) return;

            // The poll is skipped while an action is pending, so no reload starts during an
            // outstanding post.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig)
                Laad();

            Stijl.Verduister(breedte);
            // The panel is capped at 960 wide and keeps a 12-pixel margin on each side of narrower
            // screens; for example, a width of 800 gives 776.
            float w = Mathf.Min(960f, breedte - 24f);
            Rect paneel = Stijl.VensterVak(breedte, w, Hulp.HoofdstukVan("oorlog"));
            Stijl.PaneelVlak(paneel, Stijl.PaneelVol);

            string sluit = Taal.T("terr_sluiten");
            float sk = Stijl.KnopBreedte(sluit);
            BeeldBank.TekenOfLetter(new Rect(paneel.x + 16f, paneel.y + 11f, 34f, 34f),
                BeeldBank.Icoon("oorlog"), Taal.T("oorlog_titel"));
            GUI.Label(new Rect(paneel.x + 60f, paneel.y + 12f, paneel.width - sk - 90f, 32f),
                Taal.T("oorlog_titel"), Stijl.Titel);
            // Closing returns immediately and skips the rest of this frame's drawing.
            if (GUI.Button(new Rect(paneel.xMax - sk - 16f, paneel.y + 14f, sk, 30f), sluit, Stijl.Knop))
            { Open = false; return; }

            float ry = paneel.y + 52f;
            if (!string.IsNullOrEmpty(_melding))
            {
                // The message is measured at the label width, so a multi-line message pushes the
                // content area down.
                float mh = Stijl.Tekst.CalcHeight(new GUIContent(_melding), paneel.width - 40f);
                GUI.Label(new Rect(paneel.x + 20f, ry, paneel.width - 40f, mh),
                    $"<color=#c9a24f>{_melding}</color>", Stijl.Tekst);
                ry += mh + 6f;
            }

            var vak = new Rect(paneel.x + 10f, ry, paneel.width - 20f, paneel.yMax - ry - 10f);
            // This early return comes before BeginScrollView, so this path needs no EndScrollView.
            if (_data == null)
            {
                GUI.Label(new Rect(vak.x + 10f, vak.y + 10f, vak.width - 20f, 24f),
                    Taal.T("terr_laden"), Stijl.Tekst);
                return;
            }

            // The height is the larger of last frame's measured content and the visible area, so
            // short content still fills the view. Content that suddenly grows is fully scrollable
            // one frame later.
            var inhoud = new Rect(0f, 0f, vak.width - 18f, Math.Max(_inhoudHoogte, vak.height - 4f));
            // Paired with GUI.EndScrollView below. Every path between the two must reach it, which
            // is why nothing in between returns.
            _scroll = Aanraak.BeginScrollView(vak, _scroll, inhoud);
            float w2 = inhoud.width;
            float y = BeeldBank.Kopbeeld(0f, w2, BeeldBank.Nacht(Kopbeeld()));
            y = Alinea(y, w2, _data.uitleg, Stijl.Klein);

            if (!_data.in_clan)
            {
                Leeg(ref y, w2, Taal.T("oorlog_geen_clan"));
            }
            else
            {
                y = Alinea(y, w2, Taal.T("oorlog_samenvatting",
                    _data.clan, _data.punten, _data.gewonnen, _data.verloren), Stijl.Klein);
                y = TekenTabs(y, w2);
                if (_toonRanglijst) y = TekenRanglijst(y, w2);
                else
                {
                    // A null war list counts as empty, and an empty list shows the peace line
                    // instead.
                    foreach (Oorlog o in _data.oorlogen ?? Array.Empty<Oorlog>())
                        y = TekenOorlog(y, w2, o);
                    if ((_data.oorlogen ?? Array.Empty<Oorlog>()).Length == 0)
                        Leeg(ref y, w2, Taal.T("oorlog_vrede_nu"));
                    y = TekenAfgelopen(y, w2);
                    y = TekenDoelwitten(y, w2);
                }
            }
            GUI.EndScrollView();
            // Stored for the next frame's scroll content size.
            _inhoudHoogte = y + 10f;
        }

        private string Kopbeeld()
        {
            // The order matters. Having no clan wins over everything, then the ranking tab, then
            // an empty war list. Any war with an open proposal gives the negotiation image;
            // otherwise the war image is used.
            if (!_data.in_clan) return "terr-vrede";
            if (_toonRanglijst) return "terr-kartel";
            Oorlog[] lijst = _data.oorlogen ?? Array.Empty<Oorlog>();
            if (lijst.Length == 0) return "terr-vrede";
            foreach (Oorlog o in lijst)
                if (!string.IsNullOrEmpty(o.voorstel)) return "terr-onderhandeling";
            return "terr-oorlog";
        }

        private float TekenTabs(float ry, float w)
        {
            float x = 12f;
            foreach ((string t, bool ranglijst) in new[] { (Taal.T("oorlog_tab_oorlogen"), false),
                                                           (Taal.T("oorlog_tab_ranglijst"), true) })
            {
                float bv = Stijl.ChipBreedte(t) + 16f;
                // Clicking the tab that is already active does nothing. Switching to the ranking
                // fetches a fresh copy, while switching back to the wars does not refetch.
                if (Stijl.ChipKnop(new Rect(x, ry, bv, 26f), t, _toonRanglijst == ranglijst) && _toonRanglijst != ranglijst)
                {
                    _toonRanglijst = ranglijst;
                    if (ranglijst) _start(_api.Get<RanglijstAntwoord>("/api/oorlog/ranglijst",
                        a => _ranglijst = a, Fout));
                }
                x += bv + 6f;
            }
            // The tab row always takes a fixed 34 pixels, whatever the labels are.
            return ry + 34f;
        }

        private static float Alinea(float ry, float w, string tekst, GUIStyle stijl)
        {
            // Null or empty text returns ry unchanged, so optional paragraphs take no space.
            if (string.IsNullOrEmpty(tekst)) return ry;
            float h = stijl.CalcHeight(new GUIContent(tekst), w - 20f);
            GUI.Label(new Rect(10f, ry, w - 20f, h), tekst, stijl);
            return ry + h + 4f;
        }

        private static void Kop(ref float ry, float w, string tekst)
        {
            // Measured with the same size tag that is drawn, so the height matches the label.
            float h = Stijl.Klein.CalcHeight(new GUIContent($"<size=11>{tekst}</size>"), w - 20f);
            GUI.Label(new Rect(10f, ry, w - 20f, h), $"<size=11>{tekst}</size>", Stijl.Klein);
            ry += h + 6f;
        }

        private static void Leeg(ref float ry, float w, string tekst)
        {
            float h = Stijl.Klein.CalcHeight(new GUIContent(tekst), w - 24f);
            GUI.Label(new Rect(12f, ry, w - 24f, h), $"<color=#9c9488>{tekst}</color>", Stijl.Klein);
            ry += h + 8f;
        }

        /// <summary>Een knop, van rechts naar links gevuld: schuift `rechts` op over
        /// de breedte van de knop.</summary>
        private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            // The button is the text width plus 6. rechts moves left by that width and then by a
            // further 6 for the gap. For example, with rechts at 500 and text 80 wide, the button
            // covers 414–500 and rechts ends at 408.
            float knop = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            rechts -= knop;
            GUI.enabled = aan && !_bezig;
            bool gedrukt = GUI.Button(new Rect(rechts, y, knop, 28f), tekst, Stijl.KnopKlein);
            // GUI.enabled is set back to true rather than to whatever it was before the call.
            GUI.enabled = true;
            rechts -= 6f;
            return gedrukt;
        }

        /// <summary>Wat de knoppen samen breed eisen — die horen niet uit de ruimte te
        /// worden geschoven door een stuk tekst dat er toevallig is.</summary>
        private static float Breedte(params string[] knoppen)
        {
            float w = 0f;
            foreach (string t in knoppen)
                w += Stijl.KnopKlein.CalcSize(new GUIContent(t)).x + 12f;
            return w + 8f;
        }

        /// <summary>Een rij met een kop, een regel eronder en ruimte rechts voor
        /// knoppen.</summary>
        private float Regelrij(float ry, float w, string kop, string regel, float ruimte,
            bool licht, Action<float> knoppen)
        {
            // The text column gives up the reserved button space plus 24 for the margins, so the
            // text wraps instead of running under the buttons.
            float tekstbreedte = w - ruimte - 24f;
            float kh = Stijl.KopRegel.CalcHeight(new GUIContent(kop), tekstbreedte);
            // A row is at least 44 high; otherwise it is the heading height plus 4 plus the
            // wrapped line.
            float hoogte = Mathf.Max(44f, kh + 4f + Stijl.Klein.CalcHeight(new GUIContent(regel), tekstbreedte));
            Stijl.Vlak(new Rect(0f, ry, w, hoogte), new Color(1f, 1f, 1f, licht ? 0.06f : 0.03f));
            GUI.Label(new Rect(12f, ry + 2f, tekstbreedte, kh), kop, Stijl.KopRegel);
            GUI.Label(new Rect(12f, ry + 2f + kh, tekstbreedte, hoogte - kh - 2f), regel, Stijl.Klein);
            // The buttons get a y 8 below the row top and are drawn after the labels.
            knoppen?.Invoke(ry + 8f);
            return ry + hoogte + 4f;
        }

        private float TekenOorlog(float ry, float w, Oorlog o)
        {
            // Only the role baas gets the negotiation buttons.
            bool baas = _data.mijn_rol == "baas";
            string rol = o.wij_aanvaller
                ? Taal.T("oorlog_wij_vallen_aan") : Taal.T("oorlog_wij_verdedigen");

            Kop(ref ry, w, Taal.T("oorlog_tegen", o.tegen).ToUpperInvariant());
            string beschrijf = o.fase_tekst + "  <size=12><color=#9c9488>" + rol +
                               " · " + Taal.T("oorlog_uren", o.uren) + "</color></size>";
            string stand = Taal.T("oorlog_score", o.score_wij, o.score_zij,
                                  Sterren(o.sterren_wij), Sterren(o.sterren_zij));
            // The remaining actions are appended only in the actief phase.
            if (o.fase == "actief") stand += " · " + Taal.T("oorlog_acties_over", o.acties_over);
            if (!string.IsNullOrEmpty(o.voorstel))
                stand += "\n<color=#e3c27a>" +
                         Taal.T(o.voorstel_van_ons ? "oorlog_voorstel_wacht" : "oorlog_voorstel_binnen",
                             Taal.T("oorlog_voorstel_" + o.voorstel)) + "</color>";

            string overgave = $"/api/oorlog/{o.id}/overgeven";
            // Button choice: a non-baas gets none. An incoming proposal gives accept and reject.
            // No proposal gives peace, ceasefire and surrender, with the surrender label switching
            // to a confirmation showing the compensation amount once armed. Our own proposal still
            // waiting gives none.
            string[] knopteksten = !baas ? Array.Empty<string>() :
                !string.IsNullOrEmpty(o.voorstel) && !o.voorstel_van_ons
                    ? new[] { Taal.T("oorlog_akkoord"), Taal.T("oorlog_afwijzen") } :
                string.IsNullOrEmpty(o.voorstel)
                    ? new[] { Taal.T("oorlog_vrede"), Taal.T("oorlog_bestand"),
                              _bevestig == overgave
                                  ? Taal.T("oorlog_zeker", Opmaak.Geld(o.schadevergoeding))
                                  : Taal.T("oorlog_overgeven") }
                    : Array.Empty<string>();
            // Geen schatting van de breedte — dan vult één knop opeens de hele rij.
            float ruimte = knopteksten.Length == 0 ? 0f : Mathf.Min(w * 0.55f, Breedte(knopteksten));
            // Buttons are placed from right to left, so the last label in knopteksten ends up
            // rightmost.
            ry = Regelrij(ry, w, beschrijf, stand, ruimte, true, y =>
            {
                float wr = w - 8f;
                if (knopteksten.Length == 2)
                {
                    if (KnopRechts(ref wr, y, knopteksten[1])) Actie($"/api/oorlog/{o.id}/afwijzen");
                    if (KnopRechts(ref wr, y, knopteksten[0])) Actie($"/api/oorlog/{o.id}/akkoord");
                }
                else if (knopteksten.Length == 3)
                {
                    // Surrender takes two clicks: the first arms _bevestig and the second posts
                    // it. Arming a different war's surrender replaces the armed path.
                    if (KnopRechts(ref wr, y, knopteksten[2]))
                    {
                        if (_bevestig == overgave) Actie(overgave);
                        else _bevestig = overgave;
                    }
                    // Ceasefire is enabled only in the actief phase; peace is not restricted this
                    // way.
                    if (KnopRechts(ref wr, y, knopteksten[1], o.fase == "actief"))
                        Actie($"/api/oorlog/{o.id}/voorstel/bestand");
                    if (KnopRechts(ref wr, y, knopteksten[0])) Actie($"/api/oorlog/{o.id}/voorstel/vrede");
                }
            });

            // ---- de altijd zichtbare acties ----
            Wijk[] wijken = o.wijken ?? Array.Empty<Wijk>();
            // Each district row reserves room for one takeover button. It is enabled only when kan
            // is true and actions remain, and the reason is shown only when kan is false.
            if (wijken.Length > 0)
            {
                Kop(ref ry, w, Taal.T("oorlog_wijken"));
                const string ovn = "oorlog_overnemen";
                string knop = Taal.T(ovn, Opmaak.Geld(o.kosten_overname));
                foreach (Wijk wk in wijken)
                {
                    string r = Taal.T("oorlog_wijk_regel",
                        Opmaak.Getal1(wk.onze_invloed), Opmaak.Getal1(wk.hun_invloed));
                    if (!wk.kan && !string.IsNullOrEmpty(wk.reden)) r += $"\n<color=#9c9488>{wk.reden}</color>";
                    ry = Regelrij(ry, w, wk.naam, r, Breedte(knop), false,
                        y => { float wr = w - 8f;
                               if (KnopRechts(ref wr, y, knop, wk.kan && o.acties_over > 0))
                                   Actie($"/api/oorlog/{o.id}/overnemen/{Territoriumscherm.Pad(wk.id)}"); });
                }
            }
            // Attack buttons also need remaining actions. When there are no targets, the empty
            // line appears only in the actief phase.
            Doel[] doelen = o.doelen ?? Array.Empty<Doel>();
            if (doelen.Length > 0)
            {
                Kop(ref ry, w, Taal.T("oorlog_doelen"));
                const string ak = "oorlog_aanslag";
                string knop = Taal.T(ak, Opmaak.Geld(o.kosten_aanslag));
                foreach (Doel d in doelen)
                    ry = Regelrij(ry, w, d.straatnaam, Taal.T("oorlog_panden_hier", d.panden),
                        Breedte(knop), false,
                        y => { float wr = w - 8f;
                               if (KnopRechts(ref wr, y, knop, o.acties_over > 0))
                                   Actie($"/api/oorlog/{o.id}/aanslag/{d.id}"); });
            }
            else if (o.fase == "actief")
                Leeg(ref ry, w, Taal.T("oorlog_geen_doelen"));

            // ---- het logboek ----
            foreach (Regel r in o.logboek ?? Array.Empty<Regel>())
            {
                // tijd is Unix seconds stored as a double, truncated to long and shown in local
                // time as day-month hours:minutes.
                string tijd = DateTimeOffset.FromUnixTimeSeconds((long)r.tijd).ToLocalTime()
                                            .ToString("dd-MM HH:mm");
                string tekst = $"<color=#9c9488>{tijd}</color>  {r.tekst}";
                float h = Stijl.Klein.CalcHeight(new GUIContent(tekst), w - 24f);
                GUI.Label(new Rect(12f, ry, w - 24f, h), tekst, Stijl.Klein);
                ry += h + 2f;
            }
            return ry + 12f;
        }

        private float TekenAfgelopen(float ry, float w)
        {
            Afgelopen[] lijst = _data.afgelopen ?? Array.Empty<Afgelopen>();
            // An empty or null list draws nothing, not even the heading.
            if (lijst.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("oorlog_afgelopen"));
            foreach (Afgelopen a in lijst)
            {
                string beschrijf = a.tegen + "  <size=12><color=" + Kleur(a.uitslag) + ">" +
                                   a.uitslag_tekst + "</color></size>";
                // Finished wars have no buttons, so nothing is reserved and no callback is passed.
                ry = Regelrij(ry, w, beschrijf,
                    a.einde_tekst + " · " + Taal.T("oorlog_eindstand", a.score_wij, a.score_zij),
                    0f, false, null);
            }
            return ry + 8f;
        }

        private float TekenDoelwitten(float ry, float w)
        {
            Doelwit[] lijst = _data.doelwitten ?? Array.Empty<Doelwit>();
            // Unlike the finished list, this heading is always drawn, with an empty-line message
            // when there are no targets.
            Kop(ref ry, w, Taal.T("oorlog_verklaren_kop"));
            if (lijst.Length == 0)
                { Leeg(ref ry, w, Taal.T("oorlog_geen_doelwitten")); return ry; }
            foreach (Doelwit d in lijst)
            {
                string knop = Taal.T("oorlog_verklaren", Opmaak.Geld(d.kosten));
                string regel = Taal.T("oorlog_leden", d.leden);
                if (!d.kan && !string.IsNullOrEmpty(d.reden)) regel += $"\n<color=#9c9488>{d.reden}</color>";
                ry = Regelrij(ry, w, d.naam, regel, Breedte(knop), false,
                    y => { float wr = w - 8f;
                           // Declaring is enabled only when kan is true; the cost appears in the
                           // label itself.
                           if (KnopRechts(ref wr, y, knop, d.kan)) Actie($"/api/oorlog/verklaren/{d.id}"); });
            }
            return ry + 8f;
        }

        private float TekenRanglijst(float ry, float w)
        {
            // Before the ranking fetch arrives, _ranglijst is null and the empty message shows in
            // the meantime.
            Rij[] lijst = _ranglijst?.rijen ?? Array.Empty<Rij>();
            if (lijst.Length == 0)
                { Leeg(ref ry, w, Taal.T("oorlog_ranglijst_leeg")); return ry; }
            foreach (Rij r in lijst)
            {
                // Our own clan gets a highlighted name and the lighter row shade.
                string naam = r.ons ? $"<color=#e3c27a>{r.clan}</color>" : r.clan;
                ry = Regelrij(ry, w, $"{r.plek}. {naam}",
                    Taal.T("oorlog_ranglijst_regel", r.punten, r.gewonnen, r.verloren, r.oorlogen),
                    0f, r.ons, null);
            }
            return ry + 8f;
        }

        // --- de antwoorden ---
        [Serializable] public class Wijk
        {
            /// <summary>
            /// Response shapes for the Api calls, marked Serializable with public fields so a Unity
            /// serializer can fill them.
            /// </summary>
            public string id;
            public string naam;
            public float onze_invloed, hun_invloed;
            public bool kan;
            public string reden;
        }

        [Serializable] public class Doel
        {
            public int id;
            public string straatnaam;
            public int panden;
        }

        /// <summary>
        /// tijd holds Unix seconds, which TekenOorlog converts to local time.
        /// </summary>
        [Serializable] public class Regel { public double tijd; public string tekst; }

        [Serializable] public class Oorlog
        {
            public int id;
            public string tegen;
            public bool wij_aanvaller;
            /// <summary>
            /// fase is compared with the literal "actief" to enable the ceasefire and action
            /// counts.
            /// </summary>
            public string fase;
            public string fase_tekst;
            public int uren, score_wij, score_zij, sterren_wij, sterren_zij;
            /// <summary>
            /// Null or empty means there is no open proposal; otherwise the value is appended to
            /// "oorlog_voorstel_" to form a text key.
            /// </summary>
            public string voorstel;
            public bool voorstel_van_ons;
            public int acties_over;
            /// <summary>
            /// These amounts are formatted with Opmaak.Geld in button labels; schadevergoeding
            /// appears only in the armed surrender label.
            /// </summary>
            public long kosten_overname, kosten_aanslag, schadevergoeding;
            public Wijk[] wijken;
            public Doel[] doelen;
            public Regel[] logboek;
        }

        [Serializable] public class Afgelopen
        {
            public int id;
            public string tegen, uitslag, uitslag_tekst, einde_tekst;
            public int score_wij, score_zij;
        }

        [Serializable] public class Doelwit
        {
            public int id;
            public string naam;
            public int leden;
            public long kosten;
            public bool kan;
            public string reden;
        }

        [Serializable] public class OorlogAntwoord
        {
            public bool in_clan;
            /// <summary>
            /// mijn_rol is compared with "baas" to decide who may negotiate.
            /// </summary>
            public string mijn_rol, clan, uitleg;
            public Oorlog[] oorlogen;
            public Afgelopen[] afgelopen;
            public Doelwit[] doelwitten;
            public int punten, gewonnen, verloren;
            /// <summary>
            /// Shown as the panel message after an action; null clears it.
            /// </summary>
            public string melding;
        }

        [Serializable] public class Rij
        {
            /// <summary>
            /// plek is printed before the clan name as the ranking position.
            /// </summary>
            public int plek;
            public string clan;
            public int punten, gewonnen, verloren, oorlogen;
            public bool ons;
        }

        /// <summary>
        /// rijen may be null, in which case it is treated like an empty list.
        /// </summary>
        [Serializable] public class RanglijstAntwoord { public Rij[] rijen; }
    }
}
