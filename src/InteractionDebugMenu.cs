/*
 * Toggles a debug panel with an input action. While the panel is shown, each frame it marks every
 * registered interactable on screen with a colored icon and lists the interactable count and the
 * current focus target. The icon pool is resized to the size of the interactable set before icons
 * are assigned in enumeration order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;


public class InteractionDebugMenu : MonoBehaviour {
    public InteractionController Controller;

    public Image DebugPointIconPrefab;
    public GameObject DebugPanel;
    public TMP_Text DebugText;
    public InputAction DebugToggleAction;

    private bool _isDebugActive = false;

    /// <summary>
    /// A static set owned by InteractionController; this menu only reads it.
    /// </summary>
    private static HashSet<Interactable> Interactables => InteractionController.Interactables;
    private void OnEnable() {
        DebugToggleAction.Enable();
        // Enabling the action here and disabling it in OnDisable means the toggle only responds
        // while this component is enabled.
        DebugToggleAction.performed += ToggleDebugView;
    }

    private void ToggleDebugView(InputAction.CallbackContext ctx) {
        _isDebugActive = !_isDebugActive;
        DebugPanel.SetActive(_isDebugActive);
    }

    private void OnDisable() {
        DebugToggleAction.performed -= ToggleDebugView;
        DebugToggleAction.Disable();
    }

    private void Update() {
        if (!_isDebugActive)
            return;

        // Draw gizmos for active interactors
        DrawInteractorGizmos();

        // Display debug info on UI
        string info = "";
        info += "[Interaction Debug Info]\n";
        info += $"Active interactables: {Interactables.Count}\n";
        info += "Focus interactable: " + (Controller.Target != null ? Controller.Target.gameObject.name : "None") + "\n";
        DebugText.text = info;
    }

    /// <summary>
    /// Icons are matched to interactables by enumeration position, so an icon is not tied to one
    /// interactable across frames.
    /// </summary>
    List<Image> _pointIcons = new List<Image>();
    private void DrawInteractorGizmos() {
        // Remove any excess icons that shouldn't exist
        if (_pointIcons.Count > Interactables.Count) {
            for (int i = Interactables.Count; i < _pointIcons.Count; i++) {
                Destroy(_pointIcons[i].gameObject);
            }
            // For example, with 5 icons and 3 interactables, the icons at indices 3 and 4 are
            // destroyed and then removed from the list.
            _pointIcons.RemoveRange(Interactables.Count, _pointIcons.Count - Interactables.Count);
        }

        // Add icons that should exist, but don't
        if (_pointIcons.Count < Interactables.Count) {
            while (_pointIcons.Count < Interactables.Count) {
                _pointIcons.Add(Instantiate(DebugPointIconPrefab, DebugPanel.transform));
            }
        }

        // Update each icon
        int index = 0;
        foreach (var item in Interactables) {
            // Runs the full focus test on every interactable each frame; for a ColliderButton this
            // also overwrites its stored hit distance.
            bool valid = item.IsValidFocus(Controller.ControlCamera.transform, out float dist);
            bool focused = Controller.Target == item;

            Image icon = _pointIcons[index];

            var point = Controller.ControlCamera.WorldToScreenPoint(item.transform.position);
            icon.rectTransform.position = point;
            // WorldToScreenPoint returns depth in z; points behind the camera have z ≤ 0 and are
            // hidden.
            icon.enabled = point.z > 0f;
            // Green means valid and focused, blue means valid but not the target, and gray means
            // not a valid focus.
            icon.color = valid ? focused ? Color.green : Color.blue : Color.gray;

            index++;
        }
    }
}
