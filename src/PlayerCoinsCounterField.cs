/*
 * A coin counter that keeps its shown value across window instances and announces changes to its
 * target. OnEnable restarts counting from the static LastShownValue and starts a polling
 * coroutine. The target is set to Dir.acco.Coins in two cases: when the owning window finishes
 * moving in, or, once per second, while that window is idle. Whenever the new target differs from
 * the static PrevCountTarget, CountTargetChangedCallbacks receives the old and new values rounded
 * to integers.
 */
using UnityEngine;
using System.Collections;
using ElriNex;

public class PlayerCoinsCounterField : CounterField
{
    public delegate void TargetChangedHandler(int prevTarget, int newTarget);
    /// <summary>
    /// Static, so listeners such as the online start menu hear changes from whichever counter is
    /// currently enabled.
    /// </summary>
    public static TargetChangedHandler CountTargetChangedCallbacks;

    public static float LastShownValue { get; private set; }
    /// <summary>
    /// Static, so the next enabled counter compares against the last target any counter announced.
    /// </summary>
    private static float PrevCountTarget { get; set; }

    private WindowController _windowController;
    /// <summary>
    /// Prevents OnCounterUpdate from being added again when OnEnable runs a second time.
    /// </summary>
    private bool _callbacksRegistered = false;

    /// <summary>
    /// Lazily caches the WindowController found on this object's root transform.
    /// </summary>
    private WindowController OurWindowController {
        get {
            if (_windowController == null) {
                _windowController = transform.root.GetComponent<WindowController> ();
            }
            return _windowController;
        }
    }

    void OnEnable()
    {
        Init (LastShownValue);
        StartCoroutine (UpdateTargetRoutine ());
    }
    
    private void Init (float shownValue)
    {
        RegisterCallbacks ();
        base.Init (shownValue);

        OurWindowController.MoveCompleteHandlers += new WindowController.WindowEventHandler (OnMoveComplete);
    }

    private void RegisterCallbacks ()
    {
        if (!_callbacksRegistered) {
            CounterUpdatedCallbacks += OnCounterUpdate;
            _callbacksRegistered = true;
        }
    }
    
    private void OnCounterUpdate ()
    {
        // Stores the shown value in the static property, so the next enabled counter starts from
        // it instead of from zero.
        LastShownValue = ShownValue;
    }
    
    private void OnMoveComplete (WindowController wc)
    {
        // Reacts only when a move finishes during activation. A deactivating window keeps its
        // current target.
        if (OurWindowController.currentOperation == WindowController.WindowOperation.activating) {
            CountTarget = Dir.acco.Coins;
            if (CountTarget != PrevCountTarget) {
                if (CountTargetChangedCallbacks != null) {
                    CountTargetChangedCallbacks (Mathf.RoundToInt (PrevCountTarget), Mathf.RoundToInt (CountTarget));
                }
                PrevCountTarget = CountTarget;                
            }
        }
        else {
            // Note that we don't set CountTarget on "Deactivated" - in that case we continue with "Moving" phase
        }
    }

    private IEnumerator UpdateTargetRoutine ()
    {
        // Waits for one window move animation before polling starts.
        yield return new WaitForSeconds (OurWindowController.moveAnimationTime);
        while (true) {
            // Skipped while the window is moving, so changes are picked up only once the window
            // has settled.
            if (CountTarget != Dir.acco.Coins && OurWindowController.currentOperation == WindowController.WindowOperation.none) {
                CountTarget = Dir.acco.Coins;
                if (CountTarget != PrevCountTarget) {
                    if (CountTargetChangedCallbacks != null) {
                        CountTargetChangedCallbacks (Mathf.RoundToInt (PrevCountTarget), Mathf.RoundToInt (CountTarget));
                    }
                    PrevCountTarget = CountTarget;                
                }
            }

            yield return new WaitForSeconds (1f);
        }
    }
}
