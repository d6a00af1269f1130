using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// Base of products and items. Protobuf tags 1 to 7 here are part of the stored format; the
/// subclasses use separate tag spaces through IdForParent.
/// </summary>
[ProtoContract, ProtoInclude(1001, typeof(XmlInAppProduct)), ProtoInclude(1002, typeof(XmlInAppItem))]
public class XmlInAppArticle
{
	/// <summary>
	/// On adding new fields, please add them below with a unique simple increment value -> required for proper backward support
	/// </summary>

	#region XML child attributes:________________________________________________
	/// <summary>
	/// An unique identifier used for the item usually the so-called untranslated item ID within the store. 
	/// Often the application defines special in-game IDs to be used, and maps unique identification strings 
	/// specific for certain stores to those appliaction final IDs before it reaches the view layer.
	/// </summary>
	///  
	[XmlAttribute][ProtoMember(1)]
	public string Id;
	
	/// <summary>
	/// Image ids, separated by ';'.
	/// </summary>
	[XmlAttribute][ProtoMember(2)]
	public string Image = string.Empty;
	


	/// <summary>
	/// Alias of the Id used for displaying, if present prefered instead of id
	/// </summary>
	[XmlAttribute][ProtoMember(5)]
	public string Alias = string.Empty;

	/// <summary>
	/// Type for the article.
	/// </summary>
	[XmlAttribute] [ProtoMember(6)]
	public InAppType Type;

	/// <summary>
	/// parameters stored as 'key1=value1;key2=value2;...'
	/// </summary>
	[XmlAttribute] [ProtoMember(7)]
	public string Params = string.Empty;
    #endregion
    
    #region XML child elements:__________________________________________________
	[XmlArray][ProtoMember(3)]
	public XmlItemRef[] ItemRefs;

	/// <summary>
	/// Always non-null after construction because of the initializer, even when absent from the
	/// input.
	/// </summary>
	[ProtoMember(4)]
	public XmlSaleDefinition SaleDefinition = new XmlSaleDefinition();
	#endregion

	#region XML ignored elements:________________________________________________
	/// <summary>
	/// Returns the first image in the image string.
	/// </summary>
	public string ShopImage { get { return GetImage (0); } }
	
	#endregion


	/// <summary>
	/// helper
	/// </summary>
	/// <returns>imageid belonging to 'idx' (empty if the idx is out of bounds)</returns>
	public string GetImage(int idx)
	{
		// The split is cached on first use, so changing Image later has no effect. An empty Image
		// gives one empty entry, so index 0 returns an empty string.
		if(imageList == null) {
			imageList = new List<string>();
			string[] spits = Image.Split(new char[] {
				';'
			});
			foreach(var split in spits) {
				imageList.Add (split);
			}
		}

		if(idx < imageList.Count) {
			return imageList[idx];
		}

		return string.Empty;
	}

	private List<string> imageList;
	private Dictionary<string, string> m_params;
	
	[XmlIgnore]
	public Dictionary<string, string> Parameters {
		get {
			// Parsed once and cached. Entries without '=' are skipped; "a=1=2" gives key "a" with
			// value "1=2". A repeated key makes Dictionary.Add throw.
			if(m_params== null) {
				m_params = new Dictionary<string, string>();
				string[] spits = Params.Split(new char[] {
					';'
				});
				foreach(var s in spits) {
					int idx = s.IndexOf('=');
					if(idx >= 0) {
						string key = s.Substring(0,idx);
						string value = s.Substring(idx+1,s.Length -idx-1);
						
						m_params.Add (key, value);
					}
				}
			}
			return m_params;
		}
	}
	
	public bool HasParameter(string param) {
		return Parameters != null && Parameters.ContainsKey(param);
	}

	/// <summary>
	/// Only ItemRefs count here; products also count ProductRefs.
	/// </summary>
	public virtual bool IsBundle()
	{
		bool containsArticles = (ItemRefs != null && ItemRefs.Length>0);
		return containsArticles;
	}
	
	public enum InAppType
	{
		NON_CONSUMABLE,
		CONSUMABLE,
		DURABLE = NON_CONSUMABLE,
		NORMAL = CONSUMABLE
	}

	public static class ArticleTypes
	{
		public const InAppType NonConsumable = InAppType.NON_CONSUMABLE;
	}

	public string ProductId => Id;

	/// <summary> Ids (lower case) of every article in the billing config </summary>
	public static List<string> GetAllArticles() => BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetArticles().ConvertAll(article => article.Id.ToLower());
}
