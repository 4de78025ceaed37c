/*
 * Offers one piece of equipment, which the player can buy with coins, reach through the coin buy
 * menu, get by watching a video, or skip. Setting Equipment fills the description, sprite and
 * price, shows the buy button or the coins button depending on the player's coins, and plays offer
 * music or an offer sound. ActivateWindow subscribes to Dir.adm's video events and starts a poll
 * that enables the video button once a video is available; DeactivateWindow unsubscribes and stops
 * any offer music. A purchase and a finished video both go through DeliverEquipment, which records
 * ownership, reports the account update and then moves on.
 */
using System.Collections;
using GameAnalyticsSDK;
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class IncentiveEquipmentMenuController : MenuController
{
    #region Inspector and inherited attributes

    public Image equipmentVisu;

    public TMPro.TextMeshProUGUI description;

    public Button buyButton;

    public Button coinsButton;

    public Button videoButton;

    public TMPro.TextMeshProUGUI coinsText;
    #endregion Inspector and inherited attributes

    #region Private and Protected Members
    /// <summary>
    /// Set once WatchAd starts a video, which keeps the poll from enabling the video button again.
    /// </summary>
    private bool videoStarted;
    /// <summary>
    /// Set only when the offer audio is music; DeactivateWindow stops it through this handle.
    /// </summary>
    private AudioSource offerMusicAudio;
    private JavelinEquipment _equipment;
    #endregion

    #region Public and Overridden Methods

    public JavelinEquipment Equipment
    {
        get
        {
            return _equipment;
        }
        set
        {
            // Both buttons are hidden first, so exactly one shows after a non-null value; with
            // null both stay hidden and the previous equipment is kept.
            buyButton.gameObject.SetActive(false);
            coinsButton.gameObject.SetActive(false);

            if (value == null)
            {
                SLog.e("IncentiveEquipmentMenuController::Equipment_set - tried to set value to null. No-op.");
                return;
            }

            _equipment = value;
            
            description.text = value.EquipmentDescription;
            equipmentVisu.sprite = value.menuSprite;

            coinsText.text = value.costCoins.ToString();

            // With 300 safe coins, a cost of 250 shows Buy, while a cost of 400 shows the coins
            // button instead.
            if (Dir.acco.SafeCoins >= value.costCoins)
            {
                buyButton.gameObject.SetActive(true);
            }
            else
            {
                coinsButton.gameObject.SetActive(true);
            }
            
            if (value.offerAudioIsMusic && !value.offerAudio.IsNullOrEmpty())
            {
                // A random clip from offerAudio plays as special music and its source is kept so
                // it can be stopped later; otherwise Dir.gm plays the offer sound.
                offerMusicAudio = Dir.music.PlaySpecialMusic(value.offerAudio.RandomSelect(), false, 1f, 1f);
            }
            else
            {
                Dir.gm.PlayOfferSound(value);
            }
        }
    }

    public override void ActivateWindow()
    {
        // Subscribed here and removed in DeactivateWindow, so the video callbacks only reach this
        // menu while it is open.
        Dir.adm.VideoShownHandlers += OnVideoFinished;
        Dir.adm.VideoShowFailedHandlers += OnVideoFailed;
        videoStarted = false;
        // The button starts disabled, and UpdateVideoButtonStateRoutine turns it on once Dir.adm
        // reports a video available.
        videoButton.interactable = false;

        base.ActivateWindow();
        StartCoroutine(UpdateVideoButtonStateRoutine());
    }

    public override void DeactivateWindow()
    {
        Dir.adm.VideoShownHandlers -= OnVideoFinished;
        Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;

        if (offerMusicAudio != null)
        {
            Dir.music.StopSpecialMusic(offerMusicAudio, 1f);
        }

        base.DeactivateWindow();
    }

    private void OnVideoFinished()
    {
        GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:AdWatched:" + Equipment.equipmentId);
        DeliverEquipment();
    }

    private void OnVideoFailed()
    {
        SLog.e("IncentiveEquipmentMenuController::OnVideoFailed - showing video failed, no free delivery.");
    }

    public void Continue()
    {
        Dir.gc.ContinueGameFlow(this);
    }

    public void Buy()
    {
        // The coins are checked again at purchase time, not only when Equipment was set.
        if (Dir.acco.SafeCoins < Equipment.costCoins)
        {
            SLog.e("IncentiveEquipmentMenuController::Buy - player " + Dir.acco + " doesn't have enough coins for " + Equipment);
            return;
        }

        GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:Buy:" + Equipment.equipmentId);

        // Coins are taken before delivery; the video path reaches DeliverEquipment without this
        // step.
        Dir.acco.Coins = Dir.acco.SafeCoins - Equipment.costCoins;
        DeliverEquipment();
    }

    private void DeliverEquipment()
    {
        Dir.acco.AddOwnedEquipment(Equipment);

        // Only non-consumable items are also enabled; consumables are just added to what the
        // player owns.
        if (Equipment.equipmentType != EquipmentType.Consumable)
        {
            Dir.acco.EnableNonConsumable(Equipment);
        }

        Dir.am.OnAccountUpdated(Dir.acco);
        
        Dir.gm.PlayEquipSound(Equipment);
        
        // Equipment that raises super skill growth or adds super skill right away opens the super
        // skill info menu instead of continuing the game flow.
        if (Equipment.superSkillGrowthIncrease > 0 || Equipment.immediateSuperSkillAdd > 0)
        {
            Dir.mm.ShowSuperSkillInfoMenu(Equipment);
        }
        else
        {
            Continue();
        }
    }
    
    public void WatchAd()
    {
        GameAnalytics.NewDesignEvent("IncentiveEquipmentMenu:WatchAd:" + Equipment.equipmentId);
        Dir.adm.ShowVideo();
        videoStarted = true;
        // Together with videoStarted, this keeps the button off after a video has been requested.
        videoButton.interactable = false;
    }

    public void Coins()
    {
        Dir.mm.ShowBuyMenu(Equipment, false);
    }

    #endregion Public and Overridden Methods

    #region Unity Messages

    private void Update()
    {
        // Key presses are ignored while the window is closing.
        if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }
    #endregion Unity Messages
    
    #region Private and Protected Methods
    
    /// <summary>
    /// Checks every 1.5 seconds; once the button is enabled or a video has started, it leaves the
    /// button alone.
    /// </summary>
    private IEnumerator UpdateVideoButtonStateRoutine()
    {
        while (true)
        {
            if (!videoButton.interactable && !videoStarted)
            {
                videoButton.interactable = Dir.adm.VideoAvailable;
            }
            yield return new WaitForSeconds(1.5f);
        }
    }
    #endregion Private and Protected Methods
}
