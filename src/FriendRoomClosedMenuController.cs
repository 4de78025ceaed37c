using UnityEngine;
using TMPro;

/// <summary>
/// Tells that the friend game room closed before the game started: its organizer dropped out or
/// left.
/// </summary>
public class FriendRoomClosedMenuController : MenuController
{
	public TextMeshProUGUI heading;
	public TextMeshProUGUI message;

	public bool OrganizerLeft { get; set; }

	public override void ActivateWindow()
	{
		heading.text = OurTools.Translate("Online_Friend game closed");
		message.text = OurTools.Translate(OrganizerLeft ? "Online_Organizer left the game" : "Online_Organizer dropped from the game");

		base.ActivateWindow();
	}

	public void Continue()
	{
		Dir.mm.ShowOnlineStartMenu();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return))
		{
			Continue();
		}
	}
}
