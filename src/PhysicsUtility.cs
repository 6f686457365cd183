/*
 * Holds collider helpers: overlap and point-containment tests, a component lookup that falls back
 * to the attached rigidbody, and a field-by-field ConfigurableJoint copy.
 */
using UnityEngine;

public static class PhysicsUtility
{
    public static bool CheckOverlap(Collider colliderA, Collider colliderB)
    {
        Transform transformA = colliderA.transform;
        Transform transformB = colliderB.transform;
        // Both colliders are tested at their transforms' current pose. The penetration direction
        // and depth are discarded.
        return Physics.ComputePenetration(colliderA, transformA.position, transformA.rotation, colliderB, transformB.position, transformB.rotation, out _, out _);
    }
    
    public static bool Contains(this Collider c, Vector3 point)
    {
        // Working in the collider's local space makes its center and size directly comparable,
        // including the transform's scale.
        point = c.transform.InverseTransformPoint(point);
        if(c is BoxCollider box) return BoxContains(box, point);
        if(c is SphereCollider sphere) return SphereContains(sphere, point);
        if(c is CapsuleCollider capsule) return CapsuleContains(capsule, point);
        // Collider types other than box, sphere and capsule always report false.
        return false;
    }

    private static bool BoxContains(BoxCollider c, Vector3 p)
    {
        p -= c.center;
        // Points exactly on a face count as inside, whereas the sphere and capsule tests exclude
        // their surfaces.
        return Mathf.Abs(p.x) <= c.size.x * 0.5 && Mathf.Abs(p.y) <= c.size.y * 0.5 && Mathf.Abs(p.z) <= c.size.z * 0.5;
    }
     
    private static bool SphereContains(SphereCollider c, Vector3 p)
    {
        p -= c.center;
        return p.sqrMagnitude < (c.radius * c.radius);
    }
    
    private static bool CapsuleContains(CapsuleCollider c, Vector3 p)
    {
        p -= c.center;

        // dist is the half-length of the capsule's straight middle section. Height 2 with radius
        // 0.5 gives 0.5, and a capsule no taller than its diameter gives 0.
        float dist = Mathf.Max(0f, c.height - c.radius * 2) * 0.5f;
        switch (c.direction) {
            case 0:
                // Subtracting the clamped coordinate leaves the offset from the nearest point on
                // the core segment, so the capsule test becomes a sphere test. Direction 0, 1 and
                // 2 are the X, Y and Z axes.
                p.x -= Mathf.Clamp(p.x, -dist, dist); 
                break;
            case 1:
                p.y -= Mathf.Clamp(p.y, -dist, dist); 
                break;
            case 2:
                p.z -= Mathf.Clamp(p.z, -dist, dist);
                break;
        }
        return p.sqrMagnitude < (c.radius * c.radius);
    }

    public static bool PhysicsTryGetComponent<T>(this Collider collider, out T value)
    {
        if (collider.TryGetComponent(out value)) return true;
        // This covers child colliders whose component sits on the rigidbody's object.
        if (collider.attachedRigidbody != null && collider.attachedRigidbody.TryGetComponent(out value)) return true;
        return false;
    }

    public static void Copy(this ConfigurableJoint dst, ConfigurableJoint src)
    {
        // Drive, limit, motion, connection and target settings are all copied, including
        // connectedBody and hideFlags, so dst takes on src's joint setup.
        dst.anchor = src.anchor;
        dst.angularXDrive = src.angularXDrive;
        dst.angularXLimitSpring = src.angularXLimitSpring;
        dst.angularXMotion = src.angularXMotion;
        dst.angularYLimit = src.angularYLimit;
        dst.angularYMotion = src.angularYMotion;
        dst.angularYZDrive = src.angularYZDrive;
        dst.angularYZLimitSpring = src.angularYZLimitSpring;
        dst.angularZLimit = src.angularZLimit;
        dst.angularZMotion = src.angularZMotion;
        dst.autoConfigureConnectedAnchor = src.autoConfigureConnectedAnchor;
        dst.axis = src.axis;
        dst.breakForce = src.breakForce;
        dst.breakTorque = src.breakTorque;
        dst.configuredInWorldSpace = src.configuredInWorldSpace;
        dst.connectedAnchor = src.connectedAnchor;
        dst.connectedArticulationBody = src.connectedArticulationBody;
        dst.connectedBody = src.connectedBody;
        dst.connectedMassScale = src.connectedMassScale;
        dst.enableCollision = src.enableCollision;
        dst.enablePreprocessing = src.enablePreprocessing;
        dst.hideFlags = src.hideFlags;
        dst.highAngularXLimit = src.highAngularXLimit;
        dst.linearLimit = src.linearLimit;
        dst.linearLimitSpring = src.linearLimitSpring;
        dst.lowAngularXLimit = src.lowAngularXLimit;
        dst.massScale = src.massScale;
        dst.projectionAngle = src.projectionAngle;
        dst.projectionDistance = src.projectionDistance;
        dst.projectionMode = src.projectionMode;
        dst.rotationDriveMode = src.rotationDriveMode;
        dst.secondaryAxis = src.secondaryAxis;
        dst.slerpDrive = src.slerpDrive;
        dst.swapBodies = src.swapBodies;
        dst.targetAngularVelocity = src.targetAngularVelocity;
        dst.targetPosition = src.targetPosition;
        dst.targetRotation = src.targetRotation;
        dst.targetVelocity = src.targetVelocity;
        dst.xDrive = src.xDrive;
        dst.xMotion = src.xMotion;
        dst.yDrive = src.yDrive;
        dst.yMotion = src.yMotion;
        dst.zDrive = src.zDrive;
        dst.zMotion = src.zMotion;
    }
}
