/*
 * Draws the cartel window with Unity IMGUI and drives its server calls under /api/kartel. The
 * screen state is a single KartelAntwoord. Laad fetches it when the window opens and again every
 * 15 seconds while it stays open, and every button posts through Actie, whose reply replaces that
 * state. Teken stacks the sections inside one scroll view, handing each section the current y and
 * taking back the next one; the total height measured in one frame sizes the scroll content in the
 * next. Values the player is still editing live in fields that reloads leave alone, and _bevestig
 * tracks which action is waiting for its second, confirming press.
 */
using System;
using System.Collections;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het kartelscherm. Wie nog in geen kartel zit, ziet hier de kartels en kan er een aanvragen
    /// of zelf een oprichten. Leden beheren hier het geld, de leiding, de leden, de zendingen
    /// en het vertrek.
    /// </summary>
    public sealed partial class Kartelscherm
    {
        /// <summary>
        /// Seconds between automatic reloads in Teken. The check uses Time.realtimeSinceStartup, so
        /// time scale does not stretch it.
        /// </summary>
        const float Verversen = 15f;

        readonly Api _api;
        /// <summary>
        /// Coroutine starter from the owner; every Get and Post coroutine of this screen is run
        /// through it.
        /// </summary>
        readonly Func<IEnumerator, Coroutine> _start;
        KartelAntwoord _data;
        /// <summary>
        /// Static copy of the last answer so InKartel can be read without an instance; Ontvang sets
        /// it and _data together, null included.
        /// </summary>
        static KartelAntwoord _laatste;
        /// <summary>
        /// True while an Actie post is pending. Actie drops new actions, the buttons are drawn
        /// disabled and Teken skips its automatic reload. It is cleared by the reply or by Fout.
        /// </summary>
        bool _bezig;
        Vector2 _scroll;

        // Invoer - de waarden bouwt de speler zelf, dus die niet steeds overschrijven.
        string _melding = "";
        /// <summary>
        /// Key of the action awaiting confirmation: an API path, a path with "#jefe" appended, or
        /// "rogue". Empty means none. Wissel clears it on opening and Actie clears it on every
        /// post.
        /// </summary>
        string _bevestig = "";
        /// <summary>
        /// Starts far in the past so the refresh check counts as overdue. At 3 seconds after start,
        /// 3 - (-100) = 103 &gt; 15.
        /// </summary>
        float _opgehaald = -100f;
        /// <summary>
        /// Scroll content height measured in the previous frame; 600 until the first full draw.
        /// </summary>
        float _inhoudHoogte = 600f;

        string _naam = "";
        string _product = "";
        string _bronKeuze = "";
        string _bedrag = "";
        /// <summary>
        /// Values the jefe is editing in TekenLeiding; -1 until the first answer arrives.
        /// </summary>
        int _afdracht = -1, _prijs = -1;
        /// <summary>
        /// Last afdracht and prijsafspraak seen from the server; Ontvang compares against these to
        /// decide whether to overwrite the edited values.
        /// </summary>
        int _serverAfdracht = -1, _serverPrijs = -1;
        /// <summary>
        /// Chosen ids for a new shipment; TekenZendingen fills them with the first valid choice
        /// when they are empty or no longer offered.
        /// </summary>
        string _maat = "", _van = "", _naar = "";

        public bool Open { get; private set; }
        /// <summary>
        /// Invoked after every answered action so the owner can refresh anything that depends on
        /// the cartel.
        /// </summary>
        public Action Vernieuwen;

        /// <summary>
        /// False before any answer has arrived and after a null answer.
        /// </summary>
        public static bool InKartel => _laatste != null && _laatste.in_kartel;

        public Kartelscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Opening clears the old message and any pending confirmation, then loads at once. Closing
        /// keeps _data for the next opening.
        /// </summary>
        public void Wissel() { Open = !Open; if (Open) { _melding = _bevestig = ""; Laad(); } }
        public void Sluit() => Open = false;

        void Laad()
        {
            _opgehaald = Time.realtimeSinceStartup;
            // Timestamp taken before the request, so the refresh check does not fire again every
            // frame while the answer is pending.
            _start(_api.Get<KartelAntwoord>("/api/kartel", Ontvang, Fout));
        }

        void Ontvang(KartelAntwoord a)
        {
            // A null answer also clears _data, so Teken shows the loading text until a real answer
            // arrives.
            _data = _laatste = a;
            if (a == null) return;
            // Edits survive reloads that bring the same server values. Example: server 10, jefe
            // edits to 12, reload returns 10 → _afdracht stays 12. If another save makes it 15,
            // both fields reset to the server values. Because the test uses OR, a change to either
            // value also discards an unsaved edit of the other.
            if (a.afdracht != _serverAfdracht || a.prijsafspraak != _serverPrijs)
            {
                _afdracht = _serverAfdracht = a.afdracht;
                _prijs = _serverPrijs = a.prijsafspraak;
            }
        }

        /// <summary>
        /// Also handles failed loads; the status code is ignored and the text becomes the message
        /// shown above the sections.
        /// </summary>
        void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        void Actie(string pad, object body = null)
        {
            // Only one post at a time; a press while one is pending is dropped, not queued.
            if (_bezig) return;
            // Any action cancels a pending confirmation, so a later press has to confirm again.
            _bezig = true; _bevestig = "";
            _start(_api.Post<KartelAntwoord>(pad, body, a =>
            {
                _bezig = false;
                Ontvang(a);
                // The reply's message replaces the old one; a null reply or a missing message
                // clears it.
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        // ---------------- Tekenen ----------------

        public void Teken(float breedte)
        {
            if (!Open) return;
            // Laad does not set _bezig, so loads can overlap with nothing; only a pending action
            // postpones the reload.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Stijl.Verduister(breedte);
            // Window at most 960 wide and always 12 in from each side of the screen.
            float w = Mathf.Min(960f, breedte - 24f);
            var vak = Stijl.VensterVak(breedte, w, Hulp.HoofdstukVan("kartel"));
            Stijl.PaneelVlak(vak, Stijl.PaneelVol);

            string sluit = Taal.T("terr_sluiten");
            float sw = Stijl.KnopBreedte(sluit);
            BeeldBank.TekenOfLetter(new Rect(vak.x + 16, vak.y + 11, 34, 34), BeeldBank.Icoon("kartel"), Taal.T("kartel_titel"));
            GUI.Label(new Rect(vak.x + 60, vak.y + 12, vak.width - sw - 90, 32), Taal.T("kartel_titel"), Stijl.Titel);
            // Return right after closing so nothing else is drawn this frame.
            if (GUI.Button(new Rect(vak.xMax - sw - 16, vak.y + 14, sw, 30), sluit, Stijl.Knop)) { Open = false; return; }

            float y = vak.y + 52f;
            if (!string.IsNullOrEmpty(_melding))
            {
                float mh = Stijl.Tekst.CalcHeight(new GUIContent(_melding), vak.width - 40f);
                GUI.Label(new Rect(vak.x + 20f, y, vak.width - 40f, mh), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                y += mh + 6f;
            }

            var kader = new Rect(vak.x + 10f, y, vak.width - 20f, vak.yMax - y - 10f);
            // Returns before BeginScrollView, so no EndScrollView is owed on this path.
            if (_data == null) { GUI.Label(new Rect(kader.x + 10f, kader.y + 10f, kader.width - 20f, 24f), Taal.T("terr_laden"), Stijl.Tekst); return; }

            // Content height is last frame's measurement but never less than the frame, so short
            // content still fills the view.
            var inhoud = new Rect(0f, 0f, kader.width - 18f, Math.Max(_inhoudHoogte, kader.height - 4f));
            _scroll = Aanraak.BeginScrollView(kader, _scroll, inhoud);
            // ry is the y inside the scroll content, starting at 0; hi is the content width every
            // section lays out against.
            float ry = 0f, hi = inhoud.width;

            ry = Alinea(ry, hi, _data.uitleg, Stijl.Klein);

            // Members and outsiders see disjoint section sets; each section takes the running y
            // and returns the y below itself.
            if (_data.in_kartel)
            {
                ry = TekenKartel(ry, hi);
                ry = TekenGeld(ry, hi);
                ry = TekenLeiding(ry, hi);
                ry = TekenAanvragen(ry, hi);
                ry = TekenLeden(ry, hi);
                ry = TekenZendingen(ry, hi);
                ry = TekenVertrek(ry, hi);
                ry = TekenLogboek(ry, hi);
            }
            else
            {
                ry = TekenKartels(ry, hi);
                ry = TekenOprichten(ry, hi);
                ry = TekenNpc(ry, hi);
            }

            GUI.EndScrollView();
            // Used as the content height next frame; content that grows is clipped for one frame.
            _inhoudHoogte = ry + 10f;
        }

        static float Alinea(float ry, float w, string tekst, GUIStyle stijl)
        {
            // Empty text takes no space at all.
            if (string.IsNullOrEmpty(tekst)) return ry;
            float h = stijl.CalcHeight(new GUIContent(tekst), w - 20f);
            GUI.Label(new Rect(10f, ry, w - 20f, h), tekst, stijl);
            return ry + h + 4f;
        }

        static void Kop(ref float ry, float w, string tekst)
        {
            ry += 4f;
            // Measured with the same size tag it is drawn with, so the reserved height matches
            // what is shown.
            float h = Stijl.Klein.CalcHeight(new GUIContent("<size=11>" + tekst + "</size>"), w - 20f);
            GUI.Label(new Rect(10f, ry, w - 20f, h), "<size=11>" + tekst + "</size>", Stijl.Klein);
            ry += h + 6f;
        }

        static void Leeg(ref float ry, float w, string tekst)
        {
            // Grey small text used for empty lists and explanations; it advances ry through the
            // reference.
            float h = Stijl.Klein.CalcHeight(new GUIContent(tekst), w - 24f);
            GUI.Label(new Rect(12f, ry, w - 24f, h), "<color=#9c9488>" + tekst + "</color>", Stijl.Klein);
            ry += h + 8f;
        }

        /// <summary>Een knop lopend naar links uitgelijnd, vanaf rechts. Geeft waar; schuift rechts op.</summary>
        bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            // rechts is the right edge of the free space. The button is drawn to its left, then
            // rechts moves past it and a 6 gap. Example: rechts 500, width 80 → button spans
            // 420..500 and rechts becomes 414.
            float b = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            rechts -= b;
            // Disabled when not allowed or while a post is pending; GUI.enabled is reset
            // afterwards so later controls are unaffected.
            GUI.enabled = aan && !_bezig;
            bool ok = GUI.Button(new Rect(rechts, y, b, 28f), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            rechts -= 6f;
            return ok;
        }

        bool KnopLinks(ref float x, ref float ry, float w, string tekst, bool aan = true)
        {
            float b = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            // Wraps to a new row 34 lower when the button would pass w - 8, unless it is first on
            // its row, so an oversized button is still placed. Example: w 300, x 220, b 90 → 310 >
            // 292 → x becomes 12 and ry grows by 34.
            if (x > 12f && x + b > w - 8f) { x = 12f; ry += 34f; }
            GUI.enabled = aan && !_bezig;
            bool ok = GUI.Button(new Rect(x, ry, b, 28f), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            x += b + 6f;
            return ok;
        }

        /// <summary>Keuzechips lopend naar rechts; geeft de gekozen id terug.</summary>
        static string Chips(ref float ry, float w, (string id, string tekst)[] keuzes, string gekozen)
        {
            float x = 12f;
            foreach (var k in keuzes)
            {
                float bw = Stijl.ChipBreedte(k.tekst) + 16f;
                // Same wrapping rule as KnopLinks, with 32 high rows.
                if (x > 12f && x + bw > w - 8f) { x = 12f; ry += 32f; }
                // A click replaces the choice; with no click the given id comes back unchanged, so
                // the caller must store the return value.
                if (Stijl.ChipKnop(new Rect(x, ry, bw, 26f), k.tekst, gekozen == k.id)) gekozen = k.id;
                x += bw + 6f;
            }
            // Always ends 34 below the last row, even for an empty list.
            ry += 34f;
            return gekozen;
        }

        /// <summary>Hoe breed een rijtje knoppen wordt — om te weten of het op de kop hoort.</summary>
        static float Breedte(params string[] knoppen)
        {
            float s = 0f;
            // Each button counts its width + 6 padding + 6 gap, and 8 is added for the right
            // margin. This matches exactly what KnopRechts uses when starting at w - 8.
            foreach (string k in knoppen) s += Stijl.KnopKlein.CalcSize(new GUIContent(k)).x + 12f;
            return s + 8f;
        }

        /// <summary>
        /// Een info-rij met rechts knoppen onder elkaar — zodat de lange namen de knoppen niet
        /// uit het beeld duwen. De rij wordt zo hoog als de knoppen dat nodig hebben. Geeft de
        /// volgende y terug.
        /// </summary>
        float Regelrij(float ry, float w, string kop, string regel, float ruimte, bool licht, Action<float> knoppen)
        {
            // De ruimte voor de knoppen nooit groter dan 60% van de breedte.
            ruimte = Mathf.Min(ruimte, w * 0.6f);
            // Text column is what remains after the button room and 24 for margin and gap.
            float tekst = w - ruimte - 24f;
            float kh = Stijl.KopRegel.CalcHeight(new GUIContent(kop), tekst);
            // Rows are at least 44 high; otherwise the title plus 4 plus the wrapped body.
            float h = Mathf.Max(44f, kh + 4f + (string.IsNullOrEmpty(regel) ? 0f : Stijl.Klein.CalcHeight(new GUIContent(regel), tekst)));
            // licht picks a brighter background; callers use it for the player's own rows.
            Stijl.Vlak(new Rect(0, ry, w, h), new Color(1, 1, 1, licht ? 0.06f : 0.03f));
            GUI.Label(new Rect(12f, ry + 2f, tekst, kh), kop, Stijl.KopRegel);
            if (!string.IsNullOrEmpty(regel)) GUI.Label(new Rect(12f, ry + 2f + kh, tekst, h - kh - 2f), regel, Stijl.Klein);
            // Buttons start 8 below the row top; 28 high buttons therefore fit inside the 44
            // minimum.
            knoppen?.Invoke(ry + 8f);
            return ry + h + 4f;
        }

        // ---------------- Delen ----------------

        float Bedragveld(float ry, float w)
        {
            string label = Taal.T("kartel_bedrag");
            float bw = Stijl.Klein.CalcSize(new GUIContent(label)).x + 8f;
            GUI.Label(new Rect(12f, ry + 6f, bw, 22f), label, Stijl.Klein);
            // One amount field shared by deposits, credit, repayment and shipment stakes; at most
            // 15 characters.
            _bedrag = GUI.TextField(new Rect(12f + bw, ry, Mathf.Min(220f, w - bw - 24f), 30f), _bedrag ?? "", 15);
            return ry + 38f;
        }

        /// <summary>Het getypte bedrag; leeg of onleesbaar is 0.</summary>
        static long Lees(string tekst) => long.TryParse(tekst, out long g) ? g : 0;

        // ---------------- De kartels in beeld ----------------

        float TekenKartels(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("kartel_kartels"));
            // A missing list is treated as empty.
            var rijen = _data.kartels ?? System.Array.Empty<KartelRij>();
            if (rijen.Length == 0) { Leeg(ref ry, w, Taal.T("kartel_geen_kartels")); return ry; }

            string los = Taal.T("kartel_aanvragen");
            string fam = Taal.T("kartel_aanvragen_familie");
            foreach (var k in rijen)
            {
                string bron = string.IsNullOrEmpty(k.bron) ? "" : " · " + Taal.T("kartel_bron", k.bron);
                string regel = Taal.T("kartel_rij", k.product, k.leden, k.families, k.afdracht) + bron;
                if (k.aangevraagd) regel += " · <color=#e3c27a>" + Taal.T("kartel_aangevraagd_label") + "</color>";
                // A baas needs room for a second button that requests for the whole family.
                ry = Regelrij(ry, w, k.naam, regel,
                    _data.is_baas ? Breedte(los, fam) : Breedte(los),
                    false, y =>
                {
                    float rx = w - 8f;
                    // Both request buttons post to the same path and differ only in the familie
                    // flag. They are disabled once a request is pending. The family button is
                    // drawn first, so it ends up rightmost.
                    if (_data.is_baas && KnopRechts(ref rx, y, fam, !k.aangevraagd))
                        Actie($"/api/kartel/{k.id}/aanvragen", new AanvraagBody { familie = true });
                    if (KnopRechts(ref rx, y, los, !k.aangevraagd))
                        Actie($"/api/kartel/{k.id}/aanvragen", new AanvraagBody { familie = false });
                });
            }
            return ry + 8f;
        }

        float TekenOprichten(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("kartel_oprichten_kop"));
            ry = Alinea(ry, w, Taal.T("kartel_oprichten_uitleg",
                _data.oprichten_rank, Opmaak.Geld(_data.oprichten_geld), Opmaak.Geld(_data.oprichten_inleg),
                _data.macht_wijken, Opmaak.Geld(_data.macht_inleg)), Stijl.Klein);

            // When founding is not allowed, the server's reason replaces the form.
            if (!_data.kan_oprichten) { Leeg(ref ry, w, _data.reden); return ry; }

            string ln = Taal.T("kartel_naam");
            float nw = Stijl.Klein.CalcSize(new GUIContent(ln)).x + 8f;
            GUI.Label(new Rect(12f, ry + 6f, nw, 22f), ln, Stijl.Klein);
            // Name limited to 28 characters.
            _naam = GUI.TextField(new Rect(12f + nw, ry, Mathf.Min(320f, w - nw - 24f), 30f), _naam ?? "", 28);
            ry += 38f;

            var producten = (_data.producten ?? System.Array.Empty<Keuze>()).Select(p => (p.id, p.naam)).ToArray();
            // Defaults to the first offered product.
            if (string.IsNullOrEmpty(_product) && producten.Length > 0) _product = producten[0].Item1;
            string oud = _product;
            _product = Chips(ref ry, w, producten, _product);
            // A new product clears the chosen source, because the source list is filtered by
            // product.
            if (_product != oud) _bronKeuze = "";

            // The first chip has the empty id for "no source"; the rest are sources of the chosen
            // product, keyed by land.
            var bronnen = new[] { ("", Taal.T("kartel_geen_bron")) }
                .Concat((_data.bronnen ?? System.Array.Empty<Bron>()).Where(b => b.product == _product).Select(b => (b.land, b.naam)))
                .ToArray();
            ry = Alinea(ry, w, Taal.T("kartel_kies_bron"), Stijl.Klein);
            _bronKeuze = Chips(ref ry, w, bronnen, _bronKeuze);

            float x = 12f;
            // Enabled only with at least 3 non-space characters in the name; every other condition
            // is left to the server.
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_oprichten"), (_naam ?? "").Trim().Length >= 3))
                Actie("/api/kartel", new NieuwKartel { naam = _naam, product = _product, bron = _bronKeuze });
            return ry + 40f;
        }

        float TekenNpc(float ry, float w)
        {
            var npc = _data.npc ?? System.Array.Empty<Npc>();
            // The whole section, header included, is hidden when there are none.
            if (npc.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("kartel_npc"));
            foreach (var n in npc)
            {
                string regel = n.product + " · " + n.land;
                ry = Regelrij(ry, w, n.naam, regel, 0f, false, null);
            }
            return ry + 8f;
        }

        // ---------------- Kartel ----------------

        float TekenKartel(float ry, float w)
        {
            // Falls back to the "no source" text when the cartel has no source name.
            string bron = string.IsNullOrEmpty(_data.bron_naam) ? Taal.T("kartel_geen_bron") : _data.bron_naam;
            string titel = _data.naam + "  <size=12><color=#9c9488>" + _data.product_naam + " · " + bron + "</color></size>";
            string regel = Taal.T("kartel_kas_regel", Opmaak.Geld(_data.kas), _data.afdracht, _data.korting, _data.bescherming);
            if (_data.korting_elders > 0) regel += " · " + Taal.T("kartel_korting_elders", _data.korting_elders);
            if (_data.prijsafspraak > 0) regel += " · " + Taal.T("kartel_prijsafspraak_regel", _data.prijsafspraak);
            // Unrest goes on its own line.
            if (_data.onrustig) regel += "\n<color=#c8553d>" + Taal.T("kartel_onrustig") + "</color>";
            // Rank and function are turned into translation keys by prefix.
            string ik = "\n" + Taal.T("kartel_jij", Taal.T("kartel_rang_" + _data.mijn_rang)
                + (string.IsNullOrEmpty(_data.mijn_functie) ? "" : " · " + Taal.T("kartel_functie_" + _data.mijn_functie)));
            if (_data.via_familie) ik += " · " + Taal.T("kartel_via_familie");
            return Regelrij(ry, w, titel, regel + ik, 0f, true, null);
        }

        float TekenGeld(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("kartel_geld_kop"));
            ry = Alinea(ry, w, Taal.T("kartel_geld_regel", Opmaak.Geld(_data.omzet30), Opmaak.Geld(_data.afdracht30), Opmaak.Geld(_data.schuld), Opmaak.Geld(_data.kredietlimiet)), Stijl.Klein);
            ry = Bedragveld(ry, w);
            // Parsed every frame; an empty or unreadable field gives 0, which disables the amount
            // buttons.
            long bedrag = Lees(_bedrag);
            float x = 12f;
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_storten"), bedrag > 0))
                Actie("/api/kartel/storten", new BedragBody { bedrag = bedrag });
            // Credit is possible only while no departure is pending; vertrek_uren is negative
            // then.
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_krediet_nemen"), bedrag > 0 && _data.vertrek_uren < 0))
                Actie("/api/kartel/krediet", new BedragBody { bedrag = bedrag });
            // Repaying needs only debt. With no amount typed it sends the full debt; for example,
            // with schuld 500 and an empty field it posts 500.
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_aflossen"), _data.schuld > 0))
                Actie("/api/kartel/aflossen", new BedragBody { bedrag = bedrag > 0 ? bedrag : _data.schuld });
            return ry + 40f;
        }

        float TekenLeiding(float ry, float w)
        {
            // Only the jefe sees this section.
            if (_data.mijn_rang != "jefe") return ry;
            Kop(ref ry, w, Taal.T("kartel_leiding_kop"));

            // The label shows the edited value, not the saved one.
            string al = Taal.T("kartel_afdracht_label", _afdracht);
            float aw = Mathf.Max(200f, Stijl.Klein.CalcSize(new GUIContent(al)).x + 12f);
            GUI.Label(new Rect(12f, ry + 6f, aw, 22f), al, Stijl.Klein);
            float x = 12f + aw;
            // Steps of 1, kept within the server's min and max by disabling the buttons.
            if (KnopLinks(ref x, ref ry, w, "−", _afdracht > _data.afdracht_min)) _afdracht--;
            if (KnopLinks(ref x, ref ry, w, "+", _afdracht < _data.afdracht_max)) _afdracht++;
            ry += 34f;

            x = 12f;
            string pl = _prijs > 0 ? Taal.T("kartel_prijs_label", _prijs) : Taal.T("kartel_prijs_geen");
            float pw = Mathf.Max(200f, Stijl.Klein.CalcSize(new GUIContent(pl)).x + 12f);
            GUI.Label(new Rect(12f, ry + 6f, pw, 22f), pl, Stijl.Klein);
            x = 12f + pw;
            // Steps of 5, clamped to 0..100. 0 means no price agreement and shows the "none"
            // label; for example, 3 minus one step gives 0.
            if (KnopLinks(ref x, ref ry, w, "−", _prijs > 0)) _prijs = Mathf.Max(0, _prijs - 5);
            if (KnopLinks(ref x, ref ry, w, "+", _prijs < 100)) _prijs = Mathf.Min(100, _prijs + 5);
            ry += 34f;

            // Warns as soon as the edited rate is above the server's rogue_boven threshold.
            if (_afdracht > _data.rogue_boven)
                Leeg(ref ry, w, Taal.T("kartel_afdracht_waarschuwing", _data.rogue_boven));

            x = 12f;
            // Save is enabled only when an edited value differs from the stored one; the reply
            // then resets the edit baseline through Ontvang.
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_opslaan"), _afdracht != _data.afdracht || _prijs != _data.prijsafspraak))
                Actie("/api/kartel/instellingen", new InstellingenBody { afdracht = _afdracht, prijsafspraak = _prijs });
            return ry + 40f;
        }

        // ---------------- Aanvragen (jefe) ----------------

        float TekenAanvragen(float ry, float w)
        {
            var lijst = _data.aanvragen ?? System.Array.Empty<Aanvraag>();
            // Hidden entirely when there are no requests.
            if (lijst.Length == 0) return ry;
            Kop(ref ry, w, Taal.T("kartel_aanvragen_kop"));
            string ja = Taal.T("kartel_aannemen");
            string nee = Taal.T("kartel_weigeren");
            foreach (var a in lijst)
            {
                string regel = string.IsNullOrEmpty(a.familie) ? Taal.T("kartel_los") : Taal.T("kartel_met_familie", a.familie);
                ry = Regelrij(ry, w, a.straatnaam, regel, Breedte(ja, nee), true, y =>
                {
                    float rx = w - 8f;
                    // Refuse is drawn first and ends rightmost.
                    if (KnopRechts(ref rx, y, nee)) Actie($"/api/kartel/aanvragen/{a.id}/weigeren");
                    if (KnopRechts(ref rx, y, ja)) Actie($"/api/kartel/aanvragen/{a.id}/accepteren");
                });
            }
            return ry + 8f;
        }

        // ---------------- Leden ----------------

        /// <summary>De volgende functie na deze; zonder huidige functie de eerste.</summary>
        string VolgendeFunctie(string huidig)
        {
            // Steps through the functies list. The last step returns "" (no function), and an
            // unknown current function starts at the first. Example with ids a, b, c: "" → a, a →
            // b, c → "".
            var ids = (_data.functies ?? System.Array.Empty<Keuze>()).Select(f => f.id).ToList();
            if (ids.Count == 0) return "";
            int i = ids.IndexOf(huidig ?? "");
            return i < 0 ? ids[0] : (i + 1 < ids.Count ? ids[i + 1] : "");
        }

        float TekenLeden(float ry, float w)
        {
            // The header shows the member count.
            Kop(ref ry, w, Taal.T("kartel_leden_kop", (_data.leden ?? System.Array.Empty<Lid>()).Length));
            // What the viewer may do depends only on these rank strings.
            bool jefe = _data.mijn_rang == "jefe";
            bool raad = _data.mijn_rang == "raad";

            foreach (var l in _data.leden ?? System.Array.Empty<Lid>())
            {
                // The player's own name is highlighted.
                string naam = (l.ik ? "<color=#e3c27a>" + l.straatnaam + "</color>" : l.straatnaam) + "  <size=12><color=#9c9488>" + l.rang_tekst + "</color></size>";
                // Empty parts are dropped so no stray separators appear.
                string regel = string.Join(" · ", new[]
                {
                    l.functie,
                    string.IsNullOrEmpty(l.familie) ? "" : Taal.T("kartel_via", l.familie),
                    l.vertrekt ? Taal.T("kartel_vertrekt_label") : "",
                }.Where(s => !string.IsNullOrEmpty(s)));

                // Bouw de rechtse knoppen zelf, zodat de rij weet hoe breed die worden — anders
                // drukken de knoppen de leden-naam weg.
                var knoppen = new System.Collections.Generic.List<(string tekst, Action actie)>();

                // The jefe manages every member except other jefes, never themselves.
                if (!l.ik && jefe && l.rang != "jefe")
                {
                    // Een lid kan een functie krijgen of naar de raad; een raadslid kan terug naar lid.
                    if (l.rang == "lid")
                    {
                        // l.functie holds the display name; FunctieId maps it back to an id before
                        // stepping to the next.
                        knoppen.Add((Taal.T("kartel_functie_knop"), () => Actie(
                            $"/api/kartel/leden/{l.id}/rang",
                            new RangBody { rang = "lid", functie = VolgendeFunctie(FunctieId(l.functie)) })));
                        knoppen.Add((Taal.T("kartel_naar_raad"), () => Actie(
                            $"/api/kartel/leden/{l.id}/rang", new RangBody { rang = "raad", functie = "" })));
                    }
                    else
                        knoppen.Add((Taal.T("kartel_naar_lid"), () => Actie(
                            $"/api/kartel/leden/{l.id}/rang", new RangBody { rang = "lid", functie = "" })));
                    // The "#jefe" suffix gives this confirmation its own key, separate from the
                    // other rank buttons that post to the same path. Because it includes the
                    // member id, confirming on another member needs a fresh first press.
                    string pad = $"/api/kartel/leden/{l.id}/rang#jefe";
                    knoppen.Add((_bevestig == pad ? Taal.T("kartel_zeker") : Taal.T("kartel_naar_jefe"), () =>
                    {
                        if (_bevestig == pad) Actie($"/api/kartel/leden/{l.id}/rang", new RangBody { rang = "jefe", functie = "" });
                        else _bevestig = pad;
                    }));
                }
                // Expelling applies only to members who did not join through a family. A jefe may
                // expel any non-jefe; the raad may expel plain members only.
                if (!l.ik && string.IsNullOrEmpty(l.familie) && ((jefe && l.rang != "jefe") || (raad && l.rang == "lid")))
                    knoppen.Add((Taal.T("kartel_uitzetten"), () => Actie($"/api/kartel/leden/{l.id}/uitzetten")));

                // Widths are measured from the labels before drawing, so the row can reserve
                // exactly that room.
                float bw = knoppen.Count == 0 ? 0f : Breedte(knoppen.Select(k => k.tekst).ToArray());

                // Buttons wider than 60% of the row go on their own rows under the name, because
                // Regelrij would cap their room and crowd them.
                if (bw > w * 0.6f)
                {
                    // Te veel knoppen om er naast te zetten: de naam krijgt de rij, de knoppen
                    // daaronder.
                    ry = Regelrij(ry, w, naam, regel, 0f, l.ik, null);
                    float x = 12f;
                    foreach (var k in knoppen)
                        if (KnopLinks(ref x, ref ry, w, k.tekst)) k.actie();
                    ry += 36f;
                }
                else
                    ry = Regelrij(ry, w, naam, regel, bw, l.ik, y =>
                    {
                        float rx = w - 8f;
                        // Walking backwards from the right puts the first button leftmost, so
                        // buttons read in list order.
                        for (int i = knoppen.Count - 1; i >= 0; i--) // Omgekeerd: uitgelijnd op rechts.
                            if (KnopRechts(ref rx, y, knoppen[i].tekst)) knoppen[i].actie();
                    });
            }

            var families = _data.families ?? System.Array.Empty<Familie>();
            if (families.Length > 0)
            {
                Kop(ref ry, w, Taal.T("kartel_families_kop"));
                string knop = Taal.T("kartel_uitzetten");
                foreach (var f in families)
                    ry = Regelrij(ry, w, f.naam, Taal.T("kartel_familie_regel", f.leden),
                        jefe ? Breedte(knop) : 0f, false, y =>
                    {
                        float rx = w - 8f;
                        // Only the jefe can expel a family; others see the rows without buttons.
                        if (jefe && KnopRechts(ref rx, y, knop)) Actie($"/api/kartel/families/{f.id}/uitzetten");
                    });
            }
            return ry + 8f;
        }

        /// <summary>
        /// Exact match on display name; an unknown or empty name gives "".
        /// </summary>
        string FunctieId(string naam) => (_data.functies ?? System.Array.Empty<Keuze>()).FirstOrDefault(f => f.naam == naam)?.id ?? "";

        // ---------------- Zendingen ----------------

        float TekenZendingen(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("kartel_zendingen_kop"));
            ry = Alinea(ry, w, Taal.T("kartel_zendingen_uitleg"), Stijl.Klein);

            // Same typed amount as the money section.
            long bedrag = Lees(_bedrag);
            foreach (var z in _data.zendingen ?? System.Array.Empty<Zending>())
            {
                string naam = z.maat + " · " + z.van + " → " + z.naar + "  <size=12><color=#9c9488>" + z.status_tekst + "</color></size>";
                string regel = Taal.T("kartel_zending_regel", z.starter, Opmaak.Geld(z.ingelegd), Opmaak.Geld(z.inkoop), z.deelnemers, Opmaak.Geld(z.mijn_inleg));
                if (z.status == "open") regel += " · " + Taal.T("oorlog_uren", z.uren);
                bool open = z.status == "open";
                // Full once the stake covers the purchase price. Sending is then enabled and
                // further deposits are disabled.
                bool vol = z.ingelegd >= z.inkoop;
                string inleg = Taal.T("kartel_inleggen");
                string stuur = Taal.T("kartel_versturen");
                string weg = Taal.T("kartel_annuleren");
                // The starter also gets cancel and send; shipments that are not open get no
                // buttons and no reserved room.
                float bw = open ? (z.ik_starter ? Breedte(inleg, stuur, weg) : Breedte(inleg)) : 0f;
                ry = Regelrij(ry, w, naam, regel, bw, z.ik_starter, y =>
                {
                    if (!open) return;
                    float rx = w - 8f;
                    // Van rechts naar links.
                    if (z.ik_starter && KnopRechts(ref rx, y, weg)) Actie($"/api/kartel/zendingen/{z.id}/annuleren");
                    // The body carries koerier left at 0.
                    if (z.ik_starter && KnopRechts(ref rx, y, stuur, vol)) Actie($"/api/kartel/zendingen/{z.id}/versturen", new PloegBody());
                    if (KnopRechts(ref rx, y, inleg, !vol && bedrag > 0)) Actie($"/api/kartel/zendingen/{z.id}/inleggen", new BedragBody { bedrag = bedrag });
                });
            }

            // No new shipments while a departure is pending.
            if (_data.vertrek_uren >= 0) return ry + 8f;

            ry = Alinea(ry, w, Taal.T("kartel_nieuwe_zending"), Stijl.Klein);
            // Only sizes marked kan are offered, each with its purchase price.
            var maten = (_data.maten ?? System.Array.Empty<Maat>()).Where(m => m.kan)
                .Select(m => (m.id, m.naam + " · " + Opmaak.Geld(m.inkoop))).ToArray();
            if (maten.Length == 0) { Leeg(ref ry, w, Taal.T("kartel_geen_maat")); return ry; }
            // Resets to the first size when the previous choice is no longer offered.
            if (string.IsNullOrEmpty(_maat) || maten.All(m => m.Item1 != _maat)) _maat = maten[0].Item1;
            _maat = Chips(ref ry, w, maten, _maat);

            var van = (_data.bronnen ?? System.Array.Empty<Bron>()).Select(b => (b.land, b.naam)).ToArray();
            // Origins list every source regardless of product, keyed by land.
            if (van.Length > 0 && van.All(v => v.Item1 != _van)) _van = van[0].Item1;
            _van = Chips(ref ry, w, van, _van);

            var naar = (_data.markten ?? System.Array.Empty<Markt>()).Select(m => (m.land, m.naam + " · " + Opmaak.Geld(m.prijs))).ToArray();
            if (naar.Length > 0 && naar.All(n => n.Item1 != _naar)) _naar = naar[0].Item1;
            _naar = Chips(ref ry, w, naar, _naar);

            float x = 12f;
            // The stake is the typed amount. Both endpoints and an amount are required; _maat is
            // always set here, since the list is non-empty.
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_zending_openen", Opmaak.Geld(bedrag)), bedrag > 0 && !string.IsNullOrEmpty(_van) && !string.IsNullOrEmpty(_naar)))
                Actie("/api/kartel/zendingen", new ZendingBody { maat = _maat, van = _van, naar = _naar, inleg = bedrag });
            return ry + 40f;
        }

        // ---------------- Vertrek ----------------

        float TekenVertrek(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("kartel_vertrek_kop"));
            // A pending departure shows the hours left and no buttons.
            if (_data.vertrek_uren >= 0)
            {
                Leeg(ref ry, w, Taal.T("kartel_vertrek_over", _data.vertrek_uren));
                return ry;
            }

            float x = 12f;
            if (_data.mijn_rang == "jefe")
            {
                // De jefe kan niet vertrekken; het kartel opheffen kan wel, maar alleen als het leeg is.
                bool leeg = (_data.leden ?? System.Array.Empty<Lid>()).Length <= 1
                    && (_data.families ?? System.Array.Empty<Familie>()).Length == 0;
                ry = Alinea(ry, w, Taal.T(leeg ? "kartel_opheffen_uitleg" : "kartel_jefe_vertrek"), Stijl.Klein);
                if (leeg)
                {
                    // The first press arms the confirmation and the second press posts.
                    if (KnopLinks(ref x, ref ry, w, _bevestig == "/api/kartel/opheffen" ? Taal.T("kartel_zeker") : Taal.T("kartel_opheffen"), true))
                    {
                        if (_bevestig == "/api/kartel/opheffen") Actie("/api/kartel/opheffen");
                        else _bevestig = "/api/kartel/opheffen";
                    }
                }
                return ry + 40f;
            }
            // Family members cannot leave alone; only the baas can take the family out.
            if (_data.via_familie)
            {
                ry = Alinea(ry, w, Taal.T("kartel_familie_vertrek"), Stijl.Klein);
                if (_data.is_baas && KnopLinks(ref x, ref ry, w, Taal.T("kartel_familie_eruit"), true))
                    Actie("/api/kartel/familie/vertrekken");
                return ry + 40f;
            }

            ry = Alinea(ry, w, Taal.T("kartel_vertrek_uitleg", Opmaak.Geld(_data.uitkoop)), Stijl.Klein);
            // Leaving properly shows the buyout and needs the debt to be cleared.
            if (KnopLinks(ref x, ref ry, w, Taal.T("kartel_netjes", Opmaak.Geld(_data.uitkoop)), _data.schuld <= 0))
                Actie("/api/kartel/vertrekken", new VertrekBody { manier = "netjes" });
            // Once armed, the label switches to a stronger confirmation when there is still debt.
            string knop = _bevestig == "rogue" ? Taal.T(_data.schuld > 0 ? "kartel_zeker_verraad" : "kartel_zeker") : Taal.T("kartel_rogue_knop");
            if (KnopLinks(ref x, ref ry, w, knop, true))
            {
                if (_bevestig == "rogue") Actie("/api/kartel/vertrekken", new VertrekBody { manier = "rogue" });
                else _bevestig = "rogue"; // De eerste druk vraagt bevestiging.
            }
            return ry + 40f;
        }

        float TekenLogboek(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("kartel_logboek"));
            var regels = _data.logboek ?? System.Array.Empty<Regel>();
            if (regels.Length == 0) { Leeg(ref ry, w, Taal.T("terr_stil")); return ry; }
            foreach (var l in regels)
            {
                // tijd is in Unix seconds, truncated from double, shown in local time.
                var moment = DateTimeOffset.FromUnixTimeSeconds((long)l.tijd).ToLocalTime();
                string tekst = "<color=#9c9488>" + moment.ToString("dd-MM HH:mm") + "</color>  " + l.tekst;
                float h = Stijl.Klein.CalcHeight(new GUIContent(tekst), w - 24f);
                GUI.Label(new Rect(12f, ry, w - 24f, h), tekst, Stijl.Klein);
                ry += h + 2f;
            }
            return ry + 8f;
        }

        // ---------------- Gegevens ----------------

        [Serializable] public class Keuze { public string id, naam; }
        [Serializable] public class Bron { public string product, land, naam; }
        [Serializable] public class Markt { public string land, naam; public int prijs; }
        /// <summary>
        /// kan filters the sizes offered for new shipments; inkoop is shown next to the name.
        /// </summary>
        [Serializable] public class Maat { public string id, naam; public int rank; public bool kan; public long inkoop; }
        [Serializable] public class Npc { public string naam, land, product; }
        [Serializable] public class Regel { public double tijd; public string tekst; }
        /// <summary>
        /// aangevraagd disables both request buttons for that row.
        /// </summary>
        [Serializable] public class KartelRij { public int id, afdracht, leden, families; public string naam, product, bron; public bool aangevraagd; }
        /// <summary>
        /// functie carries the display name; ik marks the player's own row.
        /// </summary>
        [Serializable] public class Lid { public int id; public string straatnaam, rang, rang_tekst, functie, familie; public bool ik, vertrekt; }
        [Serializable] public class Familie { public int id, leden; public string naam; }
        [Serializable] public class Aanvraag { public int id; public string straatnaam, familie; }
        /// <summary>
        /// Only status "open" gets buttons; ingelegd compared with inkoop decides whether the
        /// shipment is full.
        /// </summary>
        [Serializable] public class Zending
        {
            public int id, uren;
            public string starter, maat, van, naar, status, status_tekst;
            public bool ik_starter;
            public long inkoop, ingelegd, mijn_inleg;
            public int deelnemers;
        }

        [Serializable]
        public class KartelAntwoord
        {
            /// <summary>
            /// One answer carries both the outsider view and the member view; in_kartel decides
            /// which fields Teken reads.
            /// </summary>
            public bool in_kartel, is_baas, via_familie, onrustig;
            public string uitleg, melding, naam, product, product_naam, bron, bron_naam, mijn_rang, mijn_functie, reden, oprichten_rank;
            public long kas, schuld, kredietlimiet, omzet30, afdracht30, uitkoop, oprichten_geld, oprichten_inleg, macht_inleg;
            /// <summary>
            /// A negative vertrek_uren means no departure is pending; 0 or more blocks credit and
            /// new shipments.
            /// </summary>
            public int afdracht, prijsafspraak, vertrek_uren, korting, korting_elders, bescherming;
            public int afdracht_min, afdracht_max, rogue_boven;
            public int macht_wijken;
            public Lid[] leden;
            public Familie[] families;
            public Aanvraag[] aanvragen;
            public Zending[] zendingen;
            public Regel[] logboek;
            public Keuze[] functies;
            public Maat[] maten;
            public Markt[] markten;
            public Bron[] bronnen;
            public KartelRij[] kartels;
            public Npc[] npc;
            public Keuze[] producten;
            public bool kan_oprichten;
        }

        /// <summary>
        /// Request bodies posted by Actie; each is built fresh per press from the current input
        /// fields.
        /// </summary>
        [Serializable] class NieuwKartel { public string naam, product, bron; }
        [Serializable] class AanvraagBody { public bool familie; }
        [Serializable] class RangBody { public string rang, functie; }
        [Serializable] class InstellingenBody { public int afdracht, prijsafspraak; }
        [Serializable] class BedragBody { public long bedrag; }
        [Serializable] class VertrekBody { public string manier; }
        [Serializable] class ZendingBody { public string maat, van, naar; public long inleg; }
        /// <summary>
        /// Sent with koerier left at its default of 0.
        /// </summary>
        [Serializable] class PloegBody { public int koerier; }
    }
}
