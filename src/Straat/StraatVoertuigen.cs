// Wat er over de weg rijdt.
//
// Dit is het rekenen, zonder Unity-object: wat voor wagen, hoe groot, hoe
// snel, welke kleur.
using System;
using UnityEngine;

namespace VeltaVan.Straat
{
    /// <summary>
    /// Lookup and selection for vehicle kinds: fixed per-kind tables in switch expressions, plus
    /// KiesVerkeer and Kleur, which turn the caller's x and y into a kind and a paint colour. The
    /// same inputs always give the same result.
    /// </summary>
    public static class StraatVoertuigen
    {
        /// <summary>
        /// Backed by byte so that Naam can index Namen with the cast value, which means each
        /// member's position is its index.
        /// </summary>
        public enum Soort : byte
        {
            Sedan, Hatchback, Suv, Bestelbus, Sportwagen, Supercar, Scooter, Motor,
            Pickup, Vrachtwagen, Barrel, Luxe, Taxi, Politie, Geldtransport,
            Ijscowagen, Vuilniswagen, Kiepwagen, Betonmixer, Pakketbus, Koeriersbus,
            Tankwagen, Sleepwagen, Fiets,
        }

        /// <summary>
        /// Needs exactly one name per Soort, in enum order: Naam indexes by position and Van
        /// returns (Soort)i, so a new enum member without a matching entry shifts later names or
        /// makes Naam go out of range.
        /// </summary>
        static readonly string[] Namen =
        {
            "sedan", "hatchback", "suv", "bestelbus", "sportwagen", "supercar", "scooter",
            "motor", "pickup", "vrachtwagen", "barrel", "luxe", "taxi", "politie",
            "geldtransport", "ijscowagen", "vuilniswagen", "kiepwagen", "betonmixer",
            "pakketbus", "koeriersbus", "tankwagen", "sleepwagen", "fiets",
        };

        /// <summary>
        /// Enum.GetValues sorts by value, which here is declaration order, so Alle[i] lines up with
        /// Namen[i].
        /// </summary>
        public static readonly Soort[] Alle = (Soort[])Enum.GetValues(typeof(Soort));

        public static string Naam(Soort s) => Namen[(byte)s];

        /// Van de naam in het paklijst-bestand naar een soort. Wat hij niet kent, is een sedan.
        public static Soort Van(string naam)
        {
            // Null becomes an empty string, which matches no name or alias and ends as Sedan.
            naam = (naam ?? "").Trim().ToLowerInvariant();
            // Exact names are checked before the aliases below.
            for (int i = 0; i < Namen.Length; i++) if (Namen[i] == naam) return (Soort)i;
            return naam switch
            {
                "brommer" or "snorfiets" => Soort.Scooter,
                "busje" or "bus" => Soort.Bestelbus,
                "koeriersbusje" => Soort.Koeriersbus,
                "truck" => Soort.Vrachtwagen,
                "jeep" => Soort.Suv,
                _ => Soort.Sedan,
            };
        }

        public static bool Tweewieler(Soort s) => s is Soort.Scooter or Soort.Motor or Soort.Fiets;

        /// Lengte en breedte, in meter.
        public static Vector2 Maat(Soort s) => s switch
        {
            Soort.Scooter => new Vector2(0.95f, 0.36f),
            Soort.Motor => new Vector2(1.1f, 0.4f),
            Soort.Fiets => new Vector2(0.9f, 0.3f),
            Soort.Hatchback or Soort.Barrel => new Vector2(1.95f, 0.9f),
            Soort.Sportwagen or Soort.Supercar => new Vector2(2.2f, 0.98f),
            Soort.Suv or Soort.Pickup => new Vector2(2.4f, 1.05f),
            Soort.Luxe => new Vector2(2.5f, 1f),
            Soort.Bestelbus or Soort.Geldtransport or Soort.Ijscowagen or Soort.Pakketbus or Soort.Koeriersbus
                => new Vector2(2.6f, 1.05f),
            Soort.Vrachtwagen or Soort.Vuilniswagen or Soort.Kiepwagen or Soort.Betonmixer or Soort.Tankwagen
                => new Vector2(4.2f, 1.25f),
            Soort.Sleepwagen => new Vector2(3.2f, 1.15f),
            _ => new Vector2(2.2f, 1f),
        };

        /// Snelheid, in meter per seconde.
        public static float TopSnelheid(Soort s) => s switch
        {
            Soort.Fiets => 9f,
            Soort.Scooter => 18f,
            Soort.Motor => 26f,
            Soort.Barrel => 24f,
            Soort.Sportwagen => 36f,
            Soort.Supercar => 40f,
            Soort.Vrachtwagen or Soort.Vuilniswagen or Soort.Kiepwagen or Soort.Betonmixer or Soort.Tankwagen => 20f,
            Soort.Bestelbus or Soort.Geldtransport or Soort.Ijscowagen or Soort.Pakketbus or Soort.Koeriersbus or Soort.Sleepwagen => 25f,
            _ => 30f,
        };

        /// Wat hij gewoonlijk aanhoudt, in meter per seconde.
        public static float Snelheid(Soort s) => s switch
        {
            Soort.Vrachtwagen or Soort.Vuilniswagen or Soort.Kiepwagen or Soort.Betonmixer or Soort.Tankwagen => 8f,
            Soort.Geldtransport or Soort.Ijscowagen => 9f,
            Soort.Barrel => 10f,
            Soort.Sportwagen or Soort.Supercar => 15f,
            Soort.Scooter or Soort.Fiets => 9f,
            _ => 12f,
        };

        /// Het verkeer in beeld: wat voor auto, afhankelijk van hoe de wijk zit.
        /// Welvaart boven 1 duwt naar de dure kant, onder de 1 naar de goedkope.
        public static Soort KiesVerkeer(float welvaart, double x, double y)
        {
            // Mathf.InverseLerp clamps to 0..1. rijk rises from 0 at welvaart 0.9 to 1 at 1.5, and
            // arm rises from 0 at 1.0 to 1 at 0.6. For example, at 0.95 arm is 0 and rijk is about
            // 0.08.
            float rijk = Mathf.InverseLerp(0.9f, 1.5f, welvaart);
            float arm = Mathf.InverseLerp(1f, 0.6f, welvaart);
            // The weights are not normalised; they are walked in order as a cumulative scale. At
            // welvaart 0.6 (arm 1, rijk 0) they add up to 0.935: x below 0.25 gives Barrel, x from
            // 0.25 to 0.47 gives Hatchback, and so on. A weight of 0, such as Supercar when rijk
            // is 0, is never picked.
            var pot = new (Soort, float)[]
            {
                (Soort.Barrel, 0.03f + 0.22f * arm), (Soort.Hatchback, 0.16f + 0.06f * arm - 0.08f * rijk),
                (Soort.Luxe, 0.02f + 0.14f * rijk), (Soort.Suv, 0.09f + 0.08f * rijk),
                (Soort.Sportwagen, 0.01f + 0.05f * rijk), (Soort.Supercar, 0.025f * rijk),
                (Soort.Taxi, 0.08f), (Soort.Bestelbus, 0.06f),
                (Soort.Pickup, 0.03f + 0.02f * arm), (Soort.Scooter, 0.05f + 0.04f * arm),
                (Soort.Politie, 0.025f), (Soort.Vrachtwagen, 0.025f), (Soort.Motor, 0.015f),
            };
            // x is read as a point on that scale, so it is meant to lie in 0..1; a negative x
            // returns Barrel at once.
            float over = (float)x;
            foreach (var (soort, p) in pot)
            {
                if (over < p) return soort;
                over -= p;
            }

            // De rest: de bijzondere wagens, duidelijk zeldzamer.
            if (over < 0.05f)
            {
                // A band of 0.05 after the table goes to these kinds. With the sum 0.935 from the
                // example, x from 0.935 to 0.985 lands here, and anything higher becomes Sedan.
                var zeld = new[]
                {
                    Soort.Pakketbus, Soort.Koeriersbus, Soort.Vuilniswagen, Soort.Geldtransport,
                    Soort.Ijscowagen, Soort.Kiepwagen, Soort.Betonmixer, Soort.Tankwagen, Soort.Sleepwagen,
                };
                // y then chooses evenly among the nine kinds. The clamp keeps y of 1 or more on
                // the last entry and a negative y on the first.
                return zeld[Mathf.Clamp((int)(y * zeld.Length), 0, zeld.Length - 1)];
            }
            return Soort.Sedan;
        }

        /// De lak.
        public static Color Kleur(Soort s, double x, double y)
        {
            // Each kind gets a fixed palette of hex strings without '#', and all other kinds share
            // the default list.
            string[] pal = s switch
            {
                Soort.Taxi => new[] { "c9a227", "d2ab2e" },
                Soort.Politie => new[] { "d8dde2" },
                Soort.Geldtransport => new[] { "6c7074", "7a7e82" },
                Soort.Ijscowagen => new[] { "e8b8c8", "b8dcd0", "f0dca8", "c8c0e8" },
                Soort.Vuilniswagen => new[] { "3f6b3a", "c8641e" },
                Soort.Kiepwagen or Soort.Betonmixer => new[] { "c88a1e", "b8b0a4", "a03a24" },
                Soort.Pakketbus => new[] { "7a4a24", "c8a02a" },
                Soort.Koeriersbus => new[] { "d8d8d4", "9a2a24" },
                Soort.Tankwagen => new[] { "c8c8c4", "a8aaae" },
                Soort.Sleepwagen => new[] { "c87a1e", "2a2a2c" },
                Soort.Barrel => new[] { "6a7a5a", "8a7a5a", "5a6a7a", "9a8a6a", "7a5a4a" },
                Soort.Sportwagen or Soort.Supercar => new[] { "a01e1e", "c87a14", "1e3a8a", "e0e0dc", "1a1a1c", "3a8a3a" },
                Soort.Vrachtwagen => new[] { "8a8a86", "3a4a6a", "8a2a24", "d8d8d4" },
                _ => new[] { "1c1c1e", "3a3c40", "6a6c70", "a8acb0", "d8d8d4", "5a1e22", "1e2a44", "24402e", "4a3a2a", "8a8a7a" },
            };
            // x picks the entry the same way y picks a rare kind: with two entries, x of 0.7 gives
            // index 1. A string that fails to parse falls back to gray.
            var basis = ColorUtility.TryParseHtmlString("#" + pal[Mathf.Clamp((int)(x * pal.Length), 0, pal.Length - 1)], out var c) ? c : Color.gray;
            // For y in 0..1 the factor runs from 0.85 to 1.10, and y of 0.6 gives exactly 1.
            float hel = 0.85f + (float)y * 0.25f;
            // Each channel is capped at 1, and the three-argument Color constructor leaves alpha
            // at 1.
            return new Color(Mathf.Min(1f, basis.r * hel), Mathf.Min(1f, basis.g * hel), Mathf.Min(1f, basis.b * hel));
        }

        /// De lak die een speler koos bij zijn wagen. Een woord (rood, zilver…)
        /// of zes cijfers; iets anders geeft een doorzichtige kleur.
        public static Color KleurVan(string tekst)
        {
            tekst = (tekst ?? "").Trim().ToLowerInvariant();
            // Dutch and English colour words map to fixed hex values; anything else is taken as
            // hex after stripping leading '#'.
            string hex = tekst switch
            {
                "zwart" or "black" => "1c1c1e", "wit" or "white" => "d8d8d4",
                "grijs" or "gray" or "grey" => "6a6c70", "zilver" or "silver" => "a8acb0",
                "rood" or "red" => "8a1e1e", "blauw" or "blue" => "1e3a6a",
                "groen" or "green" => "24402e", "geel" or "yellow" => "c9a227",
                "oranje" or "orange" => "c87a14", "bruin" or "brown" => "4a3a2a",
                "goud" or "gold" => "c9a24f", "paars" or "purple" => "4a2a5a",
                _ => tekst.TrimStart('#'),
            };
            // Only six characters pass, so three- or eight-digit forms that TryParseHtmlString
            // accepts still give the fully transparent (0,0,0,0).
            return hex.Length == 6 && ColorUtility.TryParseHtmlString("#" + hex, out var c) ? c : new Color(0, 0, 0, 0);
        }
    }
}
