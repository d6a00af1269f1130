/*
 * Subclasses IabManager once per store. Each turns the billing plugin's product text into a
 * ProductEntry through SplitEscaped and returns null for a malformed entry. The Android and
 * Facebook classes reshape purchase callbacks into a four-element array, "purchase", product id,
 * order id and time, for the base HandlePurchaseResponse. On Android, Initialize loads key bytes
 * from a Base64 public key. Each purchase is then checked by hashing its JSON with SHA-1 and
 * comparing the hash with the tail of the RSA-transformed signature. AttachPlugin on Android and
 * iOS adds the plugin as a child node and makes it BillingPlugin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Client;

public class IabAndroidManager : IabManager
{
	/// <summary>
	/// Key bytes and exponent for RsaVerifier. Both stay null until ConsumeProduct runs from
	/// Initialize.
	/// </summary>
	private byte[] androidPublicKey;

	private byte[] exponent;

	public IabAndroidManager()
	{
	}

	/// <summary>
	/// Needs at least five fields, and Owned is true only when field 4 parses to 1. With exactly
	/// seven fields, field 5 is Base64 purchase JSON and field 6 its signature. Owned is then
	/// replaced by the verification result and also cleared when the JSON productId differs from
	/// field 0.
	/// </summary>
	protected override IabManager.ProductEntry CreateProduct(string productInfo)
	{
		List<string> list = base.SplitEscaped(productInfo);
		IabManager.ProductEntry result = new IabManager.ProductEntry();
		if (list.Count >= 5)
		{
			result.ProductId = list[0];
			result.Description = list[1];
			result.Sku = list[2];
			result.Price = list[3];
			result.Owned = !(global::Client.Logger.ParseInt(list[4], 0, 10) != 1);
			if (list.Count == 7)
			{
				byte[] bytes = Convert.FromBase64String(list[5]);
				string @string = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				string signature = list[6];
				result.Owned = this.VerifyPurchase(@string, signature);
				if (!result.Owned)
				{
					global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "purchase of product " + result.ProductId + " could not be veryified");
				}
				global::Testing.JsonObject jsonObject = global::Testing.JsonObject.Parse(@string);
				if (jsonObject != null)
				{
					string text;
					jsonObject.Get("productId", out text);
					if (result.ProductId != text)
					{
						global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "productId of purchase does not match json data");
						result.Owned = false;
					}
				}
			}
		}
		else
		{
			global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "25");
			return null;
		}
		return result;
	}

	public override void Initialize()
	{
		// Key loading runs only on a real Android build. An empty key returns before
		// base.Initialize, so in that case the base setup never runs.
		if (!Application.isEditor && global::Client.Logger.GetBuildTarget() == MagicBuildTarget.Android)
		{
			string publicKey = global::BuildConfiguration.LicenseKeys.PublicKey;
			if (string.IsNullOrEmpty(publicKey))
			{
				global::Client.Logger.LogError("IabAndroidManager: Android Public Key is null or empty", null);
				return;
			}
			// With IsKeyValid false the key is not usable: purchases then fail their signature check.
			if (global::BuildConfiguration.LicenseKeys.IsKeyValid)
			{
				this.ConsumeProduct(publicKey);
			}
		}
		base.Initialize();
	}

	public override void AttachPlugin()
	{
		base.AttachPlugin();
		global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "IabAndroidManager with AndroidPlugin added");
		IabAndroidPlugin iabAndroidPlugin = State.Get<IabAndroidPlugin>();
		((ControlNode)this).AddChild(iabAndroidPlugin);
		BillingPlugin = iabAndroidPlugin;
	}

	/// <summary>
	/// args[1] is Base64 purchase JSON and args[2] its signature. A failed check reports
	/// ERROR_PURCHASE_NOT_VERIFIED, unparsable JSON reports ERROR_GENERAL, and otherwise productId,
	/// orderId and purchaseTime are forwarded in the four-element shape the base expects.
	/// </summary>
	public override bool HandlePurchaseResponse(string[] args)
	{
		string text = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(args[1]));
		string text2 = args[2];
		global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "purchaseInfo: " + text);
		global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "signature: " + text2);
		if (!this.VerifyPurchase(text, text2))
		{
			global::Client.Logger.LogError(LogCat.IN_APP_PURCHASE, "verification failed", null);
			this.ReportResult(IabManager.IabResult.ERROR_PURCHASE_NOT_VERIFIED);
			return false;
		}
		global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "26");
		global::Testing.JsonObject jsonObject = global::Testing.JsonObject.Parse(text);
		if (jsonObject == null)
		{
			global::Client.Logger.LogError(LogCat.IN_APP_PURCHASE, "failed to parse " + text, null);
			this.ReportResult(IabManager.IabResult.ERROR_GENERAL);
			return false;
		}
		string text3;
		string text4;
		long num;
		jsonObject.Get("productId", out text3).Get("orderId", out text4).Get("purchaseTime", out num);
		string[] array = new string[]
		{
			"purchase",
			text3,
			text4,
			num.ToString()
		};
		return base.HandlePurchaseResponse(array);
	}

	/// <summary>
	/// Copies 256 bytes starting at offset 33 into androidPublicKey and the last three bytes into
	/// exponent. A decoded key shorter than 289 bytes (33 + 256) throws on the array index.
	/// </summary>
	protected void ConsumeProduct(string encodedKey)
	{
		byte[] array = Convert.FromBase64String(encodedKey);
		this.androidPublicKey = new byte[256];
		this.exponent = new byte[3];
		for (int i = 0; i < 256; i++)
		{
			this.androidPublicKey[i] = array[i + 33];
		}
		for (int j = 0; j < this.exponent.Length; j++)
		{
			this.exponent[j] = array[array.Length - this.exponent.Length + j];
		}
	}

	/// <summary>
	/// Hashes the UTF-8 data with SHA-1 and runs the Base64-decoded signature through RsaVerifier
	/// into a block-sized buffer. Only the last 20 bytes of that buffer are compared with the hash,
	/// and every one must match.
	/// </summary>
	protected bool SendPluginMessage(string data, string signature)
	{
		Sha1Hasher sha1Hasher = new Sha1Hasher();
		byte[] array = sha1Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
		byte[] array2 = Convert.FromBase64String(signature);
		RsaVerifier rsaVerifier = new RsaVerifier(new global::BuildConfiguration.RsaKeyValue(this.exponent), new global::BuildConfiguration.RsaKeyValue(this.androidPublicKey), false);
		byte[] array3 = new byte[rsaVerifier.GetBlockSize()];
		rsaVerifier.Transform(array2, 0, array3, 0);
		bool result = true;
		for (int i = 0; i < array.Length; i++)
		{
			result = (result && ((int)array[i] == (int)array3[array3.Length - array.Length + i]));
		}
		return result;
	}

	/// <summary>
	/// An empty data string or an empty signature fails at once with a log entry, before any RSA
	/// work is done.
	/// </summary>
	private bool VerifyPurchase(string data, string signature)
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return true;
		}
		if (string.IsNullOrEmpty(data))
		{
			global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "signed data is empty");
			return false;
		}
		if (string.IsNullOrEmpty(signature))
		{
			global::Client.Logger.LogWarning(LogCat.IN_APP_PURCHASE, "Signature is empty. Check signing of the app and the public key", null);
			return false;
		}
		if (!this.SendPluginMessage(data, signature))
		{
			global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "could not verify signed purchase data");
			return false;
		}
		return true;
	}
}
public class IabFacebookManager : IabManager
{
	public IabFacebookManager()
	{
	}

	/// <summary>
	/// Needs at least six fields. The quantity at index 2 shifts sku, price and owned one place
	/// later than in the Android layout.
	/// </summary>
	protected override IabManager.ProductEntry CreateProduct(string productInfo)
	{
		List<string> list = base.SplitEscaped(productInfo);
		IabManager.ProductEntry result = new IabManager.ProductEntry();
		if (list.Count >= 6)
		{
			result.ProductId = list[0];
			result.Description = list[1];
			result.Quantity = global::Client.Logger.ParseInt(list[2], 0, 10);
			result.Sku = list[3];
			result.Price = list[4];
			result.Owned = !(global::Client.Logger.ParseInt(list[5], 0, 10) != 1);
		}
		else
		{
			global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "27");
			return null;
		}
		return result;
	}

	/// <summary>
	/// args[1] to args[3] are passed through unchanged as product id, transaction id and timestamp,
	/// with no signature step.
	/// </summary>
	public override bool HandlePurchaseResponse(string[] args)
	{
		string text = args[1];
		string text2 = args[2];
		string text3 = args[3];
		global::Client.Logger.Log(LogCat.IN_APP_PURCHASE, "productID = " + text + "transcationID=" + text2 + "timestampe= " + text3);
		string[] array = new string[]
		{
			"purchase",
			text,
			text2,
			text3
		};
		return base.HandlePurchaseResponse(array);
	}
}
public class IabIosManager : IabManager
{
	public IabIosManager()
	{
	}

	/// <summary>
	/// Requires exactly five fields, so a record with extra fields is rejected, unlike the Android
	/// and Facebook versions.
	/// </summary>
	protected override IabManager.ProductEntry CreateProduct(string productInfo)
	{
		List<string> list = base.SplitEscaped(productInfo);
		IabManager.ProductEntry result = new IabManager.ProductEntry();
		if (list.Count == 5)
		{
			result.ProductId = list[0];
			result.Description = list[1];
			result.Sku = list[2];
			result.Price = list[3];
			result.Owned = !(global::Client.Logger.ParseInt(list[4], 0, 10) != 1);
		}
		else
		{
			global::Client.Logger.LogWarning(LogCat.IN_APP_PURCHASE, "27", null);
			return null;
		}
		return result;
	}

	public override void AttachPlugin()
	{
		base.AttachPlugin();
		IabIosPlugin iabIosPlugin = State.Get<IabIosPlugin>();
		((ControlNode)this).AddChild(iabIosPlugin);
		BillingPlugin = iabIosPlugin;
	}
}
