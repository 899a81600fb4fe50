/*
 * Draws the Imperium window with Unity IMGUI and exchanges JSON with the server through Net.Api.
 * Teken runs every GUI frame. It reloads /api/imperium every 20 seconds, draws the header, the tab
 * row and the message line, then opens a scroll view and hands a running y position to one Teken*
 * method per tab. Buttons call Actie, KlusDoen, Bouw or KavelActie. Each posts one request at a
 * time, guarded by _bezig, stores the reply and calls Vernieuwen. The Projects and Plots tabs keep
 * their own cached answers, load only when drawn, and take their texts from per-language
 * dictionaries through T, TV, TB and TK.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het Imperium-venster: je panden, wat er te koop is, wie er voor je
    /// werkt, je organisatie en wat er in jouw straat gebeurt.
    /// </summary>
    public sealed class Imperiumscherm
    {
        /// <summary>
        /// Server client for every GET and POST in this window. Each request it builds is handed to
        /// _start to run.
        /// </summary>
        private readonly Net.Api _api;
        /// <summary>
        /// Runs the request enumerators produced by _api. Every load and action goes through it, so
        /// results arrive later in callbacks rather than on the line that starts them.
        /// </summary>
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;

        /// <summary>
        /// Set by Wissel, OpenPersoneel, Sluit, the close button and KlusDoen. Teken draws nothing
        /// while it is false.
        /// </summary>
        public bool Open { get; private set; }
        /// <summary>
        /// Last /api/imperium answer. Every load and every Actie reply replaces it whole. It is
        /// null until the first reply, and until then Teken shows only the loading text.
        /// </summary>
        private Antwoord _data;
        /// <summary>
        /// Staff candidates for one pand. Its pand_id is compared with the chosen pand before use,
        /// so a reply for a pand chosen earlier is never shown under another one.
        /// </summary>
        private Kandidaten _kandidaten;
        /// <summary>
        /// True while a post from Actie, KlusDoen, Bouw or KavelActie is in flight. It blocks a
        /// second post, disables every button drawn through Knop, Knoppen, KnoppenMeer and the
        /// rebuild rows, and postpones the periodic reload. Success callbacks and Fout clear it.
        /// </summary>
        private bool _bezig;
        /// <summary>
        /// Message line shown under the tabs. It is filled from a reply's melding or an error text
        /// and stays until the next reply or error overwrites it.
        /// </summary>
        private string _melding = "";
        /// <summary>
        /// Time of the last Laad. Starting at -100 makes the age check in Teken exceed Verversen on
        /// the first drawn frame if nothing was loaded yet.
        /// </summary>
        private float _opgehaald = -100f;
        /// <summary>
        /// Seconds between automatic reloads of the main data, the projects and the plots while
        /// their part is drawn.
        /// </summary>
        private const float Verversen = 20f;
        /// <summary>Na elke wijziging wordt ook de zakhouding opnieuw opgehaald.</summary>
        public Action Vernieuwen;
        /// <summary>
        /// Index into PersoneelPanden, not a pand id. GekozenPand clamps it because that list can
        /// shrink between loads.
        /// </summary>
        private int _pandKeuze;
        /// <summary>
        /// Order form of the Organisation tab. The chosen kind is kept by id, and the chosen role
        /// and pand by index into the current lists. All three survive between frames and reloads.
        /// </summary>
        private string _opdSoort = "";
        private int _opdRol;
        private int _opdPand;
        /// <summary>De tab die open staat: zie Panden t/m Kavels.</summary>
        public int Tab;
        /// <summary>Pand dat bovenaan moet staan zodra het venster opengaat.</summary>
        private int _kiesPand;
        /// <summary>
        /// Id of the pand whose demolition choices are unfolded, or -1 for none. Because it holds
        /// one id, unfolding one pand folds any other.
        /// </summary>
        private int _vgSloop = -1;
        /// <summary>
        /// Scroll position of the content area. ScrollNaar lets other code set its vertical part.
        /// </summary>
        private Vector2 _scroll;
        /// <summary>
        /// Content height measured at the end of the previous frame. Teken sizes the scroll view
        /// with it, so a change in content height takes effect one frame later; 900 is only the
        /// size used before the first measurement.
        /// </summary>
        private float _inhoudHoogte = 900f;
        /// <summary>
        /// Tab indices in the order of the tab labels drawn in Teken. Any Tab value not matched by
        /// the switch draws the Street tab.
        /// </summary>
        public const int Panden = 0, Personeel = 1, Org = 2, Straat = 3;
        public const int Projecten = 4, Kavels = 5;

        public Imperiumscherm(Net.Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            // Both dependencies are kept for the lifetime of the window; no request is started
            // until Wissel or OpenPersoneel opens it.
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Toggles the window and starts a fresh load each time it opens, so the data shown is
        /// never older than the opening plus the reply time.
        /// </summary>
        public void Wissel() { Open = !Open; if (Open) Laad(); }
        public void Sluit() { Open = false; }
        /// <summary>
        /// Only the vertical scroll offset is set; the horizontal part is left as it was.
        /// </summary>
        public void ScrollNaar(float y) { _scroll.y = y; }

        /// <summary>Opent het venster op het personeel van een pand.</summary>
        public void OpenPersoneel(int pandId)
        {
            // The tab and the pand to select are set before loading, so GekozenPand can apply
            // _kiesPand once the new data arrives. Clearing _kandidaten keeps candidates of
            // another pand from showing meanwhile.
            Tab = Personeel;
            _kiesPand = pandId;
            _kandidaten = null;
            // A closed window is opened through Wissel, which loads by itself. An already open one
            // needs an explicit Laad.
            if (!Open) { Wissel(); return; }
            Laad();
        }

        /// <summary>Is het aanbod voor de familie nog te beantwoorden.</summary>
        public bool Wacht { get { return _data?.ronsel != null && _data.ronsel.status == "aanbod"; } }

        private void Laad()
        {
            // The timestamp is taken when the request starts, not when it returns, so Teken does
            // not start a second load during the next 20 seconds even if the reply is slow.
            _opgehaald = Time.realtimeSinceStartup;
            // The GET does not set _bezig, so a load never blocks the buttons. Errors go to Fout,
            // which shows the error text.
            _start(_api.Get<Antwoord>("/api/imperium", a =>
            {
                _data = a;
                // Candidates depend on which pand is chosen in the new data, so they are fetched
                // only after _data is replaced.
                LaadKandidaten();
            }, Fout));
        }

        /// <summary>Haalt de kandidaten op voor het gekozen pand.</summary>
        private void LaadKandidaten()
        {
            var p = GekozenPand();
            // Only open panden have candidates. A pand under construction, or no pand at all,
            // clears the list so the Staff tab shows no stale names.
            if (p == null || p.fase != "open") { _kandidaten = null; return; }
            // The pand id goes straight into the path; the reply is checked against that id later
            // through pand_id.
            _start(_api.Get<Kandidaten>("/api/imperium/panden/" + p.id + "/kandidaten", k =>
            {
                _kandidaten = k;
            }, (c, t) => _kandidaten = null));
        }

        /// <summary>
        /// Shared error handler. It clears the busy flag so buttons work again and shows the
        /// server's text; _data stays untouched, so the previous state remains on screen.
        /// </summary>
        private void Fout(long code, string tekst)
        {
            _bezig = false;
            _melding = tekst;
        }

        /// <summary>
        /// Posts an action and treats the reply as a complete new /api/imperium answer. A call
        /// while _bezig is set is dropped without a message. Callers pass the path with ids filled
        /// in and an optional request body.
        /// </summary>
        private void Actie(string pad, object body = null)
        {
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<Antwoord>(pad, body, a =>
            {
                _bezig = false;
                _data = a;
                // A reply without melding clears any earlier message, so the message line always
                // belongs to the last action.
                _melding = a?.melding ?? "";
                // The action may have changed staff or the pand list, so candidates are fetched
                // again for the pand chosen in the new answer. Vernieuwen then lets the rest of
                // the game refresh what it shows.
                LaadKandidaten();
                Vernieuwen?.Invoke();
            }, Fout));
        }

        /// <summary>
        /// Resolves the pand shown on the Staff tab. It returns null when there is no eligible
        /// pand; otherwise it applies a pending _kiesPand once and clamps _pandKeuze. With three
        /// panden and _pandKeuze 5, the choice becomes 2.
        /// </summary>
        private Pand GekozenPand()
        {
            var lijst = PersoneelPanden();
            if (lijst.Count == 0) return null;
            if (_kiesPand > 0)
            {
                // A requested id matches only the player's own panden, those with an empty
                // eigenaar. If it is not found, the previous choice stays.
                int gevonden = lijst.FindIndex(x => x.id == _kiesPand && string.IsNullOrEmpty(x.eigenaar));
                if (gevonden >= 0) _pandKeuze = gevonden;
                // The request is consumed whether or not it matched, so the user's later choices
                // are not overridden on the next frame.
                _kiesPand = 0;
            }
            _pandKeuze = Mathf.Clamp(_pandKeuze, 0, lijst.Count - 1);
            return lijst[_pandKeuze];
        }

        /// <summary>Je eigen open panden plus die van anderen waar je het personeel mag regelen.</summary>
        private List<Pand> PersoneelPanden()
        {
            var lijst = new List<Pand>();
            if (_data == null) return lijst;
            // Own open panden come first, then those of other bosses, so an index into this list
            // shifts when either part changes.
            foreach (var p in _data.panden ?? Array.Empty<Pand>())
                if (p.fase == "open") lijst.Add(p);
            // Another boss's panden are included only when that role grants the "personeel" right,
            // and then only those that are open and have staff at all.
            foreach (var v in _data.voor_anderen ?? Array.Empty<VoorAnder>())
                if (Array.IndexOf(v.recht_ids ?? Array.Empty<string>(), "personeel") >= 0)
                    foreach (var p in v.panden ?? Array.Empty<Pand>())
                        if (p.fase == "open" && p.heeft_personeel) lijst.Add(p);
            return lijst;
        }

        /// <summary>
        /// Called every GUI frame with the available screen width. The header, tabs and message are
        /// drawn outside the scroll view, then the tab body inside it; the body's final y sets the
        /// scroll height for the next frame.
        /// </summary>
        public void Teken(float breedte)
        {
            if (!Open) return;
            // Periodic refresh while the window is open. It is skipped while an action is in
            // flight, because that reply replaces the data anyway.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Stijl.Verduister(breedte);
            // The window is at most 1000 wide and leaves 10 on each side on smaller screens.
            Rect w = Stijl.VensterVak(breedte, Mathf.Min(1000f, breedte - 20f),
                Hulp.HoofdstukVan("imperium"));
            Stijl.PaneelVlak(w, Stijl.PaneelVol);
            string sluit = T("sluiten");
            // The close button is at least 94 wide and grows with its translated text. The title
            // width subtracts it so the two do not overlap.
            float sb = Mathf.Max(94f, Stijl.KnopBreedte(sluit));
            GUI.Label(new Rect(w.x + 20f, w.y + 12f, w.width - sb - 80f, 32f), T("titel"), Stijl.Titel);
            // Closing returns at once, so nothing else is drawn this frame.
            if (GUI.Button(new Rect(w.xMax - 16f - sb, w.y + 14f, sb, 30), sluit, Stijl.Knop))
            { Open = false; return; }
            float y = w.y + 50f;
            GUI.Label(new Rect(w.x + 20f, y, w.width - 40f, 18f), "<i>" + T("motto") + "</i>", Stijl.Klein);
            y += 22f;
            // Labels must stay in the order of the tab constants. Index 4 takes its label from the
            // project texts and index 5 from the plot texts.
            Tab = Stijl.Tabs(w.x + 16f, ref y, w.xMax - 16f, new[] { T("tab_panden"),
                T("tab_personeel"), T("tab_organisatie"), T("tab_straat"), TB("tab"), TK("tab") }, Tab, 28f);
            if (!string.IsNullOrEmpty(_melding))
            {
                // The message may wrap over several lines. At least one 22-high line is reserved.
                float mh = Mathf.Max(22f, Stijl.Hoogte(_melding, Stijl.Tekst, w.width - 40f));
                GUI.Label(new Rect(w.x + 20f, y, w.width - 40f, mh),
                    "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                y += mh + 4;
            }

            Rect inhoud = new Rect(w.x + 10f, y, w.width - 20f, w.yMax - y - 10f);
            // Until the first answer arrives, only a loading line is drawn and no scroll view is
            // begun.
            if (_data == null)
            { GUI.Label(new Rect(inhoud.x + 10f, inhoud.y + 10f, inhoud.width - 20f, 24), T("laden"), Stijl.Tekst); return; }

            // The inner area is 18 narrower than the viewport to leave room for the scroll bar. It
            // is never shorter than the viewport, so short content does not scroll.
            Rect lijst = new Rect(0f, 0f, inhoud.width - 18f, Mathf.Max(_inhoudHoogte, inhoud.height - 4f));
            // The scroll view begun here is closed by GUI.EndScrollView after the tab body.
            // Everything between them uses coordinates that start at 0,0 inside the content.
            _scroll = Aanraak.BeginScrollView(inhoud, _scroll, lijst, false, false);
            float breedteLijst = lijst.width;
            float yy = 4f;

            // Each tab method takes yy and returns the y below what it drew. The money line sits
            // above every tab.
            GUI.Label(new Rect(10f, yy, breedteLijst - 20f, 22f), T("geld",
                Opmaak.Geld(_data.geld), "<color=#e3c27a>" + Opmaak.Geld(_data.wit) + "</color>"), Stijl.Kop);
            yy += 28;

            switch (Tab)
            {
                case Panden: yy = TekenPanden(yy, breedteLijst); break;
                case Personeel: yy = TekenPersoneel(yy, breedteLijst); break;
                case Org: yy = TekenOrganisatie(yy, breedteLijst); break;
                case Projecten: yy = TekenBouwwerken(yy, breedteLijst); break;
                case Kavels: yy = TekenKavels(yy, breedteLijst); break;
                default: yy = TekenStraat(yy, breedteLijst); break;
            }

            GUI.EndScrollView();
            // Content height plus a margin, used for the next frame's scroll view.
            _inhoudHoogte = yy + 10f;
        }

        /// <summary>Onder deze breedte zijn knoppen per regel naar eigen rij.</summary>
        private static bool Smal(float w) { return w < 660f || Aanraak.Vol; }

        /// <summary>
        /// Formats seconds with one unit. Under an hour it gives minutes, at least 1, so 30 s shows
        /// 1 min. From one hour it gives whole hours, and from 48 hours whole days. 180000 s is 50
        /// hours and shows 2 days; 172799 s is 47 hours and stays in hours.
        /// </summary>
        private static string Duur(long seconden)
        {
            if (seconden < 3600) return T("min", Math.Max(1L, seconden / 60));
            long uur = seconden / 3600;
            return uur >= 48 ? T("dagen", uur / 24) : T("uur", uur);
        }

        /// <summary>Een knop rechts in de regel, <paramref name="rechts"/> schuift op.</summary>
        private bool Knop(ref float rechts, float y, string tekst, bool aan = true, bool chip = false)
        {
            // The width follows the text plus 10. The button sits left of rechts, which then moves
            // past it plus a 6 gap, so successive calls lay buttons out from right to left.
            GUIStyle stijl = chip ? Stijl.Chip : Stijl.KnopKlein;
            float breedte = stijl.CalcSize(Stijl.Inhoud(tekst)).x + 10f;
            rechts -= breedte;
            // The button is disabled when the caller says so and also while a post is in flight.
            // GUI.enabled is set back to true afterwards, not to its earlier value.
            GUI.enabled = aan && !_bezig;
            // Aanraak.Tik gives the touch height for a nominal 28.
            bool dru = GUI.Button(new Rect(rechts, y, breedte, Aanraak.Tik(28f)), tekst, stijl);
            GUI.enabled = true;
            rechts -= 6;
            return dru;
        }

        /// <summary>Rij gelijke knopjes; geeft de aangetikte of -1 terug.</summary>
        private int Knoppen(float x, ref float y, float maxX, IList<string> teksten,
            IList<bool> aan = null, int gekozen = -1)
        {
            // Lays chips left to right from x and starts a new row when a chip would cross maxX.
            // The first chip of a row is always placed, even if wider than the space. y ends below
            // the last row plus 6.
            float rx = x;
            float hoog = Aanraak.Tik(28f);
            // If more than one chip reports a click in the same event, the last one wins. -1 means
            // none.
            int klik = -1;
            for (int i = 0; i < teksten.Count; i++)
            {
                float b = Stijl.ChipBreedte(teksten[i]) + 12;
                if (rx + b > maxX && rx > x) { rx = x; y += hoog + 4; }
                // When given, aan needs an entry for every text. A chip is enabled only if its
                // entry is true and no post is running.
                GUI.enabled = (aan == null || aan[i]) && !_bezig;
                // gekozen only lights a chip; it does not disable it. Callers therefore compare
                // the result with their current choice before acting.
                if (Stijl.ChipKnop(new Rect(rx, y, b, hoog), teksten[i], gekozen == i)) klik = i;
                GUI.enabled = true;
                rx += b + 6;
            }
            y += hoog + 6;
            return klik;
        }

        private float Regel(float ry, float x, float w, string tekst, GUIStyle stijl = null)
        {
            // Draws one wrapping label in the small style unless told otherwise, and returns the y
            // below it. The height follows the text but is never less than 18.
            if (stijl == null) stijl = Stijl.Klein;
            float h = Mathf.Max(18f, Stijl.Hoogte(tekst, stijl, w));
            GUI.Label(new Rect(x, ry, w, h), tekst, stijl);
            return ry + h;
        }

        /// <summary>Beeld van een bouwfase, voor als er geen plaatje is.</summary>
        public static void TekenFase(Rect r, int nr, bool open)
        {
            // Draws a phase picture in r with plain rectangles. Open, or phase 4 and up, gives the
            // finished building, lit when open and faint otherwise. Phase 0 gives a post with a
            // panel, phase 1 only the foundation strip, and other phases a frame of posts and
            // beams, filled in from phase 3.
            Stijl.Vlak(r, new Color(1f, 1f, 1f, 0.04f));
            // De grond staat er altijd; dezelfde streep als bij een open pand.
            Rect grond = new Rect(r.x + 4f, r.yMax - 8f, r.width - 8f, 3f);
            Stijl.Vlak(grond, new Color(0.6f, 0.55f, 0.45f, 0.6f));
            // The building spans the middle 60% of r's width and runs from 8 below the top down to
            // the ground line.
            float x = r.x + r.width * 0.2f, b = r.width * 0.6f;
            float top = r.y + 8f, hoog = grond.y - top;
            Color doel = Stijl.Goud;
            Color flauw = new Color(doel.r, doel.g, doel.b, 0.35f);
            if (open || nr >= 4)
            {
                Stijl.Vlak(new Rect(x, top, b, hoog), new Color(0.2f, 0.18f, 0.15f, 1f));
                // Three columns by two rows of windows, spaced evenly across the frame.
                for (int i = 0; i < 3; i++)
                    for (int k = 0; k < 2; k++)
                        Stijl.Vlak(new Rect(x + 5 + i * (b - 10) / 3, top + 6 + k * hoog * 0.32f,
                            (b - 10) / 3f - 4f, hoog * 0.18f), open ? doel : flauw);
                // A centred strip 8 wide that rises 28% of the height from the ground line.
                Stijl.Vlak(new Rect(x + b / 2 - 4, grond.y - hoog * 0.28f, 8, hoog * 0.28f),
                    open ? Stijl.GoudLicht : flauw);
                return;
            }
            if (nr == 0)
            {
                Stijl.Vlak(new Rect(x + b * 0.4f, top + hoog * 0.35f, 2, hoog * 0.65f), Stijl.Grijs);
                Stijl.Vlak(new Rect(x + b * 0.2f, top + hoog * 0.3f, b * 0.45f, hoog * 0.25f), flauw);
                return;
            }
            Stijl.Vlak(new Rect(x - 4, grond.y - 5, b + 8, 5), Stijl.Grijs);   // grond
            if (nr == 1) return;                                                 // alleen de fundering
            // From phase 3 the frame gets a dark fill with faint posts; at phase 2 the posts are
            // grey over an empty frame.
            bool dak = nr >= 3;
            float muurHoog = hoog - 5;
            if (dak) Stijl.Vlak(new Rect(x, top, b, muurHoog), new Color(0.25f, 0.22f, 0.18f, 1f));
            // Four posts at equal spacing, the last against the right edge of the frame.
            for (int k = 0; k <= 3; k++)
                Stijl.Vlak(new Rect(x + k * (b - 3) / 3, top, 3, muurHoog), dak ? flauw : Stijl.Grijs);
            for (int k = 0; k <= 2; k++)
                Stijl.Vlak(new Rect(x, top + k * muurHoog / 2.6f, b, 2), Stijl.Grijs);   // riegels
            // Two gold strokes along the right and top edges, drawn for every phase that gets this
            // far.
            Stijl.Vlak(new Rect(r.xMax - 10, r.y + 3, 2, hoog + 3), Stijl.Goud);
            Stijl.Vlak(new Rect(r.x + r.width * 0.45f, r.y + 3, r.width * 0.55f - 8, 2), Stijl.Goud);
        }

        /// <summary>
        /// Splits r into one segment per phase with 3-pixel gaps. Finished phases are full, the
        /// current one is filled by fase_deel clamped to 0..1, and later ones stay empty. With
        /// width 300 and 4 phases each segment is (300 - 9) / 4 = 72.75 wide. At least one segment
        /// is drawn, even when fasen is 0.
        /// </summary>
        private void TekenFasebalk(Rect r, Pand p)
        {
            int n = Math.Max(1, p.fasen);
            float deel = (r.width - (n - 1) * 3f) / n;
            for (int i = 0; i < n; i++)
            {
                Rect deelset = new Rect(r.x + i * (deel + 3f), r.y, deel, r.height);
                Stijl.Vlak(deelset, new Color(1f, 1f, 1f, 0.07f));
                // For segment i: below fase_nr it is full, at fase_nr it shows partial progress,
                // and above it stays empty.
                float vul = i < p.fase_nr ? 1f : i == p.fase_nr ? Mathf.Clamp01(p.fase_deel) : 0f;
                // A stalled build colours only the current segment with Stijl.Rood.
                if (vul > 0)
                    Stijl.Vlak(new Rect(deelset.x, deelset.y, deelset.width * vul, deelset.height),
                        (p.stil && i == p.fase_nr) ? Stijl.Rood : Stijl.Goud);
            }
        }

        /// <summary>
        /// Properties tab: the market line, the player's own panden, what is for sale, and panden
        /// elsewhere. Each part advances ry.
        /// </summary>
        private float TekenPanden(float ry, float w)
        {
            ry = TekenMarkt(ry, w);
            Stijl.SectieKop(ref ry, w, T("mijn"));
            var eigen = _data.panden ?? Array.Empty<Pand>();
            if (eigen.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen"));
            foreach (var p in eigen)
                ry = TekenMijnPand(ry, w, p, true);

            // The server may send its own heading; otherwise the district name is placed into the
            // "koop" text.
            string kopVanPanden = string.IsNullOrEmpty(_data.te_koop_kop) ?
                T("koop", _data.wijk_naam ?? "") : _data.te_koop_kop;
            Stijl.SectieKop(ref ry, w, kopVanPanden.ToUpperInvariant());
            foreach (var k in _data.te_koop ?? Array.Empty<TeKoop>())
                ry = TekenTeKoop(ry, w, k);

            var elders = _data.elders ?? Array.Empty<Elders>();
            if (elders.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, T("elders"));
                foreach (var e in elders)
                    ry = Regel(ry, 12, w - 24, "<color=#e3c27a>" + e.naam + "</color>  <color=#9c9488>" + e.waar + "</color>") + 2;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Draws the market line only when the answer has market text. The colour depends on
        /// whether richting is "stijgt", "daalt" or anything else.
        /// </summary>
        private float TekenMarkt(float ry, float w)
        {
            var m = _data.vastgoed;
            if (m == null || string.IsNullOrEmpty(m.tekst)) return ry;
            string kleur = m.richting == "stijgt" ? "#7fa66a" : m.richting == "daalt" ? "#c8553d" : "#c9a24f";
            // On narrow layouts the 160-wide sparkline is dropped and the text takes the full
            // width.
            float grafiek = Smal(w) ? 0f : 160f;
            GUI.Label(new Rect(10f, ry, w - 30f - grafiek, 22f),
                "<color=" + kleur + ">" + m.tekst + "</color>  <color=#9c9488>" + T("index", m.index) + "</color>",
                Stijl.KopRegel);
            // A line needs at least two points, so a history of one point draws no graph.
            if (grafiek > 0f && m.verloop != null && m.verloop.Length > 1)
                Stijl.Sparkline(new Rect(w - 10f - grafiek, ry + 2, grafiek, 18f), m.verloop, Stijl.Goud);
            return ry + 28;
        }

        /// <summary>Een pand van jezelf of van iemand voor wie je werkt.</summary>
        private float TekenMijnPand(float ry, float w, Pand p, bool eigen, bool kasRecht = false)
        {
            // Draws one pand row and returns the y below it. A row is at least 68 high so the
            // 56-square image fits. eigen is false for another boss's panden; kasRecht lets those
            // still use the cash box.
            bool smal = Smal(w);
            float start = ry;
            float x = 8f;
            Rect beeld = new Rect(x, ry + 6f, 56f, 56f);
            // Open panden use the picture for their kind or a letter. Unfinished ones use the
            // picture for their phase, or TekenFase when there is none.
            if (p.fase == "open")
                BeeldBank.TekenOfLetter(beeld, BeeldBank.Pand(p.soort), p.naam, true);
            else
            {
                Texture2D plaatje = BeeldBank.Bouw(p.fase);
                // The texture is compared with ReferenceEquals instead of Unity's == operator.
                if (!ReferenceEquals(plaatje, null)) BeeldBank.Teken(beeld, plaatje, p.stil, 1f);
                else TekenFase(beeld, p.fase_nr, false);
            }
            float tx = x + 66f;
            float tb = w - tx - 10f;
            // Another boss's pand is titled with the owner's name.
            string kop = string.IsNullOrEmpty(p.eigenaar) ? p.naam : T("bij", p.naam, p.eigenaar);
            // On wide layouts, 150 is kept free on the right for the net profit.
            float kopBreedte = tb - (smal ? 0 : 150);
            GUI.Label(new Rect(tx, ry + 4f, kopBreedte, 22f), Stijl.Afkappen(kop, Stijl.KopRegel, kopBreedte), Stijl.KopRegel);
            if (!smal && p.fase == "open")
                GUI.Label(new Rect(w - 160f, ry + 4f, 150f, 22f), Netto(p.winst), Stijl.KopRechts);
            ry += 26f;
            ry = Regel(ry, tx, tb, "<color=#9c9488>" + p.plaats + "</color>");

            // A pand under construction shows only the phase bar and a status line and returns
            // early. The value, cash, staff and crime controls do not apply to it.
            if (p.fase != "open")
            {
                ry += 2f;
                TekenFasebalk(new Rect(tx, ry + 2f, Mathf.Min(tb, 360f), 8f), p);
                ry += 14f;
                // fase_nr counts from 0, so it is shown plus 1: fase_nr 1 of 4 reads as phase 2 of
                // 4. A stalled build replaces the whole line with the stalled text.
                string stand = p.stil ? "<color=#c8553d>" + T("stil") + "</color>"
                    : T("in_aanbouw", "<color=#e3c27a>" + p.fase_naam + "</color> (" + T("fase", p.fase_nr + 1, p.fasen) + ")",
                        Duur(p.klaar_over));
                ry = Regel(ry, tx, tb, stand);
                return Mathf.Max(ry, start + 68f) + 8f;
            }

            // Narrow layouts move the net profit from the title line to its own line.
            if (smal) ry = Regel(ry, tx, tb, Netto(p.winst), Stijl.KopRegel);
            ry = TekenWaarde(ry, tx, tb, w, p, eigen);
            // Rebuild options are offered only for the player's own panden.
            if (eigen) ry = TekenVerbouw(ry, tx, tb, w, p);
            ry = Regel(ry, tx, tb, T("regel_open", Opmaak.Geld(p.omzet), Opmaak.Geld(p.loon), p.bezetting, Opmaak.Geld(p.onderhoud)) +
                (p.geld == "wit" && p.wascap_dag > 0 ? "  ·  " + T("wassen", Opmaak.Geld(p.wascap_dag)) : ""));
            if (p.onderhoud_achterstand > 0)
                ry = Regel(ry, tx, tb, "<color=#c8553d>" + T("achterstand", p.werking) + "</color>");
            // The cash box appears for own panden, and for another boss's panden when the role
            // holds the "geld" right.
            if (eigen || kasRecht) ry = TekenKas(ry, tx, w, p);
            if (!string.IsNullOrEmpty(p.personeel_tekst))
                ry = Regel(ry, tx, tb, "<color=" + (p.personeel_mist ? "#c8553d" : "#9c9488") + ">" + p.personeel_tekst + "</color>");
            if (p.gasten != null && p.gasten.Length > 0)
            {
                var namen = new List<string>();
                // Each guest shows a name and its kind in lower case, all joined on one line.
                foreach (var g in p.gasten) namen.Add(g.naam + " (" + g.soort_naam.ToLowerInvariant() + ")");
                ry = Regel(ry, tx, tb, "<color=#9c9488>" + T("gasten", string.Join(", ", namen)) + "</color>");
            }
            if (p.opties != null && p.opties.Length > 0)
            {
                ry += 2f;
                GUI.Label(new Rect(tx, ry, tb, 18f), "<size=11><color=#c9a24f>" + T("achterin") + "</color></size>" +
                    (string.IsNullOrEmpty(p.crimineel) ? "" : "  " + T("zwart", Opmaak.Geld(p.crimineel_zwart))), Stijl.KleinRegel);
                ry += 20f;
                // Chip 0 is the clean choice and chips 1..n are the crime options, so option i is
                // chip i + 1.
                var keuzes = new List<string> { T("netjes") };
                // huidig starts at 0 when no activity is set and at -1 when one is set, then
                // becomes i + 1 if the set activity is among the options. If the set id is not
                // offered, no chip is lit and any click is sent.
                int huidig = string.IsNullOrEmpty(p.crimineel) ? 0 : -1;
                for (int i = 0; i < p.opties.Length; i++)
                {
                    keuzes.Add(p.opties[i].naam);
                    if (p.opties[i].id == p.crimineel) huidig = i + 1;
                }
                int gekozen = Knoppen(tx, ref ry, w - 10f, keuzes, null, huidig);
                // Clicking the lit chip sends nothing. Chip 0 sends an empty activity; the others
                // send their option's id.
                if (gekozen >= 0 && gekozen != huidig)
                    Actie($"/api/imperium/panden/{p.id}/crimineel",
                        new CrimineelBody { activiteit = gekozen == 0 ? "" : p.opties[gekozen - 1].id });
                // The explanation of the active option is shown under the chips.
                if (huidig > 0)
                    ry = Regel(ry, tx, tb, "<i><color=#9c9488>" + p.opties[huidig - 1].uitleg + "</color></i>");
            }
            Stijl.Vlak(new Rect(8f, ry + 4f, w - 16f, 1f), new Color(1f, 1f, 1f, 0.05f));
            // A thin separator, then a row height of at least 68 plus a 10 gap.
            return Mathf.Max(ry, start + 68f) + 10f;
        }

        /// <summary>De kas van een pand: geld wegzetten of ophalen.</summary>
        private float TekenKas(float ry, float tx, float w, Pand p)
        {
            ry += 2f;
            // Shows the amount in the box, or a note that it is empty.
            string stand = p.kas > 0 ? T("kas", "<color=#e3c27a>" + Opmaak.Geld(p.kas) + "</color>") : T("kas_leeg");
            GUI.Label(new Rect(tx, ry, w - tx - 10f, 18f), "<size=11>" + stand + "</size>", Stijl.KleinRegel);
            ry += 20f;
            // For another boss's pand the deposit chips stay enabled whatever the player's own
            // cash. For own panden each one needs at least its amount in cash.
            bool vanAnder = !string.IsNullOrEmpty(p.eigenaar);
            var teksten = new List<string> { T("wegzetten", Opmaak.Geld(1000L)), T("wegzetten", Opmaak.Geld(10000L)) };
            var aan = new List<bool> { _data.geld >= 1000 || vanAnder, _data.geld >= 10000 || vanAnder };
            // The withdraw chip exists only when there is money in the box, so index 2 is always
            // the withdraw chip when present.
            if (p.kas > 0) { teksten.Add(T("ophalen")); aan.Add(true); }
            int klik = Knoppen(tx, ref ry, w - 10f, teksten, aan);
            // Deposits post a positive bedrag of 1000 or 10000. A withdrawal posts the negative of
            // the whole box: kas 2500 sends -2500.
            if (klik == 0 || klik == 1)
                Actie($"/api/imperium/panden/{p.id}/kas", new KasBody { bedrag = klik == 0 ? 1000 : 10000 });
            else if (klik == 2)
                Actie($"/api/imperium/panden/{p.id}/kas", new KasBody { bedrag = -p.kas });
            return ry;
        }

        /// <summary>Waarde, huur en hypotheek van een pand, met verkopen en aflossen.</summary>
        private float TekenWaarde(float ry, float tx, float tb, float w, Pand p, bool eigen)
        {
            // Nothing is drawn for panden without a value.
            if (p.waarde <= 0) return ry;
            // The change in percent is shown only when a purchase price is known. Non-negative
            // values get a plus sign, so 12 becomes "+12%" and -5 stays "-5%".
            string verschil = p.aankoop > 0
                ? string.Format("<color={0}>{1}{2}%</color>", p.waarde_procent >= 0 ? "#7fa66a" : "#c8553d",
                    p.waarde_procent >= 0 ? "+" : "", p.waarde_procent)
                : "";
            string tekst = p.aankoop > 0
                ? T("waarde", Opmaak.Geld(p.waarde), Opmaak.Geld(p.aankoop), verschil)
                : T("waarde_kort", Opmaak.Geld(p.waarde));
            // Rent is appended to the same line.
            if (p.huur > 0) tekst += "  ·  " + T("huur", Opmaak.Geld(p.huur));
            ry = Regel(ry, tx, tb, "<color=#e3c27a>" + tekst + "</color>");
            // Mortgage details appear only with debt, and arrears add a warning line.
            if (p.schuld > 0)
            {
                ry = Regel(ry, tx, tb, T("schuld", Opmaak.Geld(p.schuld), Opmaak.Geld(p.rente)));
                if (p.achterstand > 0)
                    ry = Regel(ry, tx, tb, "<color=#c8553d>" + T("achterstand_hyp",
                        Opmaak.Rondes(p.achterstand), Opmaak.Rondes(8)) + "</color>");
            }
            // The sell and pay-off buttons are for own panden only; another boss's pand stops
            // here.
            if (!eigen) return ry;
            ry += 2f;
            float rechts = w - 8f;
            // The sell label shows what is left after the debt, never below zero. verkoop 300000
            // with schuld 250000 shows 50000; with schuld 350000 it shows 0.
            if (Knop(ref rechts, ry, T("verkopen", Opmaak.Geld(Math.Max(0L, p.verkoop - p.schuld))), true, true))
                Actie($"/api/imperium/panden/{p.id}/verkopen");
            // Paying off needs a positive sum of cash and clean money.
            if (p.schuld > 0 && Knop(ref rechts, ry, T("aflossen"), _data.geld + _data.wit > 0, true))
                Actie($"/api/imperium/panden/{p.id}/aflossen");
            // One button row is reserved below the value lines.
            return ry + Aanraak.Tik(28f) + 4f;
        }

        /// <summary>
        /// Lists only the roles that are short. An entry with aantal 3 and heb 1 gives "2×" and the
        /// role name in lower case; roles already filled are skipped. Callers check that nodig is
        /// non-empty before calling.
        /// </summary>
        private static string NodigTekst(Pand p)
        {
            var delen = new List<string>();
            foreach (var n in p.nodig)
                if (n.heb < n.aantal) delen.Add($"{n.aantal - n.heb}× {n.rol_naam.ToLowerInvariant()}");
            return string.Join(", ", delen);
        }

        /// <summary>
        /// Draws one entry for sale. Wide layouts put the buttons on the first line and the
        /// off-books button on a second one; narrow layouts put all buttons below the text.
        /// </summary>
        private float TekenTeKoop(float ry, float w, TeKoop k)
        {
            bool smal = Smal(w);
            float start = ry;
            Color vorige = GUI.color;
            // The picture is faded when the entry can neither be bought nor built.
            bool kan = k.kan || k.kan_bouwen;
            GUI.color = new Color(1f, 1f, 1f, kan ? 1f : 0.55f);
            BeeldBank.TekenOfLetter(new Rect(8f, ry + 6f, 48f, 48f), BeeldBank.Pand(k.soort), k.naam, false);
            GUI.color = vorige;

            const float x = 66f;
            float kolom = w - x - 10f;
            float rechts = w - 8f;
            // An empty vanaf marks a new listing. An offer with a vanaf text only offers plain
            // buying, labelled with that text and the price.
            bool nieuw = string.IsNullOrEmpty(k.vanaf);
            string koop = nieuw ? T("kopen", Opmaak.Geld(k.prijs)) : k.vanaf.TrimEnd('.') + "  ·  " + Opmaak.Geld(k.prijs);
            string bouw = T("bouwen", Opmaak.Geld(k.bouw_totaal), k.bouw_uur);
            string hyp = T("hypotheek_knop", Opmaak.Geld(k.prijs - k.hypotheek));
            if (!smal)
            {
                // Buttons are placed right to left: build, mortgage, then buy. The mortgage label
                // shows the part paid in cash, the price minus the mortgage amount.
                if (nieuw && Knop(ref rechts, ry + 6f, bouw, k.kan_bouwen))
                    Actie("/api/imperium/bouwen/" + k.soort);
                if (nieuw && k.hypotheek > 0 && Knop(ref rechts, ry + 6f, hyp, k.kan_hypotheek))
                    Actie("/api/imperium/kopen/" + k.soort + "?hypotheek=true");
                if (Knop(ref rechts, ry + 6f, koop, k.kan))
                    Actie("/api/imperium/kopen/" + k.soort);
                // The title column ends where the buttons begin.
                kolom = rechts - x - 4f;
                float zwartRechts = w - 8f;
                // When the off-books button is shown, start moves down by one button row, so the
                // minimum row height makes room for it.
                if (ZwartKnop(ref zwartRechts, ry + 10f + Aanraak.Tik(28f), k))
                    start += Aanraak.Tik(28f) + 4f;
            }

            // The count owned and the count still free are shown only once the player owns at
            // least one.
            string aantal = k.jij > 0 ? "  <color=#7fa66a>" + T("aantal", k.jij, k.vrij) + "</color>" : "";
            GUI.Label(new Rect(x, ry + 4f, kolom, 22f), Stijl.Afkappen(k.naam + aantal, Stijl.KopRegel, kolom), Stijl.KopRegel);
            ry += 26f;

            // Rental listings show the free count and the rent. Others show the free count, the
            // turnover and the staff need. Net at full staff, laundering capacity and upkeep are
            // added only when they apply.
            string regel = (k.huur > 0
                    ? string.Format("{0} ×  ·  {1}", k.vrij, T("huur", Opmaak.Geld(k.huur)))
                    : T("vrij", k.vrij, Opmaak.Geld(k.omzet), ManTekst(k.personeel_min, k.personeel_max)))
                + (k.personeel_max > 0 ? "  ·  " + T("netto_vol", Opmaak.Geld(k.netto_vol)) : "")
                + (k.wascap_dag > 0 ? "  ·  " + T("wassen", Opmaak.Geld(k.wascap_dag)) : "")
                + (k.onderhoud > 0 ? "  ·  " + T("onderhoud", Opmaak.Geld(k.onderhoud)) : "");
            ry = Regel(ry, x, kolom, "<color=#9c9488>" + regel + "</color>");
            if (k.crimineel != null && k.crimineel.Length > 0)
                ry = Regel(ry, x, kolom, "<color=#c9a24f>" + string.Join("  ·  ", k.crimineel) + "</color>");
            if (k.wethouder)
                ry = Regel(ry, x, kolom, "<i>" + T("wethouder") + "</i>");
            ry = ZwartRegel(ry, x, kolom, k);
            // For a new listing, a buy refusal is shown unless a mortgage is possible, since the
            // mortgage button covers that case. When buying is allowed, a build refusal is shown
            // instead. Other offers show no reason.
            string reden = !nieuw ? ""
                : !k.kan && !string.IsNullOrEmpty(k.reden) ? (k.kan_hypotheek ? "" : k.reden)
                : !k.kan_bouwen ? k.reden_bouwen : "";
            if (!string.IsNullOrEmpty(reden))
                ry = Regel(ry, x, kolom, "<color=#c8553d>" + reden + "</color>");

            // Narrow layout: build and buy share one row, then mortgage and off-books get their
            // own rows when they apply.
            if (smal)
            {
                ry += 4f;
                float rij = w - 8f;
                if (nieuw && Knop(ref rij, ry, bouw, k.kan_bouwen))
                    Actie("/api/imperium/bouwen/" + k.soort);
                if (Knop(ref rij, ry, koop, k.kan))
                    Actie("/api/imperium/kopen/" + k.soort);
                ry += Aanraak.Tik(28f) + 4f;
                if (nieuw && k.hypotheek > 0)
                {
                    float hypRij = w - 8f;
                    if (Knop(ref hypRij, ry, hyp, k.kan_hypotheek))
                        Actie("/api/imperium/kopen/" + k.soort + "?hypotheek=true");
                    ry += Aanraak.Tik(28f) + 4f;
                }
                float zwartRij = w - 8f;
                if (ZwartKnop(ref zwartRij, ry, k))
                    ry += Aanraak.Tik(28f) + 4f;
            }
            // Rows are at least 58 high so the 48-square image fits.
            return Mathf.Max(ry, start + 58f) + 6f;
        }

        /// <summary>Hoeveel man een pand nodig heeft, als bereik of als één getal.</summary>
        public static string ManTekst(int min, int max)
        {
            // No staff gives 0. A missing minimum, or one not below the maximum, gives only the
            // maximum; otherwise a range. (2, 5) gives 2–5, while (5, 5) and (0, 5) both give 5.
            if (max <= 0) return T("man_een", 0);
            if (min <= 0 || min >= max) return T("man_een", max);
            return T("man", min, max);
        }

        public static string DektTekst(Gedeeld g)
        {
            // Without anyone in the role, the line says the pand earns less. Otherwise it shows
            // the count, the load and the capacity, in another colour below 100 percent.
            if (g.heb <= 0) return "<color=#c8553d>" + T("dekt_geen", g.rol_naam.ToLowerInvariant()) + "</color>";
            return "<color=" + (g.procent < 100 ? "#c8553d" : "#9c9488") + ">" +
                T("dekt", g.rol_naam, g.heb, Getal(g.last), Getal(g.cap)) + "</color>";
        }

        private static string Getal(float x)
        {
            // Hele getallen zonder kommagetal, de rest met een decimaal:
            // 2,4 is duidelijker dan 2,3999999.
            if (Mathf.Approximately(x, Mathf.Round(x))) return Mathf.RoundToInt(x).ToString(CultureInfo.InvariantCulture);
            // One decimal with invariant formatting; the point becomes a comma when the language
            // is "nl".
            string g = x.ToString("0.0", CultureInfo.InvariantCulture);
            return Taal.Huidig == "nl" ? g.Replace('.', ',') : g;
        }

        /// <summary>
        /// Staff tab: the leadership block, a pand selector, facts about the chosen pand, its staff
        /// with fire buttons, and its candidates with hire buttons.
        /// </summary>
        private float TekenPersoneel(float ry, float w)
        {
            ry = TekenLeiding(ry, w);
            var lijst = PersoneelPanden();
            if (lijst.Count == 0) { Stijl.LeegRegel(ref ry, w, T("geen")); return ry; }
            Stijl.SectieKop(ref ry, w, T("kies_pand").ToUpperInvariant());
            var namen = new List<string>();
            foreach (var p in lijst)
                namen.Add(string.IsNullOrEmpty(p.eigenaar) ? p.naam : T("bij", p.naam, p.eigenaar));
            // Called before the chips, so a pending _kiesPand is applied and the index clamped
            // before it is lit.
            GekozenPand();
            int gekozen = Knoppen(10f, ref ry, w - 10f, namen, null, Mathf.Clamp(_pandKeuze, 0, lijst.Count - 1));
            // Switching pand clears the old candidates and fetches the new ones. Until they
            // arrive, the candidate section shows the loading line.
            if (gekozen >= 0 && gekozen != _pandKeuze)
            {
                _pandKeuze = gekozen;
                _kandidaten = null;
                LaadKandidaten();
            }
            var pand = GekozenPand();
            if (pand == null) return ry;

            ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + pand.plaats + "  ·  " +
                T("regel_open", Opmaak.Geld(pand.omzet), Opmaak.Geld(pand.loon), pand.bezetting, Opmaak.Geld(pand.onderhoud)) + "</color>");
            ry = Regel(ry, 12f, w - 24f, Netto(pand.winst), Stijl.KopRegel);
            if (pand.personeel_max > 0)
                ry = Regel(ry, 12f, w - 24f, "<color=" + (pand.personeel_heb < pand.personeel_min ? "#c8553d" : "#e3c27a") + ">" +
                    T("bezet_regel", pand.personeel_heb, pand.personeel_max, pand.personeel_min) + "</color>");
            // The missing roles are listed only while there is room for more staff.
            if (pand.personeel_heb < pand.personeel_max && pand.nodig != null && pand.nodig.Length > 0)
                ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + T("nodig", NodigTekst(pand)) + "</color>");
            foreach (var d in pand.gedeeld ?? Array.Empty<Gedeeld>())
                ry = Regel(ry, 12f, w - 24f, DektTekst(d));
            if (!string.IsNullOrEmpty(pand.leider))
                ry = Regel(ry, 12f, w - 24f, "<color=#7fa66a>" + pand.leider + "</color>");

            ry = TekenBijverdienen(ry, w, pand);

            // wie hier werkt
            Stijl.SectieKop(ref ry, w, T("staf"));
            var medensen = pand.personeel ?? Array.Empty<Medewerker>();
            if (medensen.Length == 0)
                Stijl.LeegRegel(ref ry, w, T(pand.personeel_min > 0 ? "geen_staf" : "geen_personeel_nodig"));
            for (int i = 0; i < medensen.Length; i++)
            {
                var m = medensen[i];
                // Loyalty below 40 is shown in another colour. Each fire callback captures its own
                // worker, so the id sent is the one on the row clicked.
                ry = TekenMens(ry, w, i, m.naam, m.trek,
                    StafRegel(m.rol_naam, m.skill, m.vaardigheid, m.loyaliteit < 40 ? $"<color=#c8553d>{m.loyaliteit}</color>" : m.loyaliteit.ToString(), m.loon),
                    T("ontslaan"), true, () => Actie($"/api/imperium/personeel/{m.id}/ontslaan"));
            }

            // wie kan nog komen
            Stijl.SectieKop(ref ry, w, T("kandidaten"));
            // Candidates are shown only when they belong to the pand on screen; otherwise the
            // section shows the loading line and ends.
            if (_kandidaten == null || _kandidaten.pand_id != pand.id)
            { ry = Regel(ry + 4, 12f, w - 24f, T("laden")); return ry + 8; }
            var kand = _kandidaten.kandidaten ?? Array.Empty<PersoneelKandidaat>();
            for (int i = 0; i < kand.Length; i++)
            {
                var k = kand[i];
                // A candidate who cannot be hired shows the reason instead of stats, and the hire
                // button is disabled.
                string sub = k.kan ? StafRegel(k.rol_naam, k.skill, k.vaardigheid, k.loyaliteit.ToString(), k.loon)
                    : "<color=#c8553d>" + k.reden + "</color>";
                // Candidates marked as leader get their role added to the title.
                string naamK = k.leider ? k.naam + "  <color=#e3c27a>· " + k.rol_naam + "</color>" : k.naam;
                ry = TekenMens(ry, w, i, naamK, k.trek, sub, T("aannemen"), k.kan,
                    () => Actie($"/api/imperium/panden/{pand.id}/aannemen/{k.id}"));
            }
            // volgende goes through Duur, so it is a number of seconds until new candidates.
            ry = Regel(ry + 4, 12f, w - 24f, "<color=#9c9488>" + T("nieuwe_ronde", Duur(_kandidaten.volgende)) + "</color>");
            return ry + 8;
        }

        /// <summary>Regel van een medewerker: rol, skill, vaardigheid, loyaliteit, loon.</summary>
        public static string StafRegel(string rol, string skill, int vaardigheid,
            string loyaliteit, long loon)
        {
            // One text holds role, skill name, skill value, loyalty and wage. Loyalty arrives as a
            // string so callers can colour it first.
            return T("skill_regel", rol, skill, vaardigheid, loyaliteit, Opmaak.Geld(loon));
        }

        /// <summary>Regel van een mens: naam, wat hij is en de knop ernaast.
        /// Eén plek, zodat staf en kandidaten er hetzelfde uitzien.</summary>
        private float TekenMens(float ry, float w, int i, string naam, string trek,
            string sub, string knop, bool aan, Action klik)
        {
            // Fixed-height row: a 46-high band, the button on the right, and the name and subline
            // in the remaining width. The next row starts 50 lower. The button is drawn first so
            // its left edge limits the text width.
            Stijl.RijVlak(new Rect(0, ry, w, 46), i);
            float rechts = w - 8f;
            if (Knop(ref rechts, ry + 8, knop, aan)) klik();
            float breedte = rechts - 16f;
            string kop = string.IsNullOrEmpty(trek) ? naam : naam + "  <color=#c9a24f>· " + trek + "</color>";
            GUI.Label(new Rect(12, ry + 3, breedte, 20), Stijl.Afkappen(kop, Stijl.KopRegel, breedte), Stijl.KopRegel);
            GUI.Label(new Rect(12, ry + 24, breedte, 18), Stijl.Afkappen(sub, Stijl.KleinRegel, breedte), Stijl.KleinRegel);
            return ry + 50;
        }

        /// <summary>De schakelaar of het personeel mag bijverdienen, met wat dat oplevert.</summary>
        private float TekenBijverdienen(float ry, float w, Pand p)
        {
            // Two chips: 0 for clean, 1 for allowed. Only a click that differs from the current
            // setting is posted.
            ry += 4;
            GUI.Label(new Rect(12, ry, w - 24, 18), "<size=11><color=#c9a24f>" + T("bij_kop") + "</color></size>", Stijl.KleinRegel);
            ry += 20f;
            int gekozen = Knoppen(12f, ref ry, w - 10f, new[] { T("bij_uit"), T("bij_aan") }, null, p.bijverdienen ? 1 : 0);
            if (gekozen >= 0 && (gekozen == 1) != p.bijverdienen)
                Actie($"/api/imperium/panden/{p.id}/bijverdienen", new BijBody { aan = gekozen == 1 });
            // With hustlers on staff the line shows their number and the expected cash; otherwise
            // it shows a hint.
            string uitleg = p.ritselaars > 0
                ? T("bij_regel", p.ritselaars, Opmaak.Geld(p.bij_zwart))
                : T("bij_geen");
            ry = Regel(ry, 12f, w - 24f, "<i><color=#9c9488>" + uitleg + "</color></i>");
            return ry;
        }

        /// <summary>De bazen en wat ieder beheert, met de knoppen om panden
        /// en budget in te stellen.</summary>
        private float TekenLeiding(float ry, float w)
        {
            // Leadership block. Without leiding data it draws nothing. Without leaders it explains
            // which roles could be hired. With leaders it shows, for each one, a pand selector and
            // a budget selector.
            Leiding l = _data.leiding;
            if (l == null) return ry;
            Stijl.SectieKop(ref ry, w, T("leiding"));
            if (l.staf > 0)
            {
                // The third number is the part the player watches personally, capped at the staff
                // count.
                string toezicht = T("toezicht", l.procent, l.staf, Math.Min(l.zelf, l.staf));
                ry = Regel(ry, 12f, w - 24f, "<color=" + (l.procent < 100 ? "#c8553d" : "#9c9488") + ">" + toezicht + "</color>");
            }

            var leiders = _data.leiders ?? Array.Empty<Leider>();
            if (leiders.Length == 0)
            {
                var ontbrekend = l.rollen ?? Array.Empty<LeidingRol>();
                // The hint uses the first two roles and appears only while oversight is below 100.
                if (ontbrekend.Length >= 2 && l.procent < 100)
                    ry = Regel(ry, 12f, w - 24f, T("toezicht_los",
                        ontbrekend[0].rol_naam.ToLowerInvariant(), ontbrekend[0].max,
                        ontbrekend[1].rol_naam.ToLowerInvariant(), ontbrekend[1].max));
                ry = Regel(ry, 12f, w - 24f, "<i><color=#9c9488>" + T("kies_leider") + "</color></i>");
                // Roles not yet open at the player's rank show the rank from which they can be
                // hired.
                foreach (var r in ontbrekend)
                    if (!r.kan)
                        ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + r.rol_naam + ": " + T("vanaf", r.rank_naam) + "</color>");
                return ry + 6;
            }

            // Only the player's own open panden can be given to a leader. Chip i + 1 matches
            // mijn[i].
            var mijn = new List<Pand>();
            foreach (var p in _data.panden ?? Array.Empty<Pand>())
                if (p.fase == "open") mijn.Add(p);

            foreach (var b in leiders)
            {
                ry = Regel(ry + 4, 12f, w - 24f, "<color=#e3c27a>" + b.naam + "</color>", Stijl.KopRegel);
                ry = Regel(ry, 12f, w - 24f, T("leider_regel",
                    b.rol_naam, b.beheert, b.max, b.vaardigheid, Opmaak.Geld(b.loon)));

                var opties = new List<string> { T("alle") };
                foreach (var p in mijn) opties.Add(p.naam);
                // Gekozen panden als verzameling: een tik zet een pand aan of uit.
                var gekozen = new HashSet<int>(b.panden ?? Array.Empty<int>());
                // Chip 0 is lit when the leader covers all panden; the others are lit when their
                // id is in the leader's set.
                int bazenGek = KnoppenMeer(12f, ref ry, w - 10f, opties,
                    i => i == 0 ? b.alle : gekozen.Contains(mijn[i - 1].id));
                // Clicking the lit "all" chip sends nothing. Clicking it while unlit posts an
                // empty pand list with the current budget.
                if (bazenGek == 0 && !b.alle)
                    Actie($"/api/imperium/leiding/{b.id}", new LeidingBody { panden = Array.Empty<int>(), budget = b.budget });
                else if (bazenGek > 0)
                {
                    int id = mijn[bazenGek - 1].id;
                    // Remove returns false when the id was absent, so one click flips membership.
                    // The whole new set is posted with the budget unchanged.
                    if (!gekozen.Remove(id)) gekozen.Add(id);
                    var ids = new int[gekozen.Count]; gekozen.CopyTo(ids);
                    Actie($"/api/imperium/leiding/{b.id}", new LeidingBody { panden = ids, budget = b.budget });
                }

                // Without budget steps a single step of 0 is offered, shown as no limit.
                var grenzen = b.budgetten != null && b.budgetten.Length > 0 ? b.budgetten : new[] { 0 };
                var labels = new List<string>();
                foreach (var g in grenzen) labels.Add(g == 0 ? T("geen_budget") : T("tot", Opmaak.Geld(g)));
                // IndexOf gives -1 when the leader's budget is not among the steps. Then no chip
                // is lit and any click is posted.
                int gekozenBudget = Knoppen(12f, ref ry, w - 10f, labels, null, Array.IndexOf(grenzen, b.budget));
                if (gekozenBudget >= 0 && grenzen[gekozenBudget] != b.budget)
                    Actie($"/api/imperium/leiding/{b.id}", new LeidingBody { panden = b.panden ?? Array.Empty<int>(), budget = grenzen[gekozenBudget] });
            }
            return ry + 6;
        }

        /// <summary>Meer-uit knoppenrij: elke optie een eigen keuze.
        /// Geeft terug wat er geraakt is, -1 als niets.</summary>
        private int KnoppenMeer(float x, ref float y, float maxX, IList<string> teksten, Func<int, bool> aan)
        {
            // Same wrapping layout as Knoppen. Every chip takes its lit state from aan, and all
            // chips are enabled while no post is running.
            float rx = x, rh = Aanraak.Tik(28f);
            int klik = -1;
            for (int i = 0; i < teksten.Count; i++)
            {
                float b = Stijl.ChipBreedte(teksten[i]) + 12;
                if (rx + b > maxX && rx > x) { rx = x; y += rh + 4; }
                GUI.enabled = !_bezig;
                if (Stijl.ChipKnop(new Rect(rx, y, b, rh), teksten[i], aan(i))) klik = i;
                GUI.enabled = true;
                rx += b + 6;
            }
            y += rh + 6;
            return klik;
        }

        /// <summary>
        /// Organisation tab: roles grouped by side, candidates for a role, orders, and the panden
        /// and rights the player holds for other bosses.
        /// </summary>
        private float TekenOrganisatie(float ry, float w)
        {
            var org = _data.organisatie;
            if (org == null) return ry;
            var rollen = org.rollen ?? Array.Empty<Rol>();
            // The legal side is drawn first, then the criminal one. A role with any other kant
            // appears under neither.
            foreach (var kant in new[] { "legaal", "crimineel" })
            {
                Stijl.SectieKop(ref ry, w, T(kant == "legaal" ? "holding" : "familie"));
                bool iets = false;
                foreach (var r in rollen)
                {
                    if (r.kant != kant) continue;
                    iets = true;
                    ry = TekenRol(ry, w, r, org);
                }
                if (!iets) Stijl.LeegRegel(ref ry, w, T("geen_rollen"));
            }

            Stijl.SectieKop(ref ry, w, T("rol_geven"));
            var kandidaten = org.kandidaten ?? Array.Empty<Kandidaat>();
            if (kandidaten.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen_kandidaten"));
            foreach (var k in kandidaten)
            {
                ry = Regel(ry, 12f, w - 24f, k.naam + "  <color=#9c9488>· " + k.wat + "</color>", Stijl.KopRegel);
                var namen = new List<string>();
                // The chips show role names for the ids the candidate fits. An unknown id shows as
                // the id itself.
                foreach (var id in k.past ?? Array.Empty<string>()) namen.Add(RolNaam(org, id));
                int klik = Knoppen(24f, ref ry, w - 10f, namen);
                // The candidate's soort decides which id field carries its id; the other field is
                // sent as 0.
                if (klik >= 0)
                    Actie("/api/imperium/rollen", new RolBody
                    {
                        rol = k.past[klik],
                        mens_id = k.soort == "mens" ? k.id : 0,
                        speler_id = k.soort == "speler" ? k.id : 0
                    });
            }

            ry = TekenOpdrachten(ry, w, org);

            var anderen = _data.voor_anderen ?? Array.Empty<VoorAnder>();
            if (anderen.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, T("voor_anderen"));
                foreach (var v in anderen)
                {
                    ry = Regel(ry, 12f, w - 24f, T("bij", v.rol_naam, v.baas), Stijl.KopRegel);
                    ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + T("mag", string.Join(", ", v.rechten ?? Array.Empty<string>())) + "</color>");
                    foreach (var regel in v.logboek ?? Array.Empty<string>())
                        ry = Regel(ry, 24f, w - 36f, "<color=#9c9488>· " + regel + "</color>");
                    var ids = v.recht_ids ?? Array.Empty<string>();
                    // The laundering panel needs the "witwassen" right, and the cash box on those
                    // panden needs the "geld" right.
                    if (Array.IndexOf(ids, "witwassen") >= 0)
                        ry = TekenWassenVoor(ry, w, v);
                    bool geld = Array.IndexOf(ids, "geld") >= 0;
                    foreach (var p in v.panden ?? Array.Empty<Pand>())
                        ry = TekenMijnPand(ry, w, p, false, geld);
                }
            }
            return ry + 8f;
        }

        /// <summary>Witwassen voor een baas: per kanaal een knop met wat erdoor kan.</summary>
        private float TekenWassenVoor(float ry, float w, VoorAnder v)
        {
            // Each channel offers the smaller of its remaining room and the boss's cash: room 5000
            // with 3000 cash offers 3000. A channel is enabled only when it is allowed and its
            // amount is above 0.
            ry += 4f;
            GUI.Label(new Rect(12f, ry, w - 24f, 18f), "<size=11><color=#c9a24f>" +
                T("wassen_voor", v.baas.ToUpperInvariant()) + "</color></size>", Stijl.KleinRegel);
            ry += 20f;
            ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + T("wassen_regel", Opmaak.Geld(v.baas_geld), v.loon) + "</color>");
            var kanalen = v.kanalen ?? Array.Empty<Kanaal>();
            var teksten = new List<string>();
            var aan = new List<bool>();
            var bedragen = new List<long>();
            foreach (var c in kanalen)
            {
                long bedrag = Math.Min(c.ruimte, v.baas_geld);
                bedragen.Add(bedrag);
                teksten.Add(T("wassen_knop", c.naam, Opmaak.Geld(bedrag)));
                aan.Add(c.kan && bedrag > 0);
            }
            // When no channel is enabled, the buttons are replaced by a single hint line.
            if (teksten.Count == 0 || !aan.Contains(true))
                return Regel(ry, 12f, w - 24f, "<i><color=#9c9488>" + T("geen_kanalen") + "</color></i>") + 4f;
            int klik = Knoppen(12f, ref ry, w - 10f, teksten, aan);
            // The amount posted is the one shown on the button this frame.
            if (klik >= 0)
                Actie($"/api/imperium/voor/{v.rol_id}/witwassen", new WasBody { kanaal = kanalen[klik].id, bedrag = bedragen[klik] });
            return ry + 4f;
        }

        private static string RolNaam(Organisatie o, string id)
        {
            // Looks up a role's display name by id and falls back to the id itself.
            foreach (var d in o.rollen_def ?? Array.Empty<RolDef>())
                if (d.id == id) return d.naam;
            return id;
        }

        private float TekenRol(float ry, float w, Rol r, Organisatie o)
        {
            // Draws one assigned role: the withdraw button, its log lines, and one chip per right
            // defined by the organisation. Held rights get a check mark.
            float rechts = w - 8f;
            if (Knop(ref rechts, ry + 2f, T("weg")))
                Actie($"/api/imperium/rollen/{r.id}/weg");
            string niveau = string.IsNullOrEmpty(r.niveau_tekst) ? "" : "  <color=#9c9488>· " + r.niveau_tekst + "</color>";
            GUI.Label(new Rect(12f, ry + 2f, rechts - 16f, 22f),
                Stijl.Afkappen(r.wie + "  <color=#c9a24f>· " + r.rol_naam + "</color>" + niveau, Stijl.KopRegel, rechts - 16f),
                Stijl.KopRegel);
            ry += Aanraak.Tik(28f) + 2f;
            foreach (var regel in r.logboek ?? Array.Empty<string>())
                ry = Regel(ry, 24f, w - 36f, "<color=#9c9488>· " + regel + "</color>");

            var defs = o.rechten_def ?? Array.Empty<RechtDef>();
            var namen = new List<string>();
            // A copy of the role's rights is edited and sent whole. Clicking a held right removes
            // it; clicking any other adds it.
            var rechten = new List<string>(r.rechten ?? Array.Empty<string>());
            foreach (var d in defs)
                namen.Add((rechten.Contains(d.id) ? "✓ " : "") + d.naam);
            int klik = Knoppen(24f, ref ry, w - 10f, namen);
            if (klik >= 0)
            {
                string id = defs[klik].id;
                if (rechten.Contains(id)) rechten.Remove(id);
                else rechten.Add(id);
                Actie($"/api/imperium/rollen/{r.id}/rechten", new RechtenBody { rechten = rechten.ToArray() });
            }
            return ry + 4f;
        }

        private float TekenOpdrachten(float ry, float w, Organisatie o)
        {
            // Running orders with their stop buttons, then the form for a new order.
            Stijl.SectieKop(ref ry, w, T("opdrachten"));
            var lopend = o.opdrachten ?? Array.Empty<Opdracht>();
            if (lopend.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen_opdrachten"));
            foreach (var s in lopend)
            {
                float rechts = w - 8f;
                if (Knop(ref rechts, ry + 2f, T("stoppen")))
                    Actie($"/api/imperium/opdrachten/{s.id}/stoppen");
                GUI.Label(new Rect(12f, ry + 2f, rechts - 16f, 22f),
                    Stijl.Afkappen(s.soort_naam + "  <color=#9c9488>· " + s.wie + "</color>", Stijl.KopRegel, rechts - 16f),
                    Stijl.KopRegel);
                ry += Aanraak.Tik(28f) + 2f;
                ry = Regel(ry, 24f, w - 36f, "<color=#9c9488>" + s.pand_naam + "</color>");
                // Smuggling runs show successes, failures and earnings. Laundering and cash
                // deposits show their total once it is positive.
                if (s.soort == "smokkelrun")
                    ry = Regel(ry, 24f, w - 36f, T("regel_opdracht", s.gelukt, s.mislukt, Opmaak.Geld(s.opbrengst)));
                else if ((s.soort == "witwassen" || s.soort == "kas_storten") && s.opbrengst > 0)
                    ry = Regel(ry, 24f, w - 36f, T("regel_geld", Opmaak.Geld(s.opbrengst)));
                foreach (var regel in s.logboek ?? Array.Empty<string>())
                    ry = Regel(ry, 24f, w - 36f, "<color=#9c9488>· " + regel + "</color>");
                ry += 6f;
            }

            var rollen = o.rollen ?? Array.Empty<Rol>();
            var panden = o.panden ?? Array.Empty<PandKort>();
            var soorten = o.opdracht_def ?? Array.Empty<OpdrachtDef>();
            // The form needs at least one role, one pand and one order kind; otherwise only the
            // running orders are shown.
            if (rollen.Length == 0 || panden.Length == 0 || soorten.Length == 0) return ry;

            Stijl.SectieKop(ref ry, w, T("nieuwe_opdracht"));
            ry = Regel(ry, 12f, w - 24f, T("wat"), Stijl.KleinRegel);
            var soortNamen = new List<string>();
            int huidig = -1;
            for (int i = 0; i < soorten.Length; i++)
            {
                soortNamen.Add(soorten[i].naam);
                // huidig stays -1 until the stored kind id appears in the current definitions.
                if (soorten[i].id == _opdSoort) huidig = i;
            }
            int klik = Knoppen(12f, ref ry, w - 10f, soortNamen, null, huidig);
            if (klik >= 0) _opdSoort = soorten[klik].id;
            // Until a kind is chosen, the form stops after the kind row.
            if (huidig < 0 && klik < 0) return ry;
            // A click this frame takes effect at once; it is not held back until the next frame
            // reads _opdSoort.
            var def = soorten[klik >= 0 ? klik : huidig];

            ry = Regel(ry, 12f, w - 24f, T("wie"), Stijl.KleinRegel);
            var wie = new List<string>();
            var wieAan = new List<bool>();
            foreach (var r in rollen)
            {
                wie.Add(r.wie + " (" + r.rol_naam.ToLowerInvariant() + ")");
                // A role can be chosen only if it holds the right this order kind requires.
                wieAan.Add(Array.IndexOf(r.rechten ?? Array.Empty<string>(), def.recht) >= 0);
            }
            // Indices are clamped because roles or panden can disappear after a reload. The lists
            // are known to be non-empty here.
            _opdRol = Mathf.Clamp(_opdRol, 0, rollen.Length - 1);
            int rolKlik = Knoppen(12f, ref ry, w - 10f, wie, wieAan, _opdRol);
            if (rolKlik >= 0) _opdRol = rolKlik;

            ry = Regel(ry, 12f, w - 24f, T("waar"), Stijl.KleinRegel);
            var waar = new List<string>();
            var waarAan = new List<bool>();
            foreach (var p in panden)
            {
                waar.Add(p.naam);
                // A pand can be chosen only if its kind is listed in the order definition.
                waarAan.Add(Array.IndexOf(def.panden ?? Array.Empty<string>(), p.soort) >= 0);
            }
            _opdPand = Mathf.Clamp(_opdPand, 0, panden.Length - 1);
            int pandKlik = Knoppen(12f, ref ry, w - 10f, waar, waarAan, _opdPand);
            if (pandKlik >= 0) _opdPand = pandKlik;

            float knopRechts = w - 8f;
            // The give button is enabled only when both the chosen role and the chosen pand are
            // allowed for this kind. A disabled chip can still be the lit choice.
            if (Knop(ref knopRechts, ry, T("geven"), wieAan[_opdRol] && waarAan[_opdPand]))
                Actie("/api/imperium/opdrachten", new OpdrachtBody
                {
                    rol_id = rollen[_opdRol].id,
                    pand_id = panden[_opdPand].id,
                    soort = def.id
                });
            return ry + Aanraak.Tik(28f) + 8f;
        }

        private float TekenFamiliewerk(float ry, float w)
        {
            // Shown only when the answer has family work and it is active. Each job row is at
            // least 40 high.
            var werk = _data.familiewerk;
            if (werk == null || !werk.actief) return ry;
            Stijl.SectieKop(ref ry, w, T("familiewerk"));
            ry = Regel(ry, 12f, w - 24f, "<i><color=#9c9488>" + werk.uitleg + "</color></i>") + 4f;
            foreach (var k in werk.klussen ?? Array.Empty<FamilieKlus>())
            {
                float start = ry;
                float rechts = w - 8f;
                // Jobs go through KlusDoen, not Actie, because they use another endpoint.
                if (Knop(ref rechts, ry + 4f, T("doen"), k.kan))
                    KlusDoen(k.id);
                ry = Regel(ry + 4f, 12f, rechts - 16f, k.naam + "  <color=#c9a24f>· " + k.loopbaan + "</color>", Stijl.KopRegel);
                ry = Regel(ry, 12f, w - 24f, T("fam_regel", k.kans, Opmaak.Geld(k.buit),
                    "<color=#e3c27a>" + Opmaak.Geld(k.bonus) + "</color>", Duur(k.duur)));
                if (!k.kan && !string.IsNullOrEmpty(k.reden))
                    ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + k.reden + "</color>");
                Stijl.Vlak(new Rect(8f, ry + 2f, w - 16f, 1f), new Color(1f, 1f, 1f, 0.05f));
                ry = Mathf.Max(ry, start + 40f) + 6f;
            }
            return ry + 6f;
        }

        private void KlusDoen(string id)
        {
            // Starts a family job with its id URL-escaped. The reply carries no imperium data, so
            // on success it only clears the busy flag, calls Vernieuwen and closes the window.
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<Leeg>("/api/klussen/" + Uri.EscapeDataString(id), null, _ =>
            {
                _bezig = false;
                Vernieuwen?.Invoke();
                Open = false;
            }, Fout));
        }

        private float TekenStraat(float ry, float w)
        {
            // Street tab: the family's offer, family work, and the people nearby.
            var r = _data.ronsel;
            Stijl.SectieKop(ref ry, w, T("ronsel"));
            // No offer, or an empty status, shows the empty line.
            if (r == null || string.IsNullOrEmpty(r.status))
                Stijl.LeegRegel(ref ry, w, T("geen_ronsel"));
            else
            {
                ry = Regel(ry, 12f, w - 24f, "<color=#e3c27a>" + r.familie + "</color>", Stijl.KopRegel);
                ry = Regel(ry, 12f, w - 24f, "<i>" + r.tekst + "</i>");
                if (r.afdracht > 0)
                    ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + T("afdracht", r.afdracht) + "</color>");
                // An open offer shows yes and no. A member or partner can walk out; only a member
                // can buy out, enabled when cash covers the price.
                if (r.status == "aanbod")
                {
                    if (r.boos)
                        ry = Regel(ry, 12f, w - 24f, "<color=#c8553d>" + T("boos") + "</color>");
                    ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + T("geldig", Duur(r.geldig)) + "</color>");
                    float rechts = w - 8f;
                    // Buttons go right to left, so no sits to the right of yes.
                    if (Knop(ref rechts, ry + 4f, T("nee"))) Actie("/api/imperium/ronsel/nee");
                    if (Knop(ref rechts, ry + 4f, T("ja"))) Actie("/api/imperium/ronsel/ja");
                    ry += Aanraak.Tik(28f) + 10f;
                }
                else if (r.status == "lid" || r.status == "partner")
                {
                    float rechts = w - 8f;
                    if (Knop(ref rechts, ry + 4f, T("ruzie"))) Actie("/api/imperium/ronsel/ruzie");
                    if (r.status == "lid" && Knop(ref rechts, ry + 4f, T("afkopen", Opmaak.Geld(r.afkoop)), _data.geld >= r.afkoop))
                        Actie("/api/imperium/ronsel/afkopen");
                    ry += Aanraak.Tik(28f) + 10f;
                }
            }

            ry = TekenFamiliewerk(ry, w);

            Stijl.SectieKop(ref ry, w, T("npcs"));
            var npcs = _data.npcs ?? Array.Empty<Npc>();
            if (npcs.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen_npcs"));
            // Labels are translated once per frame. The posted path uses the untranslated key at
            // the same index.
            var acties = new List<string>();
            foreach (var a in Acties) acties.Add(T(a));
            for (int i = 0; i < npcs.Length; i++)
            {
                var n = npcs[i];
                float start = ry;
                ry = Regel(ry + 4f, 12f, w - 24f, n.naam + "  <color=#c9a24f>· " + n.soort_naam + "</color>", Stijl.KopRegel);
                string stand = n.status_naam + (string.IsNullOrEmpty(n.familie) ? "" : "  ·  " + n.familie);
                ry = Regel(ry, 12f, w - 24f, "<color=#9c9488>" + stand + "</color>");
                // Actions are offered only for people whose status is "vrij" and who are here.
                if (n.status == "vrij" && n.hier)
                {
                    int klik = Knoppen(12f, ref ry, w - 10f, acties);
                    if (klik >= 0) Actie("/api/imperium/npcs/" + n.id + "/" + Acties[klik]);
                }
                Stijl.Vlak(new Rect(8f, ry + 2f, w - 16f, 1f), new Color(1f, 1f, 1f, 0.05f));
                // Each person row is at least 40 high.
                ry = Mathf.Max(ry, start + 40f) + 6f;
            }
            return ry + 8f;
        }

        // ===== Vastgoed in eigen beheer

        private static string TV(string sleutel, params object[] waarden)
        {
            // Looks up rebuild texts for the current language; a missing key returns the key
            // itself. Values are formatted in only when given, and the text does not pass through
            // Opmaak.Tijdwoorden as it does in T.
            var tekst = Taal.Huidig == "nl" ? VgNl : VgEn;
            string t = tekst.TryGetValue(sleutel, out var x) ? x : sleutel;
            return waarden.Length != 0 ? string.Format(t, waarden) : t;
        }

        /// <summary>
        /// Gives the keys of one language, so the two rebuild dictionaries can be compared.
        /// </summary>
        public static IEnumerable<string> VastgoedSleutels(bool nl) { return (nl ? VgNl : VgEn).Keys; }

        /// <summary>Klapt het slopen open bij het eerste pand dat gesloopt kan worden.</summary>
        public void ToonSloop()
        {
            // Picks the first own pand that offers demolition. Does nothing when there is none or
            // no data is loaded.
            foreach (var p in _data?.panden ?? Array.Empty<Pand>())
                if (p.acties != null && Array.Exists(p.acties, a => a.id == "slopen"))
                { _vgSloop = p.id; return; }
        }

        private static string VgPad(Pand p, VgActie a)
        {
            // Demolition paths carry the target in doel; every other action uses its id as the
            // last part of the path.
            return a.id == "slopen"
                ? $"/api/imperium/panden/{p.id}/slopen/{a.doel}"
                : $"/api/imperium/panden/{p.id}/{a.id}";
        }

        /// <summary>Een open pand verbouwen: opwaarderen, doorverkopen, slopen.</summary>
        private float TekenVerbouw(float ry, float tx, float tb, float w, Pand p)
        {
            var feitjes = new List<string>();
            // Book value is shown only when it differs from the purchase price by more than one
            // fiftieth of it, using integer division. With aankoop 100000 the limit is 2000, so
            // boek 103000 is shown and 101500 is not.
            if (p.boek > 0 && p.aankoop > 0 && Math.Abs(p.boek - p.aankoop) > p.aankoop / 50)
                feitjes.Add(TV("papier", Opmaak.Geld(p.boek)));
            if (p.niveau > 0) feitjes.Add(TV("niveau", p.niveau));
            if (p.eenheden > 1) feitjes.Add(TV("eenheden", p.eenheden));
            if (feitjes.Count > 0)
                ry = Regel(ry, tx, tb, "<color=#9c9488>" + string.Join("  ·  ", feitjes) + "</color>");

            // A running job shows a bar up to 360 wide, filled by werk_deel clamped to 0..1, and
            // its description.
            if (!string.IsNullOrEmpty(p.werk))
            {
                ry += 3;
                Rect r = new Rect(tx, ry + 2, Mathf.Min(tb, 360f), 6f);
                Stijl.Vlak(r, new Color(1f, 1f, 1f, 0.07f));
                Stijl.Vlak(new Rect(r.x, r.y, r.width * Mathf.Clamp01(p.werk_deel), r.height), Stijl.Goud);
                ry += 12;
                ry = Regel(ry, tx, tb, "<color=#e3c27a>" + p.werk + "</color>");
            }
            if (p.acties == null || p.acties.Length == 0) return ry;
            ry += 4;
            GUI.Label(new Rect(tx, ry, tb, 18),
                "<size=11><color=#c9a24f>" + TV("verbouw") + "</color></size>", Stijl.KleinRegel);
            ry += 20;

            // Demolition choices are set apart; every other action is drawn as a row at once.
            var slopen = new List<VgActie>();
            foreach (var a in p.acties)
            {
                if (a.id == "slopen") { slopen.Add(a); continue; }
                ry = TekenVgRij(ry, tx, w, p, a);
            }
            if (slopen.Count == 0) return ry;

            // The toggle chip shows how many demolition choices there are. Clicking it opens this
            // pand's list and closes any other, or closes it.
            bool open = _vgSloop == p.id;
            string knop = open ? TV("slopen_dicht") : TV("slopen_open", slopen.Count);
            float hoog = Aanraak.Tik(26f);
            // Disabled while a post runs; enabled is reset right after.
            GUI.enabled = !_bezig;
            if (Stijl.ChipKnop(new Rect(tx, ry, Stijl.ChipBreedte(knop) + 12, hoog), knop, open))
                _vgSloop = open ? -1 : p.id;
            GUI.enabled = true;
            ry += hoog + 4;
            if (open)
                foreach (var a in slopen)
                    ry = TekenVgRij(ry, tx, w, p, a);
            return ry;
        }

        private float TekenVgRij(float ry, float tx, float w, Pand p, VgActie a)
        {
            // One action row: a button and its facts. Wide layouts make the button at least 190
            // wide so the text columns line up; narrow ones size it to its name and put the facts
            // below.
            float hoog = Aanraak.Tik(26f);
            bool smal = Smal(w);
            float breedte = smal ? Stijl.ChipBreedte(a.naam) + 12
                : Mathf.Max(190f, Stijl.ChipBreedte(a.naam) + 12);
            // Actions that are not possible are disabled but still show why.
            GUI.enabled = a.kan && !_bezig;
            if (GUI.Button(new Rect(tx, ry, breedte, hoog), a.naam, Stijl.Chip))
                Actie(VgPad(p, a));
            GUI.enabled = true;
            var feitjes = new List<string>();
            // Bij doorverkopen is het kosten de prijs en geen kostenpost.
            if (a.kosten > 0 && a.id != "doorverkopen")
                feitjes.Add("<color=#e3c27a>" + Opmaak.Geld(a.kosten) + "</color>");
            if (!string.IsNullOrEmpty(a.uur_tekst)) feitjes.Add(a.uur_tekst);
            if (!string.IsNullOrEmpty(a.effect)) feitjes.Add("<color=#7fa66a>" + a.effect + "</color>");
            string uitleg = string.Join("  ·  ", feitjes);
            // A refusal reason takes precedence over the let_op note. Only one of them is shown,
            // on a second line.
            string neg = !a.kan && !string.IsNullOrEmpty(a.reden) ? "<color=#c8553d>" + a.reden + "</color>"
                : (!string.IsNullOrEmpty(a.let_op) ? "<color=#9c9488>" + a.let_op + "</color>" : "");
            // Smal: eigen regel onder de knop; breed: naast de knop zodat
            // alles op een rij past.
            float bx, bb, by;
            if (smal) { bx = tx; bb = w - tx - 10f; by = ry + hoog + 2; }
            else { bx = tx + breedte + 10f; bb = w - bx - 10f; by = ry + Mathf.Max(0, (hoog - 18f) / 2f); }
            string alles = string.IsNullOrEmpty(neg) ? uitleg : uitleg + "\n" + neg;
            float h = Mathf.Max(18f, Stijl.Hoogte(alles, Stijl.Klein, bb));
            GUI.Label(new Rect(bx, by, bb, h), alles, Stijl.Klein);
            // The row ends below the button or the text, whichever is lower, plus 5.
            return Mathf.Max(ry + hoog, by + h) + 5;
        }

        private bool ZwartKnop(ref float rechts, float y, TeKoop k)
        {
            // The off-books buy button exists only for new listings with a positive off-books
            // amount. It returns true whenever the button is shown, clicked or not, so callers
            // reserve a row for it.
            if (k.zwart <= 0 || !string.IsNullOrEmpty(k.vanaf)) return false;
            if (Knop(ref rechts, y, TV("zwart_knop", Opmaak.Geld(k.zwart)), k.kan_zwart))
                Actie($"/api/imperium/kopen/{k.soort}?zwart=true");
            return true;
        }

        private float ZwartRegel(float ry, float tx, float tb, TeKoop k)
        {
            // Same condition as ZwartKnop, so the explanation appears exactly when the button
            // does.
            if (k.zwart <= 0 || !string.IsNullOrEmpty(k.vanaf)) return ry;
            return Regel(ry, tx, tb, "<color=#9c9488>" + TV("zwart_regel",
                Opmaak.Geld(k.zwart), Opmaak.Geld(k.zwart_loon)) + "</color>");
        }

        private static string T(string sleutel)
        {
            // Main text lookup. It checks the main dictionary first, then the staff dictionary,
            // for the current language, and passes the first hit through Opmaak.Tijdwoorden. A
            // missing key returns the key itself.
            var t = Taal.Huidig == "nl" ? NlTeksten : EnTeksten;
            var p = Taal.Huidig == "nl" ? NlPersoneel : EnPersoneel;
            if (t.TryGetValue(sleutel, out var x) || p.TryGetValue(sleutel, out x)) return Opmaak.Tijdwoorden(x);
            return sleutel;
        }

        private static string T(string sleutel, params object[] waarden)
        {
            // This overload always formats, so the text must have a placeholder for each value.
            return string.Format(T(sleutel), waarden);
        }

        private static string Netto(long netto)
        {
            // A negative amount is formatted by its absolute value, and every "+" in the text
            // becomes a minus sign. -500 thus reads like 500 with the sign swapped.
            if (netto < 0) return "<color=#c8553d>" + T("winst", Opmaak.Geld(-netto)).Replace("+", "−") + "</color>";
            return "<color=#c9a24f>" + T("winst", Opmaak.Geld(netto)) + "</color>";
        }

        // Alle sleutels van de teksten.
        public static IEnumerable<string> Sleutels(bool nl)
        {
            // The keys of the main and staff dictionaries for one language, one after the other.
            return (nl ? NlTeksten : EnTeksten).Keys.Concat((nl ? NlPersoneel : EnPersoneel).Keys);
        }

        // ===== Bouwwerken

        private string _bwLand = "";
        /// <summary>
        /// Projects tab state. A loading flag prevents overlapping loads; the cached answer has its
        /// load time, and _bwOpen holds the one kind whose sites are unfolded.
        /// </summary>
        private bool _bwLaden;
        private Imperiumscherm.BwAntwoord _bw;
        private float _bwOpgehaald = -100f;
        private string _bwOpen = "";

        private static string TB(string sleutel, params object[] waarden)
        {
            // Looks up project texts like TV does, but passes the found text through
            // Opmaak.Tijdwoorden.
            var tekst = Taal.Huidig == "nl" ? BwNl : BwEn;
            string t = tekst.TryGetValue(sleutel, out var x) ? Opmaak.Tijdwoorden(x) : sleutel;
            return waarden.Length != 0 ? string.Format(t, waarden) : t;
        }

        public static IEnumerable<string> BouwSleutels(bool nl) { return (nl ? BwNl : BwEn).Keys; }

        private void LaadBouwwerken(string land)
        {
            // Loads projects for a country, or without the land parameter when none is set. The
            // reply's land wins over the one asked for, so the server can pick the country.
            _bwLaden = true;
            _bwOpgehaald = Time.realtimeSinceStartup;
            string pad = "/api/bouwwerken" + (string.IsNullOrEmpty(land) ? "" : "?land=" + Uri.EscapeDataString(land));
            // Errors set the message and clear only the loading flag; _bezig is untouched.
            _start(_api.Get<Imperiumscherm.BwAntwoord>(pad, a => { _bwLaden = false; _bw = a; _bwLand = a?.land ?? land; },
                (c, t) => { _bwLaden = false; _melding = t; }));
        }

        private void Bouw(BwSoort s, BwPlek p)
        {
            // Posts a build for a kind at a site's district. The reply replaces the projects
            // answer, and Laad refreshes the main data as well.
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<Imperiumscherm.BwAntwoord>("/api/bouwwerken/" + s.soort + "?wijk=" + Uri.EscapeDataString(p.wijk), null, a =>
            {
                _bezig = false; _bw = a; _melding = a?.melding ?? "";
                Laad(); Vernieuwen?.Invoke();
            }, Fout));
        }

        public static string Procent(float waarde)
        {
            // Values of 10 and up are rounded to whole numbers; below that at most one decimal.
            // 12.6 gives "13", 2.5 gives "2.5" (or "2,5" in Dutch), and 3 gives "3".
            string s = waarde >= 10 ? Mathf.RoundToInt(waarde).ToString() : waarde.ToString("0.#", CultureInfo.InvariantCulture);
            return Taal.Huidig == "nl" ? s.Replace('.', ',') : s;
        }

        private float TekenBouwwerken(float ry, float w)
        {
            // The first view, and every view after 20 seconds, triggers a load unless one is
            // already running.
            if (_bw == null || Time.realtimeSinceStartup - _bwOpgehaald > Verversen)
                if (!_bwLaden) LaadBouwwerken(_bwLand);

            ry = Regel(ry, 12f, w - 24f, "<i><color=#9c9488>" + TB("intro") + "</color></i>") + 4;

            if (_bw == null) { Stijl.LeegRegel(ref ry, w, TB("laden")); return ry; }

            Stijl.SectieKop(ref ry, w, TB("projecten"));
            var bezig = _bw.projecten ?? Array.Empty<BwProject>();
            if (bezig.Length == 0) Stijl.LeegRegel(ref ry, w, TB("geen_projecten"));
            foreach (var p in bezig)
            {
                float start = ry;
                // A project row shows its image, name and place, then either a progress bar with
                // phase, time left and daily discovery chance, or an open line with that chance.
                // Rows are at least 52 high.
                BeeldBank.TekenOfLetter(new Rect(8f, ry + 4, 44f, 44f), BeeldBank.Pand(p.soort), p.naam, p.open);
                float tx = 62f;
                float breedtePand = w - tx - 10f;
                GUI.Label(new Rect(tx, ry + 2f, breedtePand, 22f),
                    Stijl.Afkappen(p.naam, Stijl.KopRegel, breedtePand), Stijl.KopRegel);
                ry += 24;
                ry = Regel(ry, tx, breedtePand, "<color=#9c9488>" + p.plaats + "</color>");

                if (!p.open)
                {
                    Rect balk = new Rect(tx, ry + 3, Mathf.Min(breedtePand, 360f), 8f);
                    Stijl.Vlak(balk, new Color(1, 1, 1, 0.07f));
                    Stijl.Vlak(new Rect(balk.x, balk.y, balk.width * Mathf.Clamp01(p.deel), balk.height),
                        p.stil ? Stijl.Rood : Stijl.Goud);
                    ry += 14;
                    ry = Regel(ry, tx, breedtePand, p.stil ? "<color=#c8553d>" + T("stil") + "</color>"
                        : TB("bouw", "<color=#e3c27a>" + p.fase_naam + "</color>", Duur(p.klaar_over), Procent(p.risico_dag)));
                }
                else
                    ry = Regel(ry, tx, breedtePand, "<color=#7fa66a>" + TB("open", Procent(p.risico_dag)) + "</color>");
                ry = Mathf.Max(ry, start + 52) + 6;
            }

            var landen = _bw.landen ?? Array.Empty<BwLand>();
            if (landen.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, TB("land").ToUpperInvariant());
                // gekozen falls back to 0 when the answer's country is not in the list.
                var lijst = new List<string>(); int gekozen = 0;
                for (int i = 0; i < landen.Length; i++) { lijst.Add(landen[i].naam); if (landen[i].id == _bw.land) gekozen = i; }
                int k = Knoppen(10f, ref ry, w - 10f, lijst, null, gekozen);
                // Choosing another country stores it and loads it at once.
                if (k >= 0 && k != gekozen) { _bwLand = landen[k].id; LaadBouwwerken(_bwLand); }
            }

            Stijl.SectieKop(ref ry, w, TB("bouwen_in", (_bw.land_naam ?? "").ToUpperInvariant()));
            if (_bw.wethouder) ry = Regel(ry, 12f, w - 24f, "<i>" + TB("wethouder") + "</i>") + 2;
            foreach (var s in _bw.soorten ?? Array.Empty<BwSoort>())
                ry = TekenBouwSoort(ry, w, s);
            return ry + 8;
        }

        private float TekenBouwSoort(float ry, float w, BwSoort s)
        {
            float start = ry;
            // An empty eis means the kind can be built. Otherwise it is faded and the requirement
            // is shown.
            bool veilig = string.IsNullOrEmpty(s.eis);
            Color vorige = GUI.color;
            GUI.color = new Color(1, 1, 1, veilig ? 1f : 0.55f);
            BeeldBank.TekenOfLetter(new Rect(8f, ry + 6, 48f, 48f), BeeldBank.Pand(s.soort), s.naam, false);
            GUI.color = vorige;

            const float x = 66f;
            float kolom = w - x - 10f;
            float rechts = w - 8f;
            // Only one kind at a time has its sites unfolded, and the toggle appears only when the
            // kind has sites.
            bool meer = _bwOpen == s.soort;
            var plekken = s.plekken ?? Array.Empty<BwPlek>();
            if (plekken.Length > 0 && Knop(ref rechts, ry + 6, meer ? TB("minder") : TB("meer"), true, true))
                _bwOpen = meer ? "" : s.soort;
            string titel = s.naam + (s.jij > 0 ? "  <color=#7fa66a>" + TB("jij", s.jij) + "</color>" : "");
            GUI.Label(new Rect(x, ry + 4, rechts - x - 4, 22), Stijl.Afkappen(titel, Stijl.KopRegel, rechts - x - 4), Stijl.KopRegel);
            ry += 28f;

            if (!veilig)
                ry = Regel(ry, x, kolom, "<color=#c8553d>" + (string.IsNullOrEmpty(s.eis) ? TB("vanaf", s.rank_naam) : s.eis) + "</color>");
            ry = Regel(ry, x, kolom, "<color=#9c9488>" + s.uitleg + "</color>");
            if (s.effecten != null && s.effecten.Length > 0)
                ry = Regel(ry, x, kolom, "<color=#c9a24f>" + string.Join("  ·  ", s.effecten) + "</color>");
            ry = Regel(ry, x, kolom, "<color=#9c9488>" + TB("waar", s.waar) + "</color>");
            if (plekken.Length == 0 && !string.IsNullOrEmpty(s.geen_plek))
                ry = Regel(ry, x, kolom, "<i><color=#9c9488>" + s.geen_plek + "</color></i>");

            if (meer)
                foreach (var p in plekken)
                {
                    ry += 4;
                    float start2 = ry;
                    float buiten = w - 8f;
                    // On wide layouts each site has its build button on the right, showing the
                    // first payment. On narrow layouts the button gets its own row below the site.
                    if (!Smal(w) && Knop(ref buiten, ry, TB("bouwen_knop", Opmaak.Geld(p.eerste)), p.kan))
                        Bouw(s, p);
                    float breedte = Smal(w) ? kolom : buiten - x - 4;
                    ry = Regel(ry, x, breedte, TB("plek", "<color=#e3c27a>" + p.naam + "</color>",
                        Opmaak.Geld(p.prijs), p.uur, p.risico_bouw));
                    if (!p.kan && !string.IsNullOrEmpty(p.reden))
                        ry = Regel(ry, x, breedte, "<color=#c8553d>" + p.reden + "</color>");
                    if (Smal(w))
                    {
                        float rij = w - 8f;
                        if (Knop(ref rij, ry + 2, TB("bouwen_knop", Opmaak.Geld(p.eerste)), p.kan)) Bouw(s, p);
                        ry += Aanraak.Tik(28f) + 4;
                    }
                    else ry = Mathf.Max(ry, start2 + Aanraak.Tik(28f));
                }

            Stijl.Vlak(new Rect(8f, ry + 4f, w - 16f, 1f), new Color(1f, 1f, 1f, 0.05f));
            // Rows are at least 62 high so the image and title fit.
            return Mathf.Max(ry, start + 62) + 10;
        }

        /// <summary>
        /// Project texts for each language, read through TB; both dictionaries should hold the same
        /// keys.
        /// </summary>
        private static readonly Dictionary<string, string> BwNl = new Dictionary<string, string>
        {
            { "tab", "Projecten" },
            { "intro", "Bouw waar niemand kijkt: in de jungle, aan een verlaten kust, onder de grens. Je hoeft er niet zelf te zijn." },
            { "projecten", "JOUW PROJECTEN" }, { "geen_projecten", "Nog niets in aanbouw." },
            { "bouwen_in", "BOUWEN IN {0}" }, { "land", "Land" },
            { "open", "Open  ·  kans gevonden {0}% per dag" },
            { "bouw", "{0}  ·  nog {1}  ·  kans gevonden {2}% per dag" },
            { "plek", "{0}  ·  {1}  ·  {2} u  ·  {3}% kans dat het tijdens de bouw uitlekt" },
            { "bouwen_knop", "Bouwen ({0} nu)" }, { "waar", "Waar: {0}" },
            { "vanaf", "Vanaf {0}" }, { "jij", "×{0} van jou" },
            { "wethouder", "Je wethouder hier versnelt de verkenning." },
            { "meer", "Plekken ›" }, { "minder", "Plekken ‹" }, { "laden", "Laden ..." },
        };
        private static readonly Dictionary<string, string> BwEn = new Dictionary<string, string>
        {
            { "tab", "Projects" },
            { "intro", "Build where nobody looks: in the jungle, on a deserted coast, under the border. You don't have to be there." },
            { "projecten", "YOUR PROJECTS" }, { "geen_projecten", "Nothing under construction yet." },
            { "bouwen_in", "BUILD IN {0}" }, { "land", "Country" },
            { "open", "Open  ·  chance of discovery {0}% a day" },
            { "bouw", "{0}  ·  {1} left  ·  chance of discovery {2}% a day" },
            { "plek", "{0}  ·  {1}  ·  {2} h  ·  {3}% chance it leaks during construction" },
            { "bouwen_knop", "Build ({0} now)" }, { "waar", "Where: {0}" },
            { "vanaf", "From {0}" }, { "jij", "×{0} yours" },
            { "wethouder", "Your alderman here speeds up the scouting." },
            { "meer", "Spots ›" }, { "minder", "Spots ‹" }, { "laden", "Loading ..." },
        };

        // ===== De Kavels-tab: grond kopen, aanvragen, bouwen

        private string _kvLand = "";
        /// <summary>
        /// Plots tab state: the id of the one plot whose build options are unfolded (-1 for none),
        /// a loading flag, and the cached answer with its load time.
        /// </summary>
        private int _kvOpen = -1;
        private bool _kvLaden;
        private Imperiumscherm.KvAntwoord _kv;
        private float _kvOpgehaald = -100f;
        private static string TK(string sleutel, params object[] waarden)
        {
            // Plot text lookup. A missing key shows as the key, and values are formatted in only
            // when given.
            var tekst = Taal.Huidig == "nl" ? KvNl : KvEn;
            string t = tekst.TryGetValue(sleutel, out var x) ? x : sleutel;
            return waarden.Length != 0 ? string.Format(t, waarden) : t;
        }

        public static IEnumerable<string> KavelSleutels(bool nl) { return (nl ? KvNl : KvEn).Keys; }

        public static Color Reputatiekleur(int score)
        {
            // Below 25 gives Stijl.Rood, below 45 Stijl.Grijs, below 60 Stijl.Goud, and 60 and up
            // Stijl.Groen. A score of 50 gets Stijl.Goud.
            if (score < 25) return Stijl.Rood;
            if (score < 45) return Stijl.Grijs;
            return score < 60 ? Stijl.Goud : Stijl.Groen;
        }

        /// <summary>Een drijfveer in kleur: rood als hij je kost, groen als hij helpt.</summary>
        public static string Drijfveer(KvDriver d)
        {
            // Negative points show a minus sign with the absolute value, so -7 reads "−7". Zero
            // and above get a plus.
            return d.punten < 0
                ? $"<color=#c8553d>−{-d.punten} {d.naam}</color>"
                : $"<color=#7fa66a>+{d.punten} {d.naam}</color>";
        }

        private void LaadKavels()
        {
            // Loads the plots answer and records when. Errors only clear the loading flag and set
            // the message.
            _kvLaden = true;
            _kvOpgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<KvAntwoord>("/api/kavels", a => { _kvLaden = false; _kv = a; },
                (c, t) => { _kvLaden = false; _melding = t; }));
        }

        private void KavelActie(string pad, bool ookPanden = false)
        {
            // Posts a plot action, one at a time like Actie, but the reply is a plots answer. With
            // ookPanden the main data is reloaded as well, as permit requests do.
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<KvAntwoord>(pad, null, a =>
            {
                _bezig = false; _kv = a; _melding = a?.melding ?? "";
                if (ookPanden) Laad();
                Vernieuwen?.Invoke();
            }, Fout));
        }

        private float TekenKavels(float ry, float w)
        {
            // Same lazy load and 20-second refresh as the projects tab.
            if (_kv == null || Time.realtimeSinceStartup - _kvOpgehaald > Verversen)
                if (!_kvLaden) LaadKavels();

            ry = Regel(ry, 12f, w - 24f, "<i><color=#9c9488>" + TK("intro") + "</color></i>") + 4;
            if (_kv == null) { Stijl.LeegRegel(ref ry, w, TK("laden")); return ry; }

            ry = TekenReputatie(ry, w, _kv.reputatie);

            Stijl.SectieKop(ref ry, w, TK("te_koop", (_kv.wijk_naam ?? "").ToUpperInvariant()));
            var lijst = _kv.te_koop ?? Array.Empty<KvTeKoop>();
            if (lijst.Length == 0) Stijl.LeegRegel(ref ry, w, TK("geen_te_koop"));
            foreach (var k in lijst)
                ry = TekenKavelTeKoop(ry, w, k);

            Stijl.SectieKop(ref ry, w, TK("mijn"));
            var mijn = _kv.mijn ?? Array.Empty<KvMijn>();
            if (mijn.Length == 0) Stijl.LeegRegel(ref ry, w, TK("geen_mijn"));
            foreach (var k in mijn)
                ry = TekenMijnKavel(ry, w, k);

            var sponsor = _kv.sponsor ?? Array.Empty<KvSponsor>();
            if (sponsor.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, TK("sponsor"));
                foreach (var s in sponsor)
                {
                    float start = ry;
                    float rechts = w - 8f;
                    if (Knop(ref rechts, ry, TK("sponsor_knop", Opmaak.Geld(s.kosten)), s.kan))
                        KavelActie("/api/kavels/sponsor/" + s.id);
                    ry = Regel(ry, 12, rechts - 16, TK("sponsor_regel", "<color=#e3c27a>" + s.naam + "</color>", s.punten));
                    if (!s.kan && !string.IsNullOrEmpty(s.reden))
                        ry = Regel(ry, 12, rechts - 16, "<color=#9c9488>" + s.reden + "</color>");
                    ry = Mathf.Max(ry, start + Aanraak.Tik(28f)) + 4;
                }
            }
            return ry + 8;
        }

        private float TekenReputatie(float ry, float w, Imperiumscherm.KvReputatie r)
        {
            if (r == null) return ry;
            Stijl.SectieKop(ref ry, w, TK("reputatie", (_kv.stad_naam ?? "").ToUpperInvariant()));

            ry = Regel(ry, 12, w - 24, TK("rep_regel", "<color=#e3c27a>" + r.stand_naam + "</color>", r.score), Stijl.Tekst);
            var balk = new Rect(12, ry + 3, Mathf.Min(w - 24, 420f), 10f);
            Stijl.Vlak(balk, new Color(1, 1, 1, 0.07f));
            // The bar is filled by score over 100, clamped, so a score of 73 fills 73%.
            Stijl.Vlak(new Rect(balk.x, balk.y, balk.width * Mathf.Clamp01(r.score / 100f), balk.height), Reputatiekleur(r.score));
            ry += 18;
            var d = new List<string>();
            // At most the first three drivers are shown.
            foreach (var z in r.drivers ?? Array.Empty<KvDriver>()) { if (d.Count == 3) break; d.Add(Drijfveer(z)); }
            if (d.Count > 0) ry = Regel(ry, 12, w - 24, string.Join("  ·  ", d));
            return ry + 6;
        }

        private float TekenKavelTeKoop(float ry, float w, KvTeKoop k)
        {
            float start = ry;
            Color gewoon = GUI.color;
            // Plots taken by someone else are faded; the player's own stay at full strength.
            GUI.color = new Color(1, 1, 1, (k.bezet && !k.van_jou) ? 0.5f : 1f);
            BeeldBank.TekenOfLetter(new Rect(8f, ry + 4, 44f, 44f), BeeldBank.Bouw("perceel"), k.maat_naam, false);
            GUI.color = gewoon;
            const float x = 62f;
            float rechts = w - 8f;
            bool smal = Smal(w);
            string knop = TK("kopen", Opmaak.Geld(k.prijs));
            // Free plots only; on narrow layouts the same button moves below the text.
            if (!k.bezet && !smal && Knop(ref rechts, ry + 4, knop, k.kan))
                KavelActie("/api/kavels/kopen/" + k.nr);
            float kolom = rechts - x - 4;
            string wat = TK("kavel", k.maat_naam, k.m2, k.bestemming_naam) +
                (k.voorrang ? "  <color=#c9a24f>" + TK("gemeente") + "</color>" : "") +
                (k.van_jou ? "  <color=#7fa66a>" + TK("van_jou") + "</color>" : k.bezet ? "  <color=#9c9488>" + TK("verkocht") + "</color>" : "");
            GUI.Label(new Rect(x, ry + 2, kolom, 22), Stijl.Afkappen(wat, Stijl.KopRegel, kolom), Stijl.KopRegel);
            ry += 24;
            // A personal price that differs from the base price is shown, in one colour when lower
            // and another when higher.
            if (!k.bezet && k.prijs != k.prijs_basis)
                ry = Regel(ry, x, kolom, "<color=" + (k.prijs < k.prijs_basis ? "#7fa66a>" : "#c8553d>") + TK("prijs", Opmaak.Geld(k.prijs), Opmaak.Geld(k.prijs_basis)) + "</color>");
            if (!string.IsNullOrEmpty(k.past))
                ry = Regel(ry, x, kolom, "<color=#9c9488>" + TK("past", k.past) + "</color>");
            if (!k.bezet && !k.kan && !string.IsNullOrEmpty(k.reden))
                ry = Regel(ry, x, kolom, "<color=#c8553d>" + k.reden + "</color>");
            if (!k.bezet && smal)
            {
                float rij = w - 8f;
                if (Knop(ref rij, ry + 2, knop, k.kan)) KavelActie("/api/kavels/kopen/" + k.nr);
                ry += Aanraak.Tik(28f) + 4;
            }
            return Mathf.Max(ry, start + 52) + 6;
        }

        private float TekenMijnKavel(float ry, float w, KvMijn k)
        {
            float start = ry;
            BeeldBank.TekenOfLetter(new Rect(8f, ry + 4, 44f, 44f), BeeldBank.Bouw("perceel"), k.maat_naam, true);
            const float x = 62f;
            float rechts = w - 8f;
            // An application is running when aanvraag has a kind. While it runs, neither the build
            // toggle nor the sell button is shown.
            bool run = k.aanvraag != null && !string.IsNullOrEmpty(k.aanvraag.soort);
            bool aan = _kvOpen == k.id;
            // Toggles this plot's build options, closing those of any other plot.
            if (!run && Knop(ref rechts, ry + 4, aan ? TK("dicht") : TK("bouwen"), true, true)) _kvOpen = aan ? -1 : k.id;
            if (!run && Knop(ref rechts, ry + 4, TK("verkopen", Opmaak.Geld(k.verkoop)), true, true)) KavelActie($"/api/kavels/{k.id}/verkopen");
            float kolom = rechts - x - 4;
            string wat = TK("kavel", k.maat_naam, k.m2, k.bestemming_naam);
            GUI.Label(new Rect(x, ry + 2, kolom, 22), Stijl.Afkappen(wat, Stijl.KopRegel, kolom), Stijl.KopRegel);
            ry += 24;

            float kol = w - x - 10f;
            ry = Regel(ry, x, kol, "<color=#9c9488>" + k.plaats + "</color>");
            ry = Regel(ry, x, kol, TK("waarde", Opmaak.Geld(k.waarde), Opmaak.Geld(k.aankoop), Opmaak.Geld(k.belasting_dag)));

            // A running application shows a progress bar, time left and chance. Without one, a
            // refused plot shows how long until it can apply again.
            if (run)
            {
                var a = k.aanvraag;
                Rect balk = new Rect(x, ry + 3, Mathf.Min(kol, 360f), 8f);
                Stijl.Vlak(balk, new Color(1, 1, 1, 0.07f));
                Stijl.Vlak(new Rect(balk.x, balk.y, balk.width * Mathf.Clamp01(a.deel), balk.height), Stijl.Goud);
                ry += 14;
                ry = Regel(ry, x, kol, TK("aanvraag", "<color=#e3c27a>" + a.naam + "</color>", Duur(a.klaar_over), a.kans) + (a.omkopen ? "  ·  <i>" + TK("envelop_mee") + "</i>" : ""));
            }
            else if (k.wacht_over > 0)
                ry = Regel(ry, x, kol, "<color=#c8553d>" + TK("wacht", Duur(k.wacht_over)) + "</color>");

            // The build options appear only when unfolded and with no application running.
            if (aan && !run)
            {
                var hulp = new List<string>();
                if (k.wethouder) hulp.Add(TK("wethouder"));
                if (k.ambtenaar) hulp.Add(TK("ambtenaar"));
                if (hulp.Count > 0)
                    ry = Regel(ry, x, kol, "<i><color=#c9a24f>" + TK("hulp", string.Join(", ", hulp)) + "</color></i>");
                var opties = k.opties ?? Array.Empty<KvOptie>();
                if (opties.Length == 0) ry = Regel(ry, x, kol, "<i><color=#9c9488>" + TK("geen_opties") + "</color></i>");
                foreach (var o in opties)
                    ry = TekenKavelOptie(ry, w, x, k, o);
            }
            Stijl.Vlak(new Rect(8f, ry + 4f, w - 16f, 1f), new Color(1f, 1f, 1f, 0.05f));
            return Mathf.Max(ry, start + 52) + 10;
        }

        /// <summary>Eén bouwoptie op een kavel; onder 660 staan de knoppen op een eigen regel.</summary>
        private float TekenKavelOptie(float ry, float w, float tx, KvMijn k, KvOptie o)
        {
            ry += 6;
            float start = ry;
            bool smal = Smal(w);
            float rechts = w - 8f;
            // The envelope route needs both the plot's permission to bribe and a positive bribe
            // for this option.
            bool envelop = k.omkopen_kan && o.omkoop > 0;
            if (!smal)
            {
                if (envelop && Knop(ref rechts, ry, TK("envelop", Opmaak.Geld(o.omkoop)), o.kan_omkoop))
                    KavelActie($"/api/kavels/{k.id}/vergunning/{o.soort}?omkopen=true", true);
                if (Knop(ref rechts, ry, TK("aanvragen"), o.kan))
                    KavelActie($"/api/kavels/{k.id}/vergunning/{o.soort}", true);
            }
            // On wide layouts the text column ends at the buttons; it then loses 34 for the small
            // icon.
            float kolom = (smal ? w - 10f : rechts - 4f) - tx;
            BeeldBank.TekenOfLetter(new Rect(tx, ry + 2, 28, 28), BeeldBank.Pand(o.soort), o.naam, false);
            float tekst = tx + 34f;
            kolom -= 34f;
            ry = Regel(ry, tekst, kolom, TK("optie", "<color=#e3c27a>" + o.naam + "</color>", Opmaak.Geld(o.bouw_totaal), o.bouw_uur));
            ry = Regel(ry, tekst, kolom, TK("vergunning", o.kans, o.uur, Opmaak.Geld(o.leges)));
            if (envelop)
                ry = Regel(ry, tekst, kolom, "<color=#9c9488>" + TK("envelop_regel", o.kans_omkoop, o.uur_omkoop, o.ontdek) + "</color>");
            if (o.inspectie > 0)
                ry = Regel(ry, tekst, kolom, "<color=#c8553d>" + TK("inspectie", o.inspectie) + "</color>");
            if (!o.kan && !string.IsNullOrEmpty(o.reden))
                ry = Regel(ry, tekst, kolom, "<color=#c8553d>" + o.reden + "</color>");
            if (smal)
            {
                float r2 = w - 8f;
                if (envelop && Knop(ref r2, ry + 2, TK("envelop", Opmaak.Geld(o.omkoop)), o.kan_omkoop))
                    KavelActie($"/api/kavels/{k.id}/vergunning/{o.soort}?omkopen=true", true);
                if (Knop(ref r2, ry + 2, TK("aanvragen"), o.kan))
                    KavelActie($"/api/kavels/{k.id}/vergunning/{o.soort}", true);
                ry += Aanraak.Tik(28f) + 4;
            }
            else ry = Mathf.Max(ry, start + Aanraak.Tik(28f));
            return ry;
        }

        /// <summary>
        /// Plot texts for each language, read through TK.
        /// </summary>
        private static readonly Dictionary<string, string> KvNl = new Dictionary<string, string>
        {
            { "tab", "Kavels" },
            { "intro", "Lege grond: koop, wacht of bouw. Wie de gemeente vertrouwt, krijgt de mooiste prijs en sneller een vergunning." },
            { "reputatie", "JE NAAM BIJ DE GEMEENTE VAN {0}" }, { "rep_regel", "{0}  ·  {1}/100" },
            { "te_koop", "KAVELS IN {0}" }, { "geen_te_koop", "Geen lege grond in deze wijk." },
            { "kavel", "{0}  ·  {1} m²  ·  {2}" },
            { "gemeente", "gemeentekavel" }, { "verkocht", "Verkocht" }, { "van_jou", "Van jou" },
            { "kopen", "Kopen {0}" }, { "past", "Past: {0}" }, { "prijs", "Voor jou {0} (normaal {1})" },
            { "mijn", "JOUW KAVELS" }, { "geen_mijn", "Nog geen grond. Koop een kavel en bouw wat jij wilt." },
            { "waarde", "Waarde {0}  ·  gekocht {1}  ·  belasting {2} per dag" },
            { "verkopen", "Verkopen {0}" }, { "bouwen", "Bouwen ›" }, { "dicht", "Bouwen ‹" },
            { "aanvraag", "Vergunning {0}: nog {1}  ·  kans {2}%" }, { "envelop_mee", "met envelop" },
            { "wacht", "Geweigerd. Opnieuw aanvragen over {0}." },
            { "optie", "{0}  ·  bouw {1} in {2} u" },
            { "vergunning", "Vergunning: {0}% kans  ·  {1} u  ·  leges {2}" },
            { "aanvragen", "Aanvragen" }, { "envelop", "Envelop {0}" },
            { "envelop_regel", "Met envelop: {0}% kans  ·  {1} u  ·  {2}% kans dat het uitlekt" },
            { "inspectie", "{0}% kans op een inspectie" },
            { "hulp", "Hulp: {0}" }, { "wethouder", "wethouder" }, { "ambtenaar", "ambtenaar" },
            { "geen_opties", "Niets dat hier op past." },
            { "sponsor", "STEUN DE STAD" }, { "sponsor_regel", "{0}  ·  +{1} reputatie" },
            { "sponsor_knop", "Steunen {0}" }, { "laden", "Laden ..." },
        };
        private static readonly Dictionary<string, string> KvEn = new Dictionary<string, string>
        {
            { "tab", "Plots" },
            { "intro", "Empty land: buy, wait or build. Whoever the city trusts gets the best price and a faster permit." },
            { "reputatie", "YOUR NAME WITH THE CITY OF {0}" }, { "rep_regel", "{0}  ·  {1}/100" },
            { "te_koop", "PLOTS IN {0}" }, { "geen_te_koop", "No empty land in this neighbourhood." },
            { "kavel", "{0}  ·  {1} m²  ·  {2}" },
            { "gemeente", "council plot" }, { "verkocht", "Sold" }, { "van_jou", "Yours" },
            { "kopen", "Buy {0}" }, { "past", "Fits: {0}" }, { "prijs", "For you {0} (normally {1})" },
            { "mijn", "YOUR PLOTS" }, { "geen_mijn", "No land yet. Buy a plot and build what you want." },
            { "waarde", "Value {0}  ·  bought {1}  ·  tax {2} a day" },
            { "verkopen", "Sell {0}" }, { "bouwen", "Build ›" }, { "dicht", "Build ‹" },
            { "aanvraag", "Permit {0}: {1} left  ·  {2}% chance" }, { "envelop_mee", "with envelope" },
            { "wacht", "Refused. Apply again in {0}." },
            { "optie", "{0}  ·  build {1} in {2} h" },
            { "vergunning", "Permit: {0}% chance  ·  {1} h  ·  fees {2}" },
            { "aanvragen", "Apply" }, { "envelop", "Envelope {0}" },
            { "envelop_regel", "With envelope: {0}% chance  ·  {1} h  ·  {2}% chance it leaks" },
            { "inspectie", "{0}% chance of an inspection" },
            { "hulp", "Help: {0}" }, { "wethouder", "alderman" }, { "ambtenaar", "official" },
            { "geen_opties", "Nothing fits here." },
            { "sponsor", "SUPPORT THE CITY" }, { "sponsor_regel", "{0}  ·  +{1} standing" },
            { "sponsor_knop", "Support {0}" }, { "laden", "Loading ..." },
        };
        /// <summary>
        /// Staff and leadership texts. T searches these after the main texts, and Sleutels includes
        /// them.
        /// </summary>
        private static readonly Dictionary<string, string> NlPersoneel = new Dictionary<string, string>
        {
            { "leiding", "LEIDING" },
            { "toezicht", "Toezicht {0}%: {1} man, {2} houd je zelf in de gaten." },
            { "toezicht_los", "Wie zonder leiding werkt, doet minder. Neem een {0} (tot {1} man) of {2} (tot {3} man) aan." },
            { "leider_regel", "{0}  ·  stuurt {1}/{2} man  ·  leiding {3}  ·  loon {4}" },
            { "alle", "Alle panden" }, { "budget", "Budget" }, { "geen_budget", "Geen grens" },
            { "tot", "tot {0}" },
            { "bij_kop", "BIJVERDIENEN" }, { "bij_uit", "Netjes" }, { "bij_aan", "Mag bijverdienen" },
            { "bij_regel", "{0} ritselaar(s)  ·  ±{1} cash %PR%  ·  meer hitte en kans op een inval" },
            { "bij_geen", "Geen ritselaars in dienst. Wie dat is, staat bij de kandidaten." },
            { "skill_regel", "{0}  ·  {1} {2}  ·  loyaliteit {3}  ·  loon {4}" },
            { "vanaf", "vanaf {0}" },
            { "man", "{0}–{1} man" }, { "man_een", "{0} man" }, { "netto_vol", "vol bezet {0} netto %PR%" },
            { "dekt", "{0} {1}  ·  dekt {2}/{3}" },
            { "dekt_geen", "Geen {0}: dit pand verdient minder." },
            { "kies_leider", "Neem bij een pand een coördinator of manager aan: hij vult gaten en vervangt slechte mensen." },
            { "bezet_regel", "Personeel {0}/{1} (minstens {2})" }
        };
        private static readonly Dictionary<string, string> EnPersoneel = new Dictionary<string, string>
        {
            { "leiding", "MANAGEMENT" },
            { "toezicht", "Oversight {0}%: {1} staff, you watch {2} yourself." },
            { "toezicht_los", "Staff without a boss slack off. Hire a {0} (up to {1}) or {2} (up to {3})." },
            { "leider_regel", "{0}  ·  runs {1}/{2} staff  ·  management {3}  ·  wage {4}" },
            { "alle", "All properties" }, { "budget", "Budget" }, { "geen_budget", "No limit" },
            { "tot", "up to {0}" },
            { "bij_kop", "SIDE DEALING" }, { "bij_uit", "Clean" }, { "bij_aan", "May deal on the side" },
            { "bij_regel", "{0} hustler(s)  ·  ±{1} cash %PR%  ·  more heat and a chance of a raid" },
            { "bij_geen", "No hustlers on staff. The candidates list shows who is one." },
            { "skill_regel", "{0}  ·  {1} {2}  ·  loyalty {3}  ·  wage {4}" },
            { "vanaf", "from {0}" },
            { "man", "{0}–{1} staff" }, { "man_een", "{0} staff" }, { "netto_vol", "fully staffed {0} net %PR%" },
            { "dekt", "{0} {1}  ·  covers {2}/{3}" },
            { "dekt_geen", "No {0}: this property earns less." },
            { "kies_leider", "Hire a coordinator or manager at a property: he fills gaps and replaces weak staff." },
            { "bezet_regel", "Staff {0}/{1} (at least {2})" }
        };
        /// <summary>
        /// Rebuild, demolition and off-books texts, read through TV.
        /// </summary>
        private static readonly Dictionary<string, string> VgNl = new Dictionary<string, string>
        {
            { "verbouw", "VERBOUWEN EN DOORVERKOPEN" },
            { "slopen_open", "Slopen en nieuw bouwen ({0}) ›" }, { "slopen_dicht", "Slopen ‹" },
            { "zwart_knop", "Kopen, {0} zwart" },
            { "zwart_regel", "Via je notaris kan {0} onder tafel (zijn loon {1})." },
            { "papier", "Op papier {0}" }, { "niveau", "gerenoveerd {0}/3" }, { "eenheden", "{0} appartementen" }
        };
        private static readonly Dictionary<string, string> VgEn = new Dictionary<string, string>
        {
            { "verbouw", "REBUILD AND RESELL" },
            { "slopen_open", "Demolish and rebuild ({0}) ›" }, { "slopen_dicht", "Demolish ‹" },
            { "zwart_knop", "Buy, {0} off the books" },
            { "zwart_regel", "Through your notary {0} can go under the table (his cut {1})." },
            { "papier", "On paper {0}" }, { "niveau", "renovated {0}/3" }, { "eenheden", "{0} apartments" }
        };
        /// <summary>
        /// Main texts, read through T. The {n} placeholders are filled by the T overload that takes
        /// values.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            { "titel", "Imperium" }, { "sluiten", "Sluiten" }, { "laden", "Laden ..." },
            { "motto", "Begin klein. Laat anderen het werk doen. Blijf zelf onzichtbaar." },
            { "tab_panden", "Panden" }, { "tab_personeel", "Personeel" }, { "tab_organisatie", "Organisatie" }, { "tab_straat", "Straat" },
            { "geld", "Cash {0}  ·  wit {1}" },
            { "mijn", "JOUW PANDEN" }, { "geen", "Nog geen panden. Koop er een in je wijk, of bouw er een." },
            { "koop", "TE KOOP IN {0}" }, { "kopen", "Kopen {0}" }, { "bouwen", "Bouwen {0} · {1} u" },
            { "vrij", "{0} vrij  ·  omzet ±{1}  ·  {2}" }, { "wassen", "witwassen tot {0} per dag" },
            { "wethouder", "je wethouder versnelt de vergunning" },
            { "in_aanbouw", "{0}  ·  nog {1}" },
            { "stil", "Ligt stil: geen geld voor de volgende fase" },
            { "fase", "Fase {0} van {1}" },
            { "winst", "+{0} netto" }, { "regel_open", "Omzet {0}  ·  loon {1}  ·  onderhoud −{3} %PR%  ·  bezetting {2}%" },
            { "onderhoud", "onderhoud −{0} %PR%" }, { "achterstand", "Onderhoud niet betaald: draait op {0}%" },
            { "aantal", "×{0} · nog {1} te koop" },
            { "netjes", "Netjes" }, { "achterin", "ACHTERIN" },
            { "zwart", "+{0} cash %PR%" }, { "gasten", "Foute gasten: {0}" }, { "wit", "wit" }, { "cash", "cash" },
            { "kies_pand", "Kies een pand" },
            { "geen_personeel_nodig", "Hier hoeft niemand te werken." },
            { "staf", "WIE ER WERKT" }, { "geen_staf", "Niemand. Zonder personeel geen omzet." },
            { "regel_staf", "{0}  ·  vaardigheid {1}  ·  loyaliteit {2}  ·  loon {3}" },
            { "ontslaan", "Ontslaan" },
            { "nodig", "Nodig: {0}" },
            { "kandidaten", "WIE ER WIL WERKEN" }, { "aannemen", "Aannemen" },
            { "nieuwe_ronde", "Nieuwe mensen over {0}." },
            { "manager", "Een goede manager laat het pand zichzelf draaien." },
            { "holding", "DE HOLDING (LEGAAL)" }, { "familie", "DE FAMILIE (CRIMINEEL)" },
            { "geen_rollen", "Nog niemand." }, { "rol_geven", "ROL GEVEN" },
            { "geen_kandidaten", "Neem eerst mensen in dienst, of maak vrienden en een clan." },
            { "weg", "Intrekken" },
            { "opdrachten", "OPDRACHTEN" }, { "geen_opdrachten", "Geen opdrachten. Laat je mensen het werk doen." },
            { "nieuwe_opdracht", "NIEUWE OPDRACHT" }, { "wie", "Wie" }, { "waar", "Waar" }, { "wat", "Wat" },
            { "geven", "Geven" }, { "stoppen", "Stoppen" },
            { "regel_opdracht", "{0} gelukt  ·  {1} mislukt  ·  {2} opgebracht" },
            { "voor_anderen", "VOOR ANDEREN" }, { "bij", "{0} bij {1}" }, { "mag", "Mag: {0}" },
            { "npcs", "IN DE BUURT" }, { "geen_npcs", "Niemand van betekenis in deze straat." },
            { "praten", "Praten" }, { "zaken", "Zaken" }, { "ronselen", "Ronselen" },
            { "beroven", "Beroven" }, { "wegjagen", "Wegjagen" },
            { "ronsel", "EEN AANBOD" }, { "ja", "Ja" }, { "nee", "Nee" },
            { "afkopen", "Afkopen ({0})" }, { "ruzie", "Met ruzie weg" },
            { "afdracht", "Afdracht {0}% van je zwarte opbrengst." },
            { "boos", "Ze nemen een nee niet licht op." },
            { "geldig", "Het aanbod geldt nog {0}." },
            { "geen_ronsel", "Geen familie die iets van je wil. Nog niet." },
            { "uur", "{0} uur" }, { "dagen", "{0} dagen" }, { "min", "{0} min" },
            { "hypotheek_knop", "Hypotheek ({0} eigen geld)" },
            { "huur", "huur {0} %PR%" },
            { "waarde", "Waarde {0}  ·  gekocht voor {1} ({2})" },
            { "waarde_kort", "Waarde {0}" },
            { "schuld", "Hypotheek {0}  ·  rente {1} %PR%" },
            { "achterstand_hyp", "Achterstand: {0}. Na {1} veilt de bank het." },
            { "aflossen", "Aflossen" }, { "verkopen", "Verkopen {0}" },
            { "elders", "ELDERS" }, { "index", "index {0}" },
            { "kas", "In de kas: {0}" }, { "kas_leeg", "Kas leeg" },
            { "wegzetten", "+{0} in de kas" }, { "ophalen", "Kas ophalen" },
            { "wassen_voor", "WITWASSEN VOOR {0}" },
            { "wassen_regel", "Zijn cash: {0}  ·  jouw deel: {1}% van wat er wit uitkomt" },
            { "wassen_knop", "{0}: {1}" }, { "geen_kanalen", "Geen kanaal met ruimte. Probeer het over een paar uur." },
            { "regel_geld", "Samen {0}" },
            { "familiewerk", "WERK VAN DE FAMILIE" }, { "doen", "Doen" },
            { "fam_regel", "Kans {0}%  ·  buit {1} + {2} van de familie  ·  {3}" },
        };

        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            { "titel", "Empire" }, { "sluiten", "Close" }, { "laden", "Loading ..." },
            { "motto", "Start small. Let others do the work. Stay invisible yourself." },
            { "tab_panden", "Property" }, { "tab_personeel", "Staff" }, { "tab_organisatie", "Organisation" }, { "tab_straat", "Street" },
            { "geld", "Cash {0}  ·  clean {1}" },
            { "mijn", "YOUR PROPERTY" }, { "geen", "No property yet. Buy one in your district, or build one." },
            { "koop", "FOR SALE IN {0}" }, { "kopen", "Buy {0}" }, { "bouwen", "Build {0} · {1} h" },
            { "vrij", "{0} free  ·  turnover ±{1}  ·  {2}" }, { "wassen", "launders up to {0} a day" },
            { "wethouder", "your alderman speeds up the permit" },
            { "in_aanbouw", "{0}  ·  {1} left" },
            { "stil", "Stalled: no money for the next phase" },
            { "fase", "Phase {0} of {1}" },
            { "winst", "+{0} net" }, { "regel_open", "Turnover {0}  ·  wages {1}  ·  upkeep −{3} %PR%  ·  staffed {2}%" },
            { "onderhoud", "upkeep −{0} %PR%" }, { "achterstand", "Upkeep not paid: running at {0}%" },
            { "aantal", "×{0} · {1} left for sale" },
            { "netjes", "Clean" }, { "achterin", "IN THE BACK" },
            { "zwart", "+{0} cash %PR%" }, { "gasten", "Shady guests: {0}" }, { "wit", "clean" }, { "cash", "cash" },
            { "kies_pand", "Pick a property" },
            { "geen_personeel_nodig", "Nobody needs to work here." },
            { "staf", "WHO WORKS HERE" }, { "geen_staf", "Nobody. No staff, no turnover." },
            { "regel_staf", "{0}  ·  skill {1}  ·  loyalty {2}  ·  wage {3}" },
            { "ontslaan", "Fire" },
            { "nodig", "Needed: {0}" },
            { "kandidaten", "WHO WANTS TO WORK" }, { "aannemen", "Hire" },
            { "nieuwe_ronde", "New people in {0}." },
            { "manager", "A good manager makes the place run itself." },
            { "holding", "THE HOLDING (LEGAL)" }, { "familie", "THE FAMILY (CRIMINAL)" },
            { "geen_rollen", "Nobody yet." }, { "rol_geven", "GIVE A ROLE" },
            { "geen_kandidaten", "Hire people first, or make friends and a clan." },
            { "weg", "Withdraw" },
            { "opdrachten", "ORDERS" }, { "geen_opdrachten", "No orders. Let your people do the work." },
            { "nieuwe_opdracht", "NEW ORDER" }, { "wie", "Who" }, { "waar", "Where" }, { "wat", "What" },
            { "geven", "Give" }, { "stoppen", "Stop" },
            { "regel_opdracht", "{0} done  ·  {1} failed  ·  {2} earned" },
            { "voor_anderen", "FOR OTHERS" }, { "bij", "{0} for {1}" }, { "mag", "May: {0}" },
            { "npcs", "AROUND HERE" }, { "geen_npcs", "Nobody of note on this street." },
            { "praten", "Talk" }, { "zaken", "Deal" }, { "ronselen", "Recruit" },
            { "beroven", "Rob" }, { "wegjagen", "Chase off" },
            { "ronsel", "AN OFFER" }, { "ja", "Yes" }, { "nee", "No" },
            { "afkopen", "Buy out ({0})" }, { "ruzie", "Walk out" },
            { "afdracht", "A cut of {0}% of your dirty income." },
            { "boos", "They won't take a no lightly." },
            { "geldig", "The offer stands for {0}." },
            { "geen_ronsel", "No family wants anything from you. Not yet." },
            { "uur", "{0} h" }, { "dagen", "{0} days" }, { "min", "{0} min" },
            { "hypotheek_knop", "Mortgage ({0} down)" },
            { "huur", "rent {0} %PR%" },
            { "waarde", "Worth {0}  ·  bought for {1} ({2})" },
            { "waarde_kort", "Worth {0}" },
            { "schuld", "Mortgage {0}  ·  interest {1} %PR%" },
            { "achterstand_hyp", "Behind: {0}. After {1} the bank auctions it." },
            { "aflossen", "Pay off" }, { "verkopen", "Sell {0}" },
            { "elders", "ELSEWHERE" }, { "index", "index {0}" },
            { "kas", "In the cash box: {0}" }, { "kas_leeg", "Cash box empty" },
            { "wegzetten", "+{0} into the box" }, { "ophalen", "Empty the box" },
            { "wassen_voor", "LAUNDER FOR {0}" },
            { "wassen_regel", "His cash: {0}  ·  your cut: {1}% of what comes out clean" },
            { "wassen_knop", "{0}: {1}" }, { "geen_kanalen", "No channel with room left. Try again in a few hours." },
            { "regel_geld", "Total {0}" },
            { "familiewerk", "WORK FROM THE FAMILY" }, { "doen", "Do it" },
            { "fam_regel", "Chance {0}%  ·  take {1} + {2} from the family  ·  {3}" },
        };
        /// <summary>
        /// Action ids for people nearby. Each is both a text key and the last part of the posted
        /// path, and their order is the chip order.
        /// </summary>
        private static readonly string[] Acties = { "praten", "zaken", "ronselen", "beroven", "wegjagen" };

        // ===== Vorm van de antwoorden (JsonUtility)

        [Serializable] private class Leeg { public string melding; }
        /// <summary>
        /// The *Body classes are request bodies sent with posts; the public classes describe
        /// replies.
        /// </summary>
        [Serializable] private class BijBody { public bool aan; }
        [Serializable] private class LeidingBody { public int[] panden; public int budget; }

        /// <summary>
        /// One site for a project kind. wijk goes into the build request, and eerste is the amount
        /// shown on the build button.
        /// </summary>
        [Serializable] public class BwPlek
        {
            public string wijk, naam;
            public long prijs, eerste;
            public int uur, risico_bouw;
            public float risico_dag;
            public int toezicht;
            public bool kan;
            public string reden;
        }

        [Serializable] public class BwSoort
        {
            public string soort, naam, uitleg;
            public string[] effecten;
            public string waar;
            public int rank;
            public string rank_naam;
            public int uur;
            public string eis;
            public int jij;
            public BwPlek[] plekken;
            public string geen_plek;
        }

        [Serializable] public class BwProject
        {
            public int id;
            public string soort, naam, plaats, land;
            public bool open;
            public string fase_naam;
            public float deel;
            public long klaar_over;
            public bool stil;
            public float risico_dag;
        }

        [Serializable] public class BwLand { public string id, naam; }

        /// <summary>
        /// Reply of the projects GET and of the build post.
        /// </summary>
        [Serializable] public class BwAntwoord
        {
            public string land, land_naam;
            public BwLand[] landen;
            public long geld, wit;
            public BwSoort[] soorten;
            public BwProject[] projecten;
            public bool wethouder;
            public string melding;
        }

        [Serializable] public class KvDriver { public string id, naam; public int punten; }

        [Serializable] public class KvReputatie
        {
            public int score;
            public string stand, stand_naam;
            public KvDriver[] drivers;
        }

        [Serializable] public class KvTeKoop
        {
            public int nr;
            public string maat, maat_naam;
            public int m2;
            public string bestemming, bestemming_naam;
            public long prijs, prijs_basis;
            public bool voorrang, bezet, van_jou, kan;
            public string reden, past;
        }

        [Serializable] public class KvOptie
        {
            public string soort, naam;
            public int rank;
            public long bouw_totaal;
            public int bouw_uur, kans, uur;
            public long leges, omkoop;
            public int kans_omkoop, uur_omkoop, ontdek, inspectie;
            public bool kan;
            public string reden;
            public bool kan_omkoop;
        }

        [Serializable] public class KvAanvraag
        {
            public string soort, naam;
            public float deel;
            public long klaar_over;
            public int kans;
            public bool omkopen;
        }

        [Serializable] public class KvMijn
        {
            public int id;
            public string plaats, maat;
            public int m2;
            public string bestemming, maat_naam, bestemming_naam;
            public long aankoop, waarde, verkoop, belasting_dag;
            public int reputatie;
            public bool wethouder, ambtenaar, omkopen_kan;
            public KvAanvraag aanvraag;
            public long wacht_over;
            public KvOptie[] opties;
        }

        [Serializable] public class KvSponsor
        {
            public string id, naam;
            public long kosten;
            public int punten;
            public bool kan;
            public string reden;
        }

        /// <summary>
        /// Reply of the plots GET and of every plot action.
        /// </summary>
        [Serializable] public class KvAntwoord
        {
            public long geld, wit;
            public string wijk, wijk_naam, stad_naam;
            public KvReputatie reputatie;
            public KvTeKoop[] te_koop;
            public KvMijn[] mijn;
            public KvSponsor[] sponsor;
            public string melding;
        }

        [Serializable] public class Markt
        {
            public string stad, stad_naam, richting, tekst;
            public int index, wijk_index, procent;
            public float[] verloop;
        }

        [Serializable] public class TeKoop
        {
            public int personeel_min, personeel_max;
            public long loon_vol, netto_vol;
            public long zwart, zwart_loon;
            public bool kan_zwart;
            public string soort, naam;
            public long prijs, grond, bouw_totaal;
            public int bouw_uur, vrij, jij;
            public string geld;
            public long omzet, wascap_dag, onderhoud;
            public int personeel;
            public string[] crimineel;
            public int rank;
            public string rank_naam;
            public bool kan;
            public string reden;
            public bool kan_bouwen;
            public string reden_bouwen;
            public bool wethouder;
            public string vanaf;
            public long huur, hypotheek;
            public bool kan_hypotheek;
        }

        [Serializable]
        public class LeidingRol
        {
            public string rol, rol_naam, rank_naam;
            public int max, rank;
            public bool kan;
        }

        [Serializable]
        public class Leiding
        {
            /// <summary>
            /// procent starts at 100 in code.
            /// </summary>
            public int zelf, staf, gedekt, procent = 100;
            public LeidingRol[] rollen;
        }

        [Serializable]
        public class Leider
        {
            public int id, vaardigheid, beheert, max, budget;
            public long loon;
            public string naam, rol, rol_naam;
            public int[] panden, budgetten;
            public bool alle;
        }

        /// <summary>
        /// Reply of GET /api/imperium and of every Actie post. Actie replaces the stored answer
        /// with it whole.
        /// </summary>
        [Serializable] public class Antwoord
        {
            public long geld, wit;
            public int rank_nr, ronde_uur;
            public double nu;
            public string wijk, wijk_naam;
            public Pand[] panden;
            public TeKoop[] te_koop;
            public Fase[] fasen;
            public Organisatie organisatie;
            public VoorAnder[] voor_anderen;
            public Npc[] npcs;
            public Ronsel ronsel;
            public string melding;
            public Elders[] elders;
            public Markt vastgoed;
            public string te_koop_kop;
            public Familiewerk familiewerk;
            public Leiding leiding;
            public Leider[] leiders;
        }

        /// <summary>
        /// pand_id ties the list to one pand; volgende is the seconds until new candidates.
        /// </summary>
        [Serializable] public class Kandidaten
        {
            public int pand_id;
            public PersoneelKandidaat[] kandidaten;
            public long volgende;
        }

        [Serializable] public class Fase { public string id, naam; }

        /// <summary>
        /// Used for own panden, other bosses' panden and panden under construction. Phase fields
        /// matter while a pand is unfinished; money, staff, cash and crime fields once it is open.
        /// </summary>
        [Serializable] public class Pand
        {
            public int personeel_heb, personeel_min, personeel_max;
            public string personeel_tekst;
            public bool personeel_mist;
            public Gedeeld[] gedeeld;
            public string leider;
            public bool heeft_personeel;
            public bool bijverdienen;
            public int ritselaars;
            public long bij_zwart;
            public VgActie[] acties;
            public string werk;
            public float werk_deel;
            public long boek;
            /// <summary>Opgewaardeerd van 0 t/m 3.</summary>
            public int niveau;
            public int eenheden;
            public int id;
            public string soort, naam, plaats, eigenaar, fase, fase_naam;
            public int fase_nr, fasen;
            public float fase_deel, deel;
            public long klaar_over;
            public bool stil;
            public long omzet, winst, loon, onderhoud;
            public int onderhoud_achterstand;
            public string geld;
            public long wascap_dag;
            public int bezetting, kwaliteit;
            public Medewerker[] personeel;
            public Nodig[] nodig;
            public string crimineel, crimineel_naam;
            public long crimineel_zwart;
            public Optie[] opties;
            public Gast[] gasten;
            public string[] logboek;
            public long aankoop, waarde, verkoop;
            public int waarde_procent;
            public long huur, schuld, rente;
            public int achterstand;
            public long kas;
            /// <summary>
            /// toezicht and werking start at 100 in code.
            /// </summary>
            public int toezicht = 100;
            public int werking = 100;
        }

        /// <summary>
        /// One rebuild action. doel is used only in the demolition path.
        /// </summary>
        [Serializable] public class VgActie
        {
            public string id, doel, naam, uur_tekst, effect, let_op, reden;
            public long kosten;
            public int uur;
            public bool kan;
        }

        [Serializable] public class Gedeeld
        {
            public string rol, rol_naam;
            public int heb, procent;
            public float last, cap;
        }

        /// <summary>Medewerker in een pand.</summary>
        [Serializable] public class Medewerker
        {
            public int id, vaardigheid, loyaliteit;
            public long loon;
            public string naam, rol, rol_naam, skill, trek;
            public bool leider, gedeeld;
        }

        [Serializable] public class Nodig
        {
            public int min, aantal, heb;
            public string rol, rol_naam;
        }

        /// <summary>Kandidaat voor aanname in een pand.</summary>
        [Serializable] public class PersoneelKandidaat
        {
            public int vaardigheid, loyaliteit;
            public long loon;
            public string id, rol, rol_naam, naam, reden, skill, trek;
            public bool kan, leider;
        }

        [Serializable] public class Optie { public string id, naam, uitleg; }

        [Serializable] public class Gast { public string soort, soort_naam, naam; }

        [Serializable] public class Elders { public string soort, naam, waar; }

        /// <summary>
        /// soort "mens" or "speler" decides which RolBody field carries id. past holds the role ids
        /// offered as chips.
        /// </summary>
        [Serializable] public class Kandidaat { public string soort, naam, wat; public int id; public string[] past; }

        [Serializable] public class Organisatie
        {
            public Rol[] rollen;
            public Kandidaat[] kandidaten;
            public RolDef[] rollen_def;
            public RechtDef[] rechten_def;
            public OpdrachtDef[] opdracht_def;
            public Opdracht[] opdrachten;
            public PandKort[] panden;
        }

        [Serializable] public class Rol
        {
            public int id, niveau, plafond;
            public string niveau_tekst;
            public string wie, wie_soort, rol, rol_naam, kant;
            public string[] rechten, logboek;
        }

        [Serializable] public class RolDef { public string id, naam, kant, kant_naam; public string[] rechten; }
        [Serializable] public class RechtDef { public string id, naam; }

        [Serializable] public class OpdrachtDef { public string id, naam, recht; public string[] panden; }
        [Serializable] private class CrimineelBody { public string activiteit; }
        [Serializable] private class RolBody { public string rol; public int mens_id, speler_id; }
        [Serializable] private class RechtenBody { public string[] rechten; }
        [Serializable] private class KasBody { public long bedrag; }
        [Serializable] private class WasBody { public string kanaal; public long bedrag; }
        [Serializable] private class OpdrachtBody { public int rol_id, pand_id; public string soort; }
        [Serializable] public class Opdracht
        {
            public int id, rol_id, pand_id, gelukt, mislukt;
            public long opbrengst;
            public string soort, soort_naam, pand_naam, wie;
            public string[] logboek;
        }

        [Serializable] public class PandKort { public int id; public string soort, naam; }

        /// <summary>Plek waar geld weg kan; ruimte nog van vandaag.</summary>
        [Serializable] public class Kanaal
        {
            public string id, naam;
            public int kosten;
            /// <summary>
            /// The room left today; together with the boss's cash it caps the amount offered.
            /// </summary>
            public long ruimte;
            public bool kan;
        }

        /// <summary>Een ander zijn pand dat ik binnen mag, met wat ik daarbij mag doen.</summary>
        [Serializable] public class VoorAnder
        {
            /// <summary>
            /// recht_ids holds the ids checked in code ("personeel", "witwassen", "geld"); rechten
            /// holds the texts shown.
            /// </summary>
            public int rol_id;
            public string baas, rol_naam;
            public string[] rechten, recht_ids;
            public Pand[] panden;
            public Kanaal[] kanalen;
            public long baas_geld;
            /// <summary>
            /// Shown as the player's percentage of what comes out clean.
            /// </summary>
            public float loon;
            public string[] logboek;
        }

        /// <summary>Een opdracht die de familie geeft, met wat erbij verdiend kan worden.</summary>
        [Serializable] public class FamilieKlus
        {
            public string id, naam, loopbaan, reden;
            public int kans;
            public long buit, bonus, duur;
            public bool kan;
        }

        /// <summary>Wat de familie van je vraagt, met wat het oplevert.</summary>
        [Serializable] public class Familiewerk
        {
            public bool actief;
            public string familie, uitleg;
            public FamilieKlus[] klussen;
        }

        [Serializable] public class Npc
        {
            /// <summary>
            /// Actions are offered only when status is "vrij" and hier is true.
            /// </summary>
            public string id, naam, soort, soort_naam, familie, status, status_naam;
            public float x, y;
            public bool hier;
        }

        /// <summary>Een aanbod van een familie aan jou.</summary>
        [Serializable] public class Ronsel
        {
            public string status, soort, familie, tekst;
            public int afdracht;
            /// <summary>
            /// geldig goes through Duur, so it is in seconds; afkoop is compared with the player's
            /// cash.
            /// </summary>
            public long afkoop, geldig;
            public bool boos;
        }
    }
}
