using UnityEngine;

/// <summary>
/// What a focused interactable needs to place its prompt: the parent for prompt icons and the
/// camera that looks at it.
/// </summary>
public struct FocusData {
    public Transform RootTransform;
    public Camera camera;

    public FocusData(Transform rootTransform, Camera camera) {
        RootTransform = rootTransform;
        this.camera = camera;
    }
}
