/*
 * Fills one console row from a message. All four widgets are hidden first, and then only the ones
 * for the message type are enabled. For chat, the sender's name comes from the online game
 * players, then from the network player lookup, and otherwise falls back to "Unknown". Server
 * messages are translated, with the message text passed as the argument. ReportAbusePressed
 * forwards the stored message to the abuse report menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using ElriNex;
using Timers = System.Timers;

using TMPro;

public class ConsoleMessageRowController : MonoBehaviour {
	public TextMeshProUGUI chatSender;
	public TextMeshProUGUI chatMessage;
	public TextMeshProUGUI serverMessage;
	public ConsoleMessage msg;
	public Button reportAbuseButton;
	
	public float ConsoleAddTime { get; set; }
	
	public void SetRow(ConsoleMessage msg) {
		chatSender.gameObject.SetActive(false);
		chatMessage.gameObject.SetActive(false);
		serverMessage.gameObject.SetActive(false);
		reportAbuseButton.gameObject.SetActive(false);
		
		this.msg = msg;
		
		// Uses unscaled real time since startup, so pausing or changing the time scale does not
		// affect it.
		ConsoleAddTime = Time.realtimeSinceStartup;
		
		if (msg.msgType == ConsoleMessageType.Chat) {
			if (Dir.ogc.Players.Find(x => x.PublicId == msg.sender) != null) {
				OurPlayerAccount player = Dir.ogc.Players.Find (x => x.PublicId == msg.sender);
				chatSender.text = player.PublicName;
				chatMessage.text = msg.message;
			} else {
				// Sometimes we get the chat msg before a new spectator message comes over the wire,
				// so the sender may not be found.
				JavelinNetworkPlayer player = JavelinNetworkPlayer.FindPlayer(msg.sender);
				string name = player == null ? "Unknown" : player.info.publicName;
				chatSender.text = name;
				chatMessage.text = msg.message;
			}
			chatSender.gameObject.SetActive(true);
			chatMessage.gameObject.SetActive(true);
			// Reporting is offered only for other players' chat, and only during the competitor's
			// turn or after the online game has finished.
			if (msg.sender != Dir.acco.PublicId) {
				if (Dir.gc.IsCompetitorsTurn || Dir.ogc.CurrentState == OnlineGameState.Finished)
					reportAbuseButton.gameObject.SetActive(true);
			}
		} else if (msg.msgType == ConsoleMessageType.StartGame) {
			// The total of all buy-ins is shown as the coin amount in the start message.
			serverMessage.text = OurTools.Translate("Online_Game For N Coins Starts", Dir.ogc.TotalBuyIns.ToString());
			serverMessage.gameObject.SetActive(true);
		} else if (msg.msgType == ConsoleMessageType.LeaveCompetition) {
			serverMessage.text = OurTools.Translate("Online_Player P left", msg.message);
			serverMessage.gameObject.SetActive(true);
		} else if (msg.msgType == ConsoleMessageType.Dropped) {
			serverMessage.text = OurTools.Translate("Online_Player P dropped", msg.message);
			serverMessage.gameObject.SetActive(true);
		} else if (msg.msgType == ConsoleMessageType.Reconnected) {
			serverMessage.text = OurTools.Translate("Online_Player P reconnected", msg.message);
			serverMessage.gameObject.SetActive(true);
		} else {
			SLog.e("ConsoleMessageRowController::SetRow - could not set row for console message type " + msg.msgType);
		}
	}
	
 	/// <summary>
 	/// Uses the message kept by SetRow, so the button must not be pressed before SetRow has run.
 	/// </summary>
 	public void ReportAbusePressed() {
		Dir.mm.ShowReportAbuseMenu(msg);
	}
}
