/*
 * Drives a first-person camera each frame from look input. It builds pitch into the camera's local
 * rotation and hands yaw to the movement controller through SetTargetYaw. It then layers a
 * speed-scaled head bob and a sideways lean on top of that rotation. While the movement controller
 * is disabled, it instead re-reads pitch and yaw from the current transforms, so look input
 * resumes from wherever the view was left.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerMovementController))]
public class CameraController : MonoBehaviour
{
    [Header("Components")]
    public InputProvider Provider;
    public Transform Camera;
    
    [Header("Camera parameters")]
    public float MouseSensitivity = 0.8f;
    public float CameraTopOffset = 0.25f; // Used to push the camera lower down as it gets closer to the top of the character

    [Header("View Bob")]
    public float BobSpeed;
    /// <summary>
    /// Starting at half pi gives cos 0 and |sin| 1, so the first bob offset is (0, BobStrength.y)
    /// before any movement advances it.
    /// </summary>
    private float timer = Mathf.PI / 2;
    public Vector2 BobStrength;
    
    [Header("Leaning")]
    public float MaxLeanAngle = 15;
    public float LeanDamping = 10;
    
    [ActionReference(nameof(Provider))] public string LookInputAction;

    private PlayerMovementController _controller;
    private float _pitch, _yaw, _leanDampVelocity, _leanAngle;

    public PlayerMovementController Controller => this.GetCache(ref _controller);

    private void Awake()
    {
        _yaw = transform.eulerAngles.y;
        // Pitch comes from the movement controller's camera, while rotation is written to the
        // Camera field; both are expected to be the same transform. The signed angle keeps a view
        // above the horizon inside the clamp below.
        _pitch = Mathf.DeltaAngle(0, Controller.Camera.transform.eulerAngles.x);
        Controller.SetTargetYaw(_yaw);
        
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void SetEnabled(bool value) => enabled = value;
    
    private void Update()
    {
        // The eye point sits CameraTopOffset below the top of the capsule. For example, a capsule
        // with center (0,1,0) and height 2 with offset 0.25 puts the camera at (0,1.75,0).
        Vector3 basePosition = Controller.Motor.Capsule.center + Vector3.up * (Controller.Motor.Capsule.height / 2 - CameraTopOffset);

        // Syncing the angles from the transforms here keeps the first enabled frame from snapping
        // back to stale stored values.
        if (!Controller.enabled)
        {
            _pitch = Mathf.DeltaAngle(0, Controller.Camera.transform.eulerAngles.x);
            _yaw = transform.eulerAngles.y;
            Controller.SetTargetYaw(_yaw);
            Camera.localPosition = basePosition;
            return;
        }
        
        Vector2 lookMove = Provider.GetAction(LookInputAction).ReadValue<Vector2>();
        // Upward mouse motion lowers the Euler X angle, which tilts the view up.
        _pitch += lookMove.y * -MouseSensitivity;
        _yaw += lookMove.x * MouseSensitivity;
        // The clamp stops just short of straight up or down.
        _pitch = Mathf.Clamp(_pitch, -89, 89);

        // This assignment replaces the whole local rotation. ApplyTilt must run after it because
        // it multiplies the lean onto this value.
        Camera.localRotation = Quaternion.Euler(Vector3.right * _pitch);
        
        ApplyBob(basePosition);
        ApplyTilt(Controller.Motor.BaseVelocity, Controller._sprintSpeed, MaxLeanAngle);

        Controller.SetTargetYaw(_yaw);
    }

    private void ApplyBob(Vector3 basePosition)
    {
        // The bob phase only advances while movement input is held, so it freezes in place rather
        // than resetting when input stops.
        if (Controller.Move.ReadValue<Vector2>().magnitude != 0)
        {
            timer += BobSpeed * Time.deltaTime;
            timer %= Mathf.PI*2;
        }
        
        Vector3 bob = new(
            Mathf.Cos(timer) * BobStrength.x, 
            Mathf.Abs(Mathf.Sin(timer) * BobStrength.y), 
            0
        );
        // Bob scales with actual speed relative to sprint speed, clamped to 0..1. Moving at half
        // sprint speed gives half the bob amplitude.
        Camera.localPosition = basePosition + bob * Mathf.Clamp01(Controller.Motor.Velocity.magnitude / Controller._sprintSpeed);
    }
    
    private void ApplyTilt(Vector3 velocity, float maxSpeed, float maxTilt)
    {
        // Converting to local space makes x the sideways speed relative to the body's facing.
        velocity = transform.InverseTransformVector(velocity);
        var normalized = Mathf.InverseLerp(0, maxSpeed, Mathf.Abs(velocity.x));
        // The lean target leans against the direction of sideways travel. For example, moving
        // right at sprint speed targets -MaxLeanAngle. LeanDamping is passed as SmoothDamp's
        // smooth time.
        _leanAngle = Mathf.SmoothDamp(_leanAngle, maxTilt * normalized * -Mathf.Sign(velocity.x), ref _leanDampVelocity, LeanDamping);
        Camera.localRotation *= Quaternion.AngleAxis(_leanAngle, Vector3.forward);
    }
}
