using System;
using System.Collections.Generic;
using ElriNex;

/// <summary>
/// The game's score list: entries are OurWebScores, and the list keeps what HighscoresManager needs
/// to save it (fileName), fetch it from the server and send the player's best to it.
/// </summary>
public class OurHighScoreList : HighScoreList
{
	// A synced list is fetched again after this many seconds.
	const double serverSyncSeconds = 60;

	public string fileName; // File under the save folder; null for lists kept only in memory.
	public bool sendScores; // Fetched from and sent to the server.
	public bool isFriendList; // Fetched for friends and self only.
	public float minSendImprove; // The player's best is sent again only after it changed this much.
	public int visibleScores; // How many entries are fetched; 0 for the list's capacity.
	public DateTime? serverSyncTime; // When the list was last fetched; null before the first fetch.
	public float? LastSentScore;
	public List<string> friends; // The friend ids of the last fetch.

	[NonSerialized] public bool NeedsSave;
	// The best rank and score of the player of the last added entry, before that entry.
	[NonSerialized] public int? PrevRank;
	[NonSerialized] public float? PrevScore;

	public OurHighScoreList()
	{
	}

	public OurHighScoreList(string name, HighScoreListType type, int maxEntries = 0) : base(name, type, maxEntries)
	{
	}

	public bool NeedsServerSync
	{
		get { return sendScores && (serverSyncTime == null || (Dir.gm.Now - serverSyncTime.Value).TotalSeconds >= serverSyncSeconds); }
	}

	public bool ShouldSendNow
	{
		get
		{
			WebScore best = sendScores ? GetBestEntry(Dir.hsm.EntryId) : null;
			return best != null && (LastSentScore == null || (best.score != LastSentScore.Value && Math.Abs(best.score - LastSentScore.Value) >= minSendImprove));
		}
	}

	public override int? Add(WebScore newEntry)
	{
		OurWebScore entry = newEntry as OurWebScore ?? new OurWebScore(newEntry);
		PrevRank = GetBestIndex(entry.playerId);
		PrevScore = GetBestScore(entry.playerId);
		int? index = base.Add(entry);
		if(index != null)
			NeedsSave = true;
		return index;
	}

	// Drops the entries of players who are no longer friends.
	public void OnFriendsUpdated()
	{
		if(friends != null && Entries.RemoveAll(e => !friends.Contains(e.playerId)) > 0)
			NeedsSave = true;
	}
}
