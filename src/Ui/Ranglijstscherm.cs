/*
 * Shows a leaderboard window whose rows, options and headings all come from the server, plus a
 * line with the player's own place. Wissel opens or closes the window, and opening starts Ververs,
 * which runs the request through the injected start delegate. Its callbacks fill either _lijst or
 * _melding and clear _laden. Teken must run on every IMGUI pass with the screen width. It draws
 * nothing while closed and shows no option chips until a response arrives, because those chips are
 * built from _lijst itself.
 */
using System;
using System.Collections;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    // Ranglijst. De server ordent en telt; hier komt alleen weg wat er staat,
    // met daarbij jouw eigen plek.

    [Serializable]
    public sealed class RangRij
    {
        /// <summary>
        /// Rank number; places 1 to 3 are drawn in gold, all others in off-white.
        /// </summary>
        public int plek;
        public string naam;
        public string tag;
        public string titel;
        public string waar;
        public string clan;
        /// <summary>
        /// Member count, shown in the place column instead of waar when the list is the clan list.
        /// </summary>
        public int leden;
        /// <summary>
        /// Score and second value are display strings, drawn right-aligned exactly as received.
        /// </summary>
        public string score;
        public string tweede;
        /// <summary>
        /// Marks the player's own row, which gets a translucent gold background.
        /// </summary>
        public bool jij;
        /// <summary>
        /// An anonymous row shows its titel in grey italics instead of a name, with a fixed
        /// "nameless" subline.
        /// </summary>
        public bool anoniem;
    }
    [Serializable]
    public sealed class RangKeuze
    {
        public string id;
        public string naam;
    }
    [Serializable]
    public sealed class RangJij
    {
        public int plek;
        public string score;
        public string titel;
    }
    [Serializable]
    public sealed class Ranglijst
    {
        public string soort;
        public string bereik;
        public string bereik_naam;
        public string uitleg;
        public string kop_score;
        public string kop_tweede;
        /// <summary>
        /// Each option's id goes back into the request query when its chip is clicked; naam is only
        /// the chip label.
        /// </summary>
        public RangKeuze[] soorten;
        public RangKeuze[] bereiken;
        public RangRij[] rijen;
        /// <summary>
        /// When this is null or its plek is 0 or less, the header says the player is not ranked.
        /// </summary>
        public RangJij jij;
        public int totaal;
        public double bijgewerkt;
        public double volgende;
    }

    public sealed class Ranglijstscherm
    {
        readonly Api _api;
        readonly Action<IEnumerator> _start;

        public bool Open { get; private set; }
        /// <summary>
        /// Defaults sent on the first open, before the server has supplied any options.
        /// </summary>
        string _soort = "schaduw";
        string _bereik = "land";
        /// <summary>
        /// Null means nothing is loaded; it is cleared on close, so reopening starts blank and
        /// fetches again.
        /// </summary>
        Ranglijst _lijst;
        /// <summary>
        /// While true, chip clicks are ignored, so only one selection change is pending at a time.
        /// </summary>
        bool _laden;
        string _melding = "";
        Vector2 _scroll;

        public Ranglijstscherm(Api api, Action<IEnumerator> start)
        {
            _api = api;
            _start = start;
        }

        public void Wissel()
        {
            Open = !Open;
            if (Open) Ververs(); else _lijst = null;
        }

        void Ververs()
        {
            _laden = true;
            _melding = "";
            // On success the list is replaced and the scroll is reset to the top for the new
            // selection. On failure the previous list is kept, and the error text is only drawn
            // while _lijst is null.
            _start(_api.Get<Ranglijst>("/api/ranglijst?soort=" + _soort + "&bereik=" + _bereik,
                l => { _laden = false; _lijst = l; _scroll = Vector2.zero; },
                (c, t) => { _laden = false; _melding = t; }));
        }

        public void Teken(float breedte)
        {
            if (!Open) return;
            Stijl.Laad();
            Stijl.Verduister(breedte);

            // Caps the window at 980 px and leaves a 16 px margin on each side; for a width of 800
            // this gives 768.
            float w = Mathf.Min(980f, breedte - 32f);
            Rect r = Stijl.VensterVak(breedte, w, Hulp.HoofdstukVan("ranglijst"));
            Stijl.PaneelVlak(r, Stijl.PaneelVol);
            GUI.Label(new Rect(r.x + 20, r.y + 12, 300, 32), Taal.T("ranglijst_titel"), Stijl.Titel);
            // Returning stops the rest of this frame from drawing once the window has closed.
            if (GUI.Button(new Rect(r.xMax - 110, r.y + 14, 94, 30), Taal.T("sluiten"), Stijl.Knop)) { Wissel(); return; }

            // De keuzes: eerst de soort, dan het bereik.
            float x = r.x + 20, y = r.y + 54;
            foreach (RangKeuze k in _lijst?.soorten ?? System.Array.Empty<RangKeuze>())
            {
                float b = Stijl.ChipBreedte(k.naam) + 12;
                // A click only acts on a chip that is not already selected and only when no
                // request is outstanding.
                if (Stijl.ChipKnop(new Rect(x, y, b, 26), k.naam, k.id == _soort) && k.id != _soort && !_laden)
                { _soort = k.id; Ververs(); }
                x += b + 6;
            }
            // Extra gap separating the kind chips from the scope chips.
            x += 18;
            foreach (RangKeuze k in _lijst?.bereiken ?? System.Array.Empty<RangKeuze>())
            {
                float b = Stijl.ChipBreedte(k.naam) + 12;
                // Scope chips that would overflow the right edge are dropped, along with every
                // chip after them; kind chips have no such check.
                if (x + b > r.xMax - 20) break;
                if (Stijl.ChipKnop(new Rect(x, y, b, 26), k.naam, k.id == _bereik) && k.id != _bereik && !_laden)
                { _bereik = k.id; Ververs(); }
                x += b + 6;
            }
            y += 36;

            // Reached before the first response arrives or after a failed first load: shows either
            // the loading text or the error.
            if (_lijst == null)
            {
                GUI.Label(new Rect(r.x + 20, y, r.width - 40, 22), _laden ? Taal.T("laden") : _melding, Stijl.Tekst);
                return;
            }

            // Waarom dit, en waar je staat.
            float hu = Stijl.Klein.CalcHeight(new GUIContent(_lijst.uitleg), r.width - 40);
            GUI.Label(new Rect(r.x + 20, y, r.width - 40, hu), _lijst.uitleg, Stijl.Klein);
            y += hu + 6;

            string jouw = _lijst.jij != null && _lijst.jij.plek > 0
                ? Taal.T("ranglijst_jij", _lijst.jij.plek, Opmaak.Aantal(_lijst.totaal), _lijst.jij.score)
                : Taal.T("ranglijst_jij_niet");
            GUI.Label(new Rect(r.x + 20, y, r.width - 40, 20), "<color=#c9a24f>" + jouw + "</color>", Stijl.KleinRegel);
            y += 26;

            bool clanlijst = _lijst.soort == "clans";

            // Kolommen.
            float xPlek = r.x + 20, xNaam = r.x + 70, xWaar = r.x + 20 + (r.width - 40) * 0.47f;
            float rechts = r.xMax - 24;
            float tweedeX = rechts - 100;
            // Score occupies 150 px ending at rechts - 110; the second value occupies the last 100
            // px up to rechts, leaving a 10 px gap between them.
            float scoreX = rechts - 110 - 150;
            float naamBr = xWaar - xNaam - 12, waarBr = scoreX - xWaar - 8;

            GUI.Label(new Rect(xPlek, y, 40, 18), "#", Stijl.KleinRegel);
            GUI.Label(new Rect(xNaam, y, naamBr, 18), Taal.T(clanlijst ? "ranglijst_kop_clan" : "ranglijst_kop_wie"), Stijl.KleinRegel);
            GUI.Label(new Rect(xWaar, y, waarBr, 18), Taal.T(clanlijst ? "ranglijst_kop_leden" : "ranglijst_kop_waar"), Stijl.KleinRegel);
            GUI.Label(new Rect(scoreX, y, 150, 18), _lijst.kop_score, Stijl.KleinRechts);
            GUI.Label(new Rect(tweedeX, y, 100, 18), _lijst.kop_tweede, Stijl.KleinRechts);
            y += 20;
            Stijl.Vlak(new Rect(r.x + 20, y, r.width - 40, 1), Stijl.Rand);
            y += 4;

            var rijen = _lijst.rijen ?? System.Array.Empty<RangRij>();
            if (rijen.Length == 0)
            {
                GUI.Label(new Rect(r.x + 20, y + 6, r.width - 40, 22), Taal.T("ranglijst_leeg"), Stijl.Tekst);
                return;
            }

            // Fixed row height, so the content height is simply rows × 42; for example, 50 rows
            // give 2100 px.
            const float rh = 42f;
            Rect zicht = new Rect(r.x + 10, y, r.width - 20, r.yMax - y - 12);
            _scroll = Aanraak.BeginScrollView(zicht, _scroll, new Rect(0, 0, zicht.width - 18, rijen.Length * rh), false, false);
            // Label positions inside the scroll view are relative to its origin, so each column x
            // is shifted left by the view's x.
            float x0 = r.x + 10;
            for (int i = 0; i < rijen.Length; i++)
            {
                RangRij k = rijen[i];
                float ry = i * rh;
                if (k.jij) Stijl.Vlak(new Rect(0, ry, zicht.width - 18, rh - 2), new Color(0.79f, 0.64f, 0.31f, 0.12f));

                string plekLijn = k.plek <= 3 ? "#c9a24f" : "#f3efe6";
                GUI.Label(new Rect(xPlek - x0, ry + 10, 44, 22), $"<color={plekLijn}>{k.plek}</color>", Stijl.KopRegel);

                string naam, sub;
                // Three name layouts: a clan shows its tag; an anonymous player shows a title and
                // a nameless note; anyone else shows a name, an optional clan tag and the title as
                // subline.
                if (clanlijst) { naam = k.naam + " <color=#9c9488>[" + k.tag + "]</color>"; sub = ""; }
                else if (k.anoniem) { naam = "<i><color=#9c9488>" + k.titel + "</color></i>"; sub = Taal.T("ranglijst_naamloos"); }
                else { naam = k.naam + (string.IsNullOrEmpty(k.clan) ? "" : " <color=#9c9488>[" + k.clan + "]</color>"); sub = k.titel; }
                GUI.Label(new Rect(xNaam - x0, ry + 3, naamBr, 20), Stijl.Afkappen(naam, Stijl.KopRegel, naamBr), Stijl.KopRegel);
                if (!string.IsNullOrEmpty(sub))
                    GUI.Label(new Rect(xNaam - x0, ry + 22, naamBr, 18), Stijl.Afkappen(sub, Stijl.KleinRegel, naamBr), Stijl.KleinRegel);

                string waar = clanlijst ? Opmaak.Aantal(k.leden) : k.waar;
                GUI.Label(new Rect(xWaar - x0, ry + 11, waarBr, 20), Stijl.Afkappen(waar, Stijl.KleinRegel, waarBr), Stijl.KleinRegel);

                GUI.Label(new Rect(scoreX - x0, ry + 10, 150, 22), k.score, Stijl.Rechts);
                GUI.Label(new Rect(tweedeX - x0, ry + 11, 100, 20), k.tweede, Stijl.KleinRechts);
            }
            // Closes the scroll view opened by Aanraak.BeginScrollView above.
            GUI.EndScrollView();
        }
    }
}
