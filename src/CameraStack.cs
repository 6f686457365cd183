/*
 * Keeps overlay cameras matched to a base URP camera by copying its field of view onto every
 * camera in its stack each frame, in edit mode too.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[ExecuteAlways]
[RequireComponent(typeof(UniversalAdditionalCameraData))]
public class CameraStack : MonoBehaviour
{
    private Camera _camera;
    private UniversalAdditionalCameraData _data;
    
    public UniversalAdditionalCameraData Data => this.GetCache(ref _data);
    public Camera Camera => this.GetCache(ref _camera);

    public void Update()
    {
        // When this camera is not a Base camera, the component switches itself off.
        enabled = Data.renderType == CameraRenderType.Base;
        
        float fov = Camera.fieldOfView;
        // Stacked cameras take the base camera's FOV, so overlays stay aligned with the main view.
        foreach (Camera d in Data.cameraStack)
        {
            d.fieldOfView = fov;
        }
    }
}
