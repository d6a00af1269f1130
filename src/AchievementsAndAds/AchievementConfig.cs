/*
 * Holds achievement windows, which are value ranges per achievement Id, weather id and stage, and
 * checks whether a key's current value falls inside one. The constructor first builds one
 * open-ended window per triggered achievement from the app config section. It then overlays
 * windows parsed from the encoded text stored in the user config; a stored window replaces an
 * existing one with the same Id, WeatherId and Stage. UpdateFromServer hands new text to that
 * store, and only when the store reports a change does it re-parse and broadcast
 * AchievementConfigChangedMessage. Lookups filter the shared windows list by matching Id to
 * key.a() and WeatherId to key.b(), then by stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AchievementsAndAds
{
    public class AchievementConfig
    {
        /// <summary>
        /// One range of values for an achievement at one stage and weather. Id, WeatherId and Stage
        /// together identify it, and FromValue and ToValue bound it.
        /// </summary>
        public class AchievementWindow : IEquatable<AchievementConfig.AchievementWindow>
        {
            public int Id;
            public int FromValue;
            public int ToValue;
            public App.Ui.AchievementLevel Stage;

            /// <summary>
            /// Read-only alias that returns Stage.
            /// </summary>
            public App.Ui.AchievementLevel aPd => this.Stage;
            public int WeatherId;

            public AchievementWindow()
            {
            }
            
            public AchievementWindow(int id, App.Ui.AchievementLevel stage, int weatherId, int fromValue, int toValue)
            {
                this.Id = id;
                this.Stage = stage;
                this.WeatherId = weatherId;
                this.FromValue = fromValue;
                this.ToValue = toValue;
            }

            public override string ToString()
            {
                return string.Concat(new object[]
				{
					"Id: ", 
					this.Id, 
					" Stage: ", 
					this.Stage, 
					" Weather: ", 
					this.WeatherId, 
					" From: ", 
					this.FromValue, 
					" To: ", 
					this.ToValue
				});
            }

            /// <summary>
            /// Both bounds are inclusive: with FromValue 100 and ToValue 499, the values 100 and
            /// 499 are in range and 500 is not.
            /// </summary>
            public bool IsValueInRange(int value)
            {
                return value >= this.FromValue && value <= this.ToValue;
            }

            /// <summary>
            /// Compares only Id, WeatherId and Stage, not the bounds, so ParseConfig can use it to
            /// find the window that a newly parsed one replaces.
            /// </summary>
            public bool Equals(AchievementWindow other)
            {
                return this.Id == other.Id && this.WeatherId == other.WeatherId && this.Stage == other.Stage;
            }
        }

        public class AchievementConfigChangedMessage
        {
        }

        /// <summary>
        /// Set by UpdateFromServer after every server update, whether or not the stored config
        /// changed.
        /// </summary>
        public bool IsConfigLoaded;
        private List<AchievementWindow> windows;
        private XmlAppSectionAchievements section;

        public AchievementConfig()
        {
            this.section = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionAchievements>();
            this.windows = new List<AchievementWindow>();
            // Order matters: local windows go in first so that stored windows parsed afterwards
            // can replace those with the same Id, WeatherId and Stage.
            this.CreateLocalConfig();
            this.LoadStoredConfig();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller affect every later
        /// lookup.
        /// </summary>
        public List<AchievementWindow> GetWindows()
        {
            return this.windows;
        }

        /// <summary>
        /// Returns matching windows of every stage, aWF included.
        /// </summary>
        public List<AchievementWindow> FindWindows(AchievementKey key)
        {
            return this.windows.FindAll(delegate(AchievementWindow window)
            {
                return window.Id == key.a() && window.WeatherId == key.b();
            });
        }

        /// <summary>
        /// Picks the window for the stage after the key's current one. For a key at stage 2 it
        /// returns the matching window with Stage 3, or null if none exists. A key at aWF is the
        /// one exception and maps to the window with stage aWf.
        /// </summary>
        public AchievementWindow FindWindow(AchievementKey key)
        {
            if (key.E() == App.Ui.AchievementLevel.aWF)
            {
                return this.FindWindows(key).Find(delegate(AchievementWindow window)
                {
                    return window.Stage == App.Ui.AchievementLevel.aWf;
                });
            }
            return this.FindWindows(key).Find(delegate(AchievementWindow window)
            {
                return (int) window.Stage == (int) key.E() + 1;
            });
        }

        /// <summary>
        /// Unlike FindWindow, this matches the key's own stage exactly and returns null when
        /// nothing matches.
        /// </summary>
        public AchievementWindow FindFirstWindow(AchievementKey key)
        {
            return this.windows.FirstOrDefault(delegate(AchievementWindow window)
            {
                return window.Id == key.a() && window.Stage == key.E() && window.WeatherId == key.b();
            });
        }

        /// <summary>
        /// Tests the key's current value against the highest-stage matching window, and returns
        /// false when there is no such window.
        /// </summary>
        public bool IsInWindow(AchievementKey key)
        {
            AchievementWindow window = this.FindHighestWindow(key);
            if (window != null)
            {
                int progress = key.GetValue();
                bool result = window.IsValueInRange(progress);
                return result;
            }
            return false;
        }

        /// <summary>
        /// Does the same test as IsInWindow but without the null check, so it expects at least one
        /// matching window that is not at aWF.
        /// </summary>
        public bool IsInWindowUnchecked(AchievementKey key)
        {
            return this.FindHighestWindow(key).IsValueInRange(key.GetValue());
        }

        /// <summary>
        /// Each triggered achievement gets a window at stage aWf that runs from its trigger value
        /// up to int.MaxValue. Weather ids of zero or less become -1, and trigger values of zero or
        /// less become 1; for example, TriggerAtValue 0 gives the range 1..2147483647.
        /// </summary>
        private void CreateLocalConfig()
        {
            Client.Logger.A(LogCat.ACHIEVEMENTS, "Creating local achievement config");
            List<XmlAppTriggeredAchievement> allTriggered = this.section.GetAllTriggered();
            foreach (XmlAppTriggeredAchievement current in allTriggered)
            {
                AchievementConfig.AchievementWindow window = new AchievementConfig.AchievementWindow();
                window.Id = Client.Logger.A(current.Id, -1, 10);
                window.Stage = App.Ui.AchievementLevel.aWf;
                window.WeatherId = ((current.WeatherId <= 0) ? -1 : current.WeatherId);
                window.FromValue = ((current.TriggerAtValue <= 0) ? 1 : current.TriggerAtValue);
                window.ToValue = 2147483647;
                this.windows.Add(window);
            }
        }
        private void LoadStoredConfig()
        {
            string text = State.ar<UserConfigManager>().Config.AchievementConfig.GetDecoded();
            this.ParseConfig(text);
        }
        public void A(string config) => this.UpdateFromServer(config);

        /// <summary>
        /// Nothing is re-parsed unless UpdateData reports a change, so listeners get
        /// AchievementConfigChangedMessage only for real updates. A reload adds and replaces
        /// windows but keeps any that are no longer present in the new text.
        /// </summary>
        public void UpdateFromServer(string config)
        {
            bool flag = State.ar<UserConfigManager>().Config.AchievementConfig.UpdateData(config);
            Client.Logger.A(LogCat.ACHIEVEMENTS, "achievement config server update received");
            if (flag)
            {
                this.LoadStoredConfig();
                Client.Logger.A(LogCat.ACHIEVEMENTS, "achievement config has changed!");
                ControlNode.A(new AchievementConfig.AchievementConfigChangedMessage(), true);
            }
            this.IsConfigLoaded = true;
        }
        /// <summary>
        /// Among windows matching key.a() and key.b(), it skips stage aWF and keeps the highest
        /// Stage. On equal stages the first in list order wins, and it returns null when nothing
        /// qualifies.
        /// </summary>
        private AchievementWindow FindHighestWindow(AchievementKey key)
        {
            List<AchievementConfig.AchievementWindow> source = this.windows.FindAll(delegate(AchievementConfig.AchievementWindow window)
			{
				return window.Id == key.a() && window.WeatherId == key.b();
			});
            AchievementConfig.AchievementWindow best = null;
            foreach (AchievementWindow current in source)
            {
                if (current.Stage != App.Ui.AchievementLevel.aWF)
                {
                    if (best != null)
                    {
                        if (current.Stage > best.Stage)
                        {
                            best = current;
                        }
                    }
                    else
                    {
                        best = current;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Works on a copy, so the RemoveAll calls leave the shared list untouched. The result
        /// holds the matching windows whose Stage is at most the given stage, minus those at aWF;
        /// for stage 3 it keeps every matching window with Stage 3 or lower.
        /// </summary>
        public List<AchievementConfig.AchievementWindow> FindWindowsForStage(AchievementKey key, App.Ui.AchievementLevel stage)
        {
            List<AchievementWindow> list = Enumerable.ToList(this.windows.FindAll(delegate(AchievementWindow window)
            {
                return window.Id == key.a() && window.WeatherId == key.b();
            }));
            list.RemoveAll(delegate(AchievementConfig.AchievementWindow window)
            {
                return window.Stage == App.Ui.AchievementLevel.aWF;
            });
            list.RemoveAll(delegate(AchievementConfig.AchievementWindow window)
            {
                return window.Stage > stage;
            });
            return list;
        }

        /// <summary>
        /// Reads every "(a,b,c,d,e)" group in the text, where each part is made only of '-', '?'
        /// and digits; text outside the groups is ignored. For example, "(12,2,-1,100,499)"
        /// captures "12", "2", "-1", "100" and "499" for Id, Stage, WeatherId, FromValue and
        /// ToValue.
        /// </summary>
        private void ParseConfig(string config)
        {
            IEnumerable<Match> matches = Regex.Matches(config, "\\(([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*),([-?\\d]*)\\)").Cast<Match>();
            foreach (GroupCollection current in Enumerable.Select(matches, delegate(Match match) { return match.Groups; }))
            {
                AchievementWindow parsed = new AchievementConfig.AchievementWindow();
                parsed.Id = Client.Logger.A(current[1].Value, -1, 10);
                parsed.Stage = (App.Ui.AchievementLevel) Client.Logger.A(current[2].Value, -1, 10);
                // Entries whose stage is aWF are dropped without touching the list. Any other
                // entry replaces a window equal to it by Id, WeatherId and Stage and is then
                // appended.
                if (parsed.Stage != App.Ui.AchievementLevel.aWF)
                {
                    parsed.WeatherId = Client.Logger.A(current[3].Value, -1, 10);
                    parsed.FromValue = Client.Logger.A(current[4].Value, -1, 10);
                    parsed.ToValue = Client.Logger.A(current[5].Value, -1, 10);
                    AchievementWindow existing = this.windows.Find(delegate(AchievementConfig.AchievementWindow window)
                    {
                        return window.Equals(parsed);
                    });
                    if (existing != null)
                    {
                        this.windows.Remove(existing);
                    }
                    this.windows.Add(parsed);
                }
            }
        }
    }
}
