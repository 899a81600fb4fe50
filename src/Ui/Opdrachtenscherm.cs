using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Ui
{
    /// <summary>
    /// De opdrachten van de kopstukken van je stad: neem er één aan en meld je
    /// in hun wijk.
    /// </summary>
    public sealed class Opdrachtenscherm
    {
        /// Open schermen halen zichzelf elke vijftien seconden opnieuw op.
        private const float Verversen = 15f;

        private readonly Api _api;
        private readonly Func<IEnumerator, Coroutine> _start;
        public bool Open { get; private set; }
        public Action Vernieuwen;
        /// <summary>Naar de plek van een opdracht: wijk, lon, lat en de naam van de plek.</summary>
        public Action<string, double, double, string> Erheen;

        /// <summary>Static so the navigation's dot can read it without the screen.</summary>
        private static Antwoord _laatste;
        private Antwoord _data;
        private string _melding = "";
        private bool _bezig;
        private Vector2 _scroll;
        private float _opgehaald = -100f, _inhoudHoogte = 600f;

        public Opdrachtenscherm(Api api, Func<IEnumerator, Coroutine> start)
        { _api = api; _start = start; }

        /// <summary>Een aangenomen opdracht waarvoor je je nog moet melden.</summary>
        public static bool Wacht => _laatste?.opdrachten != null && _laatste.opdrachten.Any(o => o.aangenomen);

        public void Wissel() { Open = !Open; if (Open) { _melding = ""; Laad(); } }
        public void Sluit() => Open = false;

        private void Laad()
        {
            // Stamped when the request goes out, so a slow answer does not start one every frame.
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Antwoord>("/api/opdrachten", a => { _data = a; _laatste = a; }, Fout));
        }

        private void Fout(long code, string tekst) { _bezig = false; _melding = tekst; }

        private void Aannemen(Opdracht o)
        {
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<Antwoord>($"/api/opdrachten/{o.id}/aannemen", null, a =>
            {
                _bezig = false; _data = a; _laatste = a;
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();   // het aanbod staat daarna bij jou
            }, Fout));
        }

        public void Teken(float breedte)
        {
            if (!Open) return;
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            var r = Stijl.Venster(breedte, 860f, T("titel"), out bool dicht, null, Hulp.HoofdstukVan("opdrachten"));
            if (dicht) { Open = false; return; }

            float ry = r.y + 52f;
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

            var vak = new Rect(r.x + 10f, ry, r.width - 20f, r.yMax - ry - 10f);
            var binnen = new Rect(0f, 0f, vak.width - 18f, Mathf.Max(_inhoudHoogte, vak.height - 4f));
            _scroll = Aanraak.BeginScrollView(vak, _scroll, binnen);
            float w = binnen.width, y = 0f;
            var lijst = _data.opdrachten ?? Array.Empty<Opdracht>();
            if (lijst.Length == 0) Stijl.LeegRegel(ref y, w, T("geen"));
            for (int i = 0; i < lijst.Length; i++)
            {
                var o = lijst[i];
                // Een aangenomen opdracht brengt je erheen; de rest neem je aan.
                string knop = o.aangenomen ? T("erheen") : T("aannemen");
                float kb = Stijl.KnopKlein.CalcSize(new GUIContent(knop)).x + 6f;
                float tw = w - kb - 30f;
                string kop = o.baas + "  <size=12><color=#9c9488>" + o.wijk_naam + "</color></size>"
                    + (o.aangenomen ? "  <size=12><color=#e3c27a>" + T("aangenomen") + "</color></size>" : "");
                string regel = T("beloning", Opmaak.Geld(o.beloning));
                if (!o.kan && !o.aangenomen && !string.IsNullOrEmpty(o.reden)) regel += " · " + o.reden;
                string tekst = o.tekst + "\n<color=#9c9488>" + regel + "</color>";
                float h = Mathf.Max(44f, 24f + Stijl.Hoogte(tekst, Stijl.Klein, tw));
                Stijl.RijVlak(new Rect(0f, y, w, h), i);
                GUI.Label(new Rect(12f, y + 2f, tw, 22f), kop, Stijl.KopRegel);
                GUI.Label(new Rect(12f, y + 22f, tw, h - 22f), tekst, Stijl.Klein);
                GUI.enabled = o.aangenomen || (o.kan && !_bezig);
                if (GUI.Button(new Rect(w - 8f - kb, y + 8f, kb, 28f), knop, Stijl.KnopKlein))
                {
                    // Erheen sluit het scherm, zodat je de straat weer ziet.
                    if (o.aangenomen) { Open = false; Erheen?.Invoke(o.wijk, o.lon, o.lat, o.naam); }
                    else Aannemen(o);
                }
                GUI.enabled = true;
                y += h + 4f;
            }
            GUI.EndScrollView();
            _inhoudHoogte = y + 10f;
        }

        // ---- ontvangst ----

        /// <summary>
        /// One job on offer. wijk is the district id (it may hold slashes); lon/lat and naam are
        /// the place where you report in.
        /// </summary>
        [Serializable] public class Opdracht
        {
            public int id;
            public string baas, tekst, wijk, wijk_naam, naam;
            public double lon, lat;
            public long beloning;
            public bool kan, aangenomen;
            public string reden;
        }

        [Serializable] public class Antwoord
        {
            public Opdracht[] opdrachten;
            public string melding;
        }

        // Vertalingen horen bij dit scherm.
        private static string T(string sleutel)
            => (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out string waarde) ? waarde : sleutel;

        private static string T(string sleutel, params object[] waarden) => string.Format(T(sleutel), waarden);

        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Opdrachten", ["laden"] = "Laden ...",
            ["geen"] = "De kopstukken van je stad hebben nu geen werk.",
            ["aannemen"] = "Aannemen", ["erheen"] = "Erheen", ["aangenomen"] = "aangenomen",
            ["beloning"] = "beloning {0}",
        };

        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Jobs", ["laden"] = "Loading ...",
            ["geen"] = "The bosses of your city have no work right now.",
            ["aannemen"] = "Accept", ["erheen"] = "Go there", ["aangenomen"] = "accepted",
            ["beloning"] = "reward {0}",
        };
    }
}
