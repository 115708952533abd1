// Stand-in for what Unity's serializer gives a component loaded with a scene: a serialized array, List, string or
// [Serializable] class field that the scene left empty is an empty array, list, string or new instance, never null.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Nested [Serializable] class fields are filled to a depth of 7 at most here (eight levels
    /// counting the component), while Unity's serializer stops at its depth limit of 10.
    /// </summary>
    internal static class SerializedDefaults
    {
        const int MaxDepth = 7;

        internal static void Fill(object target, int depth = 0)
        {
            if (depth > MaxDepth) return;
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), true)) || field.IsNotSerialized || field.IsInitOnly) continue;
                    object value = field.GetValue(target);
                    Type t = field.FieldType;
                    if (value == null) value = Empty(t);
                    if (value == null) continue;
                    field.SetValue(target, value);
                    if (IsSerializableClass(t)) Fill(value, depth + 1);
                }
            }
        }

        static object Empty(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray && t.GetArrayRank() == 1) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (IsSerializableClass(t)) return Activator.CreateInstance(t, true);
            return null;
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace != "System" && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }
    }
}
