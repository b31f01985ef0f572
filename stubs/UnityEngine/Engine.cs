// Plain stand-in for the Unity engine (not Unity's code): the frame loop, driven by the host, and the host's hooks
// (scenes, resources, taps and keys). Nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        // Host: the exceptions that scripts threw, logged as the engine logs them.
        public static readonly List<Exception> Exceptions = new List<Exception>();
        static readonly List<KeyCode> queuedKeys = new List<KeyCode>();
        static Vector3? queuedTap;

        // Host: starts again from nothing: no objects, assets, scenes or time.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToList())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            Exceptions.Clear();
            destroyQueue.Clear();
            sceneBuilders.Clear();
            SceneManager.buildOrder.Clear();
            SceneManager.pending.Clear();
            SceneManager.active = new Scene { name = "", buildIndex = -1 };
            Resources.assets.Clear();
            queuedKeys.Clear();
            queuedTap = null;
            Input.keysDown.Clear();
            Input.mouseDown = false;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = Time.timeSinceLevelLoad = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Screen.SetResolution(1920, 1080, true);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
            Physics2D.ResetState();
            Animator.ResetState();
        }

        // Host: a scene of the build, in build order; build creates its objects when the scene loads.
        public static void RegisterScene(string name, Action build)
        {
            if (!SceneManager.buildOrder.Contains(name)) SceneManager.buildOrder.Add(name);
            sceneBuilders[name] = build;
        }

        // Host: makes the named scene the active one now (as the engine does at start-up) and builds it.
        public static void StartScene(string name)
        {
            foreach (GameObject go in objects.ToList())
                if (go.inScene && go.transform.parent == null) Object.DestroyNow(go);
            int index = SceneManager.buildOrder.IndexOf(name);
            SceneManager.active = new Scene { name = name, buildIndex = index };
            Time.timeSinceLevelLoad = 0;
            if (sceneBuilders.TryGetValue(name, out Action build)) build();
        }

        // Host: an asset under a Resources path (a prefab is built with Prefab()).
        public static void AddResource(string path, Object asset) { Resources.assets[path] = asset; }

        // Host: a new prefab: a GameObject outside the scene that gets no messages; its children join it.
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.asset = true;
            return go;
        }

        // Host: input for the next frame.
        public static void Tap(Vector2 screenPoint) { queuedTap = screenPoint; }
        public static void Press(KeyCode key) { queuedKeys.Add(key); }

        // Host: runs frames of the given length for the given (unscaled) time.
        public static void Run(float seconds, float frameLength = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += frameLength) Frame(frameLength);
        }

        // Host: runs one frame.
        public static void Frame(float frameLength = 1f / 30f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = frameLength;
            Time.deltaTime = frameLength * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            Time.realtimeSinceStartup += frameLength;

            Input.keysDown.Clear();
            Input.keysDown.AddRange(queuedKeys);
            queuedKeys.Clear();
            Input.mouseDown = queuedTap.HasValue;
            if (queuedTap.HasValue) Input.mousePosition = queuedTap.Value;
            queuedTap = null;

            List<MonoBehaviour> behaviours = LiveBehaviours();
            foreach (MonoBehaviour mb in behaviours)
                if (!mb.started && Runs(mb))
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            foreach (MonoBehaviour mb in behaviours)
                if (mb.started && Runs(mb)) Send(mb, "Update");

            Physics2D.StepBodies(Time.deltaTime);
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObject.live) co.Stop();
                else if (co.Ready) co.Step();
            }
            Physics2D.StepTriggers();
            Animator.StepEvents();
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (Runs(mb)) Send(mb, "OnGUI");
            EndFrame();
        }

        static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabledValue && mb.awoken && mb.gameObject.live; }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToList())
                if (go.live) list.AddRange(go.components.OfType<MonoBehaviour>());
            return list;
        }

        static void EndFrame()
        {
            foreach (var due in destroyQueue.Where(d => d.Value <= Time.time).ToList())
            {
                destroyQueue.Remove(due);
                Object.DestroyNow(due.Key);
            }
            while (SceneManager.pending.Count > 0)
            {
                var next = SceneManager.pending[0];
                next.Value.progress = 0.9f;
                if (!next.Value.allowSceneActivation) break;
                SceneManager.pending.RemoveAt(0);
                if (SceneManager.pending.Count > 0) continue;
                StartScene(next.Key);
                next.Value.progress = 1f;
                next.Value.isDone = true;
            }
        }

        // Messages: a method of that name on the behaviour, private ones too, as the engine finds them.
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

        internal static bool Send(MonoBehaviour target, string name, params object[] args)
        {
            var key = new KeyValuePair<Type, string>(target.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo[] found))
            {
                var all = new List<MethodInfo>();
                for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    all.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(m => m.Name == name));
                methods[key] = found = all.ToArray();
            }
            MethodInfo method = found.FirstOrDefault(m => m.GetParameters().Length == args.Length && (args.Length == 0 || args[0] == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])))
                ?? found.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null) return false;
            object result;
            try
            {
                result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                // As the engine does: the error is logged and the frame goes on.
                Exceptions.Add(e.InnerException);
                Debug.LogError(e.InnerException);
                return true;
            }
            if (result is System.Collections.IEnumerator routine) target.StartCoroutine(routine);
            return true;
        }
    }
}
