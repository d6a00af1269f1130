// Stand-in for the Unity engine: coroutines and the things they can wait for.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// Stand-in for the Unity engine: waits the given game time (scaled by Time.timeScale).
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	// Stand-in for the Unity engine: resumes after the frame's GUI pass.
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Stand-in for the Unity engine: a level load that finishes at the end of the frame it was asked in.
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }

		public float progress
		{
			get { return this.isDone ? 1f : 0f; }
		}
	}

	// Stand-in for the Unity engine: one running coroutine, stepped by the player loop.
	public sealed class Coroutine : YieldInstruction
	{
		private readonly MonoBehaviour owner;
		private readonly IEnumerator routine;
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private object waitingFor;
		private float resumeAt;
		internal int lastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			if (routine != null)
			{
				this.stack.Push(routine);
			}
		}

		internal bool finished
		{
			get { return this.stack.Count == 0; }
		}

		internal bool Runs(IEnumerator r)
		{
			return ReferenceEquals(this.routine, r) || this.stack.Contains(r);
		}

		internal void Stop()
		{
			this.stack.Clear();
			this.owner.coroutines.Remove(this);
		}

		internal bool WaitsForEndOfFrame
		{
			get { return this.waitingFor is WaitForEndOfFrame; }
		}

		// Whether what the routine yielded is over, so it may go on (end-of-frame waits are resumed separately).
		internal bool Ready()
		{
			switch (this.waitingFor)
			{
				case null:
					return true;
				case WaitForSeconds _:
					return Time.time >= this.resumeAt;
				case WaitForEndOfFrame _:
					return false;
				case WWW www:
					return www.isDone;
				case AsyncOperation op:
					return op.isDone;
				case Coroutine co:
					return co.finished;
				default:
					return true;
			}
		}

		// Runs the routine to its next yield; a yielded IEnumerator runs nested and the outer one goes on after it.
		internal void Step()
		{
			this.lastStepFrame = Time.frameCount;
			this.waitingFor = null;
			while (this.stack.Count > 0)
			{
				IEnumerator top = this.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					this.Stop();
					return;
				}
				if (!more)
				{
					this.stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					this.stack.Push(nested);
					continue;
				}
				if (current is WaitForSeconds wait)
				{
					this.resumeAt = Time.time + wait.seconds;
				}
				this.waitingFor = current;
				return;
			}
			this.owner.coroutines.Remove(this);
		}
	}
}
