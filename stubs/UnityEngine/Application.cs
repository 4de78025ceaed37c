// Stand-in for Unity's Application, Screen, SystemInfo and their enums: a folder for saves set by the start, OpenURL printed and recorded,
// Quit read by the loop, CaptureScreenshot writing a (blank) PNG.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }

	public static class Application
	{
		static string dataPath;
		public static List<string> openedUrls = new List<string>();
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static int targetFrameRate = -1;

		// The folder for saves, PlayerPrefs and screenshots; the start sets it (default: ./persistent).
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
					dataPath = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set
			{
				PlayerPrefs.Flush();
				PlayerPrefs.Drop();
				dataPath = value;
			}
		}

		public static void OpenURL(string url)
		{
			openedUrls.Add(url);
			Console.WriteLine("OpenURL: " + url);
		}

		public static void Quit() { Engine.QuitRequested = true; }

		public static void CaptureScreenshot(string filename, int superSize)
		{
			var path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
			File.WriteAllBytes(path, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
		}
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
		public static float dpi = 160;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}
}
