/*
 * A ScriptableObject that wraps an InputActionAsset, hands out its actions, tracks the control
 * scheme of the last used device, and builds prompt icons for actions. GetAction enables the asset
 * on demand unless ForceActivation(false) blocks it. GetIconForAction picks the binding for
 * ActiveControlScheme, chooses a prefab by binding type, and fills the prefab's images through
 * FindMapping. FindMapping turns a path such as "<Gamepad>/buttonSouth" into a lookup of layout
 * and control in IconLayouts. OnValidate rebuilds IconLayouts from the registered device layouts.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

[CreateAssetMenu(menuName = "Input Provider")]
public class InputProvider : ScriptableObject
{
    public InputActionAsset InputActions;
    /// <summary>
    /// Icon prefabs that GetIconForAction instantiates, chosen by binding type; DefaultIcon covers
    /// plain and custom bindings.
    /// </summary>
    public PromptIcon DefaultIcon;
    public PromptIcon AxisCompositeIcon;
    public PromptIcon VerticalAxisCompositeIcon;
    public PromptIcon Vector2CompositeIcon;
    public PromptIcon Vector3CompositeIcon;
    public PromptIcon OneModifierIcon;
    public PromptIcon TwoModifierIcon;
    /// <summary>
    /// One entry per device layout, rebuilt by OnValidate. FindMapping searches the entries in
    /// array order.
    /// </summary>
    public InputIconLayout[] IconLayouts;

    /// <summary>
    /// Ensures the unpaired-device handler is added at most once per instance.
    /// </summary>
    private bool _registeredDeviceUseListener;
    /// <summary>
    /// The first scheme that supports the last used unpaired device; null means the asset's first
    /// scheme.
    /// </summary>
    private InputControlScheme? _lastListenedScheme;
    /// <summary>
    /// Set by ForceActivation(false) so that GetAction and ReloadInput do not enable the actions
    /// again.
    /// </summary>
    private bool _forceDisable;

    /// <summary>
    /// The first read turns on device listening, so this reports the first scheme until a device is
    /// used after that read.
    /// </summary>
    public InputControlScheme ActiveControlScheme
    {
        get
        {
            RegisterDeviceUsedListener();
            // Needs the asset to define at least one control scheme while no device has been
            // matched.
            return _lastListenedScheme ?? InputActions.controlSchemes[0];
        }
    }

    /// <summary>
    /// Enables or disables the asset immediately; false also blocks later automatic enabling until
    /// ForceActivation(true) is called.
    /// </summary>
    public void ForceActivation(bool state)
    {
        _forceDisable = !state;

        if (state)
            InputActions.Enable();
        else InputActions.Disable();
    }

    /// <summary>
    /// Editor validation takes device layouts with more than two controls, in ListLayouts order,
    /// and resizes IconLayouts to match; a kept entry keeps its mappings even if a different layout
    /// now occupies its index.
    /// </summary>
    private void OnValidate()
    {
        var allLayouts = InputSystem.ListLayouts().Select(x => InputSystem.LoadLayout(x)).Where(x => x.isDeviceLayout && x.controls.Count > 2).ToList();

        if (IconLayouts == null)
            IconLayouts = new InputIconLayout[allLayouts.Count];

        if (IconLayouts.Length != allLayouts.Count)
            Array.Resize(ref IconLayouts, allLayouts.Count);

        for (int i = 0; i < IconLayouts.Length; i++)
            IconLayouts[i].UpdateLayout(allLayouts[i]);
    }

    private void RegisterDeviceUsedListener()
    {
        if (_registeredDeviceUseListener)
            return;

        _registeredDeviceUseListener = true;
        // Raising this counter makes InputUser report activity on devices not paired to any user,
        // which drives scheme switching.
        InputUser.listenForUnpairedDeviceActivity++;

        InputUser.onUnpairedDeviceUsed += (u, p) =>
        {
            // The first scheme in asset order that supports the device wins; with no match, the
            // scheme falls back to the default.
            for (int i = 0; i < InputActions.controlSchemes.Count; i++)
            {
                if (InputActions.controlSchemes[i].SupportsDevice(u.device))
                {
                    _lastListenedScheme = InputActions.controlSchemes[i];
                    return;
                }
            }

            Debug.LogWarning($"No supported control scheme for {u.device.name} found. Falling back to default.");
            _lastListenedScheme = null;
        };
    }

    public InputAction GetAction(string action)
    {
        if (InputActions == null)
            throw new($"Action map is null");

        // Enables the asset on any lookup while it is disabled, unless it is force-disabled.
        if (!InputActions.enabled && !_forceDisable)
            InputActions.Enable();

        // Passing true makes an unknown action name throw instead of returning null.
        return InputActions.FindAction(action, true);
    }

    /// <summary>
    /// Returns a new icon instance for the caller to place and destroy. It uses the first binding
    /// whose groups contain the active scheme's group, otherwise binding 0, and GetBindingInfo
    /// resolves a composite part to its whole composite.
    /// </summary>
    public PromptIcon GetIconForAction(string action, bool preferVertical = false)
    {
        var act = GetAction(action);
        // Requires the action to have at least one binding.
        var binding = act.bindings[0];

        for (int i = 0; i < act.bindings.Count; i++)
        {
            if (act.HasControlScheme(act.bindings[i], ActiveControlScheme))
            {
                binding = act.bindings[i];
                break;
            }
        }

        var info = act.GetBindingInfo(binding);
        // Axis composites use the vertical prefab when preferVertical is set; Plain and Custom
        // bindings fall to DefaultIcon.
        var prefab = info.Type switch
        {
            BindingType.AxisComposite => preferVertical ? VerticalAxisCompositeIcon : AxisCompositeIcon,
            BindingType.Vector2Composite => Vector2CompositeIcon,
            BindingType.Vector3Composite => Vector3CompositeIcon,
            BindingType.OneModifier => OneModifierIcon,
            BindingType.TwoModifier => TwoModifierIcon,
            _ => DefaultIcon,
        };
        var icon = Instantiate(prefab);

        // Composite and custom icons fill every image from their parts, a plain binding fills only
        // the first image, and an icon with no images comes back unfilled.
        if (info.Type != BindingType.Plain)
        {
            foreach (var image in icon.Images)
            {
                // Each image is matched to a composite part by its LookupText; a missing part
                // gives a default binding, whose null path finds no mapping.
                var b = info.CompositeBindings.FirstOrDefault(x => x.name == image.LookupText);
                var mapping = FindMapping(b.effectivePath);

                // A part with no mapping gets the default mapping's icon.
                SetSprite(image.ImageReference, mapping.Icon);
            }
        }
        else if (icon.Images.Length > 0)
        {
            // effectivePath includes any override, so a rebound control shows the icon for its new
            // control.
            var mapping = FindMapping(binding.effectivePath);

            SetSprite(icon.Images[0].ImageReference, mapping.Icon);
        }

        return icon;
    }

    /// <summary>
    /// An out-of-range binding index returns a default mapping instead of throwing.
    /// </summary>
    public InputIconMapping GetIconMapping(InputAction action, int binding)
    {
        if (binding < 0 || action.bindings.Count <= binding)
            return default;

        return FindMapping(action.bindings[binding].effectivePath);
    }

    private InputIconMapping FindMapping(string path)
    {
        // "<Keyboard>/space" splits into "<Keyboard>" and "space"; a null path becomes empty and
        // falls to the default below.
        var split = (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries);

        if (split.Length < 2)
            return default;

        // Case-insensitive substring match, so "Gamepad" matches both "<Gamepad>" and
        // "<DualShockGamepad>"; the earliest matching entry wins.
        int layoutIndex = Array.FindIndex(IconLayouts, x => split[0].Contains(x.Layout, StringComparison.OrdinalIgnoreCase));

        if (layoutIndex < 0)
            return default;

        // Only the second segment is looked up, so "<Gamepad>/dpad/up" searches for "dpad".
        if (IconLayouts[layoutIndex].FindMapping(split[1], out var mapping))
            return mapping;

        return default;
    }

    /// <summary>
    /// Sets the sprite and resizes the image to the sprite's native size about its centre. The
    /// pivot moves to the middle without shifting the rect, SetNativeSize resizes around that
    /// point, and then the original pivot is restored.
    /// </summary>
    public static void SetSprite(UnityEngine.UI.Image image, Sprite sprite)
    {
        image.sprite = sprite;
        var rectTransform = image.rectTransform;
        var originalPivot = rectTransform.pivot;
        SetPivot(rectTransform, new(0.5f, 0.5f));
        image.SetNativeSize();
        SetPivot(rectTransform, originalPivot);
    }

    /// <summary>
    /// Changes the pivot and offsets localPosition so the rect stays in place. Moving from pivot
    /// (0,0) to (0.5,0.5) on a 100x40 rect gives a delta of (-0.5,-0.5), so localPosition rises by
    /// (50,20).
    /// </summary>
    private static void SetPivot(RectTransform rectTransform, Vector2 pivot)
    {
        if (rectTransform == null)
            return;

        Vector2 size = rectTransform.rect.size;
        Vector2 deltaPivot = rectTransform.pivot - pivot;
        Vector3 deltaPosition = new(deltaPivot.x * size.x, deltaPivot.y * size.y);
        rectTransform.pivot = pivot;
        rectTransform.localPosition -= deltaPosition;
    }

    /// <summary>
    /// Disables the actions when this asset is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (InputActions != null)
            InputActions.Disable();
    }

    /// <summary>
    /// Turns the asset off and back on, leaving it off while ForceActivation(false) is in effect.
    /// </summary>
    public void ReloadInput()
    {
        InputActions.Disable();

        if (!_forceDisable)
            InputActions.Enable();
    }
}
