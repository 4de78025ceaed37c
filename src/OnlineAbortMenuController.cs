/*
 * Lets the player cancel while connecting, by button or Escape. It logs an analytics event and
 * then ends online play.
 */
using ElriNex;
using UnityEngine;
using UnityEngine.EventSystems;

using GameAnalyticsSDK;

public class OnlineAbortMenuController : MenuController {
  public override void ActivateWindow() {
    base.ActivateWindow();
  }
    
    public void AbortConnecting() {
    GameAnalytics.NewDesignEvent("ConnectingMenu:AbortConnecting");
    Dir.gm.EndOnline();
    }

  void Update () {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      AbortConnecting();
    }
  }
}
