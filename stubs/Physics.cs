// Stand-in for the Unity engine: 2D physics, plain queries over collider shapes, no simulation.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7
    }

    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    /// <summary>Layer names and masks: the engine's built-in layers, and those the host registers
    /// as the project's settings.</summary>
    public struct LayerMask
    {
        internal static readonly string[] s_Names = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", ""
        };

        [SerializeField] int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < s_Names.Length ? s_Names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }
            return mask;
        }
    }

    /// <summary>A body: keeps its values; Physics2D.Simulate moves it by its velocity.</summary>
    public class Rigidbody2D : Component
    {
        Vector2 m_Velocity;
        float m_AngularVelocity;
        float m_Mass = 1f;
        float m_GravityScale = 1f;
        bool m_IsKinematic;
        bool m_Simulated = true;
        RigidbodyConstraints2D m_Constraints = RigidbodyConstraints2D.None;
        RigidbodyInterpolation2D m_Interpolation = RigidbodyInterpolation2D.None;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
        public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        public RigidbodyInterpolation2D interpolation { get { return m_Interpolation; } set { m_Interpolation = value; } }

        public bool freezeRotation
        {
            get { return (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set
            {
                if (value) m_Constraints |= RigidbodyConstraints2D.FreezeRotation;
                else m_Constraints &= ~RigidbodyConstraints2D.FreezeRotation;
            }
        }

        /// <summary>The world position of the body's transform.</summary>
        public Vector2 position
        {
            get { return transform.position; }
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        /// <summary>The z angle of the body's transform, in degrees.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set { Vector3 e = transform.eulerAngles; transform.eulerAngles = new Vector3(e.x, e.y, value); }
        }

        public void MoveRotation(float angle) { rotation = angle; }

        /// <summary>Nothing sleeps here.</summary>
        public void WakeUp() { }

        /// <summary>A force changes velocity by F/m over one fixed step; an impulse by F/m.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic || m_Mass <= 0f) return;
            float scale = (mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f) / m_Mass;
            m_Velocity = new Vector2(m_Velocity.x + force.x * scale, m_Velocity.y + force.y * scale);
            ApplyConstraints();
        }

        /// <summary>A torque changes angular velocity by T/I (over one fixed step for Force).</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic || freezeRotation) return;
            float inertia = Inertia();
            if (inertia <= 0f) return;
            float scale = mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1f;
            m_AngularVelocity += torque / inertia * scale * (180f / MathF.PI);
        }

        /// <summary>The force, plus the torque it makes about the body's position.</summary>
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - this.position;
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }

        /// <summary>
        /// Rotational inertia: that of the world-size box of a BoxCollider2D on the same object,
        /// or the mass alone when there is none.
        /// </summary>
        float Inertia()
        {
            BoxCollider2D box = GetComponent<BoxCollider2D>();
            if (box != null)
            {
                Vector3 s = transform.lossyScale;
                float w = Math.Abs(box.size.x * s.x) + 2f * box.edgeRadius;
                float h = Math.Abs(box.size.y * s.y) + 2f * box.edgeRadius;
                float i = m_Mass * (w * w + h * h) / 12f;
                if (i > 0f) return i;
            }
            return m_Mass;
        }

        void ApplyConstraints()
        {
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionX) != 0) m_Velocity.x = 0f;
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionY) != 0) m_Velocity.y = 0f;
            if ((m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0) m_AngularVelocity = 0f;
        }

        /// <summary>One step: position by velocity and rotation by angular velocity, nothing else.</summary>
        internal void Step(float dt)
        {
            ApplyConstraints();
            if (m_Velocity.x != 0f || m_Velocity.y != 0f)
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(p.x + m_Velocity.x * dt, p.y + m_Velocity.y * dt, p.z);
            }
            if (m_AngularVelocity != 0f)
                rotation = rotation + m_AngularVelocity * dt;
        }
    }

    /// <summary>A 2D collider: its shape in world space answers the Physics2D queries.</summary>
    public abstract class Collider2D : Behaviour
    {
        bool m_IsTrigger;
        Vector2 m_Offset;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        /// <summary>The body on this object or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        public bool OverlapPoint(Vector2 point)
        {
            return IsLive() && PhysicsShape2D.DistanceToPoint(WorldShape(), point) <= 0f;
        }

        /// <summary>
        /// The colliders touching this one: non-trigger colliders whose shapes touch or overlap it
        /// (within Unity's default contact offset), when one of the two has a dynamic body.
        /// </summary>
        public int GetContacts(Collider2D[] colliders)
        {
            if (colliders == null) throw new ArgumentNullException(nameof(colliders));
            if (!IsLive() || isTrigger) return 0;
            PhysicsShape2D mine = WorldShape();
            Rigidbody2D myBody = attachedRigidbody;
            int count = 0;
            foreach (Collider2D other in Physics2D.LiveColliders())
            {
                if (count >= colliders.Length) break;
                if (ReferenceEquals(other, this) || other.isTrigger) continue;
                Rigidbody2D otherBody = other.attachedRigidbody;
                if (!Physics2D.CanInteract(this, myBody, other, otherBody)) continue;
                if (PhysicsShape2D.Distance(mine, other.WorldShape()) <= Physics2D.ContactOffset)
                    colliders[count++] = other;
            }
            return count;
        }

        /// <summary>Enabled, on an active object, and not on a body that is switched off.</summary>
        internal bool IsLive()
        {
            if (this == null || !enabled) return false;
            GameObject go = gameObject;
            if (go == null || !go.activeInHierarchy) return false;
            Rigidbody2D body = attachedRigidbody;
            return body == null || body.simulated;
        }

        internal abstract PhysicsShape2D WorldShape();
    }

    public class BoxCollider2D : Collider2D
    {
        Vector2 m_Size = new Vector2(1f, 1f);
        float m_EdgeRadius;
        bool m_AutoTiling;

        /// <summary>With autoTiling, the size of a tiled SpriteRenderer on the same object.</summary>
        public Vector2 size
        {
            get
            {
                if (m_AutoTiling)
                {
                    SpriteRenderer sr = GetComponent<SpriteRenderer>();
                    if (sr != null && sr.drawMode == SpriteDrawMode.Tiled) return sr.size;
                }
                return m_Size;
            }
            set { m_Size = value; }
        }
        public bool autoTiling { get { return m_AutoTiling; } set { m_AutoTiling = value; } }
        public float edgeRadius { get { return m_EdgeRadius; } set { m_EdgeRadius = value; } }

        /// <summary>The box's corners through the transform (position, rotation, scale), rounded by edgeRadius.</summary>
        internal override PhysicsShape2D WorldShape()
        {
            Transform t = transform;
            Vector2 sz = size;
            float hx = sz.x * 0.5f, hy = sz.y * 0.5f;
            Vector2 o = offset;
            List<Vector2> corners = new List<Vector2>(4)
            {
                t.TransformPoint(new Vector3(o.x - hx, o.y - hy, 0f)),
                t.TransformPoint(new Vector3(o.x + hx, o.y - hy, 0f)),
                t.TransformPoint(new Vector3(o.x + hx, o.y + hy, 0f)),
                t.TransformPoint(new Vector3(o.x - hx, o.y + hy, 0f)),
            };
            Vector3 s = t.lossyScale;
            float radius = Math.Abs(m_EdgeRadius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            return new PhysicsShape2D(PhysicsShape2D.Hull(corners), radius);
        }
    }

    /// <summary>A 3D collider: holds its values.</summary>
    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        Vector3 m_Size = new Vector3(1f, 1f, 1f);
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
    }

    public struct JointAngleLimits2D
    {
        float m_Min;
        float m_Max;
        public float min { get { return m_Min; } set { m_Min = value; } }
        public float max { get { return m_Max; } set { m_Max = value; } }
    }

    /// <summary>Joints hold their values; nothing is solved and nothing breaks.</summary>
    public class Joint2D : Behaviour
    {
        Rigidbody2D m_ConnectedBody;
        float m_BreakForce = float.PositiveInfinity;

        public Rigidbody2D connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public float breakForce { get { return m_BreakForce; } set { m_BreakForce = value; } }
    }

    public class AnchoredJoint2D : Joint2D
    {
        Vector2 m_Anchor;
        Vector2 m_ConnectedAnchor;
        bool m_AutoConfigureConnectedAnchor = true;

        public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
        public bool autoConfigureConnectedAnchor { get { return m_AutoConfigureConnectedAnchor; } set { m_AutoConfigureConnectedAnchor = value; } }
    }

    public class HingeJoint2D : AnchoredJoint2D
    {
        bool m_UseLimits;
        JointAngleLimits2D m_Limits;

        public bool useLimits { get { return m_UseLimits; } set { m_UseLimits = value; } }
        public JointAngleLimits2D limits { get { return m_Limits; } set { m_Limits = value; } }
    }

    public class FixedJoint2D : AnchoredJoint2D
    {
        float m_Frequency;
        float m_DampingRatio;

        public float frequency { get { return m_Frequency; } set { m_Frequency = value; } }
        public float dampingRatio { get { return m_DampingRatio; } set { m_DampingRatio = value; } }
    }

    public class SpringJoint2D : AnchoredJoint2D { }

    public class Effector2D : Behaviour { }

    public class BuoyancyEffector2D : Effector2D
    {
        float m_SurfaceLevel;
        public float surfaceLevel { get { return m_SurfaceLevel; } set { m_SurfaceLevel = value; } }
    }

    public struct RaycastHit2D
    {
        Vector2 m_Point;
        Vector2 m_Normal;
        float m_Distance;
        float m_Fraction;
        Collider2D m_Collider;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
        }

        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public float fraction { get { return m_Fraction; } set { m_Fraction = value; } }
        public Collider2D collider { get { return m_Collider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    public struct ContactPoint2D
    {
        Vector2 m_Point;
        Vector2 m_Normal;

        /// <summary>For the host: a contact at a world point with the surface normal there.</summary>
        public ContactPoint2D(Vector2 point, Vector2 normal)
        {
            m_Point = point;
            m_Normal = normal;
        }

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
    }

    /// <summary>
    /// What OnCollisionEnter2D/Stay2D receive. No simulation makes these: the host builds one and
    /// calls the message as the engine would.
    /// </summary>
    public class Collision2D
    {
        readonly Collider2D m_Collider;
        readonly Collider2D m_OtherCollider;
        readonly Vector2 m_RelativeVelocity;
        readonly ContactPoint2D[] m_Contacts;

        /// <summary>
        /// For the host. collider is the incoming collider, otherCollider the one receiving the
        /// message; contacts are the contact points.
        /// </summary>
        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
        {
            m_Collider = collider;
            m_OtherCollider = otherCollider;
            m_RelativeVelocity = relativeVelocity;
            m_Contacts = contacts ?? new ContactPoint2D[0];
        }

        public Collider2D collider { get { return m_Collider; } }
        public Collider2D otherCollider { get { return m_OtherCollider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Vector2 relativeVelocity { get { return m_RelativeVelocity; } }
        public ContactPoint2D GetContact(int index) { return m_Contacts[index]; }
    }

    /// <summary>3D physics: only its gravity value.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }

    public static class Physics2D
    {
        /// <summary>Every layer but 2, "Ignore Raycast".</summary>
        internal const int DefaultRaycastLayers = ~(1 << 2);
        /// <summary>Shapes this close count as touching (Unity's default contact offset).</summary>
        internal const float ContactOffset = 0.01f;

        /// <summary>A value only: nothing falls.</summary>
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>The pairs told to ignore each other, and the trigger pairs overlapping at the last step.</summary>
        static readonly HashSet<ColliderPair> s_Ignored = new HashSet<ColliderPair>();
        static List<ColliderPair> s_Overlaps = new List<ColliderPair>();

        // ---- queries ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// <summary>Every collider the ray meets, nearest first; one the ray starts in is hit at distance 0.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = PhysicsShape2D.Normalize(direction);
            if (distance < 0f) distance = 0f;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in LiveColliders(layerMask))
            {
                if (PhysicsShape2D.Raycast(c.WorldShape(), origin, dir, distance, out float t, out Vector2 normal))
                {
                    float fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                    hits.Add(new RaycastHit2D(c, origin + dir * t, normal, t, fraction));
                }
            }
            return Sorted(hits);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] hits = LinecastAll(start, end, layerMask);
            return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
        }

        /// <summary>Every collider the segment from start to end meets, nearest to start first.</summary>
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            Vector2 delta = end - start;
            float length = delta.magnitude;
            RaycastHit2D[] hits = RaycastAll(start, delta, length, layerMask);
            for (int i = 0; i < hits.Length; i++)
                hits[i].fraction = length > 0f ? hits[i].distance / length : 0f;
            return hits;
        }

        /// <summary>The nearest collider a box meets when moved from origin along direction.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = PhysicsShape2D.Normalize(direction);
            if (distance < 0f) distance = 0f;
            Vector2[] box = PhysicsShape2D.Box(origin, size, angle);
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D c in LiveColliders(layerMask))
            {
                if (PhysicsShape2D.BoxCast(c.WorldShape(), box, origin, dir, distance, out float t, out Vector2 normal, out Vector2 point))
                {
                    float fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                    hits.Add(new RaycastHit2D(c, point, normal, t, fraction));
                }
            }
            RaycastHit2D[] sorted = Sorted(hits);
            return sorted.Length > 0 ? sorted[0] : default(RaycastHit2D);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders(layerMask))
                if (PhysicsShape2D.DistanceToPoint(c.WorldShape(), point) <= radius)
                    found.Add(c);
            return found.ToArray();
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapBoxAll(point, size, angle, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Colliders overlapping a box of that size centred on point, turned by angle degrees.</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            PhysicsShape2D box = new PhysicsShape2D(PhysicsShape2D.Hull(new List<Vector2>(PhysicsShape2D.Box(point, size, angle))), 0f);
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D c in LiveColliders(layerMask))
                if (PhysicsShape2D.Distance(c.WorldShape(), box) <= 0f)
                    found.Add(c);
            return found.ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return OverlapCircleAll(point, 0f, layerMask);
        }

        /// <summary>Two colliders told to ignore each other make no contacts and no trigger messages.</summary>
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) throw new ArgumentNullException(collider1 == null ? nameof(collider1) : nameof(collider2));
            ColliderPair pair = new ColliderPair(collider1, collider2);
            if (ignore) s_Ignored.Add(pair);
            else s_Ignored.Remove(pair);
        }

        // ---- the step ----

        /// <summary>
        /// One fixed step: simulated bodies, kinematic ones included, move by their velocity (no
        /// gravity, no collision response), then trigger messages go out for the pairs whose bounds
        /// overlap.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
                if (rb != null && rb.simulated)
                    rb.Step(dt);

            s_Ignored.RemoveWhere(p => p.a == null || p.b == null);
            UpdateTriggers();
        }

        static void UpdateTriggers()
        {
            List<Collider2D> live = LiveColliders();
            int n = live.Count;
            Rigidbody2D[] bodies = new Rigidbody2D[n];
            Vector2[] mins = new Vector2[n], maxs = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                PhysicsShape2D.Bounds(live[i].WorldShape(), out mins[i], out maxs[i]);
            }

            List<ColliderPair> now = new List<ColliderPair>();
            HashSet<ColliderPair> nowSet = new HashSet<ColliderPair>();
            for (int i = 0; i < n; i++)
            {
                if (!live[i].isTrigger) continue;
                for (int j = 0; j < n; j++)
                {
                    if (j == i || (live[j].isTrigger && j < i)) continue;
                    if (mins[i].x > maxs[j].x || mins[j].x > maxs[i].x || mins[i].y > maxs[j].y || mins[j].y > maxs[i].y) continue;
                    if (!CanInteract(live[i], bodies[i], live[j], bodies[j])) continue;
                    ColliderPair pair = new ColliderPair(live[i], live[j]);
                    if (nowSet.Add(pair)) now.Add(pair);
                }
            }

            HashSet<ColliderPair> before = new HashSet<ColliderPair>(s_Overlaps);
            List<ColliderPair> exits = new List<ColliderPair>();
            foreach (ColliderPair p in s_Overlaps)
                if (!nowSet.Contains(p) && p.a != null && p.b != null)
                    exits.Add(p);
            s_Overlaps = now;

            foreach (ColliderPair p in now)
                if (!before.Contains(p)) SendBoth(p, "OnTriggerEnter2D");
            foreach (ColliderPair p in now)
                if (before.Contains(p)) SendBoth(p, "OnTriggerStay2D");
            foreach (ColliderPair p in exits)
                SendBoth(p, "OnTriggerExit2D");
        }

        static void SendBoth(ColliderPair p, string message)
        {
            Send(p.a, p.b, message);
            Send(p.b, p.a, message);
        }

        /// <summary>To the collider's object, and to its body's object when that is another one.</summary>
        static void Send(Collider2D self, Collider2D other, string message)
        {
            if (self == null || other == null) return;
            GameObject go = self.gameObject;
            Rigidbody2D body = self.attachedRigidbody;
            if (go != null) go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != null && !ReferenceEquals(body.gameObject, go) && self != null && other != null)
                body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        // ---- shared helpers ----

        /// <summary>
        /// Two colliders touch only if they are not on one body, are not told to ignore each other,
        /// and one of them is on a dynamic (simulated, non-kinematic) body.
        /// </summary>
        internal static bool CanInteract(Collider2D a, Rigidbody2D bodyA, Collider2D b, Rigidbody2D bodyB)
        {
            if (bodyA != null && ReferenceEquals(bodyA, bodyB)) return false;
            bool dynamicA = bodyA != null && bodyA.simulated && !bodyA.isKinematic;
            bool dynamicB = bodyB != null && bodyB.simulated && !bodyB.isKinematic;
            if (!dynamicA && !dynamicB) return false;
            return s_Ignored.Count == 0 || !s_Ignored.Contains(new ColliderPair(a, b));
        }

        internal static List<Collider2D> LiveColliders(int layerMask = ~0)
        {
            List<Collider2D> live = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.IsLive()) continue;
                int layer = c.gameObject.layer;
                if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
                live.Add(c);
            }
            return live;
        }

        static RaycastHit2D[] Sorted(List<RaycastHit2D> hits)
        {
            RaycastHit2D[] arr = hits.ToArray();
            int[] order = new int[arr.Length];
            float[] keys = new float[arr.Length];
            for (int i = 0; i < arr.Length; i++) { order[i] = i; keys[i] = arr[i].distance; }
            Array.Sort(order, (x, y) => keys[x] != keys[y] ? keys[x].CompareTo(keys[y]) : x.CompareTo(y));
            RaycastHit2D[] result = new RaycastHit2D[arr.Length];
            for (int i = 0; i < arr.Length; i++) result[i] = arr[order[i]];
            return result;
        }

        /// <summary>An unordered pair of colliders, compared by reference.</summary>
        struct ColliderPair : IEquatable<ColliderPair>
        {
            public readonly Collider2D a;
            public readonly Collider2D b;

            public ColliderPair(Collider2D x, Collider2D y)
            {
                if (RuntimeHelpers.GetHashCode(x) <= RuntimeHelpers.GetHashCode(y)) { a = x; b = y; }
                else { a = y; b = x; }
            }

            public bool Equals(ColliderPair o)
            {
                return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            }
            public override bool Equals(object obj) { return obj is ColliderPair p && Equals(p); }
            public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
        }
    }

    /// <summary>
    /// A convex polygon (one point, a segment, or a counter-clockwise polygon) grown by a radius:
    /// the world shape of a collider, and the geometry of the queries.
    /// </summary>
    internal struct PhysicsShape2D
    {
        const float Eps = 1e-6f;

        internal readonly Vector2[] points;
        internal readonly float radius;

        internal PhysicsShape2D(Vector2[] points, float radius)
        {
            this.points = points;
            this.radius = radius;
        }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }
        static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }
        static float Length(Vector2 a) { return MathF.Sqrt(a.x * a.x + a.y * a.y); }

        internal static Vector2 Normalize(Vector2 v)
        {
            float len = Length(v);
            return len > Eps ? new Vector2(v.x / len, v.y / len) : new Vector2(0f, 0f);
        }

        /// <summary>The corners of a box centred on center, turned by angle degrees.</summary>
        internal static Vector2[] Box(Vector2 center, Vector2 size, float angle)
        {
            float rad = angle * MathF.PI / 180f;
            float c = MathF.Cos(rad), s = MathF.Sin(rad);
            float hx = Math.Abs(size.x) * 0.5f, hy = Math.Abs(size.y) * 0.5f;
            Vector2[] v = new Vector2[4];
            float[] xs = { -hx, hx, hx, -hx };
            float[] ys = { -hy, -hy, hy, hy };
            for (int i = 0; i < 4; i++)
                v[i] = new Vector2(center.x + xs[i] * c - ys[i] * s, center.y + xs[i] * s + ys[i] * c);
            return v;
        }

        /// <summary>The convex hull, counter-clockwise, with repeated and collinear points removed.</summary>
        internal static Vector2[] Hull(List<Vector2> input)
        {
            List<Vector2> pts = new List<Vector2>(input);
            pts.Sort((p, q) => p.x != q.x ? p.x.CompareTo(q.x) : p.y.CompareTo(q.y));
            List<Vector2> unique = new List<Vector2>();
            foreach (Vector2 p in pts)
                if (unique.Count == 0 || Math.Abs(unique[unique.Count - 1].x - p.x) > Eps || Math.Abs(unique[unique.Count - 1].y - p.y) > Eps)
                    unique.Add(p);
            if (unique.Count <= 2) return unique.ToArray();

            Vector2[] hull = new Vector2[unique.Count * 2];
            int k = 0;
            for (int i = 0; i < unique.Count; i++)
            {
                while (k >= 2 && Cross(hull[k - 1] - hull[k - 2], unique[i] - hull[k - 2]) <= Eps) k--;
                hull[k++] = unique[i];
            }
            for (int i = unique.Count - 2, lower = k + 1; i >= 0; i--)
            {
                while (k >= lower && Cross(hull[k - 1] - hull[k - 2], unique[i] - hull[k - 2]) <= Eps) k--;
                hull[k++] = unique[i];
            }
            k--; // the first point is repeated at the end
            if (k < 2) k = 2; // all collinear: the two ends
            Vector2[] result = new Vector2[k];
            Array.Copy(hull, result, k);
            return result;
        }

        internal static void Bounds(PhysicsShape2D s, out Vector2 min, out Vector2 max)
        {
            float minX = float.PositiveInfinity, minY = float.PositiveInfinity;
            float maxX = float.NegativeInfinity, maxY = float.NegativeInfinity;
            foreach (Vector2 p in s.points)
            {
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y);
                maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
            }
            min = new Vector2(minX - s.radius, minY - s.radius);
            max = new Vector2(maxX + s.radius, maxY + s.radius);
        }

        static Vector2 ClosestOnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 d = b - a;
            float len2 = Dot(d, d);
            if (len2 <= Eps * Eps) return a;
            float t = Math.Clamp(Dot(p - a, d) / len2, 0f, 1f);
            return new Vector2(a.x + d.x * t, a.y + d.y * t);
        }

        static bool Contains(Vector2[] poly, Vector2 p)
        {
            if (poly.Length < 3) return false;
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2 a = poly[i], b = poly[(i + 1) % poly.Length];
                if (Cross(b - a, p - a) < -Eps) return false;
            }
            return true;
        }

        /// <summary>The point of the polygon (without its radius) nearest to p.</summary>
        static Vector2 ClosestPoint(Vector2[] poly, Vector2 p)
        {
            if (poly.Length == 1) return poly[0];
            if (Contains(poly, p)) return p;
            Vector2 best = poly[0];
            float bestD = float.PositiveInfinity;
            int edges = poly.Length == 2 ? 1 : poly.Length;
            for (int i = 0; i < edges; i++)
            {
                Vector2 q = ClosestOnSegment(poly[i], poly[(i + 1) % poly.Length], p);
                float d = Dot(q - p, q - p);
                if (d < bestD) { bestD = d; best = q; }
            }
            return best;
        }

        /// <summary>How far p lies outside the shape; 0 when inside or on it.</summary>
        internal static float DistanceToPoint(PhysicsShape2D s, Vector2 p)
        {
            float d = Length(ClosestPoint(s.points, p) - p) - s.radius;
            return d > Eps ? d : 0f;
        }

        /// <summary>Whether two polygons (without radii) overlap or touch: separating axes.</summary>
        static bool Overlap(Vector2[] a, Vector2[] b)
        {
            List<Vector2> axes = new List<Vector2>();
            AddAxes(a, axes);
            AddAxes(b, axes);
            if (axes.Count == 0)
            {
                Vector2 d = b[0] - a[0];
                return Dot(d, d) <= Eps * Eps;
            }
            foreach (Vector2 axis in axes)
            {
                Project(a, axis, out float minA, out float maxA);
                Project(b, axis, out float minB, out float maxB);
                if (maxA < minB - Eps || maxB < minA - Eps) return false;
            }
            return true;
        }

        static void AddAxes(Vector2[] poly, List<Vector2> axes)
        {
            if (poly.Length < 2) return;
            int edges = poly.Length == 2 ? 1 : poly.Length;
            for (int i = 0; i < edges; i++)
            {
                Vector2 e = Normalize(poly[(i + 1) % poly.Length] - poly[i]);
                axes.Add(new Vector2(e.y, -e.x));
                if (poly.Length == 2) axes.Add(e);
            }
        }

        static void Project(Vector2[] poly, Vector2 axis, out float min, out float max)
        {
            min = float.PositiveInfinity; max = float.NegativeInfinity;
            foreach (Vector2 p in poly)
            {
                float d = Dot(p, axis);
                if (d < min) min = d;
                if (d > max) max = d;
            }
        }

        /// <summary>The distance between two polygons (without radii), with the nearest points.</summary>
        static float CoreDistance(Vector2[] a, Vector2[] b, out Vector2 onA, out Vector2 onB)
        {
            if (Overlap(a, b))
            {
                onB = ClosestPoint(b, a[0]);
                onA = onB;
                return 0f;
            }
            float best = float.PositiveInfinity;
            onA = a[0]; onB = b[0];
            foreach (Vector2 p in a)
            {
                Vector2 q = ClosestPoint(b, p);
                float d = Length(q - p);
                if (d < best) { best = d; onA = p; onB = q; }
            }
            foreach (Vector2 q in b)
            {
                Vector2 p = ClosestPoint(a, q);
                float d = Length(q - p);
                if (d < best) { best = d; onA = p; onB = q; }
            }
            return best;
        }

        /// <summary>How far apart two shapes are; 0 when they overlap or touch.</summary>
        internal static float Distance(PhysicsShape2D a, PhysicsShape2D b)
        {
            float d = CoreDistance(a.points, b.points, out _, out _) - a.radius - b.radius;
            return d > Eps ? d : 0f;
        }

        /// <summary>
        /// Where a ray from origin along dir (unit) first enters the shape, within maxDist. A ray
        /// starting inside hits at 0 with the normal against the ray.
        /// </summary>
        internal static bool Raycast(PhysicsShape2D s, Vector2 origin, Vector2 dir, float maxDist, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = new Vector2(-dir.x, -dir.y);
            if (DistanceToPoint(s, origin) <= 0f) return true;
            if (Dot(dir, dir) <= Eps) return false;

            Vector2[] poly = s.points;
            float r = s.radius;
            float best = float.PositiveInfinity;
            Vector2 bestNormal = normal;

            // The sides, pushed out by the radius; a segment has both faces.
            if (poly.Length >= 2)
            {
                int n = poly.Length;
                int edges = n == 2 ? 2 : n;
                for (int i = 0; i < edges; i++)
                {
                    Vector2 a = n == 2 && i == 1 ? poly[1] : poly[i];
                    Vector2 b = n == 2 && i == 1 ? poly[0] : poly[(i + 1) % n];
                    Vector2 e = Normalize(b - a);
                    Vector2 outward = new Vector2(e.y, -e.x);
                    if (Dot(dir, outward) >= 0f) continue;
                    Vector2 a2 = a + outward * r, b2 = b + outward * r;
                    if (RaySegment(origin, dir, a2, b2, out float ti) && ti < best)
                    {
                        best = ti;
                        bestNormal = outward;
                    }
                }
            }
            // The rounded corners.
            if (r > 0f)
            {
                foreach (Vector2 c in poly)
                {
                    if (RayCircle(origin, dir, c, r, out float ti) && ti < best)
                    {
                        best = ti;
                        bestNormal = Normalize(origin + dir * ti - c);
                    }
                }
            }
            if (best > maxDist || float.IsPositiveInfinity(best)) return false;
            t = best;
            normal = bestNormal;
            return true;
        }

        static bool RaySegment(Vector2 p, Vector2 d, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 e = b - a;
            float denom = Cross(d, e);
            if (Math.Abs(denom) <= Eps) return false;
            Vector2 ap = a - p;
            t = Cross(ap, e) / denom;
            float u = Cross(ap, d) / denom;
            return t >= 0f && u >= -Eps && u <= 1f + Eps;
        }

        static bool RayCircle(Vector2 p, Vector2 d, Vector2 c, float r, out float t)
        {
            t = 0f;
            Vector2 m = p - c;
            float b = Dot(m, d);
            float cc = Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Math.Max(0f, -b - MathF.Sqrt(disc));
            return true;
        }

        /// <summary>
        /// Sweep a box (its corners, centred on origin) along dir (unit): a ray against the shape
        /// grown by the box. The point is where the box meets the shape.
        /// </summary>
        internal static bool BoxCast(PhysicsShape2D s, Vector2[] box, Vector2 origin, Vector2 dir, float maxDist, out float t, out Vector2 normal, out Vector2 point)
        {
            List<Vector2> sum = new List<Vector2>(s.points.Length * box.Length);
            foreach (Vector2 p in s.points)
                foreach (Vector2 q in box)
                    sum.Add(p - (q - origin));
            PhysicsShape2D grown = new PhysicsShape2D(Hull(sum), s.radius);
            point = origin;
            if (!Raycast(grown, origin, dir, maxDist, out t, out normal)) return false;

            Vector2 shift = dir * t;
            Vector2[] moved = new Vector2[box.Length];
            for (int i = 0; i < box.Length; i++) moved[i] = box[i] + shift;
            float d = CoreDistance(moved, s.points, out Vector2 onBox, out Vector2 onShape);
            if (t <= 0f)
            {
                point = Contains(s.points, origin) ? origin : onShape;
                return true;
            }
            // The middle of the touching part: box corners on the shape and shape corners on the box.
            const float Touch = 1e-4f;
            float sumX = 0f, sumY = 0f;
            int count = 0;
            foreach (Vector2 q in moved)
            {
                Vector2 c = ClosestPoint(s.points, q);
                if (Length(c - q) <= d + Touch) { sumX += c.x; sumY += c.y; count++; }
            }
            foreach (Vector2 c in s.points)
            {
                if (Length(ClosestPoint(moved, c) - c) <= d + Touch) { sumX += c.x; sumY += c.y; count++; }
            }
            Vector2 core = count > 0 ? new Vector2(sumX / count, sumY / count) : onShape;
            point = core + normal * s.radius;
            return true;
        }
    }
}
