using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Het prikbord: werk dat je zelf niet doet hang je op, met de beloning als
    /// borg bij de server; werk van een ander neem je aan.
    /// </summary>
    public sealed class Prikbordscherm
    {
        /// Open schermen halen zichzelf elke vijftien seconden opnieuw op — anderen nemen ook aan.
        private const float Verversen = 15f;

        private readonly Api _api;
        private readonly Func<IEnumerator, Coroutine> _start;
        public bool Open { get; private set; }
        public Action Vernieuwen;

        /// <summary>0 = het bord, 1 = wat je ophing, 2 = wat je aannam, 3 = ophangen.</summary>
        public int Tab;

        /// <summary>
        /// Static so the navigation's dot can read it without the screen; the last answer of any
        /// instance replaces it.
        /// </summary>
        private static Antwoord _laatste;
        private Antwoord _data;
        private string _melding = "";
        private bool _bezig;
        private Vector2 _scroll;
        private float _opgehaald = -100f, _inhoudHoogte = 600f;

        // Het briefje dat je ophangt.
        private string _soort = "klus";
        private string _tekst = "";
        private string _borg = "";
        private string _land = "";
        private readonly Keuzelijst _landLijst = new Keuzelijst();

        public Prikbordscherm(Api api, Func<IEnumerator, Coroutine> start)
        { _api = api; _start = start; }

        /// <summary>Werk dat je aannam en nu kunt afronden.</summary>
        public static bool Wacht => _laatste?.aangenomen != null && _laatste.aangenomen.Any(b => b.kan);

        public void Wissel() { Open = !Open; if (Open) { _melding = ""; Laad(); } }
        public void Sluit() => Open = false;

        /// <summary>
        /// Voor de fotorondgang: het formulier op een lading, met de landenlijst opengeklapt.
        /// False when the form is not on screen or there are no countries to show.
        /// </summary>
        public bool TourLading()
        {
            if (!Open || Tab != 3 || (_data?.landen?.Length ?? 0) == 0) return false;
            _soort = "lading";
            _landLijst.Open = true;
            return true;
        }

        private void Laad()
        {
            // Stamped when the request goes out, so a slow answer does not start one every frame.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Antwoord>("/api/prikbord", a => { _data = a; _laatste = a; }, Fout));
        }

        private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        /// <summary>Aannemen, intrekken, afronden of ophangen; het antwoord is het hele bord opnieuw.</summary>
        private void Actie(string pad, PlaatsBody body = null)
        {
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<Antwoord>(pad, body, a =>
            {
                _bezig = false; _data = a; _laatste = a;
                _melding = a?.melding ?? "";
                // Opgehangen: het formulier leeg, en naar je eigen briefjes.
                if (body != null) { _tekst = ""; _borg = ""; Tab = 1; }
                Vernieuwen?.Invoke();   // de borg gaat van of naar je cash
            }, Fout));
        }

        public void Teken(float breedte)
        {
            if (!Open) return;
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            var r = Stijl.Venster(breedte, 900f, T("titel"), out bool dicht, null, Hulp.HoofdstukVan("prikbord"));
            if (dicht) { Open = false; return; }

            float ry = r.y + 52f;
            Tab = Stijl.Tabs(r.x + 16f, ref ry, r.xMax - 16f,
                new[] { T("tab_bord"), T("tab_mijn"), T("tab_aangenomen"), T("tab_plaatsen") }, Tab);
            if (!string.IsNullOrEmpty(_melding))
            {
                float h = Stijl.Hoogte(_melding, Stijl.Tekst, r.width - 40f);
                GUI.Label(new Rect(r.x + 20f, ry, r.width - 40f, h), "<color=#c9a24f>" + _melding + "</color>", Stijl.Tekst);
                ry += h + 6f;
            }
            if (_data == null)
            {
                GUI.Label(new Rect(r.x + 20f, ry, r.width - 40f, 24f), T("laden"), Stijl.Tekst);
                return;
            }
            // Het formulier staat niet in een schuifvak: de landenlijst klapt uit op de plek van
            // zijn knop op het scherm.
            if (Tab == 3) { TekenPlaatsen(r.x + 10f, ry, r.width - 20f); return; }

            var vak = new Rect(r.x + 10f, ry, r.width - 20f, r.yMax - ry - 10f);
            var binnen = new Rect(0f, 0f, vak.width - 18f, Mathf.Max(_inhoudHoogte, vak.height - 4f));
            _scroll = Aanraak.BeginScrollView(vak, _scroll, binnen);
            float y = Tab == 0 ? TekenLijst(0f, binnen.width, _data.bord, "geen_bord", "aannemen")
                    : Tab == 1 ? TekenLijst(0f, binnen.width, _data.mijn, "geen_mijn", "intrekken")
                    : TekenLijst(0f, binnen.width, _data.aangenomen, "geen_aangenomen", "afronden");
            GUI.EndScrollView();
            _inhoudHoogte = y + 10f;
        }

        /// <summary>Briefjes onder elkaar, elk met één knop; de actie is ook het laatste stuk van het pad.</summary>
        private float TekenLijst(float ry, float w, Briefje[] lijst, string leeg, string actie)
        {
            if (lijst == null || lijst.Length == 0) { Stijl.LeegRegel(ref ry, w, T(leeg)); return ry; }
            string knop = T(actie);
            float kb = Stijl.KnopKlein.CalcSize(new GUIContent(knop)).x + 6f;
            float tw = w - kb - 30f;
            for (int i = 0; i < lijst.Length; i++)
            {
                var b = lijst[i];
                string regel = (string.IsNullOrEmpty(b.van) ? "" : b.van + " · ") + T("borg", Opmaak.Geld(b.borg))
                    + (string.IsNullOrEmpty(b.status_tekst) ? "" : " · " + b.status_tekst);
                // Why the button is off, when the server says so.
                if (!b.kan && !string.IsNullOrEmpty(b.reden)) regel += " · " + b.reden;
                string tekst = b.tekst + "\n<color=#9c9488>" + regel + "</color>";
                float h = Mathf.Max(44f, 24f + Stijl.Hoogte(tekst, Stijl.Klein, tw));
                Stijl.RijVlak(new Rect(0f, ry, w, h), i);
                GUI.Label(new Rect(12f, ry + 2f, tw, 22f), b.titel, Stijl.KopRegel);
                GUI.Label(new Rect(12f, ry + 22f, tw, h - 22f), tekst, Stijl.Klein);
                GUI.enabled = b.kan && !_bezig;
                if (GUI.Button(new Rect(w - 8f - kb, ry + 8f, kb, 28f), knop, Stijl.KnopKlein))
                    Actie($"/api/prikbord/{b.id}/{actie}");
                GUI.enabled = true;
                ry += h + 4f;
            }
            return ry + 8f;
        }

        /// <summary>Een briefje ophangen: een klus, of een lading naar een land.</summary>
        private void TekenPlaatsen(float x, float ry, float w)
        {
            var landen = _data.landen ?? Array.Empty<Land>();
            float uh = Stijl.Hoogte(T("uitleg"), Stijl.Klein, w - 20f);
            GUI.Label(new Rect(x + 10f, ry, w - 20f, uh), T("uitleg"), Stijl.Klein);
            ry += uh + 8f;

            float sx = x + 10f;
            foreach (var soort in new[] { "klus", "lading" })
            {
                float sb = Stijl.ChipBreedte(T("soort_" + soort)) + 16f;
                if (Stijl.ChipKnop(new Rect(sx, ry, sb, 26f), T("soort_" + soort), _soort == soort)) _soort = soort;
                sx += sb + 6f;
            }
            ry += 34f;

            // Zolang de landenlijst open is, krijgt wat eronder ligt geen klikken.
            var item = Event.current.type;
            if (_soort == "lading")
            {
                GUI.Label(new Rect(x + 10f, ry + 6f, 110f, 20f), T("land"), Stijl.Klein);
                var gekozen = landen.FirstOrDefault(l => l.id == _land);
                _landLijst.Knop(new Rect(x + 124f, ry, Mathf.Min(260f, w - 134f), 30f), gekozen != null ? gekozen.naam : T("kies_land"));
                item = _landLijst.Blok();
                ry += 40f;
            }

            GUI.Label(new Rect(x + 10f, ry + 6f, 110f, 20f), T("omschrijving"), Stijl.Klein);
            _tekst = GUI.TextField(new Rect(x + 124f, ry, Mathf.Min(420f, w - 134f), 32f), _tekst ?? "", 120);
            ry += 40f;
            GUI.Label(new Rect(x + 10f, ry + 6f, 110f, 20f), T("beloning"), Stijl.Klein);
            // Only digits, at most 12, so the amount always fits in a long.
            _borg = new string(GUI.TextField(new Rect(x + 124f, ry, 160f, 32f), _borg ?? "", 12).Where(char.IsDigit).ToArray());
            ry += 40f;
            long.TryParse(_borg, out long borg);

            string ophangen = T("ophangen");
            GUI.enabled = !_bezig && borg > 0 && !string.IsNullOrWhiteSpace(_tekst) && (_soort != "lading" || _land != "");
            if (GUI.Button(new Rect(x + 124f, ry, Stijl.KnopBreedte(ophangen), 32f), ophangen, Stijl.Knop))
                Actie("/api/prikbord", new PlaatsBody
                {
                    soort = _soort, tekst = _tekst.Trim(), land = _soort == "lading" ? _land : "", borg = borg,
                });
            GUI.enabled = true;

            // De lijst als laatste, over de rest heen.
            Keuzelijst.Herstel(item);
            if (_soort == "lading")
            {
                int k = _landLijst.Lijst(landen.Select(l => l.naam).ToList(), Array.FindIndex(landen, l => l.id == _land), true);
                if (k >= 0) _land = landen[k].id;
            }
        }

        // ---- ontvangst ----

        /// <summary>
        /// One pinned note. kan and reden belong to the button of the list it is in: take on the
        /// board, withdraw among your own, finish among what you took.
        /// </summary>
        [Serializable] public class Briefje
        {
            public int id;
            public string titel, tekst, van, status_tekst;
            public long borg;
            public bool kan;
            public string reden;
        }

        [Serializable] public class Land { public string id, naam; }

        [Serializable] public class Antwoord
        {
            public Briefje[] bord, mijn, aangenomen;
            public Land[] landen;
            public string melding;
        }

        [Serializable] private class PlaatsBody
        {
            public string soort, tekst, land;
            public long borg;
        }

        // Vertalingen horen bij dit scherm.
        private static string T(string sleutel)
            => (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out string waarde) ? waarde : sleutel;

        private static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Prikbord", ["laden"] = "Laden ...",
            ["tab_bord"] = "Het bord", ["tab_mijn"] = "Opgehangen", ["tab_aangenomen"] = "Aangenomen", ["tab_plaatsen"] = "Ophangen",
            ["geen_bord"] = "Er hangt niets. Kom later terug, of hang zelf iets op.",
            ["geen_mijn"] = "Je hebt niets opgehangen.", ["geen_aangenomen"] = "Je hebt niets aangenomen.",
            ["aannemen"] = "Aannemen", ["intrekken"] = "Intrekken", ["afronden"] = "Afronden",
            ["borg"] = "borg {0}",
            ["uitleg"] = "De beloning gaat van je cash af en staat als borg vast; wie het werk afrondt, krijgt haar.",
            ["soort_klus"] = "Klus", ["soort_lading"] = "Lading",
            ["land"] = "Naar", ["kies_land"] = "Kies een land",
            ["omschrijving"] = "Wat", ["beloning"] = "Beloning", ["ophangen"] = "Ophangen",
        };

        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Board", ["laden"] = "Loading ...",
            ["tab_bord"] = "The board", ["tab_mijn"] = "Posted", ["tab_aangenomen"] = "Taken", ["tab_plaatsen"] = "Post",
            ["geen_bord"] = "Nothing's pinned up. Come back later, or post something yourself.",
            ["geen_mijn"] = "You haven't posted anything.", ["geen_aangenomen"] = "You haven't taken anything.",
            ["aannemen"] = "Take", ["intrekken"] = "Withdraw", ["afronden"] = "Finish",
            ["borg"] = "escrow {0}",
            ["uitleg"] = "The reward leaves your cash and is held in escrow; whoever finishes the work gets it.",
            ["soort_klus"] = "Job", ["soort_lading"] = "Shipment",
            ["land"] = "To", ["kies_land"] = "Pick a country",
            ["omschrijving"] = "What", ["beloning"] = "Reward", ["ophangen"] = "Post",
        };
    }
}
