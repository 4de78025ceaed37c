/*
 * Scene component that serves as the entry point for score requests. Instance is located lazily in
 * the scene and cached. The Add and Overwrite methods wrap a session id and scores in a
 * WebScoreSendPackage and start a ScoresWriteRequest in the matching write mode. GetScores starts
 * a ScoresFetchRequest from filters. CheckScoreSendPackage holds the rules a package must meet: a
 * session id, a scores list, and a single non-empty player id across all its scores.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ElriNex
{
	public class WebScores : WebApi
	{
		#region Publics

		public bool fetchPerformTimes = false;
		
		public delegate void WebScoresCallback( WebScoresRequest request );

		static WebScores _instance;

		/// <summary>
		/// A failed search is not cached, so each access retries the search and logs again.
		/// </summary>
		public static WebScores Instance
		{
			get
			{
				if ( _instance == null )
				{
					_instance = ( WebScores ) FindObjectOfType ( typeof( WebScores ) );
					
					if ( _instance == null )
					{
						SLog.e( "WebAccounts::Instance_get - An instance of WebScores is needed in the scene, but there is none." );
					}
				}
				return _instance;
			}
			set { _instance = value; }
		}
		
		#endregion

		#region API functions
		
		/// <summary>
		/// A null score leaves package.scores null, which CheckScoreSendPackage rejects.
		/// </summary>
		public ScoresWriteRequest AddScore( string sessionId, WebScore score,
			WebScoresCallback callback = null )
		{
			var package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			if ( score != null )
			{
				package.scores = new List<WebScore>();
				package.scores.Add( score );
			}
			return new ScoresWriteRequest( package, ScoresWriteRequest.WriteMode.Add, callback );
		}
		
		/// <summary>
		/// The caller's list is stored by reference, not copied.
		/// </summary>
		public ScoresWriteRequest AddScores( string sessionId, List<WebScore> scores,
			WebScoresCallback callback = null )
		{
			var package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			package.scores = scores;
			return new ScoresWriteRequest( package, ScoresWriteRequest.WriteMode.Add, callback );
		}
		
		public ScoresWriteRequest OverwriteScore( string sessionId, WebScore score,
			WebScoresCallback callback = null )
		{
			var package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			if ( score != null )
			{
				package.scores = new List<WebScore>();
				package.scores.Add( score );
			}
			return new ScoresWriteRequest( package, ScoresWriteRequest.WriteMode.Overwrite, callback );
		}
		
		public ScoresWriteRequest OverwriteScores( string sessionId, List<WebScore> scores,
			WebScoresCallback callback = null )
		{
			var package = new WebScoreSendPackage();
			package.sessionId = sessionId;
			package.scores = scores;
			return new ScoresWriteRequest( package, ScoresWriteRequest.WriteMode.Overwrite, callback );
		}
		
		public ScoresFetchRequest GetScores( List<WebScoresFilter> filters,
			WebScoresCallback callback = null )
		{
			return new ScoresFetchRequest( filters, callback );
		}
		
		#endregion

		#region Overrides

		/// <summary>
		/// Requires an existing, active instance in addition to the base configuration check.
		/// </summary>
		public override bool CheckConfiguration()
		{
			bool configurationOk = base.CheckConfiguration();
			
			if ( Instance == null )
			{
				SLog.e( "WebScores::CheckConfiguration - WebScores instance does not exist! API won't work." );
				configurationOk = false;
			}
			else if ( !Instance.gameObject.activeInHierarchy )
			{
				SLog.e( "WebScores::CheckConfiguration - WebScores instance at '" +
							Instance.transform.GetPath() + "' is not active! API won't work." );
				configurationOk = false;
			}

			return configurationOk;
		}

		/// <summary>
		/// All scores must share one non-empty playerId, because one session id covers the whole
		/// package. An empty list passes. Scores for "a","a" pass, while "a","b" fail at the second
		/// entry.
		/// </summary>
		public bool CheckScoreSendPackage( WebScoreSendPackage package )
		{
			if ( string.IsNullOrEmpty( package.sessionId ) )
			{
				SLog.e( "WebScores::CheckScoreSendPackage - session id in score package " + package + " is null!" );
				return false;
			}
			
			if ( package.scores == null )
			{
				SLog.e( "WebScores::CheckScoreSendPackage - package " + package + " has null scores." );
				return false;
			}

			string playerId = null;
			foreach( var score in package.scores )
			{
				if ( string.IsNullOrEmpty( score.playerId ) )
				{
					SLog.e( "WebScores::CheckScoreSendPackage - " + score + " has null or empty playerId in " + package );
					return false;
				}
				else if ( playerId == null )
				{
					playerId = score.playerId;
				}
				else if ( playerId != score.playerId )
				{
					SLog.e( "WebScores::CheckScoreSendPackage - scores for multiple players in package " +
						package + "! You must split scores to packages per player. You'll also need to include a valid session for every player's package." );
					return false;
				}
			}
			
			return true;
		}
		
		#endregion
	}
}
