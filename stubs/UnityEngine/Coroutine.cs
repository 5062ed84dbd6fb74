// Stand-in for UnityEngine: coroutines and the yield instructions they wait on, stepped by the engine loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly IEnumerator m_Routine;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal string m_MethodName;
		internal bool m_Done;
		object m_Wait;
		int m_YieldFrame;
		double m_ResumeAt;

		internal Coroutine(IEnumerator routine) { m_Routine = routine; m_Stack.Push(routine); }
		internal void Stop() { m_Done = true; m_Stack.Clear(); }

		// Runs the routine until it yields something to wait on, or ends.
		internal void Step()
		{
			while (!m_Done)
			{
				if (m_Stack.Count == 0) { m_Done = true; return; }
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Stop(); return; }
				if (m_Done) return;
				if (!moved) { m_Stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { m_Stack.Push(nested); continue; }
				m_Wait = y;
				m_YieldFrame = Time.frameCount;
				if (y is WaitForSeconds ws) m_ResumeAt = Engine.s_Time + ws.m_Seconds;
				return;
			}
		}

		internal bool Ready(bool endOfFrame)
		{
			object w = m_Wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (Time.frameCount <= m_YieldFrame) return false;
			// WaitForFixedUpdate resumes like null, in the next frame's coroutine pass after
			// Update, whereas Unity resumes it right after the next FixedUpdate.
			if (w == null || w is WaitForFixedUpdate) return true;
			if (w is WaitForSeconds) return Engine.s_Time >= m_ResumeAt - 1e-9;
			if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
			if (w is Coroutine c) return c.m_Done;
			return true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}
}
