using System;

namespace ElriNex
{
	/// @brief
	///		General library localization methods.
	public static class Localization
	{
		/// @brief
		///		Finds the ISO 3166-1 Alpha-3 3-character country code for the specified localized name.
		/// @param locationName
		///		Localized location name. Used to infer the country the player is in by her locale settings. Can be a country name or a language. For example, both "United States" and "en_US" are valid formats.
		public static string ResolveCountryCode (string locationName)
		{			
			int index = 0;
			// Names and Abbreviations are arrays indexed in parallel, and the first name found
			// inside locationName wins, so array order settles overlapping matches. A null
			// locationName throws.
			foreach (string str in CountryArrays.Names) {
				if (locationName.Contains(str)) {
					string countryAbbreviation = CountryArrays.Abbreviations [index];
					return countryAbbreviation;
				}
				index++;
			}
			return null;
		}
	}
}
