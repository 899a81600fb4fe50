/*
 * Runs a scripted screenshot tour of the game screen as a hand-written coroutine. Fotos builds a
 * Schermtour whose MoveNext advances the integer stap, changes state on the owning Spelscherm, and
 * yields one of three things: a Tourhulp.Foto capture, a WaitUntil on a Tourhulp or EersteKlus
 * predicate, or a fixed real-time wait. The single Tourhulp made in step 0 holds the output
 * folder, the running shot counter and the deadlines its predicates compare against, so every
 * capture and timed wait goes through it. Small helper methods are shared exits that set the next
 * yield and step, letting branches skip shots and join again. Several steps swap real player data
 * for sample data and put it back a few steps later; the last steps call VerwijderAccount and quit
 * the application.
 */
using System.Linq;
using VeltaVan.Net;

namespace VeltaVan.Ui {
  public sealed partial class Spelscherm : UnityEngine.MonoBehaviour {
  private sealed partial class Schermtour: System.Collections.Generic.IEnumerator<object>, System.Collections.IEnumerator, System.IDisposable {
    /// <summary>
    /// Hand-written coroutine state machine for the screenshot tour: stap holds the step to run on
    /// the next MoveNext, and each step sets the yield instruction in huidig and the next step number
    /// before returning true. Returning false ends the coroutine, so any unknown state stops the
    /// tour.
    /// </summary>
    bool System.Collections.IEnumerator.MoveNext() {
      // The switch reads the copy in a, so assigning stap inside a case never changes which case
      // runs during this call. It only decides the case for the next MoveNext.
      int a = stap; Spelscherm b = scherm;
      // Every step first sets stap to -1 so that a step which throws leaves the machine in a state
      // that hits the default branch and stops, rather than repeating the same step.
      switch(a) { default: return false; case 0: stap = -1; hulp = new Tourhulp(); hulp.scherm = scherm; hulp.map = map;
        // CreateDirectory builds the whole folder path and does nothing if it already exists.
        // runInBackground keeps frames, and so the tour, running while the window has no focus.
        System.IO.Directory.CreateDirectory(hulp.map); UnityEngine.Application.runInBackground = true;
        // hulp.n restarts the shot numbering, so the first capture becomes "000-menu.png". The
        // token is cleared before Verbind, and step 1 only runs once VerbondenEnVrij sees _info
        // set and _bezig false.
        hulp.n = 0; b._api.Token = ""; b.Verbind(); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.VerbondenEnVrij)); stap = 1; return true; 
        // Each Foto call yields a nested coroutine; Unity runs it to its end before calling
        // MoveNext again, so this shot is taken 1.5 seconds after the connection wait ends.
        case 1: stap = -1; huidig = hulp.Foto("menu", 1.5f); stap = 2; return true; 
        case 2: stap = -1; b._account.Openen(false, "", Accountscherm.Deel.IkSpeelAl); huidig = hulp.Foto("ik-speel-al", 0.5f); stap = 3; return true; 
        // Unity's integer Random.Range excludes its upper bound, so the street name runs from
        // "Foto1000" to "Foto9998". The name is logged so the tour's player can be found
        // afterwards.
        case 3: stap = -1; b._account.Sluit(); b.OpenMenu(false); b.NieuwPersonage(); b._straatnaam = "Foto" + UnityEngine.Random.Range(1000, 9999).ToString();
        UnityEngine.Debug.Log("[Tour] speler " + b._straatnaam); huidig = hulp.Foto("naam", 0.5f); stap = 4; return true; 
        case 4: stap = -1; b.NaarScherm(Spelscherm.Scherm.Achtergrond); huidig = hulp.Foto("achtergrond", 0.5f); stap = 5; return true; 
        // The wait on hulp.WereldGeladen holds until the start-location screen has what it needs before the
        // capture; a fixed delay alone would risk capturing a half-loaded world map.
        case 5: stap = -1; b.NaarScherm(Spelscherm.Scherm.Startplek); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.WereldGeladen)); stap = 6; return true; 
        // Taken only after WereldGeladen holds, with 2.5 seconds more for the map to draw.
        case 6: stap = -1; huidig = hulp.Foto("startplek-wereld", 2.5f); stap = 7; return true; 
        // Throughout the tour, every change of KleurOp is followed by FiltersVeranderd before the
        // map is moved.
        case 7: stap = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Rivaliteit; b._kaart.FiltersVeranderd();
        b._kaart.NaarContinent("zuid_amerika"); huidig = hulp.Foto("rivaliteit-zuid-amerika", 2.5f); stap = 8; return true; 
        case 8: stap = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Geen; b._kaart.FiltersVeranderd();
        // The colouring is reset to Geen before zooming into the city, so this shot shows the
        // plain map.
        b._kaart.NaarStad("NL", "NL-noord-brabant", "2756253", null); huidig = hulp.Foto("eindhoven", 3f); stap = 9; return true; 
        // Stad and wijken may be null or lack the named district; startWijk then stays null, and both
        // the district choice and character creation are skipped while the shot is still taken.
        case 9: stap = -1; startWijk = b._kaart.Stad?.wijken?.FirstOrDefault(x => x.naam == "Vaartbroek");
        if (startWijk != null) { b._kaart.KiesWijk(startWijk); } huidig = hulp.Foto("stadsdeel-kiezen", 2.5f); stap = 10; return true; 
        // The wait on IkGeladen runs whether or not MaakPersonage was called. It ends as soon as
        // _ik is non-null.
        case 10: stap = -1; if (startWijk != null) { b.MaakPersonage(startWijk); } huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.IkGeladen)); stap = 11; return true; 
        case 11: stap = -1; huidig = hulp.Foto("intro", 2f); stap = 12; return true; 
        // The intro is switched off, and the shot is taken 3 seconds later.
        case 12: stap = -1; b._intro = false; huidig = hulp.Foto("start-stil", 3f); stap = 13; return true; 
        // Opens a 75 second window for an offer. WachtOpAanbod then polls /api/ik every 3 seconds
        // through step 14, which is about 25 polls at most, before the first offer is shot anyway.
        case 13: stap = -1; aanbodTot = UnityEngine.Time.realtimeSinceStartup + 75f; return WachtOpAanbod(b);
        // Loop state of the offer poll: WachtOpAanbod either sends stap back to 14 or moves it on
        // to 15.
        case 14: stap = -1; return WachtOpAanbod(b);
        // The first-job sequence runs only when an offer is present and its kan flag is set.
        // Otherwise the tour goes straight to the "spel" shot and step 24.
        case 15: stap = -1; if (b._ik.aanbod != null && b._ik.aanbod.aanwezig && b._ik.aanbod.kan) {
          eersteKlus = new EersteKlus(); eersteKlus.hulp = hulp;
          // The offer is visited in the street only when it has an existing target and the street
          // view is active. If not, it is accepted through the API, and the tour waits for a
          // moment or result in step 18.
          if (b._ik.aanbod.doel != null && b._ik.aanbod.doel.Bestaat && b._straat.Actief) {
            b.AanbodErheen(b._ik.aanbod); huidig = eersteKlus.hulp.Foto("aanbod-erheen", 1.5f); stap = 16; return true; 
          }
          b.Actie("/api/aanbod/aannemen"); return WachtOpMoment(); }
        return NaarSpel();
        // After jumping to the target, AanbodHier in step 17 acts on the offer on the spot.
        case 16: stap = -1; b._straat.SpringNaarDoel(); huidig = eersteKlus.hulp.Foto("aanbod-ter-plekke", 1.2f); stap = 17; return true; 
        case 17: stap = -1; b.AanbodHier(); return WachtOpMoment();
        case 18: stap = -1; huidig = eersteKlus.hulp.Foto("moment", 1f); stap = 19; return true; 
        // The moment or its choices may be null, in which case no choice is sent; the following
        // wait still runs until eersteKlus.MomentVoorbij holds or its 90 second limit set below passes.
        case 19: stap = -1; eersteKlus.mom = b._ik?.moment; var keuze = eersteKlus.mom?.keuzes?.FirstOrDefault(eersteKlus.KeuzeKan);
        // FirstOrDefault with KeuzeKan picks the first choice whose kan flag is true. Choices that
        // are not allowed are never sent.
        if (keuze != null) {
          b.Actie($"/api/moment/{keuze.id}"); }
        // mTot is read by MomentVoorbij, so the deadline is set before the WaitUntil is created.
        eersteKlus.mTot = UnityEngine.Time.realtimeSinceStartup + 90f; huidig = new UnityEngine.WaitUntil(new System.Func<bool>(eersteKlus.MomentVoorbij)); stap = 20; return true; 
        case 20: stap = -1; huidig = eersteKlus.hulp.Foto("eerste-uitslag", 0.6f); stap = 21; return true; 
        // The same result is shot twice: first as it appears, then with _uitslagOpen set to show
        // it expanded.
        case 21: stap = -1; b._uitslagOpen = true; huidig = eersteKlus.hulp.Foto("eerste-uitslag-open", 0.4f); stap = 22; return true; 
        case 22: stap = -1; b.SluitUitslag(); huidig = eersteKlus.hulp.Foto("na-eerste-klus", 1.5f); stap = 23; return true; 
        // From step 24 on, only hulp is used, so the first-job helper is dropped here.
        case 23: stap = -1; eersteKlus = null; return NaarSpel();
        // With the -straattour argument the account, panel and map steps are skipped entirely and
        // the tour jumps to the street view; straattour also lengthens the street wait later, 1500
        // against 700 seconds.
        case 24: stap = -1; straattour = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-straattour") >= 0;
        if (straattour) {
          return Straat(b); }
        // Opens the menu, then the account panel on its Koppelen part. A linking code is requested
        // before the shot, which waits 1.5 seconds.
        b.OpenMenu(true); b._account.Openen(true, b._ik?.straatnaam, Accountscherm.Deel.Koppelen); b._account.MaakKoppelcode();
        huidig = hulp.Foto("account-koppelen", 1.5f); stap = 25; return true; 
        // Switching Huidig changes the visible part of the open account panel without reopening
        // it.
        case 25: stap = -1; b._account.Huidig = Accountscherm.Deel.IkSpeelAl; huidig = hulp.Foto("account-ik-speel-al", 0.5f); stap = 26; return true; 
        case 26: stap = -1; b._account.Huidig = Accountscherm.Deel.Herstelcode; huidig = hulp.Foto("account-herstelcode", 0.5f); stap = 27; return true; 
        // A new recovery code is requested, with a longer 1.5 second wait before the shot.
        case 27: stap = -1; b._account.MaakHerstelcode(); huidig = hulp.Foto("account-herstelcode-nieuw", 1.5f);
        stap = 28; return true; 
        case 28: stap = -1; b._account.Huidig = Accountscherm.Deel.Apparaten; huidig = hulp.Foto("account-apparaten", 1.5f); stap = 29; return true; 
        // MeetGc's result is yielded like a shot. It gets the output folder, a label and a 6
        // second duration.
        case 29: stap = -1; b._account.Sluit(); b.OpenMenu(false); huidig = b.MeetGc(hulp.map, "spel met klussenlijst", 6f); stap = 30; return true; 
        // In the tour, every sort change sets _lijstVuil together with _sortering.
        case 30: stap = -1; b._sortering = Spelscherm.Sortering.Ervaring; b._lijstVuil = true; huidig = b.MeetGc(hulp.map,
          "spel, klussen op ervaring", 6f); stap = 31; return true; 
        case 31: stap = -1; huidig = hulp.Foto("spel-ervaring", 0.3f); stap = 32; return true; 
        case 32: stap = -1; b._sortering = Spelscherm.Sortering.Geen; b._lijstVuil = true; huidig = hulp.Foto("spel-per-uur", 2f); stap = 33; return true; 
        // Picks the first job row that has Varianten. If none exists, the variants shot is skipped
        // and the tour goes to the filter shot.
        case 33: stap = -1; var variantRij = b._rijen.FirstOrDefault(r => r.Varianten != null);
        if (variantRij != null) {
          // The variants popup is placed at a fixed vertical position of 320 for the shot.
          b._varianten = variantRij; b._variantenY = 320f; huidig = hulp.Foto("klus-varianten", 0.5f); stap = 34; return true; 
        }
        return FilterOpen(b);
        // The variants popup is cleared before the filter list opens, so the two never show
        // together.
        case 34: stap = -1; b._varianten = null; return FilterOpen(b);
        // The filter list from step 35's shot is closed first. Then the first row for which
        // HeeftPopup holds gets its popup at height 420.
        case 35: stap = -1; b._filterLijst.Open = false;
        var popupRij = b._rijen.FirstOrDefault(r => HeeftPopup(r));
        if (popupRij != null) {
          b._popup = popupRij; b._popupY = 420f;
          huidig = hulp.Foto("klus-tekort", 0.5f); stap = 36; return true; 
        }
        return KlusStarten(b);
        case 36: stap = -1; b._popup = null; return KlusStarten(b);
        // Shot of the job started by KlusStarten, once its MeetGc wait has finished.
        case 37: stap = -1; huidig = hulp.Foto("bezig", 0.5f); stap = 38; return true; 
        // Uses the first row with a non-empty PlekId that is not a Wagen row. The camera only
        // jumps when GaNaarPlek reports success.
        case 38: stap = -1; var plekRij = b._rijen.FirstOrDefault(r => !string.IsNullOrEmpty(r.PlekId) && !r.Wagen);
        if (plekRij != null && b._straat.GaNaarPlek(plekRij.PlekId, plekRij.PlekLabel)) {
          b._straat.SpringNaarDoel(); }
        // The real offer is saved in echtAanbodIndeling and replaced with a fixed sample offer for the busy-job
        // shot; it must be restored in step 41, or the player would keep the sample offer
        // afterwards.
        echtAanbodIndeling = b._ik.aanbod; b._ik.aanbod = new Aanbod { aanwezig = true, id = "tour-indeling", van = Taal.Huidig == "nl" ? "Een collega" : "A colleague", tekst =
          Taal.Huidig == "nl" ? "Er zit een gat in de boeken, precies in jouw vorm." : "There's a gap in some books exactly your shape.",
          klus = Taal.Huidig == "nl" ? "Klantgegevens doorspelen" : "Passing on customer data", kans = 85, buit = 400,
          seconden_over = 1672, kan = true };
        // _volgendeVerversing is moved 30 seconds ahead while the sample offer shows and set back
        // to 0 in step 41. The status and failed-job samples later do the same.
        b._volgendeVerversing = UnityEngine.Time.realtimeSinceStartup + 30f; huidig = hulp.Foto("indeling-plek-aanbod-bezig", 1.5f); stap = 39; return true; 
        // Two notices are shot in turn, a short one and a long one. Step 41 clears _melding again.
        case 39: stap = -1; b._melding = Taal.Huidig == "nl" ? "Bezig met een klus" : "Busy with a job"; huidig = hulp.Foto("melding-kort", 0.6f); stap = 40;
        return true; 
        case 40: stap = -1; b._melding = Taal.Huidig == "nl" ? "Dat kan nu niet: je hebt te weinig cash bij je en de heler wil eerst zien wat je meebrengt. Kom later terug, of haal geld van de bank en probeer het dan opnieuw." : "You can't do that now: you're short on cash and the fence wants to see what you bring first. Come back later, or get money from the bank and try again.";
        huidig = hulp.Foto("melding-lang", 0.6f); stap = 41; return true; 
        // After restoring the real state, the wait on hulp.KlusKlaar ends when the running job has a
        // result or the 90 second limit passes, so a slow server cannot hang the tour.
        case 41: stap = -1; b._melding = ""; b._ik.aanbod = echtAanbodIndeling; b._volgendeVerversing = 0f; hulp.tot = UnityEngine.Time.realtimeSinceStartup + 90f;
        huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.KlusKlaar)); stap = 42; return true; 
        case 42: stap = -1; huidig = hulp.Foto("uitslag", 0.5f); stap = 43; return true; 
        // Same pattern as steps 20 and 21: the plain result first, then the expanded one.
        case 43: stap = -1; b._uitslagOpen = true; huidig = hulp.Foto("uitslag-open", 0.4f); stap = 44; return true; 
        case 44: stap = -1; b.SluitUitslag();
        // When no parking place can be reached, SpringNaarPlekType returns false and the parking
        // shot is skipped.
        if (b._straat.SpringNaarPlekType("parkeerplaats")) {
          huidig = hulp.Foto("plek-parkeerplaats", 1.5f); stap = 45; return true; }
        return NaarKapper(b);
        // Shared with the skip path of step 44, so both routes reach the hairdresser shot through
        // NaarKapper.
        case 45: stap = -1; return NaarKapper(b);
        case 46: stap = -1; return Loopbanen(b);
        // The side panel states are saved in linksWasDicht and rechtsWasDicht and restored in step 52; on narrow
        // screens the right panel is closed so the left one has room in the shot.
        case 47: stap = -1; b._loopbanen = false; linksWasDicht = b._linksDicht; rechtsWasDicht = b._rechtsDicht; b._linksDicht = false;
        // Aanraak.Smal decides whether the right panel is also closed for the shot.
        if (Aanraak.Smal) {
          b._rechtsDicht = true; }
        huidig = hulp.Foto("je-plek", 0.5f); stap = 48; return true; 
        // Each zoomed map test is undone with KaartTest(1f, false) in the step after it, before
        // the next view is set.
        case 48: stap = -1; b._straat.KaartTest(3f, true); huidig = hulp.Foto("kaart-klein-zoom", 0.8f); stap = 49; return true; 
        case 49: stap = -1; b._straat.KaartTest(1f, false); b._kaartGroot = true; huidig = hulp.Foto("kaart-groot", 1f);
        stap = 50; return true; 
        case 50: stap = -1; b._straat.KaartTest(4f, true); huidig = hulp.Foto("kaart-groot-zoom", 1f); stap = 51; return true; 
        // The real messages and offer are saved before the samples replace them. The current
        // position is read to place the sample target nearby.
        case 51: stap = -1; b._straat.KaartTest(1f, false); b._kaartGroot = false; echteBerichtenStatus = b._ik.berichten; echtAanbodStatus = b._ik.aanbod; var plek = b._straat.PositieLonLat();
        // The sample target lies 0.002 degrees of longitude east of the player and at the same
        // latitude. For example, a player at lon 4.900 gets a target at 4.902.
        b._ik.aanbod = new Aanbod { aanwezig = true, id = "tour-status", van = Taal.Huidig == "nl" ? "Een croupier" : "A croupier", tekst = "…", klus = "…", kans = 85, buit = 300, seconden_over = 900, kan = true, doel = new AanbodDoel { zaak = "tour", naam = "De Groene Fluit", lon = plek.Item1 + 0.002, lat = plek.Item2 } };
        // _statusIk is cleared both when the sample goes in and when it comes out in step 52.
        b._ik.berichten = new[] { Taal.Huidig == "nl" ? "Een croupier heeft iets voor je. Bij De Groene Fluit in Schoonschip staat iemand op je te wachten." : "A croupier has something for you. Someone is waiting for you at De Groene Fluit in Schoonschip." }; b._statusIk = null; b._volgendeVerversing = UnityEngine.Time.realtimeSinceStartup + 30f;
        huidig = hulp.Foto("status-aanbod-erheen", 0.6f); stap = 52; return true; 
        // Restores in reverse what steps 47 and 51 changed: messages, offer, _statusIk, the
        // refresh time and both panel states.
        case 52: stap = -1; b._ik.berichten = echteBerichtenStatus; b._ik.aanbod = echtAanbodStatus; b._statusIk = null; b._volgendeVerversing = 0f; b._linksDicht = linksWasDicht;
        b._rechtsDicht = rechtsWasDicht; b.WisselJij(); huidig = hulp.Foto("jij", 2f); stap = 53; return true; 
        case 53: stap = -1; b._jij.NaarAfkoelen(); huidig = hulp.Foto("jij-afkoelen", 0.5f); stap = 54; return true;
        case 54: stap = -1; b._jij.NaarRadar(); huidig = hulp.Foto("jij-radar", 0.5f); stap = 55; return true; 
        case 55: stap = -1; b._jij.NaarOnder(); huidig = hulp.Foto("jij-onder", 0.5f); stap = 56; return true; 
        // Jij is closed before Panden opens, and the shot waits until PandenGeladen sees _panden
        // non-null.
        case 56: stap = -1; b._jij.Sluit(); b.OpenPanden(); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.PandenGeladen)); stap = 57; return true;
        case 57: stap = -1; huidig = hulp.Foto("panden", 0.5f); stap = 58; return true; 
        // Setting _panden to null closes that panel. Logboek and invloed are handled the same way
        // in the next steps.
        case 58: stap = -1; b._panden = null; b.OpenLogboek(); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.LogboekGeladen)); stap = 59; return true;
        case 59: stap = -1; huidig = hulp.Foto("logboek", 0.5f); stap = 60; return true; 
        case 60: stap = -1; b._logboek = null; b.OpenInvloed(); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.InvloedOpen)); stap = 61; return true;
        case 61: stap = -1; huidig = hulp.Foto("invloed", 0.5f); stap = 62; return true; 
        case 62: stap = -1; b._invloedOpen = false; b.OpenHeler(); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.SpullenOpen)); stap = 63; return true;
        case 63: stap = -1; huidig = hulp.Foto("spullen", 0.5f); stap = 64; return true; 
        // The list holds koevoet twice, so three purchases are made: steps 64, 65 and 65 each buy
        // one, and the fourth call moves on to 66.
        case 64: stap = -1; teKopen = new[] { "koevoet", "mes", "koevoet" };
        koopIndex = 0; return VolgendSpul(b);
        case 65: stap = -1; koopIndex++; return VolgendSpul(b);
        case 66: stap = -1; b._spullen.Tab = 1; huidig = hulp.Foto("heler", 0.5f); stap = 67; return true; 
        // Tab 2 shows the garage; it is loaded, and 1.2 seconds pass before a purchase is made.
        case 67: stap = -1; b._spullen.Tab = 2; b._spullen.Garage.Laad(); huidig = new UnityEngine.WaitForSecondsRealtime(1.2f); stap = 68; return true; 
        case 68: stap = -1; b._spullen.Garage.Koop("barrel", "heler"); huidig = new UnityEngine.WaitForSecondsRealtime(1.5f); stap = 69; return true; 
        // When the garage has vehicles, the first one is selected before the garage shot.
        // Otherwise the shot is taken without a selection.
        case 69: stap = -1; var voertuigen = b._spullen.Garage.Data?.voertuigen;
        if (voertuigen != null && voertuigen.Length > 0) {
          b._spullen.Garage.Kies(voertuigen[0].id); huidig = new UnityEngine.WaitForSecondsRealtime(1.5f); stap = 70; return true; 
        }
        return Garage();
        case 70: stap = -1; return Garage();
        // Closes the items panel before the leaderboard or failed-job shots.
        case 71: stap = -1; b._spullen.Sluit();
        // The failed-job shot needs an earlier result to copy number, name and story from; without
        // one the shot is skipped. The real result is kept in echteUitslag and put back in step 73.
        if (b._ik?.laatste != null && b._ik.laatste.aanwezig) {
          // The real last result is kept. The sample reuses its nummer, naam and verhaal but shows
          // a failure, with breuk 0.62 and 17 minutes.
          echteUitslag = b._ik.laatste;
          b._ik.laatste = new Uitslag { aanwezig = true, nummer = echteUitslag.nummer, naam = echteUitslag.naam, gelukt = false, tekst = Taal.T("breuk_gearresteerd"), breuk = 0.62f, gevolg = "gearresteerd", verhaal = echteUitslag.verhaal, minuten = 17,
            gevolg_tekst = Taal.Huidig == "nl" ? "Mislukt: getraceerd" : "Failed: traced" };
          // _breukTot runs 4 seconds from now, and step 73 sets it back to 0. The shots of steps
          // 71 and 72 take 1.8 seconds together, so they fall inside that window.
          b._balkDeel = 0.7f; b._breukTot = UnityEngine.Time.realtimeSinceStartup + 4f; b.ToonUitslag(true); b._volgendeVerversing = UnityEngine.Time.realtimeSinceStartup + 30f;
          huidig = hulp.Foto("klus-mislukt", 0.6f); stap = 72; return true; 
        }
        return Ranglijst(b);
        case 72: stap = -1; huidig = hulp.Foto("klus-mislukt-melding", 1.2f); stap = 73; return true; 
        case 73: stap = -1; b._breukTot = 0f; b.SluitUitslag(); b._ik.laatste = echteUitslag; echteUitslag = null;
        return Ranglijst(b);
        // Each panel is toggled open with Wissel and toggled shut with a second Wissel in the next
        // step, before the following panel opens.
        case 74: stap = -1; b._ranglijst.Wissel(); b._rangen.Wissel(); huidig = hulp.Foto("rangen", 2f); stap = 75; return true;
        case 75: stap = -1; b._rangen.Wissel(); b._territorium.Wissel(); huidig = hulp.Foto("territorium", 2f); stap = 76; return true; 
        case 76: stap = -1; b._territorium.Wissel(); b._identiteit.Wissel(); huidig = hulp.Foto("identiteit", 2f); stap = 77; return true;
        case 77: stap = -1; b._identiteit.Wissel(); b._bezit.Wissel(); huidig = hulp.Foto("bezit", 2f); stap = 78; return true; 
        case 78: stap = -1; b._bezit.Wissel(); b._markt.Wissel(); huidig = hulp.Foto("markt", 2f); stap = 79; return true; 
        // The market panel stays open while a product is loaded into it. It is closed in step 80.
        case 79: stap = -1; b._markt.LaadProduct("wiet"); huidig = hulp.Foto("markt-product", 2f); stap = 80; return true; 
        case 80: stap = -1; b._markt.Wissel(); b._netwerk.Wissel(); huidig = hulp.Foto("netwerk", 2f); stap = 81; return true; 
        // The tab is set before Wissel opens the panel, so its first shot starts on tab 0.
        case 81: stap = -1; b._netwerk.Wissel(); b._sporen.Tab = 0; b._sporen.Wissel(); huidig = hulp.Foto("sporen", 2f); stap = 82; return true; 
        case 82: stap = -1; b._sporen.Tab = 1; huidig = hulp.Foto("sporen-daden", 1f); stap = 83; return true; 
        case 83: stap = -1; b._sporen.Tab = 2; huidig = hulp.Foto("sporen-kennis", 1f); stap = 84; return true; 
        case 84: stap = -1; b._sporen.Wissel(); b._gevecht.Wissel(); huidig = hulp.Foto("gevecht", 2f); stap = 85; return true; 
        case 85: stap = -1; b._gevecht.Wissel(); b._organisatie.Wissel(); huidig = hulp.Foto("organisatie", 2f); stap = 86; return true; 
        case 86: stap = -1; b._organisatie.Wissel(); b._imperium.Tab = 0; b._imperium.Wissel(); huidig = hulp.Foto("imperium", 2f); stap = 87; return true; 
        // Scroll positions 700 and 4000 show later parts of the panel. Scrolling back to 0 comes
        // before ToonSloop.
        case 87: stap = -1; b._imperium.ScrollNaar(700f); huidig = hulp.Foto("imperium-te-koop", 0.5f); stap = 88; return true; 
        case 88: stap = -1; b._imperium.ScrollNaar(4000f); huidig = hulp.Foto("imperium-elders", 0.5f); stap = 89; return true; 
        case 89: stap = -1; b._imperium.ScrollNaar(0f); b._imperium.ToonSloop(); huidig = hulp.Foto("imperium-verbouw", 0.5f);
        stap = 90; return true; 
        case 90: stap = -1; b._imperium.Tab = 1; huidig = hulp.Foto("imperium-personeel", 1.5f); stap = 91; return true; 
        case 91: stap = -1; b._imperium.Tab = 2; huidig = hulp.Foto("imperium-organisatie", 1f); stap = 92; return true; 
        case 92: stap = -1; b._imperium.Tab = 3; huidig = hulp.Foto("imperium-straat", 1f); stap = 93; return true; 
        // The imperium tabs run from 1 to 4, each with its own shot, before the panel closes in
        // step 94.
        case 93: stap = -1; b._imperium.Tab = 4; huidig = hulp.Foto("imperium-projecten", 2f); stap = 94; return true; 
        case 94: stap = -1; b._imperium.Wissel(); b._hq.Wissel(); huidig = hulp.Foto("hq", 2f); stap = 95; return true; 
        case 95: stap = -1; b._hq.Wissel(); b._voorraad.Tab = 0; b._voorraad.Wissel(); huidig = hulp.Foto("voorraad", 2f); stap = 96; return true; 
        case 96: stap = -1; b._voorraad.Tab = 1; huidig = hulp.Foto("voorraad-klanten", 1f); stap = 97; return true; 
        case 97: stap = -1; b._voorraad.Tab = 2; huidig = hulp.Foto("voorraad-dealers", 1f); stap = 98; return true; 
        // Voorraad is closed and sociaal opened; step 99 toggles sociaal shut again.
        case 98: stap = -1; b._voorraad.Wissel(); b._sociaal.Wissel(); huidig = hulp.Foto("vrienden", 2f); stap = 99; return true;
        // Signaal asks the server for shared-job invitations; the wait on hulp.UitnodigingenBinnen ends when they
        // arrive or after 25 seconds.
        case 99: stap = -1; b._sociaal.Wissel(); b._samen.Signaal(); hulp.samenTot = UnityEngine.Time.realtimeSinceStartup + 25f;
        huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.UitnodigingenBinnen)); stap = 100; return true; 
        case 100: stap = -1; huidig = hulp.Foto("samen-uitnodiging", 1f); stap = 101; return true;
        // Takes the first invitation, or null when the list is missing or empty.
        case 101: stap = -1; var uitnodigingen = b._samen.Laatste?.uitnodigingen; uitnodiging = uitnodigingen != null && uitnodigingen.Length > 0 ? uitnodigingen[0] : null;
        if (uitnodiging != null && b._straat.Actief) {
          // The invitation's x and y are passed as longitude and latitude, and the camera jumps to
          // that target before joining.
          b._straat.ZetDoelLonLat(uitnodiging.x, uitnodiging.y, uitnodiging.klus, "vrij"); b._straat.SpringNaarDoel(); huidig = new UnityEngine.WaitForSecondsRealtime(1.5f); stap = 102; return true;
        }
        // Without an invitation or an active street view, the lobby steps 102 to 106 are skipped.
        UnityEngine.Debug.Log("[Samen] geen uitnodiging in de tour (een server zonder nep-spelers)");
        return Samen(b);
        case 102: stap = -1; b._samen.Aansluiten(uitnodiging.id); huidig = hulp.Foto("samen-lobby", 2f); stap = 103; return true; 
        // samenTot is set again, so the lobby wait gets its own 25 seconds. It ends when the lobby
        // fase is "bezig" or when that time passes.
        case 103: stap = -1; b._samen.Klaar(); hulp.samenTot = UnityEngine.Time.realtimeSinceStartup + 25f; huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.LobbyBezig)); stap = 104; return true; 
        case 104: stap = -1; huidig = hulp.Foto("samen-bezig", 2f); stap = 105; return true; 
        // The lobby is closed before this shot, which then shows the screen without it.
        case 105: stap = -1; b._samen.Sluit(); huidig = hulp.Foto("samen-chip", 1f); stap = 106; return true; 
        // Samen only toggles the panel when it is not open, because both paths arrive here in
        // different states.
        case 106: stap = -1; return Samen(b);
        // Sluit and then Wissel: the shared-job panel is shut before familia opens.
        case 107: stap = -1; b._samen.Sluit(); b._familia.Wissel(); huidig = hulp.Foto("familia", 2f); stap = 108; return true; 
        case 108: stap = -1; b._familia.Tab = 1; huidig = hulp.Foto("familie-kluis", 1.5f); stap = 109; return true; 
        case 109: stap = -1; b._familia.Tab = 2; huidig = hulp.Foto("familie-bondgenoten", 1f); stap = 110; return true; 
        // The familia tab is reset to 0 before closing, and prikbord opens on tab 0.
        case 110: stap = -1; b._familia.Tab = 0; b._familia.Wissel(); b._prikbord.Tab = 0; b._prikbord.Wissel(); huidig = hulp.Foto("prikbord", 2f); stap = 111; return true;
        case 111: stap = -1; b._prikbord.Tab = 1; huidig = hulp.Foto("prikbord-mijn", 1f); stap = 112; return true; 
        case 112: stap = -1; b._prikbord.Tab = 2; huidig = hulp.Foto("prikbord-aangenomen", 1f); stap = 113; return true; 
        case 113: stap = -1; b._prikbord.Tab = 3; huidig = hulp.Foto("prikbord-plaatsen", 1f); stap = 114; return true; 
        // The country-list shot is taken only when TourLading returns true. Both paths then pass
        // through Oorlog.
        case 114: stap = -1; if (b._prikbord.TourLading()) { huidig = hulp.Foto("prikbord-land-keuzelijst", 1f); stap = 115; return true; }
        return Oorlog(b);
        case 115: stap = -1; return Oorlog(b);
        case 116: stap = -1; b._oorlog.Wissel(); b._kartel.Wissel(); huidig = hulp.Foto("kartel", 2f); stap = 117; return true; 
        case 117: stap = -1; b._kartel.Wissel(); b._leger.Wissel(); huidig = hulp.Foto("leger", 2f); stap = 118; return true; 
        // The question-mark shot is taken with the bezit panel open; it stays open until step 121.
        case 118: stap = -1; b._leger.Wissel(); b._bezit.Wissel(); huidig = hulp.Foto("vraagteken", 2f); stap = 119; return true; 
        // The handbook chapter for bezit is opened, and the shot comes after a plain 2 second
        // wait.
        case 119: stap = -1; b._hulp.OpenHoofdstuk(Hulp.HoofdstukVan("bezit")); huidig = new UnityEngine.WaitForSecondsRealtime(2f); stap = 120; return true; 
        case 120: stap = -1; huidig = hulp.Foto("handboek-bezit", 0.5f); stap = 121; return true; 
        case 121: stap = -1; b._hulp.Open = false; b._bezit.Wissel(); b._hulp.OpenHoofdstuk("begin"); huidig = hulp.Foto("handboek-begin", 1f); stap = 122; return true; 
        case 122: stap = -1; b._hulp.OpenHoofdstuk("rijk"); huidig = hulp.Foto("handboek-rijk", 0.5f); stap = 123; return true; 
        // The handbook is closed before Wissel(1) opens the other help view empty.
        case 123: stap = -1; b._hulp.Open = false; b._hulp.Wissel(1); huidig = hulp.Foto("consigliere-leeg", 1f); stap = 124; return true; 
        // Each question gets 50 seconds; AntwoordBinnen ends early once _hulp.Wacht is false.
        case 124: stap = -1; b._hulp.Vraag(Taal.Huidig == "nl" ? "Wat moet ik nu doen?" : "What should I do now?", ""); hulp.raadTot = UnityEngine.Time.realtimeSinceStartup + 50f;
        huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.AntwoordBinnen)); stap = 125; return true; 
        case 125: stap = -1; huidig = hulp.Foto("consigliere-antwoord", 0.5f); stap = 126; return true; 
        case 126: stap = -1; b._hulp.Vraag(Taal.Huidig == "nl" ? "Hoe was ik mijn geld wit?" : "How do I launder my money?", ""); hulp.raadTot = UnityEngine.Time.realtimeSinceStartup + 50f;
        huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.TweedeAntwoordBinnen)); stap = 127; return true; 
        case 127: stap = -1; huidig = hulp.Foto("consigliere-witwassen", 0.5f); stap = 128; return true; 
        // MeetGc runs with the nav menu open, and the "meer" shot follows it.
        case 128: stap = -1; b._hulp.Open = false; b._nav.Open = true; huidig = b.MeetGc(hulp.map, "spel met Meer open", 6f); stap = 129; return true; 
        case 129: stap = -1; huidig = hulp.Foto("meer", 0.3f); stap = 130; return true; 
        case 130: stap = -1; b._nav.AllesTonen = true; huidig = hulp.Foto("meer-alles", 0.3f); stap = 131; return true; 
        // After the nav menu closes, /api/ik is fetched again before the "spel-later" shot.
        case 131: stap = -1; b._nav.AllesTonen = false; b._nav.Open = false; b.Haal("/api/ik");
        huidig = hulp.Foto("spel-later", 2f); stap = 132; return true; 
        case 132: stap = -1; b.NaarScherm(Spelscherm.Scherm.Kaart); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.StadGeladen)); stap = 133; return true; 
        // StadGeladen has already made sure Stad is non-null here. hier is the player's district
        // id, and IsHier compares it with each district.
        case 133: stap = -1; hulp.hier = b._ik?.locatie?.wijk;
        var wijk = b._kaart.Stad.wijken?.FirstOrDefault(hulp.IsHier);
        if (wijk != null) {
          b._kaart.KiesWijk(wijk); }
        huidig = hulp.Foto("kaart-reizen", 3f); stap = 134; return true; 
        // GeenHover and PaneelTab are set only for this shot and reset in step 135.
        case 134: stap = -1; b._kaartscherm.GeenHover = true; b._kaartscherm.PaneelTab = 1; huidig = hulp.Foto("kaart-wijken-filters", 1f); stap = 135; return true; 
        case 135: stap = -1; b._kaartscherm.GeenHover = false; b._kaartscherm.PaneelTab = 0; b._kaart.NaarContinent("europa");
        huidig = hulp.Foto("kaart-europa", 3f); stap = 136; return true; 
        case 136: stap = -1; b._kaart.NaarLand("BR"); huidig = hulp.Foto("kaart-land", 3f); stap = 137; return true; 
        case 137: stap = -1; b._kaart.NaarLand("TH"); huidig = hulp.Foto("kaart-land-azie", 3f); stap = 138; return true; 
        // Each policy view sets KleurOp, calls FiltersVeranderd, and then moves the map.
        case 138: stap = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Beleid; b._kaart.FiltersVeranderd();
        b._kaart.NaarLand("US"); huidig = hulp.Foto("kaart-vs-drugsbeleid", 3f); stap = 139; return true; 
        case 139: stap = -1; b._kaart.NaarStad("US", "US-california", "5368361", null); huidig = hulp.Foto("kaart-la-drugsbeleid", 3f); stap = 140; return true; 
        case 140: stap = -1; b._kaart.NaarLand("NL"); huidig = hulp.Foto("kaart-nl-drugsbeleid", 3f); stap = 141; return true; 
        case 141: stap = -1; b._kaart.NaarLand("DE"); b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Corruptie; b._kaart.FiltersVeranderd();
        huidig = hulp.Foto("kaart-de-corruptie", 3f); stap = 142; return true; 
        // Product colouring needs KleurProduct set before FiltersVeranderd.
        case 142: stap = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Product; b._kaart.KleurProduct = "cocaine";
        b._kaart.FiltersVeranderd(); b._kaart.NaarWereld(); huidig = hulp.Foto("kaart-cocaine-wereld", 3f); stap = 143; return true; 
        // Colouring is reset to Geen before the menu opens over the map.
        case 143: stap = -1; b._kaart.KleurOp = VeltaVan.Kaart.Wereldkaart.Kleur.Geen; b._kaart.FiltersVeranderd(); b.OpenMenu(true); huidig = hulp.Foto("menu-over-kaart", 1f);
        stap = 144; return true; 
        // This is the only place in the tour where the language check compares with "en" instead
        // of "nl".
        case 144: stap = -1; b.OpenMenu(false); b.NaarScherm(Spelscherm.Scherm.Spel); b.ToonReisbeeld("BR", "zuid_amerika", Taal.Huidig == "en" ? "Rio de Janeiro, Brazil" : "Rio de Janeiro, Brazilië"); huidig = hulp.Foto("reisbeeld", 1.2f); stap = 145; return true; 
        // The travel image is cleared, and one more second passes before the street view opens.
        case 145: stap = -1; b._reisbeeld = null; huidig = new UnityEngine.WaitForSecondsRealtime(1f); stap = 146; return true; 
        case 146: stap = -1; return Straat(b);
        case 147: stap = -1; huidig = hulp.Foto("straat", 3f); stap = 148; return true; 
        // After Instappen, the shot waits one second.
        case 148: stap = -1; b._straat.Instappen(); huidig = hulp.Foto("straat-zoom", 1f); stap = 149; return true; 
        // Street photos can take long; the wait ends when hulp.StraatFotosKlaar holds or at the limit, 1500
        // seconds when started directly in street mode and 700 seconds otherwise.
        case 149: stap = -1; b._straat.FotosStart = true; hulp.straatTot = UnityEngine.Time.realtimeSinceStartup + (straattour ? 1500f : 700f);
        huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.StraatFotosKlaar)); stap = 150; return true; 
        // Returns to the game screen and opens the menu for the last shots.
        case 150: stap = -1; b.NaarScherm(Spelscherm.Scherm.Spel); b.OpenMenu(true); huidig = hulp.Foto("menu-in-spel", 1f); stap = 151; return true; 
        case 151: stap = -1; b._menudeel = Spelscherm.Menudeel.Verwijderen; huidig = hulp.Foto("account-verwijderen", 0.5f); stap = 152; return true; 
        // Three seconds pass between VerwijderAccount and quitting.
        case 152: stap = -1; b.VerwijderAccount(); huidig = new UnityEngine.WaitForSecondsRealtime(3f); stap = 153; return true; 
        // Returning false ends the coroutine. Application.Quit has no effect in the Unity editor,
        // so there the tour simply stops.
        case 153: stap = -1; UnityEngine.Application.Quit(); return false; } }

    /// <summary>
    /// The wait keeps looping while no offer is present and the 75 second window from step 13 is
    /// still open. Once an offer is present or the time is up, it takes the shot and goes on to
    /// step 15.
    /// </summary>
    bool WachtOpAanbod(Spelscherm b) {
      if ((b._ik.aanbod == null || !b._ik.aanbod.aanwezig) && UnityEngine.Time.realtimeSinceStartup < aanbodTot) {
        b.Haal("/api/ik"); huidig = new UnityEngine.WaitForSecondsRealtime(3f); stap = 14; return true; }
      huidig = hulp.Foto("eerste-aanbod", 1.5f); stap = 15; return true; }

    /// <summary>
    /// Waits without a deadline until MomentOfUitslag holds, then continues in step 18.
    /// </summary>
    bool WachtOpMoment() {
      huidig = new UnityEngine.WaitUntil(new System.Func<bool>(eersteKlus.hulp.MomentOfUitslag)); stap = 18; return true; }

    /// <summary>
    /// Meeting point of the first-job branches: the "spel" shot, then step 24.
    /// </summary>
    bool NaarSpel() {
      huidig = hulp.Foto("spel", 3f); stap = 24; return true; }

    /// <summary>
    /// Opens the filter list for one shot; step 35 closes it again.
    /// </summary>
    bool FilterOpen(Spelscherm b) {
      b._filterLijst.Open = true; huidig = hulp.Foto("klussen-filter-open", 0.5f); stap = 35; return true; }

    /// <summary>
    /// Starts the allowed job with the highest kans. OrderByDescending keeps list order on ties, so
    /// kans values 40, 85, 85 pick the first 85. With no allowed job, "zakkenrollen" is requested.
    /// </summary>
    bool KlusStarten(Spelscherm b) {
      var klus = b._ik.klussen.Where(k => k.kan).OrderByDescending(k => k.kans).FirstOrDefault();
      b.Actie("/api/klussen/" + (klus?.id ?? "zakkenrollen"));
      huidig = b.MeetGc(hulp.map, "spel, klus bezig", 6f); stap = 37; return true; }

    /// <summary>
    /// Either shoots the hairdresser and returns to step 46, or goes straight on to the careers
    /// shot.
    /// </summary>
    bool NaarKapper(Spelscherm b) {
      if (b._straat.SpringNaarPlekType("kapper")) {
        huidig = hulp.Foto("plek-kapper", 1.5f); stap = 46; return true; }
      return Loopbanen(b); }

    /// <summary>
    /// Opens the careers view; step 47 closes it.
    /// </summary>
    bool Loopbanen(Spelscherm b) {
      b._loopbanen = true; huidig = hulp.Foto("loopbanen", 0.5f); stap = 47; return true; }

    bool VolgendSpul(Spelscherm b) {
      // Buys the items in teKopen one by one, returning to step 65, which moves to the next index;
      // when done the list is cleared and one item is shown as selected.
      if (koopIndex < teKopen.Length) {
        // Each purchase gets 1.2 seconds before step 65 advances koopIndex.
        b._spullen.Koop(teKopen[koopIndex]); huidig = new UnityEngine.WaitForSecondsRealtime(1.2f); stap = 65; return true; }
      // After the last purchase, koevoet is marked as chosen for the shot.
      teKopen = null; b._spullen.Gekozen = "koevoet"; huidig = hulp.Foto("spullen-gekozen", 1f); stap = 66; return true; }

    /// <summary>
    /// Shared by both vehicle branches; leads to step 71.
    /// </summary>
    bool Garage() {
      huidig = hulp.Foto("garage", 0.5f); stap = 71; return true; }

    /// <summary>
    /// Opens the leaderboard; step 74 toggles it shut again.
    /// </summary>
    bool Ranglijst(Spelscherm b) {
      b._ranglijst.Wissel(); huidig = hulp.Foto("ranglijst", 2f); stap = 74; return true; }

    bool Samen(Spelscherm b) {
      if (!b._samen.Open) { b._samen.Wissel(); } huidig = hulp.Foto("samen", 2f); stap = 107; return true; }

    /// <summary>
    /// Closes prikbord and opens oorlog; step 116 toggles oorlog shut.
    /// </summary>
    bool Oorlog(Spelscherm b) {
      b._prikbord.Wissel(); b._oorlog.Wissel(); huidig = hulp.Foto("oorlog", 2f); stap = 116; return true; }

    /// <summary>
    /// Opens the street view and waits until it is active and in view, then continues in step 147.
    /// </summary>
    bool Straat(Spelscherm b) {
      b.OpenStraat(); huidig = new UnityEngine.WaitUntil(new System.Func<bool>(hulp.StraatInBeeld)); stap = 147; return true; } } } }

namespace VeltaVan.Ui {
  public sealed partial class Spelscherm : UnityEngine.MonoBehaviour {
  // The photo tour for -fotos or -kaartfoto; its steps are the states of Schermtour.
  private System.Collections.IEnumerator Fotos(string map) => new Schermtour(0) { scherm = this, map = map };

  private sealed partial class Schermtour {
    /// <summary>
    /// stap is the step for the next MoveNext, and -1 means stopped. huidig is the object handed to
    /// Unity as Current.
    /// </summary>
    private int stap; private object huidig; public Spelscherm scherm; public string map;
    /// <summary>
    /// These fields carry data between steps, because a case's local variables are gone once
    /// MoveNext returns.
    /// </summary>
    private Tourhulp hulp; private EersteKlus eersteKlus; private WijkVorm startWijk; private float aanbodTot; private bool straattour;
    private Aanbod echtAanbodIndeling, echtAanbodStatus; private bool linksWasDicht, rechtsWasDicht; private string[] echteBerichtenStatus, teKopen;
    private Samenscherm.Uitnodiging uitnodiging; private int koopIndex; private Uitslag echteUitslag;
    /// <summary>
    /// Fotos passes 0, so the first MoveNext runs the setup step.
    /// </summary>
    [System.Diagnostics.DebuggerHidden] public Schermtour(int stap) { this.stap = stap; }
    [System.Diagnostics.DebuggerHidden] void System.IDisposable.Dispose() { }
    object System.Collections.Generic.IEnumerator<object>.Current => huidig;
    /// <summary>
    /// Reset is not supported, so a used tour cannot be rewound; a new one must be built.
    /// </summary>
    [System.Diagnostics.DebuggerHidden] void System.Collections.IEnumerator.Reset() { throw new System.NotSupportedException(); }
    object System.Collections.IEnumerator.Current => huidig; }

  /// <summary>
  /// Holds the tour's shared state: the screen, the output folder, the shot counter, and the
  /// deadlines its predicates read.
  /// </summary>
  private sealed class Tourhulp {
    public Spelscherm scherm; public string map; public int n; public float tot, samenTot, raadTot, straatTot; public string hier;
    // Waits wacht seconds of real time, then saves the screen as a numbered PNG in map, for
    // example "012-spel.png"; the tour goes on one frame later, so the shot still shows this step.
    internal System.Collections.IEnumerator Foto(string naam, float wacht) {
      yield return new UnityEngine.WaitForSecondsRealtime(wacht);
      // Format "000" pads to at least three digits, and n++ moves the number on after each shot.
      // Shot 12 becomes "012-", and shot 1000 becomes "1000-".
      UnityEngine.ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(map, (n++).ToString("000") + "-" + naam + ".png"));
      yield return null; }
    /// <summary>
    /// The wait in step 0 needs both conditions: info received and no request busy.
    /// </summary>
    internal bool VerbondenEnVrij() => scherm._info != null && !scherm._bezig;
    internal bool WereldGeladen() => scherm._kaart.Wereld != null;
    internal bool IkGeladen() => scherm._ik != null;
    // A moment has come, or the job already has its result without one.
    internal bool MomentOfUitslag() => scherm._ik.moment?.aanwezig == true || scherm._ik.laatste?.aanwezig == true;
    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this holds when the job is no longer active and a
    /// result is present, or when tot has passed.
    /// </summary>
    internal bool KlusKlaar() => scherm._ik.klus?.actief != true && scherm._ik.laatste?.aanwezig == true || UnityEngine.Time.realtimeSinceStartup > tot;
    internal bool PandenGeladen() => scherm._panden != null;
    internal bool LogboekGeladen() => scherm._logboek != null;
    internal bool InvloedOpen() => scherm._invloedOpen;
    internal bool SpullenOpen() => scherm._spullen.Open;
    /// <summary>
    /// With a missing list, the lifted comparison null &gt; 0 is false, so only the deadline ends
    /// the wait.
    /// </summary>
    internal bool UitnodigingenBinnen() => scherm._samen.Laatste?.uitnodigingen?.Length > 0 || UnityEngine.Time.realtimeSinceStartup > samenTot;
    internal bool LobbyBezig() => scherm._samen.Laatste?.lobby?.fase == "bezig" || UnityEngine.Time.realtimeSinceStartup > samenTot;
    internal bool AntwoordBinnen() => !scherm._hulp.Wacht || UnityEngine.Time.realtimeSinceStartup > raadTot;
    internal bool TweedeAntwoordBinnen() => AntwoordBinnen();
    /// <summary>
    /// Waits for both a city and the end of loading, so the district search in step 133 finds
    /// filled data.
    /// </summary>
    internal bool StadGeladen() => scherm._kaart.Stad != null && !scherm._kaart.Laden;
    // locatie.wijk holds the district's id, as EigenWijk does.
    internal bool IsHier(WijkVorm w) => w.id == hier;
    internal bool StraatInBeeld() => scherm._straat.Actief && scherm._straat.InBeeld;
    /// <summary>
    /// The wait ends when the street reports its photos done, or when straatTot set in step 149 has
    /// passed.
    /// </summary>
    internal bool StraatFotosKlaar() => scherm._straat.FotosKlaar || UnityEngine.Time.realtimeSinceStartup > straatTot; }

  /// <summary>
  /// Holds the state of the first-job sequence: the shared Tourhulp, the moment that was answered,
  /// and its deadline.
  /// </summary>
  private sealed class EersteKlus {
    public Tourhulp hulp; public Moment mom; public float mTot;
    /// <summary>
    /// Used as the predicate in step 19's choice search.
    /// </summary>
    internal bool KeuzeKan(MomentKeuze k) => k.kan;
    // The moment is over (gone or replaced by another) or its time limit has passed.
    internal bool MomentVoorbij() { var m = hulp.scherm._ik?.moment; return m?.aanwezig != true || m.id != mom?.id || UnityEngine.Time.realtimeSinceStartup > mTot; } } } }
