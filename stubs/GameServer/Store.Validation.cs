// Stands in for the game's server: the account the race validation logs in with.
using System;

internal sealed partial class Store
{
	/// <summary>
	/// Makes the validation's account given with --admin "NICK:PASSWORD", its password kept as the client
	/// sends it (the lower-case hex MD5 of its UTF-8 text); it reads the unchecked games of a ranking and sets their verdicts (getuncheckedgames,
	/// setcheckedgame) like any logged-in session.
	/// </summary>
	public void AddAdmin()
	{
		if (string.IsNullOrEmpty(this.settings.Admin))
		{
			return;
		}
		string[] parts = this.settings.Admin.Split(new[] { ':' }, 2);
		if (this.Find(parts[0]) == null)
		{
			this.players.Add(new Player { Id = ++this.nextId, Nick = parts[0], Password = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(parts.Length > 1 ? parts[1] : string.Empty))).ToLowerInvariant() });
		}
	}
}
