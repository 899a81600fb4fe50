/*
 * Draws an immediate-mode account window with four tabs: link a device, enter a link or recovery
 * code, manage the recovery code, and sign out devices. Each action sets _bezig, starts an Api
 * request through the injected coroutine starter and handles the reply in a callback. Fout ends
 * the busy state and shows the server text in _melding. Teken runs every GUI pass, reads the
 * fields those callbacks write and disables controls while a request is pending. Openen must be
 * called before anything is drawn, and all visible text goes through T and the two language
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Account spelen op meer apparaten: eerste apparaat, koppelcode, herstelcode en apparaten afmelden.
    /// </summary>
    public sealed class Accountscherm
    {
        /// <summary>
        /// Tab order here matches the label array in Teken, because the selected tab index is cast
        /// straight to Deel.
        /// </summary>
        public enum Deel { Koppelen, IkSpeelAl, Herstelcode, Apparaten }

        readonly Api _api;
        /// <summary>
        /// Runs the request enumerators built by Api; the screen itself only hands them to this
        /// starter.
        /// </summary>
        readonly Func<System.Collections.IEnumerator, Coroutine> _start;

        /// <summary>
        /// Teken draws nothing while false; VoerIn can set it back to true to keep the window up
        /// after a recovery.
        /// </summary>
        public bool Open { get; private set; }
        public Deel Huidig { get; set; }

        /// <summary>Wat de server terugstuurde na koppelen of herstellen.</summary>
        public Action<BinnenAntwoord> Binnen;
        /// <summary>
        /// Invoked only when the reply says this very device was signed out, after the window has
        /// closed.
        /// </summary>
        public Action Uitgelogd;

        /// <summary>
        /// Without a login only the IkSpeelAl tab is reachable and no tab bar is drawn.
        /// </summary>
        bool _ingelogd;
        string _naam = "";
        /// <summary>
        /// Single-request guard: every action returns early while it is set, and Teken disables
        /// controls. Each success callback and Fout clear it.
        /// </summary>
        bool _bezig;
        /// <summary>
        /// Shown in red at the bottom of the window; cleared on each new action and on a tab
        /// change.
        /// </summary>
        string _melding = "";

        // koppelen
        bool _herstelModus;
        string _invoer = "";
        Koppelcode _code;
        /// <summary>
        /// Expiry moment on the Time.realtimeSinceStartup clock, so the countdown is not affected
        /// by Time.timeScale.
        /// </summary>
        float _codeTot;

        // herstelcode
        bool _bevestig;
        /// <summary>
        /// Plain code from the server, kept only until the player confirms saving it or the window
        /// closes.
        /// </summary>
        string _nieuweHerstelcode;

        // apparaten
        AccountOverzicht _overzicht;
        /// <summary>
        /// Id of the device row waiting for its confirming second click; -1 means no row is
        /// waiting.
        /// </summary>
        int _afmeldenId = -1;
        Vector2 _scroll;

        /// <summary>
        /// Built on the first Teken call and used by TekenCode, which only Teken's tabs call.
        /// </summary>
        GUIStyle _codeStijl;

        public Accountscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Resets the message, confirmations and typed input on every open. A player without a
        /// login always lands on the IkSpeelAl tab, whatever deel asks for. Only a logged-in player
        /// triggers the overview fetch.
        /// </summary>
        public void Openen(bool ingelogd, string naam, Deel deel)
        {
            Open = true;
            _ingelogd = ingelogd;
            _naam = naam ?? "";
            Huidig = ingelogd ? deel : Deel.IkSpeelAl;
            _melding = "";
            _bevestig = false;
            _afmeldenId = -1;
            _invoer = "";
            _herstelModus = false;
            if (ingelogd) Ververs();
        }

        /// <summary>
        /// Drops the link code and the shown recovery code so neither reappears on the next open;
        /// clearing keyboardControl takes focus away from the code field.
        /// </summary>
        public void Sluit()
        {
            Open = false;
            _nieuweHerstelcode = null;
            _code = null;
            GUIUtility.keyboardControl = 0;
        }

        /// <summary>
        /// Error callback shared by all actions; the status code is ignored and only the text is
        /// shown.
        /// </summary>
        void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        /// <summary>
        /// Fetches the account overview; a failure is ignored, which leaves the previous overview
        /// in place.
        /// </summary>
        void Ververs()
        {
            _start(_api.Get<AccountOverzicht>("/api/account", overzicht => _overzicht = overzicht, (_, __) => { }));
        }

        /// <summary>
        /// Requests a fresh link code. Example: a reply with seconden 600 at realtime 50 makes the
        /// code valid until 650.
        /// </summary>
        public void MaakKoppelcode()
        {
            if (_bezig) return;
            _bezig = true; _melding = "";
            _start(_api.Post<Koppelcode>("/api/account/koppelcode", null, code =>
            {
                _bezig = false;
                _code = code;
                _codeTot = Time.realtimeSinceStartup + code.seconden;
            }, Fout));
        }

        /// <summary>
        /// After a new code arrives, the overview is also refreshed so the Herstelcode tab switches
        /// to the "since" status.
        /// </summary>
        public void MaakHerstelcode()
        {
            if (_bezig) return;
            _bezig = true; _melding = ""; _bevestig = false;
            _start(_api.Post<Herstelcode>("/api/account/herstelcode", null, h =>
            {
                _bezig = false;
                _nieuweHerstelcode = h.code;
                Ververs();
            }, Fout));
        }

        /// <summary>
        /// Sends the typed code to the recovery or link endpoint. On success the player counts as
        /// logged in under the returned street name, and Binnen receives the reply. If the reply
        /// carries a new recovery code, the window stays open on the Herstelcode tab to show it;
        /// otherwise it closes.
        /// </summary>
        public void VoerIn(string code, bool herstel)
        {
            if (_bezig) return;
            _bezig = true; _melding = "";
            string pad = herstel ? "/api/account/herstellen" : "/api/account/koppelen";
            _start(_api.Post<BinnenAntwoord>(pad, new CodeInvoer { code = code }, a =>
            {
                _bezig = false;
                _invoer = "";
                _ingelogd = true;
                // A reply without ik leaves the name empty.
                _naam = a.ik?.straatnaam ?? "";
                Binnen?.Invoke(a);
                if (!string.IsNullOrEmpty(a.herstelcode))
                {
                    _nieuweHerstelcode = a.herstelcode;
                    Huidig = Deel.Herstelcode;
                    Open = true;
                    Ververs();
                    return;
                }
                Sluit();
            }, Fout));
        }

        /// <summary>
        /// Signs out one device. If the reply marks the calling device itself, the window closes
        /// and Uitgelogd fires; otherwise the returned overview replaces the list.
        /// </summary>
        void Afmelden(int id)
        {
            if (_bezig) return;
            _bezig = true; _melding = "";
            _start(_api.Post<AccountOverzicht>($"/api/account/apparaten/{id}/afmelden", null, overzicht =>
            {
                _bezig = false;
                _afmeldenId = -1;
                if (overzicht.zelf)
                {
                    Sluit();
                    Uitgelogd?.Invoke();
                    return;
                }
                _overzicht = overzicht;
            }, Fout));
        }

        /// <summary>
        /// Signs out every device except this one and reports the count from the reply; for
        /// example, 2 gives "2 device(s) signed out." in English.
        /// </summary>
        void AnderenAfmelden()
        {
            if (_bezig) return;
            _bezig = true; _melding = "";
            _start(_api.Post<AccountOverzicht>("/api/account/afmelden-anderen", null, overzicht =>
            {
                _bezig = false;
                _bevestig = false;
                _overzicht = overzicht;
                _melding = T("anderen_afgemeld", overzicht.afgemeld);
            }, Fout));
        }

        // tekenen

        public void Teken(float breedte)
        {
            // Called each GUI pass; the window frame's close control shuts the screen before
            // anything else is drawn.
            if (!Open) return;
            var rect = Stijl.Venster(breedte, 620, T(_ingelogd ? "titel" : "titel_ik_speel_al"), out bool sluit, null, null);
            if (sluit) { Sluit(); return; }

            // Large, centred, single-line style for link and recovery codes.
            _codeStijl ??= new GUIStyle(Stijl.Titel)
            {
                font = Resources.Load<Font>("Lettertypen/Cinzel"),
                fontSize = 40,
                alignment = TextAnchor.MiddleCenter,
                wordWrap = false,
            };

            // Content sits 24 in from each side, and y starts below the window's title area.
            float x = rect.x + 24, w = rect.width - 48;
            float y = rect.y + 52 + 4;

            if (_ingelogd)
            {
                // Switching tabs clears the message and any pending confirmations, so they do not
                // carry over to another tab.
                string[] deel = { T("deel_koppelen"), T("deel_ik_speel_al"), T("deel_herstel"), T("deel_apparaten") };
                int keuze = (int)Huidig;
                int nieuw = Stijl.Tabs(x, ref y, x + w, deel, keuze, Aanraak.Tik(30));
                if (nieuw != keuze)
                {
                    Huidig = (Deel)nieuw;
                    _melding = "";
                    _bevestig = false;
                    _afmeldenId = -1;
                }
            }

            // Leaves 44 at the bottom for the message line drawn at yMax - 40.
            var midden = new Rect(x, y, w, rect.yMax - y - 44);

            // Disables every control in the tab while a request runs, then re-enables so later GUI
            // code is unaffected.
            GUI.enabled = !_bezig;
            switch (Huidig)
            {
                case Deel.Koppelen: TekenKoppelen(midden); break;
                case Deel.IkSpeelAl: TekenIkSpeelAl(midden); break;
                case Deel.Herstelcode: TekenHerstel(midden); break;
                case Deel.Apparaten: TekenApparaten(midden); break;
            }
            GUI.enabled = true;

            if (!string.IsNullOrEmpty(_melding))
                GUI.Label(new Rect(x, rect.yMax - 40, w, 36), "<color=#c8553d>" + _melding + "</color>", Stijl.Klein);
        }

        /// <summary>
        /// Draws wrapped text at y and returns the y for the next element: the measured height plus
        /// 10 spacing.
        /// </summary>
        float Tekst(Rect r, float y, string tekst, GUIStyle stijl = null)
        {
            stijl ??= Stijl.Tekst;
            float h = Stijl.Hoogte(tekst, stijl, r.width);
            GUI.Label(new Rect(r.x, y, r.width, h), tekst, stijl);
            return y + h + 10;
        }

        /// <summary>
        /// Button width is the larger of breedte and the text width, capped at the area width;
        /// returns true on the click pass.
        /// </summary>
        bool Knop(Rect r, float y, string tekst, float breedte = 260)
        {
            return GUI.Button(new Rect(r.x, y, Mathf.Min(r.width, Mathf.Max(breedte, Stijl.KnopBreedte(tekst))), Aanraak.Tik(38)), tekst, Stijl.Knop);
        }

        /// <summary>
        /// Draws the code in a 70-high panel with a copy button below and advances y past both;
        /// copying clears any message.
        /// </summary>
        void TekenCode(Rect r, ref float y, string code)
        {
            var vak = new Rect(r.x, y, r.width, 70);
            Stijl.PaneelVlak(vak, new Color(0.08f, 0.065f, 0.045f, 1f));
            GUI.Label(vak, code, _codeStijl);
            y += 80;
            if (GUI.Button(new Rect(r.x, y, Mathf.Max(140, Stijl.KnopBreedte(T("kopieren"))), Aanraak.Tik(30)), T("kopieren"), Stijl.KnopKlein))
            {
                GUIUtility.systemCopyBuffer = code;
                _melding = "";
            }
            y += Aanraak.Tik(30) + 12;
        }

        /// <summary>
        /// Handles three states: no code yet, a valid code with a countdown, or an expired code.
        /// The button label depends on whether a valid code exists.
        /// </summary>
        void TekenKoppelen(Rect r)
        {
            float y = Tekst(r, r.y, T("koppelen_uitleg"));
            bool geldig = _code != null && Time.realtimeSinceStartup < _codeTot;

            if (geldig)
            {
                TekenCode(r, ref y, _code.code);
                // Remaining seconds, rounded up. For example, 125 shows "2:05", since 125 / 60 = 2
                // and 125 % 60 = 5, padded to two digits.
                int over = Mathf.CeilToInt(_codeTot - Time.realtimeSinceStartup);
                y = Tekst(r, y, T("code_geldig", over / 60, (over % 60).ToString("00", CultureInfo.InvariantCulture)), Stijl.Klein);
            }
            else if (_code != null)
            {
                y = Tekst(r, y, T("code_verlopen"), Stijl.Klein);
            }

            if (Knop(r, y, T(geldig ? "nieuwe_code" : "code_maken"))) MaakKoppelcode();
            y += Aanraak.Tik(38) + 16;

            Tekst(r, y, T("koppelen_stappen"), Stijl.Klein);
        }

        void TekenIkSpeelAl(Rect r)
        {
            float y = r.y;

            if (Stijl.ChipKnop(new Rect(r.x, y, 150, Aanraak.Tik(28)), T("met_koppelcode"), !_herstelModus)) _herstelModus = false;
            if (Stijl.ChipKnop(new Rect(r.x + 156, y, 150, Aanraak.Tik(28)), T("met_herstelcode"), _herstelModus)) _herstelModus = true;
            y += Aanraak.Tik(28) + 12;

            y = Tekst(r, y, T(_herstelModus ? "herstel_invoer_uitleg" : "koppel_invoer_uitleg"));

            GUI.SetNextControlName("accountcode");
            // Input is capped at 24 characters and uppercased on each pass.
            _invoer = GUI.TextField(new Rect(r.x, y, Mathf.Min(r.width, 360), Aanraak.Tik(40)), _invoer, 24).ToUpperInvariant();
            y += Aanraak.Tik(40) + 12;

            // Only letters and digits count, so separators are allowed: "ABCD-1234" counts 8 and
            // is ready as a link code.
            int lengte = 0;
            foreach (char c in _invoer) if (char.IsLetterOrDigit(c)) lengte++;
            bool klaar = lengte == (_herstelModus ? 16 : 8);

            // Return submits like the button, but only when the code length is complete and
            // controls are enabled.
            bool enter = klaar && Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return;

            // Keeps the busy-state enable flag so the submit button is off when either busy or
            // incomplete, then restores that flag.
            bool aan = GUI.enabled;
            GUI.enabled = aan && klaar;
            if (Knop(r, y, T(_herstelModus ? "herstellen" : "koppelen")) || (enter && GUI.enabled)) VoerIn(_invoer, _herstelModus);
            GUI.enabled = aan;
            y += Aanraak.Tik(38) + 16;

            if (_ingelogd)
            {
                // The stronger warning appears only once the overview shows at most one device and
                // no recovery code.
                bool hard = _overzicht != null && _overzicht.apparaten != null && _overzicht.apparaten.Length <= 1 && !_overzicht.herstelcode;
                y = Tekst(r, y, T(hard ? "wissel_waarschuwing_hard" : "wissel_waarschuwing", _naam), Stijl.Klein);
            }
            else
            {
                Tekst(r, y, T("nieuw_hier"), Stijl.Klein);
            }
        }

        void TekenHerstel(Rect r)
        {
            float y = r.y;

            if (!string.IsNullOrEmpty(_nieuweHerstelcode))
            {
                y = Tekst(r, y, T("herstel_bewaar"));
                TekenCode(r, ref y, _nieuweHerstelcode);
                y = Tekst(r, y, T("herstel_eenmalig"), Stijl.Klein);
                // Once cleared, the screen holds no other copy of the code.
                if (Knop(r, y, T("bewaard"))) _nieuweHerstelcode = null;
                return;
            }

            y = Tekst(r, y, T("herstel_uitleg"));

            // herstelcode_sinds is shown as a local date; an unparsable value leaves the date
            // blank.
            bool heeft = _overzicht != null && _overzicht.herstelcode;
            string status = heeft
                ? T("herstel_sinds", Datum(_overzicht.herstelcode_sinds))
                : "<color=#e3c27a>" + T("herstel_geen") + "</color>";
            y = Tekst(r, y, status, Stijl.Klein);

            if (heeft && !_bevestig)
            {
                if (Knop(r, y, T("herstel_nieuw"))) _bevestig = true;
                return;
            }

            if (heeft)
            {
                y = Tekst(r, y, T("herstel_nieuw_zeker"), Stijl.Klein);
                if (Knop(r, y, T("herstel_ja"), 200)) MaakHerstelcode();
                if (GUI.Button(new Rect(r.x + 212, y, 140, Aanraak.Tik(38)), T("annuleren"), Stijl.Knop)) _bevestig = false;
                return;
            }

            if (Knop(r, y, T("herstel_maken"))) MaakHerstelcode();
        }

        /// <summary>
        /// Lists devices in a scroll view that fills the tab minus room for the bottom button, but
        /// is at least one row high.
        /// </summary>
        void TekenApparaten(Rect r)
        {
            float y = Tekst(r, r.y, T("apparaten_uitleg"), Stijl.Klein);
            var lijst = _overzicht?.apparaten ?? Array.Empty<ApparaatRij>();

            if (_overzicht == null)
            {
                Stijl.Leeg(new Rect(r.x, y, r.width, 40), T("laden"));
                return;
            }

            float rij = Aanraak.Tik(58);
            float knopHoogte = Aanraak.Tik(38) + 16;
            var vensterRect = new Rect(r.x, y, r.width, Mathf.Max(rij, r.yMax - y - knopHoogte));

            // Content is 18 narrower than the view to leave room for the vertical scrollbar; its
            // height is one row per device.
            _scroll = Aanraak.BeginScrollView(vensterRect, _scroll,
                new Rect(0, 0, vensterRect.width - 18, lijst.Length * rij), false, false);

            for (int i = 0; i < lijst.Length; i++)
            {
                var a = lijst[i];
                // Rows are drawn 4 shorter than their spacing, leaving a gap between them.
                var r0 = new Rect(0, i * rij, vensterRect.width - 18, rij - 4);
                Stijl.RijVlak(r0, i);

                string naam = PlatformNaam(a.platform) + (a.dit ? "  <color=#c9a24f>· " + T("dit_apparaat") + "</color>" : "");
                GUI.Label(new Rect(r0.x + 12, r0.y + 6, r0.width - 160, 22), naam, Stijl.KopRegel);

                // An empty kind reads as first device; any other kind builds a soort_ key, and a
                // kind without a table entry shows that raw key.
                string soort = T("soort_" + (string.IsNullOrEmpty(a.soort) ? "eerste" : a.soort));
                string sinds = (string.IsNullOrEmpty(a.naam) ? "" : a.naam + " · ") + soort + " · " + T("gezien", Geleden(a.gezien));
                GUI.Label(new Rect(r0.x + 12, r0.y + 28, r0.width - 160, 20), Stijl.Afkappen(sinds, Stijl.KleinRegel, r0.width - 160), Stijl.KleinRegel);

                var knop = new Rect(r0.xMax - 140, r0.y + (r0.height - Aanraak.Tik(30)) / 2, 130, Aanraak.Tik(30));
                // Sign-out takes two clicks. The first marks this row and, for this device,
                // explains that it means logging out; the second sends the request.
                if (_afmeldenId == a.id)
                {
                    if (GUI.Button(knop, "<color=#c8553d>" + T(a.dit ? "ja_uitloggen" : "ja_afmelden") + "</color>", Stijl.KnopKlein)) Afmelden(a.id);
                }
                else if (GUI.Button(knop, T("afmelden"), Stijl.KnopKlein))
                {
                    _afmeldenId = a.id;
                    _melding = a.dit ? T("zelf_afmelden_uitleg") : "";
                }
            }

            GUI.EndScrollView();

            float ky = vensterRect.yMax + 12;
            // The sign-out-all-others button appears only with more than one device, again behind
            // a confirming second click.
            if (lijst.Length > 1)
            {
                if (!_bevestig)
                {
                    if (Knop(r, ky, T("anderen_afmelden"))) _bevestig = true;
                }
                else
                {
                    if (Knop(r, ky, "<color=#c8553d>" + T("anderen_zeker") + "</color>")) AnderenAfmelden();
                }
            }
        }

        // opmaak

        public static string PlatformNaam(string platform)
        {
            // Maps known platform codes to display names; anything else, including null, gets the
            // translated generic device word.
            switch (platform)
            {
                case "windows": return "Windows";
                case "mac": return "Mac";
                case "linux": return "Linux";
                case "android": return "Android";
                case "iphone": return "iPhone";
                case "ipad": return "iPad";
                case "editor": return "Unity Editor";
                default: return T("onbekend_apparaat");
            }
        }

        /// <summary>
        /// Parses with the invariant culture; a time without a zone is taken as UTC, and the result
        /// is kept in UTC.
        /// </summary>
        static bool Tijd(string iso, out DateTime t) =>
            DateTime.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out t);

        /// <summary>
        /// Formats as day, short month and year in local time, with Dutch months when the language
        /// is nl and British English otherwise; unparsable input gives an empty string.
        /// </summary>
        static string Datum(string iso)
        {
            if (!Tijd(iso, out var t)) return "";
            var lokaal = t.ToLocalTime();
            return lokaal.ToString("d MMM yyyy", Taal.Huidig == "nl" ? CultureInfo.GetCultureInfo("nl-NL") : CultureInfo.GetCultureInfo("en-GB"));
        }

        /// <summary>
        /// Age measured against the current UTC time; unparsable input gives an empty string.
        /// </summary>
        public static string Geleden(string iso)
        {
            if (!Tijd(iso, out var t)) return "";
            return GeledenVan((DateTime.UtcNow - t).TotalSeconds);
        }

        /// <summary>
        /// Under ten minutes reads as just now; beyond that it shows truncated whole minutes, hours
        /// or days. For example, 1800 gives 30 min, 7200 gives 2 h and 200000 gives 2 days.
        /// </summary>
        public static string GeledenVan(double seconden)
        {
            if (seconden < 60 * 10) return T("net");
            if (seconden < 3600) return T("min_geleden", (int)(seconden / 60));
            if (seconden < 86400) return T("uur_geleden", (int)(seconden / 3600));
            return T("dagen_geleden", (int)(seconden / 86400));
        }

        // vertalingen

        public static IEnumerable<string> Sleutels(bool nl) => (nl ? NlTeksten : EnTeksten).Keys;

        /// <summary>
        /// Picks the table by Taal.Huidig, English for anything but "nl"; an unknown key returns
        /// the key itself.
        /// </summary>
        public static string T(string sleutel)
        {
            bool nl = Taal.Huidig == "nl";
            return (nl ? NlTeksten : EnTeksten).TryGetValue(sleutel, out var t) ? t : sleutel;
        }

        /// <summary>
        /// Fills the translated text's {0}, {1} placeholders with the values in order.
        /// </summary>
        public static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

        /// <summary>
        /// Dutch texts; {0} and {1} mark values passed to T.
        /// </summary>
        static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Account",
            ["titel_ik_speel_al"] = "Ik speel al",
            ["deel_koppelen"] = "Apparaat koppelen",
            ["deel_ik_speel_al"] = "Ik speel al",
            ["deel_herstel"] = "Herstelcode",
            ["deel_apparaten"] = "Mijn apparaten",

            ["koppelen_uitleg"] = "Je voortgang volgt je op elk apparaat: telefoon, tablet en pc. Maak hier een code en voer die op je andere apparaat in.",
            ["koppelen_stappen"] = "Op het andere apparaat: Menu › Ik speel al (of Account › Ik speel al) en de code invoeren. De code werkt tien minuten en één keer.",
            ["code_maken"] = "Code maken",
            ["nieuwe_code"] = "Nieuwe code",
            ["code_geldig"] = "Nog {0}:{1} geldig, één keer te gebruiken.",
            ["code_verlopen"] = "De code is verlopen. Maak een nieuwe.",
            ["kopieren"] = "Kopiëren",

            ["met_koppelcode"] = "Koppelcode",
            ["met_herstelcode"] = "Herstelcode",
            ["koppel_invoer_uitleg"] = "Maak op je andere apparaat een code (Menu › Account › Apparaat koppelen) en voer hem hier in.",
            ["herstel_invoer_uitleg"] = "Apparaat kwijt? Voer je herstelcode van 16 tekens in. Daarna krijg je meteen een nieuwe.",
            ["koppelen"] = "Koppelen",
            ["herstellen"] = "Herstellen",
            ["nieuw_hier"] = "Nog nooit gespeeld? Sluit dit venster en kies Nieuw personage.",
            ["wissel_waarschuwing"] = "Je speelt hier nu als {0}. Na koppelen speel je op dit apparaat als de andere speler; {0} blijft bestaan op je andere apparaten.",
            ["wissel_waarschuwing_hard"] = "<color=#c8553d>Let op:</color> {0} staat alleen op dit apparaat en heeft geen herstelcode. Na koppelen ben je {0} kwijt. Maak eerst een herstelcode.",

            ["herstel_uitleg"] = "Met je herstelcode kom je terug als je apparaat kwijt of kapot is. Schrijf hem op of bewaar hem in je wachtwoordbeheerder. Wie hem heeft, kan als jou spelen.",
            ["herstel_geen"] = "Je hebt nog geen herstelcode.",
            ["herstel_sinds"] = "Je hebt een herstelcode sinds {0}.",
            ["herstel_maken"] = "Herstelcode maken",
            ["herstel_nieuw"] = "Nieuwe herstelcode",
            ["herstel_nieuw_zeker"] = "De oude herstelcode werkt daarna niet meer.",
            ["herstel_ja"] = "Ja, nieuwe code",
            ["herstel_bewaar"] = "Je herstelcode. Bewaar hem goed:",
            ["herstel_eenmalig"] = "We laten hem maar één keer zien; de server bewaart hem alleen versleuteld.",
            ["bewaard"] = "Ik heb hem bewaard",

            ["apparaten_uitleg"] = "Elk apparaat heeft zijn eigen sleutel. Afmelden werkt meteen. Een gekoppeld apparaat kan je eerste apparaat niet afmelden.",
            ["dit_apparaat"] = "dit apparaat",
            ["soort_eerste"] = "eerste apparaat",
            ["soort_gekoppeld"] = "gekoppeld",
            ["soort_hersteld"] = "met herstelcode",
            ["gezien"] = "gezien {0}",
            ["afmelden"] = "Afmelden",
            ["ja_afmelden"] = "Zeker?",
            ["ja_uitloggen"] = "Uitloggen",
            ["zelf_afmelden_uitleg"] = "Dit apparaat afmelden is uitloggen. Terugkomen kan met een koppelcode of je herstelcode.",
            ["anderen_afmelden"] = "Alle andere afmelden",
            ["anderen_zeker"] = "Ja, alle andere afmelden",
            ["anderen_afgemeld"] = "{0} apparaat/apparaten afgemeld.",
            ["onbekend_apparaat"] = "Apparaat",

            ["annuleren"] = "Annuleren",
            ["laden"] = "Laden…",
            ["net"] = "net",
            ["min_geleden"] = "{0} min geleden",
            ["uur_geleden"] = "{0} uur geleden",
            ["dagen_geleden"] = "{0} dagen geleden",

            ["menu_ik_speel_al"] = "Ik speel al",
            ["menu_account"] = "Account",
            ["naam_ik_speel_al"] = "Ik speel al op een ander apparaat",
        };

        /// <summary>
        /// English texts, looked up with the same keys; a key missing here shows as the raw key in
        /// English.
        /// </summary>
        static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Account",
            ["titel_ik_speel_al"] = "I already play",
            ["deel_koppelen"] = "Link a device",
            ["deel_ik_speel_al"] = "I already play",
            ["deel_herstel"] = "Recovery code",
            ["deel_apparaten"] = "My devices",

            ["koppelen_uitleg"] = "Your progress follows you on every device: phone, tablet and pc. Make a code here and enter it on your other device.",
            ["koppelen_stappen"] = "On the other device: Menu › I already play (or Account › I already play) and enter the code. It works for ten minutes, once.",
            ["code_maken"] = "Make a code",
            ["nieuwe_code"] = "New code",
            ["code_geldig"] = "Valid for {0}:{1}, can be used once.",
            ["code_verlopen"] = "The code has expired. Make a new one.",
            ["kopieren"] = "Copy",

            ["met_koppelcode"] = "Link code",
            ["met_herstelcode"] = "Recovery code",
            ["koppel_invoer_uitleg"] = "Make a code on your other device (Menu › Account › Link a device) and enter it here.",
            ["herstel_invoer_uitleg"] = "Lost your device? Enter your 16-character recovery code. You get a new one right away.",
            ["koppelen"] = "Link",
            ["herstellen"] = "Recover",
            ["nieuw_hier"] = "Never played? Close this window and choose New character.",
            ["wissel_waarschuwing"] = "You play here as {0} now. After linking you play as the other player on this device; {0} stays on your other devices.",
            ["wissel_waarschuwing_hard"] = "<color=#c8553d>Careful:</color> {0} is only on this device and has no recovery code. After linking, {0} is gone. Make a recovery code first.",

            ["herstel_uitleg"] = "Your recovery code brings you back when your device is lost or broken. Write it down or keep it in your password manager. Whoever has it can play as you.",
            ["herstel_geen"] = "You don't have a recovery code yet.",
            ["herstel_sinds"] = "You have had a recovery code since {0}.",
            ["herstel_maken"] = "Make a recovery code",
            ["herstel_nieuw"] = "New recovery code",
            ["herstel_nieuw_zeker"] = "The old recovery code stops working.",
            ["herstel_ja"] = "Yes, new code",
            ["herstel_bewaar"] = "Your recovery code. Keep it safe:",
            ["herstel_eenmalig"] = "We show it only once; the server keeps it only in hashed form.",
            ["bewaard"] = "I saved it",

            ["apparaten_uitleg"] = "Every device has its own key. Signing out works at once. A linked device cannot sign out your first device.",
            ["dit_apparaat"] = "this device",
            ["soort_eerste"] = "first device",
            ["soort_gekoppeld"] = "linked",
            ["soort_hersteld"] = "via recovery code",
            ["gezien"] = "seen {0}",
            ["afmelden"] = "Sign out",
            ["ja_afmelden"] = "Sure?",
            ["ja_uitloggen"] = "Log out",
            ["zelf_afmelden_uitleg"] = "Signing out this device logs you out. You can come back with a link code or your recovery code.",
            ["anderen_afmelden"] = "Sign out all others",
            ["anderen_zeker"] = "Yes, sign out all others",
            ["anderen_afgemeld"] = "{0} device(s) signed out.",
            ["onbekend_apparaat"] = "Device",

            ["annuleren"] = "Cancel",
            ["laden"] = "Loading…",
            ["net"] = "just now",
            ["min_geleden"] = "{0} min ago",
            ["uur_geleden"] = "{0} h ago",
            ["dagen_geleden"] = "{0} days ago",

            ["menu_ik_speel_al"] = "I already play",
            ["menu_account"] = "Account",
            ["naam_ik_speel_al"] = "I already play on another device",
        };
    }
}
