using System.Linq;
using VeltaVan.Net;

namespace VeltaVan.Ui {
  public sealed partial class Spelscherm : UnityEngine.MonoBehaviour {
  private sealed partial class fd: System.Collections.Generic.IEnumerator<object>, System.Collections.IEnumerator, System.IDisposable {
    /// <summary>
    /// Hand-written coroutine state machine for the screenshot tour: ata holds the step to run on
    /// the next MoveNext, and each step sets the yield instruction in atb and the next step number
    /// before returning true. Returning false ends the coroutine, so any unknown state stops the
    /// tour.
    /// </summary>
    bool System.Collections.IEnumerator.MoveNext() {
      int a = ata; Spelscherm b = atc;
      // Every step first sets ata to -1 so that a step which throws leaves the machine in a state
      // that hits the default branch and stops, rather than repeating the same step.
      switch(a) { default: return false; case 0: ata = -1; atd = new ey(); atd.ary = atc; atd.map = map;
        // runInBackground keeps the tour and its timed waits going when the window loses focus;
        // without it, frames and real-time waits would stall and the screenshots would drift out
        // of step.
        System.IO.Directory.CreateDirectory(atd.map); UnityEngine.Application.runInBackground = true;
        // Clearing the token before Verbind forces a fresh connection, so the tour always starts
        // as a new anonymous player instead of reusing a stored session.
        atd.n = 0; b._api.Token = ""; b.Verbind(); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asb)); ata = 1; return true; 
        case 1: ata = -1; atb = atd.arz("menu", KlusVerversen); ata = 2; return true; 
        case 2: ata = -1; b._account.Openen(false, "", Accountscherm.Deel.IkSpeelAl); atb = atd.arz("ik-speel-al", 0.5f); ata = 3; return true; 
        // The random street name lies in 1000 to 9999, for example "Foto4821", so repeated runs
        // against the same server rarely clash on a name; it is logged so the run can be traced in
        // the console.
        case 3: ata = -1; b._account.Sluit(); b.OpenMenu(false); b.NieuwPersonage(); b._straatnaam = "Foto" + UnityEngine.Random.Range(1000, 9999).ToString();
        UnityEngine.Debug.Log("[Tour] speler " + b._straatnaam); atb = atd.arz("naam", 0.5f); ata = 4; return true; 
        case 4: ata = -1; b.NaarScherm(Spelscherm.Scherm.Achtergrond); atb = atd.arz("achtergrond", 0.5f); ata = 5; return true; 
        // The wait on atd.asc holds until the start-location screen has what it needs before the
        // capture; a fixed delay alone would risk capturing a half-loaded world map.
        case 5: ata = -1; b.NaarScherm(Spelscherm.Scherm.Startplek); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asc)); ata = 6; return true; 
        case 6: ata = -1; atb = atd.arz("startplek-wereld", 2.5f); ata = 7; return true; 
        case 7: ata = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Rivaliteit; b._kaart.FiltersVeranderd();
        b._kaart.NaarContinent("zuid_amerika"); atb = atd.arz("rivaliteit-zuid-amerika", 2.5f); ata = 8; return true; 
        case 8: ata = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Geen; b._kaart.FiltersVeranderd();
        // The same colour filter is reset to Geen before the city view, so the Eindhoven shot is
        // not tinted by the rivalry colouring from the previous step.
        b._kaart.NaarStad("NL", "NL-noord-brabant", "2756253", null); atb = atd.arz("eindhoven", 3f); ata = 9; return true; 
        // Stad and wijken may be null or lack the named district; atf then stays null, and both
        // the district choice and character creation are skipped while the shot is still taken.
        case 9: ata = -1; atf = b._kaart.Stad?.wijken?.FirstOrDefault(x => x.naam == "Vaartbroek");
        if (atf != null) { b._kaart.KiesWijk(atf); } atb = atd.arz("stadsdeel-kiezen", 2.5f); ata = 10; return true; 
        case 10: ata = -1; if (atf != null) { b.MaakPersonage(atf); } atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asd)); ata = 11; return true; 
        case 11: ata = -1; atb = atd.arz("intro", 2f); ata = 12; return true; 
        case 12: ata = -1; b._intro = false; atb = atd.arz("start-stil", 3f); ata = 13; return true; 
        // The offer deadline is set once here, 75 seconds of real time from now; WachtOpAanbod
        // polls every 3 seconds until an offer exists or that deadline passes, then goes on either
        // way.
        case 13: ata = -1; atg = UnityEngine.Time.realtimeSinceStartup + 75f; return WachtOpAanbod(b);
        case 14: ata = -1; return WachtOpAanbod(b);
        // An offer is only acted on when present and allowed; otherwise the whole first-job part
        // is skipped and the tour goes straight to the game view at step 24.
        case 15: ata = -1; if (b._ik.aanbod != null && b._ik.aanbod.aanwezig && b._ik.aanbod.kan) {
          ate = new ez(); ate.ass = atd;
          // Walking to the offer needs both an existing target and an active street view; without
          // them the offer is accepted directly through the API and the tour waits for the moment
          // instead.
          if (b._ik.aanbod.doel != null && b._ik.aanbod.doel.Bestaat && b._straat.Actief) {
            b.AanbodErheen(b._ik.aanbod); atb = ate.ass.arz("aanbod-erheen", KlusVerversen); ata = 16; return true; 
          }
          b.Actie("/api/aanbod/aannemen"); return WachtOpMoment(); }
        return NaarSpel();
        case 16: ata = -1; b._straat.SpringNaarDoel(); atb = ate.ass.arz("aanbod-ter-plekke", 1.2f); ata = 17; return true; 
        case 17: ata = -1; b.AanbodHier(); return WachtOpMoment();
        case 18: ata = -1; atb = ate.ass.arz("moment", 1f); ata = 19; return true; 
        // The moment or its choices may be null, in which case no choice is sent; the following
        // wait still runs until ate.asu holds or its 90 second limit set below passes.
        case 19: ata = -1; ate.mom = b._ik?.moment; var keuze = ate.mom?.keuzes?.FirstOrDefault(ate.ast);
        if (keuze != null) {
          b.Actie($"/api/moment/{keuze.id}"); }
        ate.mTot = UnityEngine.Time.realtimeSinceStartup + 90f; atb = new UnityEngine.WaitUntil(new System.Func<bool>(ate.asu)); ata = 20; return true; 
        case 20: ata = -1; atb = ate.ass.arz("eerste-uitslag", 0.6f); ata = 21; return true; 
        case 21: ata = -1; b._uitslagOpen = true; atb = ate.ass.arz("eerste-uitslag-open", 0.4f); ata = 22; return true; 
        case 22: ata = -1; b.SluitUitslag(); atb = ate.ass.arz("na-eerste-klus", KlusVerversen); ata = 23; return true; 
        case 23: ata = -1; ate = null; return NaarSpel();
        // With the -straattour argument the account, panel and map steps are skipped entirely and
        // the tour jumps to the street view; ath also lengthens the street wait later, 1500
        // against 700 seconds.
        case 24: ata = -1; ath = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-straattour") >= 0;
        if (ath) {
          return Straat(b); }
        b.OpenMenu(true); b._account.Openen(true, b._ik?.straatnaam, Accountscherm.Deel.Koppelen); b._account.MaakKoppelcode();
        atb = atd.arz("account-koppelen", KlusVerversen); ata = 25; return true; 
        case 25: ata = -1; b._account.Huidig = Accountscherm.Deel.IkSpeelAl; atb = atd.arz("account-ik-speel-al", 0.5f); ata = 26; return true; 
        case 26: ata = -1; b._account.Huidig = Accountscherm.Deel.Herstelcode; atb = atd.arz("account-herstelcode", 0.5f); ata = 27; return true; 
        case 27: ata = -1; b._account.MaakHerstelcode(); atb = atd.arz("account-herstelcode-nieuw", KlusVerversen);
        ata = 28; return true; 
        case 28: ata = -1; b._account.Huidig = Accountscherm.Deel.Apparaten; atb = atd.arz("account-apparaten", KlusVerversen); ata = 29; return true; 
        // MeetGc both waits and records garbage-collection figures into the output folder under
        // the given label, so these steps double as rough allocation checks on the job list.
        case 29: ata = -1; b._account.Sluit(); b.OpenMenu(false); atb = b.MeetGc(atd.map, "spel met klussenlijst", 6f); ata = 30; return true; 
        case 30: ata = -1; b._sortering = Spelscherm.Sortering.Ervaring; b._lijstVuil = true; atb = b.MeetGc(atd.map,
          "spel, klussen op ervaring", 6f); ata = 31; return true; 
        case 31: ata = -1; atb = atd.arz("spel-ervaring", 0.3f); ata = 32; return true; 
        case 32: ata = -1; b._sortering = Spelscherm.Sortering.Geen; b._lijstVuil = true; atb = atd.arz("spel-per-uur", 2f); ata = 33; return true; 
        // Only rows that have variants can show the variant panel; when none exist the tour opens
        // the filter directly and that shot is not taken.
        case 33: ata = -1; var variantRij = b._rijen.FirstOrDefault(r => r.Varianten != null);
        if (variantRij != null) {
          b._varianten = variantRij; b._variantenY = 320f; atb = atd.arz("klus-varianten", 0.5f); ata = 34; return true; 
        }
        return FilterOpen(b);
        case 34: ata = -1; b._varianten = null; return FilterOpen(b);
        case 35: ata = -1; b._filterLijst.Open = false;
        var popupRij = b._rijen.FirstOrDefault(r => HeeftPopup(r));
        if (popupRij != null) {
          b._popup = popupRij; b._popupY = 420f;
          atb = atd.arz("klus-tekort", 0.5f); ata = 36; return true; 
        }
        return KlusStarten(b);
        case 36: ata = -1; b._popup = null; return KlusStarten(b);
        case 37: ata = -1; atb = atd.arz("bezig", 0.5f); ata = 38; return true; 
        case 38: ata = -1; var plekRij = b._rijen.FirstOrDefault(r => !string.IsNullOrEmpty(r.PlekId) && !r.Wagen);
        if (plekRij != null && b._straat.GaNaarPlek(plekRij.PlekId, plekRij.PlekLabel)) {
          b._straat.SpringNaarDoel(); }
        // The real offer is saved in ati and replaced with a fixed sample offer for the busy-job
        // shot; it must be restored in step 41, or the player would keep the sample offer
        // afterwards.
        ati = b._ik.aanbod; b._ik.aanbod = new Aanbod { aanwezig = true, id = "tour-indeling", van = Taal.Huidig == "nl" ? "Een collega" : "A colleague", tekst =
          Taal.Huidig == "nl" ? "Er zit een gat in de boeken, precies in jouw vorm." : "There's a gap in some books exactly your shape.",
          klus = Taal.Huidig == "nl" ? "Klantgegevens doorspelen" : "Passing on customer data", kans = 85, buit = 400,
          seconden_over = 1672, kan = true };
        // Pushing the next refresh 30 seconds out keeps a server refresh from overwriting the
        // sample offer and messages while the shots are taken; step 41 sets it back to 0 to allow
        // a refresh at once.
        b._volgendeVerversing = UnityEngine.Time.realtimeSinceStartup + 30f; atb = atd.arz("indeling-plek-aanbod-bezig", KlusVerversen); ata = 39; return true; 
        case 39: ata = -1; b._melding = Taal.Huidig == "nl" ? "Bezig met een klus" : "Busy with a job"; atb = atd.arz("melding-kort", 0.6f); ata = 40;
        return true; 
        case 40: ata = -1; b._melding = Taal.Huidig == "nl" ? "Dat kan nu niet: je hebt te weinig cash bij je en de heler wil eerst zien wat je meebrengt. Kom later terug, of haal geld van de bank en probeer het dan opnieuw." : "You can't do that now: you're short on cash and the fence wants to see what you bring first. Come back later, or get money from the bank and try again.";
        atb = atd.arz("melding-lang", 0.6f); ata = 41; return true; 
        // After restoring the real state, the wait on atd.asf ends when the running job has a
        // result or the 90 second limit passes, so a slow server cannot hang the tour.
        case 41: ata = -1; b._melding = ""; b._ik.aanbod = ati; b._volgendeVerversing = 0f; atd.tot = UnityEngine.Time.realtimeSinceStartup + 90f;
        atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asf)); ata = 42; return true; 
        case 42: ata = -1; atb = atd.arz("uitslag", 0.5f); ata = 43; return true; 
        case 43: ata = -1; b._uitslagOpen = true; atb = atd.arz("uitslag-open", 0.4f); ata = 44; return true; 
        case 44: ata = -1; b.SluitUitslag();
        // Jumping to a place type returns false when no such place is near; the shot is then
        // skipped and the tour moves on to the next place type.
        if (b._straat.SpringNaarPlekType("parkeerplaats")) {
          atb = atd.arz("plek-parkeerplaats", KlusVerversen); ata = 45; return true; }
        return NaarKapper(b);
        case 45: ata = -1; return NaarKapper(b);
        case 46: ata = -1; return Loopbanen(b);
        // The side panel states are saved in atj and atk and restored in step 52; on narrow
        // screens the right panel is closed so the left one has room in the shot.
        case 47: ata = -1; b._loopbanen = false; atj = b._linksDicht; atk = b._rechtsDicht; b._linksDicht = false;
        if (Aanraak.Smal) {
          b._rechtsDicht = true; }
        atb = atd.arz("je-plek", 0.5f); ata = 48; return true; 
        case 48: ata = -1; b._straat.KaartTest(3f, true); atb = atd.arz("kaart-klein-zoom", 0.8f); ata = 49; return true; 
        case 49: ata = -1; b._straat.KaartTest(1f, false); b._kaartGroot = true; atb = atd.arz("kaart-groot", 1f);
        ata = 50; return true; 
        case 50: ata = -1; b._straat.KaartTest(4f, true); atb = atd.arz("kaart-groot-zoom", 1f); ata = 51; return true; 
        // The sample offer target sits 0.002 degrees east of the player's own position, for
        // example longitude 5.470 becomes 5.472, so the route marker lands close by and in view.
        case 51: ata = -1; b._straat.KaartTest(1f, false); b._kaartGroot = false; atl = b._ik.berichten; atm = b._ik.aanbod; var plek = b._straat.PositieLonLat();
        b._ik.aanbod = new Aanbod { aanwezig = true, id = "tour-status", van = Taal.Huidig == "nl" ? "Een croupier" : "A croupier", tekst = "…", klus = "…", kans = 85, buit = 300, seconden_over = 900, kan = true, doel = new AanbodDoel { zaak = "tour", naam = "De Groene Fluit", lon = plek.Item1 + 0.002, lat = plek.Item2 } };
        // Clearing _statusIk makes the status panel rebuild from the sample messages and offer
        // instead of showing a cached version.
        b._ik.berichten = new[] { Taal.Huidig == "nl" ? "Een croupier heeft iets voor je. Bij De Groene Fluit in Schoonschip staat iemand op je te wachten." : "A croupier has something for you. Someone is waiting for you at De Groene Fluit in Schoonschip." }; b._statusIk = null; b._volgendeVerversing = UnityEngine.Time.realtimeSinceStartup + 30f;
        atb = atd.arz("status-aanbod-erheen", 0.6f); ata = 52; return true; 
        case 52: ata = -1; b._ik.berichten = atl; b._ik.aanbod = atm; b._statusIk = null; b._volgendeVerversing = 0f; b._linksDicht = atj;
        b._rechtsDicht = atk; b.WisselJij(); atb = atd.arz("jij", 2f); ata = 53; return true; 
        case 53: ata = -1; b._jij.NaarAfkoelen(); atb = atd.arz("jij-afkoelen", 0.5f); ata = 54; return true;
        case 54: ata = -1; b._jij.NaarRadar(); atb = atd.arz("jij-radar", 0.5f); ata = 55; return true; 
        case 55: ata = -1; b._jij.NaarOnder(); atb = atd.arz("jij-onder", 0.5f); ata = 56; return true; 
        case 56: ata = -1; b._jij.Sluit(); b.OpenPanden(); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asg)); ata = 57; return true;
        case 57: ata = -1; atb = atd.arz("panden", 0.5f); ata = 58; return true; 
        case 58: ata = -1; b._panden = null; b.OpenLogboek(); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.ash)); ata = 59; return true;
        case 59: ata = -1; atb = atd.arz("logboek", 0.5f); ata = 60; return true; 
        case 60: ata = -1; b._logboek = null; b.OpenInvloed(); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asi)); ata = 61; return true;
        case 61: ata = -1; atb = atd.arz("invloed", 0.5f); ata = 62; return true; 
        case 62: ata = -1; b._invloedOpen = false; b.OpenHeler(); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asj)); ata = 63; return true;
        case 63: ata = -1; atb = atd.arz("spullen", 0.5f); ata = 64; return true; 
        // The list holds one item twice on purpose, so the shop shows a repeat purchase;
        // VolgendSpul buys them one at a time, 1.2 seconds apart.
        case 64: ata = -1; ato = new[] { "koevoet", "mes", "koevoet" };
        atp = 0; return VolgendSpul(b);
        case 65: ata = -1; atp++; return VolgendSpul(b);
        case 66: ata = -1; b._spullen.Tab = 1; atb = atd.arz("heler", 0.5f); ata = 67; return true; 
        // The garage data needs time to load before a purchase, hence the fixed real-time wait
        // instead of a screenshot.
        case 67: ata = -1; b._spullen.Tab = 2; b._spullen.Garage.Laad(); atb = new UnityEngine.WaitForSecondsRealtime(1.2f); ata = 68; return true; 
        case 68: ata = -1; b._spullen.Garage.Koop("barrel", "heler"); atb = new UnityEngine.WaitForSecondsRealtime(KlusVerversen); ata = 69; return true; 
        case 69: ata = -1; var voertuigen = b._spullen.Garage.Data?.voertuigen;
        // A vehicle is only chosen when the garage has at least one; an empty or missing list
        // skips the choice and just shows the garage.
        if (voertuigen != null && voertuigen.Length > 0) {
          b._spullen.Garage.Kies(voertuigen[0].id); atb = new UnityEngine.WaitForSecondsRealtime(KlusVerversen); ata = 70; return true; 
        }
        return Garage();
        case 70: ata = -1; return Garage();
        case 71: ata = -1; b._spullen.Sluit();
        // The failed-job shot needs an earlier result to copy number, name and story from; without
        // one the shot is skipped. The real result is kept in atq and put back in step 73.
        if (b._ik?.laatste != null && b._ik.laatste.aanwezig) {
          atq = b._ik.laatste;
          b._ik.laatste = new Uitslag { aanwezig = true, nummer = atq.nummer, naam = atq.naam, gelukt = false, tekst = Taal.T("breuk_gearresteerd"), breuk = 0.62f, gevolg = "gearresteerd", verhaal = atq.verhaal, minuten = 17,
            gevolg_tekst = Taal.Huidig == "nl" ? "Mislukt: getraceerd" : "Failed: traced" };
          // The result bar is set to 0.7 and the break effect runs for 4 seconds of real time,
          // long enough to cover both captures that follow.
          b._balkDeel = 0.7f; b._breukTot = UnityEngine.Time.realtimeSinceStartup + 4f; b.ToonUitslag(true); b._volgendeVerversing = UnityEngine.Time.realtimeSinceStartup + 30f;
          atb = atd.arz("klus-mislukt", 0.6f); ata = 72; return true; 
        }
        return Ranglijst(b);
        case 72: ata = -1; atb = atd.arz("klus-mislukt-melding", 1.2f); ata = 73; return true; 
        case 73: ata = -1; b._breukTot = 0f; b.SluitUitslag(); b._ik.laatste = atq; atq = null;
        return Ranglijst(b);
        // Each panel is toggled shut before the next opens, so only one panel is visible per shot;
        // the same order must be kept when adding a panel.
        case 74: ata = -1; b._ranglijst.Wissel(); b._rangen.Wissel(); atb = atd.arz("rangen", 2f); ata = 75; return true;
        case 75: ata = -1; b._rangen.Wissel(); b._territorium.Wissel(); atb = atd.arz("territorium", 2f); ata = 76; return true; 
        case 76: ata = -1; b._territorium.Wissel(); b._identiteit.Wissel(); atb = atd.arz("identiteit", 2f); ata = 77; return true;
        case 77: ata = -1; b._identiteit.Wissel(); b._bezit.Wissel(); atb = atd.arz("bezit", 2f); ata = 78; return true; 
        case 78: ata = -1; b._bezit.Wissel(); b._markt.Wissel(); atb = atd.arz("markt", 2f); ata = 79; return true; 
        case 79: ata = -1; b._markt.LaadProduct("wiet"); atb = atd.arz("markt-product", 2f); ata = 80; return true; 
        case 80: ata = -1; b._markt.Wissel(); b._netwerk.Wissel(); atb = atd.arz("netwerk", 2f); ata = 81; return true; 
        case 81: ata = -1; b._netwerk.Wissel(); b._sporen.Tab = 0; b._sporen.Wissel(); atb = atd.arz("sporen", 2f); ata = 82; return true; 
        case 82: ata = -1; b._sporen.Tab = 1; atb = atd.arz("sporen-daden", 1f); ata = 83; return true; 
        case 83: ata = -1; b._sporen.Tab = 2; atb = atd.arz("sporen-kennis", 1f); ata = 84; return true; 
        case 84: ata = -1; b._sporen.Wissel(); b._gevecht.Wissel(); atb = atd.arz("gevecht", 2f); ata = 85; return true; 
        case 85: ata = -1; b._gevecht.Wissel(); b._organisatie.Wissel(); atb = atd.arz("organisatie", 2f); ata = 86; return true; 
        case 86: ata = -1; b._organisatie.Wissel(); b._imperium.Tab = 0; b._imperium.Wissel(); atb = atd.arz("imperium", 2f); ata = 87; return true; 
        case 87: ata = -1; b._imperium.ScrollNaar(700f); atb = atd.arz("imperium-te-koop", 0.5f); ata = 88; return true; 
        case 88: ata = -1; b._imperium.ScrollNaar(4000f); atb = atd.arz("imperium-elders", 0.5f); ata = 89; return true; 
        case 89: ata = -1; b._imperium.ScrollNaar(0f); b._imperium.ToonSloop(); atb = atd.arz("imperium-verbouw", 0.5f);
        ata = 90; return true; 
        case 90: ata = -1; b._imperium.Tab = 1; atb = atd.arz("imperium-personeel", KlusVerversen); ata = 91; return true; 
        case 91: ata = -1; b._imperium.Tab = 2; atb = atd.arz("imperium-organisatie", 1f); ata = 92; return true; 
        case 92: ata = -1; b._imperium.Tab = 3; atb = atd.arz("imperium-straat", 1f); ata = 93; return true; 
        case 93: ata = -1; b._imperium.Tab = 4; atb = atd.arz("imperium-projecten", 2f); ata = 94; return true; 
        case 94: ata = -1; b._imperium.Wissel(); b._hq.Wissel(); atb = atd.arz("hq", 2f); ata = 95; return true; 
        case 95: ata = -1; b._hq.Wissel(); b._voorraad.Tab = 0; b._voorraad.Wissel(); atb = atd.arz("voorraad", 2f); ata = 96; return true; 
        case 96: ata = -1; b._voorraad.Tab = 1; atb = atd.arz("voorraad-klanten", 1f); ata = 97; return true; 
        case 97: ata = -1; b._voorraad.Tab = 2; atb = atd.arz("voorraad-dealers", 1f); ata = 98; return true; 
        case 98: ata = -1; b._voorraad.Wissel(); b._sociaal.Wissel(); atb = atd.arz("vrienden", 2f); ata = 99; return true;
        // Signaal asks the server for shared-job invitations; the wait on atd.ask ends when they
        // arrive or after 25 seconds.
        case 99: ata = -1; b._sociaal.Wissel(); b._samen.Signaal(); atd.samenTot = UnityEngine.Time.realtimeSinceStartup + 25f;
        atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.ask)); ata = 100; return true; 
        case 100: ata = -1; atb = atd.arz("samen-uitnodiging", 1f); ata = 101; return true;
        case 101: ata = -1; var uitnodigingen = b._samen.Laatste?.uitnodigingen; atn = uitnodigingen != null && uitnodigingen.Length > 0 ? uitnodigingen[0] : null;
        // Only the first invitation is used, and only in an active street view; otherwise the
        // lobby steps are skipped and the panel is shown as is.
        if (atn != null && b._straat.Actief) {
          b._straat.ZetDoelLonLat(atn.x, atn.y, atn.klus, "vrij"); b._straat.SpringNaarDoel(); atb = new UnityEngine.WaitForSecondsRealtime(KlusVerversen); ata = 102; return true;
        }
        UnityEngine.Debug.Log("[Samen] geen uitnodiging in de tour (een server zonder nep-spelers)");
        return Samen(b);
        case 102: ata = -1; b._samen.Aansluiten(atn.id); atb = atd.arz("samen-lobby", 2f); ata = 103; return true; 
        case 103: ata = -1; b._samen.Klaar(); atd.samenTot = UnityEngine.Time.realtimeSinceStartup + 25f; atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asl)); ata = 104; return true; 
        case 104: ata = -1; atb = atd.arz("samen-bezig", 2f); ata = 105; return true; 
        case 105: ata = -1; b._samen.Sluit(); atb = atd.arz("samen-chip", 1f); ata = 106; return true; 
        case 106: ata = -1; return Samen(b);
        case 107: ata = -1; b._samen.Sluit(); b._familia.Wissel(); atb = atd.arz("familia", 2f); ata = 108; return true; 
        case 108: ata = -1; b._familia.Tab = 1; atb = atd.arz("familie-kluis", KlusVerversen); ata = 109; return true; 
        case 109: ata = -1; b._familia.Tab = 2; atb = atd.arz("familie-bondgenoten", 1f); ata = 110; return true; 
        case 110: ata = -1; b._familia.Tab = 0; b._familia.Wissel(); b._prikbord.Tab = 0; b._prikbord.Wissel(); atb = atd.arz("prikbord", 2f); ata = 111; return true;
        case 111: ata = -1; b._prikbord.Tab = 1; atb = atd.arz("prikbord-mijn", 1f); ata = 112; return true; 
        case 112: ata = -1; b._prikbord.Tab = 2; atb = atd.arz("prikbord-aangenomen", 1f); ata = 113; return true; 
        case 113: ata = -1; b._prikbord.Tab = 3; atb = atd.arz("prikbord-plaatsen", 1f); ata = 114; return true; 
        case 114: ata = -1; if (b._prikbord.TourLading()) { atb = atd.arz("prikbord-land-keuzelijst", 1f); ata = 115; return true; }
        return Oorlog(b);
        case 115: ata = -1; return Oorlog(b);
        case 116: ata = -1; b._oorlog.Wissel(); b._kartel.Wissel(); atb = atd.arz("kartel", 2f); ata = 117; return true; 
        case 117: ata = -1; b._kartel.Wissel(); b._leger.Wissel(); atb = atd.arz("leger", 2f); ata = 118; return true; 
        case 118: ata = -1; b._leger.Wissel(); b._bezit.Wissel(); atb = atd.arz("vraagteken", 2f); ata = 119; return true; 
        case 119: ata = -1; b._hulp.OpenHoofdstuk(Hulp.HoofdstukVan("bezit")); atb = new UnityEngine.WaitForSecondsRealtime(2f); ata = 120; return true; 
        case 120: ata = -1; atb = atd.arz("handboek-bezit", 0.5f); ata = 121; return true; 
        case 121: ata = -1; b._hulp.Open = false; b._bezit.Wissel(); b._hulp.OpenHoofdstuk("begin"); atb = atd.arz("handboek-begin", 1f); ata = 122; return true; 
        case 122: ata = -1; b._hulp.OpenHoofdstuk("rijk"); atb = atd.arz("handboek-rijk", 0.5f); ata = 123; return true; 
        case 123: ata = -1; b._hulp.Open = false; b._hulp.Wissel(1); atb = atd.arz("consigliere-leeg", 1f); ata = 124; return true; 
        // The advisor answer can be slow, so each question gets its own 50 second limit before the
        // shot is taken anyway.
        case 124: ata = -1; b._hulp.Vraag(Taal.Huidig == "nl" ? "Wat moet ik nu doen?" : "What should I do now?", ""); atd.raadTot = UnityEngine.Time.realtimeSinceStartup + 50f;
        atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asm)); ata = 125; return true; 
        case 125: ata = -1; atb = atd.arz("consigliere-antwoord", 0.5f); ata = 126; return true; 
        case 126: ata = -1; b._hulp.Vraag(Taal.Huidig == "nl" ? "Hoe was ik mijn geld wit?" : "How do I launder my money?", ""); atd.raadTot = UnityEngine.Time.realtimeSinceStartup + 50f;
        atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asn)); ata = 127; return true; 
        case 127: ata = -1; atb = atd.arz("consigliere-witwassen", 0.5f); ata = 128; return true; 
        case 128: ata = -1; b._hulp.Open = false; b._nav.Open = true; atb = b.MeetGc(atd.map, "spel met Meer open", 6f); ata = 129; return true; 
        case 129: ata = -1; atb = atd.arz("meer", 0.3f); ata = 130; return true; 
        case 130: ata = -1; b._nav.AllesTonen = true; atb = atd.arz("meer-alles", 0.3f); ata = 131; return true; 
        case 131: ata = -1; b._nav.AllesTonen = false; b._nav.Open = false; b.Haal("/api/ik");
        atb = atd.arz("spel-later", 2f); ata = 132; return true; 
        case 132: ata = -1; b.NaarScherm(Spelscherm.Scherm.Kaart); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.aso)); ata = 133; return true; 
        case 133: ata = -1; atd.hier = b._ik?.locatie?.wijk;
        // The district that holds the player's current location is chosen when found; otherwise
        // the travel map shows the city without a selected district.
        var wijk = b._kaart.Stad.wijken?.FirstOrDefault(atd.asp);
        if (wijk != null) {
          b._kaart.KiesWijk(wijk); }
        atb = atd.arz("kaart-reizen", 3f); ata = 134; return true; 
        case 134: ata = -1; b._kaartscherm.GeenHover = true; b._kaartscherm.PaneelTab = 1; atb = atd.arz("kaart-wijken-filters", 1f); ata = 135; return true; 
        case 135: ata = -1; b._kaartscherm.GeenHover = false; b._kaartscherm.PaneelTab = 0; b._kaart.NaarContinent("europa");
        atb = atd.arz("kaart-europa", 3f); ata = 136; return true; 
        case 136: ata = -1; b._kaart.NaarLand("BR"); atb = atd.arz("kaart-land", 3f); ata = 137; return true; 
        case 137: ata = -1; b._kaart.NaarLand("TH"); atb = atd.arz("kaart-land-azie", 3f); ata = 138; return true; 
        case 138: ata = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Beleid; b._kaart.FiltersVeranderd();
        b._kaart.NaarLand("US"); atb = atd.arz("kaart-vs-drugsbeleid", 3f); ata = 139; return true; 
        case 139: ata = -1; b._kaart.NaarStad("US", "US-california", "5368361", null); atb = atd.arz("kaart-la-drugsbeleid", 3f); ata = 140; return true; 
        case 140: ata = -1; b._kaart.NaarLand("NL"); atb = atd.arz("kaart-nl-drugsbeleid", 3f); ata = 141; return true; 
        case 141: ata = -1; b._kaart.NaarLand("DE"); b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Corruptie; b._kaart.FiltersVeranderd();
        atb = atd.arz("kaart-de-corruptie", 3f); ata = 142; return true; 
        case 142: ata = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Product; b._kaart.KleurProduct = "cocaine";
        b._kaart.FiltersVeranderd(); b._kaart.NaarWereld(); atb = atd.arz("kaart-cocaine-wereld", 3f); ata = 143; return true; 
        case 143: ata = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Geen; b._kaart.FiltersVeranderd(); b.OpenMenu(true); atb = atd.arz("menu-over-kaart", 1f);
        ata = 144; return true; 
        case 144: ata = -1; b.OpenMenu(false); b.NaarScherm(Spelscherm.Scherm.Spel); b.ToonReisbeeld("BR", "zuid_amerika", Taal.Huidig == "en" ? "Rio de Janeiro, Brazil" : "Rio de Janeiro, Brazilië"); atb = atd.arz("reisbeeld", 1.2f); ata = 145; return true; 
        case 145: ata = -1; b._reisbeeld = null; atb = new UnityEngine.WaitForSecondsRealtime(1f); ata = 146; return true; 
        case 146: ata = -1; return Straat(b);
        case 147: ata = -1; atb = atd.arz("straat", 3f); ata = 148; return true; 
        case 148: ata = -1; b._straat.Instappen(); atb = atd.arz("straat-zoom", 1f); ata = 149; return true; 
        // Street photos can take long; the wait ends when atd.asr holds or at the limit, 1500
        // seconds when started directly in street mode and 700 seconds otherwise.
        case 149: ata = -1; b._straat.FotosStart = true; atd.straatTot = UnityEngine.Time.realtimeSinceStartup + (ath ? 1500f : 700f);
        atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asr)); ata = 150; return true; 
        case 150: ata = -1; b.NaarScherm(Spelscherm.Scherm.Spel); b.OpenMenu(true); atb = atd.arz("menu-in-spel", 1f); ata = 151; return true; 
        case 151: ata = -1; b._menudeel = Spelscherm.Menudeel.Verwijderen; atb = atd.arz("account-verwijderen", 0.5f); ata = 152; return true; 
        // Deleting the account last removes the test player made at the start; the 3 second wait
        // gives the request time to finish before the application quits.
        case 152: ata = -1; b.VerwijderAccount(); atb = new UnityEngine.WaitForSecondsRealtime(3f); ata = 153; return true; 
        case 153: ata = -1; UnityEngine.Application.Quit(); return false; } }

    bool WachtOpAanbod(Spelscherm b) {
      // Polls the server while no offer is present and the deadline from step 13 has not passed;
      // once either holds, the offer shot is taken.
      if ((b._ik.aanbod == null || !b._ik.aanbod.aanwezig) && UnityEngine.Time.realtimeSinceStartup < atg) {
        b.Haal("/api/ik"); atb = new UnityEngine.WaitForSecondsRealtime(3f); ata = 14; return true; }
      atb = atd.arz("eerste-aanbod", KlusVerversen); ata = 15; return true; }

    bool WachtOpMoment() {
      atb = new UnityEngine.WaitUntil(new System.Func<bool>(ate.ass.ase)); ata = 18; return true; }

    bool NaarSpel() {
      atb = atd.arz("spel", 3f); ata = 24; return true; }

    bool FilterOpen(Spelscherm b) {
      b._filterLijst.Open = true; atb = atd.arz("klussen-filter-open", 0.5f); ata = 35; return true; }

    bool KlusStarten(Spelscherm b) {
      // Picks the allowed job with the highest chance; when none is allowed it falls back to the
      // "zakkenrollen" job id so a job is always started.
      var klus = b._ik.klussen.Where(k => k.kan).OrderByDescending(k => k.kans).FirstOrDefault();
      b.Actie("/api/klussen/" + (klus?.id ?? "zakkenrollen"));
      atb = b.MeetGc(atd.map, "spel, klus bezig", 6f); ata = 37; return true; }

    bool NaarKapper(Spelscherm b) {
      if (b._straat.SpringNaarPlekType("kapper")) {
        atb = atd.arz("plek-kapper", KlusVerversen); ata = 46; return true; }
      return Loopbanen(b); }

    bool Loopbanen(Spelscherm b) {
      b._loopbanen = true; atb = atd.arz("loopbanen", 0.5f); ata = 47; return true; }

    bool VolgendSpul(Spelscherm b) {
      // Buys the items in ato one by one, returning to step 65, which moves to the next index;
      // when done the list is cleared and one item is shown as selected.
      if (atp < ato.Length) {
        b._spullen.Koop(ato[atp]); atb = new UnityEngine.WaitForSecondsRealtime(1.2f); ata = 65; return true; }
      ato = null; b._spullen.Gekozen = "koevoet"; atb = atd.arz("spullen-gekozen", 1f); ata = 66; return true; }

    bool Garage() {
      atb = atd.arz("garage", 0.5f); ata = 71; return true; }

    bool Ranglijst(Spelscherm b) {
      b._ranglijst.Wissel(); atb = atd.arz("ranglijst", 2f); ata = 74; return true; }

    bool Samen(Spelscherm b) {
      // Only toggles the panel when it is closed, because Wissel flips the state and the
      // shared-job steps may already have left it open.
      if (!b._samen.Open) { b._samen.Wissel(); } atb = atd.arz("samen", 2f); ata = 107; return true; }

    bool Oorlog(Spelscherm b) {
      b._prikbord.Wissel(); b._oorlog.Wissel(); atb = atd.arz("oorlog", 2f); ata = 116; return true; }

    bool Straat(Spelscherm b) {
      b.OpenStraat(); atb = new UnityEngine.WaitUntil(new System.Func<bool>(atd.asq)); ata = 147; return true; } } } }

namespace VeltaVan.Ui {
  public sealed partial class Spelscherm : UnityEngine.MonoBehaviour {
  // The photo tour for -fotos or -kaartfoto; its steps are the states of fd.
  private System.Collections.IEnumerator Fotos(string map) => new fd(0) { atc = this, map = map };

  private sealed partial class fd {
    private int ata; private object atb; public Spelscherm atc; public string map;
    private ey atd; private ez ate; private WijkVorm atf; private float atg; private bool ath;
    private Aanbod ati, atm; private bool atj, atk; private string[] atl, ato;
    private Samenscherm.Uitnodiging atn; private int atp; private Uitslag atq;
    [System.Diagnostics.DebuggerHidden] public fd(int ata) { this.ata = ata; }
    [System.Diagnostics.DebuggerHidden] void System.IDisposable.Dispose() { }
    object System.Collections.Generic.IEnumerator<object>.Current => atb;
    [System.Diagnostics.DebuggerHidden] void System.Collections.IEnumerator.Reset() { throw new System.NotSupportedException(); }
    object System.Collections.IEnumerator.Current => atb; }

  private sealed class ey {
    public Spelscherm ary; public string map; public int n; public float tot, samenTot, raadTot, straatTot; public string hier;
    // Waits wacht seconds of real time, then saves the screen as a numbered PNG in map, for
    // example "012-spel.png"; the tour goes on one frame later, so the shot still shows this step.
    internal System.Collections.IEnumerator arz(string naam, float wacht) {
      yield return new UnityEngine.WaitForSecondsRealtime(wacht);
      UnityEngine.ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(map, (n++).ToString("000") + "-" + naam + ".png"));
      yield return null; }
    internal bool asb() => ary._info != null && !ary._bezig;
    internal bool asc() => ary._kaart.Wereld != null;
    internal bool asd() => ary._ik != null;
    // A moment has come, or the job already has its result without one.
    internal bool ase() => ary._ik.moment?.aanwezig == true || ary._ik.laatste?.aanwezig == true;
    internal bool asf() => ary._ik.klus?.actief != true && ary._ik.laatste?.aanwezig == true || UnityEngine.Time.realtimeSinceStartup > tot;
    internal bool asg() => ary._panden != null;
    internal bool ash() => ary._logboek != null;
    internal bool asi() => ary._invloedOpen;
    internal bool asj() => ary._spullen.Open;
    internal bool ask() => ary._samen.Laatste?.uitnodigingen?.Length > 0 || UnityEngine.Time.realtimeSinceStartup > samenTot;
    internal bool asl() => ary._samen.Laatste?.lobby?.fase == "bezig" || UnityEngine.Time.realtimeSinceStartup > samenTot;
    internal bool asm() => !ary._hulp.Wacht || UnityEngine.Time.realtimeSinceStartup > raadTot;
    internal bool asn() => asm();
    internal bool aso() => ary._kaart.Stad != null && !ary._kaart.Laden;
    // locatie.wijk holds the district's id, as EigenWijk does.
    internal bool asp(WijkVorm w) => w.id == hier;
    internal bool asq() => ary._straat.Actief && ary._straat.InBeeld;
    internal bool asr() => ary._straat.FotosKlaar || UnityEngine.Time.realtimeSinceStartup > straatTot; }

  private sealed class ez {
    public ey ass; public Moment mom; public float mTot;
    internal bool ast(MomentKeuze k) => k.kan;
    // The moment is over (gone or replaced by another) or its time limit has passed.
    internal bool asu() { var m = ass.ary._ik?.moment; return m?.aanwezig != true || m.id != mom?.id || UnityEngine.Time.realtimeSinceStartup > mTot; } } } }
