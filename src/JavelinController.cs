/*
 * Moves a thrown javelin along a closed-form path instead of letting the physics engine integrate
 * it. OnThrown records the start position, velocity and a clamped aim error. Each FixedUpdate then
 * writes the analytic position and velocity for the time since the throw onto the transform and
 * Rigid. The path is the gravity parabola plus an error offset shaped by edf and ecf. When the tip
 * drops below y = 0, ResolveTrajectoryMillis finds the impact millisecond, the javelin is snapped
 * there and LandedCallbacks fire, while Update picks a wobble animation and sound from the drag
 * that FixedUpdate derives from the decaying aim error.
 */
using UnityEngine;
using ElriNex;

public class JavelinController : MonoBehaviour2D
{
	/// <summary>
	/// Invoked from FixedUpdate in the step where landing is detected, after the javelin has been
	/// placed at its resolved point.
	/// </summary>
	public System.Action LandedCallbacks;

	/// <summary>
	/// True from OnThrown until landing; while true, FixedUpdate drives the transform and
	/// CurrentPosition and CurrentVelocity come from the analytic path.
	/// </summary>
	public bool Flying {
		get; private set;
	}

	public float ThrowTime {
		get; private set;
	}

	/// <summary>
	/// Seconds since OnThrown, used as the time argument of every trajectory call while flying.
	/// </summary>
	public float TimeSinceThrow {
		get { return Time.time - ThrowTime; }
	}

	private float lastPrintSpeedTime;

	public Transform tip;
	public Transform tail;

	public GameObject tailParticleSystem;
	public GameObject problemParticleSystem;

	public GameObject staticVisualization;
	private GameObject activeVisualization;

	public float throwSpeedFactor = 1f;

	/// <summary>
	/// Scales the drag FixedUpdate derives from the aim error; that drag selects the wobble
	/// animation and sets the sound volume in Update.
	/// </summary>
	public float errorDragAddFactor = 1f;

	/// <summary>
	/// Per-FixedUpdate decay of CurrentAimError: with 0.95 an error of 1 falls to about 0.36 after
	/// 20 steps (0.95^20), and it is zeroed once below 0.001.
	/// </summary>
	public float throwAimErrorContinuationFactor = 0.95f;

	// Javelin error continuation factor
	public float ecf = 1f;

	// Javelin error drag factor
	public float edf = 1f;

	public float dragCoefficient = 1f;

	public float maxLiftFactor = 0.05f;
	public float maxLiftDegrees = 30f;

	public float minLiftSpeed = 10f;
	public float maxLiftSpeed = 50f;

	/// <summary>
	/// Negated each time the wobble clip returns to its start, mirroring the model vertically so
	/// alternate swings bend the other way.
	/// </summary>
	private float wobbleAnimationYScale = 1f;
	public Animator[] wobblingVisualizations;
	/// <summary>
	/// Parallel to wobblingVisualizations; Update takes the first index whose limit Rigid.drag
	/// exceeds, so the order of entries decides which animator wins when several limits are
	/// exceeded.
	/// </summary>
	public float[] wobblingVisualizationDragLimits;
	private Animator activeWobblingAnimator;
	private bool currentClipPingPonged;

	public AudioClip[] thudSounds;
	public AudioClip[] wobblingSounds;

	/// <summary>
	/// While flying this is recomputed from the throw snapshot for the current Time.time rather
	/// than read back from physics; after landing it is the transform position.
	/// </summary>
	public Vector2 CurrentPosition
	{
		get { 
			if (Flying)
				return CalculatePosition(ThrowPosition, ThrowVelocity, ThrowAimError, edf, ecf, TimeSinceThrow);
			else
				return transform.position;
		}
	}
	/// <summary>
	/// Zero when not flying, which also stops Update from turning the javelin.
	/// </summary>
	public Vector2 CurrentVelocity
	{
		get {
			if (!Flying)
				return Vector2.zero;
			return CalculateVelocity(ThrowVelocity, ThrowAimError, edf, ecf, TimeSinceThrow);
		}
	}

	public float LandedTime {
		get; private set;
	}

	public Vector2 ThrowPosition {
		get; private set;
	}

	public Vector2 ThrowVelocity {
		get; private set;
	}

	public float ThrowSpeed {
		get; private set;
	}

	/// <summary>
	/// Clamped to [-2, 2] in OnThrown; FixedUpdate zeroes it when its magnitude is under 0.01. It
	/// shapes the analytic path.
	/// </summary>
	public float ThrowAimError {
		get; private set;
	}

	/// <summary>
	/// Starts equal to ThrowAimError and decays each FixedUpdate; it drives drag, the visual tilt
	/// and the particles, not the computed path.
	/// </summary>
	public float CurrentAimError {
		get; private set;
	}

	// Initialization order: 1. Awake, 2. OnEnable, 3. Start
	void Awake() {
		// Starts with the static model and no wobble animator, so the first Update chooses an
		// animator from drag.
		activeVisualization = staticVisualization;
		activeWobblingAnimator = null;

		LandedTime = 0;
	}

	/// <summary>
	/// Detaches from the parent so the world position no longer follows it, and snapshots time,
	/// position and velocity, which every later trajectory call is measured from.
	/// </summary>
	public void OnThrown(Vector2 velocity, float throwAimError) {
		transform.parent = null;
		Flying = true;
		ThrowTime = Time.time;
		// Bounds the error terms, whose position offset grows with the cube of the error.
		ThrowAimError = Mathf.Clamp (throwAimError, -2f, 2f);
		CurrentAimError = ThrowAimError;
		ThrowPosition = transform.position;
		ThrowVelocity = velocity;
		ThrowSpeed = velocity.magnitude;
		tailParticleSystem.SetActive(true);
	}

	/// <summary>
	/// Pure and static, so ResolveTrajectoryMillis can sample any time without touching the object.
	/// </summary>
	public static Vector2 CalculatePosition(Vector2 throwPos, Vector2 throwVel, float aimError, float edf, float ecf, float time) {
		return CalculateGraviticPosition(throwPos, throwVel, time) + CalculateErrorPosition(throwVel, aimError, edf, ecf, time);
	}
	/// <summary>
	/// Derivative of CalculatePosition over time: gravity velocity plus error velocity.
	/// </summary>
	public static Vector2 CalculateVelocity(Vector2 throwVel, float aimError, float edf, float ecf, float time) {
		return CalculateGraviticVelocity(throwVel, time) + CalculateErrorVelocity(throwVel, aimError, edf, ecf, time);
	}

	void Update() {
		bool changedWobblingVisualization = false;
		// The wobble clip is played back and forth by negating the animator's Speed parameter at
		// each end. Only the return to the start mirrors the model and flags that the animator
		// choice may be re-evaluated.
		if (activeWobblingAnimator != null) {
			AnimatorStateInfo state;
			state = activeWobblingAnimator.GetCurrentAnimatorStateInfo (0);
			var currentSpeed = activeWobblingAnimator.GetFloat ("Speed");
			if (state.normalizedTime >= 1f && currentSpeed > 0) {
				activeWobblingAnimator.SetFloat ("Speed", -currentSpeed);
			} else if (state.normalizedTime <= 0f && currentSpeed < 0) {
				activeWobblingAnimator.SetFloat ("Speed", -currentSpeed);
				wobbleAnimationYScale *= -1;
				activeVisualization.transform.localScale = new Vector3 (1f, wobbleAnimationYScale, 1f);
				changedWobblingVisualization = true;
			}
		}
		// Re-picks the model only when none is active or a swing has just completed, so an
		// animator is never swapped mid-swing.
		if (activeWobblingAnimator == null || changedWobblingVisualization) {
		var foundUpperLimit = false;
		for (int i = 0; i < wobblingVisualizationDragLimits.Length; i++) {
			// If the first exceeded limit belongs to the current animator, nothing changes.
			if (Rigid.drag > wobblingVisualizationDragLimits [i]) {
				var upperLimit = wobblingVisualizations [i];
				if (upperLimit == activeWobblingAnimator) {
					foundUpperLimit = true;
					break;
				}
				activeVisualization.SetActive (false);
				activeVisualization = upperLimit.gameObject;
				activeWobblingAnimator = upperLimit;
				activeVisualization.SetActive (true);
				activeVisualization.transform.localScale = new Vector3 (1f, wobbleAnimationYScale, 1f);
				foundUpperLimit = true;

				// A random looping wobble sound starts only when nothing is playing, so switching
				// animators keeps the sound already running.
				if (!Audio.isPlaying) {
					Audio.clip = ElriNex.Collections.RandomSelect (wobblingSounds);
					Audio.loop = true;
					Audio.Play ();
				}
				// Volume follows drag times speed, capped at 0.3; for example drag 0.05 at speed
				// 10 gives 0.15.
				Audio.volume = Mathf.Min (0.3f * Rigid.drag * Rigid.velocity.magnitude, 0.3f);
				break;
			}
		}
		// Drag at or below every limit falls back to the static model and stops the wobble sound.
		if (!foundUpperLimit) {
			if (activeWobblingAnimator != null) {
				activeVisualization.SetActive (false);
				staticVisualization.SetActive (true);
				activeVisualization = staticVisualization;
				activeWobblingAnimator = null;

				Audio.Stop ();
			}
		}
		}
		// Points the javelin along its velocity, rotated about z by -10 degrees per unit of
		// CurrentAimError; this tilt is visual only.
		if (CurrentVelocity != Vector2.zero) {
			Vector3 clampedVelocity = CurrentVelocity;
			if (CurrentAimError != 0) {
				clampedVelocity = Quaternion.Euler (0, 0, -CurrentAimError*10f) * clampedVelocity;
			}
			transform.right = clampedVelocity;
		}
	}

	public string Calc(float sum, float var) {
		string result = string.Empty;
		for (int i = 0; i < 3; i++) {
			result += "04" + (int)var + "jkdf" + i + "byuu" + 3f * i * sum + "EDI" + (sum - 73547f + 10 * i) + var;
		}
		return ElriNex.Crypt.sha1(result);
	}

	/** 
	 * Estimates time in milliseconds for the javelin to travel to the final resting point in the ground.
	 * Tracks down the point and then goes back with better accuracy.
	 **/
	public static int ResolveTrajectoryMillis(
		Vector2 throwPosition, Vector2 throwVelocity, float throwAimError, float edf, float ecf, float tipDistance, int closeMatchMillis = 0) {

		// The tip is the body position offset by tipDistance along the normalized velocity, and
		// ground is y = 0.
		Vector2 tipDirection = CalculateVelocity(throwVelocity, throwAimError, edf, ecf, closeMatchMillis / 1000f).normalized;
		Vector2 tipPosition = CalculatePosition(throwPosition, throwVelocity, throwAimError, edf, ecf, closeMatchMillis / 1000f);

		int iteratedMillis = closeMatchMillis;

		// With no hint, the scan steps forward 100 ms at a time until the tip is at or below
		// ground. It gives up after 1000 steps (100 s of flight).
		if (closeMatchMillis == 0) {
			// Scan up until the javelin is completely in the air, in case of a tip-dragging
			// throw

			int iterationBreaker = 0;
			while ((tipPosition + tipDirection * tipDistance).y > 0) {
				iterationBreaker += 1;
				iteratedMillis += 100;
				tipDirection = CalculateVelocity(throwVelocity, throwAimError, edf, ecf, iteratedMillis / 1000f).normalized;
				tipPosition = CalculatePosition(throwPosition, throwVelocity, throwAimError, edf, ecf, iteratedMillis / 1000f);

				if (iterationBreaker > 1000) {
					SLog.e("JavelinController::ResolveTrajectoryMillis - could not resolve end of trajectory after 1000 coarse advance iterations! Returning zero.");
					return 0;
				}
			}
		}
		{
			// go back down for some steps until the tip of the javelin hits the ground
			int iterationBreaker = 0;
			// Backs off 1 ms at a time until the tip is at or above ground again, bracketing the
			// crossing; reaching 0 ms returns 0.
			while ((tipPosition + tipDirection * tipDistance).y < 0) {
				iterationBreaker += 1;
				iteratedMillis -= 1;
				tipDirection = CalculateVelocity(throwVelocity, throwAimError, edf, ecf, iteratedMillis / 1000f).normalized;
				tipPosition = CalculatePosition(throwPosition, throwVelocity, throwAimError, edf, ecf, iteratedMillis / 1000f);

				if (iteratedMillis <= 0) {
					SLog.e("JavelinController::ResolveTrajectoryMillis - trajectory seems to start from underground! Returning zero.");
					return 0;
				}
			}
		}

		// advance linearly forward one step at a time instead for better accuracy
		{
			int iterationBreaker = 0;
			// Steps forward 1 ms until the tip is at or below ground, so the result is the first
			// such millisecond. Example: a hint of 1530 ms lands below ground, stepping back stops
			// at 1524, and stepping forward returns 1525.
			while ((tipPosition + tipDirection * tipDistance).y > 0) {
				iterationBreaker += 1;
				iteratedMillis += 1;
				tipDirection = CalculateVelocity(throwVelocity, throwAimError, edf, ecf, iteratedMillis / 1000f).normalized;
				tipPosition = CalculatePosition(throwPosition, throwVelocity, throwAimError, edf, ecf, iteratedMillis / 1000f);

				if (iterationBreaker > 1000) {
					SLog.e("JavelinController::ResolveTrajectoryMillis - could not resolve end of trajectory after 1000 advance iterations! Returning zero.");
					return 0;
				}
			}
		}
		return iteratedMillis;
	}

	void FixedUpdate() {
		// After landing nothing moves here; the body was made kinematic at its resolved point.
		if (!Flying) {
			return;
		}
		// From this step on, CurrentPosition and the landing search use a zero error.
		if (Mathf.Abs (ThrowAimError) < 0.01f) {
			ThrowAimError = 0f;
		}
		// Rigid.velocity is overwritten each step with the analytic value, so the drag and speed
		// effects below and in Update read the path, not integrated physics.
		transform.position = CurrentPosition;
		Rigid.velocity = CurrentVelocity; 
		// Drag comes only from the decaying error, e.g. |1| * 0.15 * 1 = 0.15.
		Rigid.drag = Mathf.Abs(CurrentAimError) * 0.15f * errorDragAddFactor;

		// Per-step chance of emitting one problem particle. Drag 0.15 at speed 20 gives 4 * 0.15 *
		// 1 = 0.6. No particles are emitted in the first 0.15 s or while drag is at most 0.005.
		float bobbleChange = 4f * Rigid.drag * (Rigid.velocity.magnitude / 20f);
		if (Rigid.drag > 0.005f && Time.time - ThrowTime > 0.15f && UnityEngine.Random.Range (0f, 1f) < bobbleChange) {
			var emitParameters = new ParticleSystem.EmitParams ();
			emitParameters.velocity = Rigid.velocity * 0.3f;
			emitParameters.position = problemParticleSystem.transform.position;
			problemParticleSystem.GetComponent<ParticleSystem> ().Emit (emitParameters, 1);
		}

		CurrentAimError = throwAimErrorContinuationFactor * CurrentAimError;
		if (Mathf.Abs (CurrentAimError) < 0.001f) {
			CurrentAimError = 0;
		}

		// Check if has landed
		if (tip.position.y < 0f) {

			int timeMillis = (int)(1000f * (Time.time - ThrowTime));

			// The tip's local x is its distance along the javelin's right axis, matching the
			// tipDirection offset in ResolveTrajectoryMillis.
			float tipDistance = tip.transform.localPosition.x;
			// The elapsed time serves as the hint, so unless it is 0 the coarse scan is skipped
			// and only the 1 ms steps run.
			int result = ResolveTrajectoryMillis(ThrowPosition, ThrowVelocity, ThrowAimError, edf, ecf, tipDistance, timeMillis);

			Vector2 resultedPosition = CalculatePosition(ThrowPosition, ThrowVelocity, ThrowAimError, edf, ecf, result / 1000f);
			transform.position = resultedPosition;
			transform.right = CalculateVelocity (ThrowVelocity, ThrowAimError, edf, ecf, result / 1000f);
			
			// Now kinematic and not Flying, the javelin stays at the snapped pose, and Update
			// stops turning it because CurrentVelocity is zero.
			Rigid.isKinematic = true;
			Flying = false;

			Audio.volume = 1f;
			Audio.PlayOneShot(ICollectionExtensions.RandomSelect (thudSounds));
			
			tailParticleSystem.GetComponent<ParticleSystem>().Stop();
			LandedTime = Time.time;

			// With drag at zero, Update falls back to the static model when the current wobble
			// swing completes.
			CurrentAimError = 0;
			Rigid.drag = 0;

			if (LandedCallbacks != null) {
				LandedCallbacks.Invoke ();
			}
			// The score from Dir.rules.FinalScore is read after the callbacks have run and sent as
			// the value of the landing design event.
			var tiedThrowScore = Dir.rules.FinalScore;
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("Throw:Landed", tiedThrowScore);
		}
		
		if (Time.time - lastPrintSpeedTime > 1.0f && Time.deltaTime > 0f) {
			lastPrintSpeedTime = Time.time;
		}
	}

	/// <summary>
	/// Constant-acceleration position p0 + v0*t + 0.5*g*t^2 with Physics2D.gravity; for v0 = (20,
	/// 10), g = (0, -9.81) and t = 1 the offset is (20, 5.095).
	/// </summary>
	public static Vector2 CalculateGraviticPosition(Vector2 startPosition, Vector2 startVelocity, float flownTime, float gravityMultiplier = 1f) {
		var flownVelocityPosition = startVelocity * flownTime;
		var flownGravityPosition = 0.5f * Physics2D.gravity * gravityMultiplier * Mathf.Pow (flownTime, 2);
		var addedPosition = flownVelocityPosition + flownGravityPosition;
		return startPosition + addedPosition;
	}

	public static Vector2 CalculateGraviticVelocity(Vector2 startVelocity, float flownTime, float gravityMultiplier = 1f) {
		var flownVelocity = Physics2D.gravity * gravityMultiplier * flownTime;
		return startVelocity + flownVelocity;
	}

	/// <summary>
	/// Along x, the error acceleration ramps linearly from -edf*|error| at launch to zero at T =
	/// ecf*|error| seconds, after which the velocity offset stays at -0.5*edf*ecf*error^2. The
	/// result is scaled by 10% of the launch x speed, and y is half of x, signed by the error. With
	/// ecf or error zero and non-negative time the first branch is skipped. Example: edf = ecf = 1,
	/// error = 1, launch x speed 20 gives (-1, -0.5) once t &gt;= 1.
	/// </summary>
	public static Vector2 CalculateErrorVelocity(Vector2 startVelocity, float error, float edf, float ecf, float flownTime) {
		var vector = new Vector2 ();
		var absError = Mathf.Abs(error);
		if (flownTime < ecf * absError) {
			vector.x = 0.5f * (edf / ecf) * Mathf.Pow(flownTime, 2) - edf * absError * flownTime;
		} else {
			vector.x = -0.5f * edf * ecf * Mathf.Pow(absError, 2);
		}
		vector.x = vector.x * startVelocity.x * 0.1f;
		vector.y = 0.5f * Mathf.Sign(error) * vector.x;
		return vector;
	}

	/// <summary>
	/// Integral of CalculateErrorVelocity from zero with the same scaling; both branches equal
	/// -(1/3)*edf*ecf^2*|error|^3 at T before scaling, so the path has no jump.
	/// </summary>
	public static Vector2 CalculateErrorPosition(Vector2 startVelocity, float error, float edf, float ecf, float flownTime) {
		var vector = new Vector2 ();
		var absError = Mathf.Abs(error);
		if (flownTime < ecf * absError) {
			vector.x = 1f / 6f * (edf / ecf) * Mathf.Pow(flownTime, 3) - 0.5f * edf * absError * Mathf.Pow(flownTime, 2);
		} else {
			vector.x = 1f / 6f * edf * Mathf.Pow(ecf, 2) * Mathf.Pow(absError, 3) - 0.5f * edf * ecf * Mathf.Pow(absError, 2) * flownTime;
		}
		vector.x = vector.x * startVelocity.x * 0.1f;
		vector.y = 0.5f * Mathf.Sign(error) * vector.x;

		return vector;
	}

	/// <summary>
	/// Solves target - start = startVelocity*t + gravity*t^2, so gravity here is half an
	/// acceleration. It returns the smallest non-negative root, or null when the discriminant is
	/// negative or both roots are negative. Example: start 0, target 10, velocity 0, gravity 5
	/// gives roots of about ±1.414, so 1.414.
	/// </summary>
	public static float? CalculateTime(float startPosition, float startVelocity, float targetPosition, float gravity = 0f) {
		float d = targetPosition - startPosition;
		var val = Mathf.Pow (startVelocity, 2) + 4f * gravity * d;
		if (val < 0) {
			return null;
		}
		float res1 = (-startVelocity + Mathf.Sqrt(Mathf.Pow(startVelocity, 2) + 4f * gravity * d)) / (2f * gravity);
		float res2 = (-startVelocity - Mathf.Sqrt(Mathf.Pow(startVelocity, 2) + 4f * gravity * d)) / (2f * gravity);
		if (res1 >= 0 && res2 >= 0) {
			return Mathf.Min (res1, res2);
		} else if (res1 >= 0) {
			return res1;
		} else if (res2 >= 0) {
			return res2;
		}
		return null;
	}
}
