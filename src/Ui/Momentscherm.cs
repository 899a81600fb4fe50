/*
 * Draws the centre of the scene on each GUI pass from the latest Ik snapshot: first the offer
 * panel near the bottom, then, when a moment is present, a dimmed backdrop and the moment dialog
 * on top. Teken notes when a new Ik object arrives, so the server's remaining-seconds values count
 * down from that moment. Choices and offer answers go out through the action callback as API
 * paths. Erheen, Wacht and RuimteRechts let the surrounding screen steer the offer, and AanbodVak
 * and ChipVak report where it was drawn. Timestamps kept per id drive the fade-ins and restart
 * whenever the moment or offer id changes.
 */
using System;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// <summary>Het midden in beeld: een moment dat je overkomt (altijd eerst) en een aanbod dat opduikt.</summary>
    public sealed class Momentscherm
    {
        /// <summary>
        /// The callback receives an API path, such as "/api/moment/" plus a choice id, and this
        /// class never sees a result.
        /// </summary>
        public Momentscherm(Action<string> actie) { _actie = actie; }
        readonly Action<string> _actie;

        /// <summary>
        /// Ids of the moment and offer now shown, where an empty string means none; a changed id
        /// restarts the fade-in. _eindVoor is the moment id that _momentEind belongs to.
        /// </summary>
        string _momentId = "", _aanbodId = "", _eindVoor = "";
        /// <summary>
        /// Realtime at which the current moment or offer first appeared, the base for its fade-in.
        /// </summary>
        float _momentSinds, _aanbodSinds;
        /// <summary>
        /// True while the offer is folded into a chip; each new offer id resets it to false.
        /// </summary>
        bool _aanbodKlein;
        /// <summary>
        /// Until this realtime the "refusal remembered" line is shown; pressing no sets it to now
        /// plus 5 seconds.
        /// </summary>
        float _neeTot;
        /// <summary>
        /// Smoothed deadline of the moment in realtime; zero or less means not yet set.
        /// </summary>
        float _momentEind;
        /// <summary>Ruimte aan de rechterkant die het aanbod niet bedekt.</summary>
        public float RuimteRechts = 192f;

        /// <summary>Of er nu een moment over de straat ligt.</summary>
        public bool Bedekt { get; private set; }

        /// <summary>Wordt aangeroepen als de speler naar het doel van het aanbod gaat.</summary>
        public Action<Aanbod> Erheen;
        /// <summary>Zolang dit aan staat, wordt een aanwezig aanbod niet getekend.</summary>
        public bool Wacht;
        /// <summary>Het vak waarin het aanbod nu getekend is (leeg als het er niet staat).</summary>
        public UnityEngine.Rect AanbodVak { get; private set; }
        /// <summary>Of het aanbod nu als pil is ingeklapt.</summary>
        public bool AanbodKlein => _aanbodKlein && _aanbodId.Length > 0;
        /// <summary>De pil zelf, voor wie hem wil meetellen in de knoppen eromheen.</summary>
        public UnityEngine.Rect ChipVak { get; private set; }

        /// <summary>
        /// Builds the two static styles lazily on the first draw, since they derive from Stijl
        /// styles; later calls return at the null check.
        /// </summary>
        static void Stijlen()
        {
            if (_verhaal != null) return;
            _verhaal = new GUIStyle(Stijl.Tekst) { fontSize = 17, alignment = TextAnchor.UpperCenter, wordWrap = true };
            _label = new GUIStyle(Stijl.Klein) { fontSize = 11, alignment = TextAnchor.UpperCenter, wordWrap = true };
            _label.normal.textColor = Stijl.Goud;
        }
        static GUIStyle _verhaal, _label;

        // ---------------------------------------------------------------- in scène
        public void Teken(Rect midden, Ik ik, bool bezig)
        {
            Stijlen();
            // Real time keeps fades and countdowns running when game time is scaled or paused.
            var nu = Time.realtimeSinceStartup;

            // nieuwe gegevens: de resterende seconden tellen vanaf nu
            if (ik != _laatste)
            {
                // Compared by reference, so only a new Ik object restarts the countdown base, not
                // changed fields in the same object.
                _laatste = ik;
                _ontvangen = nu;
            }

            Bedekt = ik.moment != null && ik.moment.aanwezig;

            TekenAanbod(midden, ik, bezig, nu);   // eerst, zodat het moment zichtbaar over het aanbod heen ligt
            // Without a moment the ids are cleared, so the next moment fades in again and takes
            // its deadline fresh.
            if (Bedekt) TekenMoment(midden, ik.moment, bezig, nu);
            else { _momentId = ""; _eindVoor = ""; }
        }

        Ik _laatste;
        float _ontvangen;

        // ----------------------------------------------------------------- het moment
        void TekenMoment(Rect midden, Moment m, bool bezig, float nu)
        {
            if (m.id != _momentId) { _momentId = m.id; _momentSinds = nu; }
            // a rises from 0 to 1 over half a second; at 0.25 s a is 0.5, the backdrop alpha is
            // 0.225 and the panel sits 4 pixels above its place.
            var a = Mathf.Clamp01((nu - _momentSinds) / 0.5f);

            var oud = GUI.color;
            // Dims the full width up to the base height behind the dialog, fading along with a.
            Stijl.Vlak(new Rect(0, 0, 4000, Stijl.Basishoogte), new Color(0, 0, 0, 0.45f * a));

            // The panel is at most 520 wide with a 10-pixel margin per side, and the text column
            // is inset 28 pixels on both sides.
            var breed = Mathf.Min(520f, midden.width - 20);
            var keuzeBreed = breed - 56;
            var keuzes = m.keuzes ?? Array.Empty<MomentKeuze>();

            var plek = string.IsNullOrEmpty(m.plek) ? m.tekst : m.tekst + "\n<color=#e3c27a><size=13>" + m.plek + "</size></color>";
            var verhaalHoogte = _verhaal.CalcHeight(new GUIContent(plek), keuzeBreed);
            // The height is summed before drawing so the panel can be centred: 82 plus the story
            // height for header, bar and time line, then per choice a button row with its effect
            // text, plus a bottom margin.
            var hoogte = 34f + verhaalHoogte + 18f + 30f;
            foreach (var k in keuzes) hoogte += 34f + EffectHoogte(k, keuzeBreed) + 10f;
            hoogte += 10f;

            // Centred horizontally; vertically centred but at least 10 pixels from the top, and
            // slides down 8 pixels into place as a reaches 1.
            var vak = new Rect(midden.x + (midden.width - breed) / 2f,
                               midden.y + Mathf.Max(10f, (midden.height - hoogte) / 2f) - 8f * (1 - a),
                               breed, hoogte);

            // Every draw after this inherits alpha a until the colour is restored at the end.
            GUI.color = new Color(1, 1, 1, a);
            Stijl.PaneelVlak(vak, new Color(0.055f, 0.047f, 0.039f, 0.97f));
            Stijl.Vlak(new Rect(vak.x + breed * 0.2f, vak.y, breed * 0.6f, 2f), Stijl.Goud);

            float r = vak.y + 14f;
            Hulp.Vraagteken(new Rect(vak.xMax - 42f, vak.y + 10f, 28f, 28f), Hulp.HoofdstukVan("moment"));
            GUI.Label(new Rect(vak.x + 28f, r, keuzeBreed, 16f), (m.klus ?? "").ToUpperInvariant(), _label);
            r += 22f;
            GUI.Label(new Rect(vak.x + 28f, r, keuzeBreed, verhaalHoogte), plek, _verhaal);
            r += verhaalHoogte + 14f;

            // een nieuw eindtijdstip wordt langzaam gevolgd, zodat de strook niet verspringt
            var eind = _ontvangen + m.seconden_over;
            // On first use or a new moment id the deadline jumps to the received value. Otherwise
            // a gap over one second is followed at half a second per real second, so a 10-second
            // jump takes 20 seconds; gaps within a second are ignored.
            if (_momentEind <= 0 || m.id != _eindVoor) { _eindVoor = m.id; _momentEind = eind; }
            else if (Mathf.Abs(eind - _momentEind) > 1f) _momentEind = Mathf.MoveTowards(_momentEind, eind, 0.5f * Time.unscaledDeltaTime);
            var rest = Mathf.Max(0f, _momentEind - nu);
            // The fraction is remaining over total, with the total floored at 1 so a zero total
            // cannot divide by zero.
            Stijl.Balk(new Rect(vak.x + 28f, r, keuzeBreed, 2f), rest / Mathf.Max(1f, (float)m.seconden_totaal), new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.7f));
            r += 6f;
            var sec = Mathf.CeilToInt(rest);
            // Under a minute it shows plain seconds, with a space only in Dutch; rest 42.3 rounds
            // up to 43 and reads "43 s".
            var resten = sec >= 60 ? Opmaak.Tijd(sec) : Taal.Huidig == "nl" ? $"{sec} s" : $"{sec}s";
            // Without an alternative the line uses the full time format and the default outcome;
            // with one it uses the short form and m.anders.
            GUI.Label(new Rect(vak.x + 28f, r, keuzeBreed, 18f),
                string.IsNullOrEmpty(m.anders) ? Taal.T("moment_tijd", Opmaak.Tijd(sec), m.standaard) : Taal.T("moment_tijd_anders", resten, m.anders), _label);
            r += 26f;

            foreach (var k in keuzes)
            {
                // A choice stays disabled while a request is busy, when it is not allowed, or
                // until the fade-in completes.
                GUI.enabled = !bezig && k.kan && a >= 1f;
                if (GUI.Button(new Rect(vak.x + 28f, r, keuzeBreed, 32f), k.tekst, Stijl.KnopKlein))
                    _actie("/api/moment/" + k.id);
                GUI.enabled = true;
                r += 36f;

                var eh = EffectHoogte(k, keuzeBreed);
                GUI.Label(new Rect(vak.x + 32f, r, keuzeBreed - 8f, eh), EffectTekst(k), Stijl.Klein);
                r += eh + 10f;
            }

            GUI.color = oud;
        }

        static string EffectTekst(MomentKeuze k)
        {
            // een keuze die je niet kunt kopen, zegt ook waarom — anders zie je gewoon twee vervelende knoppen
            return k.kan || string.IsNullOrEmpty(k.reden) ? k.effect : k.effect + "\n<color=#c8553d>" + k.reden + "</color>";
        }

        /// <summary>
        /// Must measure the same text and width as the label in TekenMoment, keuzeBreed minus 8, or
        /// the summed height drifts.
        /// </summary>
        static float EffectHoogte(MomentKeuze k, float breedte)
            => Stijl.Klein.CalcHeight(new GUIContent(EffectTekst(k)), breedte - 8f);

        // ----------------------------------------------------------------- het aanbod
        void TekenAanbod(Rect midden, Ik ik, bool bezig, float nu)
        {
            var a = ik.aanbod;
            // Cleared each pass, so callers get an empty rect whenever the offer is not drawn,
            // including when Wacht hides it.
            AanbodVak = Rect.zero;
            ChipVak = Rect.zero;
            if (Wacht && a != null && a.aanwezig) return;
            var links = midden.x;
            var rechts = midden.xMax - RuimteRechts;
            // Keeps RuimteRechts free on the right unless under 300 pixels would remain; a
            // 480-wide centre minus 192 leaves 288, so the edge moves to 8 pixels from the right
            // and the width becomes 400.
            if (rechts - links < 300) rechts = midden.xMax - 8f;   // het venster is te klein om netjes in te kruipen

            var breedte = Mathf.Min(400f, rechts - links);
            var x = rechts - breedte;
            var basis = Stijl.Basishoogte - 112f;       // een vaste afstand van de onderkant

            if (a == null || !a.aanwezig)
            {
                _aanbodId = "";
                if (nu < _neeTot)
                    GUI.Label(new Rect(x, basis - 20f, breedte, 18f), "<i>" + Taal.T("aanbod_nee_onthouden") + "</i>", Stijl.KleinRechts);
                return;
            }

            // A new offer restarts its fade and always opens unfolded.
            if (a.id != _aanbodId) { _aanbodId = a.id; _aanbodSinds = nu; _aanbodKlein = false; }

            if (_aanbodKlein)
            {
                var tekst = Taal.T("aanbod_chip", a.van);
                var w = Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 12f;
                // The chip is right-aligned 30 pixels above the base line; clicking it unfolds the
                // panel.
                ChipVak = new Rect(rechts - w, basis - 30f, w, 28f);
                if (GUI.Button(ChipVak, tekst, Stijl.KnopKlein)) _aanbodKlein = false;
                return;
            }

            // The offer fades in over 0.8 seconds, slower than the moment.
            var a0 = Mathf.Clamp01((nu - _aanbodSinds) / 0.8f);
            var breet = breedte - 32;
            var verhaal = "<i>“" + a.tekst + "”</i>";
            var vh = Stijl.Tekst.CalcHeight(new GUIContent(verhaal), breet);
            var regels = (string.IsNullOrEmpty(a.plek) ? "" : "<color=#e3c27a>" + a.plek + "</color>\n")
                       + Taal.T("aanbod_info", a.klus, a.kans, Opmaak.Geld(a.buit));
            if (!a.kan && !string.IsNullOrEmpty(a.reden)) regels += "\n<color=#c8553d>" + a.reden + "</color>";
            var rh = Stijl.Klein.CalcHeight(new GUIContent(regels), breet);

            var h = 30f + vh + 6f + rh + 46f;
            var vak = new Rect(x, basis - h, breedte, h);
            AanbodVak = vak;
            var oud = GUI.color;
            GUI.color = new Color(1, 1, 1, a0);
            Stijl.PaneelVlak(vak, new Color(0.055f, 0.047f, 0.039f, 0.95f));
            Stijl.Vlak(new Rect(vak.x, vak.y, 2, vak.height), Stijl.Goud);

            float r = vak.y + 8f;
            GUI.Label(new Rect(vak.x + 16f, r, breet - 60, 18f), "<color=#c9a24f>" + a.van + "</color>", Stijl.Klein);
            // Remaining seconds are seconds_over minus the time since the Ik arrived, truncated
            // and clamped at zero.
            GUI.Label(new Rect(vak.xMax - 76f, r, 60f, 18f), Opmaak.Tijd(Mathf.Max(0, (int)(a.seconden_over - (nu - _ontvangen)))), Stijl.KleinRechts);
            r += 22f;
            GUI.Label(new Rect(vak.x + 16f, r, breet, vh), verhaal, Stijl.Tekst);
            r += vh + 6f;
            GUI.Label(new Rect(vak.x + 16f, r, breet, rh), regels, Stijl.Klein);
            r += rh + 8f;

            // Only with an existing target and a handler does yes mean going there: it calls
            // Erheen and folds to a chip instead of accepting on the server.
            var mogErheen = a.doel != null && a.doel.Bestaat && Erheen != null;
            var ja = Taal.T(mogErheen ? "aanbod_erheen" : "aanbod_ja");
            var nee = Taal.T("aanbod_nee");
            var later = Taal.T("aanbod_later");
            var wja = Stijl.KnopKlein.CalcSize(new GUIContent(ja)).x + 14f;
            var wnee = Stijl.KnopKlein.CalcSize(new GUIContent(nee)).x + 14f;
            var wlater = Stijl.KnopKlein.CalcSize(new GUIContent(later)).x + 14f;

            GUI.enabled = !bezig && a.kan && a0 >= 1f;
            if (GUI.Button(new Rect(vak.x + 16f, r, wja, 30f), ja, Stijl.KnopKlein))
            {
                if (mogErheen) { Erheen(a); _aanbodKlein = true; }
                else _actie("/api/aanbod/aannemen");
            }
            // Refusing does not need a.kan, only an idle state and a finished fade.
            GUI.enabled = !bezig && a0 >= 1f;
            if (GUI.Button(new Rect(vak.x + 16f + wja + 6f, r, wnee, 30f), nee, Stijl.KnopKlein))
            {
                _actie("/api/aanbod/weigeren");
                _neeTot = nu + 5f;
            }
            GUI.enabled = true;
            // Later only folds the panel locally and sends no request, and it stays enabled even
            // while busy.
            if (GUI.Button(new Rect(vak.xMax - 16f - wlater, r, wlater, 30f), later, Stijl.Chip)) _aanbodKlein = true;
            GUI.color = oud;
        }
    }
}
