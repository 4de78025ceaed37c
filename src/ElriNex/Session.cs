/*
 * Holds a server session's account and session ids with its expiry, and converts it to and from a
 * dictionary. The expiry travels as seconds remaining rather than as a date, so Pack and Unpack
 * both measure it from the current local clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public class Session
	{
		public Session( string accountId, string sessionId, DateTime validTo ) {
			AccountId = accountId;
			SessionId = sessionId;
			CreatedAt = DateTime.Now;
			ValidTo = validTo;
		}
		
		public string AccountId { get; private set; }
		public string SessionId { get; private set; }
		public DateTime CreatedAt { get; private set; }
		public DateTime ValidTo { get; private set; }
		
		public static Dictionary<string,object> Pack( Session s ) {
			if( s == null ) { return null; }
			Dictionary<string,object> packed = new Dictionary<string,object>();
			if( s.SessionId != null ) { packed["id"] = s.SessionId; }
			if( s.AccountId != null ) { packed["aid"] = s.AccountId; }
			// Seconds left until expiry, truncated; a session that has already expired gives a
			// negative value.
			long validSecs = (long) ( s.ValidTo - DateTime.Now ).TotalSeconds;
			packed["valid"] = validSecs;
			return packed;
		}
		
		public static Session Unpack( Dictionary<string, object> sd ) {
			string id = sd.ContainsKey("id") ? (string) sd["id"] : null;
			string aid = sd.ContainsKey("aid") ? (string) sd["aid"] : null;
			DateTime? validTo = null;
			if( id == null ) { SLog.e( "Session::Unpack - session id missing! Can't unpack a valid session." ); return null; }
			if( aid == null ) { SLog.e( "Session::Unpack - account id missing! Can't unpack a valid session." ); return null; }
			try {
				// The value must be a boxed long, or the cast throws and the session is rejected;
				// e.g. 3600 gives a session valid for one hour from this moment.
				int validSecs = (int) (long) sd["valid"];
				DateTime now = DateTime.Now;
				validTo = now.AddSeconds( validSecs );
			} catch( Exception e ) {
				// The log tells a wrongly typed value apart from a missing key.
				if( sd.ContainsKey( "valid" ) ) { SLog.e( "Session::Unpack - Exception "+e.Message+" while unpacking session.  Server returned invalid value '"+sd["valid"]+"' ("+sd["valid"].GetType().Name+") for validity time (long expected)." ); }
				else { SLog.e( "Session::Unpack - server did not return session validity 'valid' (long expected)." ); }
				return null;
			}
			Session s = new Session( aid, id, (DateTime) validTo );
			return s;
		}
		
		public override string ToString () {
			return "[Session AccountId="+AccountId+" SessionId="+SessionId+" CreatedAt="+CreatedAt+" ValidTo="+ValidTo+"]";
		}
	}
}
