using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Een keuzelijst die over de rest van het scherm uitklapt, zonder de opbouw
    /// eronder te verschuiven.
    /// </summary>
    public sealed class Keuzelijst
    {
        /// <summary>
        /// Toggled by Knop; Lijst closes it on an outside click, on Escape or after a choice.
        /// </summary>
        public bool Open;

        private Rect _knopAbs;
        private Vector2 _scroll;
        private string _zoek = "";
        private int _zoekId;

        /// <summary>
        /// Tekent de knop en onthoudt zijn plek in schermcoördinaten
        /// (<paramref name="verschuiving"/> is de offset van de omringende GUI-container);
        /// een klik klapt de lijst open of dicht.
        /// </summary>
        public void Knop(Rect r, string label, Vector2 verschuiving = default)
        {
            // Stored in screen coordinates because Lijst is drawn outside the container, so it
            // cannot rely on r.
            _knopAbs = new Rect(r.position + verschuiving, r.size);
            // Every toggle clears the search, the scroll position and the focus counter, so a
            // reopened list starts fresh.
            if (GUI.Button(r, Stijl.Afkappen(label, Stijl.Chip, r.width - 26f) + "  ▾", Stijl.Chip))
            { Open = !Open; _zoekId = 0; _zoek = ""; _scroll = Vector2.zero; }
        }

        /// <summary>
        /// Verbergt invoer voor de opbouw als de lijst open is, zodat de knoppen
        /// erachter het klikken of slepen niet ook nog vinden. Geeft het oorspronkelijke
        /// eventtype terug voor <see cref="Herstel"/>.
        /// </summary>
        public EventType Blok()
        {
            var e = Event.current;
            EventType t = e.type;
            // Input is marked Ignore so controls drawn beneath skip it. It must be paired with
            // Herstel before Lijst, or the list itself never sees the click.
            if (Open && IsInvoer(t)) e.type = EventType.Ignore;
            return t;
        }

        /// <summary>Zet het door <see cref="Blok"/> verborgen eventtype terug.</summary>
        public static void Herstel(EventType t)
        {
            // Restores only if the event is still Ignore, leaving events that something else
            // changed in the meantime alone.
            if (Event.current.type == EventType.Ignore && IsInvoer(t))
                Event.current.type = t;
        }

        /// <summary>
        /// Tekent de uitgeklapte lijst en geeft de index van de gekozen naam terug,
        /// of -1 als er niets gekozen is.
        /// </summary>
        public int Lijst(IReadOnlyList<string> namen, int gekozen, bool zoeken = false,
                         float breedte = 0f)
        {
            // A closed list or a null list draws nothing and reports no choice.
            if (!Open || namen == null) return -1;
            var knop = _knopAbs;

            float rijh = Aanraak.Tik(26f);
            float koph = zoeken ? Aanraak.Tik(28f) + 6f : 0f;

            // Alleen de namen die de zoektekst bevatten.
            var zichtbaar = new List<int>();
            for (int i = 0; i < namen.Count; i++)
                if (string.IsNullOrEmpty(_zoek)
                    || namen[i].IndexOf(_zoek, StringComparison.OrdinalIgnoreCase) >= 0)
                    zichtbaar.Add(i);

            float minBreedte = Mathf.Max(knop.width, breedte);
            float onder = Stijl.Basishoogte - knop.yMax - 12f;
            float boven = knop.y - 12f;
            float ideaalh = koph + zichtbaar.Count * rijh + 8f;
            // Opens upward only when the list does not fit below and there is more room above.
            bool omhoog = ideaalh > onder && boven > onder;
            // Always at least three rows high, even when the free space is smaller.
            float lijsth = Mathf.Min(ideaalh, Mathf.Max(rijh * 3f + koph + 8f, omhoog ? boven : onder));
            // Right-aligned with the button, and clamped to stay at least 4 from either screen
            // edge.
            float breed = Mathf.Clamp(knop.xMax - minBreedte, 4f,
                                      Aanraak.Breedte - minBreedte - 4f);
            var lijsa = new Rect(breed, omhoog ? knop.y - 4f - lijsth : knop.yMax + 4f,
                                 minBreedte, lijsth);

            // Klik buiten de lijst sluit haar; een klik op de knop zelf blijft voor de knop.
            var ev = Event.current;
            if (ev.type == EventType.MouseDown && !lijsa.Contains(ev.mousePosition))
            {
                Open = false;
                // A click on the button itself is left unused so the button still receives it.
                if (!knop.Contains(ev.mousePosition)) ev.Use();
                return -1;
            }
            if (ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape)
            { Open = false; ev.Use(); return -1; }

            Stijl.PaneelVlak(lijsa, Stijl.PaneelVol);
            Stijl.Vlak(new Rect(lijsa.x, lijsa.y, lijsa.width, 1f), Stijl.Rand);

            float rijtop = lijsa.y + 4f;
            if (zoeken)
            {
                GUI.SetNextControlName("keuzelijst_zoek");
                _zoek = GUI.TextField(new Rect(lijsa.x + 4f, rijtop, lijsa.width - 8f,
                                               Aanraak.Tik(28f)), _zoek ?? "", 30);
                if (string.IsNullOrEmpty(_zoek))
                    GUI.Label(new Rect(lijsa.x + 12f, rijtop + 4f, lijsa.width - 20f, 20f),
                              "<color=#6b6f75>" + Taal.T("zoeken") + "</color>", Stijl.KleinRegel);
                // Focus is grabbed only on the first draw after opening, so the player can click
                // elsewhere afterwards.
                if (_zoekId++ == 0) GUI.FocusControl("keuzelijst_zoek");
                rijtop += koph;
            }

            var uitsnede = new Rect(lijsa.x + 4f, rijtop, lijsa.width - 8f,
                                    lijsa.yMax - rijtop - 4f);
            // 18 is reserved for the vertical scrollbar, but only when the rows overflow the
            // visible area.
            var inhoud = new Rect(0f, 0f, uitsnede.width - (zichtbaar.Count * rijh > uitsnede.height ? 18 : 0),
                                  zichtbaar.Count * rijh);
            _scroll = GUI.BeginScrollView(uitsnede, _scroll, inhoud);
            int klik = -1;
            // Only rows inside the scrolled view are drawn, plus one extra row for a partly
            // visible last row.
            int eerste = Mathf.Max(0, (int)(_scroll.y / rijh));
            int laatste = Mathf.Min(zichtbaar.Count - 1, (int)((_scroll.y + uitsnede.height) / rijh) + 1);
            for (int vol = eerste; vol <= laatste; vol++)
            {
                int i = zichtbaar[vol];
                if (Stijl.ChipKnop(new Rect(0f, vol * rijh, inhoud.width, rijh - 2f), namen[i],
                                   i == gekozen)) klik = i;
            }
            GUI.EndScrollView();

            // Scrollen boven de lijst niet doorgeven aan wat eronder ligt.
            if (ev.type == EventType.ScrollWheel && lijsa.Contains(ev.mousePosition))
                ev.Use();

            // Choosing a name closes the list and resets the focus counter for the next opening.
            if (klik >= 0) { Open = false; _zoekId = 0; }
            return klik;
        }

        private static bool IsInvoer(EventType t)
        {
            return t == EventType.MouseDown || t == EventType.MouseUp || t == EventType.MouseDrag
                || t == EventType.ScrollWheel || t == EventType.KeyDown || t == EventType.KeyUp
                || t == EventType.ContextClick;
        }
    }
}
