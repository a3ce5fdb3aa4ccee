// Stand-in for the Unity engine's player loop (not the engine's code): frames, messages, coroutines, destroys, Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // Raised first in every frame with its delta (tweens, ads).
        public static event Action<float> FrameUpdate;
        internal static int frame;

        public static void RunFrame(float deltaTime = 1f / 30f)
        {
            frame++;
            Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            // This is advanced by the frame's delta instead of being read from a wall clock as in
            // Unity, so realtime waits follow the simulated frames.
            Time.realtimeSinceStartup += deltaTime;
            Ntp.NtpClock.Advance(TimeSpan.FromSeconds(deltaTime));
            FrameUpdate?.Invoke(deltaTime);
            // Coroutines step here before Start and Update. In Unity, a coroutine waiting on null
            // or WaitForSeconds resumes after all Update calls of the frame.
            foreach (var c in coroutines.ToArray()) c.Step();
            coroutines.RemoveAll(c => c.done);
            var live = behaviours.ToArray();
            foreach (var mb in live)
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            foreach (var mb in live)
                if (mb.live && mb.started) Send(mb, "Update");
            var destroys = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            foreach (var o in destroys) DestroyNow(o);
        }

        public static void RunFor(float seconds, float deltaTime = 1f / 30f)
        {
            for (float t = 0; t < seconds - deltaTime / 2; t += deltaTime) RunFrame(deltaTime);
        }

        // Frames until the condition holds or timeoutSeconds of game time pass; each frame gives
        // real I/O (web requests in flight) a moment to finish.
        public static bool RunUntil(Func<bool> condition, float deltaTime = 1f / 30f, float timeoutSeconds = 10f)
        {
            for (float t = 0; ; t += deltaTime)
            {
                if (condition()) return true;
                if (t >= timeoutSeconds) return false;
                RunFrame(deltaTime);
                Thread.Sleep(1);
                UnityWebRequest.WaitPending(100);
            }
        }

        public static void Quit()
        {
            // Only OnApplicationQuit is sent here. Unity then also tears the scene down, sending
            // OnDisable and OnDestroy, which this stub does not do.
            foreach (var mb in behaviours.ToArray()) Send(mb, "OnApplicationQuit");
        }

        public static void TriggerEnter(Collider trigger, Collider other)
        {
            // Only the trigger's own behaviours get the message here; Unity also sends
            // OnTriggerEnter to the other collider's object.
            foreach (var mb in trigger.go.components.OfType<MonoBehaviour>().ToArray()) Send(mb, "OnTriggerEnter", other);
        }

        // Calls the most derived declaration of a message, whatever its access.
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var type = mb.GetType();
            if (!messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[(type, message)] = method;
            }
            try { method?.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.Write(LogType.Exception, e.InnerException); }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Refresh(mb);
            foreach (var child in go.tr.children.ToArray()) Refresh(child.go);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its flags.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            bool active = mb.go.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            active = mb.go.activeInHierarchy;
            bool want = active && mb.enabled && !mb.destroyed;
            if (want && !mb.live)
            {
                mb.live = true;
                Send(mb, "OnEnable");
            }
            else if (!want && mb.live)
            {
                mb.live = false;
                Send(mb, "OnDisable");
            }
            if (!active) StopCoroutines(mb);
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (var c in coroutines)
                if (c.owner == mb) c.done = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb };
            c.stack.Push(routine);
            c.Step();
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is not null && !obj.destroyed && !pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here, whereas Unity refuses it with a
            // logged error.
            if (obj.destroyed || obj is Transform) return;
            if (obj is GameObject go)
            {
                go.tr.parentTr?.children.Remove(go.tr);
                go.tr.parentTr = null;
                DestroyTree(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) DestroyComponent(c);
            foreach (var child in go.tr.children.ToArray()) DestroyTree(child.go);
            go.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Send(mb, "OnDisable");
                }
                if (mb.awoken) Send(mb, "OnDestroy");
                StopCoroutines(mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        /// <summary>
        /// There is no timeScale here, so deltaTime always equals unscaledDeltaTime; in Unity,
        /// deltaTime is scaled by Time.timeScale.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal readonly Func<bool> isDone;
        internal AsyncOperation(Func<bool> isDone) { this.isDone = isDone; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly List<Coroutine> waiters = new List<Coroutine>();
        Func<bool> waitUntil;

        // Runs the routine until its next yield that waits.
        internal void Step()
        {
            while (!done)
            {
                if (owner.destroyed || !owner.go.activeInHierarchy)
                {
                    done = true;
                    return;
                }
                if (waitUntil != null && !waitUntil()) return;
                waitUntil = null;
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.Write(LogType.Exception, e);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    done = true;
                    foreach (var w in waiters) w.Step(); // they resume in the same frame
                    return;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        float until = Time.time + w.seconds;
                        waitUntil = () => Time.time >= until - 1e-4f;
                        return;
                    case WaitForSecondsRealtime w:
                        float real = Time.realtimeSinceStartup + w.seconds;
                        waitUntil = () => Time.realtimeSinceStartup >= real - 1e-4f;
                        return;
                    case Coroutine other:
                        if (other.done) continue;
                        other.waiters.Add(this);
                        waitUntil = () => other.done;
                        return;
                    case AsyncOperation op:
                        waitUntil = op.isDone;
                        return;
                    default: // null or anything else: the next frame
                        int f = Host.frame;
                        waitUntil = () => Host.frame > f;
                        return;
                }
            }
        }
    }
}
