/*
 * Plans and draws street routes on a grid of cells whose borders are roads: Plan projects start
 * and goal onto road segments, searches between their end knots with StraatRoute.Zoek, shifts the
 * centre line to a lane or sidewalk in Rijstrook and, for walking, cuts corners with straight
 * lines checked by Looppad. TekenRoute draws what is left of the route from _pos as moving arrows
 * toward a pulsing goal. Border kind, road profile and per-cell look are computed lazily from grid
 * lines and cached in _seg, _profiel and _celBeeld, and BerekenBinnen and VeldVan turn them into a
 * block's inner and building rectangles. Fotos reads a command-line folder once, then takes
 * district photos and starts a photo tour once the view is ready.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
#pragma warning disable CS0067, CS0169, CS0219, CS0414

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Returns null when either point cannot be projected or no path is found; otherwise world
        /// points that start near van and, when walking, may end exactly at naar.
        /// </summary>
        List<Vector2> Plan(Vector2 van, Vector2 naar, bool rijden)
        {
            // z and b hold the projected point (Punt) on a road segment and that segment's two end
            // knots K1 and K2.
            if (!Projecteer(van, out var z) || !Projecteer(naar, out var b)) return null;
            var uv = new List<Vector2> { z.Punt };
            // When both points lie on the same segment no search is needed and the route is just
            // the two projected points.
            if (z.K1 != b.K1 || z.K2 != b.K2)
            {
                // When driving, the stretch to the ends of the start and goal segments costs 0.6
                // times its length on a road with more than one lane per direction. Walking always
                // costs plain length.
                float Tarief(Vector2Int a, Vector2Int c) =>
                    rijden && (a.x == c.x ? Profiel(a.x, Mathf.Min(a.y, c.y), true) : Profiel(a.y, Mathf.Min(a.x, c.x), false)).Stroken > 1 ? 0.6f : 1f;
                // Only grid lines that carry a road can be taken (WegKosten is -1 elsewhere).
                float Kosten(Vector2Int a, Vector2Int c) => WegKosten(a, c, rijden);

                // When driving, the straight-line heuristic is scaled by 0.6, the same factor as
                // the cheaper rate in Tarief.
                var factor = rijden ? 0.6f : 1f;
                // Each start knot is seeded with the cost from the projected start to it, and each
                // goal knot with the cost from it to the projected goal.
                var pad = StraatRoute.Zoek(
                    new[] { (z.K1, (z.Punt - K(z.K1)).magnitude * Tarief(z.K1, z.K2)), (z.K2, (z.Punt - K(z.K2)).magnitude * Tarief(z.K1, z.K2)) },
                    new[] { (b.K1, (b.Punt - K(b.K1)).magnitude * Tarief(b.K1, b.K2)), (b.K2, (b.Punt - K(b.K2)).magnitude * Tarief(b.K1, b.K2)) },
                    Kosten,
                    k => (K(k) - b.Punt).magnitude * factor,
                    150000);
                if (pad == null) return null;
                foreach (var k in pad) uv.Add(K(k));
            }
            uv.Add(b.Punt);
            // Walking backward drops any point within 0.5 (squared 0.25) of its predecessor; index
            // 0 is never removed, so uv keeps at least one point. Example: (0,0), (0,0.4), (8,0)
            // loses (0,0.4).
            for (int i = uv.Count - 1; i > 0; i--)
                if ((uv[i] - uv[i - 1]).sqrMagnitude < 0.25f) uv.RemoveAt(i);
            // A single remaining point means start and goal nearly coincide, and Rijstrook needs
            // at least one segment.
            var route = uv.Count < 2 ? new List<Vector2> { UitRaster(uv[0]) } : Rijstrook(uv, rijden);
            // When walking, the last step may leave the sidewalk to reach naar itself, but only
            // over a short free line checked by Vrijbaan.
            if (!rijden && Vrijbaan(route[route.Count - 1], naar)) route.Add(naar);
            // Strak gets the already shifted sidewalk points, with the original van as its first
            // anchor.
            if (!rijden) route = Strak(van, route);
            return route;
        }

        /// <summary>
        /// From the current anchor, first van, it jumps to the farthest of the next 12 points that
        /// Looppad accepts and otherwise to the next point; each chosen point becomes the new
        /// anchor. Example: if Looppad(van, pad[3]) holds but pad[4..12] fail, pad[0..2] are
        /// dropped.
        /// </summary>
        List<Vector2> Strak(Vector2 van, List<Vector2> pad)
        {
            if (pad.Count < 2) return pad;
            var uit = new List<Vector2>(pad.Count);
            Vector2 b = van;
            for (int i = 0; i < pad.Count; i++)
            {
                int use = i;
                for (int j = Mathf.Min(pad.Count - 1, i + 12); j > i; j--)
                    if (Looppad(b, pad[j])) { use = j; break; }
                uit.Add(pad[use]);
                b = pad[use];
                // Setting i to the chosen index makes the loop continue right after it; at i =
                // Count-1 the inner loop is empty, so the last point is always kept.
                i = use;
            }
            return uit;
        }

        /// <summary>Een rechte looplijn van a naar b: begaanbaar, niet door een bouwveld, en buiten het blok alleen bij een kruispunt.</summary>
        bool Looppad(Vector2 a, Vector2 b)
        {
            var lengte = (b - a).magnitude;
            // Lines longer than 140 are rejected outright, which keeps the shortcuts in
            // Strak local.
            if (lengte > 140f) return false;
            // Samples every 0.8 from a; a line of near-zero length is tested once, at b.
            for (float s = 0f; s <= lengte; s += 0.8f)
            {
                var uv = Vector2.Lerp(a, b, lengte < 0.01f ? 1f : s / lengte);
                if (!Begaanbaar(uv, 0.6f, false)) return false;
                // Begaanbaar works on the world point, and the block tests below use raster
                // coordinates from NaarRaster.
                var r = NaarRaster(uv);
                int i = Mathf.FloorToInt(r.x / Cel);
                int j = Mathf.FloorToInt(r.y / Cel);
                var blok = BlokOp(i, j);
                // Inset from the inner rectangle per edge: 3.4 where the side has no road,
                // otherwise that side's sidewalk plus 0.4. Edges are 0 yMin, 1 xMax, 2 yMax, 3
                // xMin.
                float Diep(int e) => blok.Kanten[e] != Kant.Weg ? 3.4f : blok.Stoep[e] + 0.4f;
                // Outside any district, land blocks pass; elsewhere the point must be inside the
                // block's inner rectangle or near a crossing.
                if (blok.Wijk == null)
                {
                    if (!blok.Land && !Binnen(i, j).Contains(r) && !BijKruispunt(r)) return false;
                }
                else
                {
                    var binnen = Binnen(i, j);
                    // The inset rectangle is the building field, so a point inside it rejects the
                    // line; only the sidewalk band between it and Binnen is walkable.
                    if (Rect.MinMaxRect(binnen.xMin + Diep(3), binnen.yMin + Diep(0), binnen.xMax - Diep(1), binnen.yMax - Diep(2)).Contains(r)) return false;
                    // Leaving the inner rectangle means stepping onto the roadway, which is
                    // allowed only near a crossing.
                    if (!binnen.Contains(r) && !BijKruispunt(r)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether uv lies within a square around the nearest grid crossing whose half-size
        /// is half the wider road there plus 3.5. Example: widths 8 and 12 give a margin of 9.5 on
        /// both axes.
        /// </summary>
        bool BijKruispunt(Vector2 uv)
        {
            // r is the nearest vertical grid line and rij the nearest horizontal one; together
            // they name the crossing.
            var r = Mathf.RoundToInt(uv.x / Cel);
            var rij = Mathf.RoundToInt(uv.y / Cel);
            var marge = (Mathf.Max(BreedteBij(r, rij, true), BreedteBij(rij, r, false)) / 2f) + 3.5f;
            return Mathf.Abs(uv.x - r * Cel) < marge && Mathf.Abs(uv.y - rij * Cel) < marge;
        }

        /// <summary>
        /// De uitstaplijn bij het doel: alleen langs vrije ruimte.
        /// </summary>
        bool Vrijbaan(Vector2 a, Vector2 b)
        {
            var lengte = (b - a).magnitude;
            // Only lines up to 45 long are accepted, and they need clearance 1 rather than the 0.6
            // used by Looppad.
            if (lengte > 45f) return false;
            for (float s = 0f; s <= lengte; s += 0.8f)
            {
                var uv = Vector2.Lerp(a, b, lengte < 0.01f ? 1f : s / lengte);
                if (!Begaanbaar(uv, 1f, false)) return false;
            }
            // The stepped loop can stop short of b (a length of 2 samples 0, 0.8 and 1.6), so b is
            // tested separately.
            return Begaanbaar(b, 1f, false);
        }

        /// <summary>Schuift de hartlijn van de route opzij: naar de rijstrook bij rijden, naar de stoep bij lopen.</summary>
        List<Vector2> Rijstrook(List<Vector2> uv, bool rijden)
        {
            // Needs at least two points; n is the number of segments, and each array holds one
            // value per segment.
            int n = uv.Count - 1;
            var opzij = new Vector2[n];
            var afstand = new float[n];
            var richting = new Vector2[n];
            for (int s = 0; s < n; s++)
            {
                var d = uv[s + 1] - uv[s];
                // Each segment is treated as running along its dominant axis, so its side vector
                // is axis-aligned even when the segment is slightly diagonal.
                bool verticaal = Mathf.Abs(d.x) < Mathf.Abs(d.y);
                richting[s] = d.normalized;
                // The side vector points to the right of travel: moving +y gives +x, moving +x
                // gives -y.
                opzij[s] = verticaal ? new Vector2(Mathf.Sign(d.y), 0f) : new Vector2(0f, -Mathf.Sign(d.x));
                var midden = (uv[s] + uv[s + 1]) / 2f;
                // lijn is the grid line the segment runs on and rij the cell index along it; c1
                // and c2 are the cells on the lower and higher side of that line.
                int lijn = Mathf.RoundToInt((verticaal ? midden.x : midden.y) / Cel);
                int rij = Mathf.FloorToInt((verticaal ? midden.y : midden.x) / Cel);
                var c1 = verticaal ? new Vector2Int(lijn - 1, rij) : new Vector2Int(rij, lijn - 1);
                var c2 = verticaal ? new Vector2Int(lijn, rij) : new Vector2Int(rij, lijn);
                var w1 = WijkVanCel(c1.x, c1.y);
                var w2 = WijkVanCel(c2.x, c2.y);
                var profiel = Profiel(lijn, rij, verticaal);
                float breedte = profiel.Breedte;
                bool naarC2 = (verticaal ? opzij[s].x : opzij[s].y) > 0f;
                var blok = naarC2 ? c2 : c1;
                // The sidewalk is taken from the block edge that faces this line: edge 3 of c2 or
                // edge 1 of c1 on vertical lines, edge 0 of c2 or edge 2 of c1 on horizontal ones.
                float stoep = StoepBij(blok, verticaal ? (naarC2 ? 3 : 1) : (naarC2 ? 0 : 2));
                // Driving uses the centre of lane Stroken-1 from the profile; walking uses half
                // the road width plus a spot on the sidewalk. Example: width 10 and sidewalk 5
                // give 5 + min(2.5, max(1.5, 3)) = 7.5; with no district on either side the extra
                // is 1.
                float uit = rijden
                    ? profiel.Midden(profiel.Stroken - 1)
                    : breedte / 2f + (w1 != null || w2 != null ? Mathf.Min(stoep * 0.5f, Mathf.Max(1.5f, stoep - 2f)) : 1f);
                // Left-hand traffic mirrors the lane offset and the side cell along with it.
                if (rijden && Linksrijden)
                {
                    uit = -uit;
                    naarC2 = !naarC2;
                }
                var kant = naarC2 ? c2 : c1;
                // If the cell on the chosen side is neither in a district nor land, the offset
                // flips to the other side of the line.
                if (WijkVanCel(kant.x, kant.y) == null && !IsLand(kant)) uit = -uit;
                afstand[s] = uit;
            }

            // The start is shifted by the first segment's offset and the end by the last
            // segment's.
            var punten = new List<Vector2> { UitRaster(uv[0] + opzij[0] * afstand[0]) };
            for (int k = 1; k < n; k++)
            {
                // On a real turn both side vectors are added, which lands where the two offset
                // lines cross: turning from +x to +y with offset 3 gives hoek + (3, -3).
                float dot = Vector2.Dot(richting[k - 1], richting[k]);
                var hoek = uv[k];
                // Near-straight or reversing corners (|dot| above 0.7) keep the previous offset at
                // the corner. They add a second point only when the offset changes by more than
                // 0.1 or the direction reverses, which gives a step instead of a diagonal.
                if (dot > 0.7f || dot < -0.7f)
                {
                    punten.Add(UitRaster(hoek + opzij[k - 1] * afstand[k - 1]));
                    if (Mathf.Abs(afstand[k] - afstand[k - 1]) > 0.1f || dot < 0f)
                        punten.Add(UitRaster(hoek + opzij[k] * afstand[k]));
                }
                else punten.Add(UitRaster(hoek + opzij[k - 1] * afstand[k - 1] + opzij[k] * afstand[k]));
            }
            punten.Add(UitRaster(uv[n] + opzij[n - 1] * afstand[n - 1]));
            return punten;
        }

        /// <summary>
        /// De route: pijltjes naar het doel langs een dunne lijn. Het doel pulseert.
        /// </summary>
        void TekenRoute(Bouwer b)
        {
            // Nothing is drawn without a route or once every point has been passed; drawing starts
            // at _pos and follows the points from _routeIdx.
            if (_route == null || _routeIdx >= _route.Count) return;
            // Sizes scale with zoom: z = _zoomNu / 55, clamped to 0.6..4, so a _zoomNu of 110
            // spaces arrows 6.8 apart.
            float z = Mathf.Clamp(_zoomNu / 55f, 0.6f, 4f);
            float lengte = 3.4f * z;
            float hoogte = 0.9f * z;
            float onzichtbaar = 0.22f * z;
            var grijs = Alfa(Grens, 0.22f);
            var kleur = Alfa(Grens, 0.9f);
            // fase is the distance along the route to the first arrow; it grows with time and
            // wraps at the spacing, so the arrows seem to move toward the goal.
            float fase = Time.time * 5f * z % lengte;

            // volgt is the route length already covered; fase is measured against it, so arrow
            // spacing carries on across corners.
            float volgt = 0f;
            var a = _pos;
            int getekend = 0;
            // At most 500 arrows are drawn in total, and both loops check this cap.
            for (int i = _routeIdx; i < _route.Count && getekend < 500; i++)
            {
                var d = _route[i] - a;
                var len = d.magnitude;
                // Zero-length steps are skipped without moving a.
                if (len < 0.01f) continue;
                var rij = d / len;
                Doos(b, (a + _route[i]) / 2f, rij, len / 2f, onzichtbaar * 0.5f, grijs, 0f);

                while (fase <= volgt + len && getekend < 500)
                {
                    Pijltje(b, a + rij * (fase - volgt), rij, hoogte, onzichtbaar, kleur);
                    fase += lengte;
                    getekend++;
                }
                volgt += len;
                a = _route[i];
            }

            var doel = _route[_route.Count - 1];
            // kloppend swings between 0 and 1, and the outer ring grows by up to 0.7 * z while its
            // alpha drops from 0.95 to 0.45.
            var kloppend = 0.5f + 0.5f * Mathf.Sin(Time.time * 3f);
            b.Gloed(doel, 8f * z, Alfa(Grens, 0.3f), 14);
            b.Ring(doel, (1.6f + kloppend * 0.7f) * z, (1.95f + kloppend * 0.7f) * z, Alfa(Grens, 0.95f - kloppend * 0.5f), 24);
            b.Ring(doel, 0.85f * z, 1.1f * z, Alfa(Grens, 0.95f), 24);
            b.Schijf(doel, 0.42f * z, Hex("e3c27a"), 10);
        }

        /// <summary>
        /// Draws a chevron as two strokes from the tip, half lang ahead of pos, to back points half
        /// lang behind and 0.55 * lang to either side. Example: lang 0.9 puts the tip 0.45 ahead
        /// and the back points 0.495 out.
        /// </summary>
        static void Pijltje(Bouwer b, Vector2 pos, Vector2 d, float lang, float dik, Color kleur)
        {
            var z = new Vector2(-d.y, d.x);
            var punt = pos + d * (lang * 0.5f);
            // zij takes the values 1 and -1, one per stroke.
            for (float zij = 1; zij >= -1; zij -= 2f)
            {
                var achter = pos - d * (lang * 0.5f) + z * (zij * lang * 0.55f);
                var spits = punt - achter;
                float halv = spits.magnitude;
                Doos(b, (punt + achter) / 2f, spits / halv, halv / 2f, dik / 2f, kleur, 0f);
            }
        }

        // ------------------------------------------------------------------ foto's

        /// <summary>Met "-fotos [map]" op de opdrachtregel worden eenmalig foto's van de wijken en de route gemaakt.</summary>
        void Fotos()
        {
            // Each call goes as far as the current state allows: reading arguments, then district
            // photos, then the tour; the flags keep each step to a single run.
            if (_fotosGemaakt) return;
            if (!_fotomapGelezen)
            {
                _fotomapGelezen = true;
                var args = System.Environment.GetCommandLineArgs();
                // IndexOf returns -1 for a missing flag, so Max picks whichever flag is present.
                int i = System.Math.Max(System.Array.IndexOf(args, "-fotos"), System.Array.IndexOf(args, "-kaartfoto"));
                // "-fotos" or "-kaartfoto" with no following argument falls back to the folder
                // "fotos". The arguments are read only once.
                if (i >= 0) _fotomap = i + 1 < args.Length ? args[i + 1] : "fotos";
            }
            if (_fotomap == null || !InBeeld) return;
            if (!_wijkFotosGemaakt)
            {
                _wijkFotosGemaakt = true;
                WijkFotos(_fotomap);
            }
            // The tour starts only when FotosStart holds and Beeld spans nearly the full screen
            // width with a positive y.
            if (!FotosStart || Beeld.width < Screen.width - 2 || Beeld.y <= 0f) return;
            _fotosGemaakt = true;
            StartCoroutine(FotoTour(_fotomap));
        }

        void WijkFotos(string map)
        {
            var specs = new (string tag, string[] spec)[]
            {
                ("centrum", new[] { "uitgaanscentrum", "rosse_buurt", "handelswijk" }),
                ("industrie", new[] { "industrieterrein", "havenkwartier" }),
                ("villa", new[] { "villawijk" }),
                ("financieel", new[] { "financieel_district" }),
                ("krotten", new[] { "krottenwijk" }),
            };
            // Position, camera and zoom are saved here and restored after the photos.
            var pos = _pos;
            var cam = _camVorig;
            var zoom = _zoomNu;
            var gehad = new HashSet<string>();
            Directory.CreateDirectory(map);
            // For each tag, the first district of the current place with a matching specialty that
            // has not yet been photographed is used; a tag without one produces no file.
            foreach (var (tag, spec) in specs)
            {
                var vind = _wijken.Find(x => x.Plaats.Id == PlaatsId && System.Array.IndexOf(spec, x.Wijk.specialiteit) >= 0 && !gehad.Contains(x.Wijk.id));
                if (vind == null) continue;
                gehad.Add(vind.Wijk.id);
                _pos = VrijePlekBij(vind.Midden);
                ZetCamera(_pos, 75f);
                // Chunks and TekenDynamisch refresh the scene at the new camera before the
                // capture.
                Chunks();
                TekenDynamisch();

                CameraFoto(Path.Combine(map, "zz-0-" + tag + ".png"));
            }
            _pos = pos; ZetCamera(cam, zoom); Chunks();
        }

        // ------------------------------------------------------------------ navigatie / kruispunten

        static int Vloer(int a, int b) => a < 0 ? -((-a + b - 1) / b) : a / b;

        /// <summary>
        /// Results are cached per cell in _celBeeld, including the default value for cells outside
        /// any district.
        /// </summary>
        CelBeeld CelBeeldVan(int i, int j)
        {
            var sleutel = new Vector2Int(i, j);
            if (_celBeeld.TryGetValue(sleutel, out var gevonden)) return gevonden;

            var cb = new CelBeeld();
            var wijk = WijkVanCel(i, j);
            var plaats = wijk?.Plaats;
            if (wijk != null && plaats != null)
            {
                cb.Type = plaats.Type;
                cb.Grootte = plaats.Grootte;
                var punt = UitRaster(new Vector2((i + 0.5f) * Cel, (j + 0.5f) * Cel));
                var afstand = (punt - plaats.Midden).magnitude;
                // Ligging is the distance from the place centre divided by at least 200: 300 away
                // with Straal 150 gives 1.5.
                cb.Ligging = afstand / Mathf.Max(200f, plaats.Straal);
                cb.Om = plaats.OmgevingVan(wijk.Wijk);
                var neigh = wijk.Wijk.specialiteit ?? "";
                cb.Raster = cb.Om?.straat?.raster ?? (plaats.Type == Stadstype.Amerikaans ? "strak" : "organisch");
                var water = cb.Om?.water?.soort ?? "";
                cb.Gracht = water == "gracht";
                cb.Kade = water == "kade" || neigh == "havenkwartier";
                cb.Heuvel = cb.Om?.straat?.heuvel ?? 0f;
                // A welvaart of zero or less is passed as 1.
                cb.Hoogte = StraatStadsbeeld.Hoogte(plaats.Type, plaats.Grootte, wijk.Wijk.welvaart <= 0f ? 1f : wijk.Wijk.welvaart, cb.Ligging);
                var vd = cb.Om?.verdiepingen;
                if (vd != null && vd.Length >= 2)
                {
                    // Floor count blends from vd[1] at the centre toward vd[0] farther out (weight
                    // exp(-2.5 * Ligging)), times 3.2 per floor, then averaged with the computed
                    // height. Example: Ligging 0.4 and vd {2, 6} give about 3.47 floors, or 11.1.
                    var echt = Mathf.Lerp(vd[0], vd[1], Mathf.Exp(-cb.Ligging * 2.5f)) * 3.2f;
                    cb.Hoogte = Mathf.Lerp(cb.Hoogte, echt, 0.5f);
                }
                cb.Dicht = StraatStadsbeeld.Dichtheid(plaats.Type, plaats.Grootte, cb.Ligging);
                cb.Landelijk = plaats.Type == Stadstype.Amerikaans && cb.Ligging > 1.08f;
                var rc = NaarRaster(plaats.Midden);
                // Hart marks the cell that contains the place centre.
                cb.Hart = Mathf.FloorToInt(rc.x / Cel) == i && Mathf.FloorToInt(rc.y / Cel) == j;
            }
            _celBeeld[sleutel] = cb;
            return cb;
        }
        /// <summary>
        /// Border kind of one grid-line segment, cached in _seg; the key puts lijn above bit 33,
        /// rij in bits 1 to 31 and the orientation in bit 0.
        /// </summary>
        Kant SegKant(int lijn, int rij, bool verticaal)
        {
            var sleutel = ((long)lijn << 33) ^ ((long)(rij & 0x7FFFFFFF) << 1) ^ (verticaal ? 1L : 0L);
            if (_seg.TryGetValue(sleutel, out var gevonden)) return gevonden;

            var kant = Kant.Weg;
            var c1 = verticaal ? new Vector2Int(lijn - 1, rij) : new Vector2Int(rij, lijn - 1);
            var c2 = verticaal ? new Vector2Int(lijn, rij) : new Vector2Int(rij, lijn);
            var w1 = WijkVanCel(c1.x, c1.y);
            var w2 = WijkVanCel(c2.x, c2.y);

            // GrootKant takes precedence; otherwise only segments between two district cells and
            // off every fifth line can lose their street. The double modulo keeps the remainder
            // non-negative for negative lines.
            if (GrootKant(c1, c2, out var groot)) kant = groot;
            else if (w1 != null && w2 != null && (lijn % 5 + 5) % 5 != 0)
            {
                // Vloer rounds toward minus infinity, so rij -3 gives gh -1 and h 2, and groups of
                // five cells stay aligned for negative rows.
                int gh = Vloer(rij, 5);
                var h = rij - gh * 5;
                var li = gh * 5 + 2;
                // The reference cell sits in the middle row li of the five-cell group, first on
                // the c2 side, then the c1 side, then c2 itself, so the whole group shares one
                // strook choice.
                var z = verticaal ? new Vector2Int(lijn, li) : new Vector2Int(li, lijn);
                if (WijkVanCel(z.x, z.y) == null)
                    z = verticaal ? new Vector2Int(lijn - 1, li) : new Vector2Int(li, lijn - 1);
                if (WijkVanCel(z.x, z.y) == null) z = c2;
                var cb = CelBeeldVan(z.x, z.y);

                var neigh = WijkVanCel(z.x, z.y)?.Wijk.specialiteit ?? "";
                var strook = StraatStadsbeeld.KiesStrook(cb.Type, cb.Raster, cb.Gracht, cb.Ligging, neigh,
                    Hash(_seed ^ 24301, lijn * 2 + (verticaal ? 1 : 0), gh), out var wij);
                // IsStraat gets the position h within the group of five and decides, from strook
                // and wij, whether this part is a street.
                if (StraatStadsbeeld.IsStraat(strook, wij, h, 5)) kant = Kant.Weg;
                else if (strook == StraatStadsbeeld.Strook.Gracht) kant = Kant.Gracht;
                else
                {
                    var cb1 = CelBeeldVan(c1.x, c1.y);
                    // Otherwise ZonderStraat picks the kind from c1's city type, the smaller
                    // Ligging of the two cells and a hash per row.
                    kant = StraatStadsbeeld.ZonderStraat(cb1.Type, Mathf.Min(cb1.Ligging, CelBeeldVan(c2.x, c2.y).Ligging), Hash(_seed ^ 360169, lijn * 2 + (verticaal ? 1 : 0), rij));
                }
            }

            _seg[sleutel] = kant;
            return kant;
        }
        /// <summary>
        /// Road cross-section of one line segment, cached in _profiel under the same key layout as
        /// SegKant.
        /// </summary>
        Wegprofiel Profiel(int lijn, int rij, bool verticaal)
        {
            var sleutel = ((long)lijn << 33) ^ ((long)(rij & 0x7FFFFFFF) << 1) ^ (verticaal ? 1L : 0L);
            if (_profiel.TryGetValue(sleutel, out var gevonden)) return gevonden;

            var c1 = verticaal ? new Vector2Int(lijn - 1, rij) : new Vector2Int(rij, lijn - 1);
            var c2 = verticaal ? new Vector2Int(lijn, rij) : new Vector2Int(rij, lijn);
            var w1 = WijkVanCel(c1.x, c1.y);
            var w2 = WijkVanCel(c2.x, c2.y);
            Wegprofiel profiel;
            // Outside districts the country-road profile from _land is used if present, otherwise
            // Weg. Off every fifth line an ordinary street is used; on it, an avenue sized by the
            // larger adjacent place, or a main road when LaanStroken gives 0.
            if (w1 == null && w2 == null) profiel = StraatWeg.Gewoon(_land?.provinciale_weg ?? Weg);
            else if ((lijn % 5 + 5) % 5 != 0) profiel = StraatWeg.Gewoon(Weg);
            else
            {
                var laan = StraatWeg.LaanStroken(Mathf.Max(w1?.Plaats?.Grootte ?? 0, w2?.Plaats?.Grootte ?? 0));
                profiel = laan > 0 ? StraatWeg.Laan(laan) : StraatWeg.Hoofd(Hoofdweg);
            }
            _profiel[sleutel] = profiel;
            return profiel;
        }

        float Breedte(int lijn, int rij, bool verticaal) => Profiel(lijn, rij, verticaal).Breedte;

        /// <summary>De brede kant van het kruispunt geldt de hele aansluiting, anders snijdt de straat af.</summary>
        float BreedteBij(int lijn, int knoop, bool verticaal) =>
            Mathf.Max(Breedte(lijn, knoop - 1, verticaal), Breedte(lijn, knoop, verticaal));

        /// <summary>Het wegprofiel aan kant <paramref name="e"/> van cel (i, j).</summary>
        Wegprofiel ProfielVan(int i, int j, int e)
        {
            // Edge e of cell (i, j): 0 is horizontal line j, 1 vertical line i+1, 2 horizontal
            // line j+1, 3 vertical line i; on horizontal lines the column i is the position along
            // the line.
            return e switch { 0 => Profiel(j, i, false), 1 => Profiel(i + 1, j, true), 2 => Profiel(j + 1, i, false), _ => Profiel(i, j, true) };
        }

        float StoepVan(int i, int j, int e, CelBeeld cb, bool favela) => StraatWeg.Stoep(cb.Grootte, cb.Ligging, ProfielVan(i, j, e).Laan, cb.Landelijk, favela);

        /// <summary>Stoepbreedte aan kant <paramref name="e"/> van blok <paramref name="c"/>.</summary>
        float StoepBij(Vector2Int c, int e)
        {
            // A built block with a district keeps its stored sidewalk widths; otherwise a district
            // cell computes one, and any other cell gets 3.
            if (_blokken.TryGetValue(c, out var b) && b.Wijk != null) return b.Stoep[e];
            if (WijkVanCel(c.x, c.y) != null) return StoepVan(c.x, c.y, e, CelBeeldVan(c.x, c.y), false);
            return 3f;
        }

        Kant KantVan(int i, int j, int e)
        {
            // Uses the same edge-to-line mapping as ProfielVan and LijnVan.
            return e switch { 0 => SegKant(j, i, false), 1 => SegKant(i + 1, j, true), 2 => SegKant(j + 1, i, false), _ => SegKant(i, j, true) };
        }

        static int LijnVan(int i, int j, int e) => e switch { 0 => j, 1 => i + 1, 2 => j + 1, _ => i };

        /// <summary>
        /// Starts from the cell's square and pulls in only the road sides, by half the road width;
        /// other sides keep the cell edge. Example: a road 10 wide on edge 3 raises xMin by 5.
        /// </summary>
        Rect BerekenBinnen(int i, int j)
        {
            float xMin = i * Cel, yMin = j * Cel, xMax = (i + 1) * Cel, yMax = (j + 1) * Cel;
            if (KantVan(i, j, 3) == Kant.Weg) xMin += Breedte(i, j, true) / 2f;
            if (KantVan(i, j, 1) == Kant.Weg) xMax -= Breedte(i + 1, j, true) / 2f;
            if (KantVan(i, j, 0) == Kant.Weg) yMin += Breedte(j, i, false) / 2f;
            if (KantVan(i, j, 2) == Kant.Weg) yMax -= Breedte(j + 1, i, false) / 2f;
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Building field inside binnen: road sides are inset by the sidewalk, and other sides by
        /// StraatStadsbeeld.Inzet for their kind.
        /// </summary>
        Rect VeldVan(Rect binnen, Kant[] kanten, float[] stoep)
        {
            float bij(int e) => kanten[e] != Kant.Weg ? StraatStadsbeeld.Inzet(kanten[e]) : stoep[e];
            return Rect.MinMaxRect(binnen.xMin + bij(3), binnen.yMin + bij(0), binnen.xMax - bij(1), binnen.yMax - bij(2));
        }
    }
}
