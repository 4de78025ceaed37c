/*
 * A rejected-login screen whose only action, from the button or Escape, logs an analytics event
 * and ends online play through Dir.ogc.
 */
using GameAnalyticsSDK;
using UnityEngine;

public class LoginRejectedMenuController : MenuController
{
    #region Public and Overridden Methods
    public override void ActivateWindow()
    {
        base.ActivateWindow();
    }
    
    public void Continue()
    {
        GameAnalytics.NewDesignEvent("LoginRejectedMenu:Continue");
        Dir.ogc.EndOnlinePlaying();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }
    #endregion Public and Overridden Methods
}
