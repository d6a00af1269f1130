/*
 * Extends the article text by replacing the %xptime% placeholder with the duration in the
 * article's durationInHours parameter, shown in hours when it is at least one and otherwise in
 * whole minutes; without that parameter the text is returned unchanged.
 */
using System;
using System.Globalization;
using Client;
using Magic.Game.Common.User;


namespace App.Experience
{
    public class DurationArticleText : ArticleText
    {
        public DurationArticleText(XmlInAppArticle ia)
            : base(ia)
        {
        }

        protected override string BuildText()
        {
            string text = base.BuildText();
            if (this.article.Parameters.ContainsKey("durationInHours"))
            {
                string text2 = this.article.Parameters["durationInHours"];
                // float.Parse uses the invariant culture and throws on text it cannot parse.
                float num = float.Parse(text2, CultureInfo.InvariantCulture);
                string newValue;
                // Example: "2" gives "2 " plus the Hours string and keeps the parameter's own
                // text, while "0.5" takes the minutes branch and gives 30.
                if (num >= 1f)
                {
                    newValue = text2 + " " + Localizer.C("Hours");
                }
                else
                {
                    // The "0" format rounds to a whole number, so 0.25 hours shows 15 and 0.01
                    // hours (0.6 minutes) shows 1.
                    newValue = (num * 60f).ToString("0") + " " + Localizer.C("Minutes");
                }
                text = text.Replace("%xptime%", newValue);
            }
            return text;
        }
    }
}
