using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace VeltaVan.Tests
{
    /// De fototour (-fotos MAP) en de grotestedentour in de straat (-straattour): ze lopen tot hun
    /// eind en sluiten het spel zelf af.
    public class TourTests
    {
        /// Een speler bij wie de wachtstappen van de tour meteen klaar zijn: een aanbod en een uitslag
        /// in ik.json (elke actie antwoordt dat bestand), een uitnodiging en een lopende groepsklus.
        static Spel SnelleSpel()
        {
            var spel = new Spel().MetLogin();
            spel.Pas("ik.json", s =>
            {
                var ik = JsonNode.Parse(s);
                var aanbod = ik["aanbod"];
                aanbod["aanwezig"] = true; aanbod["kan"] = true; aanbod["id"] = "tip-1"; aanbod["van"] = "Een kennis";
                aanbod["tekst"] = "Er staat een fiets los."; aanbod["klus"] = "Zakkenrollen"; aanbod["seconden_over"] = 600;
                var laatste = ik["laatste"];
                laatste["aanwezig"] = true; laatste["nummer"] = 1; laatste["naam"] = "Zakkenrollen";
                laatste["gelukt"] = true; laatste["tekst"] = "Gelukt.";
                return ik.ToJsonString();
            });
            spel.Pas("samen.json", s =>
            {
                var samen = JsonNode.Parse(s);
                samen["uitnodigingen"] = JsonNode.Parse("[{\"id\": 7, \"klus\": \"Winkel leeghalen\", \"leider\": \"Kees\", \"aantal\": 2, "
                    + "\"rollen\": 2, \"x\": 5.0302, \"y\": 52.0302, \"plek\": \"Oude Markt\", \"afstand\": 120, \"wacht_over\": 60, \"kan\": true, \"reden\": \"\"}]");
                samen["lobby"]["fase"] = "bezig";
                return samen.ToJsonString();
            });
            return spel;
        }

        /// Zoals Spel.Speel, maar met een langere grens dan diens 240 s: de hele tour duurt langer.
        /// Geeft true als het spel zelf stopte voor de invoer op was.
        static bool SpeelLang(Spel spel, int seconden, params string[] args)
        {
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false,
            };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Speler.dll"));
            foreach (string a in args) psi.ArgumentList.Add(a);
            psi.Environment["VELTAVAN_SERVER"] = spel.Server.Adres;
            psi.Environment["VELTAVAN_UPDATES"] = spel.Server.Adres;
            psi.Environment["SPELER_DATAMAP"] = spel.Prefs;
            using var p = Process.Start(psi);
            var fout = p.StandardError.ReadToEndAsync();
            var uit = p.StandardOutput.ReadToEndAsync();
            var klok = Stopwatch.StartNew();
            p.StandardInput.Write("wacht " + seconden + "\nstop\n");
            p.StandardInput.Close();
            if (!p.WaitForExit(seconden * 1000 + 60_000)) { p.Kill(true); throw new TimeoutException("het spel stopte niet"); }
            fout.Wait(); uit.Wait();
            return klok.Elapsed.TotalSeconds < seconden;
        }

        /// De genummerde foto's van de tour (000-menu, 001-...), op volgorde, elk een PNG ter grootte van het scherm.
        static string[] Stappen(string map)
        {
            var stappen = Directory.GetFiles(map, "???-*.png").Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < stappen.Length; i++)
            {
                Assert.StartsWith(i.ToString("000") + "-", stappen[i]);
                Assert.Equal((1280, 720), Png(Path.Combine(map, stappen[i])));
            }
            return stappen.Select(f => Regex.Replace(f, @"^\d{3}-|\.png$", "")).ToArray();
        }

        /// Breedte en hoogte uit de kop van een PNG; faalt als het geen PNG is.
        static (int, int) Png(string pad)
        {
            byte[] kop = new byte[24];
            using (var f = File.OpenRead(pad)) f.ReadExactly(kop);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, kop[..8]);
            return ((kop[16] << 24) | (kop[17] << 16) | (kop[18] << 8) | kop[19], (kop[20] << 24) | (kop[21] << 16) | (kop[22] << 8) | kop[23]);
        }

        static string Token(Spel spel) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(spel.Prefs, "prefs.json")))["strings"]["token@" + spel.Server.Adres]?.GetValue<string>();

        [Fact]
        public void FotosLooptDeHeleTourEnStopt()
        {
            using var spel = SnelleSpel();
            // De grote steden (ook Los Angeles, dat in beide rondes zit) laden hier niet: die
            // ronde dekt de straattour hieronder; de rest van de straat loopt wel.
            spel.Pas("routes.txt", s => s.Replace("GET  /api/kaart/stad/*",
                string.Concat(new[] { "5368361", "5128581", "292223", "2643743" }.Select(id => $"GET /api/kaart/stad/{id} ontbreekt.json\n")) + "GET  /api/kaart/stad/*"));
            // De wijkfoto's zoeken wijken op de specialiteiten van het spel (havenkwartier, ...).
            spel.Pas("stad.json", s => s.Replace("\"specialiteit\": \"haven\",", "\"specialiteit\": \"havenkwartier\","));
            string map = Path.Combine(spel.Map, "fotos");

            Assert.True(SpeelLang(spel, 600, "-fotos", map), "het spel stopte niet zelf");

            string[] stappen = Stappen(map);
            Assert.Equal("menu", stappen[0]);
            Assert.Equal("account-verwijderen", stappen[^1]);
            foreach (string stap in new[] { "eerste-aanbod", "moment", "eerste-uitslag", "account-koppelen", "uitslag", "klus-mislukt",
                         "samen-uitnodiging", "samen-lobby", "samen-bezig", "consigliere-antwoord", "kaart-reizen", "straat-zoom", "menu-in-spel" })
                Assert.Contains(stap, stappen);
            string[] meting = File.ReadAllLines(Path.Combine(map, "meting.txt"));
            Assert.Equal(new[] { "spel met klussenlijst", "spel, klussen op ervaring", "spel, klus bezig", "spel met Meer open" },
                meting.Select(r => Regex.Match(r, @"^\[Meting\] (.*?):").Groups[1].Value));
            // De straat maakt haar eigen foto's, en per toerstad een map.
            foreach (string foto in new[] { "zz-0-industrie.png", "zz-1-nacht.png", "zz-2-route-voorstel.png", "zz-5-botsing.png", Path.Combine("dorp", "zz-centrum.png") })
                Assert.True(File.Exists(Path.Combine(map, foto)), foto);

            Assert.True(spel.ZagInVolgorde("POST /api/spelers", "POST /api/aanbod/aannemen", "POST /api/klussen/", "GET /api/samen",
                "GET /api/kaart/stad/2747382", "POST /api/account/verwijderen"), string.Join("\n", spel.Verzoeken));
            Assert.Contains("\"straatnaam\":\"Foto", spel.Verzoeken.Single(v => v.StartsWith("POST /api/spelers")));
            Assert.Equal("tok-test", Token(spel));
        }

        [Fact]
        public void StraattourFotografeertDeGroteSteden()
        {
            using var spel = SnelleSpel();
            string map = Path.Combine(spel.Map, "fotos");

            spel.Speel("wacht 600", "-fotos", map, "-straattour");

            // Na de nieuwe speler en de eerste klus meteen de straat in, zonder account, panelen of kaart.
            string[] stappen = Stappen(map);
            Assert.Equal(new[] { "eerste-uitslag-open", "na-eerste-klus", "spel", "straat", "straat-zoom", "menu-in-spel", "account-verwijderen" },
                stappen[^7..]);
            Assert.DoesNotContain("account-koppelen", stappen);
            Assert.False(File.Exists(Path.Combine(map, "meting.txt")));
            foreach (string code in new[] { "la", "ny", "dubai", "londen" })
                foreach (string beeld in new[] { "laan", "centrum", "skyline" })
                    Assert.Equal((1920, 1080), Png(Path.Combine(map, $"zz-t-{code}-{beeld}.png")));
            Assert.True(File.Exists(Path.Combine(map, "zz-t-la-taxi-rit.png")));
            Assert.False(File.Exists(Path.Combine(map, "zz-1-nacht.png")));

            Assert.True(spel.ZagInVolgorde("POST /api/spelers", "GET /api/kaart/stad/5368361", "GET /api/kaart/stad/5128581",
                "GET /api/kaart/stad/292223", "GET /api/kaart/stad/2643743", "POST /api/account/verwijderen"), string.Join("\n", spel.Verzoeken));
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("GET /api/kaart/stad/2747382"));
            Assert.Equal("tok-test", Token(spel));
        }
    }
}
