using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Draws an action name field as a popup of the actions of the InputProvider held in the member
/// that the attribute names.
/// </summary>
[CustomPropertyDrawer(typeof(ActionReferenceAttribute))]
public class ActionReferenceDrawer : PropertyDrawer
{
    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
    {
        var reference = (ActionReferenceAttribute)attribute;
        PopupDrawer.ReadMember(property.serializedObject.targetObject, reference.ProviderMember, MemberTypes.All, out InputProvider provider);

        // Without a provider or its actions the field is drawn as plain text.
        string[] actions = provider == null || provider.InputActions == null ? null : provider.InputActions.Select(x => x.name).ToArray();
        PopupDrawer.Draw(position, property, label, actions);
    }
}
