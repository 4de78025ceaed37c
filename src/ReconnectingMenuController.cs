using UnityEngine;
using GameAnalyticsSDK;

public class ReconnectingMenuController : MenuController
{
	/// <summary>
	/// Tells the Menu Window Controller to activate the window.
	/// </summary>
	public override void ActivateWindow()
	{
		base.ActivateWindow();
	}
	
	/// <summary>
	/// Aborts the online game.
	/// </summary>
	public void AbortConnecting()
	{
		GameAnalytics.NewDesignEvent("ReconnectingMenu:AbortConnecting");
		Dir.ogc.AbortGame();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// The back key aborts the connection attempt the same way as the abort button.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			AbortConnecting();
		}
	}
}
