/*
 * Builds and draws the map overlay: markers for other places, spots in the current place, large
 * buildings and the current target, then clustering, icons, labels, route dots, zooming and
 * pointer input. The Markers methods append to a list passed in. Groepeer folds the icon-bearing
 * entries of _markers into _kzGroepen in rect-local pixels, and TekenMarkers draws those groups
 * plus the icon-less place dots. All labels share _labels as a first-come list of occupied
 * rectangles, so whatever is drawn earlier keeps its space. KaartInvoer turns scroll, pinch, drag
 * and click into Zoom, panning of _kzMidden and Klik, which either zooms into a cluster or opens a
 * card that TekenTooltip draws and whose rectangle later presses ignore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using VeltaVan.Ui;
using UnityEngine;
using static VeltaVan.Ui.Stijl;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        /// <summary>
        /// Adds one icon-less marker per other place, which Groepeer skips and TekenMarkers draws
        /// as an edge-clamped dot with the distance in its Soort text.
        /// </summary>
        private void MarkersVanPlaatsen(List<KaartMarker> uit)
        {
            // Without the current place there is no origin to measure from, so no place markers
            // are added at all.
            if (!_plaatsen.TryGetValue(_kzPlaats, out var h)) return;
            foreach (var p in _plaatsen.Values)
                if (p.Id != _kzPlaats)
                {
                    // The world distance is divided by 1000 and rounded, e.g. a gap of 2600
                    // becomes 3 and one of 400 becomes 0.
                    int km = Mathf.RoundToInt((p.Midden - h.Midden).magnitude / 1000f);
                    uit.Add(new KaartMarker { Punt = p.Midden, Naam = p.Naam, Label = p.Naam, Voorrang = 1,
                        Soort = Straattekst.T("kaart_plaats", km), Uitleg = Straattekst.T("kaart_plaats_uitleg"), Kleur = Stijl.Wit });
                }
        }

        /// <summary>
        /// Adds a marker for each spot of the current place whose type exists and is VoorMij,
        /// capped at 400 markers.
        /// </summary>
        private void MarkersVanPlekken(List<KaartMarker> uit)
        {
            if (!_plekkenPer.TryGetValue(PlaatsId, out var sp) || sp.plekken == null) return;
            // Counts only markers actually added, because skipped spots continue before the
            // increment at the end of the loop.
            int oo = 0;
            foreach (var plek in sp.plekken)
            {
                var type = sp.Type(plek.type);
                if (type == null || !type.VoorMij) continue;
                var punt = RuwPunt(plek);
                // Die van binnen niets meer te doen, staan even doffer (zie PlekRegels).
                bool leeg = PlekRegels.Leeg(plek, type);
                var wat = new List<string>();
                // At most three activity names are listed, with afkoelen actions first and then
                // klussen that KanIets, e.g. two afkoelen and two usable klussen yield the two
                // afkoelen and the first klus.
                foreach (var a in type.afkoelen ?? Array.Empty<AfkoelActie>()) if (wat.Count < 3) wat.Add(a.naam);
                foreach (var k in type.klussen  ?? Array.Empty<PlekKlus>())    if (k.KanIets && wat.Count < 3) wat.Add(k.naam);
                string kanWat = wat.Count > 0 ? Straattekst.T("kaart_hier_kun_je", string.Join(", ", wat)) : "";
                // A type without klussen has no stock to run out of, so it is never shown as empty
                // and gets no capacity line.
                var geenKlus = !(type.klussen != null && type.klussen.Length > 0);
                leeg = leeg && !geenKlus;
                // An empty spot shows the time until plek.terug; otherwise it shows stock against
                // maximum.
                string cap = geenKlus ? "" : leeg ? Straattekst.T("plek_leeg", Tijd(plek.terug)) : Straattekst.T("plek_voorraad", plek.voorraad, plek.max);
                var id = plek.id; var naam = PlekNaam(plek, type);
                // id and naam are per-iteration locals, so each Erheen closure goes to its own
                // spot rather than the last one in the loop.
                uit.Add(new KaartMarker { Punt = punt, Icoon = plek.type, Kleur = type.Kleur, Leeg = leeg,
                    Voorrang = type.zwaar ? 6 : 4,
                    Naam = naam,
                    Soort   = string.IsNullOrEmpty(plek.naam) ? type.naam : $"{type.naam} · {plek.naam}",
                    Uitleg  = string.Join("\n", new[] { kanWat, cap }.Where(s => !string.IsNullOrEmpty(s))),
                    Erheen  = () => GaNaarPlek(id, naam) });
                if (++oo >= 400) break;
            }
        }

        /// <summary>
        /// Adds one marker per large building of the current place, placed at the centre of its
        /// grid footprint and listing klussen from the spots that belong to it.
        /// </summary>
        private void MarkersVanGroot(List<KaartMarker> uit)
        {
            _plekkenPer.TryGetValue(_kzPlaats, out var sp);
            foreach (var g in _grootLijst) {
                if (g.Plaats != _kzPlaats) continue;
                // The centre in cells is converted to world units before UitRaster, e.g. I0 = 10
                // and W = 4 give x = 12 × Cel.
                Vector2 punt = UitRaster(new Vector2((g.I0 + g.W/2f) * Cel, (g.J0 + g.H/2f) * Cel));
                var kan = new List<string>();
                // Scans every spot whose groot matches this building and collects up to four
                // distinct klus names that KanIets; with no spot data the list stays empty and the
                // generic explanation is used.
                foreach (var plek in sp?.plekken ?? Array.Empty<StraatPlek>())
                    if (plek.groot == g.G.id)
                        foreach (var k in sp.Type(plek.type)?.klussen ?? Array.Empty<PlekKlus>())
                            if (k.KanIets && kan.Count < 4 && !kan.Contains(k.naam)) kan.Add(k.naam);
                {
                    // Falls back to the kind name when the building has no own name, and Label may
                    // stay null so no text is drawn under it.
                    var naam = string.IsNullOrEmpty(g.G.naam) ? g.G.soort_naam : g.G.naam;
                    uit.Add(new KaartMarker { Punt = punt, Icoon = "groot", Kleur = g.G.Kleur, Voorrang = 7,
                        Naam = naam ?? "", Label = naam,
                        Soort = g.G.soort_naam ?? "",
                        Uitleg = kan.Count > 0 ? Straattekst.T("kaart_hier_kun_je", string.Join(", ", kan))
                                               : Straattekst.T("kaart_groot_uitleg") });
                }
            }
        }

        /// <summary>
        /// Adds the current target with the highest Voorrang; route length and time are filled in
        /// only while a route is active.
        /// </summary>
        private void MarkersVanDoel(List<KaartMarker> uit)
        {
            if (Doel == null) return;
            uit.Add(new KaartMarker { Punt = Doel.Punt, Icoon = "doel", Kleur = Stijl.GoudLicht, Voorrang = 9,
                Naam   = string.IsNullOrEmpty(Doel.Label) ? Straattekst.T("kaart_doel") : Doel.Label,
                Soort  = Straattekst.T("kaart_doel"),
                Uitleg = OpRoute ? $"{Afstand(RouteMeters)} · ±{Tijd(RouteSeconden)}" : "" });
        }

        /// <summary>
        /// Clusters the icon-bearing markers within roughly 26 pixels of each other into
        /// _kzGroepen, using coordinates relative to the map rectangle.
        /// </summary>
        private void Groepeer(Rect r)
        {
            _kzGroepen.Clear();
            const float straal = 26f;
            // Walking backwards makes the last marker seed group 0, which TekenMarkers draws last
            // and therefore on top.
            for (int i = _markers.Count - 1; i >= 0; i--)
            {
                var mk = _markers[i];
                Vector2 pos = NaarKaart(mk.Punt, r) - r.position;
                // Icon-less place markers and markers more than 6 pixels outside the rectangle are
                // left out of the groups.
                if (mk.Icoon == null || pos.x < -6 || pos.y < -6 || pos.x > r.width + 6 || pos.y > r.height + 6) continue;
                // Large buildings always form a group of their own so that they are never merged
                // into a count badge.
                if (mk.Icoon == "groot") { _kzGroepen.Add((pos, new List<KaartMarker> { mk })); continue; }
                int bij = -1;
                // A marker joins the first nearby group whose founder is neither target nor
                // building, and the target itself never joins, so the target always stays a single
                // entry; a group keeps its founder's position.
                for (int g = 0; g < _kzGroepen.Count; g++)
                    if ((_kzGroepen[g].Item1 - pos).sqrMagnitude < straal*straal
                        && _kzGroepen[g].Item2[0].Icoon is string soort && soort != "doel" && soort != "groot" && mk.Icoon != "doel")
                        { bij = g; break; }
                if (bij < 0) _kzGroepen.Add((pos, new List<KaartMarker> { mk }));
                else _kzGroepen[bij].Item2.Add(mk);
            }
        }

        /// <summary>
        /// Draws the place dots first, then their labels, then every group, reserving each drawn
        /// shape in _labels so later labels avoid it.
        /// </summary>
        private void TekenMarkers(Rect r, Vector2 nul)
        {
            var opKaart = new List<(Vector2 pos, bool dichtbij, KaartMarker mk)>();
            foreach (var mk in _markers)
            {
                // Only icon-less place markers are drawn here; everything with an icon comes from
                // _kzGroepen below.
                if (mk.Icoon != null) continue;
                Vector2 pos = NaarKaart(mk.Punt, r) - nul;
                bool dichtbij = pos.x >= 0 && pos.y >= 0 && pos.x <= r.width && pos.y <= r.height;
                // Places off the map are pinned 4 pixels inside the border and drawn grey, which
                // turns them into direction hints.
                pos = new Vector2(Mathf.Clamp(pos.x, 4, r.width - 4), Mathf.Clamp(pos.y, 4, r.height - 4));
                Rond(pos, 5f, new Color(0,0,0,.7f));
                Rond(pos, 3.2f, dichtbij ? Stijl.Wit : Stijl.Grijs);
                _labels.Add(new Rect(pos.x - 5, pos.y - 5, 10, 10));
                opKaart.Add((pos, dichtbij, mk));
            }
            foreach (var (pos, dichtbij, mk) in opKaart)
            {
                // Off-map places also show the part of Soort after the last '·', which holds the
                // distance text.
                string soort = dichtbij ? mk.Label : $"{mk.Label} · {mk.Soort.Split('·').Last().Trim()}";
                Label(pos, soort, r, dichtbij ? "#e8e2d6" : "#9c9488");
            }
            // Descending order draws group 0 last, so it ends up on top of overlapping groups.
            for (int i = _kzGroepen.Count - 1; i >= 0; i--)
            {
                var (pos, items) = _kzGroepen[i];
                var mk = items[0];
                _labels.Add(new Rect(pos.x - 8, pos.y - 8, 16, 16));
                if (items.Count > 1) {
                    // The badge radius grows from 8 pixels at 2 markers to 12 at 20 or more, e.g.
                    // 11 markers give InverseLerp 0.5 and a radius of 10.
                    float straal = Mathf.Lerp(8f, 12f, Mathf.InverseLerp(2f, 20f, items.Count));
                    Rond(pos, straal + 1.5f, new Color(.79f,.64f,.31f, .75f));
                    Rond(pos, straal, new Color(.07f,.06f,.05f, .95f));
                    GUI.Label(new Rect(pos.x - 16, pos.y - 9, 32, 18), $"<color=#e3c27a>{items.Count}</color>", Stijl.Midden);
                } else if (mk.Icoon == "groot") {
                    Rond(pos, 9.5f, new Color(0,0,0,.8f));
                    Rond(pos, 8f,   mk.Kleur);
                    Rond(pos, 5.5f, new Color(.06f,.05f,.04f, 1));
                    Rond(pos, 3,    Color.Lerp(mk.Kleur, Color.white, .4f));
                    GrootLabel(pos, mk.Label, r, mk.Kleur);
                } else if (mk.Icoon == "doel") {
                    Rond(pos, 8f, Stijl.Goud);
                    Rond(pos, 5.5f, Color.black);
                    Rond(pos, 2.5f, Stijl.GoudLicht);
                } else {
                    // The spot icon is larger at zoom 2.5 and above, and empty spots get a grey
                    // ring while the icon receives the Leeg flag.
                    float straal = _kzZoom >= 2.5f ? 13f : 10f;
                    Rond(pos, straal * 0.75f, new Color(.04f,.035f,.03f, .9f));
                    var kleur = mk.Leeg ? new Color(.45f,.43f,.40f, .8f) : mk.Kleur;
                    RingRond(pos, straal * 0.75f, kleur);
                    PlekIcoonKaal(new Rect(pos.x - straal/2 + 0.5f, pos.y - straal/2 + 0.5f, straal - 1, straal - 1),
                                  mk.Icoon, mk.Kleur, mk.Leeg);
                }
            }
        }

        /// <summary>
        /// Draws a centred building name below the point, or above it near the bottom edge, and
        /// only if it overlaps no rectangle reserved so far.
        /// </summary>
        private void GrootLabel(Vector2 s, string tekst, Rect r, Color kleur)
        {
            if (string.IsNullOrEmpty(tekst)) return;
            _inhoud.text = tekst;
            float b = Stijl.KleinRegel.CalcSize(_inhoud).x;
            // Onder het gebouw, of erboven als het onder de rand uitloopt.
            var hok = new Rect(Mathf.Clamp(s.x - b/2, 2, r.width - b - 2), s.y + 10, b + 2, 18);
            if (hok.yMax > r.height) hok.y = s.y - 28;
            // Only rectangles added so far are checked, so a label drawn earlier wins and this one
            // is simply dropped.
            foreach (var e in _labels) if (e.Overlaps(hok)) return;
            _labels.Add(hok);
            // The text colour is the building colour moved 45% towards white, drawn over a 1-pixel
            // black shadow.
            string hex = ColorUtility.ToHtmlStringRGB(Color.Lerp(kleur, Color.white, .45f));
            GUI.Label(new Rect(hok.x + 1, hok.y + 1, hok.width, hok.height), $"<color=#000000cc>{tekst}</color>", Stijl.KleinRegel);
            GUI.Label(hok, $"<color=#{hex}>{tekst}</color>", Stijl.KleinRegel);
        }

        /// <summary>
        /// Names the districts of the current place once their box is wide enough on screen, e.g. a
        /// Kader width of 500 with _kaartHalf 1000 on a 400-pixel map gives 100 pixels, which
        /// passes the 70-pixel limit.
        /// </summary>
        private void TekenWijkNamen(Rect r, Vector2 nul)
        {
            foreach (var w in _wijken)
            {
                if (w.Plaats is null || w.Plaats.Id != _kzPlaats) continue;
                // Alleen zo lang het gebied in het scherm nog zo breed is als een label.
                if (w.Kader.width / (2 * _kaartHalf) * r.width < 70) continue;
                Vector2 c = NaarKaart(w.Midden, r) - nul;
                if (c.x < 0 || c.y < 0 || c.x > r.width || c.y > r.height) continue;
                // The player's own district is drawn in gold and the others in muted grey.
                string kleur = w.Wijk.id == WijkId ? "#e3c27a" : "#8f877a";
                Label(c, w.Wijk.naam, r, kleur, midden: true);
            }
        }

        /// <summary>
        /// Draws a small shadowed label next to a point, or centred on it, and skips it when its
        /// box overlaps an already reserved rectangle.
        /// </summary>
        private void Label(Vector2 s, string tekst, Rect r, string kleur, bool midden = false)
        {
            if (string.IsNullOrEmpty(tekst)) return;
            _inhoud.text = tekst;
            float b = Stijl.KleinRegel.CalcSize(_inhoud).x;
            // Rechts naast het tandje, tenzij dat de rand uitloopt.
            float x = midden ? s.x - b/2 : s.x > r.width/2 ? s.x - b - 7 : s.x + 7;
            // Clamping keeps the whole label 2 pixels inside the rectangle even after it is
            // flipped to the left side.
            x = Mathf.Clamp(x, 2, r.width - b - 2);
            var hok = new Rect(x, s.y - 9, b + 2, 18);
            foreach (var e in _labels) if (e.Overlaps(hok)) return;
            _labels.Add(hok);
            GUI.Label(new Rect(hok.x + 1, hok.y + 1, hok.width, hok.height), $"<color=#000000cc>{tekst}</color>", Stijl.KleinRegel);
            GUI.Label(hok, $"<color={kleur}>{tekst}</color>", Stijl.KleinRegel);
        }

        /// <summary>
        /// Draws evenly spaced dots from the current position along the remaining route points,
        /// starting at _routeIdx.
        /// </summary>
        private void TekenRouteOpKaart(Rect r, Vector2 nul)
        {
            if (!OpRoute || _route is null || _route.Count == 0) return;
            // The spacing is about one seventieth of the visible width with a floor of 6, e.g.
            // _kaartHalf 700 gives a spacing of 20.
            float stap = Mathf.Max(6f, 2f * _kaartHalf / 70f);
            Vector2 vorig = _pos;
            // The leftover distance carries into the next segment so that spacing stays even
            // around corners; a zero-length segment skips its loop and never divides by zero.
            float over = 0;
            for (int i = _routeIdx; i < _route.Count; i++)
            {
                Vector2 naar = _route[i] - vorig;
                float afstand = naar.magnitude;
                while (over < afstand)
                {
                    Vector2 at = NaarKaart(vorig + naar * (over / afstand), r) - nul;
                    if (at.x >= 0 && at.y >= 0 && at.x <= r.width && at.y <= r.height)
                        Rond(at, 1.6f, new Color(0.89f, 0.76f, 0.48f, 0.95f));
                    over += stap;
                }
                over -= afstand;
                vorig = _route[i];
            }
        }

        /// <summary>
        /// Changes the zoom while keeping the world point under the given screen point in place, by
        /// shifting the centre by how far that point moved.
        /// </summary>
        private void Zoom(float factor, Vector2 rond, Rect r)
        {
            Vector2 voor = UitKaart(rond, r);
            // The zoom stays between 0.5 and ZoomMax, and the visible half-width shrinks as the
            // zoom grows.
            _kzZoom = Mathf.Clamp(_kzZoom * factor, 0.5f, ZoomMax);
            _kaartHalf = _kzBasis / _kzZoom;
            // Zooming in at the centre while following returns before the centre is shifted, so
            // follow mode stays on.
            if (_kzVolgt && factor > 1f && Vector2.Distance(rond, r.center) < 4f) return;
            Vector2 na = UitKaart(rond, r);
            _kzMidden   -= na - voor; _kaartMidden = _kzMidden; _kzVolgt = false;
        }

        /// <summary>
        /// Returns the nearest group within 12 pixels; failing that, it returns a place dot within
        /// 10 pixels using the same edge clamp as drawing, otherwise null.
        /// </summary>
        private List<KaartMarker> Raak(Vector2 m)
        {
            var r = _kzLaatsteR;
            List<KaartMarker> best = null; float afst = 12f * 12f;
            // Group positions are rect-local, so the rectangle's offset is added back before
            // comparing with the mouse.
            foreach (var (pos, items) in _kzGroepen) { float d = (pos + r.position - m).sqrMagnitude; if (d < afst) { afst = d; best = items; } }
            if (best != null) return best;
            foreach (var mk in _markers)
            {
                if (mk.Icoon != null) continue;
                Vector2 pos = NaarKaart(mk.Punt, r);
                pos = new Vector2(Mathf.Clamp(pos.x, r.x + 4, r.xMax - 4), Mathf.Clamp(pos.y, r.y + 4, r.yMax - 4));
                if ((pos - m).sqrMagnitude < 10f * 10f) return new List<KaartMarker> { mk };
            }
            return null;
        }

        /// <summary>
        /// Handles zooming by wheel and pinch, panning by drag and clicking on release; each press
        /// is tracked through its own hot control.
        /// </summary>
        private void KaartInvoer(Rect r, bool groot, Event e, Func<Vector2,bool> opKnop)
        {
            _kzLaatsteR = r;
            _kzId = GUIUtility.GetControlID(FocusType.Passive);
            Vector2 m = e.mousePosition;
            // Knijp met twee vingers = zoom aan de kaart.
            if (Input.touchCount == 2 && e.type == EventType.Layout)
            {
                var t0 = Input.GetTouch(0); var t1 = Input.GetTouch(1);
                var a = TouchNaarGui(t0.position); var b = TouchNaarGui(t1.position);
                if (r.Contains(a) && r.Contains(b))
                {
                    float f = (a - b).magnitude;
                    if (_kzKnijp > 0 && f > 0) Zoom(f / _kzKnijp, (a + b) / 2f, r);
                    // Marking the pinch as dragging keeps the release from counting as a click.
                    _kzKnijp = f; _kzSleept = true;
                }
            }
            else if (e.type == EventType.Layout) _kzKnijp = 0;

            switch (e.type)
            {
                case EventType.ScrollWheel:
                    if (!r.Contains(m)) break;
                    // Scrolling up zooms in by 1.25 and scrolling down zooms out by 0.8, so one
                    // notch each way leaves the zoom unchanged.
                    Zoom(e.delta.y < 0f ? 1.25f : 0.8f, m, r);
                    e.Use(); break;
                case EventType.MouseDown:
                    // Presses outside the map, on buttons, on the open card, or with buttons other
                    // than 0 and 1 are left for other controls.
                    if (!r.Contains(m) || opKnop(m) || e.button > 1 || OpOpenKaartje(m)) break;
                    GUIUtility.hotControl = _kzId; _kzVast = true; _kzSleept = false; _kzDown = _kzVorig = m;
                    e.Use(); break;
                case EventType.MouseDrag:
                    if (!_kzVast || GUIUtility.hotControl != _kzId) break;
                    // A move of more than 5 pixels from the press turns it into a drag, and from
                    // then on the release no longer clicks.
                    if ((m - _kzDown).sqrMagnitude > 25f) _kzSleept = true;
                    if (_kzSleept && Input.touchCount < 2)
                    { var d = m - _kzVorig; _kzMidden -= new Vector2(d.x / r.width * 2f * _kaartHalf, -d.y / r.height * 2f * _kaartHalf * _kaartVerhouding); _kaartMidden = _kzMidden; _kzVolgt = false; }
                    _kzVorig = m; e.Use(); break;
                case EventType.MouseUp:
                    if (!_kzVast || GUIUtility.hotControl != _kzId) break;
                    GUIUtility.hotControl = 0; _kzVast = false;
                    if (!_kzSleept && r.Contains(m)) Klik(m, r, groot);
                    e.Use(); break;
            }
        }

        /// <summary>
        /// Touch positions count y from the bottom of the screen, so y is flipped and the Aanraak
        /// origin and Px scale are removed to get GUI coordinates.
        /// </summary>
        private static Vector2 TouchNaarGui(Vector2 scherm)
        {
            var ruimte = Aanraak.Oorsprong;
            return new Vector2((scherm.x - ruimte.x) / Px, (Screen.height - scherm.y - ruimte.y) / Px);
        }

        /// <summary>
        /// Zooms by 2.2 into a cluster; otherwise it picks a marker, or the district under the
        /// point, and either goes there at once under Aanraak.Toetsenbord or opens the card.
        /// </summary>
        private void Klik(Vector2 m, Rect r, bool groot)
        {
            var raak = Raak(m);
            if (raak != null && raak.Count > 1) { Zoom(2.2f, m, r); _kzGekozenOpen = false; return; }
            var mk   = raak?[0];
            var punt = mk != null ? mk.Punt : UitKaart(m, r);
            var wijk = mk == null ? WijkOp(punt) : null;
            if (mk == null && wijk == null) { _kzGekozenOpen = false; return; }
            if (Aanraak.Toetsenbord) { Erheen(mk, punt, wijk); return; }
            _kzGekozen = mk; _kzGekozenWijk = wijk; _kzGekozenPunt = punt; _kzGekozenOpen = true;
        }

        /// <summary>
        /// Closes the card and uses the marker's own action when it has one; otherwise it targets a
        /// free spot near the point, named after the marker or the district.
        /// </summary>
        private void Erheen(KaartMarker mk, Vector2 punt, WijkVlak wijk)
        {
            _kzGekozenOpen = false;
            if (mk != null && mk.Erheen != null) mk.Erheen();
            else
            {
                var naar = VrijePlekNaast(punt);
                ZetDoel(naar, mk?.Naam ?? wijk?.Wijk.naam ?? "", "vrij", "");
            }
            KaartRouteGezet?.Invoke();
        }

        private bool OpOpenKaartje(Vector2 m) => _kzGekozenOpen && _kzKaartje.Contains(m);

        /// <summary>
        /// Draws either the open card with its two buttons or a hover tip, and stores its frame so
        /// that presses on it do not reach the map.
        /// </summary>
        private void TekenTooltip(Rect r, bool groot, Event e)
        {
            bool open = _kzGekozenOpen && !Aanraak.Toetsenbord;
            Vector2 schermIn; string naam, soort, uitleg, hint;
            if (open)
            {
                (schermIn, naam, soort, uitleg) = (NaarKaart(_kzGekozenPunt, r), _kzGekozen != null ? _kzGekozen.Naam : WijkTekst(_kzGekozenWijk).Item1,
                                         _kzGekozen != null ? _kzGekozen.Soort : WijkTekst(_kzGekozenWijk).Item2,
                                         _kzGekozen != null ? _kzGekozen.Uitleg : WijkTekst(_kzGekozenWijk).Item3);
                hint = null;
            }
            else {
                var mEnd = KaartTestMuis.HasValue ? NaarKaart(KaartTestMuis.Value, r) : e.mousePosition;
                // Hover tips appear only under Aanraak.Toetsenbord or with a test mouse, and never
                // while the map is being dragged.
                if (!r.Contains(mEnd) || (_kzVast && _kzSleept) || (!Aanraak.Toetsenbord && !KaartTestMuis.HasValue)) return;
                var raak = Raak(mEnd);
                if (raak != null && raak.Count > 1)
                {
                    var teller = new Dictionary<string,int>();
                    foreach (var mk in raak) { var s = mk.Soort.Split('·')[0].Trim(); teller[s] = teller.TryGetValue(s, out var n) ? n + 1 : 1; }
                    var regels = new List<string>();
                    foreach (var (wat, n) in teller) if (regels.Count < 5) regels.Add($"{n}× {wat}");
                    (schermIn, naam, soort, uitleg) = (mEnd, Straattekst.T("kaart_groepje", raak.Count), "", string.Join("\n", regels));
                    hint = Straattekst.T("kaart_klik_zoom");
                }
                else if (raak != null)
                {
                    (schermIn, naam, soort, uitleg) = (mEnd, raak[0].Naam, raak[0].Soort, raak[0].Uitleg);
                    hint = Straattekst.T("kaart_klik_route");
                }
                else if (_kzHoverWijk != null)
                {
                    var (n, s2, u2) = WijkTekst(_kzHoverWijk); (schermIn, naam, soort, uitleg) = (mEnd, n, s2, u2);
                    hint = Straattekst.T("kaart_klik_route");
                }
                else return;
            }
            float b = groot ? 280f : 230f;
            string tekst = $"<b><color=#e3c27a>{naam}</color></b>" + (string.IsNullOrEmpty(soort) ? "" : $"\n<color=#9c9488>{soort}</color>")
                         + (string.IsNullOrEmpty(uitleg) ? "" : $"\n{uitleg}")
                         + (string.IsNullOrEmpty(hint) ? "" : $"\n<i><color=#8f877a>{hint}</color></i>");
            float th = Stijl.Klein.CalcHeight(new GUIContent(tekst), b - 20);
            float knop = open ? Aanraak.Tik(28f) : 0;
            // The height is the measured text plus padding, plus room for the button row when the
            // card is open.
            float h = th + 14 + (open ? knop + 8 : 0);
            float x = schermIn.x + 14, y = schermIn.y + 14;
            float rand = groot ? r.xMax : Aanraak.Breedte;
            // The card flips to the left of the point when it would pass the right edge, and above
            // the point when it would pass Basishoogte.
            if (x + b > rand - 4)        x = schermIn.x - b - 14;
            if (y + h > Basishoogte - 8) y = schermIn.y - h - 14;
            var kader = new Rect(Mathf.Max(4, x), Mathf.Max(4, y), b, h);
            _kzKaartje = kader;
            Stijl.PaneelVlak(kader, Stijl.PaneelVol);
            Stijl.Vlak(new Rect(kader.x, kader.y, 2, kader.height), Stijl.Goud);
            GUI.Label(new Rect(kader.x + 10, kader.y + 7, b - 20, th), tekst, Stijl.Klein);
            if (open)
            {
                string knoptekst = Straattekst.T("erheen"), sluit = Straattekst.T("sluiten");
                if (GUI.Button(new Rect(kader.x + 10, kader.yMax - knop - 8, b - 30 - knop, knop), knoptekst, Stijl.KnopKlein))
                    Erheen(_kzGekozen, _kzGekozenPunt, _kzGekozenWijk);
                if (GUI.Button(new Rect(kader.xMax - 10 - knop, kader.yMax - knop - 8, knop, knop), sluit, Stijl.KnopKlein))
                    _kzGekozenOpen = false;
            }
        }

        /// <summary>
        /// Returns name, kind and explanation for a district, with empty strings for null.
        /// </summary>
        private (string naam, string soort, string uitleg) WijkTekst(WijkVlak w)
        {
            if (w is null) return ("", "", "");
            var wk = w.Wijk;
            // A district of another place names that place; one in the current place names its
            // stadsdeel when there is one.
            var soort = w.Plaats != null && w.Plaats.Id != _kzPlaats
                ? $"{Straattekst.T("kaart_wijk")} · {w.Plaats.Naam}"
                : $"{Straattekst.T("kaart_wijk")}" + (string.IsNullOrEmpty(wk.stadsdeel_naam) ? "" : $" · {wk.stadsdeel_naam}");
            string uitleg = wk.id == WijkId ? Straattekst.T("kaart_jouw_wijk")
                          : string.IsNullOrEmpty(wk.specialiteit_naam) ? "" : wk.specialiteit_naam;
            return (wk.naam, soort, uitleg);
        }
    }
}
