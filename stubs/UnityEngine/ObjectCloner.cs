// Part of the stand-in engine: Object.Instantiate. Copies a GameObject hierarchy and its components' fields, re-pointing
// references to objects inside the copy at their copies; other objects are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            SceneData scene = parent != null ? parent.gameObject.m_scene : SceneManager.ActiveData;
            GameObject root = CopyTree(source, scene, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform && from.GetType() == typeof(Transform))) CopyFields(from, pair.Value, map);
            }

            Transform rt = root.transform, st = source.transform;
            if (parent != null)
            {
                rt.m_parent = parent;
                parent.m_children.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            HostLoop.ActiveChanged(root, false);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, SceneData scene, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, scene);
            copy.m_activeSelf = source.m_activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            foreach (Component c in source.m_components)
            {
                if (c.m_destroyed) continue;
                if (c is Transform st)
                {
                    Transform t = copy.transform;
                    if (st.GetType() != typeof(Transform))
                    {
                        t = (Transform)Activator.CreateInstance(st.GetType(), true);
                        t.Attach(copy);
                        copy.m_components[0] = t;
                    }
                    t.localPosition = st.localPosition;
                    t.localRotation = st.localRotation;
                    t.localScale = st.localScale;
                    map[st] = t;
                    continue;
                }
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(copy);
                copy.m_components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                if (nc is MonoBehaviour mb) HostLoop.s_behaviours.Add(mb);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.m_children)
            {
                if (child.gameObject.m_destroyed) continue;
                GameObject cc = CopyTree(child.gameObject, scene, map);
                cc.transform.m_parent = copy.transform;
                copy.transform.m_children.Add(cc.transform);
            }
            return copy;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                // A script's fields are copied as Unity serializes them (public or [SerializeField]); the stand-ins'
                // own components keep all their state, as their plug-ins' serializers would.
                bool script = t.Assembly != typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || Skipped(f.FieldType)) continue;
                    if (script && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))) continue;
                    f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
                }
            }
        }

        // Delegates and collections other than arrays and List<> are not copied: the copy keeps its own initial value.
        static bool Skipped(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type)) return true;
            if (type.IsArray || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || !typeof(IEnumerable).IsAssignableFrom(type)) return false;
            return !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null stays null here, whereas Unity's serializer gives the clone an empty array or
            // List, or a new instance of a [Serializable] class, for a serialized field that was
            // left null.
            if (value == null || value is string || value is Delegate) return value;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out object copy) ? copy : o;
            if (value is Array a)
            {
                Array na = (Array)a.Clone();
                for (int i = 0; i < na.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(type);
                foreach (object item in list) nl.Add(CloneValue(item, map, depth + 1));
                return nl;
            }
            bool own = type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace != "System" && !(type.Namespace ?? "").StartsWith("System.") && depth < 8;
            // A value whose class is not [Serializable] is handed over as the same reference;
            // Unity does not serialize such a field, so its clone would keep its own initial
            // value.
            if (!own) return value;
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            object nv = type.IsValueType ? RuntimeHelpers.GetObjectValue(value) : RuntimeHelpers.GetUninitializedObject(type);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                // Every field of a nested [Serializable] class is copied here, private ones
                // included; Unity copies only its public and [SerializeField] fields.
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    object v = f.GetValue(value);
                    f.SetValue(nv, Skipped(f.FieldType) ? v : CloneValue(v, map, depth + 1));
                }
            }
            return nv;
        }

        // A ScriptableObject, material, mesh...: a copy of the object with its own arrays and collections.
        static Object CloneAsset(Object original)
        {
            // The copy starts as a member-wise copy, so every field carries over, serialized or
            // not, and arrays and collections get new containers holding the same elements;
            // Unity's Instantiate copies only the serialized data.
            Object copy = original.ShallowCopy();
            copy.Register();
            copy.name = original.name + "(Clone)";
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    object v = f.GetValue(original);
                    if (v is Array a) f.SetValue(copy, a.Clone());
                    else if (v is ICollection && !(v is Delegate)) f.SetValue(copy, CopyCollection(v));
                }
            }
            if (copy is ScriptableObject so) ScriptableObject.Awaken(so);
            return copy;
        }

        static object CopyCollection(object v)
        {
            try
            {
                return Activator.CreateInstance(v.GetType(), v);
            }
            catch (Exception)
            {
                return v;
            }
        }
    }
}
