// Stand-in for the Unity engine's drawing side: renderers, sprites, textures, text, the camera and the
// animator hold their values and nothing is drawn. Textures hold real pixels and read and write PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public string sortingLayerName = "Default";
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
            new Sprite { texture = texture, rect = rect, name = texture.name };
    }

    public enum TextureFormat { ARGB32, RGBA32 }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Past the edges the texture repeats, Unity's default wrap mode.
        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;
        // A 32-bit texture keeps each channel within 0..1.
        public void SetPixel(int x, int y, Color color)
        {
            if (pixels.Length > 0) pixels[Index(x, y)] = new Color(Mathf.Clamp01(color.r), Mathf.Clamp01(color.g), Mathf.Clamp01(color.b), Mathf.Clamp01(color.a));
        }
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void Apply() { }

        /// <summary>Reads a PNG; false, and the texture unchanged, for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            Png png;
            try { png = Png.Open(data); } catch (Exception) { return false; }
            width = png.Width;
            height = png.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }

        /// <summary>PNG bytes; none for an empty texture.</summary>
        public byte[] EncodeToPNG()
        {
            if (width == 0 || height == 0) return new byte[0];
            var builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            using var stream = new MemoryStream();
            builder.Save(stream);
            return stream.ToArray();
        }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    /// <summary>An orthographic camera: orthographicSize is half the height it sees, rect its part of the screen.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Rect rect = new Rect(0, 0, 1, 1);

        public static Camera main => Engine.Find<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        float Scale => rect.height * Screen.height / (2 * orthographicSize);
        Vector2 Centre => new Vector2((rect.x + rect.width / 2) * Screen.width, (rect.y + rect.height / 2) * Screen.height);

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Centre.x) / Scale, c.y + (p.y - Centre.y) / Scale, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(Centre.x + (p.x - c.x) * Scale, Centre.y + (p.y - c.y) * Scale, p.z - c.z);
        }
    }

    /// <summary>Plays nothing: it records the triggers that are set, for the host to read.</summary>
    public class Animator : Behaviour
    {
        public List<string> triggers = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Straight lines between its keys.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * (t - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>A gradient with no colour keys: white everywhere.</summary>
    public class Gradient
    {
        public Color Evaluate(float t) => Color.white;
    }
}
