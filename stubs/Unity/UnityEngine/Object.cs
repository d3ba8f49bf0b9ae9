// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): the scene graph, messages in Unity's order, deferred Destroy with null-equality
// of destroyed objects, and Instantiate with reference remapping. Driven by Player's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal bool destroyPending;
        string _name;

        public virtual string name { get => _name; set => _name = value; }
        /// <summary>
        /// The id is the runtime's identity hash, which two live objects can share. Unity's
        /// instance IDs are unique among loaded objects.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => GetInstanceID();

        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().Name})";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            if (t > 0f) { Player.Schedule(Time.time + t, () => Destroy(obj)); return; }
            if (obj.destroyPending) return;
            obj.destroyPending = true;
            Player.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Player.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object passed here marks its whole root as kept across loads. Unity works
            // only on root GameObjects and only logs a warning for a child.
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : class => (T)(object)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : class => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in GameObject.AllLive())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) result.Add(c);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);

        /// <summary>
        /// The rotation argument is ignored in this stub, so the clone keeps the source's rotation.
        /// Unity sets the clone's rotation to the given value.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position);

        /// <summary>
        /// As in the overload above, rotation is ignored here, unlike Unity.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position);

        public static Object Instantiate(Object original) => Clone(original, null, false, null);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // A plain asset (Texture2D, ScriptableObject...): copy its fields.
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            using (GameObject.Suspend())
            {
                clone = CloneHierarchy(source, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Behaviour ob) { CopyFields(ob, (Component)pair.Value, map); ((Behaviour)pair.Value).enabled = ob.enabled; }
                else if (pair.Key is Component oc && !(oc is Transform)) CopyFields(oc, (Component)pair.Value, map);
                    else if (pair.Key is Transform ot) ((Transform)pair.Value).CopyFrom(ot);
            }
            clone.name = source.name + "(Clone)";
            if (position.HasValue) clone.transform.position = position.Value;
            clone.transform.SetParent(parent, worldStays);
            if (parent == null) clone.SetScene(SceneManager.activeScene);
            Prefab.Mark(clone, parent != null && parent.gameObject.prefab);
            if (!clone.prefab) clone.PropagateActivation();
            return (Object)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.activeSelfValue = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.ReplaceTransform(source.transform.GetType());
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children.ToList())
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentInternal(go.transform, -1);
            }
            return go;
        }

        static readonly HashSet<Type> EngineTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        /// <summary>
        /// Every instance field is copied, private and non-serialized ones included, with
        /// references remapped. Unity's Instantiate copies only serialized fields and leaves the
        /// rest at their initializer values, so state held in a private field survives cloning here
        /// but not in Unity.
        /// </summary>
        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (EngineTypes.Contains(t)) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && f.FieldType.IsValueType) { f.SetValue(to, f.GetValue(from)); continue; }
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        /// <summary>Copies a field value, pointing references inside the cloned hierarchy at their clones.</summary>
        internal static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            switch (value)
            {
                case Object _:
                case string _:
                    return value;
                case Delegate d:
                    return RemapDelegate(d, map);
                case Events.UnityEventBase e:
                    return e.CloneRemapped(map);
                case Array a:
                    {
                        Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                        return copy;
                    }
                case IDictionary dict when value.GetType().IsGenericType:
                    {
                        var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                        foreach (DictionaryEntry entry in dict) copy[Remap(entry.Key, map)] = Remap(entry.Value, map);
                        return copy;
                    }
                case IList list when value.GetType().IsGenericType:
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(Remap(item, map));
                        return copy;
                    }
            }
            Type type = value.GetType();
            if (!type.IsValueType && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        internal static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate single in d.GetInvocationList())
            {
                Delegate part = single;
                if (single.Target != null && map.TryGetValue(single.Target, out object target))
                    part = Delegate.CreateDelegate(single.GetType(), target, single.Method);
                result = Delegate.Combine(result, part);
            }
            return result;
        }
    }


    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is called on the new instance in this stub, unlike Unity, which
        /// calls them when a ScriptableObject is created.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        [ThreadStatic] static int suspended;
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dontDestroy;
        internal bool prefab;
        internal Scene scene;
        Transform _transform;


        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _transform = new Transform();
            Attach(_transform);
            all.Add(this);
            prefab = suspended > 0 || Prefab.creating > 0;
            if (!prefab) SetScene(SceneManager.activeScene);
            foreach (Type t in components) AddComponent(t);
        }

        internal static IDisposable Suspend() { suspended++; return new Releaser(() => suspended--); }

        sealed class Releaser : IDisposable
        {
            readonly Action action;
            public Releaser(Action action) { this.action = action; }
            public void Dispose() => action();
        }

        internal static IEnumerable<GameObject> AllLive() => all.Where(g => !g.destroyed && !g.prefab).ToList();

        internal void SetScene(Scene s) { scene = s; foreach (Transform c in transform.children) c.gameObject.SetScene(s); }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !destroyed && !prefab && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        internal Transform ReplaceTransform(Type type)
        {
            if (_transform.GetType() == type) return _transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            Transform old = _transform;
            components[components.IndexOf(old)] = t;
            t.gameObjectValue = this;
            t.CopyFrom(old);
            Transform parent = old.parent;
            int index = old.GetSiblingIndex();
            old.SetParentInternal(null, -1);
            t.SetParentInternal(parent, index);
            foreach (Transform child in old.children.ToList()) child.SetParentInternal(t, -1);
            _transform = t;
            return t;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            if (!value && was) Player.Deactivate(this);
            activeSelfValue = value;
            if (value && !was) PropagateActivation();
        }

        internal void PropagateActivation()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToList())
                if (c is Behaviour b && !b.destroyed) Player.Activate(b);
            foreach (Transform child in transform.children.ToList())
                child.gameObject.PropagateActivation();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return ReplaceTransform(type);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1 })
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && activeInHierarchy) Player.Activate(b);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public Component GetComponent(string type) => components.FirstOrDefault(c => !c.destroyed && IsNamed(c.GetType(), type));

        static bool IsNamed(Type t, string name)
        {
            for (; t != null; t = t.BaseType) if (t.Name == name) return true;
            return false;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.prefab) return;
            if (!includeInactive && go.prefab && !go.activeSelf) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children) CollectInChildren(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// The name is matched exactly against each object's own name. Unity also accepts a path
        /// with '/' separators to find an object by its place in the hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            AllLive().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;
        public override string name { get => gameObjectValue?.name; set { if (gameObjectValue != null) gameObjectValue.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken, started, enabledCalled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) Player.Activate(this);
                else Player.Disable(this);
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Player.Invocation> invocations = new List<Player.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            // The coroutine starts even if the object is inactive. Unity refuses to start a
            // coroutine on an inactive GameObject and logs an error instead.
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Player.Step(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Player.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.stopped = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.root == routine).ToList()) StopCoroutine(co);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in coroutines.Where(c => c.methodName == methodName).ToList()) StopCoroutine(co);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList()) StopCoroutine(co);
        }

        public void Invoke(string methodName, float time) => Player.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => invocations.Clear();

        public void CancelInvoke(string methodName) => invocations.RemoveAll(i => i.method == methodName);
    }

    /// <summary>
    /// A prefab: a GameObject kept out of the scene. No message runs on it or on what is built under
    /// it; Instantiate of it yields a scene object.
    /// </summary>
    public static class Prefab
    {
        internal static int creating;

        public static GameObject Create(string name)
        {
            creating++;
            try { return new GameObject(name); }
            finally { creating--; }
        }

        /// <summary>Builds a whole hierarchy as a prefab: every GameObject made inside is kept out of the scene.</summary>
        public static GameObject Build(string name, Action<GameObject> build)
        {
            creating++;
            try
            {
                var go = new GameObject(name);
                build(go);
                return go;
            }
            finally { creating--; }
        }

        internal static void Mark(GameObject go, bool value)
        {
            go.prefab = value;
            foreach (Transform child in go.transform.children) Mark(child.gameObject, value);
        }
    }
}
