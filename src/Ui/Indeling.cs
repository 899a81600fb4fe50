using System.Collections.Generic;
using UnityEngine;

namespace VeltaVan.Ui;

/// <summary>
/// Plaatst elementen zonder dat ze elkaar raken. Al het bezette wordt eerst
/// opgegeven; dan wijkt een nieuw element eerst naar de zijkant uit en pas
/// daarna naar boven.
/// </summary>
public static class Indeling
{
    public static bool Raakt(Rect r, IReadOnlyList<Rect> bezet, float marge, out Rect wie)
    {
        // The margin is added on all four sides, so two rects closer than marge count as touching;
        // with marge 8 a 100x20 rect is tested as 116x36.
        var grof = new Rect(r.x - marge, r.y - marge, r.width + 2 * marge, r.height + 2 * marge);
        foreach (var b in bezet)
        {
            // Rects with zero or negative size are skipped, so an empty placeholder in the list
            // never blocks a placement.
            if (b.width <= 0 || b.height <= 0) continue;
            // Only the first hit is returned; which one depends on list order, and Plaats moves
            // away from that one only.
            if (grof.Overlaps(b)) { wie = b; return true; }
        }
        wie = default;
        return false;
    }

    /// <summary>Schuift r tot het niet meer raakt, binnen <paramref name="vak"/>.
    /// Eerst links/rechts, daarna omhoog.</summary>
    public static Rect Plaats(Rect r, Rect vak, IReadOnlyList<Rect> bezet,
                              float marge = 8f)
    {
        // At most six moves; if it still touches after that, the last position is returned
        // overlapping.
        for (var i = 0; i < 6; i++)
        {
            if (!Raakt(r, bezet, marge, out var b)) return r;

            // Links van wat hij raakt, of rechts: beide blijven in beeld.
            var links = new Rect(b.x - marge - r.width, r.y, r.width, r.height);
            // The side move is kept only if it stays at least marge inside the area and touches
            // nothing else; otherwise the right side is tried.
            if (links.x >= vak.x + marge && !Raakt(links, bezet, marge, out _))
                return links;
            var rechts = new Rect(b.xMax + marge, r.y, r.width, r.height);
            if (rechts.xMax <= vak.xMax - marge && !Raakt(rechts, bezet, marge, out _))
                return rechts;

            // Ergens anders is geen plek: omhoog. Zit er ook boven geen
            // ruimte meer, dan mag hij er wel overheen.
            var hoger = b.y - marge - r.height;
            // Past the top edge the rect is clamped to vak.y + marge and returned even if it still
            // overlaps, so it never leaves the area upward.
            if (hoger < vak.y + marge) { r.y = Mathf.Max(vak.y + marge, hoger); return r; }
            // Moving up keeps x, so the next pass retests from the original column.
            r.y = hoger;
        }
        return r;
    }
}
