/*
 * Builds Unity meshes from a sequence of areas, each with a colour: one method fills each area
 * with triangles, the other traces outlines as line segments. Both append each area's points to
 * one shared vertex list and give each point the area's colour. Each area's indices are shifted by
 * the vertex count before it. Areas without points or without the needed index data are skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace VeltaVan.Kaart {

/// <summary>Bouwt meshes voor de vlakken en de randen van de kaart, met de kleuren per punt.</summary>
public static class Meshbouw {

  public static Mesh Vlakken(IEnumerable<(Gebied vorm, Color kleur)> vormen) {
    var topjes    = new List<Vector3>();
    var kleuren   = new List<Color32>();
    var driehoeken = new List<int>();
    foreach (var (vorm, kleur) in vormen) {
      var punten = vorm.Punten;
      if (vorm.Vorm?.t == null || punten.Length == 0) continue;
      // Offset for this area's local indices, e.g. after 10 earlier points, local index 2 becomes
      // 12.
      int basis = topjes.Count;
      foreach (var p in punten) { topjes.Add(p); kleuren.Add(kleur); }
      foreach (var i in vorm.Vorm.t) driehoeken.Add(basis + i);
    }
    // Past 65000 vertices, 32-bit indices are used, since 16-bit ones stop at 65535.
    var mesh = new Mesh { indexFormat = topjes.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16 };
    mesh.SetVertices(topjes); mesh.SetColors(kleuren); mesh.SetTriangles(driehoeken, 0);
    mesh.RecalculateBounds();
    return mesh;
  }

  public static Mesh Randen(IEnumerable<(Gebied vorm, Color kleur)> vormen) {
    var topjes = new List<Vector3>();
    var kleuren = new List<Color32>();
    var lijnstukjes = new List<int>();
    foreach (var (vorm, kleur) in vormen) {
      var punten = vorm.Punten;
      var delen = vorm.Vorm?.r;
      if (delen == null || punten.Length == 0) continue;
      int basis = topjes.Count;
      foreach (var p in punten) { topjes.Add(p); kleuren.Add(kleur); }
      // Uit het topje voor een eind van een deel naar het topje erachter, telkens dat laatste weer terug naar het eerste.
      for (int d = 0; d + 1 < delen.Length; d += 2) {
        // Entries are read in pairs (start, count), and an odd last entry is ignored; e.g. 4,3
        // yields segments 4-5, 5-6, 6-4, plus basis.
        int vanaf = delen[d], aantal = delen[d + 1];
        for (int t = 0; t < aantal; t++) { lijnstukjes.Add(basis + vanaf + t); lijnstukjes.Add(basis + vanaf + (t + 1) % aantal); }
      }
    }
    var mesh = new Mesh { indexFormat = topjes.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16 };
    // With Lines topology, each consecutive index pair forms one segment.
    mesh.SetVertices(topjes); mesh.SetColors(kleuren); mesh.SetIndices(lijnstukjes, MeshTopology.Lines, 0);
    mesh.RecalculateBounds();
    return mesh;
  }
}

}
