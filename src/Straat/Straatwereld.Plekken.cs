/*
 * Stamps the street places of one grid cell into a block, as plots with buildings and props or as
 * points on a sidewalk. StempelPlekken picks the path for each place. OpStoepZetten finds a
 * sidewalk point through StraatStoep or StoepPunt and clears plain buildings there. Kavelplek
 * slides a plot along the block's sides, cheapest first, clears what it overlaps with Ruim and
 * hands it to a callback. Both record the marker point in _plekPunt, and MarkerHoogte may set or
 * drop a raised height in _plekHoog. Places run in id order with a random source seeded from their
 * id, and each plot's Plek tag makes RaaktZaak keep later places off it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Stamps every place registered for cell (i, j) into block b. Nothing happens when the
        /// cell has no entry. Ids are handled in ascending order, so earlier places claim their
        /// plots first and later ones avoid them.
        /// </summary>
        void StempelPlekken(Blok b, int i, int j)
        {
            if (!_plekOp.TryGetValue(new Vector2Int(i, j), out var lijst)) return;
            // OpStoepZetten reads _stempelCel to search this cell's neighbourhood, so it must be
            // set before any place is handled.
            _stempelCel = new(i, j);

            // A block whose field is under 10 in either direction, or that has no street side,
            // gets no plots. A cell listed in _grootCel gets none either, and its places go to the
            // sidewalk.
            bool laan = b.Veld.width < 10f || b.Veld.height < 10f
                     || System.Array.IndexOf(b.Kanten, Kant.Weg) < 0;
            bool midden = _grootCel.ContainsKey(new Vector2Int(i, j));
            var cb = CelBeeldVan(i, j);

            foreach (var p in lijst.OrderBy(x => x.id))
            {
                // Een plek met een *groot* vlak krijgt het als kavel — regelt zelf waar hij staat.
                if (!string.IsNullOrEmpty(p.groot) && GrootMarker(p)) continue;

                // Seeding with the id hash gives each place the same random choices on every
                // stamp, no matter how many places come before it.
                var r = new System.Random(Hash(p.id));
                var plek = NaarRaster(RuwPunt(p));
                string type = p.type ?? "";

                // In een smal blok, een blok zonder straat of een groot vlak gaat alles op de stoep.
                if (laan || midden)
                {
                    // Here only bike racks add a prop. Every other type still gets its sidewalk
                    // marker point, and plain buildings at that point are still cleared.
                    OpStoepZetten(b, p, plek, r, (punt, langs, n) =>
                    {
                        if (type == "fietsenrek")
                            b.Props.Add(new Prop { Soort = 1, P = punt + n * 0.4f, R = langs, Maat = 3f + r.Next(3) });
                    });
                    continue;
                }
                // Een zaak die in dit blok al een kavel heeft, krijgt er geen tweede.
                if (!string.IsNullOrEmpty(p.zaak) &&
                    b.Kavels.Any(k => k.Info?.id == p.zaak)) continue;
                // Types that neither a case nor ZaakVanType recognises produce nothing, not even a
                // marker point.
                switch (type)
                {
                    case "fietsenrek":
                        OpStoepZetten(b, p, plek, r, (punt, langs, n) =>
                        {
                            // The rack sits 0.4 along the sidewalk normal n, with a random size of
                            // 3, 4 or 5.
                            b.Props.Add(new Prop { Soort = 1, P = punt + n * 0.4f,
                                                   R = langs, Maat = 3f + r.Next(3) });
                        });
                        break;
                    case "drukke_straat":
                        OpStoepZetten(b, p, plek, r, (punt, langs, n) =>
                        {
                            // The prop kind is one of three, picked by the id hash so a place
                            // always shows the same one. A Soort 12 prop goes 5 back along the
                            // edge and 0.3 out.
                            byte soort = new byte[] { 7, 19, 20 }[Hash(p.id) % 3];
                            b.Props.Add(new Prop { Soort = soort, P = punt + n * 1.2f, R = langs, Maat = 0.8f,
                                                   Kleur = Kleur(r, "7a2a24", "2a4a6a", "6a5a2a", "2a5a3a") });
                            b.Props.Add(new Prop { Soort = 12, P = punt - langs * 5f + n * 0.3f,
                                                   R = langs, Maat = 1f });
                        });
                        break;
                    case "parkeerplaats":
                        // A multi-storey garage goes only outside the financial district, on large cells
                        // below 0.75 or size-2 cells below 0.5; everything else gets an open lot.
                        if (b.Wijk?.Wijk.specialiteit != "financieel_district" && (cb.Grootte >= 3 && cb.Ligging < 0.75f
                                                         || cb.Grootte == 2 && cb.Ligging < 0.5f))
                        {
                            // Example: Grootte 3 with Ligging 0.7 gets a garage outside the
                            // financial district, while Grootte 2 with Ligging 0.6 fails both
                            // tests and gets an open lot.
                            Kavelplek(b, p, plek, r, 30f, 24f, cb, (vak, langs, n, e) =>
                            {
                                // Three to five storeys of 3 give a height of 9 to 15. Vorm 9 also
                                // stops Ruim from clearing this garage for later places.
                                int lagen = 3 + r.Next(3);
                                b.Kavels.Add(new Kavel { R = vak, Soort = 0, Vorm = 9, Hoogte = lagen * 3f,
                                                         DakVorm = 2, Dak = Hex("6a6864"),
                                                         Raam = 0.001f, Plek = type });
                                var i = Voorrand(vak, e);
                                // Two Soort 21 props flank the front-edge midpoint, 5 to either
                                // side along the edge. They face opposite ways and sit 0.6 against
                                // the normal.
                                b.Props.Add(new Prop { Soort = 21, P = i + langs * 5f - n * .6f, R = langs, Maat = 1 });
                                b.Props.Add(new Prop { Soort = 21, P = i - langs * 5f - n * .6f, R = -langs, Maat = 1 });
                            });
                        }
                        else
                        {
                            // Open parkeerterrein met rijen vakken.
                            Kavelplek(b, p, plek, r, 24f, 18f, cb, (vak, langs, n, e) =>
                            {
                                b.Kavels.Add(new Kavel { R = vak, Soort = 3 });
                                // Rows are spaced 2.8 apart along the longer side. A 24 by 18 lot
                                // gives floor(24 / 2.8) = 8 rows, at 1.4, 4.2 up to 21.0 from the
                                // lot's start.
                                int rijen = Mathf.FloorToInt(Mathf.Max(vak.width, vak.height) / 2.8f);
                                // Sides 0 and 2 lie along x, so rows advance along x there and
                                // along y for sides 1 and 3.
                                bool lengterijen = e == 0 || e == 2;
                                for (int y = 0; y < rijen; y++)
                                {
                                    float asPunt = (lengterijen ? vak.xMin : vak.yMin) + 1.4f + y * 2.8f;
                                    // Each row holds two bays, at 28% and 72% across the other
                                    // axis of the lot.
                                    foreach (float dwars in new[] { .28f, .72f })
                                    {
                                        float dw = lengterijen ? Mathf.Lerp(vak.yMin, vak.yMax, dwars)
                                                               : Mathf.Lerp(vak.xMin, vak.xMax, dwars);
                                        var punt = lengterijen ? new Vector2(asPunt, dw) : new Vector2(dw, asPunt);
                                        Vector2 khoek = lengterijen ? Vector2.up : Vector2.right;
                                        b.Props.Add(new Prop { Soort = 15, P = punt, R = khoek, Maat = 5f });
                                        // About 60% of bays also get a Soort 2 prop 1.4 further
                                        // along the row axis. Its colour has a random hue,
                                        // saturation 0.35 and value between 0.3 and 0.55.
                                        if (r.NextDouble() < 0.6)
                                            b.Props.Add(new Prop { Soort = 2, P = punt + new Vector2(lengterijen ? 1.4f : 0f, lengterijen ? 0f : 1.4f),
                                                                   R = khoek, Maat = 1f,
                                                                   Kleur = Color.HSVToRGB((float)r.NextDouble(), .35f, .3f + (float)r.NextDouble() * .25f) });
                                    }
                                }
                                b.Props.Add(new Prop { Soort = 16, P = vak.center, R = langs, Maat = 2f });
                            });
                        }
                        break;
                    case "pinautomaat":
                        Kavelplek(b, p, plek, r, 9f, 11f, cb, (vak, langs, n, e) =>
                        {
                            var k = Bouw(vak, StijlVan("winkelpand", cb),
                                         cb, r, "handelswijk");
                            k.Zaak = null;          // het automaat-pand is geen zaak
                            // Setting Plek makes RaaktZaak keep later places off this building.
                            k.Plek = type;
                            b.Kavels.Add(k);
                            // De automaat staat aan de straatkant van het pand.
                            b.Props.Add(new Prop { Soort = 3, P = Voorrand(vak, e) - langs * 1.6f, R = n, Maat = 1f });
                        });
                        break;
                    case "bouwplaats":
                        Kavelplek(b, p, plek, r, 26f, 22f, cb, (vak, langs, n, e) =>
                        {
                            // The ground plot covers the whole vak. The frame stands Krimp 4
                            // inside it, with a height of 9, 12.2 or 15.4.
                            b.Kavels.Add(new Kavel { R = vak, Soort = 7, Dak = Hex("4a4238") });
                            var ov = Krimp(vak, 4f);
                            b.Kavels.Add(new Kavel { R = ov, Soort = 0, Vorm = 6, Hoogte = 9f + r.Next(3) * 3.2f,
                                                     DakVorm = 2, Dak = Hex("6a6660"), Plek = type, Raam = 0.001f });
                            // The gap in the fence is placed on side e, the side this plot was
                            // placed against.
                            Hekken(b, vak, e);
                            // A Soort 5 prop of size 24 to 31 stands 1.5 in from the frame's xMax
                            // and 1.6 past its yMax.
                            b.Props.Add(new Prop { Soort = 5, P = new Vector2(ov.xMax - 1.5f, ov.yMax + 1.6f),
                                                   R = -langs, Maat = 24f + r.Next(8) });
                        });
                        break;
                    case "labpand":
                        Kavelplek(b, p, plek, r, 30f, 24f, cb, (vak, langs, n, e) =>
                        {
                            b.Kavels.Add(new Kavel { R = vak, Soort = 3 });
                            // The hall stands Krimp 1.5 inside the plot's paved ground and takes
                            // its style from the loods entry.
                            var hal = Krimp(vak, 1.5f);
                            var k = Bouw(hal, StijlVan("loods", cb), cb, r, "industrieterrein");
                            k.Zaak = null;
                            k.Plek = type;
                            k.Raam = 0.001f;
                            k.Gevel = Kleur(r, "5e6064", "54585c", "62605a");
                            b.Kavels.Add(k);
                            // A Soort 18 prop goes 6 along the edge from the hall's front midpoint
                            // and faces along the normal.
                            b.Props.Add(new Prop { Soort = 18, P = Voorrand(hal, e) + langs * 6f,
                                                   R = n, Maat = 5f });
                        });
                        break;
                    case "bankkluis":
                        Kavelplek(b, p, plek, r, 24f, 18f, cb, (vak, langs, n, e) =>
                        {
                            b.Kavels.Add(new Kavel { R = vak, Soort = 3 });
                            var g = Krimp(vak, 2.2f);
                            var k = Bouw(g, StijlVan("kantoor", cb), cb, r, "financieel_district");
                            k.Zaak = null;
                            k.Plek = type;
                            k.Vorm = 2;
                            // The vault building is 70% of the cell height, but never lower than
                            // 11 nor higher than 18.
                            k.Hoogte = Mathf.Clamp(cb.Hoogte * .7f, 11f, 18f);
                            k.DakVorm = 2;
                            k.Gevel = Kleur(r, "b8b0a0", "c0b8a6", "a8a090");
                            k.Raam = 0.55f;
                            b.Kavels.Add(k);
                        });
                        break;
                    case "politiebureau":
                        Kavelplek(b, p, plek, r, 22f, 16f, cb, (vak, langs, n, e) =>
                        {
                            b.Kavels.Add(new Kavel { R = vak, Soort = 3 });
                            var g = Krimp(vak, 1.5f);
                            var k = Bouw(g, StijlVan("kantoor", cb), cb, r, "woonwijk");
                            k.Zaak = null;
                            k.Plek = type;
                            k.Vorm = 4;
                            // Height is 9 or 12. The Soort 17 prop stands 1.6 out along the normal
                            // and 6 along the edge from the front midpoint.
                            k.Hoogte = 9f + r.Next(2) * 3f;
                            k.DakVorm = 2;
                            k.Gevel = Kleur(r, "8a8a86", "7e8084", "908c84");
                            k.Raam = 0.6f;
                            b.Kavels.Add(k);
                            b.Props.Add(new Prop { Soort = 17, P = Voorrand(vak, e) + n * 1.6f + langs * 6f,
                                                   R = langs, Maat = 1f });
                        });
                        break;
                    case "kade":
                        OpStoepZetten(b, p, plek, r, (punt, langs, n) =>
                        {
                        });
                        break;
                    case "hangplek":
                        Kavelplek(b, p, plek, r, 10f, 8f, cb, (vak, langs, n, e) =>
                        {
                            b.Kavels.Add(new Kavel { R = vak, Soort = 3 });
                            // Een hanghoek: bank, afvalbak en een paar flesjes.
                            var cen = vak.center;
                            // The bench sits 1.5 out from the centre, a coloured Soort 13 prop 3
                            // back along the edge and a Soort 12 prop 3.4 the other way.
                            b.Props.Add(new Prop { Soort = 8, P = cen + n * 1.5f, R = langs, Maat = 1.4f });
                            b.Props.Add(new Prop { Soort = 13, P = cen - langs * 3f - n * .5f,
                                                   R = n, Maat = 1f, Kleur = Color.HSVToRGB((float)r.NextDouble(), .5f, .45f) });
                            b.Props.Add(new Prop { Soort = 12, P = cen + langs * 3.4f + n * 1.4f, R = langs, Maat = 1f });
                            // The three bottles zigzag: along the edge at -1.2, 0 and 1.2, and
                            // against the normal at 0.6, 1.1 and 0.6.
                            for (int f = 0; f < 3; f++)
                                b.Props.Add(new Prop { Soort = 14,
                                    P = cen + langs * ((f - 1) * 1.2f) - n * (.6f + (f % 2) * .5f),
                                    R = n, Maat = 1f, Kleur = Color.HSVToRGB((float)r.NextDouble(), .3f, .35f) });
                        });
                        break;
                    case "portiek":
                        Kavelplek(b, p, plek, r, 7f, 10f, cb, (vak, langs, n, e) =>
                        {
                            var k = Bouw(vak, StijlVan("rijtjeshuis", cb), cb, r, "woonwijk");
                            k.Zaak = null;
                            k.Plek = type;
                            b.Kavels.Add(k);

                            // Stoepmarker vóór de deur.
                            var plek2 = Voorrand(vak, e) + n * 0.6f;
                            // The door marker sits 0.6 out from the front edge. Relative to it,
                            // the three steps sit 0.6, 1.1 and 0.6 further out and -0.7, 0 and 0.7
                            // along the edge.
                            b.Props.Add(new Prop { Soort = 16, P = plek2, R = langs, Maat = 1f });

                            // Stoep: drie treden omlaag, vóór de deur — nooit achter de gevel.
                            for (int t = 0; t < 3; t++)
                                b.Props.Add(new Prop { Soort = 9,
                                    P = plek2 + n * (.6f + t % 2 * .5f) + langs * ((t - 1) * .7f),
                                    R = langs, Maat = 0.35f + (float)r.NextDouble() * .2f });
                        });
                        break;
                    default:
                    {
                        // De overige plek-types met een zaak krijgen elk een eigen pand.
                        string soort = ZaakVanType(type);
                        if (soort != null)
                            Kavelplek(b, p, plek, r, 11f, 12f, cb, (vak, langs, n, e) =>
                            {
                                // Unlike the other cases, this building keeps the business kind
                                // that ZaakVanType returned in Zaak, as well as the Plek tag.
                                var k = Bouw(vak, StijlVan("winkelpand", cb),
                                             cb, r, "uitgaanscentrum");
                                k.Zaak = soort; k.Plek = type;
                                b.Kavels.Add(k);
                            });
                        break;
                    }
                }
            }
        }

        // De vier kanten van het blok, gesorteerd naar het doel.
        static List<int> KantenBij(Blok b, Vector2 doel)
        {
            // Side indices 0 to 3 are sorted by KantAfstand, cheapest first. List.Sort is not
            // stable, so sides with equal cost may come in either order.
            var k = new List<int> { 0, 1, 2, 3 };
            k.Sort((x, y) => KantAfstand(b, doel, x).CompareTo(KantAfstand(b, doel, y)));
            return k;
        }

        // De kosten van kant e naar het doel; de rekening staat in KantKosten.Kosten.
        static float KantAfstand(Blok b, Vector2 doel, int e) => new KantKosten { b = b, doel = doel }.Kosten(e);

        /// <summary>
        /// Yields a point on side e of b along with its normal uit and the edge direction langs.
        /// Sides map 0 to yMin, 1 to xMax, 2 to yMax and 3 to xMin of the inner rect.
        /// </summary>
        void StoepPunt(Blok b, int e, Vector2 doel, out Vector2 punt, out Vector2 langs, out Vector2 uit)
        {
            var binnen = b.Binnen;
            // De diepte vanaf de rand hangt af van wat er aan die kant ligt.
            float diep = b.Kanten[e] == Kant.Gracht ? 5.7f
                       : b.Kanten[e] == Kant.Steeg  ? 0.85f
                       : b.Kanten[e] == Kant.Dicht  ? 2.5f
                                                     : Mathf.Max(1.6f, b.Stoep[e] * 0.5f);
            // The point follows doel along the side but stays 6 from the inner rect's ends. On a
            // street side, a sidewalk width of 5 puts it 2.5 deep, and a width of 2 falls back to
            // the 1.6 minimum.
            float x = Mathf.Clamp(doel.x, binnen.xMin + 6f, binnen.xMax - 6f);
            float z = Mathf.Clamp(doel.y, binnen.yMin + 6f, binnen.yMax - 6f);
            punt = e switch
            {
                0 => new(x,            binnen.yMin + diep),
                1 => new(binnen.xMax - diep, z),
                2 => new(x,            binnen.yMax - diep),
                _ =>  new(binnen.xMin + diep, z),
            };
            uit = Normalen[e];
            // langs is uit turned a quarter turn: a normal of (0, -1) gives langs (1, 0).
            langs = new(-uit.y, uit.x);
        }

        // Zet een plek op de stoep die het dichtst bij het doel ligt.
        void OpStoepZetten(Blok b, StraatPlek p, Vector2 doel, System.Random r,
                           System.Action<Vector2, Vector2, Vector2> zet)
        {
            // Prefers the nearest street sidewalk around the cell StempelPlekken stored. Only when
            // none lies within two cells does it fall back to the block's own cheapest side.
            if (!StraatStoep(b, _stempelCel.x, _stempelCel.y, doel,
                             out var punt, out var langs, out var uit))
                StoepPunt(b, KantenBij(b, doel)[0], doel, out punt, out langs, out uit);

            // Gewone panden op die plek wijken.
            for (int k = b.Kavels.Count - 1; k >= 0; k--)
            {
                // Iterating backwards keeps RemoveAt from skipping entries. Only plain plots
                // without Info and not owned by 2 are removed, and only when the point lies within
                // 1.5 of them.
                var g = b.Kavels[k];
                if (g.Soort == 0 && g.Info == null && g.Eigenaar != 2
                    && Krimp(g.R, -1.5f).Contains(punt))
                    b.Kavels.RemoveAt(k);
            }

            zet(punt, langs, uit);
            // The marker point is nudged 0.2 back toward the block and 2.5 along the edge,
            // away from the props that zet just placed.
            _plekPunt[p.id] = UitRaster(punt - uit * 0.2f + langs * 2.5f);

            // uit may come from a neighbouring block's side, so the side index is recovered by
            // matching the shared Normalen table. With no match, MarkerHoogte is not called.
            int e = System.Array.FindIndex(Normalen, x => Vector2.Dot(x, uit) > 0.9f);
            if (e >= 0) MarkerHoogte(b, p, e, punt);
        }

        // De marker komt boven het hoogste dak vóór de plek uit.
        void MarkerHoogte(Blok b, StraatPlek p, int e, Vector2 punt)
        {
            // Only sides whose normal, passed through UitRaster, has y above 0.35 can raise the
            // marker. For the others any stored height is dropped.
            if (UitRaster(Normalen[e]).y <= 0.35f) { _plekHoog.Remove(p.id); return; }
            // Example: if the tallest qualifying roof is 10, the height becomes 14, and a roof of
            // 70 is capped at 60.
            float dak = 0;
            foreach (var k in b.Kavels)
            {
                // Only plain plots count: their yMax must be at most 1 above the point, and their
                // x range, widened by 6 each way, must cover it.
                if (k.Soort != 0 || k.R.yMax > punt.y + 1f) continue;
                if (punt.x < k.R.xMin - 6 || punt.x > k.R.xMax + 6) continue;
                dak = Mathf.Max(dak, Nok(k));
            }
            // Roofs of 3 units or lower leave the marker at its default height; higher ones lift
            // it 4 above the roof, capped at 60.
            if (dak > 3f) _plekHoog[p.id] = Mathf.Min(dak + 4, 60f);
        }

        // Zoekt de dichtstbijzijnde stoep langs een straat, in dit blok of in de buurblokken.
        bool StraatStoep(Blok b, int i, int j, Vector2 doel,
                         out Vector2 punt, out Vector2 langs, out Vector2 uit)
        {
            // Searches rings of cells at Chebyshev distance 0, 1 and 2. It stops after the first
            // ring that yields any street side, so a far side in ring 1 beats a nearer one in ring
            // 2.
            punt = langs = uit = default;
            float beste = float.MaxValue;
            // One scratch Blok is reused for every neighbour cell, and only its Kanten and Binnen
            // are refilled.
            var nabij = new Blok();
            for (int r = 0; r <= 2 && beste == float.MaxValue; r++)
             for (int di = -r; di <= r; di++)
              for (int dj = -r; dj <= r; dj++)
            {
                // Skips inner cells so each ring visits only its border.
                if (Mathf.Max(Mathf.Abs(di), Mathf.Abs(dj)) != r) continue;
                Blok n;
                if (r == 0) n = b;
                else
                {
                    // Neighbour cells without a district are skipped.
                    if (WijkVanCel(i + di, j + dj) == null) continue;
                    for (int k = 0; k < 4; k++) nabij.Kanten[k] = KantVan(i + di, j + dj, k);
                    nabij.Binnen = BerekenBinnen(i + di, j + dj);
                    n = nabij;
                }
                for (int k = 0; k < 4; k++)
                    if (n.Kanten[k] != Kant.Weg) continue;
                    else
                    {
                        StoepPunt(n, k, doel, out var v, out var l, out var m);
                        // Sides whose normal points toward +y pay a flat 225, that is 15 squared.
                        // A side 10 away with that normal scores 325 and loses to another side 17
                        // away scoring 289.
                        float d = (v - doel).sqrMagnitude + (Normalen[k].y > 0.5f ? 225 : 0);
                        if (d >= beste) continue;
                        beste = d; punt = v; langs = l; uit = m;
                    }
            }
            // False when no street side was found within two cells. The out values then stay at
            // their defaults.
            return beste < float.MaxValue;
        }

        // Zoekt een vak van w bij d langs een kant van het blok, zo dicht mogelijk bij het doel.
        // Eerste ronde ontwijkt lanen, de tweede niet meer.
        void Kavelplek(Blok b, StraatPlek p, Vector2 doel, System.Random r, float w, float d,
                       CelBeeld cb, System.Action<Rect, Vector2, Vector2, int> zet)
        {
            // Tries sides cheapest first and returns at the first slot that fits. If none fits on
            // any side, nothing is built and no marker point is set.
            foreach (int e in KantenBij(b, doel))
            {
                // A closed side uses a strip taken with Strook from the opposite side, 5 less deep
                // than the field, instead of the whole field.
                Rect veld = b.Kanten[e] != Kant.Dicht
                    ? b.Veld
                    : Strook(b.Veld, (e + 2) % 4, 0f,
                             (e == 0 || e == 2 ? b.Veld.height : b.Veld.width) - 5f);
                bool liggend = e == 0 || e == 2;
                float lang = liggend ? veld.width : veld.height;
                float diep = liggend ? veld.height : veld.width;
                // Size shrinks to leave 1 of slack, but the side is rejected if that cuts width
                // below 60% or depth below 50%. A w of 24 on a 20-long side gives 19, which clears
                // 14.4.
                float breed = Mathf.Min(w, lang - 1f);
                float dwars = Mathf.Min(d, diep - 1f);
                if (breed < w * 0.6f || dwars < d * 0.5f) continue;

                float lo = (liggend ? veld.xMin : veld.yMin) + breed / 2f;
                float hi = (liggend ? veld.xMax : veld.yMax) - breed / 2f;
                // lo and hi bound the slot centre so the whole slot stays inside the field along
                // the side.
                float mid = Mathf.Clamp(liggend ? doel.x : doel.y, lo, hi);
                for (int ronde = 0; ronde < 2; ronde++)
                    for (int s = 0; s < 30; s++)
                    {
                        // Candidates fan out from mid in steps of 3: s = 0, 1, 2, 3, 4 give
                        // offsets 0, -3, +3, -6, +6, reaching -45 at s = 29.
                        float c = mid + (s % 2 == 0 ? 1 : -1) * ((s + 1) / 2) * 3f;
                        if (c < lo - 0.01f || c > hi + 0.01f) continue;
                        Rect vak = e switch
                        {
                            0 => new Rect(c - breed / 2f, veld.yMin, breed, dwars),
                            2 => new Rect(c - breed / 2f, veld.yMax - dwars, breed, dwars),
                            1 => new Rect(veld.xMax - dwars, c - breed / 2f, dwars, breed),
                            _ => new Rect(veld.xMin, c - breed / 2f, dwars, breed),
                        };
                        // Slots touching business, owned or place buildings are refused in both
                        // rounds. Only the first round also demands clearance from lanes.
                        if (RaaktZaak(b, vak)) continue;
                        if (ronde == 0 && !VrijVanLanen(b.Lanen, LaanPuntenVan(b), vak.center,
                                                         vak.width / 2f, vak.height / 2f, 0f, 0.5f)) continue;
                        // Ruim runs before zet, so the plots zet adds are not cleared away.
                        Ruim(b, vak);
                        StoepPunt(b, e, vak.center, out var punt, out var langs, out var uit);
                        zet(vak, langs, uit, e);
                        // The marker point is the sidewalk point level with the slot's centre, not
                        // a point on the slot itself.
                        _plekPunt[p.id] = UitRaster(punt);
                        MarkerHoogte(b, p, e, punt);
                        return;
                    }
            }
        }

        /// <summary>
        /// Builds one point list per lane, in the same order as b.Lanen, so index k matches lane k.
        /// </summary>
        List<List<Vector2>> LaanPuntenVan(Blok b)
        {
            var lijst = new List<List<Vector2>>(b.Lanen.Count);
            foreach (var laan in b.Lanen)
            {
                var punten = new List<Vector2>();
                LaanPunten(in laan, punten);
                lijst.Add(punten);
            }
            return lijst;
        }

        // Raakt het vak een pand dat al een zaak, eigenaar of plek draagt?
        static bool RaaktZaak(Blok b, Rect vak)
        {
            // Only Soort 0 plots matter, grown by 0.5 before the overlap test. A Plek tag from an
            // earlier place counts like a business.
            foreach (var k in b.Kavels)
                if (k.Soort == 0 && (k.Info != null || k.Eigenaar == 2 || k.Plek != null)
                    && Krimp(k.R, -0.5f).Overlaps(vak))
                    return true;
            return false;
        }

        // Haalt gewone kavels weg die het vak raken; parkeergarages blijven staan.
        static void Ruim(Blok b, Rect vak)
        {
            for (int k = b.Kavels.Count - 1; k >= 0; k--)
            {
                var g = b.Kavels[k];
                // Only kinds 0, 2 and 6 can be cleared, and Vorm 9 garages are kept.
                if (g.Soort != 0 && g.Soort != 2 && g.Soort != 6) continue;
                if (g.Vorm == 9) continue;
                // Rotated plots are tested with Raakt using their Draai and a margin of 0.3.
                // Unrotated ones are grown by 0.3 and tested for rect overlap.
                bool raakt = g.Draai != 0f
                    ? Raakt(vak.center, vak.width / 2f, vak.height / 2f, 0f,
                            g.R.center, g.R.width / 2f, g.R.height / 2f, g.Draai, 0.3f)
                    : Krimp(g.R, -0.3f).Overlaps(vak);
                if (raakt) b.Kavels.RemoveAt(k);
            }
        }

        // Het midden van de rand van het vak aan kant e.
        static Vector2 Voorrand(Rect vak, int e) => e switch
        {
            0 => new Vector2(vak.center.x, vak.yMin),
            1 => new Vector2(vak.xMax, vak.center.y),
            2 => new Vector2(vak.center.x, vak.yMax),
            _ => new Vector2(vak.xMin, vak.center.y),
        };

        // Hekwerk rondom het vak, met een opening midden in de kant van de poort.
        static void Hekken(Blok b, Rect vak, int poortKant)
        {
            // For each side k of the vak, fence pieces run from Hoek(k) toward Hoek(k + 1) in
            // steps of 3.4, each centred 1.7 ahead of its step.
            for (int k = 0; k < 4; k++)
            {
                var van = Hoek(vak, k);
                var tot = Hoek(vak, (k + 1) % 4);
                float lengte = (tot - van).magnitude;
                var richting = (tot - van) / lengte;
                // Example: a side 26 long gets steps at s = 0, 3.4 up to 23.8. The last piece is
                // sized 26 - 23.8 = 2.2 instead of 3.3.
                for (float s = 0f; s < lengte - 0.5f; s += 3.4f)
                {
                    // On the gate side, pieces centred within 3.5 of the middle are skipped. On a
                    // 26 side, those at 11.9 and 15.3 drop out, leaving a gap around 13.
                    if (k == poortKant && Mathf.Abs(s + 1.7f - lengte / 2f) < 3.5f) continue;
                    b.Props.Add(new Prop { Soort = 4, P = van + richting * (s + 1.7f),
                                           R = richting, Maat = Mathf.Min(3.3f, lengte - s) });
                }
            }
        }
    }
}
