/*
 * Draws the laundering screen with IMGUI and sends the player's choices to the server. Openen
 * fetches the whole state into _data. While Open, Teken redraws from that state on each call,
 * refetches once it is more than 15 seconds old, and lays out four sections; each section takes a
 * y position and returns the next one. Each action button posts through Actie, which blocks
 * further posts until the reply or error arrives and then replaces _data with the reply. The
 * nested serializable classes describe that reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui {
    public sealed class Witwasscherm {
        const float Verversen = 15f;

        /// <summary>
        /// Uses the Dutch table when Taal.Huidig is "nl" and the English one otherwise. A key
        /// missing from the chosen table is returned as is and shows raw on screen.
        /// </summary>
        static string T(string sleutel)
            => (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out var t) ? Opmaak.Tijdwoorden(t) : sleutel;
        /// <summary>
        /// string.Format runs on the looked-up template after Opmaak.Tijdwoorden has processed it.
        /// </summary>
        static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

        // Les clés de traduction.
        public static IEnumerable<string> Sleutels(bool nl) => (nl ? NlTeksten : EnTeksten).Keys;

        readonly Api _api;
        /// <summary>
        /// Every request coroutine is started through this; the screen starts none itself.
        /// </summary>
        readonly Func<IEnumerator, Coroutine> _start;
        /// <summary>
        /// Invoked after each successful post, not after the periodic fetch.
        /// </summary>
        public Action Vernieuwen;
        /// <summary>
        /// Last server reply. While it is null, only the header, message and loading line are
        /// drawn.
        /// </summary>
        Antwoord _data;
        /// <summary>
        /// True while a post is in flight. It disables every button drawn through Knop, makes Actie
        /// drop clicks and holds back the periodic refetch. It is cleared by the post's reply or by
        /// Fout.
        /// </summary>
        bool _bezig;

        Vector2 _scroll;
        public bool Open { get; private set; }
        /// <summary>
        /// Message from the last post reply or error text from the last failed request. Openen
        /// clears it.
        /// </summary>
        string _melding = "";
        float _opgehaald = -100f;
        int _deel = 2;                     // index in Delen: 25% / 50% / alles
        /// <summary>
        /// Content height measured at the end of the previous Teken. The scroll range follows
        /// content changes one call late, and 900 is only the first guess.
        /// </summary>
        float _inhoudHoogte = 900f;

        public Witwasscherm(Api api, Func<IEnumerator, Coroutine> start) {
            _api = api;
            _start = start;
        }

        public void Openen() { Open = true; _melding = ""; Laad(); }
        public void Sluit() => Open = false;

        void Laad() {
            // The timestamp is taken when the request starts, so the 15-second interval counts
            // from the request. A fetch does not set _bezig, so it can overlap a post.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Antwoord>("/api/witwassen", a => _data = a, Fout));
        }

        /// <summary>
        /// Shared by fetches and posts; clearing _bezig here re-enables the buttons after a failed
        /// post.
        /// </summary>
        void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        void Actie(string pad, object body = null) {
            if (_bezig)
                return;
            _bezig = true;
            _start(_api.Post<Antwoord>(pad, body, a => {
                _bezig = false;
                _data = a;
                // A null reply also sets _data to null, which puts the screen back on its loading
                // line until the next fetch.
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        // ------------------------------------------------------------------
        //  Tekenen
        // ------------------------------------------------------------------

        public void Teken(float breedte) {
            if (!Open)
                return;
            // Herladen enkel als de gegevens oud worden.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig)
                Laad();

            Stijl.Verduister(breedte);
            // The window is at most 960 wide and leaves 10 pixels on each side of narrower
            // screens.
            float w = Mathf.Min(960f, breedte - 20f);
            var vak = Stijl.VensterVak(breedte, w, "witwassen");
            Stijl.PaneelVlak(vak, Stijl.PaneelVol);

            // Titel en terugknop op een vaste rij; de rest scrolt.
            GUI.Label(new Rect(vak.x + 20f, vak.y + 12f, vak.width - 160f, 32f), T("titel"), Stijl.Titel);
            GUI.Label(new Rect(vak.x + 20f, vak.y + 40f, vak.width - 160f, 18f), "<i>" + T("motto") + "</i>", Stijl.Klein);
            // Returning at once skips the rest of this call's drawing after the window closes.
            if (GUI.Button(new Rect(vak.xMax - 110f, vak.y + 14f, 94f, 30f), T("terug"), Stijl.Knop)) {
                Open = false;
                return;
            }

            float ry = vak.y + 64f;
            if (!string.IsNullOrEmpty(_melding)) {
                // The message wraps to the panel width with a floor of 22 pixels, and the scroll
                // area starts below it.
                float h = Mathf.Max(22f, Stijl.Tekst.CalcHeight(new GUIContent(_melding), vak.width - 40f));
                GUI.Label(new Rect(vak.x + 20f, ry, vak.width - 40f, h), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                ry += h + 4f;
            }
            var gebied = new Rect(vak.x + 10f, ry, vak.width - 20f, vak.yMax - ry - 10f);

            // This return comes before BeginScrollView, so no EndScrollView is owed.
            if (_data == null) {
                GUI.Label(new Rect(gebied.x + 10f, gebied.y + 10f, gebied.width - 20f, 24f), T("laden"), Stijl.Tekst);
                return;
            }

            // 18 pixels are kept for the scrollbar. The height is never less than the visible
            // area, so short content does not scroll.
            var inhoud = new Rect(0f, 0f, gebied.width - 18f, Math.Max(_inhoudHoogte, gebied.height - 4f));
            _scroll = Aanraak.BeginScrollView(gebied, _scroll, inhoud);
            float bw = inhoud.width;

            // Bovenste vlak: wat je NU draagt.
            float regelY = 4f;
            GUI.Label(new Rect(10f, regelY, bw - 20f, 22f),
                T("geld", Opmaak.Geld(_data.geld), "<color=#e3c27a>" + Opmaak.Geld(_data.wit) + "</color>"),
                Stijl.Kop);
            regelY += 32f;
            // Each section draws at the y it receives and returns where the next begins; the final
            // value becomes the stored content height.
            regelY = TekenFiscus(regelY, bw);
            regelY = TekenKanalen(regelY, bw);
            regelY = TekenGeldhuis(regelY, bw);
            regelY = TekenMarkt(regelY, bw);

            GUI.EndScrollView();
            _inhoudHoogte = regelY + 10f;
        }

        /// <summary>
        /// Wraps the text across the width minus x and a 12-pixel right margin, at least 18 high.
        /// Returns the y below it with a 2-pixel gap.
        /// </summary>
        float Regel(float ry, float w, string tekst, GUIStyle stijl = null, float x = 12f) {
            stijl ??= Stijl.Klein;
            float h = Mathf.Max(18f, stijl.CalcHeight(new GUIContent(tekst), w - x - 12f));
            GUI.Label(new Rect(x, ry, w - x - 12f, h), tekst, stijl);
            return ry + h + 2f;
        }

        // Knop met breedte naar de inhoud. `x` loopt door: meerdere knoppen naast
        // elkaar, de volgende begint achter de vorige.
        bool Knop(ref float x, float y, string tekst, bool aan = true) {
            float w = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            // Disabled when the caller says so or while a post is pending. Afterwards GUI.enabled
            // is set back to true, not to its earlier value.
            GUI.enabled = aan && !_bezig;
            bool gedrukt = GUI.Button(new Rect(x, y, w, 28f), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            x += w + 6f;
            return gedrukt;
        }

        float TekenFiscus(float ry, float w) {
            Stijl.SectieKop(ref ry, w, T("fiscus"));
            var f = _data.fiscus;
            if (f == null)
                return ry;

            ry = Regel(ry, w, T("vermogen", Opmaak.Geld(f.vermogen), Opmaak.Geld(f.verklaard)));

            // This colour rule is shared with the bar: green when nothing is unexplained, gold
            // when the weekly chance is under 2, red otherwise.
            string meterKleur = f.onverklaard <= 0 ? "#7fa66a" : f.kans_week < 2f ? "#c9a24f" : "#c8553d";
            ry = Regel(ry, w, "<color=" + meterKleur + ">" +
                (f.onverklaard > 0 ? T("onverklaard", Opmaak.Geld(f.onverklaard)) : T("schoon")) + "</color>", Stijl.KopRegel);
            Stijl.Balk(new Rect(12f, ry + 2f, w - 24f, 8f), f.meter, f.onverklaard <= 0 ? Stijl.Groen : f.kans_week < 2f ? Stijl.Goud : Stijl.Rood);
            ry += 16f;

            // While the unexplained amount is below the threshold, the threshold message replaces
            // the chance line.
            ry = Regel(ry, w, f.onverklaard < f.drempel
                ? T("onder_drempel", Opmaak.Geld(f.drempel))
                : T("kans", Opmaak.Getal1(f.kans_week), Opmaak.Getal(f.kans_ronde)));
            if (f.afscherming > 0)
                ry = Regel(ry, w, T("lagen", f.afscherming), Stijl.KleinRegel);
            foreach (string woord in f.factoren ?? Array.Empty<string>())
                ry = Regel(ry, w, "· " + woord, Stijl.KleinRegel, 24f);
            if (f.kluis > 0)
                ry = Regel(ry, w, T("kluis", Opmaak.Geld(f.kluis)), Stijl.KleinRegel);
            if (!string.IsNullOrEmpty(f.laatste))
                ry = Regel(ry, w, "<color=#9c9488>" + f.laatste + "</color>", Stijl.KleinRegel);

            // Het onderzoek, met de knoppen op een eigen regel.
            var o = f.onderzoek;
            if (o != null && o.actief) {
                ry += 6f;
                float x = 12f;
                float y = ry + 4f;
                // The tinted background has a fixed height of 112 and does not grow with the text
                // above the buttons.
                Stijl.Vlak(new Rect(0f, y - 4f, w, 112f), new Color(0.78f, 0.33f, 0.24f, 0.12f));
                y = Regel(y, w, "<color=#c8553d>" + T("onderzoek", o.over, Opmaak.Duur(o.uur * 3600L)) + "</color>", Stijl.KopRegel);
                y = Regel(y, w, T("gevonden", Opmaak.Geld(o.gevonden), o.beslagkans, Opmaak.Geld(o.naheffing)));
                if (o.boekhouder)
                    y = Regel(y, w, "<color=#7fa66a>" + T("fiscalist_aan") + "</color>", Stijl.KleinRegel);
                if (!string.IsNullOrEmpty(o.afkoop_reden))
                    y = Regel(y, w, "<color=#9c9488>" + o.afkoop_reden + "</color>", Stijl.KleinRegel);
                if (Knop(ref x, y + 2f, T("afkopen", Opmaak.Geld(o.afkoop_prijs), o.afkoop_kans), o.afkoop_kan))
                    Actie("/api/witwassen/onderzoek/afkopen");
                if (Knop(ref x, y + 2f, T("fiscalist", Opmaak.Geld(o.boekhouder_prijs)) + (o.korting ? T("korting") : ""), o.boekhouder_kan))
                    Actie("/api/witwassen/onderzoek/boekhouder");
                // The sit-out button is disabled once the server lists "uitzitten" among the
                // choices. A null list counts as empty.
                bool uitzitten = Array.IndexOf(o.keuzes ?? Array.Empty<string>(), "uitzitten") >= 0;
                if (Knop(ref x, y + 2f, T("uitzitten"), !uitzitten))
                    Actie("/api/witwassen/onderzoek/uitzitten");
                y += 36f;
                float h = y - ry;
                ry += h + 4f;
            }

            return ry + 10f;
        }

        /// <summary>
        /// Fractions behind the percentage chips and behind Bedrag.
        /// </summary>
        static readonly float[] Delen = { 0.25f, 0.5f, 1f };

        void Delenkiezer(ref float ry) {
            float x = 12f;
            for (int i = 0; i < Delen.Length; i++) {
                string tekst = $"{(int)Math.Round(Delen[i] * 100f)}%";
                float cw = Stijl.ChipBreedte(tekst) + 12f;
                // The chosen index lasts between calls and sets the amounts for every channel and
                // for every market purchase at once.
                if (Stijl.ChipKnop(new Rect(x, ry, cw, 26f), tekst, _deel == i))
                    _deel = i;
                x += cw + 6f;
            }
            ry += 32f;
        }

        // Het gekozen deel van wat het kanaal of de markt nog aankan en wat je
        // draagt, maar nooit minder dan het minimum.
        long Bedrag(long ruimte) => Math.Max(_data.minimum, (long)(Math.Min(ruimte, _data.geld) * Delen[_deel]));

        // ------------------------------------------------------------------ §kanaal

        float TekenKanalen(float ry, float w) {
            Stijl.SectieKop(ref ry, w, T("kanalen"));
            Delenkiezer(ref ry);

            foreach (var kanaal in _data.kanalen ?? Array.Empty<Kanaal>()) {
                float x = 12f;
                // Example of Bedrag: with 10,000 cash, room of 4,000 and 50% chosen, the amount is
                // 2,000. With a minimum of 2,500 it becomes 2,500, even above that share. The cast
                // truncates any fraction.
                long bedrag = Bedrag(kanaal.ruimte);
                string naam = kanaal.kan ? kanaal.naam : "<color=#9c9488>" + kanaal.naam + "</color>";
                ry = Regel(ry + 4f, w, naam, Stijl.KopRegel);
                ry = Regel(ry, w, T("ruimte", Opmaak.Geld(kanaal.ruimte), Opmaak.Geld(kanaal.capaciteit)) + "  ·  " + T("kosten", kanaal.kosten, kanaal.dekking), Stijl.KleinRegel);
                ry = Regel(ry, w, "<color=#c9a24f>" + kanaal.risico + "</color>", Stijl.KleinRegel);
                ry = Regel(ry, w, "<i>" + kanaal.uitleg + "</i>", Stijl.KleinRegel);
                if (!string.IsNullOrEmpty(kanaal.reden))
                    ry = Regel(ry, w, "<color=#c8553d>" + kanaal.reden + "</color>", Stijl.KleinRegel);
                // Posts the amount computed for this call, the same one shown on the button. When
                // kan is false, the name is greyed and the button is disabled.
                if (Knop(ref x, ry + 2f, T("was_knop", Opmaak.Geld(bedrag)), kanaal.kan))
                    Actie("/api/witwassen/kanaal/" + kanaal.id, new BedragBody { bedrag = bedrag });
                ry += 36f;
                Stijl.Vlak(new Rect(0f, ry - 2f, w, 1f), Stijl.Rand);
                ry += 4f;
            }
            return ry + 8f;
        }

        // ------------------------------------------------------------------ §geldhuis

        float TekenGeldhuis(float ry, float w) {
            Stijl.SectieKop(ref ry, w, T("geldhuis"));
            var g = _data.geldhuis;
            if (g == null)
                return ry;

            ry = Regel(ry, w, T("geldhuis_regel", g.niveau, g.max, g.panden, Opmaak.Geld(g.capaciteit), g.verlies));
            if (!string.IsNullOrEmpty(g.reden))
                ry = Regel(ry, w, "<color=#c8553d>" + g.reden + "</color>", Stijl.KleinRegel);
            // At the last level the section ends with the completion line and shows no expand
            // button.
            if (g.niveau >= g.max)
                return Regel(ry, w, T("geldhuis_vol"), Stijl.KleinRegel) + 8f;

            float x = 12f;
            // Enabled only when the server allows it and cash plus clean money together cover the
            // price.
            if (Knop(ref x, ry + 2f, T("uitbouwen", Opmaak.Geld(g.prijs)), g.kan && _data.geld + _data.wit >= g.prijs))
                Actie("/api/witwassen/geldhuis/uitbouwen");
            return ry + 44f;
        }

        // ------------------------------------------------------------------ §markt

        float TekenMarkt(float ry, float w) {
            Stijl.SectieKop(ref ry, w, T("markt"));

            foreach (var markt in _data.markt ?? Array.Empty<Markt>()) {
                // A zero or positive trend is green with an explicit plus sign; a negative one is
                // red and keeps its own minus sign.
                string trend = markt.trend >= 0f ? "<color=#7fa66a>+" + Opmaak.Getal1(markt.trend) + "%</color>" : "<color=#c8553d>" + Opmaak.Getal1(markt.trend) + "%</color>";
                string naam = markt.kan ? markt.naam : "<color=#9c9488>" + markt.naam + "</color>";
                ry = Regel(ry + 4f, w, naam + "  <size=13>" + T("koers", Opmaak.Geld(markt.koers), markt.eenheid) + " " + trend + "</size>", Stijl.KopRegel);
                ry = Regel(ry, w, T("markt_kosten", markt.aankoop, markt.verkoop) + (markt.nep > 0f ? T("nep", Opmaak.Getal1(markt.nep)) : ""), Stijl.KleinRegel);
                ry = Regel(ry, w, "<i>" + markt.uitleg + "</i>", Stijl.KleinRegel);
                if (markt.eenheden > 0f)
                    ry = Regel(ry, w, T("bezit", Opmaak.Getal(markt.eenheden), markt.eenheid, Opmaak.Geld(markt.waarde), Opmaak.Geld(markt.inleg)), Stijl.KleinRegel);
                if (markt.wachten > 0 && markt.eenheden > 0f)
                    ry = Regel(ry, w, "<color=#9c9488>" + T("wachten", Opmaak.Rondes(markt.wachten)) + "</color>", Stijl.KleinRegel);
                if (!string.IsNullOrEmpty(markt.reden))
                    ry = Regel(ry, w, "<color=#c8553d>" + markt.reden + "</color>", Stijl.KleinRegel);

                float x = 12f;
                // Purchases use the buy room as the cap for Bedrag.
                long bedrag = Bedrag(markt.ruimte_koop);
                // Buying also needs both the buy room and the cash to reach the minimum.
                if (Knop(ref x, ry + 2f, T("kopen", Opmaak.Geld(bedrag)), markt.kan && markt.ruimte_koop >= _data.minimum && _data.geld >= _data.minimum))
                    Actie("/api/witwassen/markt/" + markt.id + "/kopen", new BedragBody { bedrag = bedrag });
                // Selling needs units held and no waiting left. The sell posts send a share of the
                // holding (0.5 or 1), not an amount, regardless of the chosen chip.
                bool mag = markt.eenheden > 0f && markt.wachten <= 0;
                if (Knop(ref x, ry + 2f, T("verkopen", T("helft")), mag))
                    Actie("/api/witwassen/markt/" + markt.id + "/verkopen", new DeelBody { deel = 0.5f });
                if (Knop(ref x, ry + 2f, T("verkopen", T("alles")), mag))
                    Actie("/api/witwassen/markt/" + markt.id + "/verkopen", new DeelBody { deel = 1f });
                ry += 36f;
                Stijl.Vlak(new Rect(0f, ry - 2f, w, 1f), Stijl.Rand);
                ry += 4f;
            }
            return ry + 8f;
        }

        // ------------------------------------------------------------------
        //  Teksten
        // ------------------------------------------------------------------

        static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string> {
            ["titel"] = "Witwassen",
            ["terug"] = "Terug",
            ["laden"] = "Laden ...",
            ["motto"] = "Niet je misdaad, maar je geld verraadt je.",
            ["geld"] = "Cash {0}  ·  wit {1}",
            ["fiscus"] = "DE FISCALE OPSPORING",
            ["vermogen"] = "Vermogen dat ze zien {0}  ·  verklaard {1}",
            ["onverklaard"] = "Onverklaard: {0}",
            ["schoon"] = "Alles wat ze zien, kun je uitleggen.",
            ["kans"] = "Kans op een onderzoek: {0}% per week ({1}% %PR%)",
            ["onder_drempel"] = "Onder {0} onverklaard begint de fiscus niet.",
            ["lagen"] = "Je lagen schermen {0}% af.",
            ["kluis"] = "In je kluis (telt niet mee): {0}",
            ["onderzoek"] = "FISCAAL ONDERZOEK  ·  nog {1}",
            ["gevonden"] = "Ze vonden {0} die je niet kunt verklaren. Kans op beslag {1}%, anders een naheffing van ±{2}.",
            ["afkopen"] = "Afkopen {0} ({1}%)",
            ["fiscalist"] = "Fiscalist {0}",
            ["uitzitten"] = "Uitzitten",
            ["fiscalist_aan"] = "Een fiscalist zet je boeken recht.",
            ["korting"] = " (korting: je boekhouder)",
            ["kanalen"] = "KANALEN",
            ["ruimte"] = "Nu nog {0} van {1} (%PR%)",
            ["kosten"] = "{0}% kosten  ·  {1}% verklaard",
            ["was_knop"] = "Was {0}",
            ["geldhuis"] = "JE GELDHUIS",
            ["geldhuis_regel"] = "Niveau {0} van {1}  ·  {2} panden  ·  {3} %PR%  ·  {4}% verlies",
            ["uitbouwen"] = "Uitbouwen {0}",
            ["geldhuis_vol"] = "Je geldhuis is af.",
            ["markt"] = "GOUD EN KUNST",
            ["koers"] = "{0} per {1}",
            ["bezit"] = "Je hebt {0} {1} ({2}, ingelegd {3})",
            ["markt_kosten"] = "{0}% bij kopen  ·  {1}% bij verkopen",
            ["nep"] = "  ·  {0}% kans op een vals stuk",
            ["kopen"] = "Koop {0}",
            ["verkopen"] = "Verkoop {0}",
            ["wachten"] = "Nog {0} wachten voor je verkoopt.",
            ["helft"] = "de helft",
            ["alles"] = "alles",
        };

        /// <summary>
        /// Keys here mirror the Dutch table, because a key missing from the active table shows raw.
        /// {n} placeholders are filled by string.Format in T. %PR% is not a format placeholder and
        /// is passed to Opmaak.Tijdwoorden as is.
        /// </summary>
        static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string> {
            ["titel"] = "Laundering",
            ["terug"] = "Back",
            ["laden"] = "Loading ...",
            ["motto"] = "It's not your crimes that give you away, it's your money.",
            ["geld"] = "Cash {0}  ·  clean {1}",
            ["fiscus"] = "THE TAX INVESTIGATION",
            ["vermogen"] = "Wealth they see {0}  ·  explained {1}",
            ["onverklaard"] = "Unexplained: {0}",
            ["schoon"] = "Everything they see, you can explain.",
            ["kans"] = "Chance of an investigation: {0}% a week ({1}% %PR%)",
            ["onder_drempel"] = "Below {0} unexplained the taxman doesn't start.",
            ["lagen"] = "Your layers shield {0}%.",
            ["kluis"] = "In your vault (doesn't count): {0}",
            ["onderzoek"] = "TAX INVESTIGATION  ·  {1} left",
            ["gevonden"] = "They found {0} you can't explain. Chance of seizure {1}%, otherwise back taxes of ±{2}.",
            ["afkopen"] = "Buy off {0} ({1}%)",
            ["fiscalist"] = "Tax adviser {0}",
            ["uitzitten"] = "Sit it out",
            ["fiscalist_aan"] = "A tax adviser puts your books straight.",
            ["korting"] = " (discount: your accountant)",
            ["kanalen"] = "CHANNELS",
            ["ruimte"] = "Now {0} of {1} left (%PR%)",
            ["kosten"] = "{0}% fees  ·  {1}% explained",
            ["was_knop"] = "Launder {0}",
            ["geldhuis"] = "YOUR COUNTING HOUSE",
            ["geldhuis_regel"] = "Level {0} of {1}  ·  {2} businesses  ·  {3} %PR%  ·  {4}% loss",
            ["uitbouwen"] = "Expand {0}",
            ["geldhuis_vol"] = "Your counting house is complete.",
            ["markt"] = "GOLD AND ART",
            ["koers"] = "{0} per {1}",
            ["bezit"] = "You hold {0} {1} ({2}, invested {3})",
            ["markt_kosten"] = "{0}% when buying  ·  {1}% when selling",
            ["nep"] = "  ·  {0}% chance of a fake",
            ["kopen"] = "Buy {0}",
            ["verkopen"] = "Sell {0}",
            ["wachten"] = "Wait {0} more before you sell.",
            ["helft"] = "half",
            ["alles"] = "all",
        };

        // ------------------------------------------------------------------
        //  Antwoord van de server
        // ------------------------------------------------------------------

        [Serializable]
        public class Kanaal {
            /// <summary>
            /// id completes the post path, kan enables the launder button, and a non-empty reden is
            /// shown in red.
            /// </summary>
            public string id, naam, uitleg, stap;
            /// <summary>
            /// ruimte is the cap passed to Bedrag and is shown against capaciteit.
            /// </summary>
            public long capaciteit, ruimte;
            public int kosten, dekking;
            public string risico;
            public bool kan;
            public string reden;
        }

        [Serializable]
        public class Geldhuis {
            /// <summary>
            /// When niveau reaches max, the expand button is replaced by the completion line.
            /// </summary>
            public int niveau, max, panden;
            public long capaciteit, prijs;
            public int verlies;
            public bool kan;
            public string reden;
        }

        [Serializable]
        public class Markt {
            /// <summary>
            /// id is inserted into both the buy and sell paths.
            /// </summary>
            public string id, naam, eenheid, uitleg;
            public long koers;
            public float trend;
            /// <summary>
            /// A value above zero shows the holdings line and allows selling.
            /// </summary>
            public float eenheden;
            public long waarde, inleg;
            /// <summary>
            /// ruimte_koop caps purchase amounts and must reach the minimum before the buy button
            /// is enabled.
            /// </summary>
            public long ruimte_koop, ruimte_verkoop;
            public int aankoop, verkoop;
            public float nep;         // % kans op een vals stuk
            /// <summary>
            /// A positive wachten disables both sell buttons.
            /// </summary>
            public int dekking, wachten;
            public bool kan;
            public string reden;
        }

        [Serializable]
        public class Onderzoek {
            /// <summary>
            /// The investigation box is drawn only when this object exists and actief is true.
            /// </summary>
            public bool actief;
            /// <summary>
            /// uur is multiplied by 3600 before it is passed to Opmaak.Duur.
            /// </summary>
            public int over, uur;
            public long gevonden;
            public bool boekhouder;
            public string[] keuzes;
            public int beslagkans;
            public long naheffing, afkoop_prijs;
            public int afkoop_kans;
            public bool afkoop_kan;
            public string afkoop_reden;
            public long boekhouder_prijs;
            public bool boekhouder_kan, korting;
        }

        [Serializable]
        public class Fiscus {
            public long vermogen, verklaard, onverklaard;
            /// <summary>
            /// Fill level passed to Stijl.Balk.
            /// </summary>
            public float meter;
            public int afscherming, lagen;
            public long drempel;
            /// <summary>
            /// kans_week is shown with one decimal and also picks the colour: under 2 is gold,
            /// otherwise red while anything is unexplained.
            /// </summary>
            public float kans_week, kans_ronde;
            public int max_week, meldingen;
            public string[] factoren;
            public Onderzoek onderzoek;
            public string laatste;
            public long kluis;
        }

        [Serializable]
        public class Antwoord {
            /// <summary>
            /// geld caps every amount and is checked against the minimum; wit is added to it only
            /// for the expand check.
            /// </summary>
            public long geld, wit;
            public int rank_nr;
            public double nu;
            public int ronde_uur;
            /// <summary>
            /// Floor for every amount Bedrag returns, and the threshold for the buy button.
            /// </summary>
            public long minimum;
            public Kanaal[] kanalen;
            public Geldhuis geldhuis;
            public Markt[] markt;
            public Fiscus fiscus;
            /// <summary>
            /// Copied into the message line after each successful post.
            /// </summary>
            public string melding;
        }

        /// <summary>
        /// Post bodies: an absolute amount for channel and buy actions, and a share of the holding
        /// for sells.
        /// </summary>
        [Serializable] class BedragBody { public long bedrag; }
        [Serializable] class DeelBody   { public float deel; }
    }
}
