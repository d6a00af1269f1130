using System.Text;

namespace RuntimeFlags
{
	public static class TextEncoder
	{
		/// <summary>
		/// Lower-case hex, two digits a byte: { 0x0a, 0xff } gives "0aff".
		/// </summary>
		public static string ToText(byte[] data)
		{
			StringBuilder text = new StringBuilder(data.Length * 2);
			foreach (byte value in data)
			{
				text.Append(value.ToString("x2"));
			}
			return text.ToString();
		}
	}
}
