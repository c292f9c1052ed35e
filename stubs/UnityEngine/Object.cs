// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] readonly int id = ++nextId;
        [NonSerialized] string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other)
        {
            if (other == null)
                return IsNull(this);
            return other is Object o && this == o;
        }

        public override int GetHashCode() { return id; }

        public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, false, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Transform parent) { return Instantiate(original, parent, false); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Engine.Instantiate(original, parent, instantiateInWorldSpace, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, null, true, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Instantiate(original, parent, true, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Component c in Engine.LiveComponents())
                if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
                    return c;
            if (type == typeof(GameObject))
                foreach (Component c in Engine.LiveComponents())
                    if (c is Transform && c.gameObject.activeInHierarchy)
                        return c.gameObject;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (Component c in Engine.LiveComponents())
                if (c.gameObject.activeInHierarchy)
                {
                    if (type.IsInstanceOfType(c))
                        found.Add(c);
                    else if (type == typeof(GameObject) && c is Transform)
                        found.Add(c.gameObject);
                }
            return found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform tr;
        [NonSerialized] internal bool selfActive = true;
        [NonSerialized] internal bool isAsset;

        /// <summary>
        /// Unlike Unity, tag and layer here are plain fields with no checks. Unity throws when a
        /// tag is not defined, and it rejects layers outside 0 to 31, but this stub accepts any
        /// string and any int.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            isAsset = Engine.buildingAsset;
            tr = new Transform();
            Engine.Attach(this, tr);
            Engine.AddRoot(this);
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get { return !isAsset && selfActive && (tr.parentT == null || tr.parentT.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value)
                return;
            selfActive = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t)
                    return t;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in GetComponentsInChildren<Component>(includeInactive))
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(this, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy)
                return;
            foreach (Component c in go.components)
                if (c is T t)
                    list.Add(t);
            foreach (Transform child in go.tr.children)
                CollectInChildren(child.gameObject, includeInactive, list);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, enableCalled, started;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.tr; } }
        public override string name { get { return go == null ? base.name : go.name; } set { if (go == null) base.name = value; else go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                if (go != null)
                    Engine.RefreshComponent(this);
            }
        }

        public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = Engine.CallByName(this, methodName, value, true) as IEnumerator;
            if (routine == null)
                return null;
            return Scheduler.Start(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Scheduler.Stop(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Scheduler.Stop(this, c => true); }

        public void Invoke(string methodName, float time) { Scheduler.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Scheduler.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke(string methodName) { Scheduler.CancelInvoke(this, methodName); }
    }
}
