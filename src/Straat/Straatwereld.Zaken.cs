/*
 * Builds the street view's vehicle geometry, fetches each city's businesses and places them on the
 * map's plots. Busje, Wagen and Tweewieler add boxes, walls, quads and discs to a Bouwer, and Rol
 * supplies the drum and tank shapes for Wagen. Glows go to a second Bouwer passed in as licht.
 * LaadZaken stores a city's result in _zakenPer, and PlaatsZaken then sorts every loaded business
 * into grid cells (_zaakOp) and records the districts involved (_zakenWijken) before Herbouw is
 * called. HangZaken later reads _zaakOp one cell at a time to fill that cell's free plots.
 * Voorgevel and BordPlek work out a plot's street side for signs and crowds, and TekenPubliek
 * draws the crowds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;
using VeltaVan.Ui;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // Busje: bak met motorkap en voorruit, daarna de opbouw naar soort.
        void Busje(Bouwer b, Bouwer licht, StraatVoertuigen.Soort s, Vector2 pos, Vector2 voor, float L, float B, Color kleur)
        {
            // zs is voor turned a quarter turn counter-clockwise, so it points sideways. Side
            // panels sit at ±(B + 0.02) along it, which means B is the half-width.
            Vector2 zs = new Vector2(-voor.y, voor.x);
            // Roof height h; the ice-cream van is 0.1 taller. h also sets the windscreen top and
            // every roof fitting below.
            float h = s == StraatVoertuigen.Soort.Ijscowagen ? 2.25f : 2.15f;
            // Body box, shifted back by 0.12L. If Kist's length is a half-length, which the rear
            // panels ending at pos - voor * L suggest, the body runs from -L to 0.76L and the
            // bonnet box below covers 0.72L to L.
            Kist(b, pos - voor * (L * 0.12f), voor, L * 0.88f, B, 0.38f, h, kleur, Maal(kleur, 0.62f));
            Kist(b, pos + voor * (L * 0.86f), voor, L * 0.14f, B * 0.98f, 0.38f, 1, kleur, Maal(kleur, 0.6f));
            Vector2 wind = pos + voor * (L * 0.76f);
            // Slanted windscreen across 0.95B on each side. It runs from height 1 at 0.76L up to h
            // - 0.2 at 0.35 further back.
            b.Quad3(wind - zs * (B * 0.95f), 1, wind + zs * (B * 0.95f), 1,
                    wind + zs * (B * 0.95f) - voor * 0.35f, h - 0.2f, wind - zs * (B * 0.95f) - voor * 0.35f, h - 0.2f, Color.Lerp(Ruit, Glans, .5f), Color.Lerp(Ruit, Glans, .5f), Maal(Glans, .75f), Maal(Glans, .75f));
            bool knip;
            Vector2 midden;
            switch (s)
            {
                case StraatVoertuigen.Soort.Geldtransport:
                    // ruitjes voorin, donkere panelen achter, knipperend zwaailicht
                    for (int zij = -1; zij <= 1; zij += 2)
                    {
                        b.Wand(pos + voor * (L * 0.55f) + zs * (zij * (B + 0.02f)), pos + voor * (L * 0.3f) + zs * (zij * (B + 0.02f)),
                               1.35f, 1.6f, Ruit, Ruit);
                    }
                    b.Wand(pos + voor * (L * 0.2f) + zs * (B + 0.02f), pos - voor * L + zs * (B + 0.02f),
                           0.9f, 1.05f, Hex("2a2c2e"), Hex("2a2c2e"));
                    b.Wand(pos + voor * (L * 0.2f) - zs * (B + 0.02f), pos - voor * L - zs * (B + 0.02f),
                           0.9f, 1.05f, Hex("2a2c2e"), Hex("2a2c2e"));

                    // Blink state. Mathf.Repeat(t * 1.6, 1) < 0.5 gives a period of 0.625 s. At t
                    // = 0.2 the value is 0.32, so the beacon is on; at t = 0.4 it is 0.64, so it
                    // is off.
                    knip = Mathf.Repeat(Time.time * 1.6f, 1f) < 0.5f;
                    for (int z = -1; z <= 1; z += 2)
                    {
                        // Two roof beacons at ±0.6B. knip == (z > 0) lights the +zs beacon while
                        // knip is true and the -zs one otherwise, so they alternate.
                        Kist(b, pos + voor * (L * 0.6f) + zs * (z * B * 0.6f), voor, 0.12f, 0.12f, h, h + 0.18f,
                             knip == (z > 0) ? Hex("ffa63a") : Hex("6a3a14"), Hex("c8641e"));
                    }

                    // Z stays set on the builder, so it is raised for this glow and put back to 0
                    // at once. The glow follows the same side choice as the lit beacon.
                    licht.Z = h + 0.2f;
                    licht.Gloed(pos + voor * (L * 0.6f) + zs * (knip ? B * 0.6f : -B * 0.6f), 2.6f, new Color(1, .6f, .2f, .35f), 8);
                    licht.Z = 0;
                    break;
                case StraatVoertuigen.Soort.Ijscowagen:
                    // verkoopluik opzij, hoorntje met twee bollen op het dak
                    b.Wand(pos + voor * (L * 0.3f) + zs * (B + 0.02f), pos - voor * (L * 0.4f) + zs * (B + 0.02f),
                           1.1f, 1.9f, Maal(Raam, .7f), Maal(Raam, .9f));
                    // The cone point sits at roof height and its rim sits 0.9 higher.
                    midden = pos - voor * (L * 0.2f);
                    for (int i = 0; i < 6; i++)
                    {
                        // Six 60° steps (π/3) close the circle. Each triangle joins the point to
                        // one rim edge of radius 0.35.
                        float a1 = i * Mathf.PI / 3, a2 = (i + 1) * Mathf.PI / 3;
                        Vector2 p1 = midden + new Vector2(Mathf.Cos(a1), Mathf.Sin(a1)) * .35f,
                                p2 = midden + new Vector2(Mathf.Cos(a2), Mathf.Sin(a2)) * .35f;
                        b.Drie3(midden, h, p1, h + 0.9f, p2, h + 0.9f, Hex("c8964a"));
                    }
                    // Two scoops stacked above the rim at h + 0.95 and h + 1.12, the upper one
                    // smaller. Z is reset after drawing.
                    b.Z = h + 0.95f;
                    b.Schijf(midden, 0.42f, Hex("f0d8e0"), 10);
                    b.Z = h + 1.12f;
                    b.Schijf(midden, 0.26f, Hex("f8ecf0"), 8);
                    b.Z = 0;
                    break;
                case StraatVoertuigen.Soort.Pakketbus:
                    // Rear doors: a wall 0.02 behind the back (-L) over 0.85B to each side, from
                    // 0.5 up to just below the roof.
                    b.Wand(pos - voor * (L + 0.02f) - zs * (B * 0.85f), pos - voor * (L + 0.02f) + zs * (B * 0.85f), 0.5f, h - 0.15f, Maal(kleur, .5f), Maal(kleur, .7f));
                    for (int zij = -1; zij <= 1; zij += 2)
                    {
                        // Yellow band between heights 1.2 and 1.35 on both sides, from 0.5L back
                        // to the rear.
                        b.Wand(pos + voor * (L * 0.5f) + zs * (zij * (B + 0.02f)), pos - voor * L + zs * (zij * (B + 0.02f)),
                               1.2f, 1.35f, Hex("c8a02a"), Hex("c8a02a"));
                    }
                    break;
                case StraatVoertuigen.Soort.Koeriersbus:
                    for (int zij = -1; zij <= 1; zij += 2)
                    {
                        // Same span as the parcel van's band, but red and lower (0.85 to 1.05).
                        b.Wand(pos + voor * (L * 0.5f) + zs * (zij * (B + 0.02f)), pos - voor * L + zs * (zij * (B + 0.02f)),
                               0.85f, 1.05f, Hex("9a2a24"), Hex("9a2a24"));
                    }

                    break;
                default:
                    // overige busjes: zijramen
                    for (int zij = -1; zij <= 1; zij += 2)
                    {
                        // Side windows only between 0.36L and 0.62L, at heights 1.25 to 1.85.
                        b.Wand(pos + voor * (L * 0.62f) + zs * (zij * (B + 0.02f)), pos + voor * (L * 0.36f) + zs * (zij * (B + 0.02f)),
                               1.25f, 1.85f, Ruit, Color.Lerp(Ruit, Glans, .4f));
                    }
                    break;
            }
        }

        // Vrachtwagen: cabine voorop, chassis en daarop de opbouw naar soort.
        void Wagen(Bouwer b, Bouwer licht, StraatVoertuigen.Soort s, Vector2 pos, Vector2 voor, float L, float B, Color kleur)
        {
            Vector2 zs = new Vector2(-voor.y, voor.x);
            // Trucks and refuse trucks keep the exact body colour on the cab. All other kinds get
            // a cab 5% darker than their body.
            bool bedrijf = s == StraatVoertuigen.Soort.Vrachtwagen || s == StraatVoertuigen.Soort.Vuilniswagen;
            Color weg = bedrijf ? kleur : Maal(kleur, .95f);

            // Cab centred at L - 1 with length 1, so with the half-length reading it covers L - 2
            // to L.
            Vector2 cab = pos + voor * (L - 1f);
            Kist(b, cab, voor, 1f, B, 0.5f, 2.9f, weg, Maal(weg, .6f));
            // Windscreen at 1.01 ahead of the cab centre, just in front of its face, from 1.7 to
            // 2.6 high. The loop below adds side windows from 0.1 to 0.9 along the cab.
            b.Wand(cab + voor * 1.01f - zs * (B * 0.9f), cab + voor * 1.01f + zs * (B * 0.9f), 1.7f, 2.6f, Color.Lerp(Ruit, Glans, .5f), Maal(Glans, .75f));
            for (int zij = -1; zij <= 1; zij += 2)
                b.Wand(cab + voor * 0.9f + zs * (zij * (B + 0.01f)), cab + voor * 0.1f + zs * (zij * (B + 0.01f)), 1.7f, 2.5f, Ruit, Color.Lerp(Ruit, Glans, .3f));
            Vector2 bak = pos - voor * 1f;
            // Half-length of the load area centred at -1. The result leaves a 0.15 gap to the cab.
            // With L = 4: hb = 2.85, so the bed spans -3.85 to 1.85 and the cab starts at 2.
            float hb = L - 1f - .15f;
            // Dark chassis strip, 0.7B wide, from 0.5 to 0.75 high. Each body kind below starts at
            // or above it.
            Kist(b, bak, voor, hb, B * 0.7f, 0.5f, .75f, Hex("1e1e20"), Hex("1e1e20"));

            switch (s)
            {
                case StraatVoertuigen.Soort.Vuilniswagen:
                    // Refuse body from 0.75 to 3.1. A dark rear wall sits just behind its back
                    // end, and a yellow bar runs across the back.
                    Kist(b, bak, voor, hb, B, 0.75f, 3.1f, kleur, Maal(kleur, 0.6f));
                    b.Wand(bak - voor * (hb + 0.02f) - zs * B, bak - voor * (hb + 0.02f) + zs * B, 0.8f, 2.6f, Hex("2a2a2a"), Hex("3a3a3a"));
                    Kist(b, bak - voor * hb + zs * 0f, voor, 0.12f, B * 0.9f, 0.6f, 0.8f, Hex("c8a02a"), Hex("c8a02a"));
                    break;
                case StraatVoertuigen.Soort.Kiepwagen:
                    Bak(b, bak, voor, hb, B, 0.8f, 2f, kleur, Hex("4a3a2a"));
                    break;
                case StraatVoertuigen.Soort.Betonmixer:
                    // Drum at 0.9 of the load length, centred 1.95 high and shaded at 0.8
                    // brightness. The loop adds thin rings in body colour every 0.4hb.
                    Rol(b, bak, voor, hb * 0.9f, B * 0.95f, 1.95f, Hex("b8b0a4"), 0.8f);
                    for (float p = -0.6f; p <= 0.6f; p += 0.4f)
                        Rol(b, bak + voor * (hb * p), voor, 0.05f, B * 1f, 1.95f, kleur, 1);
                    break;
                case StraatVoertuigen.Soort.Tankwagen:
                    // Full-length tank centred 1.85 high, with a thin chrome strip laid on top
                    // between 2.8 and 2.9.
                    Rol(b, bak, voor, hb, B * 0.98f, 1.85f, kleur, 1);
                    Kist(b, bak, voor, hb * .9f, .18f, 2.8f, 2.9f, Chroom, Chroom);
                    break;
                case StraatVoertuigen.Soort.Sleepwagen:
                    Bak(b, bak, voor, hb, B, 0.8f, 1.05f, Hex("3a3a3c"), Hex("2a2a2c"));
                    // The boom rises from mid-bed at height 1.1 to a point 0.4 behind the bed at
                    // 2.6. Its upper end is shaded 1.2 times lighter.
                    Vector2 giek = bak + voor * (hb * 0.5f), arm = bak - voor * (hb + 0.4f);
                    b.Quad3(giek - zs * 0.15f, 1.1f, giek + zs * 0.15f, 1.1f, arm + zs * 0.15f, 2.6f, arm - zs * 0.15f, 2.6f, kleur, kleur, Maal(kleur, 1.2f), Maal(kleur, 1.2f));
                    // Blinks at 1.4 cycles per second. The orange bar lies flat on the cab roof
                    // (2.9 to 3.05), not on the load.
                    bool knip = Mathf.Repeat(Time.time * 1.4f, 1f) < 0.5f;
                    Kist(b, cab, voor, 0.15f, B * 0.7f, 2.9f, 3.05f, knip ? Hex("ffa63a") : Hex("6a3a14"), Hex("c8641e"));
                    break;
                default:
                    Kist(b, bak, voor, hb, B, 0.75f, 3.6f, Maal(kleur, 0.9f), Maal(kleur, 0.6f));
                    break;
            }
        }

        /// <summary>
        /// Draws a hexagonal prism lying along voor, halfLang to each side of m, with radius straal
        /// around height hMidden. Cosine gives the sideways offset and sine the height.
        /// </summary>
        private static void Rol(Bouwer b, Vector2 m, Vector2 voor, float halfLang, float straal,
                                float hMidden, Color kleur, float lichter)
        {
            Vector2 zs = new Vector2(-voor.y, voor.x);
            for (int i = 0; i < 6; i++)
            {
                float a1 = i * Mathf.PI * 2 / 6, a2 = (i + 1) * Mathf.PI * 2 / 6;
                // Skips bottom faces. For i = 3, 4 and 5 the sine sums are -0.866, -1.732 and
                // -0.866, so only the three upper faces are drawn.
                if (Mathf.Sin(a1) + Mathf.Sin(a2) < -0.5f) continue;
                // Brighter the more a face points up. The top face gets 0.55 + 0.45 × 0.866 ≈ 0.94
                // and the two upper sides get ≈ 0.745, each times lichter.
                Color k = Maal(kleur, (0.55f + 0.45f * Mathf.Max(0, (Mathf.Sin(a1) + Mathf.Sin(a2)) * 0.5f)) * lichter);
                Vector2 r1 = zs * (Mathf.Cos(a1) * straal), r2 = zs * (Mathf.Cos(a2) * straal);
                float h1 = hMidden + Mathf.Sin(a1) * straal, h2 = hMidden + Mathf.Sin(a2) * straal;
                b.Quad3(m + voor * halfLang + r1, h1, m - voor * halfLang + r1, h1, m - voor * halfLang + r2, h2, m + voor * halfLang + r2, h2,
                        k, k, k, k);
            }
        }

        // Tweewieler. pos is het midden tussen de wielen, voor de rijrichting.
        // eigen: de tweewieler van de speler.
        private static void Tweewieler(Bouwer b, StraatVoertuigen.Soort s, Vector2 pos, Vector2 voor,
                                       Color kleur, bool eigen, bool eenvoudig, bool rijder)
        {
            Vector2 zs = new Vector2(-voor.y, voor.x);
            // w is the size's x component. The wheel centres are placed at ±(w - wr) from pos, so
            // the wheels end at ±w.
            float w = StraatVoertuigen.Maat(s).x;
            float wr, zitHoog;
            switch (s)
            {
                case StraatVoertuigen.Soort.Fiets:
                    wr = 0.36f;
                    zitHoog = 1f;
                    break;
                case StraatVoertuigen.Soort.Motor:
                    wr = 0.34f;
                    zitHoog = .78f;
                    break;
                default:
                    wr = .26f;
                    zitHoog = .78f;
                    break;
            }

            // banden
            Kist(b, pos + voor * (w - wr), voor, wr, 0.06f, 0, wr * 2f, Band, Band);
            // Tyres: boxes from 0 to 2·wr high, so each is one wheel diameter tall and long. The
            // rear tyre is a little wider.
            Kist(b, pos - voor * (w - wr), voor, wr, 0.07f, 0, wr * 2f, Band, Band);
            // Far-off shortcut: a block and a head disc, gold for the player's own. The return
            // skips the lights and the rider as well.
            if (eenvoudig)
            {
                // in de verte: een kleurblokje met een bolletje
                Kist(b, pos, voor, w * 0.7f, .25f, 0.3f, 0.9f, kleur, Maal(kleur, 0.6f));
                b.Z = 1.5f;
                b.Schijf(pos - voor * (.15f), 0.36f, eigen ? Hex("e3c27a") : Hex("2a2a2a"), 8);
                b.Z = 0;
                return;
            }

            switch (s)
            {
                case StraatVoertuigen.Soort.Scooter:
                    Kist(b, pos - voor * 0.05f, voor, w * 0.55f, 0.2f, 0.18f, 0.34f, Maal(kleur, 0.8f), Maal(kleur, 0.55f));
                    Kist(b, pos - voor * (w * 0.45f), voor, w * 0.4f, 0.24f, 0.3f, 0.7f, kleur, Maal(kleur, 0.62f));
                    Kist(b, pos + voor * (w * 0.55f), voor, 0.1f, 0.24f, 0.25f, 1.05f, kleur, Maal(kleur, 0.7f));
                    Kist(b, pos + voor * (w * 0.6f), voor, 0.06f, 0.06f, 1f, 1.12f, Hex("1a1a1a"), Hex("1a1a1a"));
                    Kist(b, pos - voor * (w * 0.35f), voor, 0.3f, 0.17f, 0.7f, 0.8f, Hex("161616"), Hex("222222"));
                    break;
                case StraatVoertuigen.Soort.Motor:
                    // motor: blok, tank, zadel en vork
                    Kist(b, pos, voor, w * 0.55f, 0.18f, 0.32f, 0.6f, Hex("2a2a2c"), Hex("1e1e20"));
                    // Tank above the engine block, then the saddle behind and the fork at 0.62w in
                    // front.
                    Kist(b, pos + voor * (w * 0.15f), voor, 0.32f, 0.22f, 0.6f, 0.92f, kleur, Maal(kleur, 0.65f));
                    Kist(b, pos - voor * (w * 0.35f), voor, 0.34f, 0.17f, 0.7f, 0.82f, Hex("161616"), Hex("222222"));
                    Kist(b, pos + voor * (w * 0.62f), voor, 0.08f, 0.12f, 0.7f, 1.05f, kleur, Maal(kleur, 0.6f));
                    break;
                default:
                    // Bicycle and any other kind: a thin frame bar, a seat post at -0.3w, and a
                    // saddle on it from 1 to 1.06.
                    Kist(b, pos, voor, w * 0.62f, 0.04f, 0.55f, 0.62f, kleur, kleur);
                    Kist(b, pos - voor * (w * 0.3f), voor, 0.04f, 0.04f, 0.4f, 1f, kleur, kleur);
                    Kist(b, pos - voor * (w * 0.3f), voor, .14f, 0.08f, 1f, 1.06f, Hex("161616"), Hex("161616"));
                    break;
            }

            // stuur, koplamp en achterlicht
            Vector2 vw = pos + voor * (w * ((s == StraatVoertuigen.Soort.Fiets) ? 0.55f : .6f));
            // The handlebar sits at 0.55w on a bicycle and 0.6w otherwise. The bar covers 1.08 to
            // 1.14, with the headlamp 0.12 ahead and the tail light at the back wheel end.
            Kist(b, vw, voor, 0.05f, .34f, 1.08f, 1.08f + .06f, Hex("1a1a1a"), Hex("1a1a1a"));
            Kist(b, vw + voor * .12f, voor, 0.05f, 0.08f, 0.9f, 1.02f, Koplamp, Koplamp);
            Kist(b, pos - voor * (w - 0.05f), voor, 0.04f, 0.08f, 0.6f, 0.7f, Achterlicht, Achterlicht);
            if (!rijder) return; // geparkeerd: zonder berijder
            // Clothing: the player's rider in near-black with Grens shoulders. Other riders wear
            // darkened versions of the vehicle colour.
            Color uit = eigen ? Hex("15130f") : Maal(kleur, 0.5f);
            Color licht = eigen ? Grens : Maal(kleur, 0.9f);
            // berijder: benen, romp, schouders, armen naar het stuur en hoofd

            Vector2 heup = pos - voor * (w * 0.3f);
            // Legs at ±0.14 sideways from the hip, 0.25 below to 0.05 above seat height. The torso
            // and shoulder boxes stack on up to zitHoog + 0.66.
            Kist(b, heup + voor * .12f + zs * .14f, voor, 0.24f, 0.07f, zitHoog - .25f, zitHoog + .05f, Hex("0c0b0a"), Hex("0c0b0a"));
            Kist(b, heup + voor * .12f - zs * .14f, voor, 0.24f, 0.07f, zitHoog - .25f, zitHoog + .05f, Hex("0c0b0a"), Hex("0c0b0a"));
            Kist(b, heup, voor, .15f, .22f, zitHoog, zitHoog + .62f, Maal(uit, 1.1f), uit);
            Kist(b, heup + voor * .05f, voor, .14f, .32f, zitHoog + .55f, zitHoog + .66f, licht, Maal(uit, 1.2f));
            Vector2 stuur = vw - voor * .04f;
            for (int zij = -1; zij <= 1; zij += 2)
            {
                // Each arm is a quad from the shoulder at zitHoog + 0.6 to the hand at a fixed
                // 1.14, the top of the handlebar box. This keeps the hands on the bar whatever the
                // seat height.
                Vector2 sch = heup + voor * .08f + zs * (zij * .3f), hnd = stuur + zs * (zij * .28f);
                b.Quad3(sch - voor * .05f, zitHoog + .6f, sch + voor * .05f, zitHoog + .6f,
                        hnd + voor * .04f, 1.14f, hnd - voor * .04f, 1.14f, uit, uit, Maal(uit, .8f), Maal(uit, .8f));
            }

            // Cyclists always get the dark face colour, whether or not they are the player. The
            // head disc is smaller for them (0.13 against 0.17).
            Color gezicht = s == StraatVoertuigen.Soort.Fiets ? Hex("2a2016") : eigen ? Hex("e3c27a") : Hex("2a2a2a");
            Kist(b, heup + voor * .06f, voor, 0.12f, 0.11f, zitHoog + .66f, zitHoog + .9f, Hex("2a2016"), Hex("c9a07a"));
            b.Z = zitHoog + .92f;
            b.Schijf(heup + voor * .04f, (s == StraatVoertuigen.Soort.Fiets) ? .13f : .17f, gezicht, 8);
            b.Z = 0;
        }

        // Haalt de zaken van een stad op, hooguit eens per ZakenVerversen
        // seconden per stad, en plaatst ze daarna opnieuw.
        void LaadZaken(string stadId)
        {
            // No request without an Api, without a city id, or while the GameObject is inactive,
            // since Unity cannot start a coroutine there. Also none while a request for this city
            // is already running.
            if (Api == null || string.IsNullOrEmpty(stadId) || !gameObject.activeInHierarchy || _zakenBezig.Contains(stadId)) return;
            float nu = Time.realtimeSinceStartup;
            // Real time, so pausing or scaling game time does not shorten the wait. Only a
            // completed request records a time, so after a failure the next call may retry at
            // once.
            if (_zakenTijd.TryGetValue(stadId, out float sinds) && nu - sinds < ZakenVerversen) return;
            _zakenBezig.Add(stadId);
            // The city is marked busy until either callback runs. The failure callback only clears
            // that mark.
            StartCoroutine(StraatZaken.Haal(Api, stadId, null, z =>
            {
                _zakenBezig.Remove(stadId);
                _zakenTijd[stadId] = Time.realtimeSinceStartup;
                // The time is recorded even when the result is empty. In that case or when no map
                // is open, nothing is stored or rebuilt.
                if (z?.zaken == null || _stad == null) return; // de plattegrond is weer gesloten
                _zakenPer[stadId] = z;
                // Re-placing covers every loaded city, not just this one. The rebuild that follows
                // is what moves the businesses onto plots.
                PlaatsZaken();
                Herbouw();
            }, (c, fout) => _zakenBezig.Remove(stadId)));
        }

        // Verdeelt de geladen zaken per wijk over de cellen van het raster.
        // Per cel hooguit zes zaken, de eigen zaken komen er altijd bij.
        void PlaatsZaken()
        {
            // The three lookups are rebuilt from nothing out of every city in _zakenPer, so stale
            // placements cannot survive.
            _zaakOp.Clear();
            _zakenWijken.Clear();
            _plekPunt.Clear();
            foreach (StraatZaken swc in _zakenPer.Values)
            {
                // Businesses without a district are dropped, and the rest are grouped per
                // district.
                foreach (IGrouping<string, StraatZaak> galv in swc.zaken.Where(z => !string.IsNullOrEmpty(z.wijk))
                                                                         .GroupBy(z => z.wijk))
                {
                    WijkVlak wv = _wijken.Find(gw => gw.Wijk.id == galv.Key);
                    // A district missing from this map is also left out of _zakenWijken, so its
                    // blocks do not count as having server businesses.
                    if (wv == null) continue; // onbekende wijk in deze plattegrond
                    _zakenWijken.Add(galv.Key);
                    // Sorted by nr, so within a district the lowest numbers take the six places
                    // first.
                    foreach (StraatZaak z in galv.OrderBy(zk => zk.nr))
                    {
                        Vector2Int cel = CelVanZaak(wv, z);
                        if (!_zaakOp.TryGetValue(cel, out List<StraatZaak> niets)) _zaakOp[cel] = niets = new List<StraatZaak>();
                        // The player's own businesses are added past the cap. A cell holding six
                        // others plus one of the player's ends up with seven.
                        if (niets.Count < 6 || z.VanMij) niets.Add(z);
                    }
                }
            }
        }

        // Het punt van een zaak binnen het kader van haar wijk; zonder positie
        // het midden van het kader.
        private Vector2 ZaakPunt(WijkVlak vlak, StraatZaak z)
        {
            // pos is a fraction of the district frame. pos [0.25, 0.5] in a frame at min (100, 40)
            // with size (80, 60) gives (120, 70). A missing or short pos gives the frame centre.
            Vector2 p = z.pos != null && z.pos.Length >= 2 ? new Vector2(z.pos[0], z.pos[1]) : new Vector2(0.5f, 0.5f);
            return vlak.Kader.min + Vector2.Scale(p, vlak.Kader.size);
        }

        // De dichtstbijzijnde cel van dezelfde wijk, in ringen rond het punt gezocht.
        private Vector2Int CelVanZaak(WijkVlak vlak, StraatZaak z)
        {
            Vector2 punt = NaarRaster(ZaakPunt(vlak, z));
            // Cell indices are the floor of grid position divided by Cel, so negative positions
            // fall in negative cells.
            int cx = Mathf.FloorToInt(punt.x / Cel), cy = Mathf.FloorToInt(punt.y / Cel);
            for (int ring = 0; ring <= 8; ring++)
                for (int dx = -ring; dx <= ring; dx++)
                    for (int dy = -ring; dy <= ring; dy++)
                    {
                        // Only cells on the edge of the square ring are tested; inner ones were
                        // checked in earlier rings. Ring r has 8r cells, and the first match in
                        // dx-then-dy order wins.
                        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) != ring) continue;
                        if (WijkVanCel(cx + dx, cy + dy) == vlak) return new Vector2Int(cx + dx, cy + dy);
                    }
            // Nothing of the district within 8 rings: the business keeps its own cell even though
            // that cell belongs elsewhere.
            return new Vector2Int(cx, cy);
        }

        // Of de zaken van de wijk van dit blok van de server komen.
        private bool ServerZaken(Blok b)
        {
            return b.Wijk != null && _zakenWijken.Contains(b.Wijk.Wijk.id);
        }

        // Maakt de kavels van deze cel leeg en hangt de zaken van de cel op de
        // vrije kavel die het dichtst bij hun punt ligt.
        private void HangZaken(Blok b, int i, int j)
        {
            // Every plot that held a business or its info is wiped first, so a rebuild never keeps
            // an old assignment. The plot is read into g, changed and stored back at index k.
            for (int k = 0; k < b.Kavels.Count; k++)
            {
                Kavel g = b.Kavels[k];
                if (g.Zaak != null || g.Info != null)
                {
                    g.Zaak = null;
                    g.Info = null;
                    g.Eigenaar = 0;
                    g.Pand = 0;
                    b.Kavels[k] = g;
                }
            }
            // A cell with no entry in _zaakOp keeps all plots empty.
            if (!_zaakOp.TryGetValue(new Vector2Int(i, j), out List<StraatZaak> zaken)) return;
            foreach (StraatZaak z in zaken)
            {
                // The target point is computed in the block's own district, not the district the
                // business came from.
                Vector2 ideaal = NaarRaster(ZaakPunt(b.Wijk, z));
                int plek = -1;
                float beste = float.MaxValue;
                for (int k = 0; k < b.Kavels.Count; k++)
                {
                    Kavel p = b.Kavels[k];
                    // Only plots with Soort 0 and no business yet can take one. The nearest by
                    // squared distance to the target wins.
                    if (p.Soort != 0 || p.Zaak != null) continue;
                    float d = (p.R.center - ideaal).sqrMagnitude;
                    if (d < beste) { beste = d; plek = k; }
                }
                // Once the cell has no free plot left, this business and all after it in the list
                // stay unplaced.
                if (plek < 0) return;
                Kavel kavel = b.Kavels[plek];
                kavel.Zaak = z.soort;
                // Own overrides rival: 2 for the player's, 1 for a rival's, 0 for the rest.
                kavel.Eigenaar = z.VanMij ? (byte)2 : (z.VanRivaal ? (byte)1 : (byte)0);
                kavel.Pand = z.pand;
                kavel.Info = z;
                b.Kavels[plek] = kavel;
            }
        }

        /// <summary>
        /// Returns the loaded city result whose zaken array holds z, or null when none does.
        /// Callers read per-city settings from it.
        /// </summary>
        private StraatZaken ZakenVan(StraatZaak z)
        {
            foreach (StraatZaken sw in _zakenPer.Values)
            {
                if (sw.zaken != null && Array.IndexOf(sw.zaken, z) >= 0) return sw;
            }
            return null;
        }

        // De naam van een soort uit de soortlijsten van de geladen steden,
        // anders de vaste vertaling.
        private string SoortNaam(string soort)
        {
            // The first non-empty name found wins. The loop goes through the loaded cities in
            // dictionary order.
            foreach (StraatZaken sw in _zakenPer.Values)
            {
                ZaakSoort zs = sw.Soort(soort);
                if (!string.IsNullOrEmpty(zs?.naam)) return zs.naam;
            }
            return Taal.Pand(soort);
        }

        private static bool IsOpen(Kavel k)
        {
            // Plots with no business info count as open.
            return k.Info == null || k.Info.open;
        }

        // De voorgevellijn van een kavel: de vaste voorkant als die er is,
        // anders de kant het dichtst bij de rand van de cel.
        private void Voorgevel(Kavel k, out Vector2 a, out Vector2 c, out Vector2 normaal)
        {
            // These fields are saved here and restored on both exits, so whatever ZetDraai(k) sets
            // for this plot is undone for the caller.
            Vector2 gm = _gm;
            float gc = _gc, gs = _gs;
            ZetDraai(k);
            Rect r = k.R;
            int ci = Mathf.FloorToInt(r.center.x / Cel), cj = Mathf.FloorToInt(r.center.y / Cel);
            float beste = float.MaxValue;
            normaal = c = a = default;
            Blok blok = _blokken.TryGetValue(new Vector2Int(ci, cj), out Blok bb) && bb.Wijk != null ? bb : null;
            if (k.Voor > 0)
            {
                // A set Voor of 1 to 4 picks side Voor - 1 directly. Its corners are i and i + 1
                // (wrapping 3 to 0), with the matching turned normal.
                int i = k.Voor - 1;
                a = G(Hoek(r, i)); c = G(Hoek(r, (i + 1) % 4));
                normaal = GN(Normalen[i]);
                _gm = gm; _gc = gc; _gs = gs;
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                Vector2 n = Normalen[i], gn = GN(n);
                // Gap from the plot's side to the same side of its cell: 0 is bottom, 1 right, 2
                // top, 3 left.
                float d = i == 0 ? r.yMin - cj * Cel : i == 1 ? (ci + 1) * Cel - r.xMax
                        : i == 2 ? (cj + 1) * Cel - r.yMax : r.xMin - ci * Cel;
                // Sides whose turned normal has a y above 0.35 get +1000, so they win only if
                // every side has that penalty. With gaps of 2 on side 3 and 5 on side 0, side 3
                // wins. If its block edge is Dicht it becomes 402 and side 0 wins.
                if (gn.y > 0.35f) d += 1000f;

                if (blok != null && blok.Kanten[i] == Kant.Dicht) d += 400f; // liever niet aan een dichte blokkant
                // Strict comparison: on a tie the lower side index is kept.
                if (d >= beste) continue;
                beste = d;
                a = G(Hoek(r, i)); c = G(Hoek(r, (i + 1) % 4));
                normaal = gn;
            }
            _gm = gm; _gc = gc; _gs = gs;
        }

        // Waar het bord hangt: langs de voorgevel, iets ervoor.
        private void BordPlek(Kavel k, out Vector2 midden, out Vector2 normaal,
                              out float h0, out float h1, out float halfB)
        {
            Voorgevel(k, out Vector2 a, out Vector2 c, out normaal);
            // The sign sits in the middle of the facade line, 0.12 out along the normal.
            midden = (a + c) / 2f + normaal * 0.12f;
            float vh = VisHoogte(k);
            bool hotel = k.Zaak == "hotel";
            // Lowest at 2.9, lower on short buildings: a visible height of 3.5 gives 2.1. The
            // plot's Voet is added so the sign follows raised ground.
            h0 = Mathf.Min(2.9f, vh - 1.4f) + k.Voet; // boven de deur
            // Hotels get a tall sign reaching up to 0.4 below the top, but at most 4.5 above h0.
            // Casinos get 1.6 and other kinds 1.1.
            h1 = hotel ? Mathf.Min(vh - 0.4f + k.Voet, h0 + 4.5f)
               : h0 + (k.Zaak == "casino" ? 1.6f : 1.1f);
            float br = (c - a).magnitude;
            // Half-width is 0.36 of the facade, clamped. A 12-wide facade gives 4.32, which
            // becomes 3.6, or stays 4.32 for a casino. Hotels always get 0.7.
            halfB = hotel ? 0.7f : Mathf.Clamp(br * 0.36f, 1.4f, k.Zaak == "casino" ? 5f : 3.6f);
        }

        // Kleding van het publiek naar de sfeer van de zaak. Een onbekende
        // sfeer geeft een gedempte willekeurige kleur.
        private static Color SfeerKleur(string sfeer, int n, System.Random r)
        {
            switch (sfeer)
            {
                // The fixed kinds alternate two tones by n, every third person for chic and every
                // second for louche. Only the other two branches draw from r, so the sfeer also
                // shifts the random values used afterwards.
                case "chic": return n % 3 == 0 ? Hex("1c1c22") : Hex("2a2630");
                case "louche": return n % 2 == 0 ? Hex("2a2522") : Hex("4a1f1a");
                case "toeristisch": return Color.HSVToRGB((float)r.NextDouble(), 0.55f, 0.6f);
                default: return Color.HSVToRGB((float)r.NextDouble(), 0.2f, 0.42f);
            }
        }

        // Het publiek voor drukke, open zaken in de buurt van de speler: een
        // groepje voor de gevel, een rij waar die er is, en bij een club een
        // portier met afzetting.
        private void TekenPubliek(Bouwer vast, Bouwer licht)
        {
            if (_zakenPer.Count == 0) return;
            // The cell range covers a 55-unit square around the player. The plot test below
            // narrows it to a 55-unit circle.
            Vector2 sp = NaarRaster(_pos);
            int i0 = Mathf.FloorToInt((sp.x - 55f) / Cel), i1 = Mathf.FloorToInt((sp.x + 55f) / Cel),
                j0 = Mathf.FloorToInt((sp.y - 55f) / Cel), j1 = Mathf.FloorToInt((sp.y + 55f) / Cel);
            int aantal = 0;
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                {
                    Blok blok;
                    if (!_blokken.TryGetValue(new Vector2Int(i, j), out blok)) continue;
                    for (int k = 0; k < blok.Kavels.Count; k++)
                    {
                        Kavel kavel = blok.Kavels[k];
                        StraatZaak z = kavel.Info;
                        // The cap is only checked before each plot, so the total can pass 70 by up
                        // to one plot's group and queue. Busy means a drukte above 5.
                        if (z == null || !z.open || z.drukte <= 5 || aantal > 70) continue;

                        if ((kavel.R.center - sp).sqrMagnitude > 55f * 55f) continue;
                        Voorgevel(kavel, out Vector2 a, out Vector2 b, out Vector2 n);
                        Vector2 zs = (b - a).normalized, m = (a + b) / 2f;
                        // Seeded from the business id, so the same business yields the same crowd
                        // layout on every redraw.
                        System.Random zak = new System.Random(Hash(z.id));
                        StraatZaken swn = ZakenVan(z);
                        bool rij = swn != null && swn.Rij(z);
                        // One person per 15 drukte, at most 6. A drukte of 40 gives 2, and a
                        // drukte of 10 passes the filter but gives none.
                        int n2 = Mathf.Min(6, z.drukte / 15);
                        for (int i2 = 0; i2 < (n2); i2++)
                        {
                            // People stand within ±3.5 along the facade and 1.2 to 3.4 out from
                            // it. Each faces the facade middle with a little sideways jitter.
                            Vector2 p = m + zs * (((float)zak.NextDouble() - 0.5f) * 7f) + n * (1.2f + (float)zak.NextDouble() * 2.2f);
                            Vector2 maakt = (m - p).normalized;
                            Figuur(vast, p, (maakt + zs * (float)(zak.NextDouble() - 0.5)).normalized,
                                   1f, SfeerKleur(z.sfeer, i2, zak), Hex("3a3630"), 0f, 0f);
                            aantal++;
                        }

                        if (rij)
                        {
                            // At least 3 in the queue, plus one per 3 drukte above rij_vanaf. A
                            // drukte of 30 with rij_vanaf 21 gives 6.
                            int n3 = 3 + Mathf.Max(0, (z.drukte - swn.rij_vanaf) / 3);
                            for (int q = 0; q < (n3); q++)
                            {
                                // Queue positions start 1.6 along the facade and are spaced 0.95
                                // apart, each facing back along -zs towards the door. Colour
                                // indices start at 7 so they differ from the group's.
                                Vector2 p = m + zs * (1.6f + q * 0.95f) + n * (1.1f + (float)zak.NextDouble() * 0.25f);
                                Figuur(vast, p, -zs, 1f, SfeerKleur(z.sfeer, q + 7, zak), Hex("3a3630"), 0f, 0f);
                                aantal++;
                            }

                            if (z.soort == "club")
                            {
                                // portier en een koord langs de rij
                                Figuur(vast, m - zs * 0.9f + n * 0.9f, n, 1.12f, Hex("0b0b0d"), Hex("0b0b0d"), 0f, 0f);
                                // The doorman stands on the other side of the door at -0.9. The
                                // rope posts run from 0.8 to the far end of the queue, and the
                                // rope hangs between 0.78 and 0.84.
                                Vector2 A = m + zs * 0.8f + n * 0.6f, B = m + zs * (1.6f + n3 * 0.95f) + n * 0.6f;
                                Kist(vast, A, zs, 0.05f, 0.05f, 0, 0.9f, Grens, Grens);
                                Kist(vast, B, zs, 0.05f, 0.05f, 0, 0.9f, Grens, Grens);
                                vast.Wand(A, B, 0.78f, 0.84f, Hex("7a1f2a"), Hex("a02a38"));
                            }
                        }
                    }
                }
        }
    }
}
