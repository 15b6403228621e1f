// Stand-in for Unity's MonoBehaviour and coroutines: messages by name, StartCoroutine/StopCoroutine, Invoke, yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, running, started;

        /// <summary>Runs Awake on first activation, then OnEnable/OnDisable as active-and-enabled changes; an inactive
        /// object runs no coroutines (a disabled behaviour on an active one keeps them).</summary>
        internal override void Refresh()
        {
            if (destroyed || go == null || !go.live) return;
            if (!go.activeInHierarchy) StopAllCoroutines();
            else if (!awoken)
            {
                awoken = true;
                Host.Call(this, "Awake");
                if (destroyed) return;
            }
            bool should = enabled && go.activeInHierarchy;
            if (should == running) return;
            running = should;
            Host.Call(this, should ? "OnEnable" : "OnDisable");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (running)
            {
                running = false;
                Host.Call(this, "OnDisable");
            }
            StopAllCoroutines();
            CancelInvoke();
            if (awoken) Host.Call(this, "OnDestroy");
            Host.behaviours.Remove(this);
            base.DestroyNow();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A null routine gives null here without any message, where Unity throws a
            // NullReferenceException.
            if (routine == null) return null;
            if (!go.live || !go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Host.coroutines.Add(c);
            c.Advance();
            return c;
        }

        /// <summary>Starts the IEnumerator method of that name (any access).</summary>
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)Host.Call(this, methodName));

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines()
        {
            foreach (var c in Host.coroutines.ToArray())
                if (c.owner == this) c.Stop();
        }

        /// <summary>Calls the method of that name after time seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) =>
            Host.invokes.Add(new Host.Invocation { owner = this, method = methodName, due = Time.time + time, frame = Time.frameCount });

        public void CancelInvoke(string methodName = null) =>
            Host.invokes.RemoveAll(i => i.owner == this && (methodName == null || i.method == methodName));
    }

    public partial class YieldInstruction { }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int frame;
        float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
            Host.coroutines.Remove(this);
        }

        /// <summary>Whether the awaited instruction is over.</summary>
        internal bool Ready()
        {
            if (done || Time.frameCount <= frame) return false;
            if (wait is Coroutine c) return c.done;
            return !(wait is WaitForSeconds) || Time.time >= until;
        }

        /// <summary>Runs the routine (and nested IEnumerators) to its next yield.</summary>
        internal void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0) { Stop(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                wait = top.Current;
                if (wait is IEnumerator nested) { stack.Push(nested); continue; }
                frame = Time.frameCount;
                if (wait is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
        }
    }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>Polled once per frame through keepWaiting (Unity runs it as a nested IEnumerator).</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float time;
        float until = -1;

        public WaitForSecondsRealtime(float time) => this.time = time;

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + time;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) until = -1;
                return wait;
            }
        }
    }
}
