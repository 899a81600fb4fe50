/*
 * Holds the own player's active vehicle kind, colour and verdict in static properties, which Zet
 * overwrites together.
 */
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>Het actieve voertuig van de eigen speler.</summary>
    public static class ActiefVoertuig
    {
        public static string Soort { get; private set; } = "";
        public static Color Kleur { get; private set; } = Color.gray;

        public static string Oordeel { get; private set; } = "";

        public static void Zet(IkVoertuig v)
        {
            Soort = v != null && !string.IsNullOrEmpty(v.soort) ? v.soort : "";
            // The colour arrives without '#'; a missing vehicle or an unparsable value falls back
            // to gray.
            Kleur = v != null && ColorUtility.TryParseHtmlString("#" + v.kleur, out var kleur) ? kleur : Color.gray;
            Oordeel = v?.oordeel ?? "";
        }

        /// <summary>
        /// Scooter and motor keep their name, empty or null gives empty, and any other kind counts
        /// as auto.
        /// </summary>
        public static string Vervoer(string soort) => soort switch
        {
            "scooter" => "scooter",
            "motor" => "motor",
            "" or null => "",
            _ => "auto",
        };
    }
}
