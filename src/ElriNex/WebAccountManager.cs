/*
 * Manages the client's server-side web accounts. It creates accounts with a random secret key
 * credential, logs in, adds and removes credentials, pushes locally queued account changes to the
 * server, and keeps sessions and social friend lookups alive for each active account. Requests go
 * out through WebAccounts.Instance, and their results come back through private callbacks that
 * update the local WebAccount and invoke the public delegate fields. AccountSyncRoutine runs one
 * sync at a time through runningAccountSyncRoutine, and uses lastStartedAccountSyncRoutine so a
 * newer start for an account replaces older ones still waiting. The session and friend routines
 * start in AddActiveAccount and end once RemoveActiveAccount has taken the account out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
  public class WebAccountManager : Singleton<WebAccountManager>
  {
    public delegate void CredentialDelegate(WebAccount localAccount, Credential credential);
    public delegate void WebAccountDelegate(WebAccount account);
    public delegate void WebAccountRequestDelegate(WebAccountRequest request);
    /// <summary>
    /// Signature for AnotherWebAccountCallbacks: the local account, the credential the server
    /// reported as reserved, and a second account built from the server state reached by logging in
    /// with that credential.
    /// </summary>
    public delegate void AnotherWebAccountDelegate(WebAccount localAccount, Credential cred, WebAccount otherAccount);

    /// <summary>
    /// Invoked each time a credential becomes effective on an account: after a sync adds it, after
    /// a login with a new credential, on a matching social login, and after a successful add
    /// request.
    /// </summary>
    public CredentialDelegate CredAddedCallbacks;
    /// <summary>
    /// Invoked by OnSocialLogin when the account already holds a different id for that auth method;
    /// nothing is added in that case.
    /// </summary>
    public CredentialDelegate WrongSomeCredCallbacks;
    public Action ObsoleteClientCallbacks;
    public WebAccountDelegate LoginCallbacks;
    /// <summary>
    /// Invoked by AddCredCallback for server errors and results it cannot recover from. It is not
    /// used for request errors with a non-5xx HTTP status, which are only logged.
    /// </summary>
    public WebAccountRequestDelegate CredentialAddFailedCallbacks;
    /// <summary>
    /// Invoked for every login result other than Ok, including ObsoleteClient, which first invokes
    /// ObsoleteClientCallbacks.
    /// </summary>
    public WebAccountRequestDelegate LoginFailedCallbacks;
    public WebAccountDelegate WebAccountUpdatedCallbacks;
    public AnotherWebAccountDelegate AnotherWebAccountCallbacks;

    /// <summary>
    /// Created lazily by AddActiveAccount. The session and friend routines check membership on
    /// every loop pass and exit once their account is gone.
    /// </summary>
    private List<WebAccount> activeAccounts;

    public DateTime? ServerTime
    {
      get
      {
        return WebAccounts.Instance.CurrentTime;
      }
    }

    public bool IsServerTimeValid
    {
      get
      {
        return WebAccounts.Instance.IsServerTimeValid;
      }
    }

    /// <summary>
    /// Seconds the friend routine waits after each fetch round, including rounds that already
    /// waited 60 seconds after an error.
    /// </summary>
    public int friendsRefreshInterval = 3;
    /// <summary>
    /// Maps each account to the id of its most recently started sync routine. A waiting routine
    /// whose id no longer matches has been replaced and exits without syncing.
    /// </summary>
    private Dictionary<WebAccount, string> lastStartedAccountSyncRoutine = new Dictionary<WebAccount, string>();

    /// <summary>
    /// Readable name for an auth method. Any method without a case, SecretKey included, is logged
    /// as an error and returned as the enum's own name through string concatenation.
    /// </summary>
    public string FormatAuthMethod(AuthMethod method)
    {
      switch(method)
      {
        case AuthMethod.Facebook:
          return "Facebook";
        case AuthMethod.GameCenter:
          return "Game Center";
        case AuthMethod.GooglePlayGames:
          return "Google Play Games";
        case AuthMethod.EmailAndPassword:
          return "eMail and Password";
        default:
          SLog.e("WebAccountManager::FormatAuthMethod - can not format auth method '" + method + "'.");
          return method + String.Empty;
      }
    }

    /// <summary>
    /// Accounts that already have a public id are skipped. Otherwise a new server account is
    /// created with a fresh random secret key, and the outcome is handled in CreateAccountCallback.
    /// </summary>
    public void RegisterAccount(WebAccount localAccount)
    {
      if(!String.IsNullOrEmpty(localAccount.PublicId))
      {
        SLog.e("WebAccountManager::RegisterAccount - account " + localAccount + " already has public id " + localAccount.PublicId + ". Not registering again => NO-OP.");
        return;
      }

      Credential cred = SecretKeyCredential.Randomized;
      WebAccounts.Instance.CreateAccount(localAccount, cred, CreateAccountCallback, null);
    }

    /// <summary>
    /// Fire-and-forget. Each call starts a routine with a new random id, which replaces any sync
    /// for the same account that is still waiting for its turn.
    /// </summary>
    public void SyncUpdatesToServer(WebAccount account)
    {
      StartCoroutine(AccountSyncRoutine(account));
    }

    /// <summary>
    /// Marks an account as replaced by another public id, queues its Facebook, Game Center and
    /// Google Play Games credentials for removal, syncs that to the server and then deactivates the
    /// account.
    /// </summary>
    public IEnumerator ObsoleteRoutine(WebAccount obsoletedAccount, string obsoletedBy)
    {
      // An account without a public id was never created on the server, so there is nothing to
      // mark.
      if(String.IsNullOrEmpty(obsoletedAccount.PublicId))
      {
        yield break;
      }

      if(String.IsNullOrEmpty(obsoletedBy))
      {
        SLog.e("WebAccountManager::ObsoleteRoutine - tried to obsolete " + obsoletedAccount + " with empty obsoletedBy account id. NO-OP.");
        yield break;
      }

      // Set before the sync so the changed field is part of the update that AccountSyncRoutine
      // sends.
      obsoletedAccount.ObsoletedBy = obsoletedBy;

      // moves all basic auth methods to remove queue in order for them to be deleted with the next accountsync
      if(obsoletedAccount.fbId != null)
        obsoletedAccount.AddRemoveqCredential(new FBCredential(obsoletedAccount.fbId, null));
      if(obsoletedAccount.gcId != null)
        obsoletedAccount.AddRemoveqCredential(new GCCredential(obsoletedAccount.gcId, null));
      if(obsoletedAccount.gpgId != null)
        obsoletedAccount.AddRemoveqCredential(new GPGCredential(obsoletedAccount.gpgId, null));

      // Waits for the sync routine to end. Removal from the active list follows whether the sync
      // succeeded or bailed out, because AccountSyncRoutine reports no result.
      yield return StartCoroutine(AccountSyncRoutine(obsoletedAccount));

      RemoveActiveAccount(obsoletedAccount);
    }

    /// <summary>
    /// The login outcome is handled in LoginRequestHandler, which stores the session and fires
    /// LoginCallbacks or LoginFailedCallbacks.
    /// </summary>
    public void Login(WebAccount localAccount, Credential cred)
    {
      WebAccounts.Instance.Login(localAccount, cred, LoginRequestHandler, null);
    }

    /// <summary>
    /// Uses the account's current session. The credential leaves the local effective set only after
    /// the server confirms, in RemoveCredCallback.
    /// </summary>
    public void RemoveCred(WebAccount localAccount, Credential cred)
    {
      WebAccounts.Instance.RemoveCredential(localAccount, localAccount.session, cred, RemoveCredCallback, null);
    }

    /// <summary>
    /// Repeated calls for an account that is already active are ignored, so they do not start a
    /// second session or friend routine.
    /// </summary>
    public void AddActiveAccount(WebAccount account)
    {
      if(activeAccounts == null)
        activeAccounts = new List<WebAccount>();
      if(!activeAccounts.Contains(account))
      {
        activeAccounts.Add(account);
        StartCoroutine(MaintainSessionRoutine(account));
        StartCoroutine(MaintainFriendsRoutine(account));
      }
    }

    /// <summary>
    /// The maintenance routines do not stop at once; each one exits at its next loop check when it
    /// no longer finds the account.
    /// </summary>
    public void RemoveActiveAccount(WebAccount account)
    {
      if(activeAccounts == null)
      {
        SLog.e("WebAccountManager::RemoveActiveAccount - trying to remove " + account + " while active accounts is null.");
        return;
      }

      activeAccounts.Remove(account);
    }

    /// <summary>
    /// Shared by CreateAccountCallback and AddCredCallback and reset when either one succeeds. It
    /// limits retries with a new random secret key to 3 after the server reports the key as
    /// reserved.
    /// </summary>
    int secretKeyRetryCount = 0;

    private void CreateAccountCallback(WebAccountRequest req)
    {
      AccountCreateRequest request = (AccountCreateRequest)req;

      switch(request.Result)
      {
        case WebApiRequest.RequestResult.Ok:
          WebAccount localAccount = (WebAccount)request.LocalAccount;
          
          // The session is replaced only when the response carries one, so an existing session
          // survives a response without one.
          if(request.Session != null)
            localAccount.session = request.Session;

          Credential cred = request.Cred;
          localAccount.AddEffectiveCredential(cred);

          secretKeyRetryCount = 0;

          if(WebAccountUpdatedCallbacks != null)
            WebAccountUpdatedCallbacks(localAccount);
          if(LoginCallbacks != null)
            LoginCallbacks(localAccount);

          // An account created with a social or email credential also gets a random secret key
          // queued, as long as it has a live session. The following sync pushes it to the server.
          if(cred.Method != AuthMethod.SecretKey && localAccount.ActiveSession != null)
          {
            localAccount.AddAddqCredential(SecretKeyCredential.Randomized);
          }

          if(localAccount.HasChangesToServer())
            SyncUpdatesToServer(localAccount);

          break;
        case WebApiRequest.RequestResult.RequestError:
          // Linear backoff. RetryCount 0 waits 30 s, and RetryCount 2 waits 30 + 2*30 = 90 s
          // before the same request is sent again.
          float retryTime = 30 + request.RetryCount * 30;
          StartCoroutine(RetryFailedRequest(request, retryTime));
          break;
        case WebApiRequest.RequestResult.ServerError:
          switch(request.ServerError)
          {
            case WebApiRequest.ServerErrorCode.ObsoleteClient:
              if(ObsoleteClientCallbacks != null)
                ObsoleteClientCallbacks();
              break;
            // A banned client address gets no handling and no callback.
            case WebApiRequest.ServerErrorCode.ClientAddressBanned:
              break;
            case WebApiRequest.ServerErrorCode.ReservedCredential:
              // A reserved secret key means the random key collided with an existing one. Creation
              // is retried with a new random key up to 3 times, passing the original callback and
              // object so the result comes back here.
              if(request.Cred.Method == AuthMethod.SecretKey)
              {
                // secret key reserved - handle special case
                if(secretKeyRetryCount < 3)
                {
                  Credential newCred = SecretKeyCredential.Randomized;
                  WebAccounts.Instance.CreateAccount(request.LocalAccount, newCred, request.Callback, request.LocalObjref);
                  secretKeyRetryCount++;
                }
                else
                {
                  SLog.e("WebAccountManager::CreateAccountCallback - secret key reserved after " + secretKeyRetryCount + " retries. Something is wrong here -> giving up account creation.");
                }
              }
              else
              {
                SLog.e("WebAccountManager::CreateAccountCallback - Reserved Authentication with auth " + request.Cred + ". Cannot recover from this.");
              }              
              break;
            default:
              SLog.e("WebAccountManager::CreateAccountCallback - server error " + request.ServerError + " with auth " + request.Cred + ". Cannot recover from this.");
              break;
          }
          break;
        // Handled like a request error, with the same 30 s plus 30 s per retry delay.
        case  WebApiRequest.RequestResult.InvalidResponse:
          float retryTime2 = 30 + request.RetryCount * 30;
          StartCoroutine(RetryFailedRequest(request, retryTime2));
          break;
        default:
          SLog.e("WebAccountManager::CreateAccountCallback - no handling implemented for result " + request.Result);
          break;
      }
    }

    /// <summary>
    /// Pushes an account's pending changes to the server in two steps: first field changes through
    /// UpdateAccount, then queued credential removals, additions and auth-method moves in one
    /// ManageCredentials request. Local state is updated only after the server accepts.
    /// </summary>
    public IEnumerator AccountSyncRoutine(WebAccount account, string routineId = null)
    {
      // The id is 8 random alphanumeric characters unless the caller supplies one. It tags log
      // lines and decides which waiting routine is current.
      string aki = (routineId == null ? Strings.RandomAlphaNum(8) : routineId);
      // Recorded before the checks below, so even a routine that exits early replaces older
      // routines still waiting for this account.
      lastStartedAccountSyncRoutine[account] = aki;
      
      if(account.lastSyncState == null)
      {
        SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - FATAL: latestSyncState of account " + account + " is null! Can't determine changes.");
        yield break;
      }

      if(account.ActiveSession == null)
      {
        SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - FATAL: account " + account + " does not have active session! Can't sync changes to server.");
        yield break;
      }

      // Waits while any sync is running, for any account, or while the game reports a bad time for
      // background work. It checks every 0.25 s and stops waiting as soon as a newer routine for
      // the account has started.
      while(runningAccountSyncRoutine != null || !Dir.gm.GoodTimeForBackgroundWork)
      {
        if(lastStartedAccountSyncRoutine[account] != aki)
          break;

        yield return new WaitForSeconds(0.25f);
      }

      // A replaced routine exits here without ever claiming or clearing runningAccountSyncRoutine.
      if(lastStartedAccountSyncRoutine[account] != aki)
        yield break;

      // Claims the single sync slot. Every exit from here on sets it back to null, so a sync that
      // fails cannot block later ones.
      runningAccountSyncRoutine = aki;

      // A non-null result from ChangesTo means some fields differ from the last synced state. The
      // update request is polled every 0.1 s until it is no longer pending.
      if(account.lastSyncState.ChangesTo(account) != null)
      {
        AccountUpdateRequest request = WebAccounts.Instance.UpdateAccount(account, account.session, null, null);
        while(request.Result == WebApiRequest.RequestResult.Pending)
        {
          yield return new WaitForSeconds(.1f);
        }

        // A failed field update stops the whole sync. The credential queues are left untouched for
        // a later attempt.
        if(request.Result != WebApiRequest.RequestResult.Ok)
        {
          runningAccountSyncRoutine = null;
          yield break;
        }

        if(WebAccountUpdatedCallbacks != null)
          WebAccountUpdatedCallbacks(account);

        yield return new WaitForSeconds(0.1f);
      }

      // Nothing is queued for removal, addition or moving, so the sync ends after the field
      // update.
      if(Collections.IsNullOrEmpty(account.removeqCredentials) && Collections.IsNullOrEmpty(account.addqCredentials) && Collections.IsNullOrEmpty(account.mvqAuthMethods))
      {
        runningAccountSyncRoutine = null;
        yield break;
      }

      // Snapshots of the queues. Credentials queued while the request is in flight are neither
      // sent nor dequeued by this run.
      List<Credential> remove = (Collections.IsNullOrEmpty(account.removeqCredentials) ? null : new List<Credential>(account.removeqCredentials));
      List<Credential> add = (Collections.IsNullOrEmpty(account.addqCredentials) ? null : new List<Credential>(account.addqCredentials));

      // Copies each move list as well, so later changes to the account's move queue do not alter
      // what this run sends or dequeues.
      Dictionary<WebAccount, List<AuthMethod>> fromToAuthMethods = null;
      if(!Collections.IsNullOrEmpty(account.mvqAuthMethods))
      {
        fromToAuthMethods = new Dictionary<WebAccount, List<AuthMethod>>();
        foreach(KeyValuePair<WebAccount, List<AuthMethod>> kvp in account.mvqAuthMethods)
          fromToAuthMethods[kvp.Key] = new List<AuthMethod>(kvp.Value);
      }

      // Moves are keyed by the source account's active session. If any source has no session, the
      // sync stops before sending anything.
      Dictionary<Session, List<AuthMethod>> movable = null;
      if(fromToAuthMethods != null)
      {
        movable = new Dictionary<Session, List<AuthMethod>>();
        foreach(KeyValuePair<WebAccount, List<AuthMethod>> kvp in fromToAuthMethods)
        {
          WebAccount from = kvp.Key;
          List<AuthMethod> authMethods = kvp.Value;
          if(from.ActiveSession != null)
          {
            movable[from.ActiveSession] = authMethods;
          }
          else
          {
            SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - trying to move auth methods " + Strings.Join(",", authMethods) + " from " + from + " but source account doesn't have active session! Stopping sync here.");
            runningAccountSyncRoutine = null;
            yield break;
          }
        }
      }

      // Sends removals, additions and moves as one request, then polls every 0.1 s until it is no
      // longer pending.
      CredentialsManageRequest request2 = WebAccounts.Instance.ManageCredentials(account, account.session, remove, add, movable, null, null);
      while(request2.Result == WebApiRequest.RequestResult.Pending)
        yield return new WaitForSeconds(.1f);

      // Only the reserved credential is dropped from the add queue; everything else stays queued
      // for the next sync. The reserved credential is then handed to
      // HandleReservedCredentialRoutine, which looks for the account that owns it.
      if(request2.Result == WebApiRequest.RequestResult.ServerError && request2.ServerError == WebApiRequest.ServerErrorCode.ReservedCredential)
      {
        account.RemoveAddqCredential(request2.ReservedCredential);
        StartCoroutine(HandleReservedCredentialRoutine(account, request2.ReservedCredential));
        runningAccountSyncRoutine = null;
        yield break;
      }
      else if(request2.Result != WebApiRequest.RequestResult.Ok)
      {
        runningAccountSyncRoutine = null;

        SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - credentials manage request result: " + request2.Result + ". Request Error: " + request2.RequestErrorMessage + ", Server Error: " + request2.ServerError + ". Stopping sync here.");

        yield break;
      }

      // Applies the accepted snapshot. Each removed credential leaves both the effective set and
      // the remove queue.
      int i = 0;
      while(remove != null && i < remove.Count)
      {
        account.RemoveEffectiveCredential(remove[i]);
        account.RemoveRemoveqCredential(remove[i]);
        i++;
      }

      // Each added credential becomes effective, leaves the add queue and triggers
      // CredAddedCallbacks, in the order of the snapshot.
      int j = 0;
      while(add != null && j < add.Count)
      {
        account.AddEffectiveCredential(add[j]);
        account.RemoveAddqCredential(add[j]);
        if(CredAddedCallbacks != null)
          CredAddedCallbacks(account, add[j]);
        j++;
      }

      if(fromToAuthMethods != null)
      {
        foreach(KeyValuePair<WebAccount, List<AuthMethod>> moveable in fromToAuthMethods)
        {
          WebAccount from = moveable.Key;
          List<AuthMethod> authMethods = moveable.Value;

          // move the basic auth
          foreach(AuthMethod method in authMethods)
          {
            if(from.effectiveCredentials != null)
            {
              foreach(Credential cred in from.effectiveCredentials)
              {
                if(authMethods.Contains(cred.Method))
                  account.AddEffectiveCredential(cred);
              }
            }
            else
            {
              SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - effective credentials of cred move source account " + from + " is null.");
            }

            if(method == AuthMethod.Facebook && from.fbId != null)
            {
              account.fbId = from.fbId;
              from.fbId = null;
            }
            else if(method == AuthMethod.GameCenter && from.gcId != null)
            {
              account.gcId = from.gcId;
              from.gcId = null;
            }
            else if(method == AuthMethod.GooglePlayGames && from.gpgId != null)
            {
              account.gpgId = from.gpgId;
              from.gpgId = null;
            }
            else if(method == AuthMethod.EmailAndPassword && from.email != null)
            {
              account.email = from.email;
              from.email = null;
            }
          }

          // Removes from the source every credential this account now holds as effective, not only
          // the ones just moved.
          foreach(Credential cred in account.effectiveCredentials)
            from.RemoveEffectiveCredential(cred);
        }

        // Takes the moved methods out of this account's move queue entry for each source and drops
        // the entry once it is empty. A missing entry is only logged and the sync continues.
        foreach(WebAccount from in fromToAuthMethods.Keys)
        {
          List<AuthMethod> removing = fromToAuthMethods[from];
          if(account.mvqAuthMethods != null && account.mvqAuthMethods.ContainsKey(from))
          {
            account.mvqAuthMethods[from].RemoveAll(removing);
            if(account.mvqAuthMethods[from].Count == 0)
              account.mvqAuthMethods.Remove(from);
          }
          else
          {
            SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - " + account + "'s mvqAuthMethods does not contain entry...");
            SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - ...for source account " + from + ".");
            SLog.e("WebAccountManager::AccountSyncRoutine(" + aki + ") - while we just moved " + Strings.Dump(removing) + " from that acco. Continuing.");
          }
        }

        // cleanup
        if(account.mvqAuthMethods != null && account.mvqAuthMethods.Count == 0)
          account.mvqAuthMethods = null;
      }

      // Fired once the credential changes are applied, in addition to the notification after the
      // field update.
      if(WebAccountUpdatedCallbacks != null)
        WebAccountUpdatedCallbacks(account);

      runningAccountSyncRoutine = null;
    }
    /// <summary>
    /// Id of the sync routine that currently holds the slot, or null when none does. There is one
    /// slot for all accounts, so syncs run strictly one at a time.
    /// </summary>
    string runningAccountSyncRoutine = null;

    /// <summary>
    /// Waits the given number of seconds and then resends the same request object through its Retry
    /// method.
    /// </summary>
    private IEnumerator RetryFailedRequest(WebAccountRequest request, float retryDelay)
    {
      yield return new WaitForSeconds(retryDelay);
      request.Retry();
    }

    /// <summary>
    /// Handles every login started through Login. Ok stores the session, adds the credential if it
    /// is new, fires LoginCallbacks and returns early. All other results, including request errors,
    /// which are not retried, fall through to LoginFailedCallbacks.
    /// </summary>
    private void LoginRequestHandler(WebAccountRequest req)
    {
      LoginRequest request = (LoginRequest)req;

      switch(request.Result)
      {
        case WebApiRequest.RequestResult.Ok:
          WebAccount account = (WebAccount)request.LocalAccount;
          account.session = request.Session;
          if(!account.HasEffectiveCredential(request.Cred))
          {
            account.AddEffectiveCredential(request.Cred);
            if(CredAddedCallbacks != null)
              CredAddedCallbacks.Invoke(account, request.Cred);
          }

          if(LoginCallbacks != null)
          {
            LoginCallbacks(account);
          }
          return;
        case WebApiRequest.RequestResult.RequestError:
          break;
        case WebApiRequest.RequestResult.ServerError:
          switch(request.ServerError)
          {
            case WebApiRequest.ServerErrorCode.ObsoleteClient:
              if(ObsoleteClientCallbacks != null)
                ObsoleteClientCallbacks();
              break;
            case WebApiRequest.ServerErrorCode.ClientAddressBanned:
              break;
            case WebApiRequest.ServerErrorCode.AccountBanned:
              break;
            case WebApiRequest.ServerErrorCode.ConcurrentChange:
              // when two clients login with the same secret key almost simultanously, we can get this error.
              break;
            case WebApiRequest.ServerErrorCode.InvalidCredentials:
              break;
            default:
              break;
          }
          break;
        default:
          break;
      }

      if(LoginFailedCallbacks != null)
        LoginFailedCallbacks(request);
    }

    /// <summary>
    /// Removes the credential locally only after the server confirms. WebAccountUpdatedCallbacks
    /// fires only if the credential was actually effective on the account. Failures are only
    /// logged.
    /// </summary>
    private void RemoveCredCallback(WebAccountRequest req)
    {
      CredentialRemoveRequest request = (CredentialRemoveRequest)req;

      switch(request.Result)
      {
        case WebApiRequest.RequestResult.Ok:
          WebAccount account = (WebAccount)request.LocalAccount;
          
          if(account.HasEffectiveCredential(request.Cred))
          {
            account.RemoveEffectiveCredential(request.Cred);

            if(WebAccountUpdatedCallbacks != null)
              WebAccountUpdatedCallbacks(account);
          }
          break;
        case WebApiRequest.RequestResult.ServerError:
          SLog.e("WebAccountManager::RemoveCredCallback - received server error '" + request.ServerError + "' while removing auth. Handling not implemented.");
          break;
        case WebApiRequest.RequestResult.RequestError:
          SLog.e("WebAccountManager::RemoveCredCallback - request error '" + request.RequestErrorMessage + "' while removing auth. Handling not implemented.");
          break;          
        default:
          SLog.e("WebAccountManager::RemoveCredCallback - handling result '" + request.Result + "' not implemented.");
          break;
      }
    }

    /// <summary>
    /// Checks a social login against the id already stored on the account for that method. If the
    /// ids are equal, the new credential becomes effective at once without a request. If no id is
    /// stored, it is added on the server now when a session exists, or queued for the next sync
    /// otherwise. If a different id is stored, only WrongSomeCredCallbacks fires.
    /// </summary>
    public void OnSocialLogin(WebAccount localAccount, AuthMethod authMethod, string someId, string authToken)
    {
      Credential cred = null;
      String socialId = null;
      if(authMethod == AuthMethod.Facebook)
      {
        cred = new FBCredential(someId, authToken);
        socialId = localAccount.fbId;
      }
      else if(authMethod == AuthMethod.GameCenter)
      {
        cred = new GCCredential(someId, authToken);
        socialId = localAccount.gcId;
      }
      else if(authMethod == AuthMethod.GooglePlayGames)
      {
        cred = new GPGCredential(someId, authToken);
        socialId = localAccount.gpgId;
      }
      else
      {
        SLog.e("WebAccountManager::OnSocialLogin - not implemented for auth method " + authMethod);
        return;
      }

      if(socialId == someId)
      {
        localAccount.AddEffectiveCredential(cred);
        if(CredAddedCallbacks != null)
          CredAddedCallbacks(localAccount, cred);
      }        
      else if(String.IsNullOrEmpty(socialId))
      {
        if(localAccount.ActiveSession != null)
        {
          WebAccounts.Instance.AddCredential(localAccount, localAccount.session, cred, AddCredCallback, null);
        }
        else
          localAccount.AddAddqCredential(cred);
      }
      else
      {
        if(WrongSomeCredCallbacks != null)
          WrongSomeCredCallbacks(localAccount, cred);
      }
    }

    /// <summary>
    /// Handles the result of adding a credential, whether started from OnSocialLogin or resent by
    /// the retries in this method.
    /// </summary>
    private void AddCredCallback(WebAccountRequest request)
    {
      CredentialAddRequest concreteRequest = (CredentialAddRequest)request;
      WebAccount localAccount = (WebAccount)request.LocalAccount;

      switch(request.Result)
      {
        case WebApiRequest.RequestResult.Ok:
          localAccount.AddEffectiveCredential(concreteRequest.Cred);
          // A successful add also resets the secret key retry budget shared with account creation.
          secretKeyRetryCount = 0;

          if(CredAddedCallbacks != null)
            CredAddedCallbacks(localAccount, concreteRequest.Cred);

          // A sync follows every successful add, pushing anything else that is still queued on the
          // account.
          SyncUpdatesToServer(localAccount);
	      break;
        
        case WebApiRequest.RequestResult.ServerError:
          switch(concreteRequest.ServerError)
          {
            // A reserved secret key is retried with a new random key up to 3 times, reusing the
            // session and callback from the failed request. Any other reserved credential belongs
            // to another account and goes to HandleReservedCredentialRoutine.
            case WebApiRequest.ServerErrorCode.ReservedCredential:
              if(concreteRequest.Cred.Method == AuthMethod.SecretKey)
              {
                // secret key reserved - handle special case
                if(secretKeyRetryCount < 3)
                {
                  Credential newCred = SecretKeyCredential.Randomized;
                  WebAccounts.Instance.AddCredential(concreteRequest.LocalAccount, concreteRequest.Session, newCred, concreteRequest.Callback, concreteRequest.LocalObjref);
                  secretKeyRetryCount++;
                  SLog.e("WebAccountManager::AddCredCallback - secret key reserved. Retry " + secretKeyRetryCount + " with another one.");
                }
                else
                {
                  SLog.e("WebAccountManager::AddCredCallback - secret key reserved after " + secretKeyRetryCount + " retries. Giving up.");
                }
              }
              else
              {
                // the credential is already in use by another account
                StartCoroutine(HandleReservedCredentialRoutine(localAccount, concreteRequest.Cred));
              }
              break;
            // The account changed on the server in the meantime. If CombineServerState merges the
            // server state successfully, the same credential is sent again with the current
            // session; otherwise the add is reported as failed.
            case WebApiRequest.ServerErrorCode.ConcurrentChange:
              if(localAccount.CombineServerState(concreteRequest.ServerAccount))
              {
                WebAccounts.Instance.AddCredential(localAccount, localAccount.session, concreteRequest.Cred, AddCredCallback, null);
              }
              else
              {
                if(CredentialAddFailedCallbacks != null)
                  CredentialAddFailedCallbacks(concreteRequest);
              }
              break;
            default:
              if(CredentialAddFailedCallbacks != null)
                CredentialAddFailedCallbacks(concreteRequest);
              break;
          }
          break;
        case WebApiRequest.RequestResult.RequestError:
          // Retried only when no HTTP status was recorded or the status is 5xx. The delay is 30 s
          // plus 60 s per earlier retry, so RetryCount 1 waits 90 s. Other statuses are logged and
          // dropped.
          if(!request.HttpError.HasValue || (request.HttpError.Value >= 500 && request.HttpError.Value < 600))
          {
            float retryTime = 30 + request.RetryCount * 60;
            StartCoroutine(RetryFailedRequest(request, retryTime));
          }
          else
          {
            SLog.e("WebAccountManager::AddCredCallback - request error: " + request.RequestErrorMessage + " and HttpError " + request.HttpError + ". Cannot recover from this.");
          }
          break;
        default:
          if(CredentialAddFailedCallbacks != null)
            CredentialAddFailedCallbacks(concreteRequest);
          break;
      }
    }

    /// <summary>
    /// Logs in with the reserved credential and no local account to reach the server account that
    /// owns it. The request is polled once per frame.
    /// </summary>
    private IEnumerator HandleReservedCredentialRoutine(WebAccount account, Credential cred)
    {
      LoginRequest loginreq = WebAccounts.Instance.Login(null, cred, null, null);
      while(loginreq.Result == WebApiRequest.RequestResult.Pending)
        yield return true;

      switch(loginreq.Result)
      {
        case WebApiRequest.RequestResult.Ok:
          // last resort
          WebAccount remoteAccount = new WebAccount(loginreq.ServerAccount);
          remoteAccount.AddEffectiveCredential(loginreq.Cred);
          remoteAccount.session = loginreq.Session;
          if(AnotherWebAccountCallbacks != null)
          {
            AnotherWebAccountCallbacks(account, cred, remoteAccount);
          }
          else
          {
            SLog.e("WebAccountManager::HandleReservedCredentialRoutine - FATAL: " + account + " could be swapped or combined with with " + remoteAccount + " after login with credential " + cred + " but AnotherWebAccountCallbacks haven't been registered!");
          }
          break;
        case WebApiRequest.RequestResult.ServerError:
          break;
      }
    }
    
    /// <summary>
    /// Keeps the account's session valid while the account is active and the client is not
    /// obsolete. The routine exits if the account has neither a session nor any effective
    /// credential.
    /// </summary>
    private IEnumerator MaintainSessionRoutine(WebAccount account)
    {
      while(account != null && activeAccounts.Contains(account) && !WebAccounts.Instance.IsObsoleteClient)
      {
        Session session = account.ActiveSession;
        if(session == null && !account.HasEffectiveCredentials())
        {
          SLog.e("WebAccountManager::MaintainSessionRoutine - " + account + " doesn't have effective credentials or active session. Can't continue maintaining session -> Exiting routine!");
          yield break;
        }

        // The session is renewed once less than 20% of its lifetime remains. For a 3600 s session,
        // renewPeriod is 720. With 2000 s left it sleeps min(1280, 5) = 5 s; with 700 s left it
        // logs in again. Without a session both values are 0, so renewal starts at once.
        int sessionLength = (session == null ? 0 : (int)(session.ValidTo - session.CreatedAt).TotalSeconds);
        int sessionLeft = (session == null ? 0 : (int)(session.ValidTo - DateTime.Now).TotalSeconds);
        float renewPeriod = (sessionLength) * 0.2f;

        if(sessionLeft > renewPeriod)
        {
          float sleepTime = Mathf.Min(sessionLeft - renewPeriod, 5); // max sleeptime 5 seconds to catch at least some invalid sessions
          yield return new WaitForSeconds(sleepTime);
        }
        else
        {
          // Renews with the first effective credential only. Without any, it waits and re-evaluates
          // while the session still exists.
          if(!account.HasEffectiveCredentials())
          {
            yield return new WaitForSeconds(5);
            continue;
          }
          // The new session replaces the old one only on Ok. Every failure waits 60 s before the
          // loop checks again.
          LoginRequest request = WebAccounts.Instance.Login(account, account.effectiveCredentials[0], null, null);
          while(request.Result == WebApiRequest.RequestResult.Pending)
            yield return new WaitForSeconds(.15f);

          switch(request.Result)
          {
            case WebApiRequest.RequestResult.Ok:
              account.session = request.Session;
              break;
            case WebApiRequest.RequestResult.ServerError:
              yield return new WaitForSeconds(60);
              break;
            case WebApiRequest.RequestResult.RequestError:
              yield return new WaitForSeconds(60);
              break;
            default:
              yield return new WaitForSeconds(60);
              break;
          }
        }
      }
    }

    /// <summary>
    /// While the account is active and has a session, repeatedly looks up the unresolved Facebook,
    /// Game Center and Google Play Games friend ids on the server and records which public accounts
    /// they belong to.
    /// </summary>
    private IEnumerator MaintainFriendsRoutine(WebAccount account)
    {
      while(account != null && activeAccounts.Contains(account) && !WebAccounts.Instance.IsObsoleteClient)
      {
        // Without a session, the routine checks again every 10 s instead of sending a request.
        if(account.ActiveSession == null)
        {
          yield return new WaitForSeconds(10);
          continue;
        }

        // Builds one filter per platform that has unresolved ids, each with its own copy of the id
        // list.
        List<WebAccountFilter> accountFilters = null;
        if(!Collections.IsNullOrEmpty(account.UnresolvedFBFriends))
        {
          WebAccountFilter filter = new WebAccountFilter();
          filter.fbIds = new List<string>(account.UnresolvedFBFriends);
          if(accountFilters == null)
            accountFilters = new List<WebAccountFilter>();
          accountFilters.Add(filter);
        }
        if(!Collections.IsNullOrEmpty(account.UnresolvedGCFriends))
        {
          WebAccountFilter filter = new WebAccountFilter();
          filter.gcIds = new List<string>(account.UnresolvedGCFriends);
          if(accountFilters == null)
            accountFilters = new List<WebAccountFilter>();
          accountFilters.Add(filter);
        }
        if(!Collections.IsNullOrEmpty(account.UnresolvedGPGFriends))
        {
          WebAccountFilter filter = new WebAccountFilter();
          filter.gpgIds = new List<string>(account.UnresolvedGPGFriends);
          if(accountFilters == null)
            accountFilters = new List<WebAccountFilter>();
          accountFilters.Add(filter);
        }

        if(accountFilters == null)
        {
          // what's the point in requesting something that's got no content anyways? just skip...
          yield return new WaitForSeconds(10);
          continue;
        }

        AccountsFetchRequest request = WebAccounts.Instance.FetchAccounts(account.session, accountFilters, false, null, null);
        while(request.Result == WebApiRequest.RequestResult.Pending)
        {
          yield return new WaitForSeconds(1f);
        }

        switch(request.Result)
        {
          case WebApiRequest.RequestResult.Ok:
            // Results are merged into copies of the existing friend maps, which map platform id to
            // public id. A map is replaced only for platforms that had at least one match, so
            // earlier entries are kept.
            if(request.Accounts != null)
            {
              Dictionary<string, string> fbFriends = null;
              Dictionary<string, string> gcFriends = null;
              Dictionary<string, string> gpgFriends = null;
              foreach(WebAccountCore webAccount in request.Accounts)
              {
                if(!String.IsNullOrEmpty(webAccount.fbId))
                {
                  if(fbFriends == null)
                  {
                    if(account.FBFriends == null)
                      fbFriends = new Dictionary<string, string>();
                    else
                      fbFriends = new Dictionary<string, string>(account.FBFriends);
                  }
                  fbFriends[webAccount.fbId] = webAccount.PublicId;
                }
                
                if(!String.IsNullOrEmpty(webAccount.gcId))
                {
                  if(gcFriends == null)
                  {
                    if(account.GCFriends == null)
                      gcFriends = new Dictionary<string, string>();
                    else
                      gcFriends = new Dictionary<string, string>(account.GCFriends);
                  }
                  gcFriends[webAccount.gcId] = webAccount.PublicId;
                }
                  
                if(!String.IsNullOrEmpty(webAccount.gpgId))
                {
                  if(gpgFriends == null)
                  {
                    if(account.GPGFriends == null)
                      gpgFriends = new Dictionary<string, string>();
                    else
                      gpgFriends = new Dictionary<string, string>(account.GPGFriends);
                  }
                  gpgFriends[webAccount.gpgId] = webAccount.PublicId;
                }
              }

              if(fbFriends != null)
                account.FBFriends = fbFriends;
              if(gcFriends != null)
                account.GCFriends = gcFriends;
              if(gpgFriends != null)
                account.GPGFriends = gpgFriends;
            }

            // Every id sent in the request's filters leaves the unresolved lists, whether or not
            // the server returned a matching account, so unmatched ids are not sent again.
            foreach(WebAccountFilter filter in request.Filters)
            {
              if(filter.fbIds != null && account.UnresolvedFBFriends != null)
                account.UnresolvedFBFriends.RemoveAll(filter.fbIds);
              if(filter.gcIds != null && account.UnresolvedGCFriends != null)
                account.UnresolvedGCFriends.RemoveAll(filter.gcIds);
              if(filter.gpgIds != null && account.UnresolvedGPGFriends != null)
                account.UnresolvedGPGFriends.RemoveAll(filter.gpgIds);
            }
            break;
          case WebApiRequest.RequestResult.ServerError:
            yield return new WaitForSeconds(60);
            break;
          case WebApiRequest.RequestResult.RequestError:
            yield return new WaitForSeconds(60);
            break;
          default:
            yield return new WaitForSeconds(60);
            break;
        }

        // Paces the loop after every fetch round, successful or not.
        yield return new WaitForSeconds(friendsRefreshInterval);
      }
    }
  }
}
