/*
 * Draws an in-game network window with Unity's immediate-mode GUI, driven entirely by one server
 * status object (`NetwerkAntwoord`). The status is fetched when the window opens and again
 * whenever 15 seconds have passed while it stays open. Teken runs on every GUI pass: it draws a
 * fixed header and tab row, then a scroll view whose content height is the height measured on the
 * previous pass. Every button goes through Actie, which posts to a server path and replaces the
 * whole cached status with the answer. `_bezig` blocks a second request until the answer or error
 * arrives, and destructive buttons need two clicks, tracked in `_bevestig`.
 */
using System;
using System.Collections;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    // Het Netwerk-scherm: drie tabbladen op één plek.
    //   Contacten — de mensen achter de zaak. Ieder levert iets en kost geld per
    //   week. Nieuwe kandidaten in de stad kun je leren kennen.
    //   Lagen     — je eigen gezichten onder een andere naam. Ze moeten eerst
    //   rijpen en kosten ook geld per week.
    //   Natrekken — een straatnaam laten natrekken via een van je contacten.
    public sealed class Netwerkscherm
    {
        /// <summary>
        /// Seconds between automatic refetches. Teken compares this against `realtimeSinceStartup`,
        /// so the interval ignores the game's time scale.
        /// </summary>
        private const float Verversen = 15f;
        /// <summary>
        /// Translation keys for the tab labels. The index into this array is the value of `_tab`,
        /// and the 0 / 1 / else branch in Teken depends on this order.
        /// </summary>
        private static readonly string[] Tabs = { "nw_tab_contacten", "nw_tab_lagen", "nw_tab_natrekken" };

        private readonly Api _api;
        /// <summary>
        /// The class has no MonoBehaviour of its own, so every request enumerator returned by Api
        /// is run through this coroutine starter supplied by the owner.
        /// </summary>
        private readonly Func<IEnumerator, Coroutine> _start;
        /// <summary>
        /// Stays null until the first Get or Post answer arrives; until then Teken shows only a
        /// loading line.
        /// </summary>
        private NetwerkAntwoord? _data;
        /// <summary>
        /// Set by Actie and cleared in its success or error callback. While it is true, further
        /// actions are ignored, Knop buttons are disabled and the periodic refresh waits; Laad does
        /// not set it.
        /// </summary>
        private bool _bezig;
        private int _tab;
        /// <summary>
        /// Contact chosen for a trace, by id; -1 means none. TekenNatrekken replaces any id that is
        /// not among the eligible contacts with the first eligible one.
        /// </summary>
        private int _natrekContact = -1;
        private string _straatnaam = "";
        /// <summary>
        /// Index into `_data.doelen` for the target chips. TekenLaagsoorten resets it to 0 when a
        /// refresh leaves the list shorter than this index.
        /// </summary>
        private int _doel;
        private Vector2 _scroll;
        /// <summary>
        /// Content height measured at the end of the previous Teken; the starting value gives the
        /// first scroll view a size before anything has been drawn.
        /// </summary>
        private float _inhoudHoogte = 900f;
        /// <summary>
        /// Pending confirmation key: "c" plus a contact id, or "l" plus a layer id. It is cleared
        /// on toggle, tab switch and every action, so an armed button never stays armed across
        /// those.
        /// </summary>
        private string _bevestig = "";
        private string _melding = "";
        /// <summary>
        /// Time of the last fetch. The starting value lies far in the past, so the first check in
        /// Teken already counts as overdue.
        /// </summary>
        private float _opgehaald = -100f;

        public bool Open { get; private set; }
        /// <summary>
        /// Optional callback, invoked after each successful action so the owner can update its own
        /// display.
        /// </summary>
        public Action? Vernieuwen;

        public Netwerkscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Opening always starts a fresh Laad. Any pending confirmation is dropped both when
        /// opening and when closing.
        /// </summary>
        public void Wissel()
        {
            Open = !Open;
            _bevestig = "";
            if (Open) Laad();
        }

        /// <summary>
        /// Only hides the window. Data, tab, scroll position and an armed confirmation are kept;
        /// reopening through Wissel clears the confirmation.
        /// </summary>
        public void Sluit() => Open = false;

        private void Laad()
        {
            // The time is stamped before the request starts, so a slow answer does not trigger a
            // new request on every GUI pass during the next 15 seconds.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<NetwerkAntwoord>("/api/netwerk", a => _data = a, Fout));
        }

        /// <summary>
        /// Shared error callback for Get and Post. It releases the busy lock and shows the server's
        /// text as the message; the code is ignored, and `_data` is left as it was, so the last
        /// known status stays visible.
        /// </summary>
        private void Fout(long code, string tekst)
        {
            _bezig = false;
            _melding = tekst;
        }

        // Een actie: server rekent, stuurt de status terug, het scherm neemt 't over.
        private void Actie(string pad, object? body = null)
        {
            // Only one action can be in flight; a click while busy is dropped, not queued.
            if (_bezig) return;
            _bezig = true;
            _bevestig = "";
            // The answer replaces the entire status, so the screen redraws from the server's
            // numbers instead of adjusting values locally. The message becomes the server's text,
            // or empty if there is none, which clears the message from an earlier action.
            _start(_api.Post<NetwerkAntwoord>(pad, body, a =>
            {
                _bezig = false;
                _data = a;
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        /// <summary>
        /// Must be called from OnGUI, because Unity's immediate mode draws the controls and detects
        /// their clicks in the same call; `breedte` is the available screen width.
        /// </summary>
        public void Teken(float breedte)
        {
            if (!Open) return;
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Stijl.Verduister(breedte);
            // Window width is capped at 960 and otherwise keeps 20 px clear: a width of 800 gives
            // 780, a width of 1200 gives 960.
            float breedteVenster = Mathf.Min(960f, breedte - 20f);
            Rect vak = Stijl.VensterVak(breedte, breedteVenster, Hulp.HoofdstukVan("netwerk"));
            Stijl.PaneelVlak(vak, Stijl.PaneelVol);

            // VAST bovenblok: kop, knop en tabs blijven op hun plek terwijl de
            // inhoud eronder eindeloos mag scrollen.
            string sluiten = Taal.T("nw_sluiten");
            float breedteSluiten = Stijl.KnopBreedte(sluiten);
            // Title and motto get the window width minus the close button minus 50 px, so they
            // never run under the button.
            GUI.Label(new Rect(vak.x + 20f, vak.y + 12f, vak.width - breedteSluiten - 50f, 32f), Taal.T("nw_titel"), Stijl.Titel);
            string motto = "<i>" + Taal.T("nw_motto") + "</i>";
            // Motto height is measured at the same width it is drawn with, so the tab row starts
            // below however many lines the motto wraps to.
            float koppen = Stijl.Klein.CalcHeight(new GUIContent(motto), vak.width - breedteSluiten - 50f);
            GUI.Label(new Rect(vak.x + 20f, vak.y + 42f, vak.width - breedteSluiten - 50f, koppen), motto, Stijl.Klein);
            // Returns straight after closing, so nothing else is drawn or clicked on this pass.
            if (GUI.Button(new Rect(vak.xMax - breedteSluiten - 16f, vak.y + 14f, breedteSluiten, 30f), sluiten, Stijl.Knop)) { Open = false; return; }

            // Tabs start at least 18 px below the motto's top: a koppen of 14 gives `vak.y` + 64,
            // a koppen of 40 gives `vak.y` + 86.
            float ry = vak.y + 46f + Mathf.Max(18f, koppen);
            float tx = vak.x + 20f;
            for (int i = 0; i < Tabs.Length; i++)
            {
                string tekst = Taal.T(Tabs[i]);
                // Each tab chip is as wide as its translated label plus 14 px, with a 6 px gap;
                // the tab row does not wrap.
                float tb = Stijl.ChipBreedte(tekst) + 14f;
                if (Stijl.ChipKnop(new Rect(tx, ry, tb, 28f), tekst, _tab == i))
                {
                    // A tab switch scrolls to the top and drops an armed confirmation, so a
                    // "sure?" from another tab cannot be confirmed unseen.
                    _tab = i; _bevestig = ""; _scroll = Vector2.zero;
                }
                tx += tb + 6f;
            }
            ry += 36f;

            if (!string.IsNullOrEmpty(_melding))
            {
                // The message stays until the next successful action or error replaces it; there
                // is no timeout.
                string m = "<color=#c9a24f>" + _melding + "</color>";
                float hm = Stijl.Tekst.CalcHeight(new GUIContent(m), vak.width - 40f);
                GUI.Label(new Rect(vak.x + 20f, ry, vak.width - 40f, hm), m, Stijl.Tekst);
                ry += hm + 4f;
            }

            // The viewport fills the rest of the window below the header, with a 10 px margin.
            Rect kijk = new Rect(vak.x + 10f, ry, vak.width - 20f, vak.yMax - ry - 10f);
            // Returns before the scroll view begins, so no matching EndScrollView is needed.
            if (_data == null) { GUI.Label(new Rect(kijk.x + 10f, kijk.y + 10f, kijk.width - 20f, 24f), Taal.T("nw_laden"), Stijl.Tekst); return; }

            // Leaves 18 px for the vertical scrollbar. Height is last pass's measure but never
            // less than the viewport: a measure of 500 with a viewport of 600 gives 596.
            Rect inhoud = new Rect(0f, 0f, kijk.width - 18f, Math.Max(_inhoudHoogte, kijk.height - 4f));
            _scroll = Aanraak.BeginScrollView(kijk, _scroll, inhoud, false, false);
            // Inside the scroll view, coordinates are relative to the content rect, which is why
            // every section below draws from x 0 and the returned y values.
            float w = inhoud.width;

            string onderschrift;
            // The header image goes at the content's top. The y below it is then threaded through
            // each Teken* method, and each returns the next free y.
            float ody = BeeldBank.Kopbeeld(0f, w, BeeldBank.Nacht(Kopbeeld(out onderschrift)), onderschrift);
            ody = TekenKop(ody, w);
            if (_tab == 0) { ody = TekenContacten(ody, w); ody = TekenKandidaten(ody, w); }
            else if (_tab == 1) { ody = TekenMijnLagen(ody, w); ody = TekenLaagsoorten(ody, w); }
            else { ody = TekenNatrekken(ody, w); }
            GUI.EndScrollView();
            // The new height only takes effect on the next pass, so content that grows shows in
            // full one frame later.
            _inhoudHoogte = ody + 10f;
        }

        // Welk gezicht bij het scherm hoort. Voorkeur: een contact dat werkt.
        private string? Kopbeeld(out string? onderschrift)
        {
            // Chooses the header face for the current tab; called only after Teken has checked
            // that `_data` is not null.
            onderschrift = null;
            if (_tab == 0)
            {
                Contact? beste = null;
                // Keeps the first contact whose role has a face, and replaces it only when a later
                // one works and the kept one does not. For contacts A (not working), B (working)
                // and C (working), A is kept first, B replaces it and C does not: the result is
                // the first working contact with a face, or else the first contact with a face.
                foreach (Contact c in _data!.contacten ?? Array.Empty<Contact>())
                    if (BeeldBank.ContactNaam(c.rol) == null) continue;
                    else if (beste == null || (c.werkt && !beste.werkt)) beste = c;
                if (beste == null) return BeeldBank.ContactNaam("rechter");
                onderschrift = beste.rol_naam;
                return BeeldBank.ContactNaam(beste.rol);
            }
            if (_tab == 1)
            {
                // Uses the first own layer whose type has a face, with that type's name as the
                // caption; otherwise a fixed fallback face is shown.
                foreach (MijnLaag l in _data!.mijn_lagen ?? Array.Empty<MijnLaag>())
                    if (BeeldBank.ContactNaam(l.soort) != null) { onderschrift = l.soort_naam; return BeeldBank.ContactNaam(l.soort); }
                return BeeldBank.ContactNaam("stroman");
            }
            // The trace tab always uses one fixed face, without a caption.
            return BeeldBank.ContactNaam("brievenbus");
        }

        // Een regel tekst met de hoogte die hij precies nodig heeft.
        private static float Regel(float x, float y, float breedte, string tekst, GUIStyle? stijl = null)
        {
            stijl ??= Stijl.Klein;
            // At least 18 px tall even for empty text; the height is returned so the caller can
            // advance its y.
            float h = Mathf.Max(18f, stijl.CalcHeight(new GUIContent(tekst), breedte));
            GUI.Label(new Rect(x, y, breedte, h), tekst, stijl);
            return h;
        }

        /// <summary>
        /// Measures like Regel without drawing, but counts empty text as 0 while Regel still takes
        /// 18 px. That is why optional lines are only drawn when they are not empty, matching this
        /// measurement.
        /// </summary>
        private static float Hoogte(float breedte, string tekst, GUIStyle? stijl = null) =>
            string.IsNullOrEmpty(tekst) ? 0f : Mathf.Max(18f, (stijl ?? Stijl.Klein).CalcHeight(new GUIContent(tekst), breedte));

        private static void Kop(ref float ry, float w, string tekst) => Stijl.SectieKop(ref ry, w, tekst);

        private static void Leeg(ref float ry, float w, string tekst) => Stijl.LeegRegel(ref ry, w, tekst);

        private static float Knopbreedte(string tekst) => Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;

        private bool Knop(Rect r, string tekst, bool aan = true)
        {
            // Disabled while busy or when `aan` is false. `GUI.enabled` is reset to true
            // afterwards so the controls that follow are unaffected.
            GUI.enabled = aan && !_bezig;
            bool gedrukt = GUI.Button(r, tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            return gedrukt;
        }

        // De ruimte die rechts voor de knoppen van één kaart gereserveerd moet
        // worden: zo smal als er echt woorden in staan, niet veertig tekens breed.
        private static float Knoppenbreedte(params string[] labels) => labels.Where(l => l != null).Sum(l => Knopbreedte(l) + 6f) + 8f;

        // Keuzelijn die meebreekt. Teken==false legt alleen uit hoe hoog de rij is,
        // zodat de kaart hem kan optellen bij de woorden die eronder staan.
        private static float Chips(float x, float y, float breedte, string[] labels, int gekozen, bool teken, Action<int>? kies = null)
        {
            // Lays chips out left to right and wraps them onto 32 px rows.
            float hx = x, hy = y;
            for (int i = 0; i < labels.Length; i++)
            {
                // A chip is never wider than the whole row.
                float cb = Mathf.Min(breedte, Stijl.ChipBreedte(labels[i]) + 12f);
                // Wraps only when the chip would overflow and is not first on its row, so an
                // overly wide chip still gets a row of its own.
                if (hx + cb > x + breedte && hx > x) { hx = x; hy += 32f; }
                if (teken && Stijl.ChipKnop(new Rect(hx, hy, cb, 26f), labels[i], gekozen == i)) kies?.Invoke(i);
                hx += cb + 6f;
            }
            // Returns the number of rows times 32. For example, three 150 px chips in a width of
            // 320: the second starts at 156 and ends at 306, so it fits; the third would start at
            // 312 and overflow, so it wraps, giving a height of 64.
            return labels.Length == 0 ? 0f : hy - y + 32f;
        }

        // De effecten van een contact, in goud.
        private static string Effecten(string[] lijst) =>
            lijst == null || lijst.Length == 0 ? "" : "<color=#c9a24f>" + string.Join("  ·  ", lijst) + "</color>";

        // --- KOP: geld, en de stand van contacten en lagen ---
        private float TekenKop(float ry, float w)
        {
            // The layer summary (count, visibility, drag-along) is only shown once the player has
            // at least one layer.
            string contacten = _data.lagen > 0
                ? Taal.T("nw_lagen_regel", _data.lagen, Opmaak.Getal1(_data.zicht_procent), _data.meesleur_procent)
                : Taal.T("nw_geen_lagen");
            ry += Regel(10f, ry, w - 20f, Taal.T("nw_geld", Opmaak.Geld(_data.geld), "<color=#e3c27a>" + Opmaak.Geld(_data.wit) + "</color>"), Stijl.Kop) + 2f;
            ry += Regel(10f, ry, w - 20f, Taal.T("nw_contacten_regel", _data.aantal_contacten, _data.max_contacten) + "  ·  " + contacten) + 10f;
            return ry;
        }

        // --- CONTACTEN ---
        private float TekenContacten(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("nw_mijn_contacten"));
            Contact[] alle = _data.contacten ?? Array.Empty<Contact>();
            if (alle.Length == 0) { Leeg(ref ry, w, Taal.T("nw_geen_contacten")); return ry; }

            foreach (Contact c in alle)
            {
                // Only the status "actief" gets pay and favour buttons. Other statuses show their
                // `status_tekst` instead, and the farewell button uses the "vergeten" label rather
                // than "stoppen".
                bool actief = c.status == "actief";
                string betalen = actief ? Taal.T("nw_betalen", Opmaak.Geld(c.weekloon)) : null;
                // While a favour timer runs, the label shows the hours left, and the button is
                // disabled below.
                string smeren = actief ? (c.gunst_uur > 0 ? Taal.T("nw_gunst_uur", c.gunst_uur) : Taal.T("nw_gunst")) : null;
                string afscheid = _bevestig == "c" + c.id.ToString() ? Taal.T("nw_zeker") : Taal.T(actief ? "nw_stoppen" : "nw_vergeten");
                // For an inactive contact, `betalen` and `smeren` are null; Knoppenbreedte skips
                // them, so only the farewell button's width is reserved.
                float kb = Knoppenbreedte(betalen, smeren, afscheid);
                // Text width is the card minus the 56 px icon column, a 12 px margin and the
                // buttons, with 160 px as the floor.
                float tb = Mathf.Max(160f, w - 56f - 12f - kb);

                string kop = c.naam + " <size=12><color=#9c9488>· " + c.rol_naam + " · " + c.stad_naam + ", " + c.land_naam + "</color></size>";
                string status = !actief ? "<color=#c8553d>" + c.status_tekst + "</color>"
                    : c.werkt ? "<color=#7fa66a>" + Taal.T("nw_werkt") + "</color>"
                    : "<color=#9c9488>" + Taal.T("nw_werkt_niet", _data.effect_relatie) + "</color>";
                string cijfers = Taal.T("nw_cijfers", c.relatie, c.afhankelijkheid, c.betrouwbaarheid, Opmaak.Getal1(c.risico));
                string voorkeur = string.IsNullOrEmpty(c.voorkeur) ? "" : "  ·  " + c.voorkeur;
                string uitleg = status + "  ·  " + cijfers + (actief ? "  ·  " + (c.betaald_uur > 0 ? Taal.T("nw_betaald_uur", c.betaald_uur) : Taal.T("nw_niet_betaald")) + voorkeur : "");
                string effecten = Effecten(c.effecten);

                // Precomputed with Hoogte at the same width and styles used for drawing below, so
                // the card background matches the text. The 12 is for the relation bar;
                // `kan_natrekken` adds 20 for its unmeasured last line, and 76 keeps room for the
                // icon and buttons.
                float hoog = 8f + Hoogte(tb, kop, Stijl.Kop) + 12f + Hoogte(tb, uitleg) + Hoogte(tb, effecten) + 8f;
                if (c.kan_natrekken) hoog += 20f;
                hoog = Mathf.Max(hoog, 76f);

                Rect kaart = new Rect(0f, ry, w, hoog);
                // Working contacts get a stronger card tint.
                Stijl.Vlak(kaart, new Color(0.79f, 0.64f, 0.31f, c.werkt ? 0.07f : 0.025f));
                BeeldBank.TekenOfLetter(new Rect(6f, ry + 6f, 42f, 42f), BeeldBank.Icoon(c.rol), c.rol_naam, c.werkt);

                float tekstY = ry + 4f;
                tekstY += Regel(56f, tekstY, tb, kop, Stijl.Kop);

                // Relatiebalk met een streep bij de drempel waarop het effect begint.
                Rect balk = new Rect(56f, tekstY + 4f, Mathf.Min(260f, tb), 6f);
                // Fill is `relatie` / `plafond`, with Max(1) preventing a division by zero when
                // `plafond` is 0: a relation of 30 with a ceiling of 100 fills 0.3.
                Stijl.Balk(balk, c.relatie / (float)Mathf.Max(1, _data.plafond), c.werkt ? Stijl.Groen : Stijl.Goud);
                // The threshold tick sits at `effect_relatie` / `plafond` of the bar's width: with
                // a width of 260, an effect relation of 60 and a ceiling of 100, it is at 156 px.
                Stijl.Vlak(new Rect(balk.x + balk.width * _data.effect_relatie / Mathf.Max(1, _data.plafond), balk.y - 2f, 1f, 10f), Stijl.Wit);
                tekstY += 12f;

                tekstY += Regel(56f, tekstY, tb, uitleg);
                if (!string.IsNullOrEmpty(effecten)) tekstY += Regel(56f, tekstY, tb, effecten);
                // Its height is not added to tekstY, because the fixed 20 in hoog already covers
                // this line.
                if (c.kan_natrekken) Regel(56f, tekstY, tb, "<color=#9c9488>" + Taal.T("nw_kan_natrekken", Opmaak.Geld(c.natrek_prijs)) + "</color>");

                // Afscheid helemaal rechts; smeren en betalen ernaast op dezelfde regel.
                float bx = kaart.xMax - 8f;
                // Buttons are placed right to left, starting 8 px inside the card's edge with 6 px
                // gaps, in the same order Knoppenbreedte reserved for them.
                float bw = Knopbreedte(afscheid);
                bx -= bw;
                // The first click arms the button, the second click on the same card posts the
                // stop. Arming another card replaces the key, so only one confirmation is pending
                // at a time.
                if (Knop(new Rect(bx, ry + 8f, bw, 28f), afscheid))
                {
                    if (_bevestig == "c" + c.id.ToString()) Actie($"/api/netwerk/contact/{c.id}/stoppen");
                    else _bevestig = "c" + c.id.ToString();
                }
                if (actief)
                {
                    bx -= 6f + Knopbreedte(smeren);
                    if (Knop(new Rect(bx, ry + 8f, Knopbreedte(smeren), 28f), smeren, c.gunst_uur <= 0)) Actie($"/api/netwerk/contact/{c.id}/gunst");
                    bx -= 6f + Knopbreedte(betalen);
                    // Paying is enabled only when the cash shown covers the weekly wage.
                    if (Knop(new Rect(bx, ry + 8f, Knopbreedte(betalen), 28f), betalen, _data.geld >= c.weekloon)) Actie($"/api/netwerk/contact/{c.id}/betalen");
                }

                ry += hoog + 4f;
            }
            return ry + 8f;
        }

        // --- KANDIDATEN: wie er in de stad te vinden is, en wat kennismaken kost ---
        private float TekenKandidaten(float ry, float w)
        {
            // The city name is shown in upper case, with null treated as empty.
            Kop(ref ry, w, Taal.T("nw_in_stad", (_data.stad_naam ?? "").ToUpperInvariant()));
            ry += Regel(12f, ry, w - 24f, "<i>" + Taal.T("nw_kennismaken_uitleg") + "</i>") + 6f;

            Kandidaat[] alle = _data.kandidaten ?? Array.Empty<Kandidaat>();
            if (alle.Length == 0) { Leeg(ref ry, w, Taal.T("nw_niemand_hier")); return ry; }

            foreach (Kandidaat k in alle)
            {
                string knop = Taal.T("nw_kennismaken", Opmaak.Geld(k.prijs));
                float tb = Mathf.Max(160f, w - 56f - 12f - Knoppenbreedte(knop));
                // Candidates that are not available get a muted name, a dimmed icon and a disabled
                // button; `reden` explains why.
                string kop = (k.kan ? k.rol_naam : "<color=#9c9488>" + k.rol_naam + "</color>")
                           + " <size=12><color=#9c9488>· " + k.naam + "</color></size>";
                string cijfers = Taal.T("nw_kandidaat_regel", Opmaak.Geld(k.weekloon), k.betrouwbaarheid, Opmaak.Getal1(k.risico))
                               + (string.IsNullOrEmpty(k.via) ? "" : "  ·  " + k.via);
                string effecten = Effecten(k.effecten);
                string reden = string.IsNullOrEmpty(k.reden) ? "" : "<color=#c8553d>" + k.reden + "</color>";
                float hoog = Mathf.Max(54f, 8f + Hoogte(tb, kop, Stijl.Kop) + Hoogte(tb, cijfers) + Hoogte(tb, effecten) + Hoogte(tb, reden) + 6f);

                Rect kaart = new Rect(0f, ry, w, hoog);
                Stijl.Vlak(kaart, new Color(1f, 1f, 1f, k.kan ? 0.045f : 0.02f));
                // Saves and restores GUI.color, so the 55% alpha dims only the icon.
                Color was = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, k.kan ? 1f : 0.55f);
                BeeldBank.TekenOfLetter(new Rect(6f, ry + 6f, 42f, 42f), BeeldBank.Icoon(k.rol), k.rol_naam, false);
                GUI.color = was;

                float tekstY = ry + 4f;
                tekstY += Regel(56f, tekstY, tb, kop, Stijl.Kop);
                tekstY += Regel(56f, tekstY, tb, cijfers);
                if (!string.IsNullOrEmpty(effecten)) tekstY += Regel(56f, tekstY, tb, effecten);
                if (!string.IsNullOrEmpty(reden)) tekstY += Regel(56f, tekstY, tb, reden);

                float bb = Knopbreedte(knop);
                // Sends no body; the candidate is identified only by its role in the path.
                if (Knop(new Rect(kaart.xMax - 8f - bb, ry + 8f, bb, 28f), knop, k.kan)) Actie("/api/netwerk/kennismaken/" + k.rol);

                ry += hoog + 4f;
            }
            return ry + 8f;
        }

        // --- MIJN LAGEN: mijn eigen gezichten, de status erachter en één knop ---
        private float TekenMijnLagen(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("nw_mijn_lagen"));
            ry += Regel(12f, ry, w - 24f, "<i>" + Taal.T("nw_lagen_uitleg", _data.rijp_dagen) + "</i>") + 6f;

            MijnLaag[] alle = _data.mijn_lagen ?? Array.Empty<MijnLaag>();
            // Does not return when empty, so broken layers are still listed below, unlike the
            // contacts section.
            if (alle.Length == 0) Leeg(ref ry, w, Taal.T("nw_geen_mijn_lagen"));
            foreach (MijnLaag l in alle)
            {
                string opheffen = _bevestig == "l" + l.id.ToString() ? Taal.T("nw_zeker") : Taal.T("nw_opheffen");
                float tb = Mathf.Max(200f, w - 24f - Knoppenbreedte(opheffen));
                string kop = l.naam + " <size=12><color=#9c9488>· " + l.soort_naam + " · " + l.land_naam + "</color></size>";
                // A ripe layer shows what it counts for; an unripe one shows the hours left until
                // it is ripe.
                string status = l.rijp
                    ? "<color=#7fa66a>" + Taal.T("nw_telt", l.telt) + "</color>"
                    : "<color=#c9a24f>" + Taal.T("nw_rijpt", l.rijp_uur) + "</color>";
                // Optional parts: the target name when one is present, loyalty only when it is 0
                // or more, and arrears only when they are above 0.
                string uitleg = status + "  ·  " + Taal.T("nw_kosten_week", Opmaak.Geld(l.kosten_week)) +
                                (string.IsNullOrEmpty(l.doel_naam) ? "" : "  ·  " + Taal.T("nw_gezicht_van", l.doel_naam)) +
                                (l.loyaliteit >= 0 ? "  ·  " + Taal.T("nw_loyaliteit", l.loyaliteit) : "") +
                                (l.achterstand > 0 ? "  ·  <color=#c8553d>" + Taal.T("nw_achterstand", Opmaak.Rondes(l.achterstand)) + "</color>" : "");
                // No icon column here, so text starts at 12 px and its width only subtracts 24 px
                // and the button.
                float hoog = Mathf.Max(46f, 8f + Hoogte(tb, kop, Stijl.Kop) + Hoogte(tb, uitleg) + 6f);

                Rect kaart = new Rect(0f, ry, w, hoog);
                Stijl.Vlak(kaart, new Color(0.79f, 0.64f, 0.31f, l.rijp ? 0.07f : 0.03f));
                float tekstY = ry + 4f;
                tekstY += Regel(12f, tekstY, tb, kop, Stijl.Kop);
                Regel(12f, tekstY, tb, uitleg);

                float bb = Knopbreedte(opheffen);
                // Same two-click confirmation, with the prefix "l", so a layer and a contact with
                // the same id never share a key.
                if (Knop(new Rect(kaart.xMax - 8f - bb, ry + 8f, bb, 28f), opheffen, true))
                {
                    if (_bevestig == "l" + l.id.ToString()) Actie($"/api/netwerk/laag/{l.id}/opheffen");
                    else _bevestig = "l" + l.id.ToString();
                }
                ry += hoog + 4f;
            }

            // Broken layers are listed as plain lines, without buttons.
            foreach (Gebroken b in _data.gebroken ?? Array.Empty<Gebroken>())
                ry += Regel(12f, ry, w - 24f, "<color=#c8553d>·</color> <color=#9c9488>" + Taal.T("nw_gebroken", b.naam, b.soort_naam) + "</color>") + 2f;
            return ry + 8f;
        }

        // --- OPRICHTEN: eerst de soort (met uitleg), dan het doel als de soort dat vraagt ---
        private float TekenLaagsoorten(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("nw_oprichten_in", (_data.land_naam ?? "").ToUpperInvariant()));
            ry += Regel(12f, ry, w - 24f, Taal.T("nw_losheid", _data.losheid)) + 6f;

            Doel[] doelen = _data.doelen ?? Array.Empty<Doel>();
            // Keeps `_doel` inside the list when a refresh returns fewer targets.
            if (_doel >= doelen.Length) _doel = 0;

            foreach (Laagsoort s in _data.laagsoorten ?? Array.Empty<Laagsoort>())
            {
                string knop = Taal.T("nw_oprichten", Opmaak.Geld(s.prijs));
                float tb = Mathf.Max(200f, w - 24f - Knoppenbreedte(knop));
                string naam = s.kan ? s.naam : "<color=#9c9488>" + s.naam + "</color>";
                string wat = Taal.T("nw_soort_regel", Opmaak.Geld(s.kosten_week), s.telt, Opmaak.Getal1(s.breuk));
                string uitleg = "<i>" + s.uitleg + "</i>";
                string reden = string.IsNullOrEmpty(s.reden) ? "" : "<color=#c8553d>" + s.reden + "</color>";
                // Target chips appear only when the type asks for a target and there is at least
                // one to choose.
                bool doel = s.doel && doelen.Length > 0;
                // Voor het tellen: precies dezelfde rij als Chips hieronder
                // tekent, anders loopt de klik van de doel-chips uit de pas.
                float dh = doel ? Chips(12f, 0f, tb, doelen.Select(d => d.naam).ToArray(), _doel, false) : 0f;
                // `dh` is measured with the same x, width and labels that the Chips call below
                // draws with. Chip height does not depend on y, so the card height matches the
                // chips that are actually drawn.
                float hoog = Mathf.Max(48f, 8f + Hoogte(tb, naam, Stijl.Kop) + Hoogte(tb, wat) + Hoogte(tb, uitleg) + Hoogte(tb, reden) + dh + 6f);

                Rect kaart = new Rect(0f, ry, w, hoog);
                Stijl.Vlak(kaart, new Color(1f, 1f, 1f, s.kan ? 0.045f : 0.02f));

                float tekstY = ry + 4f;
                tekstY += Regel(12f, tekstY, tb, naam, Stijl.Kop);
                tekstY += Regel(12f, tekstY, tb, wat);
                tekstY += Regel(12f, tekstY, tb, uitleg);
                if (!string.IsNullOrEmpty(reden)) tekstY += Regel(12f, tekstY, tb, reden);
                if (doel) Chips(12f, tekstY + 2f, tb, doelen.Select(d => d.naam).ToArray(), _doel, true, i => _doel = i);

                float bb = Knopbreedte(knop);
                // Sends the chosen target's id, or an empty string when the type needs none. The
                // `_doel` selection is shared by all types, so one choice applies to whichever
                // type's button is clicked.
                if (Knop(new Rect(kaart.xMax - 8f - bb, ry + 8f, bb, 28f), knop, s.kan))
                    Actie("/api/netwerk/laag/" + s.id, new LaagBody { doel = s.doel && doelen.Length > 0 ? doelen[_doel].id : "" });

                ry += hoog + 4f;
            }
            return ry + 8f;
        }

        // --- NATREKKEN: een straatnaam via een gekozen contact, en de lopende onderzoeken ---
        private float TekenNatrekken(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("nw_natrekken"));
            ry += Regel(12f, ry, w - 24f, "<i>" + Taal.T("nw_natrekken_uitleg") + "</i>") + 6f;

            // Only contacts that the server marks with `kan_natrekken` are offered for a trace.
            Contact[] wie = (_data.contacten ?? Array.Empty<Contact>()).Where(c => c.kan_natrekken).ToArray();
            if (wie.Length == 0)
            {
                Leeg(ref ry, w, Taal.T("nw_niemand_natrekken", _data.effect_relatie));
            }
            else
            {
                // Falls back to the first eligible contact when the stored id is -1 or no longer
                // in the list, so `gekozen` below is always a valid index.
                if (wie.All(c => c.id != _natrekContact)) _natrekContact = wie[0].id;
                string[] opties = wie.Select(c => c.rol_naam + " " + c.naam + " (" + Opmaak.Geld(c.natrek_prijs) + ")").ToArray();
                int gekozen = Array.FindIndex(wie, c => c.id == _natrekContact);
                // Chips returns the full height including its last row; subtracting 32 and then
                // adding 34 leaves the total height plus 2, so one row advances y by 34.
                ry += Chips(12f, ry, w - 24f, opties, gekozen, true, i => { _natrekContact = wie[i].id; }) - 32f;
                ry += 34f;

                GUI.Label(new Rect(12f, ry + 6f, 120f, 20f), Taal.T("nw_straatnaam"), Stijl.Klein);
                // The street name is capped at 40 characters; null is shown as an empty field.
                _straatnaam = GUI.TextField(new Rect(132f, ry, Mathf.Min(260f, w - 300f), 32f), _straatnaam ?? "", 40);
                string knop = Taal.T("nw_natrek_knop");
                float kb = Stijl.KnopBreedte(knop);
                // This uses GUI.Button directly rather than Knop, so it sets and resets
                // `GUI.enabled` itself: disabled while busy or while the name is blank.
                GUI.enabled = !_bezig && !string.IsNullOrWhiteSpace(_straatnaam);
                // The name is trimmed before it is sent. The field keeps its text afterwards.
                if (GUI.Button(new Rect(132f + Mathf.Min(260f, w - 300f) + 10f, ry, kb, 32f), knop, Stijl.Knop))
                    Actie("/api/netwerk/natrekken", new NatrekBody { straatnaam = _straatnaam.Trim(), contact = _natrekContact });
                GUI.enabled = true;
                ry += 44f;
            }

            Kop(ref ry, w, Taal.T("nw_onderzoeken"));
            Onderzoek[] lopend = _data.onderzoeken ?? Array.Empty<Onderzoek>();
            if (lopend.Length == 0) { Leeg(ref ry, w, Taal.T("nw_geen_onderzoeken")); return ry; }
            foreach (Onderzoek o in lopend)
            {
                string kop = o.doel + " <size=12><color=#9c9488>· " + o.door + "</color></size>";
                ry += Regel(12f, ry, w - 24f, kop, Stijl.Kop);
                // A running investigation shows the hours until it is done; a finished one shows
                // each result line.
                if (!o.klaar)
                {
                    ry += Regel(24f, ry, w - 36f, "<color=#c9a24f>" + Taal.T("nw_loopt", o.klaar_uur) + "</color>");
                }
                else
                {
                    foreach (string r in o.regels ?? Array.Empty<string>())
                        ry += Regel(24f, ry, w - 36f, "· " + r);
                }
                ry += 8f;
            }
            return ry + 8f;
        }

        // === Gegevens van de server ===

        [Serializable] public class Contact
        {
            public int id;
            public string rol;
            public string rol_naam;
            public string naam;
            public string stad_naam;
            public string land_naam;
            public int relatie;
            public int afhankelijkheid;
            public int betrouwbaarheid;
            /// <summary>
            /// Shown with one decimal through `Opmaak.Getal1`.
            /// </summary>
            public float risico;
            public long weekloon;
            /// <summary>
            /// Above 0, the paid-for hours are shown; otherwise the "not paid" text.
            /// </summary>
            public int betaald_uur;
            public string voorkeur;
            public string[] effecten;
            public bool werkt;
            /// <summary>
            /// Only "actief" enables paying and favours; any other value shows `status_tekst`.
            /// </summary>
            public string status;
            public string status_tekst;
            /// <summary>
            /// Above 0, the favour button is disabled and shows these hours.
            /// </summary>
            public int gunst_uur;
            public bool kan_natrekken;
            public long natrek_prijs;
        }

        [Serializable] public class Kandidaat
        {
            public string rol;
            public string rol_naam;
            public string naam;
            public int niveau;
            public long weekloon;
            public long prijs;
            public int betrouwbaarheid;
            public float risico;
            public string[] effecten;
            /// <summary>
            /// False dims the candidate's card and disables the button for getting acquainted.
            /// </summary>
            public bool kan;
            public string reden;
            public string via;
        }

        [Serializable] public class Laagsoort
        {
            /// <summary>
            /// Used as the last path segment when founding a layer of this type.
            /// </summary>
            public string id;
            public string naam;
            public string uitleg;
            public long prijs;
            public long kosten_week;
            public int telt;
            public float breuk;
            /// <summary>
            /// True when this type needs a target from `doelen`.
            /// </summary>
            public bool doel;
            public bool kan;
            public string reden;
        }

        [Serializable] public class MijnLaag
        {
            public int id;
            public string soort;
            public string soort_naam;
            public string naam;
            public string land_naam;
            public string doel_naam;
            public bool rijp;
            public int rijp_uur;
            public long kosten_week;
            public int telt;
            /// <summary>
            /// Below 0, loyalty is left out of the card's line.
            /// </summary>
            public int loyaliteit;
            /// <summary>
            /// Above 0, arrears are shown through `Opmaak.Rondes`.
            /// </summary>
            public int achterstand;
        }

        [Serializable] public class Doel { public string id; public string naam; }

        [Serializable] public class Gebroken { public string naam; public string soort_naam; }

        [Serializable] public class Onderzoek
        {
            public int id;
            public string doel;
            public string door;
            public bool klaar;
            public int klaar_uur;
            public string[] regels;
        }

        [Serializable] public class NetwerkAntwoord
        {
            public long geld;
            public long wit;
            public int rank_nr;
            public string land;
            public string land_naam;
            public string stad_naam;
            public double nu;
            public int max_contacten;
            public int aantal_contacten;
            /// <summary>
            /// Relation threshold, drawn as the white tick on each bar and passed into the "doesn't
            /// work" and "nobody can trace" texts.
            /// </summary>
            public int effect_relatie;
            /// <summary>
            /// Scale of the relation bars; a value of 0 is treated as 1.
            /// </summary>
            public int plafond;
            public Contact[] contacten;
            public Kandidaat[] kandidaten;
            public int lagen;
            public int lagen_max;
            public float zicht_procent;
            public int meesleur_procent;
            public int losheid;
            public int rijp_dagen;
            public Laagsoort[] laagsoorten;
            public MijnLaag[] mijn_lagen;
            public Gebroken[] gebroken;
            public Doel[] doelen;
            public Onderzoek[] onderzoeken;
            /// <summary>
            /// Copied to the on-screen message after each action, or cleared when it is null.
            /// </summary>
            public string melding;
        }

        /// <summary>
        /// Carries the chosen target's id, or an empty string.
        /// </summary>
        [Serializable] private class LaagBody { public string doel; }
        /// <summary>
        /// Trimmed street name and the chosen contact's id.
        /// </summary>
        [Serializable] private class NatrekBody { public string straatnaam; public int contact; }
    }
}
