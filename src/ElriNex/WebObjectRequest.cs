using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex {
	// A request towards / response from the server regarding objects (i.e. getObject, setObject, deleteObject).
	public abstract class WebObjectRequest : WebApiRequest {
		// Singleton instance to api
		private WebObjects _api;

		// Protected access to api
		protected WebObjects Api {
			get {
				if(_api == null) {
					// Resolved lazily so that construction does not depend on the WebObjects
					// singleton already existing.
					_api = WebObjects.Instance;
				}
				return _api;
			}
		}

		// Facilitate access to associated session and local object reference
		public Session Session { get; protected set; }
		public object LocalObjref { get; protected set; }
		
		// State of the object upon our original request (i.e. at the time of the server request, this
		// information is sent to the server and reflects the objects state during the last sync). 
		// Note that this is set to a pointer to the object's lastSyncState upon success(i.e. which is then 
		// updated to the current state on application).
		protected WebObject SyncState { get; set; }
		
		// Called with completed or failed request.
		public WebObjects.WebObjectRequestCallback Callback { get; protected set; }
		
		// Facilitate access to the current version of the requested object as provided by the server
		public WebObject ServerObject { get; private set; }
		
		protected WebObjectRequest() {
		}

		// Attempt to repeat request. Will reset internal state
		// (with exception of the object pointing to the local (web) object that the request is for).	
		public override void Retry(float retryDelay = 0.0f) {
			Api.StartCoroutine(RetryRoutine(retryDelay));
		}
		
		IEnumerator RetryRoutine(float retryDelay) {
			if(retryDelay > 0) {
				yield return new WaitForSeconds(retryDelay);
			}
			// Incremented after the delay, just before the request is sent again.
			RetryCount++;
			// Call next instance of MakeRequest
			Api.StartCoroutine(MakeRequest());
		}
		
		protected void InvokeCallback() {
			if(Callback != null) {
				Callback(this);
			}
		}

		// Reset internal structures
		override protected void ResetRequest() {
			base.ResetRequest();
			ServerObject = null;
		}

		// Do some basic error checking and server response handling shared by most derived classes.
		protected IEnumerator HandleRequest() {
			if(WWWRequest == null) {
				SLog.e("WebObjectRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				yield break;
			}
			yield return WWWRequest;

			// Handle general web error (i.e. message could not be sent)
			if(!String.IsNullOrEmpty(WWWRequest.error)) {
				Result = RequestResult.RequestError;
				yield break;
			}

			// Attempt to parse the server's response (thereby setting the request's result according
			// to the outcome).
			yield return Api.StartCoroutine(ParseResponseObject(Api));
			
			// On concurrent writes or denied access, unpack the server's object state so that it can be
			// handled against the local object, cf. WebObject methods.
			if(Result == RequestResult.ServerError) {
				if(ServerError == ServerErrorCode.ConcurrentChange || ServerError == ServerErrorCode.AccessDenied) {
					// Only these two errors carry an "object" entry in the response, which is why
					// it is not read for other server errors.
					ServerObject = WebObject.Unpack((Dictionary<string,object>)ResponseObject["object"]);
					if(ServerObject == null) {
						SLog.e("WebObjectRequest::HandleRequest - could not unpack object from server response " + 
						       WWWRequest.text + ".");
						// A conflict response whose object cannot be unpacked is downgraded to
						// InvalidResponse, so callers never see ServerError with a null
						// ServerObject.
						Result = RequestResult.InvalidResponse;
						yield break;
					}
				}
			}
		}
		
		// Upon successful sync with the server, updates the local object's sync state, i.e. upon which it will treat
		// its local state as the new server state (when the next sync is requested).
		protected void SetLastSyncState(WebObject obj, WebObject syncState) {
			// Stores the reference itself, not a copy. The caller must not change syncState later.
			obj.lastSyncState = syncState;
			// We don't need to know whether our uptodate server version was already present as our last sync state,
			// so clear it to save memory.
			obj.lastSyncState.lastSyncState = null;
		}

		protected bool HandleServerChanges(WebObject localObj, WebObject serverObj) {
			if(localObj.lastSyncState == null) {
				SLog.e("WebObjectRequest::HandleServerChanges - local object " + localObj + 
				       " has null lastSyncState and object's state has been updated in server! " +
				       "Seems like this information was lost locally. Don't know whether to ask local object to apply or combine changes. Reporting error.");
				return false;
			}
			
			// Checks local changes directly; a null lastSyncState was already handled above, so
			// there is no error log here.
			if(localObj.lastSyncState.ChangesTo(localObj) == null) {
				// No local changes, just apply server state
				localObj.ApplyServerState(serverObj);
				// serverObj becomes the local baseline, and ApplyServerState copied its fields, so
				// later local edits still show as changes.
				SetLastSyncState(localObj, serverObj);
				return true;
			}
			// Call CombineServerState to ask local object to pick server changes (if it can)
			if(localObj.CombineServerState(serverObj)) {
				// Take over the server update time, this is relevant for
				// cases where the object has local changes. Before we had a condition where
				// a client/device pushes updates to the server then never does so again (as it always
				// receives CR because our checks came before we applied CR). Later, another client would
				// create CR (with more time passed) while the first client's version would always
				// win. Hence, pull in the server's version into our local version after we have accepted
				// it's state as our own!
				localObj.ServerUpdateTime = serverObj.ServerUpdateTime;
				SetLastSyncState(localObj, serverObj);
				return true;
			}
			// Returns false when CombineServerState declines; the local object is left unchanged
			// and the caller must handle the server state.
			return false;
		}
	}
}
