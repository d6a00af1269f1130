/*
 * Holds one ski setup (speed, jump and trick points for a game mode, track and weather) and moves
 * it between the player profile, a protobuf byte form and a string form. The weather-aware
 * constructor reads a "speed-jump-trick" value from the profile under a key built from mode, track
 * and weather, and SaveToProfile writes back under the same key. Loaded values pass through
 * IsValidFor, and any that fail are replaced by ApplyDefaultPreset. EncodeSettings and
 * DecodeSettings form a pair that branches on the build target: iPhone and Android go through
 * encryption, and other targets pass the protobuf bytes as UTF-8 text.
 */
using System;
using System.IO;
using Magic.Game.Common.User;
using ProtoBuf;
using UnityEngine;

namespace Ghosts {
    /// <summary>
    /// The protobuf tags on the fields below fix the wire format, so changing a tag number stops
    /// earlier encoded settings from decoding into that field. Mode carries tag 6 although it is
    /// declared second, because the tag decides its place in the encoded form, not the declaration
    /// order.
    /// </summary>
    [ProtoContract]
    public class SkiSettings {
        /// <summary>
        /// These are the point values used by ApplyPreset. Each preset's speed, jump and trick add
        /// up to exactly 100, which is the largest total IsValidSettings accepts: BEGINNER is
        /// 70+15+15 and ALLROUND is 33+33+34.
        /// </summary>
        public const int AllRoundSpeed = 33;

        public const int AllRoundJump = 33;

        public const int AllRoundTrick = 34;

        public const int BeginnerSpeed = 70;

        public const int BeginnerJump = 15;

        public const int BeginnerTrick = 15;

        public const int ClassicJump = 50;

        public const int ClassicSpeed = 35;

        public const int ClassicJumpLimit = 50;

        public const int ExtremeJump = 15;

        public const int ExtremeSpeed = 25;

        public const int ExtremeJumpCap = 15;

        public const int ExtremeTrick = 60;

        public const int ExtremeSpeedAlt = 25;

        public const int MmExtremeIceJump = 75;

        public const int MmExtremeIceTrick = 0;

        // Placeholder: supply the real settings cipher key.
        private static readonly byte[] SettingsCipherKey = new byte[24];

        [ProtoMember(1)]
        public int Speed;

        [ProtoMember(6)]
        public GameMode Mode;

        [ProtoMember(2)]
        public int Jump;

        [ProtoMember(3)]
        public int Trick;

        [ProtoMember(4)]
        public string TrackName;

        [ProtoMember(5)]
        public Weather Conditions;

        public SkiSettings() {
        }

        /// <summary>
        /// lB and SkiType return Speed, lC and SkiModel return Jump, and lc and SkiLength return
        /// Trick. None of these properties has a ProtoMember attribute, so they are not part of the
        /// encoded form.
        /// </summary>
        public int lB { get { return Speed; } }
        public int lC { get { return Jump; } }
        public int lc { get { return Trick; } }
        public int SkiType { get { return Speed; } }
        public int SkiModel { get { return Jump; } }
        public int SkiLength { get { return Trick; } }

        /// <summary>
        /// Copies field by field; a null other throws NullReferenceException.
        /// </summary>
        public SkiSettings(SkiSettings other) {
            this.Mode = other.Mode;
            this.TrackName = other.TrackName;
            this.Conditions = other.Conditions;
            this.Speed = other.Speed;
            this.Jump = other.Jump;
            this.Trick = other.Trick;
        }

        /// <summary>
        /// Builds a setup from a preset without consulting the profile; DecodeSettings uses this
        /// constructor for its fallback.
        /// </summary>
        public SkiSettings(GameMode gameMode, string trackName, Weather weather, Preset setting) {
            this.Mode = gameMode;
            this.TrackName = trackName;
            this.Conditions = weather;
            this.ApplyPreset(setting);
        }

        public SkiSettings(GameMode gameMode, string trackName, Weather weather) {
            this.Mode = gameMode;
            this.TrackName = trackName;
            this.Conditions = weather;

            var settings = State.GetState<ProfileManager>().CurrentProfile.Settings;
            string value;
            // The enum and string parts are joined with no separator. SaveToProfile builds the
            // identical key, so the two must change together.
            string key = gameMode + trackName + weather;
            if (settings.TryGetValue(key, out value)) {
                var shapes = value.Split('-');
                // If the value does not split into exactly three parts, Speed, Jump and Trick stay
                // at 0, and 0-0-0 passes the check below.
                if (shapes.Length == 3) {
                    Speed = Client.Logger.ParseInt(shapes[0], -1, 10);
                    Jump = Client.Logger.ParseInt(shapes[1], -1, 10);
                    Trick = Client.Logger.ParseInt(shapes[2], -1, 10);
                }
                // Mode, track and weather were just set from these same arguments, so only the
                // point check can fail here. That happens with a negative value or a total above
                // 100: for example, 60-30-20 sums to 110 and is reset.
                if (!IsValidFor(Mode, TrackName, Conditions)) {
                    Client.Logger.Log(LogCat.PHYSICS, "ski settings not valid, resetting to default");
                    ApplyDefaultPreset();
                }
            } else {
                ApplyDefaultPreset();
            }
        }

        /// <summary>
        /// Of the five presets, only BEGINNER (speed 70) reaches this threshold of 50.
        /// </summary>
        public bool HasMinimumSpeed() {
            return Speed >= 50;
        }

        public bool MatchesSettings(SkiSettings other) {
            return Mode == other.Mode && TrackName == other.TrackName && Conditions == other.Conditions && Speed == other.Speed && Jump == other.Jump && Trick == other.Trick;
        }

        /// <summary>
        /// This " - " separated text is not the "-" format that the profile constructor parses.
        /// </summary>
        public override string ToString() {
            return Speed + " - " + Jump + " - " + Trick + " track = " + TrackName + " weather = " + Conditions + " gameMode = " + Mode;
        }

        /// <summary>
        /// Both checks run and log separately, so a call can log a track mismatch and bad point
        /// values together.
        /// </summary>
        public bool IsValidFor(GameMode gameMode, string track, Weather weather) {
            var isValid = gameMode == Mode && track == TrackName && weather == Conditions;
            var isValidSettings = IsValidSettings();
            if (!isValid) {
                Client.Logger.Log("SkiSettings IsValid(): track is not ok");
                Client.Logger.Log("skisettings track = " + TrackName + " weather = " + Conditions + " gameMode = " + Mode);
                Client.Logger.Log("compared to track = " + track + " weather = " + weather + " gameMode = " + gameMode);
            }
            if (!isValidSettings) {
                Client.Logger.Log("SkiSettings IsValid(): " + Speed + "-" + Jump + "-" + Trick + " is not a valid ski");
            }
            return isValidSettings && isValid;
        }

        /// <summary>
        /// MINIMODE_EXTREMEICE gets its own preset; every other mode falls back to BEGINNER.
        /// </summary>
        public void ApplyDefaultPreset() {
            if (Mode == GameMode.MINIMODE_EXTREMEICE)
                ApplyPreset(Preset.MM_EXTREMEICE);
            else
                ApplyPreset(Preset.BEGINNER);
        }

        /// <summary>
        /// Overwrites any earlier entry for the same mode, track and weather, then saves the whole
        /// profile.
        /// </summary>
        public void SaveToProfile() {
            var settings = State.GetState<ProfileManager>().CurrentProfile.Settings;
            string key = Mode + TrackName + Conditions;
            string value = Speed + "-" + Jump + "-" + Trick;
            settings[key] = value;
            State.GetState<ProfileManager>().Save();
        }

        /// <summary>
        /// A Preset value outside the five cases matches nothing and leaves the points unchanged.
        /// </summary>
        public void ApplyPreset(Preset setting) {
            switch (setting) {
            case Preset.ALLROUND:
                Speed = AllRoundSpeed;
                Jump = AllRoundJump;
                Trick = AllRoundTrick;
                break;

            case Preset.BEGINNER:
                Speed = BeginnerSpeed;
                Jump = BeginnerJump;
                Trick = BeginnerTrick;
                break;

            case Preset.CLASSIC:
                Speed = ClassicSpeed;
                Jump = ClassicJump;
                Trick = 15;
                break;

            case Preset.EXTREME:
                Speed = ExtremeSpeed;
                Jump = ExtremeJump;
                Trick = ExtremeTrick;
                break;

            case Preset.MM_EXTREMEICE:
                Speed = 25;
                Jump = MmExtremeIceJump;
                Trick = MmExtremeIceTrick;
                break;
            }
        }

        public int TotalScore() {
            return Speed + Jump + Trick;
        }

        /// <summary>
        /// Every value must be non-negative and the sum at most 100, so a zeroed setup (0+0+0)
        /// counts as valid.
        /// </summary>
        private bool IsValidSettings() {
            var isValid = (Speed >= 0) && (Jump >= 0) && (Trick >= 0);
            return isValid && TotalScore() <= 100;
        }

        /// <summary>
        /// A null input returns an empty string. If serialization throws, the error is logged and
        /// the empty string still goes through the platform branch below. Non-mobile targets return
        /// the protobuf bytes read as UTF-8 text, which DecodeSettings turns back into bytes with
        /// the same encoding.
        /// </summary>
        public static string EncodeSettings(SkiSettings skisettings) {
            var result = string.Empty;

            if (skisettings == null) {
                Client.Logger.Log("Ski settings is null to be encrypted");
                return string.Empty;
            }

            try {
                using (var memoryStream = new MemoryStream()) {
                    ProtoBuf.Meta.RuntimeTypeModel.Default.Serialize(memoryStream, skisettings);
                    result = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
                }
            } catch (System.Exception exception) {
                Client.Logger.LogException("skiSettings Serialization failed", exception);
            }

            if (Client.Logger.GetBuildTarget() == MagicBuildTarget.iPhone
                || Client.Logger.GetBuildTarget() == MagicBuildTarget.Android)
                return Client.Logger.Encrypt(result);

            Client.Logger.Log(LogCat.PHYSICS, "encrypting ski settings for desktop: " + result);
            return result;
        }

        /// <summary>
        /// Follows the same build-target branch as EncodeSettings. On iPhone and Android, the input
        /// is Base64-decoded and then decrypted; Convert.FromBase64String throws FormatException on
        /// malformed input, and that is not caught here. An empty mobile input, or any decode that
        /// yields null, returns a BEGINNER setup for GameMode.DEFAULT with an empty track name and
        /// Weather.SUN.
        /// </summary>
        public static SkiSettings DecodeSettings(string base64String) {
            var skiSettings = default(SkiSettings);
            if (Client.Logger.GetBuildTarget() == MagicBuildTarget.iPhone || Client.Logger.GetBuildTarget() == MagicBuildTarget.Android) {
                if (!string.IsNullOrEmpty(base64String)) {
                    var bytes = System.Convert.FromBase64String(base64String);
                    var cipher = new Client.ByteCipher(SettingsCipherKey);
                    var decryptedBytes = cipher.Decrypt(bytes, 0);
                    skiSettings = CreateObjectFromPBuffer<SkiSettings>(decryptedBytes);
                }
            } else {
                var bytes = System.Text.Encoding.UTF8.GetBytes(base64String);
                skiSettings = CreateObjectFromPBuffer<SkiSettings>(bytes);
            }
            if (skiSettings == null) {
                Client.Logger.Log("Decrypting Ski-Settings failed in RaceGameData.");
                return new SkiSettings(GameMode.DEFAULT, string.Empty, Weather.SUN, Preset.BEGINNER);
            }
            return skiSettings;
        }

        /// <summary>
        /// Null data returns null. The result is cast to SkiSettings inside the try, so both a
        /// deserialization error and any T other than SkiSettings are logged and yield null.
        /// </summary>
        private static T CreateObjectFromPBuffer<T>(byte[] data) where T : class {
            if (data == null) {
                return null;
            }
            SkiSettings settings;
            try {
                var memStream = new MemoryStream(data);
                settings = (SkiSettings)ProtoBuf.Meta.RuntimeTypeModel.Default.Deserialize(memStream, null, typeof(T));
            } catch (System.Exception exception) {
                Client.Logger.LogError(exception.Message);
                return null;
            }
            var obj1 = (object)settings as T;
            if ((object)obj1 == null) {
                Client.Logger.LogError("CreateFromString failed.SkiSettings");
                return null;
            }
            return obj1;
        }

        /// <summary>
        /// ApplyPreset assigns point values for each of these five presets.
        /// </summary>
        [ObfuscatorSkipType]
        public enum Preset
        {
            BEGINNER = 0,
            CLASSIC = 1,
            EXTREME = 2,
            ALLROUND = 3,
            MM_EXTREMEICE = 4
        }
    }
}
