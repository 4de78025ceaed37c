using UnityEngine;
using TMPro;
using GameAnalyticsSDK;

/// <summary>
/// Tells that this version of the game is obsolete and offers the update; shown once.
/// </summary>
public class UpdateGameMenuController : MenuController
{
	public TextMeshProUGUI messageText;

	public override void ActivateWindow()
	{
		messageText.text = OurTools.Translate("Update_Obsolete version") + " (" + Dir.gm.GameVersion + ")";
		Dir.gm.OnObsoleteClientNotified();

		base.ActivateWindow();
	}

	public void OpenUpdate()
	{
		GameAnalytics.NewDesignEvent("UpdateGameMenu:OpenUpdate");
		Dir.gm.OpenUpdate();
	}

	/// <summary>
	/// Back to the menu that showed this notice.
	/// </summary>
	public void Continue()
	{
		Dir.mm.PopMenu();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Continue();
		}
	}
}
