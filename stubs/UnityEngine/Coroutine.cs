// Stand-in for Unity's Coroutine: a running IEnumerator of a MonoBehaviour, stepped by the host loop (see Coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, Realtime, EndOfFrame, Fixed, Routine, Operation }

        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_frame, m_fixedStep;
        internal float m_until;
        internal Coroutine m_waitRoutine;
        internal AsyncOperation m_waitOperation;

        // Runs the routine until its next yield, then records what it waits for.
        internal void Step()
        {
            while (!m_done)
            {
                IEnumerator top = m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    m_done = true;
                    HostLoop.ReportException(e);
                    return;
                }
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count > 0) continue;
                    m_done = true;
                    Coroutines.ResumeWaiters(this);
                    return;
                }
                object y = top.Current;
                m_frame = Time.frameCount;
                m_fixedStep = HostLoop.FixedStepCount;
                m_wait = Wait.Frame;
                if (y is WaitForSeconds ws)
                {
                    m_wait = Wait.Seconds;
                    m_until = Time.time + ws.m_Seconds;
                }
                else if (y is WaitForEndOfFrame) m_wait = Wait.EndOfFrame;
                else if (y is WaitForFixedUpdate) m_wait = Wait.Fixed;
                else if (y is Coroutine c)
                {
                    if (c.m_done) continue;
                    m_wait = Wait.Routine;
                    m_waitRoutine = c;
                }
                else if (y is AsyncOperation op)
                {
                    m_wait = Wait.Operation;
                    m_waitOperation = op;
                }
                else if (y is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                return;
            }
        }

        internal bool Ready(Wait phase)
        {
            switch (m_wait)
            {
                case Wait.Frame: return phase == Wait.Frame && Time.frameCount > m_frame;
                case Wait.Seconds: return phase == Wait.Frame && Time.frameCount > m_frame && Time.time + 1e-5f >= m_until;
                case Wait.EndOfFrame: return phase == Wait.EndOfFrame;
                case Wait.Fixed: return phase == Wait.Fixed && HostLoop.FixedStepCount > m_fixedStep;
                case Wait.Routine: return phase == Wait.Frame && (m_waitRoutine == null || m_waitRoutine.m_done);
                case Wait.Operation: return phase == Wait.Frame && (m_waitOperation == null || m_waitOperation.isDone);
            }
            return false;
        }
    }

    // The running coroutines of every MonoBehaviour, in start order.
    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.gameObject.activeInHierarchy || !owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + (owner is null ? "" : owner.name) + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            s_running.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in s_running)
            {
                if (ReferenceEquals(c.m_owner, owner) && match(c)) c.m_done = true;
            }
        }

        internal static void StopAll(GameObject go)
        {
            foreach (Coroutine c in s_running)
            {
                if (ReferenceEquals(c.m_owner.m_gameObject, go)) c.m_done = true;
            }
        }

        // A routine that waits on a finished one goes on at once, as after a nested IEnumerator.
        internal static void ResumeWaiters(Coroutine done)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c.m_done || c.m_wait != Coroutine.Wait.Routine || c.m_waitRoutine != done) continue;
                if (!c.m_owner.m_destroyed && c.m_owner.gameObject.activeInHierarchy) c.Step();
            }
        }

        internal static void Run(Coroutine.Wait phase)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy)
                {
                    c.m_done = true;
                    continue;
                }
                if (c.Ready(phase)) c.Step();
            }
            s_running.RemoveAll(c => c.m_done);
        }
    }
}
