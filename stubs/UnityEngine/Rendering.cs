// Stand-in for the Unity engine API (not Unity's code): rendering, audio and screen placeholders (nothing is drawn or heard).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// An unknown name still gives a new shader here, unlike Unity, where Find returns null.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            properties["_Color"] = Color.white;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        internal override void AfterCopy() => properties = new Dictionary<string, object>(properties);

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public void SetColor(string name, Color value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out object c) && c is Color color ? color : new Color(0f, 0f, 0f, 0f);
    }

    public class Renderer : Component
    {
        Material shared;
        bool instanced;

        public bool enabled { get; set; } = true;

        // The first read gives this renderer its own copy, as in Unity.
        public Material material
        {
            get
            {
                if (!instanced || shared == null)
                {
                    shared = shared != null ? new Material(shared) : new Material((Shader)null);
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        internal override void OnAttached()
        {
            if (shared != null)
            {
                shared = new Material(shared);
                instanced = true;
            }
        }
    }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        internal override void AfterCopy() => pixels = (Color[])pixels.Clone();

        /// <summary>
        /// Coordinates outside the texture are always clamped to the edge here, while Unity clamps
        /// or repeats them by the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        int Index(int x, int y) => Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1);

        /// <summary>
        /// Empty here, while in Unity Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored here; in Unity they set the sprite's area of the texture
        /// and its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        internal override bool RequiresRectTransform => true;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public uint randomSeed { get; set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }


    public class AudioSource : Behaviour
    {
        float vol = 1f;
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    }


    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class ScreenCapture
    {
        // No renderer: the "screenshot" is a valid 16 × 16 black PNG.
        public static void CaptureScreenshot(string filename)
        {
            const int size = 16;
            byte[] raw = new byte[size * (1 + size * 3)];
            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var z = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                    z.Write(raw, 0, raw.Length);
                compressed = buffer.ToArray();
            }
            byte[] header = { 0, 0, 0, size, 0, 0, 0, size, 8, 2, 0, 0, 0 };
            string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            using (var file = File.Create(filename))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(file, "IHDR", header);
                WriteChunk(file, "IDAT", compressed);
                WriteChunk(file, "IEND", new byte[0]);
            }
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            WriteBigEndian(s, (uint)data.Length);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in typeBytes) crc = Crc(crc, b);
            foreach (byte b in data) crc = Crc(crc, b);
            WriteBigEndian(s, crc ^ 0xFFFFFFFF);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }

        static void WriteBigEndian(Stream s, uint v) =>
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
    }
}
