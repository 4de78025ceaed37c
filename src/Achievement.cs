/*
 * Abstract base component for achievements: subclasses supply a sort order, a completion value and
 * a description, while the inspector sets ids, coin reward and sprites.
 */
using UnityEngine;

public abstract class Achievement : MonoBehaviour {

	public string achievementId;
	public string idGameCenter;
	public string idGooglePlayGames;
	public int rewardCoins;

	public Sprite achievedSprite;
	public Sprite notAchievedSprite;

    public abstract int Order();
	public abstract float Completion ();

	public abstract string GetDescription ();

	public override string ToString() {
		return "[Achievement " + achievementId + "]";
	}
}
