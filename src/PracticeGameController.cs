using UnityEngine;

/// <summary>
/// Practice: the player throws on the current level as long as he likes; each result is shown,
/// then the next throw starts.
/// </summary>
public class PracticeGameController : GameController
{
	private int turnNumber;

	public override void StartGame()
	{
		turnNumber = 0;
		SessionTotalScore = 0;

		// An incentive offer is shown first; the first throw waits for it.
		JavelinEquipment incentive = IncentiveOffer;
		if(incentive)
			Dir.mm.ShowIncentiveEquipmentMenu(incentive);
		else
			Dir.gm.SetThrow(true);
	}

	public override int TurnNumber { get { return turnNumber; } }
	public override bool IsGameOn { get { return Dir.gm.CurrentMode == GameMode.Practice; } }
	// Practice has no throw limit.
	public override int ThrowsLeft { get { return 0; } }
	public override OurPlayerAccount ActivePlayer { get { return Dir.acco; } }
	public override bool IsCompetitorsTurn { get { return false; } }
	public override float SessionSuperSkillBonus { get { return 0f; } }

	public override void AbortGame()
	{
		Dir.gm.ShowStartMenu();
	}

	public override bool HandleFinalScore()
	{
		SessionTotalScore += Dir.rules.FinalScore;
		// Fast forward skips the result menu unless a target was reached.
		if(!Dir.gm.FastForward || Dir.hsm.TargetsProgressed)
			Dir.mm.ShowThrowResultMenu();
		else
			ContinueGameFlow(null);
		return false;
	}

	public override void ContinueGameFlow(MenuController menu)
	{
		if(Dir.achm.HasNewAchievements)
			Dir.mm.ShowAchievementsMenu();
		else if(Dir.gm.ShouldAskRating())
			Dir.mm.ShowAskRatingMenu();
		else
		{
			if(Dir.gm.ShouldShowInterstitial() && Dir.adm.InterstitialAvailable)
				Dir.adm.ShowInterstitial();
			// Returning from the menus shown before the first throw does not start another turn.
			if(menu == null || (menu != Dir.mm.incentiveEquipmentMenu && menu != Dir.mm.superSkillInfoMenu))
				turnNumber++;
			Dir.gm.SetThrow(true);
		}
	}
}
