// Stand-in for the Unity engine: particle systems that hold their settings and emit no particles;
// one with collision on reports the collider its particles would fall onto.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    /// <summary>Where a particle hit a collider.</summary>
    public struct ParticleCollisionEvent
    {
        readonly Vector3 m_Intersection;
        readonly Vector3 m_Normal;

        internal ParticleCollisionEvent(Vector3 intersection, Vector3 normal)
        {
            m_Intersection = intersection;
            m_Normal = normal;
        }

        public Vector3 intersection { get { return m_Intersection; } }
        public Vector3 normal { get { return m_Normal; } }
    }

    public class ParticleSystemRenderer : Renderer { }

    /// <summary>Emits no particles. It plays as it becomes active (the engine's play on awake); Play
    /// and Stop set isPlaying. The modules are handles whose values live in the system, so a module
    /// copy kept in a field still writes to it.</summary>
    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant) { constantMin = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color) { colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        [Serializable]
        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public int cycleCount;
            public float probability;
        }

        public struct MainModule
        {
            ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxCurve startLifetime { get { return m_System.m_StartLifetime; } set { m_System.m_StartLifetime = value; } }
        }

        public struct EmissionModule
        {
            ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
            public Burst GetBurst(int index) { return m_System.m_Bursts[index]; }
            /// <summary>Sets the burst at index, adding bursts up to it if there are fewer.</summary>
            public void SetBurst(int index, Burst burst)
            {
                while (m_System.m_Bursts.Count <= index) m_System.m_Bursts.Add(default(Burst));
                m_System.m_Bursts[index] = burst;
            }
        }

        /// <summary>Whether the particles hit colliders: then the system reports the collider below it as it emits.</summary>
        public struct CollisionModule
        {
            ParticleSystem m_System;
            internal CollisionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_Collision; } set { m_System.m_Collision = value; } }
        }

        public struct TextureSheetAnimationModule
        {
            ParticleSystem m_System;
            internal TextureSheetAnimationModule(ParticleSystem system) { m_System = system; }

            /// <summary>Sets the sprite at index, adding slots up to it if there are fewer.</summary>
            public void SetSprite(int index, Sprite sprite)
            {
                while (m_System.m_Sprites.Count <= index) m_System.m_Sprites.Add(null);
                m_System.m_Sprites[index] = sprite;
            }
        }

        MinMaxGradient m_StartColor = Color.white;
        MinMaxCurve m_StartSpeed = 5f;
        MinMaxCurve m_StartLifetime = 5f;
        MinMaxCurve m_RateOverTime = 10f;
        List<Burst> m_Bursts = new List<Burst>();
        List<Sprite> m_Sprites = new List<Sprite>();
        bool m_Playing;
        bool m_Collision;
        float m_Time;
        /// <summary>When it last started emitting (real time), or NaN when its hit is reported.</summary>
        [NonSerialized] float m_EmittedAt = float.NaN;
        [NonSerialized] List<(GameObject other, ParticleCollisionEvent e)> m_CollisionEvents;

        List<(GameObject other, ParticleCollisionEvent e)> CollisionEvents
        {
            get { return m_CollisionEvents ?? (m_CollisionEvents = new List<(GameObject, ParticleCollisionEvent)>()); }
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public CollisionModule collision { get { return new CollisionModule(this); } }
        public TextureSheetAnimationModule textureSheetAnimation { get { return new TextureSheetAnimationModule(this); } }

        public bool isPlaying { get { return m_Playing; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) return new[] { this };
            return GetComponentsInChildren<ParticleSystem>(true);
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                if (!s.m_Playing) { s.m_Time = 0f; s.m_EmittedAt = Time.unscaledTime; }
                s.m_Playing = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.m_Playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.CollisionEvents.Clear();
            }
        }

        /// <summary>Fast-forwards by t seconds (from the start when restarting), leaving the system paused.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (ParticleSystem s in Systems(withChildren))
            {
                s.m_Time = restart ? t : s.m_Time + t;
                s.m_Playing = false;
            }
        }

        /// <summary>Copies into events the collisions recorded with other; returns their number.</summary>
        public int GetCollisionEvents(GameObject other, List<ParticleCollisionEvent> events)
        {
            events.Clear();
            foreach ((GameObject g, ParticleCollisionEvent e) in CollisionEvents)
                if (g == other) events.Add(e);
            return events.Count;
        }

        /// <summary>
        /// The physics step's call, from the frame after the system started emitting: with its
        /// collision module enabled, its particles fall onto the first collider below it (one it
        /// starts in does not count). The event is there for GetCollisionEvents while
        /// OnParticleCollision(other) is sent.
        /// </summary>
        internal void ReportHit()
        {
            if (float.IsNaN(m_EmittedAt) || Time.unscaledTime <= m_EmittedAt) return;
            m_EmittedAt = float.NaN;
            if (!m_Collision) return;
            foreach (RaycastHit2D hit in Physics2D.RaycastAll(transform.position, Vector2.down))
            {
                if (hit.distance <= 0f || hit.collider.isTrigger) continue;
                CollisionEvents.Clear();
                CollisionEvents.Add((hit.collider.gameObject, new ParticleCollisionEvent(hit.point, hit.normal)));
                gameObject.SendMessage("OnParticleCollision", hit.collider.gameObject, SendMessageOptions.DontRequireReceiver);
                CollisionEvents.Clear();
                return;
            }
        }
    }
}
