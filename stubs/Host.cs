// Stand-in for the Unity player's main loop and its static services (Time, Application, Debug,
// Gizmos): frames run in Unity's order, messages found by name, coroutines, Invoke and delayed
// Destroy. Host holds the few calls the start makes to play the engine's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// The engine's side of the game: keeps the scene's objects and runs its frames of 1/60 s.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static int frameCount;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object target, float due)> destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Adds a scene to the build list under its name; the next free build index is its own.
        /// </summary>
        public static void AddScene(string name, Action build) => SceneManager.Add(name, build);

        /// <summary>
        /// Every component of type T on the scene's active objects.
        /// </summary>
        public static List<T> FindAll<T>() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToList();

        public static void Press(Key key) => Keyboard.current[key].Press(frameCount + 1);

        public static void Release(Key key) => Keyboard.current[key].isPressed = false;

        public static void RunSeconds(float seconds)
        {
            for (int i = (int)Math.Round(seconds * 60f); i > 0; i--) RunFrame();
        }

        public static void RunFrame()
        {
            frameCount++;
            Time.deltaTime = Time.timeScale / 60f;
            Time.time += Time.deltaTime;
            foreach (MonoBehaviour behaviour in Behaviours(false))
            {
                if (behaviour.started || !Receives(behaviour)) continue;
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            if (Time.deltaTime > 0f)
            {
                Broadcast("FixedUpdate");
                Physics2D.Simulate(Time.deltaTime);
            }
            Broadcast("Update");
            foreach (Coroutine routine in coroutines.ToList())
            {
                if (!routine.owner || !routine.owner.gameObject.activeInHierarchy) routine.done = true;
                else if (!routine.done && frameCount >= routine.resumeFrame && Time.time >= routine.resumeTime) Advance(routine);
            }
            coroutines.RemoveAll(r => r.done);
            foreach (var call in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.owner) Send(call.owner, call.method);
            }
            Broadcast("LateUpdate");
            foreach (var item in destroys.Where(d => d.due <= Time.time).ToList())
            {
                destroys.Remove(item);
                DestroyNow(item.target);
            }
            SceneManager.LoadPending();
        }

        /// <summary>
        /// Draws the scene view: every OnDrawGizmos, and every OnDrawGizmosSelected as if selected.
        /// </summary>
        public static List<GizmoShape> DrawGizmos()
        {
            Gizmos.drawn = new List<GizmoShape>();
            foreach (MonoBehaviour behaviour in Behaviours(false))
            {
                Send(behaviour, "OnDrawGizmos");
                Send(behaviour, "OnDrawGizmosSelected");
            }
            List<GizmoShape> shapes = Gizmos.drawn;
            Gizmos.drawn = null;
            return shapes;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time) => invokes.Add((owner, method, Time.time + time));

        internal static void ScheduleDestroy(Object target, float time) => destroys.Add((target, Time.time + time));

        /// <summary>
        /// Destroys every object of the scene and forgets what ran in it.
        /// </summary>
        internal static void ClearScene()
        {
            foreach (GameObject root in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(root);
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            Physics2D.Clear();
        }

        internal static IEnumerable<MonoBehaviour> Behaviours(bool mustHaveStarted)
        {
            return FindAll<MonoBehaviour>().Where(b => b.enabled && (b.started || !mustHaveStarted)).ToList();
        }

        internal static bool Receives(MonoBehaviour behaviour) => !behaviour.isDestroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        /// <summary>
        /// Calls a message method by name, whatever its access, as Unity does; an exception is logged
        /// and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message, object argument = null)
        {
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                }
                methods[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours(true))
            {
                if (Receives(behaviour)) Send(behaviour, message);
            }
        }

        private static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                coroutine.done = true;
                return;
            }
            coroutine.resumeFrame = frameCount + 1;
            coroutine.resumeTime = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        private static void DestroyNow(Object target)
        {
            if (!target) return;
            if (target is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToList()) DestroyNow(child.gameObject);
                gameObject.transform.parent?.children.Remove(gameObject.transform);
                objects.Remove(gameObject);
                foreach (Component component in gameObject.components) component.isDestroyed = true;
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            target.isDestroyed = true;
        }
    }

    /// <summary>
    /// Frame timing; deltaTime is 1/60 s times timeScale, and time adds it up.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>
    /// The running application; Quit raises quitting so the host can end.
    /// </summary>
    public static class Application
    {
        public static event Action quitting;

        public static bool isPlaying => true;

        public static void Quit() => quitting?.Invoke();
    }

    /// <summary>
    /// The console, here standard error.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>
    /// Scene view drawing; shapes are recorded while the host draws the gizmos.
    /// </summary>
    public static class Gizmos
    {
        internal static List<GizmoShape> drawn;

        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void DrawLine(Vector3 from, Vector3 to) => drawn?.Add(new GizmoShape("line", color, from, to));

        public static void DrawWireCube(Vector3 center, Vector3 size) => drawn?.Add(new GizmoShape("wire cube", color, center, size));

        public static void DrawWireSphere(Vector3 center, float radius) => drawn?.Add(new GizmoShape("wire sphere", color, center, new Vector3(radius, radius, radius)));
    }

    /// <summary>
    /// One shape drawn in the scene view: a line (from, to), a wire cube (centre, size) or a wire
    /// sphere (centre, radius in each part of the second vector).
    /// </summary>
    public sealed class GizmoShape
    {
        public readonly string kind;
        public readonly Color color;
        public readonly Vector3 a;
        public readonly Vector3 b;

        public GizmoShape(string kind, Color color, Vector3 a, Vector3 b)
        {
            this.kind = kind;
            this.color = color;
            this.a = a;
            this.b = b;
        }

        public override string ToString() => $"{kind} {color} {a} {b}";
    }
}
