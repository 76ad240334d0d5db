// Stand-in for the Unity engine's core (objects, components, transforms, rigidbodies, coroutines, time and keys):
// no engine can be had here. The host runs the player loop one fixed step at a time in simulated time (Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : _name;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else _name = value; }
        }
        [NonSerialized] internal bool destroyed;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>Copies an object as the engine's serialisation does; a GameObject or component with its children.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Unity names a cloned root after the original with "(Clone)" appended; here the copy
            // keeps the original's name, and a ScriptableObject copy below does the same.
            if (original is GameObject go) return (T)(Object)Engine.CloneTree(go, map);
            if (original is Component c) { Engine.CloneTree(c.gameObject, map); return (T)map[c]; }
            var copy = (T)RuntimeHelpers.GetUninitializedObject(original.GetType());
            copy.name = original.name;
            Engine.CopyFields(original, copy, typeof(Object), map);
            return copy;
        }

        /// <summary>The engine destroys at the end of the frame; here, at once.</summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        /// <summary>
        /// Given a Transform, Unity refuses and logs an error; here the Transform is only marked
        /// destroyed and stays in its object's component list.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go) go.Destroy();
            else if (obj is Component c && c is not Transform) { c.gameObject.components.Remove(c); Engine.Destroyed(c); }
            else if (obj is not null) obj.destroyed = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type Type;
        public RequireComponent(Type type) { Type = type; }
    }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        internal bool _active = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            Engine.objects.Add(this);
        }

        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unity also calls OnEnable and OnDisable when the active state changes; here only the
        /// Awake of behaviours not yet awoken runs, and deactivating calls nothing.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            _active = value;
            if (!was && activeInHierarchy) Engine.AwakeTree(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unity follows Awake with OnEnable and, before the first Update, Start; this stub calls
        /// only Awake and never sends either of the other two.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.Type) == null) AddComponent(req.Type);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy) Engine.Awake(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Unity adds a MeshFilter with the shape's mesh and a collider that fits the shape; here
        /// every type gets just a MeshRenderer and a BoxCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            go.AddComponent<BoxCollider>();
            return go;
        }

        internal void Destroy()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.Destroy();
            transform.SetParent(null, false);
            foreach (var c in components) Engine.Destroyed(c);
            destroyed = true;
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject _gameObject;
        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => _gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine };
            Engine.coroutines.Add(co);
            Engine.Resume(co);
            return co;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity calls the new object's Awake and OnEnable; this creates it without sending either.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;
        Vector3 _localScale = Vector3.one;
        [NonSerialized] Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => _parent;
        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point)
        {
            var local = _localPosition + _localRotation * new Vector3(point.x * _localScale.x, point.y * _localScale.y, point.z * _localScale.z);
            return _parent == null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = _parent == null ? point : _parent.InverseTransformPoint(point);
            var p = Quaternion.Inverse(_localRotation) * (local - _localPosition);
            return new Vector3(p.x / _localScale.x, p.y / _localScale.y, p.z / _localScale.z);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>
        /// Unity also keeps world scale when worldPositionStays is true; this keeps only position
        /// and rotation and leaves localScale as it was.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool wasLive = gameObject.activeInHierarchy;
            var pos = position;
            var rot = rotation;
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
            if (!wasLive && gameObject.activeInHierarchy) Engine.AwakeTree(gameObject);
        }

        /// <summary>
        /// Unity's Find also follows a path split by '/' through descendants; this matches only a
        /// direct child's exact name.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        [NonSerialized] public bool IsSleeping;
        public void WakeUp() => IsSleeping = false;
    }

    public static class Time
    {
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float time;
    }

    public enum KeyCode { None, A, D, S, W, PageUp, PageDown }

    public static class Input
    {
        /// <summary>The keys that the host holds down.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    /// <summary>The host's side of the engine: the world's objects and the player loop.</summary>
    public static class Engine
    {
        public const float Gravity = -9.81f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Every object that exists, for the host to look through.</summary>
        public static IEnumerable<GameObject> Objects => objects.ToArray();

        /// <summary>Destroys every object and restarts time, so a new world starts clean.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) go.Destroy();
            coroutines.Clear();
            Input.HeldKeys.Clear();
            Time.time = 0f;
            GUI.Draws.Clear();
        }

        /// <summary>One fixed step: FixedUpdate, the rigidbodies, Update, coroutines, LateUpdate and OnGUI.</summary>
        public static void Step()
        {
            // Unity may run zero or several FixedUpdate steps per rendered frame; here every step
            // runs exactly one of each, with deltaTime equal to fixedDeltaTime.
            float dt = Time.fixedDeltaTime;
            Time.deltaTime = dt;
            Time.time += dt;
            Send("FixedUpdate");
            foreach (var body in Live().OfType<Rigidbody>().ToArray()) Integrate(body, dt);
            Send("Update");
            foreach (var co in coroutines.ToArray())
                if (!co.done && Time.time >= co.resumeAt) Resume(co);
            coroutines.RemoveAll(c => c.done);
            Send("LateUpdate");
            GUI.Draws.Clear();
            Send("OnGUI");
        }

        /// <summary>Runs whole fixed steps for the given simulated seconds.</summary>
        public static void Run(float seconds)
        {
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++) Step();
        }

        static IEnumerable<Component> Live() =>
            objects.ToArray().Where(go => go.activeInHierarchy).SelectMany(go => go.components.ToArray());

        static void Send(string message)
        {
            foreach (var c in Live())
                if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Invoke(mb, message);
        }

        /// <summary>
        /// Unlike Unity's physics, bodies here meet no colliders and have no mass, drag or sleep;
        /// only gravity and the ground height from ZoneSystem act on them.
        /// </summary>
        static void Integrate(Rigidbody body, float dt)
        {
            if (body.isKinematic) return;
            var v = body.linearVelocity;
            if (body.useGravity) v.y += Gravity * dt;
            var t = body.transform;
            var pos = t.position + v * dt;
            float ground = ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(pos) : float.MinValue;
            if (pos.y < ground)
            {
                pos.y = ground;
                if (v.y < 0f) v.y = 0f;
            }
            body.linearVelocity = v;
            t.position = pos;
            var w = body.angularVelocity;
            float angle = w.magnitude * dt;
            if (angle > 0f)
            {
                var axis = w.normalized * Mathf.Sin(angle / 2f);
                t.rotation = new Quaternion(axis.x, axis.y, axis.z, Mathf.Cos(angle / 2f)) * t.rotation;
            }
        }

        internal static void Resume(Coroutine co)
        {
            if (co.owner == null || !co.routine.MoveNext()) { co.done = true; return; }
            // Unity resumes a routine that yields null or another value on the next frame; here
            // resumeAt is the current time, so one started inside Update runs on again within the
            // same Step.
            co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time;
        }

        internal static void Destroyed(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken) Invoke(mb, "OnDestroy");
            c.destroyed = true;
        }

        internal static void Awake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.awoken)
            {
                mb.awoken = true;
                Invoke(mb, "Awake");
            }
        }

        internal static void AwakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Awake(c);
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        static void Invoke(MonoBehaviour mb, string message)
        {
            var type = mb.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            method?.Invoke(mb, null);
        }

        internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = Shell(source, map);
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && from is not Transform)
                    CopyFields(from, pair.Value, typeof(Component), map);
            AwakeTree(copy);
            return copy;
        }

        static GameObject Shell(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { _active = source.activeSelf };
            map[source] = copy;
            foreach (var c in source.components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = Shell(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            return copy;
        }

        /// <summary>
        /// Unity's Instantiate copies only serialised fields, so private fields without
        /// SerializeField keep their defaults; this copies every instance field not marked
        /// NonSerialized or readonly.
        /// </summary>
        internal static void CopyFields(object from, object to, Type stopAt, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly)
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var type = value.GetType();
            if (type.IsValueType || !type.IsSerializable || typeof(Delegate).IsAssignableFrom(type)) return value;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, typeof(object), map);
            return copy;
        }
    }
}
