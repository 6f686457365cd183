/*
 * Forwards trigger enter, exit and stay messages as UnityEvents, filtered by layer and optionally
 * by tag. An empty TargetTag accepts any tag, and the default mask of -1 has every bit set, so it
 * accepts every layer.
 */
using UnityEngine;
using UnityEngine.Events;

public class TriggerCallbacks : MonoBehaviour
{
    public LayerMask IncludeLayers = -1;
    [Popup("$Tags")]
    public string TargetTag;
    public UnityEvent<Collider> TriggerEnter;
    public UnityEvent<Collider> TriggerExit;
    public UnityEvent<Collider> TriggerStay;
    public bool RespectIsEnabled = true;

    private void OnTriggerEnter(Collider other)
    {
        // Unity sends trigger messages even to disabled components, so this check silences them;
        // clearing RespectIsEnabled lets them through.
        if (!enabled && RespectIsEnabled)
            return;

        if (IncludeLayers.Contains(other.gameObject.layer) && (string.IsNullOrEmpty(TargetTag) || other.gameObject.CompareTag(TargetTag)))
            TriggerEnter.Invoke(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!enabled && RespectIsEnabled)
            return;

        // Exit uses the same layer and tag filter as enter, so an object that passed on entry
        // reports its exit unless its layer or tag changed while inside.
        if (IncludeLayers.Contains(other.gameObject.layer) && (string.IsNullOrEmpty(TargetTag) || other.gameObject.CompareTag(TargetTag)))
            TriggerExit.Invoke(other);
    }

    private void OnTriggerStay(Collider other)
    {
        if (!enabled && RespectIsEnabled)
            return;

        if (IncludeLayers.Contains(other.gameObject.layer) && (string.IsNullOrEmpty(TargetTag) || other.gameObject.CompareTag(TargetTag)))
            TriggerStay.Invoke(other);
    }
}
