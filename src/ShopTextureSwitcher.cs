using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;

using Logger = Client.Logger;

public class ShopTextureSwitcher : MagicBehaviour
{

    /// <summary>
    /// Replaced with a new dictionary on each load, so earlier references keep the old textures.
    /// </summary>
    public static Dictionary<string, Texture2D> TexAssignments = new Dictionary<string, Texture2D>();
    public const string DLC_SHOP = "Shop";

    public class ShopRefreshEvent
    {
    }


    /// <summary>
    /// Assign all textures for the shop in the scene via DLC
    /// </summary>
    /// <param name="source">Object to be used as the owner of the loaded textures</param>
    public static void LoadShopTextures(MagicBehaviour source)
    {
        LoadShopTextures(source, DLC_SHOP);
    }   
    public static void LoadShopTextures(MagicBehaviour source, string id)
    {
        // ---------------------------------------------
        // DLC Activated & Available?
        var availableDlcs = Magic_Application.DlcManager.AvailableDlcs;

        Magic_Application.DlcManager.LoadState state;
        // Continues only when the DLC for id is registered with load state Loaded; any other state
        // returns early.
        if (string.IsNullOrEmpty(id)
            || !Magic_Application.DlcManager.LoadedDlcs.TryGetValue(id, out state)
	        || state != Magic_Application.DlcManager.LoadState.Loaded)
        {
            Logger.Log(LogCat.DIGA, "No DLCs available for the shop. Returning");
            return;
        }


        // ---------------------------------------------
        Logger.Log(LogCat.DIGA, "Getting Textures for shop via DLC...");
        TexAssignments = new Dictionary<string, Texture2D>();

        // Get all textures for the DLC
        List<string> texPaths = availableDlcs[id].ToC.ToList();
        foreach (string texPathNoExt in texPaths)
        {
            // Textures are keyed by file name without extension; a duplicate name makes Add throw.
            string texNameNoExt = Path.GetFileNameWithoutExtension(texPathNoExt) ?? string.Empty;
            string texName = Path.GetFileName(texPathNoExt);
            
            string texPath = "DLC/" + id + "/" + texName;               

            // The cast yields null for non-texture assets, and null is stored as the entry.
            Texture2D tex = AssetBundleManager.LoadAssetWithDependencies(source, texPath, true) as Texture2D;
            TexAssignments.Add(texNameNoExt, tex);

        }

        // ---------------------------------------------
        // Inform subscribers
        ControlNode.__Bounce(new ShopRefreshEvent());
    }


	/// <summary>
	/// Returns null for unknown names, including before any load.
	/// </summary>
	public static Texture2D GetShopTexture(string path)
	{
		Texture2D result = null;

		if (TexAssignments.ContainsKey(path))
		{
			result = TexAssignments[path];
		}

		return result;
	}	
}
