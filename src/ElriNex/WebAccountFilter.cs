/*
 * Describes one player query for the sync server: lists of account and social ids, a result limit
 * and constraints on public data. PackPlayerFilter turns a filter into a dictionary that keeps
 * only non-empty id lists, a non-zero limit and any constraints, and PackPlayerFilters does this
 * for each filter in a list, in order.
 */
using System.Collections.Generic;

namespace ElriNex
{
	public class WebAccountFilter
	{
		/// <summary>
		/// Gets or sets the limit of entries to return per query
		/// </summary>
		/// <value>The limit.</value>
		public int limit = 100;

		public List<string> aids; // instance ids for array search

		public List<string> fbIds; // instance ids for array search

		public List<string> gcIds; // instance ids for array search

		public List<string> gpgIds; // instance ids for array search

		public List<DataConstraint> pubDataConstraints; //dot separated trace paths relative to player - eg: "pubData.XP", val:LT(100)

		public WebAccountFilter ()
		{
		}
	
		public static List<Dictionary<string, object>> PackPlayerFilters(List<WebAccountFilter> filters) {
			// A null or empty list packs to null rather than an empty list, so callers must handle
			// null.
			if (filters == null || filters.Count == 0) {
				return null;
			}
			List<Dictionary<string, object>> packedFilters = new List<Dictionary<string, object>>();
			foreach (WebAccountFilter filter in filters) {
				Dictionary<string, object> packedFilter = PackPlayerFilter(filter);
				packedFilters.Add(packedFilter);
			}
			return packedFilters;
		}
	
		public static Dictionary<string, object> PackPlayerFilter(WebAccountFilter filter) {
			Dictionary<string, object> packedFilter = new Dictionary<string, object>();
			if (filter.aids != null && filter.aids.Count > 0) {
				packedFilter["aids"] = filter.aids;
			}
			if (filter.fbIds != null && filter.fbIds.Count > 0) {
				packedFilter["fbIds"] = filter.fbIds;
			}
			if (filter.gcIds != null && filter.gcIds.Count > 0) {
				packedFilter["gcIds"] = filter.gcIds;
			}
			if (filter.gpgIds != null && filter.gpgIds.Count > 0) {
				packedFilter["gpgIds"] = filter.gpgIds;
			}
			// A limit of 0 is left out of the packed form. Since the field starts at 100, a new
			// filter packs limit=100 unless it is changed.
			if (filter.limit != 0) {
				packedFilter["limit"] = filter.limit;
			}
			if (filter.pubDataConstraints != null && filter.pubDataConstraints.Count > 0) {
				// Constraints are packed through DataConstraint.Pack, so the filter itself holds
				// no packing rules for them.
				packedFilter["pubDataConstraints"] = DataConstraint.Pack(filter.pubDataConstraints);
			}
			return packedFilter;
		}

		public void AddPubDataConstraint(DataConstraint constraint) {
			// The list is made on the first add, so pubDataConstraints stays null until then.
			if (pubDataConstraints == null) {
				pubDataConstraints = new List<DataConstraint>();
			}
			pubDataConstraints.Add(constraint);
		}

		public override string ToString ()
		{
			// Shows the id lists and limit only; public-data constraints do not appear here.
			return "[WebPlayerFilter" +
				(aids == null ? string.Empty : " aids="+Strings.Join (",", aids)) +
				(fbIds == null ? string.Empty : " fbIds="+Strings.Join (",", fbIds)) +
				(gcIds == null ? string.Empty : " gcIds="+Strings.Join (",", gcIds)) +
				(gpgIds == null ? string.Empty : " gpgIds="+Strings.Join (",", gpgIds)) +
				(limit == 0 ? string.Empty : " limit=" + limit) +
				"]";
		}
	}	
}
