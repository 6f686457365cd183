/*
 * Classifies an action's bindings for icon lookup. GetBindingInfo locates a binding by equality,
 * reports a plain binding alone, walks a composite part back to its header, and gathers the parts
 * that follow a header. GetBindingType maps the header's registered composite type to a
 * BindingType. HasControlScheme tests scheme membership on a plain binding, or on a composite's
 * first part.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public static class InputUtility
{
    public static int StrictBindingIndex(this InputAction action, InputBinding binding)
    {
        // Index of the first binding equal to the given one under InputBinding.Equals, or -1.
        return action.bindings.IndexOf(x => x.Equals(binding));
    }

    public static BindingInfo GetBindingInfo(this InputAction action, InputBinding binding)
    {
        int bindingIndex = action.StrictBindingIndex(binding);

        if (bindingIndex < 0)
            throw new("Binding " + binding.name + " is not part of action " + action.name);

        if (!binding.isComposite && !binding.isPartOfComposite)
        {
            return new()
            {
                Binding = binding,
                Type = BindingType.Plain,
                CompositeBindings = Array.Empty<InputBinding>(),
            };
        }

        if (binding.isPartOfComposite)
        {
            int i = bindingIndex;

            // Walks back to the nearest header: for bindings [WASD header, up, down, left, right],
            // starting at "left" (index 3) it stops at 0 and recurses on the header.
            while (i > 0 && !action.bindings[i].isComposite)
                i--;

            // Reaching index 0 without a composite means the part has no header above it.
            if (i == 0 && !action.bindings[0].isComposite)
                throw new("Could not find parent composite for binding: " + binding.name);

            return action.GetBindingInfo(action.bindings[i]);
        }

        var list = new List<InputBinding>();
        int n = bindingIndex + 1;

        // Gathers the consecutive parts after the header until a non-part binding or the end; in
        // the WASD example that is indices 1 to 4.
        while (n < action.bindings.Count && action.bindings[n].isPartOfComposite)
            list.Add(action.bindings[n++]);

        return new()
        {
            Binding = binding,
            Type = GetBindingType(binding),
            CompositeBindings = list.ToArray(),
        };
    }

    /// <summary>
    /// Intended for composite headers: the header's path names a registered composite, while a
    /// part's path names a control and so comes back Custom. ButtonWithOneModifier and
    /// ButtonWithTwoModifiers share types with OneModifier and TwoModifiers, and any unlisted
    /// composite also gives Custom.
    /// </summary>
    public static BindingType GetBindingType(InputBinding binding)
    {
        if (!binding.isComposite && !binding.isPartOfComposite)
            return BindingType.Plain;

        var composite = InputSystem.TryGetBindingComposite(binding.effectivePath);
        if (composite != null)
        {
            if (composite == typeof(UnityEngine.InputSystem.Composites.AxisComposite))
                return BindingType.AxisComposite;
            else if (composite == typeof(UnityEngine.InputSystem.Composites.Vector2Composite))
                return BindingType.Vector2Composite;
            else if (composite == typeof(UnityEngine.InputSystem.Composites.Vector3Composite))
                return BindingType.Vector3Composite;
            else if (composite == typeof(UnityEngine.InputSystem.Composites.OneModifierComposite))
                return BindingType.OneModifier;
            else if (composite == typeof(UnityEngine.InputSystem.Composites.TwoModifiersComposite))
                return BindingType.TwoModifier;
            else if (composite == typeof(UnityEngine.InputSystem.Composites.ButtonWithOneModifier))
                return BindingType.OneModifier;
            else if (composite == typeof(UnityEngine.InputSystem.Composites.ButtonWithTwoModifiers))
                return BindingType.TwoModifier;
        }

        return BindingType.Custom;
    }

    /// <summary>
    /// Membership is a case-insensitive substring test on the groups string, so groups
    /// "Keyboard&amp;Mouse;Gamepad" contain "Gamepad", and a scheme whose group name is part of a
    /// longer name also matches. A composite is judged by its first part alone and needs at least
    /// one part.
    /// </summary>
    public static bool HasControlScheme(this InputAction action, InputBinding binding, InputControlScheme scheme)
    {
        var info = action.GetBindingInfo(binding);

        if (info.Type != BindingType.Plain)
        {
            return info.CompositeBindings[0].groups.Contains(scheme.bindingGroup, StringComparison.OrdinalIgnoreCase);
        }
        else
        {
            return binding.groups.Contains(scheme.bindingGroup, StringComparison.OrdinalIgnoreCase);
        }
    }
}
