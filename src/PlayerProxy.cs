/*
 * Each frame, pushes its serialized flags to the PlayerController instance, combined with the
 * static GlobalPlayerState. Movement and gun abilities need both to be true, while the camera
 * follows only the global state. Without a position override, the proxy copies the player's pose.
 * With an override, the player is moved to the proxy, or placed so its camera matches
 * CameraPositionOverride.
 */
using UnityEngine;

public class PlayerProxy : MonoBehaviour
{
    [field: SerializeField] public bool PlayerActiveState { get; set; }
    [field: SerializeField] public bool OverridePlayerPosition { get; set; }
    [field: SerializeField] public bool HasActiveGun { get; set; }
    [field: SerializeField] public bool GunCanGrab { get; set; }
    [field: SerializeField] public bool GunCanTether { get; set; }
    [field: SerializeField] public Transform CameraPositionOverride { get; set; }

    public static bool GlobalPlayerState = true;
    
    public void MatchToCamera(Transform cameraPos)
    {
        var controller = PlayerController.Instance;
        // The offset from camera to root is added to cameraPos, so the camera lands on cameraPos;
        // it is computed in world space before the rotation is applied.
        var offset = controller.transform.position - controller.Movement.Camera.position;
        controller.Movement.Motor.SetPositionAndRotation(cameraPos.position + offset, cameraPos.rotation, true);
    }

    private void Update()
    {
        var controller = PlayerController.Instance;
        // Skips the frame when no player controller exists.
        if (controller == null)
        {
            return;
        }
        
        controller.SetMovement(PlayerActiveState && GlobalPlayerState);
        controller.SetCamera(GlobalPlayerState);
        controller.SetGun(HasActiveGun, GunCanGrab && GlobalPlayerState, GunCanTether && GlobalPlayerState);
        if (!OverridePlayerPosition)
        {
            transform.position = controller.transform.position;
            transform.rotation = controller.transform.rotation;
        }
        else
        {
            if (CameraPositionOverride != null)
            {
                MatchToCamera(CameraPositionOverride);
                // After matching, the proxy copies the player's resulting pose.
                transform.position = controller.transform.position;
                transform.rotation = controller.transform.rotation;
            }
            else
            {
                controller.Movement.Motor.SetPositionAndRotation(transform.position, transform.rotation, true);
            }
        }
    }
}
