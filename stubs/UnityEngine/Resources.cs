// Stand-in for the Unity engine (UnityEngine): Resources.Load from the Resources folder beside the program, and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        /// <summary>
        /// Unity accepts more text asset extensions than these four, such as .xml, .html and .yaml;
        /// any other extension here is not found as a TextAsset.
        /// </summary>
        static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".bytes" };

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object), false); }
        public static Object Load(string path, Type systemTypeInstance) { return Load(path, systemTypeInstance, systemTypeInstance != typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T), true); }

        internal static void Clear()
        {
            cache.Clear();
            PrefabLoader.Clear();
        }

        static Object Load(string path, Type type, bool placeholder)
        {
            string key = path + "|" + type.FullName;
            if (cache.TryGetValue(key, out Object cached) && cached != null)
                return cached;
            Object found = Find(path, type);
            // Unity's Resources.Load gives null for a path with no asset; here a typed load of a
            // concrete non-component, non-GameObject, non-TextAsset type instead makes a blank
            // instance named after the file.
            if (found == null && placeholder && type != typeof(GameObject) && type != typeof(TextAsset) && !type.IsAbstract
                && !typeof(Component).IsAssignableFrom(type))
            {
                found = Blank(type);
                found.name = Path.GetFileName(path);
            }
            if (found != null)
                cache[key] = found;
            return found;
        }

        // A blank instance; a type without a parameterless constructor gets nulls/defaults for its arguments.
        static Object Blank(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return (Object)Activator.CreateInstance(type, true);
            ConstructorInfo ctor = type.GetConstructors()[0];
            return (Object)ctor.Invoke(Array.ConvertAll(ctor.GetParameters(), p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null));
        }

        static Object Find(string path, Type type)
        {
            string file = Path.Combine(Root, path);
            if (File.Exists(file + ".prefab") && (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)))
            {
                GameObject prefab = PrefabLoader.Load(path);
                if (prefab == null || type.IsAssignableFrom(typeof(GameObject)))
                    return prefab;
                return prefab.GetComponent(type);
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
                foreach (string ext in textExtensions)
                    if (File.Exists(file + ext))
                        return new TextAsset(File.ReadAllBytes(file + ext)) { name = Path.GetFileName(path) };
            // Unity restores an .asset file's saved field values; here only the type named on the
            // file's first line is read, and the instance is blank.
            if (File.Exists(file + ".asset"))
            {
                string typeName = File.ReadAllLines(file + ".asset")[0].Trim();
                Type assetType = FindType(typeName, typeof(Object));
                if (assetType == null)
                {
                    Debug.LogError("Resources: unknown type " + typeName + " in " + path + ".asset");
                    return null;
                }
                if (type.IsAssignableFrom(assetType))
                {
                    Object asset = Blank(assetType);
                    asset.name = Path.GetFileName(path);
                    return asset;
                }
            }
            return null;
        }

        // A loaded type with this name (or full name) deriving from baseType; the program's folder is searched too.
        internal static Type FindType(string name, Type baseType)
        {
            string key = name + "|" + baseType.FullName;
            if (typeCache.TryGetValue(key, out Type cached))
                return cached;
            Type found = Search(name, baseType);
            if (found == null)
            {
                foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try
                    {
                        Assembly.LoadFrom(dll);
                    }
                    catch (Exception)
                    {
                    }
                found = Search(name, baseType);
            }
            return typeCache[key] = found;
        }

        static Type Search(string name, Type baseType)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                    if ((t.Name == name || t.FullName == name) && baseType.IsAssignableFrom(t) && !t.IsGenericTypeDefinition)
                        return t;
            }
            return null;
        }
    }
}
