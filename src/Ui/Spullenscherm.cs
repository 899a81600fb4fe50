// spullen.cs — Waar heb ik mijn dingen? En wie kan me iets verkopen?
//
// Drie tabs. "Mijn spullen" laat zien wat je hebt en wat het waard is; elk
// ding krijgt een kaart met naam, aantal en waarde. "Heler" toont het aanbod
// van de heler. Het derde tabje is de garage.

namespace VeltaVan.Ui;

using System.Linq;
using VeltaVan.Net;
using UnityEngine;

/// <summary>Het scherm — open of dicht, en zelf.</summary>
public sealed class Spullenscherm
{
    /// <summary>
    /// The screen counts as open only once an answer is in, so opening waits for the server, and
    /// closing clears the answer.
    /// </summary>
    public bool Open => Data != null;              // zijn cijfers er al?
    public HelerAntwoord? Data { get; private set; } // wat de server zei
    /// <summary>
    /// Holds the id of the selected item. An empty string means none is chosen, and clicking the
    /// chosen card again sets it back to empty.
    /// </summary>
    public string Gekozen = "";                    // welke kaart open staat

    public int Tab;                                // 0 = mijn dingen, 1 = heler, 2 = garage
    public readonly Garagescherm Garage;           // het garage-tabje

    private readonly Api _api;
    /// <summary>
    /// Each request from the api comes back as an enumerator and is run through this, so its
    /// callbacks arrive later, not during the call.
    /// </summary>
    private readonly System.Func<System.Collections.IEnumerator, Coroutine> _start;
    public System.Action<Ik>? Ontvangen;
    /// <summary>
    /// Holds the active category chip. An empty string shows every category, and any other value
    /// must equal an item's soort to pass the filter.
    /// </summary>
    private string _soort = "";                    // wat we filteren
    /// <summary>
    /// Compared with Time.realtimeSinceStartup, so the message expires on real time even if game
    /// time is paused.
    /// </summary>
    private float _meldingTot;                     // tot wanneer staat _melding er
    private string _melding = "";
    private bool _bezig;                           // er ligt nog een rit
    private Vector2 _scroll;
    /// <summary>
    /// Starts at 400 and is replaced by the height the narrow list reached on the previous draw,
    /// since the scroll view needs its content size before the cards are laid out.
    /// </summary>
    private float _inhoudHoogte = 400f;            // hoe hoog de lijst is
    private HelerWaar[] _alles = System.Array.Empty<HelerWaar>();
    /// <summary>
    /// Compared by reference. Every fresh answer from Laad is a new object and triggers a re-sort,
    /// while redraws of the same answer reuse _alles.
    /// </summary>
    private HelerAntwoord? _gesorteerdVan;         // voor welk antwoord we al sorteerden

    private static GUIStyle? _rechtsKlein;
    private static GUIStyle? _tegelNaam;
    private static GUIStyle? _tegelWaarde;

    /// <summary>
    /// The order here is both the chip order and the first sort key. The empty entry stands for
    /// "all".
    /// </summary>
    private static readonly string[] Soorten = { "", "wapens", "gereedschap", "gestolen", "producten" };

    public Spullenscherm(Api api, System.Func<System.Collections.IEnumerator, Coroutine> start)
    {
        _api = api;
        _start = start;
        // The lambda reads Ontvangen when it runs, so a handler assigned to this screen after
        // construction still receives the garage's results.
        Garage = new Garagescherm(api, start) { Ontvangen = (ik) => Ontvangen?.Invoke(ik) };
    }

    /// <summary>Open — of dicht. Geeft meteen de nieuwste cijfers mee.</summary>
    public void Wissel()
    {
        if (Open) Sluit();
        else Laad();
    }

    public void Sluit()
    {
        Data = null;
        Gekozen = "";
        Garage.Vergeet();
    }

    private void Laad()
    {
        // On success the answer becomes Data, which opens the screen. On failure only the text is
        // shown and the screen stays closed.
        _start(_api.Get<HelerAntwoord>("/api/heler",
            (h) => Data = h,
            (c, t) => Meld(t)));
    }

    private void Meld(string tekst)
    {
        _melding = tekst;
        // For example, a message at t=100s stays visible until t=106s.
        _meldingTot = Time.realtimeSinceStartup + 6f;
    }

    /// <summary>Koop of verkoop — allebei een POST, alleen het pad verschilt.</summary>
    private void Actie(string pad)
    {
        // Only one buy or sell request runs at a time, and a second click while one is pending is
        // ignored.
        if (_bezig) return;
        _bezig = true;
        _start(_api.Post<Ik>(pad, null,
            (ik) =>
            {
                _bezig = false;
                var melding = ik.melding;
                // The message is taken off the result before it is passed on, so listeners get the
                // player without it and this screen shows it instead.
                ik.melding = "";
                Ontvangen?.Invoke(ik);
                if (!string.IsNullOrEmpty(melding)) Meld(melding);
                // Reloads so counts and prices match the result, but only if the screen was not
                // closed while the request was out.
                if (Open) Laad();
            },
            (c, t) =>
            {
                _bezig = false;
                Meld(t);
            }));
    }

    /// <summary>
    /// Both go through Actie, so they share the single-request lock and the refresh afterwards.
    /// </summary>
    public void Koop(string id)    => Actie("/api/heler/" + id);
    public void Verkoop(string id, int aantal) => Actie($"/api/heler/verkopen/{id}?aantal={aantal}");

    /// <summary>De naam van een soort, in de taal van het kaartje.</summary>
    private static string Soortnaam(string soort) => Taal.T(soort == "" ? "spullen_alles" : "spullen_" + soort);

    /// <summary>Teken de tablet — niets als hij dicht is.</summary>
    public void Teken(float breedte, Ik? ik, string cashRegel)
    {
        if (!Open) return;
        // These styles are created once on first draw and then reused. The name colour is set
        // again on every draw.
        _rechtsKlein ??= new GUIStyle(Stijl.Klein) { alignment = TextAnchor.MiddleRight, wordWrap = true };
        _tegelNaam ??= new GUIStyle(Stijl.Klein) { alignment = TextAnchor.UpperCenter, wordWrap = true, fontSize = 13 };
        _tegelNaam.normal.textColor = Stijl.Wit;
        _tegelWaarde ??= new GUIStyle(Stijl.Klein) { alignment = TextAnchor.UpperCenter, wordWrap = false, fontSize = 11 };

        // Draws the window frame and returns the inner rect. The close flag is handled before
        // anything else is drawn.
        var rect = Stijl.Venster(breedte, 920, Taal.T("heler"), out var sluit, cashRegel, Hulp.HoofdstukVan("heler"));
        if (sluit) { Sluit(); return; }

        // Teken returns early when closed, so Data is not null here.
        if (_gesorteerdVan != Data)
        {
            _gesorteerdVan = Data;
            // Sort order is: chip order of the soort first (an unknown soort gets index -1 and
            // goes first), then groep, then priced before zero-priced, then cheapest first.
            _alles = (Data.uitrusting ?? System.Array.Empty<HelerWaar>())
                .OrderBy(w => System.Array.IndexOf(Soorten, w.soort ?? ""))
                .ThenBy(w => w.groep).ThenBy(w => w.prijs == 0).ThenBy(w => w.prijs)
                .ToArray();
        }
        // Owned items are the ones with a count above zero. The first tab label shows their summed
        // count.
        var eigen = _alles.Where(w => w.aantal > 0).ToArray();

        float d = rect.y + 52;
        Tab = Stijl.Tabs(rect.x + 20, ref d, rect.xMax - 20, new[]
        {
            Taal.T("spullen_mijn", eigen.Sum(w => w.aantal)),
            Taal.T("spullen_heler_tab"),
            Taal.T("garage_tab"),
        }, Tab, 28);
        // The garage tab takes over the whole area below the tabs, and the chips and list are
        // skipped.
        if (Tab == 2)
        {
            Garage.Teken(new Rect(rect.x + 10, d, rect.width - 20, rect.yMax - d - 10), ik);
            return;
        }

        // The chips count and filter the owned items on tab 0 and the full offer on tab 1.
        var soort = Tab == 0 ? eigen : _alles;
        var x = rect.x + 20;
        foreach (var s in Soorten)
        {
            // The "all" chip shows the list length, and each other chip counts items of its own
            // soort.
            var aantal = s == "" ? soort.Length : soort.Count(w => w.soort == s);
            var naam = Soortnaam(s);
            var tekst = $"{naam}  <color=#8a8478>{aantal}</color>";
            var breed = Stijl.ChipBreedte(tekst) + 6;
            // Wraps to a new row when the chip would pass the right margin, unless it is already
            // the first chip of its row, so one wide chip never loops.
            if (x + breed > rect.xMax - 20 && x > rect.x + 20) { x = rect.x + 20; d += 30; }
            // Choosing a category resets the scroll, because the old offset may lie past the end
            // of the shorter list.
            if (Stijl.ChipKnop(new Rect(x, d, breed, 26), tekst, _soort == s)) { _soort = s; _scroll = Vector2.zero; }
            x += breed + 6;
        }
        d += 34;
        // The message line pushes the list down 18 pixels only while it is visible.
        if (Time.realtimeSinceStartup < _meldingTot && !string.IsNullOrEmpty(_melding))
        {
            GUI.Label(new Rect(rect.x + 20, d - 4, rect.width - 40, 20),
                "<color=#e3c27a>" + _melding + "</color>", Stijl.Klein);
            d += 18;
        }

        var vak = new Rect(rect.x + 10, d, rect.width - 20, rect.yMax - d - 10);
        var gekozen = soort.Where(w => _soort == "" || w.soort == _soort).ToArray();
        // Tab 0 and tab 1 get the same filtered array, but draw it in different ways.
        if (Tab == 0) TekenEigen(vak, gekozen, ik);
        else TekenHeler(vak, gekozen, ik);
    }

    // ---------------------------------------------------------------

    /// <summary>Breed: de kaarten links, de gekozen kaart rechts uitgelegd.</summary>
    private void TekenEigen(Rect vak, HelerWaar[] waren, Ik? ik)
    {
        if (waren.Length == 0)
        {
            Stijl.Leeg(new Rect(vak.x + 10, vak.y + 6, vak.width - 20, 60),
                Taal.T(_soort == "" ? "spullen_leeg" : "spullen_leeg_soort"));
            return;
        }
        // Returns null when the chosen id is not in this filtered list, for example after
        // switching category.
        var gekozen = waren.FirstOrDefault(w => w.id == Gekozen);
        // Below 720 pixels, the 300-pixel detail panel plus gap would leave too little for the
        // grid, so the stacked list is used.
        if (Aanraak.Smal || vak.width < 720) { TekenEigenLijst(vak, waren, gekozen, ik); return; }

        var links = new Rect(vak.x, vak.y, vak.width - 300 - 10, vak.height);
        var rechts = new Rect(links.xMax + 10, vak.y, 300, vak.height);

        // Each tile is 132 wide plus an 8-pixel gap, so a cell is 140. For example, with a left
        // width of 600, (600-16+8)/140 = 4.2, giving 4 columns and never fewer than 1.
        int kol = Mathf.Max(1, (int)((links.width - 16 + 8) / 140));
        // Rounds up: 9 items in 4 columns gives 3 rows of 164 pixels each.
        int rijen = (waren.Length + kol - 1) / kol;
        var inhoud = new Rect(0, 0, links.width - 18, rijen * 164f);
        _scroll = Aanraak.BeginScrollView(links, _scroll, inhoud, false, false);
        for (int i = 0; i < waren.Length; i++)
        {
            var w = waren[i];
            // Index to grid cell: with 4 columns, item 5 lands at column 1, row 1.
            var r = new Rect(i % kol * 140f, i / kol * 164f, 132, 156);
            bool keus = w.id == Gekozen;
            // Mouse position inside the scroll view is in content coordinates, the same space as
            // r, so the hover check lines up.
            bool erin = r.Contains(Event.current.mousePosition);

            Stijl.Vlak(r, keus ? new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.13f)
                                : new Color(1, 1, 1, erin ? 0.06f : 0.035f));
            if (keus) BeeldBank.Rand(r, Stijl.Goud, 1f);

            BeeldBank.TekenOfLetter(new Rect(r.x + 28, r.y + 10, 76, 76), BeeldBank.Icoon(w.id), w.naam, keus);

            // Het aantal in een donker hokje rechtsboven op het beeldje.
            var noemer = $"×{w.aantal}";
            float noemerBreedte = Stijl.Breedte(noemer, Stijl.KleinRegel) + 10;
            // Right-aligns the badge to x+104, the right edge of the 76-pixel icon that starts at
            // x+28, so a wider count grows to the left.
            Stijl.Vlak(new Rect(r.x + 104 - noemerBreedte + 4, r.y + 6, noemerBreedte, 18), new Color(0.08f, 0.07f, 0.05f, 0.92f));
            GUI.Label(new Rect(r.x + 104 - noemerBreedte + 9, r.y + 6, noemerBreedte, 18),
                "<color=#e3c27a>" + noemer + "</color>", Stijl.KleinRegel);

            GUI.Label(new Rect(r.x + 6, r.y + 92, 120, 36), w.naam, _tegelNaam);
            GUI.Label(new Rect(r.x + 6, r.y + 132, 120, 18),
                Taal.T("spullen_waarde", Opmaak.Geld(w.inkoop * w.aantal)), _tegelWaarde);

            // An invisible button over the whole tile toggles the selection.
            if (GUI.Button(r, GUIContent.none, GUIStyle.none)) Gekozen = keus ? "" : w.id;
        }
        GUI.EndScrollView();

        Stijl.Vlak(rechts, new Color(1, 1, 1, 0.03f));
        // With nothing chosen, the right panel shows a hint instead of details.
        if (gekozen == null) { Stijl.Leeg(new Rect(rechts.x + 10, rechts.y + 10, rechts.width - 20, 60), Taal.T("spullen_kies")); return; }
        Detail(new Rect(rechts.x + 14, rechts.y + 12, rechts.width - 28, rechts.height - 24), gekozen, ik, true);
    }

    /// <summary>Smal: dezelfde, met uitklappen per kaart.</summary>
    private void TekenEigenLijst(Rect vak, HelerWaar[] waren, HelerWaar? gekozen, Ik? ik)
    {
        // Leaves 18 pixels for the scrollbar only when last draw's content was taller than the
        // view.
        float breedte = vak.width - (_inhoudHoogte > vak.height ? 18 : 0);
        _scroll = Aanraak.BeginScrollView(vak, _scroll, new Rect(0, 0, breedte, _inhoudHoogte), false, false);
        float y = 0;
        for (int i = 0; i < waren.Length; i++)
        {
            var w = waren[i];
            // Reference comparison works because gekozen was looked up in this same array.
            bool keus = w == gekozen;
            var kaart = new Rect(0, y, breedte, 62);
            Stijl.Vlak(kaart, keus ? new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.12f)
                                   : new Color(1, 1, 1, i % 2 == 0 ? 0.045f : 0.025f));

            BeeldBank.TekenOfLetter(new Rect(kaart.x + 6, kaart.y + 6, 50, 50), BeeldBank.Icoon(w.id), w.naam, keus);

            // Reserves 66 on the left for the icon and about 100 on the right for the value
            // column.
            float tekstBreedte = kaart.width - 76 - 92;
            GUI.Label(new Rect(kaart.x + 66, kaart.y + 8, tekstBreedte, 22),
                $"{Stijl.Afkappen(w.naam, Stijl.KopRegel, tekstBreedte - 40)}  <color=#e3c27a>×{w.aantal}</color>",
                Stijl.KopRegel);
            GUI.Label(new Rect(kaart.x + 66, kaart.y + 32, tekstBreedte, 18),
                Stijl.Afkappen(Soortnaam(w.soort ?? ""), Stijl.KleinRegel, tekstBreedte), Stijl.KleinRegel);
            GUI.Label(new Rect(kaart.xMax - 100, kaart.y + 8, 90, 22),
                Opmaak.Geld(w.inkoop * w.aantal), Stijl.Rechts);
            GUI.Label(new Rect(kaart.xMax - 100, kaart.y + 32, 90, 18),
                keus ? "▾" : "›", Stijl.KleinRechts);

            if (GUI.Button(kaart, GUIContent.none, GUIStyle.none)) Gekozen = keus ? "" : w.id;
            // Each card takes 66 pixels, and an expanded card adds 214 for its detail. For
            // example, 5 cards with one open gives 5×66+214 = 544.
            y += 66;
            if (keus)
            {
                Stijl.Vlak(new Rect(0, y - 4, breedte, 214), new Color(1, 1, 1, 0.03f));
                Detail(new Rect(12, y + 4, breedte - 24, 198), w, ik, false);
                y += 214;
            }
        }
        GUI.EndScrollView();
        // Stored for the next draw's content size and scrollbar decision.
        _inhoudHoogte = y;
    }

    private void Detail(Rect d, HelerWaar w, Ik? ik, bool groot)
    {
        float y = d.y;
        // The large layout draws its own header of icon, name, soort and wear, taking 84 pixels.
        // The narrow one leaves this to its card.
        if (groot)
        {
            BeeldBank.TekenOfLetter(new Rect(d.x, y, 72, 72), BeeldBank.Icoon(w.id), w.naam, true);
            GUI.Label(new Rect(d.x + 84, y + 4, d.width - 84, 24), Stijl.Afkappen(w.naam, Stijl.Kop, d.width - 84), Stijl.Kop);
            GUI.Label(new Rect(d.x + 84, y + 28, d.width - 84, 18),
                $"{Soortnaam(w.soort ?? "")} · ×{w.aantal}",
                Stijl.KleinRegel);
            string ws = w.verbruik ? Taal.T("verbruik") : w.slijt > 0 ? Taal.T("slijt", w.slijt) : "";
            GUI.Label(new Rect(d.x + 84, y + 46, d.width - 84, 18), Stijl.Afkappen(ws, Stijl.KleinRegel, d.width - 84), Stijl.KleinRegel);
            y += 84;
        }

        Stijl.Sectie(new Rect(d.x, y, d.width, 20), Taal.T("spullen_gebruiken"));
        y += 24;

        string nut = w.nodig_voor > 0
            ? Taal.T("spullen_uitgerust", w.nodig_voor, string.Join(", ", w.voorbeeld ?? System.Array.Empty<string>()))
            : Taal.T("spullen_geen_klus");
        // Op smal staat de slijtage niet in de kop, dus erachteraan.
        if (!groot && (w.verbruik || w.slijt > 0))
            nut += " " + (w.verbruik ? Taal.T("verbruik") : Taal.T("slijt", w.slijt)) + ".";
        // Caps the usage text at 120 pixels in the large layout and 52 in the narrow one, so the
        // sell buttons stay inside the rect.
        var h = Mathf.Min(groot ? 120 : 52, Stijl.Hoogte(nut, Stijl.Klein, d.width));
        GUI.Label(new Rect(d.x, y, d.width, h), nut, Stijl.Klein);
        y += h + 10;

        Stijl.Sectie(new Rect(d.x, y, d.width, 20), Taal.T("spullen_verkopen"));
        y += 24;
        var data = Data;
        // Selling is blocked while a request is pending, when there is no data, or while the
        // server reports a job in progress.
        GUI.enabled = !_bezig && data != null && !data.bezig;
        string een = Taal.T("spullen_verkoop_een", Opmaak.Geld(w.inkoop));
        // A stack gets two half-width buttons, one for a single item and one for the whole stack.
        // A single item gets one full-width button.
        if (w.aantal > 1)
        {
            float half = (d.width - 8) / 2;
            if (GUI.Button(new Rect(d.x, y, half, 36), een, Stijl.KnopKlein))
                Verkoop(w.id, 1);
            if (GUI.Button(new Rect(d.x + half + 8, y, half, 36),
                Taal.T("spullen_verkoop_alles", Opmaak.Geld(w.inkoop * w.aantal)), Stijl.KnopKlein))
                Verkoop(w.id, w.aantal);
        }
        else if (GUI.Button(new Rect(d.x, y, d.width, 36), een, Stijl.KnopKlein))
            Verkoop(w.id, 1);
        // GUI.enabled is global in IMGUI, so it must be restored or every control drawn after this
        // stays disabled.
        GUI.enabled = true;
        y += 42;

        // The footer shows, in order of priority: the busy-job note, the heler's buy and sell
        // prices when the item is sold here, and otherwise only the buy-in value.
        string voet = data != null && data.bezig ? Taal.T("spullen_niet_tijdens_klus")
            : w.prijs > 0 && !w.hier_niet ? Taal.T("spullen_heler_prijs", Opmaak.Geld(w.inkoop), Opmaak.Geld(w.prijs))
            : Taal.T("spullen_heler_gestolen", Opmaak.Geld(w.inkoop));
        GUI.Label(new Rect(d.x, y, d.width, 34), voet, Stijl.Klein);
    }

    // ---------------------------------------------------------------

    private void TekenHeler(Rect vak, HelerWaar[] waren, Ik? ik)
    {
        var uitleg = Taal.T("heler_uitleg");
        var hoogte = Stijl.Hoogte(uitleg, Stijl.Klein, vak.width - 20);
        GUI.Label(new Rect(vak.x + 10, vak.y - 4, vak.width - 20, hoogte), uitleg, Stijl.Klein);
        // The explanation text takes its measured height off the top of the list area.
        vak = new Rect(vak.x, vak.y + hoogte + 4, vak.width, vak.height - hoogte - 4);

        // Smal: prijs en knop onder elkaar, dus hogere rijen.
        bool smal = vak.width < 600;
        // Rows are 74 pixels in narrow mode and 58 otherwise, minus 4 for the gap drawn between
        // rows.
        float hk = smal ? 74 : 58;
        var inhoud = new Rect(0, 0, vak.width - 18, waren.Length * hk);
        _scroll = Aanraak.BeginScrollView(vak, _scroll, inhoud, false, false);

        for (int i = 0; i < waren.Length; i++)
        {
            var w = waren[i];
            var kaart = new Rect(0, i * hk, inhoud.width, hk - 4);
            Stijl.RijVlak(kaart, i);

            // The icon is drawn highlighted for items the player already owns.
            BeeldBank.TekenOfLetter(new Rect(kaart.x + 5, kaart.y + 4, 46, 46), BeeldBank.Icoon(w.id), w.naam, w.aantal > 0);
            float rechts = smal ? 130 : 300;
            float breedte = kaart.width - 62 - rechts;
            GUI.Label(new Rect(kaart.x + 62, kaart.y + 4, breedte, 22),
                Stijl.Afkappen(w.naam, Stijl.KopRegel, breedte - (w.aantal > 0 ? 40 : 0)) + (w.aantal > 0 ? $"  <color=#7fa66a>×{w.aantal}</color>" : ""),
                Stijl.KopRegel);
            string ws = w.verbruik ? Taal.T("verbruik") : w.slijt > 0 ? Taal.T("slijt", w.slijt) : "";
            GUI.Label(new Rect(kaart.x + 62, kaart.y + 28, breedte, 18),
                Stijl.Afkappen(ws, Stijl.KleinRegel, breedte), Stijl.KleinRegel);

            // There are three cases: not available here, buyable for a price, or not for sale at a
            // price of zero.
            if (w.hier_niet)
                GUI.Label(new Rect(kaart.xMax - rechts, kaart.y + 4, rechts - 12, hk - 12),
                    Taal.T("heler_niet_hier"), _rechtsKlein);
            else if (w.prijs > 0)
            {
                // Buying needs permission, a known player with enough money, and no pending
                // request.
                GUI.enabled = w.kan_kopen && ik != null && ik.geld >= w.prijs && !_bezig;
                // When the item cannot be bought, the button shows rank_naam instead of the buy
                // text.
                var label = w.kan_kopen ? Taal.T("kopen") : w.rank_naam;
                if (smal)
                {
                    GUI.Label(new Rect(kaart.xMax - 130, kaart.y + 2, 118, 20), Opmaak.Geld(w.prijs), Stijl.Rechts);
                    if (GUI.Button(new Rect(kaart.xMax - 130, kaart.y + 26, 118, 38), label, Stijl.KnopKlein))
                        Koop(w.id);
                }
                else
                {
                    GUI.Label(new Rect(kaart.xMax - 280, kaart.y + 16, 110, 22), Opmaak.Geld(w.prijs), Stijl.Rechts);
                    if (GUI.Button(new Rect(kaart.xMax - 160, kaart.y + 10, 148, 34), label, Stijl.Knop))
                        Koop(w.id);
                }
                // Resets the global enabled flag so the next row's controls are not disabled.
                GUI.enabled = true;
            }
            else
                GUI.Label(new Rect(kaart.xMax - rechts, kaart.y + 4, rechts - 12, hk - 12),
                    Taal.T("niet_te_koop"), _rechtsKlein);
        }
        GUI.EndScrollView();
    }
}
