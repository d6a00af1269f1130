using i;

namespace Data.Models
{
	/// <summary>
	/// "register": creates the player on the server from a RegisterRequest (one parameter per
	/// field; fbid/fbtoken for a Facebook registration). No results.
	/// </summary>
	public class RegisterCommand : INetworkRequest
	{
		public readonly RegisterRequest Request;

		public RegisterCommand(State state, RegisterRequest request) : base(state, "register")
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
			this.AddParameter("locationcheck", request.LocationCheck);
			this.AddParameter("edition", request.Edition);
			this.AddParameter("language", request.Language);
			this.AddParameter("answerboxbits", request.AnswerBoxBits);
			this.AddParameter("fbid", request.fbId);
			this.AddParameter("fbtoken", request.fbToken);
			this.AddParameter("socialmediaid", request.socialMediaId);
		}

		public bool Error()
		{
			return this.HasError();
		}
	}
}
