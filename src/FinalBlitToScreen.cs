/*
 * Before this camera renders, copies the image effect chain's final texture to the screen (Blit to
 * a null destination), then discards that texture's contents; disables itself where render
 * textures are unsupported.
 */
using UnityEngine;

public class FinalBlitToScreen : MonoBehaviour
{
	public ImageEffectChain ImageEffectChain;

	public void Start()
	{
		if (!SystemInfo.supportsRenderTextures)
		{
			Client.Logger.b("System does not support RenderTextures.", this);
			base.enabled = false;
		}
	}

	public void OnPreRender()
	{
		if (!(this.ImageEffectChain == null) && this.ImageEffectChain.enabled && !(this.ImageEffectChain.TargetTexture == null))
		{
			RenderTexture dest = null;
			Graphics.Blit(this.ImageEffectChain.TargetTexture, dest);
			this.ImageEffectChain.TargetTexture.DiscardContents();
		}
	}
}
