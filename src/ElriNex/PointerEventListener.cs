/*
 * Forwards Unity EventSystem pointer presses and releases on this object to the PressHandlers and
 * ReleaseHandlers delegates, which callers subscribe to with +=; while a delegate is null, its
 * event is ignored.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

namespace ElriNex
{
	public class PointerEventListener : MonoBehaviour 
	    , IPointerDownHandler
        , IPointerUpHandler
    {
        public Action PressHandlers;
        public Action ReleaseHandlers;
        #region IPointerDownHandler implementation

        public void OnPointerDown (PointerEventData eventData)
        {
            if (PressHandlers != null)
                PressHandlers();
        }

        #endregion

        #region IPointerUpHandler implementation

        public void OnPointerUp (PointerEventData eventData)
        {
            if (ReleaseHandlers != null)
                ReleaseHandlers();
        }

        #endregion
    }
}
