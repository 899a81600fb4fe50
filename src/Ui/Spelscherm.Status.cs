/*
 * Draws the game screen's bottom status panel and its enlarged street-map overlay, and declares
 * the state this part of the class uses. TekenStatus first has BouwStatus refresh the header and
 * subtitle texts. It then picks one layout: a break display, an active job with a progress bar and
 * abort button, a countdown with an optional doctor button, a hiding state with a resurface
 * button, or a message header with close and go-there buttons whose text shrinks to fit.
 * TekenGroteKaart draws the full map panel until a close button, Escape or the world-map button
 * clears _kaartGroot.
 */
using System;
using System.Linq;
using VeltaVan.Net;
using VeltaVan.Straat;
using UnityEngine;

namespace VeltaVan.Ui
{
    public sealed partial class Spelscherm : MonoBehaviour
    {
        private string _melding = "";
        private string _straatnaam = "";
        private readonly System.Collections.Generic.Dictionary<string, int> _verdeling = new System.Collections.Generic.Dictionary<string, int>();
        private int _gezienUitslag = -1;
        private string _eindSleutel = "";

        private int _gcLaatsteFrame = -1;
        private string _meldingRood = "";
        private float _meldingRoodB = -1f;
        private readonly System.Collections.Generic.Dictionary<int, (string, float)> _meldingOpmaak = new System.Collections.Generic.Dictionary<int, (string, float)>();
        private readonly System.Collections.Generic.List<Rect> _meldingBezet = new System.Collections.Generic.List<Rect>();
        private static readonly System.Collections.Generic.List<Rect> GeenBezet = new System.Collections.Generic.List<Rect>();

        private string _reisTekst = "";
        private int _tipNr = -1;

        private static readonly string[] BovenKnoppen = { "menu", "meer", "straat_op" };
        private string _zelfbeeld = "";
        private string _achtergrondId = "";
        private Sortering _sortering = Sortering.Geen;
        private static readonly (Sortering soort, string naam)[] Sorteringen =
        {
            (Sortering.Geld, "sort_geld"), (Sortering.Kans, "sort_kans"), (Sortering.Ervaring, "sort_xp"),
        };
        private static readonly string[] Autos = { "snelle_auto", "vluchtauto", "gestolen_auto", "bestelbus" };
        private static readonly string[] Scooters = { "scooter", "gestolen_scooter" };

        private int _schaal = 1;

        private string _zoek = "", _gezochtOp = "";
        private int _aantal = 40;
        private float _lijstOpgehaald = -100f;
        private bool _lijstVuil = true;
        private string[] _schaalLabels = Array.Empty<string>();
        private float[] _schaalB = Array.Empty<float>();
        private string _telling = "", _filterLabel = "", _zoekHint = "";

        private string _loopbaanFilter = "";
        private readonly Keuzelijst _filterLijst = new Keuzelijst();
        private string _invloedProduct = "xtc";
        private Vector2 _lijstPos = new Vector2(1e9f, 1e9f);
        private bool _linksDicht = true;
        private string _logSoort = "klussen";
        private readonly Kennismaking _kennis = new Kennismaking();
        private readonly Boventekst _boven = new Boventekst();
        private readonly System.Collections.Generic.List<Doelregel> _doelRijen = new System.Collections.Generic.List<Doelregel>();
        private readonly System.Collections.Generic.List<KlusRij> _rijen = new System.Collections.Generic.List<KlusRij>();
        private string _statusKop = "", _statusOnder = "", _statusKopKort = "";
        private int _statusSec = int.MinValue;

        /// <summary>
        /// Holds the top bar's prepared strings and float measurements together with the Net.Ik
        /// value and language code they were built from.
        /// </summary>
        private sealed class Boventekst
        {
            public Net.Ik Van;
            public string TaalCode, Naam, Niveau, Ervaring, Opsporing;
            public string CashKop, Cash, BankKop, Bank, CryptoKop, Crypto, CashRegel;
            public float CashB, BankB, CryptoB;
        }

        /// <summary>
        /// One goal row: its texts, whether it is done, a progress fraction and float layout
        /// measurements.
        /// </summary>
        private sealed class Doelregel
        {
            public string Id, Naam, Stand, Hint;
            public bool Klaar;
            public float NaamB, StandB, HintH;
            public float Voortgang;
        }

        /// <summary>
        /// One job row with display texts, missing items, variants, a location with longitude and
        /// latitude, availability flags and measured widths.
        /// </summary>
        private sealed class KlusRij
        {
            public string Id, Naam, Onder, Regel3, Groot, Kans, Klein, PlekId, PlekLabel;
            public string[] Tekort;
            public KlusVariant[] Varianten;
            public string Groep;
            public bool Kan, HierNiet, Erheen, Wagen;
            public double Lon, Lat;
            public float NaamB, OnderB, RechtsB;
        }

        /// <summary>
        /// Draws the status panel at the bottom, 100 above the base height and 88 high, spanning
        /// the full width when PaneelVol is set and otherwise the width between the side panels.
        /// </summary>
        private void TekenStatus(float breedte, Net.Ik ik)
        {
            var melding = PaneelVol
                ? new Rect(12f, Stijl.Basishoogte - 100f, breedte - 12f * 2, 88f)
                : new Rect(LB + 24f, Stijl.Basishoogte - 100f, breedte - LB - RB - 48f, 88f);
            Stijl.PaneelVlak(melding);
            var tijd = Timer();
            // Runs before any label is drawn because the branches below read _statusKop and
            // _statusOnder; with no timer it is passed 0.
            BouwStatus(ik, tijd?.Item1 ?? 0);

            // The break display only wins while realtime is before _breukTot, no job is active, a
            // last result is present and its breuk is below 1.
            if (Time.realtimeSinceStartup < _breukTot && !ik.klus.actief && ik.laatste.aanwezig && ik.laatste.breuk < 1f)
                TekenBreuk(melding, ik.laatste);
            else if (ik.klus.actief && tijd.HasValue)
            {
                GUI.Label(new Rect(melding.x + 16, melding.y + 10, melding.width - 150, 24f), _statusKop, Stijl.KopRegel);
                // The bar shows elapsed time as one minus remaining over total, clamped to 0..1;
                // Max(1, ...) keeps a zero total from dividing by zero. With a 60 total and 15
                // remaining, the bar is 0.75 full.
                _balkDeel = 1f - Mathf.Clamp01(KlokOver() / Mathf.Max(1, tijd.Value.Item2));
                Stijl.Balk(new Rect(melding.x + 16, melding.y + 40, melding.width - 150, 10f), _balkDeel, Stijl.Goud);
                GUI.Label(new Rect(melding.x + 16, melding.y + 54, 200, 22), _statusOnder, Stijl.Tekst);

                // Abort stays disabled while an action is running or a refresh is pending, so it
                // cannot be sent twice.
                GUI.enabled = !ActieBezig && _naVerversing == null;
                if (GUI.Button(new Rect(melding.xMax - 120, melding.y + 24f, 104, 38), Taal.T("afbreken"), Stijl.Knop))
                    ActieStraks("/api/klus/afbreken");
                GUI.enabled = true;
            }
            else if (tijd.HasValue)
            {
                GUI.Label(new Rect(melding.x + 16, melding.y + 10, melding.width - 200, 24f), _statusKop, Stijl.KopRegel);
                GUI.Label(new Rect(melding.x + 16, melding.y + 38, melding.width - 200, 40f), _statusOnder, Stijl.Klein);
                if (ik.status == "ziekenhuis")
                {
                    // The doctor button is only clickable when the player's money covers
                    // dokter_prijs.
                    GUI.enabled = !ActieBezig && ik.geld >= ik.dokter_prijs;
                    if (GUI.Button(new Rect(melding.xMax - 180, melding.y + 24f, 164, 38),
                        Taal.T("dokter", Opmaak.Geld(ik.dokter_prijs)), Stijl.Knop))
                        Actie("/api/dokter");
                    GUI.enabled = true;
                }
            }
            else if (ik.status == "ondergedoken")
            {
                GUI.Label(new Rect(melding.x + 16, melding.y + 10, melding.width - 200, 24f), Taal.T("id_status"), Stijl.KopRegel);
                GUI.Label(new Rect(melding.x + 16, melding.y + 38, melding.width - 200, 40f), Taal.T("id_status_uitleg"), Stijl.Klein);
                GUI.enabled = !ActieBezig;
                if (GUI.Button(new Rect(melding.xMax - 160, melding.y + 24f, 144, 38), Taal.T("id_opduiken"), Stijl.Knop))
                    _identiteit.Opduiken();
                GUI.enabled = true;
            }
            else
            {
                // Both header styles are built once and reused; the small one copies the wrapping
                // style with a 13 font size.
                _kopMeer ??= new GUIStyle(Stijl.Kop) { wordWrap = true };
                _kopKlein ??= new GUIStyle(_kopMeer) { fontSize = 13 };
                var bst = Aanraak.Tik(36);
                var rechts = melding.xMax - 12f;
                if (_statusBericht != null)
                {
                    // Buttons are placed right to left by moving rechts leftward, so the header
                    // width left over depends on which buttons are shown.
                    var kb = Mathf.Max(bst, 36f);
                    rechts -= kb;
                    if (GUI.Button(new Rect(rechts, melding.y + (melding.height - bst) / 2, kb, bst), "×", Stijl.Knop))
                        { _berichtWeg = _statusBericht; _statusIk = null; }
                    if (_statusErheen && ik.aanbod is Net.Aanbod ab && ab.aanwezig)
                    {
                        var el = Taal.T("aanbod_erheen");
                        var eb = Stijl.KnopBreedte(el) + 12f;
                        rechts -= eb + 6f;
                        GUI.enabled = !ActieBezig;
                        if (GUI.Button(new Rect(rechts, melding.y + (melding.height - bst) / 2, eb, bst), el, Stijl.Knop))
                        {
                            AanbodErheen(ab); _berichtWeg = _statusBericht; _statusIk = null;
                        }
                        GUI.enabled = true;
                    }
                    rechts -= 12f;
                }
                var kbreed = rechts - melding.x - 16f;
                var kinhoud = new GUIContent(_statusKop);
                var kstijl = _kopMeer;
                var kh = kstijl.CalcHeight(kinhoud, kbreed);
                // A header taller than 44 in the wrapping style is measured again in the smaller
                // style.
                if (kh > 44f) { kstijl = _kopKlein; kh = kstijl.CalcHeight(kinhoud, kbreed); }
                var kop = _statusKop;
                // The header still does not fit in the 76 available (88 minus 12), so a shortened
                // version is used.
                if (kh > melding.height - 12f)
                {
                    // The shortened text is only recalculated when the header text or the width
                    // changes, because the search measures the text many times.
                    if (_statusKopVoor != _statusKop || !Mathf.Approximately(_statusKopB, kbreed))
                    {
                        _statusKopVoor = _statusKop; _statusKopB = kbreed;
                        var goed = 0; var fout = _statusKop.Length;
                        // Binary search for the longest prefix that fits. For a 100 length header,
                        // 50 is tried first; if it fits, goed becomes 50 and 75 is tried next,
                        // otherwise fout becomes 49. Rounding mid up keeps the loop moving when
                        // goed is one below fout.
                        while (goed < fout)
                        {
                            var mid = (goed + fout + 1) / 2;
                            if (kstijl.CalcHeight(new GUIContent(Stijl.KnipRijk(_statusKop, mid)), kbreed) <= melding.height - 12f) goed = mid; else fout = mid - 1;
                        }
                        _statusKopKort = Stijl.KnipRijk(_statusKop, goed);
                    }
                    kop = _statusKopKort; kh = melding.height - 12f;
                }

                // Keeps the header between one 24 line and the panel's 76 limit; a multi-line
                // header gets 6 top padding instead of 12.
                kh = Mathf.Clamp(kh, 24f, melding.height - 12f);
                var por = kh > 24f ? 6f : 12f;
                GUI.Label(new Rect(melding.x + 16, melding.y + por, kbreed, kh), kop, kstijl);
                // The subtitle only appears if at least 16 remains. With kh 24 and padding 12, lh
                // is 88 - 12 - 24 - 6 = 46, so it shows; with kh 76 and padding 6, lh is 0, so it
                // is hidden.
                var lh = melding.height - por - kh - 6f;
                if (lh >= 16f && !string.IsNullOrEmpty(_statusOnder))
                    GUI.Label(new Rect(melding.x + 16, melding.y + por + kh + 4, kbreed, lh), _statusOnder, Stijl.Klein);
            }
            // Updated on every call from the rectangle just drawn, whichever branch ran.
            _statusVak = melding;
        }

        /// <summary>
        /// Draws the enlarged map panel below the top bar, using the full width or the width right
        /// of the left panel.
        /// </summary>
        private void TekenGroteKaart(float breedte)
        {
            var p = PaneelVol
                ? new Rect(12f, 78f, breedte - 12f * 2, Stijl.Basishoogte - Boven - 20f)
                : new Rect(LB + 24, 78f, breedte - LB - 36, Stijl.Basishoogte - Boven - 20f);
            Stijl.PaneelVlak(p, Stijl.PaneelVol);

            GUI.Label(new Rect(p.x + 16, p.y + 8f, p.width - 300, 30f), _straat.PlaatsNaam, Stijl.Titel);
            var bst = Aanraak.Tik(30);
            var sluit = Taal.T("sluiten_knop");
            var sb = Stijl.KnopBreedte(sluit);
            // The return skips drawing the map in the frame that closes the overlay.
            if (GUI.Button(new Rect(p.xMax - 14f - sb, p.y + 10f, sb, bst), sluit, Stijl.KnopKlein)
                || (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape))
            { _kaartGroot = false; return; }
            var wereld = Taal.T("kaart_wereld");
            var ksb = Stijl.KnopBreedte(wereld);
            // The world button, placed left of the close button, closes the overlay and switches
            // to the Kaart screen.
            if (GUI.Button(new Rect(p.xMax - 20f - sb - ksb, p.y + 10f, ksb, bst), wereld, Stijl.KnopKlein))
            { _kaartGroot = false; NaarScherm(Scherm.Kaart); return; }
            GUI.Label(new Rect(p.x + 16, p.y + 38, p.width - 32f, 18f),
                "<color=#8f877a>" + Taal.T("kaart_uitleg") + "</color>", Stijl.KleinRegel);

            // The map fills the panel below the title and hint lines, with a 12 margin on the
            // sides and bottom.
            _straat.TekenPlaatskaart(new Rect(p.x + 12f, p.y + 62f, p.width - 24f, p.height - 74f), true);
        }
    }
}
