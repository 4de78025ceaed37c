/// @file
/// @brief
///		Contains a class that resembles a High Score List for a single type of game board.
using UnityEngine;
using System;
using System.Collections.Generic;

namespace ElriNex
{
	/// @brief
	///		Holds a high score list, that can support ordering ascending descending, and be of types listing only one score per player id.
	/// @details
	///		Provides an implementation of a high-score-list interface that abstracts away the request/response model of the web to a high-score-list facade. This allows for a player to submit scores even when not connected to the internet, and provides an implementation-independent way of querying scores.
	/// 
	/// 	@note
	/// 		It is recommended to only have a caching strategy to keep lacally-made changes, just for a single board. Expection to the above statement is when the list has maxEntries set and only one score per player (Identity-mode), as this means the list is representitive of most up to date high scores for the current user.
	/// 
	///		@note
	///			Single threaded. Only to be used from a single thread/context. Can be easily extended to be made thread safe, however locking is an expensive operation on slow mobile devices, and it's not beneficial to many usage scenarios of this class.
	public class HighScoreList
	{
		/// @brief Specifies what type of sorting operation to do for this high score list.
		public enum SortOrder
		{
			/// <summary>
			/// Higher values rank first, so index 0 is the best score.
			/// </summary>
			Descending,		// Most favorable is first.
			/// <summary>
			/// Lower values rank first, as with completion times; index 0 is still the best entry.
			/// </summary>
			Ascending		// Most favorable is last.
		}

		/// @brief
		///		Name of this high score list.
		public string listName;

		/// @brief
		///		Creates and empty high score list, listing descending and with list type.
		public HighScoreList()
		{
			// This constructor sets no MaxEntries, so it stays 0, which means no limit. Setting
			// ListType and Ordering on an empty list triggers no re-add.
			Entries = new List<WebScore>();

			ListType = HighScoreListType.HighScoresList;
			Ordering = SortOrder.Descending;
		}

		/// @brief
		///		Creates and empty high score list with specified specifications.
		public HighScoreList(string listName, HighScoreListType listType, int maxEntries)
		{
			Entries = new List<WebScore>();
			this.listName = listName;
			// Ordering is left at its default value, Descending.
			ListType = listType;
			// This goes through the setter, which trims only when existing entries exceed a
			// positive value.
			MaxEntries = maxEntries;
		}
		
		/// @brief
		///		Copies specifications and runs new entries on a filter. Only filtered matching proceed to new list.
		public HighScoreList(HighScoreList o, WebScoresFilter addFilter)
		{
			Entries = new List<WebScore>();
			
			listName = o.listName;
			// Backing fields are copied directly so the property setters do not re-add or trim
			// while the list is empty.
			_listType = o._listType;
			_maxEntries = o._maxEntries;
			_ordering = o._ordering;
			_scoresKeepStart = o._scoresKeepStart;
			_scoresKeepEnd = o._scoresKeepEnd;

			for(int i=0; i<o.Entries.Count;i++) {
				WebScore entry = o.Entries[i];
				if( addFilter.Matches(entry)) {
					// Each entry goes through Add, so the date window, ranking rule and MaxEntries
					// apply again to the copied entries.
					Add(entry);
				}
			}
		}

		/// @brief
		///		Creates a deep copy of a High Score List.
		/// @param o
		///		HighScoreList object to copy from. Does not take ownership of the object, and the created object has its own entries.
		public HighScoreList(HighScoreList o)
		{
			// The new list is separate, but the WebScore objects inside are shared with the
			// source.
			this.Entries = new List<WebScore>(o.Entries);
			
			this.listName = o.listName;
			this._listType = o._listType;
			this._maxEntries = o._maxEntries;
			this._ordering = o._ordering;
			this._scoresKeepStart = o._scoresKeepStart;
			this._scoresKeepEnd = o._scoresKeepEnd;
		}
		
		/// @brief
		///		Each local high score. May be null if no local high scores exist.
		public List<WebScore> Entries { get; set; }


		/// @brief
		///		Specifies the sorting order of the high cores stored in this list.
		/// @details
		///		Ordering affects all behaviour. Specifically adding entries and retrieving entries by rank are affected in a big way. Changing this value will re-sort the already added entries.
		/// @details
		///		- SortOrder.Descending
		///			- Used for the typical Arcade game.
		///			- Top-score is first in list. Lowest is last in list.
		///			- Adding entries will insert them in descending order.
		///		- SortOrder.Ascending
		///			- Used for scores such as game solution times.
		///			- Top-score is last in list. Lowest is first in list.
		///			- Adding entries will insert them in ascending order.
		public SortOrder Ordering {
			get { return _ordering; }
			set {
				// The field is assigned before re-adding because Add reads Ordering to pick each
				// insertion point.
				_ordering = value;
				ReAddEntries();
			}
		}
		[SerializeField]
		private SortOrder _ordering;
		
		/// @brief
		///		Specifies the list type of the high score list; either typical list of high scores or rankings list.
		/// @details
		///		Changes to ListType does not affect already added entries, unless a change from HighScoresList to RankingList. Setting list type to the same value as previous is allowed, and will have no effect.
		///		- HighScoreListType.HighScoresList
		///			- A game board like the Asteroids game.
		///			- Each player can be listed several times.
		///		- HighScoreListType.RankingList
		///			- The "True High score".
		///			- Only each player's best score is represented in the list.
		///			- Used to keep track of ranking order.
		public HighScoreListType ListType {
			get { return _listType; }
			set {
				// Returning early on the same value avoids a needless re-add.
				if( _listType == value ) {
					return;
				}
				_listType = value;
				// Only a switch to RankingList has to drop duplicate players. Switching back keeps
				// the entries as they are.
				if( _listType == HighScoreListType.RankingList ) {
					ReAddEntries();
				}
			}
		}
		[SerializeField]
		private HighScoreListType _listType;

		/// @brief
		///		The maximum amount of entries this list will only retain and keep for further usage. Once exceeded, worst scores are removed. Value of zero means no upper bound for number of entries in this list.
		///		If just one entry per player id is allowed (see ListType) and this value is set, then this list will contain the full aggregated top global high scores list for the game.
		public int MaxEntries {
			get { return _maxEntries; }
			set {
				// Zero or a negative value removes nothing. Only a positive value trims.
				if(value > 0 ) {
					// The worst scores sit at the end in both orderings, so the list is cut from
					// the back. For example, 12 entries with a value of 10 removes indexes 10 and
					// 11.
					if(Entries.Count > value) {
						// Trim away worst scores.
						Entries.RemoveRange(value,Entries.Count-value);
					}
				}
				_maxEntries = value;
			}
		}
		[SerializeField]
		private int _maxEntries;

		/// @brief
		///		The earliest DateTime this high score list instance keeps track of. Setting this value non-null means any older stored scores will be ignored. Narrowing this date will result in a request to add already added entries again.
		/// @details
		///		Setting this value to a none-null value remove that must lower that value to be removed from the current entries right away, and prevents further entries with a lesser date value.
		public DateTime? ScoresKeepStart {
			get { return _scoresKeepStart; }
			set {
				DateTime? oldValue = _scoresKeepStart;
				_scoresKeepStart = value;
				if( value != null ) {
					// The list is refiltered only when the window narrows, meaning a later start.
					// Widening it cannot bring back entries that were already dropped.
					if( oldValue == null || oldValue.Value < value.Value ) {
						ReAddEntries();
					}
				}
			}
		}
		[SerializeField]
		private DateTime? _scoresKeepStart;

		/// @brief
		///		The last DateTime this high score list instance keeps track of. Setting this value non-null means any newer stored scores will be ignored. Narrowing (decreasing) this date will result in a request to re-add already added entries again.
		/// @details
		///		Setting this value to a none-null value remove that must higher than value to be removed from the current entries right away, and prevents further entries with a larger date value.
		public DateTime? ScoresKeepEnd {
			get { return _scoresKeepEnd; }
			set {
				DateTime? oldValue = _scoresKeepEnd;
				_scoresKeepEnd = value;
				if( value != null ) {
					// Refiltering happens only for an earlier end; a later end or null leaves the
					// entries as they are.
					if( oldValue == null || oldValue.Value > value.Value ) {
						ReAddEntries();
					}
				}
			}
		}
		[SerializeField]
		private DateTime? _scoresKeepEnd;

		/// @brief
		///		Re-adds already present entries back. This is useful after changing ordering, capacity limits etc. Current entries remain until added again in their new context.
		private void ReAddEntries ()
		{
			if( Entries.Count == 0) {
				// It's a newly created list or the entries are recently cleared. No need to do anything.
				return;
			}
			
			// Setup for clearing and re-adding. But keep our old entries around.
			List<WebScore> copyEntries = Entries;
			Entries = new List<WebScore>();
			
			// Re-add all old entries.
			foreach(WebScore entry in copyEntries) {
				Add (entry);
			}
		}

		/// @brief
		///		Clears high scores list from all entries. Does not affect web high score list.
		public void Clear()
		{
			Entries.Clear();
		}
		
		/// @brief
		///		Gets the count of entries in this high score list.
		public int Count {
			get {
				return Entries.Count;
			}
		}

		/// @brief
		///		Counts the number of unique player ids exist in this high score list.
		public int PlayerCount {
			get {
				Dictionary<string,int> playerIds = new Dictionary<string,int> ();
				
				for (int index = 0; index < Entries.Count; index++) {
					// The dictionary only serves as a set of ids; the counts it keeps are never
					// read.
					if( !playerIds.ContainsKey(Entries[index].playerId)) {
						playerIds[Entries[index].playerId] = 1;
					} else {
						playerIds[Entries[index].playerId] ++;
					}
				}
				return playerIds.Keys.Count;
			}
		}

		/// @brief
		///		Finds the best score by the player id.
		/// @param playerId
		///		Player id to search for.
		/// @return
		///		The found high score. Null if not found.
		/// @details
		///		Linearly searches the list for the player local high score.
		public float? GetBestScore(string playerId)
		{
			// Entries are sorted best-first, so the first match is this player's best score.
			foreach (WebScore score in Entries) {
				if(score.playerId.CompareTo(playerId) == 0) {
					return score.score;
				}
			}
			return null;
		}

		/// @brief
		///		Finds the best score index by the player id.
		/// @param playerId
		///		Player id to search for.
		/// @return
		///		The found high score index. Null if not found.
		/// @details
		///		Linearly searches the list for the player local high score.
		public int? GetBestIndex(string playerId)
		{
			for (int index = 0; index < Entries.Count; index++) {
				// CompareTo throws when an entry has a null playerId. Add rejects null ids, but
				// entries assigned straight to Entries are not checked.
				if( Entries[index].playerId.CompareTo(playerId) == 0) {
					return index;
				}
			}
			return null;
		}

		/// @brief
		///		Gets the rank of the specified player's best score.
		/// @param playerId
		///		The player id.
		/// @return
		///		0-based rank, 0 being best. Null if no matches in the list.
		public int? GetRank(string playerId)
		{			
			List<string> orderedPlayerIds = new List<string> ();

			// The loop counts distinct players seen before this player's first entry. For example,
			// ids A, A, B, C puts C at rank 2.
			for (int index = 0; index < Entries.Count; index++) {
				if ( Entries[index].playerId == playerId) {
					// This returns before the player is added to the list, so a player's own
					// earlier entries cannot be counted.
					return orderedPlayerIds.Count;
				}
				if( !orderedPlayerIds.Contains( Entries[index].playerId)) {
					orderedPlayerIds.Add( Entries[index].playerId );
				}
			}
			return null;
		}

		/// @brief
		///		Gets the index of an entry.
		/// @param entry
		///		The index of this entry, as an object.
		/// @return
		///		The index whose list item is the same object (tests for reference equality). Null if not found.
		public int? GetIndex(WebScore entry)
		{
			for (int index = 0; index < Entries.Count; index++) {
				// This compares references, so an equal copy of an entry is not found.
				if ( Entries[index] == entry) {
					return index;
				}
			}
			return null;
		}

		/// @brief
		///		Gets the high score entry at the specified index.
		public WebScore GetEntry(int index)
		{
			// An index out of range returns null instead of throwing.
			if( index >= 0 && index < Entries.Count) {
				return Entries[index];
			}
			return null;
		}
		
		/// @brief
		///		Gets the player name at the specified index.
		public string GetName(int index)
		{
			if( index >= 0 && index < Entries.Count) {
				return Entries[index].playerName;
			}
			return null;
		}
		
		/// @brief
		///		Gets the player id at the specified index.
		public string GetPlayerId(int index)
		{
			if( index >= 0 && index < Entries.Count) {
				return Entries[index].playerId;
			}
			return null;
		}
		
		/// @brief
		///		Gets the score value at the specified index.
		public float? GetScore(int index)
		{
			if( index >= 0 && index < Entries.Count) {
				return Entries[index].score;
			}
			return null;
		}
		
		/// @brief
		///		Gets the timestamp of the high score value at the specified index.
		public DateTime? GetDate(int index)
		{
			if( index >= 0 && index < Entries.Count) {
				return Entries[index].performTime;
			}
			return null;
		}

		/// @brief
		///		Gets the player high score entry with the specified rank.
		/// @param rank
		///		0-based rank. 0 = best.
		/// @return
		///		The found player high score entry. Null if not found.
		/// @details
		///		Linearly searches the list for the player local high score.
		public WebScore GetBestEntryByRank(int rank)
		{			
			List<string> orderedPlayerIds = new List<string> ();
			// An entry is returned as soon as rank+1 distinct players have been seen. That entry
			// is the first and best one for player number rank.
			for (int index = 0; index < Entries.Count; index++) {
				if( !orderedPlayerIds.Contains( Entries[index].playerId)) {
					orderedPlayerIds.Add( Entries[index].playerId );
				}
				if( orderedPlayerIds.Count > rank ) {
					return Entries[index];
				}
			}
			return null;
		}

		/// @brief
		///		Gets the best score entry for the specified player id.
		/// @param playerId
		///		The player id to look for to find their high score.
		/// @return
		///		Null if no score present with the specified player id.
		public WebScore GetBestEntry(string playerId)
		{
			foreach (WebScore score in Entries) {
				if(score.playerId.CompareTo(playerId) == 0) {
					return score;
				}
			}
			return null;
		}

		/// @brief
		///		Removes a single high score entry.
		/// @param entry
		///		Entry to remove. Matches object reference.
		/// @return
		///		True if the entry was found. False if not found.
		public bool RemoveEntry(WebScore entry)
		{
			if(entry == null) {
				return false;
			}
			return Entries.Remove(entry);
		}

		/// @brief
		///		Removes all high score entries with the specified player id.
		/// @param playerId
		///		The player id on which to remove high score entries.
		/// @return
		///		Number of entries removed.
		public int RemoveEntries(string playerId)
		{
			return Entries.RemoveAll( 
				delegate (WebScore x) { 
					// Uses string ==, which handles a null playerId on either side without
					// throwing.
					return x.playerId == playerId; 
				});
		}

		/// @brief
		///		Gets all high score entries exclusively between the specified scores (excluding the scores specified).
		/// @param minScore
		///		Exclusive minimal score to match.
		/// @param maxScore
		///		Exclusive maximum score to match.
		/// @param excludePlayerId
		///		If non-null, leaves alone the entries where the player id matches.
		/// @return
		///		The matching entries, cold be from 0 to Count entries.
		public List<WebScore> GetEntriesBetweenExclusive(float minScore, float maxScore, string excludePlayerId = null)
		{
			List<WebScore> collectedEntries = new List<WebScore>();
			foreach( WebScore score in Entries ) {
				// Both bounds are strict, so an entry equal to minScore or maxScore is left out.
				if( score.score > minScore && score.score < maxScore) {
					// A null excludePlayerId keeps entries from every player.
					if( excludePlayerId == null || excludePlayerId.CompareTo(score.playerId) != 0 ) {
						collectedEntries.Add(score);
					}
				}
			}
			return collectedEntries;
		}

		/// @brief
		///		Changes the player identity for an existing an entry in this list.
		/// @param oldPlayerId
		///		The player id to replace.
		/// @param newPlayerId
		///		The new player id.
		/// @param newName
		///		The new player name.
		/// @returns
		///		Number of entries that were updated due to the change.
		public virtual int ChangePlayerIdentity(string oldPlayerId, string newPlayerId, string newName)
		{
			// A null argument logs an error and returns 0 without changing any entry.
			if(oldPlayerId == null) {
				SLog.e("HighScoreList::ChangePlayerIdentity - called with null oldPlayerId");
				return 0;
			}
			if(newPlayerId == null) {
				SLog.e("HighScoreList::ChangePlayerIdentity - called with null newPlayerId");
				return 0;
			}
			if(newName == null) {
				SLog.e("HighScoreList::ChangePlayerIdentity - called with null newName");
				return 0;
			}
			
			int numberUpdated = 0;
			foreach (WebScore score in Entries) {
				// Name and id are changed in place, so other lists that share these WebScore
				// objects see the change too.
				if( score.playerId.CompareTo(oldPlayerId) == 0 ) {
					score.playerId = newPlayerId;
					score.playerName = newName;
					numberUpdated++;
				}
			}
			if( numberUpdated > 0 ) {
				// After a merge, two former ids can leave one player with several entries.
				// Re-adding keeps only the best of them.
				if( ListType == HighScoreListType.RankingList ) {
					// Needs to be re-added to ensure proper functioning of the data structure.
					ReAddEntries();
				}
			}
			return numberUpdated;
		}
		
		/// @brief
		///		Adds a new high score and inserts it in its correct place.
		/// @param player
		///		Player whose public id and name are used for the entry.
		/// @return
		///		The index at which the entry is first inserted, and which the entry has as its initial index value. Null if not added.
		/// @details
		///		Adds a score to a high score list and inserts it based on the ordering in which this high score list is ordered (ascending/descending).
		/// @details
		///		If the high score already is present, it will be added before the first stored score. Iterating through values will find the one inserted, and not the existing scores. However, searching by getting the player's best score will find the earlier added.
		/// @details
		///		This method will not throw exceptions, and will output a message to SLog containing the information of what went wrong.
		public virtual int? Add(WebAccountCore player, string scoreType, float score, DateTime? performTime = null, Dictionary<string,object> appData = null)
		{
			WebScore entry = new WebScore();
			// Uses the public id and public name, so ChangePlayerIdentity must be given those same
			// values to match the entry.
			entry.playerId = player.PublicId;
			entry.playerName = player.PublicName;
			entry.scoreType = scoreType;
			entry.score = score;
			entry.performTime = performTime;
			entry.pubData = appData;

			// All checks happen in the Add(WebScore) overload.
			return Add (entry);
		}

		/// @brief
		///		Adds a new high score and inserts it in its correct place.
		/// @param playerId
		///		Player id for entry. Required.
		/// @param playerName
		///		For whom the entry is scored.
		/// @param appData
		///		Free-form data store for application use. Equivalent to the meta data of the AccountCore object.
		/// @return
		///		The index at which the entry is first inserted, and which the entry has as its initial index value. Null if not added.
		/// @details
		///		Adds a score to a high score list and inserts it based on the ordering in which this high score list is ordered (ascending/descending).
		/// @details
		///		If the high score already is present, it will be added before the first stored score. Iterating through values will find the one inserted, and not the existing scores. However, searching by getting the player's best score will find the earlier added.
		/// @details
		///		This method will not throw exceptions, and will output a message to SLog containing the information of what went wrong.
		public virtual int? Add(string playerId, string playerName, string scoreType, float score, DateTime? performTime = null, Dictionary<string,object> appData = null)
		{
			// A null playerId is passed through as is; Add(WebScore) rejects it.
			WebScore entry = new WebScore();
			entry.playerId = playerId;
			entry.playerName = playerName;
			entry.scoreType = scoreType;
			entry.score = score;
			entry.performTime = performTime;
			entry.pubData = appData;

			return Add (entry);
		}

		/// @brief
		///		Adds a new high score and inserts it in its correct place.
		/// @param newEntry
		///		Entry to add to this high score list. None-null and fully specified (no-defaults).
		/// @return
		///		The index at which the entry is first inserted, and which the entry has as its initial index value. Null if not added.
		/// @details
		///		Adds a score to a high score list and inserts it based on the ordering in which this high score list is ordered (ascending/descending).
		/// @details
		///		If the high score already is present, it will be added before the first stored score. Iterating through values will find the one inserted, and not the existing scores. However, searching by getting the player's best score will find the earlier added.
		/// @details
		///		This method will not throw exceptions, and will output a message to SLog containing the information of what went wrong.
		public virtual int? Add(WebScore newEntry)
		{
			// A null playerId is refused because the later CompareTo calls would throw on it.
			if( newEntry.playerId == null) {
				SLog.e("HighScoreList::Add - tried to add new entry "+newEntry+" with null playerId to list "+listName+".");
				return null;
			}

			// With no performTime, the date checks use the current local time. The stored entry
			// keeps its null value, so each re-add checks it against the clock again.
			DateTime performTime = DateTime.Now;
			if( newEntry.performTime != null ) {
				performTime = newEntry.performTime.Value;
			}

			if( ScoresKeepStart != null ) {
				// Both bounds are inclusive; only times strictly outside the window are rejected.
				if( performTime < ScoresKeepStart.Value ) {
					return null;
				}
			}
			if( ScoresKeepEnd != null ) {
				if( performTime > ScoresKeepEnd.Value ) {
					return null;
				}
			}

			// Low score is defined as when new score is of minor importance in the high scores list.
			int? newLowScoreIndex = null;
			int lowScoreIndex;
			WebScore hsi;
			for( lowScoreIndex = 0; lowScoreIndex < Entries.Count; lowScoreIndex++ ) {
				hsi = Entries[ lowScoreIndex ];
				if( Ordering == SortOrder.Descending ) {
					// The new entry goes before the first strictly worse score. Equal scores stay
					// ahead of it, so the earlier entry keeps the better index. For example,
					// inserting 50 into [80, 50, 20] gives index 2.
					if( hsi.score < newEntry.score ) {
						newLowScoreIndex = lowScoreIndex;
						break;	// Will store into new low score index.
					} else if( hsi.score >= newEntry.score && hsi.playerId.CompareTo( newEntry.playerId ) == 0 && ListType == HighScoreListType.RankingList ) {
						// For a ranking list; previous / equal values was only stored lower into the list, and will not be accepted as it can only be listed once.
						return null;	// Not added.
					}
				} else {
					// Ordering on an ascending order. So if the index has a larger score, we've found our insertion.
					if( hsi.score > newEntry.score ) {
						newLowScoreIndex = lowScoreIndex;
						break;	// Will store into new low score index.
					} else if( hsi.score <= newEntry.score && hsi.playerId.CompareTo( newEntry.playerId ) == 0 && ListType == HighScoreListType.RankingList ) {
						// For a ranking list; previous / equal values was only stored lower into the list, and will not be accepted as it can only be listed once.
						return null;	// Not added.
					}
				}
			}
			// A score no better than any entry goes last, and only while the list has room.
			if( newLowScoreIndex == null ) {
				// High score was not lower than any stored value. We're last in the list.
				// If there's capacity for several entries (MaxEntries == 0), or there's space, then replace/store this one.
				if( MaxEntries == 0 || Entries.Count < MaxEntries) {
					newLowScoreIndex = Entries.Count;
				}
			}

			if( newLowScoreIndex == null ) {
				return null;	// Not inserted into the list.
			}

			Entries.Insert(newLowScoreIndex.Value, newEntry );

			// If the list's type is to just list the best scores per player, remove all old entries of the same player.
			if( ListType == HighScoreListType.RankingList) {
				// Just skip checking for equals for the same list index.
				for( int index = newLowScoreIndex.Value+1; index < Entries.Count; index++ ) {
					if( Entries[index].playerId.CompareTo( newEntry.playerId) == 0 ) {
						Entries.RemoveAt(index);
					}
				}
			}

			// A middle insertion into a full list pushes one entry past the cap, and that worst
			// entry is removed here.
			if( MaxEntries > 0 && Entries.Count > MaxEntries ) {
				Entries.RemoveRange(MaxEntries, Entries.Count-MaxEntries);
			}

			// Return where we were inserted.
			return newLowScoreIndex;
		}

		/// @brief
		///		Gets whether the fully-specified WebScore object would be the new player's best score.
		public bool IsPlayersBestScore(string playerId, float score)
		{
			foreach (WebScore score2 in Entries) {
				// The first entry for this player in the sorted list is that player's best, so
				// comparing against it settles the answer.
				if(score2.playerId.CompareTo(playerId) == 0 ) {
					if( Ordering == SortOrder.Descending ) {
						if( score2.score > score ) {
							return false;
						} else if( score2.score <= score ) {
							return true;
						}
					} else {
						if( score2.score < score ) {
							return false;
						} else if( score2.score >= score ) {
							return true;
						}
					}
				}
				
				// Finding a worse entry before any entry for this player means the score would
				// rank above it.
				if( Ordering == SortOrder.Descending ) {
					if( score2.score < score ) {
						return true;
					}
				} else {
					// Ordering on an ascending order.
					if( score2.score > score ) {
						return true;
					}
				}
			}

			// With no entry compared so far, the score still counts when the list has room.
			if( MaxEntries == 0 || Entries.Count < MaxEntries) {
				return true;
			}

			// The stored high scores are all better.
			return false;
		}

		/// @brief
		///		Gets the index at which a non-fully-specified WebScore object would be inserted.
		public int? GetWouldBeIndex (float score)
		{
			// Low score is defined as when new score is of minor importance in the high scores list.
			int? newLowScoreIndex = null;
			
			int lowScoreIndex;
			for( lowScoreIndex = 0; lowScoreIndex < Entries.Count; lowScoreIndex++ ) {
				if( Ordering == SortOrder.Descending ) {
					if( Entries[ lowScoreIndex ].score < score ) {
						newLowScoreIndex = lowScoreIndex;
						break;	// Will store into new low score index.
					} 
				} else {
					// Ordering on an ascending order. So if the index has a larger score, we've found our insertion.
					if( Entries[ lowScoreIndex ].score > score ) {
						newLowScoreIndex = lowScoreIndex;
						break;	// Will store into new low score index.
					} 
				}
			}

			if( newLowScoreIndex == null ) {
				// High score was not lower than any stored value. We're last in the list.
				// If there's capacity for several entries (MaxEntries == 0), or there's space, then replace/store this one.
				if( MaxEntries > 0 && Entries.Count >= MaxEntries) {
					return null;	// Not inserted -dropped.
				}
				newLowScoreIndex = Entries.Count;
			}
			return newLowScoreIndex;
		}
			
		/// @brief
		///		Gets the WebScore entry that has a higher score than the compared score. Null if there's no higher score.
		public WebScore GetNextBetter (float score)
		{
			WebScore betterScore = null;
			foreach (WebScore score2 in Entries) {
				if( Ordering == SortOrder.Descending ) {
					// Entries are sorted best-first, so the last entry seen before reaching the
					// score is the closest better one. Ties do not count as better.
					if( score2.score <= score ) {
						return betterScore;
					}
				} else {
					// Ordering on an ascending order.
					if( score2.score >= score ) {
						return betterScore;
					}
				}

				betterScore = score2;
			}
			// Every entry beats the score, so the worst entry is the closest better one. An empty
			// list gives null.
			return betterScore;
		}

		/// @brief
		///		Gets whether a fully-specified WebScore matching both player and score exist in this list.
		public bool HasMatchingScore (string playerId, float score)
		{
			// Since these are stacking structures, it's easy to find the index with a binary search, and then traversing both directions to find a matching one,
			// given that they may have been added as a similar score at a different addition time.
			// However, this data structure may not be a large number of entries at once, and getting worse-performance for a feature less utilized does not seem appropriate.
			// The approach taken here is traversing each entry from the start.
			foreach (WebScore score2 in Entries) {
				// Floats are compared with ==, so a score must match the stored value exactly.
				if( score2.playerId.CompareTo( playerId) == 0 && score2.score == score ) {
					return true;
				}
			}
			return false;
		}

		/// @brief
		///		Gets a string representation of this object.
		/// @return
		///		Human-Readable string representation of this object.
		public override string ToString()
		{
			return "[HighScoreList " + listName + " Ordering=" + Ordering+" ListType="+ListType+
				(MaxEntries==0 ? string.Empty : " MaxEntries="+MaxEntries) +
				(ScoresKeepStart==null ? string.Empty : " ScoresKeepStart="+ScoresKeepStart)+
				(ScoresKeepEnd==null ? string.Empty : " ScoresKeepEnd="+ScoresKeepEnd)+
				" Count="+Count+"]";
		}

	}
}
