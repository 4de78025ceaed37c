/// @file
/// @brief
///		Utilities for game data relating to ScoreLeader library.

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex
{
	/// @brief
	///		Utilities for general data objects.
	public static class Data
	{
		/// @brief
		///		Gets whether the contents of the objects are the same.
		/// @details
		///		Goes through a number of steps to test if the objects are of the same type and has the same contents.
		///		- null == null is true.
		///		- object == object is true, if objects are the same reference.
		///		- IList objects of same contents is true.
		///		- IDictionary objects of same contents is true.
		///		- a.Equals(b) is true if the above steps were false and objects are of the same type, and equality bases itself on it.
		///		- (a.GetType()).Convert(b).Equals(a) is true if above are false and the objects b can be converted into the type of a, and the converted object equals a.
		public static bool ContentEquals(object a, object b)
		{
			// Handles the case where both are null, or both point to one instance, before any type
			// checks.
			if( ReferenceEquals(a,b)) {
				return true;
			}
			// After the reference check, exactly one null means the two cannot be equal.
			if (a == null || b == null){
				return false;
			}
			// Lists and dictionaries are compared by content instead of Equals, which for these
			// types only compares references.
			if (a is IList && b is IList) {
				bool listsEqual = Collections.SameContents((IList)a,(IList)b,true,true);
				return listsEqual;
			}
			if(a is IDictionary && b is IDictionary) {
				bool dictsEqual = Collections.SameContents((IDictionary)a,(IDictionary)b,true,true);
				return dictsEqual;
			}

			// Values of the same runtime type use that type's own Equals and are never converted.
			Type aType = a.GetType();
			Type bType = b.GetType();
			if (aType == bType){
				return a.Equals (b);
			}
			// Both directions are tried, so an int 3 and a double 3.0 compare equal whichever one
			// is passed first. When a conversion throws, the result is false.
			try {
				object b2 = Convert.ChangeType(b, a.GetType());
				bool eq = a.Equals(b2);
				if( !eq) {
					object a2 = Convert.ChangeType(a, b.GetType());
					eq = b.Equals(a2);
				}
				return eq;
			} catch (Exception) {
				// The conversion was not possible. They cannot be the same.
			}
			return false;
		}
	}
}
