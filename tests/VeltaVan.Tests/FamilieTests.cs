/*
 * Drives the game through scripted key, click and type commands for the clan and family windows,
 * then checks the requests the client sent and the text it showed. Each test builds a logged-in
 * Spel and may first rewrite one of the files its requests are answered from, with Pas (a text
 * edit) or Zet (a full replacement). It then runs a script through the Speel helper, which puts
 * the continue-playing lead-in in front. Assertions read the logged requests as 'METHOD path body'
 * strings and the scherm captures, and most pass Alles as the failure message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace VeltaVan.Tests
{
    /// De familie-vensters zoals een speler ze bereikt: vrienden en clan, clanopdrachten, de
    /// familiekluis, het prikbord, samen, territorium, de opdrachten van de kopstukken, de
    /// clanoorlog en het kartel.
    public class FamilieTests
    {
        /// Inloggen en het spel in; daarna de commando's van de test.
        static Spel Speel(Spel spel, params string[] commandos)
            => spel.Speel(string.Join("\n", new[] { "wacht 3", "klik Verder spelen", "wacht 3" }.Concat(commandos)));

        /// <summary>
        /// Builds the failure message from every logged request on its own line, a '---' divider,
        /// then the game's Uit and Fouten text.
        /// </summary>
        static string Alles(Spel spel) => string.Join("\n", spel.Verzoeken) + "\n---\n" + spel.Uit + "\n" + spel.Fouten;

        /// <summary>
        /// Looks for one exact entry, so method, path and JSON body must match character for
        /// character; a change in key order or spacing of the body fails the check.
        /// </summary>
        static void Zag(Spel spel, string verzoek) => Assert.True(spel.Verzoeken.Contains(verzoek), verzoek + " niet gezien:\n" + Alles(spel));

        [Fact]
        public void VriendToevoegenChattenEnAansluitenBijEenLobby()
        {
            // The friend code is typed as kees-22 but expected below as KEES-22, so the client has
            // to upper-case codes before sending them.
            using var spel = Speel(new Spel().MetLogin(),
                "toets V", "wacht 1", "klik 665 153", "typ kees-22", "klik Toevoegen", "wacht 1",
                "klik Chat", "wacht 1", "klik 720 660", "typ Ik kom eraan", "klik Sturen", "wacht 1", "scherm",
                "klik Clan", "wacht 1", "scherm",
                "klik Groepsklussen", "wacht 1", "klik Aansluiten", "wacht 1", "scherm");
            Zag(spel, "POST /api/vrienden/verzoek {\"code\":\"KEES-22\"}");
            Zag(spel, "GET /api/chat/vriend/2?sinds=0");
            Zag(spel, "POST /api/chat/vriend/2 {\"tekst\":\"Ik kom eraan\",\"sinds\":1}");
            // The index counts scherm captures in script order from 0: capture 0 follows the sent
            // chat and capture 1 is the clan tab.
            Assert.True(spel.Toont("Kom je naar de brug?", 0), Alles(spel));
            Assert.True(spel.Toont("[VJ] De Vaartjongens", 1));
            Assert.True(spel.Toont("LEDEN (3/10)", 1));
            Zag(spel, "POST /api/lobbys/9/aansluiten");
            Assert.True(spel.Toont("Winkel leeghalen"));
        }

        [Fact]
        public void ClanOprichtenKanPasMetNaamTagEnGeld()
        {
            using var spel = new Spel().MetLogin();
            // The plain Replace only takes effect if clan.json holds exactly "in_clan": true with
            // this spacing; otherwise it silently changes nothing.
            spel.Pas("clan.json", s => s.Replace("\"in_clan\": true", "\"in_clan\": false"));
            // Eerst kost een clan meer dan de $500 cash van de speler; daarna $400.
            Speel(spel, "toets V", "wacht 1", "klik Clan", "wacht 1", "klik 390 191", "typ De Brug", "klik 655 191", "typ br",
                "wacht 0.3", "scherm");
            // The price is printed with a dot as thousands separator, and the tag typed as br must
            // show up in its field as BR.
            Assert.True(spel.Toont("knop (uit): Oprichten voor $10.000"), Alles(spel));
            Assert.True(spel.Toont("veld: BR"));

            spel.Pas("clan.json", s => s.Replace("\"kosten\": 10000", "\"kosten\": 400"));
            // Speel runs on the same spel a second time and puts the lead-in in front again. The
            // name is typed in two steps, 'De' and then ' Brug' with its leading space, which must
            // add up to 'De Brug' in the request.
            Speel(spel, "toets V", "wacht 1", "klik Clan", "wacht 1", "klik 390 191", "typ De", "klik 655 191", "typ BR",
                "wacht 0.3", "scherm", "klik 390 191", "typ  Brug", "klik Oprichten", "wacht 1");
            // With $400 below the $500 cash and tag BR filled in, the button is still off at the
            // capture taken while the name is only 'De', so the name by itself can keep it off.
            Assert.True(spel.Toont("knop (uit): Oprichten voor $400"), Alles(spel));
            Zag(spel, "POST /api/clan {\"naam\":\"De Brug\",\"tag\":\"BR\"}");
        }

        [Fact]
        public void ClanopdrachtAannemen()
        {
            using var spel = Speel(new Spel().MetLogin(), "toets F", "wacht 1", "scherm", "klik Aannemen", "wacht 1");
            Assert.True(spel.Toont("Zakkenrollen op de markt · 20% naar Kees", 0), Alles(spel));
            Zag(spel, "POST /api/familia/opdrachten/1/aannemen");
        }

        [Fact]
        public void BaasGeeftEenClanlidWerkMetAfdracht()
        {
            using var spel = new Spel().MetLogin();
            // Makes the player a baas who may give work and lets Jopie receive it; both Replace
            // calls need the fixture's exact text, including the newline and two-space indent, or
            // they change nothing.
            spel.Pas("familia.json", s => s.Replace("\"mijn_rol\": \"lid\",\n  \"kan_geven\": false", "\"mijn_rol\": \"baas\",\n  \"kan_geven\": true")
                .Replace("\"straatnaam\": \"Jopie\", \"rol\": \"lid\", \"ik\": false, \"kan_geven\": false", "\"straatnaam\": \"Jopie\", \"rol\": \"lid\", \"ik\": false, \"kan_geven\": true"));
            Speel(spel, "toets F", "wacht 1", "klik Jopie", "klik Geven", "wacht 1", "scherm");
            // Only Jopie and Geven are clicked, so the job zakkenrollen and afdracht 20 in the
            // expected body are what the window sends without further choices.
            Zag(spel, "POST /api/familia/opdrachten {\"lid_id\":3,\"klus\":\"zakkenrollen\",\"afdracht\":20}");
            Assert.True(spel.Toont("OPDRACHT GEVEN"), Alles(spel));
        }

        [Fact]
        public void FamiliaEnOorlogAlleenInEenClan()
        {
            using var spel = new Spel().MetLogin();
            spel.Pas("familia.json", s => s.Replace("\"in_clan\": true", "\"in_clan\": false"));
            Speel(spel, "toets F", "wacht 1", "toets U", "wacht 1", "scherm", "toets Alpha4", "wacht 1", "scherm");
            // Beide vensters halen bij het openen hun stand op; zonder clan gaan ze niet open.
            Assert.DoesNotContain("GET /api/familie", spel.Verzoeken);
            Assert.DoesNotContain("GET /api/oorlog", spel.Verzoeken);
            // Capture 0 is taken after F and U were pressed, so the war window's title must be
            // absent there.
            Assert.False(spel.Toont("Familie-oorlogen", 0), Alles(spel));
            // Het prikbord staat voor iedereen open.
            Assert.True(spel.Toont("Lading naar Hoogland"), Alles(spel));
        }

        [Fact]
        public void FamiliekluisBondgenotenEnTribunaal()
        {
            using var spel = Speel(new Spel().MetLogin(),
                "toets F", "wacht 1", "klik Kluis en niveau", "wacht 1", "scherm", "klik Storten", "wacht 1",
                "klik Bondgenoten", "wacht 0.5", "scherm", "klik Aannemen", "wacht 1", "klik Overvallen ($1.000)", "wacht 1",
                "klik Schuldig", "wacht 1", "klik 414 423", "typ Sprak met de krant", "klik Voor het tribunaal", "wacht 1");
            // Capture 0 is the vault-and-level tab and capture 1 the alliances tab.
            Assert.True(spel.Toont("FAMILIENIVEAU 3", 0), Alles(spel));
            Assert.True(spel.Toont("Kees stortte.", 0));
            // No amount is typed before Storten, so 1000 is the amount the window sends by itself.
            Zag(spel, "POST /api/familie/kluis/storten {\"bedrag\":1000}");
            // The two spaces after the clan name are part of the expected line.
            Assert.True(spel.Toont("De Marktkoningen  wil een verbond nog 20 uur", 1), Alles(spel));
            Zag(spel, "POST /api/familie/allianties/4/aannemen");
            Zag(spel, "POST /api/familie/kluis/overval/3");
            Zag(spel, "POST /api/familie/tribunaal/2/stem/schuldig");
            // The case typed here is posted as 3, separate from the vote on case 2 just before it.
            Zag(spel, "POST /api/familie/tribunaal/3 {\"reden\":\"Sprak met de krant\"}");
        }

        [Fact]
        public void PrikbordAannemenEnEenLadingOphangen()
        {
            using var spel = Speel(new Spel().MetLogin(),
                "klik Meer ▾", "wacht 0.5", "klik Prikbord", "wacht 1", "scherm", "klik Aannemen", "wacht 1",
                "klik Ophangen", "wacht 0.3", "klik Lading", "klik Kies een land", "wacht 0.3", "scherm", "klik Hoogland",
                "klik 534 235", "typ Twee kilo naar de grens", "klik 404 275", "typ 2500", "wacht 0.3", "klik Ophangen", "wacht 1", "scherm");
            // Capture 0 is the board as opened, before anything is taken.
            Assert.True(spel.Toont("Tien kilo uit het Havenkwartier over de grens naar Hoogland, zonder vragen.", 0), Alles(spel));
            Zag(spel, "POST /api/prikbord/41/aannemen");
            // De landenlijst komt uit het antwoord van de server: de landen van deze wereld.
            Assert.True(spel.Toont("knop: Laagland", 1), Alles(spel));
            // Picking Hoogland from the list must send its code HL, and the 2500 typed into the
            // second field comes back as borg 2500.
            Zag(spel, "POST /api/prikbord {\"soort\":\"lading\",\"tekst\":\"Twee kilo naar de grens\",\"land\":\"HL\",\"borg\":2500}");
            // Opgehangen: het venster springt naar je eigen briefjes.
            Assert.True(spel.Toont("Een schuld innen in Vaartbroek."), Alles(spel));
        }

        [Fact]
        public void OphangenVraagtTekstBeloningEnVoorEenLadingEenLand()
        {
            // Alpha4 opens the board directly; the previous test reached it through the Meer menu.
            using var spel = Speel(new Spel().MetLogin(),
                "toets Alpha4", "wacht 1", "klik Ophangen", "wacht 0.3", "klik Lading",
                "klik 404 275", "typ 1a2b", "wacht 0.3", "scherm",
                "klik 534 235", "typ Iets", "wacht 0.3", "scherm",
                "klik Kies een land", "wacht 0.3", "klik Laagland", "wacht 0.3", "scherm");
            Assert.True(spel.Toont("knop (uit): Ophangen", 0), Alles(spel));
            // Typing 1a2b into the reward field must leave only its digits, 12.
            Assert.True(spel.Toont("veld: 12", 0));
            // Capture 1 has text and reward but no country yet, and for a lading that still keeps
            // the button off.
            Assert.True(spel.Toont("knop (uit): Ophangen", 1), Alles(spel));
            // Scherm(2) reads the third capture, taken after Laagland was picked, where the button
            // must be on.
            Assert.True(spel.Scherm(2).Contains("knop: Ophangen"), Alles(spel));
            // The first Ophangen click only opens the form and the enabled button is never
            // clicked, so no board post may appear at all.
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/prikbord"));
        }

        [Fact]
        public void PrikbordToontDeFoutVanDeServer()
        {
            using var spel = new Spel().MetLogin();
            // De eerste route die past wint: aannemen wijst naar een bestand dat er niet is.
            spel.Pas("routes.txt", s => "POST /api/prikbord/*/aannemen weg.json\n" + s);
            Speel(spel, "toets Alpha4", "wacht 1", "klik Aannemen", "wacht 1", "scherm");
            // The server's error text is shown as is, while the board list stays in view.
            Assert.True(spel.Toont("geen route voor POST /api/prikbord/41/aannemen"), Alles(spel));
            Assert.True(spel.Toont("Lading naar Hoogland"));
        }

        [Fact]
        public void SamenEenCrewVormenEnEenLobbyLeiden()
        {
            using var spel = Speel(new Spel().MetLogin(), "toets Alpha6", "wacht 1", "klik In crew", "wacht 1");
            Zag(spel, "POST /api/samen/crew/uitnodigen/2");

            using var lobby = new Spel().MetLogin();
            // Swaps the fixture's lobby block, from "lobby": { lazily up to the first newline, two
            // spaces, }, and comma, for the Lobby text. Regex.Replace reads $ in that text as a
            // substitution, so Lobby must not contain one.
            lobby.Pas("samen.json", s => Regex.Replace(s, "\"lobby\": {.*?\n  },", Lobby, RegexOptions.Singleline));
            // 910 250 is de + bij het aandeel van de speler: vijf procent van Kees naar hem.
            Speel(lobby, "toets Alpha6", "wacht 1", "scherm", "klik Op het Prikbord", "wacht 1", "klik Gaan", "wacht 1", "klik 910 250", "wacht 1");
            Assert.True(lobby.Toont("GROEPSKLUS · Winkel leeghalen"), Alles(lobby));
            Assert.True(lobby.Toont("Kees ✓ · 50% · betrouwbaar"));
            // The board toggle must be posted exactly once, with aan=true, since the Lobby text
            // starts with prikbord false.
            Assert.Single(lobby.Verzoeken, v => v.StartsWith("POST /api/samen/lobby/12/prikbord?aan=true"));
            // StartsWith only checks the prefix, so any longitude beginning with 5.03 passes.
            Assert.Contains(lobby.Verzoeken, v => v.StartsWith("POST /api/samen/lobby/12/gaan?lon=5.03"));
            // Both shares start at 50 in Lobby; one click on + moves five points, giving 55 for id
            // 1, the player, and 45 for id 2, Kees, still 100 in total.
            Zag(lobby, "POST /api/samen/lobby/12/verdeling {\"aandelen\":[{\"id\":1,\"pct\":55},{\"id\":2,\"pct\":45}]}");
        }

        /// De speler leidt een lobby voor de groepsklus, met Kees erbij.
        const string Lobby = @"""lobby"": {
    ""id"": 12, ""klus_id"": ""groep.winkel"", ""klus"": ""Winkel leeghalen"", ""leider"": ""Speler"", ""ik_leider"": true,
    ""x"": 5.0305, ""y"": 52.0299, ""plek"": ""Vaartbroek"", ""afstand"": 5, ""dichtbij"": true, ""wacht_over"": 200,
    ""kans"": 70, ""pot"": 800, ""prikbord"": false, ""min_spelers"": 2, ""mijn_rol"": ""uitkijk"", ""kan_gaan"": true,
    ""rollen"": [
      {""id"": ""uitkijk"", ""naam"": ""Uitkijk"", ""speler"": ""Speler"", ""ik"": true, ""klaar"": true, ""geschikt"": ""goed"", ""sterkte"": 60},
      {""id"": ""grijper"", ""naam"": ""Grijper"", ""speler"": ""Kees"", ""klaar"": true, ""geschikt"": ""redelijk"", ""sterkte"": 40}
    ],
    ""deelnemers"": [
      {""id"": 1, ""naam"": ""Speler"", ""aandeel"": 50, ""ik"": true, ""leider"": true, ""dichtbij"": true, ""betrouw"": ""betrouwbaar""},
      {""id"": 2, ""naam"": ""Kees"", ""aandeel"": 50, ""klaar"": true, ""dichtbij"": true, ""betrouw"": ""betrouwbaar""}
    ],
    ""fase"": ""lobby""
  },";

        [Fact]
        public void UitnodigingVoorEenGroepsklusInBeeld()
        {
            using var spel = new Spel().MetLogin();
            // Puts one invitation in place of the empty list; this needs the fixture to hold
            // "uitnodigingen": [], exactly as written.
            spel.Pas("samen.json", s => s.Replace("\"uitnodigingen\": [],", @"""uitnodigingen"": [{""id"": 14, ""klus"": ""Winkel leeghalen"",
    ""leider"": ""Kees"", ""bron_tekst"": ""clan"", ""open"": ""Grijper"", ""aantal"": 1, ""rollen"": 2, ""x"": 5.0452, ""y"": 52.0105,
    ""plek"": ""Oude Markt"", ""afstand"": 1900, ""wacht_over"": 180, ""kan"": true, ""reden"": """"}],"));
            Speel(spel, "wacht 1", "scherm", "klik Aansluiten", "wacht 1", "scherm");
            // The line is built from the invitation's leider, bron_tekst and open fields: Kees,
            // clan and Grijper.
            Assert.True(spel.Toont("Kees (clan) zoekt: Grijper", 0), Alles(spel));
            // The lon prefix 5.03 does not match the invitation's x of 5.0452, so the position
            // sent here is not taken from the invitation.
            Assert.Contains(spel.Verzoeken, v => v.StartsWith("POST /api/samen/lobby/14/aansluiten?lon=5.03"));
            // Aansluiten opent het venster.
            Assert.True(spel.Toont("EEN GROEPSKLUS STARTEN"), Alles(spel));
        }

        [Fact]
        public void TerritoriumDealAannemenEnEenWijkOpeisen()
        {
            using var spel = Speel(new Spel().MetLogin(),
                "toets T", "wacht 1", "scherm", "klik Aannemen", "wacht 1", "klik Opeisen ($500)", "wacht 1", "klik Alle wijken", "wacht 0.3", "scherm");
            // Capture 0 is the territory window as opened, with the deal still offered.
            Assert.True(spel.Toont("$300 per 6 uur voor rust · aangeboden · nog 1 uur", 0), Alles(spel));
            Zag(spel, "POST /api/territorium/deals/3/accepteren");
            // The ward is posted by its slug, oude-markt, not by a number.
            Zag(spel, "POST /api/territorium/opeisen/oude-markt");
            Assert.True(spel.Toont("Familie Bakker houdt het in handen."), Alles(spel));
        }

        [Fact]
        public void OpdrachtAannemenEnErheenInDeStraat()
        {
            using var spel = Speel(new Spel().MetLogin(),
                "klik Meer ▾", "wacht 0.5", "klik Opdrachten", "wacht 1", "scherm", "klik Aannemen", "wacht 1", "klik Erheen", "wacht 1", "scherm");
            // Two spaces separate the giver, the district and the state in the expected row.
            Assert.True(spel.Toont("Ome Henk  Havenkwartier  aangenomen", 0), Alles(spel));
            Zag(spel, "POST /api/opdrachten/6/aannemen");
            // In de straat wordt de plek van de opdracht het doel: je loopt erheen.
            Assert.True(spel.Toont("Onderweg · 3,2 km"), Alles(spel));
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/rijden"));
        }

        [Fact]
        public void OpdrachtErheenZonderStraatRijdtNaarDeWijk()
        {
            using var spel = new Spel().MetLogin();
            // Zonder de stad opent de straat niet: het spel blijft in het gewone beeld.
            spel.Pas("routes.txt", s => "GET /api/kaart/stad/* weg.json\n" + s);
            Speel(spel, "toets Alpha7", "wacht 1", "klik Erheen", "wacht 1");
            // With the city map route pointing at a missing file, Erheen has to fall back to a
            // drive request for the job's district, unlike the walk in the test above.
            Zag(spel, "POST /api/rijden/havenkwartier");
        }

        [Fact]
        public void OorlogAanslagEnRanglijst()
        {
            using var spel = Speel(new Spel().MetLogin(),
                "toets U", "wacht 1", "scherm", "klik Aanslag ($300)", "wacht 1", "klik Ranglijst", "wacht 1", "scherm");
            // Capture 0 must show Overnemen ($2.000) disabled together with the hint about lower
            // influence.
            Assert.True(spel.Toont("knop (uit): Overnemen ($2.000)", 0), Alles(spel));
            Assert.True(spel.Toont("Jullie invloed is lager dan die van de Havenratten.", 0));
            Zag(spel, "POST /api/oorlog/3/aanslag/7");
            Zag(spel, "GET /api/oorlog/ranglijst");
            // Ranglijst must both fetch the list and show the player's clan in second place.
            Assert.True(spel.Toont("2. De Vaartjongens"), Alles(spel));
        }

        [Fact]
        public void BaasGeeftZichPasOverNaBevestiging()
        {
            using var spel = new Spel().MetLogin();
            spel.Pas("oorlog.json", s => s.Replace("\"mijn_rol\": \"lid\"", "\"mijn_rol\": \"baas\""));
            // The first Overgeven only asks for confirmation; Sit-down voorstellen is clicked in
            // between, then Overgeven again and the confirm button itself.
            Speel(spel, "toets U", "wacht 1", "klik Overgeven", "wacht 0.3", "scherm", "klik Sit-down voorstellen", "wacht 1",
                "klik Overgeven", "wacht 0.3", "klik Zeker? Kost $5.000", "wacht 1");
            // Capture 0, after the first Overgeven click, must show the confirmation text with its
            // price.
            Assert.True(spel.Toont("Zeker? Kost $5.000", 0), Alles(spel));
            Assert.True(spel.ZagInVolgorde("POST /api/oorlog/3/voorstel/vrede", "POST /api/oorlog/3/overgeven"), Alles(spel));
            // Exactly one surrender post proves the first Overgeven click sent nothing; only the
            // confirm does.
            Assert.Single(spel.Verzoeken, v => v.StartsWith("POST /api/oorlog/3/overgeven"));
        }

        [Fact]
        public void KartelAansluitenEnAlsJefeDeKasBeheren()
        {
            using var spel = Speel(new Spel().MetLogin(), "toets C", "wacht 1", "klik Aansluiten", "wacht 1");
            Zag(spel, "POST /api/kartel/1/aanvragen {\"familie\":false}");

            using var jefe = new Spel().MetLogin();
            // Zet replaces kartel.json as a whole with the Jefe text, where Pas elsewhere edits
            // the existing text.
            jefe.Zet("kartel.json", Jefe);
            // 123456789 is beyond float precision: stored in a float it would become 123456792, so
            // the exact body checked below shows the amount is kept whole.
            Speel(jefe, "toets C", "wacht 1", "scherm", "klik 340 235", "typ 123456789", "klik In de kas", "wacht 1",
                "klik Aannemen", "wacht 1");
            Assert.True(jefe.Toont("Het Noorderkartel  Cocaïne · Haven van Hoogland"), Alles(jefe));
            // Grote bedragen komen heel bij de server aan.
            Zag(jefe, "POST /api/kartel/storten {\"bedrag\":123456789}");
            // Aannemen must accept request 8, Jopie's entry in the Jefe text.
            Zag(jefe, "POST /api/kartel/aanvragen/8/accepteren");
        }

        /// Het kartel van binnen: de speler is er jefe.
        const string Jefe = @"{
  ""in_kartel"": true, ""uitleg"": ""Een kartel koopt samen in."",
  ""naam"": ""Het Noorderkartel"", ""product"": ""cocaine"", ""product_naam"": ""Cocaïne"", ""bron"": ""HL"", ""bron_naam"": ""Haven van Hoogland"",
  ""mijn_rang"": ""jefe"", ""kas"": 80000, ""schuld"": 5000, ""kredietlimiet"": 40000, ""omzet30"": 120000, ""afdracht30"": 12000,
  ""uitkoop"": 10000, ""afdracht"": 10, ""vertrek_uren"": -1, ""korting"": 5, ""bescherming"": 20,
  ""afdracht_min"": 5, ""afdracht_max"": 30, ""rogue_boven"": 20,
  ""leden"": [
    {""id"": 1, ""straatnaam"": ""Speler"", ""rang"": ""jefe"", ""rang_tekst"": ""jefe"", ""ik"": true},
    {""id"": 4, ""straatnaam"": ""Nora V."", ""rang"": ""lid"", ""rang_tekst"": ""lid""}
  ],
  ""aanvragen"": [{""id"": 8, ""straatnaam"": ""Jopie"", ""familie"": """"}],
  ""maten"": [{""id"": ""klein"", ""naam"": ""Klein"", ""rank"": 1, ""kan"": true, ""inkoop"": 5000}],
  ""markten"": [{""land"": ""LL"", ""naam"": ""Laagland"", ""prijs"": 6000}],
  ""bronnen"": [{""product"": ""cocaine"", ""land"": ""HL"", ""naam"": ""Haven van Hoogland""}]
}";
    }
}
