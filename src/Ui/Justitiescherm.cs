/*
 * Shows a justice card in the middle of the screen while the server reports an active case. When
 * the case has ended, it shows a verdict card until that verdict is acknowledged. Teken runs on
 * every GUI pass with the latest player state. It restarts the fade-in, the scroll position and
 * the set-aside flag whenever the case number or phase changes, and it counts the remaining time
 * from when that state object arrived. TekenZaak draws the card inside a scroll view, and Hoogte
 * computes the scroll view's content height with the same steps. A pressed choice sends its path
 * through the action callback.
 */
#nullable enable
using System;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Justitie: een kaart midden in beeld zolang er een zaak loopt.
    ///
    /// <para>Drie fases in dezelfde vorm: <c>verhoor</c>, <c>zitting</c> en <c>cel</c>. De keuzes en de tekst komen
    /// van de server; een gekozen keuze gaat als actie terug naar de server.</para>
    /// </summary>
    public sealed class Justitiescherm
    {
        /// <summary>
        /// Receives "/api/justitie/" followed by the chosen choice's path.
        /// </summary>
        private readonly Action<string> _actie;
        /// <summary>
        /// Time when the current "nr:fase" key was first drawn. It drives the 0.5 s fade-in, and
        /// buttons stay disabled until that fade-in ends.
        /// </summary>
        private float _sinds;

        /// <summary>De zitting is niet weg; alleen weggelegd voor even.</summary>
        private bool _weg;

        /// <summary>
        /// Verdict number already acknowledged. The verdict card appears only while the server's
        /// uitspraak_nr is non-zero and differs from this value.
        /// </summary>
        private int _gezienUitspraak;
        private Vector2 _scroll;
        /// <summary>
        /// The last player state, kept so a newly arrived object can be told apart by reference.
        /// Its arrival time is the zero point for the countdown.
        /// </summary>
        private Ik? _laatste;
        private float _ontvangen;

        // Nachtstijlen (<see cref="Stijl"/>).
        private static GUIStyle? _verhaal, _label, _kop, _knop, _groep;

        /// <summary>
        /// Reset to false at the start of every Teken. It is set only when the full card or the
        /// verdict card is drawn, not the small chip.
        /// </summary>
        public bool Bedekt { get; private set; }

        /// <summary>
        /// The styles are built once, lazily, on the first draw. They are static, so every instance
        /// shares them.
        /// </summary>
        static void Stijlen()
        {
            if (_verhaal != null) return;
            _verhaal = new GUIStyle(Stijl.Tekst)
                { fontSize = 15, fontStyle = FontStyle.Italic, alignment = TextAnchor.UpperLeft, wordWrap = true };
            _label = new GUIStyle(Stijl.Klein)
                { fontSize = 11, alignment = TextAnchor.UpperCenter, wordWrap = true };
            _label.normal.textColor = Stijl.Goud;
            _kop = new GUIStyle(_label)
                { fontSize = 12, alignment = TextAnchor.MiddleLeft };
            _groep = new GUIStyle(Stijl.Klein)
                { fontSize = 11, wordWrap = true };
            _groep.normal.textColor = Stijl.Goud;
            _knop = new GUIStyle(Stijl.KnopKlein)
                { wordWrap = true, alignment = TextAnchor.MiddleLeft };
        }

        public Justitiescherm(Action<string> actie) => _actie = actie;

        private const float IcoonMaat = 40f;

        /// <summary>
        /// The choice path under the mouse at the last repaint; it picks the cell header image on
        /// the next pass. _sleutel holds the "nr:fase" key of the case last shown.
        /// </summary>
        private string? _wijst;
        private string _sleutel = "";

        public void Teken(Rect midden, Ik ik, bool bezig)
        {
            Stijlen();
            Bedekt = false;
            var nu = Time.realtimeSinceStartup;
            // A new state object restarts the countdown base, even when its values are unchanged.
            if (!ReferenceEquals(ik, _laatste)) { _laatste = ik; _ontvangen = nu; }
            var j = ik.justitie;
            if (j is null) return;
            if (!j.actief)
            {
                // Clearing the key means the same case and phase counts as new if it becomes
                // active again.
                _sleutel = "";
                if (j.uitspraak_nr != 0 && j.uitspraak_nr != _gezienUitspraak && !string.IsNullOrEmpty(j.uitspraak))
                    TekenUitspraak(midden, j, nu);
                return;
            }
            // A change to either number or phase, for example "7:verhoor" becoming "7:zitting",
            // restarts the fade-in and scroll and brings a set-aside card back.
            var sleutel = j.nr + ":" + j.fase;
            if (sleutel != _sleutel) { _sleutel = sleutel; _sinds = nu; _weg = false; _scroll = Vector2.zero; }
            // During the cel phase the current verdict counts as seen, so after release the
            // verdict card appears only for a newer verdict number.
            if (j.fase == "cel") _gezienUitspraak = j.uitspraak_nr;
            if (_weg)
            {
                // While set aside, only a chip with the remaining time is drawn. It sits centred
                // at the top and is 14 px wider than its text; clicking it reopens the card.
                var l = Taal.T("justitie_chip") + "   " + Opmaak.Tijd(Over(j, nu));
                var b = Stijl.KnopKlein.CalcSize(new GUIContent(l)).x + 14f;
                if (GUI.Button(new Rect(midden.x + (midden.width - b) / 2f, midden.y + 4f, b, 28f), l, Stijl.KnopKlein))
                    _weg = false;
                return;
            }
            Bedekt = true;
            TekenZaak(midden, j, bezig, nu);
        }

        /// <summary>
        /// For example, seconden_over 120 with 30.5 s elapsed since arrival gives (int)89.5 = 89.
        /// The result never goes below 0.
        /// </summary>
        int Over(Justitie j, float nu) => Mathf.Max(0, (int)(j.seconden_over - (nu - _ontvangen)));

        void TekenZaak(Rect midden, Justitie j, bool bezig, float nu)
        {
            // Rises from 0 to 1 over half a second; 0.25 s gives 0.5. It fades the dimming and the
            // card in and slides the card down from 8 px above its resting place.
            var naInvoer = Mathf.Clamp01((nu - _sinds) / 0.5f);
            var kleur = GUI.color;
            Stijl.Vlak(new Rect(0, 0, 4000, Stijl.Basishoogte), new Color(0, 0, 0, 0.5f * naInvoer));
            // The card is at most 560 wide, with 28 px margins on each side. Its height is capped
            // at the available height minus 10, and anything beyond that scrolls.
            var breed = Mathf.Min(560f, midden.width - 20f);
            var binnen = breed - 56f;
            var volledig = Hoogte(j, binnen);
            var hoog = Mathf.Min(volledig + 2f, midden.height - 10f);
            var kaart = new Rect(midden.x + (midden.width - breed) / 2f,
                midden.y + Mathf.Max(5f, (midden.height - hoog) / 2f) - 8f * (1f - naInvoer), breed, hoog);
            GUI.color = new Color(1, 1, 1, naInvoer);
            Stijl.PaneelVlak(kaart, new Color(0.055f, 0.047f, 0.039f, 0.97f));
            Stijl.Vlak(new Rect(kaart.x + breed * 0.2f, kaart.y, breed * 0.6f, 2f), Stijl.Goud);
            Hulp.Vraagteken(new Rect(kaart.xMax - 42f, kaart.y + 12f, 28f, 28f), Hulp.HoofdstukVan("justitie"));
            // When the content does not fit, 16 px is reserved for the vertical scrollbar. Both
            // the content rect and the drawing width shrink by that amount.
            var volledigeBreedte = volledig + 2f <= hoog;
            var grens = new Rect(0, 0, breed - (volledigeBreedte ? 0 : 16), volledig);
            _scroll = Aanraak.BeginScrollView(new Rect(kaart.x, kaart.y + 1f, breed, hoog - 2f),
                _scroll, grens, false, !volledigeBreedte);
            // Kopbeeld bovenaan; anders een icoon met de kop ernaast.
            var x = 28f;
            var y = 14f;
            var w = binnen - (volledigeBreedte ? 0 : 16);
            var kopBeeld = KopbeeldHoogte(j) > 0 ? BeeldBank.Nacht(Kopbeeld(j)) : null;
            if (kopBeeld != null)
            {
                BeeldBank.Sfeerbeeld(new Rect(x, y, w, KopbeeldHoogte(j)), kopBeeld, j.kop);
                y += KopbeeldHoogte(j) + 12f;
            }
            else
            {
                BeeldBank.TekenOfLetter(new Rect(x, y, IcoonMaat, IcoonMaat),
                    BeeldBank.Icoon(FaseBeeld(j.fase)), j.kop, false);
                GUI.Label(new Rect(x + IcoonMaat + 12f, y, w - IcoonMaat - 12f, IcoonMaat),
                    (j.kop ?? "").ToUpperInvariant(), _kop!);
                y += 50f;
            }
            var htVerhaal = _verhaal!.CalcHeight(new GUIContent(j.tekst), w);
            GUI.Label(new Rect(x, y, w, htVerhaal), j.tekst, _verhaal);
            y += htVerhaal + 12f;
            var over = Over(j, nu);
            // The bar shows the fraction of time left, for example 45 / 90 = 0.5. The divisor is
            // at least 1, so a zero total does not divide by zero.
            Stijl.Balk(new Rect(x, y, w, 2f), over / Mathf.Max(1f, j.seconden_totaal),
                new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.7f));
            y += 6f;
            // The cel phase, or a case with no standaard text, shows only the remaining time.
            // Otherwise the standaard outcome is named as well.
            var tijd = j.fase == "cel" || string.IsNullOrEmpty(j.standaard)
                ? Taal.T("justitie_cel_tijd", Opmaak.Tijd(over))
                : Taal.T("justitie_tijd", Opmaak.Tijd(over), j.standaard);
            GUI.Label(new Rect(x, y, w, 18f), tijd, _label);
            y += 26f;
            foreach (var regel in Regels(j))
            {
                var h = Stijl.Klein.CalcHeight(new GUIContent(regel), w);
                GUI.Label(new Rect(x, y, w, h), regel, Stijl.Klein);
                y += h + 3f;
            }
            y += 8f;
            string? huidige = null;
            string? onderDeMuis = null;
            // A group heading is drawn each time groep differs from the previous choice.
            // Non-adjacent choices of one group therefore get the heading twice, and leading
            // choices with a null groep get none.
            foreach (var k in j.keuzes ?? Array.Empty<JustitieKeuze>())
            {
                if (k.groep != huidige)
                {
                    huidige = k.groep;
                    var titel = Taal.T("justitie_groep_" + huidige);
                    var ht = _groep!.CalcHeight(new GUIContent(titel), w);
                    GUI.Label(new Rect(x, y, w, ht), titel, _groep);
                    y += ht + 4f;
                }
                var kh = KnopHoogte(k, w);
                // A choice is clickable only when no request is busy, the server allows it, the
                // fade-in has finished and it has a path.
                GUI.enabled = !bezig && k.kan && naInvoer >= 1f && !string.IsNullOrEmpty(k.pad);
                var knoprect = new Rect(x, y, w, kh);
                // Hover is recorded on repaint only. It is copied to _wijst after the scroll view
                // closes, so the header image changes one pass later.
                if (Event.current.type == EventType.Repaint && knoprect.Contains(Event.current.mousePosition))
                    onderDeMuis = k.pad;
                if (GUI.Button(knoprect, k.tekst, _knop!)) _actie("/api/justitie/" + k.pad);
                GUI.enabled = true;
                y += kh + 3f;
                var hE = Stijl.Klein!.CalcHeight(new GUIContent(Effect(k)), w - 8f);
                GUI.Label(new Rect(x + 4f, y, w - 8f, hE), Effect(k), Stijl.Klein);
                y += hE + 9f;
            }
            var later = Taal.T("justitie_later");
            var breedte = Stijl.Chip.CalcSize(new GUIContent(later)).x + 14f;
            // Only sets the card aside; the case keeps running on the server.
            if (GUI.Button(new Rect(x + w - breedte, y + 2f, breedte, 26f), later, Stijl.Chip)) _weg = true;
            GUI.EndScrollView();
            if (Event.current.type == EventType.Repaint) _wijst = onderDeMuis;
            GUI.color = kleur;
        }

        /// <summary>
        /// Uses the phase's default image without hover, so the card height stays the same while
        /// the mouse moves between choices. It returns 0 when Aanraak.Vol is set or no image
        /// exists.
        /// </summary>
        static float KopbeeldHoogte(Justitie j) =>
            !Aanraak.Vol && BeeldBank.Nacht(Kopbeeld(j, null)) != null ? 120f : 0f;
        string? Kopbeeld(Justitie j) => Kopbeeld(j, _wijst);

        /// <summary>
        /// In the cel phase, hovering the breakout or good-behaviour choice swaps in a matching
        /// header image.
        /// </summary>
        static string? Kopbeeld(Justitie j, string? wijst) => j.fase switch
        {
            "verhoor" => "justitie-verhoor",
            "zitting" => "justitie-rechtszaal",
            "cel" => wijst == "cel/uitbraak" ? "justitie-uitbraak"
                : wijst == "cel/goed_gedrag" ? "justitie-binnenplaats" : "justitie-cel",
            _ => null,
        };

        static string? FaseBeeld(string fase) => fase switch
        {
            "verhoor" => "verhoor",
            "zitting" => "rechtszaal",
            "cel" => "cel",
            _ => null,
        };

        /// <summary>
        /// When rat is set, a red-coloured line is appended as a new array, so the server's array
        /// is not changed.
        /// </summary>
        static string[] Regels(Justitie j)
        {
            var regels = j.regels ?? Array.Empty<string>();
            // Een extra, gekleurde regel onderaan.
            if (!j.rat) return regels;
            var uit = new string[regels.Length + 1];
            regels.CopyTo(uit, 0);
            uit[regels.Length] = "<color=#c8553d>" + Taal.T("justitie_rat") + "</color>";
            return uit;
        }

        /// <summary>Het gevolg eronder; bij een niet-bruikbare keuze ook de reden.</summary>
        static string Effect(JustitieKeuze k)
        {
            // The red reason line is added only for a choice that cannot be used and has a
            // non-empty reason.
            if (k.kan || string.IsNullOrEmpty(k.reden)) return k.effect;
            return k.effect + "\n<color=#c8553d>" + k.reden + "</color>";
        }

        // Een vaste hoogte is te krap voor een knop met twee regels tekst.
        static float KnopHoogte(JustitieKeuze k, float breedte) =>
            Mathf.Max(30f, _knop!.CalcHeight(new GUIContent(k.tekst), breedte) + 6f);

        /// <summary>
        /// Must mirror TekenZaak step by step, or the scroll area gets cut off or leaves empty
        /// space. It always measures at the narrower scrollbar width, so wrapped text never comes
        /// out shorter than drawn. The final 2 + 26 + 14 covers the later-button offset, its height
        /// and the bottom margin.
        /// </summary>
        float Hoogte(Justitie j, float binnen)
        {
            var w = binnen - 16f;
            var beeld = KopbeeldHoogte(j) > 0 ? KopbeeldHoogte(j) + 12f : 50f;
            var h = 14 + beeld + _verhaal!.CalcHeight(new GUIContent(j.tekst), w) + 12f + 6f + 26f;
            foreach (var r in Regels(j)) h += Stijl.Klein!.CalcHeight(new GUIContent(r), w) + 3f;
            h += 8f;
            string? huidige = null;
            foreach (var k in j.keuzes ?? Array.Empty<JustitieKeuze>())
            {
                if (k.groep != huidige)
                {
                    huidige = k.groep;
                    h += _groep!.CalcHeight(new GUIContent(Taal.T("justitie_groep_" + huidige)), w) + 4f;
                }
                h += KnopHoogte(k, w) + 3f +
                    Stijl.Klein!.CalcHeight(new GUIContent(Effect(k)), w - 8f) + 9f;
            }
            return h + 2f + 26f + 14f;
        }

        /// <summary>
        /// The card height is 64 for margin and icon row, plus the verdict text, 14 spacing, the
        /// 30-high button and 14 margin. Pressing verder stores uitspraak_nr, so the next pass
        /// skips this card.
        /// </summary>
        void TekenUitspraak(Rect midden, Justitie j, float nu)
        {
            var breed = Mathf.Min(440f, midden.width - 20f);
            var binnen = breed - 48f;
            var ht = _verhaal!.CalcHeight(new GUIContent(j.uitspraak), binnen);
            var kaart = new Rect(midden.x + (midden.width - breed) / 2f,
                midden.y + Mathf.Max(10f, (midden.height - (64 + ht + 14 + 30 + 14)) / 2f), breed, 64 + ht + 14 + 30 + 14);
            Bedekt = true;
            Stijl.PaneelVlak(kaart, new Color(0.055f, 0.047f, 0.039f, 0.97f));
            Stijl.Vlak(new Rect(kaart.x + breed * 0.2f, kaart.y, breed * 0.6f, 2f), Stijl.Goud);
            var y = kaart.y + 14f;
            BeeldBank.TekenOfLetter(new Rect(kaart.x + 24f, y, IcoonMaat, IcoonMaat),
                BeeldBank.Icoon("rechtszaal"), Taal.T("justitie_uitspraak"), false);
            GUI.Label(new Rect(kaart.x + 24f + IcoonMaat + 12f, y, binnen - IcoonMaat - 12f, IcoonMaat),
                Taal.T("justitie_uitspraak"), _kop!);
            y += 50f;
            GUI.Label(new Rect(kaart.x + 24f, y, binnen, ht), j.uitspraak, _verhaal!);
            y += ht + 14f;
            var w = Stijl.KnopKlein.CalcSize(new GUIContent(Taal.T("justitie_verder"))).x + 18f;
            if (GUI.Button(new Rect(kaart.x + (breed - w) / 2f, y, w, 30f),
                Taal.T("justitie_verder"), Stijl.KnopKlein))
                _gezienUitspraak = j.uitspraak_nr;
        }
    }
}
