using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Wat overal hetzelfde moet zijn: kleuren, vlakken en tekststijlen. Eén plek voor al het uiterlijk
    /// betekent dat een wijziging ook overal doorwerkt.
    /// 
    /// <see cref="Schaal"/> zet elke frame het coördinatenstelsel met een schaalfactor, zodat alle
    /// tekening in vaste eenheden blijft werken.
    /// </summary>
    public static class Stijl
    {
        public const float Hoogte720 = 720f;
        public const float VensterKop = 52f;

        public static readonly Color Goud      = Hex("c9a24f");
        public static readonly Color GoudLicht = Hex("e3c27a");
        public static readonly Color Wit       = Hex("f3efe6");
        public static readonly Color Grijs     = Hex("9c9488");
        public static readonly Color Rood      = Hex("c8553d");
        public static readonly Color Groen     = Hex("7fa66a");
        public static readonly Color Paneel    = new Color(0.043f, 0.039f, 0.035f, 0.92f);
        public static readonly Color PaneelVol = new Color(0.055f, 0.047f, 0.039f, 1f);
        public static readonly Color Rand      = new Color(0.79f, 0.64f, 0.31f, 0.35f);

        public static GUIStyle Titel, Kop, Tekst, Klein, Knop;
        public static GUIStyle Rechts, Chip, ChipAan, KopRechts, KleinRechts, KopRegel, KleinRegel, KnopKlein, Midden;

        public static float Basishoogte { get { return Aanraak.Hoogte; } }
        public static float Px { get { return Aanraak.Px; } }

        private static Color Hex(string h)
        {
            // Magenta marks a colour string that fails to parse.
            Color kleur;
            return ColorUtility.TryParseHtmlString("#" + h, out kleur) ? kleur : Color.magenta;
        }

        public static void Laad()
        {
            // Guard so the styles are built only once. It must first run inside OnGUI, because
            // GUI.skin is only available there.
            if (Titel != null) return;

            _wit = Texture2D.whiteTexture;

            Titel = new GUIStyle(GUI.skin.label) { fontSize = 22, fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleLeft, richText = true };
            Titel.normal.textColor = Goud;

            Kop = new GUIStyle(GUI.skin.label) { fontSize = 15, fontStyle = FontStyle.Bold, richText = true };
            Kop.normal.textColor = Wit;

            Tekst = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = true, wordWrap = true };
            Tekst.normal.textColor = Wit;

            Klein = new GUIStyle(GUI.skin.label) { fontSize = 12, richText = true, wordWrap = true };
            Klein.normal.textColor = Grijs;

            Rechts       = new GUIStyle(Tekst)      { alignment = TextAnchor.UpperRight, wordWrap = false };
            KopRegel     = new GUIStyle(Kop)        { wordWrap = false, clipping = TextClipping.Clip };
            KleinRegel   = new GUIStyle(Klein)      { wordWrap = false, clipping = TextClipping.Clip };
            KopRechts    = new GUIStyle(Kop)        { alignment = TextAnchor.UpperRight, fontSize = 18 };
            KleinRechts  = new GUIStyle(Klein)      { alignment = TextAnchor.UpperRight, wordWrap = false };
            Midden       = new GUIStyle(Klein)      { alignment = TextAnchor.MiddleCenter, wordWrap = false, fontSize = 11 };

            foreach (var labelstijl in new[] { Titel, Kop, Tekst, Klein, Rechts, KopRechts, KleinRechts, KopRegel, KleinRegel })
                labelstijl.clipping = TextClipping.Overflow;

            var knopNormaal = Knoptextuur(Hex("16130f"), new Color(Goud.r, Goud.g, Goud.b, 0.45f));
            var knopHover   = Knoptextuur(Hex("231d14"), Goud);
            var knopActief  = Knoptextuur(Hex("3a2f1a"), GoudLicht);
            var chipUit     = Knoptextuur(Hex("100e0c"), new Color(Goud.r, Goud.g, Goud.b, 0.15f));

            Knop = new GUIStyle(GUI.skin.button) { fontSize = 14, fontStyle = FontStyle.Bold, richText = true,
                border = new RectOffset(2, 2, 2, 2), padding = new RectOffset(10, 10, 4, 4) };
            Knop.normal  = new GUIStyleState { background = knopNormaal, textColor = Wit };
            Knop.hover   = new GUIStyleState { background = knopHover,   textColor = GoudLicht };
            Knop.active  = new GUIStyleState { background = knopActief,  textColor = Wit };
            // Focused and onNormal reuse the normal state, so a clicked or focused button doesn't
            // keep a different look.
            Knop.focused = Knop.normal;
            Knop.onNormal = Knop.normal;

            Chip = new GUIStyle(Knop) { fontSize = 12, fontStyle = FontStyle.Normal, padding = new RectOffset(8, 8, 3, 3) };
            KnopKlein = new GUIStyle(Knop) { fontSize = 13, padding = new RectOffset(7, 7, 4, 4) };
            Chip.normal = new GUIStyleState { background = chipUit, textColor = Grijs };
            Chip.hover  = new GUIStyleState { background = knopNormaal, textColor = Wit };
            ChipAan = new GUIStyle(Chip) { fontStyle = FontStyle.Bold };
            ChipAan.normal = new GUIStyleState { background = knopActief, textColor = GoudLicht };
            ChipAan.hover  = new GUIStyleState { background = knopActief, textColor = GoudLicht };

            // Invoervelden in dezelfde vorm als de knoppen
            var veld = GUI.skin.textField;
            veld.normal = new GUIStyleState { background = Knoptextuur(Hex("0e0c0a"), new Color(Goud.r, Goud.g, Goud.b, 0.45f)), textColor = Wit };
            veld.hover  = new GUIStyleState { background = Knoptextuur(Hex("14110d"), new Color(Goud.r, Goud.g, Goud.b, 0.7f)), textColor = Wit };
            veld.focused = new GUIStyleState { background = Knoptextuur(Hex("14110d"), Goud), textColor = Wit };
            veld.onNormal = veld.normal;
            veld.border = new RectOffset(2, 2, 2, 2);
            veld.padding = new RectOffset(10, 10, 6, 6);
            veld.fontSize = 15;
            veld.alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Zet het GUI-stelsel op zijn schaal. Dit geeft de breedte van de vensterplaats terug in die
        /// schaal, zodat een lijst die zelf breedte meet daar gewoon mee kan werken.
        /// </summary>
        public static float Schaal()
        {
            // Must run before drawing in a frame, so that all later rectangles use the scaled
            // units.
            GUI.matrix = Matrix();
            return Aanraak.Breedte;
        }

        /// <summary>De matrix met verschuiving naar de oorsprong en de schaalfactor.</summary>
        public static Matrix4x4 Matrix()
        {
            float schaal = Aanraak.Px;
            Vector2 oorsprong = Aanraak.Oorsprong;
            // Translation comes first and the scale applies around it. A point (x, y) lands at
            // origin + (x, y) * Px.
            return Matrix4x4.TRS(new Vector3(oorsprong.x, oorsprong.y, 0), Quaternion.identity,
                new Vector3(schaal, schaal, 1f));
        }

        private static Texture2D Knoptextuur(Color vlak, Color rand)
        {
            const int afmeting = 8;
            var tex = new Texture2D(afmeting, afmeting, TextureFormat.RGBA32, false);
            // Point filtering keeps the one-pixel border sharp when the style's 2-unit border
            // stretches the texture.
            tex.filterMode = FilterMode.Point;
            // DontSave keeps these runtime textures out of scene saving.
            tex.hideFlags = HideFlags.DontSave;
            for (int y = 0; y < afmeting; y++)
                for (int x = 0; x < afmeting; x++)
                    tex.SetPixel(x, y, (x == 0 || y == 0 || x == afmeting - 1 || y == afmeting - 1) ? rand : vlak);
            tex.Apply();
            return tex;
        }

        // ---------------- Vlakken ----------------

        public static void PaneelVlak(Rect r, Color? kleur = null)
        {
            Vlak(r, kleur ?? Paneel);
            Vlak(new Rect(r.x, r.y, r.width, 1), Rand);
            Vlak(new Rect(r.x, r.yMax - 1, r.width, 1), Rand);
            Vlak(new Rect(r.x, r.y, 1, r.height), Rand);
            Vlak(new Rect(r.xMax - 1, r.y, 1, r.height), Rand);
        }

        public static void Vlak(Rect r, Color kleur)
        {
            // The caller's GUI.color is restored, so tinting one rectangle never colours later
            // drawing.
            var vorige = GUI.color;
            GUI.color = kleur;
            // Falls back to the built-in white texture when Laad has not run yet.
            GUI.DrawTexture(r, _wit ? _wit : (Texture)Texture2D.whiteTexture);
            GUI.color = vorige;
        }

        private static Texture2D _wit;

        /// <summary>Staafje met een vullend deel, voor een voortgangsbalk.</summary>
        public static void Balk(Rect r, float deel, Color kleur)
        {
            Vlak(r, new Color(1f, 1f, 1f, 0.08f));
            // The fill fraction is clamped to 0..1, so out-of-range progress never draws past the
            // bar.
            Vlak(new Rect(r.x, r.y, r.width * Mathf.Clamp01(deel), r.height), kleur);
        }

        /// <summary>
        /// Kleine lijngrafiek van een verloop, opgespannen tussen de minimum- en maximumwaarde,
        /// met een stipje op het meest recente punt.
        /// </summary>
        public static void Sparkline(Rect r, float[] waarden, Color kleur)
        {
            // A line needs at least two points. Null or shorter input draws nothing.
            if (waarden == null || waarden.Length < 2) return;
            float min = float.MaxValue, max = float.MinValue;
            foreach (float waarde in waarden) { min = Mathf.Min(min, waarde); max = Mathf.Max(max, waarde); }
            // The range has a floor of 0.5. Example: values all 3 give a range of 0.5, and the
            // line lies flat on the bottom edge.
            float bereik = Mathf.Max(max - min, 0.5f); // helemaal plat mag, maar deelt niet door nul

            float Hoogte(float x)
            {
                // Maps x in 0..1 onto the array positions.
                float l = x * (waarden.Length - 1);
                // The clamp keeps punt + 1 inside the array at x = 1. Example: 5 values at x = 1
                // give l = 4, punt = 3, and lerp t = 1, which is the last value.
                int punt = Mathf.Min((int)l, waarden.Length - 2);
                float waarde = Mathf.Lerp(waarden[punt], waarden[punt + 1], l - punt);
                // Y is inverted because screen y grows downward. One unit of margin is kept at the
                // top and bottom.
                return r.yMax - 1 - (r.height - 2f) * (waarde - min) / bereik;
            }

            // Eén lijntje per eenheid breedte
            int stukken = Mathf.Max(2, Mathf.RoundToInt(r.width));
            float vorig = Hoogte(0);
            for (int i = 1; i <= stukken; i++)
            {
                float x = r.x + r.width * i / stukken;
                float hoogte = Hoogte((float)i / stukken);
                // A thin vertical strip spans from the previous height to the new one, padded 0.6
                // on each side, so steep and flat parts both show as a joined line.
                Vlak(new Rect(x - 1f, Mathf.Min(vorig, hoogte) - 0.6f, 1.2f, Mathf.Abs(hoogte - vorig) + 1.2f), kleur);
                vorig = hoogte;
            }
            Vlak(new Rect(r.xMax - 1.5f, Hoogte(1) - 1.5f, 3f, 3f), kleur); // het meest recente punt
        }

        // ---------------- Knoppen ----------------

        /// <summary>Kiesknop, aan of uit getekend.</summary>
        public static bool ChipKnop(Rect r, string tekst, bool aan)
        {
            return GUI.Button(r, tekst, aan ? ChipAan : Chip);
        }

        /// <summary>De breedte die een kiesknop minimaal nodig heeft, zodat de tekst er niet door wordt afgekapt.</summary>
        public static float ChipBreedte(string tekst)
        {
            return ChipAan.CalcSize(Inhoud(tekst)).x + 4f;
        }

        /// <summary>De breedte die een knop minimaal nodig heeft, zodat het label er niet door wordt afgekapt.</summary>
        public static float KnopBreedte(string tekst)
        {
            return Knop.CalcSize(Inhoud(tekst)).x + 8f;
        }

        // Eén frame tekenen, tientallen keren per paneel. Hergebruik voorkomt allocaties.
        private static readonly GUIContent _inhoud = new GUIContent();
        /// <summary>
        /// One shared GUIContent is reused. Its text is replaced on the next call, so callers must
        /// not keep the returned object.
        /// </summary>
        public static GUIContent Inhoud(string tekst) { _inhoud.text = tekst; return _inhoud; }

        // ---------------- Tekst ----------------

        public static float Breedte(string tekst, GUIStyle stijl) { return stijl.CalcSize(Inhoud(tekst)).x; }
        public static float Hoogte(string tekst, GUIStyle stijl, float breedte) { return stijl.CalcHeight(Inhoud(tekst), breedte); }

        private static readonly Dictionary<(string, GUIStyle, int), string> _afgekapt = new Dictionary<(string, GUIStyle, int), string>();

        /// <summary>
        /// Tekst inkorten tot hij in de gegeven breedte past, met drie puntjes aan het eind.
        /// </summary>
        /// <remarks>
        /// Markup wordt niet stukgeknipt: bij rijke tags (<c>&lt;color=#…&gt;</c>, <c>&lt;b&gt;</c>) wordt op zichtbare
        /// tekst geknipt en worden de geopende tags gesloten achter de puntjes.
        /// Uitkomsten worden bewaard, want elke frame worden dezelfde regels opnieuw afgekapt.
        /// </remarks>
        public static string Afkappen(string tekst, GUIStyle stijl, float breedte)
        {
            if (string.IsNullOrEmpty(tekst)) return tekst;

            // The width is cut to whole units, so small frame-to-frame width changes reuse the
            // same cache entry. The style is part of the key by reference, so two equal-looking
            // styles get separate entries.
            var sleutel = (tekst, stijl, (int)breedte);
            if (_afgekapt.TryGetValue(sleutel, out string gevonden)) return gevonden;

            string resultaat = tekst;
            if (tekst.IndexOf('<') >= 0)
            {
                if (stijl.CalcSize(Inhoud(tekst)).x > breedte)
                {
                    // Searches over visible characters only, so a cut never lands inside a tag.
                    int leeg = 0, vol = ZichtbaarAantal(tekst);
                    while (leeg < vol)
                    {
                        // Rounding the midpoint up makes the search move forward when leeg becomes
                        // midden. It ends on the largest visible count that still fits. Example:
                        // leeg 0 and vol 5 give midden 3.
                        int midden = (leeg + vol + 1) / 2;
                        if (stijl.CalcSize(Inhoud(KnipRijk(tekst, midden))).x <= breedte) leeg = midden; else vol = midden - 1;
                    }
                    resultaat = KnipRijk(tekst, leeg);
                }
            }
            else if (stijl.CalcSize(Inhoud(tekst)).x > breedte)
            {
                int leeg = 0, vol = tekst.Length;
                while (leeg < vol)
                {
                    int midden = (leeg + vol + 1) / 2;
                    // Trailing spaces are removed before measuring, so the measured string matches
                    // what is shown, apart from the extra trim below.
                    if (stijl.CalcSize(Inhoud(tekst.Substring(0, midden).TrimEnd() + "…")).x <= breedte) leeg = midden; else vol = midden - 1;
                }
                // Also drops a trailing comma or colon, so the ellipsis doesn't follow
                // punctuation.
                resultaat = tekst.Substring(0, leeg).TrimEnd(' ', ',', ':') + "…";
            }

            // The whole cache is dropped past 4000 entries, which keeps memory bounded when many
            // different lines or widths pass through.
            if (_afgekapt.Count > 4000) _afgekapt.Clear();
            _afgekapt[sleutel] = resultaat;
            return resultaat;
        }

        /// <summary>Hoeveel zichtbare tekens een tekst telt: tags tellen niet mee.</summary>
        private static int ZichtbaarAantal(string tekst)
        {
            int aantal = 0;
            for (int i = 0; i < tekst.Length; i++)
            {
                if (tekst[i] == '<')
                {
                    int einde = tekst.IndexOf('>', i);
                    // An unmatched '<' without a later '>' counts as visible text.
                    if (einde > 0) { i = einde; continue; } // tag telt niet mee
                }
                aantal++;
            }
            return aantal;
        }

        /// <summary>
        /// De eerste <paramref name="zichtbaar"/> tekens van een rijke regel, met puntjes en de geopende tags gesloten.
        /// </summary>
        public static string KnipRijk(string tekst, int zichtbaar)
        {
            var uitkomst = new StringBuilder(tekst.Length + 16);
            var open = new List<string>();
            int gezien = 0;

            for (int i = 0; i < tekst.Length; i++)
            {
                if (tekst[i] == '<')
                {
                    int einde = tekst.IndexOf('>', i);
                    if (einde > 0)
                    {
                        string tag = tekst.Substring(i, einde - i + 1);
                        if (tag.StartsWith("</"))
                        {
                            if (open.Count > 0) open.RemoveAt(open.Count - 1);
                            uitkomst.Append(tag);
                        }
                        else
                        {
                            // An opening tag past the visible limit stops the copy, so no empty
                            // tag pairs are left after the ellipsis. Closing tags are still copied
                            // above, so tags that are already open close in place.
                            if (gezien >= zichtbaar) break;
                            // Only the name before '=' is kept, so "<color=#c9a24f>" is later
                            // closed as "</color>".
                            string naam = tag.Substring(1, tag.Length - 2).Split('=')[0];
                            open.Add(naam);
                            uitkomst.Append(tag);
                        }
                        i = einde;
                        continue;
                    }
                }

                if (gezien >= zichtbaar) break;
                uitkomst.Append(tekst[i]);
                gezien++;
            }

            // Trailing spaces, middle dots and commas are stripped before the ellipsis. Example:
            // "a · b" cut after "a " becomes "a…".
            while (uitkomst.Length > 0 && (uitkomst[uitkomst.Length - 1] == ' ' || uitkomst[uitkomst.Length - 1] == '·' || uitkomst[uitkomst.Length - 1] == ','))
                uitkomst.Length--;
            uitkomst.Append('…');
            // Tags close in reverse order of opening, so the nesting stays valid for rich text.
            for (int i = open.Count - 1; i >= 0; i--) uitkomst.Append("</").Append(open[i]).Append('>');
            return uitkomst.ToString();
        }

        // ---------------- Vensters ----------------

        /// <summary>
        /// Alleen de plaats van een venster, zonder het vlak of de verduistering te tekenen.
        /// Met een hulptekst komt er een vraagteken bij.
        /// </summary>
        public static Rect VensterVak(float schermBreedte, float breedte, string hulp = null)
        {
            // Keeps at least 12 units of margin on each side on narrow screens.
            float b = Mathf.Min(breedte, schermBreedte - 24f);
            // Same placement as Venster: 30 units from the top, with 30 units left free at the
            // bottom.
            var vak = new Rect(Mathf.Round(schermBreedte / 2f - b / 2f), 30f, b, Basishoogte - 60f);
            if (hulp != null) Hulp.Vraagteken(Hulp.VraagVak(vak, 94f), hulp);
            return vak;
        }

        /// <summary>
        /// Het donkere vlak achter een venster over de hele schermbreedte, zonder er zelf een te tekenen.
        /// </summary>
        public static void Verduister(float schermBreedte)
        {
            Vlak(new Rect(0f, 0f, schermBreedte, Basishoogte), new Color(0.03f, 0.025f, 0.02f, 0.90f));
        }

        /// <param name="rechts">Tekst rechts op de kop, naast de knop Sluiten.</param>
        /// <param name="hulp">Tekst voor het vraagteken op de kop. Zonder tekst is hier ook geen vraagteken.</param>
        public static Rect Venster(float schermBreedte, float breedte, string titel, out bool sluiten, string rechts = null, string hulp = null)
        {
            // The dimming is drawn first so the panel and controls end up on top of it.
            Verduister(schermBreedte);

            float b = Mathf.Min(breedte, schermBreedte - 24f);
            var vak = new Rect(Mathf.Round(schermBreedte / 2f - b / 2f), 30f, b, Basishoogte - 60f);
            PaneelVlak(vak, PaneelVol);

            string knopTekst = Taal.T("sluiten");
            // The close button is at least 94 wide, and wider when the translated label needs it.
            float knopBreedte = Mathf.Max(94f, KnopBreedte(knopTekst));
            sluiten = GUI.Button(new Rect(vak.xMax - 16f - knopBreedte, vak.y + 14f, knopBreedte, 30f), knopTekst, Knop);

            // Titel en korte waarden naast elkaar op de kop.
            float rechtsRand = vak.width - 36f - knopBreedte - 16f;
            float tplaats = 0f;
            if (hulp != null)
            {
                Hulp.Vraagteken(Hulp.VraagVak(vak, knopBreedte), hulp);
                tplaats = 38f;
                rechtsRand -= tplaats;
            }

            if (!string.IsNullOrEmpty(rechts))
            {
                // The right-hand text takes at most 45% of the remaining header width, so the
                // title always keeps room.
                float rbreedte = Mathf.Min(Breedte(rechts, KopRegel) + 4f, rechtsRand * 0.45f);
                GUI.Label(new Rect(vak.xMax - 16f - knopBreedte - 16f - tplaats - rbreedte, vak.y + 19f, rbreedte, 22f),
                    Afkappen(rechts, KopRegel, rbreedte), KopRegel);
                rechtsRand -= rbreedte + 16f;
            }

            GUI.Label(new Rect(vak.x + 20f, vak.y + 12f, rechtsRand, 32f), Afkappen(titel, Titel, rechtsRand), Titel);

            // Escape sluit het venster, zolang geen invoerveld de toetsen heeft.
            var sluitGebeurtenis = Event.current;
            if (sluitGebeurtenis.type == EventType.KeyDown && sluitGebeurtenis.keyCode == KeyCode.Escape
                && GUIUtility.keyboardControl == 0)
            {
                sluiten = true;
                // Consuming the event keeps other handlers in the same frame from acting on the
                // Escape press.
                sluitGebeurtenis.Use();
            }

            return vak;
        }

        // ---------------- Tabbalk ----------------

        /// <summary>
        /// Knoppen naast elkaar die over regels doorlopen als ze geen plek hebben.
        /// <paramref name="y"/> wordt opgehoogd met de hoogte van de hele balk.
        /// </summary>
        public static int Tabs(float x, ref float y, float maxX, string[] namen, int gekozen, float hoogte = 28f)
        {
            float cx = x;
            for (int i = 0; i < namen.Length; i++)
            {
                float breedte = ChipBreedte(namen[i]) + 14f;
                // A wrap happens only when the chip isn't first on its row, so a chip wider than
                // the whole space still gets placed instead of looping to empty rows.
                if (cx + breedte > maxX && cx > x) { cx = x; y += hoogte + 4f; }
                // The chosen index changes only on a click. Otherwise the incoming value is
                // returned unchanged.
                if (ChipKnop(new Rect(cx, y, breedte, hoogte), namen[i], gekozen == i)) gekozen = i;
                cx += breedte + 6f;
            }
            // Y moves past the last row plus an 8-unit gap, even when namen is empty.
            y += hoogte + 8f;
            return gekozen;
        }

        // ---------------- Lijstonderdelen ----------------

        /// <summary>
        /// Afwisselend vlak onder een lijstregel.
        /// </summary>
        public static void RijVlak(Rect rij, int i)
        {
            // Even rows are slightly lighter than odd rows, which gives alternating stripes.
            Vlak(rij, new Color(1f, 1f, 1f, i % 2 == 0 ? 0.045f : 0.025f));
        }

        /// <summary>Kopje boven een groep onderdelen. Geeft de hoogte terug die de kop inneemt.</summary>
        public static float Sectie(Rect r, string tekst)
        {
            // The heading is upper-cased, while SectieKop shows its text as given.
            GUI.Label(new Rect(r.x, r.y, r.width, 18f), "<size=11><color=#c9a24f>" + tekst.ToUpperInvariant() + "</color></size>", KleinRegel);
            Vlak(new Rect(r.x, r.y + 18f, r.width, 1f), Rand);
            // The returned 26 is the 18-unit label, the rule below it and the spacing under it.
            return 26f;
        }

        // ---------------- Sectiekoppen en lege lijsten ----------------

        /// <summary>
        /// Kop boven een groep knoppen in een venster, met de scheidingslijn erbij.
        /// <paramref name="ry"/> wordt opgehoogd met de hoogte van de kop.
        /// </summary>
        public static void SectieKop(ref float ry, float w, string tekst)
        {
            ry += 4f;
            // The rule sits 18 units below the label top, directly under the text.
            Vlak(new Rect(10f, ry + 18f, w - 20f, 1f), Rand);
            GUI.Label(new Rect(10f, ry, w - 20f, 18f), "<size=11><color=#c9a24f>" + tekst + "</color></size>", KleinRegel);
            ry += 26f;
        }

        /// <summary>Kleine cursieve tekst onder een lege lijst, zodat dat duidelijk is.</summary>
        public static void LeegRegel(ref float ry, float w, string tekst)
        {
            string cursief = "<i><color=#9c9488>" + tekst + "</color></i>";
            // The height is measured with the markup included, since the style uses rich text.
            float hoogte = Hoogte(cursief, Klein, w - 24f);
            GUI.Label(new Rect(12f, ry, w - 24f, hoogte), cursief, Klein);
            ry += hoogte + 10f;
        }

        /// <summary>Een lege lijst in een nog leeg vak.</summary>
        public static void Leeg(Rect r, string tekst)
        {
            // The box grows to fit wrapped text, but is never smaller than the given height.
            float hoogte = Mathf.Max(r.height, Hoogte(tekst, Klein, r.width - 32f) + 24f);
            var vak = new Rect(r.x, r.y, r.width, hoogte);
            Vlak(vak, new Color(1f, 1f, 1f, 0.025f));
            GUI.Label(new Rect(vak.x + 16f, vak.y + 12f, vak.width - 32f, hoogte - 24f), "<i>" + tekst + "</i>", Klein);
        }

        /// <summary>Vierkant stipje met een donkere rand, geen letter.</summary>
        public static void Stip(Vector2 midden, Color? kleur = null)
        {
            // The dark square is one unit larger on every side, which forms the border around the
            // coloured dot.
            Vlak(new Rect(midden.x - 4f, midden.y - 4f, 8f, 8f), new Color(0f, 0f, 0f, 0.6f));
            Vlak(new Rect(midden.x - 3f, midden.y - 3f, 6f, 6f), kleur ?? Rood);
        }
    }
}
