/*
 * Draws the family screen with Unity's immediate-mode GUI and sends its actions through an Api
 * object. Laad fetches a FamilieAntwoord from /api/familie, and every action button posts to a
 * path, then replaces the cached _data with the answer. TekenKluis and TekenBond run on each GUI
 * pass with a starting y and a width, lay their rows downward and return the y below their last
 * row, so a caller can stack them. Both begin with Klaar, which reloads once ten seconds have
 * passed since the last fetch and stops drawing while there is no data or no clan. The _bezig flag
 * allows one post at a time and disables the buttons until its answer or error arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui;

// De hele familie als scherm: niveau, kluis, bondgenoten, oorlog en tribunaal.
public sealed class Familiekluis
{
    /// <summary>
    /// Makes the GET and POST requests; each call returns an enumerator that does nothing until it
    /// is handed to _start.
    /// </summary>
    private readonly Api _api;
    /// <summary>
    /// Runs a request enumerator as a coroutine; it is supplied by the owner, because this class
    /// has no MonoBehaviour of its own.
    /// </summary>
    private readonly Func<System.Collections.IEnumerator, Coroutine> _start;
    /// <summary>
    /// Called after each successful post, so the owner can redraw; it may be null.
    /// </summary>
    public Action Vernieuwen;

    /// <summary>
    /// The last answer from the server; it is null until the first one arrives, and until then
    /// Klaar shows the loading text.
    /// </summary>
    private FamilieAntwoord _data;
    /// <summary>
    /// True from the moment a post is sent until its answer or Fout arrives; it blocks Actie, greys
    /// out every KnopRechts button and holds back the automatic reload.
    /// </summary>
    private bool _bezig;
    /// <summary>
    /// Member id chosen for a new tribunal; it starts at 0, and the drawing code replaces it with
    /// the first candidate when it matches none.
    /// </summary>
    private int _beklaagde;

    // ----- de spelers' taal -----
    public static string T(string sleutel)
    {
        // Picks the table for the current language; a missing key returns the key itself, so an
        // unknown key shows as raw text instead of throwing.
        return (Taal.Huidig == "nl" ? NlTeksten : EnTeksten)
            .TryGetValue(sleutel, out var v) ? v : sleutel;
    }

    // Met getallen erin: "familieniveau {0}".
    private static string T(string sleutel, params object[] waarden)
    {
        // Fills the placeholders, so T("niveau", 3) gives "FAMILY LEVEL 3" in English; a missing
        // key has no placeholders, so its values are dropped.
        return string.Format(T(sleutel), waarden);
    }

    // De sleutels van één taal.
    public static IEnumerable<string> Sleutels(bool nl)
    {
        // Lists the keys of one table, so the Dutch and English sets can be compared.
        return (nl ? NlTeksten : EnTeksten).Keys;
    }
    /// <summary>
    /// The last server message or error text; Klaar shows it above both screens until an answer
    /// replaces it.
    /// </summary>
    private string _melding = "";
    /// <summary>
    /// Set far in the past so that the first Klaar sees more than ten seconds elapsed and loads at
    /// once.
    /// </summary>
    private float _opgehaald = -100f;

    // Wat de speler invoert.
    private string _bedrag = "1000";
    /// <summary>
    /// The alliance tag, kept upper case and at most four characters by its text field.
    /// </summary>
    private string _tag = "";
    /// <summary>
    /// Tribunal reason, up to 120 characters; it is not cleared after it is sent.
    /// </summary>
    private string _reden = "";

    /// <summary>
    /// Only stores its dependencies; the first load comes from Laad or from the first Klaar.
    /// </summary>
    public Familiekluis(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
    {
        _api = api;
        _start = start;
    }

    public string Melding => _melding;

    /// <summary>
    /// Stamps the time before the request starts, so Klaar's ten-second wait counts from the
    /// request and a slow answer does not trigger a second fetch. It leaves _bezig alone.
    /// </summary>
    public void Laad()
    {
        _opgehaald = Time.realtimeSinceStartup;
        _start(_api.Get<FamilieAntwoord>("/api/familie", a => _data = a, Fout));
    }

    /// <summary>
    /// Error callback for both the GET and the posts: it frees the buttons again and shows the
    /// text, but keeps the old _data on screen.
    /// </summary>
    private void Fout(long code, string tekst)
    {
        _bezig = false;
        _melding = tekst;
    }

    /// <summary>
    /// Ignored while another post is pending, so a double click sends once. On success the whole
    /// answer becomes the new _data; a null answer empties _data and the screen falls back to
    /// loading until the next fetch.
    /// </summary>
    private void Actie(string pad, object body = null)
    {
        if (_bezig)
        {
            return;
        }

        _bezig = true;

        _start(_api.Post<FamilieAntwoord>(pad, body, a =>
        {
            _bezig = false;
            _data = a;
            _melding = a?.melding ?? "";
            Vernieuwen?.Invoke();
        }, Fout));
    }

    /// <summary>
    /// The field only holds digits, so parsing fails only when it is empty or too large: "" and
    /// "9999999999" both give 0.
    /// </summary>
    private int Bedrag => int.TryParse(_bedrag, out var g) ? g : 0;

    // Smal: een smal scherm of een aanraakscherm, dan komen de knoppen
    // onder de tekst in plaats van ernaast.
    private static bool Smal(float w) => w < 660f || Aanraak.Smal;

    /// <summary>
    /// Lays buttons out from right to left: it measures the text plus 6, moves rechts left by that
    /// width, draws the button there and leaves a 6-pixel gap. For example, rechts 524 and a width
    /// of 80 draw the button at 444 and leave rechts at 438. It returns true on the frame of the
    /// click, and it always sets GUI.enabled back to true.
    /// </summary>
    private bool KnopRechts(ref float rechts, float y, string tekst, bool aan = true)
    {
        var b = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 6f;
        rechts -= b;

        GUI.enabled = aan && !_bezig;
        var v = GUI.Button(new Rect(rechts, y, b, Aanraak.Tik(28f)), tekst, Stijl.KnopKlein);
        GUI.enabled = true;

        rechts -= 6f;
        return v;
    }

    /// <summary>
    /// Wraps the text to the row width, then advances ry by the label's height (at least 20) plus
    /// 4.
    /// </summary>
    private static void Regel(ref float ry, float w, string tekst, GUIStyle stijl = null)
    {
        stijl ??= Stijl.Klein;
        var h = Mathf.Max(20f, Stijl.Hoogte(tekst, stijl, w - 24f));
        GUI.Label(new Rect(12f, ry, w - 24f, h), tekst, stijl);
        ry += h + 4f;
    }

    // Familie-stats vanaf een lid: eerst "geen familie" zeggen.
    private bool Klaar(ref float ry, float w)
    {
        // A reload waits while a post is pending, because that post's answer refreshes _data
        // anyway.
        if (Time.realtimeSinceStartup - _opgehaald > 10f && !_bezig)
        {
            Laad();
        }

        if (!string.IsNullOrEmpty(_melding))
        {
            Regel(ref ry, w, "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
        }

        // When false is returned, the caller returns right away with the ry that already includes
        // these message lines.
        if (_data == null)
        {
            Regel(ref ry, w, T("laden"), Stijl.Tekst);
            return false;
        }

        if (!_data.in_clan)
        {
            Regel(ref ry, w, T("geen_clan"), Stijl.Tekst);
            return false;
        }

        return true;
    }

    public float TekenKluis(float ry, float w)
    {
        if (!Klaar(ref ry, w))
        {
            return ry;
        }

        // On a narrow screen the buttons move below the text instead of sitting beside it.
        var smal = Smal(w);

        // ----- niveau -----
        Stijl.SectieKop(ref ry, w, T("niveau", _data.niveau));

        // A volgende_xp of zero or less counts as the top level. Leading '$' signs are removed
        // from the formatted amounts, so the XP does not read as money.
        var meter = _data.volgende_xp > 0
            ? T("xp", Opmaak.Geld(_data.xp).TrimStart('$'), Opmaak.Geld(_data.volgende_xp).TrimStart('$'))
            : T("xp_max", Opmaak.Geld(_data.xp).TrimStart('$'));

        GUI.Label(new Rect(12f, ry, w - 24f, 20f), meter, Stijl.KopRegel);
        ry += 24f;

        // The cast prevents integer division: 1500 of 2000 XP fills 0.75, where int division would
        // give 0; at the top level the bar is full.
        Stijl.Balk(new Rect(12f, ry, w - 24f, 8f),
            _data.volgende_xp > 0 ? Mathf.Clamp01((float)_data.xp / _data.volgende_xp) : 1f,
            Stijl.Goud);
        ry += 14f;

        Regel(ref ry, w, T("xp_bron", _data.xp_leden, _data.xp_oorlog, _data.xp_groep, _data.leden, _data.max_leden));

        // Perks: wat het familieniveau je geeft.
        var x = 12f;

        // Chips wrap to a new row when the next one would pass w − 10, but never when it is first
        // in its row, so a chip that is too wide still gets a row to itself; its width is capped
        // at w − 24.
        foreach (var perk in _data.perks ?? Array.Empty<Perk>())
        {
            var naam = perk.actief ? perk.naam : perk.naam + " (" + T("perk_niveau", perk.niveau) + ")";
            var b = Mathf.Min(Stijl.ChipBreedte(naam) + 12f, w - 24f);

            if (x + b > w - 10f && x > 12f)
            {
                x = 12f;
                ry += 30f;
            }

            // An inactive perk is drawn greyed out and carries the family level it needs.
            GUI.enabled = perk.actief;
            GUI.Label(new Rect(x, ry, b, 26f), naam, perk.actief ? Stijl.ChipAan : Stijl.Chip);
            GUI.enabled = true;

            x += b + 6f;
        }

        ry += 36f;

        // ----- de kluis -----
        Stijl.SectieKop(ref ry, w, T("kluis"));

        GUI.Label(new Rect(12f, ry, w - 24f, 26f),
            "<color=#e3c27a>" + T("saldo", Opmaak.Geld(_data.kluis)) + "</color>",
            Stijl.Kop);
        ry += 30f;

        // Wat beschermd is, en wat je nog mag opnemen.
        Regel(ref ry, w, T("beschermd", _data.beschermd_procent,
            Opmaak.Geld(_data.beschermd), Opmaak.Geld(_data.onbeschermd)));
        Regel(ref ry, w, _data.onbeperkt ? T("ruimte_onbeperkt")
            : (_data.opnemen_ruimte > 0 ? T("ruimte", Opmaak.Geld(_data.opnemen_ruimte)) : T("ruimte_geen")));

        GUI.Label(new Rect(12f, ry + 6f, 80f, 20f), T("bedrag"), Stijl.Klein);
        var bnieuw = GUI.TextField(new Rect(92f, ry, smal ? w - 104f : 160f, Aanraak.Tik(30f)), _bedrag ?? "", 10);
        // Removes non-digits from the input on every frame, so "1.000" is stored as "1000"; the
        // field accepts at most 10 characters.
        _bedrag = new string(bnieuw.Where(char.IsDigit).ToArray());
        if (smal)
        {
            ry += Aanraak.Tik(30f) + 6f;
        }

        // In wide mode the buttons end at x 524, right of the amount field (92 to 252); Storten is
        // drawn second, so it sits left of Opnemen.
        var rechts = smal ? w - 8f : 524f;
        // Withdraw is enabled for unlimited members or for any remaining room; the amount itself
        // is not checked against the room here.
        if (KnopRechts(ref rechts, ry, T("opnemen"), _data.onbeperkt || _data.opnemen_ruimte > 0))
        {
            Actie("/api/familie/kluis/opnemen", new BedragBody { bedrag = Bedrag });
        }
        if (KnopRechts(ref rechts, ry, T("storten")))
        {
            Actie("/api/familie/kluis/storten", new BedragBody { bedrag = Bedrag });
        }

        ry += Aanraak.Tik(30f) + 12f;

        // ----- het logboek -----
        Stijl.SectieKop(ref ry, w, T("logboek"));

        var log = _data.logboek ?? Array.Empty<Log>();
        // An empty log returns early, so no spacing is added below it.
        if (log.Length == 0)
        {
            Stijl.LeegRegel(ref ry, w, T("geen_log"));
            return ry;
        }

        for (var i = 0; i < log.Length; i++)
        {
            var l = log[i];
            Stijl.RijVlak(new Rect(0f, ry, w, 26f), i);

            // The sign picks the colour and the prefix, and the amount is shown without its sign:
            // −250 is drawn as "−" followed by 250.
            var kleur = l.bedrag >= 0 ? "#7fa66a" : "#c8553d";

            GUI.Label(new Rect(12f, ry + 3f, w * 0.6f, 20f),
                l.wie + " <color=#9c9488>" + l.tekst + "</color>",
                Stijl.KleinRegel);

            GUI.Label(new Rect(w * 0.6f, ry + 3f, w * 0.4f - 12f, 20f),
                "<color=" + kleur + ">" + (l.bedrag >= 0 ? "+" : "−") + Opmaak.Geld(Math.Abs(l.bedrag)) + "</color>"
                + " · " + Opmaak.Geld(l.saldo),
                Stijl.KleinRechts);

            ry += 28f;
        }

        // Extra space below the log, which the caller uses as the next y.
        return ry + 8f;
    }

    public float TekenBond(float ry, float w)
    {
        if (!Klaar(ref ry, w))
        {
            return ry;
        }

        var smal = Smal(w);

        // ----- de gesloten allianties -----
        Stijl.SectieKop(ref ry, w, T("allianties"));

        var allianties = _data.allianties ?? Array.Empty<Bond>();
        if (allianties.Length == 0)
        {
            Stijl.LeegRegel(ref ry, w, T("geen_allianties"));
        }

        for (var i = 0; i < allianties.Length; i++)
        {
            var bond = allianties[i];

            // Naam en status links; de knoppen rechts als ze passen, anders
            // erónder — er zijn er tot vier per alliantie.
            var h = smal ? 26f + Aanraak.Tik(28f) + 8f : 36f;
            Stijl.RijVlak(new Rect(0f, ry, w, h), i);

            GUI.Label(new Rect(12f, ry + 6f, smal ? w - 24f : w * 0.50f, 22f),
                bond.naam + "  " + "<size=12><color=#c9a24f>" + bond.status_tekst + "</color> " + bond.nog + "</size>",
                Stijl.KopRegel);

            // Every button that is shown moves rij further left, so up to four buttons share a
            // single line.
            var rij = w - 8f;
            var onderaan = smal ? ry + 28f : ry + 4f;

            // The && makes sure a button is only drawn, and clickable, when the server allows that
            // action.
            if (bond.kan_aannemen && KnopRechts(ref rij, onderaan, T("aannemen")))
            {
                Actie($"/api/familie/allianties/{bond.id}/aannemen");
            }

            if (bond.kan_weigeren && KnopRechts(ref rij, onderaan, T("weigeren")))
            {
                Actie($"/api/familie/allianties/{bond.id}/weigeren");
            }

            if (bond.kan_opzeggen && KnopRechts(ref rij, onderaan, T("opzeggen")))
            {
                Actie($"/api/familie/allianties/{bond.id}/opzeggen");
            }

            // Reinforcing uses the amount typed in the vault field, so that field is shared with
            // depositing and withdrawing, and the label shows the amount.
            if (bond.kan_versterken && KnopRechts(ref rij, onderaan, T("versterken") + " " + Opmaak.Geld(Bedrag)))
            {
                Actie($"/api/familie/versterking/{bond.clan_id}", new BedragBody { bedrag = Bedrag });
            }

            ry += h + 4f;
        }

        // Een nieuw bondgenootschap voorstellen, op de tag.
        if (_data.kan_alliantie)
        {
            GUI.Label(new Rect(12f, ry + 6f, 60f, 20f), T("tag"), Stijl.Klein);
            // Upper-cased on every frame and capped at four characters, then appended as it is to
            // the proposal path.
            _tag = GUI.TextField(new Rect(70f, ry, 90f, Aanraak.Tik(30f)), _tag ?? "", 4).ToUpperInvariant();

            // KnopRechts subtracts the text width plus 6, so the button's left edge ends up at
            // 178, just right of the tag field, which ends at 160.
            var rij = 12f + 160f + 12f
                + Stijl.KnopKlein.CalcSize(new GUIContent(T("voorstellen"))).x;

            if (KnopRechts(ref rij, ry, T("voorstellen"), !string.IsNullOrEmpty(_tag)))
            {
                Actie("/api/familie/allianties/" + _tag);
            }

            ry += Aanraak.Tik(30f) + 10f;
        }
        else
        {
            Regel(ref ry, w, "<color=#9c9488>" + T("alliantie_slot", _data.alliantie_niveau) + "</color>");
        }

        // This heading only appears when the server sends at least one line.
        var info = _data.bondgenoot_info ?? Array.Empty<string>();
        if (info.Length > 0)
        {
            Stijl.SectieKop(ref ry, w, T("info"));
            foreach (var regel in info)
            {
                Regel(ref ry, w, regel);
            }
        }

        // ----- oorlog: wat de kluis plunderen oplevert -----
        Stijl.SectieKop(ref ry, w, T("oorlog"));

        var oorlogen = _data.oorlogen ?? Array.Empty<Strijd>();
        if (oorlogen.Length == 0)
        {
            Stijl.LeegRegel(ref ry, w, T("geen_oorlog"));
        }

        foreach (var strijd in oorlogen)
        {
            GUI.Label(new Rect(12f, ry + 6f, w * 0.55f, 22f), strijd.tegen, Stijl.KopRegel);

            var rij = w - 8f;
            // The raid button shows the cost from the answer and is disabled only while a post is
            // pending.
            if (KnopRechts(ref rij, ry + 2f, T("overvallen", Opmaak.Geld(strijd.kosten))))
            {
                Actie($"/api/familie/kluis/overval/{strijd.id}");
            }

            ry += Aanraak.Tik(28f) + 8f;
        }

        // ----- het tribunaal -----
        Stijl.SectieKop(ref ry, w, T("tribunaal"));

        var zaken = _data.tribunalen ?? Array.Empty<Trib>();
        if (zaken.Length == 0)
        {
            Stijl.LeegRegel(ref ry, w, T("geen_tribunaal"));
        }

        for (var i = 0; i < zaken.Length; i++)
        {
            var trib = zaken[i];
            // On narrow screens, rows where you may vote get extra height, so the vote buttons fit
            // under the two text lines.
            var hz = 46f + (smal && trib.kan_stemmen ? Aanraak.Tik(28f) + 6f : 0f);
            Stijl.RijVlak(new Rect(0f, ry, w, hz), i);

            var koptekst = trib.beklaagde + "  " + "<size=12><color=#c9a24f>" + trib.uitspraak_tekst + "</color> " + trib.nog + "</size>";

            GUI.Label(new Rect(12f, ry + 3f, smal ? w - 24f : w * 0.55f, 22f), koptekst, Stijl.KopRegel);

            // Your own vote goes through T, so a value such as "schuldig" shows as a translated
            // label; an unknown value is shown raw.
            var stemmen = T("stemmen", trib.schuldig, trib.onschuldig)
                + (string.IsNullOrEmpty(trib.mijn_stem) ? "" : " · " + T("jouw_stem", T(trib.mijn_stem)))
                + (string.IsNullOrEmpty(trib.reden) ? "" : " · " + trib.reden);

            GUI.Label(new Rect(12f, ry + 24f, smal ? w - 24f : w * 0.55f, 18f),
                stemmen, Stijl.KleinRegel);

            if (trib.kan_stemmen)
            {
                var rijz = w - 8f;
                var onderaanz = smal ? ry + 46f : ry + 8f;
                if (KnopRechts(ref rijz, onderaanz, T("onschuldig")))
                {
                    Actie($"/api/familie/tribunaal/{trib.id}/stem/onschuldig");
                }

                if (KnopRechts(ref rijz, onderaanz, T("schuldig")))
                {
                    Actie($"/api/familie/tribunaal/{trib.id}/stem/schuldig");
                }
            }

            ry += hz + 4f;
        }

        // Een zaak openen: wie, en waarom.
        if (_data.kan_tribunaal)
        {
            // Holds the whole member list. You yourself and anyone with the role "baas" are
            // filtered out of the candidates.
            var baas = _data.leden_lijst ?? Array.Empty<Lid>();
            var beklaagden = baas.Where(l => !l.ik && l.rol != "baas").ToArray();

            if (beklaagden.Length > 0)
            {
                // Keeps the selection valid: when the chosen member has left, or nobody has been
                // chosen yet (0), the first candidate is taken.
                if (!beklaagden.Any(l => l.id == _beklaagde))
                {
                    _beklaagde = beklaagden[0].id;
                }

                var rij = 12f;
                foreach (var lid in beklaagden)
                {
                    var b = Stijl.ChipBreedte(lid.naam) + 16f;
                    // Wraps the member chips the same way as the perks, but with touch-sized row
                    // heights.
                    if (rij + b > w - 10f && rij > 12f)
                    {
                        rij = 12f;
                        ry += Aanraak.Tik(26f) + 4f;
                    }

                    // A click only changes the selection; nothing is sent until the tribunal
                    // button is pressed.
                    if (Stijl.ChipKnop(new Rect(rij, ry, b, Aanraak.Tik(26f)), lid.naam, _beklaagde == lid.id))
                    {
                        _beklaagde = lid.id;
                    }

                    rij += b + 6f;
                }

                ry += Aanraak.Tik(26f) + 8f;

                GUI.Label(new Rect(12f, ry + 6f, 70f, 20f), T("reden"), Stijl.Klein);
                _reden = GUI.TextField(new Rect(84f, ry, Mathf.Min(320f, w - 100f), Aanraak.Tik(30f)), _reden ?? "", 120);

                ry += Aanraak.Tik(30f) + 6f;

                // The width added here is the same width KnopRechts subtracts, so the button lines
                // up at x 12.
                var rijt = 12f + Stijl.KnopKlein.CalcSize(new GUIContent(T("voor_tribunaal"))).x + 6f;
                if (KnopRechts(ref rijt, ry, T("voor_tribunaal")))
                {
                    // Posts the selected id with the reason (empty if none was typed) as body.
                    Actie($"/api/familie/tribunaal/{_beklaagde}", new RedenBody { reden = _reden ?? "" });
                }

                ry += Aanraak.Tik(28f) + 8f;
            }
        }
        else
        {
            Regel(ref ry, w, "<color=#9c9488>" + T("tribunaal_slot", _data.tribunaal_niveau) + "</color>");
        }

        return ry + 8f;
    }

    // ----- de teksten -----
    private static readonly Dictionary<string, string> NlTeksten = new()
    {
        ["tab_opdrachten"] = "Opdrachten", ["tab_kluis"] = "Kluis en niveau", ["tab_bond"] = "Bondgenoten",
        ["laden"] = "Laden ...",
        ["geen_clan"] = "Je zit niet in een familie. Richt een clan op of word uitgenodigd (Vrienden en clan).",
        ["niveau"] = "FAMILIENIVEAU {0}", ["xp"] = "{0} / {1} familie-XP", ["xp_max"] = "{0} familie-XP (hoogste niveau)",
        ["xp_bron"] = "Leden {0} · oorlogen {1} · samen klussen {2} · leden {3}/{4}", ["perk_niveau"] = "niv. {0}",
        ["kluis"] = "DE KLUIS", ["saldo"] = "{0} in de kluis",
        ["beschermd"] = "Beschermd {0}% ({1}): kan bij een overval of inval nooit weg. Onbeschermd: {2}.",
        ["ruimte_onbeperkt"] = "Jij mag onbeperkt opnemen (Don).", ["ruimte"] = "Jij mag vandaag nog {0} opnemen.", ["ruimte_geen"] = "Jij stort, maar neemt niets op (soldaat).",
        ["bedrag"] = "Bedrag", ["storten"] = "Storten", ["opnemen"] = "Opnemen",
        ["logboek"] = "LOGBOEK (iedereen ziet het)", ["geen_log"] = "Nog niets in of uit.",
        ["allianties"] = "BONDGENOTEN", ["geen_allianties"] = "Geen bondgenoten.",
        ["alliantie_slot"] = "Allianties vanaf familieniveau {0}.", ["tag"] = "Tag", ["voorstellen"] = "Voorstellen",
        ["aannemen"] = "Aannemen", ["weigeren"] = "Weigeren", ["opzeggen"] = "Opzeggen (48 uur)", ["versterken"] = "Versterking",
        ["info"] = "WAT BONDGENOTEN WETEN",
        ["oorlog"] = "OORLOG: DE KLUIS VAN DE VIJAND", ["overvallen"] = "Overvallen ({0})", ["geen_oorlog"] = "Geen lopende oorlogen.",
        ["tribunaal"] = "TRIBUNAAL", ["tribunaal_slot"] = "Tribunalen vanaf familieniveau {0}.", ["geen_tribunaal"] = "Geen tribunalen.",
        ["schuldig"] = "Schuldig", ["onschuldig"] = "Onschuldig", ["stemmen"] = "schuldig {0} · onschuldig {1}",
        ["jouw_stem"] = "jouw stem: {0}", ["voor_tribunaal"] = "Voor het tribunaal", ["reden"] = "Reden",
    };

    /// <summary>
    /// Has the same keys as the Dutch table; with indexer initializers a repeated key silently
    /// overwrites the earlier one.
    /// </summary>
    private static readonly Dictionary<string, string> EnTeksten = new()
    {
        ["tab_opdrachten"] = "Orders", ["tab_kluis"] = "Vault and level", ["tab_bond"] = "Allies",
        ["laden"] = "Loading ...",
        ["geen_clan"] = "You're not in a family. Found a clan or get invited (Friends and clan).",
        ["niveau"] = "FAMILY LEVEL {0}", ["xp"] = "{0} / {1} family XP", ["xp_max"] = "{0} family XP (top level)",
        ["xp_bron"] = "Members {0} · wars {1} · crew jobs {2} · members {3}/{4}", ["perk_niveau"] = "lvl {0}",
        ["kluis"] = "THE VAULT", ["saldo"] = "{0} in the vault",
        ["beschermd"] = "Protected {0}% ({1}): can never be taken in a raid. Unprotected: {2}.",
        ["ruimte_onbeperkt"] = "You may withdraw without limit (Don).", ["ruimte"] = "You may withdraw {0} more today.", ["ruimte_geen"] = "You deposit, but take nothing out (soldier).",
        ["bedrag"] = "Amount", ["storten"] = "Deposit", ["opnemen"] = "Withdraw",
        ["logboek"] = "LOG (everyone sees it)", ["geen_log"] = "Nothing in or out yet.",
        ["allianties"] = "ALLIES", ["geen_allianties"] = "No allies.",
        ["alliantie_slot"] = "Alliances from family level {0}.", ["tag"] = "Tag", ["voorstellen"] = "Propose",
        ["aannemen"] = "Accept", ["weigeren"] = "Decline", ["opzeggen"] = "Cancel (48 hours)", ["versterken"] = "Reinforce",
        ["info"] = "WHAT ALLIES KNOW",
        ["oorlog"] = "WAR: THE ENEMY'S VAULT", ["overvallen"] = "Raid ({0})", ["geen_oorlog"] = "No wars running.",
        ["tribunaal"] = "TRIBUNAL", ["tribunaal_slot"] = "Tribunals from family level {0}.", ["geen_tribunaal"] = "No tribunals.",
        ["schuldig"] = "Guilty", ["onschuldig"] = "Not guilty", ["stemmen"] = "guilty {0} · not guilty {1}",
        ["jouw_stem"] = "your vote: {0}", ["voor_tribunaal"] = "Before the tribunal", ["reden"] = "Reason",
    };

    [Serializable]
    public class Perk
    {
        public string id;
        public string naam;
        public int niveau;
        public bool actief;
    }

    [Serializable]
    public class Log
    {
        public float tijd;
        public string wie, soort, tekst;
        /// <summary>
        /// A negative bedrag is money taken out of the vault; saldo is the balance shown after that
        /// entry.
        /// </summary>
        public int bedrag, saldo;
    }

    [Serializable]
    public class Bond
    {
        /// <summary>
        /// id goes into the alliance action paths, while clan_id goes into the reinforcement path.
        /// </summary>
        public int id, clan_id;
        public string naam, status, status_tekst, nog;
        public bool kan_aannemen, kan_weigeren, kan_opzeggen, kan_versterken;
    }

    [Serializable]
    public class Trib
    {
        public int id;
        public string beklaagde, reden, nog;
        public int schuldig, onschuldig;
        public string mijn_stem;
        /// <summary>
        /// Decides whether the vote buttons are drawn; the counts and mijn_stem are only displayed.
        /// </summary>
        public bool kan_stemmen;
        public string uitspraak, uitspraak_tekst;
    }

    [Serializable]
    public class Lid
    {
        public int id;
        public string naam, rol;
        /// <summary>
        /// The member who is yourself is excluded from the tribunal candidates.
        /// </summary>
        public bool ik;
    }

    [Serializable]
    public class Strijd
    {
        public int id;
        public string tegen;
        /// <summary>
        /// The cost of a raid, shown on its button.
        /// </summary>
        public int kosten;
    }

    [Serializable]
    public class FamilieAntwoord
    {
        public bool in_clan;
        public string clan_naam, tag, mijn_rol;

        public int niveau, xp, volgende_xp, xp_leden, xp_oorlog, xp_groep;
        public Perk[] perks;
        public int max_leden, leden;

        public int kluis, beschermd_procent, beschermd, onbeschermd;
        public int opnemen_ruimte;
        public bool onbeperkt;
        public int storten_min;
        public Log[] logboek;

        public Bond[] allianties;
        public string[] bondgenoot_info;
        public int alliantie_niveau;
        public bool kan_alliantie;

        public Trib[] tribunalen;
        public int tribunaal_niveau;
        public bool kan_tribunaal;
        public Lid[] leden_lijst;

        public Strijd[] oorlogen;

        public bool verrader;
        public string melding;
    }

    [Serializable]
    private class BedragBody
    {
        public int bedrag;
    }

    [Serializable]
    private class RedenBody
    {
        /// <summary>
        /// Body of a new tribunal case, carrying the reason text.
        /// </summary>
        public string reden;
    }
}
