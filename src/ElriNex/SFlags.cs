using System;
using System.Collections.Generic;

namespace ElriNex
{
// Usage:		ElriNex.SFlags.Set( new [] { 1, 2 } ) 
//				ElriNex.SFlags.Set( 2 )
//
// Convenient methods for working with flags stored in ints.
// Allowed flags range from 0 to 31, which matches int32 size.
public static class SFlags
{
	/// <summary>
	/// Sets first N flags to 1. Throws if count is invalid.
	/// </summary>
	/// <returns>The integer with first N bits set to 1.</returns>
	/// <param name="count">Number of flags to set, from 0 to 32.</param>
	public static int Set( int count )
	{
		// Example: a count of 3 gives 0b111, which is 7. A count of 32 sets every bit, giving -1.
		int value = 0;
		if( count < 0 || count > 32 )
		{
			throw new Exception( "SFlags::Set - invalid flag count " + count + ". Range from 0 to 32 is allowed." );
		}

		for( int i = 0; i < count; ++i )
		{
			// Shifting by 31 sets the sign bit, so a result can be negative.
			value |= ( 1 << i );
		}

		return value;
	}

	/// <summary>
	/// Sets specified flags to 1. Throws if flags are invalid.
	/// </summary>
	/// <returns>The integer with bits corresponding to specified flags set to 1.</returns>
	/// <param name="upFlags">One or more integers corresponding to flags to be set to 1, from 0 to 31.</param>
	public static int Set( int[] upFlags = null )
	{
		int value = 0;
		// Null gives 0. Repeated flags do no harm, because OR is idempotent.
		if( upFlags == null ) return value;
		for( int i = 0; i < upFlags.Length; ++i )
		{
			int currentFlag = upFlags[i];
			if( currentFlag < 0 || currentFlag > 31 )
			{
				throw new Exception( "SFlags::Set - invalid flag number " + currentFlag + " in upFlags " +
					Strings.Join( ",", upFlags ) + ". Number from 0 to 31 expected." );
			}
			value |= ( 1 << currentFlag );
		}
		return value;
	}

	/// <summary>
	/// Raises (i.e. sets to 1) multiple specified flags in a flag variable. Throws if flags are invalid.
	/// </summary>
	/// <returns>The flag variable with specified bits set to 1.</returns>
	/// <param name="flagVariable">Flag variable.</param>
	/// <param name="raiseFlags">Raise flags.</param>
	public static int Raise( int flagVariable, int[] raiseFlags )
	{
		if( raiseFlags == null ) return flagVariable;
		for( int i = 0; i < raiseFlags.Length; ++i )
		{
			int currentFlag = raiseFlags[i];
			if( currentFlag < 0 || currentFlag > 31 )
			{
				throw new Exception( "SFlags::Raise - invalid flag number " + currentFlag + " in raiseFlags " +
					Strings.Join( ",", raiseFlags ) + ". Number from 0 to 31 expected." );
			}
			flagVariable |= ( 1 << currentFlag );
		}
		return flagVariable;
	}

	/// <summary>
	/// Raises (i.e. sets to 1) one specified flag in a flag variable. Throws if flag is invalid.
	/// </summary>
	/// <returns>The flag variable with specified bit set to 1.</returns>
	/// <param name="flagVariable">Flag variable.</param>
	/// <param name="flagNum">Flag number, from 0 to 31.</param>
	public static int Raise( int flagVariable, int flagNum )
	{
		if( flagNum < 0 || flagNum > 31 )
			throw new Exception( "SFlags::Raise - invalid flag number " + flagNum + ". Number from 0 to 31 expected." );
		// The assignment changes only the local copy; the caller has to use the returned value.
		return flagVariable |= ( 1 << flagNum );
	}

	/// <summary>
	/// Drops (i.e. sets to 0) specified flags in a flag variable. Throws if flags are invalid.
	/// </summary>
	/// <returns>The flag variable with specified bits set to 0.</returns>
	/// <param name="flagVariable">Flag variable.</param>
	/// <param name="dropFlags">Flag numbers, from 0 to 31.</param>
	public static int Drop( int flagVariable, int[] dropFlags )
	{
		if( dropFlags == null ) return flagVariable;
		for( int i = 0; i < dropFlags.Length; ++i )
		{
			int currentFlag = dropFlags[i];
			if( currentFlag < 0 || currentFlag > 31 )
			{
				throw new Exception( "SFlags::DropFlags - invalid flag number " + currentFlag + " in dropFlags " +
					Strings.Join( ",", dropFlags ) + ". Number from 0 to 31 expected." );
			}
			// Clears the bit. Dropping a bit that is already clear leaves the value unchanged.
			flagVariable &= ~( 1 << currentFlag );
		}
		return flagVariable;
	}

	/// <summary>
	/// Determines whether specified bit in a flag variable is set (i.e. set to 1). Throws if flag is invalid.
	/// </summary>
	/// <returns>Whether specified bit is set to 1.</returns>
	/// <param name="flagVariable">Flag variable.</param>
	/// <param name="flagNum">Flag number, from 0 to 31.</param>
	public static bool IsUp( int flagVariable, int flagNum )
	{
		if( flagNum < 0 || flagNum > 31 )
		{
			throw new Exception( "SFlags::Up - invalid flag number parameter value " + flagNum + ". Number from 0 to 31 expected." );
		}
		return ( ( flagVariable & ( 1 << flagNum ) ) != 0 );
	}

	/// <summary>
	/// Gets an array of all flags that are set (i.e. set to 1) in a flag variable.
	/// </summary>
	/// <returns>Array of bits set to 1, where each bit is an int from 0 to 31.</returns>
	/// <param name="flagVariable">Flag variable.</param>
	public static int[] Ups( int flagVariable )
	{
		// The list is created only when needed, so a value of 0 returns null, not an empty array.
		List<int> cUps = null;
		for( int i = 0; i < 32; ++i )
		{
			int flag = ( 1 << i );
			if( ( flagVariable & flag ) != 0 )
			{
				if( cUps == null )
				{
					cUps = new List<int>();
				}
				cUps.Add( i );
			}
		}
		if( cUps == null ) return null;
		return cUps.ToArray();
	}

	/// <summary>
	/// Gets an array of all flags that are unset (i.e. set to 0) in a flag variable.
	/// </summary>
	/// <returns>Array of bits set to 0, where each bit is an int from 0 to 31.</returns>
	/// <param name="flagVariable">Flag variable.</param>
	public static int[] Downs( int flagVariable )
	{
		// Returns null only when every bit is set, which is -1; a value of 0 returns all 32 flags.
		List<int> cDowns = null;
		for( int i = 0; i < 32; ++i )
		{
			int flag = ( 1 << i );
			if( ( flagVariable & flag ) == 0 )
			{
				if( cDowns == null )
				{
					cDowns = new List<int>();
				}
				cDowns.Add( i );
			}
		}
		if( cDowns == null ) return null;
		return cDowns.ToArray();
	}
}
}
