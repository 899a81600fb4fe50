/*
 * Draws the street map's decoration geometry into Bouwer builders: lane markings and crosswalks
 * per grid cell, district borders, street and park lamps, park paths, water, cast shadows, window
 * glow, pitched and flat roofs, and shop signs. Most inputs are grid points, which UitRaster maps
 * to draw points. For a rotated plot, G and GN map them instead. ZetDraai stores a plot's centre,
 * cosine and sine in _gm, _gc and _gs, and its shown callers pair it with GeenDraai afterwards.
 * Dak, SchuinDak, PlatDak and Bord-free helpers using G rely on the caller having set that
 * rotation. Glows take their height from the builder's Z, so several methods save Z, change it and
 * restore it, while SchuinDak leaves Z just above its ridge.
 */
#pragma warning disable CS0649
using System;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Straat {
    public sealed partial class Straatwereld : MonoBehaviour {

        // ---------------------------------------------------------------
        // DE KAART
        // ---------------------------------------------------------------

        private void Markering(Bouwer b, Bouwer boven, int i, int j, System.Random r) {
            // Handles the vertical segment on grid line x = i between rows j and j + 1, drawn only
            // when SegKant gives 0. Its ends are pulled back by half the crossing street's width
            // where a cross street meets, so markings stop at the crossing. Example: if Cel were
            // 100 and j = 2 with 12-wide cross streets at both ends, then a = 206 and c = 294.
            if (SegKant(i, j, true)   == 0) {
                float a = j * Cel + (DwarsStraat(new Vector2Int(i,     j), true)  ? BreedteBij(j, i, false) / 2f : 0);
                float c = (j + 1) * Cel - (DwarsStraat(new Vector2Int(i, j + 1), true)  ? BreedteBij(j + 1, i, false) / 2f : 0);
                Wegprofiel wgp = Profiel(i, j, true);
                // A boulevard profile gets a median through Laanberm. Otherwise plain lines are
                // drawn, and every fifth grid line counts as a main road; the double modulo keeps
                // negative indices working.
                if (wgp.Laan) Laanberm(b, boven, true, i * Cel, a, c, wgp, r);
                else          Lijnstuk(b, true, i * Cel, a, c, (i % 5 + 5) % 5 == 0, wgp);
            }
            // Same for the horizontal segment on grid line y = j between columns i and i + 1.
            // SegKant and Profiel take the line index first, then the position along it.
            if (SegKant(j, i, false) == 0) {
                float e = i * Cel + (DwarsStraat(new Vector2Int(i, j),     false) ? BreedteBij(i, j, true)  / 2f : 0);
                float f = (i + 1) * Cel - (DwarsStraat(new Vector2Int(i + 1, j), false) ? BreedteBij(i + 1, j, true)  / 2f : 0);
                Wegprofiel wgp = Profiel(j, i, false);
                if (wgp.Laan) Laanberm(b, boven, false, j * Cel, e, f, wgp, r);
                else          Lijnstuk(b, false, j * Cel, e, f, (j % 5 + 5) % 5 == 0, wgp);
            }
            // Crosswalks are drawn only where both grid lines are multiples of 5, that is where
            // two main roads cross.
            if (i % 5 == 0 && j % 5 == 0) Zebrapaden(b, i, j);
        }
        /// <summary>
        /// Paints markings along one segment from a0 to a1 on line pos. R turns (across, along)
        /// offsets into a rect, so the same offsets serve vertical and horizontal roads.
        /// </summary>
        private void Lijnstuk(Bouwer b, bool verticaal, float pos, float a0, float a1, bool hoofd, in Wegprofiel w) {
            Rect R(float dwars0, float dwars1, float l0, float l1) =>
                verticaal ? Rect.MinMaxRect(pos + dwars0, l0, pos + dwars1, l1)
                          : Rect.MinMaxRect(l0, pos + dwars0, l1, pos + dwars1);

            float w0 = w.Breedte;
            // Segments under 4 long get no marking at all.
            if (a1 - a0 < 4f) return;

            // Main road: a double centre line of two 0.18-wide stripes, 0.24 to 0.42 either side
            // of the axis, inset 4.5 from each end.
            if (hoofd) {
                Rechthoek(b, R(-0.42f, -0.24f, a0 + 4.5f, a1 - 4.5f), Streep);
                Rechthoek(b, R( 0.24f,  0.42f, a0 + 4.5f, a1 - 4.5f), Streep);

                // With Stroken lanes per side there are Stroken - 1 dividers per side, the k-th at
                // Berm/2 + k*StrookBreed from the axis, dashed 3 long every 9. Example: Berm 2,
                // StrookBreed 3.5 and Stroken 2 give one divider at 4.5 on each side.
                for (int stk = 1; stk < w.Stroken; stk++) {
                    float gemiddelde = w.Berm / 2f + stk * w.StrookBreed;
                    for (float s = a0 + 5f; s + 3f < a1 - 4.5f; s += 9f) {
                        Rechthoek(b, R(-gemiddelde - 0.08f, -gemiddelde + 0.08f, s, s + 3f), Streepje);
                        Rechthoek(b, R( gemiddelde - 0.08f,  gemiddelde + 0.08f, s, s + 3f), Streepje);
                    }
                }
                // An edge line sits just past the outermost lane, only when Kant exceeds 0.8.
                if (w.Kant > 0.8f) {
                    float rand = w.Berm / 2f + w.Stroken * w.StrookBreed;
                    Rechthoek(b, R(-rand - 0.06f, -rand + 0.06f, a0 + 4.5f, a1 - 4.5f), Streepje);
                    Rechthoek(b, R( rand - 0.06f,  rand + 0.06f, a0 + 4.5f, a1 - 4.5f), Streepje);
                }
                // Stop bars span one half of the road near each end: the positive side at the
                // start and the negative side at the end. Each runs from 0.5 off the axis to 0.5
                // short of the road edge.
                Rechthoek(b, R( 0.50f, w0 / 2f - 0.5f, a0 + 4.6f, a0 + 5.1f), Streepje);
                Rechthoek(b, R(-w0 / 2f + 0.5f, -0.50f, a1 - 5.1f, a1 - 4.6f), Streepje);
            } else {
                // Minor road: a single dashed centre line, dashes 2.4 long every 6, starting 3 in
                // and ending at least 2 before the end.
                for (float s = a0 + 3f; s + 2.4f < a1 - 2f; s += 6f)
                    Rechthoek(b, R(-0.08f, 0.08f, s, s + 2.4f), Streepje);
            }
        }
        /// <summary>
        /// Draws four crosswalks around the crossing at grid point (i, j); s = 1 and -1 pick the
        /// side. Each side gets one band across the vertical road beyond the horizontal road's
        /// edge, and one across the horizontal road beyond the vertical road's edge. Each band is 3
        /// deep, starts 0.6 past the crossed road's half width, and is filled with 0.55-wide
        /// stripes at a 1.1 pitch.
        /// </summary>
        private void Zebrapaden(Bouwer b, int i, int j) {
            float cx = i * Cel, cy = j * Cel;
            float dwers = BreedteBij(i, j, true), langs = BreedteBij(j, i, false);
            foreach (float s in new[] { 1f, -1f }) {
                // When s is -1, u1 lies below u0, so Min and Max below keep the rect ordered.
                float u0 = cy + s * (langs / 2f + 0.6f), u1 = cy + s * (langs / 2f + 3.6f);
                for (float x = cx - dwers / 2f + 0.7f; x + 0.5f < cx + dwers / 2f - 0.5f; x += 1.1f)
                    Rechthoek(b, Rect.MinMaxRect(x, Mathf.Min(u0, u1), x + 0.55f, Mathf.Max(u0, u1)), Zebra);
                float v0 = cx + s * (dwers / 2f + 0.6f), v1 = cx + s * (dwers / 2f + 3.6f);
                for (float y = cy - langs / 2f + 0.7f; y + 0.5f < cy + langs / 2f - 0.5f; y += 1.1f)
                    Rechthoek(b, Rect.MinMaxRect(Mathf.Min(v0, v1), y, Mathf.Max(v0, v1), y + 0.55f), Zebra);
            }
        }
        /// <summary>
        /// Dashes a district border along the cell's left edge (x = i) and bottom edge (y = j) when
        /// the neighbouring block has a different, non-null district. Checking only these two sides
        /// draws each shared edge once, from the cell right of or above it. Dashes are 2.2 long
        /// every 4 and 0.6 wide, at 32% alpha of Grens.
        /// </summary>
        private void Wijkgrenzen(Bouwer b, Blok blok, int i, int j) {
            UnityEngine.Color w = Alfa(Grens, 0.32f);
            WijkVlak l = BlokOp(i - 1, j).Wijk;
            if (l != null && l != blok.Wijk) for (float y = j * Cel; y < (j + 1) * Cel; y += 4f)
                Rechthoek(b, Rect.MinMaxRect(i * Cel - 0.3f, y, i * Cel + 0.3f, y + 2.2f), w);
            WijkVlak o = BlokOp(i, j - 1).Wijk;
            if (o != null && o != blok.Wijk) for (float x = i * Cel; x < (i + 1) * Cel; x += 4f)
                Rechthoek(b, Rect.MinMaxRect(x, j * Cel - 0.3f, x + 2.2f, j * Cel + 0.3f), w);
        }
        /// <summary>
        /// Places lamps along the block's open sides, along boulevards through LaanLantaarns, and
        /// for parks along the central paths. blok.Wijk must be non-null. Colour follows the
        /// district speciality. The skip chance is 0.5 for slums or welfare below 0.8, 0.2 below
        /// 0.95, otherwise 0, and rural blocks raise it to at least 0.6.
        /// </summary>
        private void Lantaarns(Bouwer licht, Bouwer boven, Blok blok, int i, int j, System.Random r, bool park, Rect veld) {
            WijkVorm wijk = blok.Wijk.Wijk;
            UnityEngine.Color kleur = wijk.specialiteit is "industrieterrein" or "havenkwartier" ? Natrium
                : wijk.specialiteit == "financieel_district" ? Koel : Lamp;
            double overslaan = wijk.specialiteit == "krottenwijk" || wijk.welvaart < 0.8f ? 0.5
                             : wijk.welvaart < 0.95f ? 0.2 : 0;

            // Lamps stand every 22 on main roads and every 30 elsewhere, starting 3 in plus fase
            // times the spacing, so opposite sides with phase 0 and 0.5 alternate. Example: a0 =
            // 0, spacing 30 and fase 0.5 give lamps at 18, 48, 78 and so on. Each candidate
            // position draws one random number even when skipped.
            void Zijde(bool verticaal, float dwars, float a0, float a1, int lijn, float fase) {
                bool hoofd = lijn % 5 == 0;
                float h = hoofd ? 22f : 30f, hc = hoofd ? 14f : 12f;
                for (float l = a0 + 3f + h * fase; l < a1 - 3f; l += h) {
                    if (r.NextDouble() < overslaan) continue;
                    Vector2 voetje = verticaal ? W(dwars, l) : W(l, dwars);
                    licht.Gloed(voetje, hc, Alfa(kleur, 0.40f), 12);
                    Lantaarnpaal(boven, voetje, 5.5f, 0.38f, 1.7f);
                }
            }
            // The park lamp is skipped when the point lies inside Krimp(t.R, -1f) of any plot with
            // Soort 2.
            void Parklamp(Vector2 uv) {
                foreach (Kavel t in blok.Kavels) if (t.Soort == 2 && Krimp(t.R, -1f).Contains(uv)) return;
                Vector2 voetje = UitRaster(uv);
                licht.Gloed(voetje, 7f, Alfa(Lamp, 0.26f), 12);
                Lantaarnpaal(boven, voetje, 3.6f, 0.3f, 1.2f);
            }
            Rect d = blok.Binnen;
            // This runs after the local functions are declared but before they are called, and
            // Zijde reads the captured variable, so it sees the raised value.
            if (blok.Landelijk) overslaan = Mathf.Max((float)overslaan, 0.6f);
            // Judging by the Binnen edge each uses, Kanten index 0 is the bottom side, 2 the top,
            // 3 the left and 1 the right. A side with value 0 gets lamps 0.9 inside that edge, and
            // the grid line passed decides main-road spacing.
            if (blok.Kanten[0] == 0) Zijde(false, d.yMin + 0.9f, d.xMin, d.xMax, j, 0.0f);
            if (blok.Kanten[2] == 0) Zijde(false, d.yMax - 0.9f, d.xMin, d.xMax, j + 1, 0.5f);
            if (blok.Kanten[3] == 0) Zijde(true,  d.xMin + 0.9f, d.yMin, d.yMax, i, 0.0f);
            if (blok.Kanten[1] == 0) Zijde(true,  d.xMax - 0.9f, d.yMin, d.yMax, i + 1, 0.5f);
            LaanLantaarns(licht, boven, blok, r, kleur, overslaan);
            // Park lamps stand every 18 along the two paths from ParkPaden, offset 2 from each
            // path's centre line. That puts the post 0.8 beyond the 2.4-wide path.
            if (!park) return;
            Vector2 c = veld.center;
            for (float x = veld.xMin + 9f; x < veld.xMax - 6f; x += 18f) Parklamp(new Vector2(x, c.y + 2f));
            for (float y = veld.yMin + 9f; y < veld.yMax - 6f; y += 18f) Parklamp(new Vector2(c.x + 2f, y));
        }
        /// <summary>
        /// Draws two crossing 2.4-wide paths through the field's centre, each spanning the field
        /// fully.
        /// </summary>
        private void ParkPaden(Bouwer b, Rect veld) {
            Vector2 c = veld.center;
            Rechthoek(b, Rect.MinMaxRect(veld.xMin, c.y - 1.2f, veld.xMax, c.y + 1.2f), Pad);
            Rechthoek(b, Rect.MinMaxRect(c.x - 1.2f, veld.yMin, c.x + 1.2f, veld.yMax), Pad);
        }
        /// <summary>
        /// Small areas (under 70 square units and wider than 2.6 both ways) become a lit pond: a
        /// stone rim, a pool inset 0.45, and a glow of 0.9 times the longer side. Larger areas
        /// become a bank with water inset by min(1.1, 18% of the short side), plus a darker core 3
        /// further in when it fits. Example: 20 by 30 gives inset min(1.1, 3.6) = 1.1.
        /// </summary>
        private void Watervlak(Bouwer grond, Bouwer licht, Rect r) {
            if (r.width * r.height < 70f && r.width > 2.6f && r.height > 2.6f) {
                Rechthoek(grond, r, Hex("4a463e"));
                Rect vijver = In(r, 0.45f);
                Rechthoek(grond, vijver, Hex("0f5664"));
                licht.Gloed(UitRaster(r.center), Mathf.Max(r.width, r.height) * 0.9f, new UnityEngine.Color(0.35f, 0.85f, 0.95f, 0.3f), 10);
                return;
            }
            float verlaag = Mathf.Min(1.1f, Mathf.Min(r.width, r.height) * 0.18f);
            Rechthoek(grond, r, Oever);
            // If the area is too small for the inset, only the bank colour is drawn.
            if (!Past(r, verlaag)) return;
            Rect binnen = In(r, verlaag);
            Rechthoek(grond, binnen, Water);
            if (Past(binnen, 3f)) Rechthoek(grond, In(binnen, 3f), Hex("0d1e2c")); // binnenwater donkerder
        }
        /// <summary>
        /// The shadow height adds 60% of the raised base Voet to the building height, so raised
        /// buildings throw longer shadows.
        /// </summary>
        private void Slagschaduw(Bouwer b, Kavel k) {
            ZetDraai(k);
            Slagschaduw(b, k.R, k.Hoogte + k.Voet * 0.6f);
            GeenDraai();
        }
        /// <summary>
        /// The shadow scale is 0.45 per unit of height plus 1.5, capped at 22. Height 20 gives
        /// 10.5, and heights from about 45.6 up hit the cap. Only edges whose outward normal has a
        /// positive dot with the grid-space shadow direction are extruded, so at most two edges
        /// qualify. Each becomes a quad fading from alpha 0.5 at the base to 0.04 at the far end.
        /// </summary>
        private void Slagschaduw(Bouwer b, Rect r, float hoogte) {
            Vector2 raster = NaarRaster(SchaduwWereld) * Mathf.Min(hoogte * 0.45f + 1.5f, 22);
            UnityEngine.Color o = new UnityEngine.Color(0f, 0f, 0f, 0.5f), t = new UnityEngine.Color(0f, 0f, 0f, 0.04f);
            Vector2[] c = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMax, r.yMax), new Vector2(r.xMin, r.yMax) };
            Vector2[] buiten = { Vector2.down, Vector2.right, Vector2.up, Vector2.left };
            for (int e = 0; e < 4; e++) {
                if (Vector2.Dot(buiten[e], raster) <= 0) continue;
                Vector2 a = c[e], d = c[(e + 1) % 4];
                Vector2 v = UitRaster(raster);
                b.Quad(G(a), G(d), G(d) + v, G(a) + v, o, o, t, t);
            }
        }
        /// <summary>
        /// Plots whose base Voet is above 1.5, or whose Vorm is 5, get no window light.
        /// </summary>
        private void Raamlicht(Bouwer b, Kavel k, System.Random rng, double kans) {
            if (k.Voet > 1.5f || k.Vorm == 5) return;
            ZetDraai(k);
            Raamlicht(b, k.R, rng, kans, k.Verberg);
            GeenDraai();
        }
        /// <summary>
        /// Spills light outward from each side not masked in verberg, where bit e hides side e in
        /// Hoek order: bottom, right, top, left. Each side is split into panes of about 4.5, at
        /// least one. Each pane lights with probability kans, and 12% of lit panes use the TV
        /// colour. The light covers the middle 64% of the pane and reaches 3.8 out, fading to
        /// transparent. Example: a 10-long side gives round(2.22) = 2 panes of 5.
        /// </summary>
        private void Raamlicht(Bouwer b, Rect r, System.Random rng, double kans, byte verberg = 0) {
            // At low quality the method returns before drawing any random numbers, so the rng
            // sequence differs between quality settings.
            if (!StraatKwaliteit.KleineGloed) return;
            Vector2[] c = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMin), new Vector2(r.xMax, r.yMax), new Vector2(r.xMin, r.yMax) };
            Vector2[] buiten = { Vector2.down, Vector2.right, Vector2.up, Vector2.left };
            for (int e = 0; e < 4; e++) {
                if ((verberg & 1 << e) != 0) continue;
                Vector2 a = c[e], d = c[(e + 1) % 4];
                float zijde = (d - a).magnitude;
                int vakken = Mathf.Max(1, Mathf.RoundToInt(zijde / 4.5f));
                Vector2 stap = (d - a) / vakken, naBuiten = buiten[e] * 3.8f;
                for (int s = 0; s < vakken; s++) {
                    if (rng.NextDouble() >= kans) continue;
                    UnityEngine.Color binnen = rng.NextDouble() < 0.12 ? Alfa(Tv, 0.11f) : Alfa(Raam, 0.14f);
                    UnityEngine.Color buitenkleur = Alfa(binnen, 0);
                    Vector2 van = a + stap * (s + 0.18f), naar = a + stap * (s + 0.82f);
                    b.Quad(G(van), G(naar), G(naar + naBuiten), G(van + naBuiten), binnen, binnen, buitenkleur, buitenkleur);
                }
            }
        }
        /// <summary>
        /// The shade is 0.8 plus 0.42 times the world normal's dot with Maan. For unit vectors it
        /// ranges from 0.38 facing away to 1.22 facing the moon.
        /// </summary>
        private float Licht(Vector2 normaalUv) => 0.8f + 0.42f * Vector2.Dot(UitRaster(normaalUv), Maan);

        // Een gedraaid kavel draait om het midden van zijn rechthoek, Draai graden tegen de klok in.
        private void ZetDraai(in Kavel k) {
            _gm = k.R.center;
            _gc = Mathf.Cos(k.Draai * Mathf.Deg2Rad);
            _gs = Mathf.Sin(k.Draai * Mathf.Deg2Rad);
        }
        /// <summary>
        /// Only the rotation is reset to identity; _gm keeps the last centre, which G still uses as
        /// its pivot.
        /// </summary>
        private void GeenDraai() { _gc = 1f; _gs = 0f; }
        /// Een rasterpunt door de draaiing van het kavel naar het tekenpunt.
        private Vector2 G(Vector2 p) => UitRaster(_gm) + GN(p - _gm);
        /// Een rastervector (normaal) door de draaiing naar wereldmeters.
        private Vector2 GN(Vector2 n) => UitRaster(new Vector2(n.x * _gc - n.y * _gs, n.x * _gs + n.y * _gc));
        /// <summary>
        /// Rotates the grid normal into world, maps it back to grid, then shades it, so faces of
        /// rotated plots pick up the matching brightness.
        /// </summary>
        private float LichtG(Vector2 normaalUv) => Licht(NaarRaster(GN(normaalUv)));
        /// <summary>
        /// Corners go in order 0, 3, 2, 1, the reverse of Hoek's winding. The optional offset is
        /// added after rotation in draw space, which PlatDak uses to shift shadows.
        /// </summary>
        private void RechthoekG(Bouwer b, Rect r, UnityEngine.Color kleur, Vector2 schuif = default) {
            b.Quad(G(Hoek(r, 0)) + schuif, G(Hoek(r, 3)) + schuif, G(Hoek(r, 2)) + schuif, G(Hoek(r, 1)) + schuif, kleur);
        }
        /// Hoek i van de rechthoek; zijde i loopt van hoek i naar i + 1 en heeft normaal Normalen[i].
        private static Vector2 Hoek(Rect r, int i) => i switch {
            0 => r.min, 1 => new Vector2(r.xMax, r.yMin), 2 => r.max, _ => new Vector2(r.xMin, r.yMax),
        };

        // DakVorm 2 is plat; 1 en een niet gezette vorm krijgen een schuin dak.
        private static bool IsPlatDak(Kavel k) => k.DakVorm == DakPlat;
        // De nok van een schuin dak: de helling loopt zo'n 40 graden op over de halve korte zijde.
        private static float Nokhoogte(Rect r) => Mathf.Min(r.width, r.height) * 0.42f;
        // De getekende gevelhoogte: een wolkenkrabber wordt samengedrukt getekend (TorenHoogte).
        private static float VisHoogte(Kavel k) => k.Vorm == VormWolkenkrabber ? TorenHoogte(k) : k.Hoogte;
        // Het hoogste punt van het pand: voet, gevel en bij een schuin dak de nok.
        private static float Nok(Kavel k) => k.Voet + VisHoogte(k) + (IsPlatDak(k) ? 0f : Nokhoogte(k.R));
        /// <summary>
        /// Roof colour is k.Dak passed through Nacht at 0.6. DakPlat goes to PlatDak and every
        /// other DakVorm to SchuinDak, both of which draw through G with the rotation the caller
        /// set.
        /// </summary>
        private void Dak(Bouwer b, Kavel k, System.Random r) {
            UnityEngine.Color basis = Nacht(k.Dak, 0.6f);
            if (IsPlatDak(k)) { PlatDak(b, k, basis, r); return; }
            SchuinDak(b, k.R, basis, r);
        }
        /// <summary>
        /// Builds a 3D roof starting at the builder's current Z. It draws a dark eaves rect, then
        /// two long slopes over a footprint inset by 0.3 when it fits. These rise to a ridge along
        /// the longer axis at Nokhoogte, 42% of the short side. End faces follow. Each slope is
        /// shaded by LichtG, with its eaves corners 15% darker.
        /// </summary>
        private void SchuinDak(Bouwer b, Rect buiten, UnityEngine.Color basis, System.Random rng) {
            float zw = b.Z;
            // overkapping eerst als zware schaduw
            RechthoekG(b, buiten, Maal(basis, 0.5f), Vector2.zero);
            Rect r = Past(buiten, 0.3f) ? In(buiten, 0.3f) : buiten;
            bool langsU = r.width >= r.height;
            // Footprints more than 1.7 times as long as wide get a gable: the ridge runs the full
            // length and the ends are upright triangles. Otherwise it is a hip roof, whose ridge
            // ends are pulled in by half the depth but not past the middle. Example: a 12 by 8
            // footprint has ratio 1.5, so it is a hip with half 4 and a ridge from z + 4 to v - 4.
            bool caps = Mathf.Max(r.width, r.height) / Mathf.Max(0.1f, Mathf.Min(r.width, r.height)) > 1.7f;
            // z..v spans the long axis and a..d the short one. dm is the ridge line, and half is
            // the run of each slope.
            float z = langsU ? r.xMin : r.yMin, v = langsU ? r.xMax : r.yMax;
            float a = langsU ? r.yMin : r.xMin, d = langsU ? r.yMax : r.xMax;
            float dm = (a + d) / 2f, half = (d - a) / 2f;
            float ri = caps ? z : Mathf.Min(z + half, (z + v) / 2f);
            float re = caps ? v : Mathf.Max(v - half, (z + v) / 2f);
            Vector2 buitennormaal = langsU ? Vector2.down : Vector2.left;
            Vector2 lateraal = langsU ? Vector2.left : Vector2.down;
            float opstand = zw + 0.08f, hk = opstand + Nokhoogte(r);
            // P takes (along ridge, across ridge), swaps back to grid x,y when the ridge runs
            // along y, then applies the plot rotation.
            Vector2 P(float langs, float dwars) => G(langsU ? new Vector2(langs, dwars) : new Vector2(dwars, langs));
            // Z gives the roof height at an across position: hk on the ridge, falling linearly to
            // opstand at the eaves. It is clamped there because Lerp clamps t.
            float Z(float p) { float t = Mathf.Abs(p - dm) / Mathf.Max(0.01f, half); return Mathf.Lerp(hk, opstand, t); }
            UnityEngine.Color Vlak(Vector2 kant) => Maal(basis, LichtG(kant) * 1.05f);
            UnityEngine.Color naar = Vlak(buitennormaal), weg = Vlak(-buitennormaal);
            // The first slope faces buitennormaal, towards a, and the second faces away, towards
            // d.
            b.Quad3(P(z, a), opstand, P(v, a), opstand, P(re, dm), hk, P(ri, dm), hk, Maal(naar, 0.85f), Maal(naar, 0.85f), naar, naar);
            b.Quad3(P(z, d), opstand, P(v, d), opstand, P(re, dm), hk, P(ri, dm), hk, Maal(weg, 0.85f), Maal(weg, 0.85f), weg, weg);
            if (!caps) {
                b.Drie3(P(z, a), opstand, P(z, d), opstand, P(ri, dm), hk, Vlak(lateraal));
                b.Drie3(P(v, a), opstand, P(v, d), opstand, P(re, dm), hk, Vlak(-lateraal));
            } else {
                UnityEngine.Color eind = Maal(basis, 0.62f);
                b.Drie3(P(z, a), opstand, P(z, d), opstand, P(z, dm), hk, eind);
                b.Drie3(P(v, a), opstand, P(v, d), opstand, P(v, dm), hk, eind);
            }
            // A 0.26-wide ridge cap sits 0.03 above hk, 30% brighter than the base.
            UnityEngine.Color okerregel = Maal(basis, 1.3f);
            b.Quad3(P(ri, dm - 0.13f), hk + 0.03f, P(re, dm - 0.13f), hk + 0.03f, P(re, dm + 0.13f), hk + 0.03f, P(ri, dm + 0.13f), hk + 0.03f,
                okerregel, okerregel, okerregel, okerregel);

            // A dormer window is only tried when the ridge is longer than 2.5 and the half
            // depth exceeds 2, so it fits on the slope.
            if (rng.NextDouble() < 0.22 && re - ri > 2.5f && half > 2f) {
                // The dormer sits between 20% and 80% along the ridge, on a random slope halfway
                // down it. It is 1.1 by 0.8 and follows the slope height via Z.
                float punt = Mathf.Lerp(ri, re, (float)rng.NextDouble() * 0.6f + 0.2f);
                int helling = rng.NextDouble() < 0.5 ? -1 : 1;
                float midden = dm + helling * half * 0.5f;
                UnityEngine.Color raam = Alfa(Raam, 0.9f);
                float van = midden - 0.4f, tot = midden + 0.4f;
                b.Quad3(P(punt - 0.55f, van), Z(van) + 0.05f, P(punt + 0.55f, van), Z(van) + 0.05f,
                    P(punt + 0.55f, tot), Z(tot) + 0.05f, P(punt - 0.55f, tot), Z(tot) + 0.05f,
                    raam, raam, raam, raam);
                // The glow takes its height from b.Z, so Z is raised just over the roof for the
                // call and restored after.
                float u = b.Z;
                b.Z = Z(midden) + 0.1f;
                b.Gloed(P(punt, midden), 2.2f, Alfa(Raam, 0.25f), 8);
                b.Z = u;
            }
            // This leaves b.Z just above the ridge, so anything drawn next by the caller sits over
            // the roof.
            b.Z = hk + 0.06f;
        }
        /// <summary>
        /// Draws a darker full rect, then an inner field inset by min(0.75, 8% of the short side),
        /// then a lighter centre 1.4 further in when it fits. Below height 14 the roof gets
        /// stripes; taller roofs get fixtures, markings and beacons.
        /// </summary>
        private void PlatDak(Bouwer b, Kavel k, UnityEngine.Color basis, System.Random rng) {
            Rect r = k.R;
            float dm = Mathf.Min(0.75f, Mathf.Min(r.width, r.height) * 0.08f);
            Rect binnen = Past(r, dm) ? In(r, dm) : r;
            RechthoekG(b, r, Maal(basis, 0.6f), Vector2.zero);
            RechthoekG(b, binnen, basis);
            if (Past(binnen, 1.4f)) {
                RechthoekG(b, In(binnen, 1.4f), Maal(basis, 1.07f));
            }
            // Flat roofs lower than 30 and below 14 get stripes only; taller ones go to the
            // else branch for rooftop fixtures and corner beacons.
            if (k.Hoogte < 30f && k.Hoogte < 14f) {
                bool horizontaal = binnen.width >= binnen.height;
                float len = horizontaal ? binnen.height : binnen.width;
                // There is one stripe per 6.5 of the short side, spread evenly across it. Each
                // spans the long side less 2.5 at each end and is 1.2 wide, and 35% are
                // warm-coloured. Example: a short side of 14 gives 2 stripes, at 3.5 and 10.5 from
                // the edge.
                int strepen = Mathf.FloorToInt(len / 6.5f);
                for (int s = 0; s < strepen; s++) {
                    float pos = (horizontaal ? binnen.yMin : binnen.xMin) + (s + 0.5f) * len / strepen;
                    UnityEngine.Color stipjin = rng.NextDouble() < 0.35 ? Alfa(Hex("f3d9a0"), 0.7f)
                                                                      : Maal(basis, 1.35f);
                    Rect stipje = horizontaal
                        ? Rect.MinMaxRect(binnen.xMin + 2.5f, pos - 0.6f, binnen.xMax - 2.5f, pos + 0.6f)
                        : Rect.MinMaxRect(pos - 0.6f, binnen.yMin + 2.5f, pos + 0.6f, binnen.yMax - 2.5f);
                    // Stripes trimmed down to 1 or less in either direction are dropped.
                    if (stipje.width > 1f && stipje.height > 1f) RechthoekG(b, stipje, stipjin);
                }
            } else {
                // Heights from 30 up count as towers, and 30% of towers get a beacon flag. The
                // random draw happens only for towers, because && short-circuits. A hospital plot,
                // by Plek or Zaak, gets a roof disc instead of boxes when the inner field allows a
                // 5 inset. So does a beaconed tower of 60 or more whose seed-and-position hash is
                // divisible by 8.
                bool toren = k.Hoogte >= 30f, bebakening = toren && rng.NextDouble() < 0.3;
                bool bijgebouw = k.Plek == "ziekenhuis" || k.Zaak == "ziekenhuis",
                    doelwit = bijgebouw || (bebakening && k.Hoogte >= 60f
                        && Hash(_seed, Mathf.RoundToInt(r.x), Mathf.RoundToInt(r.y)) % 8 == 0);
                if ((toren || bijgebouw) && doelwit && Past(binnen, 5f)) {
                    // The disc radius is 28% of the short inner side, with a ring at 82% to 90% of
                    // it. Inside sit two uprights and a crossbar sized by an arm of 45% of the
                    // radius, all in the same accent colour.
                    Vector2 middel = G(binnen.center);
                    float straal = Mathf.Min(binnen.width, binnen.height) * 0.28f;
                    b.Schijf(middel, straal, Maal(basis, 0.75f), 20);
                    b.Ring(middel, straal * 0.82f, straal * 0.9f, Hex("8a7a52"), 24);
                    float arm = straal * 0.45f;
                    Vector2 c = binnen.center;
                    RechthoekG(b, Rect.MinMaxRect(c.x - arm, c.y - arm, c.x - arm * 0.6f, c.y + arm), Hex("8a7a52"));
                    RechthoekG(b, Rect.MinMaxRect(c.x + arm * 0.6f, c.y - arm, c.x + arm, c.y + arm), Hex("8a7a52"));
                    RechthoekG(b, Rect.MinMaxRect(c.x - arm, c.y - arm * 0.15f, c.x + arm, c.y + arm * 0.15f), Hex("8a7a52"));
                } else {
                    // Towers try 1 to 4 boxes and others 1 to 3. Each box draws one random size
                    // and is dropped if it cannot fit with a margin of 1 on every side, so fewer
                    // may appear. Each box gets an offset shadow and rises from b.Z by 1 to 3.5 on
                    // towers, or 1 to 2.2 otherwise.
                    int tafels = rng.Next(1, toren ? 5 : 4);
                    for (int q = 0; q < tafels; q++) {
                        float scherm = 1.4f + (float)rng.NextDouble() * (toren ? 3.5f : 1.6f),
                            loodrecht = 1.2f + (float)rng.NextDouble() * (toren ? 3f : 1.4f);
                        if (binnen.width < scherm + 2f || binnen.height < loodrecht + 2f) continue;
                        float x0 = binnen.xMin + 1 + (float)rng.NextDouble() * (binnen.width - scherm - 2),
                            y0 = binnen.yMin + 1 + (float)rng.NextDouble() * (binnen.height - loodrecht - 2);
                        Rect buis = new Rect(x0, y0, scherm, loodrecht);
                        RechthoekG(b, buis, new UnityEngine.Color(0f, 0f, 0f, 0.35f), SchaduwWereld * 0.8f);
                        float opstand = b.Z + 1f + (float)rng.NextDouble() * (toren ? 2.5f : 1.2f);
                        UnityEngine.Color buisLicht = Maal(basis, 1.45f), buisDonker = Maal(basis, 0.9f);
                        KistUv(b, buis, b.Z, opstand, buisLicht, buisDonker);
                    }
                }
                // Towers get two red markers 0.8 in from opposite inner corners. The disc is
                // always drawn, the glow only at higher quality.
                if (toren) {
                    foreach (Vector2 neon in new[] { binnen.min + Vector2.one * 0.8f, binnen.max - Vector2.one * 0.8f }) {
                        Vector2 p = G(neon);
                        if (StraatKwaliteit.KleineGloed) b.Gloed(p, 3f, new UnityEngine.Color(1, 0.2f, 0.15f, 0.55f), 8);
                        b.Schijf(p, 0.35f, Hex("ff5a40"), 6);
                    }
                }
            }
        }
        /// <summary>
        /// Owner 2 uses Grens, owner 1 a fixed accent, and any other value near-black.
        /// </summary>
        private static UnityEngine.Color RandKleur(Kavel k) {
            return k.Eigenaar == 2 ? Grens : k.Eigenaar == 1 ? Hex("d0402e") : Hex("0e0c0a");
        }
        /// <summary>
        /// Unknown or null Zaak values fall to the default colour.
        /// </summary>
        private static UnityEngine.Color BordKleur(Kavel k) {
            switch (k.Zaak) {
                case "club": return Hex("c450c8");
                case "bar": return Hex("e8a850");
                case "cocktailbar": return Hex("f0e6d0");
                case "kroeg": return Hex("e8a850");
                case "cafe": return Hex("f0d070");
                case "zeemanskroeg": return Hex("58c070");
                case "coffeeshop": return Hex("86c050");
                case "snackbar": return Hex("f4f0ea");
                case "nachtwinkel": return Hex("f4f0ea");
                case "casino": return Hex("e8c060");
                case "gokhal": return Hex("f06a3a");
                case "hotel": return Hex("e8e4d8");
                case "showbar": return Hex("f06aa8");
                case "bordeel": return Hex("f06aa8");
                case "restaurant": return Hex("f0dcb8");
                case "juwelier": return Hex("e3c27a");
                case "wisselkantoor": return Hex("5aa0f0");
                case "winkel": case "telefoonwinkel": case "kapper":
                case "belwinkel": case "supermarkt": return Hex("dfe6ea");
                case "loods": case "transportbedrijf": case "garage": case "wasstraat": return Hex("c8c0a8");
                case "kantoor": case "kliniek": case "golfclub": return Hex("d8ccb0");
                case "boerderij": case "schuur": case "markt": return Hex("c09060");
                default: return Hex("b8ad95");
            }
        }
        /// <summary>
        /// Builds a sign at the spot BordPlek gives, as stacked panels via b.Wand between two
        /// heights. Each panel is pushed 0.05 further along uitNaarGevel, so later panels sit in
        /// front. Open businesses use the full sign colour and cast glows; closed ones dim the face
        /// to 15%.
        /// </summary>
        private void Bord(Bouwer b, Kavel k) {
            BordPlek(k, out Vector2 binnenkant, out Vector2 uitNaarGevel, out float onder, out float boven, out float halfBreedte);
            bool open = IsOpen(k);
            UnityEngine.Color w = BordKleur(k),
                luik = open ? w : Maal(w, 0.15f);
            bool eigen = k.Eigenaar == 2;
            // zij is uitNaarGevel turned a quarter, giving the sign's sideways direction.
            Vector2 zij = new Vector2(uitNaarGevel.y, -uitNaarGevel.x);

            // Vlak captures this counter and increments it per panel, so the call order sets the
            // front-to-back order.
            int lagen = 0;
            void Vlak(float halfBreed, float a0, float a1, UnityEngine.Color p) {
                Vector2 van = binnenkant + uitNaarGevel * (0.05f * lagen++);
                b.Wand(van - zij * halfBreed, van + zij * halfBreed, a0, a1, p, p);
            }
            // The outer frame is 0.22 larger all round. It is near-black with no owner; otherwise
            // it uses the owner's border colour, dimmed to 40% when closed.
            Vlak(halfBreedte + 0.22f, onder - 0.22f, boven + 0.22f,
                k.Eigenaar == 0 ? Hex("0e0c0a") : (open ? RandKleur(k) : Maal(RandKleur(k), 0.4f)));
            Vlak(halfBreedte, onder, boven, Hex("120f0c"));
            float maatHoogte = boven - onder;
            // Hotels get five bars, each 12% of the sign height, starting at 8% and spaced 18%
            // apart, so the top one ends at 92%. Other signs get a middle bar from 42% to 60% and
            // two thin rules 0.08 inside the bottom and top edges.
            if (k.Zaak == "hotel") {
                for (int r = 0; r < 5; r++)
                    Vlak(halfBreedte * 0.55f, onder + maatHoogte * (0.08f + r * 0.18f), onder + maatHoogte * (0.2f + r * 0.18f), luik);
            } else {
                Vlak(halfBreedte - 0.25f, onder + maatHoogte * 0.42f, onder + maatHoogte * 0.6f, luik);
                Vlak(halfBreedte - 0.25f, onder + 0.08f, onder + 0.16f, Maal(luik, 0.8f));
                Vlak(halfBreedte - 0.25f, boven - 0.16f, boven - 0.08f, Maal(luik, 0.8f));
                // Open casinos also get a row of 0.25-wide Grens blocks every 0.6 above the sign,
                // set 0.4 out.
                if (k.Zaak == "casino" && open) for (float n = -halfBreedte + 0.3f; n < halfBreedte - 0.2f; n += 0.6f)
                    b.Wand(binnenkant + uitNaarGevel * 0.4f + zij * n, binnenkant + uitNaarGevel * 0.4f + zij * (n + 0.25f), boven + 0.25f, boven + 0.45f, Grens, Grens);
            }
            if (!open) return;
            // Glow height comes from b.Z, so Z is saved and restored at the end. One glow sits at
            // the sign's mid height and one near ground level 3 out. Owner 2 gets stronger glows,
            // plus a third in Grens at higher quality.
            float hoek = b.Z;
            b.Z = (onder + boven) / 2f;
            b.Gloed(binnenkant + uitNaarGevel * 0.6f, halfBreedte + 2.2f, Alfa(w, eigen ? 0.42f : 0.3f), 12);
            b.Z = 0.02f; // bord schijnt tot over het trottoir
            b.Gloed(binnenkant + uitNaarGevel * 3.0f, halfBreedte + 4.5f, Alfa(w, eigen ? 0.30f : 0.22f), 12);
            if (eigen && StraatKwaliteit.KleineGloed)
                b.Gloed(binnenkant + uitNaarGevel * 3.0f, halfBreedte + 6f, Alfa(Grens, 0.18f), 12);
            b.Z = hoek;
        }
    }
}
