/*
 * Holds stateless math helpers: quaternion smoothing, a manual viewport projection, distance tests
 * and nearest-element searches over enumerables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MathUtility
{
    public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, ref Quaternion deriv, float time)
    {
        // With no elapsed time, SmoothDamp would divide by zero, so the input rotation is returned
        // unchanged.
        if(Time.deltaTime < Mathf.Epsilon) return rot;
        var dot = Quaternion.Dot(rot, target);
        // q and -q are the same rotation. Flipping the target into rot's hemisphere makes the
        // damping take the shorter path.
        float multi = dot > 0 ? 1f : -1f;
        target.x *= multi;
        target.y *= multi;
        target.z *= multi;
        target.w *= multi;
        // Each component is damped on its own, and the result is renormalized back to a unit
        // quaternion.
        var result = new Vector4(
            Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, time),
            Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, time),
            Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, time),
            Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, time)
        ).normalized;
        
        // Removing the part of the velocity that points along result keeps it tangent to the unit
        // sphere, so it does not build up against renormalization.
        var dotResult = Vector4.Project(
            new Vector4(deriv.x, deriv.y, deriv.z, deriv.w),
            result);
        deriv.x -= dotResult.x;
        deriv.y -= dotResult.y;
        deriv.z -= dotResult.z;
        deriv.w -= dotResult.w;
        
        return new Quaternion(result.x, result.y, result.z, result.w);
    }

    public static Vector3? CustomWorldToViewportPoint(Vector3 worldPoint, Transform cameraTransform, float fieldOfView, float aspectRatio)
    {
        // Convert the world point to camera space
        Vector3 cameraSpacePoint = cameraTransform.InverseTransformPoint(worldPoint);

        // If the point is behind the camera, return null
        if (cameraSpacePoint.z <= 0)
            return null;

        // Calculate the field of view components
        float vFov = Mathf.Tan(Mathf.Deg2Rad * fieldOfView * 0.5f);
        // Horizontal extent is derived from the vertical FOV times the aspect ratio.
        float hFov = vFov * aspectRatio;

        // Project the point
        float x = cameraSpacePoint.x / (cameraSpacePoint.z * hFov);
        // For a point at camera-space (1,0,2) with FOV 90 and aspect 1, vFov is 1, x is 0.5, and
        // viewportX becomes 0.75.
        float y = cameraSpacePoint.y / (cameraSpacePoint.z * vFov);

        // Convert to viewport space
        float viewportX = 0.5f + 0.5f * x;
        float viewportY = 0.5f + 0.5f * y;

        // Return the viewport position and depth
        return new Vector3(viewportX, viewportY, cameraSpacePoint.z);
    }
    
    /// <summary>
    /// Compares squared lengths to avoid a square root. It returns 1 when a and b are closer than
    /// distance, 0 when exactly that far, and -1 when farther.
    /// </summary>
    public static int FastDist(Vector3 a, Vector3 b, float distance)
    {
        return Math.Sign(distance * distance - (a - b).sqrMagnitude);
    }

    public static bool VectorApprox(Vector3 a, Vector3 b, float threshold = 0.001f)
    {
        return Mathf.Abs(a.x - b.x) < threshold && Mathf.Abs(a.y - b.y) < threshold && Mathf.Abs(a.z - b.z) < threshold;
    }
    
    public static Vector3 PointOnLine(Vector3 linePoint, Vector3 lineDirection, Vector3 point)
    {
        // The result is the true projection only when lineDirection is unit length. A longer
        // vector scales the offset along the line.
        var dot = Vector3.Dot(point - linePoint, lineDirection);
        return linePoint + (dot * lineDirection);
    }
    
    public static float DistanceOnSegment(Vector3 A, Vector3 B, Vector3 P)
    {
        Vector3 AB = B - A;
        // t is the projection of P onto AB clamped to the segment. For A=(0,0,0), B=(4,0,0),
        // P=(1,5,0), t is 0.25 and the result is 1.
        float t = Mathf.Clamp(Vector3.Dot(P - A, AB) / Vector3.Dot(AB, AB), 0f, 1f);
        return t * Vector3.Distance(A, B);
    }
    
    public static Vector3 Closest(this IEnumerable<Vector3> vectors, Vector3 position)
    {
        // An empty sequence returns positiveInfinity. With ties, the first element found is kept.
        Vector3 result = Vector3.positiveInfinity;
        float distance = float.PositiveInfinity;

        foreach (Vector3 v in vectors)
        {
            float d = (v - position).sqrMagnitude;
            if (d < distance)
            {
                result = v;
                distance = d;
            }
        }
        
        return result;
    }
    
    public static T Closest<T>(this IEnumerable<T> elements, T target, Func<T, Vector3> converter)
    {
        // An empty sequence returns default. If target is itself in elements, it is returned,
        // since its distance is zero.
        T result = default;
        Vector3 pos = converter(target);
        float distance = float.PositiveInfinity;
        
        foreach (T e in elements)
        {
            float d = (converter(e) - pos).sqrMagnitude;
            if (d < distance)
            {
                result = e;
                distance = d;
            }
        }
        
        return result;
    }
    
    public static T Closest<T>(this IEnumerable<T> elements, Vector3 target, Func<T, Vector3> converter)
    {
        T result = default;
        float distance = float.PositiveInfinity;
        
        foreach (T e in elements)
        {
            float d = (converter(e) - target).sqrMagnitude;
            if (d < distance)
            {
                result = e;
                distance = d;
            }
        }
        
        return result;
    }
}
