/*
 * Serializable shapes for the neighbours data: nearby places with their districts and environment
 * index, the countryside between them, and the player's properties with their phase. Straattekst
 * holds the Dutch and English strings for the street and map screens. T picks a table by
 * Ui.Taal.Huidig and falls back to the key itself, and its second overload fills placeholders. The
 * data classes carry no logic; callers read the fields directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Straat
{
    /// <summary>Het platteland tussen de plaatsen, zoals de server het beschrijft
    /// (/api/straat/buren).
    ///
    /// Met één seed: dezelfde uitkomst voor iedereen.</summary>
    [Serializable]
    public sealed class Platteland
    {
        public int seed, provinciaal_elke, verkeer;
        public float rand_km, provinciale_weg, offroad, sloot, schuur;
        public PlattelandKansen kansen;
    }
    [Serializable]
    public sealed class PlattelandKansen
    {
        public float weiland, boerderij, bos;
    }
    /// <summary>
    /// omgeving is an index into Buren.omgevingen. Check that it is 0 or more and below that
    /// array's length before indexing, since out-of-range values throw.
    /// </summary>
    [Serializable]
    public sealed class BuurPlaats
    {
        /// <summary>De omgeving van de plaats; -1 als die er niet is.</summary>
        public int omgeving = -1;
        public string id, naam, formaat, formaat_naam;
        public float[] punt;
        public int inwoners;
        public float km;
        public bool rijden;
        /// <summary>Hoe fel de rivaliteit met deze plaats is.</summary>
        public float rivaliteit;
        /// <summary>De wijken van de plaats.</summary>
        public WijkVorm[] wijken;
    }
    /// <summary>
    /// Root of the neighbours data. plaatsen point into omgevingen by index, and platteland
    /// describes the land between them.
    /// </summary>
    [Serializable]
    public sealed class Buren
    {
        /// <summary>De omgevingen waar de plaatsen naar verwijzen.</summary>
        public Omgeving[] omgevingen;
        public string stad;
        public float max_km;
        public Platteland platteland;
        public BuurPlaats[] plaatsen;
    }
    /// <summary>
    /// id is numeric here, unlike the string ids of the other classes. fase is a free string as the
    /// server gives it.
    /// </summary>
    [Serializable]
    public sealed class StraatPand
    {
        /// <summary>Een pand van de speler, met de fase waarin het staat.</summary>
        public int id;
        public string soort, wijk, naam, fase;
    }
    [Serializable]
    public sealed class StraatPanden
    {
        public StraatPand[] mijn;
    }

    /// <summary>De teksten op de straat en de kaart, in het Nederlands en het Engels.</summary>
    public static class Straattekst
    {
        /// <summary>
        /// Only exactly "nl" selects Dutch; every other language value gets English. A key missing
        /// from the chosen table returns the key itself, so an untranslated text shows its raw key
        /// instead of throwing. For example, T("kaart_doel") gives "Je doel" in Dutch, and
        /// T("nieuw") gives "nieuw".
        /// </summary>
        public static string T(string sleutel)
            => (Ui.Taal.Huidig == "nl" ? Nl : En).TryGetValue(sleutel, out var v) ? v : sleutel;
        /// <summary>
        /// Formats with the current culture, so T("km", 3.5) gives "3,5 km" under a Dutch culture
        /// and "3.5 km" under an English one. Passing fewer arguments than the highest placeholder
        /// throws a FormatException. A missing key has no placeholders, so its arguments are
        /// ignored. In "Taxi · ${0}" the $ is literal text, so 12 gives "Taxi · $12".
        /// </summary>
        public static string T(string sleutel, params object[] waarden)
            => string.Format(T(sleutel), waarden);

        /// <summary>
        /// The indexer initialiser means a repeated key silently keeps its last value instead of
        /// throwing. A key added to only one table shows as the raw key in the other language.
        /// </summary>
        static readonly Dictionary<string, string> Nl = new()
        {
            ["van_jou"] = "Jouw zaak",
            ["kaart_plaats"] = "Plaats · {0} km", ["kaart_plaats_uitleg"] = "Je kunt er lopend of rijdend heen.",
            ["kaart_hier_kun_je"] = "Hier: {0}", ["kaart_doel"] = "Je doel", ["kaart_groepje"] = "{0} plekken",
            ["kaart_klik_zoom"] = "Klik: inzoomen", ["kaart_klik_route"] = "Klik: route erheen",
            ["kaart_wijk"] = "Wijk",
            ["kaart_groot_uitleg"] = "Een groot terrein; loop erheen en kijk wat er te halen valt.",
            ["kaart_jouw_wijk"] = "Hier sta je nu.",
            ["van_rivaal"] = "Van een rivaal", ["van_buurt"] = "Van de buurt", ["bekijken"] = "Bekijken",
            ["sluiten"] = "×", ["platteland"] = "Platteland", ["km"] = "{0} km", ["erheen"] = "Erheen",
            ["onderweg"] = "Onderweg", ["lopend"] = "lopen", ["rijdend"] = "rijden",
            ["m"] = "{0} m", ["km_komma"] = "{0} km", ["sec"] = "{0} s", ["min"] = "{0} min",
            ["ver_lopen"] = "Dat is ver lopen. Met je {0} ben je er in ±{1}.",
            ["instappen"] = "Instappen ({0})", ["instappen_op"] = "Opstappen ({0})",
            ["instap_knop_op"] = "Opstappen", ["uitstap_knop_op"] = "Afstappen", ["toch_lopen"] = "Lopen",
            ["instap_knop"] = "Instappen", ["uitstap_knop"] = "Uitstappen", ["toets_e"] = "{0}  (E)",
            ["geen_weg"] = "Daar loopt geen weg naartoe", ["dicht"] = "Dicht", ["drukte"] = "{0}% vol",
            ["sfeer_chic"] = "chic", ["sfeer_louche"] = "louche", ["sfeer_toeristisch"] = "toeristisch",
            ["sfeer_lokaal"] = "lokaal",
            ["plek_voorraad"] = "nog {0} van {1}", ["plek_leeg"] = "Leeg. Over ±{0} weer wat te halen.",
            ["plek_te_weinig"] = "Nog {0} over; voor {1} heb je er {2} nodig.",
            ["plek_te_weinig_kort"] = "Nog {0} over.", ["plek_aanvul"] = "Over ±{0} komt er één bij.",
            ["plek_leeg_kort"] = "Leeg.", ["plek_aanbod"] = "Hier wachten ze op je.", ["plek_aanbod_ja"] = "Ja, doen",
            ["botsing"] = "Boem. Kijk uit waar je rijdt.", ["camera_terug"] = "Terug naar jou",
            ["toets_spatie"] = "{0}  (spatie)",
            ["taxi"] = "Taxi", ["taxi_prijs"] = "Taxi · ${0}", ["taxi_komt"] = "Je taxi komt eraan…",
            ["taxi_rit"] = "Met de taxi naar {0}", ["taxi_betaald"] = "Taxi: ${0} betaald",
            ["taxi_praat"] = "De chauffeur keek je wel erg lang aan in zijn spiegel.",
            ["taxi_geen_geld"] = "Te weinig cash voor een taxi (${0}).",
            ["taxi_niet"] = "Er is nu geen taxi te krijgen.", ["taxi_te_kort"] = "Zo dichtbij neemt geen taxi je mee.",
            ["vervoer_niet_vrij"] = "Niet nu: je bent bezig.",
            ["chauffeur"] = "Bel je chauffeur", ["chauffeur_komt"] = "{0} komt je halen…",
            ["chauffeur_geen"] = "Je hebt geen chauffeur in dienst.",
            ["doelwit_volg"] = "Volgen", ["doelwit_klus"] = "Klus starten", ["doelwit_weg"] = "Uit het zicht.",
        };
        /// <summary>
        /// Placeholder numbers must mean the same in both tables because callers pass one argument
        /// list. For example, plek_te_weinig fills {0}, {1} and {2} with the same values in Dutch
        /// and English.
        /// </summary>
        static readonly Dictionary<string, string> En = new()
        {
            ["van_jou"] = "Your business",
            ["kaart_plaats"] = "Town · {0} km", ["kaart_plaats_uitleg"] = "You can drive or walk there.",
            ["kaart_hier_kun_je"] = "Here: {0}", ["kaart_doel"] = "Your destination", ["kaart_groepje"] = "{0} spots",
            ["kaart_klik_zoom"] = "Click: zoom in", ["kaart_klik_route"] = "Click: route there",
            ["kaart_wijk"] = "Neighbourhood",
            ["kaart_groot_uitleg"] = "A big site; walk over and see what there is to take.",
            ["kaart_jouw_wijk"] = "You are here.",
            ["van_rivaal"] = "Owned by a rival", ["van_buurt"] = "Owned by locals", ["bekijken"] = "View",
            ["sluiten"] = "×", ["platteland"] = "Countryside", ["km"] = "{0} km", ["erheen"] = "Go there",
            ["onderweg"] = "On the way", ["lopend"] = "walking", ["rijdend"] = "driving",
            ["m"] = "{0} m", ["km_komma"] = "{0} km", ["sec"] = "{0} s", ["min"] = "{0} min",
            ["ver_lopen"] = "That's a long walk. In your {0} it takes ±{1}.",
            ["instappen"] = "Get in ({0})", ["instappen_op"] = "Get on ({0})",
            ["instap_knop_op"] = "Get on", ["uitstap_knop_op"] = "Get off", ["toch_lopen"] = "Walk",
            ["instap_knop"] = "Get in", ["uitstap_knop"] = "Get out", ["toets_e"] = "{0}  (E)",
            ["geen_weg"] = "No road leads there", ["dicht"] = "Closed", ["drukte"] = "{0}% full",
            ["sfeer_chic"] = "upscale", ["sfeer_louche"] = "shady", ["sfeer_toeristisch"] = "touristy",
            ["sfeer_lokaal"] = "local",
            ["plek_voorraad"] = "{0} of {1} left", ["plek_leeg"] = "Empty. Something to take again in about {0}.",
            ["plek_te_weinig"] = "{0} left; {1} needs {2}.",
            ["plek_te_weinig_kort"] = "{0} left.", ["plek_aanvul"] = "One more in about {0}.",
            ["plek_leeg_kort"] = "Empty.", ["plek_aanbod"] = "They're waiting for you here.",
            ["plek_aanbod_ja"] = "Yes, do it",
            ["botsing"] = "Crash. Watch where you're going.", ["camera_terug"] = "Back to you",
            ["toets_spatie"] = "{0}  (space)",
            ["taxi"] = "Taxi", ["taxi_prijs"] = "Taxi · ${0}", ["taxi_komt"] = "Your taxi is on its way…",
            ["taxi_rit"] = "By taxi to {0}", ["taxi_betaald"] = "Taxi: paid ${0}",
            ["taxi_praat"] = "The driver kept looking at you in his mirror.",
            ["taxi_geen_geld"] = "Not enough cash for a taxi (${0}).",
            ["taxi_niet"] = "No taxi available right now.", ["taxi_te_kort"] = "No taxi takes you that short a distance.",
            ["vervoer_niet_vrij"] = "Not now: you're busy.",
            ["chauffeur"] = "Call your driver", ["chauffeur_komt"] = "{0} is coming to pick you up…",
            ["chauffeur_geen"] = "You have no driver on your payroll.",
            ["doelwit_volg"] = "Follow", ["doelwit_klus"] = "Start job", ["doelwit_weg"] = "Out of sight.",
        };
    }
}
