/*
 * Draws a scrollable player window with Unity IMGUI. It stacks sections from top to bottom:
 * header, condition meters, cooldown actions, radar, stats, aptitudes and the player's name in
 * cities. Teken must run every GUI frame. Each section method takes the current y, draws, and
 * returns the y where the next section starts. The final y becomes the content height for the next
 * frame's scroll view. Opening with Wissel fetches /api/invloed through the supplied coroutine
 * starter, and Teken refetches after 60 seconds; only the name section reads that response, while
 * everything else comes from the Ik passed to Teken. TekenKort is a separate static compact view
 * of the health and heat meters.
 */
using System;
using System.Collections;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui;

/// <summary>Alles over jou als speler: toestand, stats, loopbanen en je naam
/// in de steden. Haalt daarvoor /api/invloed op.</summary>
public sealed class Jijscherm
{
    /// <summary>
    /// Set by Wissel, Sluit and the window's close control; while false, Teken draws nothing.
    /// </summary>
    public bool Open { get; private set; }

    /// <summary>
    /// Called when the rank line in the header is clicked; when null, no clickable area is drawn
    /// there.
    /// </summary>
    public Action Rangen;
    /// <summary>
    /// Receives the action id when a cooldown button is pressed; a null handler makes the press do
    /// nothing.
    /// </summary>
    public Action<string> Afkoelen;

    private readonly Api _api;
    /// <summary>
    /// Starts the enumerator returned by Api.Get; its signature matches
    /// MonoBehaviour.StartCoroutine.
    /// </summary>
    private readonly Func<IEnumerator, Coroutine> _start;

    /// <summary>
    /// Last successful response; null until the first success, and a failed request leaves the
    /// previous value in place.
    /// </summary>
    private Invloed _invloed;
    /// <summary>
    /// True while a request is in flight, so repeated Laad calls do not stack requests.
    /// </summary>
    private bool _laden;
    /// <summary>
    /// Starts far in the past so the first staleness check in Teken always counts as expired.
    /// </summary>
    private float _opgehaald = -100f;
    private Vector2 _scroll;
    /// <summary>
    /// Content height measured on the previous frame; 1200 is only the guess used before the first
    /// draw.
    /// </summary>
    private float _inhoudHoogte = 1200f;
    /// <summary>
    /// Section tops in scroll content coordinates, captured during the last Teken, so the scroll
    /// helpers jump one frame behind any layout change.
    /// </summary>
    private float _afkoelY, _radarY;

    /// <summary>Naar de afkoellijst scrollen.</summary>
    public void NaarAfkoelen() => _scroll.y = Mathf.Max(0f, _afkoelY - 8f);

    /// <summary>Naar de radar scrollen.</summary>
    public void NaarRadar() => _scroll.y = Mathf.Max(0f, _radarY - 8f);
    /// <summary>
    /// Seconds between refetches while the window is drawn.
    /// </summary>
    private const float Verversen = 60f;

    public Jijscherm(Api api, Func<IEnumerator, Coroutine> start)
    {
        _api = api;
        _start = start;
    }

    /// <summary>
    /// Opening always starts a fetch, unless one is already running, regardless of how recent the
    /// last one was.
    /// </summary>
    public void Wissel()
    {
        Open = !Open;
        if (Open) Laad();
    }

    public void Sluit() => Open = false;

    /// <summary>Helemaal naar onder scrollen.</summary>
    public void NaarOnder() => _scroll.y = 100000f;

    /// <summary>
    /// The timestamp is taken when the request starts, not when it succeeds, so a failed request is
    /// retried only after another 60 seconds; both callbacks clear _laden.
    /// </summary>
    private void Laad()
    {
        if (_laden) return;
        _laden = true;
        _opgehaald = Time.realtimeSinceStartup;
        _start(_api.Get<Invloed>("/api/invloed",
            v => { _laden = false; _invloed = v; },
            (_, _) => _laden = false));
    }

    /// <summary>
    /// A null ik draws nothing, and the window then does not refresh either, because the staleness
    /// check comes after that return.
    /// </summary>
    public void Teken(float breedte, Ik ik)
    {
        if (!Open || ik == null) return;
        if (Time.realtimeSinceStartup - _opgehaald > Verversen) Laad();

        var venster = Stijl.Venster(breedte, 920, Taal.T("jij_titel"),
            out var weg);
        // When the window reports it was closed, nothing else is drawn this frame.
        if (weg) { Open = false; return; }

        // The content area sits 56 below the window top with 10 on each side; for a window 920
        // high that gives 920 − 66 = 854.
        var inhoud = new Rect(venster.x + 10, venster.y + 52 + 4,
                              venster.width - 20,
                              venster.height - 52 - 14);

        var w = inhoud.width - 18;
        // The content rect is at least the view height minus 4, so short content still fills the
        // view; otherwise it uses the height measured on the last frame.
        _scroll = Aanraak.BeginScrollView(inhoud, _scroll,
            new Rect(0, 0, w, Mathf.Max(_inhoudHoogte, inhoud.height - 4)));

        var ry = TekenKop(0, w, ik);
        ry = TekenToestand(ry, w, ik);
        // Recorded before the section draws, so NaarAfkoelen scrolls to the section's top.
        _afkoelY = ry;
        ry = TekenAfkoelen(ry, w, ik);
        _radarY = ry;
        ry = Sporenscherm.TekenRadar(ry, w, ik.radar);
        ry = TekenStats(ry, w, ik);
        ry = TekenAanleg(ry, w, ik);
        ry = TekenNaam(ry, w, ik);

        GUI.EndScrollView();
        // Set only after the scroll view closes; growth in content becomes scrollable from the
        // next frame.
        _inhoudHoogte = ry + 10;
    }

    // ---------- de kop: naam, rang, voortgang ----------

    private static bool Smal(float w) => w < 660;

    /// <summary>
    /// Built once on the first call and shared by all instances, so later changes to Stijl.Titel
    /// are not picked up.
    /// </summary>
    private static GUIStyle _naamGroot, _naamKlein;
    /// <summary>Straatnaam in Cinzel: het lettertype van een bord, niet van
    /// een log.</summary>
    private static GUIStyle NaamStijl(bool smal)
    {
        if (_naamGroot == null)
        {
            var cinzel = Resources.Load<Font>("Lettertypen/Cinzel");
            _naamGroot = new GUIStyle(Stijl.Titel) { font = cinzel, fontSize = 34, wordWrap = false };
            _naamKlein = new GUIStyle(_naamGroot) { fontSize = 26 };
        }
        return smal ? _naamKlein : _naamGroot;
    }

    /// <summary>Het hoofdbeeld op de kop: de eerste loopbaan in de lijst.</summary>
    private static Loopbaan Hoofdloopbaan(Ik ik)
    {
        var banen = ik.loopbanen;
        // Null or empty loopbanen yields null, and the header then draws no background picture.
        return banen != null && banen.Length > 0 ? banen[0] : null;
    }

    /// <summary>
    /// Unknown career ids map to null, which leaves TekenKop without a background image.
    /// </summary>
    public static string BeeldVan(string loopbaan) => loopbaan switch
    {
        "geweld" => "straatvechter",
        "corruptie" => "gladde_prater",
        "drugs" => "scheikundestudent",
        "smokkel" => "havenwerker",
        "diefstal" => "kruimeldief",
        "witwassen" => "boekhouder",
        "wapens" => "ex_militair",
        "mensensmokkel" => "grenscourier",
        "gokken" => "croupier",
        "nachtleven" => "clubpromotor",
        _ => null,
    };

    private float TekenKop(float ry, float w, Ik ik)
    {
        var smal = Smal(w);
        var hoofd = Hoofdloopbaan(ik);
        var beeld = hoofd == null ? null : BeeldVan(hoofd.id);
        var achter = beeld == null ? null : BeeldBank.Achtergrond(beeld);
        var naamStijl = NaamStijl(smal);

        float tx, tw, naamY;
        if (smal)
        {
            // Smal: het beeld als brede banner, de naam eroverheen op een
            // verloop.
            var beeldje = new Rect(10, ry, w - 20, 150);
            // In the narrow layout the name is passed as the fallback letter only when a
            // background exists.
            BeeldBank.TekenOfLetter(beeldje, achter, achter == null ? null : ik.straatnaam);
            BeeldBank.VerloopOnder(beeldje, 0.70f, 0.95f);
            GUI.Label(new Rect(beeldje.x + 14, beeldje.yMax - 44, beeldje.width - 28, 40),
                      Stijl.Afkappen(ik.straatnaam, naamStijl, beeldje.width - 28), naamStijl);
            ry = beeldje.yMax + 10;
            // In the narrow layout naamY equals ry, so the final Max at the end of the header adds
            // nothing.
            naamY = ry;
            tx = 10; tw = w - 20;
        }
        else
        {
            // Breed: het beeld links, de naam ernaast.
            var beeldje = new Rect(10, ry + 2, 160, 200);
            BeeldBank.TekenOfLetter(beeldje, achter, ik.straatnaam);
            // In the wide layout the header block ends no higher than the picture's bottom edge,
            // even when its text is short.
            naamY = beeldje.yMax;
            // The text column starts at 192: picture x 10 + width 160 + a 22 gap.
            tx = 192; tw = w - tx - 10;
            GUI.Label(new Rect(tx, ry, tw, 44),
                      Stijl.Afkappen(ik.straatnaam, naamStijl, tw), naamStijl);
            ry += 48;
        }

        var pijl = "<color=#c9a24f>" + Taal.T("rangen_bekijk") + "</color>";
        var pijlBreedte = Stijl.Breedte(pijl, Stijl.KleinRegel) + 6;
        // The rank text is truncated to leave room for the arrow label and a 12 gap.
        var regel = Stijl.Afkappen(Taal.T("niveau_regel_kort", ik.rank, ik.niveau),
                                   Stijl.KopRegel, tw - pijlBreedte - 12);
        // rw is the real text width, capped at that room, so the arrow sits directly after the
        // text rather than at the far right.
        var rw = Mathf.Min(tw - pijlBreedte - 12, Stijl.Breedte(regel, Stijl.KopRegel) + 4);
        GUI.Label(new Rect(tx, ry, rw, 22), regel, Stijl.KopRegel);
        GUI.Label(new Rect(tx + rw + 12, ry + 3, pijlBreedte, 18), pijl, Stijl.KleinRegel);
        var rangKnop = new Rect(tx, ry, rw + 12 + pijlBreedte, 22);
        // One invisible button covers both the rank text and the arrow; the null check comes
        // first, so without a handler no button exists.
        if (Rangen != null && GUI.Button(rangKnop, GUIContent.none, GUIStyle.none)) Rangen();
        ry += 26;

        // Voortgang naar de volgende rang.
        var balk = ik.xp_volgend > ik.xp_niveau
            ? (float)(ik.xp - ik.xp_niveau) / (ik.xp_volgend - ik.xp_niveau) : 0f;
        GUI.Label(new Rect(tx, ry, tw, 18), Taal.T("ervaring", ik.xp, ik.xp_volgend), Stijl.KleinRegel);
        ry += 20;
        // Progress fraction example: xp_niveau 1000, xp_volgend 1500, xp 1200 gives 200 / 500 =
        // 0.4. When xp_volgend is not above xp_niveau the bar is 0, which avoids dividing by zero.
        // The bar is at most 320 wide.
        Stijl.Balk(new Rect(tx, ry, Mathf.Min(tw, 320), 6), balk, Stijl.Goud);
        ry += 14;

        // The career line appears only when the first career is active.
        if (hoofd != null && hoofd.actief)
        {
            GUI.Label(new Rect(tx, ry, tw, 18),
                      Stijl.Afkappen(Taal.T("jij_vak", hoofd.naam, hoofd.vakniveau, hoofd.plafond),
                                     Stijl.KleinRegel, tw), Stijl.KleinRegel);
            ry += 20;
        }
        // The title block is shown only when a non-empty title name exists; its italic explanation
        // is measured so the block grows with wrapped text.
        if (ik.titel != null && !string.IsNullOrEmpty(ik.titel.naam))
        {
            ry += 6;
            GUI.Label(new Rect(tx, ry, tw, 18),
                "<size=11><color=#9c9488>" + Taal.T("jij_titel_kop").ToUpperInvariant() + "</color></size>",
                Stijl.KleinRegel);
            ry += 18;
            var titelmark = "<color=#c9a24f>" + ik.titel.naam + "</color>  "
                          + "<size=12><color=#9c9488>" + Taal.T("jij_zichtbaar", ik.titel.zichtbaarheid) + "</color></size>";
            GUI.Label(new Rect(tx, ry, tw, 22), titelmark, Stijl.KopRegel);
            ry += 24;
            if (!string.IsNullOrEmpty(ik.titel.uitleg))
            {
                var uitleg = "<i>" + ik.titel.uitleg + "</i>";
                var h = Stijl.Hoogte(uitleg, Stijl.Klein, tw);
                GUI.Label(new Rect(tx, ry, tw, h), uitleg, Stijl.Klein);
                ry += h;
            }
        }
        // Het bovenblok eindigt niet boven het beeld.
        return Mathf.Max(ry, naamY) + 14;
    }

    // ---------- toestand ----------

    private static Color MeterKleur(Meter m)
    {
        // p is the fill fraction, and a max of 0 counts as 0.
        var (code, max, waarde) = (m.code, m.max, m.waarde);
        var p = max > 0 ? waarde / max : 0f;
        // Gezondheid en respect steken af naar beneden; de rest hoort laag te
        // staan.
        if (code == "gezondheid") return p < 0.3f ? Stijl.Rood : Stijl.Groen;
        // Health below 30% is red and respect below 30% is gold, otherwise both are green; all
        // other meters turn red above 60% and are gold below that. Example: 70 of 100 on another
        // meter gives red.
        if (code == "respect") return p < 0.3f ? Stijl.Goud : Stijl.Groen;
        return p > 0.6f ? Stijl.Rood : Stijl.Goud;
    }

    /// <summary>
    /// Rates under 0.05 per hour in magnitude produce an empty string, which hides the rate. The
    /// sign is a true minus character: −1.25 becomes "−" plus Getal(1.25).
    /// </summary>
    private static string PerUur(float perUur) => System.Math.Abs(perUur) < 0.05f ? ""
        : Taal.T("per_uur",
            (perUur > 0 ? "+" : "−") + Opmaak.Getal(Mathf.Abs(perUur)));

    private float TekenToestand(float ry, float w, Ik ik)
    {
        // Null meters count as empty, and the whole section is then omitted.
        var metersX = ik.meters ?? System.Array.Empty<Meter>();
        if (metersX.Length == 0) return ry;
        Stijl.SectieKop(ref ry, w, Taal.T("jij_toestand").ToUpperInvariant());
        var smal = Smal(w);
        var kol = smal ? 1 : 2;
        // Column width with 12 margins and a 28 gap: w = 800 in two columns gives (800 − 24 − 28)
        // / 2 = 374. Each row advances by its tallest meter.
        var kw = (w - 24 - (kol - 1) * 28) / kol;
        for (var i = 0; i < metersX.Length; i += kol)
        {
            var hoogste = 0f;
            for (var j = 0; j < kol && i + j < metersX.Length; j++)
                hoogste = Mathf.Max(hoogste,
                    TekenMeter(12 + j * (kw + 28), ry, kw, metersX[i + j]));
            ry += hoogste + 8;
        }
        return ry + 6;
    }

    private static float TekenMeter(float x, float y, float kw, Meter m)
    {
        var (naam, waarde, max, perUur) = (m.naam, m.waarde, m.max, m.per_uur);
        GUI.Label(new Rect(x, y, kw * 0.5f, 20), naam, Stijl.Tekst);
        var pp = PerUur(perUur);
        var waarde2 = (pp.Length > 0 ? "<size=12><color=#9c9488>" + pp + "</color></size>   " : "")
                    + string.Format("{0} / {1:0}", Opmaak.Getal(waarde), max);
        // The value label starts at 30% of the width, overlapping the name's 50% box, and is
        // right-aligned.
        GUI.Label(new Rect(x + kw * 0.30f, y, kw * 0.7f, 20), waarde2, Stijl.Rechts);
        Stijl.Balk(new Rect(x, y + 23, kw, 6), max > 0 ? waarde / max : 0f, MeterKleur(m));

        // De uitleg erbij, als de taal er een heeft.
        var uitleg = Taal.T("jij_meter_" + m.code);
        // A translation equal to its own key counts as missing, so no explanation is drawn and the
        // fixed height 34 is used.
        if (uitleg == "jij_meter_" + m.code)
            return 34;
        var h = Stijl.Hoogte(uitleg, Stijl.Klein, kw);
        GUI.Label(new Rect(x, y + 33, kw, h), uitleg, Stijl.Klein);
        return 33 + h;
    }

    // ---------- afkoelen: rust, werk en zorg ----------

    private float TekenAfkoelen(float ry, float w, Ik ik)
    {
        var afkoelen = ik.afkoelen ?? System.Array.Empty<AfkoelActie>();
        if (afkoelen.Length == 0) return ry;
        Stijl.SectieKop(ref ry, w, Taal.T("afkoel_kop").ToUpperInvariant());
        var uitleg = Taal.T("afkoel_uitleg");
        var uh = Stijl.Hoogte(uitleg, Stijl.Klein, w - 24);
        GUI.Label(new Rect(12, ry, w - 24, uh), uitleg, Stijl.Klein);
        ry += uh + 8;
        // Narrow layouts use 96-wide buttons; the button height comes from Aanraak.Tik.
        var knopW = Smal(w) ? 96f : 120f;
        var knopH = Aanraak.Tik(28);
        foreach (var a in afkoelen)
        {
            var naamW = w - 24 - knopW - 10;
            GUI.Label(new Rect(12, ry, naamW, 20),
                      a.naam + "  <color=#c9a24f>" + Opmaak.Geld(a.kosten) + "</color>",
                      Stijl.Tekst);
            var onder = a.Effect();
            // A remaining time takes precedence; the refusal reason is shown only when no time is
            // left and the action is not allowed.
            if (a.over > 0)
                onder += " · " + Taal.T("afkoel_nog", Opmaak.Tijd(a.over));
            else if (!a.kan && !string.IsNullOrEmpty(a.reden))
                onder += " · <color=#e0705e>" + a.reden + "</color>";
            var oh = Stijl.Hoogte(onder, Stijl.Klein, naamW);
            GUI.Label(new Rect(12, ry + 21, naamW, oh), "<color=#9c9488>" + onder + "</color>", Stijl.Klein);
            var knop = new Rect(w - 12 - knopW, ry + 2, knopW, knopH);
            // Actions without a place get a button that is enabled only when kan is true.
            // GUI.enabled is restored afterwards so later controls stay active.
            if (string.IsNullOrEmpty(a.plek))
            {
                GUI.enabled = a.kan;
                if (GUI.Button(knop, Taal.T("afkoel_doe", Opmaak.Geld(a.kosten)), Stijl.KnopKlein))
                    Afkoelen?.Invoke(a.id);
                GUI.enabled = true;
            }
            else
            {
                GUI.Label(knop, "<size=11><color=#9c9488>"
                    + Taal.T("afkoel_bij", (a.plek_naam ?? a.plek).ToLowerInvariant())
                    + "</color></size>", Stijl.Klein);
            }
            // A row is as tall as the button + 4 or the text block, whichever is larger, plus 8.
            ry += Mathf.Max(knopH + 4, 21 + oh) + 8;
        }
        return ry + 6;
    }

    // ---------- gedrag en reputatie ----------

    private float TekenStats(float ry, float w, Ik ik)
    {
        var stats = ik.stats ?? System.Array.Empty<Stat>();
        if (stats.Length == 0) return ry;
        Stijl.SectieKop(ref ry, w, Taal.T("stats").ToUpperInvariant());
        // Uitleg voor wie het nog niet kent — wat het doet, in gewone taal.
        var uitleg = Taal.T("jij_stats_uitleg");
        var uh = Stijl.Hoogte(uitleg, Stijl.Klein, w - 24);
        GUI.Label(new Rect(12, ry, w - 24, uh), uitleg, Stijl.Klein);
        ry += uh + 8;
        var kol = Smal(w) ? 1 : 2;
        var kw = (w - 24 - (kol - 1) * 28) / kol;
        for (var i = 0; i < stats.Length; i += kol)
        {
            var hoogste = 0f;
            for (var j = 0; j < kol && i + j < stats.Length; j++)
                hoogste = Mathf.Max(hoogste, TekenStat(12 + j * (kw + 28), ry, kw, stats[i + j], i + j));
            ry += hoogste + 6;
        }
        return ry + 8;
    }

    private static float TekenStat(float x, float y, float kw, Stat s, int nr)
    {
        var (code, naam, trend, nu, waarde, lijn) = (s.code, s.naam, s.trend, s.nu, s.waarde, s.lijn);
        var kleur = trend > 0 ? Stijl.Groen : trend < 0 ? Stijl.Rood : Stijl.Grijs;
        // The sparkline takes 30% of the width, clamped to 70–130: kw 374 gives 112.2, and kw 200
        // gives 70.
        var lijnbreed = Mathf.Clamp(kw * 0.30f, 70f, 130f);
        // The name gets what remains after the sparkline and 96 for the value and arrow.
        var naambreed = kw - lijnbreed - 96;
        GUI.Label(new Rect(x, y, naambreed, 20), Stijl.Afkappen(naam, Stijl.KopRegel, naambreed), Stijl.KopRegel);
        Stijl.Sparkline(new Rect(x + naambreed + 6, y + 4, lijnbreed, 14), lijn,
            new Color(kleur.r, kleur.g, kleur.b, 0.9f));
        GUI.Label(new Rect(x + kw - 84, y, 64, 22), Opmaak.Getal1(nu), Stijl.Rechts);
        var pijl = trend > 0 ? "<color=#7fa66a>▲</color>"
                 : trend < 0 ? "<color=#c8553d>▼</color>" : "";
        GUI.Label(new Rect(x + kw - 16, y + 1, 18, 20), "<size=11>" + pijl + "</size>", Stijl.Tekst);

        var uitleg = Taal.T("jij_stat_" + code);
        // A missing translation becomes empty, using the same key-equals-result test as the
        // meters.
        if (uitleg == "jij_stat_" + code) uitleg = "";
        // The base value is appended only when it is positive and differs from the rounded current
        // value: nu 12.4 with waarde 10 shows it, and waarde 12 hides it.
        if (waarde > 0 && waarde != Mathf.RoundToInt(nu))
            uitleg += (uitleg.Length > 0 ? "  " : "") + "<color=#6f685e>" + Taal.T("jij_basis", waarde) + "</color>";
        // Without any explanation, a stat row is 24 high.
        if (uitleg.Length == 0) return 24;

        var h = Stijl.Hoogte(uitleg, Stijl.Klein, kw - 20);
        GUI.Label(new Rect(x, y + 22, kw - 20, h), uitleg, Stijl.Klein);
        return 24 + h;
    }

    // ---------- aanleg ----------

    private float TekenAanleg(float ry, float w, Ik ik)
    {
        var banen = ik.loopbanen ?? System.Array.Empty<Loopbaan>();
        if (banen.Length == 0) return ry;
        Stijl.SectieKop(ref ry, w, Taal.T("aanleg").ToUpperInvariant());
        var uitleg = Taal.T("jij_aanleg_uitleg");
        var uh = Stijl.Hoogte(uitleg, Stijl.Klein, w - 24);
        GUI.Label(new Rect(12, ry, w - 24, uh), uitleg, Stijl.Klein);
        ry += uh + 8;
        var kol = Smal(w) ? 1 : 2;
        var kw = (w - 24 - (kol - 1) * 28) / kol;
        for (var i = 0; i < banen.Length; i += kol)
        {
            for (var j = 0; j < kol && i + j < banen.Length; j++)
                TekenLoopbaan(12 + j * (kw + 28), ry, kw, banen[i + j]);
            // Career rows advance a fixed 52, because TekenLoopbaan always uses the same height.
            ry += 52;
        }
        return ry + 6;
    }

    private static void TekenLoopbaan(float x, float y, float kw, Loopbaan lb)
    {
        var naam = Stijl.Afkappen(lb.naam, Stijl.KopRegel, kw - 60);
        GUI.Label(new Rect(x, y, kw - 60, 20),
                  lb.actief ? "<color=#c9a24f>" + naam + "</color>" : naam, Stijl.KopRegel);
        GUI.Label(new Rect(x + kw - 60, y, 60, 22), $"{lb.aanleg}", Stijl.Rechts);
        // Aptitude is read on a 0–100 scale; inactive careers draw the bar in gold at 45% opacity.
        Stijl.Balk(new Rect(x, y + 23, kw, 5), lb.aanleg / 100f,
                   lb.actief ? Stijl.Goud : new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.45f));
        var detail = Taal.T("jij_aanleg_stats", lb.hoofd, lb.tweede);
        // Active careers show level and ceiling; inactive ones show a success count only after at
        // least one attempt.
        if (lb.actief)
            detail += " · " + Taal.T("jij_actief", lb.vakniveau, lb.plafond);
        else if (lb.acties > 0)
            detail += " · " + Taal.T("jij_gelukt", lb.gelukt, lb.acties);
        GUI.Label(new Rect(x, y + 31, kw, 18), Stijl.Afkappen(detail, Stijl.KleinRegel, kw), Stijl.KleinRegel);
    }
    // ---------- jullie naam ----------

    private float TekenNaam(float ry, float w, Ik ik)
    {
        // The section appears when there is a local name or any city data. The city data comes
        // from the fetched response, so it can appear only after a successful request.
        var hebNaam = ik.naam != null && ik.naam.totaal > 0;
        var steden = _invloed?.naam?.steden ?? System.Array.Empty<Bekend>();
        if (!hebNaam && steden.Length == 0) return ry;
        Stijl.SectieKop(ref ry, w, Taal.T("jij_naam").ToUpperInvariant());
        var uitleg = Taal.T("naam_plek_uitleg");
        var uh = Stijl.Hoogte(uitleg, Stijl.Klein, w - 24);
        GUI.Label(new Rect(12, ry, w - 24, uh), uitleg, Stijl.Klein);
        ry += uh + 8;
        if (hebNaam)
        {
            // Without a location, the district name is empty.
            var wijk = ik.locatie?.wijk_naam ?? "";
            GUI.Label(new Rect(12, ry, w - 24, 22),
                      Taal.T("jij_naam_hier", wijk, ik.naam.totaal), Stijl.KopRegel);
            ry += 26;
        }
        if (steden.Length > 0)
        {
            GUI.Label(new Rect(12, ry, w - 24, 18),
                "<size=11><color=#9c9488>" + Taal.T("jij_sterkst").ToUpperInvariant() + "</color></size>",
                Stijl.KleinRegel);
            ry += 20;
            // In wide layouts the city bars are capped at 560.
            var balk = Smal(w) ? w - 24 : Mathf.Min(w - 24, 560f);
            // At most six cities are drawn, in the order received.
            for (var j = 0; j < Mathf.Min(steden.Length, 6); j++)
            {
                var r = steden[j];
                var naamLijn = Stijl.Afkappen(r.naam + "  ·  " + r.land, Stijl.Tekst, balk - 60);
                GUI.Label(new Rect(12, ry, balk - 60, 20), naamLijn, Stijl.Tekst);
                GUI.Label(new Rect(12 + balk - 60, ry, 60, 20), Opmaak.Getal(r.waarde), Stijl.Rechts);
                // City values are read on a 0–100 scale for the bar.
                Stijl.Balk(new Rect(12, ry + 21, balk, 4), r.waarde / 100f, Stijl.Goud);
                ry += 30;
            }
        }
        return ry + 6;
    }

    // ------------------- kort overzicht -------------------

    public static void TekenKort(Rect r, Ik ik)
    {
        // Static and independent of any window; a null ik or null meters draws nothing.
        var meters = ik?.meters;
        if (meters is null) return;
        // The labels are rebuilt only when the current language changes, so translation lookups do
        // not run every frame.
        if (_kortTaal != Taal.Huidig)
        {
            _kortTaal = Taal.Huidig;
            _kortGezond = "<size=10>" + Taal.T("jij_kort_gezondheid").ToUpperInvariant() + "</size>";
            _kortHitte = "<size=10>" + Taal.T("jij_kort_hitte").ToUpperInvariant() + "</size>";
        }
        // Health takes the top half and heat the bottom half; other meters are ignored, and
        // duplicate codes draw over each other.
        var h = r.height / 2;
        foreach (var m in meters)
        {
            if (m.code == "gezondheid")
                KortRij(new Rect(r.x, r.y, r.width, h), m, _kortGezond);
            else if (m.code == "hitte")
                KortRij(new Rect(r.x, r.y + h, r.width, h), m, _kortHitte);
        }
    }

    private static string _kortTaal;
    private static string _kortGezond, _kortHitte;

    private static void KortRij(Rect r, global::VeltaVan.Net.Meter m, string label)
    {
        // Below 110 wide the label is dropped and the bar starts at r.x; below 80 the number is
        // dropped too.
        var smal = r.width < 110;
        var metGetal = r.width >= 80;
        var balkX = r.x + (smal ? 0 : 62);
        // Bar width example: at width 100, 100 − 0 − 28 − 4 = 68; at width 200, 200 − 62 − 28 − 4
        // = 106.
        var balkW = r.width - (smal ? 0 : 62) - (metGetal ? 28 : 0) - 4;
        if (!smal)
            GUI.Label(new Rect(r.x, r.y, 62, r.height), label, Stijl.KleinRegel);
        Stijl.Balk(new Rect(balkX, r.y + r.height / 2 - 1, balkW, 4),
                   m.max > 0 ? m.waarde / m.max : 0f, MeterKleur(m));
        if (metGetal)
            GUI.Label(new Rect(r.xMax - 28, r.y, 28, r.height),
                      Opmaak.Getal(Mathf.Round(m.waarde)), Stijl.KleinRechts);
    }
}
