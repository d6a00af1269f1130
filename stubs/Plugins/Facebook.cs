// Stands in for the Facebook Unity SDK (FB, FBResult, FacebookDelegate, HttpMethod, MiniJSON); its calls go to the native host stand-in.
using System.Collections.Generic;
using System.Text.Json;
using Plugins;

/// <summary>The answer to an SDK call: the text the service sent, or an error.</summary>
public class FBResult
{
	public FBResult(string text, string error)
	{
		this.Text = text;
		this.Error = error;
	}

	public string Text { get; private set; }

	public string Error { get; private set; }
}

/// <summary>The SDK's entry: graph requests and canvas payments, answered by the host.</summary>
public static class FB
{
	public sealed class FBCanvas
	{
		/// <summary>Opens the pay dialog for a product URL; the host's answer goes to callback.</summary>
		public void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, Facebook.FacebookDelegate callback)
		{
			FB.Answer(NativeHost.Call("FB", "Pay", product, action, quantity.ToString()), callback);
		}

		public void A(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, Facebook.FacebookDelegate callback) { this.Pay(product, action, quantity, quantityMin, quantityMax, requestId, pricepointId, testCurrency, callback); }
	}

	public static readonly FBCanvas Canvas = new FBCanvas();

	public static FBCanvas B { get { return FB.Canvas; } }

	public static bool IsLoggedIn
	{
		get { return NativeHost.SocialSignedIn; }
	}

	public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback, Dictionary<string, string> formData)
	{
		FB.Answer(NativeHost.Call("FB", "API", query, method.ToString()), callback);
	}

	private static void Answer(string text, Facebook.FacebookDelegate callback)
	{
		if (callback != null)
		{
			callback(string.IsNullOrEmpty(text) ? new FBResult(string.Empty, "no answer") : new FBResult(text, null));
		}
	}
}

namespace Facebook
{
	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST
	}
}

namespace Facebook.MiniJSON
{
	/// <summary>JSON text to plain objects: Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool, null.</summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Json.ToObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dict[property.Name] = Json.ToObject(property.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(Json.ToObject(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long number;
				return element.TryGetInt64(out number) ? (object)number : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			}
			return null;
		}
	}
}
