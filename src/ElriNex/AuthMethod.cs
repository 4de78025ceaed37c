namespace ElriNex
{
	/// <summary>
	/// How a credential authenticates; the number goes over the wire as "authm".
	/// </summary>
	public enum AuthMethod
	{
		SecretKey = 0,
		EmailAndPassword = 1,
		Facebook = 2,
		GameCenter = 3,
		GooglePlayGames = 4
	}
}
