/*
 * Holds icon mappings for one device layout, keyed by control name. UpdateLayout resizes the array
 * to the layout's non-noisy controls and rewrites every entry's Path in control order. FindMapping
 * looks an entry up by exact, case-sensitive control name.
 */
using System;
using System.Linq;
using UnityEngine.InputSystem.Layouts;

[Serializable]
public struct InputIconLayout
{
    public string Layout;
    public InputIconMapping[] Mappings;

    public void UpdateLayout(InputControlLayout layout)
    {
        if (!layout.isDeviceLayout)
            throw new Exception("Input icon layout is not a device layout");

        Layout = layout.name;

        var allControls = layout.controls.Where(x => !x.isNoisy).ToList();

        if (Mappings == null)
            Mappings = new InputIconMapping[allControls.Count];

        // Array.Resize keeps the leading entries, so an existing icon stays at its index even when
        // a different control's name is written there.
        if (Mappings.Length != allControls.Count)
            Array.Resize(ref Mappings, allControls.Count);

        for (int i = 0; i < Mappings.Length; i++)
        {
            Mappings[i].Path = allControls[i].name;
        }
    }

    public readonly bool FindMapping(string path, out InputIconMapping mapping)
    {
        int index = Array.FindIndex(Mappings, x => x.Path.Equals(path));
        // A miss yields a default mapping and false.
        mapping = index >= 0 ? Mappings[index] : default;
        return index >= 0;
    }
}
