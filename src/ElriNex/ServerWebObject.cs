/*
 * Gives the Server kind of WebObject typed properties over its public data, storing each property
 * under a key equal to its name.
 */
using ElriNex;
using System;
using UnityEngine;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace ElriNex
{
public class ServerWebObject : WebObject
{
	public ServerWebObject()
	{
		base.ObjectType = ObjectType;
	}

	public ServerWebObject( WebObject obj )
	{
		// The state is copied first and the type set afterwards, so the object is marked Server
		// even if SetState copied another type.
		SetState( obj );
		base.ObjectType = ObjectType;
	}

	/// <summary>
	/// Hides the base ObjectType; both constructors write this value into the base property.
	/// </summary>
	public new readonly static string ObjectType = "Server";

	public string NetAddress
	{
		get{ return PubDataGetString( "NetAddress" ); }
		set{ PubDataSet( "NetAddress", value ); }
	}

	public int Port
	{
		// A missing value reads as 0; the other int getters follow the same rule, and the bool
		// getters read a missing value as false.
		get{ int? r = PubDataGetInt( "Port" ); return r == null ? 0 : r.Value; }
		set{ PubDataSet( "Port", value ); }
	}

	public string GameVersion
	{
		get{ return PubDataGetString( "GameVersion" ); }
		set{ PubDataSet( "GameVersion", value ); }
	}

	public int MaxConnections
	{
		get{ int? r = PubDataGetInt( "MaxConnections" ); return r == null ? 0 : r.Value; }
		set{ PubDataSet( "MaxConnections", value ); }
	}

	public int ActiveConnections
	{
		get{ int? r = PubDataGetInt( "ActiveConnections" ); return r == null ? 0 : r.Value; }
		set{ PubDataSet( "ActiveConnections", value ); }
	}

	public bool AcceptingConnections
	{
		get{ bool? r = PubDataGetBool( "AcceptingConnections" ); return r == null ? false : r.Value; }
	   	set{ PubDataSet( "AcceptingConnections", value ); }
	}

	public bool DevServer
	{
		get{ bool? r = PubDataGetBool( "DevServer" ); return r == null ? false : r.Value; }
	   	set{ PubDataSet( "DevServer", value ); }
	}

	public Dictionary<string, int> PlayerCounts
	{
		get{ return PubDataGetDict<int>( "PlayerCounts" ); }
		set{ PubDataSetDict<int>( "PlayerCounts", value ); }
	}

	/// <summary>
	/// DevServer is shown only when true, and PlayerCounts is formatted through Strings.Dump.
	/// </summary>
	public override string ToString()
	{
		return "[ServerWebObject " +
			"NetAddress=" + NetAddress + " " +
			"Port=" + Port + " " +
			"GameVersion=" + GameVersion + " " +
			"MaxConnections=" + MaxConnections + " " +
			"ActiveConnections=" + ActiveConnections + " " +
			"AcceptingConnections=" + AcceptingConnections + " " +
			"PlayerCounts=" + Strings.Dump( PlayerCounts ) +
			( DevServer ? " DevServer" : String.Empty ) + "]";
	}
}
}
