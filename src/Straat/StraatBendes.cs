using System;
using UnityEngine;

namespace VeltaVan.Straat {
  // Wat je van een bende ziet, afgeleid van de ledenlijst uit het straatbeeld, puur rekenwerk.
  public static class StraatBendes {
    // Binnen deze afstand komt een maat naar je toe.
    public const float NaderStraal = 7;
    // Minimale tijd tussen twee naderingen, zodat het niet voortdurend groet.
    public const float NaderWacht = 45f;

    // Waar de leden staan rond het midden: één wat vooruit, de rest achter en naast je in een boog.
    public static Vector2[] Leden(int n, Vector2 kijk) {
      // n ≤ 0 still gives one member; more than 8 gives 8.
      n = Mathf.Clamp(n, 1, 8);
      // A zero direction falls back to up so the layout keeps an orientation.
      if (kijk.sqrMagnitude < 0.000001f) kijk = Vector2.up;
      kijk.Normalize();
      var links = new Vector2(-kijk.y, kijk.x);
      var uit = new Vector2[n];
      uit[0] = kijk * 0.35f;
      for (int i = 1; i < n; i++) {
        // Followers are spread evenly from -1.1 to 1.1 rad. With n 4 they get -1.1, 0 and 1.1.
        // With n 2 the single follower sits at 0, straight behind.
        var hoek = Mathf.Lerp(-1.1f, 1.1f, n == 2 ? 0.5f : (i - 1) / (float)Mathf.Max(1, n - 2));
        // Odd indices stand 0.12 further out, staggering the arc.
        var afstand = 0.95f + 0.12f * (i % 2);
        // The backward part is scaled by 0.75, flattening the arc behind. At angle 0 and distance
        // 0.95 it lies 0.71 behind.
        uit[i] = -kijk * (Mathf.Cos(hoek) * afstand) * 0.75f + links * Mathf.Sin(hoek) * afstand;
      }
      return uit;
    }

    // De straal van de kring rond de groep, ruim genoeg voor zo'n groep.
    public static float Ring(int n) => 1.30f + 0.28f * Mathf.Clamp(n, 1, 8);

    // Kleur naar gelang de dreiging: een uitkijk, dealers, dan spierballen.
    public static Color RingKleur(int dreiging) {
      // Values of 0 or less count as 1, above 3 as 3.
      switch (Mathf.Clamp(dreiging, 1, 3)) {
        case 1: return new Color(0.85f, 0.45f, 0.20f, 0.35f);
        case 2: return new Color(0.90f, 0.30f, 0.15f, 0.55f);
        default: return new Color(1f, 0.15f, 0.10f, 0.8f);
      }
    }

    // Kleding per soort lid, zodat uitkijk, dealer en spierballen verschillen.
    public static (Color pak, Color bandana) Kleren(string soort, int lid) {
      var rood = new Color(0.72f, 0.12f, 0.10f);
      switch (soort) {
        case "uitkijk": return (new Color(0.20f, 0.22f, 0.26f), rood);
        case "dealer": return (new Color(0.16f, 0.17f, 0.16f), rood);
        case "spierballen": return (new Color(0.08f, 0.08f, 0.09f), new Color(0.55f, 0.08f, 0.08f));
        default:
          // lid % 3 gives three shades; a negative lid gives a negative remainder and a darker
          // shade.
          var v = lid % 3 * 0.04f;
          return (new Color(0.14f + v, 0.13f + v, 0.15f + v), rood);
      }
    }

    // Spierballen wat stevigere schouders.
    public static float Maat(string soort) => soort == "spierballen" ? 1.18f : 1f;

    // Of een maat naar je toe komt: niet in rust, dichtbij genoeg en niet te snel na de vorige keer.
    public static bool MoetNaderen(float afstand, bool rust, float sindsVorige) =>
      !rust && afstand <= NaderStraal && sindsVorige >= NaderWacht;
  }
}
