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
			this.AddParameter("nickname", request.Nickname);
			this.AddParameter("password", request.Password);
			this.AddParameter("email", request.Email);
			this.AddParameter("name", request.Name);
			this.AddParameter("surname", request.Surname);
			this.AddParameter("day", request.Day);
			this.AddParameter("month", request.Month);
			this.AddParameter("year", request.Year);
			this.AddParameter("location", request.Location);
			this.AddParameter("street", request.Street);
			this.AddParameter("streetnr", request.Streetnr);
			this.AddParameter("city", request.City);
			this.AddParameter("postcode", request.Postcode);
			this.AddParameter("gender", request.Gender);
			this.AddParameter("language", request.Language);
			this.AddParameter("answerboxbits", request.AnswerBoxBits);
		}
	}
}
