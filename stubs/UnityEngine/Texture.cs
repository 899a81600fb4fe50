// Stand-in for the Unity engine: textures (they keep their pixels), PNG encoding, screenshots,
// sprites and fonts. Nothing is drawn: the screen and render textures read back blank.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7 }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D _wit;
        internal readonly Color32[] _pixels;
        internal readonly TextureFormat _formaat;

        /// <summary>
        /// The mipChain argument is ignored and the texture holds a single level, where Unity would
        /// allocate a full mipmap chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            base.width = width;
            base.height = height;
            _formaat = textureFormat;
            _pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (_wit == null)
                {
                    _wit = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    Array.Fill(_wit._pixels, new Color32(255, 255, 255, 255));
                }
                return _wit;
            }
        }

        // Pixel (0, 0) is the bottom left, as in the engine.
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) _pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors) => Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));

        /// <summary>
        /// Does nothing because SetPixel already writes into the kept pixel array; in Unity, Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Reads the active render texture, or the screen; both hold only what they were cleared to.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            Color32 kleur = RenderTexture.active != null ? RenderTexture.active._vulling : Camera.Scherm();
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, kleur);
        }

        // A real PNG: RGB for RGB24 textures, RGBA otherwise; rows top first.
        internal byte[] Png()
        {
            bool alfa = _formaat != TextureFormat.RGB24;
            int kanalen = alfa ? 4 : 3;
            var ruw = new byte[(width * kanalen + 1) * height];
            int i = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                ruw[i++] = 0;
                for (int x = 0; x < width; x++)
                {
                    var p = _pixels[y * width + x];
                    ruw[i++] = p.r; ruw[i++] = p.g; ruw[i++] = p.b;
                    if (alfa) ruw[i++] = p.a;
                }
            }
            var kop = new byte[13];
            Groot(kop, 0, (uint)width);
            Groot(kop, 4, (uint)height);
            kop[8] = 8;
            kop[9] = (byte)(alfa ? 6 : 2);
            var dicht = new MemoryStream();
            using (var z = new ZLibStream(dicht, CompressionLevel.Optimal, true)) z.Write(ruw, 0, ruw.Length);
            var uit = new MemoryStream();
            uit.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Blok(uit, "IHDR", kop);
            Blok(uit, "IDAT", dicht.ToArray());
            Blok(uit, "IEND", Array.Empty<byte>());
            return uit.ToArray();
        }

        static void Groot(byte[] b, int o, uint w) { b[o] = (byte)(w >> 24); b[o + 1] = (byte)(w >> 16); b[o + 2] = (byte)(w >> 8); b[o + 3] = (byte)w; }

        static void Blok(Stream s, string soort, byte[] data)
        {
            var b = new byte[4];
            Groot(b, 0, (uint)data.Length);
            s.Write(b);
            var inhoud = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) inhoud[i] = (byte)soort[i];
            data.CopyTo(inhoud, 4);
            s.Write(inhoud);
            Groot(b, 0, Crc(inhoud));
            s.Write(b);
        }

        static uint[] _crc;

        static uint Crc(byte[] data)
        {
            if (_crc == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                _crc = t;
            }
            uint r = 0xFFFFFFFFu;
            foreach (byte d in data) r = _crc[(r ^ d) & 0xFF] ^ (r >> 8);
            return r ^ 0xFFFFFFFFu;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Png();
    }

    public static class ScreenCapture
    {
        // The screen as it stands: blank in the camera's background colour (missing art stays blank).
        public static void CaptureScreenshot(string filename)
        {
            // Writes the PNG at once; Unity takes the screenshot at the end of the frame, so its
            // file is not yet there right after the call.
            var beeld = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            Array.Fill(beeld._pixels, (Color32)Camera.Scherm());
            string map = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(map)) Directory.CreateDirectory(map);
            File.WriteAllBytes(filename, beeld.EncodeToPNG());
        }
    }

    public sealed class RenderTexture : Texture
    {
        internal Color32 _vulling = new Color32(0, 0, 0, 255);
        bool _gemaakt;

        /// <summary>
        /// The depth and format arguments are ignored here; Unity uses them to set up the depth
        /// buffer and the colour format of the texture.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            base.width = width;
            base.height = height;
        }

        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// Every call makes a new texture; Unity keeps temporary render textures in a pool, and
        /// GetTemporary can hand back one that was released before.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer, RenderTextureFormat.Default);
        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

        /// <summary>
        /// Only sets the flag that IsCreated reports; Unity allocates the texture's surface on the
        /// GPU here.
        /// </summary>
        public bool Create() => _gemaakt = true;
        public bool IsCreated() => _gemaakt;
        public void Release() => _gemaakt = false;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public sealed class Font : Object { }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text => new StreamReader(new MemoryStream(_bytes)).ReadToEnd();
        public byte[] bytes => _bytes;
    }
}
