// Stand-in for the Zenmetor framework's Zenmetor.RuntimeDataProtection.Encrypted<T>: holds a value (in the clear),
// converts to and from T, and goes through XmlSerializer as <field><Value>v</Value></field>.
using System;

namespace Zenmetor.RuntimeDataProtection
{
	[Serializable]
	public class Encrypted<T>
	{
		public Encrypted()
		{
		}

		public Encrypted(T value)
		{
			Value = value;
		}

		public T Value { get; set; }

		public static implicit operator T(Encrypted<T> encrypted)
		{
			return encrypted == null ? default(T) : encrypted.Value;
		}

		public static implicit operator Encrypted<T>(T value)
		{
			return new Encrypted<T>(value);
		}

		public override string ToString()
		{
			return Value == null ? string.Empty : Value.ToString();
		}
	}
}
