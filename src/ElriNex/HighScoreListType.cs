namespace ElriNex
{
	/// <summary>
	/// HighScoresList keeps every entry; RankingList keeps each player's best entry only.
	/// </summary>
	public enum HighScoreListType
	{
		HighScoresList,
		RankingList
	}
}
