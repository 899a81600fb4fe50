// Sporenscherm.cs — wat de onderwereld over je weet.
//
// Je bent zelf geraakt. De straat onderzoekt wie het was, met sporen
// waarvan elk iets anders in verdachten past en elk een eigen klasse
// heeft, van briefje tot doorslaggevend bewijs.
using System;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>De sporen en wat iedereen ervan vindt.</summary>
    public sealed class Sporenscherm
    {
        /// <summary>
        /// Seconds between automatic reloads while the screen is open. Teken compares it with the
        /// time since _opgehaald, so a load at 100 s is repeated on the first frame after 120 s in
        /// which no action is pending.
        /// </summary>
        private const float Verversen = 20f;

        /// <summary>
        /// Set only by Wissel, Sluit and the window's close button in Teken. While it is false,
        /// Teken returns before drawing or reloading anything.
        /// </summary>
        public bool Open { get; private set; }

        /// <summary>
        /// Invoked after every successful POST in Actie, after the response has become the new
        /// state. It is not invoked after the periodic GET in Laad. It may be left unset, because
        /// it is called with ?.Invoke.
        /// </summary>
        public System.Action Vernieuwen;

        /// <summary>
        /// Picks the Dutch table only when Taal.Huidig equals "nl", otherwise the English one. A
        /// key missing from the chosen table comes back as the key itself, so a gap shows up as raw
        /// text instead of throwing.
        /// </summary>
        private static string T(string sleutel)
        {
            return (Taal.Huidig == "nl" ? NlTeksten : EnTeksten).TryGetValue(sleutel, out string t) ? t : sleutel;
        }

        /// <summary>
        /// Fills the looked-up text's placeholders with string.Format, for example "Cash {0}" with
        /// "500" gives "Cash 500". A missing key falls back to the key, which has no placeholders,
        /// so the values are dropped. A text that refers to a higher index than the values supplied
        /// throws a FormatException.
        /// </summary>
        private static string T(string sleutel, params object[] waarden)
        {
            return string.Format(T(sleutel), waarden);
        }

        /// <summary>
        /// Returns the key collection of the Dutch table when nl is true, otherwise that of the
        /// English table. It is the dictionary's own live Keys view, not a copy.
        /// </summary>
        public static IEnumerable<string> Sleutels(bool nl)
        {
            return (nl ? NlTeksten : EnTeksten).Keys;
        }

        /// <summary>
        /// One suspect in a case. procent is drawn as a percentage with a bar filled to
        /// procent/100, and is compared with the case's zeker to pick the bar colour. anders
        /// renders the name grey and italic, and berucht appends a label.
        /// </summary>
        [Serializable]
        public class Verdachte
        {
            public int id;
            public string naam;
            public int procent;
            public bool anders;
            public bool berucht;
        }

        /// <summary>
        /// One trace in a case. lr is printed after a "×" through Opmaak.Getal1, and past is joined
        /// with commas or shown as "?" when empty. vals greys the whole line out. klasse values
        /// "sterk" and "doorslag" get a gold bullet.
        /// </summary>
        [Serializable]
        public class Spoor
        {
            public string klasse;
            public string klasse_naam;
            public float lr;
            public string[] past;
            public bool vals;
            public string bron;
            public string wanneer;
        }

        /// <summary>
        /// Price and availability of asking around. When kan is false the button is disabled, and a
        /// non-empty reden is listed under the buttons as a grey explanation.
        /// </summary>
        [Serializable]
        public class Middel
        {
            public long prijs;
            public bool kan;
            public string reden;
        }

        /// <summary>
        /// A contact who can investigate. The contact id is sent back in a ContactBody. For the
        /// informant, the entry only counts when that id is above zero.
        /// </summary>
        [Serializable]
        public class Contactmiddel
        {
            public int contact;
            public string naam;
            public string rol_naam;
            public long prijs;
            public bool kan;
            public string reden;
        }

        /// <summary>
        /// One case in which the player was hit. It holds the header data, the suspect and trace
        /// lists, and the investigation options that TekenZaken turns into buttons.
        /// </summary>
        [Serializable]
        public class Zaak
        {
            public int id;
            public string soort;
            public string soort_naam;
            public bool gelukt;
            public string wanneer;
            public string plaats;

            /// <summary>
            /// When false, TekenZaken stops after the traces, and shows the closed text unless
            /// gekoppeld is filled.
            /// </summary>
            public bool open;
            public string gekoppeld;
            public Verdachte[] verdachten;
            public Spoor[] sporen;
            public Middel rondvragen;
            public Contactmiddel[] natrekken;
            public Contactmiddel informant;
            /// <summary>
            /// Id of the suspect that can be linked. Zero means no link button, and then the
            /// koppel_uitleg hint with zeker is shown instead. The name on the button is looked up
            /// among verdachten by this id.
            /// </summary>
            public int koppelen;
            /// <summary>
            /// Percentage threshold. Suspects at or above it get a red bar, and the same number
            /// fills the koppel_uitleg hint.
            /// </summary>
            public int zeker;
        }

        /// <summary>
        /// One of the player's own anonymous deeds. When kan_vlag is true, two false-trace buttons
        /// are shown, priced prijs_middel and prijs_sterk. vlag adds the planted label to the row.
        /// </summary>
        [Serializable]
        public class Daad
        {
            public int id;
            public string soort_naam;
            public string doel;
            public string wanneer;
            public bool gelukt;
            public bool vlag;
            public bool kan_vlag;
            public long prijs_middel;
            public long prijs_sterk;
        }

        /// <summary>
        /// A piece of knowledge about someone. The same shape serves both the owned knowledge list
        /// and the list of offers for sale. For offers, prijs is the purchase price and uur the
        /// hours left, both shown in the row.
        /// </summary>
        [Serializable]
        public class Weet
        {
            public int id;
            public string over;

            public bool aanbod;

            public string daad;
            public string bron;
            public bool berucht;

            public long prijs;

            public int uur;
        }

        /// <summary>
        /// One kind of threat letter. id is what _dreigSoort stores and what DreigBody sends as
        /// soort.
        /// </summary>
        [Serializable]
        public class Dreig
        {
            public string id;
            public string naam;
            public long prijs;
        }

        /// <summary>
        /// Complete state of the screen. Each successful GET in Laad and each POST response in
        /// Actie replaces it as a whole. After a POST, melding becomes the shown message, and geld
        /// gates every buy and send button.
        /// </summary>
        [Serializable]
        public class Antwoord
        {
            public long geld;
            public int rank_nr;
            public double nu;
            public Zaak[] zaken;
            public Daad[] daden;
            public Weet[] kennis;
            public Weet[] aanbiedingen;
            public Dreig[] dreigbrieven;
            public bool dreig_kan;
            public string dreig_reden;
            public Sabotagedoel[] sabotage;
            public int niveau;
            public string melding;
        }

        /// <summary>
        /// A rival's property in the current place. pand goes into the sabotage URL, kans is
        /// printed as a percentage, a non-empty reden is appended in red, and kan enables the
        /// button.
        /// </summary>
        [Serializable]
        public class Sabotagedoel
        {
            public int pand;
            public string eigenaar;
            public string soort_naam;
            public string wijk;
            public int kans;
            public long prijs;
            public bool kan;
            public string reden;
        }

        /// <summary>
        /// Request body for the investigate and informant actions, carrying the chosen contact's
        /// id.
        /// </summary>
        [Serializable]
        private class ContactBody { public int contact; }

        /// <summary>
        /// Request body for linking, carrying the suspect id taken from Zaak.koppelen.
        /// </summary>
        [Serializable]
        private class VerdachteBody { public int verdachte; }

        /// <summary>
        /// Request body for planting a false trace. klasse is "middel" for the first button and
        /// "sterk" for the second.
        /// </summary>
        [Serializable]
        private class VlagBody
        {
            public string straatnaam;
            public string klasse;
        }

        /// <summary>
        /// Request body for a threat letter: the trimmed recipient name and the chosen Dreig id.
        /// </summary>
        [Serializable]
        private class DreigBody
        {
            public string straatnaam;
            public string soort;
        }

        /// <summary>
        /// Request body for sharing and selling knowledge. When sharing, prijs is left at its
        /// default of 0.
        /// </summary>
        [Serializable]
        private class DeelBody
        {
            public string straatnaam;
            public long prijs;
        }

        private readonly Api _api;
        /// <summary>
        /// Runs each request enumerator from _api. All loads and actions start through it.
        /// </summary>
        private readonly Func<System.Collections.IEnumerator, Coroutine> _start;

        /// <summary>
        /// Loads nothing by itself. The first fetch happens when Wissel opens the screen, or when
        /// Teken's timer sees that _opgehaald is old.
        /// </summary>
        public Sporenscherm(Api api, Func<System.Collections.IEnumerator, Coroutine> start)
        {
            _api = api;
            _start = start;
        }

        /// <summary>
        /// Null until the first response arrives, and Teken shows the loading text until then. Fout
        /// does not clear it, so after an error the last good data stays on screen.
        /// </summary>
        private Antwoord _data;
        /// <summary>
        /// Set by Actie while a POST is in flight. It disables every button through Knop, drops
        /// further actions and suppresses timer reloads. The success handler or Fout clears it.
        /// </summary>
        private bool _bezig;
        /// <summary>
        /// Shown in gold above the tabs. Only an action response or an error changes it; a
        /// successful GET leaves it as it was.
        /// </summary>
        private string _melding = "";
        /// <summary>
        /// Starts more than Verversen seconds in the past, so a Teken while open with no prior load
        /// would fetch at once.
        /// </summary>
        private float _opgehaald = -100f;
        /// <summary>
        /// Index of the selected case. TekenZaken resets it to 0 when the list has become shorter
        /// than the index.
        /// </summary>
        private int _zaak;
        private Vector2 _scroll;
        /// <summary>
        /// Name typed for false traces. One value is shared by every deed's buttons.
        /// </summary>
        private string _wie = "";
        private string _dreigAan = "";
        /// <summary>
        /// Id of the chosen threat-letter kind. If it is not in the current list, the first kind is
        /// used and stored instead.
        /// </summary>
        private string _dreigSoort = "briefje";
        private string _kennisAan = "";
        /// <summary>
        /// Raw text of the sale price. TekenKennis parses it anew on every draw.
        /// </summary>
        private string _prijs = "2000";
        /// <summary>
        /// Content height measured at the end of the previous Teken. The scroll view needs a height
        /// before the tab is drawn, so each frame uses the last frame's figure, starting at 900.
        /// </summary>
        private float _inhoudHoogte = 900f;

        /// <summary>Welke tab open stond. 0 zaken, 1 jouw daden, 2 kennis.</summary>
        public const int Zaken = 0;
        public const int Daden = 1;
        public const int Kennis = 2;

        /// <summary>
        /// Public index of the shown tab, read and returned by Stijl.Tabs. Any value other than 0
        /// or 1 falls to the default branch and draws the knowledge tab.
        /// </summary>
        public int Tab;

        /// <summary>
        /// Dutch texts keyed by the same names as EnTeksten. A placeholder count must match the
        /// values passed at the T call, for example spoor_regel takes five.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Sporen",
            ["sluiten"] = "Sluiten",
            ["laden"] = "Laden ...",
            ["motto"] = "Niemand weet het zeker. Jij beslist of het genoeg is.",
            ["tab_zaken"] = "Zaken",
            ["tab_daden"] = "Jouw daden",
            ["tab_kennis"] = "Kennis",
            ["geld"] = "Cash {0}",
            ["zaken_uitleg"] = "Wie je anoniem raakte, laat sporen na. Elk spoor past bij een paar verdachten; wie erbij past, wordt verdachter. Zekerheid krijg je nooit cadeau.",
            ["geen_zaken"] = "Niemand heeft je stil geraakt. Of je weet het nog niet.",
            ["verdachten"] = "VERDACHTEN",
            ["sporen"] = "SPOREN",
            ["onderzoek"] = "ONDERZOEK",
            ["geen_sporen"] = "Nog geen sporen. Ga rondvragen.",
            ["spoor_regel"] = "{0} · past bij {1} · ×{2} · {3}, {4}",
            ["vals"] = "vals gebleken",
            ["berucht"] = "berucht",
            ["gekoppeld"] = "Het was {0}. Dat weet jij zeker.",
            ["dicht"] = "Deze zaak is gesloten.",
            ["mislukt"] = "mislukt",
            ["rondvragen"] = "Rondvragen ({0})",
            ["natrekken"] = "{0} {1} ({2})",
            ["informant"] = "Informant {0} ({1})",
            ["koppelen"] = "Koppelen: {0}",
            ["koppel_uitleg"] = "Koppelen kan vanaf {0}% met een doorslaggevend spoor.",
            ["geen_contact"] = "Een rechercheur of journalist in je netwerk kan natrekken (Meer › Schaduw › Netwerk).",
            ["daden_uitleg"] = "Wat jij stil deed. Het slachtoffer ziet kansen, geen naam. Een vals spoor kan hem de verkeerde kant op sturen, tot hij het doorziet.",
            ["geen_daden"] = "Je hebt nog niemand stil geraakt.",
            ["wijs_naar"] = "Wijs naar",
            ["vlag_middel"] = "Vals spoor ({0})",
            ["vlag_sterk"] = "Sterk vals spoor ({0})",
            ["vlag_gezet"] = "vals spoor gelegd",
            ["niveau"] = "Jouw niveau als vervalser: {0}",
            ["dreigbrief"] = "DREIGBRIEF",
            ["dreig_uitleg"] = "Anoniem iemand bang maken. Hoe groter je intimidatie en je vrees in zijn stad, hoe harder het aankomt.",
            ["aan"] = "Aan",
            ["versturen"] = "Versturen ({0})",
            ["sabotage"] = "SABOTAGE HIER",
            ["sabotage_uitleg"] = "Een pand van een rival in deze plaats stilleggen. Jouw sluwheid tegen zijn waakzaamheid.",
            ["geen_sabotage"] = "Geen panden van anderen in deze plaats.",
            ["sabotage_regel"] = "{0} van {1} · {2} · kans {3}%",
            ["saboteren"] = "Saboteren ({0})",
            ["kennis_uitleg"] = "Wat je zeker weet, is van jou. Houden, delen of verkopen. Wie een clangenoot verraadt, krijgt stigma.",
            ["geen_kennis"] = "Je weet nog niets zeker over iemand.",
            ["aanbiedingen"] = "TE KOOP AANGEBODEN",
            ["aanbod_regel"] = "{0} · {1} · nog {2} uur",
            ["kopen"] = "Kopen ({0})",
            ["weigeren"] = "Nee",
            ["kennis"] = "WAT JE WEET",
            ["met"] = "Met",
            ["prijs"] = "Prijs",
            ["delen"] = "Delen",
            ["verkopen"] = "Verkopen",
            ["radar"] = "RADAR",
            ["radar_delen"] = "Hitte {0} · zichtbaarheid {1} · vrees {2}",
            ["vrees"] = "VREES",
            ["vrees_regel"] = "Vrees hier {0}",
            ["vrees_netwerk"] = "Stil gevreesd bij {0} slachtoffer(s)",
            ["stigma"] = "STIGMA",
            ["stigma_regel"] = "Stigma {0} · telt bij anderen als {1} · zakt nooit onder {2}",
        };

        /// <summary>
        /// English counterpart of NlTeksten. A key missing here shows up as the raw key when the
        /// language is not "nl".
        /// </summary>
        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["titel"] = "Traces",
            ["sluiten"] = "Close",
            ["laden"] = "Loading ...",
            ["motto"] = "Nobody knows for sure. You decide whether it's enough.",
            ["tab_zaken"] = "Cases",
            ["tab_daden"] = "Your deeds",
            ["tab_kennis"] = "Knowledge",
            ["geld"] = "Cash {0}",
            ["zaken_uitleg"] = "Whoever hit you anonymously leaves traces. Each trace fits a few suspects; whoever fits becomes more suspect. Certainty is never handed to you.",
            ["geen_zaken"] = "Nobody has hit you quietly. Or you don't know it yet.",
            ["verdachten"] = "SUSPECTS",
            ["sporen"] = "TRACES",
            ["onderzoek"] = "INVESTIGATE",
            ["geen_sporen"] = "No traces yet. Go ask around.",
            ["spoor_regel"] = "{0} · fits {1} · ×{2} · {3}, {4}",
            ["vals"] = "turned out false",
            ["berucht"] = "notorious",
            ["gekoppeld"] = "It was {0}. You know for sure.",
            ["dicht"] = "This case is closed.",
            ["mislukt"] = "failed",
            ["rondvragen"] = "Ask around ({0})",
            ["natrekken"] = "{0} {1} ({2})",
            ["informant"] = "Informant {0} ({1})",
            ["koppelen"] = "Link: {0}",
            ["koppel_uitleg"] = "You can link from {0}% with a decisive trace.",
            ["geen_contact"] = "A detective or journalist in your network can look into it (More › Shadow › Network).",
            ["daden_uitleg"] = "What you did quietly. The victim sees chances, not a name. A false trace can send him the wrong way, until he sees through it.",
            ["geen_daden"] = "You haven't hit anyone quietly yet.",
            ["wijs_naar"] = "Point at",
            ["vlag_middel"] = "False trace ({0})",
            ["vlag_sterk"] = "Strong false trace ({0})",
            ["vlag_gezet"] = "false trace planted",
            ["niveau"] = "Your level as a forger: {0}",
            ["dreigbrief"] = "THREAT",
            ["dreig_uitleg"] = "Scare someone anonymously. The bigger your intimidation and your fear in his city, the harder it lands.",
            ["aan"] = "To",
            ["versturen"] = "Send ({0})",
            ["sabotage"] = "SABOTAGE HERE",
            ["sabotage_uitleg"] = "Shut down a rival's property in this place. Your cunning against his vigilance.",
            ["geen_sabotage"] = "No properties of others in this place.",
            ["sabotage_regel"] = "{0} of {1} · {2} · chance {3}%",
            ["saboteren"] = "Sabotage ({0})",
            ["kennis_uitleg"] = "What you know for sure is yours. Keep it, share it or sell it. Whoever betrays a clan member gets stigma.",
            ["geen_kennis"] = "You don't know anything for sure about anyone yet.",
            ["aanbiedingen"] = "OFFERED FOR SALE",
            ["aanbod_regel"] = "{0} · {1} · {2} hours left",
            ["kopen"] = "Buy ({0})",
            ["weigeren"] = "No",
            ["kennis"] = "WHAT YOU KNOW",
            ["met"] = "With",
            ["prijs"] = "Price",
            ["delen"] = "Share",
            ["verkopen"] = "Sell",
            ["radar"] = "RADAR",
            ["radar_delen"] = "Heat {0} · visibility {1} · fear {2}",
            ["vrees"] = "FEAR",
            ["vrees_regel"] = "Fear here {0}",
            ["vrees_netwerk"] = "Quietly feared by {0} victim(s)",
            ["stigma"] = "STIGMA",
            ["stigma_regel"] = "Stigma {0} · counts with others as {1} · never drops below {2}",
        };

        /// <summary>
        /// True when the last loaded data holds at least one offer for sale. It is false before the
        /// first load, and it only changes when a response arrives.
        /// </summary>
        public bool Wacht { get { return _data?.aanbiedingen != null && _data.aanbiedingen.Length > 0; } }

        /// <summary>
        /// Every opening starts a fresh load, which also restarts the refresh timer. Closing loads
        /// nothing.
        /// </summary>
        public void Wissel()
        {
            Open = !Open;
            if (Open) Laad();
        }

        /// <summary>
        /// Only hides the screen. A request already in flight still completes and replaces _data.
        /// </summary>
        public void Sluit() { Open = false; }

        /// <summary>
        /// The timestamp is set before the request, so Teken does not start another one while this
        /// one is pending, for at least Verversen seconds. Success replaces _data but leaves
        /// _melding and _bezig untouched.
        /// </summary>
        private void Laad()
        {
            _opgehaald = Time.realtimeSinceStartup;
            _start(_api.Get<Antwoord>("/api/sporen", a => _data = a, Fout));
        }

        /// <summary>
        /// The status code is ignored; the error text becomes the shown message. It clears _bezig
        /// for loads as well as for actions.
        /// </summary>
        private void Fout(long code, string tekst)
        {
            _bezig = false;
            _melding = tekst;
        }

        /// <summary>
        /// Allows one POST at a time; a call while one is pending is dropped silently. On success
        /// the response becomes the whole new state, its melding replaces the old message (empty
        /// when absent), and then Vernieuwen fires.
        /// </summary>
        private void Actie(string pad, object body = null)
        {
            if (_bezig) return;
            _bezig = true;
            _start(_api.Post<Antwoord>(pad, body, a =>
            {
                _bezig = false;
                _data = a;
                _melding = a?.melding ?? "";
                Vernieuwen?.Invoke();
            }, Fout));
        }

        /// <summary>
        /// Draws a possibly wrapping label and returns its height, which callers add to their y.
        /// The height is never below 18, so even an empty line advances the layout. A null style
        /// means Stijl.Klein.
        /// </summary>
        private static float Regel(float x, float y, float breedte, string tekst, GUIStyle stijl = null)
        {
            stijl ??= Stijl.Klein;
            float h = Mathf.Max(18f, stijl.CalcHeight(new GUIContent(tekst), breedte));
            GUI.Label(new Rect(x, y, breedte, h), tekst, stijl);
            return h;
        }

        /// <summary>
        /// Natural width of a small button for this text, plus 10.
        /// </summary>
        private static float Knopbreedte(string tekst)
        {
            return Stijl.KnopKlein.CalcSize(new GUIContent(tekst)).x + 10f;
        }

        /// <summary>
        /// A button is clickable only when aan is true and no action is pending. GUI.enabled is set
        /// back to true afterwards, not to whatever it was before.
        /// </summary>
        private bool Knop(Rect r, string tekst, bool aan = true)
        {
            GUI.enabled = aan && !_bezig;
            var v = GUI.Button(r, tekst, Stijl.KnopKlein);
            GUI.enabled = true;
            return v;
        }

        /// <summary>
        /// Lays buttons left to right and wraps to a new 34-high row when the next one would pass
        /// the right edge. The first button of a row never wraps, and each button is at most
        /// breedte wide. For example, with breedte 300 and widths 200 and 150, the second starts at
        /// 206, 356 exceeds 300, so it moves to the next row. Returns the clicked index or -1, and
        /// moves y below the last row only when there were labels.
        /// </summary>
        private int Knoppen(float x, ref float y, float breedte, string[] labels, bool[] aan)
        {
            float kolom = x;
            int keus = -1;
            for (int i = 0; i < labels.Length; i++)
            {
                float bb = Mathf.Min(breedte, Knopbreedte(labels[i]));
                if (kolom + bb > x + breedte && kolom > x)
                {
                    kolom = x;
                    y += 34f;
                }
                if (Knop(new Rect(kolom, y, bb, 28f), labels[i], aan[i])) keus = i;
                kolom += bb + 6f;
            }
            y += labels.Length > 0 ? 34 : 0;
            return keus;
        }

        /// <summary>Grijs of gekleurd, binnen één regel.</summary>
        private static string Grijs(string t) => "<color=#9c9488>" + t + "</color>";

        /// <summary>
        /// Wraps text in a rich-text colour tag. These tags nest inside the italic and size tags
        /// used around them.
        /// </summary>
        private static string Goud(string t) => "<color=#c9a24f>" + t + "</color>";
        private static string Rood(string t) => "<color=#c8553d>" + t + "</color>";

        /// <summary>Een naamveld dat op een smal scherm onder zijn label komt te staan.</summary>
        private static string Veld(float x, ref float y, float breedte, string label, string waarde, int max = 40)
        {
            // Label width used when the label sits beside the field.
            const float opz = 110f;
            // Below this width the label is stacked above the field. At 600 the field starts 110
            // right of x and is min(490, 300) = 300 wide. At 380 the label takes the full width, y
            // moves down 24, and the field starts at x.
            const float klein = 420f;
            bool smal = breedte < klein;
            float labelBreedte = smal ? breedte : opz;
            float rand = smal ? breedte : breedte - labelBreedte;
            GUI.Label(new Rect(x, y + 6f, labelBreedte, 20f), label, Stijl.Klein);
            if (smal) y += 24f;
            float veldX = smal ? x : x + labelBreedte;
            float veldBreedte = Mathf.Min(rand, 300f);
            // A null value is shown as empty. Input is capped at max characters, 40 unless given.
            waarde = GUI.TextField(new Rect(veldX, y, veldBreedte, 32f), waarde ?? "", max);
            y += 40f;
            return waarde;
        }

        /// <summary>
        /// Tab keys in the order of the Zaken, Daden and Kennis constants. The index Stijl.Tabs
        /// returns relies on this order.
        /// </summary>
        private static readonly string[] Tabs = { "tab_zaken", "tab_daden", "tab_kennis" };

        /// <summary>
        /// Draws the whole window on each GUI pass. It may first start a timed reload, then draws
        /// the title, motto, tabs and message, and finally the selected tab inside a scroll view
        /// whose height comes from the previous frame.
        /// </summary>
        public void Teken(float breedte)
        {
            if (!Open) return;
            // Skipped while an action is pending. Because Laad resets _opgehaald, this fires at
            // most once per Verversen seconds.
            if (Time.realtimeSinceStartup - _opgehaald > Verversen && !_bezig) Laad();

            // The cash figure in the header is only passed once data exists.
            var r = Stijl.Venster(breedte, 900f, T("titel"), out bool sluit,
                _data != null ? T("geld", Opmaak.Geld(_data.geld)) : null, Hulp.HoofdstukVan("sporen"));
            // The close button hides the screen and stops drawing for this frame.
            if (sluit) { Open = false; return; }

            float ry = r.y + 52f;
            string motto = "<i>" + T("motto") + "</i>";
            ry += Regel(r.x + 20f, ry, r.width - 40f, motto) + 4f;

            // Passing T as a method group binds to the one-argument overload.
            string[] namen = Tabs.Select(T).ToArray();
            // Remembers the tab before the call, so that a change can send the scroll position
            // back to the top.
            int getoond = Tab;
            // Stijl.Tabs takes a right edge here (r.xMax - 20), not a width, unlike the
            // calls inside the scroll view that pass w - 12.
            Tab = Stijl.Tabs(r.x + 20f, ref ry, r.xMax - 20f, namen, Tab, 28f);
            if (Tab != getoond) _scroll = Vector2.zero;

            if (!string.IsNullOrEmpty(_melding))
                ry += Regel(r.x + 20f, ry, r.width - 40f, Goud(_melding), Stijl.Tekst) + 4f;

            var body = new Rect(r.x + 10f, ry, r.width - 20f, r.yMax - ry - 10f);
            // Returns before the scroll view begins, so no EndScrollView is left unmatched.
            if (_data == null)
            {
                GUI.Label(new Rect(body.x + 10f, body.y + 10f, body.width - 20f, 24f), T("laden"), Stijl.Tekst);
                return;
            }

            // The content is at least as tall as the visible area minus 4, so short content still
            // fills the view.
            var inhoud = new Rect(0f, 0f, body.width - 18f, Mathf.Max(_inhoudHoogte, body.height - 4f));
            // Paired with GUI.EndScrollView below. Everything drawn between them uses coordinates
            // relative to the content's top-left corner, which is why the tab methods start x at
            // 12.
            _scroll = Aanraak.BeginScrollView(body, _scroll, inhoud);

            float ox = inhoud.width;
            float y = 4f;
            switch (Tab)
            {
                case Zaken: y = TekenZaken(y, ox); break;
                case Daden: y = TekenDaden(y, ox); break;
                default: y = TekenKennis(y, ox); break;
            }

            GUI.EndScrollView();
            // Stores the measured height for the next frame's scroll content.
            _inhoudHoogte = y + 10f;
        }

        /// <summary>
        /// Draws the selected case: a header, the suspects with their bars, the traces, and for
        /// open cases the investigation buttons and reasons. It returns the y below the last line.
        /// </summary>
        private float TekenZaken(float ry, float w)
        {
            ry += Regel(12f, ry, w - 24f, "<i>" + T("zaken_uitleg") + "</i>") + 8f;
            var zaken = _data.zaken ?? Array.Empty<Zaak>();
            if (zaken.Length == 0) { Stijl.LeegRegel(ref ry, w, T("geen_zaken")); return ry; }
            // Guards against a shorter list after a reload.
            if (_zaak >= zaken.Length) _zaak = 0;

            // The case picker appears only when there is more than one case.
            if (zaken.Length > 1)
            {
                var namen = zaken.Select(z => z.soort_naam + " · " + z.wanneer).ToArray();
                _zaak = Stijl.Tabs(12f, ref ry, w - 12f, namen, _zaak, 26f);
            }
            var zaak = zaken[_zaak];
            string kop = zaak.soort_naam + "  " + Grijs("· " + zaak.plaats + " · " + zaak.wanneer +
                (zaak.gelukt ? "" : " · " + T("mislukt")));
            ry += Regel(12f, ry, w - 24f, kop, Stijl.Kop) + 4f;

            // A linked case shows who it was. That takes precedence over the closed text.
            if (!string.IsNullOrEmpty(zaak.gekoppeld))
                ry += Regel(12f, ry, w - 24f, Goud(T("gekoppeld", zaak.gekoppeld)), Stijl.Tekst) + 6f;
            else if (!zaak.open)
                ry += Regel(12f, ry, w - 24f, Grijs(T("dicht"))) + 6f;

            if (zaak.verdachten != null && zaak.verdachten.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, T("verdachten"));
                // Bar width is capped at 560. The name takes the first balk - 60 and the
                // percentage the last 60, right-aligned.
                float balk = Mathf.Min(w - 24f, 560f);
                foreach (var v in zaak.verdachten)
                {
                    string naam = v.anders ? Grijs("<i>" + v.naam + "</i>") : v.naam;
                    if (v.berucht) naam += "  " + Rood("<size=11>" + T("berucht") + "</size>");
                    GUI.Label(new Rect(12f, ry, balk - 60f, 20f), naam, Stijl.Tekst);
                    GUI.Label(new Rect(12f + balk - 60f, ry, 60f, 20f), $"{v.procent}%", Stijl.Rechts);
                    // With zeker 80, a suspect at 85% is red even when anders is set. At 60% an
                    // anders suspect is grey and any other suspect is gold.
                    var kleur = v.procent >= zaak.zeker ? Stijl.Rood : v.anders ? Stijl.Grijs : Stijl.Goud;
                    Stijl.Balk(new Rect(12f, ry + 21f, balk, 4f), v.procent / 100f, kleur);
                    ry += 30f;
                }
                ry += 4f;
            }

            Stijl.SectieKop(ref ry, w, T("sporen"));
            var sporen = zaak.sporen ?? Array.Empty<Spoor>();
            if (sporen.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen_sporen"));
            foreach (Spoor s in sporen)
            {
                string past = s.past != null && s.past.Length > 0 ? string.Join(", ", s.past) : "?";
                string regel = T("spoor_regel", s.klasse_naam, past, Opmaak.Getal1(s.lr), s.bron, s.wanneer);
                // False traces are greyed and italic with the false suffix. Only the sterk and
                // doorslag classes get a gold bullet.
                regel = s.vals
                    ? Grijs("<i>" + regel + " · " + T("vals") + "</i>")
                    : (s.klasse == "sterk" || s.klasse == "doorslag" ? Goud("· ") : "· ") + regel;
                ry += Regel(12f, ry, w - 24f, regel) + 2f;
            }
            ry += 6f;
            // Closed cases show no investigation section.
            if (!zaak.open) return ry;

            Stijl.SectieKop(ref ry, w, T("onderzoek"));
            // Three parallel lists. Entry i of each belongs to the same button, so the index
            // Knoppen returns picks the matching action.
            var tekst = new List<string>();
            var lukt = new List<bool>();
            var acties = new List<System.Action>();

            // Asking around is always listed. When rondvragen is null it shows a price of 0 and
            // stays disabled.
            tekst.Add(T("rondvragen", Opmaak.Geld(zaak.rondvragen?.prijs ?? 0)));
            lukt.Add(zaak.rondvragen?.kan == true);
            acties.Add(() => Actie($"/api/sporen/zaak/{zaak.id}/rondvragen"));

            foreach (Contactmiddel m in zaak.natrekken ?? Array.Empty<Contactmiddel>())
            {
                // The lambda captures cid, so each button posts its own contact's id.
                int cid = m.contact;
                tekst.Add(T("natrekken", m.rol_naam, m.naam, Opmaak.Geld(m.prijs)));
                lukt.Add(m.kan);
                acties.Add(() => Actie($"/api/sporen/zaak/{zaak.id}/natrekken", new ContactBody { contact = cid }));
            }
            // The informant is listed only with a contact id above zero.
            if (zaak.informant != null && zaak.informant.contact > 0)
            {
                int cid = zaak.informant.contact;
                tekst.Add(T("informant", zaak.informant.naam, Opmaak.Geld(zaak.informant.prijs)));
                lukt.Add(zaak.informant.kan);
                acties.Add(() => Actie($"/api/sporen/zaak/{zaak.id}/informant", new ContactBody { contact = cid }));
            }
            // The link button is always enabled apart from the busy check. If the id is not among
            // the suspects, it shows an empty name.
            if (zaak.koppelen > 0)
            {
                string naam = zaak.verdachten?.FirstOrDefault(v => v.id == zaak.koppelen)?.naam ?? "";
                tekst.Add(T("koppelen", naam));
                lukt.Add(true);
                acties.Add(() => Actie($"/api/sporen/zaak/{zaak.id}/koppelen",
                    new VerdachteBody { verdachte = zaak.koppelen }));
            }
            int gekozen = Knoppen(12f, ref ry, w - 24f, tekst.ToArray(), lukt.ToArray());
            // The action runs during drawing. Actie sets _bezig, so the remaining buttons drawn
            // this frame are already disabled.
            if (gekozen >= 0) acties[gekozen]();

            // Reasons are gathered from asking around, from each contact (prefixed with the
            // contact's name) and from the informant. Distinct prints identical lines only once.
            var uitleg = new List<string>();
            if (zaak.rondvragen != null && !string.IsNullOrEmpty(zaak.rondvragen.reden))
                uitleg.Add(zaak.rondvragen.reden);
            foreach (Contactmiddel m in zaak.natrekken ?? Array.Empty<Contactmiddel>())
                if (!string.IsNullOrEmpty(m.reden)) uitleg.Add($"{m.naam}: {m.reden}");
            if (zaak.informant != null && zaak.informant.contact > 0 && !string.IsNullOrEmpty(zaak.informant.reden))
                uitleg.Add($"{zaak.informant.naam}: {zaak.informant.reden}");
            foreach (string u in uitleg.Distinct())
                ry += Regel(12f, ry, w - 24f, Grijs(u)) + 2f;

            // The network hint appears only when there are no contacts to investigate with.
            if (zaak.natrekken == null || zaak.natrekken.Length == 0)
                ry += Regel(12f, ry, w - 24f, Grijs("<i>" + T("geen_contact") + "</i>")) + 2f;
            // The link hint appears only when koppelen is 0, and it quotes zeker as the threshold.
            if (zaak.koppelen == 0)
                ry += Regel(12f, ry, w - 24f, Grijs("<i>" + T("koppel_uitleg", zaak.zeker) + "</i>")) + 2f;
            return ry + 8f;
        }

        /// <summary>
        /// Draws three sections in order: the player's deeds with false-trace buttons, the threat
        /// letter, and sabotage in the current place. The later two are drawn even when there are
        /// no deeds.
        /// </summary>
        private float TekenDaden(float ry, float w)
        {
            ry += Regel(12f, ry, w - 24f, "<i>" + T("daden_uitleg") + "</i>") + 8f;
            var daden = _data.daden ?? Array.Empty<Daad>();
            if (daden.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen_daden"));
            else
            {
                ry += Regel(12f, ry, w - 24f, Grijs(T("niveau", _data.niveau))) + 4f;
                // The name field appears only when at least one deed can take a false trace. It
                // feeds every deed's buttons.
                if (daden.Any(d => d.kan_vlag))
                    _wie = Veld(12f, ref ry, w - 24f, T("wijs_naar"), _wie);

                foreach (Daad d in daden)
                {
                    string rij = d.soort_naam + "  " + Grijs("· " + d.doel + " · " + d.wanneer + (d.gelukt ? "" : " · " + T("mislukt"))) +
                                 (d.vlag ? "  " + Goud("<size=12>" + T("vlag_gezet") + "</size>") : "");
                    ry += Regel(12f, ry, w - 24f, rij, Stijl.Tekst) + 2f;
                    if (d.kan_vlag)
                    {
                        // Each button needs a non-blank name and cash at least its price. With
                        // geld 1500, middel 1000 and sterk 3000, only the first button is enabled.
                        bool klaar = !string.IsNullOrWhiteSpace(_wie);
                        int keus = Knoppen(24f, ref ry, w - 36f,
                            new[] { T("vlag_middel", Opmaak.Geld(d.prijs_middel)), T("vlag_sterk", Opmaak.Geld(d.prijs_sterk)) },
                            new[] { klaar && _data.geld >= d.prijs_middel, klaar && _data.geld >= d.prijs_sterk });
                        // Button 0 sends "middel" and button 1 sends "sterk", with the name
                        // trimmed.
                        if (keus >= 0) Actie($"/api/sporen/daad/{d.id}/vlag", new VlagBody
                        {
                            straatnaam = _wie.Trim(), klasse = keus == 0 ? "middel" : "sterk"
                        });
                    }
                    ry += 4f;
                }
            }

            Stijl.SectieKop(ref ry, w, T("dreigbrief"));
            ry += Regel(12f, ry, w - 24f, "<i>" + T("dreig_uitleg") + "</i>") + 6f;
            // When sending is not allowed, only the server's reason is shown, without a field or
            // buttons.
            if (!_data.dreig_kan)
                ry += Regel(12f, ry, w - 24f, Grijs(_data.dreig_reden)) + 8f;
            else
            {
                _dreigAan = Veld(12f, ref ry, w - 24f, T("aan"), _dreigAan);
                var soorten = _data.dreigbrieven ?? Array.Empty<Dreig>();
                // FindIndex gives -1 when the stored id is not in the list, and Max turns that
                // into the first kind.
                int si = Mathf.Max(0, Array.FindIndex(soorten, s => s.id == _dreigSoort));
                // With no kinds in the list, only the recipient field is drawn.
                if (soorten.Length > 0)
                {
                    si = Stijl.Tabs(12f, ref ry, w - 12f, soorten.Select(s => s.naam + " (" + Opmaak.Geld(s.prijs) + ")").ToArray(), si, 26f);
                    _dreigSoort = soorten[si].id;
                    long kost = soorten[si].prijs;
                    // Sending needs a non-blank recipient and cash at least the chosen kind's
                    // price.
                    if (Knoppen(12f, ref ry, w - 24f, new[] { T("versturen", Opmaak.Geld(kost)) },
                        new[] { !string.IsNullOrWhiteSpace(_dreigAan) && !(_data.geld < kost) }) == 0)
                        Actie("/api/sporen/dreigbrief", new DreigBody { straatnaam = _dreigAan.Trim(), soort = _dreigSoort });
                }
            }

            Stijl.SectieKop(ref ry, w, T("sabotage"));
            ry += Regel(12f, ry, w - 24f, "<i>" + T("sabotage_uitleg") + "</i>") + 6f;
            Sabotagedoel[] doelen = _data.sabotage ?? Array.Empty<Sabotagedoel>();
            if (doelen.Length == 0) Stijl.LeegRegel(ref ry, w, T("geen_sabotage"));
            foreach (Sabotagedoel doel in doelen)
            {
                string knop = T("saboteren", Opmaak.Geld(doel.prijs));
                // Below 520 the button goes under the text, otherwise it sits at the right edge.
                // The text width then leaves room for the button: w - 36 minus the button width.
                bool smal = w < 520f;
                float naar = smal ? w - 24f : w - 36f - Knopbreedte(knop);
                string regel = T("sabotage_regel", doel.soort_naam, doel.eigenaar, doel.wijk, doel.kans) +
                               (string.IsNullOrEmpty(doel.reden) ? "" : "  " + Rood(doel.reden));
                float h = Regel(12f, ry, naar, regel, Stijl.Tekst);
                float ky = smal ? ry + h + 4f : ry;
                if (Knop(new Rect(smal ? 12f : w - 12f - Knopbreedte(knop), ky, Knopbreedte(knop), 28f), knop, doel.kan))
                    Actie($"/api/sporen/sabotage/{doel.pand}");
                // A narrow row takes the text height plus 36 for the button below it. A wide row
                // is at least 30 high.
                ry += (smal ? h + 36f : Mathf.Max(h, 30f)) + 4f;
            }
            return ry + 8f;
        }
        /// <summary>
        /// Draws offers for sale first, then the knowledge the player owns, with one shared
        /// recipient field and price field for the share and sell buttons.
        /// </summary>
        private float TekenKennis(float ry, float w)
        {
            ry += Regel(12f, ry, w - 24f, "<i>" + T("kennis_uitleg") + "</i>") + 8f;

            var aanbod = _data.aanbiedingen ?? Array.Empty<Weet>();
            // The offers heading appears only when there is at least one offer.
            if (aanbod.Length > 0)
            {
                Stijl.SectieKop(ref ry, w, T("aanbiedingen"));
                foreach (Weet a in aanbod)
                {
                    ry += Regel(12f, ry, w - 24f,
                        a.over + "  " + Grijs(T("aanbod_regel", a.daad, a.bron, a.uur)), Stijl.Tekst) + 2f;
                    // Buying needs cash at least the price. Refusing is always enabled, apart from
                    // the busy check.
                    int keus = Knoppen(24f, ref ry, w - 36f,
                        new[] { T("kopen", Opmaak.Geld(a.prijs)), T("weigeren") },
                        new[] { _data.geld >= a.prijs, true });
                    if (keus == 0) Actie($"/api/sporen/aanbod/{a.id}/aannemen");
                    else if (keus == 1) Actie($"/api/sporen/aanbod/{a.id}/weigeren");
                    ry += 4f;
                }
            }

            Stijl.SectieKop(ref ry, w, T("kennis"));
            var kennis = _data.kennis ?? Array.Empty<Weet>();
            // Without knowledge the recipient and price fields are not drawn at all.
            if (kennis.Length == 0) { Stijl.LeegRegel(ref ry, w, T("geen_kennis")); return ry; }

            _kennisAan = Veld(12f, ref ry, w - 24f, T("met"), _kennisAan);
            // The price field is capped at 9 characters, so any number typed fits in a long.
            _prijs = Veld(12f, ref ry, w - 24f, T("prijs"), _prijs, 9);
            // A failed parse leaves prijs at 0, and so does an empty field. A price of 0 or below
            // disables selling and hides the amount from the label.
            long.TryParse(_prijs, out long prijs);

            foreach (Weet k in kennis)
            {
                string rij = k.over + (k.berucht ? "  " + Rood("<size=11>" + T("berucht") + "</size>") : "") +
                             "  " + Grijs(k.daad + " · " + k.bron);
                ry += Regel(12f, ry, w - 24f, rij, Stijl.Tekst) + 2f;
                // Sharing and selling both need a recipient. Selling also needs a positive price.
                bool klaar = !string.IsNullOrWhiteSpace(_kennisAan);
                int keus = Knoppen(24f, ref ry, w - 36f,
                    new[] { T("delen"), T("verkopen") + (prijs > 0 ? " (" + Opmaak.Geld(prijs) + ")" : "") },
                    new[] { klaar, klaar && prijs > 0 });
                // Sharing sends the default prijs of 0, and selling sends the parsed price.
                if (keus == 0) Actie($"/api/sporen/kennis/{k.id}/delen",
                    new DeelBody { straatnaam = _kennisAan.Trim() });
                else if (keus == 1) Actie($"/api/sporen/kennis/{k.id}/verkopen",
                    new DeelBody { straatnaam = _kennisAan.Trim(), prijs = prijs });
                ry += 4f;
            }
            return ry + 8f;
        }
        /// <summary>
        /// Maps a zone name to a colour. Any unrecognised zone is grey.
        /// </summary>
        private static Color ZoneKleur(string zone) => zone switch
        {
            "onder" => Stijl.Groen,
            "doelwit" => Stijl.Rood,
            "op" => Stijl.Goud,
            _ => Stijl.Grijs,
        };

        /// <summary>
        /// Static and independent of the screen's state. The caller passes the start y and the
        /// width and gets the y below the last line back. Texts follow the current language through
        /// T. With a null radar or an empty zone nothing is drawn and y comes back unchanged.
        /// </summary>
        public static float TekenRadar(float ry, float w, RadarIk r)
        {
            if (r == null || string.IsNullOrEmpty(r.zone)) return ry;
            Stijl.SectieKop(ref ry, w, T("radar"));

            // ToHtmlStringRGB returns the hex digits without a '#', so the rich-text tags below
            // add it.
            string kleur = ColorUtility.ToHtmlStringRGB(ZoneKleur(r.zone));
            GUI.Label(new Rect(12f, ry, w - 24f, 26f),
                $"<size=22><color=#{kleur}>{r.waarde}</color></size>  <color=#{kleur}>{r.zone_naam}</color>",
                Stijl.KopRegel);
            ry += 30f;

            float balk = Mathf.Min(w - 24f, 560f);
            var bnd = new Rect(12f, ry, balk, 10f);
            Stijl.Vlak(bnd, new Color(1f, 1f, 1f, 0.06f));
            float x = bnd.x;
            // The three shares are laid end to end, each at its percentage of the bar width. With
            // balk 500 and shares 50, 40 and 30, the widths are 250 and 200, and the third, 150,
            // is cut to the 50 that remains.
            foreach ((int deel, Color k) in new (int, Color)[]
            {
                (r.deel_hitte, Stijl.Rood), (r.deel_zicht, Stijl.Goud), (r.deel_vrees, Stijl.Wit),
            })
            {
                float bb = balk * Mathf.Clamp01(deel / 100f);
                if (x + bb > bnd.xMax) bb = bnd.xMax - x;
                if (bb > 0f) Stijl.Vlak(new Rect(x, bnd.y, bb, bnd.height), new Color(k.r, k.g, k.b, 0.8f));
                x += bb;
            }
            // Waar de drempels zitten, zodat het getal ergens op uitkomt
            foreach (int g in r.grenzen ?? Array.Empty<int>())
                Stijl.Vlak(new Rect(bnd.x + balk * g / 100f, bnd.y - 3f, 1f, bnd.height + 6f), Stijl.Wit);
            // Moves past the 10-high bar and the threshold ticks that stick out 3 above and below
            // it.
            ry += 16f;

            ry += Regel(12f, ry, w - 24f, Grijs(T("radar_delen", r.hitte, r.zicht, r.vrees)), Stijl.KleinRegel) + 2f;
            ry += Regel(12f, ry, w - 24f, r.zone_uitleg) + 2f;
            foreach (string gevolg in r.gevolgen ?? Array.Empty<string>())
                ry += Regel(12f, ry, w - 24f, $"<color=#{kleur}>·</color> " + gevolg) + 2f;
            ry += 8f;

            Stijl.SectieKop(ref ry, w, T("vrees"));
            string vrees = T("vrees_regel", r.vrees_hier) +
                           (r.vrees_netwerk > 0 ? "  ·  " + T("vrees_netwerk", r.vrees_netwerk) : "");
            ry += Regel(12f, ry, w - 24f, vrees, Stijl.KopRegel) + 2f;
            // The fear bar is filled to vrees_hier/100, so the value is read on a 0 to 100 scale.
            Stijl.Balk(new Rect(12f, ry, balk, 4f), r.vrees_hier / 100f, Stijl.Wit);
            ry += 10f;
            ry += Regel(12f, ry, w - 24f, r.vrees_uitleg) + 8f;

            Stijl.SectieKop(ref ry, w, T("stigma"));
            ry += Regel(12f, ry, w - 24f,
                T("stigma_regel", r.stigma, r.stigma_effectief, r.stigma_bodem), Stijl.KopRegel) + 2f;
            // The stigma bar is filled to stigma/100. The effective value and the floor appear
            // only in the text line above it.
            Stijl.Balk(new Rect(12f, ry, balk, 4f), r.stigma / 100f, Stijl.Rood);
            ry += 10f;
            ry += Regel(12f, ry, w - 24f, r.stigma_uitleg) + 8f;
            return ry;
        }
    }
}
