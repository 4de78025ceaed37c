using System;
using System.Collections.Generic;
using ElriNex;

namespace ElriNex {
	/// <summary>
	/// Account model with linked credentials and friend lists. Friend maps and profile names live
	/// in the base public data, so they persist with it; session, invalid and conflicting
	/// credentials are marked NonSerialized and do not.
	/// </summary>
	public class WebAccount : WebAccountCore {

		// Authentication session
		// Persistence allowed: NO
		[NonSerialized]
		public Session session;

		// User linked authenticated identities
		// Persistence allowed: Yes
		public List<Credential> effectiveCredentials;
		public List<Credential> removeqCredentials;
		public List<Credential> addqCredentials;

		// User linked authenticated identities to move to another account
		// Persistence allowed: Yes
		public Dictionary<WebAccount, List<AuthMethod>> mvqAuthMethods;

		// User linked authenticated identities that are invalid
		// Persistence allowed: NO
		[NonSerialized]
		public List<Credential> invalidCredentials;

		// User linked authenticated identities that conflict with existing identities
		// Persistence allowed: NO
		[NonSerialized]
		public Dictionary<Credential, WebAccount> conflictingCredentials; // credential -> other account
												
		public WebAccount() : base() {
		}

		/// <summary>
		/// Assigning each friend map to itself runs its setter on the data from the base, which
		/// rebuilds the matching Unresolved list and turns an empty stored map into null.
		/// </summary>
		public WebAccount(WebAccountCore pi) : base(pi) {
			GPGFriends = GPGFriends;
			FBFriends = FBFriends;
			GCFriends = GCFriends;
			// Any friend map setter also stamps this time, so it is set last so that it keeps this
			// value.
			FriendsUpdateTime = DateTime.Now;
		}

		/// <summary>
		/// The credential lists and the conflict map are new containers with the same entries, so
		/// queue edits here do not reach the source. Session and the Unresolved lists are assigned
		/// by reference and stay shared.
		/// </summary>
		public WebAccount(WebAccount o) : base((WebAccountCore) o) {
			fbName = o.fbName;
			gpgName = o.gpgName;
			gcName = o.gcName;
			_friendsUpdateTime = o._friendsUpdateTime;
			UnresolvedGPGFriends = o.UnresolvedGPGFriends;
			UnresolvedFBFriends = o.UnresolvedFBFriends;
			UnresolvedGCFriends = o.UnresolvedGCFriends;
			session = o.session;
			if (o.effectiveCredentials != null) {
				effectiveCredentials = new List<Credential>(o.effectiveCredentials);
			}
			if (o.invalidCredentials != null) {
				invalidCredentials = new List<Credential>(o.invalidCredentials);
			}
			if (o.addqCredentials != null) {
				addqCredentials = new List<Credential>(o.addqCredentials);
			}
			if (o.removeqCredentials != null) {
				removeqCredentials = new List<Credential>(o.removeqCredentials);
			}
			if (o.conflictingCredentials != null) {
				conflictingCredentials = new Dictionary<Credential, WebAccount>(o.conflictingCredentials);
			}
			if (o.mvqAuthMethods != null) {
				mvqAuthMethods = new Dictionary<WebAccount, List<AuthMethod>>();
				foreach (KeyValuePair<WebAccount, List<AuthMethod>> entry in o.mvqAuthMethods) {
					mvqAuthMethods[entry.Key] = entry.Value == null ? null : new List<AuthMethod>(entry.Value);
				}
			}
		}

		// Gets the active session if it is still valid (not expired), null if not authenticated.
		public Session ActiveSession {
			get {
				// A session that has expired reads as null, the same as having no session.
				// Compares local time with ValidTo.
				if (session != null && session.ValidTo >= DateTime.Now) {
					return session;
				}
				return null;
			}
		}

		// Gets a value indicating if some social method is enabled.
		public bool SomeEnabled {
			get {
				// An empty id counts as not enabled, the same as null. Email credentials are not
				// considered here.
				return !string.IsNullOrEmpty(fbId) || !string.IsNullOrEmpty(gcId) || !string.IsNullOrEmpty(gpgId);
			}
		}

		// Facebook profile information (optional)
		public string fbName {
			get { object o = PubDataGetString("fbName"); return o == null ? null : (string) o; }
			set { PubDataSet("fbName", value); }
		}

		// GameCenter profile information (optional)
		public string gcName {
			get { object o = PubDataGetString("gcName"); return o == null ? null : (string) o; }
			set { PubDataSet("gcName", value); }
		}

		// Google+ profile information (optional)
		public string gpgName {
			get { object o = PubDataGetString("gpgName"); return o == null ? null : (string) o; }
			set { PubDataSet("gpgName", value); }
		}

		// Last time friends lists (all sources) have been updated, or null if never.
		private DateTime? _friendsUpdateTime;
		/// <summary>
		/// Any of the three friend map setters also sets this, even when the map is cleared to
		/// null.
		/// </summary>
		public DateTime? FriendsUpdateTime {
			get {
				return _friendsUpdateTime;
			}
			set {
				_friendsUpdateTime = value;
			}
		}					

		// Gets the number of unresolved friends (those where user card has not yet been fetched)
		public int UnresolvedFriendCount {
			get {
				int result = 0;

				// A null list counts as zero, so this is 0 both when no friend list was ever
				// downloaded and when every friend is resolved.
				result += (UnresolvedFBFriends == null ? 0 : UnresolvedFBFriends.Count);
				result += (UnresolvedGCFriends == null ? 0 : UnresolvedGCFriends.Count);
				result += (UnresolvedGPGFriends == null ? 0 : UnresolvedGPGFriends.Count);

				return result;
			}
		}

		// Last time Google+ friends were refreshed when using a method that allows this (like Google+), or null if never
		public DateTime? GPGFriendsRefreshTime {
			get {
				// An empty stored string reads as never refreshed, matching the setter, which
				// deletes the key on null.
				if (!string.IsNullOrEmpty(PubDataGetString("gpgf_rt"))) {
					return Times.ParseUTCDateTime(PubDataGetString("gpgf_rt"));
				} else {
					return null;
				}
			}
			set {
				if (!value.HasValue) {
					PubDataDel("gpgf_rt");
				} else {
					PubDataSet("gpgf_rt", Times.FormatUTCDateTime(value.Value));
				}
			}
		}	

		// google friends as a map of google play id -> co-op id; Null, if never downloaded or none.
		public Dictionary<string, string> GPGFriends {
			get { 
				return PubDataGetDict<string>("gpgf");
			}
			set {
				// An empty map is stored as null, so readers only need to check for null. The
				// getter never returns an empty map that was set here.
				if (value != null && value.Count == 0) {
					value = null;
				}
				PubDataSetDict<string>("gpgf", value);
				List<string> unresolves = null;
				// An entry with a null value is a friend whose player id is not yet known. For
				// example, {a: p1, b: null, c: null} gives UnresolvedGPGFriends = [b, c]. If there
				// are no such entries, the list stays null rather than empty.
				if ( value != null ) {
					foreach ( KeyValuePair<string,string> entry in value) {
						if ( entry.Value == null) {
							if ( unresolves == null) 
								unresolves = new List<string>();
							unresolves.Add(entry.Key);
						}
					}
					
				}
				UnresolvedGPGFriends = unresolves;
				FriendsUpdateTime = DateTime.Now;				
			}
		}

		// Refresh the google plus friend list
		public void RefreshGPGFriends() {
			Dictionary<string, string> friends = GPGFriends;
			// Nothing to refresh; the refresh time is left unchanged.
			if (friends == null || friends.Count == 0) {
				return;
			}
			// Keeps every known id but clears its resolved player id, so all friends become
			// unresolved and are looked up again. Three friends give an unresolved count of 3.
			Dictionary<string, string> updatedFriends = new Dictionary<string, string>();
			foreach (string googlePlay in friends.Keys) {
				updatedFriends[googlePlay] = null;
			} 
			GPGFriends = updatedFriends;
			GPGFriendsRefreshTime = DateTime.Now;
		}		

		// unresolved google friends, or null if never downloaded or none.
		public List<string> UnresolvedGPGFriends { get; private set; }

		// Last time Game Center friends were refreshed, or null if never
		public DateTime? GCFriendsRefreshTime {
			get {
				if (!string.IsNullOrEmpty(PubDataGetString("gcf_rt"))) {
					return Times.ParseUTCDateTime(PubDataGetString("gcf_rt"));
				} else {
					return null;
				}
			}
			set {
				if (!value.HasValue) {
					PubDataDel("gcf_rt");
				} else {
					PubDataSet("gcf_rt", Times.FormatUTCDateTime(value.Value));
				}
			}
		}

		// game center friends as a map of game center friend id -> co-op id; Null, if never downloaded or none.
		public Dictionary<string, string> GCFriends {
			get { 
				return PubDataGetDict<string>("gcf");
			}
			set {
				// Same rule as the Google map: empty becomes null, and null values fill
				// UnresolvedGCFriends.
				if (value != null && value.Count == 0) {
					value = null;
				}
				PubDataSetDict<string>("gcf", value);
				List<string> unresolves = null;
				if ( value != null ) {
					foreach ( KeyValuePair<string,string> entry in value) {
						if ( entry.Value == null) {
							if ( unresolves == null) {
								unresolves = new List<string>();
							}
							unresolves.Add(entry.Key);
						}
					}
					
				}
				UnresolvedGCFriends = unresolves;
				FriendsUpdateTime = DateTime.Now;				
			}
		}		

		// Refresh the Game Center friend list
		public void RefreshGCFriends() {
			Dictionary<string, string> friends = GCFriends;
			if (friends == null || friends.Count == 0) {
				return;
			}
			// Clears every resolved id so that all Game Center friends are resolved again.
			Dictionary<string, string> updatedFriends = new Dictionary<string, string>();
			foreach (string gameCenter in friends.Keys) {
				updatedFriends[gameCenter] = null;
			} 
			GCFriends = updatedFriends;
			GCFriendsRefreshTime = DateTime.Now;
		}		

		// unresolved game center friends, or null if never downloaded or none.
		public List<string> UnresolvedGCFriends { get; private set; }

		// Last time Facebook friends were refreshed, or null if never
		public DateTime? FBFriendsRefreshTime {
			get {
				if (!string.IsNullOrEmpty(PubDataGetString("fbf_rt"))) {
					return Times.ParseUTCDateTime(PubDataGetString("fbf_rt"));
				} else {
					return null;
				}
			}
			set {
				if (!value.HasValue) {
					PubDataDel("fbf_rt");
				} else {
					string time = Times.FormatUTCDateTime(value.Value);
					PubDataSet("fbf_rt", time);
				}
			}
		}

		// FB friends as a map of facebook id -> co-op id; Null, if never downloaded or none.
		public Dictionary<string, string> FBFriends {
			get { 
				return PubDataGetDict<string>("fbf");
			}
			set {
				// Same rule as the other maps: empty becomes null, and null values fill
				// UnresolvedFBFriends.
				if (value != null && value.Count == 0) {
					value = null;
				}
				PubDataSetDict<string>("fbf", value);
				List<string> unresolves = null;
				if ( value != null ) {
					foreach ( KeyValuePair<string,string> entry in value) {
						if ( entry.Value == null) {
							if ( unresolves == null) 
								unresolves = new List<string>();
							unresolves.Add(entry.Key);
						}
					}
				}
				UnresolvedFBFriends = unresolves;
				FriendsUpdateTime = DateTime.Now;
			}
		}		

		// Refresh the Facebook friend list
		public void RefreshFBFriends() {
			Dictionary<string, string> friends = FBFriends;
			if (friends == null || friends.Count == 0) {
				return;
			}
			// Clears every resolved id so that all Facebook friends are resolved again.
			Dictionary<string, string> updatedFriends = new Dictionary<string, string>();
			foreach (string facebook in friends.Keys) {
				updatedFriends[facebook] = null;
			} 
			FBFriends = updatedFriends;
			FBFriendsRefreshTime = DateTime.Now;
		}

		// unresolved fb friends, or null if never downloaded or none.
		public List<string> UnresolvedFBFriends { get; private set; }

		// List of custom friend ids, or null if not using this or none.
		public List<string> CustomFriends {
			get { 
				return PubDataGetList<string>("cf");
			}
			set {
				// An empty list is stored as null, like the friend maps.
				if (value != null && value.Count == 0) {
					value = null;
				}
				PubDataSetList<string>("cf", value);
			}
		}		

		// Get the list of all friends (all sources)
		public List<string> Friends {
			get {
				// Only resolved player ids are included. The same player reached through several
				// networks, or also listed as a custom friend, appears once per source because
				// duplicates are not removed.
				List<string> result = new List<string>();

				// Google+ friends
				if (GPGFriends != null) {
					foreach (KeyValuePair<string, string> entry in GPGFriends) {
						if (entry.Value != null) {
							result.Add(entry.Value);
						}
					}
				}

				// Game Center friends
				if (GCFriends != null) {
					foreach (KeyValuePair<string, string> entry in GCFriends) {
						if (entry.Value != null) {
							result.Add(entry.Value);
						}
					}
				}

				// Facebook friends
				if (FBFriends != null) {
					foreach (KeyValuePair<string, string> entry in FBFriends) {
						if (entry.Value != null) {
							result.Add(entry.Value);
						}
					}
				}

				// Custom friends
				if (CustomFriends != null) { 
					result.AddRange(CustomFriends);	
				}

				return result;
			}
		}

		// Get the list of all friends and this player (all sources)
		public List<string> FriendsAndSelf {
			get {
				// Friends builds a new list on each read, so adding self here does not change any
				// stored data.
				List<string> result = Friends;
				result.Add(PublicId);
				return result;
			}
		}

		// Return true if a public player id represents a friend of this user.
		public bool IsFriend(string publicId) {

			// Dont count self as friend
			if (publicId == PublicId) {
				return false;
			}

			// Is it a Google+ friend?
			if (GPGFriends != null) {
				foreach (KeyValuePair<string,string> friend in GPGFriends) {
					// Unresolved entries have null values. A null publicId would match them,
					// unless it already matched a null PublicId above.
					if (publicId == friend.Value) {
						return true;
					}
				}
			}

			// Is it a Game Center friend?
			if (GCFriends != null) {
				foreach (KeyValuePair<string,string> friend in GCFriends) {
					if (publicId == friend.Value) {
						return true;
					}
				}
			}

			// Is it a Facebook friend?
			if (FBFriends != null) {
				foreach (KeyValuePair<string,string> friend in FBFriends) {
					if (publicId == friend.Value) {
						return true;
					}
				}
			}

			// Is it a custom friend?
			if (CustomFriends != null) {
				if (CustomFriends.Contains(publicId)) {
					return true;
				}
			}

			// Not a friend
			return false;
		}

		// Return true if a public player id represents a friend of this user, or this user itself.
		public bool IsFriendOrSelf(string publicId) {
			return publicId == PublicId || IsFriend(publicId);
		}

		// True if obsoleted by a newer player id
		public bool IsObsoleted { get {
				// An empty string counts as not obsoleted, matching the setter, which deletes the
				// key for null or empty values.
				return !string.IsNullOrEmpty(ObsoletedBy);
			} }

		// The new player id if this one is obsolete
		public string ObsoletedBy {
			get {
				return PubDataGetString("ObsoletedBy");
			}
			set {
				if (string.IsNullOrEmpty(value)) {
					PubDataDel("ObsoletedBy");
				} else {
					PubDataSet("ObsoletedBy", value);
				}
			}
		}

		// Gets the effective email credential, or null if none
		public EmailCredential EffectiveEmailCredential { get { return (EmailCredential)FindCredential(effectiveCredentials, AuthMethod.EmailAndPassword); } }

		// Gets the effective fb credential, or null if none
		public FBCredential EffectiveFBCredential { get { return (FBCredential)FindCredential(effectiveCredentials, AuthMethod.Facebook); } }

		// Gets the effective gc credential, or null if none
		public GCCredential EffectiveGCCredential { get { return (GCCredential)FindCredential(effectiveCredentials, AuthMethod.GameCenter); } }

		// Gets the effective gpg credential, or null if none
		public GPGCredential EffectiveGPGCredential { get { return (GPGCredential)FindCredential(effectiveCredentials, AuthMethod.GooglePlayGames); } }				

		// Finds a credential in a creds list by auth method
		public Credential FindCredential(List<Credential> creds, AuthMethod authMethod) {
			if (creds == null) {
				return null;
			}
			foreach (Credential cred in creds) {
				if (cred.Method == authMethod) {
					return cred;
				}
			}
			return null;
		}

		// Return true if changes pending in this object that require a server update.
		public override bool HasChangesToServer() {
			if (base.HasChangesToServer() || HasCredentialChanges()) { 
				return true;
			}
			return false;
		}

		// Return true if changes pending for updates in credentials lists.
		public bool HasCredentialChanges() {
			// A queue that exists but is empty counts as no change. The remove helpers also set
			// emptied queues to null.
			if (addqCredentials != null && addqCredentials.Count > 0) { 
				return true;
			}
			if (removeqCredentials != null && removeqCredentials.Count > 0) { 
				return true;
			}
			if (mvqAuthMethods != null && mvqAuthMethods.Count > 0) { 
				return true;
			}
			return false;
		}

		// Adds a credential and the player with which is conflicts to the conflictingCredentials map.
		public void AddConflictingCredential(Credential cred, WebAccount otherAccount) {
			if (conflictingCredentials == null) {
				conflictingCredentials = new Dictionary<Credential, WebAccount>();
			}
			// Dictionary.Add throws if this credential is already recorded as conflicting.
			conflictingCredentials.Add(cred, otherAccount);
		}

		// Return true if this effective credential is in the effective credentials list (ignores expiration and type)
		public bool HasEffectiveCredential(Credential cred) {
			if (cred == null) {
				SLog.e("WebAccount::HasEffectiveCredential - called check with with null parameter!");
				return false;
			}
			if (effectiveCredentials == null) {
				return false;
			}

			foreach (Credential c in effectiveCredentials) {
				if (c.Method == cred.Method && c.Id == cred.Id) {
					return true;
				}
			}

			return false;
		}			

		// Adds a credential that is in effect (set as current) for this account to the effective credentials list
		public void AddEffectiveCredential(Credential cred) {
			if (effectiveCredentials == null) {
				effectiveCredentials = new List<Credential>();
			}
			// Identity is Method plus Id. A match is replaced in place and returns early, so the
			// add queue is left untouched in that case.
			for (int i = 0; i < effectiveCredentials.Count; i++) {
				if (effectiveCredentials[i].Method == cred.Method && effectiveCredentials[i].Id == cred.Id) {
					effectiveCredentials[i] = cred;
					return;
				}
			}
			effectiveCredentials.Add(cred);
			// A newly effective credential no longer needs to wait in the add queue, so matching
			// entries are taken out of it.
			if (addqCredentials != null) {
				List<Credential> creds = null;
				for (int i = 0; i < addqCredentials.Count; i++) {
					if (addqCredentials[i].Method == cred.Method && addqCredentials[i].Id == cred.Id) {
						if (creds == null) {
							creds = new List<Credential>();
						}
						creds.Add(addqCredentials [i]);
					}	
				}
				addqCredentials.RemoveAll(creds);
			}

		}

		// Remove an effective credential for this account.
		public bool RemoveEffectiveCredential(Credential cred) {
			if (effectiveCredentials == null) {
				return false;
			}
			Credential effectiveCred = null;
			for (int i = 0; i < effectiveCredentials.Count; i++) {
				if (effectiveCredentials[i].Method == cred.Method && effectiveCredentials[i].Id == cred.Id) {
					effectiveCred = effectiveCredentials[i];
					break;
				}
			}
			bool result = false;
			if (effectiveCred != null) {
				result = effectiveCredentials.Remove(effectiveCred);
			}
			// An emptied list becomes null, also when nothing was removed. Callers must handle
			// null rather than an empty list.
			if (effectiveCredentials.Count == 0) {
				effectiveCredentials = null;
			}
			return result;
		}

		// Add an invalid credential for this account to the invalud credentials list
		public void AddInvalidCredential(Credential cred) {
			if (invalidCredentials == null) {
				invalidCredentials = new List<Credential>();
			}
			// Keyed by Method plus Id. A repeat replaces the stored credential, so the list never
			// holds duplicates.
			for (int i = 0; i < invalidCredentials.Count; i++) {
				if (invalidCredentials[i].Method == cred.Method && invalidCredentials[i].Id == cred.Id) {
					invalidCredentials[i] = cred;
					return;
				}
			}
			invalidCredentials.Add(cred);
		}				

		// Add a credential to the remove queue for this account
		public void AddRemoveqCredential(Credential cred) {
			if (removeqCredentials == null) {
				removeqCredentials = new List<Credential>();
			}
			// Keyed by Method plus Id. A repeat replaces the queued entry instead of adding a
			// second one.
			for (int i = 0; i < removeqCredentials.Count; i++) {
				if (removeqCredentials[i].Method == cred.Method && removeqCredentials[i].Id == cred.Id) {
					removeqCredentials[i] = cred;
					return;
				}
			}
			removeqCredentials.Add(cred);
		}

		// Remove a credential from the remove queue.
		public bool RemoveRemoveqCredential(Credential cred) {
			if (removeqCredentials == null) {
				return false;
			}
			Credential effectiveCred = null;
			for (int i = 0; i < removeqCredentials.Count; i++) {
				if (removeqCredentials[i].Method == cred.Method && removeqCredentials[i].Id == cred.Id) {
					effectiveCred = removeqCredentials[i];
					break;
				}
			}
			bool result = false;
			if (effectiveCred != null) {
				result = removeqCredentials.Remove(effectiveCred);
			}
			// An emptied queue becomes null, so HasCredentialChanges sees it as clear.
			if (removeqCredentials.Count == 0) {
				removeqCredentials = null;
			}
			return result;
		}			

		// Add a credential to the add queue for this account
		public void AddAddqCredential(Credential cred) {
			if (addqCredentials == null) {
				addqCredentials = new List<Credential>();
			}
			// Keyed by Method plus Id. A repeat replaces the queued entry.
			for (int i = 0; i < addqCredentials.Count; i++) {
				if (addqCredentials[i].Method == cred.Method && addqCredentials[i].Id == cred.Id) {
					addqCredentials[i] = cred;
					return;
				}
			}
			addqCredentials.Add(cred);
		}				

		// Remove a credential from the add queue.
		public bool RemoveAddqCredential(Credential cred) {
			if (addqCredentials == null) {
				return false;
			}
			Credential effectiveCred = null;
			for (int i = 0; i < addqCredentials.Count; i++) {
				if (addqCredentials[i].Method == cred.Method && addqCredentials[i].Id == cred.Id) {
					effectiveCred = addqCredentials[i];
					break;
				}
			}
			bool result = false;
			if (effectiveCred != null) {
				result = addqCredentials.Remove(effectiveCred);
			}
			// An emptied queue becomes null, like the remove queue.
			if (addqCredentials.Count == 0) {
				addqCredentials = null;
			}
			return result;
		}					

		// Add an authentication method to a different player 
		public void AddMvqAuthMethod (WebAccount player, AuthMethod method) {		
			if (mvqAuthMethods == null) {
				mvqAuthMethods = new Dictionary<WebAccount, List<AuthMethod>>();
			}
			// The dictionary key is the WebAccount object itself, so the lookup uses that type's
			// equality. Each method is stored at most once per account.
			if (!mvqAuthMethods.ContainsKey(player)) {
				mvqAuthMethods[player] = new List<AuthMethod>();
			}
			if (!mvqAuthMethods[player].Contains(method)) { 
				mvqAuthMethods[player].Add(method);
			}
		}					

		// True if we have any effective credentials
		public bool HasEffectiveCredentials() {
			// A list is never empty while it is non-null after RemoveEffectiveCredential, but it
			// can be empty through direct field writes, so both are checked.
			return effectiveCredentials != null && effectiveCredentials.Count > 0;
		}					

		// Dumps the object into a string for debugging
		public override string ToString() {
			return "[WebPlayer: " + base.ToString() + 
			(FBFriends == null ? string.Empty : " FBFriends=" + Strings.Dump(FBFriends, false)) + 			
			(GCFriends == null ? string.Empty : " GCFriends=" + Strings.Dump(GCFriends, false)) + 
			(GPGFriends == null ? string.Empty : " GPGFriends=" + Strings.Dump(GPGFriends, false)) + 
			(CustomFriends == null ? string.Empty : " CustomFriends=" + Strings.Dump(CustomFriends, false)) +
			(effectiveCredentials == null ? string.Empty : " effectiveCredentials=" + Strings.Dump(effectiveCredentials, false)) +
			(removeqCredentials == null ? string.Empty : " removeqCredentials=" + Strings.Dump(removeqCredentials, false)) +
			(addqCredentials == null ? string.Empty : " addqCredentials=" + Strings.Dump(addqCredentials, false)) +
			(mvqAuthMethods == null ? string.Empty : " mvqAuthmethods=" + Strings.Dump(mvqAuthMethods, false)) +
			"]";
		}
	
		
		
	}		
}
