using System;
using System.Collections.Generic;
using UnityEngine;
using Rect = UnityEngine.Rect;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// <summary>Alle vensters in één lijstje, per groep, met sneltoetsen.</summary>
    public sealed class Navigatie
    {
        public enum Groep { Straat, Zaken, Familie, Schaduw, Overzicht }
        /// <summary>
        /// Must equal the number of Groep values; arrays below are indexed by (int)Groep.
        /// </summary>
        const int Groepen = 5;
        string _gezienVan;
        public bool Open;

        sealed class Item
        {
            public string Sleutel;
            public Groep Groep;
            public KeyCode Toets;
            public string ToetsTekst;
            public Action Wissel;
            public Func<bool> IsOpen;
            public Func<Ik, bool> Zichtbaar;
            public Func<Ik, bool> Wacht;
        }
        readonly List<Item> _items = new List<Item>();
        /// <summary>Wordt aangeroepen vlak voordat een gesloten venster wordt geopend.</summary>
        public Action VoorOpenen;
        /// <summary>Na het openen van een venster, met zijn sleutel.</summary>
        public Action<string> Geopend;

        /// <summary>De kopjes van de groepen en de regel met toetsen, per taal.</summary>
        static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["groep_0"] = "Straat", ["groep_1"] = "Zaken", ["groep_2"] = "Familie", ["groep_3"] = "Schaduw", ["groep_4"] = "Overzicht",
            ["groep_0_uitleg"] = "Je eigen handen", ["groep_1_uitleg"] = "Panden, mensen, handel",
            ["groep_2_uitleg"] = "Wie achter je staat", ["groep_3_uitleg"] = "Wat niemand mag zien", ["groep_4_uitleg"] = "Waar je staat",
            ["toetsen"] = "Tab opent dit lijstje · K de kaart · letter = sneltoets · Esc sluit",
        };
        static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["groep_0"] = "Street", ["groep_1"] = "Business", ["groep_2"] = "Family", ["groep_3"] = "Shadow", ["groep_4"] = "Overview",
            ["groep_0_uitleg"] = "Your own hands", ["groep_1_uitleg"] = "Property, people, trade",
            ["groep_2_uitleg"] = "Who has your back", ["groep_3_uitleg"] = "What nobody may see", ["groep_4_uitleg"] = "Where you stand",
            ["toetsen"] = "Tab opens this list · K the map · letter = shortcut · Esc closes",
        };
        /// <summary>
        /// Exposes the local keys so callers can list which texts this class supplies itself.
        /// </summary>
        public static IEnumerable<string> Sleutels(bool nl) => (nl ? NlTeksten : EnTeksten).Keys;
        /// <summary>
        /// An unknown key falls back to the key itself instead of throwing.
        /// </summary>
        static string T(string sleutel) => (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out var t) ? t : sleutel;
        static readonly string[] GroepSleutel = { "groep_0", "groep_1", "groep_2", "groep_3", "groep_4" };
        static readonly string[] UitlegSleutel = { "groep_0_uitleg", "groep_1_uitleg", "groep_2_uitleg", "groep_3_uitleg", "groep_4_uitleg" };

        public void Voeg(string sleutel, Groep groep, KeyCode toets, Action wissel, Func<bool> isOpen,
            Func<Ik, bool> zichtbaar = null, Func<Ik, bool> wacht = null)
        {
            // Alpha0..Alpha9 are KeyCode 48..57 and are shown as 0..9; other keys use their enum
            // name in capitals.
            _items.Add(new Item { Sleutel = sleutel, Groep = groep, Toets = toets, Wissel = wissel, IsOpen = isOpen,
                                  Zichtbaar = zichtbaar, Wacht = wacht,
                                  ToetsTekst = toets == KeyCode.None ? "" : (int)toets >= 48 && (int)toets <= 57
                                                 ? ((int)toets - 48).ToString() : toets.ToString().ToUpperInvariant() });
        }

        // Alles tonen, ook wat volgens zijn eigen regel nog niet zichtbaar is.
        public bool AllesTonen;

        /// <summary>
        /// Items without a visibility rule are always visible.
        /// </summary>
        bool Zichtbaar(Item i, Ik ik) => AllesTonen || i.Zichtbaar == null || i.Zichtbaar(ik);

        // --- nieuw ----------------------------------------------------------
        // Een venster dat nog nooit is geopend krijgt een stip; wat geopend is, blijft gezien.
        readonly HashSet<string> _gezien = new HashSet<string>();
        /// <summary>Of er in een zichtbaar venster iets nieuws is of iets wacht.</summary>
        public bool Nieuws(Ik ik)
        {
            LaadGezien(ik);
            foreach (var i in _items)
                if (Zichtbaar(i, ik) && (Nieuw(i) || i.Wacht != null && i.Wacht(ik))) return true;
            return false;
        }

        void LaadGezien(Ik ik)
        {
            // The seen list is reloaded only when the player name changes; a null Ik leaves the
            // current list untouched.
            if (ik == null || _gezienVan == ik.straatnaam) return;
            _gezienVan = ik.straatnaam;
            _gezien.Clear();
            // Nog niets bewaard: dan telt alles wat nu zichtbaar is als gezien.
            if (!PlayerPrefs.HasKey(Sleutel))
            {
                // On first load nothing already visible gets a "new" dot; only windows that appear
                // later do.
                foreach (var i in _items) if (Zichtbaar(i, ik)) _gezien.Add(i.Sleutel);
                BewaarGezien();
            }
            else foreach (var s in PlayerPrefs.GetString(Sleutel, "").Split(','))
                     if (s.Length > 0) _gezien.Add(s);
        }
        // Per arm, want een nieuwe arm kan hier iets anders tegenkomen dan de vorige.
        string Sleutel => "nav_gezien_" + _gezienVan;

        /// <summary>Laat de volgende arm beginnen met nog niets gezien — anders erft hij van wie eerst kwam.</summary>
        public static void Vergeet(string straatnaam)
        {
            PlayerPrefs.DeleteKey("nav_gezien_" + straatnaam);
        }
        bool Nieuw(Item i) => !_gezien.Contains(i.Sleutel);
        void BewaarGezien()
        {
            PlayerPrefs.SetString(Sleutel, string.Join(",", _gezien));
            PlayerPrefs.Save();
        }

        /// <summary>Het venster wisselen en als gezien onthouden.</summary>
        void Kies(Item i)
        {
            // The list closes before the window toggles so the choice doesn't leave the menu open
            // on top.
            Open = false;
            // VoorOpenen only fires when this choice is opening a closed window, not when closing
            // it.
            if (!i.IsOpen()) VoorOpenen?.Invoke();
            // Saved only when the key is really new, avoiding a PlayerPrefs write on every click.
            if (_gezien.Add(i.Sleutel)) BewaarGezien();
            i.Wissel();
            // Geopend is checked after toggling, so it fires only if the window actually ended up
            // open.
            if (i.IsOpen()) Geopend?.Invoke(i.Sleutel);
        }

        // --- toetsen ----------------------------------------------------------
        /// <summary>Tab buiten een tekstvak opent het lijstje. Esc en een klik erbuiten sluiten het.</summary>
        public void Toetsen(Ik ik)
        {
            // Shortcuts are ignored while a text field has keyboard focus, so typing letters
            // doesn't open windows.
            if (ik == null || !Aanraak.Toetsenbord || GUIUtility.keyboardControl != 0) return;
            if (Input.GetKeyDown(KeyCode.Tab)) { Open = !Open; return; }
            foreach (var i in _items)
                if (i.Toets != KeyCode.None && Input.GetKeyDown(i.Toets) && Zichtbaar(i, ik)) { Kies(i); return; }
        }

        // --- lijstje ----------------------------------------------------------
        readonly List<Item>[] _perGroep = new List<Item>[Groepen];
        public Navigatie()
        {
            for (int i = 0; i < Groepen; i++) _perGroep[i] = new List<Item>();
        }

        public void Teken(Rect knop, float schermBreedte, Ik ik)
        {
            if (!Open || ik == null) return;
            LaadGezien(ik);

            // Groups are rebuilt every draw because visibility can change between frames.
            for (int g = 0; g < Groepen; g++) _perGroep[g].Clear();
            foreach (var i in _items) if (Zichtbaar(i, ik)) _perGroep[(int)i.Groep].Add(i);
            int aantal = 0;
            for (int g = 0; g < Groepen; g++) if (_perGroep[g].Count > 0) aantal++;
            // With no visible items nothing is drawn and no click-outside closing happens.
            if (aantal == 0) return;

            const float kolom = 168f, hulpKolom = 28f, rand = 14f;
            var tik = Aanraak.Tik(38);
            bool toestKet = Aanraak.Toetsenbord;
            // Op een gewoon scherm staan de groepen naast elkaar, op een smal handvlak onder elkaar.
            float breedte = Mathf.Min(kolom, (schermBreedte - 24 - hulpKolom - 6) / 2f);
            // Columns per row fit the screen width, at least 1 and never more than the groups
            // present.
            int perRij = Mathf.Clamp(Mathf.FloorToInt((schermBreedte - 24 - hulpKolom + 6) / (breedte + 6)), 1, aantal);
            // De hoogte van elke ROW is het hoogste groepje erin, niet het eindgetal maal de ene hoogste groep:
            // anders loopt elk volgende groepje twee regels op zonder dat erboven plek is.
            float breed = 28 + perRij * breedte + (perRij - 1) * 6, hoog = rand + (toestKet ? 26 : 8);
            for (int g = 0, n = 0, rijMax = 0; g < Groepen; g++)
            {
                if (_perGroep[g].Count == 0) continue;
                rijMax = Mathf.Max(rijMax, _perGroep[g].Count);
                // A row closes after perRij groups or at the last group; 8 px gap is added between
                // rows but not after the last.
                if (++n % perRij == 0 || n == aantal) { hoog += 46f + rijMax * (tik + 6) + (n == aantal ? 0 : 8); rijMax = 0; }
            }
            // Right-aligned to the button but kept 12 px inside both screen edges.
            var x = Mathf.Clamp(knop.xMax - breed, 12, schermBreedte - 12 - breed);
            var vak = new Rect(x, knop.yMax + 6, breed, hoog);   // onder de knop
            var huidige = Event.current;
            // kijken, niet nemen: een klik ernaast sluit het lijstje, maar blijft voor wat eronder ligt
            if (huidige.type == EventType.MouseDown && !vak.Contains(huidige.mousePosition) && !knop.Contains(huidige.mousePosition))
            { Open = false; return; }
            if (huidige.type == EventType.KeyDown && huidige.keyCode == KeyCode.Escape) { Open = false; huidige.Use(); return; }

            Stijl.PaneelVlak(vak, Stijl.PaneelVol);
            float gx = vak.x + rand, ry = vak.y + rand, rijHoog = 0f;
            int inRij = 0;
            for (int g = 0; g < Groepen; g++)
            {
                var items = _perGroep[g];
                if (items.Count == 0) continue;
                // Row bookkeeping here must match the height loop above or groups overflow the
                // panel.
                if (inRij == perRij) { inRij = 0; gx = vak.x + rand; ry += rijHoog + 8; rijHoog = 0; }
                inRij++;
                rijHoog = Mathf.Max(rijHoog, 46f + items.Count * (tik + 6));
                float gy = ry;
                GUI.Label(new Rect(gx + 2, gy, breedte, 18), T(GroepSleutel[g]), Stijl.KopRegel);
                GUI.Label(new Rect(gx + 2, gy + 19, breedte, 16), Stijl.Afkappen(T(UitlegSleutel[g]), Stijl.KleinRegel, breedte - 4), Stijl.KleinRegel);
                Stijl.Vlak(new Rect(gx, gy + 38, breedte, 1), Stijl.Rand);
                gy += 46;
                foreach (var it in items)
                {
                    var r = new Rect(gx, gy, breedte, tik);
                    var an = it.IsOpen();
                    var wat = Taal.T(it.Sleutel);
                    // de knop zelf is leeg; de tekst komt er ingekort als label overheen
                    if (GUI.Button(r, GUIContent.none, an ? Stijl.ChipAan : Stijl.Knop)) Kies(it);
                    // Room for the shortcut badge is taken only when the keyboard is in use and
                    // the item has a key.
                    float brBreed = r.width - 24 - (toestKet && it.ToetsTekst.Length > 0 ? 22 : 0);
                    GUI.Label(new Rect(r.x + 12, r.y + tik / 2f - 10, brBreed, 20), Stijl.Afkappen(wat, Stijl.KopRegel, brBreed), Stijl.KopRegel);
                    if (toestKet && it.ToetsTekst.Length > 0)
                    {
                        var d = new Rect(r.xMax - 28, r.y + 10, 18, 18);
                        Stijl.Vlak(d, new Color(1, 1, 1, 0.06f));
                        GUI.Label(new Rect(d.x, d.y + 1, d.width, d.height), it.ToetsTekst, Stijl.Midden);
                    }
                    // A waiting item shows the plain dot in preference to the "new" gold dot.
                    if (it.Wacht != null && it.Wacht(ik))
                        Stijl.Stip(new Vector2(r.xMax - 4, r.y + 4));
                    else if (Nieuw(it))
                        Stijl.Stip(new Vector2(r.xMax - 4, r.y + 4), Stijl.GoudLicht);
                    gy += tik + 6;
                }
                gx += breedte + 6;
            }

            if (toestKet)
                GUI.Label(new Rect(vak.x + rand, vak.yMax - 24, vak.width - 2 * rand, 18), T("toetsen"), Stijl.KleinRegel);
        }
    }
}
