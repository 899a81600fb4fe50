/*
 * Loads the street gangs of the current district from the server, places them on free corner
 * spots, asks the server to start an encounter when the player comes close, and draws the gangs in
 * the world, on the map and in a choice panel. It also lays out the buildings of one block and
 * picks building kinds for it. BendesLaden fills _bendeData and, in its callback, PlaatsBendes
 * rebuilds _bendePlek. BendesBijwerken, OpenOntmoeting, TekenBendes, TekenBendesOpKaart and
 * BendePaneel all read _bendePlek. The flags _bendeBezig and _naderBezig allow one request of each
 * kind at a time, and setting _bendeTijd to -999 forces the next load to run again.
 */
using System;
using System.Collections.Generic;
using VeltaVan.Net;
using VeltaVan.Ui;
using UnityEngine;

namespace VeltaVan.Straat
{

public sealed partial class Straatwereld : MonoBehaviour
{
    /// <summary>
    /// True while a gang list request is in flight, so BendesLaden does not start a second one.
    /// </summary>
    private bool _bendeBezig;
    /// <summary>
    /// True while an approach request is pending, so BendesBijwerken posts at most one at a time.
    /// </summary>
    private bool _naderBezig;
    /// <summary>
    /// Seconds before the same district's gang list is fetched again. A change of district reloads
    /// at once.
    /// </summary>
    private const float BendesVerversen = 120f;

    // --- bebouwing, per blok ---

    public const byte VormGewoon = 0;
    public const byte VormLoods = 1;
    public const byte VormBank = 2;
    public const byte VormKerk = 3;
    public const byte VormPolitie = 4;
    public const byte VormContainer = 5;
    public const byte VormBouw = 6;
    public const byte VormPakhuis = 7;
    public const byte VormWinkel = 8;
    public const byte VormGarage = 9;

    private const float Lens = 30f;
    private const float SchuinIn = 50f;
    private const float SchuinUit = 76f;
    private Vector2 _camDoel;
    private bool _oudOrtho;
    private Quaternion _oudeDraai;
    private float _oudeLens;
    private float _oudNabij;
    private float _oudVer;
    private Material _matGrond;
    private Material _matVast;
    private Material _matLicht;
    private Material _matScherm;
    private bool _vrijeCamera;
    private float _onderweg;
    private Vector2 _rechtsVorig;
    private bool _rechtsBezig;
    private Rect _terugGui;
    private Rect _terugRect;
    private const float LosMax = 2500f;
    private const float TerugNa = 2.5f;

    public Action<string, string, bool> DoelwitKlus;
    private string _volgDoelwit;
    private float _volgTijd;
    private StraatDoelwit _doelwitBij;
    private Rect _doelwitRect;
    private const float DoelwittenVerversen = 60f;
    private Vector2 _gm;
    private float _gs;

    private const byte PropBaanstreep = 60;
    private const byte PropBaanlicht = 61;
    private const byte PropVliegtuig = 62;
    private const byte PropVerkeerstoren = 63;
    private const byte PropSchip = 64;
    private const byte PropSpoor = 65;
    private const byte PropPerronkap = 66;
    private const byte PropTrein = 67;
    private const byte PropMast = 68;
    private const byte PropHeli = 69;
    private const byte PropKruis = 70;
    private const byte PropVrachtwagen = 71;
    private const byte PropKoffers = 72;
    private const byte PropAmbulance = 73;

    private const float KaartMaat = 168f;
    public Action KaartOpenen;
    private Straatwereld.Gekozen _gekozen;
    private Rect _kaartRect;
    private Rect _paneelRect;
    private Rect _routeRect;
    private Rect _zaakGui;
    private Vector2 _kaartMidden;
    public Rect Bedekt;
    private Platteland _land;
    public Action Ververs;
    public Action SamenSignaal;
    public List<(double, double, int)> SamenOpKaart;
    private int _samenTeller;
    private LiveVerbinding _liveWs;
    private bool _livePolling;
    private bool _livePollBezig;
    private float _livePollWacht;
    private int _liveSeq;
    private bool _npcBezig;
    private const float NpcsVerversen = 120f;
    private Straatwereld.LiveKeuze _liveKeuze;
    private Rect _livePaneelRect;

    private double _updateMs;
    private double _chunkMs;
    private double _chunkMax;
    private int _chunksGebouwd;
    private long _vorigGeheugen;
    private long _aangemaakt;
    private long _inUpdate;
    private int _gcVoor;

    private UnityEngine.Vector2? _testToets;

    public bool FotosStart;
    public Action KaartVergroten;
    public Action KaartRouteGezet;
    private Vector2 _kzMidden;

    private const float ZoomMin = 0.5f;
    private const float ZoomMax = 14f;

    private int _kzId = -1; private bool _kzVast, _kzSleept; private Vector2 _kzDown, _kzVorig; private float _kzKnijp;
    private Straatwereld.KaartMarker _kzGekozen;
    private Straatwereld.WijkVlak _kzGekozenWijk;
    private Vector2 _kzGekozenPunt;
    private bool _kzGekozenOpen;
    private RenderTexture _kzRt; private Material _kzMat;
    private WijkVlak _kzHoverWijk;
    /// <summary>Testhook: muispositie in scherm-y-omlaag als op de kaart
    /// werd gehouden.</summary>
    public Vector2? KaartTestMuis;

    private static Texture2D _rondje;

    private Rect _kzLaatsteR, _kzKaartje;

    public const byte PlintWinkel = 1;
    public const byte PlintCafe = 2;
    public const byte PlintClub = 3;
    public const byte PlintRestaurant = 4;
    public const byte PlintBioscoop = 5;
    public const byte PlintNachtwinkel = 6;
    public const byte PlintBoetiek = 7;
    /// <summary>
    /// Matches the highest Plint constant, so values run from 1 to this count.
    /// </summary>
    private const int PlintSoorten = 7;

    /// <summary>
    /// Reset for each block by BebouwWijk through PlintKans, so this starting value only holds
    /// until the first block is built.
    /// </summary>
    private float _plintKans = 0.055f;
    private byte _plintVorige;

    // --- straatmeubilair, natuur en het water ---

    private const byte PropBoom = 40;
    private const byte PropTerrasje = 41;
    private const byte PropKiosk = 42;
    private const byte PropMonument = 43;
    private const byte PropRij = 44;
    private const byte PropPlantenbak = 45;
    private const byte PropLantaarn = 46;
    private const byte PropOprit = 47;

    public const byte VormPromenade = 11;
    public const byte VormGracht = 9;
    private const byte PropFietsenrek = 1;
    private const byte PropAuto = 2;
    private const byte PropPin = 3;
    private const byte PropHek = 4;
    private const byte PropBouwkraan = 5;
    private const byte PropHavenkraan = 6;
    private const byte PropKraam = 7;
    private const byte PropBank = 8;
    private const byte PropPakket = 9;
    private const byte PropFontein = 10;
    private const byte PropBoot = 11;
    private const byte PropPrullenbak = 12;
    private const byte PropScooter = 13;
    private const byte PropHanger = 14;
    private const byte PropParkeervak = 15;
    private const byte PropDeurlamp = 16;
    private const byte PropPolitieauto = 17;
    private const byte PropGraffiti = 18;
    private const byte PropBushokje = 19;
    private const byte PropTerras = 20;
    private const byte PropSlagboom = 21;
    private Vector2Int _stempelCel;
    private static Texture2D _iconen;

    public const float VerLopen = 600f;

    private System.Collections.Generic.List<UnityEngine.Vector2> _route;
    private int _routeIdx;
    private UnityEngine.Vector2 _doel;
    private bool _voorstel;
    private float _vast;
    private bool _herberekend;

    public Action<string, string> KlusOpPlek;
    public Action<string, string> AfkoelenOpPlek;
    public Action AanbodHier;
    public Action<Straatwereld.StraatDoel> DoelBereikt;

    private float _plekkenHierTijd;
    private Rect _plekRect;
    private Rect _plekVak;
    public bool AanbodInBeeld;
    public bool KlusBezig;
    private StraatPlek _plekBij;
    private PlekType _plekBijType;
    private bool _bijAanbod;
    private const float PlekkenVerversen = 30f;
    const float PlekStraal = 140f;
    private GUIStyle _leegStijl;
    private string _plekVoor, _plekKeuze;
    private bool _plekAlles;
    private const int PlekKort = 3;

    private string _melding;
    private float _meldingTot;
    private static string _fotomap;
    private static bool _fotomapGelezen;
    private bool _fotosGemaakt;
    private bool _wijkFotosGemaakt;
    private const float LaanStoep = 1.8f;

    private const int LaagGrond = 0;
    private const int LaagLicht = 1;
    private const int LaagVast = 2;
    private const int LaagMensen = 3;
    private const int LaagVignet = 4;
    private const int LaagMensenVast = 5;
    private Straatwereld.Bouwer _dyn;
    private Straatwereld.Bouwer _dynVast;
    private Mesh _dynamischVast;
    private Mesh _vignet;
    private float _loopFase;
    private float _kijkHoek;
    private const float PoppetjeMaat = 1f;

    public const byte VormWolkenkrabber = 10;
    public const byte TorenVierkant = 1;
    public const byte TorenRond = 2;
    public const byte TorenGetrapt = 3;
    public const byte TorenSchijf = 4;
    public const byte TorenNaald = 5;
    public const byte TorenSpits = 16;
    private const float NamenTot = 120f;

    private Vector2 _schuif;
    private Rect _instapRect;
    private bool _vingerBezig;
    private Rect _instapGui;
    public bool Linksrijden;
    private float _botsTot;
    private float _inhaal;
    private float _inhaalDoel;
    private float _inhaalVan;
    private bool _inhalend;
    public Action VervoerBetaald;
    public bool HeeftChauffeur;
    private Straatwereld.Rit _rit;
    private bool _ritChauffeur;
    private Vector2 _ritDoel;
    private Color _ritKleur;
    private float _ritTijd;
    private float _fade;
    private float _fadeDoel;
    private bool _ritGesprongen;
    private RitInfo _ritInfo;
    private List<Vector2> _taxiRoute;
    private int _taxiIdx;
    private Vector2 _taxiPos;
    private bool _oudInVoertuig;
    private RitOfferte _offerte;
    private bool _offerteBezig;
    private Rect _vervoerRect;
    private const float ZakenVerversen = 300f;
    private const int HoofdElke = 5;
    private const int Chunk = 4;
    private const float Loop = 7f;
    private const float Ren = 11f;

    public bool InVoertuig;
    public Action<string> WijkGewisseld;
    public Rect Vrij;
    public Rect KlikVrij;
    private Rect _beeld;
    public VeltaVan.Net.Api Api;
    public Action<string> PlaatsGewisseld;
    public Action<string, string, string> ZaakGekozen;
    public bool OpPlatteland;
    private Camera _cam;
    private Vector3 _oudeCamera;
    private float _oudeGrootte;
    private Color _oudeAchtergrond;
    private VeltaVan.Net.KaartStad _stad;
    private float _lon0;
    private float _lat0;
    private float _kx;
    private int _seed;
    private Vector2 _as1;
    private Vector2 _as2;
    private Vector2 _pos;
    private float _hoek;
    private float _snelheid;
    private float _wijkTimer;
    private Mesh _dynamisch;
    private string _vorigeZaak;
    private Straatwereld.ChunkWerk _werk;
    private const double ChunkBudgetMs = 2.5;
    private float _botsStraal;
    private bool _botsRijden;
    private Func<Vector2, bool> _botsVrij;
    private float _doelwitTimer;
    private Straatwereld.WijkVlak _wijkHier;

    // --- Bendes in de wereld ---

    public int BendeAantal => _bendePlek.Count;

    private void BendesLaden()
    {
        // StartCoroutine cannot run on an inactive GameObject, so the object must be active before
        // a request can start. Loading is also skipped on the countryside or when no district is
        // set.
        if (_bendeBezig || OpPlatteland || string.IsNullOrEmpty(WijkId) || !gameObject.activeInHierarchy) return;
        // For example, a load at t=100 in the same district blocks reloads until t=220.
        if (WijkId == _bendeWijk && Time.realtimeSinceStartup - _bendeTijd < BendesVerversen) return;

        // The district is captured here so both callbacks record the district that was requested,
        // even if WijkId changes while the request runs.
        string wijk = WijkId;
        _bendeBezig = true;
        // The time is stamped at the start of the request, so a failing request also waits the
        // full interval before it is retried.
        _bendeTijd = Time.realtimeSinceStartup;
        StartCoroutine(Api.Get<StraatBendeLijst>(
            "/api/straat/bendes?wijk=" + Uri.EscapeDataString(wijk),
            (StraatBendeLijst d) =>
            {
                _bendeBezig = false;
                _bendeWijk = wijk;
                // A null response or a missing list becomes an empty array, so PlaatsBendes then
                // clears every placement.
                _bendeData = d?.groepen ?? Array.Empty<StraatBende>();
                PlaatsBendes();
                // The encounter is opened only after placement, because OpenOntmoeting looks the
                // gang up in _bendePlek.
                if (d?.ontmoeting != null && d.ontmoeting.Open)
                    OpenOntmoeting(d.ontmoeting);
            },
            (long c, string t) =>
            {
                // On error the district still counts as loaded, which stops a retry on every call
                // until BendesVerversen has passed.
                _bendeBezig = false;
                _bendeWijk = wijk;
            }));
    }

    private void PlaatsBendes()
    {
        // The list is cleared first, so an unknown district leaves no gangs at all.
        _bendePlek.Clear();
        WijkVlak wijk = _wijken.Find(w => w.Wijk.id == _bendeWijk);
        if (wijk == null) return;

        // plekken die al bezet zijn, zodat groepen niet op elkaar staan
        var bezet = new List<Vector2>();
        // NPC positions count as occupied, so gangs are not placed on top of them.
        foreach (var n in _npcPlek)
            bezet.Add(n.Item2);

        foreach (StraatBende g in _bendeData)
        {
            if (g == null) continue;
            // The gang's x and y are fractions of the district's bounding box. With Kader min
            // (0,0), size (200,100) and x=0.5, y=0.25, the spot is (100,25).
            Vector2 plek = wijk.Kader.min + Vector2.Scale(new Vector2(g.x, g.y), wijk.Kader.size);
            // The bounding box can reach into other districts. For up to six steps the spot moves
            // 35% closer to the middle; after six steps 0.65^6, about 7.5%, of the original offset
            // remains.
            for (int k = 0; k < 6 && WijkOp(plek) != wijk; k++)
                plek = Vector2.Lerp(plek, wijk.Midden, 0.35f);

            // Hashing the gang id keeps the corner choice the same for a gang across reloads.
            var (hoek, richting) = Hoekplek(plek, Hash(g.id), bezet);
            // If the corner falls outside the district, a corner near the district middle is used
            // instead.
            if (WijkOp(hoek) != wijk)
                (hoek, richting) = Hoekplek(wijk.Midden, Hash(g.id), bezet);

            // Each chosen spot is marked occupied, so gangs earlier in _bendeData get first pick.
            bezet.Add(hoek);
            _bendePlek.Add((g, hoek, richting));
        }
    }

    private void BendesBijwerken()
    {
        // BendesLaden returns early unless the interval has passed or the district has changed, so
        // calling it here is cheap.
        BendesLaden();
        // Placements are only acted on when they belong to the current district.
        if (_naderBezig || _bendePlek.Count == 0 || _bendeWijk != WijkId || Api == null) return;
        // No new approach is started while an encounter is already on screen.
        if (_liveKeuze?.Ontmoeting != null && _liveKeuze.Ontmoeting.Open) return;

        float nu = Time.realtimeSinceStartup;
        foreach (var (groep, plek, _) in _bendePlek)
        {
            // A gang that was never approached counts as 999 seconds ago.
            float sinds = _bendeNaderd.TryGetValue(groep.id, out float toen) ? nu - toen : 999f;
            if (!StraatBendes.MoetNaderen((plek - _pos).magnitude, groep.rust, sinds)) continue;

            // The time is recorded before posting, so a failed request does not make the same gang
            // approach again on the next call.
            _bendeNaderd[groep.id] = nu;
            _naderBezig = true;
            StartCoroutine(Api.Post<BendeAntwoord>(
                "/api/straat/bendes/" + groep.id + "/naderen", null,
                (BendeAntwoord a) =>
                {
                    _naderBezig = false;
                    if (a?.ontmoeting != null && a.ontmoeting.Open)
                        OpenOntmoeting(a.ontmoeting);
                },
                (long c, string tekst) =>
                {
                    _naderBezig = false;
                }));
            // At most one approach is posted per call: the first gang in list order that
            // qualifies.
            return;
        }
    }

    private void OpenOntmoeting(BendeOntmoeting o)
    {
        // The encounter is matched to a placed gang by o.groep. If that gang is not placed,
        // nothing opens.
        foreach (var (bende, _, _) in _bendePlek)
        {
            if (bende.id != o.groep) continue;
            // Clearing _gekozen replaces any other selection with the gang panel.
            _gekozen = null;
            _liveKeuze = new LiveKeuze
            {
                Bende = bende,
                Ontmoeting = o,
                OntmoetingTot = Time.realtimeSinceStartup + o.seconden
            };
            return;
        }
    }

    private void BendeKeuze(Straatwereld.LiveKeuze k, string keuze)
    {
        // The Bezig flag blocks double clicks from posting the same choice twice.
        if (k == null || k.Bezig || k.Bende == null) return;
        k.Bezig = true;
        k.Uitslag = null;
        // The choice id from the server's keuzes list becomes the last part of the path.
        StartCoroutine(Api.Post<BendeAntwoord>(
            "/api/straat/bendes/" + k.Bende.id + "/" + keuze, null,
            (BendeAntwoord a) =>
            {
                k.Bezig = false;
                // The encounter closes on success and on failure alike.
                k.Ontmoeting = null;
                k.Uitslag = a?.melding;
                // Now minus -999 is always more than 120, so the next BendesLaden fetches again
                // even in the same district.
                _bendeTijd = -999f;
                Ververs?.Invoke();
            },
            (long c, string t) =>
            {
                k.Bezig = false;
                k.Ontmoeting = null;
                // The server's error text is shown as the result, wrapped in a rich-text colour
                // tag.
                k.Uitslag = "<color=#e0705e>" + t + "</color>";
            }));
    }

    private void TekenBendes(Straatwereld.Bouwer v, Straatwereld.Bouwer b)
    {
        foreach (var (groep, plek, richting) in _bendePlek)
        {
            // 62500 is 250 squared, so only gangs within 250 units are drawn. Comparing squared
            // lengths avoids a square root.
            if ((plek - _pos).sqrMagnitude > 62500f) continue;

            bool gekozen = _liveKeuze?.Bende != null && _liveKeuze.Bende.id == groep.id;
            float maat = StraatBendes.Maat(groep.soort);
            // The ring radius grows with member count and is scaled by the size for the gang kind.
            // The ring itself is 0.18 wide.
            float ring = StraatBendes.Ring(groep.leden) * maat;
            Color kleur = gekozen ? Alfa(Grens, 0.9f) : StraatBendes.RingKleur(groep.dreiging);
            // A resting gang that is not selected is drawn at 40% of its alpha, for example 0.9
            // becomes 0.36.
            if (groep.rust && !gekozen)
                kleur = Alfa(kleur, kleur.a * 0.4f);
            b.Ring(plek, ring, ring + 0.18f, kleur, 28);

            // This is richting turned 90 degrees, used for the side offset of extras.
            Vector2 zij = new Vector2(-richting.y, richting.x);
            Vector2[] leden = StraatBendes.Leden(groep.leden, richting);
            for (int m = 0; m < leden.Length; m++)
            {
                Vector2 lid = plek + leden[m] * maat;
                var (jas, broek) = StraatBendes.Kleren(groep.soort, m);
                // The first member faces the gang's direction. The others face a point 3 units
                // ahead of the group, so they turn toward the group's front.
                Vector2 kijk = m == 0 ? richting : (plek + richting * 3f - lid).normalized;

                // The shadow is lifted to Z 0.02 and Z is reset to 0 afterwards, so the figures
                // drawn next are not raised.
                v.Z = 0.02f;
                v.Schijf(lid + SchaduwWereld * 0.45f, 0.6f * maat, new Color(0f, 0f, 0f, 0.4f), 8);
                v.Z = 0f;

                // Frequency and phase depend on the member index and position, so the members do
                // not sway in step.
                float zwaai = Mathf.Sin(Time.time * (1.1f + 0.2f * m) + lid.x + m) * 0.25f;
                Figuur(v, lid, kijk, maat, jas, broek, 0.1f, zwaai * 4f);
                Kist(v, lid, kijk, 0.12f, 0.12f, 1.66f * maat, 1.76f * maat, broek, Maal(broek, 0.75f));

                // Only the first member carries a weapon, except for the spierballen kind, where
                // every member does.
                if (groep.gewapend && (m == 0 || groep.soort == "spierballen"))
                {
                    Vector2 opzij = new Vector2(-kijk.y, kijk.x);
                    Kist(v, lid + opzij * 0.36f + kijk * 0.18f, kijk, 0.16f, 0.04f,
                         0.9f * maat, 1f * maat, Hex("2a2a2e"), Hex("18181a"));
                }
            }

            switch (groep.soort)
            {
                case "dealer":
                    // The glow is raised to Z 1.1 and Z is then reset, so later geometry stays on
                    // the ground plane.
                    v.Z = 1.1f;
                    b.Gloed(plek + richting * 0.5f + zij * 0.25f, 0.45f,
                            new Color(0.95f, 0.55f, 0.45f, 0.45f), 8);
                    v.Z = 0f;
                    break;
                case "uitkijk":
                    Kist(v, plek - zij * 1.2f, richting, 0.75f, 0.2f, 0.2f, 0.65f,
                         Hex("3a3d44"), Hex("26282d"));
                    break;
            }
        }
    }

    private void TekenBendesOpKaart(Rect r, Vector2 nul)
    {
        foreach (var (groep, plek, _) in _bendePlek)
        {
            // Positions are converted to map pixels relative to nul. Points outside r are skipped.
            Vector2 p = NaarKaart(plek, r) - nul;
            if (p.x < 0f || p.y < 0f || p.x > r.width || p.y > r.height) continue;
            Color kleur = StraatBendes.RingKleur(groep.dreiging);
            // A 4×4 dot centred on the gang. Resting gangs are drawn faint at alpha 0.4.
            VeltaVan.Ui.Stijl.Vlak(new Rect(p.x - 2f, p.y - 2f, 4f, 4f),
                new Color(kleur.r, kleur.g, kleur.b, groep.rust ? 0.4f : 0.95f));
        }
    }

    private void BendePaneel(Straatwereld.LiveKeuze k, bool dichtbij, List<(string, Action)> acties,
                             out string titel, out string sub)
    {
        StraatBende b = k.Bende;
        titel = b.soort_naam;
        sub = "<color=#e0705e>" + LiveTekst.T("bende_leden", b.leden) + "</color> · " + b.dreiging_naam;
        if (b.gewapend)
            sub = sub + " · <color=#e0705e>" + LiveTekst.T("bende_gewapend") + "</color>";
        if (b.rust)
            sub = sub + " · " + LiveTekst.T("bende_rust");

        BendeOntmoeting o = k.Ontmoeting;
        if (o != null && o.Open)
        {
            // Seconds left are rounded up and clamped at zero, for example 4.2 becomes 5.
            int rest = Mathf.Max(0, Mathf.CeilToInt(k.OntmoetingTot - Time.realtimeSinceStartup));
            k.Uitslag = o.tekst + "\n<color=#9c9488>" + LiveTekst.T("bende_tijd", rest) + "</color>";
            // When time runs out, the encounter and its text are dropped, no actions are added,
            // and a reload is forced.
            if (rest <= 0)
            {
                k.Ontmoeting = null;
                k.Uitslag = null;
                _bendeTijd = -999f;
                return;
            }
            // A null keuzes list gives no buttons.
            foreach (BendeKeuze keus in o.keuzes ?? Array.Empty<BendeKeuze>())
            {
                // The id is captured by the closure, so each button posts its own choice.
                string keuze = keus.id;
                // Empty server text falls back to the localized key "bende_k_" plus the choice id.
                string tekst = string.IsNullOrEmpty(keus.tekst) ? LiveTekst.T("bende_k_" + keuze) : keus.tekst;
                // The run-away option shows its chance unless it is 100, for example "(65%)".
                string label = keuze == "weglopen" && o.kans_weg < 100
                    ? string.Format("{0} ({1}%)", tekst, o.kans_weg)
                    : tekst;
                acties.Add((label, () => BendeKeuze(k, keuze)));
            }
            return;
        }

        // The hint only fills an empty result, and only when the player is close.
        if (string.IsNullOrEmpty(k.Uitslag) && dichtbij)
            k.Uitslag = "<color=#9c9488>" + LiveTekst.T("bende_hint") + "</color>";
    }

    private void BebouwWijk(Straatwereld.Blok b, int i, int j, bool geenPark)
    {
        // The random generator is seeded from the world seed and the cell, so the same block is
        // built the same way every time.
        var rnd = new System.Random(Hash(_seed, i, j));
        VeltaVan.Net.WijkVorm vorm = b.Wijk.Wijk;
        CelBeeld cb = CelBeeldVan(i, j);
        // Stored in a field for the helper methods. It defaults to 30 when the district has no
        // Plaats.
        _rivaliteitNu = b.Wijk.Plaats?.Rivaliteit ?? 30f;
        string spec = vorm.specialiteit ?? "woonwijk";
        bool rijk = vorm.welvaart >= 1.25f || spec == "villawijk";
        bool arm = vorm.welvaart < 0.85f || spec == "krottenwijk";
        // && binds tighter than ||, so this is krottenwijk, or a winding grid in a South American
        // or African city.
        bool favela = spec == "krottenwijk"
                   || cb.Raster == "kronkelig"
                      && (cb.Type == Stadstype.ZuidAmerikaans || cb.Type == Stadstype.Afrikaans);

        for (int o = 0; o < 4; o++)
            b.Stoep[o] = StoepVan(i, j, o, cb, favela);
        // The buildable field is the inner rect after the pavement on each of the four sides.
        Rect veld = VeldVan(b.Binnen, b.Kanten, b.Stoep);
        b.Veld = veld;
        _plintKans = PlintKans(cb, spec);
        // Plint state is reset per block, so shop-front choices do not carry over from the
        // previous block.
        _plintVorige = 0;
        b.Landelijk = cb.Landelijk;
        b.Favela = favela;

        LegLanen(b, i, j, cb, spec, b.Lanen);
        while (_laanPunten.Count < b.Lanen.Count) _laanPunten.Add(new List<Vector2>());
        for (int p = 0; p < b.Lanen.Count; p++)
        {
            Laan laan = b.Lanen[p];
            LaanPunten(in laan, _laanPunten[p]);
        }
        List<Laan> lanen = b.Lanen;
        List<List<Vector2>> punten = _laanPunten;

        // Canal plots are added before the size check, so even a very small block keeps its
        // canals.
        for (int r = 0; r < 4; r++)
            if (b.Kanten[r] == Kant.Gracht)
                b.Kavels.Add(new Kavel { R = GrachtVak(i, j, r), Soort = 2, Vorm = VormGracht });

        // A field under 8 in either dimension gets no buildings.
        if (veld.width < 8f || veld.height < 8f) return;

        // The branches below are tried in order and the first that applies builds the block:
        // countryside, square in the centre, park, industry or harbour, square or promenade,
        // skyline, towers, slums, and then the ordinary building block.
        if (cb.Landelijk)
        {
            Boerenland(b, veld, rnd, lanen, punten);
            LanenAlsKavels(b, lanen, _punten);
            return;
        }

        if (cb.Hart && (cb.Type == Stadstype.Dorp || cb.Type == Stadstype.Europees))
        {
            Hartplein(b, veld, rnd, cb, spec);
            return;
        }

        // Park chance is 0 for a financial district, 0.12 for a rich one, 0.03 in Asian cities and
        // 0.06 otherwise. A park is only placed where there are no lanes.
        double parkKans = spec == "financieel_district" ? 0d
                        : rijk ? 0.12
                        : cb.Type == Stadstype.Aziatisch ? 0.03
                        : 0.06;
        if (!geenPark && lanen.Count == 0 && rnd.NextDouble() < parkKans)
        {
            b.Kavels.Add(new Kavel { R = veld, Soort = 1 });
            // 40% of parks get an inner plot of Soort 2, shrunk by 30% of the field width.
            if (rnd.NextDouble() < 0.4)
                b.Kavels.Add(new Kavel { R = Krimp(veld, veld.width * 0.3f), Soort = 2 });
            return;
        }

        if (spec == "industrieterrein" || spec == "havenkwartier")
        {
            Bedrijven(b, veld, rnd, cb, spec);
            return;
        }

        if (PleinOfPromenade(b, i, j, veld, rnd, cb, spec)) return;

        if (StraatStadsbeeld.Skyline(cb.Type, cb.Grootte, cb.Ligging, spec))
        {
            // Lanes are cleared and LanenAlsKavels is not called, so skyline blocks have no lanes.
            b.Lanen.Clear();
            Wolkenkrabbers(b, veld, rnd, cb, spec);
            return;
        }

        bool torens = spec == "financieel_district"
                   || cb.Type == Stadstype.Amerikaans && cb.Grootte >= 2
                      && (cb.Ligging < 0.2f
                          || (spec == "uitgaanscentrum" || spec == "handelswijk") && cb.Ligging < 0.45f)
                   || cb.Type == Stadstype.Aziatisch && cb.Grootte >= 3 && cb.Ligging < 0.22f;
        // Towers also need Hoogte of at least 22.
        if (torens && cb.Hoogte >= 22f)
        {
            b.Lanen.Clear();
            Torens(b, veld, rnd, cb, spec);
            return;
        }

        if (favela)
        {
            Krotten(b, veld, rnd, cb, lanen, punten);
            LanenAlsKavels(b, lanen, _punten);
            return;
        }

        Bouwblok(b, i, j, veld, rnd, cb, spec, rijk, arm, lanen, punten);
        LanenAlsKavels(b, lanen, _punten);
    }

    private Rect GrachtVak(int i, int j, int kant)
    {
        // Sides 1 and 3 lie on vertical lines and run along j. Sides 0 and 2 lie on horizontal
        // lines and run along i.
        bool staand = kant == 1 || kant == 3;
        int lijn = LijnVan(i, j, kant);
        int langs = staand ? j : i;
        // For langs 2, the span runs from 2·Cel to 3·Cel before it is trimmed.
        float van = langs * Cel;
        float tot = (langs + 1) * Cel;
        Vector2Int begin = staand ? new Vector2Int(lijn, langs) : new Vector2Int(langs, lijn);
        Vector2Int eind = staand ? new Vector2Int(lijn, langs + 1) : new Vector2Int(langs + 1, lijn);
        // Each end is shortened by half the width of a crossing street, so the canal stops at the
        // street edge.
        if (DwarsStraat(begin, staand))
            van += BreedteBij(langs, lijn, !staand) / 2f;
        if (DwarsStraat(eind, staand))
            tot -= BreedteBij(langs + 1, lijn, !staand) / 2f;

        float as0 = lijn * Cel;
        // The canal is 4.2 wide on one side of the line: side 0 from as0 up, side 2 down to as0,
        // side 1 left of as0, and the default case right of it.
        float breedte = 4.2f;
        switch (kant)
        {
            case 0:
                return Rect.MinMaxRect(van, as0, tot, as0 + breedte);
            case 2:
                return Rect.MinMaxRect(van, as0 - breedte, tot, as0);
            case 1:
                return Rect.MinMaxRect(as0 - breedte, van, as0, tot);
            default:
                return Rect.MinMaxRect(as0, van, as0 + breedte, tot);
        }
    }

    private string KiesBouw(Straatwereld.CelBeeld cb, string spec, bool rijk, System.Random r)
    {
        // Weights from the environment take precedence over the city-type defaults and are sampled
        // with a value in [0,1).
        Gewicht[] bouw = cb.Om?.bouw;
        if (bouw != null && bouw.Length != 0)
        {
            string keus = Omgeving.Kies(bouw, (float)r.NextDouble());
            // Below a height of 30, a drawn toren becomes a flat.
            if (keus == "toren" && cb.Hoogte < 30f)
                keus = "flat";
            return keus;
        }

        switch (cb.Type)
        {
            case Stadstype.Dorp:
                return r.NextDouble() < 0.6 ? "rijtjeshuis" : "vrijstaand";
            case Stadstype.Amerikaans:
                return cb.Ligging < 0.3f ? "flat" : rijk ? "villa" : "vrijstaand";
            case Stadstype.Aziatisch:
                return "shophouse";
            case Stadstype.ZuidAmerikaans:
                return "blokwoning";
            case Stadstype.Afrikaans:
                return "blokwoning";
            default:
                // This covers the remaining city types by Ligging. Below 0.32 it is an even split
                // between grachtenpand and stadsblok, below 0.62 it is stadsblok, and otherwise
                // rijtjeshuis; for example, 0.5 gives stadsblok.
                return cb.Ligging < 0.32f
                    ? (r.NextDouble() < 0.5 ? "grachtenpand" : "stadsblok")
                    : cb.Ligging < 0.62f ? "stadsblok" : "rijtjeshuis";
        }
    }
}

}
