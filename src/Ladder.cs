using UnityEngine;

/// <summary>
/// Climbed along the line from Bottom to Top with the move input's y. The player lets go at either
/// end or by jumping.
/// </summary>
public class Ladder : MonoBehaviour, IMovementGrabbable
{
    public Transform Bottom;
    public Transform Top;
    /// <summary>
    /// Seconds after letting go before the ladder can be grabbed again, so the next hit doesn't
    /// grab it straight back.
    /// </summary>
    public float RegrabDelay = 0.5f;

    private float _distance;
    private float _releaseTime = float.NegativeInfinity;

    public bool CanGrab(PlayerMovementController controller)
    {
        return !controller.Jump.IsPressed() && Time.time >= _releaseTime + RegrabDelay;
    }

    public void OnGrab(PlayerMovementController controller)
    {
        _distance = MathUtility.DistanceOnSegment(Bottom.position, Top.position, controller.Motor.TransientPosition);
    }

    public bool UpdateGrab(PlayerMovementController controller, float deltaTime, out Vector3 grabPosition)
    {
        float length = Vector3.Distance(Bottom.position, Top.position);
        float climb = controller.Move.ReadValue<Vector2>().y;
        _distance = Mathf.Clamp(_distance + climb * controller.LadderClimbSpeed * deltaTime, 0, length);
        grabPosition = Vector3.Lerp(Bottom.position, Top.position, _distance / length);

        // The bottom only lets go when climbing down, so a grab from the ground holds.
        bool atBottom = _distance <= 0 && climb < 0;
        bool atTop = _distance >= length;
        if (!atBottom && !atTop && !controller.Jump.IsPressed())
        {
            return true;
        }
        if (atTop)
        {
            // The controller ignores grabPosition once the grab ends, so the player is placed at
            // the top here.
            grabPosition = Top.position;
            controller.Motor.SetPosition(grabPosition);
        }
        _releaseTime = Time.time;
        return false;
    }
}
