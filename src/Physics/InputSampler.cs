/*
 * Samples the six control values on each call and records them as key events for the given frame.
 * All six are sent on the first call after ResetSending; after that, only the values that changed
 * since the previous call are sent.
 */
namespace Physics
{
	using System.Collections.Generic;
	using Controls;

	public abstract class InputSampler
	{
		[ObfuscatorSkipType]
		public enum Controls
		{
			THROTTLE,
			STEERING_ANALOG,
			JUMP,
			QUICKCP,
			STEERING_DIGITAL,
			ACTION,
			QUANTITY
		}

		protected bool keysSent;
		protected ModeGameRace raceMode;
		protected abstract void Sample();

		/// <summary>
		/// Six slots, one for each Controls value before QUANTITY, which equals 6.
		/// </summary>
		protected int[] currentKeys = new int[6];
		protected int[] previousKeys = new int[6];
		protected int pendingCount;

		protected List<DriveControls> checkpoints;

		public InputSampler() : base()
		{
			raceMode = State.ar<ModeGameRace>();
		}

		public void ResetSending()
		{
			keysSent = false;
		}

		public void Update(ref Game2.KeyEventStream keyEvents, int frame)
		{
			if (keyEvents == null)
			{
				return;
			}
			// When E() on the race world's skier is true, every key is forced to zero instead of
			// being sampled.
			if (((Skier) raceMode.RaceWorld.b()).E())
			{
				for (int i = 0; i < 6; ++i)
				{
					currentKeys[i] = 0;
				}
			}
			else
			{
				Sample();
			}

			if (keysSent == false)
			{
				keysSent = true;
				for (int i = 0; i < 6; ++i)
				{
					keyEvents.AddKeyEvent(frame, i, currentKeys[i]);
				}
			}
			else
			{
				for (int i = 0; i < 6; ++i)
				{
					if (currentKeys[i] != previousKeys[i])
					{
						keyEvents.AddKeyEvent(frame, i, currentKeys[i]);
					}
				}
			}

			currentKeys.CopyTo(previousKeys, 0);
		}

	}
}
