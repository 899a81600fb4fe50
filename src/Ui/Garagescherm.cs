/*
 * Loads the garage state from /api/garage into Data and draws it each frame with immediate-mode
 * GUI inside a scroll view, as owned vehicles, then special items, then purchase offers. Every
 * button goes through Actie, which posts to a path, passes the returned Ik to Ontvangen, shows any
 * message for six seconds and then reloads the garage. The flags laden and bezig stop a second
 * fetch or action from starting while one is still running. The scroll content height is measured
 * at the end of one draw and used by the next.
 */
using System;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui;

/// <summary>
/// Het garageblok. Wat je hebt, wat je waard bent, en wat dat omvormen kost.
///
/// ▸ Iedere wagen-rij en aanbodrij tekent BeeldBank.Icoon(…) naast de naam.
///   Kan het logo niet geladen worden, dan valt het terug op letters.
/// ▸ Knoppen spreken in werkwoorden: Rijden, Verkoop, Ombouwen, Papieren, Kopen.
/// ▸ De kleur van een wagen-rij is een effen vlak — geen getal in de rij.
/// </summary>
public sealed class Garagescherm
{
    private readonly Api api;
    /// <summary>
    /// Runs the IEnumerator returned by each Api call as a coroutine, so requests complete across
    /// frames rather than inside this call.
    /// </summary>
    private readonly Func<System.Collections.IEnumerator, Coroutine> start;

    /// <summary>
    /// Null means the data is not loaded yet; Teken then calls Laad and shows a loading line
    /// instead of the rows.
    /// </summary>
    public GarageAntwoord? Data { get; private set; }
    private string melding = "";
    /// <summary>
    /// Real-time deadline for showing melding, set by Meld.
    /// </summary>
    private float meldingTot;
    private bool bezig;
    public Action<Ik>? Ontvangen;
    private bool laden;
    private Vector2 scroll;
    /// <summary>
    /// Starting guess for the content height, replaced after the first full draw.
    /// </summary>
    private float hoogte = 600;

    public Garagescherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
    {
        this.api = api;
        this.start = start;
    }

    public void Laad()
    {
        // Teken calls Laad on every frame while Data is null, so this guard keeps those calls down
        // to one request until the callback clears laden.
        if (laden) return;
        laden = true;
        start(api.Get<GarageAntwoord>("/api/garage",
            g => { laden = false; Data = g; },
            (_, t) => { laden = false; Meld(t); }));
    }

    /// <summary>
    /// Clears Data so that the next Teken triggers a fresh load.
    /// </summary>
    public void Vergeet() => Data = null;

    /// <summary>
    /// For example, a message set at real time 100 stays visible until 106.
    /// </summary>
    private void Meld(string tekst) { melding = tekst; meldingTot = Time.realtimeSinceStartup + 6; }

    private void Actie(string pad)
    {
        if (bezig) return;
        bezig = true;
        // Posts with no body. Both callbacks clear bezig, so a failed call does not leave the
        // buttons disabled.
        start(api.Post<Ik>(pad, null, ik =>
        {
            bezig = false;
            var m = ik.melding;
            // The message is taken off the Ik before Ontvangen receives it and is shown here
            // instead.
            ik.melding = "";
            Ontvangen?.Invoke(ik);
            if (!string.IsNullOrEmpty(m)) Meld(m);
            // Reloads after every successful action so the rows match the new state.
            Laad();
        }, (_, t) => { bezig = false; Meld(t); }));
    }

    public void Kies(int id) => Actie($"/api/garage/{id}/actief");
    public void Koop(string soort, string bij) => Actie($"/api/garage/kopen/{soort}?bij={bij}");

    /// <summary>
    /// Only "past" and "valt_op" have their own colours; any other judgement, including an unknown
    /// one, gets the third colour.
    /// </summary>
    public static string Kleur(string oordeel) => oordeel switch
    {
        "past" => "7fa66a",
        "valt_op" => "d9913a",
        _ => "c8553d"
    };

    /// <summary>
    /// A string that cannot be parsed as a colour draws gray.
    /// </summary>
    private static Color Hex(string h)
        => ColorUtility.TryParseHtmlString("#" + h, out var c) ? c : Color.gray;

    public void Teken(Rect vak, Ik? ik)
    {
        if (Data == null)
        {
            Laad();
            Stijl.Leeg(new Rect(vak.x + 10, vak.y + 6, vak.width - 20, 50), Taal.T("garage_laden"));
            return;
        }
        float y0 = vak.y;
        if (Time.realtimeSinceStartup < meldingTot && !string.IsNullOrEmpty(melding))
        {
            GUI.Label(new Rect(vak.x + 10, y0 - 4, vak.width - 20, 20),
                $"<color=#e3c27a>{melding}</color>", Stijl.Klein);
            y0 += 18;
        }
        var rect = new Rect(vak.x, y0, vak.width, vak.yMax - y0);
        // Leaves 18 pixels for the vertical scrollbar when the previous frame's content was taller
        // than the view. For example, with hoogte 900, a view 500 high and 700 wide, breed is 682,
        // which is not smal.
        float breed = rect.width - (hoogte > rect.height ? 18 : 0);
        bool smal = breed < 600;
        scroll = Aanraak.BeginScrollView(rect, scroll, new Rect(0, 0, breed, hoogte), false, false);
        float y = 0;
        var d = Data;
        // Buttons are disabled while a local action is pending or while the server data reports
        // itself busy.
        bool doenBaar = !bezig && !d.bezig;
        var wagens = d.voertuigen ?? Array.Empty<IkVoertuig>();
        Stijl.SectieKop(ref y, breed, Taal.T("garage_mijn", wagens.Length, d.plekken));
        if (wagens.Length == 0)
            Stijl.LeegRegel(ref y, breed, Taal.T("garage_leeg"));

        // Op een smal scherm krijgt een wagen-rij extra hoogte voor de knoppen eronder.
        float hw = smal ? 112 : 76;
        for (int i = 0; i < wagens.Length; i++)
        {
            var v = wagens[i];
            var r = new Rect(0, y, breed, hw - 4);
            // The active vehicle gets a faint gold tint, and the other rows alternate between two
            // white alphas.
            Stijl.Vlak(r, v.actief
                ? new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.12f)
                : new Color(1, 1, 1, i % 2 == 0 ? 0.045f : 0.025f));
            BeeldBank.TekenOfLetter(new Rect(r.x + 6, r.y + 6, 56, 56),
                BeeldBank.Icoon(v.icoon), v.naam, v.actief);
            // De kleur als vlak op de hoek van het icoon.
            Stijl.Vlak(new Rect(r.x + 50, r.y + 50, 14, 14), Hex(v.kleur ?? ""));

            // Op een ruime rij staan de knoppen rechts; op een smal scherm eronder.
            float tw = smal ? breed - 84 : breed - 84 - 330;
            string naam = v.naam + (v.actief ? $"  <color=#e3c27a>{Taal.T("garage_actief")}</color>" : "");
            GUI.Label(new Rect(r.x + 74, r.y + 6, tw, 22), Stijl.Afkappen(naam, Stijl.KopRegel, tw), Stijl.KopRegel);
            string eis = v.staat == "heet" ? $"<color=#c8553d>{v.staat_naam}</color>" : v.staat_naam;
            GUI.Label(new Rect(r.x + 74, r.y + 28, tw, 18),
                Stijl.Afkappen($"{eis} · {Taal.T("garage_eigenschappen", v.klasse, v.km_u, v.ruimte)} · {Opmaak.Geld(v.waarde)}", Stijl.KleinRegel, tw), Stijl.KleinRegel);
            GUI.Label(new Rect(r.x + 74, r.y + 46, tw, 18),
                $"<color=#{Kleur(v.oordeel)}>● {v.oordeel_tekst}</color>", Stijl.KleinRegel);

            float bx = smal ? r.x + 74 : r.xMax - 330, by = smal ? r.y + 68 : r.y + 18;
            // On a narrow screen the three buttons share the text width. For example, breed 500
            // gives (500-84-12)/3 ≈ 134.7 each.
            float bw = smal ? (breed - 84 - 12) / 3 : 104;
            GUI.enabled = doenBaar;
            // For the active vehicle the button sends id 0, and the label switches to the walking
            // text.
            if (GUI.Button(new Rect(bx, by, bw, 34), Taal.T(v.actief ? "garage_lopen" : "garage_rijden"), Stijl.KnopKlein))
                Kies(v.actief ? 0 : v.id);
            if (GUI.Button(new Rect(bx + bw + 6, by, bw, 34), Taal.T("garage_verkoop", Opmaak.Geld(v.verkoop)), Stijl.KnopKlein))
                Actie($"/api/garage/{v.id}/verkopen");
            if (v.staat == "heet")
            {
                // Rebuilding also needs the garage-wide ombouwen_kan flag, and is offered only for
                // vehicles whose staat is "heet".
                GUI.enabled = doenBaar && d.ombouwen_kan;
                if (GUI.Button(new Rect(bx + 2 * (bw + 6), by, bw, 34), Taal.T("garage_ombouwen", Opmaak.Geld(v.ombouwen)), Stijl.KnopKlein))
                    Actie($"/api/garage/{v.id}/ombouwen");
            }
            // Resets GUI.enabled so the rows and sections drawn after this are not greyed out.
            GUI.enabled = true;
            y += hw;
        }
        // Explains the disabled rebuild buttons only when a hot vehicle exists and rebuilding is
        // not possible here.
        if (wagens.Length > 0 && !d.ombouwen_kan && Array.Exists(wagens, v => v.staat == "heet"))
            Stijl.LeegRegel(ref y, breed, Taal.T("garage_ombouwen_pand"));

        // Speciaal eerst: handel die je al hebt, dan wat hier te kopen is.
        var spec = d.speciaal ?? Array.Empty<GarageSpeciaal>();
        if (spec.Length > 0)
        {
            Stijl.SectieKop(ref y, breed, Taal.T("garage_speciaal"));
            foreach (var s in spec)
            {
                var r = new Rect(0, y, breed, 50);
                Stijl.RijVlak(r, 0);
                BeeldBank.TekenOfLetter(new Rect(r.x + 6, r.y + 4, 42, 42), BeeldBank.Icoon(s.id), s.naam, false);
                // Leaves 60 pixels for the icon and 180 for the single papers button.
                float tw = breed - 60 - 180;
                GUI.Label(new Rect(r.x + 58, r.y + 4, tw, 22), Stijl.Afkappen($"{s.naam}  <color=#e3c27a>×{s.aantal}</color>", Stijl.KopRegel, tw), Stijl.KopRegel);
                GUI.Label(new Rect(r.x + 58, r.y + 26, tw, 18), Stijl.Afkappen(Taal.T("garage_papieren_wordt", s.wordt), Stijl.KleinRegel, tw), Stijl.KleinRegel);
                GUI.enabled = doenBaar && d.ombouwen_kan;
                if (GUI.Button(new Rect(r.xMax - 174, r.y + 8, 168, 34),
                    Taal.T("garage_papieren", Opmaak.Geld(s.ombouwen)),
                    Stijl.KnopKlein))
                    Actie("/api/garage/papieren/" + s.id);
                GUI.enabled = true;
                y += 54;
            }
        }

        // Kopen — bij de dealer als die hier zit, anders bij de heler.
        Stijl.SectieKop(ref y, breed, Taal.T(d.dealer_hier ? "garage_kopen_dealer" : "garage_kopen_heler"));
        var uitleg = Taal.T(d.dealer_hier ? "garage_uitleg_dealer" : "garage_uitleg_heler", Opmaak.Geld(d.contant_max));
        // Measures the wrapped height of the explanation so that the offers start below it.
        float uh = Stijl.Hoogte(uitleg, Stijl.Klein, breed - 24);
        GUI.Label(new Rect(12, y, breed - 24, uh), uitleg, Stijl.Klein);
        y += uh + 6;
        var aanbod = d.aanbod ?? Array.Empty<GarageAanbod>();
        // Een aanbodrij draagt icoon + naam + regel en de knoppen; op een smal
        // scherm staan de knoppen eronder, dus is de rij hoger.
        float ah = smal ? 100 : 60;
        for (int i = 0; i < aanbod.Length; i++)
        {
            var a = aanbod[i];
            var r = new Rect(0, y, breed, ah - 4);
            Stijl.RijVlak(r, i);
            BeeldBank.TekenOfLetter(new Rect(r.x + 6, r.y + 4, 46, 46), BeeldBank.Icoon(a.icoon), a.naam, false);
            float tw = smal ? breed - 70 : breed - 70 - 330;
            GUI.Label(new Rect(r.x + 60, r.y + 4, tw, 22), Stijl.Afkappen(a.naam, Stijl.KopRegel, tw), Stijl.KopRegel);
            GUI.Label(new Rect(r.x + 60, r.y + 28, tw, 18),
                Stijl.Afkappen($"<color=#{Kleur(a.oordeel)}>● {a.oordeel_tekst}</color> · {Taal.T("garage_eigenschappen", a.klasse, a.km_u, a.ruimte)}", Stijl.KleinRegel, tw), Stijl.KleinRegel);
            // Knoppen: kopen bij de dealer (als die hier zit) en kopen bij de heler.
            float bx = smal ? r.x + 60 : r.xMax - 330, by = smal ? r.y + 52 : r.y + 10;
            // On a narrow screen the dealer and fence buttons split the width. On a wide row each
            // is 160 pixels.
            float bw = smal ? (breed - 70 - 6) / 2 : 160;
            if (d.dealer_hier)
            {
                // A dealer price of zero or less disables the button and switches its label to the
                // unavailable text.
                GUI.enabled = doenBaar && a.dealer > 0;
                if (GUI.Button(new Rect(bx, by, bw, 34),
                    a.dealer > 0 ? Taal.T("garage_dealer", Opmaak.Geld(a.dealer)) : Taal.T("garage_dealer_niet"), Stijl.KnopKlein))
                    Koop(a.soort, "dealer");
            }
            // The fence button needs a positive price, heler_kan, a known player, and at least
            // that much money.
            GUI.enabled = doenBaar && a.heler > 0 && a.heler_kan && ik != null && ik.geld >= a.heler;
            // The label shows, in order of checks, the unavailable text, the required rank name
            // when heler_kan is false, or the price.
            string kp = a.heler <= 0 ? Taal.T("garage_heler_niet")
                : !a.heler_kan ? a.heler_rank_naam
                : Taal.T("garage_heler", Opmaak.Geld(a.heler));
            // The fence button moves right of the dealer button only when a dealer is present;
            // otherwise it takes the first slot.
            if (GUI.Button(new Rect(bx + (d.dealer_hier ? bw + 6 : 0), by, bw, 34), kp, Stijl.KnopKlein))
                Koop(a.soort, "heler");
            GUI.enabled = true;
            y += ah;
        }
        GUI.EndScrollView();
        // Stores the measured content height for the next frame's content rect and scrollbar
        // check.
        hoogte = y + 10;
    }
}
