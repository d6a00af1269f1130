/*
 * Holds one stored duel replay, serialized both as XML attributes and as protobuf fields, and
 * decides from its two scores whether player 1 won under the rules of the replay's game mode.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

namespace Caching
{
	[ProtoContract]
	public class DuelReplay
	{
		[XmlAttribute(), ProtoMember(1)]
		public int ReplayId;
	
		#region duel
		[XmlAttribute(), ProtoMember(3)]
		public string OpponentNick;
		
		[ProtoMember(2)]
		public Data.Models.DuelPairData Scores;
		
		[XmlAttribute(), ProtoMember(4)]
		public int Rounds;
		
		[XmlAttribute(), ProtoMember(5)]
		public int Index;
		
		[XmlAttribute(), ProtoMember(6)]
		public int GameMode;
		
		/// <summary>
		/// Player 1 wins when they scored and player 2 has zero. Otherwise the scores are compared:
		/// lower wins for Custom result modes, higher wins for all others. For example, Custom with
		/// 30 against 45 is a win. Missing score data is logged and counts as a loss.
		/// </summary>
		public bool HasPlayer1Won()
		{
			if (this.Scores != null && this.Scores.Player1 != null && this.Scores.Player2 != null)
			{
				int player1Score = this.Scores.Player1.Score.Value;
				int player2Score = this.Scores.Player2.Score.Value;
				
				var track = Controls.MiniMode.Create((Magic.Game.Common.User.GameMode)this.GameMode, String.Empty, null);
				
				if (track.GetResultKind() == Controls.MiniMode.ResultKind.Custom)
				{
					return (player1Score>0&&player2Score==0) || player1Score<player2Score;
				}
				
				return (player1Score>0&&player2Score==0) || player1Score>player2Score;
			}
			else
			{
				Client.Logger.LogError(LogCat.GAMEPLAY, "XmlGameOfflineProfile: DuelReplay.HasPlayer1Won data is null", null);
			}
			
			return false;
		}
		#endregion
	}
}
