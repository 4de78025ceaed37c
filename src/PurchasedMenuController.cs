/*
 * Shows the progress of the in-app purchases held in the Dir.iap lists and then sends the player
 * on to the menu they came from. ActivateWindow clears what was last shown. Every frame, Update
 * then shows the first succeeded purchase, else the first failed one, else the last pending one,
 * else a waiting message, switching between the four sections. Once a succeeded or failed purchase
 * is on screen, Update does nothing more. Continue delivers or discards that purchase and picks
 * the next menu from the Wanted properties and coin amounts that the opener set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

/// <summary>
/// Shows a message box about a purchase and gives the player buttons to choose what to do next.
/// </summary>
public class PurchasedMenuController : MenuController 
{
	public TMPro.TextMeshProUGUI headingText;
	public GameObject waitingSection;
	public GameObject pendingSection;
	public GameObject failedSection;
	public GameObject succeededSection;
	/// <summary>
	/// These hold the purchase entries currently on screen and are compared by reference, so a
	/// section is redrawn only when a different entry appears.
	/// </summary>
	private PurchaseDef shownPendingPurchase;
	private PurchaseDef shownFailedPurchase;
	private PurchaseDef shownSucceededPurchase;
	/// <summary>
	/// Makes the waiting section get drawn only once per opening.
	/// </summary>
	private bool setWaiting;

	/// <summary>
	/// The opener sets these to describe what the player was trying to get, and Continue checks
	/// them in the order equipment, thrower, competition, online buy-in, friend game to join,
	/// friend game to create.
	/// </summary>
	public JavelinEquipment WantedEquipment { get; set; }
	public bool GoingOnline { get; set; }
	public Thrower WantedThrower { get; set; }
	public OurWebScore WantedCompetition { get; set; }
	public int OnlineBuyInCoins { get; set; }
	public OnlineGameWebObject OnlineFriendGame { get; set; }
	public int CreateFriendGameCoins { get; set; }

	/// <summary>
	/// Tells the Menu Window Controller to activate the window.
	/// </summary>
	public override void ActivateWindow()
	{
		// Cleared before the window opens, because a succeeded or failed entry left over from an
		// earlier opening would make Update return at once.
		shownPendingPurchase = shownFailedPurchase = shownSucceededPurchase = null;
		setWaiting = false;
		base.ActivateWindow();
	}

	/// <summary>
	/// Called from UI, player wants to continue.
	/// </summary>
	public void Continue()
	{
		int extraCoins = 0;

		// Only one outcome is handled: a succeeded purchase is delivered through DoDeliver,
		// otherwise a failed one is removed from failedPurchases and the account update is
		// announced.
		if (shownSucceededPurchase != null)
		{
			Dir.iap.DoDeliver(shownSucceededPurchase);
		}
		else if (shownFailedPurchase != null)
		{
			Dir.iap.failedPurchases.Remove(shownFailedPurchase);
			Dir.am.OnAccountUpdated(Dir.acco);
		}
		// Was this dialog from a wanted equipment?
		if (WantedEquipment != null)
		{
			// Equipment routing depends on mode: the default mode goes to the online pass menu if
			// GoingOnline, else to equipment info; Practice goes to the incentive equipment menu;
			// any other mode logs an error and falls back to equipment info.
			if(Dir.gm.CurrentMode == default(GameMode))
			{
				if (GoingOnline)
				{
					Dir.mm.ShowOnlinePassMenu(WantedEquipment);
				}
				else
				{
					Dir.mm.ShowEquipmentInfoMenu(WantedEquipment);
				}
			}
			else if(Dir.gm.CurrentMode == GameMode.Practice)
			{
				Dir.mm.ShowIncentiveEquipmentMenu(WantedEquipment);
			}
			else
			{
				SLog.e("PurchasedMenuController::Continue - WantedEquipment set but mode " + Dir.gm.CurrentMode + " unsupported!");
				Dir.mm.ShowEquipmentInfoMenu(WantedEquipment);
			}
		}
		else if (WantedThrower != null)
		{
			Dir.mm.ShowThrowerMenu(WantedThrower.throwerId);
		}
		else if (WantedCompetition != null)
		{
			Dir.mm.ShowOfferCompetitionMenu(WantedCompetition);
		}
		else if (OnlineBuyInCoins != 0)
		{
			Dir.mm.ShowEnterOnlineCompetitionMenu(OnlineBuyInCoins);
		}
		else if (OnlineFriendGame != null)
		{
			Dir.mm.ShowJoinFriendGameMenu();
		}
		else if (CreateFriendGameCoins != 0)
		{
			Dir.mm.ShowStartFriendGameMenu();
		}
		else if(Dir.gm.CurrentMode == GameMode.Online)
		{
			Dir.mm.ShowOnlineStartMenu();
		}
		else if(Dir.gm.CurrentMode == default(GameMode))
		{
			Dir.mm.ShowStartMenu();
		}
	}

	private void Update()
	{
		// After a final result is shown, Escape and the list checks stop, and the player leaves
		// through the Continue button.
		if (shownSucceededPurchase != null || shownFailedPurchase != null)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Continue();
			return;
		}

		if (Dir.iap.succeededPurchases.Count > 0)
		{
			if (!ReferenceEquals(shownSucceededPurchase, Dir.iap.succeededPurchases[0]))
			{
				shownSucceededPurchase = Dir.iap.succeededPurchases[0];
				headingText.text = Dir.iap.GetProductName(shownSucceededPurchase.productId) + "!!";
				
				waitingSection.SetActive(false);
				pendingSection.SetActive(false);
				failedSection.SetActive(false);
				succeededSection.SetActive(true);
			}
		}
		else if (Dir.iap.failedPurchases.Count > 0)
		{
			if (!ReferenceEquals(shownFailedPurchase, Dir.iap.failedPurchases[0]))
			{
				shownFailedPurchase = Dir.iap.failedPurchases[0];

				// A purchase the user cancelled skips the failed section and goes straight to
				// Continue, which removes it from failedPurchases.
				if (shownFailedPurchase.failureReason == PurchaseFailureReason.UserCancelled)
				{
					Continue();
				}
				else
				{
					headingText.text = Dir.iap.GetProductName(shownFailedPurchase.productId);

					waitingSection.SetActive(false);
					pendingSection.SetActive(false);
					failedSection.SetActive(true);
					succeededSection.SetActive(false);
				}
			}
		}
		else if (Dir.iap.pendingPurchases.Count > 0)
		{
			// Pending purchases show the last entry in the list, while succeeded and failed
			// purchases show the first.
			if (!ReferenceEquals(shownPendingPurchase, Dir.iap.pendingPurchases[Dir.iap.pendingPurchases.Count - 1]))
			{
				shownPendingPurchase = Dir.iap.pendingPurchases[Dir.iap.pendingPurchases.Count - 1];
				headingText.text = Dir.iap.GetProductName(shownPendingPurchase.productId) + "..";
				
				waitingSection.SetActive(false);
				pendingSection.SetActive(true);
				failedSection.SetActive(false);
				succeededSection.SetActive(false);
			}
		}
		else if (!setWaiting)
		{
			headingText.text = OurTools.Translate("Purchase_Waiting For Purchase");
			
			waitingSection.SetActive(true);
			pendingSection.SetActive(false);
			failedSection.SetActive(false);
			succeededSection.SetActive(false);

			setWaiting = true;
		}
	}
}
