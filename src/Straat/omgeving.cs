using System;
using UnityEngine;

namespace VeltaVan.Straat
{
    /// <summary>Een omgeving: het landschap om een plaats — bouw, daken, gevels,
    /// straat, groen, muren, licht, verkeer en water — zoals de server het
    /// meegeeft (/api/straat/buren). Wat hier af te lezen is, is waar het beeld
    /// uit gemaakt wordt.</summary>
    [Serializable] public sealed class Omgeving
    {
        public string regio, lagen, klimaat, specialiteit, welvaart;
        public string[] schrift;
        public Gewicht[] bouw, dak, props;
        public int[] verdiepingen;
        public OmgevingGevel gevel;
        public OmgevingRamen ramen;
        public OmgevingStraat straat;
        public OmgevingGroen groen;
        public OmgevingMuren muren;
        public OmgevingLicht licht;
        public OmgevingNeon neon;
        public OmgevingVerkeer verkeer;
        public OmgevingWater water;
        public float verval, nevel;

        /// <summary>Het aandeel van een soort (0 als hij er niet in staat).</summary>
        public static float Aandeel(Gewicht[] lijst, string soort)
        {
            // A null list gives 0. With duplicate entries the first one counts.
            if (lijst == null) return 0;
            foreach (var w in lijst) if (w.s == soort) return w.w;
            return 0;
        }

        /// <summary>Eén gewogen keuze uit een lijst, met r tussen 0 en 1.
        /// Dezelfde r geeft altijd dezelfde soort.</summary>
        public static string Kies(Gewicht[] lijst, float r)
        {
            // An empty or null list gives "".
            if (lijst == null || lijst.Length == 0) return "";
            float som = 0; foreach (var w in lijst) som += w.w;
            // Example: weights 1 and 3 with r = 0.5 give t = 2, so the second kind wins. Weights
            // don't need to add up to 1.
            float t = r * som, opgebouwd = 0;
            foreach (var w in lijst) { opgebouwd += w.w; if (t < opgebouwd) return w.s; }
            // Reached when r is 1 or more, or the weights are zero or less. The last kind is the
            // fallback.
            return lijst[lijst.Length - 1].s;
        }
    }
}
