/*
 * Loads textures from Unity Resources under fixed folders, caches them by path, and draws them
 * with the immediate-mode GUI. Mapping methods turn game ids (business kinds, build phases, roles,
 * products, countries and continents) into file names. Laad turns those names into textures, and
 * the drawing methods take the resulting Texture2D. The texture cache, the menu list, the two
 * label styles and the gradient texture are static and built lazily on first use. They are shared
 * by every caller. The drawing methods call GUI, so they belong inside an OnGUI pass.
 */
namespace VeltaVan.Ui
{
    using UnityEngine;
    using System.Collections.Generic;

    public static class BeeldBank
    {
        /// <summary>
        /// Keyed by the full Resources path. A failed load is stored as null too, so TryGetValue
        /// then succeeds and a missing picture is not looked up again on later calls.
        /// </summary>
        private static readonly Dictionary<string, UnityEngine.Texture2D> Cache = new Dictionary<string, Texture2D>();
        /// <summary>
        /// Maps each country code to one or more world-picture names. A space-separated first
        /// element lets a country choose between several pictures.
        /// </summary>
        private static readonly Dictionary<string, string[]> Regio = Maak(
            ("sahel-landingsbaan", "ML NE TD BF MR SD DZ LY EG MA TN SN GM CV EH"),
            ("kaapstad-villa", "ZA NA BW LS SZ ZW ZM MW MZ AO"),
            ("mombasa-dhow", "KE TZ DJ ER ET SO MG KM SC MU UG RW BI YT RE"),
            ("jungle-lab", "CO EC PE BO VE GY SR GF"),
            ("favela-nacht", "BR AR UY CL PY FK"),
            ("mexico-grens", "MX GT HN SV NI BZ CR PA"),
            ("caribisch-strand", "AG AI AW BB BL BM BS CU CW DM DO GD JM KN KY LC MF MS PR SX TC TT VC VG VI MV"),
            ("dubai-penthouse", "AE QA BH KW SA OM JO LB IQ IR IL PS YE SY CY"),
            ("hongkong-haven", "HK MO CN TW JP KR KP SG MY TH VN KH LA PH ID BN TL MM"),
            ("oostblok-garage eu-oost-stad", "RU BY UA MD KZ KG TJ TM UZ AM AZ GE MN"),
            ("balkan-grens eu-zuid-dorp", "AL BA BG HR ME MK RS XK RO TR"),
            ("eu-west-stad eu-west-platteland eu-industrie", "NL BE LU"),
            ("eu-west-stad eu-zuid-kust eu-alpen eu-west-platteland", "FR MC"),
            ("eu-brits-stad eu-west-platteland eu-industrie", "GB IE IM JE GG"),
            ("eu-noord-kust", "NO SE FI DK FO AX SJ"),
            ("eu-noord-kust poolgebied", "IS"),
            ("eu-centraal-stad eu-centraal-platteland eu-industrie", "DE PL"),
            ("eu-centraal-stad eu-centraal-platteland", "CZ SK HU"),
            ("eu-alpen eu-centraal-stad", "AT CH LI SI"),
            ("eu-zuid-kust eu-zuid-dorp", "IT GR MT SM VA"),
            ("eu-iberisch eu-zuid-dorp", "ES PT AD GI"),
            ("eu-oost-stad eu-oost-platteland eu-centraal-stad", "EE LV LT"),
            ("na-stad na-woestijn na-zuid na-buitenwijk", "US"),
            ("na-noord na-stad", "CA PM"),
            ("poolgebied", "GL"),
            ("oc-stad oc-outback", "AU"),
            ("oc-eiland", "NZ")
        );
        /// <summary>
        /// Filled on the first call that needs a menu fallback, and kept afterwards even if the
        /// array is empty.
        /// </summary>
        private static Texture2D[] _menu;

        /// <summary>Een losse tekening, in cache gehouden.</summary>
        public static Texture2D Laad(string pad)
        {
            // An empty or null path returns null and is never put in the cache.
            if (string.IsNullOrEmpty(pad)) return null;
            // For example, a first call with "Beelden/Iconen/wiet" loads from Resources and stores
            // the result. The next call is served from the dictionary.
            if (!Cache.TryGetValue(pad, out var t)) Cache[pad] = t = Resources.Load<Texture2D>(pad);
            return t;
        }

        /// <summary>Een achtergrondbeeld.</summary>
        public static Texture2D Achtergrond(string id) => Laad("Beelden/Achtergronden/" + id);

        /// <summary>Een pictogram; de scooter staat op schijf als gestolen_scooter.</summary>
        public static Texture2D Icoon(string id) => !string.IsNullOrEmpty(id) ? Laad("Beelden/Iconen/" + (id == "scooter" ? "gestolen_scooter" : id)) : null;

        /// <summary>Het pictogram van een product; enkele producten delen de tekening van een ander.</summary>
        public static Texture2D Product(string id) => Icoon(id switch
        {
            "meth" => "amfetamine",
            "hasj" => "wiet",
            "precursoren" => "grondstoffen",
            _ => id
        });

        /// <summary>Het pand bij een zaak. Heeft de soort zelf geen tekening, dan valt het terug
        /// op een verwant pand.</summary>
        public static Texture2D Pand(string soort)
        {
            if (string.IsNullOrEmpty(soort)) return null;
            // First tries the drawing that related businesses share, for example "villa" gives
            // "woning".
            var t = Laad("Beelden/Panden/" + PandVanZaak(soort));
            // On a miss, the fallback is computed from the original kind, not from the shared
            // name. For example, "stashhuis" has no shared name, so it loads "stashhuis" first and
            // then "woning".
            return t != null ? t : Laad("Beelden/Panden/" + Terugval(soort));
        }

        /// <summary>Het verwante pand waarop een soort zonder eigen tekening terugvalt.</summary>
        public static string Terugval(string soort) => soort switch
        {
            "nagelstudio" => "kapper",
            "stashhuis" => "woning",
            "autohandel" => "garage",
            "wisselkantoor" => "nachtwinkel",
            "cryptomijn" or "transportbedrijf" => "bedrijfshal",
            "beveiligingsbedrijf" => "kantoor",
            "koelhuis" or "hangar" or "subwerf" => "loods",
            "voetbalclub" => "casino",
            "wietplantage" => "wietkwekerij",
            "junglelab" => "methlab",
            "ranch" or "bunker" or "landingsbaan" or "grenstunnel" => "schuur",
            "jachthaven" or "eiland" => "vakantiehuisje",
            "resort" => "hotel",
            _ => soort
        };

        /// <summary>Het beeld bij een fase zolang het werk loopt.</summary>
        public static Texture2D Bouw(string fase) => fase switch
        {
            "vergunning" or "perceel" or "verkennen" => Laad("Beelden/Bouw/perceel"),
            "fundering" or "vrijmaken" => Laad("Beelden/Bouw/fundering"),
            "ruwbouw" or "aanleg" => Laad("Beelden/Bouw/ruwbouw"),
            "afbouw" or "inrichten" => Laad("Beelden/Bouw/afbouw"),
            _ => null
        };

        /// <summary>Een plek in het veld.</summary>
        public static Texture2D Plek(string soort) => !string.IsNullOrEmpty(soort) ? Laad("Beelden/Plekken/" + soort) : null;

        /// <summary>De tekening van het pand bij een soort zaak; verwante zaken delen een tekening.</summary>
        public static string PandVanZaak(string soort) => soort switch
        {
            "bar" or "cafe" or "cocktailbar" or "zeemanskroeg" => "kroeg",
            "showbar" => "bordeel",
            "coffeeshop" or "dispensary" => "kroeg",
            "opslagbox" or "garagebox" => "garage",
            "studio" or "appartement" or "penthouse" => "appartementen",
            "villa" => "woning",
            _ => soort
        };

        /// <summary>Een beeld uit de nacht.</summary>
        public static Texture2D Nacht(string naam) => !string.IsNullOrEmpty(naam) ? Laad("Beelden/Nacht/" + naam) : null;

        /// <summary>
        /// Returns null for any kind without its own picture, so callers must handle null.
        /// "privejet" is the one kind whose file name differs: "bezit-jet".
        /// </summary>
        public static string BezitNaam(string soort) => soort switch
        {
            "advocaat" or "beveiliging" or "safehouse" or "villa" or "investering" or "penthouse" or "jacht" => "bezit-" + soort,
            "privejet" => "bezit-jet",
            _ => null
        };
        /// <summary>
        /// Several roles reuse another role's picture. For example, "officier" maps to the judge
        /// picture and "trust" to the letterbox picture.
        /// </summary>
        public static string ContactNaam(string rol) => rol switch
        {
            "bankier" or "douanier" or "rechter" or "stroman" or "brievenbus" => "netwerk-" + rol,
            "officier" => "netwerk-rechter",
            "firma" => "netwerk-stroman",
            "trust" => "netwerk-brievenbus",
            _ => null
        };
        /// <summary>
        /// Unknown products give null, and "amfetamine" shares the meth picture.
        /// </summary>
        public static string ProductNaam(string id) => id switch
        {
            "hasj" or "heroine" or "meth" or "wapens" or "wiet" or "xtc" => "product-" + id,
            "amfetamine" => "product-meth",
            _ => null
        };
        /// <summary>
        /// Unlike the other name mappers, this one never returns null. Anything unlisted gets the
        /// alley fight.
        /// </summary>
        public static string GevechtNaam(string soort) => soort switch
        {
            "pand" or "lading" => "gevecht-overval",
            "afrekening" => "gevecht-lijfwacht",
            _ => "gevecht-steeg"
        };

        /// <summary>
        /// Hoe hoog de kopstrook bij een gegeven breedte is: een vijfde van de breedte, met een
        /// lager plafond in de aanraakindeling.
        /// </summary>
        public static float KopHoogte(float breedte) =>
            Aanraak.Vol
            ? Mathf.Round(Mathf.Min(breedte * 0.2f, 72f))
            : Mathf.Round(Mathf.Clamp(breedte * 0.2f, 80f, Mathf.Min(150f, Stijl.Basishoogte * 0.2f)));

        /// <summary>Een strook beeld bovenaan het scherm. Geeft de y-coördinaat terug van de
        /// eerstvolgende regel; is er geen beeld, dan begint de inhoud gewoon bij ry.</summary>
        public static float Kopbeeld(float ry, float w, Texture2D beeld, string onderschrift = null)
        {
            // Without a picture no height is reserved, so the content simply starts at ry.
            if (beeld == null) return ry;
            // Leaves a 10-pixel margin on both sides. In the touch layout with w = 600, the height
            // is Min(120, 72) = 72, so the method returns ry + 82.
            var r = new Rect(10, ry, w - 20, KopHoogte(w));
            Sfeerbeeld(r, beeld, onderschrift);
            return ry + r.height + 10;
        }

        /// <summary>Tekent een beeld bijgesneden in een rechthoek, met een donker verloop onderaan,
        /// een rand en eventueel een onderschrift linksonder.</summary>
        public static void Sfeerbeeld(Rect r, Texture2D beeld, string onderschrift = null)
        {
            if (beeld == null) return;
            // Max(1, …) keeps a zero-height rectangle or texture from dividing by zero.
            var beeldRatio = r.width / Mathf.Max(1, r.height);
            var sprRatio = (float)beeld.width / Mathf.Max(1, beeld.height);
            var coords = new Rect(0, 0, 1, 1);
            // If the rectangle is relatively wider than the texture, a horizontal band of the
            // texture is shown. For a 600×120 rectangle (ratio 5) and a 1024×512 texture (ratio
            // 2), the band is 0.4 high.
            if (beeldRatio > sprRatio)
            {
                coords.height = sprRatio / beeldRatio;
                // The band is centred at 0.42 in texture coordinates rather than 0.5. In the
                // example, y = 0.42 − 0.2 = 0.22, so v runs from 0.22 to 0.62.
                coords.y = Mathf.Clamp01(0.42f - coords.height / 2f);
                coords.y = Mathf.Min(coords.y, 1f - coords.height);
            }
            else
            {
                // Otherwise a centred vertical strip is taken. A 300×300 rectangle on a ratio-2
                // texture gives width 0.5 and x = 0.25.
                coords.width = beeldRatio / sprRatio;
                coords.x = (1f - coords.width) / 2f;
            }
            var prev = GUI.color;
            // Dims and warms the picture slightly while keeping the caller's alpha. The colour is
            // restored right after the draw so later GUI calls are unaffected.
            GUI.color = new Color(0.86f, 0.84f, 0.8f, prev.a);
            GUI.DrawTextureWithTexCoords(r, beeld, coords);
            GUI.color = prev;
            // Drawn after the picture so it darkens the lower 65 percent, giving the caption a
            // dark background.
            VerloopOnder(r, 0.65f, 0.95f);
            Rand(r, Stijl.Rand);
            if (string.IsNullOrEmpty(onderschrift)) return;
            // The style is copied from Stijl.KleinRegel once, on the first captioned call. Later
            // changes to that style are not picked up.
            _onderschrift ??= new GUIStyle(Stijl.KleinRegel) { alignment = TextAnchor.LowerLeft };
            // The label area is inset 14 pixels on each side and 8 from the bottom, so lower-left
            // alignment puts the text just above the lower edge.
            GUI.Label(new Rect(r.x + 14, r.y, r.width - 28, r.height - 8),
                "<size=11><color=#c9a24f>" + onderschrift.ToUpperInvariant() + "</color></size>", _onderschrift);
        }

        private static Dictionary<string, string[]> Maak(params (string regio, string landen)[] lijst)
        {
            // Each country gets its own array from a separate Split call. If a code appeared in
            // two entries, the later entry would win.
            var d = new Dictionary<string, string[]>();
            foreach (var (regio, landen) in lijst)
                foreach (var land in landen.Split(' '))
                    d[land] = regio.Split(' ');
            return d;
        }

        /// <summary>De naam van het wereldbeeld bij een land, of anders bij een continent.</summary>
        public static string WereldNaam(string land, string continent, string streek = null)
        {
            // The choice is deterministic per region. For example, with no region "NL" hashes to
            // 78·31 + 76 = 2494, and 2494 % 3 = 1 picks "eu-west-platteland". Passing a region
            // lets different regions of one country get different pictures.
            if (!string.IsNullOrEmpty(land) && Regio.TryGetValue(land, out var namen))
                return namen[Hash(streek ?? land) % namen.Length];
            // Used when the country is empty or not in the table. An unknown continent gives null,
            // which sends Wereld to the menu pictures.
            return continent switch
            {
                "afrika" => "afrika-mijn",
                "zuid_amerika" => "favela-nacht",
                "azie" => "hongkong-haven",
                "oceanie" => "caribisch-strand",
                "europa" => "eu-centraal-stad",
                "noord_amerika" => "na-stad",
                _ => null
            };
        }

        /// <summary>
        /// Het wereldbeeld bij een land en continent; zonder passend beeld een menubeeld.
        /// </summary>
        public static Texture2D Wereld(string land, string continent, string streek = null)
        {
            var stad = WereldNaam(land, continent, streek);
            // A name that is found but whose file is missing returns null here. It does not fall
            // back to a menu picture.
            if (stad != null) return Laad("Beelden/Wereld/" + stad);
            // Loads every texture in the Menu folder once.
            if (_menu == null) _menu = Resources.LoadAll<Texture2D>("Menu");
            // A null country hashes to 0, so it always gets the first menu picture.
            return _menu.Length > 0 ? _menu[Mathf.Abs(Hash(land)) % _menu.Length] : null;
        }
        /// <summary>
        /// A base-31 polynomial over the characters, made absolute so it can serve as an index with
        /// %. Null counts as the empty string and gives 0.
        /// </summary>
        private static int Hash(string s) { var h = 0; foreach (var c in s ?? "") h = h * 31 + c; return Mathf.Abs(h); }

        /// <summary>
        /// Scales only the alpha by alfa and restores the colour before drawing the frame, so the
        /// frame stays fully opaque. Without a picture, only the frame is drawn. ScaleAndCrop fills
        /// the rectangle and crops the centre.
        /// </summary>
        public static void Teken(Rect r, Texture2D beeld, bool goud = false, float alfa = 1f)
        {
            var prev = UnityEngine.GUI.color;
            UnityEngine.GUI.color = new Color(prev.r, prev.g, prev.b, prev.a * alfa);
            if (beeld != null) UnityEngine.GUI.DrawTexture(r, beeld, ScaleMode.ScaleAndCrop);
            UnityEngine.GUI.color = prev;
            Rand(r, goud ? Stijl.Goud : Stijl.Rand, goud ? 2 : 1);
        }

        /// <summary>Een dunne of dikke rand langs een rechthoek.</summary>
        public static void Rand(Rect r, Color kleur, float dik = 1)
        {
            // Draws four strips inside the rectangle's edges, so the frame never extends outside
            // r. The strips overlap at the corners.
            Stijl.Vlak(new Rect(r.x, r.y, r.width, dik), kleur);
            Stijl.Vlak(new Rect(r.x, r.yMax - dik, r.width, dik), kleur);
            Stijl.Vlak(new Rect(r.x, r.y, dik, r.height), kleur);
            Stijl.Vlak(new Rect(r.xMax - dik, r.y, dik, r.height), kleur);
        }

        /// <summary>
        /// Created on first use and reused for every later call.
        /// </summary>
        private static GUIStyle _onderschrift, _letter;
        private static Texture2D _verloop;

        /// <summary>Een donker verloop over het onderste deel van een rechthoek: onderaan het
        /// donkerst, naar boven toe doorzichtig.</summary>
        public static void VerloopOnder(Rect r, float deel = 0.6f, float sterkte = 0.85f)
        {
            if (_verloop == null)
            {
                // A 1×64 texture built once; DontSave keeps it out of saved scenes.
                _verloop = new Texture2D(1, 64, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, hideFlags = HideFlags.DontSave };
                for (int i = 0; i < 64; i++)
                {
                    // Row 0 (the bottom when drawn) gets alpha 1 and row 63 gets 0. At row 32, a ≈
                    // 0.49 gives alpha ≈ 0.24, so the darkness falls off quickly upward.
                    var a = 1f - i / 63f; var g = a * a; // kwadratisch uitlopend
                    _verloop.SetPixel(0, i, new Color(0.03f, 0.025f, 0.02f, g));
                }
                _verloop.Apply();
            }
            // The gradient covers the given fraction of the height, anchored at the bottom. A
            // 120-pixel rectangle with deel 0.65 gets a 78-pixel band.
            var h = r.height * deel;
            var prev = UnityEngine.GUI.color;
            // Replaces the GUI colour instead of multiplying it, so sterkte alone sets the
            // overlay's opacity.
            UnityEngine.GUI.color = new Color(1, 1, 1, sterkte);
            UnityEngine.GUI.DrawTexture(new Rect(r.x, r.yMax - h, r.width, h), _verloop, ScaleMode.StretchToFill);
            UnityEngine.GUI.color = prev;
        }

        /// <summary>Als een portret ontbreekt: een donker vak met de initiaal.</summary>
        public static void TekenOfLetter(Rect r, Texture2D beeld, string naam, bool goud = false)
        {
            // With a picture, this behaves exactly like Teken at full alpha.
            if (beeld != null) { Teken(r, beeld, goud); return; }
            Stijl.Vlak(r, new Color(0.07f, 0.06f, 0.05f, 1f));
            Rand(r, goud ? Stijl.Goud : Stijl.Rand, goud ? 2 : 1);
            if (string.IsNullOrEmpty(naam)) return;
            _letter ??= new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold, font = Resources.Load<Font>("Lettertypen/Cinzel") };
            _letter.normal.textColor = new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.8f);
            // The font size is half the smaller side, kept between 9 and 40. A 48×64 box gives 24,
            // and 100×100 is capped at 40.
            _letter.fontSize = Mathf.Clamp(Mathf.RoundToInt(Mathf.Min(r.width, r.height) * 0.5f), 9, 40);
            // Only the first character is shown, in upper case.
            GUI.Label(r, char.ToUpperInvariant(naam[0]).ToString(), _letter);
        }
    }
}
