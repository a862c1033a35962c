// Stand-in for the Unity engine: 2D physics, plain queries over collider shapes and a plain step:
// gravity, contacts by bounds, joints, water. No rotation response, no restitution.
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

    /// <summary>A body: Physics2D.Simulate moves it by its velocity, with gravity when it is dynamic.</summary>
    public class Rigidbody2D : Component
    {
        Vector2 m_Velocity, m_Force, m_StepStart;
        float m_AngularVelocity, m_Torque;
        float m_Mass = 1f;
        float m_GravityScale = 1f;
        bool m_IsKinematic;
        bool m_Simulated = true, m_TurnedOn;
        RigidbodyConstraints2D m_Constraints = RigidbodyConstraints2D.None;
        RigidbodyInterpolation2D m_Interpolation = RigidbodyInterpolation2D.None;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool simulated { get { return m_Simulated; } set { m_TurnedOn |= value && !m_Simulated; m_Simulated = value; } }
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

        /// <summary>A force gathers until the step applies it; an impulse changes velocity by F/m at once.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic || m_Mass <= 0f) return;
            if (mode == ForceMode2D.Force) { m_Force += force; return; }
            m_Velocity = new Vector2(m_Velocity.x + force.x / m_Mass, m_Velocity.y + force.y / m_Mass);
            ApplyConstraints();
        }

        /// <summary>A torque gathers until the step applies it; an impulse changes angular velocity by T/I at once.</summary>
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic || freezeRotation) return;
            if (mode == ForceMode2D.Force) { m_Torque += torque; return; }
            float inertia = Inertia();
            if (inertia > 0f) m_AngularVelocity += torque / inertia * (180f / MathF.PI);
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
        /// or the disc of a CircleCollider2D, or the mass alone when there is neither.
        /// </summary>
        float Inertia()
        {
            CircleCollider2D circle = GetComponent<CircleCollider2D>();
            if (circle != null && circle.WorldRadius() > 0f) return m_Mass * circle.WorldRadius() * circle.WorldRadius() / 2f;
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

        /// <summary>How far the body has moved in this step, so far.</summary>
        internal Vector2 stepMove { get { return position - m_StepStart; } }

        /// <summary>Whether simulated was turned on before this step and after the body's last one.</summary>
        internal bool turnedOn { get; private set; }

        /// <summary>Simulated and not kinematic: moved by forces, gravity and contacts.</summary>
        internal bool isDynamic { get { return m_Simulated && !m_IsKinematic; } }

        /// <summary>
        /// One step: a dynamic body gains its gathered forces and gravity, then position by velocity
        /// and rotation by angular velocity.
        /// </summary>
        internal void Step(float dt)
        {
            m_StepStart = position;
            turnedOn = m_TurnedOn;
            m_TurnedOn = false;
            Vector2 force = m_Force;
            float torque = m_Torque;
            m_Force = Vector2.zero;
            m_Torque = 0f;
            AddForce(force * dt, ForceMode2D.Impulse);
            AddTorque(torque * dt, ForceMode2D.Impulse);
            if (!m_IsKinematic)
                m_Velocity = new Vector2(m_Velocity.x + Physics2D.gravity.x * m_GravityScale * dt, m_Velocity.y + Physics2D.gravity.y * m_GravityScale * dt);
            ApplyConstraints();
            Move(new Vector2(m_Velocity.x * dt, m_Velocity.y * dt), m_AngularVelocity * dt);
        }

        /// <summary>
        /// Moves the body's transform by delta and turns it by turn degrees. The simulated bodies
        /// under it keep their world pose: each body's pose is its own.
        /// </summary>
        internal void Move(Vector2 delta, float turn = 0f)
        {
            if (delta.x == 0f && delta.y == 0f && turn == 0f) return;
            List<(Transform t, Vector3 p, Quaternion r)> held = new List<(Transform, Vector3, Quaternion)>();
            foreach (Rigidbody2D child in GetComponentsInChildren<Rigidbody2D>())
                if (!ReferenceEquals(child, this) && child.m_Simulated)
                    held.Add((child.transform, child.transform.position, child.transform.rotation));
            Vector3 p = transform.position;
            transform.position = new Vector3(p.x + delta.x, p.y + delta.y, p.z);
            if (turn != 0f) rotation = rotation + turn;
            foreach ((Transform t, Vector3 pos, Quaternion rot) in held)
            {
                t.position = pos;
                t.rotation = rot;
            }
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

    /// <summary>A circle: a point grown by its radius. On the ground a spinning one rolls.</summary>
    public class CircleCollider2D : Collider2D
    {
        float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        /// <summary>The radius in the world, by the larger scale axis.</summary>
        internal float WorldRadius()
        {
            Vector3 s = transform.lossyScale;
            return Math.Abs(m_Radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }

        internal override PhysicsShape2D WorldShape()
        {
            return new PhysicsShape2D(new Vector2[] { transform.TransformPoint(offset) }, WorldRadius());
        }
    }

    /// <summary>
    /// An outline of points in the object's space. It collides and answers queries as the convex
    /// hull of its points, so a hollow in the outline is filled.
    /// </summary>
    public class PolygonCollider2D : Collider2D
    {
        Vector2[] m_Points = new Vector2[0];

        public Vector2[] points { get { return m_Points; } set { m_Points = value ?? new Vector2[0]; } }

        internal override PhysicsShape2D WorldShape()
        {
            List<Vector2> world = new List<Vector2>(m_Points.Length);
            foreach (Vector2 p in m_Points) world.Add(transform.TransformPoint(p + offset));
            if (world.Count == 0) world.Add(transform.position);
            return new PhysicsShape2D(PhysicsShape2D.Hull(world), 0f);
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

    /// <summary>
    /// A joint on a body. Each step an enabled HingeJoint2D or FixedJoint2D whose bodies are
    /// simulated pulls the two together (Physics2D.Simulate); a destroyed or disabled one lets go.
    /// Nothing breaks by force, and the other kinds hold their values.
    /// </summary>
    public class Joint2D : Behaviour
    {
        Rigidbody2D m_ConnectedBody;
        float m_BreakForce = float.PositiveInfinity;

        public Rigidbody2D connectedBody { get { return m_ConnectedBody; } set { m_ConnectedBody = value; } }
        public float breakForce { get { return m_BreakForce; } set { m_BreakForce = value; } }
    }

    /// <summary>
    /// Holds the anchor (in the body's space) onto the connected anchor (in the connected body's
    /// space, or the world's without one). With autoConfigureConnectedAnchor, the connected anchor
    /// is set where the anchor is when the joint first acts.
    /// </summary>
    public class AnchoredJoint2D : Joint2D
    {
        Vector2 m_Anchor;
        Vector2 m_ConnectedAnchor;
        bool m_AutoConfigureConnectedAnchor = true;
        [NonSerialized] internal bool configured;
        [NonSerialized] internal float relativeAngle;

        public Vector2 anchor { get { return m_Anchor; } set { m_Anchor = value; } }
        public Vector2 connectedAnchor { get { return m_ConnectedAnchor; } set { m_ConnectedAnchor = value; } }
        public bool autoConfigureConnectedAnchor { get { return m_AutoConfigureConnectedAnchor; } set { m_AutoConfigureConnectedAnchor = value; } }
    }

    /// <summary>The limits hold their values: the stand-in turns nothing by contact.</summary>
    public class HingeJoint2D : AnchoredJoint2D
    {
        bool m_UseLimits;
        JointAngleLimits2D m_Limits;

        public bool useLimits { get { return m_UseLimits; } set { m_UseLimits = value; } }
        public JointAngleLimits2D limits { get { return m_Limits; } set { m_Limits = value; } }
    }

    /// <summary>Also holds the angle between the two bodies; frequency and damping hold their values.</summary>
    public class FixedJoint2D : AnchoredJoint2D
    {
        float m_Frequency;
        float m_DampingRatio;

        public float frequency { get { return m_Frequency; } set { m_Frequency = value; } }
        public float dampingRatio { get { return m_DampingRatio; } set { m_DampingRatio = value; } }
    }

    public class SpringJoint2D : AnchoredJoint2D { }

    public class Effector2D : Behaviour { }

    /// <summary>
    /// Water, on a trigger: a dynamic body whose position is below the surface (surfaceLevel above
    /// the effector's position) is pushed up against gravity by density, and slowed by the drags.
    /// </summary>
    public class BuoyancyEffector2D : Effector2D
    {
        float m_SurfaceLevel;
        float m_Density = 1f;
        float m_LinearDrag = 1f;
        float m_AngularDrag = 1f;

        public float surfaceLevel { get { return m_SurfaceLevel; } set { m_SurfaceLevel = value; } }
        public float density { get { return m_Density; } set { m_Density = value; } }
        public float linearDrag { get { return m_LinearDrag; } set { m_LinearDrag = value; } }
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = value; } }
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

        /// <summary>The step's: a contact at a world point with the surface normal there.</summary>
        internal ContactPoint2D(Vector2 point, Vector2 normal)
        {
            m_Point = point;
            m_Normal = normal;
        }

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
    }

    /// <summary>What OnCollisionEnter2D/Stay2D/Exit2D receive; the step makes one for each side.</summary>
    public class Collision2D
    {
        readonly Collider2D m_Collider;
        readonly Collider2D m_OtherCollider;
        readonly Vector2 m_RelativeVelocity;
        readonly ContactPoint2D[] m_Contacts;

        /// <summary>
        /// The step's. collider is the incoming collider, otherCollider the one receiving the
        /// message; contacts are the contact points.
        /// </summary>
        internal Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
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
        /// <summary>The other body's velocity minus the receiver's: a landing body reads a positive y.</summary>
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

        /// <summary>What a dynamic body gains each second, times its gravityScale.</summary>
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /// <summary>The pairs told to ignore each other, and the trigger pairs overlapping at the last step.</summary>
        static readonly HashSet<ColliderPair> s_Ignored = new HashSet<ColliderPair>();
        static List<ColliderPair> s_Overlaps = new List<ColliderPair>();
        static HashSet<ColliderPair> s_Contacts = new HashSet<ColliderPair>();
        static readonly int[] s_IgnoredLayers = new int[32];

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

        /// <summary>The layer collision matrix, a project setting: whether two layers ignore each other.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { s_IgnoredLayers[layer1] |= 1 << layer2; s_IgnoredLayers[layer2] |= 1 << layer1; }
            else { s_IgnoredLayers[layer1] &= ~(1 << layer2); s_IgnoredLayers[layer2] &= ~(1 << layer1); }
        }

        internal static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (s_IgnoredLayers[layer1 & 31] & (1 << (layer2 & 31))) != 0;
        }

        // ---- the step ----

        /// <summary>Unity's friction when a collider has no material.</summary>
        const float Friction = 0.4f;

        /// <summary>
        /// One fixed step: simulated bodies move (dynamic ones with gravity), water pushes up what
        /// is in it, joints pull their bodies together, touching colliders are separated with
        /// their collision messages, trigger messages go out for the pairs whose bounds
        /// overlap, and particle systems that began emitting report what their particles hit.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D rb in Object.FindObjectsOfType<Rigidbody2D>())
                if (rb != null && rb.simulated)
                    rb.Step(dt);

            s_Ignored.RemoveWhere(p => p.a == null || p.b == null);
            Buoyancy(dt);
            // Joints and contacts are solved in turn a few times, so that a chain of bodies resting
            // on the ground ends up both joined and out of the ground.
            AnchoredJoint2D[] joints = Object.FindObjectsOfType<AnchoredJoint2D>();
            List<Contact> contacts = new List<Contact>();
            HashSet<ColliderPair> found = new HashSet<ColliderPair>();
            for (int i = 0; i < 4; i++)
            {
                foreach (AnchoredJoint2D j in joints)
                    if (j is HingeJoint2D || j is FixedJoint2D) Solve(j);
                Separate(contacts, found, false);
            }
            // Last, whatever the joints pulled into static or kinematic colliders is put out of them.
            Separate(contacts, found, true);
            SendCollisions(contacts, found);
            UpdateTriggers();
            foreach (ParticleSystem ps in Object.FindObjectsOfType<ParticleSystem>()) ps.ReportHit();
        }

        /// <summary>
        /// Pulls an enabled joint's anchor onto its connected anchor: the two bodies share the move
        /// by mass (a body that is not dynamic does not move) and then move together.
        /// </summary>
        static void Solve(AnchoredJoint2D j)
        {
            if (j == null || !j.enabled) return;
            Rigidbody2D a = j.GetComponent<Rigidbody2D>();
            Rigidbody2D b = j.connectedBody;
            if (a == null || !a.simulated) return;
            if ((object)b != null && (b == null || !b.simulated || !b.gameObject.activeInHierarchy)) return;
            if (!j.configured)
            {
                j.configured = true;
                if (j.autoConfigureConnectedAnchor)
                {
                    Vector3 at = a.transform.TransformPoint(j.anchor);
                    j.connectedAnchor = b != null ? (Vector2)b.transform.InverseTransformPoint(at) : (Vector2)at;
                }
                j.relativeAngle = a.rotation - (b != null ? b.rotation : 0f);
            }
            float wa = a.isDynamic && a.mass > 0f ? 1f / a.mass : 0f;
            float wb = b != null && b.isDynamic && b.mass > 0f ? 1f / b.mass : 0f;
            if (wa + wb <= 0f) return;
            Vector2 pa = a.transform.TransformPoint(j.anchor);
            Vector2 pb = b != null ? (Vector2)b.transform.TransformPoint(j.connectedAnchor) : j.connectedAnchor;
            Vector2 d = pb - pa;
            a.Move(d * (wa / (wa + wb)));
            if (b != null) b.Move(-d * (wb / (wa + wb)));
            Vector2 vb = b != null ? b.velocity : Vector2.zero;
            Vector2 v = wb == 0f ? vb : wa == 0f ? a.velocity : (a.velocity * a.mass + vb * b.mass) / (a.mass + b.mass);
            if (wa > 0f) a.velocity = v;
            if (wb > 0f) b.velocity = v;
            if (j is FixedJoint2D)
            {
                float angle = (b != null ? b.rotation : 0f) + j.relativeAngle;
                if (wa > 0f) { a.Move(Vector2.zero, Turn(a.rotation, angle)); a.angularVelocity = b != null ? b.angularVelocity : 0f; }
                else b.Move(Vector2.zero, Turn(b.rotation, a.rotation - j.relativeAngle));
            }
        }

        /// <summary>The shortest turn from one angle to another, in degrees.</summary>
        static float Turn(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Each water trigger pushes up and slows the dynamic bodies whose position is below its surface.</summary>
        static void Buoyancy(float dt)
        {
            foreach (BuoyancyEffector2D water in Object.FindObjectsOfType<BuoyancyEffector2D>())
            {
                Collider2D area = water.GetComponent<Collider2D>();
                if (!water.enabled || area == null || !area.isTrigger || !area.IsLive()) continue;
                float surface = water.transform.position.y + water.surfaceLevel;
                HashSet<Rigidbody2D> done = new HashSet<Rigidbody2D>();
                PhysicsShape2D shape = area.WorldShape();
                foreach (Collider2D c in LiveColliders())
                {
                    Rigidbody2D rb = c.attachedRigidbody;
                    if (c.isTrigger || rb == null || !rb.isDynamic || !done.Add(rb)) continue;
                    Vector2 at = rb.position;
                    if (at.y > surface || PhysicsShape2D.DistanceToPoint(shape, at) > 0f || !CanInteract(area, null, c, rb)) continue;
                    Vector2 lift = gravity * (-rb.gravityScale * water.density * dt);
                    float slow = Math.Max(0f, 1f - water.linearDrag * dt);
                    rb.velocity = (rb.velocity + lift) * slow;
                    rb.angularVelocity *= Math.Max(0f, 1f - water.angularDrag * dt);
                }
            }
        }

        /// <summary>A contact found this step, kept for its messages.</summary>
        struct Contact
        {
            public Collider2D a, b;
            public Vector2 relativeVelocity, point, normal;
        }

        /// <summary>
        /// Two solid colliders that may touch and whose bounds overlap are separated along the axis
        /// of least overlap: a dynamic body wholly out of what is not dynamic, two dynamic bodies by
        /// mass. The velocity into each other is removed (and the spin of what is not round), and
        /// friction (Unity's 0.4 with no material) slows their sliding by at most 0.4 of that. A
        /// spinning circle on the ground rolls instead: its speed along the ground is its angular
        /// velocity times its radius. A pair is kept the first time it is found in a step, with its
        /// velocities from before. A pair whose bounds overlapped along one axis only before this
        /// step's moves is separated along the other, the way they came together: out through the
        /// face it came in by, however deep. A body turned on inside another (limbs carried in while
        /// off), wholly within it along that axis, goes out by the face it would have come in by at
        /// the pair's speed from before.
        /// </summary>
        static void Separate(List<Contact> now, HashSet<ColliderPair> found, bool staticOnly)
        {
            List<Collider2D> live = LiveColliders().FindAll(c => !c.isTrigger);
            int n = live.Count;
            Gather(live, out Rigidbody2D[] bodies, out Vector2[] mins, out Vector2[] maxs);
            for (int i = 0; i < n; i++)
            {
                for (int j = i + 1; j < n; j++)
                {
                    bool dynA = bodies[i] != null && bodies[i].isDynamic, dynB = bodies[j] != null && bodies[j].isDynamic;
                    if (dynA == dynB && (staticOnly || !dynA)) continue;
                    float ox = Overlap(mins[i].x, maxs[i].x, mins[j].x, maxs[j].x);
                    float oy = Overlap(mins[i].y, maxs[i].y, mins[j].y, maxs[j].y);
                    if (ox < -ContactOffset || oy < -ContactOffset) continue;
                    if (!CanInteract(live[i], bodies[i], live[j], bodies[j])) continue;

                    // The normal points from a to b, as they stood before this step's moves.
                    Vector2 moved = Moved(bodies[i]) - Moved(bodies[j]);
                    Vector2 ca = (mins[i] + maxs[i]) * 0.5f - moved, cb = (mins[j] + maxs[j]) * 0.5f;
                    bool wasX = Overlap(mins[i].x - moved.x, maxs[i].x - moved.x, mins[j].x, maxs[j].x) > 0f;
                    bool wasY = Overlap(mins[i].y - moved.y, maxs[i].y - moved.y, mins[j].y, maxs[j].y) > 0f;
                    bool alongX = wasX != wasY ? wasY : ox < oy;
                    Vector2 normal = alongX ? new Vector2(cb.x >= ca.x ? 1f : -1f, 0f) : new Vector2(0f, cb.y >= ca.y ? 1f : -1f);
                    float depth = alongX ? ox : oy;
                    Vector2 va = Velocity(bodies[i]), vb = Velocity(bodies[j]);
                    // Turned on wholly inside along that axis: the face a meets first going back at
                    // its speed against b.
                    Vector2 run = Vector2.zero;
                    if (wasX && wasY && (bodies[i] != null && bodies[i].turnedOn || bodies[j] != null && bodies[j].turnedOn)
                        && FaceDepth(mins[i], maxs[i], mins[j], maxs[j], normal) > depth + ContactOffset)
                    {
                        Collider2D a = live[i], b = live[j];
                        int k = now.FindIndex(c => c.a == a && c.b == b);
                        run = k >= 0 ? -now[k].relativeVelocity : va - vb;
                    }
                    if (run != Vector2.zero)
                    {
                        Vector2 nx = new Vector2(run.x > 0f ? 1f : -1f, 0f), ny = new Vector2(0f, run.y > 0f ? 1f : -1f);
                        float tx = run.x == 0f ? float.MaxValue : FaceDepth(mins[i], maxs[i], mins[j], maxs[j], nx) / Math.Abs(run.x);
                        float ty = run.y == 0f ? float.MaxValue : FaceDepth(mins[i], maxs[i], mins[j], maxs[j], ny) / Math.Abs(run.y);
                        normal = tx < ty ? nx : ny;
                    }
                    // What came in goes back out through the face it came in by, however deep.
                    if (wasX != wasY || run != Vector2.zero) depth = FaceDepth(mins[i], maxs[i], mins[j], maxs[j], normal);
                    Vector2 point = new Vector2(
                        (Math.Max(mins[i].x, mins[j].x) + Math.Min(maxs[i].x, maxs[j].x)) * 0.5f,
                        (Math.Max(mins[i].y, mins[j].y) + Math.Min(maxs[i].y, maxs[j].y)) * 0.5f);
                    if (found.Add(new ColliderPair(live[i], live[j])))
                        now.Add(new Contact { a = live[i], b = live[j], relativeVelocity = vb - va, point = point, normal = normal });

                    float wa = dynA && bodies[i].mass > 0f ? 1f / bodies[i].mass : 0f;
                    float wb = dynB && bodies[j].mass > 0f ? 1f / bodies[j].mass : 0f;
                    if (wa + wb <= 0f) continue;
                    if (depth > 0f)
                    {
                        if (wa > 0f) bodies[i].Move(normal * (-depth * wa / (wa + wb)));
                        if (wb > 0f) bodies[j].Move(normal * (depth * wb / (wa + wb)));
                        Refresh(live, bodies, mins, maxs, bodies[i]);
                        Refresh(live, bodies, mins, maxs, bodies[j]);
                    }
                    float vn = Vector2.Dot(vb - va, normal);
                    if (vn >= 0f) continue;
                    float impulse = -vn / (wa + wb);
                    Vector2 tangent = new Vector2(-normal.y, normal.x);
                    float vt = Vector2.Dot(vb - va, tangent);
                    float roll = (normal.y > 0.7f ? Rolling(live[j], bodies[j]) : 0f) + (normal.y < -0.7f ? Rolling(live[i], bodies[i]) : 0f);
                    float ti = (roll - vt) / (wa + wb);
                    if (roll == 0f) ti = Math.Clamp(ti, -Friction * impulse, Friction * impulse);
                    Vector2 change = normal * impulse + tangent * ti;
                    if (wa > 0f) Hit(bodies[i], live[i], va - change * wa);
                    if (wb > 0f) Hit(bodies[j], live[j], vb + change * wb);
                }
            }

        }

        /// <summary>The collision messages: Enter on a pair's first step of contact, Stay while it lasts, Exit after.</summary>
        static void SendCollisions(List<Contact> now, HashSet<ColliderPair> found)
        {
            HashSet<ColliderPair> before = s_Contacts;
            s_Contacts = found;
            foreach (Contact c in now)
            {
                string message = before.Contains(new ColliderPair(c.a, c.b)) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
                SendCollision(c.a, c.b, c.relativeVelocity, c.point, -c.normal, message);
                SendCollision(c.b, c.a, -c.relativeVelocity, c.point, c.normal, message);
            }
            foreach (ColliderPair p in before)
            {
                if (s_Contacts.Contains(p) || p.a == null || p.b == null) continue;
                SendCollision(p.a, p.b, Velocity(p.b.attachedRigidbody) - Velocity(p.a.attachedRigidbody), p.a.transform.position, Vector2.zero, "OnCollisionExit2D");
                SendCollision(p.b, p.a, Velocity(p.a.attachedRigidbody) - Velocity(p.b.attachedRigidbody), p.b.transform.position, Vector2.zero, "OnCollisionExit2D");
            }
        }

        /// <summary>A body's velocity after a hit; what is not round stops turning, as nothing turns it back.</summary>
        static void Hit(Rigidbody2D rb, Collider2D c, Vector2 velocity)
        {
            rb.velocity = velocity;
            if (!(c is CircleCollider2D)) rb.angularVelocity = 0f;
        }

        static Vector2 Velocity(Rigidbody2D rb) { return rb != null && rb.simulated ? rb.velocity : Vector2.zero; }

        static Vector2 Moved(Rigidbody2D rb) { return rb != null && rb.simulated ? rb.stepMove : Vector2.zero; }

        static float Overlap(float minA, float maxA, float minB, float maxB) { return Math.Min(maxA, maxB) - Math.Max(minA, minB); }

        /// <summary>How far a goes back against the normal (from a to b) to leave b by the face of b it meets.</summary>
        static float FaceDepth(Vector2 minA, Vector2 maxA, Vector2 minB, Vector2 maxB, Vector2 normal)
        {
            return normal.x > 0f ? maxA.x - minB.x : normal.x < 0f ? maxB.x - minA.x : normal.y > 0f ? maxA.y - minB.y : maxB.y - minA.y;
        }

        /// <summary>
        /// How fast a spinning circle rolls along the ground below it, taken along the tangent
        /// (-n.y, n.x) of the normal n from the ground to it: a counter-clockwise spin rolls that way.
        /// </summary>
        static float Rolling(Collider2D c, Rigidbody2D rb)
        {
            if (!(c is CircleCollider2D circle) || rb == null || !rb.isDynamic) return 0f;
            return rb.angularVelocity * (MathF.PI / 180f) * circle.WorldRadius();
        }

        /// <summary>The bounds of every collider on a body that moved.</summary>
        static void Refresh(List<Collider2D> live, Rigidbody2D[] bodies, Vector2[] mins, Vector2[] maxs, Rigidbody2D moved)
        {
            if (moved == null || !moved.isDynamic) return;
            for (int k = 0; k < live.Count; k++)
                if (ReferenceEquals(bodies[k], moved))
                    PhysicsShape2D.Bounds(live[k].WorldShape(), out mins[k], out maxs[k]);
        }

        /// <summary>A Collision2D to self's object and its body's object, as the trigger messages go.</summary>
        static void SendCollision(Collider2D self, Collider2D other, Vector2 relativeVelocity, Vector2 point, Vector2 normal, string message)
        {
            if (self == null || other == null) return;
            Collision2D c = new Collision2D(other, self, relativeVelocity, new ContactPoint2D(point, normal));
            GameObject go = self.gameObject;
            Rigidbody2D body = self.attachedRigidbody;
            go.SendMessage(message, c, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != null && !ReferenceEquals(body.gameObject, go) && self != null && other != null)
                body.gameObject.SendMessage(message, c, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Each collider's body and the bounds of its shape.</summary>
        static void Gather(List<Collider2D> live, out Rigidbody2D[] bodies, out Vector2[] mins, out Vector2[] maxs)
        {
            int n = live.Count;
            bodies = new Rigidbody2D[n];
            mins = new Vector2[n];
            maxs = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                PhysicsShape2D.Bounds(live[i].WorldShape(), out mins[i], out maxs[i]);
            }
        }

        static void UpdateTriggers()
        {
            List<Collider2D> live = LiveColliders();
            int n = live.Count;
            Gather(live, out Rigidbody2D[] bodies, out Vector2[] mins, out Vector2[] maxs);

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
        /// Two colliders touch only if they are not on one body, their layers may collide, they are
        /// not told to ignore each other, and one of them is on a dynamic (simulated,
        /// non-kinematic) body.
        /// </summary>
        internal static bool CanInteract(Collider2D a, Rigidbody2D bodyA, Collider2D b, Rigidbody2D bodyB)
        {
            if (bodyA != null && ReferenceEquals(bodyA, bodyB)) return false;
            if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) return false;
            bool dynamicA = bodyA != null && bodyA.isDynamic;
            bool dynamicB = bodyB != null && bodyB.isDynamic;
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
