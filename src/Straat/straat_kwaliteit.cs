using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Straat
{
    /// <summary>Hoe zuinig de wereld met rekenkracht omspringt.
    ///
    /// Laag is niet "lelijker"; het is dezelfde straat met minder werk:
    /// korter zicht, minder drukte op straat en minder gloedpunten.
    /// Wie een sterker apparaat heeft, ziet alles. De keuze blijft per toestel
    /// te zetten (Zet).</summary>
    public static class StraatKwaliteit
    {
        public enum Niveau { Laag, Midden, Hoog }
        static bool _gekozen;
        static Niveau _huidig = Niveau.Hoog;
        public static Niveau Huidig { get { Kies(); return _huidig; } }

        /// <summary>Uitslag van de auto-ronde op proef; los van het toestel zelf,
        /// zodat de grens ook op een PC getest kan worden.</summary>
        public static Niveau Standaard(bool mobiel, int geheugenMb, int kernen)
        {
            // Desktops always get Hoog, whatever their memory or core count.
            if (!mobiel) return Niveau.Hoog;
            // The && pairs bind before the ||. A reading of 0 counts as unknown and is ignored.
            // Example: 3000 MB gives Laag, and so do 4 cores. 6000 MB with 8 cores gives Midden.
            if (geheugenMb > 0 && geheugenMb < 3500 || kernen > 0 && kernen <= 4)
                return Niveau.Laag;
            return Niveau.Midden;
        }

        /// <summary>
        /// Runs once per session. Reading Huidig calls this, so the first read does the choosing.
        /// </summary>
        public static void Kies()
        {
            if (_gekozen) return;
            // Set before choosing, so a later call or a Zet made earlier is never overwritten.
            _gekozen = true;
            // Order of precedence: "-kwaliteit <naam>" on the command line, then the stored
            // choice, then the device's own result.
            var args = Environment.GetCommandLineArgs();
            // -touch: de mobiele uitslag ook op het bureau, voor de test.
            int midden = Array.IndexOf(args, "-kwaliteit");
            // "-touch" only changes whether the device counts as mobile. It does not pick a tier
            // by itself.
            bool mobiel = Application.isMobilePlatform
                       || Array.IndexOf(args, "-touch") >= 0;
            // Needs a word after "-kwaliteit". The match ignores case, so "laag" and "LAAG" both
            // work. A word that doesn't parse falls through to the stored choice.
            if (midden >= 0 && midden + 1 < args.Length
                && Enum.TryParse(args[midden + 1], true, out Niveau gekozen))
                _huidig = gekozen;
            else if (PlayerPrefs.HasKey("straat_kwaliteit"))
                _huidig = (Niveau)Mathf.Clamp(PlayerPrefs.GetInt("straat_kwaliteit"), 0, 2);
            else // anders kiest het apparaat zelf
                _huidig = Standaard(mobiel, SystemInfo.systemMemorySize,
                                    SystemInfo.processorCount);
            // Pas gets the same mobile flag as the choice, so "-touch" also gives the capped
            // settings.
            Pas(mobiel);
            Debug.Log($"[Straat kwaliteit] {_huidig} ({SystemInfo.systemMemorySize} MB, "
                      + $"{SystemInfo.processorCount} kernen, "
                      + $"{SystemInfo.graphicsDeviceName}); beeldjes {Application.targetFrameRate}, "
                      + $"zicht {Zicht} m");
        }

        /// <summary>
        /// A manual choice is stored and stops any later automatic choice. Here mobile comes only
        /// from the platform, never from "-touch".
        /// </summary>
        public static void Zet(Niveau n)
        {
            _gekozen = true;
            _huidig = n;
            PlayerPrefs.SetInt("straat_kwaliteit", (int)n);
            Pas(Application.isMobilePlatform);
        }

        /// <summary>
        /// Only desktop on Hoog lets the device pick the frame rate. Every other case turns off
        /// vsync, anti-aliasing and shadows and caps the rate: Laag at 30, Midden and mobile Hoog
        /// at 60.
        /// </summary>
        static void Pas(bool mobiel)
        {
            if (_huidig == Niveau.Hoog && !mobiel)
            {
                // This branch returns before the settings below, so it leaves vsync, anti-aliasing
                // and shadows as they were.
                Application.targetFrameRate = -1; // laat het apparaat kiezen
                return;
            }
            QualitySettings.vSyncCount = 0;
            QualitySettings.antiAliasing = 0;
            QualitySettings.shadows = ShadowQuality.Disable;
            Application.targetFrameRate = _huidig == Niveau.Laag ? 30 : 60;
        }

        /// <summary>Tot hoe ver de straten opgebouwd en getekend worden, in meters.</summary>
        public static float Zicht => Huidig switch
        {
            Niveau.Laag => 900, Niveau.Midden => 1500, _ => 2500,
        };

        /// <summary>Hoeveel gloedpunten in de straat aangaan.</summary>
        public static int Gloedpunten(int n) => Huidig switch
        {
            Niveau.Laag => Mathf.Max(6, n / 2),
            Niveau.Midden => Mathf.Max(8, n * 2 / 3),
            _ => n,
        };

        /// <summary>Of de kleine gloedpunten aangaan; op Laag niet.</summary>
        public static bool KleineGloed => Huidig != Niveau.Laag;

        /// <summary>Voetgangers en restaurantgasten daarbij, als getal.</summary>
        public static float Drukte => Huidig switch
        {
            Niveau.Laag => 0.45f, Niveau.Midden => 0.7f, _ => 1.0f,
        };

        /// <summary>Hoe ruim de camera uit mag; wie dichterbij moet om iets te zien,
        /// moet ook dichterbij om het te halen.</summary>
        public static float MaxZoom => Huidig switch
        {
            Niveau.Laag => 150, Niveau.Midden => 210, _ => 260,
        };

        /// <summary>Hoeveel meter er tussen de ramen op een gevel zit.</summary>
        public static float RaamAfstand => Huidig switch
        {
            Niveau.Laag => 4.6f, Niveau.Midden => 3.9f, _ => 3.2f,
        };

        /// <summary>Schaal van de resolutie; alleen Laag tekent kleiner.</summary>
        public static float Resolutie => Huidig != Niveau.Laag ? 1f : 0.75f;
    }

    /// <summary>
    /// Short field names are kept as they stand, because JSON is mapped onto them by name.
    /// </summary>
    [Serializable]
    public sealed class LiveFiguur
    {
        public string id; public double x, y; public int r;
        public string v; public string n; public int c, k, p;
    }
    [Serializable]
    public sealed class LiveBericht
    {
        public string ik; public float interval;
        public LiveFiguur[] zet; public string[] weg; public double[] stip;
        public int s; public int seq; public bool vol;
        public int sa;
    }
    [Serializable]
    public sealed class LiveMelding
    {
        public double x, y; public float r; public int seq; public string v = "";
    }
    /// <summary>Het kaartje bij een figuur op straat: wie het is, en wat je met
    /// hem kunt.</summary>
    [Serializable]
    public sealed class LiveInfo
    {
        public string id;
        public string naam;       // "" bij een vreemde
        public string rank_naam;
        public string clan, voertuig;
        public bool anoniem, clan_ik, vriend, dichtbij;
        public int rank;
        public string[] acties;   // de knoppen op het kaartje
    }

    /// <summary>Een buurtbewoner in de wijk: wie het is, van welke soort en familie,
    /// met welke status, en of hij hier is.</summary>
    [Serializable]
    public sealed class StraatNpc
    {
        public string id, naam, soort, soort_naam, familie, status, status_naam;
        public float x, y;
        public bool hier;
    }
    [Serializable]
    public sealed class StraatNpcs { public string wijk; public StraatNpc[] npcs; }

    /// <summary>Een losse groep criminelen in de wijk: hoeveel man, hoe dreigend,
    /// of ze gewapend zijn en of ze je met rust laten.</summary>
    [Serializable]
    public sealed class StraatBende
    {
        public string id, soort, soort_naam, dreiging_naam;
        public int leden, dreiging;
        public bool gewapend, rust;
        public float x, y;
    }

    /// <summary>Het bendebericht waar je voor stilstaat, met de keuzes en de tijd
    /// die je hebt om te kiezen.</summary>
    [Serializable]
    public sealed class BendeOntmoeting
    {
        public string groep, soort, tekst;
        public int bedrag, kans_weg, seconden;
        public BendeKeuze[] keuzes;
        public bool Open => !string.IsNullOrEmpty(groep);
    }
    [Serializable]
    public sealed class BendeKeuze { public string id, tekst; }
    /// <summary>Antwoord van de server op een keuze bij een bende.</summary>
    [Serializable]
    public sealed class BendeAntwoord { public string melding; public BendeOntmoeting ontmoeting; public bool gelukt; }

    [Serializable]
    public sealed class StraatBendeLijst
    {
        public string wijk, naam, regel, uitleg;
        public int rivaliteit, niveau, aantal;
        public StraatBende[] groepen;
        public BendeOntmoeting ontmoeting;
    }
    [Serializable]
    public sealed class BerovenInvoer { public bool openlijk; }
    [Serializable]
    public sealed class LiveUitslag { public string melding; }

    /// <summary>Een speler om je heen zoals de server hem meldt, met de stand
    /// waar zijn stip tussen twee rondes heen glijdt.</summary>
    public sealed class LiveSpeler
    {
        public string Id;
        public string Naam = "", Voertuig = "";
        public bool Clan, Vriend;
        // Pos en Hoek zijn wat je leest; de rest is wat de server al gezegd heeft
        // en waar de stip heen glijdt tussen twee rondes.
        public bool Onbekend => string.IsNullOrEmpty(Naam);
        public UnityEngine.Vector2 Pos, Van, Doel;
        public float Hoek, DoelHoek, LoopFase;
        public float T = 1;
        public bool Loopt;
    }

    /// <summary>Wie er om je heen loopt, volgens de server — zonder ze echt te
    /// spawnen. De server is gezaghebbend; wij glijden ertussen.</summary>
    public sealed class LiveFiguren
    {
        public readonly Dictionary<string, LiveSpeler> Spelers = new Dictionary<string, LiveSpeler>();
        public double[] Stippen = Array.Empty<double>();
        public string Ik = "";
        public float Interval = 1f;
        public const float Sprong = 80f;  // meer dan dit = niet lopen maar een lift

        public void Wis() { Spelers.Clear(); Stippen = Array.Empty<double>(); }

        /// <summary>
        /// Applies one server message. meters turns server x/y into local metres. Entries without
        /// an id are skipped.
        /// </summary>
        public void Toepassen(LiveBericht m, Func<double, double, UnityEngine.Vector2> meters)
        {
            if (m == null) return;
            if (!string.IsNullOrEmpty(m.ik)) Ik = m.ik;
            // An interval of 0.05 s or less is ignored, and the last good value is kept.
            if (m.interval > 0.05f) Interval = m.interval;
            // A full message ("vol") is the whole list. Anyone not in zet is dropped before the
            // entries are applied.
            if (m.vol)
            {
                var houden = new HashSet<string>();
                foreach (var f in m.zet ?? Array.Empty<LiveFiguur>()) houden.Add(f.id);
                // Iterates over a copy of the keys, because removing from the dictionary during
                // enumeration would throw.
                foreach (var id in new List<string>(Spelers.Keys))
                    if (!houden.Contains(id)) Spelers.Remove(id);
            }
            foreach (var f in m.zet ?? Array.Empty<LiveFiguur>())
            {
                if (string.IsNullOrEmpty(f.id)) continue;
                var doel = meters(f.x, f.y);
                if (!Spelers.TryGetValue(f.id, out var s))
                {
                    // A new entry is only created when p is not 0. An existing entry is updated
                    // whatever its p.
                    if (f.p == 0) continue; // een onbekende stip is geen speler
                    s = new LiveSpeler { Id = f.id, Pos = doel, Van = doel, Doel = doel,
                                         Hoek = f.r, DoelHoek = f.r };
                    Spelers[f.id] = s;
                }
                // Compared against where the dot is drawn now, not against the last target.
                var sprong = doel - s.Pos;
                // More than Sprong (80 m) from the drawn position snaps straight there. A smaller
                // step restarts the glide from the current spot, so no visible jump.
                if (sprong.magnitude > Sprong)
                { s.Van = s.Pos = doel; s.T = 1; }      // nieuw of beamd: direct
                else { s.Van = s.Pos; s.T = 0; }        // anders glijden vanaf waar je hem zag
                s.Doel = doel;
                s.DoelHoek = f.r;
                s.Voertuig = f.v ?? "";
                // Name and the clan/friend flags only change when p is 1. Otherwise the earlier
                // values stay.
                if (f.p == 1)
                {
                    s.Naam = f.n ?? ""; s.Clan = f.c == 1; s.Vriend = f.k == 1;
                }
            }
            // Removals run after the updates, so an id in both zet and weg ends up gone.
            foreach (var id in m.weg ?? Array.Empty<string>()) Spelers.Remove(id);
            // The dots are only replaced when s is 1. Otherwise the previous array stays.
            if (m.s == 1) Stippen = m.stip ?? Array.Empty<double>();
        }

        /// <summary>Tussen twee rondes *tweenen*, niet bevriezen: de stip glijdt van
        /// waar je hem zag naar het doel in precies de tijd tot de volgende ronde.
        /// Loopt je buur, dan kijkt hij de kant uit waar hij loopt.</summary>
        public void Stap(float dt)
        {
            // Call every frame. dt is in seconds.
            foreach (var s in Spelers.Values)
            {
                var was = s.Pos;
                // T runs from 0 to 1 over one Interval. Interval is floored at 0.1 s so T can't
                // overshoot wildly. Example: Interval 1 s and dt 0.02 s take 50 frames to arrive.
                s.T = UnityEngine.Mathf.Min(1, s.T + dt / UnityEngine.Mathf.Max(0.1f, Interval));
                s.Pos = UnityEngine.Vector2.Lerp(s.Van, s.Doel, s.T);
                var beweging = s.Pos - was;
                // Any movement above 1 mm per frame counts as walking.
                s.Loopt = beweging.sqrMagnitude > 0.000001f;
                // 57.29578 converts radians to degrees. A walker faces his direction of travel;
                // someone standing still turns to the server's heading.
                float dan = s.Loopt ? UnityEngine.Mathf.Atan2(beweging.y, beweging.x) * 57.29578f
                                    : s.DoelHoek;
                // Turns at most 540 degrees per second, so a reversal takes about a third of a
                // second.
                s.Hoek = UnityEngine.Mathf.MoveTowardsAngle(s.Hoek, dan, 540 * dt);
                // The phase advances with speed in m/s divided by 0.9. The dt > 0 check guards the
                // division.
                if (s.Loopt && dt > 0)
                    s.LoopFase += dt * UnityEngine.Mathf.PI
                               * (beweging.magnitude / dt) / 0.9f;
            }
        }
    }

    /// <summary>De woorden bij de figuren op straat, in het Nederlands en het Engels.</summary>
    public static class LiveTekst
    {
        /// <summary>
        /// An unknown key returns the key itself, so a missing text shows up as its key and doesn't
        /// throw. Any language other than "nl" gets English.
        /// </summary>
        public static string T(string sleutel)
            => (Ui.Taal.Huidig == "nl" ? Nl : En).TryGetValue(sleutel, out var v) ? v : sleutel;
        /// <summary>
        /// A text without "{0}" simply ignores a.
        /// </summary>
        public static string T(string sleutel, object a)
            => string.Format(T(sleutel), a);

        static readonly Dictionary<string, string> Nl = new Dictionary<string, string>
        {
            // Het onbekende gezicht: niet te zien, niet te kennen —
            // alleen te horen en te voelen, nooit te lezen.
            ["onbekend"] = "Onbekend gezicht",
            ["onbekend_uitleg"] = "Niet van hier. Wie het is, weet je niet.",
            ["clanlid"] = "Clanlid", ["vriend"] = "Vriend", ["speler"] = "Speler", ["in_auto"] = "rijdt",
            ["beroven"] = "Beroven", ["vriendverzoek"] = "Vriendverzoek", ["crew"] = "Crew vormen",
            ["erheen"] = "Erheen",
            // Het kruisje van een kaartje. Hij zegt × in alle talen.
            ["sluiten"] = "×", ["te_ver"] = "Loop dichterbij om iets te doen.", ["laden"] = "…",
            // Buren en bendes in de wijk.
            ["praten"] = "Praten", ["zaken"] = "Zaken", ["ronselen"] = "Ronselen", ["wegjagen"] = "Wegjagen",
            ["niet_hier"] = "Alleen in de wijk waar je bent.",
            ["bende_leden"] = "{0} man", ["bende_gewapend"] = "gewapend", ["bende_rust"] = "laten je met rust",
            ["bende_hint"] = "Loop je langs, dan willen ze soms iets. Je kunt ook omlopen.",
            ["bende_tijd"] = "Nog {0} s, anders loop je door.",
            ["bende_k_betalen"] = "Betalen", ["bende_k_weglopen"] = "Doorlopen", ["bende_k_vechten"] = "Vechten",
        };
        static readonly Dictionary<string, string> En = new Dictionary<string, string>
        {
            ["onbekend"] = "Unknown face",
            ["onbekend_uitleg"] = "Not from around here. You don't know who it is.",
            ["clanlid"] = "Clan member", ["vriend"] = "Friend", ["speler"] = "Player", ["in_auto"] = "driving",
            ["beroven"] = "Rob", ["vriendverzoek"] = "Friend request", ["crew"] = "Form crew",
            ["erheen"] = "Go there",
            ["sluiten"] = "×", ["te_ver"] = "Walk closer to do something.", ["laden"] = "…",
            ["praten"] = "Talk", ["zaken"] = "Deal", ["ronselen"] = "Recruit", ["wegjagen"] = "Chase off",
            ["niet_hier"] = "Only in the district you're in.",
            ["bende_leden"] = "{0} men", ["bende_gewapend"] = "armed", ["bende_rust"] = "leaving you alone",
            ["bende_hint"] = "Walk past and they sometimes want something. You can also go around.",
            ["bende_tijd"] = "{0} s left, otherwise you keep walking.",
            ["bende_k_betalen"] = "Pay", ["bende_k_weglopen"] = "Keep walking", ["bende_k_vechten"] = "Fight",
        };
    }
}
