/*
 * Checks three geometry rules of Straatwereld: corner order and rotation of a turned lot, roof
 * ridge height against the drawn height, and which side of a large area faces the centre. Each
 * test creates the world through its non-public constructor and sets only the private fields it
 * needs. It then calls private methods by name. A null target reaches the static ones.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using VeltaVan.Net;
using VeltaVan.Straat;
using Xunit;

namespace VeltaVan.Tests
{
    /// De regels waar de straat op rust: gedraaide kavels, daken en de voorkant van een groot vlak.
    /// De straatwereld houdt ze privé; ze worden via reflectie aangeroepen.
    public class StraatTests
    {
        /// <summary>
        /// Instance and static, public and private together, so one lookup finds both world methods
        /// such as G and static ones such as Hoek and Nok.
        /// </summary>
        const BindingFlags Alles = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// The true argument lets Activator use a non-public parameterless constructor.
        /// </summary>
        static Straatwereld Wereld() => (Straatwereld)Activator.CreateInstance(typeof(Straatwereld), true);

        static object Roep(object wie, string naam, params object[] args)
        {
            // Unwrapping the TargetInvocationException makes a failing private method report its
            // own exception type and message.
            try { return typeof(Straatwereld).GetMethod(naam, Alles).Invoke(wie, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>
        /// Fields are looked up on the runtime type, so these helpers also work on the nested
        /// GrootVlak object built in Vlak.
        /// </summary>
        static void Zet(object wie, string veld, object waarde) => wie.GetType().GetField(veld, Alles).SetValue(wie, waarde);
        static T Lees<T>(object wie, string veld) => (T)wie.GetType().GetField(veld, Alles).GetValue(wie);

        static void Dicht(Vector2 verwacht, object echt)
        {
            var v = (Vector2)echt;
            // The 1e-3 tolerance absorbs float rounding from the rotation.
            Assert.True((v - verwacht).magnitude < 1e-3f, $"{verwacht.x},{verwacht.y} verwacht, {v.x},{v.y} gekregen");
        }

        [Fact]
        public void GedraaidKavelDraaitOmZijnMidden()
        {
            var w = Wereld();
            // With unit axes the expected points below can be worked out by hand.
            Zet(w, "_as1", Vector2.right);
            Zet(w, "_as2", Vector2.up);
            var k = new Straatwereld.Kavel { R = new Rect(10, 20, 8, 4), Draai = 90f };

            // Hoek i en i + 1 begrenzen zijde i, met de normalen zuid, oost, noord, west.
            Vector2[] hoeken = { new Vector2(10, 20), new Vector2(18, 20), new Vector2(18, 24), new Vector2(10, 24) };
            for (int i = 0; i < 4; i++) Dicht(hoeken[i], Roep(null, "Hoek", k.R, i));

            // Een kwartslag tegen de klok in om (14, 22).
            Roep(w, "ZetDraai", k);
            // Worked example: corner (10, 20) lies at (-4, -2) from the centre (14, 22). A quarter
            // turn gives (2, -4), and adding the centre back gives (16, 18).
            Vector2[] gedraaid = { new Vector2(16, 18), new Vector2(16, 26), new Vector2(12, 26), new Vector2(12, 18) };
            for (int i = 0; i < 4; i++) Dicht(gedraaid[i], Roep(w, "G", hoeken[i]));
            // GN turns a direction without moving it, so down (0, -1) becomes right (1, 0).
            Dicht(Vector2.right, Roep(w, "GN", Vector2.down));

            Roep(w, "GeenDraai");
            // After GeenDraai, G returns its input unchanged.
            Dicht(hoeken[0], Roep(w, "G", hoeken[0]));
        }

        [Fact]
        public void PlatDakEindigtOpDeGevelEenSchuinDakErboven()
        {
            var plat = new Straatwereld.Kavel { R = new Rect(0, 0, 12, 10), Hoogte = 12f, Voet = 0.5f, DakVorm = 2 };
            // Assigning copies the Kavel, so the later Nok(plat) still sees DakVorm 2.
            var schuin = plat; schuin.DakVorm = 1;
            var breder = schuin; breder.R = new Rect(0, 0, 20, 14);

            // 12.5 is Hoogte 12 plus Voet 0.5, compared to three decimals.
            Assert.Equal(12.5f, (float)Roep(null, "Nok", plat), 3);
            Assert.True((float)Roep(null, "Nok", schuin) > 12.5f);
            Assert.True((float)Roep(null, "Nok", breder) > (float)Roep(null, "Nok", schuin));
            // VisHoogte gives the plain height 12 here, without Voet or roof.
            Assert.Equal(12f, (float)Roep(null, "VisHoogte", schuin), 3);

            // Een wolkenkrabber wordt lager getekend dan hij is; de nok volgt de tekening.
            var toren = new Straatwereld.Kavel { R = new Rect(0, 0, 30, 30), Hoogte = 350f, DakVorm = 2, Vorm = Straatwereld.VormWolkenkrabber };
            float vis = (float)Roep(null, "VisHoogte", toren);
            Assert.True(vis < 350f && vis > 30f);
            Assert.Equal(vis, (float)Roep(null, "Nok", toren), 3);
        }

        [Fact]
        public void GrootVlakKeertZijnVoorkantNaarHetHart()
        {
            var w = Wereld();
            Roep(w, "Laad", new KaartStad
            {
                id = "teststad", naam = "Teststad", punt = new[] { 5f, 52f }, continent = "europa",
                wijken = new[]
                {
                    new WijkVorm
                    {
                        id = "midden", naam = "Midden", welvaart = 1f,
                        vorm = new Vorm { p = new[] { 4.99f, 51.993f, 5.01f, 51.993f, 5.01f, 52.007f, 4.99f, 52.007f }, t = new[] { 0, 1, 2, 0, 2, 3 } },
                    },
                },
            });

            // Het hart ligt in rasterpunt (0, 0); elk vlak van 2 x 2 cellen ligt er aan één kant van.
            foreach (var (soort, i0, j0, voor) in new[]
            {
                ("station", 3, -1, 3), ("station", -5, -1, 1), ("techcampus", -1, 3, 0), ("ziekenhuis", -1, -5, 2),
            })
            {
                // A 2 x 2 area at (3, -1) covers cells 3 to 4 east of the heart and expects side
                // 3. The one at (-5, -1) lies west and expects side 1.
                var gv = Vlak(soort, i0, j0);
                Roep(w, "Ontwerp", gv);
                Assert.Equal(voor, Lees<int>(gv, "Voor"));
                Assert.Equal((voor + 2) % 4, Lees<int>(gv, "Buiten"));
            }

            // Luchthaven en haven: de baan of het water aan de lange kant weg van het hart.
            foreach (var soort in new[] { "luchthaven", "haven" })
            {
                var gv = Vlak(soort, 3, -1);
                Roep(w, "Ontwerp", gv);
                // At the same spot where a station gets side 3, these must not face side 1, and
                // they must still produce lots.
                Assert.NotEqual(1, Lees<int>(gv, "Voor"));
                Assert.NotEmpty(Lees<IList>(gv, "Kavels"));
            }
        }

        static object Vlak(string soort, int i0, int j0)
        {
            // GrootVlak is found among the nested types by name, including non-public ones.
            var gv = Activator.CreateInstance(typeof(Straatwereld).GetNestedType("GrootVlak", Alles), true);
            Zet(gv, "G", new GrotePlek { id = soort + i0 + j0, soort = soort });
            Zet(gv, "Plaats", "teststad");
            Zet(gv, "I0", i0); Zet(gv, "J0", j0); Zet(gv, "W", 2); Zet(gv, "H", 2);
            return gv;
        }
    }
}
