/*
 * Applies BlurShader to camera frames with a strength scaled between MinKmH and MaxKmH from a
 * value read off the race world. Start disables the component without render texture or shader
 * support and otherwise caches the user config. ApplyEffect passes frames through unchanged when
 * that config is missing or GraphicsFx is off. The material is built lazily, and OnDisable
 * destroys it along with RenderTarget.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ObfuscatorSkipMonoBehaviourAttribute]
public class RadialBlur : ImageEffectBase {
	public int MinKmH;
	
	public int MaxKmH;
	
	public Shader BlurShader;
	
	public RenderTexture RenderTarget;
	
	private Material blurMaterial;
	
	private XmlGameUserConfig userConfig;
	
	public RadialBlur()
	{
		this.MinKmH = 80;
		this.MaxKmH = 150;
	}
	
	public Material BlurMaterial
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
			return;
		}
		if (!this.BlurShader || !this.BlurShader.isSupported)
		{
			base.enabled = false;
		}
		UserConfigManager configManager = State.ar<UserConfigManager>();
		object obj = configManager.Config;
		this.userConfig = (XmlGameUserConfig) obj;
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
		if (this.userConfig == null || !this.userConfig.GraphicsFx)
		{
			return r;
		}
		if (r == null)
		{
			return null;
		}
		if (this.RenderTarget == null || this.RenderTarget.width != r.width || this.RenderTarget.height != r.height)
		{
			UnityEngine.Object.DestroyImmediate(this.RenderTarget);
			this.RenderTarget = new RenderTexture(r.width, r.height, 0);
			this.RenderTarget.hideFlags = HideFlags.HideAndDontSave;
		}
		ModeGameRace raceMode = State.ar<ModeGameRace>();
		// No race, no b(), a replay, or either E() call returning true resets _SpeedScale to 0 and
		// returns the frame unblurred.
		if (raceMode == null || raceMode.RaceWorld == null || raceMode.RaceWorld.b() == null || raceMode.IsReplay || raceMode.RaceWorld.b().E() || ((global::Physics.ISkier) raceMode.RaceWorld.b()).E())
		{
			this.BlurMaterial.SetFloat("_SpeedScale", 0f);
			return r;
		}
		float f = (float) (this.MaxKmH - this.MinKmH);
		// Equal or inverted bounds would give a zero or negative range, so an error is logged and
		// the frame is returned untouched.
		bool flag14 = this.MinKmH >= this.MaxKmH;
		if (flag14)
		{
			Client.Logger.Error("RadialBlur: MinKmh >= MaxKmh", this);
			return r;
		}
		// K() times 3.6, minus MinKmH, is clamped to [0, range] and divided by the range: with the
		// defaults 80 and 150, a product of 115 gives 35/70 = 0.5, and 150 or more gives 1.
		float f_2 = (float) raceMode.RaceWorld.b().K() * 3.6f - (float) this.MinKmH;
		f_2 = (f_2 < 0f) ? 0f : f_2;
		f_2 = (f_2 > f) ? f : f_2;
		f_2 /= f;
		this.BlurMaterial.SetFloat("_SpeedScale", f_2);
		this.RenderTarget.MarkRestoreExpected();
		r.MarkRestoreExpected();
		Graphics.Blit(r, this.RenderTarget, this.BlurMaterial);
		return this.RenderTarget;
	}
}
