/*
 * Builds the layouts of five kinds of large area (a campus, a hospital, a stadium, a distribution
 * centre and a shopping centre) by laying ground rectangles, halls, props and one marker into a
 * GrootVlak. The numbered props placed there are later drawn in 3D by TekenGrootProp into two
 * builders: boven for solid geometry and licht for light and flat overlays. The large areas in
 * _grootLijst are also drawn as coloured boxes with names on the map, and as name labels in the
 * street view; on the map, _labels collects the label rects placed so far so later names can avoid
 * them. OpEigenGui tells whether a GUI point lies on one of this component's panels, and
 * KiesZaakOp sets _gekozen from a ray.
 */
using System;
using VeltaVan.Ui;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>De campus: drie vleugels van baksteen rond een binnenplein, met bomen en een pad naar de voorkant.</summary>
        private void Universiteit(GrootVlak gv, System.Random r)
        {
            Rect rc = gv.F;
            // Each placement below is given as a side index (v or p), a distance along that side
            // bounded by lang, and a depth bounded by breed.
            int v = gv.Voor, p = gv.Buiten;
            float lang = Lengte(rc, v), breed = Diepte(rc, v);
            // raak is derived from gv.Punt. It is clamped before use so the marker always lands on
            // a building.
            float raak = TVan(rc, v, gv.Punt, 20f);

            Grond(gv, rc, 1, null);
            Grond(gv, Vak(rc, v, 0, lang, 0, 6), 3, null);
            // The wing width is 22% of the depth, kept within 12 to 18: a depth of 50 gives 11,
            // raised to 12; a depth of 70 gives 15.4; a depth of 100 gives 22, cut to 18.
            float hb = Mathf.Clamp(breed * 0.22f, 12f, 18f);
            // The colour comes from r.Next(3), so a Random with the same seed gives the same brick
            // colour. Every later draw from r shifts along with it.
            string baksteen = new[] { "8a4a32", "7a4030", "94583a" }[r.Next(3)];
            Hal(gv, Vak(rc, p, 6, lang - 6, 4f, 4f + hb), 16f, baksteen, 0.55f, 0, 1, "4a3a34");
            // The two side wings share one depth range (10 to breed - 4 - hb) and sit at the two
            // ends of side v. Each is hb wide and 6 in from the end.
            Hal(gv, Vak(rc, v, 6, 6 + hb, 10f, breed - 4f - hb), 14f, baksteen, 0.55f, 0, 1, "4a3a34");
            Hal(gv, Vak(rc, v, lang - 6 - hb, lang - 6, 10f, breed - 4f - hb), 14f, baksteen, 0.55f, 0, 1, "4a3a34");
            // A 3-wide path at the middle of side v runs from depth 6 to the end of the side
            // wings.
            Grond(gv, Vak(rc, v, lang / 2 - 1.5f, lang / 2 + 1.5f, 6, breed - 4f - hb), 3, null);
            // Six props spread evenly between the wings: i = 0 gives hb + 12 and i = 5 gives lang
            // - hb - 12. Their depth alternates between breed * 0.45 and 6 more than that.
            for (int i = 0; i < 6; i++)
                P(gv, 40, Pt(rc, v, 6 + hb + 6 + i * (lang - 2 * hb - 24) / 5f, breed * 0.45f + (i % 2) * 6), Langs(v), 2.8f);
            // Props go every 9 along the front at depth 3, skipping any within 6 of the middle so
            // the path stays open. With lang = 80, positions 37 and 46 are dropped, because |46 -
            // 40| = 6 is not greater than 6.
            for (float k = 10; k < lang - 10; k += 9)
                if (Mathf.Abs(k - lang / 2) > 6) P(gv, 1, Pt(rc, v, k, 3f), Langs(v), 6f);
            Marker(gv, "campuslab", Mathf.Clamp(raak, 6 + hb, lang - 6 - hb));
        }

        /// <summary>Het ziekenhuis: één groot gebouw met een kruis op de gevel, een helikopterplatform en ambulances.</summary>
        private void Ziekenhuis(GrootVlak gv, System.Random r)
        {
            Rect rc = gv.F;
            int v = gv.Voor, p = gv.Buiten;
            float lang = Lengte(rc, v), breed = Diepte(rc, v);
            // The hospital block covers 12% to 78% of the length, from depth 9 to at least 20 (or
            // 72% of the depth, if that is more).
            float raak = TVan(rc, v, gv.Punt, 14f);

            Grond(gv, rc, 3, null);
            float l = lang * 0.12f, rr = lang * 0.78f;
            Hal(gv, Vak(rc, v, l, rr, 9f, Mathf.Max(20f, breed * 0.72f)), 24f, "d4d4cc", 0.75f, 0, 2, "8a8e8a");
            // Prop 70 is placed at depth 8.6, just in front of the hall's depth of 9, and centred
            // on it. TekenGrootProp draws it as a raised red cross.
            P(gv, 70, Pt(rc, v, (l + rr) / 2, 8.6f), Normalen[v], 1f);
            P(gv, 69, Pt(rc, p, lang * 0.85f, Mathf.Min(10f, breed * 0.12f)), Langs(p), 7f);
            // Two props of type 73, 4 apart, stand just past the building's far end.
            P(gv, 73, Pt(rc, v, rr + 5, 6), Naar(v), 1f);
            P(gv, 73, Pt(rc, v, rr + 9, 6), Naar(v), 1f);
            // The marker is clamped to 4 inside the building's length.
            Marker(gv, "ziekenhuisapotheek", Mathf.Clamp(raak, l + 4, rr - 4));
        }

        /// <summary>Het stadion: een grasveld met lijnen, tribunes op alle vier de zijden.</summary>
        private void Stadion(GrootVlak gv, System.Random r)
        {
            Rect rc = gv.F;
            int v = gv.Voor;
            float lang = Lengte(rc, v);
            float raak = TVan(rc, v, gv.Punt, 24f);
            Grond(gv, rc, 3, null);

            // The stand depth is 16% of the shorter side, kept within 12 to 22. For an area of 100
            // by 80 this gives 12.8, so the pitch is inset by 20.8.
            float baan = Mathf.Clamp(Mathf.Min(rc.width, rc.height) * 0.16f, 12f, 22f);
            Rect veld = Krimp(rc, 6 + baan + 2);
            Grond(gv, veld, 4, "3e7a3a");
            string wit = "e8e8e0";
            // The white lines are 0.4 wide and sit on the inner edge of a rect inset 4 from the
            // pitch.
            Rect marge = Krimp(veld, 4);
            Grond(gv, Rect.MinMaxRect(marge.xMin, marge.yMin, marge.xMax, marge.yMin + 0.4f), 4, wit);
            Grond(gv, Rect.MinMaxRect(marge.xMin, marge.yMax - 0.4f, marge.xMax, marge.yMax), 4, wit);
            Grond(gv, Rect.MinMaxRect(marge.xMin, marge.yMin, marge.xMin + 0.4f, marge.yMax), 4, wit);
            Grond(gv, Rect.MinMaxRect(marge.xMax - 0.4f, marge.yMin, marge.xMax, marge.yMax), 4, wit);
            // The halfway line crosses the longer dimension: a wide pitch gets a vertical line at
            // its centre x, and a tall one gets a horizontal line.
            if (marge.width >= marge.height)
                Grond(gv, Rect.MinMaxRect(marge.center.x - 0.2f, marge.yMin, marge.center.x + 0.2f, marge.yMax), 4, wit);
            else
                Grond(gv, Rect.MinMaxRect(marge.xMin, marge.center.y - 0.2f, marge.xMax, marge.center.y + 0.2f), 4, wit);

            Rect kant = Krimp(rc, 6);
            string hek = "8e8e8a";
            // The four stands fill the band between kant (inset 6) and the pitch, leaving a 2 gap
            // at the pitch. Each spans only the pitch's own extent, so the four corners stay free
            // for the light masts. The stands across the y edges are 15 high and those on the x
            // edges are 13.
            Hal(gv, Rect.MinMaxRect(veld.xMin, kant.yMin, veld.xMax, veld.yMin - 2), 15f, hek, 0.25f, 0, 2, "6a6864");
            Hal(gv, Rect.MinMaxRect(veld.xMin, veld.yMax + 2, veld.xMax, kant.yMax), 15f, hek, 0.25f, 0, 2, "6a6864");
            Hal(gv, Rect.MinMaxRect(kant.xMin, veld.yMin, veld.xMin - 2, veld.yMax), 13f, hek, 0.25f, 0, 2, "6a6864");
            Hal(gv, Rect.MinMaxRect(veld.xMax + 2, veld.yMin, kant.xMax, veld.yMax), 13f, hek, 0.25f, 0, 2, "6a6864");

            // vier lichtmasten in de hoeken, gericht op het midden
            foreach (Vector2 hm in new[] { new Vector2(kant.xMin + 3, kant.yMin + 3), new Vector2(kant.xMax - 3, kant.yMin + 3),
                                           new Vector2(kant.xMin + 3, kant.yMax - 3), new Vector2(kant.xMax - 3, kant.yMax - 3) })
                P(gv, 68, hm, (rc.center - hm).normalized, 30f);

            // This marker is the only one in the file that is used unclamped.
            Marker(gv, "stadionpoort", raak);
        }

        /// <summary>Het distributiecentrum: een grote hal, en de containers in een rij ervoor.</summary>
        private void Distributiecentrum(GrootVlak gv, System.Random r)
        {
            Rect rc = gv.F;
            int v = gv.Voor, p = gv.Buiten;
            float lang = Lengte(rc, v), breed = Diepte(rc, v);
            float raak = TVan(rc, v, gv.Punt, 20f);
            Grond(gv, rc, 3, null);

            // The hall's depth is the area depth minus 30, but at least 20. It is measured from 4
            // in from side p.
            float hoog = Mathf.Max(20f, breed - 30f);
            Hal(gv, Vak(rc, p, 5, lang - 5, 4f, 4f + hoog), 12f,
                "8a8e92", 0.04f, 1, 2, "7a7e82");
            // de containers in een rij voor de hal
            for (float k = 10; k < lang - 8; k += 11)
                P(gv, 71, Pt(rc, p, k, 4f + hoog + 8), Naar(p), 1, Kleur(r, new[] { "c8c4b8", "3a4a6a", "6a2a2a", "2a5a3a" }));
            // Prop 21 sits 3 before the marker point, 2 in from the front.
            P(gv, 21, Pt(rc, v, raak - 3, 2), Langs(v), 1);
            Marker(gv, "laaddock", raak);
        }

        /// <summary>Het winkelcentrum: de hal met een trap naar binnen en een parkeerterrein vol auto's ervoor.</summary>
        private void Winkelcentrum(GrootVlak gv, System.Random r)
        {
            Rect rc = gv.F;
            int v = gv.Voor, p = gv.Buiten;
            float lang = Lengte(rc, v), breed = Diepte(rc, v);
            float raak = TVan(rc, v, gv.Punt, 20f);
            Grond(gv, rc, 3, null);

            // The hall's depth is 55% of the area depth, but at least 18.
            float hg = Mathf.Max(18f, breed * 0.55f);
            Hal(gv, Vak(rc, p, 5, lang - 5, 4f, 4f + hg), 11f, "a89a86", 0.8f, 8, 2, "6a6660");
            // Clamping to 14..lang - 14 keeps the 16-wide entrance block (trap ± 8) at least 6
            // from each end, inside the hall's range of 5 to lang - 5.
            float trap = Mathf.Clamp(raak, 14f, lang - 14f);
            Hal(gv, Vak(rc, p, trap - 8, trap + 8, 4f + hg, 4f + hg + 5), 9f, "4c6274", 0.85f, 0, 2, "8a8e92");
            // de vakken op het terrein, een deel ervan bezet in willekeurige kleuren
            for (float k = 4f + hg + 7; k < breed - 4; k += 6)
                for (float j = 6; j < lang - 6; j += 2.8f)
                {
                    // Bays within 4 of the entrance line are skipped, which leaves a lane in front
                    // of it.
                    if (Mathf.Abs(j - trap) < 4) continue;
                    Vector2 hp = Pt(rc, p, j, k);
                    P(gv, 15, hp, Naar(p), 5f);
                    // About 55% of bays get a car, drawn with a random hue, saturation 0.35 and
                    // brightness 0.3 to 0.55. Each bay consumes one to four values from r, so the
                    // layout depends on the order of the loops.
                    if (r.NextDouble() < 0.55)
                        P(gv, 2, hp, Naar(p), 1, Color.HSVToRGB((float)r.NextDouble(), 0.35f, 0.3f + (float)r.NextDouble() * 0.25f));
                }
            Marker(gv, "winkelcentrum", trap);
        }

        /// <summary>
        /// De zaken die alleen bij de grote vlakken horen: in 3D getekend, met hun eigen licht.
        /// </summary>
        private void TekenGrootProp(Bouwer boven, Bouwer licht, Prop p, Vector2 pos, Vector2 r, Vector2 n)
        {
            // Prop kinds not listed here draw nothing. Several cases set boven.Z for one draw and
            // then set it back to 0; without the reset, the height would carry over to the next
            // draws on the same builder.
            switch (p.Soort)
            {
                case 60:
                    // A flat strip Maat long along r and 0.9 wide across n is drawn on the light
                    // layer at 55% alpha.
                    licht.Quad(pos - r * (p.Maat / 2) - n * 0.45f, pos - r * (p.Maat / 2) + n * 0.45f,
                               pos + r * (p.Maat / 2) + n * 0.45f, pos + r * (p.Maat / 2) - n * 0.45f, Alfa(Hex("e8e4d8"), 0.55f));
                    break;
                case 61:
                    licht.Gloed(pos, 1.6f, new Color(1f, 0.85f, 0.45f, 0.55f), 8);
                    boven.Z = 0.1f;
                    boven.Schijf(pos, 0.18f, Hex("ffe0a0"), 6);
                    boven.Z = 0f;
                    break;
                case 62: // schip
                    {
                        // Maat scales the ship's lengths and widths. The height arguments (1.2 to
                        // 9.5) are absolute.
                        float h = p.Maat;
                        Color pct = Nacht(p.Kleur.a > 0 ? p.Kleur : Hex("e8e8e4"), 0.7f);
                        Color pted = Nacht(Hex("9a9ea4"), 0.7f);
                        boven.Z = 0.02f;
                        // The shadow is drawn first, slightly raised and offset by SchaduwWereld *
                        // 2, so the hull lies over it.
                        Doos(boven, pos + SchaduwWereld * 2f, r, 14f * h, 1.8f * h, new Color(0, 0, 0, 0.35f), 0f);
                        boven.Z = 0f;
                        Kist(boven, pos, r, 14f * h, 1.8f * h, 1.2f, 4.6f, Maal(pct, 1.1f), pct);
                        Kist(boven, pos + r * 13.2f * h, r, 1.2f * h, 1.3f * h, 1.6f, 4.2f, Maal(pct, 1.05f), pct);
                        Kist(boven, pos + r * 13.6f * h, r, 0.5f * h, 1.0f * h, 3.4f, 4.0f, Hex("1a2430"), Hex("1a2430"));
                        Kist(boven, pos + r * 1f * h, r, 2.6f * h, 15f * h, 2.4f, 2.9f, Maal(pted, 1.15f), pted);
                        foreach (float s in new[] { -1f, 1f })
                            Kist(boven, pos + r * 2.4f * h + n * (s * 6f * h), r, 1.8f * h, 0.9f * h, 1f, 2.6f, Hex("5a5e64"), Hex("4a4e54"));
                        Kist(boven, pos - r * 12.5f * h, r, 1.4f * h, 5.5f * h, 4.2f, 4.6f, Maal(pted, 1.1f), pted);
                        Kist(boven, pos - r * 12.6f * h, r, 1.6f * h, 0.25f, 4.6f, 9.5f, Maal(pct, 0.9f), Maal(pct, 0.8f));
                        boven.Z = 9.6f;
                        boven.Gloed(pos - r * 12.6f * h, 1.4f, new Color(1f, 0.3f, 0.25f, 0.6f), 8);
                        boven.Z = 0f;
                        // The two side lights sit 15 * h out on either side along n: green on +n
                        // and red on -n.
                        licht.Gloed(pos + n * 15 * h, 1.6f, new Color(0.3f, 1f, 0.4f, 0.5f), 8);
                        licht.Gloed(pos - n * 15 * h, 1.6f, new Color(1f, 0.25f, 0.2f, 0.5f), 8);
                        break;
                    }
                case 63:
                    {
                        // Here Maat is the shaft height. The cap, the glass band and the rim stack
                        // on top of it, up to h + 4.6, with glows at h + 2.6 and h + 6.
                        float h = p.Maat;
                        Color lct = Nacht(Hex("b8b4aa"), 0.62f);
                        Kist(boven, pos, r, 1.6f, 1.6f, 0f, h, Maal(lct, 1.1f), lct);
                        Kist(boven, pos, r, 3.6f, 3.6f, h, h + 1.2f, Maal(lct, 1.2f), lct);
                        Kist(boven, pos, r, 3.4f, 3.4f, h + 1.2f, h + 4f, Hex("2a4a5a"), Hex("3a7080"));
                        Kist(boven, pos, r, 3.8f, 3.8f, h + 4f, h + 4.6f, Maal(lct, 1.2f), lct);
                        boven.Z = h + 2.6f;
                        boven.Gloed(pos, 6f, new Color(0.5f, 0.95f, 0.9f, 0.3f), 10);
                        boven.Z = h + 6f;
                        boven.Gloed(pos, 2f, new Color(1f, 0.25f, 0.2f, 0.7f), 8);
                        boven.Z = 0f;
                        break;
                    }
                case 64:
                    {
                        float hw = p.Maat / 2;
                        Color kvl = Nacht(p.Kleur.a > 0 ? p.Kleur : Hex("2a3a5a"), 0.6f);
                        boven.Z = 0.03f;
                        Doos(boven, pos, r, hw + 1, 7.5f, new Color(0, 0, 0, 0.3f), 0f);
                        boven.Z = 0f;
                        Kist(boven, pos, r, hw, 6.5f, 0, 4.0f, Maal(kvl, 1.1f), kvl);
                        Kist(boven, pos + r * (hw - 3), r, 3, 4.5f, 0, 4.2f, Maal(kvl, 1.1f), kvl);
                        Kist(boven, pos - r * (hw - 6), r, 4, 5.5f, 4f, 14f, Hex("c8c4b8"), Hex("a8a498"));
                        // drie rijen blokken bovenop, elk een eigen kleur en hoogte
                        System.Random kr = new System.Random(Hash(Mathf.RoundToInt(p.P.x), Mathf.RoundToInt(p.P.y), 9));
                        // Columns run every 6.4 from 14 in from one end to 6 before the other, and
                        // there are three rows 4.2 apart across n. With hw = 30 there are 7
                        // columns, giving 21 blocks, each 6.6, 9.2 or 11.8 high (4 + 1..3 × 2.6).
                        for (float k = -hw + 14; k < hw - 6; k += 6.4f)
                            for (int l = -1; l <= 1; l++)
                            {
                                int vlk = 1 + kr.Next(3);
                                Color c = Nacht(Kleur(kr, new[] { "8a2a22", "2a5a8a", "3a7a4a", "a8742a", "6a6a6a", "7a3a6a" }), 0.62f);
                                Kist(boven, pos + r * k + n * (l * 4.2f), r, 3f, 2f, 4f, 4f + vlk * 2.6f, Maal(c, 1.15f), c);
                            }
                        licht.Gloed(pos - r * (hw - 6), 8f, Alfa(Lamp, 0.30f), 10);
                        break;
                    }
                case 65: // spoor
                    {
                        float hw = p.Maat / 2;
                        Color vdk = Hex("2a241e");
                        // Sleepers are 0.35 long, placed every 1.2 over the full length Maat and
                        // 2.6 across, on the light layer. The rails are two walls 0.18 high at
                        // ±0.72.
                        for (float k = -hw; k < hw; k += 1.2f)
                            licht.Quad(pos + r * k - n * 1.3f, pos + r * k + n * 1.3f, pos + r * (k + 0.35f) + n * 1.3f, pos + r * (k + 0.35f) - n * 1.3f, vdk, 0f);
                        Color rl = Hex("8a8e94");
                        foreach (float s in new[] { -0.72f, 0.72f })
                            boven.Wand(pos - r * hw + n * s, pos + r * hw + n * s, 0f, 0.18f, Maal(rl, 0.6f), rl);
                        break;
                    }
                case 66: // glazen dak
                    {
                        // The roof plane lies at 4.6 and reaches 0.6 beyond Maat on each side
                        // across n. Its +n corners are lighter than its -n corners.
                        float hw = 6f, hd = p.Maat / 2 + 0.6f;
                        Color sl = Nacht(Hex("6a7076"), 0.7f);
                        Kist(boven, pos, r, 0.15f, 0.15f, 0f, 4.4f, sl, sl);
                        boven.Quad3(pos - r * hw - n * hd, 4.6f, pos + r * hw - n * hd, 4.6f, pos + r * hw + n * hd, 4.6f, pos - r * hw + n * hd, 4.6f,
                                    Alfa(Hex("8aa0b0"), 0.5f), Alfa(Hex("8aa0b0"), 0.5f), Alfa(Hex("a0b8c8"), 0.5f), Alfa(Hex("a0b8c8"), 0.5f));
                        boven.Wand(pos - r * hw, pos + r * hw, 4.4f, 4.7f, sl, Maal(sl, 1.2f));
                        licht.Gloed(pos, 6f, Alfa(Koel, 0.22f), 10);
                        break;
                    }
                case 67: // treinstel
                    {
                        float hw = p.Maat / 2;
                        Color stk = Nacht(p.Kleur.a > 0 ? p.Kleur : Hex("e8c82a"), 0.68f);
                        Kist(boven, pos, r, hw, 1.5f, 0.4f, 4.2f, Hex("4a4e54"), stk);
                        // The window bands sit at ±1.52, just outside the body's 1.5 half width,
                        // between heights 2.2 and 3.3.
                        foreach (float s in new[] { -1.52f, 1.52f })
                            boven.Wand(pos - r * (hw - 0.8f) + n * s, pos + r * (hw - 0.8f) + n * s, 2.2f, 3.3f, Hex("1a2028"), Hex("2a3440"));
                        licht.Gloed(pos, hw * 0.8f, Alfa(Raam, 0.18f), 10);
                        break;
                    }
                case 68: // lichtmast
                    {
                        float h = p.Maat;
                        Color tlk = Nacht(Hex("8a8e94"), 0.6f);
                        // Maat is the mast height. The lamp head is 2.5 tall at the top, set 0.8
                        // along r, and its pool of light lands 22 along r with radius 26.
                        Kist(boven, pos, r, 0.5f, 0.5f, 0f, h, tlk, Maal(tlk, 0.85f));
                        Kist(boven, pos + r * 0.8f, r, 0.6f, 3f, h - 2.5f, h, Hex("e8e4d8"), Hex("8a8e94"));
                        boven.Z = h;
                        boven.Gloed(pos + r * 1f, 5f, new Color(1f, 1f, 0.92f, 0.5f), 10);
                        boven.Z = 0f;
                        licht.Gloed(pos + r * 22f, 26f, new Color(0.95f, 1f, 0.9f, 0.12f), 14);
                        break;
                    }
                case 69: // helikopterplatform
                    {
                        boven.Z = 0.04f;
                        // The pad is a disc of radius Maat, and the lit ring traces its outer 0.3.
                        // The three bars each run 4.4 along n.
                        boven.Schijf(pos, p.Maat, Hex("2c2e30"), 18);
                        boven.Z = 0.05f;
                        Color rgk = Hex("c8c8c0");
                        boven.Quad(pos - n * 2.2f - r * 0.4f, pos - n * 2.2f + r * 0.4f, pos + n * 2.2f + r * 0.4f, pos + n * 2.2f - r * 0.4f, rgk);
                        boven.Quad(pos - n * 2.2f - r * 2.2f, pos - n * 2.2f - r * 1.4f, pos + n * 2.2f - r * 1.4f, pos + n * 2.2f - r * 2.2f, rgk);
                        boven.Quad(pos - n * 2.2f + r * 1.4f, pos - n * 2.2f + r * 2.2f, pos + n * 2.2f + r * 2.2f, pos + n * 2.2f + r * 1.4f, rgk);
                        boven.Z = 0f;
                        licht.Ring(pos, p.Maat - 0.3f, p.Maat, new Color(1f, 0.85f, 0.4f, 0.5f), 18);
                        break;
                    }
                case 70: // rood kruis op de gevel
                    {
                        Color bw = Hex("e0302a");
                        // Both bars are centred at height 7.9: one 3.2 wide and 1 high, the other
                        // 1 wide and 3.2 high. Together they form a cross, set 0.3 off the wall
                        // along r.
                        Vector2 doek = pos + r * 0.3f;
                        boven.Wand(doek - n * 1.6f, doek + n * 1.6f, 7.4f, 8.4f, bw, Maal(bw, 1.2f));
                        boven.Wand(doek - n * 0.5f, doek + n * 0.5f, 6.3f, 9.5f, bw, Maal(bw, 1.2f));
                        licht.Gloed(pos + r * 2f, 6f, new Color(1f, 0.2f, 0.2f, 0.3f), 10);
                        break;
                    }
                case 73: // ambulance
                    Voertuig(boven, licht, StraatVoertuigen.Soort.Bestelbus, pos, r, Hex("e8e8e0"), false, false, false);
                    boven.Z = 2.8f;
                    boven.Gloed(pos, 1.6f, new Color(0.3f, 0.5f, 1f, 0.7f), 8);
                    boven.Z = 0f;
                    break;
                case 71: // container
                    // A container with alpha 0 in its Kleur falls back to the default colour, as
                    // in cases 62, 64 and 67.
                    Voertuig(boven, licht, StraatVoertuigen.Soort.Vrachtwagen, pos, r, p.Kleur.a > 0 ? p.Kleur : Hex("c8c4b8"), false, false, false);
                    break;
                case 72:
                    {
                        // The seed uses three times the position so that props less than one unit
                        // apart still get different colours.
                        System.Random pr = new System.Random(Hash(Mathf.RoundToInt(p.P.x * 3), Mathf.RoundToInt(p.P.y * 3), 5));
                        Kist(boven, pos, r, 1.2f, 0.6f, 0.3f, 0.5f, Hex("5a5e64"), Hex("4a4e54"));
                        for (int k = 0; k < 4; k++)
                        {
                            Color c = Kleur(pr, new[] { "2a2a2a", "6a2a2a", "2a3a6a", "8a6a3a", "3a5a3a" });
                            // Four pieces stand 0.55 apart, with tops alternating between 1.2 and
                            // 1.4.
                            Kist(boven, pos + r * (-0.8f + k * 0.55f), r, 0.24f, 0.45f, 0.5f, 1.2f + (k % 2) * 0.2f, Maal(c, 1.2f), c);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// De grote vlakken van de getoonde plaats op de kaart, elk in zijn eigen kleur, met de naam eronder waar die past.
        /// </summary>
        private void TekenGrootOpKaart(Rect r, Vector2 nul)
        {
            foreach (GrootVlak gv in _grootLijst)
            {
                if (gv.Plaats != _kaartPlaats) continue;
                // mid holds the minimum corner. All four grid corners are mapped and boxed, so the
                // rect stays correct whatever the mapping does to the axes.
                Vector2 mid = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
                for (int k = 0; k < 4; k++)
                {
                    Vector2 hoek = new Vector2((gv.I0 + (k % 2) * gv.W) * Cel, (gv.J0 + (k / 2) * gv.H) * Cel);
                    Vector2 p = NaarKaart(UitRaster(hoek), r) - nul;
                    mid = Vector2.Min(mid, p);
                    max = Vector2.Max(max, p);
                }
                // An area wholly off the map is skipped; the rest is clipped to the map.
                if (max.x < 0 || max.y < 0 || mid.x > r.width || mid.y > r.height) continue;
                Rect rb = Rect.MinMaxRect(Mathf.Max(0, mid.x), Mathf.Max(0, mid.y), Mathf.Min(r.width, max.x), Mathf.Min(r.height, max.y));
                // Slivers are widened to 3 around their centre, so a box 1.2 wide becomes 3 wide
                // and stays visible.
                if (rb.width < 3) rb = new Rect(rb.center.x - 1.5f, rb.y, 3, rb.height);
                if (rb.height < 3) rb = new Rect(rb.x, rb.center.y - 1.5f, rb.width, 3);
                Color k2 = gv.G.Kleur;
                Stijl.Vlak(new Rect(rb.x - 1, rb.y - 1, rb.width + 2, rb.height + 2), new Color(0, 0, 0, 0.7f));
                Stijl.Vlak(rb, new Color(k2.r, k2.g, k2.b, 0.75f));
                // de naam erbij, alleen als hij niet over een andere naam valt
                string naam = (r.width >= 200f ? gv.G.naam : gv.G.soort_naam) ?? "";
                if (!string.IsNullOrEmpty(naam))
                {
                    _inhoud.text = naam;
                    float breed = Stijl.KleinRegel.CalcSize(_inhoud).x;
                    // The label is centred under the box but clamped to stay 1 inside the map. If
                    // it would pass the bottom, it moves above the box (18 high plus a gap of 1).
                    float x = Mathf.Clamp(rb.center.x - breed / 2, 1f, r.width - breed - 1f);
                    Rect etiket = new Rect(x, rb.yMax + 1, breed + 2, 18);
                    if (etiket.yMax > r.height) etiket.y = rb.y - 19;
                    // The first label placed wins; a later one that overlaps any rect in _labels
                    // is left out.
                    if (!_labels.Exists(l => l.Overlaps(etiket)))
                    {
                        _labels.Add(etiket);
                        Stijl.Vlak(new Rect(etiket.x - 2, etiket.y + 2, etiket.width + 2, etiket.height - 3), new Color(0, 0, 0, 0.6f));
                        // The text colour is the area colour mixed 35% toward white.
                        GUI.Label(etiket, $"<color=#{ColorUtility.ToHtmlStringRGB(Color.Lerp(k2, Color.white, 0.35f))}>{naam}</color>", Stijl.KleinRegel);
                    }
                }
            }
        }

        /// <summary>
        /// De namen van de grote vlakken in de buurt, als etiket boven hun midden in het straatbeeld.
        /// </summary>
        private void TekenGrootNamen(float schaal)
        {
            if (_grootLijst.Count == 0) return;
            Vector2 org = Aanraak.Oorsprong;
            foreach (GrootVlak gv in _grootLijst)
            {
                // Only areas that have Kavels and belong to the current place are labelled.
                if (gv.Kavels == null || gv.Plaats != PlaatsId) continue;
                Vector2 gr = UitRaster(gv.F.center);
                // The range is at least 320 and grows with the zoom: at _zoomNu = 200 it is 700.
                if ((gr - _pos).magnitude > Mathf.Max(320f, _zoomNu * 3.5f)) continue;
                Vector2 k;
                if (!OpScherm(gr, 24f, out k) || !Vrij.Contains(k)) continue;
                // Screen points are divided by schaal to give GUI units relative to
                // Aanraak.Oorsprong.
                Vector2 sp = new Vector2((k.x - org.x) / schaal, (k.y - org.y) / schaal);
                string naam = gv.G.naam ?? gv.G.soort_naam ?? "";
                _inhoud.text = naam;
                float breed = Stijl.KleinRegel.CalcSize(_inhoud).x + 14;
                Rect etk = new Rect(sp.x - breed / 2, sp.y - 12, breed, 22);
                Stijl.Vlak(etk, new Color(0.03f, 0.03f, 0.03f, 0.72f));
                // A 2-high strip in the area's colour marks the bottom of the label.
                Stijl.Vlak(new Rect(etk.x, etk.yMax - 2, etk.width, 2), gv.G.Kleur);
                GUI.Label(new Rect(etk.x + 7, etk.y + 1, etk.width - 7, etk.height - 2), naam, Stijl.KleinRegel);
            }
        }

        private bool OpEigenGui(Vector2 gui)
        {
            // de kaart telt alleen als hij net nog getekend is
            if (Time.frameCount - _kaartFrame <= 2 && _kaartRect.Contains(gui)) return true;
            // Each of these panels counts only while it is in use: the detail panel needs
            // _gekozen, the route panel needs OpRoute, and the live panel needs _liveKeuze.
            if (_instapRect.Contains(gui) || (_gekozen != null && _paneelRect.Contains(gui))) return true;
            if (OpRoute && _routeRect.Contains(gui)) return true;
            if (Bedekt.Contains(gui) || _plekRect.Contains(gui)) return true;
            if (_liveKeuze != null && _livePaneelRect.Contains(gui)) return true;
            return _terugRect.Contains(gui) || _vervoerRect.Contains(gui) || _doelwitRect.Contains(gui);
        }

        /// <summary>
        /// De zaak onder de straal: van de panden rond het geraakte blok worden nok, halve hoogte en grond geprobeerd, de dichtste telt.
        /// </summary>
        private bool KiesZaakOp(Ray straal)
        {
            // The choice is cleared first, so a miss leaves nothing chosen and the method returns
            // false.
            _gekozen = null;
            Vector2 vl;
            float h;
            // This first hit, on the ground plane, only chooses which cells to search.
            if (!OpVlak(straal, 0, out vl, out _)) return false;
            Vector2 raster = NaarRaster(vl);
            int kx = Mathf.FloorToInt(raster.x / Cel), ky = Mathf.FloorToInt(raster.y / Cel);
            float dichtbij = float.MaxValue;
            // Searching the 3×3 cells around the hit also finds a roof whose ground point falls in
            // a neighbouring cell.
            for (int i = kx - 1; i <= kx + 1; i++)
                for (int j = ky - 1; j <= ky + 1; j++)
                {
                    Blok b = BlokOp(i, j);
                    foreach (Kavel k in b.Kavels)
                    {
                        if (k.Soort != StraatBotsing.Gebouw || k.Zaak == null) continue;
                        Rect krimp = Krimp(k.R, -1.5f);  // iets ruimer, de muur hoort er nog bij
                        // Each building is tested at three heights, and the nearest hit by h
                        // across all cells wins. A later building replaces the choice only if it
                        // is hit closer.
                        foreach (float dk in new[] { Nok(k), VisHoogte(k) * 0.5f, 0f })
                        {
                            Vector2 pt;
                            if (!OpVlak(straal, dk, out pt, out h) || h >= dichtbij) continue;
                            // Hit points are brought back into grid coordinates before the test,
                            // because the plot rects are stored there.
                            if (!krimp.Contains(NaarRaster(pt))) continue;
                            dichtbij = h;
                            // Without a district, Wijk gets an empty string.
                            _gekozen = new Gekozen { Soort = k.Zaak, Eigenaar = k.Eigenaar, Pand = k.Pand,
                                Wijk = b.Wijk?.Wijk.id ?? "", Pos = UitRaster(k.R.center), Info = k.Info };
                        }
                    }
                }
            return _gekozen != null;
        }
    }
}
