using System;
using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Straat {
  // Waar een stap heen mag. Gebouwen, water en bos zijn dicht.
  // Rijdend mag je in de stad op de rand van het binnenvlak en op wegen, op het land alleen op wegen en erven.
  // De vakken zijn de soorten uit Straatwereld, gelijk aan de bytes uit het beeld.
  public static class StraatBotsing {
    /// <summary>
    /// Must match the kavel bytes from Straatwereld.
    /// </summary>
    public const byte Gebouw = 0, Groen = 1, Water = 2, Plein = 3, Land = 4, Bos = 5, Weg = 6, Erf = 7;

    // De breedte van de rand langs het binnenvlak en rond wegen en erven.
    public const float StoepMarge = 0.8f;

    // Buiten stad en land is niets vrij.
    public static bool Vrij(Vector2 uv, bool rijden, float straal, bool stad, Rect binnen,
        bool land, IReadOnlyList<Straatwereld.Kavel> kavels) {
      if (!stad && !land) return false;
      if (kavels != null) {
        for (int i = 0; i < kavels.Count; i++) {
          var k = kavels[i];
          var soort = k.Soort;
          // Only these block. Each box is widened by straal on every side with square corners. The
          // test is strict, so a point exactly straal from an edge is still free.
          if (soort != Gebouw && soort != Water && soort != Bos) continue;
          if (uv.x > k.R.xMin - straal && uv.x < k.R.xMax + straal
              && uv.y > k.R.yMin - straal && uv.y < k.R.yMax + straal) return false;
        }
      }
      // Walking accepts every point not blocked above.
      if (!rijden) return true;
      // Rijdend: in de stad op de rand of op een weg, op het land op of vlak bij een weg of erf.
      if (stad) {
        // Anything outside the inner area shrunk by StoepMarge is the drivable edge. With binnen
        // 0..10, x 0.5 is free, while x 5 needs a road.
        if (!(uv.x > binnen.xMin + StoepMarge && uv.x < binnen.xMax - StoepMarge
            && uv.y > binnen.yMin + StoepMarge && uv.y < binnen.yMax - StoepMarge)) return true;
        if (kavels != null) {
          for (int i = 0; i < kavels.Count; i++) {
            var k = kavels[i];
            // City roads must contain the point exactly, without the margin that land roads and
            // yards get.
            if (k.Soort == Weg && uv.x >= k.R.xMin && uv.x <= k.R.xMax
                && uv.y >= k.R.yMin && uv.y <= k.R.yMax) return true;
          }
        }
        return false;
      }
      if (kavels != null) {
        for (int i = 0; i < kavels.Count; i++) {
          var k = kavels[i];
          var soort = k.Soort;
          if (soort != Weg && soort != Erf) continue;
          if (uv.x >= k.R.xMin - StoepMarge && uv.x <= k.R.xMax + StoepMarge
              && uv.y >= k.R.yMin - StoepMarge && uv.y <= k.R.yMax + StoepMarge) return true;
        }
      }
      return false;
    }

    // Zet een stap in kleine stukjes en schuift langs een wand waar het niet rechtdoor kan.
    public static Vector2 Schuif(Vector2 van, Vector2 stap, Func<Vector2, bool> vrij, float maxStukje = 0.4f) {
      float lengte = stap.magnitude;
      if (lengte < 0.000001f) return van;
      // With length 1 and maxStukje 0.4 this gives 3 pieces of 0.33.
      int aantal = Mathf.Max(1, Mathf.CeilToInt(lengte / maxStukje));
      var deel = stap / aantal;
      var nu = van;
      for (int i = 0; i < aantal; i++) {
        if (vrij(nu + deel)) { nu += deel; continue; }
        // Geen vrije richting op: langs de wand op elke as die nog kan, zodat een hoek glijdt in plaats van te kleven.
        var probeer = nu;
        // x is tried before y, and y is tested from the already moved x, so the order can change
        // the result at corners.
        if (deel.x != 0 && vrij(new Vector2(probeer.x + deel.x, probeer.y))) probeer.x += deel.x;
        if (deel.y != 0 && vrij(new Vector2(probeer.x, probeer.y + deel.y))) probeer.y += deel.y;
        // Stuck on both axes: the rest of the step is dropped.
        if (probeer == nu) break;
        nu = probeer;
      }
      return nu;
    }

    // Welk deel van een gewilde stap je daadwerkelijk haalt, als de botsing er iets van onderweg laat.
    public static float Behoud(Vector2 gewild, Vector2 gedaan) {
      float lengte = gewild.sqrMagnitude;
      // Projection of the done step on the wanted one, clamped to 0..1. With wanted (1,0) and done
      // (0.5,0.5) it gives 0.5. A backward result gives 0, and a zero wanted step gives 1.
      return lengte < 0.00000001f ? 1f : Mathf.Clamp01(Vector2.Dot(gedaan, gewild) / lengte);
    }
  }
}
