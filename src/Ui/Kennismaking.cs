/*
 * Keeps, per player street name, the set of onboarding steps and screens already seen, stored
 * comma-joined in PlayerPrefs under "kennis_" plus that name. Bijwerken must run with each fresh
 * server state before the visibility checks: it loads or seeds the set when the player changes,
 * then marks Aanbod and Doen from that state. KlussenZichtbaar and MeerZichtbaar return true once
 * their conditions hold and record the step through Zet, so the result stays true afterwards.
 * Geopend queues a one-off explanation that TekenEersteKeer draws. The static Aanwijzing draws a
 * pulsing hint and publishes its area through LaatsteVak.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Ui
{
    /// <summary>
    /// Bewaart per speler welke onderdelen van het spel die al gebruikt heeft, en
    /// vertelt daarom of hij een nieuw scherm eerst moet leren kennen.
    /// </summary>
    public sealed class Kennismaking
    {
        /// <summary>
        /// Seconds, counted from the first InBeeld call, after which Klussen shows even if nothing
        /// else happened.
        /// </summary>
        public const float KlussenNa  = 75f;
        /// <summary>
        /// Step keys go into the saved set as they are, so none may contain a comma, since Bewaar
        /// joins the set with commas and loading splits on them.
        /// </summary>
        public const string Klussen   = "klussen";
        public const string Meer      = "meer";
        public const string Aanbod    = "aanbod";
        public const string Doen      = "doen";
        public const string Innen     = "innen";
        public const string MeerOpen  = "meer_open";
        public const string Loopbaan  = "loopbaan";

        /// <summary>
        /// When true, Gedaan reports every step as done and Geopend queues nothing, so no
        /// onboarding appears.
        /// </summary>
        public bool Uit;   // handig tijdens QA, anders denkt elke test dat het een nieuwe speler is

        /// <summary>
        /// Holds the step keys plus "scherm_"+name entries from Geopend; a HashSet, so a step is
        /// stored at most once.
        /// </summary>
        private readonly HashSet<string> _gedaan = new HashSet<string>();
        /// <summary>
        /// Street name whose set is loaded; until Bijwerken sets it, Bewaar writes nothing.
        /// </summary>
        private string _van;
        /// <summary>
        /// Negative means InBeeld has not run yet for this player, which disables the timed reveal
        /// of Klussen.
        /// </summary>
        private float _start = -1f;
        /// <summary>
        /// Becomes true while an offer is present; a later Bijwerken call without an offer then
        /// marks Aanbod done.
        /// </summary>
        private bool _aanbodGezien;
        /// <summary>
        /// Empty means no explanation is pending; otherwise the screen name whose "eerst_" text is
        /// drawn.
        /// </summary>
        private string _eerste = "";   // scherm waarvan de uitleg net in beeld is
        /// <summary>
        /// Realtime at which _eerste was set; TekenEersteKeer fades in from here.
        /// </summary>
        private float _eersteSinds;

        // ----------------------------------------------------------- teksten

        /// <summary>Alle sleutels van de teksttabel in de gekozen taal.</summary>
        public static IEnumerable<string> Sleutels(bool nl)
              => (nl ? NlTeksten : EnTeksten).Keys;

        /// <summary>
        /// Any language other than "nl" reads the English table; an unknown key gives "", which
        /// callers treat as "nothing to show".
        /// </summary>
        private static string T(string sleutel)
        {
            var tabel = Taal.Huidig == "nl" ? NlTeksten : EnTeksten;
            return tabel.TryGetValue(sleutel, out var s) ? s : "";
        }

        /// <summary>
        /// Keys starting "hint_" serve Aanwijzing and keys starting "eerst_" plus a screen name
        /// serve Geopend; a screen without such a key never gets an explanation.
        /// </summary>
        private static readonly Dictionary<string, string> NlTeksten = new Dictionary<string, string>
        {
            ["hint_aanbod"]  = "Iemand wil iets van je. Ja, nee of later: je bent niemand iets verschuldigd.",
            ["hint_doen"]    = "Tik op Doen. Klein beginnen; de straat vergeet snel.",
            ["hint_innen"]   = "Wat je verdiende, haal je zelf op.",
            ["hint_meer"]    = "Hier ligt de rest. Het groeit met je mee.",
            ["hint_loopbaan"]  = "Je rank laat een vak toe. Kies het onder Meer.",
            ["eerst_loopbaan"] = "Je vak bepaalt wat je leert en wat het oplevert. Kies er een zodra je rank het toelaat.",
            ["eerst_heler"]    = "Gereedschap opent nieuwe klussen. Koop het goedkoopste dat bij je werk past.",
            ["eerst_gevecht"]  = "Anderen beroven of je eigen spullen beschermen. Kijk eerst wie er zwakker is dan jij.",
            ["eerst_zwaar"]    = "Harder werk: dreigen tot de granaat, ontvoeren met je crew. Luid levert op, maar iedereen kijkt.",
            ["eerst_panden"]   = "Een zaak verdient door terwijl jij slaapt. Begin met de goedkoopste die hier past.",
            ["eerst_organisatie"] = "Mensen die voor je werken. Neem eerst één iemand aan, voor werk dat je zelf al kent.",
            ["eerst_markt"]    = "Wat spul hier kost en waar het meer opbrengt. Eerst kijken; kopen komt later.",
            ["eerst_invloed"]  = "Wie in je wijk de touwtjes heeft. Omkopen maakt het stiller; begin bij de wijkagent.",
            ["eerst_vrienden"] = "Mensen die je vertrouwt. Voeg iemand toe met zijn straatnaam; samen gaan grotere klussen open.",
            ["eerst_familia"]  = "Je clan: een kluis, een stem en mensen achter je. Kijk wat er voor jou klaarligt.",
            ["eerst_prikbord"] = "Wat je zelf niet doet, hang je hier op. Wat een ander niet doet, neem je aan. Met een borg, dus eerlijk.",
            ["eerst_territorium"] = "Welke straten van wie zijn. Een pand in een wijk is je eerste vlag.",
            ["eerst_opdrachten"]  = "De kopstukken van je stad hebben werk. Neem er één aan en meld je in hun wijk.",
            ["eerst_oorlog"]  = "Clan tegen clan. Kijk eerst wie er tegenover je staat, dan pas wat je inzet.",
            ["eerst_kartel"]  = "Grote ladingen, samen betaald en samen verdeeld. Kijk eerst wie er al in zit.",
            ["eerst_netwerk"]   = "Wie je kent: agenten, ambtenaren, tussenpersonen. Een eerste contact begint met een praatje.",
            ["eerst_identiteit"] = "Je naam, je papieren, wie je zoekt. Valse papieren maken je minder vindbaar.",
            ["eerst_bezit"]     = "Wat je beschermt: een advocaat, beveiliging. Begin met een advocaat op retainer.",
            ["eerst_imperium"]  = "Koop een zaak of bouw er een, zet er personeel in, en laat je mensen het werk doen.",
            ["eerst_voorraad"]  = "Wat je lab maakt, verkoop je hier: in bulk, zelf op de hoek, of via een dealer die het voor je doet.",
            ["eerst_logboek"]   = "Alles wat je deed en wat het opleverde, en wat er buiten jou om gebeurde.",
            ["eerst_ranglijst"] = "Wie er boven je staat, en wie niemand kent. Hoe stiller, hoe slimmer.",
            ["eerst_kaart"]     = "Je stad van boven. Tik een wijk om te zien wat er speelt; de jouwe is goud.",
        };

        /// <summary>
        /// A key present in only one table shows its text only in that language, because T returns
        /// "" for the other.
        /// </summary>
        private static readonly Dictionary<string, string> EnTeksten = new Dictionary<string, string>
        {
            ["hint_aanbod"]  = "Someone wants something from you. Yes, no or later: you owe nobody anything.",
            ["hint_doen"]    = "Tap Do it. Start small; the street forgets fast.",
            ["hint_innen"]   = "What you earned, you collect yourself.",
            ["hint_meer"]    = "The rest is in here. It grows with you.",
            ["hint_loopbaan"]  = "Your rank allows a trade now. Pick it under More.",
            ["eerst_loopbaan"] = "Your trade decides what you learn and what it pays. Pick one as soon as your rank allows.",
            ["eerst_heler"]    = "Tools open up new jobs. Buy the cheapest thing that fits your work.",
            ["eerst_gevecht"]  = "Rob others or guard what's yours. First see who is weaker than you.",
            ["eerst_zwaar"]    = "Heavier work: threats up to the grenade, kidnapping with your crew. Loud pays, but everyone watches.",
            ["eerst_panden"]   = "A business earns while you sleep. Start with the cheapest one that fits here.",
            ["eerst_organisatie"] = "People who work for you. Hire one first, for work you already know yourself.",
            ["eerst_markt"]    = "What goods cost here and where they fetch more. Look first; buying comes later.",
            ["eerst_invloed"]  = "Who pulls the strings in your neighbourhood. Bribes keep things quiet; start with the beat cop.",
            ["eerst_vrienden"] = "People you trust. Add someone by street name; together, bigger jobs open up.",
            ["eerst_familia"]  = "Your clan: a vault, a voice and people behind you. See what's waiting for you.",
            ["eerst_prikbord"] = "What you don't do yourself, you pin up here. What others won't do, you take. Held in escrow, so it's fair.",
            ["eerst_territorium"] = "Which streets belong to whom. A property in a neighbourhood is your first flag.",
            ["eerst_opdrachten"]  = "The bosses of your city have work. Take one job and report in their neighbourhood.",
            ["eerst_oorlog"]  = "Clan against clan. First see who stands across from you, then what you stake.",
            ["eerst_kartel"]  = "Big shipments, paid together and split together. First see who's already in.",
            ["eerst_netwerk"]   = "Who you know: cops, officials, middlemen. A first contact starts with small talk.",
            ["eerst_identiteit"] = "Your name, your papers, who's looking for you. Fake papers make you harder to find.",
            ["eerst_bezit"]     = "What protects you: a lawyer, security. Start with a lawyer on retainer.",
            ["eerst_imperium"]  = "Buy a business or build one, staff it, and let your people do the work.",
            ["eerst_voorraad"]  = "Sell what your lab makes here: in bulk, on the corner yourself, or through a dealer who does it for you.",
            ["eerst_logboek"]   = "Everything you did and what it paid, and what happened without you.",
            ["eerst_ranglijst"] = "Who stands above you, and who nobody knows. The quieter, the smarter.",
            ["eerst_kaart"]     = "Your city from above. Tap a neighbourhood to see what's going on; yours is gold.",
        };

        /// <summary>Werkt de onthouden stappen bij met wat de server nu zegt.</summary>
        public void Bijwerken(Net.Ik ik)
        {
            // A null state changes nothing, not even the loaded player.
            if (ik == null) return;

            // Runs on the first call (when _van is null) and whenever the player changes, so one
            // player's steps never carry over to another.
            if (_van != ik.straatnaam)
            {
                _van = ik.straatnaam;
                _gedaan.Clear();
                _start = -1f;
                _aanbodGezien = false;

                // A stored entry, even an empty one, wins over the seeding below.
                if (PlayerPrefs.HasKey(Sleutel))
                {
                    // Splitting "klussen,meer" gives two steps; an empty string splits to a single
                    // "", which the length check skips.
                    foreach (var s in PlayerPrefs.GetString(Sleutel, "")
                                                 .Split(','))
                        if (s.Length > 0) _gedaan.Add(s);
                }
                else if (ik.rank_nr > 1 || (ik.laatste != null && ik.laatste.aanwezig))
                {
                    // Al verder dan net begonnen: de basis hoeft niet meer
                    // aangeleerd te worden.
                    foreach (var s in new[] { Klussen, Meer, Aanbod, Doen, Innen, MeerOpen })
                        _gedaan.Add(s);
                    // Saving the seeded basics means the next load takes the PlayerPrefs branch
                    // instead of re-evaluating rank.
                    Bewaar();
                }
            }

            // Aanbod counts as learned only once an offer has been seen and later gone: present on
            // one call, absent on the next.
            if (ik.aanbod != null && ik.aanbod.aanwezig) _aanbodGezien = true;
            else if (_aanbodGezien)                      Zet(Aanbod);

            // Doen is bekend zodra er een klus loopt of er al een uitslag is.
            if (ik.klus.actief || (ik.laatste != null && ik.laatste.aanwezig))
                Zet(Doen);
        }

        /// <summary>
        /// Uit overrides the stored set, so with it on every step reads as done.
        /// </summary>
        public bool Gedaan(string stap) => Uit || _gedaan.Contains(stap);

        public void Zet(string stap)
        {
            // HashSet.Add returns false for a duplicate, so Bewaar only writes when the set
            // actually grows.
            if (_gedaan.Add(stap)) Bewaar();
        }

        /// <summary>
        /// Same key format that Vergeet deletes, so the two stay in step.
        /// </summary>
        private string Sleutel => "kennis_" + _van;

        /// <summary>Voor tests: "doe alsof dit de eerste keer is", zonder de app te herbouwen.</summary>
        public static void Vergeet(string straatnaam)
            => PlayerPrefs.DeleteKey("kennis_" + straatnaam);

        private void Bewaar()
        {
            // Without a loaded player the step stays in memory only.
            if (string.IsNullOrEmpty(_van)) return;
            // Set order is irrelevant because loading puts the entries back into a set.
            PlayerPrefs.SetString(Sleutel, string.Join(",", _gedaan));
            // Flushes right away, so a step survives the app being killed.
            PlayerPrefs.Save();
        }

        // ------------------------------------------------------------ Klussen

        /// <summary>
        /// Onthoudt wanneer het scherm voor het eerst in beeld kwam: na
        /// <see cref="KlussenNa"/> seconden rondkijken verschijnt Klussen ook zonder
        /// dat er iets gebeurde.
        /// </summary>
        public void InBeeld()
        {
            // Only the first call sets the start; later calls keep it, so the KlussenNa delay runs
            // from the first showing. Realtime ignores Time.timeScale.
            if (_start < 0f) _start = Time.realtimeSinceStartup;
        }

        public bool KlussenZichtbaar(Net.Ik ik, bool aanbodWeg)
        {
            // Once recorded, Klussen stays visible without rechecking.
            if (Gedaan(Klussen)) return true;
            // Any one condition suffices; e.g. InBeeld at 10 s and a check at 86 s gives 76 > 75,
            // so visible.
            bool zichtbaar = ik.klus.actief
                          || Gedaan(Doen) || Gedaan(Aanbod)
                          || (_aanbodGezien && aanbodWeg)
                          || (_start >= 0f && Time.realtimeSinceStartup - _start > KlussenNa);
            // Recording the step makes the reveal permanent, including across sessions.
            if (zichtbaar) Zet(Klussen);
            return zichtbaar;
        }

        // --------------------------------------------------------------- Meer

        /// <summary>
        /// Pas zichtbaar als er een uitslag is die niet meer in beeld staat en er
        /// geen klus loopt.
        /// </summary>
        public bool MeerZichtbaar(Net.Ik ik, bool uitslagInBeeld)
        {
            // Once recorded, Meer stays visible.
            if (Gedaan(Meer)) return true;
            // Needs an existing result that is no longer on screen and no running job; a result
            // still in view keeps Meer hidden.
            bool zichtbaar = ik.laatste != null && ik.laatste.aanwezig
                          && !uitslagInBeeld && !ik.klus.actief;
            if (zichtbaar) Zet(Meer);
            return zichtbaar;
        }

        // ---------------------------------------- eerste keer in een scherm

        /// <summary>Komt een scherm voor het eerst in beeld: eenmalig onthouden dat dit
        /// scherm bekend is en de korte uitleg onderaan laten verschijnen.</summary>
        public void Geopend(string scherm)
        {
            // The "scherm_" prefix keeps screen entries apart from step keys in the same set.
            var sleutel = "scherm_" + scherm;
            // A screen without text in the current language is not recorded, so it can still get
            // its explanation later, for example after a language switch.
            if (Uit || _gedaan.Contains(sleutel) || T("eerst_" + scherm).Length == 0) return;
            Zet(sleutel);
            // Only one explanation is pending at a time; opening another new screen replaces it.
            _eerste = scherm;
            _eersteSinds = Time.realtimeSinceStartup;
        }

        public void TekenEersteKeer(float breedte, bool open)
        {
            // Nothing queued, so nothing drawn.
            if (_eerste.Length == 0) return;
            // Het scherm dat deze melding opriep is alweer verdwenen: de melding weg,
            // niet op het volgende achterblijven.
            if (!open) { _eerste = ""; return; }
            string tekst = T("eerst_" + _eerste);
            // Alpha rises from 0 to 1 over 0.6 s; 0.3 s after Geopend it is 0.5.
            float a = Mathf.Clamp01((Time.realtimeSinceStartup - _eersteSinds) / 0.6f);
            // Text width plus 56 for the diamond and margins, but at most 40 less than the given
            // width; the strip is centred.
            float w = Mathf.Min(Stijl.Breedte(tekst, Stijl.Tekst) + 56f, breedte - 40f);
            // A 24-high strip whose top sits 28 above Basishoogte, the bottom of the GUI area.
            var r = new Rect(breedte / 2f - w / 2f, Stijl.Basishoogte - 28f, w, 24f);
            // GUI.color tints all later drawing, so the faded colour is restored at the end.
            var oud = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, a);
            Stijl.Vlak(r, new Color(0.055f, 0.047f, 0.039f, 0.96f));
            Stijl.Vlak(new Rect(r.x, r.y, r.width, 1f), Stijl.Rand);
            GUI.Label(new Rect(r.x + 14f, r.y + 2f, 20f, 20f), "<color=#c9a24f>◆</color>", Stijl.Tekst);
            GUI.Label(new Rect(r.x + 34f, r.y + 2f, r.width - 44f, 20f),
                      Stijl.Afkappen(tekst, Stijl.Tekst, r.width - 44f), Stijl.Tekst);
            GUI.color = oud;
        }

        // ------------------------------------------- aanwijzing bij een doel

        /// <summary>
        /// Het vak dat de laatste aanwijzing (doel plus tekst) besloeg. Alleen geldig
        /// tot twee frames na het tekenen; daarna <c>Rect.zero</c>.
        /// </summary>
        public static Rect LaatsteVak
        {
            // Valid for the drawing frame and two more: drawn on frame 100, it reads back on 100
            // to 102 and Rect.zero from 103.
            get => Time.frameCount - _laatsteFrame <= 2 ? _laatsteVak : Rect.zero;
            private set { _laatsteVak = value; }
        }

        /// <summary>Tekent een korte tekst naast een vak of knop, met een pulserend
        /// kader om het doel – bovenop de normale tekening (aanroepen nadat de knop al
        /// geplaatst is).</summary>
        public static void Aanwijzing(Rect doel, string sleutel, Kant kant)
        {
            // With no text or a zero-width target nothing is drawn and LaatsteVak keeps its old
            // frame, so it expires.
            string tekst = T(sleutel);
            if (tekst.Length == 0 || doel.width <= 0f) return;
            // Created on the first call and reused by every later hint.
            if (_hint == null)
            {
                _hint = new GUIStyle(Stijl.Tekst)
                {
                    wordWrap = true, fontSize = 14,
                    alignment = TextAnchor.MiddleLeft,
                };
                _hint.normal.textColor = Stijl.GoudLicht;
            }
            float tijd = Time.realtimeSinceStartup;
            // Pulse runs between 0 and 1, one cycle about every 1.96 s.
            float puls = 0.5f + 0.5f * Mathf.Sin(tijd * 3.2f);

            var doelKader = doel;
            // The frame grows 3 to 5 units past the target on each side.
            float marge = 3f + 2f * puls;
            doelKader.xMin -= marge;   doelKader.yMin -= marge;
            doelKader.xMax += marge;   doelKader.yMax += marge;
            // Same gold as Stijl.Goud with alpha between 0.45 and 0.95 following the pulse.
            var kleur = new Color(Stijl.Goud.r, Stijl.Goud.g, Stijl.Goud.b, 0.45f + 0.5f * puls);
            // Een eigen lijn per zijde i.p.v. één doorlopend vak.
            Stijl.Vlak(new Rect(doelKader.x, doelKader.y, doelKader.width, 2f), kleur);
            Stijl.Vlak(new Rect(doelKader.x, doelKader.yMax - 2f, doelKader.width, 2f), kleur);
            Stijl.Vlak(new Rect(doelKader.x, doelKader.y, 2f, doelKader.height), kleur);
            Stijl.Vlak(new Rect(doelKader.xMax - 2f, doelKader.y, 2f, doelKader.height), kleur);

            // At most 260 wide; height is measured at the label width (breedte - 24) plus 7 above
            // and 7 below.
            float breedte = Mathf.Min(260f, Stijl.Breedte(tekst, _hint) + 28f);
            float hoogte = Stijl.Hoogte(tekst, _hint, breedte - 24f) + 14f;
            // A ±3 bob with a period of π seconds, vertical for Boven and Onder, horizontal for
            // Links and Rechts.
            float wip = 3f * Mathf.Sin(tijd * 2f);
            Rect r;
            // Rechts falls to the default, which places the box to the right of the target.
            switch (kant)
            {
                case Kant.Boven: r = new Rect(doelKader.center.x - breedte / 2f, doelKader.y - hoogte - 8f + wip,
                                             breedte, hoogte); break;
                case Kant.Onder: r = new Rect(doelKader.center.x - breedte / 2f, doelKader.yMax + 8f + wip,
                                             breedte, hoogte); break;
                case Kant.Links: r = new Rect(doelKader.x - breedte - 10f + wip, doelKader.center.y - hoogte / 2f,
                                             breedte, hoogte); break;
                default:         r = new Rect(doelKader.xMax + 10f + wip, doelKader.center.y - hoogte / 2f,
                                             breedte, hoogte); break;
            }
            // The upper bound is the screen width in GUI units where the height equals
            // Basishoogte; Max(1, …) avoids dividing by a zero height.
            r.x = Mathf.Clamp(r.x, 8f, Screen.width * Stijl.Basishoogte / Mathf.Max(1, Screen.height) - 8f - breedte);
            // Keeps the box at least 8 units from the top and bottom of the GUI area.
            r.y = Mathf.Clamp(r.y, 8f, Stijl.Basishoogte - 8f - hoogte);

            Stijl.Vlak(r, new Color(0.055f, 0.047f, 0.039f, 0.95f));
            Stijl.Vlak(new Rect(r.x, r.y, 2f, r.height), Stijl.Goud);
            // Inset 14 from the left, clear of the 2-wide gold bar, and 7 from the top, matching
            // the padding used for the height.
            GUI.Label(new Rect(r.x + 14f, r.y + 7f, breedte - 24f, hoogte - 14f), tekst, _hint);

            // The union of box and frame, 4 taller at top and bottom, so callers can test input
            // against the whole hint.
            LaatsteVak = Rect.MinMaxRect(Mathf.Min(r.xMin, doelKader.xMin),
                                         Mathf.Min(r.yMin, doelKader.yMin) - 4f,
                                         Mathf.Max(r.xMax, doelKader.xMax),
                                         Mathf.Max(r.yMax, doelKader.yMax) + 4f);
            // Stamps the frame the getter uses to decide whether LaatsteVak is still fresh.
            _laatsteFrame = Time.frameCount;
        }

        /// <summary>Het laatst getekende aanwijsvak.</summary>
        private static Rect _laatsteVak;
        /// <summary>
        /// Starting at -10 keeps LaatsteVak at Rect.zero until the first hint is drawn.
        /// </summary>
        private static int _laatsteFrame = -10;

        /// <summary>
        /// Side of the target where Aanwijzing places its text box.
        /// </summary>
        public enum Kant { Boven, Onder, Links, Rechts }

        /// <summary>
        /// Shared by every Aanwijzing call; null until the first one.
        /// </summary>
        private static GUIStyle _hint;
    }
}
