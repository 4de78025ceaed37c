/*
 * Fetches the accounts that match a list of filters, acting under an existing session. MakeRequest
 * checks the session and filters, serializes and signs the filters, and posts them to the fetch
 * action. HandleRequest then reads a count "pc" and entries "p0" through "p(pc-1)" into Accounts.
 * If any entry is missing or cannot be unpacked, all results are discarded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

namespace ElriNex {
public class AccountsFetchRequest : WebAccountRequest {
  public
  AccountsFetchRequest(
      List<WebAccountFilter> filters,
      Session session,
      bool fetchData,
      WebAccounts.AccountRequestCallback callback,
      object localObjref) {
    Filters = filters;
    Session = session;
    FetchData = fetchData;
    Callback = callback;
    LocalObjref = localObjref;

    Api.StartCoroutine(MakeRequest());
  }

  // A list of WebAccountFilter objects.
  // May be null if the request did not succeed.
  public List<WebAccountFilter>
  Filters {
    get;
    private set;
  }

  // May be null if request did not succeed.
  public WebAccountCore[]
  Accounts {
    get;
    private set;
  }

  // Whether or not a response needs to contain only
  // account-level publicData or publicData of the
  // whole users containers.
  // Setting this to false will probably result in
  // smaller responses.
  public bool
  FetchData {
    get;
    private set;
  }

  // Make the https request to the server.
  protected override IEnumerator
  MakeRequest() {
    Accounts = null;
    // Fetching changes no account, so no new version is allocated.
    ResetRequest(/*allocateNewAccountVersion*/ false);

    if(Session == null) {
      SLog.e("AccountsFetchRequest::MakeRequest - Client Error: provided " +
          "session is null!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }

    if(Filters == null) {
      SLog.e("AccountsFetchRequest::MakeRequest - Client Error: provided " +
          "filters is null!");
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
        "&action=fetch";

    WWWForm form = new WWWForm();

    // The caller is identified only by the session's ids; LocalAccount is never set for a fetch.
    form.AddField("sid", Session.SessionId);
    form.AddField("aid", Session.AccountId);

    if(FetchData) {
      form.AddField("fd", "1");
    }

    var filters = WebAccountFilter.PackPlayerFilters(Filters);

    yield return true;
    yield return Api.StartCoroutine(SerializeSentObject(filters));
    var serializedFilters = SentObject;

    if(serializedFilters == null) {
      SLog.e("AccountsFetchRequest::MakeRequest - could not serialize " +
          "filters!");
      Result = RequestResult.ClientError;
      InvokeCallback();
      yield break;
    }
    form.AddField("filters", serializedFilters);

    if(!String.IsNullOrEmpty(Api.osInfo)) {
      form.AddField("os", Api.osInfo);
    }

    // The checksum covers only the app key and the exact serialized filter text placed in
    // "filters", joined as appKey + ":" + serializedFilters.
    var sha1 = Crypt.sha1(Api.appKey + ":" + serializedFilters);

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

    int accountCount = -1;
    if(ResponseObject.ContainsKey("pc")) {
      // The count is unboxed as long and then narrowed. A boxed value of any other type throws
      // InvalidCastException.
      accountCount = (int)(long)ResponseObject["pc"];
    } else {
      SLog.e("AccountsFetchRequest::HandleRequest - no account count in " +
          "server response " + WWWRequest.text + ".");
      Result = RequestResult.InvalidResponse;
      InvokeCallback();
      yield break;
    }

    // If "pc" is 0 or negative, Accounts stays null and the loop does not run, so the result is Ok
    // with no array.
    if(accountCount > 0) {
      Accounts = new WebAccountCore[accountCount];
    }

    for(int i = 0; i < accountCount; i++) {
      // Entries are keyed by position: with pc 3 the keys read are p0, p1 and p2.
      var acc = ResponseObject.ContainsKey("p" + i) ?
          WebAccountCore.Unpack(
          (Dictionary<string, object>)ResponseObject["p" + i])
          : null;

      Accounts[i] = acc;

      if(acc == null) {
        SLog.e("AccountsFetchRequest::HandleRequest - could not unpack "+
            "account " + i + " from server response " + WWWRequest.text + ".");
        // A single bad entry discards the whole array, so callers never receive a partial result.
        Accounts = null;
        Result = RequestResult.InvalidResponse;
        InvokeCallback();
        yield break;
      }

      // Each fetched account gets a copy of itself as its last sync state, which serves as the
      // baseline for later local edits.
      acc.lastSyncState = new WebAccountCore(acc);
    } // for each pc

    Result = RequestResult.Ok;
    InvokeCallback();
    yield break;
  }

} // class AccountsFetchRequest 
} // namespace ElriNex
