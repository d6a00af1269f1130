namespace Controls
{
	/// <summary>Something that happened to a skier during the run, queued by its mini mode for the race state.</summary>
	public class SkierEvent
	{
		public override string ToString()
		{
			return GetType().Name;
		}
	}

	/// <summary>An event that closes a run; the achievements judge the race on it.</summary>
	public class Cl : SkierEvent
	{
	}

	/// <summary>The skier passed the last flag of the last lap.</summary>
	public class FinishEvent : Cl
	{
	}

	/// <summary>The skier crashed.</summary>
	public class CrashEvent : SkierEvent
	{
	}

	/// <summary>A split: checkpoint ms passed at mt milliseconds, or (mT) announced ahead.</summary>
	public class CheckpointInfo : SkierEvent
	{
		public readonly int ms;
		public readonly int mt;
		public readonly bool mT;

		public CheckpointInfo( int index, int milliseconds, bool announced )
		{
			ms = index;
			mt = milliseconds;
			mT = announced;
		}

		public override string ToString()
		{
			return "CheckpointInfo " + ms + " " + mt + ( mT ? " ahead" : string.Empty );
		}
	}

	/// <summary>A missed flag: the camera shows the gate. Missing it on the left disqualifies.</summary>
	public class CameraCommand : SkierEvent
	{
		public readonly int FlagIndex;
		public readonly bool MissedLeft;

		public CameraCommand( int flagIndex, bool missedLeft )
		{
			FlagIndex = flagIndex;
			MissedLeft = missedLeft;
		}
	}

	/// <summary>Time attack: a checkpoint bonus of mw seconds; mX when it completed a lap.</summary>
	public class ScoreEvent : SkierEvent
	{
		public float mw { get; set; }
		public bool mX { get; set; }
	}

	/// <summary>An arcade pick-up or powerup change: the kind, the item, the star and powerup counts.</summary>
	public class RaceStatusEvent : SkierEvent
	{
		/// <summary>mn: an item was picked up; mr: a speed powerup was gained; mS: a speed powerup was used.</summary>
		public enum Cj
		{
			mn,
			mr,
			mS
		}

		public Cj mP { get; set; }
		public ArcadeMode.ItemType mQ { get; set; }
		public int mp { get; set; }
		public int mq { get; set; }
	}

	/// <summary>A jump: mV while on the ground after landing, and the distance flown in metres.</summary>
	public class HudStatusEvent : SkierEvent
	{
		public readonly bool mV;
		public readonly int mv;

		public HudStatusEvent( bool onGround, float distance )
		{
			mV = onGround;
			mv = (int) distance;
		}
	}

	/// <summary>The on-screen view of a control scheme; the controls take their layout from it.</summary>
	public class HudInputView : ElementFader
	{
	}
}
