// Stand-in for Unity's PlayerPrefs: string values kept in playerprefs.json under Application.persistentDataPath (written at the end of each frame).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Only strings are kept, in one JSON file that Flush writes once something changed; Drop
	/// forgets unsaved values without writing them.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> prefs;
		static bool dirty;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, string> Prefs
		{
			get
			{
				if (prefs == null)
					prefs = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
				return prefs;
			}
		}

		public static void SetString(string key, string value) { Prefs[key] = value; dirty = true; }
		public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out var s) ? s : defaultValue; }

		internal static void Flush()
		{
			if (!dirty || prefs == null)
				return;
			dirty = false;
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(prefs));
		}

		internal static void Drop()
		{
			prefs = null;
			dirty = false;
		}
	}
}
