/*
 * Base for requests that post a form, wait for the response and read it as a dictionary.
 * Subclasses build the form in MakeRequest. ParseResponseObject sets Result only on failure: a
 * transport error, an empty or unparsable response, a bad server time, or an "Error" code. The
 * subclasses shown treat a Result still Undetermined after response handling as success, and only
 * then read their own fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public abstract class WebApiRequest
	{
		public enum RequestResult {
			Undetermined = 0,
			/// <summary>
			/// Pending shares the value of Undetermined, so a request in flight and one whose
			/// response showed no error look the same.
			/// </summary>
			Pending = Undetermined,
			Ok = 1,
			AccountConflict = 2,
			ServerError = 3,
			ClientError = 4,
			InvalidResponse = 5,
			RequestError = 6
		}
		public enum ServerErrorCode : int {
			None = 0,
			ObsoleteClient = 100,
			AccountBanned = 200,
			ClientAddressBanned = 201,
			ReservedCredential = 300,
			InvalidCredentials = 400,
			UnverifiedAuthentication = 401,
			ConcurrentChange = 500,
			TargetNotFound = 600,
			AccessDenied = 700,
		}
		
		private RequestResult result = RequestResult.Undetermined;
		private ServerErrorCode serverError = ServerErrorCode.None;
		
		protected WebApiRequest()
		{}
		
		protected WWW WWWRequest { get; set; }
		public RequestResult Result
		{
			get { return result; }
			protected set { result = value; }
		}
		public ServerErrorCode ServerError {
			get { return serverError; }
			protected set { serverError = value; }
		}
		public int? HttpError {
			get {
				// The first run of digits in the error text is taken as the status, e.g. "404 Not
				// Found" gives 404; text without digits gives null.
				if( WWWRequest == null || String.IsNullOrEmpty( WWWRequest.error ) ) { return null; }
				string errment = WWWRequest.error;
				System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match( errment, "\\d+" );
				if( m.Success ) { return Int32.Parse( m.Value ); }
				return null;
			}
		}
		public string RequestErrorMessage { get { return WWWRequest == null ? null : WWWRequest.error; } }
		/** 
		 * The number of times the request has been retried. 
		 * */
		public int RetryCount { get; protected set; }
		
		#region methods
		
		/**
		 * Call this to retry the request with a delay. 
		 * */
		public abstract void Retry( float retryDelaySecs = 0 );

		protected abstract System.Collections.IEnumerator MakeRequest();
		
		protected virtual void ResetRequest() {
			Result = RequestResult.Undetermined;
			ServerError = ServerErrorCode.None;

			WWWRequest = null;
			ResponseObject = null;

			SentObject = null;
		}
		
		#endregion
		
		#region protected methods
		
		protected Dictionary<string,object> ResponseObject { get; private set; }
		protected string SentObject { get; private set; }
		
		protected System.Collections.IEnumerator SerializeSentObject( object sentObject ) {
			SentObject = null;

			// Serialization runs as asynchronous work identified by an id and is polled once per
			// frame; callers check SentObject for null afterwards.
			int workId = Serializations.AsyncSerMJ( sentObject );
			float waitStartTime = Time.realtimeSinceStartup;
			while( Serializations.IsSerializing( workId ) ) {
				if( Time.realtimeSinceStartup - waitStartTime > 1.0f ) {
					waitStartTime = Time.realtimeSinceStartup;
				}
				yield return true;
			}
			SentObject = Serializations.FinalizeSer( workId );
		}
		
		protected System.Collections.IEnumerator ParseResponseObject( WebApi api ) {
			ResponseObject = null;

			if( ! String.IsNullOrEmpty( WWWRequest.error ) ) {
				Result = RequestResult.RequestError;
				yield break;
			}
			
			string response = WWWRequest.text;
			if( String.IsNullOrEmpty( response ) ) {
				SLog.e( "WebApiRequest::ParseResponseObject - server response is empty! Reporting invalid response."  );
				Result = RequestResult.InvalidResponse;
				yield break;
			}

			int workId = Serializations.AsyncDesMJ( response );
			float waitStartTime = Time.realtimeSinceStartup;
			while( Serializations.IsDeserializing( workId ) ) {
				if( Time.realtimeSinceStartup - waitStartTime > 1.0f ) {
					waitStartTime = Time.realtimeSinceStartup;
				}
				yield return true;
			}

			// A response that parses to anything but a dictionary counts as InvalidResponse.
			ResponseObject = Serializations.FinalizeDes( workId ) as Dictionary<string,System.Object>;
			if( ResponseObject == null ) {
				SLog.e( "WebApiRequest::ParseResponseObject - could not parse response '"+response+"'" );
				Result = RequestResult.InvalidResponse;
				yield break;
			}

			if( ResponseObject != null && ResponseObject.ContainsKey( "st" ) ) {
				DateTime st;
				// A server time that is present but unparsable fails the whole response.
				if( ParseServerTime( (string) ResponseObject["st"], out st ) ) {
					api.LastHeardServerTime = st;
				} else {
					Result = RequestResult.InvalidResponse;
					yield break;
				}
			}

			if( ResponseObject.ContainsKey( "Error" ) ) {
				// The code must arrive as a boxed long; a number not named in the enum is kept as
				// its raw value.
				ServerError = (ServerErrorCode) (long) ResponseObject[ "Error" ];
				Result = RequestResult.ServerError;
				// ObsoleteClient also sets the flag on the shared WebApi, so it outlives this
				// request.
				if( ServerError == ServerErrorCode.ObsoleteClient ) { api.OnObsoleteClient(); }
				yield break;
			}
		}
		
		/**
		 * Returns false if the time could not be parsed.
		 * */
		protected bool ParseServerTime( string timeStr, out DateTime dt ) {
			DateTime? pdt = Times.ParseUTCDateTime(timeStr);
			if( pdt == null ) {
				SLog.e("WebApiRequest::ParseServerTime - could not parse DateTime from time string '"+timeStr+"'.");
				// The out parameter must be assigned, so the current time fills it; callers must
				// go by the return value.
				dt = DateTime.Now;
				return false;
			}
			dt = (DateTime) pdt;
			return true;
		}

		#endregion
	}
}
