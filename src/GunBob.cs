/*
 * Keeps a gun transform following a target transform, adding a bob to its position and smoothing
 * its rotation toward the target's. Outside play mode it snaps the gun to the target and stops
 * there. While playing, it does nothing if the movement controller is disabled. The bob's strength
 * grows with the character's speed relative to its sprint speed.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(PlayerMovementController))]
[ExecuteAlways]
public class GunBob : MonoBehaviour
{
    private PlayerMovementController _controller;
    public PlayerMovementController Controller => Util.GetCache(this, ref _controller);
    
    [Header("Components")]
    public Transform Gun;
    public Transform TargetGunPosition;

    [Header("Gun Bob")]
    public float IdleBobSpeed;
    public float IdleBobStrength;
    public float BobSpeed;
    public Vector2 BobStrength;

    /// <summary>
    /// Starting at π/2 puts cosine at 0 and |sine| at 1, so the first bob frame has full height and
    /// no sideways offset.
    /// </summary>
    private float _timer = Mathf.PI / 2;

    [Header("Turning")]
    public float TurnDamping = 10f;

    private Quaternion _rotDeriv;
    private Quaternion _targetRotation;

    private void Awake()
    {
        _targetRotation = Gun.rotation;
    }

    private void Update()
    {
        if (!Application.isPlaying)
        {
            Gun.localPosition = TargetGunPosition.localPosition;
            Gun.rotation = TargetGunPosition.rotation;
            return;
        }

        if (!Controller.enabled)
        {
            return;
        }

        ApplyBob(TargetGunPosition.localPosition);
        DampRotation(TargetGunPosition.rotation);
    }

    private void ApplyBob(Vector3 basePosition)
    {
        if (Controller.Move.ReadValue<Vector2>().magnitude != 0)
        {
            _timer += BobSpeed * Time.deltaTime;
        }
        else
        {
            _timer += IdleBobSpeed * Time.deltaTime;
        }

        // Wrapping keeps the timer small. Because sine is taken absolute, the vertical bob peaks
        // twice per cycle while the sideways sway runs once.
        _timer %= 2f * Mathf.PI;
        var bob = new Vector3(Mathf.Cos(_timer) * BobStrength.x, Mathf.Abs(Mathf.Sin(_timer) * BobStrength.y), 0);

        // Example: speed 3.25 with sprint speed 6.5 and IdleBobStrength 0.1 gives a factor of 0.6;
        // the result is clamped to at most 1.
        Gun.localPosition = basePosition + bob * Mathf.Clamp01(Controller.Motor.Velocity.magnitude / Controller._sprintSpeed + IdleBobStrength);
    }

    private void DampRotation(Quaternion targetRotation)
    {
        _targetRotation = MathUtility.SmoothDamp(_targetRotation, targetRotation, ref _rotDeriv, TurnDamping);
        Gun.rotation = _targetRotation;
    }
}
