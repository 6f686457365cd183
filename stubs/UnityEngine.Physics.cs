// Stand-in for Unity's physics module (PhysX): Rigidbody, box/sphere/capsule colliders, raycasts, penetration, triggers, joints.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStub;
using static UnityEngine.Mathf;
using static UnityEngine.Vector3;

namespace UnityEngine;

public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

// Integrates its velocities each physics step (no damping); a dynamic body is pushed out of other colliders, losing
// its velocity into them (no friction, bounce or contact torque).
public class Rigidbody : Component
{
    public float mass = 1f;
    public bool isKinematic, useGravity = true;
    [NonSerialized] public Vector3 linearVelocity, angularVelocity;
    [NonSerialized] Vector3 _dv, _dw;

    public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
    /// <summary>
    /// Reads and writes the transform directly, so a new position shows at once; in Unity, setting
    /// Rigidbody.position moves the body in the physics scene and the Transform follows only after
    /// the next physics step.
    /// </summary>
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

    // Forces apply at the next physics step; torque acts on a unit inertia tensor.
    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => _dv += Change(force, mode, mass);
    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
    {
        AddForce(force, mode);
        _dw += Change(Cross(position - this.position, force), mode, 1f);
    }

    static Vector3 Change(Vector3 f, ForceMode mode, float m) =>
        f * ((mode is ForceMode.Force or ForceMode.Acceleration ? Time.fixedDeltaTime : 1f) / (mode is ForceMode.Force or ForceMode.Impulse ? Max(m, 1e-7f) : 1f));

    internal void Integrate(float dt)
    {
        if (!isKinematic)
        {
            linearVelocity += _dv + (useGravity ? Physics.gravity * dt : zero);
            angularVelocity += _dw;
            transform.position += linearVelocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Rad2Deg, angularVelocity) * transform.rotation;
        }
        _dv = _dw = zero;
    }
}

public abstract class Collider : Component
{
    public bool enabled = true, isTrigger;
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    /// <summary>
    /// Built from the shape even when the collider is disabled or its GameObject inactive, whereas
    /// Unity gives an empty bounding box in those cases.
    /// </summary>
    public Bounds bounds => Shape.Of(this).Bounds;
    public Vector3 ClosestPoint(Vector3 position) => Shape.Of(this).Closest(position);
    internal bool Live => enabled && !Destroyed && gameObject.activeInHierarchy;
}

public class BoxCollider : Collider { public Vector3 center, size = one; }
public class SphereCollider : Collider { public Vector3 center; public float radius = 0.5f; }
public class CapsuleCollider : Collider { public Vector3 center; public float radius = 0.5f, height = 2f; public int direction = 1; }

public struct RaycastHit
{
    public Collider collider;
    public Vector3 point, normal;
    public float distance;
    public Rigidbody rigidbody => collider == null ? null : collider.attachedRigidbody;
    public Transform transform => rigidbody != null ? rigidbody.transform : collider == null ? null : collider.transform;
}

// World geometry: a box (center C, rotation R, half extents H) or a capsule (segment A-B, Radius; a sphere has A == B).
internal struct Shape
{
    public bool Box;
    public Vector3 C, H, A, B;
    public Quaternion R;
    public float Radius;

    public static Shape Of(Collider c) => Of(c, c.transform.position, c.transform.rotation);
    public static Shape Of(Collider c, Vector3 pos, Quaternion rot)
    {
        var s = AbsV(c.transform.lossyScale);
        Vector3 P(Vector3 local) => pos + rot * Vector3.Scale(s, local);
        switch (c)
        {
            case BoxCollider b: return new Shape { Box = true, C = P(b.center), R = rot, H = Vector3.Scale(s, AbsV(b.size)) * 0.5f };
            case SphereCollider sp: return new Shape { A = P(sp.center), B = P(sp.center), Radius = sp.radius * Max(s.x, Max(s.y, s.z)) };
            case CapsuleCollider cap:
                int d = Clamp(cap.direction, 0, 2);
                float r = cap.radius * Max(s[(d + 1) % 3], s[(d + 2) % 3]);
                var axis = zero;
                axis[d] = Max(0f, cap.height * 0.5f * s[d] - r);
                return new Shape { A = P(cap.center) - rot * axis, B = P(cap.center) + rot * axis, Radius = r };
        }
        return new Shape { Box = true, C = pos, R = rot };
    }

    static Vector3 AbsV(Vector3 v) => new(Abs(v.x), Abs(v.y), Abs(v.z));
    Vector3 Axis(int i) { var e = zero; e[i] = 1f; return R * e; }
    float Project(Vector3 n) => Abs(Dot(n, Axis(0))) * H.x + Abs(Dot(n, Axis(1))) * H.y + Abs(Dot(n, Axis(2))) * H.z;

    public Bounds Bounds => Box ? new Bounds(C, 2f * new Vector3(Project(right), Project(up), Project(forward)))
        : new Bounds((A + B) * 0.5f, AbsV(B - A) + one * (2f * Radius));

    public static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
    {
        var ab = b - a;
        float l = Dot(ab, ab);
        return l < 1e-12f ? a : a + ab * Clamp01(Dot(p - a, ab) / l);
    }

    // The closest point of the core: the box itself, or the capsule's segment.
    Vector3 Core(Vector3 p)
    {
        if (!Box) return OnSegment(A, B, p);
        var l = Quaternion.Inverse(R) * (p - C);
        return C + R * new Vector3(Clamp(l.x, -H.x, H.x), Clamp(l.y, -H.y, H.y), Clamp(l.z, -H.z, H.z));
    }

    public Vector3 Closest(Vector3 p)
    {
        Vector3 q = Core(p), d = p - q;
        float m = d.magnitude, r = Box ? 0f : Radius;
        return m <= r ? p : q + d * (r / m);
    }

    // Entry distance along the unit direction d; no hit when the origin is inside.
    public bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 n)
    {
        t = float.PositiveInfinity;
        n = default;
        if (Box)
        {
            Vector3 lo = Quaternion.Inverse(R) * (o - C), ld = Quaternion.Inverse(R) * d;
            float tmax = t;
            int axis = 0;
            t = float.NegativeInfinity;
            for (int i = 0; i < 3; i++)
            {
                // A zero ld[i] makes both bounds infinite, which still tests lo[i] against H[i].
                float t1 = (-H[i] - lo[i]) / ld[i], t2 = (H[i] - lo[i]) / ld[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > t) (t, axis) = (t1, i);
                tmax = Min(tmax, t2);
            }
            n = Axis(axis) * -Sign(ld[axis]);
            return t <= tmax && t >= 0f;
        }
        if ((o - OnSegment(A, B, o)).sqrMagnitude < Radius * Radius) return false;
        RaySphere(o, d, A, ref t);
        RaySphere(o, d, B, ref t);
        var ab = B - A;
        float len = ab.magnitude;
        if (len > 1e-6f)
        {
            // The cylinder's side, from the parts of o and d across its axis u.
            var u = ab / len;
            Vector3 oa = o - A, dp = d - u * Dot(d, u), op = oa - u * Dot(oa, u);
            float qa = Dot(dp, dp), qb = Dot(dp, op), h = qb * qb - qa * (Dot(op, op) - Radius * Radius);
            float tc = (-qb - Sqrt(Max(h, 0f))) / qa, s = Dot(oa + d * tc, u);
            if (qa > 1e-12f && h >= 0f && tc >= 0f && s >= 0f && s <= len && tc < t) t = tc;
        }
        if (float.IsInfinity(t)) return false;
        var p = o + d * t;
        n = (p - OnSegment(A, B, p)).normalized;
        return true;
    }

    void RaySphere(Vector3 o, Vector3 d, Vector3 c, ref float t)
    {
        float b = Dot(o - c, d), h = b * b - (o - c).sqrMagnitude + Radius * Radius, tt = -b - Sqrt(Max(h, 0f));
        if (h >= 0f && tt >= 0f && tt < t) t = tt;
    }

    // The direction and distance that move a out of b.
    public static bool Penetrate(Shape a, Shape b, out Vector3 dir, out float dist)
    {
        dir = default;
        dist = float.PositiveInfinity;
        if (!a.Bounds.Intersects(b.Bounds)) return false;
        if (a.Box && b.Box) return BoxBox(a, b, ref dir, ref dist);
        if (a.Box) { bool hit = Penetrate(b, a, out dir, out dist); dir = -dir; return hit; }
        // a is a capsule: the distance from its segment to b's core is convex, so a ternary search finds its least.
        float F(float t) { var p = Lerp(a.A, a.B, t); return (p - b.Core(p)).sqrMagnitude; }
        float lo = 0f, hi = 1f;
        for (int i = 0; i < 40; i++)
        {
            float m1 = lo + (hi - lo) * 0.382f, m2 = lo + (hi - lo) * 0.618f;
            if (F(m1) < F(m2)) hi = m2; else lo = m1;
        }
        Vector3 pa = Lerp(a.A, a.B, (lo + hi) * 0.5f), d = pa - b.Core(pa);
        float m = d.magnitude, reach = a.Radius + (b.Box ? 0f : b.Radius);
        if (m >= reach) return false;
        (dir, dist) = (m > 1e-5f ? d / m : up, reach - m);
        // The segment reaches inside the box: separate along the box axis with the least overlap.
        for (int i = 0; i < 3 && m <= 1e-5f && b.Box; i++)
        {
            var n = b.Axis(i);
            float c = Dot((a.A + a.B) * 0.5f - b.C, n), o = b.H[i] + Abs(Dot(a.B - a.A, n)) * 0.5f + a.Radius - Abs(c);
            if (i == 0 || o < dist) (dir, dist) = (c < 0f ? -n : n, o);
        }
        return true;
    }

    // Separating axes: the faces of both boxes, then the edge pairs (face axes win ties).
    static bool BoxBox(Shape a, Shape b, ref Vector3 dir, ref float dist)
    {
        for (int i = 0; i < 15; i++)
        {
            var n = i < 3 ? a.Axis(i) : i < 6 ? b.Axis(i - 3) : Cross(a.Axis((i - 6) / 3), b.Axis((i - 6) % 3));
            if (n.sqrMagnitude < 1e-6f) continue;
            n = n.normalized;
            float s = Dot(a.C - b.C, n), o = a.Project(n) + b.Project(n) - Abs(s);
            if (o <= 0f) return false;
            if (o < dist - (i < 6 ? 0f : 1e-4f)) { dist = o; dir = s < 0f ? -n : n; }
        }
        return true;
    }
}

public static class Physics
{
    public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;
    public static Vector3 gravity = new(0f, -9.81f, 0f);
    // False by default here (true in Unity): queries skip triggers unless asked to hit them.
    public static bool queriesHitTriggers;

    static HashSet<(Collider a, Collider b)> s_pairs = new();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
        Engine.PhysicsStep += Step;
        Engine.Resetting += () => { s_pairs = new(); gravity = new(0f, -9.81f, 0f); queriesHitTriggers = false; };
    }

    internal static Collider[] Colliders() => Engine.FindAll<Collider>().Where(c => c.Live).ToArray();

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var d = direction.normalized;
        var q = queryTriggerInteraction;
        bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
        hitInfo = default;
        // Each collider is tested where its Transform stands at the moment of the call; Unity,
        // with Physics.autoSyncTransforms off by default, sees Transform changes only after the
        // next simulation step or a call to Physics.SyncTransforms.
        foreach (var c in Colliders())
            if ((layerMask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || triggers) && d != zero
                && Shape.Of(c).Ray(origin, d, out var t, out var n) && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
                hitInfo = new RaycastHit { collider = c, point = origin + d * t, normal = n, distance = t };
        return hitInfo.collider != null;
    }

    public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance) =>
        Shape.Penetrate(Shape.Of(colliderA, positionA, rotationA), Shape.Of(colliderB, positionB, rotationB), out direction, out distance);

    /// <summary>
    /// Bodies are moved and pushed out one at a time, and only trigger messages are sent: no
    /// OnCollisionEnter, OnCollisionStay or OnCollisionExit reaches any object, unlike Unity.
    /// </summary>
    static void Step()
    {
        var all = Colliders();
        foreach (var body in Engine.FindAll<Rigidbody>().ToArray())
        {
            body.Integrate(Time.fixedDeltaTime);
            if (body.isKinematic) continue;
            foreach (var own in all.Where(c => !c.isTrigger && c.attachedRigidbody == body))
                foreach (var other in all)
                    if (!other.isTrigger && other.attachedRigidbody != body && Shape.Penetrate(Shape.Of(own), Shape.Of(other), out var n, out var d))
                    {
                        body.transform.position += n * d;
                        body.linearVelocity -= n * Min(0f, Dot(body.linearVelocity, n));
                    }
        }
        Triggers(all);
    }

    // To both objects (not to a parent Rigidbody's). Unity's rule that one side needs a Rigidbody is not applied.
    static void Triggers(Collider[] all)
    {
        var now = new HashSet<(Collider a, Collider b)>();
        for (int i = 0; i < all.Length; i++)
            for (int j = i + 1; j < all.Length; j++)
            {
                Collider a = all[i], b = all[j];
                if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Shape.Penetrate(Shape.Of(a), Shape.Of(b), out _, out _)
                    && (a.attachedRigidbody == null || a.attachedRigidbody != b.attachedRigidbody)) now.Add((a, b));
            }
        // Pairs keep their order, as colliders come in creation order.
        var before = s_pairs;
        s_pairs = now;
        foreach (var p in now) Send(p, before.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
        // Like Unity, no exit on disable or destroy.
        foreach (var p in before)
            if (p.a.Live && p.b.Live && !now.Contains(p)) Send(p, "OnTriggerExit");
    }

    static void Send((Collider a, Collider b) p, string message) { Engine.Send(p.a.gameObject, message, p.b); Engine.Send(p.b.gameObject, message, p.a); }
}

// Joint settings are only copied between joints (PhysicsUtility.Copy), never read.
public struct JointDrive { }
public struct SoftJointLimit { }
public struct SoftJointLimitSpring { }
public enum ConfigurableJointMotion { Locked, Limited, Free }
public enum JointProjectionMode { None, PositionAndRotation, PositionOnly }
public enum RotationDriveMode { XYAndZ, Slerp }
public class ArticulationBody : Behaviour { }

// Joints keep their settings (fields here, properties in Unity); no constraint is solved.
public class Joint : Component
{
    public Rigidbody connectedBody;
    public ArticulationBody connectedArticulationBody;
    public Vector3 anchor, connectedAnchor, axis = right;
    public bool autoConfigureConnectedAnchor = true, enableCollision, enablePreprocessing = true;
    public float breakForce = Infinity, breakTorque = Infinity, massScale = 1f, connectedMassScale = 1f;
}

public class ConfigurableJoint : Joint
{
    public Vector3 secondaryAxis = up, targetPosition, targetVelocity, targetAngularVelocity;
    public Quaternion targetRotation = Quaternion.identity;
    /// <summary>
    /// Every motion starts as Locked, the enum's first value, while a ConfigurableJoint added in
    /// Unity starts with all six motions Free.
    /// </summary>
    public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
    public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
    public SoftJointLimitSpring linearLimitSpring, angularXLimitSpring, angularYZLimitSpring;
    public JointDrive xDrive, yDrive, zDrive, angularXDrive, angularYZDrive, slerpDrive;
    public RotationDriveMode rotationDriveMode;
    public JointProjectionMode projectionMode;
    public float projectionDistance = 0.1f, projectionAngle = 180f;
    public bool configuredInWorldSpace, swapBodies;
}
