/*
 * Shows a toggleable HQ panel that is filled from a server reply and sends HQ actions back.
 * Opening the panel starts a GET coroutine through the injected starter, and the result lands in
 * Ontvang or Fout. Teken runs on every GUI pass and draws one of two views inside a scroll view:
 * the founding options, or the HQ details with its buildings. Below either view it draws the level
 * table. Doe posts an action and blocks further actions until the reply arrives. Build timers
 * count down locally from the time of the last reply, and the panel refetches itself once any
 * timer reaches zero.
 */
using System;
using System.Collections;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// HQ-paneel: het hoofdkwartier en wat voor verdere gebouwen er nog bijkomen.
    /// </summary>
    public sealed class Hqscherm
    {
        [Serializable]
        public class Gebouw
        {
            public string id;
            public string naam;
            public string uitleg;
            public int niveau;
            public int plafond;
            public long kosten;
            public int minuten;
            public bool kan;
            public string reden;
            public bool bouwt;
            public int naar;
            /// <summary>
            /// Seconds left at the moment the reply arrived; Over subtracts the real time elapsed
            /// since then instead of refetching.
            /// </summary>
            public int seconden_over;
            /// <summary>
            /// Used only for the progress fraction; zero yields a full bar.
            /// </summary>
            public int seconden_totaal;
        }

        [Serializable]
        public class Rij
        {
            public int niveau;
            public int vereist;
            public int max_gebouw;
            public int klusjesmannen;
            public int crew;
            /// <summary>
            /// Marks the current level, which gets the gold highlight in the table.
            /// </summary>
            public bool nu;
            /// <summary>
            /// Reached levels use light text, the others grey.
            /// </summary>
            public bool bereikt;
        }

        [Serializable]
        public class Pandkeuze
        {
            public int id;
            public string naam;
            public bool hq;
        }

        [Serializable]
        public class Antwoord
        {
            /// <summary>
            /// Selects the HQ view or the founding view, and enables the automatic refetch when a
            /// timer ends.
            /// </summary>
            public bool heeft;
            public int niveau;
            public int max_niveau;
            public int spelersniveau;
            public long geld;
            public string thuis;
            public bool hier_thuis;
            public long stichtkosten;
            public long stichtkosten_pand;
            public Pandkeuze[] panden;
            public Rij[] tabel;
            // Wat het HQ op dit moment doet:
            public int kluisniveau;
            public int beschermd;
            /// <summary>
            /// Copied into the panel message only when non-empty, so an earlier message stays
            /// visible otherwise.
            /// </summary>
            public string melding;
            public string uitleg;
            // Waar het staat:
            public string wijk;
            /// <summary>
            /// When false, a relocate button appears that posts to the same founding endpoint.
            /// </summary>
            public bool thuis_ok;
            public string plek;
            public long verplaatskosten;
            public int max_gebouw;
            // Het overzicht van de effecten:
            public int klusjesmannen;
            public int bezet;
            public int crew;
            public int mensen_extra;
            public int verdediging;
            public int wapenkamer;
            public int inval;
            public int verstopt;
            // Het hoofdkwartier zelf en de eventuele gebouwen eromheen:
            public Gebouw hq;
            public Gebouw[] gebouwen;
            public int valstrik;
            public bool overvalbaar;
            public string basis_uitleg;
            public int luitenant_max;
        }

        private readonly Api _api;
        /// <summary>
        /// Receives each request enumerator and runs it as a coroutine; the Api calls only build
        /// the enumerators.
        /// </summary>
        private readonly Func<IEnumerator, Coroutine> _start;
        /// <summary>
        /// Invoked after every successful POST, not after the plain GET.
        /// </summary>
        public Action Vernieuwen;

        private Antwoord _a;
        /// <summary>
        /// Real time of the last reply; the base for the countdowns and for the two-second refetch
        /// throttle.
        /// </summary>
        private float _opgehaald;
        /// <summary>
        /// True while a request is out: it disables the buttons and blocks Doe and the automatic
        /// refetch, and Ontvang or Fout clears it.
        /// </summary>
        private bool _bezig;
        private string _melding = "";
        private Vector2 _scroll;
        /// <summary>
        /// Height measured at the end of the previous Teken and used as this frame's scroll content
        /// height, so the first frame assumes 600.
        /// </summary>
        private float _inhoudHoogte = 600f;
        public bool Open { get; private set; }

        public Hqscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Each opening refetches, so the panel never shows stale data from an earlier opening.
        /// </summary>
        public void Wissel()
        {
            Open = !Open;
            if (Open) Laad();
        }

        public void Sluit() => Open = false;

        private void Laad()
        {
            _start(_api.Get<Antwoord>("/api/hq", Ontvang, Fout));
        }

        private void Ontvang(Antwoord a)
        {
            _a = a;
            _bezig = false;
            _opgehaald = Time.realtimeSinceStartup;
            if (!string.IsNullOrEmpty(a.melding)) _melding = a.melding;
        }

        /// <summary>
        /// The status code is ignored; only the text is shown as the message.
        /// </summary>
        private void Fout(long code, string tekst)
        {
            _bezig = false;
            _melding = tekst;
        }

        /// <summary>
        /// The null body sends an empty POST, and the reply is handled like a GET reply. The early
        /// return drops clicks made while another request is pending.
        /// </summary>
        private void Doe(string pad)
        {
            if (_bezig) return;
            _bezig = true;
            _melding = "";
            _start(_api.Post<Antwoord>(pad, null, a => { Ontvang(a); Vernieuwen?.Invoke(); }, Fout));
        }

        /// <summary>
        /// Example: seconden_over 90 and 30.7 s since the reply gives 90 - 30 = 60; once elapsed
        /// time passes the total, the result stays at 0.
        /// </summary>
        private int Over(Gebouw g) =>
            Mathf.Max(0, g.seconden_over - (int)(Time.realtimeSinceStartup - _opgehaald));

        public void Teken(float breedte)
        {
            if (!Open) return;

            Stijl.Laad();
            var sub = _a != null ? Opmaak.Geld(_a.geld, null) : "";
            var r = Stijl.Venster(breedte, 900f, Taal.T("hq_titel"), out var dicht, sub);
            if (dicht) { Open = false; return; }

            // Skips the 52 px taken by the window title bar.
            var ry = r.y + 52f;
            if (!string.IsNullOrEmpty(_melding))
            {
                var h = Stijl.Hoogte(_melding, Stijl.Tekst, r.width - 40f);
                GUI.Label(new Rect(r.x + 20f, ry, r.width - 40f, h),
                          "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                ry += h + 6f;
            }

            if (_a == null)
            {
                GUI.Label(new Rect(r.x + 20f, ry, r.width - 40f, 22f), Taal.T("laden"), Stijl.Tekst);
                return;
            }

            // Refetches at most once per two seconds after a reply, and only when a running build
            // has counted down to zero. Setting _bezig first stops later frames from starting a
            // second request.
            if (_a.heeft && !_bezig && Time.realtimeSinceStartup - _opgehaald > 2f && Klaar())
            {
                _bezig = true;
                Laad();
            }

            // Alles hierin schuift mee.
            var omlijsting = new Rect(r.x + 10f, ry, r.width - 20f, r.yMax - ry - 10f);
            // Content is 18 px narrower than the frame and never shorter than the visible area.
            var inhoud    = new Rect(0f, 0f, omlijsting.width - 18f,
                                     Mathf.Max(_inhoudHoogte, omlijsting.height - 4f));
            _scroll = Aanraak.BeginScrollView(omlijsting, _scroll, inhoud);

            var w = inhoud.width;
            var y = _a.heeft ? TekenHq(0f, w) : TekenStichten(0f, w);
            y = TekenTabel(y, w);
            GUI.EndScrollView();
            // Stores the drawn height plus a margin for the next frame's scroll content.
            _inhoudHoogte = y + 10f;
        }

        private bool Klaar()
        {
            if (_a.hq != null && _a.hq.bouwt && Over(_a.hq) == 0) return true;
            foreach (var g in _a.gebouwen ?? Array.Empty<Gebouw>())
                if (g.bouwt && Over(g) == 0) return true;
            return false;
        }

        /// <summary>
        /// Empty text takes no space; otherwise it returns the y below the wrapped label plus a 6
        /// px gap.
        /// </summary>
        private float Alinea(float ry, float w, string tekst, GUIStyle stijl)
        {
            if (string.IsNullOrEmpty(tekst)) return ry;
            var h = Stijl.Hoogte(tekst, stijl, w - 24f);
            GUI.Label(new Rect(12f, ry, w - 24f, h), tekst, stijl);
            return ry + h + 6f;
        }

        /// <summary>
        /// Without an HQ, founding is only offered while the player is at home. The street option
        /// comes first, then one option per property, all flowing on shared button rows.
        /// </summary>
        private float TekenStichten(float ry, float w)
        {
            ry = Alinea(ry, w, _a.uitleg, Stijl.Tekst);
            ry = Alinea(ry, w, Taal.T("hq_thuis", _a.thuis), Stijl.Klein);

            if (!_a.hier_thuis)
            {
                ry = Alinea(ry, w, "<color=#c8553d>" + Taal.T("hq_ga_thuis") + "</color>", Stijl.Tekst);
                return ry;
            }

            var x = 12f;
            var terstraat = Taal.T("hq_stichten", Opmaak.Geld(_a.stichtkosten, null));
            ry = KnopRij(ry, w, ref x, terstraat, () => Doe("/api/hq/stichten"));

            foreach (var p in _a.panden ?? Array.Empty<Pandkeuze>())
            {
                // A per-iteration copy of the id, which the click lambda captures.
                var id = p.id;
                ry = KnopRij(ry, w, ref x,
                    Taal.T("hq_in_pand", p.naam, Opmaak.Geld(_a.stichtkosten_pand, null)),
                    () => Doe("/api/hq/stichten?pand=" + id));
            }
            // Adds room for the last 32 px button row, since KnopRij returns the top of its row.
            return ry + 40f;
        }

        // Zet knoppen naast elkaar en breekt ze om zodra er geen plaats meer is.
        private float KnopRij(float ry, float w, ref float x, string label, Action klik)
        {
            // Button width is the label width plus 8, capped at the usable width; for example, w
            // 280 with a 300 px label gives min(256, 308) = 256.
            var knv = Mathf.Min(w - 24f, Stijl.KnopBreedte(label) + 8f);
            // Wraps to a new 38 px row when the button would pass the right margin. A button at
            // the start of a row never wraps, so it is clipped instead.
            if (x + knv > w - 12f && x > 12f) { x = 12f; ry += 38f; }

            // GUI.enabled is restored right after the button so that later controls stay
            // clickable.
            GUI.enabled = !_bezig;
            if (GUI.Button(new Rect(x, ry, knv, 32f), Stijl.Afkappen(label, Stijl.Knop, knv - 8f), Stijl.Knop))
                klik();
            GUI.enabled = true;
            x += knv + 8f;
            return ry;
        }

        private float TekenHq(float ry, float w)
        {
            GUI.Label(new Rect(12f, ry, w - 24f, 26f),
                      Taal.T("hq_niveau", _a.niveau, _a.max_niveau), Stijl.Kop);
            ry += 28f;

            // The location and district share one small line.
            ry = Alinea(ry, w, _a.plek + "  ·  " + _a.wijk, Stijl.Klein);
            ry = Alinea(ry, w, _a.uitleg, Stijl.Klein);

            if (!_a.thuis_ok)
            {
                var x = 12f;
                ry = KnopRij(ry, w, ref x,
                             Taal.T("hq_verplaatsen", Opmaak.Geld(_a.verplaatskosten, null)),
                             () => Doe("/api/hq/stichten"));
                // Moves the cursor below the single relocate button.
                ry += 40f;
            }

            Stijl.SectieKop(ref ry, w, Taal.T("hq_kop_effect"));
            ry = Alinea(ry, w,
                Taal.T("hq_stats", _a.verdediging, _a.kluisniveau, _a.beschermd, _a.crew, _a.mensen_extra),
                Stijl.Tekst);
            ry = Alinea(ry, w,
                Taal.T("hq_stats2", _a.bezet, _a.klusjesmannen, _a.inval, _a.verstopt, _a.wapenkamer),
                Stijl.Klein);

            if (_a.luitenant_max > 0)
            {
                ry = Alinea(ry, w, Taal.T("hq_luitenant", _a.luitenant_max), Stijl.Klein);
            }

            if (!string.IsNullOrEmpty(_a.basis_uitleg))
            {
                Stijl.SectieKop(ref ry, w, Taal.T("hq_kop_basis"));
                var kleurBasis = _a.overvalbaar ? "#c8553d" : "#9c9488";
                ry = Alinea(ry, w, "<color=" + kleurBasis + ">" + _a.basis_uitleg + "</color>", Stijl.Tekst);
                if (_a.valstrik > 0)
                {
                    ry = Alinea(ry, w, Taal.T("hq_valstrik", _a.valstrik), Stijl.Klein);
                }
            }

            Stijl.SectieKop(ref ry, w, Taal.T("hq_kop_gebouwen"));
            // The HQ gets stripe index 0 and other buildings follow from 1, so row shading
            // alternates.
            if (_a.hq != null) ry = TekenGebouw(ry, w, _a.hq, 0);
            var j = 1;
            foreach (var g in _a.gebouwen ?? Array.Empty<Gebouw>())
                ry = TekenGebouw(ry, w, g, j++);
            return ry + 6f;
        }

        /// <summary>
        /// Draws one building row and returns the y below it. Below 520 px width the controls go
        /// under the text and the row grows 40 px. Example: text height 40 gives max(52, 72) = 72
        /// px wide or 112 px narrow.
        /// </summary>
        private float TekenGebouw(float ry, float w, Gebouw g, int i)
        {
            var smal = w < 520;
            var kol = smal ? w - 24f : w - 190f - 36f;
            var kop = g.naam + "  <color=#9c9488>" + Taal.T("hq_niveau_kort", g.niveau, g.plafond) + "</color>";
            // The red blocking reason is hidden while a build runs.
            var tekst = string.IsNullOrEmpty(g.reden) || g.bouwt
                ? g.uitleg
                : g.uitleg + "  <color=#c8553d>" + g.reden + "</color>";
            var th = Stijl.Hoogte(tekst, Stijl.Klein, kol);
            var f = Mathf.Max(52f, 26f + th + 6f) + (smal ? 40 : 0);

            Stijl.RijVlak(new Rect(0f, ry, w, f - 2f), i);

            GUI.Label(new Rect(12f, ry + 4f, kol, 22f), kop, Stijl.KopRegel);
            GUI.Label(new Rect(12f, ry + 26f, kol, th), tekst, Stijl.Klein);

            var krx = smal ? 12f : w - 190f - 12f;
            // Narrow rows put the controls in the reserved bottom 40 px; wide rows center the 32
            // px control vertically.
            var kry = smal ? ry + f - 40f : ry + (f - 32f) / 2f;

            if (g.bouwt)
            {
                var rest = Over(g);
                // Example: total 120 and 30 s left gives 1 - 30/120 = 0.75 of the bar.
                var deel = g.seconden_totaal > 0 ? 1f - rest / (float)g.seconden_totaal : 1f;
                Stijl.Balk(new Rect(krx, kry, 110f, 6f), deel, Stijl.Goud);
                GUI.Label(new Rect(krx, kry + 8f, 110f, 20f),
                          Taal.T("hq_nog", Opmaak.Tijd(rest)), Stijl.Klein);
                GUI.enabled = !_bezig;
                // The stop button is right-aligned within the 190 px control column, next to the
                // 110 px bar.
                if (GUI.Button(new Rect(krx + 190f - 74f, kry, 74f, 30f), Taal.T("hq_stop"), Stijl.KnopKlein))
                    Doe("/api/hq/stoppen/" + g.id);
                GUI.enabled = true;
            }
            else if (g.kosten > 0)
            {
                var label = Taal.T("hq_bouw", Opmaak.Geld(g.kosten, null), g.minuten);
                // Disabled both when the server says the build is not allowed and while a request
                // is pending.
                GUI.enabled = g.kan && !_bezig;
                if (GUI.Button(new Rect(krx, kry, 190f, 32f),
                               Stijl.Afkappen(label, Stijl.Knop, 182f), Stijl.Knop))
                    Doe("/api/hq/bouwen/" + g.id);
                GUI.enabled = true;
            }
            else
            {
                // Reached when the building is not under construction and has no positive cost.
                GUI.Label(new Rect(krx, kry + 6f, 190f, 20f), Taal.T("hq_max_bereikt"), Stijl.KleinRechts);
            }

            return ry + f;
        }

        /// <summary>
        /// Five equal columns span the width between 12 px margins; for example, w 524 gives (524 -
        /// 24) / 5 = 100 px per column with a 4 px gap.
        /// </summary>
        private float TekenTabel(float ry, float w)
        {
            Stijl.SectieKop(ref ry, w, Taal.T("hq_kop_niveaus"));

            var kop = new[] { "hq_kol_hq", "hq_kol_vereist", "hq_kol_gebouw", "hq_kol_klusjes", "hq_kol_crew" };
            var bk = (w - 24f) / kop.Length;
            for (int i = 0; i < kop.Length; i++)
                GUI.Label(new Rect(12f + i * bk, ry, bk - 4f, 18f),
                          Stijl.Afkappen(Taal.T(kop[i]), Stijl.KleinRegel, bk - 4f), Stijl.KleinRegel);
            ry += 20f;

            var teller = 0;
            foreach (var rij in _a.tabel ?? Array.Empty<Rij>())
            {
                // The current level uses a fixed gold tint instead of striping, but teller still
                // advances so the stripes below keep alternating.
                if (rij.nu) Stijl.Vlak(new Rect(0f, ry, w, 22f), new Color(0.79f, 0.64f, 0.31f, 0.14f));
                else        Stijl.RijVlak(new Rect(0f, ry, w, 22f), teller);
                var zacht = rij.bereikt ? "#f3efe6" : "#9c9488";
                var vals = new object[] { rij.niveau, rij.vereist, rij.max_gebouw,
                                          rij.klusjesmannen, rij.crew };
                for (int i = 0; i < vals.Length; i++)
                    GUI.Label(new Rect(12f + i * bk, ry + 2f, bk - 4f, 18f),
                              string.Format("<color={0}>{1}</color>", zacht, vals[i]), Stijl.Klein);
                ry += 22f;
                teller++;
            }
            return ry + 6f;
        }
    }
}
