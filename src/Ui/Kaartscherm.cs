/*
 * Draws the map screen as immediate-mode GUI around a Wereldkaart, once per GUI pass: a breadcrumb
 * bar on top, a colour-and-filter panel or a goal list on the left, and an info panel on the
 * right, or stacked below the map in portrait mode. Each Teken call clears and refills _panelen,
 * and the map reads those rects through Blokkeert to ignore pointer input that lands on a panel.
 * Server data comes from Api requests started through the injected coroutine function; their
 * callbacks fill cached plan fields that later frames draw. Travel and settling post to the
 * server, hold Bezig while the request runs, and report the result through Gereisd; choosing a
 * start neighbourhood raises Gekozen.
 */
using VeltaVan.Kaart;
using VeltaVan.Net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Keeps the screen's state between frames in instance fields; only the lazily built GUIStyles
    /// are static and shared between instances.
    /// </summary>
    public sealed class Kaartscherm
    {
        /// <summary>
        /// Layout constants in unscaled GUI units: top reserve, width of the open filter panel,
        /// width of the info panel, and the outer margin.
        /// </summary>
        const float Boven = 58f, Links = 270f, Rechts = 360f, Rand = 12f;
        readonly Wereldkaart _kaart;
        /// <summary>
        /// Runs an IEnumerator as a Unity coroutine; every Api request in this class is started
        /// through it.
        /// </summary>
        readonly Func<IEnumerator, Coroutine> _start;
        readonly Api _api;
        /// <summary>
        /// Set from outside while a start neighbourhood is being chosen: it changes the back button
        /// text, adds the goal button, and swaps the travel box for the start-here box.
        /// </summary>
        public bool Kiezen;
        public Action<WijkVorm> Gekozen;
        public Action<Ik> Gereisd;
        Reisplan _plan;
        Vestigplan _vestig;
        public Action Terug;
        /// <summary>
        /// True while a travel or settle post is running; it disables the action buttons and is
        /// cleared by both the success and the error callback.
        /// </summary>
        public bool Bezig;

        Doelen _doelen;
        bool _doelenOpen;
        Doel _doel;
        Vector2 _lijstScroll, _doelScroll;
        /// <summary>
        /// Portrait state seen on the previous frame; starting false means the very first portrait
        /// frame also collapses the filters.
        /// </summary>
        bool _staandGezien = false;
        int _paneelTab = 0;
        public bool GeenHover = false;
        Vector2 _filterScroll;
        /// <summary>
        /// Built once by ChipStijlen on first use, because GUIStyle copies depend on Stijl, which
        /// is used during GUI passes.
        /// </summary>
        static GUIStyle _chipK, _chipKAan, _sectieKop, _sectieStand;
        const float ChipH = 22f, ChipRij = 26f;
        static GUIStyle _rechtsMeer;
        const float ReisHoogte = 262f, VestigHoogte = 132f;
        static GUIStyle _rijWaarde;
        bool _filtersOpen = true;
        /// <summary>
        /// Panel rects in GUI units from the current frame, filled while drawing; Blokkeert tests
        /// the pointer against them.
        /// </summary>
        readonly List<Rect> _panelen = new List<Rect>();
        /// <summary>
        /// Id of the single open filter section; an empty string means every section is closed.
        /// </summary>
        string _sectie = "product";
        /// <summary>
        /// Content height measured on the previous frame; this frame's panel and scroll view are
        /// sized from it, so a change shows one frame late.
        /// </summary>
        float _inhoudHoogte = 300f;

        public Kaartscherm(Wereldkaart kaart, Api api, Func<IEnumerator, Coroutine> start)
        {
            _kaart = kaart;
            _api = api;
            _start = start;
            // From here on the map asks this screen whether a pointer position lies under a panel
            // before it handles it.
            _kaart.Geblokkeerd = Blokkeert;
        }

        bool Blokkeert(Vector2 px)
        {
            float schaal = Stijl.Px;
            // Screen pixels become GUI units by removing the touch origin and dividing by the
            // scale: with Px 2 and origin zero, pixel (540, 200) becomes (270, 100), which falls
            // inside an open filter panel spanning x 12 to 282.
            var p = (px - Aanraak.Oorsprong) / schaal;
            return _panelen.Any(r => r.Contains(p));
        }

        /// <summary>
        /// Dropping the cached goals makes WisselDoelen fetch them again, in the new language, the
        /// next time it opens the goal panel.
        /// </summary>
        public void TaalVeranderd()
        {
            _doelen = null;
            _doel = null;
        }

        static bool Staand => Aanraak.Vol;

        /// <summary>
        /// Landscape puts the panel in a right-hand column from y 62. Portrait starts it at 42% of
        /// the base height, rounded, but never above 298: base height 1000 gives 420 with height
        /// 550, and base height 600 gives 298.
        /// </summary>
        static Rect InfoVak(float breedte)
        {
            if (!Staand) return new Rect(breedte - Rechts - Rand, 62f, Rechts, Stijl.Basishoogte - Boven - 40f);
            float boven = Mathf.Round(Mathf.Max(298f, Stijl.Basishoogte * 0.42f));
            return new Rect(Rand, boven, breedte - 24f, Stijl.Basishoogte - boven - 30f);
        }

        /// <summary>
        /// Must run once per GUI pass: it clears the panel list, works out the free map area for
        /// the map, and then draws every panel, each of which adds its own rect.
        /// </summary>
        public void Teken(float breedte)
        {
            _panelen.Clear();
            // Filters collapse only on the frame portrait mode starts, so a user who reopens them
            // afterwards keeps them open.
            if (Staand && !_staandGezien) _filtersOpen = false;
            _staandGezien = Staand;
            // Left column width: 300 for goals, Links for open filters, 150 for the collapsed
            // filter button.
            float links = _doelenOpen ? 300f : _filtersOpen ? Links : 150f;
            var info = InfoVak(breedte);
            // Free map area between the panels. With breedte 1280 and open filters in landscape it
            // starts at x 294 and is 1280 - 270 - 360 - 48 = 602 wide; in portrait it runs from y
            // 102 to 110 above the info panel.
            var vrij = Staand
                ? new Rect(Rand, 102f, breedte - 24f, info.y - Boven - 52f)
                : new Rect(links + 24f, Boven, breedte - links - Rechts - 48f, Stijl.Basishoogte - Boven - 30f);
            // The map receives the area in screen pixels, the reverse of the conversion in
            // Blokkeert.
            _kaart.Vrij = Aanraak.NaarScherm(vrij);
            TekenPad(breedte);
            // In portrait the open filter or goal panel would cover the info panel, so the info
            // panel is drawn only when both are closed.
            if (!Staand || (!_filtersOpen && !_doelenOpen)) TekenInfo(breedte);
            if (_doelenOpen) TekenDoelen();
            else TekenKleurEnFilters(breedte);
            var onder = Staand
                ? new Rect(Rand, Stijl.Basishoogte - 22f, breedte - 24f, 18f)
                : new Rect(links + 24f, Stijl.Basishoogte - 22f, breedte - links - Rechts - 48f, 18f);
            // The hint text depends on whether a keyboard is present, and is centred in the strip
            // under the free map area.
            GUI.Label(onder, Taal.T(Aanraak.Toetsenbord ? "besturing" : "besturing_aanraak"), new GUIStyle(Stijl.Klein) { alignment = TextAnchor.UpperCenter });
            if (_kaart.Laden) GUI.Label(new Rect(breedte / 2f - 60f, 66f, 120f, 22f), Taal.T("laden"), Stijl.Klein);
            // Map errors are placed just right of the left column so that they stay over the map.
            if (!string.IsNullOrEmpty(_kaart.Fout)) GUI.Label(new Rect(links + 30f, 66f, 400f, 22f), $"<color=#c8553d>{_kaart.Fout}</color>", Stijl.Tekst);
        }

        // Het kruimelpad bovenin, met rechts de terug- en doelknop.
        void TekenPad(float breedte)
        {
            // Draws the breadcrumb bar: back and goal buttons are placed from the right first,
            // then the crumbs fill from the left up to that edge.
            var balk = new Rect(Rand, 10f, breedte - 24f, 38f);
            _panelen.Add(balk);
            Stijl.PaneelVlak(balk);
            float x = balk.x + 8f;
            var k = _kaart;
            // The world crumb is always present; each deeper crumb is added only when the current
            // layer is at least that deep and its data is loaded, which relies on the Laag values
            // being ordered from world to district.
            var stappen = new List<(string, Action)> { (Taal.T("wereld"), new Action(k.NaarWereld)) };
            if (k.Huidig >= Wereldkaart.Laag.Continent && k.Wereld != null)
            {
                var c = k.Wereld.continenten.FirstOrDefault(x2 => x2.id == k.ContinentId);
                if (c != null) stappen.Add((c.naam, () => k.NaarContinent(c.id)));
            }
            // The lambdas read k.Land and k.Provincie when clicked, not when built, so they
            // navigate with the map's state at click time.
            if (k.Huidig >= Wereldkaart.Laag.Land && k.Land != null) stappen.Add((k.Land.naam, () => k.NaarLand(k.Land.id)));
            if (k.Huidig >= Wereldkaart.Laag.Provincie && k.Provincie != null) stappen.Add((k.Provincie.naam, () => k.NaarProvincie(k.Land.id, k.Provincie.id)));
            if (k.Huidig >= Wereldkaart.Laag.Stad && k.Stad != null) stappen.Add((k.Stad.naam, () => k.NaarStad(k.Land.id, k.Provincie.id, k.Stad.id)));
            if (k.Huidig >= Wereldkaart.Laag.Stadsdeel && k.Stadsdeel != null) stappen.Add((k.Stadsdeel.naam, () => k.NaarStadsdeel(k.Stadsdeel.id)));

            // rechts moves left as each button is placed, and it becomes the limit for the crumbs.
            float rechts = balk.xMax - 8f;
            string terug = Kiezen ? Taal.T("vorige_stap") : Taal.T("sluiten");
            float tb = Stijl.KnopBreedte(terug);
            rechts -= tb;
            if (GUI.Button(new Rect(rechts, balk.y + 6f, tb, 26f), terug, Stijl.Knop)) Terug?.Invoke();
            if (Kiezen)
            {
                string doel = Taal.T(_doelenOpen ? "op_de_kaart" : "kies_op_doel");
                float db = Stijl.KnopBreedte(doel);
                rechts -= db + 6f;
                if (GUI.Button(new Rect(rechts, balk.y + 6f, db, 26f), doel, Stijl.Knop)) WisselDoelen();
            }

            // de middelste stappen vallen weg tot het pad past
            float PadBreedte(int van) => stappen.Skip(van).Sum(st => Stijl.ChipBreedte(st.Item1) + 18f)
                + Stijl.ChipBreedte(stappen[0].Item1) + 18f + (van > 1 ? 22 : 0);
            // PadBreedte(van) is the width when crumbs 1 to van - 1 are hidden: the first crumb
            // plus every crumb from van, 18 per crumb, plus 22 for the ellipsis. The loop hides
            // one more middle crumb at a time and never hides the last one, so with five crumbs it
            // tries van 1, 2, 3 and stops at 4.
            int eerste = 1;
            while (eerste < stappen.Count - 1 && x + PadBreedte(eerste) > rechts - 8f) eerste++;
            for (int i = 0; i < stappen.Count; i++)
            {
                // A hidden crumb draws nothing, except that index 1 draws the single ellipsis in
                // place of all hidden ones.
                if (i > 0 && i < eerste)
                {
                    if (i == 1) { GUI.Label(new Rect(x, balk.y + 9f, 18f, ChipH), "…", Stijl.Klein); x += 18f; }
                    continue;
                }
                var (naam, actie) = stappen[i];
                float b = Stijl.ChipBreedte(naam);
                // The last crumb is drawn as active because it is the layer being shown.
                if (Stijl.ChipKnop(new Rect(x, balk.y + 8f, b, ChipH), naam, i == stappen.Count - 1)) actie();
                x += b + 4f;
                // A separator follows every crumb but the last one.
                if (i < stappen.Count - 1) { GUI.Label(new Rect(x, balk.y + 9f, 14f, ChipH), "›", Stijl.Klein); x += 14f; }
            }
        }

        /// <summary>
        /// Goals are fetched only when the panel opens with no cached list; errors are ignored, so
        /// a failed fetch leaves the panel showing its loading text.
        /// </summary>
        void WisselDoelen()
        {
            _doelenOpen = !_doelenOpen;
            if (_doelenOpen && _doelen == null)
                _start(_api.Get<Doelen>("/api/doelen", d => _doelen = d, (c, t) => { }));
        }

        /// <summary>
        /// Tab 0 is the colouring tab and tab 1 the filter tab, matching the tab order in
        /// TekenKleurEnFilters.
        /// </summary>
        public int PaneelTab { get { return _paneelTab; } set { _paneelTab = value; } }
        static void ChipStijlen()
        {
            if (_chipK != null) return;
            _chipK = new GUIStyle(Stijl.Chip) { fontSize = 11, padding = new RectOffset(7, 7, 2, 2) };
            _chipK.alignment = TextAnchor.MiddleCenter;
            _chipKAan = new GUIStyle(Stijl.ChipAan) { fontSize = 11, padding = new RectOffset(7, 7, 2, 2) };
            _chipKAan.alignment = TextAnchor.MiddleCenter;
            _sectieKop = new GUIStyle(Stijl.KleinRegel) { fontSize = 13, alignment = TextAnchor.MiddleLeft };
            _sectieKop.normal.textColor = Stijl.Wit;
            _sectieStand = new GUIStyle(Stijl.KleinRechts) { alignment = TextAnchor.MiddleRight };
        }
        static float ChipW(string tekst) => _chipKAan.CalcSize(Stijl.Inhoud(tekst)).x + 2f; // breedte met de dikke letter — anders breekt de regel in het echt
        /// <summary>
        /// Counts each selected code in the four sets, plus one for each active corruption class,
        /// rivalry class or flag: two products, corruption "hoog" and anonymous give 4.
        /// </summary>
        int AantalFilters()
        {
            var k = _kaart;
            return k.FilterProduct.Count + k.FilterFormaat.Count + k.FilterRegio.Count + k.FilterSpecialiteit.Count
                + (k.FilterCorruptie != "" ? 1 : 0) + (k.FilterRivaliteit != "" ? 1 : 0) + (k.FilterWeinigToezicht ? 1 : 0) + (k.FilterAnoniem ? 1 : 0);
        }
        /// <summary>
        /// Clears every filter and then calls FiltersVeranderd; every change to the filter state in
        /// this class is followed by that call.
        /// </summary>
        void WisFilters()
        {
            var k = _kaart;
            k.FilterProduct.Clear(); k.FilterFormaat.Clear(); k.FilterRegio.Clear(); k.FilterSpecialiteit.Clear();
            k.FilterCorruptie = k.FilterRivaliteit = ""; k.FilterWeinigToezicht = k.FilterAnoniem = false;
            k.FiltersVeranderd();
        }
        // Staand een kaartje dat pas openklapt op de filterknop — vóór de duim het in beslag neemt.
        void TekenKleurEnFilters(float schermBreedte)
        {
            ChipStijlen();
            int gekozen = AantalFilters();
            // Collapsed, the panel is a single button whose label carries the active filter count;
            // it still registers as a panel so clicks on it do not reach the map.
            if (!_filtersOpen)
            {
                string etiket = Taal.T("kleur_en_filters") + (gekozen > 0 ? $"  <color=#e3c27a>{gekozen}</color>" : "");
                var doos = new Rect(Rand, 62f, Mathf.Max(150f, Stijl.ChipBreedte(etiket) + 24f), 34f);
                _panelen.Add(doos);
                Stijl.PaneelVlak(doos);
                if (GUI.Button(new Rect(doos.x + 6f, doos.y + 5f, doos.width - Rand, 24f), etiket, Stijl.Chip)) _filtersOpen = true;
                return;
            }
            float breedte = Staand ? schermBreedte - 24f : Links;
            float maxH = Stijl.Basishoogte - Boven - 40f;
            // Height is the 42-unit tab header plus last frame's content height plus 6, capped at
            // the free height: content 300 gives 348 unless maxH is smaller.
            float hoogte = Mathf.Min(maxH, 42f + _inhoudHoogte + 6f);
            var doosK = new Rect(Rand, 62f, breedte, hoogte);
            _panelen.Add(doosK);
            Stijl.PaneelVlak(doosK);
            string[] tabs = { Taal.T("kleur_op"), Taal.T("filters") + (gekozen > 0 ? $"  <color=#e3c27a>{gekozen}</color>" : "") };
            float tx = doosK.x + 10f;
            for (int i = 0; i < tabs.Length; i++)
            {
                float b = Stijl.ChipBreedte(tabs[i]) + 14f;
                // Switching tabs resets the scroll, because the other tab has different content
                // and height.
                if (Stijl.ChipKnop(new Rect(tx, doosK.y + 9f, b, 24f), tabs[i], _paneelTab == i)) { _paneelTab = i; _filterScroll = Vector2.zero; }
                tx += b + 6f;
            }
            // The minus button collapses the panel; the next frame then takes the early return
            // above.
            if (GUI.Button(new Rect(doosK.xMax - 34f, doosK.y + 10f, 24f, ChipH), "–", Stijl.Chip)) _filtersOpen = false;
            Stijl.Vlak(new Rect(doosK.x + 10f, doosK.y + 42f - 1f, doosK.width - 20f, 1f), Stijl.Rand);
            var vl = new Rect(doosK.x + 2f, doosK.y + 42f, doosK.width - 4f, doosK.height - 42f - 4f);
            // 18 units are held back for the vertical scrollbar only when the content is taller
            // than the view, with 1 unit of slack so rounding does not make it flicker.
            float binnenbreedte = vl.width - (_inhoudHoogte > vl.height + 1 ? 18 : 0);
            _filterScroll = Aanraak.BeginScrollView(vl, _filterScroll, new Rect(0, 0, binnenbreedte, _inhoudHoogte), false, false);
            // The tab returns the y below its content, which is stored as the height for the next
            // frame's layout.
            _inhoudHoogte = (_paneelTab == 0 ? TekenKleurTab(binnenbreedte, 8f) : TekenFilterTab(binnenbreedte, 8f)) + 4f;
            GUI.EndScrollView();
        }

        /// <summary>
        /// Lays out the colouring options as a grid of equal chips, then the product picker when it
        /// applies, then the legend, and returns the y below the last item.
        /// </summary>
        float TekenKleurTab(float w, float y)
        {
            var k = _kaart; var wereld = k.Wereld;
            var opties = new (Wereldkaart.Kleur k, string t)[]
            {
                (Wereldkaart.Kleur.Geen, "geen"), (Wereldkaart.Kleur.Regio, "regio"), (Wereldkaart.Kleur.Corruptie, "corruptie"),
                (Wereldkaart.Kleur.Rivaliteit, "rivaliteit"), (Wereldkaart.Kleur.Zorg, "zorg"), (Wereldkaart.Kleur.Toezicht, "toezicht"),
                (Wereldkaart.Kleur.Anonimiteit, "anonimiteit"), (Wereldkaart.Kleur.Specialiteit, "specialiteit"),
                (Wereldkaart.Kleur.Welvaart, "welvaart"), (Wereldkaart.Kleur.Beleid, "drugsbeleid"), (Wereldkaart.Kleur.Product, "product"),
            };
            // The three extra colourings are added only when the map reports HeeftInvloed.
            if (k.HeeftInvloed)
                opties = opties.Concat(new[] { (Wereldkaart.Kleur.Naam, "naam_kaart"), (Wereldkaart.Kleur.Bekendheid, "bekendheid"), (Wereldkaart.Kleur.Bereik, "bereik") }).ToArray();
            int cols = w > 420f ? 3 : 2;
            // Chip width shares the space minus 10 on each side and 6 between columns: w 400 gives
            // 2 columns of 187, and w 500 gives 3 columns of 156.
            float b = (w - 20f - (cols - 1) * 6f) / cols;
            for (int i = 0; i < opties.Length; i++)
            {
                // Chips fill row by row: with 2 columns, option 4 lands in column 0, row 2, at y +
                // 52.
                var r = new Rect(10f + i % cols * (b + 6f), y + i / cols * ChipRij, b, ChipH);
                string etiket2 = Stijl.Afkappen(Taal.T(opties[i].t), _chipK, b - 14);
                if (GUI.Button(r, etiket2, k.KleurOp == opties[i].k ? _chipKAan : _chipK)) { k.KleurOp = opties[i].k; k.FiltersVeranderd(); }
            }
            // Rounds the row count up: 11 options in 2 columns take 6 rows, so y moves down 6 × 26
            // + 4 = 160.
            y += ((opties.Length + cols - 1) / cols) * ChipRij + 4f;
            // producten na de keuze; bij Bereik is dát de keuze
            var kool = k.KleurOp;
            // The product picker appears for both the Product and the Bereik colouring, and the
            // chosen product is stored in KleurProduct.
            if ((kool == Wereldkaart.Kleur.Product || kool == Wereldkaart.Kleur.Bereik) && wereld?.producten != null)
            {
                // Passing -1 as the count hides the number on the chip and keeps it enabled in
                // ChipRegels.
                Stijl.SectieKop(ref y, w, Taal.T("product").ToUpperInvariant());
                y = ChipRegels(w, y, wereld.producten.Select(p => (p.naam, k.KleurProduct == p.code, -1)).ToList(),
                    i => { k.KleurProduct = wereld.producten[i].code; k.FiltersVeranderd(); });
            }
            // De legenda bij wat ingekleurd wordt.
            var legenda = k.Legenda().ToList();
            // Each legend entry has a colour swatch with a thin line below it and a label trimmed
            // to fit, taking 20 units per entry.
            if (legenda.Count > 0)
            {
                Stijl.SectieKop(ref y, w, Taal.T("legenda").ToUpperInvariant());
                foreach (var (kleur, tekst) in legenda)
                {
                    Stijl.Vlak(new Rect(Rand, y + 4f, 16f, 11f), kleur);
                    Stijl.Vlak(new Rect(Rand, y + 15f, 16f, 1f), new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.35f));
                    GUI.Label(new Rect(36f, y, w - 46f, 20f), Stijl.Afkappen(tekst, Stijl.KleinRegel, w - 46f), Stijl.KleinRegel);
                    y += 20f;
                }
            }
            return y + 4f;
        }

        /// <summary>
        /// Draws the remaining-place count and the clear button, then one collapsible section per
        /// filter kind, and returns the y below the content.
        /// </summary>
        float TekenFilterTab(float w, float y)
        {
            var k = _kaart; var wereld = k.Wereld;
            int gekozen = AantalFilters();
            // Tel takes a key and an action; elsewhere here the action sets one trial filter
            // value, such as replacing the product set with only that product, while here it
            // changes nothing, so "nu" gives the count under the current filters. Product chips
            // use such counts too.
            int n = k.Tel("nu", () => { });
            GUI.Label(new Rect(10f, y, w - 100f, ChipH), $"<color=#e3c27a>{Taal.T("plaatsen_over", Opmaak.Aantal(n))}</color>", Stijl.KopRegel);
            // The clear button is disabled when no filter is set; GUI.enabled is restored right
            // after so the rest of the tab is not greyed out.
            GUI.enabled = gekozen > 0;
            float wb = Mathf.Max(64f, ChipW(Taal.T("wissen")) + 8f);
            if (GUI.Button(new Rect(w - 10f - wb, y, wb, ChipH), Taal.T("wissen"), _chipK)) WisFilters();
            GUI.enabled = true;
            y += ChipH + 8f;

            // Draws a section header and returns whether the section is open; it moves the shared
            // y, so callers must draw the body right after it returns true.
            bool Sectie(string id, string titel, int aantal)
            {
                var r = new Rect(4f, y, w - 8f, 28f);
                bool open = _sectie == id;
                // het vakje verraadt dat het een knop is — een kop wachtte anders gewoon op een klap
                if (r.Contains(Event.current.mousePosition) || open) Stijl.Vlak(r, new Color(1, 1, 1, open ? 0.035f : 0.025f));
                // The arrow shows the open state, and the right side shows how many filters are
                // set or the word for all.
                GUI.Label(new Rect(r.x + 8f, r.y, r.width - 110f, r.height), $"<color=#c9a24f>{(open ? "▾" : "›")}</color>  {titel}", _sectieKop);
                var stand = aantal > 0 ? $"<color=#e3c27a>{Taal.T("filter_gekozen", aantal)}</color>" : Taal.T("alles").ToLowerInvariant();
                GUI.Label(new Rect(r.xMax - 108f, r.y, 100f, r.height), stand, _sectieStand);
                // de hele kop is de knop — KleinRegel is één regel hoog en dan was alleen het tekstje te raken
                if (GUI.Button(r, GUIContent.none, GUIStyle.none)) { _sectie = open ? "" : id; open = !open; }
                // The header is 28 high; an open section gets 7 units of space before its chips
                // and a closed one gets 2.
                y += 28f;
                Stijl.Vlak(new Rect(10f, y, w - 20f, 1f), new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.14f));
                y += open ? 7 : 2;
                return open;
            }

            // Product eerst — het vaakst het eerste filter.
            // De getallen achter de keuzes: openstaand per stand nu, zodat je meteen ziet wat een keuze meeneemt.
            if (wereld?.producten != null && Sectie("product", Taal.T("product"), k.FilterProduct.Count))
                y = ChipRegels(w, y, wereld.producten.Select(p => (p.naam, k.FilterProduct.Contains(p.code), k.Tel("p:" + p.code, () => { k.FilterProduct.Clear(); k.FilterProduct.Add(p.code); }))).ToList(),
                    i => { Wissel(k.FilterProduct, wereld.producten[i].code); k.FiltersVeranderd(); });

            // corruptie / rivaliteit: grove stand uit het getal
            var klassen = new[] { ("", "alles"), ("laag", "weinig"), ("midden", "gemiddeld"), ("hoog", "veel") };
            // Corruption and rivalry each hold one class code; the empty code means no filter, and
            // "laag", "midden" and "hoog" are compared with the class the map derives from a
            // country's value.
            if (Sectie("corruptie", Taal.T("corruptie"), k.FilterCorruptie != "" ? 1 : 0))
                y = ChipRegels(w, y, klassen.Select(c => (Taal.T(c.Item2), k.FilterCorruptie == c.Item1, k.Tel("c:" + c.Item1, () => k.FilterCorruptie = c.Item1))).ToList(),
                    i => { k.FilterCorruptie = klassen[i].Item1; k.FiltersVeranderd(); });
            if (Sectie("rivaliteit", Taal.T("rivaliteit"), k.FilterRivaliteit != "" ? 1 : 0))
                y = ChipRegels(w, y, klassen.Select(c => (Taal.T(c.Item2), k.FilterRivaliteit == c.Item1, k.Tel("r:" + c.Item1, () => k.FilterRivaliteit = c.Item1))).ToList(),
                    i => { k.FilterRivaliteit = klassen[i].Item1; k.FiltersVeranderd(); });

            // woonwijk is voor een plaats waar je woont — er is overal wel minstens één
            if (wereld?.specialiteiten != null)
            {
                // Chips are built from the filtered array sp, so the click index must look up sp
                // and not the world's full list.
                var sp = wereld.specialiteiten.Where(c => c.code != "woonwijk").ToArray();
                if (Sectie("specialiteit", Taal.T("specialiteit"), k.FilterSpecialiteit.Count))
                    y = ChipRegels(w, y, sp.Select(c => (c.naam, k.FilterSpecialiteit.Contains(c.code), k.Tel("s:" + c.code, () => { k.FilterSpecialiteit.Clear(); k.FilterSpecialiteit.Add(c.code); }))).ToList(),
                        i => { Wissel(k.FilterSpecialiteit, sp[i].code); k.FiltersVeranderd(); });
            }

            // Rust — samen met "weinig toezicht": wie ergens onder het toezicht uit wil, hoeft niet heen en weer
            // te schakelen tussen twee paneeltjes.
            if (Sectie("rust", Taal.T("kaart_sectie_rust"), (k.FilterWeinigToezicht ? 1 : 0) + (k.FilterAnoniem ? 1 : 0)))
                y = ChipRegels(w, y, new List<(string, bool, int)>
                {
                    (Taal.T("weinig_toezicht"), k.FilterWeinigToezicht, k.Tel("t", () => k.FilterWeinigToezicht = true)),
                    (Taal.T("anoniem"),         k.FilterAnoniem,        k.Tel("a", () => k.FilterAnoniem = true)),
                }, i => { if (i == 0) k.FilterWeinigToezicht = !k.FilterWeinigToezicht; else k.FilterAnoniem = !k.FilterAnoniem; k.FiltersVeranderd(); });

            if (wereld?.formaten != null && Sectie("formaat", Taal.T("plaatsformaat"), k.FilterFormaat.Count))
                y = ChipRegels(w, y, wereld.formaten.Select(f => (f.naam, k.FilterFormaat.Contains(f.code), k.Tel("f:" + f.code, () => { k.FilterFormaat.Clear(); k.FilterFormaat.Add(f.code); }))).ToList(),
                    i => { Wissel(k.FilterFormaat, wereld.formaten[i].code); k.FiltersVeranderd(); });
            if (wereld?.continenten != null)
            {
                // Only open continents get a chip, and the click index is looked up in that same
                // filtered array.
                var open = wereld.continenten.Where(c => c.open).ToArray();
                if (Sectie("regio", Taal.T("regio"), k.FilterRegio.Count))
                    y = ChipRegels(w, y, open.Select(c => (c.naam, k.FilterRegio.Contains(c.id), k.Tel("g:" + c.id, () => { k.FilterRegio.Clear(); k.FilterRegio.Add(c.id); }))).ToList(),
                        i => { Wissel(k.FilterRegio, open[i].id); k.FiltersVeranderd(); });
            }
            return y + 6f;
        }
        /// <summary>
        /// Toggles membership: Remove returns false when the code is absent, and then it is added.
        /// </summary>
        static void Wissel(HashSet<string> set, string code) { if (!set.Remove(code)) set.Add(code); }
        /// <summary>
        /// Flows chips left to right, each as wide as its label, and wraps when a chip would cross
        /// the right edge at w - 10, and returns the y below the last row plus 6.
        /// </summary>
        static float ChipRegels(float w, float y, List<(string tekst, bool aan, int n)> chips, Action<int> klik)
        {
            // elke knop zo breed als zijn tekst — eentje de helft van de rij brak die in tweeën
            float x = 10f;
            for (int i = 0; i < chips.Count; i++)
            {
                var (t, aan, n) = chips[i];
                // A count of zero or more is shown after the name; -1 means no count.
                string label = n >= 0 ? $"{t}  <color=#8a8478>{Opmaak.Aantal(n)}</color>" : t;
                // A chip never exceeds the inner width, so a very long label still gets a row to
                // itself.
                float cw = Mathf.Min(w - 20f, ChipW(label));
                // Wraps unless the chip is first in its row: with w 270, x 150 and a 120-wide
                // chip, 270 > 260, so it moves to x 10 on the next row.
                if (x + cw > w - 10f && x > 10f) { x = 10f; y += ChipRij; }
                bool vorige = GUI.enabled;
                // Combined with the previous state so a surrounding disabled scope stays disabled;
                // the previous value is put back after the button.
                GUI.enabled = vorige && (n != 0 || aan); // niets meer te halen is niet hetzelfde als niet gekozen
                if (GUI.Button(new Rect(x, y, cw, ChipH), label, aan ? _chipKAan : _chipK)) klik(i);
                GUI.enabled = vorige;
                // 5 units between chips in a row.
                x += cw + 5f;
            }
            // y is the top of the last row, so one row pitch plus 6 gives the space below it.
            return y + ChipRij + 6f;
        }

        // "waarom"-zinnen per filter: waarom doet dit land mee of niet.
        IEnumerable<string> Duiding(LandVorm l)
        {
            // Yields the explanation lines for a hovered country: first the line for the current
            // colouring, then one line on whether the country passes the filters.
            var k = _kaart;
            switch (k.KleurOp)
            {
                case Wereldkaart.Kleur.Corruptie: yield return Taal.T("duid_corruptie_" + Wereldkaart.CorruptieKlasse(l.corruptie)); break;
                case Wereldkaart.Kleur.Rivaliteit: yield return Taal.T("duid_rivaliteit_" + Wereldkaart.RivaliteitKlasse(l.rivaliteit)); break;
                // nh sorts a value into "laag" below the first bound, "midden" below the second,
                // and "hoog" from there on: zorg 70 with bounds 60 and 80 gives "midden", so the
                // key becomes "duid_zorg_midden".
                case Wereldkaart.Kleur.Zorg: yield return Taal.T("duid_zorg_" + nh(l.zorg, 60f, 80f)); break;
                case Wereldkaart.Kleur.Toezicht: yield return Taal.T("duid_toezicht_" + nh(l.toezicht, 40f, 55f)); break;
                case Wereldkaart.Kleur.Anonimiteit: yield return Taal.T("duid_anonimiteit_" + nh(l.anonimiteit, 40f, 55f)); break;
                case Wereldkaart.Kleur.Welvaart: yield return Taal.T("duid_welvaart_" + nh(l.inkomen, 8000f, 30000f)); break;
                case Wereldkaart.Kleur.Beleid: yield return Taal.T("duid_beleid_" + l.beleid); break;
                case Wereldkaart.Kleur.Regio: yield return l.unie != "" ? Taal.T("duid_unie", UnieNaam(l.unie)) : Taal.T("duid_geen_unie"); break;
                // Only when a product is chosen; one line each for making, transit and market, or
                // the "niets" line when none of them apply.
                case Wereldkaart.Kleur.Product when !string.IsNullOrEmpty(k.KleurProduct):
                    string naam = k.Wereld?.producten.FirstOrDefault(p => p.code == k.KleurProduct)?.naam ?? k.KleurProduct;
                    if (l.productie.Contains(k.KleurProduct)) yield return Taal.T("duid_maakt", naam);
                    if (l.doorvoer.Contains(k.KleurProduct)) yield return Taal.T("duid_doorvoer", naam);
                    if (l.markt != null && l.markt.Contains(k.KleurProduct)) yield return Taal.T("duid_markt", naam);
                    if (!l.productie.Contains(k.KleurProduct) && !l.doorvoer.Contains(k.KleurProduct)
                        && (l.markt == null || !l.markt.Contains(k.KleurProduct))) yield return Taal.T("duid_niets", naam);
                    break;
            }
            // True when any filter is set, so the green summary appears only while filtering.
            bool filterAan = k.FilterProduct.Count + k.FilterRegio.Count + k.FilterSpecialiteit.Count + k.FilterFormaat.Count > 0
                || k.FilterCorruptie != "" || k.FilterRivaliteit != "" || k.FilterWeinigToezicht || k.FilterAnoniem;
            // "waarom doet het niet mee"
            var buiten = new List<string>();
            // A product filter passes when the country makes, transits or markets any one of the
            // selected products.
            if (k.FilterProduct.Count > 0 && !k.FilterProduct.Any(p => l.productie.Contains(p) || l.doorvoer.Contains(p) || (l.markt != null && l.markt.Contains(p))))
                buiten.Add(Taal.T("waarom_product"));
            if (k.FilterCorruptie != "" && Wereldkaart.CorruptieKlasse(l.corruptie) != k.FilterCorruptie)
                buiten.Add(Taal.T("waarom_corruptie"));
            if (k.FilterRivaliteit != "" && Wereldkaart.RivaliteitKlasse(l.rivaliteit) != k.FilterRivaliteit)
                buiten.Add(Taal.T("waarom_rivaliteit"));
            // Reasons are collected for product, corruption, rivalry and region.
            if (k.FilterRegio.Count > 0 && !k.FilterRegio.Contains(l.continent)) buiten.Add(Taal.T("waarom_regio"));
            // With reasons, one line lists them all; otherwise, while filters are active, the line
            // gives the number of visible cities in the country.
            if (buiten.Count > 0) yield return $"<color=#c8553d>{Taal.T("buiten_filters", string.Join(", ", buiten))}</color>";
            else if (filterAan) yield return $"<color=#7fa66a>{Taal.T("binnen_filters", Aantal(l))}</color>";
        }
        /// <summary>
        /// Counts the world's cities in this country whose dot the map currently shows, or 0 when
        /// no world is loaded.
        /// </summary>
        string Aantal(LandVorm l) => Opmaak.Aantal(_kaart.Wereld?.steden.Count(s => s.land_id == l.id && _kaart.StipZichtbaar(s)) ?? 0);

        /// <summary>
        /// Draws the goal panel: heading, explanation, then a scrolling list where one goal at a
        /// time can be expanded to show its text and suggested places.
        /// </summary>
        void TekenDoelen()
        {
            var doos = new Rect(Rand, 62f, 300f, Stijl.Basishoogte - Boven - 40f);
            _panelen.Add(doos);
            Stijl.PaneelVlak(doos);
            GUI.Label(new Rect(doos.x + Rand, doos.y + 8f, doos.width - 24f, 26f), Taal.T("waar_beginnen"), Stijl.Kop);
            GUI.Label(new Rect(doos.x + Rand, doos.y + 32f, doos.width - 24f, 34f), Taal.T("doel_uitleg"), Stijl.Klein);

            // Nothing is fetched here, so the loading text stays until WisselDoelen's request has
            // filled _doelen.
            if (_doelen == null) { GUI.Label(new Rect(doos.x + Rand, doos.y + 72f, 200f, 22f), Taal.T("laden"), Stijl.Klein); return; }

            var vl = new Rect(doos.x + 6f, doos.y + 70f, doos.width - 12f, doos.height - 76f);
            // Matches the drawing below: 30 per goal, plus 66 text and 24 career line and 40 per
            // place for the expanded goal. Six goals with an expanded goal of three places give
            // 180 + 90 + 120 = 390.
            float binnenH = _doelen.doelen.Length * 30f + (_doel == null ? 0 : 90f + _doel.plaatsen.Length * 40f);
            var binnen = new Rect(0f, 0f, vl.width - 18f, binnenH);
            _doelScroll = Aanraak.BeginScrollView(vl, _doelScroll, binnen, false, false);
            float y = 0f;
            foreach (var d in _doelen.doelen)
            {
                // Clicking the expanded goal collapses it, and clicking another one moves the
                // expansion there.
                if (Stijl.ChipKnop(new Rect(4f, y, binnen.width - 8f, ChipRij), d.naam, d == _doel)) _doel = d == _doel ? null : d;
                y += 30f;
                if (d == _doel)
                {
                    GUI.Label(new Rect(8f, y, binnen.width - 16f, 66f), d.tekst, Stijl.Klein); y += 66f;
                    GUI.Label(new Rect(8f, y, binnen.width - 16f, 20f), Taal.T("loopbaan_past", d.loopbaan), Stijl.Klein); y += 24f;
                    foreach (var p in d.plaatsen)
                    {
                        string tekst = $"{p.naam}  <size=11><color=#9c9488>{p.formaat} · {p.provincie}, {p.land}</color></size>";
                        // A place button navigates the map straight to that city using its
                        // country, province and city ids.
                        if (GUI.Button(new Rect(Rand, y, binnen.width - 20f, 34f), tekst, Stijl.Knop)) _kaart.NaarStad(p.land_id, p.provincie_id, p.id);
                        y += 40f;
                    }
                }
            }
            GUI.EndScrollView();
        }

        /// <summary>
        /// Draws the info panel: an optional picture, then details for the hovered thing or the
        /// current layer, then the travel card or the start card pinned to the bottom.
        /// </summary>
        void TekenInfo(float breedte)
        {
            var r = InfoVak(breedte);
            _panelen.Add(r);
            Stijl.PaneelVlak(r);
            var k = _kaart;
            float y = r.y + 10f;

            // Titel, Regel and Tekst are local functions that share y, so each advances the cursor
            // by the height it drew.
            void Titel(string tekst, string onder)
            {
                GUI.Label(new Rect(r.x + 14f, y, r.width - 28f, 30f), tekst, Stijl.Titel);
                y += 30f;
                if (!string.IsNullOrEmpty(onder))
                {
                    // The subtitle height is measured at the panel's text width so wrapped lines
                    // push the following rows down; it is at least 20.
                    float hoogte = Mathf.Max(20f, Stijl.Klein.CalcHeight(new GUIContent(onder), r.width - 28f));
                    GUI.Label(new Rect(r.x + 14f, y, r.width - 28f, hoogte), onder, Stijl.Klein);
                    y += hoogte;
                }
                y += 6f;
            }
            void Regel(string label, string waarde)
            {
                if (_rechtsMeer == null) _rechtsMeer = new GUIStyle(Stijl.Rechts) { wordWrap = true };
                // Values start at x + 160 and get the width left after 174 units: a 360-wide panel
                // gives 186, and long values wrap and grow the row.
                float bw = r.width - 174f;
                float hoogte = Mathf.Max(20f, _rechtsMeer.CalcHeight(new GUIContent(waarde), bw));
                GUI.Label(new Rect(r.x + 14f, y, 150f, 20f), label, Stijl.Klein);
                GUI.Label(new Rect(r.x + 160f, y, bw, hoogte), waarde, _rechtsMeer);
                y += hoogte + 1f;
            }
            void Tekst(string tekst)
            {
                float hoogte = Stijl.Klein.CalcHeight(new GUIContent(tekst), r.width - 28f);
                GUI.Label(new Rect(r.x + 14f, y, r.width - 28f, hoogte), tekst, Stijl.Klein);
                y += hoogte + 6f;
            }

            // The picture follows a hovered country at country level or higher when no dot is
            // hovered, and otherwise the current country.
            string beeldland = null, beeldcontinent = null;
            if (k.HoverStip == null && k.Hover?.Data is LandVorm hl && k.Huidig <= Wereldkaart.Laag.Land)
            { beeldland = hl.id; beeldcontinent = hl.continent; }
            else if (k.Huidig == Wereldkaart.Laag.Land && k.Land != null)
            { beeldland = k.Land.id; beeldcontinent = k.Wereld?.landen.FirstOrDefault(x => x.id == k.Land.id)?.continent; }
            string beeldprovincie = (k.Hover?.Data as ProvincieVorm)?.naam;
            if (beeldland != null)
            {
                var blok = BeeldBank.Wereld(beeldland, beeldcontinent, beeldprovincie);
                if (blok != null)
                {
                    var vak = new Rect(r.x + 1f, r.y + 1f, r.width - 2f, 128f);
                    BeeldBank.Teken(vak, blok, false, 1f);
                    BeeldBank.VerloopOnder(vak, 0.75f, 0.95f);
                    // With a picture the text starts at 84, inside the 128-high picture whose
                    // lower part is faded by VerloopOnder.
                    y = r.y + 84f;
                }
            }

            // GeenHover: alleen het huidige gebied, zonder wat onder de aanwijzer ligt.
            if (GeenHover) TekenHuidig(r, ref y, Titel, Regel, Tekst);
            else if (k.HoverStip != null)
            {
                // A hovered city dot takes priority over any hovered shape.
                var s = k.HoverStip;
                Titel(s.naam, k.Wereld.landen.FirstOrDefault(l => l.id == s.land_id)?.naam);
                Regel(Taal.T("plaatsformaat"), k.Wereld.formaten.FirstOrDefault(f => f.code == s.formaat)?.naam ?? s.formaat);
                Regel(Taal.T("inwoners"), Opmaak.Aantal(s.inwoners));
                Tekst(Taal.T("klik_inzoomen"));
            }
            else switch (k.Hover?.Data)
            {
                // Countries are described only at country level or higher; deeper, a hovered
                // country falls through to the current-layer view.
                case LandVorm l when k.Huidig <= Wereldkaart.Laag.Land:
                    Titel(l.naam, ContinentNaam(l.continent) + (l.unie != "" ? " · " + UnieNaam(l.unie) : ""));
                    // A closed country shows only its title and continent line.
                    if (l.open)
                    {
                        foreach (string d in Duiding(l)) Tekst(d);
                        Regel(Taal.T("inkomen"), Opmaak.Geld(l.inkomen));
                        Regel(Taal.T("corruptie"), $"{l.corruptie} / 100");
                        Regel(Taal.T("rivaliteit"), $"{Mathf.RoundToInt(l.rivaliteit)} / 100");
                        Regel(Taal.T("zorg"), $"{l.zorg} / 100"); Regel(Taal.T("drugsbeleid"), k.Wereld.beleid.FirstOrDefault(b => b.code == l.beleid)?.naam ?? "");
                        // Producten turns codes into names and joins them; an empty list gives "",
                        // which skips the row.
                        string prod = Producten(l.productie), door = Producten(l.doorvoer), markt = Producten(l.markt ?? Array.Empty<string>());
                        if (prod != "") Regel(Taal.T("productie"), prod);
                        if (door != "") Regel(Taal.T("doorvoer"), door);
                        if (markt != "") Regel(Taal.T("afzetmarkt"), markt);
                        if (l.spelers > 0) Regel(Taal.T("spelers"), l.spelers.ToString());
                    }
                    break;
                case ProvincieVorm p:
                    Titel(p.naam, k.Land?.naam);
                    Regel(Taal.T("oppervlakte"), Opmaak.Km2(p.km2));
                    if (p.open) { Regel(Taal.T("plaatsen_open"), p.plaatsen.ToString()); Regel(Taal.T("spelers"), p.spelers.ToString()); }
                    break;
                case StadVorm s:
                    Titel(s.naam, s.formaat.naam);
                    StadRegels(s.inwoners, s.km2, s.formaat, s.spelers, Regel);
                    Regel(Taal.T("stadsdelen"), s.stadsdelen.ToString()); Regel(Taal.T("wijken"), s.wijken.ToString());
                    break;
                case WijkVorm w:
                    Titel(w.naam, w.stadsdeel_naam + ", " + k.Stad?.naam);
                    WijkRegels(w, Regel);
                    break;
                default:
                    TekenHuidig(r, ref y, Titel, Regel, Tekst);
                    break;
            }

            // The travel card is shown only when not choosing a start; in choosing mode the start
            // card below takes its place.
            if (!Kiezen) TekenReizen(r);
            var gekozen = k.GekozenWijk;
            // Shown only while choosing and once the map has a chosen neighbourhood; its button is
            // disabled while Bezig and raises Gekozen with that neighbourhood.
            if (Kiezen && gekozen != null)
            {
                var vu = new Rect(r.x + 8f, r.yMax - 128f, r.width - 16f, 120f);
                Stijl.Vlak(vu, new Color(0.83f, 0.69f, 0.22f, 0.12f));
                GUI.Label(new Rect(vu.x + 10f, vu.y + 6f, vu.width - 20f, 18f), Taal.T("jouw_startplek"), Stijl.Klein);
                GUI.Label(new Rect(vu.x + 10f, vu.y + 24f, vu.width - 20f, 24f), gekozen.naam, Stijl.Kop);
                GUI.Label(new Rect(vu.x + 10f, vu.y + 46f, vu.width - 20f, 20f), gekozen.stadsdeel_naam + ", " + k.Stad?.naam + ", " + k.Provincie?.naam + ", " + k.Land?.naam, Stijl.Klein);
                GUI.enabled = !Bezig;
                if (GUI.Button(new Rect(vu.x + 10f, vu.y + 72f, vu.width - 20f, 38f), Taal.T("hier_begin_ik"), Stijl.Knop))
                    Gekozen?.Invoke(gekozen);
                GUI.enabled = true;
            }
        }

        /// <summary>
        /// Height of the card TekenInfo pins to the bottom of the panel, plus 8, so Lijst can stop
        /// above it: the start card while choosing, the travel card for another neighbourhood, the
        /// settle card for one's own neighbourhood once that plan says op_reis, and 0 when no card
        /// is drawn.
        /// </summary>
        float KaartjeHoogte()
        {
            var w = _kaart.GekozenWijk;
            if (w == null) return 0f;
            if (Kiezen) return 128f + 8f;
            if (w.id != _kaart.EigenWijk) return ReisHoogte + 8f;
            if (_vestig != null && _vestig.op_reis && _vestigWijk == w.id) return VestigHoogte + 8f;
            return 0f;
        }
        /// <summary>
        /// Key of the most recent plan request; a response is used only when its neighbourhood
        /// still matches.
        /// </summary>
        string _planWijk = "", _planMiddel = "";
        /// <summary>
        /// Builds the path from the neighbourhood id with an optional means of travel: ids "abc"
        /// and "x" give "/api/reizen/abc?middel=x". It does not clear _plan, so the old plan stays
        /// visible until the new one arrives.
        /// </summary>
        void HaalPlan(string wijk, string middel)
        {
            _planWijk = wijk; _planMiddel = middel ?? "";
            string pad = $"/api/reizen/{wijk}" + (string.IsNullOrEmpty(middel) ? "" : "?middel=" + middel);
            _start(_api.Get<Reisplan>(pad, p => { if (_planWijk == wijk) _plan = p; }, (c, t) => { }));
        }
        // Reisplan — hoe je er komt en wat het kost.
        void TekenReizen(Rect r)
        {
            // Draws the travel card for the chosen neighbourhood, or switches to the settle card
            // when it is one's own.
            var k = _kaart;
            var w = k.GekozenWijk;
            // Without a chosen neighbourhood the plan key is cleared, so choosing the same one
            // again fetches a fresh plan.
            if (w == null) { _plan = null; _planWijk = ""; return; }
            if (w.id == k.EigenWijk) { _plan = null; _planWijk = ""; TekenVestigen(r, w); return; } // niet zelf oversteken
            // Clearing the settle state here means returning to one's own neighbourhood later
            // fetches a fresh settle plan.
            _vestigWijk = ""; _vestig = null;
            // Fetches once per neighbourhood and keeps the last chosen means of travel for the new
            // request.
            if (_planWijk != w.id) { _plan = null; HaalPlan(w.id, _planMiddel); }
            var vak = new Rect(r.x + 8f, r.yMax - ReisHoogte - 8f, r.width - 16f, ReisHoogte);
            Stijl.Vlak(vak, new Color(0.79f, 0.64f, 0.31f, 0.12f));
            float x = vak.x + 10f, b = vak.width - 20f, y = vak.y;
            GUI.Label(new Rect(x, y + 6f, b, 18f), Taal.T("reizen_kop"), Stijl.Klein);
            GUI.Label(new Rect(x, y + 22f, b, 22f), w.naam, Stijl.KopRegel);
            if (_plan == null) { GUI.Label(new Rect(x, y + 48f, 200f, 20f), Taal.T("laden"), Stijl.Klein); return; }
            var middelen = _plan.middelen ?? Array.Empty<Reismiddel>();
            if (middelen.Length > 0)
            {
                // Means of travel share the row with 6 between them: width 324 with three means
                // gives (324 - 12) / 3 = 104 each.
                float mb = (b - (middelen.Length - 1) * 6f) / middelen.Length;
                for (int i = 0; i < middelen.Length; i++)
                {
                    var m = middelen[i];
                    // Clicking the already chosen means does nothing; another one requests a new
                    // plan for that means.
                    if (GUI.Button(new Rect(x + i * (mb + 6f), y + 48f, mb, ChipRij), m.naam, m.gekozen ? Stijl.ChipAan : Stijl.Chip) && !m.gekozen) HaalPlan(w.id, m.id);
                }
            }
            else GUI.Label(new Rect(x, y + 52f, b, 18f), Taal.T("reis_binnen_plaats"), Stijl.Klein);
            void Regel(float ry, string sleutel, string waarde) { GUI.Label(new Rect(x, ry, 170f, 18f), Taal.T(sleutel), Stijl.Klein); GUI.Label(new Rect(x + 160f, ry, b - 160f, 18f), waarde, Stijl.Rechts); }
            Regel(y + 80f, "reistijd", Opmaak.Tijd(_plan.seconden));
            Regel(y + 98f, "reiskosten", Opmaak.Geld(_plan.kosten));
            Regel(y + 116f, "reis_naam_daar", _plan.naam_daar.ToString());
            Regel(y + 134f, "reis_hitte_daar", _plan.hitte_daar.ToString());
            // The capture chance row is drawn only when it is above zero, and the consequence text
            // below moves down from 156 to 172 to make room.
            if (_plan.pakkans > 0) Regel(y + 152f, "reis_pakkans", $"<color=#c8553d>{_plan.pakkans}%</color>");
            // A possible trip lists its consequences; an impossible one shows the server's reason
            // instead.
            string uit = _plan.kan ? string.Join(" ", _plan.gevolgen ?? Array.Empty<string>()) : $"<color=#c8553d>{_plan.reden}</color>";
            GUI.Label(new Rect(x, y + (_plan.pakkans > 0 ? 172 : 156), b, 48f), uit, Stijl.Klein);
            GUI.enabled = _plan.kan && !Bezig;
            if (GUI.Button(new Rect(x, y + ReisHoogte - 46f, b, 38f), Taal.T(_plan.thuis_daar ? "reizen_naar_huis" : "reizen"), Stijl.Knop))
            {
                // Bezig is set before the request starts, so the button stays disabled until one
                // of the callbacks runs.
                Bezig = true;
                string pad2 = $"/api/reizen/{w.id}" + (string.IsNullOrEmpty(_plan.middel) ? "" : "?middel=" + _plan.middel);
                // On success both plan keys are cleared so the next frame fetches fresh plans for
                // the new position; on error the plan is marked impossible with the returned text
                // as the reason.
                _start(_api.Post<Ik>(pad2, null,
                    ik => { Bezig = false; _planWijk = ""; _vestigWijk = ""; Gereisd?.Invoke(ik); },
                    (c, t) => { Bezig = false; _plan.kan = false; _plan.reden = t; }));
            }
            GUI.enabled = true;
        }

        // Vestigen — het thuisbasis-plan.
        string _vestigWijk = "";
        /// <summary>
        /// Fetches the settle plan once per neighbourhood; the request carries no neighbourhood id,
        /// and a response is dropped when the neighbourhood changed in the meantime.
        /// </summary>
        void TekenVestigen(Rect r, WijkVorm w)
        {
            if (_vestigWijk != w.id)
            {
                _vestigWijk = w.id; _vestig = null;
                string wijk = w.id;
                _start(_api.Get<Vestigplan>("/api/vestigen", p => { if (_vestigWijk == wijk) _vestig = p; }, (c, t) => { }));
            }
            // The card appears only when the plan reports op_reis; otherwise nothing is drawn for
            // one's own neighbourhood.
            if (_vestig == null || !_vestig.op_reis) return;
            var vak = new Rect(r.x + 8f, r.yMax - VestigHoogte - 8f, r.width - 16f, VestigHoogte);
            Stijl.Vlak(vak, new Color(0.79f, 0.64f, 0.31f, 0.12f));
            float x = vak.x + 10f, b = vak.width - 20f, y = vak.y;
            GUI.Label(new Rect(x, y + 6f, b, 18f), Taal.T("thuisbasis_kop"), Stijl.Klein);
            GUI.Label(new Rect(x, y + 22f, b, 20f), _vestig.thuis, Stijl.KleinRegel);
            string uit = _vestig.kan ? _vestig.uitleg : $"<color=#c8553d>{_vestig.reden}</color>";
            GUI.Label(new Rect(x, y + 42f, b, 40f), uit, Stijl.Klein);
            GUI.enabled = _vestig.kan && !Bezig;
            // The localized button text is a format string that takes the formatted settle cost.
            if (GUI.Button(new Rect(x, y + VestigHoogte - 46f, b, 38f), string.Format(Taal.T("hier_vestigen"), Opmaak.Geld(_vestig.kosten)), Stijl.Knop))
            {
                Bezig = true;
                // Success clears the settle state and raises Gereisd, as travel does; on error the
                // plan is marked impossible with the returned text.
                _start(_api.Post<Ik>("/api/vestigen", null,
                    ik => { Bezig = false; _vestigWijk = ""; _vestig = null; Gereisd?.Invoke(ik); },
                    (c, t) => { Bezig = false; _vestig.kan = false; _vestig.reden = t; }));
            }
            GUI.enabled = true;
        }

        /// <summary>
        /// Describes the current layer through the delegates TekenInfo passes, so its text shares
        /// TekenInfo's cursor; y is by reference because the lists at country level and deeper move
        /// it as well.
        /// </summary>
        void TekenHuidig(Rect r, ref float y, Action<string, string> titel, Action<string, string> regel, Action<string> tekst)
        {
            var k = _kaart;
            switch (k.Huidig)
            {
                case Wereldkaart.Laag.Wereld when k.Wereld != null:
                    titel(Taal.T("de_wereld"), "");
                    regel(Taal.T("landen_open"), k.Wereld.open_landen.ToString());
                    regel(Taal.T("provincies_open"), k.Wereld.open_provincies.ToString());
                    regel(Taal.T("plaatsen_open"), k.Wereld.plaatsen.ToString());
                    regel(Taal.T("wijken"), Opmaak.Aantal(k.Wereld.wijken));
                    regel(Taal.T("spelers"), k.Wereld.spelers.ToString());
                    tekst(Taal.T(Kiezen ? "wereld_uitleg" : "wereld_kijken"));
                    break;
                case Wereldkaart.Laag.Continent when k.Wereld != null:
                    var c = k.Wereld.continenten.First(x => x.id == k.ContinentId);
                    titel(c.naam, c.open ? Taal.T("open") : Taal.T("dicht"));
                    var land = k.Wereld.landen.Where(x => x.continent == c.id).ToArray();
                    // Shows open countries against all countries on this continent, such as "12 /
                    // 30".
                    regel(Taal.T("landen_open"), $"{land.Count(x => x.open)} / {land.Length}");
                    regel(Taal.T("plaatsen_open"), k.Wereld.steden.Count(s => s.continent_id == c.id).ToString());
                    if (c.open) tekst(Taal.T("continent_uitleg"));
                    break;
                case Wereldkaart.Laag.Land when k.Land != null:
                    var l = k.Land;
                    titel(l.naam, l.continent + (l.unie != "" ? " · " + l.unie : ""));
                    regel(Taal.T("inwoners"), Opmaak.Aantal(l.inwoners));
                    regel(Taal.T("oppervlakte"), Opmaak.Km2(l.km2));
                    // Economic and crime details appear only for an open country.
                    if (l.open)
                    {
                        regel(Taal.T("inkomen"), Opmaak.Geld(l.inkomen));
                        regel(Taal.T("corruptie"), $"{l.corruptie} / 100");
                        regel(Taal.T("rivaliteit"), $"{Mathf.RoundToInt(l.rivaliteit)} / 100");
                        regel(Taal.T("zorg"), $"{l.zorg} / 100");
                        regel(Taal.T("moorden"), Opmaak.Getal(l.moorden));
                        regel(Taal.T("drugsbeleid"), l.beleid);
                        regel(Taal.T("spelers"), l.spelers.ToString());
                        tekst(l.rol);
                        if (!string.IsNullOrEmpty(l.markt)) tekst(Taal.T("straatprijzen") + ": " + l.markt);
                        if (l.lokale_kennis != "") tekst(Taal.T("lokale_kennis_uitleg", l.lokale_kennis));
                    }
                    // Open provinces only, in alphabetical order; a bar value of -1 means no bar
                    // is drawn.
                    var provincies = l.provincies.Where(p => p.open).OrderBy(p => p.naam).ToList();
                    y = Lijst(r, y, provincies.Select(p => new Rij(p.id, p.naam,
                        $"{p.plaatsen} {Taal.T("plaatsen")}",
                        p.spelers > 0 ? Taal.T("kaart_spelers_kort", p.spelers) : "", -1f, default, false,
                        () => k.NaarProvincie(l.id, p.id))).ToList());
                    break;
                case Wereldkaart.Laag.Provincie when k.Provincie != null:
                    var p2 = k.Provincie;
                    titel(p2.naam, p2.land);
                    regel(Taal.T("oppervlakte"), Opmaak.Km2(p2.km2));
                    regel(Taal.T("spelers"), p2.spelers.ToString());
                    y = Lijst(r, y, p2.steden.Select(s =>
                    {
                        // A name value counts only from 1 up; its bar is the value over 100, so 45
                        // fills 0.45, and without one the player count is shown instead.
                        float nm = k.NaamStad.TryGetValue(s.id, out var nv) && nv >= 1f ? nv : 0f;
                        string klein = nm > 0 ? Taal.T("kaart_naam_kort", Mathf.RoundToInt(nm)) : s.spelers > 0 ? Taal.T("kaart_spelers_kort", s.spelers) : "";
                        return new Rij(s.id, s.naam, $"{s.formaat.naam} · {Opmaak.Aantal(s.inwoners)}",
                            klein, nm > 0 ? nm / 100f : -1f, Stijl.Goud, false,
                            () => k.NaarStad(k.Land.id, p2.id, s.id));
                    }).ToList());
                    break;
                case Wereldkaart.Laag.Stad when k.Stad != null:
                    var s2 = k.Stad;
                    titel(s2.naam, s2.formaat.naam + " · " + s2.provincie + ", " + s2.land);
                    StadRegels(s2.inwoners, s2.km2, s2.formaat, s2.spelers, regel);
                    regel(Taal.T("welvaart"), Opmaak.Getal(s2.welvaart));
                    regel(Taal.T("rivaliteit"), $"{Mathf.RoundToInt(s2.rivaliteit)} / 100");
                    tekst(Taal.T(Kiezen ? "stad_uitleg" : "stad_kijken"));
                    y = Lijst(r, y, s2.stadsdelen.Select(d =>
                    {
                        // A district's bar is the average rivalry of its neighbourhoods: 40 and 60
                        // give 50, shown as a 0.5 bar; a district without neighbourhoods gets 0.
                        var wijken = s2.wijken.Where(w => w.stadsdeel == d.id).ToArray();
                        float gem = wijken.Length > 0 ? wijken.Average(w => w.rivaliteit) : 0f;
                        bool eigen = wijken.Any(w => w.id == k.EigenWijk);
                        string onder = $"{d.wijken} {Taal.T("wijken").ToLowerInvariant()}" + (d.spelers > 0 ? $" · {Taal.T("kaart_spelers_kort", d.spelers)}" : "");
                        return new Rij(d.id, d.naam, onder, Taal.T("kaart_rivaliteit_kort", Mathf.RoundToInt(gem)),
                            gem / 100f, BalkKleur(gem), eigen, () => k.NaarStadsdeel(d.id));
                    }).ToList());
                    break;
                case Wereldkaart.Laag.Stadsdeel when k.Stadsdeel != null:
                    var d2 = k.Stadsdeel;
                    titel(d2.naam, k.Stad.naam);
                    regel(Taal.T("oppervlakte"), Opmaak.Km2(d2.km2));
                    regel(Taal.T("wijken"), d2.wijken.ToString());
                    regel(Taal.T("spelers"), d2.spelers.ToString());
                    // Ordering descending by a bool puts one's own neighbourhood first, since true
                    // sorts after false; clicking a row chooses that neighbourhood.
                    y = Lijst(r, y, k.Stad.wijken.Where(w => w.stadsdeel == d2.id).OrderByDescending(w => w.id == k.EigenWijk).Select(w =>
                    {
                        var eigen = w.id == k.EigenWijk;
                        var extra = $"{w.specialiteit_naam} · ~{Opmaak.Geld(w.zakkenrollen)}" + (w.spelers > 0 ? $" · {Taal.T("kaart_spelers_kort", w.spelers)}" : "");
                        return new Rij(w.id, w.naam, extra, Taal.T("kaart_rivaliteit_kort", Mathf.RoundToInt(w.rivaliteit)),
                            w.rivaliteit / 100f, BalkKleur(w.rivaliteit), eigen, () => k.KiesWijk(w));
                    }).ToList());
                    break;
            }
        }
        // Helderder dan de knop waar de balk in ligt — anders verdwijnt de streep erin
        static Color BalkKleur(float rivaliteit) { var c = Wereldkaart.Rivaliteitskleur(rivaliteit); return Color.Lerp(c, Color.white, 0.18f); }
        /// <summary>
        /// One row of Lijst: title, subtitle, value text, a bar fraction where below zero means no
        /// bar, its colour, whether it marks one's own place, and the click action.
        /// </summary>
        readonly struct Rij
        {
            public readonly string Id, Titel, Onder, Waarde; public readonly float Balk; public readonly Color Kleur; public readonly bool Eigen; public readonly Action Actie;
            public Rij(string id, string titel, string onder, string waarde, float balk, Color kleur, bool eigen, Action actie)
            { Id = id; Titel = titel; Onder = onder; Waarde = waarde; Balk = balk; Kleur = kleur; Eigen = eigen; Actie = actie; }
        }
        /// <summary>
        /// Draws rows in a scroll view that fills the panel from y down to the bottom card, reports
        /// the hovered row to the map, and returns the bottom of the view.
        /// </summary>
        float Lijst(Rect r, float y, List<Rij> rijen)
        {
            if (_rijWaarde == null) _rijWaarde = new GUIStyle(Stijl.KleinRechts) { fontSize = 11 }; // buiten de lus, anders werd het elke frame opnieuw gemaakt
            string hover = null;
            float vol = KaartjeHoogte();
            // Height runs to the bottom card, or 8 above the panel edge without one, and never
            // drops below 44: panel bottom 900, y 500 and a 270 card give 126.
            var vl = new Rect(r.x + 8f, y + 4f, r.width - 16f, Mathf.Max(44f, r.yMax - (vol > 0 ? vol : 8f) - y - 4f));
            // Rows take 42 units each; the scrollbar width is held back only when they overflow
            // the view.
            float breedte = vl.width - (rijen.Count * 42f > vl.height ? 18 : 0);
            var binnen = new Rect(0f, 0f, breedte, rijen.Count * 42f);
            _lijstScroll = Aanraak.BeginScrollView(vl, _lijstScroll, binnen, false, false);
            for (int i = 0; i < rijen.Count; i++)
            {
                var rij = rijen[i];
                var rr = new Rect(0f, i * 42f, breedte, 39f);
                var hov = rr.Contains(Event.current.mousePosition);
                if (hov) hover = rij.Id;
                Stijl.Vlak(rr, hov ? new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.1f) : new Color(1, 1, 1, i % 2 == 0 ? 0.04f : 0.022f));
                if (rij.Eigen) Stijl.Vlak(new Rect(rr.x, rr.y, 3f, rr.height), Stijl.Goud);
                // tekst over de hele breedte, met de getallen rechts
                float extra = string.IsNullOrEmpty(rij.Waarde) && rij.Balk < 0 ? 0f : 96f;
                // Text width leaves 96 on the right for the value and bar, but only when the row
                // has either of them.
                float tb = breedte - Rand - extra - 10f;
                string eigen = rij.Eigen ? $"{Taal.T("kaart_jij_hier")} · " : "";
                string titel = Stijl.Afkappen(rij.Titel, Stijl.KopRegel, tb);
                GUI.Label(new Rect(Rand, rr.y + 3f, tb, 20f), rij.Eigen || hov ? $"<color=#e3c27a>{titel}</color>" : titel, Stijl.KopRegel);
                float onderX = Rand;
                if (rij.Eigen)
                {
                    // eigen regel goud
                    GUI.Label(new Rect(onderX, rr.y + 21f, tb, 16f), $"<color=#e3c27a>{eigen}</color>", Stijl.KleinRegel);
                    // The subtitle starts right after the marker text, so its width shrinks by the
                    // marker's width.
                    onderX += Stijl.Breedte(eigen, Stijl.KleinRegel);
                }
                GUI.Label(new Rect(onderX, rr.y + 21f, tb - (onderX - Rand), 16f), Stijl.Afkappen(rij.Onder, Stijl.KleinRegel, tb - (onderX - Rand)), Stijl.KleinRegel);
                if (!string.IsNullOrEmpty(rij.Waarde)) GUI.Label(new Rect(breedte - 10f - 90f, rr.y + 5f, 90f, 16f), rij.Waarde, _rijWaarde);
                // The bar is at least 2 wide, so a value of zero still shows a sliver, and the
                // fraction is clamped to 0..1.
                if (rij.Balk >= 0f)
                {
                    var bak = new Rect(breedte - 10f - 70f, rr.y + 25f, 70f, 4f);
                    Stijl.Vlak(bak, new Color(1, 1, 1, 0.08f));
                    Stijl.Vlak(new Rect(bak.x, bak.y, Mathf.Max(2f, bak.width * Mathf.Clamp01(rij.Balk)), bak.height), rij.Kleur);
                }
                // After a click the list data can change, so the loop stops, and the scroll resets
                // for the new list.
                if (GUI.Button(rr, GUIContent.none, GUIStyle.none)) { _lijstScroll = Vector2.zero; rij.Actie(); break; }
            }
            GUI.EndScrollView();
            // Only on Repaint, where the pointer test matches what is drawn; null clears the mark
            // when no row is hovered.
            if (Event.current.type == EventType.Repaint) _kaart.Markeer(hover);
            return vl.yMax;
        }

        /// <summary>
        /// Shared rows for a city, whether hovered or current; the formaat values are shown as
        /// multipliers.
        /// </summary>
        static void StadRegels(long inwoners, int km2, Formaat f, int spelers, Action<string, string> regel)
        {
            regel(Taal.T("inwoners"), Opmaak.Aantal(inwoners));
            regel(Taal.T("oppervlakte"), Opmaak.Km2(km2));
            regel(Taal.T("afzet"), "×" + Opmaak.Getal(f.afzet));
            regel(Taal.T("sporen"), "×" + Opmaak.Getal(f.sporen));
            regel(Taal.T("spelers"), spelers.ToString());
        }
        static void WijkRegels(WijkVorm w, Action<string, string> regel)
        {
            if (!string.IsNullOrEmpty(w.bekend)) regel(Taal.T("bekend_om"), w.bekend);
            regel(Taal.T("welvaart"), Opmaak.Getal(w.welvaart));
            regel(Taal.T("specialiteit"), w.specialiteit_naam);
            regel(Taal.T("toezicht"), $"{w.toezicht} / 100");
            regel(Taal.T("anonimiteit"), $"{w.anonimiteit} / 100");
            regel(Taal.T("sociale_controle"), $"{w.sociale_controle} / 100");
            // Visitors are shown only above 1.05, together with the inhabitants times that factor:
            // 1.5 with 10000 inhabitants gives 15000.
            if (w.bezoekers > 1.05f) regel(Taal.T("bezoekers"), Taal.T("bezoekers_waarde", Opmaak.Getal(w.bezoekers), Opmaak.Aantal((long)(w.inwoners * w.bezoekers))));
            regel(Taal.T("rivaliteit"), $"{Mathf.RoundToInt(w.rivaliteit)} / 100");
            regel(Taal.T("gewond_kans"), $"{w.gewond_kans}%");
            regel(Taal.T("oppervlakte"), Opmaak.Km2(w.km2));
            regel(Taal.T("zakkenrollen_hier"), $"~{Opmaak.Geld(w.zakkenrollen)}");
            regel(Taal.T("spelers"), w.spelers.ToString());
        }
        /// <summary>
        /// Looks up a display name by id, giving "" when no world is loaded or no id matches.
        /// </summary>
        string ContinentNaam(string id) => _kaart.Wereld?.continenten.FirstOrDefault(c => c.id == id)?.naam ?? "";
        string UnieNaam(string id) => _kaart.Wereld?.unies.FirstOrDefault(u => u.id == id)?.naam ?? "";
        /// <summary>
        /// Unknown codes fall back to the code itself, and a null array gives an empty string.
        /// </summary>
        string Producten(string[] codes) => string.Join(", ", (codes ?? Array.Empty<string>()).Select(c => _kaart.Wereld.producten.FirstOrDefault(p => p.code == c)?.naam ?? c));

        // Grove stand van een getal: laag, midden of hoog.
        internal static string nh(float v, float laag, float hoog) => v < laag ? "laag" : v < hoog ? "midden" : "hoog";
    }
}
