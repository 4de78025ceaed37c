using System;
using UnityEngine;

public struct ConsoleMessage {
	public ConsoleMessageType msgType;	// type of the message
	public float serverTime; // server timestamp of the message
	public string sender;	// player id of the message sender
	public string message;	// message contents.
	
	/// <summary>
	/// Equal when all four fields match. GetHashCode is not overridden here.
	/// </summary>
	override public bool Equals(System.Object o) {
		if (o is ConsoleMessage) {
			ConsoleMessage other = (ConsoleMessage) o;
			return other.msgType == this.msgType && other.serverTime == this.serverTime &&
					other.sender == this.sender && other.message == this.message;	
		}
		
		return false;
	}
	
	public override string ToString() {
		return "[ConsoleMessage t=" + serverTime + ", type=" + msgType + ", sender=" + sender
				+ ", message=" + message + "]";
	}
}
