/*
 * Draws the army window with Unity's immediate-mode GUI and keeps it in step with one server
 * overview. Opening the window and a 20-second timer in Teken fetch the overview through Laad, and
 * each action button posts through Actie; both hand the returned Overzicht to Ontvang, which
 * replaces _data and the static HeeftLeger. Teken runs every frame: it draws the tabs and a scroll
 * view, then hands off to one of three tab painters. These painters share the row, button and chip
 * helpers and each returns the next free y. The _bezig flag blocks a second post until a reply or
 * error arrives, and _bevestig holds the one action waiting for a confirming second click.
 */
using System;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>Het leger: oprichten, eenheden, contracten en handel.</summary>
    public sealed class Legerscherm
    {
        public bool Open { get; private set; }
        /// <summary>Of er een leger is: dan staat de knop altijd.</summary>
        public static bool HeeftLeger;

        private readonly Api _api;
        /// <summary>
        /// Runs each request enumerator from the Api as a coroutine, so all network calls go
        /// through this delegate.
        /// </summary>
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;
        /// <summary>
        /// Seconds after the last fetch before Teken fetches the overview again while the window is
        /// open.
        /// </summary>
        private const float Verversen = 20f;
        /// <summary>
        /// Invoked after every successful action post, so other parts of the UI can refresh
        /// alongside this screen.
        /// </summary>
        public Action Vernieuwen;

        /// <summary>Of de knop getoond wordt: bij een leger, of bij genoeg rang
        /// en vakniveau.</summary>
        public static bool Zichtbaar(Ik ik)
        {
            if (ik == null) return false;
            if (HeeftLeger) return true;
            // && binds tighter than ||, so the button shows at rank 13 or higher with geweld level
            // 7 or more, or at rank 10 or higher with wapens level 4 or more. For example, rank 12
            // with wapens 4 passes, and rank 9 fails unless an army already exists.
            return ik.rank_nr >= 13 && Vak(ik, "geweld") >= 7
                || ik.rank_nr >= 10 && Vak(ik, "wapens") >= 4;
        }

        private static int Vak(Ik ik, string loopbaan)
        {
            // A null career list counts as empty, and a career that is not found yields level 0.
            foreach (var c in ik.loopbanen ?? Array.Empty<Loopbaan>())
                if (c.id == loopbaan) return c.vakniveau;
            return 0;
        }

        /// <summary>
        /// The last overview received; it stays null until the first reply, and Teken then shows
        /// only the loading line.
        /// </summary>
        private Overzicht _data;
        private int _tab;
        /// <summary>
        /// True while an action post is in flight; it disables action buttons and stops the timed
        /// refresh.
        /// </summary>
        private bool _bezig;
        /// <summary>
        /// _bevestig holds the key of the action whose first click is waiting for confirmation: a
        /// unit path plus "ontbinden", or "opheffen".
        /// </summary>
        private string _melding = "", _bevestig = "";
        private Vector2 _scroll;
        /// <summary>
        /// _opgehaald starts far in the past so the refresh check passes at once. _inhoud is the
        /// content height measured in the previous frame and sizes the scroll area in the next one.
        /// </summary>
        private float _opgehaald = -100f, _inhoud = 600f;

        /// <summary>Van de oprichter.</summary>
        private string _naam = "", _basis = "";
        /// <summary>
        /// False is the money route with a chosen base; true is the protector route with a chosen
        /// contact.
        /// </summary>
        private bool _macht;
        private int _contact;
        /// <summary>De partijgrootten: de kleinste, vaste aantallen en de grootste.</summary>
        private static readonly int[] Partijen = { 0, 500, 1000, -1 };
        /// <summary>
        /// Index into Partijen for the trade batch size; it starts at the second choice.
        /// </summary>
        private int _partij = 1;
        private bool _verklaring;

        public Legerscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        public void Wissel()
        {
            // Every opening clears old messages and any pending confirmation before it fetches
            // fresh data.
            Open = !Open;
            if (Open)
            {
                _melding = _bevestig = "";
                Laad();
            }
        }

        public void Sluit() => Open = false;

        private void Laad()
        {
            // The time is stamped when the request is sent, not when it answers, so a slow reply
            // does not bring the next refresh forward.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Overzicht>("/api/leger", Ontvang, Fout));
        }

        private void Ontvang(Overzicht a)
        {
            _bezig = false;
            // A null reply keeps the previous data on screen; only _bezig is released.
            if (a == null) return;
            _data = a;
            // HeeftLeger is static, so Zichtbaar can keep showing the button after this overview
            // reports an army.
            HeeftLeger = a.heeft_leger;
            // An empty message leaves the current one in place; Actie has already cleared it
            // before posting.
            if (!string.IsNullOrEmpty(a.melding)) _melding = a.melding;
        }

        private void Fout(long code, string tekst)
        {
            _bezig = false;
            _melding = tekst;
        }

        private void Actie(string pad, object body = null)
        {
            // Ignores clicks while a post is pending, so one click per frame cannot send an action
            // twice.
            if (_bezig) return;
            _bezig = true;
            // Any action cancels a pending confirmation, so a later single click can never finish
            // an older confirm.
            _bevestig = "";
            _melding = "";
            // A successful reply goes through the same Ontvang as a fetch, then calls Vernieuwen.
            _start(_api.Post<Overzicht>(pad, body, a =>
            {
                Ontvang(a);
                Vernieuwen?.Invoke();
            }, Fout));
        }

        public void Teken(float breedte)
        {
            if (!Open) return;
            // Fetches again once the interval has passed, but never while an action is posting.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            string sub = _data == null ? null : Taal.T("lg_cash", Opmaak.Geld(_data.geld), Opmaak.Geld(_data.wit));
            var scherm = Stijl.Venster(breedte, 980f, Taal.T("lg_titel"),
                out bool sluiten, sub, Hulp.HoofdstukVan("leger"));
            // The close button hides the window before anything else is drawn in this frame.
            if (sluiten) { Open = false; return; }

            float top = scherm.y + 52f;
            int nieuw = Stijl.Tabs(scherm.x + 20f, ref top, scherm.xMax - 20f,
                new[] { Taal.T("lg_tab_leger"), Taal.T("lg_tab_contracten"), Taal.T("lg_tab_handel") }, _tab);
            // Switching tab drops a pending confirmation and scrolls back to the top, so a confirm
            // started on one tab cannot carry over.
            if (nieuw != _tab) { _tab = nieuw; _bevestig = ""; _scroll = Vector2.zero; }

            if (!string.IsNullOrEmpty(_melding))
            {
                // The message height is measured first so the scroll area starts just below the
                // message.
                float hm = Stijl.Hoogte(_melding, Stijl.Tekst, scherm.width - 40f);
                GUI.Label(new Rect(scherm.x + 20f, top, scherm.width - 40f, hm),
                    "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                top += hm + 6f;
            }

            var gebied = new Rect(scherm.x + 10f, top, scherm.width - 20f, scherm.yMax - top - 10f);
            // Returning before BeginScrollView keeps the Begin/End calls paired when there is no
            // data yet.
            if (_data == null)
            {
                Stijl.Leeg(new Rect(gebied.x + 10f, gebied.y + 10f, gebied.width - 20f, 40f), Taal.T("lg_laden"));
                return;
            }

            // The content is narrower than the area and at least as tall as the area, using the
            // height measured last frame.
            var bron = new Rect(0, 0, gebied.width - 18f, Math.Max(_inhoud, gebied.height - 4f));
            _scroll = GUI.BeginScrollView(gebied, _scroll, bron);
            float w = bron.width, ry = 0f;
            switch (_tab)
            {
                case 0: ry = TekenLeger(ry, w); break;
                case 1: ry = TekenContracten(ry, w); break;
                default: ry = TekenHandel(ry, w); break;
            }
            GUI.EndScrollView();
            // Stores this frame's content height plus a margin for the next frame's scroll view.
            _inhoud = ry + 10f;
        }

        // ------------------------------------------------------------ gemeen

        private static float Alinea(float ry, float w, string tekst, GUIStyle stijl = null)
        {
            // Empty text takes no space, so callers can pass optional fields without checking
            // them.
            if (string.IsNullOrEmpty(tekst)) return ry;
            stijl ??= Stijl.Klein;
            float h = Stijl.Hoogte(tekst, stijl, w - 24f);
            GUI.Label(new Rect(12f, ry, w - 24f, h), tekst, stijl);
            // Returns the y below the label plus a 6-pixel gap.
            return ry + h + 6f;
        }

        /// <summary>De breedte van een reeks knoppen bij elkaar.</summary>
        private static float Knoppen(params string[] teksten)
        {
            float bredigst = 0f;
            // Adds each button's text width plus 12 pixels, and 8 more at the end, to give the
            // space Rij keeps free on the right.
            foreach (var t in teksten) bredigst += Stijl.Breedte(t, Stijl.KnopKlein) + 12f;
            return bredigst + 8f;
        }

        /// <summary>Een knop rechtsaf in een rij.</summary>
        private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
        {
            // Buttons are laid out from the right edge leftward: each call moves rechts left by
            // the button width, and then by a 6-pixel gap, so the first call draws the rightmost
            // button.
            float nb = Stijl.Breedte(tekst, Stijl.KnopKlein) + 6f;
            rechts -= nb;
            // Disabled while a post is pending. GUI.enabled is set back to true straight away so
            // the next controls are not greyed out.
            GUI.enabled = aan && !_bezig;
            bool gedrukt = GUI.Button(new Rect(rechts, y, nb, 28f), tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            rechts -= 6f;
            return gedrukt;
        }

        /// <summary>Een rij: kop en regel links, knoppen rechts.</summary>
        private float Rij(float ry, float w, int i, string kop, string regel, float ruimte,
            Action<float> knoppen)
        {
            // The text column is the row width minus the reserved button space and 24 pixels of
            // padding.
            float b = w - ruimte - 24f;
            float kh = Stijl.Hoogte(kop, Stijl.KopRegel, b);
            float rh = string.IsNullOrEmpty(regel) ? 0f : Stijl.Hoogte(regel, Stijl.Klein, b);
            // A row is at least 44 pixels high and grows with the heading and line text.
            float hoogte = Mathf.Max(44f, kh + rh + 8f);
            Stijl.RijVlak(new Rect(0f, ry, w, hoogte), i);
            GUI.Label(new Rect(12f, ry + 3f, b, kh), kop, Stijl.KopRegel);
            if (rh > 0f)
                GUI.Label(new Rect(12f, ry + 3f + kh, b, rh), regel, Stijl.Klein);
            // Centres the 28-pixel buttons vertically. A 44-pixel row gives an offset of 8, and a
            // 60-pixel row gives 16.
            knoppen?.Invoke(ry + Mathf.Max(8f, (hoogte - 28f) / 2f));
            // Leaves a 2-pixel gap between rows.
            return ry + hoogte + 2f;
        }

        /// <summary>
        /// Starts with a newline so it can be appended under other text. Callers that show it alone
        /// trim that newline.
        /// </summary>
        private static string Rood(string tekst)
            => string.IsNullOrEmpty(tekst) ? "" : "\n<color=#c8553d>" + tekst + "</color>";

        // --------------------------------------------------------- het leger

        private float TekenLeger(float ry, float w)
        {
            ry = Alinea(ry, w, _data.uitleg);

            // Without an army, this tab shows the founding form instead.
            if (!_data.heeft_leger) return TekenOprichten(ry, w);

            var l = _data.leger;
            string kop = Taal.T("lg_kop", l.naam, l.basis_naam, Opmaak.Getal(l.moraal),
                Opmaak.Geld(l.onderhoud_week));
            if (l.beschermd) kop += "  ·  " + Taal.T("lg_beschermd", l.beschermstaat ?? "");
            if (l.achterstand > 0)
                kop += "\n<color=#c8553d>"
                     + Taal.T("lg_achterstand", Opmaak.Rondes(l.achterstand)) + "</color>";
            ry = Alinea(ry, w, kop, Stijl.Tekst);

            // --- eenheden

            Stijl.SectieKop(ref ry, w, Taal.T("lg_eenheden"));
            var eenheden = _data.eenheden ?? Array.Empty<Eenheid>();
            if (eenheden.Length == 0) Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_eenheden"));
            for (int i = 0; i < eenheden.Length; i++)
            {
                var e = eenheden[i];
                string pad = $"/api/leger/eenheid/{e.id}/";
                // A unit in training shows the stop label, and the same trainen path is posted for
                // both starting and stopping.
                string train = Taal.T(e.status == "training" ? "lg_stop_training" : "lg_trainen");
                // The disband button reads "sure" only while this unit's disband key is pending,
                // so a confirmation applies to one unit at a time.
                string weg = _bevestig == pad + "ontbinden" ? Taal.T("lg_zeker") : Taal.T("lg_ontbinden");
                string regel = Taal.T("lg_eenheid_regel", e.sterkte, e.omvang, e.training,
                    Opmaak.Geld(e.week), e.status_tekst);
                // Deployed units cannot be disbanded or trained.
                bool vrij = e.status != "ingezet";
                ry = Rij(ry, w, i, e.naam, regel, Knoppen(train, weg), y =>
                {
                    float rechts = w - 8f;
                    // The first click only records the key, and a second click on the same button
                    // posts the disband.
                    if (KnopRechts(ref rechts, y, weg, vrij))
                    {
                        if (_bevestig == pad + "ontbinden") Actie(pad + "ontbinden");
                        else _bevestig = pad + "ontbinden";
                    }
                    // Training is enabled below 100, or while training is running so it can still
                    // be stopped.
                    if (KnopRechts(ref rechts, y, train, vrij && (e.training < 100 || e.status == "training")))
                        Actie(pad + "trainen");
                });
            }

            // --- werven

            Stijl.SectieKop(ref ry, w, Taal.T("lg_werven"));
            var werven = _data.werven ?? Array.Empty<Werving>();
            for (int i = 0; i < werven.Length; i++)
            {
                var x = werven[i];
                string knop = Taal.T("lg_werf", Opmaak.Geld(x.kosten));
                // The reason the server gives for not allowing a recruit is shown in red under the
                // explanation.
                ry = Rij(ry, w, i, x.naam, x.uitleg + Rood(x.reden), Knoppen(knop), y =>
                {
                    float rechts = w - 8f;
                    if (KnopRechts(ref rechts, y, knop, x.kan))
                        Actie("/api/leger/werven/" + x.soort);
                });
            }

            ry = TekenRisico(ry, w);

            // --- opheffen

            Stijl.SectieKop(ref ry, w, Taal.T("lg_opheffen_kop"));
            // The "opheffen" key cannot match a unit path, so disbanding the army needs its own
            // second click.
            string op = _bevestig == "opheffen" ? Taal.T("lg_zeker") : Taal.T("lg_opheffen");
            return Rij(ry, w, 0, Taal.T("lg_opheffen_kop"), Taal.T("lg_opheffen_uitleg"), Knoppen(op), y =>
            {
                float rechts = w - 8f;
                if (KnopRechts(ref rechts, y, op))
                {
                    if (_bevestig == "opheffen") Actie("/api/leger/opheffen");
                    else _bevestig = "opheffen";
                }
            }) + 8f;
        }

        private float TekenRisico(float ry, float w)
        {
            Stijl.SectieKop(ref ry, w, Taal.T("lg_risico"));
            // Shows the war dossier count next to the sanction threshold, plus the sanction list
            // status and any frozen amount.
            string regel = Taal.T("lg_oorlogsdossier", _data.oorlogsdossier, _data.sanctie_drempel);
            if (_data.op_lijst) regel += "\n<color=#c8553d>" + Taal.T("lg_op_lijst") + "</color>";
            if (_data.bevroren > 0) regel += "\n" + Taal.T("lg_bevroren", Opmaak.Geld(_data.bevroren));
            return Alinea(ry, w, regel);
        }

        private float TekenOprichten(float ry, float w)
        {
            var o = _data.oprichten;
            Stijl.SectieKop(ref ry, w, Taal.T("lg_oprichten"));
            ry = Alinea(ry, w, o.eisen);
            // When founding is not allowed, only the reason and the risk section are shown,
            // without the form.
            if (!o.kan)
            {
                ry = Alinea(ry, w, Rood(o.reden).TrimStart('\n'));
                return TekenRisico(ry, w);
            }

            float lb = Stijl.Breedte(Taal.T("lg_naam"), Stijl.Klein) + 16f;
            GUI.Label(new Rect(12f, ry + 6f, lb, 20f), Taal.T("lg_naam"), Stijl.Klein);
            // The name field is limited to 28 characters.
            _naam = GUI.TextField(new Rect(12f + lb, ry, Mathf.Min(320f, w - lb - 24f), 30f),
                _naam ?? "", 28);
            ry += 40f;

            // Route.
            float x = 12f;
            // Two chips act as a radio choice: the chip whose value matches _macht is shown as
            // selected.
            foreach (var (label, macht) in new[] { (Taal.T("lg_route_geld"), false),
                                                   (Taal.T("lg_route_macht"), true) })
            {
                float nb = Stijl.ChipBreedte(label) + 14f;
                if (Stijl.ChipKnop(new Rect(x, ry, nb, 26f), label, _macht == macht)) _macht = macht;
                x += nb + 6f;
            }
            ry += 34f;

            // Holds the chosen basis id for the request. On the protector route it becomes the
            // protector's land, and the founding button stays disabled while it is empty.
            string geen = "";
            if (_macht)
            {
                // Only protectors marked geldig can be chosen.
                var opties = Array.FindAll(o.beschermers ?? Array.Empty<Beschermer>(), b => b.geldig);
                if (opties.Length == 0)
                {
                    Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_beschermer"));
                }
                else
                {
                    // If the stored contact is no longer among the options, the first option is
                    // chosen, so the selection always points at a listed protector.
                    if (Array.FindIndex(opties, b => b.id == _contact) < 0) _contact = opties[0].id;
                    ry = Chips(ry, w, Array.ConvertAll(opties, b =>
                        $"{b.naam} · {b.rol} · {b.land_naam} ({b.relatie})"),
                        Array.FindIndex(opties, b => b.id == _contact), i => _contact = opties[i].id);
                    geen = Array.Find(opties, b => b.id == _contact)?.land ?? "";
                }
            }
            else
            {
                var basen = o.basis ?? Array.Empty<Basis>();
                if (basen.Length > 0)
                {
                    // Likewise falls back to the first base when the stored one is not in the
                    // list.
                    if (Array.FindIndex(basen, b => b.id == _basis) < 0) _basis = basen[0].id;
                    ry = Alinea(ry, w, Taal.T("lg_basis_kies"));
                    ry = Chips(ry, w, Array.ConvertAll(basen, b => $"{b.naam} ({b.corruptie})"),
                        Array.FindIndex(basen, b => b.id == _basis), i => _basis = basen[i].id);
                }
                geen = _basis;
            }

            if (!string.IsNullOrEmpty(o.reden))
                ry = Alinea(ry, w, Rood(o.reden).TrimStart('\n'));

            string labelKnop = Taal.T("lg_oprichten_knop");
            float kb = Stijl.KnopBreedte(labelKnop);
            // Founding needs an idle screen, a name that is not blank and a chosen basis.
            GUI.enabled = !_bezig && !string.IsNullOrWhiteSpace(_naam) && !string.IsNullOrEmpty(geen);
            if (GUI.Button(new Rect(12f, ry, kb, 30f), labelKnop, Stijl.Knop))
                Actie("/api/leger/oprichten", new OprichtVerzoek
                {
                    naam = _naam.Trim(), route = _macht ? "macht" : "geld",
                    basis = geen, contact = _macht ? _contact : 0
                });
            GUI.enabled = true;
            ry += 40f;

            return TekenRisico(ry, w);
        }

        /// <summary>Een reeks keuzes naast elkaar, in rijen die passen in de breedte.</summary>
        private static float Chips(float ry, float w, string[] labels, int gekozen, Action<int> kies)
        {
            float x = 12f;
            for (int i = 0; i < labels.Length; i++)
            {
                // Each chip is capped at the row width minus padding, so even one very long label
                // fits on its own row and is cut to size.
                float nb = Mathf.Min(Stijl.ChipBreedte(labels[i]) + 14f, w - 24f);
                // Wraps to a new 30-pixel row when the chip would pass the right margin, unless it
                // is already first in its row. With w = 400 and 150-pixel chips, chips start at x
                // = 12 and 168; the third would reach 474, past 388, so it wraps.
                if (x + nb > w - 12f && x > 12f) { x = 12f; ry += 30f; }
                if (Stijl.ChipKnop(new Rect(x, ry, nb, 26f),
                        Stijl.Afkappen(labels[i], Stijl.Chip, nb - 10f), gekozen == i)) kies(i);
                x += nb + 6f;
            }
            // Adds the height of the last row only if any chip was drawn.
            return labels.Length == 0 ? ry : ry + 34f;
        }

        // ------------------------------------------------------ de oorlogen

        private float TekenContracten(float ry, float w)
        {
            // Contracts, concessions and influence need an army; without one, only a hint line is
            // shown.
            if (!_data.heeft_leger)
            {
                Stijl.LeegRegel(ref ry, w, Taal.T("lg_eerst_leger"));
                return ry;
            }
            Stijl.SectieKop(ref ry, w, Taal.T("lg_aanbod"));
            ry = Alinea(ry, w, Taal.T("lg_aanbod_uitleg"));
            var aanbod = _data.aanbod ?? Array.Empty<Aanbod>();
            if (aanbod.Length == 0) Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_aanbod"));
            for (int i = 0; i < aanbod.Length; i++)
            {
                var a = aanbod[i];
                string knop = Taal.T("lg_aannemen");
                // Colours the own force by its ratio to the enemy: 1.1 or more is green, from 0.8
                // up is yellow, below that red. For example, a ratio of 0.9 is yellow.
                string d = a.verhouding >= 1.1f ? "#7fa66a"
                         : a.verhouding >= 0.8f ? "#e3c27a" : "#c8553d";
                string regel = Taal.T("lg_aanbod_regel", Opmaak.Geld(a.geld), a.uur,
                        Opmaak.Aantal(a.tegen), "<color=" + d + ">" + Opmaak.Aantal(a.kracht) + "</color>",
                        a.verloopt_uur)
                    + Rood(a.reden);
                ry = Rij(ry, w, i, a.titel, regel, Knoppen(knop), y =>
                {
                    float rechts = w - 8f;
                    if (KnopRechts(ref rechts, y, knop, a.kan))
                        Actie("/api/leger/contract/" + a.id + "/aannemen");
                });
            }

            var lopend = _data.lopend ?? Array.Empty<Lopend>();
            // Running and finished contracts get a section only when there are any. Concessions
            // and influence always show their heading, with an empty line when there is nothing.
            if (lopend.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, Taal.T("lg_lopend"));
                for (int i = 0; i < lopend.Length; i++)
                    ry = Rij(ry, w, i, lopend[i].titel,
                        Taal.T("lg_lopend_regel", lopend[i].eenheden, lopend[i].uur), 0f, null);
            }

            var afgelopen = _data.afgelopen ?? Array.Empty<Afgelopen>();
            if (afgelopen.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, Taal.T("lg_afgelopen"));
                for (int i = 0; i < afgelopen.Length; i++)
                {
                    var a = afgelopen[i];
                    string uitkomst = a.gelukt ? "<color=#7fa66a>" + Oorlogscherm.Sterren(a.sterren) + "</color>"
                        : "<color=#c8553d>" + Taal.T("lg_mislukt") + "</color>";
                    ry = Rij(ry, w, i, a.titel,
                        Taal.T("lg_afgelopen_regel", uitkomst, Opmaak.Geld(a.geld), a.verlies), 0f, null);
                }
            }

            // --- concessies en invloed

            Stijl.SectieKop(ref ry, w, Taal.T("lg_concessies"));
            var conc = _data.concessies ?? Array.Empty<Concessie>();
            if (conc.Length == 0) Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_concessies"));
            for (int i = 0; i < conc.Length; i++)
                ry = Rij(ry, w, i, conc[i].grondstof + " · " + conc[i].land_naam,
                    Taal.T("lg_concessie_regel", Opmaak.Geld(conc[i].opbrengst),
                        Opmaak.Getal1(conc[i].dagen), Opmaak.Geld(conc[i].opgebracht)), 0f, null);

            Stijl.SectieKop(ref ry, w, Taal.T("lg_invloed"));
            var inv = _data.invloed ?? Array.Empty<Invloed>();
            if (inv.Length == 0) Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_invloed"));
            for (int i = 0; i < inv.Length; i++)
                ry = Rij(ry, w, i, inv[i].land_naam, Taal.T("lg_invloed_regel", inv[i].punten), 0f, null);
            return ry + 8f;
        }

        // ----------------------------------------------------------- de handel

        /// <summary>Het aantal eenheden bij een keuze: de kleinste partij, een vast
        /// aantal binnen de grenzen, of de grootste.</summary>
        private int Aantal(Handel h, int keuze)
        {
            int n = Partijen[Mathf.Clamp(keuze, 0, Partijen.Length - 1)];
            // Maps a choice to a batch size: 0 gives the minimum, -1 gives the maximum, and fixed
            // sizes are clamped to the limits. With min 200 and max 800, the four choices give
            // 200, 500, 800 and 800.
            return n == 0 ? h.min : n < 0 ? h.max : Mathf.Clamp(n, h.min, h.max);
        }

        private float TekenHandel(float ry, float w)
        {
            var h = _data.handel;
            // Without trade data, the tab stays empty.
            if (h == null) return ry;
            ry = Alinea(ry, w, h.uitleg);

            // Shows one of three states: trade not allowed (with a reason), no market in the land,
            // or the buy form.
            if (!h.kan)
            {
                ry = Alinea(ry, w, Rood(h.reden).TrimStart('\n'));
            }
            else if (!h.markt)
            {
                Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_markt", h.land_naam));
            }
            else
            {
                ry = Alinea(ry, w, Taal.T("lg_inkoop", h.land_naam,
                    Opmaak.Geld((long)Mathf.Round(h.inkoop))), Stijl.Tekst);
                string[] labels = new string[Partijen.Length];
                // Each chip label shows the actual batch size for the current limits, not the raw
                // fixed number.
                for (int j = 0; j < labels.Length; j++)
                    labels[j] = Opmaak.Aantal(Aantal(h, j));
                ry = Chips(ry, w, labels, _partij, i => _partij = i);

                // De kwaliteitsverklaring.
                if (h.verklaring_kan)
                {
                    string kos = Taal.T("lg_verklaring", Opmaak.Geld(h.verklaring_prijs));
                    float knb = Stijl.ChipBreedte(kos) + 14f;
                    // The chip switches the quality declaration on or off each time it is clicked.
                    if (Stijl.ChipKnop(new Rect(12f, ry, knb, 26f), kos, _verklaring)) _verklaring = !_verklaring;
                    ry += 34f;
                }
                else
                {
                    // When no declaration is possible, the choice is cleared, so both the odds
                    // shown and the delivery request go without one.
                    _verklaring = false;
                    Stijl.LeegRegel(ref ry, w, Taal.T("lg_geen_verklaring"));
                }

                int n = Aantal(h, _partij);
                // The cost is the rounded batch price plus the declaration price if chosen. 500
                // units at 12.4 gives 6200, plus the declaration.
                long kosten = (long)Mathf.Round(n * h.inkoop) + (_verklaring ? h.verklaring_prijs : 0);
                ry = Alinea(ry, w, Taal.T("lg_kosten", Opmaak.Aantal(n), Opmaak.Geld(kosten)));
            }

            // Onderweg: afgestuurd, nog niet aangekomen.
            var onderweg = h.onderweg ?? Array.Empty<Partij>();
            if (onderweg.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, Taal.T("lg_onderweg"));
                for (int i = 0; i < onderweg.Length; i++)
                    ry = Rij(ry, w, i, onderweg[i].regio + " · " + onderweg[i].land_naam,
                        Taal.T("lg_onderweg_regel", Opmaak.Aantal(onderweg[i].eenheden),
                            onderweg[i].uur), 0f, null);
            }

            // De regio's waarheen verscheept kan worden.
            Stijl.SectieKop(ref ry, w, Taal.T("lg_regios"));
            var regios = h.regios ?? Array.Empty<Regio>();
            // Shipping buttons work only when trade is allowed and a market exists, but the
            // regions are listed in every state.
            bool kan = h.kan && h.markt;
            for (int i = 0; i < regios.Length; i++)
            {
                var r = regios[i];
                string knop = Taal.T("lg_verschepen");
                // Shows the success chance that goes with the current declaration choice.
                int kans = _verklaring ? r.kans_verklaring : r.kans;
                // Fighting is red, tension yellow, and any other phase grey.
                string verf = r.fase == "gevechten" ? "#c8553d" : r.fase == "spanning" ? "#e3c27a" : "#9c9488";
                string regel = Taal.T("lg_regio_regel", "<color=" + verf + ">" + r.fase_tekst + "</color>",
                        r.uur_over, Opmaak.Geld(r.prijs), kans)
                    + (r.embargo ? "  ·  <color=#e3c27a>" + Taal.T("lg_embargo") + "</color>" : "");
                string land = r.land;
                ry = Rij(ry, w, i, r.regio + " · " + r.land_naam, regel, Knoppen(knop), y =>
                {
                    float rechts = w - 8f;
                    if (KnopRechts(ref rechts, y, knop, kan))
                        Actie("/api/leger/levering", new LeverVerzoek
                        {
                            land = land, eenheden = Aantal(h, _partij), verklaring = _verklaring,
                        });
                });
            }

            var af = h.afgelopen ?? Array.Empty<Partij>();
            if (af.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, Taal.T("lg_leveringen"));
                for (int i = 0; i < af.Length; i++)
                {
                    var p = af[i];
                    // Any status other than "aangekomen" is shown in red.
                    string verf = p.status == "aangekomen" ? "#7fa66a" : "#c8553d";
                    ry = Rij(ry, w, i, p.regio + " · " + p.land_naam,
                        Taal.T("lg_levering_regel", Opmaak.Aantal(p.eenheden), $"<color={verf}>{p.status_tekst}</color>",
                            Opmaak.Geld(p.kosten), Opmaak.Geld(p.opbrengst)), 0f, null);
                }
            }
            return ry + 8f;
        }

        [Serializable] public class Beschermer
        {
            public int id;
            public string naam, rol, land, land_naam;
            public int relatie;
            public bool geldig;
        }

        [Serializable] public class Basis
        {
            public string id, naam;
            public int corruptie;
        }

        /// <summary>
        /// Founding data: requirements, whether founding is allowed, and the bases and protectors
        /// each route picks from.
        /// </summary>
        [Serializable] public class Oprichting
        {
            public string eisen, reden;
            public bool kan;
            public Basis[] basis;
            public Beschermer[] beschermers;
        }

        [Serializable] public class LegerInfo
        {
            public string naam, route, basis_naam, beschermstaat;
            public bool beschermd;
            public float moraal;
            public int achterstand;
            public long onderhoud, onderhoud_week;
            public int vak;
        }

        [Serializable] public class Eenheid
        {
            public int id;
            public string soort, naam, status, status_tekst;
            public int sterkte, omvang, training;
            public long week;
        }

        [Serializable] public class Werving
        {
            public string soort, naam, uitleg;
            public long kosten;
            public int omvang;
            public bool kan;
            public string reden;
        }

        [Serializable] public class Aanbod
        {
            public string id, soort, titel, land_naam;
            public int grootte, uur, verloopt_uur;
            public long geld, tegen, kracht;
            public float verhouding;
            public bool kan;
            public string reden;
        }

        [Serializable] public class Lopend { public int id; public string titel; public int uur, eenheden; }
        [Serializable] public class Afgelopen
        {
            public int id, sterren, verlies;
            public string titel;
            public long geld;
            public bool gelukt;
        }

        [Serializable] public class Concessie
        {
            public int id;
            public string grondstof, land_naam;
            public long opbrengst, opgebracht;
            public float dagen;
        }
        [Serializable] public class Invloed { public string land, land_naam; public int punten; }

        [Serializable] public class Regio
        {
            public string land, land_naam, regio, fase, fase_tekst;
            public int uur_over, kans, kans_verklaring;
            public long prijs;
            public bool embargo;
        }
        [Serializable] public class Partij
        {
            public int id, eenheden;
            public string regio, land_naam, status, status_tekst;
            public int uur;
            public long opbrengst, kosten;
        }

        [Serializable] public class Handel
        {
            public bool kan, markt;
            public string reden, uitleg, land_naam;
            public float inkoop;
            public int min, max;
            public long verklaring_prijs;
            public bool verklaring_kan;
            public Regio[] regios;
            public Partij[] onderweg, afgelopen;
        }

        /// <summary>
        /// One overview reply: both the GET on /api/leger and every action POST return this shape,
        /// and it feeds all three tabs.
        /// </summary>
        [Serializable] public class Overzicht
        {
            public string uitleg, melding;
            public long geld, wit, bevroren;
            public bool heeft_leger;
            public Oprichting oprichten;
            public LegerInfo leger;
            public Eenheid[] eenheden;
            public Werving[] werven;
            public Aanbod[] aanbod;
            public Lopend[] lopend;
            public Afgelopen[] afgelopen;
            public Concessie[] concessies;
            public Invloed[] invloed;
            public int oorlogsdossier, sanctie_drempel;
            public bool op_lijst;
            public Handel handel;
        }

        /// <summary>
        /// Founding request body built from the form.
        /// </summary>
        [Serializable] public class OprichtVerzoek
        {
            public string naam, route, basis;
            public int contact;
        }
        /// <summary>
        /// Shipping request body: target land, batch size and whether the quality declaration is
        /// included.
        /// </summary>
        [Serializable] public class LeverVerzoek
        {
            public string land;
            public int eenheden;
            public bool verklaring;
        }
    }
}
