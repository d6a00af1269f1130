using System;
using i;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// "playerdata": the account data the server keeps for the logged-in player, shown on the
	/// register screen in edit mode. Named results as the register command sends them: name,
	/// surname, email, gender (1 male), day, month, year, street, streetnr, city, postcode, location,
	/// answerboxbits.
	/// </summary>
	public class RegisterData : INetworkRequest
	{
		public string Name;
		public string Surname;
		public string Email;
		public bool Gend;
		public DateTime Date;
		public string Strt;
		public string Strn;
		public string City;
		public string Post;

		/// <summary>The player's location (flag index).</summary>
		public int Islo;

		public string AnswerBoxBits;

		public RegisterData(global::State state) : base(state, "playerdata")
		{
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int gender, day, month, year;
			this.ReadResult("name", out this.Name);
			this.ReadResult("surname", out this.Surname);
			this.ReadResult("email", out this.Email);
			this.ReadResult("gender", out gender);
			this.Gend = gender != 0;
			this.ReadResult("day", out day);
			this.ReadResult("month", out month);
			this.ReadResult("year", out year);
			this.Date = year > 0 && month >= 1 && month <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month) ? new DateTime(year, month, day) : DateTime.MinValue;
			this.ReadResult("street", out this.Strt);
			this.ReadResult("streetnr", out this.Strn);
			this.ReadResult("city", out this.City);
			this.ReadResult("postcode", out this.Post);
			this.ReadResult("location", out this.Islo);
			this.ReadResult("answerboxbits", out this.AnswerBoxBits);
			return true;
		}
	}
}
