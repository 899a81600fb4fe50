/*
 * Draws a top-down map of places and districts into a cached offscreen RenderTexture with
 * immediate-mode GL. It also holds small IMGUI drawing helpers, builds a disc texture, and
 * contains street-layout helpers that pick plint values and lay out squares and promenades with
 * props. VlakTekenen redraws only when its cache key changes and restores the previously active
 * render target afterwards. Lijn and ZachtVlak only emit vertices, so callers open and close the
 * GL.QUADS batch around them. Stadsplein and Promenade set the shared _plintKans to 0.95 around
 * their Rij calls and restore the saved value afterwards.
 */
using System;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Renders the map for rect r into _kzRt in back-to-front passes: soft land patches,
        /// district fills, large blocks of the chosen place, shared district edges, then thicker
        /// outlines for the selected and hovered districts.
        /// </summary>
        private void VlakTekenen(Rect r)
        {
            float px = VeltaVan.Ui.Stijl.Px;
            // The texture size is the UI rect scaled by Stijl.Px and clamped to 16..2048 per side.
            // For example, a 300-wide rect at Px 2 gives w = 600.
            int w = Mathf.Clamp(Mathf.RoundToInt(r.width * px), 16, 2048);
            int h = Mathf.Clamp(Mathf.RoundToInt(r.height * px), 16, 2048);
            // The key combines everything this drawing reads: size, view centre and half extent,
            // selected and hovered district, district and large-block counts, chosen place and
            // whether land exists. Equal keys reuse the previous picture.
            string sleutel = string.Format("{0}x{1}|{2:F1},{3:F1}|{4:F1}|{5}|{6}|{7}|{8}|{9}|{10}", w, h, _kaartMidden.x, _kaartMidden.y, _kaartHalf, WijkId, _kzHoverWijk?.Wijk.id, _wijken.Count, _kzPlaats, _land != null, _grootLijst.Count);
            // IsCreated is checked because a render texture's contents can be lost, and a lost
            // texture must be redrawn even when the key still matches.
            if (_kzRt != null && _kzRt.IsCreated() && sleutel == _kzRtSleutel)
            {
                return;
            }
            _kzRtSleutel = sleutel;
            // The texture is reallocated only when the size changes, and the old one is released
            // first so its GPU memory is freed.
            if (_kzRt == null || _kzRt.width != w || _kzRt.height != h)
            {
                if (_kzRt != null)
                {
                    _kzRt.Release();
                }
                // The texture has no depth buffer because everything is flat 2D, and 4x MSAA
                // smooths triangle edges.
                RenderTexture rt = new RenderTexture(w, h, 0, RenderTextureFormat.ARGB32) { antiAliasing = 4 };
                rt.filterMode = FilterMode.Bilinear;
                rt.wrapMode = TextureWrapMode.Clamp;
                rt.hideFlags = HideFlags.DontSave;
                _kzRt = rt;
                _kzRt.Create();
            }
            Rect zicht;
            Plaats gekozen;
            float lijnHalf;
            RenderTexture vorigDoel;
            float randHalf;

            // The material is created lazily once and kept. Without Sprites/Default nothing is
            // drawn.
            if (_kzMat == null)
            {
                Shader shader = Shader.Find("Sprites/Default");
                if (shader == null)
                {
                    return;
                }
                Material mat = new Material(shader);
                mat.hideFlags = HideFlags.DontSave;
                _kzMat = mat;
            }
            float halfW = _kaartHalf;
            // The vertical half extent follows the map's aspect ratio, so the view stays
            // undistorted.
            float halfH = _kaartHalf * _kaartVerhouding;
            // P maps world to texture pixels. The view centre lands at (w/2, h/2) and the point
            // centre + halfW lands at x = w.
            Vector2 P(Vector2 wereld)
            {
                return new Vector2(((wereld.x - _kaartMidden.x) / (2f * halfW) + 0.5f) * w, ((wereld.y - _kaartMidden.y) / (2f * halfH) + 0.5f) * h);
            }
            // zicht is the visible world rectangle, used to skip districts outside the view.
            zicht = Rect.MinMaxRect(_kaartMidden.x - halfW, _kaartMidden.y - halfH, _kaartMidden.x + halfW, _kaartMidden.y + halfH);
            // gekozen keeps its default value when _kzPlaats is not a key. In that case no
            // district counts as part of the chosen place.
            _plaatsen.TryGetValue(_kzPlaats, out gekozen);
            // Line half-width is never below 0.6 px, so lines stay visible at small scales.
            lijnHalf = Mathf.Max(0.6f, px * 0.5f);
            vorigDoel = RenderTexture.active;
            RenderTexture.active = _kzRt;
            GL.PushMatrix();
            // The pixel matrix puts the origin at the bottom-left with y up, which matches P.
            GL.LoadPixelMatrix(0, w, 0, h);
            GL.Clear(true, true, new Color(0.035f, 0.032f, 0.028f, 1f));
            // The pass must be set before GL.Begin for the vertices to use this material.
            _kzMat.SetPass(0);
            // Every four vertices form one quad.
            GL.Begin(GL.QUADS);
            if (_land != null)
            {
                // rand_km is scaled by 1000 and added around each place's Kader.
                float rand = _land.rand_km * 1000f;
                foreach (Plaats plaats in _plaatsen.Values)
                {
                    Rect kader = plaats.Kader;
                    Vector2 linksOnder = P(new Vector2(kader.xMin - rand, kader.yMin - rand));
                    Vector2 rechtsBoven = P(new Vector2(kader.xMax + rand, kader.yMax + rand));
                    // The fade width is half the margin converted to pixels, with a minimum of 6.
                    // With rand 500, halfW 5000 and w 1000, that gives 500/10000*1000*0.5 = 25 px.
                    ZachtVlak(linksOnder, rechtsBoven, Mathf.Max(6f, rand / (2f * halfW) * w * 0.5f), new Color(0.07f, 0.08f, 0.062f, 1f));
                }
            }
            GL.End();
            // District fills come from their index list, three indices per triangle.
            GL.Begin(GL.TRIANGLES);
            foreach (WijkVlak vlak in _wijken)
            {
                if (vlak.Driehoeken != null && vlak.Kader.Overlaps(zicht))
                {
                    // Districts of other places are dark. In the chosen place, the selected
                    // district is gold and the others blend from dark to lighter as welvaart goes
                    // from 0.7 to 1.4, clamped outside that range.
                    Color kleur = vlak.Plaats != gekozen ? new Color(0.115f, 0.105f, 0.09f, 1f) : (vlak.Wijk.id == WijkId ? new Color(0.27f, 0.22f, 0.12f, 1f) : Color.Lerp(new Color(0.13f, 0.125f, 0.11f, 1f), new Color(0.17f, 0.165f, 0.14f, 1f), Mathf.InverseLerp(0.7f, 1.4f, vlak.Wijk.welvaart)));
                    if (vlak == _kzHoverWijk)
                    {
                        // Hover pulls the fill 45% toward a light tint on top of whichever colour
                        // was chosen.
                        kleur = Color.Lerp(kleur, new Color(0.45f, 0.38f, 0.22f, 1f), 0.45f);
                    }
                    GL.Color(kleur);
                    int[] driehoeken = vlak.Driehoeken;
                    // The s + 2 bound drops an incomplete trailing group, so the index list never
                    // reads past its end.
                    for (int s = 0; s + 2 < driehoeken.Length; s += 3)
                    {
                        Vector2 t = P(vlak.Punten[driehoeken[s]]);
                        Vector2 u = P(vlak.Punten[driehoeken[s + 1]]);
                        Vector2 v = P(vlak.Punten[driehoeken[s + 2]]);
                        GL.Vertex3(t.x, t.y, 0f);
                        GL.Vertex3(u.x, u.y, 0f);
                        GL.Vertex3(v.x, v.y, 0f);
                    }
                }
            }
            GL.End();
            GL.Begin(GL.QUADS);
            foreach (GrootVlak groot in _grootLijst)
            {
                // Large blocks are drawn only for the chosen place.
                if (groot.Plaats != _kzPlaats)
                {
                    continue;
                }
                Vector2[] hoeken = new Vector2[4];
                for (int k = 0; k < 4; k++)
                {
                    // Corners run (I0,J0), (I0+W,J0), (I0+W,J0+H), (I0,J0+H) around the perimeter.
                    // That order keeps the quad non-twisted and lets the outline loop connect
                    // neighbours. Grid cells are scaled by Cel and passed through UitRaster to
                    // world space.
                    Vector2 hoek = new Vector2((groot.I0 + (k == 1 || k == 2 ? groot.W : 0)) * Cel, (groot.J0 + (k >= 2 ? groot.H : 0)) * Cel);
                    hoeken[k] = P(UitRaster(hoek));
                }
                Color kleur = groot.G.Kleur;
                // The fill uses half brightness at 55% alpha, and the outline below uses the full
                // colour at 85%.
                GL.Color(new Color(kleur.r * 0.5f, kleur.g * 0.5f, kleur.b * 0.5f, 0.55f));
                foreach (Vector2 hoekPunt in hoeken)
                {
                    GL.Vertex3(hoekPunt.x, hoekPunt.y, 0f);
                }
                for (int k = 0; k < 4; k++)
                {
                    // The outline can share this QUADS batch because Lijn emits quads.
                    Lijn(hoeken[k], hoeken[(k + 1) % 4], lijnHalf, new Color(kleur.r, kleur.g, kleur.b, 0.85f));
                }
            }
            GL.End();
            GL.Begin(GL.QUADS);
            // Edges shared by neighbouring districts are drawn only once, so they do not double in
            // alpha. The set is cleared each redraw, and the first district to reach an edge
            // decides its colour.
            _kzRanden.Clear();
            randHalf = Mathf.Max(0.6f, px * 0.45f);
            foreach (WijkVlak vlak in _wijken)
            {
                if (!vlak.Kader.Overlaps(zicht) || vlak.Punten == null)
                {
                    continue;
                }
                Color kleur = vlak.Plaats == gekozen ? new Color(0.79f, 0.64f, 0.31f, 0.42f) : new Color(0.6f, 0.56f, 0.5f, 0.18f);
                Vector2[] punten = vlak.Punten;
                for (int k = 0; k < punten.Length; k++)
                {
                    Vector2 van = punten[k];
                    Vector2 naar = punten[(k + 1) % punten.Length];
                    // HashSet.Add returns false for a key already present, which skips a repeated
                    // edge.
                    if (_kzRanden.Add(RandSleutel(van, naar)))
                    {
                        Lijn(P(van), P(naar), randHalf, kleur);
                    }
                }
            }
            // This pass draws over the shared edges with 1.7x thickness for the selected district,
            // and for the hovered one at lower alpha.
            foreach (WijkVlak vlak in _wijken)
            {
                // && binds tighter than ||. A district is skipped if it has no points, if it is
                // neither selected nor hovered, or if it is out of view.
                if (vlak.Punten == null || vlak.Wijk.id != WijkId && vlak != _kzHoverWijk || !vlak.Kader.Overlaps(zicht))
                {
                    continue;
                }
                Color kleur = vlak.Wijk.id == WijkId ? new Color(0.89f, 0.76f, 0.48f, 0.95f) : new Color(0.89f, 0.76f, 0.48f, 0.6f);
                for (int k = 0; k < vlak.Punten.Length; k++)
                {
                    Lijn(P(vlak.Punten[k]), P(vlak.Punten[(k + 1) % vlak.Punten.Length]), randHalf * 1.7f, kleur);
                }
            }
            GL.End();
            GL.PopMatrix();
            // Restoring the previous target keeps other rendering unaffected.
            RenderTexture.active = vorigDoel;
        }
        /// <summary>
        /// Builds a key for an edge that ignores direction. Each endpoint is rounded to integers
        /// and hashed by XOR of two multiplied coordinates, then the smaller hash is multiplied by
        /// 31 and added to the larger, so (a,b) and (b,a) give the same key.
        /// </summary>
        private static long RandSleutel(Vector2 a, Vector2 b)
        {
            long Punt(Vector2 p)
            {
                return Mathf.RoundToInt(p.x) * 73856093L ^ Mathf.RoundToInt(p.y) * 19349663L;
            }
            long c = Punt(a);
            long d = Punt(b);
            return c < d ? c * 31L + d : d * 31L + c;
        }
        /// <summary>
        /// Emits GL quads for a line. It must be called between GL.Begin(GL.QUADS) and GL.End.
        /// </summary>
        private static void Lijn(Vector2 a, Vector2 b, float half, Color c)
        {
            Vector2 e = b - a;
            // Segments shorter than 0.1 px give no usable normal and are dropped.
            if (e.sqrMagnitude < 0.01f)
            {
                return;
            }
            // n is the unit normal, so the strip offsets are measured in pixels.
            Vector2 n = new Vector2(-e.y, e.x).normalized;
            void Strook(float van, float tot, Color cv, Color ct)
            {
                GL.Color(cv);
                GL.Vertex3(a.x + n.x * van, a.y + n.y * van, 0f);
                GL.Vertex3(b.x + n.x * van, b.y + n.y * van, 0f);
                GL.Color(ct);
                GL.Vertex3(b.x + n.x * tot, b.y + n.y * tot, 0f);
                GL.Vertex3(a.x + n.x * tot, a.y + n.y * tot, 0f);
            }
            Color f = new Color(c.r, c.g, c.b, 0f);
            // The solid core spans -half..half. Each side then gets a 1 px fringe that fades to
            // alpha 0, a cheap anti-aliasing.
            Strook(-half, half, c, c);
            Strook(half, half + 1f, c, f);
            Strook(-half, -half - 1f, c, f);
        }
        /// <summary>
        /// Fills the rectangle a..b with colour c, fading to transparent over the outer 'zacht'
        /// pixels on each side. Corners are left empty, which rounds the look. It expects a at the
        /// bottom-left and must be called inside GL.Begin(GL.QUADS).
        /// </summary>
        private static void ZachtVlak(Vector2 a, Vector2 b, float zacht, Color c)
        {
            // Each corner gets its own colour, so the GPU interpolates the fade across the quad.
            void Quad(float x0, float y0, float x1, float y1, Color c00, Color c10, Color c11, Color c01)
            {
                GL.Color(c00);
                GL.Vertex3(x0, y0, 0f);
                GL.Color(c10);
                GL.Vertex3(x1, y0, 0f);
                GL.Color(c11);
                GL.Vertex3(x1, y1, 0f);
                GL.Color(c01);
                GL.Vertex3(x0, y1, 0f);
            }
            Color d = new Color(c.r, c.g, c.b, 0f);
            float e = a.x + zacht;
            float f = a.y + zacht;
            float g = b.x - zacht;
            float h = b.y - zacht;
            // When the fade width takes up the whole rectangle on either axis, nothing is drawn.
            if (g <= e || h <= f)
            {
                return;
            }
            Quad(e, f, g, h, c, c, c, c);
            // The left strip goes from transparent at a.x to full colour at e. The other three
            // sides mirror this.
            Quad(a.x, f, e, h, d, c, c, d);
            Quad(g, f, b.x, h, c, d, d, c);
            Quad(e, a.y, g, f, d, d, c, c);
            Quad(e, h, g, b.y, c, c, d, d);
        }
        /// <summary>
        /// Draws four L-shaped corner marks with arms pointing toward the centre. They are inset
        /// 28% of the width, with arms 18% of the width long and 1.6 thick. A 100-wide rect gives a
        /// mark at (28,28) with arms reaching 46. Height is not used.
        /// </summary>
        private static void VergrootTeken(Rect k)
        {
            Color a = VeltaVan.Ui.Stijl.GoudLicht;
            float b = k.width * 0.28f;
            float c = k.width * 0.18f;
            foreach ((float, float, int, int) j in new (float, float, int, int)[]
            {
                (k.x + b, k.y + b, 1, 1),
                (k.xMax - b, k.y + b, -1, 1),
                (k.x + b, k.yMax - b, 1, -1),
                (k.xMax - b, k.yMax - b, -1, -1)
            })
            {
                float f = j.Item1;
                float g = j.Item2;
                int h = j.Item3;
                int i = j.Item4;
                // A negative direction shifts the bar back by its own length, so it extends toward
                // the centre instead of outward.
                VeltaVan.Ui.Stijl.Vlak(new Rect(h > 0 ? f : f - c, i > 0 ? g : g - 1.6f, c, 1.6f), a);
                VeltaVan.Ui.Stijl.Vlak(new Rect(h > 0 ? f : f - 1.6f, i > 0 ? g : g - c, 1.6f, c), a);
            }
        }
        /// <summary>
        /// Tints the white disc texture Rondje with c, and restores GUI.color so later IMGUI calls
        /// are not tinted.
        /// </summary>
        private static void Rond(Vector2 s, float straal, Color c)
        {
            Color a = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(new Rect(s.x - straal, s.y - straal, 2f * straal, 2f * straal), Rondje);
            GUI.color = a;
        }
        private static void RingRond(Vector2 s, float straal, Color c)
        {
            Rond(s, straal, c);
            // Drawing a dark disc 1.3 smaller on top leaves a 1.3 px ring.
            Rond(s, straal - 1.3f, new Color(0.04f, 0.035f, 0.03f, 1f));
        }
        private static void PlekIcoonKaal(Rect r, string type, Color kleur, bool leeg)
        {
            // The icon atlas is built on first use.
            MaakIconen();
            type = IcoonVoor(type);
            int a;
            // Unknown or null types fall back to the "anders" icon.
            if (!IcoonIndex.TryGetValue(type ?? "", out a))
            {
                a = IcoonIndex["anders"];
            }
            Color d = GUI.color;
            GUI.color = leeg ? new Color(0.5f, 0.48f, 0.44f, 0.75f) : kleur;
            // The atlas is one row of equal cells, so index a selects u from a/N to (a+1)/N. With
            // 8 icons, index 3 covers 0.375..0.5.
            GUI.DrawTextureWithTexCoords(r, _iconen, new Rect(a / (float)Iconen.Length, 0f, 1f / Iconen.Length, 1f));
            GUI.color = d;
        }
        /// <summary>
        /// Builds an n×n white disc whose alpha comes from distance to the centre, giving a 1-pixel
        /// soft edge.
        /// </summary>
        private static Texture2D MaakRondje(int n)
        {
            Texture2D g = new Texture2D(n, n, TextureFormat.RGBA32, false);
            g.wrapMode = TextureWrapMode.Clamp;
            g.filterMode = FilterMode.Bilinear;
            g.hideFlags = HideFlags.DontSave;
            Texture2D a = g;
            float b = n / 2f;
            for (int c = 0; c < n; c++)
            {
                for (int d = 0; d < n; d++)
                {
                    float e = new Vector2(d + 0.5f - b, c + 0.5f - b).magnitude;
                    // Distance is measured from pixel centres. With n = 64, a pixel 31.6 from the
                    // centre gets alpha 32 - 31.6 = 0.4.
                    a.SetPixel(d, c, new Color(1f, 1f, 1f, Mathf.Clamp01(b - e)));
                }
            }
            a.Apply();
            return a;
        }
        /// <summary>
        /// Returns the plint chance for a cell. Rural cells get 0. Cells with Ligging in 0.2..0.4
        /// get 0.25 only at Grootte 4 or more, and any Ligging of 0.4 or above gives 0.
        /// </summary>
        private static float PlintKans(CelBeeld cb, string spec)
        {
            if (cb.Landelijk)
            {
                return 0f;
            }
            if (spec == "uitgaanscentrum" || spec == "rosse_buurt")
            {
                if (cb.Grootte < 2)
                {
                    return 0.5f;
                }
                return 0.9f;
            }
            if (spec == "handelswijk")
            {
                return 0.7f;
            }
            // Central cells scale with size: Grootte 1 gives 0.15, 2 gives 0.35, and 3 or more
            // gives 0.65.
            if (cb.Ligging < 0.2f)
            {
                if (cb.Grootte < 3)
                {
                    if (cb.Grootte < 2)
                    {
                        return 0.15f;
                    }
                    return 0.35f;
                }
                return 0.65f;
            }
            if (cb.Grootte < 4 || !(cb.Ligging < 0.4f))
            {
                return 0f;
            }
            return 0.25f;
        }
        /// <summary>
        /// Draws a weighted plint code up to six times, stopping at the first one that differs from
        /// vorige. The result never equals vorige.
        /// </summary>
        private static byte KiesPlint(System.Random r, byte vorige, string spec)
        {
            for (int a = 0; a < 6; a++)
            {
                double b = r.NextDouble();
                byte d;
                if (spec != "uitgaanscentrum" && spec != "rosse_buurt")
                {
                    // The default weights are 1:30%, 2:20%, 4:16%, 7:10%, 6:10%, 3:8% and 5:6%.
                    if (b < 0.3)
                    {
                        d = 1;
                    }
                    else if (b < 0.5)
                    {
                        d = 2;
                    }
                    else if (b < 0.66)
                    {
                        d = 4;
                    }
                    else if (b < 0.76)
                    {
                        d = 7;
                    }
                    else if (b < 0.86)
                    {
                        d = 6;
                    }
                    else if (b < 0.94)
                    {
                        d = 3;
                    }
                    else
                    {
                        d = 5;
                    }
                }
                else if (b < 0.28)
                {
                    d = 2;
                }
                else if (b < 0.5)
                {
                    d = 3;
                }
                else if (b < 0.68)
                {
                    d = 4;
                }
                else if (b < 0.8)
                {
                    d = 5;
                }
                else if (b < 0.9)
                {
                    d = 6;
                }
                else
                {
                    d = 1;
                }
                byte c = d;
                if (c != vorige)
                {
                    return c;
                }
            }
            // After six repeats the fallback is 1, or 2 when vorige is already 1.
            return vorige != 1 ? (byte)1 : (byte)2;
        }
        /// <summary>
        /// Maps a business name onto the plint codes drawn by KiesPlint. Any other name, including
        /// null, gives 0.
        /// </summary>
        private static byte PlintVanZaak(string zaak)
        {
            byte a;
            switch (zaak)
            {
                case "kroeg":
                case "cafe":
                case "bar":
                case "coffeeshop":
                    a = 2;
                    break;
                case "restaurant":
                    a = 4;
                    break;
                case "club":
                case "bordeel":
                    a = 3;
                    break;
                case "bioscoop":
                case "theater":
                    a = 5;
                    break;
                case "kapper":
                case "winkel":
                case "supermarkt":
                    a = 1;
                    break;
                case "nachtwinkel":
                    a = 6;
                    break;
                case "hotel":
                case "juwelier":
                    a = 7;
                    break;
                default:
                    a = 0;
                    break;
            }
            return a;
        }
        /// <summary>
        /// Decides whether a block becomes a square or a promenade and builds it if so. The roll
        /// comes from Hash of the seed and cell, so a cell gets the same choice whatever state r is
        /// in.
        /// </summary>
        private bool PleinOfPromenade(Blok b, int i, int j, Rect veld, System.Random r, CelBeeld cb, string spec)
        {
            if (cb.Grootte < 3 || cb.Landelijk || b.Favela || cb.Hart && (cb.Type == Stadstype.Dorp || cb.Type == Stadstype.Europees))
            {
                return false;
            }
            bool a = spec == "uitgaanscentrum" || spec == "rosse_buurt";
            if (!a && cb.Ligging > 0.16f)
            {
                return false;
            }
            float c = Hash(_seed ^ 0x91E, i, j) % 1000 / 1000f;
            // Nightlife specs raise the chances. There c < 0.12 gives a square and c < 0.42 a
            // promenade; otherwise the limits are 0.09 and 0.23.
            float d = a ? 0.12f : 0.09f;
            float e = a ? 0.3f : 0.14f;
            if (c < d && veld.width > 50f && veld.height > 50f)
            {
                Stadsplein(b, veld, r, cb, spec);
                return true;
            }
            // A roll that would give a square on a field of 50 or less can still give a promenade
            // if the field exceeds 40.
            if (c < d + e && veld.width > 40f && veld.height > 40f)
            {
                Promenade(b, veld, r, cb, spec);
                return true;
            }
            return false;
        }
        private void Stadsplein(Blok b, Rect veld, System.Random r, CelBeeld cb, string spec)
        {
            // The whole field becomes one lot, and Kavels.Count after that add is passed to every
            // Rij call.
            b.Lanen.Clear();
            b.Kavels.Add(new Kavel { R = veld, Soort = 3 });
            int a = b.Kavels.Count;
            Bouwstijl c = StijlVan((cb.Grootte >= 4 ? "kantoor" : "stadsblok"), cb);
            c.D0 = 11f;
            c.D1 = 14f;
            c.Gap = 0f;
            c.Voor = 0f;
            c.Dicht = true;
            float d = _plintKans;
            _plintKans = 0.95f;
            // The bottom and top rows (sides 0 and 2) go first. Their depths e and f are then
            // passed to the left and right rows (3 and 1), so those fit between them.
            float e = Rij(b, veld, 0, c, cb, spec, r, b.Lanen, _laanPunten, a, 0f, 0f);
            float f = Rij(b, veld, 2, c, cb, spec, r, b.Lanen, _laanPunten, a, 0f, 0f);
            float g = Rij(b, veld, 3, c, cb, spec, r, b.Lanen, _laanPunten, a, e, f);
            float h = Rij(b, veld, 1, c, cb, spec, r, b.Lanen, _laanPunten, a, e, f);
            _plintKans = d;
            // The open square is the field minus each row depth and a 2-unit margin. It must be at
            // least 16 on both axes.
            Rect i = Rect.MinMaxRect(veld.xMin + g + 2f, veld.yMin + e + 2f, veld.xMax - h - 2f, veld.yMax - f - 2f);
            if (i.width < 16f || i.height < 16f)
            {
                return;
            }
            Vector2 j = i.center;
            if (r.NextDouble() < 0.55)
            {
                b.Props.Add(new Prop { Soort = 10, P = j, R = Vector2.right, Maat = Mathf.Min(7f, i.width * 0.14f) });
            }
            else
            {
                b.Props.Add(new Prop { Soort = 43, P = j, R = Vector2.up, Maat = 1f, Kleur = Kleur(r, new string[] { "8a8478", "6a6a62", "9a8a6a" }) });
            }
            float k = i.width * 0.36f;
            float l = i.height * 0.36f;
            for (int o = 0; o < 8; o++)
            {
                // Eight points at 22.5° + k·45° on an ellipse at 36% of the square, alternating
                // prop 40 and 46.
                float p = o * 3.1415927f / 4f + 0.3926991f;
                Vector2 q = j + new Vector2(Mathf.Cos(p) * k, Mathf.Sin(p) * l);
                b.Props.Add(new Prop { Soort = (o % 2 == 0 ? (byte)40 : (byte)46), P = q, R = Vector2.right, Maat = 2.4f + (float)r.NextDouble() });
                Vector2 s = j + new Vector2(Mathf.Cos(p + 0.4f) * k * 0.62f, Mathf.Sin(p + 0.4f) * l * 0.62f);
                // A second ring at 62% radius, rotated 0.4 rad, with prop 8 facing along the
                // tangent.
                b.Props.Add(new Prop { Soort = 8, P = s, R = new Vector2(-Mathf.Sin(p), Mathf.Cos(p)), Maat = 1.4f });
            }
            Terrassen(b, i, r, 0);
            Terrassen(b, i, r, 2);
        }
        /// <summary>
        /// Places up to six evenly spaced Soort 41 props 2.5 inside edge e (0 bottom, 1 right, 2
        /// top, other left), all in one random colour. Each slot is skipped with chance 0.35.
        /// </summary>
        private void Terrassen(Blok b, Rect vak, System.Random r, int e)
        {
            // The count is the edge length divided by 7, clamped 1..6. A 30-wide edge gives 4
            // slots at 0.125, 0.375, 0.625 and 0.875.
            int a = Mathf.Clamp(Mathf.FloorToInt((e == 0 || e == 2 ? vak.width : vak.height) / 7f), 1, 6);
            Color c = Kleur(r, new string[] { "7a2a24", "2a4a3a", "6a5a2a", "2a3a5a", "5a2a4a" });
            for (int d = 0; d < a; d++)
            {
                if (r.NextDouble() < 0.35)
                {
                    continue;
                }
                float f = (d + 0.5f) / a;
                Vector2 g;
                Vector2 h;
                switch (e)
                {
                    case 0:
                        h = new Vector2(Mathf.Lerp(vak.xMin, vak.xMax, f), vak.yMin + 2.5f);
                        break;
                    case 2:
                        h = new Vector2(Mathf.Lerp(vak.xMin, vak.xMax, f), vak.yMax - 2.5f);
                        break;
                    case 1:
                        h = new Vector2(vak.xMax - 2.5f, Mathf.Lerp(vak.yMin, vak.yMax, f));
                        break;
                    default:
                        h = new Vector2(vak.xMin + 2.5f, Mathf.Lerp(vak.yMin, vak.yMax, f));
                        break;
                }
                g = h;
                b.Props.Add(new Prop { Soort = 41, P = g, R = Vector2.right, Maat = 1f, Kleur = c });
            }
        }
        private void Promenade(Blok b, Rect veld, System.Random r, CelBeeld cb, string spec)
        {
            b.Lanen.Clear();
            // The promenade runs along the longer axis as a 20-wide strip through the centre,
            // extended 4 past both ends of the field.
            bool a = veld.width >= veld.height;
            float c = 20f;
            float d = (a ? veld.center.y : veld.center.x);
            Rect e = (a ? Rect.MinMaxRect(veld.xMin - 4f, d - c / 2f, veld.xMax + 4f, d + c / 2f) : Rect.MinMaxRect(d - c / 2f, veld.yMin - 4f, d + c / 2f, veld.yMax + 4f));
            b.Kavels.Add(new Kavel { R = e, Soort = 3, Vorm = 11 });
            b.Kavels.Add(new Kavel { R = veld, Soort = 3 });
            int f = b.Kavels.Count;
            Bouwstijl g = StijlVan((cb.Grootte >= 4 && cb.Ligging < 0.1f ? "kantoor" : "stadsblok"), cb);
            g.Gap = 0f;
            g.Voor = 0f;
            g.Dicht = true;
            float h = _plintKans;
            _plintKans = 0.95f;
            Rect i = (a ? Rect.MinMaxRect(veld.xMin, veld.yMin, veld.xMax, d - c / 2f) : Rect.MinMaxRect(veld.xMin, veld.yMin, d - c / 2f, veld.yMax));
            Rect j = (a ? Rect.MinMaxRect(veld.xMin, d + c / 2f, veld.xMax, veld.yMax) : Rect.MinMaxRect(d + c / 2f, veld.yMin, veld.xMax, veld.yMax));
            // Each half gets a building row on its side facing the strip: top of the lower half
            // and bottom of the upper one, or the vertical equivalent.
            Rij(b, i, (a ? 2 : 1), g, cb, spec, r, b.Lanen, _laanPunten, f, 0f, 0f);
            Rij(b, j, (a ? 0 : 3), g, cb, spec, r, b.Lanen, _laanPunten, f, 0f, 0f);
            _plintKans = h;
            float k = (a ? veld.width : veld.height);
            // Plantings repeat every 9 units from 6 while m < k - 4. With k = 40 that gives m = 6,
            // 15, 24, 33, and o = 1..4 alternates the two prop kinds.
            for (float m = 6f; m < k - 4f; m += 9f)
            {
                float n = (a ? veld.xMin : veld.yMin) + m;
                int o = Mathf.RoundToInt(m / 9f);
                Vector2 p = (a ? new Vector2(n, d - 2.5f) : new Vector2(d - 2.5f, n));
                Vector2 q = (a ? new Vector2(n + 4.5f, d + 2.5f) : new Vector2(d + 2.5f, n + 4.5f));
                b.Props.Add(new Prop { Soort = (o % 2 == 0 ? (byte)40 : (byte)46), P = p, R = Vector2.right, Maat = 2.2f + (float)r.NextDouble() * 0.8f });
                b.Props.Add(new Prop { Soort = (o % 2 == 0 ? (byte)46 : (byte)40), P = q, R = Vector2.right, Maat = 2.2f + (float)r.NextDouble() * 0.8f });
                // Prop 8 appears with chance 0.5, otherwise prop 45 with chance 0.4, which is 0.2
                // overall.
                if (r.NextDouble() < 0.5)
                {
                    b.Props.Add(new Prop { Soort = 8, P = (a ? new Vector2(n + 2.2f, d) : new Vector2(d, n + 2.2f)), R = (a ? Vector2.right : Vector2.up), Maat = 1.3f });
                }
                else if (r.NextDouble() < 0.4)
                {
                    b.Props.Add(new Prop { Soort = 45, P = (a ? new Vector2(n + 2.2f, d) : new Vector2(d, n + 2.2f)), R = (a ? Vector2.right : Vector2.up), Maat = 1f });
                }
            }
            Terrassen(b, e, r, (a ? 0 : 3));
            Terrassen(b, e, r, (a ? 2 : 1));
        }
        /// <summary>
        /// Fills the lot dark, then draws 0.12-wide light bands every 3 units across the long axis,
        /// inset 1 from the sides, at 60% alpha.
        /// </summary>
        private void TekenPromenade(Bouwer grond, Bouwer licht, Kavel k)
        {
            Rechthoek(grond, k.R, Hex("2e2b26"));
            bool a = k.R.width >= k.R.height;
            for (float b = (a ? k.R.width : k.R.height), d = 2f; d < b; d += 3f)
            {
                Rechthoek(licht, (a ? Rect.MinMaxRect(k.R.xMin + d, k.R.yMin + 1f, k.R.xMin + d + 0.12f, k.R.yMax - 1f) : Rect.MinMaxRect(k.R.xMin + 1f, k.R.yMin + d, k.R.xMax - 1f, k.R.yMin + d + 0.12f)), Alfa(Hex("3a362f"), 0.6f));
            }
        }
    }
}
