/*
 * Drives the game end to end through Spel: each test builds a Spel, may mark it as logged in or
 * edit its server fixtures with Zet and Pas, then runs a newline-separated script of wacht, klik,
 * typ, toets and scherm commands, sometimes with extra command-line flags. Afterwards it checks
 * the recorded requests, the screen dumps in the output, the error output and the saved
 * prefs.json. Requests in Verzoeken pile up over several Speel calls on the same Spel, and the
 * tests that run twice count on that. Fixture edits come before the Speel call they should affect.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace VeltaVan.Tests
{
    /// Het spel starten zoals ./speel dat doet, een nieuw personage maken, het account, het menu,
    /// de wereldkaart met reizen, het bijwerken en de vlaggen voor beeld en invoer.
    public class StartTests
    {
        /// Inloggen en het spel in; daarna de commando's van de test.
        static Spel Speel(Spel spel, params string[] commandos)
            => spel.Speel(string.Join("\n", new[] { "wacht 3", "klik Verder spelen", "wacht 2" }.Concat(commandos)));

        /// <summary>
        /// Builds the failure message for assertions: every request, a --- separator, then the
        /// output and the error output, so a failing test shows the whole run.
        /// </summary>
        static string Alles(Spel spel) => string.Join("\n", spel.Verzoeken) + "\n---\n" + spel.Uit + "\n" + spel.Fouten;

        /// <summary>
        /// The match is exact on the whole recorded line, so a request with a body must be given
        /// with its JSON body, as in the herstellen check below.
        /// </summary>
        static void Zag(Spel spel, string verzoek) => Assert.True(spel.Verzoeken.Contains(verzoek), verzoek + " niet gezien:\n" + Alles(spel));

        /// Wat het spel in zijn PlayerPrefs bewaarde.
        static string Prefs(Spel spel) => File.ReadAllText(Path.Combine(spel.Prefs, "prefs.json"));

        /// Het vak [x, y, b, h] van de eerste regel met deze tekst op het laatste scherm.
        static int[] Vak(Spel spel, string tekst)
        {
            // Singleline lets .*? span lines and the lazy match stops at the first --- einde ---,
            // so each dump is its own match; Last picks the newest one and throws if the run
            // printed no scherm block.
            string scherm = Regex.Matches(spel.Uit, "--- scherm ---\n(.*?)--- einde ---", RegexOptions.Singleline).Last().Groups[1].Value;
            // Multiline makes ^ match at each line start; x and y may be negative, width and
            // height may not, and the text may sit anywhere after the box on that line. For the
            // line "[12,-4,200,30] knop: Sluiten" the result is {12, -4, 200, 30}.
            var m = Regex.Match(scherm, @"^\[(-?\d+),(-?\d+),(\d+),(\d+)\] [^\n]*" + Regex.Escape(tekst), RegexOptions.Multiline);
            // The failure message prints only the last dump, which is the one searched.
            Assert.True(m.Success, tekst + " niet op het scherm:\n" + scherm);
            // Groups 1 to 4 are x, y, width and height in that order.
            return Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
        }

        /// Naam, achtergrond en op doel naar Vaartbroek, tot en met "Hier begin ik".
        static readonly string[] NaarStartplek =
        {
            "wacht 3", "klik Nieuw personage", "wacht 0.5", "klik 630 287", "typ Piet Puk", "klik Snel",
            "klik Volgende", "wacht 1", "klik Kies je startplek", "wacht 2", "klik Kies op doel", "wacht 1",
            "klik Op straat beginnen", "wacht 1", "klik Vaartstad", "wacht 2", "klik 1000 340", "wacht 2",
            "klik Vaartbroek", "wacht 1", "klik Hier begin ik", "wacht 2",
        };

        /// <summary>
        /// A plain run of three seconds with one dump, without login and without the Speel helper.
        /// </summary>
        [Fact]
        public void StartBereiktHetHoofdmenu()
        {
            // The script does not go through Speel, so no Verder spelen click is made.
            using var spel = new Spel().Speel("wacht 3\nscherm");
            Assert.True(spel.Toont("Nieuw personage"), string.Join("\n", spel.Scherm()));
            // The screen shows the address of the test server, with its port, that this Spel
            // started.
            Assert.True(spel.Toont("Server: 127.0.0.1:" + spel.Server.Poort));
            // The first /api request must be the game info, before any login or map call.
            Assert.Equal("GET /api/spel", spel.Verzoeken.First(v => v.StartsWith("GET /api")));
        }

        /// <summary>
        /// Makes a character from the main menu and steps back once on the way, to check that going
        /// back keeps what was entered.
        /// </summary>
        [Fact]
        public void NieuwPersonageLandtInHetSpel()
        {
            // Spelled out in full instead of using NaarStartplek because of the Vorige stap detour
            // and the Overslaan step after the start place is chosen.
            using var spel = new Spel().Speel(string.Join("\n",
                "wacht 3", "klik Nieuw personage", "wacht 0.5", "klik 630 287", "typ Piet Puk", "klik Snel",
                "klik Volgende", "wacht 1", "klik Kies je startplek", "wacht 2",
                // De kaart terug: een stap terug is de achtergrond, met de punten zoals ze waren.
                "klik Vorige stap", "wacht 0.5", "scherm", "klik Kies je startplek", "wacht 1", "klik Kies op doel", "wacht 1",
                "klik Op straat beginnen", "wacht 1", "klik Vaartstad", "wacht 2", "klik 1000 340", "wacht 2",
                "klik Vaartbroek", "wacht 1", "klik Hier begin ik", "wacht 2", "klik Overslaan ›", "wacht 3", "scherm"));
            // Index 0 is the first scherm in the script, the one taken right after Vorige stap:
            // step 2 shows again, all points are still spent and the name stays.
            Assert.True(spel.Toont("2. Achtergrond", 0), Alles(spel));
            Assert.True(spel.Toont("Nog te verdelen: 0", 0));
            Assert.True(spel.Toont("Piet Puk", 0));
            // ZagInVolgorde checks order: world map, goals and city map come before the POST that
            // creates the player, and the profile is fetched only after it.
            Assert.True(spel.ZagInVolgorde("GET /api/spel", "GET /api/kaart/wereld", "GET /api/doelen",
                "GET /api/kaart/stad/vaartstad", "POST /api/spelers", "GET /api/ik"), string.Join("\n", spel.Verzoeken));
            // Single also asserts that exactly one player was created despite the detour.
            string nieuw = spel.Verzoeken.Single(v => v.StartsWith("POST /api/spelers"));
            Assert.Contains("\"straatnaam\":\"Piet Puk\"", nieuw);
            Assert.Contains("\"wijk\":\"vaartbroek\"", nieuw);
            Assert.Contains("\"zelfbeeld\":\"snel\"", nieuw);
            // The last screen is the game itself, with the idle status and the cash display.
            Assert.True(spel.Toont("Vrij. Kies een klus."), string.Join("\n", spel.Scherm()));
            Assert.True(spel.Toont("CASH"));
            // The login from the create response is written into the saved prefs.
            Assert.Contains("\"stand-in-token\"", Prefs(spel));
        }

        /// <summary>
        /// Runs the same creation script twice on one Spel with two different server errors.
        /// </summary>
        [Fact]
        public void BezetteNaamTerugNaarHetNaamschermEenVolleWijkBlijftOpDeKaart()
        {
            using var spel = new Spel();
            // The body carries the detail text that the game should show.
            spel.Zet("fout.json", "{\"detail\": \"Die straatnaam is al bezet.\"}");
            // Prepended so this error route is listed before the normal routes from routes.txt.
            spel.Pas("routes.txt", s => "POST /api/spelers fout.json 409\n" + s);
            // LINQ Append returns a new sequence, so NaarStartplek keeps its items for the second
            // run.
            spel.Speel(string.Join("\n", NaarStartplek.Append("scherm")));
            // A 409 sends the player back to the name screen with the message, and the typed name
            // stays in the field.
            Assert.True(spel.Toont("Wie ben jij?"), Alles(spel));
            Assert.True(spel.Toont("Die straatnaam is al bezet."));
            Assert.True(spel.Toont("veld: Piet Puk"));

            // Only the body changes; the route line from the first run is still at the top of
            // routes.txt.
            spel.Zet("fout.json", "{\"detail\": \"Die wijk zit vol.\"}");
            // Rewrites that route in place, so the same POST now answers 422.
            spel.Pas("routes.txt", s => s.Replace("fout.json 409", "fout.json 422"));
            spel.Speel(string.Join("\n", NaarStartplek.Append("scherm")));
            Assert.True(spel.Toont("Die wijk zit vol."), Alles(spel));
            // A 422 keeps the player on the map with the place button still there, not back at the
            // name screen.
            Assert.True(spel.Toont("knop: Hier begin ik"));
            Assert.False(spel.Toont("Wie ben jij?"));
            // Two because Verzoeken holds both runs, one POST in each.
            Assert.Equal(2, spel.Verzoeken.Count(v => v.StartsWith("POST /api/spelers")));
        }

        [Fact]
        public void VerderSpelenMetEenBewaardeLogin()
        {
            // Speel adds the Verder spelen click, which only leads into the game with a saved
            // login.
            using var spel = Speel(new Spel().MetLogin(), "scherm");
            // Game info first, then the profile of the saved login.
            Assert.True(spel.ZagInVolgorde("GET /api/spel", "GET /api/ik"), Alles(spel));
            Assert.True(spel.Toont("Speler"), Alles(spel));
            // Rank and level come from the profile fixture of the server.
            Assert.True(spel.Toont("Onderbaas · niveau 24"));
            Assert.True(spel.Toont("Straatklussen"));
        }

        [Fact]
        public async Task OpnieuwNaEenMisluktVerbinden()
        {
            // The game info file is moved away before the start, so the first GET /api/spel fails.
            using var spel = new Spel();
            string info = Path.Combine(spel.Data, "spel.json");
            File.Move(info, info + ".weg");
            // De spelinfo komt terug zodra het spel hem een keer vergeefs vroeg.
            var terug = Task.Run(() =>
            {
                // Polls every 50 ms, at most 600 times or about 30 seconds, until the first
                // request shows up; after a timeout the file is put back anyway.
                for (int i = 0; i < 600 && !spel.Verzoeken.Contains("GET /api/spel"); i++) Thread.Sleep(50);
                // Restores the file 300 ms after the first request, well before the Opnieuw click
                // that follows the three-second wait.
                Thread.Sleep(300);
                File.Move(info + ".weg", info);
            });
            // First dump with the error and the retry button, then a click on Opnieuw and a second
            // dump.
            spel.Speel("wacht 3\nscherm\nklik Opnieuw\nwacht 1\nscherm");
            // Awaited before the asserts, so the file is back and any exception from the task
            // surfaces here.
            await terug;
            // The first dump shows the server's error text and the retry button.
            Assert.True(spel.Toont("geen route voor GET /api/spel", 0), Alles(spel));
            Assert.True(spel.Toont("knop: Opnieuw", 0));
            // Exactly one failed request and one retry.
            Assert.Equal(2, spel.Verzoeken.Count(v => v == "GET /api/spel"));
            Assert.True(spel.Toont("Nieuw personage"), Alles(spel));
        }

        [Fact]
        public void EenVerlopenSleutelWistDeLoginEnGaatNaarEenNieuwPersonage()
        {
            // Starts with a saved login whose profile call will be refused.
            using var spel = new Spel().MetLogin();
            spel.Zet("fout.json", "{\"detail\": \"Onbekende sleutel.\"}");
            // Prepended so the 401 for /api/ik is listed ahead of the normal profile route.
            spel.Pas("routes.txt", s => "GET /api/ik fout.json 401\n" + s);
            spel.Speel("wacht 3\nscherm");
            Zag(spel, "GET /api/ik");
            // A 401 on the profile call takes the player straight to character creation.
            Assert.True(spel.Toont("Wie ben jij?"), Alles(spel));
            Assert.True(spel.Toont("Nieuw personage"));
            Assert.False(spel.Toont("Verder spelen"));
            // The server's detail text for the 401 is not shown to the player.
            Assert.False(spel.Toont("Onbekende sleutel."));
            // The saved login token must be gone from prefs.json after the 401.
            Assert.DoesNotContain("tok-test", Prefs(spel));
        }

        [Fact]
        public void InloggenMetEenHerstelcode()
        {
            // The code is typed in lowercase with its last character missing, a dump is taken,
            // then the last s is typed and Herstellen clicked.
            using var spel = new Spel().Speel(string.Join("\n",
                "wacht 3", "klik Ik speel al", "wacht 0.5", "klik Herstelcode", "klik 534 195", "typ abcd-efgh-jkmn-pqr",
                "wacht 0.3", "scherm", "typ s", "wacht 0.3", "klik Herstellen", "wacht 1.5", "scherm"));
            // While the code is one character short, the Herstellen button is off.
            Assert.True(spel.Toont("knop (uit): Herstellen", 0), Alles(spel));
            // The game sends the code in uppercase with its dashes, including the s typed last.
            Zag(spel, "POST /api/account/herstellen {\"code\":\"ABCD-EFGH-JKMN-PQRS\"}");
            Assert.True(spel.Toont("Je herstelcode. Bewaar hem goed:"), Alles(spel));
            // The new recovery code shown afterwards comes from the server's answer.
            Assert.True(spel.Toont("ABCD-EFGH-JKLM-NPQR"));
            Assert.True(spel.Toont("CASH"));
            Assert.Contains("\"stand-in-token\"", Prefs(spel));
        }

        [Fact]
        public void AccountKoppelcodeHerstelcodeEnApparatenAfmelden()
        {
            // Link code, new recovery code, then signing off one device after a Zeker?
            // confirmation and all other devices after a second confirmation.
            using var spel = new Spel().MetLogin().Speel(string.Join("\n",
                "wacht 3", "klik Account", "wacht 1", "klik Code maken", "wacht 1", "scherm",
                "klik Herstelcode", "klik Herstelcode maken", "wacht 1", "scherm", "klik Ik heb hem bewaard",
                "klik Mijn apparaten", "wacht 0.5", "klik 833 253", "wacht 0.3", "klik Zeker?", "wacht 1",
                "klik Alle andere afmelden", "klik Ja, alle andere afmelden", "wacht 1", "scherm"));
            Zag(spel, "POST /api/account/koppelcode");
            // The link code and its note show on the first dump, right after Code maken.
            Assert.True(spel.Toont("KX7P2QRT", 0), Alles(spel));
            Assert.True(spel.Toont("geldig, één keer te gebruiken.", 0));
            Zag(spel, "POST /api/account/herstelcode");
            // The recovery code shows on the second dump, before Ik heb hem bewaard closes it.
            Assert.True(spel.Toont("ABCD-EFGH-JKLM-NPQR", 1));
            // The click at 833 253 hits the sign-off of the device with id 2.
            Zag(spel, "POST /api/account/apparaten/2/afmelden");
            Zag(spel, "POST /api/account/afmelden-anderen");
            // The count in this message comes from the server's answer to afmelden-anderen.
            Assert.True(spel.Toont("1 apparaat/apparaten afgemeld."), Alles(spel));
            Assert.True(spel.Toont("Telefoon · gekoppeld · gezien"));
            Assert.True(spel.Toont("Linux  · dit apparaat"));
        }

        [Fact]
        public void DitApparaatAfmeldenLogtUit()
        {
            using var spel = new Spel().MetLogin();
            // Marks the first device in the fixture as this device.
            spel.Pas("account.json", s => s.Replace("\"zelf\": false", "\"zelf\": true"));
            spel.Speel(string.Join("\n", "wacht 3", "klik Account", "wacht 1", "klik Mijn apparaten", "wacht 0.5",
                "klik 833 195", "wacht 0.3", "scherm", "klik Uitloggen", "wacht 1", "scherm"));
            // Signing off this device first shows a warning that this means logging out.
            Assert.True(spel.Toont("Dit apparaat afmelden is uitloggen.", 0), Alles(spel));
            // Uitloggen still sends the sign-off for device 1.
            Zag(spel, "POST /api/account/apparaten/1/afmelden");
            Assert.True(spel.Toont("Nieuw personage"), Alles(spel));
            Assert.False(spel.Toont("Mijn apparaten"));
            // The local login is cleared too, not only the server session.
            Assert.DoesNotContain("tok-test", Prefs(spel));
        }

        [Fact]
        public void MenuTaalNaarEngelsSchermEnBronnen()
        {
            // Escape opens the menu; after Scherm the menu closes, EN switches language, then Back
            // and Credits.
            using var spel = Speel(new Spel().MetLogin(), "toets Escape", "wacht 0.3", "klik Instellingen",
                "klik Scherm", "wacht 0.3", "scherm", "klik Sluiten", "klik EN", "wacht 1.5", "scherm", "klik Back", "klik Credits", "scherm");
            // The display settings show resolution and an apply button on the first dump.
            Assert.True(spel.Toont("Resolutie", 0), Alles(spel));
            Assert.True(spel.Toont("Toepassen", 0));
            // Switching language loads game info and profile again, so each call appears twice in
            // order.
            Assert.True(spel.ZagInVolgorde("GET /api/spel", "GET /api/ik", "GET /api/spel", "GET /api/ik"), Alles(spel));
            // After the switch the menu is in English on the second dump.
            Assert.True(spel.Toont("Hit the streets", 1), Alles(spel));
            Assert.True(spel.Toont("Language", 1));
            // The credits screen names GeoNames as a source.
            Assert.True(spel.Toont("GeoNames"), Alles(spel));
            // The chosen language is written to prefs.json.
            Assert.Contains("\"taal\":\"en\"", Prefs(spel));
        }

        [Fact]
        public void AccountVerwijderenBrengtJeBijEenNieuwPersonage()
        {
            using var spel = new Spel().MetLogin().Speel(string.Join("\n",
                "wacht 3", "klik Account verwijderen", "scherm", "klik Annuleren", "klik Account verwijderen",
                "klik Ja, verwijder", "wacht 1", "scherm"));
            // The first click only asks for confirmation; Annuleren closes it without a request.
            Assert.True(spel.Toont("Weet je het zeker? Speler en alles", 0), Alles(spel));
            // Single proves the cancelled attempt sent nothing and the confirmed one sent one
            // request.
            Assert.Single(spel.Verzoeken, v => v == "POST /api/account/verwijderen");
            Assert.True(spel.Toont("Wie ben jij?"), Alles(spel));
            // The saved login is removed after the account is deleted.
            Assert.DoesNotContain("tok-test", Prefs(spel));
        }

        [Fact]
        public void WereldkaartVanWereldTotStad()
        {
            // K opent de kaart bij je eigen stad; het pad bovenin gaat omhoog, klikken op de kaart omlaag.
            using var spel = Speel(new Spel().MetLogin(), "toets K", "wacht 2", "klik Europa", "wacht 2", "scherm",
                "klik 514 312", "wacht 2", "scherm", "klik 470 380", "wacht 2", "scherm", "klik 644 372", "wacht 2", "scherm",
                "klik Wereld", "wacht 1", "scherm");
            // Each click on the map fetches the next level down: world, country, province, city.
            Assert.True(spel.ZagInVolgorde("GET /api/kaart/wereld", "GET /api/kaart/land/LL", "GET /api/kaart/provincie/LL-kust",
                "GET /api/kaart/stad/vaartstad"), Alles(spel));
            // The four dumps are taken after Europa, then after each of the three map clicks.
            Assert.True(spel.Toont("Landen open", 0), Alles(spel));
            Assert.False(spel.Toont("knop: Laagland", 0));
            // A level's button shows up in the path only on the dump after entering that level.
            Assert.True(spel.Toont("knop: Laagland", 1), Alles(spel));
            Assert.False(spel.Toont("knop: Kustgewest", 1));
            Assert.True(spel.Toont("knop: Kustgewest", 2), Alles(spel));
            Assert.False(spel.Toont("knop: Vaartstad", 2));
            Assert.True(spel.Toont("knop: Vaartstad", 3), Alles(spel));
            // The Wereld click in the path goes back to the top, where the Europa button is gone
            // from the path.
            Assert.True(spel.Toont("De wereld"), Alles(spel));
            Assert.False(spel.Toont("knop: Europa"));
        }

        [Fact]
        public void KaartfiltersTellenDePlaatsen()
        {
            using var spel = new Spel().MetLogin();
            // Adds a second place, a village, to the world fixture by replacing the end of the
            // last entry; the search text must match the file exactly, or nothing is added and the
            // counts below stay at 1.
            spel.Pas("wereld.json", s => s.Replace("\"anonimiteit\": 50\n    }\n  ],", "\"anonimiteit\": 50\n    },\n"
                + "    {\"id\": \"kreekdorp\", \"naam\": \"Kreekdorp\", \"punt\": [4.2, 51.6], \"formaat\": \"dorp\", \"inwoners\": 4000,"
                + " \"provincie_id\": \"LL-kust\", \"land_id\": \"LL\", \"continent_id\": \"europa\", \"specialiteiten\": [\"haven\"],"
                + " \"toezicht\": 20, \"anonimiteit\": 70}\n  ],"));
            // Opens the filters on the world map, picks the one city and the police-and-crowd
            // filter, then clears them all.
            Speel(spel, "toets K", "wacht 2", "klik Wereld", "wacht 1", "klik Filters", "klik Plaatsformaat", "wacht 0.3", "scherm",
                "klik Stad  1", "klik Politie en massa", "wacht 0.3", "scherm", "klik Wissen", "wacht 0.3", "scherm");
            // Before any filter both places count and the village button shows its count of 1.
            Assert.True(spel.Toont("2 plaatsen", 0), Alles(spel));
            Assert.True(spel.Toont("knop: Dorp  1", 0));
            // With the city picked one place is left, and filters with no matching places are
            // turned off.
            Assert.True(spel.Toont("1 plaatsen", 1), Alles(spel));
            Assert.True(spel.Toont("knop (uit): Weinig politie  0", 1));
            Assert.True(spel.Toont("knop (uit): Niemand let op je  0", 1));
            // Wissen brings back both places and turns the filters on again.
            Assert.True(spel.Toont("2 plaatsen", 2));
            Assert.True(spel.Toont("knop: Weinig politie  1", 2));
        }

        [Fact]
        public void ReizenNaarEenAndereWijkEnJeDaarVestigen()
        {
            using var spel = new Spel().MetLogin();
            // Sets the travel fixture so the player is on a trip, settling costs 2500 and is
            // allowed.
            spel.Pas("vestigen.json", s => s.Replace("\"op_reis\": false", "\"op_reis\": true")
                .Replace("\"kosten\": 0", "\"kosten\": 2500").Replace("\"kan\": false", "\"kan\": true"));
            // The click at 460 640 selects a district on the map, after which a mode of transport
            // is chosen.
            Speel(spel, "toets K", "wacht 2", "klik 460 640", "wacht 1", "klik Taxi", "wacht 1", "scherm",
                "klik Naar huis reizen", "wacht 1.5", "scherm", "toets K", "wacht 2", "scherm", "klik vestigen", "wacht 1.5", "scherm");
            // Selecting the district fetches its travel options, and picking Taxi fetches them
            // again with that mode.
            Zag(spel, "GET /api/reizen/havenkwartier");
            Zag(spel, "GET /api/reizen/havenkwartier?middel=taxi");
            Assert.True(spel.Toont("REISPLAN", 0), Alles(spel));
            Assert.True(spel.Toont("Je laat Vaartbroek even achter je.", 0));
            // Naar huis reizen posts the trip with middel=lopen.
            Zag(spel, "POST /api/reizen/havenkwartier?middel=lopen");
            Assert.True(spel.Toont("Straatklussen", 1), Alles(spel));
            // The settle button shows the cost of 2500 as $2.500 on the third dump.
            Assert.True(spel.Toont("knop: Je hier vestigen ($2.500)", 2), Alles(spel));
            Zag(spel, "POST /api/vestigen");
            Assert.True(spel.Toont("Straatklussen"), Alles(spel));
        }

        /// Een nieuwere versie in de feed; het pakket past niet bij zijn sha256.
        static Spel MetUpdate()
        {
            var spel = new Spel();
            // The sha256 field holds 64 hex digits, the length of a SHA-256 value in hex.
            spel.Zet("linux.json", "{\"version\": \"1.2.0+b7\", \"sha256\": \"" + new string('0', 64) + "\"}");
            spel.Zet("pakket.tar.gz", "geen echt pakket");
            // Added at the end of routes.txt so the package URL is served by the test server.
            spel.Pas("routes.txt", s => s + "\nGET /VeltaVan-linux-x64.tar.gz pakket.tar.gz\n");
            // The caller disposes the returned Spel.
            return spel;
        }

        [Fact]
        public void BijwerkenWordtAangebodenEnLaterVerbergtHet()
        {
            // One dump with the offer, a click on Later, then a second dump.
            using var spel = MetUpdate().Speel("wacht 3\nscherm\nklik Later\nwacht 0.3\nscherm");
            // The update feed is fetched with a t query parameter added.
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("GET /linux.json?t="));
            Assert.True(spel.Toont("Nieuwe versie 1.2.0", 0), Alles(spel));
            Assert.True(spel.Toont("knop: Bijwerken", 0));
            Assert.False(spel.Toont("Nieuwe versie"));
            // Later does not download the package.
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("GET /VeltaVan-linux"));

            // Dezelfde versie als het spel: geen aanbod.
            spel.Zet("linux.json", "{\"version\": \"1.0.0\", \"sha256\": \"" + new string('0', 64) + "\"}");
            // A new run on the same Spel reads the changed feed.
            spel.Speel("wacht 3\nscherm");
            Assert.False(spel.Toont("Nieuwe versie"), Alles(spel));
        }

        [Fact]
        public void EenPakketMetEenVerkeerdeSha256WordtGeweigerd()
        {
            // Clicks Bijwerken, so the package is downloaded and checked.
            using var spel = MetUpdate().Speel("wacht 3\nklik Bijwerken\nwacht 1\nscherm");
            // The version in the query is percent-encoded: the + of 1.2.0+b7 becomes %2B.
            Zag(spel, "GET /VeltaVan-linux-x64.tar.gz?v=1.2.0%2Bb7");
            Assert.True(spel.Toont("Bijwerken mislukt, probeer het later opnieuw."), Alles(spel));
            string cache = Path.Combine(spel.Prefs, "Cache");
            // After the refused package neither the package nor the update script is left in the
            // Cache folder.
            Assert.False(File.Exists(Path.Combine(cache, "VeltaVan-linux-x64.tar.gz")));
            Assert.False(File.Exists(Path.Combine(cache, "veltavan-update.sh")));
        }

        [Fact]
        public void VeiligeRandLinksOnderRechtsBoven()
        {
            // The script goes first; the remaining strings are extra command-line flags for the
            // game.
            using var spel = new Spel().Speel("wacht 3\nscherm", "-veilig", "0,40,0,100");
            // 720 - 100 - 40 = 580 hoog: alles krimpt, de bovenrand is 100 en de onderrand 40.
            int[] logo = Vak(spel, "VELTAVAN"), server = Vak(spel, "Server: 127.0.0.1");
            // The logo's top must lie 30 to 45 pixels below the 100-pixel top edge, so between 130
            // and 145.
            Assert.InRange(logo[1], 100 + 30, 100 + 45);
            // The bottom of the server line, y plus height, must lie between 676 and 680, that is
            // at most 4 pixels above the 40-pixel bottom edge at 680.
            Assert.InRange(server[1] + server[3], 720 - 40 - 4, 720 - 40);
        }

        [Fact]
        public void AanraakDpiKwaliteitEnGeenUpdate()
        {
            // First run without flags: mouse hints, default quality and an update check.
            using var spel = Speel(new Spel().MetLogin(), "toets K", "wacht 2", "scherm");
            int[] gewoon = Vak(spel, "knop: Sluiten");
            Assert.True(spel.Toont("Slepen: schuiven"), Alles(spel));
            // The quality setting is logged to the error output.
            Assert.Contains("[Straat kwaliteit] Hoog", spel.Fouten);
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("GET /linux.json"));

            // The script has its own Verder spelen click because the Speel helper takes no flags.
            spel.Speel("wacht 3\nklik Verder spelen\nwacht 2\ntoets K\nwacht 2\nscherm",
                "-touch", "-dpi", "320", "-kwaliteit", "Midden", "-geenupdate");
            Assert.True(spel.Toont("Vegen: schuiven · Knijpen: zoomen"), Alles(spel));
            // 320 dpi op aanraak: anderhalf keer zo groot.
            Assert.Equal(gewoon[3] * 3 / 2, Vak(spel, "knop: Sluiten")[3]);
            Assert.Contains("[Straat kwaliteit] Midden", spel.Fouten);
            // Single over both runs: -geenupdate skips the feed request in the second run.
            Assert.Single(spel.Verzoeken, v => v.StartsWith("GET /linux.json"));
        }
    }
}
