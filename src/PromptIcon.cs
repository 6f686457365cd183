using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen space prompt for one input action, instantiated from a prefab by
/// InputProvider.GetIconForAction. Shows the binding images and a label at a world point, and fills
/// HoldFill while the action is held.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class PromptIcon : MonoBehaviour {
    [Serializable]
    public struct IconImage {
        [Tooltip("Composite part whose binding this image shows, such as up or modifier")]
        public string LookupText;
        public Image ImageReference;
    }

    public IconImage[] Images;
    public TMP_Text Label;
    [Tooltip("Filled from 0 to 1 over the hold duration of an interaction")]
    public Image HoldFill;
    public Color InRangeColor = Color.white;
    public Color OutOfRangeColor = Color.gray;

    private float _holdDuration;
    private float _holdTime;
    private bool _isHolding;

    public RectTransform RectTransform => (RectTransform)transform;

    public void ActivatePrompt(string text) {
        if (Label != null) {
            Label.text = text;
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Screen space positions are pixels, so the icon goes to the point's screen position; z keeps
    /// the point's depth in front of the camera.
    /// </summary>
    public void UpdateIcon(Camera camera, Vector3 worldPosition) {
        RectTransform.position = camera.WorldToScreenPoint(worldPosition);
    }

    /// <summary>
    /// Tints the images: InRangeColor when the action can interact, OutOfRangeColor otherwise.
    /// </summary>
    public void SetInteractionState(bool canInteract) {
        foreach (var image in Images) {
            image.ImageReference.color = canInteract ? InRangeColor : OutOfRangeColor;
        }
    }

    public void OnBeganInteract(float holdDuration) {
        _holdDuration = holdDuration;
        _holdTime = 0;
        _isHolding = true;
        SetFill(0);
    }

    public void OnEndedInteract() {
        _isHolding = false;
        SetFill(0);
    }

    private void Update() {
        if (!_isHolding) {
            return;
        }

        _holdTime += Time.deltaTime;
        // A hold duration of zero or less shows the fill as complete at once.
        SetFill(_holdDuration > 0 ? _holdTime / _holdDuration : 1);
    }

    private void SetFill(float amount) {
        if (HoldFill != null) {
            HoldFill.fillAmount = amount;
        }
    }

    public void DestroyPrompt() {
        Destroy(gameObject);
    }
}
