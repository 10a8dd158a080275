// Stand-in for UnityEngine's visual, audio and physics components and assets (plain: keep what is set; no rendering, sound or physics).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first active and enabled camera (no tags here).
        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled);

        public float orthographicSize { get; set; } = 5f;

        // Orthographic projection looking down +z, ignoring the camera's rotation.
        float PixelsPerUnit => Screen.height / (2f * orthographicSize);
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(d.x * PixelsPerUnit + Screen.width / 2f, d.y * PixelsPerUnit + Screen.height / 2f, d.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            return new Vector3((position.x - Screen.width / 2f) / PixelsPerUnit + c.x, (position.y - Screen.height / 2f) / PixelsPerUnit + c.y, position.z + c.z);
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Returns the shared material itself, creating one when there is none, so a change reaches
        /// every renderer using it; Unity's material gives this renderer its own copy.
        /// </summary>
        public Material material { get => sharedMaterial ??= new Material(); }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Material : Object
    {
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// The value is dropped; Unity sets the named shader property.
        /// </summary>
        public void SetFloat(string name, float value) { }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores texture, rect and pivot and gives an empty sprite, where Unity builds one from
        /// that part of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        readonly TextureFormat format;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
        }

        // There is no screen to read: the pixels stay black.
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // A real PNG of the texture's size (8-bit RGB, or RGBA for formats with alpha), all pixels zero.
        public byte[] EncodeToPNG()
        {
            int channels = format == TextureFormat.RGB24 ? 3 : 4;
            var raw = new byte[(width * channels + 1) * height];
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width); BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = (byte)(channels == 3 ? 2 : 6);
            Chunk(png, "IHDR", ihdr);
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            void Crc(byte[] b, int from) { for (int i = from; i < b.Length; i++) { crc ^= b[i]; for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); } }
            Crc(head, 4); Crc(data, 0);
            var tail = new byte[4];
            BigEndian(tail, 0, ~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool ignoreListenerVolume { get; set; }
        // No sound is mixed: a source plays from Play until Stop.
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// No clip is played and isPlaying is left as it was; Unity plays the clip once at that
        /// volume scale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing; Unity starts the particle system.
        /// </summary>
        public void Play() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D { }

    public class Collision2D
    {
        public GameObject gameObject { get; set; }
    }
}
