// Stand-in for the Unity engine (not the engine itself): materials, textures, renderers, text
// meshes, fonts, lights, sounds and the camera keep their state; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight }
    public enum TextAlignment { Left, Center, Right }

    public class Shader : Object
    {
        /// <summary>
        /// Gives a new shader for any name, even one that exists nowhere, where Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = new Color(1, 1, 1);
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; color = source.color;
            mainTexture = source.mainTexture; mainTextureScale = source.mainTextureScale;
        }
    }

    public class Texture : Object
    {
        public FilterMode filterMode;
    }

    /// <summary>Holds a real pixel array, row 0 at the bottom.</summary>
    public class Texture2D : Texture
    {
        public int width, height;
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        /// <summary>
        /// Coordinates outside the texture are dropped on write and read as clear black, where
        /// Unity clamps or repeats them by the texture's wrap mode.
        /// </summary>
        bool Inside(int x, int y) { return x >= 0 && y >= 0 && x < width && y < height; }
        /// <summary>Stores each channel clamped to 0-1, as a 32-bit texture does.</summary>
        public void SetPixel(int x, int y, Color color) { if (Inside(x, y)) pixels[y * width + x] = new Color(Mathf.Clamp01(color.r), Mathf.Clamp01(color.g), Mathf.Clamp01(color.b), Mathf.Clamp01(color.a)); }
        public Color GetPixel(int x, int y) { return Inside(x, y) ? pixels[y * width + x] : new Color(0, 0, 0, 0); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public class Sprite : Object { }

    public class Font : Object
    {
        public Material material = new Material((Shader)null);
    }

    /// <summary>Renderer.material gives this renderer its own copy on first use, as Unity does.</summary>
    public class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial = new Material((Shader)null);
        bool own;
        public Material material
        {
            get { if (!own) { sharedMaterial = new Material(sharedMaterial); own = true; } return sharedMaterial; }
            set { sharedMaterial = value; own = false; }
        }
        internal override void Cloned() { own = false; }
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        string _text = string.Empty;
        public Color color = new Color(1, 1, 1);
        public Font font;
        public TextAnchor anchor;
        public TextAlignment alignment;
        public string text
        {
            get { return _text; }
            set { if (_text != value && Engine.Trace != null) Engine.Trace(name + ": " + value); _text = value; }
        }
    }

    public class Light : Behaviour
    {
        public Color color = new Color(1, 1, 1);
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true from here on, where Unity clears it when the clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
    }

    /// <summary>An orthographic camera looking down the z axis.</summary>
    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.2f, 0.3f, 0.5f);
        public float orthographicSize = 8;
        /// <summary>
        /// Takes the first enabled camera on an active object, with no regard to the MainCamera tag
        /// that Unity looks for.
        /// </summary>
        public static Camera main { get { foreach (GameObject go in Engine.objects) { var c = go.GetComponent<Camera>(); if (c != null && c.enabled && go.activeInHierarchy) return c; } return null; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float unit = 2 * orthographicSize / Screen.height;
            Vector3 p = transform.position;
            return new Ray(new Vector3(p.x + (pos.x - Screen.width / 2f) * unit, p.y + (pos.y - Screen.height / 2f) * unit, p.z), new Vector3(0, 0, 1));
        }
    }
}
