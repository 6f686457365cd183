using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each frame focuses the valid interactable with the least distance from ControlCamera's view,
/// and keeps the focused one updated.
/// </summary>
public class InteractionController : MonoBehaviour {
    /// <summary>
    /// Every enabled interactable; they add and remove themselves.
    /// </summary>
    public static readonly HashSet<Interactable> Interactables = new HashSet<Interactable>();

    public Camera ControlCamera;
    [Tooltip("Parent of the prompt icons, such as a screen space canvas")]
    public Transform RootTransform;

    public Interactable Target { get; private set; }

    private FocusData Data => new FocusData(RootTransform, ControlCamera);

    private void Update() {
        Interactable best = null;
        float bestDistance = float.PositiveInfinity;

        foreach (var item in Interactables) {
            // A tie keeps the first one found, so the pick among equals follows set order.
            if (item.IsValidFocus(ControlCamera.transform, out float distance) && (best == null || distance < bestDistance)) {
                best = item;
                bestDistance = distance;
            }
        }

        // Compared by reference, so a target destroyed since the last frame is still let go.
        if (!ReferenceEquals(best, Target)) {
            LoseTarget();
            Target = best;
            if (Target != null) {
                Target.OnGainedFocus(Data);
            }
        }

        if (Target != null) {
            Target.UpdateState(Data);
        }
    }

    private void OnDisable() {
        LoseTarget();
    }

    private void LoseTarget() {
        // A destroyed target is told too, so that its prompt is removed.
        if (!ReferenceEquals(Target, null)) {
            Target.OnLostFocus();
        }
        Target = null;
    }
}
