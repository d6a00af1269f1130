using System;
using UnityEngine;

/// <summary>Screen and input facts of the GUI root, shared by every state.</summary>
public class RootNode
{
	/// <summary>Mouse position in GUI coordinates (origin top left).</summary>
	public Vector2 MousePosition
	{
		get { return new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); }
	}

	/// <summary>Called once per GUI pass before the states draw (set by the GUI).</summary>
	public static Action GuiAction { get; set; }

	/// <summary>True when GUI controls can be navigated with keys.</summary>
	public static bool GuiNavigationEnabled
	{
		get { return Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer; }
	}

	/// <summary>Real time of the latest frame, for controls that animate.</summary>
	public static float LatestTimestampToUpdate
	{
		get { return Time.realtimeSinceStartup; }
	}

	/// <summary>Screen width in GUI units.</summary>
	public static float ScreenWidthScaled
	{
		get { return Screen.width; }
	}

	public static Touch[] TouchInputs
	{
		get { return Input.touches; }
	}
}
