/*
 * Builds the houses and other buildings inside one city block and inside a central square, all
 * drawn from one shared System.Random, so the order of the calls fixes the result. StijlVan turns
 * a kind of building into a style with ranges for width, depth and height. Bouwblok first adds a
 * kavel that covers the whole field. It then adds rows along each open side, rotated rows along
 * every lane, loose buildings to fill the rest, and sometimes a shop and pools. Every placement is
 * tested only against the kavels added from the index `start` onward, and against the lanes. Rij
 * carries the field _plintVorige from one building in a row to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Straat
{
    /// <summary>
    /// Jouw stad — jouw wijk. De bebouwing volgt de bouwgrond:
    /// GEVEL  = rij kavels langs een rooilijn of langs een laan.
    /// BLOK   = wat van het bouwvlak overblijft, wordt ingevuld.
    /// </summary>
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Each kind maps to ranges that are sampled evenly elsewhere: W0..W1 for the width along
        /// the row, D0..D1 for the depth and H0..H1 for the height. Gap is the spacing and Voor the
        /// setback. Any kind not listed, including null, gets the default case.
        /// </summary>
        Bouwstijl StijlVan(string soort, CelBeeld cb)
        {
            // The cell height is clamped before any tall style scales from it. For Hoogte 20,
            // stadsblok gets H0 = clamp(14, 9, 26) = 14 and H1 = clamp(22, 11, 30) = 22. For
            // Hoogte 500, h becomes 120, so toren gets H0 = 120 and H1 = clamp(240, 50, 200) =
            // 200.
            float h = Mathf.Clamp(cb.Hoogte, 6f, 120f);
            Bouwstijl st;
            switch (soort)
            {
                // The setback depends on the cell: 3 when Ligging is above 0.5, and 0.5 otherwise.
                case "rijtjeshuis":  st = new Bouwstijl
                {
                    W0 = 5f, W1 = 6.5f, D0 = 9, D1 = 11f, H0 = 6, H1 = 8.5f,
                    Gap = 0, Voor = cb.Ligging > 0.5f ? 3f : 0.5f, Dicht = true, Dak = 1,
                    Tuin = true, Zaak = .03f
                }; break;
                case "grachtenpand": st = new Bouwstijl
                {
                    W0 = 4.6f, W1 = 7, D0 = 11f, D1 = 14f, H0 = 11f, H1 = 16f,
                    Gap = 0, Voor = 0, Dicht = true, Dak = 1, Zaak = .10f
                }; break;
                case "stadsblok":    st = new Bouwstijl
                {
                    W0 = 10f, W1 = 17f, D0 = 12f, D1 = 15f, H0 = Mathf.Clamp(h * .7f, 9, 26),
                    H1 = Mathf.Clamp(h * 1.1f, 11f, 30f), Gap = 0, Dicht = true, Dak = 0, Zaak = .14f
                }; break;
                case "vrijstaand":   st = new Bouwstijl
                {
                    W0 = 8f, W1 = 11f, D0 = 8, D1 = 10, H0 = 5, H1 = 7,
                    Gap = 7f, Voor = 6, Dak = 1, Tuin = true, Zaak = .01f
                }; break;
                case "villa":        st = new Bouwstijl
                {
                    W0 = 13f, W1 = 18f, D0 = 11f, D1 = 15f,
                    H0 = 6, H1 = 8, Gap = 12f, Voor = 9f, Dak = 0, Tuin = true, Zaak = 0
                }; break;
                // Both labels share one style, but Naam keeps whichever string was asked for.
                case "houten_huis": case "paalwoning":
                    st = new Bouwstijl { W0 = 7f, W1 = 10f, D0 = 7f, D1 = 9, H0 = 5, H1 = 7,
                                        Gap = 4f, Voor = 4, Dak = 1, Tuin = true }; break;
                case "flat":         st = new Bouwstijl
                {
                    W0 = 16f, W1 = 32, D0 = 11f, D1 = 14f, H0 = Mathf.Clamp(h * .8f, 12, 40),
                    H1 = Mathf.Clamp(h * 1.3f, 14f, 50f), Gap = 9f, Voor = 6, Dak = 2, Tuin = true,
                    Zaak = .05f
                }; break;
                case "plattenbau":   st = new Bouwstijl
                {
                    W0 = 36f, W1 = 56f, D0 = 11f, D1 = 13f, H0 = Mathf.Clamp(h, 15, 45f),
                    H1 = Mathf.Clamp(h * 1.4f, 18f, 50f), Gap = 14f, Voor = 8f, Dak = 2,
                    Tuin = true
                }; break;
                case "kantoor":      st = new Bouwstijl
                {
                    W0 = 18f, W1 = 28f, D0 = 14f, D1 = 20, H0 = Mathf.Clamp(h, 14f, 40f),
                    H1 = Mathf.Clamp(h * 1.4f, 16f, 60f), Gap = 6f, Voor = 4f,
                    Dak = 2, Zaak = .05f
                }; break;
                case "toren":        st = new Bouwstijl
                {
                    W0 = 18f, W1 = 26f, D0 = 18f, D1 = 26f,
                    H0 = Mathf.Clamp(h * 1.2f, 40f, 120), H1 = Mathf.Clamp(h * 2, 50, 200),
                    Gap = 12f, Voor = 6f, Dak = 2
                }; break;
                case "winkelpand":   st = new Bouwstijl
                {
                    W0 = 7f, W1 = 11f, D0 = 10f, D1 = 14f, H0 = 4.5f, H1 = 8f,
                    Gap = 0, Dicht = true, Dak = 2, Zaak = .35f, Vorm = 8
                }; break;
                case "pakhuis":      st = new Bouwstijl
                {
                    W0 = 9f, W1 = 13, D0 = 16f, D1 = 22f, H0 = 12f, H1 = 18f,
                    Gap = 0, Dicht = true, Dak = 1, Zaak = .06f, Vorm = 7
                }; break;
                case "loods":        st = new Bouwstijl
                {
                    W0 = 24f, W1 = 36f, D0 = 20f, D1 = 28f,
                    H0 = 7f, H1 = 9f, Gap = 6f, Voor = 4f,
                    Dak = 2, Zaak = .08f, Vorm = 1, Raam = .06f
                }; break;
                case "shophouse":    st = new Bouwstijl
                {
                    W0 = 4.5f, W1 = 6f, D0 = 12f, D1 = 16f, H0 = Mathf.Clamp(h * .6f, 8f, 18), H1 = Mathf.Clamp(h * .9f, 10f, 24f),
                    Gap = 0, Dicht = true, Dak = 2, Zaak = .40f, Vorm = 8
                }; break;
                case "blokwoning":   st = new Bouwstijl
                {
                    W0 = 6f, W1 = 9f, D0 = 7f, D1 = 10f, H0 = 3.2f, H1 = 10f,
                    Gap = 1.5f, Voor = 1f, Dak = 2, Zaak = .06f
                }; break;
                case "zelfbouw": case "hut":
                    st = new Bouwstijl { W0 = 3.5f, W1 = 6f, D0 = 3.5f, D1 = 6f,
                                        H0 = 2.6f, H1 = 5f, Gap = .8f, Voor = .5f, Dak = 2 }; break;
                case "compound": case "binnenplaatswoning":
                    st = new Bouwstijl { W0 = 12f, W1 = 16, D0 = 12f, D1 = 16, H0 = 4f, H1 = 7f, Gap = 3f, Voor = 2f, Dak = 2 }; break;
                // The fallback is a closed row with no setback, so an unknown kind still forms a
                // gapless street wall.
                default:             st = new Bouwstijl
                {
                    W0 = 8f, W1 = 12, D0 = 10f, D1 = 13, H0 = 6, H1 = 10f,
                    Gap = 0, Dicht = true, Dak = 0, Zaak = .08f
                }; break;
            }
            // Naam is set once after the switch so that every case, the default included, records
            // the requested string.
            st.Naam = soort;
            return st;
        }

        /// <summary>
        /// Wanden op hun schaal kleuren in plaats van in stadsbrede standaardkleuren.
        /// </summary>
        Color GevelVan(CelBeeld cb, System.Random r, float hoogte)
        {
            // The local palette is used only when the building is below 28 and the list is not
            // empty. Taller buildings, or cells without a palette, fall back to GevelKleur.
            var lokaal = cb.Om?.gevel?.kleuren;
            if (hoogte < 28f && lokaal != null && lokaal.Length > 0)
            {
                var basis = Hex(lokaal[r.Next(lokaal.Length)].TrimStart('#'));
                // The picked colour is brightened by a factor from 1.55 to 1.95, and each channel
                // is capped at 1. A channel of 0.4 times 1.7 gives 0.68, while 0.6 times 1.7 is
                // capped to 1.
                float re = 1.55f + (float)r.NextDouble() * 0.4f;
                return new Color(Mathf.Min(1f, basis.r * re), Mathf.Min(1f, basis.g * re), Mathf.Min(1f, basis.b * re));
            }

            return GevelKleur(r, hoogte);
        }

        /// <summary>
        /// A roof material chosen from the cell's environment sets the colour. It also sets
        /// dakVorm, but only when the style left it at 0, so a roof shape that a style sets stays
        /// in place. If there is no material, or one that is not listed, the colour comes from the
        /// city type and dakVorm is left unchanged.
        /// </summary>
        Color DakVan(CelBeeld cb, System.Random r, ref byte dakVorm)
        {
            // r is only used here when roof data exists. Without it the empty string matches no
            // case and control falls through to the city-type palettes.
            string dk = cb.Om?.dak != null
                ? Omgeving.Kies(cb.Om.dak, (float)r.NextDouble()) : "";
            switch (dk)
            {
                case "plat":
                    if (dakVorm == 0) dakVorm = 2;
                    return Kleur(r, "4a4a48", "55534e", "3f3f3d");
                case "pannen":
                    if (dakVorm == 0) dakVorm = 1;
                    return Kleur(r, "a0522d", "b0603a", "8a4a30", "9a5a3a");
                case "golfplaat":
                    if (dakVorm == 0) dakVorm = 2;
                    return Kleur(r, "8a8f94", "9b6a3f", "6f7479", "a0522d");
                case "pagode":
                    if (dakVorm == 0) dakVorm = 1;
                    return Kleur(r, "3e4a46", "4a4038", "2f3a38");
                case "riet":
                    if (dakVorm == 0) dakVorm = 1;
                    return Kleur(r, "6e5a3a", "7a6440", "5e4e34");
            }
            switch (cb.Type)
            {
                case Stadstype.ZuidAmerikaans: return Kleur(r, "c96a3b", "3b7fc9", "d8b84a", "4aa36b", "b8b1a4", "c94a6a");
                case Stadstype.Afrikaans:      return Kleur(r, "8a8f94", "9b6a3f", "6f7479", "a0522d");
                case Stadstype.Aziatisch:      return Kleur(r, "5a6470", "6a7684", "4a5560", "7a8088");
                default: return Kleur(r, "5a3a30", "4a3a34", "6a4034", "3e3a38", "5e4a40");
            }
        }

        /// <summary>
        /// The roof colour and then the height are drawn from r in that order. The facade colour
        /// instead uses its own Random, seeded from _seed and the rect's minimum corner rounded to
        /// tenths (xMin 12.34 gives 123). The same spot therefore always gets the same facade,
        /// whatever state r is in.
        /// </summary>
        Kavel Bouw(Rect h, in Bouwstijl s, CelBeeld cb, System.Random r, string spec, float draai = 0f, float voet = 0f)
        {
            var dakVorm = s.Dak;
            Color d = DakVan(cb, r, ref dakVorm);
            float hg = s.H0 + (float)r.NextDouble() * (s.H1 - s.H0);
            var k = Gebouw(h, d, hg, r, spec, s.Zaak);
            k.Hoogte = hg;
            k.Gevel = GevelVan(cb, new System.Random(Hash(_seed, Mathf.RoundToInt(h.xMin * 10f),
                Mathf.RoundToInt(h.yMin * 10f))), hg);
            k.DakVorm = dakVorm; k.Draai = draai; k.Voet = voet; k.Vorm = s.Vorm;
            // Raam is overwritten only when the style gives a positive value, so any value Gebouw
            // set is kept otherwise.
            if (s.Raam > 0) k.Raam = s.Raam;
            return k;
        }

        void Bouwblok(Blok b, int i, int j, Rect veld, System.Random r, CelBeeld cb, string spec,
            bool rijk, bool arm, List<Laan> lanen, List<List<Vector2>> punten)
        {
            // soort drives the side rows and the pools. soort2 only checks the first lane: if it
            // is narrower than 5, a region-specific narrow kind is used. Large kinds are swapped
            // for houses, so the lane rows and the fill-in use smaller buildings.
            string soort = KiesBouw(cb, spec, rijk, r);
            var stijl = StijlVan(soort, cb);
            // Hele smalle laan: de rij past niet — dan een keuze per wereldstreek.
            string soort2 = lanen.Count > 0 && lanen[0].Breed < 5f ?
                (cb.Type == Stadstype.Aziatisch ? "shophouse"
                : cb.Type == Stadstype.Europees ? "rijtjeshuis" : "blokwoning")
                : soort is "flat" or "plattenbau" or "kantoor" or "toren" or "stadsblok"
                ? (cb.Type == Stadstype.Amerikaans ? "vrijstaand" : "rijtjeshuis")
                : soort;
            var randStijl = StijlVan(soort2, cb);
            // This field kavel comes before `start`, so the overlap checks never treat it as an
            // obstacle. Its Soort is 1 for garden styles or cells with Dicht below .55, and 3
            // otherwise.
            b.Kavels.Add(new Kavel
            {
                R = veld,
                Soort = (stijl.Tuin || cb.Dicht < .55f) ? (byte)1 : (byte)3
            });
            // All overlap tests in this block only look from this index onward, so kavels that
            // were in b.Kavels before this block's own buildings are ignored.
            int start = b.Kavels.Count;
            // Indexed by side: each entry holds the depth that side's row took up, and it stays 0
            // for closed sides.
            float[] vr = new float[4];
            // Eerst noord en zuid, dan oost en west — die laatste beginnen pas na de diepte van de eerste.
            foreach (int ei in new[] { 0, 2, 1, 3 })
            {
                Kant kn = b.Kanten[ei];
                if (kn == Kant.Dicht) continue;
                var st = stijl;
                // A copy of the style is changed here, so other sides keep the original setback.
                if (kn == Kant.Steeg) st.Voor = 0;
                if (kn == Kant.Gracht && cb.Type == Stadstype.Europees && stijl.Dicht)
                    st = StijlVan("grachtenpand", cb);
                // This 25% redraw replaces the whole style, so an alley side that is redrawn keeps
                // the new style's own setback.
                if (r.NextDouble() < .25)
                    st = StijlVan(KiesBouw(cb, spec, rijk, r), cb);
                vr[ei] = Rij(b, veld, ei, st, cb, spec, r, lanen, punten, start,
                    ei is 1 or 3 ? vr[0] : 0, ei is 1 or 3 ? vr[2] : 0);
            }

            // Schuine lanen: langs elke laan een rij kavels die met de laan mee draait.
            for (int li = 0; li < lanen.Count; li++)
                LangsLaan(b, veld, lanen[li], punten[li], randStijl, cb, spec, r, lanen, punten, start);

            // Wat nog over is: invullen.
            var invul = stijl.Tuin ? stijl : randStijl;
            Invullen(b, veld, invul, cb, spec, r, lanen, punten, start);

            // Dichte wijk: soms een winkeltje midden in het blok.
            if (!stijl.Tuin && cb.Dicht > .6f && r.NextDouble() < 0.5)
            {
                var c = veld.center;
                var tent = new Rect(c.x - 5f, c.y - 4f, 10f, 8f);
                if (VrijVak(b, tent, start, 1f) && VrijVanLanen(lanen, punten, tent.center, 5f, 4f, 0, 1f))
                    b.Kavels.Add(Bouw(tent, StijlVan("winkelpand", cb), cb, r, spec));
            }

            // Villa's en rijke vrijstaande huizen: zwembad naast het huis.
            if (soort == "villa" || (cb.Type == Stadstype.Amerikaans && soort == "vrijstaand") && rijk)
                Zwembaden(b, start, r);
        }

        /// <summary>Rij van cellen langs één rooilijn; levert de diepte op die de rij dán in bezit heeft.</summary>
        float Rij(Blok b, Rect veld, int e, in Bouwstijl s, CelBeeld cb, string spec,
            System.Random r, List<Laan> lanen, List<List<Vector2>> punten, int start, float van0, float van1)
        {
            // Noord/zuid-randen lopen langs X, oost/west langs Y. In de hoeken blijft een restant vrij.
            bool langsX = e == 0 || e == 2;
            // Only east and west rows use van0 and van1, which shorten the start and the end so
            // they do not enter the north and south rows.
            float t0 = langsX ? veld.xMin : veld.yMin + van0;
            float t1 = langsX ? veld.xMax : veld.yMax - van1;
            // Depth is capped at half the field's extent across the row, minus the setback. This
            // keeps opposite rows apart.
            float diepte = (langsX ? veld.height : veld.width) * .5f;
            // A side shorter than one minimum width gets no buildings and reports a depth of 0.
            if (t1 - t0 < s.W0) return 0;
            // Spaced styles start at a random offset of up to half a gap, so rows on different
            // sides do not line up.
            float vg = 0; float t = t0 + (s.Gap > 0 ? (float)r.NextDouble() * s.Gap * .5f : 0);
            int n = 0;
            // n only counts rejected spots, so 40 failures end the row even if space is left.
            while (t < t1 - .5f && n < 40)
            {
                float w = s.W0 + (float)r.NextDouble() * (s.W1 - s.W0);
                // The last building is stretched or shrunk to end exactly at t1, unless the
                // remainder is under 60% of W0. With W0 = 5, a remainder of 2.5 ends the row,
                // while 4 gives w = 4.
                if (t + w > t1) { if (t1 - t < s.W0 * .6f) break; w = t1 - t; }
                float d = Mathf.Min(s.D0 + (float)r.NextDouble() * (s.D1 - s.D0), diepte - s.Voor);
                // A depth under 4, which happens when the field is shallow or the setback is
                // large, ends the whole row.
                if (d < 4f) break;
                // The setback varies from 80% to 120% of Voor per building.
                float v = s.Voor > 0 ? s.Voor * (.8f + (float)r.NextDouble() * .4f) : 0;
                // Side 0 hangs down from yMin, side 2 from yMax, side 1 from xMax and side 3 from
                // xMin. Each rect is offset by the setback v and is d deep.
                Rect m = e == 0
                    ? Rect.MinMaxRect(t, veld.yMin + v, t + w, veld.yMin + v + d)
                    : e == 2
                    ? Rect.MinMaxRect(t, veld.yMax - v - d, t + w, veld.yMax - v)
                    : e == 1
                    ? Rect.MinMaxRect(veld.xMax - v - d, t, veld.xMax - v, t + w)
                    : Rect.MinMaxRect(veld.xMin + v, t, veld.xMin + v + d, t + w);
                if (VrijVak(b, m, start, 0.05f) && VrijVanLanen(lanen, punten, m.center, m.width / 2, m.height / 2, 0, 0.8f))
                {
                    // The footprint is passed through Krimp with 0.15 after the free-space test,
                    // so the test is made on the full plot rect m.
                    var o = Bouw(Krimp(m, 0.15f), s, cb, r, spec, 0, 0);
                    if (s.Gap <= 0.01f) o.Verberg = (byte)(e == 0 || e == 2 ? 10 : 5);
                    // A plinth needs no Zaak, a height of at least 5, Vorm 0 or 8, and a roll
                    // under _plintKans. KiesPlint sees the previous plinth, and any building
                    // without one resets _plintVorige to 0, so only direct neighbours are chained.
                    if (o.Zaak == null && o.Hoogte >= 5f
                        && (o.Vorm == 0 || o.Vorm == 8) && r.NextDouble() < _plintKans)
                    {
                        o.Plint = KiesPlint(r, _plintVorige, spec);
                        _plintVorige = o.Plint;
                    }
                    else _plintVorige = 0;
                    b.Kavels.Add(o);
                    // The deepest setback plus depth becomes the value returned, which the caller
                    // uses to shorten the side rows.
                    vg = Mathf.Max(vg, v + d);
                    // After a placement, t moves by the width plus 70% to 130% of the gap.
                    t += w + s.Gap * (.7f + (float)r.NextDouble() * .6f);
                }
                else { t += Mathf.Max(2f, w * .5f); n++; }
            }
            return vg;
        }

        /// <summary>
        /// Rij kavels langs een (schuine) laan, aan beide kanten, gedraaid met de laan mee;
        /// elke plek wordt eerst getoetst tegen veld, lanen en overlap.
        /// </summary>
        void LangsLaan(Blok b, Rect veld, in Laan l, List<Vector2> pts, in Bouwstijl s,
            CelBeeld cb, string spec, System.Random r, List<Laan> lanen, List<List<Vector2>> punten, int start)
        {
            // The lane's length is the sum of its segments. Lanes under 6 get no buildings.
            float tot = 0f;
            for (int i = 0; i + 1 < pts.Count; i++) tot += (pts[i + 1] - pts[i]).magnitude;
            if (tot < 6f) return;
            // sy = 1 and sy = -1 place one row on each side of the lane.
            foreach (float sy in new[] { 1f, -1f })
            {
                float t = 3f + (float)r.NextDouble() * 3f;
                while (t < tot - 3f)
                {
                    float w = s.W0 + (float)r.NextDouble() * (s.W1 - s.W0);
                    float d = s.D0 + (float)r.NextDouble() * (s.D1 - s.D0);
                    // Lanes with Soort 0 use a setback of at least 2.5, or 70% of Voor. Other
                    // lanes use at least 0.5, or 30% of Voor.
                    float v = l.Soort == 0 ? Mathf.Max(2.5f, s.Voor * .7f) : Mathf.Max(.5f, s.Voor * .3f);
                    // The lane is sampled at the middle of the building being placed, so its
                    // rotation follows the local direction.
                    var (pos, tgt) = OpLaan(pts, t + w / 2f);
                    var normaal = new Vector2(-tgt.y, tgt.x) * sy;
                    // The centre sits out along the normal by the lane's edge distance, plus the
                    // setback, plus half the depth.
                    var m = pos + normaal * (LaanRand(l) + v + d / 2f);
                    // Draai beperkt tot ±45°; daarboven wisselen breedte en diepte.
                    float draai = Mathf.Repeat(Mathf.Atan2(tgt.y, tgt.x) * Mathf.Rad2Deg + 45f, 180f) - 45f;
                    float hw = w / 2f, hd = d / 2f;
                    if (draai > 45f) { draai -= 90f; (hw, hd) = (hd, hw); }
                    if (Krimp(veld, .3f).Contains(m) && BinnenVeld(veld, m, hw, hd, draai)
                        && VrijVanLanen(lanen, punten, m, hw, hd, draai, .3f)
                        && VrijGedraaid(b, start, m, hw, hd, draai, .4f))
                    {
                        // The rect only holds the centre and the half extents. The rotation
                        // travels separately in Kavel.Draai.
                        var rect = Rect.MinMaxRect(m.x - hw, m.y - hd, m.x + hw, m.y + hd);
                        var k = Bouw(rect, in s, cb, r, spec, draai, 0);
                        // The direction from the building to the lane is rotated into the
                        // building's own frame by -draai. The Normalen entry with the largest dot
                        // product is chosen and stored one-based in Voor.
                        float cs = Mathf.Cos(-draai * Mathf.Deg2Rad), sn = Mathf.Sin(-draai * Mathf.Deg2Rad);
                        var evLa = new Vector2(-normaal.x * cs + normaal.y * sn, -normaal.x * sn - normaal.y * cs);
                        int e2 = 0;
                        for (int i = 1; i < 4; i++)
                            if (Vector2.Dot(Normalen[i], evLa) > Vector2.Dot(Normalen[e2], evLa)) e2 = i;
                        k.Voor = (byte)(e2 + 1);
                        b.Kavels.Add(k);

                        // Gewone laan met ruime kavels: soms een pad naar de gevel, af en toe met een auto erop.
                        if (l.Soort == 0 && s.Gap >= 3.5f && r.NextDouble() < .7)
                        {
                            var u = pos + tgt * (w / 2f + 1.7f)
                                  + normaal * (l.Breed / 2f + 0.3f);
                            var dip = LaanStoep + v + d * .7f;
                            // The path is only added if its end point, dip along the normal, lies
                            // inside the field after Krimp.
                            if (Krimp(veld, .5f).Contains(u + normaal * dip))
                            {
                                b.Props.Add(new Prop { Soort = 47, P = u, R = normaal, Maat = dip });
                                // In 45% of those cases a vehicle prop is placed at the setback
                                // line, with a Sedan colour from two random draws.
                                if (r.NextDouble() < .45)
                                    b.Props.Add(new Prop
                                    {
                                        Soort = 2, P = u + normaal * (LaanStoep + v),
                                        R = normaal, Maat = 1f,
                                        Kleur = StraatVoertuigen.Kleur(StraatVoertuigen.Soort.Sedan,
                                            r.NextDouble(), r.NextDouble()),
                                    });
                            }
                        }
                        // On a failure t moves a fixed 3.5, so the scan goes forward even when
                        // every spot is taken.
                        t += w + Mathf.Max(.3f, s.Gap * (.6f + (float)r.NextDouble() * .6f));
                    }
                    else t += 3.5f;
                }
            }
        }

        /// <summary>
        /// Overgebleven bouwvlak: losse gebouwen op vrije plekken binnen het veld, licht gedraaid.
        /// </summary>
        void Invullen(Blok b, Rect veld, in Bouwstijl s, CelBeeld cb, string spec,
            System.Random r, List<Laan> lanen, List<List<Vector2>> punten, int start)
        {
            float opp = veld.width * veld.height;
            // The count grows with area and density. A 60 by 60 field (3600) gives 4 × lerp(.5,
            // 1.2, Dicht): 2 at Dicht 0 and 5 (4.8 rounded) at Dicht 1. It is capped at 8.
            int max = Mathf.Min(8, Mathf.RoundToInt(opp / 900f * Mathf.Lerp(.5f, 1.2f, cb.Dicht)));
            // The clearance from existing buildings is at least 2.5, or 60% of the gap.
            float drempel = Mathf.Max(2.5f, s.Gap * .6f);
            // The attempt limit of max × 4 is read again each pass, and max drops with each
            // placement, so every success shrinks the remaining attempts.
            for (int n = 0; n < max * 4 && max > 0; n++)
            {
                float hw = (s.W0 + (float)r.NextDouble() * (s.W1 - s.W0)) / 2;
                float hd = (s.D0 + (float)r.NextDouble() * (s.D1 - s.D0)) / 2;
                // The centre keeps 2 clear from each side. When the field is too narrow, Max(.1,
                // …) prevents a negative range and BinnenVeld rejects the spot.
                var m = new Vector2(
                    veld.xMin + hw + 2f + (float)r.NextDouble() * Mathf.Max(.1f, veld.width - 2f * hw - 4f),
                    veld.yMin + hd + 2f + (float)r.NextDouble() * Mathf.Max(.1f, veld.height - 2f * hd - 4f));
                float rot;
                // Europees and Dorp cells rotate up to ±15°, and every other type up to ±5°.
                rot = cb.Type == Stadstype.Europees || cb.Type == Stadstype.Dorp ? ((float)r.NextDouble() - .5f) * 30f : ((float)r.NextDouble() - .5f) * 10f;
                if (!BinnenVeld(veld, m, hw, hd, rot) || !VrijVanLanen(lanen, punten, m, hw, hd, rot, 2f)
                    || !VrijGedraaid(b, start, m, hw, hd, rot, drempel)) continue;
                b.Kavels.Add(Bouw(Rect.MinMaxRect(m.x - hw, m.y - hd, m.x + hw, m.y + hd), in s, cb, r, spec, rot));
                if (--max <= 0) break;
            }
        }

        /// <summary>Positie en gangrichting op lijn [pts] op lengte t.</summary>
        static (Vector2, Vector2) OpLaan(List<Vector2> pts, float t)
        {
            // The loop walks the segments, taking away each length until t falls inside one. The
            // last segment also catches any t past the end, and Clamp01 pins it to the end point.
            // The direction is the unit segment vector.
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                var d = pts[i + 1] - pts[i];
                float len = d.magnitude;
                if (t <= len || i + 2 == pts.Count)
                    return (pts[i] + d * Mathf.Clamp01(t / Mathf.Max(1e-4f, len)), d / Mathf.Max(1e-4f, len));
                t -= len;
            }
            // This is reached when the loop never runs, that is when pts has a single point.
            return (pts[0], Vector2.right);
        }

        /// <summary>Past de gedraaide rechthoek helemaal binnen het veld?</summary>
        static bool BinnenVeld(Rect veld, Vector2 m, float hw, float hd, float a)
        {
            // The half extents of the rotated rect's axis-aligned bounds. With hw 4 and hd 2 at
            // 90°, rx = 2 and rz = 4.
            float c = Mathf.Cos(a * Mathf.Deg2Rad), s = Mathf.Sin(a * Mathf.Deg2Rad);
            float rx = Mathf.Abs(c) * hw + Mathf.Abs(s) * hd;
            float rz = Mathf.Abs(s) * hw + Mathf.Abs(c) * hd;
            return m.x - rx >= veld.xMin && m.x + rx <= veld.xMax && m.y - rz >= veld.yMin && m.y + rz <= veld.yMax;
        }

        /// <summary>Check tegen alles wat er al staat, met marge.</summary>
        static bool VrijVak(Blok b, Rect h, int start, float marge)
        {
            // Only kavels of Soort 0 or 2 from start onward block a spot. The field kavel and
            // other kinds are skipped.
            for (int i = start; i < b.Kavels.Count; i++)
            {
                var k = b.Kavels[i];
                if (k.Soort != 0 && k.Soort != 2) continue;
                // Rotated kavels need the Raakt test. Unrotated ones use a rect overlap with
                // Krimp(k.R, -marge).
                if (k.Draai != 0)
                {
                    if (Raakt(h.center, h.width / 2f, h.height / 2f, 0, k.R.center,
                        k.R.width / 2f, k.R.height / 2f, k.Draai, marge)) return false;
                }
                else if (Krimp(k.R, -marge).Overlaps(h)) return false;
            }
            return true;
        }

        /// <summary>
        /// Like VrijVak, but the candidate may be rotated, so every blocking kavel goes through
        /// Raakt.
        /// </summary>
        static bool VrijGedraaid(Blok b, int start, Vector2 m, float hw, float hd, float a, float marge)
        {
            for (int i = start; i < b.Kavels.Count; i++)
            {
                var k = b.Kavels[i];
                if (k.Soort != 0 && k.Soort != 2) continue;
                if (Raakt(m, hw, hd, a, k.R.center, k.R.width / 2f, k.R.height / 2f, k.Draai, marge))
                    return false;
            }
            return true;
        }

        void Zwembaden(Blok b, int start, System.Random r)
        {
            // tot is fixed before the loop, so pools added here are not visited again as houses.
            int tot = b.Kavels.Count;
            for (int i = start; i < tot; i++)
            {
                var k = b.Kavels[i];
                // Only unrotated kavels of Soort 0 qualify, each with a 40% chance. r is only
                // drawn when the earlier checks pass.
                if (k.Soort != 0 || k.Draai != 0 || r.NextDouble() > .4) continue;
                // The pool is 4 by 7, starting 1.5 past the house's xMax and 1 above its yMin.
                // Both corners must lie inside b.Veld and it must clear the other buildings by
                // 0.8.
                var z = new Rect(k.R.xMax + 1.5f, k.R.yMin + 1f, 4f, 7f);
                if (b.Veld.Contains(z.min) && b.Veld.Contains(z.max) && VrijVak(b, z, start, .8f))
                    b.Kavels.Add(new Kavel { R = z, Soort = 2 });
            }
        }

        /// <summary>Plein: hal aan de kop, winkels langs de randen, in het midden een blikvanger, kramen en banken.</summary>
        void Hartplein(Blok b, Rect veld, System.Random r, CelBeeld cb, string spec)
        {
            b.Kavels.Add(new Kavel { R = veld, Soort = 3 }); // het plein zelf
            int start = b.Kavels.Count;
            // The hall is at most 16 wide and 30 deep, or 30% and 45% of the field. A 40 by 50
            // field gives 12 by 22.5, placed 2 from the top edge.
            float w = Mathf.Min(16f, veld.width * .3f), d = Mathf.Min(30f, veld.height * .45f);
            var markt = new Rect(veld.center.x - w / 2, veld.yMax - d - 2f, w, d);
            var t = markt;
            var os = StijlVan("pakhuis", cb);
            var pak = Bouw(t, in os, cb, r, spec);
            // The pakhuis values are overridden: fixed Vorm, height, roof shape and colours, and
            // Zaak cleared.
            pak.Vorm = 3;
            pak.Hoogte = cb.Type == Stadstype.Europees ? 11f : 15;
            pak.DakVorm = 1; pak.Zaak = null;
            pak.Gevel = Kleur(r, "8a8478", "7d7468", "9a8e7c");
            pak.Dak = Kleur(r, "3a3e44", "40444a");
            b.Kavels.Add(pak);
            var ws = StijlVan(cb.Type == Stadstype.Europees ? "rijtjeshuis" : "winkelpand", cb);
            ws.Zaak = .3f; ws.Voor = 0;
            // Side 0 is filled first. Sides 1 and 3 then start past its depth and stop d + 2 short
            // of yMax, which is where the hall begins. Side 2 is left to the hall.
            float res = Rij(b, veld, 0, in ws, cb, spec, r, b.Lanen, _laanPunten, start, 0, 0);
            Rij(b, veld, 1, in ws, cb, spec, r, b.Lanen, _laanPunten, start, res, d + 2f);
            Rij(b, veld, 3, in ws, cb, spec, r, b.Lanen, _laanPunten, start, res, d + 2f);
            // The centrepiece sits midway between the back of the side 0 row and the hall's front.
            var ctr = new Vector2(veld.center.x, (veld.yMin + res + markt.yMin) / 2);
            b.Props.Add(new Prop { Soort = 10, P = ctr, R = Vector2.right, Maat = 2.4f });
            // Next(4, 8) gives 4 to 7 stalls in two rows of four, at x offsets -9.75, -3.25, 3.25
            // and 9.75, and y offsets -7 and +7.
            if (cb.Type == Stadstype.Europees || cb.Grootte >= 1)
                for (int i = r.Next(4, 8), k = 0; k < i; k++)
                    b.Props.Add(new Prop
                    {
                        Soort = 7, P = ctr + new Vector2((k % 4 - 1.5f) * 6.5f, k < 4 ? -7f : 7f),
                        R = Vector2.right, Maat = 1,
                        Kleur = Kleur(r, "7a2a24", "2a4a6a", "6a5a2a", "2a5a3a", "5a2a4a")
                    });
            // Four more props sit at the corners of an 8 by 7 rectangle around the centre.
            for (int k = 0; k < 4; k++)
                b.Props.Add(new Prop
                {
                    Soort = 8, P = ctr + new Vector2(k < 2 ? -4f : 4f, k % 2 == 0 ? -3.5f : 3.5f), R = Vector2.right, Maat = 1
                });
        }
    }
}
