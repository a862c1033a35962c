// Stand-in for the Unity engine: the loaded scene, the frame loop, coroutines, Invoke and
// delayed destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class World
    {
        internal class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float at;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static HashSet<Object> pendingDestroy = new HashSet<Object>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static bool loading;
        internal static bool buildingAsset;
        internal static string pendingScene;
        internal static List<SceneManagement.AsyncOperationScene> pendingAsync = new List<SceneManagement.AsyncOperationScene>();

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            yield return root;
            foreach (Transform c in root.transform.children.ToArray())
                foreach (GameObject g in Subtree(c.gameObject)) yield return g;
        }

        static List<T> Live<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                    if (c is T t && !c.destroyed) list.Add(t);
            }
            return list;
        }

        static void Call(string message)
        {
            // Scripts get these calls in object and component order; DefaultExecutionOrder sorts
            // only Start here, while Unity also orders Update, FixedUpdate and LateUpdate by it.
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
                if (mb.enabled && !mb.destroyed && mb.go.activeInHierarchy && mb.started) Messages.Send(mb, message);
        }

        /// <summary>A script's place in the execution order (DefaultExecutionOrder, 0 without it).</summary>
        static int ExecutionOrder(MonoBehaviour mb)
        {
            DefaultExecutionOrder a = (DefaultExecutionOrder)Attribute.GetCustomAttribute(mb.GetType(), typeof(DefaultExecutionOrder), true);
            return a == null ? 0 : a.order;
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Live<MonoBehaviour>().Where(m => !m.started).OrderBy(ExecutionOrder))
            {
                if (mb.started || !mb.awoken || !mb.enabled || mb.destroyed || !mb.go.activeInHierarchy) continue;
                mb.started = true;
                Messages.Send(mb, "Start");
            }
        }

        /// <summary>One frame: fixed steps, Update, Invoke, coroutines, LateUpdate, rendering callbacks,
        /// then the destructions and the scene load that are due.</summary>
        internal static void Step()
        {
            Time.BeginFrame();
            RunStarts();
            Time.fixedAccumulator += Time.deltaTime;
            int fixedSteps = 0;
            while (Time.timeScale > 0 && Time.fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && fixedSteps < 8)
            {
                Time.fixedAccumulator -= Time.fixedDeltaTime;
                fixedSteps++;
                Time.inFixedStep = true;
                Call("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            // After eight fixed steps in one frame the remaining time is dropped; Unity limits
            // catch-up through Time.maximumDeltaTime instead of a step count.
            if (fixedSteps == 8) Time.fixedAccumulator = 0;
            RunStarts();
            Call("Update");
            foreach (Invocation inv in invokes.ToArray())
            {
                if (inv.at > Time.time + 1e-5f) continue;
                if (!inv.target || !inv.target.go.activeInHierarchy) { invokes.Remove(inv); continue; }
                invokes.Remove(inv);
                Messages.Send(inv.target, inv.method);
            }
            foreach (MonoBehaviour mb in Live<MonoBehaviour>())
            {
                foreach (Coroutine c in mb.coroutines.ToArray())
                    if (!mb.destroyed && mb.go.activeInHierarchy) c.Advance(false);
                mb.coroutines.RemoveAll(c => c.done);
            }
            Call("LateUpdate");
            DestroyDue();
            // OnWillRenderObject goes once per frame to each enabled renderer's scripts, with no
            // camera involved; Unity sends it once for each camera that renders the object.
            foreach (Renderer r in Live<Renderer>())
            {
                if (!r.enabled || r.destroyed) continue;
                foreach (Component c in r.go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && mb.started && !mb.destroyed) Messages.Send(mb, "OnWillRenderObject");
            }
            foreach (SceneManagement.AsyncOperationScene op in pendingAsync.ToArray())
            {
                if (op.allowSceneActivation) { pendingAsync.Remove(op); pendingScene = op.scene; op.Finish(); }
            }
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                Load(s);
            }
            Input.EndFrame();
        }

        static void DestroyDue()
        {
            foreach (Object o in pendingDestroy.ToArray())
            {
                if (o.destroyed) { pendingDestroy.Remove(o); continue; }
                if (o.destroyAt > Time.time + 1e-5f) continue;
                pendingDestroy.Remove(o);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.destroyed) return;
            if (o is Transform t) o = t.gameObject;
            if (o is GameObject go)
            {
                List<GameObject> all = Subtree(go).ToList();
                foreach (GameObject g in all) if (g.activeInHierarchy) Lifecycle.Disabled(g);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour && c.awoken && !c.destroyed) Messages.Send(c, "OnDestroy");
                        c.destroyed = true;
                    }
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                foreach (GameObject g in all) { g.destroyed = true; objects.Remove(g); }
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && c.awoken)
                {
                    if (mb.enabled && c.go.activeInHierarchy) Messages.Send(c, "OnDisable");
                    Messages.Send(c, "OnDestroy");
                }
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        /// <summary>Destroys all that DontDestroyOnLoad did not keep, then runs the host's builder.</summary>
        internal static void Load(string scene)
        {
            if (!Host.scenes.TryGetValue(scene, out Action builder))
            {
                Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parent == null && !g.keepOnLoad && !g.destroyed) DestroyNow(g);
            invokes.RemoveAll(i => !i.target);
            SceneManagement.SceneManager.active = new SceneManagement.Scene { name = scene };
            Time.levelLoadTime = Time.time;
            List<GameObject> before = objects.ToList();
            loading = true;
            try { builder(); }
            finally { loading = false; }
            Lifecycle.Awaken(objects.Except(before).Where(g => g.activeInHierarchy).ToList());
        }
    }

    public class YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal bool done;
        object waiting;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Holds(IEnumerator routine) { return stack.Contains(routine); }

        bool Waiting()
        {
            switch (waiting)
            {
                case WaitForSeconds w: return Time.time < w.until - 1e-5f;
                case WaitForSecondsRealtime w: return Time.unscaledTime < w.until - 1e-5f;
                case Coroutine c: return !c.done;
                case AsyncOperation op: return !op.isDone;
                case CustomYieldInstruction cy: return cy.keepWaiting;
                default: return false;
            }
        }

        /// <summary>Runs the routine to its next yield; the first call runs at once, as StartCoroutine does.</summary>
        internal void Advance(bool first)
        {
            if (done) return;
            if (!first && Waiting()) return;
            waiting = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done || owner.destroyed) { done = true; return; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                if (y is WaitForSecondsRealtime wr) wr.until = Time.unscaledTime + wr.seconds;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
                waiting = y;
                return;
            }
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class CustomYieldInstruction : IEnumerator
    {
        public virtual bool keepWaiting { get { return false; } }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        internal float seconds, until;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting { get { return Time.unscaledTime < until - 1e-5f; } }
    }


    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}
