using UnityEngine;

/// <summary>
/// Marks a string field that holds an action name; the inspector lists the actions of the
/// InputProvider held in the named member.
/// </summary>
public class ActionReferenceAttribute : PropertyAttribute
{
    public readonly string ProviderMember;

    public ActionReferenceAttribute(string providerMember)
    {
        ProviderMember = providerMember;
    }
}
