using System;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

/// <summary>
/// Country flag sprites by country code, in either case. The flag art is not part of the code, so
/// each country of CountryArrays gets a blank placeholder sprite named after its code; any other
/// code gives null.
/// </summary>
public static class PhocaFlags
{
	static Dictionary<string, Sprite> flags = new Dictionary<string, Sprite>();

	public static Sprite GetCountryFlagSprite(string code)
	{
		if (code == null || !Array.Exists(CountryArrays.Abbreviations, a => string.Equals(a, code, StringComparison.OrdinalIgnoreCase)))
			return null;

		code = code.ToLower();
		Sprite flag;
		if (!flags.TryGetValue(code, out flag) || flag == null)
		{
			flag = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			flag.name = code;
			flags[code] = flag;
		}
		return flag;
	}
}
