// Stand-in for the maker's Alnotor.DataCollection library, which can't be had: only the members
// that src/ calls.
using System;
using System.Globalization;

namespace Alnotor.DataCollection
{
	public static class Convertion
	{
		/// <summary>
		/// Converts value to type with the invariant culture; throws where it can't.
		/// </summary>
		public static object Convert(object value, Type type)
		{
			if (type == null || value == null || type.IsInstanceOfType(value))
				return value;
			// An empty string gives the type's default, so a missing int default reads as 0.
			if (type.IsValueType && value is string && ((string)value).Length == 0)
				return Activator.CreateInstance(type);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}
	}
}
