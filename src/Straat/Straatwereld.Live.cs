/*
 * Shows the player's own properties and the live world on the street map: other players reported
 * by the server, fixed NPCs per district, and their labels and map dots. Properties come from one
 * request and are spread over cells near each district's centre, and a rebuild runs only when
 * their combined key changes. Live data arrives over a WebSocket connection; once that connection
 * gives up, it falls back to timed polling that carries a sequence number. Both routes feed the
 * same message handler. Tapping picks the nearest player, NPC or gang, and server actions then run
 * against that stored choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VeltaVan.Ui;
using UnityEngine;

namespace VeltaVan.Straat
{
    /// <summary>
    /// Eigen panden op de kaart: elk pand landt op een vaste, losse kavel in
    /// zijn eigen wijk.
    /// </summary>
    public sealed partial class Straatwereld
    {
        void LaadPanden()
        {
            // Starting a coroutine needs an active GameObject, so an inactive map skips the
            // request and keeps its current properties.
            if (Api == null || !gameObject.activeInHierarchy) return;
            StartCoroutine(Api.Get<StraatPanden>("/api/panden",
                p =>
                {
                    // A null response or a missing list counts as owning nothing, so the steps
                    // below never see a null array.
                    _panden = p?.mijn ?? Array.Empty<StraatPand>();
                    // Runs before the key check, so the current district's property types stay
                    // correct after a district change even when the properties themselves are
                    // unchanged.
                    ZetEigenPanden();
                    // The key holds the city id plus id, district, type and phase of every
                    // property in server order; any difference in these triggers a new placement
                    // and a full rebuild.
                    string sleutel = _stad?.id + "|" + string.Join(",",
                        _panden.Select(x => x.id + ":" + x.wijk + ":" + x.soort + ":" + x.fase));
                    if (sleutel == _pandenSleutel) return;
                    _pandenSleutel = sleutel;
                    PlaatsEigenPanden();
                    Herbouw();
                },
                (code, _) => { }));   // kaart blijft zonder panden
        }

        void ZetEigenPanden()
        {
            // Holds only the types of properties in the current district, rebuilt from scratch
            // each time.
            EigenPanden.Clear();
            foreach (var p in _panden)
                if (p.wijk == WijkId) EigenPanden.Add(p.soort);
        }

        void PlaatsEigenPanden()
        {
            // Cell assignments are rebuilt in full, so properties that were moved or sold leave
            // their old cell.
            _eigenOp.Clear();
            // Properties without a district are never placed, and districts not on this map are
            // skipped.
            foreach (var groep in _panden.Where(p => !string.IsNullOrEmpty(p.wijk)).GroupBy(p => p.wijk))
            {
                var vlak = _wijken.Find(w => w.Wijk.id == groep.Key);
                if (vlak == null) continue;
                var rooster = Kandidaten(vlak);
                var bezet = new HashSet<int>();
                // Ordering by id makes the placement the same on every load, whatever order the
                // server sends.
                foreach (var p in groep.OrderBy(p => p.id))
                {
                    // The hash picks a start cell, and a linear probe then moves to the next free
                    // cell. Example: 48 cells and a hash of 100 give cell 4; if 4 is taken, 5 is
                    // tried.
                    int i = Hash(p.id, 7, 13) % rooster.Count;
                    // When every cell is taken, the probe stops on a taken cell after one full
                    // round, and several properties then share a cell's list.
                    for (int n = 0; n < rooster.Count && bezet.Contains(i); n++) i = (i + 1) % rooster.Count;
                    bezet.Add(i);
                    if (!_eigenOp.TryGetValue(rooster[i], out var lijst))
                        _eigenOp[rooster[i]] = lijst = new List<StraatPand>();
                    lijst.Add(p);
                }
            }
        }

        /// <summary>Een kleine hoop cellen rond het midden, in deze wijk.</summary>
        List<Vector2Int> Kandidaten(WijkVlak vlak)
        {
            // The centre cell comes from the district centre in grid space, divided by the cell
            // size.
            Vector2 m = NaarRaster(vlak.Midden);
            int cx = Mathf.FloorToInt(m.x / Cel), cy = Mathf.FloorToInt(m.y / Cel);
            var rooster = new List<Vector2Int>();
            // Cells are collected in square rings around the centre (ring d has 8d cells for d >
            // 0), up to ring 30. The 48 limit is only checked before each ring, so a ring that has
            // started is always finished and the list can go beyond 48.
            for (int d = 0; d <= 30 && rooster.Count < 48; d++)
                for (int i = -d; i <= d; i++)
                    for (int j = -d; j <= d; j++)
                        if (Mathf.Max(Mathf.Abs(i), Mathf.Abs(j)) == d && WijkVanCel(cx + i, cy + j) == vlak)
                            rooster.Add(new Vector2Int(cx + i, cy + j));
            // A district with no cell of its own near the centre still gets its centre cell, so
            // the modulo in PlaatsEigenPanden never divides by zero.
            if (rooster.Count == 0) rooster.Add(new Vector2Int(cx, cy));
            return rooster;
        }

        static void MarkeerEigen(Blok b, List<StraatPand> eigen)
        {
            // Only empty plots (type 0) qualify, largest area first, so the first property gets
            // the biggest plot.
            var vrij = Enumerable.Range(0, b.Kavels.Count)
                .Where(n => b.Kavels[n].Soort == 0)
                .OrderByDescending(n => b.Kavels[n].R.width * b.Kavels[n].R.height)
                .ToList();
            // Properties beyond the number of empty plots are not marked in this block.
            for (int k = 0; k < eigen.Count && k < vrij.Count; k++)
            {
                var kv = b.Kavels[vrij[k]];
                kv.Zaak = eigen[k].soort;
                kv.Eigenaar = 2;
                kv.Pand = eigen[k].id;
                // The changed plot is written back into the list; if plots are value types, the
                // edits to kv would be lost without this.
                b.Kavels[vrij[k]] = kv;
            }
        }
    }

    /// <summary>
    /// De levende wereld: andere spelers van de server, en de vaste NPC's.
    /// </summary>
    public sealed partial class Straatwereld
    {
        /// <summary>
        /// Counts the players currently known from the live messages, which does not include the
        /// player themselves.
        /// </summary>
        public int LiveAantal => _live.Spelers.Count;

        void LiveBijwerken(float dt)
        {
            if (Api == null) return;
            // The token is read once and then reused; LiveStoppen clears it so a new login is
            // picked up.
            if (string.IsNullOrEmpty(_liveToken))
            {
                _liveToken = Api.Token;
                if (string.IsNullOrEmpty(_liveToken)) return;
            }

            // A WebSocket is only opened when none exists and polling has not yet taken over.
            if (_liveWs == null && !_livePolling)
            {
                _liveWs = new LiveVerbinding();
                _liveWs.Start(Api.Server, _liveToken);
            }
            if (_liveWs != null)
            {
                while (_liveWs.Volgende(out var bericht)) LiveToepassen(bericht);
                // After the connection gives up, the session stays on polling until LiveStoppen
                // resets the flag.
                if (_liveWs.Opgegeven)
                {
                    Debug.Log("[Straat live] geen WebSocket, verder met polling");
                    _liveWs.Dispose();
                    _liveWs = null;
                    _livePolling = true;
                }
            }

            float nu = Time.realtimeSinceStartup;

            // melden: waar we zijn en wat we aan hebben
            _liveMelding.x = _lon0 + _pos.x / _kx;
            _liveMelding.y = _lat0 + _pos.y / 110570.0;
            // In a vehicle the vehicle's heading is reported, on foot the viewing angle; the
            // vehicle name is empty on foot.
            _liveMelding.r = InVoertuig ? _hoek : _kijkHoek;
            _liveMelding.v = InVoertuig ? (Vervoer ?? "") : "";
            // Reports over the socket are limited to one every half second, whatever the frame
            // rate.
            if (_liveWs != null && _liveWs.Open && nu - _liveMeldTijd >= 0.5f)
            {
                _liveMeldTijd = nu;
                _liveWs.Meld(JsonUtility.ToJson(_liveMelding));
            }

            // zonder WebSocket: een pollronde
            if (_livePolling && !_livePollBezig
                && nu - _livePollTijd >= Mathf.Max(_live.Interval, _livePollWacht)
                && gameObject.activeInHierarchy)
            {
                // The timer starts when the request is sent, and the busy flag keeps rounds from
                // overlapping.
                _livePollTijd = nu;
                _livePollBezig = true;
                // The last received sequence number is sent with the report, so the server can
                // answer relative to it.
                _liveMelding.seq = _liveSeq;
                StartCoroutine(Api.Post<LiveBericht>(
                    "/api/straat/live", _liveMelding,
                    m =>
                    {
                        _livePollBezig = false;
                        _livePollWacht = 0f;
                        if (m == null) return;
                        _liveSeq = m.seq;
                        ToepassenBericht(m);
                    },
                    (code, t) => { _livePollBezig = false; _livePollWacht = code == 404 ? 60f : 10f; }));
            }

            // These run every frame on every path past the token check, including frames where no
            // message arrived.
            _live.Stap(dt);
            NpcsLaden();
            BendesBijwerken();
        }

        void LiveToepassen(string tekst)
        {
            LiveBericht r;
            try { r = JsonUtility.FromJson<LiveBericht>(tekst); }
            catch (ArgumentException) { return; }     // niet ons bericht
            ToepassenBericht(r);
        }

        void ToepassenBericht(LiveBericht m)
        {
            // Converting positions needs a loaded city, so messages that arrive before then are
            // ignored.
            if (_stad == null) return;
            _live.Toepassen(m, (lon, lat) => UitLonLat(lon, lat));
            // The togetherness signal fires only when the counter is positive and differs from the
            // last one seen, so a repeated value raises no second signal.
            if (m.sa > 0 && m.sa != _samenTeller)
            {
                _samenTeller = m.sa;
                SamenSignaal?.Invoke();
            }
            // A chosen player who is no longer in the live list is deselected.
            if (_liveKeuze?.SpelerId != null && !_live.Spelers.ContainsKey(_liveKeuze.SpelerId))
                _liveKeuze = null;
        }

        void LiveStoppen()
        {
            _liveWs?.Dispose();
            _liveWs = null;
            _livePolling = false;
            // Clearing the token and the polling flag makes the next LiveBijwerken start over with
            // a fresh WebSocket.
            _liveToken = "";
            _live.Wis();
            _liveKeuze = null;
        }

        void OnDestroy() => _liveWs?.Dispose();

        /// <summary>De vaste bewoners ophalen, telkens de wijk verandert.</summary>
        void NpcsLaden()
        {
            // Only one NPC request runs at a time, and none run in the countryside or without a
            // current district.
            if (_npcBezig || OpPlatteland || string.IsNullOrEmpty(WijkId) || !gameObject.activeInHierarchy) return;
            // The same district is fetched again at most every 120 seconds; a district change
            // fetches at once.
            if (WijkId == _npcWijk && Time.realtimeSinceStartup - _npcTijd < 120f) return;
            string wijk = WijkId;
            _npcBezig = true;
            // The timestamp is set on the request, so a failed fetch also waits 120 seconds; the
            // error branch also records the district, and the previous placements stay in place.
            _npcTijd = Time.realtimeSinceStartup;
            StartCoroutine(Api.Get<StraatNpcs>("/api/imperium/npcs?wijk=" +
                    Uri.EscapeDataString(wijk),
                d =>
                {
                    _npcBezig = false;
                    _npcWijk = wijk;
                    _npcData = d?.npcs ?? Array.Empty<StraatNpc>();
                    PlaatsNpcs();
                },
                (code, t) => { _npcBezig = false; _npcWijk = wijk; }));
        }

        /// <summary>Een vrije plek bij de plaats waar de NPC in zijn wijk hoort.</summary>
        void PlaatsNpcs()
        {
            // All placements are rebuilt and anchored to the district of the last successful
            // fetch.
            _npcPlek.Clear();
            var vlak = _wijken.Find(w => w.Wijk.id == _npcWijk);
            if (vlak == null) return;
            var bezet = new List<Vector2>();
            foreach (var n in _npcData)
            {
                // Only NPCs whose status is "vrij" are placed, and null entries are skipped.
                if (n == null || n.status != "vrij") continue;
                // n.x and n.y are fractions of the district bounding box. Example: 0.5 and 0.5
                // give the box centre.
                Vector2 start = vlak.Kader.min + Vector2.Scale(new Vector2(n.x, n.y), vlak.Kader.size);
                // buiten de wijk: stapsgewijs naar het midden toe
                for (int k = 0; k < 6 && WijkOp(start) != vlak; k++)
                    start = Vector2.Lerp(start, vlak.Midden, 0.35f);
                (Vector2 plek, Vector2 kijk) = Hoekplek(start, Hash(n.id), bezet);
                // A corner that ends up in another district is found again starting from the
                // district centre.
                if (WijkOp(plek) != vlak)
                    (plek, kijk) = Hoekplek(vlak.Midden, Hash(n.id), bezet);
                // Each placed NPC blocks its spot for the NPCs after it, so a list order change
                // can move NPCs.
                bezet.Add(plek);
                _npcPlek.Add((n, plek, kijk));
            }
        }

        /// <summary>
        /// De eerste vrije, begaanbare hoek naast de weg bij het doel, kijkend
        /// naar de weg.
        /// </summary>
        (Vector2, Vector2) Hoekplek(Vector2 doel, int h, List<Vector2> bezet)
        {
            // The target first moves to a free spot nearby, and the grid cell around that spot
            // sets the crossing whose corners are tried.
            Vector2 een = VrijePlekBij(doel);   // de weg in lopen naar begaanbaar
            Vector2 raster = NaarRaster(een);
            int cx = Mathf.RoundToInt(raster.x / Cel), cy = Mathf.RoundToInt(raster.y / Cel);
            for (int k = 0; k < 4; k++)
            {
                // The hash picks which of the four corners is tried first; & 3 keeps the index in
                // 0 to 3 even for a negative hash. Example: h = 5 tries index 1 (x negative, y
                // positive), then 2, 3, 0.
                int i = (h + k) & 3;
                float sx = (i & 1) == 0 ? 1 : -1, sy = (i & 2) == 0 ? 1 : -1;
                // Each corner sits half the road width plus 1.3 units from the cell centre, on
                // both axes.
                Vector2 voorgevel = new Vector2(
                    cx * Cel + sx * (BreedteBij(cx, cy, true) * 0.5f + 1.3f),
                    cy * Cel + sy * (BreedteBij(cy, cx, false) * 0.5f + 1.3f));
                Vector2 plek = UitRaster(voorgevel);
                // A corner within 2 units of an NPC already placed counts as taken.
                if (bezet.Exists(b => (b - plek).sqrMagnitude < 4f)) continue;
                if (!Begaanbaar(plek, 0.3f, false)) continue;
                // The NPC faces back toward the free spot on the road.
                return (plek, (een - plek).normalized);
            }
            // geen vrije hoek: op het wegdek zelf, achter de anderen aan
            return (een + _as1 * (2f + bezet.Count), _as2);
        }

        void TekenLive(Bouwer v, Bouwer b)
        {
            foreach (var sp in _live.Spelers.Values)
            {
                // Players more than 400 units away are not drawn at all.
                if ((sp.Pos - _pos).sqrMagnitude > 400f * 400f) continue;
                Vector2 kijk = new Vector2(Mathf.Cos(sp.Hoek * Mathf.Deg2Rad), Mathf.Sin(sp.Hoek * Mathf.Deg2Rad));
                if (!string.IsNullOrEmpty(sp.Voertuig))
                {
                    // When OpstapVoertuig returns false, the larger 2.2 by 1 body is used;
                    // otherwise the 1.1 by 0.45 one.
                    bool fiets = !OpstapVoertuig(sp.Voertuig);
                    float lengte = fiets ? 2.2f : 1.1f, breedte = fiets ? 1f : 0.45f;
                    Koplampen(b, sp.Pos, kijk, lengte, breedte, 13f, 0.17f);
                    // The shadow is drawn slightly raised and the height is set back to 0, so
                    // later shapes do not inherit it.
                    v.Z = 0.02f;
                    Doos(v, sp.Pos + SchaduwWereld * 0.8f, kijk, lengte + 0.1f, breedte + 0.1f,
                        new Color(0, 0, 0, 0.45f), 0f);
                    v.Z = 0f;
                    Auto(v, sp.Pos, kijk, lengte, breedte, sp.Clan ? ClanJas * 1.4f : Hex("3a3a40"), false);
                    if (_liveKeuze?.SpelerId == sp.Id)
                        b.Ring(sp.Pos, lengte + 1.2f, lengte + 1.5f, Alfa(Grens, 0.8f), 24);
                }
                else
                {
                    b.Gloed(sp.Pos, 1.6f, sp.Clan
                        ? new Color(0.37f, 0.76f, 0.9f, 0.35f) : new Color(1f, 0.95f, 0.85f, 0.18f), 10);
                    if (_liveKeuze?.SpelerId == sp.Id)
                        b.Ring(sp.Pos, 1.1f, 1.35f, Alfa(Grens, 0.85f), 20);
                    v.Z = 0.02f;
                    v.Schijf(sp.Pos + SchaduwWereld * 0.45f, 0.7f, new Color(0, 0, 0, 0.4f), 8);
                    v.Z = 0f;
                    Figuur(v, sp.Pos, kijk, 1f,
                        sp.Clan ? ClanJas : SpelerJas,
                        sp.Clan ? ClanKraag : sp.Vriend ? VriendKraag : SpelerKraag,
                        sp.Loopt ? 1f : 0f, sp.LoopFase);
                }
            }
            foreach (var (n, pos, kijk) in _npcPlek)
            {
                // NPCs are cut off at 250 units, a shorter range than players.
                if ((pos - _pos).sqrMagnitude > 250f * 250f) continue;
                TekenNpc(v, b, n, pos, kijk, _liveKeuze?.Npc != null && _liveKeuze.Npc.id == n.id);
            }
            TekenBendes(v, b);
        }

        /// <summary>
        /// Een NPC: een figuur in de kleuren van zijn soort, met een kenmerk
        /// van die soort erbij.
        /// </summary>
        void TekenNpc(Bouwer v, Bouwer b, StraatNpc n, Vector2 pos, Vector2 kijk, bool gekozen)
        {
            // The side vector is the facing turned 90 degrees, used to place items beside the
            // figure.
            Vector2 opzij = new Vector2(-kijk.y, kijk.x);
            float maat = 1f;

            Color lijf, kleed;
            switch (n.soort)
            {
                case "dealer":
                    lijf = Hex("2c4a30"); kleed = Hex("3fae5a"); break;
                case "heler":
                    lijf = Hex("5a4030"); kleed = Hex("c8963c"); break;
                case "woekeraar":
                    // Only this type is drawn larger; the ring and shadow also scale with maat.
                    lijf = Hex("18181c"); kleed = Hex("e8e2d0"); maat = 1.2f; break;
                case "gokker":
                    lijf = Hex("8a2020"); kleed = Hex("e8c040"); break;
                case "inbreker":
                    lijf = Hex("121212"); kleed = Hex("3a3a3a"); break;
                case "autodief":
                    lijf = Hex("3a3a3a"); kleed = Hex("d07020"); break;
                case "vervalser":
                    lijf = Hex("5a5f66"); kleed = Hex("7aa0c8"); break;
                default:         // bendeleider
                    lijf = Hex("3a3030"); kleed = Hex("a05050"); break;
            }

            // A chosen NPC gets the border colour, all others a faint red ring.
            b.Ring(pos, 0.95f * maat, 1.12f * maat,
                gekozen ? Alfa(Grens, 0.9f) : new Color(0.75f, 0.2f, 0.15f, 0.45f), 18);
            v.Z = 0.02f;
            v.Schijf(pos + SchaduwWereld * 0.45f, 0.7f * maat, new Color(0, 0, 0, 0.4f), 8);
            v.Z = 0f;
            // Using pos.x as phase keeps NPCs from swaying in sync; the sway is passed, times
            // four, as the walk phase at a low walk amount.
            float bob = Mathf.Sin(Time.time * 1.3f + pos.x) * 0.25f;

            Figuur(v, pos, kijk, maat, lijf, kleed, 0.15f, bob * 4f);
            switch (n.soort)
            {
                case "dealer":   // pet en een groene gloed
                    Kist(v, pos - kijk * 0.04f, kijk, 0.14f, 0.13f, 1.62f, 1.90f, lijf, Maal(lijf, 0.8f));
                    v.Z = 1.1f;
                    b.Gloed(pos + kijk * 0.3f + opzij * 0.2f, 0.5f, new Color(0.45f, 0.95f, 0.6f, 0.5f), 8);
                    v.Z = 0f;
                    break;
                case "heler":    // kratten naast hem
                    Kist(v, pos + opzij * 0.7f + kijk * 0.2f, kijk, 0.32f, 0.26f, 0f, 0.5f,
                        Hex("8a6a42"), Hex("6a5032"));
                    Kist(v, pos + opzij * 0.72f + kijk * 0.18f, kijk, 0.24f, 0.2f, 0.5f, 0.82f,
                        Hex("7a5a3a"), Hex("5a4028"));
                    break;
                case "woekeraar": // goudgloed
                    b.Gloed(pos + kijk * 0.2f, 0.45f, new Color(1f, 0.82f, 0.35f, 0.55f), 8);
                    break;
                case "gokker":   // dobbelstenen
                    Kist(v, pos + kijk * 0.6f, kijk, 0.07f, 0.07f, 0f, 0.14f, Hex("f2f2ee"), Hex("c8c8c0"));
                    Kist(v, pos + kijk * 0.62f + opzij * 0.22f, opzij, 0.07f, 0.07f, 0f, 0.14f,
                        Hex("f2f2ee"), Hex("c8c8c0"));
                    break;
                case "inbreker": // muts en koevoet
                    Kist(v, pos, kijk, 0.13f, 0.12f, 1.74f, 1.90f, Hex("1a1a1a"), Hex("0e0e0e"));
                    Kist(v, pos + opzij * 0.42f, kijk, 0.03f, 0.03f, 0f, 0.95f, Hex("9a9ea4"), Hex("6a6e74"));
                    break;
                case "autodief": // naast de auto waar hij aan morrelt
                    Auto(v, pos - opzij * 2f + kijk * 0.5f, opzij, 2.1f, 0.95f, Hex("2a3a4a"), false);
                    break;
                case "vervalser":
                    Kist(v, pos + opzij * 0.4f + kijk * 0.05f, kijk, 0.2f, 0.06f, 0.35f, 0.7f,
                        Hex("4a3424"), Hex("3a2818"));
                    break;
            }
        }

        /// <summary>Naamkaartjes boven andere spelers in de buurt.</summary>
        void TekenLiveNamen(float schaal)
        {
            // alleen als er genoeg is ingezoomd
            if (_live.Spelers.Count == 0 || _zoomNu > 130f) return;
            // Screen points are made relative to this origin and divided by schaal to get GUI
            // coordinates.
            var sch = Aanraak.Oorsprong;
            var kant = _liveLabels;
            // The rectangle list is reused each call and cleared, so only this frame's labels
            // block each other.
            kant.Clear();
            foreach (var sp in _live.Spelers.Values)
            {
                // Labels are shown only within 160 units, and only when zoomed in to 130 or less.
                if ((sp.Pos - _pos).sqrMagnitude > 160f * 160f) continue;
                // The label is anchored higher above a player on foot than above one in a vehicle,
                // and only at points inside the free screen area.
                if (!OpScherm(sp.Pos, string.IsNullOrEmpty(sp.Voertuig) ? 2.4f : 2.2f, out Vector2 s)
                    || !Vrij.Contains(s)) continue;
                Vector2 scherm = new Vector2((s.x - sch.x) / schaal, (s.y - sch.y) / schaal);
                string naam = sp.Onbekend ? "?" : sp.Naam;
                _inhoud.text = naam;
                // The width is measured from the text, plus 8 pixels of padding.
                float breedte = Stijl.KleinRegel.CalcSize(_inhoud).x + 8f;
                var rect = new Rect(scherm.x - breedte / 2f, scherm.y - 20f, breedte, 18f);
                // A label that overlaps one already drawn is skipped; which label wins depends on
                // dictionary order.
                if (kant.Exists(l => l.Overlaps(rect))) continue;
                kant.Add(rect);
                Stijl.Vlak(rect, new Color(0, 0, 0, 0.55f));
                // Clan colour wins over friend, friend over unknown, and unknown over the default.
                string kleur = sp.Clan ? "#5fc3e4" : sp.Vriend ? "#7ac27a" : sp.Onbekend ? "#9c9488" : "#e8e2d6";
                GUI.Label(new Rect(rect.x + 4f, rect.y, rect.width - 4f, rect.height),
                    "<color=" + kleur + ">" + naam + "</color>", Stijl.KleinRegel);
            }
        }

        /// <summary>
        /// Andere spelers, hun sporen, bendes en de samen-punten op de kaart.
        /// </summary>
        void TekenLiveOpKaart(Rect r, Vector2 nul)
        {
            // het gaan en staan: een kort spoor van elke speler
            double[] sporen = _live.Stippen;
            // Trail points come in triples of longitude, latitude and a flag; the flag above 0.5
            // selects the clan colour. An incomplete last triple is ignored.
            for (int n = 0; n + 2 < sporen.Length; n += 3)
            {
                Vector2 p = NaarKaart(UitLonLat(sporen[n], sporen[n + 1]), r) - nul;
                // Points outside the map rectangle are skipped instead of being clipped.
                if (p.x < 0 || p.y < 0 || p.x > r.width || p.y > r.height) continue;
                Stijl.Vlak(new Rect(p.x - 1.5f, p.y - 1.5f, 3, 3),
                    sporen[n + 2] > 0.5 ? new Color(0.37f, 0.76f, 0.9f, 0.9f)
                                        : new Color(0.8f, 0.78f, 0.74f, 0.7f));
            }
            foreach (var sp in _live.Spelers.Values)
            {
                Vector2 p = NaarKaart(sp.Pos, r) - nul;
                if (p.x < 0 || p.y < 0 || p.x > r.width || p.y > r.height) continue;
                Stijl.Vlak(new Rect(p.x - 2f, p.y - 2f, 4, 4), sp.Clan ? new Color(0.37f, 0.76f, 0.9f) : Stijl.Wit);
            }
            TekenBendesOpKaart(r, nul);
            // A null list of shared points draws nothing.
            foreach (var (lon, lat, soort) in SamenOpKaart ?? new System.Collections.Generic.List<(double, double, int)>())
            {
                Vector2 p = NaarKaart(UitLonLat(lon, lat), r) - nul;
                if (p.x < 0 || p.y < 0 || p.x > r.width || p.y > r.height) continue;
                // Type 3 is red, type 0 green and smaller (5 pixels), every other type gold at 7
                // pixels, each with a 1-pixel dark border.
                Color k = soort == 3 ? Stijl.Rood : soort == 0 ? Stijl.Groen : Stijl.GoudLicht;
                float mm = soort == 0 ? 5f : 7f;
                Stijl.Vlak(new Rect(p.x - mm / 2 - 1, p.y - mm / 2 - 1, mm + 2, mm + 2), new Color(0, 0, 0, 0.7f));
                Stijl.Vlak(new Rect(p.x - mm / 2, p.y - mm / 2, mm, mm), k);
            }
        }

        /// <summary>
        /// Op de kaart tikken kiest de speler, de NPC of de bende die het
        /// dichtst bij de tik staat. Een bende telt vanaf de rand van haar ring.
        /// </summary>
        bool KiesLiveOp(Ray straal)
        {
            // The tap radius grows with zoom. Example: zoom 100 gives max(2.2, 3.5) = 3.5 units.
            float drempel = Mathf.Max(2.2f, _zoomNu * 0.035f);
            string speler = null;
            StraatNpc npc = null;
            StraatBende bende = null;
            // The best distance is kept across both heights, so a closer hit at ground level
            // replaces a hit at one metre.
            float beste = drempel;
            // eerst op een meter hoogte, dan op de grond
            foreach (float neer in new[] { 1f, 0f })
                {
                    if (!OpVlak(straal, neer, out var p, out var opHoogte)) continue;
                    foreach (var sp in _live.Spelers.Values)
                    {
                        float d = (sp.Pos - p).magnitude;
                        if (d < beste) { beste = d; speler = sp.Id; npc = null; }
                    }
                    foreach (var (n, pos, _) in _npcPlek)
                    {
                        float d = (pos - p).magnitude;
                        if (d < beste) { beste = d; npc = n; speler = null; bende = null; }
                    }
                    foreach (var (bd, pos, _) in _bendePlek)
                    {
                        // A gang counts from 60% of its ring radius, so a tap inside that part of
                        // the ring gives a negative distance.
                        float d = (pos - p).magnitude - StraatBendes.Ring(bd.leden) * 0.6f;
                        // The best distance is kept at zero or above, so after a tap inside a ring
                        // only another negative distance can beat it.
                        if (d < beste) { beste = Mathf.Max(0f, d); bende = bd; speler = null; npc = null; }
                    }
                }
            if (speler == null && npc == null && bende == null) return false;
            // Tapping the gang that is already chosen keeps the existing choice and its state.
            if (bende != null && _liveKeuze?.Bende != null && _liveKeuze.Bende.id == bende.id) return true;
            // A live choice replaces any other selection on the map.
            _gekozen = null;
            _liveKeuze = new LiveKeuze { SpelerId = speler, Npc = npc, Bende = bende };
            // Extra details are fetched only for players; NPCs and gangs use the data they already
            // have.
            if (speler != null) HaalLiveInfo(_liveKeuze);
            return true;
        }

        void HaalLiveInfo(LiveKeuze k)
        {
            // The busy flag blocks LiveActie until the details arrive or fail; a failure shows the
            // error text as the result.
            k.Bezig = true;
            StartCoroutine(Api.Get<LiveInfo>("/api/straat/live/" + k.SpelerId,
                i => { k.Bezig = false; k.Info = i; },
                (code, t) => { k.Bezig = false; k.Uitslag = t; }));
        }

        /// <summary>Waar de keuze nu staat, omdat de eigen figuur mee loopt.</summary>
        Vector2? KeuzePos()
        {
            if (_liveKeuze == null) return null;
            if (_liveKeuze.SpelerId != null)
                return _live.Spelers.TryGetValue(_liveKeuze.SpelerId, out var sp) ? (Vector2?)sp.Pos : null;
            if (_liveKeuze.Bende != null)
            {
                foreach (var (b, pos, _) in _bendePlek)
                    if (b.id == _liveKeuze.Bende.id) { _liveKeuze.Bende = b; return pos; }
                return null;
            }
            // With no player or gang in the choice, an NPC is assumed.
            foreach (var (n, pos, _) in _npcPlek)
                if (n.id == _liveKeuze.Npc.id) { _liveKeuze.Npc = n; return pos; }
            return null;
        }

        /// <summary>
        /// Een keuze uitvoeren op de server (NPC of echte speler).
        /// </summary>
        void LiveActie(string pad, object body, bool infoVerversen)
        {
            var k = _liveKeuze;
            // A second action while one is running is ignored.
            if (k == null || k.Bezig) return;
            k.Bezig = true;
            k.Uitslag = null;
            StartCoroutine(Api.Post<LiveUitslag>(pad, body,
                u =>
                {
                    k.Bezig = false;
                    k.Uitslag = u?.melding;
                    // The listeners refresh after every successful action, whatever the server
                    // message says.
                    Ververs?.Invoke();
                    // Setting the NPC timestamp far in the past makes the next NpcsLaden fetch
                    // again at once, since more than 120 seconds then appear to have passed.
                    if (k.Npc != null) _npcTijd = -999f;    // tellingen opnieuw halen
                    else if (infoVerversen) HaalLiveInfo(k);
                },
                (code, t) => { k.Bezig = false; k.Uitslag = "<color=#e0705e>" + t + "</color>"; }));
        }
    }
}
