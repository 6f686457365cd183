// Stand-in for the UnityEditor members the inspector drawers call: PropertyDrawer, SerializedProperty, EditorGUI, the tag list.
// UnityStub.EditorHost plays the inspector: it draws one field through the drawer registered for its attribute.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    public class GUIContent
    {
        public string text;
        public GUIContent(string text = "") => this.text = text;
    }

    public static class GUI
    {
        public static bool enabled = true;
    }
}

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CustomPropertyDrawer : Attribute
    {
        internal readonly Type Type;
        public CustomPropertyDrawer(Type type) => Type = type;
    }

    public abstract class PropertyDrawer
    {
        public PropertyAttribute attribute { get; internal set; }
        public FieldInfo fieldInfo { get; internal set; }
        /// <summary>
        /// Draws nothing here, while Unity's base OnGUI draws a label saying no GUI is implemented.
        /// </summary>
        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label) { }
    }

    public enum SerializedPropertyType { Generic, Integer, Boolean, Float, String, ObjectReference }

    public sealed class SerializedObject
    {
        public Object targetObject { get; }
        public SerializedObject(Object target) => targetObject = target;
    }

    /// <summary>One field of a target, read and written through reflection.</summary>
    public sealed class SerializedProperty
    {
        readonly FieldInfo _field;
        public SerializedObject serializedObject { get; }
        public string name => _field.Name;
        /// <summary>
        /// Any field type other than int, string, bool, float or an Object reference comes out as
        /// Generic here, unlike Unity, which also reports kinds such as Enum, Vector3 or Color.
        /// </summary>
        public SerializedPropertyType propertyType => _field.FieldType == typeof(int) ? SerializedPropertyType.Integer
            : _field.FieldType == typeof(string) ? SerializedPropertyType.String
            : _field.FieldType == typeof(bool) ? SerializedPropertyType.Boolean
            : _field.FieldType == typeof(float) ? SerializedPropertyType.Float
            : typeof(Object).IsAssignableFrom(_field.FieldType) ? SerializedPropertyType.ObjectReference : SerializedPropertyType.Generic;
        /// <summary>
        /// The getter and setter read and write the target's field at once by reflection. In Unity
        /// a set value reaches the target only after ApplyModifiedProperties on the serialized
        /// object.
        /// </summary>
        public string stringValue { get => (string)_field.GetValue(serializedObject.targetObject); set => _field.SetValue(serializedObject.targetObject, value); }
        public int intValue { get => (int)_field.GetValue(serializedObject.targetObject); set => _field.SetValue(serializedObject.targetObject, value); }

        public SerializedProperty(Object target, FieldInfo field)
        {
            serializedObject = new SerializedObject(target);
            _field = field;
        }
    }

    public static class EditorGUI
    {
        /// <summary>What the last popup listed, whether it was drawn enabled, and the entry the user picks next (null: none).</summary>
        public static string[] LastPopupOptions;
        public static bool LastFieldEnabled;
        public static int? PickedIndex;

        public static int Popup(Rect position, string label, int selectedIndex, string[] displayedOptions)
        {
            LastPopupOptions = displayedOptions;
            LastFieldEnabled = GUI.enabled;
            int index = PickedIndex ?? selectedIndex;
            PickedIndex = null;
            return index;
        }

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren = false)
        {
            LastFieldEnabled = GUI.enabled;
            return false;
        }
    }
}

namespace UnityEditorInternal
{
    public static class InternalEditorUtility
    {
        /// <summary>
        /// This is a fixed list of the built-in tags. Unity's tags reads the project's tag manager,
        /// so tags a project adds appear there too.
        /// </summary>
        public static string[] tags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
    }
}

namespace UnityStub
{
    /// <summary>Plays the inspector: draws a field through the PropertyDrawer registered for its attribute.</summary>
    public static class EditorHost
    {
        public static void DrawField(Object target, string fieldName)
        {
            var field = target.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var attribute = field.GetCustomAttributes<PropertyAttribute>(true).First();
            var drawerType = Assembly.Load("Assembly-CSharp-Editor").GetTypes()
                .First(t => t.GetCustomAttribute<UnityEditor.CustomPropertyDrawer>()?.Type == attribute.GetType());
            var drawer = (UnityEditor.PropertyDrawer)Activator.CreateInstance(drawerType);
            drawer.attribute = attribute;
            drawer.fieldInfo = field;
            drawer.OnGUI(new Rect(0, 0, 300, 18), new UnityEditor.SerializedProperty(target, field), new GUIContent(fieldName));
        }
    }
}
