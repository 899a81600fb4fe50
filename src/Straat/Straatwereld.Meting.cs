/*
 * Part of the street world component that covers three jobs: the live panel for a selected gang,
 * NPC or player, with its action buttons; measurement and screenshot runs that only work when
 * `_fotomap` is set; and drawing the place map. `TekenLivePaneel` reads `_liveKeuze` and `_pos`
 * and leaves behind the panel rects that other input code can use. `MeetBegin` and `MeetEind` wrap
 * each update and add into counters, which `Meting` resets, samples over a number of frames and
 * logs. `TekenPlaatskaart` calls `KaartBeeld` to set the map centre and scale from the `_kz`
 * fields, then gathers markers, handles input and draws in a fixed layer order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeltaVan.Ui;
namespace VeltaVan.Straat
{
public sealed partial class Straatwereld : MonoBehaviour
{
/// <summary>
/// Builds a list of (label, action) pairs for the kind of selection, sizes the panel from the
/// natural widths of the buttons, picks the fewest rows in which every button fits, and draws the
/// panel in the lower left of `vak`.
/// </summary>
private void TekenLivePaneel(Rect vak)
{
LiveKeuze k = _liveKeuze;
Vector2? waar = KeuzePos();
// Drops the selection when it is gone, has no position or is more than 150 units away; comparing
// squared lengths with 150² avoids a square root, and resetting `_livePaneelRect` leaves no stale
// panel area behind.
if (k == null || !waar.HasValue || (waar.Value - _pos).sqrMagnitude > 150f * 150f)
{
_liveKeuze = null;
_livePaneelRect = Rect.zero;
return;
}
float rij = Aanraak.Tik(30f);
float kruis = Aanraak.Tik(24f);
float breed = Mathf.Min(vak.width - 24f, 340f);
// Actions are only offered within 45 units; farther out the panel shows a "too far" line and a
// travel button instead.
bool erbij = (waar.Value - _pos).magnitude <= 45f;
List<(string naam, Action doe)> keuzes = new List<(string naam, Action doe)>();
string titel;
string onder;
if (k.Bende != null)
{
BendePaneel(k, erbij, keuzes, out titel, out onder);
}
else if (k.Npc != null)
{
StraatNpc n = k.Npc;
titel = n.naam;
onder = "<color=#c9a24f>" + n.soort_naam + "</color>" + (string.IsNullOrEmpty(n.familie) ? "" : " · " + n.familie);
if (!n.hier) onder += " · " + LiveTekst.T("niet_hier");
else if (erbij)
foreach (string a in NpcActies)
{
string actie = a;
keuzes.Add((LiveTekst.T(a), () => LiveActie("/api/imperium/npcs/" + n.id + "/" + actie, null, false)));
}
}
else
{
LiveInfo i = k.Info;
LiveSpeler p = _live.Spelers[k.SpelerId];
// While the player's info is still loading, the anonymity flag comes from the `LiveSpeler` entry,
// so the title can be shown before `i` arrives.
bool anoniem = i != null ? i.anoniem : p.Onbekend;
titel = !anoniem ? (i?.naam ?? p.Naam) : LiveTekst.T("onbekend");
if (i == null) onder = LiveTekst.T("laden");
else if (anoniem) onder = "<color=#9c9488>" + LiveTekst.T("onbekend_uitleg") + "</color>";
else
{
onder = "<color=#c9a24f>" + i.rank_naam + "</color>";
if (!string.IsNullOrEmpty(i.clan))
onder += " · <color=" + (i.clan_ik ? "#5fc3e4" : "#c8c0b4") + ">[" + i.clan + "]</color>" + (i.clan_ik ? " " + LiveTekst.T("clanlid") : "");
if (i.vriend) onder += " · <color=#7ac27a>" + LiveTekst.T("vriend") + "</color>";
}
if (i != null && erbij && i.acties != null)
foreach (string a in i.acties)
if (a == "beroven")
keuzes.Add((LiveTekst.T("beroven"), () => LiveActie("/api/straat/live/" + k.SpelerId + "/beroven", new BerovenInvoer(), false)));
else if (a == "vriend")
keuzes.Add((LiveTekst.T("vriendverzoek"), () => LiveActie("/api/straat/live/" + k.SpelerId + "/vriend", null, true)));
else if (a == "crew")
keuzes.Add((LiveTekst.T("crew"), () => LiveActie("/api/samen/crew/live/" + k.SpelerId, null, false)));
}
// Gang selections never get the travel button, even when out of range.
if (!erbij && k.Bende == null) keuzes.Add((LiveTekst.T("erheen"), () => GaNaar(waar.Value)));
// Natural width is 24 padding plus each button width and a 6 gap; e.g. three 100-wide buttons give
// 342, which beats the 340 default; the result is capped at 460 and at the width of `vak` minus
// 24.
float som = 24f;
foreach (var kz in keuzes) som += Stijl.KnopBreedte(kz.naam) + 6f;
breed = Mathf.Min(vak.width - 24f, Mathf.Max(breed, Mathf.Min(som, 460f)));
float binnen = breed - 24f;
int per = Mathf.Max(1, keuzes.Count);
// Tries 1, 2, … rows, with `per` = ceil(count/rows) buttons per row and `hk` the width each gets;
// a button fits if its natural width is at most `hk` + 2. E.g. `binnen` 316 with three buttons:
// one row gives `hk` 101.3, so a 110-wide label forces two rows of `hk` 155. If nothing fits, the
// loop ends at one button per row.
for (int rijen = 1; rijen <= keuzes.Count; rijen++)
{
per = Mathf.CeilToInt(keuzes.Count / (float)rijen);
float hk = (binnen - (per - 1) * 6) / per;
bool past = true;
foreach (var kz in keuzes) if (Stijl.KnopBreedte(kz.naam) > hk + 2) past = false;
if (past) break;
}
// With no buttons the loop never runs and `per` stays 1, so `rijenTot` is 0 and nothing divides by
// zero.
per = Mathf.Max(1, per);
int rijenTot = keuzes.Count == 0 ? 0 : (keuzes.Count + per - 1) / per;
float uitslagHoog = string.IsNullOrEmpty(k.Uitslag) ? 0f : Stijl.Klein.CalcHeight(new GUIContent(k.Uitslag), binnen) + 6f;
float teVerHoog = erbij ? 0f : 20f;
// A fixed 58 covers the title and subtitle lines; the "too far" line, the result text and each
// button row of `rij` + 6 are added, plus 4 at the bottom when there are rows.
float hoog = 26 + 32 + teVerHoog + uitslagHoog + rijenTot * (rij + 6) + (rijenTot > 0 ? 4 : 0);
Rect paneel = new Rect(vak.x + 12f, vak.yMax - hoog - 12f, breed, hoog);
// Stores the screen-space rect for hit tests and the GUI-space rect separately, because they use
// different coordinate systems.
_livePaneelRect = Aanraak.NaarScherm(paneel);
_liveGui = paneel;
Stijl.PaneelVlak(paneel, Stijl.PaneelVol);
// The colour of the left stripe tells the kinds apart: bright red for a gang, darker red for an
// NPC, gold for a player.
Stijl.Vlak(new Rect(paneel.x, paneel.y, 3f, paneel.height), k.Bende != null ? new Color(.9f, .15f, .1f) : k.Npc != null ? new Color(.75f, .2f, .15f) : Stijl.Goud);
GUI.Label(new Rect(paneel.x + 12f, paneel.y + 8f, paneel.width - 30f - kruis, 24f), Stijl.Afkappen(titel, Stijl.KopRegel, paneel.width - 30f - kruis), Stijl.KopRegel);
GUI.Label(new Rect(paneel.x + 12f, paneel.y + 32f, paneel.width - 24f, 20f), Stijl.Afkappen(onder, Stijl.KleinRegel, paneel.width - 24f), Stijl.KleinRegel);
if (GUI.Button(new Rect(paneel.xMax - 10f - kruis, paneel.y + 8f, kruis, kruis), LiveTekst.T("sluiten"), Stijl.KnopKlein))
{ _liveKeuze = null; return; }
float ry = paneel.y + 32f + 24f;
if (!erbij) { GUI.Label(new Rect(paneel.x + 12f, ry, paneel.width - 24f, 18f), "<color=#9c9488>" + LiveTekst.T("te_ver") + "</color>", Stijl.KleinRegel); ry += teVerHoog; }
if (uitslagHoog > 0f) { GUI.Label(new Rect(paneel.x + 12f, ry, binnen, uitslagHoog - 6f), k.Uitslag, Stijl.Klein); ry += uitslagHoog; }
// Buttons are disabled while an action on this selection is still running; `GUI.enabled` is set
// back afterwards so later GUI code is not greyed out.
GUI.enabled = !k.Bezig;
for (int vol = 0; vol < keuzes.Count; vol++)
{
int rijNr = vol / per;
// A partial last row gets wider buttons; e.g. five buttons at three per row leave two on the
// second row, each (`binnen` − 6) / 2 wide.
int staatHier = Mathf.Min(per, keuzes.Count - rijNr * per);
float knopB = (binnen - (staatHier - 1) * 6) / staatHier;
Rect r = new Rect(paneel.x + 12f + (vol % per) * (knopB + 6f), ry + rijNr * (rij + 6), knopB, rij);
if (GUI.Button(r, keuzes[vol].naam, Stijl.KnopKlein)) keuzes[vol].doe();
}
GUI.enabled = true;
}
/// <summary>
/// Measurement and photo runs are switched on by having a photo folder; `MeetBegin` and `MeetEind`
/// do nothing otherwise.
/// </summary>
bool Meet => _fotomap != null;
public bool FotosKlaar { get; private set; }
/// <summary>
/// Scripted sequence with real-time waits: drive diagonally into a block, log the collision state
/// and capture; stand beside a crossing for traffic shots; take a walking close-up; then wait for
/// businesses and places from the server and visit the busiest open business and the nearest usable
/// place, capturing each.
/// </summary>
System.Collections.IEnumerator BotsFotos()
{
StopRoute();
if (string.IsNullOrEmpty(Vervoer)) Vervoer = "auto";
InVoertuig = true;
_pos = VrijePlekBij(_pos); Vector2 op = NaarRaster(_pos);
// Snaps the start to the nearest grid crossing and then shifts 2 units back on both axes, in grid
// coordinates.
_pos = UitRaster(new Vector2(Mathf.Round(op.x / Cel) * Cel - 2f, Mathf.Round(op.y / Cel) * Cel - 2f));
// Heads 45° off the `_as1` axis so the car meets the block at an angle; `_testToets` (0,1) stands
// in for held full throttle.
_hoek = Mathf.Atan2(_as1.y, _as1.x) * Mathf.Rad2Deg + 45f; _snelheid = 0f; _zoom = 45f;
_testToets = new Vector2(0f, 1f);
float s = Time.realtimeSinceStartup + 3.5f;
while (Time.realtimeSinceStartup < s) yield return null;
Debug.Log($"[Straat botsing] na 3,5 s vol gas schuin een blok in: op de rijbaan {Begaanbaar(_pos, 1.6f, true)}, op de stoep {OpStoep(_pos)}, snelheid {_snelheid:0.0} m/s");
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-5-botsing.png"));
// One frame is yielded after each capture, since `ScreenCapture` writes at the end of the frame,
// before the scene is changed again.
yield return null;
_testToets = null; InVoertuig = false; _snelheid = 0f;
Vector2 m = NaarRaster(_pos);
// Rounds to the nearest multiple of five cells; if no district lies there, it falls back to the
// nearest single cell.
Vector2 hoek = new Vector2(Mathf.Round(m.x / (Cel * 5f)) * Cel * 5f, Mathf.Round(m.y / (Cel * 5f)) * Cel * 5f);
if (WijkOp(UitRaster(hoek)) == null) hoek = new Vector2(Mathf.Round(m.x / Cel) * Cel, Mathf.Round(m.y / Cel) * Cel);
// Places the viewer half a cell back and half the width from `BreedteBij` plus 1.5 to the side, so
// it stands beside the road.
_pos = UitRaster(hoek + new Vector2(-Cel * 0.5f, BreedteBij(Mathf.RoundToInt(hoek.y / Cel), Mathf.RoundToInt(hoek.x / Cel), false) / 2f + 1.5f));
_zoom = 34f; _npcs.Clear();
for (int i = 0; i < 6; i++) yield return new WaitForSecondsRealtime(1f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-6-verkeer.png"));
yield return new WaitForSecondsRealtime(1.5f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-6b-verkeer-later.png"));
yield return null;
_zoom = 16f; _testToets = new Vector2(1f, 0f);
yield return new WaitForSecondsRealtime(1.5f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-7-figuur.png"));
yield return null; _testToets = null;
float s2 = Time.realtimeSinceStartup + 10f;
while (_zakenPer.Count == 0 && Time.realtimeSinceStartup < s2) yield return null;
StraatZaak z = null; Vector2Int zk = default;
foreach (var kv in _zaakOp)
foreach (StraatZaak b in kv.Value)
if (b.open && (z == null || b.drukte > z.drukte)) { z = b; zk = kv.Key; }
if (z != null)
{
foreach (Kavel k in BlokOp(zk.x, zk.y).Kavels)
if (ReferenceEquals(k.Info, z))
{
Voorgevel(k, out Vector2 a, out Vector2 b, out Vector2 buiten);
_pos = (a + b) / 2f + buiten * 7f;
break;
}
_zoom = 26f;
Debug.Log($"[Straat zaak] {z.naam} ({z.soort}, {z.sfeer}, {z.eigenaar}) drukte {z.drukte}, open {z.open}; zaken van de server: {System.Linq.Enumerable.Sum(_zaakOp.Values, l => l.Count)}");
yield return new WaitForSecondsRealtime(2.5f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-8-zaak.png"));
yield return null;
_zoom = 60f;
yield return new WaitForSecondsRealtime(2f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-8b-zaken.png"));
yield return null;
}
else Debug.Log("[Straat zaak] geen zaken van de server");
// En een klusplek in de buurt.
float s3 = Time.realtimeSinceStartup + 10f;
while (!_plekkenPer.ContainsKey(PlaatsId) && Time.realtimeSinceStartup < s3) yield return null;
StraatPlek dp = null; PlekType dt = null;
if (_plekkenPer.TryGetValue(PlaatsId, out StraatPlekken plekData) && plekData.plekken != null)
foreach (StraatPlek p in plekData.plekken)
{
PlekType t = plekData.Type(p.type);
// Skips places whose type is unknown, not marked `VoorMij`, or empty according to
// `PlekRegels.Leeg`.
if (t == null || !t.VoorMij || PlekRegels.Leeg(p, t)) continue;
// Keeps the place nearest to `_pos` by the `RuwPunt` distance; an equal distance does not replace
// the earlier pick.
if (dp != null && (RuwPunt(p) - _pos).sqrMagnitude >= (RuwPunt(dp) - _pos).sqrMagnitude) continue;
dp = p; dt = t;
}
if (dp != null && dt != null)
{
StopRoute(); InVoertuig = false;
_pos = PlekPunt(dp) + new Vector2(1.5f, 1.5f);
_camVorig = new Vector2(1e6f, 1e6f); _plekkenHierTijd = 0f;
_zoom = 24f;
yield return new WaitForSecondsRealtime(2.5f);
Debug.Log($"[Straat plek] {dp.id} ({dt.naam}) voorraad {dp.voorraad}/{dp.max}; " +
$"plekken in de buurt {_plekkenHier.Count}, paneel {_plekBij != null}; plekken van de server: {plekData.plekken.Length}");
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-9-klusplek.png"));
yield return null;
_zoom = 75f;
yield return new WaitForSecondsRealtime(2f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-9b-klusplekken.png"));
yield return null;
_zoom = 14f; _testToets = new Vector2(0f, 1f);
yield return new WaitForSecondsRealtime(1.2f);
ScreenCapture.CaptureScreenshot(System.IO.Path.Combine(_fotomap, "zz-9c-poppetje.png"));
yield return null; _testToets = null;
}
else Debug.Log("[Straat plek] geen klusplekken van de server");
}
/// <summary>
/// Heap growth between calls is added to `_aangemaakt`, and a drop after a collection is ignored;
/// right after a reset, `_vorigGeheugen` is 0, so the first call only records a baseline.
/// </summary>
void MeetBegin()
{
if (!Meet) return;
long nu = System.GC.GetTotalMemory(false);
if (_vorigGeheugen > 0 && nu > _vorigGeheugen) _aangemaakt += nu - _vorigGeheugen;
_vorigGeheugen = nu;
_klok.Restart();
}
/// <summary>
/// Must follow `MeetBegin` in the same update, since it reads the stopwatch and the memory baseline
/// that `MeetBegin` set; growth since then counts as allocation by the update itself.
/// </summary>
void MeetEind()
{
if (!Meet) return;
_updateMs += _klok.Elapsed.TotalMilliseconds;
long nu = System.GC.GetTotalMemory(false);
if (nu > _vorigGeheugen) _inUpdate += nu - _vorigGeheugen;
}
/// <summary>
/// Not gated by `Meet`, so chunk builds are counted at any time; `Meting` clears these counters
/// when it starts.
/// </summary>
void MeetChunk(double ms)
{
_chunksGebouwd++;
_chunkMs += ms;
if (ms > _chunkMax) _chunkMax = ms;
}
/// <summary>
/// Removes the frame-rate caps, waits one frame, clears all counters, samples `frames` frames, then
/// logs the average, p95 and maximum frame time, update and chunk-build time, mesh and vertex
/// totals, allocation per frame and gen-0 collections. `frames` must be at least 1, because the
/// averages divide by it and the p95 and maximum read the sorted array.
/// </summary>
System.Collections.IEnumerator Meting(string naam, int frames)
{
QualitySettings.vSyncCount = 0; Application.targetFrameRate = -1;
yield return null;
_updateMs = _chunkMs = _chunkMax = 0; _chunksGebouwd = 0; _aangemaakt = 0; _inUpdate = 0; _vorigGeheugen = 0;
_gcVoor = System.GC.CollectionCount(0);
float[] tijden = new float[frames];
Unity.Profiling.ProfilerRecorder tekenBeurten = Unity.Profiling.ProfilerRecorder.StartNew(Unity.Profiling.ProfilerCategory.Render, "Draw Calls Count");
Unity.Profiling.ProfilerRecorder tekenVerts = Unity.Profiling.ProfilerRecorder.StartNew(Unity.Profiling.ProfilerCategory.Render, "Vertices Count");
long draws = 0, verts = 0;
for (int i = 0; i < frames; i++)
{
yield return null;
tijden[i] = Time.unscaledDeltaTime * 1000f;
// Draw calls and vertices are only added while a recorder is valid; a missing or zero total is
// printed as "?".
draws += tekenBeurten.Valid ? tekenBeurten.LastValue : 0;
verts += tekenVerts.Valid ? tekenVerts.LastValue : 0;
}
string drawsTxt = !tekenBeurten.Valid || draws <= 0 ? "?" : (draws / frames).ToString();
string vertsTxt = !tekenVerts.Valid || verts <= 0 ? "?" : (verts / frames).ToString();
tekenBeurten.Dispose(); tekenVerts.Dispose();
long tekenbaarVerts = 0; int renderers = 0;
foreach (GameObject c in _chunks.Values)
foreach (MeshRenderer mr in c.GetComponentsInChildren<MeshRenderer>())
if (mr.isVisible)
{
renderers++;
tekenbaarVerts += mr.GetComponent<MeshFilter>().sharedMesh.vertexCount;
}
// After sorting, the p95 sits at index (int)(`frames` × 0.95), e.g. 190 of 200, and the maximum is
// the last entry.
System.Array.Sort(tijden);
float gem = 0;
foreach (float t in tijden) gem += t;
long alleVerts = 0; int meshes = 0;
foreach (GameObject c in _chunks.Values)
foreach (MeshFilter mf in c.GetComponentsInChildren<MeshFilter>())
{
alleVerts += mf.sharedMesh.vertexCount; meshes++;
}
int dynVerts = _dynamisch != null ? _dynamisch.vertexCount : 0;
Debug.Log($"[Straat meting] {naam}: frame gem {gem / frames:0.0} ms, p95 {tijden[(int)(frames * 0.95f)]:0.0} ms, max {tijden[tijden.Length - 1]:0.0} ms; " +
$"Update gem {_updateMs / frames:0.00} ms; chunks gebouwd {_chunksGebouwd} (gem {(_chunksGebouwd > 0 ? _chunkMs / _chunksGebouwd : 0):0.0} ms, max {_chunkMax:0.0} ms); " +
$"chunks {_chunks.Count}, meshes {meshes}, vertices {alleVerts} ({(_chunks.Count > 0 ? alleVerts / _chunks.Count : 0)} per chunk), mensen/verkeer {dynVerts}; " +
$"in beeld meshes {renderers}, vertices {tekenbaarVerts}; draw calls {drawsTxt}, getekende vertices {vertsTxt}; " +
$"aangemaakt {_aangemaakt / frames / 1024f:0.0} kB per frame (waarvan straat-Update {_inUpdate / frames / 1024f:0.00} kB), GC {System.GC.CollectionCount(0) - _gcVoor}x; " +
$"zoom {_zoomNu:0}, kanteling {Kanteling(_zoomNu):0}°");
}
/// <summary>
/// The 32-pixel dot texture is built once and cached in the static field.
/// </summary>
static Texture2D Rondje => _rondje ?? (_rondje = MaakRondje(32));
/// <summary>
/// Sets the map zoom within [0.5, `ZoomMax`] and turns following back on; with `tooltip`, it points
/// `KaartTestMuis` at the nearest marker that has an icon other than "doel", and the map then uses
/// that point for hover instead of the mouse.
/// </summary>
public void KaartTest(float zoom, bool tooltip)
{
_kzZoom = Mathf.Clamp(zoom, 0.5f, ZoomMax);
_kzVolgt = true;
KaartTestMuis = null;
if (!tooltip) return;
VerzamelKaartMarkers(_markers);
KaartMarker waar = null;
foreach (KaartMarker m in _markers)
if (m.Icoon != null && m.Icoon != "doel" && (waar == null || (m.Punt - _pos).sqrMagnitude < (waar.Punt - _pos).sqrMagnitude)) waar = m;
KaartTestMuis = waar?.Punt;
}
public void TekenMinikaartIn(Rect r)
{
// Skips drawing when the rect is under 40 in either direction; otherwise it records the frame
// number and the pixel and GUI rects before drawing the small map.
if (_stad == null || Stijl.Knop == null || !Actief || r.width < 40f || r.height < 40f) return;
_kaartFrame = Time.frameCount;
_kaartRect = NaarPixels(r, Stijl.Px);
_kaartGui = r;
TekenPlaatskaart(r, false);
}
void KaartBeeld(Rect r)
{
string plaats = _plaatsen.ContainsKey(PlaatsId) ? PlaatsId : _stad.id;
// A dirty flag clears the render key and backdates the marker timer, so the next draw rebuilds
// both.
if (_kaartVuil) { _kaartVuil = false; _kzRtSleutel = ""; _markersTijd = -10f; }
if (plaats != _kzPlaats || _kzBasis <= 0)
{
_kzPlaats = plaats;
_kaartPlaats = plaats;
// The base half-extent is 0.6 × the longest side of the place frame, at least 1500; e.g. 4000×3000
// gives 2400, and at zoom 2 `_kaartHalf` is 1200.
if (_plaatsen.TryGetValue(plaats, out Plaats pl)) _kzBasis = Mathf.Max(1500f, Mathf.Max(pl.Kader.width, pl.Kader.height) * .6f);
_kzZoom = 1f; _kzVolgt = true;
}
if (_kzVolgt)
{
// Naar de speler toe ingezoomd: dan mag het midden ook die kant op.
_kzMidden = _plaatsen.TryGetValue(plaats, out Plaats pp) && _kzZoom < 1.6f
? Vector2.Lerp(pp.Kader.center, _pos, Mathf.InverseLerp(1f, 1.6f, _kzZoom))
: _pos;
}
_kaartMidden = _kzMidden;
_kaartHalf = _kzBasis / _kzZoom; _kaartVerhouding = r.height / Mathf.Max(1f, r.width);
}
public void TekenPlaatskaart(Rect r, bool groot)
{
if (_stad == null || Stijl.Knop == null || r.width < 40f || r.height < 40f) return;
KaartBeeld(r);
Event ev = Event.current;
float knop = Aanraak.Tik(groot ? 30 : 24);
List<(Rect R, string T, int Id)> knoppen = new List<(Rect R, string T, int Id)>
{
(new Rect(r.xMax - knop - 6f, r.y + 6f, knop, knop), "+", 1),
(new Rect(r.xMax - knop - 6f, r.y + 8f + knop, knop, knop), "−", 2),
(new Rect(r.xMax - knop - 6f, r.yMax - knop - 6f, knop, knop), "◎", 3),
};
// The enlarge button only appears on the small map and only when a handler is attached.
if (!groot && KaartVergroten != null)
knoppen.Add((new Rect(r.xMax - 2f * knop - 10f, r.yMax - knop - 6f, knop, knop), "", 4));
// Keeps hover and map input from reacting to clicks on the buttons.
bool OpKnop(Vector2 punt)
{
foreach (var kn in knoppen) if (kn.R.Contains(punt)) return true;
return false;
}
// Markers are rebuilt at most every 0.5 s of real time.
if (_markersTijd < Time.realtimeSinceStartup - 0.5f)
{
_markersTijd = Time.realtimeSinceStartup;
VerzamelKaartMarkers(_markers);
}
Groepeer(r);
KaartInvoer(r, groot, ev, OpKnop);
if (ev.type == EventType.Repaint)
{
Vector2 muis = KaartTestMuis.HasValue ? NaarKaart(KaartTestMuis.Value, r) : ev.mousePosition;
// Hover is only worked out on Repaint, and only when the point is off the buttons and off any
// marker hit; an open chosen district overrides it.
_kzHoverWijk = r.Contains(muis) && !OpKnop(muis) && Raak(muis) == null ? WijkOp(UitKaart(muis, r)) : null;
if (_kzGekozenOpen && _kzGekozenWijk != null) _kzHoverWijk = _kzGekozenWijk;
VlakTekenen(r);
}
Stijl.Vlak(new Rect(r.x - 1f, r.y - 1f, r.width + 2f, r.height + 2f), new Color(.79f, .64f, .31f, .3f));
if (_kzRt != null) GUI.DrawTexture(r, _kzRt, ScaleMode.StretchToFill, false);
// Inside the group, drawing is relative to `r`, which is why every layer and the player dot
// subtract `oorsprong`.
GUI.BeginGroup(r);
Vector2 oorsprong = r.position;
_labels.Clear();
TekenRouteOpKaart(r, oorsprong);
TekenLiveOpKaart(r, oorsprong);
TekenMarkers(r, oorsprong);
TekenWijkNamen(r, oorsprong);
Vector2 ik = NaarKaart(_pos, r) - oorsprong;
// The player dot is still drawn up to 4 pixels outside the map edge.
if (ik.x >= -4f && ik.y >= -4f && ik.x <= r.width + 4f && ik.y <= r.height + 4f)
{
Rond(ik, 7.5f, new Color(0f, 0f, 0f, .75f));
Rond(ik, 5f, Stijl.GoudLicht);
}
GUI.EndGroup();
if (OpPlatteland)
{
string tekst = Straattekst.T("platteland") + " · " + PlaatsNaam;
float tekstB = Stijl.KleinRegel.CalcSize(new GUIContent(tekst)).x + 10f;
Stijl.Vlak(new Rect(r.x, r.y, tekstB, 18f), new Color(0f, 0f, 0f, .6f));
GUI.Label(new Rect(r.x + 4f, r.y, tekstB, 18f), tekst, Stijl.KleinRegel);
}
foreach (var kn in knoppen)
{
bool geklikt = GUI.Button(kn.R, kn.T, Stijl.KnopKlein);
// Button 4 has no label; `VergrootTeken` draws its icon on top.
if (kn.Id == 4) VergrootTeken(kn.R);
if (geklikt)
{
// 1.6 and 0.625 are inverses, so one press of "+" and one of "−" return to the same zoom; the
// centre button resumes following and zooms to at least 2.5.
if (kn.Id == 1) Zoom(1.6f, r.center, r);
else if (kn.Id == 2) Zoom(0.625f, r.center, r);
else if (kn.Id == 3) { _kzVolgt = true; _kzZoom = Mathf.Max(_kzZoom, 2.5f); }
else KaartVergroten?.Invoke();
}
}
TekenTooltip(r, groot, ev);
}
/// <summary>
/// Gathers markers from four sources into the shared list and orders them by ascending `Voorrang`;
/// `List.Sort` is not stable, so markers with equal priority can change order.
/// </summary>
void VerzamelKaartMarkers(List<KaartMarker> uit)
{
uit.Clear();
MarkersVanPlaatsen(uit);
MarkersVanGroot(uit);
MarkersVanPlekken(uit);
MarkersVanDoel(uit);
uit.Sort((a, b) => a.Voorrang.CompareTo(b.Voorrang));
}
}
}
