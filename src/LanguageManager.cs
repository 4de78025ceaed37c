using System.Collections.Generic;
using System.IO;
using ElriNex;

/// <summary>
/// Holds the current language and the translation tables. The tables are read once from the
/// translations file shipped in the game: a header row "key, en, fi …" and then one key per row
/// with its text in each language, tab separated ("\n" in a text is a line break). A language
/// without a text for a key falls back to English, and a key without an English text to itself.
/// </summary>
public class LanguageManager : Singleton<LanguageManager>
{
	public string language;

	static Dictionary<string, Dictionary<string, string>> tables;

	public void ChangeLanguage(string languageCode)
	{
		SLog.d("LanguageManager::ChangeLanguage - " + language + " -> " + languageCode);
		language = languageCode;
	}

	/// <summary>
	/// The text of key in the given language.
	/// </summary>
	public static string GetText(string languageCode, string key)
	{
		if (tables == null)
			tables = LoadTables();

		Dictionary<string, string> table;
		string text;
		if (languageCode != null && tables.TryGetValue(languageCode, out table) && table.TryGetValue(key, out text))
			return text;
		if (tables.TryGetValue("en", out table) && table.TryGetValue(key, out text))
			return text;
		return key;
	}

	static Dictionary<string, Dictionary<string, string>> LoadTables()
	{
		var result = new Dictionary<string, Dictionary<string, string>>();
		using (Stream stream = typeof(LanguageManager).Assembly.GetManifestResourceStream("translations.tsv"))
		using (StreamReader reader = new StreamReader(stream))
		{
			string[] languages = reader.ReadLine().Split('\t');
			for (int i = 1; i < languages.Length; i++)
				result[languages[i]] = new Dictionary<string, string>();

			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string[] cells = line.Split('\t');
				for (int i = 1; i < cells.Length && i < languages.Length; i++)
				{
					if (cells[i].Length > 0)
						result[languages[i]][cells[0]] = cells[i].Replace("\\n", "\n");
				}
			}
		}
		return result;
	}
}
