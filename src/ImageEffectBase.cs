/*
 * Base for post effects; the default ApplyEffect returns its source unchanged.
 */
using UnityEngine;

public abstract class ImageEffectBase : MonoBehaviour
{
	public virtual RenderTexture ApplyEffect(RenderTexture source)
	{
		return source;
	}
}
