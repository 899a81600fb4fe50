/*
 * Declares JsonUtility data shapes for a city's street targets, each with its stops and jobs, and
 * for the ride request, quote and answer exchanged with the server. The classes carry only fields,
 * and their names are the JSON keys.
 */
using System;

namespace VeltaVan.Straat
{
    [Serializable]
    public sealed class StraatDoelwit
    {
        public string id;
        public string soort;
        public string naam;
        public int voorraad;
        public int max;
        /// <summary>
        /// Starts at -1 rather than 0 when an instance is created in code.
        /// </summary>
        public int halte = -1;

        public DoelwitHalte[] haltes;
        public DoelwitKlusInfo[] klussen;
    }

    [Serializable]
    public sealed class DoelwitHalte
    {
        public string wijk;
        public double lon;
        public double lat;
        public double van;
        public double tot;
    }

    [Serializable]
    public sealed class DoelwitKlusInfo
    {
        public string id;
        public string naam;
        public bool kan;
        public string reden;

        public bool groepsklus;
        public int kans;
        public int buit;
    }

    [Serializable]
    public sealed class StraatDoelwitten
    {
        public string stad;
        public StraatDoelwit[] voertuigen;
    }

    [Serializable]
    public sealed class RitVraag
    {
        /// <summary>
        /// Each endpoint is a float array, which JsonUtility writes as a JSON array; the arrays are
        /// not checked for length.
        /// </summary>
        public float[] van;
        public float[] naar;
    }

    [Serializable]
    public sealed class RitOfferte
    {
        /// <summary>
        /// The quote reports whether the ride is possible in kan, and reden holds accompanying
        /// text.
        /// </summary>
        public float km;
        public float prijs;
        public float min_m;
        public float versnelling;
        public bool kan;
        public string reden;
    }

    [Serializable]
    public sealed class RitInfo
    {
        public float km;
        public float prijs;
        public float hitte;
        public bool praat;
        public float versnelling;
        public string naam;
    }

    [Serializable]
    public sealed class RitAntwoord
    {
        public RitInfo rit;
    }
}
