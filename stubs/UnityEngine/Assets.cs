// Stand-in for Unity's asset types (Texture, Texture2D, Sprite, Material), KeyCode and Screen.
namespace UnityEngine
{
    /// <summary>Base of textures.</summary>
    public partial class Texture : Object
    {
        internal int _width;
        internal int _height;

        public int width => _width;

        public int height => _height;

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture whose pixels are kept in memory.</summary>
    public sealed partial class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>Rows from the bottom, left to right.</summary>
        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        /// <summary>Nothing to upload: there is no GPU.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }
    }

    /// <summary>Pixel formats.</summary>
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    /// <summary>Texture filtering.</summary>
    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    /// <summary>Texture wrapping.</summary>
    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce,
    }

    /// <summary>A rectangle of a texture drawn by UI images.</summary>
    public sealed partial class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>In pixels within rect.</summary>
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        /// <summary>pivot is normalized (0..1) within rect.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }

    /// <summary>A material (no shader data here).</summary>
    public partial class Material : Object
    {
        public Material(Material source)
        {
            name = source.name;
        }
    }

    /// <summary>The stand-in's screen: 1920x1080.</summary>
    public static partial class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }

    /// <summary>Keyboard keys and mouse buttons, with Unity's values.</summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
}
