/*
 * Shows a world as one zoomable map on an orthographic Unity camera, with countries, provinces,
 * cities, stadsdelen and wijken as flat meshes, one child GameObject per named layer. Navigation
 * methods set Huidig, call Toon to switch layer visibility and call Vlieg to set a camera target.
 * Keten first fetches through Api any country, province or city that is not yet loaded, then
 * rebuilds its Gebied list and meshes. Each frame, Update eases the camera toward the target,
 * recolours the fill layers when _kleurVuil is set, steps one level up after zooming far out, and
 * reads keyboard, wheel, touch and mouse input. KleurOp and the Filter fields drive both the mesh
 * colours and the city dots and names that OnGUI draws, and Tel counts dots under a temporary
 * filter change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VeltaVan.Net;
using VeltaVan.Ui;
using UnityEngine;

namespace VeltaVan.Kaart
{
    /// <summary>
    /// Interactieve wereldkaart. Eén plaat die tot op wijkniveau scherp blijft:
    /// bij elke zoomstap worden de vlakken van de laag eronder geladen.
    ///
    /// Zicht      Gebieden
    /// wereld    de landen
    /// land      de provincies van dit land, steden als stippen
    /// provincie de steden
    /// stad      alle wijken, met de eigen wijk belicht
    ///
    /// Kiezen gaat door te klikken of van buitenaf; de kaart vliegt dan naar
    /// die plek. Bouwt zelf zijn meshes, elk op een eigen gameobject onder dit
    /// object.
    /// </summary>
    public sealed partial class Wereldkaart : MonoBehaviour
    {
        /// <summary>
        /// Layer objects by name, created on first use by Mesh. Every other layer call goes through
        /// this map, so one name always means one child GameObject with one sort order.
        /// </summary>
        readonly Dictionary<string, MeshFilter> _lagen = new Dictionary<string, MeshFilter>();
        Api _api;
        Camera _cam;
        Material _materiaal;
        /// <summary>
        /// Target orthographic size for the eased flight in Update. Vlieg, Zoom and StopAnimatie
        /// write it, and VolgUitzoomen compares the current size against it to decide whether a
        /// flight has arrived.
        /// </summary>
        float _doelGrootte = 60f;

        /// <summary>
        /// AlleenBewegen lets Invoer pan and zoom while Interactief is off. Gepauzeerd stops all
        /// input handling and also skips OnGUI drawing.
        /// </summary>
        public bool AlleenBewegen;
        public bool Gepauzeerd;

        /// <summary>Het deel van het scherm (GUI-coördinaten) dat niet door
        /// vensters bedekt is.</summary>
        public Rect Vrij;

        /// <summary>
        /// Selected colour mode, read by LandKleur, KleurWijken, StadKleur, TekenStippen and
        /// Legenda. Mesh colours only follow a change once something sets _kleurVuil, such as Toon
        /// or FiltersVeranderd.
        /// </summary>
        public Kleur KleurOp;
        /// <summary>
        /// Set by Toon and FiltersVeranderd. Update then recolours the country, province and wijk
        /// fills once, and KleurLanden clears the flag.
        /// </summary>
        bool _kleurVuil;
        /// <summary>
        /// Raised by every FiltersVeranderd call. Tel compares it with _telVersie to throw away
        /// counts made under older filters.
        /// </summary>
        int _filterVersie;

        public KaartWereld Wereld { get; private set; }
        public KaartLand Land { get; private set; }
        public KaartProvincie Provincie { get; private set; }
        public KaartStad Stad { get; private set; }
        public StadsdeelVorm Stadsdeel { get; private set; }
        public string ContinentId { get; private set; } = "";
        /// <summary>
        /// The level on screen. Several checks compare it with &gt;= or &lt;, so they depend on the
        /// declaration order of Laag.
        /// </summary>
        public Laag Huidig { get; private set; }

        public bool Laden { get; private set; }
        public string Fout { get; private set; } = "";

        public Gebied Hover { get; private set; }

        /// <summary>
        /// Ordered from coarse to fine. Toon, ZetEigen, StipStraal, ZichtbareStippen, TekenStippen
        /// and OnGUI compare levels by this order, so inserting a value changes which layers and
        /// dots show.
        /// </summary>
        public enum Laag { Wereld, Continent, Land, Provincie, Stad, Stadsdeel }

        /// <summary>Wat de vlakken uitleggen. Geen = de neutrale kaart.</summary>
        public enum Kleur
        {
            Geen, Regio, Corruptie, Rivaliteit, Welvaart, Beleid, Product,
            Toezicht, Anonimiteit, Specialiteit, Zorg, Bekendheid, Bereik, Naam,
        }

        /// <summary>Zet de kaart op het scherm. Is de wereld er nog niet, dan
        /// wordt die eerst opgehaald.</summary>
        public void Open(Api api)
        {
            // Camera.main is read anew on every Open. Without a main camera the camera steps are
            // skipped, and Update, Vlieg and OnGUI then do nothing.
            _api = api;
            _cam = Camera.main;
            if (_cam != null)
            {
                // Staat de kaart al open (Vernieuw), dan blijft de camera van voor het openen bewaard.
                if (!gameObject.activeSelf)
                {
                    _oudeCamera = _cam.transform.position;
                    _oudeGrootte = _cam.orthographicSize;
                    _oudeAchtergrond = _cam.backgroundColor;
                }
                // With the sea colour as camera background, any place without a mesh reads as sea.
                // Sluit puts the saved background back.
                _cam.backgroundColor = Zee;
            }
            gameObject.SetActive(true);
            // One shared Sprites/Default material, made on the first Open and used by every
            // renderer that Mesh creates.
            if (_materiaal == null) _materiaal = new Material(Shader.Find("Sprites/Default"));

            // The world is fetched only while Wereld is null, so Vernieuw clears it to force a new
            // fetch. A failed fetch leaves Wereld null and records Fout without running the
            // callback.
            if (Wereld == null)
                StartCoroutine(Haal<KaartWereld>("/api/kaart/wereld", w =>
                {
                    Wereld = w;
                    // _landOpId is dropped so LandVan rebuilds its id lookup from the new country
                    // list.
                    _landOpId = null;
                    BouwLanden();
                    // With EigenWijk set, the callback builds the countries but leaves Huidig and
                    // the camera where they are.
                    if (string.IsNullOrEmpty(EigenWijk)) NaarWereld();
                }));
            else NaarWereld();
        }

        /// <summary>De kaart blijft. Sluiten haalt hem alleen van het scherm.</summary>
        public void Sluit()
        {
            // Restores the camera saved when the map was last opened from an inactive state. The
            // layer objects and all loaded data stay for the next Open.
            if (_cam != null)
            {
                _cam.transform.position = _oudeCamera;
                _cam.orthographicSize = _oudeGrootte;
                _cam.backgroundColor = _oudeAchtergrond;
            }
            gameObject.SetActive(false);
        }

        Vector3 _oudeCamera;
        float _oudeGrootte;
        Color _oudeAchtergrond;

        public void Vernieuw()
        {
            // Clearing the cached levels makes Open refetch the world. It also makes later Keten
            // calls refetch any country, province or city, because their id checks then meet null.
            Wereld = null;
            Land = null;
            Provincie = null;
            Stad = null;
            Open(_api);
        }

        // ----- Laden -------------------------------------------------------

        public void NaarWereld()
        {
            Huidig = Laag.Wereld;
            ContinentId = "";
            GekozenWijk = null;
            Toon();
            // The whole plate, x from -170 to 190 and y from -60 to 82, in the units that
            // Projectie produces.
            Vlieg(Rect.MinMaxRect(-170, -60, 190, 82));
        }

        public void NaarContinent(string id)
        {
            // An unknown id, or a world not yet loaded, leaves the map unchanged.
            var cont = Wereld?.continenten.FirstOrDefault(x => x.id == id);
            if (cont == null) return;
            Huidig = Laag.Continent;
            ContinentId = id;
            GekozenWijk = null;
            Toon();
            Vlieg(Projectie.Kader(cont.kader));
        }

        /// <summary>Naar een land, waar dan ook opgebouwd.</summary>
        public void NaarLand(string id) => StartCoroutine(Keten(id, null, null, null));
        /// <summary>
        /// NaarLand, NaarProvincie and both NaarStad overloads run Keten as a coroutine and return
        /// before any fetch finishes. Huidig and the camera change only once the needed levels are
        /// loaded.
        /// </summary>
        public void NaarProvincie(string landId, string provId) => StartCoroutine(Keten(landId, provId, null, null));
        public void NaarStad(string landId, string provId, string stadId, string wijkId = null)
            => StartCoroutine(Keten(landId, provId, stadId, wijkId));
        /// <summary>
        /// Takes its ids from a dot. A dot with a null provincie_id only reaches the country view,
        /// because Keten stops at the first null id.
        /// </summary>
        public void NaarStad(StadPunt s, string wijkId = null) => NaarStad(s.land_id, s.provincie_id, s.id, wijkId);

        /// <summary>Naar één stadsdeel zoomen, vlieg op de vlakken die er al
        /// zijn.</summary>
        public void NaarStadsdeel(string id)
        {
            // Works only on the city already loaded, and a stadsdeel id missing from
            // Stad.stadsdelen is ignored. The flight target comes from the Gebied that BouwStad
            // built, so no flight starts if that list lacks the id.
            var deel = Stad?.stadsdelen.FirstOrDefault(x => x.id == id);
            if (deel == null) return;
            Stadsdeel = deel;
            Huidig = Laag.Stadsdeel;
            Toon();
            var kader = _stadsdelen.FirstOrDefault(x => x.Id == id);
            if (kader != null) Vlieg(kader.Kader);
        }

        /// <summary>Een wijk kiezen; zo nodig eerst naar zijn stadsdeel.</summary>
        public void KiesWijk(WijkVorm w)
        {
            GekozenWijk = w;
            // A wijk in the current stadsdeel only needs Toon to move the gold highlight.
            // Otherwise NaarStadsdeel switches Stadsdeel and calls Toon itself.
            if (Stadsdeel == null || Stadsdeel.id != w.stadsdeel) NaarStadsdeel(w.stadsdeel);
            else Toon();
        }

        /// <summary>Een laag omhoog.</summary>
        public void Terug()
        {
            // Stadsdeel and Stad go up without a fetch, because Keten then finds Land and
            // Provincie already loaded. From Land it goes to the country's continent, which is
            // empty when the country is not in Wereld.landen. Laag.Wereld has no case and does
            // nothing.
            switch (Huidig)
            {
                case Laag.Stadsdeel: GekozenWijk = null; ToonStad(); break;
                case Laag.Stad: NaarProvincie(Land.id, Provincie.id); break;
                case Laag.Provincie: NaarLand(Land.id); break;
                case Laag.Land: NaarContinent(ContinentVan(Land.id)); break;
                case Laag.Continent: NaarWereld(); break;
            }
        }

        /// <summary>Het werelddeel van een land, of leeg.</summary>
        public string ContinentVan(string landId) => Wereld?.landen.FirstOrDefault(l => l.id == landId)?.continent ?? "";

        /// <summary>
        /// Walks down country, province, city, fetching a level only when the loaded one has a
        /// different id, and stops at the first null id. Each fetch must finish before the next
        /// step, because the builds and frames below read the levels above. A failed fetch ends the
        /// chain, keeps the levels above it and leaves Huidig unchanged. Example: NaarStad(a, b, c)
        /// with a and b already loaded fetches only city c.
        /// </summary>
        IEnumerator Keten(string landId, string provId, string stadId, string wijkId)
        {
            if (Land == null || Land.id != landId)
            {
                KaartLand l = null;
                // Haal is yielded as a nested enumerator, so the chain resumes only after the
                // request has answered. l stays null when the request fails.
                yield return Haal<KaartLand>("/api/kaart/land/" + landId, x => l = x);
                if (l == null) yield break;
                Land = l;
                BouwProvincies();
            }

            // ContinentId is taken from the country at every level, not only at Laag.Land.
            ContinentId = ContinentVan(landId);
            if (provId == null)
            {
                Huidig = Laag.Land;
                GekozenWijk = null;
                Toon();
                Vlieg(LandKader());
                yield break;
            }

            if (Provincie == null || Provincie.id != provId)
            {
                KaartProvincie p = null;
                yield return Haal<KaartProvincie>("/api/kaart/provincie/" + provId, x => p = x);
                if (p == null) yield break;
                Provincie = p;
                BouwSteden();
            }

            if (stadId == null)
            {
                Huidig = Laag.Provincie;
                GekozenWijk = null;
                Toon();
                // The frame goes through EchtKader with the province's midden from the country's
                // list. A province whose frame spans more than 180 degrees is therefore framed on
                // its own side only.
                Vlieg(Projectie.Kader(EchtKader(Provincie.kader,
                    Land?.provincies?.FirstOrDefault(x => x.id == Provincie.id)?.midden)));
                yield break;
            }

            if (Stad == null || Stad.id != stadId)
            {
                KaartStad s = null;
                yield return Haal<KaartStad>("/api/kaart/stad/" + stadId, x => s = x);
                if (s == null) yield break;
                Stad = s;
                BouwStad();
            }

            // Runs on every arrival, not only after a fetch, so a changed EigenWijk is drawn even
            // when the city was already loaded.
            ZetEigen();
            // A wijkId that is not in this city falls back to the whole-city view, the same as no
            // wijkId.
            var open = wijkId == null ? null : Stad.wijken.FirstOrDefault(w => w.id == wijkId);
            if (open != null)
            {
                GekozenWijk = open;
                NaarStadsdeel(open.stadsdeel);
            }
            else
            {
                GekozenWijk = null;
                ToonStad();
            }
        }

        void ToonStad()
        {
            // Stadsdeel is cleared so HuidigKader and OnGUI treat the whole city as the current
            // area.
            Huidig = Laag.Stad;
            Stadsdeel = null;
            Toon();
            Vlieg(Projectie.Kader(Stad.kader));
        }

        /// <summary>
        /// Wraps Api.Get so that Laden is true while a request is open and Fout holds the last
        /// error text. klaar runs only on success, and callers read the missing call as a null
        /// result.
        /// </summary>
        IEnumerator Haal<T>(string pad, System.Action<T> klaar)
        {
            Laden = true;
            Fout = "";
            yield return _api.Get<T>(pad,
                x => { Laden = false; klaar(x); },
                (code, tekst) => { Laden = false; Fout = tekst; });
        }

        // ----- Lagen -------------------------------------------------------

        MeshFilter Mesh(string naam, int volgorde)
        {
            // Returns the existing filter for a known name, so the sort order passed on later
            // calls is ignored and the first call decides it. A new child keeps local position
            // zero under this object and draws with the shared material, and a higher volgorde
            // draws on top.
            if (_lagen.TryGetValue(naam, out var f)) return f;
            var obj = new GameObject(naam);
            obj.transform.SetParent(transform, false);
            f = obj.AddComponent<MeshFilter>();
            var rend = obj.AddComponent<MeshRenderer>();
            rend.sharedMaterial = _materiaal;
            rend.sortingOrder = volgorde;
            _lagen[naam] = f;
            return f;
        }

        void Zet(string naam, int volgorde, Mesh mesh)
        {
            var f = Mesh(naam, volgorde);
            // Each build makes a new Mesh, so the replaced one is destroyed here rather than left
            // in memory. Each layer owns its mesh, which means a mesh passed to Zet must not also
            // sit on another layer.
            if (f.sharedMesh != null) Destroy(f.sharedMesh);
            f.sharedMesh = mesh;
        }

        void Zichtbaar(string naam, bool aan)
        {
            // Names never built are skipped, so Toon can list the city layers before any city
            // exists.
            if (_lagen.TryGetValue(naam, out var f)) f.gameObject.SetActive(aan);
        }

        // ----- Gebieden opbouwen -------------------------------------------

        /// <summary>Alle landen tegelijk.</summary>
        void BouwLanden()
        {
            // Each country becomes a Gebied with its shape and projected centre. The LandVorm is
            // kept in Data so LandKleur, Klik and Legenda-style colouring can read it back.
            _landen.Clear();
            foreach (var l in Wereld.landen)
                _landen.Add(new Gebied
                {
                    Id = l.id, Naam = l.naam, Open = l.open, Vorm = l.vorm, Data = l,
                    Midden = Projectie.Naar(l.midden[0], l.midden[1]),
                });
            // KleurLanden runs right away so the first frame already has fills. Later recolours go
            // through _kleurVuil.
            KleurLanden();
            // Borders are built once per world, and only the fill layer is rebuilt when colours
            // change.
            Zet("landen-rand", 2, Meshbouw.Randen(_landen.Select(g => (g, Grens))));
        }

        void KleurLanden()
        {
            Zet("landen", 0, Meshbouw.Vlakken(_landen.Select(g =>
                (g, LandKleur((LandVorm)g.Data)))));
            _kleurVuil = false;
        }

        /// <summary>Na een wijziging van de filters: opnieuw kleuren en de
        /// tellingen vergeten.</summary>
        public void FiltersVeranderd()
        {
            // Only marks state. The recolour happens in the next Update, and counts cached by Tel
            // are dropped on the next Tel call.
            _kleurVuil = true;
            _filterVersie++;
        }

        /// <summary>De kleur van een wijk naar het ingestelde kijkgetal.</summary>
        void KleurWijken()
        {
            // Without wijken there is nothing to colour, and the wijken layer keeps whatever mesh
            // it had.
            if (_wijken.Count == 0) return;
            Zet("wijken", 9, Meshbouw.Vlakken(_wijken.Select(g =>
            {
                var w = (WijkVorm)g.Data;
                Color c;
                switch (KleurOp)
                {
                    // Rivaliteit, Toezicht and Anonimiteit lay the scale colour 75 to 80 percent
                    // over WijkArm, so wijken stay darker than the matching country tints.
                    case Kleur.Rivaliteit: c = Color.Lerp(WijkArm, Rivaliteitskleur(w.rivaliteit), 0.75f); break;
                    case Kleur.Toezicht: c = Color.Lerp(WijkArm, Toezichtkleur(w.toezicht), 0.8f); break;
                    case Kleur.Anonimiteit: c = Color.Lerp(WijkArm, Anonimiteitskleur(w.anonimiteit), 0.8f); break;
                    case Kleur.Specialiteit: c = Specialiteitskleur(w.specialiteit); break;
                    case Kleur.Geen:
                    case Kleur.Welvaart:
                        // The neutral view and Welvaart both shade by welvaart between 0.6 and
                        // 1.6, clamped at both ends. For example, 1.1 lies halfway between WijkArm
                        // and WijkRijk.
                        c = Color.Lerp(WijkArm, WijkRijk, Mathf.InverseLerp(0.6f, 1.6f, w.welvaart)); break;
                    // Other modes show the city background from StadKleur, pulled 5 to 25 percent
                    // toward WijkArm. Welvaart 1.6 or more gives 0.05, 0.6 or less gives 0.25, and
                    // 1.1 gives 0.15.
                    default: c = Color.Lerp(StadKleur(), WijkArm, 0.25f - 0.2f * Mathf.InverseLerp(0.6f, 1.6f, w.welvaart)); break;
                }

                // Wijken that the filters reject are moved 60 percent toward the sea colour
                // instead of being hidden, so the city stays whole.
                if (!WijkDoorFilter(w)) c = Color.Lerp(c, Zee, 0.6f);
                return (g, c);
            })));
        }

        /// <summary>De achtergrond van waaruit de stad in kleur staat.</summary>
        Color StadKleur()
        {
            // Bekendheid and Naam use the city's own value when one is known. Otherwise the city
            // takes its country's LandKleur, or WijkArm when the country is not found.
            if (Stad != null && KleurOp == Kleur.Bekendheid && BekendStad.TryGetValue(Stad.id, out var b))
                return Bekendkleur(b);
            if (Stad != null && KleurOp == Kleur.Naam && NaamStad.TryGetValue(Stad.id, out var n))
                return Naamkleur(n);
            return Land != null && LandVan(Land.id) is { } l ? LandKleur(l) : WijkArm;
        }

        /// <summary>De provincies van het gekozen land.</summary>
        void BouwProvincies()
        {
            _provincies.Clear();
            foreach (var p in Land.provincies)
                _provincies.Add(new Gebied
                {
                    Id = p.id, Naam = p.naam, Open = p.open, Vorm = p.vorm, Data = p,
                    Midden = Projectie.Naar(p.midden[0], p.midden[1]),
                });
            KleurProvincies();
            Zet("provincies-rand", 5, Meshbouw.Randen(_provincies.Select(g => (g, ProvGrens))));
        }

        void KleurProvincies()
        {
            // Runs from Update on every recolour, so it must cope with no chosen country and with
            // no provinces.
            if (Land == null || _provincies.Count == 0) return;
            var l = LandVan(Land.id);
            // Kleur.Geen, or an unknown country, gives null, which ProvincieKleur turns into the
            // neutral open and closed tints. Every other mode tints all provinces with the
            // country's own LandKleur.
            var kleur = l == null || KleurOp == Kleur.Geen ? (Color?)null : LandKleur(l);
            Zet("provincies", 4, Meshbouw.Vlakken(_provincies.Select(g =>
                (g, ProvincieKleur(kleur, g.Open)))));
        }

        /// <summary>Zonder landkleur de neutrale tint; dichte provincies worden
        /// donkerder.</summary>
        public static Color ProvincieKleur(Color? land, bool open)
            => land is { } c
                ? (open ? c : Color.Lerp(c, ProvDicht, 0.35f))
                : (open ? ProvOpen : ProvDicht);

        /// <summary>De steden van de gekozen provincie.</summary>
        void BouwSteden()
        {
            // Cities are always built as open and use their punt as label centre.
            _steden.Clear();
            foreach (var s in Provincie.steden)
                _steden.Add(new Gebied
                {
                    Id = s.id, Naam = s.naam, Open = true, Vorm = s.vorm, Data = s,
                    Midden = Projectie.Naar(s.punt[0], s.punt[1]),
                });
            // All cities share one semi-transparent fill at sort order 6, and KleurOp does not
            // recolour it.
            Zet("steden", 6, Meshbouw.Vlakken(_steden.Select(g => (g, new Color(StadVlak.r, StadVlak.g, StadVlak.b, 0.8f)))));
            Zet("steden-rand", 7, Meshbouw.Randen(_steden.Select(g => (g, StadGrens))));
        }

        /// <summary>Alle wijken van de stad, plus de vlakken en de randen van
        /// de stadsdelen. De kaart zelf blijft donker, de wijken vallen ertegen
        /// af en de rand van het stadsdeel haalt ze er nog eens uit.</summary>
        void BouwStad()
        {
            // Layers 8 to 12 stack from the city fill up to the city border. The own-wijk layers
            // at 13 and 14, the list mark at 14 and 15, and the selection at 15 and 16 sit on top.
            _wijken.Clear();
            _stadsdelen.Clear();
            // The city outline has no Data and Open stays false. It is used only for the city fill
            // and border, and never in a hit test.
            var stadVak = new Gebied { Id = Stad.id, Naam = Stad.naam, Vorm = Stad.vorm };

            foreach (var d in Stad.stadsdelen)
                _stadsdelen.Add(new Gebied
                {
                    Id = d.id, Naam = d.naam, Open = true, Vorm = d.vorm, Data = d,
                    Midden = Projectie.Naar(d.midden[0], d.midden[1]),
                });
            foreach (var w in Stad.wijken)
                _wijken.Add(new Gebied
                {
                    Id = w.id, Naam = w.naam, Open = true, Vorm = w.vorm, Data = w,
                    Midden = Projectie.Naar(w.midden[0], w.midden[1]),
                });

            Zet("stad", 8, Meshbouw.Vlakken(new[] { (stadVak, WijkArm) }));
            KleurWijken();
            Zet("wijken-rand", 10, Meshbouw.Randen(_wijken.Select(g => (g, WijkGrens))));
            Zet("stadsdelen-rand", 11, Meshbouw.Randen(_stadsdelen.Select(g => (g, DeelGrens))));
            Zet("stad-rand", 12, Meshbouw.Randen(new[] { (stadVak, StadGrens) }));
            ZetEigen();
        }

        void ZetEigen()
        {
            // An EigenWijk that is not among this city's wijken gives empty meshes, which clears
            // any gold border left from another city.
            var eigen = _wijken.FirstOrDefault(g => g.Id == EigenWijk);
            Zet("eigen", 14, Meshbouw.Randen(
                eigen == null ? System.Array.Empty<(Gebied, Color)>() : new[] { (eigen, VeltaVan.Ui.Stijl.Goud) }));
            Zet("eigen-vlak", 13, Meshbouw.Vlakken(
                eigen == null ? System.Array.Empty<(Gebied, Color)>() : new[]
                { (eigen, new Color(VeltaVan.Ui.Stijl.Goud.r, VeltaVan.Ui.Stijl.Goud.g, VeltaVan.Ui.Stijl.Goud.b, 0.22f)) }));
            // Visibility is set right away because a layer that Zet creates for the first time
            // starts active.
            Zichtbaar("eigen-vlak", Huidig >= Laag.Stad);
        }

        void Toon()
        {
            // Every view change recolours on the next Update, because LandKleur depends on Huidig
            // and ContinentId.
            _kleurVuil = true;
            Markeer(null);
            // Provinces show from Laag.Land down, city fills only on the province level, and all
            // city layers from Laag.Stad down, all by the order of Laag.
            var provincies = Huidig >= Laag.Land;
            Zichtbaar("provincies", provincies);
            Zichtbaar("provincies-rand", provincies);
            var steden = Huidig == Laag.Provincie;
            Zichtbaar("steden", steden);
            Zichtbaar("steden-rand", steden);
            var stad = Huidig >= Laag.Stad;
            foreach (var naam in new[] { "stad", "wijken", "wijken-rand", "stadsdelen-rand", "stad-rand", "eigen", "eigen-vlak" })
                Zichtbaar(naam, stad);

            // De gekozen wijk licht op.
            var gekozen = _wijken.FirstOrDefault(g => GekozenWijk != null && g.Id == GekozenWijk.id);
            // The selection highlight is rebuilt on each Toon. It stays empty above the city level
            // even while GekozenWijk is set.
            var goud = new Color(VeltaVan.Ui.Stijl.Goud.r, VeltaVan.Ui.Stijl.Goud.g, VeltaVan.Ui.Stijl.Goud.b, 0.24f);
            Zet("keuze", 15, Meshbouw.Vlakken(
                gekozen == null || !stad ? System.Array.Empty<(Gebied, Color)>() : new[] { (gekozen, goud) }));
            Zet("keuze-rand", 16, Meshbouw.Randen(
                gekozen == null || !stad ? System.Array.Empty<(Gebied, Color)>() : new[] { (gekozen, VeltaVan.Ui.Stijl.GoudLicht) }));
            // Hover and its mesh are cleared so a highlight from the previous level cannot linger.
            // Invoer sets it again on the next frame the pointer is over the map.
            Hover = null;
            Zet("hover", 13, Meshbouw.Vlakken(System.Array.Empty<(Gebied, Color)>()));
        }

        string _gemarkeerd;

        /// <summary>De kleur van een land naar het ingestelde kijkgetal.</summary>
        Color LandKleur(LandVorm l)
        {
            // The checks run in order: closed countries, then countries outside the chosen
            // continent, then filter rejects. Each of these gets a fixed dark tint before the
            // colour mode is applied.
            if (!l.open) return LandDicht;
            // Op een werelddeel vallen de landen erbuiten weg.
            if (Huidig == Laag.Continent && l.continent != ContinentId) return Color.Lerp(LandDicht, LandOpen, 0.15f);
            // Wat het filter buiten sluit, krijgt een gedempte tint.
            if (!LandDoorFilter(l)) return Color.Lerp(LandDicht, LandOpen, 0.25f);
            switch (KleurOp)
            {
                case Kleur.Regio:
                    // Known union ids map to fixed tints, and any other union, or none, gets the
                    // default one.
                    switch (l.unie)
                    {
                        case "europees_verbond": return Hex("2f4a6b");
                        case "midden_amerikaans_verbond": return Hex("5b3f63");
                        case "andesverbond": return Hex("6b4f2f");
                        case "zuidelijk_verbond": return Hex("2f6b55");
                        default: return Hex("3a3f47");
                    }
                case Kleur.Corruptie:
                    // Corruption from 15 to 85 maps onto 0 to 1 and runs through three colour
                    // stops, with the middle stop at 50. For example, 32.5 gives 0.25, which is
                    // halfway between the first and middle colour.
                    var cor = Mathf.InverseLerp(15f, 85f, l.corruptie);
                    return cor < 0.5f ? Color.Lerp(Hex("2f5d3f"), Hex("4a4b50"), cor * 2f)
                                      : Color.Lerp(Hex("4a4b50"), Hex("7a2f2f"), (cor - 0.5f) * 2f);
                case Kleur.Rivaliteit: return Rivaliteitskleur(l.rivaliteit);
                case Kleur.Zorg: return Zorgkleur(l.zorg);
                case Kleur.Bekendheid:
                    return BekendLand.TryGetValue(l.id, out var b) ? Bekendkleur(b) : Hex("2e3033");
                case Kleur.Naam:
                    return NaamLand.TryGetValue(l.id, out var n) ? Naamkleur(n) : Hex("2e3033");
                case Kleur.Bereik:
                    // Bereik needs a table for KleurProduct in ExportKans and an entry for this
                    // country. If either is missing, the country gets the no-data tint.
                    return ExportKans.TryGetValue(KleurProduct ?? "", out var m) && m.TryGetValue(l.id, out var k)
                        ? Bereikkleur(k)
                        : Hex("2e3033");
                // Country supervision and anonymity are stretched so that 25 maps to 0 and 75 to
                // 100 before the shared scale. Wijken and dots pass their raw value instead.
                case Kleur.Toezicht: return Toezichtkleur(Mathf.Lerp(0f, 100f, Mathf.InverseLerp(25f, 75f, l.toezicht)));
                case Kleur.Anonimiteit: return Anonimiteitskleur(Mathf.Lerp(0f, 100f, Mathf.InverseLerp(25f, 75f, l.anonimiteit)));
                // Income is shown on a scale from 2000 to 80000, clamped at both ends, so 41000
                // lands halfway.
                case Kleur.Welvaart: return Color.Lerp(Hex("4f3a2a"), Hex("2f5478"), Mathf.InverseLerp(2000f, 80000f, l.inkomen));
                case Kleur.Beleid:
                    switch (l.beleid)
                    {
                        case "gedoogd": return Hex("2f5a3a");
                        case "deels_legaal": return Hex("4f5a2f");
                        default: return Hex("5a3030");
                    }
                case Kleur.Product:
                    return Productkleur(Productrol(l, KleurProduct));
                default:
                    return LandOpen;
            }
        }

        /// <summary>Wat dit land met het gekozen product doet.</summary>
        public enum Rol { Niets, Productie, DoorvoerEnAfzet, Doorvoer, Afzet }

        /// <summary>
        /// Roles are checked in priority order, so a country that both produces and transits a
        /// product counts as Productie. A null list counts as not containing the product.
        /// </summary>
        public static Rol Productrol(LandVorm l, string product)
        {
            if (l == null || string.IsNullOrEmpty(product)) return Rol.Niets;
            bool prod = l.productie != null && System.Array.IndexOf(l.productie, product) >= 0;
            bool door = l.doorvoer != null && System.Array.IndexOf(l.doorvoer, product) >= 0;
            bool afz = l.markt != null && System.Array.IndexOf(l.markt, product) >= 0;
            if (prod) return Rol.Productie;
            if (door && afz) return Rol.DoorvoerEnAfzet;
            if (door) return Rol.Doorvoer;
            if (afz) return Rol.Afzet;
            return Rol.Niets;
        }

        public static Color Productkleur(Rol r)
        {
            switch (r)
            {
                case Rol.Productie: return Hex("8a6a1f");
                case Rol.DoorvoerEnAfzet: return Hex("5b4a78");
                case Rol.Doorvoer: return Hex("4f4426");
                case Rol.Afzet: return Hex("2f4f78");
                default: return Hex("2e3033");
            }
        }

        /// <summary>
        /// Every active filter must pass. A specialty filter needs the wijk's specialty in the set,
        /// low supervision needs toezicht below 35, and the anonymity filter needs at least 65.
        /// </summary>
        bool WijkDoorFilter(WijkVorm w)
        {
            if (FilterSpecialiteit.Count > 0 && !FilterSpecialiteit.Contains(w.specialiteit)) return false;
            if (FilterWeinigToezicht && w.toezicht >= 35) return false;
            if (FilterAnoniem && w.anonimiteit < 65) return false;
            return true;
        }

        public bool FilterAnoniem, FilterWeinigToezicht;

        /// <summary>De kleur van een specialiteit van een wijk.</summary>
        public static Color Specialiteitskleur(string s)
        {
            switch (s)
            {
                case "villawijk": return Hex("8a6f35");
                case "uitgaanscentrum": return Hex("6b2f5a");
                case "havenkwartier": return Hex("2f4f6b");
                case "industrieterrein": return Hex("4a4a4a");
                case "financieel_district": return Hex("2f6b5a");
                case "volkswijk": return Hex("5a4a3a");
                case "universiteitswijk": return Hex("3a4f6b");
                case "handelswijk": return Hex("6b4a2f");
                case "krottenwijk": return Hex("5a2f2f");
                case "rosse_buurt": return Hex("7a2f3f");
                default: return Hex("33363b");
            }
        }

        /// <summary>Eén code per niveau, zodat het filter en het spel hetzelfde spreken.</summary>
        public static string CorruptieKlasse(int corruptie) => corruptie < 35 ? "laag" : corruptie < 60 ? "midden" : "hoog";
        /// <summary>
        /// Each boundary value belongs to the higher class. Corruptie 34 is laag, 35 midden and 60
        /// hoog; rivaliteit 24.9 is laag, 25 midden and 60 hoog. LandDoorFilter compares these
        /// codes with FilterCorruptie and FilterRivaliteit.
        /// </summary>
        public static string RivaliteitKlasse(float rivaliteit) => rivaliteit < 25 ? "laag" : rivaliteit < 60 ? "midden" : "hoog";

        /// <summary>
        /// Ranking for the dot colour in Specialiteit mode. Opvallendste returns the first entry
        /// here that the city has, so a city with several specialties gets the highest-ranked tint.
        /// </summary>
        static readonly string[] Voorrang =
        {
            "financieel_district", "rosse_buurt", "uitgaanscentrum", "havenkwartier",
            "krottenwijk", "villawijk", "handelswijk", "universiteitswijk", "industrieterrein",
        };

        /// <summary>
        /// Null when the city has no list, or when none of its specialties is ranked here.
        /// TekenStippen then draws a grey dot.
        /// </summary>
        static string Opvallendste(StadPunt s)
            => s.specialiteiten == null ? null : Voorrang.FirstOrDefault(v => System.Array.IndexOf(s.specialiteiten, v) >= 0);

        /// <summary>
        /// The square root lifts low values: n 20 lands at about 0.45 along the scale, and n 100 or
        /// more gives the full colour.
        /// </summary>
        static Color Naamkleur(float n)
            => Color.Lerp(Hex("2e2c28"), Hex("c9a24f"), Mathf.Sqrt(Mathf.Clamp01(n / 100f)));

        /// <summary>
        /// A log scale: b 0 gives the start, b 300 or more the end, and b 17 about halfway, so
        /// differences among little-known places stay visible.
        /// </summary>
        static Color Bekendkleur(float b)
            => Color.Lerp(Hex("3d3a33"), Hex("c9702f"), Mathf.Clamp01(Mathf.Log(1f + b) / Mathf.Log(301f)));

        /// <summary>
        /// Two halves around 50. Kans 20 is 40 percent of the way from the first colour to the
        /// middle one, 50 is the middle, and 95 is 90 percent of the way toward the last.
        /// </summary>
        static Color Bereikkleur(int kans)
            => kans < 50 ? Color.Lerp(Hex("7a2f2f"), Hex("4a4b50"), kans / 50f)
                         : Color.Lerp(Hex("4a4b50"), Hex("2f6b4a"), (kans - 50) / 50f);

        /// <summary>
        /// Keyed per product id, then per country id, and read with KleurProduct as the first key.
        /// Bereikkleur treats the value as 0 to 100.
        /// </summary>
        public Dictionary<string, Dictionary<string, int>> ExportKans = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// True as soon as any product has a table.
        /// </summary>
        public bool HeeftInvloed => ExportKans.Count > 0;
        /// <summary>
        /// Both take 0 to 100 and divide by 100. Color.Lerp clamps anything outside that range.
        /// </summary>
        static Color Toezichtkleur(float t) => Color.Lerp(Hex("2f5d3f"), Hex("2f4f8a"), t / 100f);
        static Color Anonimiteitskleur(float a) => Color.Lerp(Hex("6b4a2f"), Hex("4f2f6b"), a / 100f);

        static Color Zorgkleur(float z)
        {
            // Care from 40 to 90 maps onto three stops, with 65 at the middle stop, which is the
            // average entry in Legenda.
            var t = Mathf.InverseLerp(40f, 90f, z);
            return t < 0.5f ? Color.Lerp(Hex("7a2f2f"), Hex("4a4b50"), t * 2)
                            : Color.Lerp(Hex("4a4b50"), Hex("2f6b4a"), (t - 0.5f) * 2);
        }

        public static Color Rivaliteitskleur(float r)
        {
            // Rivalry from 5 to 95 runs over three stops with 50 in the middle, matching the three
            // entries in Legenda.
            var t = Mathf.InverseLerp(5f, 95f, r);
            return t < 0.5f ? Color.Lerp(Hex("2f4a5d"), Hex("4a4b50"), t * 2) : Color.Lerp(Hex("4a4b50"), Hex("8a2a2a"), (t - 0.5f) * 2);
        }

        public bool LandDoorFilter(LandVorm l)
        {
            // A product filter passes when the country produces, transits or buys any product in
            // the set.
            if (FilterProduct.Count > 0 && !FilterProduct.Any(p =>
                l.productie.Contains(p) || l.doorvoer.Contains(p)
                || (l.markt != null && l.markt.Contains(p)))) return false;
            // Empty class filters are skipped; otherwise the country's computed class must match
            // exactly. Regions are matched on the country's continent.
            if (FilterCorruptie != "" && CorruptieKlasse(l.corruptie) != FilterCorruptie) return false;
            if (FilterRivaliteit != "" && RivaliteitKlasse(l.rivaliteit) != FilterRivaliteit) return false;
            return FilterRegio.Count == 0 || FilterRegio.Contains(l.continent);
        }

        /// <summary>Een land op id, uit de landen van de wereld.</summary>
        LandVorm LandVan(string id)
        {
            // Dubbele ids mogen ToDictionary niet laten sneuvelen: de eerste wint.
            if (_landOpId == null || _landOpId.Count == 0)
                _landOpId = (Wereld?.landen ?? System.Array.Empty<LandVorm>())
                    .GroupBy(l => l.id).ToDictionary(g => g.Key, g => g.First());
            // An unknown id gives null. Callers then fall back to neutral colours or, in
            // StipDoorFilter, reject the dot.
            return _landOpId.TryGetValue(id, out var l) ? l : null;
        }
        Dictionary<string, LandVorm> _landOpId;

        /// <summary>
        /// Starts at -1 so the first Tel always clears the cache and adopts the current filter
        /// version.
        /// </summary>
        int _telVersie = -1;
        readonly Dictionary<string, int> _tellingen = new Dictionary<string, int>();

        /// <summary>Hoeveel steden door de filters komen zodra wijzig is
        /// toegepast; daarna staan de filters weer zoals ze waren. Onthouden
        /// per filterversie.</summary>
        public int Tel(string sleutel, System.Action wijzig)
        {
            // Without city dots every count is 0, and nothing is cached.
            if (Wereld?.steden == null) return 0;
            // Counts are stored per sleutel within one filter version. Callers must use a distinct
            // sleutel for each distinct wijzig, or they get an earlier count back.
            if (_telVersie != _filterVersie) { _tellingen.Clear(); _telVersie = _filterVersie; }
            if (_tellingen.TryGetValue(sleutel, out var gevonden)) return gevonden;
            // Copies of every filter that StipDoorFilter reads are taken before wijzig runs, so
            // any filter change it makes is undone afterwards. KleurOp and KleurProduct are not
            // saved.
            var product = new HashSet<string>(FilterProduct);
            var formaat = new HashSet<string>(FilterFormaat);
            var regio = new HashSet<string>(FilterRegio);
            var specialiteit = new HashSet<string>(FilterSpecialiteit);
            string corruptie = FilterCorruptie, rivaliteit = FilterRivaliteit;
            bool toezicht = FilterWeinigToezicht, anoniem = FilterAnoniem;
            wijzig();
            _tellingen[sleutel] = Wereld.steden.Count(StipDoorFilter);
            // The HashSet fields are readonly, so the same instances are cleared and refilled
            // rather than replaced.
            Herstel(FilterProduct, product);
            Herstel(FilterFormaat, formaat);
            Herstel(FilterRegio, regio);
            Herstel(FilterSpecialiteit, specialiteit);
            FilterCorruptie = corruptie; FilterRivaliteit = rivaliteit;
            FilterWeinigToezicht = toezicht; FilterAnoniem = anoniem;
            return _tellingen[sleutel];
        }

        static void Herstel(HashSet<string> doel, HashSet<string> waarde)
        {
            doel.Clear(); doel.UnionWith(waarde);
        }

        /// <summary>Of een stip door de actieve filters heen komt.</summary>
        public bool StipZichtbaar(StadPunt s) => StipDoorFilter(s);

        /// <summary>
        /// Formaat, regio, specialiteit en rust gelden de stad zelf; product, corruptie en
        /// rivaliteit haar land, dat dan bekend moet zijn.
        /// </summary>
        bool StipDoorFilter(StadPunt s)
        {
            // City-level checks come first. A city without specialties fails any active specialty
            // filter.
            if (FilterFormaat.Count > 0 && !FilterFormaat.Contains(s.formaat)) return false;
            if (FilterRegio.Count > 0 && !FilterRegio.Contains(s.continent_id)) return false;
            if (FilterSpecialiteit.Count > 0 && (s.specialiteiten == null || !s.specialiteiten.Any(FilterSpecialiteit.Contains))) return false;
            // Same thresholds as the districts: little supervision below 35, anonymous from 65.
            if (FilterWeinigToezicht && s.toezicht >= 35) return false;
            if (FilterAnoniem && s.anonimiteit < 65) return false;
            // With no country-level filter active, a dot passes without looking up its country.
            if (FilterProduct.Count == 0 && FilterCorruptie == "" && FilterRivaliteit == "") return true;
            // Once such a filter is active, a city whose land_id is null or unknown is rejected.
            var land = s.land_id == null ? null : LandVan(s.land_id);
            return land != null && LandDoorFilter(land);
        }

        /// <summary>De tinten en wat ze betekenen. Elke aanroep bouwt opnieuw op,
        /// het is kleine data.</summary>
        public IEnumerable<(Color kleur, string naam)> Legenda()
        {
            // Each case yields the stops of its colour mode with a label from Taal.T, and
            // Kleur.Geen yields nothing.
            switch (KleurOp)
            {
                case Kleur.Regio:
                    foreach (var u in Wereld?.unies ?? System.Array.Empty<Unie>())
                        yield return (LandKleur(new LandVorm { open = true, unie = u.id, productie = new string[0], doorvoer = new string[0] }), u.naam);
                    yield break;
                case Kleur.Corruptie:
                    yield return (Hex("2f5d3f"), Taal.T("weinig")); yield return (Hex("4a4b50"), Taal.T("gemiddeld")); yield return (Hex("7a2f2f"), Taal.T("veel")); yield break;
                case Kleur.Bekendheid: yield return (Hex("3d3a33"), Taal.T("onbekend")); yield return (Hex("c9702f"), Taal.T("bekend")); yield break;
                case Kleur.Naam:
                    yield return (Naamkleur(0f), Taal.T("naam_legenda_niet"));
                    yield return (Naamkleur(20f), Taal.T("naam_legenda_gerucht"));
                    yield return (Naamkleur(100f), Taal.T("naam_legenda_begrip"));
                    yield break;
                case Kleur.Bereik:
                    yield return (Bereikkleur(20), Taal.T("bereik_riskant"));
                    yield return (Bereikkleur(50), "50%");
                    yield return (Bereikkleur(95), Taal.T("bereik_veilig"));
                    yield break;
                case Kleur.Zorg:
                    yield return (Zorgkleur(40), Taal.T("zorg_slecht"));
                    yield return (Zorgkleur(65), Taal.T("gemiddeld"));
                    yield return (Zorgkleur(90), Taal.T("zorg_goed"));
                    yield break;
                case Kleur.Rivaliteit:
                    yield return (Rivaliteitskleur(5), Taal.T("weinig")); yield return (Rivaliteitskleur(50), Taal.T("gemiddeld")); yield return (Rivaliteitskleur(95), Taal.T("veel")); yield break;
                case Kleur.Welvaart: yield return (Hex("4f3a2a"), Taal.T("arm")); yield return (Hex("2f5478"), Taal.T("rijk")); yield break;
                case Kleur.Beleid:
                    foreach (var b in Wereld?.beleid ?? System.Array.Empty<Code>())
                        yield return (LandKleur(new LandVorm { open = true, beleid = b.code, productie = new string[0], doorvoer = new string[0] }), b.naam);
                    yield break;
                case Kleur.Toezicht: yield return (Hex("2f5d3f"), Taal.T("weinig")); yield return (Hex("2f4f8a"), Taal.T("veel")); yield break;
                case Kleur.Anonimiteit: yield return (Hex("6b4a2f"), Taal.T("weinig")); yield return (Hex("4f2f6b"), Taal.T("veel")); yield break;
                case Kleur.Specialiteit:
                    foreach (var s in Wereld?.specialiteiten ?? System.Array.Empty<Code>())
                        yield return (Specialiteitskleur(s.code), s.naam);
                    yield break;
                case Kleur.Product:
                    yield return (Productkleur(Rol.Productie), Taal.T("productie"));
                    yield return (Productkleur(Rol.Doorvoer), Taal.T("doorvoer"));
                    yield return (Productkleur(Rol.DoorvoerEnAfzet), Taal.T("doorvoer_afzet"));
                    yield return (Productkleur(Rol.Afzet), Taal.T("afzetmarkt"));
                    yield break;
            }
        }

        // ----- Vliegen -----------------------------------------------------

        /// <summary>Naar een kader toe: zet het doel, Update schuift er
        /// vloeiend heen.</summary>
        void Vlieg(Rect kader)
        {
            // Any flight cancels drag inertia. A missing camera, or a frame of zero or negative
            // size, keeps the previous target.
            _vaart = Vector2.zero;
            if (_cam == null || kader.width <= 0 || kader.height <= 0) return;
            // Het kader komt midden in het deel van het scherm dat vrij is.
            Rect vrij = Vrij.width > 10 ? Vrij : new Rect(0, 0, Screen.width, Screen.height);
            // factor is world units per screen pixel. Taking the larger of the two ratios makes
            // the frame fit in both directions, plus a 12 percent margin. Example: a 360 by 142
            // frame on a free 1920 by 1080 area gives max(0.1875, 0.131) × 1.12, about 0.21.
            var factor = Mathf.Max(kader.width / vrij.width,
                                   kader.height / vrij.height) * 1.12f;
            // Orthographic size is half the screen height in world units, so 0.21 × 1080 / 2 gives
            // about 113.4.
            _doelGrootte = factor * Screen.height / 2f;
            // Het midden van het vrije deel ligt niet op het schermmidden: de
            // camera schuift zo ver op dat het kader daar valt. De GUI-y loopt omlaag.
            var opset = new Vector2(vrij.center.x - Screen.width / 2f,
                                    Screen.height / 2f - vrij.center.y) * factor;
            // Example: a free area from x 400 to 1920 has its centre 200 pixels right of the
            // screen centre. The camera therefore sits 200 × factor to the left of the frame
            // centre, and the frame lands in the free area.
            _doelMidden = kader.center - opset;
        }

        Vector2 _doelMidden;
        Vector2 _vaart;

        /// <summary>
        /// Runs only once the world is loaded. Each frame it recolours, applies drag inertia, eases
        /// toward the target, clamps, checks for an automatic level-up, and finally reads input, so
        /// a target set by input is eased toward from the next frame.
        /// </summary>
        void Update()
        {
            if (_cam == null || Wereld == null) return;
            // Kleuren gebeurt hier, eens per beeld, in plaats van bij elke wijziging.
            if (_kleurVuil)
            {
                KleurLanden();
                KleurProvincies();
                KleurWijken();
                // Reapplied after recolouring, because a layer that Zet creates for the first time
                // starts active.
                Zichtbaar("wijken", Huidig >= Laag.Stad);
            }
            // Eerst de nasleep van het slepen laten uitlopen, alleen als er niet
            // meer gesleept wordt.
            if (!Input.GetMouseButton(0) && _vaart.sqrMagnitude > 1e-8f)
            {
                // Each inertia step also moves the flight target to the camera, so the easing
                // below does not pull the camera back.
                var deel = _vaart * Time.unscaledDeltaTime;
                var cp = _cam.transform.position;
                _cam.transform.position = new Vector3(cp.x + deel.x, cp.y + deel.y, -10);
                StopAnimatie();
                // Inertia fades by e^-5 per second, independent of frame rate. It snaps to zero
                // once it drops below 1 percent of the orthographic size per second.
                _vaart *= Mathf.Exp(-Time.unscaledDeltaTime * 5f);
                if (_vaart.magnitude < _cam.orthographicSize * 0.01f) _vaart = Vector2.zero;
            }

            // t = 1 - e^(-7 dt) keeps the easing independent of frame rate. At 60 frames per
            // second it is about 0.11, so each frame closes 11 percent of the remaining distance.
            var t = 1 - Mathf.Exp(-Time.unscaledDeltaTime * 7f);
            var pos = _cam.transform.position;
            var naar = Vector2.Lerp(new Vector2(pos.x, pos.y), _doelMidden, t);
            _cam.transform.position = new Vector3(naar.x, naar.y, -10);
            // Size is blended in log space, so a zoom by a factor of 100 looks as even as a zoom
            // by 2. The 1e-5 floor keeps the log finite.
            _cam.orthographicSize = Mathf.Exp(Mathf.Lerp(
                Mathf.Log(Mathf.Max(_cam.orthographicSize, 1e-5f)),
                Mathf.Log(_doelGrootte), t));

            // Begrens runs after the easing so a target outside the plate cannot carry the camera
            // out. It runs before VolgUitzoomen so the arrival check sees the clamped position.
            Begrens();
            VolgUitzoomen();
            Invoer();
        }

        /// <summary>Staat het huidige gebied na het vliegen nog maar klein in
        /// beeld, dan schakelt de kaart een laag omhoog.</summary>
        void VolgUitzoomen()
        {
            // Skipped while a fetch is open, so the level cannot change while Keten waits for
            // data.
            if (Huidig == Laag.Wereld || Laden) return;
            // Nog niet aangekomen: tijdens de zoomanimatie wordt niet geschakeld.
            var centrumOp = _cam.orthographicSize * _cam.orthographicSize;
            // Arrival means the camera is within 0.001 of the orthographic size from the target
            // and, in the check below, within about 1 percent of the target size.
            if ((_doelMidden - (Vector2)_cam.transform.position).sqrMagnitude > centrumOp * 1e-6f) return;
            if (Mathf.Abs(Mathf.Log(Mathf.Max(_cam.orthographicSize, 1e-5f))
                  - Mathf.Log(Mathf.Max(_doelGrootte, 1e-5f))) > 0.01f) return;

            // The visible world area: the height is twice the orthographic size, and the width is
            // that times the camera aspect.
            var zicht = new Vector2(_cam.orthographicSize * 2f * _cam.aspect, _cam.orthographicSize * 2f);
            var kader = HuidigKader();
            // Example: a city frame of 0.5 by 0.4 seen at size 2 with aspect 16/9 gives a view of
            // about 7.1 by 4. That is more than six times the frame in both directions, so the map
            // steps up to the province.
            if (kader.width <= 0 || !TeVerUit(kader, zicht)) return;

            // Only Huidig and the selection fields change here: nothing is fetched, no new flight
            // starts, and at most one level is climbed per frame.
            switch (Huidig) {
                case Laag.Stadsdeel: GekozenWijk = null; Stadsdeel = null; Huidig = Laag.Stad; break;
                case Laag.Stad: Huidig = Laag.Provincie; break;
                case Laag.Provincie: Huidig = Laag.Land; break;
                case Laag.Land: Huidig = Laag.Continent; ContinentId = ContinentVan(Land?.id ?? ""); break;
                    case Laag.Continent: Huidig = Laag.Wereld; ContinentId = ""; break;
            }
            Toon();   // _doelMidden/_doelGrootte blijven staan: de kaart volgt rustig door naar het aangekomen kader.
        }

        /// <summary>
        /// The frame that VolgUitzoomen tests. It is the default zero rect when the level's data is
        /// missing, which turns the automatic level-up off.
        /// </summary>
        Rect HuidigKader() => Huidig switch
        {
            Laag.Stadsdeel => _stadsdelen.FirstOrDefault(g => g.Id == Stadsdeel?.id)?.Kader ?? default,
            Laag.Stad => Stad?.kader == null ? default : Projectie.Kader(Stad.kader),
            Laag.Provincie => Provincie?.kader == null ? default : Projectie.Kader(EchtKader(Provincie.kader,
                              Land?.provincies?.FirstOrDefault(x => x.id == Provincie.id)?.midden)),
            Laag.Land => Land?.kader == null ? default : LandKader(),
            Laag.Continent => Wereld?.continenten.FirstOrDefault(x => x.id == ContinentId)?.kader is { } c ? Projectie.Kader(c) : default,
            _ => default,
        };

        /// <summary>Het kader van het land, gemeten aan de kern van zijn
        /// provincies; zonder die kern het kader van het land zelf.</summary>
        Rect LandKader()
        {
            // Prefers the core frame of the provinces. Without that core it falls back to the
            // country frame, corrected for the date line using the centre from the world list.
            var kern = KernKader(Land.kader, Land.provincies);
            return Projectie.Kader(kern ?? EchtKader(Land.kader, LandVan(Land.id)?.midden));
        }

        /// <summary>Het kader van de provincies rond het mediane midden. Wat
        /// verder weg ligt dan drie keer de mediane afstand (minstens 30)
        /// telt niet mee, zodat verre eilanden het kader niet opblazen.</summary>
        public static float[] KernKader(float[] landKader, ProvincieVorm[] provincies)
        {
            // Only provinces with a kader of at least four values and a midden of at least two
            // take part. If none qualify, the method returns null and LandKader falls back.
            if (provincies == null) return null;
            var wel = provincies.Where(p => p.kader != null && p.kader.Length >= 4 && p.midden != null && p.midden.Length >= 2).ToList();
            if (wel.Count == 0) return null;

            // Sorts its argument in place; each call below passes a freshly made list. An even
            // count averages the two middle values.
            float Mediaan(List<float> waarden) { waarden.Sort(); return waarden.Count % 2 == 1 ? waarden[waarden.Count / 2] : (waarden[waarden.Count / 2 - 1] + waarden[waarden.Count / 2]) / 2f; }
            var mx = Mediaan(wel.Select(p => p.midden[0]).ToList());
            var my = Mediaan(wel.Select(p => p.midden[1]).ToList());
            // Example: midden x at 0, 2, 4 and 100 on one latitude gives centre 3 and distances 3,
            // 1, 1 and 97. The median distance is 2, so the radius is max(30, 6) = 30 and the
            // province at 100 is left out.
            var straal = Mathf.Max(30, 3 * Mediaan(wel.Select(p => new Vector2(p.midden[0] - mx, p.midden[1] - my).magnitude).ToList()));

            var minX = float.MaxValue; var minY = float.MaxValue; var maxX = float.MinValue; var maxY = float.MinValue;
            foreach (var p in wel) if (new Vector2(p.midden[0] - mx, p.midden[1] - my).magnitude <= straal)
            {
                var k = EchtKader(p.kader, p.midden);
                minX = Mathf.Min(minX, k[0]); minY = Mathf.Min(minY, k[1]);
                maxX = Mathf.Max(maxX, k[2]); maxY = Mathf.Max(maxY, k[3]);
            }
            // Returns null when no kept province widened the frame along x.
            return minX < maxX ? new[] { minX, minY, maxX, maxY } : null;
        }

        /// <summary>Een kader dat breder is dan 180 graden ligt over de
        /// datumgrens; dan telt alleen de kant waar het midden ligt.</summary>
        public static float[] EchtKader(float[] k, float[] midden)
        {
            // Frames of 180 degrees or less, or frames without a centre, are returned as given.
            if (k == null || k.Length < 4 || k[2] - k[0] <= 180f || midden == null || midden.Length < 1) return k;
            // The side is picked by the sign of the centre, and the far edge is mirrored around
            // it. Example: frame -179 to 179 with centre 170 becomes 161 to 179; with centre -170
            // it becomes -179 to -161.
            var mx = midden[0];
            return mx < 0
                ? new[] { k[0], k[1], Mathf.Min(k[2], 2 * mx - k[0]), k[3] }
                : new[] { Mathf.Max(k[0], 2 * mx - k[2]), k[1], k[2], k[3] };
        }

        /// <summary>Of het zicht in beide richtingen meer dan zes keer zo groot
        /// is als het kader.</summary>
        public static bool TeVerUit(Rect kader, Vector2 zicht) => zicht.x > kader.width * 6 && zicht.y > kader.height * 6;

        /// <summary>Het punt op de kaart dat hier onder de muis ligt. De camera
        /// staat recht van boven op die plek, de muis-z is 10 vóór het vlak.</summary>
        Vector2 Wereldpunt(Vector2 scherm)
        {
            // The camera is always kept at z -10 and the plate at z 0, so a depth of 10 lands on
            // the plate.
            var p = _cam.ScreenToWorldPoint(new Vector3(scherm.x, scherm.y, 10));
            return new Vector2(p.x, p.y);
        }

        /// <summary>
        /// Drag state: where the press began, the pointer position in the previous frame, whether
        /// the press has passed the drag threshold, and whether it began over the map.
        /// </summary>
        Vector2 _neer;
        Vector2 _vorigeMuis;
        bool _sleept;
        bool _neerOpKaart;
        /// <summary>
        /// Time of the last handled click, used for the double-click window in Invoer.
        /// </summary>
        float _laatsteKlik;

        /// <summary>Toetsen, wiel, aanraken en muis: schuiven, zoomen, aanwijzen
        /// en kiezen.</summary>
        void Invoer()
        {
            // Zonder interactie beweegt de kaart alleen als AlleenBewegen aan staat.
            if (!Interactief && !AlleenBewegen || Gepauzeerd)
            {
                // Clears inertia and hover while input is off, so nothing keeps drifting or stays
                // highlighted.
                _vaart = Vector2.zero; ZetHover(null, null); return;
            }

            // Het toetsenbord alleen als geen tekstvak de focus heeft, anders
            // schuift de kaart mee met wat er getypt wordt.
            if (GUIUtility.keyboardControl == 0 && Interactief)
            {
                // Arrows and WASD give -1, 0 or 1 per axis, and diagonal moves are not normalised.
                float x = (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D) ? 1 : 0)
                        - (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A) ? 1 : 0);
                float y = (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W) ? 1 : 0)
                        - (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S) ? 1 : 0);
                var toets = new Vector2(x, y);
                if (toets != Vector2.zero)
                {
                    // Pan speed is 1.6 orthographic sizes per second, so it feels the same at
                    // every zoom.
                    var deel = toets * (_cam.orthographicSize * 1.6f * Time.unscaledDeltaTime);
                    var cp = _cam.transform.position;
                    _cam.transform.position = new Vector3(cp.x + deel.x, cp.y + deel.y, -10);
                    StopAnimatie();
                }

                // Zoomen met + en - gaat rond het midden van het scherm.
                var midden = new Vector2(Screen.width / 2f, Screen.height / 2f);
                // Holding a zoom key scales the size by e^-1.5 per second, about 0.22, or by e^1.5
                // when zooming out.
                if (Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Plus))
                    Zoom(Mathf.Exp(-1.5f * Time.unscaledDeltaTime), midden);
                if (Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.KeypadMinus))
                    Zoom(Mathf.Exp(1.5f * Time.unscaledDeltaTime), midden);
            }

            var muis = (Vector2)Input.mousePosition;
            var gui = new Vector2(muis.x, Screen.height - muis.y);  // GUI-coördinaat
            // With interaction on, the Geblokkeerd callback decides what counts as map; without
            // it, only the Vrij area does.
            var opKaart = Interactief ? !Geblokkeerd(gui) : Vrij.Contains(gui);

            var wiel = Input.mouseScrollDelta.y;
            // One wheel step of +1 multiplies the size by e^-0.18, about 0.84, zooming around the
            // cursor.
            if (opKaart && Mathf.Abs(wiel) > 0.01f)
                Zoom(Mathf.Exp(-wiel * 0.18f), muis);

            // Twee vingers: knijpen zoomt rond het punt tussen beide.
            if (Input.touchCount == 2)
            {
                var a = Input.GetTouch(0);
                var b = Input.GetTouch(1);
                var nu = Vector2.Distance(a.position, b.position);
                var vroeger = Vector2.Distance(a.position - a.deltaPosition, b.position - b.deltaPosition);
                // Fingers moving apart make nu larger than vroeger, so the factor drops below 1
                // and the map zooms in. Distances under a pixel are skipped, so the factor never
                // divides by nearly zero.
                if (nu > 1f && vroeger > 1f) Zoom(vroeger / nu, (a.position + b.position) / 2f);
                _sleept = true;   // telt niet als klik bij het loslaten
                // Returns before mouse handling, so a pinch frame never pans, hovers or clicks.
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                // A new press stops inertia and records where it began and whether it began over
                // the map.
                _vaart = Vector2.zero; _neer = _vorigeMuis = muis; _sleept = false; _neerOpKaart = opKaart;
            }

            if (Input.GetMouseButton(0) && _neerOpKaart)
            {
                // Moving more than 6 pixels (36 squared) from the press point turns the press into
                // a drag for the rest of the hold.
                if ((muis - _neer).sqrMagnitude > 36f) _sleept = true;
                if (_sleept)
                {
                    // Verschuiven met het verschil in wereldpunten, zodat de plaat
                    // onder de muis blijft, hoe diep er ook ingezoomd is.
                    var verschil = Wereldpunt(_vorigeMuis) - Wereldpunt(muis);
                    var cp = _cam.transform.position;
                    _cam.transform.position = new Vector3(cp.x + verschil.x, cp.y + verschil.y, -10);
                    StopAnimatie();
                    // Velocity is in world units per second, averaged half and half with the
                    // previous frame. The 1 ms floor keeps a zero delta time from making it huge.
                    _vaart = Vector2.Lerp(_vaart, verschil / Mathf.Max(Time.unscaledDeltaTime, 1e-3f), 0.5f);
                }
            }
            _vorigeMuis = muis;

            // Over a window, or with interaction off, hover is cleared and the code below is
            // skipped, including clicks, right click and Escape.
            if (!opKaart || !Interactief) { ZetHover(null, null); return; }
            var punt = Wereldpunt(muis);
            // A dot under the pointer wins over any area, so Hover stays null while HoverStip is
            // set.
            var stip = StipOnder(gui);
            ZetHover(stip == null ? GebiedOnder(punt) : null, stip);

            // Bij het loslaten pas wordt gekozen, niet bij het indrukken: anders
            // zou slepen een keuze maken.
            if (Input.GetMouseButtonUp(0))
            {
                if (_neerOpKaart && !_sleept)
                {
                    // A second release within 0.3 seconds over a wijk or empty space zooms in 2x
                    // around the cursor instead of selecting. Over other areas and dots, a quick
                    // second click still selects.
                    if (Time.unscaledTime - _laatsteKlik < 0.30f && stip == null
                        && (Hover == null || Hover.Data is WijkVorm))
                        Zoom(0.5f, muis);   // dubbelklik
                    else Klik(stip, Hover);
                    _laatsteKlik = Time.unscaledTime;
                }
                // After a drag, the release keeps the measured velocity for the inertia in Update;
                // a plain click zeroes it.
                if (!_sleept) _vaart = Vector2.zero;
            }

            // Both go one level up through Terug.
            if (Input.GetMouseButtonUp(1) || Input.GetKeyDown(KeyCode.Escape)) Terug();
        }

        /// <summary>
        /// A factor below 1 zooms in. The world point under rond is measured before and after the
        /// size change, and the camera shifts by the difference so that point stays under the
        /// cursor.
        /// </summary>
        void Zoom(float factor, Vector2 rond)
        {
            StopAnimatie();
            // Het punt onder rond blijft op zijn plaats.
            var voor = Wereldpunt(rond);
            // The size is kept between 0.003 and 120 world units.
            _cam.orthographicSize = Mathf.Clamp(_cam.orthographicSize * factor, .003f, 120f);
            var na = Wereldpunt(rond);
            var cp = _cam.transform.position;
            _cam.transform.position = new Vector3(cp.x + voor.x - na.x, cp.y + voor.y - na.y, -10);
            // The second StopAnimatie records the shifted position as the target, so the easing in
            // Update keeps the new view.
            StopAnimatie();
        }

        /// <summary>Het doel wordt waar de camera nu staat, zodat een lopende
        /// vlucht stopt.</summary>
        void StopAnimatie()
        {
            var p = _cam.transform.position;
            _doelMidden = new Vector2(p.x, p.y);
            _doelGrootte = _cam.orthographicSize;
        }

        /// <summary>Houdt de camera binnen de randen van de plaat.</summary>
        void Begrens()
        {
            // The camera centre, not the edge of the view, is held within x ±200 and y from -100
            // to 110.
            const float mx = 200f, onder = -100f, boven = 110f;
            var p = _cam.transform.position;
            var nx = Mathf.Clamp(p.x, -mx, mx);
            var ny = Mathf.Clamp(p.y, onder, boven);
            if (nx != p.x || ny != p.y)
            {
                _cam.transform.position = new Vector3(nx, ny, -10);
                // The target is clamped as well, otherwise the easing would push against the bound
                // every frame.
                _doelMidden = new Vector2(Mathf.Clamp(_doelMidden.x, -mx, mx),
                                          Mathf.Clamp(_doelMidden.y, onder, boven));
            }
        }

        // ----- Markeren, hover, kiezen -------------------------------------

        /// <summary>Gemarkeerd blijft staan tot iets anders aangewezen wordt;
        /// null haalt de markering weg.</summary>
        public void Markeer(string id)
        {
            // Repeating the same id does nothing, so the layers are rebuilt only on change.
            if (id == _gemarkeerd) return;
            _gemarkeerd = id;
            // Looks in _provincies, _steden, _stadsdelen and _wijken, in that order. A country id
            // finds nothing and so clears the mark.
            var g = id == null ? null : _provincies.Concat(_steden).Concat(_stadsdelen)
                .Concat(_wijken).FirstOrDefault(x => x.Id == id);
            var vlak = new Color(VeltaVan.Ui.Stijl.Goud.r, VeltaVan.Ui.Stijl.Goud.g, VeltaVan.Ui.Stijl.Goud.b, 0.30f);
            Zet("lijst", 14, Meshbouw.Vlakken(g == null ? System.Array.Empty<(Gebied, Color)>() : new[] { (g, vlak) }));
            Zet("lijst-rand", 15, Meshbouw.Randen(g == null ? System.Array.Empty<(Gebied, Color)>() : new[] { (g, VeltaVan.Ui.Stijl.Goud) }));
        }

        void ZetHover(Gebied g, StadPunt stip)
        {
            // HoverStip is updated on every call, but the hover mesh only when the area changes.
            HoverStip = stip;
            if (g == Hover) return;
            Hover = g;
            // Wat gekozen kan worden licht op, wat het niet is wordt gedempt.
            var kleur = g != null && g.Open
                ? new Color(VeltaVan.Ui.Stijl.Goud.r, VeltaVan.Ui.Stijl.Goud.g, VeltaVan.Ui.Stijl.Goud.b, 0.16f)
                : new Color(1f, 1f, 1f, 0.05f);
            Zet("hover", 13, Meshbouw.Vlakken(g == null ? System.Array.Empty<(Gebied, Color)>() : new[] { (g, kleur) }));
        }

        /// <summary>Het gebied onder een punt van de kaart, op de huidige laag.</summary>
        Gebied GebiedOnder(Vector2 punt) => Huidig switch
        {
            Laag.Stad or Laag.Stadsdeel =>
                _wijken.FirstOrDefault(g => g.Bevat(punt)),
            Laag.Provincie => _steden.FirstOrDefault(g => g.Bevat(punt))
                           ?? _provincies.FirstOrDefault(g => g.Bevat(punt)),
            Laag.Land => _provincies.FirstOrDefault(g => g.Bevat(punt))
                      ?? _landen.FirstOrDefault(g => g.Bevat(punt)),
            _ => _landen.FirstOrDefault(g => g.Bevat(punt)),
        };

        /// <summary>
        /// Dispatches on the Data type stored at build time. A dot opens its city, a wijk is
        /// selected, a city opens through the loaded Land and Provincie, and an open province
        /// opens. The city outline from BouwStad has no Data and does nothing.
        /// </summary>
        void Klik(StadPunt stip, Gebied g)
        {
            if (stip != null) { NaarStad(stip); return; }
            if (g == null) return;
            switch (g.Data)
            {
                case WijkVorm w: KiesWijk(w); break;
                // Cities are hit-tested only on Laag.Provincie, so Land and Provincie are loaded
                // when this case runs.
                case StadVorm s: NaarStad(Land.id, Provincie.id, s.id); break;
                // Closed provinces ignore the click.
                case ProvincieVorm p: if (p.open) NaarProvincie(Land.id, p.id); break;
                case LandVorm l:
                    // Een dicht land opent niet, maar brengt wel zijn werelddeel in beeld.
                    if (l.open) NaarLand(l.id);
                    else if (l.continent != ContinentId) NaarContinent(l.continent);
                    break;
            }
        }

        /// <summary>De stippen die door de filters komen en bij het gebied van
        /// de huidige laag horen. Vanaf de stad zijn er geen.</summary>
        IEnumerable<StadPunt> ZichtbareStippen() => Wereld?.steden == null || Huidig >= Laag.Stad
            ? Enumerable.Empty<StadPunt>()
            : Wereld.steden.Where(s =>
            {
                if (!StipDoorFilter(s)) return false;
                switch (Huidig)
                {
                    case Laag.Continent: return s.continent_id == ContinentId;
                    case Laag.Land: return s.land_id == Land?.id;
                    case Laag.Provincie: return s.provincie_id == Provincie?.id;
                    default: return true;
                }
            });

        /// <summary>
        /// UI scale from Stijl.Px. Dot radii, label area thresholds and font sizes all multiply by
        /// it.
        /// </summary>
        float UiSchaal => VeltaVan.Ui.Stijl.Px;

        float StipStraal(StadPunt s)
        {
            // Base radius in pixels by city size; unknown sizes get the smallest.
            var basis = s.formaat switch
            {
                "wereldstad" => 8.5f,
                "metropool" => 7.5f,
                "grote_stad" => 6.5f,
                "stad" => 5.5f,
                "kleine_stad" => 4.5f,
                _ => 3.8f,
            };
            // Example: a metropool at scale 1 on the province level has radius 7.5 × 1.4 = 10.5
            // pixels.
            return basis * UiSchaal * (Huidig >= Laag.Provincie ? 1.4f : 1f);
        }

        Vector2 Scherm(Vector2 wereld)
        {
            // Converts to GUI coordinates, whose y runs down from the top, to match the flipped
            // mouse position used in Invoer.
            var s = _cam.WorldToScreenPoint(new Vector3(wereld.x, wereld.y, 0));
            return new Vector2(s.x, Screen.height - s.y);
        }

        StadPunt StipOnder(Vector2 gui)
        {
            StadPunt beste = null;
            var bestd = float.MaxValue;
            foreach (var s in ZichtbareStippen())
            {
                var d = (Scherm(Projectie.Naar(s.punt[0], s.punt[1])) - gui).sqrMagnitude;
                // The hit radius is 3 pixels wider than the drawn dot. Of several hits, the
                // nearest centre wins.
                var r = StipStraal(s) + 3;
                if (d < r * r && d < bestd) { beste = s; bestd = d; }
            }
            return beste;
        }

        Texture2D _stipTex;
        GUIStyle _naamStijl;

        void OnGUI()
        {
            // Draws only on Repaint events, so the occupancy list is built once per frame.
            // GUI.depth 10 puts this drawing behind GUI drawn with a lower depth.
            if (_cam == null || Wereld == null || Event.current.type != EventType.Repaint || Gepauzeerd) return;
            GUI.depth = 10;
            GUI.matrix = Matrix4x4.identity;
            if (_stipTex == null) _stipTex = MaakStip();
            if (_naamStijl == null)
                _naamStijl = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, clipping = TextClipping.Overflow, wordWrap = false };

            // Cleared on each repaint. Whatever is drawn first claims its box, and later
            // overlapping names are dropped.
            _bezet.Clear();
            TekenStippen();   // eerst de steden, die hebben voorrang, dan pas de namen

            switch (Huidig)
            {
                case Laag.Wereld:
                case Laag.Continent:
                    // Open and wider areas get their names first, so they win overlaps. 2500 is
                    // the minimum on-screen area in square pixels before UI scaling.
                    foreach (var g in _landen.OrderByDescending(g => g.Open).ThenByDescending(g => g.Kader.width))
                        Naamlabel(g, 13, g.Open ? NaamOpen : Naam, false, 2500);
                    break;
                case Laag.Land:
                case Laag.Provincie:
                    foreach (var g in _provincies.OrderByDescending(g => g.Open).ThenByDescending(g => g.Kader.width))
                        Naamlabel(g, 13, g.Open ? NaamOpen : Naam, false, 3000);
                    break;
                default:
                    foreach (var g in _stadsdelen)
                    {
                        // At the city level every stadsdeel is named and passes the size test. At
                        // the stadsdeel level only the current one is named, and only when its
                        // frame covers at least 99999 scaled square pixels.
                        if (Huidig != Laag.Stad && g.Id != Stadsdeel?.id) continue;
                        Naamlabel(g, 15, NaamOpen, true, Huidig == Laag.Stad ? 0 : 99999);
                    }
                    // Wijk names come after the stadsdeel names, so they give way to them.
                    foreach (var g in _wijken.OrderByDescending(g => g.Kader.width))
                        Naamlabel(g, 11, Naam, false, 2400);
                    break;
            }
        }

        /// <summary>De steden als stippen, kleinste eerst. Namen alleen bij de
        /// grootste steden, bij de aangewezen stip en vanaf de provincie.</summary>
        void TekenStippen()
        {
            // Sorted by inwoners ascending, so dots of bigger cities are drawn later and lie over
            // smaller ones.
            foreach (var s in ZichtbareStippen().OrderBy(s => s.inwoners))
            {
                var c = Scherm(Projectie.Naar(s.punt[0], s.punt[1]));
                // Dots more than 20 pixels off screen are skipped.
                if (c.x < -20 || c.y < -20 || c.x > Screen.width + 20 || c.y > Screen.height + 20) continue;
                if (Geblokkeerd(c)) continue;
                // The hovered dot is drawn 35 percent larger and in gold.
                var straal = StipStraal(s) * (s == HoverStip ? 1.35f : 1f);
                var vorige = GUI.color;
                // Per-mode dot colours are blended 20 or 25 percent toward white. Cities without a
                // value for the mode get a mid grey.
                var opFilter = KleurOp switch
                {
                    Kleur.Toezicht => Color.Lerp(Toezichtkleur(s.toezicht), Color.white, 0.25f),
                    Kleur.Anonimiteit => Color.Lerp(Anonimiteitskleur(s.anonimiteit), Color.white, 0.25f),
                    Kleur.Bekendheid => BekendStad.TryGetValue(s.id, out var b) ? Color.Lerp(Bekendkleur(b), Color.white, 0.2f) : new Color(.45f, .45f, .45f),
                    Kleur.Naam => NaamStad.TryGetValue(s.id, out var na) ? Color.Lerp(Naamkleur(na), Color.white, 0.2f) : new Color(.45f, .45f, .45f),
                    Kleur.Specialiteit => Opvallendste(s) is { } op ? Color.Lerp(Specialiteitskleur(op), Color.white, 0.2f) : new Color(.45f, .45f, .45f),
                    _ => Color.white,
                };
                GUI.color = s == HoverStip ? VeltaVan.Ui.Stijl.Goud : opFilter;
                GUI.DrawTexture(new Rect(c.x - straal, c.y - straal, straal * 2, straal * 2), _stipTex);
                GUI.color = vorige;
                // Above the province level, only wereldstad and metropool dots and the hovered dot
                // get a name.
                if (Huidig < Laag.Provincie && s != HoverStip && s.formaat is not ("wereldstad" or "metropool")) continue;
                Tekst(new Vector2(c.x, c.y - straal - 9 * UiSchaal), s.naam, 12, s == HoverStip ? VeltaVan.Ui.Stijl.Goud : NaamOpen, s == HoverStip);
            }
        }

        /// <summary>Een naam alleen als het vlak in beeld groot genoeg is.
        /// Gemeten in schermpixels, zodat hij bij elke zoom hetzelfde blijft.</summary>
        void Naamlabel(Gebied g, int grootte, Color kleur, bool vet, float minPixels)
        {
            // Measures the frame's on-screen area from two projected corners and compares it with
            // minPixels times the UI scale squared, so the threshold is an area, not a width.
            var kader = g.Kader;
            var oud = Scherm(new Vector2(kader.xMin, kader.yMin));
            var nieuw = Scherm(new Vector2(kader.xMax, kader.yMax));
            if (Mathf.Abs(nieuw.x - oud.x) * Mathf.Abs(nieuw.y - oud.y) < minPixels * UiSchaal * UiSchaal) return;
            var pos = Scherm(g.Midden);
            // A name whose centre is off screen is skipped, even when part of its area shows.
            if (pos.x < 0 || pos.y < 0 || pos.x > Screen.width || pos.y > Screen.height) return;
            Tekst(pos, g.Naam, grootte, g == Hover ? VeltaVan.Ui.Stijl.Goud : kleur, vet);
        }

        /// <summary>Of een schermpunt (GUI-coördinaten) achter een venster
        /// ligt; daar reageert en tekent de kaart niet.</summary>
        public System.Func<Vector2, bool> Geblokkeerd = _ => false;

        /// <summary>Of er aangewezen en gekozen kan worden.</summary>
        public bool Interactief = true;

        /// <summary>Een naam met een donkere rand, alleen als hij vrij staat.</summary>
        void Tekst(Vector2 pos, string tekst, int grootte, Color kleur, bool vet)
        {
            // The style is shared and changed on every call. Size and weight are set before
            // CalcSize so the measured box fits the text.
            _naamStijl.fontSize = Mathf.RoundToInt(grootte * UiSchaal);
            _naamStijl.fontStyle = vet ? FontStyle.Bold : FontStyle.Normal;
            var maat = _naamStijl.CalcSize(new GUIContent(tekst));
            var vak = new Rect(pos.x - maat.x / 2, pos.y - maat.y / 2, maat.x, maat.y);
            // Alle vier de hoeken moeten vrij zijn.
            if (Geblokkeerd(new Vector2(vak.xMin, vak.yMin)) || Geblokkeerd(new Vector2(vak.xMax, vak.yMin))
                || Geblokkeerd(new Vector2(vak.xMin, vak.yMax)) || Geblokkeerd(new Vector2(vak.xMax, vak.yMax))) return;
            foreach (var b in _bezet) if (b.Overlaps(vak)) return;  // een hogere voorrang gaat voor
            _bezet.Add(vak);
            _naamStijl.normal.textColor = Halo;
            // The halo is the text drawn four times, each shifted one pixel in a different
            // direction, before the coloured text is drawn on top.
            foreach (var d in new Vector2[] { new(-1, 0), new(1, 0), new(0, -1), new(0, 1) })
                GUI.Label(new Rect(vak.x + d.x, vak.y + d.y, vak.width, vak.height), tekst, _naamStijl);
            _naamStijl.normal.textColor = kleur;
            GUI.Label(vak, tekst, _naamStijl);
        }

        /// <summary>De bezette plekken. Eerder getekend wint.</summary>
        readonly List<Rect> _bezet = new List<Rect>();

        /// <summary>
        /// Builds a 64 by 64 anti-aliased dot texture once; OnGUI tints it through GUI.color.
        /// </summary>
        static Texture2D MaakStip()
        {
            const int n = 64;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false);
            t.filterMode = FilterMode.Bilinear;
            t.wrapMode = TextureWrapMode.Clamp;
            // m is the pixel centre, 31.5, and d is the distance from it as a fraction of that
            // radius.
            var m = (n - 1) / 2f;
            for (var y = 0; y < n; y++)
                for (var x = 0; x < n; x++)
                {
                    var d = Vector2.Distance(new Vector2(x, y), new Vector2(m, m)) / m;
                    // The fill is full up to about d 0.74 and fades out by 0.78; the ring beyond
                    // that takes StipRand.
                    var stip = Mathf.Clamp01((0.78f - d) * 24f);   // gevulde stip
                    // Alpha is full up to about d 0.96 and falls to zero at d 1, which smooths the
                    // outer edge.
                    var vol = Mathf.Clamp01((1f - d) * 24f);       // binnen de cirkel
                    var kleur = Color.Lerp(StipRand, Stip, stip);
                    // The filled centre is slightly more transparent than the ring: 0.9 against
                    // 0.95.
                    kleur.a = vol * Mathf.Lerp(0.95f, 0.9f, stip);
                    t.SetPixel(x, y, kleur);
                }
            t.Apply();
            return t;
        }

        // ----- Data --------------------------------------------------------

        readonly List<Gebied> _landen = new List<Gebied>();
        /// <summary>
        /// Area lists per level, rebuilt by the Bouw methods. Hit tests, labels, highlights and
        /// colouring all read them.
        /// </summary>
        readonly List<Gebied> _provincies = new List<Gebied>();
        readonly List<Gebied> _steden = new List<Gebied>();
        readonly List<Gebied> _wijken = new List<Gebied>();
        readonly List<Gebied> _stadsdelen = new List<Gebied>();
        /// <summary>
        /// Set by input and navigation here, and only read from outside.
        /// </summary>
        public StadPunt HoverStip { get; private set; }
        public WijkVorm GekozenWijk { get; private set; }

        /// <summary>De eigen wijk; die krijgt een gouden rand.</summary>
        public string EigenWijk = "";

        /// <summary>Bekendheid en naam per land en per stad, voor de kleuren.</summary>
        public Dictionary<string, float> BekendLand = new Dictionary<string, float>();
        /// <summary>
        /// Keyed by city id; read by StadKleur and TekenStippen.
        /// </summary>
        public Dictionary<string, float> BekendStad = new Dictionary<string, float>();
        public Dictionary<string, float> NaamLand = new Dictionary<string, float>();
        public Dictionary<string, float> NaamStad = new Dictionary<string, float>();

        /// <summary>Het product waarvan rol en bereik in beeld zijn.</summary>
        public string KleurProduct = "xtc";

        /// <summary>De actieve filters. Leeg laat alles door.</summary>
        public readonly HashSet<string> FilterProduct = new HashSet<string>();
        /// <summary>
        /// Only FilterFormaat applies to dots alone; the other sets also shape country or wijk
        /// colours.
        /// </summary>
        public readonly HashSet<string> FilterFormaat = new HashSet<string>();
        public readonly HashSet<string> FilterRegio = new HashSet<string>();
        /// <summary>
        /// Hold a class code as returned by CorruptieKlasse or RivaliteitKlasse; LandDoorFilter
        /// compares them as strings.
        /// </summary>
        public string FilterCorruptie = "";
        public string FilterRivaliteit = "";
        public readonly HashSet<string> FilterSpecialiteit = new HashSet<string>();

        // ----- Kleuren -----------------------------------------------------

        static Color Hex(string h) => ColorUtility.TryParseHtmlString("#" + h, out var c) ? c : Color.magenta;

        /// <summary>
        /// Hex turns a six-digit code into a Color and gives magenta when the code does not parse.
        /// </summary>
        static readonly Color Zee = Hex("0b1015");
        static readonly Color LandDicht = Hex("141518");
        static readonly Color LandOpen = Hex("1d1e22");
        static readonly Color Grens = Hex("5c4d2e");
        static readonly Color ProvOpen = Hex("212226");
        static readonly Color ProvDicht = Hex("17181b");
        static readonly Color ProvGrens = Hex("4a3f27");
        static readonly Color StadVlak = Hex("2a2b30");
        static readonly Color StadGrens = Hex("9a7d45");
        static readonly Color WijkArm = Hex("18191d");
        static readonly Color WijkRijk = Hex("303136");
        static readonly Color WijkGrens = Hex("433a26");
        static readonly Color DeelGrens = Hex("a8894e");
        static readonly Color Stip = Hex("c9a24f");
        static readonly Color StipRand = Hex("15130f");
        static readonly Color Naam = Hex("9a968e");
        static readonly Color NaamOpen = Hex("ece4d2");
        static readonly Color Halo = Hex("07090b");
    }
}
