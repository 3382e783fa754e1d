// Stand-in for Unity's object model (UnityEngine.dll, not the engine): Object, GameObject, Component,
// Transform, Behaviour and MonoBehaviour, with only the members that the game's scripts and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute
    {
    }

    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    public class Object
    {
        public string name = "";
        public HideFlags hideFlags;
        internal bool destroyed;

        // as in Unity, a destroyed object compares equal to null
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            Material material = original as Material;
            if (material != null) return new Material(material) { name = material.name + "(Clone)" } as T;

            Component component = original as Component;
            GameObject org = component != null ? component.gameObject : original as GameObject;
            Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(org, null, clones);
            foreach (KeyValuePair<Object, Object> pair in clones)
            {
                if (pair.Key is Component) CopyFields((Component)pair.Key, (Component)pair.Value, clones);
            }
            if (!Engine.loading) Engine.Wake(clone);
            return (T)clones[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = clone is Component ? ((Component)(Object)clone).transform : ((GameObject)(Object)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        private static GameObject CloneTree(GameObject org, Transform parent, Dictionary<Object, Object> clones)
        {
            GameObject go = new GameObject(parent == null ? org.name + "(Clone)" : org.name);
            go.activeSelf = org.activeSelf;
            go.transform.SetParent(parent);
            clones[org] = go;
            clones[org.transform] = go.transform;
            foreach (Component c in org.components)
            {
                if (c is Transform) continue;
                clones[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (Transform child in org.transform.children)
            {
                CloneTree(child.gameObject, go.transform, clones);
            }
            return go;
        }

        // copies what Unity serializes (public and [SerializeField] fields); references into the cloned
        // hierarchy point to the clones
        private static void CopyFields(Component org, Component clone, Dictionary<Object, Object> clones)
        {
            for (Type t = org.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only Object[] arrays are copied. Any other reference value, such as an
                    // int[], a List or a serializable class instance, is shared between original
                    // and clone, whereas Unity gives the clone its own copies. Public readonly and
                    // [NonSerialized] fields are copied too, which Unity skips.
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    object value = f.GetValue(org);
                    Object[] array = value as Object[];
                    if (array != null)
                    {
                        array = (Object[])array.Clone();
                        for (int i = 0; i < array.Length; i++) array[i] = Remap(array[i], clones);
                        value = array;
                    }
                    f.SetValue(clone, value is Object ? Remap((Object)value, clones) : value);
                }
            }
        }

        private static Object Remap(Object value, Dictionary<Object, Object> clones)
        {
            Object clone;
            return (object)value != null && clones.TryGetValue(value, out clone) ? clone : value;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            // A component passed in is ignored, whereas Unity keeps that component's object. A
            // child object gets the mark but is still destroyed with its root, because LoadScene
            // checks the mark only on roots.
            if (go != null) go.keep = true;
        }

        // Unity's Object.FindObjectsOfType: the live components of type T on active objects
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components)
                {
                    if (c is T) found.Add((T)c);
                }
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keep;
        private readonly Transform t;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            t = (Transform)Attach(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform
        {
            get { return t; }
        }

        public bool activeSelf { get; internal set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && (t.parent == null || t.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Unlike Unity, no OnEnable or OnDisable is sent, and switching an object off sends
            // nothing.
            activeSelf = value;
            if (value && !Engine.loading) Engine.Wake(this);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (!Engine.loading) Engine.Wake(this);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T) return (T)(object)c;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            T found = GetComponent<T>();
            foreach (Transform child in t.children)
            {
                if (found != null) break;
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject
        {
            get { return go; }
        }

        public Transform transform
        {
            get { return go.transform; }
        }

        public T GetComponent<T>()
        {
            return go.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return go.GetComponentInChildren<T>();
        }
    }

    public class Transform : Component
    {
        [SerializeField]
        private Vector3 localPos;
        [SerializeField]
        private Quaternion localRot = Quaternion.identity;
        [SerializeField]
        private Vector3 localScl = Vector3.one;
        private Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition
        {
            get { return localPos; }
            set { localPos = value; }
        }

        public Vector3 localScale
        {
            get { return localScl; }
            set { localScl = value; }
        }

        public Transform parent
        {
            get { return parentT; }
        }

        private Vector3 lossyScale
        {
            get { return parentT == null ? localScl : Vector3.Scale(parentT.lossyScale, localScl); }
        }

        public Vector3 position
        {
            get { return parentT == null ? localPos : parentT.position + parentT.rotation * Vector3.Scale(parentT.lossyScale, localPos); }
            set
            {
                if (parentT == null) { localPos = value; return; }
                Vector3 p = Quaternion.Inverse(parentT.rotation) * (value - parentT.position);
                Vector3 s = parentT.lossyScale;
                localPos = new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        // keeps the local position, rotation and scale
        public void SetParent(Transform p)
        {
            // Unity's one-argument SetParent keeps the world position instead.
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
    }
}
