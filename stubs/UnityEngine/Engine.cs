// Stand-in for the Unity engine's object model (UnityEngine): objects, components, the lifecycle
// calls in Unity's order and coroutines. Nothing is rendered; the host drives time with
// Engine.Advance, as Unity's player loop would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Unity destroys any object passed, a single component included, and waits until the end
        /// of the frame to do it. This stub ignores anything but a GameObject, and it tears the
        /// tree down at once, calling OnDisable and OnDestroy immediately.
        /// </summary>
        public static void Destroy(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go == null)
            {
                return;
            }
            bool wasActive = go.activeInHierarchy;
            go.transform.m_parent?.m_children.Remove(go.transform);
            Engine.DestroyTree(go, wasActive);
        }

        /// <summary>Builds a new object from a prefab that Resources.Load returned.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Unity can clone any object or component. This stub casts the original to GameObject
            // and builds from its layout, so passing a component fails the cast.
            return (T)(Object)Layout.Build(((GameObject)(Object)original).m_layout, parent);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            return Engine.s_objects.Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.m_components).FirstOrDefault(type.IsInstanceOfType);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal string m_layout;

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => m_layout == null && activeSelf && (transform.m_parent == null || transform.m_parent.gameObject.activeInHierarchy);

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            m_components.Add(transform);
            Engine.s_objects.Add(this);
        }

        internal GameObject(string name, string layout) : this(name)
        {
            m_layout = layout;
            Engine.s_objects.Remove(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.m_type) == null)
                {
                    AddComponent(required.m_type);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            m_components.Add(component);
            if (activeInHierarchy && component is MonoBehaviour behaviour)
            {
                Engine.Enable(behaviour);
            }
            return component;
        }

        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T GetComponentInChildren<T>()
        {
            return Engine.Tree(this, true).SelectMany(go => go.m_components).OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            List<MonoBehaviour> behaviours = Engine.Tree(this, false).SelectMany(go => go.m_components).OfType<MonoBehaviour>().ToList();
            activeSelf = value;
            if (wasActive == activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.m_destroyed))
            {
                if (value)
                {
                    Engine.Enable(behaviour);
                }
                else
                {
                    Engine.Call(behaviour, "OnDisable");
                    Engine.StopCoroutines(behaviour, c => true);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public sealed class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Transform parent => m_parent;

        /// <summary>
        /// Unlike Unity, reparenting here sends no OnEnable or OnDisable calls, even when the move
        /// changes activeInHierarchy.
        /// </summary>
        public void SetParent(Transform parent)
        {
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain flag here. Unity calls OnEnable and OnDisable when enabled changes on a
        /// MonoBehaviour, but this stub calls neither, and the flag only gates Animator ticks.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_engineAwake;
        internal bool m_engineStarted;

        /// <summary>
        /// Unity refuses to start a coroutine on an inactive object. This stub starts it regardless
        /// and runs its first step at once, as Unity does for an active one.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { m_owner = this, m_routine = routine };
            Engine.s_coroutines.Add(coroutine);
            Engine.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.m_routine == routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal double m_due;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_type;
        public RequireComponent(Type type) { m_type = type; }
    }

    /// <summary>
    /// The host's side of the engine: the player loop that runs Starts, animators and coroutines
    /// frame by frame, application pause, and a restart of the scene.
    /// </summary>
    public static class Engine
    {
        public const double FRAME = 0.1;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();

        /// <summary>Seconds of engine time since the scene started.</summary>
        public static double Time { get; private set; }

        /// <summary>Advances engine time by whole frames, at least one.</summary>
        public static void Advance(double seconds)
        {
            // Only Start, animator ticks and coroutines run each frame; Update and LateUpdate,
            // which Unity's player loop calls every frame, are never called here.
            for (int frames = Math.Max(1, (int)Math.Ceiling(seconds / FRAME - 1e-6)); frames > 0; frames--)
            {
                RunStarts();
                Time += FRAME;
                foreach (Animator animator in s_objects.Where(go => go.activeInHierarchy).SelectMany(go => go.m_components).OfType<Animator>().ToList())
                {
                    animator.Tick(FRAME);
                }
                foreach (Coroutine coroutine in s_coroutines.Where(c => c.m_due <= Time + 1e-6).ToList())
                {
                    if (s_coroutines.Contains(coroutine))
                    {
                        Step(coroutine);
                    }
                }
            }
        }

        /// <summary>Tells every live script that the application was paused or resumed.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in s_objects.SelectMany(go => go.m_components).OfType<MonoBehaviour>().ToList())
            {
                Call(behaviour, "OnApplicationPause", paused);
            }
        }

        /// <summary>Destroys the whole scene and starts the clock again, as a new launch does.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.Where(go => go.transform.parent == null).ToList())
            {
                Object.Destroy(go);
            }
            s_coroutines.Clear();
            s_pendingStart.Clear();
            Time = 0;
        }

        internal static IEnumerable<GameObject> Tree(GameObject root, bool all)
        {
            yield return root;
            foreach (Transform child in root.transform.m_children.ToList())
            {
                if (all || child.gameObject.activeSelf)
                {
                    foreach (GameObject go in Tree(child.gameObject, all))
                    {
                        yield return go;
                    }
                }
            }
        }

        internal static void Enable(MonoBehaviour behaviour)
        {
            if (!behaviour.m_engineAwake)
            {
                behaviour.m_engineAwake = true;
                Call(behaviour, "Awake");
            }
            if (behaviour.m_destroyed || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            Call(behaviour, "OnEnable");
            if (!behaviour.m_engineStarted && !s_pendingStart.Contains(behaviour))
            {
                s_pendingStart.Add(behaviour);
            }
        }

        internal static void DestroyTree(GameObject root, bool wasActive)
        {
            foreach (GameObject go in Tree(root, true).Where(go => !go.m_destroyed).ToList())
            {
                foreach (MonoBehaviour behaviour in go.m_components.OfType<MonoBehaviour>().Where(b => b.m_engineAwake && !b.m_destroyed))
                {
                    if (wasActive && go.activeSelf)
                    {
                        Call(behaviour, "OnDisable");
                    }
                    Call(behaviour, "OnDestroy");
                    StopCoroutines(behaviour, c => true);
                }
                go.m_destroyed = true;
                go.m_components.ForEach(c => c.m_destroyed = true);
                s_objects.Remove(go);
            }
        }

        private static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                List<MonoBehaviour> pending = s_pendingStart.ToList();
                s_pendingStart.Clear();
                foreach (MonoBehaviour behaviour in pending.Where(b => !b.m_destroyed && !b.m_engineStarted && b.gameObject.activeInHierarchy))
                {
                    behaviour.m_engineStarted = true;
                    Call(behaviour, "Start");
                }
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.m_routine.MoveNext();
            }
            catch
            {
                s_coroutines.Remove(coroutine);
                throw;
            }
            if (!more)
            {
                s_coroutines.Remove(coroutine);
                return;
            }
            // Only WaitForSeconds is honoured, and any other yielded value, a nested IEnumerator
            // included, resumes the coroutine next frame. Unity instead runs a yielded IEnumerator
            // as a nested coroutine and waits for it.
            WaitForSeconds wait = coroutine.m_routine.Current as WaitForSeconds;
            coroutine.m_due = Time + (wait != null ? wait.m_seconds : 0);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            s_coroutines.RemoveAll(c => c.m_owner == owner && match(c));
        }

        /// <summary>Calls a lifecycle method by name, private or protected, as Unity does.</summary>
        internal static void Call(MonoBehaviour behaviour, string method, params object[] args)
        {
            Type[] types = args.Select(a => a.GetType()).ToArray();
            for (Type type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo info = type.GetMethod(method, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
                if (info != null)
                {
                    try
                    {
                        info.Invoke(behaviour, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }
}
