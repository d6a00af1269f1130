/*
 * Adds a game type string and a track type to a track setting. GameTypes parses the string once
 * into a cached list of enum values.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;

[XmlType("GameTrackSetting")]
[ProtoContract]
[XmlDynamicType]
public class XmlGameTrackSetting : XmlTrackSetting
{
	[ProtoMember(1)]
	[XmlAttribute()]
	public string GameType;

	[ProtoMember(2)]
	[XmlAttribute()]
	public TrackType Type;

	[XmlIgnore]
	private List<StateGameMenuModeSelection.GameType> gameTypes;

	[XmlIgnore]
	public List<StateGameMenuModeSelection.GameType> GameTypes
	{
		get
		{
			// The string is parsed on first read only, so later changes to GameType are not seen.
			// Empty pieces, as in 'A,,B', are skipped, and Enum.Parse throws for an unknown name.
			if (gameTypes == null)
			{
				gameTypes = new List<StateGameMenuModeSelection.GameType>();
				string[] typeNames = GameType.Split(',');

				if (typeNames != null && typeNames.Length > 0)
				{
					foreach (string typeName in typeNames)
					{
						if (!string.IsNullOrEmpty(typeName))
						{
							StateGameMenuModeSelection.GameType parsedType = (StateGameMenuModeSelection.GameType)Enum.Parse(typeof(StateGameMenuModeSelection.GameType), typeName);
							gameTypes.Add(parsedType);
						}
					}
				}
			}

			return gameTypes;
		}
	}
}
