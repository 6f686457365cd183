using System.Reflection;
using UnityEngine;

/// <summary>
/// Shows a field as a popup filled from the named field, property or method of the target;
/// "$Tags" lists the project's tags.
/// </summary>
public class PopupAttribute : PropertyAttribute
{
    public readonly string Member;
    public readonly MemberTypes Type;

    public PopupAttribute(string member, MemberTypes type = MemberTypes.Method)
    {
        Member = member;
        Type = type;
    }
}
