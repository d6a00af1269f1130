/*
 * Logs a save message and calls the profile manager's aM; SaveAndClose does this, then calls b.
 */
using UnityEngine;
using Magic.Game.Common.Profile;

public class StateSaveGame : State
{
	public StateSaveGame ()
	{
	}

	public void SaveAndClose()
	{
		SaveToDisk();

		b();
	}

	public void SaveToDisk()
	{
		global::Client.Logger.A(LogCat.MENU, "Save to Disk");

		State.ar<ProfileManager>().aM();
	}
}
