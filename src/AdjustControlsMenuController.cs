/*
 * Lets the player drag the throw and foot buttons to new screen positions and stores them on the
 * account. ActivateWindow restores saved positions and, only once, registers the touch handlers
 * and fills the button lookup. A press grabs the touched button per finger, each move shifts its
 * parent by the finger's delta in canvas units, and a release saves the parent's anchored
 * position. Continue reports the account as updated only after such a release.
 */
using UnityEngine;
using System.Collections.Generic;
using ElriNex;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AdjustControlsMenuController : MenuController
{
	public TextMeshProUGUI headingText;
	public TextMeshProUGUI explanationText;
	public Button movableThrowButton;
	public Button movableLeftFootButton;
	public Button movableRightFootButton;

	public GraphicRaycaster graphicsRaycaster;

	public RectTransform canvasRT;
	public Canvas canvas;

	/// <summary>
	/// These are the buttons' parents; the parents, not the buttons, get moved and saved.
	/// </summary>
	private RectTransform movableThrowButtonRT;
	private RectTransform movableLeftFootButtonRT;
	private RectTransform movableRightFootButtonRT;
	private bool movedButtons;

	/// <summary>
	/// buttons maps each parent object to its button for hit tests, and draggedItems maps a finger
	/// id to the parent that finger is dragging.
	/// </summary>
	private List<GameObject> movableControls = new List<GameObject>();
	private Dictionary<GameObject, Button> buttons = new Dictionary<GameObject, Button>();
	private Dictionary<int, GameObject> draggedItems = new Dictionary<int,GameObject>();

	public override void ActivateWindow ()
	{
		movableThrowButtonRT = movableThrowButton.transform.parent.GetComponent<RectTransform>();
		movableLeftFootButtonRT = movableLeftFootButton.transform.parent.GetComponent<RectTransform>();
		movableRightFootButtonRT = movableRightFootButton.transform.parent.GetComponent<RectTransform>();

		// A saved position is optional; a null one leaves that control where the layout put it.
		if ( Dir.acco.preferredThrowButtonPos != null )
		{
			movableThrowButtonRT.anchoredPosition = ( Vector2 ) Dir.acco.preferredThrowButtonPos;
		}

		if ( Dir.acco.preferredLeftFootButtonPos != null )
		{
			movableLeftFootButtonRT.anchoredPosition = ( Vector2 ) Dir.acco.preferredLeftFootButtonPos;
		}

		if ( Dir.acco.preferredRightFootButtonPos != null )
		{
			movableRightFootButtonRT.anchoredPosition = ( Vector2 ) Dir.acco.preferredRightFootButtonPos;
		}

		if ( ! callbacksRegistered ) 
		{
			RegisterCallbacks();
		}

		// Guarded because Dictionary.Add throws on a duplicate key when the window opens a second
		// time.
		if ( movableControls.Count == 0 )
		{
			movableControls.Add( movableThrowButton.gameObject );
			movableControls.Add( movableLeftFootButton.gameObject );
			movableControls.Add( movableRightFootButton.gameObject );

			buttons.Add( movableThrowButton.transform.parent.gameObject, movableThrowButton );
			buttons.Add( movableLeftFootButton.transform.parent.gameObject, movableLeftFootButton );
			buttons.Add( movableRightFootButton.transform.parent.gameObject, movableRightFootButton );
		}

		base.ActivateWindow ();
	}

	private TouchScreenGestureReader _gestureReader;
	private TouchScreenGestureReader GestureReader
	{
		get
		{
			if ( _gestureReader == null ) 
			{
				_gestureReader = this.GetComponent<TouchScreenGestureReader>();
			}
			return _gestureReader;
		}
	}

	private bool callbacksRegistered;
	private void RegisterCallbacks()
	{
		GestureReader.AddPressHandler( PressHandler );
		GestureReader.RegisterMoveHandler( MoveHandler );
		GestureReader.RegisterReleaseHandler( ReleaseHandler );
		callbacksRegistered = true;
	}

	private void PressHandler( GestureInfo gi )
	{
		if ( gi == null ) return;

		PointerEventData pd = new PointerEventData( EventSystem.current );
		pd.position = gi.LastTouch.position;

		// The touch becomes the world point one unit along the camera ray, so world distances to
		// the hit buttons can be compared.
		Vector3 pointerWorldPos = Dir.cam.ScreenPointToRay( gi.LastTouch.position ).GetPoint( 1f );

		List<RaycastResult> results = new List<RaycastResult>();
		graphicsRaycaster.Raycast( pd, results );

		Button closestButton = null;
		float closestDistance = -1f;
		// Only hits on a registered parent count; when several overlap, the button whose transform
		// is nearest that point is dragged.
		foreach ( RaycastResult result in results )
		{
			if ( buttons.ContainsKey( result.gameObject ) )
			{
				Button nextButton = buttons[result.gameObject];

				float nextDistance = Vector3.Distance( pointerWorldPos, nextButton.transform.position );

				if ( closestButton == null || nextDistance < closestDistance )
				{
					closestButton = nextButton;
					closestDistance = nextDistance;
				}
			}
		}

		if ( closestButton != null ) 
		{
			draggedItems[gi.FingerId] = closestButton.transform.parent.gameObject;
			// The grabbed button stays non-interactable until its release restores it.
			closestButton.interactable = false;
		}
	}

	private void ReleaseHandler( GestureInfo gi )
	{
		if ( gi == null ) return;
		if ( ! draggedItems.ContainsKey( gi.FingerId ) ) return;

		GameObject releasedButtonObj = draggedItems[gi.FingerId];

		// Any release of a grabbed control saves its current position and sets movedButtons, even
		// if the control did not move.
		if ( releasedButtonObj == movableThrowButton.transform.parent.gameObject )
		{
			Dir.acco.preferredThrowButtonPos = movableThrowButtonRT.anchoredPosition;
			movableThrowButton.interactable = true;
			movedButtons = true;
		}
		else if ( releasedButtonObj == movableLeftFootButton.transform.parent.gameObject )
		{
			Dir.acco.preferredLeftFootButtonPos = movableLeftFootButtonRT.anchoredPosition;
			movableLeftFootButton.interactable = true;
			movedButtons = true;
		}
		else if ( releasedButtonObj == movableRightFootButton.transform.parent.gameObject )
		{
			Dir.acco.preferredRightFootButtonPos = movableRightFootButtonRT.anchoredPosition;
			movableRightFootButton.interactable = true;
			movedButtons = true;
		}

		draggedItems.Remove( gi.FingerId );
	}

	private void MoveHandler( GestureInfo gi )
	{
		if ( gi == null ) return;
		if ( ! draggedItems.ContainsKey( gi.FingerId ) ) return;

		RectTransform draggingRT = draggedItems[gi.FingerId].GetComponent<RectTransform>();
		if ( draggingRT == null ) return;

		Vector3 mpDelta = ( Vector3 ) gi.LastDeltaPosition;

		Vector2 localDelta;
		Camera renderCam = null;
		if ( canvas.renderMode == RenderMode.ScreenSpaceCamera )
		{
			renderCam = canvas.worldCamera;
		}

		// The delta is mapped as if it were a screen point; with a centred canvas pivot, screen
		// (0,0) lands at minus half the canvas size, so adding half back leaves the delta in
		// canvas units, e.g. a 10 px move on a canvas twice the screen's width gives 20 units.
		RectTransformUtility.ScreenPointToLocalPointInRectangle( canvasRT, mpDelta, renderCam, out localDelta );

		Vector2 localDeltaCenter = new Vector2( localDelta.x + canvasRT.rect.width * 0.5f, localDelta.y + canvasRT.rect.height * 0.5f );

		draggingRT.anchoredPosition += localDeltaCenter;
	}

	public void Continue()
	{
		if ( movedButtons )
		{
			Dir.am.OnAccountUpdated( Dir.acco );
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "ControlsAdjusted" );
		}

		// Normal mode returns to the settings menu; other modes just close the menus.
		if ( Dir.gm.CurrentMode == GameMode.Normal ) 
		{
			Dir.mm.ShowSettingsMenu();
		}
		else 
		{
			Dir.mm.DisableMenus();
		}
	}

	private void Update()
	{
		if ( Input.GetKeyDown( KeyCode.Escape ) ) 
		{
			Continue();
			return;
		}
	}
}
