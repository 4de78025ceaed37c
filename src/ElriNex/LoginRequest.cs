/*
 * Logs in with a credential, optionally on behalf of an existing local account. No snapshot is
 * taken and no version is allocated; known versions are sent when a local account has them. On
 * reply, an included account is unpacked, checked for an id conflict and merged through
 * HandleServerChanges. A session is then required. Result becomes Ok only if no earlier step set
 * another value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

namespace ElriNex {
public class LoginRequest : WebAccountRequest {

  public
  LoginRequest(WebAccountCore localAccount, 
      Credential cred,
      WebAccounts.AccountRequestCallback callback,
      object localObjref) {
    LocalAccount = localAccount;
    Cred = cred;
    Callback = callback;
    LocalObjref = localObjref;

    Api.StartCoroutine(MakeRequest());
  }

  public Credential
  Cred {
    get;
    private set;
  }

  protected override IEnumerator
  MakeRequest() {
    // Logging in does not modify the account, so no version is allocated.
    ResetRequest(false);

    if(!Api.CheckConfiguration()) {
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(Cred == null) {
      SLog.e("LoginRequest::MakeRequest - Client Error: provided " +
          "credential is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    string url = Api.ServerEndPoint + 
        "?gid=" + Api.appId + "&ver=" + Api.appVersion + 
        "&action=login";

    WWWForm form = new WWWForm();

    form.AddField("authm", "" + (int)Cred.Method);
    form.AddField("id", Cred.Id);
    if(!String.IsNullOrEmpty(Cred.Key)) {
      form.AddField("key", Cred.Key);
    }

    // LocalAccount may be null for a fresh login, in which case "kv" is left out.
    if(LocalAccount != null && LocalAccount.KnownVersions != null) {
      form.AddField("kv", Strings.Join(",",
            LocalAccount.KnownVersions, null, /*skipEmpty*/ false));

    }

    if(!String.IsNullOrEmpty(Api.osInfo)) {
      form.AddField("os", Api.osInfo);
    }
    // The hashed text is appKey + ":" + method + "," + id; the empty string adds nothing.
    var sha1 = Crypt.sha1(
        Api.appKey + ":" + "" + (int)Cred.Method + "," + Cred.Id);

    form.AddField("cs", sha1);

    WWWRequest = new WWW(url, form);

    Api.StartCoroutine(HandleRequest());
  }


  IEnumerator
  HandleRequest() {
    yield return base.HandleRequest();

    // Honor earlier set Result if not OK.
    if(Result != RequestResult.Undetermined) {
      InvokeCallback();
      yield break;
    }

    // The account is optional; without it, only the session is read.
    if(ResponseObject.ContainsKey("account")) {
      ServerAccount = WebAccountCore.Unpack(
          (Dictionary<string, object>)ResponseObject["account"]);

      if(ServerAccount == null) {
        SLog.e("LoginRequest::HandleRequest - could not unpack "+
            "account from server response " + WWWRequest.text + ".");
        Result = RequestResult.InvalidResponse;
        InvokeCallback();
        yield break;
      }

      // The unpacked account gets a copy of itself as its baseline before any merge.
      ServerAccount.lastSyncState = new WebAccountCore(ServerAccount);

      if(LocalAccount != null) {
        // This should never happen - client should clear local account
        // if no account/aid in server response.
        if(!String.IsNullOrEmpty(LocalAccount.PublicId) &&
            LocalAccount.PublicId != ServerAccount.PublicId) {
          // Processing continues after this conflict. The final Undetermined check keeps
          // AccountConflict from becoming Ok, but the merge step below may replace it.
          Result = RequestResult.AccountConflict;
          // ... but just to be safe, fall-through and let the app handle
          // the conflicting changes.
        }

        // Login happended smoothly, but we may need to merge
        // local and server changes.
        try {
          if(!HandleServerChanges(LocalAccount, ServerAccount)) {
            SLog.e("LoginRequest::HandleRequest - account " + LocalAccount +
                " could not handle changes in " + 
                " server account " + ServerAccount + ". Reporting " +
                "result ServerError with value ConcurrentChange.");
            Result = RequestResult.ServerError;
            ServerError = ServerErrorCode.ConcurrentChange;
          }
        } catch(Exception e) {
          SLog.e("LoginRequest::HandleRequest - exception " + e.Message +
            " when trying to handle server changes. Setting result to " + 
            "ClientError.");
          Result = RequestResult.ClientError;
        }
      }
    } // end if response object has 'account'

    // Login requires a session. A missing or unreadable session overrides any earlier Result with
    // InvalidResponse.
    Session = ResponseObject.ContainsKey("session") ? 
      Session.Unpack((Dictionary<string, object>)ResponseObject["session"])
      : null;

    if(Session == null) {
      SLog.e("LoginRequest::HandleRequest - could not unpack session from " +
          "server response " + WWWRequest.text + ".");
      Result = RequestResult.InvalidResponse;
      InvokeCallback();
      yield break;
    }

    // Ok is assigned only when no conflict, merge failure or exception set Result first.
    if(Result == RequestResult.Undetermined) {
      Result = RequestResult.Ok;
    }
    InvokeCallback();
    yield break;
  }

} // class LoginRequest 
} // namespace ElriNex
