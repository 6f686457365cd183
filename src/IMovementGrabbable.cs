using UnityEngine;

/// <summary>
/// Something the player's movement can hold on to, such as a ladder. While held it sets the
/// player's position in place of normal movement.
/// </summary>
public interface IMovementGrabbable
{
    bool CanGrab(PlayerMovementController controller);

    void OnGrab(PlayerMovementController controller);

    /// <summary>
    /// Returns false to end the grab; grabPosition is then ignored.
    /// </summary>
    bool UpdateGrab(PlayerMovementController controller, float deltaTime, out Vector3 grabPosition);
}
