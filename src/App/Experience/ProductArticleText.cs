/*
 * Article text that falls back to store product data: an empty base text becomes the product
 * price, and an empty base title becomes the SKU cut before its first parenthesis and trimmed.
 */
using System;

using Client;
using UnityEngine;
using Magic.Gui.Unity.Controls;

namespace App.Experience
{
	public class ProductArticleText : ArticleText
	{
		private IabManager.ProductEntry productEntry;



		public ProductArticleText(XmlInAppArticle pProduct, IabManager.ProductEntry pSkuDetail) : base(pProduct)
		{
			this.productEntry = pSkuDetail;
		}



		protected override string BuildText()
		{
			string title = base.BuildText();
			if(String.IsNullOrEmpty(title))
			{
				title = this.productEntry.Price;
			}

			return title;
		}


		protected override string BuildTitle()
		{
			string desc  = base.BuildTitle ();
			if(String.IsNullOrEmpty(desc))
			{
				desc = this.productEntry.Sku;
				// For example a SKU of "Coins (Game)" becomes "Coins"; a SKU without a parenthesis
				// is used untouched.
				int parantese = desc.IndexOf('(');
				if(parantese > -1)
				{
					desc = desc.Substring(0, parantese);
					desc = desc.Trim ();
				}
			}
			return desc;
		}
	}
}
