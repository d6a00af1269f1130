/*
 * Game-specific profile, serialized as GameProfile, that exposes two server-synced dictionaries:
 * game for progress and stats for statistics. Each is looked up in the base Progress collection on
 * first access, added there under the player's nickname if missing, and then cached. Each
 * dictionary receives the base merge policies for its id plus MAX for the keys registered in
 * GetPolicies.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using App.Experience;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;


[XmlDynamicType]
[XmlType("GameProfile")]
[ProtoBuf.ProtoContract(Name = "x")]
public class XmlGameProfile : XmlProfile
{
    /// <summary>
    /// Marked XmlIgnore so the cached references are not serialized; the dictionaries themselves
    /// come from Progress.
    /// </summary>
    [XmlIgnore]
    private XmlDictServerSync _game;
    [XmlIgnore]
    private XmlDictServerSync _stats;

    public XmlGameProfile()
    {
    }

    public override Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies(string id)
    {
        Dictionary<string, XmlDictServerSync.MergePolicy> dictionary = base.GetPolicies(id);
        switch (id)
        {
            case "game":
                // Dictionary.Add throws if the base policies already contain one of these keys.
                dictionary.Add(GameProgressStore.XpBidKey, XmlDictServerSync.MergePolicy.MAX);
                dictionary.Add(GameProgressStore.XpBidTimestampKey, XmlDictServerSync.MergePolicy.MAX);
                break;
            case "stats":
                dictionary.Add(StatsStore.TopSpeedKey, XmlDictServerSync.MergePolicy.MAX);
                dictionary.Add(StatsStore.MaxJumpKey, XmlDictServerSync.MergePolicy.MAX);
                break;
        }

        return dictionary;
    }

    [XmlIgnore]
    public XmlDictServerSync GameProgress
    {
        get
        {
            // The lookup, any creation and SetPolicies happen only while the cache is empty, so
            // policies are applied once per cached dictionary.
            if (this._game == null)
            {
                XmlDictServerSync xmlDictServerSync = base.Progress.Get("game");
                if (xmlDictServerSync == null)
                {
                    xmlDictServerSync = base.Progress.Add("game", base.Player.Nickname, null);
                }

                this._game = xmlDictServerSync;
                this._game.SetPolicies(this.GetPolicies("game"));
            }

            return this._game;
        }
    }

    [XmlIgnore]
    public XmlDictServerSync Stats
    {
        get
        {
            if (this._stats == null)
            {
                XmlDictServerSync xmlDictServerSync = base.Progress.Get("stats");
                if (xmlDictServerSync == null)
                {
                    xmlDictServerSync = base.Progress.Add("stats", base.Player.Nickname, null);
                }

                this._stats = xmlDictServerSync;
                this._stats.SetPolicies(this.GetPolicies("stats"));
            }

            return this._stats;
        }
    }
}
