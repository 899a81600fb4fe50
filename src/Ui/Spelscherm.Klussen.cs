/*
 * Draws the street-job column of the game screen with Unity's immediate-mode GUI: category chips,
 * a search field, a career filter dropdown, sort chips and a scrolling list of job rows, plus the
 * cards that hang off a row and the result toast. TekenKlussen builds the rows through BouwRijen
 * and draws only the rows inside the scrolled window. A row's button either hands the row to
 * KlusUitLijst or opens the variant card, and clicking the row body opens the shortfall card.
 * Changing category, search, filter or area sets _lijstVuil and resets _aantal to 40, so the list
 * is rebuilt from its first page. The toast is timed by _uitslagVan and _uitslagTot, which
 * ToonUitslag sets and TekenUitslag reads every frame.
 */
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    public sealed partial class Spelscherm : MonoBehaviour
    {
        /// <summary>
        /// Draws the card that lists a job's variants, beside the column on desktop or over it in
        /// full touch layout. Its height comes from the measured text and is capped to the room in
        /// the column. Choosing a variant builds a new KlusRij from that variant's fields, passes
        /// it to KlusUitLijst and closes the card.
        /// </summary>
        private void TekenVarianten(Rect paneel, KlusRij kl, float y)
        {
            // In full touch layout the card spans the column minus 12 on each side; otherwise a
            // fixed 340-wide card sits to the left of the column with an 8 gap.
            float breed = Aanraak.Vol ? paneel.width - 24f : 340f;
            float x = Aanraak.Vol ? paneel.x + 12f : paneel.x - breed - 8f;
            // boven4 is the lowest y the card may reach; on desktop it also stays 112 above the
            // base height.
            float boven4 = Aanraak.Vol ? paneel.yMax : Mathf.Min(paneel.yMax, Stijl.Basishoogte - 112f);
            float rh = Aanraak.Tik(30f);
            // Each variant becomes a heading and a body text once, so the same strings are used
            // both to measure and to draw.
            var regels = kl.Varianten.Select(v =>
            {
                // Without a method the heading is just the target; otherwise it reads "target ·
                // method".
                var kop = string.IsNullOrEmpty(v.methode) ? v.doelwit : v.doelwit + " · " + v.methode;
                var r = Taal.T("variant_regel", v.kans, Opmaak.Geld(v.buit), Opmaak.Tijd(v.duur), Opmaak.Geld(v.geld_uur));
                if (!string.IsNullOrEmpty(v.afweging)) r += "\n<color=#9c9488>" + v.afweging + "</color>";
                // The reason is only appended for a variant that cannot be done.
                if (!v.kan && !string.IsNullOrEmpty(v.reden)) r += "\n<color=#c8553d>" + v.reden + "</color>";
                return (v, kop, r);
            }).ToList();
            // The height is 40 for the title lines, one row for the close button and 12 padding,
            // plus per variant a button row, a 2 gap, the wrapped body and an 8 gap. With rh 30
            // and two bodies of 32 each: 40+30+12+2×(30+2+32+8) = 226.
            float hoogte = 40f + rh + 12f +
                           regels.Sum(r => rh + 2f + Stijl.Klein.CalcHeight(new GUIContent(r.r), breed - 28f) + 8f);
            // The top follows the clicked row, clamped between 8 below the column top and the
            // point where the card ends 8 above boven4. Max keeps that upper bound from dropping
            // below the lower one when the card is taller than the room.
            Rect vak = new Rect(x, Mathf.Clamp(y, paneel.y + 8f, Mathf.Max(paneel.y + 8f, boven4 - hoogte - 8f)),
                breed, Mathf.Min(hoogte, boven4 - paneel.y - 16f));
            Stijl.PaneelVlak(vak, Stijl.PaneelVol);
            Stijl.Vlak(new Rect(vak.x, vak.y, 3f, vak.height), Stijl.Goud);
            float vy = vak.y + 8f;
            GUI.Label(new Rect(vak.x + 14f, vy, vak.width - 28f, 22f), Stijl.Afkappen(kl.Groep, Stijl.KopRegel, vak.width - 28f), Stijl.KopRegel);
            vy += 22f;
            GUI.Label(new Rect(vak.x + 14f, vy, vak.width - 28f, 16f), Taal.T("variant_titel"), Stijl.KleinRegel);
            vy += 20f;
            foreach (var (v, kop, r) in regels)
            {
                // Stops once the next button would run into the close-button row, so any further
                // variants are not shown.
                if (vy + rh > vak.yMax - rh - 12f) break;
                // A variant is clickable when it can be done or travelled to, and no action is
                // running.
                GUI.enabled = (v.kan || v.erheen) && !ActieBezig;
                var nm = Stijl.Afkappen((v.beste ? "★ " : "") + kop, Stijl.KnopKlein, vak.width - 40f);
                if (GUI.Button(new Rect(vak.x + 14f, vy, vak.width - 28f, rh), nm, Stijl.KnopKlein))
                {
                    // The new row carries only id, the two flags and the place; null place fields
                    // become empty strings.
                    KlusUitLijst(new KlusRij
                    {
                        Id = v.id, Kan = v.kan, Erheen = v.erheen,
                        PlekId = v.plek_id ?? "", PlekLabel = v.plek_naam ?? ""
                    });
                    // Clearing _varianten closes the card, since TekenKlussen only draws it while
                    // this is set.
                    _varianten = null;
                }
                // Reset so the controls drawn after this are not greyed out.
                GUI.enabled = true;
                vy += rh + 2f;
                // The card width equals breed, so this matches the height used when sizing the
                // card.
                float h = Stijl.Klein.CalcHeight(new GUIContent(r), vak.width - 28f);
                GUI.Label(new Rect(vak.x + 16f, vy, vak.width - 30f, h), r, Stijl.Klein);
                vy += h + 8f;
            }
            string sluit = Taal.T("sluiten_knop");
            float skb = Stijl.KnopBreedte(sluit);
            if (GUI.Button(new Rect(vak.xMax - 14f - skb, vak.yMax - rh - 8f, skb, rh), sluit, Stijl.KnopKlein))
                _varianten = null;
        }

        /// <summary>
        /// Draws the card that lists what a job is short of (kl.Tekort). The stripe is gold when
        /// the player can travel there and red otherwise, and only then is a "bring me there"
        /// button offered, which hands the row to KlusUitLijst.
        /// </summary>
        private void TekenTekort(Rect paneel, KlusRij kl, float y)
        {
            float breed = Aanraak.Vol ? paneel.width - 24f : 330f;
            var regels = kl.Tekort;
            float rh = Aanraak.Tik(30f);
            // The height is 40 for the title, the wrapped height of every bullet line, one button
            // row and 14 padding. Unlike the variant card, it is not capped.
            float hoogte = 40f + regels.Sum(t => Stijl.Klein.CalcHeight(new GUIContent("· " + t), breed - 28f)) + rh + 14f;
            float x = Aanraak.Vol ? paneel.x + 12f : paneel.x - breed - 8f;
            float boven4 = Aanraak.Vol ? paneel.yMax : Mathf.Min(paneel.yMax, Stijl.Basishoogte - 112f);
            Rect vak = new Rect(x, Mathf.Clamp(y, paneel.y + 8f, boven4 - hoogte - 8f), breed, hoogte);
            Stijl.PaneelVlak(vak, Stijl.PaneelVol);
            Stijl.Vlak(new Rect(vak.x, vak.y, 3f, vak.height), kl.Erheen ? Stijl.Goud : Stijl.Rood);
            if (!Aanraak.Vol)
                // Het uitsteeksel wijst naar de rij waarop geklikt is.
                Stijl.Vlak(new Rect(vak.xMax, Mathf.Clamp(y + 28f, vak.y + 6f, vak.yMax - 8f), 8f, 2f), Stijl.Goud);
            float vy = vak.y + 8f;
            GUI.Label(new Rect(vak.x + 14f, vy, vak.width - 28f, 22f), Taal.T("tekort_titel"), Stijl.KopRegel);
            vy += 26f;
            foreach (string t in regels)
            {
                float h = Stijl.Klein.CalcHeight(new GUIContent("· " + t), vak.width - 28f);
                GUI.Label(new Rect(vak.x + 14f, vy, vak.width - 28f, h), "· " + t, Stijl.Klein);
                vy += h;
            }

            // Open gelaten valt vanzelf: aan een muisklik buiten deze kaart.
            if (Event.current.type == EventType.MouseDown && !vak.Contains(Event.current.mousePosition)
                && !paneel.Contains(Event.current.mousePosition)) { _popup = null; return; }

            vy += 8f;
            float rij = Aanraak.Tik(30f);
            string sluit = Taal.T("sluiten_knop");
            float sb = Stijl.KnopBreedte(sluit);
            // The travel button only appears when Erheen is set; its width leaves room for the
            // close button and the gaps on the right.
            if (kl.Erheen && GUI.Button(new Rect(vak.x + 14f, vy, vak.width - 42f - sb, rij), Taal.T("breng_me_erheen"),
                    Stijl.Knop))
            {
                // Passes the whole clicked row on, then closes the card.
                KlusUitLijst(kl);
                _popup = null;
            }
            if (GUI.Button(new Rect(vak.xMax - 14f - sb, vy, sb, rij), sluit, Stijl.KnopKlein))
                _popup = null;
        }

        /// <summary>
        /// Builds one rich-text line for a job location: the name in gold, then stock or remaining
        /// count, then distance, joined by " · ". Places with wagen set show the remaining count
        /// instead of stock.
        /// </summary>
        private static string PlekRegel(KlusPlek p)
        {
            if (p.wagen)
            {
                // "Here" replaces the distance; a negative distance shows nothing.
                var afs = p.hier ? "<color=#7fa66a>" + Taal.T("plek_hier") + "</color>" : (p.afstand >= 0 ? Opmaak.Afstand(p.afstand) : "");
                // The remaining count turns red at 5 or fewer and grey above that; at 0 or less it
                // is left out.
                var nog = p.nog > 0 ? "<color=" + (p.nog <= 5 ? "#c8553d" : "#9c9488") + ">" + Taal.T("wagen_nog_kort", p.nog) + "</color>" : "";
                string w = "<color=#e3c27a>" + p.naam + "</color>";
                if (!string.IsNullOrEmpty(afs)) w += " · " + afs;
                if (!string.IsNullOrEmpty(nog)) w += " · " + nog;
                return w;
            }
            // With a place name the line reads, for example, "Markt (bakker)", with the item name
            // lowercased.
            var naam = string.IsNullOrEmpty(p.plek_naam) ? p.naam : p.plek_naam + " (" + p.naam.ToLowerInvariant() + ")";
            // The line shows as empty when stock is below the cost. It shows stock out of max only
            // when max is above 1, and otherwise shows nothing.
            var voor = p.voorraad < p.kost ? "<color=#c8553d>" + Taal.T("plek_leeg_kort") + "</color>"
                                           : (p.max > 1 ? Taal.T("plek_voorraad_kort", p.voorraad, p.max) : "");
            var afst = p.hier ? "<color=#7fa66a>" + Taal.T("plek_hier") + "</color>"
                              : (p.afstand >= 0 ? Opmaak.Afstand(p.afstand) : "");
            return "<color=#e3c27a>" + naam + "</color>" + (voor == "" ? "" : " · " + voor)
                    + (string.IsNullOrEmpty(afst) ? "" : " · " + afst);
    }

        /// <summary>
        /// Draws the column, its header and controls, and the list. The cards come next, and the
        /// career dropdown is drawn last so it lies over everything else.
        /// </summary>
        private void TekenKlussen(float breedte, Ik ik)
        {
            // The column sits against the right edge, RechtsB wide, from Boven down to the base
            // height minus the status space.
            Rect kol = new Rect(breedte - RechtsB - 12f, Boven,
                RechtsB, Stijl.Basishoogte - Boven - 12f - StatusRuimte);
            Stijl.PaneelVlak(kol, null);
            // Only the width of lijstKol is used; BouwRijen gets it minus 18 for the scrollbar.
            Rect lijstKol = new Rect(kol.x + 6f, 0, kol.width - 12f, 0);
            BouwRijen(ik, lijstKol.width - 18f);

            // Het venster sluit via het tabje zelf, niet via een losse knop.
            float schuif = SluitTabB;
            GUI.Label(new Rect(kol.x + 14f + schuif, kol.y + 8f, kol.width - 60f - schuif, 28f),
                Taal.T("straatklussen"), Stijl.Titel);
            GUI.Label(new Rect(kol.x + 14f + schuif, kol.y + 36f, kol.width - 28f - schuif, 18f),
                Taal.T("zelf_doen"), Stijl.KleinRegel);

            float zy = kol.y + 58f;
            float zx = kol.x + 14f;
            // Bij een smal scherm gaan de categorieën over naar een tweede regel.
            var schalen = _lijst?.schalen ?? System.Array.Empty<SchaalTelling>();
            // The loop is bounded by both the server's categories and the label array, so any
            // surplus on either side is skipped. _schaalB holds the chip widths matching the
            // labels.
            for (int i = 0; i < schalen.Length && i < _schaalLabels.Length; i++)
            {
                var s = schalen[i];
                float cw = _schaalB[i];
                // A chip wraps only if it would pass the right edge and is not already first on
                // its line, so an oversized chip still gets a line of its own.
                if (zx + cw > kol.xMax - 14f && zx > kol.x + 14f)
                {
                    zx = kol.x + 14f;
                    zy += 25f;
                }
                if (Stijl.ChipKnop(new Rect(zx, zy, cw, 22f), _schaalLabels[i], _schaal == s.schaal))
                {
                    // Picking a category resets the page to 40, marks the list for rebuilding and
                    // scrolls back to the top.
                    _schaal = s.schaal;
                    _aantal = 40;
                    _lijstVuil = true;
                    _klusScroll = Vector2.zero;
                }
                zx += cw + 4f;
            }
            zy += 28f;
            // The field takes at most 40 characters. Each change stores when it was typed in
            // _zoekGetypt.
            string nieuw = GUI.TextField(new Rect(kol.x + 14f, zy, 180f, 24f), _zoek, 40);
            if (nieuw != _zoek) { _zoek = nieuw; _zoekGetypt = Time.realtimeSinceStartup; _aantal = 40; _lijstVuil = true; }
            // The hint is drawn over the field only while it is empty.
            if (string.IsNullOrEmpty(_zoek))
                GUI.Label(new Rect(kol.x + 24f, zy + 3f, 160f, 18f), _zoekHint, Stijl.KleinRegel);
            // Loopbanen zijn de vakgroepen van de stad. De knop toont de gekozen loopbaan.
            Rect filterRij = new Rect(kol.x + 200f, zy, kol.width - 214f, 24f);
            _filterLijst.Knop(filterRij, _filterLabel.TrimEnd(' ', '▾'));
            // The value from Blok is kept and passed to Keuzelijst.Herstel after the list and
            // cards are drawn.
            var item = _filterLijst.Blok();
            zy += 30f;
            float tx = kol.x + 14f;
            string wijkLabel = Taal.T(_alleWijken ? "waar_alles" : "waar_wijk");
            float wb = Stijl.ChipBreedte(wijkLabel);
            // The chip is lit while the list is limited to the player's own area; clicking it
            // toggles that.
            if (Stijl.ChipKnop(new Rect(tx, zy, wb, 22f), wijkLabel, !_alleWijken))
            {
                _alleWijken = !_alleWijken;
                _aantal = 40;
                _klusScroll = Vector2.zero;
                _lijstVuil = true;
            }
            tx += wb + 10f;
            foreach (var (s, tip) in Sorteringen)
            {
                // XP and money sorts get a text label. Every other sort gets a blank chip, and
                // only the chance sort has a die drawn on top.
                string label = s == Sortering.Ervaring ? "XP" : (s == Sortering.Geld ? "$" : " ");
                if (tx + 36f > kol.xMax - 14f && tx > kol.x + 14f) { tx = kol.x + 14f; zy += 26f; }
                Rect rr = new Rect(tx, zy, 36f, 22f);
                if (Stijl.ChipKnop(rr, label, _sortering == s))
                {
                    // Clicking the active sort again turns sorting off.
                    _sortering = _sortering == s ? Sortering.Geen : s;
                    _lijstVuil = true;
                }
                if (s == Sortering.Kans)
                    TekenDobbelsteen(new Rect(rr.center.x - 8f, rr.center.y - 8f, 16f, 16f), _sortering == s);
                // An empty label over the chip carries only the tooltip.
                GUI.Label(rr, new GUIContent("", Taal.T(tip)));
                tx += 40f;
            }
            zy += 28f;
            GUI.Label(new Rect(kol.x + 14f, zy, kol.width - 28f, 16f), _telling, Stijl.KleinRegel);
            zy += 18f;

            Rect zone = new Rect(kol.x + 6f, zy + 2f, kol.width - 12f, kol.yMax - zy - 10f);
            int n = _rijen.Count;
            // More rows exist when the server's total exceeds the rows loaded; this adds 40 to the
            // content height for the load button.
            bool meer = _lijst != null && n < _lijst.totaal;
            var sicht = new Rect(0, 0, zone.width - 18f, n * RijH + (meer ? 40 : 0));
            _klusScroll = Aanraak.BeginScrollView(zone, _klusScroll, sicht);
            // Only rows inside the scrolled window are drawn; with RijH per row, a scroll of 250
            // and RijH 66 starts at row 3.
            int van = Mathf.Max(0, (int)(_klusScroll.y / RijH));
            // The last visible row is clamped to n-1, so with no rows tot is -1 and the loop does
            // not run. A zone 400 high, a scroll of 250 and RijH 66 give row 9.
            int tot = Mathf.Min(n - 1, (int)((_klusScroll.y + zone.height) / RijH));
            for (int i = van; i <= tot; i++)
            {
                var r = _rijen[i];
                // Rows are drawn 62 high, leaving the rest of RijH as a gap.
                var rij = new Rect(0, i * RijH, sicht.width, 62);
                var bijKleur = GUI.color;
                // Rows marked HierNiet are drawn at 45% opacity; bijKleur restores the colour
                // afterwards.
                if (r.HierNiet) GUI.color = new Color(1f, 1f, 1f, 0.45f);
                Stijl.RijVlak(rij, i);
                GUI.Label(new Rect(rij.x + 10, rij.y + 4, r.NaamB, 22), r.Naam, Stijl.KopRegel);
                GUI.Label(new Rect(rij.x + 10, rij.y + 25, r.OnderB, 18), r.Onder, Stijl.KleinRegel);
                GUI.Label(new Rect(rij.x + 10, rij.y + 42, r.OnderB, 18), r.Regel3, Stijl.KleinRegel);
                float rgt = rij.xMax - 90 - r.RechtsB;
                GUI.Label(new Rect(rgt, rij.y + 2, r.RechtsB, 24), r.Groot, Stijl.KopRechts);
                GUI.Label(new Rect(rgt, rij.y + 26, r.RechtsB, 18), r.Kans, Stijl.KleinRechts);
                GUI.Label(new Rect(rgt, rij.y + 42, r.RechtsB, 18), r.Klein, Stijl.KleinRechts);
                GUI.enabled = (r.Kan || r.Erheen) && !ActieBezig;
                // Records the first row's button in screen coordinates, by adding the zone origin,
                // but only when that row can be done and the list is at the top.
                if (i == 0 && r.Kan && _klusScroll.y < 1f)
                    _eersteDoen = new Rect(zone.x + rij.xMax - 82f, zone.y + rij.y + 13f, 74f, 36f);
                // The big "do" button is shown when the row can be done or cannot be travelled to;
                // otherwise the smaller "go there" button.
                if (GUI.Button(new Rect(rij.xMax - 82f, rij.y + 13, 74f, 36),
                        Taal.T(r.Kan || !r.Erheen ? "doen" : "erheen_knop"),
                        r.Kan || !r.Erheen ? Stijl.Knop : Stijl.KnopKlein))
                {
                    // Rows with variants open the variant card instead of starting the job, and a
                    // second press on the same row closes it. The stored y is the row's screen
                    // position: zone top plus row y minus scroll.
                    if (r.Varianten != null)
                    {
                        _varianten = ReferenceEquals(_varianten, r) ? null : r;
                        _variantenY = zone.y + rij.y - _klusScroll.y;
                        _popup = null;
                    }
                    else
                        KlusUitLijst(r);
                }
                GUI.enabled = true;
                GUI.color = bijKleur;
                var klik = new Rect(rij.x, rij.y, rij.width - 90f, rij.height);
                // The click area leaves out the 90-wide button strip so the two never overlap, and
                // only rows that have a card get one.
                if (HeeftPopup(r) && GUI.Button(klik, GUIContent.none, GUIStyle.none))
                {
                    _popup = ReferenceEquals(_popup, r) ? null : r;
                    _popupY = zone.y + rij.y - _klusScroll.y;
                }
            }
            // Loading more grows the page by 40 and marks the list for rebuilding.
            if (meer && GUI.Button(new Rect(0, n * RijH + 4, sicht.width, 32), Taal.T("meer_laden"), Stijl.Chip))
            {
                _aantal += 40;
                _lijstVuil = true;
            }
            GUI.EndScrollView();

            _varianten = Zelfde(_varianten);
            _popup = Zelfde(_popup);

            // At most one card is drawn, and the variant card wins. Either card is drawn only
            // while its row is still in the list; when no card applies, the shortfall card is
            // cleared.
            if (_varianten != null && _rijen.Contains(_varianten)) TekenVarianten(kol, _varianten, _variantenY);
            else if (_popup != null && _rijen.Contains(_popup) && HeeftPopup(_popup)) TekenTekort(kol, _popup, _popupY);
            else _popup = null;
            // A variant choice is dropped once its row has left the list.
            if (_varianten != null && !_rijen.Contains(_varianten)) _varianten = null;

            // Het loopbaanfilter gaat over het scherm, onder de lijst door.
            Keuzelijst.Herstel(item);
            if (_filterLijst.Open)
            {
                // The first entry, with an empty id, stands for all careers; the rest are sorted
                // by name.
                var banen = new List<(string id, string naam)> { ("", Taal.T("alle_loopbanen")) };
                banen.AddRange((ik.loopbanen ?? System.Array.Empty<Loopbaan>())
                    .Select(l => (id: l.id, naam: l.naam)).OrderBy(c => c.naam));
                var namen = banen.Select(c => c.naam).ToList();
                // The current choice is found by id, giving -1 when none matches; a return of 0 or
                // more means the player picked an entry.
                int pak = _filterLijst.Lijst(namen, banen.FindIndex(c => c.id == _loopbaanFilter), false, 280f);
                if (pak >= 0)
                {
                    _loopbaanFilter = banen[pak].id;
                    _klusScroll = Vector2.zero;
                    _aantal = 40;
                    _lijstVuil = true;
                }
            }
        }

        /// <summary>
        /// The toast appears UitslagNaBreuk seconds later when naBreuk is set, otherwise at once.
        /// It lasts UitslagDuur seconds and starts collapsed.
        /// </summary>
        private void ToonUitslag(bool naBreuk)
        {
            _uitslagVan = Time.realtimeSinceStartup + (naBreuk ? UitslagNaBreuk : 0f);
            _uitslagTot = _uitslagVan + UitslagDuur;
            _uitslagOpen = false;
        }

        private void SluitUitslag()
        {
            // With an end time of 0, the fade factor in TekenUitslag becomes 0, so the toast is no
            // longer visible.
            _uitslagTot = 0f;
            _uitslagOpen = false;
        }

        private static string UitslagKort(Uitslag u)
        {
            // A success shows only the loot, in bold gold.
            if (u.gelukt) return "<color=#c9a24f><b>+" + Opmaak.Geld(u.buit) + "</b></color>";
            string t = string.IsNullOrEmpty(u.gevolg_tekst) ? u.tekst : u.gevolg_tekst;
            // Hours and minutes together, so 1 hour 30 gives 90 and shows as 1:30.
            int m = u.uren * 60 + u.minuten;
            // Under 60 minutes the minute text is used, so 45 stays 45; otherwise it shows hours
            // and zero-padded minutes.
            if (m > 0) t += " · " + (m < 60 ? Taal.T("duur_min", m) : Taal.T("duur_uur", m / 60, (m % 60).ToString("00")));
            if (u.verlies > 0) t += " · " + Taal.T("verlies_kort", Opmaak.Geld(u.verlies));
            return "<color=#e07a62>" + t + "</color>";
        }

        private string UitslagDetails(Uitslag u)
        {
            var regels = new List<string>();
            // The base text is repeated in the details only when the short line showed a different
            // consequence text instead.
            if (!u.gelukt && !string.IsNullOrEmpty(u.gevolg_tekst) && u.gevolg_tekst != u.tekst) regels.Add(u.tekst);
            if (!string.IsNullOrEmpty(u.verhaal)) regels.Add("<i>" + u.verhaal + "</i>");
            if (!string.IsNullOrEmpty(u.keuze)) regels.Add("<color=#c9a24f>›</color> " + u.keuze);
            // The heat, dossier and XP line is always included.
            regels.Add(Taal.T("uitslag_regel", Opmaak.Getal(u.hitte), Opmaak.Getal(u.dossier), Opmaak.Getal(u.xp)));
            if (u.vak_xp > 0f) regels.Add(Taal.T("vak_xp_regel", Opmaak.Getal(u.vak_xp), u.loopbaan));
            if (u.geleverd != null && u.geleverd.Length > 0)
                regels.Add("<color=#7fa66a>" + Taal.T("geleverd", string.Join(", ", u.geleverd)) + "</color>");
            if (u.kwijt != null && u.kwijt.Length > 0)
                regels.Add("<color=#c8553d>" + Taal.T("kwijt", string.Join(", ", u.kwijt)) + "</color>");
            // Growth entries are joined by three spaces, each reading "name from → to".
            if (u.groei != null && u.groei.Length > 0)
                regels.Add(string.Join("   ", System.Linq.Enumerable.Select(u.groei,
                    g => g.naam + " " + Opmaak.Getal1(g.van) + " → <color=#7fa66a>" + Opmaak.Getal1(g.naar) + "</color>")));
            return string.Join("\n", regels);
        }

        /// <summary>
        /// The toast's bottom sits at UitslagOnder and it is at most 360 wide. Its right edge is
        /// near the screen edge when the right panel is closed or full, and otherwise left of the
        /// column.
        /// </summary>
        private Rect UitslagVak(float breedte, float hoogte)
        {
            // Aan de rand van de bieb, niet in de wijk.
            float rx = (_rechtsDicht || PaneelVol) ? breedte - 16f : breedte - 12f - RechtsB - 8f;
            float bv = Mathf.Min(360f, rx - 16f);
            // Het schermbrede paneel laat geen ruimte boven de knoppenbundel; dan
            // valt de melding op het scherm zelf.
            return new Rect(rx - bv, UitslagOnder - hoogte, bv, hoogte);
        }

        private static float UitslagOnder => Stijl.Basishoogte - 106f;

        /// <summary>
        /// Nothing is drawn before _uitslagVan. The toast fades in over 0.3 seconds and, while
        /// collapsed, fades out during the last UitslagUit seconds before _uitslagTot; expanded, it
        /// stays fully visible.
        /// </summary>
        private void TekenUitslag(float breedte, Uitslag u)
        {
            float t = Time.realtimeSinceStartup;
            if (t < _uitslagVan) return;
            var kort = UitslagKort(u);
            var details = _uitslagOpen ? UitslagDetails(u) : "";
            var kop = (u.naam ?? "").ToUpperInvariant();

            // The styles are built once on first use and kept in fields.
            if (_toastKop == null) _toastKop = new GUIStyle(Stijl.Klein) { fontSize = 11, wordWrap = false, clipping = TextClipping.Clip };
            if (_toastRegel == null) _toastRegel = new GUIStyle(Stijl.Tekst) { wordWrap = true };
            if (_toastDetail == null) _toastDetail = new GUIStyle(Stijl.Klein) { wordWrap = true };

            // Only the width is used here, and the width does not depend on the height passed in.
            float inner = UitslagVak(breedte, 10f).width - 30f;
            float kortH = Mathf.Max(22f, _toastRegel.CalcHeight(new GUIContent(kort), inner));
            float detH = _uitslagOpen ? _toastDetail.CalcHeight(new GUIContent(details), inner) + 10f : 0f;
            // The height is 30 for the header and padding, plus the short line, the details and 6.
            Rect vakken = UitslagVak(breedte, 30f + kortH + detH + 6f);
            _uitslagVak = vakken;
            // For example, 0.15 seconds after _uitslagVan the fade-in factor is 0.5.
            float vervlag = Mathf.Clamp01((t - _uitslagVan) / 0.3f);
            float sterk = vervlag * (_uitslagOpen ? 1f : Mathf.Clamp01((_uitslagTot - t) / UitslagUit));
            // While the pointer rests on a collapsed toast, the end time is pushed so at least
            // UitslagUit+0.5 seconds remain, which keeps it fully visible.
            if (!_uitslagOpen && Aanraak.Toetsenbord && vakken.Contains(Event.current.mousePosition))
                _uitslagTot = Mathf.Max(_uitslagTot, t + UitslagUit + 0.5f);
            // De melding rolt omhoog in, zoals de rest van dit spel: ze komt gewoon aanlopen.
            vakken.y += 6f * (1f - vervlag);
            var bij = GUI.color;
            // The alpha in GUI.color applies to everything drawn after it until bij restores it.
            GUI.color = new Color(1f, 1f, 1f, sterk);
            Stijl.PaneelVlak(vakken, new Color(0.055f, 0.047f, 0.039f, 0.96f));
            Stijl.Vlak(new Rect(vakken.x, vakken.y, 3f, vakken.height), u.gelukt ? Stijl.Groen : Stijl.Rood);
            Stijl.Vlak(new Rect(vakken.x + 3f, vakken.y, vakken.width - 3f, 1f),
                new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.35f));
            float vy = vakken.y + 7f;
            string knop = Taal.T(_uitslagOpen ? "uitslag_dicht" : "uitslag_details");
            float knopw = Stijl.Breedte(knop, Stijl.KleinRechts);
            GUI.Label(new Rect(vakken.x + 15f, vy, inner - knopw - 8f, 16f),
                "<color=#c9a24f>" + kop + "</color>", _toastKop);
            GUI.Label(new Rect(vakken.xMax - 12f - knopw, vy, knopw, 16f),
                "<color=#7d766b>" + knop + "</color>", Stijl.KleinRechts);
            vy += 19f;
            GUI.Label(new Rect(vakken.x + 15f, vy, inner, kortH), kort, _toastRegel);
            vy += kortH + 4f;
            if (_uitslagOpen)
            {
                Stijl.Vlak(new Rect(vakken.x + 15f, vy, inner, 1f), new Color(1f, 1f, 1f, 0.06f));
                GUI.Label(new Rect(vakken.x + 15f, vy + 5f, inner, detH), details, _toastDetail);
            }
            // Het hele vakje: uitklappen, of dichtklappen als het al openstaat.
            if (GUI.Button(vakken, GUIContent.none, GUIStyle.none))
            {
                // Collapsing goes through SluitUitslag, which also ends the timer, so the toast
                // vanishes at once.
                if (_uitslagOpen) SluitUitslag();
                else { _uitslagOpen = true; }
            }
            GUI.color = bij;
        }

        // De spullen achter een klusje als icoontjes op één regel. Geeft de
        // x-positie terug waarna de regel verder kan.
        private static float VoorwerpIcoontjes(float x, float y, string[] ids, string[] namen)
        {
            // With no ids, x comes back unchanged.
            if (ids == null) return x;
            // At most six icons are drawn; the name falls back to the id when names are missing or
            // too short.
            for (int i = 0; i < ids.Length && i < 6; i++)
            {
                BeeldBank.TekenOfLetter(new Rect(x, y, 19f, 19f), BeeldBank.Icoon(ids[i]),
                    namen != null && i < namen.Length ? namen[i] : ids[i], false);
                x += 22f;
            }
            // The extra 4 gap is added only after at least one icon. Three icons from x 10 return
            // 10+66+4 = 80.
            return x + (ids.Length > 0 ? 4 : 0);
        }

        private void OpenHeler() => _spullen.Wissel();

        private void OpenInvloed()
        {
            // A second call closes the panel; opening sets the flag only in the callback given to
            // LaadInvloed.
            if (_invloedOpen) { _invloedOpen = false; return; }
            LaadInvloed(() => _invloedOpen = true);
        }
    }
}
