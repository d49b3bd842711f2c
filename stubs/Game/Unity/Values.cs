// Stand-in for Unity (UnityEngine, UnityEngine.SceneManagement) written for this project; it is not the engine.
// Plain value types, Time (set by whoever drives the game), textures, sprites, fonts and Canvas: stored values, no rendering.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);

        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }
    }

    public enum TextAnchor
    {
        MiddleLeft,
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    // Set by whoever drives the game; nothing advances them here.
    public class Time
    {
        public static float time { get; set; }

        public static float unscaledTime { get; set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are dropped, so the texture has no size and no pixels.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Texture, rect and pivot are ignored: the Sprite keeps none of them, unlike Unity's.
            return new Sprite();
        }
    }

    public sealed class Font : Object
    {
        // Stands in plainly for the engine: no OS lookup.
        public static Font CreateDynamicFontFromOSFont(string[] fontNames, int size)
        {
            return fontNames.Length == 0 ? null : new Font { name = fontNames[0] };
        }
    }

    public sealed class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Every Scene, the one GetActiveScene gives included, has this one fixed name; in Unity it
        /// is the name of the loaded scene.
        /// </summary>
        public string name => "Level_1";
    }

    // One scene, never changed: nothing is loaded here.
    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return default;
        }
    }
}
