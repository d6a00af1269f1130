using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A message box with a text and a row of buttons. Pressing a button closes it; its parent then
/// reads Confirmed (a positive button) or Retry (the retry button).
/// </summary>
public class StateMultiMessage : State
{
	public enum MessageType { Info, Retry, Error, ERROR, Success, Iab, IabError, IabSuccess, avh }
	public enum MessageId { OK, RetryLogin, avi }
	public enum Ic { Continue, avF }
	public enum MessageCategory { BACK, DontSaveConfig, Info, Negative, avb }

	private readonly List<object> buttons = new List<object>();
	private string text = string.Empty;

	public MessageType Type { get; set; }

	public bool Confirmed { get; private set; }

	public bool Retry { get; private set; }

	public override void OnEnter()
	{
		base.OnEnter();
		IsModal = true;
		Confirmed = false;
		Retry = false;
		buttons.Clear();
		text = string.Empty;
	}

	public void SetText(string message)
	{
		text = message ?? string.Empty;
	}

	public void J(string message) { SetText(message); }

	public void AddButton(object button)
	{
		if (!buttons.Contains(button))
		{
			buttons.Add(button);
		}
	}

	public void A(MessageId button) { AddButton(button); }
	public void A(Ic button) { AddButton(button); }
	public void A(MessageCategory button) { AddButton(button); }

	public void RemoveButtons(object button)
	{
		buttons.Remove(button);
	}

	public override void UpdateDraw()
	{
		base.UpdateDraw();
		float width = Screen.width * 0.6f;
		float height = Screen.height * 0.4f;
		Rect box = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
		GUI.Box(box, text);
		// With no button added the message offers OK (callers remove it to show others instead).
		List<object> shown = buttons.Count > 0 ? buttons : new List<object> { MessageId.OK };
		float buttonWidth = width / shown.Count;
		for (int i = 0; i < shown.Count; i++)
		{
			object button = shown[i];
			Rect rect = new Rect(box.x + i * buttonWidth, box.y + height * 0.75f, buttonWidth, height * 0.25f);
			if (GUI.Button(rect, Client.Localizer.C("StateMultiMessage." + button)))
			{
				Press(button);
				return;
			}
		}
	}

	private void Press(object button)
	{
		Retry = button.Equals(MessageId.RetryLogin);
		Confirmed = button.Equals(MessageId.OK) || button.Equals(MessageId.avi) || button.Equals(Ic.Continue) || button.Equals(Ic.avF);
		Close();
	}
}
