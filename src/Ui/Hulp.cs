/*
 * Drives an in-game help panel with two tabs: a searchable handbook fetched from "/api/hulp", and
 * a question tab that posts to "/api/hulp/vraag" and shows the replies as a conversation. Wissel,
 * OpenHoofdstuk and Vraag open the panel and call Laad, which fetches the book once per language
 * through the supplied coroutine starter. Laad flattens each chapter into _plat for searching, and
 * chapter text is parsed by Ontleed into cached blocks whose heights are measured once per chapter
 * and width. Teken runs on every GUI event and hands off to TekenBoek or TekenRaad. The static
 * Vraagteken/TekenVraagteken pair draws a help button for the current screen, and TekenTip shows
 * one unseen tip at a time, remembering seen tips per street name in PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// In-game Hulp: het handboek (zoekbaar, per hoofdstuk) en de consigliere die uit datzelfde boek plus de
    /// huidige ronde antwoordt.
    /// </summary>
    public sealed class Hulp
    {
        /// <summary>
        /// Teken returns at once while this is false, and TekenVraagteken hides the button while it
        /// is true.
        /// </summary>
        public bool Open;
        /// <summary>
        /// Holds Boek or Raad, which also serves as the index into _tabs handed to Stijl.Tabs.
        /// </summary>
        public int Tab;
        public const int Boek = 0, Raad = 1;
        private readonly Api _api;
        /// <summary>
        /// Hulp derives from no Unity type, so the request enumerators built by _api are started
        /// through this delegate supplied by the owner.
        /// </summary>
        private readonly Func<IEnumerator, Coroutine> _start;

        /// <summary>Het vak en het hoofdstuk van het vraagteken op het lopende scherm.</summary>
        private static Rect _vraagVak;
        /// <summary>
        /// Static so a screen can set it without an instance; null means no question-mark button is
        /// drawn. It is reset by NieuweRonde and overwritten by the next Vraagteken call.
        /// </summary>
        private static string _vraagHoofdstuk;

        private Vector2 _scrollLijst;
        private Vector2 _scrollTekst;
        private Vector2 _scrollRaad;
        private HulpBoek _boek;
        /// <summary>
        /// Language the current book was fetched in; Laad skips the request while this equals
        /// Taal.Huidig, and Teken refetches when they differ.
        /// </summary>
        private string _boekTaal;
        /// <summary>
        /// True while a book request is in flight, so repeated Laad calls from several frames don't
        /// start overlapping requests.
        /// </summary>
        private bool _laden;
        private string _fout;
        private string[] _tabs;
        private string _tabsTaal;
        /// <summary>
        /// Together with _trefferTaal, this is the key for which _treffers and _gevondenTekst were
        /// last computed, so the search runs only when the term or the book language changes.
        /// </summary>
        private string _trefferVraag;
        private string _trefferTaal;
        private string _gevondenTekst;
        /// <summary>
        /// Chapter id for which _hoogtes and the three header heights below were measured; cleared
        /// when a new book arrives.
        /// </summary>
        private string _hoogteId;
        private float _kopHoogte;
        private float _kortHoogte;
        private float _knopHoogte;
        private string _knopTekst;
        /// <summary>
        /// True from sending a question until its success or error callback runs; while true, Stuur
        /// ignores new questions and the send button is disabled.
        /// </summary>
        private bool _wacht;
        private float _wachtSinds;
        /// <summary>
        /// Set by the "ask about this" button; TekenRaad consumes it in a Repaint pass, once the
        /// input field exists under its control name.
        /// </summary>
        private bool _focusInvoer;
        /// <summary>
        /// Requests one scroll to the bottom of the conversation, applied in the next Repaint pass
        /// of TekenRaad.
        /// </summary>
        private bool _naarOnder;
        private string[] _voorbeelden;
        private string _voorbeeldTaal;
        private const string TipsUitSleutel = "hulp_tips_uit";
        /// <summary>
        /// Street name whose seen-tip ids are currently loaded into _tipsGezien; a different name
        /// triggers a reload from PlayerPrefs.
        /// </summary>
        private string _tipsVan;
        private HulpTip _tip;
        private float _tipSinds;
        /// <summary>
        /// Seconds, in real time, that a tip stays on screen, including its fade in and fade out.
        /// </summary>
        private const float TipDuur = 25f;
        private string _hoofdstuk = "";
        private string _zoek = "";
        /// <summary>
        /// Runs parallel to _boek.hoofdstukken: entry i is the flattened title, short text and body
        /// of chapter i, ready for Past.
        /// </summary>
        private string[] _plat = Array.Empty<string>();
        private readonly Dictionary<string, List<Blok>> _blokken = new Dictionary<string, List<Blok>>();
        /// <summary>
        /// Indexes into _boek.hoofdstukken of the chapters matching _zoek, kept in book order.
        /// </summary>
        private readonly List<int> _treffers = new List<int>();
        /// <summary>
        /// Starts at -1 so the first chapter drawn is always measured.
        /// </summary>
        private float _hoogteVoor = -1f;
        private float[] _hoogtes = Array.Empty<float>();
        /// <summary>
        /// Capped at the 40 most recent entries by Antwoord.
        /// </summary>
        private readonly List<Regel> _gesprek = new List<Regel>();
        private string _invoer = "";
        /// <summary>
        /// Chapter sent along with the next question only; Stuur clears it once the request is
        /// built.
        /// </summary>
        private string _raadHoofdstuk = "";
        private readonly HashSet<string> _tipsGezien = new HashSet<string>();

        public Hulp(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>De sleutels van de hulptekst in één van beide talen.</summary>
        public static IEnumerable<string> Sleutels(bool nl) { return (nl ? NlTeksten : EnTeksten).Keys; }

        /// <summary>
        /// Picks the Dutch table when Taal.Huidig is "nl" and the English table for any other
        /// value. A missing key returns the key itself, so an absent string shows up as its key
        /// rather than failing.
        /// </summary>
        private static string T(string sleutel)
        {
            return (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out string t) ? t : sleutel;
        }

        /// <summary>
        /// Welk hoofdstuk bij welk scherm hoort. Schermen zonder eigen hoofdstuk vallen terug op het begin.
        /// </summary>
        public static readonly Dictionary<string, string> PerScherm = new Dictionary<string, string>
        {
            ["loopbaan"] = "klussen", ["heler"] = "klussen", ["gevecht"] = "gevecht",
            ["panden"] = "zaken", ["organisatie"] = "zaken", ["imperium"] = "zaken",
            ["voorraad"] = "voorraad", ["markt"] = "markt", ["invloed"] = "justitie",
            ["vrienden"] = "familie", ["familia"] = "familie", ["prikbord"] = "familie", ["territorium"] = "territorium",
            ["opdrachten"] = "opdrachten", ["oorlog"] = "oorlog", ["kartel"] = "oorlog",
            ["netwerk"] = "netwerk", ["identiteit"] = "identiteit", ["bezit"] = "bezit",
            ["leger"] = "leger", ["logboek"] = "doelen", ["ranglijst"] = "doelen", ["rd_tafel"] = "leger",
            ["rd_enveloppen"] = "leger", ["justitie"] = "justitie", ["moment"] = "momenten", ["kaart"] = "identiteit",
            ["sporen"] = "sporen", ["samen"] = "samen", ["zwaar"] = "gevecht"
        };

        /// <summary>Het hoofdstuk bij een scherm; zonder regel het begin.</summary>
        public static string HoofdstukVan(string scherm)
        {
            // The null check comes first because TryGetValue on a Dictionary throws on a null key.
            return scherm != null && PerScherm.TryGetValue(scherm, out string h) ? h : "begin";
        }

        /// <summary>Een nieuwe ronde begint zonder vraagteken.</summary>
        public static void NieuweRonde()
        {
            _vraagHoofdstuk = null;
        }

        /// <summary>
        /// Zet het vraagteken van het scherm en zegt welk hoofdstuk erbij hoort. Het verschijnt pas in
        /// <see cref="TekenVraagteken"/>.
        /// </summary>
        public static void Vraagteken(Rect vak, string hoofdstuk)
        {
            // Only stores the values; the last call wins until NieuweRonde or another call
            // replaces them.
            _vraagVak = vak;
            _vraagHoofdstuk = hoofdstuk;
        }

        /// <summary>Het vak direct links naast de sluitknop van het venster.</summary>
        /// <param name="sluitBreedte">De breedte die voor de sluitknop gereserveerd wordt.</param>
        public static Rect VraagVak(Rect venster, float sluitBreedte = 94f)
        {
            // Puts a 30-unit square 8 units left of the reserved close-button width, which itself
            // ends 16 units inside the right edge. Example: window x 100, width 900 gives xMax
            // 1000, so x = 1000 - 16 - 94 - 8 - 30 = 852, at y + 14.
            return new Rect(venster.xMax - 16f - sluitBreedte - 8f - 30f, venster.y + 14f, 30f, 30f);
        }

        /// <summary>Tekent het vraagteken van het lopende scherm, zolang de Hulp dicht is.</summary>
        public void TekenVraagteken()
        {
            if (_vraagHoofdstuk == null || Open)
            {
                return;
            }
            Rect r = _vraagVak;
            // On touch, the square is resized to Aanraak.Tik(30f), keeping its right edge and
            // vertical centre so it grows leftward and evenly up and down.
            if (Aanraak.Aan)
            {
                float g = Aanraak.Tik(30f);
                r = new Rect(r.xMax - g, r.center.y - g / 2f, g, g);
            }
            if (GUI.Button(r, "?", Stijl.Knop))
            {
                OpenHoofdstuk(_vraagHoofdstuk);
            }
        }

        /// <summary>
        /// Acts as a toggle: asking for the tab that is already showing closes the panel; any other
        /// call opens on that tab and makes sure the book is loading.
        /// </summary>
        public void Wissel(int tab)
        {
            if (Open && Tab == tab)
            {
                Open = false;
                return;
            }
            Open = true;
            Tab = tab;
            Laad();
        }

        /// <summary>Opent de Hulp op <paramref name="id"/> in het handboek, zonder een eerdere zoekopdracht of scroll-stand te erven.</summary>
        public void OpenHoofdstuk(string id)
        {
            Open = true;
            Tab = Boek;
            // A null id becomes "", which Zoek never matches, so TekenBoek shows the list in the
            // narrow layout and the first chapter in the wide one.
            _hoofdstuk = id ?? "";
            _zoek = "";
            _scrollTekst = Vector2.zero;
            // Een veld dat nog focus had, zou die anders vasthouden.
            GUIUtility.keyboardControl = 0;
            Laad();
        }

        /// <summary>
        /// Returns early while a request is running or when the loaded book already matches the
        /// current language, so calling it every frame costs nothing.
        /// </summary>
        private void Laad()
        {
            if (_laden || (_boek != null && _boekTaal == Taal.Huidig))
            {
                return;
            }
            _laden = true;
            _fout = null;
            // The language is captured before the request, so the book is tagged with the language
            // it was asked in. If the language changes meanwhile, Teken sees the mismatch and
            // fetches again.
            string taal = Taal.Huidig;
            _start(_api.Get<HulpBoek>("/api/hulp", boek =>
            {
                _laden = false;
                // A reply without a chapter array counts as a failure; any earlier book is left in
                // place.
                if (boek?.hoofdstukken == null)
                {
                    _fout = T("geen_boek");
                    return;
                }
                _boek = boek;
                _boekTaal = taal;
                // A new book can reuse chapter ids with new text, so the cached blocks and their
                // measured heights must go.
                _blokken.Clear();
                _hoogteId = null;
                // The flattened texts are rebuilt together with the book so that _plat[i] always
                // belongs to hoofdstukken[i].
                _plat = new string[boek.hoofdstukken.Length];
                for (int i = 0; i < boek.hoofdstukken.Length; i++)
                {
                    HulpHoofdstuk h = boek.hoofdstukken[i];
                    _plat[i] = Plat(h.titel + "\n" + h.kort + "\n" + h.tekst);
                }
            }, (code, tekst) =>
            {
                // The error callback ignores the status and text and only shows the generic
                // message. An earlier book, for example one in the previous language, stays in
                // _boek.
                _laden = false;
                _fout = T("geen_boek");
            }));
        }

        /// <summary>Kleine letters, zonder tags en zonder accenten: de vorm waarin gezocht wordt.</summary>
        public static string Plat(string tekst)
        {
            // Strips markup tags, lowercases invariantly, decomposes to FormD and then drops the
            // non-spacing marks, so accents vanish: "Café" becomes "cafe". Null input gives "".
            string s = Tags.Replace(tekst ?? "", "").ToLowerInvariant().Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char ch in s)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(ch);
                }
            }
            return sb.ToString();
        }

        /// <summary>Alle woorden uit de zoekterm moeten voorkomen.</summary>
        public static bool Past(string plat, string zoek)
        {
            // An empty or whitespace-only term matches every chapter.
            if (string.IsNullOrWhiteSpace(zoek))
            {
                return true;
            }
            // The term is flattened the same way and split on spaces and . , ? !; each piece must
            // occur as an ordinal substring of plat. Example: "Hoe cel?" gives "hoe" and "cel",
            // and "cel" also matches "cellen". A term made only of separators leaves no pieces and
            // matches everything.
            foreach (string deel in Plat(zoek).Split(new[] { ' ', ',', '.', '?', '!' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (plat.IndexOf(deel, StringComparison.Ordinal) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Het narratief leeft in het boek, niet in de code: hier wordt het per hoofdstuk uit elkaar gehaald.
        /// "## " is een kop, "- " een lijst, een lege regel een nieuwe alinea; de rest loopt door.
        /// </summary>
        public static List<(int soort, string tekst)> Ontleed(string tekst)
        {
            // Item kinds are 0 for a paragraph, 1 for a heading and 2 for a list item. Example:
            // "a\nb\n\n## Kop\n- x" gives (0,"a b"), (1,"Kop"), (2,"x").
            List<(int, string)> uit = new List<(int, string)>();
            StringBuilder alinea = new StringBuilder();

            void Sluit()
            {
                // Flushes the pending paragraph; an empty buffer adds nothing, so runs of blank
                // lines don't produce empty paragraphs.
                if (alinea.Length > 0)
                {
                    uit.Add((0, alinea.ToString().Trim()));
                }
                alinea.Clear();
            }

            // Removing \r first makes CRLF and LF text split identically.
            foreach (string r in (tekst ?? "").Replace("\r", "").Split('\n'))
            {
                // Lines are trimmed before the marker checks, so indented markers still count. A
                // line that is only "##" or "-" loses its trailing space here and ends up as
                // paragraph text.
                string regel = r.Trim();
                if (regel.Length == 0)
                {
                    Sluit();
                }
                else if (regel.StartsWith("## "))
                {
                    Sluit();
                    uit.Add((1, regel.Substring(3).Trim()));
                }
                else if (regel.StartsWith("- ") || regel.StartsWith("* "))
                {
                    Sluit();
                    uit.Add((2, regel.Substring(2).Trim()));
                }
                else
                {
                    // Consecutive plain lines join into one paragraph with a single space between
                    // them.
                    if (alinea.Length > 0)
                    {
                        alinea.Append(' ');
                    }
                    alinea.Append(regel);
                }
            }
            // The last paragraph is flushed as well, because the text need not end in a blank
            // line.
            Sluit();
            return uit;
        }

        /// <summary>Gecached per hoofdstuk-id; een nieuw boek leegt de cache.</summary>
        private List<Blok> Blokken(HulpHoofdstuk h)
        {
            // Blocks are cached by chapter id until Laad clears the cache for a new book.
            if (_blokken.TryGetValue(h.id, out List<Blok> gecached))
            {
                return gecached;
            }
            List<Blok> uit = new List<Blok>();
            foreach ((int soort, string tekst) in Ontleed(h.tekst))
            {
                // Heading text is uppercased and wrapped in size and colour markup here, so
                // TekenHoofdstuk measures and draws the same string.
                uit.Add(new Blok
                {
                    Soort = soort,
                    Tekst = soort == 1 ? "<size=11><color=#c9a24f>" + tekst.ToUpperInvariant() + "</color></size>" : tekst
                });
            }
            _blokken[h.id] = uit;
            return uit;
        }


        /// <summary>
        /// Linear search by id; returns null when no book is loaded or no chapter matches,
        /// including the "" id.
        /// </summary>
        private HulpHoofdstuk Zoek(string id)
        {
            if (_boek?.hoofdstukken == null)
            {
                return null;
            }
            foreach (HulpHoofdstuk h in _boek.hoofdstukken)
            {
                if (h.id == id)
                {
                    return h;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs on every GUI event. The order matters: language check, then Escape, then tab
        /// labels, window and content.
        /// </summary>
        public void Teken(float breedte, Ik ik)
        {
            if (!Open)
            {
                return;
            }
            // Na een taalwissel het boek in de nieuwe taal ophalen.
            if (_boekTaal != null && _boekTaal != Taal.Huidig)
            {
                Laad();
            }
            Event ev = Event.current;
            // Escape closes the panel, drops keyboard focus and consumes the event so nothing
            // drawn later reacts to the same key.
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape)
            {
                Open = false;
                GUIUtility.keyboardControl = 0;
                ev.Use();
                return;
            }
            // The tab labels are rebuilt only when the language changes, not on every frame.
            if (_tabsTaal != Taal.Huidig)
            {
                _tabsTaal = Taal.Huidig;
                _tabs = new[] { T("tab_boek"), T("tab_raad") };
            }
            Rect venster = Stijl.Venster(breedte, 1040f, T("titel"), out bool X);
            // When Stijl.Venster reports X as true, the panel closes and nothing else is drawn
            // this pass.
            if (X)
            {
                Open = false;
                return;
            }
            float x = venster.x + 20f;
            float y = venster.y + 52f;
            float rechts = venster.xMax - 20f;
            int gekozen = Stijl.Tabs(x, ref y, rechts, _tabs, Tab, Aanraak.Tik(28f));
            // Switching tabs drops keyboard focus so the text field of the other tab doesn't keep
            // it.
            if (gekozen != Tab)
            {
                Tab = gekozen;
                GUIUtility.keyboardControl = 0;
            }
            Rect vak = Rect.MinMaxRect(x, y, rechts, venster.yMax - 14f);
            if (Tab == Boek)
            {
                TekenBoek(vak);
            }
            else
            {
                TekenRaad(vak, ik);
            }
        }

        private bool Smal(Rect vak)
        {
            // Uses the narrow one-column layout when Aanraak.Vol is true or the area is under 640
            // units wide.
            return Aanraak.Vol || vak.width < 640f;
        }

        private void TekenBoek(Rect vak)
        {
            if (_boek == null)
            {
                // Laden zegt het, een mislukking ook; "Opnieuw" haalt het boek opnieuw op.
                Rect melding = new Rect(vak.x, vak.y, vak.width, 60f);
                // Shows the loading text while loading and the error after a failure. If neither
                // state is set, for example before the first request, it falls back to the loading
                // text.
                Stijl.Leeg(melding, _laden ? T("laden") : (_fout ?? T("laden")));
                if (!_laden && _fout != null && GUI.Button(new Rect(vak.x, vak.y + 72f, 120f, Aanraak.Tik(30f)), T("opnieuw"), Stijl.Knop))
                {
                    Laad();
                }
                return;
            }
            bool smal = Smal(vak);
            HulpHoofdstuk ander = Zoek(_hoofdstuk);
            // Smal toont óf de lijst óf een hoofdstuk; zolang er gezocht wordt, de lijst.
            bool zoekt = !string.IsNullOrWhiteSpace(_zoek);
            // In the narrow layout, a chapter is shown only when _hoofdstuk names an existing
            // chapter and there is no search term; otherwise the list fills the area.
            if (smal)
            {
                if (ander != null && !zoekt)
                {
                    float h = Aanraak.Tik(30f);
                    if (GUI.Button(new Rect(vak.x, vak.y, Stijl.KnopBreedte(T("inhoud")) + 8f, h), T("inhoud"), Stijl.KnopKlein))
                    {
                        // Clearing the chapter brings the list back; the early return skips
                        // drawing the chapter in the same pass.
                        _hoofdstuk = "";
                        return;
                    }
                    TekenHoofdstuk(Rect.MinMaxRect(vak.x, vak.y + h + 8f, vak.xMax, vak.yMax), ander);
                }
                else
                {
                    TekenLijst(vak, true);
                }
                return;
            }
            // The list takes 36% of the width, at most 280: a width of 1000 gives 280, a width of
            // 700 gives 252.
            float lijstBreedte = Mathf.Min(280f, vak.width * 0.36f);
            TekenLijst(new Rect(vak.x, vak.y, lijstBreedte, vak.height), false);
            Rect tekst = Rect.MinMaxRect(vak.x + lijstBreedte + 18f, vak.y, vak.xMax, vak.yMax);
            Stijl.Vlak(new Rect(tekst.x - 10f, tekst.y, 1f, tekst.height), Stijl.Rand);
            // With no matching chapter selected, the wide layout shows the first chapter of the
            // book.
            TekenHoofdstuk(tekst, ander ?? _boek.hoofdstukken[0]);
        }

        private void TekenLijst(Rect vak, bool smal)
        {
            float h = Aanraak.Tik(32f);
            GUI.SetNextControlName("hulpzoek");
            // The search term is limited to 60 characters; the grey hint below is drawn only while
            // the field is empty and unfocused.
            string zoek = GUI.TextField(new Rect(vak.x, vak.y, vak.width, h), _zoek ?? "", 60);
            if (string.IsNullOrEmpty(zoek) && GUI.GetNameOfFocusedControl() != "hulpzoek")
            {
                GUI.Label(new Rect(vak.x + 11f, vak.y + h / 2f - 10f, vak.width - 20f, 20f), "<color=#6f685e>" + T("zoek") + "</color>", Stijl.KleinRegel);
            }
            // A new term resets the list scroll so the first matches are visible.
            if (zoek != _zoek)
            {
                _zoek = zoek;
                _scrollLijst = Vector2.zero;
            }
            // Matches are recomputed only when the term or the book language changed since the
            // last run, not on every frame.
            if (_trefferVraag != _zoek || _trefferTaal != _boekTaal)
            {
                _trefferVraag = _zoek;
                _trefferTaal = _boekTaal;
                _treffers.Clear();
                for (int i = 0; i < _boek.hoofdstukken.Length; i++)
                {
                    if (Past(_plat[i], _zoek))
                    {
                        _treffers.Add(i);
                    }
                }
                _gevondenTekst = string.Format(T("gevonden"), _treffers.Count);
            }
            float yLijst = vak.y + h + 8f;
            if (!string.IsNullOrWhiteSpace(_zoek))
            {
                GUI.Label(new Rect(vak.x + 2f, yLijst, vak.width, 18f), _treffers.Count > 0 ? _gevondenTekst : T("niets"), Stijl.KleinRegel);
                yLijst += 22f;
            }
            float rij = Aanraak.Tik(50f);
            float ruimte = Aanraak.Tik(28f);
            Rect uitsnede = Rect.MinMaxRect(vak.x, yLijst, vak.xMax, vak.yMax - ruimte - 8f);
            // The content height fits every match plus 4 units of spacing: 5 matches with 50-unit
            // rows give 5 × 54 = 270.
            Rect inhoud = new Rect(0f, 0f, uitsnede.width - 20f, _treffers.Count * (rij + 4f));
            _scrollLijst = Aanraak.BeginScrollView(uitsnede, _scrollLijst, inhoud, false, false);
            float y = 0f;
            foreach (int i in _treffers)
            {
                HulpHoofdstuk hs = _boek.hoofdstukken[i];
                Rect r = new Rect(0f, y, inhoud.width, rij);
                // The selected chapter is highlighted only in the wide layout, where list and
                // chapter are visible side by side.
                bool gekozen = hs.id == _hoofdstuk && !smal;
                if (GUI.Button(r, GUIContent.none, gekozen ? Stijl.ChipAan : Stijl.Knop))
                {
                    _hoofdstuk = hs.id;
                    _scrollTekst = Vector2.zero;
                    // In the narrow layout TekenBoek shows a chapter only when there is no search
                    // term, so the term is cleared and focus dropped so the chosen chapter opens
                    // next pass.
                    if (smal)
                    {
                        // Smal opent het hoofdstuk pas als de zoekterm weg is.
                        _zoek = "";
                        GUIUtility.keyboardControl = 0;
                    }
                }
                GUI.Label(new Rect(r.x + 12f, r.y + rij / 2f - 19f, r.width - 20f, 20f), Stijl.Afkappen(hs.titel, Stijl.KopRegel, r.width - 20f), Stijl.KopRegel);
                GUI.Label(new Rect(r.x + 12f, r.y + rij / 2f + 1f, r.width - 20f, 18f), Stijl.Afkappen(hs.kort, Stijl.KleinRegel, r.width - 20f), Stijl.KleinRegel);
                y += rij + 4f;
            }
            GUI.EndScrollView();
            // The toggle reads and writes the persisted TipsUit setting, so its state applies to
            // TekenTip immediately.
            string tipsKnop = TipsUit ? T("tips_uit") : T("tips_aan");
            if (Stijl.ChipKnop(new Rect(vak.x, vak.yMax - ruimte, Stijl.ChipBreedte(tipsKnop) + 14f, ruimte), tipsKnop, !TipsUit))
            {
                TipsUit = !TipsUit;
            }
        }

        private void TekenHoofdstuk(Rect vak, HulpHoofdstuk h)
        {
            List<Blok> blokken = Blokken(h);
            float w = vak.width - 16f;
            // Heights are remeasured only when the chapter changes or the width moves by more than
            // half a unit; otherwise the cached values are reused across frames.
            if (_hoogteId != h.id || Mathf.Abs(_hoogteVoor - w) > 0.5f)
            {
                _hoogteId = h.id;
                _hoogteVoor = w;
                _hoogtes = new float[blokken.Count];
                for (int i = 0; i < blokken.Count; i++)
                {
                    Blok b = blokken[i];
                    // Headings take a fixed 26, list items are measured 22 units narrower for the
                    // bullet indent plus 6, and paragraphs are measured at full width plus 10. The
                    // same values size the scroll content and advance y while drawing, so both
                    // must stay in step.
                    _hoogtes[i] = b.Soort == 1 ? 26f : b.Soort == 2 ? Stijl.Hoogte(b.Tekst, Stijl.Tekst, w - 22f) + 6f : Stijl.Hoogte(b.Tekst, Stijl.Tekst, w) + 10f;
                }
                _kopHoogte = Stijl.Hoogte(h.titel, Stijl.Titel, w) + 4f;
                _kortHoogte = Stijl.Hoogte("<i>" + h.kort + "</i>", Stijl.Tekst, w) + 8f;
                _knopTekst = "<color=#c9a24f>◆ " + T("waar") + ":</color> " + h.knop;
                _knopHoogte = Stijl.Hoogte(_knopTekst, Stijl.Klein, w) + 14f;
            }
            // Total height is title, short text, the "where" box and a 12 gap, then every block,
            // then 16 + the button + 10 at the bottom.
            float hoogte = _kopHoogte + _kortHoogte + _knopHoogte + 12f;
            foreach (float hh in _hoogtes)
            {
                hoogte += hh;
            }
            float knop = Aanraak.Tik(32f);
            hoogte += 16f + knop + 10f;
            Rect inhoud = new Rect(0f, 0f, vak.width - 16f, hoogte);
            _scrollTekst = Aanraak.BeginScrollView(vak, _scrollTekst, inhoud, false, false);
            float y = 0f;
            GUI.Label(new Rect(0f, y, w, _kopHoogte), h.titel, Stijl.Titel);
            y += _kopHoogte;
            GUI.Label(new Rect(0f, y, w, _kortHoogte), "<i>" + h.kort + "</i>", Stijl.Tekst);
            y += _kortHoogte;
            // The "where" box background is drawn 6 units shorter than its slot, leaving a gap
            // before the blocks.
            Stijl.Vlak(new Rect(0f, y, w, _knopHoogte - 6f), new Color(1f, 1f, 1f, 0.035f));
            GUI.Label(new Rect(10f, y + 4f, w - 20f, _knopHoogte - 14f), _knopTekst, Stijl.Klein);
            y += _knopHoogte + 12f;
            for (int i = 0; i < blokken.Count; i++)
            {
                Blok b = blokken[i];
                switch (b.Soort)
                {
                    case 1:
                        Stijl.Vlak(new Rect(0f, y + 22f, w, 1f), Stijl.Rand);
                        GUI.Label(new Rect(0f, y + 4f, w, 18f), b.Tekst, Stijl.KleinRegel);
                        break;
                    case 2:
                        Stijl.Vlak(new Rect(6f, y + 8f, 5f, 5f), Stijl.Goud);
                        GUI.Label(new Rect(22f, y, w - 22f, _hoogtes[i]), b.Tekst, Stijl.Tekst);
                        break;
                    default:
                        GUI.Label(new Rect(0f, y, w, _hoogtes[i]), b.Tekst, Stijl.Tekst);
                        break;
                }
                y += _hoogtes[i];
            }
            y += 16f;
            string t = T("vraag_hierover");
            if (GUI.Button(new Rect(0f, y, Mathf.Min(w, Stijl.KnopBreedte(t) + 16f), knop), t, Stijl.Knop))
            {
                // Switches to the question tab and attaches this chapter to the next question;
                // focus moves to the input field in the next Repaint pass.
                Tab = Raad;
                _raadHoofdstuk = h.id;
                _focusInvoer = true;
            }
            GUI.EndScrollView();
        }
        /// <summary>
        /// Opens the question tab and sends right away. If a reply is still pending or the trimmed
        /// text is under 2 characters, Stuur returns and the text just stays in the input field.
        /// </summary>
        public void Vraag(string vraag, string hoofdstuk = "")
        {
            Open = true;
            Tab = Raad;
            _raadHoofdstuk = hoofdstuk ?? "";
            _invoer = vraag;
            Stuur();
        }

        public bool Wacht { get { return _wacht; } }

        private void Stuur()
        {
            // Questions shorter than 2 characters after trimming, and any question while one is
            // pending, are ignored; the button enablement in TekenRaad uses the same rule.
            string vraag = (_invoer ?? "").Trim();
            if (_wacht || vraag.Length < 2)
            {
                return;
            }
            // The player's line is shown at once, before any reply, and the view is asked to
            // scroll to it.
            _gesprek.Add(new Regel { Speler = true, Tekst = vraag });
            _invoer = "";
            _wacht = true;
            _wachtSinds = Time.realtimeSinceStartup;
            _naarOnder = true;
            HulpVraag aanvraag = new HulpVraag { vraag = vraag, hoofdstuk = _raadHoofdstuk };
            // The chapter goes with this question only; later questions are sent without it unless
            // it is set again.
            _raadHoofdstuk = "";
            _start(_api.Post<HulpAntwoord>("/api/hulp/vraag", aanvraag, a =>
            {
                _wacht = false;
                // A null reply shows "…"; the reply counts as from the handbook only when its bron
                // is "handboek".
                Antwoord(a?.antwoord ?? "…", a != null && a.bron == "handboek", a?.hoofdstukken);
            }, (code, tekst) =>
            {
                _wacht = false;
                // On failure, the error text passed to the callback is shown as the consigliere's
                // reply, without chapter chips.
                Antwoord(tekst, false, null);
            }, 45));
        }

        private void Antwoord(string tekst, bool uitBoek, string[] hoofdstukken)
        {
            // Chapter titles below come from the book as it is now; while it is missing, the raw
            // ids are shown instead.
            Laad();  // een boek dat nog niet binnen was krijgt alsnog een herkansing
            // Titels is built parallel to Hoofdstukken, so TekenRaad can index both with the same
            // i.
            string[] hs = hoofdstukken ?? Array.Empty<string>();
            string[] titels = new string[hs.Length];
            for (int i = 0; i < hs.Length; i++)
            {
                titels[i] = Zoek(hs[i])?.titel ?? hs[i];
            }
            _gesprek.Add(new Regel { Speler = false, Tekst = tekst, UitBoek = uitBoek, Hoofdstukken = hs, Titels = titels });
            // Keeps the 40 newest entries: with 42 entries the first 2 are removed.
            if (_gesprek.Count > 40)
            {
                _gesprek.RemoveRange(0, _gesprek.Count - 40);
            }
            _naarOnder = true;
        }

        /// <summary>
        /// Het antwoord komt als platte tekst, dus `## `-koppen en `- `-opsommingen komen hier als kop en
        /// gekleurde bullet tevoorschijn.
        /// </summary>
        private static string Opgemaakt(string tekst)
        {
            // Right-trims each line and converts lines starting with "- ", "* " or "• " into a
            // coloured diamond bullet, and "## " lines into coloured text. Converted lines then
            // begin with a tag, so running this again on its own output leaves them unchanged.
            StringBuilder sb = new StringBuilder();
            foreach (string r in (tekst ?? "").Replace("\r", "").Split('\n'))
            {
                string regel = r.TrimEnd();
                string spatieloos = regel.TrimStart();
                if (spatieloos.StartsWith("- ") || spatieloos.StartsWith("* ") || spatieloos.StartsWith("• "))
                {
                    regel = "<color=#c9a24f>◆</color> " + spatieloos.Substring(2).TrimStart();
                }
                else if (spatieloos.StartsWith("## "))
                {
                    regel = "<color=#c9a24f>" + spatieloos.Substring(3) + "</color>";
                }
                if (sb.Length > 0)
                {
                    sb.Append('\n');
                }
                sb.Append(regel);
            }
            return sb.ToString();
        }

        private void TekenRaad(Rect vak, Ik ik)
        {
            // A language change rebuilds the example questions and marks every conversation line
            // for remeasuring.
            if (_voorbeeldTaal != Taal.Huidig)
            {
                _voorbeeldTaal = Taal.Huidig;
                _voorbeelden = new[] { T("voorbeeld_1"), T("voorbeeld_2"), T("voorbeeld_3"), T("voorbeeld_4") };
                // Na een taalwissel het gesprek opnieuw meten.
                foreach (Regel oud in _gesprek)
                {
                    oud.Hoogte = -1f;
                }
            }
            float inv = Aanraak.Tik(34f);
            Rect logVak = Rect.MinMaxRect(vak.x, vak.y, vak.xMax, vak.yMax - inv - 10f);
            float breedte = logVak.width - 16f;
            float tekstBreedte = Mathf.Min(breedte - 30f, 640f);
            // The note is added only once a book has loaded and reports llm as false.
            string intro = T("raad_intro") + (_boek != null && !_boek.llm ? "\n<i><color=#9c9488>" + T("raad_zonder") + "</color></i>" : "");
            float hIntro = Stijl.Hoogte(intro, Stijl.Tekst, tekstBreedte - 24f) + 22f;
            float hoogte = hIntro + 12f;
            float chipH = Aanraak.Tik(28f);
            // Example chips appear only before the first question, while the conversation is empty
            // and nothing is pending.
            bool leeg = _gesprek.Count == 0 && !_wacht;
            if (leeg)
            {
                hoogte += VoorbeeldenHoogte(breedte, chipH) + 8f;
            }
            foreach (Regel r in _gesprek)
            {
                // A line is measured when unmeasured or when the width changed by more than half a
                // unit. Consigliere text is formatted here and stored back, and lines with
                // chapters get an extra chip row.
                if (r.Hoogte < 0f || Mathf.Abs(r.Voor - breedte) > 0.5f)
                {
                    r.Voor = breedte;
                    r.Tekst = r.Speler ? r.Tekst : Opgemaakt(r.Tekst);
                    // The extra 34 covers the 24-unit header offset plus the margin that Bericht
                    // leaves around the body.
                    r.Hoogte = Stijl.Hoogte(r.Tekst, Stijl.Tekst, tekstBreedte - 24f) + 34f;
                    if (!r.Speler && r.Hoofdstukken != null && r.Hoofdstukken.Length > 0)
                    {
                        r.Hoogte += chipH + 8f;
                    }
                }
                hoogte += r.Hoogte + 10f;
            }
            if (_wacht)
            {
                // Space for the "thinking" line shown while a reply is pending.
                hoogte += 40f;
            }
            Rect inhoud = new Rect(0f, 0f, breedte, hoogte);
            // Naar onder scrollen in de Repaint-pas.
            if (_naarOnder && Event.current.type == EventType.Repaint)
            {
                _scrollRaad.y = Mathf.Max(0f, hoogte - logVak.height);
                _naarOnder = false;
            }
            _scrollRaad = Aanraak.BeginScrollView(logVak, _scrollRaad, inhoud, false, false);
            float y = 0f;
            Bericht(new Rect(0f, y, tekstBreedte, hIntro), T("consigliere"), intro, false, false);
            y += hIntro + 12f;
            if (leeg)
            {
                y += TekenVoorbeelden(y, breedte, chipH) + 8f;
            }
            foreach (Regel r in _gesprek)
            {
                if (r.Speler)
                {
                    // Player messages are right-aligned by starting them tekstBreedte from the
                    // right edge of the content.
                    Bericht(new Rect(breedte - tekstBreedte, y, tekstBreedte, r.Hoogte), T("jij"), r.Tekst, true, false);
                }
                else
                {
                    Bericht(new Rect(0f, y, tekstBreedte, r.Hoogte), T("consigliere"), r.Tekst, false, r.UitBoek);
                    // Chips naar de genoemde hoofdstukken, met een tik te openen.
                    if (r.Hoofdstukken != null && r.Hoofdstukken.Length > 0)
                    {
                        float cx = 14f;
                        // Chips sit at the bottom of the message, inside the row added to Hoogte
                        // during measuring.
                        float cy = y + r.Hoogte - chipH - 10f;
                        for (int i = 0; i < r.Hoofdstukken.Length; i++)
                        {
                            string naam = "→ " + r.Titels[i];
                            float cb = Mathf.Min(Stijl.ChipBreedte(naam) + 12f, tekstBreedte - 28f);
                            // Chips stay on one row: once the next chip would pass the right
                            // margin, the rest are skipped. The first chip is always drawn, capped
                            // to the message width.
                            if (cx + cb > tekstBreedte - 14f && cx > 14f)
                            {
                                break;
                            }
                            if (Stijl.ChipKnop(new Rect(cx, cy, cb, chipH), Stijl.Afkappen(naam, Stijl.Chip, cb - 14f), false))
                            {
                                OpenHoofdstuk(r.Hoofdstukken[i]);
                            }
                            cx += cb + 6f;
                        }
                    }
                }
                y += r.Hoogte + 10f;
            }
            if (_wacht)
            {
                // Steps 2.5 times a second through the four entries of Punten, so the dots cycle
                // every 1.6 seconds.
                int punten = ((int)((Time.realtimeSinceStartup - _wachtSinds) * 2.5f)) % Punten.Length;
                GUI.Label(new Rect(14f, y + 8f, breedte - 28f, 22f), "<i><color=#c9a24f>" + T("raad_denkt") + Punten[punten] + "</color></i>", Stijl.Tekst);
            }
            GUI.EndScrollView();
            Event ev = Event.current;
            // Enter sends only while the question field has focus; using the event keeps other
            // controls from reacting to it.
            if (ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter))
            {
                if (GUI.GetNameOfFocusedControl() == "hulpinvoer")
                {
                    Stuur();
                    ev.Use();
                }
            }
            float knopBreedte = Mathf.Max(90f, Stijl.KnopBreedte(T("raad_stuur")));
            Rect invoerVak = new Rect(vak.x, vak.yMax - inv, vak.width - knopBreedte - 8f, inv);
            GUI.SetNextControlName("hulpinvoer");
            // Questions are limited to 400 characters.
            _invoer = GUI.TextField(invoerVak, _invoer ?? "", 400);
            if (string.IsNullOrEmpty(_invoer) && GUI.GetNameOfFocusedControl() != "hulpinvoer")
            {
                GUI.Label(new Rect(invoerVak.x + 11f, invoerVak.y + inv / 2f - 10f, invoerVak.width - 20f, 20f),
                    "<color=#6f685e>" + T("raad_vraag") + "</color>", Stijl.KleinRegel);
            }
            // Focus is set in a Repaint pass, after the field has been registered under its
            // control name in this pass.
            if (_focusInvoer && ev.type == EventType.Repaint)
            {
                GUI.FocusControl("hulpinvoer");
                _focusInvoer = false;
            }
            // Mirrors Stuur's rule so the button looks disabled exactly when a press would do
            // nothing; GUI.enabled is restored afterwards so later controls stay active.
            GUI.enabled = !_wacht && (_invoer ?? "").Trim().Length >= 2;
            if (GUI.Button(new Rect(vak.xMax - knopBreedte, vak.yMax - inv, knopBreedte, inv), T("raad_stuur"), Stijl.Knop))
            {
                Stuur();
            }
            GUI.enabled = true;
        }

        /// <summary>
        /// Replays TekenVoorbeelden's wrapping without drawing, so the reserved height matches what
        /// is drawn. Example: width 300 with chips of 200 and 150: the second starts at 206, 356
        /// exceeds 300, so it wraps and two rows of chipH + 6 are returned.
        /// </summary>
        private float VoorbeeldenHoogte(float w, float chipH)
        {
            float x = 0f;
            float rijen = 1f;
            foreach (string v in _voorbeelden)
            {
                // A chip wider than the area is capped to its width; the x > 0 test keeps such a
                // chip from wrapping onto an empty row.
                float cb = Mathf.Min(Stijl.ChipBreedte(v) + 14f, w);
                if (x + cb > w && x > 0f)
                {
                    rijen++;
                    x = 0f;
                }
                x += cb + 6f;
            }
            return rijen * (chipH + 6f);
        }

        private float TekenVoorbeelden(float y, float w, float chipH)
        {
            float x = 0f;
            float begin = y;
            foreach (string v in _voorbeelden)
            {
                float cb = Mathf.Min(Stijl.ChipBreedte(v) + 14f, w);
                if (x + cb > w && x > 0f)
                {
                    y += chipH + 6f;
                    x = 0f;
                }
                if (Stijl.ChipKnop(new Rect(x, y, cb, chipH), v, false))
                {
                    // An example chip fills the input and sends it at once.
                    _invoer = v;
                    Stuur();
                }
                x += cb + 6f;
            }
            // Returns the height used, one chipH + 6 per row, matching VoorbeeldenHoogte.
            return y - begin + chipH + 6f;
        }

        private static void Bericht(Rect r, string wie, string tekst, bool speler, bool uitBoek)
        {
            // Player messages get a neutral background; consigliere messages get a warm tint, a
            // gold bar on the left and an uppercased name.
            Stijl.Vlak(r, speler ? new Color(1f, 1f, 1f, 0.06f) : new Color(0.79f, 0.64f, 0.31f, 0.06f));
            if (!speler)
            {
                Stijl.Vlak(new Rect(r.x, r.y, 2f, r.height), Stijl.Goud);
            }
            string kop = speler ? "<color=#9c9488>" + wie + "</color>" : "<color=#c9a24f>" + wie.ToUpperInvariant() + "</color>";
            if (uitBoek)
            {
                kop += "  <color=#6f685e>· " + T("raad_uit_boek") + "</color>";
            }
            GUI.Label(new Rect(r.x + 12f, r.y + 6f, r.width - 24f, 18f), "<size=11>" + kop + "</size>", Stijl.KleinRegel);
            // The body starts 24 units below the header and stops 6 units above the bottom, which
            // the 34 added to each measured height provides for.
            GUI.Label(new Rect(r.x + 12f, r.y + 24f, r.width - 24f, r.height - 30f), tekst, Stijl.Tekst);
        }
        public static bool TipsUit
        {
            // Stored as 0 or 1; an absent key reads as tips enabled.
            get { return PlayerPrefs.GetInt(TipsUitSleutel, 0) == 1; }
            set
            {
                PlayerPrefs.SetInt(TipsUitSleutel, value ? 1 : 0);
                // Saved immediately so the setting survives a crash or forced quit.
                PlayerPrefs.Save();
            }
        }

        /// <summary>Per straatnaam apart onthouden: een nieuwe ronde krijgt de tips opnieuw.</summary>
        private string TipSleutel { get { return "hulp_tips_" + _tipsVan; } }

        /// <summary>Vergeet welke tips een verlaten ronde al gezien heeft.</summary>
        public static void Vergeet(string straatnaam)
        {
            // Removes the same key that TipSleutel builds for that street name.
            PlayerPrefs.DeleteKey("hulp_tips_" + straatnaam);
        }

        /// <summary>
        /// Returns null when no book or tip list is loaded, or when no tip has this id.
        /// </summary>
        private HulpTip TipVoor(string id)
        {
            if (_boek?.tips == null)
            {
                return null;
            }
            foreach (HulpTip t in _boek.tips)
            {
                if (t.id == id)
                {
                    return t;
                }
            }
            return null;
        }

        public void TekenTip(float breedte, Ik ik, bool bedekt)
        {
            // Nothing is shown without the object passed as ik or while tips are switched off.
            if (ik == null || TipsUit)
            {
                return;
            }
            // On a new street name, the seen-tip ids are reloaded from their comma-separated
            // PlayerPrefs string and any showing tip is dropped.
            if (_tipsVan != ik.straatnaam)
            {
                _tipsVan = ik.straatnaam;
                _tipsGezien.Clear();
                _tip = null;
                foreach (string id in PlayerPrefs.GetString(TipSleutel, "").Split(','))
                {
                    if (id.Length > 0)
                    {
                        _tipsGezien.Add(id);
                    }
                }
            }
            // Welke tips gelden komt uit de ronde; hun tekst uit het boek.
            if (_tip == null && ik.hulp_tips != null && !bedekt)
            {
                foreach (string id in ik.hulp_tips)
                {
                    if (_tipsGezien.Contains(id))
                    {
                        continue;
                    }
                    if (_boek == null)
                    {
                        // Nog geen boek: ophalen, een volgende frame zijn de tips bekend.
                        Laad();
                        break;
                    }
                    HulpTip t = TipVoor(id);
                    if (t != null)
                    {
                        // A tip counts as seen, and is saved, as soon as it is shown, not when it
                        // is closed.
                        _tip = t;
                        _tipSinds = Time.realtimeSinceStartup;
                        _tipsGezien.Add(id);
                        PlayerPrefs.SetString(TipSleutel, string.Join(",", _tipsGezien));
                        PlayerPrefs.Save();
                        break;
                    }
                }
            }
            // While the panel is open or the tip is covered it is not drawn, but its timer keeps
            // running in real time, so it can expire unseen.
            if (_tip == null || Open || bedekt)
            {
                return;
            }
            float leeftijd = Time.realtimeSinceStartup - _tipSinds;
            if (leeftijd > TipDuur)
            {
                _tip = null;
                return;
            }
            // Rustig opdoemen en wegvloeien, zodat de regel niet als een melding opspringt.
            float alfa = Mathf.Clamp01(Mathf.Min(leeftijd / 0.5f, (TipDuur - leeftijd) / 0.8f));
            float knopMaat = Aanraak.Tik(40f);
            string lees = T("tip_lees");
            float leesBreedte = Stijl.KnopBreedte(lees) + 6f;
            float binnenBreedte = Mathf.Min(620f, breedte - 24f);
            // Text width is what remains after padding, the 40-unit label, the read button, the
            // close button and the gaps. Example: breedte 1000 gives 620 inside; with a 40 button
            // and a 60 read button the text gets 620 - 16 - 40 - 60 - 8 - 40 - 12 = 444.
            float tekstBreedte = binnenBreedte - 16f - 40f - leesBreedte - 8f - knopMaat - 12f;
            float tekstHoogte = Mathf.Max(knopMaat - 10f, Stijl.Hoogte(_tip.tekst, Stijl.Tekst, tekstBreedte));
            float hoogte = Mathf.Max(knopMaat, tekstHoogte + 12f);
            Rect vlak = new Rect(breedte / 2f - binnenBreedte / 2f,
                Stijl.Basishoogte - 170f - hoogte, binnenBreedte, hoogte);
            // The fade is applied through GUI.color, which is saved here and restored at the end
            // so only the tip is faded.
            Color vorigeKleur = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, alfa);
            Stijl.PaneelVlak(vlak, new Color(0.055f, 0.047f, 0.039f, 0.97f));
            Stijl.Vlak(new Rect(vlak.x, vlak.y, 2f, vlak.height), Stijl.Goud);
            float labelH = 18f;
            GUI.Label(new Rect(vlak.x + 14f, vlak.y + hoogte / 2f - labelH / 2f, 40f, labelH), "<size=11><color=#c9a24f>◆ " + T("tip_kop") + "</color></size>", Stijl.KleinRegel);
            GUI.Label(new Rect(vlak.x + 56f, vlak.y + (hoogte - tekstHoogte) / 2f, tekstBreedte, tekstHoogte), _tip.tekst, Stijl.Tekst);
            float sluitMaat = Mathf.Min(knopMaat - 8f, 32f);
            if (GUI.Button(new Rect(vlak.xMax - 8f - sluitMaat - 6f - leesBreedte, vlak.y + (hoogte - sluitMaat) / 2f, leesBreedte, sluitMaat), lees, Stijl.KnopKlein))
            {
                // The chapter is copied before _tip is cleared, because OpenHoofdstuk needs it
                // afterwards.
                string straks = _tip.hoofdstuk;
                _tip = null;
                OpenHoofdstuk(straks);
            }
            if (GUI.Button(new Rect(vlak.xMax - 8f - sluitMaat, vlak.y + (hoogte - sluitMaat) / 2f, sluitMaat, sluitMaat), "×", Stijl.KnopKlein))
            {
                _tip = null;
            }
            GUI.color = vorigeKleur;
        }

        /// <summary>
        /// Both tables must have the same keys for every T call to resolve in each language;
        /// "gevonden" carries the {0} placeholder filled in by string.Format.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Hulp", ["tab_boek"] = "Handboek", ["tab_raad"] = "Consigliere",
            ["zoek"] = "Zoek in het handboek…", ["inhoud"] = "‹ Inhoud", ["laden"] = "Het boek wordt opengeslagen…",
            ["geen_boek"] = "Het boek ligt nog bij de drukker. Probeer het straks opnieuw.", ["opnieuw"] = "Opnieuw",
            ["gevonden"] = "{0} hoofdstukken", ["niets"] = "Niets gevonden. Vraag het de consigliere.", ["waar"] = "Waar",
            ["vraag_hierover"] = "Vraag de consigliere hierover", ["tips_aan"] = "Tips: aan", ["tips_uit"] = "Tips: uit",
            ["raad_intro"] = "Ga zitten. Ik ken je straat, je geld en je zorgen. Vraag maar wat je wilt weten; ik zeg wat ik zou doen.",
            ["raad_zonder"] = "Mijn stem is vandaag zacht: ik antwoord uit het boek.", ["raad_vraag"] = "Je vraag…",
            ["raad_stuur"] = "Vraag", ["raad_denkt"] = "De consigliere denkt na", ["raad_uit_boek"] = "uit het handboek",
            ["voorbeeld_1"] = "Wat moet ik nu doen?", ["voorbeeld_2"] = "Hoe word ik rijk zonder op te vallen?",
            ["voorbeeld_3"] = "Hoe kom ik uit de cel?", ["voorbeeld_4"] = "Wat doet hitte precies?",
            ["jij"] = "Jij", ["consigliere"] = "Consigliere", ["tip_lees"] = "Lees", ["tip_kop"] = "TIP"
        };

        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Help", ["tab_boek"] = "Handbook", ["tab_raad"] = "Consigliere",
            ["zoek"] = "Search the handbook…", ["inhoud"] = "‹ Contents", ["laden"] = "Opening the book…",
            ["geen_boek"] = "The book is still at the printer. Try again in a moment.", ["opnieuw"] = "Retry",
            ["gevonden"] = "{0} chapters", ["niets"] = "Nothing found. Ask the consigliere.", ["waar"] = "Where",
            ["vraag_hierover"] = "Ask the consigliere about this", ["tips_aan"] = "Tips: on", ["tips_uit"] = "Tips: off",
            ["raad_intro"] = "Sit down. I know your street, your money and your worries. Ask what you want to know; I'll tell you what I'd do.",
            ["raad_zonder"] = "My voice is quiet today: I answer from the book.", ["raad_vraag"] = "Your question…",
            ["raad_stuur"] = "Ask", ["raad_denkt"] = "The consigliere is thinking", ["raad_uit_boek"] = "from the handbook",
            ["voorbeeld_1"] = "What should I do now?", ["voorbeeld_2"] = "How do I get rich without being noticed?",
            ["voorbeeld_3"] = "How do I get out of jail?", ["voorbeeld_4"] = "What does heat actually do?",
            ["jij"] = "You", ["consigliere"] = "Consigliere", ["tip_lees"] = "Read", ["tip_kop"] = "TIP"
        };

        /// <summary>
        /// Matches any run from &lt; to the next &gt;, which Plat removes before searching.
        /// </summary>
        private static readonly Regex Tags = new Regex("<[^>]+>");
        /// <summary>
        /// Indexed by the dot animation in TekenRaad; four entries, from empty to three dots.
        /// </summary>
        private static readonly string[] Punten = { "", ".", "..", "..." };

        /// <summary>
        /// One parsed piece of a chapter; Soort uses Ontleed's 0/1/2 kinds, and heading text
        /// already carries its markup.
        /// </summary>
        private sealed class Blok
        {
            public int Soort;
            public string Tekst;
        }

        /// <summary>
        /// One conversation line. Voor is the width at which Hoogte was measured; a Hoogte of -1
        /// means it still has to be measured.
        /// </summary>
        private sealed class Regel
        {
            public bool Speler;
            public string Tekst;
            public bool UitBoek;
            public string[] Hoofdstukken;
            public string[] Titels;
            public float Voor;
            public float Hoogte = -1f;
        }
    }
}
