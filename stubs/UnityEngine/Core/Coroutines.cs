// Stands in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, WaitUntil, AsyncOperation...).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines keeps one shared list of Coroutine records, each with a stack of enumerators so
    /// that a yielded IEnumerator runs nested inside its parent. Start steps a routine at once
    /// until it yields, and the yielded value sets its wait: next frame, a time, fixed update, end
    /// of frame, an AsyncOperation or another Coroutine. Tick resumes those whose wait is over for
    /// the given phase and drops finished records. A coroutine waiting on another resumes as soon
    /// as that one ends, and stopping only marks a record done.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Coroutines.Wait m_Wait;
        internal double m_WaitUntil;
        internal object m_WaitObj;
        internal int m_LastFrame = -1;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0) m_WaitUntil = Time.s_RealTime + waitTime;
                bool wait = Time.s_RealTime < m_WaitUntil - 1e-5;
                if (!wait) m_WaitUntil = -1;
                return wait;
            }
        }
        public override void Reset() { m_WaitUntil = -1; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        /// <summary>
        /// The timeout and onTimeout arguments are ignored in this stub, so it waits on the
        /// predicate alone, unlike Unity, which stops waiting and calls onTimeout once the timeout
        /// passes.
        /// </summary>
        public WaitUntil(Func<bool> predicate, TimeSpan timeout, Action onTimeout) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool m_Done;
        internal float m_Progress;
        Action<AsyncOperation> m_Completed;

        public bool isDone => m_Done;
        public virtual float progress => m_Done ? 1f : m_Progress;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) Engine.Safe(() => value(this), null); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            if (m_Done) return;
            m_Progress = 1f;
            m_Done = true;
            var c = m_Completed;
            m_Completed = null;
            if (c != null) Engine.Safe(() => c(this), null);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }
}

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        internal enum Wait { Running, NextFrame, Seconds, FixedUpdate, EndOfFrame, AsyncOp, Coroutine }

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static int WaitingCount(Func<Coroutine, bool> pred)
        {
            int n = 0;
            foreach (var c in s_All) if (!c.m_Done && pred(c)) n++;
            return n;
        }
        internal static IEnumerable<Coroutine> All => s_All;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: the routine is null."); return null; }
            if (!Object.IsAlive(owner) || owner.m_GameObject == null) return null;
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            co.m_Stack.Push(routine);
            s_All.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in s_All) if (c.m_Owner == owner && c.m_Root == routine) c.m_Done = true;
        }
        internal static void Stop(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.m_Owner == owner) routine.m_Done = true;
        }
        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var c in s_All) if (c.m_Owner == owner && c.m_MethodName == methodName) c.m_Done = true;
        }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_All) if (ReferenceEquals(c.m_Owner, owner)) c.m_Done = true;
        }
        internal static void Clear()
        {
            foreach (var c in s_All) c.m_Done = true;
            s_All.Clear();
        }

        static void Step(Coroutine co)
        {
            co.m_Wait = Wait.Running;
            int guard = 0;
            while (co.m_Stack.Count > 0)
            {
                if (co.m_Done) return;
                // This stub ends a coroutine with an error after 100000 steps without a wait,
                // unlike Unity, which has no such step limit.
                if (++guard > 100000) { Debug.LogError("Coroutine looped without yielding a wait."); co.m_Done = true; return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                object y = top.Current;
                co.m_LastFrame = Time.s_FrameCount;
                switch (y)
                {
                    case null: co.m_Wait = Wait.NextFrame; return;
                    case IEnumerator nested: co.m_Stack.Push(nested); continue;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_Wait = Wait.Coroutine; co.m_WaitObj = other; return;
                    case WaitForSeconds w:
                        co.m_Wait = Wait.Seconds; co.m_WaitUntil = Time.s_Time + w.m_Seconds; return;
                    case WaitForFixedUpdate _: co.m_Wait = Wait.FixedUpdate; return;
                    case WaitForEndOfFrame _: co.m_Wait = Wait.EndOfFrame; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        co.m_Wait = Wait.AsyncOp; co.m_WaitObj = op; return;
                    default: co.m_Wait = Wait.NextFrame; return;
                }
            }
            co.m_Done = true;
            // a coroutine that yielded this one goes on at once, as in Unity
            foreach (var waiter in s_All.ToArray())
                if (!waiter.m_Done && waiter.m_Wait == Wait.Coroutine && ReferenceEquals(waiter.m_WaitObj, co) && !OwnerGone(waiter)) Step(waiter);
        }

        static bool OwnerGone(Coroutine co)
            => co.m_Owner.m_Destroyed || co.m_Owner.m_GameObject == null || !co.m_Owner.m_GameObject.activeInHierarchy;

        internal static void Tick(Wait phase)
        {
            if (s_All.Count == 0) return;
            var snapshot = s_All.ToArray();
            foreach (var co in snapshot)
            {
                if (co.m_Done) continue;
                if (OwnerGone(co)) { co.m_Done = true; continue; }
                bool resume = false;
                switch (phase)
                {
                    case Wait.NextFrame:
                        if (co.m_LastFrame >= Time.s_FrameCount) break;
                        switch (co.m_Wait)
                        {
                            case Wait.NextFrame: resume = true; break;
                            case Wait.Seconds: resume = Time.s_Time + 1e-5 >= co.m_WaitUntil; break;
                            case Wait.AsyncOp: resume = ((AsyncOperation)co.m_WaitObj).isDone; break;
                            case Wait.Coroutine: resume = ((Coroutine)co.m_WaitObj).m_Done; break;
                        }
                        break;
                    case Wait.FixedUpdate: resume = co.m_Wait == Wait.FixedUpdate && co.m_LastFrame < Time.s_FrameCount; break;
                    case Wait.EndOfFrame: resume = co.m_Wait == Wait.EndOfFrame; break;
                }
                if (resume) Step(co);
            }
            s_All.RemoveAll(c => c.m_Done);
        }
    }
}
