using Controls;
using UnityEngine;

namespace Physics
{
	/// <summary>
	/// What the race states, the HUD and the achievements read from a skier: its status, its mini
	/// mode (flags, splits, events), its speed and its replay position.
	/// </summary>
	public abstract class ISkier
	{
		/// <summary>
		/// The order matters: callers compare statuses with &lt; and &gt;=.
		/// </summary>
		public enum SkierStatus
		{
			UNINITIALIZED,
			BEFORE_START,
			STARTANIMATION,
			STARTING,
			RACING,
			CRASHING,
			STOPPED,
			FINISHED,
			FINISHANIMATION,
			FINISHEDCRASH
		}

		public abstract SkierStatus GetStatus();

		public abstract bool IsFinished();

		public abstract MiniMode GetRaceStatus();

		/// <summary>The physics step the skier is at.</summary>
		public abstract int F();

		/// <summary>Physics steps per second.</summary>
		public abstract float f();

		/// <summary>Speed in m/s.</summary>
		public abstract float K();

		public abstract SkierSound FmodService { get; }

		public abstract GameObject qx { get; }

		public SkierStatus D()
		{
			return GetStatus();
		}

		public int GetState()
		{
			return (int) GetStatus();
		}

		public bool E()
		{
			return IsFinished();
		}

		public MiniMode d()
		{
			return GetRaceStatus();
		}
	}
}
