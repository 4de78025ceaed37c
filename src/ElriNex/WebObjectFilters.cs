/*
 * Describes constraints on stored data keys and packs them into dictionaries for sending. Each
 * DataConstraint pairs a key with a filter, and packing nests the filter as an "op"/"v" pair. For
 * example, key "name" with a LikeFilter on "abc" packs to k "name" and f with op "like" and v
 * "abc".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex {

	public class DataConstraint {
		public string dataKey;
		public DataFilter filter;
		
		public DataConstraint( string dataKey, DataFilter filter ) {
			this.dataKey = dataKey;
			this.filter = filter;
		}
		
		public static List<Dictionary<string,System.Object>> Pack( List<DataConstraint> constraints ) {
			List<Dictionary<string,System.Object>> packed = new List<Dictionary<string,System.Object>>();
			foreach( DataConstraint c in constraints ) {
				Dictionary<string,System.Object> constraint = Pack( c );
				packed.Add( constraint );
			}
			return packed;
		}
		
		public static Dictionary<string,System.Object> Pack( DataConstraint constraint ) {
			return new Dictionary<string,System.Object>{
				{ "k", constraint.dataKey },
				{ "f", DataFilter.Pack( constraint.filter ) }
			};
		}
	}

	public abstract class DataFilter {
		
		protected DataFilter() {}

		public static Dictionary<string,System.Object> Pack( DataFilter filter ) {
			Dictionary<string,System.Object> packed = new Dictionary<string,System.Object>();
			if( filter is EqualsFilter ) {
				packed[ "op" ] = "eq";
				packed[ "v" ] = ( (EqualsFilter) filter ).Value;
			} else if( filter is LikeFilter ) {
				packed[ "op" ] = "like";
				packed[ "v" ] = ( (LikeFilter) filter ).Match;
			} else {
				SLog.e( "WebObjectFilter::Pack - could not pack "+filter+" of type "+filter.GetType().Name+"." );
			}
			return packed;
		}
	}
	
	public class LikeFilter : DataFilter {
		public LikeFilter( string match ) {
			Match = match;
		}
		
		public string Match { get; private set; }
	}
	
	public class EqualsFilter : DataFilter {
		public EqualsFilter( string value ) {
			Value = value;
		}
		
		/// <summary>
		/// Each overload boxes its argument as given, so the packed "v" keeps its numeric or
		/// boolean type, e.g. an int stays an int.
		/// </summary>
		public EqualsFilter( int value ) {
			Value = value;
		}
		
		public EqualsFilter( long value ) {
			Value = value;
		}
		
		public EqualsFilter( float value ) {
			Value = value;
		}
		
		public EqualsFilter( double value ) {
			Value = value;
		}
		
		public EqualsFilter( bool value ) {
			Value = value;
		}
		
		public object Value { get; private set; }
	}
}
