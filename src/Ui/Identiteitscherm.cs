/*
 * Draws the identity window as immediate-mode Unity GUI, using an Antwoord snapshot fetched from
 * the server, in four stacked sections: search status, papers, forger offers and hiding. Every
 * button posts to a server path through Actie, and the reply replaces the whole snapshot, sets the
 * message line and fires Vernieuwen. Requests run as coroutines through the injected start
 * function, and _bezig lets only one action run at a time while greying out the buttons. Teken
 * must be called every GUI frame: it reloads once the data is more than 15 seconds old and sizes
 * the scroll content from the previous frame's measured height.
 */
using System;
using System.Collections;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het paspoort-scherm: opsporing, papieren (aannemen of vernietigen), de vervalser
    /// en onderduiken.
    ///
    /// Geen van deze keuzes wordt hier beslist. Ze gaan naar de server; het scherm toont
    /// alleen wat daarvoor terugkwam.
    /// </summary>
    public sealed class Identiteitscherm
    {
        /// <summary>
        /// Only Wissel sets this to true; while it is false, Teken returns at once and draws
        /// nothing.
        /// </summary>
        public bool Open { get; private set; }

        // ── Data ─────────────────────────────────────────────────────

        [Serializable] public class Opsporing
        {
            public int niveau;       // 0 geen · 1 gezocht · 2 overal gezocht
            public string kop;
            public string tekst;
            public string land;
            public bool hier;
            public string uitlevering;
        }

        [Serializable] public class Papier
        {
            public string id;
            public string naam;
            public string kwaliteit;
            public string kwaliteit_naam;
            public string land;
            public int slijtage;
            public bool verbrand;
            public bool actief;
        }

        [Serializable] public class Aanbod
        {
            public string kwaliteit;
            public string naam;
            public string uitleg;
            public int prijs;
            public int dekking;
            public bool kan;
            public string reden;
        }

        [Serializable] public class Onderduik
        {
            public bool actief;
            public bool kan;
            public string reden;
            public int kosten;
            public string oordeel;
            public string uitleg;
            public int uren;
            public int betaald;
            public string plek;
        }

        /// <summary>
        /// The complete state for the screen; both the GET and every POST reply return this shape,
        /// and it replaces _data as a whole.
        /// </summary>
        [Serializable] public class Antwoord
        {
            public string straatnaam;
            public string papieren_naam;
            public int dekking;
            public Opsporing opsporing;
            public Papier[] papieren;
            public int max;
            public Aanbod[] vervalser;
            public Onderduik onderduik;
            public int geld;
            public string melding;
        }

        // ── Inhoud ───────────────────────────────────────────────────

        private const float Verversen = 15f;

        private readonly Api _api;
        /// <summary>
        /// Each request enumerator from Api is handed to this starter, because the class has no
        /// base type that could run coroutines itself.
        /// </summary>
        private readonly Func<IEnumerator, Coroutine> _start;

        /// <summary>Wordt aangeroepen na een keuze, zodat andere schermen kunnen bijwerken
        /// wat er net is veranderd aan papieren of geld.</summary>
        public Action Vernieuwen;

        /// <summary>
        /// Null until the first reply arrives; while it is null, Teken shows only the loading
        /// label.
        /// </summary>
        private Antwoord _data;
        /// <summary>
        /// Set only by Actie and cleared on success or in Fout, so a failed plain load also clears
        /// it; while it is set, buttons are disabled and the timed reload is skipped.
        /// </summary>
        private bool _bezig;
        private string _melding = "";

        private Vector2 _scroll;
        /// <summary>
        /// Starts far in the past, so the age check in Teken is already over the 15-second limit.
        /// </summary>
        private float _opgehaald = -100f;
        /// <summary>
        /// The height measured in the previous frame, used to size this frame's scroll content; 600
        /// is only the first guess.
        /// </summary>
        private float _inhoudHoogte = 600f;

        public Identiteitscherm(Api api, Func<IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Opening always requests fresh data; closing keeps _data, so reopening shows the old
        /// snapshot until the reply arrives.
        /// </summary>
        public void Wissel() { Open = !Open; if (Open) Laad(); }
        public void Sluit() { Open = false; }

        public void Opduiken() => Actie("/api/identiteit/opduiken");

        private void Laad()
        {
            // The timestamp is taken when the request starts, not when the reply comes, so a slow
            // or failing load still waits 15 seconds before Teken retries.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Antwoord>("/api/identiteit",
                                      d => _data = d,
                                      Fout));
        }

        /// <summary>
        /// Shared by loads and actions; _data is left as it was, so the last snapshot stays visible
        /// under the error text.
        /// </summary>
        private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        private void Actie(string pad)
        {
            if (_bezig) return;
            _bezig = true;
            // The posted body is null; the reply's melding replaces any earlier message and
            // becomes empty when the reply carries none.
            _start(_api.Post<Antwoord>(pad, null, d =>
            {
                _bezig = false;
                _data = d;
                _melding = d?.melding ?? "";
                // Fired only after a successful action, not after a plain load.
                Vernieuwen?.Invoke();
            }, Fout));
        }

        /// <summary>De korte regel voor de balk onderaan het scherm.</summary>
        public static string Balk(Ik ik)
        {
            // Works from the Ik status rather than _data and checks in priority order: hiding,
            // then search level, then papers. For example, niveau 2 with papers set shows only the
            // "everywhere" line.
            var o = ik?.opsporing;
            if (o == null) return "";
            if (o.ondergedoken) return "<color=#9c9488>" + Taal.T("id_balk_ondergedoken") + "</color>";
            if (o.niveau >= 2)  return "<color=#c8553d>● " + Taal.T("id_balk_overal") + "</color>";
            if (o.niveau == 1)  return "<color=#c8553d>● " + Taal.T("id_balk_gezocht") + "</color>";
            if (!string.IsNullOrEmpty(o.papieren)) return "<color=#c9a24f>◦ " + Taal.T("id_balk_papieren") + "</color>";
            return "";
        }

        public void Teken(float breedte, Ik ik)
        {
            if (!Open) return;
            // Timed refresh: 15 seconds after the last request, the next drawn frame loads again,
            // unless an action is pending.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            Stijl.Verduister(breedte);
            var r = Stijl.VensterVak(breedte, 960f, Hulp.HoofdstukVan("identiteit"));
            Stijl.PaneelVlak(r, Stijl.PaneelVol);

            GUI.Label(new Rect(r.x + 20f, r.y + 12f, r.width - 160f, 32f), Taal.T("id_titel"), Stijl.Titel);
            if (GUI.Button(new Rect(r.xMax - 110f, r.y + 14f, 94f, 30f), Taal.T("sluiten"), Stijl.Knop))
            { Open = false; return; }

            float y = r.y + 52f;
            // A message pushes the scroll area down by its wrapped height plus 4.
            if (!string.IsNullOrEmpty(_melding))
                y += Tekst(r.x + 20f, y, r.width - 40f, "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst) + 4f;

            var gebied = new Rect(r.x + 10f, y, r.width - 20f, r.yMax - y - 10f);
            if (_data == null)
            {
                GUI.Label(new Rect(gebied.x + 10f, gebied.y + 10f, gebied.width - 20f, 24f),
                          Taal.T("laden"), Stijl.Tekst);
                return;
            }

            // The content is never shorter than the visible area and is 18 units narrower than it.
            var inhoud = new Rect(0f, 0f, gebied.width - 18f, Math.Max(_inhoudHoogte, gebied.height - 4f));
            _scroll = Aanraak.BeginScrollView(gebied, _scroll, inhoud);
            float b = inhoud.width, yy = 0f;

            // Each section takes the running y, draws its rows and returns the new y, so this call
            // order is the vertical order on screen.
            yy = TekenOpsporing(yy, b);
            yy = TekenPapieren(yy, b);
            yy = TekenVervalser(yy, b);
            yy = TekenOnderduiken(yy, b);

            GUI.EndScrollView();
            // Stored for the next frame, so content that has grown can be scrolled in full from
            // the following frame.
            _inhoudHoogte = yy + 10f;
        }

        // ── Secties ──────────────────────────────────────────────────

        private static float Tekst(float x, float y, float w, string tekst, GUIStyle stijl)
        {
            // At least 18 high, so even empty text moves the cursor down.
            float h = Mathf.Max(18f, stijl.CalcHeight(new GUIContent(tekst), w));
            GUI.Label(new Rect(x, y, w, h), tekst, stijl);
            return h;
        }

        private static void Kop(ref float ry, float w, string tekst) => Stijl.SectieKop(ref ry, w, tekst);

        /// <summary>
        /// Places buttons from right to left: rechts comes in as the right edge and leaves as the
        /// left edge of this button minus a 6 gap. For example, rechts 500 and a text width of 80
        /// give a button 86 wide at x 414, and rechts becomes 408.
        /// </summary>
        private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            float b = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
            rechts -= b;
            GUI.enabled = aan && !_bezig;
            bool g = GUI.Button(new Rect(rechts, y, b, 28f), tekst, Stijl.KnopKlein);
            // Restored right away so the disabled state does not carry over to later controls.
            GUI.enabled = true;
            rechts -= 6f;
            return g;
        }

        private float TekenOpsporing(float ry, float w)
        {
            var o = _data.opsporing;
            Kop(ref ry, w, Taal.T("id_opsporing"));

            string kleur = o.niveau >= 2 ? "#c8553d" : o.niveau == 1 ? "#e0705e" : "#9c9488";
            GUI.Label(new Rect(10f, ry, w - 20f, 24f), "<color=" + kleur + ">" + o.kop + "</color>", Stijl.KopRegel);
            ry += 26f;

            ry += Tekst(10f, ry, w - 20f, o.tekst, Stijl.Klein) + 2f;
            ry += Tekst(10f, ry, w - 20f, "<color=#c9a24f>›</color> " + o.uitlevering, Stijl.Klein) + 6f;
            return ry;
        }

        private float TekenPapieren(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("id_papieren"));

            string naam = string.IsNullOrEmpty(_data.papieren_naam) ? Taal.T("id_eigen_naam") : _data.papieren_naam;
            string regel = Taal.T("id_naam_regel", _data.straatnaam, naam)
                         + (_data.dekking > 0 ? "   <color=#c9a24f>" + Taal.T("id_dekking", _data.dekking) + "</color>" : "");
            ry += Tekst(10f, ry, w - 20f, regel, Stijl.Tekst) + 6f;

            if (_data.papieren == null || _data.papieren.Length == 0)
            {
                ry += Tekst(12f, ry, w - 24f,
                            "<color=#9c9488>" + Taal.T("id_geen_papieren") + "</color>", Stijl.Klein) + 8f;
                return ry;
            }

            // Below 660 wide, each row is 90 high with the buttons on a second line at +54;
            // otherwise rows are 56 high with the buttons beside the text at +14.
            bool smal = w < 660f;
            foreach (var p in _data.papieren)
            {
                var v = new Rect(6f, ry, w - 12f, smal ? 90 : 56);
                Stijl.Vlak(v, new Color(1f, 1f, 1f, p.actief ? 0.07f : 0.035f));

                // Knoppen rechts, zo ver netjes nog plaats is.
                float rechts = v.xMax - 8f, ky = ry + (smal ? 54 : 14);
                // Destroy is shown for every paper; adopting is offered only for unburned,
                // inactive papers, and the active paper offers a return to one's own name instead,
                // since the && short-circuits before drawing.
                if (KnopRechts(ref rechts, ky, Taal.T("id_vernietigen")))
                    Actie("/api/identiteit/vernietigen/" + p.id);
                if (!p.verbrand && !p.actief && KnopRechts(ref rechts, ky, Taal.T("id_aannemen")))
                    Actie("/api/identiteit/aannemen/" + p.id);
                if (p.actief && KnopRechts(ref rechts, ky, Taal.T("id_eigen")))
                    Actie("/api/identiteit/aannemen/eigen");

                // In the wide layout, the text stops at the leftmost button.
                float breedteTekst = smal ? v.width - 20f : rechts - v.x - 16f;
                // A burned tag takes precedence over the active tag.
                string rokerig = p.verbrand ? "  <size=12><color=#c8553d>" + Taal.T("id_verbrand") + "</color></size>"
                               : p.actief ? "  <size=12><color=#c9a24f>" + Taal.T("id_actief") + "</color></size>" : "";
                GUI.Label(new Rect(v.x + 10f, ry + 6f, breedteTekst, 22f),
                          "<color=" + (p.verbrand ? "#9c9488" : "#f3efe6") + ">" + p.naam + "</color>" + rokerig,
                          Stijl.KopRegel);
                GUI.Label(new Rect(v.x + 10f, ry + 30f, breedteTekst, 18f),
                          Taal.T("id_papier_regel", p.kwaliteit_naam, p.land, p.slijtage), Stijl.KleinRegel);

                ry += v.height + 6f;
            }
            return ry + 4f;
        }

        private float TekenVervalser(float ry, float w)
        {
            Kop(ref ry, w, Taal.T("id_vervalser"));
            ry += Tekst(10f, ry, w - 20f, Taal.T("id_max", _data.max), Stijl.Klein) + 4f;

            foreach (var a in _data.vervalser)
            {
                // De knop staat bovenaan de rij, niet rechts ín de tekst — zo kan de
                // uitleg er gewoon onder uit lopen, hoe lang hij ook is.
                float rechts = w - 14f;
                string prijs = Opmaak.Geld(a.prijs);
                // The button is disabled when the offer is not possible, and the reason is then
                // appended to the explanation.
                bool ok = KnopRechts(ref rechts, ry + 12f, Taal.T("id_kopen") + "  " + prijs, a.kan);

                float breedte = rechts - 22f;
                string uitleg = a.kan ? a.uitleg : a.uitleg + " <color=#9c9488>" + a.reden + "</color>";
                // Row height follows the wrapped explanation: a text height of 40 gives max(56, 32
                // + 40 + 6) = 78.
                float hoogte = Stijl.Klein.CalcHeight(new GUIContent(uitleg), breedte);
                float rijh = Mathf.Max(56f, 32f + hoogte + 6f);

                Stijl.Vlak(new Rect(6f, ry, w - 12f, rijh), new Color(1f, 1f, 1f, 0.035f));
                GUI.Label(new Rect(16f, ry + 6f, breedte, 22f),
                          Taal.T("id_vervalser_regel", a.naam, a.dekking), Stijl.KopRegel);
                GUI.Label(new Rect(16f, ry + 30f, breedte, hoogte), uitleg, Stijl.Klein);

                // The click is handled after the row is drawn, so the current snapshot finishes
                // drawing this frame.
                if (ok) Actie("/api/identiteit/kopen/" + a.kwaliteit);
                ry += rijh + 6f;
            }
            return ry + 4f;
        }

        private float TekenOnderduiken(float ry, float w)
        {
            var o = _data.onderduik;
            Kop(ref ry, w, Taal.T("id_onderduiken_kop"));

            float rechts = w - 14f;
            // While in hiding, the surface button is always enabled apart from the busy check;
            // otherwise the hide button follows o.kan.
            if (o.actief)
            {
                if (KnopRechts(ref rechts, ry, Taal.T("id_opduiken"), true)) Opduiken();
            }
            else if (KnopRechts(ref rechts, ry, Taal.T("id_onderduiken"), o.kan))
            {
                Actie("/api/identiteit/onderduiken");
            }

            float breedte = rechts - 20f;
            GUI.Label(new Rect(10f, ry + 2f, breedte, 24f),
                      "<color=#c9a24f>" + o.oordeel + "</color>", Stijl.KopRegel);
            // A fixed step, regardless of how long the verdict is.
            ry += 32f;

            ry += Tekst(10f, ry, w - 20f, o.plek, Stijl.Klein) + 2f;
            ry += Tekst(10f, ry, w - 20f, o.uitleg, Stijl.Klein) + 2f;
            ry += Tekst(10f, ry, w - 20f, Taal.T("id_kosten", Opmaak.Geld(o.kosten)), Stijl.Klein) + 2f;
            // While in hiding, shows hours and amount paid; otherwise shows the refusal reason, if
            // there is one.
            if (o.actief)
                ry += Tekst(10f, ry, w - 20f, Taal.T("id_ondergedoken_regel", o.uren, Opmaak.Geld(o.betaald)), Stijl.Klein) + 2f;
            else if (!string.IsNullOrEmpty(o.reden))
                ry += Tekst(10f, ry, w - 20f, "<color=#9c9488>" + o.reden + "</color>", Stijl.Klein) + 2f;
            return ry + 8f;
        }
    }
}
