using System;

namespace i
{
	/// <summary>Calls back once after a delay; the owner advances it with Update(elapsed seconds).</summary>
	public class CountdownTimer
	{
		private readonly float duration;

		private readonly Action callback;

		private float remaining;

		private bool active;

		public CountdownTimer(float seconds, Action callback)
		{
			this.duration = seconds;
			this.callback = callback;
		}

		public void Start()
		{
			this.remaining = this.duration;
			this.active = true;
		}

		public bool IsActive()
		{
			return this.active;
		}

		/// <summary>Advances the timer; true once it has finished (now or before).</summary>
		public bool Update(float elapsed)
		{
			if (this.active)
			{
				this.remaining -= elapsed;
				if (this.remaining <= 0f)
				{
					this.OnTimerFinished(true);
				}
			}
			return !this.active;
		}

		/// <summary>Stops the timer, calling back if it was running and invokeCallback is set.</summary>
		public void OnTimerFinished(bool invokeCallback)
		{
			bool wasActive = this.active;
			this.active = false;
			if (wasActive && invokeCallback && this.callback != null)
			{
				this.callback();
			}
		}
	}
}
