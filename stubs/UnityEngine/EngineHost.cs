// Stand-in for the engine's player loop: the host (player, tests) loads scenes and runs frames of
// simulated time through this class. Not a Unity API.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float FrameStep = 1f / 30f;

        // Where the scene and prefab layouts are: env UNITY_LAYOUTS, else <program folder>/Layouts.
        static string layoutFolder;
        public static string LayoutFolder
        {
            get => layoutFolder ?? Environment.GetEnvironmentVariable("UNITY_LAYOUTS") ?? Path.Combine(AppContext.BaseDirectory, "Layouts");
            set => layoutFolder = value;
        }

        // Where the engine prints logs, Quit and OpenURL.
        public static TextWriter Log = Console.Out;

        // Messages of the errors and exceptions logged since the last Reset.
        public static readonly List<string> Errors = new List<string>();

        public static bool QuitRequested { get; internal set; }

        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Object obj, double at)> pendingDestroys = new List<(Object, double)>();
        internal static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        static readonly List<Task> requests = new List<Task>();
        internal static int mainThread = Environment.CurrentManagedThreadId;
        internal static bool inFrame;

        // Destroys every object without calling scripts, and starts time, input, the scheduler,
        // PlayerPrefs (read again from the file) and the log handlers afresh.
        public static void Reset()
        {
            mainThread = Environment.CurrentManagedThreadId;
            inFrame = false;
            foreach (Transform r in roots) foreach (GameObject g in r.go.All()) g.MarkDestroyed();
            roots.Clear();
            Resources.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            lock (requests) requests.Clear();
            mainQueue.Clear();
            SceneManager.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reload();
            Application.ClearHandlers();
            QuitRequested = false;
            lock (Errors) Errors.Clear();
        }

        public static void LoadScene(string name)
        {
            mainThread = Environment.CurrentManagedThreadId;
            SceneManager.LoadScene(name);
            SceneManager.ProcessLoads();
        }

        // Game code runs under this scheduler, so task continuations it schedules (ContinueWith) come
        // back on the main thread at the next frame instead of racing the frame loop.
        sealed class MainScheduler : TaskScheduler
        {
            protected override void QueueTask(Task task) => mainQueue.Enqueue(() => TryExecuteTask(task));
            protected override bool TryExecuteTaskInline(Task task, bool queued) => Environment.CurrentManagedThreadId == mainThread && TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => mainQueue.Count == 0 ? Array.Empty<Task>() : null;
        }

        static readonly MainScheduler scheduler = new MainScheduler();

        // Runs host code (a tap, a test's call into the game) the way a frame runs game code.
        public static void Invoke(Action action)
        {
            mainThread = Environment.CurrentManagedThreadId;
            if (TaskScheduler.Current == scheduler) { action(); return; }
            var task = new Task(action);
            task.RunSynchronously(scheduler);
            if (task.IsFaulted) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
        }

        public static void Step() => Invoke(Frame);

        static void Frame()
        {
            Task[] waiting;
            lock (requests) { waiting = requests.ToArray(); requests.Clear(); }
            foreach (Task t in waiting)
                try { t.Wait(); } catch (AggregateException) { }
            while (mainQueue.TryDequeue(out Action a)) a();
            Input.BeginFrame();
            inFrame = true;

            SceneManager.ProcessLoads();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    if (mb.Message("Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            Run("Update");
            Animator.Tick();
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.done || Time.frames <= i.frame || Time.now + 1e-6 < i.at) continue;
                if (i.owner.destroyed) { i.done = true; continue; }
                if (i.rate > 0f) i.at += i.rate; else i.done = true;
                var m = Messages.Find(i.owner.GetType(), i.method, 0);
                if (m != null) Messages.Call(i.owner, m);
                else Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
            RunCoroutines(false);
            Run("LateUpdate");
            RunCoroutines(true);

            var due = pendingDestroys.Where(p => p.at <= Time.now + 1e-6).ToList();
            pendingDestroys.RemoveAll(p => p.at <= Time.now + 1e-6);
            foreach (var p in due) Object.DestroyNow(p.obj);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.done);
            inFrame = false;
            Time.Advance(FrameStep);
            Input.EndFrame();
        }

        static void Run(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Message(message);
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame == endOfFrame && c.Ready()) c.Advance();
        }

        // Runs frames for that much game time, counted unscaled (a paused game does not hang the host);
        // stops early when the game quits.
        public static void Run(float seconds)
        {
            for (int n = (int)Math.Ceiling(seconds / FrameStep - 1e-4); n > 0 && !QuitRequested; n--) Step();
        }

        // Runs frames until cond() holds (checked before each frame) or maxSeconds have passed; returns cond().
        public static bool RunUntil(Func<bool> cond, float maxSeconds)
        {
            for (int n = (int)Math.Ceiling(maxSeconds / FrameStep - 1e-4); n > 0 && !QuitRequested && !cond(); n--) Step();
            return cond();
        }

        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void SetTouchCount(int n) => Input.Touch(n);

        public static void SendApplicationPause(bool paused) => SendToAll("OnApplicationPause", paused);
        public static void SendApplicationQuit() => SendToAll("OnApplicationQuit");

        static void SendToAll(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.destroyed || !mb.go.activeInHierarchy) continue;
                var m = Messages.Find(mb.GetType(), method, args.Length);
                if (m != null) Messages.Call(mb, m, args);
            }
        }

        // The roots of the loaded scene and of DontDestroyOnLoad, in the order they became roots.
        public static IEnumerable<GameObject> RootObjects() => roots.Select(r => r.go).ToArray();

        // A web or file load in flight: the next frame waits for it (it must end by its own timeout).
        internal static void TrackRequest(Task t)
        {
            lock (requests) requests.Add(t);
        }
    }
}
