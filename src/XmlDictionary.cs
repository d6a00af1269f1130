/*
 * Stores a string-keyed map of string or int values as one text of "key:value" pairs separated by
 * commas. That text is encrypted with a codec keyed by Nickname unless the nickname is empty or
 * null. The same text is used for the XML "entries" attribute, for the protobuf ProtoValue member
 * (refreshed just before writing and parsed after reading) and for ToString. Parsing adds pairs to
 * the current map and rejects texts whose token count is odd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Api.Requests;
using ProtoBuf;

using UnityEngine;

using Object = UnityEngine.Object;
using Logger = Client.Logger;

[ProtoContract]
public class XmlDictionary<TValue> : IXmlSerializable
{
    [ProtoMember(3)]
    public string Nickname;

    [ProtoMember(2)]
    public BuildConfiguration.OptionalValue<bool> OnlineSaved;

    /// <summary>
    /// The Dictionary property returns this map itself, so callers edit it directly.
    /// </summary>
    protected Dictionary<string, TValue> values = new Dictionary<string, TValue>();



    public XmlDictionary()
    {
        // An empty nickname turns encryption off: entries are written and read as plain text.
        Nickname = string.Empty;
    }


    public XmlDictionary(string nickname)
    {
        Nickname = nickname;
    }


    [ProtoMember(1)] // String value for the whole dictionary including all key-value pairs
    public string ProtoValue;

    private static char[] delimiterList = new[] { ',', ':' };


    public Dictionary<string, TValue> Dictionary
    {
        get { return values; }
    }


    public TValue this[string key]
    {
        // Reading a missing key throws KeyNotFoundException. TryGetValue is the non-throwing read.
        get { return values[key]; }
        set { values[key] = value; }
    }


    public XmlSchema GetSchema()
    {
        return (null);
    }


    #region protobuff callbacks

    [OnDeserialized]
    private void DeserializeCustom()
    {
        ParseEntries(ProtoValue);
    }


    [OnSerialized]
    private void SerializeCustomAfter()
    {
    }


    [OnSerializing]
    private void SerializeCustomBefore()
    {
        ProtoValue = SerializeEntries();
    }

    #endregion


    #region IXmlSerializable methods

    public void ReadXml(XmlReader reader)
    {
        // Nickname is read before the entries because it is the decryption key.
        Nickname = reader.GetAttribute("nickname");

        String str = reader.GetAttribute("entries");
        ParseEntries(str);

        str = reader.GetAttribute("OnlineSaved");
        if (string.IsNullOrEmpty(str))
            OnlineSaved.Clear();
        else
            OnlineSaved.Set(str != false.ToString());

        reader.Read();
    }


    public void WriteXml(XmlWriter writer)
    {
        writer.WriteAttributeString("entries", SerializeEntries());
        writer.WriteAttributeString("nickname", Nickname);
        if (OnlineSaved.IsSet)
            writer.WriteAttributeString("OnlineSaved", OnlineSaved.Get().ToString());
    }

    #endregion IXmlSerializable methods


    public override string ToString()
    {
        return SerializeEntries();
    }


    public static XmlDictionary<TValue> Deserialize(string s, string nickname = null)
    {
        XmlDictionary<TValue> dict = new XmlDictionary<TValue>(nickname);
        // Returns null for empty input or an odd token count. A null nickname means the text is
        // not decrypted.
        if (!dict.ParseEntries(s))
        {
            return null;
        }

        return dict;
    }


    #region helper

    protected bool ParseEntries(string s)
    {
        if (string.IsNullOrEmpty(s))
            return false;

        string str = DecryptFromString(s);

        bool success = true;

        // Both ',' and ':' split the text, so "a:1,b:2" yields [a, 1, b, 2] with count 4. An odd
        // count rejects the whole text and adds nothing.
        string[] entries = str.Split(delimiterList);
        int count = entries.Length;

        if (count % 2 != 0)
        {
            Logger.LogError(this.GetType().Name + ": inconsistent attribute count, string = " + str);
            success = false;
        }
        else
        {
            // value pairs -> [key1, value1, key2, value2, ...]
            int index = 0;
            while (index < count)
            {
                string key = entries[index++];
                string value = entries[index++];
                object realValue = GetAdequateValueObject(value);
                // Parsed pairs are added to the existing entries without clearing them, and a
                // repeated key keeps its last value. int.Parse throws FormatException on
                // non-numeric text.
                values[key] = (TValue)realValue;
            }
        }

        return success;
    }


    protected virtual string SerializeEntries()
    {
        // Only values are checked, and a hit is only logged; the pair is still written.
        foreach (string key in values.Keys.Where(ContainsDelimiterChars))
        {
            Logger.Log(string.Format("{0}: key-value pair isn't allowed to contain delimiter elements ({1}:{2})",
                                     this.GetType().Name, key, values[key]));
        }

        // Builds "key:value," for each entry in dictionary order. For example, {a:1, b:2} gives
        // "a:1,b:2,", and the Trim removes the trailing comma. An empty map gives an empty string.
        string aggr = values.Keys.Aggregate(string.Empty, (agg, key) => ToStringKeyValuePairFromKey(agg, key));
        aggr = aggr.Trim(new char[] { ',' });

        return EncryptFromString(aggr);
    }


    public bool TryGetValue(string key, out TValue value)
    {
        return values.TryGetValue(key, out value);
    }
    #endregion helper



    #region helper

    private object GetAdequateValueObject(string value)
    {
        if (typeof(TValue) == typeof(string))
        {
            return value;
        }

        if (typeof(TValue) == typeof(int))
        {
            return int.Parse(value);
        }

        // For any other value type the result is null.
        Logger.Log("XmlDictionary supports only string and int values");
        return null;
    }


    private string DecryptFromString(string s)
    {
        if (string.IsNullOrEmpty(Nickname))
        {
            return s;
        }

        NicknameCodec hasher = new NicknameCodec(Nickname, true);
        return hasher.AESDecrypt(s);
    }


    private string EncryptFromString(string s)
    {
        if (string.IsNullOrEmpty(Nickname))
        {
            return s;
        }

        NicknameCodec hasher = new NicknameCodec(Nickname, true);
        return hasher.AESEncrypt(s);
    }


    private bool ContainsDelimiterChars(string key)
    {
        return values[key].ToString().Contains(delimiterList[0]) ||
               values[key].ToString().Contains(delimiterList[1]);
    }

    private string ToStringKeyValuePairFromKey(string agg, string key)
    {
        return agg + (string.Format("{0}{1}{2}", key, delimiterList[1], values[key]) + delimiterList[0]);
    }

    #endregion helper
}
