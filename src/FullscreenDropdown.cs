/*
 * Fills a dropdown with the four full screen modes and keeps it in step with
 * Screen.fullScreenMode. The selected index is cast straight to FullScreenMode.
 */
using System.Linq;

using TMPro;

using UnityEngine;

[RequireComponent(typeof(TMP_Dropdown))]
public class FullscreenDropdown : MonoBehaviour
{
    public TMP_Dropdown Dropdown => Util.GetCache(this, ref _dropdown);

    private TMP_Dropdown _dropdown;

    void OnEnable()
    {
        Dropdown.ClearOptions();
        // The option order must follow the FullScreenMode values, since index and mode are cast to
        // each other.
        Dropdown.AddOptions(
            new[] { "Exclusive", "Fullscreen", "Maximized", "Windowed" }.ToList()
        );

        Dropdown.onValueChanged.RemoveListener(OnValueChanged);
        Dropdown.onValueChanged.AddListener(OnValueChanged);

        Dropdown.SetValueWithoutNotify((int)Screen.fullScreenMode);
    }

    private void OnValueChanged(int index)
    {
        Screen.fullScreenMode = (FullScreenMode)index;
    }
}
