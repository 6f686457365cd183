using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

/// <summary>
/// Something the InteractionController can focus. Registered in InteractionController.Interactables
/// while enabled; subclasses decide when they are a valid focus and raise the events below.
/// </summary>
public abstract class Interactable : MonoBehaviour {
    public InputProvider Provider;
    [ActionReference(nameof(Provider))]
    public string InputAction;

    public UnityEvent OnInteract;
    public UnityEvent OnHold;

    public InputAction Action => Provider.GetAction(InputAction);

    /// <summary>
    /// Whether a press reported as unfocused (OnInteractPressed(false)) still raises OnInteract.
    /// </summary>
    protected virtual bool InvokeUnfocused => true;

    protected virtual void OnEnable() {
        InteractionController.Interactables.Add(this);
    }

    protected virtual void OnDisable() {
        InteractionController.Interactables.Remove(this);
    }

    public virtual void OnGainedFocus(FocusData data) { }
    public virtual void OnLostFocus() { }
    /// <summary>
    /// Called every frame while this is the focus, after the focus has been chosen.
    /// </summary>
    public virtual void UpdateState(FocusData data) { }

    /// <summary>
    /// Distance is what the controller compares: the valid interactable with the least wins.
    /// </summary>
    public abstract bool IsValidFocus(Transform cameraTransform, out float distance);

    public bool IsInteractable() => isActiveAndEnabled;

    /// <summary>
    /// Raises OnInteract; focused tells whether this was the controller's target when pressed.
    /// </summary>
    public void OnInteractPressed(bool focused) {
        if (focused || InvokeUnfocused) {
            OnInteract.Invoke();
        }
    }

    /// <summary>
    /// Raised each frame the action is held, so a listener such as WinchController.Raise keeps
    /// moving.
    /// </summary>
    public void OnInteractHeld() {
        OnHold.Invoke();
    }
}
