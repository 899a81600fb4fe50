/*
 * Builds a 6×6 isometric street grid at startup and lets a click or tap highlight one block. Awake
 * sets up an orthographic camera, draws one diamond sprite and places a SpriteRenderer per cell
 * through IsoGrid.CellToWorld. Update maps the pointer back through IsoGrid.WorldToCell and keeps
 * the renderer array and the selected cell in step, so at most one tile shows the highlight.
 */
using UnityEngine;
using VeltaVan.Straat;
using VeltaVan.Ui;

namespace VeltaVan
{
    public sealed class CityBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Pixels is both the diamond texture width and the sprite's pixels per unit, so each tile
        /// is one world unit wide.
        /// </summary>
        private const int Size = 6;
        private const int Pixels = 64;

        private static readonly Color Dark = new Color(0.17f, 0.17f, 0.19f);
        private static readonly Color Light = new Color(0.22f, 0.22f, 0.25f);
        private static readonly Color Selected = new Color(0.83f, 0.69f, 0.22f);

        private SpriteRenderer[,] _tiles;
        /// <summary>
        /// Null until the first click inside the grid; holds the cell whose color must be restored
        /// when another is picked.
        /// </summary>
        private Vector2Int? _selected;

        private void Awake()
        {
            StraatKwaliteit.Kies();

            gameObject.AddComponent<Spelscherm>();

            Camera camera = Camera.main;
            if (camera != null)
            {
                camera.orthographic = true;
                camera.orthographicSize = 3.2f;
                camera.backgroundColor = new Color(0.07f, 0.07f, 0.08f);
                camera.clearFlags = CameraClearFlags.SolidColor;
                camera.transform.position = new Vector3(0.67f, -1.25f, -10f);
            }

            // A 64×32 texture at 64 pixels per unit gives a 1 by 0.5 unit sprite, matching
            // IsoGrid.TileWidth and TileHeight, so neighbouring diamonds meet edge to edge.
            Sprite diamond = Sprite.Create(DiamondTexture(), new Rect(0f, 0f, Pixels, 32f), new Vector2(0.5f, 0.5f), Pixels);
            _tiles = new SpriteRenderer[Size, Size];
            for (int x = 0; x < Size; x++)
            {
                for (int y = 0; y < Size; y++)
                {
                    GameObject obj = new GameObject("Blok " + x + "," + y);
                    SpriteRenderer renderer = obj.AddComponent<SpriteRenderer>();
                    obj.transform.SetParent(transform);
                    obj.transform.position = IsoGrid.CellToWorld(x, y);
                    renderer.sprite = diamond;
                    renderer.color = (x + y) % 2 == 0 ? Dark : Light;
                    // Cells with a larger x + y sit lower on screen, so drawing them later lets
                    // nearer tiles overlap farther ones.
                    renderer.sortingOrder = x + y;
                    _tiles[x, y] = renderer;
                }
            }
        }

        // Alleen het straat-terrein: tikken kleurt hier de geselecteerde blok.
        private void Update()
        {
            if (!Input.GetMouseButtonDown(0) || Camera.main == null)
            {
                return;
            }

            Vector2Int cell = IsoGrid.WorldToCell(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            // WorldToCell returns the nearest cell even off the board, so such clicks are dropped
            // here before indexing the array.
            if (cell.x < 0 || cell.y < 0 || cell.x >= Size || cell.y >= Size)
            {
                return;
            }

            if (_selected.HasValue)
            {
                Vector2Int old = _selected.Value;
                _tiles[old.x, old.y].color = (old.x + old.y) % 2 == 0 ? Dark : Light;
            }
            _tiles[cell.x, cell.y].color = Selected;
            _selected = cell;
        }

        private static Texture2D DiamondTexture()
        {
            int width = Pixels;
            int height = 32;
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Point
            };
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // The summed horizontal and vertical distances from the center, each scaled by
                    // the half-size, reach 1 on the diamond's edge; pixels beyond it are
                    // transparent and the band above 0.92 forms the outline.
                    float dist = Mathf.Abs((x + 0.5f) - (width / 2f)) / (width / 2f) + Mathf.Abs((y + 0.5f) - (height / 2f)) / (height / 2f);
                    texture.SetPixel(x, y, dist > 1f ? Color.clear : dist > 0.92f ? Color.white * 1.2f : Color.white);
                }
            }
            texture.Apply();
            return texture;
        }
    }
}
