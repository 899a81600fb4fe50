/*
 * Shows the rank title ladder and the player's progress toward the next title, loaded from the
 * server. Ververs fetches the ladder, and success sets _naarHuidig so that the next repaint
 * scrolls to the current rank. Teken draws a progress line and bar, then a scrolling list built
 * from the last array element up to the first. It measures the list height during one frame and
 * uses that height as the scroll content size in the next frame. Static helpers pick each step's
 * colour, marker and unlock text, and build the progress sentence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    // De ladder van titels, en hoe ver jij staat.

    [Serializable]
    public sealed class RangTrede
    {
        public int nummer;
        public string naam;
        /// <summary>
        /// Level at which this rank begins, shown through the "from level" text.
        /// </summary>
        public int niveau;
        /// <summary>
        /// When a step is both reached and current, the current flag wins in colour and marker.
        /// </summary>
        public bool bereikt;
        public bool huidig;
        /// <summary>
        /// Unlock descriptions, joined with a dot separator into a wrapped line under the name.
        /// </summary>
        public string[] opent;
    }
    [Serializable]
    public sealed class RangVoortgang
    {
        public string naam;
        public int niveau;
        public long xp;
        public long xp_van;
        public long xp_tot;
        /// <summary>
        /// Fill fraction of the progress bar.
        /// </summary>
        public float deel;
    }
    [Serializable]
    public sealed class Rangladder
    {
        public RangTrede[] ranks;
        public int rank_nr;
        public int niveau;
        /// <summary>
        /// Null, or an empty naam, means there is no next rank: the top text is shown and the bar
        /// is drawn full.
        /// </summary>
        public RangVoortgang volgende;
    }

    public sealed class Rangscherm
    {
        readonly Api _api;
        /// <summary>
        /// The returned Coroutine is not kept by Ververs.
        /// </summary>
        readonly Func<IEnumerator, Coroutine> _start;

        public bool Open { get; private set; }
        Rangladder _ladder;
        bool _laden;
        string _melding = "";
        Vector2 _scroll;
        /// <summary>
        /// Height of the list as measured on the previous frame; the 800 default covers the frame
        /// before the first measurement.
        /// </summary>
        float _inhoudHoogte = 800f;
        bool _naarHuidig;

        public Rangscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        public void Wissel()
        {
            Open = !Open;
            // Closing keeps _ladder, so on reopen the old ladder is shown while the refresh runs.
            if (Open) Ververs();
        }

        public void Sluit()
        {
            Open = false;
        }

        void Ververs()
        {
            // Ignores repeated requests while one is still outstanding.
            if (_laden) return;
            _laden = true;
            _melding = "";
            _start(_api.Get<Rangladder>("/api/ranks",
                l => { _laden = false; _ladder = l; _naarHuidig = true; },
                (c, t) => { _laden = false; _melding = t; }));
        }

        public void Teken(float breedte)
        {
            if (!Open) return;
            Stijl.Laad();

            Rect r = Stijl.Venster(breedte, 760, Taal.T("rangen_titel"), out bool sluit);
            // The window's own close control closes directly without clearing data.
            if (sluit) { Open = false; return; }

            float x = r.x + 20, w = r.width - 40;
            float y = r.y + 52 + 2;

            if (_ladder?.ranks == null)
            {
                GUI.Label(new Rect(x, y, w, 22), _laden ? Taal.T("laden") : _melding, Stijl.Tekst);
                return;
            }

            RangVoortgang v = _ladder.volgende;
            bool echt = v != null && !string.IsNullOrEmpty(v.naam);
            GUI.Label(new Rect(x, y, w, 20), Stijl.Afkappen(VoortgangRegel(v), Stijl.KleinRegel, w), Stijl.KleinRegel);
            y += 22;
            Stijl.Balk(new Rect(x, y, w, 6), echt ? v.deel : 1f, Stijl.Goud);
            y += 16;

            Stijl.Vlak(new Rect(x, y, w, 1), Stijl.Rand);
            y += 6;

            Rect zicht = new Rect(r.x + 10, y, r.width - 20, r.yMax - y - 12);
            float breed = zicht.width - 18;

            // The content is at least the view height minus 4, so a short list still fills the
            // view.
            _scroll = Aanraak.BeginScrollView(zicht, _scroll,
                new Rect(0, 0, breed, Mathf.Max(_inhoudHoogte, zicht.height - 4)), false, false);

            float rh = 30;
            float yh = 0;                      // van boven naar beneden
            float yHuidig = 0;                 // waar de huidige rang staat
            float tekstBr = breed - 44 - 12;

            for (int i = _ladder.ranks.Length - 1; i >= 0; i--)
            {
                RangTrede tr = _ladder.ranks[i];
                string k = Kleur(tr);
                string opent = Opent(tr);
                string opentTekst = "<color=" + (tr.bereikt ? "#d8d2c6" : "#7d766b") + ">" + opent + "</color>";
                // Opent returns an empty string when there are no unlocks, which gives a height of
                // 0 and skips that line.
                float opentH = opent.Length > 0 ? Stijl.Hoogte(opentTekst, Stijl.Klein, tekstBr) : 0;

                // Row height is 30 plus the unlock text plus 10 padding; with a 16 px unlock line,
                // this gives 56.
                float hoog = rh + opentH + 10;

                if (tr.huidig)
                {
                    yHuidig = yh;
                    Stijl.Vlak(new Rect(0, yh, breed, hoog - 4), new Color(0.79f, 0.64f, 0.31f, 0.14f));
                    Stijl.Vlak(new Rect(0, yh, 3, hoog - 4), Stijl.Goud);
                }

                GUI.Label(new Rect(10, yh + 5, 34, 22), $"<color={k}>{Merk(tr)}</color>", Stijl.KopRegel);

                string naam = tr.huidig
                    ? $"<b>{tr.naam}</b>  <size=11><color=#c9a24f>{Taal.T("rangen_jij").ToUpperInvariant()}</color></size>"
                    : tr.naam;
                string nr = Taal.T("rangen_vanaf", tr.niveau);
                // The level text is measured so that the name label can shrink by its width plus 8
                // px.
                float nrBr = Stijl.Breedte(nr, Stijl.KleinRechts) + 4;

                GUI.Label(new Rect(44, yh + 4, tekstBr - nrBr - 8, 24), Stijl.Afkappen($"<color={k}>{naam}</color>", Stijl.KopRegel, tekstBr - nrBr - 8), Stijl.KopRegel);
                GUI.Label(new Rect(breed - 12 - nrBr, yh + 7, nrBr, 18), $"<color={k}>{nr}</color>", Stijl.KleinRechts);
                if (opentH > 0)
                    GUI.Label(new Rect(44, yh + 28, tekstBr, opentH), opentTekst, Stijl.Klein);

                yh += hoog;
                Stijl.Vlak(new Rect(44, yh - 3, breed - 44 - 12, 1), new Color(1, 1, 1, 0.05f));
            }
            GUI.EndScrollView();

            _inhoudHoogte = yh + 6;
            // Scrolling is done only on Repaint, after the rows have been positioned, and places
            // the current rank 70 px below the top. For yHuidig 500 the scroll becomes 430, and
            // values near the top clamp to 0.
            if (_naarHuidig && Event.current.type == EventType.Repaint)
            {
                _naarHuidig = false;
                _scroll.y = Mathf.Max(0, yHuidig - 70);
            }
        }

        public static string Kleur(RangTrede r)
        {
            return r.huidig ? "#e3c27a" : (r.bereikt ? "#c9a24f" : "#9c9488");
        }

        public static string Merk(RangTrede r)
        {
            return r.huidig ? "›" : (r.bereikt ? "✓" : r.nummer.ToString());
        }

        public static string Opent(RangTrede r)
        {
            return r.opent != null ? string.Join("  ·  ", r.opent) : "";
        }

        public static string VoortgangRegel(RangVoortgang v)
        {
            if (v == null || string.IsNullOrEmpty(v.naam)) return Taal.T("rangen_top");
            // Clamped so that overshooting xp shows 0 remaining; for example, xp 1200 against
            // xp_tot 1000 gives 0.
            long nog = Math.Max(0, v.xp_tot - v.xp);
            return Taal.T("rangen_volgende", Opmaak.Aantal(nog), v.naam, v.niveau);
        }
    }
}
