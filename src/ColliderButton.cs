/*
 * Decides whether the camera is looking at, or standing inside, this object's colliders, shows an
 * input prompt while the object has focus, and subscribes to the input action's callbacks only
 * while the camera is within interaction range. IsValidFocus records the distance in _hitDistance,
 * and OnGainedFocus and UpdateState read it to place the prompt and decide whether the object is
 * in range. OnGainedFocus must run before UpdateState or OnLostFocus, because both use the icon
 * instance it obtains. The _canInteract flag guards OnEnterRange and OnLeaveRange, so handlers are
 * added or removed once per range change.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using UnityEngine.XR;

[RequireComponent(typeof(Collider))]
public class ColliderButton : Interactable {
    private HashSet<Collider> _colliders;
    /// <summary>
    /// Lazily built on first access from the Colliders on this GameObject; colliders added
    /// afterwards are not in the cached set.
    /// </summary>
    public HashSet<Collider> Colliders => _colliders ??= new HashSet<Collider>(GetComponents<Collider>());

    [Tooltip("Duration that prompt should last if input action must be held")]
    public float inputDuration;
    public bool IconIsVertical;
    public string PromptText;

    private PromptIcon _iconInstance;
    /// <summary>
    /// True while BeginInteract, InvokeEvent and EndInteract are subscribed; it prevents a second
    /// subscription.
    /// </summary>
    private bool _canInteract = false;

    /// <summary>
    /// Set by IsValidFocus: the ray hit distance, 0 when the camera is inside a collider, or
    /// positive infinity otherwise.
    /// </summary>
    private float _hitDistance;

    public override void OnGainedFocus(FocusData data) {
        base.OnGainedFocus(data);
        _iconInstance = Provider.GetIconForAction(InputAction, IconIsVertical);
        _iconInstance.transform.SetParent(data.RootTransform);
        _iconInstance.ActivatePrompt(PromptText);
        // The icon sits along the camera's forward at the smaller of the hit distance and the near
        // clip plane; for example, a hit at 1.5 with a near plane of 0.3 places it 0.3 ahead.
        _iconInstance.UpdateIcon(data.camera, data.camera.transform.position + data.camera.transform.forward * Mathf.Min(_hitDistance, data.camera.nearClipPlane));
    }

    public override void OnLostFocus() {
        base.OnLostFocus();
        // Unsubscribing and resetting the icon happen before the prompt is destroyed, while
        // _iconInstance still exists.
        OnLeaveRange();
        _iconInstance.DestroyPrompt();
    }

    private void InvokeEvent(InputAction.CallbackContext ctx) {
        _iconInstance.OnEndedInteract();
        // The icon's held state is ended before the interaction is reported.
        OnInteractPressed(true);
    }
    private void BeginInteract(InputAction.CallbackContext ctx) {
        _iconInstance.OnBeganInteract(inputDuration);
    }
    private void EndInteract(InputAction.CallbackContext ctx) {
        _iconInstance.OnEndedInteract();
    }

    public override void UpdateState(FocusData data) {
        _iconInstance.UpdateIcon(data.camera, data.camera.transform.position + data.camera.transform.forward * Mathf.Min(_hitDistance, data.camera.nearClipPlane));
        // The comparison is strict, so at exactly interactDistance the button counts as out of
        // range.
        if (_hitDistance < interactDistance) {
            OnEnterRange();
            // This held check runs on every update while in range, separately from the started,
            // performed and canceled callbacks.
            if (Action.IsPressed()) {
                OnInteractHeld();
            }
        }
        else {
            OnLeaveRange();
        }
    }

    void OnEnterRange() {
        if (_canInteract) {
            return;
        }

        _canInteract = true;
        InputAction action = Action;
        
        action.started += BeginInteract;
        action.performed += InvokeEvent;
        action.canceled += EndInteract;
        _iconInstance.SetInteractionState(true);
    }

    void OnLeaveRange() {
        if (!_canInteract) {
            return;
        }

        _iconInstance.OnEndedInteract();
        _canInteract = false;
        _iconInstance.SetInteractionState(false);

        InputAction action = Action;

        action.started -= BeginInteract;
        action.performed -= InvokeEvent;
        action.canceled -= EndInteract;
    }

    public LayerMask hitMask = ~0;
    [Tooltip("Distance before button prompt is displayed")]
    public float displayDistance = 3f;
    [Tooltip("Distance before button can be interacted with")]
    public float interactDistance = 2f;


    public override bool IsValidFocus(Transform cameraTransform, out float distance) {
        distance = float.PositiveInfinity;
        _hitDistance = distance;

        // Adds this object's own layer so the ray can reach its colliders; the change is written
        // back to the serialized field.
        hitMask = hitMask | (1 << gameObject.layer);

        // try for raycast colliders first
        if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out var hit, displayDistance, hitMask)) {
            // If the ray hits something else first, this branch is skipped and the containment
            // check below decides instead.
            if (Colliders.Contains(hit.collider)) {
                distance = hit.distance;
                _hitDistance = distance;
                return IsInteractable();
            }
        }

        // fallback to closest point on all colliders
        foreach (var item in Colliders) {
            // Handles a camera inside a collider, which a Physics.Raycast starting inside that
            // collider does not report.
            if (PhysicsUtility.Contains(item, cameraTransform.position)) {
                // closer than interactDistance
                distance = 0f;
                _hitDistance = distance;
                return IsInteractable();
            }
        }

        // Here distance stays at positive infinity.
        return false;
    }
}
