/*
 * Keeps one room's shared state on a networked object: the player and left-player lists, console
 * messages, and a configuration dictionary carried as a JSON string. The server changes the lists
 * and assigns Config, which serializes it into a sync field. Clients receive changes through
 * OnDeserialize, whose hook rebuilds the dictionary. The static constructor registers list
 * handlers under the same ids that Awake binds the lists to, and Start wires change callbacks
 * before announcing the room. Visibility is limited to the connections of players named in the
 * list.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkRoom : NetworkBehaviour
{
	public delegate void RoomCallback(NetworkRoom room);

	/// <summary>
	/// Raised from Start for each room once its list callbacks are hooked, so subscribers can
	/// attach per-room handlers there.
	/// </summary>
	public static NetworkRoom.RoomCallback RoomCreatedCallbacks;

	/// <summary>
	/// Fires on any change to players with only the room passed; the operation and index are
	/// dropped.
	/// </summary>
	public NetworkRoom.RoomCallback PlayersChangedCallbacks;

	public NetworkRoom.RoomCallback ConsoleMessagesChangedCallbacks;

	public SyncListString players = new SyncListString();

	public SyncListString leftPlayers = new SyncListString();

	public SyncListConsoleMessage consoleMessages = new SyncListConsoleMessage();

	/// <summary>
	/// Dirty bit 8 in OnSerialize; the hook keeps _config in step with this string.
	/// </summary>
	[SyncVar(hook = "OnSerializedConfigChanged")]
	private string serializedConfig;

	public string srvRoomId;

	private Dictionary<string, object> _config;

	private static int kListplayers;

	private static int kListleftPlayers;

	private static int kListconsoleMessages;

	public string FormattedPlayers
	{
		get
		{
			if (this.players == null || this.players.Count == 0)
			{
				return string.Empty;
			}
			// Joins the ids with commas, e.g. players a and b give "a,b"; an empty list gives an
			// empty string.
			string value = ",";
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < this.players.Count; i++)
			{
				string value2 = this.players[i];
				if (i > 0)
				{
					stringBuilder.Append(value);
				}
				stringBuilder.Append(value2);
			}
			return stringBuilder.ToString();
		}
	}

	public Dictionary<string, object> Config
	{
		get
		{
			return this._config;
		}
		set
		{
			// Outside the server this logs and leaves both _config and the synced string
			// unchanged.
			if (!ElriNex.Singleton<ServerController>.Exists)
			{
				SLog.e("NetworkRoom::Config_Set - configuration may be directly modified only in the server and client detected! NO-OP.");
				return;
			}
			this._config = value;
			// Going through the property sets dirty bit 8 and, with a local host client active,
			// runs the hook, which replaces _config with a freshly parsed dictionary.
			this.NetworkserializedConfig = Json.Serialize(value);
		}
	}

	public void Start()
	{
		this.players.Callback = new SyncList<string>.SyncListChanged(this.OnPlayersChanged);
		this.consoleMessages.Callback = new SyncList<ConsoleMessage>.SyncListChanged(this.OnConsoleMessagesChanged);
		if (NetworkRoom.RoomCreatedCallbacks != null)
		{
			NetworkRoom.RoomCreatedCallbacks(this);
		}
	}

	public void RebuildObservers()
	{
		// Call after players changes so OnRebuildObservers recomputes who sees this object; false
		// marks it as not the initial build.
		base.gameObject.GetComponent<NetworkIdentity>().RebuildObservers(false);
	}

	public void OnDestroy()
	{
	}

	private void OnConsoleMessagesChanged(SyncList<ConsoleMessage>.Operation operation, int i)
	{
		if (this.ConsoleMessagesChangedCallbacks != null)
		{
			this.ConsoleMessagesChangedCallbacks(this);
		}
	}

	private void OnPlayersChanged(SyncList<string>.Operation operation, int index)
	{
		if (this.PlayersChangedCallbacks != null)
		{
			this.PlayersChangedCallbacks(this);
		}
	}

	/// <summary>
	/// Returning false keeps default visibility checks from adding observers, so only
	/// OnRebuildObservers grants them.
	/// </summary>
	public override bool OnCheckObserver(NetworkConnection newObserver)
	{
		return false;
	}

	/// <summary>
	/// Adds the connection of each listed player the lookup finds; ids with no active player are
	/// skipped, and returning true makes this set the one used.
	/// </summary>
	public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initial)
	{
		foreach (string playerId in this.players)
		{
			JavelinNetworkPlayer activePlayer = Dir.sc.GetActivePlayer(playerId);
			if (!(activePlayer == null))
			{
				observers.Add(activePlayer.connectionToClient);
			}
		}
		return true;
	}

	/// <summary>
	/// A non-empty string that parses to null, or any result that is not a JSON object (an array,
	/// say), leaves _config null after logging an error.
	/// </summary>
	private void OnSerializedConfigChanged(string newConfigValue)
	{
		object obj = Json.Deserialize(newConfigValue);
		if (!string.IsNullOrEmpty(newConfigValue) && obj == null)
		{
			SLog.e("NetworkRoom::OnSerializedConfigChanged - MiniJSON deserialized new config value " + newConfigValue + " as null!");
			this._config = null;
		}
		else if (!(obj is Dictionary<string, object>))
		{
			SLog.e(string.Concat(new string[]
			{
				"NetworkRoom::OnSerializedConfigChanged - MiniJSON deserialized new config value as type ",
				(obj != null) ? obj.GetType().Name : "null",
				"! Should be Dictionary<string,object>."
			}));
			this._config = null;
		}
		else
		{
			this._config = (Dictionary<string, object>)obj;
		}
	}

	public override string ToString()
	{
		// With srvRoomId r1 and players a and b this yields [NRoomState srvRoomId=r1 plrs=a,b];
		// empty parts are omitted.
		return "[NRoomState" + ((!string.IsNullOrEmpty(this.srvRoomId)) ? (" srvRoomId=" + this.srvRoomId) : string.Empty) + ((this.players.Count <= 0) ? string.Empty : (" plrs=" + this.FormattedPlayers)) + "]";
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	private void UNetVersion()
	{
	}

	public string NetworkserializedConfig
	{
		get
		{
			return this.serializedConfig;
		}
		[param: In]
		set
		{
			// The guard stops a hook that sets this property again from recursing into itself.
			if (NetworkServer.localClientActive && !this.syncVarHookGuard)
			{
				this.syncVarHookGuard = true;
				this.OnSerializedConfigChanged(value);
				this.syncVarHookGuard = false;
			}
			base.SetSyncVar<string>(value, ref this.serializedConfig, 8u);
		}
	}

	/// <summary>
	/// Applies a players delta from the server; outside an active client it only logs.
	/// </summary>
	protected static void InvokeSyncListplayers(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList players called on server.");
		}
		else
		{
			((NetworkRoom)obj).players.HandleMsg(reader);
		}
	}

	protected static void InvokeSyncListleftPlayers(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList leftPlayers called on server.");
		}
		else
		{
			((NetworkRoom)obj).leftPlayers.HandleMsg(reader);
		}
	}

	protected static void InvokeSyncListconsoleMessages(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active)
		{
			Debug.LogError("SyncList consoleMessages called on server.");
		}
		else
		{
			((NetworkRoom)obj).consoleMessages.HandleMsg(reader);
		}
	}

	/// <summary>
	/// Each id registered with its handler here is reused in Awake, so the two must stay equal for
	/// incoming list messages to reach the matching list.
	/// </summary>
	static NetworkRoom()
	{
		NetworkRoom.kListplayers = -1915759929;
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NetworkRoom), NetworkRoom.kListplayers, new NetworkBehaviour.CmdDelegate(NetworkRoom.InvokeSyncListplayers));
		NetworkRoom.kListleftPlayers = 587297344;
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NetworkRoom), NetworkRoom.kListleftPlayers, new NetworkBehaviour.CmdDelegate(NetworkRoom.InvokeSyncListleftPlayers));
		NetworkRoom.kListconsoleMessages = -1698025512;
		NetworkBehaviour.RegisterSyncListDelegate(typeof(NetworkRoom), NetworkRoom.kListconsoleMessages, new NetworkBehaviour.CmdDelegate(NetworkRoom.InvokeSyncListconsoleMessages));
		NetworkCRC.RegisterBehaviour("NetworkRoom", 0);
	}

	private void Awake()
	{
		this.players.InitializeBehaviour(this, NetworkRoom.kListplayers);
		this.leftPlayers.InitializeBehaviour(this, NetworkRoom.kListleftPlayers);
		this.consoleMessages.InitializeBehaviour(this, NetworkRoom.kListconsoleMessages);
	}

	/// <summary>
	/// Without forceAll, the dirty mask is written once ahead of the first changed field, then
	/// fields follow in bit order: 1 players, 2 leftPlayers, 4 consoleMessages, 8 config. Mask 9
	/// writes 9, players, then the string. With none of these bits set the mask is still written
	/// and false returned.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		// Full state carries no mask; OnDeserialize with initialState reads the same four values
		// in this order.
		if (forceAll)
		{
			SyncListString.WriteInstance(writer, this.players);
			SyncListString.WriteInstance(writer, this.leftPlayers);
			Unity.GeneratedNetworkCode._WriteStructSyncListConsoleMessage_None(writer, this.consoleMessages);
			writer.Write(this.serializedConfig);
			return true;
		}
		bool result = false;
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			SyncListString.WriteInstance(writer, this.players);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			SyncListString.WriteInstance(writer, this.leftPlayers);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			Unity.GeneratedNetworkCode._WriteStructSyncListConsoleMessage_None(writer, this.consoleMessages);
		}
		if ((base.syncVarDirtyBits & 8u) != 0u)
		{
			if (!result)
			{
				writer.WritePackedUInt32(base.syncVarDirtyBits);
				result = true;
			}
			writer.Write(this.serializedConfig);
		}
		if (!result)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		return result;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			SyncListString.ReadReference(reader, this.players);
			SyncListString.ReadReference(reader, this.leftPlayers);
			Unity.GeneratedNetworkCode._ReadStructSyncListConsoleMessage_None(reader, this.consoleMessages);
			// On the first state the field is set and the hook rebuilds _config from it.
			this.serializedConfig = reader.ReadString();
			this.OnSerializedConfigChanged(this.serializedConfig);
			return;
		}
		// Fields are read only for set bits and in the writer's order, so any reordering must
		// change both methods.
		int num = (int)reader.ReadPackedUInt32();
		if ((num & 1) != 0)
		{
			SyncListString.ReadReference(reader, this.players);
		}
		if ((num & 2) != 0)
		{
			SyncListString.ReadReference(reader, this.leftPlayers);
		}
		if ((num & 4) != 0)
		{
			Unity.GeneratedNetworkCode._ReadStructSyncListConsoleMessage_None(reader, this.consoleMessages);
		}
		if ((num & 8) != 0)
		{
			// The delta passes the string straight to the hook, which rebuilds _config.
			this.OnSerializedConfigChanged(reader.ReadString());
		}
	}
}
