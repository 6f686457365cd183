using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;

/// <summary>
/// Draws a string field as a popup of the strings the named member returns, or an int field as a
/// popup of their indices.
/// </summary>
[CustomPropertyDrawer(typeof(PopupAttribute))]
public class PopupDrawer : PropertyDrawer
{
    public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
    {
        var popup = (PopupAttribute)attribute;
        string[] options = InternalEditorUtility.tags;
        if (popup.Member != "$Tags")
        {
            ReadMember(property.serializedObject.targetObject, popup.Member, popup.Type, out options);
        }

        Draw(position, property, label, options);
    }

    /// <summary>
    /// Draws the popup and writes the pick back: the index for an int field, else the string. Without
    /// options the field is drawn as it is.
    /// </summary>
    public static void Draw(Rect position, SerializedProperty property, GUIContent label, string[] options)
    {
        if (options == null)
        {
            EditorGUI.PropertyField(position, property, label);
            return;
        }

        if (property.propertyType == SerializedPropertyType.Integer)
        {
            property.intValue = EditorGUI.Popup(position, label.text, property.intValue, options);
            return;
        }

        int index = EditorGUI.Popup(position, label.text, Array.IndexOf(options, property.stringValue), options);
        if (index >= 0)
        {
            property.stringValue = options[index];
        }
    }

    /// <summary>
    /// Reads the target's named field, property or method, of the given member types, as a T.
    /// </summary>
    public static bool ReadMember<T>(object target, string name, MemberTypes types, out T value)
    {
        MemberInfo member = target.GetType()
            .GetMember(name, types, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .FirstOrDefault();

        value = default;
        return member != null && ReflectionUtility.GetMemberInfoValue(target, member, out value);
    }
}
