using System;
using System.Globalization;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>Getallen, geld, tijden en rondes als tekst, geschreven zoals de gekozen taal dat doet.</summary>
    public static class Opmaak
    {
        // Dutch writes 12.847,5; English writes 12,847.5 (the invariant format).
        static readonly NumberFormatInfo NlVorm = new NumberFormatInfo { NumberGroupSeparator = ".", NumberDecimalSeparator = "," };

        static NumberFormatInfo Vorm(string taal) => (taal ?? Taal.Huidig) == Taal.Nl ? NlVorm : NumberFormatInfo.InvariantInfo;

        /// <summary>Hoeveel uur een ronde duurt; Ronde zet het zodra het spel het meldt.</summary>
        public static int RondeUur;

        /// <summary>Een bedrag met dollarteken ervoor: $12.847 (nl), $12,847 (en).</summary>
        public static string Geld(long bedrag, string taal = null)
            => (bedrag < 0 ? "-$" : "$") + Math.Abs(bedrag).ToString("#,0", Vorm(taal));

        /// <summary>Een aantal, in duizendtallen gegroepeerd.</summary>
        public static string Aantal(long aantal) => aantal.ToString("#,0", Vorm(null));

        /// <summary>Hele getallen zonder decimaal, de rest met één: 2,4 is duidelijker dan 2,3999999.</summary>
        public static string Getal(float x)
            => Mathf.Approximately(x, Mathf.Round(x)) ? Mathf.Round(x).ToString("#,0", Vorm(null)) : x.ToString("#,0.0", Vorm(null));

        /// <summary>Altijd met één decimaal: 12,0.</summary>
        public static string Getal1(float x) => x.ToString("#,0.0", Vorm(null));

        /// <summary>Een aftelling: onder het uur m:ss (125 → 2:05), daarna h:mm:ss (3725 → 1:02:05).</summary>
        public static string Tijd(int s)
        {
            if (s < 3600) return $"{s / 60}:{s % 60:00}";
            return $"{s / 3600}:{(s % 3600) / 60:00}:{s % 60:00}";
        }

        /// <summary>Een duur in woorden: minuten (minstens 1) onder het uur, hele uren, vanaf 48 uur dagen.</summary>
        public static string Duur(long seconden)
        {
            if (seconden < 3600) return Taal.T("duur_min", Math.Max(1L, seconden / 60));
            long uur = seconden / 3600;
            return uur >= 48 ? Taal.T("duur_dagen", uur / 24) : Taal.T("markt_uur", uur);
        }

        /// <summary>Een oppervlakte in vierkante kilometers.</summary>
        public static string Km2(int km2) => Aantal(km2) + " km²";

        /// <summary>Een afstand in meters: onder de kilometer op tientallen, tot 10 km met één decimaal.</summary>
        public static string Afstand(int meter)
            => meter < 1000 ? Aantal(Mathf.RoundToInt(meter / 10f) * 10) + " m"
             : (meter < 10000 ? Getal1(meter / 1000f) : Aantal(Mathf.RoundToInt(meter / 1000f))) + " km";

        /// <summary>Onthoudt hoeveel uur een ronde duurt en geeft dat getal als tekst.</summary>
        public static string Ronde(int uur)
        {
            RondeUur = uur;
            return Aantal(uur);
        }

        /// <summary>Een aantal rondes als duur: 3 rondes van 4 uur zijn "12 uur", 2 van 24 uur "2 dagen".</summary>
        public static string Rondes(int rondes) => Duur(rondes * RondeUur * 3600L);

        /// <summary>
        /// Vult de tijdwoorden van een vertaling in: %PR% wordt "per 24 uur", %RU% het aantal uren
        /// van een ronde.
        /// </summary>
        public static string Tijdwoorden(string tekst)
        {
            if (tekst.IndexOf('%') < 0) return tekst;
            return tekst.Replace("%PR%", Taal.T("markt_per", Taal.T("markt_uur", RondeUur)))
                        .Replace("%RU%", Aantal(RondeUur));
        }
    }
}
