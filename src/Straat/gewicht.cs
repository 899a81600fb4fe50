/*
 * Serializable data classes for the parts of an environment as the server describes it. Gewicht
 * pairs a kind name s with a weight w. Arrays of it feed Omgeving.Kies, which picks one kind in
 * proportion to the weights, and Omgeving.Aandeel, which returns one kind's weight.
 */
using System;
using UnityEngine;
namespace VeltaVan.Straat
{
    /// <summary>Een soort met zijn gewicht, voor gewogen keuzes (Omgeving.Kies).</summary>
    [Serializable] public sealed class Gewicht { public string s; public float w; }
    [Serializable] public sealed class OmgevingGevel { public string[] kleuren; public Gewicht[] materiaal; }
    [Serializable] public sealed class OmgevingRamen { public float licht; public int kelvin;
        public float tralies, luiken; }
    [Serializable] public sealed class OmgevingStraat { public string raster, wegdek; public float[] breedte;
        public float stoep, staat, heuvel; }
    [Serializable] public sealed class OmgevingGroen { public float dichtheid; public Gewicht[] soorten; }
    [Serializable] public sealed class OmgevingMuren { public float kans, hoogte, prikkeldraad, hekken; }
    [Serializable] public sealed class OmgevingLicht { public string soort; public int kelvin; public float dichtheid; }
    [Serializable] public sealed class OmgevingNeon { public float dichtheid, reclame; public string[] kleuren; }
    /// <summary>
    /// Links is true only for the exact lowercase string "links"; null or any other value gives
    /// false.
    /// </summary>
    [Serializable] public sealed class OmgevingVerkeer { public Gewicht[] mix;
        public float drukte, voetgangers; public string taxikleur, rijrichting;
        // Links rijden: het verkeer houdt links aan.
        public bool Links => rijrichting == "links"; }
    [Serializable] public sealed class OmgevingWater { public string soort; public float kans; }
}
