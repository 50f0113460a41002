// A replacement for the Small Basic library (Microsoft.SmallBasic.Library), which no registry
// serves, with only what the game calls. A Primitive holds text (a number is kept as its text)
// or an array; one that was never set is empty.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SmallBasic.Library
{
#pragma warning disable 660, 661
	public struct Primitive
	{
		private readonly string text;
		private readonly Dictionary<string, Primitive> array;

		private Primitive(string text, Dictionary<string, Primitive> array)
		{
			this.text = text;
			this.array = array;
		}

		public static implicit operator Primitive(string text) => new Primitive(text, null);

		public static implicit operator Primitive(double number) => new Primitive(number.ToString("R", CultureInfo.InvariantCulture), null);

		private static Primitive Of(bool value) => value ? "True" : "False";

		private bool IsNumber(out double number) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);

		internal double Number => IsNumber(out double number) ? number : 0;

		// A number is an index by its value, so 2 made by += and by Math.Floor find the same entry.
		private string Key => IsNumber(out double number) ? ((Primitive)number).text : ToString();

		public override string ToString() => text ?? "";

		public static Primitive operator +(Primitive a, Primitive b) => a.Number + b.Number;

		public static Primitive operator -(Primitive a, Primitive b) => a.Number - b.Number;

		public static Primitive operator *(Primitive a, Primitive b) => a.Number * b.Number;

		public static Primitive operator /(Primitive a, Primitive b) => a.Number / b.Number;

		public static Primitive operator -(Primitive a) => -a.Number;

		public static Primitive operator <(Primitive a, Primitive b) => Of(a.Number < b.Number);

		public static Primitive operator >(Primitive a, Primitive b) => Of(a.Number > b.Number);

		public static Primitive operator <=(Primitive a, Primitive b) => Of(a.Number <= b.Number);

		public static Primitive operator >=(Primitive a, Primitive b) => Of(a.Number >= b.Number);

		public static Primitive operator ==(Primitive a, Primitive b) => Of(a.IsNumber(out double x) && b.IsNumber(out double y) ? x == y : string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase));

		public static Primitive operator !=(Primitive a, Primitive b) => Of(!ConvertToBoolean(a == b));

		public static Primitive op_And(Primitive a, Primitive b) => Of(ConvertToBoolean(a) && ConvertToBoolean(b));

		public static Primitive op_Or(Primitive a, Primitive b) => Of(ConvertToBoolean(a) || ConvertToBoolean(b));

		public static bool ConvertToBoolean(Primitive value) => string.Equals(value.text, "True", StringComparison.OrdinalIgnoreCase);

		public static Primitive GetArrayValue(Primitive array, Primitive index)
		{
			return array.array != null && array.array.TryGetValue(index.Key, out Primitive value) ? value : new Primitive();
		}

		// Arrays are values: setting an entry gives a new array and leaves the old one as it was.
		public static Primitive SetArrayValue(Primitive value, Primitive array, Primitive index)
		{
			Dictionary<string, Primitive> entries = array.array == null
				? new Dictionary<string, Primitive>(StringComparer.OrdinalIgnoreCase)
				: new Dictionary<string, Primitive>(array.array, StringComparer.OrdinalIgnoreCase);
			entries[index.Key] = value;
			return new Primitive(null, entries);
		}
	}
}
