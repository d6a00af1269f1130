/*
 * Wraps an in-app article and lazily builds its title and body text from localization keys made by
 * appending the article's Id, caching each result. Subclasses override BuildTitle or BuildText to
 * post-process the localized string.
 */
using System;
using Client;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;


namespace App.Experience
{
    public class ArticleText
    {
        protected XmlInAppArticle article;
        protected string cachedTitle;
        protected string cachedText;
        public ArticleText(XmlInAppArticle ia)
        {
            this.article = ia;
        }

        public String Title()
        {
            // An empty lookup result is never cached, so the lookup repeats on every call until it
            // returns text.
            if (string.IsNullOrEmpty(this.cachedTitle))
            {
                this.cachedTitle = this.BuildTitle();
            }
            return this.cachedTitle;
        }

        public String Text()
        {
            if (string.IsNullOrEmpty(this.cachedText))
            {
                this.cachedText = this.BuildText();
            }
            return this.cachedText;
        }

        protected virtual string BuildTitle()
        {
            return Localizer.Get("StateGameShop.TextTitle." + this.article.Id, string.Empty);
        }

        protected virtual string BuildText()
        {
            return Localizer.Get("StateGameShop.Text." + this.article.Id, string.Empty);
        }
    }
}
