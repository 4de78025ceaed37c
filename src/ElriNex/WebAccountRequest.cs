/*
 * Shared base for account requests. It holds the request's inputs and outputs, the WebAccounts
 * instance that runs its coroutines, and version allocation. It also provides the common response
 * handling and helpers that write credential ids and sync state. Subclasses implement MakeRequest
 * and their own HandleRequest, which yields to the base HandleRequest first. Retry re-runs
 * MakeRequest, which resets state through ResetRequest.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ElriNex;

namespace ElriNex {
public abstract class WebAccountRequest : WebApiRequest {

  private WebAccounts _api;


  protected
  WebAccountRequest() {

  }

  /// <summary>
  /// The singleton is looked up on first use and cached in _api.
  /// </summary>
  protected WebAccounts
  Api {
    get {
      if(_api == null) {
        _api = WebAccounts.Instance;
      }
      return _api;
    }
  }

  public Session
  Session {
    get;
    protected set;
  }

  public WebAccountCore
  LocalAccount {
    get;
    protected set;
  }

  public WebAccountCore
  ServerAccount {
    get;
    protected set;
  }

  public object
  LocalObjref {
    get;
    protected set;
  }

  protected WebAccountCore
  SyncState {
    get;
    set;
  }

  public WebAccounts.AccountRequestCallback
  Callback {
    get;
    protected set;
  }

  /// <summary>
  /// The retry runs on the WebAccounts instance, so the delay does not block the caller.
  /// </summary>
  public override void
  Retry(float retryDelay = 0) {
    Api.StartCoroutine(RetryRoutine(retryDelay));
  }

  private System.Collections.IEnumerator
  RetryRoutine(float retryDelay) {
    if(retryDelay > 0) {
      yield return new WaitForSeconds(retryDelay);
    }

    RetryCount++;

    // MakeRequest calls ResetRequest again, so requests that allocate versions get a new one on
    // each retry.
    Api.StartCoroutine(MakeRequest());
  }

 protected string
 NewAccountVersion {
   get;
   private set;
 }

 protected void
 ResetRequest(bool allocateNewAccountVersion) {
   base.ResetRequest();

   ServerAccount = null;
   if(allocateNewAccountVersion) {
     // The version is a PhpUniqid value followed by two random alphanumeric characters.
     NewAccountVersion = Strings.PhpUniqid() + 
       Strings.RandomAlphaNum(2);
   }
 }

 protected void
 InvokeCallback() {
   if(Callback != null) {
     // The callback receives the request itself and reads Result, Session, Accounts and the rest
     // from it.
     Callback(this);
   }
 }


protected System.Collections.IEnumerator
HandleRequest() {
  if(WWWRequest == null) {
    SLog.e("WebAccountRequest::HandleRequest - " + 
        "www request is null! This is unexpected, " +
        "reporting internal failure.");
    Result = RequestResult.ClientError;
    yield break;
  }

  // Yielding the WWW suspends this coroutine until the transfer finishes.
  yield return WWWRequest;

  bool simulateReceiveError = false;

  if(!String.IsNullOrEmpty(WWWRequest.error) ||
      simulateReceiveError) {
    // An error with the upload complete but the download incomplete means the server may have
    // applied the new version, so it is recorded on the local account as potentially sent.
    if(WWWRequest.uploadProgress == 1.0f) {
      if(WWWRequest.progress < 1.0f || simulateReceiveError) {
        if(!String.IsNullOrEmpty(NewAccountVersion) &&
            LocalAccount != null) {
          LocalAccount.AddPotentiallySentVersion(NewAccountVersion);

        }
      }
    }
    // Any transport error ends as RequestError, whatever the progress values were.
    Result = RequestResult.RequestError;
    yield break;
  }

  // ParseResponseObject fills ResponseObject and may set Result and ServerError.
  yield return Api.StartCoroutine(ParseResponseObject(Api));

  // On ConcurrentChange the server's copy of the account is unpacked for the caller. Result stays
  // ServerError, so subclass handlers pass it straight to the callback.
  if(Result == RequestResult.ServerError && 
      ServerError == ServerErrorCode.ConcurrentChange) {
    ServerAccount = WebAccountCore.Unpack(
        (Dictionary<string, object>)ResponseObject["account"]);

    if(ServerAccount == null) {
      SLog.e("WebAccountRequet::HandleRequest - could not unpack "+
          "account from server response " + WWWRequest.text + ".");
      Result = RequestResult.InvalidResponse;
      yield break;
    }

    ServerAccount.lastSyncState = new WebAccountCore(ServerAccount);
  }
}

protected void
AddPrivateId(WebAccountCore account, Credential addedCred) {
  // Auth methods not listed here leave the account unchanged.
  switch(addedCred.Method) {
  case AuthMethod.EmailAndPassword:
    account.email = addedCred.Id;
    break;

  case AuthMethod.Facebook:
    account.fbId = addedCred.Id;
    break;

  case AuthMethod.GameCenter:
    account.gcId = addedCred.Id;
    break;

  case AuthMethod.GooglePlayGames:
    account.gpgId = addedCred.Id;
    break;
  }
}

protected void
RemovePrivateId(WebAccountCore account, Credential removedCred) {
  switch(removedCred.Method) {
  case AuthMethod.EmailAndPassword:
    if(account.email == removedCred.Id) {
      account.email = null;

    } else {
      SLog.e("WebAccountRequest::RemovePrivateId - account.email '" + 
          account.email + "'!='" + removedCred.Id + "' (removedCred.Id)");
    }

    break;

  case AuthMethod.Facebook:
    if(account.fbId == removedCred.Id) {
      account.fbId = null;

    } else {
      SLog.e("WebAccountRequest::RemovePrivateId - account.fbId '" + 
          account.fbId + "'!='" + removedCred.Id + "' (removedCred.Id)");
    }

    break;

  case AuthMethod.GameCenter:
    if(account.gcId == removedCred.Id) {
      account.gcId = null;

    } else {
      SLog.e("WebAccountRequest::RemovePrivateId - account.gcId '" + 
          account.gcId + "'!='" + removedCred.Id + "' (removedCred.Id)");
    }

    break;

  case AuthMethod.GooglePlayGames:
    if(account.gpgId == removedCred.Id) {
      account.gpgId = null;

    } else {
      SLog.e("WebAccountRequest::RemovePrivateId - account.gpgId '" + 
          account.gpgId + "'!='" + removedCred.Id + "' (removedCred.Id)");
    }

    break;
  }
}

// Initializes current account lastSyncState and currentVersion to 
// the account synchronized to the server in this request.
protected void
SetLastSync(WebAccountCore account, WebAccountCore syncState, 
    string newAccountVersion) {
  // The snapshot's own baseline is cleared so that snapshots do not nest. The same object, not a
  // copy, becomes the account's last sync state.
  syncState.lastSyncState = null;
  syncState.CurrentVersion = newAccountVersion;
  account.lastSyncState = syncState;
  account.CurrentVersion = newAccountVersion;
}

// Applies 'serverAccount' to 'localAccount':
// - if 'localAccount' has no changes since its last sync state, it takes
//   on the server state, which becomes its last sync state;
// - otherwise, local and server changes are combined.
// Returns false if the changes could not be combined.
protected bool
HandleServerChanges(WebAccountCore localAccount, WebAccountCore serverAccount) {
  // A null result from ChangesTo is taken to mean the local account has no edits since its last
  // sync.
  if(LocalAccount.lastSyncState != null && 
      localAccount.lastSyncState.ChangesTo(localAccount) == null) {
    // No changes in local account, 'serverAccount' becomes 
    // 'localAccount'
    localAccount.ApplyServerState(serverAccount);
    SetLastSync(localAccount, serverAccount, serverAccount.CurrentVersion);
    return true;
  }

  // We have local changes, combine them with the server's.
  if(localAccount.CombineServerState(serverAccount)) {
    SetLastSync(localAccount, serverAccount,
        serverAccount.CurrentVersion);
    return true;
  }

  // On failure the account's last sync state and version are left as they were.
  return false;
}


} // class WebAccountRequest
} // namespace ElriNex
