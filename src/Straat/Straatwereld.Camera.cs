/*
 * Fills city blocks with generated plots and props: tower clusters, business lots, a harbour basin
 * with a quay of containers, slum houses and farmland. It also turns plots whose building is still
 * under construction into fenced sites with scaffolding and a crane. Every generator adds a ground
 * Kavel covering its whole field first and records the list count as `eigen`, so that later
 * overlap checks and fallbacks can tell this field's plots from earlier ones. The camera side
 * saves and restores the Unity camera around the street view in CameraOpen and CameraDicht. Each
 * frame it tilts and eases the camera toward the player plus a drag offset, and it projects screen
 * points onto the ground plane z = 0, where heights run along negative z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using VeltaVan.Net;
using VeltaVan.Ui;
namespace VeltaVan.Straat {
	public sealed partial class Straatwereld : MonoBehaviour {
		/// <summary>
		/// Lays out one to three towers in strips along the longer side of the field, with an
		/// office row as fallback when none fit.
		/// </summary>
		void Torens(Blok b, Rect veld, System.Random r, CelBeeld cb, string spec) {
			b.Kavels.Add(new Kavel { R = veld, Soort = 3 });
			var eigen = b.Kavels.Count;
			// r.Next(2, 4) yields 2 or 3 towers and r.Next(1, 3) yields 1 or 2, so an 80×60 field
			// gets one or two because it is not over 70 on both sides.
			int aantal = (veld.width > 70f && veld.height > 70f) ? r.Next(2, 4) : r.Next(1, 3);
			var langsX = veld.width >= veld.height;
			for (var i = 0; i < aantal; i++) {
				var deel = Deel(veld, i, aantal, langsX);
				// Insets the strip by 12–24% of its shorter side, so a 30-wide strip loses 3.6 to
				// 7.2 on each edge.
				Rect voet = Krimp(deel, Mathf.Min(deel.width, deel.height) * (0.12f + (float)r.NextDouble() * 0.12f));
				if (voet.width < 10f || voet.height < 10f) continue;
				// The height factor spans 0.7 to 1.6 of the cell height, and the first tower may
				// be raised a further 1.5 times before the clamp to 24–260.
				float h = cb.Hoogte * (0.7f + (float)r.NextDouble() * 0.9f);
				if (i == 0 && r.NextDouble() < 0.4) h *= 1.5f;
				var g = Gebouw(voet, Kleur(r, "3d4a5a", "4a5566", "2f3a48", "55606e"),
					Mathf.Clamp(h, 24f, 260f), r, spec, 0.15);
				g.Hoogte = Mathf.Clamp(h, 24f, 260f);
				g.DakVorm = 2;
				g.Gevel = Kleur(r, "3a4654", "46505c", "2f3a46", "55606a", "4a4a52");
				// The optional podium is added before its tower, so it sits earlier in the plot
				// list.
				if (r.NextDouble() < 0.6 && Past(deel, 3f)) {
					var voetje = Krimp(deel, 2.5f);
					var talud = Gebouw(voetje,
						Kleur(r, "3a3836", "44403c"), 8f, r, spec, 0.4);
					talud.Hoogte = 7f + (float)r.NextDouble() * 3f;
					talud.DakVorm = 2;
					talud.Gevel = Kleur(r, "5a5650", "4e4a46", "6a645c");
					b.Kavels.Add(talud);
				}
				b.Kavels.Add(g);
			}
			// If the count is unchanged since the ground plot, every footprint was rejected and
			// the field would stay empty.
			if (b.Kavels.Count == eigen) {
				var vak = StijlVan("kantoor", cb);
				Rij(b, veld, 0, in vak,
					cb, spec, r, b.Lanen, _laanPunten, eigen, 0f, 0f);
			}
		}
		/// <summary>
		/// Places one or two sheds or warehouses, and in the harbour quarter sometimes a 9-wide
		/// container strip along the far edge first.
		/// </summary>
		void Bedrijven(Blok b, Rect veld, System.Random r, CelBeeld cb, string spec) {
			b.Kavels.Add(new Kavel { R = veld, Soort = 3 });
			var eigen = b.Kavels.Count;
			var rest = veld;
			// Aan het water hoort opslag; eerst de containers, dan de gebouwen erbinnen
			if (spec == "havenkwartier" && r.NextDouble() < 0.35 &&
				veld.width > 30f && veld.height > 30f) {
				bool langsX = veld.width >= veld.height;
				var pier = langsX ? Rect.MinMaxRect(
					veld.xMin, veld.yMax - 9f, veld.xMax, veld.yMax) : Rect.MinMaxRect(
					veld.xMax - 9f, veld.yMin, veld.xMax, veld.yMax);
				Containers(b, pier, r, langsX);
				// The remaining field gives up 10 units against the 9-unit strip, which leaves a
				// one-unit gap before the buildings.
				rest = langsX ? Rect.MinMaxRect(
					veld.xMin, veld.yMin, veld.xMax, veld.yMax - 10f) : Rect.MinMaxRect(
					veld.xMin, veld.yMin, veld.xMax - 10f, veld.yMax);
			}
			int aantal = r.Next(1, 3);
			var langs = rest.width >= rest.height;
			var stijl = StijlVan(spec == "havenkwartier" && r.NextDouble() < 0.35
				? "pakhuis" : "loods", cb);
			for (var i = 0; i < aantal; i++) {
				Rect kavel = Krimp(Deel(rest, i, aantal, langs), 4f);
				// Lots narrower than 8 after the 4-unit inset, or not clear of the plots added
				// since `eigen`, are skipped, so a field can end with no building.
				if (kavel.width < 8f || kavel.height < 8f || !VrijVak(b, kavel, eigen, 1f)) continue;
				b.Kavels.Add(Bouw(kavel, in stijl,
					cb, r, spec, 0f, 0f));
			}
		}
		/// <summary>
		/// Cuts a water basin from one side of the field, builds a 16-wide quay beside it with
		/// containers and two props, and returns the land behind the quay.
		/// </summary>
		Rect Havenbekken(Blok b, Rect veld, System.Random r, int kant) {
			// A negative side means pick one: scan from a random side for the first side other
			// than 0 whose Kanten entry is non-zero; if none matches, the random start stays.
			if (kant < 0) {
				kant = r.Next(4);
				for (int d = 0; d < 4; d++)
					if ((byte)b.Kanten[(kant + d) % 4] != 0 && (kant + d) % 4 != 0) {
						kant = (kant + d) % 4;
						break;
					}
			}
			// The basin is 42% deep across the chosen side, so for side 0 and a 100-high field the
			// water spans y 0–42, the quay 42–58 and the returned rect 58–100.
			float diep = (kant == 0 || kant == 2 ? veld.height : veld.width) * 0.42f;
			var rest = kant switch {
				0 => Rect.MinMaxRect(veld.xMin, veld.yMin, veld.xMax, veld.yMin + diep),
				1 => Rect.MinMaxRect(veld.xMax - diep, veld.yMin, veld.xMax, veld.yMax),
				2 => Rect.MinMaxRect(veld.xMin, veld.yMax - diep, veld.xMax, veld.yMax),
				_ => Rect.MinMaxRect(veld.xMin, veld.yMin, veld.xMin + diep, veld.yMax),
			};
			var water = rest;
			b.Kavels.Add(new Kavel { R = water, Soort = 2 });
			rest = kant switch {
				0 => Rect.MinMaxRect(veld.xMin, water.yMax, veld.xMax, veld.yMax),
				1 => Rect.MinMaxRect(veld.xMin, veld.yMin, water.xMin, veld.yMax),
				2 => Rect.MinMaxRect(veld.xMin, veld.yMin, veld.xMax, water.yMin),
				_ => Rect.MinMaxRect(water.xMax, veld.yMin, veld.xMax, veld.yMax),
			};
			var dijk = kant switch {
				0 => Rect.MinMaxRect(rest.xMin, rest.yMin, rest.xMax, rest.yMin + 16f),
				1 => Rect.MinMaxRect(rest.xMax - 16f, rest.yMin, rest.xMax, rest.yMax),
				2 => Rect.MinMaxRect(rest.xMin, rest.yMax - 16f, rest.xMax, rest.yMax),
				_ => Rect.MinMaxRect(rest.xMin, rest.yMin, rest.xMin + 16f, rest.yMax),
			};
			Containers(b, dijk, r, kant == 0 || kant == 2);
			// The point sits 2 units from the water edge, at the middle of the quay.
			var brugpunt = kant switch {
				0 => new Vector2(dijk.center.x, water.yMax + 2f),
				1 => new Vector2(water.xMin - 2f, dijk.center.y),
				2 => new Vector2(dijk.center.x, water.yMin - 2f),
				_ => new Vector2(water.xMax + 2f, dijk.center.y),
			};
			b.Props.Add(new Prop { Soort = 6,
				P = brugpunt, R = -Normalen[kant], Maat = 1f,
				Kleur = Kleur(r, "a8742a", "8a3a2a", "3a5a7a") });
			// Placed at the basin centre, shifted along x by up to ±20% of the water width.
			b.Props.Add(new Prop { Soort = 11,
				P = water.center + new Vector2((float)(r.NextDouble() - 0.5) * water.width * 0.4f, 0f),
				R = kant == 0 || kant == 2 ? Vector2.right : Vector2.up, Maat = 9f });
			return kant switch {
				0 => Rect.MinMaxRect(rest.xMin, dijk.yMax, rest.xMax, rest.yMax),
				1 => Rect.MinMaxRect(rest.xMin, rest.yMin, dijk.xMin, rest.yMax),
				2 => Rect.MinMaxRect(rest.xMin, rest.yMin, rest.xMax, dijk.yMin),
				_ => Rect.MinMaxRect(dijk.xMax, rest.yMin, rest.xMax, rest.yMax),
			};
		}
		/// <summary>
		/// Fills a strip with 12.2×2.5 containers in rows 3.1 apart and slots 13.4 apart, leaving a
		/// margin of about one unit.
		/// </summary>
		void Containers(Blok b, Rect vak, System.Random r, bool langsX) {
			// One row less than fits, but at least one: a 9-wide strip gives floor(2.9) − 1 = 1
			// row, a 16-wide quay gives 4.
			int rijen = Mathf.Max(1, Mathf.FloorToInt(
				(langsX ? vak.height : vak.width) / 3.1f) - 1);
			for (int rij = 0; rij < rijen; rij++) {
				float t = (langsX ? vak.xMin : vak.yMin) + 1f;
				// Along a 40-long strip the slots start at offsets 1 and 14.4; the next one at
				// 27.8 would end at 40, past the limit of 39, so it is dropped.
				while (t + 12.2f < (langsX ? vak.xMax : vak.yMax) - 1f) {
					// About a quarter of the slots stay empty, and each container stacks one to
					// three times 2.6 high.
					if (r.NextDouble() >= 0.25) {
						float dwars = (langsX ? vak.yMin : vak.xMin) + 1f + rij * 3.1f;
						var voet = langsX
							? new Rect(t, dwars, 12.2f, 2.5f)
							: new Rect(dwars, t, 2.5f, 12.2f);
						if (VrijVak(b, voet, 0, 0.2f))
							b.Kavels.Add(new Kavel {
								R = voet, Soort = 0, Vorm = 5, DakVorm = 2,
								Hoogte = 2.6f * r.Next(1, 4),
								Dak = Kleur(r, "8a2a22", "2a5a8a", "3a7a4a", "a8742a", "6a6a6a", "7a3a6a"),
								Raam = 0.001f });
					}
					t += 13.4f;
				}
			}
		}
		/// <summary>
		/// Scatters slightly rotated shanties at random points in the field, rejecting any that
		/// leave the field, touch a lane or overlap an earlier house.
		/// </summary>
		void Krotten(Blok b, Rect veld, System.Random r, CelBeeld cb,
			List<Laan> lanen, List<List<Vector2>> punten) {
			b.Kavels.Add(new Kavel { R = veld, Soort = 7, Dak = Hex("3a3026") });
			var eigen = b.Kavels.Count;
			var vak = StijlVan(cb.Om?.bouw != null &&
				Omgeving.Aandeel(cb.Om.bouw, "blokwoning") > 0.30f && r.NextDouble() < 0.4
				? "blokwoning" : "zelfbouw", cb);
			WijkVlak wijk = b.Wijk;
			// Radius of a circle with the district's area in metres, with at least 150: 1 km²
			// gives sqrt(1/π)·1000 ≈ 564.
			float baan = Mathf.Max(150f,
				Mathf.Sqrt(Mathf.Max(0.05f, (float) wijk.Wijk.km2) / Mathf.PI) * 1000f);
			float lawaai = cb.Heuvel * 18f;
			// Sets the number of placement attempts from the area, e.g. 40×35 gives 100; the loop
			// also stops once 70 houses have been added since the ground plot.
			int huizen = Mathf.RoundToInt(veld.width * veld.height / 14f);
			for (var n = 0; n < huizen && b.Kavels.Count - eigen < 70; n++) {
				// Half-width and half-depth drawn from the style's ranges; the centre is then kept
				// that far inside the field edges.
				float hx = (vak.W0 + (float)r.NextDouble() * (vak.W1 - vak.W0)) / 2f;
				float hy = (vak.D0 + (float)r.NextDouble() * (vak.D1 - vak.D0)) / 2f;
				var mid = new Vector2(
					veld.xMin + hx + (float)r.NextDouble() * (veld.width - 2f * hx),
					veld.yMin + hy + (float)r.NextDouble() * (veld.height - 2f * hy));
				float draai = ((float)r.NextDouble() - 0.5f) * 2f * 12f;
				if (!BinnenVeld(veld, mid, hx, hy, draai)) continue;
				if (!VrijVanLanen(lanen, punten, mid, hx, hy, draai, 0.30f)) continue;
				if (!VrijGedraaid(b, eigen, mid, hx, hy, draai, 0.35f)) continue;
				Vector2 raster = UitRaster(mid);
				// 1 at the district centre, falling linearly to 0 at distance `baan`.
				float steden = Mathf.Clamp01(1f - (raster - wijk.Midden).magnitude / baan);
				float geluid = lawaai * Mathf.Pow(steden, 0.7f) + (float)r.NextDouble() * 0.8f;
				var h = Bouw(Rect.MinMaxRect(mid.x - hx, mid.y - hy, mid.x + hx, mid.y + hy), in vak, cb, r, "krottenwijk", draai, geluid);
				// The spread is scaled by 0.6, 1.1 or 1.6, so a house can rise above H1.
				h.Hoogte = vak.H0 + (float)r.NextDouble() * (vak.H1 - vak.H0) * (0.6f + r.Next(3) * 0.5f);
				h.Gevel = Kleur(r, "c9a46a", "b86a4a", "6a9ab8", "d8c8a0", "a8b86a", "c97a8a", "9a9088", "b0a080");
				b.Kavels.Add(h);
			}
		}
		/// <summary>
		/// Turns a field into woodland (12%) or a field with a crop flag, an optional ditch on a
		/// random side, and sometimes a farmyard with a house and a barn.
		/// </summary>
		void Boerenland(Blok b, Rect veld, System.Random r, List<Laan> lanen,
			List<List<Vector2>> punten) {
			var w = r.NextDouble();
			if (w < 0.12) {
				Bos(b, veld, r);
				return;
			}
			Akker(b, veld, r, w < 0.55);
			if (r.NextDouble() < 0.35) Sloot(b, veld, r.Next(4));
			if (r.NextDouble() < 0.4) {
				// The yard starts 4 in and 2 up from the corner, with at most 42×32; it is kept
				// only above 20×16 and clear of lanes.
				var boerderij = new Rect(
					veld.xMin + 4f + (float)r.NextDouble() * Mathf.Max(0f, veld.width - 50f),
					veld.yMin + 2f,
					Mathf.Min(42f, veld.width - 8f), Mathf.Min(32f, veld.height - 6f));
				if (boerderij.width > 20f && boerderij.height > 16f &&
					VrijVanLanen(lanen, punten, boerderij.center,
						boerderij.width / 2f, boerderij.height / 2f, 0f, 1f)) {
					b.Kavels.Add(new Kavel {
						R = boerderij, Soort = 7, Dak = Hex("5e5546") });
					b.Kavels.Add(new Kavel {
						R = new Rect(boerderij.xMin + 3f, boerderij.yMin + 4f, 12f, 9f),
						Soort = 0, Dak = Kleur(r, "7a3a2a", "6a3a30", "5e4a3e"),
						Hoogte = 6f, DakVorm = 1 });
					// In a 42×32 yard the house covers x 3–15 and the barn x 19–37, the barn being
					// 25 deep.
					var schuur = new Kavel {
						R = new Rect(boerderij.xMin + 19f, boerderij.yMin + 3f,
							Mathf.Min(18f, boerderij.width - 21f), boerderij.height - 7f),
						Soort = 0, Dak = Kleur(r, "4a4c4e", "5a4a3a", "3e4446"),
						Hoogte = 8f, DakVorm = 1 };
					b.Kavels.Add(schuur);
				}
			}
		}
		/// <summary>De fase van het pand dat dit kavel draagt, of "" bij grond en blokken.</summary>
		string FaseVan(int pand) {
			// Linear search over all buildings; an unknown id or a null phase also gives "".
			if (pand == 0) return "";
			foreach (var p in _panden)
				if (p.id == pand) return p.fase ?? "";
			return "";
		}
		public static bool InAanbouw(string fase) =>
			!string.IsNullOrEmpty(fase) && fase != "open" && fase != "opening";
		/// <summary>Elk bouwpand dat nog niet open is, krijgt zijn steiger.</summary>
		void ZetBouwplaatsen(Blok b) {
			if (_panden.Length == 0) return;
			int n = b.Kavels.Count;
			for (int i = 0; i < n; i++) {
				Kavel k = b.Kavels[i];
				if (k.Pand == 0 || k.Soort != 0) continue;
				string fase = FaseVan(k.Pand);
				if (!InAanbouw(fase)) continue;
				Rect voet = k.R;
				// The fence side is the first entry from KantenBij at the footprint centre.
				int kant = KantenBij(b, voet.center)[0];
				// Seeded from the building id, so the crane size stays the same each time the
				// block is built.
				var rnd = new System.Random(Hash(k.Pand, 3, 11));
				// De plek ligt leeg tot de bouw begint.
				var bouwplaats = new Kavel { R = voet, Soort = 7, Dak = Hex("4a4238") };
				// Daarbinnen staat de steiger.
				var stelling = Krimp(voet, Mathf.Min(3f, Mathf.Min(voet.width, voet.height) * 0.15f));
				var kraan = new Prop { Soort = 5,
					P = new Vector2(stelling.xMax - 1.5f, stelling.yMax + 1.2f),
					R = Vector2.left, Maat = 20f + rnd.Next(8) };
				// The original plot's slot becomes bare ground; the phase decides what is added on
				// top of it.
				b.Kavels[i] = bouwplaats;
				switch (fase) {
				case "fundering":
					b.Kavels.Add(new Kavel { R = stelling, Soort = 0, Vorm = 6,
						Hoogte = 0.8f, DakVorm = 2, Dak = Hex("6a6660"),
						Zaak = k.Zaak, Eigenaar = k.Eigenaar, Pand = k.Pand, Info = k.Info, Raam = 0.001f });
					break;
				case "ruwbouw":
					b.Kavels.Add(new Kavel { R = stelling, Soort = 0, Vorm = 6,
						Hoogte = Mathf.Max(6.4f, k.Hoogte * 0.7f), DakVorm = 2,
						Dak = Hex("6a6660"), Zaak = k.Zaak, Eigenaar = k.Eigenaar, Pand = k.Pand,
						Info = k.Info, Raam = 0.001f });
					b.Props.Add(kraan);
					break;
				case "vergunning":
					break;
				// Any other phase that is not open yet keeps the building itself, pulled in to the
				// scaffold footprint, with the crane.
				default:
					k.R = stelling; k.Raam = 0.001f;
					b.Kavels.Add(k);
					b.Props.Add(kraan);
					break;
				}
				Hekken(b, voet, kant);
			}
		}
		void MaakMaterialen() {
			// Runs only once; a set ground material means all four exist.
			if (_matGrond != null) return;
			// Falls back to looking the shader up by name when the resource is missing.
			var shader = Resources.Load<Shader>("Straat/StraatShader")
				?? Shader.Find("VeltaVan/Straat");
			// Render queues 1990 to 4000 order ground, solid, light and screen layers; ground and
			// screen ignore depth because of CompareFunction.Always.
			_matGrond = Materiaal(false, CompareFunction.Always, 1990, false, 0f, shader);
			_matVast = Materiaal(true, CompareFunction.LessEqual, 2000, true, 0f, shader);
			_matLicht = Materiaal(false, CompareFunction.LessEqual, 3000, false, -1f, shader);
			_matScherm = Materiaal(false, CompareFunction.Always, 4000, false, 0f, shader);
		}
		/// <summary>
		/// Layers 0, 2 and 4 have their own material; every other layer number gets the light
		/// material.
		/// </summary>
		Material MateriaalVoor(int laag) {
			if (laag == 0) return _matGrond;
			if (laag == 2) return _matVast;
			if (laag == 4) return _matScherm;
			return _matLicht;
		}
		/// <summary>
		/// Saves every camera setting that is changed here, so CameraDicht can restore the same
		/// ones afterwards.
		/// </summary>
		void CameraOpen() {
			_oudeCamera = _cam.transform.position;
			_oudeGrootte = _cam.orthographicSize;
			_oudeAchtergrond = _cam.backgroundColor;
			_oudOrtho = _cam.orthographic;
			_oudeDraai = _cam.transform.rotation;
			_oudeLens = _cam.fieldOfView;
			_oudNabij = _cam.nearClipPlane;
			_oudVer = _cam.farClipPlane;
			_cam.backgroundColor = Buiten;
			_cam.orthographic = false;
			// Perspectief en een smalle lens: verten groter, boven alles uit
			_cam.fieldOfView = 30f;
			_cam.nearClipPlane = 8f;
			_cam.farClipPlane = 4000f;
			var k = StraatKwaliteit.Resolutie;
			_cam.allowDynamicResolution = k < 1f;
			// The buffer shrinks only for a resolution below 1; CameraDicht resets it only when
			// dynamic resolution was switched on here.
			if (k < 1f) ScalableBufferManager.ResizeBuffers(k, k);
		}
		void CameraDicht() {
			_cam.transform.position = _oudeCamera;
			_cam.transform.rotation = _oudeDraai;
			_cam.orthographic = _oudOrtho;
			_cam.orthographicSize = _oudeGrootte;
			_cam.fieldOfView = _oudeLens;
			_cam.nearClipPlane = _oudNabij;
			_cam.farClipPlane = _oudVer;
			if (_cam.allowDynamicResolution) {
				ScalableBufferManager.ResizeBuffers(1f, 1f);
				_cam.allowDynamicResolution = false;
			}
			_cam.backgroundColor = _oudeAchtergrond;
		}
		/// <summary>
		/// Zoom 30 gives SchuinIn and 170 gives SchuinUit; zoom 100 lands halfway after the
		/// smoothstep.
		/// </summary>
		static float Kanteling(float zoom) {
			// Van aanzicht naar uitzicht bij stijggend gezichtsveld
			float t = Mathf.InverseLerp(30f, 170f, zoom);
			return Mathf.Lerp(SchuinIn, SchuinUit, Mathf.SmoothStep(0f, 1f, t));
		}
		void ZetCamera(Vector2 doel, float zoom) {
			_camDoel = doel;
			_zoomNu = zoom;
			float k = Kanteling(zoom) * Mathf.Deg2Rad;
			// Heights run along negative z, so the look vector points down into the ground, and at
			// 90° it points straight down.
			var kijk = new Vector3(0f, Mathf.Cos(k), Mathf.Sin(k));
			var omhoog = new Vector3(0f, Mathf.Sin(k), -Mathf.Cos(k));
			// The 30° lens matches the field of view set in CameraOpen; at 90° and zoom 60 the
			// distance is 60 / tan 15° ≈ 224.
			float afstand = zoom * Mathf.Sin(k) / Mathf.Tan(0.5f * 30f * Mathf.Deg2Rad);
			_cam.transform.SetPositionAndRotation(
				new Vector3(doel.x, doel.y, 0f) - kijk * afstand,
				Quaternion.LookRotation(kijk, omhoog));
			ZetPlafond();
		}
		void VolgCamera() {
			// At speed 30 and above the zoom is fully _zoom * 1.8; standing still it is
			// plain _zoom.
			float doelZoom = Mathf.Lerp(_zoom, _zoom * 1.8f,
				Mathf.Clamp01(Mathf.Abs(_snelheid) / 30f));
			// Exponential easing at rate 3 per second, independent of the frame rate.
			float zoom = Mathf.Lerp(_zoomNu, doelZoom,
				1f - Mathf.Exp(-3f * Time.deltaTime));
			// Aims at the player first, so the ground seen at the centre of the view area can be
			// measured against the player's position.
			ZetCamera(_pos, zoom);
			var vak = Beeld.width > 10f ? Beeld : new Rect(0, 0, Screen.width, Screen.height);
			var guiMid = new Vector2(vak.center.x, Screen.height - vak.center.y);
			Vector2 voor;
			// Moving the target by the player's offset from that ground point puts the player
			// under the centre of the view area rather than the screen centre.
			Vector2 doel = Grond(guiMid, out voor) ? _pos + (_pos - voor) : _pos;
			doel += _schuif;
			Vector2 toon = Vector2.Lerp(_camVorig, doel, 1f - Mathf.Exp(-8 * Time.deltaTime));
			// 160000 is 400 squared: a target more than 400 units away is jumped to at once
			// instead of eased.
			if ((toon - doel).sqrMagnitude > 160000f) toon = doel;
			_camVorig = toon;
			ZetCamera(toon, zoom);
			Shader.SetGlobalVector(SpelerId, new Vector4(
				_pos.x, _pos.y, -1.4f,
				InVoertuig ? 5.5f : 4f));
		}
		/// <summary>Staat de camera los van zijn speler, om het drukste stuk te zien?</summary>
		public bool CameraLos {
			get {
				return _vrijeCamera;
			}
		}
		// Schuiven met de rechter muisknop
		void RechtsSlepen(Vector2 muis) {
			// A drag counts only if it starts inside the view, within Vrij and off this view's own
			// GUI; GUI coordinates flip y.
			if (Input.GetMouseButtonDown(1)) {
				var gui = new Vector2(muis.x, Screen.height - muis.y);
				_rechtsBezig = InBeeld && Vrij.Contains(gui) && !OpEigenGui(gui);
				_rechtsVorig = muis;
			}
			if (!Input.GetMouseButton(1)) {
				_rechtsBezig = false;
				return;
			}
			if (!_rechtsBezig) return;
			// Moves under half a pixel are skipped without updating the previous point, so slow
			// drags build up until they count.
			if ((muis - _rechtsVorig).sqrMagnitude < 0.25f) return;
			SchuifCamera(_rechtsVorig, muis);
			_rechtsVorig = muis;
		}
		/// <summary>Verschuift de camera zo dat het punt onder schermpunt 'van' onder
		/// 'naar' komt te liggen terwijl beiden op het doek liggen.</summary>
		void SchuifCamera(Vector2 van, Vector2 naar) {
			Vector2 voor, achter;
			if (!Grond(van, out voor) || !Grond(naar, out achter)) return;
			// Adding the ground under the start minus the ground under the cursor keeps the
			// grabbed spot under the mouse; the total offset is capped at LosMax.
			_schuif += voor - achter;
			if (_schuif.magnitude > LosMax) _schuif = _schuif.normalized * LosMax;
			_vrijeCamera = true;
			_onderweg = 0f;
			_losSinds = Time.unscaledTime;
		}
		public void CameraTerug() {
			_vrijeCamera = false;
			_losSinds = -10f;
		}
		void CameraLosBij(float dt) {
			// Counts seconds of continuous movement above 0.3 speed and resets when the player
			// stands still.
			_onderweg = Mathf.Abs(_snelheid) > .3f ? _onderweg + dt : 0f;
			if (!_vrijeCamera) return;
			// Returns to the player after TerugNa seconds of driving, or on Space when keys are
			// enabled and no GUI control has keyboard focus.
			if (_onderweg > TerugNa || (Toetsen && GUIUtility.keyboardControl == 0 &&
				Input.GetKeyDown(KeyCode.Space))) CameraTerug();
		}
		void TekenCameraKnop(Rect vak) {
			// Cleared every call, so a hidden button leaves no clickable area behind.
			_terugGui = Rect.zero;
			_terugRect = Rect.zero;
			if (!_vrijeCamera) return;
			var tekst = Straattekst.T("camera_terug");
			if (Aanraak.Toetsenbord) tekst = Straattekst.T("toets_spatie", tekst);
			var h = Aanraak.Tik(30f);
			float b = Stijl.Breedte(tekst, Stijl.KnopKlein) + 24f;
			// Centred in the view, 84 or 48 below its top depending on OpRoute, with 24 of padding
			// around the text.
			var r = new Rect(vak.center.x - b / 2f, vak.y + (OpRoute ? 84 : 48), b, h);
			_terugGui = r;
			_terugRect = Aanraak.NaarScherm(r);
			if (GUI.Button(r, tekst, Stijl.KnopKlein)) CameraTerug();
		}
		bool Grond(Vector2 scherm, out Vector2 wereld) {
			float t;
			return OpVlak(_cam.ScreenPointToRay(new Vector3(scherm.x, scherm.y, 0f)), 0f, out wereld, out t);
		}
		/// <summary>
		/// Intersects the ray with the plane z = −h; rays that run flat or point away from the
		/// ground, and hits behind the origin, return false.
		/// </summary>
		static bool OpVlak(Ray straal, float h, out Vector2 punt, out float t) {
			punt = default;
			t = 0f;
			if (straal.direction.z <= 0.0001f) return false;
			// Origin z −100 and direction z 0.5 on the ground plane give t = 200.
			t = (-h - straal.origin.z) / straal.direction.z;
			if (t < 0f) return false;
			var p = straal.origin + straal.direction * t;
			punt = new Vector2(p.x, p.y);
			return true;
		}
		/// <summary>
		/// Estimates how far the view reaches on the ground: the largest distance from the centre
		/// hit to the four screen corners, capped by the quality setting.
		/// </summary>
		void ZichtBereik(out Vector2 midden, out float bereik) {
			if (!Grond(new Vector2(Screen.width / 2f, Screen.height / 2f), out midden))
				midden = _camDoel;
			bereik = 0f;
			for (var i = 0; i < 4; i++) {
				var hoek = new Vector2(
					(i % 2 == 0) ? 0 : Screen.width, (i < 2) ? 0 : Screen.height);
				Vector2 raakt;
				bereik = Grond(hoek, out raakt)
					? Mathf.Max(bereik, (raakt - midden).magnitude)
					: Mathf.Max(bereik, _zoomNu * 4f);
			}
			bereik = Mathf.Min(bereik, StraatKwaliteit.Zicht);
		}

		bool OpScherm(Vector2 wereld, float hoogte, out Vector2 gui) {
			// Height goes in as negative z; the result is true only when the point lies in front
			// of the camera.
			var s = _cam.WorldToScreenPoint(new Vector3(wereld.x, wereld.y, -hoogte));
			gui = new Vector2(s.x, Screen.height - s.y);
			return s.z > 0f;
		}
		/// <summary>
		/// Current Unix time in seconds, with millisecond precision.
		/// </summary>
		static double Nu => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
		void LaadDoelwitten(string stadId) {
			if (Api == null || string.IsNullOrEmpty(stadId) || _doelwittenBezig.Contains(stadId) ||
				!gameObject.activeInHierarchy) return;
			// Requests per city are throttled to one each DoelwittenVerversen seconds.
			if (_doelwittenTijd.TryGetValue(stadId, out var per) && Time.realtimeSinceStartup - per < DoelwittenVerversen)
				return;
			// Marked busy and stamped before the request starts, so calls in the meantime, and a
			// failed request, wait out the full interval.
			_doelwittenBezig.Add(stadId);
			_doelwittenTijd[stadId] = Time.realtimeSinceStartup;
			StartCoroutine(Api.Get<StraatDoelwitten>($"/api/straat/voertuigen/{stadId}",
				d => { _doelwittenBezig.Remove(stadId); _doelwittenPer[stadId] = d ?? new StraatDoelwitten(); ZetDoelwitLijst(); },
				(_, _) => { _doelwittenBezig.Remove(stadId); _doelwittenPer[stadId] = new StraatDoelwitten(); })); // niet luidruchtig herhalen
		}
	}
}
