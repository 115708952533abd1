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
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (m_isDone) value(this);
                else m_completed += value;
            }
            remove { m_completed -= value; }
        }

        Action<AsyncOperation> m_completed;

        // Called once each frame by the host loop; returns true when done.
        internal bool Advance()
        {
            if (m_isDone) return true;
            if (m_framesLeft > 1)
            {
                m_framesLeft--;
                progress = 0.5f;
                return false;
            }
            progress = 0.9f;
            if (!allowSceneActivation) return false;
            m_finish?.Invoke();
            progress = 1f;
            m_isDone = true;
            m_completed?.Invoke(this);
            return true;
        }
    }
}
