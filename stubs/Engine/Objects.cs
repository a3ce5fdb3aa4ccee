// Stand-in for the Unity engine's object model (not the engine's code): Object, GameObject, components, transforms, serialized placeholders, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        string objName;
        public virtual string name { get => objName; set => objName = value; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// The short type name is used here, giving "Player (GameObject)". The engine gives the
        /// namespace-qualified name, "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Host.Destroy(obj);
        /// <summary>
        /// This has no effect here; the engine keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }
        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
        /// <summary>
        /// Only a GameObject or a Component can be copied here, since any other Object, such as a
        /// ScriptableObject or a Sprite, fails the cast in Serialized.Clone. The engine copies
        /// those as well.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Serialized.Clone(original, parent, worldPositionStays);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform tr;
        internal bool active = true, asset; // asset: a prefab or a scriptable object's object, never live itself

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            tr = new RectTransform { go = this };
            components.Add(tr);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !asset && (tr.parentTr == null || tr.parentTr.go.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            Host.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return tr;
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            // The engine leaves a new component's unassigned references empty. Here, each null
            // serialized field declared outside this assembly gets a placeholder: an empty array
            // or list, a new event, a named Sprite, a ScriptableObject, or a new child GameObject
            // under this one. A field whose name contains "prefab" gets a parentless asset
            // instead, so childCount can include these placeholders.
            Serialized.Fill(c, tr);
            if (c is MonoBehaviour mb)
            {
                Host.behaviours.Add(mb);
                Host.Refresh(mb);
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>()
        {
            // Only this object's own flag is checked, so the search still finds components on an
            // active child of an inactive parent. The engine skips any object that is not active
            // in the hierarchy.
            if (!active) return default;
            foreach (var c in components)
                if (c is T t) return t;
            foreach (var child in tr.children)
            {
                var r = child.go.GetComponentInChildren<T>();
                if (r != null) return r;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.tr;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInParent<T>()
        {
            for (Transform t = go.tr; t is not null; t = t.parentTr)
            {
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb) Host.Refresh(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, live, started;
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }
    }

    // A 2D model: translate, scale and a rotation about z.
    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos, scale = Vector3.one;
        Quaternion rotation;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Quaternion localRotation { get => rotation; set => rotation = value; }
        public Vector3 eulerAngles
        {
            get => new Vector3(rotation.euler.x, rotation.euler.y, WorldAngle);
            set => rotation = Quaternion.Euler(value.x, value.y, value.z - (parentTr?.WorldAngle ?? 0));
        }
        public Vector3 position
        {
            get => parentTr?.TransformPoint(localPos) ?? localPos;
            set => localPos = parentTr?.InverseTransformPoint(value) ?? value;
        }
        public Transform parent => parentTr;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetAsLastSibling()
        {
            if (parentTr == null) return;
            parentTr.children.Remove(this);
            parentTr.children.Add(this);
        }

        float WorldAngle => rotation.euler.z + (parentTr?.WorldAngle ?? 0);
        Vector3 LossyScale => parentTr == null ? scale : Mul(scale, parentTr.LossyScale);
        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        static Vector3 Rotate(Vector3 p, float degrees)
        {
            float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector3(p.x * c - p.y * s, p.x * s + p.y * c, p.z);
        }

        // This transform's local space to world space.
        internal Vector3 TransformPoint(Vector3 p)
        {
            // Only the z angle is applied, so x and y rotation never move a point, unlike the
            // engine's 3D rotation. With scale (2,2,1), z angle 90 and local position (10,0,0),
            // the point (1,0,0) becomes (2,0,0), then about (0,2,0), then (10,2,0), and then it is
            // mapped by the parent.
            var v = Rotate(Mul(p, scale), rotation.euler.z) + localPos;
            return parentTr?.TransformPoint(v) ?? v;
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var v = parentTr?.InverseTransformPoint(position) ?? position;
            return Div(Rotate(new Vector3(v.x - localPos.x, v.y - localPos.y, v.z - localPos.z), -rotation.euler.z), scale);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position, lossy = LossyScale;
            float angle = WorldAngle;
            parentTr?.children.Remove(this);
            parentTr = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                scale = parent == null ? lossy : Div(lossy, parent.LossyScale);
                rotation = Quaternion.Euler(rotation.euler.x, rotation.euler.y, angle - (parent?.WorldAngle ?? 0));
                position = pos;
            }
            Host.Refresh(go);
        }
    }

    // anchoredPosition is the local position; the rect is sizeDelta around the pivot.
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            // Anchors play no part here, since anchoredPosition is simply the local position. In
            // the engine it is measured from the anchor reference point, so the two agree only
            // when the anchors meet at the parent's pivot.
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Only sizeDelta and pivot are used, and anchorMin and anchorMax are ignored. For
            // example, size (100,50) with pivot (0.5,0.5) gives local corners from (-50,-25) to
            // (50,25), each then passed through TransformPoint.
            float x0 = -pivot.x * sizeDelta.x, y0 = -pivot.y * sizeDelta.y, x1 = x0 + sizeDelta.x, y1 = y0 + sizeDelta.y;
            fourCornersArray[0] = TransformPoint(new Vector3(x0, y0, 0));
            fourCornersArray[1] = TransformPoint(new Vector3(x0, y1, 0));
            fourCornersArray[2] = TransformPoint(new Vector3(x1, y1, 0));
            fourCornersArray[3] = TransformPoint(new Vector3(x1, y0, 0));
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        internal static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            // Null serialized fields get placeholders here too, and with no parent given, any
            // GameObject or component placeholder is a parentless asset. The engine's
            // CreateInstance leaves such fields unset.
            Serialized.Fill(so, null);
            return so;
        }
    }

    public class Sprite : Object
    {
        public Sprite() { name = "Sprite"; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    // What a scene or prefab would hand in: blank placeholders for serialized references, and clones.
    static class Serialized
    {
        const int MaxDepth = 4;
        static int depth;

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false);
        }

        // Fields the engine would serialize; the stand-in's own classes keep all their non-[NonSerialized] state.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && IsSerializable(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly))
                        yield return f;
        }

        internal static void Fill(object owner, Transform parent)
        {
            depth++;
            try
            {
                foreach (var f in Fields(owner.GetType()))
                {
                    if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(owner) != null) continue;
                    var value = Placeholder(f.FieldType, f.Name, f.Name.ToLowerInvariant().Contains("prefab") ? null : parent);
                    if (value != null) f.SetValue(owner, value);
                }
            }
            finally { depth--; }
        }

        // parent null: the object is an asset (a prefab), not live in the scene.
        static object Placeholder(Type t, string name, Transform parent)
        {
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsAbstract || t.ContainsGenericParameters) return null;
            if (typeof(UnityEventBase).IsAssignableFrom(t) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(t);
            if (t == typeof(Sprite)) return new Sprite { name = name };
            if (depth > MaxDepth) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(t)) return ScriptableObject.CreateInstance(t);
            bool isGo = t == typeof(GameObject);
            if (!isGo && !typeof(Component).IsAssignableFrom(t)) return null;
            var go = new GameObject(name) { asset = parent == null };
            if (parent != null) go.transform.SetParent(parent, false);
            return isGo ? go : go.AddComponent(t);
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            var src = original is Component c ? c.go : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from)
                    foreach (var f in Fields(from.GetType()))
                        f.SetValue(pair.Value, Remap(f.GetValue(from), map));
            foreach (var mb in map.Values.OfType<MonoBehaviour>()) Host.behaviours.Add(mb);
            if (parent != null) root.tr.SetParent(parent, worldPositionStays);
            Host.Refresh(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { active = src.active };
            map[src] = go;
            map[src.tr] = go.tr;
            foreach (var comp in src.components.Skip(1))
            {
                var c = (Component)Activator.CreateInstance(comp.GetType(), true);
                c.go = go;
                go.components.Add(c);
                map[comp] = c;
            }
            foreach (var child in src.tr.children)
            {
                var ch = CloneTree(child.go, map);
                ch.tr.parentTr = go.tr;
                go.tr.children.Add(ch.tr);
            }
            return go;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var clone) ? clone : o;
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Remap(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(Remap(item, map));
                    return list;
                // Any other value is shared rather than copied, so a plain [Serializable] class
                // instance is the same object in the original and the clone. The engine gives the
                // clone its own copy.
                default: return v;
            }
        }
    }
}
