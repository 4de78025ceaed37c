using UnityEngine;
using System.Collections;

namespace ElriNex
{
    /// <summary>
    /// Controls the moving of a single window GUI object along with its
    /// children (or children on a specific moveWindow).
    /// </summary>
    public class WindowController : MonoBehaviour
    {
        public delegate void WindowEventHandler( WindowController window );

        /* The representative(s) of the window that is being moved. If the windowController is attached
         * to a GUI element to be moved, then this value is left empty or set to this.gameObject. */
        public GameObject moveWindow = null;

        // Controls animation time. Window position is usually set(activated) or moved(deactivated)
        // in this time span.
        public float moveAnimationTime = 0.5f;
        
        // Target position this window should have inactivated, same inactivation point used as starting
        // point for activation.
        public Vector3 inactivatedTargetPosition;

        // If set to true, reverses the inactivatedTargetPosition on the start activation position.
        public bool activateFromReverseDirection = false;

        // Target position this window has when activated.
        public Vector3 activatedTargetPosition;
        
        // If true, coordinates are normalized between 0..1 for the screen.
        public bool normalizedPositions = false;
        
        // Called when a window is moved.
        public WindowEventHandler MoveCompleteHandlers;
        
        // Move window target
        [HideInInspector]
        public Vector3 latestMoveTarget;
        
        // Window operation
        [HideInInspector]
        public WindowOperation currentOperation = WindowOperation.none;
        public enum WindowOperation { none, activating, deactivating };

        // The latest started window move routine.
        private Coroutine moveRoutine = null;

        /* Gets the object that signifies the window (moveWindow or this.gameObject if moveWindow is not set). */
        public GameObject MoveObject
        {
            get
            {
                // A UnityEngine.Object that has been destroyed compares equal to null, so a
                // destroyed moveWindow falls back to this object.
                return this.moveWindow == null ? this.gameObject : this.moveWindow;
            }
        }

        /* Gets the inactivation place position. */
        public Vector3 InactivatedTargetPosition
        {
            get
            {
                // Normalized positions scale x and y by the screen size in pixels; z is kept. For
                // example, 0.5 on a 1920-wide screen gives 960.
                if ( this.normalizedPositions )
                    return new Vector3( this.inactivatedTargetPosition.x * Screen.width,
                                        this.inactivatedTargetPosition.y * Screen.height,
                                        this.inactivatedTargetPosition.z );

                return this.inactivatedTargetPosition;
            }
        }
        
        /* Gets the activated target position. */
        public Vector3 ActivatedTargetPosition
        {
            get
            {
                if ( this.normalizedPositions )
                    return new Vector3( this.activatedTargetPosition.x * Screen.width,
                                        this.activatedTargetPosition.y * Screen.height,
                                        this.activatedTargetPosition.z );

                return this.activatedTargetPosition;
            }
        }
        
        /* Gets the position that this window should have at the start of activation routine. Window
         * is always being inactivated to InactivateTargetPosition position only. */
        public Vector3 ActivateStartPosition
        {
            get
            {
                // Reversing negates all three axes of the scaled position, so for example (800, 0,
                // 0) starts activation from (-800, 0, 0).
                if ( this.activateFromReverseDirection )
                    return -this.InactivatedTargetPosition;
                
                return this.InactivatedTargetPosition;
            }
        }

        /* Moves the specified window from one point to another with specific animation time.*/
        public void MoveWindow( Vector3 fromPoint,
                                Vector3 toPoint,
                                bool windowRemainsActive,
                                float animationTime,
                                bool localCoordinates = true,
                                Hashtable iTweenParams = null)
        {
            // Ensure we are active
            if ( !this.gameObject.activeInHierarchy )
                this.gameObject.SetActive( true );

            // We have to adjust the normalized positions to 0..1 value.
            Vector3 adjustedFromPosition = fromPoint;
            Vector3 adjustedToPosition = toPoint;
            if ( this.normalizedPositions )
            {
                adjustedFromPosition = new Vector3( fromPoint.x * Screen.width,
                                                    fromPoint.y * Screen.height,
                                                    fromPoint.z );

                adjustedToPosition = new Vector3( toPoint.x * Screen.width,
                                                  toPoint.y * Screen.height,
                                                  toPoint.z );
            }
                        
            // Set the initial position of window
            if ( localCoordinates )
                this.MoveObject.transform.localPosition = adjustedFromPosition;
            else
                this.MoveObject.transform.position = adjustedFromPosition;

            // Start the animation of window move.
            this.latestMoveTarget = adjustedToPosition;
            this.moveRoutine = this.StartCoroutine( this.MoveWindowRoutine( adjustedFromPosition,
                                                         adjustedToPosition,
                                                         windowRemainsActive,
                                                         animationTime,
                                                         localCoordinates,
                                                         iTweenParams ) );
        }
        
        // The window animatin routine, simple uses iTween to animate the window.
        private IEnumerator MoveWindowRoutine( Vector3 fromPoint,
                                               Vector3 toPoint,
                                               bool windowRemainsActive,
                                               float animationTime,
                                               bool localCoordinates = true,
                                               Hashtable iTweenParams = null )
        {
            // Stop earlier move on this gameobject if ongoing
            iTween.Stop( this.gameObject );
            
            // Set operation type
            this.currentOperation = windowRemainsActive ? WindowOperation.activating : WindowOperation.deactivating;
                
            // Delay one frame for a smooth transition.
            yield return true;
            
            // And also delay one more frame for a smooth transition of start position.
            yield return true;
            
            // Ensure that this didn't get called by an old window routine.
            if ( this.latestMoveTarget != toPoint )
                yield break;
            
            // Get the go to move
            GameObject moveObject = this.moveWindow == null ? this.gameObject : this.moveWindow;
            
            // Set the from point again since it might have chanced.
            if ( localCoordinates )
                moveObject.transform.localPosition = fromPoint;
            else
                moveObject.transform.position = fromPoint;

            // Start the animation
            Hashtable finalMoveParams = new Hashtable();
            finalMoveParams.Add( "name", "MoveWindow_" + this.name );
            
            finalMoveParams.Add( "position", toPoint );
            finalMoveParams.Add( "time", animationTime );
            finalMoveParams.Add( "islocal", localCoordinates );
            // Ignoring time scale, together with the realtime wait below, keeps windows moving
            // while the game is paused.
            finalMoveParams.Add( "ignoretimescale", true );

            // Attach additional iTween parameters to move window if any.
            if ( iTweenParams != null )
            {
                foreach ( string key in iTweenParams.Keys )
                    finalMoveParams[ key ] = iTweenParams[ key ];
            }
                
            iTween.MoveTo( moveObject, finalMoveParams );
            
            // Wait for movement to complete, have to do this manually
            // because iTween would call above MoveWindow again on the same object
            // and would messup the ongoing animation due to internal check in MoveWindow.
            float moveStartTime = Time.realtimeSinceStartup;
            // Completion depends on elapsed real time, not on iTween finishing, so changing "time"
            // through iTweenParams does not change when the callback fires.
            while ( Time.realtimeSinceStartup - moveStartTime < animationTime )
                yield return true;
            
            // Callback that the window move was complete.
            this.OnMoveWindowComplete();
        }
        
        // Called by MoveWindowComplete to invoke all callbacks.
        private void OnMoveWindowComplete()
        {
            // Didn't we get deactivated?
            if ( this.currentOperation == WindowOperation.deactivating )
                this.gameObject.SetActive( false );
                            
            // local callback?
            if ( this.MoveCompleteHandlers != null )
                this.MoveCompleteHandlers( this );

            // We are done now, no operation going on.
            this.currentOperation = WindowOperation.none;
        }
        
        /* Activates the window. */
        public virtual void ActivateWindow()
        {
            // Activation restarts unless an activation is already in progress on an active window;
            // a window that is deactivating is turned around.
            if ( !this.gameObject.activeInHierarchy || this.currentOperation != WindowOperation.activating )
            {
                this.gameObject.SetActive( true );
                this.currentOperation = WindowOperation.activating;

                // Set activation position, Vector.zero by default!
                this.MoveObject.transform.localPosition = this.ActivateStartPosition;
                
                // Stop any ongoing Hide operation
                if ( this.moveRoutine != null )
                    this.StopCoroutine( this.moveRoutine );

                // Move the window to initial position (it will not be activated immediately)
                this.latestMoveTarget = this.ActivatedTargetPosition;
                this.moveRoutine = this.StartCoroutine( this.MoveWindowRoutine( this.ActivateStartPosition,
                                                             this.ActivatedTargetPosition,
                                                             true,
                                                             this.moveAnimationTime ) );
            }
        }
        
        /* Deactivates the window. */
        public virtual void DeactivateWindow()
        {
            if ( this.gameObject.activeInHierarchy && this.currentOperation != WindowOperation.deactivating )
            {
                // A deactivation starts from wherever the window currently is, so interrupting an
                // activation midway does not jump it.
                Vector3 currentPosition = this.moveWindow == null ? this.transform.localPosition : this.moveWindow.transform.localPosition;
                
                // Stop any ongoing Show operation
                if ( this.moveRoutine != null )
                    this.StopCoroutine( this.moveRoutine );
                    
                this.currentOperation = WindowOperation.deactivating;
                // Deactivation always goes to the inactivated position and never to its reverse.
                this.latestMoveTarget = this.InactivatedTargetPosition;
                this.moveRoutine = this.StartCoroutine( this.MoveWindowRoutine( currentPosition,
                                                             this.InactivatedTargetPosition,
                                                             false,
                                                             this.moveAnimationTime ) );
            }
        }
        
        /* Resets the window position to given point. */
        public void SetPosition( Vector3 position, bool localCoordinates = true )
        {
            GameObject moveObject = this.moveWindow == null ? this.gameObject : this.moveWindow;
            if ( localCoordinates )
                moveObject.transform.localPosition = position;
            else
                moveObject.transform.position = position;
        }
    }
}
