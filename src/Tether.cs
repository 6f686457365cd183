/*
 * Links two Tetherables at points given in each one's local space. Each frame, it moves the two
 * endpoint transforms to those points' world positions. SetTether activates the object and
 * registers with both ends; Disconnect unregisters from both and destroys it.
 */
using Unity.Mathematics;
using UnityEngine;

public class Tether : MonoBehaviour
{
    public float TetherSyncStrength = 1.0f;
    
    public Transform TetherAPosition;
    public Transform TetherBPosition;
    
    public Tetherable TetherA { get; private set; }
    public Tetherable TetherB { get; private set; }
    public Vector3 TetherAPos { get; private set; }
    public Vector3 TetherBPos { get; private set; }

    private void Update()
    {
        if (TetherA == null || TetherB == null)
        {
            return;
        }
        TetherAPosition.position = TetherA.transform.TransformPoint(TetherAPos);
        TetherBPosition.position = TetherB.transform.TransformPoint(TetherBPos);
    }

    public void SetTether(Tetherable tetherA, Tetherable tetherB, Vector3 pointA, Vector3 pointB)
    {
        gameObject.SetActive(true);
        TetherA = tetherA;
        TetherB = tetherB;
        TetherAPos = pointA;
        TetherBPos = pointB;
        TetherA.ConnectTether(this);
        TetherB.ConnectTether(this);
    }

    public Tetherable Other(Tetherable tether)
    {
        // Any argument that is not TetherA returns TetherA.
        return (tether == TetherA) ? TetherB : TetherA;
    }

    public void Disconnect()
    {
        // An unset tether has nothing to unregister and is not destroyed.
        if (TetherA == null || TetherB == null)
        {
            return;
        }
        TetherA.RemoveTether(this);
        TetherB.RemoveTether(this);
        Destroy(gameObject);
    }
}
