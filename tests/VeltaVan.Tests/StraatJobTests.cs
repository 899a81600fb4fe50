using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace VeltaVan.Tests
{
    /// De straat zoals een speler hem speelt: lopen en rijden, plekken en aanbod, zaken, taxi,
    /// mensen op straat en doelwitten. De speler begint in Vaartbroek, waar de straat meteen loopt.
    public class StraatJobTests
    {
        const string Binnen = "wacht 3\nklik Verder spelen\nwacht 3\n";

        // Past een stuk van een databestand aan; het stuk moet er precies één keer in staan.
        static void Vervang(Spel spel, string bestand, string oud, string nieuw) => spel.Pas(bestand, s =>
        {
            Assert.True(s.Split(oud).Length == 2, bestand + " mist of herhaalt: " + oud);
            return s.Replace(oud, nieuw);
        });

        // Vaartbroek met zijn midden op een andere plek: daar begint de speler.
        static void Midden(Spel spel, string lonLat) => Vervang(spel, "stad.json",
            "\"midden\": [5.03, 52.03],\n      \"km2\": 12,\n      \"inwoners\": 60000", "\"midden\": [" + lonLat + "],\n      \"km2\": 12,\n      \"inwoners\": 60000");

        static string Beeld(Spel spel, int n = -1) => string.Join("\n", spel.Scherm(n));

        // Waar het laatste scherm een tekst toont: x, y, breedte, hoogte.
        static (int x, int y, int b, int h) Vak(Spel spel, string tekst)
        {
            var m = Regex.Matches(spel.Uit, @"^\[(-?\d+),(-?\d+),(\d+),(\d+)\] [^:]+: " + Regex.Escape(tekst) + "$", RegexOptions.Multiline);
            Assert.True(m.Count > 0, "niet op het scherm: " + tekst);
            var g = m[^1].Groups;
            return (int.Parse(g[1].Value), int.Parse(g[2].Value), int.Parse(g[3].Value), int.Parse(g[4].Value));
        }

        static bool Overlapt((int x, int y, int b, int h) a, (int x, int y, int b, int h) c) =>
            a.x < c.x + c.b && c.x < a.x + a.b && a.y < c.y + c.h && c.y < a.y + a.h;

        // De plaatsen die de speler over de websocket doorgaf, als lengte- en breedtegraad.
        static (double x, double y)[] Posities(Spel spel) => spel.Server.Verzoeken
            .Select(v => Regex.Match(v, "^WS /api/straat/live .*\"x\":([-\\d.]+),\"y\":([-\\d.]+)"))
            .Where(m => m.Success)
            .Select(m => (double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)))
            .ToArray();

        [Fact]
        public void LopenNaarEenAndereWijkMeldtDeWijkBijDeServer()
        {
            using var spel = new Spel().MetLogin();
            // Vlak bij de rand met het Havenkwartier, dat ten zuiden ligt; (640, 680) is zo'n
            // veertig meter ten zuiden van de speler.
            Midden(spel, "5.03, 52.0202");
            spel.Speel(Binnen + "klik De straat op\nwacht 1\nklik 640 680\nwacht 0.3\nscherm\ntoets W\nwacht 0.3\nscherm\n"
                + "klik 640 680\nwacht 10\nscherm");
            Assert.True(spel.Toont("Onderweg", 0), Beeld(spel, 0));
            Assert.Contains(spel.Scherm(0), r => r.Contains("WASD of pijltjes: lopen"));
            // Een toets neemt het over van de route.
            Assert.False(spel.Toont("Onderweg", 1), Beeld(spel, 1));
            // Het verversen van de stand onderweg laat de straat open.
            Assert.Contains(spel.Scherm(2), r => r.Contains("WASD of pijltjes: lopen"));
            Assert.True(spel.ZagInVolgorde("GET /api/kaart/stad/vaartstad", "GET /api/straat/plekken/vaartstad", "POST /api/rijden/havenkwartier"),
                string.Join("\n", spel.Verzoeken));
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/rijden/vaartbroek"));
        }

        [Fact]
        public void EStaptInEnWeerUit()
        {
            using var spel = new Spel().MetLogin();
            Vervang(spel, "ik.json", "\"voertuig\": {\n    \"soort\": \"\",\n    \"naam\": \"\",",
                "\"voertuig\": {\n    \"soort\": \"hatchback\",\n    \"naam\": \"Golf\",");
            spel.Speel(Binnen + "klik De straat op\nwacht 1\nscherm\ntoets E\nwacht 0.3\nscherm\ntoets E\nwacht 0.3\nscherm");
            Assert.True(spel.Toont("Instappen: Golf (E)", 0), Beeld(spel, 0));
            Assert.True(spel.Toont("Vaartstad · $500 · te voet", 0));
            Assert.True(spel.Toont("Vaartstad · $500 · in je Golf", 1), Beeld(spel, 1));
            Assert.True(spel.Toont("Uitstappen (E)", 1));
            Assert.True(spel.Toont("Vaartstad · $500 · te voet", 2), Beeld(spel, 2));
        }

        [Fact]
        public void RouteLooptOverDeWegTotDePlek()
        {
            // Erheen bij een klus op een plek: de route loopt om de blokken heen en blijft niet
            // steken in een steeg.
            using var spel = new Spel().MetLogin().Speel(Binnen + "klik Erheen\nwacht 12\nscherm");
            Assert.True(spel.Toont("Onderweg", 0), Beeld(spel, 0));
            var p = Posities(spel);
            double meters = Math.Sqrt(Math.Pow((p[^1].x - p[0].x) * 68600, 2) + Math.Pow((p[^1].y - p[0].y) * 110570, 2));
            Assert.True(meters > 40, $"{meters:0} m gelopen");
        }

        [Fact]
        public void PlekInDeStraatStartEenKlus()
        {
            using var spel = new Spel().MetLogin();
            // Het fietsenrek staat op de stoep naast de speler.
            Vervang(spel, "plekken.json", "\"pos\": [0.58, 0.5]", "\"pos\": [0.509, 0.494]");
            spel.Speel(Binnen + "klik De straat op\nwacht 1\nscherm\nklik Fiets jatten\nwacht 1");
            Assert.True(spel.Toont("Fietsenrek aan de vaart"), Beeld(spel));
            Assert.True(spel.Toont("Fietsenrek · nog 4 van 6"));
            string post = spel.Verzoeken.Single(v => v.StartsWith("POST /api/klussen/"));
            Assert.StartsWith("POST /api/klussen/fietsendiefstal?plek=rek-1&lon=5.03", post);
            Assert.Contains("&lat=52.02", post);
        }

        [Fact]
        public void GrotePlekkenStaanInDeStraatZonderFout()
        {
            // De plekken-data die meekomt heeft een luchthaven, een haven en een station; de speler
            // begint bij het station, waar de stationshal op de voorkant van het station ligt.
            using var spel = new Spel().MetLogin();
            Midden(spel, "5.02757, 52.02774");
            Vervang(spel, "plekken.json", "\"stad\": \"vaartstad\",", "\"stad\": \"vaartstad\",\n  \"starten_m\": 40,");
            spel.Speel(Binnen + "klik Je plek\nwacht 1\nscherm\nklik De straat op\nwacht 1.5\nscherm\nklik Een trein nemen\nwacht 1");
            Assert.True(spel.Toont("Station Vaartstad", 0), Beeld(spel, 0));
            Assert.True(spel.Toont("Binnenhaven", 0));
            Assert.True(spel.Toont("Stationshal", 1), Beeld(spel, 1));
            Assert.True(spel.Toont("Zakkenrollen in de hal", 1));
            Assert.True(spel.Toont("−10 hitte · afkoeltijd 4 u", 1));
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("POST /api/afkoelen/trein-nemen?plek=hal-1&lon="));
            Assert.DoesNotContain("Exception", spel.Fouten);
            Assert.Contains("[Straat groot] luchthaven 4x3, haven 2x3, station 2x2", spel.Fouten);
        }

        [Fact]
        public void AanbodInDeStraatAannemen()
        {
            using var spel = new Spel().MetLogin();
            Vervang(spel, "ik.json", "\"aanbod\": {\n    \"aanwezig\": false,", "\"aanbod\": {\n    \"aanwezig\": true, \"kan\": true, \"seconden_over\": 600,");
            Vervang(spel, "ik.json", "\"van\": \"\",\n    \"tekst\": \"\",\n    \"plek\": \"\",\n    \"doel\": {\n      \"zaak\": \"\",\n      \"naam\": \"\",",
                "\"van\": \"Ome Joop\",\n    \"tekst\": \"Er staat een bestelbus open.\",\n    \"plek\": \"\",\n    \"doel\": {\n      \"lon\": 5.03055, \"lat\": 52.0299,\n      \"zaak\": \"zaak-1\",\n      \"naam\": \"Café De Sluis\",");
            // Alleen het aanbod heeft een knop Erheen.
            Vervang(spel, "klussen.json", "\"erheen\": true", "\"erheen\": false");
            spel.Speel(Binnen + "klik Erheen\nwacht 1.5\nscherm\nklik Ja, doen\nwacht 1");
            Assert.True(spel.Toont("Café De Sluis"), Beeld(spel));
            Assert.True(spel.Toont("Hier wachten ze op je."));
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("POST /api/aanbod/aannemen?lon=5.03"));
        }

        [Fact]
        public void ZaakInDeStraatBekijken()
        {
            using var spel = new Spel().MetLogin();
            Vervang(spel, "zaken.json", "\"pos\": [0.42, 0.6]", "\"pos\": [0.507, 0.497]");
            spel.Speel(Binnen + "klik De straat op\nwacht 1.5\nklik Café De Sluis\nwacht 1\nscherm\nklik Bekijken\nwacht 1\nscherm");
            Assert.True(spel.Toont("Café · lokaal · 40% vol", 0), Beeld(spel, 0));
            Assert.True(spel.Toont("Van de buurt · Vaartbroek", 0));
            // Bekijken opent de panden in het spelscherm.
            Assert.True(spel.Toont("HIER IN VAARTBROEK", 1), Beeld(spel, 1));
        }

        [Fact]
        public void TaxiRitWordtBetaaldEnHetGeldVerversd()
        {
            using var spel = new Spel().MetLogin().Speel(Binnen + "klik Erheen\nwacht 1\nscherm\nklik Taxi · $12\nwacht 1\nscherm");
            Assert.True(spel.Toont("Taxi · $12", 0), Beeld(spel, 0));
            Assert.True(spel.Toont("Je taxi komt eraan…", 1), Beeld(spel, 1));
            Assert.True(spel.ZagInVolgorde("GET /api/straat/taxi?van=5.03", "POST /api/straat/taxi", "GET /api/ik"), string.Join("\n", spel.Verzoeken));
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("POST /api/straat/taxi {\"van\":[5.03") && v.Contains("\"naar\":[5.034"));
        }

        [Fact]
        public void ChauffeurDieNietKomtToontDeRedenVanDeServer()
        {
            using var spel = new Spel().MetLogin();
            Vervang(spel, "ik.json", "\"chauffeur\": \"\"", "\"chauffeur\": \"Bram\"");
            spel.Zet("chauffeur-fout.json", "{\"detail\": \"Bram neemt niet op.\"}");
            spel.Pas("routes.txt", s => Regex.Replace(s, "(?m)^POST /api/straat/chauffeur .*$", "POST /api/straat/chauffeur chauffeur-fout.json 409"));
            spel.Speel(Binnen + "klik Erheen\nwacht 1\nklik Bel je chauffeur\nwacht 1\nscherm");
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("POST /api/straat/chauffeur {\"van\":"));
            Assert.True(spel.Toont("Bram neemt niet op."), Beeld(spel));
            Assert.False(spel.Toont("komt je halen"));
        }

        [Fact]
        public void SpelerOpStraatBeroven()
        {
            // Kees komt over de websocket; een tik op hem, op (449, 128) net onder zijn naam, geeft
            // zijn kaart.
            using var spel = new Spel().MetLogin().Speel(Binnen + "klik De straat op\nwacht 1.5\nklik 449 128\nwacht 1\nscherm\nklik Beroven\nwacht 1\nscherm");
            Assert.Contains(spel.Server.Verzoeken, v => v.StartsWith("WS /api/straat/live {\"x\":5.03"));
            Assert.True(spel.Toont("Loopjongen · [VJ] Clanlid · Vriend", 0), Beeld(spel, 0));
            Assert.True(spel.ZagInVolgorde("GET /api/straat/live/2", "POST /api/straat/live/2/beroven {\"openlijk\":false}", "GET /api/ik"),
                string.Join("\n", spel.Verzoeken));
            Assert.True(spel.Toont("Kees kijkt je schuin aan.", 1), Beeld(spel, 1));
            // Terug in het spel staat het paneel van de bus niet over dat van Kees.
            Assert.True(spel.Toont("Buslijn 3", 1));
            foreach (string bus in new[] { "Buslijn 3", "Volgen", "Klus starten" })
                foreach (string kees in new[] { "Kees kijkt je schuin aan.", "Beroven", "Crew vormen" })
                    Assert.False(Overlapt(Vak(spel, bus), Vak(spel, kees)), bus + " ligt over " + kees);
        }

        [Fact]
        public void BendeOntmoetingKiesDoorlopen()
        {
            using var spel = new Spel().MetLogin();
            // De groep hangt op de hoek bij de speler.
            Vervang(spel, "bendes.json", "\"x\": 0.3,\n      \"y\": 0.7", "\"x\": 0.5033,\n      \"y\": 0.51");
            Vervang(spel, "bendes.json",
                "\"ontmoeting\": {\"groep\": \"\", \"soort\": \"\", \"tekst\": \"\", \"bedrag\": 0, \"kans_weg\": 0, \"seconden\": 0, \"keuzes\": []}",
                "\"ontmoeting\": {\"groep\": \"bende-1\", \"soort\": \"jongeren\", \"tekst\": \"Ze versperren je de weg.\", \"bedrag\": 20, \"kans_weg\": 60, \"seconden\": 30, "
                + "\"keuzes\": [{\"id\": \"betalen\", \"tekst\": \"\"}, {\"id\": \"weglopen\", \"tekst\": \"\"}]}");
            spel.Speel(Binnen + "klik De straat op\nwacht 1\nscherm\nklik Doorlopen (60%)\nwacht 1\nscherm");
            Assert.True(spel.Toont("Vaartstad · $500 · te voet", 0), Beeld(spel, 0));
            Assert.True(spel.Toont("Hangjongeren", 0));
            Assert.True(spel.Toont("Ze versperren je de weg.", 0));
            Assert.True(spel.Toont("Betalen", 0));
            Assert.True(spel.ZagInVolgorde("POST /api/straat/bendes/bende-1/weglopen", "GET /api/ik"), string.Join("\n", spel.Verzoeken));
        }

        [Fact]
        public void DoelwitBijZijnHalteStartEenKlusEnEenKlusMetWagenLooptErheen()
        {
            using var spel = new Spel().MetLogin();
            // Fiets jatten gebeurt nu bij de bus: een klus met een wagen als plek.
            Vervang(spel, "klussen.json", "\"id\": \"rek-1\",", "\"id\": \"bus-3\",");
            Vervang(spel, "klussen.json", "\"wagen\": false,", "\"wagen\": true,");
            spel.Speel(Binnen + "klik De straat op\nwacht 1\nscherm\nklik Klus starten\nwacht 1\ntoets Escape\nwacht 0.3\nklik Erheen\nwacht 0.3\nscherm");
            Assert.True(spel.Toont("Buslijn 3", 0), Beeld(spel, 0));
            Assert.True(spel.Toont("nog 2 van 3", 0));
            Assert.True(spel.Toont("Zakkenrollen in de bus", 0));
            string post = spel.Verzoeken.Single(v => v.StartsWith("POST /api/klussen/"));
            Assert.StartsWith("POST /api/klussen/bus-zakkenrollen?plek=bus-3&lon=5.03", post);
            // De klus laat de straat open; terug in het spel (Escape) loopt Erheen bij de klus met de
            // wagen naar de bus.
            Assert.True(spel.Toont("Onderweg", 1), Beeld(spel, 1));
            Assert.False(spel.Toont("De plekken worden nog geladen", 1));
        }
    }
}
