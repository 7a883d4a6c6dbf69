// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): objects, components and the
// transform tree, with only the members that the plug-in, the game's stand-ins and the start call.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;

        public virtual string name { get; set; }

        public int GetInstanceID() => id;

        // Deep-copies the object's GameObject under parent; a component gives the same component of the copy.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return (T)(Object)Copy(go, parent);
            var component = (Component)(Object)original;
            var source = component.gameObject;
            return (T)(Object)Copy(source, parent).components[source.components.IndexOf(component)];
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            // The copy keeps the source name, unlike Unity, which appends (Clone) to the root
            // copy.
            var copy = new GameObject(source.name);
            Transform from = source.transform, to = copy.transform;
            to.parent = parent;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                // Fields are copied shallowly, so references inside the copied tree still point
                // into the original, unlike Unity, which remaps them to the copies.
                var clone = (Component)c.MemberwiseClone();
                clone.id = ++nextId;
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (var child in from.children) Copy(child.gameObject, to);
            return copy;
        }

        /// <summary>
        /// Only detaches a GameObject from its parent and ignores components, unlike Unity, which
        /// removes the object at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.transform.parent = null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = null)
        {
            this.name = name;
            // Every object here is a UI object, so each gets a RectTransform.
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            // The engine runs Awake as soon as the component is added.
            typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;

        /// <summary>
        /// Reparenting keeps the local position, unlike Unity's parent setter, which keeps the
        /// world position.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // Finds a child by name, or a deeper one by a path such as "a/b".
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
                if ((t = t.children.Find(c => c.name == part)) == null) return null;
            return t;
        }
    }

    public class RectTransform : Transform { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
    }
}
