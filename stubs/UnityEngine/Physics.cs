// Stand-in for Unity's physics: bodies and colliders keep their state; queries find nothing ("nothing hit").
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2 }
    public enum RigidbodyConstraints { None = 0, FreezePositionY = 4, FreezeRotationY = 32, FreezeAll = 126 }
    public enum RigidbodyInterpolation { Extrapolate = 2 }
    public enum CollisionDetectionMode { Continuous = 1 }
    public enum PhysicMaterialCombine { Multiply = 1, Minimum = 2, Maximum = 3 }
    public enum CollisionFlags { None = 0 }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public float dynamicFriction, staticFriction, bounciness;
        public PhysicMaterialCombine frictionCombine, bounceCombine;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic, detectCollisions = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        bool sleeping;
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode) { if (isKinematic) return; velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force / (mode == ForceMode.Impulse ? mass : 1f) : force * Time.fixedDeltaTime / (mode == ForceMode.Force ? mass : 1f); sleeping = false; }
        public void AddTorque(Vector3 torque, ForceMode mode) { if (!isKinematic) angularVelocity += torque * (mode == ForceMode.Force ? Time.fixedDeltaTime / mass : 1f); }
        public void AddExplosionForce(float force, Vector3 position, float radius) { AddExplosionForce(force, position, radius, 0f, ForceMode.Force); }
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwards) { AddExplosionForce(force, position, radius, upwards, ForceMode.Force); }
        public void AddExplosionForce(float force, Vector3 position, float radius, float upwards, ForceMode mode)
        {
            var d = transform.position - position + Vector3.up * upwards;
            float dist = d.magnitude;
            if (radius > 0f && dist > radius) return;
            AddForce(d.normalized * force * (radius > 0f ? 1f - dist / radius : 1f), mode);
        }
        public void Sleep() { sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { sleeping = false; }
        public bool IsSleeping() { return sleeping; }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public PhysicMaterial material;
        public Rigidbody attachedRigidbody { get { for (var t = transform; t != null; t = t.parent) { var r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; } }
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public Vector3 extents { get { return size * 0.5f; } set { size = value * 2f; } }
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); } }
    }
    public class SphereCollider : Collider
    {
        public Vector3 center; public float radius = 0.5f;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * radius * 2f); } }
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center; public float radius = 0.5f, height = 2f; public int direction = 1;
        public override Bounds bounds { get { var s = Vector3.one * radius * 2f; s[direction] = height; return new Bounds(transform.TransformPoint(center), s); } }
    }

    public class CharacterController : Collider
    {
        public Vector3 velocity;
        public CollisionFlags Move(Vector3 motion) { transform.position += motion; velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero; return CollisionFlags.None; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class ContactPoint { public Vector3 point, normal; }

    public class Collision
    {
        public Vector3 relativeVelocity;
        public Rigidbody rigidbody;
        public Collider collider;
        public ContactPoint[] contacts = new ContactPoint[0];
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public Vector3 moveDirection;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask) { hit = new RaycastHit(); return false; }
        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) { hit = new RaycastHit(); return false; }
        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask) { hit = new RaycastHit(); return false; }
        public static bool SphereCast(Ray ray, float radius, float distance, int layerMask) { return false; }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) { return new RaycastHit[0]; }
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }
        public static void IgnoreCollision(Collider a, Collider b) { }
    }

    // --- navigation: the agent keeps its destination and moves nowhere by itself ---

    public enum NavMeshPathStatus { PathComplete = 0, PathInvalid = 2 }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, HighQualityObstacleAvoidance = 4 }

    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
    }

    public struct NavMeshHit { public Vector3 position; public bool hit; }

    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask) { hit = new NavMeshHit { position = sourcePosition }; return false; }
        public static bool Raycast(Vector3 source, Vector3 target, out NavMeshHit hit, int passableMask) { hit = new NavMeshHit { position = target }; return false; }
        public static bool CalculatePath(Vector3 source, Vector3 target, int passableMask, NavMeshPath path) { path.corners = new[] { source, target }; path.status = NavMeshPathStatus.PathComplete; return true; }
    }

    public class NavMeshObstacle : Behaviour { public float radius = 0.5f, height = 2f; }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f, acceleration = 8f, radius = 0.5f, height = 2f;
        public bool updatePosition = true, updateRotation = true, autoRepath = true;
        public ObstacleAvoidanceType obstacleAvoidanceType;
        public Vector3 velocity;
        public Vector3 destination { get; set; }
        public NavMeshPath path { get; set; }
        public bool hasPath { get { return path != null && path.corners.Length > 0; } }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return path != null ? path.status : NavMeshPathStatus.PathInvalid; } }
        public bool SetDestination(Vector3 target) { destination = target; return true; }
        public void ResetPath() { path = null; }
        public void Stop() { }
        public void Move(Vector3 offset) { transform.position += offset; }
    }
}

namespace UnityEngine
{
    public struct JointLimits { public float min, max; }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public float breakForce = float.PositiveInfinity, breakTorque = float.PositiveInfinity;
    }
    public class FixedJoint : Joint { }
    public class SpringJoint : Joint { }
    public class CharacterJoint : Joint { }
    public class HingeJoint : Joint { public JointLimits limits; }
    public class ConstantForce : Behaviour { public Vector3 force; }
}
