// Stand-in for the Unity engine: the player loop, driven one frame at a time by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        private class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float rate;
        }

        private static readonly object NextFrame = new object();
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<(Object obj, float time)> delayedDestroys = new List<(Object, float)>();
        private static List<Action> nextFrameActions = new List<Action>();

        // As the engine's own: continuations of awaits begun in a frame run on the main thread, at the start of a later frame.
        private sealed class FrameContext : System.Threading.SynchronizationContext
        {
            public readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)> Posted =
                new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();

            public override void Post(System.Threading.SendOrPostCallback d, object state) => Posted.Enqueue((d, state));

            public override System.Threading.SynchronizationContext CreateCopy() => this;
        }

        private static FrameContext frameContext = new FrameContext();

        public static IDictionary<string, Type[]> Scenes { get; } = new Dictionary<string, Type[]>();

        // The prefabs a scene names in a serialized GameObject field, keyed "Component.field": the components on the prefab.
        // For a field of a component type (a button, a text), the further components on that field's object.
        // A key "Component.field/Child" names a child object of that field's object, with its components.
        public static IDictionary<string, Type[]> Prefabs { get; } = new Dictionary<string, Type[]>();

        // The number of elements a scene puts in a serialized array field, keyed "Component.field": each element is made
        // as that field's placeholder (with the Prefabs entry of the same key).
        public static IDictionary<string, int> SceneArrays { get; } = new Dictionary<string, int>();

        // The label texts a scene gives the elements of a serialized array of buttons, keyed "Component.field" (one each).
        // For a serialized array of text assets (data files a scene holds), the contents of each.
        public static IDictionary<string, string[]> SceneTexts { get; } = new Dictionary<string, string[]>();

        // The method of the component that a scene's button calls when clicked (its persistent listener), keyed "Component.field".
        public static IDictionary<string, string> SceneListeners { get; } = new Dictionary<string, string>();

        // The name and the local position a scene gives a field's object, keyed "Component.field", where the code finds the
        // object by name or reads where it stands.
        public static IDictionary<string, string> SceneNames { get; } = new Dictionary<string, string>();
        public static IDictionary<string, Vector3> ScenePositions { get; } = new Dictionary<string, Vector3>();

        // What a scene holds in a serialized field that the entries above don't describe (a data file, a list of named
        // pictures), keyed "Component.field".
        public static IDictionary<string, object> SceneValues { get; } = new Dictionary<string, object>();

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Register(GameObject go)
        {
            gameObjects.Add(go);
        }

        internal static void Unregister(GameObject go)
        {
            gameObjects.Remove(go);
        }

        internal static GameObject[] AllGameObjects()
        {
            return gameObjects.ToArray();
        }

        public static void RunNextFrame(Action action)
        {
            nextFrameActions.Add(action);
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            delayedDestroys.Add((obj, time));
        }

        public static void RunFrames(int n, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < n; i++)
            {
                Tick(deltaTime);
            }
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Tick(deltaTime);
            }
            return condition();
        }

        public static void Tick(float deltaTime = 1f / 60f)
        {
            Time.unscaledDeltaTime = deltaTime;
            // No cap by maximumDeltaTime is applied here, while Unity limits deltaTime to it. A 1
            // second step at time scale 1 gives deltaTime 1 here.
            Time.deltaTime = deltaTime * Time.timeScale;
            AudioListener.NextFrame(Time.deltaTime);

            System.Threading.SynchronizationContext outside = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(frameContext);
            for (int pending = frameContext.Posted.Count; pending > 0 && frameContext.Posted.TryDequeue(out var posted); pending--)
            {
                try
                {
                    posted.Item1(posted.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            List<Action> actions = nextFrameActions;
            nextFrameActions = new List<Action>();
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            Component[] live = LiveBehaviours();
            foreach (Component c in live)
            {
                if (!c.started && IsRunning(c))
                {
                    c.started = true;
                    object result = c.SendEngineMessage("Start");
                    if (result is IEnumerator routine && c is MonoBehaviour mb && IsRunning(mb))
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }

            foreach (Component c in LiveBehaviours())
            {
                if (c.started && IsRunning(c))
                {
                    // FixedUpdate runs once per Tick, whatever fixedDeltaTime says. Unity runs it
                    // once for each whole fixed step that fits the elapsed time, which can be none
                    // or several.
                    c.SendEngineMessage("FixedUpdate");
                }
            }
            foreach (Component c in LiveBehaviours())
            {
                if (c.started && IsRunning(c))
                {
                    c.SendEngineMessage("Update");
                }
            }

            RunInvokes();
            ResumeCoroutines(false);

            foreach (Component c in LiveBehaviours())
            {
                if (c.started && IsRunning(c))
                {
                    c.SendEngineMessage("LateUpdate");
                }
            }

            ResumeCoroutines(true);

            foreach (var entry in delayedDestroys.ToArray())
            {
                if (Time.time + Time.deltaTime >= entry.time)
                {
                    delayedDestroys.Remove(entry);
                    Object.Destroy(entry.obj);
                }
            }

            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Time.frameCount++;
            System.Threading.SynchronizationContext.SetSynchronizationContext(outside);
        }

        public static void Reset()
        {
            foreach (GameObject go in AllGameObjects())
            {
                if (go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            gameObjects.Clear();
            coroutines.Clear();
            invokes.Clear();
            delayedDestroys.Clear();
            nextFrameActions.Clear();
            // A new player: what the last one's awaits go on with stays behind in its own context, never run
            frameContext = new FrameContext();
            SceneManager.ResetScenes();
            Time.time = 0f;
            Time.timeSinceLevelLoad = 0f;
            Time.unscaledTime = 0f;
            Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.deltaTime = 1f / 60f;
            Time.unscaledDeltaTime = 1f / 60f;
            Input.ResetState();
            PlayerPrefs.Reload();
        }

        public static void Quit()
        {
            foreach (Component c in LiveBehaviours())
            {
                c.SendEngineMessage("OnApplicationQuit");
            }
        }

        private static Component[] LiveBehaviours()
        {
            List<Component> list = new List<Component>();
            foreach (GameObject go in gameObjects)
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour)
                    {
                        list.Add(c);
                    }
                }
            }
            return list.ToArray();
        }

        private static bool IsRunning(Component c)
        {
            return !c.destroyed && c.awoken && c.EnabledFlag && c.gameObject.activeInHierarchy;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == (object)owner && match(c))
                {
                    Finish(c);
                }
            }
        }

        private static void Finish(Coroutine c)
        {
            c.finished = true;
            c.stack.Clear();
            coroutines.Remove(c);
        }

        private static void Step(Coroutine c)
        {
            while (!c.finished)
            {
                if (c.stack.Count == 0)
                {
                    Finish(c);
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.finished)
                {
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                switch (y)
                {
                    case WaitForSeconds wait:
                        c.resumeTime = Time.time + wait.seconds;
                        c.waitingFor = wait;
                        return;
                    case WaitForEndOfFrame _:
                        c.waitingFor = y;
                        return;
                    case Coroutine other:
                        if (other.finished)
                        {
                            continue;
                        }
                        c.waitingFor = other;
                        return;
                    case AsyncOperation op:
                        if (op.isDone)
                        {
                            continue;
                        }
                        c.waitingFor = op;
                        return;
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    // WaitForFixedUpdate has no case of its own, so it lands here and resumes
                    // after Update of the next frame, like a plain yield null. Unity resumes it
                    // after the fixed update step.
                    default:
                        c.waitingFor = NextFrame;
                        c.resumeTime = Time.frameCount;
                        return;
                }
            }
        }

        private static bool IsReady(Coroutine c, bool endOfFrame)
        {
            switch (c.waitingFor)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time + Time.deltaTime >= c.resumeTime;
                case Coroutine other:
                    return !endOfFrame && other.finished;
                case AsyncOperation op:
                    return !endOfFrame && op.isDone;
                default:
                    return !endOfFrame && Time.frameCount > c.resumeTime;
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.finished || !IsReady(c, endOfFrame))
                {
                    continue;
                }
                if (c.owner.destroyed)
                {
                    Finish(c);
                    continue;
                }
                c.waitingFor = null;
                Step(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = method, time = Time.time + time, rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke pending in invokes.ToArray())
            {
                if (!invokes.Contains(pending) || Time.time + Time.deltaTime < pending.time)
                {
                    continue;
                }
                if (pending.owner.destroyed)
                {
                    invokes.Remove(pending);
                    continue;
                }
                if (pending.rate >= 0f)
                {
                    pending.time += Math.Max(pending.rate, 1e-6f);
                }
                else
                {
                    invokes.Remove(pending);
                }
                MethodInfo info = null;
                for (Type t = pending.owner.GetType(); t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(pending.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }
                if (info == null)
                {
                    Debug.LogError("Trying to Invoke method: " + pending.owner.GetType().Name + "." + pending.method + " couldn't be called.");
                    continue;
                }
                try
                {
                    info.Invoke(pending.owner, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }
    }
}
