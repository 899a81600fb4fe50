/*
 * Shared constants and helper types for the street world: colour palettes, place lists, direction
 * tables, pixel-icon bitmaps, material and screenshot helpers, and small data holders for places,
 * blocks, cells and map markers. The core piece is Bouwer, which collects vertices, colours and
 * triangle indices and then fills a Unity Mesh. The flat shape methods place vertices at depth -Z
 * and add Stap to Z after each shape, so each shape stacks on the one before; the "3" variants
 * take explicit heights and leave Z alone. ChunkWerk holds three builders per chunk and sends the
 * top builder's glows into the light builder. Most other classes are plain field holders, with
 * Bevat and OmgevingVan as their only logic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VeltaVan;
using VeltaVan.Net;
using UnityEngine;
using UnityEngine.Rendering;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Caching the shader property id here means later material or global calls skip the
        /// string-to-id lookup.
        /// </summary>
        static readonly int SpelerId = Shader.PropertyToID("_StraatSpeler");

        // De zeven steden van de tour (stad-id, map).
        static readonly (string, string)[] TourSteden = {
            ("2747382", "dorp"),
            ("2757345", "delft"),
            ("2759794", "amsterdam"),
            ("2747891", "rotterdam"),
            ("5368361", "los-angeles"),
            ("3451190", "rio"),
            ("1609350", "bangkok"),
        };
        /// <summary>
        /// Each of these ten place kinds has a matching bitmap key in Iconen below.
        /// </summary>
        static readonly string[] TourPlekken =
        {
            "labpand",
            "bankkluis",
            "politiebureau",
            "bouwplaats",
            "parkeerplaats",
            "fietsenrek",
            "pinautomaat",
            "hangplek",
            "portiek",
            "drukke_straat",
        };

        // De windrichtingen.
        static readonly Vector2[] Normalen =
        {
            Vector2.down,    // Zuid
            Vector2.right,   // Oost
            Vector2.up,      // Noord
            Vector2.left,    // West
        };

        /// <summary>
        /// Colours are parsed once from hex strings by Hex when the class is first used, not on
        /// each access.
        /// </summary>
        static readonly Color Berm = Hex("2c3f28");

        /// <summary>
        /// Builds a material for the given shader and render queue, then writes the depth and clip
        /// switches as shader floats: true becomes 1, false becomes 0, and the compare function
        /// goes in as its enum number. For example, diepte false with CompareFunction.Always sets
        /// _ZWrite 0 and _ZTest 8. These floats only matter if the shader declares those
        /// properties. DontSave keeps the material out of scene saving and out of unused-asset
        /// unloading, so it stays alive until it is destroyed explicitly.
        /// </summary>
        static Material Materiaal(bool diepte, CompareFunction toets, int wachtrij, bool knip, float voor, Shader shader)
        {
            Material m = new Material(shader) { renderQueue = wachtrij };
            m.hideFlags = HideFlags.DontSave;
            m.SetFloat("_ZWrite", diepte ? 1 : 0);
            m.SetFloat("_ZTest", (int)toets);
            m.SetFloat("_Knip", knip ? 1 : 0);
            m.SetFloat("_Voor", voor);
            return m;
        }

        // De eigen kledij (clans) en de kledij van de speler zelf.
        static readonly Color ClanJas = new Color(0.16f, 0.36f, 0.48f);
        /// <summary>
        /// Each clan or player outfit is a jacket colour paired with a lighter collar colour;
        /// VriendKraag has no jacket colour of its own here.
        /// </summary>
        static readonly Color ClanKraag = new Color(0.37f, 0.76f, 0.90f);
        static readonly Color SpelerJas = new Color(0.24f, 0.21f, 0.19f);
        static readonly Color SpelerKraag = new Color(0.72f, 0.66f, 0.56f);
        static readonly Color VriendKraag = new Color(0.48f, 0.76f, 0.48f);

        /// <summary>
        /// Five action keys, kept as plain strings.
        /// </summary>
        static readonly string[] NpcActies = { "praten", "zaken", "ronselen", "beroven", "wegjagen" };

        // De pixeliconen van de markeringen op de kaart. Eén bitkaart per
        // soort plek.
        static readonly Dictionary<string, int> IcoonIndex = new Dictionary<string, int>();
        /// <summary>
        /// Each entry pairs a place kind with nine text rows of nine characters. '#' marks a filled
        /// pixel and '.' an empty one; the kade entry also uses '~'.
        /// </summary>
        static readonly (string, string[])[] Iconen = {
            ("fietsenrek",   new[]{".........","....##...",".....#...",".##.#.##.","#..###..#","#..#.#..#",".##...##.",".........","........."}),
            ("parkeerplaats",new[]{".........",".#####...",".#....#..",".#....#..",".#####...",".#.......",".#.......",".#.......","........."}),
            ("pinautomaat",  new[]{".........",".#######.",".#.....#.",".#.###.#.",".#.....#.",".#.###.#.",".#######.",".........","........."}),
            ("bouwplaats",   new[]{"#########","#...#....","#...#....","#...#....","#...##...","#...##...","#........","###......","........."}),
            ("labpand",      new[]{".........","....#....","...###...","..#####..",".#######.",".#.###.#.",".#.###.#.",".#.###.#.","........."}),
            ("kade",         new[]{".........","#########","#.#.#.#.#","#########",".........","~~~~~~~~~",".~~~~~~~.",".........","........."}),
            ("juwelier",     new[]{".........","..#####..",".#.#.#.#.","#########",".#.....#.","..#...#..","...#.#...","....#....","........."}),
            ("bankkluis",    new[]{"....#....","..#####..","#########",".#.#.#.#.",".#.#.#.#.",".#.#.#.#.","#########","#########","........."}),
            ("politiebureau",new[]{".........",".#######.",".#######.",".##...##.",".##...##.","..##.##..","...###...","....#....","........."}),
            ("clubdeur",     new[]{".........","...#####.","...#...#.","...#...#.","...#...#.",".###.###.","####.####",".##...##.","........."}),
            ("casino",       new[]{".........","....#....","...###...","..#####..",".#######.","..#####..","...###...","....#....","........."}),
            ("gokhal",       new[]{".........",".#######.",".#.#.#.#.",".#.#.#.#.",".#######.","...###...","..#####..",".........","........."}),
            ("nachtwinkel",  new[]{".........","...###...","..##.....",".##......",".##......",".##......","..##.....","...###...","........."}),
            ("winkel",       new[]{".........","...###...","..#...#..",".#######.",".#######.",".#######.",".#######.",".........","........."}),
            ("hangplek",     new[]{".........","..#...#..",".###.###.","..#...#..",".###.###.",".........","#########","#.......#","........."}),
            ("portiek",      new[]{".........",".#######.",".#..#..#.",".#######.",".#..#..#.",".#..#..#.",".#######.",".........","........."}),
            ("drukke_straat",new[]{".........",".#..#..#.","###.###.#",".#..#..#.","#.##.##.#","#.#..#..#",".........",".........","........."}),
            ("markt",        new[]{".........","#########","#.#.#.#.#",".#######.",".#.....#.",".#.....#.",".#.....#.",".........","........."}),
            ("bagagehal",    new[]{".........","...###...","...#.#...",".#######.",".#.....#.",".#.....#.",".#######.","..#...#..","........."}),
            ("ziekenhuisapotheek",new[]{".........","...###...","...###...",".#######.",".#######.",".#######.","...###...","...###...","........."}),
            ("stationshal",  new[]{".........","..#####..",".#.....#.",".#.....#.",".#######.",".#.#.#.#.",".#######.","..#...#..",".#.....#."}),
            ("serverhal",    new[]{".........",".#######.",".#.#..#..",".#######.",".#.#..#..",".#######.",".#.#..#..",".#######.","........."}),
            ("campuslab",    new[]{".........","...###...","....#....","....#....","...###...","..#####..",".#######.",".#######.","........."}),
            ("stadionpoort", new[]{".........","..#####..",".#.....#.","#..###..#","#..#.#..#","#..###..#",".#.....#.","..#####..","........."}),
            ("kapper",       new[]{".........",".#.....#.","..#...#..","...#.#...","....#....","...#.#...",".##...##.","#..#.#..#",".##...##."}),
            ("telefoonwinkel",new[]{"...###...","..#...#..","..#####..","..#...#..","..#...#..","..#...#..","..#...#..","..#####..","...###..."}),
            ("anders",       new[]{".........",".........","..#####..","..#####..","..#####..","..#####..","..#####..",".........","........."}),
        };
        /// <summary>
        /// Both vectors are normalized, so they can be scaled straight by a distance. The shadow
        /// direction points down-right, roughly opposite to the upper-left moon, so shadows fall
        /// away from the light.
        /// </summary>
        static readonly Vector2 Maan = new Vector2(-0.55f, 0.83f).normalized;       // van linksboven
        static readonly Vector2 SchaduwWereld = new Vector2(0.50f, -0.62f).normalized;

        static readonly Color Asfalt = Hex("161719");
        static readonly Color Zandweg = Hex("2a2219");
        static readonly Color Stoep = Hex("2b2926");
        static readonly Color Stoeprand = Hex("3d3a35");
        static readonly Color Streep = Hex("8a7240");
        static readonly Color Streepje = Hex("55524b");
        static readonly Color Zebra = Hex("3f3d38");
        static readonly Color Buiten = Hex("0e0c0a");
        static readonly Color Gras = Hex("17221a");
        static readonly Color Water = Hex("0b1924");
        static readonly Color Oever = Hex("23221e");
        static readonly Color Plein = Hex("252320");
        static readonly Color Pad = Hex("2b2924");
        static readonly Color Grens = Hex("c9a24f");
        static readonly Color Lamp = Hex("f2bd6a");
        static readonly Color Natrium = Hex("ec9a48");
        static readonly Color Koel = Hex("d6dde6");
        static readonly Color Raam = Hex("f0b25a");
        static readonly Color Tv = Hex("8fb0e0");
        static readonly Color Lampkop = Hex("fff0c8");
        static readonly Color Koplamp = Hex("fff1cc");
        static readonly Color Achterlicht = Hex("d42a1e");
        static readonly Color Ruit = Hex("161d26");
        /// <summary>
        /// Cached property id, like SpelerId above.
        /// </summary>
        static readonly int PlafondId = Shader.PropertyToID("_StraatPlafond");
        /// <summary>
        /// Unlike the Color fields, these stay raw hex strings, so each one must go through a
        /// conversion before use.
        /// </summary>
        static readonly string[] Kronen = { "f2d8a0", "d6e2f0", "e8b860", "9cc8f0", "f0c890" };

        // De grootsteden (stad-id, naam).
        static readonly (string, string)[] GroteSteden = {
            ("5368361", "la"),
            ("5128581", "ny"),
            ("292223",  "dubai"),
            ("2643743", "londen"),
        };

        /// <summary>
        /// Runs counter-clockwise starting east, while Normalen starts south. The same index
        /// therefore names a different side in the two tables.
        /// </summary>
        static readonly Vector2Int[] Richtingen = {
            Vector2Int.right, Vector2Int.up, Vector2Int.left, Vector2Int.down,
        };

        static readonly Color Band = Hex("121212");
        static readonly Color Velg = Hex("5a5c60");
        static readonly Color Chroom = Hex("9a9ea4");
        static readonly Color Glans = Hex("6a86a8");

        /// <summary>
        /// Takes the name first and the folder second, and writes "zz-&lt;naam&gt;.png" inside map.
        /// CaptureScreenshot saves the frame once it has finished rendering, so the file does not
        /// yet exist when this returns.
        /// </summary>
        static void Foto(string naam, string map)
        {
            UnityEngine.ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(map, "zz-" + naam + ".png"));
        }

        /// <summary>
        /// Gives the same result as Foto, but takes the folder first and the name second.
        /// </summary>
        static void SchermFoto(string map, string naam)
        {
            UnityEngine.ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(map, "zz-" + naam + ".png"));
        }

        // De map van de lokale fotofunctie in BendeFotos (BendeFotosStappen), als struct die bij verwijzing meegaat.
        struct FotoMap
        {
            /// <summary>
            /// The folder that FotoInMap passes on to Foto.
            /// </summary>
            public string map;
        }

        /// <summary>
        /// For example, with foto.map set to "uit" and naam "start", the file goes to
        /// uit/zz-start.png.
        /// </summary>
        static void FotoInMap(string naam, ref FotoMap foto) => Foto(naam, foto.map);

        // Rendert de straatcamera buiten beeld en schrijft het beeld als PNG naar pad.
        void CameraFoto(string pad)
        {
            // Uses a fixed 1920x1080 size with a 24-bit depth buffer, whatever the screen size, so
            // every capture has the same dimensions.
            var doel = RenderTexture.GetTemporary(1920, 1080, 24);
            // The camera's own target is saved and put back right after the one Render call, so
            // normal drawing goes on unchanged.
            var vorig = _cam.targetTexture;
            _cam.targetTexture = doel;
            _cam.Render();
            _cam.targetTexture = vorig;
            // ReadPixels copies from whatever RenderTexture.active is, so the temporary texture
            // must be made active first. The previous active texture is restored afterwards.
            var pp = RenderTexture.active;
            RenderTexture.active = doel;
            var beeld = new Texture2D(1920, 1080, TextureFormat.RGB24, false);
            beeld.ReadPixels(new Rect(0, 0, 1920, 1080), 0, 0);
            // Apply uploads the read pixels; the PNG is encoded from the CPU-side copy.
            beeld.Apply();
            RenderTexture.active = pp;
            // The temporary texture goes back to Unity's pool before the file write, so a failing
            // write does not hold it.
            RenderTexture.ReleaseTemporary(doel);
            File.WriteAllBytes(pad, beeld.EncodeToPNG());
            // Texture2D objects are not freed by garbage collection, so the readback texture is
            // destroyed after encoding.
            Destroy(beeld);
        }

        /// <summary>
        /// Describes a large area as a block of grid cells starting at (I0, J0), W cells wide and H
        /// cells high.
        /// </summary>
        sealed class GrootVlak
        {
            public GrotePlek G;
            public string Plaats;
            public int I0, J0, W, H;
            public Vector2 Punt;
            public Rect F;
            public List<Kavel> Kavels;
            public List<Prop> Props;
            public Dictionary<string, Vector2> Markers;
            /// <summary>
            /// Half-open bounds: with I0 = 4 and W = 3, i values 4, 5 and 6 are inside and 7 is
            /// not.
            /// </summary>
            public bool Bevat(int i, int j) { return i >= I0 && i < I0 + W && j >= J0 && j < J0 + H; }
            /// <summary>
            /// Voor and Buiten stay -1 until something assigns them.
            /// </summary>
            public int Voor = -1;
            public int Buiten = -1;
        }

        private sealed partial class GrootVlakRand
        {
            /// <summary>
            /// Links the edge object to its area and to the owning street world.
            /// </summary>
            public GrootVlak gv;
            public Straatwereld straatwereld;
        }

        sealed class Gekozen
        {
            public string Soort;
            public string Wijk;
            /// <summary>
            /// As a byte, the owner value ranges from 0 to 255.
            /// </summary>
            public byte Eigenaar;
            public StraatZaak Info;
            public int Pand;
            public Vector2 Pos;
        }

        sealed class Plaats
        {
            public string Id;
            public string Naam;
            public Vector2 Midden;
            public Rect Kader;
            public float Rivaliteit;
            public Stadstype Type;
            public int Grootte;
            public float Straal;
            public Omgeving[] Omgevingen;
            public int Basis;

            /// <summary>
            /// Picks an environment for a district, or returns null when none is available. The
            /// index comes from w.omgeving.p when both w and its omgeving exist, otherwise from
            /// Basis. An index out of range falls back to Basis if Basis is valid. For example,
            /// with three environments and Basis 1, p = 5 gives Omgevingen[1], and a null w also
            /// gives Omgevingen[1]. With Basis -1 and p = 5 the result is null.
            /// </summary>
            public Omgeving OmgevingVan(WijkVorm w)
            {
                if (Omgevingen == null || Omgevingen.Length == 0) return null;
                int i = w?.omgeving != null ? w.omgeving.p : Basis;
                if (i < 0 || i >= Omgevingen.Length) return Basis >= 0 && Basis < Omgevingen.Length ? Omgevingen[Basis] : null;
                return Omgevingen[i];
            }
        }

        readonly struct PlekRij
        {
            public readonly string Tekst;
            public readonly string Id;
            public readonly string Reden;
            public readonly bool Kan;
            public readonly int Kost;
            public readonly RijSoort Soort;

            /// <summary>
            /// A null reason is stored as "", so readers can skip the null check. The cost defaults
            /// to 1.
            /// </summary>
            public PlekRij(RijSoort soort, string tekst, string id, bool kan, string reden = "", int kost = 1)
            {
                Soort = soort;
                Tekst = tekst;
                Id = id;
                Kan = kan;
                Reden = reden ?? "";
                Kost = kost;
            }
        }

        sealed class CelBeeld
        {
            public Stadstype Type;
            public int Grootte;
            public float Ligging;
            public Omgeving Om;
            public bool Gracht;
            public bool Kade;
            public float Heuvel;
            public float Hoogte;
            public float Dicht;
            public bool Landelijk;
            public bool Hart;
            /// <summary>
            /// Starts as an empty string rather than null.
            /// </summary>
            public string Raster = "";
        }

        /// <summary>
        /// V and C are parallel lists with one colour per vertex. T holds indices into V, three per
        /// triangle.
        /// </summary>
        sealed class Bouwer
        {
            public readonly List<Vector3> V = new List<Vector3>();
            public readonly List<Color> C = new List<Color>();
            public readonly List<int> T = new List<int>();
            public float Z, Stap;
            public Bouwer Gloeien;

            /// <summary>
            /// Resets the geometry, Z and Stap, but keeps the Gloeien link.
            /// </summary>
            public void Wis()
            {
                V.Clear(); C.Clear(); T.Clear();
                Z = 0f; Stap = 0f;
            }

            /// <summary>
            /// Returns the index of the new vertex, so callers can add the rest of the shape and
            /// refer to them as v+1, v+2 and so on.
            /// </summary>
            int Punt(Vector2 p, Color c)
            {
                V.Add(new Vector3(p.x, p.y, -Z));
                C.Add(c);
                return V.Count - 1;
            }

            /// <summary>
            /// Uses the explicit height in place of the running Z. The height is negated the same
            /// way.
            /// </summary>
            int Punt(Vector2 p, float h, Color c)
            {
                V.Add(new Vector3(p.x, p.y, -h));
                C.Add(c);
                return V.Count - 1;
            }

            void Na() => Z += Stap;

            /// <summary>
            /// Makes two triangles, (a, b, c) and (a, c, d), so the corners must come in order
            /// around the quad. Z does not advance.
            /// </summary>
            public void Quad3(Vector2 a, float ha, Vector2 b, float hb, Vector2 c, float hc, Vector2 d, float hd,
                              Color ca, Color cb, Color cc, Color cd)
            {
                int v = Punt(a, ha, ca); Punt(b, hb, cb); Punt(c, hc, cc); Punt(d, hd, cd);
                T.Add(v); T.Add(v + 1); T.Add(v + 2); T.Add(v); T.Add(v + 2); T.Add(v + 3);
            }

            public void Drie3(Vector2 a, float ha, Vector2 b, float hb, Vector2 c, float hc, Color kleur)
            {
                int v = Punt(a, ha, kleur); Punt(b, hb, kleur); Punt(c, hc, kleur);
                T.Add(v); T.Add(v + 1); T.Add(v + 2);
            }

            /// <summary>Een wand tussen twee wereldpunten, van hoogte h0 tot h1.</summary>
            public void Wand(Vector2 a, Vector2 b, float h0, float h1, Color onder, Color boven)
            {
                // The a-b edge is drawn at h0 in the colour onder, and the same edge is repeated
                // at h1 in the colour boven, which gives a vertical colour gradient.
                Quad3(a, h0, b, h0, b, h1, a, h1, onder, onder, boven, boven);
            }

            public void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color kleur, float z = 0f)
                => Quad(a, b, c, d, kleur, kleur, kleur, kleur);

            /// <summary>
            /// Uses the same triangle split as Quad3, but all four corners take the current Z, and
            /// Z then advances by Stap.
            /// </summary>
            public void Quad(Vector2 a, Vector2 b, Vector2 c, Vector2 d,
                             Color ca, Color cb, Color cc, Color cd)
            {
                int v = Punt(a, ca); Punt(b, cb); Punt(c, cc); Punt(d, cd);
                T.Add(v); T.Add(v + 1); T.Add(v + 2);
                T.Add(v); T.Add(v + 2); T.Add(v + 3);
                Na();
            }

            public void Drie(Vector2 a, Vector2 b, Vector2 c, Color kleur)
            {
                int v = Punt(a, kleur); Punt(b, kleur); Punt(c, kleur);
                T.Add(v); T.Add(v + 1); T.Add(v + 2);
                Na();
            }

            /// <summary>
            /// Builds a centre vertex plus n rim vertices. Triangle i uses rim points i and (i+1) %
            /// n, so the last triangle closes back onto the first rim point. With n = 10 this gives
            /// 11 vertices and 30 indices.
            /// </summary>
            public void Schijf(Vector2 m, float r, Color kleur, int n = 10)
            {
                int v = Punt(m, kleur);
                for (int i = 0; i < n; i++)
                {
                    float a = i * Mathf.PI * 2f / n;
                    Punt(m + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r, kleur);
                }
                for (int i = 0; i < n; i++) { T.Add(v); T.Add(v + 1 + i); T.Add(v + 1 + (i + 1) % n); }
                Na();
            }

            /// <summary>Een zachte gloed: een heldere waaier die naar de rand uit
            /// dooft.</summary>
            public void Gloed(Vector2 m, float r, Color kern, int n = 12)
            {
                // With a Gloeien builder set, the glow is drawn there instead. That builder's Z is
                // raised to at least this builder's Z for the call and then restored, so its own
                // stacking is left as it was. Gloed never advances Z on either builder.
                if (Gloeien != null)
                {
                    float z = Gloeien.Z;
                    Gloeien.Z = Mathf.Max(z, Z);
                    Gloeien.Gloed(m, r, kern, n);
                    Gloeien.Z = z;
                    return;
                }

                // The point count passes through StraatKwaliteit.Gloedpunten first, so the
                // requested n can change.
                n = StraatKwaliteit.Gloedpunten(n);
                int v = Punt(m, kern);
                // Each step adds an inner point at 0.42 of the radius, with 0.38 of the centre's
                // alpha, and an outer point at the full radius with alpha 0.
                Color buiten = Alfa(kern, kern.a * 0.38f), uit = Alfa(kern, 0f);
                for (int i = 0; i < n; i++)
                {
                    float a = i * Mathf.PI * 2f / n;
                    Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    Punt(m + d * (r * 0.42f), buiten);
                    Punt(m + d * r, uit);
                }

                for (int i = 0; i < n; i++)
                {
                    // Vertex layout is the centre, then (inner, outer) pairs, so step i has its
                    // inner point at v+1+2i and its outer point one after. (i+1) % n * 2 evaluates
                    // as ((i+1) % n) * 2. For n = 12 and i = 11, b wraps to the first inner point.
                    // That makes 25 vertices and 108 indices.
                    int a = v + 1 + i * 2,
                        b = v + 1 + (i + 1) % n * 2;
                    T.Add(v); T.Add(a); T.Add(b);                 // kern → de binnenring (helder)
                    T.Add(a); T.Add(a + 1); T.Add(b + 1);         // een reep gloed naar buiten
                    T.Add(a); T.Add(b + 1); T.Add(b);
                }
            }

            /// <summary>Een ring tussen twee stralen — voor rotondes.</summary>
            public void Ring(Vector2 m, float r1, float r2, Color kleur, int n = 24)
            {
                // No centre vertex here, so indexing starts straight at V.Count. Each step adds an
                // r1 point, then an r2 point, and Z is not advanced.
                int v = V.Count;
                for (int i = 0; i < n; i++)
                {
                    float a = i * Mathf.PI * 2f / n;
                    Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                    Punt(m + d * r1, kleur);
                    Punt(m + d * r2, kleur);
                }
                for (int i = 0; i < n; i++)
                {
                    int a = v + i * 2, b = v + (i + 1) % n * 2;
                    T.Add(a); T.Add(a + 1); T.Add(b + 1);
                    T.Add(a); T.Add(b + 1); T.Add(b);
                }
            }

            /// <summary>Een waaier licht die uit een punt uitwaaiert.</summary>
            public void Bundel(Vector2 bron, Vector2 richting, float lengte, float halveHoek,
                               Color kleur, int n = 6)
            {
                // Adds n+1 rim points evenly spread from a0 - halveHoek to a0 + halveHoek in
                // radians, all fully transparent, so the fan fades from the source outward. For
                // example, n = 6 and halveHoek = 0.3 gives steps of 0.1 rad and 6 triangles.
                int v = Punt(bron, kleur);
                float a0 = Mathf.Atan2(richting.y, richting.x);
                Color uit = Alfa(kleur, 0f);
                for (int i = 0; i <= n; i++)
                {
                    float a = a0 - halveHoek + 2f * halveHoek * i / n;
                    Punt(bron + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * lengte, uit);
                }
                for (int i = 0; i < n; i++)
                {
                    T.Add(v);
                    T.Add(v + 1 + i);
                    T.Add(v + 2 + i);
                }
            }

            public Mesh Maak()
            {
                // A 32-bit index format lets one mesh hold more than 65535 vertices.
                Mesh m = new Mesh { indexFormat = IndexFormat.UInt32 };
                Vul(m);
                return m;
            }

            public void Vul(Mesh m)
            {
                // Clearing first stops the old triangles from pointing past a shorter new vertex
                // list. Vertices must be set before triangles, because SetTriangles checks the
                // indices against the vertex count.
                m.Clear();
                m.SetVertices(V);
                m.SetColors(C);
                m.SetTriangles(T, 0);
                // Bounds are recalculated so culling uses the new geometry.
                m.RecalculateBounds();
            }
        }

        sealed class ChunkWerk
        {
            public Vector2Int K;
            public int Cel;
            public readonly Bouwer Grond = new Bouwer();
            public readonly Bouwer Licht = new Bouwer();
            public readonly Bouwer Boven = new Bouwer();
            /// <summary>
            /// Glows added to Boven end up in the Licht mesh. Licht has no Gloeien of its own, so
            /// the redirect stops there.
            /// </summary>
            public ChunkWerk() { Boven.Gloeien = Licht; }
        }

        sealed class WijkVlak
        {
            public WijkVorm Wijk;
            public Plaats Plaats;
            public Vector2[] Punten;
            public int[] Driehoeken;
            public Rect Kader;
            public Vector2 Midden;
        }

        sealed class Blok
        {
            public WijkVlak Wijk;
            public bool Land;
            public Rect Binnen;
            public Rect Bots;
            public Rect Veld;
            public bool Landelijk;
            public bool Favela;
            public readonly List<Kavel> Kavels = new List<Kavel>();
            public readonly Kant[] Kanten = new Kant[4];
            /// <summary>
            /// Four sides, each starting with a pavement width of 3. The Kanten array starts with
            /// all four entries null.
            /// </summary>
            public readonly float[] Stoep = { 3f, 3f, 3f, 3f };
            public readonly List<Laan> Lanen = new List<Laan>();
            public readonly List<Prop> Props = new List<Prop>();
        }

        public sealed class KaartMarker
        {
            public string Naam = "";
            public string Soort = "";
            public string Uitleg = "";
            public Vector2 Punt;
            /// <summary>
            /// Icoon, Label and Erheen start as null, while the text fields start as "".
            /// </summary>
            public Color Kleur = new Color(0.79f, 0.64f, 0.31f);
            public string Icoon;
            public bool Leeg;
            public int Voorrang;
            public string Label;
            public Action Erheen;
        }

        public sealed class StraatDoel
        {
            public Vector2 Punt;
            public double Lon, Lat;
            public string Label = "";
            /// <summary>
            /// A new target starts with the kind "vrij" and empty label and place id. Lon and Lat
            /// are doubles, unlike the float Punt.
            /// </summary>
            public string Soort = "vrij";
            public string PlekId = "";
        }

        sealed class LiveKeuze
        {
            public string SpelerId;
            public StraatNpc Npc;
            public StraatBende Bende;
            public BendeOntmoeting Ontmoeting;
            /// <summary>
            /// The fields are plain storage; nothing in this class sets or checks them.
            /// </summary>
            public float OntmoetingTot;
            public LiveInfo Info;
            public bool Bezig;
            public string Uitslag;
        }
    }
}
