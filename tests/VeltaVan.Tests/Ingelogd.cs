using System.Linq;
using Xunit;

namespace VeltaVan.Tests
{
    /// Wat de tests van de vensters delen: een speler met een bewaarde login, die het spel in gaat
    /// ("Verder spelen") en dan de commando's van de test doet.
    public abstract class Ingelogd
    {
        protected const string Binnen = "wacht 3\nklik Verder spelen\nwacht 2\n";

        private protected static Spel Speel(string commandos, System.Action<Spel> pas = null)
        {
            var spel = new Spel().MetLogin();
            pas?.Invoke(spel);
            return spel.Speel(Binnen + commandos);
        }

        private protected static string Uitleg(Spel spel) =>
            string.Join("\n", spel.Verzoeken) + "\n---\n" + string.Join("\n", spel.Scherm()) + "\n---\n" + spel.Fouten;

        private protected static void Zag(Spel spel, params string[] verzoeken)
        {
            Assert.True(spel.ZagInVolgorde(verzoeken), Uitleg(spel));
            Assert.DoesNotContain("Exception", spel.Fouten);
        }

        private protected static bool Uit(Spel spel, string knop, int n = -1) => spel.Scherm(n).Any(r => r.StartsWith("knop (uit): " + knop));
    }
}
