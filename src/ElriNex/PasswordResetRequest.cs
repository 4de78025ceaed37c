/*
 * Asks the server to start a password reset for an e-mail address through the "spassreset" action.
 * The address is checked before the configuration, and the checksum covers the app key and the
 * address. Any outcome where the base handler found no error is reported as Ok.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex {
	
	public class PasswordResetRequest : WebAccountRequest {
		
		public PasswordResetRequest( string email, WebAccounts.AccountRequestCallback callback, System.Object localObjref ) : base() {
			Email = email;
			Callback = callback;
			LocalObjref = localObjref;

			Api.StartCoroutine( MakeRequest() );
		}
		
		public string Email { get; private set; }
		
		protected override System.Collections.IEnumerator MakeRequest() {
			ResetRequest( false );
			
			// An invalid address ends the request as ClientError without contacting the server.
			if( ! Strings.IsValidEmail( Email ) ) {
				SLog.e( "PasswordResetRequest::MakeRequest - provided email "+ Email +" is not valid e-mail address." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			if( ! Api.CheckConfiguration() ) {
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=spassreset";
			
			WWWForm form = new WWWForm();
			form.AddField( "id", Email );
			if( !string.IsNullOrEmpty( Api.osInfo ) ) { form.AddField( "os", Api.osInfo ); }
			string sha1 = Crypt.sha1( Api.appKey + ":" + Email );
			form.AddField( "cs", sha1 );
			WWWRequest = new WWW( url, form );

			Api.StartCoroutine( HandleRequest() );
		}
		
		private System.Collections.IEnumerator HandleRequest() {
			// Handle the response from WWW request
			yield return base.HandleRequest();
			
			// If there was an error, just invoke the callback and return if there was.
			if( Result != RequestResult.Undetermined ) {
				InvokeCallback();
				yield break;
			}
			
			// The response carries nothing else to read; reaching here means no transport, parse
			// or server error was found.
			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
}
