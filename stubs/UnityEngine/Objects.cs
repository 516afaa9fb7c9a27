// Stand-in for the Unity engine API (not Unity's code): Object, GameObject, Component, Behaviour and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;   // gone: compares equal to null
        internal bool doomed;      // Destroy was called; goes at the end of the frame
        string objectName = "";

        public string name
        {
            get { return this is Component c && c.go != null ? c.go.objectName : objectName; }
            set { if (this is Component c && c.go != null) c.go.objectName = value; else objectName = value; }
        }

        static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other == null ? IsNull(this) : ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
                Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// Objects and components on inactive GameObjects are included here; Unity's
        /// FindObjectsOfType without arguments skips inactive GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Engine.AllObjects)
            {
                if (go is T g) found.Add(g);
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        internal static void MarkDoomed(Object obj)
        {
            obj.doomed = true;
            if (obj is GameObject go)
            {
                foreach (Component c in go.components) c.doomed = true;
                foreach (Transform child in go.transform.children) MarkDoomed(child.gameObject);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                // Components are marked destroyed without OnDisable or OnDestroy being sent,
                // unlike Unity, which sends these to behaviours being destroyed.
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                    c.OnDetached();
                }
                go.transform.parentT?.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                obj.doomed = false;
            }
            else if (obj is Component comp)
            {
                comp.go?.components.Remove(comp);
                comp.destroyed = true;
                comp.OnDetached();
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        internal virtual void AfterCopy() { }

        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.go;
            if (source == null)
            {
                // Assets are copied shallowly, so arrays, lists and other references are shared
                // with the original; Unity's Instantiate copies the serialized data instead.
                Object asset = (Object)original.MemberwiseClone();
                asset.doomed = false;
                asset.name = original.name + "(Clone)";
                asset.AfterCopy();
                return asset;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copies = new List<GameObject>();
            CreateCopies(source, map, copies);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component src)
                    CopyFields(src, (Component)pair.Value, map);

            GameObject root = copies[0];
            Transform rt = root.transform, st = source.transform;
            rt.parentT = null;
            if (parent != null)
            {
                rt.parentT = parent;
                parent.children.Add(rt);
            }
            if (position.HasValue)
            {
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }
            root.name = source.name + "(Clone)";

            foreach (GameObject go in copies)
            {
                Engine.objects.Add(go);
                foreach (Component c in go.components) c.OnAttached();
            }
            return (Object)map[original];
        }

        static void CreateCopies(GameObject src, Dictionary<object, object> map, List<GameObject> copies)
        {
            var go = new GameObject(src.name, null, false);
            go.activeSelf = src.activeSelf;
            map[src] = go;
            copies.Add(go);
            foreach (Component c in src.components)
            {
                // Copies are made without running constructors or field initializers, and
                // CopyFields then copies every field, private and non-serialized ones too; Unity
                // creates the object normally and copies only serialized fields.
                var copy = (Component)RuntimeHelpers.GetUninitializedObject(c.GetType());
                map[c] = copy;
                go.components.Add(copy);
            }
            go.tf = (Transform)map[src.tf];
            foreach (Transform child in src.tf.children)
                CreateCopies(child.gameObject, map, copies);
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Every instance field, public or private, through the class hierarchy.
        static FieldInfo[] FieldsOf(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var all = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[type] = all.ToArray();
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            dst.destroyed = false;
            dst.doomed = false;
        }

        // Objects of the copied tree map to their copies; arrays and lists are copied with their
        // elements remapped; any other reference is shared.
        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object)
                return map.TryGetValue(value, out object mapped) ? mapped : value;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                if (copy.Rank == 1 && !copy.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(CopyElement(copy.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    list.Add(CopyElement(item, map));
                return list;
            }
            return value;
        }

        static object CopyElement(object item, Dictionary<object, object> map) =>
            item is Object && map.TryGetValue(item, out object mapped) ? mapped : item;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tf;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null, true) { }
        public GameObject(string name, params Type[] components) : this(name, null, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, object unused, bool register)
        {
            this.name = name;
            if (!register) return;
            tf = new Transform();
            Attach(tf);
            Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => tf;
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => !destroyed && activeSelf && (tf.parentT == null || tf.parentT.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here; Unity sends OnEnable or OnDisable to the object's behaviours
        /// when its activation changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.tf.children) Collect(child.gameObject, includeInactive, found);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent: " + componentType + " is not a concrete Component type");
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == typeof(RectTransform) ? MakeRectTransform() : tf;
            var c = (Component)Activator.CreateInstance(componentType, true);
            if (c.RequiresRectTransform) MakeRectTransform();
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            c.OnAttached();
        }

        RectTransform MakeRectTransform()
        {
            if (tf is RectTransform existing) return existing;
            var rt = new RectTransform { go = this, parentT = tf.parentT, lp = tf.lp, lr = tf.lr, ls = tf.ls };
            rt.children.AddRange(tf.children);
            foreach (Transform child in rt.children) child.parentT = rt;
            if (tf.parentT != null) tf.parentT.children[tf.parentT.children.IndexOf(tf)] = rt;
            components[components.IndexOf(tf)] = rt;
            tf.destroyed = true;
            tf = rt;
            return rt;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tf;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);

        internal virtual bool RequiresRectTransform => false;
        internal virtual void OnAttached() { }
        internal virtual void OnDetached() { }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled sends no OnEnable or OnDisable here, unlike Unity, which does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Attaching only registers the behaviour for Engine.Frame; no Awake or OnEnable is sent,
        /// whether through AddComponent or Instantiate, while Unity sends both at once on an active
        /// object.
        /// </summary>
        internal override void OnAttached()
        {
            started = false;
            Engine.behaviours.Add(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(lr) * ((parentT == null ? p : parentT.InverseTransformPoint(p)) - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        internal Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == null) parent = null;
            if (ReferenceEquals(parent, parentT)) return;
            for (Transform p = parent; p != null; p = p.parentT)
                if (p == this)
                {
                    Debug.LogError("SetParent: a transform cannot become a child of itself or its children.");
                    return;
                }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count) throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lr = lr * q;
            else rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) lr = lr * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position += relativeTo == Space.World ? translation : rotation * translation;

        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) =>
            Translate(new Vector3(x, y, z), relativeTo);

    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }
}
