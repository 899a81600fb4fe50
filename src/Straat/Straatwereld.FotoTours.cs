/*
 * Supports Straatwereld's screenshot tours and a few of its callbacks. Small sealed classes each
 * hold the values one callback needs, such as a block and target for side costs, a mode and target
 * for route search, a folder for screenshots, or result slots for an API load or a paid ride, and
 * expose the method passed on as a delegate. The three step classes implement IEnumerator<object>
 * by hand: each MoveNext runs the step chosen by staat, puts what the coroutine runner should wait
 * on in huidig, and sets the next staat. Several steps replace Straatwereld state (zoom, bende
 * placements, the open city and its callbacks) and put it back in a later step, so steps must run
 * in order to the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using VeltaVan.Net;
using DebuggerHiddenAttribute = System.Diagnostics.DebuggerHiddenAttribute;

namespace VeltaVan.Straat
{
    public sealed partial class Straatwereld : MonoBehaviour
    {
        private sealed partial class GrootVlakRand
        {
            /// <summary>
            /// Counts the cells in the two rows just outside edge e of the gv rectangle that belong
            /// to a wijk. Edge 0 checks rows J0-1 and J0-2, edge 2 checks J0+H and J0+H+1, edge 1
            /// checks columns I0+W and I0+W+1, and any other e falls to the left columns I0-1 and
            /// I0-2. For example, with W = 4, edge 0 tests 8 cells, so the result is between 0 and
            /// 8.
            /// </summary>
            internal int RandWijkCellen(int e)
            {
                int aantal = 0;
                // Horizontal edges (0 and 2) run along the width W; the vertical edges run along
                // the height H.
                for (int i = 0; i < ((e == 0 || e == 2) ? this.gv.W : this.gv.H); i++)
                {
                    // Looks two cells deep outward from the edge, so every position along the edge
                    // can contribute up to 2.
                    for (int stap = 1; stap <= 2; stap++)
                    {
                        UnityEngine.Vector2Int cel;
                        switch (e)
                        {
                        case 0:
                            cel = new UnityEngine.Vector2Int(this.gv.I0 + i, this.gv.J0 - stap);
                            break;
                        case 2:
                            cel = new UnityEngine.Vector2Int(this.gv.I0 + i, this.gv.J0 + this.gv.H - 1 + stap);
                            break;
                        case 1:
                            cel = new UnityEngine.Vector2Int(this.gv.I0 + this.gv.W - 1 + stap, this.gv.J0 + i);
                            break;
                        default:
                            cel = new UnityEngine.Vector2Int(this.gv.I0 - stap, this.gv.J0 + i);
                            break;
                        }
                        // A cell counts only when WijkVanCel returns a non-null wijk for it.
                        if (straatwereld.WijkVanCel(cel.x, cel.y) != null)
                            aantal++;
                    }
                }
                return aantal;
            }

            /// <summary>
            /// Averages the occupied outside cells per edge cell. Because two rows are checked, the
            /// value ranges from 0 to 2, not from 0 to 1. For example, W = 5 with 6 hits on edge 0
            /// gives 1.2. If the edge length is 0, the loop in RandWijkCellen never runs, and 0f /
            /// 0f yields NaN.
            /// </summary>
            internal float RandDichtheid(int e)
            {
                float aantal = (float)this.RandWijkCellen(e);
                int lengte = (e == 0 || e == 2) ? this.gv.W : this.gv.H;
                return aantal / (float)lengte;
            }
        }

        /// <summary>
        /// Holds one label rectangle so that Overlapt can be passed as a predicate that tests other
        /// rectangles against it.
        /// </summary>
        private sealed class LabelOverlap
        {
            public Rect label;

            internal bool Overlapt(Rect l)
            {
                return l.Overlaps(this.label);
            }
        }

        /// <summary>
        /// Hit-tests a point against recorded buttons. Only the Rect in each tuple is used; the
        /// string and int are ignored here.
        /// </summary>
        private sealed class KnopTreffer
        {
            public List<(Rect, string, int)> knoppen;

            internal bool RaaktKnop(Vector2 m)
            {
                // Returns on the first rectangle that contains m. An empty list gives false.
                foreach ((Rect, string, int) knop in this.knoppen)
                {
                    if (knop.Item1.Contains(m))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Scores the four sides of block b for reaching point doel. Vergelijk can then order side
        /// indices from cheapest to most expensive.
        /// </summary>
        private sealed class KantKosten
        {
            public Straatwereld.Blok b;
            public Vector2 doel;

            /// <summary>
            /// The cost is the signed distance from doel to side e of the inner rectangle, taken as
            /// an absolute value along that side's axis. It adds 1000 when Kanten[e] is non-zero
            /// and 70 when the side's normal has y above 0.5. For example, with doel.y = 12, yMin =
            /// 10, Kanten[0] = 0 and a normal with y not above 0.5, side 0 costs 2.
            /// </summary>
            internal float Kosten(int e)
            {
                Rect rect = this.b.Binnen;
                float afstand;
                switch (e)
                {
                case 0:
                    afstand = this.doel.y - rect.yMin;
                    break;
                case 1:
                    afstand = rect.xMax - this.doel.x;
                    break;
                case 2:
                    afstand = rect.yMax - this.doel.y;
                    break;
                default:
                    afstand = this.doel.x - rect.xMin;
                    break;
                }
                // The 1000 term outweighs distance, so a side whose Kanten byte is 0 ranks ahead
                // of a non-zero side unless their distances differ by more than 1000.
                return Mathf.Abs(afstand) + ((byte)this.b.Kanten[e] == 0 ? 0 : 1000) + ((Straatwereld.Normalen[e].y > 0.5f) ? 70 : 0);
            }

            /// <summary>
            /// Works as a Comparison&lt;int&gt; over side indices, and lower cost orders first.
            /// Kosten is recomputed for both sides on every comparison.
            /// </summary>
            internal int Vergelijk(int x, int y)
            {
                return this.Kosten(x).CompareTo(this.Kosten(y));
            }
        }

        /// <summary>
        /// Carries the travel mode and the target wegpunt z for route-search callbacks.
        /// RouteSchatting reads straatwereld and z through this object.
        /// </summary>
        private sealed class RouteKosten
        {
            public bool rijden;
            public Straatwereld straatwereld;

            /// <summary>
            /// Returns 0.6 only when driving and WegTussen reports a road between K1 and K2 that is
            /// verhard; every other case returns 1. Because &amp;&amp; short-circuits, WegTussen is
            /// not called at all when rijden is false.
            /// </summary>
            internal float SnelheidsFactor(Straatwereld.Wegpunt w)
            {
                bool verhard;
                UnityEngine.Vector2Int sp, vz;
                bool sneller = this.rijden && this.straatwereld.WegTussen(w.K1, w.K2, out verhard, out sp, out vz) && verhard;
                float factor;
                if (sneller)
                {
                    factor = 0.6f;
                }
                else
                {
                    factor = 1f;
                }
                return factor;
            }

            /// <summary>
            /// Target point of the search. It must be set before RouteSchatting.Schatting runs,
            /// because Schatting reads z.Punt.
            /// </summary>
            public Straatwereld.Wegpunt z;

            /// <summary>
            /// Step cost between two grid nodes. It passes the current mode on to WegKosten.
            /// </summary>
            internal float StapKosten(UnityEngine.Vector2Int p, UnityEngine.Vector2Int q)
            {
                return this.straatwereld.WegKosten(p, q, this.rijden);
            }
        }

        /// <summary>
        /// Estimates the remaining route cost from node k as the straight-line distance from K(k)
        /// to the target point, scaled by factor. For example, a distance of 50 with factor 0.6
        /// gives 30.
        /// </summary>
        private sealed class RouteSchatting
        {
            public float factor;
            public Straatwereld.RouteKosten route;

            internal float Schatting(UnityEngine.Vector2Int k)
            {
                return (this.route.straatwereld.K(k) - this.route.z.Punt).magnitude * this.factor;
            }
        }

        /// <summary>
        /// Holds the screenshot folder and a real-time deadline tot, which FotoTourStappen sets
        /// before it waits on InVoertuigOfVerlopen.
        /// </summary>
        private sealed class FotoTourFotos
        {
            public string map;
            public Straatwereld straatwereld;
            public float tot;

            internal void NeemFoto(string naam)
            {
                // Writes zz-<naam>.png into map. ScreenCapture.CaptureScreenshot captures at the
                // end of the frame, so the steps that call it yield before they change the scene
                // again.
                UnityEngine.ScreenCapture.CaptureScreenshot(Path.Combine(this.map, "zz-" + naam + ".png"));
            }

            /// <summary>
            /// Predicate for WaitUntil. The wait ends once the player is in a vehicle or real time
            /// passes tot. realtimeSinceStartup is not affected by time scale.
            /// </summary>
            internal bool InVoertuigOfVerlopen()
            {
                return this.straatwereld.InVoertuig || Time.realtimeSinceStartup > this.tot;
            }
        }

        private sealed class StedenTourFoto
        {
            public Straatwereld straatwereld;

            public string map;

            /// <summary>
            /// Logs the block under the current position, then saves a camera image as
            /// zz-t-&lt;naam&gt;.png in map.
            /// </summary>
            internal void NeemCameraFoto(string naam)
            {
                Vector2 raster = this.straatwereld.NaarRaster(this.straatwereld._pos);
                // The world position becomes raster coordinates and is floored per Cel to a cell.
                // For example, raster (130, 45) with Cel 20 gives cell (6, 2).
                Debug.Log("[Straat foto] " + naam + ": " + this.straatwereld.BlokInfo(new Vector2Int(Mathf.FloorToInt(raster.x / (float)this.straatwereld.Cel), Mathf.FloorToInt(raster.y / (float)this.straatwereld.Cel))));
                this.straatwereld.CameraFoto(Path.Combine(this.map, "zz-t-" + naam + ".png"));
            }
        }

        /// <summary>
        /// Result slot for an asynchronous city load. The tour polls klaar and then reads stad.
        /// </summary>
        private sealed class StadLaden
        {
            public KaartStad stad;

            public bool klaar;

            internal void Geladen(KaartStad s)
            {
                this.stad = s;
                // klaar is set after stad, so a poller that sees klaar already has the result.
                this.klaar = true;
            }

            /// <summary>
            /// Failure also sets klaar so the poller stops waiting. stad is left as it was, and the
            /// tour clears it before each request, so a failed load reads as null.
            /// </summary>
            internal void Mislukt(long c, string t)
            {
                this.klaar = true;
            }
        }

        private sealed class LaTourZoeker
        {
            public string map;

            public Straatwereld straatwereld;

            internal void NeemFoto(string naam)
            {
                UnityEngine.ScreenCapture.CaptureScreenshot(Path.Combine(this.map, "zz-t-" + naam + ".png"));
            }

            /// <summary>
            /// True when any lot of the block at cell c has Vorm 11.
            /// </summary>
            internal bool HeeftPromenade(UnityEngine.Vector2Int c)
            {
                return this.straatwereld.BlokOp(c.x, c.y).Kavels.Exists((Kavel k) => k.Vorm == 11);
            }

            /// <summary>
            /// True when the block at cell c has a prop of Soort 43, or a prop of Soort 10 whose
            /// Maat exceeds 3.
            /// </summary>
            internal bool HeeftPlein(UnityEngine.Vector2Int c)
            {
                return this.straatwereld.BlokOp(c.x, c.y).Props.Exists((Prop p) => p.Soort == 43 || (p.Soort == 10 && p.Maat > 3f));
            }
        }

        /// <summary>
        /// Orders street spots by their distance from hartW. Squared lengths keep the same order as
        /// real distances without taking a square root.
        /// </summary>
        private sealed class PlekVolgorde
        {
            public Vector2 hartW;
            public Straatwereld.LaTourZoeker zoeker;

            internal int Vergelijk(StraatPlek a, StraatPlek b)
            {
                Vector2 verschil = zoeker.straatwereld.RuwPunt(a) - hartW;
                float afstand = verschil.sqrMagnitude;
                return afstand.CompareTo((zoeker.straatwereld.RuwPunt(b) - hartW).sqrMagnitude);
            }
        }

        private sealed class BetaaldeRit
        {
            public Straatwereld straatwereld;

            public bool chauffeur;

            public Vector2 doel;

            public string label;

            /// <summary>
            /// Stores the ride info and chauffeur flag, then starts the ride to doel. The speed-up
            /// comes from info when it is positive; otherwise it is 2.6 with a chauffeur and 2.2
            /// without. For example, a null info without a chauffeur starts at 2.2. VervoerBetaald
            /// is raised afterwards, and only if it has subscribers.
            /// </summary>
            internal void Begin(RitInfo info)
            {
                straatwereld._ritInfo       = info;
                straatwereld._ritChauffeur  = chauffeur;
                straatwereld.StartRit(doel, label, info != null && info.versnelling > 0f
                    ? info.versnelling
                    : (chauffeur ? 2.6f : 2.2f));
                straatwereld.VervoerBetaald?.Invoke();
            }

            internal void Beantwoord(RitAntwoord a)
            {
                // A null answer starts the ride with default values instead of throwing.
                Begin(a != null ? a.rit : null);
            }

            /// <summary>
            /// When Meet is set, a 404 still starts the ride with default values. Any other failure
            /// cancels the ride and shows a message for 3 real-time seconds. That message is the
            /// server text, or the localized taxi_niet text when the server text is empty.
            /// </summary>
            internal void Mislukt(long code, string tekst)
            {
                if (this.straatwereld.Meet && code == 404L)
                {
                    this.Begin(null);
                    return;
                }
                this.straatwereld._rit        = Rit.Geen;
                this.straatwereld._melding    = string.IsNullOrEmpty(tekst) ? Straattekst.T("taxi_niet") : tekst;
                this.straatwereld._meldingTot = Time.realtimeSinceStartup + 3f;
            }
        }

        /// <summary>
        /// Coroutine that photographs bende groups. It waits for the current groups to finish
        /// loading, swaps them for four sample groups, frames and photographs them, opens a sample
        /// encounter panel, photographs that, and then puts the original groups back.
        /// </summary>
        private sealed class BendeFotosStappen : IEnumerator<object>, IEnumerator, IDisposable
        {
            /// <summary>
            /// Step to run on the next MoveNext. -1 means a step is running or the enumerator has
            /// finished.
            /// </summary>
            private int staat;

            /// <summary>
            /// Value handed to the coroutine runner: null waits one frame, and a wait object or
            /// nested enumerator is awaited.
            /// </summary>
            private object huidig;

            public string map;

            public Straatwereld straatwereld;

            /// <summary>
            /// Passed by ref, so FotoInMap can update it in place between shots.
            /// </summary>
            private Straatwereld.FotoMap foto;

            /// <summary>
            /// Real-time limit of 6 seconds for waiting while _bendeBezig stays set.
            /// </summary>
            private float wachtTot;

            /// <summary>
            /// Copy of the real placements, restored in the last step.
            /// </summary>
            private List<ValueTuple<StraatBende, Vector2, Vector2>> bewaard;

            /// <summary>
            /// a is the starting step; 0 begins the tour.
            /// </summary>
            [DebuggerHidden]
            public BendeFotosStappen(int a)
            {
                staat = a;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
            }

            /// <summary>
            /// Steps 0 and 1 leave the switch and reach the shared wait check below it. Every other
            /// step returns from inside the switch. Setting staat to -1 at the start of each case
            /// means a step that throws leaves the enumerator finished.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                var straatwereld = this.straatwereld;
                switch (this.staat)
                {
                default:
                    return false;
                case 0:
                    this.staat = -1;
                    this.foto.map = this.map;
                    this.wachtTot = Time.realtimeSinceStartup + 6f;
                    break;
                case 1:
                    this.staat = -1;
                    break;
                case 2:
                    this.staat = -1;
                    // Takes the shot of the sample groups after the camera move from step 2's
                    // predecessor has completed.
                    Straatwereld.FotoInMap("1g-bendes", ref this.foto);
                    this.huidig = null;
                    this.staat = 3;
                    return true;
                case 3:
                    this.staat = -1;
                    // As the list was filled below, index 2 holds the groep sample with id tour2.
                    // The panel therefore shows that group.
                    var bende = straatwereld._bendePlek[2].Item1;
                    straatwereld._liveKeuze =
                        new LiveKeuze
                        {
                            Bende = bende,
                            Ontmoeting =
                                new BendeOntmoeting
                                {
                                    groep  = bende.id,
                                    soort  = "beroven",
                                    tekst  = "…",
                                    bedrag = 100,
                                    kans_weg = 40,
                                    seconden = 60,
                                    keuzes = (new BendeKeuze[]
                                    {
                                        new BendeKeuze { id = "betalen" },
                                        new BendeKeuze { id = "weglopen" },
                                        new BendeKeuze { id = "vechten" }
                                    })
                                },
                            OntmoetingTot = Time.realtimeSinceStartup + 60f
                        };
                    // Gives the panel 0.4 real seconds to appear before the shot.
                    this.huidig = new WaitForSecondsRealtime(0.4f);
                    this.staat = 4;
                    return true;
                case 4:
                    this.staat = -1;
                    Straatwereld.FotoInMap("1h-bende-paneel", ref this.foto);
                    this.huidig = null;
                    this.staat = 5;
                    return true;
                case 5:
                    this.staat = -1;
                    // Closing the choice first means the restored groups are not shown with the
                    // sample panel.
                    straatwereld._liveKeuze = null;
                    straatwereld._bendePlek.Clear();
                    straatwereld._bendePlek.AddRange(this.bewaard);
                    return false;
                }

                // While groups are still loading and the 6-second limit has not passed, the
                // coroutine waits one frame and re-enters through step 1.
                if (straatwereld._bendeBezig && Time.realtimeSinceStartup < this.wachtTot)
                {
                    this.huidig = null;
                    this.staat = 1;
                    return true;
                }
                Debug.Log(string.Format("[Straat bendes] {0} groepen in {1}", straatwereld._bendePlek.Count, straatwereld._bendeWijk));
                // Copies the list before Clear; without the copy, the saved groups would be
                // emptied too.
                this.bewaard = new List<(StraatBende, Vector2, Vector2)>(straatwereld._bendePlek);
                straatwereld._bendePlek.Clear();
                (string, int, int, bool)[] voorbeelden = new (string, int, int, bool)[]
                {
                    ("uitkijk", 1, 1, false),
                    ("dealer", 2, 1, false),
                    ("groep", 4, 2, true),
                    ("spierballen", 3, 3, true)
                };
                // Places the samples along _as1 at offsets (i - 1.5) * 6, which gives -9, -3, 3
                // and 9 for i = 0 to 3, so they sit centred on the player, all facing -_as2.
                for (int i = 0; i < voorbeelden.Length; i++)
                {
                    var rij = voorbeelden[i];
                    var soort = rij.Item1;
                    var leden = rij.Item2;
                    var dreiging = rij.Item3;
                    var gewapend = rij.Item4;
                    straatwereld._bendePlek.Add(ValueTuple.Create<StraatBende, Vector2, Vector2>(new StraatBende
                    {
                        id = "tour" + i,
                        soort = soort,
                        soort_naam = soort,
                        leden = leden,
                        dreiging = dreiging,
                        dreiging_naam = "",
                        gewapend = gewapend
                    }, straatwereld._pos + straatwereld._as1 * (((float)i - 1.5f) * 6f), -straatwereld._as2));
                }
                // Yields the camera move from Kijk aimed at the player position. Step 2
                // photographs once that move finishes.
                this.huidig = straatwereld.Kijk(straatwereld._pos, 28f, 1.2f);
                this.staat = 2;
                return true;
            }

            object IEnumerator<object>.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.huidig;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                // The steps cannot restart; a new instance is needed to run the tour again.
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return this.huidig;
                }
            }
        }

        /// <summary>
        /// Top-level screenshot tour. It measures and photographs the night scene and an overview,
        /// runs the live photos, proposes a route and waits for the drive, then runs collision,
        /// city and street shots, and finally sets FotosKlaar.
        /// </summary>
        private sealed class FotoTourStappen : IEnumerator<object>, IEnumerator, IDisposable
        {
            private int staat;

            private object huidig;

            public string map;

            public Straatwereld straatwereld;

            private Straatwereld.FotoTourFotos fotos;

            /// <summary>
            /// Zoom in effect before the overview shot, restored in step 6.
            /// </summary>
            private float oudeZoom;

            [DebuggerHidden]
            public FotoTourStappen(int a)
            {
                this.staat = a;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
            }

            /// <summary>
            /// Each case runs one step and yields. Most cases yield a nested coroutine or wait so
            /// the runner finishes it before the next step.
            /// </summary>
            bool IEnumerator.MoveNext()
            {
                var straatwereld = this.straatwereld;

                switch (staat)
                {
                    default: return false;
                    case 0:
                        staat = -1;
                        fotos     = new FotoTourFotos();
                        fotos.map = map;
                        fotos.straatwereld = this.straatwereld;

                        // Instappen is called only when InVoertuig is already true, so the tour
                        // starts from that adjusted state.
                        if (straatwereld.InVoertuig) straatwereld.Instappen();
                        huidig = new WaitForSecondsRealtime(0.5f);
                        staat = 1;
                        return true;
                    case 1:
                        staat = -1;

                        // With the -straattour command-line argument, only the large-city tour
                        // runs and the whole tour then ends at step 2.
                        if (Array.IndexOf(Environment.GetCommandLineArgs(), "-straattour") >= 0)
                        {
                            huidig = straatwereld.GroteStedenTour(fotos.map);
                            staat = 2;
                            return true;
                        }

                        huidig = straatwereld.Meting("staan", 240);
                        staat = 3;
                        return true;
                    case 2:
                        staat = -1;
                        straatwereld.FotosKlaar = true;
                        return false;
                    case 3:
                        staat = -1;
                        fotos.NeemFoto("1-nacht");
                        huidig = null;
                        staat = 4;
                        return true;
                    case 4:
                        staat = -1;
                        // Both the target and the current zoom are set to 150, so the overview is
                        // taken at that zoom straight away.
                        oudeZoom = straatwereld._zoom;
                        straatwereld._zoom = 150f;
                        straatwereld._zoomNu = 150f;
                        huidig = straatwereld.Meting("uitgezoomd", 240);
                        staat = 5;
                        return true;
                    case 5:
                        staat = -1;
                        fotos.NeemFoto("1b-overzicht");
                        huidig = null;
                        staat = 6;
                        return true;
                    case 6:
                        staat = -1;
                        // Puts back both zoom values saved in step 4 before the live photos.
                        straatwereld._zoom = oudeZoom;
                        straatwereld._zoomNu = oudeZoom;
                        huidig = straatwereld.LiveFotos(fotos.map);
                        staat = 7;
                        return true;
                    case 7:
                        staat = -1;
                        huidig = new WaitForSecondsRealtime(0.3f);
                        staat = 8;
                        return true;
                    case 8:
                        staat = -1;
                        // Makes sure a vehicle is set so the route proposal can offer driving.
                        if (string.IsNullOrEmpty(straatwereld.Vervoer))
                        {
                            straatwereld.Vervoer     = "auto";
                            straatwereld.VervoerNaam = "Testauto";
                        }
                        // The target lies 0.7 and 0.6 times _kaartHalf from the player along x and
                        // y.
                        straatwereld.GaNaar(straatwereld._pos + new Vector2(straatwereld._kaartHalf * 0.7f, straatwereld._kaartHalf * 0.6f));
                        huidig = new WaitForSecondsRealtime(1.2f);
                        staat = 9;
                        return true;
                    case 9:
                        staat = -1;
                        fotos.NeemFoto("2-route-voorstel");
                        huidig = null;
                        staat = 10;
                        return true;
                    case 10:
                        // An extra frame between the route shot and closing the proposal.
                        staat = -1;
                        huidig = null;
                        staat = 11;
                        return true;
                    case 11:
                        staat = -1;
                        // Closes the proposal and gives the player 15 real seconds to get into the
                        // vehicle. After that, the WaitUntil ends either way.
                        straatwereld._voorstel = false;
                        fotos.tot              = Time.realtimeSinceStartup + 15f;
                        huidig = new WaitUntil(fotos.InVoertuigOfVerlopen);
                        staat = 12;
                        return true;
                    case 12:
                        staat = -1;
                        huidig = new WaitForSecondsRealtime(1.2f);
                        staat = 13;
                        return true;
                    case 13:
                        staat = -1;
                        fotos.NeemFoto("3-rijden");
                        huidig = straatwereld.Meting("rijden", 300);
                        staat = 14;
                        return true;
                    case 14:
                        staat = -1;
                        fotos.NeemFoto("4-rijden-later");
                        huidig = straatwereld.BotsFotos();
                        staat = 15;
                        return true;
                    case 15:
                        staat = -1;
                        huidig = straatwereld.GroteStedenTour(fotos.map);
                        staat = 16;
                        return true;
                    case 16:
                        staat = -1;
                        huidig = straatwereld.StedenFotos(fotos.map);
                        staat = 17;
                        return true;
                    case 17:
                        staat = -1;
                        // FotosKlaar is set at both exits of the tour, steps 2 and 17.
                        straatwereld.FotosKlaar = true;
                        return false;
                }
            }

            object IEnumerator<object>.Current
            {
                [DebuggerHidden]
                get
                {
                    return huidig;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return huidig;
                }
            }
        }

        /// <summary>
        /// Visits each city in GroteSteden. For each one it loads the city from the API, opens it,
        /// photographs a street, the centre and a skyline view, and for some codes takes a far view
        /// and runs LaTour. Afterwards it reopens the original city and restores position and
        /// callbacks.
        /// </summary>
        private sealed class GroteStedenTourStappen : IEnumerator<object>, IEnumerator, IDisposable
        {
            private int staat;

            private object huidig;

            public Straatwereld straatwereld;

            public string map;

            private Straatwereld.StadLaden laden;

            private Straatwereld.StedenTourFoto foto;

            /// <summary>
            /// Together with the following fields, this holds the state saved in step 0 and put
            /// back by VolgendeStad once every city is done.
            /// </summary>
            private KaartStad oudeStad;

            private string oudeWijk;

            private Vector2 oudePos;

            /// <summary>
            /// Change callbacks are held here while the tour runs with them cleared.
            /// </summary>
            private Action<string> oudWijkGewisseld;

            private Action<string> oudPlaatsGewisseld;

            private ValueTuple<string, string>[] steden;

            /// <summary>
            /// Position in steden. It advances on both success and failure.
            /// </summary>
            private int index;

            private string code;

            /// <summary>
            /// Real-time limit of 15 seconds for the current city's load.
            /// </summary>
            private float wachtTot;

            /// <summary>
            /// Centre cell of the open city, taken from HartCel. Camera targets are offsets from
            /// its column.
            /// </summary>
            private Vector2Int hart;

            /// <summary>
            /// Raster point near the centre from which the street shot is taken.
            /// </summary>
            private Vector2 kruis;

            [DebuggerHidden]
            public GroteStedenTourStappen(int a)
            {
                staat = a;
            }

            /// <summary>
            /// Dispose does nothing, so stopping the enumerator early leaves the tour city open and
            /// the saved callbacks cleared.
            /// </summary>
            [DebuggerHidden]
            void IDisposable.Dispose()
            {
            }

            bool IEnumerator.MoveNext()
            {
                var straatwereld = this.straatwereld;

                switch (staat)
                {
                    default: return false;

                    case 0:
                        staat = -1;
                        foto = new StedenTourFoto();
                        foto.straatwereld = this.straatwereld;
                        foto.map = map;

                        // Without an API or an open city, the tour ends immediately, before any
                        // state is saved or changed.
                        if (straatwereld.Api == null || straatwereld._stad == null) return false;
                        oudeStad           = straatwereld._stad;
                        oudeWijk           = straatwereld.WijkId;
                        oudePos            = straatwereld._pos;
                        oudWijkGewisseld   = straatwereld.WijkGewisseld;
                        oudPlaatsGewisseld = straatwereld.PlaatsGewisseld;
                        // Cleared so opening tour cities does not notify listeners. They are
                        // restored after the last city.
                        straatwereld.WijkGewisseld   = null;
                        straatwereld.PlaatsGewisseld = null;
                        straatwereld.StopRoute();
                        straatwereld.InVoertuig = false;
                        straatwereld._testToets = null;

                        steden = GroteSteden;
                        index  = 0;
                        return VolgendeStad(straatwereld);

                    case 1:
                        staat = -1;
                        // Re-entry point for the per-frame polling in WachtOpStad.
                        return WachtOpStad(straatwereld);

                    case 2:
                        staat = -1;
                        foto.NeemCameraFoto(code + "-laan");
                        // A measurement runs after the street shot only for la. Other codes
                        // continue after one frame.
                        if (code == "la")
                        {
                            huidig = straatwereld.Meting(code + "-laan", 120);
                            staat = 3;
                            return true;
                        }
                        huidig = null;
                        staat = 4;
                        return true;

                    case 3:
                        staat = -1;
                        huidig = null;
                        staat = 4;
                        return true;

                    case 4:
                        staat = -1;
                        // Centre view aimed at the middle of the hart column, 1.5 cells below it
                        // in raster y.
                        huidig = straatwereld.Kijk(straatwereld.UitRaster(new Vector2((hart.x + 0.5f) * (float)straatwereld.Cel, (hart.y - 1.5f) * (float)straatwereld.Cel)), 110f, 3f);
                        staat = 5;
                        return true;

                    case 5:
                        staat = -1;
                        foto.NeemCameraFoto(code + "-centrum");
                        if (code == "la" || code == "ny")
                        {
                            huidig = straatwereld.Meting(code + "-centrum", 120);
                            staat = 6;
                            return true;
                        }
                        huidig = null;
                        staat = 7;
                        return true;

                    case 6:
                        staat = -1;
                        huidig = null;
                        staat = 7;
                        return true;

                    case 7:
                        staat = -1;
                        // Skyline view aimed 3 cells below hart.
                        huidig = straatwereld.Kijk(straatwereld.UitRaster(new Vector2((hart.x + 0.5f) * (float)straatwereld.Cel, ((float)hart.y - 3f) * (float)straatwereld.Cel)), 160f, 4f);
                        staat = 8;
                        return true;

                    case 8:
                        staat = -1;
                        foto.NeemCameraFoto(code + "-skyline");
                        if (code == "la" || code == "ny" || code == "dubai")
                        {
                            huidig = straatwereld.Meting(code + "-skyline", 120);
                            staat = 9;
                            return true;
                        }
                        huidig = null;
                        staat = 10;
                        return true;

                    case 9:
                        staat = -1;
                        huidig = null;
                        staat = 10;
                        return true;

                    case 10:
                        staat = -1;
                        // Only la, dubai and ny get the far view from 5 cells below at maximum
                        // zoom. Other cities go straight on.
                        if (code != "la" && code != "dubai" && code != "ny")
                        {
                            return LaTourOfVolgende(straatwereld);
                        }
                        huidig = straatwereld.Kijk(straatwereld.UitRaster(new Vector2((hart.x + 0.5f) * (float)straatwereld.Cel, ((float)hart.y - 5f) * (float)straatwereld.Cel)), StraatKwaliteit.MaxZoom, 5f);
                        staat = 11;
                        return true;

                    case 11:
                        staat = -1;
                        foto.NeemCameraFoto(code + "-ver");
                        if (code == "la")
                        {
                            huidig = straatwereld.Meting(code + "-ver", 120);
                            staat = 12;
                            return true;
                        }
                        huidig = null;
                        staat = 13;
                        return true;

                    case 12:
                        staat = -1;
                        huidig = null;
                        staat = 13;
                        return true;

                    case 13:
                        staat = -1;
                        // Step 14 is reached only after LaTour has finished for la.
                        return LaTourOfVolgende(straatwereld);

                    case 14:
                        staat = -1;
                        return StadKlaar(straatwereld);

                    case 15:
                        staat = -1;
                        return false;
                }
            }

            /// <summary>
            /// Starts loading steden[index], or restores the original city once every city has been
            /// handled. Both paths return true, except that the first path returns whatever
            /// WachtOpStad does, which is also true.
            /// </summary>
            private bool VolgendeStad(Straatwereld straatwereld)
            {
                if (index < steden.Length)
                {
                    ValueTuple<string, string> stad = steden[index];
                    string sleutel = stad.Item1;
                    code = stad.Item2;
                    laden = new StadLaden();
                    laden.stad  = null;
                    laden.klaar = false;
                    // The request runs as its own coroutine and reports into laden. This
                    // enumerator only polls laden.
                    straatwereld.StartCoroutine(straatwereld.Api.Get<KaartStad>("/api/kaart/stad/" + sleutel, laden.Geladen, laden.Mislukt));
                    wachtTot = Time.realtimeSinceStartup + 15f;
                    return WachtOpStad(straatwereld);
                }

                // After the last city, the saved city, wijk, position and callbacks are put back.
                // Zoom is set to 45, and the NPC list is emptied. Step 15 then ends the enumerator
                // after 0.5 seconds.
                steden = null;
                straatwereld.Open(oudeStad, oudeWijk);
                straatwereld._pos = oudePos;
                straatwereld._camVorig = new Vector2(1E+06f, 1E+06f);
                straatwereld._npcs.Clear();
                straatwereld._zoom = 45f;
                straatwereld.WijkGewisseld   = oudWijkGewisseld;
                straatwereld.PlaatsGewisseld = oudPlaatsGewisseld;
                huidig = new WaitForSecondsRealtime(0.5f);
                staat = 15;
                return true;
            }

            /// <summary>
            /// Waits one frame at a time until the load reports or 15 seconds pass. A failed load,
            /// a timeout or a city with no wijken is logged and skipped within the same MoveNext,
            /// so several failing cities in a row are passed over before anything yields.
            /// </summary>
            private bool WachtOpStad(Straatwereld straatwereld)
            {
                if (!laden.klaar && Time.realtimeSinceStartup < wachtTot)
                {
                    huidig = null;
                    staat = 1;
                    return true;
                }
                if (laden.stad?.wijken == null || laden.stad.wijken.Length == 0)
                {
                    Debug.Log("[Straat stad] " + code + ": niet geladen");
                    index++;
                    return VolgendeStad(straatwereld);
                }
                straatwereld.Open(laden.stad, "");
                straatwereld._npcs.Clear();
                straatwereld.LogStad(code);
                hart  = straatwereld.HartCel();
                // Rounds hart to the nearest multiple of 5 cells. For example, (12, 18) gives (10,
                // 20), then Cel scales it to raster units. Integer cells divided by 5 never end in
                // .5, so Mathf.Round never has to break a tie.
                kruis = new Vector2(Mathf.Round(hart.x / 5f) * 5f, Mathf.Round(hart.y / 5f) * 5f) * (float)straatwereld.Cel;
                // If no wijk lies at the rounded point, hart itself is used.
                if (straatwereld.WijkOp(straatwereld.UitRaster(kruis)) == null)
                {
                    kruis = new Vector2(hart.x, hart.y) * (float)straatwereld.Cel;
                }
                // Street view from slightly left and below the crossing, 0.35 and 0.1 of a cell.
                huidig = straatwereld.Kijk(straatwereld.UitRaster(kruis + new Vector2(-straatwereld.Cel * 0.35f, -straatwereld.Cel * 0.1f)), 45f, 2.5f);
                staat = 2;
                return true;
            }

            /// <summary>
            /// Only la runs the extra LaTour coroutine before the city is closed off; other codes
            /// go straight to the next city.
            /// </summary>
            private bool LaTourOfVolgende(Straatwereld straatwereld)
            {
                if (code == "la")
                {
                    huidig = straatwereld.LaTour(foto.map, foto.NeemCameraFoto, hart, kruis);
                    staat = 14;
                    return true;
                }
                return StadKlaar(straatwereld);
            }

            /// <summary>
            /// Clears the per-city state and moves to the next entry, which either loads that city
            /// or restores the original one.
            /// </summary>
            private bool StadKlaar(Straatwereld straatwereld)
            {
                laden = null;
                hart  = default(Vector2Int);
                kruis = default(Vector2);
                code  = null;
                index++;
                return VolgendeStad(straatwereld);
            }

            object IEnumerator<object>.Current
            {
                [DebuggerHidden]
                get
                {
                    return huidig;
                }
            }

            [DebuggerHidden]
            void IEnumerator.Reset()
            {
                throw new NotSupportedException();
            }

            object IEnumerator.Current
            {
                [DebuggerHidden]
                get
                {
                    return huidig;
                }
            }
        }

        private sealed partial class LaTourStappen : IEnumerator<object>, IEnumerator, IDisposable
        {
            private int staat;

            private object huidig;

            public string map;

            public Straatwereld straatwereld;

            public Vector2Int hart;

            /// <summary>
            /// Callback that takes a shot name, invoked as Action&lt;string&gt;.
            /// </summary>
            public Action<string> foto;

            private Straatwereld.LaTourZoeker zoeker;

            public Vector2 kruis;

            private Vector2 start;

            private Wegprofiel profiel;

            private Vector2 strook;

            private float inhaalTot;

            private bool ingehaald;

            private Vector2 rij;

            private float rijX;

            private float wachtTot;

            private float plekkenTot;

            private StraatPlek gevonden;

            /// <summary>
            /// a is the starting step stored in staat.
            /// </summary>
            [DebuggerHidden]
            public LaTourStappen(int a)
            {
                staat = a;
            }

            [DebuggerHidden]
            void IDisposable.Dispose()
            {
            }
        }
    }
}
