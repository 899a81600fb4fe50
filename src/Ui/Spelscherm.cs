/*
 * Unity MonoBehaviour for the main game screen. Start builds the API client, the hidden world map
 * and street objects, and every sub-screen, and wires their callbacks back here, mostly to start
 * coroutines on this component or to request "/api/ik" again. Update routes Escape to the topmost
 * open layer, handles keyboard navigation, and starts a fresh "/api/ik" request when a timer runs
 * out. The careers window measures and then draws each row with one shared method, so the scroll
 * height matches what is drawn. The fields _bezig, _verversing, _naVerversing and _naVerzoek let
 * an action queue up behind a background refresh until NaVerversing replays it.
 */
using System.Linq;
using UnityEngine;
using VeltaVan.Net;
using VeltaVan.Straat;

namespace VeltaVan.Ui
{
    public sealed partial class Spelscherm : MonoBehaviour
    {
        /// <summary>
        /// Whether the careers window is shown; closing the window clears it.
        /// </summary>
        private bool _loopbanen;
        private Vector2 _loopbaanScroll;
        /// <summary>
        /// Created on first use in LoopbaanRij, then reused; its text colour is set again on each
        /// call.
        /// </summary>
        private GUIStyle _lbStatus;

        private const float Verversen = 5f;
        private const float KlusVerversen = 1.5f;

        private Net.Api _api;
        private Scherm _scherm;
        /// <summary>
        /// True while a request started by this screen is still running.
        /// </summary>
        private bool _bezig;
        private Spelinfo _info;
        private Ik _ik;
        private float _opgehaald;
        /// <summary>
        /// Realtime moment after which Update asks for "/api/ik" again.
        /// </summary>
        private float _volgendeVerversing;
        private float _uitslagTot;

        private Vector2 _klusScroll;
        private Kaart.Wereldkaart _kaart;
        private Kaartscherm _kaartscherm;
        private bool _scherminstellingen;
        private FullScreenMode _kiesModus;
        private Vector2Int _kiesResolutie;
        private Vector2 _resolutieScroll;
        /// <summary>
        /// Marks the running request as a background refresh, not a player action. ActieBezig then
        /// stays false, so buttons remain usable during it.
        /// </summary>
        private bool _verversing;
        /// <summary>
        /// Path of one action held back until the running refresh ends. A second held action
        /// overwrites the first.
        /// </summary>
        private string _naVerversing;
        /// <summary>
        /// Coroutine held back until the running refresh ends; NaVerversing starts it.
        /// </summary>
        private System.Collections.IEnumerator _naVerzoek;
        private bool _serverGekozen;
        private bool _plekkenNa;

        private float _eind;
        private float _eindDoel;
        private float _eindTotaal;
        private float _klokTik;
        private const float KlokMarge = 1f;
        private const float KlokGlij = 0.5f;

        // De Unity-heap (het geheugen van het spel zelf).
        private long _gcBytes;
        private int _gcFrames;
        private int _gcOvergeslagen;
        private bool _meten;

        private string _versie;
        private string _meldingVan;
        private string _meldingWeg;
        private float _meldingSinds;
        private float _meldingRoodH;
        private const float MeldingDuur = 12f;
        private const int MeldingRegels = 3;
        private string _meldingOpmaakVan;

        /// <summary>Het reisbeeld na een reis naar een ander land.</summary>
        private Texture2D _reisbeeld;
        private float _reisBegin;
        private const float ReisDuur = 4.5f;
        private GUIStyle _reisTitel;
        private GUIStyle _reisOnder;

        private bool _menu;
        private Spelscherm.Menudeel _menudeel;
        private Texture2D[] _menuBeelden;
        private GUIStyle _menuKnop;
        private GUIStyle _menuTitel;
        private GUIStyle _menuTip;
        private GUIStyle _logo;
        private GUIStyle _logoSchaduw;
        private GUIStyle _logoGlans;
        private float _tipTijd;

        private Accountscherm _account;

        private GUIStyle _kaartNaam;
        private GUIStyle _kaartOnder;

        private bool _intro;

        private Net.KlussenAntwoord _lijst;
        private float _zoekGetypt;
        private bool _lijstBezig;
        private bool _alleWijken;
        private const float Boven = 70f;
        private bool _rechtsDicht;
        private const float Rand = 22f;

        private string _tabTaal;
        private string _tabLinks;
        private string _tabRechts;

        private bool _vollePanelenGezien;

        private Navigatie _nav;
        private Rect _meerKnop;
        private Rect _eersteDoen;
        private Rect _eersteInnen;

        private string _sortVoor;
        private bool _klussenVerborgen;

        private bool _doelenDicht;
        private Rect _doelenVak;
        private Net.Ik _doelenIk;
        private string _doelenTaal;
        private string _doelKop;
        private string _doelTeller;
        private string _doelTellerDicht;
        private string _doelTitel;
        private string _doelTitelUitleg;
        private float _doelH;
        private float _doelTitelH;
        private const float RijH = 66f;
        private static Texture2D _stip;
        private static Texture2D _steenVlak;
        private static Texture2D _steenRand;

        private object _rijenLijst;
        private Net.Ik _rijenIk;
        private Spelscherm.Sortering _rijenSort;
        private string _rijenTaal;
        private string _rijenFilter;
        private float _rijenBreedte;
        private KlusRij _popup;
        private float _popupY;
        private KlusRij _varianten;
        private float _variantenY;
        private const float UitslagDuur = 6f;
        private const float UitslagUit = 1.2f;
        private const float UitslagNaBreuk = 1.2f;
        private float _uitslagVan;
        private bool _uitslagOpen;
        private static GUIStyle _toastKop;
        private static GUIStyle _toastRegel;
        private static GUIStyle _toastDetail;
        private Rect _uitslagVak;

        private Spullenscherm _spullen;
        private Organisatiescherm _organisatie;
        private Sociaalscherm _sociaal;
        private Samenscherm _samen;
        private Familiascherm _familia;
        private Prikbordscherm _prikbord;
        private Ranglijstscherm _ranglijst;
        private Rangscherm _rangen;
        private Identiteitscherm _identiteit;
        private Territoriumscherm _territorium;
        private Opdrachtenscherm _opdrachten;
        private Bezitscherm _bezit;
        private Imperiumscherm _imperium;
        private Voorraadscherm _voorraad;
        private Jijscherm _jij;
        private Marktscherm _markt;
        private Hqscherm _hq;
        private Zwaarscherm _zwaar;
        private Krantscherm _krant;
        private bool _nachtGevraagd;
        private Netwerkscherm _netwerk;
        private Sporenscherm _sporen;
        private Gevechtscherm _gevecht;
        private Oorlogscherm _oorlog;
        private Kartelscherm _kartel;
        private Legerscherm _leger;
        private Hulp _hulp;
        private Raadscherm _raad;
        private Momentscherm _momenten;
        private Justitiescherm _justitie;

        private Net.Invloed _invloed;
        private bool _invloedOpen;
        private int _invloedTab;
        private Vector2 _invloedScroll;
        private Straatwereld _straat;
        private Net.KaartStad _straatStad;
        private Net.Pandenoverzicht _panden;
        private Vector2 _pandScrollHier;
        private Vector2 _pandScrollMijn;
        private Net.Logboek _logboek;
        private Net.Logstroom _logBerichten;
        private Vector2 _logScroll;
        private Net.Ik _statusIk;
        private string _statusTaal;
        private string _statusBericht;
        private string _berichtWeg;
        private bool _statusErheen;
        private string _statusKopVoor;
        private float _statusKopB;
        private static GUIStyle _kopMeer;
        private static GUIStyle _kopKlein;
        private const float BreukDuur = 4f;
        private float _breukTot;
        private float _balkDeel;
        private bool _kaartGroot;
        private Rect _statusVak;

        private void TekenLoopbanen(float breedte, Ik ik)
        {
            // The window is 900 high and links the "loopbaan" help chapter. When it is closed, the
            // flag is cleared and nothing else is drawn this frame.
            Rect r = Stijl.Venster(breedte, 900f, Taal.T("loopbanen"), out bool dicht, null,
                Hulp.HoofdstukVan("loopbaan"));
            if (dicht) { _loopbanen = false; return; }

            // A null career list counts as empty. vol is the number of careers already active,
            // used in the heading and in the room check for each row.
            var banen = ik.loopbanen ?? System.Array.Empty<Loopbaan>();
            int vol = 0;
            foreach (var lb in banen) if (lb.actief) vol++;

            // With zero slots the heading only says when the first slot opens. Otherwise it shows
            // active and total slots, for example 1 and 2. The next-slot hint is added only when
            // that text is not empty.
            string kop = ik.loopbaan_plekken == 0
                ? Taal.T("loopbaan_nog_geen", ik.loopbaan_volgende_plek)
                : Taal.T("loopbaan_plekken", vol, ik.loopbaan_plekken)
                  + (string.IsNullOrEmpty(ik.loopbaan_volgende_plek) ? ""
                      : " " + Taal.T("loopbaan_volgende", ik.loopbaan_volgende_plek));
            float y = r.y + 52f;
            float kh = Stijl.Hoogte(kop, Stijl.Tekst, r.width - 40f);
            UnityEngine.GUI.Label(new Rect(r.x + 20f, y, r.width - 40f, kh), kop, Stijl.Tekst);
            y += kh + 2f;
            string uitleg = Taal.T("loopbaan_uitleg");
            float uh = Stijl.Hoogte(uitleg, Stijl.Klein, r.width - 40f);
            UnityEngine.GUI.Label(new Rect(r.x + 20f, y, r.width - 40f, uh), uitleg, Stijl.Klein);
            y += uh + 10f;

            // The scroll area fills the rest of the window. 18 pixels are kept for the scrollbar,
            // and inner widths under 620 switch the rows to a single column.
            Rect buit = new Rect(r.x + 10f, y, r.width - 20f, r.yMax - y - 10f);
            float innerB = buit.width - 18f;
            bool smal = innerB < 620f;
            // Eerst de hoogten rekenen, zodat de scrollhoogte klopt.
            float[] hoog = new float[banen.Length];
            float totaal = 0f;
            for (int i = 0; i < banen.Length; i++)
            {
                // Measuring pass: teken is false and the rect has zero height, so LoopbaanRij only
                // returns the row height. Each row adds a 4-pixel gap to the total.
                hoog[i] = LoopbaanRij(ik, banen[i], new Rect(0, 0, innerB, 0), smal, vol, false);
                totaal += hoog[i] + 4f;
            }
            // The content rect uses the summed heights. The view scrolls exactly as far as the
            // rows drawn below reach.
            _loopbaanScroll = Aanraak.BeginScrollView(buit, _loopbaanScroll,
                new Rect(0, 0, innerB, totaal), false, false);
            float ry = 0f;
            for (int i = 0; i < banen.Length; i++)
            {
                Rect rij = new Rect(0, ry, innerB, hoog[i]);
                // Active careers get a faint gold fill; other rows get the row background picked
                // by their index.
                if (banen[i].actief) Stijl.Vlak(rij, new Color(0.79f, 0.64f, 0.31f, 0.10f));
                else Stijl.RijVlak(rij, i);
                // Drawing pass with the same arguments as the measuring pass, so the drawn height
                // equals hoog[i].
                LoopbaanRij(ik, banen[i], rij, smal, vol, true);
                ry += hoog[i] + 4f;
            }
            UnityEngine.GUI.EndScrollView();
        }

        // Een baan-rij: smal onder elkaar, breed in twee kolommen naast
        // elkaar.
        private float LoopbaanRij(Ik ik, Loopbaan lb, Rect rij, bool smal, int actief, bool teken)
        {
            // Width of the text column. A narrow row uses the full width minus 24 of padding. A
            // wide row also keeps 270 for the right column plus 12 of gap. For example, width 700
            // gives 700 - 36 - 270 = 394.
            float tb = smal ? rij.width - 24f : rij.width - 36f - 270f;
            float x = rij.x + 12f, y = rij.y + 8f;
            // Every draw call is guarded by teken, while y always moves forward. This keeps both
            // passes' heights identical.
            if (teken) UnityEngine.GUI.Label(new Rect(x, y, tb, 22f),
                Stijl.Afkappen(lb.naam, Stijl.KopRegel, tb), Stijl.KopRegel);
            y += 24f;
            string zin = lb.zin ?? "";
            float zh = Stijl.Hoogte(zin, Stijl.Tekst, tb);
            if (teken) UnityEngine.GUI.Label(new Rect(x, y, tb, zh), zin, Stijl.Tekst);
            y += zh + 2f;
            // Hex colour for the fit label: green for "goed", amber for "redelijk", grey for
            // anything else.
            string past = lb.past == "goed" ? "7fa66a" : lb.past == "redelijk" ? "c9a24f" : "9c9488";
            string hoort = lb.goed_voor + " <color=#" + past + ">" + lb.past_jou + "</color>";
            float hh = Stijl.Hoogte(hoort, Stijl.Klein, tb);
            if (teken) UnityEngine.GUI.Label(new Rect(x, y, tb, hh), hoort, Stijl.Klein);
            y += hh;
            // ys is the bottom of the left text column. In wide mode the right column is measured
            // separately, and both are compared at the end.
            float ys = y;
            float xs, bs;
            if (smal)
            {
                xs = x; bs = tb;
                y += 10f;
            }
            else
            {
                // Wide layout: the level block and button go in a 270-wide column at the right
                // edge. y restarts near the top of the row.
                xs = rij.xMax - 12f - 270f;
                bs = 270f;
                y = rij.y + 10f;
            }
            // Level text has three cases: maxed; a next level that opens from hoger_vanaf; or the
            // XP still needed, clamped at zero so it never shows a negative value.
            string ws = lb.vak_max
                ? Taal.T("lb_niveau_max", lb.vakniveau)
                : !string.IsNullOrEmpty(lb.hoger_vanaf)
                    ? Taal.T("lb_niveau_open", lb.vakniveau, lb.vakniveau + 1, lb.hoger_vanaf)
                    : Taal.T("lb_niveau", lb.vakniveau,
                        Opmaak.Getal(System.Math.Max(0, lb.vak_xp_volgend - lb.vak_xp)),
                        lb.vakniveau + 1);
            float wh = Stijl.Hoogte(ws, Stijl.Klein, bs);
            // Bar fill is the progress within the current level. For example, vak_xp 150 between
            // 100 and 200 gives 0.5. A maxed career shows a full bar. A level span of zero or less
            // shows empty and avoids dividing by zero.
            float bal = lb.vak_max ? 1f : lb.vak_xp_volgend > lb.vak_xp_niveau
                ? Mathf.Clamp01((float)(lb.vak_xp - lb.vak_xp_niveau) / (lb.vak_xp_volgend - lb.vak_xp_niveau))
                : 0f;
            if (teken) { UnityEngine.GUI.Label(new Rect(xs, y, bs, wh), "<color=#f3efe6>" + ws + "</color>", Stijl.Klein); Stijl.Balk(new Rect(xs, y + wh + 3f, bs, 7f), bal, Stijl.Goud); }
            // Moves past the label, the 3-pixel gap, the 7-pixel bar and a 10-pixel margin.
            y += wh + 3f + 7f + 10f;
            string onder;
            if (lb.actief)
            {
                if (_lbStatus == null) _lbStatus = new GUIStyle(Stijl.KopRegel);
                _lbStatus.normal.textColor = Stijl.Goud;
                string nl = Taal.T("neerleggen");
                // Width of the drop button, which sits to the right of the status title; the title
                // is cut to fit the rest.
                float ab = Stijl.ChipBreedte(nl) + 16f; // knop naast de titel
                if (teken)
                {
                    UnityEngine.GUI.Label(new Rect(xs, y + 3f, bs - ab - 8f, 22f),
                        Stijl.Afkappen(Taal.T("lb_jouw"), _lbStatus, bs - ab - 8f), _lbStatus);
                    // Buttons are disabled only while a non-refresh request runs. enabled is reset
                    // afterwards so later GUI calls are not greyed out.
                    UnityEngine.GUI.enabled = !ActieBezig;
                    if (UnityEngine.GUI.Button(new Rect(xs + bs - ab, y, ab, 28f), nl, Stijl.Chip))
                        Actie("/api/loopbanen/" + lb.id + "/neerleggen");
                    UnityEngine.GUI.enabled = true;
                }
                y += 32f;
                // Bonus numbers are shown once any of the three is positive; otherwise a "still
                // growing" line. Remaining training days are added when above zero.
                onder = (lb.bonus_buit + lb.bonus_hitte + lb.bonus_duur > 0
                    ? Taal.T("loopbaan_bonus", lb.bonus_buit, lb.bonus_hitte, lb.bonus_duur)
                    : Taal.T("lb_bonus_groeit"))
                    + (lb.inwerk_dagen > 0 ? " · " + Taal.T("inwerken", lb.inwerk_dagen) : "");
            }
            else
            {
                // A career can be picked only with at least one slot and fewer active careers than
                // slots.
                bool ruimte = ik.loopbaan_plekken > 0 && actief < ik.loopbaan_plekken;
                if (teken)
                {
                    UnityEngine.GUI.enabled = !ActieBezig && ruimte;
                    if (UnityEngine.GUI.Button(new Rect(xs, y, bs, 34f), Taal.T("lb_kies"), Stijl.Knop))
                        Actie("/api/loopbanen/" + lb.id + "/kiezen");
                    UnityEngine.GUI.enabled = true;
                }
                y += 38f;
                // The hint under the pick button explains picking, names when the first slot
                // arrives, or says the slots are full.
                onder = ruimte ? Taal.T("lb_kies_uitleg")
                    : ik.loopbaan_plekken == 0
                        ? Taal.T("lb_kies_vanaf", ik.loopbaan_volgende_plek)
                        : Taal.T("lb_vol");
            }
            float oh = Stijl.Hoogte(onder, Stijl.Klein, bs);
            if (teken) UnityEngine.GUI.Label(new Rect(xs, y, bs, oh), lb.actief ? "<color=#c9a24f>" + onder + "</color>" : onder, Stijl.Klein);
            y += oh;
            // Row height is the lower of the left column bottom and the current y, measured from
            // the row top, plus 10. In narrow mode y is already below ys.
            return Mathf.Max(ys, y) - rij.y + 10f;
        }

        private void Start()
        {
            Weergave.EersteKeer();
            // The API client is built once here and shared with every sub-screen and the street
            // world.
            _api = new Net.Api(Net.Api.KiesServer());
            // Map and street objects start inactive, so neither runs until a screen switches to
            // it.
            var kaartKind = new GameObject("Wereldkaart");
            kaartKind.SetActive(false);
            _kaart = kaartKind.AddComponent<Kaart.Wereldkaart>();
            var straatKind = new GameObject("Straatwereld");
            straatKind.SetActive(false);
            _straat = straatKind.AddComponent<Straatwereld>();
            // Sub-screens get the API and a delegate that runs coroutines on this MonoBehaviour.
            // Most also get Vernieuwen, which requests "/api/ik" again after a change.
            _organisatie = new Organisatiescherm(
                _api,
                coroutine => StartCoroutine(coroutine),
                () => Haal("/api/ik"));
            _sociaal = new Sociaalscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _familia = new Familiascherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _prikbord = new Prikbordscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _samen = new Samenscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
                Positie = () => _straat != null && _straat.Actief ? _straat.PositieLonLat() : null,
                Erheen = (lon, lat, label) =>
                {
                    // Walking to a point only works in the active street; otherwise the request is
                    // ignored.
                    if (_straat != null && _straat.Actief) _straat.ZetDoelLonLat(lon, lat, label, "vrij");
                },
            };

            _ranglijst = new Ranglijstscherm(_api, coroutine => StartCoroutine(coroutine));
            _identiteit = new Identiteitscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _spullen = new Spullenscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Ontvangen = Ontvang,
            };
            _territorium = new Territoriumscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            // Een opdracht: erheen te voet in de straat, of anders rijden
            // naar de wijk.
            _opdrachten = new Opdrachtenscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
                Erheen = (wijk, lon, lat, naam) =>
                {
                    // A failed drive request puts the server's error text into _melding.
                    if (_straat.Actief) _straat.ZetAanbodDoel(lon, lat, naam);
                    else StartCoroutine(_api.Post<Net.Ik>("/api/rijden/" + Territoriumscherm.Pad(wijk),
                        null, Ontvang, (code, tekst) => _melding = tekst));
                },
            };
            _momenten = new Momentscherm(Actie);
            _justitie = new Justitiescherm(Actie);
            _bezit = new Bezitscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _imperium = new Imperiumscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _voorraad = new Voorraadscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            // Jumps from possessions to the first imperium tab. Wissel is only called when the
            // window is closed, so it opens rather than toggles shut.
            _bezit.NaarVastgoed = () => { _imperium.Tab = 0; if (!_imperium.Open) _imperium.Wissel(); };
            _jij = new Jijscherm(_api, coroutine => StartCoroutine(coroutine));
            _rangen = new Rangscherm(_api, coroutine => StartCoroutine(coroutine));
            _jij.Rangen = WisselRangen;
            _markt = new Marktscherm(_api, coroutine => StartCoroutine(coroutine));
            _hq = new Hqscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _zwaar = new Zwaarscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _krant = new Krantscherm(_api, coroutine => StartCoroutine(coroutine));
            // Closes the market before opening the newspaper on its first page, so both are not
            // open at once.
            _markt.OpenKrant = () => { _markt.Sluit(); _krant.Wissel(0); };
            _netwerk = new Netwerkscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _sporen = new Sporenscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _gevecht = new Gevechtscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _oorlog = new Oorlogscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _kartel = new Kartelscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _leger = new Legerscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _hulp = new Hulp(_api, coroutine => StartCoroutine(coroutine));
            _raad = new Raadscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Vernieuwen = () => Haal("/api/ik"),
            };
            _account = new Accountscherm(_api, coroutine => StartCoroutine(coroutine))
            {
                Binnen = AccountBinnen,
                Uitgelogd = AccountUit,
            };
            // Navigation closes open windows before opening a screen and reports each opened
            // screen to _kennis.
            _nav = new Navigatie { VoorOpenen = SluitVensters, Geopend = scherm => _kennis.Geopend(scherm) };
            BouwNavigatie();
            // Turns off Unity's GUILayout pass for this component's OnGUI; everything here is
            // drawn with explicit rects.
            base.useGUILayout = false;
            _straat.Api = _api;
            // Changing district in the street posts a drive to that district. Errors go to
            // _melding, and a changed place uses the same handler.
            _straat.WijkGewisseld = wijk => StartCoroutine(_api.Post<Net.Ik>("/api/rijden/" + wijk,
                null, Ontvang, (code, tekst) => _melding = tekst));
            _straat.PlaatsGewisseld = _straat.WijkGewisseld;
            // The list of properties is a window of the game view, so the full street gives way to it.
            _straat.ZaakGekozen = (soort, eigenaar, wijk) => { if (_scherm == Scherm.Straat) NaarScherm(Scherm.Spel); OpenPanden(); };
            _straat.KlusOpPlek = (aanbodId, plek) => KlusOpPlek(aanbodId, plek);
            _straat.AanbodHier = () => AanbodHier();
            _straat.AfkoelenOpPlek = (actie, plek) => Afkoelen(actie, plek);
            _jij.Afkoelen = actie => Afkoelen(actie, null);
            _straat.VervoerBetaald = () => Haal("/api/ik");
            _straat.DoelwitKlus = (aanbodId, beroep, op) => DoelwitKlus(aanbodId, beroep, op);
            _straat.KaartOpenen = () => NaarScherm(Scherm.Kaart);
            // Enlarging the minimap first closes windows; setting a route shrinks it again.
            _straat.KaartVergroten = () => { SluitVensters(); _kaartGroot = true; };
            _straat.KaartRouteGezet = () => _kaartGroot = false;
            _straat.Ververs = () => Haal("/api/ik");
            _straat.SamenSignaal = _samen.Signaal;
            _straat.SamenOpKaart = _samen.OpKaart;
            _momenten.Erheen = AanbodErheen;
            _kaartscherm = new Kaartscherm(_kaart, _api, coroutine => StartCoroutine(coroutine))
            {
                Gekozen = MaakPersonage,
                Gereisd = ik =>
                {
                    // The old country is read before Ontvang replaces _ik, so a change of country
                    // can be detected afterwards.
                    var van = _ik?.locatie?.land_id;
                    Ontvang(ik);
                    NaarScherm(Scherm.Spel);
                    var loc = ik?.locatie;
                    // The travel picture shows only when the new country is set and differs. The
                    // caption joins city and country, skipping empty parts, so a missing city
                    // leaves just the country.
                    if (loc != null && !string.IsNullOrEmpty(loc.land_id) && loc.land_id != van)
                        ToonReisbeeld(loc.land_id, loc.continent_id,
                            string.Join(", ", new[] { loc.stad, loc.land }
                                .Where(x => !string.IsNullOrEmpty(x))));
                },
                Terug = () => NaarScherm(_scherm == Scherm.Startplek
                    ? Scherm.Achtergrond : Scherm.Spel),
            };
            // Fotografie: -fotos <map> (of -kaartfoto) slaat het gewone
            // verbinden over.
            var args = System.Environment.GetCommandLineArgs();
            // IndexOf gives -1 for a missing flag, so the maximum is -1 only when neither flag is
            // present. The argument after the flag names the folder, and "fotos" is used when
            // there is none.
            int fi = System.Math.Max(System.Array.IndexOf(args, "-fotos"), System.Array.IndexOf(args, "-kaartfoto"));
            if (fi >= 0)
            {
                StartCoroutine(Fotos(args.ElementAtOrDefault(fi + 1) ?? "fotos"));
                // Photo mode returns before Verbind, so no normal connection is made.
                return;
            }
            Verbind();
        }

        private void Update()
        {
            // Runs every frame before any input handling.
            Weergave.Bewaak();
            // De kaart achter een heersend scherm staat stil.
            if (_kaart != null)
                _kaart.Gepauzeerd = SchermLaagOpen;
            // Escape sluit wat bovenop ligt: de navigatie, de vensters of
            // het menu; bij hulp of account doet het hier niets.
            if (Input.GetKeyDown(KeyCode.Escape)
                && ((_scherm == Scherm.Spel && _hulp.Open)
                    || _account.Open))
            {
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && _scherm == Scherm.Spel
                && !_menu && _nav.Open)
                _nav.Open = false;
            else if (Input.GetKeyDown(KeyCode.Escape) && _scherm == Scherm.Spel
                && !_menu && VensterOpen)
                SluitVensters();
            else if (Input.GetKeyDown(KeyCode.Escape) && _scherm == Scherm.Spel)
                OpenMenu(!_menu);
            else if (_scherm == Scherm.Spel && !_menu && !_intro && _ik != null
                && _kennis.MeerZichtbaar(_ik, UitslagInBeeld))
            {
                _nav.Toetsen(_ik);
                // K opent de kaart, niet tijdens typen en niet op mobiel.
                if (Input.GetKeyDown(KeyCode.K) && GUIUtility.keyboardControl == 0
                    && !Application.isMobilePlatform)
                    NaarScherm(Scherm.Kaart);
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && _scherm == Scherm.Straat)
                NaarScherm(Scherm.Spel);
            if (_scherm == Scherm.Spel)
                VerversLijst();

            if (_scherm == Scherm.Spel && _ik != null)
                _samen.Bijwerken();
            // Refresh runs only on the game or map screen, when nothing is pending and the player
            // is known. It fires when the scheduled time has passed, or when Timer reports a
            // countdown at or below zero and the last fetch was over 0.5 seconds ago. That limit
            // stops an expired timer from requesting every frame.
            if (_scherm is Scherm.Spel or Scherm.Kaart
                && !_bezig && _ik != null
                && (Time.realtimeSinceStartup >= _volgendeVerversing
                    || (Timer() is var t && t.HasValue && t.Value.Item1 <= 0
                        && Time.realtimeSinceStartup - _opgehaald > 0.5f)))
            {
                Haal("/api/ik");
                // If the request left the screen busy, it is marked as a background refresh so
                // player actions are deferred instead of blocked.
                _verversing = _bezig;
            }
        }

        /// <summary>
        /// Busy with something other than a background refresh; this is what disables action
        /// buttons.
        /// </summary>
        private bool ActieBezig => _bezig && !_verversing;

        /// <summary>
        /// Een spelactie uitvoeren; tijdens een verversing het pad
        /// bewaren en daarna pas doen (NaVerversing).
        /// </summary>
        private void ActieStraks(string pad)
        {
            // While a refresh runs, the path is saved and NaVerversing runs it after the refresh.
            // Only one path is kept.
            if (_bezig && _verversing) { _naVerversing = pad; return; }
            Actie(pad);
        }
        private void NaVerversing()
        {
            // Called when a refresh ends: the refresh flag is cleared first, so a replayed action
            // counts as a normal busy request.
            _verversing = false;
            if (_naVerzoek != null)
            {
                var verzoek = _naVerzoek; _naVerzoek = null;
                // A held coroutine starts only when no held path is waiting. It sets _bezig
                // itself, because it does not go through Actie. When a path is also waiting, the
                // coroutine is dropped and the path runs.
                if (_naVerversing == null) { _bezig = true; StartCoroutine(verzoek); return; }
            }
            if (_naVerversing == null) return;
            // The held path is cleared before Actie runs, so it cannot be replayed twice.
            var pad = _naVerversing; _naVerversing = null;
            Actie(pad);
        }
    }
}
