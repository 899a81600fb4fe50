/*
 * Runs the council screen as an immediate-mode GUI panel. It keeps two server snapshots: the
 * whisper state (Fluistering), polled from /api/raad, and, for members only, the table state
 * (Tafel) from /api/raad/tafel. Teken must be called on every GUI pass. It refreshes both
 * snapshots on timers and then draws one of three things: the invitation scene, the table window
 * with five tabs, or the post window. Every button posts through TafelActie, PostActie or a direct
 * Post, and the response replaces the matching snapshot. _bezig lets only one request run at a
 * time, _bevestig holds the pending two-click confirmation, and _scroll and _inhoud are shared by
 * both windows.
 */
namespace VeltaVan.Ui
{
    using UnityEngine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Net;

    public sealed partial class Raadscherm
    {
        /// <summary>
        /// Invoked after every successful table or post action, so the owner can refresh whatever
        /// depends on council state. It may be left null.
        /// </summary>
        public System.Action Vernieuwen;
        /// <summary>
        /// Both are in seconds and are compared with Time.realtimeSinceStartup in Teken. The
        /// whisper state is refetched once it is older than 60 s, and the open table once it is
        /// older than 15 s.
        /// </summary>
        const float Fluisteren = 60f, Verversen = 15f;

        static readonly Color Zwart = new Color(0.02f, 0.018f, 0.016f, 0.985f);
        static readonly Color Rij = new Color(1, 1, 1, 0.025f);
        /// <summary>
        /// Stijl.Goud at 0.28 alpha. It is used for title rules, the table's dotted oval,
        /// empty-seat outlines and the line under the invitation text.
        /// </summary>
        static readonly Color Draad = new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.28f);
        static readonly Color Dof = new Color(0.55f, 0.52f, 0.48f, 1f);
        /// <summary>
        /// Translation keys, index-aligned with _tab and with the switch in TekenTafel. Index 0
        /// shows seats and decisions, and the last one falls through to the default case.
        /// </summary>
        static readonly string[] Tabs =
        {
            "rd_tab_tafel", "rd_tab_belangen", "rd_tab_enveloppen", "rd_tab_markt", "rd_tab_verdwijnen"
        };

        readonly Api _api;
        /// <summary>
        /// Runs the coroutines returned by Api.Get and Api.Post. Every request in this class goes
        /// through it.
        /// </summary>
        readonly Func<IEnumerator, Coroutine> _start;
        /// <summary>
        /// The latest whisper state. It stays null until the first response arrives, and Lid,
        /// HeeftPost and the post window all read it.
        /// </summary>
        Fluistering _f;
        Tafel _t;           // de raad; alleen bij een lid
        /// <summary>
        /// Set when a POST starts and cleared in its success callback or in Fout. While it is set,
        /// Knop disables every button and Teken skips polling.
        /// </summary>
        bool _bezig;
        /// <summary>
        /// Survives closing the window, so reopening shows the last tab.
        /// </summary>
        int _tab;
        /// <summary>
        /// One scroll position serves both windows. It is reset only when the table tab changes.
        /// </summary>
        Vector2 _scroll;
        bool _familie;      // investeren: naam van de speler of van de familie
        /// <summary>
        /// Chip indexes into _t.loopbanen and _t.schalen. They are clamped where used, because a
        /// fresh table may bring shorter lists.
        /// </summary>
        int _loopbaan, _schaal;
        bool _scene;        // de uitnodiging staat in beeld
        /// <summary>
        /// _regel is the invitation line that is currently fading in, and _regelStart is the
        /// realtime moment it started.
        /// </summary>
        int _regel;
        float _regelStart;
        /// <summary>
        /// _bevestig holds the key of the button waiting for its second click (see Zeker). It is
        /// cleared by both toggles, by a tab change and by the start of every action.
        /// </summary>
        string _melding = "", _bevestig = "";
        /// <summary>
        /// Starting at -1000 makes the first Teken see both timestamps as older than their
        /// intervals, so the whisper state is fetched on the very first pass.
        /// </summary>
        float _gefluisterd = -1000f, _opgehaald = -1000f;
        /// <summary>
        /// The content height measured at the end of the last drawn window. It is used on the next
        /// pass as the scroll-view height, so layout follows one pass behind.
        /// </summary>
        float _inhoud = 900f;          // de hoogte van de inhoud van het tabblad
        string _doel = "";             // in wie hij investeren wil
        float _procent = 5f;           // het percentage van de investering
        string _land = "", _beloning = "";   // het envelop
        string _eenheden = "";         // de markt

        /// <summary>
        /// Only stores its collaborators. Nothing is requested until Teken or a toggle runs.
        /// </summary>
        public Raadscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            this._api = api; this._start = start;
        }

        /// <summary>
        /// True only once a whisper has arrived and it reports a seat at the table.
        /// </summary>
        public bool Lid => _f != null && _f.tafel;
        // Je kunt iets achter je hebben zonder aan tafel te komen.
        public bool HeeftPost => _f != null && (
            (_f.enveloppen != null ? _f.enveloppen.Length : 0)
          + (_f.keuzes != null ? _f.keuzes.Length : 0)
          + (_f.in_jou != null ? _f.in_jou.Length : 0) > 0
          || (!Lid && _f.verdwijnen != null && _f.verdwijnen.kosten > 0));
        /// <summary>
        /// Set by Wissel and cleared by the close button, by losing membership, by a 404, or by
        /// standing up.
        /// </summary>
        public bool Open { get; private set; }
        public bool PostOpen { get; private set; }
        /// Beide vensters en de uitnodiging bedekken het spel.
        public bool Bedekt => Open || PostOpen || _scene;


        // --- Open/dicht ---

        public void Wissel()
        {
            // Non-members can never open the table. Opening it always closes the post window, so
            // at most one window is shown. For example, a member with Open false gets true and a
            // table fetch; a second call gives false.
            Open = Lid && !Open;
            PostOpen = false;
            _bevestig = "";
            if (Open) LaadTafel();
        }

        public void WisselPost()
        {
            // Each opening fetches a fresh whisper, so the post reflects the server at that moment
            // rather than the last poll.
            PostOpen = !PostOpen;
            Open = false; _bevestig = "";
            if (PostOpen) LaadFluistering();
        }

        // --- Laden ---

        void LaadFluistering()
        {
            // The timestamp is set before the request starts, so Teken does not fire again while
            // it is in flight. Errors are ignored, and the next attempt comes 60 s later.
            _gefluisterd = Time.realtimeSinceStartup;
            _start(_api.Get<Fluistering>("/api/raad", Ontvang, (c, t) => { }));
        }

        void LaadTafel()
        {
            // A 404 from the table endpoint closes the window and drops the cached table. Other
            // error codes leave both unchanged.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Tafel>("/api/raad/tafel", a => _t = a, (c, t) =>
            {
                if (c == 404) { Open = false; _t = null; }
            }));
        }

        void Ontvang(Fluistering f)
        {
            // Also passes the whisper text to Sfeer.Gefluisterd, using an empty string when the
            // response or its text is null.
            _f = f;
            Sfeer.Gefluisterd = f != null ? (f.fluistering ?? "") : "";
            // The invitation lines live in Tafel.uitnodiging. A member flagged as invited with no
            // table loaded yet therefore fetches it, so the scene in Teken can start.
            if (f != null && f.tafel && f.uitnodiging && _t == null) LaadTafel();
            // Losing the seat closes the table window and forgets the table, so stale data is not
            // shown later.
            if (f != null && !f.tafel) { Open = false; _t = null; }
        }

        void Fout(long code, string tekst)
        {
            // The shared error callback for every POST in this class. It clears the busy flag and
            // shows the server's text. On a 404 it closes the table and refetches the whisper,
            // which may report that the seat is gone.
            _bezig = false;
            _melding = tekst;
            if (code == 404) { Open = false; LaadFluistering(); }
        }

        // --- Acties omhoog ---

        void TafelActie(string pad, object body = null)
        {
            // Drops a second action while one is in flight, so a double click cannot post twice.
            if (_bezig) return;
            _bezig = true; _bevestig = "";
            _start(_api.Post<Tafel>(pad, body, a =>
            {
                // The response is the whole new table, replacing the old one. Its melding becomes
                // the message shown at the top of the window.
                _bezig = false; _t = a;
                _melding = a != null ? (a.melding ?? "") : "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        /// <summary>
        /// Used for actions taken from the post window, which answer with a whisper state. Routing
        /// the answer through Ontvang applies membership changes as well.
        /// </summary>
        void PostActie(string pad)
        {
            if (_bezig) return;
            _bezig = true; _bevestig = "";
            _start(_api.Post<Fluistering>(pad, null, a =>
            {
                _bezig = false;
                Ontvang(a);
                _melding = a != null ? (a.melding ?? "") : "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        // --- Tekenen ---

        public void Teken(float breedte)
        {
            // The order matters. Polling comes first, then the invitation scene takes over the
            // whole screen if it applies, and otherwise the table window wins over the post
            // window.
            float nu = Time.realtimeSinceStartup;
            if (nu - _gefluisterd > Fluisteren && !_bezig) LaadFluistering();
            // Lid guarantees _f is not null here. The scene needs the whisper's flag and at least
            // one invitation line from the loaded table.
            if (Lid && _f.uitnodiging && _t != null && _t.uitnodiging != null && _t.uitnodiging.Length > 0)
            {
                TekenUitnodiging(breedte);
                return;
            }
            // Clearing _scene whenever the scene is not drawn means a later invitation starts
            // again at its first line.
            _scene = false;
            // The table is refreshed only while its window is open and no action is running.
            if (Open) { if (nu - _opgehaald > Verversen && !_bezig) LaadTafel(); TekenTafel(breedte); return; }
            if (PostOpen) TekenPost(breedte);
        }

        // --- De raadsman: hij komt zelf naar je toe ---
        //
        /// Regel voor regel: elke regel verschijnt zacht, een klik of genoeg tijd
        /// toont de volgende; na de laatste volgt de knop om plaats te nemen.
        void TekenUitnodiging(float breedte)
        {
            if (!_scene)
            {
                // Runs on the first pass of the scene only. It rewinds to the first line and
                // starts its fade clock.
                _scene = true; _regel = 0; _regelStart = Time.realtimeSinceStartup;
            }

            var regels = _t.uitnodiging;
            float h = Stijl.Basishoogte;
            Stijl.Vlak(new Rect(0, 0, breedte, h), new Color(0.012f, 0.011f, 0.010f, 1f));
            Sfeer.TekenVignet(true);

            // Verschijnt zacht.
            // Hoe langer de regel, des te meer tijd hij krijgt.
            float bin = Time.realtimeSinceStartup - _regelStart;
            // The style is built on each pass: 20 px italic, centred and wrapping.
            var stijl = new GUIStyle(Stijl.Tekst)
            {
                fontSize = 20, alignment = TextAnchor.MiddleCenter,
                wordWrap = true, fontStyle = FontStyle.Italic,
            };
            stijl.normal.textColor = new Color(0.86f, 0.83f, 0.78f, 1f);
            // Text is at most 640 wide and keeps 40 on each side on narrow screens.
            float bw = Mathf.Min(640f, breedte - 80f);

            var oud = GUI.color;
            // The bound stops at the last line, so _regel can never index past the array.
            for (int i = 0; i <= Mathf.Min(_regel, regels.Length - 1); i++)
            {
                // Earlier lines stay dimmed at 0.16. The current one eases from 0 to 1 over 1.8 s;
                // for example, bin 0.9 gives SmoothStep of 0.5, which is 0.5.
                float a = i < _regel ? 0.16f : Mathf.SmoothStep(0, 1, Mathf.Clamp01(bin / 1.8f));
                GUI.color = new Color(1, 1, 1, a);
                float y = h / 2f - 40f - (_regel - i) * 64; // de vorige wijkt omhoog
                GUI.Label(new Rect((breedte - bw) / 2f, y, bw, 90), regels[i], stijl);
            }
            GUI.color = oud;

            Stijl.Vlak(new Rect(breedte / 2f - 40, h / 2f + 70, 80, 1), Draad);

            var e = Event.current;
            bool laatste = _regel >= regels.Length - 1;

            // The seat button appears only after the last line has been visible for 1.5 s.
            // Returning here skips the advance logic below.
            if (laatste && bin > 1.5f)
            {
                string tap = Taal.T("rd_plaatsnemen");
                float bt = Stijl.KnopBreedte(tap);
                GUI.enabled = !_bezig;
                if (GUI.Button(new Rect((breedte - bt) / 2f, h / 2f + 100, bt, 34), tap, Stijl.Knop))
                {
                    // The local flag is cleared and Open set at once, so the next pass draws the
                    // table window instead of the scene even before the server answers.
                    _f.uitnodiging = false;
                    _scene = false; Open = true;
                    TafelActie("/api/raad/uitnodiging");
                }
                GUI.enabled = true;
                return;
            }

            // Without a click, a line advances after 3.2 s plus 0.05 s per character. For example,
            // a 40-character line stays for 5.2 s.
            bool klik = bin > 3.2f + 0.05f * regels[_regel].Length;
            // Any mouse-down is consumed and counts as a click. On the last line within its first
            // 1.5 s, it is consumed without advancing.
            if (e.type == EventType.MouseDown) { e.Use(); klik = true; }
            if (klik && !laatste)
            { _regel++; _regelStart = Time.realtimeSinceStartup; }
        }

        // --- Het raam ---

        /// Een regel die mag afbreken; geeft zijn hoogte terug.
        static float Regel(float x, float y, float breedte, string tekst, GUIStyle stijl = null)
        {
            // Stijl.Klein is the default style. The 18 px minimum keeps even an empty text one
            // line tall, and the returned height lets callers stack rows.
            stijl = stijl ?? Stijl.Klein;
            float hoogte = Mathf.Max(18, stijl.CalcHeight(new GUIContent(tekst), breedte));
            GUI.Label(new Rect(x, y, breedte, hoogte), tekst, stijl);
            return hoogte;
        }

        /// Een kopje met een draad eronder.
        static void Kop(ref float ry, float w, string tekst)
        {
            // Draws a rule 18 below the top and an 11 px upper-cased label above it, then moves ry
            // down by 26 for the next row.
            Stijl.Vlak(new Rect(10, ry + 18, w - 20, 1), Draad);
            GUI.Label(new Rect(10, ry, w - 20, 18),
                "<size=11><color=#8a8072>" + tekst.ToUpperInvariant() + "</color></size>",
                Stijl.Klein);
            ry += 26f;
        }

        /// De melding voor een lege lijst.
        static void Leeg(ref float ry, float w, string tekst)
        {
            // Advances ry past the dimmed italic notice plus 10 spacing.
            ry += Regel(12, ry, w - 24, "<i><color=#6f685e>" + tekst + "</color></i>") + 10;
        }

        /// <summary>
        /// Measured with Stijl.KnopKlein plus 6. The same width is used both to reserve space and
        /// to size the buttons that Knop draws, so the two line up.
        /// </summary>
        static float Knopbreedte(string tekst) =>
            Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6;

        /// Het getal in een invoerveld; leeg of onleesbaar is 0.
        static long Getal(string tekst) => long.TryParse(tekst, out long g) ? g : 0;

        bool Knop(Rect r, string tekst, bool aan = true)
        {
            // The button is greyed while any request is running. GUI.enabled is restored
            // afterwards so later controls are not disabled.
            GUI.enabled = aan && !_bezig;
            bool gedrukt = GUI.Button(r, tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            return gedrukt;
        }

        /// Tweemaal klikken: de eerste klik vraagt of je het zeker weet.
        bool Zeker(Rect r, string sleutel, string tekst, bool aan = true)
        {
            // The first click changes the label to rd_zeker and returns false. A second click on
            // the same key returns true. Clicking a different confirm button moves the pending key
            // to that button.
            var nu = _bevestig == sleutel ? Taal.T("rd_zeker") : tekst;
            if (!Knop(r, nu, aan)) return false;
            if (_bevestig == sleutel) return true;
            _bevestig = sleutel;
            return false;
        }

        /// Een rij keuzeknoppen, die aan de rand naar een nieuwe regel springt.
        static float Chips(float x, float y, float breedte, string[] labels, int gekozen, System.Action<int> kies)
        {
            // Chips flow left to right and wrap to a new row, 32 lower, once the next chip would
            // pass the right edge. A chip that starts a row never wraps, and each chip is capped
            // at the full width.
            float cx = x, cy = y;
            for (int i = 0; i < labels.Length; i++)
            {
                float cw = Mathf.Min(breedte, Stijl.ChipBreedte(labels[i]) + 12);
                if (cx + cw > x + breedte && cx > x) { cx = x; cy += 32; }
                if (Stijl.ChipKnop(new Rect(cx, cy, cw, 26), labels[i], gekozen == i)) kies(i);
                cx += cw + 6;
            }
            // Returns the height used, which is the row count times 32. For example, two rows give
            // 32 + 32 = 64, and an empty list gives 0.
            return labels.Length == 0 ? 0f : cy - y + 32;
        }

        /// De zwarte doek, de gouden draad, de knop rechtsboven.
        Rect Venster(float breedte, float hoogte, string titel, string onder, System.Action sluit)
        {
            // Darkens the whole screen behind the window.
            Stijl.Vlak(new Rect(0, 0, breedte, Stijl.Basishoogte), new Color(0, 0, 0, 0.82f));
            // The window is at most 900 wide, or the screen width minus 20, centred and 30 from
            // the top. For example, a screen 700 wide gives a 680-wide box at x 10.
            float bw = Mathf.Min(900f, breedte - 20);
            var box = new Rect((breedte - bw) / 2f, 30f, bw, hoogte);
            Stijl.Vlak(box, Zwart);
            Stijl.Vlak(new Rect(box.x + bw * 0.35f, box.y, bw * 0.30f, 1), Draad);

            string sluiten = Taal.T("rd_sluiten");
            float bs = Stijl.KnopBreedte(sluiten);

            // De naam krijgt de hele breedte tot de knop; de ondertitel onder de naam,
            // niet ernaast — anders worden beide afgekapt.
            var kop = new GUIStyle(Stijl.Titel) { fontSize = 20, fontStyle = FontStyle.Normal };
            kop.normal.textColor = new Color(0.8f, 0.76f, 0.7f, 1);
            // Title and subtitle stop short of the close button's width plus 50, so they never run
            // under it.
            GUI.Label(new Rect(box.x + 22f, box.y + 12f, box.width - bs - 50, 30), titel, kop);
            GUI.Label(new Rect(box.x + 22f, box.y + 40f, box.width - bs - 50, 18),
                "<i><color=#6f685e>" + onder + "</color></i>", Stijl.Klein);

            // The close action runs during this pass. Callers therefore check their Open flag
            // right after Venster returns.
            if (GUI.Button(new Rect(box.xMax - bs - 16, box.y + 14f, bs, 30), sluiten, Stijl.Knop))
                sluit();

            Hulp.Vraagteken(Hulp.VraagVak(box, bs), Hulp.HoofdstukVan("rd_tafel"));
            return box;
        }

        /// <summary>
        /// Returns y unchanged when there is no message. Otherwise it draws the wrapped message
        /// inset by 22 on each side and returns the y below it plus 6.
        /// </summary>
        float Melding(Rect r, float y)
        {
            if (string.IsNullOrEmpty(_melding)) return y;
            var m = "<i><color=#b9ae9c>" + _melding + "</color></i>";
            float mh = Stijl.Tekst.CalcHeight(new GUIContent(m), r.width - 44);
            GUI.Label(new Rect(r.x + 22f, y, r.width - 44, mh), m, Stijl.Tekst);
            return y + mh + 6;
        }

        void TekenTafel(float breedte)
        {
            // Stays empty until the table arrives. The extension note is added only when verlengd
            // is above 0.
            var onder = _t == null ? "" :
                Taal.T("rd_onder", _t.continent, _t.dagen) +
                (_t.verlengd > 0 ? "  ·  " + Taal.T("rd_verlengd", _t.verlengd) : "");
            var box = Venster(breedte, 660f, Taal.T("rd_titel"), onder,
                () => Open = false);
            // The close button may have cleared Open during this pass, so nothing more is drawn.
            if (!Open) return;

            float y = box.y + 66;
            float tx = box.x + 22;
            for (int i = 0; i < Tabs.Length; i++)
            {
                var label = Taal.T(Tabs[i]);
                float cw = Stijl.ChipBreedte(label) + 14;
                if (Stijl.ChipKnop(new Rect(tx, y, cw, 26), label, _tab == i))
                {
                    // Switching tabs drops any pending confirmation and scrolls back to the top.
                    _tab = i; _bevestig = ""; _scroll = Vector2.zero;
                }
                tx += cw + 6;
            }

            y = Melding(box, y + 34);

            var o = new Rect(box.x + 10, y, box.width - 20, box.yMax - y - 10f);
            // Until the first table response arrives, only a loading line is shown below the tabs.
            if (_t == null)
            {
                GUI.Label(new Rect(o.x + 12, o.y + 10, o.width - 24, 24),
                    "<i>" + Taal.T("rd_laden") + "</i>", Stijl.Klein);
                return;
            }

            // The content is 18 narrower than the view. Its height is the last measured height,
            // but never less than the visible area.
            var inhoud = new Rect(0, 0, o.width - 18, Math.Max(_inhoud, o.height - 4));
            _scroll = Aanraak.BeginScrollView(o, _scroll, inhoud);
            float w = inhoud.width;
            float ry = 4f;

            // A summary line of money and counters heads every tab.
            ry += Regel(12, ry, w - 24, Taal.T("rd_kop", Opmaak.Geld(_t.geld), Opmaak.Geld(_t.wit), _t.lagen, _t.zicht)) + 10;

            switch (_tab)
            {
                case 0: ry = TekenStoelen(ry, w); ry = TekenBesluiten(ry, w); break;
                case 1: ry = TekenBelangen(ry, w); break;
                case 2: ry = TekenEnveloppen(ry, w); break;
                case 3: ry = TekenMarkt(ry, w); break;
                default: ry = TekenVerdwijnen(ry, w); break;
            }

            GUI.EndScrollView();
            // Stored for the next pass's scroll-view height.
            _inhoud = ry + 10;
        }

        // --- Tafel: de stoelen ---

        float TekenStoelen(float ry, float w)
        {
            // A null seat list is treated as no seats, so the loop below draws none.
            var stoelen = _t.stoelen ?? Array.Empty<Stoel>();
            // De tafel: een ovaal van stippen, de stoelen er in een ruimere ovaal omheen.
            var midden = new Vector2(w / 2f, ry + 90f);
            // 120 points on an ellipse 170 wide and 52 tall form the table.
            for (int i = 0; i < 120; i++)
            {
                float hoek = i / 120f * Mathf.PI * 2f;
                Stijl.Vlak(new Rect(midden.x + Mathf.Cos(hoek) * 170f - 0.6f,
                                    midden.y + Mathf.Sin(hoek) * 52f - 0.6f, 1.2f, 1.2f), Draad);
            }

            for (int i = 0; i < stoelen.Length; i++)
            {
                // Seats are spread evenly over a wider 204 by 78 ellipse, starting at the top. For
                // example, with 4 seats the angles are -90, 0, 90 and 180 degrees.
                float hoek = (float)i / stoelen.Length * Mathf.PI * 2f - Mathf.PI / 2f;
                var p = new Vector2(midden.x + Mathf.Cos(hoek) * 204f, midden.y + Mathf.Sin(hoek) * 78f);
                var s = stoelen[i];
                var c = s.jij ? new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.55f)
                      : s.bezet ? new Color(0.42f, 0.40f, 0.37f, 0.9f)      // bezet
                      : new Color(1, 1, 1, 0.06f);                          // leeg
                Stijl.Vlak(new Rect(p.x - 9, p.y - 9, 18, 18), c);
                // An empty seat gets a black square inside its square, leaving a 1 px outline.
                // Taken seats stay solid.
                if (!s.bezet) Stijl.Vlak(new Rect(p.x - 8, p.y - 8, 16, 16), Zwart);
            }
            // A fixed 190 is reserved for the drawing, regardless of seat count.
            ry += 190;

            int vrij = stoelen.Count(s => !s.bezet);
            ry += Regel(12, ry, w - 24,
                "<i><color=#8a8072>" + Taal.T("rd_stoelen", stoelen.Length, vrij, _t.stoelen_wereld) + "</color></i>") + 6;

            // The warning line is shown only when gekrabd is above 0.
            if (_t.gekrabd > 0)
                ry += Regel(12, ry, w - 24, "<color=#a0574a>" + Taal.T("rd_gekrabd", _t.gekrabd, _t.lagen) + "</color>") + 6;
            return ry + 8;
        }

        float TekenBesluiten(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("rd_besluiten"));
            var l = _t.besluiten ?? Array.Empty<Besluit>();
            if (l.Length == 0) { Leeg(ref ry, w, Taal.T("rd_geen_besluiten")); return ry; }
            foreach (var b in l)
            {
                // Only decisions with status "open" get vote buttons and the width reserved for
                // them. Closed ones show their yes and no tallies instead.
                bool open = b.status == "open";
                float kb = open ? Knopbreedte(Taal.T("rd_voor")) + Knopbreedte(Taal.T("rd_tegen")) + 20 : 0;
                float tb = w - 24 - kb;
                var uitslag = open
                    ? Taal.T("rd_besluit_open", b.status_tekst, b.uur) +
                      (string.IsNullOrEmpty(b.stem) ? "" : "  ·  " + Taal.T("rd_jouw_stem_" + b.stem))
                    : Taal.T("rd_besluit_klaar", b.status_tekst, b.ja, b.nee);
                // The row grows with the wrapped text plus 26 for the result line, with a minimum
                // of 52.
                float h = Mathf.Max(52, Stijl.Tekst.CalcHeight(new GUIContent(b.tekst), tb) + 26);
                Stijl.Vlak(new Rect(0, ry, w, h), Rij);
                Regel(12, ry + 4, tb, b.tekst, Stijl.Tekst);
                GUI.Label(new Rect(12, ry + h - 22, tb, 18), "<color=#7d756a>" + uitslag + "</color>", Stijl.Klein);
                if (open)
                {
                    // Buttons are laid out from the right: rd_tegen against the edge, then rd_voor
                    // 6 to its left.
                    float x = w - 12 - Knopbreedte(Taal.T("rd_tegen"));
                    if (Knop(new Rect(x, ry + 10, Knopbreedte(Taal.T("rd_tegen")), 28), Taal.T("rd_tegen")))
                        TafelActie($"/api/raad/stem/{b.id}", new StemBody { ja = false });
                    x -= Knopbreedte(Taal.T("rd_voor")) + 6;
                    if (Knop(new Rect(x, ry + 10, Knopbreedte(Taal.T("rd_voor")), 28), Taal.T("rd_voor")))
                        TafelActie($"/api/raad/stem/{b.id}", new StemBody { ja = true });
                }
                ry += h + 4;
            }
            return ry + 6;
        }

        float TekenBelangen(float ry, float w)
        {
            // The heading shows the current interest count against belangen_max.
            Kop(ref ry, w, Taal.T("rd_belangen_kop", (_t.belangen ?? Array.Empty<Belang>()).Length, _t.belangen_max));
            var l = _t.belangen ?? Array.Empty<Belang>();
            if (l.Length == 0) Leeg(ref ry, w, Taal.T("rd_geen_belangen"));
            foreach (var b in l)
            {
                Stijl.Vlak(new Rect(0, ry, w, 44), Rij);
                var naam = (b.familie ? Taal.T("rd_familie_van", b.doel) : b.doel)
                         + "  <size=12><color=#7d756a>· " + Opmaak.Getal1(b.procent) + "%</color></size>";
                GUI.Label(new Rect(12, ry + 3, w - 24, 22), naam, Stijl.KopRegel);
                GUI.Label(new Rect(12, ry + 23, w - 24, 18),
                    "<color=#7d756a>" + Taal.T("rd_belang_regel", Opmaak.Geld(b.prijs), Opmaak.Geld(b.opgebracht), b.status_tekst) + "</color>",
                    Stijl.KleinRegel);
                ry += 48;
            }
            ry += 8;

            // Investeren: in een speler of in een familie.
            Kop(ref ry, w, Taal.T("rd_investeren_kop"));
            // Chip 0 is a player and chip 1 a family. The choice also switches the name label and
            // the soort sent.
            ry += Chips(12, ry, w - 24,
                new[] { Taal.T("rd_speler"), Taal.T("rd_familie") },
                _familie ? 1 : 0, i => _familie = i == 1);
            GUI.Label(new Rect(12, ry + 6, 110, 20), Taal.T(_familie ? "rd_naam_familie" : "rd_naam_speler"), Stijl.Klein);
            // The name is limited to 40 characters.
            _doel = GUI.TextField(new Rect(124, ry, Mathf.Min(280, w - 140), 32), _doel ?? "", 40);
            ry += 40;

            GUI.Label(new Rect(12, ry, 110, 20), Taal.T("rd_procent", Mathf.RoundToInt(_procent)), Stijl.Klein);
            // The slider runs from procent_min to procent_max, each raised to at least 1, and
            // snaps to whole numbers. For example, 7.6 is stored as 8.
            _procent = Mathf.Round(GUI.HorizontalSlider(new Rect(124, ry + 6, Mathf.Min(280, w - 140), 14),
                _procent, Mathf.Max(1, _t.procent_min), Mathf.Max(1, _t.procent_max)));
            ry += 28;

            var kp = Taal.T("rd_investeer", Mathf.RoundToInt(_procent));
            // Disabled while the name is blank. The name is trimmed before sending.
            if (Knop(new Rect(124, ry, Knopbreedte(kp), 30), kp, !string.IsNullOrWhiteSpace(_doel)))
                TafelActie("/api/raad/investeren", new InvesteerBody
                {
                    soort = _familie ? "familie" : "speler",
                    naam = _doel.Trim(), procent = _procent
                });
            ry += 36;
            ry += Regel(12, ry, w - 24, "<i><color=#6f685e>" + Taal.T("rd_investeren_uitleg") + "</color></i>");
            return ry + 8;
        }

        /// De eigen enveloppen, en een nieuw envelop uitzetten.
        float TekenEnveloppen(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("rd_mijn_enveloppen"));
            var l = _t.enveloppen ?? Array.Empty<Envelop>();
            if (l.Length == 0) Leeg(ref ry, w, Taal.T("rd_geen_enveloppen"));
            foreach (var e in l)
            {
                // Only envelopes with status "open" get a withdraw button. Others use the full row
                // width for text.
                var intrek = e.status == "open" ? Taal.T("rd_intrekken") : null;
                float kb = intrek != null ? Knopbreedte(intrek) + 16 : 0;
                Stijl.Vlak(new Rect(0, ry, w, 44), Rij);
                // The title is cut down to fit beside the button with Stijl.Afkappen.
                GUI.Label(new Rect(12, ry + 3, w - 24 - kb, 22), Stijl.Afkappen(e.tekst, Stijl.Kop, w - 24 - kb), Stijl.KopRegel);
                var meta = Opmaak.Geld(e.beloning) + "  ·  " + e.status_tekst +
                           (e.uur > 0 ? "  ·  " + Taal.T("rd_uur", e.uur) : "");
                GUI.Label(new Rect(12, ry + 23, w - 24 - kb, 18), "<color=#7d756a>" + meta + "</color>", Stijl.KleinRegel);
                if (intrek != null && Knop(new Rect(w - 12 - Knopbreedte(intrek), ry + 8, Knopbreedte(intrek), 28), intrek))
                    TafelActie($"/api/raad/envelop/{e.id}/intrekken");
                ry += 48;
            }

            ry += 8;
            Kop(ref ry, w, Taal.T("rd_envelop_kop"));
            var banen = _t.loopbanen ?? Array.Empty<Loopbaan>();
            var schalen = _t.schalen ?? Array.Empty<Schaal>();
            // One chip row per list. The selected index persists across table refreshes.
            ry += Chips(12, ry, w - 24, banen.Select(x => x.naam).ToArray(), _loopbaan, i => _loopbaan = i);
            ry += Chips(12, ry, w - 24, schalen.Select(x => x.naam).ToArray(), _schaal, i => _schaal = i);

            GUI.Label(new Rect(12, ry + 6, 110, 20), Taal.T("rd_beloning"), Stijl.Klein);
            // The reward is typed as text, up to 12 characters, and read through Getal.
            _beloning = GUI.TextField(new Rect(124, ry, 160, 32), _beloning ?? "", 12);
            GUI.Label(new Rect(300, ry + 6, 90, 20), Taal.T("rd_land"), Stijl.Klein);
            // The country code is kept to 2 characters and upper-cased on every pass.
            _land = GUI.TextField(new Rect(380, ry, 70, 32), _land ?? "", 2).ToUpperInvariant();
            ry += 40;

            var ts = Taal.T("rd_uitzetten");
            // Getal turns empty or unreadable text into 0. For example, "12a" becomes 0, and
            // "2500" becomes 2500.
            long bedrag = Getal(_beloning);
            // Enabled only when both lists have entries and the parsed reward reaches
            // beloning_min. This also keeps the array accesses below inside bounds.
            if (Knop(new Rect(124, ry, Knopbreedte(ts), 30), ts,
                banen.Length > 0 && schalen.Length > 0 && bedrag >= _t.beloning_min))
                TafelActie("/api/raad/envelop", new EnvelopBody
                {
                    loopbaan = banen[Mathf.Clamp(_loopbaan, 0, banen.Length - 1)].id,
                    schaal = schalen[Mathf.Clamp(_schaal, 0, schalen.Length - 1)].id,
                    land = _land ?? "", beloning = bedrag,
                });
            ry += 36;
            ry += Regel(12, ry, w - 24, "<i><color=#6f685e>" + Taal.T("rd_envelop_uitleg", Opmaak.Geld(_t.beloning_min)) + "</color></i>");
            return ry + 8;
        }

        // --- Tafel: de markt ---

        float TekenMarkt(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("rd_markt_kop", _t.markt_land));
            // A positive wait in hours shows a notice and, through wel below, disables both trade
            // buttons.
            int wacht = _t.markt_wacht_uur;
            if (wacht > 0)
                ry += Regel(12, ry, w - 24, "<color=#7d756a>" + Taal.T("rd_markt_wacht", wacht) + "</color>") + 6;

            GUI.Label(new Rect(12, ry + 6, 110, 20), Taal.T("rd_eenheden"), Stijl.Klein);
            _eenheden = GUI.TextField(new Rect(124, ry, 160, 32), _eenheden ?? "", 10);
            ry += 40;
            // The unit field is parsed once and used for the cost preview and the limits of every
            // product.
            long eenheden = Getal(_eenheden);

            var producten = _t.markt ?? Array.Empty<Product>();
            if (producten.Length == 0) Leeg(ref ry, w, Taal.T("rd_geen_markt"));
            foreach (var p in producten)
            {
                var kop = Taal.T("rd_opkopen"); var dump = Taal.T("rd_dumpen");
                float kb = Knopbreedte(kop) + Knopbreedte(dump) + 22;
                Stijl.Vlak(new Rect(0, ry, w, 44), Rij);
                GUI.Label(new Rect(12, ry + 3, w - 24 - kb, 22),
                    p.naam + "  <size=12><color=#7d756a>· " + Opmaak.Getal(p.prijs) + " · ×" + Opmaak.Getal(p.factor) + "</color></size>",
                    Stijl.KopRegel);
                // The preview multiplies the typed units by the per-unit op and neer values and
                // truncates to long. For example, 10 units at op 2.5 show 25.
                GUI.Label(new Rect(12, ry + 23, w - 24 - kb, 18),
                    "<color=#7d756a>" + Taal.T("rd_markt_regel", Opmaak.Aantal(p.max), Opmaak.Geld((long)(eenheden * p.op)), Opmaak.Geld((long)(eenheden * p.neer))) + "</color>",
                    Stijl.KleinRegel);
                // Trading needs no wait, at least one unit and no more than the product's max. For
                // example, max 100 and 150 typed disables both buttons.
                bool wel = wacht == 0 && eenheden > 0 && eenheden <= p.max;
                float x = w - 12 - Knopbreedte(dump);
                if (Knop(new Rect(x, ry + 8, Knopbreedte(dump), 28), dump, wel))
                    TafelActie("/api/raad/markt", new OrderBody { product = p.product, richting = "neer", eenheden = eenheden, land = "" });
                x -= Knopbreedte(kop) + 6;
                if (Knop(new Rect(x, ry + 8, Knopbreedte(kop), 28), kop, wel))
                    TafelActie("/api/raad/markt", new OrderBody { product = p.product, richting = "op", eenheden = eenheden, land = "" });
                ry += 48;
            }
            ry += Regel(12, ry + 4, w - 24, "<i><color=#6f685e>" + Taal.T("rd_markt_uitleg") + "</color></i>") + 4;
            return ry + 8;
        }

        // --- Tafel: verdwijnen en opstaan ---

        float TekenVerdwijnen(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("rd_verdwijnen_kop"));
            // Members trigger disappearing through the table endpoint. The post window uses the
            // other route.
            ry = Verdwijnknop(ry, w, _t.verdwijnen, true);
            Kop(ref ry, w, Taal.T("rd_opstaan_kop"));
            ry += Regel(12, ry, w - 24, "<color=#8a8072>" + Taal.T("rd_opstaan_uitleg", _t.verlenging_zicht) + "</color>") + 6;
            // Standing up needs two clicks. It posts directly because the answer is a whisper
            // state, not a table.
            if (Zeker(new Rect(12, ry, Knopbreedte(Taal.T("rd_opstaan")) + 20, 30), "opstaan",
                      Taal.T("rd_opstaan")))
            {
                // Set by hand because this bypasses TafelActie. Knop already greys the button
                // while busy.
                _bezig = true;
                _start(_api.Post<Fluistering>("/api/raad/opstaan", null, a =>
                {
                    _bezig = false;
                    _melding = a != null ? (a.melding ?? "") : "";
                    // Ontvang applies the new membership, and Open is forced false either way, so
                    // the window closes after standing up.
                    Ontvang(a); Open = false;
                }, Fout));
            }
            return ry + 40;
        }

        /// Verdwijnen: aan tafel via de tafel, daarbuiten via de post.
        float Verdwijnknop(float ry, float w, Verdwijnen v, bool aanTafel)
        {
            // Without a positive cost there is no section at all and ry is returned unchanged.
            if (v == null || v.kosten <= 0) return ry;
            // The text receives 100 minus kans. For example, kans 25 is shown as 75.
            ry += Regel(12, ry, w - 24, "<color=#8a8072>" + Taal.T("rd_verdwijnen_uitleg",
                       Opmaak.Geld(v.kosten), 100 - v.kans, v.houden) + "</color>") + 6;
            // The server's reason is shown only when disappearing is not allowed.
            if (!v.kan && !string.IsNullOrEmpty(v.reden))
                ry += Regel(12, ry, w - 24, "<color=#a0574a>" + v.reden + "</color>") + 4;
            var ke = Taal.T("rd_verdwijn");
            // The confirm key "dood" is the same on both routes. The button is greyed unless
            // v.kan.
            if (Zeker(new Rect(12, ry, Knopbreedte(ke) + 20, 30), "dood", ke, v.kan))
            {
                if (aanTafel) TafelActie("/api/raad/verdwijnen");
                else PostActie("/api/raad/verdwijnen");
            }
            return ry + 42;
        }

        // --- De post ---

        void TekenPost(float breedte)
        {
            // Same frame as the table window but 560 tall, with a fixed subtitle.
            var box = Venster(breedte, 560f, Taal.T("rd_post_titel"), Taal.T("rd_post_onder"),
                () => PostOpen = false);
            // The frame may show before the first whisper arrives, but its content waits for one.
            if (!PostOpen || _f == null) return;

            float y = Melding(box, box.y + 66);
            var o = new Rect(box.x + 10, y, box.width - 20, box.yMax - y - 10f);
            var inhoud = new Rect(0, 0, o.width - 18, Math.Max(_inhoud, o.height - 4));
            _scroll = Aanraak.BeginScrollView(o, _scroll, inhoud);
            float w = inhoud.width;
            float ry = 4f;

            var keuzes = _f.keuzes ?? Array.Empty<Keuze>();
            // The choices section appears only when there are choices.
            if (keuzes.Length > 0)
            {
                Kop(ref ry, w, Taal.T("rd_keuzes"));
                foreach (var k in keuzes)
                {
                    // Each offer gets two buttons: buy out for the shown price, or stay.
                    var kp = Taal.T("rd_uitkopen", Opmaak.Geld(k.prijs));
                    var tr = Taal.T("rd_trouw");
                    float kb = Knopbreedte(kp) + Knopbreedte(tr) + 22;
                    Stijl.Vlak(new Rect(0, ry, w, 44), Rij);
                    GUI.Label(new Rect(12, ry + 3, w - 24 - kb, 22),
                        k.naam + "  <size=12><color=#7d756a>· " + Opmaak.Getal1(k.procent) + "%</color></size>",
                        Stijl.KopRegel);
                    float x = w - 12 - Knopbreedte(tr);
                    if (Knop(new Rect(x, ry + 8, Knopbreedte(tr), 28), tr))
                        PostActie($"/api/raad/keuze/{k.id}/trouw");
                    x -= Knopbreedte(kp) + 6;
                    if (Knop(new Rect(x, ry + 8, Knopbreedte(kp), 28), kp))
                        PostActie($"/api/raad/keuze/{k.id}/uitkopen");
                    ry += 48;
                }
                ry += 8;
            }

            Kop(ref ry, w, Taal.T("rd_enveloppen_kop"));
            var l = _f.enveloppen ?? Array.Empty<Envelop>();
            if (l.Length == 0) Leeg(ref ry, w, Taal.T("rd_geen_post"));
            foreach (var e in l)
            {
                // Accepted envelopes lose their accept button and show the accepted marker
                // instead.
                var aan = e.aangenomen ? null : Taal.T("rd_aannemen");
                float kb = aan != null ? Knopbreedte(aan) + 16 : 0;
                float tb = w - 24 - kb;
                // The row grows with the wrapped text plus 24, with a minimum of 44.
                float h = Mathf.Max(44, Stijl.Tekst.CalcHeight(new GUIContent(e.tekst), tb) + 24);
                Stijl.Vlak(new Rect(0, ry, w, h), Rij);
                Regel(12, ry + 3, tb, e.tekst, Stijl.Tekst);
                var onder = Opmaak.Geld(e.beloning) + "  ·  " + Taal.T("rd_uur", e.uur) +
                            (e.aangenomen ? "  ·  " + Taal.T("rd_aangenomen") : "");
                GUI.Label(new Rect(12, ry + h - 20, tb, 18), "<color=#7d756a>" + onder + "</color>", Stijl.KleinRegel);
                if (aan != null && Knop(new Rect(w - 12 - Knopbreedte(aan), ry + 8, Knopbreedte(aan), 28), aan))
                    PostActie($"/api/raad/envelop/{e.id}/aannemen");
                ry += h + 4;
            }

            var inJou = _f.in_jou ?? Array.Empty<InJou>();
            // Interests held in the player appear only when there are any. Whether each is a
            // family or a player holding picks the translation key.
            if (inJou.Length > 0)
            {
                ry += 8;
                Kop(ref ry, w, Taal.T("rd_in_jou_kop"));
                foreach (var k in inJou)
                    ry += Regel(12, ry, w - 24, "<color=#8a8072>" +
                               Taal.T(k.familie ? "rd_in_familie" : "rd_in_jou", Opmaak.Getal1(k.procent), k.dagen) + "</color>") + 4;
            }

            // Shown only to non-members with a positive cost, the same condition HeeftPost uses.
            // Members see this under the table's last tab.
            if (!Lid && _f.verdwijnen != null && _f.verdwijnen.kosten > 0)
            {
                ry += 8;
                Kop(ref ry, w, Taal.T("rd_verdwijnen_kop"));
                ry = Verdwijnknop(ry, w, _f.verdwijnen, false);
            }

            GUI.EndScrollView();
            // Shares _inhoud with the table window.
            _inhoud = ry + 10;
        }

        // --- Gegevens ---

        [Serializable]
        public class Envelop
        {
            public int id;
            public string tekst;
            public long beloning;
            public int uur;
            public bool aangenomen;
            /// <summary>
            /// A status of "open" enables withdrawing in the table tab. status_tekst is the text
            /// shown to the player.
            /// </summary>
            public string status, status_tekst;
        }

        /// <summary>
        /// An offer from the post. prijs appears on the buy-out button, and procent beside the
        /// name.
        /// </summary>
        [Serializable]
        public class Keuze
        {
            public int id;
            public string naam;
            public float procent;
            public long prijs;
        }

        /// <summary>
        /// One holding in the player, or in the player's family when familie is set, shown with
        /// procent and dagen.
        /// </summary>
        [Serializable]
        public class InJou
        {
            public int id;
            public float procent;
            public bool familie;
            public int dagen;
        }

        /// <summary>
        /// A kosten of 0 or less hides the section. kan enables the button, and reden is shown only
        /// when kan is false.
        /// </summary>
        [Serializable]
        public class Verdwijnen
        {
            public long kosten;
            public int kans, houden;
            public bool kan;
            public string reden;
        }

        /// <summary>
        /// The answer of /api/raad and of every post action. tafel drives Lid, uitnodiging starts
        /// the scene, and melding is shown after actions.
        /// </summary>
        [Serializable]
        public class Fluistering
        {
            public string fluistering;
            public bool tafel;               // zit je aan tafel?
            public bool uitnodiging;         // hij heeft je voor het eerst geroepen
            public InJou[] in_jou;
            public Keuze[] keuzes;
            public Envelop[] enveloppen;      // post die is opgedoken
            public Verdwijnen verdwijnen;
            public string melding;
        }

        /// <summary>
        /// bezet and jij choose the seat colour; jij takes precedence over bezet.
        /// </summary>
        [Serializable]
        public class Stoel
        {
            public int plek;
            public bool bezet, jij;
        }

        /// <summary>
        /// One interest row. familie switches the name to the family form, and procent is shown
        /// with one decimal.
        /// </summary>
        [Serializable]
        public class Belang
        {
            public int id;
            public string doel;
            public bool familie;
            public float procent;
            public long prijs, opgebracht;
            public string status, status_tekst;
        }

        /// <summary>
        /// The string id is sent as EnvelopBody.loopbaan; naam labels the chip.
        /// </summary>
        [Serializable]
        public class Loopbaan
        {
            public string id;
            public string naam;
        }

        /// <summary>
        /// The int id is sent as EnvelopBody.schaal.
        /// </summary>
        [Serializable]
        public class Schaal
        {
            public int id;
            public string naam;
        }

        /// <summary>
        /// op and neer are per-unit amounts multiplied by the typed units for the preview. max caps
        /// how many units one order may have.
        /// </summary>
        [Serializable]
        public class Product
        {
            public string product, naam;
            public float prijs, factor;
            public long max;
            public float op, neer;
        }

        /// <summary>
        /// A non-empty stem is appended to the key rd_jouw_stem_. ja, nee and uur fill the result
        /// line.
        /// </summary>
        [Serializable]
        public class Besluit
        {
            public int id;
            public string tekst, soort;
            public string status, status_tekst, stem;
            public int ja, nee, uur;
        }

        /// <summary>
        /// The whole table state, replaced by every table fetch and every table action response.
        /// </summary>
        [Serializable]
        public class Tafel
        {
            public long geld, wit;
            public int lagen, zicht;
            public string continent;
            public int dagen, verlengd, verlenging_zicht;
            /// <summary>
            /// Lines for the invitation scene, shown one at a time. Teken requires at least one.
            /// </summary>
            public string[] uitnodiging;
            public Stoel[] stoelen;
            public int stoelen_wereld;
            public Belang[] belangen;
            public int belangen_max;
            public int procent_min, procent_max;
            public Envelop[] enveloppen;
            public Loopbaan[] loopbanen;
            public Schaal[] schalen;
            public long beloning_min;
            public string markt_land;
            public Product[] markt;
            public int markt_wacht_uur;
            public Besluit[] besluiten;
            public int gekrabd;
            public Verdwijnen verdwijnen;
            public string melding;
        }

        /// <summary>
        /// Request bodies for the table actions. procent is already rounded by the slider.
        /// </summary>
        [Serializable] class InvesteerBody { public string soort, naam; public float procent; }
        /// <summary>
        /// The reward is read as a long and sent in a float field.
        /// </summary>
        [Serializable] class EnvelopBody { public string loopbaan; public int schaal; public string land; public float beloning; }
        /// <summary>
        /// Orders from the market tab always send an empty land. richting is "op" to buy and "neer"
        /// to dump.
        /// </summary>
        [Serializable] class OrderBody { public string product, richting; public float eenheden; public string land; }
        /// <summary>
        /// true for rd_voor and false for rd_tegen.
        /// </summary>
        [Serializable] class StemBody { public bool ja; }
    }
}
