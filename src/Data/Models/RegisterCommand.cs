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
			RegisterCommand.AddAccount(this, request);
			this.AddParameter("locationcheck", request.LocationCheck);
			this.AddParameter("edition", request.Edition);
			this.AddParameter("language", request.Language);
			this.AddParameter("answerboxbits", request.AnswerBoxBits);
			this.AddParameter("fbid", request.fbId);
			this.AddParameter("fbtoken", request.fbToken);
			this.AddParameter("socialmediaid", request.socialMediaId);
		}

		/// <summary>The account fields that registering and editing the account both send.</summary>
		internal static void AddAccount(INetworkRequest command, RegisterRequest request)
		{
			command.AddParameter("nickname", request.Nickname);
			command.AddParameter("password", request.Password);
			command.AddParameter("email", request.Email);
			command.AddParameter("name", request.Name);
			command.AddParameter("surname", request.Surname);
			command.AddParameter("day", request.Day);
			command.AddParameter("month", request.Month);
			command.AddParameter("year", request.Year);
			command.AddParameter("location", request.Location);
			command.AddParameter("street", request.Street);
			command.AddParameter("streetnr", request.Streetnr);
			command.AddParameter("city", request.City);
			command.AddParameter("postcode", request.Postcode);
			command.AddParameter("gender", request.Gender);
		}

		public bool Error()
		{
			return this.HasError();
		}
	}
}
