// DALTETEC string helpers: numbers written with thousands separators, or shortened with K / M.
using System.Globalization;

namespace DALTETEC.Core
{
	public static class StringUtils
	{
		public static string FormatGroupSeparator(this int value)
		{
			return FormatGroupSeparator((long)value);
		}

		public static string FormatGroupSeparator(this long value)
		{
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}

		public static string FormatGroupSeparator(this ulong value)
		{
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}

		public static string FormatGroupSeparatorMK(this ulong value, string format)
		{
			if (value >= 1000000)
				return (value / 1000000.0).ToString(format, CultureInfo.InvariantCulture) + "M";
			if (value >= 1000)
				return (value / 1000.0).ToString(format, CultureInfo.InvariantCulture) + "K";
			return FormatGroupSeparator(value);
		}

		public static string FormatGroupSeparatorMK(this long value, string format)
		{
			if (value >= 1000000 || value <= -1000000)
				return (value / 1000000.0).ToString(format, CultureInfo.InvariantCulture) + "M";
			if (value >= 1000 || value <= -1000)
				return (value / 1000.0).ToString(format, CultureInfo.InvariantCulture) + "K";
			return FormatGroupSeparator(value);
		}
	}
}
