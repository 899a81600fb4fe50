/*
 * Draws the in-game screen on each IMGUI pass and builds the navigation menu it relies on.
 * TekenSpel settles which side panels are open, then draws the top bar, the panels and their tab
 * buttons, and works out where the street may take mouse and key input. After that it draws any
 * open window, the central offer or outcome, the notifications and the first-time hints. The panel
 * flags _linksDicht and _rechtsDicht persist between passes. Rectangles such as _uitslagVak,
 * _eersteDoen and _eersteInnen are written during one step and read by later steps or by the next
 * pass. The top bar collapses into a single field when the amounts do not fit beside the buttons.
 */
using System;
using System.Collections.Generic;
using VeltaVan.Net;
using VeltaVan.Ui;
using UnityEngine;

namespace VeltaVan.Ui
{
    public sealed partial class Spelscherm : MonoBehaviour
    {
        /// <summary>
        /// The order of steps matters. The panels are drawn first because the street's free areas
        /// depend on which panels are closed. Input is blocked while the panels and the street
        /// targets are drawn and restored only afterwards. Voorrang is rebuilt after the windows
        /// are drawn, from whatever the moments, outcome and notifications report in this pass.
        /// </summary>
        private void TekenSpel(float breedte)
        {
            Ik ik = _ik;
            // Without player data nothing is drawn at all, not even the top bar.
            if (ik == null) return;
            _kennis.InBeeld();
            bool klussenZichtbaar = _kennis.KlussenZichtbaar(ik, _momenten.AanbodKlein);
            bool meerZichtbaar = _kennis.MeerZichtbaar(ik, UitslagInBeeld);
            // A hidden jobs panel is forced closed. When it becomes visible again after having
            // been hidden, it reopens once; after that the player's own choice holds.
            if (!klussenZichtbaar) _rechtsDicht = true;
            else if (_klussenVerborgen) _rechtsDicht = false;
            _klussenVerborgen = !klussenZichtbaar;
            if (!meerZichtbaar) _linksDicht = true;
            // Een smal scherm toont nooit beide panelen tegelijk.
            if (Ui.Aanraak.Smal && !_linksDicht && !_rechtsDicht) _linksDicht = true;
            // Only on the first pass in full-panel mode is the right panel started closed;
            // _vollePanelenGezien keeps this from happening again.
            if (!_vollePanelenGezien && Ui.Aanraak.Vol) _rechtsDicht = true;
            _vollePanelenGezien = true;
            TekenBovenbalk(breedte, ik);
            // Zolang een venster open staat krijgen de panelen eronder geen invoer.
            Event ev = Event.current;
            EventType evType = ev.type;
            // Input events are turned into Ignore so the panels and the street targets beneath an
            // open window, help or navigation do not react. The original type is put back further
            // down, before the windows themselves are drawn.
            bool invoerToetsenVrij = (VensterOpen || _hulp.Open || _nav.Open) && IsInvoer(evType);
            if (invoerToetsenVrij) ev.type = EventType.Ignore;
            if (!_linksDicht) TekenLinks(ik);
            // Cleared on every pass so TekenAanwijzing cannot point at a stale job button while
            // the right panel is closed.
            _eersteDoen = Rect.zero;
            if (!_rechtsDicht) TekenKlussen(breedte, ik);
            // Een ingeklapt paneel krijgt een knop met zijn naam.
            if (_tabTaal != Taal.Huidig)
            {
                _tabTaal = Taal.Huidig;
                _tabLinks = Ui.Taal.T("tab_je_plek") + "  ›";
                _tabRechts = "‹  " + Ui.Taal.T("tab_klussen");
            }
            // An open panel shows just an arrow; a closed one shows its name.
            string tabLinks = _linksDicht ? _tabLinks : "‹";
            string tabRechts = _rechtsDicht ? _tabRechts : "›";
            float knopH = Ui.Aanraak.Tik(34f);
            // A closed tab is as wide as its text plus 16. An open tab is a square arrow at least
            // 26 wide, or the touch height if that is larger.
            float knopLinksB = _linksDicht ? Stijl.Breedte(tabLinks, Stijl.KnopKlein) + 16f
                : Mathf.Max(26f, knopH);
            float knopRechtsB = _rechtsDicht ? Stijl.Breedte(tabRechts, Stijl.KnopKlein) + 16f
                : Mathf.Max(26f, knopH);
            // On the left, the tab sits inside the panel edge in full mode and just outside it
            // otherwise. With LinksB 300 and width 34, full mode gives 12+300-34-6 = 272, other
            // modes give 316.
            float knopLinksX = _linksDicht ? 12f
                : (Ui.Aanraak.Vol ? 12f + LinksB - knopLinksB - 6f : 12f + LinksB + 4f);
            float knopRechtsX = _rechtsDicht ? breedte - 12f - knopRechtsB
                : (Ui.Aanraak.Vol ? breedte - 12f - RechtsB + 6f
                : breedte - 12f - RechtsB - 4f - knopRechtsB);
            // The left tab's button is governed by rechtsKnopZichtbaar, which depends on
            // meerZichtbaar. The right tab's button is governed by linksKnopZichtbaar, which
            // depends on klussenZichtbaar. In full mode, either button shows only while its panel
            // is closed.
            bool rechtsKnopZichtbaar = meerZichtbaar && (_rechtsDicht || !Ui.Aanraak.Vol);
            bool linksKnopZichtbaar = klussenZichtbaar && (_linksDicht || !Ui.Aanraak.Vol);
            if (rechtsKnopZichtbaar
                && GUI.Button(new Rect(knopLinksX, 76f, knopLinksB, knopH), tabLinks, Stijl.KnopKlein))
            {
                _linksDicht = !_linksDicht;
                // On a narrow screen, opening one panel closes the other, keeping the rule above.
                if (!_linksDicht && Ui.Aanraak.Smal) _rechtsDicht = true;
            }
            if (linksKnopZichtbaar
                && GUI.Button(new Rect(knopRechtsX, 76f, knopRechtsB, knopH), tabRechts, Stijl.KnopKlein))
            {
                _rechtsDicht = !_rechtsDicht;
                if (!_rechtsDicht && Ui.Aanraak.Smal) _linksDicht = true;
            }
            TekenStatus(breedte, ik);
            // De fluistering boven de straat wijkt voor wat daar al in beeld staat.
            if (!PaneelVol)
            {
                // The whisper strip is 26 tall, sits between the panels with 24 of margin on each
                // side, and lies 150 above the base height. _uitslagVak here still holds the
                // rectangle from the previous pass, because it is reset further down.
                Rect volgendTeBedekken = new(LB + 24f, Stijl.Basishoogte - 150f,
                    breedte - LB - RB - 48f, 26f);
                // Each rectangle already on screen cuts the whisper strip so it ends 12 px
                // before that rectangle. For example, a strip starting at x 300 with an offer box
                // at x 420 is cut to a width of 120 minus 12. A strip narrower than 200
                // is not drawn at all.
                foreach (Rect bezet in new[] { UitslagInBeeld ? _uitslagVak : Rect.zero,
                    _momenten.AanbodVak, _momenten.ChipVak })
                {
                    if (bezet.width > 0f && bezet.Overlaps(volgendTeBedekken))
                        volgendTeBedekken.width = Mathf.Max(0f, Mathf.Min(volgendTeBedekken.xMax,
                            bezet.x - 12f) - volgendTeBedekken.x);
                }
                if (volgendTeBedekken.width >= 200f) Sfeer.TekenFluistering(volgendTeBedekken, ik);
            }
            // De straat luistert alleen naar muis en toetsen als er niets
            // anders over haar heen ligt.
            bool venster = VensterOpen;
            // The street gets input only when no window, menu, moment, justice screen, screen
            // layer, variant choice or popup lies over it.
            bool spelVrij = !venster && !_nav.Open && !_menu && !_momenten.Bedekt && !_justitie.Bedekt
                && !SchermLaagOpen && _varianten == null && _popup == null;
            float rand = Stijl.Px;
            // Converts the top offset Boven to screen pixels, so the street's picture runs from
            // there to the bottom of the screen.
            Rect bodem = Ui.Aanraak.NaarScherm(new Rect(0f, Boven, 1f, 1f));
            _straat.Beeld = new Rect(0f, bodem.y, Screen.width, Screen.height - bodem.y);
            // The middle area is measured in layout units. It runs between the open panels with 8
            // of gap, starts below the tab row, ends 110 above the base height, and is then
            // converted to pixels.
            Rect middengebied = Ui.Aanraak.NaarScherm(Rect.MinMaxRect(
                _linksDicht ? 0f : (12f + LinksB + 8f),
                Boven + Mathf.Max(46f, knopH + 12f),
                _rechtsDicht ? breedte : (breedte - 12f - RechtsB - 8f),
                Stijl.Basishoogte - 110f));
            // Vrij starts past the area covered by the targets, while KlikVrij keeps the bare
            // start. With xMin 320, Bedekt.xMax 500 and Px 1, Vrij starts at 508 and KlikVrij at
            // 320.
            float vanaf = _linksDicht ? 0f : middengebied.xMin;
            float kaal = vanaf;
            if (_straat.Bedekt.width > 0f)
                vanaf = Mathf.Max(vanaf, _straat.Bedekt.xMax + 8f * rand);
            float tot = _rechtsDicht ? Screen.width : middengebied.xMax;
            _straat.Vrij = spelVrij && !PaneelVol
                ? Rect.MinMaxRect(vanaf, middengebied.yMin, tot, middengebied.yMax) : Rect.zero;
            _straat.KlikVrij = spelVrij && !PaneelVol
                ? Rect.MinMaxRect(kaal, middengebied.yMin, tot, middengebied.yMax) : Rect.zero;
            _straat.Toetsen = spelVrij;
            // Is de ruimte tussen de panelen te smal, dan vervallen de doelen.
            bool spleetTeSmal = Ui.Aanraak.Aan && breedte - LB - RB - 48f < 460f;
            if (PaneelVol | spleetTeSmal)
            {
                // Clearing Bedekt here stops the next pass from cutting Vrij for targets that are
                // no longer drawn.
                _straat.Bedekt = Rect.zero;
                _doelenVak = Rect.zero;
                _eersteInnen = Rect.zero;
            }
            else TekenDoelen(ik, spelVrij);
            // From here on, events reach the windows with their original type.
            if (invoerToetsenVrij) ev.type = evType;
            // Help replaces every other window; all the others are drawn in a fixed order, so
            // later ones end up on top.
            if (_hulp.Open) _hulp.Teken(breedte, ik);
            else
            {
                if (_loopbanen) TekenLoopbanen(breedte, ik);
                _spullen.Teken(breedte, ik, Boventeksten(ik).CashRegel);
                if (_logboek != null) TekenLogboek(breedte);
                if (_panden != null) TekenPanden(breedte, ik);
                if (_invloedOpen && _invloed != null) TekenInvloed(breedte);
                _organisatie.Teken(breedte, ik);
                _sociaal.Teken(breedte, ik);
                _familia.Teken(breedte, ik);
                _prikbord.Teken(breedte);
                _samen.Teken(breedte);
                _ranglijst.Teken(breedte);
                _rangen.Teken(breedte);
                _identiteit.Teken(breedte, ik);
                _territorium.Teken(breedte);
                _opdrachten.Teken(breedte);
                _bezit.Teken(breedte, ik);
                _imperium.Teken(breedte);
                _voorraad.Teken(breedte);
                _jij.Teken(breedte, ik);
                _markt.Teken(breedte);
                _hq.Teken(breedte);
                _zwaar.Teken(breedte);
                _krant.Teken(breedte);
                _netwerk.Teken(breedte);
                _sporen.Teken(breedte);
                _gevecht.Teken(breedte);
                _oorlog.Teken(breedte);
                _kartel.Teken(breedte);
                _leger.Teken(breedte);
                _raad.Teken(breedte);
                if (_kaartGroot) TekenGroteKaart(breedte);
            }
            // Voorrang is refilled on every pass in this order: the offer, the chip, the outcome,
            // the message from others, then the status notification.
            _straat.Voorrang.Clear();
            _straat.KlusBezig = ik.klus.actief;
            _straat.AanbodInBeeld = false;
            // Reset here, after the whisper check above has read the value from the previous pass.
            _uitslagVak = Rect.zero;
            if (!venster)
            {
                Rect midden = MiddenVak(breedte, 80f, Stijl.Basishoogte - Boven - 120f);
                bool uitslagInBeeld = UitslagInBeeld;
                // The moments wait while an outcome is shown, while justice covers the screen, or
                // while the player's justice case is active.
                _momenten.Wacht = uitslagInBeeld || _justitie.Bedekt
                    || (ik.justitie != null && ik.justitie.actief);
                _momenten.Teken(midden, ik, _bezig);
                // The justice screen and the outcome are never drawn in the same pass.
                if (!uitslagInBeeld) _justitie.Teken(midden, ik, _bezig);
                if (uitslagInBeeld) TekenUitslag(breedte, ik.laatste);
                _straat.AanbodInBeeld = _momenten.AanbodVak.width > 0f;
                // Wat boven de straat in beeld staat blijft de eerste keuze.
                foreach (Rect vak in new[] { _momenten.AanbodVak, _momenten.ChipVak, _uitslagVak })
                    if (vak.width > 0f) _straat.Voorrang.Add(vak);
            }
            // Berichten van anderen verschijnen als melding.
            if (!venster && !_nav.Open && !_menu)
            {
                _samen.TekenMelding(breedte, 110f);
                if (_samen.MeldingVak.width > 0f) _straat.Voorrang.Add(_samen.MeldingVak);
            }
            if (_statusVak.height > 0f)
            {
                // The available height runs from 80 down to a little above the status box, clamped
                // at 0 so a high status box gives an empty area rather than a negative one.
                Rect midden = MiddenVak(breedte, 80f, Mathf.Max(0f, _statusVak.y - 6f - Boven - 10f));
                // This list is reused across passes and gathers every rectangle the notification
                // must stay clear of.
                _meldingBezet.Clear();
                _meldingBezet.AddRange(_straat.Voorrang);
                _meldingBezet.Add(_doelenVak); _meldingBezet.Add(_straat.PlekVak);
                _meldingBezet.Add(Kennismaking.LaatsteVak);
                // Ook de instapknop: van de straat zelf mag niets over de
                // melding heen vallen.
                _meldingBezet.Add(_straat.InstapVak);
                Rect sm = TekenMelding(midden, _statusVak.y - 8f, _meldingBezet);
                // A drawn notification also gets priority over the street.
                if (sm.width > 0f) _straat.Voorrang.Add(sm);
            }
            _hulp.TekenVraagteken();
            _hulp.TekenTip(breedte, ik, venster || _nav.Open || _menu);
            _nav.Teken(_meerKnop, breedte, ik);
            TekenAanwijzing(ik, venster, klussenZichtbaar, meerZichtbaar);
            _kennis.TekenEersteKeer(breedte, VensterOpen);
        }

        /// <summary>
        /// True while the outcome timer runs or while the outcome is pinned open. Real time is
        /// used, so the timer ignores Unity's timeScale.
        /// </summary>
        private bool UitslagInBeeld
        {
            get
            {
                return _ik != null && _ik.laatste.aanwezig
                       && (Time.realtimeSinceStartup < _uitslagTot || _uitslagOpen);
            }
        }

        /// <summary>
        /// Shows at most one hint, the first one not yet done in a fixed order. Nothing is shown
        /// while anything covers the street or the hints are switched off.
        /// </summary>
        private void TekenAanwijzing(Ik ik, bool venster, bool klussenZichtbaar, bool meerZichtbaar)
        {
            if (venster || _menu || _nav.Open || _momenten.Bedekt || _justitie.Bedekt || UitslagInBeeld || _kennis.Uit) return;
            if (!_kennis.Gedaan("aanbod") && _momenten.AanbodVak.width > 0f)
                { Kennismaking.Aanwijzing(_momenten.AanbodVak, "hint_aanbod", Kennismaking.Kant.Boven); return; }
            // The job hint needs a job button recorded in this pass and a player whose status is
            // "vrij".
            if (!_kennis.Gedaan("doen") && klussenZichtbaar && _eersteDoen.width > 0f && ik.status == "vrij")
                { Kennismaking.Aanwijzing(_eersteDoen, "hint_doen", Kennismaking.Kant.Links); return; }
            if (!_kennis.Gedaan("innen") && _eersteInnen.width > 0f)
                { Kennismaking.Aanwijzing(_eersteInnen, "hint_innen", Kennismaking.Kant.Rechts); return; }
            if (!_kennis.Gedaan("meer_open") && meerZichtbaar && _meerKnop.width > 0f)
                { Kennismaking.Aanwijzing(_meerKnop, "hint_meer", Kennismaking.Kant.Onder); return; }
            // This is the last hint in the order, so no return is needed after it.
            if (!_kennis.Gedaan("loopbaan") && meerZichtbaar && _meerKnop.width > 0f && VrijeLoopbaan(ik))
                Kennismaking.Aanwijzing(_meerKnop, "hint_loopbaan", Kennismaking.Kant.Onder);
        }

        /// <summary>Of er een scherm open staat.</summary>
        private bool VensterOpen => _loopbanen || _spullen.Open || _logboek != null || _panden != null || _invloedOpen
            || _organisatie.Open || _sociaal.Open || _familia.Open || _prikbord.Open || _samen.Open
            || _ranglijst.Open || _rangen.Open || _identiteit.Open || _territorium.Open || _opdrachten.Open
            || _bezit.Open || _imperium.Open || _voorraad.Open || _markt.Open || _netwerk.Open
            || _gevecht.Open || _oorlog.Open || _kartel.Open || _raad.Bedekt
            || _leger.Open || _hulp.Open || _jij.Open || _sporen.Open || _hq.Open || _zwaar.Open
            || _krant.Open || _krant.RapportOpen || _kaartGroot;

        /// <summary>
        /// Screens that have no Sluit call here are closed through Wissel or WisselPost, guarded by
        /// their open check so a screen that is already closed stays closed.
        /// </summary>
        private void SluitVensters()
        {
            _loopbanen = false;
            _kaartGroot = false;
            _spullen.Sluit();
            _logboek = null;
            _panden = null;
            _invloedOpen = false;
            if (_organisatie.Open)
                _organisatie.Sluiten();
            if (_ranglijst.Open) _ranglijst.Wissel();
            _sociaal.Sluit();
            _familia.Sluit(); _prikbord.Sluit(); _samen.Sluit();
            _identiteit.Sluit();
            _territorium.Sluit();
            _opdrachten.Sluit(); _bezit.Sluit(); _imperium.Sluit(); _voorraad.Sluit(); _jij.Sluit(); _rangen.Sluit(); _markt.Sluit(); _hq.Sluit(); _zwaar.Sluit(); _krant.Sluit();
            _netwerk.Sluit(); _sporen.Sluit(); _gevecht.Sluit(); _oorlog.Sluit(); _kartel.Sluit(); _leger.Sluit();
            if (_raad.Open) _raad.Wissel();
            if (_raad.PostOpen) _raad.WisselPost();
            _hulp.Open = false;
        }

        // ---------- Opbouw van de navigatie ----------

        /// <summary>
        /// Elk scherm hoort bij een groep. Zo blijft het menu overzichtelijk
        /// ook wanneer er weer een scherm bij komt.
        /// </summary>
        private void BouwNavigatie()
        {
            // Each entry gives an id, a menu group, a hotkey, the action, and a check for whether
            // the screen is open. The last two arguments take the player and are null where there
            // is no condition. The first gates on rank or membership; the second flags something
            // waiting, for example pending friend requests.
            Navigatie n = _nav;
            // De straat.
            n.Voeg("loopbaan", Navigatie.Groep.Straat, KeyCode.L, () => _loopbanen = !_loopbanen, () => _loopbanen, null, VrijeLoopbaan);
            n.Voeg("heler", Navigatie.Groep.Straat, KeyCode.H, OpenHeler, () => _spullen.Open, null, null);
            n.Voeg("gevecht", Navigatie.Groep.Straat, KeyCode.G, _gevecht.Wissel, () => _gevecht.Open, ik => ik.rank_nr >= 2, null);
            n.Voeg("zwaar", Navigatie.Groep.Straat, KeyCode.F3, _zwaar.Wissel, () => _zwaar.Open,
                ik => ik.rank_nr >= 8 || ik.zwaar_wacht > 0,
                ik => ik.zwaar_wacht > 0 || _zwaar.Wacht);
            n.Voeg("panden", Navigatie.Groep.Zaken, KeyCode.P, OpenPanden, () => _panden != null, null, null);
            n.Voeg("organisatie", Navigatie.Groep.Zaken, KeyCode.O, _organisatie.Wissel, () => _organisatie.Open, ik => ik.rank_nr >= 2, null);
            n.Voeg("imperium", Navigatie.Groep.Zaken, KeyCode.Alpha2, _imperium.Wissel, () => _imperium.Open,
                null, _ => _imperium.Wacht);
            n.Voeg("voorraad", Navigatie.Groep.Zaken, KeyCode.Alpha3, _voorraad.Wissel, () => _voorraad.Open,
                ik => ik.rank_nr >= 2, _ => _voorraad.Wacht);
            n.Voeg("markt", Navigatie.Groep.Zaken, KeyCode.M, _markt.Wissel, () => _markt.Open, null, null);
            n.Voeg("invloed", Navigatie.Groep.Zaken, KeyCode.I, OpenInvloed, () => _invloedOpen, ik => ik.rank_nr >= 3, null);
            n.Voeg("hq", Navigatie.Groep.Zaken, KeyCode.Alpha8, _hq.Wissel, () => _hq.Open, null, null);
            n.Voeg("vrienden", Navigatie.Groep.Familie, KeyCode.V, _sociaal.Wissel, () => _sociaal.Open,
                null, _ => Sociaalscherm.Verzoeken > 0);
            n.Voeg("familia", Navigatie.Groep.Familie, KeyCode.F, _familia.Wissel, () => _familia.Open,
                _ => Familiascherm.InClan, _ => Familiascherm.VoorMij > 0);
            n.Voeg("prikbord", Navigatie.Groep.Familie, KeyCode.Alpha4, _prikbord.Wissel, () => _prikbord.Open, null, _ => Prikbordscherm.Wacht);
            n.Voeg("samen", Navigatie.Groep.Familie, KeyCode.Alpha6, _samen.Wissel, () => _samen.Open, null, _ => _samen.Wacht);
            n.Voeg("territorium", Navigatie.Groep.Familie, KeyCode.T, _territorium.Wissel, () => _territorium.Open, ik => ik.rank_nr >= 2, null);
            n.Voeg("opdrachten", Navigatie.Groep.Familie, KeyCode.Alpha7, _opdrachten.Wissel, () => _opdrachten.Open, null, _ => Opdrachtenscherm.Wacht);
            n.Voeg("oorlog", Navigatie.Groep.Familie, KeyCode.U, _oorlog.Wissel, () => _oorlog.Open, _ => Familiascherm.InClan, null);
            n.Voeg("kartel", Navigatie.Groep.Familie, KeyCode.C, _kartel.Wissel, () => _kartel.Open, ik => ik.rank_nr >= 4 || Kartelscherm.InKartel, null);
            n.Voeg("netwerk", Navigatie.Groep.Schaduw, KeyCode.N, _netwerk.Wissel, () => _netwerk.Open, ik => ik.rank_nr >= 2, null);
            n.Voeg("sporen", Navigatie.Groep.Schaduw, KeyCode.Alpha5, _sporen.Wissel, () => _sporen.Open,
                ik => ik.rank_nr >= 2, _ => _sporen.Wacht);
            n.Voeg("identiteit", Navigatie.Groep.Schaduw, KeyCode.X, _identiteit.Wissel, () => _identiteit.Open,
                ik => ik.rank_nr >= 4 || (ik.opsporing != null && (ik.opsporing.niveau > 0 || ik.opsporing.ondergedoken || !string.IsNullOrEmpty(ik.opsporing.papieren))),
                ik => ik.opsporing != null && ik.opsporing.niveau > 0 && string.IsNullOrEmpty(ik.opsporing.papieren));
            n.Voeg("bezit", Navigatie.Groep.Schaduw, KeyCode.B, _bezit.Wissel, () => _bezit.Open, ik => ik.rank_nr >= 5, null);
            n.Voeg("leger", Navigatie.Groep.Schaduw, KeyCode.Q, _leger.Wissel, () => _leger.Open, Legerscherm.Zichtbaar, null);
            n.Voeg("jij", Navigatie.Groep.Overzicht, KeyCode.Alpha1, _jij.Wissel, () => _jij.Open, null, null);
            n.Voeg("logboek", Navigatie.Groep.Overzicht, KeyCode.J, OpenLogboek, () => _logboek != null, null, null);
            n.Voeg("ranglijst", Navigatie.Groep.Overzicht, KeyCode.R, _ranglijst.Wissel, () => _ranglijst.Open, null, null);
            n.Voeg("rangen", Navigatie.Groep.Overzicht, KeyCode.F4, _rangen.Wissel, () => _rangen.Open, null, null);
            // Krant en kroniek delen één scherm, elk met een eigen tab.
            n.Voeg("krant", Navigatie.Groep.Overzicht, KeyCode.Alpha9, () => _krant.Wissel(0),
                () => _krant.Open && _krant.Tab == 0, null, null);
            n.Voeg("kroniek", Navigatie.Groep.Overzicht, KeyCode.Alpha0, () => _krant.Wissel(1),
                () => _krant.Open && _krant.Tab == 1, null, null);
            n.Voeg("rd_tafel", Navigatie.Groep.Schaduw, KeyCode.Y, _raad.Wissel, () => _raad.Open, _ => _raad.Lid, null);
            // The envelopes entry also counts as open while the council table itself is open.
            n.Voeg("rd_enveloppen", Navigatie.Groep.Overzicht, KeyCode.Z, _raad.WisselPost, () => _raad.Open || _raad.PostOpen, _ => _raad.HeeftPost, _ => _raad.HeeftPost);
            n.Voeg("hulp", Navigatie.Groep.Overzicht, KeyCode.F1, () => _hulp.Wissel(0), () => _hulp.Open && _hulp.Tab == 0, null, null);
            n.Voeg("consigliere", Navigatie.Groep.Overzicht, KeyCode.F2, () => _hulp.Wissel(1), () => _hulp.Open && _hulp.Tab == 1, null, null);
        }

        /// <summary>Of er nog een loopbaanplek vrij is.</summary>
        private static bool VrijeLoopbaan(Ik ik)
        {
            // With no list or no slots there is nothing free. With 3 slots and 2 active careers
            // the result is true.
            if (ik.loopbanen == null || ik.loopbaan_plekken <= 0) return false;
            int actief = 0;
            foreach (Loopbaan l in ik.loopbanen) if (l.actief) actief++;
            return actief < ik.loopbaan_plekken;
        }

        /// <summary>
        /// The same central area that TekenSpel uses for the moments, converted to screen pixels.
        /// </summary>
        private Rect MiddenPixels(float breedte) => Ui.Aanraak.NaarScherm(MiddenVak(breedte, 80f, Stijl.Basishoogte - Boven - 120f));

        private Rect MiddenVak(float breedte, float y, float hoogte)
        {
            // Between the panels with 24 of margin: breedte 1200 with LB and RB both 300 gives x
            // 324 and width 552. When a panel fills the screen, the area spans the full width
            // minus 18 on each side.
            if (!PaneelVol) return new Rect(LB + 24f, y, breedte - LB - RB - 48f, hoogte);
            return new Rect(18f, y, breedte - 36f, hoogte);
        }

        // ---------- Bovenbalk ----------

        private void TekenBovenbalk(float breedte, Ik ik)
        {
            Rect bar = new Rect(12f, 10f, breedte - 24f, 52f);
            Stijl.PaneelVlak(bar);
            Boventekst t = Boventeksten(ik);
            // Starts at 10 and adds each translated button label's width plus 10.
            float knopBreedte = 10f;
            foreach (string woord in BovenKnoppen)
                knopBreedte += Stijl.Breedte(Ui.Taal.T(woord), Stijl.KnopKlein) + 10f;
            // Passen ervaring en geld niet naast de knoppen, dan klapt de balk in.
            bool ingeklapt = bar.xMax - knopBreedte < bar.x + 352f + Mathf.Max(100f, t.CashB);
            // Twee tikvelden: de naam opent jouw scherm, de regel eronder de rangen.
            Rect blok = new Rect(bar.x + 8f, bar.y + 3f, 188f, 46f);
            // When collapsed, one field of full height carries the name and the cash line, and
            // there is no separate rank field.
            Rect blokGeld = ingeklapt ? Rect.zero : new Rect(bar.x + 8f, bar.y + 29f, 188f, 20f);
            if (!ingeklapt) blok.height = 26f;
            bool open = !VensterOpen && !_nav.Open;
            // The hover tint shows only when the fields can actually be clicked.
            if (open && blok.Contains(Event.current.mousePosition)) Stijl.Vlak(blok, new Color(1, 1, 1, .05f));
            if (open && blokGeld.Contains(Event.current.mousePosition)) Stijl.Vlak(blokGeld, new Color(1, 1, 1, .05f));
            GUI.Label(new Rect(bar.x + 16, bar.y + 4, 176, 28), t.Naam, Stijl.Titel);
            GUI.Label(new Rect(bar.x + 16, bar.y + 30, 176, 18), ingeklapt ? t.CashRegel : t.Niveau, Stijl.KleinRegel);
            if (open && GUI.Button(blok, GUIContent.none, GUIStyle.none)) WisselJij();
            if (open && !ingeklapt && GUI.Button(blokGeld, GUIContent.none, GUIStyle.none)) WisselRangen();
            if (ingeklapt)
            {
                // The short summary starts after the wider of the name and the cash line, capped
                // at 176, plus 12.
                float naamBreedte = bar.x + 16f + Mathf.Min(176f, Mathf.Max(Stijl.Breedte(t.Naam, Stijl.Titel), Stijl.Breedte(t.CashRegel, Stijl.KleinRegel))) + 12f;
                TekenKortToestand(bar, naamBreedte, TekenBovenknoppen(bar, ik), ik);
                return;
            }

            // The progress within the current level is guarded against an empty or reversed span.
            // With level 100, next 300 and xp 250 it is 150/200 = 0.75.
            float f = ik.xp_volgend > ik.xp_niveau ? (float)(ik.xp - ik.xp_niveau) / (ik.xp_volgend - ik.xp_niveau) : 0f;
            GUI.Label(new Rect(bar.x + 200, bar.y + 8, 140, 16), t.Ervaring, Stijl.KleinRegel);
            Stijl.Balk(new Rect(bar.x + 200, bar.y + 28, 130, 6f), f, Stijl.Goud);
            if (t.Opsporing.Length > 0)
                GUI.Label(new Rect(bar.x + 200, bar.y + 35, 140, 16), t.Opsporing, Stijl.KleinRegel);
            float x = bar.x + 352f;
            GUI.Label(new Rect(x, bar.y + 2, 100, 18), t.CashKop, Stijl.KleinRegel);
            GUI.Label(new Rect(x, bar.y + 18, t.CashB, 30), t.Cash, Stijl.Titel);
            // The cash column is at least 100 wide, followed by a gap of 22.
            x += Mathf.Max(100f, t.CashB) + 22f;

            GUI.Label(new Rect(x, bar.y + 2, 100, 18), t.BankKop, Stijl.KleinRegel);
            GUI.Label(new Rect(x, bar.y + 22, t.BankB, 22), t.Bank, Stijl.Kop);
            float rechts = x + Mathf.Max(70f, t.BankB) + 26f;

            // The crypto column appears only with a positive balance, and it moves the start of
            // the summary further right.
            if (ik.crypto > 0)
            {
                x += Mathf.Max(70f, t.BankB) + 22f;
                GUI.Label(new Rect(x, bar.y + 2, 100, 18), t.CryptoKop, Stijl.KleinRegel);
                GUI.Label(new Rect(x, bar.y + 22, t.CryptoB, 22), t.Crypto, Stijl.Kop);
                rechts = x + Mathf.Max(70f, t.CryptoB) + 26f;
            }
            TekenKortToestand(bar, rechts, TekenBovenknoppen(bar, ik), ik);
        }

        /// <summary>
        /// Het korte overzicht tussen de bedragen en de knoppen; zonder
        /// ruimte valt het weg.
        /// </summary>
        private static void TekenKortToestand(Rect bar, float naamBreedte, float knoppenLinks, Ik ik)
        {
            // With the buttons at 900 and the name ending at 700 there are 190 free, so the
            // summary is drawn 180 wide. Under 30 it is left out.
            float ruimte = knoppenLinks - naamBreedte - 10f;
            if (ruimte < 30f) return;
            Jijscherm.TekenKort(new Rect(naamBreedte, bar.y + 8f, Mathf.Min(180f, ruimte), 36f), ik);
        }
    }
}
