/*
 * Blits each incoming camera frame into a persistent render texture through a material built from
 * BlurShader. Start disables the component when render textures or the shader are unsupported. The
 * material is created lazily, and OnDisable destroys it along with RenderTarget. ApplyEffect keeps
 * RenderTarget matched to the frame size, optionally softens it through a quarter-size copy, then
 * blends the new frame into it.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ObfuscatorSkipMonoBehaviourAttribute]
public class MotionBlur : ImageEffectBase
{
	public bool ExtraBlur;
	
	public Shader BlurShader;
	
	public float BlurAmount = 0.8f;
	
	public RenderTexture RenderTarget;
	
	private Material blurMaterial;
	
	protected Material BlurMaterial
	{
		get
		{
			if (this.blurMaterial == null)
			{
				this.blurMaterial = new Material(this.BlurShader);
				this.blurMaterial.hideFlags = HideFlags.HideAndDontSave;
			}
			return this.blurMaterial;
		}
	}
	
	public void Start()
	{
		bool supportsRenderTextures = SystemInfo.supportsRenderTextures;
		if (!supportsRenderTextures)
		{
			base.enabled = false;
		}
		else if (!this.BlurShader || !this.BlurShader.isSupported)
		{
			base.enabled = false;
		}
	}
	
	public void OnDisable()
	{
		bool flag = this.blurMaterial != null;
		if (flag)
		{
			UnityEngine.Object.DestroyImmediate(this.blurMaterial);
		}
		bool flag_5 = this.RenderTarget != null;
		if (flag_5)
		{
			UnityEngine.Object.DestroyImmediate(this.RenderTarget);
		}
	}
	
	public override RenderTexture ApplyEffect(RenderTexture r)
	{
		if (r == null)
		{
			return null;
		}
		// Recreated on first use or on a frame size change, and seeded with a plain copy of the
		// frame so the first blend has the current image to work from.
		if (this.RenderTarget == null || this.RenderTarget.width != r.width || this.RenderTarget.height != r.height)
		{
			UnityEngine.Object.DestroyImmediate(this.RenderTarget);
			this.RenderTarget = new RenderTexture(r.width, r.height, 0);
			this.RenderTarget.hideFlags = HideFlags.HideAndDontSave;
			Graphics.Blit(r, this.RenderTarget);
		}
		bool flag5 = this.ExtraBlur;
		if (flag5)
		{
			// Shrinking to a quarter of each dimension and back, for example 1280x720 through
			// 320x180, softens the stored image before the blend.
			RenderTexture renderTexture = RenderTexture.GetTemporary(r.width / 4, r.height / 4, 0);
			this.RenderTarget.MarkRestoreExpected();
			Graphics.Blit(this.RenderTarget, renderTexture);
			Graphics.Blit(renderTexture, this.RenderTarget);
			RenderTexture.ReleaseTemporary(renderTexture);
		}
		// BlurAmount is clamped to [0, 0.92] and written back, so _AccumOrig stays between 0.08
		// and 1; the default 0.8 gives 0.2.
		this.BlurAmount = Mathf.Clamp(this.BlurAmount, 0f, 0.92f);
		this.BlurMaterial.SetTexture("_MainTex", this.RenderTarget);
		this.BlurMaterial.SetFloat("_AccumOrig", 1f - this.BlurAmount);
		this.RenderTarget.MarkRestoreExpected();
		r.MarkRestoreExpected();
		Graphics.Blit(r, this.RenderTarget, this.BlurMaterial);
		return this.RenderTarget;
	}
}
