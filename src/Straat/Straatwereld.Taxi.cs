/*
 * Runs the taxi and chauffeur rides and draws every street vehicle. VraagOfferte fetches a price
 * quote into _offerte, and TekenVervoerKnoppen turns that quote into buttons that call NeemTaxi or
 * BelChauffeur. BestelRit posts the order and hands the answer to BetaaldeRit. StartRit builds an
 * approach route and sets _rit to Komt, after which TaxiKomt moves the car in until you board and
 * _rit becomes Rijdt. TaxiRijdt may fade out and jump ahead along the route, and StopRit puts back
 * the vehicle state saved at boarding. Voertuig builds each car model from the shared Romp, Wig,
 * Cabine, Bak, Wiel and Lampen helpers.
 */
using System.Collections.Generic;
using VeltaVan.Net;
using UnityEngine;

// Taxi's, chauffeurs en het tekenen van voertuigen.
namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // De eigen rij — fase 6: het soortbestand van je voertuig.
        private StraatVoertuigen.Soort MijnSoort
        {
            // While the ride is in Rijdt, the hired car's kind wins. Otherwise the server-given
            // VoertuigSoort is used, and Vervoer only when that is null or empty.
            get
            {
                if (_rit == Rit.Rijdt) return _ritSoort;
                return StraatVoertuigen.Van(!string.IsNullOrEmpty(VoertuigSoort) ? VoertuigSoort : Vervoer);
            }
        }
        private Color MijnKleur
        {
            get
            {
                // A colour with alpha 0 from KleurVan means no usable server colour, so the code
                // falls back to the taxi palette colour or to one fixed hex colour.
                if (_rit == Rit.Rijdt) return _ritKleur;
                Color k = StraatVoertuigen.KleurVan(VoertuigKleur);
                if (k.a > 0f) return k;
                return MijnSoort == StraatVoertuigen.Soort.Taxi
                    ? StraatVoertuigen.Kleur(StraatVoertuigen.Soort.Taxi, 0, 0.5)
                    : Hex("2a2c30");
            }
        }

        private void VraagOfferte(Vector2 doel)
        {
            // Nothing happens without an Api or while a request is still in flight. _offerteBezig
            // is cleared by both callbacks below.
            if (Api == null || _offerteBezig) return;
            // Skip a new quote while the target moved less than 5 m (25 = 5²) and the last request
            // is younger than 60 seconds, so dragging the target does not flood the
            // server.
            if ((doel - _offerteVoor).sqrMagnitude < 25f && Time.realtimeSinceStartup - _offerteTijd < 60f) return;
            // Target and time are recorded before the distance check, so a target that is too
            // close also counts toward the 5 m / 60 s throttle. Clearing _offerte hides any stale
            // quote until a new one arrives.
            _offerteVoor = doel;
            _offerteTijd = Time.realtimeSinceStartup;
            _offerte = null;
            // Te dichtbij is geen offerte waard
            if ((doel - _pos).magnitude < 200f) return;
            _offerteBezig = true;
            var van = LonLat(_pos);
            var naar = LonLat(doel);
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // The "R" format with the invariant culture always writes a dot as the decimal
            // separator, for example 4.9 rather than 4,9. A comma would clash with the comma
            // between the two coordinates.
            string q = "/api/straat/taxi?van=" + van.Item1.ToString("R", inv) + "," + van.Item2.ToString("R", inv)
                     + "&naar=" + naar.Item1.ToString("R", inv) + "," + naar.Item2.ToString("R", inv);
            // On failure only the busy flag is cleared. _offerte stays null, so no price is shown.
            StartCoroutine(Api.Get<RitOfferte>(q, o => { _offerteBezig = false; _offerte = o; },
                (c, t) => { _offerteBezig = false; }));
        }

        public void NeemTaxi() => BestelRit(false);
        public void BelChauffeur() => BestelRit(true); // fase 4: eigen auto + chauffeur

        /// <summary>
        /// An order is accepted only when no ride exists and a route is active. Target and label
        /// are captured now, so later changes to _doel do not affect this ride.
        /// </summary>
        private void BestelRit(bool chauffeur)
        {
            if (_rit != Rit.Geen || !OpRoute) return;
            var doel = _doel;
            var label = Doel?.Label ?? "";
            var v = LonLat(_pos);
            var n = LonLat(doel);
            var vraag = new RitVraag { van = new[] { v.Item1, v.Item2 }, naar = new[] { n.Item1, n.Item2 } };
            // Setting Wacht makes the check above reject a second order while this one is pending.
            _rit = Rit.Wacht;

            void Klaar(RitAntwoord a)
            {
                // The chauffeur and taxi endpoints return the same answer shape, the ride in rit.
                var info = a?.rit;
                // A null answer or one without rit resets the ride to Geen and shows taxi_niet for
                // 2.5 seconds.
                if (info == null) { _rit = Rit.Geen; _melding = Straattekst.T("taxi_niet"); _meldingTot = Time.realtimeSinceStartup + 2.5f; return; }
                // BetaaldeRit starts the paid ride (speed from rit, else 2.6 or 2.2) and raises VervoerBetaald.
                new BetaaldeRit { straatwereld = this, chauffeur = chauffeur, doel = doel, label = label }.Begin(info);
            }

            // Without an Api the order goes straight to the failure path of Klaar.
            if (Api == null) { Klaar(null); return; }
            StartCoroutine(Api.Post<RitAntwoord>(chauffeur ? "/api/straat/chauffeur" : "/api/straat/taxi", vraag,
                a => Klaar(a),
                // BetaaldeRit shows the server's text, or taxi_niet without one.
                new BetaaldeRit { straatwereld = this, chauffeur = chauffeur, doel = doel, label = label }.Mislukt));
        }

        /// <summary>
        /// Reads _ritChauffeur and _ritInfo, so both must already hold this ride's values. A
        /// chauffeur ride uses the Luxe kind with a fixed colour; a taxi uses palette colour 0.6.
        /// </summary>
        private void StartRit(Vector2 doel, string label, float versnelling)
        {
            _ritDoel = doel; _ritLabel = label; _ritVersnelling = versnelling;
            _ritSoort = _ritChauffeur ? StraatVoertuigen.Soort.Luxe : StraatVoertuigen.Soort.Taxi;
            _ritKleur = _ritChauffeur ? Hex("16161a") : StraatVoertuigen.Kleur(StraatVoertuigen.Soort.Taxi, 0, 0.6);
            _ritTijd = 0;
            _ritGesprongen = false;
            // The current route is stopped before the approach, so the player does not keep
            // following it while waiting.
            StopRoute();
            // De taxi komt van het verste eind van de straat waar je staat
            var jij = OpRijbaan(_pos);
            Vector2 oorsprong = jij;
            // Of the two ends of the segment the player is projected onto, the one farther from
            // _pos becomes the starting point.
            if (Projecteer(_pos, out var best))
            {
                var a = UitRaster(K(best.K1));
                var b = UitRaster(K(best.K2));
                oorsprong = (a - _pos).sqrMagnitude > (b - _pos).sqrMagnitude ? a : b;
            }
            // Plan returns null when unreachable.
            _taxiRoute = (oorsprong - jij).magnitude > 8 ? Plan(oorsprong, jij, true) : null;
            // A straight two-point approach is used when no route exists, the route is empty, or
            // the origin is more than 160 from the lane point. For example, an origin 200 away
            // always gets this fallback.
            if (_taxiRoute == null || _taxiRoute.Count == 0 || (oorsprong - jij).magnitude > 160f)
                _taxiRoute = new List<Vector2> { jij - UitRaster(Vector2.right) * 30f, jij };
            // The lane point is appended so the route always ends where the player waits. In the
            // fallback it then appears twice, and TaxiKomt skips the duplicate through its
            // distance check below 0.01.
            _taxiRoute.Add(jij);
            _taxiIdx = 0;
            _taxiPos = _taxiRoute[0];
            _taxiRichting = _taxiRoute.Count > 1 ? (_taxiRoute[1] - _taxiRoute[0]).normalized : Vector2.right;
            _rit = Rit.Komt;
            _melding = _ritChauffeur
                ? Straattekst.T("chauffeur_komt", _ritInfo?.naam ?? "")
                : Straattekst.T("taxi_komt");
            _meldingTot = Time.realtimeSinceStartup + 3f;
        }

        private void TaxiKomt(float dt)
        {
            // The approach speed is tied to 14 per second, independent of the ride speed
            // factor.
            float stap = 14f * dt;
            // One frame's step, 14·dt (about 0.23 at 60 fps), may pass several waypoints. Each
            // pass uses up the distance moved, and Min never lets the car overshoot a waypoint.
            while (stap > 0 && _taxiIdx < _taxiRoute.Count)
            {
                Vector2 naar = _taxiRoute[_taxiIdx] - _taxiPos;
                float d = naar.magnitude;
                if (d < 0.01f) { _taxiIdx++; continue; }
                Vector2 rich = naar / d;
                // Exponential smoothing independent of frame rate: at dt = 1/60 the blend factor
                // is 1 − e^(−1/6) ≈ 0.15 per frame.
                _taxiRichting = Vector2.Lerp(_taxiRichting, rich, 1f - Mathf.Exp(-10f * dt)).normalized;
                float loop = Mathf.Min(stap, d);
                _taxiPos += rich * loop;
                stap -= loop;
            }
            // Aangekomen: je stapt er vanzelf in
            if (_taxiIdx >= _taxiRoute.Count || (_taxiPos - _pos).magnitude <= 5f)
            {
                // The previous vehicle state is saved so that StopRit can restore it after the
                // ride.
                _oudInVoertuig = InVoertuig; _oudVervoer = Vervoer; _oudVervoerNaam = VervoerNaam;
                Vervoer = "auto"; InVoertuig = true;
                _pos = _taxiPos;
                // The player takes over the taxi's position and heading, converted to degrees, and
                // starts at rest.
                _hoek = Mathf.Atan2(_taxiRichting.y, _taxiRichting.x) * Mathf.Rad2Deg;
                _snelheid = 0;
                _rit = Rit.Rijdt;
                _ritTijd = 0;
                GaNaar(_ritDoel);
                // If GaNaar produces no route, the ride ends at once. Because _rit is already
                // Rijdt, StopRit restores the saved vehicle.
                if (!OpRoute) { StopRit(); return; }
                _melding = Straattekst.T("taxi_rit", string.IsNullOrEmpty(_ritLabel) ? "…" : _ritLabel);
                _meldingTot = Time.realtimeSinceStartup + 2.5f;
            }
        }

        private void TaxiRijdt(float dt)
        {
            _ritTijd += dt;

            // Lange rit: na 4 seconden en met nog meer dan 260 meter te gaan
            // gaat het scherm op zwart en spring je een stuk langs de route.
            if (!_ritGesprongen && _ritTijd > 4f && RouteMeters > 260f)
            {
                _fadeDoel = 1f;
                // Landing 140 m before the end, with more than 260 m left, skips at least 120 m.
                // For example, at 1000 m left about 860 m is skipped.
                if (_fade >= 0.99f) { SpringLangsRoute(140f); _ritGesprongen = true; _fadeDoel = 0f; }
            }
            // The ride ends only once the route is finished and the screen is almost clear, so
            // getting out never happens under the black screen.
            if (!OpRoute && _fade < 0.05f) StopRit();
        }

        // `over` meter vóór het einde van de route
        private void SpringLangsRoute(float over)
        {
            // Segment lengths are summed walking back from the last point. At the segment where
            // the sum reaches `over`, the position is interpolated on it. If the remaining route
            // is shorter than `over`, nothing changes.
            if (_route == null) return;
            float rest = 0;
            for (int i = _route.Count - 1; i > _routeIdx; i--)
            {
                float d = (_route[i] - _route[i - 1]).magnitude;
                if (rest + d >= over)
                {
                    // Example: the last segments are 100 and 60 long, and `over` is 140. The first
                    // leaves rest at 100; on the second f = 40/60, so _pos lands two-thirds of the
                    // way from _route[i] toward _route[i − 1].
                    float f = (over - rest) / Mathf.Max(0.01f, d);
                    _pos = Vector2.Lerp(_route[i], _route[i - 1], f);
                    var r = _route[i] - _route[i - 1];
                    _hoek = Mathf.Atan2(r.y, r.x) * Mathf.Rad2Deg;
                    // _routeIdx is set to i so the route continues toward the end of the segment
                    // the player landed on.
                    _routeIdx = i;
                    _camVorig = new Vector2(1e6f, 1e6f);
                    // NPCs within 12 (√144) of the landing spot are removed, so the player does
                    // not appear on top of one.
                    _npcs.RemoveAll(n => (n.Pos - _pos).sqrMagnitude < 144f);
                    return;
                }
                rest += d;
            }
        }

        private void StopRit()
        {
            // A second call is a no-op. The vehicle state is restored only if the player actually
            // boarded (Rijdt); during Wacht or Komt it was never swapped.
            if (_rit == Rit.Geen) return;
            bool reed = _rit == Rit.Rijdt;
            _rit = Rit.Geen;
            _fadeDoel = 0f;
            _ritVersnelling = 1f;
            if (reed)
            {
                // The player is back in a vehicle only if they were in one before and the saved
                // Vervoer is not empty.
                InVoertuig = _oudInVoertuig && !string.IsNullOrEmpty(_oudVervoer);
                Vervoer = _oudVervoer; VervoerNaam = _oudVervoerNaam;
                _snelheid = 0;
                if (!InVoertuig) _pos = VrijePlekNaast(_pos); // niet ín de deur uitstappen
                // If the destination is still farther than max(6, half of StartAfstand),
                // navigation toward it resumes. For example, StartAfstand 20 gives a threshold of
                // 10.
                if ((_ritDoel - _pos).magnitude > Mathf.Max(6f, StartAfstand * 0.5f)) GaNaar(_ritDoel);
            }
            // Only a taxi ride reports the price paid, rounded, with the talk line added when
            // praat is set. _ritInfo is then cleared so the next ride starts fresh.
            if (_ritInfo != null && !_ritChauffeur)
            {
                _melding = Straattekst.T("taxi_betaald", Mathf.RoundToInt(_ritInfo.prijs))
                    + (_ritInfo.praat ? " " + Straattekst.T("taxi_praat") : "");
                _meldingTot = Time.realtimeSinceStartup + 4f;
            }
            _ritInfo = null;
        }

        private void TekenTaxi(Bouwer v, Bouwer licht)
        {
            // Only the approaching car is drawn here. Once the ride is in Rijdt, MijnSoort and
            // MijnKleur return the ride's kind and colour for the player's own car.
            if (_rit != Rit.Komt) return;
            Vector2 m = StraatVoertuigen.Maat(_ritSoort);
            Koplampen(licht, _taxiPos, _taxiRichting, m.x, m.y, 16f, 0.24f);
            // The shadow is a slightly larger dark box offset along SchaduwWereld, drawn at Z
            // 0.02. Z is reset to 0 afterwards for the body.
            v.Z = 0.02f; Doos(v, _taxiPos + SchaduwWereld * 0.8f, _taxiRichting, m.x + 0.1f, m.y + 0.1f, new Color(0, 0, 0, 0.45f), 0f); v.Z = 0f;
            Voertuig(v, licht, _ritSoort, _taxiPos, _taxiRichting, _ritKleur, eigen: false, eenvoudig: _zoomNu > 110f);
        }

        // ── Knop: neem een taxi ──
        private float TekenVervoerKnoppen(Rect r, float y)
        {
            _vervoerRect = Rect.zero;
            // Returns y unchanged when nothing is drawn; otherwise it returns the row height plus
            // a 6 gap. _vervoerRect stays zero when no button appears.
            if (!OpRoute || InTaxi || RouteMeters < 200f) return y;
            float h = Ui.Aanraak.Tik(28f);
            string reden = _offerte?.reden ?? "";
            // The taxi button needs a quote whose reason is not taxi_te_kort or taxi_te_ver. Any
            // other non-empty reason shows a disabled button with the explanation next to it.
            bool taxi = _offerte != null && reden != "taxi_te_kort" && reden != "taxi_te_ver";
            if (!taxi && !HeeftChauffeur) return y;
            var knopR = new Rect(r.x, y, 0, h);
            if (taxi)
            {
                string lbl = _offerte.prijs > 0 ? Straattekst.T("taxi_prijs", Mathf.RoundToInt(_offerte.prijs)) : Straattekst.T("taxi");
                knopR.width = Ui.Stijl.Breedte(lbl, Ui.Stijl.KnopKlein) + 22f;
                // GUI.enabled is restored after the button, so the disabled state does not leak
                // into later controls.
                bool was = GUI.enabled;
                GUI.enabled = was && reden == "";
                if (GUI.Button(knopR, lbl, Ui.Stijl.KnopKlein)) NeemTaxi();
                GUI.enabled = was;
                if (reden != "")
                {
                    string uitleg = Straattekst.T(reden, Mathf.RoundToInt(_offerte.prijs));
                    GUI.Label(new Rect(knopR.xMax + 8f, y + (h - 20f) / 2f, Ui.Stijl.Breedte(uitleg, Ui.Stijl.KleinRegel) + 4f, 20f),
                        "<color=#9c9488>" + uitleg + "</color>", Ui.Stijl.KleinRegel);
                }
            }
            Rect samen = knopR;
            if (HeeftChauffeur)
            {
                string lbl = Straattekst.T("chauffeur");
                // The chauffeur button comes after the taxi button and, when shown, after the
                // explanation's measured width plus 12; without a taxi button it starts at r.x.
                float x = taxi ? knopR.xMax + 8 + (reden != "" ? Ui.Stijl.Breedte(Straattekst.T(reden, 0), Ui.Stijl.KleinRegel) + 12f : 0f) : r.x;
                var cr = new Rect(x, y, Ui.Stijl.Breedte(lbl, Ui.Stijl.KnopKlein) + 22f, h);
                if (GUI.Button(cr, lbl, Ui.Stijl.KnopKlein)) BelChauffeur();
                // The combined rect covers both buttons and is stored in screen coordinates via
                // Ui.Aanraak.NaarScherm.
                samen = taxi ? Rect.MinMaxRect(knopR.xMin, knopR.yMin, cr.xMax, cr.yMax) : cr;
            }
            _vervoerRect = Ui.Aanraak.NaarScherm(samen);
            return y + h + 6f;
        }

        // ── Zwart scherm ──
        private void TekenFade()
        {
            // Below 0.01 opacity nothing is drawn. The rect starts off-screen and spans four times
            // the screen size, so the overlay covers the whole view; GUI.color is restored
            // afterwards.
            if (_fade < 0.01f) return;
            Color was = GUI.color;
            GUI.color = new Color(0.02f, 0.02f, 0.03f, _fade);
            GUI.DrawTexture(new Rect(-10, -10, Screen.width * 4, Screen.height * 4), Texture2D.whiteTexture);
            GUI.color = was;
        }

        // ── Welk model je rijdt: soort en kleur van de server ──
        public void Model(string soort, string kleur)
        {
            // Null becomes an empty string, so MijnSoort then falls back to Vervoer and MijnKleur
            // to its default colour.
            VoertuigSoort = soort ?? "";
            VoertuigKleur = kleur ?? "";
        }

        // ── Auto's ──
        // L×B zijn halve lengte en halve breedte in meters.
        private void Voertuig(Bouwer b, Bouwer licht, StraatVoertuigen.Soort s, Vector2 pos, Vector2 voor, Color kleur, bool eigen, bool eenvoudig, bool rijder = true)
        {
            Vector2 maat = StraatVoertuigen.Maat(s);
            float L = maat.x, B = maat.y;
            Vector2 zijkant = new Vector2(-voor.y, voor.x);
            // Two-wheelers are handled entirely by Tweewieler. In the simple version, used at far
            // zoom, a car is just a body box plus a smaller window box set slightly to the rear.
            if (StraatVoertuigen.Tweewieler(s)) { Tweewieler(b, s, pos, voor, kleur, eigen, eenvoudig, rijder); return; }
            if (eenvoudig)
            {
                Kist(b, pos, voor, L, B, 0.30f, 1.0f, kleur, Maal(kleur, 0.55f));
                Kist(b, pos - voor * (L * 0.1f), voor, L * 0.5f, B * 0.85f, 1.0f, 1.5f, Maal(kleur, 0.75f), Ruit);
                return;
            }
            // Large vehicles get wheel radius 0.50 instead of 0.36 and a third wheel pair 1.1 in
            // front of the rear axle. For example, L = 4 puts the axles at ±2.72 and the extra
            // pair at −1.62.
            bool grossier = L > 3.5f;            // SUV's, pickups, vrachtwagens
            float wr = grossier ? 0.50f : 0.36f;
            float asL = L * 0.68f;
            for (int k = -1; k <= 1; k += 2)
            {
                // k runs over −1 and 1, one per side; each wheel sits 0.08 inside the body edge,
                // with its rim facing outward along zijkant·k.
                Wiel(b, pos + voor * asL + zijkant * (k * (B - 0.08f)), voor, wr, zijkant * k);
                Wiel(b, pos - voor * asL + zijkant * (k * (B - 0.08f)), voor, wr, zijkant * k);
                if (grossier) Wiel(b, pos - voor * (asL - 1.1f) + zijkant * (k * (B - 0.08f)), voor, wr, zijkant * k);
            }
            Color lading = Maal(kleur, 0.55f);
            switch (s)
            {
                case StraatVoertuigen.Soort.Hatchback:
                    Romp(b, pos, voor, L, B, 0.32f, 0.92f, kleur);
                    Cabine(b, pos - voor * (L * 0.18f), voor, L * 0.55f, L * 0.42f, B * 0.86f, 0.92f, 1.5f, kleur, schuin: 0.35f);
                    break;
                case StraatVoertuigen.Soort.Suv:
                    Romp(b, pos, voor, L, B, 0.42f, 1.12f, kleur);
                    Cabine(b, pos - voor * (L * 0.12f), voor, L * 0.62f, L * 0.55f, B * 0.9f, 1.12f, 1.85f, kleur, schuin: 0.2f);
                    Kist(b, pos - voor * (L * 0.12f) + zijkant * (B * 0.7f), voor, L * 0.45f, 0.04f, 1.85f, 1.93f, Chroom, Chroom);
                    Kist(b, pos - voor * (L * 0.12f) - zijkant * (B * 0.7f), voor, L * 0.45f, 0.04f, 1.85f, 1.93f, Chroom, Chroom);
                    break;
                case StraatVoertuigen.Soort.Sportwagen:  // laag, breed, cabine naar achteren
                    Wig(b, pos, voor, L, B, 0.26f, 0.62f, 0.78f, kleur);
                    Cabine(b, pos - voor * (L * 0.12f), voor, L * 0.4f, L * 0.22f, B * 0.82f, 0.78f, 1.18f, kleur, schuin: 0.55f);
                    Kist(b, pos - voor * (L * 0.92f), voor, 0.12f, B * 0.9f, 1.0f, 1.08f, lading, lading);
                    break;
                case StraatVoertuigen.Soort.Supercar:    // heel laag
                    Wig(b, pos, voor, L, B, 0.22f, 0.45f, 0.72f, kleur);
                    Cabine(b, pos - voor * (L * 0.05f), voor, L * 0.36f, L * 0.16f, B * 0.78f, 0.72f, 1.05f, Maal(kleur, 0.6f), schuin: 0.7f);
                    Kist(b, pos - voor * (L * 0.88f), voor, 0.16f, B * 0.95f, 1.05f, 1.12f, lading, lading);
                    if (StraatKwaliteit.KleineGloed)
                    {
                        licht.Z = 0.02f;
                        licht.Gloed(pos, B * 2.2f, Alfa(kleur, 0.25f), 10);
                        licht.Z = 0f;
                    }
                    break;
                case StraatVoertuigen.Soort.Luxe:        // sedan met chroomstrips
                    Romp(b, pos, voor, L, B, 0.30f, 0.95f, kleur);
                    Cabine(b, pos - voor * (L * 0.12f), voor, L * 0.46f, L * 0.32f, B * 0.86f, 0.95f, 1.5f, kleur, schuin: 0.5f);
                    b.Wand(pos + voor * (L * 0.95f) + zijkant * B, pos - voor * (L * 0.95f) + zijkant * B, 0.62f, 0.68f, Chroom, Chroom);
                    b.Wand(pos + voor * (L * 0.95f) - zijkant * B, pos - voor * (L * 0.95f) - zijkant * B, 0.62f, 0.68f, Chroom, Chroom);
                    break;
                case StraatVoertuigen.Soort.Barrel:
                    Romp(b, pos, voor, L, B, 0.36f, 0.98f, kleur);
                    Cabine(b, pos - voor * (L * 0.1f), voor, L * 0.48f, L * 0.42f, B * 0.88f, 0.98f, 1.6f, Maal(kleur, 0.9f), schuin: 0.15f);
                    Kist(b, pos + voor * (L - 0.05f), voor, 0.08f, B * 0.95f, 0.36f, 0.56f, Chroom, Chroom);
                    break;
                case StraatVoertuigen.Soort.Pickup:      // cabine voor, open laadbak achter
                    Romp(b, pos, voor, L, B, 0.42f, 1.1f, kleur);
                    Cabine(b, pos + voor * (L * 0.12f), voor, L * 0.34f, L * 0.3f, B * 0.9f, 1.1f, 1.8f, kleur, schuin: 0.2f);
                    Bak(b, pos - voor * (L * 0.5f), voor, L * 0.45f, B * 0.95f, 1.1f, 1.45f, kleur, Hex("1a1a1a"));
                    break;
                case StraatVoertuigen.Soort.Geldtransport:
                case StraatVoertuigen.Soort.Bestelbus:
                case StraatVoertuigen.Soort.Ijscowagen:
                case StraatVoertuigen.Soort.Pakketbus:
                case StraatVoertuigen.Soort.Koeriersbus:
                    Busje(b, licht, s, pos, voor, L, B, kleur);
                    break;
                case StraatVoertuigen.Soort.Vrachtwagen:
                case StraatVoertuigen.Soort.Vuilniswagen:
                case StraatVoertuigen.Soort.Kiepwagen:
                case StraatVoertuigen.Soort.Betonmixer:
                case StraatVoertuigen.Soort.Tankwagen:
                case StraatVoertuigen.Soort.Sleepwagen:
                    Wagen(b, licht, s, pos, voor, L, B, kleur);
                    break;
                default:
                    Romp(b, pos, voor, L, B, 0.30f, 0.92f, kleur);
                    Cabine(b, pos - voor * (L * 0.08f), voor, L * 0.5f, L * 0.32f, B * 0.86f, 0.92f, 1.5f, kleur, schuin: 0.45f);
                    if (s == StraatVoertuigen.Soort.Taxi)
                    {
                        // De gele daklamp
                        Kist(b, pos - voor * (L * 0.08f), voor, 0.18f, 0.42f, 1.5f, 1.74f, Hex("f6dc8a"), Hex("d8b85a"));
                    }
                    else if (s == StraatVoertuigen.Soort.Politie)
                    {
                        // Politie: blauw/rode zwaailichten, wisselend met de tijd
                        Color blauw = Hex("1e3a8a");
                        // Blue side strips sit 0.01 outside the flanks so they stay visible over
                        // the body faces.
                        b.Wand(pos + voor * (L * 0.98f) + zijkant * (B + 0.01f), pos - voor * (L * 0.98f) + zijkant * (B + 0.01f), 0.55f, 0.75f, blauw, blauw);
                        b.Wand(pos + voor * (L * 0.98f) - zijkant * (B + 0.01f), pos - voor * (L * 0.98f) - zijkant * (B + 0.01f), 0.55f, 0.75f, blauw, blauw);
                        // Lights alternate at a rate of 2.5 cycles per second; half of
                        // each cycle is blue.
                        bool blauwAan = Mathf.Repeat(Time.time * 2.5f, 1.0f) < 0.5f;
                        Vector2 kap = pos - voor * (L * 0.08f);
                        Kist(b, kap + zijkant * 0.3f, voor, 0.14f, 0.28f, 1.5f, 1.66f, blauwAan ? Hex("5a8aff") : Hex("1e2a6a"), Hex("2a4ab8"));
                        Kist(b, kap - zijkant * 0.3f, voor, 0.14f, 0.28f, 1.5f, 1.66f, !blauwAan ? Hex("ff4a3a") : Hex("6a1e1a"), Hex("b82a20"));
                        licht.Z = 1.7f;
                        // The glow is placed on the side of whichever roof light is lit and takes
                        // that light's colour.
                        licht.Gloed(kap + zijkant * (blauwAan ? 0.3f : -0.3f), 3.2f, blauwAan ? new Color(0.3f, 0.5f, 1f, 0.45f) : new Color(1f, 0.3f, 0.2f, 0.4f), 10);
                        licht.Z = 0f;
                    }
                    break;
            }
            // Lamps are drawn for every four-wheeled kind, mounted higher on large vehicles (0.8
            // versus 0.6).
            Lampen(b, pos, voor, L, B, grossier ? 0.8f : 0.6f);
            // The player's own car gets a low Grens-coloured outline, 0.03 outside each side,
            // front and back, at 0.32–0.4 height.
            if (eigen)
            {
                Color gr = Grens;
                for (int k = -1; k <= 1; k += 2)
                    b.Wand(pos + voor * L + zijkant * (k * (B + 0.03f)), pos - voor * L + zijkant * (k * (B + 0.03f)), 0.32f, 0.4f, gr, gr);
                b.Wand(pos + voor * (L + 0.03f) - zijkant * B, pos + voor * (L + 0.03f) + zijkant * B, 0.32f, 0.4f, gr, gr);
                b.Wand(pos - voor * (L + 0.03f) - zijkant * B, pos - voor * (L + 0.03f) + zijkant * B, 0.32f, 0.4f, gr, gr);
            }
        }

        // Wielen
        private static void Wiel(Bouwer b, Vector2 p, Vector2 voor, float r, Vector2 uit)
        {
            // The tyre is a box reaching r·1.7 high; the rim is a wall set 0.14 outward along
            // `uit`, so it shows on the outer side.
            Kist(b, p, voor, r, 0.13f, 0f, r * 1.7f, Band, Band);
            b.Wand(p - voor * (r * 0.45f) + uit * 0.14f, p + voor * (r * 0.45f) + uit * 0.14f, r * 0.35f, r * 1.3f, Velg, Maal(Velg, 1.2f));
        }

        // Carrosserie met een lichte lijn langs beide flanken
        private static void Romp(Bouwer b, Vector2 pos, Vector2 voor, float L, float B, float h0, float h1, Color kleur)
        {
            Kist(b, pos, voor, L, B, h0, h1, kleur, Maal(kleur, 0.62f));
            Vector2 zij = new Vector2(-voor.y, voor.x);
            Color lijn = Maal(kleur, 1.25f);
            // The flank line lies 0.07–0.12 below the body top and 0.01 outside the side face, so
            // it sits just outside the face instead of in it.
            b.Wand(pos + voor * (L * 0.9f) + zij * (B + 0.01f), pos - voor * (L * 0.9f) + zij * (B + 0.01f), h1 - 0.12f, h1 - 0.07f, lijn, lijn);
            b.Wand(pos + voor * (L * 0.9f) - zij * (B + 0.01f), pos - voor * (L * 0.9f) - zij * (B + 0.01f), h1 - 0.12f, h1 - 0.07f, lijn, lijn);
        }

        // Wigvormige carrosserie: neus lager dan achter
        private static void Wig(Bouwer b, Vector2 pos, Vector2 voor, float L, float B, float h0, float hNeus, float hAchter, Color kleur)
        {
            Vector2 zij = new Vector2(-voor.y, voor.x);
            Vector2 voorL = pos + voor * L - zij * B;
            Vector2 voorR = pos + voor * L + zij * B;
            Vector2 achterL = pos - voor * L - zij * B;
            Vector2 achterR = pos - voor * L + zij * B;
            Color flank = Maal(kleur, 0.6f);
            // Each side is a quad from h0 up to hNeus at the front and hAchter at the back, so the
            // top edge slopes. The lower corners are darker than the upper ones.
            b.Quad3(achterL, h0, voorL, h0, voorL, hNeus, achterL, hAchter, Maal(flank, 0.7f), Maal(flank, 0.7f), flank, flank);
            b.Quad3(achterR, h0, voorR, h0, voorR, hNeus, achterR, hAchter, Maal(flank, 0.7f), Maal(flank, 0.7f), flank, flank);
            b.Wand(voorL, voorR, h0, hNeus, Maal(flank, 0.8f), flank);
            b.Wand(achterL, achterR, h0, hAchter, Maal(flank, 0.8f), flank);
            // The top surface joins the rear height to the nose height and is lighter toward the
            // front.
            b.Quad3(achterL, hAchter, achterR, hAchter, voorR, hNeus, voorL, hNeus, kleur, kleur, Maal(kleur, 1.15f), Maal(kleur, 1.15f));
        }

        // Ruitenkap: onderrand onderL, dak bovenL; schuin schuift het dak naar achteren
        private static void Cabine(Bouwer b, Vector2 m, Vector2 voor, float onderL, float bovenL, float B, float h0, float h1, Color kleur, float schuin)
        {
            Vector2 zij = new Vector2(-voor.y, voor.x);
            // The roof shifts by (onderL − bovenL)·(schuin − 0.5)·0.8 against voor. At schuin 0.5
            // it stays centred; above that it moves back, and below that it moves forward. For
            // example, the hatchback with L = 2 gets (1.1 − 0.84)·(−0.15)·0.8 ≈ −0.03, so its roof
            // sits 0.03 forward.
            Vector2 top = m - voor * ((onderL - bovenL) * (schuin - 0.5f) * 0.8f);
            float bovenB = B * 0.92f;
            Vector2 o1 = m + voor * onderL - zij * B;
            Vector2 o2 = m + voor * onderL + zij * B;
            Vector2 o3 = m - voor * onderL + zij * B;
            Vector2 o4 = m - voor * onderL - zij * B;
            Vector2 t1 = top + voor * bovenL - zij * bovenB;
            Vector2 t2 = top + voor * bovenL + zij * bovenB;
            Vector2 t3 = top - voor * bovenL + zij * bovenB;
            Vector2 t4 = top - voor * bovenL - zij * bovenB;
            Color ruit = Ruit;
            Color glim = Color.Lerp(Ruit, Glans, 0.55f);
            // The front face blends from glint to gloss, the rear from plain glass to glint, and
            // each side glints at one upper corner. The flat roof is drawn last in the body colour
            // at 85%.
            b.Quad3(o1, h0, o2, h0, t2, h1, t1, h1, glim, glim, Maal(Glans, 0.8f), Maal(Glans, 0.8f));
            b.Quad3(o3, h0, o4, h0, t4, h1, t3, h1, ruit, ruit, glim, glim);
            b.Quad3(o2, h0, o3, h0, t3, h1, t2, h1, ruit, ruit, glim, ruit);
            b.Quad3(o4, h0, o1, h0, t1, h1, t4, h1, ruit, ruit, ruit, glim);
            Color dak = Maal(kleur, 0.85f);
            b.Quad3(t1, h1, t2, h1, t3, h1, t4, h1, dak, dak, dak, dak);
        }

        // Open laadbak met lading erin
        private static void Bak(Bouwer b, Vector2 m, Vector2 voor, float L, float B, float h0, float h1, Color kleur, Color lading)
        {
            Vector2 zij = new Vector2(-voor.y, voor.x);
            Vector2 voorL = m + voor * L - zij * B;
            Vector2 voorR = m + voor * L + zij * B;
            Vector2 achterR = m - voor * L + zij * B;
            Vector2 achterL = m - voor * L - zij * B;
            Color onder = Maal(kleur, 0.6f);
            // Four walls enclose the bed, darker at the bottom. The load is a flat box 0.05 above
            // the bed floor, and b.Z is restored for the caller.
            b.Wand(voorL, voorR, h0, h1, onder, kleur);
            b.Wand(voorR, achterR, h0, h1, onder, kleur);
            b.Wand(achterR, achterL, h0, h1, onder, kleur);
            b.Wand(achterL, voorL, h0, h1, onder, kleur);
            float wasZ = b.Z;
            b.Z = h0 + 0.05f;
            Doos(b, m, voor, L * 0.95f, B * 0.92f, lading, 0f);
            b.Z = wasZ;
        }

        // Koplampen voor, achterlichten achter
        private static void Lampen(Bouwer b, Vector2 pos, Vector2 voor, float L, float B, float h)
        {
            Vector2 zij = new Vector2(-voor.y, voor.x);
            for (int k = -1; k <= 1; k += 2)
            {
                // On each side a headlight strip runs from B − 0.15 to B − 0.45 across the nose,
                // 0.02 in front of it; the tail lights mirror this at the back, each 0.14 high.
                b.Wand(pos + voor * (L + 0.02f) + zij * (k * (B - 0.15f)), pos + voor * (L + 0.02f) + zij * (k * (B - 0.45f)), h, h + 0.14f, Koplamp, Koplamp);
                b.Wand(pos - voor * (L + 0.02f) + zij * (k * (B - 0.12f)), pos - voor * (L + 0.02f) + zij * (k * (B - 0.42f)), h, h + 0.14f, Achterlicht, Achterlicht);
            }
        }
    }
}
