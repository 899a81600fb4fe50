/*
 * Holds serializable data for street spots, large spots, spot types with their jobs and variants,
 * and the environments of a city and its nearby places, plus the helpers that read them.
 * StraatPlekken is fetched per city through Pad and Haal, and its types are looked up by id to
 * decide whether a spot is empty or can be used. StraatRoute runs a multi-source A* search on an
 * integer grid, with caller-supplied step costs and estimate. StraatStadsbeeld turns a city type,
 * a size, a block's ligging and an integer h into deterministic layout choices such as street
 * strips, alleys, building heights, tower floors and density.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using VeltaVan.Ui;
using UnityEngine;

namespace VeltaVan.Straat
{
    [Serializable]
    public sealed class WijkOmgeving
    {
        public int p;
        public int zaad;
    }

    [Serializable]
    public sealed class StadOmgeving
    {
        public int omgeving;
        public Omgeving[] omgevingen;

        public Omgeving Basis
        {
            get { return Van(omgeving); }
        }

        /// <summary>
        /// A null district falls back to Basis; otherwise its p field is used as an index through
        /// Van(int), so an out-of-range p gives null rather than Basis.
        /// </summary>
        public Omgeving Van(WijkOmgeving w)
        {
            return w == null ? Basis : Van(w.p);
        }

        /// <summary>
        /// Returns null when the array is missing or i is outside 0..Length-1, so Basis is also
        /// null whenever omgeving is out of range.
        /// </summary>
        public Omgeving Van(int i)
        {
            if (omgevingen == null || i < 0 || i >= omgevingen.Length)
                return null;
            return omgevingen[i];
        }
    }

    /// Alle omgevingen rond de stad, en aan welk buurplaatsje elk hoort
    [Serializable]
    public sealed class BuurOmgeving
    {
        public string id;
        public int omgeving;
    }

    [Serializable]
    public sealed class BurenOmgeving
    {
        public Omgeving[] omgevingen;
        public BuurOmgeving[] plaatsen;

        /// <summary>
        /// Unlike StadOmgeving.Van, there is no fallback here: a null district, a missing array or
        /// an out-of-range p all give null.
        /// </summary>
        public Omgeving Van(WijkOmgeving w)
        {
            if (w == null || omgevingen == null || w.p < 0 || w.p >= omgevingen.Length)
                return null;
            return omgevingen[w.p];
        }

        public Omgeving BasisVan(string plaatsId)
        {
            if (plaatsen == null || omgevingen == null)
                return null;
            // The first entry with a matching id and a valid index wins; a matching entry with an
            // invalid index is skipped and the search goes on to later entries.
            foreach (var b in plaatsen)
                if (b.id == plaatsId && b.omgeving >= 0 && b.omgeving < omgevingen.Length)
                    return omgevingen[b.omgeving];
            return null;
        }
    }

    [Serializable]
    public sealed class StraatPlek
    {
        public string id;
        public string type;
        public string wijk;
        public float[] pos;
        public string zaak;
        public string naam;
        public int voorraad;
        public int max;
        public int terug;        // seconden
        public bool per_klus;
        public string[] op;
        public double lon;
        public double lat;
        public string groot;     // id van de GrotePlek
    }

    [Serializable]
    public sealed class GrotePlek
    {
        public string id;
        public string soort;
        public string soort_naam;
        public string naam;
        public string wijk;
        public float[] pos;
        public double lon;
        public double lat;
        public int[] cellen;
        public bool rand;
        public bool echt;
        public string kleur;

        public Color Kleur
        {
            get
            {
                // A null kleur falls back to a fixed hex value, and a string that does not parse
                // gives a fixed RGB colour instead.
                return ColorUtility.TryParseHtmlString("#" + (kleur ?? "c9a24f"), out var c)
                    ? c : new Color(0.79f, 0.64f, 0.31f);
            }
        }
    }

    [Serializable]
    public sealed class PlekKlus
    {
        public string id;
        public string naam;
        public int kost;
        public int schaal;
        public bool kan;
        public bool verleiding;
        public string reden;
        public bool kern;
        public PlekVariant[] varianten;

        /// bij werken met varianten geldt één ervan als genoeg bij 'kan'
        public bool KanIets
        {
            get
            {
                // With two or more variants the job counts as possible if any variant has kan set.
                // With zero or one variant only the job's own kan is used, so a single variant's
                // kan is ignored.
                return varianten != null && varianten.Length > 1
                    ? varianten.Any(v => v.kan) : kan;
            }
        }
    }

    [Serializable]
    public sealed class PlekVariant
    {
        public string id;
        public string naam;
        public int kost;
        public bool kan;
        public string reden;
    }

    [Serializable]
    public sealed class PlekType
    {
        public string id;
        public string naam;
        public string kleur;
        public bool zwaar;
        public int voorraad;
        public int aanvul_minuten;
        public PlekKlus[] klussen;
        public AfkoelActie[] afkoelen;

        public bool VoorMij
        {
            get
            {
                // True when some job is either allowed now or marked kern, or when there is at
                // least one afkoelen entry, so a type with only blocked non-kern jobs and no
                // afkoelen entries is false.
                return (klussen != null && klussen.Any(k => k.kan || k.kern))
                    || (afkoelen != null && afkoelen.Length > 0);
            }
        }

        public bool Afkoelen
        {
            get { return afkoelen != null && afkoelen.Length > 0; }
        }

        public int MinKost
        {
            get
            {
                // Takes the lowest cost among allowed jobs, with each cost raised to at least 1.
                // For allowed costs 0 and 3 the result is 1, and with no allowed job it is also 1.
                return klussen != null && klussen.Any(k => k.kan)
                    ? klussen.Where(k => k.kan).Min(k => Mathf.Max(1, k.kost))
                    : 1;
            }
        }

        public Color Kleur
        {
            get
            {
                return ColorUtility.TryParseHtmlString("#" + (kleur ?? "c9a24f"), out var c)
                    ? c : new Color(0.79f, 0.64f, 0.31f);
            }
        }
    }

    [Serializable]
    public sealed class StraatPlekken
    {
        public string stad;
        public PlekType[] typen;
        public StraatPlek[] plekken;
        public GrotePlek[] grote;
        public float starten_m = 22f;

        /// <summary>
        /// Returns null both when typen is missing and when no type has this id.
        /// </summary>
        public PlekType Type(string id)
        {
            return typen == null ? null : typen.FirstOrDefault(t => t.id == id);
        }

        public static string Pad(string stadId)
        {
            // A null city id becomes an empty segment, and other ids are percent-escaped so
            // characters such as slashes stay inside the last segment.
            return "/api/straat/plekken/" + Uri.EscapeDataString(stadId ?? "");
        }

        public static IEnumerator Haal(Api api, string stadId,
            Action<StraatPlekken> klaar, Action<long, string> fout)
        {
            // The path comes from Pad, and the success and failure callbacks are handed unchanged
            // to api.Get.
            return api.Get<StraatPlekken>(Pad(stadId), klaar, fout);
        }
    }

    public static class PlekRegels
    {
        /// Legt een punt op de stoep van zijn kadertje.
        public static Vector2 OpStoep(Rect binnen, Vector2 p, float rand = 1.5f)
        {
            // The point is first clamped inside the rectangle shrunk by rand on every side, and
            // its distances to the four real edges are then measured from that clamped point.
            var x = Mathf.Clamp(p.x, binnen.xMin + rand, binnen.xMax - rand);
            var y = Mathf.Clamp(p.y, binnen.yMin + rand, binnen.yMax - rand);
            var l = x - binnen.xMin;
            var r = binnen.xMax - x;
            var o = y - binnen.yMin;
            var b = binnen.yMax - y;
            var d = Mathf.Min(Mathf.Min(l, r), Mathf.Min(o, b));
            // The point is snapped onto the inset line of the nearest edge. Ties go left, then
            // right, then yMin, and anything else goes to yMax. With a 0..10 square, p (2,5) and
            // rand 1.5, the distances are 2, 8, 5 and 5, so the result is (1.5,5).
            if (Mathf.Approximately(d, l)) x = binnen.xMin + rand;
            else if (Mathf.Approximately(d, r)) x = binnen.xMax - rand;
            else if (Mathf.Approximately(d, o)) y = binnen.yMin + rand;
            else y = binnen.yMax - rand;
            return new Vector2(x, y);
        }

        public static bool Leeg(StraatPlek p, PlekType t)
        {
            // A null spot always counts as empty. Otherwise the spot is empty when its stock is
            // below the type's MinKost, or below 1 when no type is given. For example, stock 2
            // with MinKost 3 is empty.
            return p == null || p.voorraad < (t != null ? t.MinKost : 1);
        }

        public static string Terug(int seconden)
        {
            // Zero or negative seconds give an empty string, so nothing is shown.
            if (seconden <= 0) return "";
            // From one hour up, hours are rounded up: 5400 s gives "2 u" when Taal.Huidig is "nl"
            // and "2 h" otherwise. Below an hour, minutes are rounded up with a minimum of 1, so
            // 61 s gives "2 min" and 30 s gives "1 min".
            return seconden >= 3600
                ? Mathf.CeilToInt(seconden / 3600f) + " " + (Taal.Huidig == "nl" ? "u" : "h")
                : Mathf.Max(1, Mathf.CeilToInt(seconden / 60f)) + " min";
        }
    }

    /// Zoeken op het rooster van het stratenplan
    public static class StraatRoute
    {
        /// <summary>
        /// Only the four axis neighbours are used, so paths never move diagonally.
        /// </summary>
        static readonly Vector2Int[] Buren = new[]
        {
            Vector2Int.right, Vector2Int.left, Vector2Int.up, Vector2Int.down
        };

        /// <summary>
        /// Each begin entry is a start cell with its starting cost, and each doel entry is a goal
        /// cell with an extra cost added when the search ends there. A negative kosten value blocks
        /// a step. The returned path is the cheapest one only if schatting never overestimates the
        /// remaining cost. It returns null when no goal is settled, for example when the node limit
        /// cuts the search short.
        /// </summary>
        public static List<Vector2Int> Zoek(
            IReadOnlyList<(Vector2Int kant, float p)> begin,
            IReadOnlyList<(Vector2Int kant, float p)> doel,
            Func<Vector2Int, Vector2Int, float> kosten,
            Func<Vector2Int, float> schatting,
            int maxKnopen = 150000)
        {
            var dist = new Dictionary<Vector2Int, float>();
            var vorige = new Dictionary<Vector2Int, Vector2Int>();
            var eind = new Dictionary<Vector2Int, float>();
            // When the same goal cell appears more than once, only its lowest end cost is kept.
            foreach (var (k, p) in doel)
            {
                if (!eind.TryGetValue(k, out var o) || p < o)
                    eind[k] = p;
            }

            var hoop = new Hoop();
            foreach (var (k, p) in begin)
            {
                // When a start cell appears more than once, only its lowest starting cost is
                // queued.
                if (dist.TryGetValue(k, out var o) && o <= p)
                    continue;
                dist[k] = p;
                hoop.Erbij(k, p + schatting(k));
            }

            var klaar = new HashSet<Vector2Int>();
            var beste = float.MaxValue;
            Vector2Int? beginKant = null;

            // Cells already settled can still sit in the heap with older, higher keys. They are
            // skipped when popped, and the loop ends once maxKnopen cells have been settled.
            while (hoop.Aantal > 0 && klaar.Count < maxKnopen)
            {
                var (knoop, beraamd) = hoop.Pak();
                // The heap pops the lowest estimate first, so once that estimate reaches the best
                // total found, no remaining entry can beat it.
                if (beraamd >= beste)
                    break;
                if (!klaar.Add(knoop))
                    continue;

                var g = dist[knoop];
                // A goal's total is its path cost plus its end cost. The best goal cell is kept in
                // beginKant and becomes the end of the returned path.
                if (eind.TryGetValue(knoop, out var e) && g + e < beste)
                {
                    beste = g + e;
                    beginKant = knoop;
                }

                foreach (var b in Buren)
                {
                    var buur = knoop + b;
                    if (klaar.Contains(buur)) continue;
                    var stap = kosten(knoop, buur);
                    if (stap < 0) continue;
                    var gebuur = g + stap;
                    // A neighbour is only relaxed when the new cost is strictly lower, so with
                    // equal costs the earlier predecessor stays.
                    if (dist.TryGetValue(buur, out var oud) && oud <= gebuur)
                        continue;
                    dist[buur] = gebuur;
                    vorige[buur] = knoop;
                    hoop.Erbij(buur, gebuur + schatting(buur));
                }
            }

            if (beginKant == null) return null;
            var pad = new List<Vector2Int> { beginKant.Value };
            var nu = beginKant.Value;
            // The walk follows predecessors back from the chosen goal until it reaches a cell with
            // no predecessor, which is a start cell. The 100000 cap bounds the walk.
            while (vorige.TryGetValue(nu, out var v) && pad.Count < 100000)
            {
                pad.Add(v);
                nu = v;
            }
            // After reversing, the list runs from a start cell to the goal cell, with both ends
            // included.
            pad.Reverse();
            return pad;
        }

        /// <summary>
        /// A binary min-heap on p, stored in a list. The parent of index i is (i-1)/2 and its
        /// children are 2i+1 and 2i+2, so index 4 has parent 1.
        /// </summary>
        sealed class Hoop
        {
            readonly List<(Vector2Int k, float p)> _l = new List<(Vector2Int, float)>();

            public int Aantal => _l.Count;

            /// <summary>
            /// The new entry is appended and moved up while its parent has a larger key. Equal keys
            /// stop the move.
            /// </summary>
            public void Erbij(Vector2Int k, float p)
            {
                _l.Add((k, p));
                var i = _l.Count - 1;
                while (i > 0)
                {
                    var ouder = (i - 1) / 2;
                    if (_l[ouder].p <= _l[i].p) break;
                    (_l[i], _l[ouder]) = (_l[ouder], _l[i]);
                    i = ouder;
                }
            }

            /// <summary>
            /// The caller must ensure Aantal &gt; 0, since an empty list makes _l[0] throw; Zoek
            /// checks this before each call. The last entry moves to the root and sinks toward its
            /// smaller child until neither child is smaller.
            /// </summary>
            public (Vector2Int k, float p) Pak()
            {
                var eerste = _l[0];
                var laatste = _l.Count - 1;
                _l[0] = _l[laatste];
                _l.RemoveAt(laatste);
                var i = 0;
                while (true)
                {
                    var kind = 2 * i + 1;
                    var kind2 = kind + 1;
                    var kleinste = i;
                    if (kind < _l.Count && _l[kind].p < _l[kleinste].p) kleinste = kind;
                    if (kind2 < _l.Count && _l[kind2].p < _l[kleinste].p) kleinste = kind2;
                    if (kleinste == i) break;
                    (_l[kleinste], _l[i]) = (_l[i], _l[kleinste]);
                    i = kleinste;
                }
                return eerste;
            }
        }
    }

    public static class StraatStadsbeeld
    {
        public const float GrachtHalf = 4.2f;

        public const float Kade = 3.0f;

        public const float SkylineTot = 0.075f;

        public enum Strook : byte { Vol, Geen, Begin, Eind, Gracht }

        public static Stadstype Type(string continent, string formaat)
        {
            // "dorp" decides the type whatever the continent. Any other continent, including null
            // or an unknown value, falls through to Europees, and "oceanie" is grouped with
            // "noord_amerika".
            if (formaat == "dorp")
                return Stadstype.Dorp;  // een dorp is overal een dorp
            switch (continent)
            {
                case "noord_amerika":
                case "oceanie":
                    return Stadstype.Amerikaans;
                case "azie":
                    return Stadstype.Aziatisch;
                case "zuid_amerika":
                    return Stadstype.ZuidAmerikaans;
                case "afrika":
                    return Stadstype.Afrikaans;
                default:
                    return Stadstype.Europees;
            }
        }

        /// <summary>
        /// Sizes map to 0 through 5 in order, and an unknown or null formaat is treated like "stad"
        /// (2).
        /// </summary>
        public static int Grootte(string formaat)
        {
            switch (formaat)
            {
                case "dorp": return 0;
                case "kleine_stad": return 1;
                case "stad": return 2;
                case "grote_stad": return 3;
                case "metropool": return 4;
                case "wereldstad": return 5;
                default: return 2;
            }
        }

        /// Welke strook is het van dit blok op die kant
        public static Strook KiesStrook(Stadstype type, string raster, bool gracht,
            float ligging, string spec, int h, out int lengte)
        {
            // With a non-negative h, r lies in [0,1) and comes from the low four decimal digits.
            // lengte comes from the digits above them and lies in 1..3. For h = 23456, r is 0.3456
            // and lengte is 1 + 2 % 3 = 3.
            float r = (h % 10000) / 10000f;
            lengte = 1 + (h / 10000 % 3);
            float pVol, pDwars, pGracht = 0;

            switch (type)
            {
                case Stadstype.Dorp:
                    pVol = ligging < 1 ? 0.30f : 0.06f;
                    pDwars = ligging < 1 ? 0.20f : 0.04f;
                    break;
                case Stadstype.Amerikaans:
                    // Listed central districts, or a ligging below 0.22, give the fullest strip
                    // probability and no partial (dwars) strips at all.
                    if (spec == "financieel_district" || spec == "uitgaanscentrum"
                        || spec == "handelswijk" || ligging < 0.22f)
                    {
                        pVol = 0.62f;
                        pDwars = 0;
                    }
                    else if (spec == "industrieterrein" || spec == "havenkwartier")
                    {
                        pVol = 0.40f;
                        pDwars = 0.10f;
                    }
                    else if ((spec == "woonwijk" || spec == "villawijk") && ligging > 0.4f)
                    {
                        pVol = 0.20f;   // voorsteden: veel tuin en ruimte per straatje
                        pDwars = 0.32f;
                    }
                    else
                    {
                        pVol = 0.72f;
                        pDwars = 0.08f;
                    }
                    break;

                case Stadstype.Aziatisch:
                    pVol = ligging < 0.3f ? 0.62f : 0.50f;
                    pDwars = ligging < 0.3f ? 0.08f : 0.15f;
                    break;

                case Stadstype.ZuidAmerikaans:
                    if (spec == "krottenwijk" || raster == "kronkelig")
                    {
                        pVol = 0.10f;   // rafelige straten tussen bouwsels door
                        pDwars = 0.25f;
                    }
                    else
                    {
                        pVol = 0.8f;
                        pDwars = 0.05f;
                    }
                    break;

                case Stadstype.Afrikaans:
                    if (spec == "krottenwijk")
                    {
                        pVol = 0.15f;
                        pDwars = 0.25f;
                    }
                    else
                    {
                        pVol = 0.6f;
                        pDwars = 0.12f;
                    }
                    break;

                default:
                    if (spec == "industrieterrein" || spec == "havenkwartier")
                    {
                        pVol = 0.45f;
                        pDwars = 0.10f;
                    }
                    else if (ligging < 0.32f
                             && (raster == "organisch" || raster == "kronkelig"))
                    {
                        pVol = 0.36f;
                        pDwars = 0.08f;
                        pGracht = gracht ? 0.30f : 0;
                    }
                    else if (ligging < 0.62f)
                    {
                        pVol = 0.58f;
                        pDwars = 0.10f;
                        pGracht = gracht ? 0.12f : 0;
                    }
                    else
                    {
                        pVol = 0.40f;
                        pDwars = 0.24f;
                    }
                    break;
            }

            // The raster adjustments apply after the switch. "strak" adds 0.25 to pVol, capped at
            // 0.92, for every type except Amerikaans, and "kronkelig" multiplies pVol by 0.7.
            if (raster == "strak" && type != Stadstype.Amerikaans)
                pVol = Mathf.Min(0.92f, pVol + 0.25f);
            if (raster == "kronkelig")
                pVol *= 0.7f;

            // r is tested against consecutive bands: gracht, then vol, then dwars, and whatever
            // remains is Geen. For a Europees block with ligging 0.5, "strak" raster, a canal and
            // r = 0.3456: pGracht is 0.12, so r becomes 0.2256, which is below pVol 0.83, giving
            // Vol.
            if (r < pGracht) return Strook.Gracht;
            r -= pGracht;
            if (r < pVol) return Strook.Vol;
            r -= pVol;
            // In the dwars band, an odd h gives Eind and an even h gives Begin.
            if (r < pDwars)
                return ((h & 1) != 0) ? Strook.Eind : Strook.Begin;
            return Strook.Geen;
        }

        /// Of een strook op rij t een straat is
        public static bool IsStraat(Strook s, int lengte, int t, int elke = 5)
        {
            // Begin covers the first lengte rows and Eind the last lengte rows of a run of elke
            // rows. With elke 5 and lengte 2, Begin rows are 0 and 1, and Eind rows are 3 and 4.
            switch (s)
            {
                case Strook.Vol: return true;
                case Strook.Begin: return t < lengte;
                case Strook.Eind: return t >= elke - lengte;
                default: return false;       // Geen/Gracht: geen straat
            }
        }

        /// Een kant zonder straat is dicht of een smalle steeg
        public static Kant ZonderStraat(Stadstype type, float ligging, int h)
        {
            // The low three decimal digits of h give r. Below the type's alley chance the side
            // becomes Steeg, otherwise Dicht, so this method never returns Gracht. Amerikaans uses
            // the default chance.
            float r = (h % 1000) / 1000f;
            float pSteeg;
            switch (type)
            {
                case Stadstype.Europees:
                    pSteeg = ligging < 0.35f ? 0.55f : 0.25f;
                    break;
                case Stadstype.Aziatisch:
                    pSteeg = 0.6f;
                    break;
                case Stadstype.ZuidAmerikaans:
                case Stadstype.Afrikaans:
                    pSteeg = 0.5f;
                    break;
                case Stadstype.Dorp:
                    pSteeg = 0.1f;
                    break;
                default:
                    pSteeg = 0.15f;
                    break;
            }
            return r < pSteeg ? Kant.Steeg : Kant.Dicht;
        }

        /// Hoeveel de bouw van de kant af blijft
        public static float Inzet(Kant k)
        {
            // Steeg and Gracht sides push the building back, and every other side gives zero
            // inset.
            switch (k)
            {
                case Kant.Steeg: return 1.7f;
                case Kant.Gracht: return 7.2f;
                default: return 0;
            }
        }

        /// De hoogte van de bouw op een blok (meter)
        public static float Hoogte(Stadstype type, int grootte, float welvaart, float ligging)
        {
            // laag is the height far from the centre, and hoog is the height at the centre, chosen
            // by size and then raised for some city types.
            float laag = 6.5f, hoog;
            switch (grootte)
            {
                case 0: hoog = 9; break;    // dorp
                case 1: hoog = 13; break;
                case 2: hoog = 18; break;
                case 3: hoog = 26; break;
                case 4: hoog = 34; break;
                default: hoog = 40; break;  // wereldstad
            }
            if (type == Stadstype.Amerikaans || type == Stadstype.Aziatisch)
                hoog *= grootte >= 4 ? 3.2f : grootte >= 3 ? 2.2f : 1.4f;
            else if (type == Stadstype.ZuidAmerikaans)
                hoog *= grootte >= 3 ? 1.8f : 1.2f;
            // welvaart is clamped by InverseLerp, so values of 0.7 or less scale hoog by 0.85 and
            // values of 1.4 or more scale it by 1.2.
            hoog *= Mathf.Lerp(0.85f, 1.2f, Mathf.InverseLerp(0.7f, 1.4f, welvaart));

            // A negative ligging counts as 0 and gives the full hoog, and larger values decay
            // toward laag. For grootte 2, Europees, welvaart 1.05 and ligging 0.5: hoog is 18 ×
            // 1.025 = 18.45, t is about 0.202, and the result is about 8.9 m.
            float t = Mathf.Exp(-Mathf.Max(0, ligging) * 3.2f);
            return Mathf.Lerp(laag, hoog, t);
        }

        /// <summary>
        /// Size below 4 never has a skyline. Amerikaans and Aziatisch need only size 4, while
        /// Europees and all other types need size 5.
        /// </summary>
        public static bool Skyline(Stadstype type, int grootte, float ligging, string spec)
        {
            if (grootte < 4)
                return false;
            if (type == Stadstype.Amerikaans || type == Stadstype.Aziatisch)
                return ligging < SkylineTot
                    || (spec == "financieel_district" && ligging < 0.1875f);
            // A Europees skyline needs a financial district with ligging below three times
            // SkylineTot, which is 0.225.
            if (type == Stadstype.Europees)
                return grootte >= 5 && spec == "financieel_district" && ligging < 3f * SkylineTot;
            // ZuidAmerikaans, Afrikaans and Dorp fall through to here, where only ligging decides.
            return grootte >= 5 && ligging < 0.045f;
        }

        /// Hoeveel verdiepingen een toren heeft op een blok bij die grootte
        public static int Verdiepingen(int grootte, Stadstype type, float ligging,
            double x, double y)
        {
            // The top floor count is 100 for size 5 and up, otherwise 95 for Aziatisch and 80 for
            // other types. It falls linearly to 38 at ligging 0.1875 and stays there beyond. It is
            // then scaled by 0.6 + 0.55·x.
            float hoog = Mathf.Lerp(grootte >= 5 ? 100f
                    : (type == Stadstype.Aziatisch ? 95f : 80f),
                38f, Mathf.Clamp01(ligging / 0.1875f))
                * (0.6f + (float)x * 0.55f);
            // For example, size 5, ligging 0 and x 0.4 give 82 floors, and y below 0.12 raises
            // that to 118.9, which rounds to 119.
            if (y < 0.12)
                hoog *= 1.45f;
            // The result is always clamped to the range 30..160.
            return Mathf.Clamp(Mathf.RoundToInt(hoog), 30, 160);
        }

        /// De vorm van een toren
        public static byte TorenVorm(Stadstype type, double x)
        {
            float p1, p2, p3, p4;
            // The shapes 1 through 5 use cumulative bands on x. Outside Aziatisch the bounds are
            // .32, .50, .74 and .90, so x = 0.6 gives shape 3. For Aziatisch the bounds are .22,
            // .52, .62 and .80.
            if (type != Stadstype.Aziatisch)
            {
                p1 = .32f; p2 = .18f; p3 = .24f; p4 = .16f;
            }
            else
            {
                p1 = .22f; p2 = .30f; p3 = .10f; p4 = .18f;
            }
            float r = (float)x;
            if (r < p1) return 1;
            r -= p1;
            if (r < p2) return 2;
            r -= p2;
            if (r < p3) return 3;
            r -= p3;
            if (r < p4) return 4;
            return 5;
        }

        /// Hoe dicht het gebouwd is
        public static float Dichtheid(Stadstype type, int grootte, float ligging)
        {
            // Density falls linearly from the centre (ligging 0) to ligging 1 and stays flat
            // beyond. Dorp uses a lower range, and Aziatisch never drops below 0.65.
            float d = Mathf.Lerp(0.95f, 0.25f, Mathf.Clamp01(ligging));
            if (type == Stadstype.Dorp)
                d = Mathf.Lerp(0.7f, 0.15f, Mathf.Clamp01(ligging));
            else if (type == Stadstype.Aziatisch)
                d = Mathf.Max(d, 0.65f);
            // Each size step adds 0.02 before the clamp to 0..1. For example, Aziatisch with
            // ligging 0.8 and size 4 gives max(0.39, 0.65) + 0.08 = 0.73.
            return Mathf.Clamp01(d + grootte * 0.02f);
        }
    }
}
