/*
 * Keeps the main player account (Dir.acco) in step with login outcomes reported by the base web
 * account manager. RegisterCallbacks connects the base events to the handlers here. Login
 * conflicts and failures lead to merging local progress into a server account, registering again,
 * or retrying. ChangeMainPlayer is the single place that replaces Dir.acco, updates the active
 * accounts, notifies listeners and triggers an update. Each update starts a coroutine that gives
 * way to newer handlers for the same account, runs one handler at a time, saves the config for the
 * main account and syncs changes when a session is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;

public class OurAccountManager : ElriNex.WebAccountManager {
	public delegate void AccountChangedDelegate (OurPlayerAccount oldAccount, OurPlayerAccount newAccount);
	public delegate void AccountDelegate (OurPlayerAccount account);

	public AccountChangedDelegate AccountChangedCallbacks;
	public AccountChangedDelegate AccountCombinedCallbacks;
	public AccountChangedDelegate AccountSwitchedCallbacks;
	public AccountDelegate AccountUpdatedCallbacks;

	/// <summary>
	/// Holds the "PublicId:sequence" id of the handler that is currently saving or syncing, or null
	/// when none is. Other handlers poll it and wait until it is null.
	/// </summary>
	string runningAccountUpdateHandler = null;
	/// <summary>
	/// Sequence number of the newest handler started for each account, so an older handler can see
	/// that a newer one has replaced it.
	/// </summary>
	Dictionary<OurPlayerAccount, int> lastStartedAccountUpdateHandlers = new Dictionary<OurPlayerAccount, int>();

	/// <summary>
	/// Uses +=, so calling this twice makes every handler run twice for each event.
	/// </summary>
	public void RegisterCallbacks () {
		WebAccountUpdatedCallbacks += OnAccountUpdated;
		AnotherWebAccountCallbacks += OnAnotherAccount;
		LoginFailedCallbacks += OnLoginFailed;
		LoginCallbacks += OnPlayerLoggedIn;
		ObsoleteClientCallbacks += OnObsoleteClient;
	}

	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so names run from "Guest 0" to "Guest
	/// 9999999". GetCombinedAccount relies on this "Guest" prefix to spot a default name. Every
	/// start item becomes owned, and only non-consumables are also enabled.
	/// </summary>
	public OurPlayerAccount GetNewPlayer () {
		OurPlayerAccount newPlayer = new OurPlayerAccount();
		newPlayer.PublicName = "Guest " + Random.Range(0, 10000000);
		newPlayer.CountryCode = Dir.gm.GetDefaultCountryCode();

		for (int r = 0; r < Dir.gm.startEquipment.Count; r++) {
			newPlayer.AddOwnedEquipment(Dir.gm.startEquipment[r]);
			if (Dir.gm.startEquipment[r].equipmentType != EquipmentType.Consumable)
				newPlayer.EnableNonConsumable(Dir.gm.startEquipment[r]);
		}

		newPlayer.RegisterCallbacks();
		return newPlayer;
	}

	/// <summary>
	/// Accounts of any other type are ignored. Listeners run before the coroutine starts, so they
	/// see the account before it is saved or synced.
	/// </summary>
	public void OnAccountUpdated (ElriNex.WebAccount account) {
		if (account is OurPlayerAccount) {
			OurPlayerAccount ourAccount = (OurPlayerAccount) account;
			if (AccountUpdatedCallbacks != null)
				AccountUpdatedCallbacks(ourAccount);
			StartCoroutine(HandleAccountUpdateRoutine(ourAccount));
		}
	}

	/// <summary>
	/// ChangeMainPlayer must run before Login: OnLoginFailed discards results for any account that
	/// is not Dir.acco, and OnPlayerLoggedIn activates only Dir.acco.
	/// </summary>
	public void ChangeMainPlayerWithCredential (ElriNex.Credential cred) {
		OurPlayerAccount newPlayer = GetNewPlayer();
		newPlayer.AddAddqCredential(cred);
		
		ChangeMainPlayer(newPlayer);
		Dir.am.Login(newPlayer, cred);
	}

	/// <summary>
	/// The new account is added to the active accounts, if it has a session, before the old one is
	/// removed. The final OnAccountUpdated makes the new main player go through save and sync.
	/// </summary>
	public void ChangeMainPlayer (OurPlayerAccount newMainPlayer) {
		OurPlayerAccount oldAcco = Dir.acco;
		Dir.acco = newMainPlayer;
		if (string.IsNullOrEmpty(Dir.acco.CountryCode)) Dir.acco.CountryCode = Dir.gm.GetDefaultCountryCode();
		
		if (Dir.acco.ActiveSession != null)
			AddActiveAccount(Dir.acco);
		if (oldAcco != null)
			Dir.am.RemoveActiveAccount(oldAcco);
		
		if (AccountChangedCallbacks != null)
			AccountChangedCallbacks(oldAcco, newMainPlayer);
		OnAccountUpdated(Dir.acco);
	}

	/// <summary>
	/// Builds on the remote account, adds all local progress and local state, and keeps the remote
	/// session. Local data wins wherever the local account has it: the name unless it starts with
	/// "Guest", and each social id. For example, if local has fbId "a" and remote has "b", a
	/// removal credential for "b" is queued, fbId is cleared, local Facebook friends are copied,
	/// and the Facebook method is passed to AddMvqAuthMethod from localAcco. Only SecretKey
	/// credentials are copied from the local effective list.
	/// </summary>
	public OurPlayerAccount GetCombinedAccount (OurPlayerAccount localAcco, OurPlayerAccount remoteAcco) {
		OurPlayerAccount combined = new OurPlayerAccount(remoteAcco);
		combined.AddProgress(localAcco.GetProgress(null));
		combined.CopyLocalState(localAcco);
		combined.session = remoteAcco.session;

		if (!localAcco.PublicName.StartsWith("Guest")) {
			combined.PublicName = localAcco.PublicName;
		}

		if (localAcco.fbId != null) {
			if (combined.fbId != null) combined.AddRemoveqCredential(new FBCredential(combined.fbId, null));
			combined.fbId = null; // In case it was removed (AccountConflict), since localAcco has priority, since it should be fresher ?
			combined.FBFriends = localAcco.FBFriends;
			combined.AddMvqAuthMethod(localAcco, AuthMethod.Facebook);
		}

		if (localAcco.gcId != null) {
			if (combined.gcId != null) combined.AddRemoveqCredential(new GCCredential(combined.gcId, null));
			combined.gcId = null; // In case it was removed (AccountConflict), since localAcco has priority, since it should be fresher ?
			combined.GCFriends = localAcco.GCFriends;
			combined.AddMvqAuthMethod(localAcco, AuthMethod.GameCenter);
		}

		if (localAcco.gpgId != null) {
			if (combined.gpgId != null) combined.AddRemoveqCredential(new GPGCredential(combined.gpgId, null));
			combined.gpgId = null; // In case it was removed (AccountConflict), since localAcco has priority, since it should be fresher ?
			combined.AddMvqAuthMethod(localAcco, AuthMethod.GooglePlayGames);
		}

		for (int r = 0; localAcco.effectiveCredentials != null && r < localAcco.effectiveCredentials.Count; r++) {
			Credential cred = localAcco.effectiveCredentials[r];
			if (cred.Method == AuthMethod.SecretKey)
				combined.AddEffectiveCredential(cred);
		}
		combined.AddMvqAuthMethod(localAcco, AuthMethod.SecretKey);

		return combined;
	}

	/// <summary>
	/// Listeners learn of the combine only after ChangeMainPlayer has made the merged account the
	/// main one. The previous account and the merged PublicId are then handed to ObsoleteRoutine.
	/// </summary>
	public void CombineAccount (OurPlayerAccount otherAcco) {
		OurPlayerAccount oldAcco = Dir.acco;
		OurPlayerAccount combined = GetCombinedAccount(Dir.acco, otherAcco);

		ChangeMainPlayer(combined);

		if (AccountCombinedCallbacks != null)
			AccountCombinedCallbacks(oldAcco, combined);

		StartCoroutine(ObsoleteRoutine(oldAcco, combined.PublicId));
	}

	/// <summary>
	/// Unlike CombineAccount, this adopts the other account unchanged, with no local progress
	/// merged.
	/// </summary>
	public void SwitchAccount (OurPlayerAccount otherAcco) {
		OurPlayerAccount oldAcco = Dir.acco;
		ChangeMainPlayer(otherAcco);

		if (AccountSwitchedCallbacks != null)
			AccountSwitchedCallbacks(oldAcco, otherAcco);
	}

	/// <summary>
	/// Basic info is refreshed only from the provider that matches the credential's method. A local
	/// account with no Facebook, Game Center or Google Play Games id has nothing to lose, so it
	/// merges automatically. Otherwise the player chooses in the combine menu.
	/// </summary>
	void OnAnotherAccount (ElriNex.WebAccount localWebAccount, ElriNex.Credential cred, ElriNex.WebAccount remoteWebAccount) {
		OurPlayerAccount localAcco = (OurPlayerAccount) localWebAccount;
		OurPlayerAccount remoteAcco = new OurPlayerAccount(remoteWebAccount);
		remoteAcco.CopyLocalState(localAcco);

		if (cred.Method == AuthMethod.Facebook) {
			Dir.fbm.UpdatePlayerBasicInfo(remoteAcco);
		} else if (cred.Method == AuthMethod.GameCenter) {
			Dir.gcm.UpdatePlayerBasicInfo(remoteAcco);
		} else if (cred.Method == AuthMethod.GooglePlayGames) {
			Dir.gpgm.UpdatePlayerBasicInfo(remoteAcco);
		}

		if (localAcco.fbId == null && localAcco.gcId == null && localAcco.gpgId == null) {
			CombineAccount(remoteAcco);
		} else {
			Dir.mm.ShowPlayerCombineMenu(localAcco, cred, remoteAcco);
		}
	}

	void OnLoginFailed (ElriNex.WebAccountRequest req) {
		LoginRequest loginReq = (LoginRequest) req;

		// Should never happen
		OurPlayerAccount localAcco = (OurPlayerAccount) loginReq.LocalAccount;
		// Results for an account that is no longer the main player are dropped.
		if (localAcco != Dir.acco) {
			return;
		}

		switch (loginReq.Result) {
			case WebApiRequest.RequestResult.RequestError:
			// The delay grows by 60 per earlier retry: RetryCount 0 gives 30, and 2 gives 150.
			float retryDelay = 30 + loginReq.RetryCount * 60;
			loginReq.Retry(retryDelay);
			break;

			case WebApiRequest.RequestResult.ServerError:
			// Any other server error leaves the account unchanged.
			if (loginReq.ServerError == WebApiRequest.ServerErrorCode.InvalidCredentials) {
				localAcco.RemoveEffectiveCredential(loginReq.Cred);
				localAcco.AddInvalidCredential(loginReq.Cred);

				// Having no effective credential left means the server no longer recognizes the
				// account, so the id is cleared and the account is registered as new.
				if (!localAcco.HasEffectiveCredentials()) {
					// Account was deleted a long time ago on server side
					localAcco.PublicId = null;
					localAcco.session = null; // Just so that we don't waste time waiting for the login routine
					Dir.am.RegisterAccount(localAcco);
				} else {
					// Try again with another login method ?
					Dir.am.Login(localAcco, localAcco.effectiveCredentials[0]);
				}
			}
			break;

			case WebApiRequest.RequestResult.AccountConflict:
			// Client progress becomes the progress source of the server account
			// Beware that we're being referenced by plenty of stuff
			OurPlayerAccount oldAcco = Dir.acco;
			// Progress is measured against the last synced state when there is one. Otherwise
			// GetProgress receives null, as in GetCombinedAccount.
			OurPlayerAccount lastSyncAcco = null;
			if (Dir.acco.lastSyncState != null) {
				lastSyncAcco = new OurPlayerAccount(Dir.acco.lastSyncState);
			}
			OurPlayerAccount progress = Dir.acco.GetProgress(lastSyncAcco);
			OurPlayerAccount combined = new OurPlayerAccount(loginReq.ServerAccount);
			combined.CopyLocalState(Dir.acco);
			// The server account adopts the credential and session from this login so that it
			// counts as logged in.
			combined.AddEffectiveCredential(loginReq.Cred);
			combined.session = loginReq.Session;

			combined.AddProgress(progress);
			ChangeMainPlayer(combined);

			if (AccountCombinedCallbacks != null)
				AccountCombinedCallbacks(oldAcco, Dir.acco);
			break;
			
			default:
			break;
		}
	}

	public void OnPlayerLoggedIn (ElriNex.WebAccount player) {
		if (player == Dir.acco) {
			Dir.am.AddActiveAccount(player);
		}
	}

	public void OnObsoleteClient () {
		Dir.gm.OnObsoleteClient();
	}

	/// <summary>
	/// Example: two updates for the same account get sequence numbers 1 and 2. Handler 1 leaves its
	/// wait loop once the stored number is 2 and exits, so only handler 2 saves and syncs.
	/// </summary>
	IEnumerator HandleAccountUpdateRoutine (OurPlayerAccount acco) {
		float ourStartTime = Time.realtimeSinceStartup;
		int ourSeqNum = lastStartedAccountUpdateHandlers.ContainsKey(acco) ? lastStartedAccountUpdateHandlers[acco] + 1 : 1;
		string ourId = acco.PublicId + ":" + ourSeqNum;
		lastStartedAccountUpdateHandlers[acco] = ourSeqNum;

		// A newer handler for this account ends the wait at once.
		while((runningAccountUpdateHandler != null || !Dir.gm.GoodTimeForBackgroundWork) && lastStartedAccountUpdateHandlers[acco] == ourSeqNum) {
			if (runningAccountUpdateHandler != null) {
				// Wait a bit if there's already another HandleAccountUpdateRoutine running
				yield return new WaitForSeconds(0.25f);
			} else if (!Dir.gm.GoodTimeForBackgroundWork) {
				// Wait a bit if the time is not right (IsGameState currently)
				yield return new WaitForSeconds(0.1f);
			}
		}

		if (lastStartedAccountUpdateHandlers[acco] != ourSeqNum) {
			// There's another HandleAccountUpdateRoutine started for this account, we're now useless
			// Indeed, the other one will sync the account with the latest values and all that
			yield break;
		}

		// From here on, every other handler waits until this one clears the id at the end.
		runningAccountUpdateHandler = ourId;

		// Only the main account is saved to the config, and sync waits until that save finishes.
		if (acco == Dir.acco) {
			Dir.save.SaveConf();

			while (Dir.save.IsSaveInProgress()) {
				yield return new WaitForSeconds(0.1f);
			}
		}

		if (acco.HasChangesToServer() && acco.ActiveSession != null) {
			// Yielding on the nested coroutine keeps this handler marked as running until the sync
			// completes.
			yield return StartCoroutine(AccountSyncRoutine(acco, ourId));
		}

		runningAccountUpdateHandler = null;
	}
}
