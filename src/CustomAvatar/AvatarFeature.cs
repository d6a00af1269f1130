using System;
using System.Collections.Generic;

namespace CustomAvatar
{
	/// <summary>
	/// One part of the avatar (helmet, dress, starting number, ...): its variations as texture
	/// patches, the shop item id of each variation, the selected variation and whether it still
	/// has to be baked onto the model.
	/// </summary>
	[Serializable]
	[ObfuscatorSkipFields]
	public class AvatarFeature
	{
		public FeatureId Id;
		public List<TexturePatch> Patches;
		public List<string> EconomyId;

		/// <summary>
		/// When false, choosing another variation does not mark the feature dirty.
		/// </summary>
		public bool HasToBeDirty = true;

		private int selectedIndex;
		private int total;
		private bool isModel = true;
		// A new feature has never been baked.
		private bool dirty = true;

		public AvatarFeature()
		{
			if (Patches == null)
			{
				Patches = new List<TexturePatch>();
			}

			if (EconomyId == null)
			{
				EconomyId = new List<string>();
			}
		}

		public AvatarFeatureTextureSwitcher[] TextureSwitchers { get; set; }

		public ColorSwitcher[] ColorSwitchers { get; set; }

		/// <summary>
		/// The selected variation.
		/// </summary>
		public int A()
		{
			return selectedIndex;
		}

		public void A(int index)
		{
			SetSelectedFeatureIndex(index);
		}

		/// <summary>
		/// Marks the feature as changed (true) or as up to date (false).
		/// </summary>
		public void A(bool isDirty)
		{
			dirty = isDirty;
		}

		/// <summary>
		/// The number of variations: the count the texture switchers gave, else the variations of
		/// the first patch.
		/// </summary>
		public int B()
		{
			if (total > 0)
			{
				return total;
			}

			return Patches.Count > 0 ? Patches[0].Variations.Count : 0;
		}

		public void SetTotal(int count)
		{
			total = count;
		}

		public bool IsDirty()
		{
			return dirty;
		}

		/// <summary>
		/// False while a bake runs without a rider; such a bake leaves the dirty flag set.
		/// </summary>
		public void SetIsModel(bool value)
		{
			isModel = value;
		}

		/// <summary>
		/// The variation to bake; a bake onto the model takes the change, so the feature is clean
		/// afterwards.
		/// </summary>
		public int GetIndex()
		{
			if (isModel)
			{
				dirty = false;
			}

			return selectedIndex;
		}

		/// <summary>
		/// Selects a variation and swaps the textures of the bound texture switchers to it.
		/// </summary>
		public void SetSelectedFeatureIndex(int index)
		{
			if (index != selectedIndex && HasToBeDirty)
			{
				dirty = true;
			}

			selectedIndex = index;
			if (TextureSwitchers != null)
			{
				foreach (AvatarFeatureTextureSwitcher switcher in TextureSwitchers)
				{
					if (index >= 0 && index < switcher.Textures.Count)
					{
						switcher.SwapTexture(index);
					}
				}
			}
		}
	}
}
