/// @file
/// @brief
///		Simple 2D mathematics class.

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ElriNex
{
	/// @brief
	///		Using Unity provided math classes, create math helpers.
	public static class Math2d
	{
		private static Vector2xComparer _v2xComparer;
		/// @brief
		///		Singleton Vector2x comparer instance.
		public static Vector2xComparer Vector2xComparer {
			get {
				// The instance is created lazily on first use; there is no locking.
				if (_v2xComparer == null) {
					_v2xComparer = new Vector2xComparer ();
				}
				return _v2xComparer;
			}
		}
		
		/// @brief
		///		Calculates the signed angle between two vectors.
		/// @details
		///		If angle(v1,v2) is positive, angle(v2,v1) is negative.
		public static float SignedAngle(Vector2 a, Vector2 b)
		{
			// The z component of the cross product gives the turn direction. When it is positive
			// the angle is negated, so a counter-clockwise turn from a to b returns a negative
			// value in degrees.
			float result = Vector3.Cross(a,b).z > 0f ? -Vector2.Angle(a,b) : Vector2.Angle(a,b);
			return result;
		}

		/// <summary>
		/// Checks whether c lies strictly left of the directed line from a to b. Points on the line
		/// return false.
		/// </summary>
		public static bool IsLeft(Vector2 a, Vector2 b, Vector2 c)
		{
			// This is the sign of the 2D cross product of (b-a) and (c-a).
			return (b.x - a.x) * (c.y - a.y) > (b.y - a.y) * (c.x - a.x);
		}

		/// <summary>
		/// This search key is shared and reused between calls to avoid allocation, so GetY and
		/// GetTangentAngle must not run at the same time.
		/// </summary>
		private static Vector2 searchVector2 = new Vector2 ();

		/// @brief
		///		Gets the y-value of the specified path at the given X. If X is between two vertex, will be interpolated.
		/// @details
		///		The specified path must have all vector 2 points sorted by x-ordering. Outside the path's x range, 0 is returned.
		public static float GetY(Vector2[] orderedPath, float x)
		{
			// Only x is set because the comparer ignores y.
			searchVector2.x = x;
			int index = Array.BinarySearch(orderedPath, searchVector2, Vector2xComparer);
			if (index < 0) {
				// The bitwise complement gives the index of the first point with a larger x.
				index = ~index;
				// x lies before the first point or after the last one, so 0 is returned.
				if (index == 0)
					return 0f;
				if (index == orderedPath.Length)
					return 0f;
				
				Vector2 b = orderedPath [index];
				Vector2 a = orderedPath [index - 1];
				// Linear interpolation between the two points around x. For example, a=(0,0),
				// b=(10,5) and x=4 gives 2.
				return Mathf.Lerp (a.y, b.y, (x - a.x) / (b.x - a.x));
			} else {
				// An exact x match returns that point's y without interpolation.
				return orderedPath [index].y;
			}
		}

		/// @brief
		///		Gets the tangent angle of the pathway at the specified X.
		/// @return
		///		In radians, as given by Atan2.
		public static float GetTangentAngle(Vector2[] orderedPath, float x)
		{
			searchVector2.x = x;
			int index = Array.BinarySearch(orderedPath, searchVector2, Vector2xComparer);
			Vector2 a,b;
			if (index < 0) {
				// We did not find the value. Use the segment around the insertion point.
				index = ~index;
				if (index == 0)
					return 0f;
				if (index == orderedPath.Length)
					return 0f;
				
				// b is the point before x and a the one after, so diff points toward increasing x.
				b = orderedPath [index-1];
				a = orderedPath [index];
			} else if (index < orderedPath.Length - 1) {
				b = orderedPath [index];
				a = orderedPath [index+1];
			} else {
				b = orderedPath [index-1];
				a = orderedPath [index];
			}
			Vector2 diff = a-b;
			// Atan2 returns a value in -π to π. Because points are sorted by x, diff.x is never
			// negative.
			return Mathf.Atan2(diff.y,diff.x);
		}
	}

	/// @brief
	///		Utility class for sorting in the cartesian plane aligned with x-axis mathematical perspective.
	public class Vector2xComparer : IComparer<Vector2>
	{
		/// @brief
		///		Default constructor
		public Vector2xComparer() : base() {
		}
		/// @brief
		///		Comparison method.
		/// @details
		///		Compare x values of their respective vectors.
		public int Compare( Vector2 a, Vector2 b )
		{			
			// Only x is compared, so points with equal x count as equal whatever their y.
			return a.x.CompareTo(b.x);
		}
	}
}
