/*
 * Achievement for a daily league best of at least scoreTarget; Completion is that score over the
 * target, can pass 1, and is 0 when RankingLeague is 0 or no entry exists.
 */
using UnityEngine;
using ElriNex;

public class LeagueDailyAchievement : Achievement
{
	public float scoreTarget;
	public string translationKey = "Achievement_X League Daily";
	public float orderingExponent = 2.5f;
	public override int Order ()
	{
		// Example: target 300 gives 100 + 5 plus (100 − 80)^2.5 ≈ 1788, so Order 1893; targets of
		// 240 or less add no exponential part.
		int orderLin = (int) (scoreTarget / 3f) + 5;
		int orderExp = scoreTarget / 3f <= 80f ? 0 : (int) Mathf.Pow( (scoreTarget / 3f - 80f), orderingExponent );
		return orderLin + orderExp;
	}
	
	public override float Completion ()
	{
		if ( Dir.acco.RankingLeague == 0 ) return 0f;
		WebScore webScore = Dir.hsm.LeagueDailyTop.GetBestEntry( Dir.acco.PublicId );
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
