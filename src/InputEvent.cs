/*
 * Invokes a UnityEvent each time the named InputProvider action performs, and subscribes only
 * while this component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class InputEvent : MonoBehaviour
{
    public InputProvider Provider;
    [ActionReference(nameof(Provider))]
    public string Action;
    public bool ActionIsVector2;
    public Vector2 ActionDirection;
    public UnityEvent Event;

    private void OnEnable()
    {
        Provider.GetAction(Action).performed += OnPerform;
    }

    private void OnPerform(InputAction.CallbackContext ctx)
    {
        // For Vector2 actions, the dot of the two unit vectors is the cosine of their angle, so
        // 0.85 passes input within about 31.8 degrees of ActionDirection; zero input normalizes to
        // zero and never passes.
        if (!ActionIsVector2 || (Vector2.Dot(ctx.ReadValue<Vector2>().normalized, ActionDirection.normalized) > 0.85f))
            Event.Invoke();
    }

    private void OnDisable()
    {
        Provider.GetAction(Action).performed -= OnPerform;
    }
}
