/*
 * Renders the listed cameras into one screen-sized buffer. After rendering, the buffer is passed
 * through each enabled effect in PostFx, and the last result is exposed as TargetTexture for
 * FinalBlitToScreen to show. Update recreates the buffer when the screen size changes and
 * retargets the cameras, and OnDisable points the cameras back at their default target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ImageEffectChain : MonoBehaviour
{
	public List<Camera> Cameras;

	public List<ImageEffectBase> PostFx;

	private RenderTexture targetTexture;

	private RenderTexture buffer;

	public RenderTexture TargetTexture
	{
		get
		{
			return this.targetTexture;
		}
		private set
		{
			this.targetTexture = value;
		}
	}

	public void Start()
	{
		if (!SystemInfo.supportsRenderTextures)
		{
			Client.Logger.b("System does not support RenderTextures.", this);
			base.enabled = false;
		}
	}

	public void OnDisable()
	{
		this.SetCameraTargets(null);
		UnityEngine.Object.DestroyImmediate(this.buffer);
	}

	public void OnDestroy()
	{
		UnityEngine.Object.DestroyImmediate(this.buffer);
	}

	private void SetCameraTargets(RenderTexture target)
	{
		foreach (Camera current in this.Cameras)
		{
			current.targetTexture = target;
		}
	}

	public void Update()
	{
		// The buffer is rebuilt when it is missing or the screen is resized, so it always matches
		// Screen.width by Screen.height with a 16-bit depth buffer.
		if (this.buffer == null || this.buffer.width != Screen.width || this.buffer.height != Screen.height)
		{
			UnityEngine.Object.DestroyImmediate(this.buffer);
			this.buffer = new RenderTexture(Screen.width, Screen.height, 16);
			this.buffer.hideFlags = HideFlags.HideAndDontSave;
			this.SetCameraTargets(this.buffer);
		}
	}

	public void OnPostRender()
	{
		RenderTexture renderTexture = this.buffer;
		if (renderTexture == null)
		{
			return;
		}
		foreach (ImageEffectBase current in this.PostFx)
		{
			if (current.enabled)
			{
				// Each effect receives the previous effect's output; a null result is logged and
				// then passed on to the next enabled effect as it is.
				renderTexture = current.ApplyEffect(renderTexture);
				if (renderTexture == null)
				{
					Client.Logger.Error("Postprocessing effect returned null RenderTexture", null);
				}
			}
		}
		this.TargetTexture = renderTexture;
	}
}
