// Stand-in for the Unity engine's plain data components and assets (lights, particles, renderers, physics,
// audio, textures, sprites, asset bundles). They keep what is set on them; nothing is rendered or played.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; }
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    public sealed class ParticleSystem : Component
    {
        private Color _startColor = Color.white;
        private bool _lightsEnabled;

        public MainModule main => new MainModule(this);
        public LightsModule lights => new LightsModule(this);

        // Modules write through to their particle system, as the engine's do.
        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }
            public Color startColor { get => _system._startColor; set => _system._startColor = value; }
        }

        public struct LightsModule
        {
            private readonly ParticleSystem _system;
            internal LightsModule(ParticleSystem system) { _system = system; }
            public bool enabled { get => _system._lightsEnabled; set => _system._lightsEnabled = value; }
        }
    }

    public sealed class TrailRenderer : Component
    {
        public Color startColor { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Component
    {
        public Color startColor { get; set; } = Color.white;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float spatialBlend { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying never returns to false in this stub; in Unity it does when a non-looping clip
        /// ends.
        /// </summary>
        public void Play() => isPlaying = clip != null;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    // Keeps its pixels, row by row from the bottom.
    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored here, unlike Unity, which keeps the format
        /// and builds mipmaps when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture { get; } = WhiteTexture();

        private static Texture2D WhiteTexture()
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            texture.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray());
            return texture;
        }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32 GetPixel32(int x, int y) => _pixels[y * width + x];
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        /// <summary>
        /// Does nothing in this stub; in Unity, Apply uploads the changed pixels to the graphics
        /// card.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot is ignored in this stub, while Unity keeps it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    // A placeholder bundle is a text file with one asset path a line. A listed path loads as a blank
    // GameObject or AudioClip named after the file; any other path loads as null.
    public sealed class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        private string _path;
        private HashSet<string> _assets;

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.ToList();

        public static AssetBundle LoadFromFile(string path)
        {
            string full = Path.GetFullPath(path);
            // The engine refuses a second load of a bundle that is still loaded.
            if (!File.Exists(full) || loaded.Any(b => b._path == full))
            {
                return null;
            }
            var lines = File.ReadAllLines(full).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#"));
            var bundle = new AssetBundle { _path = full, _assets = new HashSet<string>(lines), name = Path.GetFileName(full) };
            loaded.Add(bundle);
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!loaded.Contains(this) || !_assets.Contains(name))
            {
                return null;
            }
            string assetName = Path.GetFileNameWithoutExtension(name);
            if (typeof(T) == typeof(GameObject))
            {
                var go = new GameObject(assetName);
                EngineLoop.MakePrefab(go);
                return go as T;
            }
            return typeof(T) == typeof(AudioClip) ? new AudioClip { name = assetName } as T : null;
        }

        /// <summary>
        /// The argument is ignored here; Unity with true also destroys the assets loaded from the
        /// bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => loaded.Remove(this);
    }
}
