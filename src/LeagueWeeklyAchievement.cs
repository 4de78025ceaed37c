/*
 * Achievement for a weekly league best of at least scoreTarget; Completion is that score over the
 * target, can pass 1, and is 0 when RankingLeague is 0 or no entry exists.
 */
using UnityEngine;
using ElriNex;

public class LeagueWeeklyAchievement : Achievement
{
	public float scoreTarget;
	public string translationKey = "Achievement_X League Weekly";
	public float orderingExponent = 2.5f;

	public override int Order ()
	{
		// Example: target 900 gives 100 + 50 plus (100 − 80)^2.5 ≈ 1788, so Order 1938; targets of
		// 720 or less add no exponential part.
		int orderLin = (int) (scoreTarget / 9f) + 50;
		int orderExp = scoreTarget / 9f <= 80f ? 0 : (int) Mathf.Pow( (scoreTarget / 9f - 80f), orderingExponent );
		return orderLin + orderExp;
	}
	
	public override float Completion ()
	{
		if ( Dir.acco.RankingLeague == 0 ) return 0f;
		WebScore webScore = Dir.hsm.LeagueWeeklyTop.GetBestEntry( Dir.acco.PublicId );
		if ( webScore == null ) 
		{
			return 0f;
		}
		return webScore.score / scoreTarget;
	}

	public override string GetDescription()
	{
		return OurTools.Translate( translationKey, scoreTarget.ToString( "F0" ) );
	}
}
