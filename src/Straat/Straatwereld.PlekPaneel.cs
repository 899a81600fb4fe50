using System;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using VeltaVan.Ui;
using UnityEngine;
using Random = System.Random;

namespace VeltaVan.Straat
{
    // LEVEN OP STRAAT: een wereld om te lopen en te rijden. Jij loopt er, je stapt in een auto en rijdt weg.
    public sealed partial class Straatwereld : MonoBehaviour
    {
        // De ruwe plek van een pand: binnen het kader van zijn wijk, en zonder wijk uit lon/lat.
        Vector2 RuwPunt(StraatPlek p)
        {
            var vlak = VlakVan(p.wijk);
            // With a district, pos holds fractions of the district frame: pos (0.5, 0.5) is the
            // centre of the frame.
            return vlak != null && p.pos != null && p.pos.Length >= 2
                ? vlak.Kader.min + Vector2.Scale(new Vector2(p.pos[0], p.pos[1]), vlak.Kader.size)
                : UitLonLat(p.lon, p.lat);
        }

        Vector2 PlekPunt(StraatPlek p)
        {
            // A known spot is returned at once. Otherwise the block is built first, because
            // building it can fill _plekPunt for this spot.
            if (_plekPunt.TryGetValue(p.id, out var byb)) return byb;
            // Het pand bestaat nog niet in de kaart: maak de blok waar het in zit, dan vinden we het.
            if (CelVanPlek(p) is Vector2Int ch) { BlokOp(ch.x, ch.y); if (_plekPunt.TryGetValue(p.id, out byb)) return byb; }
            Vector2 ruw = RuwPunt(p);
            // Een zaak: de voordeur, net buiten de gevel, want daar staat hij.
            if (!string.IsNullOrEmpty(p.zaak))
            {
                foreach (var (cel, lijst) in _zaakOp)
                    foreach (var z in lijst)
                    {
                        if (z.id != p.zaak) continue;
                        foreach (var k in BlokOp(cel.x, cel.y).Kavels)
                        {
                            if (k.Info?.id != p.zaak) continue;
                            Voorgevel(k, out Vector2 v1, out Vector2 v2, out Vector2 uit);
                            // Door point: middle of the front face, pushed 2.2 units outward along
                            // the facade normal.
                            Vector2 m = (v1 + v2) / 2f + uit * 2.2f;
                            _plekPunt[p.id] = m;
                            return m;
                        }
                    }
                // Nog niet gevonden: dan niet onthouden.
                return VrijePlekNaast(ruw);
            }
            var punt = VrijePlekNaast(ruw);
            _plekPunt[p.id] = punt;
            return punt;
        }

        void TekenPlekken(Straatwereld.Bouwer vast, Straatwereld.Bouwer licht)
        {
            var tijdTril = 0.5f + 0.5f * Mathf.Sin(Time.time * 2.6f);
            // Dichtbij klein, op afstand leesbaar.
            float grootX = Mathf.Max(1f, _zoomNu / 60f);
            foreach (var (p, t, wr) in _plekkenHier)
            {
                bool leeg = PlekRegels.Leeg(p, t);
                Color lijstkleur = leeg ? new Color(0.45f, 0.43f, 0.4f) : t.Kleur;
                float gg = (t.zwaar ? 2.2f : 1.5f) * grootX;
                licht.Gloed(wr, gg * 2.6f, Alfa(lijstkleur, leeg ? 0.12f : 0.32f), 14);
                licht.Ring(wr, gg, gg + 0.3f * grootX, Alfa(lijstkleur, leeg ? 0.45f : 0.75f + 0.20f * tijdTril), 22);
                // Staat er op de plek een hoger gebouw (_plekHoog), dan volgt de paal die hoogte en wordt hij dikker.
                float top = leeg ? 2.2f : 4.5f + (t.zwaar ? 2f : 0f);
                // A taller building on the spot raises the pole to its height and doubles its
                // thickness; a lower one leaves the default.
                var van = _plekHoog.TryGetValue(p.id, out var h) ? h : top;
                var lijster = van > top;
                if (lijster) top = van;
                float gd = lijster ? 2f : 1f;
                Kist(vast, wr, Vector2.right, 0.09f * gd, 0.09f * gd, 0f, top, Alfa(lijstkleur, leeg ? 0.5f : 0.9f), Alfa(lijstkleur, leeg ? 0.35f
                    : 0.75f));
                vast.Z = top; vast.Schijf(wr, lijster ? (0.9f * grootX) : 0.28f, Alfa(lijstkleur, leeg ? 0.5f : 1f), 10); vast.Z = 0f;
                // Gloed aan de top, een ring erom heen.
                if (lijster)
                {
                    licht.Z = top; licht.Gloed(wr, 4f * grootX, Alfa(lijstkleur, leeg ? 0.15f : 0.4f), 12); licht.Ring(wr, 1.3f * grootX, 1.6f * grootX, Alfa(lijstkleur, 0.7f + 0.25f * tijdTril), 18); licht.Z = 0f;
                }
            }
            // Het aanbod: een gouden ring met een paal.
            if (Doel != null && Doel.Soort == "aanbod")
            {
                float gg = 2.4f * grootX;
                licht.Gloed(Doel.Punt, gg * 3f, Alfa(Grens, 0.35f), 14);
                licht.Ring(Doel.Punt, gg, gg + 0.35f * grootX, Alfa(Grens, 0.7f + 0.3f * tijdTril), 24);
                Kist(vast, Doel.Punt, Vector2.right, 0.11f, 0.11f, 0f, 7f, Alfa(Grens, 0.95f), Alfa(Grens, 0.8f));
            }
        }

        // Het aanbod als doel. Ligt het al op dat punt, dan blijft het zoals het is.
        public void ZetAanbodDoel(double lon, double lat, string naam)
        {
            // Same offer point within 1e-7 degrees: nothing changes, so the target and its route
            // are not reset every frame.
            if (Doel != null && Doel.Soort == "aanbod" && Math.Abs(Doel.Lon - lon) < 0.0000001
                && Math.Abs(Doel.Lat - lat) < 0.0000001) return;
            ZetDoelLonLat(lon, lat, naam, "aanbod");
        }
        public void WisAanbodDoel() { if (Doel != null && Doel.Soort == "aanbod") WisDoel(); }

        // Waarom de plek leeg is. Met de aanvultijd als die er is, en wat er mist voor de goedkoopste klus
        // die meer kost dan er nog is.
        static string LeegTekst(StraatPlek p, PlekType t)
        {
            if (p.voorraad <= 0)
                return p.terug <= 0 ? Straattekst.T("plek_leeg_kort") : Straattekst.T("plek_leeg", PlekRegels.Terug(p.terug));
            // Cheapest possible job that costs more than the stock left, to show what is missing.
            var net = t?.klussen?.Where(k => k.kan && k.kost > p.voorraad).OrderBy(k => k.kost).FirstOrDefault();
            var regel = net != null ? Straattekst.T("plek_te_weinig", p.voorraad, net.naam, net.kost)
                : Straattekst.T("plek_te_weinig_kort", p.voorraad);
            if (p.terug > 0) regel += " " + Straattekst.T("plek_aanvul", PlekRegels.Terug(p.terug));
            // A job that is blocked for another reason, though the stock covers it, gets its
            // reason on its own line.
            var duur = t?.klussen?.FirstOrDefault(k => !k.kan && Mathf.Max(1, k.kost) <= p.voorraad && !string.IsNullOrEmpty(k.reden));
            if (duur != null) regel += "\n" + duur.naam + ": " + duur.reden;
            return regel;
        }

        void TekenPlekPaneel(Rect vak)
        {
            _plekRect = Rect.zero;
            _plekBij = null;
            _bijAanbod = Doel != null && Doel.Soort == "aanbod" && (Doel.Punt - _pos).magnitude <= StartAfstand;
            var aanbodBij = _bijAanbod;
            if (!aanbodBij)
                foreach (var (p, t, wr) in _plekkenHier)
                {
                    // Only the first entry is checked, whether it is in range or not. This assumes
                    // _plekkenHier is sorted by distance.
                    if ((wr - _pos).magnitude > StartAfstand) break;
                    _plekBij = p; _plekBijType = t; break;
                }
            if (_plekBij == null && !aanbodBij) return;
            var knopH = Aanraak.Tik(30f);
            // Walking to another spot resets the chosen job and the expanded list.
            if (_plekBij != null && _plekBij.id != _plekVoor) { _plekVoor = _plekBij.id; _plekKeuze = null; _plekAlles = false; }
            var rijen = _plekBij != null ? PlekRijen(_plekBijType) : _plekRijen;
            // Leeg: geen knoppen maar de reden. Is er wel iets af te koelen, dan blijft alleen dat over.
            var leeg = _plekBij != null && PlekRegels.Leeg(_plekBij, _plekBijType);
            // An empty spot that can cool down keeps only its cool-down rows and is then not
            // treated as empty.
            if (leeg && _plekBijType.Afkoelen) { rijen.RemoveAll(x => x.Soort != RijSoort.Afkoel); leeg = false; }
            var bezig = KlusBezig; bool kaart = bezig || AanbodInBeeld;
            float rh = 0;
            if (!bezig && !aanbodBij && !leeg) foreach (var rij in rijen) rh += RijHoogte(rij, knopH);
            int txRegels = bezig ? 0 : aanbodBij ? 1 : 0;
            float paneelBr = Mathf.Min(vak.width - 24f, kaart ? 300f : 380f);
            // Too narrow for a readable panel: nothing is drawn, and the hit area stays empty.
            if (paneelBr < 200f) { _plekRect = Rect.zero; return; }
            var beeld = aanbodBij || Aanraak.Vol || kaart ? null : BeeldBank.Plek(_plekBijType.id);
            float beeldH = beeld != null ? 86f : 0f;
            _leegStijl ??= new GUIStyle(Stijl.KleinRegel) { wordWrap = true, richText = true };
            var reden = leeg ? "<color=#e0705e>" + LeegTekst(_plekBij, _plekBijType) + "</color>" : null;
            float redenH = leeg ? Mathf.Max(18, _leegStijl.CalcHeight(new GUIContent(reden), paneelBr - 28)) + 4 : 0;
            // Height is 52 for title and type line, plus image, offer button, rows and the busy or
            // reason line. This must match the drawing below, or the content overflows.
            float hh = 52 + beeldH + txRegels * (knopH + 6f) + rh + (bezig ? 22 : leeg ? redenH : 0);
            Rect r = new Rect(vak.center.x - paneelBr / 2, vak.yMax - hh - 14, paneelBr, hh);
            // Wat al op het scherm staat, daar schuift het paneel langs.
            _bezet.Clear(); _bezet.AddRange(Voorrang); _bezet.Add(_instapGui);
            if (_gekozen != null) _bezet.Add(_zaakGui);
            // Panel rect, frame and screen rect are stored for input checks elsewhere.
            r = Indeling.Plaats(r, vak, _bezet, 8); _plekRect = Aanraak.NaarScherm(r); _plekVak = r; _plekFrame = Time.frameCount;
            // Terwijl er iets loopt, staat het paneel er nog wel maar vager, met 'bezig' in plaats van de knoppen.
            Color was = GUI.color;
            if (bezig) GUI.color = new Color(1, 1, 1, 0.8f);
            Stijl.PaneelVlak(r);
            // Het aanbod in goud, een plek in de kleur van zijn soort.
            var lijstkleur = aanbodBij ? Stijl.Goud : _plekBijType.Kleur;
            Stijl.Vlak(new Rect(r.x, r.y, 3, r.height), lijstkleur);
            float py = r.y + 8;
            if (beeldH > 0)
            {
                var rb = new Rect(r.x + 3, r.y, r.width - 3, beeldH);
                BeeldBank.Teken(rb, beeld, false, 0.85f); BeeldBank.VerloopOnder(rb, 0.75f, 0.95f); py += beeldH;
            }
            if (aanbodBij)
            {
                GUI.Label(new Rect(r.x + 14, py, r.width - 28, 22), Doel.Label, Stijl.KopRegel); py += 24;
                GUI.Label(new Rect(r.x + 14, py, r.width - 28, 18), Straattekst.T("plek_aanbod"), Stijl.KleinRegel); py += 22;
                if (bezig)
                    GUI.Label(new Rect(r.x + 14, py, r.width - 28, 18), "<color=#9c9488>" + Taal.T("plek_bezig") + "</color>", Stijl.KleinRegel);
                else if (GUI.Button(new Rect(r.x + 14, py, r.width - 28, knopH), Straattekst.T("plek_aanbod_ja"), Stijl.Knop)) AanbodHier?.Invoke();
                // Every early return restores the GUI colour, or the dimming would leak into later
                // IMGUI drawing.
                GUI.color = was;
                return;
            }
            var naam = PlekNaam(_plekBij, _plekBijType);
            GUI.Label(new Rect(r.x + 14, py, r.width - 28, 22), naam, Stijl.KopRegel); py += 24;
            var enkel = _plekBijType.klussen == null || _plekBijType.klussen.Length == 0;
            var naamRegel = _plekBij.per_klus || enkel ? "" : Straattekst.T("plek_voorraad", _plekBij.voorraad, _plekBij.max);
            var regelTekst = string.IsNullOrEmpty(_plekBij.naam) && !enkel ? naamRegel
                : string.IsNullOrEmpty(naamRegel) ? _plekBijType.naam
                : _plekBijType.naam + " · " + naamRegel;
            GUI.Label(new Rect(r.x + 14, py, r.width - 28, 18), regelTekst, Stijl.KleinRegel); py += 22;
            if (bezig)
            {
                GUI.Label(new Rect(r.x + 14, py, r.width - 28, 18), "<color=#9c9488>" + Taal.T("plek_bezig") + "</color>", Stijl.KleinRegel);
                GUI.color = was;
                return;
            }
            if (leeg)
            {
                GUI.Label(new Rect(r.x + 14, py, r.width - 28, redenH), reden, _leegStijl);
                GUI.color = was;
                return;
            }
            foreach (var rij in rijen)
            {
                var rr = new Rect(r.x + 14, py, r.width - 28, (rij.Soort == RijSoort.Meer || rij.Soort == RijSoort.Terug) ? Mathf.Max(24f, knopH - 6) : knopH);
                var stijl = (rij.Soort == RijSoort.Meer || rij.Soort == RijSoort.Terug) ? Stijl.KnopKlein : Stijl.Knop;
                // A job row needs the spot's stock to cover its cost, with at least 1. In per-job
                // mode the job must not be listed in op.
                GUI.enabled = rij.Kan && (rij.Soort != RijSoort.Klus || (_plekBij.per_klus
                    ? (_plekBij.op == null || Array.IndexOf(_plekBij.op, rij.Id) < 0)
                    : _plekBij.voorraad >= Mathf.Max(1, rij.Kost)));
                var getNaar = rij.Soort;
                if (GUI.Button(rr, Stijl.Afkappen(rij.Tekst, stijl, rr.width - 12), stijl))
                    switch (getNaar)
                    {
                        case RijSoort.Klus: KlusOpPlek?.Invoke(rij.Id, _plekBij.id); break;
                        case RijSoort.Afkoel: AfkoelenOpPlek?.Invoke(rij.Id, _plekBij.id); break;
                        case RijSoort.Reeks: _plekKeuze = rij.Id; break;
                        case RijSoort.Meer: _plekAlles = !_plekAlles; break;
                        case RijSoort.Terug: _plekKeuze = null; break;
                    }
                GUI.enabled = true;
                py += rr.height + 6;
                if (MetRegel(rij)) { GUI.Label(new Rect(r.x + 16, py - 4, r.width - 30, 16), "<color=#9c9488>" + Stijl.Afkappen(rij.Reden, Stijl.KleinRegel, r.width - 34) + "</color>", Stijl.KleinRegel); py += 16; }
            }
            GUI.color = was;
        }

        // Een regel met de reden onder een rij die niet kan, en onder afkoelen.
        static bool MetRegel(PlekRij rij) => (!rij.Kan || rij.Soort == RijSoort.Afkoel) && !string.IsNullOrEmpty(rij.Reden);
        static float RijHoogte(PlekRij rij, float knopH) => ((rij.Soort == RijSoort.Meer || rij.Soort == RijSoort.Terug) ? Mathf.Max(24f, knopH - 6) : knopH) + 6 + (MetRegel(rij) ? 16 : 0);

        List<PlekRij> PlekRijen(PlekType t)
        {
            _plekRijen.Clear();
            // Een gekozen klus met varianten toont die varianten; anders eerst afkoelen, dan de klussen.
            var klussen = t?.klussen ?? System.Array.Empty<PlekKlus>();
            // A job only opens as a list when it has more than one variant; with one it is a plain
            // job row.
            var open = Array.FindLast(klussen, k => k.id == _plekKeuze && k.varianten != null && k.varianten.Length > 1);
            if (open != null)
            {
                foreach (var v in open.varianten)
                {
                    if (_plekRijen.Count >= 6) break;  // niet meer dan zes varianten.
                    _plekRijen.Add(new PlekRij(RijSoort.Klus, v.naam, v.id, v.kan, v.reden, v.kost));
                }
                _plekRijen.Add(new PlekRij(RijSoort.Terug, "‹  " + Taal.T("terug"), null, true, "", 1));
                return _plekRijen;
            }
            var af = t?.afkoelen ?? System.Array.Empty<AfkoelActie>();
            foreach (var a in af)
                _plekRijen.Add(new PlekRij(RijSoort.Afkoel, a.naam + " · " + Opmaak.Geld(a.kosten), a.id, a.kan,
                    a.kan ? a.Effect() : a.over > 0 ? a.Effect() + " · " + Taal.T("afkoel_nog", PlekRegels.Terug(a.over)) : a.reden, 1));
            // Collapsed lists show 3 jobs, or 2 on a full-touch layout; the more-button appears
            // only above that limit.
            int grens = _plekAlles ? klussen.Length : Aanraak.Vol ? 2 : 3;
            for (int i = 0; i < klussen.Length && i < grens; i++)
            {
                var k = klussen[i];
                if (k.varianten != null && k.varianten.Length > 1)
                    _plekRijen.Add(new PlekRij(RijSoort.Reeks, k.naam + " · " + Taal.T("varianten_kort", k.varianten.Length), k.id, k.KanIets, k.reden, 1));
                else _plekRijen.Add(new PlekRij(RijSoort.Klus, k.naam, k.id, k.kan, k.reden, k.kost));
            }
            if (klussen.Length > (Aanraak.Vol ? 2 : 3))
                _plekRijen.Add(new PlekRij(RijSoort.Meer, _plekAlles ? Taal.T("plek_minder") : Taal.T("plek_meer", klussen.Length - grens), null, true, "", 1));
            return _plekRijen;
        }

        // ---------- de weg ----------

        public bool OpRoute => _route != null;
        // Wat er nog te lopen staat, in meters langs de route.
        public float RouteMeters { get; private set; }
        // Hoe lang dat duurt bij dit vervoer: te voet 7 m/s, in de auto 0,6 van de topsnelheid.
        public float RouteSeconden => RouteMeters / Kruissnelheid(InVoertuig);
        // Waar de route heenwil, voor wie tussendoor naar de kaart kijkt.
        public Vector2 RouteDoel => _doel;

        /// <summary>
        /// Walking speed is fixed at 7; driving uses 0.6 of the vehicle's top speed, so
        /// RouteSeconden is an estimate and not a minimum.
        /// </summary>
        float Kruissnelheid(bool rijden) => !rijden ? 7f : StraatVoertuigen.TopSnelheid(MijnSoort) * 0.6f;

        public void GaNaar(Vector2 punt)
        {
            _doel = punt;
            _route = Plan(_pos, punt, InVoertuig);
            // No route found: the route state is cleared and a message is shown until 2.5
            // seconds from now.
            if (_route == null) { StopRoute(); _melding = Straattekst.T("geen_weg"); _meldingTot = Time.realtimeSinceStartup + 2.5f; return; }
            _melding = null;
            _routeIdx = 0; _vast = 0f; _herberekend = false;
            RouteMeters = Lengte();
            // Only offer a vehicle when walking, when one is available and when the route is
            // longer than VerLopen.
            _voorstel = !InVoertuig && !string.IsNullOrEmpty(Vervoer) && RouteMeters > VerLopen;
        }

        public void StopRoute() { _route = null; _voorstel = false; RouteMeters = 0f; }

        // Wat er nog over is: van jou naar het volgende punt, en zo verder langs de route.
        float Lengte()
        {
            if (_route == null) return 0f;
            var d = 0f;
            for (var i = _routeIdx; i < _route.Count; i++)
            {
                // The first leg is measured from the current position, not from the previous route
                // point, so the distance shrinks while walking.
                d += Vector2.Distance(i > _routeIdx ? _route[i - 1] : _pos, _route[i]);
            }

            return d;
        }

        void VolgRouteBij()
        {
            if (_route == null) return;
            RouteMeters = Lengte();
        }

        ///<summary>
        /// Lopen: de richting naar het volgende punt van de route.
        /// </summary>
        bool RouteLopen(out Vector2 richting)
        {
            richting = Vector2.zero;
            if (_route == null) return false;
            while (_routeIdx < _route.Count && Vector2.Distance(_route[_routeIdx], _pos) < 1f) _routeIdx++;
            if (_routeIdx >= _route.Count) { StopRoute(); return true; }
            richting = (_route[_routeIdx] - _pos).normalized;
            return true;
        }

        // Het stuur kijkt naar het punt ná dit hoekje, niet naar het hoekje zelf. Richt hij eerst op het eerstvolgende
        // hoekje dan heeft hij op de laatste meters nog te weinig voorsprong om het volgende te halen, en hobbelt hij
        // in stummelstukjes de hoeken om.
        bool RouteSturen(float max, out float hoek, out float snelheid)
        {
            hoek = _hoek; snelheid = 0f;
            if (_route == null) return false;
            while (_routeIdx < _route.Count - 1)
            {
                var nabij = _route[_routeIdx];
                var wegluidt = Vector2.Dot(_pos - nabij, _route[_routeIdx + 1] - nabij) > 0f;
                // A corner counts as passed when it is within 4.5 m, or when the car is already
                // beyond it toward the next point and within 12 m. Otherwise the car would turn
                // back to reach a corner it has already overshot.
                if ((nabij - _pos).magnitude >= 4.5f && !(wegluidt && (nabij - _pos).magnitude < 12f))
                {
                    break;
                }
                _routeIdx++;
            }

            var doel = _route[_routeIdx];
            var tot = doel - _pos;
            var nd = tot.magnitude;
            var laatste = _routeIdx == _route.Count - 1;
            var pdv = _routeIdx > 0 ? _route[_routeIdx - 1] : _pos;
            // The last point ends the route when it is close enough, or when the car has driven
            // past it (positive dot product with the last leg). Without the second check a car
            // that overshoots would circle back.
            if (laatste && (nd < 2.5f || Vector2.Dot(_pos - doel, doel - pdv) > 0f)) { StopRoute(); return true; }
            // In het midden van de baan rijden, niet op de middenlijn: de volgende bocht is naar rechts
            // en een auto die dáárop stuurde lag in tegenliggershoek zodra het stuur draaide.
            var ri = Inhalen(doel, pdv, Time.deltaTime) - _pos;
            hoek = Mathf.Atan2(ri.y, ri.x) * Mathf.Rad2Deg;
            var vaart = 0f;
            if (!laatste)
            {
                // En voor een bocht die scherp genoeg is om verkeerd te lopen: langzamer aan. Vanaf 25 graden
                // zakt de vaart, tot 7 bij een rechte hoek.
                var a = Vector2.Angle(doel - pdv, _route[_routeIdx + 1] - doel);
                // Example: a 57.5 degree corner lies halfway between 25 and 90, so the speed is
                // halfway between max and 7.
                vaart = a > 25f ? Mathf.Lerp(max, 7f, Mathf.InverseLerp(25f, 90f, a)) : max;
            }

            // Remmen voor het eindpunt zelf ook. Met een vaste vaartlimiet tot aan het laatste hoekje reed hij
            // hard op het bestemmingspunt af en remde daar pas.
            var vaarstop = Mathf.Max(0f, nd - (laatste ? 1.5f : 4f));
            // Braking curve v² = v0² + 2·a·s with a deceleration of 11: the speed allowed at
            // distance s from the stop point. Example: corner speed 7 and 10 m left give sqrt(49 +
            // 220) ≈ 16.4, capped at max.
            snelheid = Mathf.Min(max, Mathf.Sqrt(vaart * vaart + 2 * 11f * vaarstop));
            // A heading change of more than 60 degrees caps the speed at 6, so a sharp turn is not
            // taken at full speed.
            if (Mathf.Abs(Mathf.DeltaAngle(_hoek, hoek)) > 60f) snelheid = Mathf.Min(snelheid, 6f);
            return true;
        }

        // Zit je vast (1,2 s te weinig voortgang), dan wordt de route één keer opnieuw gepland; zit je daarna
        // weer vast, dan stopt hij.
        void RouteVoortgang(float gedaan, float gewild, float dt)
        {
            if (_route == null || gewild < 0.0001f) { _vast = 0f; return; }
            // Progress below a quarter of the intended distance adds time, and good progress
            // slowly wins it back, so one slow frame does not count as stuck.
            _vast = gedaan < gewild * 0.25f ? _vast + dt : Mathf.Max(0f, _vast - dt);
            if (_vast < 1.2f) return;
            _vast = 0f;
            if (_herberekend) { StopRoute(); return; }
            // Replanning through GaNaar recomputes the offer to switch to a vehicle; the old value
            // is kept so a replan does not show or hide it.
            var voor = _voorstel;
            GaNaar(_doel);
            _voorstel = voor;
            // The flag is only reset by GaNaar, so a second stuck after one replan ends the route.
            _herberekend = true;
        }

        Vector2 K(Vector2Int k) => new Vector2(k.x * Cel, k.y * Cel);

        bool IsLand(Vector2Int c) =>
            _celLand.TryGetValue(c, out var h) ? h : _celLand[c] = WijkVanCel(c.x, c.y) == null && OpLand(UitRaster(new Vector2((c.x + 0.5f) * Cel, (c.y + 0.5f) * Cel)));

        bool WegTussen(Vector2Int p, Vector2Int q, out bool hoofd, out Vector2Int c1, out Vector2Int c2)
        {
            // Verticaal (zelfde x) of horizontaal: de lijn waar het stuk op ligt, waar het begint, en de cellen aan weerszijden.
            var verticaal = p.x == q.x;
            var lijn = verticaal ? p.x : p.y;
            var vanaf = verticaal ? Mathf.Min(p.y, q.y) : Mathf.Min(p.x, q.x);
            c1 = verticaal ? new Vector2Int(lijn - 1, vanaf) : new Vector2Int(vanaf, lijn - 1);
            c2 = verticaal ? new Vector2Int(lijn, vanaf) : new Vector2Int(vanaf, lijn);
            // In de stad: de weg zoals de wijk hem legt.
            if (WijkVanCel(c1.x, c1.y) != null || WijkVanCel(c2.x, c2.y) != null)
            {
                // Inside a district every fifth grid line is a main road.
                hoofd = lijn % 5 == 0;
                return SegKant(lijn, vanaf, verticaal) == Kant.Weg;
            }
            // Daarbuiten: de provinciale wegen, zolang er aan een kant land is.
            hoofd = true;
            // Outside the city only provincial lines count, and only where at least one side is
            // land, so roads do not run over water.
            return Provinciaal(lijn) && (IsLand(c1) || IsLand(c2));
        }

        float WegKosten(Vector2Int p, Vector2Int q, bool rijden)
        {
            // -1 marks a missing road between the two grid points.
            if (!WegTussen(p, q, out var hoofd, out _, out _)) return -1;
            if (!rijden) return Cel;
            // Driving prefers main roads (0.6 of the cell) and adds 6 per segment, so routes with
            // fewer turns or segments win. Walking only counts distance.
            return Cel * (hoofd ? 0.6f : 1f) + 6f;
        }

        // Het dichtstbijzijnde punt op een weg: ring voor ring rond de eigen cel, tot één ring voorbij de eerste treffer.
        bool Projecteer(Vector2 wereld, out Wegpunt uit)
        {
            var best = default(Wegpunt);
            var uv = NaarRaster(wereld);
            int i = Mathf.FloorToInt(uv.x / Cel), j = Mathf.FloorToInt(uv.y / Cel);
            float beste = float.MaxValue;
            void Kijk(Vector2Int k)
            {
                // Nearest point on the vertical edge at x = k.x·Cel, clamped to the cell's height.
                var pv = new Vector2(k.x * Cel, Mathf.Clamp(uv.y, k.y * Cel, (k.y + 1) * Cel));
                var d2 = (pv - uv).sqrMagnitude;
                if (d2 < beste && WegTussen(k, k + Vector2Int.up, out _, out _, out _)) { beste = d2; best = new Wegpunt { K1 = k, K2 = k + Vector2Int.up, Punt = pv }; }
                var ph = new Vector2(Mathf.Clamp(uv.x, k.x * Cel, (k.x + 1) * Cel), k.y * Cel);
                d2 = (ph - uv).sqrMagnitude;
                if (d2 < beste && WegTussen(k, k + Vector2Int.right, out _, out _, out _)) { beste = d2; best = new Wegpunt { K1 = k, K2 = k + Vector2Int.right, Punt = ph }; }
            }
            int ring = -1;
            // Search grows in square rings around the own cell, up to 2500/Cel rings. Once a
            // road is found at ring n, ring n+1 is still checked, because a segment in the next
            // ring can lie closer than the first hit. Example: Cel 10 and a reach of 35 give at most 4
            // rings.
            for (int max = Mathf.CeilToInt(2500f / Cel), reeks = 0; reeks <= max && (ring < 0 || reeks <= ring + 1); reeks++)
                { for (int a = -reeks; a <= reeks; a++) for (int b = -reeks; b <= reeks; b++) if (Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)) == reeks) Kijk(new Vector2Int(i + a, j + b)); if (ring < 0 && beste < float.MaxValue) ring = reeks; }
            uit = best;
            return beste < float.MaxValue;
        }
    }
}
