using System.Collections.Generic;
using System.Linq;
using Api.Requests;
using i;
using Xunit;

namespace Game.Tests
{
	// How a command names its parameters and reads the server's answer (the wire itself is in the server tests).
	public class RequestTests
	{
		[Fact]
		public void CommandSendsItsParametersAndReadsResultsByPositionOrName()
		{
			var stats = new GetFriendDuelStatsRequest(null, "bob");
			Assert.Equal("getfriendduelstats", stats.GetCommandName());
			Assert.Equal(new KeyValuePair<string, string>("player2", "bob"), stats.GetParameters().Single());

			stats.SetResponse(INetworkRequest.ErrorCodes.ERROR_OK, null, new List<string> { "3", "5", "(1,standard,alice,49,0,,61000,1)", "(2,standard,bob,43,0,,62000,2)" }, null);
			Assert.False(stats.HasError());
			Assert.Equal(3, stats.Stats.Won);
			Assert.Equal(5, stats.Stats.Lost);
			Assert.Equal("bob", stats.Stats.Player2Profile.Nickname);

			// A named result takes the place of the one at that position.
			var invitations = new GetInvitationCountRequest(null);
			invitations.SetResponse(INetworkRequest.ErrorCodes.ERROR_OK, null, new List<string> { "1" }, new Dictionary<string, string> { { "0", "12" } });
			Assert.Equal(12, invitations.InvitationCount);
		}

		[Fact]
		public void AnErrorAnswerLeavesTheResultsUnread()
		{
			var invitations = new GetInvitationCountRequest(null);
			invitations.SetResponse(INetworkRequest.ErrorCodes.ERROR_UNKNOWN, "not logged in", new List<string> { "7" }, null);
			Assert.True(invitations.HasError());
			Assert.Equal("not logged in", invitations.GetErrorString());
			Assert.Equal(0, invitations.InvitationCount);
		}
	}
}
