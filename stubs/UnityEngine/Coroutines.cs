// Stand-in for UnityEngine's yield instructions, AsyncOperation and Coroutine: what a coroutine waits
// for, and how the frame loop moves it on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Waits while keepWaiting is true (the engine runs it as a nested routine).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        double until = -1;

        public WaitForSecondsRealtime(float time) { seconds = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaledNow + seconds;
                if (Time.unscaledNow + 1e-6 < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool done;
        Action<AsyncOperation> onCompleted;

        // May be set from a loading thread; completed then runs on the frame loop.
        public bool isDone
        {
            get => done;
            protected internal set
            {
                if (done == value) return;
                done = value;
                if (!value) return;
                progress = 1f;
                if (Environment.CurrentManagedThreadId == EngineHost.mainThread) Complete();
                else EngineHost.mainQueue.Enqueue(Complete);
            }
        }

        public float progress { get; protected internal set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (done) value(this); else onCompleted += value; }
            remove { onCompleted -= value; }
        }

        void Complete()
        {
            Action<AsyncOperation> c = onCompleted;
            onCompleted = null;
            c?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string method;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        int waitFrame;
        double until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            this.owner = owner;
            this.routine = routine;
            this.method = method;
            stack.Push(routine);
        }

        // Runs to the next yield; a yielded IEnumerator runs nested, at once.
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                wait = y;
                waitFrame = Time.stamp;
                if (y is WaitForSeconds w) until = Time.now + w.seconds;
                return;
            }
        }

        // Whether what it waits for has come (not in the frame it yielded, but at end of frame).
        internal bool Ready()
        {
            if (wait is WaitForEndOfFrame) return true;
            if (Time.frames <= waitFrame) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.now + 1e-6 >= until;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }
    }
}
