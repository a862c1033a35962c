// Stand-in for the Unity engine's render pipeline packages (URP, 2D lights, SpriteShape): settings
// holders; a sprite shape also fills its polygon collider from its spline.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Post-processing volume. Declared here, not in UnityEngine.Rendering, so that scripts
    /// importing only UnityEngine resolve it too.</summary>
    public class Volume : Behaviour
    {
        public VolumeProfile profile { get; set; }
        public float blendDistance { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    /// <summary>A list of volume components (Bloom, FilmGrain...).</summary>
    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            T component = CreateInstance<T>();
            components.Add(component);
            return component;
        }

        /// <summary>The first component of type T, if the profile holds one.</summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T t) { component = t; return true; }
            component = null;
            return false;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent { }
    public class FilmGrain : VolumeComponent { }
    public class Tonemapping : VolumeComponent { }
    public class WhiteBalance : VolumeComponent { }

    public class UniversalRenderPipelineAsset : ScriptableObject { }
}

namespace UnityEngine.Experimental.Rendering.Universal
{
    /// <summary>A 2D light that lights nothing.</summary>
    public class Light2D : Behaviour
    {
        public enum NormalMapQuality { Fast, Accurate, Disabled }

        NormalMapQuality m_NormalMapQuality = NormalMapQuality.Accurate;

        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public NormalMapQuality normalMapQuality { get { return m_NormalMapQuality; } }
    }

    public class PixelPerfectCamera : Behaviour
    {
        public int refResolutionX { get; set; } = 320;
        public int refResolutionY { get; set; } = 180;
    }
}

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode { Linear, Continuous, Broken }

    /// <summary>A list of points, each with its tangent mode.</summary>
    [Serializable]
    public class Spline
    {
        List<Vector3> m_Positions = new List<Vector3>();
        List<ShapeTangentMode> m_Modes = new List<ShapeTangentMode>();

        /// <summary>Counts the changes, for the controller to refill its collider.</summary>
        [NonSerialized] internal int version;

        public void Clear() { m_Positions.Clear(); m_Modes.Clear(); version++; }
        public int GetPointCount() { return m_Positions.Count; }
        public void InsertPointAt(int index, Vector3 point) { m_Positions.Insert(index, point); m_Modes.Insert(index, ShapeTangentMode.Linear); version++; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void SetTangentMode(int index, ShapeTangentMode mode) { m_Modes[index] = mode; }
    }

    /// <summary>Each frame that its spline has changed, it fills the PolygonCollider2D on its object with the spline's points.</summary>
    public class SpriteShapeController : MonoBehaviour
    {
        Spline m_Spline = new Spline();
        [NonSerialized] int m_Filled = -1;

        public Spline spline { get { return m_Spline; } }

        void LateUpdate()
        {
            PolygonCollider2D polygon = GetComponent<PolygonCollider2D>();
            if (polygon == null || m_Filled == m_Spline.version) return;
            m_Filled = m_Spline.version;
            Vector2[] points = new Vector2[m_Spline.GetPointCount()];
            for (int i = 0; i < points.Length; i++) points[i] = m_Spline.GetPosition(i);
            polygon.points = points;
        }
    }
}
