/*
 * Chooses a block of grid cells for a large site, designs the site's lots, props and markers once,
 * and hands the result out cell by cell. KiesVlak tries candidate blocks around an anchor cell and
 * shrinks the size step by step until one fits. VlakPast rejects any block that leaves a district,
 * touches a cell already in _grootCel or straddles a five-cell line. Ontwerp designs a block
 * lazily: it joins the fields of its corner cells, picks a front side (Voor) and an outer side
 * (Buiten), then calls a routine per soort that fills Kavels, Props and Markers using side-local
 * coordinates. BouwGroot copies that shared design into each cell's Blok, clipped to the cell.
 * GrootKant closes the street between cells of one block, and GrootMarker moves a place's point
 * onto a marker, designing the block first if needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// Kies welk blok cellen de grote plek krijgt: zo groot mogelijk, zo dicht mogelijk bij het
        /// gegeven punt; een luchthaven of haven liefst ver van het midden van de plaats.
        GrootVlak KiesVlak(GrotePlek g, Plaats pl, Vector2Int anker, int w, int h, Vector2 punt)
        {
            // Without a place, aan is the zero vector, so for rand sites the push away is measured
            // from the origin instead.
            var aan = pl == null ? Vector2.zero : NaarRaster(pl.Midden);
            var rand = g.rand || g.soort == "luchthaven" || g.soort == "haven";
            // Sizes are tried in this order and the first that yields any fitting block wins; for
            // w=3, h=2 that is (3,2), (2,2), (3,1), (2,1), so the site shrinks by at most one cell
            // per axis.
            var eis = new List<(int, int)> { (w, h) };
            if (w > 1) eis.Add((w - 1, h));
            if (h > 1) eis.Add((w, h - 1));
            if (w > 1 && h > 1) eis.Add((w - 1, h - 1));

            foreach (var (ew, eh) in eis)
            {
                for (int ronde = 0; ronde <= 1; ronde++)            // eerst met het anker erin, dan mag het er net naast
                {
                    if (ew * eh == 1) break;                        // één cel: dat doet de terugval hieronder
                    GrootVlak bestVlak = null;
                    float best = float.MaxValue;
                    for (int stand = 0; stand < (ew == eh ? 1 : 2); stand++)    // vierkant: één stand
                    {
                        int n = stand == 0 ? ew : eh, o = stand == 0 ? eh : ew;
                        // With ronde 0, p runs over 0..n-1, so i0 = anker.x - p keeps the anchor
                        // column inside the block; ronde 1 widens this to -1..n, which allows
                        // blocks whose edge lies one cell beside the anchor. q does the same for
                        // rows.
                        for (int p = -ronde; p < n + ronde; p++)
                        {
                            for (int q = -ronde; q < o + ronde; q++)
                            {
                                var i0 = anker.x - p;
                                var j0 = anker.y - q;
                                if (!VlakPast(i0, j0, n, o)) continue;
                                var mid = new Vector2(
                                    (i0 + n * 0.5f) * Cel,
                                    (j0 + o * 0.5f) * Cel);
                                // luchthaven of haven: hoe verder van het midden van de plaats, hoe beter
                                float nabij = rand ? -(mid - aan).magnitude * 0.3f : 0f;
                                // Lowest cost wins: the distance from the block middle to punt,
                                // reduced by 0.3 times the distance to aan when rand is set. The
                                // strict < keeps the first candidate on a tie, so loop order
                                // settles ties.
                                float kost = nabij + (mid - punt).magnitude;
                                if (kost < best)
                                {
                                    best = kost;
                                    bestVlak = new GrootVlak
                                    {
                                        G = g, I0 = i0, J0 = j0, W = n, H = o
                                    };
                                }
                            }
                        }
                    }
                    // Returning here means a smaller size is tried only when no placement of the
                    // larger one fits in either round.
                    if (bestVlak != null) return bestVlak;
                }
            }
            // Fallback: the anchor cell alone, or null when even that cell has no district or is
            // already taken.
            return VlakPast(anker.x, anker.y, 1, 1)
                ? new GrootVlak { G = g, I0 = anker.x, J0 = anker.y, W = 1, H = 1 }
                : null;
        }

        /// Past dit blok: elke cel hoort bij een wijk en is nog vrij, en het blok loopt niet over
        /// een lijn van vijf cellen heen.
        bool VlakPast(int i0, int j0, int w, int h)
        {
            // Each cell must belong to a district and must not already be claimed by a big block
            // in _grootCel.
            for (int a = i0; a < i0 + w; a++)
                for (int b = j0; b < j0 + h; b++)
                    if (WijkVanCel(a, b) == null || _grootCel.ContainsKey(new Vector2Int(a, b)))
                        return false;
            // Only inner boundaries are checked (a starts at 1), so a block may begin on a
            // multiple of five but not contain one: i0=3, w=3 covers cells 3..5 and fails at 5,
            // while i0=5, w=3 passes.
            for (int a = 1; a < w; a++) if (Mod(i0 + a, 5) == 0) return false;
            for (int b = 1; b < h; b++) if (Mod(j0 + b, 5) == 0) return false;
            return true;
        }


        /// Tussen twee cellen van hetzelfde vlak zit geen straat; aan de rand van een vlak blijft
        /// de weg. Ligt geen van beide cellen in een vlak, dan beslist dit niets.
        bool GrootKant(Vector2Int c1, Vector2Int c2, out Kant kant)
        {
            kant = Kant.Weg;
            // False means this method makes no decision; kant is then left at Weg and should not
            // be read.
            if (_grootCel.Count == 0) return false;
            _grootCel.TryGetValue(c1, out var a);
            _grootCel.TryGetValue(c2, out var b);
            if (a == null && b == null) return false;
            // Reference equality: two cells of the same GrootVlak close the side, while a cell
            // outside any block, or cells of two different blocks, keep the road.
            kant = ReferenceEquals(a, b) ? Kant.Dicht : Kant.Weg;
            return true;
        }

        GrootVlak GrootVan(string id)
        {
            // Linear search; the first block whose G.id matches wins, and null means no block has
            // that id.
            foreach (var g in _grootLijst) if (g.G.id == id) return g;
            return null;
        }

        /// Een cel van een groot vlak krijgt de kavels en props van het vlak, bijgesneden tot het
        /// deel dat binnen deze cel valt.
        void BouwGroot(Blok b, int i, int j, GrootVlak gv)
        {
            // The sidewalks and field of this cell are recomputed first, because the design's lots
            // are cut against b.Veld below.
            var f = CelBeeldVan(i, j);
            for (int z = 0; z < 4; z++)
                b.Stoep[z] = StoepVan(i, j, z, f, false);
            b.Veld = VeldVan(b.Binnen, b.Kanten, b.Stoep);
            b.Lanen.Clear();

            // Ontwerp returns at once when the block is already designed, so all cells of a block
            // share one design.
            Ontwerp(gv);
            var vl = b.Veld;
            foreach (var raw in gv.Kavels)
            {
                var k = raw;
                var a = Rect.MinMaxRect(
                    Mathf.Max(k.R.xMin, vl.xMin),
                    Mathf.Max(k.R.yMin, vl.yMin),
                    Mathf.Min(k.R.xMax, vl.xMax),
                    Mathf.Min(k.R.yMax, vl.yMax));
                // A lot that overlaps this cell's field by less than 0.05 in either direction is
                // dropped; no overlap at all gives a zero or negative size and is dropped the same
                // way.
                if (a.width < 0.05f || a.height < 0.05f) continue;
                k.R = a;
                // Each clipped edge sets a bit in Verberg: 8 for a cut xMin, 2 for xMax, 1 for
                // yMin and 4 for yMax. The test compares against the unclipped rectangle in raw,
                // with a 0.01 tolerance.
                if (a.xMin > raw.R.xMin + 0.01f) k.Verberg |= 8;
                if (a.xMax < raw.R.xMax - 0.01f) k.Verberg |= 2;
                if (a.yMin > raw.R.yMin + 0.01f) k.Verberg |= 1;
                if (a.yMax < raw.R.yMax - 0.01f) k.Verberg |= 4;
                b.Kavels.Add(k);
            }
            // Props are not clipped; each goes to the cell whose full square holds its point.
            // Unity's Rect.Contains includes the min edges and excludes the max edges, so a prop
            // exactly on a shared edge is taken by one cell only.
            var rect = new Rect(i * Cel, j * Cel, Cel, Cel);
            foreach (var q in gv.Props)
                if (rect.Contains(q.P)) b.Props.Add(q);
        }

        /// Zet het punt van een plek op de marker van zijn grote plek; die wordt zo nodig eerst
        /// ontworpen.
        bool GrootMarker(StraatPlek p)
        {
            // Returns false when no block has this id or its design has no marker for p.type; a
            // null type is looked up as the empty string.
            var g = GrootVan(p.groot);
            if (g == null) return false;
            Ontwerp(g);
            if (!g.Markers.TryGetValue(p.type ?? "", out var m)) return false;
            // The marker is stored after passing through UitRaster, and any stored height for this
            // place is removed.
            _plekPunt[p.id] = UitRaster(m);
            _plekHoog.Remove(p.id);
            return true;
        }

        /// Het veld van een cel: het binnenvlak zonder de stoepen langs de kanten
        Rect VeldVanCel(int i, int j)
        {
            // Follows the same steps BouwGroot applies to a Blok, but works from the cell's own
            // sides without needing one.
            var f = BerekenBinnen(i, j);
            var kanten = new Kant[4];
            var stoep = new float[4];
            var g = CelBeeldVan(i, j);
            for (int s = 0; s < 4; s++)
            {
                kanten[s] = KantVan(i, j, s);
                stoep[s] = StoepVan(i, j, s, g, false);
            }
            return VeldVan(f, kanten, stoep);
        }

        // ── ontwerpen voor een grote plek ──────────────────────────────────
        // e is een kant van het veld; t loopt langs die kant, d gaat vanaf die kant naar binnen.

        static float Lengte(Rect f, int e) => e == 0 || e == 2 ? f.width : f.height;
        /// <summary>
        /// Sides 0 and 2 run along x and sides 1 and 3 along y, so for side 0 the length is the
        /// width and the depth is the height.
        /// </summary>
        static float Diepte(Rect f, int e) => e == 0 || e == 2 ? f.height : f.width;
        static Vector2 Langs(int e) => e == 0 || e == 2 ? Vector2.right : Vector2.up;
        static Vector2 Naar(int e) => -Normalen[e];

        /// <summary>
        /// t is always measured from xMin or yMin, while d is measured inward from side e itself,
        /// so side 2 counts d down from yMax and side 1 counts it left from xMax. On a 100x60 field
        /// at the origin, Vak(f, 2, 10, 20, 0, 5) gives x 10..20, y 55..60.
        /// </summary>
        static Rect Vak(Rect f, int e, float t0, float t1, float d0, float d1) => e switch
        {
            0 => Rect.MinMaxRect(f.xMin + t0, f.yMin + d0, f.xMin + t1, f.yMin + d1),
            2 => Rect.MinMaxRect(f.xMin + t0, f.yMax - d1, f.xMin + t1, f.yMax - d0),
            1 => Rect.MinMaxRect(f.xMax - d1, f.yMin + t0, f.xMax - d0, f.yMin + t1),
            _ => Rect.MinMaxRect(f.xMin + d0, f.yMin + t0, f.xMin + d1, f.yMin + t1),
        };

        /// <summary>
        /// Point form of Vak; a negative d lies outside the field beyond side e, which Marker
        /// relies on.
        /// </summary>
        static Vector2 Pt(Rect f, int e, float t, float d) => e switch
        {
            0 => new Vector2(f.xMin + t, f.yMin + d),
            2 => new Vector2(f.xMin + t, f.yMax - d),
            1 => new Vector2(f.xMax - d, f.yMin + t),
            _ => new Vector2(f.xMin + d, f.yMin + t),
        };

        /// <summary>
        /// Projects p onto the side's axis and clamps it to [marge, length - marge]; when the side
        /// is shorter than twice the margin, the upper bound becomes marge, so the result is marge.
        /// </summary>
        static float TVan(Rect f, int e, Vector2 p, float marge) =>
            Mathf.Clamp(e is 0 or 2 ? p.x - f.xMin : p.y - f.yMin, marge, Mathf.Max(marge, Lengte(f, e) - marge));

        // DakVorm van een plat dak (1 is schuin).
        const byte DakPlat = 2;

        /// <summary>
        /// Ground lot; without kleur, Dak keeps its default value.
        /// </summary>
        void Grond(GrootVlak gv, Rect r, byte soort, string kleur = null)
            => gv.Kavels.Add(new Kavel { R = r, Soort = soort, Dak = kleur == null ? default : Hex(kleur) });

        void Hal(GrootVlak gv, Rect r, float hoogte, string gevel, float raam, byte vorm = 0, byte dak = DakPlat, string dakKleur = "6a6864")
            => gv.Kavels.Add(new Kavel
                {
                    R = r, Soort = 0, Hoogte = hoogte, Gevel = Hex(gevel), Raam = raam,
                    Vorm = vorm, DakVorm = dak, Dak = Hex(dakKleur), Plek = gv.G.soort
                });

        void P(GrootVlak gv, byte soort, Vector2 p, Vector2 r, float maat, Color kleur = default)
            => gv.Props.Add(new Prop { Soort = soort, P = p, R = r, Maat = maat, Kleur = kleur });

        /// <summary>
        /// Markers sit 1.6 outside the front side, with t kept at least 4 from each end; a later
        /// Marker of the same type overwrites the earlier one.
        /// </summary>
        void Marker(GrootVlak gv, string type, float t)
            => gv.Markers[type] = Pt(gv.F, gv.Voor, Mathf.Clamp(t, 4f, Lengte(gv.F, gv.Voor) - 4f), -1.6f);

        // ── Per soort ──────────────────────────────────────────────────────

        void Ontwerp(GrootVlak gv)
        {
            // Kavels doubles as the designed flag: all three collections are created before any
            // design step, so a second call returns immediately.
            if (gv.Kavels != null) return;
            gv.Kavels = new List<Kavel>();
            gv.Props = new List<Prop>();
            gv.Markers = new Dictionary<string, Vector2>();

            // The field runs from the min corner of the first cell's field to the max corner of
            // the opposite cell's field, so everything between the corner cells lies inside it.
            var a = VeldVanCel(gv.I0, gv.J0);
            var b = VeldVanCel(gv.I0 + gv.W - 1, gv.J0 + gv.H - 1);
            gv.F = Rect.MinMaxRect(a.xMin, a.yMin, b.xMax, b.yMax);
            var f = gv.F;
            _plaatsen.TryGetValue(gv.Plaats ?? "", out var pl);
            // hart is the place middle, or the block's own Punt when the place id is null or not
            // in _plaatsen.
            var hart = pl == null ? gv.Punt : NaarRaster(pl.Midden);
            var lang = gv.W != gv.H && gv.G.soort is not ("luchthaven" or "haven" or "station"
                or "distributiecentrum" or "winkelcentrum" or "techcampus" or "universiteit");
            // The generator is seeded from the site id rather than the clock, so a design repeats
            // for the same id as long as its draws keep their order.
            var rnd = new System.Random(Hash(gv.G.id ?? ""));

            // Every side of the field is a candidate: the road stays round a site (GrootKant).
            var rand = Enumerable.Range(0, 4).ToList();
            // The distance from the town heart to the middle of side e.
            float Afstand(int e) => (Pt(f, e, Lengte(f, e) / 2f, 0f) - hart).magnitude;
            // The front is the side closest to the town heart.
            gv.Voor = rand.OrderBy(Afstand).First();
            // Buiten is the side opposite Voor; because OrderBy is stable, a distance tie gave
            // Voor the lower side number.
            gv.Buiten = (gv.Voor + 2) % 4;
            switch (gv.G.soort)
            {
                case "luchthaven": case "haven":
                    // eerst de buitenkant kiezen; de voorkant ligt er tegenover
                    gv.Buiten = rand.OrderBy(e => -Lengte(f, e)).ThenByDescending(Afstand).First();
                    gv.Voor = (gv.Buiten + 2) % 4; break;
            }

            switch (gv.G.soort)
            {
                case "luchthaven": Luchthaven(gv, rnd); break;
                case "haven": Haven(gv, rnd); break;
                case "station": Station(gv, rnd); break;
                case "techcampus": Techcampus(gv, rnd); break;
                case "universiteit": Universiteit(gv, rnd); break;
                case "ziekenhuis": Ziekenhuis(gv, rnd); break;
                case "stadion": Stadion(gv, rnd); break;
                case "distributiecentrum": Distributiecentrum(gv, rnd); break;
                // Any other soort, including an unknown one, gets the Winkelcentrum layout.
                default: Winkelcentrum(gv, rnd); break;
            }
        }

        /// Luchthaven: baan langs de buitenkant, terminal en vrachtloods aan de voorkant
        void Luchthaven(GrootVlak gv, System.Random r)
        {
            var f = gv.F; int e = gv.Voor, opp = gv.Buiten;
            float len = Lengte(f, e), dp = Diepte(f, e);
            // foot is the entry position along the front: Punt projected onto the front and kept
            // 30 from each end.
            float foot = TVan(f, e, gv.Punt, 30f);

            Grond(gv, f, StraatBotsing.Land, "7a7874");
            // Runway band depth is 20% of the field depth, clamped to 16..30. From the outer side
            // come 5 of grass, the runway (inset 2 at each end), then 5 more of grass, so the
            // whole zone takes 10 + strip.
            float strip = Mathf.Clamp(dp * 0.2f, 16f, 30f);
            Grond(gv, Vak(f, opp, 0, len, 0, 5), StraatBotsing.Groen);
            Grond(gv, Vak(f, opp, 2, len - 2, 5, 5 + strip), StraatBotsing.Land, "3a3c40");   // baan
            Grond(gv, Vak(f, opp, 0, len, 5 + strip, 10 + strip), StraatBotsing.Groen);
            float mid = 5f + strip / 2;
            for (float x = 14; x < len - 14; x += 15)                       // markeringen
                P(gv, PropBaanstreep, Pt(f, opp, x, mid), Langs(opp), 7f);
            foreach (float x in new[] { 7f, len - 7f })                     // hulplicht aan beide kanten
                for (int s = -3; s <= 3; s++)
                    P(gv, PropBaanstreep, Pt(f, opp, x, mid + s * strip * 0.12f), Langs(opp), 5f);
            for (float x = 4; x < len - 3; x += 9)                          // landingslichten
            {
                P(gv, PropBaanlicht, Pt(f, opp, x, 5f + 0.8f), Langs(opp), 1f);
                P(gv, PropBaanlicht, Pt(f, opp, x, 5f + strip - 0.8f), Langs(opp), 1f);
            }

            // Terminal depth is 26% of the field depth, within 14..24. A cargo hall of 30 is added
            // only when the side is at least 110 long, and the terminal length pl takes what
            // remains after 26 and the hall, within 24..110.
            float term = Mathf.Clamp(dp * 0.26f, 14, 24);
            float plaat = len >= 110 ? 30f : 0f;
            float pl = Mathf.Clamp(len - 26 - plaat, 24f, 110f);
            // foot0 centres the terminal on foot but keeps at least 6 free at both ends.
            float foot0 = Mathf.Clamp(foot - pl / 2, 6, len - 6 - pl);
            // rechts means there is more room before the terminal than after it; the cargo hall
            // goes on that roomier side, 6 from the terminal. Example len=160, foot=80: plaat=30,
            // pl=104, foot0=clamp(28,6,50)=28, rechts is false (28 vs 28), so p0=min(126,138)=126
            // and the hall spans 126..156.
            bool rechts = foot0 > len - (foot0 + pl);
            float p0 = rechts ? Mathf.Max(4f, foot0 - plaat - 6) : Mathf.Min(len - 4 - plaat, foot0 + pl + 6f);
            // Without a cargo hall, p0 only places the vrachtloods marker, 8 past the terminal
            // middle.
            if (plaat <= 0f) p0 = foot0 + pl / 2 + 8f;

            Hal(gv, Vak(f, e, foot0, foot0 + pl, 7f, 7f + term), 12f, "4c6274", 0.8f, 0, DakPlat, "8a8e92");
            float mid2 = foot0 + pl / 2;
            // rest is the depth left between the terminal and the runway zone; it gates the
            // satellite (over 34) and the parked planes (over 22).
            float rest = dp - (10f + strip) - (7f + term);
            if (rest > 34f)                                                 // satelliet boven de hal
                Hal(gv, Vak(f, e, mid2 - 5, mid2 + 5, 7f + term, 7f + term + 16f),
                    7f, "4c6274", 0.7f, 0, DakPlat, "8a8e92");
            if (plaat > 0f)
                Hal(gv, Vak(f, e, p0, p0 + plaat, 7f, 7f + term), 9f, "6a6e72", 0.06f, 1, DakPlat, "6a6864");

            // Planes stand behind the terminal, half of rest further in but at most 20.
            float kant = 7f + term + Mathf.Min(20f, rest * 0.5f);
            if (rest > 22f)
            {
                foreach (var (o, tint) in new[] { (-16f, "d8dce4"), (16f, "c8ccd4") })
                    P(gv, PropVliegtuig, Pt(f, e, mid2 + o, kant), Normalen[e], 1f,
                        Kleur(r, "e8e8e4", tint, "f0ece0"));
                if (len > 160 && plaat > 0f)
                    P(gv, PropVliegtuig, Pt(f, e, p0 + plaat / 2, kant), Normalen[e], 1.15f,
                        Kleur(r, "d8d4cc", "e8e8e4"));
            }
            // The tower goes to the terminal end away from the cargo hall: the high end when
            // rechts, the low end otherwise.
            float fl = rechts ? foot0 + pl - 4 : foot0 + 4;                 // verkeerstoren bij de entree
            P(gv, PropVerkeerstoren, Pt(f, e, fl, 7f + term + 5f), Langs(e), 30f);

            for (int i = 0; i < 4; i++)                                      // auto's voor de terminal
                P(gv, PropAuto, Pt(f, e, foot0 + 8 + i * 7, 3), Langs(e), 1f,
                    Hex(i % 2 == 0 ? "c8a82a" : "2a2a2a"));

            P(gv, PropKoffers, Pt(f, e, foot + 3, 5), Langs(e), 1f); // bagageband
            Marker(gv, "bagagehal", foot);
            Marker(gv, "vrachtloods", p0 + plaat / 2);
        }

        /// Haven: water langs de buitenkant met een schip en pieren, rijen containers, loodsen aan
        /// de voorkant en een kraan
        void Haven(GrootVlak gv, System.Random r)
        {
            var f = gv.F; int e = gv.Voor, por = gv.Buiten;
            float len = Lengte(f, e), dp = Diepte(f, e);
            // Entry position along the front, kept 20 from each end.
            float foot = TVan(f, e, gv.Punt, 20f);

            Grond(gv, f, StraatBotsing.Plein);
            // The water strip is 36% of the depth but at least 18, and it reaches 6 past both ends
            // of the side, beyond the field.
            float deck = Mathf.Max(18f, dp * 0.36f);
            gv.Kavels.Add(new Kavel { R = Vak(f, por, -6, len + 6, 0, deck), Soort = StraatBotsing.Water });
            // The ship lies in the middle of the water, with length 62% of the side but at most
            // 140.
            P(gv, PropSchip, Pt(f, por, len * 0.5f, deck * 0.5f), Langs(por),
                Mathf.Min(len * 0.62f, 140f), Kleur(r, "2a3a5a", "5a2a2a", "2a4a3a"));
            for (float x = 22; x < len - 14; x += 34)
                P(gv, PropHavenkraan, Pt(f, por, x, deck + 2), Naar(por), 1f,
                    Kleur(r, "a8742a", "8a3a2a", "3a5a7a"));

            // Container rows start 7 past the water and run for 30% of the depth (at least 10),
            // but never closer than 22 to the front.
            float eerste = deck + 7;
            float einde = Mathf.Min(dp - 22, eerste + Mathf.Max(10f, dp * 0.3f));
            // Container rows are 3.2 apart and each is 2.5 deep. About 18% of the slots stay
            // empty.
            for (float d0 = eerste; d0 + 2.5f < einde; d0 += 3.2f)
                for (float t = 4; t + 12.2f < len - 4; t += 13.6f)
                {
                    // Slots are 12.2 long on a 13.6 step, leaving 1.4 between them. The draws from
                    // r for each slot come in a fixed order, so adding or moving a draw changes
                    // every later random choice for this site.
                    if (r.NextDouble() < 0.18) continue;
                    // Next(1, 4) yields 1 to 3, so stacks are 2.6, 5.2 or 7.8 high.
                    gv.Kavels.Add(new Kavel
                    {
                        R = Vak(f, por, t, t + 12.2f, d0, d0 + 2.5f), Soort = 0,
                        Vorm = VormContainer, DakVorm = DakPlat, Hoogte = 2.6f * r.Next(1, 4),
                        Dak = Kleur(r, "8a2a22", "2a5a8a", "3a7a4a", "a8742a", "6a6a6a", "7a3a6a"),
                        Raam = 0.001f, Plek = "haven"
                    });
                }

            // Sheds run from depth 6 to 6 + rand. With rand = dp - einde - 10 they end 4 before
            // the container rows, which start at dp - einde from the front; otherwise they are 8
            // deep. Their inner ends stop 12 either side of foot, which keeps the entry open.
            float rand = Mathf.Max(8f, dp - einde - 10);                    // loodsen aan weerszijden van de entree
            Hal(gv, Vak(f, e, 6, Mathf.Max(20f, foot - 12), 6, 6 + rand), 9f, "6a6e72", 0.05f, 1, DakPlat);
            Hal(gv, Vak(f, e, Mathf.Min(len - 20f, foot + 12), len - 6, 6, 6 + rand), 9f, "5e6266", 0.05f, 1, DakPlat);

            P(gv, PropSlagboom, Pt(f, e, foot - 3f, 2f), Langs(e), 1f);  // slagboom in de entree
            P(gv, PropVrachtwagen, Pt(f, e, foot + 4f, 9f), Naar(e), 1f,
                Kleur(r, "3a4a6a", "6a2a2a", "c8c4b8"));

            Marker(gv, "kade", foot);
        }

        /// Station: hal aan de voorkant, perrons en sporen erachter, een stallingsdak naast de hal
        void Station(GrootVlak gv, System.Random r)
        {
            var f = gv.F; int e = gv.Voor, per = gv.Buiten;
            float len = Lengte(f, e), dp = Diepte(f, e);
            float foot = TVan(f, e, gv.Punt, 26f);

            Grond(gv, f, StraatBotsing.Land, "5a554e");
            Grond(gv, Vak(f, e, 0, len, 0, 8f), StraatBotsing.Plein);

            // The hall is 42% of the side but at most 46 long, and 30% of the depth within 12..18.
            // It is centred on foot and kept 4 from the ends.
            float hl = Mathf.Min(46f, len * 0.42f);
            float hd = Mathf.Clamp(dp * 0.3f, 12f, 18f);
            float hal = Mathf.Clamp(foot - hl / 2, 4f, len - 4 - hl);
            Hal(gv, Vak(f, e, hal, hal + hl, 8, 8 + hd), 13f, "b0a084", 0.7f, 0, DakPlat, "5a6a6a");

            // limiet is counted from the back side per, stopping 3 short of the hall.
            float limiet = dp - (8 + hd) - 3;                               // ruimte achter de hal
            float d0 = 3f;
            int rij = 0, treinen = 0;
            // Rows follow rij % 3: 0 and 2 are 3.6-deep platforms and 1 is a 6-deep track, giving
            // platform, track, platform, platform, track, and so on, so each track has a platform
            // on both sides. The loop ends when less than 3.5 remains or a track no longer fits.
            while (d0 + 3.5f < limiet)
            {
                if (rij % 3 == 1)                                           // spoorbaan
                {
                    const float spoorbaan = 6f;
                    if (d0 + spoorbaan > limiet) break;
                    Grond(gv, Vak(f, per, 0, len, d0, d0 + spoorbaan), StraatBotsing.Plein);
                    for (float x = 6; x < len - 4; x += 12)
                        P(gv, PropSpoor, Pt(f, per, x, d0 + spoorbaan / 2), Langs(per), spoorbaan);
                    d0 += spoorbaan;
                }
                else                                                        // perron
                {
                    // Canopies sit every 12; the last one is pulled back to len - 6 so it stays
                    // inside the side.
                    for (float x = 0; x < len; x += 12)
                        P(gv, PropPerronkap, Pt(f, per, Mathf.Min(x + 6, len - 6), d0 + 1.8f),
                            Langs(per), 12);
                    // At most two trains; once there are two, the short-circuit skips the random
                    // draw.
                    if (treinen < 2 && r.NextDouble() < 0.6)                // soms een trein langs het perron
                    {
                        treinen++;
                        var t = Kleur(r, "e8c82a", "2a4a8a", "c8c8c4", "8a2a2a");
                        // The start offset is random within 6..6+max(1, len-90). Carriages are 18
                        // long on a 19 step, up to 4, and stop before one would pass len - 2.
                        float tt = 6f + (float)r.NextDouble() * Mathf.Max(1, len - 90);
                        for (int s = 0; s < 4 && tt + s * 19 + 18 < len - 2; s++)
                            P(gv, PropTrein, Pt(f, per, tt + s * 19 + 9, d0 + 1.8f), Langs(per), 18, t);
                    }
                    d0 += 3.6f;
                }
                rij++;
            }

            // links is true when more room lies before the hall. The shelter then spans max(3,
            // hal-34) to hal-3; otherwise it spans hal+hl+3 to at most hal+hl+34, kept 3 from the
            // end.
            bool links = hal > len - (hal + hl);                            // stallingsdak op de kant
            float sl = links ? Mathf.Max(3f, hal - 34) : hal + hl + 3;  //   met de meeste ruimte
            float sr = links ? hal - 3 : Mathf.Min(len - 3, hal + hl + 34f);
            Grond(gv, Vak(f, e, sl, sr, 0, Mathf.Min(8 + hd, 20)), StraatBotsing.Plein);
            // Three rack rows at depths 3, 6.2 and 9.4, with racks 7 apart.
            for (int i = 0; i < 3; i++)
                for (float x = sl + 3.5f; x < sr - 3; x += 7)
                    P(gv, PropFietsenrek, Pt(f, e, x, 3 + i * 3.2f), Langs(e), 6);
            for (float x = sl + 2; x < sr - 1.5f; x += 2.2f)                // scooters onder het dak
                P(gv, PropScooter, Pt(f, e, x, 13.8f), Naar(e), 1f,
                    Color.HSVToRGB((float)r.NextDouble(), 0.45f, 0.5f));

            for (int i = 0; i < 3; i++)                                     // kaartjesautomaten
                P(gv, PropPin, Pt(f, e, hal + 6 + i * 12, 1.2f), Langs(e), 1f);

            Marker(gv, "stationshal", hal + hl / 2);
            Marker(gv, "stationsstalling", (sl + sr) / 2);
        }

        /// Techcampus: hoge toren aan de voorkant, een lager gebouw ernaast als er ruimte is en een
        /// laag datacenter aan de achterkant
        void Techcampus(GrootVlak gv, System.Random r)
        {
            var f = gv.F; int e = gv.Voor, opp = gv.Buiten;
            float len = Lengte(f, e), dp = Diepte(f, e);
            float foot = TVan(f, e, gv.Punt, 22f);

            Grond(gv, f, StraatBotsing.Groen);
            Grond(gv, Vak(f, e, 0, len, 0, 7), StraatBotsing.Plein);

            // The tower is 35% of the side but at most 34 long, centred on foot, 42 high, and runs
            // from depth 9 to 9 + min(26, 45% of depth).
            float toren = Mathf.Min(34f, len * 0.35f);
            float th = Mathf.Clamp(foot - toren / 2, 4, len - 4 - toren);
            float thk = Mathf.Min(26f, dp * 0.45f);
            Hal(gv, Vak(f, e, th, th + toren, 9, 9 + thk), 42f, "34495e", 0.65f, 0, DakPlat, "3a4048");

            // The lower building goes on the roomier side, 8 from the tower and up to 44 long, and
            // is skipped when 14 or less remains; the cars below use sl either way.
            bool links = th > len - (th + toren);
            float sl = links ? Mathf.Max(4f, th - 44) : th + toren + 8;
            float sr = links ? th - 8 : Mathf.Min(len - 4, th + toren + 44f);
            if (sr - sl > 14)
                Hal(gv, Vak(f, e, sl, sr, 12, 12 + Mathf.Min(20, dp * 0.35f)), 20f, "3e5a6e", 0.6f, 0, DakPlat, "3a4048");

            // The datacentre runs along the back side from 6 to min(len-6, 46), and is up to 16
            // deep.
            Hal(gv, Vak(f, opp, 6, Mathf.Min(len - 6, 46), 5, 5 + Mathf.Min(16, dp * 0.25f)),
                7f, "50565c", 0.001f, 0, DakPlat, "4a4e52");

            if (dp > 60)                                   // water aan de achterkant
                gv.Kavels.Add(new Kavel
                {
                    R = Vak(f, opp, len * 0.6f, len * 0.6f + 20, 6, 18), Soort = StraatBotsing.Water
                });

            // Eight trees spread evenly from 6 to len - 6, alternating between depths 8.5 and
            // 10.5.
            for (int i = 0; i < 8; i++)                                     // dambord
                P(gv, PropBoom, Pt(f, e, 6 + i * (len - 12) / 7f, 8.5f + (i % 2) * 2),
                    Langs(e), 2.4f);
            for (int i = 0; i < 5; i++)                                     // auto's voor het gebouw
                P(gv, PropAuto, Pt(f, e, sl + 3 + i * 5f, 4), Naar(e), 1f,
                    Color.HSVToRGB((float)r.NextDouble(), 0.3f, 0.45f));

            // The serverhal marker is placed on the front at the tower's middle.
            Marker(gv, "serverhal", th + toren / 2);
        }
    }
}
