/*
 * Draws an immediate-mode organisation window with two tabs: staff (people on the payroll, their
 * jobs and property posts, and candidates to hire) and shipments (composing a new shipment, a
 * server-quoted plan for it, and lists of running and finished shipments). Openen fetches a
 * snapshot through Ververs, and Ontvang stores it in _org together with the time it arrived. Teken
 * runs on every GUI pass and draws only from that snapshot. Every button goes through Actie, which
 * posts to the server, replaces the snapshot with the response and then calls the outside refresh
 * callback. Countdowns are worked out locally from server seconds minus the time since the answer
 * came in, and the shipment quote is re-requested only when its inputs change.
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
    /// Het scherm om te organiseren: mensen in dienst nemen en op klus
    /// zetten, en ladingen opstellen.
    /// </summary>
    /// <remarks>
    /// Alle getallen komen van de server; hier is niets bedacht.
    /// </remarks>
    public sealed class Organisatiescherm
    {
        /// <summary>Of het scherm op het scherm staat.</summary>
        public bool Open { get; private set; }

        /// <summary>
        /// Builds GET and POST requests as IEnumerator values; nothing here runs them directly.
        /// </summary>
        private readonly Api _api;
        /// <summary>
        /// Every request enumerator built in this class is handed to this delegate to be run.
        /// </summary>
        private readonly Action<IEnumerator> _start;
        /// <summary>
        /// Called after each successful Actie so state outside this screen can refresh too; it may
        /// be null, hence the ?. at the call.
        /// </summary>
        private readonly Action _ikVerversen;

        /// <summary>
        /// Last snapshot from the server. It is null before the first answer and after Sluiten, and
        /// Teken then shows only the header and a loading line.
        /// </summary>
        private Organisatie _org;
        /// <summary>Wanneer de gegevens zijn binnengekomen, voor de aftelklokken.</summary>
        private float _opgehaald;
        /// <summary>
        /// Set by Actie and cleared by Ontvang or Mislukt. While set, a second Actie is dropped,
        /// action buttons are disabled and the automatic refresh in Teken is skipped.
        /// </summary>
        private bool _bezig;
        /// <summary>
        /// One status line under the header: a message from the server, or the failure text wrapped
        /// in a colour tag; empty hides it.
        /// </summary>
        private string _melding = "";

        /// <summary>
        /// False shows the people tab, true the shipments tab.
        /// </summary>
        private bool _ladingTab;
        /// <summary>
        /// Role code that filters the candidate list; the empty string shows every role.
        /// </summary>
        private string _rolFilter = "";
        /// <summary>
        /// Scroll positions have to persist between frames, because each Aanraak.BeginScrollView
        /// call returns the new position.
        /// </summary>
        private Vector2 _scrollMensen;
        private Vector2 _scrollKandidaten;
        private Vector2 _scrollMarkten;
        private Vector2 _scrollLopend;
        /// <summary>
        /// Time of the last automatic refresh, so that finished-but-still-listed shipments trigger
        /// at most one refresh per five seconds.
        /// </summary>
        private float _laatsteAutoVerversen;

        // Het ontwerp dat je in elkaar zet.
        private string _product = "";
        /// <summary>
        /// Country codes for the source and destination; an empty value means not chosen, which
        /// HaalPlan and TekenPlan treat as an incomplete route.
        /// </summary>
        private string _van = "";
        private string _naar = "";
        /// <summary>
        /// Size code sent as is in the quote and the new shipment; it starts at "klein" before the
        /// user picks a size.
        /// </summary>
        private string _maat = "klein";
        /// <summary>
        /// The courier, driver and muscle fields hold person ids, and 0 means nobody is picked.
        /// </summary>
        private int _koerier;
        private int _chauffeur;
        private int _spierballen;
        /// <summary>
        /// Latest quote. It is null while the first quote is pending; after a failed request it
        /// holds a plan carrying only reden.
        /// </summary>
        private LadingPlan _plan;
        /// <summary>
        /// The inputs the current _plan was requested for, joined into one string. Clearing it
        /// makes HaalPlan ask the server again on the next frame.
        /// </summary>
        private string _planSleutel = "";
        /// <summary>Voor welk mens je een klus kiest.</summary>
        private int _opdrachtVoor;
        /// <summary>Voor welk mens je een pand kiest.</summary>
        private int _pandVoor;

        /// <summary>
        /// Only stores its collaborators; no request is made until Openen.
        /// </summary>
        public Organisatiescherm(Api api, Action<IEnumerator> start, Action ikVerversen)
        {
            _api = api;
            _start = start;
            _ikVerversen = ikVerversen;
        }

        /// <summary>
        /// Shows the window, clears an old status line and requests a fresh snapshot.
        /// </summary>
        public void Openen()
        {
            Open = true;
            _melding = "";
            Ververs();
        }

        /// <summary>
        /// Drops the snapshot and the quote, so the next open starts from the loading state and
        /// re-quotes. The shipment draft (product, route, size, crew) is kept.
        /// </summary>
        public void Sluiten()
        {
            Open = false;
            _org = null;
            _plan = null;
            _planSleutel = "";
        }

        /// <summary>
        /// Toggles between Openen and Sluiten.
        /// </summary>
        public void Wissel() { if (Open) Sluiten(); else Openen(); }

        /// <summary>
        /// Plain reload: unlike Actie it does not set _bezig, so it is not blocked by a pending
        /// action.
        /// </summary>
        private void Ververs()
        {
            _start(_api.Get<Organisatie>("/api/organisatie", Ontvang, Mislukt));
        }

        /// <summary>
        /// Shared success handler for both reloads and actions, so either one replaces the whole
        /// snapshot.
        /// </summary>
        private void Ontvang(Organisatie o)
        {
            // Cleared before the null check, so an empty answer still unblocks the buttons while
            // keeping the old snapshot.
            _bezig = false;
            if (o == null) return;
            _org = o;
            _opgehaald = Time.realtimeSinceStartup;
            // An empty server message leaves any current status line in place instead of erasing
            // it.
            if (!string.IsNullOrEmpty(o.melding)) _melding = o.melding;
            // Forces a fresh quote, because reserve amounts or availability may have changed even
            // when the draft inputs did not.
            _planSleutel = "";
        }

        /// <summary>
        /// The HTTP status code is ignored; only the text is shown.
        /// </summary>
        private void Mislukt(long code, string tekst)
        {
            _bezig = false;
            _melding = $"<color=#c8553d>{tekst}</color>";
        }

        /// <summary>
        /// Runs one action at a time: while one is pending, a click on any action button does
        /// nothing at all.
        /// </summary>
        private void Actie(string pad, object body = null)
        {
            if (_bezig) return;
            _bezig = true;
            _melding = "";
            // Each action answers with the full organisation, so the response replaces _org just
            // like a reload would.
            _start(_api.Post<Organisatie>(pad, body, o =>
            {
                Ontvang(o);
                _ikVerversen?.Invoke();
            }, Mislukt));
        }

        /// <summary>Vraagt het plan bij de server, maar alleen als de knoppen zijn veranderd.</summary>
        private void HaalPlan()
        {
            // Without a product and a full route there is nothing to quote; clearing the key makes
            // sure a quote is requested again once the route is complete.
            if (string.IsNullOrEmpty(_product) || string.IsNullOrEmpty(_van) || string.IsNullOrEmpty(_naar))
            {
                _plan = null;
                _planSleutel = "";
                return;
            }
            // Example: product "x", size "klein", route A to B, courier 3, no driver or muscle,
            // cash 500 gives "x|klein|A|B|3|0|0|500". Cash is part of the key but not of the URL,
            // so a change in cash re-quotes the same draft.
            var sleutel = $"{_product}|{_maat}|{_van}|{_naar}|{_koerier}|{_chauffeur}|{_spierballen}|{_org?.geld}";
            // HaalPlan is called on every frame of the shipments tab; an unchanged key means the
            // request for these inputs is already out or answered.
            if (sleutel == _planSleutel) return;
            // The key is stored before the answer arrives, so each change sends exactly one
            // request; until the answer comes the previous _plan stays on screen.
            _planSleutel = sleutel;
            var pad = $"/api/ladingen/plan?product={_product}&maat={_maat}&van={_van}&naar={_naar}" +
                      $"&koerier={_koerier}&chauffeur={_chauffeur}&spierballen={_spierballen}";
            // On failure the stored plan has only reden set, so TekenPlan prints that text in
            // place of the details and keeps the send button disabled.
            _start(_api.Get<LadingPlan>(pad, p => _plan = p, (c, t) => _plan = new LadingPlan { reden = t }));
        }

        /// <summary>Hoeveel er nog te wachten is op iets met `resterend` aan de server,
        /// bijgewerkt met de tijd sinds die het antwoord binnenkwam.</summary>
        private int Resterend(int seconden) => Mathf.Max(0, seconden - (int)(Time.realtimeSinceStartup - _opgehaald));

        /// <summary>Tekent het scherm.</summary>
        /// <remarks><paramref name="ik"/> is alleen de cash in de titelbalk; is hij nog
        /// niet binnen, dan telt de eigen kopie van de organisatie mee, en is
        /// allebei er niet dan staat er nul.</remarks>
        public void Teken(float breedte, Ik ik)
        {
            // Called on every GUI pass; does nothing while closed.
            if (!Open) return;
            Stijl.Laad();
            Stijl.Verduister(breedte);
            // The window is at most 1200 wide and otherwise keeps a 16 px margin on each side.
            var vensterBreedte = Mathf.Min(1200f, breedte - 32f);
            var r = Stijl.VensterVak(breedte, vensterBreedte, Hulp.HoofdstukVan("organisatie"));
            Stijl.PaneelVlak(r, Stijl.PaneelVol);

            // Op een smal scherm klapt de rij titelknoppen uit naar een tweede regel.
            bool smal = Smal(r.width - 20);
            // Everything below the title row moves down by this offset when the buttons wrap.
            float y0 = smal ? 40f : 0f; // de rij titelknoppen klapt uit naar een tweede

            GUI.Label(new Rect(r.x + 20, r.y + 12, 300, 32), T("titel"), Stijl.Titel);
            // Cash comes from the caller's own record first, then the snapshot, then zero.
            int geld = ik?.geld ?? _org?.geld ?? 0;
            GUI.Label(new Rect(r.x + (smal ? 20 : 230), r.y + 18 + y0, 300, 22),
                $"{T("cash")}: {Opmaak.Geld(geld)}", Stijl.Kop);
            // Returns at once because Sluiten nulls _org, which the rest of this method reads.
            if (GUI.Button(new Rect(r.xMax - 110, r.y + 14, 94, 30), T("sluiten"), Stijl.Knop)) { Sluiten(); return; }

            // The bool in each tuple marks the tab that is currently selected.
            var tabs = new (string naam, bool ladingen)[] { ("tab_mensen", !_ladingTab), ("tab_ladingen", _ladingTab) };
            // On a narrow window the tabs are right-aligned. Each tab takes its chip width + 12
            // plus a 6 px gap, so 18 per tab, and the + 6 takes back the gap after the last one.
            // On a wide window they start at a fixed x.
            float tx = smal ? r.xMax - 16 - tabs.Sum(t => Stijl.ChipBreedte(T(t.naam)) + 18) + 6 : r.x + 470;
            foreach (var (naam, ladingen) in tabs)
            {
                float tbreed = Stijl.ChipBreedte(T(naam)) + 12;
                // The clicked tab's key decides the new tab.
                if (Stijl.ChipKnop(new Rect(tx, r.y + 16 + y0, tbreed, 26), T(naam), ladingen)) _ladingTab = naam == "tab_ladingen";
                tx += tbreed + 6;
            }

            if (!string.IsNullOrEmpty(_melding))
                GUI.Label(new Rect(r.x + 20, r.y + 48 + y0, r.width - 40, 20),
                    Stijl.Afkappen(_melding, Stijl.KleinRegel, r.width - 40), Stijl.KleinRegel);

            // Until the first snapshot arrives only the header and this loading line are drawn.
            if (_org == null)
            {
                GUI.Label(new Rect(r.x + 20, r.y + 80, r.width - 40, 24), T("laden"), Stijl.Tekst);
                return;
            }

            // Ronden en afloop komen met de server; zodra er lopend werk op
            // z'n eind zit halen we de stand even opnieuw op, maar niet vaker
            // dan om de vijf seconden.
            if ((_org.lopend ?? System.Array.Empty<OrgLading>()).Any(l => Resterend(l.resterend) == 0)
                && Time.realtimeSinceStartup - _laatsteAutoVerversen > 5f && !_bezig)
            {
                // The timestamp is set before the request, so the following frames within five
                // seconds skip the refresh even while it is still pending.
                _laatsteAutoVerversen = Time.realtimeSinceStartup;
                Ververs();
            }

            // The tab content fills what is left under the header, status line and, when narrow,
            // the wrapped title row.
            var gebied = new Rect(r.x + 10, r.y + 72 + y0, r.width - 20, r.height - 82 - y0);
            if (_ladingTab) TekenLadingen(gebied);
            else TekenMensen(gebied);
        }

        /// <summary>
        /// Draws the staff list on one side and the candidates on the other, or stacked when
        /// narrow, plus whichever job or property picker is open on top.
        /// </summary>
        private void TekenMensen(Rect gebied)
        {
            var o = _org;
            var mensen = o.mensen ?? System.Array.Empty<OrgMens>();
            // Op een brede desktop naast elkaar (mensen links schuifbaar,
            // kandidaten erlangs); op een smal scherm onder elkaar, allebei
            // de volle breedte.
            bool smal = Smal(gebied.width);
            // Narrow rows are taller because the buttons move to their own line under the bars.
            float rijHoogte = smal ? 94f : 70f;
            // The next wage payment is counted down locally through Resterend.
            string uitleg = T("loon_regel", Opmaak.Geld(o.loon_per_ronde), o.ronde_uur, Opmaak.Tijd(Resterend(o.volgende_ronde)));
            // When narrow the explanation wraps, so its height is measured for the available
            // width, with 18 px as the minimum.
            float uitlegHoogte = smal ? Mathf.Max(18f, Stijl.Klein.CalcHeight(new GUIContent(uitleg), gebied.width - 12f)) : 18f;
            // When narrow the staff block is 28 header + text + 6 + the list (70 if empty,
            // otherwise rows × row height), capped at half the area. Example: 3 people, 18 px
            // text, 600 high: 28+18+6+282 = 334, capped to 300.
            float onderHoogte = smal ? Mathf.Min(gebied.height * 0.5f, 28f + uitlegHoogte + 6f + (mensen.Length == 0 ? 70f : mensen.Length * rijHoogte)) : gebied.height;
            // Wide layout: two halves with a 12 px gap between them; narrow: the full width, staff
            // above candidates.
            var links = smal ? new Rect(gebied.x, gebied.y, gebied.width, onderHoogte) : new Rect(gebied.x, gebied.y, gebied.width * 0.5f - 6, gebied.height);
            var rechts = smal ? new Rect(gebied.x, gebied.y + onderHoogte + 12, gebied.width, gebied.height - onderHoogte - 12) : new Rect(gebied.x + gebied.width * 0.5f + 6, gebied.y, gebied.width * 0.5f - 6, gebied.height);

            GUI.Label(new Rect(links.x + 6, links.y, links.width, 22), T("in_dienst", o.in_dienst, o.max_mensen), Stijl.Kop);
            GUI.Label(new Rect(links.x + 6, links.y + 22, links.width - 12, uitlegHoogte), uitleg, smal ? Stijl.Klein : Stijl.KleinRegel);

            // The list starts under the heading and explanation and runs to the bottom of the
            // staff block.
            var lijst = new Rect(links.x, links.y + 28 + uitlegHoogte, links.width, links.yMax - (links.y + 28 + uitlegHoogte));
            if (mensen.Length == 0)
                GUI.Label(new Rect(lijst.x + 6, lijst.y, lijst.width - 12, 60), T("geen_mensen"), Stijl.Tekst);
            // Content width leaves 18 px for the scrollbar; the height fits every row, so the view
            // scrolls once it exceeds the block.
            var schuif = new Rect(0f, 0f, lijst.width - 18f, mensen.Length * rijHoogte);
            // Paired with the GUI.EndScrollView below; rows use coordinates inside the view,
            // starting at 0.
            _scrollMensen = Aanraak.BeginScrollView(lijst, _scrollMensen, schuif, false, false);
            for (int i = 0; i < mensen.Length; i++)
            {
                var m = mensen[i];
                var rij = new Rect(0f, i * rijHoogte, schuif.width, rijHoogte - 4);
                // Op smal staan de knoppen in een aparte regel onder de balken.
                float balkBreedte = smal ? (rij.width - 30) / 2 : 160f;
                float knoppenY = rij.y + (smal ? 66 : 42);
                // Alternating stripe alpha makes neighbouring rows easier to tell apart.
                Stijl.Vlak(rij, new Color(1f, 1f, 1f, i % 2 == 0 ? 0.045f : 0.025f));

                // On a wide row the property button sits on the name line, so the name gets 104 px
                // less when that button is shown.
                GUI.Label(new Rect(rij.x + 10, rij.y + 4, rij.width - (m.kan_pand && !smal ? 244 : 140), 22), m.naam, Stijl.KopRegel);
                // Only one status suffix is shown: on the road wins over a property post, which
                // wins over a job.
                var onder = m.rol_naam + " · " + m.plaats
                    + (m.bezig ? $"  <color=#e3c27a>{T("onderweg")}</color>" :
                       m.pand_id != 0 ? $"  <color=#e3c27a>› {m.pand_naam}</color>" :
                       !string.IsNullOrEmpty(m.opdracht) ? $"  <color=#e3c27a>› {m.opdracht_naam}</color>" : "");
                GUI.Label(new Rect(rij.x + 10, rij.y + 24, rij.width - 140, 18), Stijl.Afkappen(onder, Stijl.KleinRegel, rij.width - 140), Stijl.KleinRegel);

                MeterRegel(new Rect(rij.x + 10, rij.y + 44, balkBreedte, 16), T("vaardigheid"), m.vaardigheid, Stijl.Goud);
                // Loyalty under 30 is drawn in Stijl.Rood, otherwise in Stijl.Groen.
                MeterRegel(new Rect(rij.x + 20 + balkBreedte, rij.y + 44, balkBreedte, 16), T("loyaliteit"), m.loyaliteit, m.loyaliteit < 30 ? Stijl.Rood : Stijl.Groen);

                GUI.Label(new Rect(rij.xMax - 130, rij.y + 4, 120, 22), "-" + Opmaak.Geld(m.loon), Stijl.KopRechts);
                GUI.Label(new Rect(rij.xMax - 130, rij.y + 26, 120, 16), T("per_ronde"), Stijl.KleinRechts);

                // A person who is on the road, or any pending action, disables this row's buttons;
                // enabled is reset at the end of the row.
                GUI.enabled = !_bezig && !m.bezig;
                // Firing posts to the person's path with no body.
                if (GUI.Button(new Rect(rij.xMax - 100, knoppenY, 92, 22), T("ontslaan"), Stijl.Chip))
                    Actie($"/api/mensen/{m.id}/ontslaan");
                if (m.kan_pand)
                {
                    // Eerst een pand kiezen: er zijn er doorgaans meer dan één.
                    if (GUI.Button(smal ? new Rect(rij.xMax - 304, knoppenY, 96, 22) : new Rect(rij.xMax - 232, rij.y + 4, 96, 22), T("pand"), Stijl.Chip))
                    {
                        // Clicking the same person again closes the picker, and opening the
                        // property picker closes the job picker, so at most one picker is open.
                        _pandVoor = _pandVoor == m.id ? 0 : m.id;
                        _opdrachtVoor = 0;
                    }
                }
                if (GUI.Button(new Rect(rij.xMax - 200, knoppenY, 96, 22), T("opdracht"), Stijl.Chip))
                {
                    // Same toggle for the job picker, which closes the property picker.
                    _opdrachtVoor = _opdrachtVoor == m.id ? 0 : m.id;
                    _pandVoor = 0;
                }
                GUI.enabled = true;
            }
            // Closes the scroll view begun above.
            GUI.EndScrollView();

            // Met welke klus je iemand op afstand laat werken staat hier, onder
            // het mens waar je 'opdracht' bij had ingedrukt.
            var gevraagd = mensen.FirstOrDefault(x => x.id == _opdrachtVoor);
            // The picker disappears on its own when _opdrachtVoor is 0 or that person is no longer
            // in the snapshot after a refresh.
            if (gevraagd != null)
            {
                // The picker is drawn after the list so it covers it: over the staff half when
                // wide, over the whole area when narrow.
                var keuze = smal ? gebied : new Rect(links.x, links.y + 46, links.width, links.height - 46);
                Stijl.PaneelVlak(keuze, Stijl.PaneelVol);
                GUI.Label(new Rect(keuze.x + 10, keuze.y + 6, keuze.width - 20, 22), T("opdracht_voor", gevraagd.naam), Stijl.Kop);
                GUI.Label(new Rect(keuze.x + 10, keuze.y + 28, keuze.width - 20, 34), T("opdracht_uitleg"), Stijl.Klein);
                float y = keuze.y + 64;
                // The stop button is shown only when the person has a job; because of the
                // short-circuit, it is not drawn at all otherwise.
                if (!string.IsNullOrEmpty(gevraagd.opdracht) &&
                    GUI.Button(new Rect(keuze.x + 10, y, 160, 24), T("opdracht_stop"), Stijl.Chip))
                {
                    // An empty klus ends the person's current job.
                    Actie($"/api/mensen/{gevraagd.id}/opdracht", new OpdrachtBody { klus = "" });
                    _opdrachtVoor = 0;
                }
                y += 30;
                foreach (var klus in o.uitbesteedbaar ?? System.Array.Empty<OrgUitbesteed>())
                {
                    // A job that cannot be handed out yet is disabled and shows the counts from
                    // the server, zelf/nodig.
                    GUI.enabled = klus.kan && !_bezig;
                    var tekst = klus.kan ? klus.naam : $"{klus.naam}  <size=10>({klus.zelf}/{klus.nodig})</size>";
                    if (GUI.Button(new Rect(keuze.x + 10, y, keuze.width - 20, 26), tekst, Stijl.Chip))
                    {
                        Actie($"/api/mensen/{gevraagd.id}/opdracht", new OpdrachtBody { klus = klus.id });
                        _opdrachtVoor = 0;
                    }
                    GUI.enabled = true;
                    y += 30;
                    // No scrolling here: once the next button would reach the bottom 30 px of the
                    // panel, the rest of the jobs are not drawn.
                    if (y > keuze.yMax - 30) break;
                }
                // The empty-list hint only appears when the server sent no jobs at all.
                if ((o.uitbesteedbaar ?? System.Array.Empty<OrgUitbesteed>()).Length == 0)
                    GUI.Label(new Rect(keuze.x + 10, y, keuze.width - 20, 40), T("opdracht_niets"), Stijl.Tekst);
            }

            // Uses the same rectangle as the job picker; the toggles above keep the two from being
            // open together.
            TekenPandKeuze(smal ? gebied : new Rect(links.x, links.y + 46, links.width, links.height - 46), mensen, o);

            // Wat je kunt werven staat rechts.
            GUI.Label(new Rect(rechts.x + 6, rechts.y, rechts.width, 22), T("kandidaten"), Stijl.Kop);
            // When narrow this explanation wraps and is measured the same way as the wage line.
            string huurUitleg = T("kandidaten_uitleg", o.ronde_uur);
            float huurHoogte = smal ? Mathf.Max(18f, Stijl.Klein.CalcHeight(new GUIContent(huurUitleg), rechts.width - 12f)) : 18f;
            GUI.Label(new Rect(rechts.x + 6, rechts.y + 22, rechts.width - 12, huurHoogte), huurUitleg, smal ? Stijl.Klein : Stijl.KleinRegel);

            var alle = o.kandidaten ?? System.Array.Empty<OrgKandidaat>();
            // One filter chip per distinct pair of role code and name, in the order the candidates
            // first list them.
            var rollen = alle.Select(k => (k.rol, k.rol_naam)).Distinct().ToList();
            float cx = rechts.x + 6, cy = rechts.y + 26 + huurHoogte;
            // Local chip helper that shares cx and cy with this method and wraps to a new 28 px
            // line once a chip would cross the right edge.
            void Chip(string code, string tekst)
            {
                float bx = Stijl.ChipBreedte(tekst) + 6;
                if (cx + bx > rechts.xMax) { cx = rechts.x + 6; cy += 28; }
                bool aan = _rolFilter == code;
                if (Stijl.ChipKnop(new Rect(cx, cy, bx, 24), tekst, aan)) _rolFilter = code;
                cx += bx + 4;
            }
            // The "all" chip uses the empty code, which the filter below treats as no filter.
            Chip("", T("alle"));
            foreach (var (code, naam) in rollen) Chip(code, naam);

            // An empty filter keeps every candidate; otherwise only the matching role is kept.
            var kandidaten = alle.Where(k => _rolFilter == "" || k.rol == _rolFilter).ToArray();
            // The list starts under the last chip line (24 px chip + 8) and runs to the bottom.
            var lijstR = new Rect(rechts.x, cy + 32, rechts.width, rechts.yMax - cy - 32);
            // Candidate rows have a fixed 70 px pitch with 66 px drawn, regardless of the narrow
            // layout.
            var schuifR = new Rect(0f, 0f, lijstR.width - 18f, kandidaten.Length * 70);
            _scrollKandidaten = Aanraak.BeginScrollView(lijstR, _scrollKandidaten, schuifR, false, false);
            for (int i = 0; i < kandidaten.Length; i++)
            {
                var k = kandidaten[i];
                var rij = new Rect(0f, i * 70, schuifR.width, 66);
                // Candidates who cannot be hired are drawn at 0.55 alpha; the saved colour is
                // restored at the end of the row.
                Color vroeger = GUI.color;
                if (!k.kan) GUI.color = new Color(1f, 1f, 1f, 0.55f);
                Stijl.Vlak(rij, new Color(1f, 1f, 1f, i % 2 == 0 ? 0.045f : 0.025f));
                GUI.Label(new Rect(rij.x + 10, rij.y + 4, rij.width - 160, 22), k.naam, Stijl.KopRegel);
                // The server's reason replaces the role-and-wage line only when the candidate
                // cannot be hired and a reason was given.
                var onder = k.kan || string.IsNullOrEmpty(k.reden)
                    ? $"{k.rol_naam} · {T("loon_kort", Opmaak.Geld(k.loon))}"
                    : k.reden;
                GUI.Label(new Rect(rij.x + 10, rij.y + 24, rij.width - 160, 18), Stijl.Afkappen(onder, Stijl.KleinRegel, rij.width - 160), Stijl.KleinRegel);
                float balkBreedte = smal ? (rij.width - 30) / 2 : 160f;
                MeterRegel(new Rect(rij.x + 10, rij.y + 44, balkBreedte, 16), T("vaardigheid"), k.vaardigheid, Stijl.Goud);
                MeterRegel(new Rect(rij.x + 20 + balkBreedte, rij.y + 44, balkBreedte, 16), T("loyaliteit"), k.loyaliteit, Stijl.Groen);

                GUI.enabled = k.kan && !_bezig;
                // The button shows the signing fee and posts the hire to the candidate's id.
                if (GUI.Button(new Rect(rij.xMax - 146, rij.y + (smal ? 6 : 14), 138, smal ? 32 : 36),
                    T("werven", Opmaak.Geld(k.handgeld)), Stijl.Knop))
                    Actie("/api/mensen/werven/" + k.id);
                GUI.enabled = true;
                GUI.color = vroeger;
            }
            GUI.EndScrollView();
        }

        /// <summary>Bij welk van je panden een mens wordt gezet.</summary>
        private void TekenPandKeuze(Rect keuze, OrgMens[] mensen, Organisatie o)
        {
            // Does nothing unless _pandVoor matches a person in the current list.
            var mens = mensen.FirstOrDefault(x => x.id == _pandVoor);
            if (mens == null) return;
            Stijl.PaneelVlak(keuze, Stijl.PaneelVol);
            GUI.Label(new Rect(keuze.x + 10, keuze.y + 6, keuze.width - 20, 22), T("pand_voor", mens.naam), Stijl.Kop);
            // The explanation key is built from the role; for a role without a text, T shows the
            // key itself.
            GUI.Label(new Rect(keuze.x + 10, keuze.y + 28, keuze.width - 20, 34), T("pand_uitleg_" + mens.rol), Stijl.Klein);
            float y = keuze.y + 64;
            // Offered only while the person is posted somewhere; pand_id 0 takes them off.
            if (mens.pand_id != 0 &&
                GUI.Button(new Rect(keuze.x + 10, y, 160, 24), T("pand_weg"), Stijl.Chip))
            {
                Actie($"/api/mensen/{mens.id}/pand", new PandBody { pand_id = 0 });
                _pandVoor = 0;
            }
            y += 30;
            // Muscle can go to any property; a cook only to properties flagged kok; every other
            // role only to properties flagged boekhouder.
            var panden = (o.panden ?? System.Array.Empty<OrgPand>())
                .Where(p => mens.rol == "spierballen"
                    || (mens.rol == "kok" ? p.kok : p.boekhouder))
                .ToArray();
            foreach (var p in panden)
            {
                // The name of whoever holds this role's slot at the property; empty means the slot
                // is free.
                var bezet = mens.rol == "kok" ? p.bij_kok
                    : mens.rol == "boekhouder" ? p.bij_boekhouder : p.bij_spierballen;
                bool hier = p.id == mens.pand_id;
                // A property is full when someone else holds the slot. Both the current post and a
                // full property are disabled, each with its own note.
                bool vol = !hier && !string.IsNullOrEmpty(bezet);
                GUI.enabled = !_bezig && !hier && !vol;
                var tekst = p.naam + (hier ? "  <size=10>(" + T("pand_hier") + ")</size>"
                    : vol ? "  <size=10>(" + bezet + ")</size>" : "");
                if (GUI.Button(new Rect(keuze.x + 10, y, keuze.width - 20, 26),
                    Stijl.Afkappen(tekst, Stijl.Chip, keuze.width - 30), Stijl.Chip))
                {
                    Actie($"/api/mensen/{mens.id}/pand", new PandBody { pand_id = p.id });
                    _pandVoor = 0;
                }
                GUI.enabled = true;
                y += 30;
                // Same cutoff as the job picker: properties that do not fit are not drawn.
                if (y > keuze.yMax - 30) break;
            }
            if (panden.Length == 0)
                GUI.Label(new Rect(keuze.x + 10, y, keuze.width - 20, 40), T("pand_niets_" + mens.rol), Stijl.Tekst);
            // Closes the picker without changing anything on the server.
            if (GUI.Button(new Rect(keuze.xMax - 100, keuze.yMax - 30, 92, 24), T("sluiten"), Stijl.Chip))
                _pandVoor = 0;
        }

        /// <summary>Zo smal dat de indeling onder elkaar moet.</summary>
        private static bool Smal(float breedte) => breedte < 700f;

        /// <summary>
        /// Draws a label (80 px), a bar from x+82 that leaves 30 px for the number, and the value.
        /// The value is read on a 0–100 scale: 45 fills 0.45 of the bar.
        /// </summary>
        private static void MeterRegel(Rect r, string naam, int waarde, Color kleur)
        {
            GUI.Label(new Rect(r.x, r.y - 2, 80, r.height + 2), naam, Stijl.KleinRegel);
            Stijl.Balk(new Rect(r.x + 82, r.y + 6, r.width - 112, 5), waarde / 100f, kleur);
            GUI.Label(new Rect(r.xMax - 28, r.y - 2, 28, r.height + 2), waarde.ToString(), Stijl.KleinRechts);
        }

        /// <summary>Chips naast elkaar zolang ze op de regel passen, volgende regel anders.</summary>
        /// <returns>De index van de chip waar je op klikte, of -1.</returns>
        private static int Chips(float x, ref float y, float breedte, IList<string> teksten, Func<int, bool> aan, Func<int, bool> kan = null)
        {
            // Stays -1 when nothing was clicked this frame.
            int gekozen = -1;
            float rx = x;
            for (int i = 0; i < teksten.Count; i++)
            {
                float bx = Stijl.ChipBreedte(teksten[i]) + 6;
                // Wraps only when the chip is not the first on its line, so a chip wider than the
                // whole line still gets a line of its own.
                if (rx + bx > x + breedte && rx > x) { rx = x; y += 28; }
                bool enabled = GUI.enabled;
                // kan can disable single chips, on top of whatever GUI.enabled the caller set; the
                // outer value is restored right after.
                GUI.enabled = enabled && (kan?.Invoke(i) ?? true);
                if (Stijl.ChipKnop(new Rect(rx, y, bx, 24), teksten[i], aan(i))) gekozen = i;
                GUI.enabled = enabled;
                rx += bx + 4;
            }
            // y ends 30 px below the top of the last chip line, so the caller continues
            // underneath.
            y += 30;
            return gekozen;
        }

        /// <summary>
        /// Draws the shipment editor with its quote on one side, and on the other side a scrolling
        /// list of running and finished shipments.
        /// </summary>
        private void TekenLadingen(Rect gebied)
        {
            var o = _org;
            var producten = o.producten ?? System.Array.Empty<OrgProduct>();
            // Default desktop split: a fixed 600 px editor, a 12 px gap, and the rest for the
            // list.
            var links = new Rect(gebied.x, gebied.y, 600, gebied.height);
            var rechts = new Rect(gebied.x + 612, gebied.y, gebied.width - 612, gebied.height);
            if (Smal(gebied.width))
            {
                // De opstelling hieronder praat in vaste pixels en past niet op
                // een telefoonscherm naast de lijst met ladingen. Onder elkaar
                // dus.
                float links_h = Mathf.Min(gebied.height - 160, Mathf.Max(600, gebied.height * 0.62f));
                // The stacked layout uses the full width for both parts.
                links = new Rect(gebied.x, gebied.y, gebied.width, links_h);
                rechts = new Rect(gebied.x, links.yMax + 10, gebied.width, gebied.height - links_h - 10);
            }
            else if (gebied.width < 900)
            {
                // Between the narrow threshold and 900 px the split becomes 55/45 with a 10 px
                // gap.
                links.width = gebied.width * 0.55f;
                rechts = new Rect(links.xMax + 10, gebied.y, gebied.width - links.width - 10, gebied.height);
            }

            Stijl.Vlak(links, new Color(1f, 1f, 1f, 0.025f));
            float x = links.x + 10, breedte = links.width - 20, y = links.y + 4;
            GUI.Label(new Rect(x, y, breedte, 22), T("nieuwe_lading"), Stijl.Kop);
            y += 24;

            GUI.Label(new Rect(x, y, breedte, 16), T("product"), Stijl.KleinRegel);
            y += 16;
            // A chip counts as selected when its product code matches the draft.
            int pi = Chips(x, ref y, breedte, producten.Select(p => p.naam).ToList(), i => producten[i].code == _product);
            // Acts only on an actual change: the route is reset, a lone source country is
            // preselected, and the market grid scrolls back to the top.
            if (pi >= 0 && producten[pi].code != _product)
            {
                _product = producten[pi].code;
                _van = producten[pi].bronnen.Length == 1 ? producten[pi].bronnen[0].land : "";
                _naar = "";
                _scrollMarkten = Vector2.zero;
            }
            // Null while no product is picked, or when the picked product is missing from the
            // latest snapshot.
            var product = producten.FirstOrDefault(p => p.code == _product);
            if (product == null)
            {
                GUI.Label(new Rect(x, y, breedte, 40), T("kies_product"), Stijl.Tekst);
            }
            else
            {
                GUI.Label(new Rect(x, y, breedte, 16), T("bron", Opmaak.Getal(product.inkoop), product.eenheid), Stijl.KleinRegel);
                y += 16;
                var bronnen = product.bronnen ?? System.Array.Empty<OrgLand>();
                // Clicking a source only sets _van; the destination and the rest of the draft
                // stay.
                int hb = Chips(x, ref y, breedte, bronnen.Select(l => l.naam).ToList(), i => bronnen[i].land == _van);
                if (hb >= 0) _van = bronnen[hb].land;

                GUI.Label(new Rect(x, y, breedte, 16), T("bestemming", product.eenheid), Stijl.KleinRegel);
                y += 16;
                var markten = product.markten ?? System.Array.Empty<OrgLand>();
                var markGebied = new Rect(x, y, breedte, 84);
                // Columns of 140 px fit into the width minus the scrollbar, at least one. Example:
                // width 580 gives (580-18)/140 = 4.01, so 4 columns.
                int kolom = Mathf.Max(1, (int)((breedte - 18) / 140));
                // Ceiling division: 9 markets in 4 columns gives 3 rows.
                int rijen = (markten.Length + kolom - 1) / kolom;
                var markSchuif = new Rect(0f, 0f, markGebied.width - 18f, rijen * 28);
                _scrollMarkten = Aanraak.BeginScrollView(markGebied, _scrollMarkten, markSchuif, false, false);
                for (int i = 0; i < markten.Length; i++)
                {
                    var land = markten[i];
                    // Each 136×24 chip sits in a 140×28 cell, filled row by row.
                    var rij = new Rect((i % kolom) * 140, (i / kolom) * 28, 136, 24);
                    // De straatprijs staat er achter: het is de reden dat je
                    // hierheen wilt in plaats van daar.
                    var tekst = Stijl.Afkappen(land.naam, Stijl.Chip, 70) + "  " + Opmaak.Geld(land.prijs);
                    if (Stijl.ChipKnop(rij, tekst, land.land == _naar)) _naar = land.land;
                }
                GUI.EndScrollView();
                // Skips the fixed 84 px market area plus a 6 px gap.
                y += 90;

                GUI.Label(new Rect(x, y, breedte, 16), T("maat"), Stijl.KleinRegel);
                y += 16;
                var maten = o.maten ?? System.Array.Empty<OrgMaat>();
                // An available size shows its amount, base × factor computed as long; an
                // unavailable size shows the rank it needs and is disabled through the kan
                // callback below.
                var namen = maten.Select(m => m.kan
                    ? $"{m.naam} ({Opmaak.Aantal((long)product.basis * m.factor)} {product.eenheid})"
                    : $"{m.naam} · {m.rank_naam}").ToList();
                int hm = Chips(x, ref y, breedte, namen, i => maten[i].code == _maat, i => maten[i].kan);
                if (hm >= 0) _maat = maten[hm].code;

                // Only people who are not on the road and not posted at a property can join a
                // shipment.
                var beschikbaar = (o.mensen ?? System.Array.Empty<OrgMens>()).Where(m => !m.bezig && m.pand_id == 0).ToArray();
                // A chosen crew member who has stopped being available is dropped from the draft,
                // along with the next two lines.
                if (_koerier != 0 && beschikbaar.All(m => m.id != _koerier)) _koerier = 0;
                if (_chauffeur != 0 && beschikbaar.All(m => m.id != _chauffeur)) _chauffeur = 0;
                if (_spierballen != 0 && beschikbaar.All(m => m.id != _spierballen)) _spierballen = 0;
                // The courier is the required role; driver and muscle may be left at nobody.
                _koerier = PloegKeuze(x, ref y, breedte, T("koerier"), beschikbaar, "koerier", _koerier, false);
                _chauffeur = PloegKeuze(x, ref y, breedte, T("chauffeur"), beschikbaar, "chauffeur", _chauffeur, true);
                _spierballen = PloegKeuze(x, ref y, breedte, T("spierballen"), beschikbaar, "spierballen", _spierballen, true);

                // Cheap to call every frame: it only sends a request when the quote key changes.
                HaalPlan();
                // The quote panel sits 4 px under the controls, but no higher than 128 px above
                // the bottom of the editor.
                TekenPlan(new Rect(x, Mathf.Max(y + 4, links.yMax - 128), breedte, 122), product);
            }

            // Rechterkolom: wat er nu loopt, en wat er afliep.
            var lopend = o.lopend ?? System.Array.Empty<OrgLading>();
            var afgerond = o.afgerond ?? System.Array.Empty<OrgLading>();
            GUI.Label(new Rect(rechts.x + 6, rechts.y, rechts.width, 22), T("lopend", lopend.Length, o.max_lopend), Stijl.Kop);
            var lijst = new Rect(rechts.x, rechts.y + 26, rechts.width, rechts.height - 26);
            // Content height: 64 per row for both lists, plus 30 for the finished heading and 10
            // of padding.
            int hoog = lopend.Length * 64 + 30 + afgerond.Length * 64 + 10;
            var schuif = new Rect(0f, 0f, lijst.width - 18f, hoog);
            _scrollLopend = Aanraak.BeginScrollView(lijst, _scrollLopend, schuif, false, false);
            float ry = 0;
            // With nothing running, a single line stands in for the list.
            if (lopend.Length == 0)
            {
                GUI.Label(new Rect(6, ry, schuif.width - 12, 22), T("geen_lopend"), Stijl.Klein);
                ry += 26;
            }
            foreach (var l in lopend)
            {
                var rij = new Rect(0f, ry, schuif.width, 60);
                Stijl.Vlak(rij, new Color(1f, 1f, 1f, 0.045f));
                GUI.Label(new Rect(rij.x + 10, rij.y + 4, rij.width - 150, 22), $"{l.product_naam} · {Opmaak.Aantal(l.omvang)} {l.eenheid}", Stijl.KopRegel);
                GUI.Label(new Rect(rij.x + 10, rij.y + 24, rij.width - 150, 18), Stijl.Afkappen($"{l.van_naam} → {l.naar_naam} · {string.Join(", ", l.mensen ?? System.Array.Empty<string>())}", Stijl.KleinRegel, rij.width - 150), Stijl.KleinRegel);
                GUI.Label(new Rect(rij.x + 10, rij.y + 40, rij.width - 150, 18), T("kans_waarde", l.kans, Opmaak.Geld(l.waarde)), Stijl.KleinRegel);
                // De tijd loopt vanaf het antwoord: zo wordt hij vanzelf kleiner.
                GUI.Label(new Rect(rij.xMax - 140, rij.y + 6, 130, 22), Opmaak.Tijd(Resterend(l.resterend)), Stijl.KopRechts);
                GUI.Label(new Rect(rij.xMax - 140, rij.y + 32, 130, 18), T("aankomst"), Stijl.KleinRechts);
                ry += 64;
            }

            // Small gap before the finished heading.
            ry += 6;
            GUI.Label(new Rect(6, ry, schuif.width, 22), T("afgerond"), Stijl.Kop);
            ry += 24;
            foreach (var l in afgerond)
            {
                var rij = new Rect(0f, ry, schuif.width, 60);
                Stijl.Vlak(rij, new Color(1f, 1f, 1f, 0.025f));
                // The outcome is coloured by whether afloop equals "gelukt".
                string kleur = l.afloop == "gelukt" ? "#7fa66a" : "#c8553d";
                GUI.Label(new Rect(rij.x + 10, rij.y + 4, rij.width - 150, 22), $"{l.product_naam} · {Opmaak.Aantal(l.omvang)} {l.eenheid}", Stijl.KopRegel);
                GUI.Label(new Rect(rij.x + 10, rij.y + 24, rij.width - 150, 18), Stijl.Afkappen($"{l.van_naam} → {l.naar_naam}", Stijl.KleinRegel, rij.width - 150), Stijl.KleinRegel);
                // Arrested people take precedence over a thief; with neither, the caption line
                // stays empty.
                string naCaption = "";
                if (l.opgepakt != null && l.opgepakt.Length > 0)
                    naCaption = T("opgepakt", string.Join(", ", l.opgepakt));
                else if (!string.IsNullOrEmpty(l.dief))
                    naCaption = T("dief", l.dief);
                GUI.Label(new Rect(rij.x + 10, rij.y + 40, rij.width - 150, 18), Stijl.Afkappen(naCaption, Stijl.KleinRegel, rij.width - 150), Stijl.KleinRegel);
                GUI.Label(new Rect(rij.xMax - 160, rij.y + 6, 150, 22), $"<color={kleur}>{l.afloop_tekst}</color>", Stijl.KleinRechts);
                // A success shows the value as a gain; any other outcome shows the purchase cost
                // as a loss.
                string uitkomst = l.afloop == "gelukt"
                    ? $"<color=#c9a24f>+{Opmaak.Geld(l.waarde)}</color>"
                    : $"<color=#c8553d>-{Opmaak.Geld(l.inkoop)}</color>";
                GUI.Label(new Rect(rij.xMax - 160, rij.y + 26, 150, 22), uitkomst, Stijl.KopRechts);
                ry += 64;
            }
            GUI.EndScrollView();
        }

        /// <summary>Een rij mensen van de juiste rol, met op de chips wat ze waard zijn.</summary>
        private int PloegKeuze(float x, ref float y, float breedte, string kop, OrgMens[] vrij, string rol, int huidig, bool optioneel)
        {
            // Only free people with exactly this role can be chosen for the slot.
            var kandidaten = vrij.Where(m => m.rol == rol).ToArray();
            GUI.Label(new Rect(x, y, 100, 22), kop, Stijl.Klein);
            // With no one free the slot returns 0, which clears any earlier choice.
            if (kandidaten.Length == 0)
            {
                GUI.Label(new Rect(x + 100, y, breedte - 100, 22), T(optioneel ? "niemand_vrij" : "geen_koerier"), Stijl.KleinRegel);
                y += 26;
                return 0;
            }
            var namen = new List<string>();
            // Optional roles get a leading "nobody" chip, so chip index = candidate index + start.
            if (optioneel) namen.Add(T("niemand"));
            // De vaardigheid staat er op de chip.
            namen.AddRange(kandidaten.Select(m => $"{m.naam} ({m.vaardigheid})"));
            int start = optioneel ? 1 : 0;
            // A required role falls back to the first free candidate, so the courier is never 0
            // while one is available.
            if (!optioneel && huidig == 0) huidig = kandidaten[0].id;
            float yKeuze = y;
            // The nobody chip is lit when nothing is chosen; a person chip is lit when its id is
            // the current one.
            int k = Chips(x + 100, ref yKeuze, breedte - 100, namen, i => i < start ? huidig == 0 : kandidaten[i - start].id == huidig);
            y = yKeuze - 2; // Chips rekenen zelf al 30 door; de rij staat lager dan de kop.
            // Without a click the current id is kept, including the fallback chosen above.
            if (k < 0) return huidig;
            // Maps the clicked chip back to a person id, or 0 for the nobody chip.
            return k < start ? 0 : kandidaten[k - start].id;
        }

        /// <summary>
        /// Shows the quote and the send button; the checks on route and quote come first.
        /// </summary>
        private void TekenPlan(Rect r, OrgProduct product)
        {
            Stijl.PaneelVlak(r);
            // The route is checked before the quote, because HaalPlan never asks for a quote
            // without one.
            if (string.IsNullOrEmpty(_van) || string.IsNullOrEmpty(_naar))
            {
                GUI.Label(new Rect(r.x + 10, r.y + 8, r.width - 20, 40), T("kies_route"), Stijl.Tekst);
                return;
            }
            var plan = _plan;
            // Only null while the first quote for this screen is pending; later changes keep the
            // previous quote on screen.
            if (plan == null)
            {
                GUI.Label(new Rect(r.x + 10, r.y + 8, r.width - 20, 22), T("laden"), Stijl.Tekst);
                return;
            }
            // Kans, inkoop en winst in drie gelijke vakken, en daaronder de uitleg.
            float kol = (r.width - 170) / 3;
            void Vak(int i, string kop, string waarde)
            {
                GUI.Label(new Rect(r.x + 10 + i * kol, r.y + 6, kol, 16), kop, Stijl.KleinRegel);
                GUI.Label(new Rect(r.x + 10 + i * kol, r.y + 22, kol, 24), waarde, Stijl.KopRegel);
            }
            // The chance is shown only when the shipment can go; otherwise a dash.
            Vak(0, T("kans"), plan.kan ? $"{plan.kans}%" : "–");
            Vak(1, T("inkoop"), Opmaak.Geld(plan.inkoop));
            // Only a positive profit gets the colour tag and plus sign.
            Vak(2, T("winst"), plan.winst > 0 ? $"<color=#7fa66a>+{Opmaak.Geld(plan.winst)}</color>" : Opmaak.Geld(plan.winst));
            string regel = plan.kan
                ? T("plan_regel", plan.smokkelkans, plan.bonus, Opmaak.Aantal(plan.omvang), product.eenheid, Opmaak.Geld(plan.waarde), Opmaak.Tijd(plan.reistijd), plan.afstand)
                : $"<color=#c8553d>{plan.reden}</color>";
            GUI.Label(new Rect(r.x + 10, r.y + 52, r.width - 180, 64), regel, Stijl.Klein);
            // Sending needs a quote that allows it and no pending action; the body carries the
            // draft exactly as it was quoted.
            GUI.enabled = plan.kan && !_bezig;
            if (GUI.Button(new Rect(r.xMax - 160, r.y + r.height / 2 - 22, 150, 44), T("versturen"), Stijl.Knop))
                Actie("/api/ladingen", new NieuweLadingInvoer
                {
                    product = _product, maat = _maat, van = _van, naar = _naar,
                    koerier = _koerier, chauffeur = _chauffeur, spierballen = _spierballen,
                });
            // Reset so the disabled state does not leak into whatever is drawn next.
            GUI.enabled = true;
        }

        /// <summary>
        /// Uses the Dutch table when Taal.Huidig is "nl" and the English one otherwise; a key
        /// missing from the table is shown as the key itself, and found text first goes through
        /// Opmaak.Tijdwoorden.
        /// </summary>
        private static string T(string sleutel) => Taal.Huidig == "nl"
            ? (NlTeksten.TryGetValue(sleutel, out var nl) ? Opmaak.Tijdwoorden(nl) : sleutel)
            : (EnTeksten.TryGetValue(sleutel, out var en) ? Opmaak.Tijdwoorden(en) : sleutel);

        /// <summary>Als <see cref="T(string)"/>, maar de tekst is een
        /// <c>string.Format</c>-raster: `{0}` e.d. in de vertaling vullen hier.</summary>
        private static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

        /// <summary>
        /// Dutch texts by key. A key that is missing here still shows up, just as its raw name; {n}
        /// slots are filled by the T overload that takes arguments.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new()
        {
            ["titel"] = "Organisatie",
            ["cash"] = "Cash",
            ["sluiten"] = "Sluiten",
            ["laden"] = "Even geduld…",
            ["tab_mensen"] = "Mensen",
            ["tab_ladingen"] = "Ladingen",
            ["in_dienst"] = "In dienst: {0} van {1}",
            ["loon_regel"] = "Loon {0} per {1} uur · volgende betaling over {2}",
            ["geen_mensen"] = "Nog niemand in dienst. Werf rechts een koerier om ladingen te laten brengen.",
            ["onderweg"] = "onderweg",
            ["vaardigheid"] = "Vaardigheid",
            ["loyaliteit"] = "Loyaliteit",
            ["per_ronde"] = "%PR%",
            ["ontslaan"] = "Ontslaan",
            ["opdracht"] = "Opdracht",
            ["opdracht_voor"] = "Wat laat je {0} doen?",
            ["opdracht_uitleg"] = "Werk dat je zelf onder de knie hebt, kun je dirigeren: elke %RU% uur doet je mens het een paar keer, de buit is voor jou. Wordt hij gepakt, dan ben je hem kwijt.",
            ["opdracht_stop"] = "Opdracht stoppen",
            ["opdracht_niets"] = "Doe eerst zelf een paar klussen; wat je vaak genoeg gedaan hebt, kun je hier uitbesteden.",
            ["pand"] = "Pand",
            ["pand_voor"] = "Bij welk pand zet je {0}?",
            ["pand_uitleg_kok"] = "Een kok draait een lab of kwekerij: meer opbrengst, minder slordigheid (kleinere kans op een inval) en minder verval. Zonder kok draait een lab op halve kracht.",
            ["pand_uitleg_boekhouder"] = "Een boekhouder wast elke %RU% uur zwarte cash wit via de omzet van een legaal pand. Er gaat een deel af aan kosten, en soms komt er een controle.",
            ["pand_uitleg_spierballen"] = "Spierballen bij een pand schrikken rivalen af: minder dreigbrieven en ingegooide ruiten, minder schade, en een overval slaan ze vaak af.",
            ["pand_weg"] = "Weg bij het pand",
            ["pand_hier"] = "staat hier",
            ["pand_niets_kok"] = "Je hebt geen lab of kwekerij.",
            ["pand_niets_boekhouder"] = "Je hebt geen legaal pand (wasstraat, restaurant, hotel, woning…) om via wit te wassen.",
            ["pand_niets_spierballen"] = "Je hebt nog geen panden.",
            ["kandidaten"] = "Kandidaten",
            ["kandidaten_uitleg"] = "Elke {0} uur staan er nieuwe mensen klaar. Handgeld nu, daarna loon %PR%.",
            ["alle"] = "Alle",
            ["loon_kort"] = "loon {0}",
            ["werven"] = "Werven {0}",
            ["nieuwe_lading"] = "Nieuwe lading",
            ["product"] = "Product",
            ["kies_product"] = "Kies een product om in te kopen.",
            ["bron"] = "Bronland (inkoop {0} per {1})",
            ["bestemming"] = "Bestemming (straatprijs per {0})",
            ["maat"] = "Omvang",
            ["koerier"] = "Koerier",
            ["chauffeur"] = "Chauffeur",
            ["spierballen"] = "Spierballen",
            ["niemand"] = "Niemand",
            ["niemand_vrij"] = "Niemand vrij",
            ["geen_koerier"] = "Geen koerier vrij: werf er een bij Mensen.",
            ["kies_route"] = "Kies een bronland en een bestemming.",
            ["kans"] = "Kans",
            ["inkoop"] = "Inkoop",
            ["winst"] = "Winst",
            ["plan_regel"] = "Smokkelkans {0}% + {1}% van je mensen · {2} {3} · waard {4} · reistijd {5} ({6})",
            ["versturen"] = "Versturen",
            ["lopend"] = "Onderweg ({0} van {1})",
            ["geen_lopend"] = "Er is niets onderweg.",
            ["kans_waarde"] = "Kans {0}% · waard {1}",
            ["aankomst"] = "tot aankomst",
            ["afgerond"] = "Afgerond",
            ["opgepakt"] = "Opgepakt: {0}",
            ["dief"] = "Ervandoor: {0}",
        };

        /// <summary>
        /// English texts with the same keys and the same {n} slots as the Dutch table, since one
        /// format call is used for both.
        /// </summary>
        private static readonly Dictionary<string, string> EnTeksten = new()
        {
            ["titel"] = "Organisation",
            ["cash"] = "Cash",
            ["sluiten"] = "Close",
            ["laden"] = "One moment…",
            ["tab_mensen"] = "People",
            ["tab_ladingen"] = "Shipments",
            ["in_dienst"] = "On the payroll: {0} of {1}",
            ["loon_regel"] = "Wages {0} per {1} hours · next payday in {2}",
            ["geen_mensen"] = "Nobody on the payroll yet. Hire a courier on the right to move shipments.",
            ["onderweg"] = "on the road",
            ["vaardigheid"] = "Skill",
            ["loyaliteit"] = "Loyalty",
            ["per_ronde"] = "%PR%",
            ["ontslaan"] = "Fire",
            ["opdracht"] = "Assign",
            ["opdracht_voor"] = "What will {0} do?",
            ["opdracht_uitleg"] = "Work you've mastered yourself, you can direct: every %RU% hours your person does it a few times and the loot is yours. If he gets caught, he's gone.",
            ["opdracht_stop"] = "Stop the job",
            ["opdracht_niets"] = "Do a few jobs yourself first; what you've done often enough, you can hand out here.",
            ["pand"] = "Property",
            ["pand_voor"] = "Where do you post {0}?",
            ["pand_uitleg_kok"] = "A cook runs a lab or grow-op: more output, less sloppiness (smaller chance of a raid) and less wear. Without a cook a lab runs at half strength.",
            ["pand_uitleg_boekhouder"] = "A bookkeeper launders dirty cash every %RU% hours through the takings of a legal business. Part of it goes to costs, and now and then there's an audit.",
            ["pand_uitleg_spierballen"] = "Muscle at a property scares rivals off: fewer threat letters and broken windows, less damage, and they often fight off a robbery.",
            ["pand_weg"] = "Take off the property",
            ["pand_hier"] = "posted here",
            ["pand_niets_kok"] = "You don't have a lab or grow-op.",
            ["pand_niets_boekhouder"] = "You don't have a legal business (car wash, restaurant, hotel, house…) to launder through.",
            ["pand_niets_spierballen"] = "You don't own any property yet.",
            ["kandidaten"] = "Candidates",
            ["kandidaten_uitleg"] = "Every {0} hours new people are available. Signing fee now, then wages %PR%.",
            ["alle"] = "All",
            ["loon_kort"] = "wage {0}",
            ["werven"] = "Hire {0}",
            ["nieuwe_lading"] = "New shipment",
            ["product"] = "Product",
            ["kies_product"] = "Pick a product to buy.",
            ["bron"] = "Source country (buy at {0} per {1})",
            ["bestemming"] = "Destination (street price per {0})",
            ["maat"] = "Size",
            ["koerier"] = "Courier",
            ["chauffeur"] = "Driver",
            ["spierballen"] = "Muscle",
            ["niemand"] = "Nobody",
            ["niemand_vrij"] = "Nobody free",
            ["geen_koerier"] = "No courier free: hire one under People.",
            ["kies_route"] = "Pick a source country and a destination.",
            ["kans"] = "Chance",
            ["inkoop"] = "Buy",
            ["winst"] = "Profit",
            ["plan_regel"] = "Smuggling chance {0}% + {1}% from your people · {2} {3} · worth {4} · travel {5} ({6})",
            ["versturen"] = "Send",
            ["lopend"] = "On the way ({0} of {1})",
            ["geen_lopend"] = "Nothing on the way.",
            ["kans_waarde"] = "Chance {0}% · worth {1}",
            ["aankomst"] = "until arrival",
            ["afgerond"] = "Finished",
            ["opgepakt"] = "Arrested: {0}",
            ["dief"] = "Ran off: {0}",
        };

        /// <summary>
        /// Request body for a job; an empty klus stops the current job.
        /// </summary>
        [Serializable] private sealed class OpdrachtBody { public string klus; }
        /// <summary>
        /// Request body for a property post; pand_id 0 takes the person off their property.
        /// </summary>
        [Serializable] private sealed class PandBody { public int pand_id; }
    }
}
