/*
 * Keeps string-keyed integer values in two parts: local changes not yet confirmed and a synced
 * base from the server. Every read merges the two per key, summing by default or taking MIN or MAX
 * when a policy is set for that key. Set, SetZero and Overwrite write only the local part.
 * OnSendSuccess folds local into synced, and SetFromServer replaces the synced part. For XML and
 * for protobuf, both parts are encoded by XmlDictionary, joined as "local;synced" and encrypted
 * again with a codec keyed by Nickname, so Nickname must be known before entries are parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Api.Requests;
using ProtoBuf;
using Object = UnityEngine.Object;

using Logger = Client.Logger;

[XmlType("DictServerSync")]
[ProtoContract, ProtoInclude(1001, typeof(InAppInventoryItems))]
public class XmlDictServerSync : IXmlSerializable
{
    [ProtoMember(2)]
    public string ProtoValue;

    [XmlIgnore]
    public XmlDictionary<int> EntriesLocal;

    [XmlIgnore]
    public XmlDictionary<int> EntriesSynced;

    [ProtoMember(3)]
    public string Nickname;

    /// <summary>
    /// Holds per-key merge rules. A key with no entry, or with NONE, merges by summing.
    /// </summary>
    private Dictionary<string, MergePolicy> keyMergePolicies = new Dictionary<string, MergePolicy>();


    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;

    #region helpers

    public class DictServerSyncUpdatedEvent
    {
        public string Id;
    }

    public enum MergePolicy
    {
        NONE,
        MIN,
        MAX
    }

    #endregion


    /// <summary>
    /// Leaves both entry dictionaries unassigned. Only ParseEntries, called from ReadXml or after
    /// protobuf deserialization, fills them.
    /// </summary>
    public XmlDictServerSync()
    {
    }



    public XmlDictServerSync(string id, string nickname, Dictionary<string, MergePolicy> policies)
    {
        Id = id;
        Nickname = nickname;

        EntriesLocal = new XmlDictionary<int>(Nickname);
        EntriesSynced = new XmlDictionary<int>(Nickname);

        // A null map keeps the empty default, so every key sums.
        if (policies != null)
        {
            keyMergePolicies = policies;
        }
    }



    public bool HasLocalChanges
    {
        get
        {
            bool hasChanges = (EntriesLocal.Dictionary.Count > 0);

            if (hasChanges)
            {
                Logger.Log(LogCat.MENU, Id + " has local changes");
            }

            return hasChanges;
        }
    }


    public void OnRenamed(string nick)
    {
        Nickname = nick;
        EntriesLocal.Nickname = nick;
        EntriesSynced.Nickname = nick;

        // The nicknames are changed first because GetMerged builds its result with
        // EntriesLocal.Nickname. All values then move into the local part, so the whole content
        // counts as unsent under the new name.
        EntriesLocal = GetMerged();
        EntriesSynced.Dictionary.Clear();
    }


    public bool IsEmpty
    {
        get { return ((EntriesSynced.Dictionary.Count == 0) && (EntriesLocal.Dictionary.Count == 0)); }
    }


    // Key extraction for easier iteration
    [XmlIgnore]
    public List<string> Keys
    {
        // Returns a new list of the merged keys, so later changes do not show up in it.
        get { return GetMerged().Dictionary.Keys.ToList<string>(); }
    }



    #region protobuff callbacks

    [OnDeserialized]
    private void DeserializeCustom()
    {
        // protobuf-net runs this after members such as Nickname have been read, so decryption uses
        // the stored nickname.
        ParseEntries(ProtoValue);
    }

    [OnSerialized]
    private void SerializeCustomAfter()
    {
    }

    [OnSerializing]
    private void SerializeCustomBefore()
    {
        // Rebuilds ProtoValue from the current entries just before protobuf writes it.
        ProtoValue = ToStringInternal();
    }

    #endregion protobuff callbacks


    #region IXmlSerializable methods

    public XmlSchema GetSchema()
    {
        return (null);
    }


    public void ReadXml(XmlReader reader)
    {
        // Nickname is read before ParseEntries because it is the decryption key.
        Nickname = reader.GetAttribute("nickname");
        Id = reader.GetAttribute("id");

        string str = reader.GetAttribute("entries");

        ParseEntries(str);

        // Moves the reader past this element, because all of its data is in attributes.
        reader.Read();
    }


    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("id", Id);
        writer.WriteAttributeString("entries", ToStringInternal());
        writer.WriteAttributeString("nickname", Nickname);
    }

    #endregion IXmlSerializable methods


    #region helpers

    protected bool ParseEntries(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return false;
        }

        NicknameCodec hasher = new NicknameCodec(Nickname, true);
        // This decrypts only the outer layer. Each half is decrypted again by XmlDictionary with
        // the same nickname, because ToStringInternal joins two parts that are already encoded.
        string decrypted = hasher.AESDecrypt(s);
        string[] splitted = decrypted.Split(';');
        // Any part count other than two leaves both dictionaries unchanged but still returns true.
        // An empty half becomes an empty dictionary.
        if (splitted.Length == 2)
        {
            if (string.IsNullOrEmpty(splitted[0]))
            {
                EntriesLocal = new XmlDictionary<int>(Nickname);
            }
            else
            {
                EntriesLocal = XmlDictionary<int>.Deserialize(splitted[0], Nickname);
            }

            if (string.IsNullOrEmpty(splitted[1]))
            {
                EntriesSynced = new XmlDictionary<int>(Nickname);
            }
            else
            {
                EntriesSynced = XmlDictionary<int>.Deserialize(splitted[1], Nickname);
            }
        }

        return true;
    }


    private string ToStringInternal()
    {
        StringBuilder sb = new StringBuilder();

        sb.Append(EntriesLocal.ToString());
        sb.Append(";");
        sb.Append(EntriesSynced.ToString());

        NicknameCodec hasher = new NicknameCodec(Nickname, true);
        return hasher.AESEncrypt(sb.ToString());
    }


    public override string ToString()
    {
        return ToStringInternal();
    }



    public void SetPolicy(string key, MergePolicy policy)
    {
        keyMergePolicies[key] = policy;
    }


    public void Clear()
    {
        EntriesLocal.Dictionary.Clear();
        EntriesSynced.Dictionary.Clear();
    }


    public bool ContainsKey(string key)
    {
        if (EntriesSynced.Dictionary.ContainsKey(key))
        {
            return true;
        }
        return EntriesLocal.Dictionary.ContainsKey(key);
    }


    public void SetPolicies(Dictionary<string, MergePolicy> policies)
    {
        if (policies == null)
        {
            return;
        }

        keyMergePolicies = policies;
    }


    public int Get(string key)
    {
        int valueSynced, valueLocal;
        // A key missing from either part reads as 0. Under MIN, a key present only as synced 5
        // therefore returns 0, while the default sum gives 5 + 0 = 5.
        EntriesSynced.TryGetValue(key, out valueSynced);
        EntriesLocal.TryGetValue(key, out valueLocal);

        return MergeValues(key, valueSynced, valueLocal);
    }


    public List<string> GetKeysThatStartsWith(string key)
    {
        return GetKeysInternal(key);
    }


    public XmlDictionary<int> GetMerged()
    {
        // Synced values are copied in first, then local values are folded in per key. Under
        // summing, synced 10 with local -10 gives 0, and the key stays present.
        XmlDictionary<int> merged = new XmlDictionary<int>(EntriesLocal.Nickname);

        // Merge Synced key/values
        MergeDictionary(EntriesSynced, ref merged);

        // Merge Local key/values
        MergeDictionary(EntriesLocal, ref merged);

        return merged;
    }


    public void OnSendSuccess()
    {
        // Local changes become part of the synced base. Under summing, synced 4 plus local 3
        // becomes synced 7 with no local entry left.
        EntriesSynced = GetMerged();
        EntriesLocal.Dictionary.Clear();
    }


    public void Overwrite(string key, int value)
    {
        // Trace under summing with synced 7, local 2 and Overwrite 4: SetZero makes local -7, Set
        // merges 4 with -7 into -3, and Get returns 7 + -3 = 4.
        SetZero(key);
        Set(key, value);
    }

    public void Set(string key, int value)
    {
        int valueSynced;
        // Merges the new value only with the existing local value and never reads the synced part.
        // Under summing, Set therefore adds: local 3 followed by Set 2 gives local 5.
        EntriesLocal.TryGetValue(key, out valueSynced);

        int merged = MergeValues(key, value, valueSynced);

        EntriesLocal[key] = merged;
    }


    public void SetFromServer(XmlDictionary<int> serverDict)
    {
        if (serverDict == null)
        {
            return;
        }

        // Stores the given dictionary itself and keeps that dictionary's nickname. Local changes
        // stay and are merged on top in later reads.
        EntriesSynced = serverDict;
        ControlNode.__Bounce(new DictServerSyncUpdatedEvent { Id = Id });
    }

    public void SetFromServer(XmlDictServerSync serverSyncDict)
    {
        if (serverSyncDict == null)
        {
            return;
        }

        // The synced part is written and read with this dictionary's nickname.
        EntriesSynced = serverSyncDict.GetMerged();
        EntriesSynced.Nickname = Nickname;
        ControlNode.__Bounce(new DictServerSyncUpdatedEvent { Id = Id });
    }


    public void SetZero(string key)
    {
        // Writing the negated synced value makes the summed result 0 while the key stays present.
        // Without a synced value, the local entry is simply removed. Under MIN or MAX the result
        // is not 0; for example, MAX of 5 and -5 is 5.
        if (EntriesSynced.Dictionary.ContainsKey(key))
        {
            EntriesLocal[key] = -EntriesSynced[key];
        }
        else
        {
            EntriesLocal.Dictionary.Remove(key);
        }
    }


    public void SetZeroAllThatStartsWith(string key)
    {
        // A key present in both parts appears twice here, and calling SetZero again on it gives
        // the same result.
        List<string> keys = GetKeysInternal(key);
        foreach (string item in keys)
        {
            SetZero(item);
        }
    }


    #endregion helpers


    #region privates

    private int MergeValues(string key, int v1, int v2)
    {
        if (keyMergePolicies.ContainsKey(key))
        {
            MergePolicy policy = keyMergePolicies[key];
            switch (policy)
            {
                case MergePolicy.MAX:
                    return Math.Max(v1, v2);

                case MergePolicy.MIN:
                    return Math.Min(v1, v2);
            }
        }

        // NONE and keys without a policy fall through to the sum.
        return v1 + v2;
    }


    private void MergeDictionary(XmlDictionary<int> leftContainer, ref XmlDictionary<int> rightContainer)
    {
        foreach (string key in leftContainer.Dictionary.Keys)
        {
            int value;
            if (rightContainer.TryGetValue(key, out value))
            {
                // Passing the values as (left, right) does not change the result for sum, MIN or
                // MAX.
                int merged = MergeValues(key, leftContainer.Dictionary[key], value);
                rightContainer[key] = merged;
            }
            else
            {
                rightContainer.Dictionary.Add(key, leftContainer.Dictionary[key]);
            }
        }
    }


    private List<string> GetKeysInternal(string key)
    {
        // An empty prefix matches every key. Keys present in both parts are not de-duplicated.
        List<string> keysSynced = EntriesSynced.Dictionary.Keys.ToList<string>().FindAll(k => k.StartsWith(key));
        List<string> keysLocal = EntriesLocal.Dictionary.Keys.ToList<string>().FindAll(k => k.StartsWith(key));

        // Merging
        keysSynced.AddRange(keysLocal);

        return keysSynced;
    }

    #endregion privates
}
