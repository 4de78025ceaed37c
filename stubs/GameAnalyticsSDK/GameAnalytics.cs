// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): nothing is sent anywhere; design
// events are kept in Events in the order they come, and SettingsGA keeps the build strings.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
	public static class GameAnalytics
	{
		public static readonly List<KeyValuePair<string, float?>> Events = new List<KeyValuePair<string, float?>>();
		public static Settings SettingsGA = new Settings();

		public static void NewDesignEvent(string eventName)
		{
			Events.Add(new KeyValuePair<string, float?>(eventName, null));
		}

		public static void NewDesignEvent(string eventName, float eventValue)
		{
			Events.Add(new KeyValuePair<string, float?>(eventName, eventValue));
		}
	}

	public class Settings
	{
		public string[] Build;
	}
}
