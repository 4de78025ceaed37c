/*
 * Runs a step-by-step help overlay that goes through Start, Run, Aim, Throw and AdjustControls
 * phases. ActivateWindow resets to Start and shows the first step after a delay. Each Next call
 * advances one phase and calls SetHelpObjects, which hides every helper object and then shows and
 * places the ones for the current phase. After the last phase, Continue sends an analytics event
 * and hides the overlay. The controller destroys its own GameObject once the window's move
 * completes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;
using TMPro;

public class GameHelpController : MenuController
{
    /// <summary>
    /// Invoked at the end of Continue only when something has subscribed.
    /// </summary>
    public Action DisableCallbacks;
    public enum HelpPhase { Start, Run, Aim, Throw, AdjustControls }
    public TextMeshProUGUI helpText;
    public GameObject javelin, runHand, aimHand, throwHand;
    public HelpPointer pointer;
    public GameObject adjustControlsButton;
    /// <summary>
    /// Read by SetHelpObjects to pick what to show; it is changed only by ActivateWindow and Next.
    /// </summary>
    private HelpPhase currentPhase;
    List<GameObject> activeHelpObjects = new List<GameObject>();

    public override void ActivateWindow()
    {
        // The event value is 1 when Dir.acco.SuperSkill is positive and 0 otherwise.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameHelp:Activate",
            Dir.acco.SuperSkill > 0? 1 : 0);
        DeactivateHelpObjects();
        currentPhase = HelpPhase.Start;
        helpText.text = string.Empty;
        // Called by name through Unity's Invoke, so the Start step appears moveAnimationTime
        // seconds later rather than during the window's move.
        Invoke("SetHelpObjects", moveAnimationTime);
        base.ActivateWindow();
    }

    public void Next()
    {
        // Each call moves exactly one phase forward. A call in AdjustControls closes the help
        // instead of wrapping around.
        if(currentPhase == HelpPhase.Start) currentPhase = HelpPhase.Run;
        else if(currentPhase == HelpPhase.Run) currentPhase = HelpPhase.Aim;
        else if(currentPhase == HelpPhase.Aim) currentPhase = HelpPhase.Throw;
        else if(currentPhase == HelpPhase.Throw) currentPhase = HelpPhase.AdjustControls;
        else if(currentPhase == HelpPhase.AdjustControls)
        {
            Continue();
            return;
        }
        else
        {
            // For a phase value outside the handled ones, the error is logged and help still
            // closes rather than leaving the player stuck.
            SLog.e("GameHelpController::Next - unsupported phase " + currentPhase + ", continuing.");
            Continue();
            return;
        }
        SetHelpObjects();
    }

    public void Continue()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameHelp:Continue");
        // Returns Dir.cf.TrackedObject to the real javelin, undoing the retargeting done in the
        // Aim and Throw steps.
        Dir.cf.TrackedObject = Dir.javelin.transform;
        // Added before DeactivateWindow so the handler is already registered when the
        // move-complete handlers are raised.
        MoveCompleteHandlers += OnDeactivated;
        DeactivateHelpObjects();
        DeactivateWindow();
        if(DisableCallbacks != null) DisableCallbacks();
    }

    public void AdjustControls()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameHelp:AdjustControls");
        Dir.mm.ShowAdjustControlsMenu();
        Continue();
    }

    void OnDeactivated(WindowController us)
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// Every object is null-checked here, unlike in SetHelpObjects, which expects the objects for
    /// each phase to be assigned.
    /// </summary>
    void DeactivateHelpObjects()
    {
        if(javelin != null) javelin.SetActive(false);
        if(runHand != null) runHand.SetActive(false);
        if(aimHand != null) aimHand.SetActive(false);
        if(throwHand != null) throwHand.SetActive(false);
        if(pointer != null) pointer.gameObject.SetActive(false);
        if(adjustControlsButton != null) adjustControlsButton.SetActive(false);
    }

    void SetHelpObjects()
    {
        // Clearing first means only the current phase's objects stay visible.
        DeactivateHelpObjects();
        if(currentPhase == HelpPhase.Start)
        {
            helpText.text = "Help_Start".Translate();
            javelin.SetActive(true);
            // Parents the helper to the live javelin at a local x offset of -0.2 with no rotation,
            // so it follows that javelin.
            javelin.transform.parent = Dir.javelin.transform;
            javelin.transform.localPosition = new Vector3(-0.2f, 0f, 0f);
            javelin.transform.localRotation = Quaternion.identity;
        }
        else if(currentPhase == HelpPhase.Run)
        {
            runHand.SetActive(true);
            helpText.text = "Help_Run".Translate();
            // The hand is placed one Screen.height below the left foot button's position.
            Vector3 where = Dir.hud.leftFootButton.transform.position;
            where.y -= Screen.height;
            runHand.transform.position = where;
        }
        else if(currentPhase == HelpPhase.Aim)
        {
            aimHand.SetActive(true);
            pointer.gameObject.SetActive(true);
            // The pointer sits 26 units above the throw start line and aims at 1.5 units above it.
            pointer.transform.position = Dir.lev.ThrowStartLine.transform.position + new Vector3(0f, 26f, 0f);
            pointer.Target = Dir.lev.ThrowStartLine.transform.position + new Vector3(0f, 1.5f, 0f);
            helpText.text = "Help_Aim".Translate();
            Dir.cf.TrackedObject = Dir.lev.ThrowStartLine.transform;
            Vector3 where = Dir.hud.throwButton.transform.position;
            where.y -= Screen.height;
            aimHand.transform.position = where;
        }
        else if(currentPhase == HelpPhase.Throw)
        {
            throwHand.SetActive(true);
            pointer.gameObject.SetActive(true);
            // Only the target changes here, so the pointer keeps the position set in the Aim step.
            pointer.Target = Dir.lev.ThrowLine.transform.position + new Vector3(0f, 2f, 0f);
            helpText.text = "Help_Throw".Translate();
            Dir.cf.TrackedObject = Dir.lev.ThrowLine.transform;
            // Unlike the Run and Aim steps, this step puts the hand on the throw button's position
            // with no vertical shift.
            Vector3 where = Dir.hud.throwButton.transform.position;
            throwHand.transform.position = where;
        }
        else if(currentPhase == HelpPhase.AdjustControls)
        {
            pointer.gameObject.SetActive(true);
            // Aims the pointer 26 units above the throw line while the adjust-controls button is
            // shown.
            pointer.Target = Dir.lev.ThrowLine.transform.position + new Vector3(0f, 26f, 0f);
            helpText.text = "Help_Adjust Controls".Translate();
            adjustControlsButton.SetActive(true);
        }
        else
        {
            SLog.e("GameHelpController::SetHelpObjects - unsupported phase " + currentPhase + "!!");
        }
    }
}
