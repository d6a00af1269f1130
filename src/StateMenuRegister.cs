/*
 * Base registration and profile-edit screen: Enter loads the layout, wires the buttons, builds one
 * accept/decline box per CanvasInfo control that has localized text, and takes the OK and error
 * colours from optional marker labels. Every ordered update re-runs IsFormValid, which colours
 * each field label and enables the next button only when all checks pass. The next button calls
 * Submit, which subclasses implement by queuing a network request. HandleNetworkResult then does
 * one of three things: after a registration it hands the credentials to StateLoginProcedure, after
 * a profile update it finishes, and when the login procedure reports back it finishes. The
 * Register flag, set before Enter, selects registration or profile-edit mode.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Client;
using Data.Models;

public class StateMenuRegister : State
{
	#region public variables

	// cons

	protected static UnityEngine.Color ErrorColor = new UnityEngine.Color(1.0f, 0.0f, 0.0f);
	/// <summary>
	/// Both colours are static, so a colour read from a marker label in Enter replaces the default
	/// for every instance and subclass from then on.
	/// </summary>
	protected static UnityEngine.Color OkColor = new UnityEngine.Color(0.0f, 1.0f, 0.0f);

	// vars

	public bool Register = false;

	// gui

	public Button ButtonBack;
	public Button ButtonNext;
	public Button ButtonChangePwd;

	/// <summary>
	/// Its visibility decides in IsFormValid whether the password checks count toward the form
	/// being valid.
	/// </summary>
	public Canvas CanvasPasswordVisible;
	public Canvas CanvasPasswordInvisible;

	public TextInput TextInputNickname;

	public TextInput TextInputPassword;
	public TextInput TextInputConfirm;

	public TextInput TextInputEmail;

	public Label LabelNicknameD;
	public Label LabelPasswordD;
	public Label LabelConfirmD;
	public Label LabelEmailD;
	public Label LabelTitel;

	#endregion

	#region private variables

	/// <summary>
	/// One entry per info box with non-empty localized text, added in CanvasInfo order and true
	/// when accepted; it is null before the first Enter.
	/// </summary>
	private List<bool> answerboxbits;

	#endregion

	#region public virtual

	/// <summary>
	/// Returns null here; subclasses override it to collect the form into a RegisterRequest.
	/// </summary>
	public virtual RegisterRequest BuildRequest()
	{
		return null;
	}

	public virtual void SelectCountry(int id)
	{
	}

	#endregion

	#region protected virtual

	/// <summary>
	/// When the password input is shown, its text is hashed with Logger.GetMd5Hash; otherwise the
	/// current profile's stored password is sent unchanged.
	/// </summary>
	protected virtual string GetEncodedPassword()
	{
		// return new value or on user setting return same as before

		return TextInputPassword != null && TextInputPassword.IsVisible ?
			Logger.GetMd5Hash(TextInputPassword.Text) :
			State.GetInstance<ProfileManager>().CurrentProfile.Player.Password;
	}

	#endregion

	#region protected setter

	/// <summary>
	/// Enter sets it to true, and only a StateLoginProcedure result in HandleNetworkResult can
	/// change it.
	/// </summary>
	public bool HadError { get; private set; }

	#endregion

	#region check boxes

	/// <summary>
	/// Returns the indices of all accepted info boxes, separated by commas.
	/// </summary>
	protected string GetCheckedInfoIndices()
	{
		string indices = string.Empty;

		if (answerboxbits != null)
		{
			for (int i = 0; i < answerboxbits.Count; i++)
			{
				if (answerboxbits[i])
				{
					indices = indices + i + ",";
				}
			}
		}

		// Example: bits [true, false, true] build "0,2," and the trailing comma is trimmed to
		// "0,2"; no accepted box or a null list gives an empty string.
		return indices.TrimEnd(',');
	}

	/// <summary>
	/// Resets the info boxes to their defaults and accepts the ones listed in the given comma separated indices.
	/// </summary>
	/// <param name="info">Comma separated indices of accepted info boxes.</param>
	public void SetCheckedInfo(string info)
	{
		// Needs the list built by Enter. Defaults are recomputed from the localized text: a value
		// starting with "|+|" starts as accepted.
		for (int i = 0; i < answerboxbits.Count; i++)
		{
			string value = Localizer.GetValue("RegistrationInfoText" + (i + 1), string.Empty);
			answerboxbits[i] = value.StartsWith("|+|");
		}

		// Indices are zero-based, like GetCheckedInfoIndices. Entries that don't parse or aren't
		// below the count are skipped, and listed indices only turn boxes on. Example: "0,2" with
		// three boxes accepts the first and third box plus any defaults.
		string[] parts = info.Split(',');

		if (parts != null)
		{
			foreach (string part in parts)
			{
				int index;
				if (int.TryParse(part, out index) && index < answerboxbits.Count)
				{
					answerboxbits[index] = true;
				}
			}
		}

		// Canvas ids are one-based, so entry i drives CanvasInfo(i+1).
		for (int i = 0; i < answerboxbits.Count; i++)
		{
			Canvas actualInfoCanvas = RootControl.GetControlById<Canvas>("CanvasInfo" + (i + 1));
			OnSetStateOfCheckBox(actualInfoCanvas, answerboxbits[i]);
		}
	}

	#endregion

	#region UI callbacks

	/// <summary>
	/// Called when the back button is clicked.
	/// </summary>
	/// <param name="button"></param>
	private void OnBackButtonClicked(Button button)
	{
		// Returns to the state that opened this one if it is known, otherwise closes this state.
		if (PreviousState != null) GotoState(PreviousState);
		else Finish();
	}

	/// <summary>
	/// Called when the info button is toggled.
	/// </summary>
	/// <param name="button"></param>
	private void OnInfoButtonToggled(Button button)
	{
		// find sibling controls

		Canvas actualInfoCanvas = button.ControlParent as Canvas;
		// The info button sits inside its CanvasInfo canvas, so the parent is the canvas and the
		// two images are its children.
		Image imageAccepted = button.ControlParent.GetControlById<Image>("ImageAccepted");
		Image imageDeclined = button.ControlParent.GetControlById<Image>("ImageDeclined");
		
		// check

		Logger.Assert(actualInfoCanvas != null && imageAccepted != null && imageDeclined != null);

		// change state

		imageAccepted.IsVisible = !imageAccepted.IsVisible;
		// Flipping both keeps exactly one image visible as long as they started opposite, which
		// OnSetStateOfCheckBox guarantees.
		imageDeclined.IsVisible = !imageDeclined.IsVisible;

		// store check

		int actualNumber = Convert.ToInt32(actualInfoCanvas.Id.Replace("CanvasInfo", string.Empty));

		// The number after "CanvasInfo" is one-based, so CanvasInfo3 writes entry 2.
		answerboxbits[actualNumber - 1] = imageAccepted.IsVisible;
	}

	/// <summary>
	/// This function is used to visually position the state of the attached
	/// checkbox.
	/// </summary>
	/// <param name="actualInfoCanvas">This parameter refers to the dialog box which is to be used.</param>
	/// <param name="accepted">The state of the attached checkbox for visual presentation.</param>
	private void OnSetStateOfCheckBox(Canvas actualInfoCanvas, bool accepted)
	{
		// find sibling controls

		Image imageAccepted = actualInfoCanvas.GetControlById<Image>("ImageAccepted");
		Image imageDeclined = actualInfoCanvas.GetControlById<Image>("ImageDeclined");

		// check

		Logger.Assert(imageAccepted != null && imageDeclined != null);

		// change state

		imageAccepted.IsVisible = accepted;
		imageDeclined.IsVisible = !accepted;
	}

	/// <summary>
	/// Called when the next button is clicked.
	/// </summary>
	/// <param name="button"></param>
	private void OnNextButtonClicked(Button button)
	{
		// The button is only enabled while IsFormValid holds, so Submit only runs on a valid form.
		Submit();
	}

	#endregion

	#region public override

	public override void HandleNetworkResult(ControlNode source)
	{
		base.HandleNetworkResult(source);

		// box info

		if (source is StateLoginProcedure)
		{
			// A result from the login procedure ends this screen and carries over whether that
			// login failed.
			StateLoginProcedure stateLoginProcedure = source as StateLoginProcedure;
			HadError = stateLoginProcedure.HadError;
			Finish();
		}

		// registration setting

		StateNetworkTransfer network = source as StateNetworkTransfer;
		if (network != null && !network.HadError)
		{
			// A completed registration logs in at once with the typed nickname and the same
			// encoded password that was sent.
			if (network.HasRegisterCommand())
			{
				// track event

				TrackSignup();

				// goto login procedure

				State.GetInstance<StateLoginProcedure>().Nickname = TextInputNickname.Text;
				State.GetInstance<StateLoginProcedure>().EncodedPassword = GetEncodedPassword();
				State.GetInstance<StateLoginProcedure>().WasRegister = network.HasRegisterCommand();
				TransitionTo<StateLoginProcedure>();
			}
			else if (!Register) // profile update
			{
				// In edit mode, only a transfer that carried a LoginRequest closes the screen; the
				// subclasses queue that request for edits. Other transfers, such as the
				// RegisterData fetch, leave the screen open.
				LoginRequest loginRequest = network.FindCommand<LoginRequest>();

				if (loginRequest != null)
				{
					Finish();
				}
			}
		}
	}

	/// <summary>
	/// Undoes the MenuBarManager registration that Enter makes.
	/// </summary>
	public override void Leave()
	{
		// unregister from MenuBarManager

		State.GetInstance<MenuBarManager>().UnregisterState(this);

		base.Leave();
	}

	#endregion

	#region public override

	public override void Enter()
	{
		base.Enter();
		// Starts true; only a StateLoginProcedure result can clear it.
		HadError = true;

		// set modal window state

		IsModal = true;

		SetLayout((GuiLayout)GuiReader.Load(this, "StateMenuRegister", null));

		// register in MenuBarManager

		State.GetInstance<MenuBarManager>().RegisterState(this);

		// register button callbacks

		ButtonBack.OnClicked = OnBackButtonClicked;

		// The text key depends on mode, for example ButtonNext.Register or ButtonNext.Save. The
		// button stays disabled until an UpdateOrdered finds the form valid.
		ButtonNext.Text = Localizer.GetValue(ButtonNext.Id + (Register ? ".Register" : ".Save"), string.Empty);
		ButtonNext.OnClicked = OnNextButtonClicked;
		ButtonNext.SetEnabled(false);

		// Recreated on each Enter so the states of boxes from an earlier visit don't carry over.
		answerboxbits = new List<bool>();

		Canvas actualInfoCanvas;
		Button buttonInfo;
		Text textInfo;
		Button buttonMore;
		string value;

		// query for info boxes

		for (int i = 1; ; i++)
		{
			// Scans CanvasInfo1, CanvasInfo2 and so on until an id is missing. A canvas with empty
			// text is hidden and gets no entry.
			actualInfoCanvas = RootControl.GetControlById<Canvas>("CanvasInfo" + i) as Canvas;

			if (actualInfoCanvas == null) break;

			string key = "RegistrationInfoText" + i;
			value = Localizer.GetValue(key, string.Empty);

			actualInfoCanvas.IsVisible = !string.IsNullOrEmpty(value);
			if (!string.IsNullOrEmpty(value))
			{
				// A leading "|+|" makes the box accepted by default; both "|+|" and "|-|" are
				// stripped from the displayed text.
				bool answerbit = value.StartsWith("|+|");

				answerboxbits.Add(answerbit);

				value = value.Replace("|+|", string.Empty).Replace("|-|", string.Empty).Trim();

				buttonInfo = actualInfoCanvas.GetControlById<Button>("ButtonInfo");
				textInfo = actualInfoCanvas.GetControlById<Text>("TextInfo");
				buttonMore = actualInfoCanvas.GetControlById<Button>("ButtonMore");

				// check

				Logger.Assert(buttonInfo != null && textInfo != null);

				// set text

				textInfo.Text = value;

				// register callback

				buttonInfo.OnClicked = OnInfoButtonToggled;

				if (buttonMore != null)
				{
					// The delegate captures this iteration's key, so each more-button shows the
					// ".More" text of its own box.
					buttonMore.OnClicked = delegate(Button bt)
					{
						ShowMoreInfo(Localizer.GetText(key + ".More"));
					};
				}

				OnSetStateOfCheckBox(actualInfoCanvas, answerbit);
			}
		}

		if (RootControl is Control)
		{
			Control rootControl = RootControl as Control;
			Label labelColorRegisterGood = rootControl.GetControlById<Label>("LabelColorRegisterGood");

			// The marker label only supplies a colour and is removed from the layout so it is
			// never displayed.
			if (labelColorRegisterGood != null)
			{
				OkColor = labelColorRegisterGood.TextColor;
				labelColorRegisterGood.ControlParent.Controls.Remove(labelColorRegisterGood);
			}

			Label labelColorRegisterBad = rootControl.GetControlById<Label>("LabelColorRegisterBad");

			if (labelColorRegisterBad != null)
			{
				ErrorColor = labelColorRegisterBad.TextColor;
				labelColorRegisterBad.ControlParent.Controls.Remove(labelColorRegisterBad);
			}
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// update next button state

		ButtonNext.SetEnabled(IsFormValid());
	}

	#endregion

	#region protected virtual implementation

	/// <summary>
	/// Request a registration.
	/// </summary>
	protected virtual void Submit()
	{
	}

	/// <summary>
	/// Check information of regs.
	/// </summary>
	protected virtual bool IsFormValid()
	{
		// nickname

		bool nicknameValid = Register ? IsNicknameValid() : true;
		// The nickname is only checked when registering; in edit mode the subclasses fill it from
		// the profile and lock it.
		LabelNicknameD.SetTextColor(nicknameValid ? OkColor : ErrorColor);

		// password and password confirm

		bool passwordValid = !TextInputPassword.IsVisible || TextInputPassword.IsLengthValid();

		// A hidden password input counts as valid, which is the edit case before the
		// change-password button is pressed.
		LabelPasswordD.SetTextColor(passwordValid ? OkColor : ErrorColor);

		// TextInputConfirm is valid, if the text fields in TextInputPassword and TextInputConfirm don't differ

		bool confirmInputValid = !TextInputPassword.IsVisible || ( TextInputConfirm.IsLengthValid() && TextInputPassword.Text == TextInputConfirm.Text);
		LabelConfirmD.SetTextColor(confirmInputValid ? OkColor : ErrorColor);

		// email

		bool emailValid = IsEmailValid();
		LabelEmailD.SetTextColor(emailValid ? OkColor : ErrorColor);

		// check

		bool passwordConfirmInputValid = CanvasPasswordVisible == null || !CanvasPasswordVisible.IsVisible ?
			true :
			passwordValid && confirmInputValid;

		// Every label is coloured before the results are combined, so each field shows its state
		// even when an earlier check fails.
		return nicknameValid &&
			   passwordConfirmInputValid && 
			   confirmInputValid && 
			   emailValid;
	}

	/// <summary>
	/// Check information nickname.
	/// </summary>
	protected bool IsNicknameValid()
	{
		// Allows 3 to 13 ASCII letters, digits or underscores: "abc_1" passes, while "ab" and
		// "a-b" fail. The input's own length rule must also hold.
		string pattern = @"^[A-Za-z0-9_]{3,13}$";
		string input = TextInputNickname.Text;

		// check

		bool valid = false;

		if (input != null)
		{
			valid = Regex.IsMatch(input, pattern);
		}

		return valid && TextInputNickname.IsLengthValid();
	}

	/// <summary>
	/// Checks the email format agains best practice.
	/// </summary>
	/// <returns></returns>
	protected bool IsEmailValid()
	{
		string MatchEmailPattern =
			@"^[\w-]+(?:\.[\w-]+)*@(?:[\w-]+\.)+[a-zA-Z]{2,7}$";

		string input = TextInputEmail.Text;

		bool valid = false;
		if (input != null)
		{
			valid = Regex.IsMatch(input, MatchEmailPattern);
		}

		return valid && TextInputEmail.IsLengthValid();
	}

	#endregion

	#region private

	/// <summary>
	/// Tracks the successful registration.
	/// </summary>
	private void TrackSignup()
	{
		var profile = State.GetInstance<ProfileManager>().CurrentProfile;
		var settings = State.GetInstance<UserConfigManager>().Config;

		// Sends the edition, the language, the profile's location number as text, and the country
		// from StateCheckCountry.
		State.TrackEvent("menu_register", new Dictionary<string, string>()
		{
			{ "edition", State.GetInstance<GameArgumentsBase>().Edition.Id },
			{ "language", settings.Language },
			{ "location", string.Empty + profile.Player.Location },
			{ "country", State.GetInstance<StateCheckCountry>().Country }
		});
	}

	#endregion

	private void ShowMoreInfo(string text)
	{
		// change state

		TransitionTo<StateMultiMessage>();
		// Shows the text with a back button in place of the OK button.
		State.GetInstance<StateMultiMessage>().Type = StateMultiMessage.MessageType.ERROR;
		State.GetInstance<StateMultiMessage>().RemoveButtons(StateMultiMessage.MessageId.OK);
		State.GetInstance<StateMultiMessage>().AddButton(StateMultiMessage.MessageCategory.BACK);
		State.GetInstance<StateMultiMessage>().SetText(text);
	}

}
