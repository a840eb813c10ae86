// Stand-in for Unity's object model: Object, GameObject, Component, Transform (world pose through
// the parent chain), MonoBehaviour messages (Awake at once on an active object or at activation,
// Start before the first Update) and ScriptableObject.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Equality here is plain reference equality, so a destroyed object is not equal to null,
    /// unlike Unity, whose overloaded == and != operators treat destroyed objects as null.
    /// </summary>
    public class Object
    {
        public string name;

        internal bool destroyed;

        /// <summary>
        /// Clones the object's whole hierarchy; references inside it point at the clones, and
        /// materials are copied.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var root = original is Component component ? component.gameObject : (GameObject)(Object)original;
            root.CloneInto(map, null);
            foreach (var clone in map.Values)
            {
                if (clone is Component)
                {
                    for (var type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                    {
                        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            var value = field.GetValue(clone);
                            if (value is Material material)
                                field.SetValue(clone, new Material(material));
                            else if (value is Object target && map.TryGetValue(target, out var mapped))
                                field.SetValue(clone, mapped);
                        }
                    }
                }
            }
            var result = (GameObject)map[root];
            result.Activate();
            return (T)map[original];
        }

        /// <summary>
        /// The live behaviours of type T on active objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            // Only MonoBehaviours are searched, so a T such as Transform or Camera gives an empty
            // array here, unlike Unity, which returns every active loaded object of that type.
            foreach (var behaviour in MonoBehaviour.Live)
            {
                if (behaviour is T match && behaviour.gameObject.activeInHierarchy)
                    found.Add(match);
            }
            return found.ToArray();
        }

        internal Object Copy() => (Object)MemberwiseClone();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            activeSelf = true;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get; private set; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Only Awake is sent, and deactivating sends nothing, whereas Unity also calls
            // OnEnable and OnDisable when the active state changes.
            if (value)
                Activate();
        }

        internal void Activate()
        {
            if (!activeInHierarchy)
                return;
            foreach (var component in components.ToArray())
                (component as MonoBehaviour)?.Wake();
            foreach (var child in transform.children.ToArray())
                child.gameObject.Activate();
        }

        /// <summary>
        /// A RectTransform takes the place of the object's Transform, as in Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            if (component is Transform replacement)
            {
                replacement.Adopt(transform);
                components.Remove(transform);
                transform = replacement;
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
                if (activeInHierarchy)
                    behaviour.Wake();
            }
            return component;
        }

        /// <summary>
        /// Finds the first component of type T or of a type derived from it.
        /// </summary>
        public T GetComponent<T>() where T : class
        {
            foreach (var component in components)
            {
                if (component is T match)
                    return match;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found) where T : class
        {
            if (!activeInHierarchy)
                return;
            foreach (var component in components)
            {
                if (component is T match)
                    found.Add(match);
            }
            foreach (var child in transform.children)
                child.gameObject.Collect(found);
        }

        internal void CloneInto(Dictionary<Object, Object> map, Transform parent)
        {
            // The clone keeps the original's name, unlike Unity, which adds "(Clone)" to the name
            // of the instantiated root.
            var clone = new GameObject(name) { activeSelf = activeSelf };
            clone.components.Clear();
            map[this] = clone;
            foreach (var component in components)
            {
                var copy = (Component)component.Copy();
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[component] = copy;
                if (copy is Transform copiedTransform)
                {
                    copiedTransform.children = new List<Transform>();
                    copiedTransform.parent = parent;
                    parent?.children.Add(copiedTransform);
                    clone.transform = copiedTransform;
                }
                if (copy is MonoBehaviour behaviour)
                {
                    behaviour.awoken = false;
                    behaviour.started = false;
                    MonoBehaviour.Live.Add(behaviour);
                }
            }
            foreach (var child in transform.children)
                child.gameObject.CloneInto(map, clone.transform);
        }

        internal void DestroyAll()
        {
            destroyed = true;
            foreach (var component in components)
                component.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() where T : class => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; internal set; }

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        /// <summary>
        /// The world position.
        /// </summary>
        public Vector3 position => parent == null ? localPosition : parent.TransformPoint(localPosition);

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = parent == null ? point : parent.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale, Vector3.zero);
        }

        /// <summary>
        /// Keeps the world position, rotation and scale.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            localPosition = newParent == null ? worldPosition : newParent.InverseTransformPoint(worldPosition);
            localRotation = newParent == null ? worldRotation : Quaternion.Inverse(newParent.rotation) * worldRotation;
            localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale, localScale);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b, Vector3 fallback) => new Vector3(
            b.x != 0f ? a.x / b.x : fallback.x,
            b.y != 0f ? a.y / b.y : fallback.y,
            b.z != 0f ? a.z / b.z : fallback.z);

        internal void Adopt(Transform old)
        {
            parent = old.parent;
            children = old.children;
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            if (parent != null)
                parent.children[parent.children.IndexOf(old)] = this;
            foreach (var child in children)
                child.parent = this;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static List<MonoBehaviour> Live = new List<MonoBehaviour>();

        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        internal bool awoken;
        internal bool started;

        internal void Wake()
        {
            if (awoken || destroyed)
                return;
            awoken = true;
            Send("Awake");
        }

        /// <summary>
        /// Calls a message method (Awake, Start, Update) if the class or a base class declares one.
        /// </summary>
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var type = GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = method;
            }
            method?.Invoke(this, null);
        }

        /// <summary>
        /// Runs the routine to its first yield at once; the rest runs in the frame steps.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Host.Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
                coroutine.stopped = true;
        }
    }
}
