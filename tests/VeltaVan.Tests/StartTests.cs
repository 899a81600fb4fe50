using System.Linq;
using Xunit;

namespace VeltaVan.Tests
{
    /// Het spel starten zoals ./speel dat doet, en een nieuw personage maken.
    public class StartTests
    {
        [Fact]
        public void StartBereiktHetHoofdmenu()
        {
            using var spel = new Spel().Speel("wacht 3\nscherm");
            Assert.True(spel.Toont("Nieuw personage"), string.Join("\n", spel.Scherm()));
            Assert.True(spel.Toont("Server: 127.0.0.1:" + spel.Server.Poort));
            Assert.Equal("GET /api/spel", spel.Verzoeken.First(v => v.StartsWith("GET /api")));
        }

        [Fact]
        public void NieuwPersonageLandtInHetSpel()
        {
            using var spel = new Spel().Speel(string.Join("\n",
                "wacht 3", "klik Nieuw personage", "wacht 0.5", "klik 630 287", "typ Piet Puk", "klik Snel",
                "klik Volgende", "wacht 1", "klik Kies je startplek", "wacht 2", "klik Kies op doel", "wacht 1",
                "klik Op straat beginnen", "wacht 1", "klik Vaartstad", "wacht 2", "klik 1000 340", "wacht 2",
                "klik Vaartbroek", "wacht 1", "klik Hier begin ik", "wacht 2", "klik Overslaan ›", "wacht 3", "scherm"));
            Assert.True(spel.ZagInVolgorde("GET /api/spel", "GET /api/kaart/wereld", "GET /api/doelen",
                "GET /api/kaart/stad/vaartstad", "POST /api/spelers", "GET /api/ik"), string.Join("\n", spel.Verzoeken));
            string nieuw = spel.Verzoeken.Single(v => v.StartsWith("POST /api/spelers"));
            Assert.Contains("\"straatnaam\":\"Piet Puk\"", nieuw);
            Assert.Contains("\"wijk\":\"vaartbroek\"", nieuw);
            Assert.Contains("\"zelfbeeld\":\"snel\"", nieuw);
            Assert.True(spel.Toont("Vrij. Kies een klus."), string.Join("\n", spel.Scherm()));
            Assert.True(spel.Toont("CASH"));
        }
    }
}
