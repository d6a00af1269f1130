using System.IO;
using System.Linq;
using AchievementsAndAds;
using Game2;
using Ghosts;
using J;
using Magic.Game.Common.User;
using Xunit;

namespace Game.Tests
{
	// Jobs 54-66: the rules the race rests on (replays, ski settings, times, gates), through the game's own code.
	public class RacingTests
	{
		private static KeyEventStream Keys(params int[] frameKeyValue)
		{
			KeyEventStream keys = new KeyEventStream();
			for (int i = 0; i < frameKeyValue.Length; i += 3)
			{
				keys.AddKeyEvent(frameKeyValue[i], frameKeyValue[i + 1], frameKeyValue[i + 2]);
			}
			return keys;
		}

		[Fact]
		public void KeyEventStreamSlicesHalfOpenMergesInOrderAndTrimsWithTheEndMarker()
		{
			KeyEventStream keys = Keys(10, 0, 1000, 14, 4, -1000, 20, 4, 0, 30, 0, 0);
			Assert.Equal(new[] { 10, 4 }, keys.GetKeyEventList().Take(2).Select(e => e.FrameDelta));

			KeyEventStream slice = keys.Slice(14, 30);
			Assert.Equal(new[] { 14, 20 }, slice.GetKeyEventList().Select(e => e.Frame));
			Assert.Equal(14, slice.GetKeyEventList()[0].FrameDelta);

			KeyEventStream later = Keys(40, 1, 500);
			keys.Merge(ref later);
			Assert.Equal(new[] { 10, 14, 20, 30, 40 }, keys.GetKeyEventList().Select(e => e.Frame));

			int key, value;
			Assert.True(keys.ReadKeyEvent(10, out key, out value));
			Assert.Equal(1000, value);
			Assert.False(keys.ReadKeyEvent(12, out key, out value));

			// A rewind to frame 20 drops what follows and closes the stream with the 255 marker pair.
			keys.SeekFrame(20);
			Assert.Equal(new[] { 10, 14, 14, 14 }, keys.GetKeyEventList().Select(e => e.Frame));
			Assert.Equal(new[] { 255, 255 }, keys.GetKeyEventList().Skip(2).Select(e => e.Key));
		}

		[Fact]
		public void RaceDataRoundTripKeepsItsKeysAndSkiSettingsAndRejectsBadData()
		{
			SkiSettings ski = new SkiSettings(GameMode.DEFAULT, "Track1", Weather.SUN, SkiSettings.Preset.CLASSIC);
			RaceGameData race = new RaceGameData(App.Ui.RaceData.DataType.DATATYPE_QUALIFYING, 0, new App.Ui.EntrantInfo { Name = "racer" }, null, ski, GameMode.DEFAULT);
			race.Rounds.Add(new RoundData { KeyEvents = Keys(0, 0, 1000, 120, 4, -1000) });

			RaceGameData back;
			Assert.True(RaceGameData.TryLoad(race.CreateSerializedString(), out back));
			Assert.True(back.GetTrack().MatchesSettings(ski));
			Assert.Equal("racer", back.Player.Name);
			Assert.Equal(new[] { 0, 120 }, back.GetCurrentRound().KeyEvents.GetKeyEventList().Select(e => e.Frame));

			Assert.False(RaceGameData.TryLoad("not base64!", out back));
			Assert.False(RaceGameData.TryLoad(string.Empty, out back));
		}

		[Fact]
		public void SkiSetupIsThreePartsNotBelowZeroSummingToAtMostAHundredForItsRace()
		{
			SkiSettings ski = new SkiSettings(GameMode.DEFAULT, "Track1", Weather.SUN, SkiSettings.Preset.BEGINNER);
			Assert.True(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SUN));
			Assert.False(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SNOW));

			ski.Jump += 5;
			Assert.False(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SUN));
			ski.Speed = -5;
			ski.Jump = 60;
			Assert.False(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SUN));

			SkiSettings ice = new SkiSettings(GameMode.MINIMODE_EXTREMEICE, "Track1", Weather.SNOW, SkiSettings.Preset.BEGINNER);
			ice.ApplyDefaultPreset();
			Assert.Equal(new[] { 25, 75, 0 }, new[] { ice.Speed, ice.Jump, ice.Trick });
		}

		[Fact]
		public void LapTimesShowMinutesSignsAndTenths()
		{
			Assert.Equal("1:15.500", ModeGameRace.FormatLapTime(75500));
			Assert.Equal("0:05.000", ModeGameRace.FormatLapTime(5000));
			Assert.Equal("-1:15.500", ModeGameRace.FormatLapTimeSigned(-75500));
			Assert.Equal("+1.500", ModeGameRace.FormatLapTimeSigned(1500));
			Assert.Equal("+0.000", ModeGameRace.FormatLapTimeSigned(0));
			Assert.Equal("1:15.5", ModeGameRace.FormatLapTimeShort(75560));
		}
	}
}
