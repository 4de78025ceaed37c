/*
 * Holds one score entry: player, score type, value, optional perform time, a server sync time and
 * two free-form data dictionaries. Setting ServerSyncTime invokes any registered handlers. The
 * typed PubDataGet and PubDataSet helpers all read from or write to pubData through Collections or
 * PubDataSet. The copy constructor gives the new instance its own dictionaries, though the values
 * inside them are shared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	[Serializable]
	public class WebScore
	{
		#region Publics
		
		public delegate void WebScoreDelegate( WebScore s );

		/// <summary>
		/// Invoked from the ServerSyncTime setter on every assignment, including one that does not
		/// change the value.
		/// </summary>
		public WebScoreDelegate ServerSyncTimeChangedHandlers;

		public string playerId;
		public string playerName;
		public string scoreType;
		public float score;
		public DateTime? performTime;

		[SerializeField]
		private DateTime? _serverSyncTime;

		public Dictionary<string, object> pubData;
		public Dictionary<string, object> verifyData;

		public WebScore()
		{
		}

		public WebScore( string playerId, string playerName, string scoreType, float score,
			DateTime? performedAt = null,
			Dictionary<string, object> appData = null,
			Dictionary<string, object> verifyData = null )
		{
			Init( playerId, playerName, scoreType, score, performedAt, appData, verifyData );
		}
		
		public WebScore( WebAccountCore player, string scoreType, float score,
			DateTime? performedAt = null,
			Dictionary<string, object> appData = null,
			Dictionary<string, object> verifyData = null )
		{
			// The player's PublicId and PublicName are copied once and not kept in sync with the
			// account afterwards.
			Init( player.PublicId, player.PublicName, scoreType,
				score, performedAt, appData, verifyData );
		}

		/// <summary>
		/// The copy is made through the ServerSyncTime property. The new object has no handlers
		/// yet, so none fire, and the source's handlers are not copied. Each dictionary is copied
		/// into a new dictionary, but the values it holds are shared.
		/// </summary>
		public WebScore( WebScore o )
		{
			playerId = o.playerId;
			playerName = o.playerName;
			scoreType = o.scoreType;
			score = o.score;
			performTime = o.performTime;
			ServerSyncTime = o.ServerSyncTime;
			
			if ( o.pubData != null )
			{
				pubData = new Dictionary<string, object>( o.pubData );
			}
			if ( o.verifyData != null )
			{
				verifyData = new Dictionary<string, object>( o.verifyData );
			}
		}

		/// <summary>
		/// The property wraps the serialized backing field so that every assignment can notify
		/// listeners.
		/// </summary>
		public DateTime? ServerSyncTime
		{
			get { return _serverSyncTime; }
			set
			{ 
				_serverSyncTime = value;
	
				if ( ServerSyncTimeChangedHandlers != null )
				{
					ServerSyncTimeChangedHandlers( this );
				}
			}
		}

		/// <summary>
		/// The dictionaries are stored by reference, so later changes made by the caller show
		/// through in this score.
		/// </summary>
		void Init( string playerId, string playerName, string scoreType, float score,
			DateTime? performedAt = null,
			Dictionary<string, object> appData = null,
			Dictionary<string, object> verifyData = null )
		{
			this.playerId = playerId;
			this.playerName = playerName;
			this.scoreType = scoreType;
			this.score = score;
			performTime = performedAt;
			pubData = appData;
			this.verifyData = verifyData;
		}

		public string PubDataGetString( string key )
		{
			return Collections.GetString( pubData, key, true );
		}
		
		public double? PubDataGetDouble( string key )
		{
			return Collections.GetDouble( pubData, key, true );
		}
		
		public float? PubDataGetFloat( string key )
		{
			return Collections.GetFloat( pubData, key, true );
		}

		public long? PubDataGetLong( string key )
		{
			return Collections.GetLong( pubData, key, true );
		}
		
		public int? PubDataGetInt( string key )
		{
			return Collections.GetInt( pubData, key, true );
		}

		public bool? PubDataGetBool( string key )
		{
			return Collections.GetBool( pubData, key, true );
		}

		public T[] PubDataGetArray<T>( string key )
		{
			return Collections.GetArray<T>( pubData, key, true );
		}

		public List<T> PubDataGetList<T>( string key )
		{
			return Collections.GetList<T>( pubData, key, true );
		}

		public Dictionary<string, T> PubDataGetDict<T>( string key )
		{
			return Collections.GetDictionary<string, T>( pubData, key, true );
		}

		public void PubDataSetString( string key, string value )
		{
			PubDataSet( key, value );
		}
		
		public void PubDataSetBool( string key, bool value )
		{
			PubDataSet( key, value );
		}

		public void PubDataSetLong( string key, long value )
		{
			PubDataSet( key, value );
		}
		
		public void PubDataSetInt( string key, int value )
		{
			PubDataSet( key, value );
		}

		public void PubDataSetDouble( string key, double value )
		{
			PubDataSet( key, value );
		}

		public void PubDataSetFloat( string key, float value )
		{
			PubDataSet( key, value );
		}

		public void PubDataSetArray<T>( string key, T[] value )
		{
			PubDataSet( key, value );
		}

		public void PubDataSetList<T>( string key, List<T> value )
		{
			PubDataSet( key, value );
		}

		public void PubDataSetDict<T>( string key, Dictionary<string, T> value )
		{
			PubDataSet( key, value );
		}

		/// <summary>
		/// A null value removes the key. On a score with no pubData, a null value does nothing and
		/// a non-null value creates the dictionary first. For example, PubDataSet("lvl", null) on
		/// {lvl:3} leaves an empty dictionary, not null.
		/// </summary>
		public void PubDataSet( string key, object value )
		{
			if ( pubData == null )
			{
				if ( value == null ) return;
				pubData = new Dictionary<string, object>();
			}

			if ( value == null && pubData.ContainsKey( key ) )
			{
				pubData.Remove( key );
			}
			else if ( value != null )
			{
				pubData[key] = value;
			}
		}

		/// <summary>
		/// Optional parts appear only when set, and each dictionary is shown with its entry count.
		/// </summary>
		public override string ToString()
		{
			string str = "[WebScore playerId:" + playerId +
				",playerName:" + playerName +
				",scoreType:" + scoreType +
				",score:" + score +
				( performTime != null ? ",performTime:" + performTime : string.Empty ) +
				( ServerSyncTime != null ? ",serverSyncTime:" + ServerSyncTime : string.Empty ) +
				( pubData != null ? ",pubData(" + pubData.Count + "):" + pubData.Dump( false ) : string.Empty ) +
				( verifyData != null ? ",verifyData(" + verifyData.Count + "):" + verifyData.Dump( false ) : string.Empty ) +
				"]";
			
			return str;
		}

		#endregion
	}
}
