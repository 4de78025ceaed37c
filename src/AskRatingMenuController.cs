/*
 * Asks for a rating or a Facebook like; rating or cancelling marks the rating as asked and hands
 * control to Dir.gc.ContinueGameFlow, while liking leaves the dialog open.
 */
using UnityEngine;

public class AskRatingMenuController : MenuController
{
	public AskRatingMenuController ()
	{
	}

	public void LikeFB()
	{		
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AskRatingMenu:LikeFB" );
		Dir.gm.OpenGameFacebookPage();
	}

	public void OpenRating()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AskRatingMenu:OpenRating" );
		Dir.gm.OpenRating();
		Continue();
	}

	public void Cancel()
	{		
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent( "AskRatingMenu:Cancel" );
		Continue();
	}

	private void Continue()
	{
		Dir.gm.RatingAsked = true;
		Dir.gc.ContinueGameFlow( this );
	}

	private void Update()
	{
		// Escape is ignored while the window is closing.
		if ( currentOperation == WindowOperation.deactivating )
		{
			return;
		}

		if ( Input.GetKeyDown( KeyCode.Escape ) ) 
		{
			Cancel();
			return;
		}
	}
}
