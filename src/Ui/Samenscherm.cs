/*
 * Drives the "together" window from server state: the crew and its chat, the group job lobby with
 * roles, waiting time and split, the people you know, and a notice box drawn outside the window.
 * Bijwerken polls the server through Haal, and Zet replaces the whole Stand, rebuilds OpKaart and
 * calls Vernieuwen when the running phase starts or stops. Every button goes through Post, which
 * allows one request at a time via _bezig and shows the returned Stand at once. Crew chat is
 * fetched separately and incrementally by message id, and only the last 30 messages are kept.
 * Teken and TekenMelding use Unity's immediate-mode GUI, so they must run during OnGUI each frame,
 * while the host supplies the coroutine starter, Positie, Erheen and Vernieuwen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui;

/// Samen op straat (Crew en Groepsklus): de crew en haar chat,
/// de groepsklus met rollen, wachttijd en verdeling, en wie je kent
/// om mee te nemen. De server beslist; dit scherm toont wat je op het
/// moment ziet.
public sealed class Samenscherm
{
    private readonly Api _api;
    /// <summary>
    /// Every request is an IEnumerator from Api.Get or Api.Post that this delegate must run as a
    /// coroutine; the screen waits on callbacks rather than on the call.
    /// </summary>
    private readonly Func<System.Collections.IEnumerator, Coroutine> _start;

    /// <summary>
    /// Set by Wissel, Sluit, Starten and the notice buttons; Teken draws nothing while it is false,
    /// and TekenMelding draws nothing while it is true.
    /// </summary>
    public bool Open { get; private set; }

    /// Positie voor afstand en dichtbij. Null als er nog geen fix is.
    public Func<(double lon, double lat)?>? Positie;

    /// Loop naar een plek, met een titel.
    public Action<double, double, string>? Erheen;

    /// Kaart opnieuw tekenen als een groepsklus begint of eindigt.
    public Action? Vernieuwen;

    /// <summary>
    /// Field names must match the server's JSON keys for deserialization; x and y are placed on the
    /// map as lon and lat, but only when zichtbaar is set and the member is not you.
    /// </summary>
    [Serializable] public class Lid { public int id; public string naam; public bool ik, leider, hier, bezig; public string status; public bool zichtbaar; public double x, y; }
    [Serializable] public class Crew { public int id; public string leider; public bool ik_leider; public Lid[] leden; public int max; public int chat; }
    [Serializable] public class CrewUitnodiging { public int crew_id; public string van; public int leden; }
    [Serializable] public class Uitnodiging
    {
        /// <summary>
        /// open is the text shown after "is looking for", and wacht_over is in seconds and
        /// formatted by Tijd; a negative afstand is treated as unknown and left out of the text.
        /// </summary>
        public int id; public string klus, leider; public string? bron, bron_tekst, open; public int aantal, rollen;
        public double x, y; public string plek; public int afstand, wacht_over; public bool kan; public string reden;
    }
    /// <summary>
    /// speler is shown only when the role is neither npc nor yours; sterkte is shown only on your
    /// own role.
    /// </summary>
    [Serializable] public class Rol { public string id, naam, uitleg; public string? speler; public bool ik, npc, klaar; public string geschikt; public int sterkte; }
    [Serializable] public class Deelnemer { public int id; public string naam; public string? rol, rol_naam; public bool klaar; public int aandeel; public bool ik, leider, dichtbij; public string betrouw; }
    [Serializable] public class Keuze { public string id, tekst; public string? uitleg; public bool standaard; }
    /// <summary>
    /// A moment gets choice buttons only when aan_mij and open are both set and keuzes is
    /// non-empty; otherwise it shows either gekozen or a "decides" line with the sluit_over
    /// countdown.
    /// </summary>
    [Serializable] public class Moment { public int nr; public string rol, rol_naam; public string? tekst; public bool open; public int sluit_over; public bool aan_mij; public string? gekozen; public Keuze[]? keuzes; }
    [Serializable] public class Uitslag { public bool klaar, gelukt; public int buit, pot; public string tekst; public string? rippers; public bool ik_geript; public string klus; }
    /// <summary>
    /// fase is compared against "lobby", "bezig" and "klaar", and the lobby counts as active only
    /// when id is above zero, as Actief checks.
    /// </summary>
    [Serializable] public class Lobby
    {
        public int id; public string fase, klus_id, klus, leider;
        public bool ik_leider; public double x, y; public string plek; public int afstand;
        public bool dichtbij; public int wacht_over, seconden_over, kans, pot, npc_loon;
        public bool prikbord; public int min_spelers; public string? mijn_rol; public bool ik_klaar, kan_gaan;
        public string reden_gaan;
        public Rol[] rollen;
        public Deelnemer[] deelnemers;
        // bezig
        public float deel; public int over, duur;
        public Moment[]? momenten;
        // rippen
        public bool ik_rip, kan_rippen;
        public Uitslag? uitslag;
    }
    /// <summary>
    /// Only entries with kan set are listed; a non-empty doelwit marks the job that is started at a
    /// transport target, and hier decides whether a Start here button appears.
    /// </summary>
    [Serializable] public class Klus
    {
        public string id, naam, rollen, plek; public int schaal, aantal, min_spelers;
        public string? doelwit; public bool hier, kan; public string reden;
    }
    /// <summary>
    /// afstand below zero means unknown: the distance is not shown and the target is never treated
    /// as close enough to start.
    /// </summary>
    [Serializable] public class Doelwit { public string id, soort; public double x, y; public bool open; public int over, afstand; }
    [Serializable] public class Bekende { public int id; public string naam; public string? bron, bron_tekst; public bool hier; }
    /// <summary>
    /// A full snapshot; Zet swaps it in whole, so nothing from an older Stand survives except
    /// _melding and the chat.
    /// </summary>
    [Serializable] public class Stand
    {
        public Crew? crew; public CrewUitnodiging[] crew_uitnodigingen;
        public Uitnodiging[] uitnodigingen;
        public Lobby? lobby; public Klus[] klussen;
        public Doelwit[] doelwitten;
        public Bekende[] kring;
        public int betrouw, aansluit_m, sa;
        public string? melding;
    }
    [Serializable] public class Bericht { public int id; public string van; public bool ik; public string tekst; }
    [Serializable] public class Kanaal { public string? met; public Bericht[] berichten; }
    /// <summary>
    /// One share per participant, sent by Verschuif as the complete new split rather than as a
    /// change.
    /// </summary>
    [Serializable] private class Aandeel { public int id, pct; }
    [Serializable] private class VerdelingBody { public Aandeel[] aandelen; }
    /// <summary>
    /// sinds carries the highest message id already held, so the reply to a send can bring in other
    /// new messages too, and Voegtoe appends them.
    /// </summary>
    [Serializable] private class TekstBody { public string tekst; public int sinds; }

    private Stand? _stand;
    /// <summary>
    /// _bezig blocks a second Post and greys out buttons; _signaal forces a fetch on the next
    /// Bijwerken; _haalBezig stops a second state fetch from overlapping the first.
    /// </summary>
    private bool _bezig, _signaal, _haalBezig;
    /// <summary>
    /// Starting at -100 makes the first interval check pass at once, because realtimeSinceStartup
    /// minus -100 is always above 15.
    /// </summary>
    private float _opgehaald = -100, _chatOpgehaald = -100;
    private string _melding = "", _invoer = "";
    private Vector2 _scroll;
    /// <summary>
    /// The scroll view needs the content height before drawing, so it uses the height measured at
    /// the end of the previous frame, which starts out at 600.
    /// </summary>
    private float _inhoudH = 600f;
    /// <summary>
    /// Highest chat message id received so far; it is the sinds value of both chat fetch and send.
    /// </summary>
    private int _chatLaatste;
    /// <summary>
    /// Ordered oldest first and capped at 30 by Voegtoe; only the last six are drawn.
    /// </summary>
    private readonly List<Bericht> _chat = new();
    /// Uitnodigingen die je hebt afgeslagen; die komen niet meer in beeld.
    private readonly HashSet<string> _weg = new();
    /// Op de kaart: crewleden (0), uitnodigingen (1), de groepsklus (2)
    /// en open doelwitten (3).
    public readonly List<(double lon, double lat, int soort)> OpKaart = new();

    public Samenscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
    {
        _api = api;
        _start = start;
    }

    /// De laatst opgehaalde stand.
    public Stand? Laatste => _stand;

    /// Er staat een uitnodiging of een crew-vraag open.
    public bool Wacht => _stand != null &&
        ((_stand.uitnodigingen?.Length ?? 0) > 0 || (_stand.crew_uitnodigingen?.Length ?? 0) > 0);

    /// <summary>
    /// Dutch texts when Taal.Huidig is "nl", English otherwise; a missing key shows the key itself
    /// instead of throwing.
    /// </summary>
    private static string T(string sleutel)
        => (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out var t) ? t : sleutel;
    /// <summary>
    /// The looked-up text is a composite format string, so "kans" with 40 and "$900" gives "Odds
    /// 40% · pot ±$900".
    /// </summary>
    private static string T(string sleutel, params object[] waarden)
        => string.Format(T(sleutel), waarden);

    /// Sleutels voor het controlescriptje, in de volgorde van de taal.
    public static IEnumerable<string> Sleutels(bool nl)
        => (nl ? NlTeksten : EnTeksten).Keys;

    private static readonly Dictionary<string, string> NlTeksten = new()
    {
        ["titel"] = "Samen",
        ["laden"] = "Laden ...",
        ["crew"] = "Je crew",
        ["geen_crew"] = "Je zit niet in een crew. Tik op iemand in de straat (Crew vormen) of nodig hieronder iemand uit.",
        ["uitnodigen"] = "Uitnodigen",
        ["crew_uitnodigen"] = "In crew",
        ["klus_uitnodigen"] = "Voor klus",
        ["verlaten"] = "Verlaten",
        ["leider"] = "leider",
        ["hier"] = "hier",
        ["elders"] = "elders",
        ["bezig"] = "bezig",
        ["op_kaart"] = "op de kaart",
        ["kring"] = "Mensen die je kent",
        ["geen_kring"] = "Nog niemand: voeg vrienden toe, of word lid van een clan.",
        ["chat"] = "Crewkanaal",
        ["sturen"] = "Sturen",
        ["lobby"] = "Groepsklus",
        ["rollen"] = "Rollen",
        ["npc"] = "iemand uit je organisatie",
        ["kies"] = "Kies",
        ["jij"] = "jij",
        ["verdeling"] = "Verdeling",
        ["npc_loon"] = "NPC-loon {0}% gaat eerst van de pot af.",
        ["klaar"] = "Klaar",
        ["niet_klaar"] = "Toch niet klaar",
        ["gaan"] = "Gaan",
        ["prikbord_aan"] = "Op het Prikbord",
        ["prikbord_uit"] = "Van het Prikbord",
        ["erheen"] = "Erheen",
        ["aansluiten"] = "Aansluiten",
        ["nee"] = "Nee",
        ["kans"] = "Kans {0}% · pot ±{1}",
        ["wacht"] = "Nog {0} om aan te sluiten",
        ["wacht_voorbij"] = "Wachttijd voorbij: lege rollen vult je organisatie",
        ["min"] = "minstens {0} spelers",
        ["afstand"] = "{0} m",
        ["te_ver"] = "Je staat te ver weg. Ga erheen om te starten.",
        ["bezig_titel"] = "Bezig",
        ["nog"] = "nog {0}",
        ["beslist"] = "De {0} beslist ... ({1})",
        ["gekozen"] = "{0}: {1}",
        ["rip"] = "Stiekem rippen",
        ["rip_uit"] = "Toch niet rippen",
        ["rip_aan"] = "Je gaat ervandoor met de buit zodra het lukt. Niemand weet het, nog.",
        ["oke"] = "Oké",
        ["starten"] = "Een groepsklus starten",
        ["start_hier"] = "Start hier",
        ["bij"] = "bij: {0}",
        ["transport"] = "Geldtransport",
        ["transport_open"] = "rijdt nog {0}",
        ["transport_dicht"] = "rijdt nu niet",
        ["uitnodiging"] = "{0} · {1}",
        ["uitnodiging_van"] = "{0} ({1}) zoekt: {2}",
        ["crew_vraag"] = "{0} vraagt je in zijn crew",
        ["betrouw"] = "Je betrouwbaarheid op straat: {0}",
        ["geen_klussen"] = "Geen groepsklussen voor je rank.",
        ["meer_leden"] = "{0} van {1}",
        ["sterkte"] = "jouw kracht {0}",
        ["uitslag"] = "Uitslag",
        ["rippers"] = "Geript door: {0}",
    };

    private static readonly Dictionary<string, string> EnTeksten = new()
    {
        ["titel"] = "Together",
        ["laden"] = "Loading ...",
        ["crew"] = "Your crew",
        ["geen_crew"] = "You're not in a crew. Tap someone on the street (Form crew) or invite someone below.",
        ["uitnodigen"] = "Invite",
        ["crew_uitnodigen"] = "To crew",
        ["klus_uitnodigen"] = "To job",
        ["verlaten"] = "Leave",
        ["leider"] = "leader",
        ["hier"] = "here",
        ["elders"] = "elsewhere",
        ["bezig"] = "busy",
        ["op_kaart"] = "on the map",
        ["kring"] = "People you know",
        ["geen_kring"] = "Nobody yet: add friends, or join a clan.",
        ["chat"] = "Crew channel",
        ["sturen"] = "Send",
        ["lobby"] = "Group job",
        ["rollen"] = "Roles",
        ["npc"] = "someone from your organisation",
        ["kies"] = "Pick",
        ["jij"] = "you",
        ["verdeling"] = "Split",
        ["npc_loon"] = "NPC wages of {0}% come off the pot first.",
        ["klaar"] = "Ready",
        ["niet_klaar"] = "Not ready after all",
        ["gaan"] = "Go",
        ["prikbord_aan"] = "Post on the Board",
        ["prikbord_uit"] = "Take off the Board",
        ["erheen"] = "Go there",
        ["aansluiten"] = "Join",
        ["nee"] = "No",
        ["kans"] = "Odds {0}% · pot ±{1}",
        ["wacht"] = "{0} left to join",
        ["wacht_voorbij"] = "Waiting time over: your organisation fills empty roles",
        ["min"] = "at least {0} players",
        ["afstand"] = "{0} m",
        ["te_ver"] = "You're too far away. Go there to start.",
        ["bezig_titel"] = "Running",
        ["nog"] = "{0} left",
        ["beslist"] = "The {0} decides ... ({1})",
        ["gekozen"] = "{0}: {1}",
        ["rip"] = "Secretly rip",
        ["rip_uit"] = "Don't rip after all",
        ["rip_aan"] = "You'll run off with the loot if it works. Nobody knows, yet.",
        ["oke"] = "OK",
        ["starten"] = "Start a group job",
        ["start_hier"] = "Start here",
        ["bij"] = "at: {0}",
        ["transport"] = "Cash transport",
        ["transport_open"] = "driving for {0}",
        ["transport_dicht"] = "not driving now",
        ["uitnodiging"] = "{0} · {1}",
        ["uitnodiging_van"] = "{0} ({1}) is looking for: {2}",
        ["crew_vraag"] = "{0} asks you into their crew",
        ["betrouw"] = "Your reliability on the street: {0}",
        ["geen_klussen"] = "No group jobs for your rank.",
        ["meer_leden"] = "{0} of {1}",
        ["sterkte"] = "your strength {0}",
        ["uitslag"] = "Result",
        ["rippers"] = "Ripped by: {0}",
    };

    /// <summary>
    /// Opening sets _signaal and resets the chat timer, so the next Bijwerken fetches the state and
    /// the next Teken fetches the chat without waiting out their intervals.
    /// </summary>
    public void Wissel()
    {
        Open = !Open;
        if (Open)
        {
            _signaal = true;
            _chatOpgehaald = -100;   // opnieuw halen bij het openen
        }
    }
    public void Sluit() => Open = false;
    public void Signaal() => _signaal = true;
    private bool Actief => _stand?.lobby is { id: > 0 };

    /// <summary>
    /// Meant to be called often; it fetches only when due. Example: window closed and no active
    /// lobby means ritme is 15, so a fetch starts once more than 15 seconds have passed since the
    /// last one started.
    /// </summary>
    public void Bijwerken()
    {
        // Without a token there is no session, so nothing is fetched; a fetch still running also
        // blocks a new one.
        if (_haalBezig || _api == null || string.IsNullOrEmpty(_api.Token)) return;
        // In een groepsklus en als je het scherm open hebt: vaak.
        // Anders rustig op de achtergrond.
        var ritme = Actief || Open ? 3f : 15f;
        if (_signaal || Time.realtimeSinceStartup - _opgehaald > ritme) Haal();
    }

    /// Je plek voor de server als querystring; leeg zonder fix.
    private string Pos(string voor = "?")
    {
        var p = Positie?.Invoke();
        return p == null ? ""
            : $"{voor}lon={p.Value.lon.ToString("R", CultureInfo.InvariantCulture)}" +
              $"&lat={p.Value.lat.ToString("R", CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// The time is stamped when the request starts, not when it ends, so the interval counts from
    /// the start; a failed fetch only clears _haalBezig and is retried when the interval passes
    /// again.
    /// </summary>
    private void Haal()
    {
        _signaal = false;
        _haalBezig = true;
        _opgehaald = Time.realtimeSinceStartup;
        _start(_api!.Get<Stand>("/api/samen" + Pos("?"),
            s => { _haalBezig = false; Zet(s); },
            (_, _) => { _haalBezig = false; }));
    }

    /// <summary>
    /// A null reply leaves the current stand and map markers untouched.
    /// </summary>
    private void Zet(Stand? s)
    {
        if (s == null) return;
        // De kaart moet opnieuw als een groepsklus begint of eindigt.
        var was = _stand?.lobby?.fase == "bezig";
        _stand = s;
        // An empty melding does not clear the shown message; only Post clears it, when the next
        // action starts.
        if (!string.IsNullOrEmpty(s.melding)) _melding = s.melding!;
        // The marker list is rebuilt from scratch on every update, with the kind codes listed on
        // the field.
        OpKaart.Clear();
        foreach (var l in s.crew?.leden ?? Array.Empty<Lid>())
            if (l.zichtbaar && !l.ik) OpKaart.Add((l.x, l.y, 0));
        foreach (var u in s.uitnodigingen ?? Array.Empty<Uitnodiging>())
            OpKaart.Add((u.x, u.y, 1));
        // De plek van de groepsklus zolang die nog in de lobby staat: eigen kleur.
        if (s.lobby != null && s.lobby.id > 0 && s.lobby.fase == "lobby")
            OpKaart.Add((s.lobby.x, s.lobby.y, 2));
        foreach (var d in s.doelwitten ?? Array.Empty<Doelwit>())
            if (d.open) OpKaart.Add((d.x, d.y, 3));
        // Fires on entering and on leaving the running phase, not on every update.
        if ((s.lobby?.fase == "bezig") != was) Vernieuwen?.Invoke();
    }

    /// Een aktie op de server, en meteen het nieuwe stand terugkrijgen.
    private void Post(string pad, object? body = null)
    {
        if (_bezig) return;
        _bezig = true;
        _melding = "";
        _start(_api!.Post<Stand>(pad, body,
            s => { _bezig = false; Zet(s); },
            (_, t) => { _bezig = false; _melding = $"<color=#e0705e>{t}</color>"; }));
    }

    /// <summary>
    /// A null string is escaped as empty, so optional path parts become empty query values.
    /// </summary>
    private static string Esc(string s) => UnityEngine.Networking.UnityWebRequest.EscapeURL(s ?? "");

    /// Een groepsklus starten; het scherm gaat meteen open.
    public void Starten(string klusId, string plekId = "", string doelwit = "")
    {
        Open = true;
        var q = "?plek=" + Esc(plekId) + "&doelwit=" + Esc(doelwit) + Pos("&");
        Post($"/api/samen/start/{Esc(klusId)}{q}");
    }
    public void Aansluiten(int lobbyId) => Post($"/api/samen/lobby/{lobbyId}/aansluiten{Pos("?")}");

    /// De uitnodiging die je als eerste tegenkomt, voor het kaartje in beeld.
    public int EersteUitnodiging => _stand?.uitnodigingen is { Length: > 0 } u ? u[0].id : 0;

    /// Rechtstreeks op klaar, zonder het scherm te openen.
    public void Klaar() { if (Actief) Post($"/api/samen/lobby/{_stand!.lobby!.id}/klaar?aan=true"); }

    /// Nieuwe berichten sinds het laatst ontvangen bericht ophalen.
    private void HaalChat()
    {
        _chatOpgehaald = Time.realtimeSinceStartup;
        _start(_api!.Get<Kanaal>($"/api/samen/crew/chat?sinds={_chatLaatste}",
            Voegtoe, (_, _) => { }));
    }

    /// <summary>
    /// A message whose id is not above the highest one seen is skipped, so overlapping replies add
    /// nothing twice; this relies on the reply listing ids in ascending order. Then the oldest are
    /// dropped until 30 remain.
    /// </summary>
    private void Voegtoe(Kanaal? k)
    {
        foreach (var b in k?.berichten ?? Array.Empty<Bericht>())
            if (b.id > _chatLaatste)
            {
                _chat.Add(b);
                _chatLaatste = b.id;
            }
        while (_chat.Count > 30) _chat.RemoveAt(0);
    }

    /// <summary>
    /// The input is cleared before the reply comes in, so on failure the typed text is gone and
    /// only the error message shows; _bezig is checked but not set here.
    /// </summary>
    private void Stuur()
    {
        var t = (_invoer ?? "").Trim();
        if (t.Length == 0 || _bezig) return;
        _invoer = "";
        _start(_api!.Post<Kanaal>("/api/samen/crew/chat", new TekstBody { tekst = t, sinds = _chatLaatste },
            Voegtoe, (_, m) => _melding = $"<color=#e0705e>{m}</color>"));
    }

    /// <summary>
    /// Seconds to clock text: 125 gives "2:05", and 3725 gives "1:02:05" because it reaches the
    /// hour branch.
    /// </summary>
    private static string Tijd(int s)
    {
        if (s < 3600) return $"{s / 60}:{s % 60:00}";
        return $"{s / 3600}:{(s % 3600) / 60:00}:{s % 60:00}";
    }

    /// <summary>
    /// Height is measured for the wrapped text with a minimum of 18, and y moves down by that
    /// height plus 2; the height is also returned.
    /// </summary>
    private static float Regel(ref float y, float x, float w, string tekst, GUIStyle? stijl = null)
    {
        stijl ??= Stijl.Klein;
        var h = Mathf.Max(18f, Stijl.Hoogte(tekst, stijl, w));
        GUI.Label(new Rect(x, y, w, h), tekst, stijl);
        y += h + 2f;
        return h;
    }

    /// Meerdere knoppen achter elkaar, doorlopend als ze niet passen.
    private bool[] Knoppen(ref float y, float x, float w, params (string tekst, bool aan)[] knoppen)
    {
        var aangeraakt = new bool[knoppen.Length];
        float h = Aanraak.Tik(28f);
        float nx = x;
        for (int i = 0; i < knoppen.Length; i++)
        {
            float bw = Stijl.KnopKlein.CalcSize(Stijl.Inhoud(knoppen[i].tekst)).x + 14f;
            // The nx > x test keeps the first button of a row from wrapping, so a button wider
            // than w stays on its row and is clamped to w.
            if (nx > x && nx + bw > x + w) { nx = x; y += h + 6f; }
            GUI.enabled = knoppen[i].aan && !_bezig;
            aangeraakt[i] = GUI.Button(new Rect(nx, y, Mathf.Min(bw, w), h), knoppen[i].tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            nx += bw + 6f;
        }
        y += h + 8f;
        return aangeraakt;
    }

    /// <summary>
    /// Draw order sets the layout: notice, active lobby, crew and people, the start section only
    /// without an active lobby, and reliability last, after which the total height is stored for
    /// the next frame.
    /// </summary>
    public void Teken(float breedte)
    {
        if (!Open) return;
        var r = Stijl.Venster(breedte, 640f, T("titel"), out var dicht, hulp: Hulp.HoofdstukVan("samen"));
        if (dicht) { Open = false; return; }
        var vak = new Rect(r.x + 10f, r.y + 52f, r.width - 20f, r.height - 52f - 10f);
        // The early returns come before BeginScrollView, so the EndScrollView at the end always
        // has its matching begin.
        if (_stand == null)
        {
            GUI.Label(new Rect(vak.x + 10f, vak.y + 10f, vak.width - 20f, 24f), T("laden"), Stijl.Tekst);
            return;
        }
        // Chat is polled only from here, so it refreshes every 4 seconds only while the window is
        // open and you are in a crew.
        if (_stand.crew?.id > 0 && Time.realtimeSinceStartup - _chatOpgehaald > 4f) HaalChat();
        float w = vak.width - 16f;
        _scroll = Aanraak.BeginScrollView(vak, _scroll, new Rect(0, 0, w, _inhoudH));
        float y = 4f;
        if (!string.IsNullOrEmpty(_melding))
            Regel(ref y, 10f, w - 20f, $"<color=#c9a24f>{_melding}</color>", Stijl.Tekst);
        if (Actief) TekenLobby(ref y, w, _stand.lobby!);
        TekenCrew(ref y, w);
        if (!Actief) TekenStarten(ref y, w);
        Regel(ref y, 10f, w - 20f, $"<color=#9c9488>{T("betrouw", _stand.betrouw)}</color>");
        _inhoudH = y + 10f;
        GUI.EndScrollView();
    }

    private void TekenLobby(ref float y, float w, Lobby l)
    {
        // The section title follows the phase: running, result, or lobby for any other value.
        var fase = l.fase == "bezig" ? T("bezig_titel") : l.fase == "klaar" ? T("uitslag") : T("lobby");
        Stijl.SectieKop(ref y, w, $"{fase.ToUpperInvariant()} · {l.klus}");
        float x = 12f, bw = w - 24f;
        var band = $"<color=#c9a24f>{l.plek}</color>";
        // Distance is shown only in the lobby phase and only when it is known, meaning zero or
        // more.
        if (l.afstand >= 0 && l.fase == "lobby") band += $" · {T("afstand", l.afstand)}";
        // The pot uses N0 with the invariant culture, so 12345 shows as "$12,345"; odds and pot
        // are hidden once there is a result.
        if (l.fase != "klaar") band += $" · {T("kans", l.kans, "$" + l.pot.ToString("N0", CultureInfo.InvariantCulture))}";
        Regel(ref y, x, bw, band, Stijl.KleinRegel);

        // The result phase shows only the outcome and an OK button that posts gezien; the return
        // skips roles, split and actions.
        if (l.fase == "klaar")
        {
            var u = l.uitslag!;
            // The outcome counts as good only when the job succeeded and you were not ripped
            // yourself.
            Regel(ref y, x, bw, $"<color={(u.gelukt && !u.ik_geript ? "#7fa66a" : "#e0705e")}>{u.tekst}</color>", Stijl.Tekst);
            if (!string.IsNullOrEmpty(u.rippers))
                Regel(ref y, x, bw, $"<color=#e0705e>{T("rippers", u.rippers)}</color>");
            if (Knoppen(ref y, x, bw, (T("oke"), true))[0])
                Post($"/api/samen/lobby/{l.id}/gezien");
            return;
        }

        if (l.fase == "bezig")
        {
            // Het verloop van de klus en de momenten; je eigen open moment
            // krijgt de keuzeknoppen.
            Stijl.Balk(new Rect(x, y, bw, 12f), Mathf.Clamp01(l.deel), Stijl.Goud);
            y += 16f;
            Regel(ref y, x, bw, T("nog", Tijd(l.over)), Stijl.KleinRegel);
            foreach (var m in l.momenten ?? Array.Empty<Moment>())
            {
                if (m.aan_mij && m.open && m.keuzes is { Length: > 0 })
                {
                    // Het eigen moment krijgt een gouden streep, zodat je het niet
                    // overslaat.
                    Stijl.Vlak(new Rect(x - 4f, y - 2f, bw + 8f, 2f), Stijl.Goud);
                    Regel(ref y, x, bw, $"<b>{m.tekst}</b> <color=#9c9488>({Tijd(m.sluit_over)})</color>", Stijl.Tekst);
                    var keuzes = m.keuzes;
                    // Each choice becomes a button, with the default one marked by a " ·" suffix,
                    // and every button is enabled.
                    var namen = keuzes.Select(k => (k.tekst + (k.standaard ? " ·" : ""), true)).ToArray();
                    var aangeraakt = Knoppen(ref y, x, bw, namen);
                    // The clicked index maps straight back to keuzes, so the button order must
                    // match the array order.
                    for (int k = 0; k < aangeraakt.Length; k++)
                        if (aangeraakt[k])
                            Post($"/api/samen/lobby/{l.id}/keuze/{m.nr}/{Esc(m.keuzes![k].id)}");
                    foreach (var k in keuzes)
                        if (!string.IsNullOrEmpty(k.uitleg))
                            Regel(ref y, x + 8f, bw - 8f, $"<color=#9c9488>{k.tekst}: {k.uitleg}</color>");
                }
                else if (!string.IsNullOrEmpty(m.gekozen))
                    Regel(ref y, x, bw, $"<color=#9c9488>{m.tekst}</color> {T("gekozen", m.rol_naam, m.gekozen)}");
                else
                    Regel(ref y, x, bw, $"<color=#9c9488>{m.tekst}</color> {T("beslist", m.rol_naam.ToLowerInvariant(), Tijd(m.sluit_over))}");
            }
        }

        // Rollen: wie elke rol speelt; een NPC-rol kun je in de lobby zelf kiezen.
        Regel(ref y, x, bw, $"<size=11><color=#c9a24f>{T("rollen").ToUpperInvariant()}</color></size>", Stijl.KleinRegel);
        float h = Aanraak.Tik(26f);
        int n = 0;
        foreach (var rol in l.rollen ?? Array.Empty<Rol>())
        {
            var vak = new Rect(x - 4f, y, bw + 8f, h);
            Stijl.RijVlak(vak, n++);
            var spel = rol.npc ? $"<i><color=#9c9488>{T("npc")}</color></i>" : rol.ik ? $"<b>{T("jij")}</b>" : rol.speler;
            var klaar = rol.klaar ? " <color=#7fa66a>✓</color>" : "";
            var kracht = rol.ik ? $" · <color=#9c9488>{T("sterkte", rol.sterkte)}</color>" : "";
            float kies = 0f;
            // Kies appears only in the lobby phase, on an NPC role, and only after you already
            // hold a role, since it posts a switch to that role.
            if (l.fase == "lobby" && rol.npc && !string.IsNullOrEmpty(l.mijn_rol))
            {
                kies = Stijl.KnopKlein.CalcSize(Stijl.Inhoud(T("kies"))).x + 12f;
                GUI.enabled = !_bezig;
                if (GUI.Button(new Rect(vak.xMax - kies - 4f, vak.y + 2f, kies, h - 4f), T("kies"), Stijl.KnopKlein))
                    Post($"/api/samen/lobby/{l.id}/rol/{Esc(rol.id)}");
                GUI.enabled = true;
            }
            var regel = $"<color=#c9a24f>{rol.naam}</color> · {spel}{klaar} · <color=#c8c0b4>{rol.geschikt}</color>{kracht}";
            // The label is narrowed by the width of the Kies button, if any, and cut off to fit.
            GUI.Label(new Rect(vak.x + 8f, vak.y + 3f, vak.width - 16f - kies, h - 4f),
                Stijl.Afkappen(regel, Stijl.KleinRegel, vak.width - 16f - kies), Stijl.KleinRegel);
            y += h + 2f;
        }
        y += 6f;

        // De verdeling: het aandeel van elk; de leider schuift in de lobby met stappen van 5.
        Regel(ref y, x, bw, $"<size=11><color=#c9a24f>{T("verdeling").ToUpperInvariant()}</color></size>", Stijl.KleinRegel);
        var deelnemers = l.deelnemers ?? Array.Empty<Deelnemer>();
        for (int i = 0; i < deelnemers.Length; i++)
        {
            var p = deelnemers[i];
            var vak = new Rect(x - 4f, y, bw + 8f, h);
            Stijl.RijVlak(vak, i);
            // The leader gets the minus and plus buttons only in the lobby phase and only with at
            // least two participants, because Verschuif needs a second share to move against.
            bool schuif = l.ik_leider && l.fase == "lobby" && deelnemers.Length > 1;
            float kb = schuif ? Aanraak.Tik(28f) : 0f;
            var naam = (p.ik ? $"<b>{p.naam}</b>" : p.naam) +
                       (p.klaar || (p.leider && l.fase != "lobby") ? " <color=#7fa66a>✓</color>" : "");
            var tekst = $"{naam} · <color=#c9a24f>{p.aandeel}%</color> · <color=#9c9488>{p.betrouw}</color>" +
                        (p.dichtbij || l.fase != "lobby" ? "" : $" · <color=#9c9488>{T("elders")}</color>");
            // Room is kept on the right for two buttons of width kb plus an 8 pixel gap.
            GUI.Label(new Rect(vak.x + 8f, vak.y + 3f, vak.width - 16f - 2f * kb - 8f, h - 4f),
                Stijl.Afkappen(tekst, Stijl.KleinRegel, vak.width - 16f - 2f * kb - 8f), Stijl.KleinRegel);
            if (schuif)
            {
                GUI.enabled = !_bezig;
                if (GUI.Button(new Rect(vak.xMax - 2f * kb - 8f, vak.y + 1f, kb, h - 2f), "−", Stijl.KnopKlein))
                    Verschuif(l, i, -5);
                if (GUI.Button(new Rect(vak.xMax - kb - 4f, vak.y + 1f, kb, h - 2f), "+", Stijl.KnopKlein))
                    Verschuif(l, i, 5);
                GUI.enabled = true;
            }
            y += h + 2f;
        }
        if (l.npc_loon > 0)
            Regel(ref y, x, bw, $"<color=#9c9488>{T("npc_loon", l.npc_loon)}</color>");
        y += 4f;

        if (l.fase == "lobby")
        {
            // De wachttijd en het minimum.
            var wacht = l.wacht_over > 0 ? T("wacht", Tijd(l.wacht_over)) : T("wacht_voorbij");
            if (l.min_spelers > 1) wacht += " · " + T("min", l.min_spelers);
            Regel(ref y, x, bw, $"<color=#9c9488>{wacht}</color>");
            // The reason the job can't go yet is shown to the leader only.
            if (!string.IsNullOrEmpty(l.reden_gaan) && l.ik_leider)
                Regel(ref y, x, bw, $"<color=#9c9488>{l.reden_gaan}</color>");
            if (!l.dichtbij && l.afstand >= 0)
                Regel(ref y, x, bw, $"<color=#9c9488>{T("te_ver")}</color>");

            // Labels and actions are kept in parallel lists, so each label must be added together
            // with its action to keep the indexes aligned.
            var knoppen = new List<(string tekst, bool aan)>();
            var acties = new List<Action>();
            if (!l.ik_leider)
            {
                // De leider krijgt geen klaar-knop: die start zelf op het
                // moment dat hij gaat.
                knoppen.Add((l.ik_klaar ? T("niet_klaar") : T("klaar"), true));
                acties.Add(() => Post($"/api/samen/lobby/{l.id}/klaar?aan={(!l.ik_klaar).ToString().ToLowerInvariant()}"));
            }
            else
            {
                // Go is enabled only when the server allows it and you are near the spot, and it
                // sends your position with the request.
                knoppen.Add((T("gaan"), l.kan_gaan && l.dichtbij));
                acties.Add(() => Post($"/api/samen/lobby/{l.id}/gaan{Pos("?")}"));
                knoppen.Add((l.prikbord ? T("prikbord_uit") : T("prikbord_aan"), true));
                acties.Add(() => Post($"/api/samen/lobby/{l.id}/prikbord?aan={(!l.prikbord).ToString().ToLowerInvariant()}"));
            }
            // Go there is offered only while you are not near the spot and calls the host's Erheen
            // with the lobby spot and job name.
            if (!l.dichtbij)
            {
                knoppen.Add((T("erheen"), true));
                acties.Add(() => Erheen?.Invoke(l.x, l.y, l.klus));
            }
            knoppen.Add((T("verlaten"), true));
            acties.Add(() => Post($"/api/samen/lobby/{l.id}/verlaten"));

            var aangeraakt = Knoppen(ref y, x, bw, knoppen.ToArray());
            // Actions run only after every button is drawn, so a Post that starts here does not
            // change the layout of this frame.
            for (int i = 0; i < aangeraakt.Length; i++) if (aangeraakt[i]) acties[i]();
        }
        else if (l.fase == "bezig" && l.kan_rippen)
        {
            if (l.ik_rip)
                Regel(ref y, x, bw, $"<color=#e0705e>{T("rip_aan")}</color>");
            if (Knoppen(ref y, x, bw, (l.ik_rip ? T("rip_uit") : $"<color=#e0705e>{T("rip")}</color>", true))[0])
                Post($"/api/samen/lobby/{l.id}/rip?aan={(!l.ik_rip).ToString().ToLowerInvariant()}");
        }
    }

    /// Van een aandeel naar een ander. Het totaal blijft gelijk.
    private void Verschuif(Lobby l, int index, int stap)
    {
        // Shares are copied into a local array; the lobby object is not changed, and the display
        // updates when the server's Stand comes back.
        var pct = (l.deelnemers ?? Array.Empty<Deelnemer>()).Select(p => p.aandeel).ToArray();
        // The other side is always the first participant, or the second when the first is the one
        // being moved. Example: [50, 30, 20] with index 2 and +5 gives [45, 30, 25].
        var ander = index == 0 ? 1 : 0;
        // The move is refused when it would drop either share below 5, so the total stays the same
        // and no one falls under 5 percent.
        if (pct[index] + stap < 5 || pct[ander] - stap < 5) return;  // niemand onder 5%
        pct[index] += stap;
        pct[ander] -= stap;
        Post($"/api/samen/lobby/{l.id}/verdeling", new VerdelingBody
        {
            aandelen = (l.deelnemers ?? Array.Empty<Deelnemer>()).Select((p, i) => new Aandeel { id = p.id, pct = pct[i] }).ToArray()
        });
    }

    private void TekenCrew(ref float y, float w)
    {
        var crew = _stand!.crew;
        float x = 12f, bw = w - 24f;
        Stijl.SectieKop(ref y, w, T("crew").ToUpperInvariant() +
            (crew != null && crew.id > 0 ? $" · {T("meer_leden", crew.leden?.Length ?? 0, crew.max)}" : ""));
        float h = Aanraak.Tik(26f);
        // A null crew and a crew with id 0 both count as no crew.
        if (crew == null || crew.id == 0)
        {
            Stijl.LeegRegel(ref y, w, T("geen_crew"));
        }
        else
        {
            int rij = 0;
            foreach (var l in crew.leden ?? Array.Empty<Lid>())
            {
                var vak = new Rect(x - 4f, y, bw + 8f, h);
                Stijl.RijVlak(vak, rij++);
                // Your own row has no place text; visible on the map takes precedence over here,
                // and elsewhere is the fallback.
                var plek = l.ik ? "" : l.zichtbaar ? $"<color=#7fa66a>{T("op_kaart")}</color>" : l.hier ? T("hier") : $"<color=#9c9488>{T("elders")}</color>";
                GUI.Label(new Rect(vak.x + 8f, vak.y + 3f, vak.width - 16f, h - 4f),
                    Stijl.Afkappen((l.ik ? $"<b>{l.naam}</b>" : l.naam) +
                                   (l.leider ? $" <color=#c9a24f>★ {T("leider")}</color>" : "") +
                                   (string.IsNullOrEmpty(plek) ? "" : " · " + plek) +
                                   (l.bezig ? $" · <color=#9c9488>{T("bezig")}</color>" : ""), Stijl.KleinRegel, vak.width - 16f),
                    Stijl.KleinRegel);
                y += h + 2f;
            }
            if (Knoppen(ref y, x, bw, (T("verlaten"), true))[0])
                Post("/api/samen/crew/verlaten");

            // Het crewkanaal: de laatste zes berichten en een invoerveld.
            Regel(ref y, x, bw, $"<size=11><color=#c9a24f>{T("chat").ToUpperInvariant()}</color></size>", Stijl.KleinRegel);
            // Shows the last six of up to 30 kept messages, in the order they arrived.
            foreach (var b in _chat.Skip(Math.Max(0, _chat.Count - 6)))
                Regel(ref y, x, bw, $"<color={(b.ik ? "#c9a24f" : "#c8c0b4")}>{b.van}</color>: {b.tekst}");
            // Enter is handled before the text field is drawn, and only when the field named
            // crewinvoer has focus; Use consumes the key so the field does not also receive it.
            var enter = UnityEngine.Event.current;
            if (enter.type == EventType.KeyDown &&
                (enter.keyCode == KeyCode.Return || enter.keyCode == KeyCode.KeypadEnter) &&
                GUI.GetNameOfFocusedControl() == "crewinvoer") { Stuur(); enter.Use(); }
            var knop = Stijl.KnopBreedte(T("sturen"));
            float hInv = Aanraak.Tik(30f);
            // The name must be set right before the TextField so the focus check above can
            // recognise it.
            GUI.SetNextControlName("crewinvoer");
            // Input is limited to 280 characters by the text field.
            _invoer = GUI.TextField(new Rect(x, y, bw - knop - 8f, hInv), _invoer ?? "", 280);
            // Send is disabled while an action is in flight or while the trimmed input is empty.
            GUI.enabled = !_bezig && (_invoer ?? "").Trim().Length > 0;
            if (GUI.Button(new Rect(x + bw - knop, y, knop, hInv), T("sturen"), Stijl.Knop)) Stuur();
            GUI.enabled = true;
            y += hInv + 10f;
        }

        // Iedereen die je ergens uit kent, zodat je die uitnodigt voor je crew of
        // voor deze groepsklus. Wie er al in zit krijgt geen knop.
        Regel(ref y, x, bw, $"<size=11><color=#c9a24f>{T("kring").ToUpperInvariant()}</color></size>", Stijl.KleinRegel);
        var kring = _stand.kring ?? Array.Empty<Bekende>();
        if (kring.Length == 0)
        {
            Stijl.LeegRegel(ref y, w, T("geen_kring"));
        }
        var inCrew = new HashSet<int>((crew?.leden ?? Array.Empty<Lid>()).Select(l => l.id));
        var inKlus = new HashSet<int>((_stand.lobby?.deelnemers ?? Array.Empty<Deelnemer>()).Select(d => d.id));
        // Crew invite buttons appear when you have no crew or when you lead it; otherwise members
        // can't invite.
        bool mijnCrew = crew == null || crew.id == 0 || crew.ik_leider;
        // Job invites are possible only while the active lobby is still in the lobby phase.
        bool groepsklus = Actief && _stand.lobby!.fase == "lobby";
        int krij = 0;
        // At most 12 people are listed, in the order the server sends them.
        foreach (var k in kring.Take(12))
        {
            var vak = new Rect(x - 4f, y, bw + 8f, h);
            Stijl.RijVlak(vak, krij++);
            // Buttons are placed from the right edge leftward, and the label takes the width that
            // remains.
            float aanX = vak.xMax - 4f;
            if (groepsklus && !inKlus.Contains(k.id))
            {
                float kb = Stijl.KnopKlein.CalcSize(Stijl.Inhoud(T("klus_uitnodigen"))).x + 12f;
                aanX -= kb;
                // A job invite is enabled only for someone who is here, and only when that person
                // is not already a participant.
                GUI.enabled = !_bezig && k.hier;
                if (GUI.Button(new Rect(aanX, vak.y + 2f, kb, h - 4f), T("klus_uitnodigen"), Stijl.KnopKlein))
                    Post($"/api/samen/lobby/{_stand.lobby!.id}/uitnodigen/{k.id}");
                aanX -= 6f;
            }
            if (mijnCrew && !inCrew.Contains(k.id))
            {
                float kb = Stijl.KnopKlein.CalcSize(Stijl.Inhoud(T("crew_uitnodigen"))).x + 12f;
                aanX -= kb;
                GUI.enabled = !_bezig;
                if (GUI.Button(new Rect(aanX, vak.y + 2f, kb, h - 4f), T("crew_uitnodigen"), Stijl.KnopKlein))
                    Post($"/api/samen/crew/uitnodigen/{k.id}");
                aanX -= 6f;
            }
            // Both button blocks leave GUI.enabled changed, so it is reset before the label.
            GUI.enabled = true;
            var plek = $"<color=#9c9488>{k.bron_tekst}{(k.hier ? "" : " · " + T("elders"))}</color>";
            GUI.Label(new Rect(vak.x + 8f, vak.y + 3f, aanX - vak.x - 12f, h - 4f),
                Stijl.Afkappen(k.naam + " · " + plek, Stijl.KleinRegel, aanX - vak.x - 12f), Stijl.KleinRegel);
            y += h + 2f;
        }
        y += 6f;
    }

    private void TekenStarten(ref float y, float w)
    {
        float x = 12f, bw = w - 24f;
        Stijl.SectieKop(ref y, w, T("starten").ToUpperInvariant());
        float h = Aanraak.Tik(26f);
        // Jobs you cannot start are left out entirely, not shown disabled.
        var klussen = (_stand!.klussen ?? Array.Empty<Klus>()).Where(k => k.kan).ToArray();
        if (klussen.Length == 0)
        {
            Stijl.LeegRegel(ref y, w, T("geen_klussen"));
        }
        int rij = 0;
        foreach (var k in klussen)
        {
            var vak = new Rect(x - 4f, y, bw + 8f, h);
            Stijl.RijVlak(vak, rij++);
            float knopX = vak.xMax - 4f;
            // Start here needs a position fix to be enabled and starts with an empty plek and
            // doelwit.
            if (k.hier)
            {
                float hw = Stijl.KnopKlein.CalcSize(Stijl.Inhoud(T("start_hier"))).x + 12f;
                knopX -= hw + 6f;
                GUI.enabled = !_bezig && Positie?.Invoke() != null;
                if (GUI.Button(new Rect(knopX + 6f, vak.y + 2f, hw, h - 4f), T("start_hier"), Stijl.KnopKlein))
                    Starten(k.id);
                GUI.enabled = true;
            }
            // The place text is empty for a job that is here, names the transport for a target
            // job, and otherwise names k.plek.
            var plek = k.hier ? "" : !string.IsNullOrEmpty(k.doelwit) ? T("bij", T("transport")) : T("bij", k.plek);
            var regel = $"{k.naam} · <color=#9c9488>{k.rollen}" +
                        $"{(k.min_spelers > 1 ? " · " + T("min", k.min_spelers) : "")}" +
                        $"{(plek.Length > 0 ? " · " + plek : "")}</color>";
            GUI.Label(new Rect(vak.x + 8f, vak.y + 3f, knopX - vak.x - 12f, h - 4f),
                Stijl.Afkappen(regel, Stijl.KleinRegel, knopX - vak.x - 12f), Stijl.KleinRegel);
            y += h + 2f;
        }

        // Het doelwit is altijd een geldtransport.
        var doel = klussen.FirstOrDefault(k => !string.IsNullOrEmpty(k.doelwit));
        foreach (var d in _stand.doelwitten ?? Array.Empty<Doelwit>())
        {
            var vak = new Rect(x - 4f, y, bw + 8f, h);
            Stijl.RijVlak(vak, rij++);
            float knopX = vak.xMax - 4f;
            // A target counts as close only when its distance is known and within aansluit_m
            // metres.
            bool hier = d.afstand >= 0 && d.afstand <= _stand.aansluit_m;
            var tekst = hier ? T("start_hier") : T("erheen");
            float knopW = Stijl.KnopKlein.CalcSize(Stijl.Inhoud(tekst)).x + 12f;
            knopX -= knopW + 6f;
            // Enabled only for an open target; starting nearby also needs a target job, while
            // going there does not.
            GUI.enabled = !_bezig && d.open && (!hier || doel != null);
            if (GUI.Button(new Rect(knopX + 6f, vak.y + 2f, knopW, h - 4f), tekst, Stijl.KnopKlein))
            {
                if (hier && doel != null) Starten(doel.id, "", d.id);
                else Erheen?.Invoke(d.x, d.y, T("transport"));
            }
            GUI.enabled = true;
            var regel = $"{T("transport")} · <color=#9c9488>{(d.open ? T("transport_open", Tijd(d.over)) : T("transport_dicht"))}" +
                        $"{(d.afstand >= 0 ? " · " + T("afstand", d.afstand) : "")}</color>";
            GUI.Label(new Rect(vak.x + 8f, vak.y + 3f, knopX - vak.x - 12f, h - 4f),
                Stijl.Afkappen(regel, Stijl.KleinRegel, knopX - vak.x - 12f), Stijl.KleinRegel);
            y += h + 2f;
        }
        y += 6f;
    }

    // ---- het meldingsvak buiten het venster ---------------------------------

    /// De uitnodiging of de crew-vraag in een vak, zonder het scherm te openen.
    public Rect MeldingVak { get; private set; }
    /// <summary>
    /// A crew request wins over a job invitation; entries dismissed through _weg are skipped, and
    /// with neither left, the chip for the running job is drawn instead.
    /// </summary>
    public void TekenMelding(float breedte, float boven)
    {
        MeldingVak = Rect.zero;
        if (Open || _stand == null) return;
        // Binnen het scherm, hoogstens 460 breed.
        var bw = Mathf.Min(breedte - 24f, 460f);
        float h = Aanraak.Tik(28f);

        // The "c" and "l" prefixes keep crew ids and lobby ids apart in the one _weg set.
        var vraag = (_stand!.crew_uitnodigingen ?? Array.Empty<CrewUitnodiging>())
            .FirstOrDefault(u => !_weg.Contains($"c{u.crew_id}"));
        var klus = (_stand.uitnodigingen ?? Array.Empty<Uitnodiging>())
            .FirstOrDefault(u => !_weg.Contains($"l{u.id}"));
        if (vraag == null && klus == null) { TekenChip(breedte, boven); return; }

        var tekst = vraag != null ? T("crew_vraag", vraag.van) : T("uitnodiging_van", klus!.leider, klus.bron_tekst, klus.open);
        var sub = vraag != null ? "" : T("uitnodiging", klus!.klus, klus.plek) +
                  (klus.afstand >= 0 ? " · " + T("afstand", klus.afstand) : "") +
                  " · " + T("wacht", Tijd(klus.wacht_over));
        // The reason is shown only for a job invitation you cannot join.
        var reden = klus != null && !klus.kan ? klus.reden : "";
        // Height is the sum of the parts: with Tik returning 28, a job invitation with a sub line
        // and no reason gives 40 + 20 + 28 + 8 = 96.
        float hoogte = 40 + (sub.Length > 0 ? 20 : 0) + (reden.Length > 0 ? Stijl.Hoogte(reden, Stijl.Klein, bw - 24f) + 2f : 0f) + h + 8f;
        var vak = new Rect(Mathf.Round(breedte / 2f - bw / 2f), boven + 8f, bw, hoogte);
        MeldingVak = vak;
        Stijl.PaneelVlak(vak, null);
        Stijl.Vlak(new Rect(vak.x, vak.y, 3f, vak.height), Stijl.Goud);
        float y = vak.y + 8f;
        GUI.Label(new Rect(vak.x + 12f, y, vak.width - 24f, 24f),
            Stijl.Afkappen(tekst, Stijl.KopRegel, vak.width - 24f), Stijl.KopRegel);
        y += 26f;
        if (sub.Length > 0) { GUI.Label(new Rect(vak.x + 12f, y, vak.width - 24f, 20f), Stijl.Afkappen(sub, Stijl.KleinRegel, vak.width - 24f), Stijl.KleinRegel); y += 20f; }
        if (reden.Length > 0) Regel(ref y, vak.x + 12f, vak.width - 24f, $"<color=#9c9488>{reden}</color>");
        y += 4f;

        if (vraag != null)
        {
            var knoppen = Knoppen(ref y, vak.x + 12f, vak.width - 24f, (T("aansluiten"), true), (T("nee"), true));
            if (knoppen[0]) Post($"/api/samen/crew/{vraag.crew_id}/aansluiten");
            // No adds the request to _weg before posting, so it disappears at once even if the
            // Post is dropped because another action is in flight.
            if (knoppen[1]) { _weg.Add($"c{vraag.crew_id}"); Post($"/api/samen/crew/{vraag.crew_id}/weigeren"); }
        }
        else
        {
            var knoppen = Knoppen(ref y, vak.x + 12f, vak.width - 24f,
                (T("aansluiten"), klus!.kan), (T("erheen"), true), ("×", true));
            // Joining opens the window so the lobby is visible as soon as the reply arrives.
            if (knoppen[0]) { Open = true; Aansluiten(klus.id); }
            if (knoppen[1]) Erheen?.Invoke(klus.x, klus.y, klus.klus);
            // The cross hides the invitation locally and tells the server it was declined.
            if (knoppen[2]) { _weg.Add($"l{klus.id}"); Post($"/api/samen/lobby/{klus.id}/afslaan"); }
        }
    }

    /// Een klein knopje voor de lopende groepsklus; tikken opent het scherm.
    /// Alléén tijdens een groepsklus.
    private void TekenChip(float breedte, float boven)
    {
        // Draws nothing without an active lobby, which leaves MeldingVak at zero.
        if (!Actief) return;
        var l = _stand!.lobby!;
        // kikkernamen is the number of participants, shown over the number of roles while in the
        // lobby.
        int kikkernamen = l.deelnemers?.Length ?? 0;
        // Running shows progress as a percentage, so deel 0.42 gives "42%", with " · !" added when
        // a moment of yours is open; result and lobby get their own text.
        var tekst = l.fase == "bezig" ? $"{l.klus} · {Mathf.RoundToInt(l.deel * 100)}%" + (l.momenten?.Any(m => m.aan_mij && m.open) == true ? " · !" : "")
                  : l.fase == "klaar" ? $"{l.klus} · {T("uitslag")}"
                  : $"{l.klus} · {kikkernamen}/{l.rollen?.Length ?? 0} · {Tijd(l.wacht_over)}";
        // The chip is as wide as its text plus 24, but never wider than the screen minus 24, and
        // it is centred below boven.
        var bw = Mathf.Min(breedte - 24f, Stijl.ChipBreedte(tekst) + 24f);
        var vak = new Rect(Mathf.Round(breedte / 2f - bw / 2f), boven + 8f, bw, Aanraak.Tik(28f));
        MeldingVak = vak;
        if (Stijl.ChipKnop(vak, tekst, l.fase != "lobby")) Open = true;
    }
}
