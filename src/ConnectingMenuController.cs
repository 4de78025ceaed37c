/*
 * Shows a connecting screen whose one action, by button or Escape, logs an analytics event and
 * aborts the online game.
 */
using UnityEngine;

public class ConnectingMenuController : MenuController
{

	public override void ActivateWindow()
	{
		base.ActivateWindow();
	}


	public void AbortConnecting()
	{
	  GameAnalyticsSDK.GameAnalytics.NewDesignEvent("ConnectingMenu:AbortConnecting");
		Dir.ogc.AbortGame();
	}


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			AbortConnecting();
		}
	}
}
