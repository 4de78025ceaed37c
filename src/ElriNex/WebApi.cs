/*
 * Holds the server settings shared by requests and tracks the server's clock as last reported.
 * Each time a server time is stored through LastHeardServerTime, the local time it arrived is
 * stored with it. ClockDrift, CurrentTime and IsServerTimeValid are all worked out from that pair.
 */
using System;
using UnityEngine;

namespace ElriNex
{
	public class WebApi : MonoBehaviour
	{
		public string appKey = "";
		public string serverEndPoint;
		public string devServerEndPoint;
		public string appId;
		public string appVersion;
		public string osInfo;
		public float serverTimeValidSeconds = 3600; // 1h = 3600 s.
		private DateTime? _lastHeardServerTime;
		private DateTime? _lastHeardServerTimeUpdate;
		
		public string ServerEndPoint { get { return serverEndPoint; } }
		/// <summary>
		/// Local arrival time minus the reported server time, in seconds; e.g. a server time heard
		/// 5 s later on the local clock gives 5, and CurrentTime then subtracts 5 s from the local
		/// clock.
		/// </summary>
		public double? ClockDrift {
			get {
				if( _lastHeardServerTime == null || _lastHeardServerTimeUpdate == null ) { return null; }
				DateTime st = (DateTime) _lastHeardServerTime;
				DateTime upd = (DateTime) _lastHeardServerTimeUpdate;
				double drift = ( upd - st ).TotalSeconds;
				return drift;
			}
		}
		
		// Server time adjusted with clock drift (this +-time should match server's current time but maybe not)
		public DateTime? CurrentTime {
			get {
				if( _lastHeardServerTime == null || _lastHeardServerTimeUpdate == null ) { return null; }
				return DateTime.Now.AddSeconds( -( (double) ClockDrift ) );
			}
		}
		
		public DateTime? LastHeardServerTime {
			set {
				if( value == null ) {
					_lastHeardServerTime = null;
					_lastHeardServerTimeUpdate = null;
					return;
				}
				// The server time is converted to local time so it compares directly with
				// DateTime.Now.
				_lastHeardServerTime = ((DateTime) value).ToLocalTime();
				_lastHeardServerTimeUpdate = DateTime.Now;
			}
		}
		public DateTime? LastHeardServerTimeUpdate {
			get { return _lastHeardServerTimeUpdate; }
		}
		public bool IsServerTimeValid {
			get {
				if( LastHeardServerTimeUpdate == null ) { return false; }
				double diff = ( DateTime.Now - (DateTime) LastHeardServerTimeUpdate ).TotalSeconds;
				// The server time counts as current only within serverTimeValidSeconds either side
				// of when it was last heard; the default is one hour.
				return diff > -serverTimeValidSeconds && diff < serverTimeValidSeconds;
			}
		}
		public bool IsObsoleteClient { get; private set; }
		/// <summary>
		/// Only this method sets the flag, and only to true.
		/// </summary>
		public void OnObsoleteClient() { IsObsoleteClient = true; }

		/// <summary>
		/// Checks every required setting and logs each missing one instead of stopping at the
		/// first.
		/// </summary>
		public virtual bool CheckConfiguration() {
			bool anythingMissing = false;
			if( String.IsNullOrEmpty( appKey ) ) {
				SLog.e( "WebApi::CheckConfiguration - App Key not set for "+transform.GetPath()+"! API won't work." );
				anythingMissing = true;
			}
			if( String.IsNullOrEmpty( appId ) ) {
				SLog.e( "WebApi::CheckConfiguration - App Id not set for "+transform.GetPath()+"! API won't work." );
				anythingMissing = true;
			}
			if( String.IsNullOrEmpty( appVersion ) ) {
				SLog.e( "WebApi::CheckConfiguration - App Version not set for "+transform.GetPath()+"! API won't work." );
				anythingMissing = true;
			}
			if( String.IsNullOrEmpty( ServerEndPoint ) ) {
				SLog.e( "WebApi::CheckConfiguration - ServerEndpoint not set for "+transform.GetPath()+"! API won't work." );
				anythingMissing = true;
			}
			return ! anythingMissing;
		}
	}
}
