/*
 * Converts between integer cells and world positions on a diamond grid; WorldToCell inverts
 * CellToWorld and rounds to the nearest cell.
 */
using UnityEngine;

namespace VeltaVan
{
    public static class IsoGrid
    {
        public const float TileWidth = 1f;
        public const float TileHeight = 0.5f;

        public static Vector2 CellToWorld(int x, int y)
        {
            return new Vector2(
                (x - y) * (TileWidth / 2f),
                -(x + y) * (TileHeight / 2f));
        }

        public static Vector2Int WorldToCell(Vector2 world)
        {
            // Example: cell (2, 1) maps to (0.5, -0.75); here tx = 1 and ty = 3, which give back
            // (2, 1).
            float tx = world.x / (TileWidth / 2f);
            float ty = -world.y / (TileHeight / 2f);
            return new Vector2Int(
                Mathf.RoundToInt((tx + ty) / 2f),
                Mathf.RoundToInt((ty - tx) / 2f));
        }
    }
}
