using System;
using System.Globalization;

namespace i
{
	/// <summary>
	/// Reads a record list the server sends in one result: fields separated by ';' (a field may be a
	/// whole record such as "(1,a,b)"). MoveNext tells whether a field is left; each Read takes the
	/// next one.
	/// </summary>
	public class RecordReader
	{
		public const char Separator = ';';

		private readonly string[] fields;

		private int position;

		public RecordReader(ref string text)
		{
			this.fields = string.IsNullOrEmpty(text) ? new string[0] : text.Split(RecordReader.Separator);
		}

		public bool MoveNext()
		{
			return this.position < this.fields.Length;
		}

		public string ReadString()
		{
			if (this.position >= this.fields.Length)
			{
				return string.Empty;
			}
			return this.fields[this.position++];
		}

		public int ReadInt()
		{
			int value;
			int.TryParse(this.ReadString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			return value;
		}
	}
}
