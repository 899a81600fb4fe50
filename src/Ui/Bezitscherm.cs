/*
 * Draws the player's holdings screen with Unity's immediate-mode GUI: it fetches a BezitAntwoord
 * from /api/bezit and draws a header, risk, laundering, owned property, for-sale and past-raid
 * sections in one scroll view. Each section method takes the current y and returns the next, so
 * their call order in Teken is the visual order. Every GET and every action POST returns the whole
 * state, which replaces _data. _bezig blocks a second action until the first answers, and
 * _opgehaald drives a reload every 15 seconds while the screen is open. Teken must be called each
 * GUI frame; while the nested Witwasscherm is open, it draws instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Bezit – wat je hebt, wat er te koop is, witwassen en de invallen die je trof.
    /// </summary>
    public sealed class Bezitscherm
    {
        /// <summary>
        /// One property type that can be bought in the current country, as sent by the server. kan
        /// decides whether the Buy button is enabled and the row is drawn at full strength. A
        /// non-empty reden adds a red line and makes the row taller. A geld value of "wit" is shown
        /// as clean money and any other value as cash.
        /// </summary>
        [Serializable] public class Soort
        {
            public string id;
            public string naam;
            public string uitleg;
            public long prijs;
            public int wit_procent;
            public long wit_nodig;
            public long onderhoud;
            public string geld;
            public int rank;
            public string rank_naam;
            public bool per_land;
            public string[] effecten;
            public bool kan;
            public string reden;
            public long ingelegd;
        }

        /// <summary>
        /// One property the player owns. Only werkt together with hier gives a brighter row and a
        /// lit icon. A status other than "actief" is drawn red, with the hours still closed when
        /// gesloten_uur is above zero. A rendement above zero replaces the upkeep line with return
        /// and invested amounts. id is used both in the sell path and to track the sell
        /// confirmation.
        /// </summary>
        [Serializable] public class Mijn
        {
            public int id;
            public string soort;
            public string naam;
            public string land;
            public string land_naam;
            public bool hier;
            public long ingelegd;
            public long onderhoud;
            public string geld;
            public string status;
            public string status_tekst;
            public bool werkt;
            public int gesloten_uur;
            public long verkoop;
            public long rendement;
        }

        /// <summary>
        /// Raid risk. kans is a percentage: zero is green, under 5 is gold and 5 or more is red.
        /// The bar fills at kans / 35, so 7 gives a fifth of the bar.
        /// </summary>
        [Serializable] public class InvalInfo
        {
            public float kans;
            public string[] factoren;
            public float hitte;
            public int dossier;
            public int hitte_vanaf;
            public int dossier_vanaf;
            public int legitimiteit;
            public float bekendheid;
        }

        /// <summary>
        /// Wanted-notice state. When actief is true it is shown as a two-line red warning with
        /// pakkans and dossier against drempel; otherwise a single grey line shows only drempel.
        /// </summary>
        [Serializable] public class Opsporing
        {
            public bool actief;
            public int dossier;
            public int drempel;
            public int pakkans;
        }

        /// <summary>
        /// Laundering limits. The amount offered is capped by both ruimte and the player's cash,
        /// and no amount below minimum is offered.
        /// </summary>
        [Serializable] public class Witwassen
        {
            public long ruimte;
            public int kosten;
            public float dossier_per_100k;
            public long minimum;
        }

        /// <summary>
        /// One past raid. tijd is subtracted from BezitAntwoord.nu and the difference is read as
        /// seconds, so both must come from the same server clock.
        /// </summary>
        [Serializable] public class InvalRegel
        {
            public double tijd;
            public float kans;
            public bool thuis;
            public int cel_uur;
            public long beslag;
            public int kwijt;
            public string pand;
        }

        /// <summary>
        /// Full state returned by both the GET and every action POST. melding is shown above the
        /// content after an action.
        /// </summary>
        [Serializable] public class BezitAntwoord
        {
            public long geld;
            public long wit;
            public int rank_nr;
            public string land;
            public string land_naam;
            public int ronde_uur;
            public double nu;
            public Soort[] soorten;
            public Mijn[] mijn;
            public long onderhoud_zwart;
            public long onderhoud_wit;
            public long rendement;
            public long waarde;
            public InvalInfo inval;
            public Opsporing opsporing;
            public Witwassen witwassen;
            public InvalRegel[] invallen;
            public string melding;
        }

        /// <summary>
        /// Seconds of real time after which an open screen fetches fresh data on its own.
        /// </summary>
        const float Verversen = 15f;
        readonly Api _api;
        /// <summary>
        /// Runs the coroutines that Api returns. It is supplied by the caller because this class
        /// does not derive from MonoBehaviour.
        /// </summary>
        readonly Func<IEnumerator, Coroutine> _start;

        /// <summary>
        /// Looks the key up in the Dutch table when Taal.Huidig is "nl" and in the English table
        /// otherwise, and passes the found text through Opmaak.Tijdwoorden. An unknown key is
        /// returned as the key itself.
        /// </summary>
        static string T(string sleutel)
        {
            return (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out string r)
                ? Opmaak.Tijdwoorden(r)
                : sleutel;
        }
        /// <summary>
        /// The looked-up text is used as a string.Format pattern, so its {0}, {1} markers take the
        /// values in order.
        /// </summary>
        static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

        /// <summary>Tekstsleutels van de gevraagde taal.</summary>
        public static IEnumerable<string> Sleutels(bool nl) => nl ? NlTeksten.Keys : EnTeksten.Keys;

        public bool Open { get; private set; }
        /// <summary>Wordt aangeroepen om na het sluiten naar het vastgoed te gaan.</summary>
        public Action NaarVastgoed;

        /// <summary>
        /// Laundering sub-screen. It shares the same Api and coroutine starter, and Teken hands the
        /// whole frame to it while it is open.
        /// </summary>
        readonly Witwasscherm _witwas;

        /// <summary>
        /// Null until the first response arrives, and Teken shows only the loading text until then.
        /// A failed request leaves the previous data in place.
        /// </summary>
        BezitAntwoord _data;
        /// <summary>
        /// Last server message or error text. It stays visible until a later action or error
        /// replaces it.
        /// </summary>
        string _melding = "";
        /// <summary>
        /// Set only by Actie and cleared by either the success callback or Fout. The automatic
        /// reload is skipped while an action is pending.
        /// </summary>
        bool _bezig;
        Vector2 _scroll;
        /// <summary>
        /// Starts well in the past so that the first Teken counts as overdue. The laundering
        /// callback resets it to the same value to force a reload.
        /// </summary>
        float _opgehaald = -100f;
        /// <summary>
        /// Id of the owned property whose sell button is waiting for its second click; -1 means
        /// none. It is cleared on every toggle and every action.
        /// </summary>
        int _bevestig = -1;
        /// <summary>
        /// Index into Wasdelen. The default of 2 selects the 100% chip.
        /// </summary>
        int _wasdeel = 2;
        /// <summary>
        /// Content height measured at the end of the previous frame. It sizes the scroll area one
        /// frame late, which is why it starts with a generous guess.
        /// </summary>
        float _inhoudHoogte = 900f;

        public Bezitscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
            // When laundering changes something, the outer Vernieuwen is passed on and _opgehaald
            // is reset. Teken returns early while the sub-screen is open, so the reload happens on
            // the first frame this screen draws itself again.
            _witwas = new Witwasscherm(api, start) { Vernieuwen = () => { Vernieuwen?.Invoke(); _opgehaald = -100f; } };
        }

        /// <summary>Na elke geslaagde actie aangeroepen, zodat de rest van het spel kan bijwerken.</summary>
        public Action Vernieuwen;

        /// <summary>
        /// Opening clears any pending sell confirmation, closes the laundering sub-screen and
        /// starts a fetch at once. Closing does the same except the fetch.
        /// </summary>
        public void Wissel()
        {
            Open = !Open;
            _bevestig = -1;
            _witwas.Sluit();
            if (Open) Laad();
        }

        public void Sluit()
        {
            Open = false;
            _witwas.Sluit();
        }

        /// <summary>
        /// The timestamp is set before the request goes out, so the 15-second check does not fire
        /// again while the answer is on its way. Laad does not set _bezig, so a GET and an action
        /// can overlap, and whichever answer arrives last becomes _data.
        /// </summary>
        void Laad()
        {
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<BezitAntwoord>("/api/bezit", a => { _data = a; }, Fout));
        }

        /// <summary>
        /// Shared error handler for GET and POST. It frees the action lock and shows the server's
        /// text but keeps the old data.
        /// </summary>
        void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        /// <summary>
        /// Ignores the call while another action is pending. On success the returned state replaces
        /// _data, its melding becomes the message (empty when null) and Vernieuwen tells the rest
        /// of the game. On failure, Fout releases the lock.
        /// </summary>
        void Actie(string pad, object body = null)
        {
            if (_bezig) return;
            _bezig = true;
            _bevestig = -1;
            _start(_api.Post<BezitAntwoord>(pad, body, a =>
            {
                _bezig = false;
                _data = a;
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        public void Teken(float breedte, Net.Ik ik)
        {
            if (!Open) return;
            if (_witwas.Open) { _witwas.Teken(breedte); return; }
            // Automatic refresh, checked once per frame against real time so it also runs while
            // the game is paused.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Stijl.Verduister(breedte);
            // The window is at most 960 wide and keeps 10 pixels of margin on each side on smaller
            // screens.
            float wg = Mathf.Min(960f, breedte - 20f);
            Rect venster = Stijl.VensterVak(breedte, wg, Hulp.HoofdstukVan("bezit"));
            Stijl.PaneelVlak(venster, Stijl.PaneelVol);

            GUI.Label(new Rect(venster.x + 20f, venster.y + 12f, venster.width - 160f, 32f), T("titel"), Stijl.Titel);
            GUI.Label(new Rect(venster.x + 20f, venster.y + 40f, venster.width - 160f, 18f),
                "<i>" + T("motto") + "</i>", Stijl.Klein);
            // Returning right after closing skips drawing the rest of the window in the same
            // frame.
            if (GUI.Button(new Rect(venster.xMax - 110f, venster.y + 14f, 94f, 30f), T("sluiten"), Stijl.Knop))
            { Open = false; return; }
            if (NaarVastgoed != null)
            {
                float bh = Stijl.KnopBreedte(T("vastgoed"));
                // The property button sits left of the close button with an 8-pixel gap, and is
                // drawn only when a handler is set.
                if (GUI.Button(new Rect(venster.xMax - 118f - bh, venster.y + 14f, bh, 30f), T("vastgoed"), Stijl.Knop))
                { Open = false; NaarVastgoed.Invoke(); return; }
            }

            float ry = venster.y + 64f;
            // The message line takes 26 pixels when present and pushes the content area down.
            if (!string.IsNullOrEmpty(_melding))
            {
                GUI.Label(new Rect(venster.x + 20f, ry, venster.width - 40f, 22f), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                ry += 26f;
            }

            Rect beeld = new Rect(venster.x + 10f, ry, venster.width - 20f, venster.yMax - ry - 10f);
            if (_data == null)
            { GUI.Label(new Rect(beeld.x + 10f, beeld.y + 10f, beeld.width - 20f, 24f), T("laden"), Stijl.Tekst); return; }
            // The inner width leaves 18 pixels for the vertical scrollbar. The height is at least
            // the visible height, so short content still fills the view.
            var inhoud = new Rect(0, 0, beeld.width - 18f, Math.Max(_inhoudHoogte, beeld.height - 4f));
            _scroll = Aanraak.BeginScrollView(beeld, _scroll, inhoud);
            float w = inhoud.width;
            float y = BeeldBank.Kopbeeld(0f, w, BeeldBank.Nacht(Kopbeeld(out string bijschrift)), bijschrift);
            y = TekenKop(y, w);
            y = TekenRisico(y, w);
            y = TekenWassen(y, w);
            y = TekenMijn(y, w);
            y = TekenTeKoop(y, w);
            y = TekenInvallen(y, w);
            GUI.EndScrollView();
            // Stored for the next frame's scroll size, with 10 pixels of bottom padding.
            _inhoudHoogte = y + 10f;
        }

        /// <summary>
        /// De kop toont het bezit waar het meest in is ingelegd.
        /// </summary>
        string Kopbeeld(out string onderschrift)
        {
            // Picks the owned property with the highest ingelegd among those BeeldBank has an
            // image for; a tie keeps the earlier one. With no match, the villa image is used and
            // no caption is set.
            onderschrift = null;
            Mijn beste = null;
            foreach (var m in _data.mijn ?? Array.Empty<Mijn>())
            {
                if (BeeldBank.BezitNaam(m.soort) == null) continue;
                if (beste == null || m.ingelegd > beste.ingelegd) beste = m;
            }
            if (beste == null) return BeeldBank.BezitNaam("villa");
            // The caption is the property name, followed by its country name when one is given.
            onderschrift = string.IsNullOrEmpty(beste.land_naam) ? beste.naam : beste.naam + "  ·  " + beste.land_naam;
            return BeeldBank.BezitNaam(beste.soort);
        }

        static void Kop(ref float ry, float w, string tekst) => Stijl.SectieKop(ref ry, w, tekst);

        static void Leeg(ref float ry, float w, string tekst) => Stijl.LeegRegel(ref ry, w, tekst);

        /// <summary>Een knop rechts uitlijnen: geeft z'n rand terug om de volgende links ervan te zetten.</summary>
        bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            // The button width is the measured text width plus 6. The shared right edge moves left
            // by that width and then by a 6-pixel gap, so successive calls line buttons up from
            // right to left.
            float bh = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            rechts -= bh;
            // Disabled when the caller says so or while an action is pending. GUI.enabled is reset
            // afterwards so later controls are not affected.
            GUI.enabled = aan && !_bezig;
            bool klik = GUI.Button(new Rect(rechts, y, bh, 28f), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            rechts -= 6f;
            return klik;
        }

        static string Geldsoort(string geld) => geld == "wit" ? T("witgeld") : T("zwart");

        static string Geleden(double seconden)
        {
            // Seconds are truncated to whole hours, and negatives (a clock ahead of nu) become 0.
            // From 48 hours on, whole days are shown: 100000 s gives 27 hours, while 200000 s
            // gives 55 hours and so 2 days.
            int uur = Math.Max(0, (int)(seconden / 3600.0));
            return uur >= 48 ? T("dagen", uur / 24) : T("uur", uur);
        }

        float TekenKop(float ry, float w)
        {
            GUI.Label(new Rect(10f, ry, w - 20f, 22f),
                T("geld", Opmaak.Geld(_data.geld), "<color=#e3c27a>" + Opmaak.Geld(_data.wit) + "</color>"), Stijl.Kop);
            ry += 24f;
            GUI.Label(new Rect(10f, ry, w - 20f, 18f),
                T("per_ronde", _data.ronde_uur, Opmaak.Geld(_data.onderhoud_zwart), Opmaak.Geld(_data.onderhoud_wit), Opmaak.Geld(_data.rendement)),
                Stijl.Klein);
            ry += 20f;
            // The value line is drawn only for a positive total, so a player without value gets a
            // shorter header.
            if (_data.waarde > 0)
            {
                GUI.Label(new Rect(10f, ry, w - 20f, 18f), T("waarde", Opmaak.Geld(_data.waarde)), Stijl.Klein);
                ry += 20f;
            }
            return ry + 10f;
        }

        float TekenRisico(float ry, float w)
        {
            Kop(ref ry, w, T("risico"));
            InvalInfo i = _data.inval;
            if (i != null)
            {
                // The label colour and the bar colour below use the same thresholds: green at 0,
                // gold under 5, red from 5.
                string kleur = i.kans <= 0f ? "#7fa66a" : (i.kans < 5f ? "#c9a24f" : "#c8553d");
                // On narrow screens the bar moves under the label at full width. On wide screens
                // it sits right of the label in the same row.
                bool smal = Smal(w);
                GUI.Label(new Rect(12f, ry, smal ? w - 24f : w * 0.6f, 22f),
                    "<color=" + kleur + ">" + T("invalkans", Opmaak.Getal1(i.kans)) + "</color>", Stijl.KopRegel);
                if (smal) ry += 24f;
                Stijl.Balk(smal ? new Rect(12f, ry + 2f, w - 24f, 6f) : new Rect(w * 0.62f, ry + 8f, w * 0.36f, 6f),
                    i.kans / 35f, i.kans <= 0f ? Stijl.Groen : (i.kans < 5f ? Stijl.Goud : Stijl.Rood));
                ry += smal ? 14 : 24;

                GUI.Label(new Rect(12f, ry, w - 24f, 18f),
                    T("meters", Mathf.RoundToInt(i.hitte), Opmaak.Aantal(i.dossier), i.legitimiteit),
                    Stijl.KleinRegel);
                ry += 20f;
                // The hint about the heat and file thresholds appears only when there is no raid
                // chance at all.
                if (i.kans <= 0f)
                {
                    GUI.Label(new Rect(12f, ry, w - 24f, 18f),
                        "<color=#7fa66a>" + T("stil", i.hitte_vanaf, i.dossier_vanaf) + "</color>", Stijl.Klein);
                    ry += 20f;
                }
                // Each risk factor from the server gets its own indented 18-pixel line; a null
                // list draws nothing.
                foreach (string f in i.factoren ?? Array.Empty<string>())
                {
                    GUI.Label(new Rect(24f, ry, w - 36f, 18f), "· " + f, Stijl.KleinRegel);
                    ry += 18f;
                }
            }
            Opsporing o = _data.opsporing;
            if (o != null)
            {
                ry += 4f;
                string tekst = o.actief
                    ? "<color=#c8553d>" + T("opsporing_aan", o.pakkans, Opmaak.Aantal(o.dossier), Opmaak.Aantal(o.drempel)) + "</color>"
                    : "<color=#9c9488>" + T("opsporing_uit", Opmaak.Aantal(o.drempel)) + "</color>";
                GUI.Label(new Rect(12f, ry, w - 24f, 36f), tekst, Stijl.Klein);
                ry += o.actief ? 36 : 20;
            }
            return ry + 10f;
        }

        float TekenWassen(float ry, float w)
        {
            Kop(ref ry, w, T("wassen"));
            Witwassen d = _data.witwassen;
            // Without laundering data, only the section heading is drawn.
            if (d == null) return ry;
            GUI.Label(new Rect(12f, ry, w - 24f, 36f),
                T("wassen_uitleg", d.kosten, Opmaak.Getal(d.dossier_per_100k)), Stijl.Klein);
            ry += 36f;

            GUI.enabled = !_bezig;
            if (GUI.Button(new Rect(12f, ry, Stijl.KnopBreedte(T("kanalen")), 30f), T("kanalen"), Stijl.Knop))
                _witwas.Openen();
            GUI.enabled = true;
            ry += 38f;

            // What can be laundered now is the smaller of the remaining room and the cash on hand.
            long max = Math.Min(d.ruimte, _data.geld);
            // If that is under the minimum, only a message is shown. It is the 'full' text when
            // the room itself is too small, and otherwise the remaining room, which tells the
            // player that cash is what is missing. For example, room 50000, cash 4000 and minimum
            // 10000 show the room line.
            if (max < d.minimum)
            { Leeg(ref ry, w, d.ruimte < d.minimum ? T("was_vol") : T("ruimte", Opmaak.Geld(d.ruimte))); return ry; }

            GUI.Label(new Rect(12f, ry + 4f, 220f, 20f), T("ruimte", Opmaak.Geld(d.ruimte)), Stijl.Klein);

            float x = 240f;
            for (int i = 0; i < Wasdelen.Length; i++)
            {
                string sop = string.Format("{0}%", Mathf.RoundToInt(Wasdelen[i] * 100));
                float b = Stijl.ChipBreedte(sop) + 12f;
                // Chip labels are the fractions as whole percentages; clicking one stores its
                // index for the amount below.
                if (Stijl.ChipKnop(new Rect(x, ry, b, 26f), sop, _wasdeel == i)) _wasdeel = i;
                x += b + 6f;
            }
            // The amount is the chosen share of the maximum, but never under the minimum. With a
            // maximum of 150000, 25% gives 37500; with a maximum of 30000 and minimum 10000, 25%
            // would be 7500 and becomes 10000. Because the maximum is already at least the minimum
            // here, the amount never exceeds it.
            long bedrag = Math.Max(d.minimum, (long)(max * Wasdelen[_wasdeel]));
            string lbl = T("was_knop", Opmaak.Geld(bedrag));
            GUI.enabled = !_bezig;
            if (GUI.Button(new Rect(x + 10f, ry - 2f, Stijl.KnopBreedte(lbl), 30f), lbl, Stijl.Knop))
                Actie("/api/bezit/witwassen", new WasBody { bedrag = bedrag });
            GUI.enabled = true;
            return ry + 40f;
        }

        float TekenMijn(float ry, float w)
        {
            Kop(ref ry, w, T("mijn"));
            Mijn[] mijn = _data.mijn ?? Array.Empty<Mijn>();
            // With no owned properties, an empty-state line replaces the list.
            if (mijn.Length == 0) { Leeg(ref ry, w, T("geen_bezit")); return ry; }

            foreach (Mijn m in mijn)
            {
                var rij = new Rect(0f, ry, w, 46f);
                Stijl.Vlak(rij, new Color(0.79f, 0.64f, 0.31f, m.werkt && m.hier ? 0.07f : 0.025f));
                BeeldBank.TekenOfLetter(new Rect(6f, ry + 5f, 36f, 36f), BeeldBank.Icoon(m.soort), m.naam, m.werkt && m.hier);

                string haakje = string.IsNullOrEmpty(m.land_naam) ? m.naam : m.naam + " <size=12><color=#9c9488>· " + m.land_naam + "</color></size>";
                GUI.Label(new Rect(50f, ry + 3f, w - 298f, 22f), haakje, Stijl.KopRegel);
                // An active property is green in its own country and grey with "only works in"
                // elsewhere. A non-active one shows its status text in red.
                string status = m.status == "actief"
                    ? (m.hier ? "<color=#7fa66a>" + m.status_tekst + "</color>" : "<color=#9c9488>" + T("elders", m.land_naam) + "</color>")
                    : "<color=#c8553d>" + m.status_tekst + (m.gesloten_uur > 0 ? " (" + T("dicht_uur", m.gesloten_uur) + ")" : "") + "</color>";
                string geld = m.rendement > 0
                    ? T("regel_rendement", Opmaak.Geld(m.rendement)) + "  ·  " + T("ingelegd", Opmaak.Geld(m.ingelegd))
                    : T("regel_mijn", Opmaak.Geld(m.onderhoud), Geldsoort(m.geld));
                GUI.Label(new Rect(50f, ry + 24f, w - 298f, 18f), status + "  ·  " + geld, Stijl.KleinRegel);

                float rechts = rij.xMax - 8f;
                // Selling takes two clicks. The first stores the id and relabels the button as a
                // confirmation with the sale price; the second, on the same property, posts the
                // sale.
                string tekst = _bevestig == m.id ? T("zeker", Opmaak.Geld(m.verkoop)) : T("verkopen", Opmaak.Geld(m.verkoop));
                if (KnopRechts(ref rechts, ry + 9f, tekst))
                {
                    // Clicking a different property's button moves the confirmation there instead
                    // of selling.
                    if (_bevestig == m.id) Actie($"/api/bezit/{m.id}/verkopen");
                    else _bevestig = m.id;
                }
                ry += 50f;
            }
            return ry + 8f;
        }

        float TekenTeKoop(float ry, float w)
        {
            // The heading shows the current country in capitals; a missing name leaves it empty.
            Kop(ref ry, w, T("koop", (_data.land_naam ?? "").ToUpperInvariant()));
            Soort[] soorten = _data.soorten ?? Array.Empty<Soort>();

            foreach (Soort s in soorten)
            {
                // Below 660 pixels each row is drawn by the stacked layout instead, and the wide
                // layout below is skipped.
                if (Smal(w)) { ry = TeKoopSmal(ry, w, s); continue; }
                string effect = s.effecten != null && s.effecten.Length > 0 ? string.Join("  ·  ", s.effecten) : "";

                // Row height is 50 plus 18 per line: 86 without a reason and 104 with one. That is
                // enough for the label rows placed at offsets 24 to 78.
                int regels = string.IsNullOrEmpty(s.reden) ? 2 : 3;
                float vastgoedH = 50f + 18f * regels;
                var rij = new Rect(0f, ry, w, vastgoedH);
                Stijl.Vlak(rij, new Color(1f, 1f, 1f, s.kan ? 0.045f : 0.02f));

                // Unavailable types get a faded icon. The previous GUI.color is restored so the
                // fade does not spread to later drawing.
                Color vorig = GUI.color;
                GUI.color = s.kan ? Color.white : new Color(1f, 1f, 1f, 0.55f);
                BeeldBank.TekenOfLetter(new Rect(6f, ry + 6f, 48f, 48f), BeeldBank.Icoon(s.id), s.naam);
                GUI.color = vorig;

                string naam = s.kan ? s.naam : "<color=#9c9488>" + s.naam + "</color>";
                GUI.Label(new Rect(62f, ry + 3f, w * 0.5f - 50f, 22f), naam, Stijl.KopRegel);

                string prijs = "<color=#e3c27a>" + Opmaak.Geld(s.prijs) + "</color>"
                             + (s.wit_procent > 0 ? "  <size=12>(" + T("wit_deel", s.wit_procent) + ")</size>" : "");
                GUI.Label(new Rect(w * 0.5f, ry + 3f, w * 0.5f - 130f, 22f), prijs, Stijl.KopRegel);

                string haak2 = (s.onderhoud > 0 ? T("onderhoud", Opmaak.Geld(s.onderhoud), Geldsoort(s.geld)) + "  ·  " : "")
                             + T("vanaf", s.rank_naam)
                             + (s.ingelegd > 0 ? "  ·  " + T("ingelegd", Opmaak.Geld(s.ingelegd)) : "");
                GUI.Label(new Rect(62f, ry + 24f, w - 200f, 18f), haak2, Stijl.KleinRegel);
                GUI.Label(new Rect(62f, ry + 42f, w - 200f, 18f), "<color=#c9a24f>" + effect + "</color>", Stijl.KleinRegel);
                GUI.Label(new Rect(62f, ry + 60f, w - 200f, 18f), "<i>" + s.uitleg + "</i>", Stijl.KleinRegel);
                if (!string.IsNullOrEmpty(s.reden))
                    GUI.Label(new Rect(62f, ry + 78f, w - 200f, 18f), "<color=#c8553d>" + s.reden + "</color>", Stijl.KleinRegel);

                float rechts = rij.xMax - 8f;
                // The Buy button is disabled, not hidden, when the server says the type cannot be
                // bought.
                if (KnopRechts(ref rechts, ry + 8f, T("kopen"), s.kan)) Actie("/api/bezit/kopen/" + s.id);

                ry += vastgoedH + 4f;
            }
            return ry + 8f;
        }

        static bool Smal(float w) => w < 660f;

        /// <summary>Smalle weergave (onder 660 px): de knop staat rechtsboven en de regels staan
        /// onder elkaar, met zoveel hoogte als hun tekst nodig heeft.</summary>
        float TeKoopSmal(float ry, float w, Soort s)
        {
            // Text width is what remains right of the 62-pixel icon column, minus a 10-pixel
            // margin.
            float tb = w - 62f - 10f;
            // An empty line gets zero height and is skipped. Any other line gets its wrapped
            // height at the text width, at least 18, plus 2 spacing.
            float H(string t) => string.IsNullOrEmpty(t) ? 0f : Mathf.Max(18f, Stijl.Klein.CalcHeight(new GUIContent(t), tb)) + 2f;
            string effecten = s.effecten != null && s.effecten.Length > 0 ? "<color=#c9a24f>" + string.Join("  ·  ", s.effecten) + "</color>" : "";
            string haak2 = (s.onderhoud > 0 ? T("onderhoud", Opmaak.Geld(s.onderhoud), Geldsoort(s.geld)) + "  ·  " : "")
                         + T("vanaf", s.rank_naam)
                         + (s.ingelegd > 0 ? "  ·  " + T("ingelegd", Opmaak.Geld(s.ingelegd)) : "");
            // The line for uitleg is never empty because of its italic tags, while the effects and
            // reason lines vanish when they have no text.
            string[] regels = { haak2, effecten, "<i>" + s.uitleg + "</i>", string.IsNullOrEmpty(s.reden) ? "" : "<color=#c8553d>" + s.reden + "</color>" };
            float blok = 50f;
            foreach (string t in regels) blok += H(t);
            // The block is 50 for name and price plus the lines, plus 6, and at least 62 so the
            // 48-pixel icon fits. Four 20-pixel lines give 136; a single line gives 76.
            blok = Mathf.Max(blok + 6f, 62f);

            var rij = new Rect(0f, ry, w, blok);
            Stijl.Vlak(rij, new Color(1f, 1f, 1f, s.kan ? 0.045f : 0.02f));

            Color vorig = GUI.color;
            GUI.color = s.kan ? Color.white : new Color(1f, 1f, 1f, 0.55f);
            BeeldBank.TekenOfLetter(new Rect(6f, ry + 6f, 48f, 48f), BeeldBank.Icoon(s.id), s.naam);
            GUI.color = vorig;

            float rechts = rij.xMax - 8f;
            // The button is drawn before the name and price so its left edge limits their width.
            if (KnopRechts(ref rechts, ry + 6f, T("kopen"), s.kan)) Actie("/api/bezit/kopen/" + s.id);

            string naam = s.kan ? s.naam : "<color=#9c9488>" + s.naam + "</color>";
            GUI.Label(new Rect(62f, ry + 3f, rechts - 62f - 4f, 22f), naam, Stijl.KopRegel);
            string prijs = "<color=#e3c27a>" + Opmaak.Geld(s.prijs) + "</color>"
                         + (s.wit_procent > 0 ? "  <size=12>(" + T("wit_deel", s.wit_procent) + ")</size>" : "");
            GUI.Label(new Rect(62f, ry + 25f, rechts - 62f - 4f, 22f), prijs, Stijl.KopRegel);

            float yy = ry + 50f;
            foreach (string t in regels)
            {
                float h = H(t);
                if (h <= 0f) continue;
                GUI.Label(new Rect(62f, yy, tb, h), t, Stijl.Klein);
                yy += h;
            }
            return ry + blok + 4f;
        }

        float TekenInvallen(float ry, float w)
        {
            Kop(ref ry, w, T("invallen"));
            InvalRegel[] regels = _data.invallen ?? Array.Empty<InvalRegel>();
            if (regels.Length == 0) { Leeg(ref ry, w, T("geen_invallen")); return ry; }

            foreach (InvalRegel d in regels)
            {
                // The age comes from the server's own current time, not the device clock.
                string tijd = Geleden(_data.nu - d.tijd);
                string tekst = d.thuis
                    ? T("inval_thuis", tijd, d.cel_uur, Opmaak.Geld(d.beslag))
                    : T("inval_weg", tijd, Opmaak.Geld(d.beslag));
                // When a property was closed by the raid, its name is appended to the same line.
                if (!string.IsNullOrEmpty(d.pand)) tekst += T("inval_pand", d.pand);
                GUI.Label(new Rect(12f, ry, w - 24f, 18f), "<color=#c8553d>·</color> " + tekst, Stijl.KleinRegel);
                ry += 20f;
            }
            return ry + 8f;
        }

        /// <summary>
        /// Dutch texts. Keys must match the English table, since T falls back to showing the key.
        /// The %RU% and %PR% markers are not format placeholders; every found text passes through
        /// Opmaak.Tijdwoorden before string.Format fills {0}, {1} and so on.
        /// </summary>
        static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Bezit", ["sluiten"] = "Sluiten", ["laden"] = "Laden ...", ["vastgoed"] = "Vastgoed te koop", ["kanalen"] = "Kanalen, geldhuis en fiscus \u203A",
            ["motto"] = "Bouw langzaam. Wie stil blijft, houdt wat hij heeft.",
            ["geld"] = "Cash {0}  \u00B7  wit {1}",
            ["per_ronde"] = "Per {0} uur: onderhoud {1} cash + {2} wit  \u00B7  rendement {3}",
            ["waarde"] = "Waarde van je bezit: {0}",
            ["risico"] = "RISICO",
            ["invalkans"] = "Kans op een inval in de komende %RU% uur: {0}%",
            ["stil"] = "Stil. Onder hitte {0} of een dossier van {1} komt de politie niet langs.",
            ["meters"] = "Hitte {0}  \u00B7  dossier {1}  \u00B7  legitimiteit {2}",
            ["opsporing_aan"] = "OPSPORINGSBERICHT: je naam staat op de lijsten aan de grens (+{0}% pakkans). Dossier {1} / {2}.",
            ["opsporing_uit"] = "Geen opsporingsbericht (vanaf dossier {0}).",
            ["wassen"] = "WITWASSEN",
            ["wassen_uitleg"] = "Cash via een notaris naar de bank: {0}% kosten, en elke 100.000 komt {1} punten in je dossier.",
            ["ruimte"] = "Nu nog: {0} (%PR%)",
            ["was_knop"] = "Was {0}",
            ["was_vol"] = "Voorlopig valt er niets meer te wassen zonder op te vallen. Over hoogstens %RU% uur weer.",
            ["mijn"] = "JOUW BEZIT",
            ["geen_bezit"] = "Nog niets. Begin klein: een advocaat, een safehouse.",
            ["regel_mijn"] = "Onderhoud {0} {1} %PR%",
            ["regel_rendement"] = "Rendement {0} %PR%",
            ["verkopen"] = "Verkopen ({0})",
            ["zeker"] = "Zeker? {0}",
            ["elders"] = "werkt alleen in {0}",
            ["dicht_uur"] = "nog {0} uur",
            ["koop"] = "TE KOOP IN {0}",
            ["kopen"] = "Kopen",
            ["prijs"] = "{0}",
            ["wit_deel"] = "{0}% wit",
            ["onderhoud"] = "+ {0} {1} %PR%",
            ["vanaf"] = "vanaf {0}",
            ["ingelegd"] = "Ingelegd: {0}",
            ["zwart"] = "cash",
            ["witgeld"] = "wit",
            ["invallen"] = "INVALLEN",
            ["geen_invallen"] = "Nog nooit binnengevallen.",
            ["inval_thuis"] = "{0} geleden \u00B7 thuis, {1} uur cel \u00B7 {2} in beslag",
            ["inval_weg"] = "{0} geleden \u00B7 je was weg \u00B7 {1} in beslag",
            ["inval_pand"] = " \u00B7 {0} gesloten",
            ["uur"] = "{0} uur",
            ["dagen"] = "{0} dagen",
        };

        /// <summary>
        /// English texts, with the same keys and the same placeholder order as the Dutch table.
        /// </summary>
        static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Holdings", ["sluiten"] = "Close", ["laden"] = "Loading ...", ["vastgoed"] = "Property for sale", ["kanalen"] = "Channels, counting house and taxman \u203A",
            ["motto"] = "Build slowly. Whoever stays quiet keeps what he has.",
            ["geld"] = "Cash {0}  \u00B7  clean {1}",
            ["per_ronde"] = "Per {0} hours: upkeep {1} cash + {2} clean  \u00B7  return {3}",
            ["waarde"] = "Value of your property: {0}",
            ["risico"] = "RISK",
            ["invalkans"] = "Chance of a raid in the next %RU% hours: {0}%",
            ["stil"] = "Quiet. Below heat {0} or a file of {1} the police don't come by.",
            ["meters"] = "Heat {0}  \u00B7  file {1}  \u00B7  legitimacy {2}",
            ["opsporing_aan"] = "WANTED NOTICE: your name is on the lists at the border (+{0}% chance of being caught). File {1} / {2}.",
            ["opsporing_uit"] = "No wanted notice (from file {0}).",
            ["wassen"] = "LAUNDERING",
            ["wassen_uitleg"] = "Cash to the bank through a notary: {0}% fees, and every 100,000 adds {1} points to your file.",
            ["ruimte"] = "Now: {0} left (%PR%)",
            ["was_knop"] = "Launder {0}",
            ["was_vol"] = "Nothing more to launder for now without standing out. Again within %RU% hours.",
            ["mijn"] = "YOUR PROPERTY",
            ["geen_bezit"] = "Nothing yet. Start small: a lawyer, a safehouse.",
            ["regel_mijn"] = "Upkeep {0} {1} %PR%",
            ["regel_rendement"] = "Return {0} %PR%",
            ["verkopen"] = "Sell ({0})",
            ["zeker"] = "Sure? {0}",
            ["elders"] = "only works in {0}",
            ["dicht_uur"] = "{0} hours left",
            ["koop"] = "FOR SALE IN {0}",
            ["kopen"] = "Buy",
            ["prijs"] = "{0}",
            ["wit_deel"] = "{0}% clean",
            ["onderhoud"] = "+ {0} {1} %PR%",
            ["vanaf"] = "from {0}",
            ["ingelegd"] = "Invested: {0}",
            ["zwart"] = "cash",
            ["witgeld"] = "clean",
            ["invallen"] = "RAIDS",
            ["geen_invallen"] = "Never been raided.",
            ["inval_thuis"] = "{0} ago \u00B7 at home, {1} hours in jail \u00B7 {2} seized",
            ["inval_weg"] = "{0} ago \u00B7 you were out \u00B7 {1} seized",
            ["inval_pand"] = " \u00B7 {0} shut down",
            ["uur"] = "{0} hours",
            ["dagen"] = "{0} days",
        };

        /// <summary>De delen van de witwasruimte waaruit je kunt kiezen.</summary>
        static readonly float[] Wasdelen = { 0.25f, 0.5f, 1f };
        /// <summary>
        /// Request body for the laundering POST, carrying only the chosen amount.
        /// </summary>
        [Serializable] class WasBody { public long bedrag; }
    }
}
