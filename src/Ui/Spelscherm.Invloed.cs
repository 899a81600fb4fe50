/*
 * Loads the player's influence from the server and draws it in a window with four tabs: export,
 * import, fame and bribery. The same data feeds the world map, which the window can switch to. The
 * street view gets the city for the player's location, from cache or from the server, sets the
 * vehicle, then opens. The property list opens, closes and refreshes here too. TekenInvloed reads
 * `_invloed` without a null check, so LaadInvloed must have succeeded first.
 */
using System;
using System.Linq;
using VeltaVan.Kaart;
using VeltaVan.Net;
using VeltaVan.Straat;
using UnityEngine;

namespace VeltaVan.Ui
{
    public sealed partial class Spelscherm : MonoBehaviour
    {
        /// <summary>Haalt de invloed op bij de server en zet bekendheid, naam en exportkansen op de kaart.</summary>
        private void LaadInvloed(Action klaar = null)
        {
            // The first lambda runs on success; on failure only `_melding` gets the error text,
            // and neither `_invloed`, the map nor `klaar` is touched.
            StartCoroutine(_api.Get<Invloed>("/api/invloed", inv =>
            {
                _invloed = inv;
                // ToDictionary throws ArgumentException on a repeated id, which ends the callback
                // before the map is notified or `klaar` runs.
                _kaart.BekendLand = (inv.bekendheid?.landen ?? Array.Empty<Bekend>()).ToDictionary(b => b.id, b => b.waarde);
                _kaart.BekendStad = (inv.bekendheid?.steden ?? Array.Empty<Bekend>()).ToDictionary(b => b.id, b => b.waarde);
                _kaart.NaamLand = (inv.naam?.landen ?? Array.Empty<Bekend>()).ToDictionary(b => b.id, b => b.waarde);
                _kaart.NaamStad = (inv.naam?.steden ?? Array.Empty<Bekend>()).ToDictionary(b => b.id, b => b.waarde);
                // For each product code this keeps the chance of the first route per country.
                // Routes (NL 60), (NL 80), (DE 40) give {NL: 60, DE: 40}.
                _kaart.ExportKans = (inv.producten ?? Array.Empty<InvloedProduct>())
                    .ToDictionary(p => p.code, p => (p.export ?? Array.Empty<Route>()).GroupBy(r => r.land).ToDictionary(g => g.Key, g => g.First().kans));
                // The map is told only once, after all five lookups have been replaced, so it
                // never redraws from a mix of old and new data.
                _kaart.FiltersVeranderd();
                // `klaar` runs only after a successful load, so a caller can wait for fresh data
                // before going on.
                klaar?.Invoke();
            }, (c, t) => _melding = t));
        }

        private void TekenInvloed(float breedte)
        {
            var v = Stijl.Venster(breedte, 1040, Taal.T("invloed"), out bool dicht, null, Hulp.HoofdstukVan("invloed"));
            // Closing clears the open flag and skips the rest of the frame's drawing.
            if (dicht) { _invloedOpen = false; return; }

            string uitleg = Taal.T("invloed_uitleg", _invloed.land_naam);
            float uitlegH = Stijl.Hoogte(uitleg, Stijl.Klein, v.width - 40);
            GUI.Label(new Rect(v.x + 20, v.y + 52, v.width - 40, uitlegH), uitleg, Stijl.Klein);

            // Content starts under the explanation: 52 for the header, plus the measured text
            // height, plus an 8 point gap.
            float y = v.y + 52 + uitlegH + 8;
            float tabY = y;                       // de rij met exporteren / importeren / bekendheid / omkopen
            string opKaart = Taal.T("op_kaart");
            float opW = Stijl.KnopBreedte(opKaart);
            // The tab row stops short of the right edge, leaving room for the map button drawn at
            // the saved `tabY`.
            int gekozen = Stijl.Tabs(v.x + 20, ref y, v.xMax - 36 - opW,
                new[] { Taal.T("export"), Taal.T("import"), Taal.T("bekendheid"), Taal.T("omkopen") }, _invloedTab, 28);
            // Each tab has its own content height, so the scroll position resets when the tab
            // changes.
            if (gekozen != _invloedTab) { _invloedTab = gekozen; _invloedScroll = Vector2.zero; }

            // Dezelfde invloed op de kaart.
            if (GUI.Button(new Rect(v.xMax - 20 - opW, tabY - 1, opW, 30), opKaart, Stijl.Knop))
            {
                // The fame tab colours the map by fame; all other tabs colour it by reach. The
                // selected product is passed on either way.
                _kaart.KleurOp = _invloedTab == 2 ? Wereldkaart.Kleur.Bekendheid : Wereldkaart.Kleur.Bereik;
                _kaart.KleurProduct = _invloedProduct;
                _kaart.FiltersVeranderd();
                // The window closes before the screen switch, so it is not still open when the
                // player comes back.
                _invloedOpen = false;
                NaarScherm(Scherm.Kaart);
                return;
            }

            // Omkopen: per soort een rij met uitleg, kans of resterende tijd, en de prijs als knop.
            if (_invloedTab == 3)
            {
                GUI.Label(new Rect(v.x + 20, y, v.width - 40, 20), Taal.T("omkopen_uitleg", _invloed.land_naam), Stijl.Klein);
                y += 28;
                // The last error message, for example from a failed bribe, appears above the rows
                // in this tab only.
                if (!string.IsNullOrEmpty(_melding))
                {
                    GUI.Label(new Rect(v.x + 20, y, v.width - 40, 22), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                    y += 26;
                }
                foreach (var o in _invloed.omkopen ?? Array.Empty<Omkoop>())
                {
                    var vak = new Rect(v.x + 10, y, v.width - 20, 64);
                    Stijl.RijVlak(vak, 0);
                    GUI.Label(new Rect(vak.x + 12, vak.y + 6, vak.width - 380, 24), Stijl.Afkappen(o.naam, Stijl.KopRegel, vak.width - 380), Stijl.KopRegel);
                    GUI.Label(new Rect(vak.x + 12, vak.y + 30, vak.width - 380, 32), o.uitleg, Stijl.Klein);
                    // Both timestamps come from the same server response. With `tot` 1000 and `nu`
                    // 940, the bribe still runs and 60 goes to the time format; otherwise the
                    // chance is shown.
                    bool loopt = o.tot > _invloed.nu;
                    GUI.Label(new Rect(vak.xMax - 360, vak.y + 8, 200, 22),
                        loopt ? "<color=#7fa66a>" + Taal.T("omgekocht_nog", Opmaak.Tijd((int)(o.tot - _invloed.nu))) + "</color>" : Taal.T("kans_kort", o.kans), Stijl.Tekst);
                    // The price button works only when no action is running, the player is known
                    // and the money covers the price.
                    GUI.enabled = !ActieBezig && _ik != null && !(_ik.geld < o.prijs);
                    if (GUI.Button(new Rect(vak.xMax - 150, vak.y + 14, 138, 36), Opmaak.Geld(o.prijs), Stijl.Knop))
                    {
                        Doe(_api.Post<Ik>("/api/omkopen/" + o.soort, null, ik =>
                        {
                            // After a bribe succeeds, the new player state is applied and the
                            // influence is reloaded, so the timer and chances show the server's
                            // values.
                            Ontvang(ik);
                            LaadInvloed();
                        }, Mislukt));
                    }
                    // GUI.enabled is global IMGUI state; resetting it keeps the next row and later
                    // controls from being greyed out.
                    GUI.enabled = true;
                    // Each row is 64 high plus a 6 point gap.
                    y += 70;
                }
                return;
            }

            // Een rij chips, één per product.
            if (_invloedTab < 2)
            {
                float cx = v.x + 20;
                foreach (var p in _invloed.producten)
                {
                    float chipW = Stijl.ChipBreedte(p.naam);
                    if (cx + chipW > v.xMax - 20) { cx = v.x + 20; y += 25; }
                    if (Stijl.ChipKnop(new Rect(cx, y, chipW, 22), p.naam, _invloedProduct == p.code)) { _invloedProduct = p.code; _invloedScroll = Vector2.zero; }
                    cx += chipW + 4;
                }
                y += 30;

                // If the stored product code matches none of the products, the first product is
                // shown.
                var product = _invloed.producten.FirstOrDefault(p => p.code == _invloedProduct) ?? _invloed.producten[0];
                var routes = (_invloedTab == 0 ? product.export : product.import) ?? Array.Empty<Route>();
                GUI.Label(new Rect(v.x + 20, y, v.width - 40, 20),
                    _invloedTab == 0 ? Taal.T("export_uitleg", product.naam, product.eenheid, product.bereik) : Taal.T("import_uitleg", product.naam), Stijl.Klein);
                y += 24;

                // This returns before BeginScrollView, so no EndScrollView is owed.
                if (routes.Length == 0) { GUI.Label(new Rect(v.x + 20, y, v.width - 40, 22), Taal.T("geen_import"), Stijl.Tekst); return; }

                var uit = new Rect(v.x + 10, y, v.width - 20, v.yMax - y - 10);
                // The content is 30 points per route, and 18 points narrower than the view to
                // leave room for the scrollbar.
                var doos = new Rect(0, 0, uit.width - 18, routes.Length * 30);
                _invloedScroll = Aanraak.BeginScrollView(uit, _invloedScroll, doos);

                for (int i = 0; i < routes.Length; i++)
                {
                    var r = routes[i];
                    var rij = new Rect(0, i * 30, doos.width, 28);
                    Stijl.RijVlak(rij, i);
                    GUI.Label(new Rect(rij.x + 10, rij.y + 4, 300, 22), Stijl.Afkappen(r.naam, Stijl.KopRegel, 300), Stijl.KopRegel);

                    if (_invloedTab == 0)
                        GUI.Label(new Rect(rij.x + 320, rij.y + 4, 160, 22), $"<color=#c9a24f>{Opmaak.Geld(r.prijs)}</color> / {product.eenheid}", Stijl.Tekst);

                    // A chance of 75 or more is green, 50 to 74 is gold, and lower is red. A
                    // chance of 62 gives a gold bar filled to 0.62.
                    var kleur = r.kans >= 75 ? new Color(0.50f, 0.65f, 0.42f) : r.kans >= 50 ? Stijl.Goud : new Color(0.78f, 0.33f, 0.24f);
                    Stijl.Balk(new Rect(rij.x + 500, rij.y + 11, rij.width - 600, 6), r.kans / 100f, kleur);
                    GUI.Label(new Rect(rij.xMax - 90, rij.y + 4, 80, 22), $"{r.kans}%", Stijl.KopRechts);
                }
                // Every path that opens a scroll view also closes it before returning.
                GUI.EndScrollView();
                return;
            }

            // Bekendheid: hoeveel de wereld over jou weet, eerst de landen, dan de steden.
            Bekend[] landen = _invloed.bekendheid?.landen ?? Array.Empty<Bekend>();
            Bekend[] steden = _invloed.bekendheid?.steden ?? Array.Empty<Bekend>();
            GUI.Label(new Rect(v.x + 20, y, v.width - 40, 20), Taal.T("bekendheid_uitleg"), Stijl.Klein);
            y += 26;
            if (landen.Length == 0)
            {
                GUI.Label(new Rect(v.x + 20, y, v.width - 40, 24), Taal.T("niemand_kent_je"), Stijl.Tekst);
                return;
            }

            // The scale is set by the largest country value, with a floor of 1 so the log divisor
            // below is never zero.
            float laat = Mathf.Max(1, landen.Max(l => l.waarde));
            // All countries come first and then all cities, indented by three spaces. Cities are
            // not grouped under their own country.
            var rijen = landen.Select(l => (naam: l.naam, waarde: l.waarde, land: true))
                .Concat(steden.Select(s => (naam: "   " + s.naam, waarde: s.waarde, land: false))).ToArray();
            var uit2 = new Rect(v.x + 10, y, v.width - 20, v.yMax - y - 10);
            var doos2 = new Rect(0, 0, uit2.width - 18, rijen.Length * 28);
            _invloedScroll = Aanraak.BeginScrollView(uit2, _invloedScroll, doos2);
            for (int i = 0; i < rijen.Length; i++)
            {
                var rij = new Rect(0, i * 28, doos2.width, 26);
                Stijl.RijVlak(rij, i);
                GUI.Label(new Rect(rij.x + 10, rij.y + 3, 320, 22), Stijl.Afkappen(rijen[i].naam, rijen[i].land ? Stijl.KopRegel : Stijl.KleinRegel, 320), rijen[i].land ? Stijl.KopRegel : Stijl.Tekst);
                // The bar uses a log scale. A value of 9 with a maximum of 99 gives log 10 / log
                // 100, which is 0.5. A city above the top country value is capped at a full bar.
                Stijl.Balk(new Rect(rij.x + 340, rij.y + 10, rij.width - 460, 6), Mathf.Clamp01(Mathf.Log(1 + rijen[i].waarde) / Mathf.Log(1 + laat)), new Color(0.79f, 0.44f, 0.18f));
                GUI.Label(new Rect(rij.xMax - 110, rij.y + 3, 100, 22), Opmaak.Getal(rijen[i].waarde), Stijl.Rechts);
            }
            GUI.EndScrollView();
        }

        /// <summary>Naar de straatweergave.</summary>
        private void OpenStraat() => NaarScherm(Scherm.Straat);

        /// <summary>De straat van de plek waar je staat: eerst ter plaatse, anders met de kaart in de hand.</summary>
        private void ZorgVoorStraat()
        {
            // Without a known location there is no street to show.
            var loc = _ik?.locatie;
            if (loc == null) return;

            // The street is already running for this city, so only the vehicle is refreshed.
            if (_straat.Actief && _straatStad != null && _straatStad.id == loc.stad_id) { ZetVervoer(); return; }
            // The city is cached but its street is not running, so it reopens without a server
            // call.
            if (_straatStad != null && _straatStad.id == loc.stad_id) { StartStraat(_straatStad); return; }
            // Otherwise the city is fetched first, and StartStraat continues when it arrives.
            StartCoroutine(_api.Get<KaartStad>("/api/kaart/stad/" + loc.stad_id, StartStraat, (c, t) => _melding = t));
        }

        private void StartStraat(KaartStad stad)
        {
            _straatStad = stad;
            // The city is cached even if the player has moved to another screen meanwhile, so a
            // later call can open it without fetching.
            if (_scherm != Scherm.Spel && _scherm != Scherm.Straat) return;   // op weg ergens anders heen
            // The vehicle is set before Open, so the street starts with the right transport.
            ZetVervoer();
            _straat.Open(stad, _ik.locatie.wijk);
        }

        /// <summary>Wat je hebt rijdt mee in de straat.</summary>
        private void ZetVervoer()
        {
            ActiefVoertuig.Zet(_ik.voertuig);
            _straat.HeeftChauffeur = !string.IsNullOrEmpty(_ik.chauffeur);
            // An owned vehicle with a kind takes precedence over cars or scooters in the
            // inventory.
            if (_ik.voertuig != null && !string.IsNullOrEmpty(_ik.voertuig.soort))
            {
                _straat.Vervoer = ActiefVoertuig.Vervoer(_ik.voertuig.soort);
                _straat.VervoerNaam = _ik.voertuig.naam ?? "";
                _straat.Model(_ik.voertuig.soort, _ik.voertuig.kleur);
                return;
            }
            // Without a vehicle the model is cleared. A car in stock beats a scooter, so holding
            // both gives "auto" with the car's name.
            _straat.Model("", "");
            var bezit = _ik.voorraad ?? Array.Empty<Voorraad>();
            var auto = bezit.FirstOrDefault(v => Autos.Contains(v.id) && v.aantal > 0);
            var scooter = bezit.FirstOrDefault(v => Scooters.Contains(v.id) && v.aantal > 0);
            _straat.Vervoer = auto != null ? "auto" : scooter != null ? "scooter" : "";
            _straat.VervoerNaam = (auto ?? scooter)?.naam ?? "";
        }

        /// <summary>De straat met de borden, de stadsstrook en de knoppen erboven.</summary>
        private void TekenStraat(float breedte)
        {
            if (_ik == null) return;

            // The priority list is rebuilt every frame. Each panel drawn below adds the area it
            // covers.
            _straat.Voorrang.Clear();   // elk paneel meldt de ruimte die het bezet
            _straat.AanbodInBeeld = false;

            // Het beeld loopt achter de stadsstrook en het venster door, in de pagina-ruimte.
            float strookY = Aanraak.NaarScherm(new Rect(0, 0, breedte, Boven)).yMax;
            // While a screen layer is open, the free area is empty and key input is off, so the
            // street ignores the player.
            _straat.Vrij = SchermLaagOpen ? Rect.zero : new Rect(0, strookY, Screen.width, Screen.height - strookY);
            _straat.KlikVrij = Rect.zero;
            _straat.Beeld = new Rect(0, strookY, Screen.width, Screen.height - strookY);
            _straat.Toetsen = !SchermLaagOpen;

            // De borden boven de panden staan in schermpunten, niet in de pagina-ruimte.
            var matrix = GUI.matrix;
            // Sign positions are screen points, so the page scaling matrix is swapped out here and
            // restored after the loop.
            GUI.matrix = Matrix4x4.identity;
            foreach (var (tekst, _, soort, open, plek) in _straat.BordenInBeeld(45f))
            {
                Vector2 maat = Stijl.KleinRegel.CalcSize(new GUIContent(tekst));
                var bord = new Rect(plek.x - maat.x / 2 - 5, plek.y - 10, maat.x + 10, 20);
                Stijl.Vlak(bord, new Color(0f, 0f, 0f, 0.55f));
                // A closed place is always grey, whatever its kind; open places get a colour by
                // kind.
                string kleur = !open ? "#6f685e" : soort == 2 ? "#e3c27a" : soort == 1 ? "#e0705e" : "#efe6d6";
                GUI.Label(new Rect(bord.x + 5, bord.y + 1, maat.x + 2, 18), "<color=" + kleur + ">" + tekst + "</color>", Stijl.KleinRegel);
            }
            GUI.matrix = matrix;

            var paneel = new Rect(12, 10, breedte - 24, 52);
            Stijl.PaneelVlak(paneel);
            GUI.Label(new Rect(paneel.x + 16, paneel.y + 4, 400, 28), _straat.WijkNaam, Stijl.Titel);
            GUI.Label(new Rect(paneel.x + 16, paneel.y + 30, 600, 18),
                $"{_ik.locatie?.stad} · {Opmaak.Geld(_ik.geld)} · {Taal.T(_straat.InVoertuig ? "straat_rijden" : "straat_lopen", _straat.VervoerNaam)}", Stijl.Klein);

            // De knoppen staan rechts in het paneel, van rechts naar links.
            float rechts = paneel.xMax - 10;
            string terug = Taal.T("straat_terug");
            float w = Stijl.KnopBreedte(terug);
            // Buttons go from right to left. Each one first moves the edge left by its width plus
            // 4.
            rechts -= w + 4;
            if (GUI.Button(new Rect(rechts, paneel.y + 10, w, 32), terug, Stijl.Knop))
                NaarScherm(Scherm.Spel);

            if (!string.IsNullOrEmpty(_straat.Vervoer))
            {
                string stap = Taal.T(_straat.Stap(_straat.InVoertuig ? "uitstappen" : "instappen"), _straat.VervoerNaam);
                // Without a keyboard the key hint is removed from the button text.
                if (!Aanraak.Toetsenbord) stap = stap.Replace(" (E)", "");
                w = Stijl.KnopBreedte(stap);
                rechts -= w + 4;
                if (GUI.Button(new Rect(rechts, paneel.y + 10, w, 32), stap, Stijl.Knop)) _straat.Instappen();
            }

            // On touch devices the help line is empty.
            GUI.Label(new Rect(0, Stijl.Basishoogte - 26, breedte, 20), Aanraak.Toetsenbord ? Taal.T(string.IsNullOrEmpty(_straat.Vervoer) ? "straat_uitleg" : "straat_uitleg_vervoer") : "", Stijl.Klein);

            // De melding houdt zijn ruimte vrij voor de straat.
            var melding = TekenMelding(new Rect(12, Boven, breedte - 24, Stijl.Basishoogte - Boven), Stijl.Basishoogte - 32, _straat.Voorrang);
            // A message that took space is added to the priority list, so the street keeps that
            // area free.
            if (melding.width > 0) _straat.Voorrang.Add(melding);
        }

        /// <summary>Opent de bezitslijst, of sluit hem als hij al open is.</summary>
        private void OpenPanden()
        {
            // A second call closes the open list instead of fetching it again.
            if (_panden != null) { _panden = null; return; }
            StartCoroutine(_api.Get<Pandenoverzicht>("/api/panden", p => _panden = p, (c, t) => _melding = t));
        }

        /// <summary>Voert een pandactie uit en neemt het nieuwe overzicht van de server over.</summary>
        private void PandActie(string pad)
        {
            Doe(_api.Post<Pandenoverzicht>(pad, null, p =>
            {
                _panden = p;
                _straat.VernieuwPanden();
                // Money is copied only for a known player and a non-negative amount. The list is
                // then marked for a redraw.
                if (_ik != null && p.geld >= 0) { _ik.geld = (int)p.geld; _ik.wit = (int)p.wit; _lijstVuil = true; }
                _bezig = false;
                // The busy flag is cleared and the full player state is fetched again from the
                // server.
                Haal("/api/ik");
            }, Mislukt));
        }
    }
}
