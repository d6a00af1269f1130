using System.Collections.Generic;
using ProtoBuf;

namespace BuildConfiguration
{
	/// <summary>
	/// A value that may be unset (like a nullable, for any T). Compared with a plain value it is
	/// equal only when set to that value; read as a plain value, an unset one gives default(T).
	/// </summary>
	[ProtoContract]
	public struct OptionalValue<T>
	{
		[ProtoMember(1)]
		private T value;

		[ProtoMember(2)]
		private bool isSet;

		public bool IsSet
		{
			get { return this.isSet; }
		}

		public bool HasValue
		{
			get { return this.isSet; }
		}

		public T Value
		{
			get { return this.value; }
		}

		public bool a() { return this.IsSet; }

		public T Get()
		{
			return this.value;
		}

		public T C() { return this.Get(); }

		public void Set(T newValue)
		{
			this.value = newValue;
			this.isSet = true;
		}

		public void Clear()
		{
			this.value = default(T);
			this.isSet = false;
		}

		public static implicit operator OptionalValue<T>(T newValue)
		{
			OptionalValue<T> result = new OptionalValue<T>();
			result.Set(newValue);
			return result;
		}

		public static implicit operator T(OptionalValue<T> optional)
		{
			return optional.value;
		}

		public static bool operator ==(OptionalValue<T> optional, T other)
		{
			return optional.isSet && EqualityComparer<T>.Default.Equals(optional.value, other);
		}

		public static bool operator !=(OptionalValue<T> optional, T other)
		{
			return !(optional == other);
		}
	}
}
