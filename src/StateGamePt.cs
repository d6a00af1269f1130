/*
 * Holds shared members of StateGamePt: a received server time difference and its negation for
 * sending, a pending count, an empty virtual server-message hook, and mapping in both directions
 * between the user game mode and PtMode. The six minimode values map one to one both ways. Every
 * other game mode becomes DEFAULT, or PARALLEL when isMulti is set, and both of those map back to
 * GameMode.DEFAULT, so a round trip loses the multi flag and any other specific mode.
 */
using Game2;
using Magic.Game.Common.User;
using System;

public partial class StateGamePt : State
{
	public long ServerTimeStampPending;
	public long ServerMsDiffRecv;
	protected int pendingCount;

	/// <summary>
	/// The send offset is the received offset negated: a received difference of 250 ms gives -250.
	/// </summary>
	public long ServerMsDiffSend
	{
		get	{ return -this.ServerMsDiffRecv; }
	}

	public int NumPending
	{
		get { return this.pendingCount; }
	}

	/// <summary>
	/// Empty here; it is virtual for derived states.
	/// </summary>
	public virtual void OnServerMessage(ServerMessage message)
	{
	}

	public static StateGamePt.PtMode ToPtMode(Magic.Game.Common.User.GameMode mode, bool isMulti = false)
	{
		switch (mode)
		{
			case Magic.Game.Common.User.GameMode.MINIMODE_ARCADE: return StateGamePt.PtMode.MINIMODE_ARCADE;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREME: return StateGamePt.PtMode.MINIMODE_EXTREME;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE: return StateGamePt.PtMode.MINIMODE_EXTREMEICE;
			case Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING: return StateGamePt.PtMode.MINIMODE_LASTDOWNSWING;
			case Magic.Game.Common.User.GameMode.MINIMODE_ROWDY: return StateGamePt.PtMode.MINIMODE_ROWDY;
			case Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK: return StateGamePt.PtMode.MINIMODE_TIMEATTACK;
			// Any game mode not listed, including DEFAULT, lands here.
			default: return isMulti ? StateGamePt.PtMode.PARALLEL : StateGamePt.PtMode.DEFAULT;
		}
	}

	public static Magic.Game.Common.User.GameMode ToGameMode(StateGamePt.PtMode mode)
	{
		switch (mode)
		{
			case StateGamePt.PtMode.MINIMODE_ARCADE: return Magic.Game.Common.User.GameMode.MINIMODE_ARCADE;
			case StateGamePt.PtMode.MINIMODE_EXTREME: return Magic.Game.Common.User.GameMode.MINIMODE_EXTREME;
			case StateGamePt.PtMode.MINIMODE_EXTREMEICE: return Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE;
			case StateGamePt.PtMode.MINIMODE_LASTDOWNSWING: return Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING;
			case StateGamePt.PtMode.MINIMODE_ROWDY: return Magic.Game.Common.User.GameMode.MINIMODE_ROWDY;
			case StateGamePt.PtMode.MINIMODE_TIMEATTACK: return Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK;
			// DEFAULT and PARALLEL both land here.
			default: return Magic.Game.Common.User.GameMode.DEFAULT;
		}
	}

	public class PtConfig
	{
		public int Slot;
		public StateGamePt.PtMode Mode;
		public int Points;
		public Magic.Game.Common.User.Weather Weather;
		public int Round;
		public int Level;
		public string Label;
	}

	public class PtCounters
	{
		public int Index;
		public int Total;
	}

	[ObfuscatorSkipType]
	public enum PtMode
	{
		DEFAULT,
		PARALLEL,
		MINIMODE_ROWDY,
		MINIMODE_EXTREMEICE,
		MINIMODE_TIMEATTACK,
		MINIMODE_LASTDOWNSWING,
		MINIMODE_ARCADE,
		MINIMODE_EXTREME
	}
}
