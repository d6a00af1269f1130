/*
 * Mobile form that keeps only the nickname, password, email and info boxes of the base
 * registration screen. Enter sets password visibility by mode; when editing a profile it also
 * locks the nickname and fetches RegisterData, from which HandleNetworkResult restores the email
 * and the accepted boxes. Submit sends a register command when registering, or a LoginRequest that
 * wraps the request for an edit.
 */
using Magic.Gui.Unity.Controls;
using Client;
using Data.Models;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

public class StateMenuRegisterMobile : StateMenuRegister
{
	#region public override

	protected override void Submit()
	{
		base.Submit();

		RegisterRequest checkReg = BuildRequest();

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

		// Only the account fields and the accepted box indices are set; no name, address or
		// country values are sent.
		RegisterRequest check_reg = new RegisterRequest()
		{
			Nickname = TextInputNickname != null ? TextInputNickname.Text : string.Empty,
			Password = GetEncodedPassword(),
			Email = TextInputEmail != null ? TextInputEmail.Text : string.Empty,

			LocationCheck = profile.Player.Location,
			Edition = State.GetInstance<GameArgumentsBase>().Edition.Id,
			Language = settings.Language,
			AnswerBoxBits = GetCheckedInfoIndices()
		};

		return check_reg;
	}

	#endregion

	#region public override

	public override void Enter()
	{
		base.Enter();

		// The password inputs are shown only when registering; an edit starts with
		// CanvasPasswordInvisible until change-password is pressed.
		CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = Register;
		CanvasPasswordInvisible.IsVisible = !Register;

		ButtonChangePwd.OnClicked = OnChangePwdButtonClicked;

		if (!Register)
		{
			TextInputNickname.Text = State.GetInstance<ProfileManager>().CurrentProfile.Player.Nickname;
			TextInputNickname.SetEnabled(false);
			LabelNicknameD.IsVisible = false;

			LabelTitel.Text = Localizer.GetText(LabelTitel.Id + ".Change");

			// request the stored registration data

			State.GetInstance<StateNetworkTransfer>().AddCommand(new RegisterData(null));
			TransitionTo<StateNetworkTransfer>();
		}
	}

	#endregion

	public override void HandleNetworkResult(ControlNode source)
	{
		base.HandleNetworkResult(source);

		if (!IsCreated) return;

		StateNetworkTransfer network = source as StateNetworkTransfer;
		if (network != null && !network.HadError)
		{
			RegisterData checkReg = network.FindCommand<RegisterData>();
			if (checkReg != null)
			{
				// Only the email and the box states are restored, since this form has no other
				// stored fields.
				TextInputEmail.Text = checkReg.Email;

				// set check boxes

				SetCheckedInfo(checkReg.AnswerBoxBits);
			}
		}
	}

	#region private

	/// <summary>
	/// Change password button is clicked.
	/// </summary>
	/// <param name="button"></param>
	private void OnChangePwdButtonClicked(Button button)
	{
		// Reveals and clears both password inputs, so a new password must be typed and confirmed
		// before the form is valid.
		CanvasPasswordVisible.IsVisible = TextInputPassword.IsVisible = TextInputConfirm.IsVisible = true;
		CanvasPasswordInvisible.IsVisible = false;
		TextInputPassword.Text = string.Empty;
		TextInputConfirm.Text = string.Empty;
	}

	#endregion
}
