/*
 * Gives each avatar instance its own painted copies of shared textures. TexturePairKeys,
 * TexturePairValues, TextureBakeries and skipbake are parallel lists, and position i in each
 * refers to the same texture. ApplyAppearance runs in this order: it copies the rider's choices
 * into the features, calls BakeTextures once to clone each key texture into a static cache and
 * point child materials at the clones, then pastes every feature patch onto the clones through one
 * TexturePainter per position. LateUpdate ticks the shared cache, and OnDestroy releases this
 * instance's cache entries.
 */
using System.Collections.Generic;
using System.Linq;
using Ghosts;
using Physics;
using UnityEngine;

namespace CustomAvatar
{
    [System.Serializable]
    [ObfuscatorSkipMonoBehaviour]
    public class AvatarCustomizer : MonoBehaviour
    {
        /// <summary>
        /// Brightness bounds that other code reads. Nothing in this class uses them.
        /// </summary>
        public const float BRIGHTNESS_MIN = 0.098f;
        public const float BRIGHTNESS_MAX = 0.745f;
        public List<AvatarFeature> AvatarFeatures;
        public List<Shader> PossibleShaders;
        public List<string> PossibleTextureIds;
        public List<Texture2D> TexturePairKeys;
        public List<Texture2D> TexturePairValues;
        public List<TexturePainter> TextureBakeries;
        /// <summary>
        /// Passed to every feature in ApplyAppearance. Refresh sets it to false only while its own
        /// ApplyAppearance(null) runs.
        /// </summary>
        private bool isModel = true;
        /// <summary>
        /// One flag per key index, set when the copy came from the cache already built.
        /// ApplyAppearance skips painting those textures once, then clears every flag.
        /// </summary>
        private bool[] skipbake;
        private bool clonedMaterialsAndTextures;
        private List<TextureEntry> bakedTextureReference = new List<TextureEntry>();
        /// <summary>
        /// Static, so every customizer shares it. Entries are looked up by the string key built in
        /// BakeTextures and count their users.
        /// </summary>
        private static Caching.TextureCache textureCache = new Caching.TextureCache();

        /// <summary>
        /// Ensures every list exists, so code that runs before Unity deserializes the fields never
        /// meets a null list.
        /// </summary>
        public AvatarCustomizer()
        {
            if (AvatarFeatures == null)
            {
                AvatarFeatures = new List<AvatarFeature>();
            }

            if (TexturePairKeys == null)
            {
                TexturePairKeys = new List<Texture2D>();
            }

            if (TexturePairValues == null)
            {
                TexturePairValues = new List<Texture2D>();
            }

            if (TextureBakeries == null)
            {
                TextureBakeries = new List<TexturePainter>();
            }

            if (PossibleShaders == null)
            {
                PossibleShaders = new List<Shader>();
            }

            if (PossibleTextureIds == null)
            {
                PossibleTextureIds = new List<string>();
            }
        }

        /// <summary>
        /// Checks AvatarFeatures again here, because deserialization runs after the constructor and
        /// may leave the field null.
        /// </summary>
        private void Awake()
        {
            if (AvatarFeatures == null)
            {
                AvatarFeatures = new List<AvatarFeature>();
            }

            var startingNumberFeature = GetFeature(FeatureId.StartingNumber);
            if (startingNumberFeature != null)
                startingNumberFeature.HasToBeDirty = false;
        }

        /// <summary>
        /// Runs once per instance. Later calls return at once, even with a different rider, so the
        /// cache keys built from the first rider stay in use.
        /// </summary>
        public void BakeTextures(AvatarCustomization aRider)
        {
            if (clonedMaterialsAndTextures) return;
            clonedMaterialsAndTextures = true;
            textureCache.Pin(this);
            var materialList = new List<Material>();
            var textureIds = new List<string>();
            var pairIndices = new List<int>();
            // Scans child MaterialSwitchers, inactive ones included. PossibleTextureIds[i] names
            // the texture property for shader PossibleShaders[i], so that list must be at least as
            // long. Shaders are matched by name, not by reference.
            foreach (var materialSwitcher in gameObject.GetComponentsInChildren<MaterialSwitcher>(true))
                foreach (var mat1 in materialSwitcher.Materials)
                    for (var shaderIndex = 0; shaderIndex < PossibleShaders.Count; shaderIndex++)
                    {
                        var possibleShader = PossibleShaders[shaderIndex];
                        var possibleTextureId = PossibleTextureIds[shaderIndex];
                        if (mat1 != null && mat1.shader.name == possibleShader.name)
                        {
                            var texture = mat1.GetTexture(possibleTextureId);
                            if (texture && texture is Texture2D)
                            {
                                var key = (Texture2D) texture;
                                var pairIndex = TexturePairKeys.IndexOf(key);
                                // A material may already show either the original key texture or a
                                // copy in the values list. Both record the same pair index, and
                                // each material is recorded only for its first match.
                                if (pairIndex >= 0)
                                {
                                    if (materialList.IndexOf(mat1) < 0)
                                    {
                                        materialList.Add(mat1);
                                        textureIds.Add(possibleTextureId);
                                        pairIndices.Add(pairIndex);
                                    }
                                }
                                else
                                {
                                    pairIndex = TexturePairValues.IndexOf(key);
                                    if (pairIndex >= 0 && materialList.IndexOf(mat1) < 0)
                                    {
                                        materialList.Add(mat1);
                                        textureIds.Add(possibleTextureId);
                                        pairIndices.Add(pairIndex);
                                    }
                                }
                            }
                        }
                    }

            // The values list is rebuilt in key order below, so the pair indices gathered above
            // also index the new list.
            TexturePairValues.Clear();
            skipbake = new bool[TexturePairKeys.Count];
            // The cache key is the rider's string form, the transform path and the texture name.
            // For example, rider "A", path "P" and texture "T" give "A-P-T", so avatars with the
            // same rider and path share one copy.
            var str = $"{aRider}-{Client.Logger.GetPath(gameObject.transform)}-";
            var keyIndex = 0;
            foreach (var tex in TexturePairKeys)
            {
                if (tex)
                {
                    var cacheKey = str + tex.name;
                    var entry = textureCache.Find(cacheKey);
                    // On a cache miss, the key is copied pixel by pixel into a new texture with
                    // mipmaps and registered. On a hit, the copy already holds paint, so this
                    // index is flagged to skip the next bake.
                    if (entry == null)
                    {
                        var copy = new Texture2D(tex.width, tex.height, tex.format, true)
                        {
                            filterMode = tex.filterMode,
                            wrapMode = tex.wrapMode
                        };
                        copy.SetPixels32(tex.GetPixels32());
                        copy.Apply();
                        entry = textureCache.GetOrCreate(cacheKey, copy);
                    }
                    else
                    {
                        skipbake[keyIndex] = true;
                    }

                    // Each entry records this instance as a user. OnDestroy removes it again.
                    entry.AddUser(this);
                    bakedTextureReference.Add(entry);
                    TexturePairValues.Add(entry.Texture);
                }
                else
                {
                    // A null key keeps a null value slot, so values stay aligned with keys.
                    TexturePairValues.Add(null);
                    continue;
                }

                keyIndex++;
            }

            // Redirects each recorded material's texture property to its copy, so painting the
            // copy changes only this avatar.
            for (var i = 0; i < materialList.Count; i++)
                materialList[i].SetTexture(textureIds[i], TexturePairValues[pairIndices[i]]);
        }

        public void ApplyAppearance(AvatarCustomization aRider)
        {
            // If no feature has changed, nothing is repainted.
            var anyFeatureDirty = AvatarFeatures.Any(IsFeatureDirty);

            if (!anyFeatureDirty)
                return;

            var numberGameObjects = gameObject.GetComponentsInChildren<SkierStartingNumber>(true);
            var startingNumberFeature = GetFeature(FeatureId.StartingNumber);
            // Refresh passes a null rider. In that case the features keep their current indices
            // and only the starting-number check runs.
            if (aRider != null)
            {
                ApplyAppearanceOntoFeature(aRider);
                if (startingNumberFeature != null && startingNumberFeature.IsDirty())
                {
                    foreach (var s in numberGameObjects)
                    {
                        s.Number = aRider.StartingNumber;
                    }
                }
            }
            else
            {
                Client.Logger.Assert(startingNumberFeature == null || !startingNumberFeature.IsDirty(),
                    "Dirty starting number and no appearance passed to the AvatarCustomizer!!!");
            }

            // BakeTextures must run before painting so that TexturePairValues holds the copies.
            BakeTextures(aRider);
            foreach (var s in numberGameObjects)
            {
                s.OnTextureStarted();
            }

            // Painters are created once, one per value slot, in key order. Later calls reuse them.
            if (TextureBakeries.Count == 0)
            {
                foreach (var texture2D in TexturePairValues)
                {
                    TextureBakeries.Add(new TexturePainter(texture2D));
                }
            }

            // Records which painters have been started during this call, so Start runs once per
            // texture, before its first paste.
            var flagArray = new bool[TextureBakeries.Count];
            foreach (var feature in AvatarFeatures)
            {
                feature.SetIsModel(isModel);
                var index = feature.GetIndex();
                foreach (var patch in feature.Patches)
                {
                    // Patches whose texture is not a key are ignored.
                    var key = TexturePairKeys.IndexOf(patch.AffectedTexture);
                    if (key < 0)
                        continue;
                    if (skipbake[key])
                    {
                        continue;
                    }

                    var source = TexturePairValues[key];
                    // The feature's current index picks which variation to paste, so
                    // SetSelectedFeatureIndex must run before this.
                    var variation = patch.Variations[index];
                    if (source == null || variation == null)
                    {
                        continue;
                    }

                    var bakery = TextureBakeries[key];
                    if (!flagArray[key])
                    {
                        var target = TexturePairKeys[key];
                        var flag1 = target == null;
                        var flag2 = source == null;
                        // Starts painting from the untouched key texture as the base, so earlier
                        // pastes don't pile up across calls.
                        bakery.Start(flag1 || flag2 ? null : target);
                        flagArray[key] = true;
                    }

                    bakery.Paste(variation, patch.Left, patch.Top, patch.BlendType);
                }
            }

            var bakeryIndex = 0;
            // Applies every painter, including ones not started in this call. Clears all skip
            // flags so the next call paints every texture.
            foreach (var bakery in TextureBakeries)
            {
                bakery.Apply(true);
                skipbake[bakeryIndex++] = false;
            }
        }

        /// <summary>
        /// Returns the first non-null feature with the given id, or null if there is none.
        /// </summary>
        public AvatarFeature GetFeature(FeatureId id)
        {
            return AvatarFeatures.FirstOrDefault(t => t != null && t.Id == id);
        }

        public bool TryGetFeature(FeatureId id, out AvatarFeature aAvatarFeature)
        {
            aAvatarFeature = GetFeature(id);
            return aAvatarFeature != null;
        }

        public void LateUpdate()
        {
            // The cache is static, so each live customizer ticks it once per frame with the
            // current time and 1.
            textureCache.Update(Client.Logger.GetTime(), 1f);
        }

        public void OnDestroy()
        {
            foreach (var entry in bakedTextureReference)
            {
                entry.RemoveUser(this);
            }

            textureCache.Unpin(this);
        }

        private void ApplyAppearanceOntoFeature(AvatarCustomization aRider)
        {
            // Walks every FeatureId from Dress up to, but not including, Count. The dress colours
            // and the starting number are not set here.
            for (var id = FeatureId.Dress; id < FeatureId.Count; ++id)
            {
                switch (id)
                {
                    case FeatureId.DressColor1:
                    case FeatureId.DressColor2:
                        break;
                    case FeatureId.StartingNumber:
                        break;
                    case FeatureId.SkinTone:
                        AvatarFeature aAvatarFeature1;
                        if (TryGetFeature(id, out aAvatarFeature1))
                        {
                            // Each skin tone has two entries, one per player model. For example,
                            // SkinTone 3 with PlayerModel 1 gives index 7.
                            aAvatarFeature1.SetSelectedFeatureIndex(aRider.SkinTone * 2 + aRider.PlayerModel);
                        }

                        break;
                    default:
                        AvatarFeature avatarFeature;
                        if (TryGetFeature(id, out avatarFeature))
                        {
                            avatarFeature.SetSelectedFeatureIndex((int)aRider.GetFeature(id));
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Gives each feature the texture and colour switchers on aObject that share its id. The
        /// feature's total is taken from the first texture switcher's texture count.
        /// </summary>
        public void BindSwitchers(GameObject aObject)
        {
            var switcherList = aObject.GetComponents<AvatarFeatureTextureSwitcher>();
            var avatarFeatureColorSwitchers = aObject.GetComponents<ColorSwitcher>();
            foreach (var avatarFeature in AvatarFeatures)
            {
                if (avatarFeature == null) continue;
                avatarFeature.TextureSwitchers =  switcherList.Where( avatarFeatureTextureSwitcher => avatarFeatureTextureSwitcher.Id == avatarFeature.Id).ToArray();
                avatarFeature.ColorSwitchers = avatarFeatureColorSwitchers.Where(colorSwitcher => colorSwitcher.Id == avatarFeature.Id).ToArray();
                if (avatarFeature.TextureSwitchers.Length > 0)
                    avatarFeature.SetTotal(avatarFeature.TextureSwitchers[0].Textures.Count);
            }
        }

        /// <summary>
        /// True if tex is a key, a value, or used by any patch of any feature.
        /// </summary>
        public bool ContainsTexture(Texture2D tex)
        {
            if (TexturePairKeys.IndexOf(tex) >= 0)
            {
                return true;
            }

            if (TexturePairValues.IndexOf(tex) >= 0)
            {
                return true;
            }

            foreach (var avatarFeature in AvatarFeatures)
                foreach (var patch in avatarFeature.Patches)
                    if (patch.AffectsTexture(tex))
                    {
                        return true;
                    }

            return false;
        }

        /// <summary>
        /// Removes the same position from both lists so they stay aligned. An absent key gives
        /// index -1, and RemoveAt(-1) throws ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveTexturePairByKey(Texture2D tex)
        {
            var index = TexturePairKeys.IndexOf(tex);
            Client.Logger.Assert(index >= 0, "AvatarCustomizer.RemoveTexturePairByKey: Key to be removed not found");
            TexturePairKeys.RemoveAt(index);
            TexturePairValues.RemoveAt(index);
        }

        /// <summary>
        /// Clears the slot to null instead of removing it, so the positions of later keys don't
        /// shift.
        /// </summary>
        public void RemoveTextureValue(Texture2D tex)
        {
            var index = TexturePairValues.IndexOf(tex);
            Client.Logger.Assert(index >= 0, "AvatarCustomizer.RemoveTextureValue: Value to be removed not found");
            TexturePairValues[index] = null;
        }

        /// <summary>
        /// The old copy no longer matches the new key, so its value slot is cleared.
        /// </summary>
        public void ReplaceTexturePairKey(Texture2D replacedTexture, Texture2D replacingTexture)
        {
            if (replacedTexture == replacingTexture)
            {
                return;
            }

            var index = TexturePairKeys.IndexOf(replacedTexture);
            Client.Logger.Assert(index >= 0, "AvatarCustomizer.ReplaceTexturePairKey: Key to be replaced not found");
            TexturePairKeys[index] = replacingTexture;
            TexturePairValues[index] = null;
        }

        /// <summary>
        /// Updates the value for an existing key, or adds a new pair at the end of both lists.
        /// </summary>
        public void SetTexturePair(Texture2D replacedTexture, Texture2D replacingTexture)
        {
            var index = TexturePairKeys.IndexOf(replacedTexture);
            if (index >= 0)
            {
                TexturePairValues[index] = replacingTexture;
            }
            else
            {
                TexturePairKeys.Add(replacedTexture);
                TexturePairValues.Add(replacingTexture);
            }
        }

        /// <summary>
        /// Texture2D.Resize gives each copy its key's size and format, with mipmaps. Resize leaves
        /// the pixel contents undefined until they are repainted.
        /// </summary>
        private void ResizeBaked()
        {
            for (var index = 0; index < TexturePairKeys.Count; index++)
            {
                var tex = TexturePairKeys[index];
                var t = TexturePairValues[index];
                if (tex != null && t != null)
                    t.Resize(tex.width, tex.height, tex.format, true);
            }
        }

        /// <summary>
        /// Resizes the copies, then repaints them with isModel false. Because the rider is null,
        /// the features keep their current selections.
        /// </summary>
        public void Refresh()
        {
            ResizeBaked();
            isModel = false;
            ApplyAppearance(null);
            isModel = true;
        }

        private static bool IsFeatureDirty(AvatarFeature featureDirty)
        {
            return featureDirty.IsDirty();
        }
    }
}
