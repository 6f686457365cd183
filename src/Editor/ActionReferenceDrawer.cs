using System;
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

        // Without a provider or its actions the field is drawn as plain text.
        if (!PopupDrawer.ReadMember(property.serializedObject.targetObject, reference.ProviderMember, MemberTypes.All, out InputProvider provider) || provider == null || provider.InputActions == null)
        {
            EditorGUI.PropertyField(position, property, label);
            return;
        }

        string[] actions = provider.InputActions.Select(x => x.name).ToArray();
        int index = EditorGUI.Popup(position, label.text, Array.IndexOf(actions, property.stringValue), actions);
        if (index >= 0)
        {
            property.stringValue = actions[index];
        }
    }
}
