using System.Text;
using UnityEngine;

/// <summary>
/// Frame-rate display (on the "GUIFps" object): the frames per second averaged over
/// UpdateInterval, and below it the text added with AddText during the frame.
/// </summary>
public class HUDFPS : MonoBehaviour
{
	public float UpdateInterval = 0.5f;

	private float accumulated;
	private int frames;
	private float timeLeft;
	private string fpsText = string.Empty;
	private readonly StringBuilder extraText = new StringBuilder();

	public void Update()
	{
		timeLeft -= Time.deltaTime;
		if (Time.deltaTime > 0f)
		{
			accumulated += Time.timeScale / Time.deltaTime;
			frames++;
		}
		if (timeLeft <= 0f)
		{
			fpsText = frames > 0 ? (accumulated / frames).ToString("F1") + " FPS" : string.Empty;
			timeLeft = UpdateInterval;
			accumulated = 0f;
			frames = 0;
		}
	}

	/// <summary>Adds text shown under the frame rate this frame.</summary>
	public void AddText(string text)
	{
		extraText.Append(text);
	}

	public void OnGUI()
	{
		GUI.Label(new Rect(5f, 5f, 300f, 100f), fpsText + "\n" + extraText);
		extraText.Length = 0;
	}
}
