/*
 * Sends one web object's local changes to the server and reconciles concurrent edits. At
 * construction it takes a copy of the object as SyncState and computes Changes, then starts
 * MakeRequest at once. MakeRequest posts the serialized changes with the snapshot's server update
 * time. HandleRequest commits the snapshot as the last synced state on success. On a concurrent
 * change, it merges the server's state into both the snapshot and the live object and then either
 * finishes or retries with the remaining differences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public class WebObjectUpdateRequest : WebObjectRequest
	{
		public WebObjectUpdateRequest( WebObject localObject,
			Session session,
			WebObjects.WebObjectRequestCallback callback,
			object localObjref )
		{
			LocalObject = localObject;
			// Keeps a copy of the object as it was when sent, separate from LocalObject, which may
			// keep changing while the request is in flight.
			SyncState = new WebObject( LocalObject );
			Session = session;
			Callback = callback;
			LocalObjref = localObjref;
			if ( LocalObject != null )
			{
				// Changes are taken once here. Edits made later are not part of this request
				// unless a concurrent-change retry recomputes them.
				Changes = LocalObject.LocalChanges();
			}
			Api.StartCoroutine( MakeRequest() );
		}

		public WebObject LocalObject { get; private set; }

		public WebObjectChanges Changes { get; private set; }

		protected override IEnumerator MakeRequest()
		{
			ResetRequest();

			if ( LocalObject == null )
			{
				SLog.e( "WebObjectUpdateRequest::MakeRequest - Client Error: supplied local object is null." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			if ( Session == null )
			{
				SLog.e( "WebObjectUpdateRequest::MakeRequest - Client Error: session is null while updating " +
					LocalObject + "." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if ( Changes == null )
			{
				SLog.e( "WebObjectUpdateRequest::MakeRequest - Client Error: no changes for " +
					LocalObject + "." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if ( !Api.CheckConfiguration() )
			{
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			string url = Api.ServerEndPoint +
				"?gid=" + Api.appId +
				"&ver=" + Api.appVersion +
				"&action=update";

			WWWForm form = new WWWForm();
			form.AddField( "sid", Session.SessionId );
			form.AddField( "pid", Session.AccountId );
			// The "ut" field tells the server which version the changes were based on. Without it
			// the request is still sent, but an error is logged.
			if ( SyncState.ServerUpdateTime.HasValue )
			{
				form.AddField( "ut", Times.FormatUTCDateTime( SyncState.ServerUpdateTime.Value ) );
			}
			else
			{
				SLog.e( "WebObjectUpdateRequest::MakeRequest - server update time of '" + SyncState +
					"' is null. Seems like it was lost locally. Losing this info generates A LOT of unnecessary traffic." );
			}

			var packedChanges = WebObject.Pack( Changes );

			yield return true;

			yield return Api.StartCoroutine( SerializeSentObject( packedChanges ) );
			
			string serializedChanges = SentObject;
			if ( serializedChanges == null )
			{
				SLog.e( "WebObjectUpdateRequest::MakeRequest - Could not serialize changes! Reporting ClientError." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			form.AddField( "objchanges", serializedChanges );
			
			if ( !string.IsNullOrEmpty( Api.osInfo ) )
			{
				form.AddField( "os", Api.osInfo );
			}
			
			string sha1 = Crypt.sha1( Api.appKey + ":" + Session.AccountId + "," + Session.SessionId );
			form.AddField( "cs", sha1 );

			WWWRequest = new WWW( url, form );
			WebObjects.Instance.StartCoroutine( HandleRequest() );
		}

		IEnumerator HandleRequest()
		{
			yield return base.HandleRequest();
			
			if ( Result != RequestResult.Undetermined )
			{
				// On a concurrent change, the server's version is merged first into the snapshot
				// and then into the live object. The || short-circuits, so a failed merge of the
				// snapshot leaves LocalObject untouched, and the error Result is reported.
				if ( ServerError == ServerErrorCode.ConcurrentChange )
				{
					if ( !HandleServerChanges( SyncState, ServerObject ) || !HandleServerChanges( LocalObject, ServerObject ) )
					{
						SLog.e( "WebObjectUpdateRequest::HandleRequest - local object " + SyncState +
							" could not handle changed state " + ServerObject + " from server." );
						InvokeCallback();
						yield break;
					}

					// After the merge, Changes becomes the difference between the server object
					// and the snapshot. When it is null, nothing is left to send and the request
					// counts as Ok.
					Changes = ServerObject.ChangesTo( SyncState );
					if ( Changes == null )
					{
						SetLastSyncState( LocalObject, ServerObject );
						LocalObject.ServerUpdateTime = ServerObject.ServerUpdateTime;
						Result = RequestResult.Ok;
						// Clears the concurrent-change error so callers see a plain success.
						ServerError = ServerErrorCode.None;
						InvokeCallback();
						yield break;
					}
					
					// The callback is not invoked here. The retried request reports the final
					// outcome.
					Retry();
					yield break;
				}

				InvokeCallback();
				yield break;
			}

			// A missing or unparsable "ut" turns an otherwise successful response into
			// InvalidResponse.
			DateTime? serverUpdateTime = ResponseObject.ContainsKey( "ut" )
				? Times.ParseUTCDateTime( ( string ) ResponseObject["ut"] ) : (DateTime?)null;
			if ( !serverUpdateTime.HasValue )
			{
				SLog.e( "WebObjectUpdateRequest::HandleRequest - could not parse server update time from server response " +
					WWWRequest.text + "." );
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			
			// Records the snapshot that was actually sent as the synced state, not the current
			// LocalObject, and stamps the server's new update time on the live object.
			SetLastSyncState( LocalObject, SyncState );
			LocalObject.ServerUpdateTime = serverUpdateTime;
			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
}
