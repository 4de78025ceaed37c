/*
 * Activates a menu window after pointing its child canvas at the camera in Dir.cam, and passes the
 * base window's move-complete event on to OnMoved listeners. Callbacks are registered on the first
 * activation only; the canvas setup runs on every activation and after each level load.
 */
using UnityEngine;
using ElriNex;

public class MenuController : WindowController{
    public delegate void MenuEventHandler(MenuController menu);
    public MenuEventHandler OnMoved; //Reports after moved

    bool _menusCallbacksRegistered = false;

    #region Overrides
    public override void ActivateWindow ()
    {        
        // The flag keeps repeated activations from adding OnWindowMoved to MoveCompleteHandlers
        // more than once.
        if(!_menusCallbacksRegistered)
            RegisterCallbacks();
        
        SetupCanvas();
        
        base.ActivateWindow();
    }
    #endregion

    void SetupCanvas()
    {
        if(transform.FindChild("Canvas")) {
            Camera cam = Dir.cam;
            Canvas c = transform.FindChild("Canvas").gameObject.GetComponent<Canvas>();
            c.worldCamera = cam;
            transform.localPosition = Vector3.zero;
            if(cam == null) {
                return;
            }
            // Puts the canvas plane 0.01 units beyond the near clip plane, e.g. a near plane of
            // 0.3 gives 0.31.
            c.planeDistance = cam.nearClipPlane + 0.01f;
        }
    }

    void OnLevelWasLoaded()
    {
        SetupCanvas();
    }

    #region Callbacks
    void RegisterCallbacks()
    {
        MoveCompleteHandlers += OnWindowMoved;

        _menusCallbacksRegistered = true;
    }

    void OnWindowMoved(WindowController window)
    {
        if(OnMoved != null)
            OnMoved(this);
    }
    #endregion
}
