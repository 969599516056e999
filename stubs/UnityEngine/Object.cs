// Stand-in for the Unity engine (not the real engine): Object, GameObject, Component, Transform, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        internal Object CloneRaw() => (Object)MemberwiseClone();

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj) Host.pendingDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go) go.transform.root.gameObject.keep = true;
        }

        public static Object[] FindSceneObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Host.objects.ToArray())
            {
                // Inactive objects are still returned here, and only destroyed ones are skipped,
                // whereas Unity returns only active objects.
                if (go.destroyed) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        // Copies the GameObject with its children and components; fields that point into the copied
        // hierarchy are pointed at the copies.
        public static Object Instantiate(Object original)
        {
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(src, null, map);
            copy.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Value is Component c && !(c is Transform)) RemapFields(c, c.GetType(), map);
            }
            if (!Host.building) Host.AwakeTree(copy);
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name) { tag = src.tag, layer = src.layer, isActive = src.isActive };
            var st = src.transform;
            dst.transform.SetParent(parent, false);
            dst.transform.localPosition = st.localPosition;
            dst.transform.localRotation = st.localRotation;
            dst.transform.localScale = st.localScale;
            map[src] = dst;
            map[st] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // whereas Unity's copy takes only serialized fields and leaves the rest at the
                // values a new script starts with.
                var cc = (Component)c.CloneRaw();
                cc.gameObject = dst;
                if (cc is MonoBehaviour mb) mb.awoken = mb.started = false;
                cc.Cloned();
                dst.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in st.children.ToArray()) CloneTree(child.gameObject, dst.transform, map);
            return dst;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static void RemapFields(object obj, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.FieldType.IsValueType) f.SetValue(obj, Remap(f.GetValue(obj), map));
                }
            }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object || v is string || v.GetType().IsValueType) return v;
            if (v is Delegate) return null;
            var type = v.GetType();
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                map[v] = list;
                foreach (var item in (IList)v) list.Add(Remap(item, map));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.FullName.StartsWith("System."))
            {
                var copy = memberwiseClone.Invoke(v, null);
                map[v] = copy;
                RemapFields(copy, type, map);
                return copy;
            }
            return v;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isActive = true, keep;
        readonly Transform ownTransform;

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here, unlike Unity, which only takes layers 0 to 31 and reports an
        /// error for others.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform { gameObject = this };
            components.Add(ownTransform);
            Host.objects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => ownTransform;

        // Unity 3: each object has its own flag; activating runs Awake that was waiting for it.
        public bool active
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                if (!value || Host.building) return;
                Host.AwakeObject(this);
                GetComponent<Animation>()?.Activated();
            }
        }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (var child in ownTransform.children.ToArray()) child.gameObject.SetActiveRecursively(state);
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return ownTransform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in rc.types) if (GetComponent(t) == null) AddComponent(t);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (!Host.building && isActive && c is MonoBehaviour mb) Host.Awake(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // By name, or by path ("Parent/Child", "/Root/Child"); active objects only.
        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var go in Host.objects.ToArray())
            {
                if (go.destroyed || !go.isActive) continue;
                var t = go.ownTransform;
                int i = parts.Length - 1;
                for (; i >= 0 && t != null && t.name == parts[i]; i--) t = t.parent;
                if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
            }
            return null;
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = Host.Send(this, methodName, value != null, p => Host.ConvertArg(value, p.ParameterType));
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public Animation animation => GetComponent<Animation>();
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public Camera camera => GetComponent<Camera>();
        public AudioSource audio => GetComponent<AudioSource>();
        public NetworkView networkView => GetComponent<NetworkView>();
        public GUITexture guiTexture => GetComponent<GUITexture>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name
        {
            get => gameObject != null ? gameObject.name : base.name;
            set { if (gameObject != null) gameObject.name = value; else base.name = value; }
        }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public Transform transform => gameObject.transform;
        public Animation animation => gameObject.animation;
        public Renderer renderer => gameObject.renderer;
        public Collider collider => gameObject.collider;
        public Camera camera => gameObject.camera;
        public AudioSource audio => gameObject.audio;
        public NetworkView networkView => gameObject.networkView;
        public GUITexture guiTexture => gameObject.guiTexture;

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
            => gameObject.SendMessage(methodName, value, options);

        // a copy made by Instantiate gets its own copies of the engine state it must not share
        internal virtual void Cloned() { }
    }

    public class Transform : Component, IEnumerable
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // Setting the parent keeps the world position, rotation and scale, as in Unity.
        public Transform parent { get => parentTransform; set => SetParent(value, true); }

        internal void SetParent(Transform p, bool keepWorld)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (!keepWorld) return;
            position = pos;
            rotation = rot;
            localScale = p == null ? scale : Div(scale, p.lossyScale);
        }

        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? a.x : a.x / b.x, b.y == 0 ? a.y : a.y / b.y, b.z == 0 ? a.z : a.z / b.z);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition
                : parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform == null ? value
                : Div(Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position), parentTransform.lossyScale);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void LookAt(Transform target) => LookAt(target.position);

        public void LookAt(Vector3 worldPosition)
        {
            var dir = worldPosition - position;
            if (dir.magnitude > 0) rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only stores the flag: OnEnable and OnDisable are not called here, unlike
        /// Unity, which calls them when the script of an active object is enabled or disabled.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitFor;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = this, routine = routine, methodName = methodName };
            Host.coroutines.Add(co);
            Host.Resume(co);
            return co;
        }

        // A named method that is not a coroutine is simply called.
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Host.FindMethod(GetType(), methodName, value != null);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name);
                return null;
            }
            var p = m.GetParameters();
            var result = Host.Call(this, m, p.Length == 0 ? null : Host.ConvertArg(value, p[0].ParameterType));
            return result is IEnumerator e ? StartCoroutine(e, methodName) : null;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in Host.coroutines) if (ReferenceEquals(co.owner, this) && co.methodName == methodName) co.done = true;
        }

        public void Invoke(string methodName, float time) => Host.invokes.Add(new Host.PendingInvoke
        {
            owner = this, methodName = methodName, time = Time.now + time, frame = Time.frameCount + 1
        });

        public void CancelInvoke() => Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
        public void CancelInvoke(string methodName) => Host.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.methodName == methodName);
    }
}
