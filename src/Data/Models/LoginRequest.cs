using i;

namespace Data.Models
{
	/// <summary>
	/// "updateplayer": the logged-in player's account data edited on the register screen (edit
	/// mode), one parameter per field as the register command sends them. No results.
	/// </summary>
	public class LoginRequest : INetworkRequest
	{
		public readonly RegisterRequest Request;

		public LoginRequest(State state, RegisterRequest request) : base(state, "updateplayer")
		{
			this.Request = request;
			RegisterCommand.AddAccount(this, request);
			this.AddParameter("language", request.Language);
			this.AddParameter("answerboxbits", request.AnswerBoxBits);
		}
	}
}
