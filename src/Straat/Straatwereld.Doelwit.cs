using System;
using UnityEngine;
using VeltaVan.Ui;

namespace VeltaVan.Straat
{
    // De doelwitten: wagens die hun haltes rijden, als auto in de straat. Dichtbij krijg je een
    // paneel om ze te volgen en hun klussen te starten.
    public partial class Straatwereld
    {
        // Het antwoord van de stad in de lijst, met per doelwit de halte waar het heen gaat.
        // Auto's die al rijden houden hun doelwit, op id.
        private void ZetDoelwitLijst()
        {
            var oud = _doelwitLijst.ConvertAll(d => d.id);
            _doelwitLijst.Clear();
            _doelwitHalte.Clear();
            if (_doelwittenPer.TryGetValue(PlaatsId, out var per) && per.voertuigen != null)
                foreach (var d in per.voertuigen)
                {
                    if (d?.haltes == null || d.haltes.Length == 0) continue;
                    // Without a chosen stop the first one is taken; DoelwittenBij skips the stops
                    // whose time is over.
                    _doelwitHalte[_doelwitLijst.Count] = Mathf.Max(0, d.halte);
                    _doelwitLijst.Add(d);
                }
            for (int j = _npcs.Count - 1; j >= 0; j--)
            {
                Npc n = _npcs[j];
                if (n.Doelwit <= 0) continue;
                n.Doelwit = n.Doelwit <= oud.Count ? _doelwitLijst.FindIndex(d => d.id == oud[n.Doelwit - 1]) + 1 : 0;
                if (n.Doelwit > 0) _npcs[j] = n;
                else _npcs.RemoveAt(j);
            }
        }

        // Elke halve tel: een doelwit zonder auto komt op zijn halte als die in de buurt ligt; een
        // auto die er is krijgt de halte van nu. Het gevolgde doelwit, of anders het dichtste
        // binnen bereik, krijgt het paneel.
        private void DoelwittenBij()
        {
            _doelwitBij = null;
            float beste = Mathf.Max(30f, StartAfstand);
            beste *= beste;
            for (int i = 0; i < _doelwitLijst.Count; i++)
            {
                StraatDoelwit d = _doelwitLijst[i];
                int nr = i + 1;
                int j = _npcs.FindIndex(o => o.Doelwit == nr);
                Npc n;
                if (j < 0)
                {
                    _doelwitHalte.TryGetValue(i, out int k);
                    while (k < d.haltes.Length && d.haltes[k].tot < Nu) k++;
                    _doelwitHalte[i] = k;
                    var soort = StraatVoertuigen.Van(d.soort);
                    // Baan 255 is cut down to the outer lane by ZetStrook.
                    n = new Npc { Auto = true, Doelwit = nr, Baan = 255, Soort = (byte)soort, Snelheid = StraatVoertuigen.Snelheid(soort) };
                    n.Halte = HalteVoor(n, 0);
                    // Only within the range where MaakAuto makes cars, and only on a road.
                    if (n.Halte == Vector2.zero || (UitRaster(n.Halte) - _pos).sqrMagnitude > 170f * 170f
                        || !Wegstuk(n.Halte, out Vector2Int kruis, out Vector2Int r)) continue;
                    if (_rng.Next(2) == 0) { kruis += r; r = -r; }
                    ZetStrook(ref n, kruis, r);
                    n.T = Mathf.Clamp(Vector2.Dot(n.Halte - n.P0, r), 0f, n.Lengte);
                    n.Pos = UitRaster(Boog(n.P0, n.P1, n.P2, n.T / n.Lengte));
                    n.Richting = UitRaster(BoogRaak(n.P0, n.P1, n.P2, n.T / n.Lengte)).normalized;
                    n.Kleur = StraatVoertuigen.Kleur(soort, _rng.NextDouble(), _rng.NextDouble());
                    _npcs.Add(n);
                }
                else
                {
                    n = _npcs[j];
                    n.Halte = HalteVoor(n, 0);
                    _npcs[j] = n;
                }
                float afstand = d.id == _volgDoelwit ? -1f : (n.Pos - _pos).sqrMagnitude;
                if (afstand < beste) { beste = afstand; _doelwitBij = d; }
            }
        }

        // Volgen: de camera blijft op het gevolgde doelwit tot hij terug naar jou gaat. Is de
        // wagen even weg (een halve tel opnieuw gemaakt), dan wacht het volgen; langer weg is hij
        // uit het zicht.
        private void DoelwitVolgen()
        {
            if (_volgDoelwit == null) return;
            if (!_vrijeCamera) { _volgDoelwit = null; return; }
            int i = _doelwitLijst.FindIndex(d => d.id == _volgDoelwit);
            int j = i < 0 ? -1 : _npcs.FindIndex(o => o.Doelwit == i + 1);
            if (j >= 0)
            {
                _volgTijd = Time.realtimeSinceStartup;
                _schuif = _npcs[j].Pos - _pos;
                _losSinds = Time.unscaledTime;
            }
            else if (Time.realtimeSinceStartup - _volgTijd > 0.6f)
            {
                _volgDoelwit = null;
                CameraTerug();
                _melding = Straattekst.T("doelwit_weg");
                _meldingTot = Time.realtimeSinceStartup + 2.5f;
            }
        }

        // Een ring om elk doelwit, kloppend om het gekozen, en diens halte als stip op de weg.
        private void TekenDoelwitten(Bouwer v, Bouwer licht)
        {
            foreach (Npc n in _npcs)
            {
                if (n.Doelwit <= 0 || n.Doelwit > _doelwitLijst.Count) continue;
                bool bij = _doelwitLijst[n.Doelwit - 1] == _doelwitBij;
                float r = StraatVoertuigen.Maat((StraatVoertuigen.Soort)n.Soort).x + 1.4f;
                licht.Ring(n.Pos, r, r + 0.35f, Alfa(Grens, bij ? 0.55f + 0.2f * Mathf.Sin(Time.time * 4f) : 0.3f), 28);
                if (!bij || n.Halte == Vector2.zero) continue;
                v.Z = 0.02f;
                v.Schijf(UitRaster(n.Halte), 1.1f, Alfa(Grens, 0.6f), 12);
                v.Z = 0f;
            }
        }

        // Waar het paneel van een speler, NPC of bende staat, in GUI-punten: daar schuift dit paneel langs.
        private Rect _liveGui;

        // Het paneel van het doelwit in de buurt: naam en voorraad, volgen, en per klus een knop
        // om hem te starten, met de reden eronder als het niet kan.
        private void TekenDoelwitPaneel(Rect vak)
        {
            _doelwitRect = Rect.zero;
            StraatDoelwit d = _doelwitBij;
            if (d == null) return;
            var klussen = d.klussen ?? Array.Empty<DoelwitKlusInfo>();
            float knopH = Aanraak.Tik(30f);
            float br = Mathf.Min(vak.width - 24f, 340f);
            if (br < 200f) return;
            float hh = 58f + knopH + 6f;
            foreach (var k in klussen) hh += knopH + 6f + (!k.kan && !string.IsNullOrEmpty(k.reden) ? 16f : 0f);
            var r = new Rect(vak.xMax - br - 12f, vak.yMax - hh - 12f, br, hh);
            // Wat al op het scherm staat, daar schuift het paneel langs.
            _bezet.Clear(); _bezet.AddRange(Voorrang); _bezet.Add(_instapGui); _bezet.Add(PlekVak);
            if (_gekozen != null) _bezet.Add(_zaakGui);
            if (_liveKeuze != null) _bezet.Add(_liveGui);
            r = Indeling.Plaats(r, vak, _bezet, 8);
            _doelwitRect = Aanraak.NaarScherm(r);
            Stijl.PaneelVlak(r);
            Stijl.Vlak(new Rect(r.x, r.y, 3, r.height), Stijl.Goud);
            GUI.Label(new Rect(r.x + 14, r.y + 8, r.width - 28, 22), Stijl.Afkappen(d.naam, Stijl.KopRegel, r.width - 28), Stijl.KopRegel);
            GUI.Label(new Rect(r.x + 14, r.y + 32, r.width - 28, 18), Straattekst.T("plek_voorraad", d.voorraad, d.max), Stijl.KleinRegel);
            float py = r.y + 58f;
            bool volg = _volgDoelwit == d.id;
            if (Stijl.ChipKnop(new Rect(r.x + 14, py, r.width - 28, knopH), Straattekst.T("doelwit_volg"), volg))
            {
                if (volg) { _volgDoelwit = null; CameraTerug(); }
                else { _volgDoelwit = d.id; _volgTijd = Time.realtimeSinceStartup; _vrijeCamera = true; _onderweg = 0f; }
            }
            py += knopH + 6f;
            string start = Straattekst.T("doelwit_klus");
            float kb = Stijl.KnopBreedte(start);
            foreach (var k in klussen)
            {
                string regel = k.naam + " · <color=#9c9488>" + k.kans + "% · $" + k.buit + "</color>";
                GUI.Label(new Rect(r.x + 14, py + (knopH - 20f) / 2f, r.width - 34 - kb, 20), Stijl.Afkappen(regel, Stijl.KleinRegel, r.width - 34 - kb), Stijl.KleinRegel);
                GUI.enabled = k.kan;
                if (GUI.Button(new Rect(r.xMax - 14 - kb, py, kb, knopH), start, Stijl.Knop)) DoelwitKlus?.Invoke(d.id, k.id, k.groepsklus);
                GUI.enabled = true;
                py += knopH + 6f;
                if (!k.kan && !string.IsNullOrEmpty(k.reden))
                {
                    GUI.Label(new Rect(r.x + 16, py - 4, r.width - 30, 16), "<color=#9c9488>" + Stijl.Afkappen(k.reden, Stijl.KleinRegel, r.width - 34) + "</color>", Stijl.KleinRegel);
                    py += 16f;
                }
            }
        }

        // Het punt in het raster waar auto n stopt: voor een doelwit de k-de halte na die van nu,
        // op de middenlijn van de weg (nul als die er niet is), voor een andere wagen een plek
        // verderop op zijn eigen stuk weg.
        private Vector2 HalteVoor(Npc n, int k)
        {
            if (n.Doelwit <= 0) return Vector2.Lerp(n.P0, n.P2, Mathf.Lerp(n.T / n.Lengte, 1f, (float)_rng.NextDouble()));
            var haltes = n.Doelwit <= _doelwitLijst.Count ? _doelwitLijst[n.Doelwit - 1].haltes : null;
            _doelwitHalte.TryGetValue(n.Doelwit - 1, out int nu);
            k += nu;
            if (haltes == null || k < 0 || k >= haltes.Length) return Vector2.zero;
            Vector2 q = NaarRaster(UitLonLat(haltes[k].lon, haltes[k].lat));
            if (!Wegstuk(q, out Vector2Int kruis, out Vector2Int d)) return Vector2.zero;
            return K(kruis) + (Vector2)d * Vector2.Dot(q - K(kruis), d);
        }

        // Het stuk weg bij een punt in het raster: de hoek waar het begint en zijn richting. De
        // dichtste middenlijn eerst, dan de andere.
        private bool Wegstuk(Vector2 q, out Vector2Int kruis, out Vector2Int d)
        {
            var laag = new Vector2Int(Mathf.FloorToInt(q.x / Cel), Mathf.FloorToInt(q.y / Cel));
            var dicht = new Vector2Int(Mathf.RoundToInt(q.x / Cel), Mathf.RoundToInt(q.y / Cel));
            bool staand = Mathf.Abs(q.x - dicht.x * Cel) < Mathf.Abs(q.y - dicht.y * Cel);
            for (int i = 0; i < 2; i++, staand = !staand)
            {
                kruis = staand ? new Vector2Int(dicht.x, laag.y) : new Vector2Int(laag.x, dicht.y);
                d = staand ? Vector2Int.up : Vector2Int.right;
                if (WegBreedte(kruis, kruis + d) > 0f) return true;
            }
            kruis = d = default;
            return false;
        }

        // Staat auto n bij zijn halte stil? Een doelwit wacht tot de tijd van de halte om is en
        // gaat dan naar de volgende; een andere wagen staat er even en rijdt dan zonder halte
        // verder. Wie zijn halte na twee kilometer nog niet haalde, slaat hem over.
        private bool Halteren(ref Npc n, float dt)
        {
            if (n.Halte == Vector2.zero) return false;
            // Bij de halte: langs de weg vlakbij, opzij hooguit de halve breedte van een brede weg.
            Vector2 r = NaarRaster(n.Pos) - n.Halte;
            bool bij = Mathf.Abs(Vector2.Dot(r, n.Dir)) < 4f && Mathf.Abs(Vector2.Dot(r, new Vector2(-n.Dir.y, n.Dir.x))) < 12f;
            if (!bij && (n.Afgelegd += n.Vaart * dt) < 2000f) return false;
            n.Afgelegd = 0f;
            if (n.Doelwit > 0)
            {
                int i = n.Doelwit - 1;
                _doelwitHalte.TryGetValue(i, out int k);
                var haltes = i < _doelwitLijst.Count ? _doelwitLijst[i].haltes : null;
                if (bij && haltes != null && k < haltes.Length && Nu < haltes[k].tot) return true;
                _doelwitHalte[i] = k + 1;
                n.Halte = HalteVoor(n, 0);
                return false;
            }
            if (bij)
            {
                if (n.Stop == 0f) n.Stop = 4f + (float)_rng.NextDouble() * 6f;
                n.Stop -= dt;
                if (n.Stop > 0f) return true;
            }
            n.Halte = Vector2.zero;
            n.Stop = 0f;
            return false;
        }

        // Een doelwit kiest op de hoek de afslag waarvan het stuk weg het dichtst bij zijn halte
        // ligt; keren laat het aan KiesAfslag over.
        private bool AfslagNaarHalte(Npc n, Vector2Int naar, Vector2Int d, out Vector2Int afslag)
        {
            afslag = d;
            if (n.Doelwit <= 0 || n.Halte == Vector2.zero) return false;
            float beste = float.MaxValue;
            foreach (Vector2Int o in Richtingen)
            {
                if (o == -d || WegBreedte(naar, naar + o) <= 0f) continue;
                Vector2 a = K(naar), b = K(naar + o);
                // Distance to the road piece, plus a tenth of the distance to its far corner, so
                // that of equal pieces the one leading towards the stop wins.
                float t = Mathf.Clamp01(Vector2.Dot(n.Halte - a, b - a) / (Cel * Cel));
                float afstand = (n.Halte - Vector2.Lerp(a, b, t)).magnitude + 0.1f * (n.Halte - b).magnitude;
                if (afstand < beste) { beste = afstand; afslag = o; }
            }
            return beste < float.MaxValue;
        }

        // Naar de wagen van een klus lopen: waar hij rijdt, of anders waar de klus hem zet. Is de
        // wagen niet in deze stad, dan false.
        public bool GaNaarWagen(string plekId, double lon, double lat, string label)
        {
            int i = _doelwitLijst.FindIndex(d => d.id == plekId);
            if (i < 0) return false;
            int j = _npcs.FindIndex(o => o.Doelwit == i + 1);
            Vector2 punt = VrijePlekNaast(j >= 0 ? _npcs[j].Pos : UitLonLat(lon, lat));
            ZetDoel(punt, string.IsNullOrEmpty(label) ? _doelwitLijst[i].naam : label, "plek", plekId);
            return true;
        }
    }
}
