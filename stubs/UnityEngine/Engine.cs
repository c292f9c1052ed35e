// Stand-in for the Unity engine (UnityEngine): the scene, the frame loop, life-cycle messages, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static bool buildingAsset;
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Component> live = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static IEnumerable<GameObject> rootObjects { get { return roots.ToArray(); } }

        internal static Component[] LiveComponents() { return live.ToArray(); }

        // One frame of the game loop.
        public static void RunFrame(float deltaTime)
        {
            // Unity also runs FixedUpdate and its physics steps each frame; this loop sends only
            // Start, Update and LateUpdate to behaviours, so FixedUpdate methods are never called.
            Time.Advance(deltaTime);
            Component[] comps = live.ToArray();
            foreach (Component c in comps)
                if (c.enableCalled && !c.started && !c.destroyed && c is MonoBehaviour)
                    CallStart(c);
            foreach (Component c in comps)
                if (c.enableCalled && !c.destroyed && c is MonoBehaviour)
                {
                    if (!c.started)
                        CallStart(c);
                    Send(c, "Update");
                }
            Scheduler.RunCoroutines(false);
            Scheduler.RunInvokes();
            // Real LeanTween and MEC are driven by the Update of their own MonoBehaviour; here the
            // frame loop calls them directly, after coroutines and invokes and before LateUpdate,
            // so their place in the frame is fixed rather than set by script order.
            LeanTween.UpdateAll(Time.deltaTime);
            MovementEffects.Timing.UpdateAll();
            LWFSprite.UpdateAll(Time.deltaTime);
            foreach (Component c in live.ToArray())
                if (c.enableCalled && c.started && !c.destroyed && c is MonoBehaviour)
                    Send(c, "LateUpdate");
            Scheduler.RunCoroutines(true);
            ProcessDestroys();
        }

        // Destroys the whole scene and clears every static engine and plug-in state.
        public static void Reset()
        {
            foreach (GameObject go in roots.ToArray())
                DestroyNow(go);
            roots.Clear();
            live.Clear();
            pendingDestroy.Clear();
            Scheduler.Clear();
            LeanTween.Clear();
            MovementEffects.Timing.Clear();
            LWFSprite.Clear();
            Resources.Clear();
            TouchScreenKeyboard.Clear();
            Time.Clear();
            buildingAsset = false;
        }

        // Sends OnApplicationPause(paused) to every live behaviour.
        public static void SendApplicationPause(bool paused)
        {
            foreach (Component c in live.ToArray())
                if (c is MonoBehaviour && !c.destroyed && c.awoken)
                    SendWithArg(c, "OnApplicationPause", paused);
        }

        // Sends OnApplicationQuit to every live behaviour.
        public static void SendApplicationQuit()
        {
            foreach (Component c in live.ToArray())
                if (c is MonoBehaviour && !c.destroyed && c.awoken)
                    Send(c, "OnApplicationQuit");
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.isAsset && !go.destroyed && !roots.Contains(go))
                roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) { roots.Remove(go); }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (!go.isAsset)
                live.Add(c);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.tr is RectTransform))
                    SwapTransform(go, new RectTransform());
                return go.tr;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null)
                    AddComponent(go, req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour)
                Serialization.FillDefaults(c, 0);
            Attach(go, c);
            if (!go.isAsset)
                RefreshComponent(c);
            return c;
        }

        internal static void SwapTransform(GameObject go, Transform n)
        {
            Transform old = go.tr;
            n.lp = old.lp;
            n.lr = old.lr;
            n.ls = old.ls;
            n.parentT = old.parentT;
            if (old.parentT != null)
                old.parentT.children[old.parentT.children.IndexOf(old)] = n;
            foreach (Transform ch in old.children)
            {
                ch.parentT = n;
                n.children.Add(ch);
            }
            n.go = go;
            go.components[go.components.IndexOf(old)] = n;
            int i = live.IndexOf(old);
            if (i >= 0)
                live[i] = n;
            go.tr = n;
            old.destroyed = true;
        }

        // Brings every component under go in line with its active state: Awake, OnEnable, OnDisable.
        internal static void Refresh(GameObject go)
        {
            if (go == null || go.isAsset)
                return;
            foreach (Component c in go.components.ToArray())
                RefreshComponent(c);
            foreach (Transform child in go.tr.children.ToArray())
                Refresh(child.gameObject);
        }

        internal static void RefreshComponent(Component c)
        {
            if (c.destroyed || c.go == null || c.go.isAsset)
                return;
            bool active = c.go.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                active = !c.destroyed && c.go.activeInHierarchy;
            }
            bool want = active && (!(c is Behaviour b) || b.enabledFlag);
            if (want && !c.enableCalled)
            {
                c.enableCalled = true;
                Send(c, "OnEnable");
            }
            else if (!want && c.enableCalled)
            {
                c.enableCalled = false;
                Send(c, "OnDisable");
            }
            if (!active && c is MonoBehaviour mb)
                Scheduler.Stop(mb, r => true);
        }

        static void CallStart(Component c)
        {
            c.started = true;
            if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb)
                Scheduler.Start(mb, routine, null);
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methodCache.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
            methodCache[key] = found;
            return found;
        }

        internal static object Send(Component c, string message)
        {
            MethodInfo m = FindMethod(c.GetType(), message, 0);
            return m == null ? null : Call(c, m, null);
        }

        internal static void SendWithArg(Component c, string message, object arg)
        {
            MethodInfo m = FindMethod(c.GetType(), message, 1);
            if (m != null)
                Call(c, m, new[] { arg });
            else if ((m = FindMethod(c.GetType(), message, 0)) != null)
                Call(c, m, null);
        }

        // Calls a method by name (private too), with the argument if it takes one.
        internal static object CallByName(Component c, string methodName, object arg, bool logMissing)
        {
            MethodInfo m = FindMethod(c.GetType(), methodName, 1);
            if (m != null && (arg != null || !m.GetParameters()[0].ParameterType.IsValueType))
                return Call(c, m, new[] { arg });
            m = FindMethod(c.GetType(), methodName, 0);
            if (m != null)
                return Call(c, m, null);
            if (logMissing)
                Debug.LogError("Method " + c.GetType().Name + "." + methodName + " not found");
            return null;
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj == null)
                return;
            GameObject owner = obj as GameObject ?? (obj as Component)?.go;
            if (owner != null && owner.isAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void ProcessDestroys()
        {
            foreach (var entry in pendingDestroy.ToArray())
                if (entry.Value <= Time.time)
                {
                    pendingDestroy.Remove(entry);
                    DestroyNow(entry.Key);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go, all);
                var comps = new List<Component>();
                foreach (GameObject g in all)
                    comps.AddRange(g.components);
                foreach (Component c in comps)
                    if (c.enableCalled && !c.destroyed)
                    {
                        c.enableCalled = false;
                        Send(c, "OnDisable");
                    }
                foreach (Component c in comps)
                    if (c.awoken && !c.destroyed)
                        Send(c, "OnDestroy");
                foreach (Component c in comps)
                    Forget(c);
                foreach (GameObject g in all)
                    g.destroyed = true;
                if (go.tr.parentT != null)
                    go.tr.parentT.children.Remove(go.tr);
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform of " + c.name + " is not allowed");
                    return;
                }
                if (c.enableCalled)
                {
                    c.enableCalled = false;
                    Send(c, "OnDisable");
                }
                if (c.awoken)
                    Send(c, "OnDestroy");
                Forget(c);
                c.go.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.tr.children)
                Collect(child.gameObject, all);
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            live.Remove(c);
            if (c is MonoBehaviour mb)
            {
                Scheduler.Stop(mb, r => true);
                Scheduler.CancelInvoke(mb, null);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serialization.CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Vector3 wp = src.tr.position, ws = src.tr.lossyScale;
            Quaternion wr = src.tr.rotation;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            bool wasBuilding = buildingAsset;
            buildingAsset = false;
            GameObject clone;
            try
            {
                clone = CloneTree(src, map, pairs);
            }
            finally
            {
                buildingAsset = wasBuilding;
            }
            foreach (var p in pairs)
                Serialization.CopyComponent(p.Key, p.Value, map);
            clone.name = src.name + "(Clone)";
            if (parent != null)
            {
                roots.Remove(clone);
                clone.tr.parentT = parent;
                parent.children.Add(clone.tr);
                if (worldSpace && !hasPose)
                {
                    clone.tr.position = wp;
                    clone.tr.rotation = wr;
                }
            }
            else
            {
                clone.tr.lp = wp;
                clone.tr.lr = wr;
                clone.tr.ls = ws;
            }
            if (hasPose)
            {
                clone.tr.position = position;
                clone.tr.rotation = rotation;
            }
            Refresh(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            if (src.tr is RectTransform)
                SwapTransform(go, new RectTransform());
            go.tag = src.tag;
            go.layer = src.layer;
            go.selfActive = src.selfActive;
            go.tr.lp = src.tr.lp;
            go.tr.lr = src.tr.lr;
            go.tr.ls = src.tr.ls;
            map[src] = go;
            map[src.tr] = go.tr;
            pairs.Add(new KeyValuePair<Component, Component>(src.tr, go.tr));
            foreach (Component c in src.components)
            {
                if (c is Transform)
                    continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.tr.children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                roots.Remove(cc);
                cc.tr.parentT = go.tr;
                go.tr.children.Add(cc.tr);
            }
            return go;
        }
    }
}
