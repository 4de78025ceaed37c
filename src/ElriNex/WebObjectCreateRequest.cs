using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex {
	// Handle requests to server regarding object creation.
	public class WebObjectCreateRequest : WebObjectRequest {
		// Local wo object we want to create (becomes part of the web object clone).
		public WebObject LocalObject { get; private set; }
		
		public WebObjectCreateRequest(WebObject localObject, Session session, WebObjects.WebObjectRequestCallback callback, object localObjref) {
			// Make session owner the default object manager (this is needed as otherwise only an administrative key could manage this object).
			localObject.ManageACLAdd(session.AccountId);
			LocalObject = localObject;
			// The packed copy is what gets sent; local edits made while the request runs stay
			// visible as changes after success.
			SyncState = new WebObject(localObject);
			Session = session;
			Callback = callback;
			LocalObjref = localObjref;
			// Let her rip!
			Api.StartCoroutine(MakeRequest());
		}
		
		override protected IEnumerator MakeRequest() {
			// Sanity Checks
			if(Session == null) {
				SLog.e("WebObjectCreateRequest::MakeRequest - Client Error: session is null while requesting create for " +
				       LocalObject + ".");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			if(LocalObject == null) {
				SLog.e("WebObjectCreateRequest::MakeRequest - Client Error: provided local object is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			// A create needs an object without a server id; the id is assigned from the response.
			if(!String.IsNullOrEmpty(LocalObject.PublicId)) {
				SLog.e("WebObjectCreateRequest::MakeRequest - Client Error: public id of local object " + LocalObject + " is not empty!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			if(String.IsNullOrEmpty(LocalObject.ObjectType)) {
				SLog.e("WebObjectCreateRequest::MakeRequest - Client Error: ObjectType of local object " + LocalObject + " is empty!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			// Sanity checks regarding configuration
			if(! Api.CheckConfiguration()) {
				// Api::Configuration will print reason for failure
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			// Collect transmission data, sent our request state which is used by the server to check whether
			// object was previously updated.
			Dictionary<string,object> packedObject = WebObject.Pack(SyncState);

			// Allow a frame cycle for the app to do some work
			yield return true;

			// Serialize object in separate thread
			yield return Api.StartCoroutine(SerializeSentObject(packedObject));
			String serializedObject = SentObject;
			if(serializedObject == null) {
				SLog.e("WebObjectCreateRequest::MakeRequest - Couldn't serialize to-be sent object! Reporting ClientError.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			// Send request
			string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=create";
			WWWForm form = new WWWForm();
			form.AddField("object", serializedObject);
			form.AddField("pid", Session.AccountId);
			form.AddField("sid", Session.SessionId);
			if(!String.IsNullOrEmpty(Api.osInfo)) {
				form.AddField("os", Api.osInfo);
			}
			// Add cs (connection signature)
			string sha1 = Crypt.sha1(Api.appKey + ":" + Session.AccountId + "," + Session.SessionId);
			form.AddField("cs", sha1);
			WWWRequest = new WWW(url, form);
			// Runs the derived HandleRequest, which hides the base method with new semantics and
			// calls it first.
			WebObjects.Instance.StartCoroutine(HandleRequest());
		}

		IEnumerator HandleRequest() {
			// Check generic circumstances such as connection or server error
			yield return base.HandleRequest();
			// Both client and server errors end here; unlike sync requests, a create does not
			// handle ConcurrentChange.
			if(Result != RequestResult.Undetermined) {
				InvokeCallback();
				yield break;
			}

			// Response should contain the objects new public id and server update time.
			string publicId = ResponseObject.ContainsKey("id") ? (string)ResponseObject["id"] : null;
			if(String.IsNullOrEmpty(publicId)) {
				SLog.e("WebObjectCreateRequest::HandleRequest - no id in server response '" + WWWRequest.text + "'.");
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			// As with created on object instances, updateTime is a UTC+0HHMM timestamp
			DateTime? serverUpdateTime = ResponseObject.ContainsKey("ut") ? Times.ParseUTCDateTime((string)ResponseObject["ut"]) : null;
			if(serverUpdateTime == null) {
				SLog.e("WebObjectCreateRequest::HandleRequest - could parse update time from server response '" + WWWRequest.text + "'.");
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			LocalObject.PublicId = publicId;
			LocalObject.ServerUpdateTime = serverUpdateTime;
			SyncState.PublicId = publicId;
			SyncState.ServerUpdateTime = serverUpdateTime;
			// The baseline is the state that was sent, completed with the server assigned id and update time.
			SetLastSyncState(LocalObject, SyncState);

			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
}
