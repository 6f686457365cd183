using UnityEngine;

/// <summary>
/// A physics platform that the player pushes when landing on it.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class RigidbodyPlatform : MonoBehaviour
{
    private Rigidbody _body;
    public Rigidbody Body => Util.GetCache(this, ref _body);

    public void AddForce(Vector3 force, Vector3 point, ForceMode mode)
    {
        Body.AddForceAtPosition(force, point, mode);
    }
}
