/*
 * Implements the market window as a Unity IMGUI panel that is opened and closed with `Wissel` and
 * drawn by calling `Teken` on every GUI pass. While the window is open, `Teken` reloads data from
 * the server every 30 seconds. Each request is a coroutine that is started through the injected
 * delegate, and its callback stores the response in one of the answer fields. Failed requests
 * write their text into `_melding`, which is shown above the list. Drawing threads a vertical
 * cursor through the section methods, and the height measured in one frame sizes the scroll view
 * in the next. The nested serializable classes describe the shape of the JSON responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui {
    // Het marktoverzicht — waar de Krant uit voortkomt (ADR 0008).
    public sealed class Marktscherm {
        /// <summary>
        /// Refresh interval in seconds. It is compared against `Time.realtimeSinceStartup`, which
        /// keeps counting even when the game's time scale is paused.
        /// </summary>
        const float Verversen = 30f;

        // De grote markten — altijd te kiezen als bestemming.
        static readonly string[] GroteMarkten = { "US", "GB", "DE", "ES", "AU", "NL", "BE" };

        /// <summary>
        /// Formatting with the invariant culture makes "0.00" always produce a dot, whatever the
        /// system locale is. `Prijs` then swaps the dot for a comma itself when the language is
        /// Dutch.
        /// </summary>
        static readonly System.Globalization.CultureInfo Inv =
            System.Globalization.CultureInfo.InvariantCulture;

        readonly Net.Api _api;
        /// <summary>
        /// The class has no MonoBehaviour base, so it cannot start coroutines by itself. Every
        /// `_api.Get` enumerator is handed to this delegate to run.
        /// </summary>
        readonly Func<System.Collections.IEnumerator, Coroutine> _start;
        /// <summary>
        /// A krant chip is drawn after the tabs only while this is non-null. Clicking it invokes
        /// the delegate.
        /// </summary>
        public Action OpenKrant; // des te verstandiger om te lezen voor je handelt.
        /// <summary>
        /// `Teken` returns at once while this is false.
        /// </summary>
        public bool Open { get; private set; }

        /// <summary>
        /// Chooses which section `Teken` draws. `Laad` also uses it to decide which extra endpoints
        /// to fetch.
        /// </summary>
        Tab _tab = Tab.Prijzen;
        /// <summary>
        /// Null until the first market response arrives. While it is null, `Teken` shows only a
        /// loading line, whatever tab is active.
        /// </summary>
        MarktAntwoord _markt;
        /// <summary>
        /// When this is non-null, the Prijzen tab shows the detail of this one product instead of
        /// the price list.
        /// </summary>
        ProductAntwoord _product;
        RoutesAntwoord _routes;
        NieuwsAntwoord _nieuws;
        WereldAntwoord _wereld;
        /// <summary>
        /// Reset to the top whenever the tab changes, a product response arrives or the back button
        /// is pressed.
        /// </summary>
        Vector2 _scroll;
        /// <summary>
        /// Becomes the `naar` query parameter in `LaadRoutes`.
        /// </summary>
        string _naar = "";      // waar heen — leeg: alleen de knooppunten
        /// <summary>
        /// Set only by `Fout` and cleared only by a tab switch. A later successful response leaves
        /// the message in place.
        /// </summary>
        string _melding = "";
        /// <summary>
        /// Starting at -100 makes the first `Teken` call see more than 30 seconds since the last
        /// fetch. For example, at 5 s of real time the difference is 105.
        /// </summary>
        float _opgehaald = -100f;
        /// <summary>
        /// Content height measured at the end of the previous frame. 900 is only the size used
        /// before the first measurement.
        /// </summary>
        float _inhoudHoogte = 900f;

        // De koppen staan vast op een rand, de cijfers schuiven met het venster mee.
        const float KolTrend = 80f;    // het pijltje
        /// <summary>
        /// Also the width of the sparkline beside each news message in `Berichten`.
        /// </summary>
        const float KolPrijs = 120f;   // en de prijs — dat staat vast
        /// <summary>
        /// `Lijn` returns either this width or 0. With all the fixed columns and margins
        /// subtracted, it returns 150 only when w is at least 558, so w = 600 shows the line and w
        /// = 500 hides it.
        /// </summary>
        const float KolLijn = 150f;    // het verloop van rechts naar links lezen

        // Een beeld per product — nu nog placeholders (ADR 0011 H5).
        const float IcoonB = 36f;

        // Routes — een eigen breedte: daar staan grotere woorden naast (ADR 0009 §7)
        const float KolTijd = 90f;
        /// <summary>
        /// Success percentage column, used only in the destination table.
        /// </summary>
        const float KolKans = 70f;
        /// <summary>
        /// Check-rate column, present in both route tables.
        /// </summary>
        const float KolControle = 90f;

        public Marktscherm(Net.Api api, Func<System.Collections.IEnumerator, Coroutine> start) {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Opening triggers an immediate `Laad`, so the window shows fresh data instead of waiting
        /// up to 30 seconds.
        /// </summary>
        public void Wissel() {
            Open = !Open;
            if (Open) Laad();
        }

        public void Sluit() => Open = false;

        /// <summary>
        /// Stores the fetch time before starting the requests, so that `Teken` does not start
        /// another round while these are still in flight. The market is always fetched, the other
        /// endpoints only for the active tab, plus the open product.
        /// </summary>
        void Laad() {
            _opgehaald = Time.realtimeSinceStartup;
            // Each callback only assigns its field. The next draw pass picks the new data up.
            _start(_api.Get<MarktAntwoord>("/api/markt", a => _markt = a, Fout));
            if (_tab == Tab.Nieuws)
                _start(_api.Get<NieuwsAntwoord>("/api/nieuws", a => _nieuws = a, Fout));
            if (_tab == Tab.Wereld)
                LaadWereld();
            if (_tab == Tab.Routes)
                LaadRoutes();
            // Re-fetches by the code of the response already held. Because the product callback
            // resets `_scroll`, each 30-second refresh also returns the detail view to the top.
            if (_product != null)
                LaadProduct(_product.code);
        }

        void LaadWereld() =>
            _start(_api.Get<WereldAntwoord>("/api/wereld/gebeurtenissen", a => _wereld = a, Fout));

        /// <summary>
        /// The response replaces `_product` without touching `_tab`. If another tab is active, the
        /// detail appears only after switching back to Prijzen.
        /// </summary>
        public void LaadProduct(string code) =>
            _start(_api.Get<ProductAntwoord>("/api/markt/" + code,
                a => { _product = a; _scroll = Vector2.zero; }, Fout));

        /// <summary>
        /// For example, `_naar` "DE" yields "/api/routes?naar=DE", while an empty `_naar` yields
        /// "/api/routes".
        /// </summary>
        void LaadRoutes() {
            // Builds the request path, appending the `naar` query only when a destination is
            // chosen.
            var weg = "/api/routes" + (string.IsNullOrEmpty(_naar) ? "" : "?naar=" + _naar);
            _start(_api.Get<RoutesAntwoord>(weg, a => _routes = a, Fout));
        }

        /// <summary>
        /// The status code is ignored. Only the server's text is shown, in gold above the list.
        /// </summary>
        void Fout(long code, string tekst) => _melding = tekst;

        // ---- opmaak ------------------------------------------------------------------

        public static string Prijs(float prijs, string taal = null) {
            // Amounts of 100 or more are rounded to whole units and formatted by `Opmaak.Geld`.
            // For example, 12847.4 becomes 12847. The check runs before rounding, so 99.996 still
            // takes the two-decimal branch.
            if (prijs >= 100f)
                return Opmaak.Geld((long)Math.Round(prijs), taal);   // $12.847
            var tekst = prijs.ToString("0.00", Inv);                 // $39.50
            // A null `taal` falls back to `Taal.Huidig`. With "nl", 39.5 is shown as "$39,50";
            // otherwise it is shown as "$39.50".
            return "$" + ((taal ?? Taal.Huidig) == "nl" ? tekst.Replace('.', ',') : tekst);
        }

        /// <summary>
        /// Only the strings "stijgt" and "daalt" get a colour and an arrow word. Any other value,
        /// including null, gets neutral grey and the bare percentage.
        /// </summary>
        public static string Trend(string trend, int procent) {
            var kleur = trend == "stijgt" ? "#7fa66a"
                      : trend == "daalt" ? "#c8553d"
                      : "#9c9488";
            var pijl = trend == "stijgt" ? Taal.T("markt_stijgt") + " "
                     : trend == "daalt" ? Taal.T("markt_daalt") + " "
                     : "";
            // The direction is carried by the arrow and the colour, so the sign is dropped. For
            // example, ("daalt", -7) shows the falling arrow, then "7%", in red.
            return $"<color={kleur}>{pijl}{Math.Abs(procent)}%</color>";   // nooit alleen een pijl: kleurenblind
        }

        // Het verloop mee laten lopen met de trend — niet omdat het anders staat,
        // maar omdat het anders geen betekenis heeft (ADR 0009 §10)
        static Color Lijnkleur(string trend) =>
            trend == "stijgt" ? Stijl.Groen :
            trend == "daalt" ? Stijl.Rood :
            Stijl.Goud;

        /// <summary>
        /// Converts seconds to whole hours with a floor of 1. For example, 600 s rounds to 0 and is
        /// shown as 1, and 7000 s (1.94 h) is shown as 2.
        /// </summary>
        static string Uren(int seconden) =>
            Taal.T("markt_uur", Mathf.Max(1, Mathf.RoundToInt(seconden / 3600f)));

        /// <summary>
        /// Negative ages are clamped to 0 and hours are truncated. Ages under `Opmaak.RondeUur`
        /// hours read as "now". From 48 hours on, whole days are shown, so 200000 s becomes 55 h
        /// and then 2 days.
        /// </summary>
        static string Geleden(double seconden) {
            var uren = (int)(Math.Max(0d, seconden) / 3600d);
            if (uren >= Opmaak.RondeUur) {
                if (uren >= 48) return Taal.T("markt_geleden_dag", uren / 24);
                return Taal.T("markt_geleden_uur", uren);
            }
            return Taal.T("markt_geleden_nu");
        }

        /// <summary>
        /// Single-line pixel width of the text in the given style. Rows use it to decide whether a
        /// name fits or must be shown a size smaller.
        /// </summary>
        static float B(string tekst, GUIStyle stijl) => stijl.CalcSize(new GUIContent(tekst)).x;

        /// <summary>
        /// `Kop` and `Leeg` wrap the `Stijl` helpers, which draw at the cursor and advance it
        /// through the ref parameter.
        /// </summary>
        static void Kop(ref float ry, float w, string tekst) => Stijl.SectieKop(ref ry, w, tekst);

        static void Leeg(ref float ry, float w, string tekst) => Stijl.LeegRegel(ref ry, w, tekst);

        // ---- teken -------------------------------------------------------------------

        public void Teken(float breedte) {
            // All drawing here uses GUI calls, so this method has to run inside an OnGUI pass.
            if (!Open) return;
            // Automatic refresh. The next fetch becomes possible 30 seconds after the previous
            // `Laad`.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen)
                Laad();

            Stijl.Verduister(breedte);

            // The window is at most 960 pixels wide and keeps a 10-pixel margin on each side of
            // narrower screens.
            var w = Mathf.Min(960f, breedte - 20f);
            var venster = Stijl.VensterVak(breedte, w, VeltaVan.Ui.Hulp.HoofdstukVan("markt"));
            Stijl.PaneelVlak(venster, Stijl.PaneelVol);

            var sluiten = Taal.T("markt_sluiten");
            var knopB = Stijl.KnopBreedte(sluiten);
            // Title and motto stop short of the close button, leaving its width plus 60 pixels
            // free.
            GUI.Label(new Rect(venster.x + 20f, venster.y + 12f, venster.width - knopB - 60f, 32f),
                Taal.T("markt_titel"), Stijl.Titel);
            var motto = $"<i>{Taal.T("markt_motto")}</i>";
            GUI.Label(new Rect(venster.x + 20f, venster.y + 40f, venster.width - knopB - 60f,
                Stijl.Klein.CalcHeight(new GUIContent(motto), venster.width - knopB - 60f)),
                motto, Stijl.Klein);

            // Returning straight after closing draws nothing more in this pass.
            if (GUI.Button(new Rect(venster.xMax - knopB - 16f, venster.y + 14f, knopB, 30f),
                    sluiten, Stijl.Knop)) {
                Open = false;
                return;
            }

            // tabbladen
            float tx = venster.x + 20f, ty = venster.y + 64f;
            // Chips are laid out left to right from `tx`. Each one advances `tx` by its width plus
            // 6, so `tx` ends up at the first free spot on the row.
            foreach (var (t, sleutel) in new[] {
                (Tab.Prijzen, "markt_tab_prijzen"), (Tab.Routes, "markt_tab_routes"),
                (Tab.Wereld, "markt_tab_wereld") }) {
                var naam = Taal.T(sleutel);
                var bt = Stijl.ChipBreedte(naam) + 14f;
                // The `_tab != t` check keeps a click on the active chip from resetting the scroll
                // or reloading. A real switch clears the error and fetches the data for the new
                // tab.
                if (Stijl.ChipKnop(new Rect(tx, ty, bt, 28f), naam, _tab == t) && _tab != t) {
                    _tab = t; _scroll = Vector2.zero; _melding = "";
                    if (t == Tab.Nieuws)
                        _start(_api.Get<NieuwsAntwoord>("/api/nieuws", a => _nieuws = a, Fout));
                    if (t == Tab.Wereld)
                        LaadWereld();
                    if (t == Tab.Routes)
                        LaadRoutes();
                }
                tx += bt + 6f;
            }
            // de krant staat erbij — de bladzijde over de markt is het verst uitgewerkt en
            // dus het verstandigste om te lezen voordat je besluit (ADR 0008 A1)
            if (OpenKrant != null) {
                // This chip is never drawn as selected. It only calls out to the krant.
                var kranknop = Taal.T("markt_tab_krant");
                var bk = Stijl.ChipBreedte(kranknop) + 14f;
                if (Stijl.ChipKnop(new Rect(tx, ty, bk, 28f), kranknop, false))
                    OpenKrant();
                tx += bk + 6f;
            }
            // The list starts 36 pixels below the chip row.
            var ry = ty + 36f;

            if (_markt != null) {
                var regel = Taal.T("markt_ronde",
                    Opmaak.Ronde(_markt.ronde_uur), Opmaak.Duur(_markt.volgende_ronde));
                var rb = B(regel, Stijl.Klein) + 4f;
                // If the round line fits between the last chip and the right edge, it sits
                // right-aligned on the chip row. Otherwise it wraps across the full width just
                // below and pushes `ry` down by its height.
                if (rb <= venster.xMax - 20f - tx) {
                    GUI.Label(new Rect(venster.xMax - 20f - rb, ty + 6f, rb, 20f), regel, Stijl.Klein);
                } else {
                    var hh = Stijl.Klein.CalcHeight(new GUIContent(regel), venster.width - 40f);
                    GUI.Label(new Rect(venster.x + 20f, ry - 4f, venster.width - 40f, hh), regel, Stijl.Klein);
                    ry += hh;
                }
            }

            if (!string.IsNullOrEmpty(_melding)) {
                var r = Stijl.Tekst.CalcHeight(new GUIContent(_melding), venster.width - 40f);
                GUI.Label(new Rect(venster.x + 20f, ry, venster.width - 40f, r),
                    $"<color=#c9a24f>{_melding}</color>", Stijl.Tekst);
                ry += r + 4f;
            }

            // The list area fills the rest of the window below the header, round line and message.
            var lijst = new Rect(venster.x + 10f, ry, venster.width - 20f, venster.yMax - ry - 10f);
            // Routes reads `_markt` as well, so every tab waits for the market response.
            if (_markt == null) {
                GUI.Label(new Rect(lijst.x + 10f, lijst.y + 10f, lijst.width - 20f, 24f),
                    Taal.T("markt_laden"), Stijl.Tekst);
                return;
            }

            // The content width is 18 pixels narrower to leave room for the vertical scrollbar.
            // The height uses last frame's measurement but is never less than the visible area, so
            // content that grows shows up fully one frame later.
            var inhoud = new Rect(0f, 0f, lijst.width - 18f, Math.Max(_inhoudHoogte, lijst.height - 4f));
            // This must stay paired with `GUI.EndScrollView` below. An early return between the
            // two would leave the scroll view open.
            _scroll = Aanraak.BeginScrollView(lijst, _scroll, inhoud);
            float hoogte;
            if (_tab == Tab.Prijzen)
                hoogte = _product == null ? TekenPrijzen(0f, inhoud.width) : TekenProduct(0f, inhoud.width);
            else if (_tab == Tab.Routes)
                hoogte = TekenRoutes(0f, inhoud.width);
            else if (_tab == Tab.Wereld)
                hoogte = TekenWereld(0f, inhoud.width);
            else
                hoogte = TekenNieuws(0f, inhoud.width);
            GUI.EndScrollView();
            // The measured height, plus 10 pixels of padding, feeds the next frame's scroll
            // content.
            _inhoudHoogte = hoogte + 10f;
        }

        // ---- De markt ----------------------------------------------------------------

        // Het verloop alleen tonen als er naast de prijs genoeg ruimte overblijft.
        static float Lijn(float w) =>
            w - 10f - KolTrend - KolPrijs - KolLijn - 30f - 12f - IcoonB >= KolPrijs
                ? KolLijn : 0f;

        /// <summary>
        /// Header labels line up with the `PrijsRegel` columns by stepping left from w − 10 with
        /// the same widths, in the same order.
        /// </summary>
        void Koppen(ref float ry, float w) {
            var l = w - 10f;
            GUI.Label(new Rect(l - KolTrend, ry, KolTrend, 18f), Taal.T("markt_kop_trend"), Stijl.KleinRechts);
            l -= KolTrend;
            GUI.Label(new Rect(l - KolPrijs, ry, KolPrijs, 18f), Taal.T("markt_kop_prijs"), Stijl.KleinRechts);
            l -= KolPrijs;
            var lijn = Lijn(w);
            if (lijn > 0f)
                GUI.Label(new Rect(l - lijn - 10f, ry, lijn, 18f),
                    Taal.T("markt_kop_verloop"), Stijl.Klein);
            // The product heading fills the space left of the sparkline column, or left of the
            // price column when the sparkline is hidden.
            GUI.Label(new Rect(12f, ry, l - lijn - 30f, 18f), Taal.T("markt_kop_product"),
                Stijl.Klein);
            ry += 20f;
        }

        // Prijs, trend en het verloop rechts — de basislijn wordt eenmaal vermeld
        static bool PrijsRegel(ref float ry, float w, string naam, string onder,
                float[] verloop, float prijs, string trend, int procent, bool knop, string product = null) {
            // Each row has a 42-pixel band and advances the cursor by 46, leaving a 4-pixel gap.
            var vak = new Rect(0f, ry, w, 42f);
            Stijl.Vlak(vak, new Color(1f, 1f, 1f, 0.035f));

            var l = w - 10f;
            GUI.Label(new Rect(l - KolTrend, ry + 11f, KolTrend, 22f), Trend(trend, procent), Stijl.Rechts);
            l -= KolTrend;
            GUI.Label(new Rect(l - KolPrijs, ry + 9f, KolPrijs, 24f), $"<color=#e3c27a>{Prijs(prijs)}</color>",
                Stijl.KopRechts);
            l -= KolPrijs;
            var lijn = Lijn(w);
            // The sparkline is drawn only when `Lijn` reports room for it. Its colour follows the
            // trend.
            if (lijn > 0f)
                Stijl.Sparkline(new Rect(l - lijn - 10f, ry + 8f, lijn, 26f), verloop,
                    Lijnkleur(trend));

            var links = 12f;
            if (product != null) {   // een icoon van 34 px voor de naam
                BeeldBank.TekenOfLetter(new Rect(5f, ry + 4f, 34f, 34f), BeeldBank.Product(product), naam);
                // Moves the name past the 34-pixel icon and its margin.
                links = 47f;
            }
            // The name gets whatever width the right-hand columns leave, minus an 18-pixel margin.
            var breedte = l - lijn - 18f - links;

            // Te breed: de naam een punt kleiner (lange namen breken niet).
            var wit = B(naam, Stijl.Kop) <= breedte ? naam : $"<size=12>{naam}</size>";
            GUI.Label(new Rect(links, ry + 3f, breedte, 22f), wit, Stijl.Kop);
            GUI.Label(new Rect(links, ry + 22f, breedte, 18f), $"<size=11>{onder}</size>", Stijl.Klein);

            // An invisible button over the whole band makes the row clickable. It returns true
            // only in the frame of the click, and only when `knop` is set.
            var geklikt = knop && GUI.Button(vak, GUIContent.none, GUIStyle.none);
            ry += 46f;
            return geklikt;
        }

        float TekenPrijzen(float ry, float w) {
            // A null country name becomes an empty heading suffix instead of throwing.
            Kop(ref ry, w, Taal.T("markt_hier", (_markt.land_naam ?? "").ToUpperInvariant()));
            var producten = _markt.producten ?? Array.Empty<Regel>();
            // With no products, the server's `leeg` text is shown and the method stops. Region and
            // news are then skipped too.
            if (producten.Length == 0) {
                Leeg(ref ry, w, _markt.leeg);
                return ry;
            }
            Leeg(ref ry, w, Taal.T("markt_kies"));
            Koppen(ref ry, w);
            foreach (var p in producten) {
                // Positive and zero values get an explicit plus, so 12 reads "+12" and 0 reads
                // "+0", while -5 already carries its own minus.
                var onder = $"{Taal.T("markt_per", p.eenheid)}  ·  " +
                            Taal.T("markt_basis", (p.procent_basis >= 0 ? "+" : "") + p.procent_basis);
                // A click only starts the request. The detail view appears once the response sets
                // `_product`.
                if (PrijsRegel(ref ry, w, p.naam, onder, p.verloop, p.prijs, p.trend,
                        p.trend_procent, true, p.code))
                    LaadProduct(p.code);
            }

            // Neighbour rows show only the unit line, not the basis percentage.
            var regio = _markt.regio ?? Array.Empty<Buurland>();
            if (regio.Length > 0) {
                ry += 8f;
                Kop(ref ry, w, Taal.T("markt_streek", (_markt.streek ?? "").ToUpperInvariant()));
                foreach (var land in regio) {
                    GUI.Label(new Rect(12f, ry, w - 24f, 22f), land.naam, Stijl.Kop);
                    ry += 24f;
                    foreach (var p in land.producten ?? Array.Empty<Regel>()) {
                        if (PrijsRegel(ref ry, w, p.naam, Taal.T("markt_per", p.eenheid),
                                p.verloop, p.prijs, p.trend, p.trend_procent, true, p.code))
                            LaadProduct(p.code);
                    }
                    ry += 4f;
                }
            }

            // Het marktnieuws onder de streek (ADR 0009 §3.2)
            if (_markt.nieuws != null && _markt.nieuws.Length > 0) {
                ry += 8f;
                // News uses the server's `nu`, so ages are measured against server time, not the
                // local clock.
                ry = Berichten(ry, w, _markt.nieuws, _markt.nu);
            }

            return ry;
        }

        // Eén product, alle landen (ADR 0009 §3.3).
        float TekenProduct(float ry, float w) {
            var p = _product;
            var terug = Taal.T("markt_terug");
            // Going back clears the product and stops drawing for this pass. The price list
            // returns next frame.
            if (GUI.Button(new Rect(10f, ry, Stijl.KnopBreedte(terug), 28f), terug, Stijl.KnopKlein)) {
                _product = null; _scroll = Vector2.zero;
                return ry;
            }
            // The header picture starts 36 below the top of the back button.
            ry += 36f;

            // `Kopbeeld` draws the header picture and returns the cursor below it.
            ry = BeeldBank.Kopbeeld(ry, w, BeeldBank.Nacht(BeeldBank.ProductNaam(p.code)));

            // Name and country take the left 60 percent of the width, and price and trend the
            // right 40 percent.
            GUI.Label(new Rect(12f, ry, w * 0.6f, 26f),
                $"{p.naam} <size=13><color=#9c9488>· {p.land_naam}</color></size>", Stijl.Kop);
            GUI.Label(new Rect(w * 0.6f, ry - 2f, w * 0.4f - 12f, 28f),
                $"<color=#e3c27a>{Prijs(p.prijs)}</color>  {Trend(p.trend, p.trend_procent)}",
                Stijl.KopRechts);
            ry += 28f;
            GUI.Label(new Rect(12f, ry, w - 24f, 18f),
                $"{Taal.T("markt_per", p.eenheid)}  ·  " +
                $"{Taal.T("markt_basis", (p.procent_basis >= 0 ? "+" : "") + p.procent_basis)}", Stijl.Klein);
            ry += 22f;

            // A 90-pixel panel with an 8-pixel inset for the large price line. The cursor then
            // moves 100 pixels, leaving a 10-pixel gap.
            var lijn = new Rect(12f, ry, w - 24f, 90f);
            Stijl.Vlak(lijn, new Color(1f, 1f, 1f, 0.03f));
            Stijl.Sparkline(new Rect(lijn.x + 8f, lijn.y + 8f, lijn.width - 16f, lijn.height - 16f),
                p.verloop, Lijnkleur(p.trend));
            ry += 100f;

            Kop(ref ry, w, Taal.T("markt_alle_landen", (p.naam ?? "").ToUpperInvariant()));
            Koppen(ref ry, w);
            // Country rows are passed no history and `knop` false. They are not clickable, have no
            // icon, and use the country name as the row title.
            foreach (var r in p.landen ?? Array.Empty<Regel>())
                PrijsRegel(ref ry, w, r.land_naam, Taal.T("markt_per", r.eenheid), null,
                    r.prijs, r.trend, r.trend_procent, false);

            return ry;
        }

        // ---- Routes ------------------------------------------------------------------

        float TekenRoutes(float ry, float w) {
            if (_routes == null) {
                Leeg(ref ry, w, Taal.T("markt_laden"));
                return ry;
            }

            // Knopjes, geen veld: waar iemand naartoe wil is een keuze, geen tik
            var kiezen = new List<(string sleutel, string naam)>();
            // The first chip has an empty key, meaning the current country, and selecting it drops
            // the `naar` query. `_markt` is non-null here because `Teken` returns earlier
            // otherwise.
            kiezen.Add(("", _markt.land_naam));
            foreach (var l in _markt.regio ?? Array.Empty<Buurland>())
                kiezen.Add((l.land, l.naam));
            // Large markets are added after the neighbours, skipping the own country and any code
            // already present, and use the code itself as the label. For example, with own country
            // NL and neighbours BE and DE, the chips added are US, GB, ES and AU.
            foreach (var code in GroteMarkten)
                if (code != _markt.land && kiezen.TrueForAll(x => x.sleutel != code))
                    kiezen.Add((code, code));

            // The label takes its measured width plus a 10-pixel gap before the first chip.
            float kx = 12f;
            GUI.Label(new Rect(kx, ry + 5f, B(Taal.T("markt_kies_naar"), Stijl.Klein) + 4f, 20f),
                Taal.T("markt_kies_naar"), Stijl.Klein);
            kx += B(Taal.T("markt_kies_naar"), Stijl.Klein) + 10f;
            foreach (var (code, naam) in kiezen) {
                var b = Stijl.ChipBreedte(naam) + 12f;
                // A chip that would pass w − 10 wraps to a new row 32 pixels lower.
                if (kx + b > w - 10f) { kx = 12f; ry += 32f; }
                // The new destination takes effect at once in the chip highlight. The tables keep
                // showing the old `_routes` until the new response arrives.
                if (Stijl.ChipKnop(new Rect(kx, ry, b, 26f), naam, _naar == code) && _naar != code) {
                    _naar = code;
                    LaadRoutes();
                }
                kx += b + 6f;
            }
            ry += 38f;

            // The destination table is drawn only when the response names a destination, even if
            // `_naar` was just changed.
            if (!string.IsNullOrEmpty(_routes.naar)) {
                Kop(ref ry, w, Taal.T("markt_naar", (_routes.van_naam ?? "").ToUpperInvariant(),
                    (_routes.naar_naam ?? "").ToUpperInvariant()));
                var tusse = Taal.T("markt_tussenpersoon",
                    _routes.tussenpersoon_kans, Uren(_routes.tussenpersoon_reistijd));
                Leeg(ref ry, w, tusse);
                if (!string.IsNullOrEmpty(_routes.reden))
                    Leeg(ref ry, w, _routes.reden);
                RouteKoppen(ref ry, w, metKans: true);
                foreach (var r in _routes.routes ?? Array.Empty<Route>())
                    RouteRegel(ref ry, w, r, metKans: true);
                ry += 8f;
            }

            // The hub table for the current country is always shown, with no success or
            // travel-time columns.
            Kop(ref ry, w, Taal.T("markt_knooppunten", (_routes.van_naam ?? "").ToUpperInvariant()));
            Leeg(ref ry, w, Taal.T("markt_routes_uitleg") +
                (_routes.omgekocht ? "  ·  " + Taal.T("markt_omgekocht") : ""));
            RouteKoppen(ref ry, w, metKans: false);
            foreach (var r in _routes.knooppunten ?? Array.Empty<Route>())
                RouteRegel(ref ry, w, r, metKans: false);
            return ry;
        }

        /// <summary>
        /// Header positions repeat the `RouteRegel` column order from the right: time, then chance,
        /// then check rate.
        /// </summary>
        static void RouteKoppen(ref float ry, float w, bool metKans) {
            var l = w - 10f;
            if (metKans) {
                GUI.Label(new Rect(l - KolTijd, ry, KolTijd, 18f), Taal.T("markt_kop_tijd"), Stijl.KleinRechts);
                l -= KolTijd;
                GUI.Label(new Rect(l - KolKans, ry, KolKans, 18f), Taal.T("markt_kop_kans"), Stijl.KleinRechts);
                l -= KolKans;
            }
            GUI.Label(new Rect(l - KolControle, ry, KolControle, 18f), Taal.T("markt_kop_controle"), Stijl.KleinRechts);
            ry += 20f;
        }

        static void RouteRegel(ref float ry, float w, Route r, bool metKans) {
            Stijl.Vlak(new Rect(0f, ry, w, 42f), new Color(1f, 1f, 1f, 0.035f));
            var l = w - 10f;

            if (metKans) {
                GUI.Label(new Rect(l - KolTijd, ry + 11f, KolTijd, 22f), Uren(r.reistijd), Stijl.Rechts);
                l -= KolTijd;
                // Chance colours: 75 and up is green, 50–74 is gold, below 50 is red.
                var kans = r.kans >= 75 ? "#7fa66a" : r.kans >= 50 ? "#e3c27a" : "#c8553d";
                // Nooit alleen een kleur — ook het getal
                GUI.Label(new Rect(l - KolKans, ry + 9f, KolKans, 24f),
                    $"<color={kans}>{r.kans}%</color>", Stijl.KopRechts);
                l -= KolKans;
            }

            // Check-rate colours: under 8 is green, under 15 is gold, otherwise red. For example,
            // 12.5 shows in gold.
            var pct = r.controle < 8f ? "#7fa66a" : r.controle < 15f ? "#e3c27a" : "#c8553d";
            GUI.Label(new Rect(l - KolControle, ry + 11f, KolControle, 22f),
                $"<color={pct}>{Opmaak.Getal1(r.controle)}%</color>", Stijl.Rechts);
            l -= KolControle;
            var breedte = l - 24f;

            // Eerste letter een hoofdletter.
            var naam = r.naam.Length > 0 ? char.ToUpper(r.naam[0]) + r.naam.Substring(1) : r.naam;
            // As in `PrijsRegel`, a name wider than the space left is shown at size 12.
            var wit = B(naam, Stijl.Kop) <= breedte ? naam : $"<size=12>{naam}</size>";
            GUI.Label(new Rect(12f, ry + 3f, breedte, 22f), wit, Stijl.Kop);
            var onder = $"{r.soort_naam}  ·  {r.vervoer_naam}";
            // Crowding and catches are appended only when they are positive, with catches in red.
            if (r.drukte > 0) onder += $"  ·  {Taal.T("markt_drukte", r.drukte)}";
            if (r.vangsten > 0) onder += $"  ·  <color=#c8553d>{Taal.T("markt_vangsten", r.vangsten)}</color>";
            GUI.Label(new Rect(12f, ry + 22f, breedte, 18f), $"<size=11>{onder}</size>", Stijl.Klein);
            ry += 46f;
        }

        // ---- Nieuws ------------------------------------------------------------------

        float TekenNieuws(float ry, float w) {
            // Stays on the loading line until the news response arrives.
            if (_nieuws == null) {
                Leeg(ref ry, w, Taal.T("markt_laden"));
                return ry;
            }
            // A response with no messages shows the heading and the server's empty text.
            if (_nieuws.nieuws == null || _nieuws.nieuws.Length == 0) {
                Kop(ref ry, w, Taal.T("markt_nieuws"));
                Leeg(ref ry, w, _nieuws.leeg);
                return ry;
            }
            return Berichten(ry, w, _nieuws.nieuws, _nieuws.nu);
        }

        // Berichten over het land — het laatste nieuws, het verhaal erbij (ADR 0009
        // §3.4). Ook gebruikt in de markt zelf, onder de streek (§3.2).
        static float Berichten(float ry, float w, Bericht[] lijst, double nu) {
            Kop(ref ry, w, Taal.T("markt_nieuws"));
            foreach (var b in lijst) {
                // Text stops short of the right edge, leaving room for a `KolPrijs`-wide sparkline
                // and margins.
                var breedte = w - KolPrijs - 40f;
                // Product and country are joined with a dot, and empty or null names are dropped,
                // so only one may appear.
                var plek = string.Join(" · ", new[] { b.product_naam, b.land_naam }
                    .Where(x => !string.IsNullOrEmpty(x)));
                var kop = $"<size=11><color=#9c9488>" +
                          $"{Geleden(nu - b.t)}  ·  {plek}</color></size>";
                // het bericht breekt — nooit aan de kant geklemd
                var hoogte = Math.Max(44f, 22f + Stijl.Tekst.CalcHeight(new GUIContent(b.tekst), breedte));
                // The band height follows the wrapped text, with a minimum of 44 pixels.
                Stijl.Vlak(new Rect(0f, ry, w, hoogte), new Color(0.79f, 0.64f, 0.31f, 0.05f));
                GUI.Label(new Rect(12f, ry + 3f, breedte, 18f), kop, Stijl.Klein);
                GUI.Label(new Rect(12f, ry + 20f, breedte, hoogte - 22f), b.tekst, Stijl.Tekst);
                // het verloop rechts, in de kleur van de richting
                var trend = b.procent > 0 ? "stijgt" : b.procent < 0 ? "daalt" : "stabiel";
                // The sparkline colour comes from the sign of `procent`, which is mapped onto the
                // same trend words `Lijnkleur` expects.
                Stijl.Sparkline(
                    new Rect(w - KolPrijs - 12f, ry + 8f, KolPrijs, hoogte - 16f),
                    b.verloop, Lijnkleur(trend));
                ry += hoogte + 4f;
            }
            return ry;
        }

        // ---- De wereld --------------------------------------------------------------

        // De omgeving — wat er gebeurt waar iemand is, los van welk land de markt kiest.
        float TekenWereld(float ry, float w) {
            // Stays on the loading line until the world response arrives.
            if (_wereld == null) {
                Leeg(ref ry, w, Taal.T("markt_laden"));
                return ry;
            }

            var s = _wereld.seizoen;
            // The season block is drawn only when the response includes one.
            if (s != null) {
                Kop(ref ry, w, Taal.T("wereld_seizoen"));
                var naam = s.regel ?? "";
                var ondertoon = $"<i>{s.thema}</i>  " +
                                $"<color=#9c9488>{Taal.T("wereld_seizoen_over", s.dagen_over)}</color>";
                // The italic theme line wraps, and its measured height sets the band size and the
                // bar position.
                var hoogte = Stijl.Tekst.CalcHeight(new GUIContent(ondertoon), w - 24f);
                Stijl.Vlak(new Rect(0f, ry, w, 30f + hoogte), new Color(0.79f, 0.64f, 0.31f, 0.08f));
                GUI.Label(new Rect(12f, ry + 4f, w - 24f, 22f), naam, Stijl.Kop);
                GUI.Label(new Rect(12f, ry + 26f, w - 24f, hoogte), ondertoon, Stijl.Tekst);
                // Season progress as `dag` divided by `dagen`, so day 9 of 30 fills 0.3. A `dagen`
                // of 0 gives an empty bar instead of a division by zero.
                Stijl.Balk(new Rect(12f, ry + 26f + hoogte, w - 24f, 3f),
                    s.dagen > 0 ? (float)s.dag / s.dagen : 0f, Stijl.Goud);
                // Advances past the title, the theme text, the 3-pixel bar and a small gap.
                ry += 34f + hoogte;
            }

            Kop(ref ry, w, Taal.T("wereld_hier", (_wereld.plaats ?? "").ToUpperInvariant()));
            // Events at the player's location show their remaining time.
            if (_wereld.hier == null || _wereld.hier.Length == 0)
                Leeg(ref ry, w, _wereld.leeg_hier);
            else
                ry = Gebeurtenissen(ry, w, _wereld.hier, _wereld.nu, historie: false);

            Kop(ref ry, w, Taal.T("wereld_elders"));
            // Events elsewhere show how long ago they started and whether they are over.
            if (_wereld.wereld == null || _wereld.wereld.Length == 0)
                Leeg(ref ry, w, _wereld.leeg_wereld);
            else
                ry = Gebeurtenissen(ry, w, _wereld.wereld, _wereld.nu, historie: true);
            return ry;
        }

        /// <summary>
        /// With `historie` false, the time column shows how long an event still runs. With
        /// `historie` true, it shows the age and a "voorbij" marker once the event has stopped.
        /// </summary>
        static float Gebeurtenissen(float ry, float w, Gebeurtenis[] lijst, double nu,
                bool historie) {
            foreach (var g in lijst) {
                var breedte = w - 24f;
                // Category colours: "politie" is red, "onderwereld" is gold, and any other
                // category is green.
                var kleur = g.categorie == "politie" ? "#c8553d" :
                            g.categorie == "onderwereld" ? "#c9a24f" : "#7fa66a";
                // Remaining time switches to days from 48 hours on, using integer division. For
                // example, 50 hours shows 2 days, and 30 hours shows 30 hours.
                var tijd = historie
                    ? Geleden(nu - g.t)
                    : g.uur_over >= 48 ? Taal.T("wereld_nog_dagen", g.uur_over / 24)
                                       : Taal.T("wereld_nog_uur", g.uur_over);
                if (historie && !g.loopt) tijd += " · " + Taal.T("wereld_voorbij");
                var kop = $"<size=11><color={kleur}>{g.categorie_naam}</color>" +
                          $"<color=#9c9488>  ·  {g.plek}  ·  {tijd}</color></size>";
                // Each band is 22 pixels of header plus the wrapped text height plus 4.
                var hoogte = 22f + Stijl.Tekst.CalcHeight(new GUIContent(g.tekst), breedte) + 4f;
                Stijl.Vlak(new Rect(0f, ry, w, hoogte), new Color(0.79f, 0.64f, 0.31f, 0.05f));
                GUI.Label(new Rect(12f, ry + 3f, breedte, 18f), kop, Stijl.Klein);
                GUI.Label(new Rect(12f, ry + 20f, breedte, hoogte - 22f), g.tekst, Stijl.Tekst);
                ry += hoogte + 4f;
            }
            return ry;
        }

        // ---- datamodel -------------------------------------------------------------

        [Serializable]
        public class Regel {
            public string code; public string naam; public string land; public string land_naam;
            public string eenheid; public float prijs; public float basis; public int procent_basis;
            public string trend; public int trend_procent; public string trend_tekst;
            /// <summary>
            /// Price history, drawn left to right as the row's sparkline.
            /// </summary>
            public float[] verloop;
        }

        [Serializable]
        public class Buurland {
            public string land; public string naam; public Regel[] producten;
        }

        [Serializable]
        public class Bericht {
            /// <summary>
            /// `t` is compared with the response's `nu`, and the difference is read as seconds by
            /// `Geleden`.
            /// </summary>
            public int id; public int ronde; public double t;
            public string sleutel; public string land; public string land_naam;
            public string product; public string product_naam;
            /// <summary>
            /// Only the sign of `procent` is used here, to pick the sparkline colour.
            /// </summary>
            public int procent; public string tekst; public float[] verloop;
        }

        [Serializable]
        public class MarktAntwoord {
            public string land; public string land_naam; public string streek;
            public Regel[] producten; public Buurland[] regio; public Bericht[] nieuws;
            /// <summary>
            /// `nu` is the server time used for message ages. `ronde_uur` and `volgende_ronde` are
            /// formatted by `Opmaak` for the round line.
            /// </summary>
            public string leeg; public double nu; public int ronde_uur; public int volgende_ronde;
        }

        [Serializable]
        public class ProductAntwoord {
            public string code; public string naam; public string land; public string land_naam;
            public string eenheid; public float prijs; public float basis; public int procent_basis;
            public string trend; public int trend_procent; public string trend_tekst;
            /// <summary>
            /// One row per country for this product, listed under the large chart.
            /// </summary>
            public float[] verloop; public Regel[] landen;
        }

        [Serializable]
        public class Route {
            public string id; public string soort; public string vervoer;
            public string soort_naam; public string naam; public string vervoer_naam;
            /// <summary>
            /// `reistijd` is in seconds, as `Uren` divides it by 3600. `kans` is a whole
            /// percentage, and `controle` is a percentage with one decimal.
            /// </summary>
            public int kans; public float controle; public int reistijd; public int drukte; public int vangsten;
        }

        [Serializable]
        public class RoutesAntwoord {
            public string van; public string van_naam; public string naar; public string naar_naam;
            /// <summary>
            /// `knooppunten` fills the hub table, and `routes` fills the destination table when
            /// `naar` is set.
            /// </summary>
            public bool omgekocht; public Route[] knooppunten; public Route[] routes;
            public string reden; public int smokkelkans;
            public int tussenpersoon_kans; public int tussenpersoon_reistijd;
        }

        [Serializable]
        public class NieuwsAntwoord {
            /// <summary>
            /// An empty or null `nieuws` array makes the news tab show `leeg`.
            /// </summary>
            public Bericht[] nieuws; public string leeg; public double nu;
        }

        [Serializable]
        public class WereldAntwoord {
            /// <summary>
            /// May be null, in which case the season block is skipped.
            /// </summary>
            public Seizoen seizoen;
            public string plaats; public string land_naam;
            public Gebeurtenis[] hier; public Gebeurtenis[] wereld;
            public string leeg_hier; public string leeg_wereld; public double nu;
        }

        enum Tab {
            Prijzen,
            Routes,
            Nieuws,
            Wereld,
        }
    }
}
