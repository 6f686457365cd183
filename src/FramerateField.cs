/*
 * Edits Application.targetFrameRate through an integer-only text field, which is locked whenever
 * vertical sync is on. On enable the field shows the current target, and the typed value is
 * applied when editing ends.
 */
using TMPro;

using UnityEngine;

[RequireComponent(typeof(TMP_InputField))]
public class FramerateField : MonoBehaviour
{
    public TMP_InputField Field => Util.GetCache(this, ref _field);

    private static bool VSync => QualitySettings.vSyncCount != 0;

    private TMP_InputField _field;

    void OnEnable()
    {
        Field.inputType = TMP_InputField.InputType.Password;
        Field.contentType = TMP_InputField.ContentType.IntegerNumber;

        Field.text = $"{Application.targetFrameRate}";

        // Removing the listener before adding it stops a re-enabled field from calling the handler
        // twice.
        Field.onEndEdit.RemoveListener(OnFramerateChanged);
        Field.onEndEdit.AddListener(OnFramerateChanged);
    }

    void Update()
    {
        Field.interactable = !VSync;
    }

    void OnFramerateChanged(string newValue)
    {
        int value = int.TryParse(newValue, out int parsed) ? parsed : 0;

        // Unparsable text counts as 0. Any value at or below 5, such as 3, is shown as 0 and
        // applied as -1, the engine's default frame rate.
        if (value <= 5)
        {
            value = 0;

            Field.SetTextWithoutNotify($"{value}");
        }

        Application.targetFrameRate = value <= 0 ? -1 : value;
    }
}
