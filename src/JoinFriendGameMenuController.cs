/*
 * Lists online games organised by the player's friends and lets the player join one, join after
 * watching a video, or create a new one. ActivateWindow subscribes to Dir.adm's video events,
 * restarts MaintainGameListRoutine and draws the current list. The routine fetches OnlineGame web
 * objects, keeps those whose organizer is a friend in games, and calls SetMenu to rebuild every
 * row. ShowAd stores the chosen game in SelectedGame so that OnVideoFinished can join it once the
 * video is shown.
 */
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class JoinFriendGameMenuController : MenuController
{
    #region Inspector and inherited attributes
    public TMPro.TextMeshProUGUI headingText;

    public TMPro.TextMeshProUGUI messageText;

    public Animator refreshingAnimator;

    public MenuOnlineGameRowController gameRowPrefab;
    
    public VerticalLayoutGroup rowsContainer;
    #endregion Inspector and inherited attributes

    #region Private and Protected Members

    /// <summary>
    /// Null until the first successful fetch; each later successful fetch replaces it with a new
    /// list.
    /// </summary>
    private List<OnlineGameWebObject> games;
    
    private List<GameObject> rows = new List<GameObject>();

    /// <summary>
    /// Kept so that a new activation can stop the old loop before starting another, leaving one
    /// poller running.
    /// </summary>
    private Coroutine gameListRoutine;

    #endregion
    
    #region Public and Overridden Methods
    public OnlineGameWebObject SelectedGame
    {
        private set; 
        get;
    }

    public bool AdStarted
    {
        get;
        private set; 
    }

    #endregion

    #region Unity Messages

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Cancel();
        }
    }
    #endregion Unity Messages

    #region Public and Overridden Methods
    
    public void Cancel()
    {
        Dir.mm.ShowOnlineStartMenu();
    }

    public override void ActivateWindow()
    {
        Dir.adm.VideoShownHandlers += OnVideoFinished;
        Dir.adm.VideoShowFailedHandlers += OnVideoFailed;

        base.ActivateWindow();
        if (gameListRoutine != null)
        {
            StopCoroutine(gameListRoutine);
        }
        gameListRoutine = StartCoroutine(MaintainGameListRoutine());
        // Draws whatever games holds now, which on a later opening is the last fetched list,
        // before the routine's first fetch completes.
        SetMenu();
    }

    public override void DeactivateWindow()
    {
        Dir.adm.VideoShownHandlers -= OnVideoFinished;
        Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;

        base.DeactivateWindow();
    }
    #endregion Public and Overridden Methods


    #region Private and Protected Methods

    private IEnumerator MaintainGameListRoutine()
    {
        // 0 means no fetch has succeeded yet, which lets the throttle checks below pass the first
        // request straight through.
        float lastRefreshTime = 0f;

        while (true)
        {
            while (true)
            {
                // Without an active session nothing is fetched; the spinner stops and the check
                // repeats each second.
                if (Dir.acco.ActiveSession == null)
                {
                    refreshingAnimator.speed = 0f;
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // While the join menu isn't shown, refreshes are spaced at least 30 seconds apart.
                if (lastRefreshTime != 0f &&
                    Time.realtimeSinceStartup - lastRefreshTime < 30f && !Dir.mm.IsMenuEnabled(Dir.mm.joinFriendGameMenu))
                {
                    refreshingAnimator.speed = 0f;
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // While it is shown the gap is 10 seconds: 12 seconds after the last success, an
                // open menu fetches again, while a closed one keeps waiting until 30.
                if (lastRefreshTime != 0f &&
                    Time.realtimeSinceStartup - lastRefreshTime < 10f && Dir.mm.IsMenuEnabled(Dir.mm.joinFriendGameMenu))
                {
                    refreshingAnimator.speed = 0f;
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                // The spinner runs only while a request is in flight.
                refreshingAnimator.speed = 1f;

                ElriNex.WebObjectFilter onlineGamesFilter = new ElriNex.WebObjectFilter();
                onlineGamesFilter.objectTypes = new List<string>() {"OnlineGame"};

                ElriNex.WebObjectFetchRequest req = ElriNex.WebObjects.Instance.FetchObjects(new List<ElriNex.WebObjectFilter>() {onlineGamesFilter}, Dir.acco.ActiveSession);

                // The request is polled every 0.1 seconds until it leaves Pending.
                while (req.Result == ElriNex.WebApiRequest.RequestResult.Pending)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                if (req.Result == ElriNex.WebApiRequest.RequestResult.Ok)
                {
                    games = new List<OnlineGameWebObject>();
                    if (req.Objects != null)
                    {
                        foreach (ElriNex.WebObject webObj in req.Objects)
                        {
                            OnlineGameWebObject game = new OnlineGameWebObject(webObj);
                            // Games whose organizer isn't a friend are dropped.
                            if (Dir.acco.IsFriend(game.OrganizerId))
                            {
                                games.Add(game);
                            }
                        }
                    }

                    // Only a successful fetch resets the refresh timer; failures rely on the fixed
                    // waits below.
                    lastRefreshTime = Time.realtimeSinceStartup;
                    SetMenu();
                    
                    refreshingAnimator.speed = 0f;
                }
                else if (req.Result == ElriNex.WebApiRequest.RequestResult.RequestError)
                {
                    refreshingAnimator.speed = 0f;
                    // A request error is retried after 10 seconds.
                    yield return new WaitForSeconds(10f);
                }
                else
                {
                    refreshingAnimator.speed = 0f;
                    // Any other result waits 60 seconds before the next attempt.
                    yield return new WaitForSeconds(60f);
                }
            }
        }
    }

    private void SetMenu()
    {
        for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
        {
            Destroy(rows[rowIndex]);
        }

        rows.Clear();

        // Both a null list (nothing fetched yet) and an empty one show the explanation text.
        if (games == null || games.Count == 0)
        {
            messageText.text = OurTools.Translate("Online_No friend games explanation");
        }
        else
        {
            messageText.text = OurTools.Translate("Online_Join or create game");
        }

        gameRowPrefab.gameObject.SetActive(false);

        for (int a = 0; games != null && a < games.Count; a++)
        {
            MenuOnlineGameRowController row = Instantiate(gameRowPrefab);
            row.transform.SetParent(rowsContainer.transform, false);
            row.Entry = games[a];
            
            row.gameObject.SetActive(true);
            rows.Add(row.gameObject);    
        }
    }

    public void JoinGame(OnlineGameWebObject game)
    {
        GameAnalytics.NewDesignEvent("JoinFriendGame:Join:" + game.BuyIn);
        // A direct join passes true, where the video path in OnVideoFinished passes false.
        Dir.ogc.JoinFriendGame(game, true);
    }

    public void ShowAd(OnlineGameWebObject targetGame)
    {
        GameAnalytics.NewDesignEvent("JoinFriendGame:ShowAd");
        // Stored before the video starts, because OnVideoFinished takes no argument and reads the
        // game from here.
        SelectedGame = targetGame;
        Dir.adm.ShowVideo();
    }

    private void OnVideoFinished()
    {
        GameAnalytics.NewDesignEvent("JoinFriendGame:AdWatched");
        Dir.ogc.JoinFriendGame(SelectedGame, false);
    }

    private void OnVideoFailed()
    {
        GameAnalytics.NewDesignEvent("JoinFriendGame:AdFailed");
        SLog.e("StartingFriendGameMenuController::OnVideoFailed - showing video failed, no free delivery.");
    }

    public void CreateGame()
    {
        GameAnalytics.NewDesignEvent("JoinFriendGame:CreateGame");
        Dir.mm.ShowStartFriendGameMenu();
    }
    #endregion Private and Protected Methods
}
