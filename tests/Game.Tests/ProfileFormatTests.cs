/*
 * Pins down the text and wire formats the profile data uses: property requests and responses, the
 * comma-separated key:value dictionary with its optional nickname seal, the appearance parsed from
 * that dictionary, and the merge of a user config with its default. Each test feeds literal
 * strings or objects and asserts what is kept, dropped or rejected. The private merge is reached
 * by reflection because the test calls it directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data.Models;
using Ghosts;
using i;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The formats the avatar, the saved game and the user config rest on: the profile properties on the wire, the profile dictionaries, the appearance
	// read from them, and the user config merged with the app's default.
	public class ProfileFormatTests
	{
		[Fact]
		public void PropertiesGoOutByNameAndComeBackOnlyUnderKnownNames()
		{
			var sync = new PropertySyncRequest(Property.APPEARANCE, "PlayerModel:1");
			Assert.Equal("setproperty", sync.GetCommandName());
			// The property travels by its enum name followed by its value.
			Assert.Equal(new[] { "APPEARANCE", "PlayerModel:1" }, sync.GetArguments());

			var read = new PropertiesCommand();
			read.SetResponse(INetworkRequest.ErrorCodes.ERROR_OK, null, new List<string>(),
				new Dictionary<string, string> { { "APPEARANCE", "PlayerModel:1" }, { "TRACKLIST", "3,5" }, { "NICKNAME", "x" } });
			// NICKNAME isn't one of the Property names, so only APPEARANCE and TRACKLIST are kept
			// from the three keys.
			Assert.Equal(2, read.Properties.Count);
			Assert.Equal("3,5", read.Properties[Property.TRACKLIST]);

			read.SetResponse(INetworkRequest.ErrorCodes.ERROR_UNKNOWN, "no session", new List<string>(), new Dictionary<string, string> { { "CONTROLS", "a:b" } });
			// A response with an error code leaves no properties, even though it carries a pair.
			Assert.Empty(read.Properties);
		}

		[Fact]
		public void DictionaryIsPlainPairsOrSealedWithTheNicknameAndRejectsABrokenText()
		{
			var plain = new XmlDictionary<int>();
			plain["a"] = 1;
			plain["b"] = 22;
			// Pairs are written in insertion order as key:value and joined by commas.
			Assert.Equal("a:1,b:22", plain.ToString());
			Assert.Equal(22, XmlDictionary<int>.Deserialize("a:1,b:22")["b"]);

			var sealedDict = new XmlDictionary<string>("alice");
			sealedDict["Dress"] = "2";
			string text = sealedDict.ToString();
			// Once sealed with a nickname the keys no longer appear in the text, and reading it
			// back needs the same nickname.
			Assert.DoesNotContain("Dress", text);
			Assert.Equal("2", XmlDictionary<string>.Deserialize(text, "alice")["Dress"]);
			Assert.ThrowsAny<System.Exception>(() => XmlDictionary<string>.Deserialize(text, "bob")["Dress"]);

			// A pair without a colon makes the whole text unreadable, so the result is null, and
			// an empty text gives null too.
			Assert.Null(XmlDictionary<string>.Deserialize("a:1,b"));
			Assert.Null(XmlDictionary<string>.Deserialize(string.Empty));
		}

		[Fact]
		public void AppearanceReadsHexColoursAndNumbersAndKeepsDefaultsForWhatIsMissingOrBroken()
		{
			XmlDictionary<string> settings = XmlDictionary<string>.Deserialize("DressColor1:FF8000,DressColor2:nothex,PlayerModel:1,StartingNumber:x7");
			var avatar = new AvatarCustomization(settings);
			// FF8000 is read as the bytes 255, 128 and 0 divided by 255, with alpha set to 1.
			Assert.Equal(new Color(1f, 128 / 255f, 0f, 1f), avatar.DressColor1);
			// An unreadable hex value leaves the colour at default, so all four channels are zero.
			Assert.Equal(default(Color), avatar.DressColor2);
			Assert.Equal(1, avatar.PlayerModel);
			// "x7" isn't a number, so StartingNumber stays 0, and Helmet, which is absent, stays 0
			// as well.
			Assert.Equal(0, avatar.StartingNumber);
			Assert.Equal(0, avatar.Helmet);
			// Helmet isn't a colour feature, so setting it from a Color throws FormatException.
			Assert.Throws<System.FormatException>(() => avatar.SetFeature(CustomAvatar.FeatureId.Helmet, new Color()));
		}

		[Fact]
		public void UserConfigTakesFromTheDefaultOnlyWhatItLacks()
		{
			// MergeData is private and static, so it is invoked by reflection with the local
			// config first and the default second.
			MethodInfo merge = typeof(GameConfigManager<XmlUserConfig>).GetMethod("MergeData", BindingFlags.NonPublic | BindingFlags.Static);
			var local = new XmlGameUserConfig { Language = "de", GhostMode = null, RateDialog = new XmlGameUserConfig.RatingDialog { AppStarts = 4 } };
			var fallback = new XmlGameUserConfig { Language = "en", GhostMode = "best", RateDialog = new XmlGameUserConfig.RatingDialog { AppStarts = 9 } };
			merge.Invoke(null, new object[] { local, fallback });
			Assert.Equal("de", local.Language);
			// Only the null GhostMode is filled in from the default, while the set Language is
			// kept.
			Assert.Equal("best", local.GhostMode);
			// The local RateDialog object is kept whole, so AppStarts stays 4 and not 9.
			Assert.Equal(4, local.RateDialog.AppStarts);

			// Only a config of the same type is merged.
			var other = new XmlUserConfig();
			merge.Invoke(null, new object[] { other, fallback });
			Assert.Null(other.Language);
		}
	}
}
