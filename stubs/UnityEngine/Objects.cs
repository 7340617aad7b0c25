// Stand-in for the Unity engine's object model (UnityEngine.CoreModule): objects, GameObjects, components,
// transforms and the frame loop that the host runs one frame at a time. Not the engine: a plain model of it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;

        public string name
        {
            // Unity's setter on a component renames its GameObject; here it writes a field that
            // the getter ignores while a GameObject is attached.
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : _name;
            set => _name = value;
        }

        private static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Unity appends the type in parentheses after the name; this stub gives the name alone.
        /// </summary>
        public override string ToString() => name;

        internal object ShallowCopy() => MemberwiseClone();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        /// <summary>
        /// Only GameObjects can be cloned here; Unity also clones components, together with their
        /// GameObject, and other objects.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var go = original as GameObject;
            return Instantiate(original, go.transform.position, go.transform.rotation, null);
        }

        // Copies the hierarchy and each component's fields; references inside the hierarchy point at the copy,
        // and [Serializable] data classes are copied, not shared.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var source = original as GameObject ?? throw new ArgumentException("Only GameObjects can be instantiated here.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            foreach (var component in map.Values.OfType<Component>().Where(c => c is not Transform).ToList())
            {
                FixFields(component, component.GetType(), map);
            }
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            // Awake runs here on inactive objects too; Unity calls it only on active ones.
            foreach (var behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true))
            {
                EngineLoop.Call(behaviour, "Awake");
            }
            return clone as T;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Where(c => c is not Transform))
            {
                var copy = (Component)component.ShallowCopy();
                copy.gameObject = go;
                go.components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Copies every field, private and unserialized ones too, whereas Unity's Instantiate
        /// copies only serialized fields.
        /// </summary>
        private static void FixFields(object target, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(target);
                    if (value == null || value is ValueType)
                    {
                        continue;
                    }
                    if (map.TryGetValue(value, out object mapped))
                    {
                        field.SetValue(target, mapped);
                    }
                    else if (value is not Object && value.GetType().IsClass && value.GetType().IsSerializable && value is not string && value is not Delegate)
                    {
                        object copy = value is Array array ? array.Clone() : MemberwiseCloneMethod.Invoke(value, null);
                        map[value] = copy;
                        if (copy is not Array)
                        {
                            FixFields(copy, copy.GetType(), map);
                        }
                        field.SetValue(target, copy);
                    }
                }
            }
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        // Takes effect at the end of the frame, or after t seconds of game time.
        public static void Destroy(Object obj, float t) => EngineLoop.ScheduleDestroy(obj, t);

        /// <summary>
        /// Does nothing here: this stub has one scene and no scene loading.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// Inactive objects are searched too, unlike Unity's default, which skips them.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object
            => EngineLoop.Scene.SelectMany(go => go.components).OfType<T>().FirstOrDefault(c => c != null);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineLoop.Register(this);
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unity calls OnEnable or OnDisable when this changes, and Awake on first activation; this
        /// stub calls none of them.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Calls Awake at once, as the engine does.
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Call(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.Where(c => c != null).OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeSelf)
            {
                return;
            }
            result.AddRange(go.components.Where(c => c != null).OfType<T>());
            foreach (var child in go.transform.children)
            {
                Collect(child.gameObject, includeInactive, result);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            // Parent rotation and scale are ignored: the world position is just a sum of local
            // positions, unlike Unity.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Quaternion rotation
        {
            // The world rotation equals the local rotation here; Unity combines it with the
            // parents' rotations.
            get => localRotation;
            set => localRotation = value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            // Only the position is kept; Unity also keeps the world rotation and scale.
            if (worldPositionStays)
            {
                position = world;
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
    }

    // The engine's player loop, driven by the host: one call a frame.
    public static class EngineLoop
    {
        private static readonly List<GameObject> scene = new List<GameObject>();
        private static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<Object, float> lifetimes = new Dictionary<Object, float>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // Every GameObject of the scene, in creation order (destroyed ones included until they are gone).
        public static IReadOnlyList<GameObject> Scene => scene;

        // Everything that the scene held at some time, in creation order; the host reads what is new.
        public static readonly List<GameObject> Created = new List<GameObject>();

        internal static void Register(GameObject go)
        {
            scene.Add(go);
            Created.Add(go);
        }

        // Takes a GameObject and its children out of the scene: it becomes an asset (a prefab).
        public static void MakePrefab(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                scene.Remove(t.gameObject);
                Created.Remove(t.gameObject);
            }
        }

        public static float? LifetimeOf(Object obj) => lifetimes.TryGetValue(obj, out float t) ? t : null;

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null)
            {
                return;
            }
            if (t > 0f)
            {
                lifetimes[obj] = t;
            }
            pendingDestroys.Add((obj, Time.time + Math.Max(0f, t)));
        }

        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            // FixedUpdate runs exactly once a frame here, while Unity runs it once per fixed
            // timestep that fits; Start and OnEnable are never sent.
            Run("FixedUpdate");
            Run("Update");
            Run("LateUpdate");
            Event.current = new Event { type = EventType.Repaint };
            // Unity calls OnGUI once per event, layout and repaint included; here it runs once,
            // with a Repaint event.
            Run("OnGUI");
            Event.current = null;
            Input.EndFrame();
            var due = pendingDestroys.Where(p => p.at <= Time.time + 1e-4f).ToList();
            pendingDestroys.RemoveAll(p => p.at <= Time.time + 1e-4f);
            foreach (var (obj, _) in due)
            {
                DestroyNow(obj);
            }
        }

        // The game quits: every object is destroyed.
        public static void Quit()
        {
            // Unity first sends OnApplicationQuit to behaviours; this stub sends only OnDestroy.
            foreach (var go in scene.Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }
            pendingDestroys.Clear();
        }

        private static void Run(string message)
        {
            foreach (var go in scene.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (behaviour.enabled && !behaviour.destroyed)
                    {
                        Call(behaviour, message);
                    }
                }
            }
        }

        public static void Call(MonoBehaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = behaviour.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[key] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(behaviour.GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
            {
                DestroyTree(child.gameObject);
            }
            foreach (var component in go.components.ToList())
            {
                DestroyNow(component);
            }
            go.destroyed = true;
            scene.Remove(go);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.transform.parent?.children.Remove(go.transform);
                DestroyTree(go);
                return;
            }
            if (obj is Component component2)
            {
                if (component2 is MonoBehaviour behaviour)
                {
                    // Unity calls OnDisable before OnDestroy on an enabled behaviour; this stub
                    // calls only OnDestroy.
                    Call(behaviour, "OnDestroy");
                }
                component2.destroyed = true;
                if (component2 is not Transform)
                {
                    component2.gameObject.components.Remove(component2);
                }
                return;
            }
            obj.destroyed = true;
        }
    }
}
