using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using GameAnalyticsSDK;

/// <summary>
/// Menu for creating a friend game, paid with coins or, for a starter game, by watching a video ad.
/// </summary>
public class StartFriendGameMenuController : MenuController 
{
	public Button adButton;
	private bool adStarted;

	/// <summary>
	/// Tells the Menu Window Controller to activate the window.
	/// </summary>
	public override void ActivateWindow()
	{
		Dir.adm.VideoShownHandlers += OnVideoFinished;
		Dir.adm.VideoShowFailedHandlers += OnVideoFailed;
		adStarted = false;
		
		base.ActivateWindow();
	}

	/// <summary>
	/// Tells the Menu Window Controller to deactivate the window.
	/// </summary>
	public override void DeactivateWindow()
	{
		Dir.adm.VideoShownHandlers -= OnVideoFinished;
		Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;
		
		base.DeactivateWindow();
	}

	private void OnVideoFinished()
	{
		GameAnalytics.NewDesignEvent("StartFriendGame:AdWatched");
		// A watched ad creates a starter game, passing false where the coin buy-ins pass true.
		Dir.ogc.CreateFriendGame(Dir.ogc.StarterGameBuyIn, false);
	}
	private void OnVideoFailed()
	{
		SLog.e("StartingFriendGameMenuController::OnVideoFailed - showing video failed, no free delivery.");
	}

	private void Update()
	{
		// Input and the ad button are handled only while no window operation is in progress.
		if (currentOperation != WindowController.WindowOperation.none)
		{
			return;		
		}

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}


		// The ad button is enabled only when no ad has been started and a video is available. It
		// is written only when its state differs from that.
		if (adButton.interactable == adStarted || !Dir.adm.VideoAvailable)
		{
			adButton.interactable = !(adStarted || !Dir.adm.VideoAvailable);
		}
	}

	public void StarterGame()
	{
		// Each tier creates a game if the player has at least the buy-in in coins, and otherwise
		// opens the buy menu for that amount.
		if(Dir.acco.SafeCoins >= Dir.ogc.StarterGameBuyIn)
		{
			GameAnalytics.NewDesignEvent("StartFriendGame:Create:Starter");
			Dir.ogc.CreateFriendGame(Dir.ogc.StarterGameBuyIn, true);
		}
		else
		{
			Dir.mm.ShowBuyMenuFG(Dir.ogc.StarterGameBuyIn);
		}
	}

	public void ProGame()
	{
		if(Dir.acco.SafeCoins >= Dir.ogc.ProGameBuyIn)
		{
			GameAnalytics.NewDesignEvent("StartFriendGame:Create:Pro");
			Dir.ogc.CreateFriendGame(Dir.ogc.ProGameBuyIn, true);
		}
		else
		{
			Dir.mm.ShowBuyMenuFG(Dir.ogc.ProGameBuyIn);
		}
	}

	public void MastersGame()
	{
		if(Dir.acco.SafeCoins >= Dir.ogc.MasterGameBuyIn)
		{
			GameAnalytics.NewDesignEvent("StartFriendGame:Create:Masters");
			Dir.ogc.CreateFriendGame(Dir.ogc.MasterGameBuyIn, true);
		}
		else
		{
			Dir.mm.ShowBuyMenuFG(Dir.ogc.MasterGameBuyIn);
		}
	}
	
	public void Cancel()
	{
		Dir.mm.ShowJoinFriendGameMenu();
	}

	public void WatchAd()
	{
		GameAnalytics.NewDesignEvent("StartFriendGameMenu:WatchAd");
		Dir.adm.ShowVideo();
		// The button stays disabled until the window is opened again.
		adStarted = true;
	}
}
