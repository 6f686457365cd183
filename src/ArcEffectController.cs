#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.VFX;
using Unity.Mathematics;

[RequireComponent(typeof(VisualEffect))]
[ExecuteAlways]
public class ArcEffectController : MonoBehaviour
{
    public Transform PositionA, PositionB;
    public Transform ControlA;
    public float ControlAAnimation;
    public Transform ControlB;
    public float ControlBAnimation;
    public float ControlAnimationSpeed;
    public float ControlAnimationDistance;

    private VisualEffect _effect;
    public VisualEffect Effect => Util.GetCache(this, ref _effect);
    public float Power { 
        get => Effect.GetFloat("Strength"); 
        set => Effect.SetFloat("Strength", value); 
    }
    public Vector2 Pulse { 
        get => Effect.GetVector2("SwirlPulse"); 
        set => Effect.SetVector2("SwirlPulse", value); 
    }

    private void Update()
    {
        Vector3 posA = PositionA.position;
        Vector3 posB = PositionB.position;

        Vector3 controlA = AnimatePoint(ControlA.position, ControlAAnimation, -4);
        Vector3 controlB = AnimatePoint(ControlB.position, ControlBAnimation, 4);

        Effect.SetVector3("PositionA", posA);
        Effect.SetVector3("PositionB", posB);
        Effect.SetVector3("ControlA", controlA);
        Effect.SetVector3("ControlB", controlB);

        Bounds bounds = new();
        bounds.SetMinMax(
            Vector3.Min(Vector3.Min(posA, posB), 
                Vector3.Min(controlA, controlB)),
            Vector3.Max(Vector3.Max(posA, posB), 
                Vector3.Max(controlA, controlB)));
        Effect.SetVector3("BoundsCenter", bounds.center);
        Effect.SetVector3("BoundsSize", bounds.size);
    }

    private Vector3 AnimatePoint(Vector3 point, float factor, float noiseOffset)
    {
        var offset = GetHashCode() % 1000;
        Vector3 normAB = (PositionA.position - PositionB.position).normalized;
        Vector3 controlDir = Vector3.Cross(normAB, Vector3.up).normalized;
        Quaternion controlRot = Quaternion.AngleAxis(noise.cnoise(new Vector2((Time.time + noiseOffset + offset) * ControlAnimationSpeed, 0)) * 180, normAB);
        float noiseT = noise.cellular(new Vector2(Time.time + offset, 0)).x;
        Vector3 posRand = Vector3.LerpUnclamped(PositionA.position, PositionB.position, noiseT);
        posRand += controlRot * controlDir * ControlAnimationDistance;
        return Vector3.Lerp(point, posRand, factor);
    }
}
