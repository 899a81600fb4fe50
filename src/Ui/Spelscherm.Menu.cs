/*
 * Draws the immediate-mode GUI for the menu, account and character-creation screens of Spelscherm,
 * and builds the request path for the job list. The drawing methods are called during GUI passes.
 * They build their GUIStyles lazily on the first call and lay out rectangles in fixed base
 * coordinates. Button clicks only change shared fields such as _menudeel, _api.Token, _ik,
 * _verdeling and _achtergrondId, or call NaarScherm, OpenMenu and NieuwPersonage; the next pass
 * draws the result. Server work runs in coroutines: account removal goes through Doe, and the job
 * list through StartCoroutine, throttled by timestamps, a dirty flag and a busy flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// Alle schermen: verbinden, menu, naam, achtergrond en instellingen.
    public sealed partial class Spelscherm : MonoBehaviour
    {
        // Logo en menu
        private void TekenTitel(float breedte)
        {
            // The three styles are built once, on the first draw inside the GUI pass where
            // GUI.skin is available, and are then reused.
            if (_logo == null)
            {
                Font lettertype = Resources.Load<Font>("Lettertypen/Cinzel");
                _logo = new GUIStyle(GUI.skin.label)
                {
                    font = lettertype, fontSize = 68, fontStyle = FontStyle.Bold,
                    alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow,
                };
                _logo.normal.textColor = Stijl.Goud;
                // The shadow and highlight styles are copies that keep the font, size and
                // alignment of the main style and differ only in text colour.
                _logoSchaduw = new GUIStyle(_logo);
                _logoSchaduw.normal.textColor = new Color(0, 0, 0, 0.75f);
                _logoGlans = new GUIStyle(_logo);
                _logoGlans.normal.textColor = new Color(1f, 0.9f, 0.62f, 0.55f);
            }
            // The title is drawn three times in the same 96-high band: the shadow shifted 4 right
            // and 5 down, the highlight 1 up, and the gold text last so that it paints over both.
            Rect plek = new Rect(0, 46, breedte, 96);
            GUI.Label(new Rect(plek.x + 4, plek.y + 5, plek.width, plek.height), "VELTAVAN", _logoSchaduw);
            GUI.Label(new Rect(plek.x, plek.y - 1, plek.width, plek.height), "VELTAVAN", _logoGlans);
            GUI.Label(plek, "VELTAVAN", _logo);
        }

        /// De tip van dit moment; na een poos wordt een nieuwe gekozen.
        private string MenuTip()
        {
            // A new tip is chosen when none exists yet (negative _tipNr) or once MeldingDuur
            // seconds of real time have passed. Real time keeps running while the game's timeScale
            // is zero.
            if (_tipNr < 0 || Time.realtimeSinceStartup - _tipTijd > MeldingDuur)
            {
                // The integer Random.Range excludes its upper bound, so the key runs from tip_0 to
                // tip_19. The same tip can be drawn twice in a row.
                _tipNr = UnityEngine.Random.Range(0, 20);
                _tipTijd = Time.realtimeSinceStartup;
            }
            return Taal.T("tip_" + _tipNr);
        }

        private void TekenMenu(float breedte)
        {
            // Behind a game view the backdrop is almost opaque (alpha 0.86). Over the other
            // screens it is only a light tint (0.1).
            bool spelZichtbaar = _scherm == Scherm.Spel || _scherm == Scherm.Straat
                || _scherm == Scherm.Kaart || _scherm == Scherm.Startplek;
            Stijl.Vlak(new Rect(0, 0, breedte, Stijl.Basishoogte),
                new Color(0.02f, 0.017f, 0.014f, spelZichtbaar ? 0.86f : 0.1f));
            // Lichtversluiering links, zodat de titel op alle ondergronden afsteekt.
            Verloop(breedte * 0.55f, 0.85f);
            // Both styles are cached after the first draw and derived from the shared Stijl
            // styles.
            if (_menuTitel == null)
                _menuTitel = new GUIStyle(Stijl.Titel) { fontSize = 44, alignment = TextAnchor.MiddleLeft };
            if (_menuKnop == null)
                _menuKnop = new GUIStyle(Stijl.Kop) { fontSize = 19, alignment = TextAnchor.MiddleLeft, fontStyle = FontStyle.Normal };

            // The title goes over the backdrop and the gradient, so it is drawn after them.
            TekenTitel(breedte);

            // Links op het scherm, ruim onder de titel.
            Rect menu = new Rect(96, 210, 400, 460);

            // De tip, gecentreerd onder de titel.
            if (_menuTip == null)
            {
                _menuTip = new GUIStyle(Stijl.Klein) { fontSize = 17, fontStyle = FontStyle.Italic,
                    alignment = TextAnchor.UpperCenter, wordWrap = true };
                _menuTip.normal.textColor = new Color(0.85f, 0.77f, 0.6f);
            }
            // The tip is at most 640 wide but keeps 24 px free on each side. For example, at
            // breedte 600 it is 552 wide and starts at x 24.
            float tipB = Mathf.Min(640, breedte - 48f);
            GUI.Label(new Rect((breedte - tipB) / 2, 150, tipB, 48), MenuTip(), _menuTip);

            // knop acts as a layout cursor. The first button sits 56 below the menu top, and each
            // call to Knop moves the cursor 44 down. The order of Knop calls therefore fixes the
            // layout, and a button skipped by a short-circuited && takes no slot.
            Rect knop = new Rect(menu.x, menu.y + 56, 320, 36);
            // Knop draws the coloured rich-text label itself and lays an invisible button over the
            // same rect to catch the click. It returns true on the pass in which the button was
            // clicked.
            bool Knop(string tekst)
            {
                // De kleur volgt de cursor; een uitgeschakelde knop wordt grijs.
                bool oppas = knop.Contains(Event.current.mousePosition) && GUI.enabled;
                string kleur = !GUI.enabled ? "#6f685e" : oppas ? "#e3c27a" : "#d8c9a6";
                GUI.Label(new Rect(knop.x + 10, knop.y, knop.width, knop.height),
                    $"<color={kleur}>{tekst}</color>", _menuKnop);
                // A button with GUIStyle.none draws nothing but still obeys GUI.enabled, so a
                // greyed-out Knop cannot return true.
                bool wel = GUI.Button(knop, GUIContent.none, GUIStyle.none);
                knop.y += 44;
                return wel;
            }

            switch (_menudeel)
            {
                case Menudeel.Hoofd:
                    // "Continue" is offered only when both a token and a loaded character exist.
                    // Otherwise the first button starts a new character.
                    bool Inwachten = !string.IsNullOrEmpty(_api.Token) && _ik != null;
                    // The disabled state also covers the following log-in button and is cleared
                    // only after it. Both need _info and must not be pressed while a request is
                    // running.
                    GUI.enabled = !_bezig && _info != null;
                    if (Knop(Taal.T(Inwachten ? "verder_spelen" : "nieuw_personage")))
                    {
                        // The menu is closed before the screen or character flow changes. On the
                        // map or the game screen no screen switch is needed.
                        OpenMenu(false);
                        // Met token en personage gaat het verder in het spel;
                        // anders begint een nieuw personage.
                        if (!Inwachten) NieuwPersonage();
                        else if (_scherm != Scherm.Spel && _scherm != Scherm.Kaart) NaarScherm(Scherm.Spel);
                    }
                    // Zonder personage op dit apparaat: inloggen met een bestaand account.
                    if (!Inwachten && _info != null && Knop(Accountscherm.T("menu_ik_speel_al")))
                        _account.Openen(false, "", Accountscherm.Deel.IkSpeelAl);
                    // Resetting here keeps the remaining buttons usable while a request is busy.
                    GUI.enabled = true;
                    if (Inwachten && Knop(Accountscherm.T("menu_account")))
                        _account.Openen(true, _ik.straatnaam, Accountscherm.Deel.Koppelen);
                    if (Knop(Taal.T("instellingen"))) _menudeel = Menudeel.Instellingen;
                    if (Inwachten && Knop(Taal.T("account_verwijderen"))) _menudeel = Menudeel.Verwijderen;
                    if (Knop(Taal.T("bronnen"))) _menudeel = Menudeel.Bronnen;
                    // The quit button is not shown at all on mobile platforms, so it takes no
                    // layout slot there.
                    if (!Application.isMobilePlatform && Knop(Taal.T("afsluiten"))) Application.Quit();
                    break;
                case Menudeel.Instellingen:
                    // The language heading and its toggles are placed with manual offsets (26,
                    // then 52) because they are not Knop buttons.
                    GUI.Label(new Rect(knop.x, knop.y, knop.width, 22), Taal.T("taal"), Stijl.Kop);
                    knop.y += 26;
                    TekenTaalknoppen(new Rect(knop.x, knop.y, knop.width, 36));
                    knop.y += 52;
                    // The screen button appears only when Weergave.Heeft is true. It toggles the
                    // separate screen-settings dialog.
                    if (Weergave.Heeft && Knop(Taal.T("scherm"))) OpenScherminstellingen();
                    // Terug zit onderaan.
                    knop.y = menu.yMax - 66;
                    // Back is pinned at menu.yMax - 66, which is 210 + 460 - 66 = 604, whatever
                    // was drawn above it.
                    if (Knop(Taal.T("terug"))) _menudeel = Menudeel.Hoofd;
                    break;
                case Menudeel.Bronnen:
                    // The sources text gets a fixed 200-high label, and Back sits at the same
                    // fixed spot as in the settings.
                    GUI.Label(new Rect(menu.x + 30, knop.y, menu.width - 60, 200), Taal.T("bronnen_tekst"), Stijl.Klein);
                    knop.y = menu.yMax - 66;
                    if (Knop(Taal.T("terug"))) _menudeel = Menudeel.Hoofd;
                    break;
                case Menudeel.Verwijderen:
                    // The explanation is filled in with the character's street name, or with an
                    // empty string when no character is loaded.
                    GUI.Label(new Rect(menu.x + 30, knop.y, menu.width - 60, 110),
                        Taal.T("verwijderen_uitleg", _ik?.straatnaam ?? ""), Stijl.Tekst);
                    knop.y += 120;
                    // Only the confirm button is blocked while busy; Cancel stays available.
                    GUI.enabled = !_bezig;
                    if (Knop("<color=#c8553d>" + Taal.T("ja_verwijderen") + "</color>")) VerwijderAccount();
                    GUI.enabled = true;
                    if (Knop(Taal.T("annuleren"))) _menudeel = Menudeel.Hoofd;
                    break;
            }
        }

        /// Account weg: de rij in de database, het opgeslagen personage met hem.
        /// Daarna is dit apparaat weer vers — meteen naar nieuw personage.
        private void VerwijderAccount()
        {
            // The coroutine is handed to Doe. All local reset happens inside
            // VerwijderAccountVerzoek, and only after the server call succeeds.
            Doe(VerwijderAccountVerzoek());
        }

        /// Ingelogd met een bestaand account: nieuw token, en het personage opnieuw ontvangen.
        private void AccountBinnen(BinnenAntwoord antwoord)
        {
            // The new token comes first. _ik is cleared so the character is built again from the
            // response, and the seen-result counter restarts at 0.
            _api.Token = antwoord.token;
            _ik = null;
            _gezienUitslag = 0;
            _bezig = false;
            _melding = "";
            OpenMenu(false);
            // State is cleared and the screen set to Verbinden before Ontvang runs, so Ontvang
            // starts from a clean slate with the returned character.
            NaarScherm(Scherm.Verbinden);
            Ontvang(antwoord.ik);
        }

        /// Uitgelogd: terug naar verbinden, met het menu open.
        private void AccountUit()
        {
            // Token, character and typed name are all emptied. Unlike the log-in path, the menu is
            // left open on the connect screen.
            _api.Token = "";
            _ik = null;
            _straatnaam = "";
            NaarScherm(Scherm.Verbinden);
            OpenMenu(true);
        }

        private IEnumerator VerwijderAccountVerzoek()
        {
            // klaar is set only by the success callback. On failure the error text goes to
            // _melding instead.
            bool klaar = false;
            yield return _api.Post<Fout>("/api/account/verwijderen", null,
                _ => klaar = true, (code, tekst) => _melding = tekst);
            // _bezig is cleared after either outcome, so the menu buttons work again.
            _bezig = false;
            // On failure the token and character stay as they were and nothing is forgotten.
            if (!klaar) yield break;

            _api.Token = "";
            // Stored per-character data is keyed by street name, so it is removed before _ik is
            // cleared. This is skipped when no character was loaded.
            if (_ik != null)
            {
                Navigatie.Vergeet(_ik.straatnaam);
                Kennismaking.Vergeet(_ik.straatnaam);
                Hulp.Vergeet(_ik.straatnaam);
            }
            _ik = null;
            _straatnaam = "";
            // Clearing the distribution makes the next character start without points carried over
            // from a previous one.
            _verdeling.Clear();
            OpenMenu(false);
            NieuwPersonage();
        }

        /// De twee taalknoppen naast elkaar.
        private void TekenTaalknoppen(Rect r)
        {
            // Each button is half the width minus 2, and the second starts at half plus 2, leaving
            // a 4 px gap. For a width of 320, NL covers 0 to 158 and EN covers 162 to 320.
            foreach (var (code, x) in new[] { ("nl", 0f), ("en", r.width / 2 + 2) })
            {
                // The active language is marked with bold, coloured text; the other shows its
                // plain upper-case code.
                string label = code == Taal.Huidig ? $"<b><color=#c9a24f>{code.ToUpperInvariant()}</color></b>"
                    : code.ToUpperInvariant();
                if (GUI.Button(new Rect(r.x + x, r.y, r.width / 2 - 2, r.height), label, Stijl.Knop))
                    WisselTaal(code);
            }
        }

        /// Schermkiezer: eerst modus, dan welke standen daarbij gelden. Pas bij toepassen verandert er iets.
        private void OpenScherminstellingen()
        {
            // Each open or close toggles the dialog and reloads the choices from the current
            // screen. Any mode other than Windowed starts as full-screen window.
            _scherminstellingen = !_scherminstellingen;
            _kiesModus = Screen.fullScreenMode == FullScreenMode.Windowed ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow;
            _kiesResolutie = Weergave.Huidige();
        }

        private void TekenScherminstellingen(float breedte)
        {
            Rect kast = new Rect(breedte / 2 - 200, 110, 400, 500);
            Stijl.Verduister(breedte);
            Stijl.Vlak(kast, new Color(0.05f, 0.05f, 0.06f, 0.97f));
            GUI.Label(new Rect(kast.x + 20, kast.y + 12, kast.width - 40, 36), Taal.T("scherm"), Stijl.Titel);
            // The mode buttons change only the _kies fields. The actual screen is untouched until
            // Apply.
            foreach (var (modus, naam, x) in new[] { (FullScreenMode.FullScreenWindow, "volledig_scherm", 0f), (FullScreenMode.Windowed, "venster", 182f) })
            {
                string label = modus == _kiesModus ? $"<b><color=#c9a24f>{Taal.T(naam)}</color></b>" : Taal.T(naam);
                if (GUI.Button(new Rect(kast.x + 20 + x, kast.y + 58, 178, 32), label, Stijl.Knop))
                {
                    _kiesModus = modus;
                    var lijst = Weergave.Resoluties(modus == FullScreenMode.Windowed);
                    // When the current choice is missing from the new mode's list, the last entry
                    // is taken. An empty list leaves the choice unchanged.
                    if (!lijst.Contains(_kiesResolutie) && lijst.Count > 0) _kiesResolutie = lijst[lijst.Count - 1];
                }
            }
            GUI.Label(new Rect(kast.x + 20, kast.y + 102, kast.width - 40, 22), Taal.T("resolutie"), Stijl.Kop);
            // The list is fetched again on every pass and reversed for display. The last entry,
            // which the mode switch falls back to, therefore appears at the top.
            var standen = Weergave.Resoluties(_kiesModus == FullScreenMode.Windowed);
            standen.Reverse();
            Rect lijstje = new Rect(kast.x + 20, kast.y + 128, kast.width - 40, 290);
            // The scroll content has rows 32 high (a 30-high button plus a 2 gap) and is 20
            // narrower than the view to leave room for the scrollbar.
            Rect hapje = new Rect(0, 0, lijstje.width - 20, standen.Count * 32);
            // The scroll view is opened through Aanraak and must be closed by the
            // GUI.EndScrollView below.
            _resolutieScroll = Aanraak.BeginScrollView(lijstje, _resolutieScroll, hapje, false, false);
            for (int i = 0; i < standen.Count; i++)
            {
                Vector2Int s = standen[i];
                string stand = $"{s.x} × {s.y}";
                if (GUI.Button(new Rect(0, i * 32, hapje.width, 30), s == _kiesResolutie ? $"<b><color=#c9a24f>{stand}</color></b>" : stand, Stijl.Knop))
                    _kiesResolutie = s;
            }
            GUI.EndScrollView();
            if (GUI.Button(new Rect(kast.x + 20, kast.yMax - 56, 178, 36), Taal.T("toepassen"), Stijl.Knop))
            {
                // Only Apply passes the chosen resolution and mode to Weergave.Zet. Close discards
                // them.
                Weergave.Zet(_kiesResolutie, _kiesModus);
                _scherminstellingen = false;
            }
            if (GUI.Button(new Rect(kast.x + 202, kast.yMax - 56, 178, 36), Taal.T("sluiten"), Stijl.Knop))
                _scherminstellingen = false;
        }

        /// <summary>
        /// Shows the current message in a panel. The retry button is hidden while a connection
        /// attempt is busy, so Verbind cannot be started twice.
        /// </summary>
        private void TekenVerbinden(float breedte)
        {
            Rect kast = new Rect(breedte / 2 - 220, 260, 440, 170);
            Stijl.PaneelVlak(kast);
            GUI.Label(new Rect(kast.x, kast.y + 20, kast.width, 40), "VeltaVan", Stijl.Titel);
            GUI.Label(new Rect(kast.x + 20, kast.y + 70, kast.width - 40, 40), _melding, Stijl.Tekst);
            if (!_bezig && GUI.Button(new Rect(kast.x + 140, kast.y + 115, 160, 36), Taal.T("opnieuw"), Stijl.Knop))
                Verbind();
        }

        /// De drie stappen van het aanmaken bovenin de kast: naam, achtergrond, startplek.
        private static void Stappen(Rect r, int stap)
        {
            // Steps are numbered from 1. Index i + 1 is compared with stap to colour the current
            // step, the completed steps and the pending ones differently.
            string[] namen = { Taal.T("stap_naam"), Taal.T("stap_achtergrond"), Taal.T("stap_startplek") };
            // Three equal columns inside a 30 margin on each side: a 660-wide box gives (660 - 60)
            // / 3 = 200 per step.
            float breedte = (r.width - 60) / 3;
            for (int i = 0; i < 3; i++)
            {
                string kleur = i + 1 == stap ? "#c9a24f" : i + 1 < stap ? "#c3c7cc" : "#6b6f75";
                GUI.Label(new Rect(r.x + 30 + i * breedte, r.y + 12, breedte, 20), $"<color={kleur}>{i + 1}. {namen[i]}</color>", Stijl.Klein);
                // Het balkje: vol voor deze en de eerdere stappen, leeg voor wat nog komt.
                Stijl.Balk(new Rect(r.x + 30 + i * breedte, r.y + 32, breedte - 8, 3), i + 1 > stap ? 0f : 1f, Stijl.Goud);
            }
        }

        /// Past de benodigde maat niet, dan krimpt de hele GUI mee en staat hij verticaal in het midden.
        private static float Passend(float breedte, float nodigB, float nodigH)
        {
            // The scale is the smallest of 1, the width ratio and the height ratio, so the GUI
            // only ever shrinks. At full size the width comes back unchanged and the matrix is
            // left alone.
            float naar = Mathf.Min(1f, Mathf.Min(breedte / nodigB, Stijl.Basishoogte / nodigH));
            if (naar >= 1f) return breedte;
            // The scaled content is centred vertically by half the leftover height.
            float boven = Mathf.Max(0f, (Stijl.Basishoogte - nodigH * naar) / 2);
            // The caller receives a larger virtual width. For example, with a scale of 0.9 it lays
            // out in breedte / 0.9, which fills the screen again after scaling.
            GUI.matrix = Stijl.Matrix() * Matrix4x4.TRS(new Vector3(0, boven), Quaternion.identity, new Vector3(naar, naar, 1));
            return breedte / naar;
        }

        private void TekenNaam(float breedte)
        {
            Rect kast = new Rect(breedte / 2 - 330, 120, 660, 440);
            Stijl.PaneelVlak(kast);
            Stappen(kast, 1);
            GUI.Label(new Rect(kast.x + 30, kast.y + 52, kast.width - 60, 40), Taal.T("wie"), Stijl.Titel);
            GUI.Label(new Rect(kast.x + 30, kast.y + 96, kast.width - 60, 40), Taal.T("naam_uitleg"), Stijl.Klein);
            GUI.Label(new Rect(kast.x + 30, kast.y + 152, 120, 30), Taal.T("straatnaam"), new GUIStyle(Stijl.Tekst) { alignment = TextAnchor.MiddleLeft });
            // The text field accepts at most 20 characters.
            _straatnaam = GUI.TextField(new Rect(kast.x + 150, kast.y + 148, 340, 38), _straatnaam, 20);

            // Het zelfbeeld: chips om uit te kiezen; nog eens klikken zet de keuze uit.
            GUI.Label(new Rect(kast.x + 30, kast.y + 204, kast.width - 60, 24), Taal.T("zelfbeeld_vraag"), Stijl.Kop);
            float x = kast.x + 30, rij = kast.y + 232;
            // Chips flow left to right. When the next chip would cross the right edge minus 30, it
            // wraps to the left margin on a row 30 lower. Without server info the list is empty.
            foreach (Zelfbeeld z in _info?.zelfbeelden ?? Array.Empty<Zelfbeeld>())
            {
                float b = Stijl.ChipBreedte(z.naam) + 12;
                if (x + b > kast.xMax - 30) { x = kast.x + 30; rij += 30; }
                // Clicking the selected chip sets the choice back to an empty string; clicking
                // another chip replaces it.
                if (Stijl.ChipKnop(new Rect(x, rij, b, 26), z.naam, _zelfbeeld == z.id))
                    _zelfbeeld = _zelfbeeld == z.id ? "" : z.id;
                x += b + 6;
            }
            // The selected self-image is looked up again by id. The result is null when nothing or
            // an unknown id is chosen, and then no bonus line is drawn.
            Zelfbeeld gekozen = (_info?.zelfbeelden ?? Array.Empty<Zelfbeeld>()).FirstOrDefault(z => z.id == _zelfbeeld);
            if (gekozen != null)
                GUI.Label(new Rect(kast.x + 30, rij + 34, kast.width - 60, 22),
                    $"<i>{gekozen.uitleg}</i>  <color=#c9a24f>+{gekozen.bonus} {gekozen.stat}</color>", Stijl.Tekst);

            GUI.Label(new Rect(kast.x + 30, rij + 62, kast.width - 60, 22), $"<color=#c8553d>{_melding}</color>", Stijl.Klein);
            // A name counts as valid from 3 characters after trimming, so spaces alone do not
            // qualify.
            bool geldig = _straatnaam.Trim().Length >= 3;
            // Enter werkt als de knop Volgende.
            bool enter = geldig && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return;
            if (GUI.Button(new Rect(kast.x + 30, kast.yMax - 56, 300, 32), $"<color=#c9a24f>{Accountscherm.T("naam_ik_speel_al")}</color>", Stijl.KnopKlein))
                _account.Openen(false, "", Accountscherm.Deel.IkSpeelAl);
            // Disabling the button alone would not block Return, which is why the enter check
            // above also tests validity.
            GUI.enabled = geldig;
            // Either a click or Return clears the message and moves on to step 2.
            if (GUI.Button(new Rect(kast.xMax - 270, kast.yMax - 60, 240, 40), Taal.T("volgende"), Stijl.Knop) || enter)
            {
                _melding = "";
                NaarScherm(Scherm.Achtergrond);
            }
            GUI.enabled = true;
        }

        /// Stap 2: een achtergrond kiezen en de startpunten over de stats verdelen.
        private void TekenAchtergrond(float breedte)
        {
            // _info is read without a null check, so this screen expects the server info to be
            // loaded before it is shown.
            Rect kast = new Rect(breedte / 2 - 560, 10, 1120, 700);
            Stijl.PaneelVlak(kast);
            Stappen(kast, 2);
            GUI.Label(new Rect(kast.x + 30, kast.y + 44, kast.width - 60, 34), _straatnaam.Trim(), Stijl.Titel);
            GUI.Label(new Rect(kast.x + 30, kast.y + 78, kast.width - 60, 22), Taal.T("stats_uitleg", _info.start, _info.punten, _info.max_per_stat), Stijl.Klein);
            GUI.Label(new Rect(kast.x + 30, kast.y + 104, 400, 22), Taal.T("achtergrond_uitleg"), Stijl.Klein);

            // Vijf kaartjes per rij.
            int rijen = (_info.achtergronden.Length + 4) / 5;
            // Cards form a grid of five columns: column i % 5, row i / 5. The row count above
            // rounds up, so 7 backgrounds give (7 + 4) / 5 = 2 rows.
            for (int i = 0; i < _info.achtergronden.Length; i++)
                AchtergrondKaart(new Rect(kast.x + 30 + (i % 5) * 130, kast.y + 122 + (i / 5) * 112, 120, 108), _info.achtergronden[i]);

            // The stat list starts just below the last row of cards.
            float y = kast.y + 128 + rijen * 112;
            // over is the number of points still free. The heading switches style when it reaches
            // exactly 0.
            int over = _info.punten - _verdeling.Values.Sum();
            GUI.Label(new Rect(kast.x + 30, y, 400, 24), Taal.T("nog_verdelen", over), over == 0 ? Stijl.Kop : Stijl.Tekst);
            for (int i = 0; i < _info.stats.Length; i++)
            {
                StatInfo stat = _info.stats[i];
                float rij = y + 30 + i * 26;
                // A stat that is missing from the dictionary reads as 0.
                _verdeling.TryGetValue(stat.code, out int aantal);
                GUI.Label(new Rect(kast.x + 30, rij, 180, 24), stat.naam + " (" + stat.code + ")", Stijl.Tekst);
                GUI.Label(new Rect(kast.x + 210, rij, 80, 24), "<size=11>" + stat.groep + "</size>", Stijl.Klein);
                GUI.enabled = aantal > 0;
                // Shift removes 5 at once, never going below 0. For example, 3 with Shift becomes
                // 0.
                if (GUI.Button(new Rect(kast.x + 300, rij, 30, 24), "−", Stijl.Knop)) _verdeling[stat.code] = Math.Max(0, aantal - (Event.current.shift ? 5 : 1));
                GUI.enabled = aantal < _info.max_per_stat && over > 0;
                // Adding is capped by the free points and by the per-stat maximum. For example,
                // with 2 free, 9 spent, a maximum of 10 and Shift held: 9 + min(2, 5) = 11, capped
                // to 10.
                if (GUI.Button(new Rect(kast.x + 390, rij, 30, 24), "+", Stijl.Knop)) _verdeling[stat.code] = Math.Min(_info.max_per_stat, aantal + Math.Min(over, Event.current.shift ? 5 : 1));
                GUI.enabled = true;
                // The shown value is the base value plus the spent points; the bar shows the spent
                // part as a fraction of the maximum.
                GUI.Label(new Rect(kast.x + 332, rij, 56, 24), $"{_info.start + aantal}", new GUIStyle(Stijl.Kop) { alignment = TextAnchor.MiddleCenter });
                Stijl.Balk(new Rect(kast.x + 432, rij + 8, 196, 8), (float)aantal / _info.max_per_stat, Stijl.Goud);
            }
            TekenInstap(new Rect(kast.x + 680, kast.y + 104, kast.width - 710, kast.height - 170));
            if (GUI.Button(new Rect(kast.x + 30, kast.yMax - 56, 160, 40), Taal.T("vorige_stap"), Stijl.Knop)) NaarScherm(Scherm.Naam);
            // The next step opens only when every point has been spent.
            GUI.enabled = over == 0;
            if (GUI.Button(new Rect(kast.xMax - 270, kast.yMax - 56, 240, 40), Taal.T("kies_startplek"), Stijl.Knop)) NaarScherm(Scherm.Startplek);
            GUI.enabled = true;
        }

        private void AchtergrondKaart(Rect k, Achtergrond a)
        {
            // Both styles are shared by all cards and built once. Their font sizes are reset for
            // each card further down.
            _kaartNaam = _kaartNaam ?? new GUIStyle(Stijl.Kop)
            {
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false, clipping = TextClipping.Overflow,
            };
            _kaartOnder = _kaartOnder ?? new GUIStyle(Stijl.Midden) { fontSize = 10, wordWrap = true, alignment = TextAnchor.UpperCenter };

            bool gekozen = _achtergrondId == a.id;
            bool zwevend = k.Contains(Event.current.mousePosition);
            // Three background shades: selected, hovered, and neither.
            Stijl.Vlak(k, gekozen ? new Color(0.23f, 0.18f, 0.1f, 0.95f) : zwevend ? new Color(0.12f, 0.1f, 0.08f, 0.95f) : new Color(0.06f, 0.05f, 0.04f, 0.95f));
            // Een plaatje per achtergrond, met de naam eronder.
            Rect bm = new Rect(k.x + 3, k.y + 3, k.width - 6, 60);
            BeeldBank.TekenOfLetter(bm, BeeldBank.Achtergrond(a.id), a.naam, false);
            // The image is dimmed unless the card is selected or hovered.
            if (!gekozen && !zwevend) Stijl.Vlak(bm, new Color(0f, 0f, 0f, 0.25f));
            // Each card starts again at size 13, because the shared style still has the previous
            // card's size. The name then shrinks one point at a time, down to 9, until it fits the
            // width.
            _kaartNaam.fontSize = 13;
            while (_kaartNaam.fontSize > 9 && _kaartNaam.CalcSize(Stijl.Inhoud(a.naam)).x > k.width - 6) _kaartNaam.fontSize--;
            _kaartNaam.normal.textColor = gekozen ? Stijl.GoudLicht : Stijl.Wit;
            GUI.Label(new Rect(k.x, k.y + 64, k.width, 16), a.naam, _kaartNaam);
            // Waar de achtergrond bij past, zo klein als nodig om in het kaartje te passen.
            _kaartOnder.fontSize = 10;
            while (_kaartOnder.fontSize > 7 && _kaartOnder.CalcHeight(Stijl.Inhoud(a.past_bij), k.width - 6) > 25) _kaartOnder.fontSize--;
            // The fit text is shrunk in the same way, down to size 7, until its wrapped height is
            // at most 25.
            GUI.Label(new Rect(k.x + 3, k.y + 80, k.width - 6, 26), a.past_bij, _kaartOnder);
            BeeldBank.Rand(k, gekozen ? Stijl.Goud : (zwevend ? new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.6f) : Stijl.Rand), gekozen ? 2 : 1);
            // An invisible button over the whole card picks the background; it is drawn last so it
            // covers the image and labels.
            if (GUI.Button(k, GUIContent.none, GUIStyle.none)) KiesAchtergrond(a);
        }

        /// <summary>
        /// Draws the introduction heading and text. The label height comes from Stijl.Hoogte for
        /// the available width, so the text wraps without clipping.
        /// </summary>
        private static void TekenInstap(Rect r)
        {
            GUI.Label(new Rect(r.x, r.y, r.width, 22), Taal.T("instap_kop"), Stijl.Kop);
            string tekst = Taal.T("instap_tekst");
            GUI.Label(new Rect(r.x, r.y + 28, r.width, Stijl.Hoogte(tekst, Stijl.Tekst, r.width)), tekst, Stijl.Tekst);
        }

        /// <summary>
        /// Choosing a background replaces the whole distribution with its preset points. Stats that
        /// are not in the preset drop to 0, so earlier manual choices are lost.
        /// </summary>
        private void KiesAchtergrond(Achtergrond a)
        {
            _achtergrondId = a.id;
            // De verdeling begint opnieuw met die van de gekozen achtergrond.
            _verdeling.Clear();
            foreach (Punten punten in a.verdeling) _verdeling[punten.stat] = punten.punten;
        }

        // Het pad waarmee de klussenlijst bij de server wordt opgevraagd, met sortering en filters.
        private string LijstPad()
        {
            // Maps the sort choice to its query value; any other value, including the default,
            // sends "geld".
            string s = (_sortering switch
            {
                Sortering.Ervaring => "xp", Sortering.Kans => "kans", Sortering.Hitte => "hitte",
                Sortering.Loopbaan => "loopbaan", Sortering.Uur => "uur", Sortering.Geen => "geen",
                _ => "geld",
            });
            // The text filters are URL-escaped; _schaal and _aantal are inserted as they are.
            string pad = $"/api/klussen?schaal={_schaal}&sorteer={s}&loopbaan={UnityEngine.Networking.UnityWebRequest.EscapeURL(_loopbaanFilter)}";
            // Zoek en het aantal rijen gaan mee naar de server.
            pad += $"&zoek={UnityEngine.Networking.UnityWebRequest.EscapeURL(_zoek.Trim())}&aantal={_aantal}&waar={(_alleWijken ? "alles" : "wijk")}";
            // Op straat (niet op het platteland) gaat ook de huidige positie mee.
            if (_straat != null && _straat.Actief && !_straat.OpPlatteland)
            {
                // The position is stored so that VerversLijst can measure how far the player has
                // moved since this fetch.
                _lijstPos = _straat.Positie;
                // The first character of the Positie string is dropped so that it can be joined on
                // with "&".
                pad += "&" + Positie(null).Substring(1);
            }
            return pad;
        }

        private void VerversLijst()
        {
            // Only one list request runs at a time, and nothing is fetched without a character or
            // API.
            if (_lijstBezig || _ik == null || _api == null) return;
            // Wacht even op het einde van het typen, zodat er niet bij elke toets
            // een nieuw verzoek de deur uit gaat.
            bool zoekstil = _zoek == _gezochtOp || Time.realtimeSinceStartup - _zoekGetypt > 0.4f;
            // Op straat: ben je ver genoeg verplaatst, dan opnieuw ophalen.
            if (_straat != null && _straat.Actief)
                if ((_straat.Positie - _lijstPos).magnitude > 25f && Time.realtimeSinceStartup - _lijstOpgehaald > 2f)
                    _lijstVuil = true;
            // A fetch needs typing to have paused for 0.4 s (or an unchanged query) and either the
            // dirty flag or more than 15 s since the last fetch. For example, moving 30 units 3 s
            // after a fetch marks the list dirty and triggers a new request.
            if (!zoekstil || (!_lijstVuil && Time.realtimeSinceStartup - _lijstOpgehaald <= 15)) return;
            // The flags are set before the request starts, so later passes neither start a second
            // request nor fetch the same query twice.
            _lijstBezig = true;
            _lijstVuil = false;
            _gezochtOp = _zoek;
            // Both callbacks clear the busy flag and stamp the time, so a failure waits 15 s
            // before retrying and keeps the old list.
            StartCoroutine(_api.Get<KlussenAntwoord>(LijstPad(),
                l => { _lijst = l; _lijstBezig = false; _lijstOpgehaald = Time.realtimeSinceStartup; },
                (code, t) => { _lijstBezig = false; _lijstOpgehaald = Time.realtimeSinceStartup; }));
        }

        // Breedte van de linker- en rechterkolom; op een vol aanraakscherm bijna de hele breedte.
        private static float LinksB => Aanraak.Vol ? Aanraak.Breedte - 24f : 300f;
        /// <summary>
        /// On a normal screen the right column is at most 590 wide and always leaves 24 px margin.
        /// </summary>
        private static float RechtsB => Aanraak.Vol ? Aanraak.Breedte - 24f : Mathf.Min(590, Aanraak.Breedte - 24f);
        // Een dichtgeklapte kolom houdt alleen de rand over.
        private float LB => _linksDicht ? Rand : LinksB;
        /// <summary>
        /// A collapsed column shrinks to the width of Rand.
        /// </summary>
        private float RB => _rechtsDicht ? Rand : RechtsB;
        /// <summary>
        /// On a full touch screen a panel counts as full as soon as at least one of the two columns
        /// is open.
        /// </summary>
        private bool PaneelVol => Aanraak.Vol && (!_linksDicht || !_rechtsDicht);
        // Ruimte voor de status naast een vol paneel.
        private float StatusRuimte => PaneelVol ? 100 : 0;
        // Breedte van het sluit-tabje, alleen op een vol aanraakscherm.
        private static float SluitTabB => Aanraak.Vol ? Mathf.Max(26, Aanraak.Tik(34)) + 10 : 0;
    }
}
