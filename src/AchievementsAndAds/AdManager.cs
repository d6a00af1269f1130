/*
 * Parses an XML list of ad entries into AdContent objects keyed by location id, loads each one's
 * texture, and keeps per-ad impression and click counts for reporting. StartDownloads fetches
 * remote http(s) textures with WWW, and Update collects them by polling. Local textures load at
 * once through the asset bundle manager or a platform path. Either way, a loaded texture is stored
 * on its AdContent and announced with AdTextureReadyMessage. LoadConfig replaces all contents,
 * CollectStats reads the counters and ResetStats clears them.
 */
using System.Collections.Generic;
using System.Xml;
using Magic.Game.Common.User;
using UnityEngine;

namespace AchievementsAndAds
{
    public class AdManager
    {
        /// <summary>
        /// One ad slot as read from the config, plus its loaded texture and the counters reported
        /// through ToStats.
        /// </summary>
        public class AdContent
        {
            public int LocationId;
            public string ResourceUrl;
            public string ClickUrl;
            public int ResourceId;
            public Texture2D Texture;
            public int Impressions;
            public int Clicks;

            public AdContent()
            {
            }

            /// <summary>
            /// Snapshots LocationId, ResourceId, Impressions and Clicks into a new AdCounter.GW, so
            /// later counter changes don't affect it.
            /// </summary>
            public AdCounter.GW ToStats()
            {
                return new AdCounter.GW
                {
                    aQj = this.LocationId,
                    aQK = this.ResourceId,
                    aQk = this.Impressions,
                    aQJ = this.Clicks
                };
            }
        }

        private const string EditionAttribute = "edition";
        private const string LocationIdAttribute = "locationid";
        private const string ResourceUrlAttribute = "resourceurl";
        private const string ClickUrlAttribute = "clickurl";
        private const string ResourceIdAttribute = "resourceid";
        /// <summary>
        /// Keyed by LocationId; LoadConfig replaces the whole dictionary.
        /// </summary>
        private Dictionary<int, AdManager.AdContent> contents = new Dictionary<int, AdManager.AdContent>();
        /// <summary>
        /// Pending WWW downloads keyed by LocationId; an entry stays until Update sees it finished.
        /// </summary>
        private Dictionary<int, WWW> downloads = new Dictionary<int, WWW>();

        public AdManager(string config)
        {
            this.LoadConfig(config);
        }

        /// <summary>
        /// Returns null when no ad is configured for the location.
        /// </summary>
        public AdManager.AdContent GetContent(int locationId)
        {
            AdManager.AdContent result;
            if (this.contents.TryGetValue(locationId, out result))
            {
                return result;
            }
            return null;
        }

        public void ResetStats()
        {
            foreach (KeyValuePair<int, AdManager.AdContent> current in this.contents)
            {
                current.Value.Impressions = 0;
                current.Value.Clicks = 0;
            }
        }

        /// <summary>
        /// Reads the counters without clearing them; call ResetStats after reporting to start a
        /// fresh period.
        /// </summary>
        public List<AdCounter.GW> CollectStats()
        {
            List<AdCounter.GW> list = new List<AdCounter.GW>();
            foreach (KeyValuePair<int, AdManager.AdContent> current in this.contents)
            {
                Client.Logger.Debug(LogCat.DIGA, string.Concat(new object[]
				{
					"Getting stats for location id ", 
					current.Key, 
					": ", 
					current.Value.Impressions, 
					"/", 
					current.Value.Clicks
				}));
                list.Add(current.Value.ToStats());
            }
            return list;
        }

        /// <summary>
        /// Meant to be polled repeatedly, with each call handling downloads that finished since the
        /// last one. Finished keys are gathered first and removed after the loop, because a
        /// Dictionary can't be modified while it is enumerated. Failed downloads are dropped too,
        /// and since their Texture stays null, a later StartDownloads queues them again.
        /// </summary>
        public void Update()
        {
            List<int> list = new List<int>();
            foreach (KeyValuePair<int, WWW> current in this.downloads)
            {
                if (current.Value.isDone)
                {
                    list.Add(current.Key);
                    if (current.Value.error == null)
                    {
                        Client.Logger.Debug(LogCat.DIGA, "download finished for " + this.contents[current.Key].ResourceUrl);
                        AdManager.AdContent content = this.contents[current.Key];
                        // A download without an error can still yield no usable texture; this is
                        // logged and the ad keeps a null Texture.
                        if (current.Value.texture == null)
                        {
                            Client.Logger.a(LogCat.DIGA, "could not create texture from downloaded ad image data");
                        }
                        else
                        {
                            content.Texture = current.Value.texture;
                            ControlNode.A(new AdTextureReadyMessage(content), true);
                            Client.Logger.Debug(LogCat.DIGA, "ad texture " + content.ResourceUrl + ", resourceId = " + content.ResourceId);
                        }
                    }
                    else
                    {
                        Client.Logger.a(LogCat.DIGA, "download failed for " + this.contents[current.Key].ResourceUrl + ", error = " + current.Value.error);
                    }
                }
            }
            foreach (int current2 in list)
            {
                Client.Logger.A(LogCat.DIGA, "removing locationId " + current2 + " from downloads");
                this.downloads.Remove(current2);
            }
        }

        /// <summary>
        /// The "http" prefix check also covers "https" URLs. A remote ad is skipped if a download
        /// is already pending or its texture is loaded. Any other URL is loaded synchronously as an
        /// asset and announced at once.
        /// </summary>
        public void StartDownloads()
        {
            Client.Logger.A(LogCat.DIGA, "starting download for " + this.contents.Count + " ad textures");
            foreach (KeyValuePair<int, AdManager.AdContent> current in this.contents)
            {
                if (current.Value.ResourceUrl.StartsWith("http") || current.Value.ResourceUrl.StartsWith("https"))
                {
                    if (!this.downloads.ContainsKey(current.Value.LocationId) && current.Value.Texture == null)
                    {
                        Client.Logger.A(LogCat.DIGA, "starting download of " + current.Value.ResourceUrl);
                        WWW download = new WWW(current.Value.ResourceUrl);
                        this.downloads.Add(current.Value.LocationId, download);
                    }
                    else
                    {
                        Client.Logger.A(LogCat.DIGA, "download for " + current.Value.ResourceUrl + " already sceduled");
                    }
                }
                else
                {
                    Texture2D texture2D;
                    // RuntimeFlags.PathUtility.a() chooses between the asset bundle manager and a
                    // path under "Assets/".
                    if (RuntimeFlags.PathUtility.a())
                    {
                        Client.Logger.Debug(LogCat.DIGA, "loading through assetbundlemanager");
                        texture2D = (AssetBundleManager.LoadAssetWithDependencies(null, current.Value.ResourceUrl, true) as Texture2D);
                    }
                    else
                    {
                        Client.Logger.Debug(LogCat.DIGA, "loading platformspecific");
                        texture2D = (RuntimeFlags.PathUtility.A("Assets/" + current.Value.ResourceUrl) as Texture2D);
                    }
                    if (texture2D != null)
                    {
                        current.Value.Texture = texture2D;
                        Client.Logger.Debug(LogCat.DIGA, "loaded offline texture " + current.Value.ResourceUrl + " resourceId = " + current.Value.ResourceId);
                        ControlNode.A(new AdTextureReadyMessage(current.Value), true);
                    }
                    else
                    {
                        Client.Logger.a(LogCat.DIGA, "could not load texture " + current.Value.ResourceUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the red, green and blue bytes of each pixel into one buffer, dropping alpha, and
        /// hashes it with RuntimeFlags.ByteHasher.a. The first four hash bytes form the int in
        /// little-endian order: bytes 01 02 03 04 give 0x04030201.
        /// </summary>
        private int ComputeTextureHash(Texture2D texture)
        {
            Color32[] pixels = texture.GetPixels32(0);
            byte[] array = new byte[pixels.Length * 3];
            for (int i = 0; i < pixels.Length; i++)
            {
                array[i * 3] = pixels[i].r;
                array[i * 3 + 1] = pixels[i].g;
                array[i * 3 + 2] = pixels[i].b;
            }
            byte[] array2;
            RuntimeFlags.ByteHasher.a(out array2, array, array.Length);
            uint num = (uint)(array2[0] & 255 | (array2[1] & 255) << 8 | (array2[2] & 255) << 16 | (array2[3] & 255) << 24);
            return (int)num;
        }

        /// <summary>
        /// Every call discards the previous contents, even when the text is empty and nothing gets
        /// loaded. An entry is kept only if its edition attribute is absent, empty or equal to the
        /// current edition id, and if resourceurl, locationid and resourceid are all present with
        /// both ids parsing as int. clickurl is optional and defaults to empty. Dictionary.Add
        /// throws on a second entry with the same locationid.
        /// </summary>
        public void LoadConfig(string config)
        {
            this.contents = new Dictionary<int, AdManager.AdContent>();
            GameArgumentsBase gameArgumentsBase = State.ar<GameArgumentsBase>();
            if (config.Length == 0)
            {
                Client.Logger.LogWarning(LogCat.DIGA, "adcontents string is empty, no configuration loaded");
                return;
            }
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external DTDs or entities referenced by
            // the document.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(config);
            XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("AdContent");
            foreach (XmlNode xmlNode in elementsByTagName)
            {
                XmlAttributeCollection attributes = xmlNode.Attributes;
                if (attributes == null)
                {
                    Client.Logger.a("AdContent attributes are null");
                }
                else
                {
                    XmlAttribute xmlAttribute = attributes[EditionAttribute];
                    XmlAttribute xmlAttribute2 = attributes[LocationIdAttribute];
                    XmlAttribute xmlAttribute3 = attributes[ResourceUrlAttribute];
                    XmlAttribute xmlAttribute4 = attributes[ClickUrlAttribute];
                    XmlAttribute xmlAttribute5 = attributes[ResourceIdAttribute];
                    AdManager.AdContent content = new AdManager.AdContent();
                    if (xmlAttribute != null && !xmlAttribute.InnerText.Equals(gameArgumentsBase.Edition.Id) && xmlAttribute.InnerText.Length > 0)
                    {
                        Client.Logger.Debug(LogCat.DIGA, "ignoring adcontent for edition " + xmlAttribute.InnerText);
                    }
                    else
                    {
                        if (xmlAttribute3 == null || xmlAttribute3.InnerText.Length == 0)
                        {
                            Client.Logger.a(LogCat.DIGA, "could not parse adcontent, URL is missing");
                        }
                        else
                        {
                            content.ResourceUrl = xmlAttribute3.InnerText;
                            int num;
                            if (xmlAttribute2 == null || !int.TryParse(xmlAttribute2.InnerText, out num))
                            {
                                Client.Logger.a(LogCat.DIGA, "could not parse adcontent, locationId is missing for " + content.ResourceUrl);
                            }
                            else
                            {
                                int num2 = 0;
                                if (xmlAttribute5 == null || !int.TryParse(xmlAttribute5.InnerText, out num2))
                                {
                                    Client.Logger.a(LogCat.DIGA, "could not parse adcontent, resourceId is missing for " + content.ResourceUrl);
                                }
                                else
                                {
                                    content.LocationId = num;
                                    content.ResourceUrl = xmlAttribute3.InnerText;
                                    content.ResourceId = num2;
                                    content.ClickUrl = xmlAttribute4 != null ? xmlAttribute4.InnerText : string.Empty;
                                    content.Impressions = 0;
                                    content.Clicks = 0;
                                    Client.Logger.Debug(LogCat.DIGA, string.Concat(new object[]
									{
										"created AdContent Item location=",
										content.LocationId,
										", resourceUrl=",
										content.ResourceUrl,
										", resourceId=",
										content.ResourceId,
										", clickUrl=",
										content.ClickUrl
									}));
                                    this.contents.Add(content.LocationId, content);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
