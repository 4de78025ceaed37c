/*
 * Sends a button press, Escape or Return to Continue, which returns to the online start menu.
 * Activation adds nothing to the base behaviour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

using ElriNex;

public class OnlineGameAbortMenuController : MenuController {
  public TextMeshProUGUI heading;
  public TextMeshProUGUI explanation;

  public override void ActivateWindow() {
    base.ActivateWindow();
  }

  public void Continue() {
    Dir.mm.ShowOnlineStartMenu();
  }

  void Update () {
    if (Input.GetKeyDown(KeyCode.Escape)
    || Input.GetKeyDown(KeyCode.Return)) {
      Continue();
    }
  }
}
