/*
 * Struct counterparts of Vector3, Vector2 and Quaternion that hold each component as a SmallFloat.
 * They convert in both directions through SmallFloat's float casts, so each component's precision
 * is whatever SmallFloat keeps.
 */
using System;
using UnityEngine;

namespace ElriNex
{
[Serializable]
public struct SmallVector3
{
	public SmallFloat x;
	public SmallFloat y;
	public SmallFloat z;

	public SmallVector3( float x, float y, float z )
	{
		this.x = (SmallFloat) x;
		this.y = (SmallFloat) y;
		this.z = (SmallFloat) z;
	}

	/// <summary>
	/// Conversions with Vector3 and Quaternion are explicit and must be written as casts, while
	/// SmallVector2 converts implicitly in both directions.
	/// </summary>
	public static explicit operator Vector3( SmallVector3 sv )
	{
		return new Vector3( (float) sv.x, (float) sv.y, (float) sv.z );
	}

	public static explicit operator SmallVector3( Vector3 v )
	{
		return new SmallVector3( v.x, v.y, v.z );
	}
}

[Serializable]
public struct SmallVector2
{
	public SmallFloat x;
	public SmallFloat y;

	public SmallVector2( float x, float y )
	{
		this.x = (SmallFloat) x;
		this.y = (SmallFloat) y;
	}

	public static implicit operator Vector2( SmallVector2 sv )
	{
		return new Vector2( (float) sv.x, (float) sv.y );
	}

	public static implicit operator SmallVector2( Vector2 v )
	{
		return new SmallVector2( v.x, v.y );
	}
}

[Serializable]
public struct SmallQuaternion
{
	public SmallFloat x;
	public SmallFloat y;
	public SmallFloat z;
	public SmallFloat w;

	public SmallQuaternion( float x, float y, float z, float w )
	{
		this.x = (SmallFloat) x;
		this.y = (SmallFloat) y;
		this.z = (SmallFloat) z;
		this.w = (SmallFloat) w;
	}

	public static explicit operator Quaternion( SmallQuaternion sq )
	{
		return new Quaternion( (float) sq.x, (float) sq.y, (float) sq.z, (float) sq.w );
	}

	public static explicit operator SmallQuaternion( Quaternion q )
	{
		// Sets the fields with an initializer rather than the float constructor; both routes cast
		// each component the same way.
		return new SmallQuaternion{ x = (SmallFloat) q.x, y = (SmallFloat) q.y, z = (SmallFloat) q.z, w = (SmallFloat) q.w };
	}
}
}
