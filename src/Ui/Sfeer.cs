/*
 * Loads atmosphere texts from JSON text assets under Resources/Sfeer on first use and serves them
 * to IMGUI drawing code: a menu subtitle, rotating loading lines, a multi-screen intro chosen by
 * background and city, and occasional whispers chosen by district and rank. Every text getter
 * calls Laad, which fills the static caches once, and each Regel picks Dutch or English at the
 * moment it is read. TekenIntro and TekenFluistering keep their progress in static fields between
 * calls and time it against Time.realtimeSinceStartup, so they only advance when called
 * repeatedly, as in an OnGUI loop. The vignette, grain and band textures are generated in code on
 * first use and cached in static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui {
    /// <summary>
    /// Atmosfeer: bestuursakte-intro, fluisteringen in de stad en loading-zinnen.
    /// Teksten staan los in Resources/Sfeer/*.json.
    /// </summary>
    public static partial class Sfeer {
        // ---------------------------------------------------------------- data
        [Serializable] public sealed class Regel {
            public string nl; public string en;
            /// <summary>
            /// Only the exact language code "nl" selects the Dutch text; every other language gets
            /// en, and either field is null when the JSON leaves it out.
            /// </summary>
            public string Tekst => Taal.Huidig == "nl" ? nl : en;
        }
        [Serializable] private sealed class Groep {
            /// <summary>
            /// sleutel has the form "wijk:&lt;code&gt;" or "rank:&lt;laag&gt;", matching the keys
            /// that KiesFluistering builds.
            /// </summary>
            public string sleutel; public Regel[] regels;
        }
        [Serializable] private sealed class Fluisterbestand {
            public Groep[] groepen;
        }
        [Serializable] private sealed class Variant {
            public Regel[] schermen;
        }
        [Serializable] private sealed class IntroAchtergrond {
            /// <summary>
            /// achtergrond is the key that AchtergrondCode resolves to; each variant is a complete
            /// screen sequence, and one variant is picked at random per intro.
            /// </summary>
            public string achtergrond; public Variant[] varianten;
        }
        [Serializable] private sealed class Introbestand {
            public IntroAchtergrond[] achtergronden;
        }
        [Serializable] private sealed class Menubestand {
            public Regel[] ondertitels;
            public Regel[] laadzinnen;
        }

        /// <summary>
        /// A null _fluister also means "not loaded yet", which is what Laad checks.
        /// </summary>
        private static Dictionary<string, Regel[]> _fluister;
        private static Dictionary<string, Variant[]> _intro;
        private static Menubestand _menu;
        /// <summary>
        /// A shuffled permutation of the laadzinnen indices, rebuilt whenever its length no longer
        /// matches the list.
        /// </summary>
        private static int[] _laadvolgorde;
        private static readonly System.Random Toeval = new System.Random();
        /// <summary>
        /// -1 means no subtitle has been chosen yet in this process.
        /// </summary>
        private static int _ondertitel = -1;
        /// <summary>
        /// Added to each intro screen's reading time, so one screen lasts Duur plus 2.3 seconds.
        /// </summary>
        private const float InVervagen = 1.3f, UitVervagen = 1.0f;   // sec per schermpje

        private static void Laad() {
            // Laad checks only _fluister, but all three caches are filled in the same call. If
            // ToDictionary throws on a duplicate or null key, _fluister stays null and loading is
            // retried on the next call.
            if (_fluister != null) return;
            // A missing file yields an empty dictionary. Groups without lines are dropped, so any
            // key that is present always has at least one line to pick from.
            _fluister = (LaadBestand<Fluisterbestand>("fluisteringen")?.groepen ?? Array.Empty<Groep>())
                .Where(g => g.regels != null && g.regels.Length > 0)
                .ToDictionary(g => g.sleutel, g => g.regels);
            _intro = (LaadBestand<Introbestand>("intro")?.achtergronden ?? Array.Empty<IntroAchtergrond>())
                .Where(d => d.varianten != null && d.varianten.Length > 0)
                .ToDictionary(d => d.achtergrond, d => d.varianten);
            // A missing menu file gives an empty Menubestand whose arrays are null; Ondertitel and
            // LaadZin fall back to a built-in sentence in that case.
            _menu = LaadBestand<Menubestand>("menu") ?? new Menubestand();
        }

        internal static T LaadBestand<T>(string naam) where T : class {
            var bestand = Resources.Load<TextAsset>("Sfeer/" + naam);
            // Unity's object truthiness: the check fails when no text asset exists at
            // Resources/Sfeer/<naam>.
            if (!bestand) return null;
            return JsonUtility.FromJson<T>(bestand.text);
        }

        /// <summary>Aantal teksten per bestand (fluisteringen, intro, rest) — voor logregel en tests.</summary>
        public static (int fluister, int intro, int overig) Aantallen() {
            Laad();
            // Counts individual lines. Intro screens are summed over every variant of every
            // background, and null screen arrays count as zero.
            return (_fluister.Values.Sum(r => r.Length),
                    _intro.Values.Sum(v => v.Sum(x => x.schermen?.Length ?? 0)),
                    (_menu.ondertitels?.Length ?? 0) + (_menu.laadzinnen?.Length ?? 0));
        }

        /// <summary>
        /// Lowercases with the invariant culture and keeps only letters, so "Port Quarter" and
        /// "port-quarter" both become "portquarter", and null becomes "".
        /// </summary>
        private static string Normaal(string s) =>
            new string((s ?? "").ToLowerInvariant().Where(char.IsLetter).ToArray());   // zonder spaties/streepjes

        // -------------------------------------------------------------- teksten

        /// <summary>De ondertitel op het menu. Willekeurig per sessie.</summary>
        public static string Ondertitel() {
            Laad();
            var r = _menu.ondertitels;
            if (r == null || r.Length == 0)
                return Taal.Huidig == "nl" ? "Iedereen begint ergens gewoon." : "Everyone starts out ordinary.";
            // The index is fixed for the rest of the process; ResetIntro does not clear it.
            if (_ondertitel < 0) _ondertitel = Toeval.Next(r.Length);   // één keer per sessie
            return r[_ondertitel % r.Length].Tekst;
        }

        /// <summary>Een loading-zin: roteert (gemengd) zolang je wacht — elke <paramref name="seconden"/> een andere.</summary>
        public static string LaadZin(float seconden = 7f) {
            Laad();
            var r = _menu.laadzinnen;
            if (r == null || r.Length == 0)
                return Taal.Huidig == "nl" ? "Contant geld heeft geen geheugen. Mensen wel." : "Cash has no memory. People do.";
            // The length check also builds the order on the first call. The order then stays
            // fixed, so the lines come back in the same shuffled sequence on every loop.
            if (_laadvolgorde == null || _laadvolgorde.Length != r.Length)
                _laadvolgorde = Enumerable.Range(0, r.Length).OrderBy(_ => Toeval.Next()).ToArray();
            // The slot changes every seconden seconds, clamped to at least 1. With 7 s at realtime
            // 30 s: 30/7 = 4.28, giving slot 4 modulo the line count.
            int i = (int)(Time.realtimeSinceStartup / Mathf.Max(1f, seconden)) % r.Length;
            return r[_laadvolgorde[i]].Tekst;
        }

        // ---------------------------------------------------------- intro (bestuursakte)

        /// <summary>Vorige sessie (resetten als je een nieuwe wereld start).</summary>
        public static void ResetIntro() { _introSleutel = null; _introKlaar = false; }

        /// <summary>
        /// De echte naam van zo'n achtergrond (“ex_militair”) uit wat er bij je karakter staat
        /// (“Ex-Military”). Onbekend → “vrij” (het aansprekende alternatief).
        /// </summary>
        private static string AchtergrondCode(string achtergrond) {
            // This first matches against the intro keys by normalized form, so "Ex Militair" finds
            // the key "ex_militair" directly.
            string n = Normaal(achtergrond);
            foreach (string code in _intro.Keys)
                if (Normaal(code) == n) return code;
            // These aliases map normalized English names to keys. For example, "Street Fighter"
            // becomes "streetfighter" and then "straatvechter", which is used only if the intro
            // file contains that key; otherwise the result is "vrij".
            var alias = new Dictionary<string, string> {
                ["streetfighter"] = "straatvechter", ["smoothtalker"] = "gladde_prater",
                ["chemistrystudent"] = "scheikundestudent", ["dockworker"] = "havenwerker",
                ["pettythief"] = "kruimeldief", ["accountant"] = "boekhouder",
                ["exmilitair"] = "ex_militair", ["exsoldier"] = "ex_militair",
                ["borderrunner"] = "grenscourier", ["clubpromoter"] = "clubpromotor",
            };
            return alias.TryGetValue(n, out string c) && _intro.ContainsKey(c) ? c : "vrij";
        }

        private static string _introSleutel;
        private static Regel[] _schermen;
        private static int _scherm;
        private static float _schermStart;
        private static bool _introKlaar;

        /// <summary>
        /// Reading time grows with the space-separated word count. Ten words give 2.6 + 3.0 = 5.6
        /// s, or 7.9 s on screen once the fades are added.
        /// </summary>
        private static float Duur(string tekst) =>
            2.6f + 0.3f * (tekst ?? "").Split(' ').Length;   // ~4 sec per korte zin

        /// <summary>
        /// De bestuursakte-intro: één scherm na het andere, elk met een zachte fade en de
        /// naam van de stad. Rechtsonderaan (of met Esc) sla je het over; een klik elders
        /// gaat meteen naar het volgende scherm.
        /// </summary>
        public static bool TekenIntro(float breedte, string achtergrond, string stad, Action klaar) {
            // Returns true while the intro is still showing and false once it has finished or been
            // skipped. Callers can use the return value to decide whether to draw anything else.
            Laad();
            string sleutel = achtergrond + "|" + stad;
            // Any change in background or city restarts the intro with a freshly chosen random
            // variant, starting at screen 0.
            if (sleutel != _introSleutel) {
                _introSleutel = sleutel; _introKlaar = false;
                _intro.TryGetValue(AchtergrondCode(achtergrond), out var v);
                // If the resolved code has no variants, "vrij" is tried. If that is also missing,
                // _schermen stays null and the next line ends the intro at once.
                if (v == null || v.Length == 0) _intro.TryGetValue("vrij", out v);
                _schermen = v != null && v.Length > 0 ? v[Toeval.Next(v.Length)].schermen : null;
                _scherm = 0; _schermStart = Time.realtimeSinceStartup;
            }
            // After the end, this keeps returning false without calling klaar again, until the key
            // changes or ResetIntro runs.
            if (_introKlaar) return false;
            if (_schermen == null || _schermen.Length == 0) return Einde(klaar);

            float b = Stijl.Basishoogte;
            Stijl.Vlak(new Rect(0, 0, breedte, b), new Color(0.055f, 0.047f, 0.039f));
            // Passing true draws the vignette even when the player has turned it off.
            TekenVignet(true);

            string tekst = _schermen[_scherm].Tekst ?? "";
            string stadNaam = string.IsNullOrEmpty(stad) ? (Taal.Huidig == "nl" ? "de stad" : "the city") : stad;
            // The {stad} placeholder becomes the city name in gold rich text; an empty city falls
            // back to a generic "de stad" or "the city".
            tekst = tekst.Replace("{stad}", $"<color=#c9a24f>{stadNaam}</color>");
            float e = Time.realtimeSinceStartup - _schermStart;
            float totaal = Duur(tekst) + InVervagen + UitVervagen;
            // Alpha ramps up over the first 1.3 s and down over the last 1.0 s. With totaal 7.9:
            // at e = 0.65 it is 0.5, and at e = 7.4 it is (7.9 - 7.4)/1.0 = 0.5.
            float a = Mathf.Clamp01(e / InVervagen) * Mathf.Clamp01((totaal - e) / UitVervagen);
            // Smoothstep eases the linear fade, so 0.5 stays 0.5 while 0.25 becomes 0.156.
            a = a * a * (3 - 2 * a);
            var stijl = new GUIStyle(Stijl.Tekst) {
                fontSize = 22, alignment = TextAnchor.MiddleCenter, wordWrap = true };
            stijl.normal.textColor = Stijl.Wit;
            var oud = GUI.color; GUI.color = new Color(1, 1, 1, a);
            float wv = Mathf.Min(620f, breedte - 80);
            // The block is at most 620 px wide with 40 px side margins, and it rises 4 px into
            // place as it fades in.
            GUI.Label(new Rect((breedte - wv) / 2, b / 2f - 110 - 4 * (1 - a), wv, 220), tekst, stijl);
            GUI.color = oud;

            // voortgang (puntjes) + overslaan
            for (int i = 0; i < _schermen.Length; i++)
                Stijl.Vlak(new Rect(breedte / 2 - _schermen.Length * 7 + i * 14 + 4, b - 70, 5, 5),
                    new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, i == _scherm ? .8f : .2f));
            string overslaan = Taal.Huidig == "nl" ? "Overslaan ›" : "Skip ›";
            var overStijl = new GUIStyle(Stijl.Klein) { alignment = TextAnchor.MiddleRight, wordWrap = false };
            var knop = new Rect(breedte - 150, b - 50, 130, 30);
            // The skip button and an Escape KeyDown both end the whole intro and invoke klaar.
            if (GUI.Button(knop, overslaan, overStijl)
                || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape))
                return Einde(klaar);

            bool tijdVoorbij = e >= totaal;
            // Clicks inside the skip button are excluded so they are not also counted as "next
            // screen". Use() consumes the click so other GUI code in the same pass does not react
            // to it.
            if (Event.current.type == EventType.MouseDown && !knop.Contains(Event.current.mousePosition))
                { Event.current.Use(); tijdVoorbij = true; }   // klik nog sneller naar de volgende
            if (tijdVoorbij) {
                // Each advance restarts the timer, so the next screen fades in from zero.
                // Advancing past the last screen ends the intro.
                _scherm++; _schermStart = Time.realtimeSinceStartup;
                if (_scherm >= _schermen.Length) return Einde(klaar);
            }
            return true;
        }

        /// <summary>
        /// This is the single place where the intro is marked done and klaar is invoked. It returns
        /// false so callers can return its result directly.
        /// </summary>
        private static bool Einde(Action klaar) {
            _introKlaar = true;
            klaar?.Invoke();
            return false;
        }

        // ------------------------------------------------------- fluisteringen

        private static string WijkCode(string specialiteit) {
            string n = Normaal(specialiteit);
            // English names go through Wijknamen first. Otherwise, keys of the form "wijk:<code>"
            // are matched by normalized code, and the fallback is "woonwijk". For example, "Port
            // Quarter" becomes "havenkwartier". The returned code has no "wijk:" prefix.
            if (Wijknamen.TryGetValue(n, out string c)) return c;
            foreach (string code in _fluister.Keys)
                if (code.StartsWith("wijk:") && Normaal(code.Substring(5)) == n) return code.Substring(5);
            return "woonwijk";
        }

        /// <summary>
        /// Ranks 1–5 map to laag, 6–11 to midden, 12–16 to hoog, and 17 and up to schaduw; zero and
        /// negative ranks also map to laag.
        /// </summary>
        private static string RankLaag(int rank) =>
            rank <= 5 ? "laag" : rank <= 11 ? "midden" : rank <= 16 ? "hoog" : "schaduw";

        /// <summary>
        /// Een regeltje uit de groep van je wijk ("wijk:" + code) of van je rang ("rank:" + laag),
        /// liefst een dat niet net al klonk; null als geen groep iets heeft.
        /// </summary>
        private static Regel KiesFluistering(Ik ik) {
            Laad();
            // The district and rank groups are pooled into one list, so each line has the same
            // chance whichever group it comes from. Missing groups contribute nothing.
            var kandidaten = new[] { "wijk:" + WijkCode(ik.specialiteit), "rank:" + RankLaag(ik.rank_nr) }
                .SelectMany(k => _fluister.TryGetValue(k, out Regel[] r) ? r : Array.Empty<Regel>()).ToList();
            if (kandidaten.Count == 0) return null;
            // The last few lines are skipped while another one is left.
            var vers = kandidaten.Where(r => !Recent.Contains(r)).ToList();
            if (vers.Count > 0) kandidaten = vers;
            var regel = kandidaten[Toeval.Next(kandidaten.Count)];
            Recent.Enqueue(regel);
            // Only the last 8 picks are remembered. Lines built from Gefluisterd never enter this
            // queue because only this method enqueues.
            if (Recent.Count > 8) Recent.Dequeue();
            return regel;
        }

        /// <summary>
        /// Keys are already in Normaal form, which is lowercase letters only, so lookups must use a
        /// normalized value.
        /// </summary>
        private static readonly Dictionary<string, string> Wijknamen = new Dictionary<string, string> {
            ["villadistrict"] = "villawijk", ["nightlifecentre"] = "uitgaanscentrum", ["nightlifecenter"] = "uitgaanscentrum",
            ["portquarter"] = "havenkwartier", ["industrialestate"] = "industrieterrein", ["financialdistrict"] = "financieel_district",
            ["workingclassdistrict"] = "volkswijk", ["universitydistrict"] = "universiteitswijk", ["tradingdistrict"] = "handelswijk",
            ["slum"] = "krottenwijk", ["redlightdistrict"] = "rosse_buurt", ["residentialarea"] = "woonwijk",
        };

        /// <summary>
        /// Een losse boodschap die de stad kan fluisteren; is hij gezet, dan krijgt hij de
        /// helft van de keren voorrang op een regeltje uit de fluisteringen.
        /// </summary>
        public static string Gefluisterd = "";
        /// <summary>
        /// -1 means no whisper has been scheduled yet; the first call then schedules one.
        /// </summary>
        private static float _fluisterStart = -1, _volgendeFluistering = -1;
        private static readonly Queue<Regel> Recent = new Queue<Regel>();
        private static string _fluisterTekst = "";
        private static Regel _fluistering;
        private static GUIStyle _fluisterStijl;
        /// <summary>
        /// These two fields cache which whisper and which language the display text was built for,
        /// so the text is rebuilt only when either one changes.
        /// </summary>
        private static object _fluisterVan;
        private static string _fluisterTaal;
        private static float _fluisterDuur;

        /// <summary>
        /// Tekent af en toe een fluistering in <paramref name="r"/>: zacht in- en uitvagend
        /// op een donkere band.
        /// </summary>
        public static void TekenFluistering(Rect r, Ik ik) {
            float nu = Time.realtimeSinceStartup;
            // The first whisper appears 6 s after the first call, so it comes sooner than the
            // later 25–60 s gaps.
            if (_volgendeFluistering < 0) _volgendeFluistering = nu + 6f;   // eerste keer vlug
            if (_fluistering == null && nu >= _volgendeFluistering) {
                // When Gefluisterd is set, a coin flip chooses it over the files, and it is used
                // as-is for both languages.
                _fluistering = !string.IsNullOrEmpty(Gefluisterd) && Toeval.NextDouble() < 0.5
                    ? new Regel { nl = Gefluisterd, en = Gefluisterd } : KiesFluistering(ik);
                _fluisterStart = nu;
                // If no line is available, the next attempt is 60 s later.
                if (_fluistering == null) _volgendeFluistering = nu + 60f;   // er was geen kandidaat: later opnieuw
            }
            if (_fluistering == null) return;
            if (!ReferenceEquals(_fluisterVan, _fluistering) || _fluisterTaal != Taal.Huidig) {
                _fluisterVan = _fluistering;
                _fluisterTaal = Taal.Huidig;
                string t = _fluistering.Tekst ?? "";
                _fluisterTekst = "… " + t;
                // The display length is 4 s plus 0.32 s per word, so ten words give 7.2 s. Because
                // splitting "" still yields one element, the shortest whisper lasts 4.32 s.
                _fluisterDuur = 4f + 0.32f * t.Split(' ').Length;   // tot ~17 sec, ~13 woorden
            }
            float duur = _fluisterDuur;
            float e = nu - _fluisterStart;
            // Once a whisper expires, the next one is scheduled 25 to 60 s later.
            if (e > duur) {
                _fluistering = null;
                _volgendeFluistering = nu + 25f + (float)(Toeval.NextDouble() * 35);   // half minuut tot ~1
                return;
            }
            // There is a 1.6 s fade at each end. Because the minimum duration is 4.32 s, full
            // opacity is always reached; with 7.2 s, e = 0.8 gives 0.5.
            float a = Mathf.Clamp01(e / 1.6f) * Mathf.Clamp01((duur - e) / 1.6f);
            a = a * a * (3 - 2 * a);
            var band = Band();
            var oud = GUI.color;
            // The band is drawn a little more transparent than the text, at 85% of its alpha.
            GUI.color = new Color(1, 1, 1, a * 0.85f);
            GUI.DrawTexture(r, band);
            if (_fluisterStijl == null) {   // eenmalig
                _fluisterStijl = new GUIStyle(Stijl.Klein) {
                    fontSize = 13, fontStyle = FontStyle.Italic, alignment = TextAnchor.MiddleCenter,
                    wordWrap = false, clipping = TextClipping.Clip, richText = false };
                _fluisterStijl.normal.textColor = Color.Lerp(Stijl.Grijs, Stijl.GoudLicht, .35f);
            }
            GUI.color = new Color(1, 1, 1, a);
            // The text rises 3 px as it fades in, inset 4 px from each side of r.
            GUI.Label(new Rect(r.x + 4, r.y + 1 - 3 * (1 - a), r.width - 8, r.height), _fluisterTekst, _fluisterStijl);
            GUI.color = oud;
        }

        // --- vignet + film-grain, sterkte van de grain via Mist. ---
        // Alle texturen hieronder worden eenmalig in code gemaakt: geen asset in de bundle.

        private const string VignetSleutel = "sfeer_vignet";

        /// <summary>Sterkte van de grain-lagen.</summary>
        public static float Mist = 0.5f;

        public static bool VignetAan {
            // PlayerPrefs is read only once, on the first get, and defaults to on. The setter
            // updates the cache and saves right away.
            get => _vignetAan ?? (_vignetAan = PlayerPrefs.GetInt(VignetSleutel, 1) == 1).Value;
            set { _vignetAan = value; PlayerPrefs.SetInt(VignetSleutel, value ? 1 : 0); PlayerPrefs.Save(); }
        }
        private static bool? _vignetAan;

        /// <summary>
        /// De donkere rand rond het beeld + een langzaam driftende laag van ogenschijnlijk
        /// willekeurige donkere/lichtere plekjes (film-grain). Uitschakelbaar via
        /// <see cref="VignetAan"/>, tenzij <paramref name="altijd"/>.
        /// </summary>
        public static void TekenVignet(bool altijd = false) {
            if (!altijd && !VignetAan) return;
            // Drawing happens only during Repaint, so Layout and input passes are skipped. With no
            // current event, outside OnGUI, it draws anyway.
            if (Event.current != null && Event.current.type != EventType.Repaint) return;
            var oud = GUI.matrix;
            var cOud = GUI.color;
            // Using the identity matrix keeps the overlay in raw screen pixels even if the caller
            // scaled GUI.matrix; both matrix and colour are restored at the end.
            GUI.matrix = Matrix4x4.identity;                 // volledige schermruimte, ongeacht schaal
            var scherm = new Rect(0, 0, Screen.width, Screen.height);
            var g = MistTextuur();
            float t = Time.realtimeSinceStartup;
            // Tiling follows screen height and aspect so grain size stays roughly constant. At
            // 1280×720, schaal is 2, and the first layer spans 1 tile vertically and about 1.78
            // horizontally.
            float schaal = Screen.height / 360f;
            float verhouding = (float)Screen.width / Mathf.Max(1, Screen.height);
            // Twee langzaam driftende grain-lagen tegen elkaar in, zodat er geen herhalend
            // patroon ontstaat.
            GUI.color = new Color(0.78f, 0.7f, 0.58f, 0.075f * Mist);
            GUI.DrawTextureWithTexCoords(scherm, g, new Rect(t * 0.006f, t * 0.002f, schaal * verhouding * 0.5f, schaal * 0.5f));
            GUI.color = new Color(0.55f, 0.5f, 0.42f, 0.06f * Mist);
            // The second layer drifts left while the first drifts right, starting from a different
            // offset and at a different tile size.
            GUI.DrawTextureWithTexCoords(scherm, g, new Rect(-t * 0.004f + 0.37f, t * 0.003f + 0.61f, schaal * verhouding * 0.8f, schaal * 0.8f));
            GUI.color = Color.white;
            // The vignette is drawn last at full white, so it darkens both grain layers too.
            GUI.DrawTexture(scherm, VignetTextuur());
            GUI.color = cOud;
            GUI.matrix = oud;
        }

        /// <summary>
        /// De donkere rand: transparant in het midden, naar de hoeken toe donkerder.
        /// </summary>
        private static Texture2D VignetTextuur() {
            // Unity's truthiness also regenerates the texture if it has been destroyed. DontSave
            // keeps it out of scene saving.
            if (_vignet) return _vignet;
            const int grootte = 256;
            _vignet = new Texture2D(grootte, grootte, TextureFormat.RGBA32, false) {
                wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.DontSave };
            var px = new Color32[grootte * grootte];
            for (int y = 0; y < grootte; y++)
                for (int x = 0; x < grootte; x++) {
                    float dx = (x + .5f) / grootte * 2 - 1, dy = (y + .5f) / grootte * 2 - 1;
                    // Horizontal distance is weighted by 0.85, which reaches slightly less far
                    // toward the sides. The top-edge midpoint gives 0.8, so InverseLerp gives 0.45
                    // and smoothstep gives about 0.43, for alpha ≈ 75. A corner gives ≈ 1.09, for
                    // alpha ≈ 175.
                    float afstand = Mathf.Sqrt(dx * dx * 0.85f + dy * dy) / 1.25f;
                    float donker = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.55f, 1.1f, afstand));
                    px[y * grootte + x] = new Color32(9, 7, 5, (byte)(donker * 175));
                }
            _vignet.SetPixels32(px); _vignet.Apply();
            return _vignet;
        }

        private static Texture2D _vignet;

        /// <summary>
        /// Waarde-ruis in lage resolutie: 3 lagen bij verschillende schaal, opgeteld — als
        /// film-grain alleen dan iets grover (een soort “matte” vlekken-effect), maar nog
        /// altijd ogenschijnlijk willekeurig in plaats van een patroon.
        /// </summary>
        private static Texture2D MistTextuur() {
            if (_mist) return _mist;
            const int grootte = 128;
            // A fixed seed makes the grain texture identical on every run.
            var rnd = new System.Random(1337);
            // Three value-noise octaves at 4, 8 and 16 cells, with weights summing to 1, keep
            // waarde within 0–1.
            var lagen = new[] { (cellen: 4, gewicht: 0.55f), (cellen: 8, gewicht: 0.28f), (cellen: 16, gewicht: 0.17f) }
                .Select(o => (o.cellen, o.gewicht, decks: MaakRuisLaag(o.cellen))).ToArray();
            // The local function shares rnd, so each grid continues the same random sequence in
            // the order of lagen.
            float[,] MaakRuisLaag(int cellen) {
                float[,] g = new float[cellen, cellen];
                for (int y = 0; y < cellen; y++) for (int x = 0; x < cellen; x++) g[y, x] = (float)rnd.NextDouble();
                return g;
            }
            _mist = new Texture2D(grootte, grootte, TextureFormat.RGBA32, false) {
                wrapMode = TextureWrapMode.Repeat, filterMode = FilterMode.Bilinear, hideFlags = HideFlags.DontSave };
            var px = new Color32[grootte * grootte];
            for (int py = 0; py < grootte; py++)
                for (int x = 0; x < grootte; x++) {
                    float waarde = 0;
                    foreach (var (cellen, gewicht, decks) in lagen) {
                        float u = x / (float)grootte * cellen, v = py / (float)grootte * cellen;
                        int ix = (int)u, iy = (int)v; float fx = u - ix, fy = v - iy;
                        // Smoothstepped fractions remove visible creases at cell borders before
                        // the bilinear blend.
                        fx = fx * fx * (3 - 2 * fx); fy = fy * fy * (3 - 2 * fy);   // soepele overgangen
                        // Wrapping neighbour indices with % cellen makes the texture tile
                        // seamlessly, which matches its Repeat wrap mode and the drifting UVs.
                        float a = Mathf.Lerp(decks[ix, iy], decks[(ix + 1) % cellen, iy], fx);
                        float b = Mathf.Lerp(decks[ix, (iy + 1) % cellen], decks[(ix + 1) % cellen, (iy + 1) % cellen], fx);
                        waarde += gewicht * Mathf.Lerp(a, b, fy);
                    }
                    // This raises contrast: sums below 0.35 become transparent and sums above 0.8
                    // become opaque. The pixels are white, so GUI.color supplies the tint when
                    // drawing.
                    float c = Mathf.SmoothStep(0, 1, Mathf.InverseLerp(0.35f, 0.8f, waarde));
                    px[py * grootte + x] = new Color32(255, 255, 255, (byte)(c * 255));
                }
            _mist.SetPixels32(px); _mist.Apply();
            return _mist;
        }

        private static Texture2D _mist;

        /// <summary>
        /// De donkere band achter de fluistering: naar links en rechts zacht uitlopend.
        /// </summary>
        private static Texture2D Band() {
            if (_band) return _band;
            _band = new Texture2D(128, 8, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear, hideFlags = HideFlags.DontSave };
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 128; x++) {
                    // hor peaks at 1 in the centre column and falls to near 0 at both ends;
                    // smoothstep softens the falloff.
                    float hor = 1 - Mathf.Abs((x + .5f) / 128 * 2 - 1);
                    float ver = 1 - Mathf.Abs((y + .5f) / 8 * 2 - 1);
                    // The rows run from half strength at the top and bottom edges to full strength
                    // in the middle, with a maximum alpha of 0.8.
                    _band.SetPixel(x, y, new Color(0.04f, 0.035f, 0.03f,
                        Mathf.SmoothStep(0, 1, hor) * Mathf.Lerp(.5f, 1, ver) * .8f));
                }
            _band.Apply();
            return _band;
        }

        private static Texture2D _band;
    }
}
