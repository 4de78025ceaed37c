/*
 * Sends one "credmg" request that removes credentials, adds credentials and lists authentication
 * methods tied to other sessions, all as indexed form fields. MakeRequest builds the form group by
 * group, yielding a frame after each non-empty group. It refuses to send when no change is listed.
 * HandleRequest either reports the server's error, working out which added credential was
 * reserved, or applies the removals and additions to both SyncState and the local account. In that
 * second case it then records the new sync.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public class CredentialsManageRequest : WebAccountRequest
	{
		public CredentialsManageRequest(WebAccountCore localAccount, Session session, List<Credential> removedCredentials, List<Credential> addCredentials, Dictionary<Session, List<AuthMethod>> moveMethods, WebAccounts.AccountRequestCallback callback, System.Object localObjref) : base()
		{
			LocalAccount = localAccount;
			SyncState = new WebAccountCore( localAccount );
			Session = session;
			RemoveCredentials = removedCredentials;
			AddCredentials = addCredentials;
			MoveMethods = moveMethods;
			Callback = callback;
			LocalObjref = localObjref;

			Api.StartCoroutine( MakeRequest() );
		}

		public List<Credential> RemoveCredentials { get; private set; }
		public List<Credential> AddCredentials { get; private set; }
		/// <summary>
		/// Set only when the server rejects an added credential as reserved; it is the matching
		/// entry of AddCredentials.
		/// </summary>
		public Credential ReservedCredential { get; private set; }
		/// <summary>
		/// Each key is a session whose account and session ids are sent alongside every method
		/// listed for it.
		/// </summary>
		public Dictionary<Session, List<AuthMethod>> MoveMethods { get; private set; }

		protected override System.Collections.IEnumerator MakeRequest()
		{
			ResetRequest( true );
			
			if( ! Api.CheckConfiguration() ) {
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if( LocalAccount == null ) {
				SLog.e( "CredentialManageRequest::MakeRequest - Client Error: provided LocalAccount is null!" );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if( Session == null ) {
				SLog.e( "CredentialManageRequest::MakeRequest - Client Error: provided session is null!" );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=credmg";
			WWWForm form = new WWWForm();
			// "aid" here is the session's account id; per-credential ids use "aid0", "aid1" and so
			// on, which are separate keys.
			form.AddField( "aid", Session.AccountId );
			form.AddField( "nv", NewAccountVersion );
			form.AddField( "sid", Session.SessionId );
			if( LocalAccount.KnownVersions != null ) {
				form.AddField( "kv", Strings.Join( ",", LocalAccount.KnownVersions ) );
			} else {
				SLog.e( "CredentialsManageRequest::MakeRequest - no known versions for local account '" + LocalAccount + "'. Reporting ClientError." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			// Counts every removal, addition and listed method; e.g. one removal, two additions
			// and one session with two methods give 5.
			int changeCount = 0;
			
			if( RemoveCredentials != null && RemoveCredentials.Count > 0 ) {
				for( int i = 0; RemoveCredentials != null && i < RemoveCredentials.Count; i++ ) {
					form.AddField( "rm" + i, ""+((int) RemoveCredentials[i].Method) );
					form.AddField( "rid" + i, RemoveCredentials[i].Id );
				}
				changeCount += RemoveCredentials.Count;
				yield return true;
			}
			
			if( AddCredentials != null && AddCredentials.Count > 0 ) {
				for( int i = 0; i < AddCredentials.Count; i++ ) {
					form.AddField( "am" + i, ""+((int) AddCredentials[i].Method) );
					form.AddField( "aid" + i, AddCredentials[i].Id );
					if( AddCredentials[i].Key != null ) { form.AddField( "ak" + i, AddCredentials[i].Key ); }
					// An EmailAndPassword credential must be an EmailCredential or the cast
					// throws; its verification flag is sent only when set.
					if( AddCredentials[i].Method == AuthMethod.EmailAndPassword && ( (EmailCredential) AddCredentials[i] ).RequireVerification ) { form.AddField( "req_verification" + i, "1" ); }
				}
				changeCount += AddCredentials.Count;
				yield return true;
			}
			
			if( MoveMethods != null && MoveMethods.Count > 0 ) {
				// The index runs across all sessions, so two sessions with one method each produce
				// mvm0 and mvm1 rather than two mvm0 fields.
				int i = 0;
				foreach( KeyValuePair<Session, List<AuthMethod>> entry in MoveMethods ) {
					Session ses = entry.Key;
					List<AuthMethod> moveMethods = entry.Value;
					foreach( AuthMethod authm in moveMethods ) {
						form.AddField( "mvm" + i, (int) authm );
						form.AddField( "mvaid" + i, ses.AccountId );
						form.AddField( "mvsid" + i, ses.SessionId );
						i++;
						changeCount++;
					}
					yield return true;
				}
			}

			// A request with nothing to change is rejected locally rather than sent.
			if( changeCount == 0 ) {
				SLog.e( "CredentialsManageRequest::MakeRequest - no changes to make, reporting client error." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if( !string.IsNullOrEmpty( Api.osInfo ) ) { form.AddField( "os", Api.osInfo ); }
			// Unlike the update request, this checksum covers the session's account id instead of
			// a public id.
			string sha1 = Crypt.sha1( Api.appKey + ":" + Session.AccountId + "," + Session.SessionId );
			form.AddField( "cs", sha1 );
			WWWRequest = new WWW( url, form );
			
			Api.StartCoroutine( HandleRequest() );
		}

		private System.Collections.IEnumerator HandleRequest()
		{
			// Handle the response from WWW request
			yield return base.HandleRequest();
			
			// If there was an error, just invoke the callback and return if there was.
			if( Result != RequestResult.Undetermined ) {
				if( Result == RequestResult.ServerError && ServerError == ServerErrorCode.ReservedCredential ) {
					// The server names the rejected credential by its position in AddCredentials,
					// matching the "am"/"aid" indices that were sent.
					int? addIdx = Collections.GetInt( ResponseObject, "AddIdx", true );
					
					if( addIdx == null ) {
						SLog.e( "CredentialsManageRequest::HandleRequest - server reports " + ServerError + " but response " + WWWRequest.text + " does not contain AddIdx. Reporting Invalid Response." );
						Result = RequestResult.InvalidResponse;
						InvokeCallback();
						yield break;
					} else if( AddCredentials == null || AddCredentials.Count <= addIdx ) {
						SLog.e( "CredentialsManageRequest::HandleRequest - server reports " + ServerError + " with AddIdx " +addIdx+ " while our AddCredentials is " + Strings.Dump( AddCredentials ) + ". Reporting Invalid Response." );
						Result = RequestResult.InvalidResponse;
						InvokeCallback();
						yield break;
					}
					
					ReservedCredential = AddCredentials[ (int) addIdx ];
				}
				InvokeCallback();
				yield break;
			}
			
			// Removals and additions are applied to SyncState and the local account alike, so the
			// state passed to SetLastSync carries the same credentials.
			if( RemoveCredentials != null ) {
				for( int i = 0; i < RemoveCredentials.Count; i++ ) {
					RemovePrivateId( SyncState, RemoveCredentials[i] );
					RemovePrivateId( LocalAccount, RemoveCredentials[i] );
				}
			}
			if( AddCredentials != null ) {
				for( int i = 0; i < AddCredentials.Count; i++ ) {
					AddPrivateId( SyncState, AddCredentials[i] );
					AddPrivateId( LocalAccount, AddCredentials[i] );
				}
			}

			SetLastSync( LocalAccount, SyncState, NewAccountVersion );
			
			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
}
