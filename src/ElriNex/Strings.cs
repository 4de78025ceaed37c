using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ElriNex
{
	public static class Strings
	{
		const string alphaNum = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		static readonly Random random = new Random();

		public static bool IsNullOrEmpty(this string s)
		{
			return String.IsNullOrEmpty(s);
		}

		public static string[] Split(string s, string separator)
		{
			return Split(s, new string[] { separator });
		}

		public static string[] Split(string s, string[] separators)
		{
			if (s == null)
				return new string[0];
			return s.Split(separators, StringSplitOptions.None);
		}

		public static string Join<T>(string separator, IEnumerable<T> items)
		{
			return Join(separator, items, null, false);
		}

		/// <summary>
		/// lastSeparator, when given, stands before the last item ("a, b or c"); skipEmpty leaves out
		/// null and empty items.
		/// </summary>
		public static string Join<T>(string separator, IEnumerable<T> items, string lastSeparator, bool skipEmpty)
		{
			if (items == null)
				return String.Empty;
			List<string> parts = new List<string>();
			foreach (T item in items) {
				string part = item == null ? String.Empty : item.ToString();
				if (skipEmpty && part.Length == 0)
					continue;
				parts.Add(part);
			}
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < parts.Count; i++) {
				if (i > 0)
					sb.Append(i == parts.Count - 1 && lastSeparator != null ? lastSeparator : separator);
				sb.Append(parts[i]);
			}
			return sb.ToString();
		}

		public static string RandomAlphaNum(int length)
		{
			char[] chars = new char[length];
			lock (random) {
				for (int i = 0; i < length; i++)
					chars[i] = alphaNum[random.Next(alphaNum.Length)];
			}
			return new string(chars);
		}

		/// <summary>
		/// A time-based unique id as PHP's uniqid() makes it: 8 hex digits of seconds and 5 of
		/// microseconds.
		/// </summary>
		public static string PhpUniqid()
		{
			long micros = (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / 10;
			return (micros / 1000000).ToString("x8") + (micros % 1000000).ToString("x5");
		}

		public static bool IsValidEmail(string email)
		{
			return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// SQL LIKE: '%' matches any run of characters, '_' any one character.
		/// </summary>
		public static bool SqlLike(string pattern, string value)
		{
			if (pattern == null || value == null)
				return false;
			string regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
			return Regex.IsMatch(value, regex, RegexOptions.Singleline);
		}

		/// <summary>
		/// A debug string of a value, with lists and dictionaries written out; multiline puts each
		/// entry on its own line.
		/// </summary>
		public static string Dump(this object o, bool multiline = false)
		{
			StringBuilder sb = new StringBuilder();
			Dump(o, multiline, sb);
			return sb.ToString();
		}

		static void Dump(object o, bool multiline, StringBuilder sb)
		{
			string sep = multiline ? ",\n" : ", ";
			if (o == null) {
				sb.Append("null");
			} else if (o is string) {
				sb.Append('"').Append(o).Append('"');
			} else if (o is IDictionary) {
				sb.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in (IDictionary) o) {
					if (!first)
						sb.Append(sep);
					first = false;
					Dump(e.Key, multiline, sb);
					sb.Append(": ");
					Dump(e.Value, multiline, sb);
				}
				sb.Append('}');
			} else if (o is IEnumerable) {
				sb.Append('[');
				bool first = true;
				foreach (object e in (IEnumerable) o) {
					if (!first)
						sb.Append(sep);
					first = false;
					Dump(e, multiline, sb);
				}
				sb.Append(']');
			} else {
				sb.Append(Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}
}
