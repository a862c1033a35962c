// Stand-in for the Unity engine: renderers, sprites, textures, materials, the camera and the screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Draws nothing; holds what the scripts set. The frame loop sends OnWillRenderObject
    /// to the GameObjects whose Renderer is enabled.</summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public enum SpriteDrawMode { Simple, Sliced, Tiled }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, Math.Max(0, value)); }
        }
        /// <summary>An index outside 0..positionCount-1 is ignored.</summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position;
        }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }

        public Gradient colorGradient { get; set; } = new Gradient();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>A blank 32x32 texture.</summary>
        public Texture2D() : this(32, 32) { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
        public float pixelsPerUnit { get; set; }

        /// <summary>A blank sprite: a 32x32 texture at 32 pixels per unit.</summary>
        public Sprite() : this(new Texture2D(32, 32), 32f) { }
        public Sprite(Texture2D texture, float pixelsPerUnit) { this.texture = texture; this.pixelsPerUnit = pixelsPerUnit; }
    }

    public class Material : Object
    {
        List<string> m_FloatNames = new List<string>();
        List<float> m_FloatValues = new List<float>();

        public Material() { }
        /// <summary>A copy of another material, with its name and values.</summary>
        public Material(Material source)
        {
            name = source.name;
            m_FloatNames = new List<string>(source.m_FloatNames);
            m_FloatValues = new List<float>(source.m_FloatValues);
        }

        public void SetFloat(string name, float value)
        {
            int i = m_FloatNames.IndexOf(name);
            if (i < 0) { m_FloatNames.Add(name); m_FloatValues.Add(value); }
            else m_FloatValues[i] = value;
        }
        /// <summary>The value last set, or 0.</summary>
        public float GetFloat(string name) { int i = m_FloatNames.IndexOf(name); return i < 0 ? 0f : m_FloatValues[i]; }
    }

    /// <summary>An orthographic camera centred on its transform: Screen.height pixels span
    /// 2 * orthographicSize world units, and the screen centre maps to the camera position.</summary>
    public class Camera : Behaviour
    {
        static Camera s_Main;

        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = Color.black;
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        /// <summary>The first active and enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                if (s_Main != null && s_Main.isActiveAndEnabled && s_Main.CompareTag("MainCamera")) return s_Main;
                s_Main = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) { s_Main = c; break; }
                return s_Main;
            }
        }

        float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

        /// <summary>Screen pixels (z = distance in front of the camera) to a world point.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float ox = (position.x - Screen.width * 0.5f) / PixelsPerUnit;
            float oy = (position.y - Screen.height * 0.5f) / PixelsPerUnit;
            Vector3 p = transform.position, r = transform.right, u = transform.up;
            return new Vector3(p.x + r.x * ox + u.x * oy, p.y + r.y * ox + u.y * oy, p.z + r.z * ox + u.z * oy + position.z);
        }

        /// <summary>A world point to screen pixels; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position, r = transform.right, u = transform.up;
            float dx = position.x - p.x, dy = position.y - p.y, dz = position.z - p.z;
            float ox = dx * r.x + dy * r.y + dz * r.z;
            float oy = dx * u.x + dy * u.y + dz * u.z;
            return new Vector3(Screen.width * 0.5f + ox * PixelsPerUnit, Screen.height * 0.5f + oy * PixelsPerUnit, dz);
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    /// <summary>A fixed 1920x1080 screen.</summary>
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The size stays fixed; this prints what it would do and keeps the mode.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Debug.Log("Screen.SetResolution(" + width + ", " + height + ", " + fullscreenMode + ")");
            fullScreenMode = fullscreenMode;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth { get { return 1920; } }
        public int systemHeight { get { return 1080; } }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
