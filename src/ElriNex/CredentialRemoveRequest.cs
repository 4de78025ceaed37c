/*
 * Removes a credential from a server account through the "credrm" action. It sends the same
 * session, version and known-version fields as credential add, with the same checksum, but no key
 * or verification flag. On success it clears the matching id from the snapshot and the live
 * account. The snapshot then becomes the last sync state under the new version.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

namespace ElriNex {
public class CredentialRemoveRequest : WebAccountRequest {

  public
  CredentialRemoveRequest(
      WebAccountCore localAccount,
      Session session,
      Credential cred,
      WebAccounts.AccountRequestCallback callback,
      object localObjref) {
    LocalAccount = localAccount;
    SyncState = new WebAccountCore(localAccount);
    Session = session;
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
    // Removal changes the account, so a fresh version is allocated for "nv" and for CurrentVersion
    // on success.
    ResetRequest(/*allocateNewAccountVersion*/ true);

    if(!Api.CheckConfiguration()) {
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(LocalAccount == null) {
      SLog.e("CredentialRemoveRequest::MakeRequest - Client " +
          "Error: provided LocalAccount is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(Session == null) {
      SLog.e("CredentialRemoveRequest::MakeRequest - Client " +
          "Error: provided session is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    string url = Api.ServerEndPoint + 
        "?gid=" + Api.appId + "&ver=" + Api.appVersion + 
        "&action=credrm";

    WWWForm form = new WWWForm();

    form.AddField("aid", Session.AccountId);
    form.AddField("nv",  NewAccountVersion);
    form.AddField("sid", Session.SessionId);
    // Known versions are required, and the request stops before sending if they are null.
    if(LocalAccount.KnownVersions != null) {
      form.AddField("kv", Strings.Join(",",
            LocalAccount.KnownVersions, null, /*skipEmpty*/ false));
    } else {
      SLog.e("CredentialRemoveRequest::MakeRequest - no known versions " +
          "for local account " + LocalAccount + ". Reporting Client Error.");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }
    // The credential is identified by method and id only; no key is sent.
    form.AddField("authm", "" + (int)Cred.Method);
    form.AddField("id", Cred.Id);

    if(!String.IsNullOrEmpty(Api.osInfo)) {
      form.AddField("os", Api.osInfo);
    }

    var sha1 = Crypt.sha1(
        Api.appKey + ":" + Session.AccountId + "," + (int)Cred.Method
        + "," + Session.SessionId);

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


    // RemovePrivateId clears a field only when it equals Cred.Id. On a mismatch it logs and leaves
    // the field, and the request still reports Ok.
    RemovePrivateId(SyncState, Cred);
    RemovePrivateId(LocalAccount, Cred);

    // Set last sync data to what we sent to server and set current
    // versions.
    SetLastSync(LocalAccount, SyncState, NewAccountVersion);

    Result = RequestResult.Ok;
    InvokeCallback();
    yield break;
  }


} // class CredentialRemoveRequest
} // namespace ElriNex
