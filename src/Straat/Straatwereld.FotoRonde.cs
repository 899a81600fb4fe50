/*
 * Scripted photo rounds for the street world, each written as a Unity coroutine that moves the
 * player or camera, waits in real time and then saves a screenshot through a callback or
 * SchermFoto. Most steps write shared state directly (_pos, _zoom, _zoomNu, _camVorig, _npcs, the
 * vehicle flags) and clear or restore it afterwards so the next step starts clean. Kijk is the
 * usual building block: it jumps to a point and waits so the frame can settle before the shot.
 * LiveFotos and StedenFotos first detach the WijkGewisseld and PlaatsGewisseld callbacks and put
 * them back at the end. FotoRonde is reached through LaTourStappen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // Fotoronde langs promenade, plein, inhalen, voertuigen, taxi, doelwit, losse camera en plek aan de noordkant.
        IEnumerator FotoRonde(string map, Vector2Int hart, Vector2 kruis, Action<string> foto)
        {
            // Searches up to 30 rings around hart for a block holding a plot of shape 11, nearest
            // ring first; a miss only logs, so the round carries on.
            Vector2Int? promenade = ZoekCel(hart, c => BlokOp(c.x, c.y).Kavels.Exists(k => k.Vorm == 11), 30);
            if (promenade.HasValue)
            {
                Vector2Int cel = promenade.Value;
                // The same predicate as the search, so Find cannot miss on the cell ZoekCel
                // returned.
                Kavel kavel = BlokOp(cel.x, cel.y).Kavels.Find(k => k.Vorm == 11);
                yield return Kijk(UitRaster(kavel.R.center), 34f, 3f);
                foto("la-promenade");
                yield return null;
            }
            else
            {
                Debug.Log("[Straat foto] la-promenade: geen promenade gevonden");
            }

            // A match is a prop of kind 43, or a prop of kind 10 larger than 3; && binds tighter
            // than ||, so the size test applies only to kind 10.
            Vector2Int? plein = ZoekCel(hart, c => BlokOp(c.x, c.y).Props.Exists(p => p.Soort == 43 || p.Soort == 10 && p.Maat > 3f), 30);
            if (plein.HasValue)
            {
                Vector2Int cel = plein.Value;
                Prop prop = BlokOp(cel.x, cel.y).Props.Find(p => p.Soort == 43 || p.Soort == 10 && p.Maat > 3f);
                // Aims 12 units below the prop in grid y so the prop sits in the frame.
                yield return Kijk(UitRaster(prop.P + new Vector2(0f, -12f)), 40f, 3f);
                foto("la-plein");
                yield return null;
            }
            else
            {
                Debug.Log("[Straat foto] la-plein: geen plein gevonden");
            }

            // Inhalen: sportwagen achter een trage vrachtwagen
            _npcs.Clear();
            // Puts the player in a sports car for the overtaking shot; _npcs was emptied first so
            // only the truck made below is on the road.
            Vervoer = "auto";
            VoertuigSoort = "sportwagen";
            VoertuigKleur = "#1e2a44";
            InVoertuig = true;
            // Starts 0.85 cells west of the crossing. The road profile comes from row round(y/Cel)
            // and column floor(x/Cel), and strook shifts the car sideways onto the middle of the
            // last lane.
            Vector2 start = kruis + new Vector2(-Cel * 0.85f, 0f);
            Wegprofiel profiel = Profiel(Mathf.RoundToInt(start.y / Cel), Mathf.FloorToInt(start.x / Cel), false);
            Vector2 strook = new Vector2(0f, -profiel.Midden(profiel.Stroken - 1));
            _pos = UitRaster(start + strook);
            _hoek = Mathf.Atan2(_as1.y, _as1.x) * Mathf.Rad2Deg;
            _snelheid = 12f;
            // Far-off value written on every jump in this file, so the camera does not compare
            // against the old position.
            _camVorig = new Vector2(1e6f, 1e6f);
            _zoom = 40f;
            _zoomNu = 40f;
            // Puts a truck 22 m ahead in the same last lane. Its speed is then forced down to 4 so
            // the car catches up.
            MaakAutoBij(UitRaster(start + strook + new Vector2(22f, 0f)), StraatVoertuigen.Soort.Vrachtwagen,
                StraatVoertuigen.Kleur(StraatVoertuigen.Soort.Vrachtwagen, 0.3, 0.5), 0, profiel.Stroken - 1);
            // Guarded because MaakAutoBij always adds one Npc, but the list is read by index here.
            if (_npcs.Count > 0)
            {
                Npc vracht = _npcs[_npcs.Count - 1];
                vracht.Snelheid = 4f;
                vracht.Vaart = 4f;
                _npcs[_npcs.Count - 1] = vracht;
            }
            // Routes the car three cells east, past the truck, so the overtaking logic gets a
            // chance to start.
            GaNaar(UitRaster(start + strook + new Vector2(Cel * 3f, 0f)));
            // Runs for 7 seconds of real time. A shot is taken only once Inhalend is true and at
            // least 1.5 s have passed (now > end − 5.5); the 0.6 s wait lets the manoeuvre show.
            float inhaalTot = Time.realtimeSinceStartup + 7f;
            bool ingehaald = false;
            while (Time.realtimeSinceStartup < inhaalTot)
            {
                if (Inhalend && !ingehaald && Time.realtimeSinceStartup > inhaalTot - 5.5f)
                {
                    ingehaald = true;
                    yield return new WaitForSecondsRealtime(0.6f);
                    foto("la-inhalen");
                    Debug.Log(string.Format("[Straat inhalen] bezig: zijwaarts {0:0.0} m, snelheid {1:0.0} m/s", _inhaal, _snelheid));
                }
                yield return null;
            }
            // If no overtaking began in the 7 seconds, a shot is still saved and the state is
            // logged so the round keeps its fixed set of photos.
            if (!ingehaald)
            {
                foto("la-inhalen");
                Debug.Log(string.Format("[Straat inhalen] niet begonnen (zijwaarts {0:0.0} m, snelheid {1:0.0} m/s, op route {2})", _inhaal, _snelheid, OpRoute));
            }
            StopRoute();
            _snelheid = 0f;
            _npcs.Clear();
            InVoertuig = false;

            // Alle voertuigsoorten op een rij
            _toonRij.Clear();
            // The row lies 0.9 cells west of the crossing, 2.2 m inside the road's upper edge.
            Vector2 rij = kruis + new Vector2(-Cel * 0.9f, profiel.Breedte / 2f - 2.2f);
            float x = 0f;
            foreach (StraatVoertuigen.Soort soort in StraatVoertuigen.Alle)
            {
                Vector2 maat = StraatVoertuigen.Maat(soort);
                // x grows by size + 0.8 before and after each vehicle, so each one sits at its
                // centre with a gap. A vehicle 4 long starting from 0 is placed at 4.8, and the
                // next starts from 9.6.
                x += maat.x + 0.8f;
                // Each entry faces east. The colour input x * 0.137 % 1 is a fraction in [0,1)
                // that differs per position.
                _toonRij.Add((soort, UitRaster(rij + new Vector2(x, 0f)), UitRaster(Vector2.right), StraatVoertuigen.Kleur(soort, x * 0.137 % 1d, 0.6)));
                x += maat.x + 0.8f;
            }
            // x is now the full row length, so the two shots frame about 30% and 72% along it.
            yield return Kijk(UitRaster(rij + new Vector2(x * 0.3f, -6f)), 26f, 2f);
            foto("la-voertuigen");
            yield return null;
            yield return Kijk(UitRaster(rij + new Vector2(x * 0.72f, -6f)), 26f, 1.5f);
            foto("la-voertuigen-2");
            yield return null;

            // Scooter
            _toonRij.Clear();
            // The scooter reuses the overtaking start and lane at a close zoom of 16, then drives
            // two cells east for 2.5 s before the shot.
            VoertuigSoort = "scooter";
            VoertuigKleur = "#c8a02a";
            _pos = UitRaster(start + strook);
            _hoek = Mathf.Atan2(_as1.y, _as1.x) * Mathf.Rad2Deg;
            InVoertuig = true;
            _zoom = 16f;
            _zoomNu = 16f;
            _camVorig = new Vector2(1e6f, 1e6f);
            GaNaar(UitRaster(start + strook + new Vector2(Cel * 2f, 0f)));
            yield return new WaitForSecondsRealtime(2.5f);
            foto("la-scooter");
            yield return null;

            // Taxi
            StopRoute();
            InVoertuig = false;
            VoertuigSoort = "";
            VoertuigKleur = "";
            // Stands on foot at a free spot just beside the road's upper edge, clear of the lane.
            _pos = VrijePlekNaast(UitRaster(start + new Vector2(0f, profiel.Breedte / 2f + 3f)));
            _zoom = 34f;
            _zoomNu = 34f;
            _camVorig = new Vector2(1e6f, 1e6f);
            // A target six cells east and two north gives the taxi a route. NeemTaxi is called 1.2
            // s later, once the target is in place.
            ZetDoel(UitRaster(start + new Vector2(Cel * 6f, Cel * 2f)), "Taxitest", "vrij", "");
            yield return new WaitForSecondsRealtime(1.2f);
            NeemTaxi();
            // Each wait loop also ends on its timeout (8 s, 15 s, 25 s), so the shots are taken
            // even if the ride never reaches the next state.
            float wachtTot = Time.realtimeSinceStartup + 8f;
            while (_rit != Rit.Komt && Time.realtimeSinceStartup < wachtTot)
                yield return null;
            yield return new WaitForSecondsRealtime(1f);
            foto("la-taxi-komt");
            yield return null;
            wachtTot = Time.realtimeSinceStartup + 15f;
            while (_rit != Rit.Rijdt && Time.realtimeSinceStartup < wachtTot)
                yield return null;
            yield return new WaitForSecondsRealtime(2f);
            foto("la-taxi-rit");
            Debug.Log(string.Format("[Straat taxi] rit {0}, versnelling {1:0.0}, nog {2:0} m, soort {3}", _rit, _ritVersnelling, RouteMeters, MijnSoort));
            wachtTot = Time.realtimeSinceStartup + 25f;
            while (_rit != Rit.Geen && Time.realtimeSinceStartup < wachtTot)
                yield return null;
            // With no target left, this falls back to _pos and the logged distance is 0.
            Vector2 totDoel = (Doel?.Punt ?? _pos) - _pos;
            Debug.Log(string.Format("[Straat taxi] klaar: rit {0}, afstand tot doel {1:0} m, in voertuig {2}", _rit, totDoel.magnitude, InVoertuig));
            StopRit();
            WisDoel();
            _npcs.Clear();

            // Doelwit: geldtransport
            StraatDoelwit doelwit = new StraatDoelwit
            {
                id = "test-gt",
                soort = "geldtransport",
                naam = "Geldtransport",
                voorraad = 1,
                max = 1,
                haltes = new DoelwitHalte[]
                {
                    Halte(start + new Vector2(Cel * 0.5f, 0f), 0),
                    Halte(start + new Vector2(Cel * 1.5f, 0f), 1),
                    Halte(start + new Vector2(Cel * 2.5f, 0f), 2)
                },
                klussen = new DoelwitKlusInfo[]
                {
                    new DoelwitKlusInfo { id = "groep.geldtransport", naam = "Geldtransport overvallen", kan = true, groepsklus = true }
                }
            };
            // The target list holds only this transport, so the doelwit value 1 given to
            // MaakAutoBij below points to it.
            _doelwitLijst.Clear();
            _doelwitLijst.Add(doelwit);
            _doelwitHalte[0] = 1;
            InVoertuig = false;
            // Places the player 6 m past the first stop, 2 m outside the road's lower edge.
            _pos = UitRaster(start + new Vector2(Cel * 0.5f + 6f, -profiel.Breedte / 2f - 2f));
            _camVorig = new Vector2(1e6f, 1e6f);
            _zoom = 30f;
            // One frame passes after the new position and zoom before the transport is made.
            yield return null;
            MaakAutoBij(UitRaster(start + new Vector2(Cel * 0.5f, -profiel.Midden(profiel.Stroken - 1))), StraatVoertuigen.Soort.Geldtransport,
                StraatVoertuigen.Kleur(StraatVoertuigen.Soort.Geldtransport, 0d, 0.5), 1, profiel.Stroken - 1);
            yield return new WaitForSecondsRealtime(1.2f);
            SchermFoto(map, "la-doelwit");
            // Logs how many NPCs carry a target value and whether the target panel is open.
            Debug.Log(string.Format("[Straat doelwit] in beeld: {0}, paneel {1}", _npcs.FindAll(n => n.Doelwit > 0).Count, _doelwitBij != null));
            yield return null;

            // Losse camera
            _doelwitLijst.Clear();
            _npcs.Clear();
            _zoom = 90f;
            yield return new WaitForSecondsRealtime(1f);
            // Drags from 80% to 10% of the screen height at mid-width to move the camera away from
            // the player.
            SchuifCamera(new Vector2(Screen.width * 0.5f, Screen.height * 0.8f), new Vector2(Screen.width * 0.5f, Screen.height * 0.1f));
            yield return new WaitForSecondsRealtime(1.5f);
            SchermFoto(map, "la-camera-los");
            Debug.Log(string.Format("[Straat camera] los {0}, verschoven {1:0} m", CameraLos, _schuif.magnitude));
            yield return null;
            // Hands the camera back and zeroes the offset so later steps frame the player again.
            CameraTerug();
            _schuif = Vector2.zero;

            // Plek aan de noordkant
            float plekkenTot = Time.realtimeSinceStartup + 8f;
            // Waits up to 8 s for the spots of the current place to arrive; if they never do, the
            // step is skipped.
            while (!_plekkenPer.ContainsKey(PlaatsId) && Time.realtimeSinceStartup < plekkenTot)
                yield return null;
            if (_plekkenPer.TryGetValue(PlaatsId, out StraatPlekken plekken) && plekken.plekken != null)
            {
                // Sorts by squared distance to the place's centre, or to the player when the place
                // is unknown, so the nearest matching spot wins.
                Vector2 hartW = _plaatsen.TryGetValue(PlaatsId, out Plaats plaats) ? plaats.Midden : _pos;
                List<StraatPlek> lijst = new List<StraatPlek>(plekken.plekken);
                lijst.Sort((a, b) => (PlekPunt(a) - hartW).sqrMagnitude.CompareTo((PlekPunt(b) - hartW).sqrMagnitude));
                StraatPlek gevonden = null;
                foreach (StraatPlek plek in lijst)
                {
                    // Only spots with no business set count. Of those, only spots with an entry in
                    // _plekHoog are taken, and the loop stops at the first one.
                    if (string.IsNullOrEmpty(plek.zaak))
                    {
                        PlekPunt(plek);
                        if (_plekHoog.ContainsKey(plek.id))
                        {
                            gevonden = plek;
                            break;
                        }
                    }
                }
                if (gevonden != null)
                {
                    // The camera stands 20 grid units south of the spot. _plekkenHierTijd is reset
                    // before the 1 s wait.
                    yield return Kijk(PlekPunt(gevonden) + UitRaster(new Vector2(0f, -20f)), 45f, 2f);
                    _plekkenHierTijd = 0f;
                    yield return new WaitForSecondsRealtime(1f);
                    foto("la-plek-noord");
                    Debug.Log(string.Format("[Straat plek noord] {0} {1}: marker {2:0} m hoog", gevonden.type, gevonden.id, _plekHoog[gevonden.id]));
                }
                else
                {
                    Debug.Log("[Straat plek noord] geen plek aan een noordkant gevonden");
                }
            }
            // Leaves the player on foot at the default zoom after the round.
            _zoom = 45f;
            Vervoer = "";
            InVoertuig = false;
        }

        // Fotoronde langs live spelers, npc's en de npc-soorten.
        IEnumerator LiveFotos(string map)
        {
            // Waits up to 8 s until at least one live player is known and no NPC work is running;
            // after a timeout it still goes on and checks the count again.
            float wachtTot = Time.realtimeSinceStartup + 8f;
            while ((_live.Spelers.Count == 0 || _npcBezig) && Time.realtimeSinceStartup < wachtTot)
                yield return null;
            // Stippen is read as three values per dot, hence the division by 3.
            Debug.Log(string.Format("[Straat live] {0} spelers, {1} stippen, {2} npc's; ", _live.Spelers.Count, _live.Stippen.Length / 3, _npcPlek.Count)
                + string.Format("websocket {0}, polling {1}", _liveWs != null && _liveWs.Open ? "open" : "dicht", _livePolling));
            // Position, zoom and both change callbacks are kept here and restored at the very end,
            // after the gang photos too.
            Vector2 terugPos = _pos;
            float terugZoom = _zoom;
            Action<string> wijkGewisseld = WijkGewisseld;
            Action<string> plaatsGewisseld = PlaatsGewisseld;
            WijkGewisseld = null;
            PlaatsGewisseld = null;

            if (_live.Spelers.Count > 0)
            {
                yield return Kijk(_pos, 38f, 1.5f);
                SchermFoto(map, "1c-live");
                yield return Meting("live", 240);
                // Linear scan for the player closest to _pos. The outer check guarantees at least
                // one, so dichtst is not null afterwards.
                LiveSpeler dichtst = null;
                foreach (LiveSpeler speler in _live.Spelers.Values)
                {
                    if (dichtst == null || (speler.Pos - _pos).sqrMagnitude < (dichtst.Pos - _pos).sqrMagnitude)
                        dichtst = speler;
                }
                _gekozen = null;
                // Selects that player and requests its details, then waits 1.5 s before shooting
                // the panel.
                _liveKeuze = new LiveKeuze { SpelerId = dichtst.Id };
                HaalLiveInfo(_liveKeuze);
                yield return new WaitForSecondsRealtime(1.5f);
                SchermFoto(map, "1d-live-paneel");
                yield return null;
                _liveKeuze = null;
            }

            if (_npcPlek.Count > 0)
            {
                // Starts from the first entry and keeps any entry nearer to terugPos, by squared
                // distance.
                var (npc, plek, richting) = _npcPlek[0];
                foreach (var kandidaat in _npcPlek)
                {
                    if ((kandidaat.Item2 - terugPos).sqrMagnitude < (plek - terugPos).sqrMagnitude)
                    {
                        npc = kandidaat.Item1;
                        plek = kandidaat.Item2;
                        richting = kandidaat.Item3;
                    }
                }
                // Looks 3 units ahead of the NPC along its direction.
                yield return Kijk(plek + richting * 3f, 30f, 1.5f);
                _liveKeuze = new LiveKeuze { Npc = npc };
                yield return new WaitForSecondsRealtime(0.5f);
                SchermFoto(map, "1e-npc");
                yield return null;
                _liveKeuze = null;

                // The real NPC spots are set aside and swapped for seven tour NPCs, then put back
                // after the shot.
                List<(StraatNpc, Vector2, Vector2)> bewaard = new List<(StraatNpc, Vector2, Vector2)>(_npcPlek);
                _npcPlek.Clear();
                string[] soorten = { "dealer", "heler", "woekeraar", "gokker", "inbreker", "autodief", "vervalser" };
                for (int i = 0; i < soorten.Length; i++)
                {
                    // Spreads them along _as1 at offsets (i − 3) × 4.5, from −13.5 to 13.5 around
                    // the player, all facing −_as2.
                    _npcPlek.Add((new StraatNpc { id = "tour" + i, soort = soorten[i], naam = soorten[i], status = "vrij", hier = true },
                        _pos + _as1 * ((i - 3) * 4.5f), -_as2));
                }
                yield return Kijk(_pos, 26f, 1.2f);
                SchermFoto(map, "1f-npc-soorten");
                yield return null;
                _npcPlek.Clear();
                _npcPlek.AddRange(bewaard);
            }

            yield return BendeFotos(map);
            yield return Kijk(terugPos, terugZoom, 0.3f);
            WijkGewisseld = wijkGewisseld;
            PlaatsGewisseld = plaatsGewisseld;
        }

        // De fotorondes als coroutine; hun stappen staan in FotoTourStappen, GroteStedenTourStappen, BendeFotosStappen en LaTourStappen.
        IEnumerator FotoTour(string map) => new FotoTourStappen(0) { straatwereld = this, map = map };

        IEnumerator GroteStedenTour(string map) => new GroteStedenTourStappen(0) { straatwereld = this, map = map };

        IEnumerator BendeFotos(string map) => new BendeFotosStappen(0) { straatwereld = this, map = map };

        /// <summary>
        /// The hart and kruis passed here are stored on the machine and handed to FotoRonde in its
        /// first step.
        /// </summary>
        IEnumerator LaTour(string map, Action<string> foto, Vector2Int hart, Vector2 kruis)
            => new LaTourStappen(0) { straatwereld = this, map = map, foto = foto, hart = hart, kruis = kruis };

        // Fotoronde langs de tourssteden: per stad een eigen map met het centrum en de tourplekken.
        IEnumerator StedenFotos(string map)
        {
            // Without an API or an open city nothing can be loaded or restored, so the round ends
            // at once.
            if (Api == null || _stad == null) yield break;
            KaartStad oudeStad = _stad;
            string oudeWijk = WijkId;
            Vector2 oudePos = _pos;
            Action<string> wijkGewisseld = WijkGewisseld;
            Action<string> plaatsGewisseld = PlaatsGewisseld;
            WijkGewisseld = null;
            PlaatsGewisseld = null;
            StopRoute();
            InVoertuig = false;
            // Cities load one at a time. The error callback also sets klaar, and the wait gives up
            // after 15 s, so a failed load only skips that city.
            foreach (var (id, naam) in TourSteden)
            {
                KaartStad stad = null;
                bool klaar = false;
                StartCoroutine(Api.Get<KaartStad>("/api/kaart/stad/" + id, s => { stad = s; klaar = true; }, (c, t) => klaar = true));
                float wachtTot = Time.realtimeSinceStartup + 15f;
                while (!klaar && Time.realtimeSinceStartup < wachtTot)
                    yield return null;
                // A city with no districts is logged and skipped before any directory is made.
                if (stad?.wijken == null || stad.wijken.Length == 0)
                {
                    Debug.Log("[Straat stad] " + naam + ": niet geladen");
                    continue;
                }
                // Each city gets its own subdirectory named after it under map.
                string stadMap = System.IO.Path.Combine(map, naam);
                System.IO.Directory.CreateDirectory(stadMap);
                // Opens the city with an empty district id and clears the NPCs left from the
                // previous city.
                Open(stad, "");
                _npcs.Clear();
                LogStad(naam);
                Vector2Int hart = HartCel();
                // Aims at the middle of the centre cell: cell (2, 3) with Cel 100 gives (250,
                // 350).
                yield return Kijk(UitRaster(new Vector2((hart.x + 0.5f) * Cel, (hart.y + 0.5f) * Cel)), 45f, 2.5f);
                Foto("centrum", stadMap);
                yield return null;
                float plekkenTot = Time.realtimeSinceStartup + 8f;
                while (!_plekkenPer.ContainsKey(PlaatsId) && Time.realtimeSinceStartup < plekkenTot)
                    yield return null;
                foreach (string type in TourPlekken)
                {
                    // Types that SpringNaarPlekType cannot reach are skipped without a photo.
                    if (!SpringNaarPlekType(type)) continue;
                    yield return new WaitForSecondsRealtime(2.5f);
                    Foto(type, stadMap);
                    yield return null;
                }
                WisDoel();
            }
            // Reopens the city and district that were open before and puts the player back at the
            // old position.
            Open(oudeStad, oudeWijk);
            _pos = oudePos;
            _camVorig = new Vector2(1e6f, 1e6f);
            _npcs.Clear();
            _zoom = 45f;
            WijkGewisseld = wijkGewisseld;
            PlaatsGewisseld = plaatsGewisseld;
        }

        // Zet de speler, en dus de camera, op een wereldpunt met deze zoom en wacht dan wacht
        // seconden echte tijd.
        IEnumerator Kijk(Vector2 punt, float zoom, float wacht)
        {
            // Writes both the target and the current zoom, so the view does not ease in during the
            // wait.
            _pos = punt;
            _camVorig = new Vector2(1e6f, 1e6f);
            _zoom = zoom;
            _zoomNu = zoom;
            yield return new WaitForSecondsRealtime(wacht);
        }

        // De dichtstbijzijnde cel rond hart die past, in ringen tot straal gezocht; null als er geen is.
        Vector2Int? ZoekCel(Vector2Int hart, Func<Vector2Int, bool> past, int straal)
        {
            // Ring r covers the cells at Chebyshev distance r: ring 0 is hart itself and ring 1
            // its eight neighbours. The loops visit the full square, but the && means past is
            // called only on the ring's border. Within a ring, order runs by dx then dy from the
            // negative side.
            for (int ring = 0; ring <= straal; ring++)
                for (int dx = -ring; dx <= ring; dx++)
                    for (int dy = -ring; dy <= ring; dy++)
                        if (Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy)) == ring && past(new Vector2Int(hart.x + dx, hart.y + dy)))
                            return new Vector2Int(hart.x + dx, hart.y + dy);
            // Reached only after every ring up to straal failed; with straal 30 that is a 61 × 61
            // square.
            return null;
        }

        // Een auto op de weg langs de eerste as (oostwaarts) bij pos, in strook baan; doelwit is
        // 1 + de plaats in _doelwitLijst, of 0.
        void MaakAutoBij(Vector2 pos, StraatVoertuigen.Soort soort, Color kleur, int doelwit, int baan)
        {
            // The cell column is floor(x/Cel) but the row is round(y/Cel), which picks the
            // east-west road line nearest the point.
            Vector2 r = NaarRaster(pos);
            var n = new Npc
            {
                Auto = true,
                Baan = (byte)baan,
                Soort = (byte)soort,
                Snelheid = StraatVoertuigen.Snelheid(soort),
                Kleur = kleur,
                Doelwit = doelwit,
            };
            // The road segment runs east from that cell. T is the eastward distance from the
            // segment start, held within 0..Lengte.
            ZetStrook(ref n, new Vector2Int(Mathf.FloorToInt(r.x / Cel), Mathf.RoundToInt(r.y / Cel)), Vector2Int.right);
            n.T = Mathf.Clamp(r.x - n.P0.x, 0f, n.Lengte);
            // Position and heading come from the curve at fraction T / Lengte; heading is
            // normalised after conversion back to world space.
            n.Pos = UitRaster(Boog(n.P0, n.P1, n.P2, n.T / n.Lengte));
            n.Richting = UitRaster(BoogRaak(n.P0, n.P1, n.P2, n.T / n.Lengte)).normalized;
            n.Vaart = n.Snelheid;
            // Kinds from 14 up get their first stop from HalteVoor.
            if (n.Soort >= 14) n.Halte = HalteVoor(n, 0);
            _npcs.Add(n);
        }

        // De cel onder het midden van de geopende plaats.
        Vector2Int HartCel()
        {
            // Falls back to the world origin when the current place is not in _plaatsen. A centre
            // of (250, −30) in grid units with Cel 100 gives cell (2, −1).
            Vector2 rc = NaarRaster(_plaatsen.TryGetValue(PlaatsId, out Plaats plaats) ? plaats.Midden : Vector2.zero);
            return new Vector2Int(Mathf.FloorToInt(rc.x / Cel), Mathf.FloorToInt(rc.y / Cel));
        }

        void LogStad(string code)
        {
            // plaats may stay null, in which case type and size print empty.
            _plaatsen.TryGetValue(PlaatsId, out Plaats plaats);
            Debug.Log(string.Format("[Straat stad] {0}: {1}, {2} {3}, {4} wijken, cel {5:0} m, {6}rijden", code, _stad.naam, plaats?.Type, plaats?.Grootte,
                _wijken.Count, Cel, Linksrijden ? "links" : "rechts"));
        }

        string BlokInfo(Vector2Int c)
        {
            // Builds one log line with the block's district and specialty, the cell's type, grid
            // and height, and the counts of plots and props. The rural and favela flags are added
            // only when set.
            Blok blok = BlokOp(c.x, c.y);
            CelBeeld beeld = CelBeeldVan(c.x, c.y);
            return string.Format("cel {0}, wijk {1} ({2}), {3} {4}, hoogte {5:0} m, {6} kavels, {7} props{8}{9}", c, blok.Wijk?.Wijk.naam ?? "-",
                blok.Wijk?.Wijk.specialiteit, beeld.Type, beeld.Raster, beeld.Hoogte, blok.Kavels.Count, blok.Props.Count,
                blok.Land ? ", platteland" : "", blok.Favela ? ", favela" : "");
        }

        private sealed partial class LaTourStappen
        {
            /// <summary>
            /// The photo round itself is FotoRonde, with the parameters in another order; this
            /// machine runs it as one nested coroutine.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                // State 0 hands FotoRonde's enumerator out as Current and returns true, so the
                // running coroutine steps into it. State 1 and any other state end the sequence.
                switch (staat)
                {
                    default: return false;
                    case 0:
                        staat = -1;
                        huidig = straatwereld.FotoRonde(map, hart, kruis, foto);
                        staat = 1;
                        return true;
                    case 1:
                        staat = -1;
                        return false;
                }
            }

            /// <summary>
            /// Both Current getters return the nested FotoRonde enumerator once the first step has
            /// run.
            /// </summary>
            object IEnumerator<object>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return huidig;
                }
            }

            [System.Diagnostics.DebuggerHidden]
            void IEnumerator.Reset()
            {
                // This enumerator cannot be restarted; a new one comes from LaTour.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return huidig;
                }
            }
        }
    }
}
