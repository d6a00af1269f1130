/*
 * Wraps an achievement key together with its window and XML entry to give the UI its texts, icon
 * path and progress. Localization keys are built from a prefix plus the XML name, falling back to
 * the key's a() value when the name is empty. A localized stage suffix is added only when the item
 * is staged.
 */
using System;
using UnityEngine;

namespace AchievementsAndAds
{
    public class AchievementItem
    {
        protected AchievementKey AchievementData;
        protected XmlAppTriggeredAchievement XmlEntry;
        protected AchievementConfig.AchievementWindow WindowData;
        protected bool Staged;

        /// <summary>
        /// A missing XML entry is only logged, and construction still completes.
        /// </summary>
        public AchievementItem(AchievementKey key, AchievementConfig.AchievementWindow window, bool staged)
        {
            this.AchievementData = key;
            this.XmlEntry = key.F();
            this.WindowData = window;
            this.Staged = staged;
            if (this.XmlEntry == null)
            {
                Client.Logger.a("Achievement: can not find xml entry for id " + key.a());
            }
        }

        public bool IsStaged
        {
            get { return this.Staged; }
        }

        public AchievementKey Achievement
        {
            get { return this.AchievementData; }
        }

        public AchievementConfig.AchievementWindow Window
        {
            get { return this.WindowData; }
        }

        /// <summary>
        /// Ratio of the current value to the window's FromValue, capped at 1: a value of 30 with
        /// FromValue 120 gives 0.25, and a value of 200 gives 1. A FromValue of 0 or less yields 0
        /// instead of dividing.
        /// </summary>
        public float GetProgress()
        {
            float num = 0f;
            if (this.Window.FromValue > 0)
            {
                num = (float) this.Achievement.GetValue() / (float) this.Window.FromValue;
                num = Mathf.Min(1f, num);
            }
            return num;
        }

        /// <summary>
        /// On mobile it first tries the key with a ".Mobile" suffix, such as
        /// "AchievementTriDescFoo.Mobile", and falls back to the plain key when that text is empty.
        /// The "%tv%" placeholder is then filled with the key's value formatted for this window.
        /// </summary>
        public virtual string GetDescription()
        {
            string str = string.Empty;
            if (Client.Logger.GetPlatform() == MagicPlatform.MOBILE)
            {
                str = Client.Localizer.Get((this.GetKeyPrefix() + "Desc") + this.GetName() + ".Mobile", string.Empty);
            }
            if (string.IsNullOrEmpty(str))
            {
                str = Client.Localizer.C(((this.GetKeyPrefix() + "Desc") + this.GetName()));
            }
            str = str.Replace("%tv%", this.AchievementData.FormatValue(this.WindowData));
            return str;
        }

        public virtual string GetIconPath()
        {
            string str = "Gui/Textures/" + this.XmlEntry.Icon + ".png";
            return str;
        }

        public virtual string GetStageText()
        {
            if (this.Staged)
            {
                return Client.Localizer.C(("AchievementStage" + ((int) this.WindowData.Stage)));
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the raw localization key, not its translation, followed by the localized stage
        /// text when staged; GetLocalizedTitle is the translated counterpart.
        /// </summary>
        public virtual string GetDisplayTitle()
        {
            string id = this.GetKeyPrefix() + this.GetName();
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(id);
            if (this.Staged)
            {
                string value = Client.Localizer.C(("AchievementStage" + ((int)this.WindowData.Stage)));
                stringBuilder.Append(" ");
                stringBuilder.Append(value);
            }

            return stringBuilder.ToString();
        }
        public virtual string GetLocalizedTitle()
        {
            string id = this.GetKeyPrefix() + this.GetName();
            string value = Client.Localizer.C(id);
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(value);
            if (this.Staged)
            {
                string value2 = Client.Localizer.C(("AchievementStage" + ((int)this.WindowData.Stage)));
                stringBuilder.Append(" ");
                stringBuilder.Append(value2);
            }
            return stringBuilder.ToString();
        }

        public string d() => this.GetName();

        protected virtual string GetKeyPrefix()
        {
            return "AchievementTri";
        }

        /// <summary>
        /// Uses the XML entry's name, or the key's a() value as text when the name is empty.
        /// </summary>
        protected virtual string GetName()
        {
            string name = this.XmlEntry.Name;
            if (string.IsNullOrEmpty(name))
            {
                name = string.Empty + this.AchievementData.a();
            }
            return name;
        }
    }
}
