/*
 * Converts objects to and from JSON with either FullSerializer or MiniJSON, either directly on the
 * calling thread or on a background thread. Each async call creates a BackgroundSerializer or
 * BackgroundDeserializer, starts a Thread on one of its methods and stores both under a new work
 * id. The caller polls that id with IsSerializing or IsDeserializing and passes it once to
 * FinalizeSer or FinalizeDes, which unregisters the work and returns its result. A work id of 0
 * means the work could not be started. ESer and EDes wrap this poll-and-finalize cycle in Unity
 * coroutines.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using ElriNex.MiniJSON;

namespace ElriNex
{
// Object serialization utilities, both synchronous (blocking) and asynchronous (non-blocking)
public static class Serializations
{
	public enum SerType
	{
		FullSerializer,
		MiniJSON
	}

	static FullSerializer.fsSerializer _fullSerializer;
	/// <summary>
	/// Keyed by work id; an entry exists from a successful start until finalization, and each
	/// direction's two dictionaries are added to and removed from together.
	/// </summary>
	static Dictionary<int, BackgroundSerializer> activeSerWorks = new Dictionary<int, BackgroundSerializer>();
	static Dictionary<int, Thread> serThreads = new Dictionary<int, Thread>();
	/// <summary>
	/// Serializes value as type into compact JSON; AssertSuccessWithoutWarnings turns a failed
	/// FullSerializer result into an exception instead of a returned string.
	/// </summary>
	public static string SerFS( Type type, object value )
	{
		FullSerializer.fsData fsResult;
		FullSer.TrySerialize( type, value, out fsResult ).AssertSuccessWithoutWarnings();
		return FullSerializer.fsJsonPrinter.CompressedJson( fsResult );
	}

	static Dictionary<int, BackgroundDeserializer> activeDesWorks = new Dictionary<int, BackgroundDeserializer>();
	static Dictionary<int, Thread> desThreads = new Dictionary<int, Thread>();
	/// <summary>
	/// Parses the JSON and deserializes it as type into a new object, applying the same assertion
	/// to the result.
	/// </summary>
	public static object DesFS( Type type, string serializedState )
	{
		FullSerializer.fsData fsData = FullSerializer.fsJsonParser.Parse( serializedState );
		object deserialized = null;
		FullSer.TryDeserialize( fsData, type, ref deserialized ).AssertSuccessWithoutWarnings();
		return deserialized;
	}

	public static string SerMJ( object value )
	{
		return ElriNex.MiniJSON.Json.Serialize( value );
	}

	public static object DesMJ( string value )
	{
		return ElriNex.MiniJSON.Json.Deserialize( value );
	}

	//////////
	// Non-blocking serializations

	public static int AsyncSerFS( Type type, object value )
	{
		return AsyncSer( type, value, Serializations.SerType.FullSerializer );
	}

	/// <summary>
	/// Calls StartSer directly; the type is passed as object because the MiniJSON worker does not
	/// use it.
	/// </summary>
	public static int AsyncSerMJ( object value )
	{
		return StartSer( typeof(object), value, SerType.MiniJSON );
	}

	public static int AsyncSer( Type type, object value, SerType serType )
	{
		return StartSer( type, value, serType );
	}

	public static int AsyncDesFS( System.Type type, string value )
	{
		return AsyncDes( type, value, Serializations.SerType.FullSerializer );
	}

	public static int AsyncDesMJ( string value )
	{
		return AsyncDes( typeof(object), value, SerType.MiniJSON );
	}

	public static int AsyncDes( System.Type type, string value, SerType serType )
	{
		return StartDes( type, value, serType );
	}

	/// <summary>
	/// True only while the work is registered, has not set finished and its thread is alive.
	/// Unknown, finalized, completed and crashed work all give false, so FinalizeSer is still
	/// needed to tell them apart.
	/// </summary>
	public static bool IsSerializing( int workId )
	{
		if( !SerInProcess( workId ) ) return false;
		BackgroundSerializer bws = activeSerWorks[workId];
		Thread thread = serThreads[workId];
		if( bws.finished ) return false;
		if( !thread.IsAlive ) return false;
		return true;
	}

	public static bool IsDeserializing( int workId )
	{
		if( !DesInProcess( workId ) ) return false;
		BackgroundDeserializer bds = activeDesWorks[workId];
		Thread thread = desThreads[workId];
		if( bds.finished ) return false;
		if( !thread.IsAlive ) return false;
		return true;
	}

	/// <summary>
	/// Removes the work from both dictionaries first, so each id can be finalized once and a second
	/// call logs and returns null. For unfinished work, a dead thread is logged as a failure and a
	/// live one is aborted. The string is returned only if the worker set finished.
	/// </summary>
	public static string FinalizeSer( int workId )
	{
		if( !SerInProcess( workId ) )
		{
			SLog.e( "Serializations::FinalizeSer - tried to finalize unknown serialization work " + workId + "." );
			return null;
		}
		BackgroundSerializer bws = activeSerWorks[workId];
		Thread thread = serThreads[workId];
		activeSerWorks.Remove( workId );
		serThreads.Remove( workId );
		if( !bws.finished )
		{
			if( !thread.IsAlive )
			{
				SLog.e( "Serializations::FinalizeSer - finalizing failed work " + workId +
					": worker thread stopped before work finished." );
			}
			else
			{
				try
				{
					thread.Abort();
				}
				catch( System.Exception )
				{
					// this catch *is* expected as we just called abort
				}
			}
		}
		if( bws.finished ) return bws.result;
		return null;
	}

	/// <summary>
	/// Mirrors FinalizeSer for deserialization work, returning the deserialized object or null.
	/// </summary>
	public static object FinalizeDes( int workId )
	{
		if( !DesInProcess( workId ) )
		{
			SLog.e( "Serializations::FinalizeDes - tried to finalize unknown deserialization work " + workId + "." );
			return null;
		}
		BackgroundDeserializer bds = activeDesWorks[workId];
		Thread thread = desThreads[workId];
		activeDesWorks.Remove( workId );
		desThreads.Remove( workId );
		if( !bds.finished )
		{
			if( !thread.IsAlive )
			{
				SLog.e( "Serializations::FinalizeDes - finalizing failed work " + workId +
					": worker thread stopped before work finished." );
			}
			else
			{
				try
				{
					thread.Abort();
				}
				catch( System.Exception )
				{
					// this catch *is* expected as we just called abort
				}
			}
		}
		if( bds.finished ) return bds.result;
		return null;
	}

	//////////
	// Private serialization methods

	static int WorksDone{ get; set; } //!< To generate work IDs.
	/// <summary>
	/// Ids come from a pre-incremented counter, so the first work gets 1 and 0 stays free to signal
	/// failure. After starting the thread, it sleeps in 10 ms steps for up to 0.15 s until the
	/// thread is alive or the work has already finished. If neither happens, the work is
	/// unregistered, the thread aborted and 0 returned.
	/// </summary>
	static int StartSer( System.Type type, object value, SerType serType )
	{
		int thisWorkId = ++WorksDone;
		BackgroundSerializer bws = new BackgroundSerializer();
		bws.type = type;
		bws.value = value;
		System.Threading.ThreadStart workDelegate;
		if( serType == SerType.FullSerializer ) workDelegate = new ThreadStart( bws.SerFS );
		else if( serType == SerType.MiniJSON ) workDelegate = new ThreadStart( bws.SerMJ );
		else
		{
			SLog.e( "Serializations::StartSer - FAILED: unsupported serialization type " + serType + "." );
			return 0;
		}
		try
		{
			Thread thread = new Thread( workDelegate );
			thread.Start();
			float startTime = Time.realtimeSinceStartup;
			// Registration follows Start, so an exception thrown while creating or starting the
			// thread is caught below with nothing yet registered.
			activeSerWorks[thisWorkId] = bws;
			serThreads[thisWorkId] = thread;
			while( !thread.IsAlive && !bws.finished && Time.realtimeSinceStartup - startTime < 0.15f )
			{
				Thread.Sleep( 10 );
			}
			if( !thread.IsAlive && !bws.finished )
			{
				SLog.e( "Serializations::StartSer - FAILED: work thread failed to become alive or finish in 0.15sec for work " +
					thisWorkId + "!" );
				activeSerWorks.Remove( thisWorkId );
				serThreads.Remove( thisWorkId );
				thread.Abort();
				return 0;
			}

			return thisWorkId;
		}
		catch( System.Exception e )
		{
			SLog.e( "Serializations::StartSer - FAILED: exception " + e + " while starting work " + thisWorkId + "!" );
			activeSerWorks.Remove( thisWorkId );
			serThreads.Remove( thisWorkId );
			return 0;
		}
	}

	/// <summary>
	/// Same start protocol as StartSer and the same WorksDone counter, so serialization and
	/// deserialization ids never coincide.
	/// </summary>
	static int StartDes( System.Type type, string value, SerType serType )
	{
		int thisWorkId = ++WorksDone;
		BackgroundDeserializer bds = new BackgroundDeserializer();
		bds.type = type;
		bds.value = value;
		System.Threading.ThreadStart workDelegate;
		if( serType == SerType.FullSerializer ) workDelegate = new ThreadStart( bds.DesFS );
		else if( serType == SerType.MiniJSON ) workDelegate = new ThreadStart( bds.DesMJ );
		else
		{
			SLog.e( "Serializations::StartDes - FAILED: unsupported serialization type " + serType + "." );
			return 0;
		}
		try
		{
			Thread thread = new Thread( workDelegate );
			thread.Start();
			float startTime = Time.realtimeSinceStartup;
			activeDesWorks[thisWorkId] = bds;
			desThreads[thisWorkId] = thread;
			while( !thread.IsAlive && !bds.finished && Time.realtimeSinceStartup - startTime < 0.15f ) { Thread.Sleep( 10 ); } // wait until thread is really working
			if( !thread.IsAlive && !bds.finished )
			{
				SLog.e( "Serializations::StartDes - FAILED: work thread failed to become alive or finish in 0.15sec for work " +
					thisWorkId + "!" );
				activeDesWorks.Remove( thisWorkId );
				desThreads.Remove( thisWorkId );
				thread.Abort();
				return 0;
			}

			return thisWorkId;
		}
		catch( System.Exception e )
		{
			SLog.e( "Serializations::StartDes - FAILED: exception " + e + " while starting work " + thisWorkId + "!" );
			activeDesWorks.Remove( thisWorkId );
			desThreads.Remove( thisWorkId );
			return 0;
		}
	}

	static bool SerInProcess( int workId )
	{
		if( activeSerWorks.ContainsKey( workId ) ) return true;
		return false;
	}

	static bool DesInProcess( int workId )
	{
		if( activeDesWorks.ContainsKey( workId ) ) return true;
		return false;
	}

	/// <summary>
	/// Each access constructs a new fsSerializer and stores it in _fullSerializer, so each SerFS
	/// and DesFS call, including calls from worker threads, uses its own instance.
	/// </summary>
	static FullSerializer.fsSerializer FullSer
	{
		get
		{
			_fullSerializer = new FullSerializer.fsSerializer();
			return _fullSerializer;
		}
	}
}

/// <summary>
/// Runs one serialization on a worker thread. result is written before finished and both are
/// volatile, so a reader that sees finished true also sees the result. An exception is only logged
/// and leaves finished false, which the Finalize step turns into null.
/// </summary>
class BackgroundSerializer
{
	public System.Type type;
	public object value;
	public volatile bool finished = false; //!< Careful for this flag: do not read until work is done done. It's supposed to be read when Finalize() is called.
	public volatile string result;

	public BackgroundSerializer()
	{}

	public void SerFS()
	{
		try
		{
			result = Serializations.SerFS( type, value );
			finished = true;
		}
		catch( Exception e )
		{
			SLog.e( "BackgroundSerializer::SerFS - caught exception: " + e.Message );
		}
	}

	public void SerMJ()
	{
		try
		{
			result = Serializations.SerMJ( value );
			finished = true;
		}
		catch( Exception e )
		{
			SLog.e( "BackgroundSerializer::SerMJ - caught exception: " + e.Message );
		}
	}
}

/// <summary>
/// Deserialization counterpart of BackgroundSerializer, with the same finished and result protocol.
/// </summary>
class BackgroundDeserializer
{
	public System.Type type;
	public string value;
	public volatile bool finished = false; //!< Careful for this flag: do not read until work is done done. It's supposed to be read when Finalize() is called.
	public volatile object result;

	public BackgroundDeserializer()
	{}

	public void DesFS()
	{
		try
		{
			result = Serializations.DesFS( type, value );
			finished = true;
		}
		catch( Exception e )
		{
			SLog.e( "BackgroundDeserializer::DesFS - caught exception: " + e.Message );
		}
	}

	public void DesMJ()
	{
		try
		{
			result = Serializations.DesMJ( value );
			finished = true;
		}
		catch( Exception e )
		{
			SLog.e( "BackgroundDeserializer::DesMJ - caught exception: " + e.Message );
		}
	}
}

/// <summary>
/// Coroutine wrapper for one background serialization: yield Serialize from a coroutine, then read
/// Result. A second Serialize call on the same instance logs and does nothing.
/// </summary>
public class ESer
{
	public string Result{ get; private set; }
	public bool IsSerializing { get { return Serializations.IsSerializing( WorkId ); } }
	int WorkId{ get; set; }

	System.Type TargetType{ get; set; }
	object Value{ get; set; }
	Serializations.SerType SerializationType{ get; set; }

	public ESer( System.Type targetType, object value, Serializations.SerType serializationType )
	{
		TargetType = targetType;
		Value = value;
		SerializationType = serializationType;
	}

	public IEnumerator Serialize()
	{
		if( WorkId != 0 )
		{
			SLog.e( "ESer::SerializeRoutine - tried to start routine while work is already started." +
				"One ESer instance will only handle one serialization job. No-Op." );
			yield break;
		}
		// If starting fails, WorkId is 0, IsSerializing is false at once, and FinalizeSer logs an
		// unknown work and returns null.
		WorkId = Serializations.AsyncSer( TargetType, Value, SerializationType );
		float waitStartTime = Time.realtimeSinceStartup;
		while( IsSerializing )
		{
			if( Time.realtimeSinceStartup - waitStartTime > 1 )
			{
				waitStartTime = Time.realtimeSinceStartup;
			}
			// Yields one frame per poll until the worker finishes or its thread stops.
			yield return true;
		}
		Result = Serializations.FinalizeSer( WorkId );
	}
}

/// <summary>
/// Same pattern as ESer for deserialization; Result is null if the work failed.
/// </summary>
public class EDes
{
	public object Result{ get; private set; }
	public bool IsDeserializing { get { return Serializations.IsDeserializing( WorkId ); } }
	int WorkId{ get; set; }

	System.Type TargetType{ get; set; }
	string Value{ get; set; }
	Serializations.SerType SerializationType{ get; set; }

	public EDes( System.Type targetType, string value, Serializations.SerType serializationType )
	{
		TargetType = targetType;
		Value = value;
		SerializationType = serializationType;
	}

	public IEnumerator Deserialize()
	{
		if( WorkId != 0 )
		{
			SLog.e( "EDes::DeserializeRoutine - tried to start routine while work is already started." +
				"One EDes instance will only handle one serialization job. No-Op." );
			yield break;
		}
		WorkId = Serializations.AsyncDes( TargetType, Value, SerializationType );
		float waitStartTime = Time.realtimeSinceStartup;
		while( IsDeserializing )
		{
			if( Time.realtimeSinceStartup - waitStartTime > 1 )
			{
				waitStartTime = Time.realtimeSinceStartup;
			}
			yield return true;
		}
		Result = Serializations.FinalizeDes( WorkId );
	}
}
}
