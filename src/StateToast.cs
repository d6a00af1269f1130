/*
 * Short message popup that fades its dialog in, fades it out again and then leaves itself.
 * OnLateEnable starts the first tween and passes Visiblity to it, using VISIBILITY_DEFAULT when
 * Visiblity is 0. The first tween's completion starts the fade-out, and finishing that leaves the
 * state. UpdateOrdered advances whichever tween is running.
 */
using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using App.Ui;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public partial class StateToast : State
{
	public Canvas CanvasDialog;
	public Text Text;
	/// <summary>
	/// A value of 0 means VISIBILITY_DEFAULT is used; ResetVisibility sets it back to 0.
	/// </summary>
	public float Visiblity;

	private const float FadeDuration = 0.3f;
	private const float HideDuration = 0.3f;
	public const float VISIBILITY_DEFAULT = 2.0f;
	public const float VISBILITY_LONG = 4.0f;

	private ControlTween mFade;
	private ControlTween mHide;

	public override void Initialize()
	{
		base.Initialize();

		Read(GuiReader.ReadLayout(this, "StateToast", null));

		// The dialog starts fully transparent so that the first tween begins from invisible.
		CanvasDialog.Color.a = 0f;
	}

	public override void ResetVisibility()
	{
		Visiblity = 0;
		base.ResetVisibility();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		if (Visiblity == 0)
		{
			Visiblity = VISIBILITY_DEFAULT;
		}
		mFade = new ControlTween(CanvasDialog, FadeDuration, 1f, OnShowDone, 0f, Visiblity);
		mFade.Start();
	}

	private void OnShowDone()
	{
		mHide = new ControlTween(CanvasDialog, HideDuration, 0f, OnHideDone, 0, 0);
		mHide.Start();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		if (mFade != null
			&& mFade.IsRunning)
		{
			mFade.Update();
		}

		if (mHide != null
			&& mHide.IsRunning)
		{
			mHide.Update();
		}
	}

	private void OnHideDone()
	{
		LeaveState();
	}
}
