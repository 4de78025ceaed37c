/*
 * Attaches a credential to an existing server account that is identified by a session. MakeRequest
 * sends the account's known versions, a fresh version and the credential, signed with the account
 * and session ids. On success HandleRequest records the credential id on both the snapshot and the
 * live account. It then makes the snapshot the last sync state; no account data is read from the
 * reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

namespace ElriNex {
public class CredentialAddRequest : WebAccountRequest {

  public
  CredentialAddRequest(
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
    // Adding a credential changes the account, so a fresh version is allocated. It is sent as "nv"
    // and becomes CurrentVersion on success.
    ResetRequest(/*allocateNewAccountVersion*/ true);

    if(LocalAccount == null) {
      SLog.e("CredentialAddRequest::MakeRequest - Client " +
          "Error: provided local account is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(Cred == null) {
      SLog.e("CredentialAddRequest::MakeRequest - Client " +
          "Error: provided credential is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(Session == null) {
      SLog.e("CredentialAddRequest::MakeRequest - Client " +
          "Error: provided session is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    ServerAccount = null;

    if(!Api.CheckConfiguration()) {
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    string url = Api.ServerEndPoint + 
        "?gid=" + Api.appId + "&ver=" + Api.appVersion + 
        "&action=credadd";

    WWWForm form = new WWWForm();

    form.AddField("aid", Session.AccountId);
    form.AddField("nv",  NewAccountVersion);
    form.AddField("sid", Session.SessionId);
    if(LocalAccount.KnownVersions != null) {
      // Known versions are joined with commas and empty entries are kept, so "a", "" and "b" give
      // "a,,b".
      form.AddField("kv", Strings.Join(",",
            LocalAccount.KnownVersions, null, /*skipEmpty*/ false));
    } else {
      // Without known versions the request stops before anything is sent.
      SLog.e("CredentialAddRequest::MakeRequest - known versions of " +
          "account '" + LocalAccount + "' is null! Reporting ClientError.");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }
    form.AddField("authm", "" + (int)Cred.Method);
    form.AddField("id", Cred.Id);
    if(!String.IsNullOrEmpty(Cred.Key)) {
      form.AddField("key", Cred.Key);
    }

    if(Cred.Method == AuthMethod.EmailAndPassword &&
        ((EmailCredential)Cred).RequireVerification) {
      form.AddField("req_verification", "1");
    }

    if(!String.IsNullOrEmpty(Api.osInfo)) {
      form.AddField("os", Api.osInfo);
    }

    // Unlike the create checksum, this one uses the session's account id and session id instead of
    // the credential id: appKey + ":" + aid + "," + method + "," + sid.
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



    // The id is written into both the snapshot and the live account, so the two agree once the
    // snapshot becomes the last sync state.
    AddPrivateId(SyncState, Cred);
    AddPrivateId(LocalAccount, Cred);

    // Set last sync data to what we sent to server and set current
    // versions.
    SetLastSync(LocalAccount, SyncState, NewAccountVersion);

    Result = RequestResult.Ok;
    InvokeCallback();
    yield break;
  }


} // class CredentialAddRequest
} // namespace ElriNex
