/*
 * Builds one street block's geometry and runs the street view's goal and place logic. TekenLanen,
 * LaanLantaarns, TekenPlekGrond and TekenProps add road strips, lamp glows, ground lines and prop
 * shapes for a Blok to the Bouwer instances they are given. They share the _punten buffer, which
 * LaanPunten refills for each lane. The icon atlas is built lazily and drawn with IMGUI. Places
 * are fetched per city into _plekkenPer and filtered into the distance-sorted _plekkenHier.
 * VolgDoel raises DoelBereikt when the player comes near the current goal.
 */
using System;
using System.Collections.Generic;
using VeltaVan.Ui;
using UnityEngine;
namespace VeltaVan.Straat
{
    /// Het stratenweb rond de speler: wegen, lantaarns, props, plekiconen en het doel.
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // Deel 1 Het wegennet tekenen
        /// Eerst de randen, daarna het wegdek met strepen.
        private void TekenLanen(Bouwer grond, Bouwer licht, Blok blok)
        {
            // Pass 0 emits the margins and kerbs of every lane before pass 1 emits any surface, so
            // a crossing lane's margin is never emitted after another lane's road surface.
            for (int pas = 0; pas < 2; pas++)
            {
                foreach (var l in blok.Lanen)
                {
                    // LaanPunten overwrites the shared _punten list, so its contents are only
                    // valid for the current lane.
                    LaanPunten(l, _punten);
                    float half = l.Breed / 2f;
                    Color kleur; float marge; Color stip;
                    // Each kind gets a margin colour, an extra width added on both sides of the
                    // half width, and a surface colour. Any kind other than 0 or 1 takes the
                    // default case.
                    switch (l.Soort) { case 0: (kleur, marge, stip) = (Stoep, LaanStoep, Asfalt); break;
                        case 1: (kleur, marge, stip) = (Hex("23211e"), 0.3f, Hex("2e2a25")); break;
                        default: (kleur, marge, stip) = (Maal(Gras, 0.85f), 0.45f, Hex("2f2a23")); break; }
                    if (pas == 0)
                    {
                        // A lane with Lus > 0 also gets a 20-segment disc of radius Lus + marge
                        // around its point D, in both margin and surface passes.
                        if (l.Lus > 0) grond.Schijf(UitRaster(l.D), l.Lus + marge, kleur, 20);
                        Strook(grond, _punten, half + marge, kleur);
                        // For kind 0 the kerb band, half + 0.3 wide on each side, is emitted after
                        // the margin strip. The pass-1 surface, only half wide, then leaves 0.3 of
                        // kerb visible on each side.
                        if (l.Soort == 0)
                        {
                            if (l.Lus > 0) grond.Schijf(UitRaster(l.D), l.Lus + 0.3f, Stoeprand, 20);
                            Strook(grond, _punten, half + 0.3f, Stoeprand);
                        }
                    }
                    else
                    {
                        if (l.Lus > 0) grond.Schijf(UitRaster(l.D), l.Lus, stip, 20);
                        Strook(grond, _punten, half, stip);
                        if (l.Soort == 2)
                        {
                            // Kind 2 gets a 0.2-long crossbar at every interior point, spanning
                            // the full width. Its direction is the central difference of the two
                            // neighbours, so the loop starts at 1 and stops before the last point.
                            for (int i = 1; i + 1 < _punten.Count; i++)
                            {
                                Vector2 r = (_punten[i + 1] - _punten[i - 1]).normalized;
                                Vector2 zij = new Vector2(-r.y, r.x) * half;
                                Vector2 m = _punten[i];
                                grond.Quad(UitRaster(m - zij), UitRaster(m + zij), UitRaster(m + zij + r * 0.2f), UitRaster(m - zij + r * 0.2f), Maal(stip, 1.25f), 0);
                            }
                        }
                        else if (l.Soort == 0 && l.Breed >= 6f)
                        {
                            // Wide kind-0 lanes (Breed ≥ 6) get a dashed line on every other
                            // segment, covering the first 55 % of it. For a segment from (0,0) to
                            // (10,0) the dash runs from x = 0 to 5.5.
                            for (int i = 0; i + 1 < _punten.Count; i += 2)
                            {
                                Vector2 a = _punten[i]; Vector2 b = Vector2.Lerp(a, _punten[i + 1], 0.55f);
                                // r is scaled to 0.08 and zij is its perpendicular, so each dash
                                // is 0.16 wide.
                                Vector2 r = (b - a).normalized * 0.08f, zij = new Vector2(-r.y, r.x);
                                licht.Quad(UitRaster(a - zij), UitRaster(a + zij), UitRaster(b + zij), UitRaster(b - zij), Streepje);
                            }
                        }
                    }
                }
            }
        }
        /// Een lint van hoeken, elk punt kijkt naar zijn buren.
        private void Strook(Bouwer b, List<Vector2> pts, float half, Color kleur)
        {
            // One quad per segment; fewer than two points emit nothing. The edge direction at a
            // shared point is the same for both quads that meet there: quad i ends with
            // pts[i+2]-pts[i], and quad i+1 starts with that same difference. Joints therefore
            // meet without gaps. The first and last ends fall back to their own segment's
            // direction.
            for (int i = 0; i + 1 < pts.Count; i++)
            {
                Vector2 a = pts[i], c = pts[i + 1];
                Vector2 r0 = (i > 0 ? c - pts[i - 1] : c - a).normalized;
                Vector2 r1 = (i + 2 < pts.Count ? pts[i + 2] - a : c - a).normalized;
                Vector2 z0 = new Vector2(-r0.y, r0.x) * half, z1 = new Vector2(-r1.y, r1.x) * half;
                b.Quad(UitRaster(a - z0), UitRaster(a + z0), UitRaster(c + z1), UitRaster(c - z1), kleur);
            }
        }

        // Deel 2 Lantaarns en plekgrond
        /// Lantaarns om de 28 meter, afwisselend links en rechts, soms overgeslagen.
        private void LaanLantaarns(Bouwer licht, Bouwer boven, Blok blok, System.Random r, Color kleur, double overslaan)
        {
            // afstand sums segment lengths along each lane from zero. Once it reaches 28, a lamp
            // goes at the start of that segment. With 10 m segments, afstand reaches 30 on the
            // third segment, putting the lamp 20 m along.
            foreach (var l in blok.Lanen)
            {
                LaanPunten(l, _punten);
                float afstand = 0; float kant = 1f;
                for (int i = 0; i + 1 < _punten.Count; i++)
                {
                    var a = _punten[i]; var b = _punten[i + 1] - a; float len = b.magnitude;
                    afstand += len;
                    // A segment under 0.01 long is skipped before the reset because its direction
                    // cannot be normalised. The lamp then moves to the next usable segment.
                    if (afstand < 28f || len < 0.01f) continue;
                    afstand = 0;
                    // afstand is reset before the skip roll, so a skipped lamp leaves a 28 m gap
                    // instead of shifting the next one. kant only flips for lamps actually placed.
                    if (r.NextDouble() < overslaan) continue;
                    Vector2 richt = b / len;
                    // Kind-0 lamps stand half the width plus 0.99 from the centre line, others
                    // half plus 0.6. For Breed 8 and kind 0 that is 4.99, on alternating sides.
                    Vector2 lamp = UitRaster(a + new Vector2(-richt.y, richt.x) * (l.Soort == 0 ? l.Breed / 2f + 0.99f : l.Breed / 2f + 0.6f) * kant);
                    kant = -kant;
                    licht.Gloed(lamp, l.Soort == 0 ? 11f : 7f, Alfa(kleur, l.Soort == 0 ? 0.36f : 0.3f), 12);
                    Lantaarnpaal(boven, lamp, l.Soort == 0 ? 5f : 3.4f, 0.32f, 1.3f);
                }
                // A lane's loop end gets one extra glow, 4 larger than its radius Lus.
                if (l.Lus > 0) { Vector2 ls = UitRaster(l.D); licht.Gloed(ls, l.Lus + 4f, Alfa(kleur, 0.3f), 12); }
            }
        }

        /// Een witte lijn langs de plekken van soort 15.
        private void TekenPlekGrond(Bouwer grond, Bouwer licht, Blok blok)
        {
            // Only kind-15 props are handled here; TekenProps sends kind 15 to its default branch.
            foreach (var p in blok.Props)
            {
                if (p.Soort != 15) continue;
                Vector2 r = p.R; Vector2 z = new Vector2(-r.y, r.x);
                // The line runs along R for the prop's length Maat and sits 1.4 back along -z. The
                // quad built from it is 0.12 wide.
                Vector2 links = p.P - r * (p.Maat / 2f) - z * 1.4f, rechts = p.P + r * (p.Maat / 2f) - z * 1.4f;
                licht.Quad(UitRaster(links - z * 0.06f), UitRaster(links + z * 0.06f), UitRaster(rechts + z * 0.06f), UitRaster(rechts - z * 0.06f), Alfa(Hex("c8c4b8"), 0.4f));
            }
        }

        /// Vast autotype per plek, uit de hash van de positie.
        private static StraatVoertuigen.Soort Geparkeerd(Vector2 p)
        {
            // The position is rounded to thirds of a unit and hashed with 77, so the same spot
            // always gets the same model. Remainders 0–1 give Hatchback, 2 Suv, 3 Bestelbus, 4
            // Luxe, 5 Barrel. Any other remainder, including a negative one, gives Sedan.
            int s = Hash(Mathf.RoundToInt(p.x * 3f), Mathf.RoundToInt(p.y * 3f), 77) % 10;
            return s == 0 || s == 1 ? StraatVoertuigen.Soort.Hatchback : s == 2 ? StraatVoertuigen.Soort.Suv
                : s == 3 ? StraatVoertuigen.Soort.Bestelbus : s == 4 ? StraatVoertuigen.Soort.Luxe
                : s == 5 ? StraatVoertuigen.Soort.Barrel : StraatVoertuigen.Soort.Sedan;
        }

        // Deel 3 Wat er in elk vakje staat
        private void TekenProps(Bouwer boven, Bouwer licht, Blok blok, System.Random rng)
        {
            // Each prop's point and direction go through UitRaster, and z is the left-hand
            // perpendicular of r. Every case that raises the shared boven.Z resets it to 0 before
            // break; otherwise later props would be lifted too.
            foreach (var prop in blok.Props)
            {
                var p = prop;
                Vector2 pos = UitRaster(p.P);
                Vector2 r = UitRaster(p.R).normalized, z = new Vector2(-r.y, r.x);
                switch (p.Soort)
                {
                    case 1:
                    {
                        // Een stang met een rij fietsen in wisselende kleuren.
                        float lengte = p.Maat * 0.9f;
                        Color stang = Hex("6a6e72");
                        boven.Wand(pos - r * (lengte / 2f), pos + r * (lengte / 2f), 0.55f, 0.65f, stang, Maal(stang, 1.2f));
                        // At least two bikes, otherwise one per 0.7 of rack length. Maat 4 gives
                        // lengte 3.6 and 5 bikes spaced 0.72, the first centred at -1.8 + 0.36.
                        for (int aantal = Mathf.Max(2, Mathf.RoundToInt(lengte / 0.7f)), i = 0; i < aantal; i++)
                        {
                            Vector2 fp = pos + r * (-lengte / 2f + (i + 0.5f) * lengte / aantal);
                            // The hue steps 0.37 per bike plus 0.01 per unit of P.x, wrapped into
                            // 0..1, so neighbouring racks differ.
                            Color frame = Color.HSVToRGB((i * 0.37f + p.P.x * 0.01f) % 1f, 0.45f, 0.5f);
                            Color band = Hex("101010");
                            boven.Wand(fp - z * 0.85f, fp - z * 0.3f, 0.05f, 0.7f, band, band);
                            boven.Wand(fp + z * 0.3f, fp + z * 0.85f, 0.05f, 0.7f, band, band);
                            boven.Wand(fp - z * 0.6f, fp + z * 0.6f, 0.55f, 0.75f, Maal(frame, 0.7f), frame);
                            Kist(boven, fp + z * 0.35f, z, 0.12f, 0.05f, 0.8f, 0.95f, Hex("1a1a1a"), Hex("1a1a1a"));
                        }
                        break;
                    }
                    case 2:
                        // Geparkeerde auto met schaduw.
                        boven.Z = 0.02f;
                        // The shadow is offset by SchaduwWereld scaled 0.6 and raised to Z 0.02,
                        // then Z returns to 0 before the car is drawn.
                        Doos(boven, pos + SchaduwWereld * 0.6f, r, 2.3f, 1.1f, new Color(0f, 0f, 0f, 0.4f), 0f);
                        boven.Z = 0f;
                        Voertuig(boven, licht, Geparkeerd(pos), pos, r, p.Kleur, false, false, true);
                        break;
                    case 17:
                        Voertuig(boven, licht, StraatVoertuigen.Soort.Politie, pos, r, Hex("d8dce0"), false, false, true);
                        break;
                    case 3:
                    {
                        // Automaat met een oplichtend scherm.
                        Vector2 voor = pos + r * 0.08f;
                        boven.Wand(voor - z * 0.5f, voor + z * 0.5f, 0.9f, 1.9f, Hex("2a3a40"), Hex("3a5058"));
                        boven.Wand(voor + r * 0.03f - z * 0.3f, voor + r * 0.03f + z * 0.3f, 1.4f, 1.75f, Hex("5ae0d0"), Hex("8af0e4"));
                        boven.Wand(voor + r * 0.03f - z * 0.25f, voor + r * 0.03f + z * 0.25f, 1.05f, 1.15f, Hex("1a1a1a"), Hex("1a1a1a"));
                        licht.Gloed(pos + r * 1.2f, 2.6f, new Color(0.35f, 0.9f, 0.85f, 0.32f), 10);
                        break;
                    }
                    case 4:
                    {
                        // Doorzichtig hek met een oranje band.
                        Color band = Hex("b06a2a");
                        Vector2 van = pos - r * (p.Maat / 2f), tot = pos + r * (p.Maat / 2f);
                        boven.Wand(van, tot, 0.15f, 1.9f, Alfa(Hex("8a8a86"), 0.55f), Alfa(Hex("9a9a96"), 0.45f));
                        boven.Wand(van, tot, 0.85f, 1.05f, band, band);
                        Kist(boven, van, r, 0.06f, 0.06f, 0f, 2f, Hex("aaaaa6"), Hex("8a8a86"));
                        break;
                    }
                    case 5:
                    {
                        // Kraan: mast, giek, contragewicht, kabel en een rood toplicht.
                        Color geel = Hex("b8962a");
                        float hoog = p.Maat;
                        Kist(boven, pos, r, 0.6f, 0.6f, 0f, hoog, Maal(geel, 1.1f), geel);
                        // The jib reaches 14 forward and 5 back at mast height Maat. The cable
                        // hangs 9 down from the tip, and the warning light sits 1.2 above the top.
                        Vector2 eind = pos + r * 14f;
                        boven.Wand(pos - r * 5f, eind, hoog, hoog + 0.7f, Maal(geel, 0.9f), geel);
                        Kist(boven, pos - r * 4.5f, r, 1f, 0.8f, hoog - 0.8f, hoog + 0.4f, Hex("505050"), Hex("404040"));
                        boven.Wand(eind - z * 0.03f, eind + z * 0.03f, hoog - 9f, hoog, Hex("303030"), Hex("303030"));
                        boven.Z = hoog + 1.2f;
                        boven.Gloed(pos, 2.2f, new Color(1f, 0.25f, 0.2f, 0.6f), 8);
                        boven.Schijf(pos, 0.3f, Hex("ff5a40"), 6);
                        boven.Z = 0f;
                        break;
                    }
                    case 6:
                    {
                        // Portaal op vier poten met een loopkat en een toplicht.
                        Color bak = Nacht(p.Kleur.a > 0f ? p.Kleur : Hex("a8742a"), 0.7f);
                        // Legs stand 6 to each side at r = 0 and r = -8, giving four 18-high legs
                        // under the 14 × 6.6 beam centred at -4r.
                        foreach (float kant in new[] { -1f, 1f })
                        {
                            Kist(boven, pos + z * (kant * 6f), r, 0.5f, 0.5f, 0f, 18f, bak, Maal(bak, 0.85f));
                            Kist(boven, pos + z * (kant * 6f) - r * 8f, r, 0.5f, 0.5f, 0f, 18f, bak, Maal(bak, 0.85f));
                        }
                        Kist(boven, pos - r * 4f, r, 14f, 6.6f, 18f, 19.6f, Maal(bak, 1.15f), bak);
                        Kist(boven, pos + r * 4f, r, 1.4f, 1.6f, 14f, 16f, Hex("3a3a3a"), Hex("2a2a2a"));
                        boven.Z = 19.8f;
                        boven.Gloed(pos + r * 9f, 2.4f, new Color(1f, 0.25f, 0.2f, 0.6f), 8);
                        boven.Z = 0f;
                        licht.Gloed(pos, 14f, Alfa(Natrium, 0.3f), 12);
                        break;
                    }
                    case 11:
                        // Donker vlak met een kastje en een lamp.
                        boven.Z = 0.03f;
                        // The dark base is half of Maat long and lifted to Z 0.03.
                        Doos(boven, pos, r, p.Maat / 2f, 2.2f, Hex("2a2e34"), 0f);
                        boven.Z = 0f;
                        Kist(boven, pos - r * (p.Maat * 0.2f), r, p.Maat * 0.15f, 1.4f, 0.6f, 2.6f, Hex("8a8478"), Hex("6a645a"));
                        licht.Gloed(pos, 4f, Alfa(Lamp, 0.25f), 8);
                        break;
                    case 7:
                    {
                        // Schuurtje met een schuin golfplaatdak.
                        Color golf = p.Kleur.a > 0f ? p.Kleur : Hex("7a2a24");
                        Kist(boven, pos, r, 1.4f, 0.7f, 0f, 0.9f, Hex("5a4a38"), Hex("4a3c2e"));
                        // Both roof quads rise from 2.1 on the -z side to 2.5 on the +z side. The
                        // light band is lifted 0.01 above the roof so it is not hidden by it.
                        boven.Quad3(pos - r * 1.6f - z * 1f, 2.1f, pos + r * 1.6f - z * 1f, 2.1f, pos + r * 1.6f + z * 1f, 2.5f, pos - r * 1.6f + z * 1f, 2.5f, Maal(golf, 0.8f), Maal(golf, 0.8f), golf, golf);
                        boven.Quad3(pos - r * 0.5f - z * 1f, 2.11f, pos + r * 0.5f - z * 1f, 2.11f, pos + r * 0.5f + z * 1f, 2.51f, pos - r * 0.5f + z * 1f, 2.51f, Hex("c8c0b0"), Hex("c8c0b0"), Hex("d8d0c0"), Hex("d8d0c0"));
                        licht.Gloed(pos, 3.4f, Alfa(Lamp, 0.3f), 8);
                        break;
                    }
                    case 21:
                        // Paal met een rood-wit lint.
                        Kist(boven, pos, r, 0.25f, 0.25f, 0f, 1.1f, Hex("c8c0a8"), Hex("8a8478"));
                        // Four 0.8-long ribbon pieces run from 0.3 to 3.5 along z, alternating red
                        // and white by k parity.
                        for (int k = 0; k < 4; k++)
                        {
                            Vector2 lint = pos + z * (0.3f + k * 0.8f);
                            boven.Wand(lint, lint + z * 0.8f, 0.9f, 1.02f, k % 2 == 0 ? Hex("c0302a") : Hex("e8e4dc"), k % 2 == 0 ? Hex("d8403a") : Hex("f4f0e8"));
                        }
                        licht.Gloed(pos, 1.6f, new Color(1f, 0.3f, 0.25f, 0.35f), 8);
                        break;
                    case 19:
                    {
                        // Wachthokje: glazen wanden, een dak en een bankje.
                        Color glas = Alfa(Hex("8ab0c0"), 0.35f);
                        Color dak = Hex("4a4e52");
                        Vector2 achter = pos + z * 0.6f;
                        boven.Wand(achter - r * 1.6f, achter + r * 1.6f, 0.1f, 2.2f, glas, glas);
                        boven.Wand(pos - r * 1.6f + z * 0.6f, pos - r * 1.6f - z * 0.4f, 0.1f, 2.2f, glas, glas);
                        boven.Wand(pos + r * 1.6f + z * 0.6f, pos + r * 1.6f - z * 0.4f, 0.1f, 2.2f, Hex("e8e0c8"), Hex("f4ecd4"));
                        Kist(boven, pos + z * 0.1f, r, 1.75f, 0.65f, 2.2f, 2.35f, Maal(dak, 1.2f), dak);
                        Kist(boven, achter - z * 0.25f, r, 1.1f, 0.18f, 0.42f, 0.5f, Hex("3a3a3a"), Hex("2a2a2a"));
                        licht.Gloed(pos + r * 1.6f, 3f, new Color(1f, 0.95f, 0.8f, 0.35f), 8);
                        break;
                    }
                    case 20:
                    {
                        // Twee tafels met een parasol en krukjes.
                        Color doek = p.Kleur.a > 0f ? p.Kleur : Hex("7a2a24");
                        // Two tables at ±1.4 along r, each with a pole, two stools at ±0.6 and a
                        // 1.15 disc parasol at Z 2.15.
                        foreach (float x in new[] { -1.4f, 1.4f })
                        {
                            Vector2 tafel = pos + r * x;
                            Kist(boven, tafel, r, 0.35f, 0.35f, 0.7f, 0.76f, Hex("6a5a48"), Hex("4a3c2e"));
                            Kist(boven, tafel, r, 0.04f, 0.04f, 0f, 2.1f, Hex("8a8478"), Hex("6a645a"));
                            Kist(boven, tafel + r * 0.6f, r, 0.2f, 0.2f, 0f, 0.45f, Hex("3a3028"), Hex("2a221c"));
                            Kist(boven, tafel - r * 0.6f, r, 0.2f, 0.2f, 0f, 0.45f, Hex("3a3028"), Hex("2a221c"));
                            boven.Z = 2.15f;
                            boven.Schijf(tafel, 1.15f, doek, 10);
                            boven.Z = 0f;
                        }
                        licht.Gloed(pos, 4f, Alfa(Lamp, 0.3f), 8);
                        break;
                    }
                    case 8:
                        // Bankje met rugleuning.
                        Kist(boven, pos, r, 0.9f * p.Maat, 0.22f, 0.4f, 0.5f, Hex("4a3a2a"), Hex("3a2e22"));
                        boven.Wand(pos - z * 0.22f - r * 0.9f * p.Maat, pos - z * 0.22f + r * 0.9f * p.Maat, 0.5f, 0.9f, Hex("3a2e22"), Hex("4a3a2a"));
                        break;
                    case 12:
                        Kist(boven, pos, r, 0.25f, 0.25f, 0f, 0.9f, Hex("2a3a2a"), Hex("223022"));
                        break;
                    case 13:
                        Voertuig(boven, licht, StraatVoertuigen.Soort.Scooter, pos, r, p.Kleur.a > 0f ? p.Kleur : Hex("6a3a2a"), false, false, false);
                        break;
                    case 14:
                        Figuur(boven, pos, r, 1f, Maal(p.Kleur, 0.6f), Maal(p.Kleur, 1.3f), 0f, 0f);
                        break;
                    case 9:
                        Kist(boven, pos, r, p.Maat, p.Maat * 0.8f, 0f, p.Maat * 1.3f, Hex("a8865a"), Hex("8a6a44"));
                        break;
                    case 16:
                        // Losse lamp in de hoogte.
                        boven.Z = 2.4f;
                        boven.Gloed(pos, 1.6f, Alfa(Lamp, 0.6f), 8);
                        boven.Z = 0f;
                        // The ground glow scales with Maat: Maat 2 gives radius 8.
                        licht.Gloed(pos, 4f * p.Maat, Alfa(Lamp, 0.32f), 10);
                        break;
                    case 10:
                        // Fontein: stenen rand, water en een zuil.
                        boven.Z = 0.05f;
                        // The rim disc, 0.4 wider, sits at Z 0.05, and the water disc of radius
                        // Maat at Z 0.35.
                        boven.Schijf(pos, p.Maat + 0.4f, Hex("4a463e"), 16);
                        boven.Z = 0.35f;
                        boven.Schijf(pos, p.Maat, Hex("0f3a48"), 16);
                        boven.Z = 0f;
                        Kist(boven, pos, r, 0.3f, 0.3f, 0f, 2.2f, Hex("8a8478"), Hex("6a645a"));
                        licht.Gloed(pos, p.Maat + 3f, new Color(0.4f, 0.8f, 0.95f, 0.22f), 12);
                        break;
                    case 18:
                    {
                        // Vier panelen in wisselende kleuren en hoogtes.
                        Vector2 rij = pos + r * 0.1f;
                        for (int k = 0; k < 4; k++)
                        {
                            Color kleur = Color.HSVToRGB((k * 0.29f + Mathf.Abs(p.P.y) * 0.013f) % 1f, 0.6f, 0.55f);
                            // k - 1.5 spreads the four panels symmetrically at -1.5..1.5 steps of
                            // Maat × 0.22. Each panel is Maat × 0.24 wide.
                            Vector2 m = rij + z * ((k - 1.5f) * p.Maat * 0.22f);
                            // Even panels span heights 0.5–1.7 and odd panels 0.9–1.3.
                            boven.Wand(m - z * (p.Maat * 0.12f), m + z * (p.Maat * 0.12f), 0.5f + k % 2 * 0.4f, 1.3f + (k + 1) % 2 * 0.4f, kleur, Maal(kleur, 1.2f));
                        }
                        break;
                    }
                    default:
                        // Every kind not listed above, including 15, is drawn by TekenPleinProp.
                        TekenPleinProp(boven, licht, p, pos, r, z);
                        break;
                }
            }
        }

        /// Eenmalig de icoontjes, naast elkaar in één texture.
        private static void MaakIconen()
        {
            // The texture is built only once; later calls return at once.
            if (_iconen != null) return;
            // One 9 × 9 column per icon, side by side, with point filtering so the pixels stay
            // sharp.
            _iconen = new Texture2D(9 * Iconen.Length, 9, TextureFormat.RGBA32, false);
            _iconen.filterMode = FilterMode.Point; _iconen.wrapMode = TextureWrapMode.Clamp;
            _iconen.hideFlags = HideFlags.HideAndDontSave;
            var kleuren = new Color32[9 * Iconen.Length * 9];
            for (int i = 0; i < Iconen.Length; i++)
            {
                // IcoonIndex maps an icon name to its column, which PlekIcoon needs.
                IcoonIndex[Iconen[i].Item1] = i;
                var rij = Iconen[i].Item2;
                for (int y = 0; y < 9; y++) for (int x = 0; x < 9; x++)
                {
                    char c = rij[y][x];
                    // Rows are written as 8 - y because texture row 0 is the bottom, so the first
                    // string row ends up on top. '#' becomes opaque white, '~' white at alpha 150,
                    // and anything else transparent. The white lets GUI.color tint the icon.
                    kleuren[(8 - y) * 9 * Iconen.Length + i * 9 + x] = c == '#' ? new Color32(255, 255, 255, 255)
                        : c == '~' ? new Color32(255, 255, 255, 150) : new Color32(0, 0, 0, 0);
                }
            }
            _iconen.SetPixels32(kleuren);
            _iconen.Apply();
        }

        /// Sommige plektypes delen het icoon van een ander type.
        private static string IcoonVoor(string type) => type switch
        {
            "stationsstalling" => "fietsenrek", "winkelcentrum" => "winkel",
            "vrachtloods" or "laaddock" => "labpand", _ => type
        };

        /// Een icoon met een donkere rand, grijs als de plek leeg is.
        private static void PlekIcoon(Rect r, string type, Color kleur, bool leeg)
        {
            MaakIconen();
            type = IcoonVoor(type);
            // A null type is looked up as an empty string. An unknown name falls back to the
            // "anders" icon, which must exist in IcoonIndex.
            if (!IcoonIndex.TryGetValue(type ?? "", out var i)) i = IcoonIndex["anders"];
            // The dark frame is the icon rectangle grown by 1 pixel on each side.
            Stijl.Vlak(new Rect(r.x - 1, r.y - 1, r.width + 2, r.height + 2), new Color(0.04f, 0.035f, 0.03f, 0.85f));
            var kvoor = GUI.color;
            // GUI.color is saved first and restored afterwards so the tint does not carry into
            // later GUI calls. An empty place is always shown grey, whatever its colour.
            GUI.color = leeg ? new Color(0.5f, 0.48f, 0.44f, 0.75f) : kleur;
            // The texture coordinates select column i, 1/N wide, of the N-icon atlas.
            GUI.DrawTextureWithTexCoords(r, _iconen, new Rect((float)i / Iconen.Length, 0, 1f / Iconen.Length, 1));
            GUI.color = kvoor;
        }

        // Deel 4 Doel, plekken en wijken
        public StraatDoel Doel { get; private set; }

        /// Het plekvak, leeg als het de laatste frames niet getekend is.
        public Rect PlekVak => Time.frameCount - _plekFrame > 2 ? Rect.zero : _plekVak;

        public Rect InstapVak => _instapGui;

        /// De startafstand van de eerste geladen plekkenset, anders 22 meter.
        public float StartAfstand
        {
            get
            {
                // Returns from whichever set the dictionary enumerates first; values of 0 or below
                // fall back to 22, and so does an empty dictionary.
                foreach (var plekken in _plekkenPer.Values)
                    return plekken.starten_m > 0f ? plekken.starten_m : 22f;
                return 22f;
            }
        }

        /// <summary>
        /// Inverse of UitLonLat: x metres over _kx per degree longitude, y over 110570 metres per
        /// degree latitude. _pos.y = 1105.7 gives _lat0 + 0.01.
        /// </summary>
        public (double, double) PositieLonLat() => (_lon0 + (double)_pos.x / (double)_kx, _lat0 + _pos.y / 110570d);

        public Vector2 UitLonLat(double lon, double lat) => new Vector2((float)((lon - _lon0) * _kx), (float)((lat - _lat0) * 110570d));

        public void ZetDoel(Vector2 punt, string label, string soort = "vrij", string plekId = "")
        {
            double lon = _lon0 + (double)punt.x / (double)_kx;
            double lat = _lat0 + punt.y / 110570d;
            // Null label and plekId become empty strings; soort is stored as given.
            Doel = new StraatDoel { Punt = punt, Label = label ?? "", Soort = soort, PlekId = plekId ?? "", Lon = lon, Lat = lat };
            GaNaar(punt);
        }

        public void ZetDoelLonLat(double lon, double lat, string label, string soort = "vrij")
        {
            // The coordinate is first snapped to a pavement point by VrijePlekNaast and carries no
            // place id.
            ZetDoel(VrijePlekNaast(UitLonLat(lon, lat)), label, soort, "");
        }

        public bool GaNaarPlek(string plekId, string label = "")
        {
            // Searches every loaded city set, not only the current one. It returns false when no
            // set contains the id.
            var plek = ZoekPlek(plekId, out var type);
            if (plek == null) return false;
            // An empty label falls back to PlekNaam; the goal gets kind "plek" and the place's id.
            ZetDoel(PlekPunt(plek), string.IsNullOrEmpty(label) ? PlekNaam(plek, type) : label, "plek", plek.id);
            return true;
        }

        public Vector2 Positie => _pos;

        public void SpringNaarDoel()
        {
            if (Doel == null) return;
            // The route is stopped before the position jumps to the goal point.
            StopRoute();
            _pos = Doel.Punt;
            _camVorig = new Vector2(1e6f, 1e6f);
        }

        /// Springt naar de dichtstbijzijnde plek van dit type in de huidige plaats.
        public bool SpringNaarPlekType(string type)
        {
            // Only the current city's set is searched; a missing set or a null list returns false.
            if (!_plekkenPer.TryGetValue(PlaatsId, out var plekken) || plekken.plekken == null) return false;
            StraatPlek beste = null;
            float besteAfstand = float.MaxValue;
            foreach (var plek in plekken.plekken)
            {
                if (plek.type != type) continue;
                float afstand = (RuwPunt(plek) - _pos).sqrMagnitude;
                // Squared distances on the raw point avoid a square root; on equal distance the
                // earlier place is kept.
                if (afstand < besteAfstand) { besteAfstand = afstand; beste = plek; }
            }
            if (beste == null || !GaNaarPlek(beste.id, "")) return false;
            SpringNaarDoel();
            return true;
        }

        public void WisDoel()
        {
            Doel = null;
            StopRoute();
        }

        /// Meldt het doel als bereikt; een vrij doel vervalt daarna.
        private void VolgDoel()
        {
            if (Doel == null) return;
            // The reach radius is at least 6, otherwise 0.6 × StartAfstand, so 13.2 with the
            // default 22. Nothing counts as reached while OpRoute is true.
            if ((Doel.Punt - _pos).magnitude <= Mathf.Max(6f, StartAfstand * 0.6f) && !OpRoute)
            {
                var doel = Doel;
                // The event gets a local copy so that clearing Doel afterwards does not change
                // what handlers see.
                DoelBereikt?.Invoke(doel);
                // Only "vrij" goals are cleared. Other goals stay set and raise the event on each
                // call while within reach.
                if (doel.Soort == "vrij") Doel = null;
            }
        }

        /// Een punt op de stoep naast de gegeven plek.
        private Vector2 VrijePlekNaast(Vector2 p)
        {
            Vector2 q = NaarRaster(p);
            // The block comes from the cell that contains the grid point, using floor division by
            // Cel.
            Blok blok = BlokOp(Mathf.FloorToInt(q.x / Cel), Mathf.FloorToInt(q.y / Cel));
            // Outside any district the point is returned unchanged.
            if (blok.Wijk == null) return p;
            // Only the first side that KantenBij returns is used.
            int kant = KantenBij(blok, q)[0];
            if (blok.Kanten[kant] != 0) return UitRaster(PlekRegels.OpStoep(blok.Binnen, q, 1.5f));
            StoepPunt(blok, kant, q, out var stoep, out _, out _);
            return UitRaster(stoep);
        }

        /// Haalt de plekken van een plaats op, hooguit eens per 30 seconden tenzij het nu moet.
        private void LaadPlekken(string stadId, bool nu = false)
        {
            // No request without an Api, a city id, an active object, or while a request for that
            // city is still running.
            if (Api == null || string.IsNullOrEmpty(stadId) || !gameObject.activeInHierarchy || _plekkenBezig.Contains(stadId)) return;
            // The 30-second throttle counts from when the last request finished, successful or
            // not. nu skips the throttle but not the in-flight check.
            if (!nu && _plekkenTijd.TryGetValue(stadId, out float sinds) && Time.realtimeSinceStartup - sinds < 30f) return;
            _plekkenBezig.Add(stadId);
            StartCoroutine(StraatPlekken.Haal(Api, stadId, (StraatPlekken p) =>
            {
                _plekkenBezig.Remove(stadId);
                _plekkenTijd[stadId] = Time.realtimeSinceStartup;
                // A reply without a list keeps the previously loaded set.
                if (p?.plekken == null) return;
                _plekkenPer[stadId] = p;
                // Zeroing the timer makes the next PlekkenBijwerken rebuild the nearby list at
                // once.
                _plekkenHierTijd = 0f;
                PlekkenVeranderd();
            }, (long code, string fout) =>
            {
                _plekkenBezig.Remove(stadId);
                // Failures also set the time, so a failing city is retried at most every 30
                // seconds unless forced.
                _plekkenTijd[stadId] = Time.realtimeSinceStartup;
            }));
        }

        public void VernieuwPlekken()
        {
            LaadPlekken(PlaatsId, true);
        }

        /// Houdt de lijst met plekken in de buurt bij, gesorteerd op afstand.
        private void PlekkenBijwerken()
        {
            LaadPlekken(PlaatsId, false);
            VolgDoel();
            // The nearby list is rebuilt at most every 0.4 seconds. It is cleared before the set
            // lookup, so a missing set leaves it empty.
            _plekkenHierTijd -= Time.deltaTime;
            if (_plekkenHierTijd > 0f) return;
            _plekkenHierTijd = 0.4f;
            _plekkenHier.Clear();
            if (!_plekkenPer.TryGetValue(PlaatsId, out var plekken) || plekken.plekken == null) return;
            // Squared distances are compared so no square root is taken per place.
            float bereik = 19600f;
            foreach (var plek in plekken.plekken)
            {
                var type = plekken.Type(plek.type);
                // Places whose type is unknown or not marked VoorMij are left out.
                if (type == null || !type.VoorMij) continue;
                // A coarse cut on the raw point, scaled by 2.5, before the costlier PlekPunt.
                // The final 140 m check uses the exact point.
                if ((RuwPunt(plek) - _pos).sqrMagnitude > bereik * 2.5f) continue;
                Vector2 punt = PlekPunt(plek);
                if ((punt - _pos).sqrMagnitude <= bereik) _plekkenHier.Add((plek, type, punt));
            }
            // Sorted by squared distance, so the nearest place comes first.
            _plekkenHier.Sort((a, b) => (a.Item3 - _pos).sqrMagnitude.CompareTo((b.Item3 - _pos).sqrMagnitude));
        }

        private StraatPlek ZoekPlek(string id, out PlekType type)
        {
            type = null;
            if (string.IsNullOrEmpty(id)) return null;
            // Linear search over every set; the first place with a matching id wins, and its type
            // is resolved in that set.
            foreach (var plekken in _plekkenPer.Values)
            {
                if (plekken.plekken == null) continue;
                foreach (var plek in plekken.plekken)
                {
                    if (plek.id == id)
                    {
                        type = plekken.Type(plek.type);
                        return plek;
                    }
                }
            }
            return null;
        }

        /// De eigen naam van de plek, anders die van het type, anders het type zelf.
        private static string PlekNaam(StraatPlek p, PlekType t)
        {
            // With naam empty and no type, the type string is returned; if even that is missing,
            // the empty string is.
            if (!string.IsNullOrEmpty(p?.naam)) return p.naam;
            return t?.naam ?? p?.type ?? "";
        }

        private WijkVlak VlakVan(string wijkId)
        {
            // The id cache is rebuilt whenever its count differs from _wijken; a later area with
            // the same id overwrites an earlier one.
            if (_wijkOpId.Count != _wijken.Count)
            {
                _wijkOpId.Clear();
                foreach (var vlak in _wijken) _wijkOpId[vlak.Wijk.id] = vlak;
            }
            // A null id or an unknown id returns null.
            if (wijkId == null || !_wijkOpId.TryGetValue(wijkId, out var gevonden)) return null;
            return gevonden;
        }
    }
}
