/*
 * Scene component through which the account requests are started; each method builds the matching
 * request object and returns it. The requests shown begin their network work in their own
 * constructors. A call therefore both sends and returns a handle whose Result and fields the
 * callback can read. Instance finds the component in the scene the first time it is needed and
 * caches it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex {

	public class WebAccounts : WebApi {

		private static WebAccounts _instance;
		public float receiveErrorSimulateProbability = 0.5f;
		/// <summary>
		/// Every account request reports completion through this delegate, passing itself so the
		/// callback can read Result, ServerError and the request's own fields.
		/// </summary>
		public delegate void AccountRequestCallback( WebAccountRequest request );

		public static WebAccounts Instance {
			get {
				if( _instance == null ) {
					// The scene is searched again on later calls only while no instance has been
					// found.
					_instance = (WebAccounts)UnityEngine.Object.FindObjectOfType( typeof(WebAccounts) );
					if( _instance == null ) { SLog.e( "WebAccounts::Instance_get - An instance of WebAccounts is needed in the scene, but there is none." ); }
				}
				return _instance;
			}
			set { _instance = value; }
		}
		
		private void Start() {
			// Running the checks on startup logs configuration problems early; the requests shown
			// also call CheckConfiguration before sending.
			CheckConfiguration();
		}

		public override bool CheckConfiguration () {
			bool allOk = base.CheckConfiguration();
			// The check looks at the singleton rather than at this component, so it fails whenever
			// the scene's instance is missing or inactive.
			if( Instance == null ) {
				SLog.e( "WebAccounts::CheckConfiguration - WebAccounts instance does not exist! API won't work." );
				allOk = false;
			} else if( ! Instance.gameObject.activeInHierarchy ) {
				SLog.e( "WebAccounts::CheckConfiguration - WebAccounts instance at '"+Instance.transform.GetPath()+"' is not active! API won't work." );
				allOk = false;
			}
			return allOk;
		}
		
		public AccountCreateRequest CreateAccount( WebAccountCore localAccount, Credential cred, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new AccountCreateRequest( localAccount, cred, callback, localObjref );
		}
		
		public LoginRequest Login( WebAccountCore localAccount, Credential cred, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new LoginRequest( localAccount, cred, callback, localObjref );
		}
		
		public AccountUpdateRequest UpdateAccount( WebAccountCore localAccount, Session session, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new AccountUpdateRequest( localAccount, session, callback, localObjref );
		}
		
		public CredentialAddRequest AddCredential( WebAccountCore localAccount, Session session, Credential cred, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new CredentialAddRequest( localAccount, session, cred, callback, localObjref );
		}
		
		public CredentialRemoveRequest RemoveCredential( WebAccountCore localAccount, Session session, Credential cred, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new CredentialRemoveRequest( localAccount, session, cred, callback, localObjref );
		}
		
		public CredentialsManageRequest ManageCredentials( WebAccountCore localAccount, Session session, List<Credential> remove, List<Credential> add, Dictionary<Session,List<AuthMethod>> move, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new CredentialsManageRequest( localAccount, session, remove, add, move, callback, localObjref );
		}
		
		public PasswordResetRequest RequestPasswordReset( string email, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			return new PasswordResetRequest( email, callback, localObjref );
		}

		public AccountsFetchRequest FetchAccounts( Session session, List<WebAccountFilter> filters, bool fetchData, AccountRequestCallback callback = null, System.Object localObjref = null ) {
			// The request takes the filters before the session, unlike the argument order of this
			// method.
			return new AccountsFetchRequest( filters, session, fetchData, callback, localObjref );
		}
	}
}
