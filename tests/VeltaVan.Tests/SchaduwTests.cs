/*
 * Drives the shadow-side screens through scripts of keys, clicks and typing. It then asserts which
 * requests the server saw and which lines each scherm printout showed. A test can first change the
 * data files through Spel.Pas, either inline or with helpers such as Wapenhandelaar and
 * Nachtrapport, so it starts from another player or report. Screen indexes count scherm printouts
 * from 0, and no index means the last one.
 */
using System.Linq;
using Xunit;

namespace VeltaVan.Tests
{
    /// De schaduwkant en het overzicht van een speler die al verder is: netwerk, sporen, papieren,
    /// bezit en witwassen, leger, jijzelf, ranglijsten, krant en de raad, bereikt met de toetsen en
    /// klikken van een speler.
    public class SchaduwTests : Ingelogd
    {
        /// <summary>
        /// Matches by prefix, so a request with a query or body counts when only its start is
        /// given. It proves that a request happened once or not at all.
        /// </summary>
        static int Aantal(Spel spel, string verzoek) => spel.Verzoeken.Count(v => v.StartsWith(verzoek));

        // Rank 10 met wapenhandel op vakniveau 4: genoeg voor het leger.
        static void Wapenhandelaar(Spel spel) => spel.Pas("ik.json", s => s
            .Replace("\"rank_nr\": 9", "\"rank_nr\": 10")
            .Replace("\"loopbanen\": [", "\"loopbanen\": [{\"id\": \"wapens\", \"naam\": \"Wapenhandel\", \"vakniveau\": 4, \"actief\": true},"));

        [Fact]
        public void NetwerkBetaaltLeertKennenEnTrektNa()
        {
            // The coordinate click at 400 288 comes just before typing Rinus, selecting the field
            // the name goes into. The second Natrekken click then sends it.
            using var spel = Speel(string.Join("\n",
                "toets N", "wacht 1", "scherm", "klik Envelop ($100)", "wacht 1", "klik Kennismaken ($500)", "wacht 1",
                "klik Natrekken", "wacht 0.3", "scherm", "klik 400 288", "typ Rinus", "klik Natrekken", "wacht 1"));
            // The natrekken body carries the typed name and contact 1, after the envelope payment,
            // a player reload and the introduction.
            Zag(spel, "GET /api/netwerk", "POST /api/netwerk/contact/1/betalen", "GET /api/ik",
                "POST /api/netwerk/kennismaken/ambtenaar", "POST /api/netwerk/natrekken {\"straatnaam\":\"Rinus\",\"contact\":1}");
            // Screen 0 is the network before any payment, with the contact line and the count of 1
            // of 2 contacts.
            Assert.True(spel.Toont("Agent De Wit · Wijkagent · Vaartstad, Laagland", 0), Uitleg(spel));
            Assert.True(spel.Toont("Contacten 1 / 2", 0));
            // Zonder straatnaam trekt niemand iets na.
            Assert.True(Uit(spel, "Natrekken", 1), Uitleg(spel));
            // Screen 1 comes after the first Natrekken click opened the form, listing the contact
            // with its $200 price.
            Assert.True(spel.Toont("Wijkagent Agent De Wit ($200)", 1));
        }

        [Fact]
        public void SporenOnderzoektMisleidtDreigtEnHandelt()
        {
            // Alpha5 is the 5 key on the top row. The script goes through three tabs in order: the
            // case, Jouw daden and Kennis. Each typed name follows a click on a field point.
            using var spel = Speel(string.Join("\n",
                "toets Alpha5", "wacht 1", "scherm", "klik Rondvragen ($50)", "wacht 1", "klik Wijkagent Agent De Wit ($100)", "wacht 1",
                "klik Jouw daden", "wacht 0.3", "klik 400 225", "typ Kees", "klik Vals spoor ($100)", "wacht 1",
                "klik 400 381", "typ Rinus", "klik Versturen ($50)", "wacht 1", "klik Saboteren ($250)", "wacht 1",
                "klik Kennis", "wacht 0.3", "klik Kopen ($300)", "wacht 1", "klik 400 305", "typ Kees", "klik Verkopen ($2.000)", "wacht 1"));
            // The flag body carries klasse middel and the letter body carries soort zacht,
            // although the script never picks either. The sale price goes out as 2000 while the
            // button reads $2.000 in the nl format.
            Zag(spel, "GET /api/sporen", "POST /api/sporen/zaak/1/rondvragen", "POST /api/sporen/zaak/1/natrekken {\"contact\":1}",
                "POST /api/sporen/daad/4/vlag {\"straatnaam\":\"Kees\",\"klasse\":\"middel\"}",
                "POST /api/sporen/dreigbrief {\"straatnaam\":\"Rinus\",\"soort\":\"zacht\"}", "POST /api/sporen/sabotage/12",
                "POST /api/sporen/aanbod/9/aannemen", "POST /api/sporen/kennis/7/verkopen {\"straatnaam\":\"Kees\",\"prijs\":2000}");
            Assert.True(spel.Toont("Inbraak  · Vaartbroek · gisteren", 0), Uitleg(spel));
            // ×1,5 shows the nl decimal comma.
            Assert.True(spel.Toont("· Zwak · past bij Rinus · ×1,5 · buurman, gisteren", 0));
            Assert.True(spel.Toont("Koppelen kan vanaf 80% met een doorslaggevend spoor.", 0));
        }

        [Fact]
        public void PapierenAannemenEnVernietigen()
        {
            using var spel = Speel(string.Join("\n",
                "toets X", "wacht 1", "scherm", "klik Aannemen", "wacht 1", "klik Vernietigen", "wacht 1"));
            // A GET /api/ik sits between taking and destroying p1, so taking papers reloads the
            // player.
            Zag(spel, "GET /api/identiteit", "POST /api/identiteit/aannemen/p1", "GET /api/ik", "POST /api/identiteit/vernietigen/p1");
            Assert.True(spel.Toont("Op straat: Speler · op papier: je eigen naam", 0), Uitleg(spel));
            Assert.True(spel.Toont("Matige vervalsing · uit Laagland · slijtage 10%", 0));
            // Onderduiken is checked as a disabled button on screen 0.
            Assert.True(Uit(spel, "Onderduiken", 0));
            // Met eigen papieren meldt de bovenbalk niets.
            Assert.False(spel.Toont("andere papieren", 0));
        }

        [Fact]
        public void OndergedokenDuiktOpVanuitDeStatus()
        {
            // No key is pressed: the data marks the player as hidden in both the status and the
            // flag, so Opduiken sits on the start screen.
            using var spel = Speel(string.Join("\n", "scherm", "klik Opduiken", "wacht 1"), s => s.Pas("ik.json", t => t
                .Replace("\"status\": \"vrij\"", "\"status\": \"ondergedoken\"").Replace("\"ondergedoken\": false", "\"ondergedoken\": true")));
            // After opduiken the player is fetched again.
            Zag(spel, "GET /api/ik", "POST /api/identiteit/opduiken", "GET /api/ik");
            Assert.True(spel.Toont("ondergedoken", 0), Uitleg(spel));
        }

        [Fact]
        public void BezitWastVerkooptEnGaatNaarVastgoed()
        {
            // Choosing 50% makes the amount 250, so the button reads Was $250 and the body carries
            // that. The first Verkopen click only turns the button into Zeker? $200, and the
            // second click sells.
            using var spel = Speel(string.Join("\n",
                "toets B", "wacht 1", "scherm", "klik 50%", "klik Was $250", "wacht 1", "klik Verkopen ($200)", "wacht 0.3", "scherm",
                "klik Zeker? $200", "wacht 1", "klik Vastgoed te koop", "wacht 1"));
            Zag(spel, "GET /api/bezit", "POST /api/bezit/witwassen {\"bedrag\":250}", "POST /api/bezit/1/verkopen", "GET /api/imperium");
            // The raid chance names the 6-hour round and uses the nl comma.
            Assert.True(spel.Toont("Kans op een inval in de komende 6 uur: 0,0%", 0), Uitleg(spel));
            Assert.True(spel.Toont("Gouden horloge · Laagland", 0));
            // Verkopen vraagt eerst of je het zeker weet.
            Assert.Equal(1, Aantal(spel, "POST /api/bezit/1/verkopen"));
            Assert.True(spel.Toont("Zeker? $200", 1));
        }

        [Fact]
        public void WitwaskanalenWassenEnKopenGoud()
        {
            // Choosing 25% gives 125, half of the 250 from the 50% test. The same 125 then feeds
            // both the channel and the gold purchase, and Terug returns to bezit, which is fetched
            // again.
            using var spel = Speel(string.Join("\n",
                "toets B", "wacht 1", "klik Kanalen, geldhuis en fiscus ›", "wacht 1", "scherm", "klik 25%", "klik Was $125", "wacht 1",
                "klik Koop $125", "wacht 1", "klik Terug", "wacht 1"));
            Zag(spel, "GET /api/bezit", "GET /api/witwassen", "POST /api/witwassen/kanaal/snackbar {\"bedrag\":125}",
                "POST /api/witwassen/markt/goud/kopen {\"bedrag\":125}", "GET /api/bezit");
            Assert.True(spel.Toont("Onder $10.000 onverklaard begint de fiscus niet.", 0), Uitleg(spel));
            // One row joins the round limit, the costs and the declared share, with the round
            // length of 6 hours filled in.
            Assert.True(spel.Toont("Nu nog $1.000 van $1.000 (per 6 uur)  ·  15% kosten  ·  40% verklaard", 0));
            // Uitbouwen and Verkoop alles are both off on screen 0.
            Assert.True(Uit(spel, "Uitbouwen $10.000", 0));
            Assert.True(Uit(spel, "Verkoop alles", 0));
        }

        [Fact]
        public void LegerRichtOpMetGeldEnMetMacht()
        {
            // Wapenhandelaar lifts the player over the army threshold. The name is typed once and
            // kept, and Met macht changes the route before the second Oprichten.
            using var spel = Speel(string.Join("\n",
                "toets Q", "wacht 1", "scherm", "klik 300 212", "typ De Wolven", "klik Oprichten", "wacht 1",
                "klik Met macht", "wacht 0.3", "klik Oprichten", "wacht 1"), Wapenhandelaar);
            // Switching the route to macht also changes the body from basis HL and contact 0 to
            // basis LL and contact 1.
            Zag(spel, "GET /api/leger", "POST /api/leger/oprichten {\"naam\":\"De Wolven\",\"route\":\"geld\",\"basis\":\"HL\",\"contact\":0}",
                "POST /api/leger/oprichten {\"naam\":\"De Wolven\",\"route\":\"macht\",\"basis\":\"LL\",\"contact\":1}");
            // Zonder naam richt niemand een leger op.
            Assert.True(Uit(spel, "Oprichten", 0), Uitleg(spel));
            Assert.True(spel.Toont("Hoogland (30)", 0));
        }

        [Fact]
        public void LegerBlijftWegOnderDeDrempel()
        {
            // Rank 9 zonder wapenhandel of geweld: de toets doet niets.
            using var spel = Speel("toets Q\nwacht 1\nscherm");
            // A prefix count of zero shows that no army request went out at all.
            Assert.Equal(0, Aantal(spel, "GET /api/leger"));
            Assert.False(spel.Toont("Huurlingenleger"), Uitleg(spel));
        }

        [Fact]
        public void JijKoeltAfEnToontDeRangen()
        {
            // Doen · $0 is the cooling action on the Alpha1 screen. The label Alle rangen has two
            // spaces before ›, and the click must match it exactly.
            using var spel = Speel(string.Join("\n",
                "toets Alpha1", "wacht 1", "scherm", "klik Doen · $0", "wacht 1", "klik Alle rangen  ›", "wacht 1"));
            // The cooling action posts to thuisblijven, then the ranks list is fetched.
            Zag(spel, "GET /api/invloed", "POST /api/afkoelen/thuisblijven", "GET /api/ranks");
            Assert.True(spel.Toont("Straatwerk · vakniveau 1/5", 0), Uitleg(spel));
            Assert.True(spel.Toont("+5/u   100 / 100", 0));
            // −5 uses a minus sign, not a hyphen, so the match needs that character.
            Assert.True(spel.Toont("−5 hitte · afkoeltijd 24 u", 0));
        }

        [Fact]
        public void RanglijstKiestSoortEnBereikEnDeLadder()
        {
            // Screen 0 is taken after R, and screen 1 after F4 opened the ladder.
            using var spel = Speel(string.Join("\n",
                "toets R", "wacht 1", "scherm", "klik Clans", "wacht 1", "klik Vaartstad", "wacht 1", "toets F4", "wacht 1", "scherm"));
            // Each tab click fetches again with soort and bereik in the query, starting from
            // schaduw and land.
            Zag(spel, "GET /api/ranglijst?soort=schaduw&bereik=land", "GET /api/ranglijst?soort=clans&bereik=land",
                "GET /api/ranglijst?soort=clans&bereik=stad", "GET /api/ranks");
            Assert.True(spel.Toont("Jij staat op plek 2 van 2 · $500", 0), Uitleg(spel));
            Assert.True(spel.Toont("Speler [De Vaartjongens]", 0));
            // The experience still needed uses the nl thousands dot.
            Assert.True(spel.Toont("Nog 3.800 ervaring tot Baas (niveau 28)", 1), Uitleg(spel));
            Assert.True(spel.Toont("Onderbaas  JIJ", 1));
        }

        /// <summary>
        /// Turns the stored night report on, with a title and one line, so it shows at the start.
        /// </summary>
        static void Nachtrapport(Spel spel) => spel.Pas("nachtrapport.json", s => s
            .Replace("\"aanwezig\": false", "\"aanwezig\": true").Replace("\"onder\": \"\"", "\"onder\": \"Terwijl je sliep\"")
            .Replace("\"regels\": []", "\"regels\": [\"Je snackbar bracht $120 op.\"]"));

        [Fact]
        public void NachtrapportKrantEnKroniek()
        {
            using var spel = Speel(string.Join("\n",
                "scherm", "klik Lees de krant", "wacht 1", "klik Land", "wacht 1", "scherm", "toets Alpha0", "wacht 1", "scherm"),
                Nachtrapport);
            // The report is read first, then the paper for the city, then for the country after
            // Land, then the chronicle on the 0 key.
            Zag(spel, "GET /api/krant/nachtrapport", "GET /api/krant?bereik=stad", "GET /api/krant?bereik=land", "GET /api/kroniek");
            // Report lines are shown with a bullet.
            Assert.True(spel.Toont("• Je snackbar bracht $120 op.", 0), Uitleg(spel));
            Assert.True(spel.Toont("Fietsen verdwijnen aan de vaart", 1));
            Assert.True(spel.Toont("Vaartstad opende zijn straten.", 2));
        }

        [Fact]
        public void NachtrapportKomtEenKeerPerStart()
        {
            // After Sluiten the six-second wait lets the player be fetched again at least once
            // more.
            using var spel = Speel("klik Sluiten\nwacht 6\nscherm", Nachtrapport);
            Assert.True(Aantal(spel, "GET /api/ik") >= 2, Uitleg(spel));
            // One report fetch against two or more player fetches, and the title gone from the
            // last screen, show the report comes once per start.
            Assert.Equal(1, Aantal(spel, "GET /api/krant/nachtrapport"));
            Assert.False(spel.Toont("Terwijl je sliep"));
        }

        [Fact]
        public void RaadStemtZetEenEnvelopEnHandelt()
        {
            // Voor votes yes on item 1. The reward 1500 and the land hl go into two fields found
            // by point, and the amount 5 goes into the market field.
            using var spel = Speel(string.Join("\n",
                "toets Y", "wacht 1", "scherm", "klik Voor", "wacht 1", "klik Enveloppen", "wacht 0.3", "klik 400 330", "typ 1500",
                "klik 600 330", "typ hl", "klik Op straat leggen", "wacht 1", "klik Markt", "wacht 0.3", "klik 400 205", "typ 5",
                "klik Opkopen", "wacht 1", "scherm"));
            // Typed hl goes out as HL, and loopbaan straat and schaal 1 come without any choice in
            // the script. Opkopen sends richting op with an empty land.
            Zag(spel, "GET /api/raad/tafel", "POST /api/raad/stem/1 {\"ja\":true}",
                "POST /api/raad/envelop {\"loopbaan\":\"straat\",\"schaal\":1,\"land\":\"HL\",\"beloning\":1500}",
                "POST /api/raad/markt {\"product\":\"cannabis\",\"richting\":\"op\",\"eenheden\":5,\"land\":\"\"}");
            Assert.True(spel.Toont("2 stoelen aan deze tafel, 1 leeg. In de wereld zijn er 12.", 0), Uitleg(spel));
            // Screen 1 shows the maximum of 10 units with the buy and dump prices in the nl
            // format.
            Assert.True(spel.Toont("hoogstens 10  ·  opkopen $4.500  ·  dumpen $3.500", 1), Uitleg(spel));
        }

        [Fact]
        public void BeloningOnderHetMinimumGaatNietOpStraat()
        {
            // 12x holds a letter. Three backspaces empty the field before 999 is typed, which is
            // below the minimum reward, so the button stays off both times.
            using var spel = Speel(string.Join("\n",
                "toets Y", "wacht 1", "klik Enveloppen", "wacht 0.3", "klik 400 330", "typ 12x", "wacht 0.2", "scherm",
                "toets Backspace", "toets Backspace", "toets Backspace", "typ 999", "wacht 0.2", "scherm", "klik Op straat leggen", "wacht 1"));
            Assert.True(Uit(spel, "Op straat leggen", 0), Uitleg(spel));
            Assert.True(Uit(spel, "Op straat leggen", 1), Uitleg(spel));
            // The click on the disabled button sends no envelope.
            Assert.Equal(0, Aantal(spel, "POST /api/raad/envelop"));
        }

        [Fact]
        public void RaadspostKooptUitEnSluitMetZ()
        {
            // Z opens the council post, and the second Z closes it.
            using var spel = Speel(string.Join("\n",
                "toets Z", "wacht 1", "scherm", "klik Uitkopen ($2.000)", "wacht 1", "toets Z", "wacht 0.3", "scherm"));
            // Buying out choice 2 reloads the player.
            Zag(spel, "GET /api/raad", "POST /api/raad/keuze/2/uitkopen", "GET /api/ik");
            // The share keeps one decimal: 5,0%.
            Assert.True(spel.Toont("Kees koopt zich in bij jou  · 5,0%", 0), Uitleg(spel));
            // Zolang de post open is, krijgt het spel eronder geen klikken.
            Assert.True(Uit(spel, "De straat op", 0));
            // Once the post is closed, its text is gone from the last screen.
            Assert.False(spel.Toont("Zonder afzender"));
        }

        [Fact]
        public void RaadsmanNodigtUitAanTafel()
        {
            // With the edited data, the click at 640 300 and a two-second wait lead to the
            // invitation and the table.
            using var spel = Speel(string.Join("\n", "scherm", "klik 640 300", "wacht 2", "scherm", "klik Neem plaats", "wacht 1", "scherm"), s =>
            {
                // raad.json gets uitnodiging true, and tafel.json, a copy of it, holds the two
                // invitation lines. The route for GET /api/raad/tafel is pointed at tafel.json.
                s.Pas("raad.json", t => t.Replace("\"uitnodiging\": [],", "\"uitnodiging\": true,"));
                s.Zet("tafel.json", System.IO.File.ReadAllText(System.IO.Path.Combine(s.Data, "raad.json")).Replace("\"uitnodiging\": true,",
                    "\"uitnodiging\": [\"Een man in een grijze jas gaat naast je zitten.\", \"Er is een stoel vrij.\"],"));
                s.Pas("routes.txt", t => t.Replace("GET  /api/raad/tafel                         raad.json",
                    "GET  /api/raad/tafel                         tafel.json"));
            });
            Zag(spel, "GET /api/raad", "GET /api/raad/tafel", "POST /api/raad/uitnodiging");
            // The lines come one at a time: the first on screen 0, and the second only on screen
            // 1. Neem plaats then posts the acceptance, and screen 2 shows the table.
            Assert.True(spel.Toont("Een man in een grijze jas gaat naast je zitten.", 0), Uitleg(spel));
            Assert.False(spel.Toont("Er is een stoel vrij.", 0));
            Assert.True(spel.Toont("Er is een stoel vrij.", 1));
            Assert.True(spel.Toont("Meer blauw op straat in Vaartbroek.", 2));
        }

        [Fact]
        public void FoutVanDeServerStaatInHetNetwerk()
        {
            // The netwerk POST route is pointed at weg.json instead of netwerk.json, and the
            // server's geen route voor message must reach the netwerk screen.
            using var spel = Speel("toets N\nwacht 1\nklik Kennismaken ($500)\nwacht 1\nscherm", s =>
                s.Pas("routes.txt", t => t.Replace("POST /api/netwerk/*/*                        netwerk.json",
                    "POST /api/netwerk/*/*                        weg.json")));
            Zag(spel, "GET /api/netwerk", "POST /api/netwerk/kennismaken/ambtenaar");
            Assert.True(spel.Toont("geen route voor POST /api/netwerk/kennismaken/ambtenaar"), Uitleg(spel));
        }
    }
}
