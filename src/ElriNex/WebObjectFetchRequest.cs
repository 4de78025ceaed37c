/*
 * Runs one asynchronous fetch of web objects that match a set of filters. The constructor stores
 * the inputs and starts MakeRequest at once, so callers only supply a callback. MakeRequest
 * validates the session, filters and configuration, packs and serializes the filters, then posts a
 * form and hands off to HandleRequest. HandleRequest waits for the shared base handling, then
 * unpacks the "oc" object count and the entries "o0", "o1" and so on into Objects. Every exit path
 * sets Result and invokes the callback once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	public class WebObjectFetchRequest : WebObjectRequest
	{
		/// <summary>
		/// The request starts from the constructor, so all properties must be assigned before the
		/// coroutine is started on the last line.
		/// </summary>
		public WebObjectFetchRequest( List<WebObjectFilter> filters,
			Session session,
			WebObjects.WebObjectRequestCallback callback,
			object localObjref )
		{
			Filters = filters;
			Session = session;
			Callback = callback;
			LocalObjref = localObjref;
			Api.StartCoroutine( MakeRequest() );
		}

		public List<WebObjectFilter> Filters { get; private set; }

		public WebObject[] Objects { get; private set; }

		protected override IEnumerator MakeRequest()
		{
			ResetRequest();
			// Clears results from any earlier run so a retried request never reports stale
			// objects.
			Objects = null;

			if ( Session == null )
			{
				SLog.e( "WebObjectFetchRequest::MakeRequest - Client Error: session is null while trying to fetch WebObjects." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			if ( Filters == null || Filters.Count == 0 )
			{
				SLog.e( "WebObjectFetchRequest::MakeRequest - Client Error: no filters while trying to fetch WebObjects. At least 1 filter must be present." );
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
				"&action=fetch";

			WWWForm form = new WWWForm();
			form.AddField( "sid", Session.SessionId );
			form.AddField( "pid", Session.AccountId );
			
			var packedFilters = WebObjectFilter.Pack( Filters );
			
			// Yielding a plain value makes Unity resume the coroutine on the next frame, before
			// serialization begins.
			yield return true;
			
			// SerializeSentObject leaves its output in SentObject, and null there signals that
			// serialization failed.
			yield return Api.StartCoroutine( SerializeSentObject( packedFilters ) );
			
			string serializedFilters = SentObject;
			if ( serializedFilters == null )
			{
				SLog.e( "WebObjectFetchRequest::MakeRequest - Could not serialize filters! Reporting ClientError." );
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			
			form.AddField( "filters", serializedFilters );
			
			if ( !string.IsNullOrEmpty( Api.osInfo ) )
			{
				form.AddField( "os", Api.osInfo );
			}
			
			// The checksum covers the app key, account id and session id, joined as
			// "key:account,session".
			string sha1 = Crypt.sha1( Api.appKey + ":" + Session.AccountId + "," + Session.SessionId );
			form.AddField( "cs", sha1 );

			WWWRequest = new WWW( url, form );
			WebObjects.Instance.StartCoroutine( HandleRequest() );
		}

		IEnumerator HandleRequest()
		{
			yield return base.HandleRequest();
			
			// If base handling already settled Result, for example with a transport error, that
			// outcome is reported as it stands.
			if ( Result != RequestResult.Undetermined )
			{
				InvokeCallback();
				yield break;
			}

			int? objectCount = Collections.GetInt( ResponseObject, "oc", true );

			if ( objectCount == null )
			{
				SLog.e( "WebObjectFetchRequest::HandleRequest - no object count in server response " +
					WWWRequest.text + "." );
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}

			// With a count of 0 the loop never runs, so Objects stays null while Result is still
			// Ok. A count of 2 expects the keys "o0" and "o1".
			for ( int i = 0; i < objectCount.Value; ++i )
			{
				if ( Objects == null )
				{
					Objects = new WebObject[objectCount.Value];
				}
				
				WebObject obj = ResponseObject.ContainsKey( "o"+i ) ?
						WebObject.Unpack( ( Dictionary<string, object> ) ResponseObject["o"+i] ) : null;

				Objects[i] = obj;

				// A single missing or unreadable entry discards the whole array, so callers get
				// either every object or none.
				if ( obj == null )
				{
					SLog.e( "WebObjectFetchRequest::HandleRequest - could not unpack object " + i
						+ " from server response " + WWWRequest.text + "." );
					Objects = null;
					Result = RequestResult.InvalidResponse;
					InvokeCallback();
					yield break;
				}
			}
			
			Result = RequestResult.Ok;
			InvokeCallback();
			yield break;
		}
	}
}
