/*
 * Provides a static handle to the player and toggles its movement, camera and tether gun as a
 * group.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    public static PlayerController Instance;
    public PlayerMovementController Movement;
    public CameraController Camera;
    public TetherGun Gun;
    
    private void Awake()
    {
        // Instance holds whichever PlayerController ran Awake last.
        Instance = this;
        
        // The player starts with movement and the gun off. Other code must call SetMovement and
        // SetGun to enable them.
        SetMovement(false);
        SetGun(false, false, false);
    }

    public void SetMovement(bool value) => Movement.SetEnabled(value);
    public void SetCamera(bool value) => Camera.SetEnabled(value);
    public void SetGun(bool value, bool canGrab, bool canTether)
    {
        // Deactivating the gun's GameObject still leaves its CanGrab and CanTether flags set.
        Gun.gameObject.SetActive(value);
        Gun.CanGrab = canGrab;
        Gun.CanTether = canTether;
    }
}
