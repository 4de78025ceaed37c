/*
 * Two read-only static arrays pair country names with two-letter codes by position, so the code at
 * any index belongs to the name at the same index. The arrays hold no logic of their own, and a
 * reader has to index both together to turn a name into its code or back.
 */
namespace ElriNex
{
	/// <summary>
	/// Country names and their ISO 3166-1 alpha-2 codes, in parallel. A name that another contains
	/// comes after it ("Niger" after "Nigeria"), as the first match wins.
	/// </summary>
	public static class CountryArrays
	{
		/// <summary>
		/// The order is roughly alphabetical, but a longer name that contains a shorter one is
		/// placed ahead of it: "Papua New Guinea" sits before "Guinea", "Dominican Republic" before
		/// "Dominica", and "South Sudan" before "Sudan". A new name therefore goes in by that rule,
		/// not only by the alphabet.
		/// </summary>
		public static readonly string[] Names = {
			"Afghanistan", "Albania", "Algeria", "Andorra", "Angola", "Antigua and Barbuda", "Argentina",
			"Armenia", "Australia", "Austria", "Azerbaijan", "Bahamas", "Bahrain", "Bangladesh", "Barbados",
			"Belarus", "Belgium", "Belize", "Benin", "Bhutan", "Bolivia", "Bosnia and Herzegovina",
			"Botswana", "Brazil", "Brunei", "Bulgaria", "Burkina Faso", "Burundi", "Cambodia", "Cameroon",
			"Canada", "Cape Verde", "Central African Republic", "Chad", "Chile", "China", "Colombia",
			"Comoros", "Democratic Republic of the Congo", "Congo", "Costa Rica", "Ivory Coast", "Croatia",
			"Cuba", "Cyprus", "Czech Republic", "Denmark", "Djibouti", "Dominican Republic", "Dominica",
			"Ecuador", "Egypt", "El Salvador", "Equatorial Guinea", "Eritrea", "Estonia", "Ethiopia",
			"Fiji", "Finland", "France", "Gabon", "Gambia", "Georgia", "Germany", "Ghana", "Greece",
			"Grenada", "Guatemala", "Guinea-Bissau", "Papua New Guinea", "Guinea", "Guyana", "Haiti",
			"Honduras", "Hong Kong", "Hungary", "Iceland", "India", "Indonesia", "Iran", "Iraq", "Ireland",
			"Israel", "Italy", "Jamaica", "Japan", "Jordan", "Kazakhstan", "Kenya", "Kiribati",
			"North Korea", "South Korea", "Kuwait", "Kyrgyzstan", "Laos", "Latvia", "Lebanon", "Lesotho",
			"Liberia", "Libya", "Liechtenstein", "Lithuania", "Luxembourg", "Macedonia", "Madagascar",
			"Malawi", "Malaysia", "Maldives", "Mali", "Malta", "Marshall Islands", "Mauritania",
			"Mauritius", "Mexico", "Micronesia", "Moldova", "Monaco", "Mongolia", "Montenegro", "Morocco",
			"Mozambique", "Myanmar", "Namibia", "Nauru", "Nepal", "Netherlands", "New Zealand", "Nicaragua",
			"Nigeria", "Niger", "Norway", "Oman", "Pakistan", "Palau", "Palestine", "Panama", "Paraguay",
			"Peru", "Philippines", "Poland", "Portugal", "Puerto Rico", "Qatar", "Romania", "Russia",
			"Rwanda", "Saint Kitts and Nevis", "Saint Lucia", "Saint Vincent and the Grenadines", "Samoa",
			"San Marino", "Sao Tome and Principe", "Saudi Arabia", "Senegal", "Serbia", "Seychelles",
			"Sierra Leone", "Singapore", "Slovakia", "Slovenia", "Solomon Islands", "Somalia",
			"South Africa", "South Sudan", "Sudan", "Spain", "Sri Lanka", "Suriname", "Swaziland", "Sweden",
			"Switzerland", "Syria", "Taiwan", "Tajikistan", "Tanzania", "Thailand", "East Timor", "Togo",
			"Tonga", "Trinidad and Tobago", "Tunisia", "Turkey", "Turkmenistan", "Tuvalu", "Uganda",
			"Ukraine", "United Arab Emirates", "United Kingdom", "United States", "Uruguay", "Uzbekistan",
			"Vanuatu", "Vatican", "Venezuela", "Vietnam", "Yemen", "Zambia", "Zimbabwe"
		};

		/// <summary>
		/// Each code must keep the same index as its name, so any move in Names needs the same move
		/// here. For example, "PG" follows "GW" and comes before "GN", just as Papua New Guinea
		/// lies between Guinea-Bissau and Guinea. Adding or removing an entry in one array without
		/// the other shifts every later pairing by one.
		/// </summary>
		public static readonly string[] Abbreviations = {
			"AF", "AL", "DZ", "AD", "AO", "AG", "AR", "AM", "AU", "AT", "AZ", "BS", "BH", "BD", "BB", "BY",
			"BE", "BZ", "BJ", "BT", "BO", "BA", "BW", "BR", "BN", "BG", "BF", "BI", "KH", "CM", "CA", "CV",
			"CF", "TD", "CL", "CN", "CO", "KM", "CD", "CG", "CR", "CI", "HR", "CU", "CY", "CZ", "DK", "DJ",
			"DO", "DM", "EC", "EG", "SV", "GQ", "ER", "EE", "ET", "FJ", "FI", "FR", "GA", "GM", "GE", "DE",
			"GH", "GR", "GD", "GT", "GW", "PG", "GN", "GY", "HT", "HN", "HK", "HU", "IS", "IN", "ID", "IR",
			"IQ", "IE", "IL", "IT", "JM", "JP", "JO", "KZ", "KE", "KI", "KP", "KR", "KW", "KG", "LA", "LV",
			"LB", "LS", "LR", "LY", "LI", "LT", "LU", "MK", "MG", "MW", "MY", "MV", "ML", "MT", "MH", "MR",
			"MU", "MX", "FM", "MD", "MC", "MN", "ME", "MA", "MZ", "MM", "NA", "NR", "NP", "NL", "NZ", "NI",
			"NG", "NE", "NO", "OM", "PK", "PW", "PS", "PA", "PY", "PE", "PH", "PL", "PT", "PR", "QA", "RO",
			"RU", "RW", "KN", "LC", "VC", "WS", "SM", "ST", "SA", "SN", "RS", "SC", "SL", "SG", "SK", "SI",
			"SB", "SO", "ZA", "SS", "SD", "ES", "LK", "SR", "SZ", "SE", "CH", "SY", "TW", "TJ", "TZ", "TH",
			"TL", "TG", "TO", "TT", "TN", "TR", "TM", "TV", "UG", "UA", "AE", "GB", "US", "UY", "UZ", "VU",
			"VA", "VE", "VN", "YE", "ZM", "ZW"
		};
	}
}
