using System;
using System.IO;

namespace Api.Requests
{
	// Other names the code calls the codec members by.
	public partial class NicknameCodec
	{
		public string AESEncrypt(string text) { return this.Encode(text); }

		public string AESDecrypt(string text) { return this.Decode(text); }
	}

	public partial class InventorySerializer
	{
		public T A<T>(string text) where T : class { return this.Deserialize<T>(text); }

		public string A() { return this.GetPlayerId(); }

		/// <summary>Serialize by the value's own type (protobuf, enciphered, Base64).</summary>
		public string A(object value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				ProtoBuf.Meta.RuntimeTypeModel.Default.Serialize(stream, value);
				return Convert.ToBase64String(this.deviceAndPlayerBasedSecure.encryptionManager.Encrypt(stream.ToArray(), 0));
			}
		}
	}
}
