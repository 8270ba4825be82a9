/*
 * Wraps a 64-bit value as an identifier that round-trips through dashed hex text and compares by
 * value.
 */
using System;

namespace BellaNo {
	public class Uuid64 : IEquatable<ulong> {
		public Uuid64(ulong input) {
			_uuid = input;
		}

		public Uuid64(string input) {
			_uuid = ParseHex(input);
		}

		public override bool Equals(object obj) {
			if (obj is null) {
				return false;
			}

			if (ReferenceEquals(this, obj)) {
				return true;
			}

			// Exact runtime type must match, so a boxed ulong gives false here.
			return obj.GetType() == this.GetType() && Equals((Uuid64) obj);
		}

		public override int GetHashCode() {
			return _uuid.GetHashCode();
		}

		public static string ToHex(ulong input) {
			byte[] bytes = BitConverter.GetBytes(input);
			// On little-endian machines bytes[7] is most significant, so 1 prints as
			// 0000-0000-0000-0001.
			return $"{bytes[7]:x2}{bytes[6]:x2}-{bytes[5]:x2}{bytes[4]:x2}-{bytes[3]:x2}{bytes[2]:x2}-{bytes[1]:x2}{bytes[0]:x2}";
		}

		private static ulong ParseHex(string hex) {
			// Dashes may sit anywhere; remaining text must be hex fitting 64 bits or Convert
			// throws.
			hex = hex.Replace("-", string.Empty);
			return Convert.ToUInt64(hex, 16);
		}

		public static bool TryParse(string input, out Uuid64 result) {
			result = null;

			try {
				result = new Uuid64(ParseHex(input));
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public string ToHex() {
			return ToHex(_uuid);
		}

		public ulong Toulong() {
			return _uuid;
		}

		public bool Equals(Uuid64 other) {
			return !(other is null) && _uuid == other._uuid;
		}

		public bool Equals(ulong other) {
			return _uuid == other;
		}

		public override string ToString() {
			return this.ToHex();
		}

		public static Uuid64 Zero = new Uuid64(0UL);

		private readonly ulong _uuid;
	}
}
