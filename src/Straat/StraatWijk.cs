// Wegprofielen, stoepen en de zaken van de straat.
using System;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Straat
{
    /// <summary>
    /// These are distances across a road. Breedte is the full width, Berm the central median, and
    /// Kant the margin at each edge outside the lanes.
    /// </summary>
    public readonly struct Wegprofiel
    {
        public readonly float Breedte;
        public readonly int Stroken;
        public readonly float Berm;
        public readonly float Kant;
        public readonly bool Laan;
        /// <summary>
        /// At least one lane is enforced, so StrookBreed never divides by zero.
        /// </summary>
        public Wegprofiel(float breedte, int stroken, float berm, float kant, bool laan)
        { Breedte = breedte; Stroken = Mathf.Max(1, stroken); Berm = berm; Kant = kant; Laan = laan; }
        /// De breedte van één rijstrook.
        public float StrookBreed => Mathf.Max(1f, (Breedte * 0.5f - Berm * 0.5f - Kant) / Stroken);
        /// De afstand van de wegas tot het midden van rijstrook k (0 = de dichtstbijzijnde).
        public float Midden(int k) => Berm * 0.5f + (Mathf.Clamp(k, 0, Stroken - 1) + 0.5f) * StrookBreed;
        /// In welke strook ligt iets op afstand 'afstand' van de as (links en rechts meegerekend).
        public int StrookBij(float afstand) => Mathf.Clamp(Mathf.FloorToInt((Mathf.Abs(afstand) - Berm * 0.5f) / StrookBreed), 0, Stroken - 1);
        /// Ligt iets op de middenberm van een laan (bomen, lantaarns).
        public bool OpBerm(float afstand) => Laan && Mathf.Abs(afstand) < Berm * 0.5f - 0.3f;
    }

    public static class StraatWeg
    {
        /// <summary>
        /// This is a single lane each way with no median or margin, so the lane is half the width.
        /// </summary>
        public static Wegprofiel Gewoon(float breedte) => new(breedte, 1, 0, 0, false);
        public static Wegprofiel Hoofd(float breedte)
        {
            // Roads of 15 m or wider get two lanes per side. Lanes are at most 3.7 m, and whatever
            // is left over goes to Kant. For example, Hoofd(20) gives lanes of 3.7 m and a Kant of
            // 10 − 0.42 − 7.4 = 2.18 m.
            int strook = breedte >= 15 ? 2 : 1;
            float s = Mathf.Min(3.7f, (breedte * 0.5f - 0.42f) / strook);
            return new(breedte, strook, 0.84f, Mathf.Max(0, breedte * 0.5f - 0.42f - strook * s), false);
        }
        /// <summary>
        /// A result of 0 means the city is too small for a laan.
        /// </summary>
        public static int LaanStroken(int grootte) => grootte < 4 ? 0 : grootte < 5 ? 2 : 3;
        public static Wegprofiel Laan(int stroken)
        {
            float berm = stroken >= 3 ? 6f : 5f, kant = stroken >= 3 ? 2.4f : 2.6f;
            // The width is rebuilt from the parts so StrookBreed comes out at exactly 3.8 m. For
            // example, Laan(2) gives 2·(7.6 + 2.6) + 5 = 25.4 m.
            return new(2 * (stroken * 3.8f + kant) + berm, stroken, berm, kant, true);
        }

        /// De stoep per kant, naar de grootte en ligging van de stad.
        public static float Stoep(int grootte, float ligging, bool laan, bool landelijk, bool favela)
        {
            if (landelijk) return 1.2f;
            if (favela) return 1.6f;
            // Big cities get the widest pavements on a laan, or when ligging is below 0.35. Rural
            // and favela settings take priority over size.
            return grootte >= 4 && laan ? 6.5f : grootte >= 4 && ligging < 0.35f ? 5.5f
                : grootte >= 3 && laan ? 4.5f : 3f;
        }
    }

    /// Een zaak in de straat, zoals de server hem geeft.
    [Serializable] public sealed class StraatZaak
    {
        public string id, wijk, soort, naam, sfeer, eigenaar, familie;
        public int nr, pand, drukte;
        public bool open, plek;
        public float[] pos;
        /// <summary>
        /// These compare against the literal owner strings the server sends.
        /// </summary>
        public bool VanMij => eigenaar == "jij";
        public bool VanRivaal => eigenaar == "rivaal";
    }

    /// Een soort zaak en hoe druk het er is, per uur en per weekdag.
    [Serializable] public sealed class ZaakSoort
    {
        public string id, naam, profiel;
        public int[] uren;   // 24 getallen, per uur
        public float[] week; // 7 getallen rond 1, per weekdag
        public bool plek;
    }

    /// Een uitgaanswijk.
    [Serializable] public sealed class UitgaansWijk
    {
        public string id, naam, soort, bekend;
        public bool afgeleid;
    }

    /// De zaken van een stad, met hun soorten en uitgaanswijken.
    [Serializable] public sealed class StraatZaken
    {
        public string stad;
        public int uur, weekdag, rij_vanaf;
        public UitgaansWijk[] uitgaan;
        public ZaakSoort[] soorten;
        public StraatZaak[] zaken;

        public IEnumerable<StraatZaak> InWijk(string wijkId)
        {
            return (zaken ?? Array.Empty<StraatZaak>()).Where(z => z.wijk == wijkId).OrderBy(z => z.nr);
        }

        public ZaakSoort Soort(string id) => soorten?.FirstOrDefault(s => s.id == id);
        public UitgaansWijk Uitgaan(string wijkId) => uitgaan?.FirstOrDefault(u => u.id == wijkId);

        /// <summary>
        /// A zaak has a queue only when it is open and at or above the server's threshold.
        /// </summary>
        public bool Rij(StraatZaak z) => z != null && z.open && z.drukte >= rij_vanaf;

        /// Hoe druk een zaak is op een ander uur en een andere dag, naar het
        /// verloop van zijn soort.
        public int DrukteOp(StraatZaak z, int uurNu, int dagNu, int uurDan, int dagDan)
        {
            var t = Soort(z?.soort);
            // Hours wrap, so −1 counts as 23. Hours before 6 use the previous weekday, so a
            // Saturday night still counts at 02:00 on Sunday. This is only called after the check
            // below has ruled out a null or malformed soort.
            float Basis(int u, int d) => t.uren[((u % 24) + 24) % 24]
                                       * t.week[((u < 6 ? d - 1 : d) % 7 + 7) % 7];
            // With no usable profile, the zaak's current drukte is returned unchanged, or 0
            // without a zaak.
            if (t?.uren == null || t.uren.Length != 24 || t.week == null || t.week.Length != 7)
                return z?.drukte ?? 0;
            float nu = Basis(uurNu, dagNu);
            float dan = Basis(uurDan, dagDan);
            if (dan <= 0f) return 0;
            // De drukte van nu schaalt mee met het verloop van zijn soort; is
            // het verloop nu nul, dan telt alleen het verloop van straks.
            return nu > 0 ? Math.Min(100, (int)Math.Round(z.drukte * dan / nu))
                          : Math.Min(100, (int)Math.Round(dan * 0.8f));
        }

        /// <summary>
        /// The stad always appears in the path, even as an empty segment. The wijk query is left
        /// out when it is null or empty.
        /// </summary>
        public static string Pad(string stadId, string wijkId = null)
            => "/api/straat/zaken/" + Uri.EscapeDataString(stadId ?? "")
             + (string.IsNullOrEmpty(wijkId) ? "" : "?wijk=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(wijkId));

        public static System.Collections.IEnumerator Haal(Api api, string stadId, string wijkId, Action<StraatZaken> klaar, Action<long, string> fout)
            => api.Get<StraatZaken>(Pad(stadId, wijkId), klaar, fout);
    }

    /// De zaak van een klus en waar hij ligt. Zonder id is er geen.
    [Serializable] public sealed class KlusZaak
    {
        public string id, naam, soort, wijk;
        /// <summary>
        /// The server marks an absent zaak by leaving id empty.
        /// </summary>
        public bool Aanwezig => !string.IsNullOrEmpty(id);
    }
    
}
