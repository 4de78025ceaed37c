/*
 * Binds one Achievement to a list row: its setter writes the description, percentage and coin
 * reward, and colours them silver, gold or green by state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementRowController : MonoBehaviour
{
	public Image achievementVisu;
	public TextMeshProUGUI text;
	public TextMeshProUGUI achievementPercentage;
	public Image coinVisu;
	public TextMeshProUGUI coinsText;
	private Achievement _achievement;

	public Achievement Achievement
	{
		get
		{
			return _achievement;
		}
		set
		{
			// A null value is logged and ignored, and the row keeps showing its previous
			// achievement.
			if ( value == null )
			{
				SLog.e( "AchievementRowController::Achievement_set - tried to set Achievement to null. No-op." );
				return;
			}

			_achievement = value;
			text.text = value.GetDescription();
			text.colorGradient = Dir.mm.silverGradient;
			coinsText.colorGradient = Dir.mm.silverGradient;
			achievementPercentage.colorGradient = Dir.mm.silverGradient;
			// Completion is clamped to 0..1 and truncated, so 0.678 shows 67% and 1.4 shows 100%.
			achievementPercentage.text = ( (int) (Mathf.Clamp01( value.Completion() ) * 100f ) ).ToString() + "%";
			coinsText.text = " " + value.rewardCoins.ToString();
			// The row counts as done once the account holds the achievement or its completion
			// reaches 1; done rows turn gold, and newly achieved ones turn green with a plus sign
			// before the coins.
			if ( ! Dir.acco.HasAchievement( value.achievementId ) && value.Completion() < 1f ) 
			{
				achievementVisu.sprite = value.notAchievedSprite;
			} 
			else 
			{
				achievementPercentage.text = "100%";
				achievementVisu.sprite = value.achievedSprite;
				text.colorGradient = Dir.mm.goldGradient;
				achievementPercentage.colorGradient = Dir.mm.goldGradient;
				coinsText.colorGradient = Dir.mm.goldGradient;
				if ( Dir.achm.IsNewlyAchieved( value ) )
				{
					coinsText.text = "+" + value.rewardCoins.ToString();
					text.colorGradient = Dir.mm.greenGradient;
					achievementPercentage.colorGradient = Dir.mm.greenGradient;
					coinsText.colorGradient = Dir.mm.greenGradient;
				}
			}
		}
	}
}
