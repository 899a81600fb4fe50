/*
 * Draws the street-view overlay: place names, buttons, route bar, short warnings and the panels
 * for the chosen business, live choice and target, all in GUI points under a scaled matrix and
 * clipped to the free and safe screen area. It also generates the countryside around towns. Each
 * cell outside a district gets edge roads and then a farm, forest, meadow or field from seeded
 * chances, and those plots are later drawn as ground, lighting and raised layers. Neighbour places
 * and countryside settings arrive asynchronously. When they bring something new, own premises are
 * placed again and all chunk, block and cell caches are cleared so everything rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VeltaVan.Ui;
using UnityEngine;
using UnityEngine.Rendering;

namespace VeltaVan.Straat
{
    // De wereld onder je voet: een herkenbare stad in beeld, bovenaanzicht, tikken en slepen. Cellen
    // structureren de stad; wijken bepalen belastingstarief en openbare veiligheid. Ingenomen plekken
    // krijgen een duidelijke contour op straatniveau, zonder achter de stad een bestaand terrein te verkiezen.
    public sealed partial class Straatwereld : MonoBehaviour
    {
        void OnGUI()
        {
            // Nothing is drawn until the city, camera and styles exist, the view is shown and the
            // free area has a width.
            if (_stad == null || _cam == null || Stijl.Knop == null || !InBeeld || Vrij.width <= 0f) return;
            // The earlier GUI matrix is kept in gm and restored before TekenFade, so the fade is
            // drawn under that earlier matrix and not the scaled one.
            GUI.depth = -5; float px = Stijl.Px; var gm = GUI.matrix; GUI.matrix = Stijl.Matrix();
            // niets hangt achter de statusbalk of melding: alles komt pas onder hun onderrand tevoorschijn
            Rect vak = Vrij.width > 10f ? Vrij : (Beeld.width > 10f ? Beeld : new Rect(0, 0, Screen.width, Screen.height));
            // Intersecting with Aanraak.Veilig keeps every panel inside the safe area as well as
            // below the status bar.
            vak = Rect.MinMaxRect(Mathf.Max(vak.xMin, Aanraak.Veilig.xMin), Mathf.Max(vak.yMin, Aanraak.Veilig.yMin),
                Mathf.Min(vak.xMax, Aanraak.Veilig.xMax), Mathf.Min(vak.yMax, Aanraak.Veilig.yMax));
            Vector2 oor = Aanraak.Oorsprong;
            // Converts pixels to GUI points by removing the origin and dividing by the scale, for
            // example x 40 with origin 0 and px 2 gives 20 points.
            var vakL = new Rect((vak.x - oor.x) / px, (vak.y - oor.y) / px, vak.width / px, vak.height / px); // GUI-punten
            TekenLiveNamen(px);
            TekenGrootNamen(px);
            TekenInstapKnop(vakL);
            TekenCameraKnop(vakL);
            TekenPlekPaneel(vakL);
            // The route bar and the red warning share the top spot. Without a route, _routeRect is
            // zeroed so a rectangle from an earlier frame does not linger.
            if (OpRoute) TekenRouteInfo(vakL, px); else { _routeRect = Rect.zero; if (_melding != null && Time.realtimeSinceStartup < _meldingTot)
                {
                    // The warning width is the measured text plus 28 points of padding, centred 10
                    // points below the top of the area.
                    float mw = Stijl.KleinRegel.CalcSize(new GUIContent(_melding)).x + 28f; var ml = new Rect(vakL.center.x - mw / 2, vakL.y + 10, mw, 32);
                    Stijl.PaneelVlak(ml); GUI.Label(new Rect(ml.x + 10, ml.y + 6, mw - 20, 20), "<color=#e0705e>" + _melding + "</color>", Stijl.KleinRegel);
                } }
            // Panel rectangles are zeroed whenever their panel is not drawn, like _routeRect
            // above.
            if (_gekozen != null && Vrij.width > 0f) TekenZaak(vakL, px); else _paneelRect = Rect.zero;
            if (_liveKeuze != null && Vrij.width > 0f) TekenLivePaneel(vakL); else _livePaneelRect = Rect.zero;
            TekenDoelwitPaneel(vakL);
            GUI.matrix = gm;
            TekenFade();
        }

        /// <summary>
        /// The conversion is done entirely by Aanraak.NaarScherm; the scale argument plays no part.
        /// </summary>
        static Rect NaarPixels(Rect r, float schaal) => Aanraak.NaarScherm(r);

        void TekenZaak(Rect vak, float schaal)
        {
            // 22500 is 150 squared, so the panel closes as soon as the player is more than 150
            // units from the business.
            var z = _gekozen; if ((z.Pos - _pos).sqrMagnitude > 22500f) { _gekozen = null; return; }
            float kopHoog = z.Info != null ? 20f : 0f;
            // Aanraak.Tik may enlarge touch targets. Any button height above 30 is added to
            // kopHoog so the panel grows with it.
            float knophoog = Aanraak.Tik(30f); float kruishoog = Aanraak.Tik(24f); kopHoog += knophoog - 30f;
            var foto = z.Eigenaar == 2 ? BeeldBank.Pand(z.Soort) : null;
            float fhoog = foto != null ? 150f : 0f;
            // Anchored 12 points from the bottom left, 100 points tall plus header and photo. It
            // is at least 340 wide and widens once the close button exceeds 92 points, since
            // kruishoog + 248 then passes 340.
            var r = new Rect(vak.x + 12f, vak.yMax - 100f - kopHoog - fhoog - 12f, Mathf.Max(340f, kruishoog + 248f), 100f + kopHoog + fhoog);
            // Two copies are stored: _paneelRect in screen pixels and _zaakGui in GUI points.
            _paneelRect = NaarPixels(r, schaal); _zaakGui = r;
            Stijl.PaneelVlak(r);
            if (foto != null) { var kop = new Rect(r.x + 1, r.y + 1, r.width - 2, fhoog); BeeldBank.Teken(kop, foto); BeeldBank.VerloopOnder(kop); }
            float basis = r.y + fhoog;
            string naam = !string.IsNullOrEmpty(z.Info?.naam) ? z.Info.naam : SoortNaam(z.Soort);
            GUI.Label(new Rect(r.x + 12, basis + 8, r.width - 52f, 24f), naam, Stijl.KopRegel);
            // Eigenaar 2 means yours, 1 the rival, and anything else the neighbourhood. The colour
            // below and the string passed to ZaakGekozen follow the same mapping.
            string eig = z.Eigenaar == 2 ? "van_jou" : z.Eigenaar == 1 ? "van_rivaal" : "van_buurt";
            string kleur = z.Eigenaar == 2 ? "#c9a24f" : z.Eigenaar == 1 ? "#e0705e" : "#9c9488";
            string wijkNaam = _wijken.Find(w => w.Wijk.id == z.Wijk)?.Wijk.naam;
            float tekenY = basis + 32f;
            if (z.Info != null)
            {
                string sfeer = string.IsNullOrEmpty(z.Info.sfeer) ? "" : " · " + Straattekst.T("sfeer_" + z.Info.sfeer);
                string drukte = z.Info.open ? Straattekst.T("drukte", z.Info.drukte) : "<color=#e0705e>" + Straattekst.T("dicht") + "</color>";
                GUI.Label(new Rect(r.x + 12f, tekenY, r.width - 24f, 20f), SoortNaam(z.Soort) + sfeer + " · " + drukte, Stijl.KleinRegel);
                tekenY += 20f;
            }
            var regel = "<color=" + kleur + ">" + Straattekst.T(eig) + "</color>" + (string.IsNullOrEmpty(wijkNaam) ? "" : " · " + wijkNaam);
            GUI.Label(new Rect(r.x + 12f, tekenY, r.width - 24f, 20f), regel, Stijl.KleinRegel);
            // Returning right after closing stops the action buttons from being drawn for a
            // selection that was just cleared.
            if (GUI.Button(new Rect(r.xMax - 10 - kruishoog, basis + 8, kruishoog, kruishoog), Straattekst.T("sluiten"), Stijl.KnopKlein))
                { _gekozen = null; return; }
            float knop = r.yMax - 12f - knophoog;
            if (GUI.Button(new Rect(r.x + 12f, knop, 112f, knophoog), Straattekst.T("bekijken"), Stijl.Knop))
                ZaakGekozen?.Invoke(z.Soort, z.Eigenaar == 2 ? "jij" : z.Eigenaar == 1 ? "rivaal" : "buurt", z.Wijk);
            if (GUI.Button(new Rect(r.x + 130f, knop, 118f, knophoog), Straattekst.T("erheen"), Stijl.Knop)) { GaNaar(z.Pos); _gekozen = null; }
            // A taxi is only offered beyond 200 units and when not already in one. GaNaar sets the
            // destination before NeemTaxi is called.
            if ((z.Pos - _pos).magnitude > 200f && !InTaxi && GUI.Button(new Rect(r.x + 254f, knop, 74f, knophoog), Straattekst.T("taxi"), Stijl.Knop))
                { GaNaar(z.Pos); _gekozen = null; NeemTaxi(); }
        }

        /// <summary>
        /// World x is taken relative to _kaartMidden over 2*_kaartHalf, and y over
        /// 2*_kaartHalf*_kaartVerhouding, then flipped because GUI y runs downward. The map centre
        /// lands in the middle of r, and UitKaart below is the exact inverse.
        /// </summary>
        Vector2 NaarKaart(Vector2 w, Rect r) => new(r.x + ((w.x - _kaartMidden.x) / (2 * _kaartHalf) + 0.5f) * r.width, r.yMax - ((w.y - _kaartMidden.y) / (2 * _kaartHalf * _kaartVerhouding) + 0.5f) * r.height);
        Vector2 UitKaart(Vector2 m, Rect r) => new(_kaartMidden.x + ((m.x - r.x) / r.width - 0.5f) * 2 * _kaartHalf, _kaartMidden.y + ((r.yMax - m.y) / r.height - 0.5f) * 2 * _kaartHalf * _kaartVerhouding);

        /// <summary>
        /// Under 1000 m the value is rounded to tens, so 437 becomes 440. 2345 becomes "2.3" in
        /// invariant culture, which is then turned into "2,3" in Dutch. From 10000 no decimal is
        /// shown.
        /// </summary>
        static string Afstand(float m) => m < 1000 ? Straattekst.T("m", Mathf.RoundToInt(m / 10f) * 10)
            : Straattekst.T("km_komma", (m / 1000f).ToString(m < 10000 ? "0.0" : "0", System.Globalization.CultureInfo.InvariantCulture).Replace(".", Taal.Huidig == "nl" ? "," : "."));
        /// <summary>
        /// Under a minute the value is rounded to fives with a floor of 5, so 2 s shows 5 and 47 s
        /// shows 45. Otherwise it is whole minutes with a floor of 1, so 200 s shows 3.
        /// </summary>
        static string Tijd(float s) => s < 60f ? Straattekst.T("sec", Mathf.Max(5, Mathf.RoundToInt(s / 5f) * 5)) : Straattekst.T("min", Mathf.Max(1, Mathf.RoundToInt(s / 60f)));

        // Boven in beeld: duur en afstand van de gekozen reis, tap om sluiten. In plaats van meteen te
        // rijden laat een tweede rij kiezen tussen lopen en instappen.
        void TekenRouteInfo(Rect vak, float schaal)
        {
            string vervoer = Straattekst.T(InVoertuig ? "rijdend" : "lopend");
            string tekst = Straattekst.T("onderweg") + " · " + Afstand(RouteMeters) + " · ±" + Tijd(RouteSeconden) + " " + vervoer;
            // The width fits the text plus 66 points for the dot and the close button. A pending
            // proposal forces at least 380 wide and 86 tall instead of 34.
            float w = Mathf.Max(Stijl.KleinRegel.CalcSize(new GUIContent(tekst)).x + 66, _voorstel ? 380f : 0f);
            float h = _voorstel ? 86f : 34f;
            var r = new Rect(vak.center.x - w / 2, vak.y + 10f, w, h);
            _routeRect = NaarPixels(r, schaal);
            Stijl.PaneelVlak(r);
            Stijl.Vlak(new Rect(r.x + 12, r.y + 13, 8, 8), Stijl.Goud);
            GUI.Label(new Rect(r.x + 28, r.y + 7, r.width - 62, 20f), tekst, Stijl.KleinRegel);
            if (GUI.Button(new Rect(r.xMax - 30, r.y + 5, 24, 24), Straattekst.T("sluiten"), Stijl.KnopKlein)) { StopRoute(); return; }
            if (!_voorstel)
            {
                // Without a proposal, the transport buttons sit 6 points under the bar. Their
                // return value is used as the top of the warning label.
                float links = TekenVervoerKnoppen(new Rect(r.x, 0, r.width, 0), r.yMax + 6);
                if (_melding != null && Time.realtimeSinceStartup < _meldingTot)
                    GUI.Label(new Rect(r.x, links, Stijl.Breedte(_melding, Stijl.KleinRegel) + 4f, 20f), "<color=#e0705e>" + _melding + "</color>", Stijl.KleinRegel);
                return;
            }
            // Walking time is the route length divided by the walking cruise speed, shown as the
            // alternative to entering.
            float lopen = RouteMeters / Kruissnelheid(true);
            GUI.Label(new Rect(r.x + 12, r.y + 30, r.width - 24f, 20f), "<color=#9c9488>" + Straattekst.T("ver_lopen", VervoerNaam, Tijd(lopen)) + "</color>", Stijl.KleinRegel);
            string instap = Straattekst.T(Stap("instappen"), VervoerNaam);
            float kbreed = Mathf.Min(Stijl.KnopBreedte(instap), r.width * 0.6f);
            // The proposal is cleared before Instappen runs, so the bar falls back to its
            // single-row form.
            if (GUI.Button(new Rect(r.x + 12, r.y + 52, kbreed, 28), instap, Stijl.KnopKlein)) { _voorstel = false; Instappen(); }
            if (GUI.Button(new Rect(r.x + 18 + kbreed, r.y + 52, 90, 28), Straattekst.T("toch_lopen"), Stijl.KnopKlein)) _voorstel = false;
            TekenVervoerKnoppen(new Rect(r.x, 0, r.width, 0), r.yMax + 6);
        }

        // De wijk van een cel als die aan de stad raakt, anders null: daar houdt de kaart op
        WijkVlak WijkVanCel(int i, int j)
        {
            var sleutel = new Vector2Int(i, j);
            // Looks up the district at the cell centre, (i+0.5)*Cel in raster space converted to
            // the world. A null result is stored too, so cells outside the city are also looked up
            // only once.
            if (!_celWijk.TryGetValue(sleutel, out var w)) _celWijk[sleutel] = w = WijkOp(UitRaster(new((i + 0.5f) * Cel, (j + 0.5f) * Cel)));
            return w;
        }
        bool OpLand(Vector2 p) // Dit stuk buiten de stad ligt binnen het platteland van de gemeente
        {
            if (_land == null) return false;
            // rand_km is in kilometres. Per place, dx and dy are the distance outside its frame
            // and zero within its span. For example, a frame from x 0 to 1000 and p.x 1300 gives
            // dx 300.
            float max = _land.rand_km * 1000f;
            foreach (var pl in _plaatsen.Values)
            {
                float dx = Mathf.Max(pl.Kader.xMin - p.x, 0f, p.x - pl.Kader.xMax);
                float dy = Mathf.Max(pl.Kader.yMin - p.y, 0f, p.y - pl.Kader.yMax);
                if (dx * dx + dy * dy <= max * max) return true;
            }
            return false;
        }
        bool Provinciaal(int lijn) // Iedere provinciale_elke-wegas ligt in het hele gebied door
        {
            if (_land == null || _land.provinciaal_elke <= 0) return false;
            int n = _land.provinciaal_elke;
            // The double modulo keeps negative grid lines correct. With n 5 and seed 7, seed%n is
            // 2; line -3 gives (-5%5+5)%5 = 0, so it is provincial.
            return ((lijn - _land.seed % n) % n + n) % n == 0;
        }
        float RandWeg(int lijn, int rij, bool verticaal, WijkVlak buur) // De brede weg past op het land, op de provinciale
        {
            // Next to a district the edge takes half that street's width. Otherwise only
            // provincial lines get half the provincial road width.
            if (buur != null) return Breedte(lijn, rij, verticaal) / 2f;
            if (!Provinciaal(lijn)) return 0f;
            return _land.provinciale_weg / 2f;
        }
        float Grip(Vector2 p)
        {
            // Full grip applies outside the countryside and on road plots (Soort 6). Elsewhere on
            // land the offroad factor is used, clamped to 0.1..1.
            if (_land == null) return 1f;
            var r = NaarRaster(p);
            var b = BlokOp(Mathf.FloorToInt(r.x / Cel), Mathf.FloorToInt(r.y / Cel));
            if (!b.Land) return 1f;
            foreach (var k in b.Kavels) if (k.Soort == 6 && Krimp(k.R, -1f).Contains(r)) return 1f;
            return Mathf.Clamp(_land.offroad, 0.1f, 1f);
        }
        void BouwPlatteland(Blok b, int i, int j) // Het land ligt vol met akkers, bossen en boerderijen
        {
            // The random source is seeded from the land seed and cell, so a cell rebuilds the same
            // plots after Herbouw, as long as the draw order below stays the same.
            var land = _land; var r = new System.Random(Hash(land.seed, i, j));
            var cel = Rect.MinMaxRect(i * Cel, j * Cel, (i + 1) * Cel, (j + 1) * Cel);
            // Vertical edges use column lines i and i+1 with row j, and horizontal edges swap the
            // roles. Each edge looks at the neighbour cell on that side.
            float links = RandWeg(i, j, true, WijkVanCel(i - 1, j)), rechts = RandWeg(i + 1, j, true, WijkVanCel(i + 1, j));
            float boven = RandWeg(j, i, false, WijkVanCel(i, j - 1)), onder = RandWeg(j + 1, i, false, WijkVanCel(i, j + 1));
            if (links > 0) b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(cel.xMin, cel.yMin, cel.xMin + links, cel.yMax), Soort = 6 });
            if (rechts > 0) b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(cel.xMax - rechts, cel.yMin, cel.xMax, cel.yMax), Soort = 6 });
            if (boven > 0) b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(cel.xMin, cel.yMin, cel.xMax, cel.yMin + boven), Soort = 6 });
            if (onder > 0) b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(cel.xMin, cel.yMax - onder, cel.xMax, cel.yMax), Soort = 6 });
            // The usable field stays 1.5 units clear of every edge road.
            var veld = Rect.MinMaxRect(cel.xMin + links + 1.5f, cel.yMin + boven + 1.5f, cel.xMax - rechts - 1.5f, cel.yMax - onder - 1.5f);
            var kansen = land.kansen ?? new PlattelandKansen();
            // One draw picks the category by cumulative thresholds. With farm 0.2, forest 0.3 and
            // meadow 0.25: 0.1 is a farm, 0.4 a forest, 0.6 a meadow, and 0.8 a crop field that
            // may get a ditch.
            double pak = r.NextDouble();
            if (pak < kansen.boerderij)
            {
                Akker(b, veld, r, r.NextDouble() < 0.5);
                Boerderij(b, veld, cel, boven, onder, r);
            }
            else if (pak < kansen.boerderij + kansen.bos) Bos(b, veld, r);
            else
            {
                Akker(b, veld, r, pak < kansen.boerderij + kansen.bos + kansen.weiland);
                if (r.NextDouble() < land.sloot) Sloot(b, veld, r.Next(4));
            }
        }
        static void Akker(Blok b, Rect veld, System.Random r, bool wei)
        {
            // A meadow is a single plain plot. Cropland also gets 6 to 10 furrow rows, with every
            // other row darkened to 86 percent.
            var dak = wei ? Kleur(r, "3d5a30", "466434", "38522c") : Kleur(r, "5e4b32", "6f6538", "4e5f2e", "7a6d3e", "5a5a34");
            b.Kavels.Add(new Kavel { R = veld, Soort = 4, Dak = dak }); if (wei) return;
            int rijen = r.Next(6, 11); bool horizontaal = r.NextDouble() < 0.5;
            var rij = new Color(dak.r * 0.86f, dak.g * 0.86f, dak.b * 0.86f);
            // With 7 rows, i takes 0, 2, 4 and 6, so four darker stripes are added.
            for (int i = 0; i < rijen; i += 2)
                b.Kavels.Add(new Kavel { R = Deel(veld, i, rijen, horizontaal), Soort = 4, Dak = rij });
        }
        static void Sloot(Blok b, Rect veld, int kant)
        {
            // Side 0 is left, 1 right, 2 top, and any other value bottom. The ditch is 2.5 wide
            // and starts 10 in from the ends, and it is dropped when the field is too small for
            // it.
            var r = kant switch { 0 => Rect.MinMaxRect(veld.xMin, veld.yMin + 10, veld.xMin + 2.5f, veld.yMax - 10),
                1 => Rect.MinMaxRect(veld.xMax - 2.5f, veld.yMin + 10, veld.xMax, veld.yMax - 10),
                2 => Rect.MinMaxRect(veld.xMin + 10, veld.yMin, veld.xMax - 10, veld.yMin + 2.5f),
                _ => Rect.MinMaxRect(veld.xMin + 10, veld.yMax - 2.5f, veld.xMax - 10, veld.yMax) };
            if (r.width > 1 && r.height > 1) b.Kavels.Add(new Kavel { R = r, Soort = 2 });
        }
        static void Bos(Blok b, Rect veld, System.Random r)
        {
            b.Kavels.Add(new Kavel { R = veld, Soort = 4, Dak = Hex("2f4429") });
            // The canopy is inset 6 to 14 units from the field edge.
            var kruin = Krimp(veld, 6f + (float)r.NextDouble() * 8f);
            b.Kavels.Add(new Kavel { R = kruin, Soort = 5, Dak = Hex("1f3320") });
            int kruinen = r.Next(6, 12);
            for (int i = 0; i < kruinen; i++)
            {
                float grootte = 4f + (float)r.NextDouble() * 5f;
                // Max(1, …) keeps the random range positive when the canopy is narrower than a
                // tree.
                float x = kruin.xMin + (float)r.NextDouble() * Mathf.Max(1f, kruin.width - grootte);
                float y = kruin.yMin + (float)r.NextDouble() * Mathf.Max(1f, kruin.height - grootte);
                b.Kavels.Add(new Kavel { R = new Rect(x, y, grootte, grootte), Soort = 5, Dak = Kleur(r, "2a4a2a", "26422a", "305232") });
            }
        }
        void Boerderij(Blok b, Rect veld, Rect cel, float wo, float wb, System.Random r)
        {
            // Only with no road on top but one below does the yard sit at the bottom edge with its
            // drive heading down. Otherwise it sits at the top, with a drive up if there is a top
            // road.
            bool buurLater = wo <= 0 && wb > 0; // Is er verderop bebouwing, kom dan dichtbij de kraag
            // The yard is at most 44 by 36 and stays 4 units smaller than the field.
            float bw = Mathf.Min(44f, veld.width - 4f), bd = Mathf.Min(36f, veld.height - 4f);
            float x = veld.xMin + (float)r.NextDouble() * Mathf.Max(0f, veld.width - bw);
            var boer = buurLater ? new Rect(x, veld.yMax - bd, bw, bd) : new Rect(x, veld.yMin, bw, bd);
            b.Kavels.Add(new Kavel { R = boer, Soort = 7, Dak = Hex("5e5546") });
            // The drive is 4 wide and overlaps the road by 0.1 so no seam shows.
            if (buurLater && wb > 0) b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(boer.center.x - 2, boer.yMax, boer.center.x + 2, cel.yMax - wb + 0.1f), Soort = 6 });
            else if (!buurLater && wo > 0) b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(boer.center.x - 2, cel.yMin + wo - 0.1f, boer.center.x + 2, boer.yMin), Soort = 6 });
            // The house is 12 by 9 near the road side of the yard. The barn beside it is taller,
            // at 8 against 6.
            var woon = new Rect(boer.xMin + 4, boer.yMin + (buurLater ? 4 : bd - 13), 12, 9);
            b.Kavels.Add(new Kavel { R = woon, Soort = 0, Dak = Kleur(r, "7a3a2a", "6a3a30", "5e4a3e"), Hoogte = 6 });
            var schuur = new Kavel { R = new Rect(boer.xMin + 20, boer.yMin + 4, Mathf.Min(18f, bw - 22f), bd - 8), Soort = 0, Dak = Kleur(r, "4a4c4e", "5a4a3a", "3e4446"), Hoogte = 8 };
            // With chance _land.schuur, the barn becomes a business with a sign when drawn.
            if (r.NextDouble() < _land.schuur) schuur.Zaak = "schuur";
            b.Kavels.Add(schuur);
        }

        /// <summary>
        /// Layers are drawn in order: verge, plots, provincial markings, building shadows, tree
        /// shadows, lights, then raised buildings and trees. All of them share one random source,
        /// so changing the order changes the result.
        /// </summary>
        void TekenLand(Bouwer grond, Bouwer licht, Bouwer boven, Blok blok, int i, int j, Rect cel, System.Random r)
        {
            Rechthoek(grond, cel, Nacht(Berm, 0.5f));
            foreach (var k in blok.Kavels)
                switch (k.Soort)
                {
                    case 2: Watervlak(grond, licht, k.R); break;
                    case 4: case 7: Rechthoek(grond, k.R, Nacht(k.Dak, 0.42f)); break;
                    case 5: Rechthoek(grond, k.R, Nacht(k.Dak, 0.4f)); break;
                    case 6: Rechthoek(grond, k.R, Asfalt); break;
                }
            float weg = _land?.provinciale_weg ?? Weg;
            // Each cell marks only its left and top line, and only when there is no district
            // there, so a provincial road is marked once.
            if (Provinciaal(i) && WijkVanCel(i - 1, j) == null) LandWeg(licht, true, i * Cel, j * Cel, (j + 1) * Cel, weg);
            if (Provinciaal(j) && WijkVanCel(i, j - 1) == null) LandWeg(licht, false, j * Cel, i * Cel, (i + 1) * Cel, weg);
            foreach (var k in blok.Kavels) if (k.Soort == 0) Slagschaduw(licht, k); // één gebouw, één slagschaduw
            var bomen = new List<(Vector2 pos, float r)>();
            foreach (var k in blok.Kavels)
                if (k.Soort == 5)
                    for (int n = Mathf.Min(60, Mathf.RoundToInt(k.R.width * k.R.height / 45f) + 1), t = 0; t < n; t++)
                    {
                        float rb = 2f + (float)r.NextDouble() * 1.8f;
                        bomen.Add((new Vector2(k.R.xMin + (float)r.NextDouble() * k.R.width, k.R.yMin + (float)r.NextDouble() * k.R.height), rb));
                    }
            foreach (var (pos, rb) in bomen)
                licht.Schijf(UitRaster(pos) + SchaduwWereld * (rb * 0.7f + 1f), rb, new Color(0f, 0f, 0f, 0.35f), 8);
            foreach (var k in blok.Kavels)
                if (k.Soort == 0 && k.Zaak == null && k.Hoogte <= 7)
                {
                    Raamlicht(licht, k, r, 0.45);
                    licht.Gloed(UitRaster(new Vector2(k.R.xMax + 2, k.R.center.y)), 9f, Alfa(Lamp, 0.3f), 12);
                    Lantaarnpaal(boven, UitRaster(new Vector2(k.R.xMax + 2, k.R.center.y)), 3.2f, 0.35f, 1.1f);
                }
            foreach (var k in blok.Kavels)
                if (k.Soort == 0) { Gebouw3D(boven, k, r, k.Zaak == null ? 0.45f : 0.2f); if (k.Zaak != null) Bord(boven, k); }
            foreach (var (pos, rb) in bomen) Boom(boven, UitRaster(pos), rb, r);
        }
        void LandWeg(Bouwer b, bool verticaal, float pos, float a0, float a1, float breed)
        {
            Rect R(float d0, float d1, float l0, float l1) => verticaal ? Rect.MinMaxRect(pos + d0, l0, pos + d1, l1) : Rect.MinMaxRect(l0, pos + d0, l1, pos + d1);
            // Dashes are 3 long every 8 units, starting 2 in and never running past the end.
            for (float a = a0 + 2; a + 3 < a1; a += 8) Rechthoek(b, R(-0.1f, 0.1f, a, a + 3), Streepje); // streepjes langs het midden
            var paal = Alfa(Streepje, 0.7f);
            // Edge lines are 0.15 wide and sit 0.4 inside each road edge.
            Rechthoek(b, R(-breed / 2 + 0.4f, -breed / 2 + 0.55f, a0, a1), paal);
            Rechthoek(b, R(breed / 2 - 0.55f, breed / 2 - 0.4f, a0, a1), paal);
        }

        void Herbouw()
        {
            foreach (var go in _chunks.Values) VerwijderChunk(go);
            // All caches are cleared together so no chunk, block or cell keeps the old neighbours.
            _chunks.Clear(); _werk = null; _blokken.Clear(); _celWijk.Clear(); _celLand.Clear(); _celBeeld.Clear(); _seg.Clear(); _plekPunt.Clear();
            _kaartVuil = true; // Het kraagpaneel van de overzichtskaart volgt de nieuwe buren
            // If the player now stands somewhere unwalkable, they move to a free spot nearby.
            if (_stad != null && !Begaanbaar(_pos, 1f, false)) _pos = VrijePlekBij(_pos);
        }

        // Eén keer per stad de omliggende plaatsen en het platteland van de gemeente ophalen
        void LaadBuren(string stadId)
        {
            // Add fails for a city already requested. The error callback removes it again so a
            // later call retries.
            if (Api == null || string.IsNullOrEmpty(stadId) || !base.gameObject.activeInHierarchy || !_burenGeladen.Add(stadId)) return;
            StartCoroutine(Api.Get<Buren>("/api/kaart/buren/" + stadId, VoegBurenToe, (c, t) => _burenGeladen.Remove(stadId)));
        }
        void VoegBurenToe(Buren buren)
        {
            if (buren == null || _stad == null) return;
            // verse is true when the countryside arrives for the first time or any new place is
            // added. Otherwise nothing is rebuilt.
            bool verse = buren.platteland != null && _land == null;
            if (buren.platteland != null) _land = buren.platteland;
            foreach (var plaats in buren.plaatsen ?? Array.Empty<BuurPlaats>())
                if (!_plaatsen.ContainsKey(plaats.id))
                {
                    int km2 = 0;
                    // A place's area is the sum of its districts' km2.
                    foreach (var w in plaats.wijken ?? Array.Empty<VeltaVan.Net.WijkVorm>()) km2 += w.km2;
                    VoegPlaatsToe(plaats.id, plaats.naam, plaats.punt, plaats.rivaliteit, plaats.wijken, plaats.formaat,
                        plaats.inwoners, km2, buren.omgevingen, plaats.omgeving);
                    verse = true;
                }
            if (!verse) return;
            PlaatsEigenPanden();
            Herbouw();
        }

        /// <summary>
        /// The stored time for this place is dropped before LaadZaken runs.
        /// </summary>
        public void VernieuwPanden() { LaadPanden(); _zakenTijd.Remove(PlaatsId); LaadZaken(PlaatsId); }
    }
}
