namespace CustomAvatar
{
	/// <summary>
	/// The avatar's features. The ids from Dress up to Count are the ones a rider's
	/// AvatarCustomization holds (16); END marks "no feature" (e.g. an item that is no avatar part).
	/// </summary>
	public enum FeatureId
	{
		Dress,
		DressColor1,
		DressColor2,
		PlayerModel,
		Ski,
		Helmet,
		Gloves,
		StartingNumber,
		Boots,
		Bindings,
		Jersey,
		SkinTone,
		Flag,
		SkiDesign,
		SkiSticksBindings,
		Goggles,
		Count,
		Total = Count,
		END
	}
}
