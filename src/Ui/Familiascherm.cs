/*
 * Shows the clan "familia": a member who has done a job often enough hands it to a member who
 * ranks below them for a percentage cut, and members accept, decline or stop such orders. Wissel
 * opens the screen and starts Laad and the Familiekluis load. Laad fetches /api/familia, and Zet
 * stores the answer both in _data and in the static _laatste, which InClan, VoorMij, VoorClan and
 * VoorClanLabel read. Teken draws the window, reloads once Verversen seconds have passed and, on
 * tab 0, stacks the sections by passing a running y through each Teken* method. Actie posts a
 * change, then takes the returned answer as the new state and fires Vernieuwen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// De familia: een baas kan een klus die hij zelf vaak genoeg deed
    /// aan een clanlid onder zich geven, dat een deel van de buit afdraagt.
    public sealed class Familiascherm
    {
        // Vertalingen horen bij dit scherm, niet in het hele register.
        private static string T(string sleutel)
        {
            // Uses the Dutch table only when Taal.Huidig is exactly "nl"; any other value falls
            // back to English. A missing key returns the key itself, so a bad key shows up on
            // screen instead of throwing.
            string waarde;
            return (Taal.Huidig == "nl" ? NlTeksten : EnTeksten)
                .TryGetValue(sleutel, out waarde) ? waarde : sleutel;
        }

        /// <summary>
        /// The looked-up text is the format string, so its {0}, {1} placeholders must not go past
        /// the number of values passed, or string.Format throws a FormatException.
        /// </summary>
        private static string T(string sleutel, params object[] waarden)
            => string.Format(T(sleutel), waarden);

        /// Alle sleutels van dit scherm — voor de controle in een test.
        public static IEnumerable<string> Sleutels(bool nl)
            => (nl ? NlTeksten : EnTeksten).Keys;

        /// <summary>
        /// start runs an IEnumerator as a Unity coroutine; both this screen and its Familiekluis
        /// send all their requests through it.
        /// </summary>
        public Familiascherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            _api = api; _start = start;
            // The lambda reads this screen's Vernieuwen when it fires, so a handler assigned after
            // construction still gets the kluis's signal.
            _kluis = new Familiekluis(api, start) { Vernieuwen = () => Vernieuwen?.Invoke() };
        }

        public bool Open { get; private set; }
        /// <summary>
        /// Invoked after every successful Actie so that other UI can re-read the static state
        /// (InClan, VoorClan, VoorMij).
        /// </summary>
        public Action Vernieuwen;

        private readonly Familiekluis _kluis;
        /// <summary>
        /// Shown above tab 0. It holds the server's melding after an action, or the error text from
        /// Fout.
        /// </summary>
        private string _melding = "";

        public void Wissel()
        {
            Open = !Open;
            // A load happens only on opening; closing does not fetch anything.
            if (Open) { Laad(); _kluis.Laad(); }
        }
        public void Sluit() => Open = false;
        /// <summary>
        /// Reloads the data without changing Open.
        /// </summary>
        public void Ververs() => Laad();

        // ------------------------------------------------------------------
        // Gegevens
        // ------------------------------------------------------------------

        [Serializable]
        public class Opdracht
        {
            /// <summary>
            /// Public fields on a [Serializable] class, named like the answer's keys so Unity-style
            /// serialization can fill them. status drives the colour and the buttons: "voorstel"
            /// and "aangenomen" are handled, and any other value is drawn grey with no buttons.
            /// </summary>
            public int id; public int baas_id; public string baas;
            public int lid_id; public string lid; public string klus; public string klus_naam;
            public int afdracht; public string status; public string status_tekst;
            /// <summary>
            /// Defaults of zero, so a missing count reads as 0.
            /// </summary>
            public int gedaan = 0; public int afgedragen = 0;
            public bool ik_baas; public bool ik_lid;
        }

        [Serializable]
        public class Lid
        {
            public int id; public string straatnaam; public string rol;
            /// <summary>
            /// kan_geven decides whether this member appears in the "who" chips of TekenGeven.
            /// </summary>
            public bool ik; public bool kan_geven;
            public string werkt_voor;   // straatnaam van zijn baas — leeg als het er geen is
            public int lopend = 0;      // opdrachten die hij nu uitvoert
            public int gedaan = 0;      // voltooide uitbestedingen, aller tijd
            public int afgedragen = 0;  // ik: wat ik hem afdroeg; hij: wat hij mij
            public int ontvangen = 0;   // ik: wat hij mij afdroeg; hij: wat hij mij betaalde
        }

        [Serializable]
        public class Klus
        {
            public string id; public string naam;
            /// <summary>
            /// zelf and nodig are shown as "zelf/nodig" after the name when kan is false. Only jobs
            /// with kan set can be selected.
            /// </summary>
            public int zelf; public int nodig; public bool kan;
        }

        [Serializable]
        public class FamiliaAntwoord
        {
            /// <summary>
            /// The full screen state in one object. Both the GET and every POST return it, so each
            /// action replaces everything shown.
            /// </summary>
            public bool in_clan; public string clan_naam; public string tag;
            public string mijn_rol; public bool kan_geven;
            /// <summary>
            /// afdracht_min and afdracht_max bound the cut slider. afdracht_standaard seeds it, and
            /// is clamped into that range.
            /// </summary>
            public int afdracht_min; public int afdracht_max; public int afdracht_standaard;
            public int max_per_lid; public int nodig;
            public Lid[] leden;
            public Klus[] klussen;
            public Opdracht[] gegeven;     // wat ik gaf
            public Opdracht[] voor_mij;    // wat anderen mij gaven
            public Opdracht[] clan;        // alles van de clan
            /// <summary>
            /// Looked up by VoorClan with Array.IndexOf, an exact string match.
            /// </summary>
            public string[] voor_clan;        // klussen die de clan voor hem kreeg
            public string voor_clan_label;    // het slot rond de knop

            public int totaal_ontvangen = 0;
            public int totaal_afgedragen = 0;
            public string melding;
        }

        [Serializable] private class OpdrachtBody
        {
            /// <summary>
            /// Body for POST /api/familia/opdrachten. afdracht is the whole percentage read from
            /// the slider.
            /// </summary>
            public int lid_id;
            public string klus;
            public int afdracht;
        }

        /// <summary>
        /// Stays false until some instance has received an answer, and becomes false again after a
        /// null answer.
        /// </summary>
        public static bool InClan => _laatste != null && _laatste.in_clan;

        public static int VoorMij
        {
            get
            {
                // Counts only orders still waiting for an answer. Example: statuses voorstel,
                // aangenomen, voorstel give 2. With no data the count is 0.
                int n = 0;
                foreach (var o in _laatste?.voor_mij ?? Array.Empty<Opdracht>())
                    if (o.status == "voorstel") n++;
                return n;
            }
        }

        /// Heeft de clan deze klus? — voor het slot rond de knop.
        public static bool VoorClan(string klusId)
            => _laatste?.voor_clan != null && Array.IndexOf(_laatste.voor_clan, klusId) >= 0;

        /// <summary>
        /// Prefers the server's label and falls back to this screen's own "voor_clan" text.
        /// </summary>
        public static string VoorClanLabel
            => string.IsNullOrEmpty(_laatste?.voor_clan_label) ? T("voor_clan") : _laatste.voor_clan_label;

        /// <summary>
        /// Static and shared by every instance: the most recent answer received by any
        /// Familiascherm is the one the static properties see.
        /// </summary>
        private static FamiliaAntwoord _laatste;
        private readonly Api _api;
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;
        private FamiliaAntwoord _data;
        /// <summary>
        /// True while an Actie post is pending. It blocks a second post, disables the buttons and
        /// pauses the periodic reload. Both the success callback and Fout clear it.
        /// </summary>
        private bool _bezig;
        /// <summary>
        /// The chosen member and job survive reloads. TekenGeven corrects them when they no longer
        /// fit the list.
        /// </summary>
        private int _kiesLid;
        private string _kiesKlus = "";
        /// <summary>
        /// -1 marks "not yet set". Zet fills it from afdracht_standaard once, and after that it
        /// holds the player's slider value.
        /// </summary>
        private float _afdracht = -1f;
        private Vector2 _scroll;
        /// <summary>
        /// Content height measured at the end of the previous draw, used as the scroll area's
        /// height in the next one.
        /// </summary>
        private float _inhoudHoogte = 600f;
        private const float Verversen = 10f;
        /// <summary>
        /// Starts far in the past, so the first Teken while open already counts as overdue for a
        /// reload.
        /// </summary>
        private float _opgehaald = -100f;

        private void Laad()
        {
            // The interval is counted from when the request is sent, not from when its answer
            // arrives.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<FamiliaAntwoord>("/api/familia", Zet, Fout));
        }

        private void Zet(FamiliaAntwoord a)
        {
            _data = a; _laatste = a;
            // Only on the first non-null answer, so later reloads do not reset a cut the player
            // has chosen.
            if (_afdracht < 0f && a != null) _afdracht = a.afdracht_standaard;
        }

        /// <summary>
        /// Clears _bezig so the buttons work again. _data stays as it was.
        /// </summary>
        private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        private void Actie(string pad, object body = null)
        {
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<FamiliaAntwoord>(pad, body, a =>
            {
                // A null answer sets _data and _laatste to null, so Teken shows the loading text
                // again until a later load succeeds.
                _bezig = false; Zet(a); _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();   // de slotjes zijn hier anders niet van op de hoogte
            }, Fout));
        }

        // ------------------------------------------------------------------
        // Tekenen
        // ------------------------------------------------------------------

        // Geheel in het schema van dit spel — `Stijl`, daar leeft de rest van
        // het scherm ook. Geen eigen kleuren, geen eigen knoppen.

        public int Tab;

        public void Teken(float breedte, Ik ik)
        {
            if (!Open) return;
            // Refreshes every 10 seconds while the window is open, but not while an action is in
            // flight.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();
            Stijl.Verduister(breedte);

            var r = Stijl.VensterVak(breedte, 960, Hulp.HoofdstukVan("familia"));
            Stijl.PaneelVlak(r, Stijl.PaneelVol);

            string titel = _data != null && _data.in_clan
                ? T("familia") + "  <color=#c9a24f>[" + _data.tag + "]</color> " + _data.clan_naam
                : T("familia");
            GUI.Label(new Rect(r.x + 20, r.y + 12, r.width - 160, 32), titel, Stijl.Titel);
            // Closing returns at once, and nothing else is drawn in this call.
            if (GUI.Button(new Rect(r.xMax - 110, r.y + 14, 94, 30), T("sluiten"), Stijl.Knop))
            { Open = false; return; }

            float ry = r.y + 52;
            // Stijl.Tabs moves ry down past the tab row. The labels come from Familiekluis's own
            // texts.
            Tab = Stijl.Tabs(r.x + 16, ref ry, r.xMax - 16,
                new[] { Familiekluis.T("tab_opdrachten"), Familiekluis.T("tab_kluis"), Familiekluis.T("tab_bond") },
                Tab, 28);

            // The message appears only on the orders tab.
            if (!string.IsNullOrEmpty(_melding) && Tab == 0)
            {
                GUI.Label(new Rect(r.x + 20, ry, r.width - 40, 22), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                ry += 26;
            }

            var vak = new Rect(r.x + 10, ry, r.width - 20, r.yMax - ry - 10);

            // Returns before BeginScrollView, so there is no EndScrollView to pair with here.
            if (_data == null)
            {
                GUI.Label(new Rect(vak.x + 10, vak.y + 10, vak.width - 20, 24), T("laden"), Stijl.Tekst);
                return;
            }

            // Content is never shorter than the visible area (minus 4), and it is narrower than
            // the view.
            var binnen = new Rect(0, 0, vak.width - 18, Math.Max(_inhoudHoogte, vak.height - 4));
            _scroll = Aanraak.BeginScrollView(vak, _scroll, binnen);

            float y = 0;
            float breed = binnen.width;

            if (Tab != 0)
            {
                // Tabs 1 and 2 are drawn by Familiekluis, which takes the start y and returns the
                // y below its content.
                y = Tab == 1 ? _kluis.TekenKluis(y, breed) : _kluis.TekenBond(y, breed);
                // BeginScrollView must be closed before this early return, or the GUI layout
                // nesting is left unbalanced.
                GUI.EndScrollView();
                _inhoudHoogte = y + 10;
                return;
            }

            if (!_data.in_clan)
            {
                GUI.Label(new Rect(10, y, breed - 20, 40),
                    T("geen_clan"), Stijl.Tekst);
                y += 44;
            }
            else
            {
                GUI.Label(new Rect(10, y, breed - 20, 36), _data.kan_geven
                    ? T("uitleg_baas", _data.nodig)
                    : T("uitleg_lid"), Stijl.Klein);
                y += 38;
                GUI.Label(new Rect(10, y, breed - 20, 20),
                    T("totalen", Opmaak.Geld(_data.totaal_ontvangen), Opmaak.Geld(_data.totaal_afgedragen)),
                    Stijl.Klein);
                y += 26;
            }

            // Orders for the player are listed whether or not the player is in a clan. Giving and
            // given orders need both membership and kan_geven.
            y = TekenVoorMij(y, breed);
            if (_data.in_clan && _data.kan_geven)
            {
                y = TekenGeven(y, breed);
                y = TekenGegeven(y, breed);
            }
            if (_data.in_clan)
            {
                y = TekenFamilie(y, breed);
            }

            GUI.EndScrollView();
            // A section that grows shows its full scroll height only from the next draw on.
            _inhoudHoogte = y + 10;
        }

        /// Te smal voor een kaart zonder er af te overlappen.
        private static bool Smal(float w) => w < 660;

        private static void Kop(ref float ry, float w, string tekst)
            => Stijl.SectieKop(ref ry, w, tekst);

        private static void Leeg(ref float ry, float w, string tekst)
            => Stijl.LeegRegel(ref ry, w, tekst);

        /// Een rij knoppen vanaf de rechterkant — zo blijft de volgorde staan en
        /// loopt de regel nergens in de kaartnaam.
        private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            // Buttons are placed right to left: each one takes its text width plus 6, then leaves
            // a gap of 6. Example: starting at rechts 500, a button 80 wide sits at 420 to 500 and
            // leaves rechts at 414; the next one, 90 wide, sits at 324 to 414.
            float b = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6;
            rechts -= b;
            // The button is disabled when aan is false or while a post is pending. GUI.enabled is
            // then reset to true, not to its earlier value.
            GUI.enabled = aan && !_bezig;
            bool klik = GUI.Button(new Rect(rechts, y, b, 28), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            rechts -= 6;
            return klik;
        }

        private static string Status(Opdracht o) => o.status switch
        {
            "aangenomen" => "<color=#7fa66a>" + o.status_tekst + "</color>",
            "voorstel"   => "<color=#c9a24f>" + o.status_tekst + "</color>",
            _            => "<color=#9c9488>" + o.status_tekst + "</color>",
        };

        private float TekenVoorMij(float ry, float w)
        {
            Kop(ref ry, w, T("voor_mij"));

            var lijst = _data.voor_mij ?? Array.Empty<Opdracht>();

            if (lijst.Length == 0)
            {
                Leeg(ref ry, w, T("geen_voor_mij"));
                return ry;
            }

            bool smal = Smal(w);
            foreach (var o in lijst)
            {
                // A narrow card is taller (76) so the buttons fit below the text. Open proposals
                // get a brighter background.
                var vak = new Rect(0, ry, w, smal ? 76 : 44);
                Stijl.Vlak(vak, new Color(1, 1, 1, o.status == "voorstel" ? 0.07f : 0.035f));

                // Accepted orders carry the clan label after the text.
                string van = o.status == "aangenomen"
                    ? "  <size=12><color=#c9a24f>" + VoorClanLabel + "</color></size>" : "";
                GUI.Label(new Rect(12, ry + 2, smal ? w - 24 : w - 300, 22),
                    T("regel_voor_mij", o.klus_naam, o.afdracht, o.baas) + van, Stijl.KopRegel);
                GUI.Label(new Rect(12, ry + 22, smal ? w - 24 : w - 300, 18),
                    Status(o) + " · " + T("teller", o.gedaan, Opmaak.Geld(o.afgedragen)), Stijl.KleinRegel);

                // De knoppen staan op een brede kaart naast de tekst, op een
                // smalle eronder.
                float rechts = vak.xMax - 8;
                // Buttons go below the two text lines on a narrow card, and level with the first
                // line on a wide one.
                float ky = ry + (smal ? 42 : 8);
                if (o.status == "voorstel")
                {
                    // Declining is drawn first, so it is the rightmost button, with accepting to
                    // its left.
                    if (KnopRechts(ref rechts, ky, T("weigeren")))
                        Actie($"/api/familia/opdrachten/{o.id}/weigeren");
                    if (KnopRechts(ref rechts, ky, T("aannemen")))
                        Actie($"/api/familia/opdrachten/{o.id}/aannemen");
                }
                else if (o.status == "aangenomen" && KnopRechts(ref rechts, ky, T("stoppen")))
                    Actie($"/api/familia/opdrachten/{o.id}/stoppen");

                ry += vak.height + 4;
            }

            return ry + 8;
        }

        private float TekenGeven(float ry, float w)
        {
            ry += 6;
            Kop(ref ry, w, T("geven"));

            // Only members flagged kan_geven can receive an order. With none, this section shows
            // an empty line and stops.
            var leden = (_data.leden ?? Array.Empty<Lid>()).Where(l => l.kan_geven).ToArray();
            var klussen = _data.klussen ?? Array.Empty<Klus>();

            if (leden.Length == 0)
            {
                Leeg(ref ry, w, T("geen_leden"));
                return ry;
            }

            // If the chosen member is no longer listed, the first one is chosen. The list is not
            // empty here, so the lookup is always valid.
            if (!leden.Any(l => l.id == _kiesLid)) _kiesLid = leden[0].id;

            // Op een smalle kaart krijgt een volle regel elk eigen regel in
            // plaats van de een over de ander heen te lopen.
            bool smal = Smal(w);
            // On a narrow card the chips start at the left edge under their label; on a wide one
            // they start beside it at 120.
            float x0 = smal ? 12 : 120;

            GUI.Label(new Rect(12, ry + 4, 110, 20), T("wie"), Stijl.Klein);
            if (smal) ry += 26;
            float rx = x0;
            foreach (var l in leden)
            {
                float breedte = Stijl.ChipBreedte(l.straatnaam) + 16;
                // Wraps to a new row when a chip would pass w - 10. The first chip of a row never
                // wraps, so a chip wider than the row is still drawn. Example: w 500, rx 420,
                // width 80 gives 500 > 490, so it wraps.
                if (rx + breedte > w - 10 && rx > x0) { rx = x0; ry += 30; }
                if (Stijl.ChipKnop(new Rect(rx, ry, breedte, 26), l.straatnaam, _kiesLid == l.id))
                    _kiesLid = l.id;
                rx += breedte + 6;
            }
            ry += 34;

            GUI.Label(new Rect(12, ry + 4, 110, 20), T("welke"), Stijl.Klein);
            if (smal) ry += 26;
            if (klussen.Length == 0)
            {
                float max = w - x0 - 10;
                float h = Mathf.Max(36, Stijl.Klein.CalcHeight(
                    new GUIContent(T("geen_klussen", _data.nodig)), max));
                GUI.Label(new Rect(x0, ry + 4, max, h),
                    "<color=#9c9488>" + T("geen_klussen", _data.nodig) + "</color>", Stijl.Klein);
                return ry + h + 8;
            }

            // Keeps the chosen job only if it is still listed and allowed. Otherwise it takes the
            // first allowed job, or "" when none is allowed, and "" disables the give button.
            if (!klussen.Any(k => k.id == _kiesKlus && k.kan)) _kiesKlus = klussen.FirstOrDefault(k => k.kan)?.id ?? "";

            // Chips, geen vaste kolommen. De breedte komt uit Stijl.ChipBreedte,
            // dus de omranding sluit om de tekst op elke taal.
            rx = x0;
            foreach (var k in klussen)
            {
                string naam = k.kan ? k.naam : k.naam + " (" + T("zelf", k.zelf, k.nodig) + ")";
                // Capped at the row width, so one long name cannot run past the card.
                float breedte = Mathf.Min(Stijl.ChipBreedte(naam) + 16, w - x0 - 10);
                if (rx + breedte > w - 10 && rx > x0) { rx = x0; ry += 30; }
                // Jobs the player may not hand out yet are drawn as disabled chips.
                GUI.enabled = k.kan;
                if (Stijl.ChipKnop(new Rect(rx, ry, breedte, 26), naam, _kiesKlus == k.id))
                    _kiesKlus = k.id;
                GUI.enabled = true;
                rx += breedte + 6;
            }
            ry += 34;

            // Also catches the -1 start value. Example: min 10, max 50, standaard 60 clamps to 50.
            if (_afdracht < _data.afdracht_min || _afdracht > _data.afdracht_max)
                _afdracht = Mathf.Clamp(_data.afdracht_standaard, _data.afdracht_min, _data.afdracht_max);
            // pct is read before the slider is drawn, so the label and a click on give in the same
            // draw both use the value from before any move in this draw.
            int pct = Mathf.RoundToInt(_afdracht);
            GUI.Label(new Rect(12, ry + 4, 160, 20), T("afdracht", pct), Stijl.Klein);
            // Rounding keeps the slider on whole percentages.
            _afdracht = Mathf.Round(GUI.HorizontalSlider(new Rect(180, ry + 10, smal ? w - 192 : 260, 16),
                _afdracht, _data.afdracht_min, _data.afdracht_max));
            string geefTekst = T("geef");

            if (smal) ry += 34;
            // Needs a job. A member is always chosen here because the member list was checked to
            // be non-empty.
            GUI.enabled = !_bezig && !string.IsNullOrEmpty(_kiesKlus);
            if (GUI.Button(new Rect(smal ? w - 10 - Stijl.KnopBreedte(geefTekst) : 460, ry,
                Stijl.KnopBreedte(geefTekst), 30), geefTekst, Stijl.Knop))
            {
                Actie("/api/familia/opdrachten", new OpdrachtBody
                {
                    lid_id = _kiesLid, klus = _kiesKlus, afdracht = pct,
                });
            }
            GUI.enabled = true;

            return ry + 42;
        }

        private float TekenGegeven(float ry, float w)
        {
            Kop(ref ry, w, T("gegeven"));

            var lijst = _data.gegeven ?? Array.Empty<Opdracht>();

            if (lijst.Length == 0)
            {
                Leeg(ref ry, w, T("geen_gegeven"));
                return ry;
            }

            foreach (var o in lijst)
            {
                var vak = new Rect(0, ry, w, 44);
                Stijl.Vlak(vak, new Color(1, 1, 1, 0.035f));

                GUI.Label(new Rect(12, ry + 2, w - 200, 22),
                    T("regel_gegeven", o.lid, o.klus_naam, o.afdracht), Stijl.KopRegel);
                GUI.Label(new Rect(12, ry + 22, w - 200, 18),
                    Status(o) + " · " + T("teller", o.gedaan, Opmaak.Geld(o.afgedragen)), Stijl.KleinRegel);

                float rechts = vak.xMax - 8;
                // Only proposals and accepted orders can be stopped. Other statuses are listed
                // without a button.
                if (o.status == "voorstel" || o.status == "aangenomen")
                    if (KnopRechts(ref rechts, ry + 8, T("stoppen"))) Actie($"/api/familia/opdrachten/{o.id}/stoppen");

                // Fixed 48 per card (a height of 44 plus 4), since given orders have no narrow
                // layout.
                ry += 48;
            }

            return ry + 8;
        }

        private float TekenFamilie(float ry, float w)
        {
            Kop(ref ry, w, T("familie"));

            var leden = _data.leden ?? Array.Empty<Lid>();

            // Op een smalle kaart komen de getallen onder de naam in plaats
            // van ernaast.
            bool smal = Smal(w);
            // Alternating background shading by index makes the rows easy to tell apart.
            for (int i = 0; i < leden.Length; i++)
            {
                var l = leden[i];
                var vak = new Rect(0, ry, w, smal ? 62 : 44);
                Stijl.Vlak(vak, new Color(1, 1, 1, i % 2 == 0 ? 0.045f : 0.025f));

                string naam = l.ik ? "<color=#e3c27a>" + l.straatnaam + "</color>" : l.straatnaam;
                float breedte = smal ? w - 24 : w * 0.55f;
                GUI.Label(new Rect(12, ry + 2, breedte, 22),
                    naam + "  <size=12><color=#c9a24f>" + T("rol_" + l.rol) + "</color></size>", Stijl.KopRegel);

                // An empty or null werkt_voor shows the "no orders" text instead of a boss name.
                string sub = string.IsNullOrEmpty(l.werkt_voor) ? T("werkt_voor_niemand") : T("werkt_voor", l.werkt_voor);
                GUI.Label(new Rect(12, ry + 22, breedte, 18), sub, Stijl.KleinRegel);

                string uit = T("lid_getallen", l.gedaan, Opmaak.Geld(l.afgedragen), Opmaak.Geld(l.ontvangen));
                // On a narrow card the numbers get a third line, which is why that card is 62
                // high.
                if (smal)
                    GUI.Label(new Rect(12, ry + 40, w - 24, 18), uit, Stijl.KleinRegel);
                else
                    GUI.Label(new Rect(w * 0.55f, ry + 12, w * 0.45f - 12, 20), uit, Stijl.KleinRechts);

                ry += vak.height + 4;
            }

            return ry + 8;
        }

        /// <summary>
        /// Dutch texts. The keys must match EnTeksten, and placeholder indices must match the
        /// values passed to T at each call. Sleutels exposes both key sets for a test.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["familia"] = "Familia", ["sluiten"] = "Sluiten", ["laden"] = "Laden ...",
            ["geen_clan"] = "Je zit niet in een clan. Richt er een op of word uitgenodigd (Vrienden en clan).",
            ["uitleg_baas"] = "Geef een clanlid een klus die je zelf {0} keer gelukt is. Doet hij die klus, dan draagt hij een deel van de buit aan jou af.",
            ["uitleg_lid"] = "Je baas of een luitenant kan je werk geven. Neem je het aan, dan draag je bij elke gelukte keer een deel af en krijg je extra ervaring.",
            ["voor_mij"] = "OPDRACHTEN VOOR JOU", ["geen_voor_mij"] = "Nog geen opdrachten van je clan.",
            ["geven"] = "OPDRACHT GEVEN", ["wie"] = "Aan wie", ["welke"] = "Welke klus",
            ["afdracht"] = "Afdracht: {0}%", ["geen_leden"] = "Niemand in je clan staat onder jou.",
            ["geen_klussen"] = "Doe eerst zelf straat- en wijkklussen; na {0} keer gelukt kun je ze uitbesteden.",
            ["zelf"] = "{0}/{1}", ["geef"] = "Geven",
            ["gegeven"] = "JOUW OPDRACHTEN", ["geen_gegeven"] = "Je hebt nog niemand werk gegeven.",
            ["familie"] = "DE FAMILIA",
            ["aannemen"] = "Aannemen", ["weigeren"] = "Weigeren", ["stoppen"] = "Stoppen",
            ["regel_voor_mij"] = "{0} · {1}% naar {2}", ["regel_gegeven"] = "{0} · {1} · {2}%",
            ["teller"] = "{0}× gedaan · {1} afgedragen",
            ["werkt_voor"] = "werkt voor {0}", ["werkt_voor_niemand"] = "geen opdrachten",
            ["lid_getallen"] = "{0}× · afgedragen {1} · ontvangen {2}",
            ["totalen"] = "Ontvangen: {0} · afgedragen: {1}",
            ["rol_baas"] = "baas", ["rol_luitenant"] = "luitenant", ["rol_lid"] = "lid",
            ["voor_clan"] = "Voor je clan",
        };

        /// <summary>
        /// English texts, with the same keys and placeholders as the Dutch table.
        /// </summary>
        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["familia"] = "Familia", ["sluiten"] = "Close", ["laden"] = "Loading ...",
            ["geen_clan"] = "You are not in a clan. Found one or get invited (Friends and clan).",
            ["uitleg_baas"] = "Give a clan member a job you pulled off yourself {0} times. When they do it, they pay you part of the loot.",
            ["uitleg_lid"] = "Your boss or a lieutenant can give you work. If you accept, you pay a cut every time it succeeds and earn extra experience.",
            ["voor_mij"] = "ORDERS FOR YOU", ["geen_voor_mij"] = "No orders from your clan yet.",
            ["geven"] = "GIVE AN ORDER", ["wie"] = "To whom", ["welke"] = "Which job",
            ["afdracht"] = "Cut: {0}%", ["geen_leden"] = "Nobody in your clan ranks below you.",
            ["geen_klussen"] = "First do street and district jobs yourself; after {0} successes you can hand them out.",
            ["zelf"] = "{0}/{1}", ["geef"] = "Give",
            ["gegeven"] = "YOUR ORDERS", ["geen_gegeven"] = "You haven't given anyone work yet.",
            ["familie"] = "THE FAMILIA",
            ["aannemen"] = "Accept", ["weigeren"] = "Decline", ["stoppen"] = "Stop",
            ["regel_voor_mij"] = "{0} · {1}% to {2}", ["regel_gegeven"] = "{0} · {1} · {2}%",
            ["teller"] = "{0}× done · {1} paid",
            ["werkt_voor"] = "works for {0}", ["werkt_voor_niemand"] = "no orders",
            ["lid_getallen"] = "{0}× · paid {1} · received {2}",
            ["totalen"] = "Received: {0} · paid: {1}",
            ["rol_baas"] = "boss", ["rol_luitenant"] = "lieutenant", ["rol_lid"] = "member",
            ["voor_clan"] = "For your clan",
        };
    }
}
