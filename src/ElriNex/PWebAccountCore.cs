using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex
{
	/// <summary>
	/// Holds persistent account data. Can be saved locally, or sent to a server.
	/// WebAccountCore is basically a peer-slot on a seperate sync client/server app.
	/// WebAccountCore is built for higher traffic, auto-synchronizing scenarios. It is not designed
	/// to be a low-traffic, public facing tool used in user-event-driven scenarios.
	/// WebAccountCore works in tangent with its partner: ClientSyncCore.
	/// 
	/// The entire contents of this class are meant to be set (data is overwritten by new/latest data)
	/// Apart from a fixed set of predefined attributes, the remaining data lives in a nested dictionary
	/// that is set/readby by the game itself.
	/// All data is designed to be implicitly saved by the implementing App when the ObjectModel is
	/// serialized.
	/// 
	/// The data in a WebAccount must fall within values decypherable only by a client, 
	/// and any protection used is primarily to maintain referential integrity of data and increase the
	/// barrier of entry for cheating. Combatting cheaters (whom are able to decypher the data) is beyond
	/// the scope of this core - methods outside of encrypting data need to be addressed.
	/// 
	/// WebAccountCore can be stored straight in a PlayerPrefs key, as it is serializable as Json using
	/// DataPacker by the game implementation itself, for example:
	/// 
	/// PlayerPrefs.SetString("DataKeyName", DataPacker.Pack(WebAccountCoreImplementation.pack()));
	/// </summary>
	public class WebAccountCore
	{
		/// <summary>
		/// Static or ObjectModel server side Id that provides reference between instances of the same account
		///  - If null, this account is not in the system
		/// </summary>
		public string PublicId {
			get; set;
		}
		
		/// <summary>
		/// The players public display name
		/// </summary>
		public string PublicName {
			get; set;
		}

		/// <summary>
		/// Id on the ID system that will/or is provided by the Implementing App (modifiable by ID service)
		/// </summary>
		public string email;

		/// <summary>
		/// The ID this account has on Facebook, if it has one linked..
		/// </summary>
		public string fbId;

		/// <summary>
		/// The ID this account has on Google+.
		/// </summary>
		public string gcId;

		/// <summary>
		/// The ID this account has on Google Play Games.
		/// </summary>
		public string gpgId;

		/// <summary>
		/// Data that is unique to this player, but can be seen by other players.
		/// If this is null, there is no player data to synchronize.
		/// </summary>
		public Dictionary<string,object> pubData;

		/// <summary>
		/// Data that is unique to this player and is considered private (on or off the app, so it cant be hacked). 
		/// If this is null, there is no player data to synchronize.
		/// </summary>
		public Dictionary<string,object> privData;

		/// <summary>
		/// Version identifier for the current state of the object.
		/// </summary>
		[SerializeField] private string _currentVersion;

		/// <summary>
		/// A list of (version strings) potentially-synced states held locally since the "lastSyncState".
		/// This is when we managed to save state before getting a response back from the server about whether
		/// the server successfully applied it.
		/// </summary>
		public Queue<string> potentiallySentVersions;

		/// <summary>
		/// A copy of the last player state acknowledged by the server.
		/// This is used to track patch changes rather than data dumps.
		/// </summary>
		public WebAccountCore lastSyncState;
		
		public WebAccountCore () {
		}

		public WebAccountCore (string publicId, string publicName) {
			this.PublicId = publicId;
			this.PublicName = publicName;
		}

		public WebAccountCore (WebAccountCore o) {
           SetState(o);
		}
		
		/// <summary>
		/// Sets the "server saved" version for the state.
		/// If the version is the same as one we already have, the handler will return false.
		/// If the version is one we haven't yet cleared from our list of potentially-sent states,
		/// that state is lost to us forever (if we attempt to sync changes against CurrentVersion as basis,
		/// save will fail).
		/// If the version is one that we had sent, and we maintained potentially different local state since
		/// then, local state is merged into sever state if it merges with the constraints of WebAccountCore
		/// merge, otherwise the merge fails.
		/// </summary>
		public string CurrentVersion {
			get {
				return _currentVersion;
			}
			set {
				_currentVersion = value;
				// Any assignment clears the pending queue, including assigning the same value
				// again, and SetState and Unpack both assign through here, so the queue must be
				// restored after this setter runs.
				potentiallySentVersions = null; // Setting changed version resets potentially-sent versions
			}
		}

		public void AddPotentiallySentVersion(string versionId) {
			if (potentiallySentVersions == null) {
				this.potentiallySentVersions = new Queue<string>();
			}
			this.potentiallySentVersions.Enqueue(versionId);
		}

		public List<string> KnownVersions {
			get {
				List<string> knownVersions = null;
				// Returns null rather than an empty list when there is neither a synced version
				// nor a pending one. The acknowledged version comes first, followed by pending
				// versions in the order they were enqueued.
				if (lastSyncState != null
				    && ! string.IsNullOrEmpty(lastSyncState.CurrentVersion)) {
					if (knownVersions == null) {
						knownVersions = new List<string>();
					}
					knownVersions.Add(lastSyncState.CurrentVersion);
				}
				if (potentiallySentVersions != null) {
					if (knownVersions == null) {
						knownVersions = new List<string>();
					}
					knownVersions.AddRange(potentiallySentVersions);
				}
				return knownVersions;
			}
		}

		/// <summary>
		/// Sets the state of this WebAccountCore as a copy of o.
		/// o is not changed in any way.
		/// </summary>
		/// <param name="o">Source WebAccountCore to copy from</param>
		public virtual void SetState (WebAccountCore o)
		{
			this.CopyIds(o);
			this.PublicName = o.PublicName;
			if (o.pubData != null) {
				// This is a shallow copy: nested lists or dictionaries stored as values are still
				// shared with o.
				this.pubData = new Dictionary<string, object>(o.pubData);
			} else {
				this.pubData = null;
			}
			if (o.privData != null) {
				this.privData = new Dictionary<string, object>(o.privData);
			} else {
				this.privData = null;
			}
			// Assigning CurrentVersion nulls potentiallySentVersions, so the queue copy below has
			// to come after this line. If o has no queue, this object ends with none.
			this.CurrentVersion = o.CurrentVersion;
			if (o.potentiallySentVersions != null) {
				this.potentiallySentVersions = new Queue<string>(o.potentiallySentVersions);
			}
			// When o has no lastSyncState, this object keeps its own lastSyncState instead of
			// clearing it. The copy made here is recursive, so each level of lastSyncState is
			// duplicated.
			if(o.lastSyncState != null) {
				this.lastSyncState = new WebAccountCore(o.lastSyncState);
			}
		}
		
		public string PubDataGetString(string key) {
			return Collections.GetString (pubData, key);
		}
		public string PrivDataGetString(string key) {
			return Collections.GetString (privData, key);
		}
		public double? PubDataGetDouble(string key) {
			return Collections.GetDouble (pubData, key);
		}
		public double? PrivDataGetDouble(string key) {
			return Collections.GetDouble (privData, key);
		}
		public float? PubDataGetFloat(string key) {
			return Collections.GetFloat (pubData, key);
		}
		public float? PrivDataGetFloat(string key) {
			return Collections.GetFloat (privData, key);
		}
		public long? PubDataGetLong(string key) {
			return Collections.GetLong (pubData, key);
		}
		public long? PrivDataGetLong(string key) {
			return Collections.GetLong (privData, key);
		}
		public int? PubDataGetInt(string key) {
			return Collections.GetInt (pubData, key);
		}
		public int? PrivDataGetInt(string key) {
			return Collections.GetInt (privData, key);
		}
		public bool? PubDataGetBool(string key) {
			return Collections.GetBool (pubData, key);
		}
		public bool? PrivDataGetBool(string key) {
			return Collections.GetBool (privData, key);
		}
		public T[] PubDataGetArray<T>(string key) {
			return Collections.GetArray <T>(pubData, key);
		}
		public T[] PrivDataGetArray<T>(string key) {
			return Collections.GetArray <T>(privData, key);
		}
		public List<T> PubDataGetList<T>(string key) {
			return Collections.GetList <T>(pubData, key);
		}
		public List<T> PrivDataGetList<T>(string key) {
			return Collections.GetList <T>(privData, key);
		}
		public Dictionary<string, T> PubDataGetDict<T>(string key) {
			return Collections.GetDictionary <string, T>(pubData, key);
		}
		public Dictionary<string, object> PrivDataGetDict(string key) {
			return Collections.GetDictionary <string, object>(privData, key);
		}
		
		public void PubDataSetString(string key, string value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetString(string key, string value) {
			PrivDataSet (key, value);
		}
		
		public void PubDataSetBool(string key, bool value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetBool(string key, bool value) {
			PrivDataSet (key, value);
		}
		
		public void PubDataSetLong(string key, long value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetLong(string key, long value) {
			PrivDataSet (key, value);
		}

		public void PubDataSetInt(string key, int value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetInt(string key, int value) {
			PrivDataSet (key, value);
		}

		public void PubDataSetDouble(string key, double value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetDouble(string key, double value) {
			PrivDataSet (key, value);
		}

		public void PubDataSetFloat(string key, float value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetFloat(string key, float value) {
			PrivDataSet (key, value);
		}

		public void PubDataSetArray<T>(string key, T[] value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetArray<T>(string key, T[] value) {
			PrivDataSet (key, value);
		}

		public void PubDataSetList<T>(string key, List<T> value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetList<T>(string key, List<T> value) {
			PrivDataSet (key, value);
		}

		public void PubDataSetDict<T>(string key, Dictionary<string, T> value) {
			PubDataSet (key, value);
		}
		public void PrivDataSetDict<T>(string key, Dictionary<string, T> value) {
			PrivDataSet (key, value);
		}
		
		/// <summary>
		/// A null value is treated as a delete, never stored. With no dictionary and a null value,
		/// no dictionary is created, so pubData stays null rather than becoming empty.
		/// </summary>
		public void PubDataSet(string key, object value) {
			if (pubData == null) {
				if (value == null) {
					return;
				}
				pubData = new Dictionary<string, object>();
			}
			if (value == null && pubData.ContainsKey(key)) {
				pubData.Remove (key);
			} else if(value != null) {
				pubData[key] = value;
			}
		}
		
		/// <summary>
		/// Follows the same rules as PubDataSet: null removes the key, and no dictionary is created
		/// just to hold nothing.
		/// </summary>
		public void PrivDataSet(string key, object value) {
			if (privData == null) {
				if (value == null) {
					return;
				}
				privData = new Dictionary<string, object>();
			}
			if (value == null && privData.ContainsKey(key)) {
				privData.Remove (key);
			} else if(value != null) {
				privData[key] = value;
			}
		}

		public void PubDataDel(string key) {
			if (pubData != null) {
				pubData.Remove (key);
			}
		}

		public void PrivDataDel(string key) {
			if (privData != null) {
				privData.Remove (key);
			}
		}

		/// <summary>
		/// Copies the account IDs (aid, email and social network ids) from "o" to "this".
		/// </summary>
		/// <param name="o">Other.</param>
		public void CopyIds(WebAccountCore o) {
			// Null and empty are different values here. Copying from an account whose fbId is null
			// clears a linked ID on this one.
			if (PublicId != o.PublicId) {
				PublicId = o.PublicId;
			}
			if (fbId != o.fbId) {
				fbId = o.fbId;
			}
			if (gcId != o.gcId) {
				gcId = o.gcId;
			}
			if (gpgId != o.gpgId) {
				gpgId = o.gpgId;
			}
			if (email != o.email) {
				email = o.email;
			}
		}

		/// <summary>
		/// Generates a WebAccountCoreChanges instance representing the difference between this
		/// WebAccountCore instance and the one provided.
		/// This may never be called on a WebAccountCoreChanges instance itself, only a plain WebAccountCore.
		/// </summary>
		/// <returns>The changes object, or null if there are no changes</returns>
		/// <param name="o">until</param>
		public WebAccountCoreChanges ChangesTo(WebAccountCore o) {
			// The constructor takes "this" as the older state and o as the newer one. Swapping
			// them reverses additions and removals.
			WebAccountCoreChanges changes = new WebAccountCoreChanges (this, o);
			if (changes.IsEmpty()) {
				return null;
			}
			return changes;
		}

		/// <summary>
		/// Called to determine if the user whie is currently
		/// playing needs to save state locally, vs. progress
		/// at a time when there are no local changes and we
		/// dont need to save state (on launch).
		/// </summary>
		/// <returns>True if the current user's webAccount state
		/// differs from the last state sent to / acknowledged by
		/// or received by the server.</returns>
		public virtual bool HasChangesToServer () {
			// With no acknowledged state there is nothing to diff against, so everything counts as
			// unsynced.
			if (lastSyncState == null) {
				return true;
			}
			WebAccountCoreChanges toServer = lastSyncState.ChangesTo (this);
			if (toServer != null) {
				return true;
			}
			return false;
		}

		public void ApplyServerState (WebAccountCore stateInServer) {
			SetState (stateInServer);
		}

		/// <summary>
		/// Called by the system when this object is in the middle of saving local state
		/// to the server, and it detects that the server state has changed.
		/// The sync client needs to merge any locally acquired state before overwriting the
		/// local account with data from the server.
		/// </summary>
		/// <param name="stateInServer">The updated state in the server</param>
		public virtual bool CombineServerState (WebAccountCore stateInServer) {
			// The base class never merges. Subclasses override this to combine local and server
			// state.
			return false;
		}

		/******** Convenience Methods ***************/
		
		public static Dictionary<string, object> Pack (WebAccountCore ac) {
			// Only identity, name and data are packed. Email, social IDs, version and sync history
			// are left out, so Unpack of this output yields a null CurrentVersion and no linked
			// IDs.
			Dictionary<string, object> dict = new Dictionary<string, object>();
			if (! string.IsNullOrEmpty (ac.PublicId)) {
				dict ["publicId"] = ac.PublicId;
			}
			if (! string.IsNullOrEmpty (ac.PublicName)) {
				dict ["publicName"] = ac.PublicName;
			}
			if (ac.pubData != null) {
				// The dictionaries are stored by reference, not copied, so later edits to the
				// account change the packed result too.
				dict ["pubData"] = ac.pubData;
			}
			if (ac.privData != null) {
				dict ["privData"] = ac.privData;
			}
			return dict;
		}

		public static WebAccountCore Unpack(Dictionary<string, object> dict) {
			string aid = null;
			string currentVersion = null;			
			if (dict.ContainsKey ("publicId")) {
				// These casts throw InvalidCastException if a value is present but is not a
				// string.
				aid = (string)dict ["publicId"];
			}
			if (dict.ContainsKey ("currentVersion")) {
				currentVersion = (string)dict ["currentVersion"];
			}
			// publicName is the only required key. A record packed with an empty or null name is
			// dropped, so it cannot be round-tripped.
			if (! dict.ContainsKey ("publicName")) {
				SLog.e ("WebAccountCore::Unpack - dictionary did not contain publicName");
				return null;
			}
			string publicName = (string)dict ["publicName"];
			WebAccountCore ac = new WebAccountCore (aid, publicName);
			ac.CurrentVersion = currentVersion;
			if (dict.ContainsKey("email")) {
				ac.email = (string)dict["email"];
			}
			if (dict.ContainsKey("fbId")) {
				ac.fbId = (string)dict["fbId"];
			}
			if (dict.ContainsKey("gcId")) {
				ac.gcId = (string)dict["gcId"];
			}
			if (dict.ContainsKey("gpgId")) {
				ac.gpgId = (string)dict["gpgId"];
			}
			if (dict.ContainsKey("pubData")) {
				ac.pubData = (Dictionary<string, object>)dict["pubData"];
			}
			if (dict.ContainsKey("privData")) {
				ac.privData = (Dictionary<string, object>)dict["privData"];
			}
			return ac;
		}

		public override string ToString ()
		{
			return "[WebAccountCore:" +
				"PublicId=" + PublicId +
					(string.IsNullOrEmpty(PublicName) ? string.Empty : " PublicName=" + PublicName) +
					(string.IsNullOrEmpty(CurrentVersion) ? string.Empty : " CurrentVersion=" + CurrentVersion) +
				(potentiallySentVersions == null ? string.Empty : " potentiallySentVersions=" + Strings.Dump(potentiallySentVersions)) +
					(string.IsNullOrEmpty(email) ? string.Empty : " email=" + email) +
					(string.IsNullOrEmpty(fbId) ? string.Empty : " fbId=" + fbId) +
					(string.IsNullOrEmpty(gcId) ? string.Empty : " gcId=" + gcId) +
					(string.IsNullOrEmpty(gpgId) ? string.Empty : " gpgId=" + gpgId) + 
				"]";
		}
	}

	/// <summary>
	/// Account changes are a data transmission object describing the set of changes intended to be synced
	/// with the server.
	/// </summary>
	public class WebAccountCoreChanges : WebAccountCore
	{
		public Dictionary<string, object> pubDataRemovals;
		public Dictionary<string, object> privDataRemovals;
		bool publicIdChanges;
		bool publicNameChanges;
		bool fbIdChanges;
		bool gcIdChanges;
		bool gpgIdChanges;
		bool emailChanges;

		public WebAccountCoreChanges(WebAccountCore a, WebAccountCore b) {
			// PublicId, version and sync history are always taken from b, even when unchanged. The
			// flags below record which fields differ from a.
			this.PublicId = b.PublicId;
			CurrentVersion = b.CurrentVersion;
			potentiallySentVersions = b.potentiallySentVersions;
			lastSyncState = b.lastSyncState;
			// PublicId is copied unconditionally above, so its flag is computed separately. The
			// other fields are only assigned when they differ.
			if (b.PublicId != a.PublicId) {
				publicIdChanges = true;
			}
			if (b.PublicName != a.PublicName) {
				PublicName = b.PublicName;
				publicNameChanges = true;
			}
			if (b.fbId != a.fbId) {
				fbId = b.fbId;
				fbIdChanges = true;
			}
			if (b.gcId != a.gcId) {
				gcId = b.gcId;
				gcIdChanges = true;
			}
			if (b.gpgId != a.gpgId) {
				gpgId = b.gpgId;
				gpgIdChanges = true;
			}
			if (b.email != a.email) {
				email = b.email;
				emailChanges = true;
			}
			// On this object pubData and privData hold additions and changes only, not full data.
			// The out arguments overwrite anything set by the base class.
			CalcDataChanges (a.pubData, b.pubData, out this.pubData, out this.pubDataRemovals);
			CalcDataChanges (a.privData, b.privData, out this.privData, out this.privDataRemovals);
		}

		/// <summary>
		/// Apply changes to a given target state
		/// </summary>
		/// <param name="target">Target.</param>
		public void ApplyChanges(WebAccountCore target) {
			if (publicIdChanges) {
				target.PublicId = PublicId;
			}
			if (publicNameChanges) {
				target.PublicName = PublicName;
			}
			if (fbIdChanges) {
				target.fbId = fbId;
			}
			if (gcIdChanges) {
				target.gcId = gcId;
			}
			if (gpgIdChanges) {
				target.gpgId = gpgId;
			}
			if (emailChanges) {
				target.email = email;
			}
			// Additions go in before removals. A null value left in changes would go through
			// PubDataSet and remove the key rather than store it.
			if (pubData != null) {
				foreach (string key in pubData.Keys) {
					target.PubDataSet (key, pubData[key]);
				}
			}
			if (privData != null) {
				foreach (string key in privData.Keys) {
					target.PrivDataSet (key, privData[key]);
				}
			}
			// A target with no dictionary skips removals, since there is nothing to remove.
			if (pubDataRemovals != null && target.pubData != null) {
				// Remove only (to match data model recommended approaches)
				foreach (string key in pubDataRemovals.Keys) {
					target.PubDataDel (key);
				}
			}
			if (privDataRemovals != null && target.privData != null) {
				// Remove only (to match data model recommended approaches)
				foreach (string key in privDataRemovals.Keys) {
					target.PrivDataDel (key);
				}
			}
		}

		/// <summary>
		/// Determine if there are actual changes to apply in this change set
		/// </summary>
		/// <returns><c>true</c>, if empty, <c>false</c> otherwise.</returns>
		public bool IsEmpty() {
			if (publicIdChanges) {
				return false;
			}
			if (publicNameChanges) {
				return false;
			}
			if (fbIdChanges) {
				return false;
			}
			if (gcIdChanges) {
				return false;
			}
			if (gpgIdChanges) {
				return false;
			}
			if (emailChanges) {
				return false;
			}
			// An allocated but empty dictionary does not count as a change, so both null and Count
			// 0 are treated as empty.
			if (pubData != null && pubData.Count > 0) {
				return false;
			}
			if (pubDataRemovals != null && pubDataRemovals.Count > 0) {
				return false;
			}
			if (privData != null && privData.Count > 0) {
				return false;
			}
			if (privDataRemovals != null && privDataRemovals.Count > 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares data sets via key for additions/changes and keyremovals.
		/// See WebAccountCore for caveats - 
		/// “When possible, avoid array replacements (where all data is changed) and favour appends. 
		/// If the index in an array is important, source off additions by timestamp (similar to a log)”
		/// </summary>
		/// <param name="aData">Original/older data</param>
		/// <param name="bData">New/latest data</param>
		/// <param name="changes">Additions and changes</param>
		/// <param name="removals">Removals by key</param>
		private void CalcDataChanges(Dictionary<string, object> aData, Dictionary<string, object> bData, out Dictionary<string, object> changes, out Dictionary<string, object> removals) {
			changes = null;
			removals = null;

			if (aData == null) {
				// No original data, everything is an add/change
				if (bData != null) {
					changes = new Dictionary<string, object>(bData); // All changes
				}
			} else if (bData == null) {
				// No new data, all original keys are removals
				removals = new Dictionary<string, object>(aData);
			} else {
				foreach (string key in aData.Keys) {
					if (! bData.ContainsKey(key)) {
						if (removals == null) {
							removals = new Dictionary<string, object>();
						}
						removals[key] = aData[key];
					}
				}
				foreach (string key in bData.Keys) {
					if (aData.ContainsKey(key)) { 
						// A key that is present but holds null counts as a removal, so {XP:5} to
						// {XP:null} produces removals {XP:5}.
						if (bData[key] == null) {
							// Blanked item
							if (removals == null) {
								removals = new Dictionary<string, object>();
							}
							removals[key] = aData[key];
						} else if (! Data.ContentEquals(aData[key], bData[key])) { // Must deep-compare (objects may differ)
							// Changed item
							if (changes == null) {
								changes = new Dictionary<string, object>();
							}
							changes[key] = bData[key];
						}
					} else {
						// New item
						if (bData[key] == null) {
							continue;
						}
						if (changes == null) {
							changes = new Dictionary<string, object>();
						}
						changes[key] = bData[key];
					}
				}
			}
		}


		public static Dictionary<string, object> Pack (WebAccountCoreChanges cs) {
			// The base Pack writes pubData and privData, which on a change set mean additions
			// only. Removals are added under their own keys.
			Dictionary<string, object> dict = WebAccountCore.Pack (cs);
			if (cs.pubDataRemovals != null) {
				dict ["pubDataRemovals"] = cs.pubDataRemovals;
			}
			if (cs.privDataRemovals != null) {
				dict ["privDataRemovals"] = cs.privDataRemovals;
			}
			return dict;
		}

		public override string ToString ()
		{
			return "[WebAccountCoreChanges "+
				"PublicId=" + PublicId +
					(string.IsNullOrEmpty(PublicName) ? string.Empty : " PublicName=" + PublicName) +
					(CurrentVersion == null ? string.Empty : " currentVersion=" + CurrentVersion) +
				(potentiallySentVersions == null ? string.Empty : " potentiallySentVersions=" + Strings.Dump(potentiallySentVersions)) +
					(string.IsNullOrEmpty(email) ? string.Empty : " email=" + email) +
					(string.IsNullOrEmpty(fbId) ? string.Empty : " fbId=" + fbId) +
					(string.IsNullOrEmpty(gcId) ? string.Empty : " gcId=" + gcId) +
					(string.IsNullOrEmpty(gpgId) ? string.Empty : " gpgId=" + gpgId) +
					(publicIdChanges ? " publicIdChanges" : string.Empty) +
					(publicNameChanges ? " publicNameChanges" : string.Empty) +
					(fbIdChanges ? " fbIdChanges" : string.Empty) +
					(gcIdChanges ? " gcIdChanges" : string.Empty) +
					(gpgIdChanges ? " gpgIdChanges" : string.Empty) +
					(emailChanges ? " emailChanges" : string.Empty) +
					(pubData == null ? string.Empty : " pubDataAdds={" + Strings.Dump (pubData) + "}") +
					(pubDataRemovals == null ? string.Empty : " pubDataRemovals={" + Strings.Dump (pubDataRemovals) + "}") +
					(privData == null ? string.Empty : " privDataAdds={" + Strings.Dump (privData) + "}") +
					(privDataRemovals == null ? string.Empty : " privDataRemovals={" + Strings.Dump (privDataRemovals) + "}") +
					"]";
		}
	}

}
