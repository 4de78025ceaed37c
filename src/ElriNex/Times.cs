using System;
using System.Globalization;

namespace ElriNex
{
	/// <summary>
	/// UTC times as the web backend writes them: "yyyy-MM-dd HH:mm:ss".
	/// </summary>
	public static class Times
	{
		public const string UTCFormat = "yyyy-MM-dd HH:mm:ss";

		public static DateTime? ParseUTCDateTime(string s)
		{
			DateTime dt;
			if (s != null && DateTime.TryParseExact(s, UTCFormat, CultureInfo.InvariantCulture,
				DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dt))
				return dt;
			return null;
		}

		public static string FormatUTCDateTime(DateTime time)
		{
			if (time.Kind == DateTimeKind.Local)
				time = time.ToUniversalTime();
			return time.ToString(UTCFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// yyyyMMdd, the day part of the super skill keys.
		/// </summary>
		public static string FormatAsShortDate(DateTime time)
		{
			return time.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}

		public static int GetDayOfYear(DateTime time)
		{
			return time.DayOfYear;
		}

		/// <summary>
		/// The ISO 8601 week number, weeks starting on Monday.
		/// </summary>
		public static int GetWeekNumber(DateTime time)
		{
			DayOfWeek day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(time);
			if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
				time = time.AddDays(3);
			return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		/// <summary>
		/// 0 for Monday through 6 for Sunday, as the league week counts its days.
		/// </summary>
		public static int GetDayOfWeek(DateTime time)
		{
			return ((int) time.DayOfWeek + 6) % 7;
		}
	}
}
