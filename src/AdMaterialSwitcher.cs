/*
 * Swaps the main texture of scene materials for ad textures found in DLC asset bundles. The ad
 * list comes from the app config section. Each ad's texture file is looked up first in the
 * secondary DLC's table of contents and then in the primary one, and each texture found is loaded
 * and keyed by its file name without extension. Every renderer whose shared material has a main
 * texture with such a name then gets a copy of that material carrying the ad texture, and
 * renderers that shared one material go on sharing one copy. Awake can run this automatically with
 * the "Ads" DLC as the only source.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Magic_Application.Core;
using BuildConfiguration;
using Logger = Client.Logger;


public class AdMaterialSwitcher : MagicBehaviour
{
    /// <summary>
    /// When set, Awake runs the swap with the "Ads" DLC as primary and no secondary DLC.
    /// </summary>
    public bool AutoSwitchOnAwake;
    public const string DLC_ADS = "Ads";

    public override void Awake()
    {
        base.Awake();

        if (AutoSwitchOnAwake)
        {
            AdMaterialSwitcher.SwitchMaterials(this);
        }
    }

    public static void SwitchMaterials(MagicBehaviour myMagicBehaviour)
    {
        SwitchMaterials(myMagicBehaviour, DLC_ADS, null);
    }

    public static void SwitchMaterials(MagicBehaviour myMagicBehaviour, string primaryDlcName, string secondaryDlcName)
    {
        Logger.Log(LogCat.DIGA, "Switching materials for ads...");
        Renderer[] rendererArray = FindObjectsOfType(typeof(Renderer)) as Renderer[];
        if (rendererArray == null)
            return;

        NewAds.XmlAppSectionAds parsedXml_AdGroups = AppConfigStore.GetSection<NewAds.XmlAppSectionAds>();
        Dictionary<string, Texture> adTexturesDict = new Dictionary<string, Texture>();

        // The whole swap is skipped unless the primary DLC is available, even when a secondary
        // name is given.
        if (!Magic_Application.DlcManager.AvailableDlcs.ContainsKey(primaryDlcName))
            return;
            
        var primaryDlcFiles = (!string.IsNullOrEmpty(primaryDlcName) && Magic_Application.DlcManager.AvailableDlcs.ContainsKey(primaryDlcName)) 
                    ? Magic_Application.DlcManager.AvailableDlcs[primaryDlcName].ToC.ToList() : null;

        var secondaryDlcFiles = (!string.IsNullOrEmpty(secondaryDlcName) && Magic_Application.DlcManager.AvailableDlcs.ContainsKey(secondaryDlcName)) 
                    ? Magic_Application.DlcManager.AvailableDlcs[secondaryDlcName].ToC.ToList() : null;

        foreach (NewAds.XmlAdGroup adGroup in parsedXml_AdGroups.AdGroups)
        {
            Logger.Log(LogCat.DIGA, adGroup.TextureFileResource);
            string texName = System.IO.Path.GetFileNameWithoutExtension(adGroup.TextureFileResource) ?? string.Empty;
            string texFileName = System.IO.Path.GetFileName(adGroup.TextureFileResource);

            // The first ad group to load a given texture name wins and later groups with the same
            // name are skipped, which also keeps the Add calls below from meeting a repeated key.
            if (adTexturesDict.ContainsKey(texName))
                continue;

            string resourcePath;
            Texture tex;

            // With no secondary DLC its file list is null, so IsInDlcList returns false and the
            // lookup falls through to the primary bundle.
            if (IsInDlcList(secondaryDlcFiles, resourcePath = "DLC/" + secondaryDlcName + "/" + texFileName))
            {
                // avoid the double hit and only query the texture resource if it exists
                var spcTexName = AssetBundleManager.LoadAssetWithDependencies(myMagicBehaviour, resourcePath, false);
                Logger.Log(LogCat.DIGA, "Trackspecific DLC found: " + resourcePath + " = " + spcTexName);

                tex = (spcTexName as Texture); 
                // The cast gives null if the loaded asset is not a Texture, and the entry is added
                // either way.
                adTexturesDict.Add(texName, tex);
            }
            else if (IsInDlcList(primaryDlcFiles, resourcePath = "DLC/" + primaryDlcName + "/" + texFileName))
            {
                // avoid the double hit and only query the texture resource if it exists
                var dlcTexName = AssetBundleManager.LoadAssetWithDependencies(myMagicBehaviour, resourcePath, false);                
                Logger.Log(LogCat.DIGA, "Default DLC found: " + resourcePath + " = " + dlcTexName);

                tex = (dlcTexName as Texture);
                adTexturesDict.Add(texName, tex);
            }
            else
            {
                // resourcePath holds the primary-bundle path here, since that is the last value
                // the conditions above assigned.
                Logger.Warning(LogCat.DIGA, "DLC bundle texture for ad not found: " + resourcePath);
            }
            
        }

        // 
        // When replacing the texture, this script does not change the original asset! 
        // 
        // So when playing on startbarScreen instant game start after changing materials, the track on startbarScreen logo is replaced. 
        // Next restart with new race is not replaced anymore, since the orginal asset is still not changed. 
        //
        Dictionary<Material, Material> replaced = new Dictionary<Material, Material>();

        for (int i = 0; i < rendererArray.Length; i++)
        {
            if (rendererArray[i].sharedMaterial == null || rendererArray[i].sharedMaterial.mainTexture == null)
                continue;
                
            Texture texFromList;
            // Matching is by texture name alone: an ad resource "Ads/banner_01.png" gives the key
            // "banner_01", which matches any material whose main texture is named "banner_01".
            if (adTexturesDict.TryGetValue(rendererArray[i].sharedMaterial.mainTexture.name, out texFromList))
            {
                Material newMat;
                // One copy is made per original material, so ten renderers that share a material
                // end up sharing a single replacement.
                if (!replaced.TryGetValue(rendererArray[i].sharedMaterial, out newMat))
                { 
                    replaced[rendererArray[i].sharedMaterial] = newMat = new Material(rendererArray[i].sharedMaterial);
                    
                    newMat.mainTexture = texFromList;
                }
                
                rendererArray[i].sharedMaterial = newMat;

                Logger.Log(LogCat.DIGA, "Replacing: " + rendererArray[i].sharedMaterial.mainTexture.name);
            }
        }
    }

    public static bool IsInDlcList(List<string> resources, string toBeChecked)
    {
        // A null list counts as not containing the path.
        return resources != null && resources.Contains(toBeChecked);
    }
}
