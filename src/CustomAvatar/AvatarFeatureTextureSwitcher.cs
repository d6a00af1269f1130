namespace CustomAvatar
{
	/// <summary>
	/// A texture switcher that belongs to one avatar feature; AvatarCustomizer binds it to the
	/// feature with the same Id.
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class AvatarFeatureTextureSwitcher : TextureSwitcher
	{
		public FeatureId Id;
	}
}
