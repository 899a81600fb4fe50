using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VeltaVan.Straat
{
	public sealed partial class Straatwereld : MonoBehaviour
	{
		List<(Vector2 p, float straal)> Bomen(Blok blok, Rect veld, System.Random r, bool park)
		{
			var uit = new List<(Vector2, float)>();
			var laannetten = blok.Lanen.Count > 0 ? LaanPuntenVan(blok) : null;
			foreach (var k in blok.Kavels) {
				if (k.Soort != 1) continue;   // alleen de open grond
				// The number of attempts scales with lot area. For example, a 30 by 50 lot gives
				// 1500/150 = 10 in a park and round(1500/420) = 4 elsewhere, capped at 60 and 22.
				int n = Mathf.Min(park ? 60 : 22, Mathf.RoundToInt(k.R.width * k.R.height / (park ? 150f : 420f)));
				// At most n*3 placement attempts per lot, because many points are rejected below.
				// The list is capped at 80 trees for the whole block, so lots visited later may
				// get none once that cap is reached.
				for (int i = 0; i < n * 3 && uit.Count < 80; i++) {
					float straal = park ? 2.4f + (float)r.NextDouble() * 2.2f : 1.4f + (float)r.NextDouble() * 1.8f;
					// The Max with 0.1 keeps the random range positive when the lot is narrower
					// than the crown. In that case the point sits near xMin + straal and may lie
					// past the lot edge.
					var p = new Vector2(k.R.xMin + straal + (float)r.NextDouble() * Mathf.Max(0.1f, k.R.width - 2 * straal),
						k.R.yMin + straal + (float)r.NextDouble() * Mathf.Max(0.1f, k.R.height - 2 * straal));
					if (park) {   // niet op de middenassen van het park
						// In a park this keeps a strip of straal + 1.6 clear on either side of
						// both centre lines of the field.
						bool krop = Mathf.Abs(p.x - veld.center.x) < straal + 1.6f || Mathf.Abs(p.y - veld.center.y) < straal + 1.6f;
						if (krop) continue;
					}
					// niet op een gebouw of op het eigen binnenveld
					bool vrij = true;
					// Building lots (0) and lots of kind 2 are grown by straal + 0.6, so a crown
					// also keeps that margin from their edges.
					foreach (var o in blok.Kavels)
						if ((o.Soort == 0 || o.Soort == 2) && Krimp(o.R, -(straal + 0.6f)).Contains(p)) { vrij = false; break; }
					// en niet te dicht bij een laan
					for (int li = 0; vrij && laannetten != null && li < laannetten.Count; li++) {
						float dl = AfstandTotLaan(laannetten[li], blok.Lanen[li], p);
						if (dl < LaanRand(blok.Lanen[li]) + straal * 0.6f) vrij = false;
					}
					// Trees may overlap a little. A candidate is rejected only when its distance
					// to an existing tree is below sqrt(0.55), about 0.74, times the sum of the
					// two radii. With radii 2 and 3 that threshold is about 3.7.
					foreach (var (b, bs) in uit) if ((b - p).sqrMagnitude < (bs + straal) * (bs + straal) * 0.55f) { vrij = false; break; }
					if (vrij) uit.Add((p, straal));
				}
			}
			return uit;
		}

		// Een boom vanuit bovenaf: een stam met een kroon van groene schijven erop.
		void Boom(Bouwer b, Vector2 p, float straal, System.Random r)
		{
			var kroon = r.Next(3) switch { 0 => Hex("132218"), 1 => Hex("16261a"), _ => Hex("1a2a1c") };
			float hoogte = 2.4f + straal * 1.25f, z = b.Z;
			b.Wand(p + new Vector2(-0.22f, 0f), p + new Vector2(0.22f, 0f), 0, hoogte * 0.7f, Hex("0f0d0b"), Hex("1a1611"));   // de stam
			// Boom and Lantaarnpaal also save Z and put it back at the end, because the builder's
			// Z carries over to the next shape.
			b.Z = hoogte * 0.72f; b.Schijf(p, straal * 0.95f, Maal(kroon, 0.62f), 11);   // een schaduwrandje
			b.Z = hoogte; b.Schijf(p, straal * 0.9f, kroon, 11);
			b.Schijf(p + Maan * (straal * 0.22f), straal * 0.62f, Maal(kroon, 1.35f), 9);   // een lichter plakje op de koepel
			b.Schijf(p + Maan * (straal * 0.38f), straal * 0.28f, Maal(kroon, 1.7f), 7);    // en een daarin, nog lichter
			b.Z = z;
		}

		// De lantaarnpaal: een zuil met een lamp erop, in het donker een gloeitje.
		void Lantaarnpaal(Bouwer b, Vector2 p, float hoogte, float kop, float gloed)
		{
			float z = b.Z;
			b.Wand(p + new Vector2(-0.09f, 0), p + new Vector2(0.09f, 0), 0f, hoogte, Hex("1c1a17"), Hex("2e2a24"));
			b.Z = hoogte;
			b.Gloed(p, gloed, Alfa(Lampkop, 0.55f), 8);           // het gloeitje
			b.Schijf(p, kop, Lampkop, 6);
			b.Z = z;
		}

		/// <summary>
		/// Een eigen mesh voor de deeltjes die iedere prik opnieuw gezet worden, in de sorteerlaag `laag`.
		/// </summary>
		Mesh DynamischeMesh(string naam, int laag)
		{
			// 32-bit indices let one dynamic mesh hold more than 65535 vertices, because all
			// people and traffic share it.
			var m = new Mesh { name = naam, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
			m.MarkDynamic();
			var k = new GameObject(naam);
			k.transform.SetParent(transform, false);
			k.AddComponent<MeshFilter>().sharedMesh = m;
			var mr = k.AddComponent<MeshRenderer>();
			mr.sharedMaterial = MateriaalVoor(laag); mr.sortingOrder = laag;
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; mr.receiveShadows = false;
			return m;
		}

		void TekenDynamisch()
		{
			// Both meshes are created once and then refilled every frame. Sorting layer 3 carries
			// the light (beams, glows, rings), and layer 5 carries the solid bodies and shadows.
			if (_dynamisch == null) _dynamisch = DynamischeMesh("mensen en verkeer (licht)", 3);
			if (_dynamischVast == null) _dynamischVast = DynamischeMesh("mensen en verkeer", 5);
			var d = _dyn ?? (_dyn = new Bouwer());
			var v = _dynVast ?? (_dynVast = new Bouwer());
			// Both builders are reused and must be cleared first, or the previous frame's geometry
			// would be drawn again.
			d.Wis(); v.Wis();
			TekenRoute(d);
			var voor = new Vector2(Mathf.Cos(_hoek * Mathf.Deg2Rad), Mathf.Sin(_hoek * Mathf.Deg2Rad));
			Vector2 m = MijnMaat;   // de auto waarmee je rijdt
			float halfLang = m.x, halfBreed = m.y;   // de helften van die auto
			bool ver = _zoomNu > 110f;   // ver uitgezoomd

			// koplampen eerst — een gloed moet óver de straat getekend
			foreach (var n in _npcs) if (n.Auto) {
				var maat = StraatVoertuigen.Maat((StraatVoertuigen.Soort)n.Soort);
				Koplampen(d, n.Pos, n.Richting, maat.x, maat.y, 13f, 0.17f);
			}
			if (InVoertuig) Koplampen(d, _pos, voor, halfLang, halfBreed, 20f, 0.28f);
			else d.Gloed(_pos, 9f * Mathf.Max(1f, _zoomNu / 70f), Alfa(Grens, 0.28f), 16);   // een gloed om de speler heen

            // schaduwen vlak boven de weg
            v.Z = 0.02f;
            foreach (var n in _npcs) if (n.Auto) {
	            var maat = StraatVoertuigen.Maat((StraatVoertuigen.Soort)n.Soort);
	            // Shadows are drawn at Z 0.02 and 0.1 wider than the body, offset along
	            // SchaduwWereld. This places them just above the road surface.
	            Doos(v, n.Pos + SchaduwWereld * 0.8f, n.Richting, maat.x + 0.1f, maat.y + 0.1f, new Color(0,0,0,0.45f));
            } else v.Schijf(n.Pos + SchaduwWereld * 0.45f, 0.7f, new Color(0,0,0,0.38f), 8);

            // de NPC's zelf: auto's en lopers
            v.Z = 0f;
            foreach (var n in _npcs) if (n.Auto) Voertuig(v, d, (StraatVoertuigen.Soort)n.Soort, n.Pos, n.Richting, n.Kleur, false, ver, true); else Loper(v, d, n);

            // de auto's uit de toonrij
            foreach (var (soort, pos, richting, kleur) in _toonRij) {
	            var maat = StraatVoertuigen.Maat(soort);
	            Koplampen(d, pos, richting, maat.x, maat.y, 10f, 0.15f);
	            v.Z = 0.02f; Doos(v, pos + SchaduwWereld*0.8f, richting, maat.x + 0.1f, maat.y + 0.1f, new Color(0,0,0,0.45f));
	            v.Z = 0;
	            Voertuig(v, d, soort, pos, richting, kleur, false, ver, true);
            }

            // de auto waarin je rijdt — met schaduw en een ring eromheen.
            if (InVoertuig) {
	            v.Z = 0.02f; Doos(v, _pos + SchaduwWereld*0.9f, voor, halfLang + 0.1f, halfBreed + 0.1f, new Color(0,0,0,0.5f));
	            v.Z = 0f;
	            var rv = Mathf.Max(1f, _zoomNu / 90f);   // de ring groeit mee met de zoom
	            // The ring pulses between alpha 0.35 and 0.75 at 4 radians per second. At zoom
	            // 180, rv is 2, so the inner radius is (halfLang + 1.4) * 2 and the ring is about
	            // 0.49 wide.
	            d.Ring(_pos, (halfLang + 1.4f) * rv, (halfLang + 1.4f) * rv + 0.35f*Mathf.Sqrt(rv), Alfa(Grens, 0.55f + 0.2f * Mathf.Sin(Time.time * 4f)), 28);
	            Voertuig(v, d, MijnSoort, _pos, voor, MijnKleur, true, ver, true);
            } else {
	            // on foot
	            d.Gloed(_pos, 3.2f, Alfa(Grens, 0.5f), 14);
	            Vector2 kijk;
	            // ver uitgezoomd een ring om de speler heen
	            if (_zoomNu > 95f) {
		            // This block runs only above zoom 95, so rv here is at least about 1.36 and
		            // the ring never shrinks below its base size.
		            float rv = _zoomNu / 70f;   // de ring groeit mee met de zoom
		            d.Ring(_pos, 2.7f * rv, 2.7f * rv + 0.4f * Mathf.Sqrt(rv), Alfa(Grens, 0.45f + 0.25f*Mathf.Sin(Time.time*4f)), 28);
	            }
	            v.Z = 0.02f; v.Schijf(_pos + SchaduwWereld * 0.6f, 0.7f, new Color(0,0,0,0.45f), 12);
	            v.Z = 0f;
	            // zijn stap tikt met de snelheid, en hij draait naar de kant uit waarheen hij gaat.
	            _loopFase += Time.deltaTime * Mathf.PI * Mathf.Abs(_snelheid) / 0.9f;
	            // The body turns toward the heading at no more than 720 degrees per second instead
	            // of snapping to it.
	            _kijkHoek = Mathf.MoveTowardsAngle(_kijkHoek, _hoek, 720f * Time.deltaTime);
	            kijk = new Vector2(Mathf.Cos(_kijkHoek * Mathf.Deg2Rad), Mathf.Sin(_kijkHoek * Mathf.Deg2Rad));
	            // The stride amplitude reaches full size at speed 3 and is clamped between 0 and
	            // 1.
	            Figuur(v, _pos, kijk, 1f, Hex("15130f"), Grens, Mathf.Clamp01(_snelheid / 3f), _loopFase);
            }

            TekenLive(v, d);
            TekenTaxi(v, d);
            TekenDoelwitten(v, d);
            TekenPlekken(v, d);
            TekenPubliek(v, d);
            // The meshes are filled only after every Teken call has added its shapes. Anything
            // added after these lines would not appear until the next frame.
            d.Vul(_dynamisch);
            v.Vul(_dynamischVast);
            TekenVignet();
        }

		/// <summary>Twee lichtbundels voor de auto uit, en eventueel een gloed van de achterlichten.</summary>
		void Koplampen(Bouwer b, Vector2 pos, Vector2 voor, float halfLang, float halfBreed, float lengte, float alfa)
		{
			var links = new Vector2(-voor.y, voor.x);
			var kleur = Alfa(Koplamp, alfa);
			// Both beams start at the front edge, 60% of the half width to either side of the
			// centre line.
			b.Bundel(pos + voor * halfLang + links * (halfBreed * 0.6f), voor, lengte, 0.38f, kleur, 6);
			b.Bundel(pos + voor * halfLang - links * (halfBreed * 0.6f), voor, lengte, 0.38f, kleur, 6);
			if (StraatKwaliteit.KleineGloed) b.Gloed(pos - voor * (halfLang + 0.3f), 2.2f, Alfa(Achterlicht, 0.3f), 8);
		}

		/// <summary>
		/// Een auto van boven gezien — carrosserie en kap, met lampjes voor en achter.
		/// Een smal voertuig wordt een motortje met een berijder erop.
		/// </summary>
		static void Auto(Bouwer b, Vector2 pos, Vector2 voor, float halfLang, float halfBreed, Color kleur, bool eigen)
		{
			var links = new Vector2(-voor.y, voor.x);
			// A vehicle narrower than 0.7 half-width is drawn as a motorbike and returns early, so
			// it gets no cabin and no lamps.
			if (halfBreed < 0.7f) {                       // een motortje: te smal voor een kastje
				Kist(b, pos, voor, halfLang, halfBreed * 0.7f, 0.3f, 0.95f, kleur, Maal(kleur, .55f));
				b.Z = 1.55f; b.Schijf(pos - voor * 0.15f, 0.42f, eigen ? Hex("e3c27a") : Hex("2a2a2a"), 8); b.Z = 0;   // de berijder zit er tenminste op
				return;
			}
			Kist(b, pos, voor, halfLang, halfBreed, 0.28f, 0.95f, kleur, Maal(kleur, 0.55f));
			// The cabin is shifted back by 8% of the half length and is roughly half as long as
			// the body.
			Kist(b, pos - voor * (halfLang * 0.08f), voor, halfLang * 0.52f, halfBreed * 0.82f, 0.95f, 1.5f,
				Maal(kleur, eigen ? 0.78f : 0.72f), Ruit);
			b.Z = 0.97f;   // lampjes voor en achter
			foreach (float s in new[] { 1f, -1f }) {
				Doos(b, pos + voor * (halfLang - 0.12f) + links * (s * (halfBreed - 0.28f)), voor, 0.12f, 0.24f, Koplamp);
				Doos(b, pos - voor * (halfLang - 0.1f) + links * (s * (halfBreed - 0.25f)), voor, 0.1f, 0.22f, Achterlicht);
			}
			b.Z = 0;
		}

		/// <summary>Een voorbijganger — een rivaal krijgt een rode gloed eronder.</summary>
		void Loper(Bouwer b, Bouwer licht, Npc n)
		{
			if (n.Rivaal)
				licht.Gloed(n.Pos, 1.8f, new Color(0.85f, 0.2f, 0.15f, 0.4f), 10);
			var kraag = n.Rivaal ? Hex("c0392b") : Maal(n.Kleur, 1.25f);
			Figuur(b, n.Pos, n.Richting, 1f, Maal(n.Kleur, 0.55f), kraag, 1f, Time.time * 7f + n.Pos.x);
		}

		/// <summary>
		/// Een mens van boven — benen, een romp met een kraag, twee armen die meelopen en een hoofd.
		/// `pos` is het centrum; `voor` de richting; `schaal` 1 voor een gewoon mens;
		/// `lopen` en `fase` zetten de stap.
		/// </summary>
		static void Figuur(Bouwer b, Vector2 pos, Vector2 voor, float schaal,
								  Color jas, Color kraag, float lopen, float fase)
		{
			var links = new Vector2(-voor.y, voor.x);
			float r = 0.17f * schaal;
			// benen — stappen om en om, met de snelheid
			float been = Mathf.Sin(fase) * 0.22f * schaal * lopen;
			Color kous = Hex("0c0b0a");
			Kist(b, pos + links * (0.11f * schaal) + voor * been, voor, 0.08f * schaal, 0.07f * schaal, 0f, 0.62f * schaal, kous, kous);
			Kist(b, pos - links * (0.11f * schaal) - voor * been, voor, 0.08f * schaal, 0.07f * schaal, 0f, 0.62f * schaal, kous, kous);
			Kist(b, pos, voor, r, 0.27f * schaal, 0.5f * schaal, 0.95f * schaal, jas, Maal(jas, 0.8f));
			Kist(b, pos, voor, 0.15f * schaal, 0.24f * schaal, 0.95f * schaal, 1.42f * schaal, Maal(jas, 1.1f), jas);    // de jas
			Kist(b, pos + links * (0.32f * schaal) - voor * (been * 0.9f), voor, 0.07f * schaal, 0.07f * schaal, 0.78f * schaal, 1.4f * schaal, jas, Maal(jas, 0.85f));    // de armen,
			Kist(b, pos - links * (0.32f * schaal) + voor * (been * 0.9f), voor, 0.07f * schaal, 0.07f * schaal, 0.78f * schaal, 1.4f * schaal, jas, Maal(jas, 0.85f));    // tegen de benen in
			Kist(b, pos, voor, 0.16f * schaal, 0.36f * schaal, 1.38f * schaal, 1.5f * schaal, kraag, Maal(jas, 1.2f));         // de kraag
			// nek, en hoofd met haar van boven gezien
			Kist(b, pos, voor, 0.1f * schaal, 0.1f * schaal, 1.5f * schaal, 1.58f * schaal, Hex("2b2219"), Hex("2b2219"));
			Kist(b, pos, voor, 0.12f * schaal, 0.11f * schaal, 1.58f * schaal, 1.82f * schaal, Hex("2a2016"), Hex("c9a07a"));
			b.Z = 1.83f * schaal; b.Schijf(pos - voor * (0.02f * schaal), 0.12f * schaal, Hex("1d150e"), 8); b.Z = 0;
		}

		// --- vormen ---
		static void Doos(Bouwer b, Vector2 midden, Vector2 voor, float halfLang, float halfBreed, Color kleur, float z = 0)
		{
			var links = new Vector2(-voor.y, voor.x);
			b.Quad(midden - voor * halfLang - links * halfBreed, midden - voor * halfLang + links * halfBreed,
				   midden + voor * halfLang + links * halfBreed, midden + voor * halfLang - links * halfBreed, kleur, z);
		}

		/// <summary>Een kist: vier wanden van h0 tot h1, de zijkanten donkerder, en een deksel op h1.</summary>
		static void Kist(Bouwer b, Vector2 midden, Vector2 voor, float halfLang, float halfBreed,
								 float h0, float h1, Color boven, Color zijkant)
		{
			var links = new Vector2(-voor.y, voor.x);
			Vector2 a = midden - voor * halfLang - links * halfBreed, c = midden - voor * halfLang + links * halfBreed,
					d = midden + voor * halfLang + links * halfBreed, e = midden + voor * halfLang - links * halfBreed;
			var wand = Maal(zijkant, 0.7f);
			b.Wand(a, c, h0, h1, wand, zijkant);
			b.Wand(c, d, h0, h1, wand, zijkant);
			b.Wand(d, e, h0, h1, wand, zijkant);
			b.Wand(e, a, h0, h1, wand, zijkant);
			// Kist restores the builder's Z after drawing the lid, so callers keep their own
			// drawing height.
			float z = b.Z; b.Z = h1; Doos(b, midden, voor, halfLang, halfBreed, boven); b.Z = z;
		}

		void TekenVignet()
		{
			// The vignette is a 4 by 4 vertex grid, giving 9 quads and 54 indices. Only the outer
			// ring of vertices is dark, with the corners darkest, so the middle quad stays clear.
			const int n = 4;
			if (_vignet == null) {
				_vignet = new Mesh { name = "vignet" };
				_vignet.MarkDynamic();
				var o = new GameObject("vignet"); o.transform.SetParent(transform, false);
				o.AddComponent<MeshFilter>().sharedMesh = _vignet;
				var mr = o.AddComponent<MeshRenderer>();
				mr.sharedMaterial = MateriaalVoor(4); mr.sortingOrder = 4;
				var kl = new Color[n * n];
				var d = new List<int>();
				for (int j = 0; j < n; j++) for (int i = 0; i < n; i++) {
					// de rand donker, de hoeken het donkerst
					bool rand = i == 0 || j == 0 || i == n - 1 || j == n - 1;
					bool hoek = (i == 0 || i == n - 1) && (j == 0 || j == n - 1);
					kl[j * n + i] = Alfa(Buiten, hoek ? 0.8f : rand ? 0.55f : 0f);
					if (i < n - 1 && j < n - 1) { int a = j * n + i; d.AddRange(new[] { a, a + n, a + n + 1, a, a + n + 1, a + 1 }); }
				}
				// The vertex array is assigned before its positions are computed below. The
				// positions are set again at the end of every call.
				_vignet.vertices = _vignetPunten; _vignet.colors = kl; _vignet.SetTriangles(d, 0);
			}
			var cam = _cam.transform;
			float vlak = _cam.nearClipPlane + 0.5f;
			// This is the half-height of the view at the plane 0.5 beyond the near clip, enlarged
			// by 2%. For example, with a 60 degree field of view and a plane at distance 0.8, the
			// half-height is about 0.47.
			float hh = vlak * Mathf.Tan(_cam.fieldOfView * Mathf.Deg2Rad / 2f) * 1.02f, hb = hh * _cam.aspect;   // 2% extra: geen lijntje langs de rand
			var mid = cam.position + cam.forward * vlak;
			var rechts = cam.right; var omhoog = cam.up;
			for (int j = 0; j < n; j++) for (int i = 0; i < n; i++) {
				// The inner columns sit at plus or minus 0.5 and the inner rows at plus or minus
				// 0.42. This sets how far the dark band reaches into the screen.
				float x = i == 0 ? -1f : i == 1 ? -0.5f : i == 2 ? 0.5f : 1f;
				float y = j == 0 ? -1f : j == 1 ? -0.42f : j == 2 ? 0.42f : 1f;
				_vignetPunten[j * n + i] = mid + rechts * (x * hb) + omhoog * (y * hh);
			}
			_vignet.vertices = _vignetPunten; _vignet.RecalculateBounds();
		}

		// --- wat zit op het blok zélf ---

		/// <summary>
		/// Een blok met één of twee wolkenkrabbers, ieder met een eigen vorm en hoogte, op een lage sokkel
		/// als daar plaats voor is, en straatmeubilair langs de rand van het blok.
		/// </summary>
		void Wolkenkrabbers(Blok b, Rect veld, System.Random r, CelBeeld cb, string spec)
		{
			b.Kavels.Add(new Kavel { R = veld, Soort = 3 });
			int n = veld.width > 60 && veld.height > 60 && r.NextDouble() < 0.55 ? 2 : 1;   // een groot blok krijgt soms twee torens
			bool legOp = veld.width >= veld.height;
			var sokkels = new List<Rect>(2);
			foreach (var i in Enumerable.Range(0, n)) {
				Rect R = n == 1 ? veld : Deel(veld, i, n, legOp);
				byte torenvorm = StraatStadsbeeld.TorenVorm(cb.Type, r.NextDouble());
				int verdd = StraatStadsbeeld.Verdiepingen(cb.Grootte, cb.Type, cb.Ligging, r.NextDouble(), r.NextDouble());
				// Shape 5 is kept only for towers of 85 floors or more. Below that it becomes
				// shape 2.
				if (torenvorm == 5 && verdd < 85) torenvorm = 2;   // een piramide pas vanaf 85 verdiepingen, anders een ronde toren
				float h = Mathf.Clamp(Mathf.Min(R.width, R.height) * 0.5f, 16f, 32f);
				float halfB = h, halfD = h;
				// Shape 4 is a long slab: up to 1.7h along the longer side of the lot, kept 10
				// units short of the lot, and 0.55h deep. It is rotated when the lot stands
				// upright.
				if (torenvorm == 4) { halfB = Mathf.Min(R.width - 10f, h * 1.7f); halfD = h * 0.55f; if (!legOp) { halfB = halfD; halfD = Mathf.Min(R.height - 10f, h * 1.7f); } }
				Vector2 mid = R.center + new Vector2((float)(r.NextDouble() - 0.5) * (R.width - halfB) * 0.3f, (float)(r.NextDouble() - 0.5) * (R.height - halfD) * 0.3f);
				Rect bld = new Rect(mid.x - halfB / 2f, mid.y - halfD / 2f, halfB, halfD);
				var k = Gebouw(bld, Kleur(r, "3d4a5a", "4a5566", "2f3a48", "55606e"), verdd * 3.5f, r, spec, 0);
				k.Hoogte = verdd * 3.5f; k.DakVorm = 2; k.Vorm = 10; k.Zaak = null;
				k.Gevel = Kleur(r, "2a3644", "33404e", "28323c", "3a4450", "2e3438", "3a3a44");
				// The low 4 bits hold the shape and bit 16 means a spire. Shape 5 always gets one,
				// and other shapes get one with a chance of 0.45. Wolkenkrabber3D reads the bits
				// back the same way.
				k.Toren = (byte)(torenvorm | (torenvorm == 5 || r.NextDouble() < 0.45 ? 16 : 0));   // niet alle torens met een spits
				k.Raam  = 0.16f + (float)r.NextDouble() * 0.16f;
				b.Kavels.Add(k);
				// De sokkel: een lage voet om de toren heen, als er ruimte voor is.
				var voet = Krimp(R, 4f);
				Rect sok = Rect.MinMaxRect(Mathf.Max(voet.xMin, bld.xMin - 7f), Mathf.Max(voet.yMin, bld.yMin - 7f),
										   Mathf.Min(voet.xMax, bld.xMax + 7f), Mathf.Min(voet.yMax, bld.yMax + 7f));
				// A plinth is added only when it extends more than 4 units beyond the building in
				// both directions. Otherwise the building's own rectangle is stored, so street
				// furniture still stays clear of it.
				if (sok.width > bld.width + 4f && sok.height > bld.height + 4f) {
					var st = Gebouw(sok, Kleur(r, "3a3836", "44403c"), 12f, r, spec, 0.35);
					st.Hoogte = 8f + (float)r.NextDouble() * 6f; st.DakVorm = 2;
					st.Gevel = Kleur(r, "5a5650", "4e4a46", "6a645c", "4a4e52");
					st.Plint = (byte)(1 + r.Next(7));   // een plint eromheen
					b.Kavels.Add(st); sokkels.Add(sok);
				} else sokkels.Add(bld);
			}
			// Straatmeubilair om het blok heen, buiten de sokkels.
			var buis = Krimp(veld, 2.5f);
			const int stap = 12;
			int n2 = 0;
			void Plant(Vector2 p) {
				// A prop is skipped when it lies within 2.5 of any plinth or building.
				foreach (var o in sokkels) { var ok = Krimp(o, -2.5f); if (ok.Contains(p)) return; }
				// Every third placed prop is kind 46, and the rest are kind 40.
				b.Props.Add(new Prop { Soort = (n2++ % 3 == 2) ? (byte)46 : (byte)40, P = p,
					R = Vector2.right, Maat = 1.8f + (float)r.NextDouble() * 0.7f }); }
			// de boven- en onderrand
			for (float x = buis.xMin + 4f; x < buis.xMax - 2f; x += stap) { Plant(new Vector2(x, buis.yMin)); Plant(new Vector2(x, buis.yMax)); }
			// de linker- en rechterrand
			for (float y = buis.yMin + stap; y < buis.yMax - stap * 0.5f; y += stap) { Plant(new Vector2(buis.xMin, y)); Plant(new Vector2(buis.xMax, y)); }
		}

		/// <summary>
		/// Stored heights are compressed toward 14 by a factor of 0.62 and then clamped
		/// between 30 and 330. Very tall and very low towers therefore differ less on screen than
		/// in floors.
		/// </summary>
		static float TorenHoogte(Kavel k) => Mathf.Clamp(14f + (k.Hoogte - 14f) * 0.62f, 30f, 330f);

		/// <summary>Geeft de shaders het plafond en het verval dat bij de huidige camerahoogte hoort.</summary>
		void ZetPlafond()
		{
			float zoom = -_cam.transform.position.z;   // hoe ver de camera boven de grond hangt
			float plafond = zoom * 0.3f;
			// For example, at camera height 100 the ceiling is 30 and the falloff is (55 - 30) /
			// (330 - 30), about 0.083. The Max with 1 prevents division by zero once the ceiling
			// reaches 330.
			float verval = Mathf.Clamp01((zoom * 0.55f - plafond) / Mathf.Max(1f, 330f - plafond));
			Shader.SetGlobalVector(PlafondId, new Vector4(plafond, verval, 0f, 0f));
		}

		/// <summary>
		/// Een wolkenkrabber in 3D: een gewone schacht, een ronde toren, een getrapte toren of een ronde piramide,
		/// met een spits en een rood lichtje erop, of anders een gloed boven op het dak.
		/// </summary>
		void Wolkenkrabber3D(Bouwer b, Kavel k, System.Random r)
		{
			float h = TorenHoogte(k);
			int vorm = k.Toren & 15; bool haaiing = (k.Toren & 16) != 0;
			var glas = Nacht(k.Gevel.a > 0f ? k.Gevel : Hex("33404e"), 0.62f); float kans = k.Raam > 0f ? k.Raam : 0.25f;
			// The crown colour is hashed from the rounded lot corner, so the same tower gets the
			// same colour on every rebuild.
			var kroon = Hex(Kronen[Mathf.Abs(Hash(Mathf.RoundToInt(k.R.xMin), Mathf.RoundToInt(k.R.yMin), 5)) % Kronen.Length]);
			var R = k.R; Vector2 ctr = R.center;

			float top;                                           // waar de spits begint
			switch (vorm) {
				case 2: Cilinder(b, ctr, Mathf.Min(R.width, R.height) / 2f, 0f, h, 12, glas, kans, r, kroon, true); top = h; break;                   // een ronde toren
				case 3: {                                                  // getrapt: stapels terug
					var s1 = Krimp(R, R.width * 0.14f); var s2 = Krimp(R, R.width * 0.28f);
					Schacht(b, R, 0, h * 0.58f, glas, kans, r, kroon, false);
					Schacht(b, s1, h * 0.58f, h * 0.82f, glas, kans, r, kroon, false);
					Schacht(b, s2, h * 0.82f, h, glas, kans, r, kroon, true);
					PlatTop(b, R, h * 0.58f, glas); PlatTop(b, s1, h * 0.82f, glas); PlatTop(b, s2, h, glas);
					top = h; break; }
				case 5: {                                                   // gestapelde lagen die smaller worden — een ronde piramide
					float straal = Mathf.Min(R.width, R.height) / 2f;
					float z = 0f;
					var laag = new[] { 0.34f, 0.26f, 0.20f, 0.12f };
					float s = 1f;
					// The four layers add up to 0.92h, so the spire starts below the full height.
					// Each layer's radius shrinks by 0.78, giving 1, 0.78, 0.61 and 0.47, and only
					// the last layer gets the crown.
					foreach (var dh in laag) { float z1 = z + h * dh; Cilinder(b, ctr, straal * s, z, z1, 10, glas, kans, r, kroon, dh == laag[3]); z = z1; s *= 0.78f; }
					top = z; break; }
				default:                                                     // gewone schacht met plat dak
					Schacht(b, R, 0, h, glas, kans, r, kroon, true); PlatTop(b, R, h, glas); top = h; break;
			}
			if (haaiing) {                                               // de spits
				// A pyramid spire is 22% of h tall, with a second, thinner piece of half that
				// height on top. Other spires are 12% of h tall, capped at 40.
				float kh = vorm == 5 ? h * 0.22f : Mathf.Min(40f, h * 0.12f);
				float kb = vorm == 5 ? 1.4f : 0.5f;
				var kap = Nacht(Hex("9aa0a8"), 0.7f);
				Kist(b, G(ctr), GN(Vector2.right), kb, kb, top, top + kh, kap, Maal(kap, 0.8f));
				if (vorm == 5) Kist(b, G(ctr), GN(Vector2.right), kb * 0.4f, kb * 0.4f, top + kh, top + kh * 1.5f, kap, Maal(kap, 0.8f));
				// een rood lichtje boven op de spits
				float ltop = top + kh * (vorm == 5 ? 1.5f : 1f); var lz = b.Z; b.Z = ltop + 0.1f;
				b.Schijf(G(ctr), kb * 0.9f, Hex("ff3a2a"), 6); b.Gloed(G(ctr), 6f, new Color(1f, 0.2f, 0.15f, 0.5f), 8); b.Z = lz;
			}
			else { float lz = b.Z; b.Z = top + 0.3f; b.Gloed(G(ctr), Mathf.Min(R.width, R.height) * 0.6f, Alfa(kroon, 0.22f), 10); b.Z = lz; }
		}

		void Schacht(Bouwer b, Rect R, float h0, float h1, Color glas, float kans, System.Random r, Color kroon, bool metKroon)
		{
			for (int i = 0; i < 4; i++) {
				var ng = GN(Normalen[i]);
				// Facades whose transformed normal points up-screen by more than 0.35 are left
				// out, so only the walls facing the camera are built.
				if (ng.y > 0.35f) continue;                    // deze gevel is niet te zien
				Glasgevel(b, G(Hoek(R, i)), G(Hoek(R, (i + 1) % 4)), ng, h0, h1, glas, LichtG(Normalen[i]), kans, r, kroon, metKroon);
			}
		}
	}
}
