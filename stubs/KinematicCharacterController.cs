// Stand-in for the KinematicCharacterController asset: a capsule motor that calls its ICharacterController each physics step, moves, collides and finds ground.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KinematicCharacterController;

/// <summary>
/// Only IsStable exists here, while the library's report also carries inner and outer normals and
/// step and ledge fields that a controller can read or set.
/// </summary>
public struct HitStabilityReport { public bool IsStable; }

public struct CharacterGroundingReport
{
    /// <summary>
    /// The library's grounding report also has SnappingPrevented and inner and outer ground
    /// normals, while this one keeps only these fields.
    /// </summary>
    public bool FoundAnyGround, IsStableOnGround;
    public Vector3 GroundNormal, GroundPoint;
    public Collider GroundCollider;
}

public interface ICharacterController
{
    void UpdateRotation(ref Quaternion currentRotation, float deltaTime);
    void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime);
    void BeforeCharacterUpdate(float deltaTime);
    void PostGroundingUpdate(float deltaTime);
    void AfterCharacterUpdate(float deltaTime);
    bool IsColliderValidForCollisions(Collider coll);
    void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
    void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport);
    void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport);
    void OnDiscreteCollisionDetected(Collider hitCollider);
}

// Each FixedUpdate: BeforeCharacterUpdate, UpdateRotation, ground probe, PostGroundingUpdate, UpdateVelocity, the move
// (stopped and slid at colliders), AfterCharacterUpdate. No interpolation: the transient pose is the transform's.
[RequireComponent(typeof(CapsuleCollider))]
public class KinematicCharacterMotor : MonoBehaviour
{
    const float Skin = 0.001f, ProbeDistance = 0.1f, SnapDistance = 0.3f;
    [System.NonSerialized] public ICharacterController CharacterController;
    public float MaxStableSlopeAngle = 60f;
    CapsuleCollider _capsule;
    float _ungroundTime;
    [System.NonSerialized] readonly List<Collider> _hits = new();

    public CapsuleCollider Capsule => _capsule != null ? _capsule : _capsule = GetComponent<CapsuleCollider>();
    public Transform Transform => transform;
    public Vector3 TransientPosition => transform.position;
    public Quaternion TransientRotation => transform.rotation;
    public Vector3 BaseVelocity { get; set; }
    /// <summary>
    /// The library adds the velocity of an attached rigidbody, such as a moving platform, to
    /// BaseVelocity. This motor has no attachment, so Velocity is BaseVelocity alone.
    /// </summary>
    public Vector3 Velocity => BaseVelocity;
    public CharacterGroundingReport GroundingStatus { get; private set; }
    public CharacterGroundingReport LastGroundingStatus { get; private set; }

    // The capsule's center is (0, yOffset, 0) in the transform's space.
    public void SetCapsuleDimensions(float radius, float height, float yOffset)
    {
        Capsule.radius = radius;
        Capsule.height = Mathf.Max(height, radius * 2f);
        Capsule.center = new Vector3(0f, yOffset, 0f);
    }

    /// <summary>
    /// Both setters ignore bypassInterpolation, since the transform is the only pose.
    /// </summary>
    public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;
    public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true) => transform.SetPositionAndRotation(position, rotation);
    // No ground is found for this long.
    public void ForceUnground(float time = 0.1f) => _ungroundTime = time;

    public int CharacterCollisionsOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders)
    {
        int count = 0;
        foreach (var c in Solids())
            if (count < overlappedColliders.Length && Physics.ComputePenetration(Capsule, position, rotation, c, c.transform.position, c.transform.rotation, out _, out _))
                overlappedColliders[count++] = c;
        return count;
    }

    // Colliders the character collides with: not triggers, not its own, accepted by the controller.
    Collider[] Solids() => Physics.Colliders().Where(c => !c.isTrigger && c.GetComponentInParent<KinematicCharacterMotor>() != this
        && (CharacterController == null || CharacterController.IsColliderValidForCollisions(c))).ToArray();

    void FixedUpdate()
    {
        var cc = CharacterController;
        if (cc == null || cc is Object o && o == null) return;
        float dt = Time.deltaTime;
        cc.BeforeCharacterUpdate(dt);
        var rotation = transform.rotation;
        cc.UpdateRotation(ref rotation, dt);
        transform.rotation = rotation;
        LastGroundingStatus = GroundingStatus;
        ProbeGround(cc, dt);
        cc.PostGroundingUpdate(dt);
        var velocity = BaseVelocity;
        cc.UpdateVelocity(ref velocity, dt);
        BaseVelocity = velocity;
        Move(cc, dt);
        cc.AfterCharacterUpdate(dt);
    }

    // Lowers the capsule's bottom sphere onto the nearest point below it (exact for faces and edges).
    void ProbeGround(ICharacterController cc, float dt)
    {
        var ground = new CharacterGroundingReport();
        var up = transform.up;
        bool wasStable = LastGroundingStatus.IsStableOnGround;
        if (_ungroundTime > 0f) _ungroundTime -= dt;
        else if (wasStable || Vector3.Dot(BaseVelocity, up) <= 0.1f)
        {
            var shape = Shape.Of(Capsule, transform.position, transform.rotation);
            var bottom = Vector3.Dot(shape.A, up) < Vector3.Dot(shape.B, up) ? shape.A : shape.B;
            float r = shape.Radius;
            float best = wasStable ? SnapDistance : ProbeDistance;
            foreach (var c in Solids())
            {
                var p = c.ClosestPoint(bottom);
                var q = bottom - p;
                float y = Vector3.Dot(q, up), side = (q - up * y).sqrMagnitude;
                if (y <= 1e-4f || side >= r * r) continue;
                float drop = y - Mathf.Sqrt(r * r - side);
                if (drop > best) continue;
                best = drop;
                var normal = (q - up * drop).normalized;
                ground = new CharacterGroundingReport { FoundAnyGround = true, IsStableOnGround = Vector3.Angle(normal, up) <= MaxStableSlopeAngle, GroundNormal = normal, GroundPoint = p, GroundCollider = c };
            }
            if (ground.IsStableOnGround) transform.position -= up * (best - Skin);
        }
        GroundingStatus = ground;
        if (!ground.FoundAnyGround) return;
        var report = new HitStabilityReport { IsStable = ground.IsStableOnGround };
        cc.OnGroundHit(ground.GroundCollider, ground.GroundNormal, ground.GroundPoint, ref report);
    }

    // Moves in steps of at most half the radius; each step pushes the capsule out of what it overlaps.
    void Move(ICharacterController cc, float dt)
    {
        var velocity = BaseVelocity;
        var solids = Solids();
        // There is no step handling or ledge detection as in the library. An obstacle only stops
        // or slides the capsule by pushing it out of penetration, in at most 20 substeps.
        int steps = Mathf.Min(20, 1 + (int)(velocity.magnitude * dt / (Capsule.radius * 0.5f)));
        _hits.Clear();
        for (int i = 0; i < steps; i++)
        {
            transform.position += velocity * (dt / steps);
            for (int pass = 0; pass < 4; pass++)
            {
                bool any = false;
                foreach (var c in solids)
                {
                    if (!Physics.ComputePenetration(Capsule, transform.position, transform.rotation, c, c.transform.position, c.transform.rotation, out var n, out var d)) continue;
                    any = true;
                    transform.position += n * (d + Skin);
                    Hit(cc, c, n);
                    float into = Vector3.Dot(velocity, n);
                    if (into < 0f) velocity -= n * into;
                }
                if (!any) break;
            }
        }
        BaseVelocity = velocity;
    }

    // Once per collider and move: a stable hit lands the character (OnGroundHit); any other is OnMovementHit.
    void Hit(ICharacterController cc, Collider c, Vector3 normal)
    {
        if (_hits.Contains(c)) return;
        _hits.Add(c);
        var point = c.ClosestPoint(transform.TransformPoint(Capsule.center));
        var report = new HitStabilityReport { IsStable = Vector3.Angle(normal, transform.up) <= MaxStableSlopeAngle && _ungroundTime <= 0f };
        cc.ProcessHitStabilityReport(c, normal, point, transform.position, transform.rotation, ref report);
        if (!report.IsStable) cc.OnMovementHit(c, normal, point, ref report);
        else if (!GroundingStatus.FoundAnyGround)
        {
            GroundingStatus = new CharacterGroundingReport { FoundAnyGround = true, IsStableOnGround = true, GroundNormal = normal, GroundPoint = point, GroundCollider = c };
            cc.OnGroundHit(c, normal, point, ref report);
        }
    }
}
