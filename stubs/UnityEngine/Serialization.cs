// Stand-in for the Unity engine (UnityEngine): which fields count as serialized, their defaults, and copying them for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Object).Assembly;

        // Serialized fields of the type, from the most derived class down to (not including) the engine base classes.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
                return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                 && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            // Unlike Unity, private fields declared in the engine stubs themselves also count as
            // serialized, so Instantiate copies the stubs' internal state too.
            bool visible = f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.DeclaringType.Assembly == stubs;
            return visible && IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer)
                return false;
            Type elem = ElementType(t);
            if (elem != null)
                return ElementType(elem) == null && IsSerializableType(elem);
            if (t.IsGenericTypeDefinition || t.IsAbstract)
                return false;
            if (t.Assembly == stubs && t.IsValueType)
                return true;
            string ns = t.Namespace ?? "";
            return t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System");
        }

        // The element type of an array or List<T>, else null.
        internal static Type ElementType(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return t.GetGenericArguments()[0];
            return null;
        }

        // Like Unity after creating a script: serialized strings, arrays, lists and plain classes are never null.
        internal static void FillDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == stubs || f.GetValue(obj) != null)
                    continue;
                Type t = f.FieldType;
                if (t == typeof(string))
                    f.SetValue(obj, "");
                else if (t.IsArray)
                    f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (ElementType(t) != null)
                    f.SetValue(obj, Activator.CreateInstance(t));
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && depth < 6 && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    object inner = Activator.CreateInstance(t);
                    FillDefaults(inner, depth + 1);
                    f.SetValue(obj, inner);
                }
            }
        }

        internal static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            CopyFields(src, dst, map);
            if (src is Behaviour b)
                ((Behaviour)dst).enabledFlag = b.enabledFlag;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        // Copies a serialized value: references into the cloned hierarchy are re-pointed, collections and plain classes copied.
        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
                return null;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsValueType || t == typeof(string))
                return value;
            if (value is Array arr)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    copy.SetValue(CopyValue(arr.GetValue(i), map, depth), i);
                return copy;
            }
            if (ElementType(t) != null)
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, map, depth));
                return list;
            }
            // Past depth 6, or for a class without a parameterless constructor, the clone shares
            // the same object as the source rather than getting its own copy, unlike Unity, which
            // copies nested plain classes.
            if (depth > 6 || t.GetConstructor(Type.EmptyTypes) == null)
                return value;
            object inner = Activator.CreateInstance(t);
            foreach (FieldInfo f in Fields(t))
                f.SetValue(inner, CopyValue(f.GetValue(value), map, depth + 1));
            return inner;
        }
    }
}
