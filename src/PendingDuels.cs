/*
 * Keeps pending duels per opponent nick, persisted as DuelSelection, a list of Base64 strings, and
 * rebuilt into a dictionary when needed. Each string encodes UTF-8 text of the form
 * 'nick&entry;entry', where each entry comes from DuelEntry.Serialize and is read back by
 * DuelEntry.TryParse. GetPendingDuels loads the dictionary from DuelSelection when it is empty.
 * AddDuel and RemoveDuel change the dictionary, re-encode the whole list and save the offline
 * profile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using System.Security.Cryptography;
using System.Linq;
using ProtoBuf;
using Convert = System.Convert;

[XmlType("PendingDuels")]
[ProtoContract]
[ObfuscatorSkipXmlType]
public class PendingDuels
{
	[ProtoMember(1)]
	[XmlArray()]
	public List<string> DuelSelection = new List<string>();

	[XmlIgnore]
	private Dictionary<string, List<Data.Models.DuelEntry>> pendingDuels = new Dictionary<string, List<Data.Models.DuelEntry>>();
	
	public Dictionary<string, List<Data.Models.DuelEntry>> GetPendingDuels()
	{
		// An empty dictionary also triggers a reload, so with no pending duels this reparses
		// DuelSelection on every call.
		if (pendingDuels == null || pendingDuels.Count <= 0)
		{
			LoadPendingDuels();
		}
		
		return pendingDuels;
	}

	public void AddDuel(string nick, List<Data.Models.DuelEntry> duels)
	{
		// A nick already present is left unchanged, and the new list is not merged into it.
		if (!pendingDuels.ContainsKey(nick))
		{
			pendingDuels.Add(nick, duels);
			UpdatePendingDuels();
		}
	}
	
	public void RemoveDuel(string nick)
	{
		if (pendingDuels.ContainsKey(nick))
		{
			pendingDuels.Remove(nick);
			UpdatePendingDuels();
		}
	}

	public PendingDuels()
	{
	}

	void LoadPendingDuels()
	{
		if (DuelSelection != null && DuelSelection.Count > 0)
		{

			pendingDuels = new Dictionary<string, List<Data.Models.DuelEntry>>();
			
			// Iterates a copy, so corrupt entries can be removed from DuelSelection inside the
			// loop.
			foreach (string hash in DuelSelection.ToList())
			{
				string serializedDuel = Encoding.UTF8.GetString(Convert.FromBase64String(hash));
				string[] duelDatasets = serializedDuel.Split('&');
				List<Data.Models.DuelEntry> tmpSelection = new List<Data.Models.DuelEntry>();
			
				// A set without '&', or with nothing after it, is dropped from the saved list.
				// Entries that fail TryParse are skipped one by one.
				if (duelDatasets.Length > 1 && !string.IsNullOrEmpty(duelDatasets[1]))
				{
					string[] duelStrings = duelDatasets[1].Split(';');
				
					foreach (string duelString in duelStrings)
					{
						if (string.IsNullOrEmpty(duelString))
						{
							continue;
						}
						
						Data.Models.DuelEntry tmpObj = new Data.Models.DuelEntry();
					
						if (tmpObj.TryParse(duelString))
						{
							tmpSelection.Add(tmpObj);
						}
					}
				}
				else
				{
					Client.Logger.LogError("duel string is corrupt. Removing", null);
					DuelSelection.Remove(hash);
					continue;
				}
			
				pendingDuels.Add(duelDatasets[0], tmpSelection);
			}
		}
	}


	void UpdatePendingDuels()
	{
		DuelSelection = new List<string>();

		for (int i=0; i<pendingDuels.Count; i++)
		{
			StringBuilder tmp = new StringBuilder();
			string nick = pendingDuels.Keys.ToList()[i];
			
			tmp.Append(nick+"&");
			
			foreach (Data.Models.DuelEntry duel in pendingDuels[nick])
			{
				tmp.Append(duel.Serialize()+";");
			}
			
			// Drops the ';' after the last entry, so 'ann&x;y;' becomes 'ann&x;y'.
			tmp.Remove(tmp.Length - 1, 1); // kill last ; fuckit
			
			string dataSet = Convert.ToBase64String(Encoding.UTF8.GetBytes(tmp.ToString()));
			
			DuelSelection.Add(dataSet);
		}
		
		State.Get<OfflineProfileManager>().SaveToFile();
	}
}
