/*
 * Draws an in-game window for heavy work with Unity's immediate-mode GUI, filled from an Antwoord
 * that the server returns for /api/zwaar. Wissel opens the window and starts a GET through the
 * injected coroutine starter, and Ontvang stores the reply in _a. Every button goes through Doe,
 * which posts to an action path, replaces _a with the server's new Antwoord and then calls
 * Vernieuwen. The _bezig flag is shared by these steps: Doe sets it, Ontvang or Fout clears it,
 * and KnopRij reads it to grey out all buttons while a post is in flight. Teken must run on each
 * GUI pass; it stacks the sections by passing a running y through the Teken helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Ui {
  // ============================================================
  // Het scherm voor zwaar werk: eisen aan jou, ontvoeringen, intimidatie in de wijk en
  // doelwitten verkennen. Wat kan en wat het kost, bepaalt de server.
  // ============================================================
  public sealed class Zwaarscherm {
    /// <summary>
    /// Looks the key up in the table for the current language; a missing key returns the key
    /// itself, so a typo shows up as raw text instead of throwing.
    /// </summary>
    private static string T(string sleutel) =>
      (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out var t) ? t : sleutel;
    /// <summary>
    /// Fills the {n} placeholders by position; for example T("inval", 4, 12) in English gives
    /// "Chance of a raid per 4 hours: 12%". Fewer arguments than placeholders makes string.Format
    /// throw.
    /// </summary>
    private static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);
    /// <summary>
    /// Returns the keys of the Dutch table when nl is true, otherwise those of the English one.
    /// </summary>
    public static IEnumerable<string> Sleutels(bool nl) => (nl ? NlTeksten : EnTeksten).Keys;
    /// <summary>
    /// Both tables need the same keys with the same placeholders in the same order, because T falls
    /// back to the raw key and the arguments are matched by index.
    /// </summary>
    private static readonly Dictionary<string, string> NlTeksten = new() {
      ["titel"] = "ZWAAR WERK",
      ["laden"] = "Laden ...",
      ["dicht"] = "Dit werk is pas voor een {0}. Tot die tijd houd je het bij klussen.",
      ["motto"] = "Luid levert op. Maar iedereen kijkt, ook de politie.",
      ["eisen"] = "EISEN AAN JOU",
      ["eis_regel"] = "{0} bij je {1}: ze willen {2} · nog {3} uur",
      ["eis_uitleg"] = "Betalen geeft rust. Niet betalen kan; zet dan spierballen bij je pand en zoek in Sporen wie het is.",
      ["betalen"] = "Betalen",
      ["weigeren"] = "Niet betalen",
      ["ontvoeringen"] = "ONTVOERINGEN",
      ["losgeld_regel"] = "Losgeld {0} · jouw deel {1}%",
      ["inval"] = "Kans op een inval per {0} uur: {1}%",
      ["losgeld_over"] = "Losgeld kan over {0} uur.",
      ["eis_loopt"] = "De eis loopt nog {0} uur.",
      ["door"] = "Door {0}",
      ["losgeld"] = "Losgeld eisen",
      ["vrijlaten"] = "Vrijlaten",
      ["verhoor"] = "Zwaar verhoor",
      ["verhoor_uitleg"] = "Buiten beeld. Levert iets op, kost respect en blijft aan je kleven.",
      ["betaal_losgeld"] = "Betalen ({0})",
      ["tip"] = "Politie tippen",
      ["intimidatie"] = "INTIMIDATIE IN DEZE WIJK",
      ["intimidatie_uitleg"] = "Van een bezoekje tot een granaat aan de voordeur, 's nachts bij een leeg pand. Elke stap pas na de vorige. Een zaak betaalt of verkoopt goedkoper; een rivaal krijgt een eis.",
      ["geen_doelen"] = "Hier is niets van een ander om onder druk te zetten.",
      ["laatst"] = "laatst: {0}",
      ["stap_knop"] = "{0} · {1}",
      ["stap_knop_kans"] = "{0} · {1} · {2}%",
      ["ontvoeren"] = "ONTVOEREN",
      ["ontvoeren_uitleg"] = "Kies een doelwit en verken het. Daarna zet je het op via Samen › Iemand ontvoeren, met minstens één maat en een pand hier om hem vast te houden. Nooit een burger.",
      ["verkend"] = "Verkend: {0} · losgeld rond {1} · nog {2} uur. Start via Samen.",
      ["verken_regel"] = "{0} · {1} · losgeld rond {2}",
      ["verkennen"] = "Verkennen ({0})",
      ["bloed"] = "Bloed aan je handen: {0}",
    };
    private static readonly Dictionary<string, string> EnTeksten = new() {
      ["titel"] = "HEAVY WORK",
      ["laden"] = "Loading ...",
      ["dicht"] = "This work is only for a {0}. Until then, stick to jobs.",
      ["motto"] = "Loud pays. But everyone watches, the police too.",
      ["eisen"] = "DEMANDS ON YOU",
      ["eis_regel"] = "{0} at your {1}: they want {2} · {3} hours left",
      ["eis_uitleg"] = "Paying buys peace. Not paying is possible; then put muscle at your property and find out who it is in Traces.",
      ["betalen"] = "Pay",
      ["weigeren"] = "Don't pay",
      ["ontvoeringen"] = "KIDNAPPINGS",
      ["losgeld_regel"] = "Ransom {0} · your share {1}%",
      ["inval"] = "Chance of a raid per {0} hours: {1}%",
      ["losgeld_over"] = "Ransom possible in {0} hours.",
      ["eis_loopt"] = "The demand runs for {0} more hours.",
      ["door"] = "By {0}",
      ["losgeld"] = "Demand ransom",
      ["vrijlaten"] = "Release",
      ["verhoor"] = "Hard interrogation",
      ["verhoor_uitleg"] = "Off-screen. It pays off, costs respect and sticks to you.",
      ["betaal_losgeld"] = "Pay ({0})",
      ["tip"] = "Tip off the police",
      ["intimidatie"] = "INTIMIDATION IN THIS NEIGHBOURHOOD",
      ["intimidatie_uitleg"] = "From a little visit to a grenade at the front door, at night at an empty building. Each step only after the one before. A business pays or sells cheaper; a rival gets a demand.",
      ["geen_doelen"] = "Nothing here belongs to someone you can lean on.",
      ["laatst"] = "last: {0}",
      ["stap_knop"] = "{0} · {1}",
      ["stap_knop_kans"] = "{0} · {1} · {2}%",
      ["ontvoeren"] = "KIDNAP",
      ["ontvoeren_uitleg"] = "Pick a target and scout it. Then set it up through Together › Kidnap someone, with at least one partner and a property here to hold him. Never a civilian.",
      ["verkend"] = "Scouted: {0} · ransom around {1} · {2} hours left. Start through Together.",
      ["verken_regel"] = "{0} · {1} · ransom around {2}",
      ["verkennen"] = "Scout ({0})",
      ["bloed"] = "Blood on your hands: {0}",
    };
    /// <summary>
    /// One intimidation step on a target: a negative kans hides the percentage in StapLabel, kan
    /// false disables the button and reden then holds the explanation, and open decides whether the
    /// step is listed at all.
    /// </summary>
    [Serializable]
    public class Stap {
      public string id;
      public string naam;
      public long prijs;
      public int kans;
      public bool kan;
      public string reden;
      public bool open;
    }
    [Serializable]
    public class Doel {
      public string doel;
      public string naam;
      public string eigenaar;
      public bool speler;
      public string laatste;
      public Stap[] stappen;
    }
    [Serializable]
    public class Eis {
      public int id;
      public string pand;
      public string stap;
      public long bedrag;
      public int uur;
    }
    [Serializable]
    public class Verkendoel {
      public string soort;
      public string id;
      public string naam;
      public string wie;
      public long losgeld;
    }
    [Serializable]
    public class Verkend {
      public string soort;
      public string id;
      public string naam;
      public long losgeld;
      public int uur;
    }
    [Serializable]
    public class Ontvoering {
      public int id;
      public string naam;
      public string soort;
      public string soort_naam;
      public string status;
      public string status_tekst;
      public string wanneer;
      public long losgeld;
      public int aandeel;
      public bool ik_leider;
      public bool ik_eigenaar;
      public string leider;
      public bool kan_losgeld;
      public int losgeld_uur;
      public int eis_uur;
      public bool kan_vrijlaten;
      public bool kan_verhoor;
      public bool kan_betalen;
      public bool kan_tip;
      public int inval;
    }
    [Serializable]
    public class Antwoord {
      public long geld;
      public int rank_nr;
      public int rank_nodig;
      public bool open;
      public string rank_naam;
      public Doel[] doelen;
      public Eis[] eisen;
      public Verkendoel[] verkennen;
      public long verkenprijs;
      public Verkend verkend;
      public Ontvoering[] ontvoeringen;
      public int bloed;
      public float ronde_uur;
      public string melding;
    }
    /// <summary>
    /// Request bodies for the intimidation and scouting posts.
    /// </summary>
    [Serializable]
    class IntimidatieBody { public string doel; public string stap; }
    [Serializable]
    class VerkenBody { public string soort; public string doel; }

    public bool Open { get; private set; }
    private readonly Net.Api _api;
    /// <summary>
    /// Starts the request coroutines; it comes from the owner because this class does not derive
    /// from MonoBehaviour.
    /// </summary>
    private readonly Func<IEnumerator, Coroutine> _start;
    /// <summary>
    /// Invoked after each successful post, not after the initial load.
    /// </summary>
    public Action Vernieuwen;
    /// <summary>
    /// Null until the first reply arrives; Teken shows the loading text meanwhile.
    /// </summary>
    private Antwoord _a;
    private bool _bezig;
    private string _melding = "";
    private Vector2 _scroll;
    /// <summary>
    /// Content height measured on the previous frame, starting at 600 before the first layout.
    /// </summary>
    private float _inhoudHoogte = 600;

    public Zwaarscherm(Net.Api api, Func<IEnumerator, Coroutine> start) {
      _api = api;
      _start = start;
    }

    /// <summary>
    /// Every opening reloads; closing keeps _a, so the old data is shown until the new reply
    /// arrives.
    /// </summary>
    public void Wissel() {
      Open = !Open;
      if (Open) Laad();
    }

    public void Sluit() => Open = false;
    /// <summary>
    /// True when something waits on the player: any demand, or a kidnapping where ransom can be
    /// demanded or paid. False before the first load.
    /// </summary>
    public bool Wacht => _a != null && ((_a.eisen is { Length: > 0 }) || Actie());

    private bool Actie() {
      foreach (var o in _a.ontvoeringen ?? Array.Empty<Ontvoering>())
        if (o.kan_losgeld || o.kan_betalen) return true;
      return false;
    }

    private void Laad() => _start(_api.Get<Antwoord>("/api/zwaar", Ontvang, Fout));

    /// <summary>
    /// An empty melding leaves the previous message in place; Doe clears it before posting, so
    /// after an action only a new message shows.
    /// </summary>
    private void Ontvang(Antwoord a) {
      _a = a;
      _bezig = false;
      if (!string.IsNullOrEmpty(a.melding)) _melding = a.melding;
    }

    /// <summary>
    /// On failure _a stays as it was, the busy flag is cleared so buttons work again, and the error
    /// text becomes the message.
    /// </summary>
    private void Fout(long code, string tekst) {
      _bezig = false;
      _melding = tekst;
    }

    /// <summary>
    /// A click while a request runs is ignored, so a double click sends only one post.
    /// </summary>
    private void Doe(string pad, object body = null) {
      if (_bezig) return;
      _bezig = true;
      _melding = "";
      _start(_api.Post<Antwoord>(pad, body, a => { Ontvang(a); Vernieuwen?.Invoke(); }, Fout));
    }

    public void Teken(float breedte) {
      if (!Open) return;
      Stijl.Laad();
      // The header shows the player's money once loaded; dicht reports a click on the close
      // control.
      var venster = Stijl.Venster(breedte, 900, T("titel"), out var dicht, _a != null ? Opmaak.Geld(_a.geld) : "");
      if (dicht) { Open = false; return; }
      // Leaves 52 pixels below the window top for the title bar.
      var ry = venster.y + 52;

      if (!string.IsNullOrEmpty(_melding)) {
        var h = Stijl.Hoogte(_melding, Stijl.Tekst, venster.width - 40);
        GUI.Label(new Rect(venster.x + 20, ry, venster.width - 40, h), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
        ry += h + 6;
      }
      if (_a == null) {
        GUI.Label(new Rect(venster.x + 20, ry, venster.width - 40, 22), T("laden"), Stijl.Tekst);
        return;
      }
      var zicht = new Rect(venster.x + 10, ry, venster.width - 20, venster.yMax - ry - 10);
      // The content is at least as tall as the view and 18 narrower to leave room for the
      // scrollbar.
      var inhoud = new Rect(0, 0, zicht.width - 18, Mathf.Max(_inhoudHoogte, zicht.height - 4));
      _scroll = Aanraak.BeginScrollView(zicht, _scroll, inhoud, false, false);
      float w = inhoud.width;
      float y = 0;
      y = Alinea(y, w, "<color=#9c9488>" + T("motto") + "</color>", Stijl.Klein);
      if (_a.bloed > 0) y = Alinea(y, w, "<color=#c8553d>" + T("bloed", _a.bloed) + "</color>", Stijl.Klein);
      y = TekenEisen(y, w);
      y = TekenOntvoeringen(y, w);
      // Demands and kidnappings are drawn even when the work is locked; only intimidation and
      // kidnapping new targets depend on open.
      if (!_a.open)
        y = Alinea(y, w, T("dicht", _a.rank_naam), Stijl.Tekst);
      else {
        y = TekenIntimidatie(y, w);
        y = TekenOntvoeren(y, w);
      }
      GUI.EndScrollView();
      // The measured height sets the scroll range on the next frame, so growth shows one frame
      // late.
      _inhoudHoogte = y + 10;
    }

    // Ontvoeren: het verkende doelwit, de doelwitten om te verkennen, en het begin via Samen.
    private float TekenOntvoeren(float ry, float w) {
      Stijl.SectieKop(ref ry, w, T("ontvoeren"));
      ry = Alinea(ry, w, T("ontvoeren_uitleg"), Stijl.Klein);
      if (_a.verkend != null && !string.IsNullOrEmpty(_a.verkend.naam))
        ry = Alinea(ry, w, "<color=#c9a24f>" + T("verkend", _a.verkend.naam, Opmaak.Geld(_a.verkend.losgeld), _a.verkend.uur) + "</color>", Stijl.Tekst);
      // Row index for Stijl.RijVlak, counted separately per section.
      int regel = 0;
      foreach (var d in _a.verkennen ?? Array.Empty<Verkendoel>()) {
        // Built per target so each button posts its own soort and id.
        var body = new VerkenBody { soort = d.soort, doel = d.id };
        var start = ry;
        ry = Alinea(ry + 4, w, T("verken_regel", d.naam, d.wie, Opmaak.Geld(d.losgeld)), Stijl.Tekst);
        float rx = 12;
        // Enabled only when the player's money covers verkenprijs.
        ry = KnopRij(ry, w, ref rx, T("verkennen", Opmaak.Geld(_a.verkenprijs)), _a.geld >= _a.verkenprijs, () => Doe("/api/zwaar/verkennen", body));
        // Moves past the button row, which is 32 high, plus a gap.
        ry += 40;
        // The row background spans from the row start to just above the next row.
        Stijl.RijVlak(new Rect(0, start, w, ry - start - 2), regel++);
      }
      return ry + 4;
    }

    // De eisen aan jou: betalen of niet betalen.
    private float TekenEisen(float ry, float w) {
      if (_a.eisen == null || _a.eisen.Length == 0) return ry;
      Stijl.SectieKop(ref ry, w, T("eisen"));
      ry = Alinea(ry, w, T("eis_uitleg"), Stijl.Klein);
      int regel = 0;
      foreach (var q in _a.eisen) {
        // The lambdas capture id, so each button posts for its own demand.
        var id = q.id;
        var start = ry;
        ry = Alinea(ry + 4, w, T("eis_regel", q.stap, q.pand, Opmaak.Geld(q.bedrag), q.uur), Stijl.Tekst);
        float x = 12;
        // Both buttons are always enabled and only greyed while a post runs.
        ry = KnopRij(ry, w, ref x, T("betalen"), true, () => Doe($"/api/zwaar/eis/{id}/betalen"));
        ry = KnopRij(ry, w, ref x, T("weigeren"), true, () => Doe($"/api/zwaar/eis/{id}/weigeren"));
        ry += 40;
        Stijl.RijVlak(new Rect(0, start, w, ry - start - 2), regel++);
      }
      return ry + 4;
    }

    // De ontvoeringen: als leider losgeld, vrijlaten of verhoor; als eigenaar betalen of de politie tippen.
    private float TekenOntvoeringen(float ry, float w) {
      if (_a.ontvoeringen == null || _a.ontvoeringen.Length == 0) return ry;
      Stijl.SectieKop(ref ry, w, T("ontvoeringen"));
      int regel = 0;
      foreach (var o in _a.ontvoeringen) {
        var id = o.id;
        var start = ry;
        ry += 4;
        GUI.Label(new Rect(12, ry, w - 24, 22), o.naam + "  <color=#9c9488>" + o.soort_naam + " · " + o.status_tekst + " · " + o.wanneer + "</color>", Stijl.KopRegel);
        ry += 24;
        var delen = new List<string>();
        // The owner does not see the share; with losgeld 5000 and aandeel 30 others read "Ransom"
        // plus the formatted 5000 and "your share 30%".
        if (o.losgeld > 0 && !o.ik_eigenaar) delen.Add(T("losgeld_regel", Opmaak.Geld(o.losgeld), o.aandeel));
        if (!string.IsNullOrEmpty(o.leider) && !o.ik_leider) delen.Add(T("door", o.leider));
        // ronde_uur comes from the reply, so the raid chance is per server round.
        if (o.inval > 0) delen.Add(T("inval", _a.ronde_uur, o.inval));
        if (o.losgeld_uur > 0) delen.Add(T("losgeld_over", o.losgeld_uur));
        if (o.eis_uur > 0) delen.Add(T("eis_loopt", o.eis_uur));
        if (delen.Count > 0) ry = Alinea(ry, w, string.Join(" · ", delen), Stijl.Klein);

        float x = 12;
        bool iets = false;
        // The leader and owner sets share x, so if both apply their buttons wrap on the same rows.
        if (o.ik_leider && o.status == "vast") {
          ry = KnopRij(ry, w, ref x, T("losgeld"), o.kan_losgeld, () => Doe($"/api/zwaar/ontvoering/{id}/losgeld"));
          ry = KnopRij(ry, w, ref x, T("vrijlaten"), o.kan_vrijlaten, () => Doe($"/api/zwaar/ontvoering/{id}/vrijlaten"));
          ry = KnopRij(ry, w, ref x, T("verhoor"), o.kan_verhoor, () => Doe($"/api/zwaar/ontvoering/{id}/verhoor"));
          iets = true;
        }
        if (o.ik_eigenaar && o.status == "vast") {
          ry = KnopRij(ry, w, ref x, T("betaal_losgeld", Opmaak.Geld(o.losgeld)), o.kan_betalen, () => Doe($"/api/zwaar/ontvoering/{id}/betalen"));
          ry = KnopRij(ry, w, ref x, T("tip"), o.kan_tip, () => Doe($"/api/zwaar/ontvoering/{id}/tip"));
          iets = true;
        }
        // Adds button height only when a button row was drawn.
        if (iets) ry += 40;
        // The interrogation note follows kan_verhoor alone, independent of role or status.
        if (o.kan_verhoor) ry = Alinea(ry, w, "<color=#9c9488>" + T("verhoor_uitleg") + "</color>", Stijl.Klein);
        Stijl.RijVlak(new Rect(0, start, w, ry - start - 2), regel++);
      }
      return ry + 4;
    }

    private float TekenIntimidatie(float ry, float w) {
      Stijl.SectieKop(ref ry, w, T("intimidatie"));
      ry = Alinea(ry, w, T("intimidatie_uitleg"), Stijl.Klein);
      if (_a.doelen == null || _a.doelen.Length == 0) return Alinea(ry, w, T("geen_doelen"), Stijl.Tekst);
      int regel = 0;
      foreach (var d in _a.doelen) {
        var doel = d.doel;
        var start = ry;
        ry += 4;
        // With an owner and a last step this reads as the owner name, a separator and "last:" with
        // the step.
        var owner = string.IsNullOrEmpty(d.laatste) ? d.eigenaar : d.eigenaar + " · " + T("laatst", d.laatste);
        GUI.Label(new Rect(12, ry, w - 24, 22), d.naam + "  <color=#9c9488>" + owner + "</color>", Stijl.KopRegel);
        ry += 26;
        float x = 12;
        string reden = "";
        // Only steps flagged open get a button.
        foreach (var s in ZichtbareStappen(d)) {
          var stap = s.id;
          ry = KnopRij(ry, w, ref x, StapLabel(s), s.kan, () => Doe("/api/zwaar/intimideren", new IntimidatieBody { doel = doel, stap = stap }));
          // Each blocked step overwrites reden, so only the last blocked step's reason is shown.
          if (!s.kan && !string.IsNullOrEmpty(s.reden)) reden = s.reden;
        }
        ry += 38;
        if (reden.Length > 0) ry = Alinea(ry, w, "<color=#c8553d>" + reden + "</color>", Stijl.Klein);
        Stijl.RijVlak(new Rect(0, start, w, ry - start - 2), regel++);
      }
      return ry + 4;
    }

    /// <summary>
    /// kans -1 gives "name · price"; kans 0 still shows "0%", since only negatives hide it.
    /// </summary>
    public static string StapLabel(Stap s) =>
      s.kans < 0 ? T("stap_knop", s.naam, Opmaak.Geld(s.prijs)) : T("stap_knop_kans", s.naam, Opmaak.Geld(s.prijs), s.kans);

    // Alleen de stappen die open zijn.
    public static List<Stap> ZichtbareStappen(Doel d) {
      // A missing stappen array yields an empty list.
      var lijst = new List<Stap>();
      foreach (var st in d.stappen ?? Array.Empty<Stap>())
        if (st.open) lijst.Add(st);
      return lijst;
    }

    /// <summary>
    /// Empty text takes no space; otherwise the height is measured for width w - 24 and a 6-pixel
    /// gap follows.
    /// </summary>
    private float Alinea(float ry, float w, string tekst, GUIStyle stijl) {
      if (string.IsNullOrEmpty(tekst)) return ry;
      var h = Stijl.Hoogte(tekst, stijl, w - 24);
      GUI.Label(new Rect(12, ry, w - 24, h), tekst, stijl);
      return ry + h + 6;
    }

    // Legt een knop naast de vorige en gaat naar een nieuwe regel als de regel vol is.
    private float KnopRij(float ry, float w, ref float x, string label, bool kan, Action klik) {
      // Button width is the measured label plus 8, capped at w - 24; a longer label is shortened
      // by Afkappen.
      var break_ = Mathf.Min(w - 24, Stijl.KnopBreedte(label) + 8);
      // Wraps when the button would pass w - 12 and the row already holds one: with w 400, x 300
      // and width 100, 400 exceeds 388, so x returns to 12 and ry grows by 38. The x > 12 test
      // keeps a wide first button on its row.
      if (x + break_ > w - 12 && x > 12) { x = 12; ry += 38; }
      // Reset afterwards so later controls are not greyed out.
      GUI.enabled = kan && !_bezig;
      if (GUI.Button(new Rect(x, ry, break_, 32), Stijl.Afkappen(label, Stijl.Knop, break_ - 8), Stijl.Knop)) klik();
      GUI.enabled = true;
      // Moves x past this button plus an 8-pixel gap for the next one.
      x += break_ + 8;
      // Returns the top of the current button row; callers add its height themselves.
      return ry;
    }
  }
}
