// Stand-in for Unity's Resources: text assets are read from HostLoop.ResourcesFolder; any other missing asset loads as a
// blank placeholder of the asked type named by its path, the same object for the same path and type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();
        static readonly string[] s_textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        internal static void Reset() { s_loaded.Clear(); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_loaded.TryGetValue((path, systemTypeInstance), out Object found) && found != null) return found;
            Object asset = ReadText(path, systemTypeInstance) ?? Placeholder(path, systemTypeInstance);
            if (asset != null)
            {
                asset.name = path;
                s_loaded[(path, systemTypeInstance)] = asset;
            }
            return asset;
        }

        static Object ReadText(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            foreach (string ext in s_textExtensions)
            {
                string file = Path.Combine(HostLoop.ResourcesFolder ?? "", path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file));
            }
            // With no file found, a TextAsset request gets an empty TextAsset here, where Unity's
            // Load gives null.
            return type == typeof(TextAsset) ? new TextAsset("") : null;
        }

        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject)) return HostLoop.CreatePrefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                GameObject prefab = HostLoop.CreatePrefab(path);
                return type == typeof(Transform) ? prefab.transform : prefab.AddComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return type.IsAbstract ? null : ScriptableObject.CreateInstance(type);
            if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            return (Object)Activator.CreateInstance(type, true);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Snapshot(typeof(T)).ConvertAll(o => (T)o).ToArray();
        }

        /// <summary>
        /// Does nothing here, so the asset stays in the cache; Unity's UnloadAsset frees it from
        /// memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }
}
