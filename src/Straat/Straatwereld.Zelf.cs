using System;
using UnityEngine;
using VeltaVan.Ui;

namespace VeltaVan.Straat
{
    // De speler en het verkeer: glazen gevels, aanraken, instappen, auto's die over het
    // raster rijden, rijstrookhulp, inhalen en de taxirit.
    public partial class Straatwereld
    {
        private void Cilinder(Bouwer b, Vector2 m, float straal, float h0, float h1, int n,
            Color glas, float kans, System.Random r, Color kroon, bool metKroon)
        {
            for (int k = 0; k < n; k++)
            {
                // The corner angles a and c bound facet k; half is the facet's middle angle, used
                // for its outward normal and its light.
                float a = k * Mathf.PI * 2f / n, c = (k + 1) * Mathf.PI * 2f / n, half = (a + c) / 2f;
                Vector2 mw = new Vector2(Mathf.Cos(half), Mathf.Sin(half));
                Vector2 nw = GN(mw);
                // Facets whose screen normal points too far away (y above 0.35) are skipped; the
                // disc drawn at the top closes the gap they leave.
                if (nw.y > 0.35f) continue; // het zicht wendt zich naar het midden
                Vector2 A = m + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * straal;
                Vector2 C = m + new Vector2(Mathf.Cos(c), Mathf.Sin(c)) * straal;
                Glasgevel(b, G(A), G(C), nw, h0, h1, glas, LichtG(mw), kans, r, kroon, metKroon);
            }
            // Binnenkant: een schijf onder in tint, zodat het glazen stuk nergens leeg is.
            float bz = b.Z; b.Z = h1;
            Color binnen = Nacht(Hex("3a3e44"), 0.7f);
            for (int k = 0; k < n; k++)
            {
                float a = k * Mathf.PI * 2f / n, c = (k + 1) * Mathf.PI * 2f / n;
                b.Drie(G(m), G(m + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * straal),
                          G(m + new Vector2(Mathf.Cos(c), Mathf.Sin(c)) * straal), binnen);
            }
            b.Z = bz;
        }

        private void PlatTop(Bouwer b, Rect R, float h, Color glas)
        {
            float bz = b.Z; b.Z = h;
            RechthoekG(b, R, Nacht(Hex("3a3e44"), 0.7f));
            // The inner rectangle sits 0.05 higher than the roof, so the two surfaces do not
            // flicker through each other.
            b.Z = h + 0.05f;
            if (Past(R, 4f)) RechthoekG(b, In(R, R.width * 0.25f), Nacht(Hex("4a4e54"), 0.7f));
            b.Z = bz;
        }

        // Eén glazen gevel met ramen. Niet elk raam heeft dezelfde kleur: de helft is
        // koel licht, de rest gewoon raamlicht.
        private void Glasgevel(Bouwer b, Vector2 A, Vector2 C, Vector2 nw,
            float h0, float h1, Color glas, float l, float kans, System.Random r,
            Color kroon, bool metKroon)
        {
            float breed = (C - A).magnitude;
            // Facades narrower than 1 or lower than 2 get no wall and no windows.
            if (breed < 1f || h1 - h0 < 2f) return;
            Vector2 langs = (C - A) / breed, niet = nw * 0.06f;
            b.Wand(A, C, h0, h1, Maal(glas, 0.55f * l), Maal(Color.Lerp(glas, Hex("5a6a80"), 0.25f), 0.95f * l));
            // Despite the names, kolommen counts floors of 2.2 height and rijen counts window bays
            // along the width; a wall 11 high gives 5 floors.
            int kolommen = Mathf.Max(1, Mathf.FloorToInt((h1 - h0) / 2.2f));
            int rijen = Mathf.Max(1, Mathf.FloorToInt(breed / (StraatKwaliteit.RaamAfstand * 0.9f)));
            Color neon = Maal(glas, 1.35f * l);
            // Every fourth floor gets a neon band, starting at the fourth and never on the top
            // floor.
            for (int k = 4; k < kolommen - 1; k += 4)
                b.Wand(A + niet, C + niet, h0 + k * 2.2f, h0 + k * 2.2f + 0.35f, neon, neon);
            // The number of lit windows is capped at 100 on high quality and 45 otherwise; windows
            // are picked at random, so the same one can be drawn twice.
            int n = Mathf.Min(Mathf.RoundToInt(kolommen * rijen * kans),
                StraatKwaliteit.Huidig == StraatKwaliteit.Niveau.Hoog ? 100 : 45);
            float stap = breed / rijen;
            for (int i = 0; i < n; i++)
            {
                int kol = r.Next(kolommen), rij = r.Next(rijen);
                float h = h0 + kol * 2.2f + 0.5f;
                Color v = r.NextDouble() < 0.5 ? Maal(Koel, 0.62f + (float)r.NextDouble() * 0.25f)
                                               : RaamKleur(r); // het gewone licht
                // Each window covers 0.18 to 0.82 of its bay, which leaves a frame on both sides.
                b.Wand(A + langs * ((rij + 0.18f) * stap) + niet, A + langs * ((rij + 0.82f) * stap) + niet,
                       h, h + 1.2f, Maal(v, 0.85f), v);
            }
            // Een lint in de kroonkleur bovenaan de gevel.
            if (metKroon)
            {
                b.Wand(A + niet * 1.5f, C + niet * 1.5f, h1 - 2.4f, h1 - 1.6f, Maal(kroon, 0.8f), kroon);
                b.Wand(A + niet * 1.5f, C + niet * 1.5f, h1 - 0.5f, h1, Maal(kroon, 0.6f), Maal(kroon, 0.8f));
            }
        }

        // Aanraken: vegen schuift het beeld, knijpen zoomt, een tik gaat ergens heen en
        // lang drukken kiest een zaak.
        private bool AanraakInvoer()
        {
            // With no fingers down and no gesture still going on, the view just springs back and
            // the touch input is not used.
            if (Input.touchCount == 0 && !_vingerBezig)
            {
                VeerTerug();
                return false;
            }
            _vingers.Clear();
            bool begint = false;
            // Only the first two fingers that are still down count; more fingers are ignored.
            for (int i = 0; i < Input.touchCount && _vingers.Count < 2; i++)
            {
                Touch t = Input.GetTouch(i);
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                if (t.phase == TouchPhase.Began) begint = true;
                _vingers.Add(t.position);
            }
            bool aanraking = false;
            if (begint && _vingers.Count > 0)
            {
                Vector2 v = _vingers[0];
                // Touch positions start at the bottom of the screen and GUI positions at the top,
                // hence the flip in y before testing against the GUI rectangles.
                Vector2 gui = new Vector2(v.x, Screen.height - v.y);
                // A new touch only starts a gesture when it falls in the clickable area, no GUI
                // control has hold of the input, and it is not on the game's own GUI.
                aanraking = InBeeld && Klikbaar.Contains(gui) && GUIUtility.hotControl == 0 && !OpEigenGui(gui);
            }
            var uit = _gebaren.Stap(_vingers, Time.unscaledTime, aanraking);
            _vingerBezig = _vingers.Count > 0;
            if (uit.Bezig) _losSinds = Time.unscaledTime;

            if (uit.Zoom != 1f)
                _zoom = Mathf.Clamp(_zoom * uit.Zoom, 20f, StraatKwaliteit.MaxZoom);
            if (uit.Schuif != Vector2.zero && _vingers.Count > 0)
            {
                // Schermpunten: de nieuwe positie van het midden van beide vingers.
                Vector2 v = _vingers[0];
                // With two fingers the pan follows their midpoint.
                Vector2 nu = _vingers.Count >= 2 ? (_vingers[0] + _vingers[1]) / 2f : v;
                if (_vingers.Count >= 2)
                    SchuifCamera(nu - uit.Schuif, nu);
                else
                {
                    // Eén vinger: het punt op de grond onder de vinger blijft onder de vinger.
                    if (Grond(nu - uit.Schuif, out Vector2 a) && Grond(nu, out Vector2 b))
                    {
                        // The ground point that was under the finger should end under it again, so
                        // the pan moves by the ground difference between old and new finger
                        // position.
                        _schuif += a - b;
                        // Met vrije camera ver weg, anders niet verder dan de zoom toelaat.
                        float max = _vrijeCamera ? LosMax : Mathf.Max(60f, _zoomNu * 2.5f);
                        if (_schuif.magnitude > max) _schuif = _schuif.normalized * max;
                    }
                }
            }
            if (uit.Soort != StraatGebaren.Soort.Niets)
            {
                Ray straal = _cam.ScreenPointToRay(new Vector3(uit.Plek.x, uit.Plek.y, 0f));
                if (uit.Soort == StraatGebaren.Soort.Lang)
                {
                    // Lang drukken: een zaak kiezen.
                    if (KiesZaakOp(straal)) Tril();
                }
                else
                {
                    // A tap clears the chosen place first; only after that is a live target tried,
                    // then the ground.
                    _gekozen = null;
                    if (KiesLiveOp(straal)) Tril();
                    else if (OpVlak(straal, 0f, out Vector2 grond, out float afs))
                    {
                        GaNaar(grond);
                        if (!_vrijeCamera) _schuif = Vector2.zero; // een nieuw doel, dan kijk je ernaar
                    }
                }
            }
            if (!uit.Bezig) VeerTerug();
            return true;
        }

        public static bool OpstapVoertuig(string vervoer)
        {
            return vervoer == "scooter" || vervoer == "fiets" || vervoer == "motor" || vervoer == "brommer";
        }

        // Op een tweewieler stap je op in plaats van in.
        public string Stap(string sleutel)
        {
            return OpstapVoertuig(Vervoer) || StraatVoertuigen.Tweewieler(MijnSoort) ? sleutel + "_op" : sleutel;
        }

        // Het verschoven beeld veert terug naar de speler, even na het loslaten; wie rijdt
        // of een route volgt, krijgt het sneller terug.
        private void VeerTerug()
        {
            if (_schuif == Vector2.zero || _vrijeCamera) return;
            // Waits 0.2 seconds after letting go when driving or on a route, 1.2 seconds
            // otherwise.
            float wacht = OpRoute || Mathf.Abs(_snelheid) > 0.1f ? 0.2f : 1.2f;
            if (Time.unscaledTime - _losSinds < wacht) return;
            // Exponential decay: about 95% of the offset is gone after one second; below a length
            // of 0.2 it snaps to zero.
            _schuif *= Mathf.Exp(-3f * Time.deltaTime);
            if (_schuif.sqrMagnitude < 0.04f) _schuif = Vector2.zero;
        }

        private static void Tril()
        {
        }

        // De knop om in of uit te stappen, rechtsonder in het vak, uit de weg van wat voorrang heeft.
        private void TekenInstapKnop(Rect vak)
        {
            _instapRect = Rect.zero;
            _instapGui = Rect.zero;
            if (string.IsNullOrEmpty(Vervoer)) return;
            string tekst = Straattekst.T(Stap(InVoertuig ? "uitstap_knop" : "instap_knop"));
            if (Aanraak.Toetsenbord) tekst = Straattekst.T("toets_e", tekst);
            float h = Aanraak.Tik(30f);
            float b = Mathf.Max(Stijl.Breedte(tekst, Stijl.KnopKlein) + 24f, h * 2.4f);
            var plek = new Rect(vak.xMax - 12f - b, vak.yMax - 12f - h, b, h);
            // The button is moved out of the way of areas that have priority, keeping an 8-unit
            // margin.
            plek = Indeling.Plaats(plek, vak, Voorrang, 8f);
            _instapGui = plek;
            _instapRect = Aanraak.NaarScherm(plek);
            if (GUI.Button(plek, tekst, Stijl.KnopKlein)) Instappen();
        }

        // Een halte op een plek in het raster, in graden, met een tijdvak van vijf tellen
        // rond minuut n.
        private DoelwitHalte Halte(Vector2 uv, int n)
        {
            var (lon, lat) = LonLat(UitRaster(uv));
            // The window runs from 30 to 25 seconds before minute n, counted from Nu.
            double van = Nu + 60 * n - 30, tot = Nu + 60 * n - 25;
            return new DoelwitHalte { lon = lon, lat = lat, van = van, tot = tot };
        }

        // De kant van de baan waar je rijdt, van de rijrichting gezien: rechts, of links
        // bij linksrijden.
        private Vector2 Baankant(Vector2Int d)
        {
            // A quarter turn of the driving direction: with d = (0,1) the right side is (1,0), and
            // the left side (−1,0) when driving on the left.
            return Linksrijden ? new Vector2(-d.y, d.x) : new Vector2(d.y, -d.x);
        }

        // De breedte van de weg tussen twee hoeken, uit het blok dat ze allebei raken.
        private float WegBreedte(Vector2Int p, Vector2Int q)
        {
            return WegProfiel(p, q, out Wegprofiel w) ? w.Breedte : 0f;
        }

        private bool WegProfiel(Vector2Int p, Vector2Int q, out Wegprofiel profiel)
        {
            profiel = default;
            if (!WegTussen(p, q, out _, out Vector2Int blok, out _)) return false;
            bool noordzuid = p.x == q.x;
            // The road is indexed by its fixed coordinate and the lower of the two running
            // coordinates, so p→q and q→p give the same profile.
            profiel = Profiel(noordzuid ? p.x : p.y, noordzuid ? Mathf.Min(p.y, q.y) : Mathf.Min(p.x, q.x), noordzuid);
            return true;
        }

        // Hoe ver van het hart van de kruising de baan begint: de halve breedte van de
        // dwarsweg plus wat ruimte.
        private float Kruisrand(Vector2Int n, Vector2Int d)
        {
            Vector2Int kant = d.x != 0 ? Vector2Int.up : Vector2Int.right;
            float w = Mathf.Max(WegBreedte(n, n + kant), WegBreedte(n - kant, n));
            // Without a crossing road there is a fixed margin of 2.
            return w > 0f ? w / 2f + 1.2f : 2f;
        }

        // Het punt op strook van een baan.
        private Vector2 Baanpunt(Vector2Int n, Vector2Int d, float langs, in Wegprofiel w, int baan)
        {
            return K(n) + (Vector2)d * langs + Baankant(d) * w.Midden(baan);
        }

        /// <summary>
        /// Quadratic Bézier point at t in 0..1; BoogRaak below is its derivative, which gives the
        /// direction of travel.
        /// </summary>
        private static Vector2 Boog(Vector2 a, Vector2 b, Vector2 c, float t) =>
            (1f - t) * (1f - t) * a + 2f * (1f - t) * t * b + t * t * c;

        private static Vector2 BoogRaak(Vector2 a, Vector2 b, Vector2 c, float t) =>
            2f * (1f - t) * (b - a) + 2f * t * (c - b);

        private static float BoogLengte(Vector2 a, Vector2 b, Vector2 c)
        {
            float s = 0f; Vector2 vorig = a;
            // Length of the quadratic curve approximated by eight straight pieces; the floor of
            // 0.1 keeps T / Lengte from dividing by zero.
            for (int i = 1; i <= 8; i++)
            {
                Vector2 p = Boog(a, b, c, i / 8f);
                s += (p - vorig).magnitude; vorig = p;
            }
            return Mathf.Max(0.1f, s);
        }

        // De richting die een auto aan een hoek kiest: willekeurig, rechtdoor telt dubbel,
        // keren alleen als er niets anders is.
        private Vector2Int KiesAfslag(Vector2Int n, Vector2Int d)
        {
            int toegang = 0; Vector2Int pick = -d;
            foreach (Vector2Int o in Richtingen)
            {
                if (o == -d) continue;
                if (WegBreedte(n, n + o) <= 0f) continue;
                int gewicht = o == d ? 2 : 1;
                for (int k = 0; k < gewicht; k++)
                    if (_rng.Next(++toegang) == 0) pick = o;
            }
            return pick;
        }

        // Hoe snel ergens om een hoek: rechtdoor op volle snelheid, keren en een krappe bocht traag.
        private float BochtSnelheid(Vector2Int d, Vector2Int naar, float max)
        {
            if (naar == d) return max;
            if (naar == -d) return 3f;
            // Cross product of the two unit directions: +1 means the new direction is to the left
            // of the old one, −1 to the right.
            int kruis = d.x * naar.y - d.y * naar.x; // +1 wil zeggen: links van je
            // The inside bend is the turn toward your own road side (right when driving right),
            // which is the tighter one and gets the lower speed.
            bool binnenBocht = Linksrijden ? kruis > 0 : kruis < 0;
            return binnenBocht ? 4.5f : 6.5f;
        }

        // Een recht stuk van de ene hoek naar de volgende, op de eigen strook. De afslag
        // aan het eind wordt nu al gekozen, zodat de auto weet hoe hard hij erheen mag.
        private void ZetStrook(ref Npc n, Vector2Int van, Vector2Int d)
        {
            Vector2Int naar = van + d;
            WegProfiel(van, naar, out Wegprofiel w);
            // Baan is clamped to the lane count of this road, so a car coming from a wider road
            // moves into the outermost lane that exists.
            n.Baan = (byte)Mathf.Min(n.Baan, w.Stroken - 1);
            n.Dir = d;
            n.Doel = naar;
            n.Bocht = false;
            n.P0 = Baanpunt(van, d, Kruisrand(van, d), w, n.Baan);
            n.P2 = Baanpunt(naar, d, -Kruisrand(naar, d), w, n.Baan);
            // The control point in the middle makes the straight segment a Bézier too, so the same
            // Boog code moves cars along both straights and bends.
            n.P1 = (n.P0 + n.P2) / 2f;
            n.Lengte = Mathf.Max(0.1f, (n.P2 - n.P0).magnitude);
            // The next turn is chosen now, so BochtMax is known while the car is still on the
            // straight and it can brake in time.
            n.Volgende = AfslagNaarHalte(n, naar, d, out Vector2Int afslag) ? afslag : KiesAfslag(naar, d);
            n.BochtMax = BochtSnelheid(d, n.Volgende, n.Snelheid);
        }

        // De bocht om de hoek, van de ene strook naar de andere. De breedte van de weg
        // waar hij heen gaat telt mee.
        private void ZetBocht(ref Npc n)
        {
            Vector2Int hoek = n.Doel, d = n.Dir, e = n.Volgende;
            WegProfiel(hoek - d, hoek, out Wegprofiel aan);
            // Without a road in the new direction the profile of the incoming road is used, so
            // op.Stroken stays usable.
            if (!WegProfiel(hoek, hoek + e, out Wegprofiel op)) op = aan;
            int baan = Mathf.Min(n.Baan, op.Stroken - 1);
            Vector2 van = n.P2;
            Vector2 naar = Baanpunt(hoek, e, Kruisrand(hoek, e), op, baan);
            Vector2 bocht;
            // Going straight the control point lies halfway, so the curve is a straight line; a
            // U-turn bends around a point 0.6 of the crossing edge past the corner; a real turn
            // uses the point where both lane centres meet.
            if (e == d) bocht = (van + naar) / 2f;
            else if (e == -d) bocht = K(hoek) + (Vector2)d * (Kruisrand(hoek, d) * 0.6f);
            else bocht = K(hoek) + Baankant(d) * aan.Midden(n.Baan) + Baankant(e) * op.Midden(baan);
            n.Bocht = true;
            n.P0 = van; n.P1 = bocht; n.P2 = naar;
            n.Lengte = BoogLengte(van, bocht, naar);
        }

        // De maat van het eigen voertuig, naar zijn soort.
        private Vector2 MijnMaat => StraatVoertuigen.Maat(MijnSoort);

        // Botsen met een auto uit het verkeer: terug naar waar je was, terugveren, en een
        // melding als je hard ging.
        private bool BotsMetVerkeer(Vector2 oud)
        {
            Vector2 maat = MijnMaat;
            float hoek = _hoek;
            foreach (Npc o in _npcs)
            {
                if (!o.Auto) continue;
                Vector2 d = o.Pos - _pos;
                if (d.sqrMagnitude > 12f * 12f) continue;
                // Only cars in the direction you are moving can count as a crash, so moving away
                // from a car you are touching is allowed.
                if (Vector2.Dot(d, _pos - oud) <= 0f) continue; // die komt uit de andere richting
                Vector2 oMaat = StraatVoertuigen.Maat((StraatVoertuigen.Soort)o.Soort);
                float oHoek = Mathf.Atan2(o.Richting.y, o.Richting.x) * Mathf.Rad2Deg;
                if (!Raakt(_pos, maat.x, maat.y, hoek, o.Pos, oMaat.x, oMaat.y, oHoek, 0.15f)) continue;
                // The player is put back at the previous position and pushed a little away from
                // the car, at most 0.6.
                _pos = oud - d.normalized * Mathf.Min(0.6f, Mathf.Abs(_snelheid) * 0.05f);
                // A 0.6 second cooldown keeps one crash from raising a message every frame.
                if (Time.time > _botsTot)
                {
                    _botsTot = Time.time + 0.6f;
                    if (Mathf.Abs(_snelheid) > 4f) { Tril(); _melding = Straattekst.T("botsing"); _meldingTot = Time.realtimeSinceStartup + 1.5f; }
                }
                // The speed flips sign and keeps one fifth, so the player bounces back.
                _snelheid = -_snelheid * 0.2f;
                return true;
            }
            return false;
        }

        private bool OpWegstuk(Vector2 uv, Vector2 kop, out Vector2 midden, out Vector2Int d,
            out Wegprofiel w, out float afstand)
        {
            midden = default; d = default; w = default; afstand = 0f;
            // Crossings give no result, so lane help and overtaking stop there.
            if (BijKruispunt(uv)) return false;
            int n = Mathf.RoundToInt(uv.x / Cel), z = Mathf.RoundToInt(uv.y / Cel);
            Wegprofiel noordzuid = Profiel(n, Mathf.FloorToInt(uv.y / Cel), true);
            Wegprofiel oostwest = Profiel(z, Mathf.FloorToInt(uv.x / Cel), false);
            // A road counts only when you are within its half width plus 0.5 of its middle line
            // and mostly heading along it (heading component above 0.7).
            bool ns = Mathf.Abs(uv.x - n * Cel) < noordzuid.Breedte / 2f + 0.5f && Mathf.Abs(kop.y) > 0.7f;
            bool oz = Mathf.Abs(uv.y - z * Cel) < oostwest.Breedte / 2f + 0.5f && Mathf.Abs(kop.x) > 0.7f;
            if (!ns && !oz) return false;
            d = ns ? new Vector2Int(0, kop.y > 0f ? 1 : -1) : new Vector2Int(kop.x > 0f ? 1 : -1, 0);
            w = ns ? noordzuid : oostwest;
            midden = ns ? new Vector2(n * Cel, uv.y) : new Vector2(uv.x, z * Cel);
            // Signed sideways distance from the road's middle line: positive on your own driving
            // side.
            afstand = Vector2.Dot(uv - midden, Baankant(d));
            return true;
        }

        // Is een baan ergens voor of achter je vrij?
        private bool StrookVrij(Vector2 midden, Vector2Int d, float afstand, float achter, float voor)
        {
            Vector2 kant = Baankant(d);
            foreach (Npc o in _npcs)
            {
                if (!o.Auto) continue;
                Vector2 r = NaarRaster(o.Pos) - midden;
                float langs = Vector2.Dot(r, d);
                if (langs < -achter || langs > voor) continue;
                // A car blocks when it is within 2.6 sideways of the asked lane centre and between
                // achter behind and voor ahead.
                if (Mathf.Abs(Vector2.Dot(r, kant) - afstand) > 2.6f) continue;
                return false;
            }
            return true;
        }

        // Rijstrookhulp: stuurt de speler niet en rijdt hij op een recht stuk weg, dan
        // schuift de auto langzaam naar het midden van een strook en draait hij bij naar
        // de richting van de weg.
        private void Rijstrookhulp(float dt, bool stuurt)
        {
            if (Mathf.Abs(_snelheid) < 2f || stuurt) return;
            Vector2 pos = NaarRaster(_pos);
            Vector2 kop = NaarRaster(new Vector2(Mathf.Cos(_hoek * Mathf.Deg2Rad),
                                                 Mathf.Sin(_hoek * Mathf.Deg2Rad)));
            if (_snelheid < 0f) kop = -kop;
            if (!OpWegstuk(pos, kop, out Vector2 midden, out Vector2Int d, out Wegprofiel w,
                           out float stuur)) return;
            Vector2 kant = Baankant(d);
            float doel;
            // Slightly past the middle line still counts as your own side.
            if (stuur > -0.3f) // in onze eigen strook, rechts op de rijbaan
                doel = w.Midden(w.StrookBij(stuur));
            else if (StrookVrij(midden, d, w.Midden(0), 7f, 9f))
                doel = w.Midden(0); // terug naar de eerste strook aan de eigen kant
            else
                doel = -w.Midden(w.StrookBij(-stuur)); // blijf in de strook aan de andere kant
            // The sideways step is capped at one unit of gap, and its speed at 1.8 or 0.2 × speed,
            // per second.
            float stap = Mathf.Clamp(doel - stuur, -1f, 1f) *
                         Mathf.Min(1.8f, Mathf.Abs(_snelheid) * 0.2f) * dt;
            Vector2 naar = pos + kant * stap;
            // The move is only made if the new spot can be driven on with 1.6 clearance.
            if (BegaanbaarUv(naar, 1.6f, true)) _pos = UitRaster(naar);
            float baan = Mathf.Atan2(UitRaster(d).y, UitRaster(d).x) * Mathf.Rad2Deg
                         + (_snelheid < 0f ? 180f : 0f);
            // Only a small heading error (under 20 degrees) is turned back; a driver who points
            // clearly elsewhere is left alone.
            if (Mathf.Abs(Mathf.DeltaAngle(_hoek, baan)) < 20f)
                _hoek = Mathf.MoveTowardsAngle(_hoek, baan, 12f * dt);
        }

        // Is de speler nu aan het inhalen?
        public bool Inhalend => _inhalend;

        // Inhalen op de route: rijdt er een tragere auto vlak voor je in je strook en is
        // de strook ernaast vrij, dan schuift het doel opzij tot hij gepasseerd is.
        private Vector2 Inhalen(Vector2 doel, Vector2 vorig, float dt)
        {
            Vector2 pos = NaarRaster(_pos);
            Vector2 baan = NaarRaster(doel - vorig);
            // Within 24 units of the target there is no overtaking, and one already going is
            // ended.
            bool opDoel = (NaarRaster(doel) - pos).magnitude < 24f;
            Vector2 midden;
            Vector2Int d;
            Wegprofiel w;
            float stuur;
            if (baan.sqrMagnitude > 1f && OpWegstuk(pos, baan.normalized, out midden, out d, out w, out stuur))
            {
                float jouw = Vector2.Dot(pos - midden, d);
                if (!_inhalend && !opDoel)
                {
                    // Rijdt er een tragere auto vlak voor je in dezelfde strook?
                    bool wacht = false;
                    foreach (Npc o in _npcs)
                    {
                        if (!o.Auto || Vector2.Dot(NaarRaster(o.Richting), d) < 0.5f) continue;
                        Vector2 r = NaarRaster(o.Pos) - midden;
                        float hem = Vector2.Dot(r, d) - jouw;
                        // A car counts as slower ahead when it is 3 to 22 ahead, in your lane, and
                        // drives less than 2 faster than you.
                        if (hem > 3f && hem < 22f && Mathf.Abs(Vector2.Dot(r, Baankant(d)) - stuur) < 2.2f
                            && o.Vaart < Mathf.Abs(_snelheid) + 2f) wacht = true;
                    }
                    if (wacht)
                    {
                        float rechts = stuur - w.StrookBreed; // de strook ernaast, naar het midden van de weg
                        // No lane to the side within half a verge: then only the other half of the
                        // road is left.
                        bool pech = rechts < w.Berm * 0.5f;
                        // Is er aan de eigen kant geen strook meer, dan over de andere helft
                        // van de weg, maar niet op een laan.
                        bool vrij = pech
                            ? !w.Laan && StrookVrij(midden, d, -w.Midden(0), 8f, 60f)
                                      && StrookVrij(midden, d, -w.Midden(0) - 0.01f, 8f, 60f)
                            : StrookVrij(midden, d, rechts, 9f, 16f);
                        if (vrij) { _inhalend = true; _inhaalVan = stuur; _inhaalDoel = pech ? stuur + w.Midden(0) : w.StrookBreed; }
                    }
                }
                else if (_inhalend)
                {
                    bool had = false;
                    foreach (Npc o in _npcs)
                    {
                        if (!o.Auto) continue;
                        Vector2 r = NaarRaster(o.Pos) - midden;
                        float hem = Vector2.Dot(r, d) - jouw;
                        // The overtake lasts while any car is still near the original lane, from 8
                        // behind to 30 ahead.
                        if (hem > -8f && hem < 30f && Mathf.Abs(Vector2.Dot(r, Baankant(d)) - _inhaalVan) < 2.4f)
                            had = true;
                    }
                    if (!had || opDoel)
                    {
                        _inhaalDoel = 0f;
                        if (_inhaal < 0.1f) _inhalend = false;
                    }
                }
            }
            else
            {
                _inhaalDoel = 0f;
                if (_inhaal < 0.1f) _inhalend = false;
            }
            // The sideways offset slides to its goal at 2.6 per second, so the move is gradual
            // both ways.
            _inhaal = Mathf.MoveTowards(_inhaal, _inhaalDoel, 2.6f * dt);
            if (_inhaal < 0.05f) return doel;
            Vector2 r2 = (doel - vorig).normalized;
            Vector2 opzij = Linksrijden ? new Vector2(r2.y, -r2.x) : new Vector2(-r2.y, r2.x);
            float op = Vector2.Dot(_pos - vorig, r2);
            // The target is placed 12 ahead of the player's own point along the road and shifted
            // sideways by the offset.
            return vorig + r2 * (op + 12f) + opzij * _inhaal;
        }

        private void MaakAuto()
        {
            Vector2 pos = NaarRaster(_pos);
            var m = new Vector2Int(Mathf.RoundToInt(pos.x / Cel), Mathf.RoundToInt(pos.y / Cel));
            // Cars are made at crossings up to about 150 units away, in grid cells.
            int r = Mathf.CeilToInt(150f / Cel);
            Vector2Int kruis = m + new Vector2Int(_rng.Next(-r, r + 1), _rng.Next(-r, r + 1));
            Vector2Int d = Richtingen[_rng.Next(4)];
            if (WegBreedte(kruis, kruis + d) <= 0f) return;

            StraatVoertuigen.Soort soort = StraatVoertuigen.KiesVerkeer(_wijkHier?.Wijk.welvaart ?? 1f,
                _rng.NextDouble(), _rng.NextDouble());
            var n = new Npc
            {
                Auto = true,
                Baan = (byte)_rng.Next(3),
                Soort = (byte)soort,
                Snelheid = StraatVoertuigen.Snelheid(soort) * (0.8f + (float)_rng.NextDouble() * 0.4f),
            };
            ZetStrook(ref n, kruis, d);
            n.T = (float)_rng.NextDouble() * n.Lengte;
            Vector2 graden = UitRaster(Boog(n.P0, n.P1, n.P2, n.T / n.Lengte));
            // Niet te dichtbij, niet te ver weg, en niet op een andere auto.
            if ((graden - _pos).sqrMagnitude < 25f * 25f || (graden - _pos).sqrMagnitude > 170f * 170f) return;
            foreach (Npc o in _npcs)
                if (o.Auto && (o.Pos - graden).sqrMagnitude < 10f * 10f) return;
            n.Pos = graden;
            n.Richting = UitRaster(BoogRaak(n.P0, n.P1, n.P2, n.T / n.Lengte)).normalized;
            n.Vaart = n.Snelheid;
            n.Kleur = StraatVoertuigen.Kleur(soort, _rng.NextDouble(), _rng.NextDouble());
            if (n.Soort >= 14) n.Halte = HalteVoor(n, 0); // een halte kiezen
            _npcs.Add(n);
        }

        // Beweegt een auto één stap langs zijn baan: aan het eind van een recht stuk volgt
        // de bocht, aan het eind van de bocht het volgende rechte stuk.
        private void BeweegAuto(ref Npc n, int zelf, float dt)
        {
            float voor = VrijeWeg(zelf, n, n.Wacht > 4f);
            float einde = n.Bocht ? n.BochtMax : n.Snelheid;
            // Auto's met een halte of een doelwit staan stil zolang ze halteren.
            if (n.Soort >= 14 || n.Doelwit > 0)
            {
                if (Halteren(ref n, dt)) einde = 0f;
            }
            // Braking curve before the corner: v² = BochtMax² + 10·remaining, so with BochtMax 4.5
            // and 20 left the cap is sqrt(20.25 + 200) ≈ 14.8, and it reaches BochtMax exactly at
            // the corner.
            if (!n.Bocht) einde = Mathf.Min(einde, Mathf.Sqrt(n.BochtMax * n.BochtMax + 10f * Mathf.Max(0f, n.Lengte - n.T)));
            // Zero speed at 4.5 units of free road, rising 1.6 per unit beyond; at 10 units ahead
            // the cap is (10 − 4.5) × 1.6 = 8.8.
            einde = Mathf.Min(einde, Mathf.Max(0f, (voor - 4.5f) * 1.6f)); // afstand houden tot wie voor rijdt
            // Braking is much stronger (26 per second) than speeding up (6 per second), so a car
            // closes in on a gap or a corner without overshooting it.
            n.Vaart = Mathf.MoveTowards(n.Vaart, einde, (einde < n.Vaart ? 26f : 6f) * dt);
            // Wacht counts how long the car has stood still; past 4 it is passed to VrijeWeg, and
            // at 5.5 it starts over, so that flag only lasts a moment each time.
            n.Wacht = n.Vaart < 0.3f ? n.Wacht + dt : 0f;
            if (n.Wacht > 5.5f) n.Wacht = 0f;
            n.T += n.Vaart * dt;
            // At most four segment changes per frame, so a very long step or a near-zero Lengte
            // cannot loop forever; any leftover T is clamped by the Clamp01 below.
            for (int i = 0; i < 4 && n.T >= n.Lengte; i++)
            {
                n.T -= n.Lengte;
                if (n.Bocht) ZetStrook(ref n, n.Doel, n.Volgende);
                else ZetBocht(ref n);
            }
            float op = Mathf.Clamp01(n.T / n.Lengte);
            n.Pos = UitRaster(Boog(n.P0, n.P1, n.P2, op));
            Vector2 raak = BoogRaak(n.P0, n.P1, n.P2, op);
            if (raak.sqrMagnitude > 1e-6f) n.Richting = UitRaster(raak).normalized;
        }

        // Een taxirit: de taxi komt, wacht of rijdt. Tijdens het rijden kan de tijd sneller lopen.
        public bool InTaxi => _rit != Rit.Geen;
        private float RitFactor => _rit == Rit.Rijdt ? _ritVersnelling : 1f;

        private (float lon, float lat) LonLat(Vector2 w)
        {
            return (
                (float)(_lon0 + (double)w.x / _kx),
                (float)(_lat0 + w.y / 110570d)
            );
        }

        // Elke frame: het vervagen bijwerken en de taxirit een stap verder.
        private void VervoerBij(float dt)
        {
            _fade = Mathf.MoveTowards(_fade, _fadeDoel, dt * 3.5f);
            switch (_rit)
            {
                case Rit.Geen:
                    // An offer is only asked while a route exists and no ride is going.
                    if (OpRoute && !InTaxi) VraagOfferte(_doel); // er staat een route: vraag een prijs voor een rit
                    break;
                case Rit.Komt: TaxiKomt(dt); break;
                case Rit.Rijdt: TaxiRijdt(dt); break;
            }
        }
    }
}
