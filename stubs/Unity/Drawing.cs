// Stand-in for UnityEngine's drawing pieces (textures, sprites, materials, cameras, lights, sound, canvas groups) and
// UnityEngine.Video: plain holders that keep what is set on them. Nothing is rendered.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public static Texture2D blackTexture { get; } = Filled(Color.black);
        private static Texture2D Filled(Color color)
        {
            var texture = new Texture2D(4, 4);
            for (int i = 0; i < texture.pixels.Length; i++) texture.pixels[i] = color;
            Live.Remove(texture);
            return texture;
        }
        /// <summary>
        /// Coordinates outside the texture are dropped here, and SetPixels with a block goes
        /// through the same drop; Unity instead clamps or repeats them by the texture's wrap mode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        /// <summary>
        /// Reads outside the texture are always clamped here, whatever wrapMode holds; Unity
        /// repeats them when the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int row = 0; row < blockHeight; row++)
                for (int column = 0; column < blockWidth; column++)
                    SetPixel(x + column, y + row, colors[row * blockWidth + column]);
        }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < pixels.Length; i++) pixels[i] = colors[i]; }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                for (int column = 0; column < blockWidth; column++)
                    block[row * blockWidth + column] = GetPixel(x + column, y + row);
            return block;
        }
        /// <summary>
        /// Does nothing in this stub, so the pixels keep what was set before; Unity copies the
        /// given rectangle of the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height;
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public RenderTexture(RenderTextureDescriptor shape) { width = shape.width; height = shape.height; }
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor { width = width, height = height };
        public bool Create() => true;
        public void Release() { }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary ignores it, where Unity reuses
        /// temporaries from a pool; depth, format and readWrite are ignored.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depth);
        public static void ReleaseTemporary(RenderTexture texture) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Gives a new shader for any name; Unity returns null when no shader of that name is
        /// found.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing, so dest keeps its content; Unity draws the source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public RenderTexture targetTexture { get; set; }
        public void Render() { }
    }

    public class Light : Behaviour { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public virtual void Select() { }
    }

    public class Scrollbar : Selectable
    {
        public float value { get; set; }
        public RectTransform handleRect { get; set; }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
    }

    public class Mask : Behaviour { }
    public class RectMask2D : Behaviour { }
}

namespace UnityEngine.UI
{
    /// <summary>Sizes its rect to the height its text prefers, as the game's terminal content does.</summary>
    public class ContentSizeFitter : MonoBehaviour
    {
        /// <summary>
        /// Unity's ContentSizeFitter changes nothing until a fit mode is set; this one always sets
        /// the height, each LateUpdate, to the preferred height of the first TMP_Text in itself or
        /// its children (inactive ones included), keeping the width.
        /// </summary>
        private void LateUpdate()
        {
            var text = GetComponentInChildren<TMPro.TMP_Text>(true);
            var rect = (RectTransform)transform;
            if (text != null) rect.sizeDelta = new Vector2(rect.sizeDelta.x, text.preferredHeight);
        }
    }
}
