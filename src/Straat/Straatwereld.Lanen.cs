using System;
using System.Collections.Generic;
using System.Diagnostics;
using VeltaVan.Net;
using UnityEngine;
using UnityEngine.Rendering;
using Rng = System.Random;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // =============================================================
        // Verbindingswegen — de straten *dóór* de buurt
        // =============================================================

        // ------------------------------------------------------- Banen uit de kaart

        /// Legt de lanen door een blok: poorten op de kanten, onderling
        /// verbonden, bij drie of meer via het hart van het blok. Of er lanen
        /// komen en hoe breed ze zijn hangt af van de wijk (zie LaanSoort).
        private void LegLanen(Blok b, int i, int j, CelBeeld cb, string spec, List<Laan> uit)
        {
            // The list is cleared first, so every early return leaves no lanes behind.
            uit.Clear();
            if (!LaanSoort(cb, spec, out float pStraat, out float pDoor, out float breed, out byte soort, out float lus))
                return;
            var scherm = b.Binnen;
            var poorten = new List<Poort>(4);
            for (int n = 0; n < 4; n++)
            {
                var kant = b.Kanten[n];
                if (kant == Kant.Gracht) continue;     // een water heeft geen poort
                // Een poort op een gedeelde lijn hangt van die lijn af, zodat
                // beide buren hetzelfde besluiten; de kans is de kleinste van
                // beide cellen.
                int p;
                float pp;
                if (kant == Kant.Weg)
                {
                    // Street-side gates are hashed per cell and side (i * 4 + n). They do not need
                    // to match a neighbour.
                    p = Hash(_seed ^ 0x9047, i * 4 + n, j);
                    pp = pStraat;
                }
                else
                {
                    int lijn = LijnVan(i, j, n);
                    bool vert = n == 1 || n == 3;
                    // This is keyed on the shared line and the position along it, not on the cell.
                    // Both neighbouring cells compute the same p for the same border, so a gate on
                    // one side always has a partner on the other.
                    p = Hash(_seed ^ 0x6D00, lijn * 2 + (vert ? 1 : 0), vert ? j : i);
                    var buur = new Vector2Int(i, j) + Vector2Int.RoundToInt(Normalen[n]);
                    // Taking the smaller chance of the two cells keeps both sides of the border in
                    // agreement. A cell outside a district has a chance of 0, so it never gets a
                    // crossing gate.
                    pp = Mathf.Min(DoorKans(i, j), DoorKans(buur.x, buur.y));
                }
                // The last three digits of p decide whether the gate exists, and the next three
                // digits set its position. Because of this, one hash drives both choices without
                // them being correlated.
                if (p % 1000 / 1000f >= pp) continue;
                // Net wat inkeep, anders lopen hoek en straat in elkaar over.
                float t = 0.3f + (p / 1000 % 1000) / 1000f * 0.4f;
                var kaders = Rect.MinMaxRect(i * Cel, j * Cel, (i + 1) * Cel, (j + 1) * Cel);
                // A gate on a street side sits on the inner rectangle's edge, facing the street.
                // Any other gate sits on the cell border, so the two neighbours meet at the same
                // point.
                var buiten = kant == Kant.Weg ? scherm : kaders;
                Vector2 poort;
                switch (n)
                {
                    case 0: poort = new Vector2(Mathf.Lerp(kaders.xMin, kaders.xMax, t), buiten.yMin); break;
                    case 1: poort = new Vector2(buiten.xMax, Mathf.Lerp(kaders.yMin, kaders.yMax, t)); break;
                    case 2: poort = new Vector2(Mathf.Lerp(kaders.xMin, kaders.xMax, t), buiten.yMax); break;
                    default: poort = new Vector2(buiten.xMin, Mathf.Lerp(kaders.yMin, kaders.yMax, t)); break;
                }
                // N points into the block, opposite Normalen[n]. Every later control point is
                // pushed along it.
                poorten.Add(new Poort { P = poort, N = -Normalen[n], Kant = n });
            }
            if (poorten.Count == 0) return;

            // Het hart van de wijk.
            var rng = new Rng(Hash(_seed ^ 0x1A4E, i, j));
            // The heart stays within ±12.5% of the inner rectangle's size around its centre. It
            // comes from a per-cell seed, so the result is the same on every redraw.
            var hart = scherm.center + new Vector2(
                (float)(rng.NextDouble() - 0.5) * scherm.width * 0.25f,
                (float)(rng.NextDouble() - 0.5) * scherm.height * 0.25f);

            // Eén poort: een doodlopende straat die eindigt in een keerlus.
            if (poorten.Count == 1)
            {
                var p0 = poorten[0];
                // The end point sits 85% of the way to the heart and is shifted sideways by up to
                // ±9. Its turning loop falls back to 1.2 times the width when the district gives
                // no lus.
                var uit_ = Vector2.Lerp(p0.P, hart, 0.85f) + new Vector2(p0.N.y, -p0.N.x) * ((float)(rng.NextDouble() - 0.5) * 18f);
                float lengte = (uit_ - p0.P).magnitude;
                uit.Add(new Laan
                {
                    A = p0.P, B = p0.P + p0.N * (lengte * 0.45f),
                    C = uit_ - (uit_ - p0.P).normalized * (lengte * 0.2f) + new Vector2(p0.N.y, -p0.N.x) * ((float)(rng.NextDouble() - 0.5) * 14f),
                    D = uit_, Breed = breed, Soort = soort, Lus = lus > 0 ? lus : breed * 1.2f,
                });
                return;
            }

            // Precies twee poorten: hij is doorgaand. *Niet* door het hart.
            if (poorten.Count == 2)
            {
                var p0 = poorten[0];
                var p1 = poorten[1];
                // Both inner control points reach 42% of the gate distance along their own inward
                // normal. The sideways offset zij (up to ±11) is added at one end and subtracted
                // at the other, which makes a gentle S-bend.
                float staart = (p1.P - p0.P).magnitude * 0.42f;
                var zij = new Vector2(-(p1.P - p0.P).y, (p1.P - p0.P).x).normalized * ((float)(rng.NextDouble() - 0.5) * 22f);
                uit.Add(new Laan
                {
                    A = p0.P, B = p0.P + p0.N * staart + zij,
                    C = p1.P + p1.N * staart - zij, D = p1.P,
                    Breed = breed, Soort = soort,
                });
                return;
            }

            // Drie poorten of meer: vertakken ze samen in het hart.
            foreach (var p in poorten)
            {
                float d = (hart - p.P).magnitude;
                var zij = new Vector2(p.N.y, -p.N.x) * ((float)(rng.NextDouble() - 0.5) * 12f);
                uit.Add(new Laan
                {
                    A = p.P, B = p.P + p.N * (d * 0.4f) + zij,
                    C = hart + (p.P - hart) * 0.3f - zij, D = hart,
                    Breed = breed, Soort = soort,
                });
            }
            // De eerste tak krijgt een lus om het hart.
            var lus_ = uit[0];
            // There are at least three gates here, so uit[0] exists. The branch is written back
            // through the indexer so the change holds even if Laan is a value type.
            lus_.Lus = Mathf.Max(lus, breed * 1.6f);
            // The loop is at least the given lus and at least 1.6 times the width. For example,
            // width 8 with lus 11 keeps 12.8.
            uit[0] = lus_;
        }

        // ---------------------------------------------------------- Liggingskaart

        /// Welke lanen een wijk krijgt: de kans op een poort aan een straatkant
        /// (pStraat), de kans dat een laan doorloopt naar de buurcel (pDoor),
        /// de breedte, de soort en de keerlus.
        ///
        /// Geen lanen zonder celbeeld, in de harten van dorpen en Europese
        /// steden, en in industrie-, haven- en financiële wijken.
        private static bool LaanSoort(CelBeeld cb, string spec, out float pStraat,
                                      out float pDoor, out float breed, out byte soort, out float lus)
        {
            pStraat = pDoor = 0f; breed = 0f; soort = 0; lus = 0f;
            // && binds tighter than ||, so the null check runs first and short-circuits before cb
            // is read.
            if (cb == null || cb.Hart && (cb.Type == Stadstype.Dorp || cb.Type == Stadstype.Europees))
                return false;
            if (spec is "industrieterrein" or "havenkwartier" or "financieel_district") return false;
            bool woon = spec == "woonwijk" || spec == "villawijk";
            switch (cb.Type)
            {
                case Stadstype.Dorp:
                    if (!cb.Landelijk) (pStraat, pDoor, breed, soort, lus) = (0.5f, 0.75f, 6.5f, 0, 7f);
                    else (pStraat, pDoor, breed, soort, lus) = (0.25f, 0.35f, 2.6f, 2, 0f);
                    break;
                case Stadstype.Amerikaans:
                    if (woon && cb.Ligging > 0.4f) (pStraat, pDoor, breed, soort, lus) = (0.75f, 0.45f, 8f, 0, 11f);
                    else (pStraat, pDoor, breed, soort, lus) = (0.12f, 0.1f, 4f, 1, 0f);
                    break;
                case Stadstype.Aziatisch:
                    (pStraat, pDoor, breed, soort) = (0.6f, 0.7f, 2.8f, 1); break;
                case Stadstype.ZuidAmerikaans:
                case Stadstype.Afrikaans:
                    if (spec == "krottenwijk" || cb.Raster == "kronkelig") (pStraat, pDoor, breed, soort) = (0.8f, 0.85f, 2.4f, 2);
                    else (pStraat, pDoor, breed, soort) = (0.25f, 0.3f, 3f, 1);
                    break;
                default:
                    if (cb.Ligging < 0.32f) (pStraat, pDoor, breed, soort, lus) = (0.55f, 0.65f, 3f, 1, 4.5f);
                    else if (cb.Ligging > 0.62f && woon) (pStraat, pDoor, breed, soort, lus) = (0.6f, 0.4f, 6.5f, 0, 8f);
                    else (pStraat, pDoor, breed, soort, lus) = (0.3f, 0.35f, 6f, 0, 7f);
                    break;
            }
            return true;
        }

        /// De kans dat een laan vanuit deze cel doorloopt naar een buurcel;
        /// buiten een wijk is die nul.
        private float DoorKans(int i, int j)
        {
            var vlak = WijkVanCel(i, j);
            // A missing specialiteit becomes an empty string, so it falls through to the ordinary
            // cases of LaanSoort.
            return vlak == null ? 0f : LaanSoort(CelBeeldVan(i, j), vlak.Wijk.specialiteit ?? "",
                                        out _, out float pd, out _, out _, out _) ? pd : 0f;
        }

        // ---------------------------------------------------------- Meetkunde

        /// Helft van de straatbreedte plus de stoep: tot hier is een blok
        /// *gekerfd*.
        private static float LaanRand(in Laan l) => l.Breed / 2f + (l.Soort == 0 ? LaanStoep : 0.4f);

        /// Een punt op de kubische Bézierkromme van de laan.
        private static Vector2 Bez(in Laan l, float t)
        {
            float u = 1 - t;
            return u * u * u * l.A + 3 * u * u * t * l.B + 3 * u * t * t * l.C + t * t * t * l.D;
        }

        /// De punten langs een laan: ongeveer één per vier eenheden van de
        /// controleveelhoek, met minstens drie en hoogstens veertig stappen.
        /// Geeft het aantal stappen terug.
        private static int LaanPunten(in Laan l, List<Vector2> uit)
        {
            uit.Clear();
            float lengte = (l.B - l.A).magnitude + (l.C - l.B).magnitude + (l.D - l.C).magnitude;
            // Worked example: a control polygon of length 50 gives ceil(12.5) = 13 steps and 14
            // points. Very short lanes still get 3 steps, and long ones stop at 40.
            int stappen = Mathf.Clamp(Mathf.CeilToInt(lengte / 4f), 3, 40);
            for (int k = 0; k <= stappen; k++) uit.Add(Bez(in l, k / (float)stappen));
            return stappen;
        }

        private static float AfstandTotLaan(List<Vector2> punten, in Laan l, Vector2 p)
        {
            float d = float.MaxValue;
            for (int k = 0; k + 1 < punten.Count; k++)
            {
                var a = punten[k];
                var ab = punten[k + 1] - a;
                // The 1e-4 floor avoids dividing by zero when two sample points coincide.
                float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(1e-4f, ab.sqrMagnitude));
                d = Mathf.Min(d, ((a + ab * t) - p).magnitude);
            }
            if (l.Lus > 0)   // de keerlus: een schijf om het eindpunt
                d = Mathf.Min(d, (p - l.D).magnitude - l.Lus + l.Breed / 2f);
            return d;
        }

        /// Elke brede laan (vanaf vijf breed) bezet zijn tracé en zijn
        /// keerlus als lege kavels (soort 6).
        private void LanenAlsKavels(Blok b, List<Laan> lanen, List<Vector2> punten)
        {
            foreach (var l0 in lanen)
            {
                var l = l0;
                // Narrow lanes (under 5) only carve their shape and never claim plots.
                if (l.Breed < 5f) continue;          // alleen echte straten
                LaanPunten(in l, punten);
                float r = l.Breed / 2f;
                for (int k = 0; k + 1 < punten.Count; k++)
                {
                    var a = punten[k];
                    // This is the bounding box of one segment, grown by 80% of the half width.
                    var rechthoek = Rect.MinMaxRect(Mathf.Min(a.x, punten[k + 1].x) - r * 0.8f,
                                                    Mathf.Min(a.y, punten[k + 1].y) - r * 0.8f,
                                                    Mathf.Max(a.x, punten[k + 1].x) + r * 0.8f,
                                                    Mathf.Max(a.y, punten[k + 1].y) + r * 0.8f);
                    b.Kavels.Add(new Kavel { R = rechthoek, Soort = 6 });
                }
                if (l.Lus > 0)
                {
                    float e = l.Lus * 0.8f;
                    b.Kavels.Add(new Kavel { R = Rect.MinMaxRect(l.D.x - e, l.D.y - e, l.D.x + e, l.D.y + e), Soort = 6 });
                }
            }
        }

        private static bool VrijVanLanen(List<Laan> lanen, List<List<Vector2>> punten,
                                         Vector2 m, float hw, float hd, float a, float marge)
        {
            float c = Mathf.Cos(a * Mathf.Deg2Rad), s = Mathf.Sin(a * Mathf.Deg2Rad);
            var ux = new Vector2(c, s) * hw;
            var uy = new Vector2(-s, c) * hd;
            for (int deel = 0; deel < lanen.Count; deel++)
            {
                var l = lanen[deel];
                var p = punten[deel];
                float r = LaanRand(in l) + marge;
                // Eerst een grove toets op het midden; alleen als het blokje in
                // de buurt van de laan komt, de hoeken en randmiddens nakijken.
                if (AfstandTotLaan(p, in l, m) > r + hw + hd) continue;
                // These nine samples are the centre, the four edge midpoints and the four corners
                // of the rotated box.
                for (int ix = -1; ix <= 1; ix++)
                    for (int iy = -1; iy <= 1; iy++)
                        if (AfstandTotLaan(p, in l, m + ux * ix + uy * iy) < r) return false;
            }
            return true;
        }

        /// Raken twee draairechthoeken elkaar?
        ///
        /// Eerst een snelle toets op de omgeschreven cirkels, dan de
        /// scheidende assen, met de marge erbij.
        private static bool Raakt(Vector2 m1, float hw1, float hd1, float a1,
                                  Vector2 m2, float hw2, float hd2, float a2, float marge)
        {
            const float Deg = Mathf.Deg2Rad;
            var d = m2 - m1;
            // These are the radii of the circumscribed circles. If the centres are further apart
            // than their sum plus the margin, the two boxes cannot touch.
            float ver = Mathf.Sqrt(hw1 * hw1 + hd1 * hd1) + Mathf.Sqrt(hw2 * hw2 + hd2 * hd2) + marge;
            if (d.sqrMagnitude > ver * ver) return false;
            var u1 = new Vector2(Mathf.Cos(a1 * Deg), Mathf.Sin(a1 * Deg));
            var v1 = new Vector2(-u1.y, u1.x);
            var u2 = new Vector2(Mathf.Cos(a2 * Deg), Mathf.Sin(a2 * Deg));
            var v2 = new Vector2(-u2.y, u2.x);
            bool Scheidt(Vector2 ax) =>
                Mathf.Abs(Vector2.Dot(d, ax)) >
                Mathf.Abs(Vector2.Dot(u1, ax)) * hw1 + Mathf.Abs(Vector2.Dot(v1, ax)) * hd1 +
                Mathf.Abs(Vector2.Dot(u2, ax)) * hw2 + Mathf.Abs(Vector2.Dot(v2, ax)) * hd2 + marge;
            // Separating axes: the boxes touch only if none of the four edge directions separates
            // them, with the margin counted as extra gap.
            return !(Scheidt(u1) || Scheidt(v1) || Scheidt(u2) || Scheidt(v2));
        }

        // ------------------------------------------------------- Nachtkleuren

        /// Een kleur "naar nacht": gedimd en iets blauwer.
        private static Color Nacht(Color c, float f = 0.48f)
            => new Color(c.r * f + 0.012f, c.g * f + 0.012f, c.b * f + 0.026f, 1f);

        private static Color Maal(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a);
        private static Color Alfa(Color c, float a) => new Color(c.r, c.g, c.b, a);

        // ----------------------------------------------------------- Tekenen

        private void Rechthoek(Bouwer b, Rect r, Color kleur, float z = 0f, Vector2 schuif = default)
        {
            b.Quad(UitRaster(new Vector2(r.xMin, r.yMin)) + schuif, UitRaster(new Vector2(r.xMin, r.yMax)) + schuif,
                   UitRaster(new Vector2(r.xMax, r.yMax)) + schuif, UitRaster(new Vector2(r.xMax, r.yMin)) + schuif, kleur, z);
        }
        /// Een punt uit het *straatrooster* in scherm-ruimte.
        private Vector2 W(float u, float v) => UitRaster(new Vector2(u, v));

        private void Rand(Bouwer b, Rect r, float d, Color kleur)
        {
            // Top and bottom strips span the full width. The side strips are shortened by d so
            // each corner is covered only once.
            Rechthoek(b, Rect.MinMaxRect(r.xMin, r.yMin, r.xMax, r.yMin + d), kleur);
            Rechthoek(b, Rect.MinMaxRect(r.xMin, r.yMax - d, r.xMax, r.yMax), kleur);
            Rechthoek(b, Rect.MinMaxRect(r.xMin, r.yMin + d, r.xMin + d, r.yMax - d), kleur);
            Rechthoek(b, Rect.MinMaxRect(r.xMax - d, r.yMin + d, r.xMax, r.yMax - d), kleur);
        }

        /// <summary>
        /// Past requires room for an inset of d on both sides plus 0.4.
        /// </summary>
        private static bool Past(Rect r, float d) => r.width > 2 * d + 0.4f && r.height > 2 * d + 0.4f;
        private static Rect In(Rect r, float d) => Rect.MinMaxRect(r.xMin + d, r.yMin + d, r.xMax - d, r.yMax - d);

        /// Tekent de cellen van een chunk één voor één tot de tijdsbegroting
        /// op is; geeft true als alle zestien cellen klaar zijn.
        private bool WerkAan(ChunkWerk w, double budgetMs)
        {
            long start = System.Diagnostics.Stopwatch.GetTimestamp();
            // Budget converted to timestamp ticks. For example, 5 ms at a frequency of 10,000,000
            // gives 50,000 ticks.
            double grens = budgetMs * System.Diagnostics.Stopwatch.Frequency / 1000.0;
            while (w.Cel < 16)
            {
                // A chunk is 4 by 4 cells, walked column by column. For example, chunk (2,1) with
                // Cel 5 gives i = 9 and j = 5.
                int i = w.K.x * 4 + w.Cel / 4, j = w.K.y * 4 + w.Cel % 4;
                // The counter moves on before drawing, and the clock is checked only after a cell.
                // Each call therefore finishes at least one cell, and a cell is never drawn twice.
                w.Cel++;
                var b = BlokOp(i, j);
                var cel = Rect.MinMaxRect(i * Cel, j * Cel, (i + 1) * Cel, (j + 1) * Cel);
                // The random generator is seeded per cell, so a cell looks the same however the
                // work is split over frames.
                var rng = new Rng(Hash(_seed ^ 0x2F6B1D, i, j));
                if (b.Land)
                    TekenLand(w.Grond, w.Licht, w.Boven, b, i, j, cel, rng);
                else if (b.Wijk == null)
                    Rechthoek(w.Grond, cel, Buiten);
                else
                    TekenBlok(w.Grond, w.Licht, w.Boven, b, i, j, cel, rng);
                if (System.Diagnostics.Stopwatch.GetTimestamp() - start > grens) break;
            }
            return w.Cel >= 16;
        }

        /// De chunk een eigen plaats in de boom geven, met een eigen
        /// sorteerlaag voor elke laag.
        private GameObject MaakChunk(ChunkWerk w)
        {
            var go = new GameObject($"chunk {w.K.x},{w.K.y}");
            go.transform.SetParent(transform, false);
            MaakLaag(go, w.Grond, 0);
            MaakLaag(go, w.Licht, 1);
            MaakLaag(go, w.Boven, 2);
            // The builders are cleared only after the meshes are made, so the same ChunkWerk can
            // be reused for the next chunk.
            w.Grond.Wis(); w.Licht.Wis(); w.Boven.Wis();
            // Resetting Cel lets WerkAan start this ChunkWerk over.
            w.Cel = 0;
            return go;
        }

        private void MaakLaag(GameObject ouder, Bouwer b, int laag)
        {
            // An empty layer gets no GameObject at all.
            if (b.V.Count == 0) return;
            var go = new GameObject("laag " + laag);
            go.transform.SetParent(ouder.transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = b.Maak();
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = MateriaalVoor(laag);
            // Sorting order equals the layer index, so ground draws under light and light under
            // top.
            mr.sortingOrder = laag;
            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }

        /// Een verstoomde laag geven we vrij bij Unity: anders stapelen de
        /// geheugens van wat al uit beeld is toch op. Het materiaal is gedeeld.
        private static void VerwijderChunk(GameObject go)
        {
            // Meshes are destroyed separately because destroying the GameObject leaves them in
            // memory. The shared material is left alone.
            foreach (var f in go.GetComponentsInChildren<MeshFilter>()) UnityEngine.Object.Destroy(f.sharedMesh);
            UnityEngine.Object.Destroy(go);
        }

        // ----------------------------------------------------- De inhoud van een blok

        private void TekenBlok(Bouwer grond, Bouwer licht, Bouwer boven,
                               Blok blok, int i, int j, Rect cel, Rng r)
        {
            var wijk = blok.Wijk.Wijk;
            bool arm = _regio == "afrika" && wijk.welvaart < 0.9f;
            bool landelijk = blok.Landelijk;
            // Eerst de ondergrond van de hele cel: asfalt, of zand in arme
            // Afrikaanse wijken.
            Rechthoek(grond, cel, arm ? Zandweg : Asfalt);

            // ---- Het gebied *binnen het raster*.
            var binnen = blok.Binnen;
            // The order decides precedence: rural first, then poor, then favela, and plain
            // pavement last.
            var lucht = landelijk ? Nacht(Berm, 0.62f) : arm ? Hex("2e2820") : blok.Favela ? Hex("29241d") : Stoep;
            Rechthoek(grond, binnen, lucht);
            for (int e = 0; e < 4; e++)
                switch (blok.Kanten[e])
                {
                    case Kant.Weg when !arm && !landelijk:
                        Rechthoek(grond, Strook(binnen, e, 0f, 0.35f), Stoeprand);   // stoep langs de straat
                        break;
                    case Kant.Steeg:
                        // The alley strip is measured from the cell, not the inner rectangle, so
                        // it reaches up to the facades.
                        Rechthoek(grond, Strook(cel, e, 0f, StraatStadsbeeld.Inzet(Kant.Steeg)), Hex("24221f"));      // de krappe blinde steeg, tot aan de gevels
                        break;
                }

            // Het open terrein: het deel van het blok zonder het nette raster.
            var veld = blok.Veld.width > 0 ? blok.Veld : Krimp(binnen, 3f);
            var groen = Color.Lerp(Hex("1c1c1a"), Hex("1a1f19"), Mathf.InverseLerp(0.7f, 1.4f, wijk.welvaart));
            Rechthoek(grond, veld, groen);

            // Een blok zonder gebouwen en zonder lanen, met een park erin, is
            // een hof.
            bool hof = true;
            bool park = false;
            foreach (var ker in blok.Kavels)
            {
                hof &= ker.Soort != 0 && ker.Soort != 6;
                park |= ker.Soort == 1;
            }
            // The block is a courtyard only if it has no building (0) or lane plot (6), at least
            // one park, and no lanes. A block without plots has no park, so it is not a courtyard.
            hof = hof && park && blok.Lanen.Count == 0;

            foreach (var ker in blok.Kavels)
                switch (ker.Soort)
                {
                    case 1: Rechthoek(grond, ker.R, Gras); break;
                    case 3:
                        if (ker.Vorm == 11) TekenPromenade(grond, licht, ker);
                        else Rechthoek(grond, ker.R, Plein);
                        break;
                    case 4: Rechthoek(grond, ker.R, Nacht(ker.Dak, 0.42f)); break;
                    case 5: Rechthoek(grond, ker.R, Nacht(ker.Dak, 0.4f)); break;
                    case 7: Rechthoek(grond, ker.R, Nacht(ker.Dak, 0.42f)); break;
                }
            if (hof)
                ParkPaden(grond, veld);

            // Lanen eerst, op de grond — pas daarna water, bomen en gebouwen
            // eroverheen.
            TekenLanen(grond, licht, blok);

            foreach (var k in blok.Kavels)
                if (k.Soort == 2)
                {
                    if (k.Vorm == 9) Gracht(grond, licht, k.R);
                    else Watervlak(grond, licht, k.R);
                }
            TekenPlekGrond(grond, licht, blok);

            // Markeringen, behalve in arme wijken.
            if (!arm) Markering(licht, boven, i, j, r);

            Bruggen(licht, boven, blok, i, j);

            // De grenzen van de wijk.
            Wijkgrenzen(licht, blok, i, j);

            // Slagschaduw *vóór* de gebouwen, zodat hij altijd op de grond blijft.
            foreach (var k in blok.Kavels)
                if (k.Soort == 0) Slagschaduw(licht, k);

            // Eerst de schaduwen van de bomen; de bomen zelf komen er later overheen.
            var bos = Bomen(blok, veld, r, hof);
            foreach (var (m, grootte) in bos)
                licht.Schijf(UitRaster(m) + SchaduwWereld * (grootte * 0.7f + 1.2f), grootte * 1.05f,
                             new Color(0f, 0f, 0f, 0.42f), 10);

            {
                // Hoeveel ramen er branden hangt van de soort wijk af.
                double licht_ = wijk.specialiteit switch
                {
                    "industrieterrein" or "havenkwartier" => 0.08,
                    "uitgaanscentrum" or "rosse_buurt" => 0.50,
                    "financieel_district" => 0.45,
                    _ => 0.30,
                };

                // Eerst de lichten *in* de gevels, dan de lantaarns.
                foreach (var k in blok.Kavels)
                    if (k.Soort == 0) Raamlicht(licht, k, r, k.Raam > 0f ? k.Raam : licht_);
                Lantaarns(licht, boven, blok, i, j, r, hof, veld);

                foreach (var k in blok.Kavels) if (k.Soort == 0) Gebouw3D(boven, k, r, k.Raam > 0f ? k.Raam : (float)licht_);
                foreach (var (m, grootte) in bos) Boom(boven, UitRaster(m), grootte, r);
                foreach (var k in blok.Kavels) if (k.Soort == 0 && k.Zaak != null) Bord(boven, k);
                TekenProps(boven, licht, blok, r);
            }
        }

        // ------------------------------------------------------- Belijning

        /// Een strook langs kant e van r, van d0 tot d1 vanaf de rand.
        private static Rect Strook(Rect r, int e, float d0, float d1)
            => e switch
            {
                0 => Rect.MinMaxRect(r.xMin, r.yMin + d0, r.xMax, r.yMin + d1),
                1 => Rect.MinMaxRect(r.xMax - d1, r.yMin, r.xMax - d0, r.yMax),
                2 => Rect.MinMaxRect(r.xMin, r.yMax - d1, r.xMax, r.yMax - d0),
                _ => Rect.MinMaxRect(r.xMin + d0, r.yMin, r.xMin + d1, r.yMax),
            };

        private void Gracht(Bouwer grond, Bouwer licht, Rect r)
        {
            Rechthoek(grond, r, Water);
            // Een donkerder binnenvlak, 0,8 van de lange oevers af.
            var binnen = r.width < r.height ? Rect.MinMaxRect(r.xMin + 0.8f, r.yMin, r.xMax - 0.8f, r.yMax)
                                            : Rect.MinMaxRect(r.xMin, r.yMin + 0.8f, r.xMax, r.yMax - 0.8f);
            Rechthoek(grond, binnen, Hex("0a1620"));
        }
        // ---------------------------------------------------------- Bruggen

        /// Komt er op dit knooppunt een dwarsstraat uit op de gracht?
        private bool DwarsStraat(Vector2Int k, bool verticaal)
        {
            if (!verticaal)
                return SegKant(k.x, k.y - 1, true) == Kant.Weg || SegKant(k.x, k.y, true) == Kant.Weg;
            return SegKant(k.y, k.x - 1, false) == Kant.Weg || SegKant(k.y, k.x, false) == Kant.Weg;
        }

        /// Langs een gracht: leuningen waar een dwarsstraat de gracht raakt,
        /// en lantaarns langs de kade.
        private void Bruggen(Bouwer licht, Bouwer boven, Blok blok, int i, int j)
        {
            var steen = Nacht(Hex("9a9284"), 0.55f);
            for (int e = 0; e < 4; e++)
            {
                if (blok.Kanten[e] != Kant.Gracht) continue;
                bool vert = e == 1 || e == 3;
                int lijn = LijnVan(i, j, e);
                int langs = vert ? j : i;
                float as_ = lijn * Cel;
                // The sign turns kade toward the cell interior. Sides 0 and 3 lie on the low edge,
                // and sides 1 and 2 on the high edge.
                float teken = e == 3 || e == 0 ? 1f : -1f;
                float kade = 4.2f * teken;
                for (int m = 0; m < 2; m++)
                {
                    var knoop = vert ? new Vector2Int(lijn, langs + m) : new Vector2Int(langs + m, lijn);
                    if (!DwarsStraat(knoop, vert)) continue;
                    float half = BreedteBij(vert ? knoop.y : knoop.x, vert ? knoop.x : knoop.y, !vert) / 2f;
                    // The railing starts at the edge of the crossing street, half its width inward
                    // from the node.
                    float pos = (vert ? knoop.y : knoop.x) * Cel + (m == 0 ? half : -half);
                    var van = vert ? W(as_, pos) : W(pos, as_);
                    var naar = vert ? W(as_ + kade, pos) : W(pos, as_ + kade);
                    boven.Wand(van, naar, 0.6f, 1.05f, Maal(steen, 0.8f), steen);
                    var richting = (naar - van).normalized;
                    Kist(boven, naar, richting, 0.25f, 0.25f, 0f, 1.25f, Maal(steen, 1.1f), steen);
                }

                // Lantaarns langs de kade, met hun weerschijn op het water.
                float lampLijn = as_ + kade + 0.5f * teken;
                float begin = (vert ? j : i) * Cel + 8f;
                // Lamps are placed every 26 units, starting 8 in and stopping before the last 16.
                // With a cell of 100, that gives lamps at 8, 34, 60 and 86.
                for (float u = begin; u < begin + Cel - 16f; u += 26f)
                {
                    var lamp = vert ? W(lampLijn, u) : W(u, lampLijn);
                    // The reflection sits at 40% of the quay width, over the water.
                    var weerschijn = vert ? W(as_ + kade * 0.4f, u) : W(u, as_ + kade * 0.4f);
                    licht.Gloed(lamp, 9f, Alfa(Lamp, 0.34f), 12);
                    licht.Gloed(weerschijn, 3.2f, Alfa(Lamp, 0.22f), 8);
                    Lantaarnpaal(boven, lamp, 4.2f, 0.32f, 1.4f);
                }
            }
        }
    }
}
