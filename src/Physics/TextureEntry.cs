using UnityEngine;
using System.Collections.Generic;

namespace Physics{
	//texture with references in order to check if texture can be released
	public sealed class TextureEntry{

		public Texture2D Texture;
		/// <summary>
		/// Infinity means in use. A finite value records when the last user went away.
		/// </summary>
		private float releasedAt = float.PositiveInfinity;
		private List<Object> users = new List<Object>();

		//register a user of this texture
		public void AddUser(Object user)
		{
			// Adds a user only if it is not already in the list. Any new user cancels a pending
			// release.
			if (this.users.IndexOf(user) < 0)
			{
				this.users.Add(user);
				this.releasedAt = float.PositiveInfinity;
			}
		}

		//unregister a user, remember the time when the last one is gone
		public void RemoveUser(Object user)
		{
			// An early return prevents an unknown user from restarting the release time of an
			// entry that has no users.
			if (this.users.Count == 0)
			{
				return;
			}
			this.users.Remove(user);
			if (this.users.Count == 0)
			{
				this.releasedAt = Client.Logger.J();
			}
		}

		//return true if the texture still has to be kept
		public bool Update(float dropAfter, string id)
		{
			// Keeps the entry while it has users, or until dropAfter has passed since the last
			// user left.
			return this.users.Count != 0 || this.releasedAt + dropAfter >= Client.Logger.J();
		}
	}
}
