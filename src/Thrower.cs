/*
 * Drives a javelin thrower through the phases reported by Dir.rules: standing with the javelin
 * swinging, running by alternating foot taps, aiming, throwing and overstepping. Update checks
 * whether the thrower is on the ground and runs the logic for the current phase. FixedUpdate
 * consumes the step-button flags, applies run impulses and tracks run speed. Presses arrive as
 * public flags set by the button handlers or by SimulateInput, which replays a recorded throw by
 * setting the same flags at the recorded moments. At the throw, UpdateAiming turns run speed plus
 * level, equipment, special-mode and luck bonuses into a soft-capped velocity for the javelin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

public class Thrower : MonoBehaviour2D
{
	/// <summary>
	/// Rule for the next tap: Any accepts either step button, Right and Left accept only the
	/// matching one.
	/// </summary>
	public enum Foot
	{
		Any,
		Right,
		Left,
	}

	//Fired once, when throw is started
	public Action StartRunningCallbacks;
	//Fired once when throw button is activated
	public Action StartAimingCallbacks;
	//Fired once when throw is triggered by player
	public Action ThrowCallbacks;

	public string throwerId;
	public int costCoins;
	public Sprite buyMenuPose;
	public Sprite wonPose;
	public Sprite lostPose;
	public Sprite runPose;
	public Sprite strengthPose;
	public AudioClip[] strengthTrainingSounds;
	public AudioClip[] speedTrainingSounds;

	public float constantTestThrowSpeed;

	/// <summary>
	/// Set each frame by a linecast to GroundCheck; FixedUpdate clears it after a run impulse so
	/// one landing yields at most one impulse.
	/// </summary>
	private bool grounded;
	private Vector3 groundedPosition;
	/// <summary>
	/// Time of the latest landing; a tap's timing quality is measured from here.
	/// </summary>
	private float groundedTime;
	/// <summary>
	/// Time of the last accepted tap; zero means the run has not begun, so the next accepted tap
	/// sets runStartTime. UpdateRunning uses it to pick loud step sounds.
	/// </summary>
	private float lastRunningSuccessTime;
	private float lastStepSoundPlayTime;
	private Vector3 previousPosition;

	//This ratio determines how fast Thrower's run speed converts to throw speed
	public float runToThrowSpeedFactor = 1.4f;
	//This term determines whether you will want to start running just after releasing
	//throw button or sometime later. Small value means that you want to throw just as
	//soon as possible (like a single tap-hold-release). Large value means that you
	//want to start running for like 0.5s and then press throw button when the javelin
	//is at its highest angle. Currently the javelin's highest angle is 80 degrees
	//and the speed difference between 80 and 10 (start) degrees is ~2m/s, meaning
	//that this value should be ~2 if you jut want to throw when javelin's angle is 10 degrees.
	public float staticThrowSpeed = 12.0f;

	public Animator runAnimator;
	public Animator shoesRunAnimator;

	public GameObject aimVisualization;
	public GameObject aimShoesVisualization;
	public GameObject throwVisualization;
	public GameObject throwShoesVisualization;
	public AudioClip[] loudStepSounds;
	public AudioClip[] silentStepSounds;
	public AudioClip[] bunnyStepSounds;
	public AudioClip[] slidingSounds;
	public AudioClip[] hyperThrowGrunts;
	public AudioClip[] superThrowGrunts;
	public AudioClip[] fairThrowGrunts;
	public AudioClip[] poorThrowGrunts;
	public AudioClip[] happyGrunts;
	public AudioClip[] rageBackgroundLoops;
	public AudioClip[] zenBackgroundLoops;
	public AudioClip[] bunnyBackgroundLoops;
	public AudioSource specialThrowBackgroundAudioSource;
	//Run animation speed is the current run speed divided by this value.
	public float runAnimationCycleMeters = 1.0f;

	//When javelin speed is above HyperThrowVelocityLimit, comically loud grunt is played when throwing
	public float hyperThrowVelocityLimit = 33.0f;
	public float superThrowVelocityLimit = 25.0f;
	public float fairThrowVelocityLimit = 17.5f;

	//These atteach point are used to physically attach javelin to the Thrower, when its running,
	//so that javelin moves along Thrower.
	public GameObject javelinAttachPointRunning;
	public GameObject javelinAttachPointAiming;
	public ParticleSystem bunnyParticleSystem;

	private float runStartTime;
	/// <summary>
	/// Horizontal rigidbody velocity copied in FixedUpdate during Starting and Running; it is the
	/// base of the throw speed.
	/// </summary>
	private float currentRunSpeed;

	public float moveForce = 365f;
	public int maxStrengthLevel = 20;
	public int maxSpeedLevel = 20;

	/// <summary>
	/// Signed horizontal offset from the throw start line when aiming began, positive to the right
	/// of it.
	/// </summary>
	private float throwAimError;

	/// <summary>
	/// Moving average of travel speed per physics step, 85% previous value and 15% newest sample,
	/// saved in the throw record.
	/// </summary>
	private float weighedAvgRunSpeed;
	private float lastDP;
	private float lastDT;
	private Vector3 posLastFrame;
	private Vector3 aimStartPos;
	private float aimStartTime;

	// Basically extra luck when throwing.
	public float maxLuckFactor = 0.02f; // 2% luck

	public AntiXiitFloat SuperSkill;
	public AntiXiitInt StrengthLevel;
	public AntiXiitInt SpeedLevel;

	//Minimum amount of throws before special throw is even achievable.
	public int minThrowsBetweenRage = 1;
	public int minThrowsBetweenBunny = 1;

	//Probability [0...1] of special throw advancing to actually activate the special throw.
	//So intention of special throw is first determined by its probability, and afterwards
	//if it should be executed according to its probability.
	public float rageThrowProbability = 1;
	public float zenThrowProbability = 1;
	public float bunnyThrowProbability = 1;

	//Maximum help received by rage throw when runspeed is 0
	public float maxRageFactor = 2;
	//This is the factor that determines rage help as functin of run speed.
	//At this runspeed the rage help reduces to minimum. Rage helps more
	//when thrower is slow (because that leads to less throw speed).
	public float minRageFactor = 1.03f;
	public float minRageFactorThrowSpeed = 35;
	private float lastRunSpeedLogTime;

	private bool rageThrow = false;
	private bool zenThrow = false;
	private bool bunnyThrow = false;

	public ParticleSystem rageParticleSystem;

	private float equipmentRunImproveFactor = 0;
	private float equipmentThrowImproveFactor = 0;
	private float equipmentAccuracyImproveFactor = 0;

	/// <summary>
	/// Non-null while a recorded throw is replayed; it disables Space input and lets SimulateInput
	/// drive the button flags.
	/// </summary>
	private CompetitionThrowRecord simulatedThrow;
	/// <summary>
	/// Zero means the replay clock has not started; SimulateInput stamps its first call time here.
	/// </summary>
	private float simulationStartTime;
	private int simulationTapIndex;
	private bool simulationThrowbuttonPressed;
	private bool simulationThrowbuttonReleased;
	private Foot simulationNextSuccessFoot;

	/// <summary>
	/// Set by the button handlers or SimulateInput, then consumed and cleared by the phase updates.
	/// </summary>
	public bool throwButtonPressed;
	public bool throwButtonReleased;
	/// <summary>
	/// Consumed and cleared once per FixedUpdate.
	/// </summary>
	public bool leftStepButtonPressed;
	public bool rightStepButtonPressed;

	private bool callbacksRegistered;

	/// <summary>
	/// The flag lets OnDestroy unsubscribe only if this subscription was made.
	/// </summary>
	public void RegisterCallbacks()
	{
		Dir.rules.FinalScoreCallbacks += OnFinalScore;
		callbacksRegistered = true;
	}

	private void OnDestroy()
	{
		if (callbacksRegistered)
		{
			Dir.rules.FinalScoreCallbacks -= OnFinalScore;
		}
	}

	/// <summary>
	/// Expected foot for the next tap, advanced by FixedUpdate after each accepted tap.
	/// </summary>
	public Thrower.Foot NextRunFoot { get; private set; }

	private Transform _groundCheck;
	/// <summary>
	/// Finds the child named "groundCheck" on first use and caches it; Update's linecast ends at
	/// its position.
	/// </summary>
	public Transform GroundCheck
	{
		get
		{
			if (_groundCheck == null)
			{
				_groundCheck = transform.Find("groundCheck");
			}
			return _groundCheck;
		}
	}

	public string Description { get { return OurTools.Translate("Thrower " + throwerId + " Description"); } }

	/// <summary>
	/// Special-mode prices are fixed shares of costCoins truncated toward zero: with costCoins
	/// 1000, rage costs 500, bunny 750 and zen 1000.
	/// </summary>
	public int GetRagePrice()
	{
		return (int)(costCoins * (1.0f / 2.0f));
	}

	public int GetBunnyPrice()
	{
		return (int)(costCoins * (3.0f / 4.0f));
	}

	public int GetZenPrice()
	{
		return (int)(costCoins * (4.0f / 4.0f));
	}

	/// <summary>
	/// Each level above 1 adds 15% of costCoins, truncated: costCoins 1000 and level 3 give 1000 ×
	/// 0.15 × 2 = 300, and level 1 costs nothing. Speed uses the same formula.
	/// </summary>
	public int GetStrengthPrice(int level)
	{
		return (int)(costCoins * (3.0f / 20.0f) * (level - 1));
	}

	public int GetSpeedPrice(int level)
	{
		return (int)(costCoins * (3.0f / 20.0f) * (level - 1));
	}

	public float GetCurrentRunSpeed()
	{
		return currentRunSpeed;
	}

	public bool IsLevelUpPossible()
	{
		// True while any upgrade remains for this owned thrower: speed or strength below its
		// maximum, or rage or zen not yet active.
		Dictionary<string, object> throwerData = Dir.acco.OwnedThrowers[throwerId];
		int speedLevel = Dir.acco.ThrowerSpeed(throwerData);
		int strengthLevel = Dir.acco.ThrowerStrength(throwerData);
		bool rageActive = Dir.acco.ThrowerRageActive(throwerData);
		bool zenActive = Dir.acco.ThrowerZenActive(throwerData);

		bool levelingPossible = speedLevel < maxSpeedLevel ||
									strengthLevel < maxStrengthLevel ||
									!rageActive ||
									!zenActive;

		return levelingPossible;
	}

	public void SetEquipment(List<string> equipment)
	{
		// Shoes start transparent and the run and throw bonuses start at zero, then each item adds
		// its values. Every Shoes item recolors the shoes, so the last one listed wins; every
		// Javelin item replaces the current javelin.
		SetShoeColor(new Color(1, 1, 1, 0));
		equipmentRunImproveFactor = 0;
		equipmentThrowImproveFactor = 0;

		for (int i = 0; i < equipment.Count; ++i)
		{
			JavelinEquipment e = Dir.gm.GetEquipment(equipment[i]);
			equipmentRunImproveFactor += e.runForceAdd;
			equipmentThrowImproveFactor += e.throwForceAdd;

			switch (e.equipmentType)
			{
				case EquipmentType.Shoes:
					SetShoeColor(e.shoeColor);
					break;
				case EquipmentType.Javelin:
					SetJavelin(e.javelinPrefab);
					break;
			}
		}
	}

	/// <summary>
	/// Destroys any existing javelin and puts a new instance on the running attach point with zero
	/// local offset and rotation, so it moves with the thrower.
	/// </summary>
	private void SetJavelin(JavelinController javelinPrefab)
	{
		if (Dir.javelin != null)
		{
			Destroy(Dir.javelin.gameObject);
		}
		Dir.javelin = (JavelinController)Instantiate(javelinPrefab);
		Dir.javelin.transform.parent = javelinAttachPointRunning.transform;
		Dir.javelin.transform.localPosition = Vector3.zero;
		Dir.javelin.transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Applies one tint to the running, aiming and throwing shoe sprites so they match across
	/// phases.
	/// </summary>
	private void SetShoeColor(Color color)
	{
		shoesRunAnimator.gameObject.GetComponent<SpriteRenderer>().color = color;
		aimShoesVisualization.GetComponent<SpriteRenderer>().color = color;
		throwShoesVisualization.GetComponent<SpriteRenderer>().color = color;
	}

	/// <summary>
	/// Resets the replay cursor: a start time of 0 restarts SimulateInput's clock, and Foot.Any
	/// makes it wait for the start angle before the first tap.
	/// </summary>
	public void SetSimulatedThrow(CompetitionThrowRecord throwRecord)
	{
		simulatedThrow = throwRecord;
		simulationTapIndex = 0;
		simulationStartTime = 0.0f;
		simulationNextSuccessFoot = Foot.Any;
		simulationThrowbuttonPressed = false;
		simulationThrowbuttonReleased = false;
	}

	private void Awake()
	{
		previousPosition = transform.position;
		lastStepSoundPlayTime = 0;
		// Animators start frozen; UpdateStarting reads run animator speed zero as standing still.
		runAnimator.speed = 0;
		shoesRunAnimator.speed = 0;
		posLastFrame = transform.position;
	}

	private void Start()
	{
	}

	/// <summary>
	/// More throws than the minimum must have passed since the last special throw of this kind
	/// before a uniform roll is tested against its probability. With minimum 1 and the last one at
	/// throw 4, throw count 5 fails and 6 passes.
	/// </summary>
	public bool TryAchieveRage()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		if (gm.CompletedThrows - gm.LastRageThrowNum > minThrowsBetweenRage
			&& UnityEngine.Random.Range(0.0f, 1.0f) < rageThrowProbability)
		{
			return true;
		}
		return false;
	}

	public bool TryAchieveZen()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		if (gm.CompletedThrows - gm.LastZenThrowNum > minThrowsBetweenRage
			&& UnityEngine.Random.Range(0.0f, 1.0f) < zenThrowProbability)
		{
			return true;
		}
		return false;
	}

	public bool TryAchieveBunny()
	{
		GameManager gm = Singleton<GameManager>.Instance;
		if (gm.CompletedThrows - gm.LastBunnyThrowNum > minThrowsBetweenBunny
			&& UnityEngine.Random.Range(0.0f, 1.0f) < bunnyThrowProbability)
		{
			return true;
		}
		return false;
	}

	public bool IsRageThrow()
	{
		return rageThrow;
	}


	public void DoRage()
	{
		// Marks the throw for the rage bonus and hyper grunt and shows its particles.
		rageThrow = true;
		rageParticleSystem.gameObject.SetActive(true);
	}

	public void DoZen()
	{
		zenThrow = true;
	}

	public void DoBunny()
	{
		bunnyThrow = true;
		bunnyParticleSystem.gameObject.SetActive(true);
		// Emission starts at zero; FixedUpdate ties it to run speed.
		bunnyParticleSystem.emissionRate = 0;
	}

	private void OnThrowButtonDown()
	{
		// Throw presses and releases are ignored while Starting; step buttons are always accepted.
		if (Dir.rules.Phase == ThrowPhase.Starting)
		{
			return;
		}
		throwButtonPressed = true;
	}

	private void OnThrowButtonReleased()
	{
		if (Dir.rules.Phase == ThrowPhase.Starting)
		{
			return;
		}
		throwButtonReleased = true;
	}

	private void OnRightStepButtonDown()
	{
		rightStepButtonPressed = true;
	}

	private void OnLeftStepButtonDown()
	{
		leftStepButtonPressed = true;
	}

	/// <summary>
	/// Builds a string by formatting the inputs with fixed text over two rounds, then returns
	/// Crypt.sha1 of it; the overload below does the same with a string key.
	/// </summary>
	public static string Calc(float sum, float var)
	{
		string calculated = string.Empty;
		for (int i = 0; i < 2; i++)
		{
			calculated += i + "BabsdSSuu" + sum * (9 * i) + "bache" + (var - 91 + 10 * i);
		}
		calculated = Crypt.sha1(calculated);
		return calculated;
	}

	public static string Calc(string key, float var)
	{
		string calculated = string.Empty;
		for (int i = 0; i < 2; i++)
		{
			calculated += i + "BabsdSSuu" + 9 + key + "ACHE" + var + (10 * i);
		}
		calculated = Crypt.sha1(calculated);
		return calculated;
	}

	void Update()
	{
		// A zero deltaTime, as when paused, skips everything including the ground check.
		if (Time.deltaTime == 0)
		{
			return;
		}

		bool oldGrounded = grounded;
		// Grounded while the segment from the body to GroundCheck touches a collider on the Ground
		// layer.
		grounded = Physics2D.Linecast(
			transform.position,
			GroundCheck.position,
			1 << LayerMask.NameToLayer("Ground"));

		// If we were in the air, but have now hit the ground
		if (oldGrounded != grounded && grounded)
		{
			// Only the frame where grounded turns true records the landing; FixedUpdate measures
			// tap timing from groundedTime.
			groundedPosition = transform.position;
			groundedTime = Time.time;
		}

		if (Dir.rules.Phase == ThrowPhase.Starting)
		{
			UpdateStarting();
		}
		else if (Dir.rules.Phase == ThrowPhase.Running)
		{
			UpdateRunning();
		}
		else if (Dir.rules.Phase == ThrowPhase.Aiming)
		{
			UpdateAiming();
		}
		else if (Dir.rules.Phase == ThrowPhase.Overstepped)
		{
			UpdateOverstepped();
		}
	}

	/// <summary>
	/// Triangle wave between 80 and 10 degrees with a 2 s period: t 0 gives 2 × |0 − 0.5| = 1 and
	/// 80°, t 1 gives 0 and 10°, and t 2 gives 80° again.
	/// </summary>
	public float JavelinStartAngle(float elapsedTime)
	{
		float oneTwoBack = 2.0f * Mathf.Abs((0.5f * elapsedTime) % 1.0f - 0.5f);
		float startAngle = 10.0f + 70.0f * oneTwoBack;
		return startAngle;
	}

	private void UpdateStarting()
	{
		// so thrower is standing still, probably after we started the simulation
		if (runAnimator.speed == 0)
		{
			// Before any tap the javelin swings; once FixedUpdate has given the run animator a
			// speed, the current angle is locked in through StartRunning and any pending throw
			// press is dropped.
			Dir.javelin.LocalAngle = JavelinStartAngle(Dir.rules.ElapsedThrowSimulationTime);
			Dir.javelin.transform.localPosition = Vector3.zero;
		}
		else // otherwise, user has already started running by a throw button tap
		{
			throwButtonPressed = false;
			StartRunning(JavelinStartAngle(Dir.rules.ElapsedThrowSimulationTime));
		}
		// keep shoe animation in sync - always
		AnimatorStateInfo state = runAnimator.GetCurrentAnimatorStateInfo(0);
		// Restarting the shoes animator at the run animator's normalized time each frame keeps
		// both sprites on the same frame.
		shoesRunAnimator.Play(0, 0, state.normalizedTime);
	}

	public void StartRunning(float javelinAngle)
	{
		// Sets and records the start angle and fires StartRunningCallbacks; a bunny throw also
		// gets an upward impulse of 1.1.
		Dir.javelin.LocalAngle = javelinAngle;
		Dir.javelin.transform.localPosition = Vector3.zero;
		Dir.gm.CurrentThrowRecord.javelinAngle = javelinAngle;

		if (StartRunningCallbacks != null)
		{
			StartRunningCallbacks();
		}

		if (bunnyThrow == true)
		{
			Vector2 force = new Vector2(0.0f, 1.1f);
			Rigid.AddForce(force, ForceMode2D.Impulse);
		}
	}

	private void UpdateRunning()
	{
		// A step sound plays once per period of 1 / (1.5 × animator speed) while grounded, so
		// animator speed 2 gives one every 0.33 s. A tap accepted within the last period makes it
		// loud, otherwise silent; bunny throws always use bunny steps.
		float speed = runAnimator.speed * 1.5f;
		if (speed > 0)
		{
			float period = 1 / speed;
			if (Time.time - lastStepSoundPlayTime > period && grounded)
			{
				if (bunnyThrow == true)
				{
					Audio.PlayOneShot(bunnyStepSounds.RandomSelect());
				}
				else if (Time.time - lastRunningSuccessTime < period)
				{
					Audio.PlayOneShot(loudStepSounds.RandomSelect());
				}
				else
				{
					Audio.PlayOneShot(silentStepSounds.RandomSelect());
				}
				lastStepSoundPlayTime = Time.time;
			}
		}

		// Space counts only without a replay and only for the active local account; the flag
		// covers the button handler and replays.
		bool button = (
			(
				Input.GetKeyDown(KeyCode.Space)
				&& simulatedThrow == null
				&& Dir.gc.ActivePlayer == Dir.acco
			)
			|| throwButtonPressed
		);
		if (button)
		{
			throwButtonPressed = false;
			StartAiming();
		}
		else
		{
			// Pins the javelin to its attach point while running.
			Dir.javelin.transform.localPosition = Vector3.zero;
		}

		if (Time.time - lastRunSpeedLogTime > 0.1f)
		{
			lastRunSpeedLogTime = Time.time;
		}

		// make shoe animation in sync
		AnimatorStateInfo state = runAnimator.GetCurrentAnimatorStateInfo(0);
		shoesRunAnimator.Play(0, 0, state.normalizedTime);
	}

	public void StartAiming()
	{
		throwAimError = transform.position.x
			- Dir.lev.ThrowStartLine.transform.position.x;

		// A replay swaps in its recorded aim error so the javelin receives the same input.
		if (simulatedThrow != null)
		{
			throwAimError = simulatedThrow.aimError;
		}

		Dir.gm.CurrentThrowRecord.aimError = throwAimError;
		// Reparenting keeps the javelin's world position, so aimStartPos holds its offset from the
		// aiming point, which UpdateAiming slides to zero.
		Dir.javelin.transform.parent = javelinAttachPointAiming.transform;
		runAnimator.gameObject.SetActive(false);
		shoesRunAnimator.gameObject.SetActive(false);
		aimVisualization.gameObject.SetActive(true);
		// The looping slide sound runs until ThrowJavelin stops it.
		Audio.loop = true;
		Audio.clip = slidingSounds.RandomSelect();
		Audio.Play();
		aimStartPos = Dir.javelin.transform.localPosition;
		aimStartTime = Time.time;

		if (StartAimingCallbacks != null)
		{
			StartAimingCallbacks();
		}
	}

	private void UpdateOverstepped()
	{
		// Volume follows speed and is full from 9 units per second: 4.5 gives 0.5.
		Audio.volume = Mathf.Min(1, Rigid.velocity.magnitude / 9);
		// Shoes are synced only while the running sprite is still shown.
		if (runAnimator.gameObject.activeInHierarchy)
		{
			// make shoe animation in sync
			AnimatorStateInfo state = runAnimator.GetCurrentAnimatorStateInfo(0);
			shoesRunAnimator.Play(0, 0, state.normalizedTime);
		}
	}

	private void UpdateAiming()
	{
		Audio.volume = Mathf.Min(1, Rigid.velocity.magnitude / 9);
		bool button = (
			(
				Input.GetKeyUp(KeyCode.Space)
				&& simulatedThrow == null
				&& Dir.gc.ActivePlayer == Dir.acco
			)
			|| throwButtonReleased
		);
		if (button)
		{
			throwButtonReleased = false;
			// With defaults, running at 8 gives 1.4 × 8 + 12 = 23.2 before bonuses.
			float throwSpeed = runToThrowSpeedFactor 
				* currentRunSpeed 
				+ staticThrowSpeed;
			float equipmentThrowForceFactor = 0.0f;
			try
			{
				float superSkillValue = SuperSkill.ReadValue();
				// Grows with the 0.4 power of the skill value; excess above 0.2 is halved, then
				// excess above 0.3 cut to a third: a raw 0.5 becomes 0.35, then 0.3 + 0.05/3 ≈
				// 0.317.
				float superSkillBonus = 0.005f * Mathf.Pow(superSkillValue, 0.4f);

                if (superSkillBonus > 0.2f) { superSkillBonus = 0.2f + (superSkillBonus - 0.2f) / 2; }
                if (superSkillBonus > 0.3f) { superSkillBonus = 0.3f + (superSkillBonus - 0.3f) / 3; }

				equipmentThrowForceFactor = superSkillBonus; 
			}
			catch (XiitException)
			{
				// A failed read is reported on the account and the value reset to zero, leaving
				// this bonus at zero.
				Dir.acco.AddXiit("Thrower's super skill tampering detected while throwing.");
				SuperSkill = 0f;
			}

			float strengthThrowBonus = 0;
			try
			{
				// Level 1 adds nothing, each level up to 11 adds 2.5%, and each further level 1%:
				// level 15 gives 10 × 0.025 + 4 × 0.01 = 0.29.
				int strengthLevel = StrengthLevel.ReadValue() - 1;
				int strengthLevelMax10 = Mathf.Min(strengthLevel, 10);
				int strengthLevelOver10 = Mathf.Max(0, strengthLevel - 10);
				strengthThrowBonus = 
					0.025f * strengthLevelMax10 + 
					0.010f * strengthLevelOver10;
			} 
			catch (XiitException)
			{
				Dir.acco.AddXiit("Tampered StrengthLevel in Thrower.");
				StrengthLevel = 0;
			}

			float rageBonus = 0;
			if (rageThrow)
			{
				// Lerp clamps its fraction, so the bonus falls from maxRageFactor at speed 0 to
				// minRageFactor at minRageFactorThrowSpeed and stays there; with defaults, 17.5
				// gives 2 + (1.03 − 2) × 0.5 ≈ 1.52.
				rageBonus = Mathf.Lerp(
					maxRageFactor, 
					minRageFactor, 
					(throwSpeed / minRageFactorThrowSpeed));
				rageParticleSystem.Stop();
			}
			
			float javelinThrowBonus = Dir.javelin.throwSpeedFactor;

			// Luck is uniform within ±maxLuckFactor. All bonuses are fractions summed and applied
			// once, so they add to each other rather than compound.
			float luckFactor = UnityEngine.Random.Range(-maxLuckFactor, maxLuckFactor);
			float sumThrowBonus = 0;
			sumThrowBonus += equipmentThrowForceFactor;
			sumThrowBonus += equipmentThrowImproveFactor;
			sumThrowBonus += strengthThrowBonus;
			sumThrowBonus += rageBonus;
			sumThrowBonus += javelinThrowBonus;
			sumThrowBonus += luckFactor;
			throwSpeed = throwSpeed * (1.0f + sumThrowBonus);

			//velocity softcap
			if (throwSpeed > 23.0f)
			{
				if (throwSpeed < 75)
				{
					float extraSpeed = throwSpeed - 20.0f;
					extraSpeed = 3.0f * Mathf.Sqrt((1.0f/3.0f)*extraSpeed);
					throwSpeed = 20.0f + extraSpeed;
				}
				else
				{
					float ultimateExtraSpeed = throwSpeed - 24.5f;
					ultimateExtraSpeed = 3.0f * Mathf.Pow((1.0f/3.0f)*ultimateExtraSpeed, 0.36f);
					throwSpeed = 24.5f + ultimateExtraSpeed;
				}
			}

			// Calculate the velocity. The original referential of
			// the javelin object is the direction the javelin is pointing. 
			Vector3 forwardDirInJavelinSpace =
				Dir.javelin.transform.InverseTransformDirection(Vector3.right);

			// Project it to a plane
			Vector2 vec = new Vector2(
				forwardDirInJavelinSpace.x,
				-1.0f * forwardDirInJavelinSpace.y);

			// Normalize the thing
			Vector2 bowDirection = vec.normalized;
			// For a javelin turned θ about z, world right in its own space is (cos θ, −sin θ);
			// flipping y gives (cos θ, sin θ), the way it points, and normalizing keeps only that
			// direction.
			Vector2 throwVelocity =  throwSpeed * bowDirection;

			if (simulatedThrow != null)
			{
				// A replay ignores the computed speed and rebuilds the velocity from the recorded
				// angle in degrees and the recorded speed.
				throwVelocity = Quaternion.Euler(0, 0, 
					simulatedThrow.jAngle) * Vector3.right * simulatedThrow.jSpeed;
			}

			// Save details for later analytics, replays, etc
			ThrowRecord throwRecord = Dir.gm.CurrentThrowRecord;
			throwRecord.throwPosition = transform.position;
			throwRecord.throwJavelinPosition = Dir.javelin.transform.localPosition;
			throwRecord.throwJavelinVelocity = throwVelocity;
			throwRecord.throwRunSpeed = currentRunSpeed;
			throwRecord.weighedAvgRunSpeed = weighedAvgRunSpeed;


			ThrowJavelin(throwVelocity, throwAimError);

			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Throw:Start",throwVelocity.magnitude);
		}
		else
		{
			// Until the throw, the javelin slides from its offset at aiming start to the aiming
			// point over 0.15 s; after 0.075 s it is halfway, and after 0.15 s it stays put.
			float flyUpTime = 0.15f;
			float elapsed = Time.time - aimStartTime;
			float t = elapsed / flyUpTime;
			if (t > 1.0f)
			{
				t = 1.0f;
			}
			Dir.javelin.transform.localPosition = Vector3.Lerp(aimStartPos, Vector3.zero, t);
		}
	}

	public void ThrowJavelin(Vector2 velocity, float throwAimError)
	{
		// Launches the javelin, stops the thrower, swaps the aiming sprite for the throwing one,
		// replaces the slide loop with a grunt and fires ThrowCallbacks last.
		Dir.javelin.OnThrown(velocity, throwAimError);
		Rigid.velocity = Vector2.zero;

		aimVisualization.gameObject.SetActive(false);
		throwVisualization.gameObject.SetActive(true);

		float throwVelocity = velocity.magnitude;

		Audio.Stop();
		ThrowShout(throwVelocity);

		if (bunnyThrow)
		{
			bunnyParticleSystem.Stop();
		}

		if (ThrowCallbacks != null)
		{
			ThrowCallbacks();
		}
	}
	
	public void ThrowShout(float throwVelocity)
	{
		AudioClip sound = null;
		// Tiers use strict thresholds: with defaults, 20 and exactly 25 both get the fair grunt.
		// Rage always gets the hyper grunt. Volume is set back to full after aiming lowered it.
		if (throwVelocity > hyperThrowVelocityLimit || rageThrow)
		{
			sound = hyperThrowGrunts.RandomSelect();
		}
		else if (throwVelocity > superThrowVelocityLimit)
		{
			sound = superThrowGrunts.RandomSelect();
		}
		else if (throwVelocity > fairThrowVelocityLimit)
		{
			sound = fairThrowGrunts.RandomSelect();
		}
		else
		{
			sound = poorThrowGrunts.RandomSelect();
		}

		Audio.volume = 1.0f;
		Dir.gm.PlayAudioEffect(sound);
	}

	/// <summary>
	/// Replays a recorded throw by timing the button flags a player would set. Each event fires on
	/// the frame closest to its target: when this frame's error is below the error predicted one
	/// step later, the target will not get nearer.
	/// </summary>
	private void SimulateInput()
	{
		if (Dir.javelin == null)
		{
			return;
		}
		if (simulatedThrow == null || simulatedThrow.tapTimes == null)
		{
			return;
		}

		if (simulationStartTime == 0.0f)
		{
			simulationStartTime = Time.time;
		}

		if (simulationNextSuccessFoot == Foot.Any)
		{
			// Start the actual run by pressing a button towards a random foot
			if (Time.time - simulationStartTime > 0.8f)
			{
				// After 0.8 s, the first tap waits until the swinging javelin is within a
				// tolerance of the recorded angle that widens by 0.5° per second, so 2° at 2 s;
				// the angle is then snapped to the recorded one.
				if (Mathf.Abs(Dir.javelin.transform.localEulerAngles.z - simulatedThrow.jAngle)
					< 1.0f + (Time.time - simulationStartTime) / 2.0f)
				{
					Vector3 e = Dir.javelin.transform.localEulerAngles;
					e.z = simulatedThrow.jAngle;
					Dir.javelin.transform.localEulerAngles = e;
					// Integer Range excludes its upper end, giving 1 or 2, Right or Left.
					Foot foot = (Foot)UnityEngine.Random.Range(1, 2 + 1);

					SimulateStep(foot);
				}
			}
		}
		else
		{
			// Taps are replayed in order at their recorded offsets from runStartTime, at most one
			// per call.
			if (simulationTapIndex < simulatedThrow.tapTimes.Length)
			{
				float curError = Mathf.Abs(Time.time - runStartTime
					- simulatedThrow.tapTimes[simulationTapIndex]);
				float nextError = Mathf.Abs(Time.time + Time.deltaTime - runStartTime
					- simulatedThrow.tapTimes[simulationTapIndex]);
				if (curError < nextError)
				{
					SimulateStep(simulationNextSuccessFoot);
					simulationTapIndex++;
				}
			}

			// The throw is pressed when the offset from the start line is closest to the recorded
			// aim error. If all taps are done and 1 s has passed since the last one, it is pressed
			// anyway.
			if (!simulationThrowbuttonPressed)
			{
				float curError = Mathf.Abs(transform.position.x 
					- Dir.lev.ThrowStartLine.transform.position.x
					- simulatedThrow.aimError);
				float nextError = Mathf.Abs(transform.position.x + Rigid.velocity.x * Time.deltaTime
					- Dir.lev.ThrowStartLine.transform.position.x
					- simulatedThrow.aimError);
				// simulationTapIndex - 1 is read only when the index equals the tap count; with an
				// empty tapTimes array the run start, time 0, is used instead.
				if (curError < nextError || 
					(simulationTapIndex == simulatedThrow.tapTimes.Length
					&& Time.time - runStartTime - 
					(simulationTapIndex > 0 ? simulatedThrow.tapTimes[simulationTapIndex - 1] : 0.0f) > 1.0f)
					)
				{
					throwButtonPressed = true;
					simulationThrowbuttonPressed = true;
				}
			}

			// The release follows the same rule for the recorded throw position, with a 1.5 s
			// fallback.
			if (simulationThrowbuttonPressed && !simulationThrowbuttonReleased)
			{
				float curError = Mathf.Abs(transform.position.x
					- simulatedThrow.throwPosition);
				float nextError = Mathf.Abs(transform.position.x + Rigid.velocity.x * Time.deltaTime
					- simulatedThrow.throwPosition);
				if (curError < nextError ||
					(simulationTapIndex == simulatedThrow.tapTimes.Length
					&& Time.time - runStartTime -
					(simulationTapIndex > 0 ? simulatedThrow.tapTimes[simulationTapIndex - 1] : 0.0f) > 1.5f)
					)
				{
					throwButtonReleased = true;
					simulationThrowbuttonReleased = true;
				}
			}
		}
	}

	private void SimulateStep(Foot foot)
	{
		// Sets the flag FixedUpdate consumes and expects the other foot next; Any only logs an
		// error.
		if (foot == Foot.Right)
		{
			rightStepButtonPressed = true;
			simulationNextSuccessFoot = Foot.Left;
		}
		else if (foot == Foot.Left)
		{
			leftStepButtonPressed = true;
			simulationNextSuccessFoot = Foot.Right;
		}
		else
		{
			SLog.e("Thrower::SimulateStep - can not simulate step with " + foot + " foot!");
		}
	}


	const float _AIR_FORCE_MULTIPLIER = 0.017f;

	void FixedUpdate()
	{
		float direction = 0;
		float deltaTime = Time.deltaTime;
		float deltaPosition = transform.position.x - previousPosition.x;
		float velocity = 0;

		if (simulatedThrow != null)
		{
			// Replay input runs first so its flags are consumed in this same step. If both step
			// flags are set, the right step wins.
			SimulateInput();
		}

		if (leftStepButtonPressed)
		{
			direction = -1;
			leftStepButtonPressed = false;
		}
		if (rightStepButtonPressed)
		{
			direction = 1;
			rightStepButtonPressed = false;
		}

		if (Dir.rules.Phase == ThrowPhase.Running 
			|| (Dir.rules.Phase == ThrowPhase.Starting) )
		{
			if (deltaTime > 0)
			{
				// Animation speed follows horizontal velocity; backward motion freezes it, and
				// bunny runs animate twice as fast and emit five particles per unit of speed.
				velocity = Rigid.velocity.x;
				currentRunSpeed = velocity;
				lastDP = deltaPosition;
				lastDT = deltaTime;

				if (bunnyThrow)
				{
					runAnimator.speed = Mathf.Max(0,
						2.0f * velocity / runAnimationCycleMeters);
					bunnyParticleSystem.emissionRate = velocity * 5;
				}
				else
				{
					runAnimator.speed = Mathf.Max(0,
						velocity / runAnimationCycleMeters);
				}
				previousPosition = transform.position;

				// With an average of 6 and a sample of 8: 6 × 0.85 + 8 × 0.15 = 6.3.
				weighedAvgRunSpeed = weighedAvgRunSpeed * 0.85f + 
					((transform.position - posLastFrame).magnitude / Time.deltaTime) * 0.15f;
				posLastFrame = transform.position;
			}

			float correctlyTapped = 0;
			if (correctlyTapped == 0 && direction != 0)
			{
				// A tap on the wrong foot is ignored and gives no impulse.
				if (NextRunFoot == Foot.Any)
				{
					correctlyTapped = Time.time;
				}
				else if (NextRunFoot == Foot.Left && direction < 0)
				{
					correctlyTapped = Time.time;
				}
				else if (NextRunFoot == Foot.Right && direction > 0)
				{
					correctlyTapped = Time.time;
				}
			}

			if (correctlyTapped != 0 && grounded && deltaTime > 0)
			{
				// timeDiff is the delay since landing. Direction comes from (1 + delay, 0.5), so a
				// tap at landing pushes along about (0.89, 0.45) and later taps push flatter; the
				// factor 1 − |delay| bottoms out at 0.3 from 0.7 s.
				float timeDiff = correctlyTapped - groundedTime;
				//The Farther This value is from 1, the less running speed you gain from tap
				Vector2 timingInPutFactor = new Vector2(1f + timeDiff, 0.5f);
				if(timingInPutFactor.x < 0)
				{
					timingInPutFactor.x = 0;
				}
				float bestTimingCutter = 1f - Mathf.Abs(timeDiff);					//Non Linear Cutoff Factor Around 1
				if (bestTimingCutter < 0.3f)
				{
					bestTimingCutter = 0.3f;
				}

				float bunnyBunus = (bunnyThrow ? 0.1f : 0);

				float extraSpeedLevel = 0;
				// Speed levels add 2% each up to level 11 and 1% beyond, and only when the stored
				// value reads as untampered.
				if(SpeedLevel != null && !SpeedLevel.Hacked())
				{
					int extraSpeedLevel10 = SpeedLevel.ReadUnsafe() - 1;
					extraSpeedLevel = 0.020f * Mathf.Min(extraSpeedLevel10, 10);
					extraSpeedLevel += 0.010f * Mathf.Max(0, extraSpeedLevel10 - 10);
				}

				//If the extra speed from the tap too high, reducing force
				//Otherwise it could boost the players speed too high and break the game.
				Vector2 inputForce = timingInPutFactor.normalized * bestTimingCutter
					* moveForce / (1f + velocity / 2f);

				// Dividing by 1 + v/2 shrinks boosts as speed rises. With moveForce 365, no delay,
				// speed 0 and no bonuses: 365 × (0.89, 0.45) × 0.017 ≈ (5.5, 2.8).
				inputForce = _AIR_FORCE_MULTIPLIER * inputForce
					* (1f + equipmentRunImproveFactor + extraSpeedLevel + bunnyBunus);

				Rigid.AddForce(inputForce, ForceMode2D.Impulse);

				// After the first accepted tap, the opposite foot is expected; from then on the
				// feet alternate.
				if (NextRunFoot == Foot.Any)
				{
					if (direction < 0)
					{
						NextRunFoot = Foot.Right;
					}
					else
					{
						NextRunFoot = Foot.Left;
					}
				}
				else
				{
					if (NextRunFoot == Foot.Right)
					{
						NextRunFoot = Foot.Left;
					}
					else
					{
						NextRunFoot = Foot.Right;
					}
				}

				// No second impulse comes until Update's linecast sees ground again, which counts
				// as a new landing and restarts groundedTime.
				grounded = false;

				// The first accepted tap starts the run clock; later taps are logged as offsets
				// from it in the throw record.
				if (lastRunningSuccessTime == 0)
				{
					runStartTime = Time.time;
				}
				else
				{
					Dir.gm.CurrentThrowRecord.runSuccessTaps.Add(
						Time.time - runStartTime);
				}

				lastRunningSuccessTime = correctlyTapped;
				correctlyTapped = 0;
			}
		}
		else if (Dir.rules.Phase == ThrowPhase.Overstepped)
		{
			// Overstepping brakes with a leftward impulse of 5% of moveForce per second while
			// faster than 1: a 0.02 s step gives 0.365.
			if (Rigid.velocity.x > 1)
			{
				Vector2 force = Vector2.left * moveForce * 0.05f * Time.deltaTime;
				Rigid.AddForce(force, ForceMode2D.Impulse);
			}
			if (bunnyThrow)
			{
				bunnyParticleSystem.emissionRate = Rigid.velocity.x * 5;
			}
		}
	}

	private void OnFinalScore()
	{
		// Plays a happy grunt 0.3 s after the final score when targets progressed or improved.
		if (Dir.hsm.TargetsProgressed || Dir.hsm.TargetsImproved)
		{
			StartCoroutine(HappyShoutRoutine(0.3f));
		}
	}

	private IEnumerator HappyShoutRoutine(float shoutDelay)
	{
		yield return new WaitForSeconds(shoutDelay);
		Dir.gm.PlayAudioEffect(happyGrunts.RandomSelect());
	}
}
