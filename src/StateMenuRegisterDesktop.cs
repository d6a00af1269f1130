/*
 * Desktop form that adds name, birth date, gender, address and country fields to the base
 * registration screen. Enter builds a sorted country list from localized Country keys and wires
 * the country, password and dev-fill buttons. In profile-edit mode Enter also asks
 * StateNetworkTransfer for the stored RegisterData, and HandleNetworkResult fills the inputs from
 * that answer. IsFormValid adds the extra field checks to the base checks, and Submit sends the
 * result of BuildRequest either as a register command or wrapped in a LoginRequest. CountryPos
 * indexes Countries and is the one selection shared by the arrow buttons, the loaded data and the
 * request.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Client;
using UnityEngine;
using Data.Models;
using DateTime = System.DateTime;

public class StateMenuRegisterDesktop : StateMenuRegister
{
	#region public initialize

	/// <summary>
	/// A fixed culture makes the day.month.year birth date parse the same on every machine locale.
	/// </summary>
	private static CultureInfo culture = new CultureInfo("de-DE");


	/// <summary>
	/// A birth date must be later than this and earlier than now.
	/// </summary>
	private static DateTime MIN_BIRTHDATE = new DateTime(1900, 1, 1);

	#endregion

	#region public

	public TextInput TextInputName;
	public TextInput TextInputLastName;

	public RadioButton RadioButtonGenderM;
	public RadioButton RadioButtonGenderF;

	public TextInput TextInputBirthDay;
	public TextInput TextInputBirthMonth;
	public TextInput TextInputBirthYear;

	public TextInput TextInputStreet;
	public TextInput TextInputNr;

	public TextInput TextInputPlace;
	public TextInput TextInputPostcode;

	public Label LabelNameD;
	public Label LabelLastNameD;
	public Label LabelBirthDateD;
	public Label LabelBirthDate;

	public Label LabelGender;

	public Label LabelStreetD;
	public Label LabelNrD;
	public Label LabelPlaceD;
	public Label LabelPostcodeD;

	public Label LabelSelCountry;

	public Button ButtonChooseCountry;
	public Button ButtonCountryNext;
	public Button ButtonCountryPrev;

	public Text TextHint;
	public Button ButtonDevFill;

	#endregion

	#region private

	/// <summary>
	/// Localized (key, name) pairs with keys such as Country12, sorted in Enter; null until Enter
	/// runs.
	/// </summary>
	private List<KeyValuePair<string, string>> Countries;
	private int CountryPos = 0;

	#endregion

	#region public override

	protected override void Submit()
	{
		base.Submit();

		RegisterRequest checkReg = BuildRequest();

		// A registration is sent as a register command. An edit is wrapped in a LoginRequest,
		// which the base HandleNetworkResult looks for before it closes the screen.
		if (Register)
		{
			State.GetInstance<StateNetworkTransfer>().AddRegisterCommand(checkReg);
		}
		else
		{
			State.GetInstance<StateNetworkTransfer>().AddCommand(new LoginRequest(null, checkReg));
		}

		TransitionTo<StateNetworkTransfer>();
	}

	public override RegisterRequest BuildRequest()
	{
		var settings = State.GetInstance<UserConfigManager>().Config;
		var profile = State.GetInstance<ProfileManager>().CurrentProfile;

		// Missing inputs become empty strings. Location is the number after "Country" in the
		// selected key, so Country12 gives 12, or 0 before Enter builds the list. Gender is the
		// toggle of RadioButtonGenderM, and true when that control is missing.
		RegisterRequest check_reg = new RegisterRequest()
		{
			Nickname = TextInputNickname != null ? TextInputNickname.Text : string.Empty,
			Password = GetEncodedPassword(),
			Email = TextInputEmail != null ? TextInputEmail.Text : string.Empty,
			Name = TextInputName != null ? TextInputName.Text : string.Empty,
			Surname = TextInputLastName != null ? TextInputLastName.Text : string.Empty,
			Day = TextInputBirthDay != null ? TextInputBirthDay.Text : string.Empty,
			Month = TextInputBirthMonth != null ? TextInputBirthMonth.Text : string.Empty,
			Year = TextInputBirthYear != null ? TextInputBirthYear.Text : string.Empty,

			Location = Countries != null ? Convert.ToInt32(Countries[CountryPos].Key.Replace("Country", string.Empty)) : 0,

			Street = TextInputStreet != null ? TextInputStreet.Text : string.Empty,
			Streetnr = TextInputNr != null ? TextInputNr.Text : string.Empty,
			City = TextInputPlace != null ? TextInputPlace.Text : string.Empty,
			Postcode = TextInputPostcode != null ? TextInputPostcode.Text : string.Empty,

			Gender = RadioButtonGenderM != null ? RadioButtonGenderM.IsToggled : true,

			LocationCheck = profile.Player.Location,
			Edition = State.GetInstance<GameArgumentsBase>().Edition.Id,
			Language = settings.Language,
			AnswerBoxBits = GetCheckedInfoIndices(),
		};

		return check_reg;
	}

	#endregion

	public override void Enter()
	{
		// Base Enter runs first: it loads the layout and builds the info boxes that
		// HandleNetworkResult later restores.
		base.Enter();

		// create nation fetcher

		Countries = Localizer.GetValues(@"^Country\d+$");

		// The entry keyed Country5 always sorts last, and all other entries sort by display name.
		Countries.Sort(delegate(KeyValuePair<string, string> first, KeyValuePair<string, string> second)
		{
			if (first.Key == second.Key) return 0;
			if (first.Key == "Country" + 5) return 1;
			if (second.Key == "Country" + 5) return -1;
			return first.Value.CompareTo(second.Value);
		}
		);

		for (int i = 0; i < Countries.Count; i++)
		{
			KeyValuePair<string, string> current = Countries[i];

			// The default selection is the entry keyed Country1, wherever sorting placed it. If
			// there is none, CountryPos keeps its current value, which is 0 on a fresh instance.
			if (current.Key == "Country" + 1)
			{
				LabelSelCountry.Text = Countries[CountryPos = i].Value;
				break;
			}
		}

		ButtonCountryPrev.OnClicked = OnLeftCountryButtonClicked;
		ButtonCountryNext.OnClicked = OnRightCountryButtonClicked;
		ButtonChooseCountry.OnClicked = OnSelCountryButtonClicked;

		// The password inputs are shown only when registering. An edit shows
		// CanvasPasswordInvisible until the change-password button is pressed.
		CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = Register;
		CanvasPasswordInvisible.IsVisible = !Register;

		ButtonChangePwd.OnClicked = OnChangePwdButtonClicked;

		// The dev-fill button and hint appear only when the DevMode feature toggle is on.
		ButtonDevFill.IsVisible = TextHint.IsVisible = Logger.IsEnabled(RuntimeFlags.FeatureToggles.DevMode);
		TextHint.Text = "Dev-Mode: press '#' or use button below to fill inputs.";
		ButtonDevFill.OnClicked = OnDevFillButtonClicked;

		if (!Register)
		{
			TextInputNickname.Text = State.GetInstance<ProfileManager>().CurrentProfile.Player.Nickname;
			TextInputNickname.SetEnabled(false);
			LabelNicknameD.IsVisible = false;

			LabelTitel.Text = Localizer.GetText(LabelTitel.Id + ".Change");

			// request the stored registration data

			State.GetInstance<StateNetworkTransfer>().AddCommand(new RegisterData(null));
			// The fetched RegisterData comes back through HandleNetworkResult, which fills the
			// form with it.
			TransitionTo<StateNetworkTransfer>();
		}
	}

	private void OnLeftCountryButtonClicked(Button button)
	{
		SelectCountry((CountryPos - 1));
	}

	private void OnRightCountryButtonClicked(Button button)
	{
		SelectCountry((CountryPos + 1));
	}

	/// <summary>
	/// Selects the country at the given position of the country list.
	/// </summary>
	/// <param name="id">Position in the country list.</param>
	public override void SelectCountry(int id)
	{
		// Wraps around in both directions: with 10 countries, position -1 gives (-1 + 10) % 10 =
		// 9, and 10 gives 0.
		CountryPos = (id + Countries.Count) % Countries.Count;
		LabelSelCountry.Text = Countries[CountryPos].Value;
	}

	public override void HandleNetworkResult(ControlNode source)
	{
		base.HandleNetworkResult(source);

		if (!IsCreated) return;

		StateNetworkTransfer network = source as StateNetworkTransfer;
		if (network != null && !network.HadError)
		{
			// Only the RegisterData answer requested in Enter fills the form. The stored date is
			// split into day, month and year texts, and Gend sets the two radio buttons to
			// opposite states.
			RegisterData checkReg = network.FindCommand<RegisterData>();
			if (checkReg != null)
			{
				// set data for typing

				TextInputName.Text = checkReg.Name;
				TextInputLastName.Text = checkReg.Surname;
				TextInputEmail.Text = checkReg.Email;
				RadioButtonGenderM.IsToggled = checkReg.Gend;
				RadioButtonGenderF.IsToggled = !checkReg.Gend;
				TextInputBirthDay.Text = checkReg.Date.Day.ToString();
				TextInputBirthMonth.Text = checkReg.Date.Month.ToString();
				TextInputBirthYear.Text = checkReg.Date.Year.ToString();
				TextInputStreet.Text = checkReg.Strt;
				TextInputNr.Text = checkReg.Strn;
				TextInputPlace.Text = checkReg.City;
				TextInputPostcode.Text = checkReg.Post;

				// set check boxes

				int index;
				SetCheckedInfo(checkReg.AnswerBoxBits);

				// set initial position for nation

				for (index = 0; index < Countries.Count; index++)
				{
					KeyValuePair<string, string> current = Countries[index];

					// Selects the country whose key number equals Islo; with no match the current
					// selection stays.
					if (current.Key == "Country" + checkReg.Islo)
					{
						LabelSelCountry.Text = Countries[CountryPos = index].Value;
						break;
					}
				}
			}
		}
	}

	#region public override

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// debug

		if (Logger.IsEnabled(RuntimeFlags.FeatureToggles.DevMode) && RuntimeFlags.PressInput.IsReady())
		{
			if (Input.inputString == "#")
			{
				OnButtonDevFill();
			}
		}
	}

	#endregion

	#region protected override implementation

	/// <summary>
	/// Check everything of the desktop.
	/// </summary>
	protected override bool IsFormValid()
	{
		// name

		bool name = TextInputName.IsLengthValid();
		LabelNameD.SetTextColor(name ? OkColor : ErrorColor);

		// last name

		bool lastname = TextInputLastName.IsLengthValid();
		LabelLastNameD.SetTextColor(lastname ? OkColor : ErrorColor);

		// birthday

		DateTime troublezone;
		// The parts are joined as d.M.yyyy, so 1, 2 and 1980 become "1.2.1980". An impossible day
		// such as 31.2.1980 fails to parse, and so does a date that is not before now or not after
		// MIN_BIRTHDATE.
		bool valid_birthday = TextInputBirthDay.IsLengthValid() && TextInputBirthMonth.IsLengthValid() && TextInputBirthYear.IsLengthValid() && DateTime.TryParseExact(TextInputBirthDay.Text + "." + TextInputBirthMonth.Text + "." + TextInputBirthYear.Text, "d.M.yyyy", culture, DateTimeStyles.None, out troublezone) && troublezone < DateTime.Now && troublezone > MIN_BIRTHDATE;
		LabelBirthDateD.SetTextColor(valid_birthday ? OkColor : ErrorColor);

		// gender

		bool gender = RadioButtonGenderF.IsToggled || RadioButtonGenderM.IsToggled;
		LabelGender.SetTextColor(gender ? OkColor : ErrorColor);

		// street

		bool street = TextInputStreet.IsLengthValid();
		LabelStreetD.SetTextColor(street ? OkColor : ErrorColor);

		// streetnumber

		bool number = TextInputNr.IsLengthValid();
		LabelNrD.SetTextColor(number ? OkColor : ErrorColor);

		// place

		bool place = TextInputPlace.IsLengthValid();
		LabelPlaceD.SetTextColor(place ? OkColor : ErrorColor);

		// postcode

		bool postcode = IsValidPostcode();
		LabelPostcodeD.SetTextColor(postcode ? OkColor : ErrorColor);

		// check

		return base.IsFormValid() &&
				name &&
				lastname &&
				valid_birthday &&
				gender &&
				street &&
				number &&
				place &&
				postcode;
	}

	#endregion

	#region private

	#region Dev-Mode

	/// <summary>
	/// Fills only empty inputs, so typed values stay, and shows both passwords as plain text. A
	/// gender is set only if none is toggled.
	/// </summary>
	private void OnButtonDevFill()
	{
		AutoFill(TextInputPassword, "123456");
		AutoFill(TextInputConfirm, "123456");
		TextInputPassword.DisplayAsPassword = TextInputConfirm.DisplayAsPassword = false;
		AutoFill(TextInputName, "123456");
		AutoFill(TextInputLastName, "123456");
		AutoFill(TextInputEmail, "123456@mail.example");
		if (!RadioButtonGenderM.IsToggled && !RadioButtonGenderF.IsToggled) RadioButtonGenderM.IsToggled = true;
		AutoFill(TextInputBirthDay, "1");
		AutoFill(TextInputBirthMonth, "1");
		AutoFill(TextInputBirthYear, "1980");
		AutoFill(TextInputStreet, "123456");
		AutoFill(TextInputNr, "123456");
		AutoFill(TextInputPlace, "123456");
		AutoFill(TextInputPostcode, "123456");

	}

	private void OnDevFillButtonClicked(Button button)
	{
		OnButtonDevFill();
	}

	private void AutoFill(TextControl control, string defaultText)
	{
		if (string.IsNullOrEmpty(control.Text))
			control.Text = defaultText;
	}

	/// <summary>
	/// The input must start with at least 3 letters, digits, whitespace characters or hyphens, so
	/// "12345" passes and "1" fails; TextInputPostcode.IsLengthValid() must also hold.
	/// </summary>
	private bool IsValidPostcode()
	{
		// Check postcode
		string pattern = @"^[A-Za-z0-9\s\-]{3,12}";
		string input = TextInputPostcode.Text;

		bool valid = false;
		if (input != null)
		{
			valid = Regex.IsMatch(input, pattern);
		}

		return valid && TextInputPostcode.IsLengthValid();
	}

	#endregion

	/// <summary>
	/// Choose country button is clicked. Opens the country selection.
	/// </summary>
	/// <param name="button"></param>
	private void OnSelCountryButtonClicked(Button button)
	{
		// The selection screen gets the same sorted list, so positions chosen there match
		// CountryPos here.
		State.GetInstance<StateMenuSelCountry>().Countries = Countries;

		TransitionTo<StateMenuSelCountry>();
	}

	/// <summary>
	/// Change password button is clicked.
	/// </summary>
	/// <param name="button"></param>
	private void OnChangePwdButtonClicked(Button button)
	{
		// Shows and clears both password inputs, so GetEncodedPassword hashes the new text. The
		// form stays invalid until both inputs match and are long enough.
		CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = true;
		CanvasPasswordInvisible.IsVisible = false;
		TextInputPassword.Text = string.Empty;
		TextInputConfirm.Text = string.Empty;
	}

	#endregion
}
