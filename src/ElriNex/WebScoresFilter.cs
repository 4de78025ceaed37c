/*
 * Describes which scores a query should return. Null lists and nullable bounds mean no constraint.
 * Matches applies the filtering fields to a single WebScore locally: every set constraint must
 * hold, and within a list any one entry is enough. Ordering, orderby and limit are not used by
 * Matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	[Serializable]
	public class WebScoresFilter
	{
		#region Publics

		/// <summary>
		/// Values start at 1, so no Ordering value is 0.
		/// </summary>
		public enum Ordering
		{
			Ascending = 1,
			Descending = 2
		}
		
		public enum OrderbyField
		{
			None = 0,
			Score = 1,
			PerformTime = 2
		}

		public List<string> playerIds;
		public List<string> scoreTypes;
		public List<string> scoreTypesLike;
		public List<string> excludedPlayerIds;
		public DateTime? minPTime;
		public DateTime? maxPTime;
		public float? minScore;
		public float? maxScore;
		/// <summary>
		/// Ordering takes effect only together with a non-None orderby, and ToString shows it only
		/// in that case.
		/// </summary>
		public Ordering ordering = Ordering.Descending;
		public OrderbyField orderby = OrderbyField.None;
		/// <summary>
		/// ToString treats 0 as unset and omits it.
		/// </summary>
		public int limit = 0;
		/// <summary>
		/// When null, sync state is ignored. When true, only scores with a ServerSyncTime match.
		/// When false, only scores without one match.
		/// </summary>
		public bool? serverSyncDone = null;

		public WebScoresFilter()
		{
		}

		/// <summary>
		/// The Set methods store the given list by reference, and passing null removes the
		/// constraint.
		/// </summary>
		public void SetScoreTypes( List<string> scoreTypes )
		{
			this.scoreTypes = scoreTypes;
		}

		public void SetPlayerIds( List<string> playerIds )
		{
			this.playerIds = playerIds;
		}
		
		/// <summary>
		/// The Add methods create their list on first use and append duplicates as they come.
		/// </summary>
		public void AddScoreTypeLikeConstraint( string likeString )
		{
			if ( scoreTypesLike == null )
			{
				scoreTypesLike = new List<string>();
			}
			scoreTypesLike.Add( likeString );
		}
		
		public void AddScoreTypeConstraint( string scoreType )
		{
			if ( scoreTypes == null )
			{
				scoreTypes = new List<string>();
			}
			scoreTypes.Add( scoreType );
		}
		
		public void AddPlayerIdConstraint( string playerId )
		{
			if ( playerIds == null )
			{
				playerIds = new List<string>();
			}
			playerIds.Add( playerId );
		}

		public void AddExcludedPlayerIdConstraint( string playerId )
		{
			if ( excludedPlayerIds == null )
			{
				excludedPlayerIds = new List<string>();
			}
			excludedPlayerIds.Add( playerId );
		}

		public bool Matches( WebScore s )
		{
			if ( playerIds != null && !playerIds.Contains( s.playerId ) )
			{
				return false;
			}

			if ( scoreTypes != null && !scoreTypes.Contains( s.scoreType ) )
			{
				return false;
			}

			// Each pattern is checked with SQL LIKE semantics. A single matching pattern is enough
			// to pass.
			if ( scoreTypesLike != null &&
				!scoreTypesLike.Exists( x => Strings.SqlLike( x, s.scoreType ) ) )
			{
				return false;

			}

			if ( excludedPlayerIds != null && excludedPlayerIds.Contains( s.playerId ) )
			{
				return false;
			}

			// Time bounds are inclusive and are skipped for scores with no performTime, so such
			// scores pass both bounds.
			if ( minPTime != null && s.performTime != null )
			{
				if ( s.performTime.Value < minPTime.Value )
				{
					return false;
				}
			}
			
			if ( maxPTime != null && s.performTime != null )
			{
				if ( s.performTime.Value > maxPTime.Value )
				{
					return false;
				}
			}

			// Score bounds are inclusive: with minScore 10, a score of 10 passes and 9.5 fails.
			if ( minScore != null )
			{
				if ( s.score < minScore.Value )
				{
					return false;
				}
			}
			
			if ( maxScore != null )
			{
				if ( s.score > maxScore.Value )
				{
					return false;
				}
			}

			if ( serverSyncDone != null )
			{
				// With serverSyncDone true and ServerSyncTime null, both sides are true, so the
				// score is rejected.
				if ( serverSyncDone.Value == ( s.ServerSyncTime == null ) )
				{
					return false;
				}
			}
			
			return true;
		}
		
		public override string ToString()
		{
			string str = "[WebScoresFilter" +
				( playerIds != null ? " playerIds:" + Strings.Join( "|", playerIds, null, false ) : string.Empty ) +
				( scoreTypes != null ? " scoreTypes:" + Strings.Join( "|", scoreTypes, null, false ) : string.Empty ) +
				( scoreTypesLike != null ? " scoreTypesLike:" + Strings.Join( "|", scoreTypesLike, null, false ) : string.Empty ) +
				( excludedPlayerIds != null ? " excludedPlayerIds:" + Strings.Join( "|", excludedPlayerIds, null, false ) : string.Empty ) +
				( minPTime != null ? " minPTime:" + minPTime : string.Empty ) +
				( maxPTime != null ? " maxPTime:" + maxPTime : string.Empty ) +
				( minScore != null ? " minScore:" + minScore : string.Empty ) +
				( maxScore != null ? " maxScore:" + maxScore : string.Empty ) +
				( orderby != OrderbyField.None ? " orderBy: "  + orderby : string.Empty ) +
				( orderby != OrderbyField.None ? " "  + ordering : string.Empty ) +
				( limit != 0 ? " limit:" + limit : string.Empty ) +
				"]";
			
			return str;
		}
		
		#endregion
	}
}
