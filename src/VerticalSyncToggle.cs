/*
 * Binds a toggle to vertical sync. On enable it shows whether QualitySettings.vSyncCount is
 * non-zero, and switching it on sets the count to 1 while switching it off sets it to 0.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class VerticalSyncToggle : MonoBehaviour
{
    public Toggle Toggle => Util.GetCache(this, ref _toggle);

    private static bool VSync
    {
        get => QualitySettings.vSyncCount != 0;
        set => QualitySettings.vSyncCount = value ? 1 : 0;
    }

    private Toggle _toggle;

    void OnEnable()
    {
        Toggle.SetIsOnWithoutNotify(VSync);

        Toggle.onValueChanged.RemoveListener(OnVsyncToggled);
        Toggle.onValueChanged.AddListener(OnVsyncToggled);
    }

    private void OnVsyncToggled(bool toggled)
    {
        VSync = toggled;
    }
}
