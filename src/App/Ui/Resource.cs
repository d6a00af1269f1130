using System.IO;
using Client;
using ProtoBuf;

namespace App.Ui
{
    /// <summary>
    /// Protobuf contracts; member numbers define the wire format and must stay stable.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(Ghosts.AvatarCustomization))]
    public class TimeOffset
    {
        [ProtoMember(2)] public float Offset;
    }

    [ProtoContract]
    public class EntrantInfo
    {
        [ProtoMember(3)] public int Version = 1;
        [ProtoMember(2)] public string Label = string.Empty;
        [ProtoMember(1)] public string Name = string.Empty;
        public string awl { get { return Name; } }
        public string awL { get { return Label; } }
        public int awk { get { return Version; } }
        public string NameHash { get { return Name; } }
        public string ExtensionHash { get { return Label; } }
    }

    [ProtoContract]
    [ProtoInclude(100, typeof(Ghosts.RaceGameData))]
    public class RaceData
    {
        /// <summary>
        /// Written into SerializationVersion on every serialization; CreateFromString rejects
        /// anything below 1.
        /// </summary>
        public const int CurrentVersion = 1;

        [ProtoMember(1)] public int Credit;
        [ProtoMember(3)] public int OperatingSystem;
        [ProtoMember(9)] public int OverallTime;
        [ProtoMember(4)] public int PhysicsVersion;
        [ProtoMember(5)] public TimeOffset TimeInfo;
        [ProtoMember(6)] public EntrantInfo Entrant;
        [ProtoMember(7)] public int DataType2;
        private int _serializationVersion;

        public RaceData()
        {
        }

        public RaceData(DataType dataType, int credit, EntrantInfo entrant, TimeOffset timeInfo)
        {
            DataType2 = (int) dataType;
            Credit = credit;
            Entrant = entrant;
            TimeInfo = timeInfo;
        }

        /// <summary>
        /// Serialized as field 8 so readers can reject data with an unknown version.
        /// </summary>
        [ProtoMember(8)]
        public int SerializationVersion
        {
            get => _serializationVersion;

            protected set => _serializationVersion = value;
        }

        // protobuf-net calls the serialization callbacks of the contract's root type only; a race
        // type that packs or unpacks its own fields before or after overrides these.
        [ProtoBeforeSerialization]
        protected virtual void BeforeSerialization()
        {
        }

        [ProtoAfterDeserialization]
        protected virtual void AfterDeserialization()
        {
        }

        public override string ToString()
        {
            // does not include input since this string is transmitted over network
            string result = "RaceData:";
            result += " OperatingSystem=" + OperatingSystem;
            result += " Credit=" + Credit;
            result += " PhysicsVersion=" + PhysicsVersion;
            result += " DataType=" + DataType2;
            result += " OverallTime=" + OverallTime;

            return result;
        }

        // This can return null. Better ensure with a where clause that this is not the case. Meaning: Someone can say this is a nullable type and there is no compile time warning.
        protected static T CreateFromString<T>(string serializedRaceData) where T : class
        {
            // The class we are trying to deserialize into needs to be of type RaceData. 
            // Do not try to deserialize content into T if the type does not match. 
            // Later when the value is retrieved, the type must be checked again.
            if (!typeof(RaceData).IsAssignableFrom(typeof(T)) || string.IsNullOrEmpty(serializedRaceData))
            {
                return null;
            }

            RaceData raceData;

            try
            {
                byte[] bytes = System.Convert.FromBase64String(serializedRaceData);
                var memStream = new MemoryStream(bytes);
                // Bad base64 or a malformed protobuf stream throws here; the catch logs it and
                // returns null.
                raceData = (RaceData) Serializer.NonGeneric.Deserialize(typeof(T), memStream);
            }
            catch (System.Exception e)
            {
                Logger.LogWarning(e.Message);
                return null;
            }

            var ll_RaceData = raceData as T;
            if (ll_RaceData == null)
            {
                Logger.LogWarning("CreateFromString failed.");
                return null;
            }

            // A missing field 8 deserializes as 0, so data written without a version is rejected
            // here.
            if (raceData.SerializationVersion < 1) // greater or equal to the CurrentVersion
            {
                Logger.LogWarning("CreateFromString wrong version: " + raceData.SerializationVersion);
                return null;
            }

            return ll_RaceData;
        }

        public static bool TryCreateFromString(string serializedRaceData, out RaceData raceData)
        {
            raceData = CreateFromString<RaceData>(serializedRaceData);
            return raceData != null;
        }

        public virtual string CreateSerializedString()
        {
            // The version is stamped before writing so every string produced carries it.
            SerializationVersion = CurrentVersion;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Serializer.Serialize(stream, this);
                    return System.Convert.ToBase64String(stream.ToArray());
                }
            }

            catch (System.Exception ex)
            {
                Logger.LogException("RaceData.CreateSerializedString failed:", ex);
                if (ex.InnerException != null)
                {
                    Logger.a("InnerException:\n" + ex.InnerException.Message);
                }
            }

            // On failure an empty string is returned, which CreateFromString turns into null.
            return string.Empty;
        }

        /// <summary>
        /// Values from DATATYPE_TRAINING onward count up from 0 and are stored as an int in
        /// DataType2; reordering changes what stored data means.
        /// </summary>
        public enum DataType
        {
            DATATYPE_NONE = -1,
            DATATYPE_TRAINING,
            DATATYPE_QUALIFYING,
            DATATYPE_TOURNAMENT,
            DATATYPE_TOURNAMENT_CLOSED,
            DATATYPE_BROADCAST,
            DATATYPE_CASH,
            DATATYPE_DUEL,
            DATATYPE_QUANTITY
        }
    }
}
