/*
 * Raises inspector-assigned events whenever this component is enabled or disabled, including when
 * its GameObject is activated or deactivated.
 */
using UnityEngine;
using UnityEngine.Events;

public class BehaviorCallbacks : MonoBehaviour
{
    public UnityEvent OnEnabled;
    public UnityEvent OnDisabled;

    private void OnEnable()
    {
        OnEnabled.Invoke();
    }

    private void OnDisable()
    {
        OnDisabled.Invoke();
    }
}
