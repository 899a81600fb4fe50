/*
 * Draws a stock window as Unity IMGUI controls with three tabs (batches with labs, customers, and
 * dealers) and sends the player's choices to the server. Wissel opens the window and loads
 * /api/voorraad into _data. Teken runs on each GUI event: it reloads the data when it is older
 * than Verversen, then hands a running y position to the active tab's drawing method, and each
 * drawing method returns the y below what it drew. Every button goes through Actie, which allows
 * one post at a time, replaces _data with the returned Antwoord and calls Vernieuwen. Texts come
 * from two key tables, chosen by Taal.Huidig.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeltaVan.Net;
using static VeltaVan.Ui.Stijl;
using static VeltaVan.Ui.Opmaak;

namespace VeltaVan.Ui
{
    /// <summary>
    /// De voorraad in drie tabbladen: je partijen en labs, je klanten, en je dealers met ronselen.
    /// </summary>
    public sealed class Voorraadscherm
    {
        /// <summary>
        /// Tab indices. Teken switches on Tab against these values, and any value other than
        /// Partijen or Klanten draws the dealers tab.
        /// </summary>
        public const int Partijen = 0;
        public const int Klanten = 1;
        public const int Dealers = 2;

        /// <summary>
        /// Uses the Dutch table when Taal.Huidig is "nl" and the English table for any other
        /// language. A missing key is returned as-is, so a gap shows on screen as the raw key.
        /// Found texts pass through Tijdwoorden before use.
        /// </summary>
        private static string T(string sleutel)
        {
            var teksten = Taal.Huidig == "nl" ? NlTeksten : EnTeksten;
            if (!teksten.TryGetValue(sleutel, out var tekst)) return sleutel;
            return Tijdwoorden(tekst);
        }

        /// <summary>
        /// Fills the {0}, {1} placeholders of the looked-up text by position. A missing key becomes
        /// its own format string.
        /// </summary>
        private static string T(string sleutel, params object[] waarden)
        {
            return string.Format(T(sleutel), waarden);
        }

        /// <summary>
        /// Dutch texts by key. A key missing from the active table shows as the key itself, so this
        /// table and EnTeksten need the same keys. Markers such as %PR% and %RU% stay in the text
        /// here and reach Tijdwoorden through T.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new() {
            ["titel"] = "Voorraad",
            ["sluiten"] = "Sluiten",
            ["laden"] = "Laden ...",
            ["motto"] = "Eerst sta je zelf op de hoek. Later staan anderen er voor jou.",
            ["tab_partijen"] = "Partijen",
            ["tab_klanten"] = "Klanten",
            ["tab_dealers"] = "Dealers",
            ["geld"] = "Cash {0}  ·  je bent in {1}",
            ["labs"] = "JE LABS",
            ["lab_regel"] = "±{0} {1} %PR%  ·  Q {2} ({3})",
            ["lab_kok"] = "kok: {0}",
            ["lab_geen_kok"] = "geen kok: slordiger spul",
            ["lab_grond"] = "{0} in het pand: {1}",
            ["afnemer_aan"] = "✓ Vaste afnemer",
            ["afnemer_uit"] = "Vaste afnemer",
            ["afnemer_uitleg_aan"] = "Neemt alles af voor ±{0} %PR%, wat de kwaliteit ook is.",
            ["afnemer_uitleg_uit"] = "Maakt voorraad: verkoop het zelf, voor meer als het goed spul is.",
            ["partijen"] = "PARTIJEN",
            ["geen"] = "Nog geen voorraad. Een lab of kwekerij maakt het, of houd een ingekochte lading als voorraad.",
            ["waarde"] = "bulk {0}",
            ["waarde_afnemer"] = "afnemer {0}",
            ["waarde_straat"] = "straat {0} per {1}",
            ["versneden"] = "{0}% versneden",
            ["dealt"] = "dealer: {0}",
            ["op_hoek"] = "op de hoek",
            ["prijs"] = "Prijs op straat",
            ["stand_goedkoop"] = "Goedkoop",
            ["stand_normaal"] = "Normaal",
            ["stand_duur"] = "Duur",
            ["markt"] = "Markt {0}",
            ["afnemer"] = "Afnemer {0}",
            ["straat"] = "De hoek op",
            ["hoek_aan"] = "Elke %RU% uur verkopen",
            ["hoek_uit"] = "Van de hoek af",
            ["wacht"] = "Weer op de hoek over {0}",
            ["meenemen"] = "Meenemen",
            ["wegleggen"] = "In depot leggen",
            ["versnijden"] = "Versnijden",
            ["mengen"] = "Mengen",
            ["verschepen"] = "Verschepen naar",
            ["geen_koerier"] = "Verschepen vraagt een vrije koerier (Organisatie).",
            ["schip"] = "{0} ({1} per {2})",
            ["kringen"] = "JE KLANTEN",
            ["geen_kringen"] = "Nog geen vaste klanten. Ga met een partij de hoek op: losse kopers worden vaste klanten.",
            ["kring_regel"] = "{0} klanten (hoogstens {1})  ·  trouw {2}",
            ["hier"] = "hier",
            ["via"] = "via {0}",
            ["los"] = "Losse kopers in deze wijk: ±{0} per keer.",
            ["kring_uitleg"] = "Goed spul tegen een eerlijke prijs maakt ze trouw; elke tien tevreden aankopen brengen een nieuwe klant. Slecht spul kost klanten, en soms praat er een.",
            ["dealers"] = "JE DEALERS",
            ["geen_dealers"] = "Nog geen dealers. Laat een koerier, chauffeur of spierballen het werk doen.",
            ["dealer_regel"] = "{0}  ·  {1}  ·  {2} klanten  ·  trouw {3}  ·  houdt {4}%",
            ["dealer_laatst"] = "Laatste %RU% uur +{0} (omzet {1})  ·  totaal {2}",
            ["dealer_gestolen"] = "Hield de omzet van de laatste %RU% uur zelf.",
            ["dealer_droog"] = "Staat droog: geef hem een partij.",
            ["dealer_risico"] = "Kans opgepakt {0}% %PR%",
            ["dealer_steel"] = "  ·  kans dat hij steelt {0}%",
            ["partij_van"] = "Partij: {0}",
            ["wissel"] = "Andere partij:",
            ["stoppen"] = "Stoppen",
            ["nieuw"] = "NIEUWE DEALER IN {0}",
            ["kies_partij"] = "Kies een partij die hier op straat kan:",
            ["geen_kandidaten"] = "Niemand vrij. Neem een koerier, chauffeur of spierballen aan onder Organisatie, of ronsel een dealer onder Imperium › Straat.",
            ["kandidaat"] = "{0}  ·  {1}  ·  vaardigheid {2}  ·  loyaliteit {3}",
            ["geen_straatpartij"] = "Geen partij die hier op straat kan.",
            ["min"] = "{0} min",
            ["uur"] = "{0} uur",
        };

        /// <summary>
        /// English texts under the same keys. Callers pass format arguments by position, so each
        /// text must keep the same placeholder numbers as its Dutch counterpart.
        /// </summary>
        private static readonly Dictionary<string, string> EnTeksten = new() {
            ["titel"] = "Stock",
            ["sluiten"] = "Close",
            ["laden"] = "Loading ...",
            ["motto"] = "First you stand on the corner yourself. Later others stand there for you.",
            ["tab_partijen"] = "Batches",
            ["tab_klanten"] = "Customers",
            ["tab_dealers"] = "Dealers",
            ["geld"] = "Cash {0}  ·  you're in {1}",
            ["labs"] = "YOUR LABS",
            ["lab_regel"] = "±{0} {1} %PR%  ·  Q {2} ({3})",
            ["lab_kok"] = "cook: {0}",
            ["lab_geen_kok"] = "no cook: sloppier stuff",
            ["lab_grond"] = "{0} on site: {1}",
            ["afnemer_aan"] = "✓ Regular buyer",
            ["afnemer_uit"] = "Regular buyer",
            ["afnemer_uitleg_aan"] = "Takes everything for ±{0} %PR%, whatever the quality.",
            ["afnemer_uitleg_uit"] = "Makes stock: sell it yourself, for more if it's good stuff.",
            ["partijen"] = "BATCHES",
            ["geen"] = "No stock yet. A lab or grow-op makes it, or keep a bought shipment as stock.",
            ["waarde"] = "bulk {0}",
            ["waarde_afnemer"] = "buyer {0}",
            ["waarde_straat"] = "street {0} per {1}",
            ["versneden"] = "{0}% cut",
            ["dealt"] = "dealer: {0}",
            ["op_hoek"] = "on the corner",
            ["prijs"] = "Street price",
            ["stand_goedkoop"] = "Cheap",
            ["stand_normaal"] = "Normal",
            ["stand_duur"] = "Steep",
            ["markt"] = "Market {0}",
            ["afnemer"] = "Buyer {0}",
            ["straat"] = "Hit the corner",
            ["hoek_aan"] = "Sell every %RU% hours",
            ["hoek_uit"] = "Off the corner",
            ["wacht"] = "Back on the corner in {0}",
            ["meenemen"] = "Take along",
            ["wegleggen"] = "Put in a depot",
            ["versnijden"] = "Cut",
            ["mengen"] = "Mix",
            ["verschepen"] = "Ship to",
            ["geen_koerier"] = "Shipping needs a free courier (Organisation).",
            ["schip"] = "{0} ({1} per {2})",
            ["kringen"] = "YOUR CUSTOMERS",
            ["geen_kringen"] = "No regulars yet. Hit the corner with a batch: passers-by become regulars.",
            ["kring_regel"] = "{0} customers (at most {1})  ·  loyalty {2}",
            ["hier"] = "here",
            ["via"] = "through {0}",
            ["los"] = "Passers-by in this district: ±{0} each time.",
            ["kring_uitleg"] = "Good stuff at a fair price makes them loyal; every ten satisfied purchases bring a new customer. Bad stuff costs customers, and sometimes one talks.",
            ["dealers"] = "YOUR DEALERS",
            ["geen_dealers"] = "No dealers yet. Let a courier, driver or muscle do the work.",
            ["dealer_regel"] = "{0}  ·  {1}  ·  {2} customers  ·  loyalty {3}  ·  keeps {4}%",
            ["dealer_laatst"] = "Last %RU% hours +{0} (takings {1})  ·  total {2}",
            ["dealer_gestolen"] = "Kept the last %RU% hours' takings himself.",
            ["dealer_droog"] = "Has run dry: give him a batch.",
            ["dealer_risico"] = "Chance of arrest {0}% %PR%",
            ["dealer_steel"] = "  ·  chance he steals {0}%",
            ["partij_van"] = "Batch: {0}",
            ["wissel"] = "Other batch:",
            ["stoppen"] = "Stop",
            ["nieuw"] = "NEW DEALER IN {0}",
            ["kies_partij"] = "Pick a batch that sells on the street here:",
            ["geen_kandidaten"] = "Nobody free. Hire a courier, driver or muscle under Organisation, or recruit a dealer under Empire › Street.",
            ["kandidaat"] = "{0}  ·  {1}  ·  skill {2}  ·  loyalty {3}",
            ["geen_straatpartij"] = "No batch that sells on the street here.",
            ["min"] = "{0} min",
            ["uur"] = "{0} h",
        };

        /// <summary>Alle sleutels van een taal.</summary>
        public static IEnumerable<string> Sleutels(bool nl)
        {
            // Returns the Keys view of the chosen dictionary rather than a copied list.
            return (nl ? NlTeksten : EnTeksten).Keys;
        }

        /// <summary>
        /// Seconds of real time after which Teken reloads while the window is open. It is compared
        /// against Time.realtimeSinceStartup, which keeps counting when the time scale is changed.
        /// </summary>
        private const float Verversen = 20f;

        /// <summary>
        /// _api builds the requests, and _start runs the coroutine that each request returns.
        /// </summary>
        private readonly Api _api;
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;

        public bool Open { get; private set; }
        /// <summary>Wordt na elke geslaagde actie opgeroepen, zodat de rest kan verversen.</summary>
        public Action Vernieuwen;
        /// <summary>
        /// The active tab index (Partijen, Klanten or Dealers). It is public, so it can be set from
        /// outside, and the tab strip overwrites it on every frame.
        /// </summary>
        public int Tab;

        /// <summary>
        /// The last server response. It stays null until the first load succeeds, and while it is
        /// null Teken shows only the loading text.
        /// </summary>
        private Antwoord _data;
        /// <summary>
        /// The error or server message shown above the list. Each action response replaces it, and
        /// so does each failure.
        /// </summary>
        private string _melding = "";
        /// <summary>
        /// The real time of the last load request. It starts far in the past, so Teken's age check
        /// treats the data as stale from the start.
        /// </summary>
        private float _opgehaald = -100f;
        /// <summary>
        /// True while an action post is outstanding. It blocks further actions, disables the
        /// buttons and postpones the timed reload.
        /// </summary>
        private bool _bezig;
        private Vector2 _scroll;
        /// <summary>
        /// The id of the expanded batch, or -1 when none is expanded. Because it holds a single id,
        /// at most one batch shows its actions at a time.
        /// </summary>
        private int _gekozen = -1;
        /// <summary>
        /// The mens_id of the expanded hiring candidate, or -1 when none is expanded.
        /// </summary>
        private int _kandidaat = -1;
        /// <summary>
        /// The chosen street price level, sent with street and corner posts. Picking a level only
        /// changes this field.
        /// </summary>
        private string _stand = "normaal";
        /// <summary>
        /// The content height measured at the end of the previous frame, which sizes the scroll
        /// view in the next frame. The 900 only serves the first frame.
        /// </summary>
        private float _inhoudHoogte = 900f;

        public Voorraadscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Starts a fresh load each time the window opens. Until that load arrives, any earlier
        /// _data stays on screen.
        /// </summary>
        public void Wissel()
        {
            Open = !Open;
            if (Open) Laad();
        }

        public void Sluit()
        {
            // Closes without clearing _data, so reopening shows the old data until the new load
            // lands.
            Open = false;
        }

        /// <summary>Waar zodra een van je dealers droog staat.</summary>
        public bool Wacht
        {
            get
            {
                // No data yet, or no dealer list, counts as no dealer standing dry.
                if (_data?.dealers == null) return false;
                foreach (var d in _data.dealers)
                {
                    if (d.droog) return true;
                }
                return false;
            }
        }

        private void Laad()
        {
            // The time is stamped before sending, so the refresh interval counts from the request,
            // not from the answer. A successful GET replaces _data, and a failure goes to Fout.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Antwoord>("/api/voorraad", a => _data = a, Fout));
        }

        private void Fout(long code, string tekst)
        {
            // Shared failure handler for loads and actions. Clearing _bezig re-enables the buttons
            // after a failed post, and the error text becomes the message.
            _bezig = false;
            _melding = tekst;
        }

        private void Actie(string pad, object body = null)
        {
            // Drops clicks while another post is pending, so a double click cannot send the same
            // action twice.
            if (_bezig) return;
            _bezig = true;
            // The server answers with a full Antwoord, which replaces _data directly without a
            // separate load. An answer without melding clears the old message, and the body stays
            // null for paths that need none.
            _start(_api.Post<Antwoord>(pad, body, a =>
            {
                _bezig = false;
                _data = a;
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        // ---------------------------------------------------------------- teken

        public void Teken(float breedte)
        {
            // Draws the window for a single IMGUI event and does nothing while it is closed.
            if (!Open) return;
            // The timed refresh is skipped while an action is pending, because that action's
            // answer replaces _data anyway.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Verduister(breedte);
            // With a screen 900 wide the panel is min(1000, 880) = 880 wide.
            var panel = VensterVak(breedte, Mathf.Min(1000f, breedte - 20f), Hulp.HoofdstukVan("voorraad"));
            PaneelVlak(panel, PaneelVol);

            // The close button is at least 94 wide and grows with its translated label. The title
            // width is reduced by the same amount.
            float knopBreedte = Mathf.Max(94f, KnopBreedte(T("sluiten")));
            GUI.Label(new Rect(panel.x + 20f, panel.y + 12f, panel.width - knopBreedte - 80f, 32f), T("titel"), Titel);
            if (GUI.Button(new Rect(panel.xMax - 16f - knopBreedte, panel.y + 14f, knopBreedte, 30f), T("sluiten"), Knop))
            {
                // Returning straight after closing skips the rest of this event, so no list is
                // drawn for a window that is already shut.
                Open = false;
                return;
            }

            float y = panel.y + 50f;
            GUI.Label(new Rect(panel.x + 20f, y, panel.width - 40f, 18f), "<i>" + T("motto") + "</i>", Klein);
            y += 22f;

            // Tabs draws the tab strip, moves y below it and returns the selected index, which is
            // stored in Tab.
            Tab = Tabs(panel.x + 16f, ref y, panel.xMax - 16f,
                new[] { T("tab_partijen"), T("tab_klanten"), T("tab_dealers") }, Tab);

            if (!string.IsNullOrEmpty(_melding))
            {
                // The message gets at least 22 units of height and grows with wrapped text, which
                // pushes the list down.
                float h = Mathf.Max(22f, Hoogte(_melding, Tekst, panel.width - 40f));
                GUI.Label(new Rect(panel.x + 20f, y, panel.width - 40f, h), "<color=#c9a24f>" + _melding + "</color>", Tekst);
                y += h + 4f;
            }

            // The list fills the panel from the current y down to 10 units above the panel's
            // bottom.
            var lijst = new Rect(panel.x + 10f, y, panel.width - 20f, panel.yMax - y - 10f);
            // Returning here, before BeginScrollView, keeps the Begin and End scroll-view calls
            // paired.
            if (_data == null)
            {
                GUI.Label(new Rect(lijst.x + 10f, lijst.y + 10f, lijst.width - 20f, 24f), T("laden"), Tekst);
                return;
            }

            // The virtual view is as tall as the previous frame's content or the visible list,
            // whichever is larger. For example, 600 of content in a 700-high list gives a 696-high
            // view, so nothing scrolls.
            var view = new Rect(0f, 0f, lijst.width - 18f, Math.Max(_inhoudHoogte, lijst.height - 4f));
            _scroll = Aanraak.BeginScrollView(lijst, _scroll, view);
            float w = view.width;
            float ry = 4f;

            // The cash and current-district line heads every tab.
            ry = Regel(ry, 10f, w - 20f, T("geld", Geld(_data.geld, null), _data.wijk_naam), Kop) + 6f;

            switch (Tab)
            {
                case Partijen: ry = TekenPartijen(ry, w); break;
                case Klanten: ry = TekenKlanten(ry, w); break;
                default: ry = TekenDealers(ry, w); break;
            }

            GUI.EndScrollView();
            // Stores the height reached so the next frame's view matches the content. When the
            // content changes size, the view lags by one frame.
            _inhoudHoogte = ry + 10f;
        }

        private static string Duur(long seconden)
        {
            // Under an hour shows whole minutes, never below 1; longer waits show whole hours
            // rounded down. For example, 45 s gives 1 min, 150 s gives 2 min and 7199 s gives 1
            // hour.
            return seconden < 3600 ? T("min", Math.Max(1, seconden / 60)) : T("uur", seconden / 3600);
        }

        // ---------------------------------------------------------------- knoppen

        /// <summary>Een rij knoppen die over de breedte springt. -1 als er niets is gekozen.</summary>
        private int Knoppen(float x, ref float y, float maxX, IList<string> teksten, IList<bool> aan = null, int gekozen = -1)
        {
            // maar is the x where the next chip starts.
            float maar = x;
            float hoogte = Aanraak.Tik(28f);
            int gedrukt = -1;
            for (int i = 0; i < teksten.Count; i++)
            {
                // Each chip is its text width plus 12 of padding, and a gap of 6 follows it.
                float b = ChipBreedte(teksten[i]) + 12f;
                // Wraps when the chip would pass maxX, unless it is first on its line, so an
                // oversized chip sits alone rather than leaving an empty line. Example: with x =
                // 12 and maxX = 290, chips 100 wide start at 12 and 118; the third would end at
                // 324, past 290, so it moves to x = 12 one row lower.
                if (maar + b > maxX && maar > x)
                {
                    maar = x;
                    y += hoogte + 4f;
                }
                // A chip is clickable only when its aan entry is true (or no aan list was given)
                // and no post is pending. An aan list needs at least as many entries as teksten.
                GUI.enabled = (aan == null || aan[i]) && !_bezig;
                // The chip whose index equals gekozen is highlighted. The method returns the
                // pressed chip's index, or -1 when none was pressed.
                if (ChipKnop(new Rect(maar, y, b, hoogte), teksten[i], gekozen == i)) gedrukt = i;
                // GUI.enabled is global IMGUI state, so it is reset after every chip to keep later
                // controls active.
                GUI.enabled = true;
                maar += b + 6f;
            }
            // Leaves y below the last chip line, plus a gap of 6, for the caller.
            y += hoogte + 6f;
            return gedrukt;
        }

        private static float Regel(float ry, float x, float w, string tekst, GUIStyle stijl = null)
        {
            // Draws a wrapped label at least 18 high in style Klein by default. Callers chain the
            // y it returns into the next call.
            stijl ??= Klein;
            float h = Mathf.Max(18f, Hoogte(tekst, stijl, w));
            GUI.Label(new Rect(x, ry, w, h), tekst, stijl);
            return ry + h;
        }

        private static void Lijn(float ry, float w)
        {
            // A 1-unit divider in 5% white, inset 8 on both sides.
            Vlak(new Rect(8f, ry, w - 16f, 1f), new Color(1f, 1f, 1f, 0.05f));
        }

        // ---------------------------------------------------------------- partijen

        private static string KleurQ(int q)
        {
            // Quality gets one colour from 60 up, another from 30 to 59 and a third below 30. For
            // example, 45 gives #f3efe6.
            return q >= 60 ? "#e3c27a" : q >= 30 ? "#f3efe6" : "#c8553d";
        }

        private float TekenPartijen(float ry, float w)
        {
            // Draws the labs section (only when labs exist), then the price-level picker and one
            // row per batch, and returns the y below all of it.
            var labs = _data.labs ?? Array.Empty<Lab>();
            if (labs.Length > 0)
            {
                SectieKop(ref ry, w, T("labs"));
                foreach (var l in labs)
                {
                    ry = Regel(ry + 2f, 12f, w - 24f, l.naam, KopRegel);
                    ry = Regel(ry, 12f, w - 24f, T("lab_regel", l.per_ronde, l.eenheid, "<color=" + KleurQ(l.kwaliteit) + ">" + l.kwaliteit + "</color>", l.q_tekst));
                    string kok = string.IsNullOrEmpty(l.kok) ? "<color=#c8553d>" + T("lab_geen_kok") + "</color>" : T("lab_kok", l.kok);
                    if (!string.IsNullOrEmpty(l.grondstof)) kok += "  ·  " + T("lab_grond", l.grondstof, l.grondstof_heb.ToString("0.#"));
                    ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + kok + "</color>");

                    // The regular-buyer toggle is a single chip, highlighted while on. Pressing it
                    // posts the opposite of the current state for this lab's building.
                    if (Knoppen(12f, ref ry, w - 10f, new[] { l.afnemer ? T("afnemer_aan") : T("afnemer_uit") },
                        gekozen: l.afnemer ? 0 : -1) == 0)
                    {
                        Actie("/api/voorraad/afnemer/" + l.pand_id, new AfnemerBody { aan = !l.afnemer });
                    }
                    // Starts 2 above the y that Knoppen left, so the explanation sits under the
                    // chip. While the toggle is on, the text shows the lab's deur amount.
                    ry = Regel(ry - 2f, 12f, w - 24f, "<i><color=#9c9488>" +
                        (l.afnemer ? T("afnemer_uitleg_aan", Geld(l.deur, null)) : T("afnemer_uitleg_uit")) + "</color></i>");
                    Lijn(ry + 4f, w);
                    ry += 10f;
                }
            }

            SectieKop(ref ry, w, T("partijen"));
            var partijen = _data.partijen ?? Array.Empty<Partij>();
            // With no batches, the price picker and the batch rows are skipped.
            if (partijen.Length == 0)
            {
                LeegRegel(ref ry, w, T("geen"));
                return ry + 8f;
            }

            ry = Regel(ry, 12f, w - 24f, T("prijs"), KleinRegel);
            // Levels come from the server, with three built-in levels when it sends none. Each
            // label is looked up as "stand_" plus the level, so an unknown level shows its raw
            // key.
            var standen = _data.standen ?? new[] { "goedkoop", "normaal", "duur" };
            var standLabels = new List<string>();
            // Starts at 1, so the middle chip is highlighted when _stand is not among the levels.
            int stand = 1;
            for (int i = 0; i < standen.Length; i++)
            {
                standLabels.Add(T("stand_" + standen[i]));
                if (standen[i] == _stand) stand = i;
            }
            int keus = Knoppen(12f, ref ry, w - 10f, standLabels, gekozen: stand);
            // Picking a level only changes _stand. Nothing is posted until a street or corner
            // action sends it.
            if (keus >= 0) _stand = standen[keus];

            for (int i = 0; i < partijen.Length; i++)
            {
                ry = TekenPartij(ry, w, partijen[i], i);
            }
            return ry + 8f;
        }

        private float TekenPartij(float ry, float w, Partij x, int i)
        {
            // Draws one batch: a clickable 46-high header with name, quality and place, a line of
            // values, and the action block while this batch is expanded. Returns the y below it
            // plus a gap of 8.
            float begin = ry;
            bool open = _gekozen == x.id;
            var rij = new Rect(0f, ry, w, 46f);
            RijVlak(rij, i);
            // An invisible button over the header toggles expansion. Clicking the open batch
            // closes it, and clicking another batch moves _gekozen to that one.
            if (GUI.Button(rij, GUIContent.none, GUIStyle.none))
            {
                _gekozen = open ? -1 : x.id;
            }

            // The right 70 units hold the quality, and the name text is cut to fit the rest.
            float vanRechts = 70f;
            GUI.Label(new Rect(12f, ry + 3f, w - vanRechts - 24f, 20f), Afkappen(x.naam + "  <color=#9c9488>· " + x.tekst + "</color>", KopRegel, w - vanRechts - 24f), KopRegel);
            GUI.Label(new Rect(w - vanRechts - 8f, ry + 3f, vanRechts, 20f), "<color=" + KleurQ(x.kwaliteit) + ">Q " + x.kwaliteit + "</color>", KopRechts);
            string plek = x.plek_naam + "  ·  " + x.q_tekst;
            // The recipe part appears only when the batch has a recipe name. A null effects list
            // shows as empty brackets.
            if (!string.IsNullOrEmpty(x.recept_naam)) plek += "  ·  " + x.recept_naam + " (" + string.Join(", ", x.effecten ?? Array.Empty<string>()) + ")";
            if (x.versneden > 0) plek += "  ·  " + T("versneden", x.versneden);
            GUI.Label(new Rect(12f, ry + 24f, w - 24f, 18f), Afkappen("<color=#9c9488>" + plek + "</color>", KleinRegel, w - 24f), KleinRegel);
            ry += 48f;

            // The value summary lists only totals above zero and flags that are set, joined on one
            // line. When none apply, the line is omitted.
            var regeltjes = new List<string>();
            if (x.bulk_totaal > 0) regeltjes.Add(T("waarde", Geld(x.bulk_totaal, null)));
            if (x.afnemer_totaal > 0) regeltjes.Add(T("waarde_afnemer", Geld(x.afnemer_totaal, null)));
            if (x.kan_straat) regeltjes.Add(T("waarde_straat", "$" + x.straat.ToString("0.##"), x.eenheid));
            if (x.dealers != null && x.dealers.Length > 0) regeltjes.Add(T("dealt", string.Join(", ", x.dealers)));
            if (x.hoek) regeltjes.Add("<color=#c9a24f>" + T("op_hoek") + "</color>");
            if (regeltjes.Count > 0)
            {
                ry = Regel(ry, 12f, w - 24f, string.Join("  ·  ", regeltjes));
            }

            if (open)
            {
                // The action block starts 4 below the summary.
                ry = TekenActies(ry + 4f, w, x);
            }

            Lijn(ry + 3f, w);
            return Math.Max(ry, begin + 48f) + 8f;
        }

        private float TekenActies(float ry, float w, Partij x)
        {
            // Builds the action chips for the expanded batch. teksten and acties are filled in
            // pairs, so a chip's index finds its action in Rij. The cut, mix and ship sections
            // follow, each only when the batch and the data allow it.
            var teksten = new List<string>();
            var acties = new List<Action>();
            if (x.bulk_totaal > 0)
            {
                teksten.Add(T("markt", Geld(x.bulk_totaal, null)));
                // The lambdas capture x, so a press posts for the batch the chip was drawn for.
                acties.Add(() => Actie("/api/voorraad/" + x.id + "/verkopen", new VerkopenBody { wijze = "markt" }));
            }
            if (x.afnemer_totaal > 0)
            {
                teksten.Add(T("afnemer", Geld(x.afnemer_totaal, null)));
                acties.Add(() => Actie("/api/voorraad/" + x.id + "/verkopen", new VerkopenBody { wijze = "afnemer" }));
            }
            if (x.kan_straat)
            {
                // hand_wacht is a wait in seconds. While it is above zero, the street chip shows
                // the time left and gets a null action, which Rij turns into a disabled chip.
                bool wacht = _data.hand_wacht > 0;
                teksten.Add(wacht ? T("wacht", Duur(_data.hand_wacht)) : T("straat"));
                acties.Add(wacht ? (Action)null : () => Actie("/api/voorraad/straat", new StraatBody { partij = x.id, stand = _stand }));
                teksten.Add(x.hoek ? T("hoek_uit") : T("hoek_aan"));
                // The corner toggle sends partij 0 when the batch is already on the corner and
                // this batch's id otherwise, in both cases with the current price level.
                acties.Add(() => Actie("/api/voorraad/hoek", new StraatBody { partij = x.hoek ? 0 : x.id, stand = _stand }));
            }
            if (x.kan_meenemen)
            {
                teksten.Add(T("meenemen"));
                acties.Add(() => Actie("/api/voorraad/" + x.id + "/meenemen"));
            }
            if (x.kan_wegleggen)
            {
                teksten.Add(T("wegleggen"));
                // Always sends pand_id 0; this window offers no depot choice.
                acties.Add(() => Actie("/api/voorraad/" + x.id + "/wegleggen", new WegBody { pand_id = 0 }));
            }
            ry = Rij(ry, w, teksten, acties);

            // Cut options arrive as whole percentages, and each chip posts its own value. For
            // example, 10 is shown as "+10%" and sends v = 10.
            if (x.kan_versnijden && _data.versnijden != null && _data.versnijden.Length > 0)
            {
                ry = Regel(ry, 12f, w - 24f, T("versnijden"), KleinRegel);
                var etiketten = new List<string>();
                foreach (var p in _data.versnijden) etiketten.Add("+" + p + "%");
                int keus = Knoppen(12f, ref ry, w - 10f, etiketten);
                if (keus >= 0) Actie("/api/voorraad/" + x.id + "/versnijden", new VersnijdenBody { v = _data.versnijden[keus] });
            }

            if (x.recepten != null && x.recepten.Length > 0)
            {
                ry = Regel(ry, 12f, w - 24f, T("mengen"), KleinRegel);
                foreach (var r in x.recepten)
                {
                    // Each recipe gets its own line: a chip, disabled unless r.kan, with the
                    // recipe's explanation cut to fit to its right.
                    float b = w - 8f;
                    float knop = ChipBreedte(r.naam) + 12f;
                    GUI.enabled = r.kan && !_bezig;
                    if (ChipKnop(new Rect(12f, ry, knop, Aanraak.Tik(28f)), r.naam, false))
                    {
                        Actie("/api/voorraad/" + x.id + "/mengen", new MengenBody { recept = r.id });
                    }
                    GUI.enabled = true;
                    float noem = 12f + knop + 8f;
                    GUI.Label(new Rect(noem, ry + 4f, b - noem, 20f), Afkappen("<color=#9c9488>" + r.uitleg + "</color>", KleinRegel, b - noem), KleinRegel);
                    ry += Aanraak.Tik(28f) + 4f;
                }
            }

            if (x.kan_verschepen && x.bestemmingen != null && x.bestemmingen.Length > 0)
            {
                ry = Regel(ry + 2f, 12f, w - 24f, T("verschepen"), KleinRegel);
                // Shipping always uses the first courier in the list. Without a courier, a note
                // replaces the destination chips.
                var koerier = _data.koeriers != null && _data.koeriers.Length > 0 ? _data.koeriers[0] : null;
                if (koerier == null)
                {
                    ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + T("geen_koerier") + "</color>");
                }
                else
                {
                    var labels = new List<string>();
                    // Each destination shows its name and its price per unit of this batch. The
                    // post sends the destination's land code and the courier's mens_id.
                    foreach (var b in x.bestemmingen) labels.Add(T("schip", b.naam, "$" + b.prijs.ToString("0.##"), x.eenheid));
                    int keus = Knoppen(12f, ref ry, w - 10f, labels);
                    if (keus >= 0)
                    {
                        Actie("/api/voorraad/" + x.id + "/verschepen", new SchipBody { naar = x.bestemmingen[keus].land, koerier = koerier.mens_id });
                    }
                }
            }
            return ry;
        }

        private float Rij(float ry, float w, List<string> teksten, List<Action> acties)
        {
            // Turns the paired lists into chips: a null action gives a disabled chip, and the
            // pressed chip's action runs. An empty list draws nothing.
            if (teksten.Count == 0) return ry;
            var aan = new List<bool>();
            foreach (var a in acties) aan.Add(a != null);
            int keus = Knoppen(12f, ref ry, w - 10f, teksten, aan);
            if (keus >= 0) acties[keus]?.Invoke();
            return ry;
        }

        // ---------------------------------------------------------------- klanten

        private float TekenKlanten(float ry, float w)
        {
            // Draws one block per customer group, then the passers-by count and the loyalty
            // explanation, which appear even when there are no groups.
            SectieKop(ref ry, w, T("kringen"));
            var kringen = _data.kringen ?? Array.Empty<Kring>();
            if (kringen.Length == 0) LeegRegel(ref ry, w, T("geen_kringen"));

            for (int i = 0; i < kringen.Length; i++)
            {
                var k = kringen[i];
                // Each group gets 58 units of background and advances y by 62.
                RijVlak(new Rect(0f, ry, w, 58f), i);
                // Adds the translated "here" marker when the group's hier flag is set.
                var kop = k.product_naam + "  <color=#9c9488>· " + k.wijk_naam + "</color>" + (k.hier ? "  <color=#c9a24f>(" + T("hier") + ")</color>" : "");
                GUI.Label(new Rect(12f, ry + 3f, w - 24f, 20f), Afkappen(kop, KopRegel, w - 24f), KopRegel);
                var regel = T("kring_regel", k.klanten, k.max, k.trouw) + (!string.IsNullOrEmpty(k.dealer) ? "  ·  " + T("via", k.dealer) : "");
                GUI.Label(new Rect(12f, ry + 24f, w - 24f, 18f), Afkappen(regel, KleinRegel, w - 24f), KleinRegel);
                // The loyalty bar fills trouw/100 of a width of at most 320, in gold from 40 and
                // red below. For example, trouw 55 fills 0.55 in gold.
                Balk(new Rect(12f, ry + 46f, Mathf.Min(w - 24f, 320f), 6f), k.trouw / 100f, k.trouw >= 40 ? Goud : Rood);
                ry += 62f;
            }

            ry = Regel(ry + 6f, 12f, w - 24f, "<color=#9c9488>" + T("los", _data.los) + "</color>");
            ry = Regel(ry + 2f, 12f, w - 24f, "<i><color=#9c9488>" + T("kring_uitleg") + "</color></i>");
            return ry + 8f;
        }

        // ---------------------------------------------------------------- dealers

        private float TekenDealers(float ry, float w)
        {
            // Draws each dealer with a stop button, stats and a batch switcher, then the section
            // for hiring a new dealer in the current district.
            SectieKop(ref ry, w, T("dealers"));
            var dealers = _data.dealers ?? Array.Empty<Dealer>();
            if (dealers.Length == 0) LeegRegel(ref ry, w, T("geen_dealers"));

            foreach (var d in dealers)
            {
                float knop = KnopBreedte(T("stoppen"));
                // naam is the x of the stop button at the right edge, and the name label takes the
                // width to its left.
                float naam = w - 8f - knop;
                GUI.enabled = !_bezig;
                if (GUI.Button(new Rect(naam, ry + 2f, knop, Aanraak.Tik(28f)), T("stoppen"), KnopKlein))
                {
                    Actie("/api/voorraad/dealers/" + d.mens_id + "/stop");
                }
                GUI.enabled = true;
                GUI.Label(new Rect(12f, ry + 2f, naam - 20f, 22f), Afkappen(d.naam + "  <color=#9c9488>· " + d.rol_naam + "</color>", KopRegel, naam - 20f), KopRegel);
                ry += Aanraak.Tik(28f) + 2f;

                ry = Regel(ry, 12f, w - 24f, T("dealer_regel", d.wijk_naam, d.product_naam, d.klanten, d.trouw, d.deel));
                ry = Regel(ry, 12f, w - 24f, "<color=#c9a24f>" + T("dealer_laatst", Geld(d.laatste, null), Geld(d.laatste_omzet, null), Geld(d.totaal, null)) + "</color>");
                if (d.gestolen) ry = Regel(ry, 12f, w - 24f, "<color=#c8553d>" + T("dealer_gestolen") + "</color>");
                // A dealer is shown as dry when the server says so or when no batch text is given.
                if (d.droog || string.IsNullOrEmpty(d.partij_tekst))
                {
                    ry = Regel(ry, 12f, w - 24f, "<color=#c8553d>" + T("dealer_droog") + "</color>");
                }
                else
                {
                    ry = Regel(ry, 12f, w - 24f, T("partij_van", d.partij_tekst));
                }
                // The arrest chance is shown with one decimal, and the steal chance is added only
                // when it is above zero.
                string geld = T("dealer_risico", d.pakkans.ToString("0.#"));
                if (d.steelkans > 0) geld += "<color=#c8553d>" + T("dealer_steel", d.steelkans) + "</color>";
                ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + geld + "</color>");

                // Een andere partij van hetzelfde product naar de dealer.
                var ander = new List<Partij>();
                // Offered batches share the dealer's product, differ from its current batch and
                // are not in transit ("onderweg").
                foreach (var x in _data.partijen ?? Array.Empty<Partij>())
                {
                    if (x.product == d.product && x.id != d.partij && x.plek != "onderweg") ander.Add(x);
                }
                if (ander.Count > 0)
                {
                    ry = Regel(ry + 2f, 12f, w - 24f, T("wissel"), KleinRegel);
                    var labels = new List<string>();
                    foreach (var x in ander) labels.Add(x.tekst + " · Q " + x.kwaliteit);
                    int keus = Knoppen(12f, ref ry, w - 10f, labels);
                    // Switching posts to the same dealers endpoint used for hiring, with this
                    // dealer's mens_id and the new batch id.
                    if (keus >= 0) Actie("/api/voorraad/dealers", new DealerBody { mens_id = d.mens_id, partij = ander[keus].id });
                }
                Lijn(ry + 4f, w);
                ry += 10f;
            }

            // The header names the current district in capitals. A missing district name becomes
            // an empty string before ToUpperInvariant.
            SectieKop(ref ry, w, T("nieuw", (_data.wijk_naam ?? "").ToUpperInvariant()));
            var kandidaten = _data.kandidaten ?? Array.Empty<Kandidaat>();
            // Without candidates, the section ends with a hint.
            if (kandidaten.Length == 0)
            {
                LeegRegel(ref ry, w, T("geen_kandidaten"));
                return ry + 8f;
            }
            var straat = new List<Partij>();
            // Only batches that can go on the street here are offered to a new dealer, and this
            // list is built once for all candidates.
            foreach (var x in _data.partijen ?? Array.Empty<Partij>()) if (x.kan_straat) straat.Add(x);

            for (int i = 0; i < kandidaten.Length; i++)
            {
                var k = kandidaten[i];
                var rij = new Rect(0f, ry, w, 30f);
                RijVlak(rij, i);
                // Clicking a candidate expands it, and clicking it again collapses it. Only one
                // candidate is expanded at a time.
                if (GUI.Button(rij, GUIContent.none, GUIStyle.none)) _kandidaat = _kandidaat == k.mens_id ? -1 : k.mens_id;
                GUI.Label(new Rect(12f, ry + 5f, w - 24f, 20f), Afkappen(T("kandidaat", k.naam, k.rol_naam, k.vaardigheid, k.loyaliteit), KleinRegel, w - 24f), KleinRegel);
                ry += 32f;
                if (_kandidaat == k.mens_id)
                {
                    if (straat.Count == 0)
                    {
                        ry = Regel(ry, 24f, w - 36f, "<color=#9c9488>" + T("geen_straatpartij") + "</color>");
                    }
                    else
                    {
                        ry = Regel(ry, 24f, w - 36f, T("kies_partij"), KleinRegel);
                        var labels = new List<string>();
                        foreach (var x in straat) labels.Add(x.naam + " · " + x.tekst + " · Q " + x.kwaliteit);
                        // The batch chips are indented to 24 under the expanded candidate, and
                        // pressing one hires that candidate with the chosen batch.
                        int keus = Knoppen(24f, ref ry, w - 10f, labels);
                        if (keus >= 0) Actie("/api/voorraad/dealers", new DealerBody { mens_id = k.mens_id, partij = straat[keus].id });
                    }
                }
            }
            return ry + 8f;
        }

        // ---------------------------------------------------------------- gegevens

        [Serializable] public class Recept { public string id; public string naam; public bool kan; public string uitleg; }
        /// <summary>
        /// A shipping destination: land is the code sent back as SchipBody.naar, naam is the shown
        /// name and prijs is the price per unit that is shown.
        /// </summary>
        [Serializable] public class Bestemming { public string land; public string naam; public float prijs; }
        /// <summary>
        /// One batch as the response describes it. The kan_ flags decide which actions TekenActies
        /// offers, and the totals decide which sale chips appear.
        /// </summary>
        [Serializable] public class Partij
        {
            /// <summary>
            /// Used in action paths and bodies, stored in _gekozen, and compared with
            /// Dealer.partij.
            /// </summary>
            public int id;
            public string product;
            public string naam;
            public string eenheid;
            public float hoeveelheid;
            public string tekst;
            public int kwaliteit;
            public string q_tekst;
            /// <summary>
            /// Location code. The value "onderweg" keeps the batch out of a dealer's switch list.
            /// </summary>
            public string plek;
            public string plek_naam;
            public string land;
            public int pand_id;
            public bool hier;
            public string recept;
            public string recept_naam;
            public string[] effecten;
            /// <summary>
            /// The percentage already cut, shown only when above 0.
            /// </summary>
            public int versneden;
            public float bulk;
            public long bulk_totaal;
            public float afnemer;
            public long afnemer_totaal;
            /// <summary>
            /// The street price per unit, shown with up to two decimals.
            /// </summary>
            public float straat;
            public bool kan_straat;
            public bool kan_meenemen;
            public bool kan_wegleggen;
            public bool kan_verschepen;
            public bool kan_versnijden;
            /// <summary>
            /// Names of the dealers selling this batch, listed in its summary line.
            /// </summary>
            public string[] dealers;
            /// <summary>
            /// Set while the batch sells from the corner. It flips the corner chip's label and the
            /// id that the chip sends.
            /// </summary>
            public bool hoek;
            public Recept[] recepten;
            public Bestemming[] bestemmingen;
        }
        /// <summary>
        /// A production building. pand_id addresses it in the regular-buyer post, and deur is the
        /// amount shown while the regular buyer is on.
        /// </summary>
        [Serializable] public class Lab
        {
            public int pand_id;
            public string naam;
            public string product;
            public string product_naam;
            public int per_ronde;
            public string eenheid;
            public int kwaliteit;
            public string q_tekst;
            public bool afnemer;
            public long deur;
            /// <summary>
            /// An empty value is drawn as the no-cook warning.
            /// </summary>
            public string kok;
            public string grondstof;
            /// <summary>
            /// Shown with at most one decimal.
            /// </summary>
            public float grondstof_heb;
            public string fase;
        }
        /// <summary>
        /// A customer group per district and product. The loyalty bar reads trouw as a percentage.
        /// </summary>
        [Serializable] public class Kring
        {
            public string wijk;
            public string wijk_naam;
            public string product;
            public string product_naam;
            public int klanten;
            public int trouw;
            public int max;
            public bool hier;
            public string dealer;
        }
        /// <summary>
        /// A working dealer. mens_id addresses the stop and switch posts, and partij is the current
        /// batch id that the switch list excludes.
        /// </summary>
        [Serializable] public class Dealer
        {
            public int mens_id;
            public string naam;
            public string rol_naam;
            public int vaardigheid;
            public int loyaliteit;
            public string wijk_naam;
            public string product_naam;
            public string product;
            public int partij;
            public string partij_tekst;
            public int klanten;
            public int trouw;
            /// <summary>
            /// The percentage of takings the dealer keeps, shown in the stats line.
            /// </summary>
            public int deel;
            public long laatste;
            public long laatste_omzet;
            public bool gestolen;
            public long totaal;
            public bool droog;
            /// <summary>
            /// The arrest chance in percent, shown with one decimal.
            /// </summary>
            public float pakkans;
            public int steelkans;
        }
        /// <summary>
        /// A person who can be hired as a dealer. The couriers list uses the same shape.
        /// </summary>
        [Serializable] public class Kandidaat { public int mens_id; public string naam; public string rol_naam; public int vaardigheid; public int loyaliteit; }
        /// <summary>
        /// The response of both the load and every action post. It replaces _data as a whole.
        /// </summary>
        [Serializable] public class Antwoord
        {
            public long geld;
            public long wit;
            public string land;
            public string land_naam;
            public string wijk;
            public string wijk_naam;
            public Partij[] partijen;
            public Lab[] labs;
            public Kring[] kringen;
            public Dealer[] dealers;
            public Kandidaat[] kandidaten;
            /// <summary>
            /// The couriers available for shipping. Only the first one is used.
            /// </summary>
            public Kandidaat[] koeriers;
            /// <summary>
            /// Seconds until the street chip is active again. A value of 0 or less means it is
            /// active now.
            /// </summary>
            public long hand_wacht;
            public int los;
            public string hoek_wijk;
            /// <summary>
            /// Cut percentages offered as chips.
            /// </summary>
            public int[] versnijden;
            /// <summary>
            /// Price level names. Each one is also a key suffix after "stand_".
            /// </summary>
            public string[] standen;
            public int ronde_uur;
            public long volgende_ronde;
            public double nu;
            /// <summary>
            /// The message shown after an action. A missing value clears the message line.
            /// </summary>
            public string melding;
        }

        /// <summary>
        /// Sale request. TekenActies sets wijze to "markt" or "afnemer".
        /// </summary>
        [Serializable] private class VerkopenBody { public string wijze; public float hoeveelheid; }
        [Serializable] private class VersnijdenBody { public float v; }
        [Serializable] private class MengenBody { public string recept; }
        [Serializable] private class WegBody { public int pand_id; }
        /// <summary>
        /// Used by both the street and corner posts. partij 0 is what the corner toggle sends for a
        /// batch already on the corner.
        /// </summary>
        [Serializable] private class StraatBody { public int partij; public string stand; }
        [Serializable] private class AfnemerBody { public bool aan; }
        /// <summary>
        /// The same body hires a new candidate and switches an existing dealer to another batch.
        /// </summary>
        [Serializable] private class DealerBody { public int mens_id; public int partij; }
        /// <summary>
        /// naar carries the destination's land code and koerier carries the first courier's
        /// mens_id.
        /// </summary>
        [Serializable] private class SchipBody { public string naar; public int koerier; }
    }
}
