// Stand-in for the engine's frame loop, which only the start (stubs/Player) and tests drive:
// Step(deltaTime) runs one frame (Start, FixedUpdate, Update, work posted to the main thread, Invoke, coroutines, Start of
// what these made, LateUpdate,
// OnGUI, end-of-frame coroutines, deferred Destroy) and advances Time; Run loops until Application.Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        class InvokeEntry
        {
            public MonoBehaviour Target;
            public string Method;
            public float At;
            public float Repeat;
        }

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> frameStartActions = new List<Action>();
        static float fixedAccumulator;

        /// <summary>Raised at the start of every frame, before Start and Update (the start feeds input here).</summary>
        public static event Action BeforeFrame;

        internal static void Register(MonoBehaviour b)
        {
            if (!behaviours.Contains(b)) {
                behaviours.Add(b);
            }
        }

        internal static void Unregister(MonoBehaviour b)
        {
            behaviours.Remove(b);
        }

        /// <summary>Runs an action at the start of the next frame (scene loads).</summary>
        internal static void AtNextFrame(Action action)
        {
            lock (frameStartActions) {
                frameStartActions.Add(action);
            }
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Step(float deltaTime)
        {
            // during the frame the engine's context is the thread's (UnitySynchronizationContext)
            var outerContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.Instance);
            try {
                StepFrame(deltaTime);
            } finally {
                SynchronizationContext.SetSynchronizationContext(outerContext);
            }
        }

        static void StepFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.NextFrame();
            if (BeforeFrame != null) {
                BeforeFrame();
            }
            Action[] pending;
            lock (frameStartActions) {
                pending = frameStartActions.ToArray();
                frameStartActions.Clear();
            }
            foreach (var action in pending) {
                action();
            }

            RunStarts();
            fixedAccumulator += Time.deltaTime;
            int fixedSteps = 0;
            // At most five FixedUpdate calls run per frame here, and any leftover time stays in
            // the accumulator for later frames; Unity limits this catch-up through
            // Time.maximumDeltaTime rather than by a fixed count.
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && fixedSteps < 5) {
                fixedAccumulator -= Time.fixedDeltaTime;
                ++fixedSteps;
                Time.InFixedStep = true;
                CallAll("FixedUpdate");
                Time.InFixedStep = false;
            }
            CallAll("Update");
            UnitySynchronizationContext.Instance.ExecuteTasks();
            RunInvokes();
            ResumeCoroutines(false);
            // what these made starts before the end of the frame, as in the engine
            RunStarts();
            CallAll("LateUpdate");
            // OnGUI is called exactly once per frame here; Unity calls it once per GUI event, so
            // at least once for layout and once for repaint in each frame.
            CallAll("OnGUI");
            ResumeCoroutines(true);
            RunDestroys();
        }

        /// <summary>Steps frames until Application.Quit (or <paramref name="maxFrames"/>), keeping real time when <paramref name="realtime"/> is set.</summary>
        public static void Run(float deltaTime = 1f / 60f, int maxFrames = -1, bool realtime = true)
        {
            var clock = Stopwatch.StartNew();
            for (int frame = 0; !Application.QuitRequested && (maxFrames < 0 || frame < maxFrames); ++frame) {
                Step(deltaTime);
                if (realtime) {
                    double wait = (frame + 1) * deltaTime - clock.Elapsed.TotalSeconds;
                    if (wait > 0) {
                        Thread.Sleep(TimeSpan.FromSeconds(wait));
                    }
                }
            }
        }

        static void RunStarts()
        {
            for (int round = 0; round < 10; ++round) {
                var pending = behaviours.Where(b => b.running && !b.started && !b.IsDestroyed).ToArray();
                if (pending.Length == 0) {
                    return;
                }
                foreach (var b in pending) {
                    if (b.running && !b.started && !b.IsDestroyed) {
                        b.started = true;
                        EngineMessages.Call(b, "Start");
                    }
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (var b in behaviours.ToArray()) {
                if (b.running && b.started && !b.IsDestroyed) {
                    EngineMessages.Call(b, message);
                }
            }
        }

        /// <summary>Sends a message with one argument to every awake behaviour (OnApplicationFocus, OnApplicationPause).</summary>
        public static void SendToAll(string message, object argument)
        {
            foreach (var b in behaviours.ToArray()) {
                if (!b.IsDestroyed) {
                    EngineMessages.Call(b, message, argument, true);
                }
            }
        }

        internal static void SendToAll(string message)
        {
            foreach (var b in behaviours.ToArray()) {
                if (!b.IsDestroyed) {
                    EngineMessages.Call(b, message);
                }
            }
        }

        // --- deferred destroy ----------------------------------------------------------------

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        static void RunDestroys()
        {
            var due = destroys.Where(d => d.Value <= Time.time).ToArray();
            foreach (var d in due) {
                destroys.Remove(d);
                if (d.Key) {
                    d.Key.DestroyNow();
                }
            }
        }

        // --- Invoke --------------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { Target = target, Method = method, At = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Any(i => i.Target == (object)target && (method == null || i.Method == method));
        }

        static void RunInvokes()
        {
            foreach (var entry in invokes.ToArray()) {
                if (entry.At > Time.time || !invokes.Contains(entry)) {
                    continue;
                }
                // as in the engine, an invoke fires on an inactive object too; a destroyed one drops it
                if (!entry.Target) {
                    invokes.Remove(entry);
                    continue;
                }
                if (entry.Repeat > 0f) {
                    entry.At += entry.Repeat;
                } else {
                    invokes.Remove(entry);
                }
                EngineMessages.Call(entry.Target, entry.Method);
            }
        }

        // --- coroutines ----------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { Owner = owner, Routine = routine, MethodName = methodName, StartedFrame = Time.frameCount };
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner && c.Routine == routine).ToArray()) {
                Stop(c);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.Owner == (object)owner) {
                Stop(routine);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner && c.MethodName == methodName).ToArray()) {
                Stop(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => c.Owner == (object)owner).ToArray()) {
                Stop(c);
            }
        }

        static void Stop(Coroutine c)
        {
            c.Done = true;
            coroutines.Remove(c);
            foreach (var child in coroutines.Where(x => x.Parent == c).ToArray()) {
                Stop(child);
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c.Waiting;
            if (w is WaitForEndOfFrame) {
                return endOfFrame;
            }
            if (endOfFrame) {
                return false;
            }
            // A WaitForFixedUpdate yield is handled like a null yield here and resumes after the
            // next frame's Update; in Unity it resumes right after the next FixedUpdate step.
            if (w == null || w is WaitForFixedUpdate) {
                return Time.frameCount > c.StartedFrame;
            }
            if (w is WaitForSeconds) {
                return Time.time >= c.ResumeAt;
            }
            if (w is Coroutine) {
                return ((Coroutine)w).Done;
            }
            if (w is AsyncOperation) {
                return ((AsyncOperation)w).isDone;
            }
            if (w is CustomYieldInstruction) {
                return !((CustomYieldInstruction)w).keepWaiting;
            }
            return Time.frameCount > c.StartedFrame;
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray()) {
                if (!c.Done && coroutines.Contains(c) && Ready(c, endOfFrame)) {
                    Advance(c);
                }
            }
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        static void Advance(Coroutine c)
        {
            bool more;
            try {
                more = c.Routine.MoveNext();
            } catch (Exception e) {
                Debug.LogException(e);
                more = false;
            }
            if (c.Done) {
                return;
            }
            if (!more) {
                Finish(c);
                return;
            }
            object current = c.Routine.Current;
            c.StartedFrame = Time.frameCount;
            c.Waiting = current;
            var seconds = current as WaitForSeconds;
            if (seconds != null) {
                c.ResumeAt = Time.time + seconds.Seconds;
            } else if (current is IEnumerator && !(current is CustomYieldInstruction)) {
                var child = new Coroutine { Owner = c.Owner, Routine = (IEnumerator)current, Parent = c, StartedFrame = Time.frameCount };
                coroutines.Add(child);
                c.Waiting = child;
                Advance(child);
            }
        }

        static void Finish(Coroutine c)
        {
            c.Done = true;
            coroutines.Remove(c);
            // whoever waits on this coroutine goes on in the same frame, as the engine does
            foreach (var waiter in coroutines.Where(x => x.Waiting == c).ToArray()) {
                if (!waiter.Done && waiter.StartedFrame < Time.frameCount) {
                    Advance(waiter);
                }
            }
        }

        /// <summary>Forgets every object, scene, coroutine and the clock (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.AllLive()) {
                go.DestroyNow();
            }
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            lock (frameStartActions) {
                frameStartActions.Clear();
            }
            fixedAccumulator = 0f;
            UnitySynchronizationContext.Instance.Clear();
            Time.Reset();
            Application.QuitRequested = false;
            SceneManager.Reset();
        }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }
        static float frameDeltaTime;

        /// <summary>Inside FixedUpdate the engine answers the fixed step.</summary>
        internal static bool InFixedStep;

        public static float deltaTime {
            get { return InFixedStep ? fixedDeltaTime : frameDeltaTime; }
            private set { frameDeltaTime = value; }
        }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float timeSinceLevelLoad {
            get { return time - SceneManager.LastLoadTime; }
        }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// fixedTime is simply time here, and time keeps its frame value inside FixedUpdate; in
        /// Unity, fixedTime is the time the latest fixed step began, and Time.time returns that
        /// value when read inside FixedUpdate.
        /// </summary>
        public static float fixedTime {
            get { return time; }
        }

        public static float realtimeSinceStartup {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        internal static void Advance(float dt)
        {
            ++frameCount;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            // The scaled delta has no upper limit here; Unity caps Time.deltaTime at
            // Time.maximumDeltaTime.
            deltaTime = dt * timeScale;
            time += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime * 0.8f + deltaTime * 0.2f;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = smoothDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
