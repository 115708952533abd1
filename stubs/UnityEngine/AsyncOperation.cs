// Stand-in for Unity's AsyncOperation: a scene load or unload that the host loop completes over a few frames.
using System;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        internal Action m_finish;
        internal int m_framesLeft = 2;
        bool m_isDone;

        public bool isDone { get { return m_isDone; } }

        // Called once each frame by the host loop; returns true when done.
        internal bool Advance()
        {
            if (m_isDone) return true;
            if (m_framesLeft > 1)
            {
                m_framesLeft--;
                return false;
            }
            m_finish?.Invoke();
            m_isDone = true;
            return true;
        }
    }
}
