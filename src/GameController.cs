using UnityEngine;
using System.Collections.Generic;
using ElriNex;

/// <summary>
/// Base of the game mode controllers (practice, competition, online). Dir.gc is the current one.
/// </summary>
public abstract class GameController : MonoBehaviour
{
	public abstract void StartGame();
	public abstract int TurnNumber { get; }
	public abstract bool IsGameOn { get; }
	public abstract int ThrowsLeft { get; }
	public abstract OurPlayerAccount ActivePlayer { get; }
	public abstract bool IsCompetitorsTurn { get; }
	public abstract float SessionSuperSkillBonus { get; }
	public abstract void AbortGame();
	// Returns true when the score changed the account so that it needs saving.
	public abstract bool HandleFinalScore();
	// Called by the menus shown after a throw when the player goes on.
	public abstract void ContinueGameFlow(MenuController menu);

	// Sum of our own results in this session.
	public float SessionTotalScore { get; protected set; }

	// The session is over (or not running), so its bonus can be shown.
	public bool IsFinished { get { return !IsGameOn; } }

	/// <summary>
	/// An incentive item is offered as a competition is: once the day's super skill bonus has grown
	/// 50 (first time) or 80 since the last flip, then with the offer probability or after 10 minutes
	/// without an offer. Null when nothing is offered.
	/// </summary>
	public JavelinEquipment IncentiveOffer
	{
		get
		{
			List<JavelinEquipment> available = Dir.gm.AvailableIncentiveEquipment;
			float ssb = Dir.acco.GetSuperSkillBonus(Dir.gm.Now, Dir.gm.Now, false);
			if(available.Count == 0 || !((Dir.acco.LastIncentiveFlipSSB == 0f && ssb >= 50f) || ssb - Dir.acco.LastIncentiveFlipSSB >= 80f))
				return null;
			Dir.acco.LastIncentiveFlipSSB = ssb;
			if(Random.Range(0f, 1f) >= Dir.gm.competitionOfferProbability && Time.realtimeSinceStartup - Dir.acco.LastIncentiveOfferTime <= 600f)
				return null;
			Dir.acco.LastIncentiveOfferTime = Time.realtimeSinceStartup;
			return available.RandomSelect();
		}
	}
}
