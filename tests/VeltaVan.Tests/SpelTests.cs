/*
 * Plays the game end to end for each screen a player reaches. Each test gets its own copy of the
 * data and a login token. It may then edit JSON answers or put routes first, and it runs a script
 * that starts with the helper's log-in lines. Checks use the server's request list, by prefix or
 * as an ordered subsequence, and lines of numbered scherm printouts. A failure prints all
 * requests, the last screen and the game's stderr through Alles.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace VeltaVan.Tests
{
    /// Het spelscherm zoals een speler het bereikt: de stand en de statusbalk, de straatklussen,
    /// momenten en aanbiedingen, justitie, doelen, loopbanen, panden, het logboek, invloed, het
    /// lijstje met vensters en de hulp.
    public class SpelTests
    {
        /// Inloggen en het spel in; daarna de commando's van de test.
        static Spel Speel(Spel spel, params string[] commandos)
            => spel.Speel(string.Join("\n", new[] { "wacht 3", "klik Verder spelen", "wacht 2" }.Concat(commandos)));

        /// <summary>
        /// Assert.True gets this message before it checks, even when the check passes. Because it
        /// calls Scherm, which throws when nothing was printed, every test using Zag or Toont needs
        /// a scherm in its script.
        /// </summary>
        static string Alles(Spel spel) => string.Join("\n", spel.Verzoeken) + "\n---\n" + string.Join("\n", spel.Scherm()) + "\n" + spel.Fouten;

        /// <summary>
        /// Prefix match, so giving the start of a request covers its query or body.
        /// </summary>
        static void Zag(Spel spel, string verzoek) => Assert.True(spel.Verzoeken.Any(v => v.StartsWith(verzoek)), verzoek + " niet gezien:\n" + Alles(spel));

        /// <summary>
        /// n picks a scherm printout counted from 0. The default of -1 means the last one.
        /// </summary>
        static void Toont(Spel spel, string tekst, int n = -1) => Assert.True(spel.Toont(tekst, n), tekst + " niet in beeld:\n" + Alles(spel));

        /// Een databestand als JSON aanpassen.
        static void Json(Spel spel, string bestand, Action<JsonNode> pas)
            => spel.Pas(bestand, s => { var n = JsonNode.Parse(s); pas(n); return n.ToJsonString(); });

        /// Een kopie van ik.json met een aanpassing, als antwoord onder een eigen naam.
        static void IkAls(Spel spel, string bestand, Action<JsonNode> pas)
        {
            // The copy is taken from ik.json as it is at that moment, so edits already made to it
            // carry over into the new file.
            spel.Zet(bestand, System.IO.File.ReadAllText(System.IO.Path.Combine(spel.Data, "ik.json")));
            Json(spel, bestand, pas);
        }

        /// Een route die voor de rest gaat (de eerste passende regel wint).
        static void Route(Spel spel, string regel) => spel.Pas("routes.txt", s => regel + "\n" + s);

        /// <summary>
        /// Shorthand for the inline JSON fragments below.
        /// </summary>
        static JsonNode Node(string json) => JsonNode.Parse(json);

        // ---------------------------------------------------------------- J6 stand en statusbalk

        [Fact]
        public void BovenbalkEnLopendeKlusMetAfbreken()
        {
            // MetLogin writes the token under this server's address, so Verder spelen continues an
            // existing player.
            using var spel = new Spel().MetLogin();
            Json(spel, "ik.json", ik =>
            {
                ik["status"] = "bezig";
                // Status bezig with 40 of 60 seconds left puts the job in the top bar with a
                // countdown and an Afbreken button.
                ik["klus"] = Node("{\"actief\":true,\"id\":\"zakkenrollen\",\"naam\":\"Zakkenrollen op de markt\",\"seconden_totaal\":60,\"seconden_over\":40}");
            });
            Speel(spel, "wacht 2", "scherm", "klik Afbreken", "wacht 1");
            Toont(spel, "Speler");
            Toont(spel, "Onderbaas · niveau 24");
            Toont(spel, "$500");
            Toont(spel, "HITTE");
            Toont(spel, "Bezig: Zakkenrollen op de markt");
            // 40 seconds is under a minute, so the countdown starts with 0: whatever the waits
            // leave.
            Assert.Contains(spel.Scherm(), r => r.StartsWith("tekst: 0:"));
            Zag(spel, "POST /api/klus/afbreken");
            // Na het inloggen wordt de stand vanzelf opnieuw gehaald.
            Assert.True(spel.Verzoeken.Count(v => v == "GET /api/ik") >= 3, Alles(spel));
        }

        [Fact]
        public void ZiekenhuisMetDokterEnMelding()
        {
            using var spel = new Spel().MetLogin();
            Json(spel, "ik.json", ik =>
            {
                ik["status"] = "ziekenhuis";
                // 600 seconds is 10:00. After the start waits the countdown reads 9:5x, which the
                // prefix check matches.
                ik["status_seconden"] = 600;
                ik["melding"] = "Je bent neergestoken.";
            });
            // The default money of $500 covers the $150 fee, so the POST goes out.
            // ZonderGeldGeenDokter checks the opposite case.
            Speel(spel, "scherm", "klik Dokter $150", "wacht 1");
            Toont(spel, "In het ziekenhuis — nog 9:5");
            Toont(spel, "Je bent neergestoken.");
            Zag(spel, "POST /api/dokter");
        }

        [Fact]
        public void FluisteringUitJeWijkOfJeRang()
        {
            using var spel = new Spel().MetLogin();
            // Zonder boodschap van de tafel komt de fluistering uit het bestand: de Engelse
            // wijknaam wijst naar het havenkwartier, rank 20 is schaduw.
            Json(spel, "raad.json", r => r["fluistering"] = "");
            Json(spel, "ik.json", ik => { ik["specialiteit"] = "Port quarter"; ik["rank_nr"] = 20; });
            // Either line passes, since the whisper may come from the district or from the rank.
            Speel(spel, "wacht 6", "scherm");
            Assert.True(spel.Toont("… Er staat een container die niemand heeft besteld.")
                || spel.Toont("… Niemand zegt je naam meer hardop."), Alles(spel));
        }

        // ---------------------------------------------------------------- J7 straatklussen

        [Fact]
        public void KlussenSorterenFilterenEnStarten()
        {
            using var spel = new Spel().MetLogin();
            // Meer klussen dan er in de lijst staan, en de eerste op twee manieren.
            Json(spel, "klussen.json", l =>
            {
                // A total of 50 is more than the first page of 40, so Meer laden asks again with
                // aantal 80.
                l["totaal"] = 50;
                // Two variants for the first job, the first marked beste. Doen then opens a choice
                // between them.
                l["klussen"][0]["varianten"] = Node(
                    "[{\"id\":\"zakkenrollen\",\"doelwit\":\"Toerist\",\"methode\":\"stoten\",\"kans\":80,\"buit\":60,\"duur\":60,\"kan\":true,\"beste\":true}," +
                    "{\"id\":\"zakkenrollen-tram\",\"doelwit\":\"Forens\",\"methode\":\"in de tram\",\"kans\":60,\"buit\":90,\"duur\":90,\"kan\":true}]");
            });
            // $ sorts by money, the point 866 197 sorts by chance, and XP sorts by xp. The point
            // 780 168 takes the search text fiets. After that come the career filter, the scope
            // and more results.
            Speel(spel, "klik $", "wacht 1", "klik 866 197", "wacht 1", "klik XP", "wacht 1",
                "klik 780 168", "typ fiets", "wacht 1", "klik Alle loopbanen", "wacht 0.3", "klik Straatwerk", "wacht 1",
                "klik In deze wijk", "wacht 1", "klik Meer laden", "wacht 1",
                "klik Doen", "wacht 0.3", "scherm", "klik Forens · in de tram", "wacht 1",
                "klik Erheen", "wacht 1", "scherm");
            // Each prefix must appear after the previous one. So every filter stays as the next
            // one changes, through sort, search, career straat, scope alles and count 80. The
            // chosen variant's own id is then posted.
            Assert.True(spel.ZagInVolgorde(
                "GET /api/klussen?schaal=1&sorteer=geen&loopbaan=&zoek=&aantal=40&waar=wijk",
                "GET /api/klussen?schaal=1&sorteer=geld&",
                "GET /api/klussen?schaal=1&sorteer=kans&",
                "GET /api/klussen?schaal=1&sorteer=xp&loopbaan=&zoek=&",
                "GET /api/klussen?schaal=1&sorteer=xp&loopbaan=&zoek=fiets&",
                "GET /api/klussen?schaal=1&sorteer=xp&loopbaan=straat&zoek=fiets&aantal=40&waar=wijk",
                "GET /api/klussen?schaal=1&sorteer=xp&loopbaan=straat&zoek=fiets&aantal=40&waar=alles",
                "GET /api/klussen?schaal=1&sorteer=xp&loopbaan=straat&zoek=fiets&aantal=80&waar=alles",
                "POST /api/klussen/zakkenrollen-tram"), Alles(spel));
            // Screen 0 is the variant choice after Doen; ★ marks the variant flagged beste.
            Toont(spel, "Hoe pak je het aan?", 0);
            Toont(spel, "★ Toerist · stoten", 0);
            Toont(spel, "Straatwerk  ▾");
            // Erheen loopt naar het fietsenrek van de tweede klus.
            Assert.Contains(spel.Scherm(), r => r.StartsWith("tekst: Onderweg ·"));
        }

        [Fact]
        public void KlusZonderMiddelenToontWatJeMist()
        {
            using var spel = new Spel().MetLogin();
            // kan false and a tekort list: the job can be opened but not started.
            Json(spel, "klussen.json", l => l["klussen"][0] = Node(
                "{\"id\":\"inbraak\",\"naam\":\"Inbraak in een schuur\",\"loopbaan\":\"Straatwerk\",\"kans\":40,\"buit\":300," +
                "\"xp\":12,\"hitte\":4,\"duur\":300,\"kan\":false,\"erheen\":false,\"tekort\":[\"Een koevoet\",\"Rank 3\"]}"));
            // Clicking the job opens its detail. There Doen is off, the career line invites a tap,
            // and each missing item gets a bullet.
            Speel(spel, "klik Inbraak in een schuur", "wacht 0.5", "scherm");
            Toont(spel, "knop (uit): Doen");
            Toont(spel, "Straatwerk · tik voor wat je mist");
            Toont(spel, "Wat je nog mist");
            Toont(spel, "· Een koevoet");
            Toont(spel, "· Rank 3");
            // No job POST shows the disabled button really sends nothing.
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/klussen/"));
        }

        // ---------------------------------------------------------------- J8 momenten en aanbod

        [Fact]
        public void MomentKiezenEnAanbodAannemen()
        {
            using var spel = new Spel().MetLogin();
            Json(spel, "ik.json", ik =>
            {
                ik["status"] = "bezig";
                ik["klus"] = Node("{\"actief\":true,\"id\":\"zakkenrollen\",\"naam\":\"Zakkenrollen op de markt\",\"seconden_totaal\":60,\"seconden_over\":40}");
                // The second choice has kan false with a reden, so it shows as a disabled button.
                ik["moment"] = Node("{\"aanwezig\":true,\"id\":\"m1\",\"tekst\":\"Een agent kijkt je kant op.\",\"plek\":\"Markt\",\"klus\":\"Zakkenrollen\"," +
                    "\"seconden_over\":20,\"seconden_totaal\":30,\"standaard\":\"je loopt door\",\"anders\":\"\",\"keuzes\":[" +
                    "{\"id\":\"doorlopen\",\"tekst\":\"Rustig doorlopen\",\"effect\":\"Geen risico, minder buit.\",\"kan\":true}," +
                    "{\"id\":\"omkopen\",\"tekst\":\"Hem een briefje geven\",\"effect\":\"Kost $50.\",\"kan\":false,\"reden\":\"Te weinig cash\"}]}");
                ik["aanbod"] = Node("{\"aanwezig\":true,\"id\":\"a1\",\"van\":\"Kees\",\"tekst\":\"Ik heb een klusje bij de brug.\",\"plek\":\"Brug\"," +
                    "\"doel\":{\"zaak\":\"\",\"naam\":\"\",\"soort\":\"\",\"wijk\":\"\"},\"klus\":\"Fiets jatten\",\"kans\":70,\"buit\":150,\"seconden_over\":300,\"kan\":true}");
            });
            // Na de keuze is het moment voorbij.
            IkAls(spel, "ik-gekozen.json", ik => ik["moment"]["aanwezig"] = false);
            // Any moment POST answers with the copy where the moment is gone, so the offer can
            // show next.
            Route(spel, "POST /api/moment/*  ik-gekozen.json");
            Speel(spel, "scherm", "klik Rustig doorlopen", "wacht 1", "scherm", "klik Aannemen", "wacht 1");
            // 20 seconds left, less the start waits, gives Nog 0:1x.
            Toont(spel, "Nog 0:1", 0);
            Toont(spel, "knop (uit): Hem een briefje geven", 0);
            // \\n is a literal backslash-n: the printout writes a line break inside one element
            // that way, since Scherm splits only on real newlines.
            Toont(spel, "Kost $50.\\nTe weinig cash", 0);
            // Screen 1 shows the offer after the moment closed.
            Toont(spel, "“Ik heb een klusje bij de brug.”", 1);
            Toont(spel, "Brug\\nFiets jatten · kans 70% · ongeveer $150", 1);
            // The choice is posted before the offer is accepted.
            Assert.True(spel.ZagInVolgorde("POST /api/moment/doorlopen", "POST /api/aanbod/aannemen"), Alles(spel));
        }

        [Fact]
        public void AanbodErheenEnWeigeren()
        {
            using var spel = new Spel().MetLogin();
            // This offer's doel names a business with coordinates, so Erheen can plot a route to
            // it.
            Json(spel, "ik.json", ik => ik["aanbod"] = Node(
                "{\"aanwezig\":true,\"id\":\"a1\",\"van\":\"Kees\",\"tekst\":\"Ik heb een klusje bij de brug.\",\"plek\":\"Brug\"," +
                "\"doel\":{\"zaak\":\"z1\",\"naam\":\"Café De Brug\",\"soort\":\"cafe\",\"wijk\":\"vaartbroek\",\"lon\":5.0315,\"lat\":52.0305}," +
                "\"klus\":\"Fiets jatten\",\"kans\":70,\"buit\":150,\"seconden_over\":300,\"kan\":true}"));
            // Clicking the pill reopens the offer, and Nee refuses it.
            Speel(spel, "klik Erheen", "wacht 1", "scherm", "klik Kees heeft iets voor je", "wacht 0.5", "klik Nee", "wacht 1", "scherm");
            // Erheen maakt er een pil van en zet een looproute naar de zaak.
            Toont(spel, "knop: Kees heeft iets voor je", 0);
            // Scherm(0) is the printout taken right after Erheen.
            Assert.Contains(spel.Scherm(0), r => r.StartsWith("tekst: Onderweg ·"));
            Zag(spel, "POST /api/aanbod/weigeren");
            // Refusing must not also accept.
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/aanbod/aannemen"));
        }

        // ---------------------------------------------------------------- J9 justitie

        [Fact]
        public void ZittingKiezenEnUitspraakEenKeerLezen()
        {
            using var spel = new Spel().MetLogin();
            Json(spel, "ik.json", ik =>
            {
                ik["status"] = "cel";
                ik["status_seconden"] = 3600;
                // Phase zitting with one choice whose pad, zitting/spijt, becomes the POST path.
                ik["justitie"] = Node("{\"actief\":true,\"fase\":\"zitting\",\"nr\":4,\"kop\":\"De zitting\",\"tekst\":\"De rechter kijkt je aan.\"," +
                    "\"standaard\":\"de rechter beslist\",\"seconden_over\":120,\"seconden_totaal\":120,\"regels\":[\"Aanklacht: zakkenrollen\"]," +
                    "\"keuzes\":[{\"pad\":\"zitting/spijt\",\"groep\":\"verklaring\",\"tekst\":\"Spijt betuigen\",\"effect\":\"Kortere straf.\",\"kan\":true}]}");
            });
            IkAls(spel, "ik-uitspraak.json", ik =>
            {
                ik["status"] = "vrij";
                // The answer frees the player with verdict number 12 and its text.
                ik["justitie"] = Node("{\"actief\":false,\"nr\":4,\"uitspraak_nr\":12,\"uitspraak\":\"Een taakstraf van veertig uur.\"}");
            });
            // Any two-part justitie POST gets that answer.
            Route(spel, "POST /api/justitie/*/*  ik-uitspraak.json");
            // Later closes the case view, and Je zaak reopens it before the choice.
            Speel(spel, "klik Later", "wacht 0.3", "scherm", "klik Je zaak", "wacht 0.3", "klik Spijt betuigen", "wacht 1", "scherm",
                "klik Verder", "wacht 0.5", "scherm");
            // 120 seconds less the start waits gives 1:5x next to the button.
            Toont(spel, "knop: Je zaak   1:5", 0);
            Zag(spel, "POST /api/justitie/zitting/spijt");
            // Screen 1 shows the verdict. After Verder the last screen lacks it and shows the free
            // status, so a verdict shows once.
            Toont(spel, "UITSPRAAK", 1);
            Toont(spel, "Een taakstraf van veertig uur.", 1);
            Assert.False(spel.Toont("UITSPRAAK"), Alles(spel));
            Toont(spel, "Vrij. Kies een klus.");
        }

        [Fact]
        public void UitspraakNaDeCelNietOpnieuw()
        {
            using var spel = new Spel().MetLogin();
            Json(spel, "ik.json", ik =>
            {
                ik["status"] = "cel";
                ik["status_seconden"] = 3600;
                // The cell phase already carries verdict 12 and its text.
                ik["justitie"] = Node("{\"actief\":true,\"fase\":\"cel\",\"nr\":4,\"kop\":\"Cel\",\"tekst\":\"De deur valt dicht.\"," +
                    "\"seconden_over\":3600,\"seconden_totaal\":3600,\"regels\":[\"Zes maanden.\"],\"uitspraak_nr\":12,\"uitspraak\":\"Zes maanden.\"," +
                    "\"keuzes\":[{\"pad\":\"cel/goed_gedrag\",\"groep\":\"cel\",\"tekst\":\"Goed gedrag\",\"effect\":\"Eerder vrij.\",\"kan\":true}]}");
            });
            IkAls(spel, "ik-vrij.json", ik =>
            {
                ik["status"] = "vrij";
                // The free answer repeats number 12, so the verdict isn't shown again.
                ik["justitie"] = Node("{\"actief\":false,\"nr\":4,\"uitspraak_nr\":12,\"uitspraak\":\"Zes maanden.\"}");
            });
            Route(spel, "POST /api/justitie/*/*  ik-vrij.json");
            Speel(spel, "scherm", "klik Goed gedrag", "wacht 1", "scherm");
            // Just under an hour has no hours field: 3600 seconds less the waits reads 59:5x.
            Toont(spel, "Nog 59:5", 0);
            Zag(spel, "POST /api/justitie/cel/goed_gedrag");
            // De uitspraak was al gelezen toen de cel begon: vrij komt zonder haar terug.
            Toont(spel, "Vrij. Kies een klus.");
            Assert.False(spel.Toont("UITSPRAAK"), Alles(spel));
        }

        // ---------------------------------------------------------------- J10 doelen

        [Fact]
        public void DoelInnen()
        {
            using var spel = new Spel().MetLogin();
            // Marks the first running goal done at full progress, which gives it an Innen button.
            Json(spel, "ik.json", ik => { var d = ik["doelen"]["lopend"][0]; d["klaar"] = true; d["voortgang"] = 1.0; });
            IkAls(spel, "ik-geind.json", ik =>
            {
                // The answer empties the running list, counts one reached goal and adds a melding.
                ik["doelen"]["lopend"] = new JsonArray();
                ik["doelen"]["gehaald"] = 1;
                ik["melding"] = "Beloning binnen: $100.";
            });
            // * stands for the goal id, here eerste-klus.
            Route(spel, "POST /api/doelen/*/innen  ik-geind.json");
            Speel(spel, "scherm", "klik Innen", "wacht 1", "scherm");
            Toont(spel, "✓ Eerste klus", 0);
            Zag(spel, "POST /api/doelen/eerste-klus/innen");
            // The last screen reflects the answer: the reached count and the melding.
            Toont(spel, "1/1  –");
            Toont(spel, "Beloning binnen: $100.");
        }

        // ---------------------------------------------------------------- J11 loopbanen

        [Fact]
        public void LoopbaanKiezenEnNeerleggen()
        {
            // L opens careers. Choosing inbraak and putting down straat must follow in that order.
            using var spel = Speel(new Spel().MetLogin(), "toets L", "wacht 0.5", "scherm",
                "klik Kies deze loopbaan", "wacht 1", "klik Neerleggen", "wacht 1");
            // Screen 0 shows 1 of 2 active careers.
            Toont(spel, "Actieve loopbanen: 1 van 2.", 0);
            Toont(spel, "Jouw loopbaan", 0);
            Toont(spel, "Inbreken", 0);
            Assert.True(spel.ZagInVolgorde("POST /api/loopbanen/inbraak/kiezen", "POST /api/loopbanen/straat/neerleggen"), Alles(spel));
        }

        // ---------------------------------------------------------------- J12 panden

        [Fact]
        public void PandKopenVerkopenEnPersoneel()
        {
            using var spel = new Spel().MetLogin();
            // The first local property becomes buyable, and money rises to 30000, above its
            // $25.000 price.
            Json(spel, "panden.json", p => p["hier"][0]["kan"] = true);
            Json(spel, "ik.json", ik => ik["geld"] = 30000);
            // The buy button is clicked by its price label. An owned property is then sold for
            // $1.800, and Personeel asks for candidates.
            Speel(spel, "toets P", "wacht 1", "scherm", "klik $25.000", "wacht 1", "klik Verkopen $1.800", "wacht 1",
                "klik Personeel", "wacht 1", "scherm");
            Toont(spel, "HIER IN VAARTBROEK (60.000 INWONERS)", 0);
            Toont(spel, "Garagebox aan de vaart", 0);
            Toont(spel, "Loods  Havenkwartier", 0);
            // snackbar in kopen and 1 in verkopen and kandidaten are ids taken from the data.
            Assert.True(spel.ZagInVolgorde("GET /api/panden", "POST /api/panden/kopen/snackbar", "POST /api/panden/1/verkopen",
                "GET /api/imperium/panden/1/kandidaten"), Alles(spel));
            Toont(spel, "Imperium");
            Toont(spel, "WIE ER WIL WERKEN");
        }

        // ---------------------------------------------------------------- J13 logboek

        [Fact]
        public void LogboekBladerenEnBerichtenPerSoort()
        {
            using var spel = new Spel().MetLogin();
            // A total of 150 is more than the page of 100, so Meer laden asks with van=1.
            Json(spel, "logboek.json", l => l["totaal"] = 150);
            // Stad 1 switches to the messages tab, so the last screen no longer shows the summary.
            Speel(spel, "toets J", "wacht 1", "scherm", "klik Meer laden", "wacht 1", "klik Stad 1", "wacht 0.5", "scherm");
            // The 150 in the summary comes from totaal, not from the rows loaded.
            Toont(spel, "150 klussen, 1 gelukt, samen $40 buit", 0);
            Toont(spel, "Straatwerk · Vaartbroek · alleen", 0);
            Assert.True(spel.ZagInVolgorde("GET /api/logboek?aantal=100", "GET /api/logboek?van=1&aantal=100"), Alles(spel));
            Zag(spel, "GET /api/berichten");
            Toont(spel, "Welkom in Vaartstad.");
            Assert.False(spel.Toont("150 klussen"), Alles(spel));
        }

        // ---------------------------------------------------------------- J14 invloed

        [Fact]
        public void InvloedOmkopenEnBekendheidOpDeKaart()
        {
            // invloed is fetched before and after the $250 bribe. Op de kaart under Bekendheid
            // colours the map and adds a legend.
            using var spel = Speel(new Spel().MetLogin(), "toets I", "wacht 1", "scherm", "klik Omkopen", "wacht 0.3",
                "klik $250", "wacht 1", "klik Bekendheid", "wacht 0.3", "klik Op de kaart", "wacht 2", "scherm");
            Toont(spel, "Hoogland", 0);
            // The price per kg uses the nl thousands dot.
            Toont(spel, "$4.500 / kg", 0);
            Assert.True(spel.ZagInVolgorde("GET /api/invloed", "POST /api/omkopen/agent", "GET /api/invloed"), Alles(spel));
            // De kaart kleurt naar bekendheid.
            Toont(spel, "LEGENDA");
            Toont(spel, "niemand kent je");
            Toont(spel, "men kent je");
        }

        // ---------------------------------------------------------------- J15 vensters vinden

        [Fact]
        public void MeerLijstMetGroepenEnSneltoetsen()
        {
            // Meer ▾ opens the list and Prikbord opens the board. Escape closes it, and Tab opens
            // the list for screen 2. The second Tab and then Alpha7 lead to opdrachten.
            using var spel = Speel(new Spel().MetLogin(), "klik Meer ▾", "wacht 0.5", "scherm", "klik Prikbord", "wacht 1", "scherm",
                "toets Escape", "wacht 0.3", "toets Tab", "wacht 0.3", "scherm", "toets Tab", "wacht 0.3", "toets Alpha7", "wacht 1", "scherm");
            // All group names and the key hint appear on screen 0.
            foreach (string t in new[] { "Straat", "Zaken", "Familie", "Schaduw", "Overzicht", "Wie achter je staat", "Prikbord", "Opdrachten",
                "Tab opent dit lijstje · K de kaart · letter = sneltoets · Esc sluit" })
                Toont(spel, t, 0);
            // Eerst een keer open: de uitleg erbij.
            Zag(spel, "GET /api/prikbord");
            // On first opening, the board comes with its explanation, which is gone from the last
            // screen.
            Toont(spel, "Het bord", 1);
            Toont(spel, "Wat je zelf niet doet, hang je hier op.", 1);
            Toont(spel, "Overzicht", 2);
            Zag(spel, "GET /api/opdrachten");
            Toont(spel, "De kopstukken van je stad hebben werk.");
            Assert.False(spel.Toont("Het bord"), Alles(spel));
        }

        // ---------------------------------------------------------------- J16 hulp

        [Fact]
        public void HandboekZoekenEnDeConsigliereVragen()
        {
            // The point 280 134 takes the search cel. The one-letter question a is sent with
            // Return but goes nowhere, Backspace clears it, and then the real question is sent.
            using var spel = Speel(new Spel().MetLogin(), "toets F1", "wacht 1", "klik 280 134", "typ cel", "wacht 0.3",
                "klik Politie en justitie", "wacht 0.5", "scherm", "klik Vraag de consigliere hierover", "wacht 0.3",
                "typ a", "toets Return", "toets Backspace", "typ Hoe kom ik eruit?", "toets Return", "wacht 1", "scherm");
            Zag(spel, "GET /api/hulp");
            // Breed blijft de zoekterm staan als je een hoofdstuk kiest.
            Toont(spel, "veld: cel", 0);
            // Searching cel leaves one chapter, with its Waar line.
            Toont(spel, "1 hoofdstukken", 0);
            Toont(spel, "◆ Waar: Vanzelf, als je wordt opgepakt", 0);
            // Een vraag van één letter gaat niet weg.
            Assert.Equal(new[] { "POST /api/hulp/vraag {\"vraag\":\"Hoe kom ik eruit?\",\"hoofdstuk\":\"justitie\"}" },
                spel.Verzoeken.Where(v => v.StartsWith("POST /api/hulp")).ToArray());
            // The answer names its source and offers a Beginnen button.
            Toont(spel, "CONSIGLIERE  · uit het handboek");
            Toont(spel, "Kies een straatklus en druk op doen.");
            Toont(spel, "knop: → Beginnen");
        }

        [Fact]
        public async Task HandboekInEenAndereTaalWordtOpnieuwGemeten()
        {
            using var spel = new Spel().MetLogin();
            // Het boek in de andere taal heeft bij hetzelfde hoofdstuk meer blokken.
            var engels = Task.Run(async () =>
            {
                // Polls every 50 ms, up to 1200 times (about a minute), until the first help fetch
                // is seen. It then edits hulp.json so the second fetch returns a longer English
                // chapter.
                for (int i = 0; i < 1200 && !spel.Server.Verzoeken.Contains("GET /api/hulp"); i++) await Task.Delay(50);
                Json(spel, "hulp.json", b =>
                {
                    b["hoofdstukken"][0]["titel"] = "Getting started";
                    b["hoofdstukken"][0]["tekst"] = "## Start\nPick a street job.\n\n- One\n- Two\n- Three\n\nHeat drops by itself.";
                });
            });
            // Help opens and closes, EN is chosen in the settings, and help opens again, so hulp
            // is fetched twice.
            Speel(spel, "toets F1", "wacht 1", "toets Escape", "wacht 0.3", "toets Escape", "wacht 0.5", "klik Instellingen", "wacht 0.3",
                "klik EN", "wacht 1", "klik Back", "wacht 0.3", "toets Escape", "wacht 0.5", "toets F1", "wacht 2", "scherm");
            await engels;
            // Two fetches. The longer second book must not raise IndexOutOfRangeException in
            // stderr, and its last list item Three must show.
            Assert.Equal(2, spel.Verzoeken.Count(v => v == "GET /api/hulp"));
            Assert.DoesNotContain("IndexOutOfRangeException", spel.Fouten);
            Toont(spel, "◆ Where: Lees");
            Toont(spel, "Three");
        }

        // ---------------------------------------------------------------- regels en foutpaden

        [Fact]
        public void UitslagToontUrenEnMinuten()
        {
            using var spel = new Spel().MetLogin();
            IkAls(spel, "ik-uitslag.json", ik =>
            {
                ik["status"] = "cel";
                ik["status_seconden"] = 5400;
                // uren 1 and minuten 30 show as 1:30 uur.
                ik["laatste"] = Node("{\"aanwezig\":true,\"nummer\":7,\"naam\":\"Zakkenrollen op de markt\",\"gelukt\":false,\"tekst\":\"Een agent zag je.\"," +
                    "\"gevolg\":\"gearresteerd\",\"gevolg_tekst\":\"Opgepakt\",\"uren\":1,\"minuten\":30,\"breuk\":1.0,\"verhaal\":\"Hij stond er al een uur.\"," +
                    "\"hitte\":2,\"dossier\":1,\"xp\":3}");
            });
            // Any job POST answers with this arrest result.
            Route(spel, "POST /api/klussen/*  ik-uitslag.json");
            Speel(spel, "klik Doen", "wacht 1", "scherm", "klik tik voor details", "wacht 0.5", "scherm");
            Toont(spel, "ZAKKENROLLEN OP DE MARKT", 0);
            Toont(spel, "Opgepakt · 1:30 uur", 0);
            // The details join the text, the story and the heat, dossier and xp changes with
            // literal \\n breaks.
            Toont(spel, "Een agent zag je.\\nHij stond er al een uur.\\nhitte +2   dossier +1   ervaring +3");
        }

        [Fact]
        public void EenFoutVanDeServerToontZijnDetail()
        {
            using var spel = new Spel().MetLogin();
            // Each file holds only a detail. The routes that put them first end with a status
            // code, 409 and 503.
            spel.Zet("fout-moe.json", "{\"detail\":\"Je bent te moe voor nog een klus.\"}");
            spel.Zet("fout-slaapt.json", "{\"detail\":\"De consigliere slaapt.\"}");
            Route(spel, "POST /api/klussen/*  fout-moe.json  409");
            Route(spel, "POST /api/hulp/vraag  fout-slaapt.json  503");
            // F2 opens the consigliere, and 500 659 is its question field. Return sends the
            // question.
            Speel(spel, "klik Doen", "wacht 1", "scherm", "toets F2", "wacht 1", "klik 500 659", "typ Wat nu?", "toets Return", "wacht 1", "scherm");
            Zag(spel, "POST /api/klussen/zakkenrollen");
            // The 409 detail shows on screen 0 instead of a generic error.
            Toont(spel, "Je bent te moe voor nog een klus.", 0);
            // Bij de consigliere wordt de fout zijn antwoord.
            Zag(spel, "POST /api/hulp/vraag");
            Toont(spel, "De consigliere slaapt.");
        }

        [Fact]
        public void EenAntwoordDatGeenJsonIsGeldtAlsGeenVerbinding()
        {
            using var spel = new Spel().MetLogin();
            // Een portaal of proxy die met een gewone webpagina antwoordt.
            spel.Zet("portaal.json", "<html><body>Log eerst in op het wifi-netwerk.</body></html>");
            Route(spel, "GET /api/hulp  portaal.json");
            Speel(spel, "toets F1", "wacht 1", "scherm");
            Zag(spel, "GET /api/hulp");
            Toont(spel, "Het boek ligt nog bij de drukker.");
        }

        [Fact]
        public void ZonderGeldGeenDokter()
        {
            using var spel = new Spel().MetLogin();
            // Money of 100 is below the $150 fee, so the button is off and no POST is sent.
            Json(spel, "ik.json", ik => { ik["status"] = "ziekenhuis"; ik["status_seconden"] = 600; ik["geld"] = 100; });
            Speel(spel, "klik Dokter $150", "wacht 1", "scherm");
            Toont(spel, "knop (uit): Dokter $150");
            Assert.DoesNotContain(spel.Verzoeken, v => v.StartsWith("POST /api/dokter"));
        }
    }
}
