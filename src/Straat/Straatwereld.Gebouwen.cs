/*
 * Builds the 3D geometry of street lots through a Bouwer and places large locations on a grid.
 * Gebouw3D hands shape codes 10, 9 and 6 to their own builders. For other shapes it draws each
 * visible side with a base, facade, top band and windows or shed details, then the front
 * decoration and a roof or church. The Bouwer's height b.Z and step b.Stap are shared state: most
 * helpers save b.Z, change it for a glow or a top, and put a value back. The same System.Random is
 * passed down, so the number and order of draws decide which windows light and where cars stand.
 * PlaatsGroot fills a cell dictionary and a list of large locations in sorted key order.
 */
using System;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        #region 3D-kavelbouwers
        private void Gebouw3D(Bouwer b, Kavel k, System.Random r, float raamKans)
        {
            // ZetDraai is paired with GeenDraai on every return path below, and b.Z is restored
            // from zOud on each of them too.
            ZetDraai(in k);
            float h = VisHoogte(k), v = k.Voet;
            // Uses the lot's own facade colour when its alpha is above zero; otherwise blends the
            // roof colour 40% toward a fixed tone. Either result then goes through Nacht with 0.5.
            Color gevel = Nacht(k.Gevel.a > 0 ? k.Gevel : Color.Lerp(k.Dak, Hex("8a7a66"), 0.4f), 0.5f);
            // b.Z is zeroed so the walls below place themselves only by their explicit heights;
            // the caller's value comes back before every return.
            Rect R = k.R; float zOud = b.Z; b.Z = 0;
            if (k.Vorm == 10) { Wolkenkrabber3D(b, k, r); b.Z = zOud; GeenDraai(); return; }
            if (k.Vorm == 9) { Garage3D(b, k, r); b.Z = zOud; GeenDraai(); return; }
            if (k.Vorm == 6) { Bouwplaats3D(b, k, r); b.Z = zOud; GeenDraai(); return; }

            // Side i runs from corner i to corner i+1, with the last side wrapping from corner 3
            // back to 0, and uses Normalen[i] for its light and direction.
            for (int i = 0; i < 4; i++)
            {
                Vector2 nm = Normalen[i];
                Vector2 p = GN(nm);
                // A side whose transformed normal has y above 0.35 gets nothing at all: no base,
                // wall, band or windows.
                if (p.y > 0.35f) continue;
                float lc = LichtG(nm);
                Vector2 A = G(Hoek(R, i)), C = G(Hoek(R, (i + 1) % 4));
                // The base wall from 0 up to the lot's Voet height is drawn only when Voet exceeds
                // 0.05.
                if (v > 0.05f) b.Wand(A, C, 0, v, Maal(Nacht(Hex("5a4a3a"), 0.5f), 0.45f * lc), Maal(Nacht(Hex("5a4a3a"), 0.5f), 0.8f * lc));
                // Shape 5 draws container sides instead of a facade, and continue skips the top
                // band and windows for that side.
                if (k.Vorm == 5)
                {
                    Container(b, A, C, p, h, Nacht(k.Dak, 0.62f), lc);
                    continue;
                }
                // Main wall from v to v+h; the next wall is a 0.4 m band at the top, pushed 0.03
                // outward along p so it shows in front.
                b.Wand(A, C, v, v + h, Maal(gevel, 0.38f * lc), Maal(gevel, 0.95f * lc));
                b.Wand(A + p * 0.03f, C + p * 0.03f, v + h - 0.4f, v + h, Maal(gevel, 0.62f * lc), Maal(gevel, 0.7f * lc));
                // Shape 1 gets shed ribs and doors; other shapes get windows unless bit i of
                // k.Verberg is set. For example Verberg 5 (bits 0 and 2) leaves sides 0 and 2
                // blank.
                if (k.Vorm == 1) LoodsGevel(b, A, C, p, h, k, r, lc);
                else if ((k.Verberg & (1 << i)) == 0) Ramen(b, A, C, p, h, k, r, raamKans, Maal(gevel, lc), v);
            }
            // Shape 5 only gets a flat roof at v+h; it skips the front decoration and the roof
            // builders.
            if (k.Vorm == 5)
            {
                b.Z = v + h; RechthoekG(b, R, Nacht(k.Dak, 0.7f)); b.Z = zOud; GeenDraai();
            }
            else
            {
                // The front is drawn before the roof. b.Stap is 0.05 only while Kerk or Dak runs
                // and is reset to 0 afterwards.
                Voorkant(b, k, r, h, v);
                b.Z = v + h; b.Stap = 0.05f;
                if (k.Vorm == 3) Kerk(b, k, r, h); else Dak(b, k, r);
                b.Stap = 0;
                b.Z = zOud;
                GeenDraai();
            }
        }

        /// <summary>Ramen per verdieping op een muur; op de begane grond van een zaak een bord of een donkere pui.
        /// <paramref name="voet"/> verheft de ramen volgens de drempelhoogte van het kavel.</summary>
        private void Ramen(Bouwer b, Vector2 A, Vector2 C, Vector2 nw, float h,
            Kavel k, System.Random rng, float kans, Color gevel, float voet = 0f)
        {
            // Walls shorter than 2.5 m or lower than 2.6 m get no windows.
            float lengte = (C - A).magnitude;
            if (lengte < 2.5f || h < 2.6f) return;
            Vector2 richt = (C - A) / lengte, naar = nw * 0.06f;
            // Lots of height 30 or more use 3.4 m storeys. For h = 10 and per = 3.0, floor(9.2 /
            // 3) gives 3 floors, with at least 1.
            float per = k.Hoogte >= 30 ? 3.4f : 3.0f;                       // verdiepingshoogte in m
            int verd = Mathf.Max(1, Mathf.FloorToInt((h - 0.8f) / per));
            // The wall is split into equal cells; with a spacing of 3, a 12 m wall gives 4 cells
            // of 3 m, and never fewer than 1 cell.
            int aantalBrede = Mathf.Max(1, Mathf.FloorToInt(lengte / StraatKwaliteit.RaamAfstand));
            float cel = lengte / aantalBrede;
            Color donker = Color.Lerp(Hex("10161f"), gevel, 0.25f);
            // Above 120 window cells, each floor gets one dark strip and only the lit windows are
            // drawn on it.
            bool dicht = verd * aantalBrede > 120;                          // wolkenkrabber: alleen de ramen die branden
            bool fout = k.Vorm == 8 && k.Zaak == null;
            for (int v = 0; v < verd; v++)
            {
                // Floor v spans from voet + 0.9 + v·per up by min(1.6, 0.52·per), which is 1.56 m
                // at per 3.0. The loop breaks rather than continues because each later floor is
                // higher still.
                float z0 = voet + 0.9f + v * per, z1 = z0 + Mathf.Min(1.6f, per * 0.52f);
                if (z1 > voet + h - 0.5f) break;
                // On a business lot the ground floor is one wide panel, 0.7 m in from each end and
                // from voet + 0.35 to voet + 2.7. It takes the sign colour when IsOpen, a dark
                // tone otherwise, and has no separate windows.
                if (v == 0 && k.Zaak != null)
                {
                    if (IsOpen(k))
                    {
                        Color bord = BordKleur(k);
                        b.Wand(A + richt * 0.7f + naar, C - richt * 0.7f + naar,
                            voet + 0.35f, voet + 2.7f, Maal(bord, 0.5f), Maal(bord, 0.9f));
                    }
                    else
                    {
                        b.Wand(A + richt * 0.7f + naar, C - richt * 0.7f + naar,
                            voet + 0.35f, voet + 2.7f, Hex("1e1e20"), Hex("2c2c2e"));
                    }
                    continue;
                }
                // Shape 8 without a business has a ground-floor panel that is lit with 45% chance.
                if (v == 0 && fout)
                {
                    bool licht = rng.NextDouble() < 0.45;
                    b.Wand(A + richt * 0.6f + naar, C - richt * 0.6f + naar, voet + 0.3f, voet + 2.6f,
                        licht ? Maal(Raam, 0.45f) : Hex("1c1c1e"), licht ? Maal(Raam, 0.75f) : Hex("29292b"));
                    continue;
                }
                if (dicht) b.Wand(A + richt * 0.5f + naar * 0.5f, C - richt * 0.5f + naar * 0.5f, z0, z1, donker, donker);
                for (int i = 0; i < aantalBrede; i++)
                {
                    // One draw is made for every window even when it is then skipped, so the
                    // random sequence does not depend on dicht.
                    bool brand = rng.NextDouble() < kans;
                    if (!brand && dicht) continue;
                    Color rt = brand ? RaamKleur(rng) : donker;
                    // Each window covers 22% to 78% of its cell; with a 3 m cell that is from 0.66
                    // m to 2.34 m along the wall.
                    b.Wand(A + richt * ((i + 0.22f) * cel) + naar, A + richt * ((i + 0.78f) * cel) + naar,
                        z0, z1, brand ? Maal(rt, 0.82f) : rt, rt);
                }
            }
        }

        /// <summary>
        /// Below 0.1 it returns the TV tint at 0.75 after a single draw. Otherwise it picks one of
        /// three tones for the 0.1–0.25, 0.25–0.6 and above-0.6 ranges, with a brightness of
        /// 0.72–1.0 from a second draw.
        /// </summary>
        private static Color RaamKleur(System.Random rng)
        {
            double x = rng.NextDouble();
            if (x < 0.1) return Maal(Tv, 0.75f);                    // TV
            return Maal(x < 0.25 ? Hex("c9843e") : (x < 0.6 ? Raam : Hex("f4c77a")), 0.72f + (float)rng.NextDouble() * 0.28f);
        }

        /// <summary>
        /// Box over rect r from h0 to h1, made of four lit side walls and a top at h1. Afterwards
        /// b.Z is max(old Z, h0), so it ends at h0 when h0 is higher than the caller's Z.
        /// </summary>
        private void KistUv(Bouwer b, Rect r, float h0, float h1, Color boven, Color zijkant)
        {
            for (int i = 0; i < 4; i++)
            {
                float lc = LichtG(Normalen[i]);
                b.Wand(G(Hoek(r, i)), G(Hoek(r, (i + 1) % 4)), h0, h1, Maal(zijkant, 0.7f * lc), Maal(zijkant, 1f * lc));
            }
            float zOud = b.Z; b.Z = h1;
            RechthoekG(b, r, boven);
            b.Z = Mathf.Max(zOud, h0);
        }

        /// <summary>Loodsgevel: verticale ribben en op de voorgevel een rolluik met lamellen.
        /// Het labpand krijgt een deur ernaast, andere loodsen een lamp en een loket.</summary>
        private void LoodsGevel(Bouwer b, Vector2 A, Vector2 C, Vector2 nw, float h, Kavel k, System.Random r, float l)
        {
            // Walls under 4 m get no ribs and no door.
            float lengte = (C - A).magnitude;
            if (lengte < 4f) return;
            Vector2 richt = (C - A) / lengte, naar = nw * 0.05f;
            Color profiel = Maal(Nacht(k.Gevel.a > 0 ? k.Gevel : Hex("6b6e72"), 0.5f), l * 0.8f);
            // Ribs are 0.18 m wide, every 1.6 m from 1.2 m, and stop 0.5 m short of the far end
            // and the top.
            for (float t = 1.2f; t < lengte - 0.5f; t += 1.6f)
                b.Wand(A + richt * t + naar, A + richt * (t + 0.18f) + naar, 0.2f, h - 0.5f, profiel, Maal(profiel, 1.15f));
            Voorgevel(k, out Vector2 P, out Vector2 richtV, out Vector2 n);
            // The roller door is placed only on the wall matching the front facade: normals within
            // a dot of 0.9 and the facade point P within 1 m of A.
            if (Vector2.Dot(n, nw) <= 0.9f || (P - A).sqrMagnitude >= 1f) return;
            bool witklus = k.Plek == "labpand";
            Vector2 midden = A + richt * (lengte * 0.5f);
            // Door width is min(7, 0.35·length) and height min(5, h − 1.2); a 12 m wall gives a
            // door 4.2 m wide.
            float breed = Mathf.Min(7f, lengte * 0.35f), hd = Mathf.Min(5f, h - 1.2f);
            Color deur = Hex(witklus ? "3a3c3e" : "5c5e60");
            b.Wand(midden - richt * (breed / 2) + naar * 2, midden + richt * (breed / 2) + naar * 2, 0, hd, Maal(deur, 0.75f * l), Maal(deur, l));
            // Slats every 0.55 m from 0.5 m, each 0.07 m high and set further out than the door.
            for (float z = 0.5f; z < hd - 0.2f; z += 0.55f)
                b.Wand(midden - richt * (breed / 2) + naar * 3, midden + richt * (breed / 2) + naar * 3, z, z + 0.07f, Maal(deur, 0.55f), Maal(deur, 0.55f));
            if (witklus)
            {
                // Deur naast het rolluik.
                b.Wand(midden + richt * (breed / 2 + 1.2f) + naar * 2, midden + richt * (breed / 2 + 3.4f) + naar * 2,
                    1f, 2.4f, Hex("4a3a28"), Hex("5a4630"));
                // The lab building returns after its side door and glow, so it never gets the
                // hatch drawn at the end.
                float zz = b.Z; b.Z = hd + 0.6f; b.Gloed(midden + nw * 0.6f, 3.2f, Alfa(Natrium, 0.25f), 8); b.Z = zz;
                return;
            }
            else
            {
                // Lamp boven het rolluik.
                Vector2 plek = midden + nw * 0.5f;
                b.Wand(plek - richt * 0.35f, plek + richt * 0.35f, hd + 0.4f, hd + 0.7f, Lampkop, Lampkop);
                float zz = b.Z; b.Z = hd + 0.55f; b.Gloed(plek + nw * 0.5f, 5f, Alfa(Natrium, 0.45f), 10);
                // A second, wider glow lies on the ground at height 0.03, 4 m in front of the
                // lamp.
                b.Z = 0.03f; b.Gloed(plek + nw * 4f, 7f, Alfa(Natrium, 0.28f), 10); b.Z = zz;
            }
            // Klein loket naast het rolluik.
            b.Wand(A + richt * 1.2f + naar * 2, A + richt * 3.6f + naar * 2, 1.4f, 2.6f, Maal(Raam, 0.6f), Maal(Raam, 0.8f));
        }

        /// <summary>
        /// Decorates the front facade by lot kind. A lot gets a house door, a plinth via Plint3D,
        /// or a shape- or business-specific frontage, and b.Z is restored from z when that part
        /// finishes.
        /// </summary>
        private void Voorkant(Bouwer b, Kavel k, System.Random r, float h, float v)
        {
            // Plain lots (front set, no business, no plinth, shape 0) get a door 30% along the
            // facade with a lamp glow. This happens only if the front is not turned away (y ≤
            // 0.35) and is longer than 3 m (squared length above 9).
            if (k.Voor > 0 && k.Zaak == null && k.Plint == 0 && k.Vorm == 0)
            {
                Voorgevel(k, out Vector2 A0, out Vector2 C0, out Vector2 n0);
                if (n0.y <= 0.35f && (C0 - A0).sqrMagnitude > 9f)
                {
                    Vector2 m = Vector2.Lerp(A0, C0, 0.3f), dd = (C0 - A0).normalized;
                    b.Wand(m - dd * 0.5f + n0 * 0.06f, m + dd * 0.5f + n0 * 0.06f, v + 0.05f, v + 2.1f, Hex("2a1e14"), Hex("3a2a1c"));
                    float zz = b.Z; b.Z = v + 2.4f; b.Gloed(m + n0 * 0.3f, 1.2f, Alfa(Lamp, 0.6f), 8); b.Z = zz;
                }
            }
            // k.Plint wins; otherwise a business derives its plinth and a lot without one gets 0.
            byte plint = k.Plint != 0 ? k.Plint : (k.Zaak != null ? PlintVanZaak(k.Zaak) : (byte)0);
            // An open lot with a plinth goes to Plint3D and returns. The listed businesses are
            // excluded, but "club" is not in this list, so an open club with a plinth takes this
            // path.
            if (plint != 0 && k.Vorm != 2 && k.Vorm != 4 && k.Vorm != 1 && IsOpen(k) &&
                k.Zaak is not ("juwelier" or "casino" or "gokhal" or "nachtwinkel" or "supermarkt" or "winkel"))
            { Plint3D(b, k, r, h, v, plint); return; }
            // Past this point only shapes 2 and 4 or the listed businesses get a frontage.
            if (k.Vorm != 2 && k.Vorm != 4 &&
                k.Zaak is not ("juwelier" or "casino" or "gokhal" or "club" or "nachtwinkel" or "supermarkt" or "winkel")) return;

            Voorgevel(k, out Vector2 A, out Vector2 C, out Vector2 nw);
            float lengte = (C - A).magnitude;
            // Fronts under 3 m get nothing; this return comes before b.Z is changed.
            if (lengte < 3) return;
            Vector2 r_ = (C - A) / lengte, mid = (A + C) / 2f;
            float z = b.Z;
            if (k.Vorm == 2)
            {
                Color plank = Nacht(Hex("b8b0a0"), 0.55f);
                Kist(b, mid + nw * 1.4f, r_, lengte * 0.42f, 1.4f, 0, 0.5f, Maal(plank, 1.1f), Maal(plank, 0.8f));
                // Stall count is floor(length / 3.2) held to 3..8; 20 m gives 6 and 8 m is raised
                // to 3.
                int aantalKramen = Mathf.Clamp(Mathf.FloorToInt(lengte / 3.2f), 3, 8);
                // Stall posts reach min(h − 1.2, 9) and the beam above them is 1.4 m deep.
                float cH = Mathf.Min(h - 1.2f, 9);
                for (int i = 0; i < aantalKramen; i++)
                {
                    Vector2 c = A + r_ * (lengte * (i + 0.5f) / aantalKramen) + nw * 1.1f;
                    Kist(b, c, r_, 0.32f, 0.32f, 0.5f, cH, Maal(plank, 1.2f), Maal(plank, 1.05f));
                }
                b.Wand(A + nw * 1.5f, C + nw * 1.5f, cH, cH + 1.4f, Maal(plank, 0.9f), Maal(plank, 1.1f));
                // Penanten
                b.Wand(mid - r_ * 1.2f + nw * 0.08f, mid + r_ * 1.2f + nw * 0.08f, 0.5f, 3.6f, Hex("2a1e10"), Hex("3a2a14"));
                b.Z = 3.2f;
                b.Gloed(mid + nw * 1.6f - r_ * 1.8f, 2.4f, Alfa(Lamp, 0.55f), 8);
                b.Gloed(mid + nw * 1.6f + r_ * 1.8f, 2.4f, Alfa(Lamp, 0.55f), 8);
                b.Z = 0.02f; b.Gloed(mid + nw * 4, 9, Alfa(Lamp, 0.22f), 12);
            }
            else if (k.Vorm == 4)
            {
                // Witte luifel met blauwe band
                b.Wand(A + nw * 0.08f, C + nw * 0.08f, 3.0f, 3.5f, Hex("d8dce0"), Hex("e8ecf0"));
                b.Wand(A + nw * 0.10f, C + nw * 0.10f, 3.15f, 3.35f, Hex("2a4ab8"), Hex("3a5ad8"));
                // Light box 0.55 m out from the middle of the canopy, from 3.7 to 4.3 m.
                Vector2 pl = mid + nw * 0.55f;
                Kist(b, pl, r_, 0.30f, 0.30f, 3.7f, 4.3f, Hex("6aa0ff"), Hex("3a6ad8"));
                // Blauwe gloed van de lamp en op de grond.
                float op = 0.55f;
                b.Z = 4.0f; b.Gloed(pl, 3.5f, new Color(0.3f, 0.5f, 1f, op), 10);
                b.Z = 0.02f; b.Gloed(mid + nw * 4, 9, new Color(0.3f, 0.45f, 1f, 0.26f), 12);
                b.Wand(mid - r_ * 1.1f + nw * 0.08f, mid + r_ * 1.1f + nw * 0.08f, 0.10f, 2.6f, Maal(Koel, 0.55f), Maal(Koel, 0.75f));
            }
            else if (IsOpen(k))
            {
                // Sign colour by business; casino, gokhal, supermarkt and winkel fall to the
                // default tone. A closed business skips this whole branch.
                Color rf = k.Zaak switch { "juwelier" => Hex("f4cc7a"), "club" => Hex("c450c8"), "nachtwinkel" => Hex("2a6a3a"), _ => Hex("6a2a24") };
                if (k.Zaak == "juwelier")
                {
                    b.Wand(A + r_ * 0.6f + nw * 0.09f, C - r_ * 0.6f + nw * 0.09f, v + 0.4f, v + 2.6f, Maal(rf, 0.85f), rf);
                    for (float p = 2.2f; p < lengte - 0.8f; p += 1.6f)
                        b.Wand(A + r_ * p + nw * 0.12f, A + r_ * (p + 0.12f) + nw * 0.12f, v + 0.4f, v + 2.6f, Hex("1a140c"), Hex("1a140c"));
                    b.Z = 0.02f; b.Gloed(mid + nw * 2.5f, lengte * 0.5f + 3, Alfa(rf, 0.42f), 12);
                }
                else if (k.Zaak is "casino" or "gokhal")
                {
                    Color ov = k.Zaak == "casino" ? Hex("ff4fb0") : Hex("ff7a2a"), fel = k.Zaak == "casino" ? Hex("4fd8ff") : Hex("ffd84a");
                    // Frame top is min(h − 0.3, 12) above the base. Vertical strips 0.18 m wide
                    // stand at both ends, with bands at the top and at v + 3.
                    float cH = Mathf.Min(h - 0.3f, 12) + v;
                    b.Wand(A + nw * 0.12f, A + nw * 0.12f + r_ * 0.18f, v + 0.3f, cH, ov, ov);
                    b.Wand(C + nw * 0.12f - r_ * 0.18f, C + nw * 0.12f, v + 0.3f, cH, ov, ov);
                    b.Wand(A + nw * 0.12f, C + nw * 0.12f, cH - 0.2f, cH, fel, fel);
                    b.Wand(A + nw * 0.12f, C + nw * 0.12f, v + 3.0f, v + 3.18f, fel, fel);
                    // Small blocks every 0.9 m along the top edge of the frame.
                    for (float p = 0.5f; p < lengte - 0.3f; p += 0.9f)
                        b.Wand(A + r_ * p + nw * 0.16f, A + r_ * (p + 0.3f) + nw * 0.16f, cH + 0.1f, cH + 0.35f, Grens, Grens);
                    b.Z = cH - 1; b.Gloed(mid + nw * 0.8f, lengte * 0.55f + 2, Alfa(ov, 0.3f), 12);
                    b.Z = 0.02f; b.Gloed(mid + nw * 3, lengte * 0.6f + 4, Alfa(fel, 0.22f), 12);
                }
                else if (k.Zaak == "club")
                {
                    Color cc = Hex("c450c8");
                    // The neon strip rises to min(h − 0.4, 9) above the base, and its glow sits
                    // halfway up.
                    float cH2 = Mathf.Min(h - 0.4f, 9) + v;
                    // Paarse neonlijst
                    b.Wand(A + r_ * 0.6f + nw * 0.14f, A + r_ * 0.85f + nw * 0.14f, v + 0.6f, cH2, cc, cc);
                    b.Z = (v + cH2) / 2; b.Gloed(A + r_ * 0.7f + nw * 0.6f, 3.2f, Alfa(cc, 0.4f), 10);
                }
                else
                {
                    // Remaining businesses get a canopy sloping from v + 3.1 at the wall to v +
                    // 2.7 at 1.4 m out. A nachtwinkel gets a stronger ground glow (0.32 against
                    // 0.18).
                    b.Quad3(A + nw * 0.1f, v + 3.1f, C + nw * 0.1f, v + 3.1f, C + nw * 1.4f, v + 2.7f, A + nw * 1.4f, v + 2.7f,
                        Maal(rf, 0.7f), Maal(rf, 0.7f), rf, rf);
                    b.Z = 0.02f; b.Gloed(mid + nw * 2.5f, lengte * 0.45f + 3, Alfa(Koel, k.Zaak == "nachtwinkel" ? 0.32f : 0.18f), 12);
                }
            }
            b.Z = z;
        }

        /// <summary>
        /// Draws a pitched roof over the whole lot, then a square tower with a pyramid spire and a
        /// lit opening high on its front.
        /// </summary>
        private void Kerk(Bouwer b, Kavel k, System.Random r, float h)
        {
            SchuinDak(b, k.R, Nacht(k.Dak, 0.6f), r);
            Rect R = k.R;
            // Tower side is 42% of the lot's smaller dimension, centred in x and reaching
            // 0.35·side past yMin. A 10×20 lot gives side 4.2 and a tower from yMin − 1.47 to yMin
            // + 2.73.
            float side = Mathf.Min(R.width, R.height) * 0.42f;
            Rect B = new Rect(R.center.x - side / 2, R.yMin - side * 0.35f, side, side);
            // The tower is 2.1 times the building height, and its spire tip sits 1.6·side higher;
            // h = 8 gives 16.8 and 23.52.
            float h0 = h * 2.1f;
            Color gev = Nacht(k.Gevel.a > 0 ? k.Gevel : Hex("8a8478"), 0.5f);
            KistUv(b, B, 0, h0, Maal(gev, 0.9f), gev);
            Vector2 topC = G(B.center); float hT = h0 + side * 1.6f;
            for (int i = 0; i < 4; i++)
            {
                // Spire faces use the same turned-away test as the building sides.
                if (GN(Normalen[i]).y > 0.35f) continue;
                b.Drie3(G(Hoek(B, i)), h0, G(Hoek(B, (i + 1) % 4)), h0, topC, hT, Maal(Nacht(k.Dak, 0.6f), LichtG(Normalen[i])));
            }
            Vector2 deur = G(new Vector2(B.center.x, B.yMin)) + GN(Vector2.down) * 0.1f;
            float z = b.Z;
            // This lit opening sits at 78% of the tower height, side/2 wide and side/2 tall.
            b.Wand(deur - GN(Vector2.right) * (side * 0.25f), deur + GN(Vector2.right) * (side * 0.25f),
                h0 * 0.78f, h0 * 0.78f + side * 0.5f, Maal(Raam, 0.7f), Maal(Raam, 0.9f));
            b.Z = h0 * 0.8f;
            b.Gloed(deur + GN(Vector2.down) * 0.4f, side * 0.7f, Alfa(Raam, 0.35f), 10);
            b.Z = z;
        }

        /// <summary>
        /// Wall plus vertical ribs every 1.2 m and dark seams every 2.6 m up. Max(0.01) keeps a
        /// zero-length wall from dividing by zero.
        /// </summary>
        private void Container(Bouwer b, Vector2 A, Vector2 C, Vector2 nw, float h, Color k, float l)
        {
            b.Wand(A, C, 0, h, Maal(k, 0.6f * l), Maal(k, 1f * l));
            float lengte = (C - A).magnitude;
            Vector2 r_ = (C - A) / Mathf.Max(0.01f, lengte);
            for (float x = 0.6f; x < lengte - 0.3f; x += 1.2f)
                b.Wand(A + r_ * x + nw * 0.04f, A + r_ * (x + 0.15f) + nw * 0.04f, 0.1f, h - 0.1f,
                    Maal(k, 0.45f * l), Maal(k, 0.7f * l));
            for (float z = 2.6f; z < h - 0.2f; z += 2.6f)
                b.Wand(A + nw * 0.05f, C + nw * 0.05f, z - 0.06f, z + 0.06f, Hex("101010"), Hex("101010"));
        }

        private void Garage3D(Bouwer b, Kavel k, System.Random r)
        {
            Rect R = k.R;
            // Level count is round(Hoogte / 3) held to 3..5, so 12 gives 4. Decks sit at every
            // multiple of 3 m, and level 0 is the ground.
            int niveaus = Mathf.Clamp(Mathf.RoundToInt(k.Hoogte / 3f), 3, 5);
            Color beton = Nacht(Hex("8e8a84"), 0.42f);
            float dik = 0.4f;
            // Columns are placed on a (zuilen+1)×(rijen+1) grid kept dikB-free of the edges; a 30
            // m width gives 4 spans and 5 columns across.
            int zuilen = Mathf.Max(2, Mathf.RoundToInt(R.width / 7.5f));
            int rijen = Mathf.Max(2, Mathf.RoundToInt(R.height / 7.5f));
            for (int lv = 0; lv <= niveaus; lv++)
            {
                float z = lv * 3f;
                // Above ground each deck is a 0.35 m slab ending at z, with 0.25 m thick, 0.95 m
                // high walls on all four edges.
                if (lv > 0) KistUv(b, R, z - 0.35f, z, Maal(beton, 1.12f), Maal(beton, 0.92f));
                if (lv > 0)
                {
                    float rv = z + 0.95f;
                    KistUv(b, Rect.MinMaxRect(R.xMin, R.yMin, R.xMax, R.yMin + 0.25f), z, rv, beton, Maal(beton, 0.85f));
                    KistUv(b, Rect.MinMaxRect(R.xMin, R.yMax - 0.25f, R.xMax, R.yMax), z, rv, beton, Maal(beton, 0.85f));
                    KistUv(b, Rect.MinMaxRect(R.xMin, R.yMin, R.xMin + 0.25f, R.yMax), z, rv, beton, Maal(beton, 0.85f));
                    KistUv(b, Rect.MinMaxRect(R.xMax - 0.25f, R.yMin, R.xMax, R.yMax), z, rv, beton, Maal(beton, 0.85f));
                }
                // The top deck is the roof, so it gets no columns or lights above it.
                if (lv == niveaus) break;
                for (int i = 0; i <= zuilen; i++)
                    for (int j = 0; j <= rijen; j++)
                    {
                        Vector2 p = new Vector2(Mathf.Lerp(R.xMin + dik, R.xMax - dik, i / (float)zuilen),
                            Mathf.Lerp(R.yMin + dik, R.yMax - dik, j / (float)rijen));
                        KistUv(b, new Rect(p.x - dik, p.y - dik, dik * 2, dik * 2), z, z + 2.65f, beton, Maal(beton, 0.8f));
                    }
                // Koud licht onder elk dek.
                float zz = b.Z; b.Z = z + 2.5f;
                for (int i = 0; i < zuilen; i++) b.Gloed(G(new Vector2(Mathf.Lerp(R.xMin, R.xMax, (i + 0.5f) / zuilen), R.center.y)), 4.5f, Alfa(Koel, 0.22f), 8);
                b.Z = zz;
            }
            for (int lv = 0; lv <= niveaus; lv++)
            {
                float z = lv * 3f;
                float lang = R.width >= R.height ? R.width : R.height;
                // Spaces run along the longer side, floor((length − 2) / 2.8) per row, so 30 m
                // gives 10. There are two rows at 22% and 78% across.
                int aantal = Mathf.FloorToInt((lang - 2f) / 2.8f);
                foreach (float ry in new float[] { 0.22f, 0.78f })
                    for (int i = 0; i < aantal; i++)
                    {
                        // Cars park with 60% chance on lower levels and 35% on the roof. A skipped
                        // space uses one draw and a parked car three.
                        if (r.NextDouble() > (lv == niveaus ? 0.35 : 0.6)) continue;
                        float x = (R.width >= R.height ? R.xMin : R.yMin) + 1.4f + (i + 0.5f) * 2.8f;
                        float y = R.width >= R.height ? Mathf.Lerp(R.yMin, R.yMax, ry) : Mathf.Lerp(R.xMin, R.xMax, ry);
                        Vector2 pc = R.width >= R.height ? new Vector2(x, y) : new Vector2(y, x);
                        Vector2 sz = R.width >= R.height ? new Vector2(1.9f, 4.2f) : new Vector2(4.2f, 1.9f);
                        Color auto = Nacht(Color.HSVToRGB((float)r.NextDouble(), 0.35f, 0.35f + (float)r.NextDouble() * 0.3f), 0.8f);
                        KistUv(b, new Rect(pc - sz / 2f, sz), z + 0.15f, z + 1.35f, Maal(auto, 1.15f), auto);
                    }
            }
        }

        private void Bouwplaats3D(Bouwer b, Kavel k, System.Random r)
        {
            Rect R = k.R;
            float h = VisHoogte(k);
            Color noord = Nacht(Hex("8a8680"), 0.55f);
            // A lot with Hoogte below 2 is only a 0.6 m slab with a 3×3 grid of thin posts at the
            // quarter points.
            if (k.Hoogte < 2) { KistUv(b, R, 0, 0.6f, Maal(noord, 1.1f), Maal(noord, 0.85f)); Color roest = Nacht(Hex("7a4a30"), 0.6f);
                for (int i = 1; i <= 3; i++) for (int j = 1; j <= 3; j++)
                    { Vector2 p = new Vector2(Mathf.Lerp(R.xMin, R.xMax, i / 4f), Mathf.Lerp(R.yMin, R.yMax, j / 4f));
                      KistUv(b, new Rect(p.x - 0.08f, p.y - 0.08f, 0.16f, 0.16f), 0.6f, 1.8f, roest, roest); } return; }
            // At least 2 storeys of 3.2 m. The top slab covers only the half from xMin to the
            // centre.
            int verd = Mathf.Max(2, Mathf.FloorToInt(h / 3.2f));
            float dikB = 0.35f;
            for (int v = 1; v <= verd; v++)
            {
                float z = v * 3.2f;
                Rect B = (v == verd) ? Rect.MinMaxRect(R.xMin, R.yMin, R.center.x, R.yMax) : R;   // halve verdieping
                KistUv(b, B, z - 0.3f, z, Maal(noord, 1.15f), Maal(noord, 0.9f));
            }
            for (int i = 0; i <= 2; i++) for (int j = 0; j <= 2; j++)
                { Vector2 p = new Vector2(Mathf.Lerp(R.xMin + dikB, R.xMax - dikB, i / 2f), Mathf.Lerp(R.yMin + dikB, R.yMax - dikB, j / 2f));
                  // Columns on the xMax side stop one storey lower, under the half top slab; the
                  // others reach the full height.
                  KistUv(b, new Rect(p.x - dikB, p.y - dikB, dikB * 2, dikB * 2), 0, (i == 2 ? verd - 1 : verd) * 3.2f, noord, Maal(noord, 0.8f)); }
            float zz = b.Z; b.Z = verd * 3.2f + 0.5f;
            b.Gloed(G(R.center), 6, Alfa(Koel, 0.3f), 10); b.Z = zz;
        }
        #endregion

        #region Groot raster
        /// <summary>
        /// Remainder that is never negative for positive b: Mod(−1, 4) = ((−1 % 4) + 4) % 4 = 3.
        /// </summary>
        private static int Mod(int a, int b) => ((a % b) + b) % b;

        /// <summary>Plaatst de grote plekken per plaats op het raster en legt vast welke cellen ze beslaan.</summary>
        private void PlaatsGroot()
        {
            // All three collections are cleared, but only the cell map and the list are filled
            // again here.
            _grootCel.Clear(); _grootLijst.Clear(); _seg.Clear();
            // Sorted by key, so places are visited in a fixed order, and where cells overlap a
            // later place overwrites an earlier one.
            foreach (var kv in _plekkenPer.OrderBy(kv => kv.Key))
            {
                if (kv.Value.grote == null) continue;
                foreach (var e in kv.Value.grote)
                {
                    var vlak = VlakVan(e.wijk);
                    if (vlak == null || e.pos == null || e.pos.Length < 2) continue;
                    // pos holds fractions of the area's frame. Frame min (100,200), size (50,40)
                    // and pos (0.5,0.25) give the point (125,210).
                    Vector2 punt = vlak.Kader.min + Vector2.Scale(new Vector2(e.pos[0], e.pos[1]), vlak.Kader.size);
                    var cel = CelVanPunt(vlak, punt);
                    // Width and height in cells default to 1 when missing and are held to 1..4.
                    int w = Mathf.Clamp(e.cellen != null && e.cellen.Length > 0 ? e.cellen[0] : 1, 1, 4);
                    int h = Mathf.Clamp(e.cellen != null && e.cellen.Length > 1 ? e.cellen[1] : 1, 1, 4);
                    var g = KiesVlak(e, vlak.Plaats, cel, w, h, NaarRaster(punt));
                    // Entries for which KiesVlak finds no fit are dropped without being recorded.
                    if (g == null) continue;
                    g.Plaats = kv.Key; g.Punt = NaarRaster(punt);
                    _grootLijst.Add(g);
                    // Every cell of the chosen W×H block from (I0, J0) maps to the same entry.
                    for (int i = g.I0; i < g.I0 + g.W; i++) for (int j = g.J0; j < g.J0 + g.H; j++)
                        _grootCel[new Vector2Int(i, j)] = g;
                }
            }
            if (_grootLijst.Count > 0) Debug.Log("[Straat groot] " + string.Join(", ",
                _grootLijst.Select(x => string.Format("{0} {1}x{2}", x.G.soort, x.W, x.H))));
        }

        #endregion
    }
}
