// Stand-in for UnityEngine (Unity engine): physics. Nothing is simulated; rays meet only the ground plane y = 0 (in every layer mask).
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public sealed class PhysicMaterial : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial sharedMaterial { get; set; }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
    }

    public sealed class BoxCollider : Collider
    {
    }

    public sealed class CapsuleCollider : Collider
    {
    }

    // Moving the body moves its transform at once, as a kinematic body would on the next step.
    public sealed class Rigidbody : Component
    {
        /// <summary>
        /// velocity, angularVelocity and useGravity are only stored here, because nothing moves the
        /// body as Unity's simulation would.
        /// </summary>
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float sleepThreshold { get; set; } = 0.005f;

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        /// <summary>
        /// The force and mode are ignored here, where Unity adds them to the body's motion.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// This is always null, because the ground plane has no collider, where a hit in Unity
        /// names the collider it struck.
        /// </summary>
        public Collider collider { get { return null; } }
    }

    public struct ContactPoint
    {
        public Vector3 normal { get; set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
    }

    public static class Physics
    {
        // A sphere of this radius moving from origin along direction: where its centre reaches height radius.
        private static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            float height = origin.y >= 0f ? origin.y - radius : origin.y + radius;
            if (dir.y == 0f || (origin.y >= 0f ? height < 0f || dir.y > 0f : height > 0f || dir.y < 0f))
            {
                return false;
            }
            float t = -height / dir.y;
            if (t > maxDistance)
            {
                return false;
            }
            Vector3 centre = origin + dir * t;
            hitInfo.point = new Vector3(centre.x, 0f, centre.z);
            hitInfo.normal = origin.y >= 0f ? Vector3.up : Vector3.down;
            hitInfo.distance = t;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            return Cast(origin, 0f, direction, out hitInfo, maxDistance);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            RaycastHit hit;
            return Cast(origin, 0f, direction, out hit, maxDistance);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            return Cast(origin, radius, direction, out hitInfo, maxDistance);
        }

        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            // This always reports no overlap, where Unity computes the separation of the two
            // colliders.
            return false;
        }
    }
}
