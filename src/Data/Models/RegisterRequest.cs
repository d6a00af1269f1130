namespace Data.Models
{
	/// <summary>
	/// What the register and login screens fill in for a registration or a profile update; the
	/// register command (RegisterCommand) and the login request send it.
	/// </summary>
	public class RegisterRequest
	{
		public string Nickname;
		public string Password;
		public string Email;
		public string Name;
		public string Surname;
		public string Day;
		public string Month;
		public string Year;
		public int Location;
		public string Street;
		public string Streetnr;
		public string City;
		public string Postcode;
		public bool Gender;
		public int LocationCheck;
		public string Edition;
		public string Language;
		public string AnswerBoxBits;
		public string fbId;
		public string fbToken;
		public string socialMediaId;

		/// <summary>The nickname (the Facebook registration sets the generated one here).</summary>
		public string nick
		{
			get { return this.Nickname; }
			set { this.Nickname = value; }
		}
	}
}
