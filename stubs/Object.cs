// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform, RectTransform): components, active state, the transform hierarchy,
// Instantiate and Destroy, and Unity's rule that a destroyed object equals null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of every object the engine tracks; once destroyed it equals null and converts to false.
    /// </summary>
    public class Object
    {
        private static int nextId;
        private string objectName = "";
        internal int id = ++nextId;
        internal bool isDestroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public override bool Equals(object other) => other is Object obj ? this == obj : other == null && IsNull(this);

        public override int GetHashCode() => id;

        private static bool IsNull(Object obj) => obj is null || obj.isDestroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t) => Host.ScheduleDestroy(obj, t);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject clone = original.CloneTree(null, copies);
            clone.name = original.name + "(Clone)";
            foreach (Object copy in copies.Values)
            {
                // References inside the copied hierarchy point at the copies, as in Unity.
                for (Type type = copy.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(copy) is Object target && copies.TryGetValue(target, out Object mapped)) field.SetValue(copy, mapped);
                    }
                }
            }
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return clone;
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return Host.FindAll<T>().FirstOrDefault();
        }

        internal Object Copy()
        {
            // MemberwiseClone copies every field, private and non-serialized ones included, and
            // leaves list and array fields shared with the original. Unity's Instantiate copies
            // only serialized fields and gives the clone its own lists, so a non-serialized field
            // there starts from its initial value.
            var copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }
    }

    /// <summary>
    /// An object in the scene: a name, tag, layer, active state and its components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Host.objects.Add(this);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(type);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here, while Unity's SetActive also calls OnEnable or OnDisable on
        /// the scripts whose active state flips.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // The editor validates a component when it is added.
            if (component is MonoBehaviour behaviour) Host.Send(behaviour, "OnValidate");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// An undefined tag gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => Host.objects.FirstOrDefault(g => g.activeInHierarchy && g.CompareTag(tag));

        internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> copies)
        {
            var clone = new GameObject(name, transform.GetType()) { tag = tag, layer = layer, activeSelf = activeSelf };
            copies[this] = clone;
            copies[transform] = clone.transform;
            clone.transform.parent = parent;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                var copy = (Component)component.Copy();
                copy.gameObject = clone;
                if (copy is MonoBehaviour behaviour) behaviour.started = false;
                clone.components.Add(copy);
                copies[component] = copy;
            }
            foreach (Transform child in transform.children.ToList()) child.gameObject.CloneTree(clone.transform, copies);
            return clone;
        }
    }

    /// <summary>
    /// A part attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    /// <summary>
    /// A component that can be switched off.
    /// </summary>
    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain flag here, while in Unity switching enabled on a MonoBehaviour calls its
        /// OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// Base of the game's scripts: the engine sends them messages by name and runs their coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => routine.done = true;

        public void Invoke(string methodName, float time) => Host.Invoke(this, methodName, time);
    }

    /// <summary>
    /// A running coroutine.
    /// </summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool done;
    }

    /// <summary>
    /// Suspends a coroutine for the given seconds of scaled time.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Position, rotation and scale of an object, and its place in the hierarchy. The world position
    /// is the parent's position plus the local position times the parent's scale; each transform
    /// keeps its own rotation.
    /// </summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // Parent rotation plays no part in position or rotation here. In Unity the world
            // position is turned by the parents' rotations, and rotation combines them with the
            // local one.
            get { return parent == null ? localPosition : parent.position + Scaled(localPosition, parent.lossyScale, false); }
            set { localPosition = parent == null ? value : Scaled(value - parent.position, parent.lossyScale, true); }
        }

        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                // Only the world position is kept on reparenting, while Unity's parent setter also
                // adjusts local rotation and scale to keep the world ones.
                Vector3 world = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = world;
            }
        }

        internal Vector3 lossyScale => parent == null ? localScale : Scaled(localScale, parent.lossyScale, false);

        /// <summary>
        /// This searches direct children only, by exact name, while Unity's Find also takes a path
        /// such as "a/b" through several levels.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToList()) child.parent = null;
        }

        private static Vector3 Scaled(Vector3 v, Vector3 s, bool divide)
        {
            return divide
                ? new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z)
                : new Vector3(v.x * s.x, v.y * s.y, v.z * s.z);
        }
    }

    /// <summary>
    /// The transform of a UI element.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }
}
