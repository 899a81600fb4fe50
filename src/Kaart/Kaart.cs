/*
 * Converts longitude and latitude to a Mercator plane measured in degrees and back, and lets a map
 * region answer hit tests. A region is stored as a flat coordinate list plus triangle indices.
 * Gebied projects its points once on first use and caches them with their bounding box, then tests
 * a point against that box before walking the triangles.
 */
using System;
using System.Linq;
using UnityEngine;
using VeltaVan.Net;

namespace VeltaVan.Kaart
{
   // Van lengte- en breedtegraad naar kaart-ruimte (Mercator, in graden) en terug.
   public static class Projectie
   {
      private const float RadNaarGraad = Mathf.Rad2Deg;
      private const float DegRad = Mathf.Deg2Rad;
      private const float KwartPi = Mathf.PI / 4f;
      private const float HalfPi = Mathf.PI / 2f;

      public static Vector2 Naar(float lon, float lat)
      {
         lat = Mathf.Clamp(lat, -85f, 85f);
         // Y is ln(tan(45° + lat/2)) converted back to degrees; lat 0 gives tan 45° = 1, so y is
         // 0. The clamp to ±85 keeps the tangent finite near the poles.
         return new Vector2(lon, RadNaarGraad * Mathf.Log(Mathf.Tan(KwartPi + lat * DegRad / 2f)));
      }

      public static Vector2 Terug(Vector2 p)
      {
         // This inverts Naar as 2·atan(e^y) − 90° in degrees, so y 0 returns latitude 0; x passes
         // through unchanged.
         return new Vector2(p.x, RadNaarGraad *
            (2f * Mathf.Atan(Mathf.Exp(p.y * DegRad)) - HalfPi));
      }

      // Het rechthoekige vak van een gebied; zonder kader de hele wereld.
      public static Rect Kader(float[] k)
      {
         // With fewer than four values the result spans x −180..180 and y −85..85.
         if (k == null || k.Length < 4) return new Rect(-180f, -85f, 360f, 170f);
         Vector2 a = Naar(k[0], k[1]);
         Vector2 b = Naar(k[2], k[3]);
         return Rect.MinMaxRect(a.x, a.y, b.x, b.y);
      }
   }

   // Eén gebied op de kaart, met zijn vorm als driehoeken.
   public sealed class Gebied
   {
      public string Id;
      public string Naam;
      public bool Open;
      public Vorm Vorm;
      public Vector2 Midden;
      public object Data;

      private Vector2[] _punten;
      private Rect _kader;

      public Vector2[] Punten
      {
         get
         {
            // The projection runs only once, so changing Vorm afterwards refreshes neither _punten
            // nor _kader.
            if (_punten != null) return _punten;
            float[] p = Vorm?.p ?? System.Array.Empty<float>();
            // Integer division drops an unpaired last value, so five floats give two points.
            _punten = new Vector2[p.Length / 2];
            for (int i = 0; i < _punten.Length; i++)
               _punten[i] = Projectie.Naar(p[i * 2], p[i * 2 + 1]);
            if (_punten.Length > 0)
            {
               Vector2 min = _punten[0], max = _punten[0];
               foreach (Vector2 v in _punten)
               {
                  min = Vector2.Min(min, v);
                  max = Vector2.Max(max, v);
               }
               _kader = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            }
            return _punten;
         }
      }

      public Rect Kader { get { _ = Punten; return _kader; } }

      public bool Bevat(Vector2 q)
      {
         Vector2[] p = Punten;
         if (p.Length == 0 || !_kader.Contains(q)) return false;
         // Vorm is non-null here, because a null Vorm yields no points and returns above. A
         // trailing incomplete index triple is skipped by the loop test.
         int[] t = Vorm.t ?? System.Array.Empty<int>();
         for (int i = 0; i + 2 < t.Length; i += 3)
            if (InDriehoek(q, p[t[i]], p[t[i + 1]], p[t[i + 2]])) return true;
         return false;
      }

      private static bool InDriehoek(Vector2 q, Vector2 a, Vector2 b, Vector2 c)
      {
         float T(Vector2 p1, Vector2 p2, Vector2 p3) =>
            (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
         float d1 = T(q, a, b), d2 = T(q, b, c), d3 = T(q, c, a);
         // Een punt dat op de grens ligt telt aan beide kanten mee, zodat
         // niets tussen twee ernaast liggende gebieden vallen kan.
         bool neg = d1 < 0 || d2 < 0 || d3 < 0, pos = d1 > 0 || d2 > 0 || d3 > 0;
         return !(neg && pos);
      }
   }
}
