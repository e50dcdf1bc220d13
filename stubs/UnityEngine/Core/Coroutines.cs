// Stand-in for Unity's UnityEngine.Coroutine and yield instructions (plain re-implementation for the host; not Unity's code).
// StandIn.Engine resumes coroutines: null -> next frame, WaitForSeconds -> scaled time, WaitForEndOfFrame ->
// end of frame, a nested IEnumerator or Coroutine -> when it finishes; CustomYieldInstruction polls keepWaiting.
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { NextFrame, Seconds, EndOfFrame, Coroutine }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal Coroutine m_WaitingOn;
        internal WaitKind m_Wait;
        internal int m_Frame;
        internal double m_Until;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_Stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_End = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        /// <summary>
        /// Counts on Engine.unscaledTime, the simulated clock, rather than Unity's real time since
        /// startup, and treats a time within 1e-9 s of the end as reached.
        /// </summary>
        public override bool keepWaiting
        {
            get
            {
                if (m_End < 0) m_End = Engine.unscaledTime + waitTime;
                bool wait = Engine.unscaledTime + 1e-9 < m_End;
                if (!wait) m_End = -1;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly System.Func<bool> m_Predicate;
        public WaitUntil(System.Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }
}
