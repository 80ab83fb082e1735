// Stand-in for UnityEngine's Material, Shader, Texture, Texture2D, RenderTexture and Sprite: they keep
// the values the game sets and shade nothing; textures hold no pixels.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        internal override Object CloneAsset() { return new Material(this) { name = name + "(Clone)" }; }

        public void SetTextureOffset(string name, Vector2 value) { offsets[name] = value; }
        public Vector2 GetTextureOffset(string name) { return offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero; }
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
        public Vector2 GetTextureScale(string name) { return scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one; }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, float> globals = new Dictionary<string, float>();

        static Shader() { Engine.Hook(Engine.Phase.Reset, () => { globals.Clear(); globalMaximumLOD = int.MaxValue; }); }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        /// <summary>
        /// In this stub any name gives a new Shader with that name. Unity returns null when no
        /// shader has that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }

        public static void SetGlobalFloat(string name, float value) { globals[name] = value; }
    }

    public class Texture : Object
    {
        public int width = 256, height = 256;
        public float mipMapBias;
    }

    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture2D : Texture
    {
        internal Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Copies from RenderTexture.active, which holds nothing drawn: the texture stays blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        /// <summary>
        /// This stub does nothing here. Unity uploads the texture's pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture() { Engine.Hook(Engine.Phase.Reset, () => active = null); }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object { }
}
