/*
 * Builds on Unity's UNet NetworkManager. It defines message ids and payload types for thrower and
 * throw state, and sync lists that write throw results and console messages field by field. The
 * manager forwards client connect, disconnect and error events to assignable delegates after the
 * base handling. On the server it registers the thrower state handler, starts ServerController
 * operations, has Dir.sc drop a disconnecting connection's player, and spawns playerPrefab at the
 * origin for each added player. The singleton property finds the manager in the scene on first use
 * and logs an error when there is none.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using ElriNex;
using System.Collections;
using System.Collections.Generic;

public class MyMsgType
{
	/// <summary>
	/// Custom message ids; the server registers a handler for ThrowerState in OnStartServer.
	/// </summary>
	public static short JavelinState = 48;
	public static short ThrowerState = 49;
}

public class ThrowerStateMessage : MessageBase
{
	public ElriNex.SmallFloat elapsedTime;
	public ElriNex.SmallVector2 position;
	public ElriNex.SmallVector2 velocity;
}

// Struct that defines thrower state
public struct NetThrowerState
{
	public ElriNex.SmallFloat elapsedTime;
	public ElriNex.SmallVector2 position;
	public ElriNex.SmallVector2 velocity;
	
	public override string ToString()
	{
		return "[NetThrowerState elapsedTime=" + (float)elapsedTime + 
			" position=" + (Vector2)position + 
			" velocity=" + (Vector2)velocity + "]";
	}
}

// Struct that defines Javelin throw
public struct NetThrowState
{
	public float elapsedTime;
	public Vector2 position;
	public Vector2 javelinPosition;
	public Vector2 velocity;
	public float aimError;

	public override string ToString()
	{
		return "[NetThrowState elapsedTime=" + elapsedTime + " position=" + position + " velocity=" + velocity + " aimError=" + aimError + "]";
	}
}

public struct ThrowResultState
{
	public byte playerNum;
	public float result;

	public override string ToString()
	{
		return "[ThrowResultState playerNum=" + playerNum + " result=" + result.ToString("F2") + "]";
	}
}

public class SyncListThrowResults : SyncListStruct<ThrowResultState> 
{
	/// <summary>
	/// The player number is written packed and read back as a byte; writes and reads must keep the
	/// same order.
	/// </summary>
	public override void SerializeItem(NetworkWriter writer, ThrowResultState item)
	{
		writer.WritePackedUInt32 (item.playerNum);

		writer.Write(item.result);
	}
	
	public override ThrowResultState DeserializeItem(NetworkReader reader)
	{
		ThrowResultState item = new ThrowResultState();

		item.playerNum = (byte)reader.ReadPackedUInt32 ();

		item.result = reader.ReadSingle();
		
		return item;
	}
}

public class SyncListConsoleMessage : SyncListStruct<ConsoleMessage> 
{
	public override void SerializeItem(NetworkWriter writer, ConsoleMessage item)
	{
		// The enum travels as a 32-bit int, and the fields are read back in the same order: type,
		// server time, sender, message.
		writer.Write((Int32) item.msgType);
		writer.Write (item.serverTime);
		writer.Write (item.sender);
		writer.Write (item.message);
	}
	
	public override ConsoleMessage DeserializeItem(NetworkReader reader)
	{
		ConsoleMessage item = new ConsoleMessage();
		
		item.msgType = (ConsoleMessageType) reader.ReadInt32();
		
		item.serverTime = reader.ReadSingle();
		item.sender = reader.ReadString ();
		item.message = reader.ReadString ();
		
		return item;
	}
}

public class JavelinNetworkManager : NetworkManager 
{
    public delegate void NetworkConnectionCallback(NetworkConnection conn);
    public delegate void NetworkErrorCallback(NetworkConnection conn, int errorCode);

    public NetworkConnectionCallback ClientConnectHandlers;
	public NetworkConnectionCallback ClientDisconnectHandlers;
	public NetworkErrorCallback ClientErrorHandlers;

	public System.Action OnStartServerHandlers;
	private static JavelinNetworkManager _singleton;

	private byte rseqChannelId;
	private byte usuChannelId;
	
	/// <summary>
	/// Hides NetworkManager.singleton with the derived type; the scene lookup repeats only while
	/// the cached value is null.
	/// </summary>
	public static new JavelinNetworkManager singleton {
		get {
			if (_singleton == null) {
				_singleton = FindObjectOfType(typeof (JavelinNetworkManager)) as JavelinNetworkManager;
				if (_singleton == null) {
					SLog.e("JavelinNetworkManager::singleton_get - An instance is needed but there is none!");
				}
			}
			return _singleton;
		}
	}

	public void DelayedDisconnect(float delay) {
		StartCoroutine(DelayedDisconnectRoutine(delay));
	}

	private System.Collections.IEnumerator DelayedDisconnectRoutine (float delay)
	{
		yield return new WaitForSeconds(delay);
		// The client is checked again after the wait because it may already have stopped.
		if (client != null) {
			Disconnect();
		}
	}

	public void Disconnect() {
		if (client != null) {
			StopClient();
		}
	}

	public void StartClient() {
		// The base call's returned client is discarded.
		base.StartClient ();
	}

	public override void OnClientConnect(NetworkConnection conn)
    {
        // Subscribers are called after the base handling, with the same connection.
        base.OnClientConnect(conn);

        if (ClientConnectHandlers != null)
        {
            ClientConnectHandlers(conn);
        }
    }

    public override void OnClientDisconnect(NetworkConnection conn)
    {
        base.OnClientDisconnect(conn);

        if (ClientDisconnectHandlers != null)
        {
            ClientDisconnectHandlers(conn);
        }
    }

    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        // The error is logged before base handling and the subscribers run.
        SLog.e("JavelinNetworkManager::OnClientError - Client Error " + errorCode + " on connection: " + conn + "!");
        base.OnClientError(conn, errorCode);

        if (ClientErrorHandlers != null)
        {
            ClientErrorHandlers(conn, errorCode);
        }
    }
	
    public override void OnStartServer()
    {
		// The handler is registered before server operations start, so ThrowerState messages go to
		// Dir.sc.
		NetworkServer.RegisterHandler(MyMsgType.ThrowerState, Dir.sc.ThrowerStateMessageHandler);

		ElriNex.Singleton<ServerController>.Instance.StartServerOperations();
    }

	public override void OnServerReady(NetworkConnection conn)
	{
		base.OnServerReady(conn);
	}

	public override void OnServerConnect(NetworkConnection conn)
	{
		base.OnServerConnect(conn);
	}

	public override void OnServerDisconnect(NetworkConnection conn)
	{
		// The connection's player is removed through Dir.sc before the base class handles the
		// disconnect.
		Dir.sc.RemovePlayerForConnection (conn);
		base.OnServerDisconnect(conn);
	}

	public override void OnServerError(NetworkConnection conn, int errorCode)
	{
		base.OnServerError(conn, errorCode);
	}

	public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
	{
		// Every player is spawned at the origin with no rotation and bound to the connection under
		// playerControllerId.
		var player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
	}
}
