/*
 * Drives the game's main screen. It switches between the connect, name, map, game and street
 * views, sends player requests to the server and folds each reply into local state, then draws the
 * IMGUI every frame. Requests pass through Doe, which uses _bezig to keep one request coroutine in
 * flight; while a refresh runs, one further request is parked in _naVerzoek or _naVerversing.
 * Replies land in Ontvang, which updates the countdown via KlokBijsturen, schedules the next
 * refresh and reveals new results; failures land in Mislukt. OnGUI calls TekenGui, optionally
 * measuring its allocations for MeetGc, and open overlay layers hide input from the screen beneath
 * by retyping the current event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using VeltaVan.Kaart;
using VeltaVan.Net;
using VeltaVan.Straat;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het hele scherm: schakelt met <see cref="Scherm"/> tussen verbinden,
    /// naamkeuze, kaart, spel en straat.
    /// </summary>
    public sealed partial class Spelscherm : MonoBehaviour
    {
        /// <summary>
        /// Switches screens and brings map, street and panel state in line. The street closes only
        /// when leaving Spel or Straat for a screen that is neither. The map opens when the target
        /// is Startplek or Kaart and the current screen is not, and closes on the reverse move, so
        /// moving between Startplek and Kaart neither reopens nor closes it. All child objects are
        /// deactivated first.
        /// </summary>
        private void NaarScherm(Scherm scherm)
        {
            bool werVooraf = scherm == Scherm.Startplek || scherm == Scherm.Kaart;
            bool werNu = _scherm == Scherm.Startplek || _scherm == Scherm.Kaart;
            bool straNu = scherm == Scherm.Spel || scherm == Scherm.Straat;
            if ((_scherm == Scherm.Spel || _scherm == Scherm.Straat) && !straNu) _straat.Sluit();
            _scherm = scherm;
            foreach (Transform t in transform) t.gameObject.SetActive(false);

            // The map takes input on every screen except Spel.
            _kaart.Interactief = (scherm != Scherm.Spel);
            _kaartscherm.Kiezen = (scherm == Scherm.Startplek);
            // Startplek starts with no own district; other screens use the player's district, or
            // empty when there is no player or location yet.
            _kaart.EigenWijk = scherm == Scherm.Startplek ? "" : (_ik?.locatie?.wijk ?? "");
            if (werVooraf && !werNu) _kaart.Open(_api);
            else if (!werVooraf && werNu) _kaart.Sluit();
            if (straNu) ZorgVoorStraat();
            // On Kaart with a player, LaadInvloed runs with null and the map is recorded as opened
            // for the first-time hints.
            if (scherm == Scherm.Kaart && _ik != null) { LaadInvloed(null); _kennis.Geopend("kaart"); }
            if (scherm == Scherm.Spel && _ik != null) _familia.Ververs();
            // Centres the map on the player's country, province, city and district.
            if (scherm == Scherm.Kaart && _ik?.locatie != null)
            {
                var loc = _ik.locatie;
                _kaart.NaarStad(loc.land_id, loc.provincie_id, loc.stad_id, loc.wijk);
            }
        }

        /// <summary>
        /// Runs in two passes. With no server chosen it first runs Api.KiesServer, stores the
        /// result and calls itself again. It then fetches game info from /api/spel, sets the round
        /// hour and opens the menu. On failure the error text is shown and the server choice is
        /// reset, so the next call picks a server again.
        /// </summary>
        private void Verbind()
        {
            NaarScherm(Scherm.Verbinden);
            _melding = Taal.T("verbinden");
            _bezig = true;

            if (!_serverGekozen)
            {
                StartCoroutine(Api.KiesServer(server =>
                {
                    _api.ZetServer(server);
                    _serverGekozen = true;
                    Verbind();
                }));
                return;
            }

            StartCoroutine(_api.Get<Spelinfo>("/api/spel", info =>
            {
                _info = info;
                Opmaak.Ronde(info.ronde_uur);
                OpenMenu(true);
                // Without a stored token there is no player to fetch, so the flow ends with the
                // menu open.
                if (string.IsNullOrEmpty(_api.Token))
                {
                    _bezig = false;
                    _melding = "";
                    return;
                }
                // _bezig must be cleared before Haal, because Doe drops requests while busy.
                _bezig = false;
                Haal("/api/ik");
            }, (code, tekst) => { _bezig = false; _melding = tekst; _serverGekozen = false; }));
        }

        /// <summary>
        /// Reads _info, so it relies on Verbind having loaded game info. If no points are assigned
        /// yet and backgrounds exist, the first background is selected as the default.
        /// </summary>
        private void NieuwPersonage()
        {
            _bezig = false;
            _melding = "";
            if (_verdeling.Count == 0 && _info.achtergronden.Length != 0)
                KiesAchtergrond(_info.achtergronden[0]);
            NaarScherm(Scherm.Naam);
        }

        /// <summary>
        /// GET of the player state; the reply goes to Ontvang and a failure goes to Mislukt.
        /// </summary>
        private void Haal(string pad)
        {
            Doe(_api.Get<Ik>(pad, Ontvang, Mislukt));
        }

        private void Actie(string pad)
        {
            // While a refresh is in flight the path is parked in _naVerversing instead of sent; a
            // later call overwrites it, so only the last parked action is kept. Otherwise it is a
            // POST with no body.
            if (_bezig && _verversing) { _naVerversing = pad; return; }
            Doe(_api.Post<Ik>(pad, null, Ontvang, Mislukt));
        }

        /// <summary>Gekozen plek meegeven met de eigen positie; zonder plek alleen
        /// de positie.</summary>
        private string Positie(string plekId = null)
        {
            // Builds the query string from the player's street position. The invariant culture and
            // the "R" round-trip format give a decimal point and full precision under any locale.
            // For example, plek "w12" at lon 4.9 and lat 52.37 gives
            // "?plek=w12&lon=4.9&lat=52.37"; without a plek it gives "?lon=4.9&lat=52.37".
            var (lon, lat) = _straat.PositieLonLat();
            var cult = CultureInfo.InvariantCulture;
            string kop = string.IsNullOrEmpty(plekId)
                ? "?"
                : "?plek=" + UnityEngine.Networking.UnityWebRequest.EscapeURL(plekId) + "&";
            return kop
                + "lon=" + lon.ToString("R", cult)
                + "&lat=" + lat.ToString("R", cult);
        }

        /// <summary>Een klus op een werkplek die in beeld staat.</summary>
        private void KlusOpPlek(string klusId, string plekId)
        {
            // Groepsklussen gaan via het groepsvenster.
            if (klusId.StartsWith("groep.")) { SluitVensters(); _samen.Starten(klusId, plekId, ""); return; }
            // _plekkenNa makes Ontvang reload the street places once the reply arrives; _lijstVuil
            // marks the job list for rebuilding.
            _plekkenNa = true;
            _lijstVuil = true;
            // The street target is dropped when it points at this place, since the job starts
            // here.
            if (_straat.Doel != null && _straat.Doel.PlekId == plekId) _straat.WisDoel();
            Actie("/api/klussen/" + klusId + Positie(plekId));
        }

        /// <summary>Afkoelen, eventueel op een gekozen plek.</summary>
        private void Afkoelen(string actie, string plekId)
        {
            // Places are reloaded afterwards only when cooling down at a place; without a place no
            // position is sent at all.
            _plekkenNa = !string.IsNullOrEmpty(plekId);
            Actie("/api/afkoelen/" + actie
                + (string.IsNullOrEmpty(plekId) ? "" : Positie(plekId)));
        }

        /// <summary>Een klus op de genoemde wagen, alleen of als groep.</summary>
        private void DoelwitKlus(string wagenId, string klusId, bool groep)
        {
            // Group jobs go to the group window with an empty place and the wagon id as the third
            // argument, returning before any request is sent. Solo jobs are posted with the wagon
            // id as the plek in the query.
            if (groep)
            {
                // Soms minuten wachten op de anderen: vensters dicht, het groepsvenster neemt het over.
                SluitVensters();
                _samen.Starten(klusId, "", wagenId);
                return;
            }
            _lijstVuil = true;
            Actie("/api/klussen/" + klusId + Positie(wagenId));
        }

        /// <summary>Het doel van een aanbod in de straat aanwijzen.</summary>
        private void AanbodErheen(Aanbod a)
        {
            // Needs an offer whose target exists and an active street view.
            if (a?.doel == null || !a.doel.Bestaat || !_straat.Actief) return;
            _straat.ZetAanbodDoel(a.doel.lon, a.doel.lat, a.doel.naam);
        }

        private void AanbodHier()
        {
            // The wind vane is cleared before the accept is sent, with the current position only.
            _straat.WisAanbodDoel();
            Actie("/api/aanbod/aannemen" + Positie());
        }

        /// <summary>
        /// Handles a chosen job row. A row that can run is performed. Otherwise an Erheen row walks
        /// the street to the wagon or place, and a row with neither flag does nothing. For wagon
        /// rows, the "groep." prefix decides between group and solo.
        /// </summary>
        private void KlusUitLijst(KlusRij kl)
        {
            if (kl.Kan)
            {
                // Met wagen een klus op die wagen, anders op de plek, en zonder plek
                // laat de server kiezen.
                if (kl.Wagen) DoelwitKlus(kl.PlekId, kl.Id, kl.Id.StartsWith("groep."));
                else if (!string.IsNullOrEmpty(kl.PlekId)) KlusOpPlek(kl.Id, kl.PlekId);
                else Actie("/api/klussen/" + kl.Id);
            }
            else if (kl.Erheen && kl.Wagen)
            {
                // Eerst naar de wagen lopen; wie de wagen niet kan vinden krijgt de melding.
                if (!_straat.Actief || !_straat.GaNaarWagen(kl.PlekId, kl.Lon, kl.Lat, kl.PlekLabel))
                    _melding = Taal.T("plek_laden");
            }
            else if (kl.Erheen && !_straat.GaNaarPlek(kl.PlekId, kl.PlekLabel))
                _melding = Taal.T("plek_laden");
        }

        /// <summary>
        /// The single gate for server requests. While a refresh is in flight and no action is
        /// parked, the request is stored in _naVerzoek, replacing any earlier one. In any other
        /// busy state the request is dropped and its callbacks never run. Otherwise _bezig is set
        /// and the coroutine started; Ontvang and Mislukt clear _bezig again.
        /// </summary>
        private void Doe(IEnumerator verzoek)
        {
            if (_bezig && _verversing && _naVerversing == null) { _naVerzoek = verzoek; return; }
            if (_bezig) return;
            _bezig = true;
            StartCoroutine(verzoek);
        }

        private void Ontvang(Ik ik)
        {
            _bezig = false;
            // Remembered up front, so NaVerversing at the end runs only for a reply that belonged
            // to a refresh.
            bool opverversing = _verversing;
            // Places are reloaded once per request that asked for it, then the flag is cleared.
            if (_plekkenNa) { _plekkenNa = false; _straat.VernieuwPlekken(); }
            // Geen aanbod meer: het windvaantje hoort weg, anders wijst het zinloos.
            if (ik.aanbod == null || !ik.aanbod.aanwezig) _straat.WisAanbodDoel();
            // The list is rebuilt on the first reply, or when status or money changed.
            if (_ik == null || _ik.status != ik.status || _ik.geld != ik.geld) _lijstVuil = true;
            _ik = ik;
            _kennis.Bijwerken(ik);
            // The night report is requested on the first reply only; the flag is not cleared here.
            if (!_nachtGevraagd) { _nachtGevraagd = true; _krant.LaadNachtrapport(); }
            // Nieuwe straat: oude voorkeur vergeten
            if (_sortVoor != ik.straatnaam) { _sortVoor = ik.straatnaam; _sortering = Sortering.Geen; _lijstVuil = true; }
            if (!string.IsNullOrEmpty(ik.melding)) _melding = ik.melding;
            // The next refresh is due KlusVerversen seconds after this reply while a job is
            // active, and Verversen seconds otherwise.
            _opgehaald = Time.realtimeSinceStartup;
            KlokBijsturen(ik);

            _volgendeVerversing = _opgehaald + (ik.klus.actief ? KlusVerversen : Verversen);
           // Moves to Spel after connecting or creating a character, but not while Spel, Kaart or
           // Straat is shown or the menu is open.
           if (_scherm != Scherm.Spel && _scherm != Scherm.Kaart && _scherm != Scherm.Straat && !_menu) NaarScherm(Scherm.Spel);
            if (_melding == Taal.T("verbinden")) _melding = "";
            // A result is shown only when its number differs from the last one seen. A negative
            // _gezienUitslag means nothing has been seen yet, so the first result is recorded
            // silently instead of replayed. For example, with -1 and result 7, 7 is stored without
            // display; a later result 8 is shown.
            if (ik.laatste.aanwezig && ik.laatste.nummer != _gezienUitslag)
            {
                if (_gezienUitslag >= 0)
                {
                    // A failed result with breuk below 1 starts the break effect for BreukDuur
                    // seconds.
                    bool breuk = !ik.laatste.gelukt && ik.laatste.breuk < 1f;
                    if (breuk) _breukTot = Time.realtimeSinceStartup + BreukDuur;
                    ToonUitslag(breuk);
                }
                _gezienUitslag = ik.laatste.nummer;
            }
            else if (_gezienUitslag < 0) _gezienUitslag = 0;
            if (opverversing) NaVerversing();
        }

        /// <summary>
        /// Clears busy and every queued request so nothing stays blocked, and retries the refresh 5
        /// seconds later. A 401 drops the token and player and returns to character creation; other
        /// codes show the server text.
        /// </summary>
        private void Mislukt(long code, string tekst)
        {
            _bezig = false;
            _verversing = false;
            _naVerzoek = null;
            _naVerversing = null;
            _kaartscherm.Bezig = false;
            _volgendeVerversing = Time.realtimeSinceStartup + 5f;
            if (code == 401)                 // sleutel niet (meer) geldig
            {
                _api.Token = "";
                _ik = null;
                NieuwPersonage();
                return;
            }
            _melding = tekst;
        }

        private void MaakPersonage(WijkVorm wijk)
        {
            // Sends the trimmed street name, only the stats with more than zero points, the
            // district id and the self-image.
            var nieuw = new VeltaVan.Net.NieuwPersonage
            {
                straatnaam = _straatnaam.Trim(),
                verdeling = _verdeling.Where(p => p.Value > 0)
                    .Select(p => new Punten { stat = p.Key, punten = p.Value })
                    .ToArray(),
                wijk = wijk.id,
                zelfbeeld = _zelfbeeld,
            };
            // On success the token is stored and _gezienUitslag is set to 0 before Ontvang, so the
            // new character's first result is shown rather than swallowed; then the intro starts.
            _kaartscherm.Bezig = true;
            Doe(_api.Post<NieuwAntwoord>("/api/spelers", nieuw,
                (NieuwAntwoord antwoord) =>
                {
                    _kaartscherm.Bezig = false;
                    _api.Token = antwoord.token;
                    _gezienUitslag = 0;
                    Ontvang(antwoord.ik);
                    _intro = true;
                    Sfeer.ResetIntro();
                },
                (long code, string tekst) =>
                {
                    // After Mislukt, a 409, or a 422 whose text lacks "wijk", returns to the name
                    // screen; other errors leave the screen as it is.
                    Mislukt(code, tekst);
                    // Naam bezet of ongeldig: terug naar het naamscherm.
                    if (code == 409 || (code == 422 && !tekst.Contains("wijk")))
                        NaarScherm(Scherm.Naam);
                }));
        }

        /// <summary>
        /// Does nothing for the current language. On the connect screen it reconnects unless a
        /// request is running. Otherwise it refetches game info, ignoring errors, makes a refresh
        /// due at once, and redraws the map on the map screens.
        /// </summary>
        private void WisselTaal(string taal)
        {
            if (taal == Taal.Huidig) return;
            Taal.Kies(taal);

            // Nog aan het verbinden: opnieuw, in de nieuwe taal
            if (_scherm == Scherm.Verbinden)
            {
                if (!_bezig) Verbind();
                return;
            }

            // Spelinfo opnieuw ophalen in de nieuwe taal
            StartCoroutine(_api.Get<Spelinfo>("/api/spel", (Spelinfo info) => { _info = info; Opmaak.Ronde(info.ronde_uur); }, (code, tekst) => { }));
            _melding = "";
            _volgendeVerversing = 0f;
            _kaartscherm.TaalVeranderd();
            if (_scherm == Scherm.Startplek || _scherm == Scherm.Kaart) _kaart.Vernieuw();
        }

        /// <summary>
        /// Identity of the running countdown. An active job gives "klus:id:total", so the same job
        /// with a new total counts as a new timer. The hospital, cell and travel statuses give
        /// "status:" plus the status; anything else gives an empty key, meaning no timer.
        /// </summary>
        private static string TimerSleutel(Ik ik)
        {
            if (!ik.klus.actief)
                return ik.status is "ziekenhuis" or "cel" or "onderweg" ? "status:" + ik.status : "";
            return $"klus:{ik.klus.id}:{ik.klus.seconden_totaal}";
        }

        /// <summary>
        /// A new key sets both shown and target end to now plus the seconds left and fixes the
        /// total, at least 1. With the same key, the target moves only when the server's end
        /// differs from the shown end by more than KlokMarge; KlokOver then glides toward it. An
        /// empty key clears _eindSleutel, which makes Timer return null.
        /// </summary>
        private void KlokBijsturen(Ik ik)
        {
            float nu = Time.realtimeSinceStartup;
            string sleutel = TimerSleutel(ik);
            if (sleutel.Length == 0) { _eindSleutel = ""; return; }

            int over = ik.klus.actief ? ik.klus.seconden_over : ik.status_seconden;
            float doel = nu + over;
            if (sleutel != _eindSleutel)
            {
                _eindSleutel = sleutel;
                _eind = _eindDoel = doel;
                _eindTotaal = ik.klus.actief ? Math.Max(1, ik.klus.seconden_totaal) : Math.Max(1, over);
            }
            else if (Mathf.Abs(doel - _eind) > KlokMarge)
                _eindDoel = doel;        // niet springen: naar het nieuwe eind toe
            // Restarts the elapsed time that KlokOver counts from.
            _klokTik = nu;
        }

        /// <summary>
        /// Moves the shown end toward the target by at most KlokGlij times the time since the last
        /// call, then returns the seconds left, never below zero. Each call advances _klokTik, so
        /// the glide depends on how often it is called.
        /// </summary>
        private float KlokOver()
        {
            float nu = Time.realtimeSinceStartup;
            float telt = Mathf.Max(0f, nu - _klokTik);
            _klokTik = nu;
            // Het eind schuift geleidelijk naar het nieuwe doel, zodat de balk niet springt.
            if (!Mathf.Approximately(_eind, _eindDoel))
                _eind = Mathf.MoveTowards(_eind, _eindDoel, KlokGlij * telt);
            return Mathf.Max(0f, _eind - nu);
        }

        /// <summary>
        /// Null with no player, no timer, or a player key that differs from the one the clock was
        /// set for. Seconds left are rounded up: 4.2 shows as 5.
        /// </summary>
        private (int over, int totaal)? Timer()
        {
            if (_ik == null || _eindSleutel.Length == 0 || TimerSleutel(_ik) != _eindSleutel)
                return null;
            return (Mathf.CeilToInt(KlokOver()), (int)_eindTotaal);
        }

        /// <summary>
        /// Without measuring it only draws. When measuring, the change in GC.GetTotalMemory around
        /// TekenGui is added to _gcBytes. A negative change means a collection ran in between, so
        /// that pass is counted as skipped instead of added.
        /// </summary>
        private void OnGUI()
        {
            if (!_meten) { TekenGui(); return; }
            // Tot hier de GC-opeenhoping van het hele spel (tot en met het vorige
            // frame); daarna wat het tekenen zelf eraan toevoegt.
            long voor = System.GC.GetTotalMemory(false);
            TekenGui();
            long na = System.GC.GetTotalMemory(false) - voor;
            if (na >= 0) _gcBytes += na; else _gcOvergeslagen++;   // GC-rondes aan deze kant
            // Meer dan één OnGUI-aanroep per frame (het Event-spel) telt als één
            // frame: we meten bytes per frame, niet per doorloop.
            if (Time.frameCount != _gcLaatsteFrame)
            {
                _gcLaatsteFrame = Time.frameCount;
                _gcFrames++;
            }
        }

        /// <summary>Meet een paar seconden hoeveel geheugen OnGUI per frame aanmaakt
        /// en schrijft de uitslag weg.</summary>
        private IEnumerator MeetGc(string map, string naam, float seconden = 6f)
        {
            yield return new WaitForSecondsRealtime(1f);   // even inspelen, buiten de meting
            _gcBytes = 0; _gcFrames = 0; _gcOvergeslagen = 0;
            _meten = true;
            int gcVoor = GC.CollectionCount(0);
            float tijd = Time.realtimeSinceStartup;
            yield return new WaitForSecondsRealtime(seconden);
            _meten = false;
            long perFrame = _gcFrames > 0 ? _gcBytes / _gcFrames : 0;
            int gc = GC.CollectionCount(0) - gcVoor;
            // The 0.01 floor keeps the division defined for an elapsed time of zero.
            float fps = _gcFrames / Mathf.Max(0.01f, Time.realtimeSinceStartup - tijd);
            string uitslag =
                $"[Meting] {naam}: ±{perFrame} bytes/frame in OnGUI over {_gcFrames} frames ({fps:0} fps, {_gcOvergeslagen} met GC overgeslagen); "
                + $"GC-rondes {gc} (elke {(gc > 0 ? (float)_gcFrames / gc : 0f):0.0} frames)";
            Debug.Log(uitslag);
            File.AppendAllText(Path.Combine(map, "meting.txt"), uitslag + "\n");
        }

        /// <summary>
        /// Caches the red-wrapped message. The check is by reference, so a new string instance,
        /// even with equal text, counts as new and restarts the fade timer.
        /// </summary>
        private string MeldingRood()
        {
            if (!ReferenceEquals(_meldingVan, _melding))
            {
                _meldingVan = _melding;
                _meldingRood = "<color=#e07a62>" + _melding + "</color>";
                _meldingSinds = Time.realtimeSinceStartup;
                _meldingRoodB = -1f;                       // nieuwe melding: opnieuw afstemmen
            }
            return _meldingRood;
        }

        /// <summary>Toont de melding boven het kaartpaneel, zo breed als het past
        /// zonder andere vlakken te raken. Geeft de plek, of zero.</summary>
        private Rect TekenMelding(Rect vak, float onder, IReadOnlyList<Rect> bezet)
        {
            if (string.IsNullOrEmpty(_melding)) return Rect.zero;
            string rood = MeldingRood();
            float sinds = Time.realtimeSinceStartup - _meldingSinds;
            if (ReferenceEquals(_meldingWeg, _melding) || sinds > MeldingDuur) return Rect.zero;

            float sluiter = Mathf.Max(28f, Aanraak.Tik(28f));
            Rect plek = default;
            float breedte = 0f, hoog = 0f;
            bool ruimte = false;
            foreach (float webreedte in new[] { 360f, 300f, 240f })
            {
                float b = Mathf.Min(vak.width - 16f, webreedte);
                if (b < 160f) continue;
                // Text width is the box width minus 30 and the close button. With a 400-wide area
                // and a 28 button: b=360, so the text gets 302.
                breedte = b - 30f - sluiter;
                (rood, _meldingRoodH) = MeldingOpmaak(breedte);
                hoog = Mathf.Max(_meldingRoodH + 16f, sluiter + 8f);
                if (PlekVoorMelding(vak, onder, b, hoog, bezet, out plek)) { ruimte = true; break; }
            }
            // Stays zero only when every candidate width was under 160, that is, an area narrower
            // than 176.
            if (breedte <= 0f) return Rect.zero;
            if (!ruimte)
                plek = new Rect(vak.center.x - plek.width / 2f, vak.y + 4f, plek.width, hoog);

            // Fades in over 0.2 s and out over the last 0.8 s; at 0.1 s alpha is 0.5.
            float fade = Mathf.Clamp01(Mathf.Min(sinds / 0.2f, (MeldingDuur - sinds) / 0.8f));
            var heen = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, fade);
            Stijl.PaneelVlak(plek, Stijl.PaneelVol);
            Stijl.Vlak(new Rect(plek.x, plek.y, 3f, plek.height), Stijl.Rood);
            GUI.Label(new Rect(plek.x + 14f, plek.y + (hoog - _meldingRoodH) / 2f, breedte - 12f, _meldingRoodH), rood, Stijl.Tekst);
            // Dismissing stores the message instance, so it stays hidden until _melding is
            // replaced.
            if (GUI.Button(new Rect(plek.xMax - sluiter - 6f, plek.y + (hoog - sluiter) / 2f, sluiter, sluiter), "×", Stijl.KnopKlein))
                _meldingWeg = _melding;
            GUI.color = heen;
            return plek;
        }

        /// <summary>De melding zo inkorten dat ze binnen de gegeven breedte in
        /// drie regels past, dan in rood pakken.</summary>
        private (string rood, float hoogte) MeldingOpmaak(float binnen)
        {
            if (!ReferenceEquals(_meldingOpmaakVan, _melding))
            {
                _meldingOpmaakVan = _melding;
                _meldingOpmaak.Clear();          // tekst veranderd: opnieuw zetten
            }
            int sleutel = Mathf.RoundToInt(binnen);
            if (_meldingOpmaak.TryGetValue(sleutel, out var gemeten)) return gemeten;

            float max = Stijl.Tekst.CalcHeight(new GUIContent(string.Join("\n", Enumerable.Repeat("A", MeldingRegels))), binnen) + 1f;
            string[] woorden = _melding.Split(' ');
            int tot = woorden.Length;
            string tekst = _melding;
            // Meten op de breedte van het label zelf (binnen - 12).
            while (tot > 1 && Stijl.Tekst.CalcHeight(new GUIContent(tekst), binnen - 12f) > max)
                tekst = string.Join(" ", woorden, 0, --tot).TrimEnd(',', '.', ':', ';') + "…";
            gemeten = ($"<color=#e07a62>{tekst}</color>", Mathf.Max(Stijl.Tekst.CalcHeight(new GUIContent(tekst), binnen - 12f) + 4f, 20f));
            _meldingOpmaak[sleutel] = gemeten;
            return gemeten;
        }

        /// <summary>Zoekt een vrije plek voor de melding, zo dicht mogelijk bij
        /// het midden.</summary>
        private static bool PlekVoorMelding(Rect vak, float onder, float breed, float hoog,
            IReadOnlyList<Rect> bezet, out Rect plek)
        {
            // Boven de kaart: horizontaal wat past, vanuit het midden
            var plekjes = new List<float>();
            // Candidate x positions every 12 units from the left margin, plus the exact right
            // edge, sorted by how far the box centre lies from the area centre.
            for (float x = vak.x + 8f; x <= vak.xMax - 8f - breed; x += 12f) plekjes.Add(x);
            plekjes.Add(vak.xMax - 8f - breed);             // precies uiterst rechts
            plekjes.Sort((a, b) => Mathf.Abs(a + breed / 2f - vak.center.x).CompareTo(Mathf.Abs(b + breed / 2f - vak.center.x)));
            // Rows run from just above onder upward in steps of 6. Every x is tried in a row
            // before moving up, so a lower row wins over a more central spot higher up. A spot
            // counts as free when it keeps 6 units from every occupied rectangle.
            for (float y = onder - hoog; y >= vak.y + 4f; y -= 6f)
                foreach (float x in plekjes)
                {
                    plek = new Rect(x, y, breed, hoog);
                    if (!Indeling.Raakt(plek, bezet, 6f, out _)) return true;
                }
            // Geen vrije plaats: gecentreerd boven de onderrand
            plek = new Rect(vak.center.x - breed / 2f, onder - hoog, breed, hoog);
            return false;
        }

        /// <summary>
        /// Draws in layers: the intro can take the whole frame, the menu background sits behind the
        /// pre-game screens, then the current screen, then overlays on top in a fixed order.
        /// </summary>
        private void TekenGui()
        {
            GUI.depth = 0;
            Stijl.Laad();
            Hulp.NieuweRonde();
            float breedte = Stijl.Schaal();
            bool paneelScherm = _scherm is Scherm.Startplek or Scherm.Kaart;

            // Openingsscène van de thuisstad
            if (_intro && _ik != null)
            {
                // When TekenIntro returns true the rest of the frame is skipped; its callback ends
                // the intro.
                if (Sfeer.TekenIntro(breedte, _achtergrondId, _ik.locatie?.stad ?? "", () => _intro = false))
                    return;
            }

            // Menuachtergrond achter verbinden, naamkeuze en achtergrondkeuze
            if (_scherm == Scherm.Verbinden || _scherm == Scherm.Naam || _scherm == Scherm.Achtergrond)
                TekenMenuAchtergrond(breedte);

            // Ligt er een laag over het scherm, dan krijgt wat eronder staat geen invoer.
            var gebeurtenis = Event.current;
            var soort = gebeurtenis.type;
            // While a layer is open, input events are retyped to Ignore so controls underneath
            // don't react. The type is restored before the layers themselves are drawn.
            bool opzij = SchermLaagOpen && IsInvoer(soort);
            if (opzij) gebeurtenis.type = EventType.Ignore;

            switch (_scherm)
            {
                case Scherm.Verbinden:
                    if (!_menu) TekenVerbinden(breedte);
                    break;
                case Scherm.Naam:
                {
                    // The name screen is hidden while the account panel is open; after the scaled
                    // drawing the matrix is reset with Stijl.Matrix().
                    if (!_account.Open) { TekenNaam(Passend(breedte, 700, 580)); GUI.matrix = Stijl.Matrix(); }
                    break;
                }
                case Scherm.Achtergrond:
                    TekenAchtergrond(Passend(breedte, 1144, 720)); GUI.matrix = Stijl.Matrix();
                    break;
                case Scherm.Startplek:
                case Scherm.Kaart:
                    _kaartscherm.Teken(breedte);
                    _kennis.TekenEersteKeer(breedte, _scherm == Scherm.Kaart);
                    // Map screens show the message in the area under Boven, with nothing marked as
                    // occupied.
                    TekenMelding(new Rect(12f, Boven, breedte - 24f, Stijl.Basishoogte - Boven), Stijl.Basishoogte - 40f, GeenBezet);
                    break;
                case Scherm.Spel:
                    TekenSpel(breedte);
                    break;
                case Scherm.Straat:
                    TekenStraat(breedte);
                    break;
            }

            // Buiten de kaart: vignet, versie en server onderaan
            if (!paneelScherm)
            {
                Sfeer.TekenVignet(false);
                GUI.Label(new Rect(breedte - 260f, Stijl.Basishoogte - 22f, 250f, 20f),
                    _versie ??= "prototype " + Application.version, Stijl.Rechts);
                // The server label appears only once a server is chosen, and only on the menu or
                // the connect screen.
                if (_serverGekozen && (_menu || _scherm == Scherm.Verbinden))
                    GUI.Label(new Rect(12f, Stijl.Basishoogte - 22f, 300f, 20f),
                        "<color=#8f8674>" + Taal.T("server_label", _api.ServerSoort) + "</color>", Stijl.Klein);
            }

            // Op een laag erboven weer de vrijgegeven gebeurtenis; onze eigen knoppen vangen in GUI al op.
            if (opzij) gebeurtenis.type = soort;

            // Drawn after the event type is restored, each above the previous: travel image, menu,
            // account, settings.
            TekenReisbeeld(breedte);
            if (_menu && !_account.Open) TekenMenu(breedte);       // bovenop alles
            _account.Teken(breedte);                            // account over het spel heen
            if (_scherminstellingen) TekenScherminstellingen(breedte);
        }

        /// <summary>Ligt er een laag (menu, account, reisbeeld, instellingen) over het scherm?</summary>
        private bool SchermLaagOpen =>
            _menu && _scherm is Scherm.Spel or Scherm.Straat or Scherm.Kaart or Scherm.Startplek
            || _account.Open || _reisbeeld != null || _scherminstellingen;

        /// <summary>Invoer die een laag erboven niet mag doorlaten naar wat eronder ligt.</summary>
        private static bool IsInvoer(EventType t) =>
            t == EventType.MouseDown || t == EventType.MouseUp || t == EventType.MouseDrag
            || t == EventType.MouseMove || t == EventType.ScrollWheel
            || t == EventType.KeyDown || t == EventType.KeyUp || t == EventType.ContextClick
            || t == EventType.TouchDown || t == EventType.TouchUp || t == EventType.TouchMove
            || t == EventType.TouchStationary || t == EventType.DragUpdated || t == EventType.DragPerform;

        /// <summary>
        /// Starts the travel image; TekenReisbeeld shows it for ReisDuur seconds. A non-null
        /// _reisbeeld also counts as an open layer, so input underneath is blocked meanwhile.
        /// </summary>
        private void ToonReisbeeld(string land, string continent, string bestemming)
        {
            _reisbeeld = BeeldBank.Wereld(land, continent, null);
            _reisTekst = bestemming;
            _reisBegin = Time.realtimeSinceStartup;
        }

        private void TekenReisbeeld(float breedte)
        {
            if (_reisbeeld == null) return;
            float tijd = Time.realtimeSinceStartup - _reisBegin;
            // Fades in over 0.5 s and out over the last 0.8 s, then clears itself.
            if (tijd > ReisDuur) { _reisbeeld = null; return; }
            float alpha = Mathf.Clamp01(Mathf.Min(tijd / 0.5f, (ReisDuur - tijd) / 0.8f));
            var veld = new Rect(0, 0, breedte, Stijl.Basishoogte);

            Stijl.Vlak(veld, new Color(0.02f, 0.017f, 0.014f, alpha));
            var heen = GUI.color;
            GUI.color = new Color(1, 1, 1, alpha);
            GUI.DrawTexture(veld, _reisbeeld, ScaleMode.ScaleAndCrop);
            GUI.color = heen;
            // Verloop onderaan, achter de tekst.
            BeeldBank.VerloopOnder(veld, 0.45f, 0.9f * alpha);

            // The title and subtitle styles are built once, on the first draw.
            if (_reisTitel == null)
            {
                _reisTitel = new GUIStyle(Stijl.Titel) { fontSize = 34, font = Resources.Load<Font>("Lettertypen/Cinzel"), wordWrap = false };
                _reisOnder = new GUIStyle(Stijl.Klein) { fontSize = 15, wordWrap = false };
            }
            var titelKleur = Stijl.Goud; _reisTitel.normal.textColor = new Color(titelKleur.r, titelKleur.g, titelKleur.b, alpha);
            _reisOnder.normal.textColor = new Color(Stijl.Grijs.r, Stijl.Grijs.g, Stijl.Grijs.b, alpha);
            GUI.Label(new Rect(72f, Stijl.Basishoogte - 150f, breedte - 144f, 24f), Taal.T("reis_onderweg"), _reisOnder);
            GUI.Label(new Rect(70f, Stijl.Basishoogte - 126f, breedte - 140f, 48f), _reisTekst, _reisTitel);

            // An invisible full-screen button dismisses the image on any click.
            if (GUI.Button(veld, GUIContent.none, GUIStyle.none)) _reisbeeld = null;
        }

        /// <summary>
        /// Opening or closing always returns the menu to its main section.
        /// </summary>
        private void OpenMenu(bool open) { _menu = open; _menudeel = Menudeel.Hoofd; }

        private void TekenMenuAchtergrond(float breedte)
        {
            // Textures under Resources "Menu" load once; an empty result is cached too, and then
            // nothing is drawn.
            if (_menuBeelden == null) _menuBeelden = Resources.LoadAll<Texture2D>("Menu");
            if (_menuBeelden.Length == 0) return;
            float tijd = Time.realtimeSinceStartup;
            // Each image shows for 14 s and crossfades into the next during its last 3 s. At t=40
            // with 3 images: nu=2, straks=0, and 40 % 14 = 12 gives blend 0.33.
            int nu = (int)(tijd / 14f) % _menuBeelden.Length;
            int straks = (nu + 1) % _menuBeelden.Length;
            float blend = Mathf.Clamp01(((tijd % 14f) - 11f) / 3f);

            var veld = new Rect(0, 0, breedte, Stijl.Basishoogte);
            var heen = GUI.color;
            GUI.DrawTexture(veld, _menuBeelden[nu], ScaleMode.ScaleAndCrop);
            if (blend > 0f)
            {
                GUI.color = new Color(1, 1, 1, blend);
                GUI.DrawTexture(veld, _menuBeelden[straks], ScaleMode.ScaleAndCrop);
            }
            GUI.color = heen;
            Stijl.Vlak(veld, new Color(0.03f, 0.025f, 0.02f, 0.35f)); // almost black
            // Verloop aan de linkerkant.
            Verloop(breedte * 0.6f, 0.75f);
        }

        /// <summary>
        /// Darkens from the left in 32 strips over the width tot. Alpha is sterkte times (1 -
        /// i/32), squared so it falls off quickly: with 0.75, the first strip gets 0.5625 and strip
        /// 16 gets about 0.14. Strips are 1 unit wider than their step so no gaps show.
        /// </summary>
        private static void Verloop(float tot, float sterkte)
        {
            const int stappen = 32;
            for (int i = 0; i < stappen; i++)
            {
                float a = sterkte * (1f - i / (float)stappen);
                Stijl.Vlak(new Rect(tot * i / stappen, 0f, tot / stappen + 1f, Stijl.Basishoogte),
                    new Color(0.03f, 0.025f, 0.02f, a * a));
            }
        }
    }
}
