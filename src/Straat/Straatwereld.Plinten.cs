/*
 * Builds street-level scenery and pedestrian data for the partial Straatwereld component. Plint3D
 * and TekenPleinProp draw through two Bouwer instances: one takes shadows, glows and flat
 * markings, the other raised geometry. StoepBomen and Laanberm place trees, lamps, kiosks and lane
 * markings along pavements and medians. WandelVakkenBij collects walkable rectangles around _pos,
 * and MaakWandelaar samples them to spawn NPCs. PlekkenVeranderd re-indexes places by cell only
 * when their id lists change, then calls PlaatsGroot and Herbouw. Drawing routines that change
 * Bouwer.Z set it back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Draws a ground-storey front in one of several styles chosen by the plint code, between
        /// the plot's front corners, starting at height v. It draws nothing when the front is under
        /// 4 units wide or h is under 4. Colour variants come from a hash of the plot corner and
        /// the style code, not from r.
        /// </summary>
        private void Plint3D(Bouwer b, Kavel k, System.Random r, float h, float v, byte plint)
        {
            // links and rechts are the front corners, and uit is the outward offset used to push
            // every element in front of the wall.
            Voorgevel(k, out Vector2 links, out Vector2 rechts, out Vector2 uit);
            float breed = (rechts - links).magnitude;
            if (breed < 4f || h < 4f) return;
            // Unit vector along the front. The division is safe because breed is at least 4 here.
            Vector2 langs = (rechts - links) / breed;
            Vector2 mid = (links + rechts) / 2f;
            // The cases overwrite b.Z to place glows. The caller's value is put back at the end of
            // the method.
            float z0 = b.Z;
            // Because h is at least 4 here, h - 0.6 is at least 3.4, so boven works out to v +
            // 3.4.
            float boven = v + Mathf.Min(3.4f, h - 0.6f);
            int kleurHash = Mathf.Abs(Hash(Mathf.RoundToInt(k.R.xMin * 3f), Mathf.RoundToInt(k.R.yMin * 3f), plint));
            // Picks one of the given hex strings by kleurHash modulo the count. For example,
            // kleurHash 7 with three options picks the second one.
            Color Uit(params string[] hex) => Hex(hex[kleurHash % hex.Length]);

            switch (plint)
            {
                case 1:
                case 7:
                {
                    // Style 7 shares the layout of style 1 but uses fixed colours instead of
                    // hashed variants.
                    Color licht = plint == 7 ? Hex("f2cc84") : Uit("f0e2c4", "d6e2ee", "f4d8a8");
                    b.Wand(links + langs * 0.5f + uit * 0.08f, rechts - langs * 0.5f + uit * 0.08f, v + 0.3f, boven - 0.5f, Maal(licht, 0.6f), Maal(licht, 0.9f));
                    // Thin dark bars every 2.2 units from 2.7 onward. A front 8 wide gets bars at
                    // 2.7, 4.9 and 7.1, since each is below 7.2.
                    for (float s = 2.7f; s < breed - 0.8f; s += 2.2f)
                        b.Wand(links + langs * s + uit * 0.11f, links + langs * (s + 0.14f) + uit * 0.11f, v + 0.3f, boven - 0.5f, Hex("16130f"), Hex("16130f"));
                    Color luifel = plint == 7 ? Hex("1a1a1c") : Uit("6a2a24", "2a4a3a", "2a3a5a", "5a4a2a");
                    // Awning sloping from the wall at boven out to 1.5 units, dropping 0.45. The
                    // inner edge is shaded darker than the outer edge.
                    b.Quad3(links + uit * 0.1f, boven, rechts + uit * 0.1f, boven, rechts + uit * 1.5f, boven - 0.45f, links + uit * 1.5f, boven - 0.45f,
                        Maal(luifel, 0.7f), Maal(luifel, 0.7f), luifel, luifel);
                    // The ground glow sits at 0.02, and its radius grows with the front width.
                    b.Z = 0.02f;
                    b.Gloed(mid + uit * 2.4f, breed * 0.45f + 2f, Alfa(licht, 0.2f), 10);
                    break;
                }
                case 2:
                {
                    Color warm = Uit("f0b25a", "e8a050", "f4c070");
                    b.Wand(links + langs * 0.6f + uit * 0.08f, rechts - langs * 0.6f + uit * 0.08f, v + 0.6f, boven - 0.6f, Maal(warm, 0.55f), Maal(warm, 0.85f));
                    Color luifel = Uit("6a2a24", "2a4a3a", "3a2a1a", "5a2a4a");
                    b.Quad3(links + uit * 0.1f, boven, rechts + uit * 0.1f, boven, rechts + uit * 1.8f, boven - 0.5f, links + uit * 1.8f, boven - 0.5f,
                        Maal(luifel, 0.7f), Maal(luifel, 0.7f), luifel, luifel);
                    // Steps t = 0.3 and 0.7, placing two tables at 30% and 70% of the width, 2.6
                    // units out.
                    for (float t = 0.3f; t < 0.8f; t += 0.4f)
                        Tafeltje(b, links + langs * (breed * t) + uit * 2.6f, langs, Maal(luifel, 1.1f));
                    b.Z = 0.02f;
                    b.Gloed(mid + uit * 3f, breed * 0.5f + 3f, Alfa(warm, 0.26f), 12);
                    break;
                }
                case 3:
                {
                    Color neon = Uit("ff4fb0", "c450c8", "4fd8ff", "ff5a5a");
                    Color rand = Uit("4fd8ff", "ff4fb0", "ffd84a", "a0ff6a");
                    // A dark panel rises to at most 7 units above v, or to 0.4 below the building
                    // top if that is lower.
                    float top = v + Mathf.Min(h - 0.4f, 7f);
                    b.Wand(links + uit * 0.1f, rechts + uit * 0.1f, v + 0.2f, top, Hex("0c0a10"), Hex("141018"));
                    // Neon strips at both ends, a band along the top and a line at v + 3.2 outline
                    // the panel.
                    b.Wand(links + uit * 0.14f, links + uit * 0.14f + langs * 0.16f, v + 0.2f, top, neon, neon);
                    b.Wand(rechts + uit * 0.14f - langs * 0.16f, rechts + uit * 0.14f, v + 0.2f, top, neon, neon);
                    b.Wand(links + uit * 0.14f, rechts + uit * 0.14f, top - 0.18f, top, rand, rand);
                    b.Wand(links + uit * 0.14f, rechts + uit * 0.14f, v + 3.2f, v + 3.36f, neon, neon);
                    // The door sits at 30% of the width. The queue and barrier below are laid out
                    // from it.
                    Vector2 deur = links + langs * (breed * 0.3f);
                    b.Wand(deur - langs * 0.8f + uit * 0.16f, deur + langs * 0.8f + uit * 0.16f, v + 0.1f, v + 2.5f, Maal(neon, 0.5f), Maal(neon, 0.8f));
                    // One glow is drawn at the panel's mid-height, then a second at ground level
                    // outside the door.
                    b.Z = (v + top) / 2f;
                    b.Gloed(mid + uit * 0.8f, breed * 0.55f + 2f, Alfa(neon, 0.22f), 10);
                    b.Z = 0.02f;
                    b.Gloed(deur + uit * 2.5f, 5f, Alfa(neon, 0.3f), 10);
                    // The queue holds 4 to 6 figures, depending on the hash.
                    int rij = 4 + kleurHash % 3;
                    for (int q = 0; q < rij; q++)
                    {
                        // Figures stand 0.85 apart, starting 1.4 past the door and 1.2 out, facing
                        // back along -langs toward the door.
                        Vector2 plek = deur + langs * (1.4f + q * 0.85f) + uit * 1.2f;
                        Color jas = Color.HSVToRGB((q * 0.23f + kleurHash * 0.01f) % 1f, 0.3f, 0.32f);
                        Figuur(b, plek, -langs, 1f, jas, Maal(jas, 1.4f), 0f, q);
                    }
                    Color paal = Hex("9a9ea4");
                    // Two posts stand at the start and end of the queue, with a bar between them
                    // at height 0.75 to 0.85.
                    Kist(b, deur + langs * 1.1f + uit * 2f, langs, 0.05f, 0.05f, 0f, 0.95f, paal, paal);
                    Kist(b, deur + langs * (1.4f + rij * 0.85f) + uit * 2f, langs, 0.05f, 0.05f, 0f, 0.95f, paal, paal);
                    b.Wand(deur + langs * 1.1f + uit * 2f, deur + langs * (1.4f + rij * 0.85f) + uit * 2f, 0.75f, 0.85f, Hex("8a1e2a"), Hex("8a1e2a"));
                    break;
                }
                case 4:
                {
                    Color warm = Hex("f4c890");
                    // Window panes 1.8 wide every 2.4 units. With breed 6, s = 0.6 and 3.0 pass
                    // the test but 5.4 does not, giving two panes.
                    for (float s = 0.6f; s + 1.6f < breed - 0.4f; s += 2.4f)
                        b.Wand(links + langs * s + uit * 0.08f, links + langs * (s + 1.8f) + uit * 0.08f, v + 0.7f, boven - 0.4f, Maal(warm, 0.62f), Maal(warm, 0.9f));
                    // Two lamp glows hang just under boven, 1.4 units either side of the middle.
                    b.Z = boven - 0.2f;
                    b.Gloed(mid + uit * 0.5f - langs * 1.4f, 1.6f, Alfa(Lamp, 0.6f), 8);
                    b.Gloed(mid + uit * 0.5f + langs * 1.4f, 1.6f, Alfa(Lamp, 0.6f), 8);
                    b.Z = 0f;
                    Kist(b, links + langs * 0.9f + uit * 0.7f, langs, 0.5f, 0.35f, 0f, 0.6f, Hex("1e3a22"), Hex("3a2a1a"));
                    Kist(b, rechts - langs * 0.9f + uit * 0.7f, langs, 0.5f, 0.35f, 0f, 0.6f, Hex("1e3a22"), Hex("3a2a1a"));
                    b.Z = 0.02f;
                    b.Gloed(mid + uit * 2.4f, breed * 0.5f + 2f, Alfa(warm, 0.2f), 10);
                    break;
                }
                case 5:
                {
                    Color licht = Hex("ffe2a0");
                    // A box from boven - 0.2 to boven + 0.6 in front of the facade. Its width
                    // scales with breed.
                    Kist(b, mid + uit * 1.4f, langs, breed * 0.42f, 1.4f, boven - 0.2f, boven + 0.6f, Hex("2a1e18"), Hex("3a2a20"));
                    // Small light strips every 0.7 units across ±40% of the width, on the outer
                    // face at 2.82.
                    for (float s = -breed * 0.4f; s < breed * 0.4f; s += 0.7f)
                        b.Wand(mid + langs * s + uit * 2.82f, mid + langs * (s + 0.3f) + uit * 2.82f, boven - 0.1f, boven + 0.15f, licht, licht);
                    // Steps t = 0.2, 0.45 and 0.7 give three display panels. Their hue is offset
                    // by the hash.
                    for (float t = 0.2f; t < 0.9f; t += 0.25f)
                    {
                        Vector2 etalage = links + langs * (breed * t);
                        Color kleur = Color.HSVToRGB((t * 0.7f + kleurHash * 0.003f) % 1f, 0.45f, 0.8f);
                        b.Wand(etalage - langs * 0.6f + uit * 0.1f, etalage + langs * 0.6f + uit * 0.1f, v + 0.6f, v + 2.4f, Maal(kleur, 0.6f), kleur);
                    }
                    Vector2 bord = links + langs * 0.6f + uit * 0.6f;
                    // A vertical box at the left end, from boven + 0.6 to boven + 6, carries light
                    // strips every 0.6 units.
                    Kist(b, bord, uit, 0.6f, 0.12f, boven + 0.6f, boven + 6f, Hex("2a1e18"), Hex("3a2a20"));
                    for (float z = boven + 1f; z < boven + 5.6f; z += 0.6f)
                        b.Wand(bord + uit * 0.62f - langs * 0.13f, bord + uit * 0.62f + langs * 0.13f, z, z + 0.25f, licht, licht);
                    // One glow at canopy height, then a wider one on the ground further out.
                    b.Z = boven;
                    b.Gloed(mid + uit * 2.6f, breed * 0.5f + 3f, Alfa(licht, 0.3f), 12);
                    b.Z = 0.02f;
                    b.Gloed(mid + uit * 4f, breed * 0.6f + 3f, Alfa(licht, 0.22f), 12);
                    break;
                }
                default:
                {
                    // Used for every style code not listed above, including 0.
                    b.Wand(links + langs * 0.6f + uit * 0.08f, rechts - langs * 0.6f + uit * 0.08f, v + 0.3f, boven - 0.5f, Maal(Koel, 0.55f), Maal(Koel, 0.8f));
                    Color luifel = Hex("2a6a3a");
                    b.Quad3(links + uit * 0.1f, boven, rechts + uit * 0.1f, boven, rechts + uit * 1.4f, boven - 0.4f, links + uit * 1.4f, boven - 0.4f,
                        Maal(luifel, 0.7f), Maal(luifel, 0.7f), luifel, luifel);
                    b.Z = 0.02f;
                    b.Gloed(mid + uit * 2.5f, breed * 0.45f + 3f, Alfa(Koel, 0.28f), 12);
                    break;
                }
            }
            // Restores the caller's Z after the cases changed it.
            b.Z = z0;
        }

        /// <summary>
        /// A top slab at 0.7 to 0.76 on a central leg, with two seats 0.75 units either side along
        /// dir.
        /// </summary>
        private static void Tafeltje(Bouwer b, Vector2 p, Vector2 dir, Color stoel)
        {
            Kist(b, p, dir, 0.4f, 0.4f, 0.7f, 0.76f, Hex("3a3632"), Hex("2a2622"));
            Kist(b, p, dir, 0.05f, 0.05f, 0f, 0.7f, Hex("1a1816"), Hex("1a1816"));
            Kist(b, p - dir * 0.75f, dir, 0.22f, 0.22f, 0f, 0.45f, stoel, Maal(stoel, 0.7f));
            Kist(b, p + dir * 0.75f, dir, 0.22f, 0.22f, 0f, 0.45f, stoel, Maal(stoel, 0.7f));
        }

        /// <summary>
        /// Dispatches on p.Soort. Shadows and glows go to licht, raised geometry to boven, and
        /// unlisted codes go to TekenGrootProp. r and n act as the along and across axes.
        /// </summary>
        private void TekenPleinProp(Bouwer boven, Bouwer licht, Prop p, Vector2 pos, Vector2 r, Vector2 n)
        {
            switch (p.Soort)
            {
                case 40: // ter schaduw
                    // Seeded from the prop position rounded at a seventh of a unit, rather than
                    // from a shared generator.
                    var rng = new System.Random(Hash(Mathf.RoundToInt(p.P.x * 7), Mathf.RoundToInt(p.P.y * 7), 3));
                    // The shadow shifts along SchaduwWereld further for larger props.
                    licht.Schijf(pos + SchaduwWereld * (p.Maat * .7f + 1.2f), p.Maat * 1.05f,
                        new Color(0, 0, 0, .42f), 10);
                    // A base disc is drawn 0.03 up, then Z is reset to 0 rather than to its
                    // earlier value before Boom draws.
                    boven.Z = .03f;
                    boven.Schijf(pos, .9f, Hex("1a1611"), 8);
                    boven.Z = 0;
                    Boom(boven, pos, p.Maat, rng);
                    break;
                case 46:
                    licht.Gloed(pos, 11f, Alfa(Lamp, .36f), 12);
                    Lantaarnpaal(boven, pos, 4.8f, .34f, 1.5f);
                    break;
                case 41:
                    Tafeltje(boven, pos, r, Maal(p.Kleur, 1.2f));
                    Kist(boven, pos, r, .04f, .04f, .76f, 2.3f, Hex("2a2622"), Hex("2a2622"));
                    // Z is held at 2.3 while the six parasol triangles are drawn, then restored.
                    float z0 = boven.Z; boven.Z = 2.3f;
                    for (int i = 0; i < 6; i++)
                    {
                        // Each triangle spans 60 degrees, with its apex at 2.6 and its rim at
                        // radius 1.4 and height 2.15. Shades alternate between full and 0.82.
                        float a0 = i * Mathf.PI / 3, a1 = (i + 1) * Mathf.PI / 3;
                        boven.Drie3(pos, 2.6f,
                            pos + new Vector2(Mathf.Cos(a0), Mathf.Sin(a0)) * 1.4f, 2.15f,
                            pos + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * 1.4f, 2.15f, Maal(p.Kleur, i % 2 == 0 ? 1f : .82f));
                    }
                    boven.Z = z0;
                    licht.Gloed(pos, 3.6f, Alfa(Raam, .24f), 10);
                    break;
                case 42:
                    Kist(boven, pos, r, 1.3f, 1.0f, 0f, 2.4f, Hex("2a3a2e"), Hex("223026"));
                    // The window faces the -n side. The roof slopes from 2.5 on that side to 2.9
                    // on the +n side, and the glow also falls on the -n side.
                    boven.Wand(pos - r * 0.9f - n * 1.02f, pos + r * 0.9f - n * 1.02f, 1f, 2f, Maal(Raam, .7f), Maal(Raam, .9f));
                    boven.Quad3(pos - r * 1.5f - n * 1.6f, 2.5f, pos + r * 1.5f - n * 1.6f, 2.5f,
                        pos + r * 1.5f + n * 1.2f, 2.9f, pos - r * 1.5f + n * 1.2f, 2.9f,
                        Hex("3a5a42"), Hex("3a5a42"), Hex("2a4a32"), Hex("2a4a32"));
                    licht.Gloed(pos - n * 2.2f, 4.5f, Alfa(Raam, .3f), 10);
                    break;
                case 43:
                    // A colour with zero alpha counts as unset, and the fallback colour is used
                    // instead.
                    Color tint = Nacht(p.Kleur.a > 0 ? p.Kleur : Hex("8a8478"), .62f);
                    Kist(boven, pos, r, 2.4f, 2.4f, 0f, .6f, Maal(tint, 1.1f), Maal(tint, .85f));
                    Kist(boven, pos, r, 1.2f, 1.2f, .6f, 3.2f, tint, Maal(tint, .8f));
                    Color pool = Hex("5a4a2a");
                    float zv = boven.Z;
                    Kist(boven, pos, Vector2.down, .35f, .5f, 3.2f, 5.6f, Maal(pool, 1.2f), pool);
                    Kist(boven, pos, Vector2.down, .3f, .75f, 5.3f, 5.6f, Maal(pool, 1.3f), pool);
                    Kist(boven, pos, Vector2.down, .2f, .2f, 5.6f, 6.1f, Maal(pool, 1.3f), pool);
                    licht.Gloed(pos, 7f, Alfa(Lamp, .3f), 12);
                    // A glow is drawn at height 4.5 under the stacked boxes, then the saved Z is
                    // restored.
                    boven.Z = 4.5f;
                    boven.Gloed(pos + Vector2.down * .6f, 2.4f, Alfa(Lamp, .35f), 8);
                    boven.Z = zv;
                    break;
                case 47:
                    // A flat strip from pos along r for p.Maat units. The narrower quad is drawn
                    // over the wider one, leaving a 0.15 border on each side.
                    Vector2 v0 = pos, v1 = pos + r * p.Maat;
                    licht.Quad(v0 - n * 1.45f, v0 + n * 1.45f, v1 + n * 1.45f, v1 - n * 1.45f, Hex("2c2a27"), 0f);
                    licht.Quad(v0 - n * 1.3f, v0 + n * 1.3f, v1 + n * 1.3f, v1 - n * 1.3f, Hex("33302c"), 0f);
                    break;
                case 45: // kistjes
                    Kist(boven, pos, r, 1.1f, 0.5f, 0f, 0.55f, Hex("2a2622"), Hex("3a3632"));
                    // A disc on top of the crate at 0.56. Z is reset to 0 afterwards.
                    boven.Z = .56f; boven.Schijf(pos, .6f, Hex("1a3a20"), 8); boven.Z = 0;
                    break;
                default:
                    TekenGrootProp(boven, licht, p, pos, r, n);
                    break;
            }
        }

        /// <summary>
        /// Refills _wandelVakken from the 5×5 cells around _pos, skipping cells without a Blok or
        /// with a null Wijk. Plots with Vorm 11 add their rectangle. Props with Soort 10 or 43 add
        /// a 28×28 square centred on the prop. Rectangles stay in raster coordinates.
        /// </summary>
        private void WandelVakkenBij()
        {
            _wandelVakken.Clear();
            Vector2 raster = NaarRaster(_pos);
            // FloorToInt places negative coordinates in the lower cell, so -5 gives -1 for any Cel
            // above 5.
            int cx = Mathf.FloorToInt(raster.x / Cel);
            int cy = Mathf.FloorToInt(raster.y / Cel);
            for (int x = cx - 2; x <= cx + 2; x++)
            {
                for (int y = cy - 2; y <= cy + 2; y++)
                {
                    if (!_blokken.TryGetValue(new Vector2Int(x, y), out Blok blok) || blok.Wijk == null) continue;
                    foreach (Kavel k in blok.Kavels)
                        if (k.Vorm == 11) _wandelVakken.Add(k.R);
                    foreach (Prop p in blok.Props)
                        if (p.Soort == 10 || p.Soort == 43)
                            _wandelVakken.Add(new Rect(p.P.x - 14f, p.P.y - 14f, 28f, 28f));
                }
            }
        }

        /// <summary>
        /// Returns false when there are no areas. Unless extra is set, half of all calls also
        /// return false before sampling. Otherwise it picks a random area and a point at least 1
        /// unit inside its edges.
        /// </summary>
        private bool MaakWandelaar(float rivaal, bool extra = false)
        {
            if (_wandelVakken.Count == 0 || (!extra && _rng.NextDouble() < 0.5)) return false;
            Rect vak = _wandelVakken[_rng.Next(_wandelVakken.Count)];
            bool liggend = vak.width >= vak.height;
            Vector2 raster = new Vector2(
                Mathf.Lerp(vak.xMin + 1f, vak.xMax - 1f, (float)_rng.NextDouble()),
                Mathf.Lerp(vak.yMin + 1f, vak.yMax - 1f, (float)_rng.NextDouble()));
            Vector2 wereld = UitRaster(raster);
            // Rejects points within 12 units of _pos (144 is 12 squared) or points Begaanbaar
            // refuses.
            if ((wereld - _pos).sqrMagnitude < 144f || !Begaanbaar(wereld, 0.6f, false)) return false;
            // Walkers in long areas move along the longer side in either direction. In areas under
            // 40 on both sides, they get a random heading instead.
            Vector2 richting = (liggend ? Vector2.right : Vector2.up) * (_rng.NextDouble() < 0.5 ? -1f : 1f);
            if (vak.width < 40f && vak.height < 40f)
            {
                float hoek = (float)_rng.NextDouble() * Mathf.PI * 2f;
                richting = new Vector2(Mathf.Cos(hoek), Mathf.Sin(hoek));
            }
            float snelheid = 0.9f + (float)_rng.NextDouble() * 0.7f;
            // Rival chance is half of rivaal, so 0.4 gives 20%.
            bool isRivaal = _rng.NextDouble() < rivaal * 0.5f;
            _npcs.Add(new Npc
            {
                Pos = wereld,
                Richting = UitRaster(richting).normalized,
                Snelheid = snelheid,
                Vaart = snelheid,
                Langs = 255,
                Rivaal = isRivaal,
                Kleur = isRivaal ? Hex("a8301f") : Color.HSVToRGB((float)_rng.NextDouble(), 0.3f, 0.5f + (float)_rng.NextDouble() * 0.2f),
                Halte = vak.center,
                Stop = Mathf.Max(vak.width, vak.height) * 0.6f
            });
            return true;
        }

        /// <summary>
        /// Draws a median and lane markings for a road stretch from a0 to a1 at cross position pos.
        /// R maps cross offsets and an along range onto the vertical or horizontal axis.
        /// </summary>
        private void Laanberm(Bouwer licht, Bouwer boven, bool verticaal, float pos, float a0, float a1, in Wegprofiel w, System.Random r)
        {
            Rect R(float dwars0, float dwars1, float l0, float l1) => verticaal
                ? Rect.MinMaxRect(pos + dwars0, l0, pos + dwars1, l1)
                : Rect.MinMaxRect(l0, pos + dwars0, l1, pos + dwars1);

            float half = w.Berm / 2f;
            // Five units are trimmed at each end. The median is drawn only if more than 6 units
            // remain.
            float van = a0 + 5f;
            float tot = a1 - 5f;
            if (tot - van > 6f)
            {
                Rechthoek(licht, R(-half, half, van, tot), Stoeprand, 0f, default);
                // Grass fills the kerb rectangle, inset 0.3 units on all sides.
                Rechthoek(licht, R(-half + 0.3f, half - 0.3f, van + 0.3f, tot - 0.3f), Gras, 0f, default);
                int n = 0;
                // Slots every 11 units alternate tree and lamp, starting with a tree. n advances
                // in the loop header.
                for (float l = van + 5f; l < tot - 3f; l += 11f, n++)
                {
                    Vector2 p = verticaal ? W(pos, l) : W(l, pos);
                    if (n % 2 == 0)
                    {
                        licht.Schijf(p + SchaduwWereld * 3.2f, 2.6f, new Color(0f, 0f, 0f, 0.4f), 10);
                        // Tree size is capped at 2.6 and at half + 0.4, so it stays within narrow
                        // medians.
                        Boom(boven, p, Mathf.Min(2.6f, half + 0.4f), r);
                    }
                    else
                    {
                        licht.Gloed(p, 15f, Alfa(Lamp, 0.36f), 12);
                        Lantaarnpaal(boven, p, 7f, 0.42f, 1.9f);
                    }
                }
            }
            // Dashed dividers between adjacent lanes on both sides. Stroken 3 gives lines at half
            // + StrookBreed and half + 2·StrookBreed, with dashes 3 long every 9.
            for (int i = 1; i < w.Stroken; i++)
            {
                float d = half + i * w.StrookBreed;
                for (float l = a0 + 5f; l + 3f < a1 - 4.5f; l += 9f)
                {
                    Rechthoek(licht, R(-d - 0.08f, -d + 0.08f, l, l + 3f), Streepje, 0f, default);
                    Rechthoek(licht, R(d - 0.08f, d + 0.08f, l, l + 3f), Streepje, 0f, default);
                }
            }
            // When Kant is above 0.5, solid lines mark the outer edge of the last lane.
            if (w.Kant > 0.5f)
            {
                float kant = half + w.Stroken * w.StrookBreed;
                Rechthoek(licht, R(-kant - 0.07f, -kant + 0.07f, a0 + 4.5f, a1 - 4.5f), Streepje, 0f, default);
                Rechthoek(licht, R(kant - 0.07f, kant + 0.07f, a0 + 4.5f, a1 - 4.5f), Streepje, 0f, default);
            }
            // Crosswise bars span the lanes on one side near a0 and on the other side near a1.
            Rechthoek(licht, R(half + 0.2f, w.Breedte / 2f - 0.5f, a0 + 4.6f, a0 + 5.1f), Streepje, 0f, default);
            Rechthoek(licht, R(-w.Breedte / 2f + 0.5f, -half - 0.2f, a1 - 5.1f, a1 - 4.6f), Streepje, 0f, default);
        }

        /// <summary>
        /// Uses uv in the same units as Cel and snaps to the nearest grid line on each axis. It
        /// reports a median point when uv is within 4 units of a road line, the road's profile puts
        /// the offset on the median, and uv is more than half the crossing road's width plus 5 from
        /// the junction.
        /// </summary>
        private bool OpMiddenberm(Vector2 uv)
        {
            int ix = Mathf.RoundToInt(uv.x / Cel);
            int iy = Mathf.RoundToInt(uv.y / Cel);
            float dx = uv.x - ix * Cel;
            float dy = uv.y - iy * Cel;
            if (Mathf.Abs(dx) < 4f
                && Profiel(ix, Mathf.FloorToInt(uv.y / Cel), true).OpBerm(dx)
                && Mathf.Abs(dy) > BreedteBij(iy, ix, false) / 2f + 5f)
                return true;
            if (Mathf.Abs(dy) < 4f
                && Profiel(iy, Mathf.FloorToInt(uv.x / Cel), false).OpBerm(dy)
                && Mathf.Abs(dx) > BreedteBij(ix, iy, true) / 2f + 5f)
                return true;
            return false;
        }

        /// <summary>
        /// For each side with Kanten 0 and a pavement at least 5 wide, places a row of props at 62%
        /// of the pavement width in from the Binnen edge. Sides 0 and 2 run horizontally.
        /// </summary>
        private void StoepBomen(Blok b, int i, int j, System.Random r)
        {
            Rect binnen = b.Binnen;
            for (int kant = 0; kant < 4; kant++)
            {
                if (b.Kanten[kant] != 0 || b.Stoep[kant] < 5f) continue;
                bool liggend = kant == 0 || kant == 2;
                float rij;
                switch (kant)
                {
                    case 0: rij = binnen.yMin + b.Stoep[kant] * 0.62f; break;
                    case 2: rij = binnen.yMax - b.Stoep[kant] * 0.62f; break;
                    case 1: rij = binnen.xMax - b.Stoep[kant] * 0.62f; break;
                    default: rij = binnen.xMin + b.Stoep[kant] * 0.62f; break;
                }
                float van = liggend ? binnen.xMin : binnen.yMin;
                float tot = liggend ? binnen.xMax : binnen.yMax;
                // With 22% odds, a kiosk point is picked 30–70% along the side. NaN means none.
                float kiosk = r.NextDouble() < 0.22 ? van + (tot - van) * (0.3f + (float)r.NextDouble() * 0.4f) : float.NaN;
                for (float l = van + 8f; l < tot - 6f; l += 14f)
                {
                    Vector2 p = liggend ? new Vector2(l, rij) : new Vector2(rij, l);
                    // The first slot within 7 units of the kiosk point gets a kiosk turned
                    // perpendicular to the side's normal. The point is then cleared so only one
                    // kiosk is placed.
                    if (!float.IsNaN(kiosk) && Mathf.Abs(l - kiosk) < 7f)
                    {
                        Vector2 n = Normalen[kant];
                        b.Props.Add(new Prop { Soort = 42, P = p, R = new Vector2(-n.y, n.x), Maat = 1f });
                        kiosk = float.NaN;
                    }
                    else
                    {
                        // Every other slot gets a tree prop with Maat between 1.8 and 2.4.
                        b.Props.Add(new Prop { Soort = 40, P = p, R = Vector2.right, Maat = 1.8f + (float)r.NextDouble() * 0.6f });
                    }
                }
            }
        }

        private void PlekkenVeranderd()
        {
            // The key lists each entry as key:place ids#large ids, with keys sorted and null lists
            // treated as empty. Dictionary order does not affect it, but id order within a list
            // does.
            string sleutel = string.Join("|", _plekkenPer
                .OrderBy(kv => kv.Key)
                .Select(kv => kv.Key + ":"
                    + string.Join(",", (kv.Value.plekken ?? new StraatPlek[0]).Select(p => p.id))
                    + "#"
                    + string.Join(",", (kv.Value.grote ?? new GrotePlek[0]).Select(g => g.id))));
            // Nothing is rebuilt when the key matches the last one.
            if (sleutel == _plekkenSleutel) return;
            _plekkenSleutel = sleutel;
            _plekOp.Clear();
            foreach (StraatPlekken per in _plekkenPer.Values)
            {
                // Null lists, and places whose wijk has no VlakVan, are left out of the index.
                if (per.plekken == null) continue;
                foreach (StraatPlek plek in per.plekken)
                {
                    WijkVlak vlak = VlakVan(plek.wijk);
                    if (vlak == null) continue;
                    Vector2Int cel = CelVanPunt(vlak, RuwPunt(plek));
                    if (!_plekOp.TryGetValue(cel, out List<StraatPlek> lijst))
                        _plekOp[cel] = lijst = new List<StraatPlek>();
                    lijst.Add(plek);
                }
            }
            // The cell index is complete before PlaatsGroot and Herbouw run.
            PlaatsGroot();
            Herbouw();
        }

        /// <summary>
        /// Searches square rings of radius 0 to 8 around the point's cell for the first cell whose
        /// WijkVanCel is the same instance as vlak. The Max test keeps only border cells, so nearer
        /// rings win, and within a ring dx then dy run upward. It checks at most 289 cells and
        /// falls back to the point's own cell.
        /// </summary>
        private Vector2Int CelVanPunt(WijkVlak vlak, Vector2 wereld)
        {
            Vector2 raster = NaarRaster(wereld);
            int cx = Mathf.FloorToInt(raster.x / Cel);
            int cy = Mathf.FloorToInt(raster.y / Cel);
            for (int ring = 0; ring <= 8; ring++)
                for (int dx = -ring; dx <= ring; dx++)
                    for (int dy = -ring; dy <= ring; dy++)
                        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) == ring && ReferenceEquals(WijkVanCel(cx + dx, cy + dy), vlak))
                            return new Vector2Int(cx + dx, cy + dy);
            return new Vector2Int(cx, cy);
        }

        /// <summary>
        /// Scans every cell list in turn and returns the first cell containing p, or null if p is
        /// not indexed.
        /// </summary>
        private Vector2Int? CelVanPlek(StraatPlek p)
        {
            foreach (var kv in _plekOp)
                if (kv.Value.Contains(p)) return kv.Key;
            return null;
        }

        /// <summary>
        /// Maps "clubdeur" to "club" and returns the other listed types unchanged. Any other
        /// string, including null, gives null.
        /// </summary>
        private static string ZaakVanType(string type)
        {
            switch (type)
            {
                case "clubdeur":
                    return "club";
                case "winkel":
                case "nachtwinkel":
                case "juwelier":
                case "casino":
                case "gokhal":
                case "markt":
                case "hotel":
                case "kantoor":
                case "supermarkt":
                    return type;
                default:
                    return null;
            }
        }
    }
}
