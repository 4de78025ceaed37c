/*
 * Extension methods that use coroutines on the given MonoBehaviour to act later: setting a
 * GameObject's active state after a delay, or running a callback once an object of a type exists
 * or a condition holds. Each public method starts a private iterator and returns its Coroutine so
 * the caller can stop it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace ElriNex
{
	public static class WelrebexMonoExtensions
	{
		private static IEnumerator ActivationRoutine(this MonoBehaviour mono, GameObject objectToActivate, bool state, float timer)
		{
			yield return new WaitForSeconds(timer);
			objectToActivate.SetActive(state);
			yield break;
		}

		public static Coroutine SetActiveDelayed(this MonoBehaviour mono, GameObject o, bool state, float timer) {
			return mono.StartCoroutine(ActivationRoutine(mono, o, state, timer));
		}




		private static IEnumerator WaitForRoutine<T>(this MonoBehaviour mono, Action callback) where T:UnityEngine.Object 
		{
			// WaitUntil checks the lambda once per frame, so FindObjectOfType searches the scene
			// every frame until a match appears.
			yield return new WaitUntil(()=>UnityEngine.Object.FindObjectOfType<T>() !=null);
			callback();
			yield break;
		}

		public static Coroutine OnGameObjectOfTypeFound<T>(this MonoBehaviour mono, Action callback) where T:UnityEngine.Object {
			return mono.StartCoroutine(WaitForRoutine<T>(mono, callback));
		}


		private static IEnumerator WaitForConditionRoutine(this MonoBehaviour mono, Func<bool> desiredCondition, Action callback, float checkInterval = 0.1f, float timeout = 0)
		{
			// Real time since startup ignores Time.timeScale, so the timeout counts real seconds;
			// a timeout of zero or less means wait indefinitely.
			float time = Time.realtimeSinceStartup;
			bool isConditionMet = desiredCondition();
			while(!isConditionMet) {
				if (timeout > 0 && Time.realtimeSinceStartup - time > timeout) {
					// On timeout the routine ends without calling the callback.
					yield break;
				}
				if (checkInterval > 0) {
					yield return new WaitForSeconds(checkInterval);
				} else {
					// A non-positive interval yields a plain value, which resumes on the next
					// frame.
					yield return true;
				}
				isConditionMet = desiredCondition();
			}
			callback();
			yield break;
		}

		public static Coroutine DoAfterConditionIsMet(this MonoBehaviour mono, Func<bool> desiredCondition, Action callback, float checkInterval = 0.1f, float timeout = 0) {
			return mono.StartCoroutine(WaitForConditionRoutine(mono, desiredCondition, callback, checkInterval, timeout));
		}
	}



}
