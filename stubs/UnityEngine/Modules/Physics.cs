// Engine stand-in: physics with an empty world on flat ground; casts hit nothing, character controllers walk it, bodies keep what is set.
namespace UnityEngine
{
    /// <summary>Whether casts hit trigger colliders.</summary>
    public enum QueryTriggerInteraction
    {
        Ignore = 1
    }

    /// <summary>How a force is applied to a body.</summary>
    public enum ForceMode
    {
        Impulse = 1
    }

    /// <summary>Which sides of a character controller touched something in a move.</summary>
    [System.Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1
    }

    /// <summary>What a cast hit.</summary>
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point
        {
            get { return m_Point; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
        }

        public float distance
        {
            get { return m_Distance; }
        }

        public Collider collider
        {
            get { return m_Collider; }
        }
    }

    /// <summary>The physics scene: it holds no geometry, so every cast misses.</summary>
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    /// <summary>A physics surface's material.</summary>
    public class PhysicMaterial : Object
    {
    }

    /// <summary>A collision shape.</summary>
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial sharedMaterial { get; set; }

        /// <summary>World box of the shape; the stand-in's shapes are points at the transform.</summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    /// <summary>A capsule moved by Move over flat open ground; in the empty world it never touches anything else.</summary>
    public class CharacterController : Collider
    {
        private Vector3 m_Velocity;
        private bool m_Grounded;

        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float skinWidth { get; set; } = 0.08f;
        public float slopeLimit { get; set; } = 45f;

        /// <summary>True if the last move touched ground: the capsule stands on the ground once moved.</summary>
        public bool isGrounded
        {
            get { return m_Grounded; }
        }

        /// <summary>Speed of the last move: what it moved over the frame's time.</summary>
        public Vector3 velocity
        {
            get { return m_Velocity; }
        }

        /// <summary>Moves the capsule: the horizontal part of the motion moves it, the ground keeps its height.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 step = new Vector3(motion.x, 0f, motion.z);
            transform.position += step;
            m_Grounded = true;
            m_Velocity = Time.deltaTime > 0f ? step / Time.deltaTime : Vector3.zero;
            return CollisionFlags.None;
        }
    }

    /// <summary>A contact between two bodies.</summary>
    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
    }

    /// <summary>A physics body: forces are not simulated.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
        }

        public void AddRelativeTorque(Vector3 torque)
        {
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
        }

        public bool IsSleeping()
        {
            return false;
        }
    }

    /// <summary>A physics joint.</summary>
    public class Joint : Component
    {
    }
}
