/*
 * Builds and runs the 3D street world for a city: opening and closing it, loading the city into a
 * rotated metric grid, building grid cells into blocks on demand, and streaming chunks and reading
 * input every frame. Open calls Laad only when the requested city is not yet a known place. Laad
 * empties every per-city cache, fixes the lon/lat origin, the grid rotation and the cell and road
 * sizes, and then registers the city through VoegPlaatsToe. BlokOp builds a cell once and caches
 * it in _blokken. Update runs the per-frame steps in a fixed order and checks the current wijk
 * every 0.3 seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Straat
{
    // Zelfde GeoJSON als op de kaart, maar dan als straten tussen huizen in 3D.
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // Borden van zaken vlak bij de speler die op het scherm vallen, met hun schermpositie.
        public System.Collections.Generic.IEnumerable<(string naam, string type, byte eigenaar, bool open, Vector2 pos)> BordenInBeeld(float straal = 45f)
        {
            // Beyond a zoom of 120 the enumeration ends at once and yields no signs.
            if (_zoomNu > 120f) yield break;
            var uv = NaarRaster(_pos);
            // The search square is turned into cell indices; with Cel 84, uv.x 100 and straal 45,
            // i0 = floor(55/84) = 0 and i1 = floor(145/84) = 1, so columns 0 and 1 are scanned.
            int i0 = Mathf.FloorToInt((uv.x - straal) / Cel), i1 = Mathf.FloorToInt((uv.x + straal) / Cel);
            int j0 = Mathf.FloorToInt((uv.y - straal) / Cel), j1 = Mathf.FloorToInt((uv.y + straal) / Cel);
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                {
                    // Only blocks already built and cached are read, so this never triggers
                    // BlokOp.
                    if (!_blokken.TryGetValue(new Vector2Int(i, j), out var blok)) continue;
                    foreach (var k in blok.Kavels)
                    {
                        if (k.Zaak == null) continue;
                        // The square scan is narrowed to a circle on the plot centre, compared
                        // squared to avoid a square root.
                        if ((k.R.center - uv).sqrMagnitude > straal * straal) continue;
                        Vector2 voor, achter; float breed, links, opschot;
                        BordPlek(k, out voor, out achter, out breed, out links, out opschot);
                        Vector2 sp;
                        if (!OpScherm(voor, (breed + links) / 2f, out sp)) continue;
                        // Falls back to SoortNaam of the business kind when the info is null or
                        // its name is empty.
                        string naam = !string.IsNullOrEmpty(k.Info?.naam) ? k.Info.naam : SoortNaam(k.Zaak);
                        yield return (naam, k.Zaak, k.Eigenaar, IsOpen(k), sp);
                    }
                }
        }

        /// <summary>
        /// Clicks are tested against KlikVrij whenever it has a positive width, otherwise against
        /// Vrij.
        /// </summary>
        Rect Klikbaar => KlikVrij.width > 0 ? KlikVrij : Vrij;

        // Wat er echt in beeld is, niet het vierkant.
        public Rect Beeld { get => _beeld; set { _beeld = value; _beeldFrame = Time.frameCount; } }

        // Of Beeld de laatste paar frames nog is gezet.
        public bool InBeeld => Time.frameCount - _beeldFrame <= 2;

        public bool Actief => gameObject.activeSelf;
        /// <summary>
        /// A code that fails to parse gives magenta instead of throwing.
        /// </summary>
        static Color Hex(string h) { return ColorUtility.TryParseHtmlString("#" + h, out var c) ? c : Color.magenta; }

        public void Open(KaartStad stad, string wijkId)
        {
            StraatKwaliteit.Kies();
            _cam = Camera.main;
            // The active state is read before SetActive(true) because it decides both whether the
            // camera is taken over and whether this is a resume.
            var eerdereStond = gameObject.activeSelf;
            if (_cam != null && !eerdereStond) CameraOpen();
            MaakMaterialen();
            _camVorig = new Vector2(1e6f, 1e6f);
            gameObject.SetActive(true);

            // Dezelfde stad open houden en gewoon weer verder lopen.
            if (_stad != null && _plaatsen.ContainsKey(stad.id) && eerdereStond)
            {
                // Already active with this city loaded: only buildings are reloaded, and position,
                // wijk and the other loaded data are kept.
                LaadPanden();
                return;
            }
            // Laad runs only when no city is loaded or this id is not among the known places, so a
            // place already added as a neighbour keeps the current caches.
            if (_stad == null || !_plaatsen.ContainsKey(stad.id)) Laad(stad);

            // Fallback chain: the requested wijk, then any wijk of this city, then the first wijk
            // at all; with none the player starts at the world origin.
            var w = _wijken.Find(x => x.Wijk.id == wijkId) ?? _wijken.Find(x => x.Plaats.Id == stad.id) ?? (_wijken.Count > 0 ? _wijken[0] : null);
            _pos = w != null
                ? VrijePlekBij(w.Midden)
                : Vector2.zero;
            _wijkHier = w;
            // Empty strings, not null, when no wijk was found.
            WijkId = w?.Wijk.id ?? "";
            WijkNaam = w?.Wijk.naam ?? "";
            PlaatsId = w?.Plaats.Id ?? stad.id;
            PlaatsNaam = w?.Plaats.Naam ?? stad.naam;
            // Reset here; Update recomputes it on its next wijk check.
            OpPlatteland = false;
            _gekozen = null;

            _kaartVuil = true;
            ZetEigenPanden();
            LaadBuren(PlaatsId);
            LaadPanden();
            LaadZaken(PlaatsId);
            LaadPlekken(PlaatsId, true);
            LaadDoelwitten(PlaatsId);
            // Route, target, speed and vehicle state from a previous visit are dropped, and NPCs
            // are cleared.
            StopRoute(); Doel = null; _snelheid = 0f; InVoertuig = false;
            _npcs.Clear();
        }

        public void Sluit()
        {
            // The camera is handed back only when the object was still active, mirroring Open,
            // which takes it over only when it was inactive.
            if (_cam != null && gameObject.activeSelf) CameraDicht();
            StopRoute();
            LiveStoppen();
            gameObject.SetActive(false);
        }

        void Laad(KaartStad stad)
        {
            // Each chunk goes through VerwijderChunk before the dictionary is emptied.
            foreach (var g in _chunks.Values) VerwijderChunk(g);
            _chunks.Clear();
            // A half-built chunk refers to the old grid, so it is dropped too.
            _werk = null;
            _blokken.Clear();
            _celWijk.Clear();
            _celLand.Clear();
            _celBeeld.Clear();
            _seg.Clear(); _profiel.Clear();
            _plekOp.Clear(); _plekkenSleutel = "";
            _grootCel.Clear(); _grootLijst.Clear();
            _wijken.Clear();
            _plaatsen.Clear();
            _burenGeladen.Clear();
            _zakenPer.Clear(); _zakenTijd.Clear(); _zaakOp.Clear(); _zakenWijken.Clear();
            _plekkenPer.Clear(); _plekkenTijd.Clear(); _plekPunt.Clear(); _plekkenHier.Clear(); _wijkOpId.Clear();
            _eigenOp.Clear(); _pandenSleutel = "";
            _kaartVuil = true;

            _stad = stad;
            // A missing or short punt gives an origin of lon 0, lat 0.
            var punt = stad.punt != null && stad.punt.Length >= 2 ? stad.punt : new float[2];
            _lon0 = punt[0]; _lat0 = punt[1];
            // Metres per degree of longitude shrink with cos(latitude); at latitude 52 that is
            // about 111320 × 0.616 ≈ 68,500 m, while Meters uses 110,570 m per degree of latitude.
            _kx = 111320f * Mathf.Cos(_lat0 * Mathf.Deg2Rad);
            // The seed from the city id drives the grid rotation and the seeded randoms below.
            _seed = Hash(stad.id);
            _regio = stad.continent ?? "europa";

            // Rastermaat en wegbreedtes per continent.
            (Cel, Weg, Hoofdweg) = _regio switch
            {
                "noord_amerika" => (124f, 16f, 26f),
                "oceanie" => (124f, 16f, 24f),
                "zuid_amerika" => (88f, 11f, 18f),
                "azie" => (92f, 12f, 22f),
                "afrika" => (90f, 10f, 16f),
                _ => (84f, 10f, 16f),
            };

            // Stratenpatroon: min of meer rechthoekig, maar rond iedere stad ietwat anders
            // gedraaid, zodat niet alles op hetzelfde dorp lijkt. Niet helemaal
            // random, want dan wordt het een wirwar zonder ritme; een draai tussen -20 en
            // +20 graden houdt het herkenbaar maar ervan afwijkend.
            var hoek = (_seed % 1000) / 1000f * 40f - 20f;
            // _seed is non-negative, so _seed % 1000 lies in 0..999 and hoek in -20..19.96
            // degrees; a seed ending in 750 gives 0.75 × 40 − 20 = 10 degrees.
            _as1 = new Vector2(Mathf.Cos(hoek * Mathf.Deg2Rad), Mathf.Sin(hoek * Mathf.Deg2Rad));
            // _as1 rotated 90 degrees anticlockwise, so the two axes are orthonormal and
            // NaarRaster and UitRaster undo each other.
            _as2 = new Vector2(-_as1.y, _as1.x);

            // True only when omgeving indexes inside the array and that entry's traffic says
            // Links; any null on the way gives false.
            Linksrijden = stad.omgevingen != null && stad.omgeving >= 0 && stad.omgeving < stad.omgevingen.Length
                && stad.omgevingen[stad.omgeving]?.verkeer?.Links == true;

            // The loaded city itself becomes the first registered place.
            VoegPlaatsToe(stad.id, stad.naam, punt, stad.rivaliteit, stad.wijken, stad.formaat?.code, stad.inwoners, stad.km2, stad.omgevingen, stad.omgeving);
        }

        void VoegPlaatsToe(string id, string naam, float[] punt, float rivaliteit, WijkVorm[] wijken, string formaat, int inwoners, int km2, Omgeving[] omgevingen, int basis)
        {
            // A duplicate id is ignored, so the first registration of a place stays.
            if (_plaatsen.ContainsKey(id)) return;
            // Stadstype volgt uit continent en formaat.
            var type = StraatStadsbeeld.Type(_regio, formaat);
            // For a Dorp with 2500 inhabitants the radius is 160 + 50 × 5 = 410 m; otherwise it is
            // the radius of a circle with the given area, sqrt(50/π) × 1000 ≈ 3989 m for 50 km²,
            // never below 600 m.
            var plaats = new Plaats
            {
                Id = id, Naam = naam, Rivaliteit = rivaliteit,
                Midden = punt != null && punt.Length >= 2 ? Meters(punt[0], punt[1]) : Vector2.zero,
                Type = type, Grootte = StraatStadsbeeld.Grootte(formaat),
                Omgevingen = omgevingen, Basis = basis,
                Straal = type == Stadstype.Dorp ? 160f + Mathf.Sqrt(Mathf.Max(100, inwoners)) * 5f : Mathf.Max(600f, Mathf.Sqrt(Mathf.Max(1, km2) / Mathf.PI) * 1000f),
            };
            // The frame starts at the centre, so it contains the centre even when no wijk is
            // usable.
            var min = plaats.Midden; var max = plaats.Midden;
            foreach (var w in wijken ?? Array.Empty<WijkVorm>())
            {
                var p = w.vorm?.p;
                // A wijk with fewer than three points (six floats) or without a triangle list is
                // skipped and never added to _wijken.
                if (p == null || p.Length < 6 || w.vorm.t == null) continue;
                // p holds flat lon,lat pairs; an odd trailing value is dropped by the integer
                // division.
                var pts = new Vector2[p.Length / 2];
                var wmin = new Vector2(float.MaxValue, float.MaxValue);
                var wmax = new Vector2(float.MinValue, float.MinValue);
                for (int k = 0; k < pts.Length; k++)
                {
                    pts[k] = Meters(p[k * 2], p[k * 2 + 1]);
                    wmin = Vector2.Min(wmin, pts[k]);
                    wmax = Vector2.Max(wmax, pts[k]);
                }
                // Uses the given midden when present, otherwise the centre of the wijk's bounding
                // box.
                var mid = w.midden != null && w.midden.Length >= 2 ? Meters(w.midden[0], w.midden[1]) : (wmin + wmax) / 2f;
                _wijken.Add(new WijkVlak { Wijk = w, Plaats = plaats, Punten = pts, Driehoeken = w.vorm.t, Kader = Rect.MinMaxRect(wmin.x, wmin.y, wmax.x, wmax.y), Midden = mid });
                min = Vector2.Min(min, wmin); max = Vector2.Max(max, wmax);
            }
            plaats.Kader = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            _plaatsen[id] = plaats;
        }

        /// <summary>
        /// Every place is projected from the loaded city's origin, so neighbouring places line up
        /// in one coordinate system.
        /// </summary>
        Vector2 Meters(float lon, float lat) => new Vector2((lon - _lon0) * _kx, (lat - _lat0) * 110570f);

        /// <summary>
        /// Per character: XOR, then multiply by 16777619, wrapping; null hashes like an empty
        /// string, and masking the sign bit keeps the result non-negative for the modulo in Laad.
        /// </summary>
        static int Hash(string s) { unchecked { int h = 216613626; var str = s ?? ""; foreach (var c in str) h = (h ^ c) * 16777619; return h & int.MaxValue; } }
        /// <summary>
        /// Mixes three ints with shifts into a non-negative value; used as a seed so the same cell
        /// and salt always give the same random sequence.
        /// </summary>
        static int Hash(int a, int b, int c) { unchecked { int h = a * 73856093 ^ b * 19349663 ^ c * 83492791; h = (h ^ (h >> 13)) * 1274126177; return (h ^ (h >> 16)) & int.MaxValue; } }

        // Wereldpunt (meters, zelfde assenstelsel als GeoJSON) naar raster-coördinaten.
        Vector2 NaarRaster(Vector2 p) => new Vector2(Vector2.Dot(p, _as1), Vector2.Dot(p, _as2));
        // Raster-coördinaten terug naar (niet afgeronde) wereldmeters.
        Vector2 UitRaster(Vector2 uv) => _as1 * uv.x + _as2 * uv.y;

        // Onder welke wijk dit wereldpunt valt: eerst de goedkope controle op het kader,
        // dan pas de echte vorm.
        WijkVlak WijkOp(Vector2 p)
        {
            // Linear over all wijken; where wijken overlap, the first one in the list wins.
            foreach (var w in _wijken)
            {
                if (!w.Kader.Contains(p)) continue;
                var t = w.Driehoeken;
                if (t == null) continue;
                // Triangles are index triples into Punten; a trailing incomplete triple is
                // ignored.
                for (int i = 0; i + 2 < t.Length; i += 3)
                    if (InDriehoek(p, w.Punten[t[i]], w.Punten[t[i + 1]], w.Punten[t[i + 2]])) return w;
            }
            return null;
        }

        static bool InDriehoek(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // Each value is the sign of p against one edge; p is inside when the signs never mix,
            // so a point exactly on an edge counts as inside.
            float d1 = (p.x - b.x) * (a.y - b.y) - (a.x - b.x) * (p.y - b.y);
            float d2 = (p.x - c.x) * (b.y - c.y) - (b.x - c.x) * (p.y - c.y);
            float d3 = (p.x - a.x) * (c.y - a.y) - (c.x - a.x) * (p.y - a.y);
            bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
            return !(neg && pos);
        }

        // Binnenvierkant van een vlak op het raster: het deel dat woningen hebben.
        // Buitenste strook is de weg.
        Rect Binnen(int i, int j)
        {
            // A cached block is used only when it belongs to a wijk; otherwise the inner rectangle
            // is computed fresh.
            if (_blokken.TryGetValue(new Vector2Int(i, j), out var blok) && blok.Wijk != null) return blok.Binnen;
            return BerekenBinnen(i, j);
        }

        /// <summary>
        /// Builds a cell once and caches it, including cells that are neither city nor land, so
        /// they are not recomputed.
        /// </summary>
        Blok BlokOp(int i, int j)
        {
            var key = new Vector2Int(i, j);
            if (_blokken.TryGetValue(key, out var blok)) return blok;
            blok = new Blok { Wijk = WijkVanCel(i, j) };
            if (blok.Wijk != null)
            {
                for (int v = 0; v < 4; v++) blok.Kanten[v] = KantVan(i, j, v);
                blok.Binnen = BerekenBinnen(i, j);
                var b = blok.Binnen;
                // The collision rectangle extends the inner one by 1.1 m on each side whose edge
                // is not Buiten; Kanten 3, 0, 1 and 2 map to xMin, yMin, xMax and yMax.
                blok.Bots = Rect.MinMaxRect(b.xMin - (blok.Kanten[3] == Kant.Buiten ? 0 : 1.1f), b.yMin - (blok.Kanten[0] == Kant.Buiten ? 0 : 1.1f),
                                             b.xMax + (blok.Kanten[1] == Kant.Buiten ? 0 : 1.1f), b.yMax + (blok.Kanten[2] == Kant.Buiten ? 0 : 1.1f));
                // Runs after Kanten, Binnen and Bots are set on the block.
                Bebouw(blok, i, j);
            }
            else if (OpLand(UitRaster(new Vector2((i + 0.5f) * Cel, (j + 0.5f) * Cel))))
            {
                // Geen stad: platteland.
                blok.Land = true;
                BouwPlatteland(blok, i, j);
            }
            // Stored even when the cell has neither wijk nor land.
            _blokken[key] = blok;
            return blok;
        }

        // ═══ Opbouw van een vlak: wie komt waar te staan ═════════════════════════════════════
        void Bebouw(Blok blok, int i, int j)
        {
            // Resetting this keeps the no-repeat rule in Gebouw from reaching across cells.
            _vorigeZaak = null;
            // A cell with a large building skips the whole normal build; only plekken are stamped.
            if (_grootCel.TryGetValue(new Vector2Int(i, j), out var gv)) { BouwGroot(blok, i, j, gv); StempelPlekken(blok, i, j); return; }
            _eigenOp.TryGetValue(new Vector2Int(i, j), out var eigens);
            bool server = ServerZaken(blok);
            // Als stad bebouwen waar eigen panden of zaken van de server liggen.
            bool alsStad = eigens != null || (server && _zaakOp.ContainsKey(new Vector2Int(i, j)));
            BebouwWijk(blok, i, j, alsStad);
            // Server businesses take precedence: own buildings are marked only when the block has
            // no server businesses.
            if (server) HangZaken(blok, i, j);
            else if (eigens != null) MarkeerEigen(blok, eigens);
            ZetBouwplaatsen(blok);
            StempelPlekken(blok, i, j);
            // The trees get their own Random from the seed, a fixed salt and the cell, so they
            // come out the same every time the cell is built.
            StoepBomen(blok, i, j, new System.Random(Hash(_seed ^ 0x5709, i, j)));
        }

        // Krimp een rechthoek aan alle kanten.
        static Rect Krimp(Rect r, float d) => Rect.MinMaxRect(r.xMin + d, r.yMin + d, Mathf.Max(r.xMin + d + 1, r.xMax - d), Mathf.Max(r.yMin + d + 1, r.yMax - d));

        // De k-de van n lengtedelen van de rechthoek, langs x als `langsX`, anders langs y.
        static Rect Deel(Rect r, int k, int n, bool langsX)
        {
            // With a height of 90, k = 1 and n = 3, the slice runs from yMin + 30 to yMin + 60.
            if (!langsX) return Rect.MinMaxRect(r.xMin, r.yMin + r.height * k / n, r.xMax, r.yMin + r.height * (k + 1) / n);
            return Rect.MinMaxRect(r.xMin + r.width * k / n, r.yMin, r.xMin + r.width * (k + 1) / n, r.yMax);
        }

        static Color Kleur(System.Random r, params string[] hex)
        {
            var c = Hex(hex[r.Next(hex.Length)]);
            // A brightness factor between 0.9 and 1.1 multiplies the three channels; alpha is 1.
            float v = 0.9f + (float)r.NextDouble() * 0.2f;
            return new Color(c.r * v, c.g * v, c.b * v);
        }

        Kavel Gebouw(Rect r, Color dak, float hoogte, System.Random rng, string spec, double zaakKans)
        {
            var palet = _regio switch
            {
                "zuid_amerika" => new[] { "c96a3b", "3b7fc9", "d8b84a", "4aa36b", "b8b1a4", "c94a6a" },
                "afrika" => new[] { "8a8f94", "9b6a3f", "6f7479", "a0522d" },
                "azie" => new[] { "5a6470", "6a7684", "4a5560", "7a8088" },
                _ => null,
            };
            // In regions with a palette, 60% of buildings swap the given roof colour for a
            // regional one.
            if (palet != null && rng.NextDouble() < 0.6) dak = Kleur(rng, palet);
            var sch = _regio == "azie" ? 2.2f : 1f;
            // Heights are scaled by 2.2 in azie and by a random 0.8–1.2; a 10 m building there
            // gets 17.6 to 26.4 m.
            var k = new Kavel { R = r, Dak = dak, Hoogte = hoogte * sch * (0.8f + (float)rng.NextDouble() * 0.4f) };
            // The facade seed comes from the plot corner rounded to 0.1 m, so the same plot keeps
            // its colour whatever rng has consumed; the scaled height decides the glass case.
            k.Gevel = GevelKleur(new System.Random(Hash(_seed, Mathf.RoundToInt(r.xMin * 10f), Mathf.RoundToInt(r.yMin * 10f))), k.Hoogte);
            if (rng.NextDouble() < zaakKans)
            {
                k.Zaak = KiesZaak(rng, spec);
                // Up to three rerolls to avoid repeating the previous business; if it still
                // matches, the plot gets none.
                for (int t = 0; t < 3 && k.Zaak == _vorigeZaak; t++) k.Zaak = KiesZaak(rng, spec);
                if (k.Zaak == _vorigeZaak) k.Zaak = null;
                // The previous business only changes when one was actually chosen.
                _vorigeZaak = k.Zaak ?? _vorigeZaak;
                // Owner 1 with chance _rivaliteitNu/200: 50 gives 25%, and 200 or more always
                // gives 1.
                k.Eigenaar = (byte)(rng.NextDouble() * 200 < _rivaliteitNu ? 1 : 0);
            }
            return k;
        }

        Color GevelKleur(System.Random rng, float hoogte)
        {
            // Glas is overal glas, niet specifiek Amerikaans.
            if (hoogte >= 28f) return Kleur(rng, "3a4654", "46505c", "2f3a46", "55606a");
            // Below 28 m the facade palette follows the region.
            return _regio switch
            {
                "noord_amerika" or "oceanie" => Kleur(rng, "8a8478", "9a9488", "6f6a62", "a39a88"),
                "zuid_amerika" => Kleur(rng, "c9a46a", "b86a4a", "6a9ab8", "d8c8a0", "a8b86a", "c97a8a"),
                "afrika" => Kleur(rng, "9b7a5a", "a8906a", "8a8f94", "b0a080"),
                "azie" => Kleur(rng, "7a8088", "6a7078", "8a8a82", "9a948a"),
                _ => Kleur(rng, "7d5443", "8a6a52", "6e5a4c", "9a8670", "6a4a3c"),
            };
        }

        // Welke soort zaak, naar het karakter van de wijk.
        static string KiesZaak(System.Random r, string spec)
        {
            // Repeated entries weigh the draw: kroeg is 2 of the 6 choices in an uitgaanscentrum.
            var soorten = spec switch
            {
                "uitgaanscentrum" => new[] { "kroeg", "kroeg", "club", "restaurant", "gokhal", "coffeeshop" },
                "rosse_buurt" => new[] { "kroeg", "club", "bordeel", "gokhal" },
                "havenkwartier" or "industrieterrein" => new[] { "garage", "wasstraat", "kroeg" },
                "villawijk" => new[] { "restaurant", "restaurant" },
                "financieel_district" => new[] { "restaurant", "hotel" },
                "universiteitswijk" => new[] { "kroeg", "coffeeshop", "restaurant" },
                _ => new[] { "kroeg", "restaurant", "garage", "wasstraat" },
            };
            return soorten[r.Next(soorten.Length)];
        }

        // ═══ Bewegen ═════════════════════════════════════════════════════════════════════════
        void Update()
        {
            // Nothing runs until Open has set both the camera and a city.
            if (_cam == null || _stad == null) return;
            // Input comes before movement and movement before the camera; chunks load after the
            // camera has moved, and drawing comes last.
            MeetBegin();
            CameraLosBij(Time.deltaTime);
            Invoer();
            Beweeg(Time.deltaTime);
            VolgRouteBij();
            VervoerBij(Time.deltaTime);
            PlekkenBijwerken();
            Fotos();
            Npcs(Time.deltaTime);
            LiveBijwerken(Time.deltaTime);
            VolgCamera();
            Chunks();
            TekenDynamisch();

            // Welke wijk je in bent: niet elke frame, een lus over alle vlakken is niet gratis.
            _wijkTimer -= Time.deltaTime;
            if (_wijkTimer <= 0f)
            {
                // Wijk membership is rechecked every 0.3 s rather than every frame.
                _wijkTimer = 0.3f;
                WandelVakkenBij();
                var w = _wijkHier = WijkOp(_pos);
                // Leaving every wijk sets OpPlatteland but keeps the last WijkId.
                OpPlatteland = w == null;
                if (w != null && w.Wijk.id != WijkId)
                {
                    // A new place reloads the per-place data and prefers PlaatsGewisseld, falling
                    // back to WijkGewisseld when it has no subscribers.
                    bool nieuwePlaats = w.Plaats.Id != PlaatsId;
                    WijkId = w.Wijk.id; WijkNaam = w.Wijk.naam;
                    ZetEigenPanden();
                    _kaartVuil = true;
                    if (nieuwePlaats)
                    {
                        PlaatsId = w.Plaats.Id; PlaatsNaam = w.Plaats.Naam;
                        LaadBuren(PlaatsId);
                        LaadZaken(PlaatsId);
                        LaadPlekken(PlaatsId, true);
                        LaadDoelwitten(PlaatsId);
                        (PlaatsGewisseld ?? WijkGewisseld)?.Invoke(WijkId);
                    }
                    else WijkGewisseld?.Invoke(WijkId);
                }
            }
            MeetEind();
        }

        // ─── Chunks rond je heen laden ───
        void Chunks()
        {
            // A chunk spans 4 × 4 cells, so 336 m with Cel 84.
            float size = Cel * 4f;
            // Het laden hangt aan het midden van wat je ziet, niet aan de speler:
            // wat je ziet moet klaar zijn.
            ZichtBereik(out var mid, out float reik);
            float laadReik = reik + Cel * 0.6f;
            // Keep range is larger than load range, so chunks near the edge do not flicker between
            // loaded and removed.
            float blijfReik = laadReik + size * 0.75f;
            var hier = NaarRaster(mid);
            int i0 = Mathf.FloorToInt((hier.x - laadReik) / size), i1 = Mathf.FloorToInt((hier.x + laadReik) / size);
            int j0 = Mathf.FloorToInt((hier.y - laadReik) / size), j1 = Mathf.FloorToInt((hier.y + laadReik) / size);
            for (int i = i0; i <= i1; i++)
                for (int j = j0; j <= j1; j++)
                {
                    var k = new Vector2Int(i, j);
                    if (_chunks.ContainsKey(k)) continue;

                    long m0 = Meet ? Stopwatch.GetTimestamp() : 0L;
                    // Wat binnen het laadbereik ontbreekt wordt meteen helemaal gebouwd; een chunk
                    // dat al half af is gaat verder waar het was.
                    var werk = _werk != null && _werk.K == k ? _werk : _nuWerk;
                    if (werk == _nuWerk) { werk.K = k; werk.Cel = 0; }
                    WerkAan(werk, double.MaxValue);
                    _chunks[k] = MaakChunk(werk);
                    // Clears the background job if it was the one just finished here.
                    if (werk == _werk) _werk = null;
                    if (Meet) MeetChunk((Stopwatch.GetTimestamp() - m0) * 1000d / Stopwatch.Frequency);
                }

            // De rest wordt per frame binnen het rekenbudget afgebouwd, het dichtstbijzijnde eerst.
            int j0w = Mathf.FloorToInt((hier.x - blijfReik) / size), j1w = Mathf.FloorToInt((hier.x + blijfReik) / size);
            int j0h = Mathf.FloorToInt((hier.y - blijfReik) / size), j1h = Mathf.FloorToInt((hier.y + blijfReik) / size);
            // With no job running, the missing chunk closest to the view centre within keep range
            // is chosen by squared distance in grid coordinates.
            if (_werk == null)
            {
                float best = float.MaxValue;
                for (int i = j0w; i <= j1w; i++)
                    for (int j = j0h; j <= j1h; j++)
                    {
                        var k = new Vector2Int(i, j);
                        if (_chunks.ContainsKey(k)) continue;
                        var mi = new Vector2((i + 0.5f) * size, (j + 0.5f) * size);
                        // Afstand tot het midden van de chunk.
                        float afst = (mi - hier).sqrMagnitude;
                        if (afst >= best) continue;
                        best = afst;
                        if (_werk == null) _werk = new ChunkWerk();
                        _werk.K = k;
                    }
                // A new job starts at cell 0; with no candidate, _werk stays null.
                if (best < float.MaxValue) _werk.Cel = 0;
                else _werk = null;
            }

            if (_werk != null)
            {
                long m0 = Meet ? Stopwatch.GetTimestamp() : 0L;
                // WerkAan returns true once the chunk is complete; otherwise work resumes next
                // frame.
                if (WerkAan(_werk, ChunkBudgetMs))
                {
                    _chunks[_werk.K] = MaakChunk(_werk);
                    if (Meet) _chunksGebouwd++;
                    _werk = null;
                }
                if (Meet) _chunkMs += (Stopwatch.GetTimestamp() - m0) * 1000d / Stopwatch.Frequency;
            }

            // Chunks buiten het blijfbereik (plus één chunk marge) weghalen.
            _weg.Clear();
            // If the keep range covers chunks −2..2, chunk −3 stays and −4 is removed.
            foreach (var k in _chunks.Keys)
                if (k.x < j0w - 1 || k.x > j1w + 1 || k.y < j0h - 1 || k.y > j1h + 1) _weg.Add(k);
            foreach (var k in _weg) { VerwijderChunk(_chunks[k]); _chunks.Remove(k); }
        }

        // ─── Invoer ───
        void Invoer()
        {
            // Touch input is handled first; when it takes the frame, the mouse is ignored.
            if (AanraakInvoer()) return;
            // Muis (en touch, die Input ook als muis geeft). OnGUI heeft andere
            // coördinaten dan Input: daar is y van boven af.
            Vector2 m = Input.mousePosition;                            // schermpixels, (0,0) links-onder
            // OnGUI rectangles count y from the top, so y is flipped.
            Vector2 rg = new Vector2(m.x, Screen.height - m.y);         // rechthoek-coördinaten, (0,0) links-boven
            RechtsSlepen(m);
            // Clicks count only while Beeld was set within the last two frames.
            if (Input.GetMouseButtonDown(0) && InBeeld)
            {
                // Alleen als de klik van deze wereld is. Valt hij op de kaart of op een paneel
                // van de host, dan hoort hij daar en mag je niet wegteleporteren.
                if (Klikbaar.Contains(rg) && GUIUtility.hotControl == 0 && !OpEigenGui(rg))
                {
                    var ray = _cam.ScreenPointToRay(new Vector3(m.x, m.y, 0f));
                    // Eerst live doelen, dan zaken; anders lopen naar het aangeklikte punt.
                    if (!KiesLiveOp(ray) && !KiesZaakOp(ray) && OpVlak(ray, 0f, out var pos, out _)) GaNaar(pos);
                }
            }

            // Scrollen = in- en uitzoomen, niet waar iets anders het beeld bedekt.
            float scroll = Input.mouseScrollDelta.y;
            // One notch of +1 multiplies zoom by e^−0.15 ≈ 0.86, clamped between 20 and MaxZoom.
            if (Mathf.Abs(scroll) > 0.01f && Klikbaar.Contains(rg) && !Bedekt.Contains(rg))
                _zoom = Mathf.Clamp(_zoom * Mathf.Exp(-scroll * 0.15f), 20f, StraatKwaliteit.MaxZoom);

            // E is ignored while a GUI control holds keyboard focus.
            if (Toetsen && GUIUtility.keyboardControl == 0 && Input.GetKeyDown(KeyCode.E)) Instappen();
        }

        // E: niet in een voertuig en je hebt er een: instappen. Anders weer uit.
        public void Instappen()
        {
            // Getting out stops the vehicle; getting in snaps the position onto the carriageway;
            // with no vehicle nothing changes.
            if (InVoertuig) { InVoertuig = false; _snelheid = 0f; }
            else if (!string.IsNullOrEmpty(Vervoer)) { InVoertuig = true; _pos = OpRijbaan(_pos); }
            else return;
            // An active route is replanned to the same target in the new mode.
            if (OpRoute) GaNaar(_doel);
        }

        // Te voet de loopsnelheid, in een voertuig de topsnelheid van dat voertuig.
        float Max => InVoertuig ? StraatVoertuigen.TopSnelheid(MijnSoort) * RitFactor : 7f;
    }
}
