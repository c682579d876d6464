// Stands in for the Unity engine: coroutine handles and yield instructions.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, Frame, Time, RealTime, EndOfFrame, Until }
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Wait m_Wait;
		internal int m_ReadyFrame;
		internal float m_WaitUntil;
		internal Func<bool> m_Until;
		internal Coroutine m_Waiting;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	/// <summary>
	/// Yielding this waits only one frame, like yield return null, because the loop has no case for
	/// it; Unity resumes the coroutine right after the next FixedUpdate.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal volatile bool m_IsDone;
		internal float m_Progress;
		public bool isDone { get { return m_IsDone; } }
		public bool allowSceneActivation { get; set; } = true;
		internal void Finish() { m_Progress = 1f; m_IsDone = true; }
	}
}
