global using Valrotec;
using System;
using ElriNex;
using UnityEngine;

namespace Valrotec
{
/// <summary>
/// Translation and formatting helpers. The namespace is imported for every file of the game, so
/// the bare name OurTools and the alias Valrotec.OurTools are this one class.
/// </summary>
public static class OurTools
{
	/// <summary>
	/// The text of key in the current language, with args put in its {0}, {1} … places.
	/// </summary>
	public static string Translate(this string key, params object[] args)
	{
		string text = LanguageManager.GetText(Dir.lm != null ? Dir.lm.language : null, key);
		return args.Length > 0 ? string.Format(text, args) : text;
	}

	public static string RandomSelectTranslated(params string[] keys)
	{
		return Translate(keys.RandomSelect());
	}

	/// <summary>
	/// "2d 5h" for a day or more, otherwise "h:mm:ss".
	/// </summary>
	public static string FormatTimespanShort(TimeSpan ts)
	{
		return ts.Days > 0 ? ts.Days + "d " + ts.Hours + "h" : ts.ToString(@"h\:mm\:ss");
	}

	public static void SetAlpha(this SpriteRenderer spriteRenderer, float alpha)
	{
		Color color = spriteRenderer.color;
		color.a = alpha;
		spriteRenderer.color = color;
	}
}
}
