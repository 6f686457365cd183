/*
 * Acts as the kinematic motor's character controller. BeforeCharacterUpdate resizes the capsule
 * for crouching, UpdateRotation applies the yaw given to SetTargetYaw, and UpdateVelocity either
 * runs input-driven movement or hands control to an active grabbable. On the ground it applies
 * friction unless jumping, accelerates toward the input and projects onto the ground normal. In
 * the air it chooses an acceleration or deceleration coefficient, steers with forward input and
 * adds gravity. Movement hits can attach a grabbable, and ground hits push rigidbody platforms.
 */
using System.Runtime.CompilerServices;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerMovementController : MonoBehaviour, ICharacterController
{
    [Header("Components")]
    public Transform Camera;
    public KinematicCharacterMotor Motor;
    public InputProvider Provider;

    [Header("Physics parameters")]
    public float _groundAccelerationCoeff = 500;
    public float _airAccelCoeff = 1f;
    public float _airDecelCoeff = 1.5f;
    public float _friction = 15;
    public float _frictionSpeedThreshold = .5f;
    public float _gravityAmount = 24f;

    [Header("Movement parameters")]
    public float _walkSpeed = 4.5f;
    public float _sprintSpeed = 6.5f;
    public float _jumpStrength = 8;
    public float StandingYOffset = 0.0f;
    public float CrouchSpeedMultiplier = 0.5f;

    [Header("Crouch parameters")]
    public bool IsCrouchToggle = true;
    public float StandingHeight = 2f;
    public float CrouchHeight = 1f;
    public float CrouchYOffset = 1f;
    public float CrouchTransitionDamp = .25f;

    [Header("Ladder parameters")]
    public float LadderClimbSpeed = 2f;

    [Header("Input controls")]
    [ActionReference(nameof(Provider))] public string MoveInputAction;

    [ActionReference(nameof(Provider))] public string JumpInputAction;
    
    [ActionReference(nameof(Provider))] public string SprintInputAction;

    [ActionReference(nameof(Provider))] public string CrouchInputAction;
    public InputActionReference Reference;

    private float _targetYaw = 0;
    private float _heightDamp;
    private float _yDamp;

    private IMovementGrabbable _activeGrabbable;
    private bool _wantsCrouch;

    public bool OnGrabbable => _activeGrabbable != null;
    /// <summary>
    /// True once the height is nearer CrouchHeight than StandingHeight. With heights 2 and 1, a
    /// mid-transition height of 1.4 already counts as crouched, which lowers the speed in
    /// Accelerate.
    /// </summary>
    public bool IsCrouched => Mathf.Abs(Motor.Capsule.height - StandingHeight) > Mathf.Abs(Motor.Capsule.height - CrouchHeight);
    public InputAction Move => Provider.GetAction(MoveInputAction);
    public InputAction Jump => Provider.GetAction(JumpInputAction);
    public InputAction Sprint => Provider.GetAction(SprintInputAction);
    public InputAction Crouch => Provider.GetAction(CrouchInputAction);

    private void OnEnable()
    {
        // Registers this object with the motor so the motor's update calls reach the callbacks
        // below.
        Motor.CharacterController = this;
        Crouch.performed += SetCrouch;
    }

    private void OnDisable()
    {
        // Unsubscribing here stops a later OnEnable from adding a second handler.
        Crouch.performed -= SetCrouch;
    }

    private void SetCrouch(InputAction.CallbackContext ctx)
    {
        // In hold mode UpdateCrouchState reads the button every update, so a performed event
        // changes nothing.
        if (IsCrouchToggle)
        {
            _wantsCrouch = !_wantsCrouch;
        }
    }

    public void SetEnabled(bool enabled)
    {
        Motor.enabled = enabled;
        // Disables the motor together with this component; GunBob stops updating while this is
        // disabled.
        this.enabled = enabled;
    }

    public void SetTargetYaw(float yaw)
    {
        _targetYaw = yaw;
    }

    public void WarpFromTo(Transform trsA, Transform trsB)
    {
        // The character's offset from trsA is reapplied relative to trsB. With a null trsA, the
        // character lands at trsB's origin.
        Vector3 localPos = trsA != null ? trsA.InverseTransformPoint(Motor.TransientPosition) : Vector3.zero;
        Vector3 newPos = trsB.TransformPoint(localPos);
        Motor.SetPosition(newPos);
    }

    private void UpdateMovement(ref Vector3 currentVelocity, float deltaTime)
    {
        var vec = Move.ReadValue<Vector2>();
        Vector3 inputVec = new Vector3(vec.x, 0, vec.y);
        var accelDir = TransformDirectionHorizontal(inputVec);

        var groundingStatus = Motor.GroundingStatus;
        if (groundingStatus.IsStableOnGround)
        {
            var jump = Jump.IsPressed();
            // Friction is skipped on the jump frame, so a jump keeps its horizontal speed.
            if (!jump) ApplyFriction(ref currentVelocity, deltaTime);

            Accelerate(ref currentVelocity, accelDir, _groundAccelerationCoeff, deltaTime);

            // Project velocity for climbing
            currentVelocity = Vector3.ProjectOnPlane(currentVelocity, groundingStatus.GroundNormal);

            if (jump)
            {
                // Vertical speed is set after the ground projection, so the projection cannot
                // cancel it. ForceUnground stops the motor from snapping back to the ground for
                // 0.1 s.
                currentVelocity.y = _jumpStrength;
                Motor.ForceUnground(0.1f);
            }

            // Returning here means gravity is added only while airborne.
            return;
        }

        // Input along the current velocity uses the air acceleration coefficient, and input
        // against it uses the deceleration coefficient.
        var accelCoeff = Vector3.Dot(currentVelocity, accelDir) > 0 ? _airAccelCoeff : _airDecelCoeff;
        Accelerate(ref currentVelocity, accelDir, accelCoeff, deltaTime);

        // Steering runs only with forward or back input; pure strafing just accelerates.
        if (Mathf.Abs(inputVec.z) > 0.0001)
        {
            ApplyAirControl(ref currentVelocity, accelDir);
        }

        // Apply gravity
        currentVelocity -= Motor.Transform.up * (_gravityAmount * deltaTime);
    }

    // This also handles acceleration. However, horizontal and vertical velocities are segregated,
    // so surfing and bunnyhopping are not possible.
    private void Accelerate(ref Vector3 playerVelocity, Vector3 accelDir, float accelCoeff, float dt)
    {
        accelDir = Vector3.ClampMagnitude(accelDir, 1f);

        // The player's speed already along the input direction.
        var projVel = Vector3.Dot(playerVelocity, accelDir); // Vector projection of current velocity onto accelDir.

        float walkSpeed = Sprint.IsPressed() ? _sprintSpeed : _walkSpeed;
        walkSpeed *= IsCrouched ? CrouchSpeedMultiplier : 1;
        // Example: walk speed 4.5 and projVel 3 give accelVel 1.5. With coefficient 500 and dt
        // 0.02, accelMag is 45, so the Min below limits it to 1.5.
        float accelVel = walkSpeed - projVel; // Accel. magnitude, limited by max walk speed.

        if (accelVel <= 0) { return; }

        float accelMag = accelCoeff * walkSpeed * dt;
        accelMag = Mathf.Min(accelMag, accelVel);
        var newVelocity = playerVelocity + accelDir * accelMag;

        // Clamp velocity to supremum between previous and walk speed (surface pressure)
        float vert = VerticalComponent(playerVelocity);
        var old = ToHorizontal(playerVelocity);
        var newHor = ToHorizontal(newVelocity);
        // Horizontal speed may stay above walk speed if it was already higher, but acceleration
        // cannot raise it further. Vertical speed is kept as it was.
        playerVelocity = Vector3.ClampMagnitude(newHor, Mathf.Max(walkSpeed, old.magnitude)) + transform.up * vert;
    }

    private void ApplyFriction(ref Vector3 playerVelocity, float dt)
    {
        var speed = playerVelocity.magnitude;   // Speed is velocity without directional information

        // Guards the division by speed below.
        if (speed <= 1e-5f) { return; }

        // Slow down faster if velocity is low (don't get stuck around 0 velocity)
        var fSpeed = Mathf.Max(speed, _frictionSpeedThreshold);
        // Example: speed 0.2, threshold 0.5, friction 15 and dt 0.02 remove 0.15, leaving 0.05.
        // Without the threshold, small speeds would shrink only in proportion and linger near
        // zero.
        var newSpeed = Mathf.Max(0, speed - fSpeed * _friction * dt);
        playerVelocity *= (newSpeed / speed);
    }

    private void ApplyAirControl(ref Vector3 playerVelocity, Vector3 accelDir)
    {
        // The direction and size of horizontal speed are read separately, so steering changes the
        // direction but keeps the size.
        var oldVel = ToHorizontal(playerVelocity).normalized;
        var spd = ToHorizontal(playerVelocity).magnitude;

        // Combine current and acceleration velocity if they point to the same direction
        if (Vector3.Dot(oldVel, accelDir) < 0) { return; }

        // Adding a unit input vector bends the direction toward the input, and renormalizing keeps
        // speed spd.
        oldVel = (oldVel * spd + accelDir).normalized;
        playerVelocity = ToHorizontal(oldVel * spd) + transform.up * VerticalComponent(playerVelocity);
    }

    private void UpdateCrouchState()
    {
        float targetHeight = StandingHeight;
        float targetYOffset = StandingYOffset;
        if (!IsCrouchToggle)
        {
            _wantsCrouch = Crouch.IsPressed();
        }

        // Sprinting or grabbing forces standing; in toggle mode this also clears the toggle.
        if (OnGrabbable || Sprint.IsPressed()) //stand up when grabbing and sprinting
        {
            _wantsCrouch = false;
        }
        if (_wantsCrouch)
        {
            targetHeight = CrouchHeight;
            targetYOffset = CrouchYOffset;
        }
        // SmoothDamp moves the height and center a step per update, with its speed state kept in
        // _heightDamp and _yDamp.
        SetDimensions(
          Mathf.SmoothDamp(Motor.Capsule.height, targetHeight, ref _heightDamp, CrouchTransitionDamp),
          Mathf.SmoothDamp(Motor.Capsule.center.y, targetYOffset, ref _yDamp, CrouchTransitionDamp));
    }

    private void UpdateGrabbableMovement(ref Vector3 currentVelocity, float deltaTime)
    {
        // UpdateGrab returning false releases the grabbable, and normal movement resumes next
        // update.
        if (!_activeGrabbable.UpdateGrab(this, deltaTime, out Vector3 grabPosition))
        {
            _activeGrabbable = null;
            return;
        }
        // While grabbed, velocity is zeroed and the position is set directly from the grabbable.
        currentVelocity = Vector3.zero;
        Motor.SetPosition(grabPosition);
    }

    /// <summary>
    /// A static buffer shared by all instances; the overlap check only needs a count greater than
    /// zero.
    /// </summary>
    private static Collider[] _colliderBuffer = new Collider[10];

    /// <summary>
    /// For the sake of clarity, we don't properly handle the case where the player is not allowed to resize their capsule.    
    /// </summary>
    private void SetDimensions(float height, float yOffset)
    {
        float oldHeight = Motor.Capsule.height;
        float oldYOffset = Motor.Capsule.center.y;
        float oldRadius = Motor.Capsule.radius;

        // Shrinking is applied without an overlap check.
        if (oldHeight > height)
        {
            //always allow crouching
            Motor.SetCapsuleDimensions(oldRadius, height, yOffset);
            return;
        }

        // Growing is first tried 0.25 higher and tested for overlaps at the current transient
        // pose.
        Motor.SetCapsuleDimensions(oldRadius, height, yOffset + .25f); //shift up by .25m to give us a little more overlap room
        int collisionCount = Motor.CharacterCollisionsOverlap(Motor.TransientPosition, Motor.TransientRotation, _colliderBuffer);
        if (collisionCount > 0)
        {
            //if we are overlapping something, undo resizing
            Motor.SetCapsuleDimensions(oldRadius, oldHeight, oldYOffset);
            return;
        }

        // No overlap was found, so the requested size is set without the test shift.
        Motor.SetCapsuleDimensions(oldRadius, height, yOffset);
    }

    //~~----------------------------------
    //~~--- Motor Methods
    //~~----------------------------------

    public void UpdateRotation(ref Quaternion currentRotation, float deltaTime)
    {
        // Yaw is absolute around world up, so any other tilt is replaced each update.
        currentRotation = Quaternion.AngleAxis(_targetYaw, Vector3.up);
    }

    public void UpdateVelocity(ref Vector3 currentVelocity, float deltaTime)
    {
        if (!OnGrabbable)
        {
            UpdateMovement(ref currentVelocity, deltaTime);
        }
        else
        {
            UpdateGrabbableMovement(ref currentVelocity, deltaTime);
        }
    }

    public void BeforeCharacterUpdate(float deltaTime)
    {
        UpdateCrouchState();
    }

    /// <summary>
    /// On platforms, apply force at hit point to relicate character velocity
    /// </summary>
    public void OnGroundHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
    {
        // Runs only when the found-any-ground state changes between updates, such as on landing.
        if (Motor.LastGroundingStatus.FoundAnyGround == Motor.GroundingStatus.FoundAnyGround)
            return;     /// moving up ramp doesn't yeild any force 
        // The platform is found on the collider first, then on its attached rigidbody.
        if (!hitCollider.TryGetComponent<RigidbodyPlatform>(out var platform))
        {
            if (hitCollider.attachedRigidbody == null)
                return;
            if (!hitCollider.attachedRigidbody.TryGetComponent<RigidbodyPlatform>(out platform))
                return;
        }
        // Pushes the platform with the character's velocity as an impulse at the contact point.
        platform.AddForce(Motor.Velocity, hitPoint, ForceMode.Impulse);
    }

    /// <summary>
    /// Implement climbing ladders
    /// </summary>
    public void OnMovementHit(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, ref HitStabilityReport hitStabilityReport)
    {
        // Only one grabbable can be active; new hits are ignored until it is released.
        if (OnGrabbable) return;

        if (PhysicsUtility.PhysicsTryGetComponent<IMovementGrabbable>(hitCollider, out var grabbable))
        {
            SetGrab(grabbable);
        }
    }

    public void SetGrab(IMovementGrabbable grabbable)
    {
        // A grabbable that refuses is not stored, and OnGrab is not called.
        if (grabbable.CanGrab(this))
        {
            _activeGrabbable = grabbable;
            _activeGrabbable.OnGrab(this);
        }
    }

    public void AfterCharacterUpdate(float deltaTime)
    {

    }

    public void PostGroundingUpdate(float deltaTime)
    {

    }

    public void ProcessHitStabilityReport(Collider hitCollider, Vector3 hitNormal, Vector3 hitPoint, Vector3 atCharacterPosition, Quaternion atCharacterRotation, ref HitStabilityReport hitStabilityReport)
    {

    }

    public bool IsColliderValidForCollisions(Collider coll)
    {
        return true;
    }

    // All of these functions assume horizontal is not gravity-dependent.
    private Vector3 ToHorizontal(Vector3 v)
    {
        // Projecting onto the plane of -up equals projecting onto the plane of up; this removes
        // the component along the motor's up.
        return Vector3.ProjectOnPlane(v, -Motor.Transform.up);
    }

    private float VerticalComponent(Vector3 v)
    {
        return Vector3.Dot(v, Motor.Transform.up);
    }

    private Vector3 TransformDirectionHorizontal(Vector3 v)
    {
        return ToHorizontal(Motor.Transform.TransformDirection(v)).normalized;
    }

    public void OnDiscreteCollisionDetected(Collider hitCollider)
    {

    }
}
