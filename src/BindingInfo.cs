using UnityEngine.InputSystem;

/// <summary>
/// A binding with its type and, for a composite, its part bindings in order.
/// </summary>
public struct BindingInfo
{
    public InputBinding Binding;
    public BindingType Type;
    public InputBinding[] CompositeBindings;
}
