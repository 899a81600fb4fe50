/*
 * Moves the player each frame, on foot or in a vehicle, and keeps the walkers and cars around
 * them. Beweeg turns keys or route steering into a step and lets StraatBotsing slide that step
 * through the walkable or drivable area in raster coordinates. It then applies vehicle speed loss,
 * sidewalk drag, traffic hits and lane assist before reporting progress to the route. Npcs moves,
 * culls and tops up the NPCs in _npcs, taking target counts from district density and using Maak
 * to place new ones on a street line near the player. Begaanbaar, OpStoep, OpRijbaan and
 * VrijePlekBij answer position questions from the block at a point's grid cell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Advances the player by dt seconds. Vehicle speed and heading carry over between frames
        /// in _snelheid and _hoek, while walking speed is set fresh each frame. The step is
        /// computed first and then resolved against collisions, so every later correction works
        /// from the movement actually made.
        /// </summary>
        void Beweeg(float dt)
        {
            // _testToets replaces the keyboard when set. Otherwise each axis is +1, -1 or 0, and
            // pressing two opposing keys cancels to 0. Keys are ignored while Toetsen is off or a
            // GUI control has keyboard focus, so typing in a field does not move the player.
            Vector2 invoer = _testToets ?? (Toetsen && GUIUtility.keyboardControl == 0
                ? new Vector2(
                    (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow) ? 1 : 0)
                        - (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow) ? 1 : 0),
                    (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow) ? 1 : 0)
                        - (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow) ? 1 : 0))
                : Vector2.zero);
            // Any manual input cancels an active route, handing control back to the player.
            if (invoer != Vector2.zero && OpRoute) StopRoute();

            Vector2 stap;
            if (InVoertuig)
            {
                // Top speed scales with Grip at the current position: a grip of 0.5 halves it.
                float max = Max * Grip(_pos);
                float stuur;
                if (RouteSturen(max, out float doelHoek, out float doelSnelheid))
                {
                    // Steering is proportional to the heading error and saturates at 25 degrees.
                    // An error of 10 degrees gives 0.4, and any error beyond 25 degrees gives full
                    // lock.
                    stuur = Mathf.Clamp(Mathf.DeltaAngle(_hoek, doelHoek) / 25f, -1f, 1f);
                    // Speeding up uses 14 per second as the acceleration rate and slowing down a fixed
                    // 24 per second, so braking for a turn does not depend on the acceleration rate.
                    _snelheid = Mathf.MoveTowards(_snelheid, doelSnelheid, (doelSnelheid > _snelheid ? 14f : 24f) * dt);
                }
                else
                {
                    float gas = invoer.y;
                    // Negated so that right input turns clockwise, as _hoek grows counterclockwise
                    // from the x axis.
                    stuur = -invoer.x;
                    // Throttle adds 14 per second and brake or reverse subtracts 22 per second.
                    // With no input, a coasting drag of 6 per second pulls the speed toward zero.
                    _snelheid += (gas > 0f ? 14f : gas < 0f ? -22f : -6f * Mathf.Sign(_snelheid)) * dt;
                    // Without this snap the coasting drag would overshoot zero and flip the
                    // speed's sign every frame.
                    if (gas == 0f && Mathf.Abs(_snelheid) < 0.5f) _snelheid = 0f;
                }
                // Reverse is capped at 30 percent of top speed, so with max 20 the range is -6 to
                // 20. The clamp applies to route speeds as well.
                _snelheid = Mathf.Clamp(_snelheid, -max * 0.3f, max);
                // Full lock turns 140 degrees per second, scaled down below speed 6 (speed 3 gives
                // 70) and zero when stationary, so the car cannot turn on the spot. In reverse the
                // sign flips, so the heading swings the way a reversing car's does.
                _hoek += stuur * 140f * dt * Mathf.Clamp01(Mathf.Abs(_snelheid) / 6f) * Mathf.Sign(_snelheid == 0f ? 1f : _snelheid);
                // Converts the heading from degrees to a unit direction and scales it by this
                // frame's distance; a negative speed moves the car backwards.
                stap = new Vector2(Mathf.Cos(_hoek * Mathf.Deg2Rad), Mathf.Sin(_hoek * Mathf.Deg2Rad)) * (_snelheid * dt);
            }
            else
            {
                // A route direction takes precedence over input.
                Vector2 richting = RouteLopen(out Vector2 route) ? route : invoer;
                // Holding left Shift picks the running speed Ren instead of Loop.
                float vaart = Input.GetKey(KeyCode.LeftShift) ? Ren : Loop;
                // Heading only changes while moving, so a standing walker keeps facing its last
                // direction.
                if (richting != Vector2.zero) _hoek = Mathf.Atan2(richting.y, richting.x) * Mathf.Rad2Deg;
                _snelheid = richting == Vector2.zero ? 0f : vaart;
                // Normalized so a diagonal key pair is no faster than a single key.
                stap = richting.normalized * (vaart * dt);
            }
            // Nothing to resolve; RouteVoortgang is also skipped on a motionless frame.
            if (stap == Vector2.zero) return;

            // Vehicles collide with a radius of 1.6 and walkers with a radius of 1.
            float straal = InVoertuig ? 1.6f : 1f;
            // Driving rules apply only while the vehicle currently stands on drivable ground.
            // Otherwise the slide is tested with rijden false, as for a walker.
            bool rijden = InVoertuig && Begaanbaar(_pos, straal, true);
            Vector2 van = _pos;
            // Radius and mode are stored in fields because the cached _botsVrij predicate reads
            // them. The lambda is built once on first use and reused, yet it still sees this
            // call's values.
            _botsStraal = straal;
            _botsRijden = rijden;
            // The slide runs in raster coordinates, matching BegaanbaarUv, so position and step
            // are converted in and the result is converted back.
            Vector2 uv = StraatBotsing.Schuif(NaarRaster(_pos), NaarRaster(stap),
                _botsVrij ?? (_botsVrij = q => BegaanbaarUv(q, _botsStraal, _botsRijden)), 0.4f);
            _pos = UitRaster(uv);
            // verplaatst is the real movement, which can be shorter than stap or deflected from it
            // after sliding along an obstacle.
            Vector2 verplaatst = _pos - van;

            if (InVoertuig)
            {
                // A value below 0.999 means the collision removed part of the step.
                float behoud = StraatBotsing.Behoud(stap, verplaatst);
                if (behoud < 0.999f)
                {
                    // Speed keeps the retained share plus 35 percent of the lost share: behoud 0.4
                    // keeps 0.4 + 0.35 × 0.6 = 0.61 of the speed.
                    _snelheid *= Mathf.Lerp(behoud, 1f, 0.35f);
                    // Skipped when the car barely moved, since a near-zero vector has no
                    // meaningful angle.
                    if (verplaatst.sqrMagnitude > 1e-6f)
                    {
                        // In reverse, 180 is added so the rear rather than the nose lines up with
                        // the slide.
                        float langs = Mathf.Atan2(verplaatst.y, verplaatst.x) * Mathf.Rad2Deg + (_snelheid < 0f ? 180f : 0f);
                        // The car turns toward the slide direction faster the more of the step was
                        // lost, at 220 × (1 - behoud) degrees per second.
                        _hoek = Mathf.MoveTowardsAngle(_hoek, langs, 220f * dt * (1f - behoud));
                    }
                }
                // On a sidewalk, speed decays proportionally at 1.6 per second, which is about 2.7
                // percent per frame at dt 1/60.
                if (rijden && OpStoep(_pos)) _snelheid *= 1f - 1.6f * dt;
                // BotsMetVerkeer gets the start position and can move _pos, so the displacement is
                // recomputed for route progress. Lane assist runs only on frames without such a
                // hit, off route and on drivable ground, and is told whether the player is
                // steering.
                if (BotsMetVerkeer(van)) verplaatst = _pos - van;
                else if (!OpRoute && rijden) Rijstrookhulp(dt, invoer.x != 0f);
            }
            // Runs for vehicles and walkers alike, receiving both the distance actually moved and
            // the distance the step asked for.
            RouteVoortgang(verplaatst.magnitude, stap.magnitude, dt);
        }

        /// <summary>
        /// World-position wrapper around BegaanbaarUv; rijden defaults to false.
        /// </summary>
        bool Begaanbaar(Vector2 p, float straal, bool rijden = false)
        {
            return BegaanbaarUv(NaarRaster(p), straal, rijden);
        }

        /// <summary>
        /// The cell is found by flooring raster coordinates divided by Cel, so with Cel 96, x 200
        /// lies in column 2 and x -1 in column -1. In driving mode, a district block's median is
        /// rejected before the general StraatBotsing.Vrij test.
        /// </summary>
        bool BegaanbaarUv(Vector2 uv, float straal, bool rijden)
        {
            int i = Mathf.FloorToInt(uv.x / Cel);
            int j = Mathf.FloorToInt(uv.y / Cel);
            Blok blok = BlokOp(i, j);
            if (rijden && blok.Wijk != null && OpMiddenberm(uv)) return false;
            return StraatBotsing.Vrij(uv, rijden, straal, blok.Wijk != null, blok.Bots, blok.Land, blok.Kavels);
        }

        /// <summary>
        /// True only inside a district block's Binnen rectangle and outside every lot of Soort 6.
        /// Points outside districts never count as sidewalk.
        /// </summary>
        bool OpStoep(Vector2 p)
        {
            Vector2 uv = NaarRaster(p);
            int i = Mathf.FloorToInt(uv.x / Cel);
            int j = Mathf.FloorToInt(uv.y / Cel);
            Blok blok = BlokOp(i, j);
            if (blok.Wijk == null || !blok.Binnen.Contains(uv)) return false;
            foreach (Kavel k in blok.Kavels)
                if (k.Soort == 6 && k.R.Contains(uv)) return false;
            return true;
        }

        /// <summary>
        /// Returns p when a vehicle fits there. Otherwise it returns the nearest drivable candidate
        /// within 12 units (squared distance 144), converted to world coordinates. If no candidate
        /// qualifies, p is returned unchanged.
        /// </summary>
        Vector2 OpRijbaan(Vector2 p)
        {
            if (Begaanbaar(p, 1.6f, true)) return p;
            Vector2 uv = NaarRaster(p);
            int i = Mathf.FloorToInt(uv.x / Cel);
            int j = Mathf.FloorToInt(uv.y / Cel);
            Blok blok = BlokOp(i, j);
            var kandidaten = new List<Vector2>();
            if (blok.Wijk != null)
            {
                // In a district block, the candidates are the point pushed 0.6 past each edge of
                // the inner rectangle, keeping the other coordinate, which places them out on the
                // surrounding roads.
                Rect binnen = Binnen(i, j);
                kandidaten.Add(new Vector2(binnen.xMin - 0.6f, uv.y));
                kandidaten.Add(new Vector2(binnen.xMax + 0.6f, uv.y));
                kandidaten.Add(new Vector2(uv.x, binnen.yMin - 0.6f));
                kandidaten.Add(new Vector2(uv.x, binnen.yMax + 0.6f));
            }
            else
            {
                // Outside districts, the candidates are the nearest points inside each lot of
                // Soort 6 or 7.
                foreach (Kavel k in blok.Kavels)
                {
                    if (k.Soort == 6 || k.Soort == 7)
                        kandidaten.Add(new Vector2(Mathf.Clamp(uv.x, k.R.xMin, k.R.xMax), Mathf.Clamp(uv.y, k.R.yMin, k.R.yMax)));
                }
            }
            Vector2 beste = p;
            float besteAfstand = 144f;
            foreach (Vector2 kandidaat in kandidaten)
            {
                float afstand = (kandidaat - uv).sqrMagnitude;
                // The cheap distance test comes first, so BegaanbaarUv only runs for candidates
                // that would win.
                if (afstand < besteAfstand && BegaanbaarUv(kandidaat, 1.6f, true))
                {
                    besteAfstand = afstand;
                    beste = UitRaster(kandidaat);
                }
            }
            return beste;
        }

        /// <summary>
        /// Searches grid crossings outward from the one nearest p, ring by ring to Chebyshev
        /// distance 6 (at most 13 by 13 crossings). It returns the first crossing that has a road
        /// to a neighbour and lies in or touches a district, or p if none is found.
        /// </summary>
        Vector2 VrijePlekBij(Vector2 p)
        {
            Vector2 uv = NaarRaster(p);
            // Uses RoundToInt, since crossings sit on grid lines rather than inside cells.
            int ci = Mathf.RoundToInt(uv.x / Cel);
            int cj = Mathf.RoundToInt(uv.y / Cel);
            for (int ring = 0; ring <= 6; ring++)
            {
                for (int di = -ring; di <= ring; di++)
                {
                    for (int dj = -ring; dj <= ring; dj++)
                    {
                        // Only each ring's border is visited, because inner crossings belong to
                        // earlier rings. Within a ring, order follows di and then dj, not true
                        // distance.
                        if (Mathf.Max(Mathf.Abs(di), Mathf.Abs(dj)) != ring) continue;
                        var kruis = new Vector2Int(ci + di, cj + dj);
                        bool weg = false;
                        foreach (Vector2Int r in Richtingen)
                            weg |= WegTussen(kruis, kruis + r, out _, out _, out _);
                        if (!weg) continue;
                        Vector2 plek = UitRaster(K(kruis));
                        // Accepts the crossing if its world position lies in a district or if the
                        // block with the crossing's index is a district block.
                        if (WijkOp(plek) != null || BlokOp(kruis.x, kruis.y).Wijk != null) return plek;
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Moves and culls the existing NPCs, spawns new ones toward the target counts, then
        /// refreshes targets. Counts come from the district the player is in, _wijkHier.
        /// </summary>
        void Npcs(float dt)
        {
            WijkVlak hier = _wijkHier;
            // Walkers are density divided by 80, clamped to 18–80, and an unknown density counts
            // as 4000, giving 50. Cars are a third of the walker count, clamped to 6–25, taken
            // before Drukte scaling: with Drukte 0.5, 50 and 16 become 25 and 8.
            int lopers = Mathf.Clamp(Mathf.RoundToInt((hier != null && hier.Wijk.km2 > 0
                ? (float)hier.Wijk.inwoners / (float)hier.Wijk.km2
                : 4000f) / 80f), 18, 80);
            int autos = Mathf.Clamp(lopers / 3, 6, 25);
            lopers = Mathf.RoundToInt(lopers * StraatKwaliteit.Drukte);
            autos = Mathf.RoundToInt(autos * StraatKwaliteit.Drukte);
            // Outside districts no walkers are kept, and the car count is the land's verkeer
            // value, unscaled by Drukte.
            if (hier == null)
            {
                lopers = 0;
                autos = _land?.verkeer ?? 0;
            }
            // The chance that a new walker is a rival is half the rivalry percentage, so 60 gives
            // 0.3. Outside districts, 20 is used, giving 0.1.
            float rivaal = (hier != null ? hier.Wijk.rivaliteit : 20f) / 100f * 0.5f;

            int wandelaars = 0, rijdend = 0;
            // Iterates backwards so RemoveAt does not shift entries not yet visited.
            for (int i = _npcs.Count - 1; i >= 0; i--)
            {
                Npc n = _npcs[i];
                if (n.Auto) BeweegAuto(ref n, i, dt);
                else
                {
                    n.Vaart = n.Snelheid;
                    n.Pos += n.Richting * (n.Vaart * dt);
                    // A walker with a Halte paces: whenever it is farther than Stop from that
                    // point, it turns around.
                    if (n.Halte != Vector2.zero && (NaarRaster(n.Pos) - n.Halte).magnitude > n.Stop)
                        n.Richting = -n.Richting;
                }
                Vector2 uv = NaarRaster(n.Pos);
                Blok blok = BlokOp(Mathf.FloorToInt(uv.x / Cel), Mathf.FloorToInt(uv.y / Cel));
                // NPCs beyond 190 units from the player are dropped. Walkers are also dropped when
                // they leave district blocks or drift off the kind of street side they were
                // spawned on.
                if ((n.Pos - _pos).sqrMagnitude > 190f * 190f || !n.Auto && (blok.Wijk == null || !LangsZelfde(in n, uv)))
                {
                    _npcs.RemoveAt(i);
                }
                else
                {
                    // The updated n is stored back, and only survivors are counted for the
                    // spawning below.
                    _npcs[i] = n;
                    if (n.Auto) rijdend++;
                    else wandelaars++;
                }
            }
            // Each missing walker is tried through MaakWandelaar first, falling back to Maak. Maak
            // may add nothing, so a shortfall is retried next frame.
            for (int k = wandelaars; k < lopers; k++)
                if (!MaakWandelaar(rivaal, false)) Maak(false, rivaal);
            for (int k = rijdend; k < autos; k++)
                MaakAuto();
            // Adds at most one extra walker per frame through the walking areas, up to 24 × Drukte
            // above the target. The check uses the count from before this frame's spawns.
            if (_wandelVakken.Count > 0 && wandelaars < lopers + 24f * StraatKwaliteit.Drukte)
                MaakWandelaar(rivaal, true);

            // Target lookup runs every half second, while following runs every frame.
            _doelwitTimer -= dt;
            if (_doelwitTimer <= 0f)
            {
                _doelwitTimer = 0.5f;
                DoelwittenBij();
            }
            DoelwitVolgen();
        }

        /// <summary>
        /// Checks that a walker still walks along the same kind of street side. Langs 255, which
        /// cars carry, always passes, and so does any point near a crossing.
        /// </summary>
        bool LangsZelfde(in Npc n, Vector2 uv)
        {
            if (n.Langs == 255) return true;
            // The axis comes from the direction in raster space. lijn is the nearest grid line
            // across the path, and vak is the cell along it.
            Vector2 r = NaarRaster(n.Richting);
            bool liggend = Mathf.Abs(r.x) > Mathf.Abs(r.y);
            int lijn = Mathf.RoundToInt((liggend ? uv.y : uv.x) / Cel);
            int vak = Mathf.FloorToInt((liggend ? uv.x : uv.y) / Cel);
            if (BijKruispunt(uv)) return true;
            Kant kant = SegKant(lijn, vak, !liggend);
            // A Langs other than 0 or 3 must match the segment's Kant exactly, while 0 and 3
            // accept any Weg or Gracht side.
            if (n.Langs != 0 && n.Langs != 3) return (byte)kant == n.Langs;
            return kant == Kant.Weg || kant == Kant.Gracht;
        }

        /// <summary>
        /// Returns the free distance ahead of n, capped at 30, checking the player and other cars
        /// within a lane-wide strip. Each hit only lowers vrij, because voor − 2.3 never exceeds
        /// the old value, so the result reflects the nearest blocker. It can be negative when
        /// something is already close.
        /// </summary>
        float VrijeWeg(int zelf, in Npc n, bool negeerAutos = false)
        {
            float vrij = 30f;
            float breed = InVoertuig ? 2.3f : 1.8f;
            Vector2 d = _pos - n.Pos;
            float voor = Vector2.Dot(d, n.Richting);
            // voor is the projection onto n's heading, and the cross term is the sideways offset.
            // The player counts from 1 unit behind to 30 ahead and within 2.3 (vehicle) or 1.8
            // (walker) sideways, leaving a gap of 2.3 or 0.8.
            if (voor > -1f && voor < vrij && Mathf.Abs(d.x * n.Richting.y - d.y * n.Richting.x) < breed)
                vrij = voor - (InVoertuig ? 2.3f : 0.8f);
            if (negeerAutos) return vrij;

            for (int i = 0; i < _npcs.Count; i++)
            {
                if (i == zelf) continue;
                Npc ander = _npcs[i];
                if (!ander.Auto) continue;
                d = ander.Pos - n.Pos;
                voor = Vector2.Dot(d, n.Richting);
                if (voor <= 0f || voor > vrij + 2.3f) continue;
                float zij = Mathf.Abs(d.x * n.Richting.y - d.y * n.Richting.x);
                // A car heading the same way (dot product above 0.7, within about 45 degrees)
                // blocks within 1.8 sideways at any range. Any other car blocks only within 8
                // ahead and 1.6 sideways.
                bool mee = Vector2.Dot(ander.Richting, n.Richting) > 0.7f;
                if (mee && zij < 1.8f || !mee && voor < 8f && zij < 1.6f)
                    vrij = voor - 2.3f;
            }
            return vrij;
        }

        /// <summary>
        /// Tries to spawn one NPC on a random street segment near the player, and returns without
        /// adding anything when the spot does not suit.
        /// </summary>
        void Maak(bool auto, float rivaal)
        {
            Vector2 uv = NaarRaster(_pos);
            bool liggend = _rng.NextDouble() < 0.5;
            // The street line is chosen randomly near the player, one of the two axes at random,
            // with a spread of 140; the position along it lies within 150 units.
            int lijn = Mathf.RoundToInt(((liggend ? uv.y : uv.x) + (float)(_rng.NextDouble() * 2d - 1d) * 140f) / Cel);
            // kant picks the side of the grid line, -1 or +1.
            int kant = _rng.NextDouble() < 0.5 ? -1 : 1;
            float langs = (liggend ? uv.x : uv.y) + (float)(_rng.NextDouble() * 2d - 1d) * 150f;
            int vak = Mathf.FloorToInt(langs / Cel);
            Wegprofiel profiel = Profiel(lijn, vak, !liggend);
            float breedte = profiel.Breedte;
            Kant soort = SegKant(lijn, vak, !liggend);
            if (!auto && soort == Kant.Dicht) return;

            // Selects the block on the chosen side: for a horizontal line, +1 takes row lijn and
            // -1 the row below. The edge index given to StoepBij is the block edge facing the
            // line.
            Vector2Int blokCel = liggend
                ? new Vector2Int(vak, kant > 0 ? lijn : lijn - 1)
                : new Vector2Int(kant > 0 ? lijn : lijn - 1, vak);
            float stoep = StoepBij(blokCel, liggend ? (kant > 0 ? 0 : 2) : (kant > 0 ? 3 : 1));
            // Walkers stand 1.5 into the sidewalk, plus a random share of any width beyond 3: a
            // sidewalk of 5 gives 1.5 to 3.5.
            float inStoep = 1.5f + (float)_rng.NextDouble() * Mathf.Max(0f, stoep - 3f);
            // Cars sit in the centre of a random lane on their side. Walkers stand 0.6 off the
            // line in an alley, otherwise past half the road width into the sidewalk.
            float dwars = lijn * Cel + kant * (auto
                ? profiel.Midden(_rng.Next(profiel.Stroken))
                : soort == Kant.Steeg ? 0.6f : breedte / 2f + inStoep);
            Vector2 plek = liggend ? new Vector2(langs, dwars) : new Vector2(dwars, langs);
            // A car's direction follows its side, so each side carries one direction, while
            // walkers pick a direction at random.
            Vector2 richting = (liggend ? Vector2.right : Vector2.up) * (auto ? kant : _rng.NextDouble() < 0.5 ? -1 : 1);

            Blok blok = BlokOp(Mathf.FloorToInt(plek.x / Cel), Mathf.FloorToInt(plek.y / Cel));
            // Off district blocks only cars spawn, and only on a land block along a provincial
            // line, moved to a quarter of provinciale_weg from the line.
            if (blok.Wijk == null)
            {
                if (!auto || !blok.Land || !Provinciaal(lijn)) return;
                dwars = lijn * Cel + kant * _land.provinciale_weg / 4f;
                plek = liggend ? new Vector2(langs, dwars) : new Vector2(dwars, langs);
            }

            Vector2 pos = UitRaster(plek);
            // Cars get speeds from 9 to 15 and walkers from 1.2 to 2.
            float snelheid = auto ? 9f + (float)_rng.NextDouble() * 6f : 1.2f + (float)_rng.NextDouble() * 0.8f;
            bool isRivaal = !auto && _rng.NextDouble() < rivaal;
            // Cars get Langs 255, so LangsZelfde never culls them, while walkers record their
            // segment kind. Rivals get one fixed colour, and everyone else gets a random
            // low-saturation hue.
            _npcs.Add(new Npc
            {
                Pos = pos,
                Richting = UitRaster(richting).normalized,
                Auto = auto,
                Rivaal = isRivaal,
                Snelheid = snelheid,
                Vaart = snelheid,
                Langs = auto ? (byte)255 : (byte)soort,
                Kleur = auto
                    ? Color.HSVToRGB((float)_rng.NextDouble(), 0.4f, 0.32f + (float)_rng.NextDouble() * 0.25f)
                    : isRivaal
                        ? Hex("a8301f")
                        : Color.HSVToRGB((float)_rng.NextDouble(), 0.22f, 0.5f + (float)_rng.NextDouble() * 0.15f)
            });
        }

        /// <summary>
        /// Lazily yields named businesses within straal of the player, each with its owner byte and
        /// screen point. It is evaluated on enumeration, so it uses the position and zoom at that
        /// moment, and yields nothing above zoom 120.
        /// </summary>
        public IEnumerable<(string naam, byte eigenaar, Vector2 scherm)> ZakenInBeeld(float straal = 40f)
        {
            if (_zoomNu > 120f) yield break;
            Vector2 uv = NaarRaster(_pos);
            // Scans the cells covering the bounding square; the circle test on each lot's centre
            // then trims the corners.
            int i0 = Mathf.FloorToInt((uv.x - straal) / Cel);
            int i1 = Mathf.FloorToInt((uv.x + straal) / Cel);
            int j0 = Mathf.FloorToInt((uv.y - straal) / Cel);
            int j1 = Mathf.FloorToInt((uv.y + straal) / Cel);
            for (int i = i0; i <= i1; i++)
            {
                for (int j = j0; j <= j1; j++)
                {
                    if (!_blokken.TryGetValue(new Vector2Int(i, j), out Blok blok)) continue;
                    foreach (Kavel k in blok.Kavels)
                    {
                        if (k.Zaak == null) continue;
                        if ((k.R.center - uv).sqrMagnitude > straal * straal) continue;
                        // The anchor is raised 2 above the lot's Nok, and lots that project off
                        // screen are skipped.
                        if (OpScherm(UitRaster(k.R.center), Nok(k) + 2f, out Vector2 scherm))
                            yield return (k.Zaak, k.Eigenaar, scherm);
                    }
                }
            }
        }

        StraatBende[] _bendeData = Array.Empty<StraatBende>();
        string _bendeWijk = "";
        float _bendeTijd = -999f;
        readonly List<(StraatBende d, Vector2 wereld, Vector2 stip)> _bendePlek = new List<(StraatBende, Vector2, Vector2)>();
        readonly Dictionary<string, float> _bendeNaderd = new Dictionary<string, float>();
        readonly List<List<Vector2>> _laanPunten = new List<List<Vector2>>();
        readonly List<Vector2> _punten = new List<Vector2>();
        /// <summary>
        /// ZakenInBeeld yields nothing while this exceeds 120.
        /// </summary>
        float _zoomNu = 55f;
        Vector2 _camVorig = new Vector2(1e6f, 1e6f);

        public string VoertuigSoort = "";
        public string VoertuigKleur = "";

        readonly List<(StraatVoertuigen.Soort soort, Vector2 pos, Vector2 richting, Color kleur)> _toonRij =
            new List<(StraatVoertuigen.Soort, Vector2, Vector2, Color)>();
        string _ritLabel = "";
        float _ritVersnelling = 1f;
        StraatVoertuigen.Soort _ritSoort = StraatVoertuigen.Soort.Taxi;
        Vector2 _taxiRichting = Vector2.right;
        string _oudVervoer = "";
        string _oudVervoerNaam = "";
        public string Vervoer = "";
        public string VervoerNaam = "";
        Vector2 _offerteVoor = new Vector2(1e9f, 1e9f);
        float _offerteTijd = -100f;

        public List<string> EigenPanden = new List<string>();

        readonly Dictionary<Vector2Int, WijkVlak> _celWijk = new Dictionary<Vector2Int, WijkVlak>();
        StraatPand[] _panden = Array.Empty<StraatPand>();
        string _pandenSleutel = "";
        readonly Dictionary<Vector2Int, List<StraatPand>> _eigenOp = new Dictionary<Vector2Int, List<StraatPand>>();
        readonly LiveFiguren _live = new LiveFiguren();
        string _liveToken = "";
        float _liveMeldTijd = -10f;
        float _livePollTijd = -10f;
        readonly LiveMelding _liveMelding = new LiveMelding();

        StraatNpc[] _npcData = Array.Empty<StraatNpc>();
        string _npcWijk = "";
        float _npcTijd = -999f;
        readonly List<(StraatNpc d, Vector2 wereld, Vector2 stip)> _npcPlek = new List<(StraatNpc, Vector2, Vector2)>();

        readonly List<Rect> _liveLabels = new List<Rect>();
        readonly Stopwatch _klok = new Stopwatch();
        float _kzZoom = 1f;
        bool _kzVolgt = true;
        string _kzPlaats = "";
        float _kzBasis = 1500f;
        readonly List<KaartMarker> _markers = new List<KaartMarker>();
        float _markersTijd = -10f;
        string _kzRtSleutel = "";
        readonly List<(Vector2 pos, List<KaartMarker> inGroep)> _kzGroepen = new List<(Vector2, List<KaartMarker>)>();
        readonly HashSet<long> _kzRanden = new HashSet<long>();

        /// <summary>
        /// When this list is non-empty, Npcs spawns extra walkers through MaakWandelaar.
        /// </summary>
        readonly List<Rect> _wandelVakken = new List<Rect>();

        readonly List<Rect> _bezet = new List<Rect>();
        public readonly List<Rect> Voorrang = new List<Rect>();
        readonly List<PlekRij> _plekRijen = new List<PlekRij>();

        int _kaartFrame = -100;
        float _kaartVerhouding = 1f;
        Rect _kaartGui = new Rect(0, 0, 168, 168);

        float _gc = 1.0f;

        bool _kaartVuil = true;
        string _kaartPlaats = "";
        float _kaartHalf = 1500f;

        readonly List<Rect> _labels = new List<Rect>();
        readonly GUIContent _inhoud = new GUIContent();
        readonly Dictionary<string, Plaats> _plaatsen = new Dictionary<string, Plaats>();
        readonly HashSet<string> _burenGeladen = new HashSet<string>();

        readonly Dictionary<string, StraatDoelwitten> _doelwittenPer = new Dictionary<string, StraatDoelwitten>();
        readonly Dictionary<string, float> _doelwittenTijd = new Dictionary<string, float>();
        readonly HashSet<string> _doelwittenBezig = new HashSet<string>();
        readonly List<StraatDoelwit> _doelwitLijst = new List<StraatDoelwit>();
        readonly Dictionary<int, int> _doelwitHalte = new Dictionary<int, int>();

        readonly Dictionary<Vector2Int, GrootVlak> _grootCel = new Dictionary<Vector2Int, GrootVlak>();
        readonly List<GrootVlak> _grootLijst = new List<GrootVlak>();

        readonly Vector3[] _vignetPunten = new Vector3[16];

        int _plekFrame = -10;
        readonly Dictionary<Vector2Int, List<StraatPlek>> _plekOp = new Dictionary<Vector2Int, List<StraatPlek>>();
        string _plekkenSleutel = "";
        readonly Dictionary<string, StraatPlekken> _plekkenPer = new Dictionary<string, StraatPlekken>();
        readonly Dictionary<string, float> _plekkenTijd = new Dictionary<string, float>();
        readonly HashSet<string> _plekkenBezig = new HashSet<string>();
        readonly Dictionary<string, Vector2> _plekPunt = new Dictionary<string, Vector2>();
        readonly Dictionary<string, float> _plekHoog = new Dictionary<string, float>();
        readonly Dictionary<string, WijkVlak> _wijkOpId = new Dictionary<string, WijkVlak>();
        readonly List<(StraatPlek plek, PlekType type, Vector2 scherm)> _plekkenHier = new List<(StraatPlek, PlekType, Vector2)>();

        readonly Dictionary<Vector2Int, bool> _celLand = new Dictionary<Vector2Int, bool>();
        readonly Dictionary<Vector2Int, CelBeeld> _celBeeld = new Dictionary<Vector2Int, CelBeeld>();
        readonly Dictionary<long, Kant> _seg = new Dictionary<long, Kant>();
        readonly Dictionary<long, Wegprofiel> _profiel = new Dictionary<long, Wegprofiel>();

        float _losSinds = -10f;

        readonly StraatGebaren _gebaren = new StraatGebaren();
        readonly List<Vector2> _vingers = new List<Vector2>(2);
        float _zoom = 45f;
        /// <summary>
        /// Holds walkers and cars together. Npcs removes entries while iterating backwards, and
        /// VrijeWeg takes an index into this list to skip its own NPC.
        /// </summary>
        readonly List<Npc> _npcs = new List<Npc>();
        /// <summary>
        /// The fixed seed 1 makes spawning draw the same random sequence for the same order of
        /// calls.
        /// </summary>
        System.Random _rng = new System.Random(1);
        float _rivaliteitNu = 30f;

        readonly Dictionary<string, StraatZaken> _zakenPer = new Dictionary<string, StraatZaken>();
        readonly HashSet<string> _zakenBezig = new HashSet<string>();
        readonly Dictionary<string, float> _zakenTijd = new Dictionary<string, float>();
        readonly HashSet<string> _zakenWijken = new HashSet<string>();
        readonly Dictionary<Vector2Int, List<StraatZaak>> _zaakOp = new Dictionary<Vector2Int, List<StraatZaak>>();

        /// <summary>
        /// Grid cell size in raster units: cell indices are raster coordinates divided by it, and
        /// grid lines lie at its multiples.
        /// </summary>
        float Cel = 96f;
        float Weg = 12f;
        float Hoofdweg = 20f;
        string _regio = "europa";
        int _beeldFrame = -100;
        /// <summary>
        /// When false, Beweeg ignores the movement keys.
        /// </summary>
        public bool Toetsen = true;
        public string PlaatsId = "";
        public string PlaatsNaam = "";
        readonly List<WijkVlak> _wijken = new List<WijkVlak>();
        /// <summary>
        /// Keyed by cell index; ZakenInBeeld skips cells without an entry.
        /// </summary>
        readonly Dictionary<Vector2Int, Blok> _blokken = new Dictionary<Vector2Int, Blok>();
        readonly Dictionary<Vector2Int, GameObject> _chunks = new Dictionary<Vector2Int, GameObject>();

        readonly ChunkWerk _nuWerk = new ChunkWerk();
        public string WijkId = "";
        public string WijkNaam = "";
        readonly List<Vector2Int> _weg = new List<Vector2Int>();
    }
}
