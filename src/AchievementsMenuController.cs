/*
 * Builds the achievements list and pays out coins for newly gained achievements. SetMenu sorts the
 * achievements, makes one row per achievement from the prefab, sums the coins of newly achieved
 * ones and picks the nearest unfinished one for the summary line. Continue, reached by Escape or
 * Space, adds new achievements to the account, credits their coins, then returns to the start menu
 * or hands back to the game flow.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using ElriNex;
using TMPro;

public class AchievementsMenuController : MenuController
{
	public VerticalLayoutGroup rowsContainer;
	public AchievementRowController rowPrefab;
	public GameObject rewardVisu;
	public CounterField rewardCounter;
	public TextMeshProUGUI achievementText;
	public Button achievementGCButton;
	public Button achievementGPGButton;

	public void Share()
	{
		string shareText = OurTools.Translate( "Share_Share Achievements" );
		Dir.share.ShareVisible( shareText, "Javelin Masters 3 Achievements", "Javelin Masters 3 Achievements", 0.11f );
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Share:Achievements" );
	}

	public void ShowAchievementsGPGNative()
	{ 
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Social:OpenNativeAchievement:GPG" );
		Dir.gpgm.ShowSocialAchievements();
	}

	public void ShowAchievementsGCNative()
	{ 
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "Social:OpenNativeAchievement:GC" );
		Dir.gcm.ShowSocialAchievements();
	}

	private void Update()
	{
		if ( Input.GetKeyDown( KeyCode.Escape ) || Input.GetKeyDown( KeyCode.Space ) )
		{
			Continue();
		}
	}
	public override void ActivateWindow()
	{
		SetMenu();
		base.ActivateWindow();
	}

	private void SetMenu()
	{
		// Sorts the shared list in place, lowest Order() first, which is the order the rows appear
		// in.
		Dir.achm.allAchievements.Sort
		(
			delegate (Achievement x, Achievement y)
			{
				return x.Order() - y.Order();
			}
		);

		int achievementNewCoins = 0;
		Achievement closetUncompletedAchievement = null;
		// The rows of the last opening go before new ones are made.
		foreach ( AchievementRowController oldRow in rowsContainer.GetComponentsInChildren<AchievementRowController>( true ) )
			if ( oldRow != rowPrefab )
				Destroy( oldRow.gameObject );
		for ( int i = 0; i < Dir.achm.allAchievements.Count; i++ )
		{
			AchievementRowController nextRow = (AchievementRowController) Instantiate( rowPrefab );
			nextRow.Achievement = Dir.achm.allAchievements[i];
			nextRow.transform.SetParent( rowsContainer.transform );
			nextRow.gameObject.SetActive( true );

			// Coins count only for achievements that are done and also newly achieved; unfinished
			// ones compete for the summary line, where only a strictly higher completion wins, so
			// on a tie the earlier row in sort order is kept.
			if ( nextRow.Achievement.Completion() >= 1f || Dir.acco.HasAchievement( nextRow.Achievement.achievementId ) ) 
			{
				if ( Dir.achm.IsNewlyAchieved( Dir.achm.allAchievements[i] ) )
				{
					achievementNewCoins += Dir.achm.allAchievements[i].rewardCoins;
				}
			}
			else 
			{
				if ( closetUncompletedAchievement == null || nextRow.Achievement.Completion() > closetUncompletedAchievement.Completion() )
				{
					closetUncompletedAchievement = nextRow.Achievement;
				}
			}
		}
		// The prefab is skipped by the cleanup above and kept hidden here, so only its copies
		// show.
		rowPrefab.gameObject.SetActive( false );
		rewardVisu.SetActive( achievementNewCoins > 0 );
		rewardCounter.gameObject.SetActive( achievementNewCoins > 0 );
		rewardCounter.CountTarget = achievementNewCoins;
		// New coins take priority in the summary; otherwise the nearest unfinished achievement is
		// shown with its percentage, and the fallback text appears only when every achievement is
		// done with none newly achieved, or the list is empty.
		if ( achievementNewCoins > 0 ) 
		{
			achievementText.text = OurTools.Translate( "Achievement_New Achievements" );
			achievementText.colorGradient = Dir.mm.greenGradient;
		}
		else if ( closetUncompletedAchievement != null )
		{
			achievementText.text = closetUncompletedAchievement.GetDescription() + ": " + ( int ) ( 100f * Mathf.Clamp01( closetUncompletedAchievement.Completion() ) ) + "%";
		}
		else
		{
			achievementText.text = "HULABALOO!!!";
		}

		achievementGPGButton.gameObject.SetActive( Dir.acco.LoggedInGPG );
		achievementGCButton.gameObject.SetActive( Dir.acco.LoggedInGC );
	}

	private void Continue ()
	{
		int rewardCoins = 0;
		if ( Dir.achm.HasNewAchievements ) // if this never happened during this session, it means the coins were already counted, and the player did this before.
		{
			List<Achievement> newAchievements = Dir.achm.NewAchievements;

			for ( int i = 0; i < newAchievements.Count; i++ )
			{
				Dir.acco.AddAchievement( newAchievements[i].achievementId );
				rewardCoins += newAchievements[i].rewardCoins;
			}

			// The balance is rebuilt from SafeCoins plus the reward, and the same reward goes to
			// the weekly earnings before the social send and Dir.am.OnAccountUpdated.
			Dir.acco.Coins = Dir.acco.SafeCoins + rewardCoins;
			Dir.hsm.AddWorldWeeklyEarnings( rewardCoins );
			Dir.sm.SendSocialAchievements( Dir.acco );
			Dir.am.OnAccountUpdated( Dir.acco );
		}

		if ( Dir.gm.CurrentMode == GameMode.Normal ) 
		{
			Dir.mm.ShowStartMenu();
		}
		else
		{
			Dir.gc.ContinueGameFlow( this );
		}
	}
}
