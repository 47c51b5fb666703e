// Stand-in for Unity's coroutine and yield types: Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitUntil/While, CustomYieldInstruction, AsyncOperation.
// Unscaled time is the frame loop's own clock (Time), so WaitForSecondsRealtime counts it, as Unity's real time and unscaled time agree, and like WaitForSeconds
// resumes a frame later at the earliest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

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
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_until = -1;
		int m_startFrame;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_until < 0) { m_until = Time.unscaledTime + waitTime; m_startFrame = Time.frameCount; }
				if (Time.frameCount == m_startFrame || Time.unscaledTime < m_until) return true;
				m_until = -1; return false;
			}
		}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return m_predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal float m_progress;
		internal Action m_work;
		internal int m_frame;
		Action<AsyncOperation> m_completed;
		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : m_progress; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (m_done) value(this); else m_completed += value; }
			remove { m_completed -= value; }
		}
		internal void Complete()
		{
			if (m_done) return;
			m_done = true;
			try { m_completed?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		enum Wait { Frame, Seconds, EndOfFrame, Routine, Operation }
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		Wait m_wait;
		int m_readyFrame;
		float m_until;
		Coroutine m_routine;
		AsyncOperation m_operation;
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_root = routine; m_stack.Push(routine); }

		/// <summary>A stopped coroutine's enumerators are disposed, so their finally blocks run.</summary>
		internal void Stop()
		{
			if (m_done) return;
			m_done = true;
			m_owner.m_coroutines.Remove(this);
			while (m_stack.Count > 0)
				try { (m_stack.Pop() as IDisposable)?.Dispose(); } catch (Exception e) { Debug.LogException(e, m_owner); }
		}

		internal bool IsReady(bool endOfFrame)
		{
			if (m_done) return false;
			if (endOfFrame) return m_wait == Wait.EndOfFrame;
			switch (m_wait)
			{
				case Wait.Frame: return Time.frameCount >= m_readyFrame;
				case Wait.Seconds: return Time.frameCount >= m_readyFrame && Time.time >= m_until;
				case Wait.Routine: return m_routine.m_done;
				case Wait.Operation: return m_operation.isDone;
				default: return false;
			}
		}

		internal void Advance()
		{
			while (!m_done)
			{
				if (m_stack.Count == 0) { m_done = true; m_owner.m_coroutines.Remove(this); return; }
				var top = m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Stop(); Debug.LogException(e, m_owner); return; }
				if (m_done) return;
				if (!moved) { m_stack.Pop(); continue; }
				var y = top.Current;
				m_readyFrame = Time.frameCount + 1;
				switch (y)
				{
					case null: m_wait = Wait.Frame; return;
					case WaitForSeconds w: m_wait = Wait.Seconds; m_until = Time.time + w.m_Seconds; return;
					case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
					case Coroutine c: m_wait = Wait.Routine; m_routine = c; if (c.m_done) continue; return;
					case AsyncOperation op: m_wait = Wait.Operation; m_operation = op; if (op.isDone) continue; return;
					case IEnumerator e: m_stack.Push(e); continue;
					// Any other yielded value, WaitForFixedUpdate included, waits one frame here,
					// while Unity resumes after the next fixed update step.
					default: m_wait = Wait.Frame; return;
				}
			}
		}
	}
}
