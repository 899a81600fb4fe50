/*
 * Each test here plays a scripted session through the client as a logged-in player, then checks
 * the recorded API requests and the captured screens. Every script is one newline-joined string of
 * steps: key presses, clicks on a label or coordinates, typed text, waits in seconds, and "scherm"
 * steps. The screen index passed to the checks counts those "scherm" steps from zero, as each
 * script shows. The later tests first edit a fixture or the route table through the Pas callback,
 * so that the client meets a refusal, a disabled button or a short timer.
 */
using System.Linq;
using Xunit;

namespace VeltaVan.Tests
{
    /// De zaken van een speler die al verder is: spullen en heler, garage, gevechten, zwaar werk,
    /// organisatie, imperium, voorraad, markt en hoofdkwartier, bereikt met de toetsen en klikken
    /// van een speler.
    public class ZakenTests : Ingelogd
    {
        [Fact]
        public void HelerKooptEnVerkoopt()
        {
            // Selling uses "Alles", which sells the whole stack, so the request carries aantal=2
            // rather than a count typed by the player.
            using var spel = Speel(string.Join("\n",
                "toets H", "wacht 1", "klik Gestolen fiets", "wacht 0.3", "scherm", "klik Alles · $60", "wacht 1",
                "klik Heler: kopen", "wacht 0.3", "klik Wapens", "wacht 0.3", "scherm", "klik Kopen", "wacht 1"));
            // After the sale and after the purchase the client fetches the heler list again, so
            // the expected requests include GET /api/heler three times.
            Zag(spel, "GET /api/heler", "POST /api/heler/verkopen/gestolen-fiets?aantal=2", "GET /api/heler",
                "POST /api/heler/boksbeugel", "GET /api/heler");
            Assert.True(spel.Toont("Mijn spullen  3", 0), Uitleg(spel));
            // The sell button read "Alles · $60" because the dealer pays $30 each and two bikes
            // were held: 2 × 30 = 60.
            Assert.True(spel.Toont("De heler geeft $30 per stuk, geen vragen.", 0));
            // Screen 1 is captured after opening the Wapens tab, so it lists Boksbeugel but not
            // Koevoet.
            Assert.True(spel.Toont("Boksbeugel", 1));
            Assert.False(spel.Toont("Koevoet", 1));
        }

        [Fact]
        public void GarageRijdtKoptEnKoopt()
        {
            // The waits of 1 second after each click leave time for the request to return before
            // the next click.
            using var spel = Speel(string.Join("\n",
                "toets H", "wacht 1", "klik Garage", "wacht 1", "scherm", "klik Rijden", "wacht 1", "klik Omkatten $800", "wacht 1",
                "klik Papieren $2.500", "wacht 1", "klik Dealer $4.500", "wacht 1"));
            // Rijden and Omkatten both act on car 8, and the dealer purchase passes bij=dealer as
            // a query parameter rather than in a body.
            Zag(spel, "GET /api/garage", "POST /api/garage/8/actief", "GET /api/garage", "POST /api/garage/8/ombouwen",
                "POST /api/garage/papieren/ambulance", "POST /api/garage/kopen/auto?bij=dealer", "GET /api/garage");
            // This is the first screen, captured before the dealer purchase.
            Assert.True(spel.Toont("Je auto's  2 / 2 plekken", 0), Uitleg(spel));
            Assert.True(spel.Toont("Ambulance  ×1", 0));
            Assert.True(Uit(spel, "Heler $2.500", 0));
        }

        [Fact]
        public void GevechtSpeeltHetVerslagAf()
        {
            // "Stil" is clicked before "Beroven", which is why both attack bodies carry
            // "openlijk":false.
            using var spel = Speel(string.Join("\n",
                "toets G", "wacht 1", "klik Stil", "klik Beroven", "wacht 1", "scherm", "klik Overslaan", "wacht 0.3", "scherm",
                "klik Verder", "wacht 1", "klik Terugslaan", "wacht 2.5", "klik Verder", "wacht 1",
                "klik Beroving · jij ging", "wacht 0.3", "scherm"));
            // The attack targets id 3 and the revenge targets id 9, each with the same soort and
            // openlijk values.
            Zag(spel, "GET /api/gevecht", "POST /api/gevecht/aanval/3 {\"soort\":\"straat\",\"openlijk\":false}", "GET /api/gevecht",
                "POST /api/gevecht/wraak/9 {\"soort\":\"straat\",\"openlijk\":false}");
            // Regel voor regel: eerst niet alles, na overslaan alles met de buit.
            Assert.True(spel.Toont("Je wacht Rinus op bij de brug over de vaart.", 0), Uitleg(spel));
            // The report plays line by line, so the first screen, taken right after the attack,
            // does not yet show the loot.
            Assert.False(spel.Toont("+$120", 0));
            Assert.True(spel.Toont("Je bent sneller. Hij geeft zijn portemonnee.", 1));
            // After "Overslaan" the whole report is shown at once, loot included.
            Assert.True(spel.Toont("+$120", 1));
            // Een oud verslag uit de lijst speelt opnieuw af.
            Assert.True(spel.Toont("Beroving  ·  Rinus"));
            // A replayed report offers "Overslaan" again, which shows that it plays line by line
            // and not all at once.
            Assert.True(spel.Toont("Overslaan"));
        }

        [Fact]
        public void ZwaarWerkBetaaltEistEnVerkent()
        {
            // The steps refuse a demand, release a hostage, threaten a property and scout, in that
            // order.
            using var spel = Speel(string.Join("\n",
                "toets F3", "wacht 1", "scherm", "klik Niet betalen", "wacht 1", "klik Vrijlaten", "wacht 1",
                "klik Dreigen · $100 · 60%", "wacht 1", "klik Verkennen ($200)", "wacht 1"));
            // Each action carries its target in the path or in a JSON body, for example doel
            // "pand-1" with stap "dreigen".
            Zag(spel, "GET /api/zwaar", "POST /api/zwaar/eis/4/weigeren", "POST /api/zwaar/ontvoering/2/vrijlaten",
                "POST /api/zwaar/intimideren {\"doel\":\"pand-1\",\"stap\":\"dreigen\"}",
                "POST /api/zwaar/verkennen {\"soort\":\"zaak\",\"doel\":\"zaak-1\"}");
            Assert.True(spel.Toont("Een dreigbrief bij je Garagebox aan de vaart: ze willen $400 · nog 18 uur", 0), Uitleg(spel));
            // On this first screen the "Zwaar verhoor" button is expected to be off.
            Assert.True(Uit(spel, "Zwaar verhoor", 0));
        }

        [Fact]
        public void OrganisatieWerftZetInEnVerstuurtEenLading()
        {
            // "Opdracht" is clicked twice: first to stop the job, then to give the new job
            // "Zakkenrollen".
            using var spel = Speel(string.Join("\n",
                "toets O", "wacht 1", "scherm", "klik Ontslaan", "wacht 1", "klik Opdracht", "wacht 0.3", "klik Opdracht stoppen", "wacht 1",
                "klik Opdracht", "wacht 0.3", "klik Zakkenrollen", "wacht 1", "klik Pand", "wacht 0.3", "klik Wasstraat Oude Markt", "wacht 1",
                "klik Werven $2.500", "wacht 1", "klik Ladingen", "wacht 0.3", "klik Cannabis", "wacht 0.3", "klik Hoogland  $4.500",
                "wacht 1", "scherm", "klik Versturen", "wacht 1"));
            // Stopping a job sends an empty klus string, not a missing field. The plan GET and the
            // final POST carry the same seven route and crew parameters.
            Zag(spel, "GET /api/organisatie", "POST /api/mensen/3/ontslaan", "POST /api/mensen/3/opdracht {\"klus\":\"\"}",
                "POST /api/mensen/3/opdracht {\"klus\":\"straat.zakkenrollen\"}", "POST /api/mensen/3/pand {\"pand_id\":12}",
                "POST /api/mensen/werven/k7",
                "GET /api/ladingen/plan?product=cannabis&maat=klein&van=LL&naar=HL&koerier=1&chauffeur=0&spierballen=0",
                "POST /api/ladingen {\"product\":\"cannabis\",\"maat\":\"klein\",\"van\":\"LL\",\"naar\":\"HL\",\"koerier\":1,\"chauffeur\":0,\"spierballen\":0}");
            Assert.True(spel.Toont("Kok · Vaartstad  › Loods in het Havenkwartier", 0), Uitleg(spel));
            // This wage line is on screen 0, before the hiring click.
            Assert.True(spel.Toont("Loon $1.800 per 6 uur", 0));
            // Wie onderweg is, kan niet worden ontslagen of ingezet, en gaat niet mee met een lading.
            Assert.True(spel.Toont("Koerier · Vaartstad  onderweg", 0));
            // The person on the road has the Ontslaan button off.
            Assert.True(Uit(spel, "Ontslaan", 0));
            // The lading screen does not list this person, which matches the comment above about
            // people on the road.
            Assert.False(spel.Toont("Jopie Smit (57)", 1));
            Assert.True(spel.Toont("Cannabis · 20 kg", 1));
            Assert.True(spel.Toont("Laagland → Hoogland · Jopie Smit", 1));
            // The planned small cannabis shipment of 20 kg from Laagland to Hoogland shows an
            // expected yield of +$13.500.
            Assert.True(spel.Toont("+$13.500", 1));
        }

        [Fact]
        public void ImperiumVerkooptNeemtAanEnSteunt()
        {
            // "Straat" is followed by a wait of only 0.5 seconds before "Praten"; "Kavels" then
            // loads its own list.
            using var spel = Speel(string.Join("\n",
                "toets Alpha2", "wacht 1", "scherm", "klik Verkopen $1.800", "wacht 1", "klik Personeel", "wacht 1", "klik Aannemen", "wacht 1",
                "klik Straat", "wacht 0.5", "klik Praten", "wacht 1", "klik Kavels", "wacht 1", "klik Steunen $500", "wacht 1"));
            // Sponsoring runs through /api/kavels and not through /api/imperium, so it needs the
            // GET /api/kavels that comes first.
            Zag(spel, "GET /api/imperium", "POST /api/imperium/panden/1/verkopen", "POST /api/imperium/panden/1/aannemen/mens-1",
                "POST /api/imperium/npcs/npc-1/praten", "GET /api/kavels", "POST /api/kavels/sponsor/club");
            Assert.True(spel.Toont("Garagebox aan de vaart", 0), Uitleg(spel));
            Assert.True(spel.Toont("TE KOOP IN VAARTBROEK", 0));
        }

        [Fact]
        public void VoorraadVerkooptVerscheeptEnZetEenDealerNeer()
        {
            // "Duur" is picked before "De hoek op", which sets the stand of the street sale.
            using var spel = Speel(string.Join("\n",
                "toets Alpha3", "wacht 1", "klik Cannabis  · 50 gram", "wacht 0.3", "scherm", "klik Duur", "klik De hoek op", "wacht 1",
                "klik Hoogland ($6 per g)", "wacht 1", "klik Dealers", "wacht 0.5", "klik Dex Boumans", "wacht 0.3",
                "klik Cannabis · 50 gram · Q 60", "wacht 1"));
            // Partij 1 is the batch opened at the start, and it is reused in all three actions.
            // Dex Boumans is sent as mens_id 3.
            Zag(spel, "GET /api/voorraad", "POST /api/voorraad/straat {\"partij\":1,\"stand\":\"duur\"}",
                "POST /api/voorraad/1/verschepen {\"naar\":\"HL\",\"koerier\":1}",
                "POST /api/voorraad/dealers {\"mens_id\":3,\"partij\":1}");
            Assert.True(spel.Toont("Goedkoop", 0) && spel.Toont("Normaal", 0), Uitleg(spel));
            // The three price levels for the chosen batch are shown side by side on the first
            // screen.
            Assert.True(spel.Toont("bulk $200  ·  afnemer $250  ·  straat $8 per g", 0));
        }

        [Fact]
        public void MarktToontProductRoutesEnWereld()
        {
            // "‹ Terug" is clicked with no wait, so "Routes" has to work at once from the market
            // screen.
            using var spel = Speel(string.Join("\n",
                "toets M", "wacht 1", "klik Cannabis", "wacht 1", "scherm", "klik ‹ Terug", "klik Routes", "wacht 1", "klik Hoogland",
                "wacht 1", "scherm", "klik Wereld", "wacht 1", "scherm", "klik Krant ›", "wacht 1"));
            // Picking the Hoogland destination adds naar=HL to the routes query.
            Zag(spel, "GET /api/markt", "GET /api/markt/cannabis", "GET /api/routes", "GET /api/routes?naar=HL",
                "GET /api/wereld/gebeurtenissen", "GET /api/krant");
            Assert.True(spel.Toont("CANNABIS IN DE WERELD", 0), Uitleg(spel));
            // This script has three "scherm" steps, captured after the product, after the route
            // and after the world view.
            Assert.True(spel.Toont("ROUTES VAN LAAGLAND NAAR HOOGLAND", 1));
            Assert.True(spel.Toont("Via een tussenpersoon: 85% · 8 uur", 1));
            Assert.True(spel.Toont("Haven van Vaartstad", 1));
            // Screen 2 belongs to the world events, before the newspaper is opened.
            Assert.True(spel.Toont("Regen houdt de straten leger.", 2));
        }

        [Fact]
        public void HoofdkwartierWordtGestichtEnBouwt()
        {
            // The founding button names the property and the $1.000 cost, and it is sent as
            // pand=1.
            using var spel = Speel(string.Join("\n",
                "toets Alpha8", "wacht 1", "klik In je Garagebox aan de vaart ($1.000)", "wacht 1", "scherm",
                "klik Bouw · $12.000", "wacht 1", "klik Stop", "wacht 1"));
            // Building targets "hq" and stopping targets "kluis", so the two requests act on
            // different parts.
            Zag(spel, "GET /api/hq", "POST /api/hq/stichten?pand=1", "POST /api/hq/bouwen/hq", "POST /api/hq/stoppen/kluis");
            Assert.True(spel.Toont("Niveau 1 van 5", 0), Uitleg(spel));
            // Only the start of the timer is matched, so the check does not depend on the seconds
            // left.
            Assert.True(spel.Toont("nog 24:5", 0));
            Assert.True(Uit(spel, "Bouw · $4.000", 0));
        }

        // ---- regels en foutpaden

        [Fact]
        public void FoutantwoordToontDeDetailVanDeServer()
        {
            // Two failures happen in one script: a heler purchase, then a shipment plan after
            // switching with "toets O".
            using var spel = Speel(string.Join("\n",
                "toets H", "wacht 1", "klik Heler: kopen", "wacht 0.3", "klik Wapens", "klik Kopen", "wacht 1", "scherm", "toets H",
                "toets O", "wacht 1", "klik Ladingen", "wacht 0.3", "klik Cannabis", "wacht 0.3", "klik Hoogland  $4.500", "wacht 1", "scherm"),
                s => s.Pas("routes.txt", r => r.Replace("POST /api/heler/*  ", "# ").Replace("GET  /api/ladingen/plan ", "# ")));
            Zag(spel, "POST /api/heler/boksbeugel", "GET /api/ladingen/plan");
            Assert.True(spel.Toont("geen route voor POST /api/heler/boksbeugel", 0), Uitleg(spel));
            Assert.True(spel.Toont("geen route voor GET /api/ladingen/plan", 1));
            // The plan failed, so the send button stays off.
            Assert.True(Uit(spel, "Versturen", 1));
            // No shipment is sent after the failed plan.
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/ladingen"));
        }

        [Fact]
        public void KnoppenStaanUitWaarGeldOfEenPlekOntbreekt()
        {
            using var spel = Speel(string.Join("\n",
                "toets H", "wacht 1", "klik Heler: kopen", "wacht 0.3", "scherm", "klik Garage", "wacht 1", "scherm"),
                s =>
                {
                    // The price rises from 40 to 900, and kan_kopen is turned off only for the
                    // entry whose block continues with verbruik false and slijt 10. Both edits
                    // depend on the exact JSON whitespace.
                    s.Pas("heler.json", h => h.Replace("\"prijs\": 40,", "\"prijs\": 900,")
                        .Replace("\"kan_kopen\": true,\n      \"verbruik\": false,\n      \"slijt\": 10", "\"kan_kopen\": false,\n      \"verbruik\": false,\n      \"slijt\": 10"));
                    // Turning ombouwen_kan off stands for not owning a garage.
                    s.Pas("garage.json", g => g.Replace("\"ombouwen_kan\": true", "\"ombouwen_kan\": false"));
                });
            // Te weinig cash voor de koevoet; de boksbeugel mag nog niet: de knop noemt de rank.
            Assert.True(Uit(spel, "Kopen", 0), Uitleg(spel));
            // The disabled button shows the rank it needs in place of "Kopen".
            Assert.True(Uit(spel, "Loopjongen", 0));
            // Omkatten en papieren pas met een eigen garage.
            Assert.True(Uit(spel, "Omkatten $800", 1), Uitleg(spel));
            Assert.True(Uit(spel, "Papieren $2.500", 1));
            Assert.True(spel.Toont("Omkatten kan in je eigen garage, bedrijfshal of loods.", 1));
            // The disabled buttons must render without errors.
            Assert.DoesNotContain("Exception", spel.Fouten);
        }

        [Fact]
        public void VeteVraagtEenClantagVanTweeTekens()
        {
            // The clicks at 292 390 hit the text input. The first "Vete uitroepen" comes after one
            // character and the second after two.
            using var spel = Speel(string.Join("\n",
                "toets G", "wacht 1", "klik 292 390", "typ x", "wacht 0.3", "scherm", "klik Vete uitroepen", "klik 292 390", "typ k", "wacht 0.3", "scherm",
                "klik Vete uitroepen", "wacht 1"),
                s => s.Pas("gevecht.json", g => g.Replace("\"kan_vete\": false", "\"kan_vete\": true")));
            // Typed lowercase "x" is shown as uppercase.
            Assert.True(spel.Toont("veld: X", 0), Uitleg(spel));
            Assert.True(Uit(spel, "Vete uitroepen", 0));
            Assert.True(spel.Toont("veld: XK", 1));
            // Once the tag has two characters, the button is on.
            Assert.False(Uit(spel, "Vete uitroepen", 1));
            // Exactly one vete request is sent, so the click with a one-character tag sent
            // nothing.
            Assert.Single(spel.Verzoeken, v => v.StartsWith("POST /api/gevecht/vete/"));
            Zag(spel, "POST /api/gevecht/vete/XK");
        }

        [Fact]
        public void ZwaarWerkOnderDeRankToontAlleenEisenEnOntvoeringen()
        {
            // The edit sets "open" to false only where it is followed directly by "rank_naam".
            using var spel = Speel("toets F3\nwacht 1\nscherm",
                s => s.Pas("zwaar.json", z => z.Replace("\"open\": true,\n  \"rank_naam\"", "\"open\": false,\n  \"rank_naam\"")));
            Assert.True(spel.Toont("Dit werk is pas voor een Onderbaas. Tot die tijd houd je het bij klussen."), Uitleg(spel));
            Assert.True(spel.Toont("EISEN AAN JOU"));
            Assert.True(spel.Toont("ONTVOERINGEN"));
            // Below the rank, the intimidation and scouting sections are hidden, while demands and
            // hostages stay visible.
            Assert.False(spel.Toont("INTIMIDATIE IN DEZE WIJK"));
            Assert.False(spel.Toont("Verkennen ($200)"));
        }

        [Fact]
        public void LadingOpAankomstHaaltDeOrganisatieOpnieuw()
        {
            // Cutting resterend from 5400 to 2 makes the shipment arrive during the 3.5-second
            // wait.
            using var spel = Speel("toets O\nwacht 1\nklik Ladingen\nwacht 3.5\nscherm",
                s => s.Pas("organisatie.json", o => o.Replace("\"resterend\": 5400", "\"resterend\": 2")));
            // At least two fetches are needed: the first on opening and one more caused by the
            // arrival.
            Assert.True(spel.Verzoeken.Count(v => v == "GET /api/organisatie") >= 2, Uitleg(spel));
            Assert.True(spel.Toont("Onderweg (1 van 2)"));
            // The refetch must not end in an error.
            Assert.DoesNotContain("Exception", spel.Fouten);
        }
    }
}
