/*
 * Reads a value of an exact type from a field, property or parameterless method given by
 * reflection. It handles static and instance members alike and reports through its return value
 * whether the member fit.
 */
using System;
using System.Reflection;

public static class ReflectionUtility
{
    public static bool GetMemberInfoValue<T>(object obj, MemberInfo info, out T value)
    {
        value = default;
        switch (info.MemberType)
        {
            case MemberTypes.Field:
                var field = (FieldInfo)info;
                // The type must match T exactly. An int field read as object fails and falls
                // through to false.
                if (field.FieldType == typeof(T))
                {
                    // Const and static fields are read without an instance.
                    if(field.IsStatic || field.IsLiteral) value = (T)field.GetValue(null);
                    else value = (T)field.GetValue(obj);
                    return true;
                }
                break;
            case MemberTypes.Property:
                var prop = (PropertyInfo)info;
                if (prop.PropertyType == typeof(T))
                {
                    if (prop.GetMethod.IsStatic) value = (T)prop.GetValue(null);
                    else value = (T)prop.GetValue(obj);
                    return true;
                }
                break;
            case MemberTypes.Method:
                var method = (MethodInfo)info;
                // Only methods with no parameters can be invoked here.
                if (method.ReturnType == typeof(T) && method.GetParameters().Length == 0)
                {
                    if (method.IsStatic) value = (T)method.Invoke(null, Array.Empty<object>());
                    else value = (T)method.Invoke(obj, Array.Empty<object>());
                    return true;
                }
                break;
        }
        // Events, other member kinds and type mismatches end here, with value left at default.
        return false;
    }
}
