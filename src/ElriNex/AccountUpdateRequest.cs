/*
 * Pushes the local account's unsynced changes to the server as an "update" action and records the
 * new sync point on success. The constructor works out the changes against the account's last
 * synced state and starts MakeRequest at once. MakeRequest validates its inputs, builds the form,
 * serializes the changes and hands off to HandleRequest. When the server reports a concurrent
 * change, HandleRequest takes in the server state, works out the changes again against it and
 * retries. In every other case it ends with a single callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex {
	
	public class AccountUpdateRequest : WebAccountRequest {
		
		public AccountUpdateRequest( WebAccountCore localAccount, Session session, WebAccounts.AccountRequestCallback callback, System.Object localObjref ) : base() {

			LocalAccount = localAccount;
			// SyncState is built from the account as it stands at construction; on success it is
			// what SetLastSync records together with NewAccountVersion.
			SyncState = new WebAccountCore( localAccount );
			Session = session;
			Callback = callback;
			LocalObjref = localObjref;
			
			// The changes run from the last synced state to the current account; with no
			// lastSyncState, AccountChanges stays null and MakeRequest reports ClientError instead
			// of sending.
			if( localAccount!= null && localAccount.lastSyncState != null ) AccountChanges = localAccount.lastSyncState.ChangesTo( localAccount );
			else {
				AccountChanges = null;
				SLog.e( "AccountUpdateRequest - Client Error: can't determine required changes for account '"+localAccount+"' as account's lastSyncState is null." );
			}
			
			Api.StartCoroutine( MakeRequest() );
		}
		
		public WebAccountCoreChanges AccountChanges { get; private set; }
		
		protected override System.Collections.IEnumerator MakeRequest() {
			ResetRequest( true );
			
			if( LocalAccount == null ) {
				SLog.e( "AccountUpdateRequest::MakeRequest - Client Error: supplied local account is null." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if( AccountChanges == null ) {
				SLog.e( "AccountUpdateRequest::MakeRequest - Client Error: changes to be made is null for "+LocalAccount+"." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if( Session == null ) {
				SLog.e( "AccountUpdateRequest::MakeRequest - Client Error: session is null for "+LocalAccount+"." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			ServerAccount = null;
			
			if( ! Api.CheckConfiguration() ) {
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=update";
			
			WWWForm form = new WWWForm();
			form.AddField( "sid", Session.SessionId );
			// "kv" carries every version the client knows as a comma-joined list, e.g. versions 3
			// and 4 become "3,4"; with no list the request is aborted as ClientError.
			form.AddField( "nv", NewAccountVersion );
			if( LocalAccount.KnownVersions != null ) {
				string versions = Strings.Join( ",", LocalAccount.KnownVersions );
				form.AddField( "kv", versions );
			} else {
				SLog.e( "AccountUpdateRequest::MakeRequest - known versions of account '"+LocalAccount+"' is null! Reporting ClientError." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			Dictionary<string,System.Object> changes = WebAccountCoreChanges.Pack( AccountChanges );
			// Yielding once lets a frame pass before the packed changes are serialized.
			yield return true;
			yield return Api.StartCoroutine( SerializeSentObject( changes ) );
			string serializedChanges = SentObject;
			if( serializedChanges == null ) {
				SLog.e( "AccountUpdateRequest::MakeRequest - could not serialize changes! Reporting ClientError." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			form.AddField( "plrchanges", serializedChanges );
			if( !string.IsNullOrEmpty( Api.osInfo ) ) { form.AddField( "os", Api.osInfo ); }
			// The checksum is the SHA-1 of "appKey:publicId,sessionId", tying the request to this
			// account and session.
			string sha1 = Crypt.sha1( Api.appKey + ":" +AccountChanges.PublicId + "," + Session.SessionId );
			form.AddField( "cs", sha1 );
			
			WWWRequest = new WWW( url, form );
			Api.StartCoroutine( HandleRequest() );
		}
		
		private System.Collections.IEnumerator HandleRequest() {
			// Handle the response from WWW request
			yield return base.HandleRequest();
			
			// If there was an error, just invoke the callback and return if there was.
			if( Result != RequestResult.Undetermined ) {
				// If there was a concurrent change, call back with the account changes required to sync
				// the server state on the device.
				if( ServerError == ServerErrorCode.ConcurrentChange ) {
					try {
						// A false return leaves Result as the server error and reports it through
						// the callback.
						if( ! HandleServerChanges( LocalAccount, ServerAccount ) ) {
							SLog.e( "AccountUpdateRequest::HandleRequest - local account "+ LocalAccount +" could not handle account state from server: "+ ServerAccount );
							InvokeCallback();
							yield break;
						}
					} catch( Exception e ) {
						SLog.e( "AccountUpdateRequest::HandleRequest - exception " + e.Message + " when trying to handle server changes. Setting result to ClientError." );
						Result = RequestResult.ClientError;
						InvokeCallback();
						yield break;
					}
					// Check what need's to be synced to the server (should normally be at least plr account balance)
					AccountChanges = ServerAccount.ChangesTo( LocalAccount );
					// No remaining difference means the local account already matches the server,
					// so the conflict counts as resolved: Ok with the error cleared.
					if( AccountChanges == null ) {
						Result = RequestResult.Ok;
						ServerError = ServerErrorCode.None;
						InvokeCallback();
						yield break;
					}
					// Server might have changed since our last sync, refresh it to remote account state
					SyncState = new WebAccountCore( LocalAccount );
					// Retry updating the account since we now have a server version
					Retry();
					yield break;
				}
				InvokeCallback();
				yield break;
			}
			
			// Result still Undetermined here means the base handler found no error.
			SetLastSync( LocalAccount, SyncState, NewAccountVersion );
			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
}
