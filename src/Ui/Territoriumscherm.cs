/*
 * Shows the territory screen as an immediate-mode Unity GUI window that gets all of its state from
 * the server and only posts player choices back. Opening through Wissel starts a GET of
 * /api/territorium. While the screen is open, Teken runs each GUI pass, fetches again once the
 * last fetch is more than fifteen seconds old, and lays out deals, families, districts and a log
 * from top to bottom inside a scroll view. Buttons go through Actie, which posts to an action
 * path, replaces the cached answer with the reply and raises Vernieuwen. The _bezig flag blocks
 * further actions and the timed refresh while a post is pending, and greys out every action
 * button.
 */
using System;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het territorium: wie waar wat doet en wat het oplevert.
    /// De server levert alle rekenwerk; dit scherm stuurt alleen.
    /// </summary>
    public sealed class Territoriumscherm
    {
        /// Open schermen halen zichzelf elke vijftien seconden opnieuw op — cijfers tikken niet.
        private const float Verversen = 15f;

        private readonly Net.Api _api;
        /// <summary>
        /// Starts the request enumerators returned by the Api. Results come back only through the
        /// callbacks passed to Get and Post.
        /// </summary>
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;
        public bool Open { get; private set; }
        /// <summary>
        /// Raised after each successful action reply, so code outside the screen can react to the
        /// changed territory.
        /// </summary>
        public Action Vernieuwen;

        private TerritoriumAntwoord _data;
        /// <summary>
        /// Text shown above the content. Opening the screen clears it, and it is then replaced by
        /// each action reply's melding or by an error text.
        /// </summary>
        private string _melding = "";
        /// <summary>
        /// _bezig is true from the start of an action post until its reply or an error arrives.
        /// _alleenActief selects the district filter and starts on the Actief subset.
        /// </summary>
        private bool _bezig, _alleenActief = true;
        private Vector2 _scroll;
        /// <summary>
        /// _opgehaald holds the realtime of the last fetch, and its -100 start value makes the
        /// fifteen-second test pass at once. _inhoudHoogte is the content height measured on the
        /// previous pass and is 600 before any layout has run.
        /// </summary>
        private float _opgehaald = -100f, _inhoudHoogte = 600f;

        public Territoriumscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        { _api = api; _start = start; }

        /// <summary>
        /// Toggles visibility. Opening clears the old message and fetches fresh data, while closing
        /// keeps the cached data for the next open.
        /// </summary>
        public void Wissel() { Open = !Open; if (Open) { _melding = ""; Laad(); } }
        public void Sluit() => Open = false;

        /// <summary>
        /// Escapes each slash-separated segment but keeps the slashes, so "oud west/noord" becomes
        /// "oud%20west/noord". A null id gives an empty path.
        /// </summary>
        public static string Pad(string wijkId) =>
            string.Join("/", (wijkId ?? "").Split('/').Select(Uri.EscapeDataString));

        /// <summary>Standaard laat hij alleen zien wat ertoe doet: van jou, verdedigd, bestreden, te koop.</summary>
        public static bool Actief(Wijk w) =>
            w.van_mij || w.hier || w.mijn_invloed > 0 || w.clan_invloed > 0
            || w.kan_opeisen || w.eigenaar_soort == "speler" || w.eigenaar_soort == "clan";

        private void Laad()
        {
            // The timestamp is set when the request starts rather than when it returns, so a slow
            // or failing reply still waits fifteen seconds before the next try.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<TerritoriumAntwoord>("/api/territorium", a => _data = a, Fout));
        }

        /// <summary>
        /// Shared error handler for both fetches and actions. It releases the busy lock so the
        /// buttons work again, and it shows the error text.
        /// </summary>
        private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        /// <summary>Opeisen, opgeven, deals aannemen, weigeren of opzeggen.</summary>
        private void Actie(string pad)
        {
            // Allows one action at a time: clicks made while a post is still pending are dropped.
            if (_bezig) return;
            _bezig = true;
            // Posts with a null body. The reply is a full TerritoriumAntwoord that replaces the
            // cached data, so no separate fetch follows.
            _start(_api.Post<TerritoriumAntwoord>(pad, null, a =>
            {
                _bezig = false;
                _data = a;
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        public void Teken(float breedte)
        {
            if (!Open) return;
            // Periodic refresh, skipped while an action is pending.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Stijl.Verduister(breedte);
            // The window is at most 960 wide and otherwise leaves 24 pixels of margin, so a
            // 700-wide screen gives a 676-wide window.
            float w = Mathf.Min(960f, breedte - 24f);
            Rect d = Stijl.VensterVak(breedte, w, Hulp.HoofdstukVan("territorium"));
            Stijl.PaneelVlak(d, Stijl.PaneelVol);

            string sluiten = Taal.T("terr_sluiten");
            float sw = Stijl.KnopBreedte(sluiten);
            string kop = _data != null && !string.IsNullOrEmpty(_data.stad_naam)
                ? Taal.T("terr_titel") + "  <color=#9c9488>·</color>  " + _data.stad_naam
                : Taal.T("terr_titel");
            GUI.Label(new Rect(d.x + 20, d.y + 12, d.width - sw - 50, 32), kop, Stijl.Titel);
            // Closing returns at once, so nothing else is drawn on this pass.
            if (GUI.Button(new Rect(d.xMax - sw - 16, d.y + 14, sw, 30), sluiten, Stijl.Knop))
            { Open = false; return; }

            float ry = d.y + 52;
            if (!string.IsNullOrEmpty(_melding))
            {
                // The height is measured at the label width so that a long message wraps and
                // pushes the content down.
                float h = Stijl.Tekst.CalcHeight(new GUIContent(_melding), d.width - 40);
                GUI.Label(new Rect(d.x + 20, ry, d.width - 40, h), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                ry += h + 6;
            }

            var inhoud = new Rect(d.x + 10, ry, d.width - 20, d.yMax - ry - 10);
            // Until the first answer arrives, only a loading line is drawn.
            if (_data == null)
            {
                GUI.Label(new Rect(inhoud.x + 10, inhoud.y + 10, inhoud.width - 20, 24), Taal.T("terr_laden"), Stijl.Tekst);
                return;
            }

            // The real content height is known only after drawing, so the scroll body uses the
            // height measured on the previous pass, never less than the visible area. Content
            // ending at 1234 sets _inhoudHoogte to 1244, and that value is used on the next pass.
            var body = new Rect(0, 0, inhoud.width - 18, Math.Max(_inhoudHoogte, inhoud.height - 4));
            _scroll = Aanraak.BeginScrollView(inhoud, _scroll, body);
            float w2 = body.width;
            // Each section helper takes a y position and returns the y just below what it drew,
            // which stacks the sections.
            float ry2 = BeeldBank.Kopbeeld(0, w2, BeeldBank.Nacht(Kopbeeld()));
            ry2 = Alinea(ry2, w2, _data.uitleg, Stijl.Klein);
            ry2 = Alinea(ry2, w2, Taal.T("terr_samenvatting", Opmaak.Geld(_data.afdracht_totaal),
                                          Opmaak.Getal1(_data.bekendheid)), Stijl.Klein);
            ry2 += 4;
            ry2 = TekenDeals(ry2, w2);
            ry2 = TekenFamilies(ry2, w2);
            ry2 = TekenWijken(ry2, w2);
            ry2 = TekenLogboek(ry2, w2);
            GUI.EndScrollView();
            _inhoudHoogte = ry2 + 10;
        }

        /// <summary>
        /// Kiest het kopbeeld: onderhandeling bij een openstaand aanbod, vrede bij lopende deals, anders kartel.
        /// </summary>
        private string Kopbeeld()
        {
            bool vrede = false;
            // An offered deal wins at once. Any other deal only marks peace, and an empty or null
            // list gives the cartel image.
            foreach (var d in _data.deals ?? Array.Empty<Deal>())
            {
                if (d.status == "aangeboden") return "terr-onderhandeling";
                vrede = true;
            }
            return vrede ? "terr-vrede" : "terr-kartel";
        }

        private static float Alinea(float ry, float w, string tekst, GUIStyle stijl)
        {
            // Empty text takes up no vertical space.
            if (string.IsNullOrEmpty(tekst)) return ry;
            float h = stijl.CalcHeight(new GUIContent(tekst), w - 20);
            GUI.Label(new Rect(10, ry, w - 20, h), tekst, stijl);
            return ry + h + 4;
        }

        private static void Kop(ref float ry, float w, string tekst) { Stijl.SectieKop(ref ry, w, tekst); }
        private static void Leeg(ref float ry, float w, string tekst) { Stijl.LeegRegel(ref ry, w, tekst); }

        private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            var stijl = Stijl.KnopKlein;
            // Lays buttons out from right to left: the cursor moves left by the button width, the
            // button is drawn there, and then a 6-pixel gap is subtracted. With rechts at 500 and
            // a label 60 wide, the button spans 434 to 500 and rechts ends at 428.
            float bw = stijl.CalcSize(new GUIContent(tekst)).x + 6f;
            rechts -= bw;
            // Buttons are disabled while an action is pending. GUI.enabled is restored afterwards
            // so that controls drawn later are not affected.
            GUI.enabled = aan && !_bezig;
            bool geklikt = GUI.Button(new Rect(rechts, y, bw, 28), tekst, stijl);
            GUI.enabled = true;
            rechts -= 6f;
            return geklikt;
        }

        private float TekenDeals(float ry, float w)
        {
            var deals = _data.deals ?? Array.Empty<Deal>();
            // The whole deals section, header included, is left out when there are no deals.
            if (deals.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("terr_deals"));

            foreach (var d in deals)
            {
                bool aangeboden = d.status == "aangeboden";
                // The space kept for buttons is measured from the joined labels plus 40, not from
                // the buttons as they are drawn.
                string actie = aangeboden ? Taal.T("terr_aannemen") + Taal.T("terr_weigeren") : Taal.T("terr_opzeggen");
                float knoppen = Stijl.KnopKlein.CalcSize(new GUIContent(actie)).x + 40f;
                string tekst = Taal.T("terr_deal_regel", Opmaak.Geld(d.bedrag), d.status_tekst, Opmaak.Duur(d.over_s));
                // A row is at least 44 high, and 24 of that is kept for the family name line.
                float h = Mathf.Max(44f, 24f + Stijl.Klein.CalcHeight(new GUIContent(tekst), w - knoppen - 12));
                var r = new Rect(0, ry, w, h);
                Stijl.Vlak(r, new Color(1, 1, 1, aangeboden ? 0.07f : 0.035f));
                GUI.Label(new Rect(12, ry + 2, w - knoppen - 12, 22), d.familie, Stijl.KopRegel);
                GUI.Label(new Rect(12, ry + 22, w - knoppen - 12, h - 22), tekst, Stijl.Klein);

                float rechts = r.xMax - 8;
                // An offered deal gets Weigeren first, so it sits rightmost with Aannemen to its
                // left. A running deal gets Opzeggen, which posts to the same weigeren endpoint.
                if (aangeboden)
                {
                    if (KnopRechts(ref rechts, ry + 8, Taal.T("terr_weigeren"))) Actie($"/api/territorium/deals/{d.id}/weigeren");
                    if (KnopRechts(ref rechts, ry + 8, Taal.T("terr_aannemen"))) Actie($"/api/territorium/deals/{d.id}/accepteren");
                }
                else if (KnopRechts(ref rechts, ry + 8, Taal.T("terr_opzeggen")))
                    Actie($"/api/territorium/deals/{d.id}/weigeren");

                ry += h + 4;
            }
            return ry + 8;
        }

        private float TekenFamilies(float ry, float w)
        {
            // The families header is always drawn; an empty list shows a placeholder line instead.
            Kop(ref ry, w, Taal.T("terr_families"));
            var fams = _data.families ?? Array.Empty<Familie>();
            if (fams.Length == 0)
            {
                Leeg(ref ry, w, Taal.T("terr_geen_families"));
                return ry;
            }

            for (int i = 0; i < fams.Length; i++)
            {
                var f = fams[i];
                string kop = f.naam + "  <size=12><color=#9c9488>" + f.soort + " · " + f.agressie + "</color></size>";
                string regel = Taal.T("terr_familie_regel", f.sterkte, f.wijken, f.thuiswijk);
                if (f.verzwakt > 0) regel += " · " + Taal.T("terr_verzwakt", f.verzwakt);
                // A family whose deal is geaccepteerd gets an extra green note in its row.
                if (f.deal == "geaccepteerd") regel += " · <color=#7fa66a>" + Taal.T("terr_met_rust") + "</color>";
                float h = Mathf.Max(44f, 24f + Stijl.Klein.CalcHeight(new GUIContent(regel), w - 24));
                // Rows alternate between two shades by index.
                Stijl.Vlak(new Rect(0, ry, w, h), new Color(1, 1, 1, i % 2 == 0 ? 0.045f : 0.025f));
                GUI.Label(new Rect(12, ry + 2, w - 24, 22), kop, Stijl.KopRegel);
                GUI.Label(new Rect(12, ry + 22, w - 24, h - 22), regel, Stijl.Klein);
                ry += h + 4;
            }
            return ry + 8;
        }

        private static string Eigenaar(Wijk w)
        {
            // An owned district gets the gold colour whatever eigenaar_soort says. The kinds
            // familie and niemand have their own colours, and every other kind falls back to the
            // light one.
            string kleur = w.van_mij ? "#e3c27a" :
                           w.eigenaar_soort == "familie" ? "#c8553d" :
                           w.eigenaar_soort == "niemand" ? "#9c9488" : "#f3efe6";
            return "<color=" + kleur + ">" + w.eigenaar + "</color>";
        }

        private float TekenWijken(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("terr_wijken"));

            float fx = 12;
            // Two chips share the flag: the one whose value matches _alleenActief is drawn as
            // selected, and clicking a chip sets that value.
            foreach (var (opschrift, filter) in new[] { (Taal.T("terr_filter_actief"), true), (Taal.T("terr_filter_alle"), false) })
            {
                float fbw = Stijl.ChipBreedte(opschrift) + 16;
                if (Stijl.ChipKnop(new Rect(fx, ry, fbw, 26), opschrift, _alleenActief == filter))
                    _alleenActief = filter;
                fx += fbw + 6;
            }
            ry += 34;

            var wijken = _data.wijken ?? Array.Empty<Wijk>();
            // With the filter on, only districts passing Actief are listed. The empty message
            // includes the server's drempel value.
            var toon = _alleenActief ? wijken.Where(Actief).ToArray() : wijken;
            if (toon.Length == 0)
            {
                Leeg(ref ry, w, Taal.T("terr_geen_wijken", _data.drempel));
                return ry;
            }

            for (int i = 0; i < toon.Length; i++)
            {
                var t = toon[i];
                // An owned district offers Opgeven, a claimable one offers Opeisen with its cost,
                // and any other district has no button.
                string actie = t.van_mij ? Taal.T("terr_opgeven")
                             : t.kan_opeisen ? Taal.T("terr_opeisen", Opmaak.Geld(t.kosten))
                             : "";
                // No button means no width is reserved for one, so the text uses the full row.
                float knop = string.IsNullOrEmpty(actie) ? 0 : Stijl.KnopKlein.CalcSize(new GUIContent(actie)).x + 24;
                float tw = w - knop - 24;

                string kop = (t.hier ? "<color=#e3c27a>" + t.naam + "</color>  <size=12><color=#9c9488>" + Taal.T("terr_hier") + "</color></size>" : t.naam)
                           + "  <size=12><color=#9c9488>" + t.specialiteit + "</color></size>";
                string regel = Taal.T("terr_wijk_regel", Eigenaar(t), Opmaak.Getal1(t.mijn_invloed), Opmaak.Getal1(t.npc_invloed));
                if (_data.in_clan) regel += " · " + Taal.T("terr_clan_invloed", Opmaak.Getal1(t.clan_invloed));
                // Owned districts that pay something show their income. Otherwise, a district that
                // cannot be claimed shows its reason on a new line, and this includes an owned
                // district whose afdracht is zero.
                if (t.van_mij && t.afdracht > 0) regel += " · <color=#7fa66a>" + Taal.T("terr_afdracht", Opmaak.Geld(t.afdracht)) + "</color>";
                else if (!t.kan_opeisen && !string.IsNullOrEmpty(t.reden)) regel += "\n<color=#9c9488>" + t.reden + "</color>";

                float h = Mathf.Max(44f, 24f + Stijl.Klein.CalcHeight(new GUIContent(regel), tw));
                var r = new Rect(0, ry, w, h);
                // Owned districts get a stronger shade that overrides the alternating pattern.
                Stijl.Vlak(r, new Color(1, 1, 1, t.van_mij ? 0.08f : (i % 2 == 0 ? 0.045f : 0.025f)));
                GUI.Label(new Rect(12, ry + 2, tw, 22), kop, Stijl.KopRegel);
                GUI.Label(new Rect(12, ry + 22, tw, h - 22), regel, Stijl.Klein);

                float rechts = r.xMax - 8;
                // The district id goes through Pad so that any slashes stay as path separators.
                if (t.van_mij && KnopRechts(ref rechts, ry + 8, actie)) Actie("/api/territorium/opgeven/" + Pad(t.id));
                else if (!t.van_mij && t.kan_opeisen && KnopRechts(ref rechts, ry + 8, actie))
                    Actie("/api/territorium/opeisen/" + Pad(t.id));
                ry += h + 4;
            }

            // The count of hidden districts is shown only under the Alle filter.
            if (!_alleenActief && _data.verborgen > 0)
                Leeg(ref ry, w, Taal.T("terr_verborgen", _data.verborgen));
            return ry + 8;
        }

        private float TekenLogboek(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("terr_logboek"));
            var rijen = _data.logboek ?? Array.Empty<Regel>();
            if (rijen.Length == 0)
            {
                Leeg(ref ry, w, Taal.T("terr_stil"));
                return ry;
            }

            foreach (var r in rijen)
            {
                // tijd is read as Unix seconds with the fraction dropped. It is shown in local
                // time as day-month hour:minute.
                var tijd = DateTimeOffset.FromUnixTimeSeconds((long)r.tijd).ToLocalTime();
                string regel = "<color=#9c9488>" + tijd.ToString("dd-MM HH:mm") + "</color>  " + r.tekst;
                float h = Stijl.Klein.CalcHeight(new GUIContent(regel), w - 24);
                GUI.Label(new Rect(12, ry, w - 24, h), regel, Stijl.Klein);
                ry += h + 4;
            }
            return ry + 8;
        }

        // ---- ontvangst ----

        [Serializable] public class Wijk
        {
            /// <summary>
            /// van_mij, kan_opeisen and hier decide the colours and buttons on screen, and reden is
            /// shown only when a claim is not possible.
            /// </summary>
            public string id, naam, specialiteit, eigenaar_soort, eigenaar;
            public bool van_mij;
            public float mijn_invloed, clan_invloed, npc_invloed;
            public bool kan_opeisen;
            public string reden;
            public int kosten, afdracht;
            public bool hier;
        }

        [Serializable] public class Familie
        {
            public string id, naam, soort;
            public int sterkte, verzwakt;
            public float rijkdom;
            public string agressie, thuiswijk;
            public int wijken;
            public string deal;
        }

        /// <summary>
        /// The status "aangeboden" marks an open offer that gets accept and refuse buttons. over_s
        /// goes through Opmaak.Duur into the row text.
        /// </summary>
        [Serializable] public class Deal
        { public int id, bedrag, rondes; public string familie, status, status_tekst; public long over_s; }

        [Serializable] public class Regel { public double tijd; public string tekst; }

        /// <summary>
        /// The whole screen state arrives in one reply, which both the fetch and every action
        /// return. melding carries the feedback text from an action.
        /// </summary>
        [Serializable] public class TerritoriumAntwoord
        {
            public string stad, stad_naam;
            public bool in_clan;
            public string uitleg;
            public int drempel;
            public float bekendheid;
            public int afdracht_totaal;
            public Wijk[] wijken;
            public int verborgen;
            public Familie[] families;
            public Deal[] deals;
            public Regel[] logboek;
            public string melding;
        }
    }
}
