using UnityEngine;
using ElriNex;
using GameAnalyticsSDK;

/// <summary>
/// The root page of the shop, to shop for throwers or equipment.
/// </summary>
public class ShopRootMenuController : MenuController 
{
	/// <summary>
	/// Goes to the throwers shop listing menu.
	/// </summary>
	public void Throwers()
	{
		GameAnalytics.NewDesignEvent("ShopRoot:Throwers");
		Dir.mm.ShowThrowersMenu();
	}
	
	/// <summary>
	/// Goes to the equipment shop listing menu.
	/// </summary>
	public void Equipment()
	{
		GameAnalytics.NewDesignEvent("ShopRoot:Equipment");
		Dir.mm.ShowEquipmentMenu();
	}

	/// <summary>
	/// Returns to the start menu.
	/// </summary>
	public void Cancel()
	{
		GameAnalytics.NewDesignEvent("ShopRoot:Cancel");
		Continue();
	}
	
	/// <summary>
	/// Returns to the start menu.
	/// </summary>
	private void Continue()
	{
		Dir.mm.ShowStartMenu();
	}
	
	/// <summary>
	/// Updates the menu.
	/// </summary>
	private void Update()
	{
		// The back key is ignored while the window is closing, so Cancel is not triggered again.
		if (currentOperation == WindowController.WindowOperation.deactivating)
		{
			return;
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}
	}
}
