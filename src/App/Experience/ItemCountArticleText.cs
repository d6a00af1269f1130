/*
 * Article text that puts the article's items parameter in place of %count% in the base text when
 * Logger.A gives a value above 1 for it; otherwise the text is returned unchanged.
 */
using System;

using Client;

using Magic.Gui.Unity.Controls;

namespace App.Experience
{
	public class ItemCountArticleText : ArticleText
	{
		public ItemCountArticleText(XmlInAppArticle pProduct) : base(pProduct)
		{
		}



		protected override string BuildText()
		{
			string title = base.BuildText();

			if(this.article.Parameters.ContainsKey("items"))
			{
				string value = this.article.Parameters["items"];
				int count = Logger.A (value, 0, 10);
				if(count > 1)
				{
					title = title.Replace ("%count%", value);
				}
			}

			return title;
		}
	}
}
