/// <summary>
/// Kinds of binding: plain, a composite shape, or custom.
/// </summary>
public enum BindingType
{
    Plain,
    AxisComposite,
    Vector2Composite,
    Vector3Composite,
    OneModifier,
    TwoModifier,
    Custom
}
