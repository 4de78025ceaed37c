/*
 * Registers a local account that has no server id yet through the server's create action, then
 * folds the server's reply back into that account. The constructor takes a copy of the local
 * account into SyncState and starts MakeRequest as a coroutine on the shared WebAccounts instance.
 * MakeRequest checks its inputs, serializes the copy, builds a signed form and hands off to
 * HandleRequest. HandleRequest runs the base response handling, then accepts either a full account
 * or only an assigned id. Each path sets Result and then calls InvokeCallback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

namespace ElriNex {
public class AccountCreateRequest : WebAccountRequest {
 
  public
  AccountCreateRequest(
      WebAccountCore localAccount,
      Credential cred,
      WebAccounts.AccountRequestCallback callback,
      object localObjref) {
    LocalAccount = localAccount;
    // SyncState is a copy made at construction, so the payload is the account as it was then. On
    // success this copy becomes the account's last sync state.
    SyncState = new WebAccountCore(localAccount);
    Cred = cred;
    Callback = callback;
    LocalObjref = localObjref;

    // The request starts itself, so callers only construct it and wait for the callback.
    Api.StartCoroutine(MakeRequest());
  }

  public Credential
  Cred {
    get;
    private set;
  }

  protected override IEnumerator
  MakeRequest() {
    // True allocates a fresh NewAccountVersion. It is sent as "nv" and becomes the current version
    // when the server answers with only an id.
    ResetRequest(true);

    if(LocalAccount == null) {
      SLog.e("AccountCreateRequest::MakeRequest - " + 
          "Client Error: provided local account is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    // A non-empty public id means the account already exists on the server, so creation is refused
    // before any network work.
    if(!String.IsNullOrEmpty(LocalAccount.PublicId)) {
      SLog.e("AccountCreateRequest::MakeRequest - " + 
          "Client Error: public id of local account " + 
          LocalAccount + " is not empty!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(!Api.CheckConfiguration()) {
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    string url = Api.ServerEndPoint + 
        "?gid=" + Api.appId + "&ver=" + Api.appVersion + 
        "&action=create";

    WWWForm form = new WWWForm();

    var accoDict = WebAccountCore.Pack(SyncState);

    yield return true;
    // The nested coroutine leaves its result in SentObject, where null means serialization failed.
    yield return Api.StartCoroutine(SerializeSentObject(accoDict));
    var accountJSON = SentObject;

    if(accountJSON == null) {
      SLog.e("AccountCreateRequest::MakeRequest - could not " +
          "serialize account " + SyncState + "!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    form.AddField("account", accountJSON);
    form.AddField("nv", NewAccountVersion);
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

    // The checksum hashes the app key, public name, numeric auth method and credential id. For
    // name Bob, method value 2 and id x, the hashed text is appKey + ":Bob,2,x".
    var sha1 = Crypt.sha1(
        Api.appKey + ":" + SyncState.PublicName + "," + (int)Cred.Method
        + "," + Cred.Id);

    form.AddField("cs", sha1);


    // Constructing the WWW sends the request. HandleRequest runs as its own coroutine, so
    // MakeRequest's enumerator ends here.
    WWWRequest = new WWW(url, form);

    Api.StartCoroutine(HandleRequest());
  }


  IEnumerator
  HandleRequest() {
    // If Result is still Undetermined after this step, the base handling recorded no transport or
    // parse error.
    yield return base.HandleRequest();

    // Honor earlier set Result if not OK.
    if(Result != RequestResult.Undetermined) {
      InvokeCallback();
      yield break;
    }

    // A full "account" reply may carry server-side edits. An "aid"-only reply means the server
    // stored exactly what was sent.
    if(ResponseObject.ContainsKey("account")) {
      ServerAccount = ResponseObject.ContainsKey("account") ? 
          WebAccountCore.Unpack(
            (Dictionary<string, object>)ResponseObject["account"])
          : null;

      if(ServerAccount == null) {
        SLog.e("AccountCreateRequest::HandleRequest - could not unpack " +
          "account from server response '" + WWWRequest.text + "'.");
        Result = RequestResult.InvalidResponse;
        InvokeCallback();
        yield break;
      }

      // The snapshot takes the server's ids before it is compared with the server account.
      SyncState.CopyIds(ServerAccount);

      var srvChanges = SyncState.ChangesTo(ServerAccount);

      if(srvChanges != null && !srvChanges.IsEmpty()) {
        // There were changes introduced to the account being created on
        // the server side.
        // Given our client is the one initiating account creation,
        // there should be none - but we'd still like to synchronize the
        // client account with the server state.
        if(LocalAccount.CombineServerState(ServerAccount)) {
        } else {
          SLog.e("AccountCreateRequest::HandleRequest - "+
              "LocalAccount did not combine changes " +
              "from server.  Reporting ClientError.");
          Result = RequestResult.ClientError;
          InvokeCallback();
          yield break;
        }
      }

      // Ids reach LocalAccount only after any combining has succeeded; a failed combine returned
      // above.
      LocalAccount.CopyIds(ServerAccount);

      // Reflect the server account in the sync state and set current
      // versions on accounts.
      SetLastSync(LocalAccount, ServerAccount, ServerAccount.CurrentVersion);

    } else if(ResponseObject.ContainsKey("aid")) {
      // The id alone is applied to the snapshot, and LocalAccount then copies ids from that
      // snapshot.
      SyncState.PublicId = (string)ResponseObject["aid"];
      LocalAccount.CopyIds(SyncState);

      // Reflect that account created on server matches that raw account we
      // sent, set last syncState and current version.
      SetLastSync(LocalAccount, SyncState, NewAccountVersion);
    } else {
      SLog.e("AccountCreateRequest::HandleRequest - no account " +
          "or account id in server response " + WWWRequest.text + ".");
      Result = RequestResult.InvalidResponse;
      InvokeCallback();
      yield break;
    }

    // A session is optional here. If one is present but fails to unpack, the request reports
    // InvalidResponse even though ids were already copied onto LocalAccount.
    if(ResponseObject.ContainsKey("session")) {
      Session = ElriNex.Session.Unpack(
          (Dictionary<string, object>)ResponseObject["session"]);

      if(Session == null) {
        SLog.e("AccountCreateRequest::HandleRequest - could not unpack " +
            "session from server response " + WWWRequest.text + ".");
        Result = RequestResult.InvalidResponse;
        InvokeCallback();
        yield break;
      }
    }

    // Ok is reached only when the account branch and the optional session both succeeded.
    Result = RequestResult.Ok;
    InvokeCallback();
    yield break;

  }

} // class AccountCreateRequest
} // namespace ElriNex
