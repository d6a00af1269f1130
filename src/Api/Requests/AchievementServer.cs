using System.Collections.Generic;
using App.Experience;
using Magic.Game.Common.Profile;

namespace Api.Requests
{
	/// <summary>
	/// The progress of the current profile (achievements, XP, stats). One instance, made on first
	/// use and reloaded by A() whenever the current profile has changed.
	/// </summary>
	public class AchievementServer
	{
		private static AchievementServer current;
		private XmlProfile profile;
		private AchievementStore store;

		public static AchievementServer B()
		{
			if (current == null)
			{
				current = new XpProgressState();
				current.profile = State.ar<ProfileManager>().CurrentProfile;
			}
			else if (current.profile != State.ar<ProfileManager>().CurrentProfile)
			{
				current.A();
			}
			return current;
		}

		public static AchievementServer GetCurrent() { return B(); }
		public static AchievementServer GetCurrentProgress() { return B(); }
		public static AchievementServer GetProgressState() { return B(); }

		public virtual void A()
		{
			profile = State.ar<ProfileManager>().CurrentProfile;
			store = null;
		}

		public AchievementStore a()
		{
			if (store == null)
			{
				store = new AchievementStore(profile);
			}
			return store;
		}
	}

	/// <summary>
	/// Achievement progress kept in the profile's synced "achievements" dictionary: key "id" holds
	/// the counter, key "id_name" a counter per name (friend, game mode, weather...).
	/// </summary>
	public class AchievementStore
	{
		private readonly XmlDictServerSync dict;

		public AchievementStore(XmlProfile profile)
		{
			dict = profile.Progress.Get("achievements");
			if (dict == null)
			{
				dict = profile.Progress.Add("achievements", profile.Player.Nickname, null);
			}
		}

		public int A(int id) { return dict.Get(string.Empty + id); }
		public int c(int id) { return A(id); }

		public int A(int id, int progress)
		{
			dict.Set(string.Empty + id, progress);
			return A(id);
		}

		public void a(int id, int progress) { A(id, progress); }

		public int A(int id, KeyValuePair<string, int> pair)
		{
			dict.Set(id + "_" + pair.Key, pair.Value);
			return A(id, pair.Key);
		}

		public int A(int id, string name) { return dict.Get(id + "_" + name); }

		/// <summary>
		/// Counter of a name returned by a(id), whatever achievement stored it.
		/// </summary>
		public int A(string name)
		{
			int best = 0;
			foreach (string key in dict.Keys)
			{
				if (key.EndsWith("_" + name) && dict.Get(key) > best)
				{
					best = dict.Get(key);
				}
			}
			return best;
		}

		/// <summary>
		/// The names stored under the id.
		/// </summary>
		public List<string> a(int id)
		{
			List<string> names = new List<string>();
			foreach (string key in dict.GetKeysThatStartsWith(id + "_"))
			{
				names.Add(key.Substring((id + "_").Length));
			}
			return names;
		}

		/// <summary>
		/// With a name, makes sure the name is stored (at its current count); without one, clears
		/// everything stored under the id.
		/// </summary>
		public void a(int id, string name)
		{
			if (name != null)
			{
				dict.Set(id + "_" + name, 0);
				return;
			}
			dict.SetZero(string.Empty + id);
			dict.SetZeroAllThatStartsWith(id + "_");
		}

		public void A()
		{
			Client.Logger.G(dict.ToString());
		}

		public void B()
		{
			dict.Clear();
		}
	}
}
