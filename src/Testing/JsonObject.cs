using System.Text.Json;

namespace Testing
{
	/// <summary>A parsed JSON object whose fields are read by name, one Get after another.</summary>
	public class JsonObject
	{
		private readonly JsonElement root;

		private JsonObject(JsonElement root)
		{
			this.root = root;
		}

		/// <summary>The object in the text, or null when the text is no JSON object.</summary>
		public static JsonObject Parse(string text)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(text))
				{
					return document.RootElement.ValueKind == JsonValueKind.Object ? new JsonObject(document.RootElement.Clone()) : null;
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		/// <summary>The field as text (null when missing).</summary>
		public JsonObject Get(string name, out string value)
		{
			JsonElement field;
			value = this.root.TryGetProperty(name, out field) ? (field.ValueKind == JsonValueKind.String ? field.GetString() : field.GetRawText()) : null;
			return this;
		}

		/// <summary>The field as a number (0 when missing or not a number).</summary>
		public JsonObject Get(string name, out long value)
		{
			JsonElement field;
			value = this.root.TryGetProperty(name, out field) && field.ValueKind == JsonValueKind.Number ? field.GetInt64() : 0L;
			return this;
		}
	}
}
