// Stand-in for the Unity engine (UnityEngine): builds prefab assets from the text descriptions under Resources (*.prefab) and fills empty fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class PrefabLoader
    {
        class Node
        {
            public string name;
            public string[] components;
            public int indent, line;
            public GameObject go;
            public readonly List<Node> children = new List<Node>();
            public readonly List<Setting> settings = new List<Setting>();
        }

        class Setting
        {
            public string key, value;
            public int line;
            public bool done;
        }

        static readonly Regex assignment = new Regex(@"^([A-Za-z_][A-Za-z0-9_]*)\s*=\s*(.*)$");
        static readonly Regex count = new Regex(@"^\[\s*(\d+)\s*\]$");
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        internal static void Clear() { prefabs.Clear(); }

        // Loads Resources/<path>.prefab as a prefab asset (outside the scene, never awakened); cached per path.
        internal static GameObject Load(string path)
        {
            if (prefabs.TryGetValue(path, out GameObject known))
                return known;
            string file = Path.Combine(Resources.Root, path + ".prefab");
            Node root = Parse(File.ReadAllLines(file), path);
            if (root == null)
                return null;
            bool wasBuilding = Engine.buildingAsset;
            Engine.buildingAsset = true;
            try
            {
                Create(root, null, path);
                prefabs[path] = root.go;
                var all = new List<Node>();
                Flatten(root, all);
                foreach (Node n in all)
                    foreach (Setting s in n.settings)
                        if (count.IsMatch(s.value.Trim()))
                            s.done = FillCount(n.go, s.key, int.Parse(count.Match(s.value.Trim()).Groups[1].Value), root.go, path, s.line);
                foreach (Node n in all)
                {
                    var skip = new HashSet<string>();
                    foreach (Setting s in n.settings)
                        skip.Add(s.key);
                    Fill(n.go, skip);
                }
                foreach (Node n in all)
                    foreach (Setting s in n.settings)
                        if (!s.done)
                            Set(n.go, s.key, s.value, root.go, path + ":" + s.line);
            }
            finally
            {
                Engine.buildingAsset = wasBuilding;
            }
            return root.go;
        }

        static Node Parse(string[] lines, string path)
        {
            Node root = null;
            var stack = new List<Node>();
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i].Replace("\t", "  ").TrimEnd();
                string text = raw.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                    continue;
                int indent = raw.Length - raw.TrimStart().Length;
                while (stack.Count > 0 && stack[stack.Count - 1].indent >= indent)
                    stack.RemoveAt(stack.Count - 1);
                Node owner = stack.Count > 0 ? stack[stack.Count - 1] : null;
                Match m = assignment.Match(text);
                if (m.Success)
                {
                    if (owner == null)
                        Debug.LogError(path + ":" + (i + 1) + ": a value outside any object");
                    else
                        owner.settings.Add(new Setting { key = m.Groups[1].Value, value = m.Groups[2].Value.Trim(), line = i + 1 });
                    continue;
                }
                int colon = text.IndexOf(':');
                var node = new Node
                {
                    name = (colon < 0 ? text : text.Substring(0, colon)).Trim(),
                    components = colon < 0 ? new string[0] : Array.FindAll(Array.ConvertAll(text.Substring(colon + 1).Split(','), s => s.Trim()), s => s.Length > 0),
                    indent = indent,
                    line = i + 1
                };
                if (owner != null)
                    owner.children.Add(node);
                else if (root == null)
                    root = node;
                else
                {
                    Debug.LogError(path + ":" + (i + 1) + ": a prefab has one root object");
                    continue;
                }
                stack.Add(node);
            }
            return root;
        }

        static void Create(Node n, Transform parent, string path)
        {
            n.go = new GameObject(n.name);
            if (parent != null)
                n.go.transform.SetParent(parent, false);
            foreach (string c in n.components)
            {
                Type t = Resources.FindType(c, typeof(Component));
                if (t == null)
                    Debug.LogError(path + ":" + n.line + ": unknown component " + c);
                else if (n.go.GetComponent(t) == null || typeof(Transform).IsAssignableFrom(t))
                    n.go.AddComponent(t);
            }
            foreach (Node child in n.children)
                Create(child, n.go.transform, path);
        }

        static void Flatten(Node n, List<Node> all)
        {
            all.Add(n);
            foreach (Node c in n.children)
                Flatten(c, all);
        }

        // Gives every empty GameObject/Transform/component field of go's components a blank child named after the
        // field (an existing child of that name is used), one level down only.
        public static void FillEmptyFields(GameObject go) { Fill(go, new HashSet<string>()); }

        /// <summary>
        /// Unity leaves an unassigned object reference field of a prefab null; this loader differs:
        /// every GameObject, Transform or concrete component field not named in the description
        /// gets a blank child object named after the field, so scripts in these prefabs do not find
        /// such fields null.
        /// </summary>
        static void Fill(GameObject go, HashSet<string> skip)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is Transform)
                    continue;
                foreach (FieldInfo f in Serialization.Fields(c.GetType()))
                {
                    if (skip.Contains(f.Name) || f.DeclaringType.Assembly == typeof(Object).Assembly || !Fillable(f.FieldType))
                        continue;
                    if (f.GetValue(c) as Object != null)
                        continue;
                    f.SetValue(c, Blank(go, f.Name, f.FieldType));
                }
            }
        }

        static bool Fillable(Type t)
        {
            return t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Component));
        }

        // A child called childName carrying a component of the given type; gives the GameObject, Transform or component.
        static Object Blank(GameObject parent, string childName, Type type)
        {
            Transform child = parent.transform.Find(childName);
            if (child == null)
            {
                var go = new GameObject(childName);
                go.transform.SetParent(parent.transform, false);
                child = go.transform;
            }
            if (type == typeof(GameObject))
                return child.gameObject;
            return child.gameObject.GetComponent(type) ?? child.gameObject.AddComponent(type);
        }

        static bool FillCount(GameObject go, string key, int n, GameObject root, string path, int line)
        {
            Component owner;
            Type type = MemberType(go, key, out owner);
            Type elem = type == null ? null : Serialization.ElementType(type);
            if (elem == null || elem.IsPrimitive || elem.IsEnum || elem == typeof(string) || elem == typeof(decimal))
                return false;
            var items = new ArrayList();
            for (int i = 0; i < n; i++)
            {
                if (Fillable(elem))
                    items.Add(Blank(go, key + i, elem));
                else if (typeof(Object).IsAssignableFrom(elem) || elem.GetConstructor(Type.EmptyTypes) == null)
                    items.Add(null);
                else
                {
                    object o = Activator.CreateInstance(elem);
                    Serialization.FillDefaults(o, 1);
                    items.Add(o);
                }
            }
            SetMember(owner, key, MakeCollection(type, elem, items));
            return true;
        }

        // Sets a member of go the way a prefab description does: the object's own name/active/tag/layer/transform
        // values, else the first component having that field or property. @paths are looked up from go's root.
        public static bool SetValue(GameObject go, string member, string value)
        {
            return Set(go, member, value, go.transform.root.gameObject, go.name);
        }

        static bool Set(GameObject go, string key, string raw, GameObject root, string where)
        {
            try
            {
                switch (key)
                {
                    case "name": go.name = (string)Convert(raw, typeof(string), go, root); return true;
                    case "active": go.SetActive((bool)Convert(raw, typeof(bool), go, root)); return true;
                    case "tag": go.tag = (string)Convert(raw, typeof(string), go, root); return true;
                    case "layer":
                        int layer;
                        go.layer = int.TryParse(raw, out layer) ? layer : LayerMask.NameToLayer((string)Convert(raw, typeof(string), go, root));
                        return true;
                    case "position": go.transform.position = (Vector3)Convert(raw, typeof(Vector3), go, root); return true;
                    case "localPosition": go.transform.localPosition = (Vector3)Convert(raw, typeof(Vector3), go, root); return true;
                    case "localScale": go.transform.localScale = (Vector3)Convert(raw, typeof(Vector3), go, root); return true;
                    case "localEulerAngles": go.transform.localEulerAngles = (Vector3)Convert(raw, typeof(Vector3), go, root); return true;
                }
                Component owner;
                Type type = MemberType(go, key, out owner);
                if (type == null)
                    throw new Exception("no component of " + go.name + " has a member " + key);
                SetMember(owner, key, Convert(raw, type, go, root));
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(where + ": " + key + " = " + raw + ": " + (e is TargetInvocationException ? e.InnerException.Message : e.Message));
                return false;
            }
        }

        static Type MemberType(GameObject go, string key, out Component owner)
        {
            foreach (Component c in go.components)
            {
                if (c is Transform)
                    continue;
                owner = c;
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(key, Members | BindingFlags.DeclaredOnly);
                    if (f != null && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        return f.FieldType;
                    PropertyInfo p = t.GetProperty(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (p != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                        return p.PropertyType;
                }
            }
            owner = null;
            return null;
        }

        static void SetMember(Component owner, string key, object value)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(key, Members | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(owner, value);
                    return;
                }
                PropertyInfo p = t.GetProperty(key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null)
                {
                    p.SetValue(owner, value);
                    return;
                }
            }
        }

        static object MakeCollection(Type type, Type elem, IList items)
        {
            if (type.IsArray)
            {
                Array arr = Array.CreateInstance(elem, items.Count);
                for (int i = 0; i < items.Count; i++)
                    arr.SetValue(items[i], i);
                return arr;
            }
            var list = (IList)Activator.CreateInstance(type);
            foreach (object o in items)
                list.Add(o);
            return list;
        }

        // Converts a description value to the member's type.
        static object Convert(string raw, Type type, GameObject self, GameObject root)
        {
            raw = raw.Trim();
            Type under = Nullable.GetUnderlyingType(type);
            if (under != null)
                return raw == "null" ? null : Convert(raw, under, self, root);
            if (type == typeof(string))
                return raw == "null" ? null : Unquote(raw);
            if (raw == "null" && !type.IsValueType)
                return null;
            if (type == typeof(bool))
                return bool.Parse(raw);
            if (type.IsEnum)
                return Enum.Parse(type, Unquote(raw).Replace('|', ','), true);
            if (type.IsPrimitive || type == typeof(decimal))
                return System.Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color) || type == typeof(Quaternion))
            {
                float[] v = Array.ConvertAll(raw.Trim('(', ')').Split(','), s => float.Parse(s.Trim(), CultureInfo.InvariantCulture));
                float x = v[0], y = v.Length > 1 ? v[1] : 0f, z = v.Length > 2 ? v[2] : 0f, w = v.Length > 3 ? v[3] : 0f;
                if (type == typeof(Vector2))
                    return new Vector2(x, y);
                if (type == typeof(Vector3))
                    return new Vector3(x, y, z);
                if (type == typeof(Vector4))
                    return new Vector4(x, y, z, w);
                if (type == typeof(Color))
                    return new Color(x, y, z, v.Length > 3 ? w : 1f);
                return v.Length > 3 ? new Quaternion(x, y, z, w) : Quaternion.Euler(x, y, z);
            }
            if (type == typeof(LayerMask))
                return (LayerMask)int.Parse(raw, CultureInfo.InvariantCulture);
            Type elem = Serialization.ElementType(type);
            if (elem != null)
            {
                if (!raw.StartsWith("[") || !raw.EndsWith("]"))
                    throw new FormatException("expected [a, b, ...]");
                var items = new ArrayList();
                foreach (string part in SplitTopLevel(raw.Substring(1, raw.Length - 2)))
                    items.Add(Convert(part, elem, self, root));
                return MakeCollection(type, elem, items);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                GameObject target;
                if (raw.StartsWith("@"))
                    target = Resolve(raw.Substring(1).Trim(), self, root);
                else if (raw.StartsWith("prefab:"))
                {
                    string prefabPath = raw.Substring(7).Trim();
                    target = Resources.Load(prefabPath, typeof(GameObject)) as GameObject;
                    if (target == null)
                        throw new Exception("no prefab " + prefabPath);
                }
                else
                    return Resources.Load(Unquote(raw), type);
                if (type == typeof(GameObject) || type == typeof(Object))
                    return target;
                Component c = target.GetComponent(type);
                if (c == null)
                    throw new Exception(target.name + " has no " + type.Name);
                return c;
            }
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public))
                if (m.Name == "op_Implicit" && m.ReturnType == type)
                {
                    Type from = m.GetParameters()[0].ParameterType;
                    if (from.IsPrimitive || from == typeof(string))
                        return m.Invoke(null, new[] { Convert(raw, from, self, root) });
                }
            throw new FormatException("cannot set a " + type.Name + " from text");
        }

        static GameObject Resolve(string path, GameObject self, GameObject root)
        {
            if (path == ".")
                return self;
            if (path.Length == 0)
                return root;
            Transform t = root.transform.Find(path);
            int slash = path.IndexOf('/');
            if (t == null && path == root.name)
                t = root.transform;
            if (t == null && slash > 0 && path.Substring(0, slash) == root.name)
                t = root.transform.Find(path.Substring(slash + 1));
            if (t == null)
                throw new Exception("no object @" + path);
            return t.gameObject;
        }

        static string Unquote(string s)
        {
            if (s.Length < 2 || s[0] != '"' || s[s.Length - 1] != '"')
                return s;
            var sb = new StringBuilder();
            for (int i = 1; i < s.Length - 1; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length - 1)
                {
                    c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        // Splits on commas that are outside quotes, brackets and parentheses.
        static List<string> SplitTopLevel(string s)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && quoted)
                    i++;
                else if (c == '"')
                    quoted = !quoted;
                else if (!quoted && (c == '(' || c == '['))
                    depth++;
                else if (!quoted && (c == ')' || c == ']'))
                    depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    parts.Add(s.Substring(start, i - start));
                    start = i + 1;
                }
            }
            if (s.Trim().Length > 0)
                parts.Add(s.Substring(start));
            return parts;
        }
    }
}
