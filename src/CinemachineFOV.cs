/*
 * Sets the lens field of view of the CinemachineCamera on the same object through a write-only
 * property.
 */
using Unity.Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineCamera))]
public class CinemachineFOV : MonoBehaviour  
{
    private CinemachineCamera _camera;
    public CinemachineCamera Camera => Util.GetCache(this, ref _camera);
    public float FieldofView { set => Camera.Lens.FieldOfView = value; } 
}
