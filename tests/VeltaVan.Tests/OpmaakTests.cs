/*
 * Checks the formatting helpers against fixed strings. Money, counts and decimals follow
 * Taal.Huidig unless a language is passed in. Times gain an hours field once they reach an hour.
 * Ronde sets the round length that placeholders and Taal.T then fill in. The language and the
 * round length are static, so each test sets nl first.
 */
using VeltaVan.Ui;
using Xunit;

namespace VeltaVan.Tests
{
    /// Hoe getallen, geld, tijden en rondes op het scherm komen.
    public class OpmaakTests
    {
        [Fact]
        public void GetallenVolgenDeTaal()
        {
            Taal.Huidig = "nl";
            // With nl the thousands separator is a dot. The next line passes "en" explicitly,
            // which overrides Taal.Huidig for that one call.
            Assert.Equal("$12.847", Opmaak.Geld(12847));
            Assert.Equal("$1,234", Opmaak.Geld(1234, "en"));
            Assert.Equal("1.234.567", Opmaak.Aantal(1234567));
            Assert.Equal("2,5", Opmaak.Getal(2.5f));
            // Getal leaves off a zero fraction, while Getal1 keeps one decimal, so 3 becomes 3,0.
            Assert.Equal("3", Opmaak.Getal(3f));
            Assert.Equal("3,0", Opmaak.Getal1(3f));
            // 2345 becomes 2,3 km, a value given with one decimal and the unit.
            Assert.Equal("2,3 km", Opmaak.Afstand(2345));

            Taal.Huidig = "en";
            Assert.Equal("$12,847", Opmaak.Geld(12847));
            Assert.Equal("1,234.5", Opmaak.Getal1(1234.5f));
            Assert.Equal("2.5", Opmaak.Getal(2.5f));
            // Resets to nl so a later test that skips setting the language still starts from the
            // same one.
            Taal.Huidig = "nl";
        }

        [Fact]
        public void TijdEnDuur()
        {
            Taal.Huidig = "nl";
            Assert.Equal("0:59", Opmaak.Tijd(59));
            Assert.Equal("2:05", Opmaak.Tijd(125));
            // Seconds are padded to two digits. An hours field appears for 3725: 1 hour, 2 minutes
            // and 5 seconds.
            Assert.Equal("1:02:05", Opmaak.Tijd(3725));
            // 30 seconds still shows as 1 min, not 0.
            Assert.Equal("1 min", Opmaak.Duur(30));
            Assert.Equal("47 uur", Opmaak.Duur(47 * 3600));
            // 47 hours stays in hours but 48 becomes 2 dagen, so the switch to days lies above 47
            // hours.
            Assert.Equal("2 dagen", Opmaak.Duur(48 * 3600L));
        }

        [Fact]
        public void RondeZetDeTijdwoorden()
        {
            Taal.Huidig = "nl";
            Assert.Equal("6", Opmaak.Ronde(6));
            Assert.Equal(6, Opmaak.RondeUur);
            // %RU% is filled with the round length of 6 set by Ronde(6), and the lone % after 10
            // is left untouched.
            Assert.Equal("elke 6 uur, 10%", Opmaak.Tijdwoorden("elke %RU% uur, 10%"));
            Assert.Equal("huur $5 per 6 uur", Taal.T("panden_huur", "$5"));
            // Three rounds of 6 hours give 18 uur.
            Assert.Equal("18 uur", Opmaak.Rondes(3));

            // Called only for its effect: with 24-hour rounds, both the rent text and Rondes(2)
            // change wording.
            Opmaak.Ronde(24);
            Taal.Huidig = "en";
            Assert.Equal("rent $5 per 24 h", Taal.T("panden_huur", "$5"));
            Assert.Equal("2 days", Opmaak.Rondes(2));
            Taal.Huidig = "nl";
        }
    }
}
