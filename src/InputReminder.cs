/*
 * Shows an input prompt while the player's capsule overlaps this collider, until the player holds
 * the action long enough. Update counts _promptDisplayCounter down from PromptWaitTime during
 * overlap and back up otherwise. IsValidFocus accepts focus only while the counter is below zero
 * and the action is unpressed. OnGainedFocus builds an icon through the provider and OnLostFocus
 * destroys it. A set PreviousPrompt must be pressed first, which chains prompts in order.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))]
public class InputReminder : Interactable
{
    private Collider _collider;
    public Collider Collider => Util.GetCache(this, ref _collider);

    public InputReminder PreviousPrompt;
    public float PromptPressTime;
    public bool PromptIsVector2;
    [Min(0)]
    public float PromptWaitTime;
    [Min(0)]
    public float PromptDissapearTime;
    public bool SinglePrompt;
    public bool IconIsVertical;

    private float _promptDisplayCounter;

    private PromptIcon _iconInstance;
    public string PromptText;

    private float _promptHoldTime;
    public bool Pressed;
    /// <summary>
    /// Held longer than PromptPressTime; for vector input the time is accumulated as
    /// magnitude-seconds instead.
    /// </summary>
    private bool IsPressed => _promptHoldTime > PromptPressTime;

    protected override bool InvokeUnfocused => false;

    protected override void OnEnable()
    {
        base.OnEnable();

        _promptHoldTime = 0;
        _promptDisplayCounter = PromptWaitTime;
    }

    private void Update()
    {
        Pressed = IsPressed;

        // With SinglePrompt, a completed press stops every update, so the hold time is never reset
        // and the prompt stays pressed.
        if (IsPressed && SinglePrompt || PlayerController.Instance == null)
            return;

        if (PreviousPrompt != null && !PreviousPrompt.IsPressed)
            return;

        // The countdown stops near -PromptDissapearTime, and past that the else branch pushes it
        // back up, so the counter hovers there while the overlap lasts.
        if (PhysicsUtility.CheckOverlap(Collider, PlayerController.Instance.Movement.Motor.Capsule) && _promptDisplayCounter > -PromptDissapearTime)
        {
            _promptDisplayCounter -= Time.deltaTime;
        }
        else if (_promptDisplayCounter < PromptWaitTime)
        {
            _promptDisplayCounter += Time.deltaTime;
        }

        // Vector hold time scales with stick magnitude, so a half-tilted stick needs twice as
        // long; releasing resets the hold to zero.
        if (PromptIsVector2 && Action.ReadValue<Vector2>() != Vector2.zero)
            _promptHoldTime += Action.ReadValue<Vector2>().magnitude * Time.deltaTime;
        else if (Action.IsPressed()) _promptHoldTime += Time.deltaTime;
        else _promptHoldTime = 0;

        // A completed press puts the counter back to PromptWaitTime, so the full wait starts again
        // before the prompt can refocus.
        if (IsPressed)
            _promptDisplayCounter = PromptWaitTime;
    }

    public override void OnGainedFocus(FocusData data)
    {
        _iconInstance = Provider.GetIconForAction(InputAction, IconIsVertical);
        _iconInstance.transform.SetParent(data.RootTransform);
        _iconInstance.ActivatePrompt(PromptText);
        _iconInstance.UpdateIcon(data.camera, data.camera.transform.position + data.camera.transform.forward * data.camera.nearClipPlane);
        _iconInstance.SetInteractionState(true);
    }

    public override bool IsValidFocus(Transform cameraTransform, out float distance)
    {
        distance = float.PositiveInfinity;

        if (PreviousPrompt != null && !PreviousPrompt.IsPressed)
            return false;

        // Zero distance ranks this prompt ahead of any candidate with a positive distance.
        if (!IsPressed && _promptDisplayCounter < 0)
        {
            distance = 0;
            return true;
        }

        return false;
    }

    public override void OnLostFocus()
    {
        _iconInstance.DestroyPrompt();
    }
}
