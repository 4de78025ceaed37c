using UnityEngine;
using System;
using System.Collections.Generic;

namespace ElriNex {
	public class WebObject {
		// Public Data
		public Dictionary<string,object> pubData;
		// Private Data
		public Dictionary<string,object> privData;
		// Access Control Lists
		public List<string> manageACL;
		public List<string> writeACL;
		public List<string> readACL;
		// Local state of the object, determined during our latest interaction with the server (i.e.
		// this was the object's state at that time).
		public WebObject lastSyncState;
		
		// Public Properties
		public string PublicId { get; set; }
		public string ObjectType { get; set; }
		public DateTime? ValidTo { get; set; }
		// Time this object was last modified on the server.
		public DateTime? ServerUpdateTime { get; set; }
		
		// Default constructor.
		public WebObject() {
		}

		// Constructor
		public WebObject(string publicId, string objectType, DateTime? validTo = null) {
			PublicId = publicId;
			ObjectType = objectType;
			ValidTo = validTo;
		}

		// Copy constructor
		public WebObject(WebObject o) {
			// The copy constructor leaves nothing of its own set, so every field must be copied in
			// SetState or it stays null.
			SetState(o);
		}

		// Updates state based on the provided object.
		public void SetState(WebObject o) {
			PublicId = o.PublicId;
			ObjectType = o.ObjectType;
			ValidTo = o.ValidTo;
			// Shallow copy: the dictionary is new but nested values (lists, dictionaries) are
			// shared with the source object.
			pubData = o.pubData == null ? null : (Dictionary<string,object>)new Dictionary<string,object>(o.pubData);
			privData = o.privData == null ? null : (Dictionary<string,object>)new Dictionary<string,object>(o.privData);
			ServerUpdateTime = o.ServerUpdateTime;
			// lastSyncState is a reference
			lastSyncState = o.lastSyncState == null ? null : new WebObject(o.lastSyncState);
			readACL = o.readACL == null ? null : new List<string>(o.readACL);
			writeACL = o.writeACL == null ? null : new List<string>(o.writeACL);
			manageACL = o.manageACL == null ? null : new List<string>(o.manageACL);
		}

		public bool IsValid() {
			if(ValidTo == null) {
				return true;
			}
			// Compares local time with ValidTo, which Unpack derived from local time, so server
			// clock skew does not enter here.
			return (DateTime.Now <= ValidTo);
		}

		public WebObjectChanges ChangesTo(WebObject o) {
			WebObjectChanges changes = new WebObjectChanges(this, o);
			// Returns null instead of an empty change set, so callers test "no changes" with a
			// null check.
			return changes.IsEmpty() ? null : changes;
		}
		
		public WebObjectChanges LocalChanges() {
			if(lastSyncState == null) {
				SLog.e("WebObject::LocalChanges - lastSyncState is null, can't determine local changes.");
				return null;
			}
			// Changes are computed from the synced state to the current one, so positive entries
			// are local edits and removals are local deletions.
			return lastSyncState.ChangesTo(this);
		}

		// This function assumes that the local state did not get updated since the last sync.
		public bool HasLocalChanges() {
			if(lastSyncState == null) {
				SLog.e("WebObject::HasLocalChanges - lastSyncState is null, can't determine if we have local changes or not. Returning true.");
				// Without a baseline the object is assumed changed, so a caller never overwrites
				// it unseen.
				return true;
			}
			return !(lastSyncState.ChangesTo(this) == null);
		}

		// Overwrite local object with server state.
		// This function is intended to be called in cases such as:
		// 1) there has been no local changes since the last sync, so we can safely apply the state incoming
		// from the server,
		// 2) we are doing force overwrites (i.e. server always wins) and hence want to unconditionally apply
		// the server state.
		public void ApplyServerState(WebObject stateInServer) {
			// Replaces every field, including lastSyncState, with copies from the server object;
			// any local edits are lost.
			SetState(stateInServer);
		}

		// Called when there have been changes on the server since the last sync AND there are local changes. The 
		// local object should try to combine the server changes with local changes and return true if this can
		// be accomplished. In this case, the final version of this object (with the local and server state
		// accounted for) will be pushed to the server.
		//
		// Ideally, this method is implemented as smartly as possible and changes that do not overlap with
		// local changes are accepted. For those that overlap, various strategies (such as always prefering
		// local changes or those with the most recent time stamp for instance) can be applied. However,
		// if the server changes cannot be accepted locally (i.e. fundamental changes like publicId/objectType),
		// then one can return false to have the object handle the rejected server state.
		//
		// IMPORTANT: This method can look at WebObject::lastSyncState.[Pubic|Priv]Data.[Get|Set] and WebObject::ChangesTo
		// and while it would be prefered that the general condition of no local changes has been tested with WebObject::HasLocalChanges,
		// there is nothing prohibiting an implementation to check side-specific changes.
		//
		// IMPORTANT: If a derived class has custom properties that are part of the public/private data, this code 
		// can simply use the object's public/private data as before. For instance, if you derive a class where you
		// use pubData.myProperty to store an object's position, you don't have to explicitly handle pubData updates.
		// However, if another sync're derived class also has pubData.myProperty but with different semantics, you
		// need to take care to differentiate writes by calling WebObject::lastSyncState.PubDataGet/Set (where lastSyncState
		// is updated by WebObjectRequest::SetLastSyncState upon each successful sync/create).
		public virtual bool CombineServerState(WebObject stateInServer) {
			// derived class can call this to resolve conflicts and return true if overlapping local changes were resolved.
			return false;
		}

		public object PubDataGet(string key) {
			// All typed getters below pass true as the third Collections argument; a null pubData
			// or privData is handed straight to Collections.
			return Collections.GetObject(pubData, key);
		}
		
		public object PrivDataGet(string key) {
			return Collections.GetObject(privData, key);
		}
		
		public string PubDataGetString(string key) {
			return Collections.GetString(pubData, key, true);
		}
		
		public string PrivDataGetString(string key) {
			return Collections.GetString(privData, key, true);
		}

		public int? PubDataGetInt(string key) {
			return Collections.GetInt(pubData, key, true);
		}
		
		public int? PrivDataGetInt(string key) {
			return Collections.GetInt(privData, key, true);
		}

		public bool? PubDataGetBool(string key) {
			return Collections.GetBool(pubData, key, true);
		}
		
		public bool? PrivDataGetBool(string key) {
			return Collections.GetBool(privData, key, true);
		}

		public T[] PubDataGetArray<T>(string key) {
			return Collections.GetArray<T>(pubData, key, true);
		}
		
		public T[] PrivDataGetArray<T>(string key) {
			return Collections.GetArray<T>(privData, key, true);
		}
		
		public double? PubDataGetDouble(string key) {
			return Collections.GetDouble(pubData, key, true);
		}
		
		public double? PrivDataGetDouble(string key) {
			return Collections.GetDouble(privData, key, true);
		}

		public float? PubDataGetFloat(string key) {
			return Collections.GetFloat(pubData, key, true);
		}
		
		public float? PrivDataGetFloat(string key) {
			return Collections.GetFloat(privData, key, true);
		}

		public long? PubDataGetLong(string key) {
			return Collections.GetLong(pubData, key, true);
		}
		
		public long? PrivDataGetLong(string key) {
			return Collections.GetLong(privData, key, true);
		}

		public List<T> PubDataGetList<T>(string key) {
			return Collections.GetList<T>(pubData, key, true);
		}

		public List<T> PrivDataGetList<T>(string key) {
			return Collections.GetList<T>(privData, key, true);
		}
		
		public Dictionary<string,T> PubDataGetDict<T>(string key) {
			return Collections.GetDictionary<string,T>(pubData, key, true);
		}

		public Dictionary<string, object> PrivDataGetDict(string key) {
			return Collections.GetDictionary<string,object>(privData, key, true);
		}

		public void PubDataSetString(string key, string value) {
			PubDataSet(key, value);
		}
		
		public void PrivDataSetString(string key, string value) {
			PrivDataSet(key, value);
		}

		public void PubDataSetBool(string key, bool value) {
			PubDataSet(key, value);
		}
		
		public void PrivDataSetBool(string key, bool value) {
			PrivDataSet(key, value);
		}

		public void PubDataSetLong(string key, long value) {
			PubDataSet(key, value);
		}
		
		public void PrivDataSetLong(string key, long value) {
			PrivDataSet(key, value);
		}

		public void PubDataSetInt(string key, int value) {
			PubDataSet(key, value);
		}
		
		public void PrivDataSetInt(string key, int value) {
			PrivDataSet(key, value);
		}

		public void PubDataSetDouble(string key, double value) {
			PubDataSet(key, value);
		}
		
		public void PrivDataSetDouble(string key, double value) {
			PrivDataSet(key, value);
		}

		public void PubDataSetFloat(string key, float value) {
			PubDataSet(key, value);
		}
		
		public void PrivDataSetFloat(string key, float value) {
			PrivDataSet(key, value);
		}

		public void PubDataSetArray<T>(string key, T[] value) {
			PubDataSet(key, value);
		}

		public void PrivDataSetArray<T>(string key, T[] value) {
			PrivDataSet(key, value);
		}
		
		public void PubDataSetList<T>(string key, List<T> value) {
			PubDataSet(key, value);
		}

		public void PrivDataSetList<T>(string key, List<T> value) {
			PrivDataSet(key, value);
		}
		
		public void PubDataSetDict<T>(string key, Dictionary<string,T> value) {
			PubDataSet(key, value);
		}

		public void PrivDataSetDict<T>(string key, Dictionary<string,T> value) {
			PrivDataSet(key, value);
		}

		public void PubDataSet(string key, object value) {
			if(pubData == null) {
				// Setting null on a missing dictionary is a no-op, so a removal never creates an
				// empty dictionary.
				if(value == null) {
					return;
				}
				pubData = new Dictionary<string, object>();
			}

			// A null value means "delete key"; null is never stored, which keeps ChangesTo from
			// seeing a null entry as a change.
			if(value == null && pubData.ContainsKey(key)) {
				pubData.Remove(key);
				return;
			}
			if(value != null) {
				pubData[key] = value;
			}
		}

		public void PrivDataSet(string key, object value) {
			if(privData == null) {
				if(value == null) {
					return;
				}
				privData = new Dictionary<string, object>();
			}

			if(value == null && privData.ContainsKey(key)) {
				privData.Remove(key);
				return;
			}
			if(value != null) {
				privData[key] = value;
			}
		}

		public void PubDataDel(string key) {
			if(pubData != null) {
				pubData.Remove(key);
			}
		}
		
		public void PrivDataDel(string key) {
			if(privData != null) {
				privData.Remove(key);
			}
		}

		// Returns whether the player was added. Return value of false indicates list unchanged.
		public bool ReadACLAdd(string playerId) {
			return ACLAdd(ref readACL, playerId);
		}

		// Returns whether the player was removed. Return value of false indicates list unchanged.
		public bool ReadACLRemove(string playerId) {
			return ACLRemove(readACL, playerId);
		}

		// Returns whether the player was added. Return value of false indicates list unchanged.
		public bool WriteACLAdd(string playerId) {
			return ACLAdd(ref writeACL, playerId);
		}

		// Returns whether the player was removed. Return value of false indicates list unchanged.
		public bool WriteACLRemove(string playerId) {
			return ACLRemove(writeACL, playerId);
		}

		// Returns whether the player was added. Return value of false indicates list unchanged.
		public bool ManageACLAdd(string playerId) {
			return ACLAdd(ref manageACL, playerId);
		}

		// Returns whether the player was removed. Return value of false indicates list unchanged.
		public bool ManageACLRemove(string playerId) {
			return ACLRemove(manageACL, playerId);
		}

		// Returns whether the player was added. Return value of false indicates list unchanged.
		bool ACLAdd(ref List<string> acl, string playerId) {
			// ref lets a null ACL field be replaced by a new list in the caller's field.
			if(acl == null) {
				acl = new List<string>();
			}
			// Keeps each ACL free of duplicates; adding an existing player returns false and
			// leaves the list unchanged.
			if(acl.Contains(playerId)) {
				return false;
			}
			acl.Add(playerId);
			return true;
		}

		// Returns whether the player was removed. Return value of false indicates list unchanged.
		bool ACLRemove(List<string> acl, string playerId) {
			if(acl == null) {
				return false;
			}
			return acl.Remove(playerId);
		}

		/// <summary>
		/// The dictionaries and ACL lists are put in by reference, not copied, so later edits to
		/// obj show in the packed data until it is serialized.
		/// </summary>
		public static Dictionary<string,object> Pack(WebObject obj) {
			Dictionary<string,object> objData = new Dictionary<string,object>();
			if(!String.IsNullOrEmpty(obj.PublicId)) {
				objData["publicId"] = obj.PublicId;
			}
			if(!String.IsNullOrEmpty(obj.ObjectType)) {
				objData["objectType"] = obj.ObjectType;
			}
			if(obj.ValidTo != null) {
				// Sent as whole seconds left from now. For example, ValidTo 90.7 s ahead gives 90,
				// and a past ValidTo gives a negative number.
				objData["valid"] = (int)(obj.ValidTo - DateTime.Now).Value.TotalSeconds;
			}
			if(obj.pubData != null) {
				objData["pubData"] = obj.pubData;
			}
			if(obj.privData != null) {
				objData["privData"] = obj.privData;
			}
			if(obj.readACL != null) {
				objData["readACL"] = obj.readACL;
			}
			if(obj.writeACL != null) {
				objData["writeACL"] = obj.writeACL;
			}
			if(obj.manageACL != null) {
				objData["manageACL"] = obj.manageACL;
			}
			return objData;
		}
		
		public static WebObject Unpack(Dictionary<string,object> od) {
			// Check data in object dictionary for validity
			if(!od.ContainsKey("publicId")) {
				SLog.e("WebObject::Unpack - dictionary does not contain publicId");
				return null;
			}
			string publicId = (string)od["publicId"];
			
			if(!od.ContainsKey("objectType")) {
				SLog.e("WebObject::Unpack - object dictionary does not contain objectType");
				return null;
			}
			string objectType = (string)od["objectType"];
			
			// Optional fields.
			DateTime? valid = null;
			// Validity info is server side, thus returned relative to server time. We take current time
			// as a good estimate for latency.
			if(od.ContainsKey("valid")) {
				try {
					// The double cast works only if the value is boxed as a long; an int or double
					// box throws here and leaves valid as null.
					int validFor =  (int)((long)od["valid"]);
					valid = DateTime.Now.AddSeconds(validFor);
				}
				catch(Exception e) {
					SLog.e("WebObject::Unpack - Exception " + e.Message + " while unpacking web object. Server returned invalid value '" +
					       od["valid"] + "' (" + od["valid"].GetType().Name + ") for validity time (long expected).");
				}
			}
			WebObject obj = new WebObject(publicId, objectType, valid);
			if(od.ContainsKey("updateTime")) {
				// A present but unparsable updateTime rejects the whole object, while a bad
				// "valid" only logs an error.
				obj.ServerUpdateTime = Times.ParseUTCDateTime((string)od["updateTime"]);
				if(obj.ServerUpdateTime == null) {
					SLog.e("WebObject::Unpack - server returned invalid update time string '" + od["updateTime"] + "'");
					return null;
				}
			}
			if(od.ContainsKey("pubData")) {
				// The server dictionaries are used as they are, so the object shares them with the
				// parsed response.
				obj.pubData = (Dictionary<string,object>)od["pubData"];
			}
			if(od.ContainsKey("privData")) {
				obj.privData = (Dictionary<string,object>)od["privData"];
			}
			// ACLs
			if(od.ContainsKey("readACL")) {
				obj.readACL = Collections.ConvertList<string>((List<object>)od["readACL"]);
			}
			if(od.ContainsKey("writeACL")) {
				obj.writeACL = Collections.ConvertList<string>((List<object>)od["writeACL"]);
			}
			if(od.ContainsKey("manageACL")) {
				obj.manageACL = Collections.ConvertList<string>((List<object>)od["manageACL"]);
			}
			return obj;
		}

		public override string ToString() {
			return "[WebObject:PublicId=" + PublicId + 
					(ServerUpdateTime == null ? String.Empty : " ServerUpdateTime=" + ServerUpdateTime) +
					(readACL == null ? String.Empty : " readACL=" + Strings.Join(",",readACL)) +
					(writeACL == null ? String.Empty : " writeACL=" + Strings.Join(",",writeACL)) +
					(manageACL == null ? String.Empty : " manageACL=" + Strings.Join(",",manageACL)) + "]";
		}
	}

	public class WebObjectChanges : WebObject {
		// deltas
		public Dictionary<string,object> pubDataRemovals;
		public Dictionary<string,object> privDataRemovals;
		public List<string> readACLRemovals;
		public List<string> writeACLRemovals;
		public List<string> manageACLRemovals;

		// base data flags
		public bool publicIdChanges = false;
		public bool objectTypeChanges = false;
		public bool validToChanges = false;

		// Calculate changes from obj A to become obj B. Changes are expressed as positive changes (added
		// or modified items) vs. removals.
		public WebObjectChanges(WebObject a, WebObject b) {
			// Base data
			PublicId = b.PublicId;
			// Keeps b's sync baseline and update time so the change set can stand in for b in sync
			// handling.
			lastSyncState = b.lastSyncState;
			ServerUpdateTime = b.ServerUpdateTime;
			// Only the flag records a PublicId change; PublicId is copied from b in any case.
			if(b.PublicId != a.PublicId) {
				publicIdChanges = true;
			}
			
			if(b.ObjectType != a.ObjectType) {
				objectTypeChanges = true;
				ObjectType = b.ObjectType;
			}

			if(b.ValidTo != a.ValidTo) {
				validToChanges = true;
				ValidTo = b.ValidTo;
			}

			// The out parameters write straight into the inherited pubData/privData/ACL fields, so
			// those fields hold deltas rather than full state.
			CalcDataChanges(a.pubData, b.pubData, out pubData, out pubDataRemovals);
			CalcDataChanges(a.privData, b.privData, out privData, out privDataRemovals);
			CalcACLChanges(a.readACL, b.readACL, out readACL, out readACLRemovals);
			CalcACLChanges(a.writeACL, b.writeACL, out writeACL, out writeACLRemovals);
			CalcACLChanges(a.manageACL, b.manageACL, out manageACL, out manageACLRemovals);
		}

		// Apply changes to WebObject, i.e. transform object A into object B. Target should be an object as provided
		// to the WebObjectChanges constructor.
		public void ApplyChanges(WebObject target) {
			if(publicIdChanges) {
				target.PublicId = PublicId;
			} 

			if(objectTypeChanges) {
				target.ObjectType = ObjectType;
			}
			
			if(validToChanges) {
				target.ValidTo = ValidTo;
			}
			
			// Apply positive changes. Note that changes in our local copy are kept (since we are merging).
			// Data
			if(pubData != null) {
				// Positive changes are written before removals. A key that appears in both comes
				// out removed.
				foreach(string key in pubData.Keys) {
					target.PubDataSet(key, pubData[key]);
				}
			}
			if(privData != null) {
				foreach(string key in privData.Keys) {
					target.PrivDataSet(key, privData[key]);
				}
			}
			// Removals
			if(pubDataRemovals != null && target.pubData != null) {
				foreach(string key in pubDataRemovals.Keys) {
					target.PubDataDel(key);
				}
			}
			if(privDataRemovals != null && target.privData != null) {
				foreach(string key in privDataRemovals.Keys) {
					target.PrivDataDel(key);
				}
			}
			// Additions
			if(readACL != null) {
				foreach(string playerId in readACL) {
					target.ReadACLAdd(playerId);
				}
			}
			if(writeACL != null) {
				foreach(string playerId in writeACL) {
					target.WriteACLAdd(playerId);
				}
			}
			if(manageACL != null) {
				foreach(string playerId in manageACL) {
					target.ManageACLAdd(playerId);
				}
			}
			// Removals
			if(readACLRemovals != null && target.readACL != null) {
				foreach(string playerId in readACLRemovals) {
					target.ReadACLRemove(playerId);
				}
			}
			if(writeACLRemovals != null && target.writeACL != null) {
				foreach(string playerId in writeACLRemovals) {
					target.WriteACLRemove(playerId);
				}
			}
			if(manageACLRemovals != null && target.manageACL != null) {
				foreach(string playerId in manageACLRemovals) {
					target.ManageACLRemove(playerId);
				}
			}
		}

		public bool IsEmpty() {
			return ( 
				!publicIdChanges && !objectTypeChanges && !validToChanges &&
				pubData == null && pubDataRemovals == null &&
				privData == null && privDataRemovals == null &&
				readACL == null && readACLRemovals == null &&
				writeACL == null && writeACLRemovals == null &&
				manageACL == null && manageACLRemovals == null
				);
		}

		// Calculate positive changes (changes) and negative changes (removals) from
		// data set aData to data set bData.
		void CalcDataChanges(Dictionary<string,object> aData, Dictionary<string,object> bData, out Dictionary<string,object> changes, out Dictionary<string,object> removals) {
			changes = null;
			removals = null;

			// Null and empty are different states: a null A with an empty B still yields an empty,
			// non-null changes dictionary, so IsEmpty is false.
			if(aData == null) {
				if(bData != null) {
					changes = new Dictionary<string, object>(bData);
				}
				return;
			}
			if(bData == null) {
				// B dropping the whole dictionary counts every A key as removed.
				removals = new Dictionary<string, object>(aData);
				return;
			}

			// Find removed items in data set b (set difference A\B)
			foreach(string key in aData.Keys) {
				if(!bData.ContainsKey(key)) {
					removals = (removals == null) ? (new Dictionary<string,object>()) : removals;
					removals[key] = aData[key];
				}
			}

			// Find new and changed items (set difference B\A)
			foreach(string key in bData.Keys) {
				if(aData.ContainsKey(key)) {
					// Item also present in A, empty values indicate removal
					if(bData[key] == null) {
						removals = (removals == null) ? (new Dictionary<string,object>()) : removals;
						removals[key] = aData[key];
						continue;
					}
					// Item also present in A, type or value change -> record change
					if(!Data.ContentEquals(aData[key], bData[key])) {
						changes = (changes == null) ? (new Dictionary<string,object>()) : changes;
						changes[key] = bData[key];
					}
					continue;
				}

				// Item not present in A, record only if not empty.
				if(bData[key] == null) {
					continue;
				}
				changes = (changes == null) ? (new Dictionary<string,object>()) : changes;
				changes[key] = bData[key];
			}
		}

		// Calculate positive changes (additions) and negative changes (removals) from ACL set aList to ACL set bList.
		void CalcACLChanges(List<string> aList, List<string> bList, out List<string> additions, out List<string> removals) {
			additions = null;
			removals = null;

			if(aList == null) {
				if(bList != null) {
					additions = new List<string>(bList);
				}
				return;
			}

			if(bList == null) {
				removals = new List<string>(aList);
				return;
			}

			// Determine new and removed entries.

			// Removals, set difference A\B
			foreach(string entry in aList) {
				// List.Contains makes this O(n*m). Duplicates in A are each reported as a removal.
				if(!bList.Contains(entry)) {
					removals = (removals == null) ? (new List<string>()) : removals;
					removals.Add(entry);
				}
			}

			// Additions, set difference B\A
			foreach(string entry in bList) {
				if(aList.Contains(entry)) {
					continue;
				}
				additions = (additions == null) ? (new List<string>()) : additions;
				additions.Add(entry);
			}
		}
	}

	public class WebObjectFilter {
		public List<string> objectTypes;
		public List<string> objectIds;
		public List<string> excludedObjectIds;
		public List<DataConstraint> pubDataConstraints;
		public int limit = 100;

		public WebObjectFilter() {
		}

		public void AddPubDataConstraint(DataConstraint constraint) {
			pubDataConstraints = (pubDataConstraints == null) ? (new List<DataConstraint>()) : pubDataConstraints;
			pubDataConstraints.Add(constraint);
		}
		
		// Create a json-ready list of filter objects from WebObjectsFilter list
		public static List<Dictionary<string,object>> Pack(List<WebObjectFilter> filters) {
			// An empty filter list gives null, not an empty list, so the caller can leave the
			// field out.
			if(filters == null || filters.Count == 0) {
				return null;
			}
			List<Dictionary<string,object>> webFilters = new List<Dictionary<string,object>>();
			foreach(WebObjectFilter f in filters) {
				// Filter object
				Dictionary<string, object> webFilter = new Dictionary<string, object>();
				
				// Object Types
				if(f.objectTypes != null && f.objectTypes.Count > 0) {
					webFilter["objectTypes"] = f.objectTypes;
				}
				
				// Included object ids
				if(f.objectIds != null && f.objectIds.Count > 0) {
					webFilter["objectIds"] = f.objectIds;
				}
				
				// Excluded object ids
				if(f.excludedObjectIds != null && f.excludedObjectIds.Count > 0) {
					webFilter["excludedObjectIds"] = f.excludedObjectIds;
				}
				
				// Result limit
				if(f.limit != 0) {
					webFilter["limit"] = f.limit;
				}
				
				// PubData Constraints
				if(f.pubDataConstraints != null && f.pubDataConstraints.Count > 0) {
					webFilter["pubDataConstraints"] = DataConstraint.Pack(f.pubDataConstraints);
				}
				
				webFilters.Add(webFilter);
			}
			return webFilters;
		}

		public override string ToString() {
			return "[WebObjectFilter" + 
					(objectTypes == null ? String.Empty : "objectTypes=" + Strings.Join(",", objectTypes)) +
					(objectIds == null ? String.Empty : "objectIds=" + Strings.Join(",", objectIds)) +
					(excludedObjectIds == null ? String.Empty : "excludedObjectIds=" + Strings.Join(",", excludedObjectIds)) +
					"]";
		}
	}
}
