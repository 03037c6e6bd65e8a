// Stand-in for Unity's textures, sprites, fonts, materials, cameras, canvases and their enums, written from
// DemigodPanel's callers; renders nothing: these objects only hold their state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, DXT1 = 10 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum SpriteMeshType { FullRect, Tight }
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft = 3, MiddleCenter, MiddleRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D s_white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain ? -1 : 1, false) { }

        /// <summary>
        /// The format, mip count and linear flag are ignored in this stub, unlike Unity, which
        /// allocates the texture with them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture => s_white == null ? s_white = new Texture2D(4, 4) { name = "UnityWhite" } : s_white;

        public bool Reinitialize(int width, int height) { this.width = width; this.height = height; return true; }
        /// <summary>
        /// Ignores the data in this stub, unlike Unity, which copies the raw bytes into the
        /// texture's pixels.
        /// </summary>
        public void LoadRawTextureData(IntPtr data, int size) { }
        /// <summary>
        /// Does nothing in this stub, unlike Unity, which uploads the texture's pixel changes to
        /// the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public static class ImageConversion
    {
        // Reads the size from a PNG header; anything else is refused, as Unity refuses data it can't decode.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // JPG data is refused here as well, unlike Unity, whose LoadImage also decodes JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
                return false;
            int Read(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            return tex.Reinitialize(Read(16), Read(20));
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, border = border };
        }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        readonly HashSet<string> _keywords = new HashSet<string>();

        internal Material(params string[] properties) { foreach (string p in properties) _properties[p] = 0f; }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            _properties = new Dictionary<string, object>(source._properties);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Texture mainTexture { get; set; }
        public bool HasProperty(string name) => _properties.ContainsKey(name);
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public void SetFloat(string name, float value) => _properties[name] = value;
        public void SetColor(string name, Color value) => _properties[name] = value;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }

        // The topmost Canvas among this one and its ancestors.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas c && c.isActiveAndEnabled) root = c;
                return root;
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
        public bool cullTransparentMesh { get; set; }
    }
}
