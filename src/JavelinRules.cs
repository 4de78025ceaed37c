/*
 * Tracks one javelin throw through its phases and derives score, final score and coin reward from
 * it. OnNewThrow, hooked up by RegisterCallbacks, resets the state and attaches handlers to
 * thrower and javelin events that move Phase from Starting through Running, Aiming and Thrown to
 * Landed and raise the public callbacks. Update keeps the in-flight score, detects overstepping
 * and counts real throw time while no menu is open.
 */
using UnityEngine;
using System;
using ElriNex;

public class JavelinRules : MonoBehaviour 
{
	public Action FinalScoreCallbacks;
	public Action OversteppedCallbacks;
	public Action RunStartCallbacks;
	public Action ThrownCallbacks;
	public Action AimStartCallbacks;



	private ThrowPhase _phase;
	public ThrowPhase Phase
	{
		get { return _phase; }
		set 
		{ 
			_phase = value; 
			PhaseSetRealTime = Time.realtimeSinceStartup;
		}
	}
	public float PhaseSetRealTime { get; private set; }

	public float ThrowStartSimulationTime { get; private set; }
	public float ElapsedThrowRealTime { get; private set; }
	public float ElapsedThrowSimulationTime 
	{
		get { return Time.time - ThrowStartSimulationTime; } 
		// Setting the elapsed time moves the start back instead, e.g. setting 2 at Time.time 10
		// makes the start 8.
		set { ThrowStartSimulationTime = Time.time - value; }
	}

	public float JavelinLandTime { get; private set; }
	public float OverstepTime { get; private set; }

	public float TimeSinceJavelinLanded { get { return Time.realtimeSinceStartup - JavelinLandTime; } }
	public float TimeSinceOverstepped { get { return Time.realtimeSinceStartup - OverstepTime; } }

	public float TodaysPrevBestScore { get; private set; }

	public float Score { get; private set; }
	public float ThrowSuperSkillAdd { get { return Mathf.Max( 0f, FinalScore - TodaysPrevBestScore ); } }

	public int ThrowCoinReward 
	{ 
		get
		{ 
			// Example: FinalScore 80 gives prod 4; with the grandstand off and ExtraEarnFactor 0.5
			// the reward is round(4 × 1.5) = 6, and with it on and 1000 spectators the spectator
			// part is 2, giving round(4 × 3.5) = 14. Scores under 40 give 0.
			float prod = ( FinalScore - 40f ) / 10f; 
			float spectatorContrib = ( Dir.acco.IsGrandStandEnabled ? 1f + ( 2f * Dir.lev.GrandStand.spectators.Count / 2000f ) : 0f );
			float populationAdvMod = Dir.acco.ExtraEarnFactor;
			float earnFactor = spectatorContrib + populationAdvMod;
			int coinReward = Mathf.Max( Mathf.RoundToInt( prod * ( 1f + earnFactor ) ), 0 );
			return coinReward;
		}
	}

	public float JavelinDistance
	{
		get { return Dir.javelin.tip.transform.position.x - Dir.lev.ThrowLine.transform.position.x; }
	}

	private AntiXiitFloat _finalScore;
	public float FinalScore
	{
		get 
		{ 
			// Outside the Landed phase the final score always reads 0.
			if ( _finalScore == null || Phase != ThrowPhase.Landed ) return 0f;
			
			try 
			{
				float fs = _finalScore.ReadValue();
				
				// The stored value must equal Score, which OnJavelinLanded sets from the same
				// distance; a mismatch is recorded through Dir.acco.AddXiit and the final score is
				// reset to 0.
				if ( fs != Score )
				{ 
					throw new XiitException( "score " + Score + " does not match final score " + fs );
				}
				
				return fs;
			}
			catch ( XiitException e )
			{
				Dir.acco.AddXiit( "JavelinRules's scores modified: " + e.Message + "." );
				FinalScore = 0f;
				return 0f;
			} 
		}
		set
		{
			_finalScore = value; // implicit conversion
		}
	}

	public void RegisterCallbacks()
	{
		Dir.gm.NewThrowCallbacks += OnNewThrow;
	}

	private void OnNewThrow()
	{
		Phase = ThrowPhase.Starting;
		Score = 0f;
		FinalScore = 0f;
		ElapsedThrowRealTime = 0f;
		ThrowStartSimulationTime = Time.time;
		TodaysPrevBestScore = Dir.hsm.TodaysBestResult;

		// Registers the handlers for this throw, replacing any registered for an earlier throw.
		RegisterThrowEventHandlers();
	}

	private void RegisterThrowEventHandlers()
	{
		// Removing before adding keeps each handler attached once however many throws start, since
		// removing an unattached handler does nothing.
		Dir.thrower.StartRunningCallbacks -= OnStartRunning;
		Dir.thrower.StartAimingCallbacks -= OnStartAiming;
		Dir.thrower.ThrowCallbacks -= OnThrow;
		Dir.javelin.LandedCallbacks -= OnJavelinLanded;
		Dir.thrower.StartRunningCallbacks += OnStartRunning;
		Dir.thrower.StartAimingCallbacks += OnStartAiming;
		Dir.thrower.ThrowCallbacks += OnThrow;
		Dir.javelin.LandedCallbacks += OnJavelinLanded;
	}

	private void OnStartRunning()
	{
		Phase = ThrowPhase.Running;

		if ( RunStartCallbacks != null ) 
		{
			RunStartCallbacks();
		}
	}

	private void OnStartAiming()
	{
		Phase = ThrowPhase.Aiming;

		if ( AimStartCallbacks != null ) 
		{
			AimStartCallbacks();
		}
	}

	private void OnThrow()
	{
		Phase = ThrowPhase.Thrown;

		if ( ThrownCallbacks != null ) 
		{
			ThrownCallbacks();
		}
	}
	
	private void OnJavelinLanded()
	{
		// Only a thrown javelin scores, so a landing after an overstep or a second landing event
		// changes nothing.
		if ( Phase == ThrowPhase.Thrown )
		{
			Phase = ThrowPhase.Landed;
			FinalScore = Mathf.Max( 0f, JavelinDistance );
			Score = Mathf.Max( 0f, JavelinDistance );
			JavelinLandTime = Time.realtimeSinceStartup;
			if ( FinalScoreCallbacks != null ) 
			{
				FinalScoreCallbacks();
			}
		}
	}

	private void Update()
	{
		if ( Phase == ThrowPhase.Thrown ) 
		{
			// In flight the score shows the tip's distance less 0.4, floored at 0; the landing
			// then sets the exact distance.
			Score = Mathf.Max( 0f, JavelinDistance - 0.4f );
		}

		if ( ( Phase == ThrowPhase.Running || Phase == ThrowPhase.Aiming ) && Dir.thrower != null && Dir.lev != null )
		{
			// Coming within 0.1 units of the line counts as overstepping, and the throw then
			// cannot score because the landing no longer finds Phase at Thrown.
			if ( Dir.thrower.Position.x + 0.1f > Dir.lev.ThrowLine.transform.position.x )
			{
				Phase = ThrowPhase.Overstepped;
				OverstepTime = Time.realtimeSinceStartup;

				if ( OversteppedCallbacks != null ) 
				{
					OversteppedCallbacks();
				}
			}
		}

		if ( Dir.mm != null && ! Dir.mm.IsAnyMenuActive )
		{
			ElapsedThrowRealTime += Time.unscaledDeltaTime;
		}
	}
}
