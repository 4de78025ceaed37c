/*
 * Drives the in-game heads-up display. It shows or hides headings, counters, timers and buttons
 * according to game mode, online state and whose turn it is, and turns touch presses and swipes
 * into presses on the throw and foot buttons. Gesture callbacks hit-test the graphic raycaster,
 * pick the nearest control button and set press flags on Dir.thrower. They remember per finger
 * which button is held, so sliding between buttons releases the old one and presses the new one.
 * Game and menu events (new throw, run start, help on/off, menu changes) reconfigure visibility,
 * while Update refreshes the heading, throw timeout, waiting count and button interactability
 * every frame. RegisterCallbacks must run before those events arrive; ActivateWindow calls it on
 * first activation, and OnDestroy removes the game and menu subscriptions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using ElriNex;



/// <summary>
/// A HUD window built on MenuController. Most input handlers here return early while help is on or
/// while currentOperation is anything but none, so no input reaches the thrower during window
/// transitions.
/// </summary>
public class GameHUD : MenuController
{
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI timeoutText;
    public TextMeshProUGUI waitingText;
    public TextMeshProUGUI waitingPlayersText;
    public GameObject superSkillVisu;
    public CounterField superSkillCounter;
    public GameObject coinsVisu;
    public CounterField coinsCounter;
    public TextMeshProUGUI competitorNameText;
    public Button menuButton;
    public Button onlineStandingsButton;
    public Button superSkillInfoButton;
    public Button fastForwardButton;
    public ConsoleController console;
    public Button chatButton;
    public InputField chatInputField;
    public Button disconnectButton;
    public Button throwButton;
    public Button leftFootButton;
    public Button rightFootButton;
    public GraphicRaycaster graphicsRaycaster;

    /// <summary>
    /// Set by RegisterCallbacks and cleared by OnDestroy. It keeps ActivateWindow from subscribing
    /// twice and OnDestroy from unsubscribing events that were never added.
    /// </summary>
    bool callbacksRegistered;
    /// <summary>
    /// True between OnHelpEnabled and OnHelpDisabled. While it is set, control presses, gestures
    /// and the info and standings buttons are ignored.
    /// </summary>
    bool helpOn;
    /// <summary>
    /// Filled once in ActivateWindow. Its count doubles as the guard that the two lookup tables
    /// below have already been built.
    /// </summary>
    List<Button> swipableButtons = new List<Button>();
    /// <summary>
    /// Keyed by each button's own GameObject. If a press raycast hits any of these, PressHandler
    /// returns without pressing a control button.
    /// </summary>
    Dictionary<GameObject, Button> ignoreButtons = new Dictionary<GameObject, Button>();
    /// <summary>
    /// Keyed by the parent GameObject of each control button, which is what the raycast hits. The
    /// same parent is repositioned in ActivateWindow and toggled in OnNewThrow.
    /// </summary>
    Dictionary<GameObject, Button> buttons = new Dictionary<GameObject, Button>();
    /// <summary>
    /// Maps a touch finger id to the control button that finger is currently holding, so several
    /// fingers can hold different buttons at once.
    /// </summary>
    Dictionary<int, Button> lastSwipeButtons = new Dictionary<int, Button>();

    /// <summary>
    /// Static, so the last displayed values are shared by all GameHUD instances and survive this
    /// object being destroyed. Counters therefore resume counting from what the player last saw.
    /// </summary>
    static float shownSuperSkill;
    static float shownCoins;

    /// <summary>
    /// The waiting-player count last written to waitingPlayersText. Update compares it with the
    /// live count to rewrite the text only when the count changes.
    /// </summary>
    public int ShownWaitingPlayers { get; private set; }

    TouchScreenGestureReader _gestureReader;
    /// <summary>
    /// Looks up the TouchScreenGestureReader on this object on first use and caches it.
    /// </summary>
    TouchScreenGestureReader GestureReader
    {
        get
        {
            if (_gestureReader == null)
                _gestureReader = GetComponent<TouchScreenGestureReader>();
            return _gestureReader;
        }
    }


    /// <summary>
    /// Prepares the HUD each time it opens. It registers callbacks once, builds the button tables
    /// once, applies saved button positions, and sets chat and console visibility before the base
    /// class activates the window.
    /// </summary>
    public override void ActivateWindow()
    {
        if (!callbacksRegistered)
            RegisterCallbacks();

        // Dictionary.Add throws on a duplicate key, so the tables are filled only on the first
        // activation.
        if (swipableButtons.Count == 0)
        {
            swipableButtons.Add(throwButton);
            swipableButtons.Add(leftFootButton);
            swipableButtons.Add(rightFootButton);

            buttons.Add(throwButton.transform.parent.gameObject, throwButton);
            buttons.Add(leftFootButton.transform.parent.gameObject, leftFootButton);
            buttons.Add(rightFootButton.transform.parent.gameObject, rightFootButton);

            ignoreButtons.Add(menuButton.gameObject, menuButton);
            ignoreButtons.Add(fastForwardButton.gameObject, fastForwardButton);
            ignoreButtons.Add(superSkillInfoButton.gameObject, superSkillInfoButton);
            ignoreButtons.Add(chatButton.gameObject, chatButton);
        }

        // A saved position, when present, moves the button's parent RectTransform. A button
        // without a saved position keeps its current anchoredPosition.
        if (Dir.acco.preferredThrowButtonPos != null)
            throwButton.transform.parent.GetComponent<RectTransform>().anchoredPosition = Dir.acco.preferredThrowButtonPos ?? Vector2.zero;

        if (Dir.acco.preferredLeftFootButtonPos != null)
            leftFootButton.transform.parent.GetComponent<RectTransform>().anchoredPosition = Dir.acco.preferredLeftFootButtonPos ?? Vector2.zero;
        
        if (Dir.acco.preferredRightFootButtonPos != null)
            rightFootButton.transform.parent.GetComponent<RectTransform>().anchoredPosition = Dir.acco.preferredRightFootButtonPos ?? Vector2.zero;

        disconnectButton.gameObject.SetActive(false);

        // The console shows only during live online play, and the chat button also needs ABPoints
        // of 1 or less. In every other case both are hidden.
        if (Dir.gm.CurrentMode == GameMode.Online && Dir.ogc.CurrentState == OnlineGameState.Playing)
        {
            if (Dir.acco.ABPoints <= 1)
                chatButton.gameObject.SetActive(true);
            else
                chatButton.gameObject.SetActive(false);

            console.gameObject.SetActive(true);
        }
        else
        {
            chatButton.gameObject.SetActive(false);
            console.gameObject.SetActive(false);
        }

        // Called last, so the window opens with its visibility already configured.
        base.ActivateWindow();
    }


    public void OnMenuButtonPressed()
    {
        if (currentOperation != WindowOperation.none)
            return;

        Dir.mm.ShowAbortSessionMenu();
    }


    /// <summary>
    /// Shows the chat field, selects it in the event system and sends a synthetic pointer click so
    /// the field enters editing. OnChatInputDone hides it again.
    /// </summary>
    public void OnChatButtonPressed()
    {
        if (currentOperation != WindowOperation.none)
            return;

        chatInputField.gameObject.SetActive(true);

        Dir.es.SetSelectedGameObject(chatInputField.gameObject);
        chatInputField.OnPointerClick(new PointerEventData(Dir.es));
    }


    /// <summary>
    /// Fast-forward is refused during live online play, where both players share the match pace.
    /// </summary>
    public void FastForward()
    {
        if (currentOperation != WindowOperation.none)
            return;

        if (Dir.gm.CurrentMode == GameMode.Online && Dir.ogc.CurrentState == OnlineGameState.Playing)
            return;

        Dir.gm.StartFastForward();
    }


    public void ShowSuperSkillInfo()
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        Dir.mm.ShowSuperSkillInfoMenu();
    }


    /// <summary>
    /// Only raises a flag on the thrower; the thrower reads the flag itself. Presses during the
    /// Waiting phase are dropped.
    /// </summary>
    public void OnThrowButtonPressed()
    {
        if (helpOn || currentOperation != WindowOperation.none || Dir.thrower == null)
            return;

        if (Dir.rules.Phase == ThrowPhase.Waiting)
            return;

        Dir.thrower.throwButtonPressed = true;
    }


    public void OnThrowButtonReleased()
    {
        if (helpOn || currentOperation != WindowOperation.none || Dir.thrower == null)
            return;

        if (Dir.rules.Phase == ThrowPhase.Waiting)
            return;

        Dir.thrower.throwButtonReleased = true;
    }


    /// <summary>
    /// Unlike the throw handlers, foot presses are also passed on during the Waiting phase.
    /// </summary>
    public void OnLeftFootButtonPressed()
    {
        if (helpOn || currentOperation != WindowOperation.none || Dir.thrower == null)
            return;

        Dir.thrower.leftStepButtonPressed = true;
    }


    public void OnRightFootButtonPressed()
    {
        if (helpOn || currentOperation != WindowOperation.none || Dir.thrower == null)
            return;

        Dir.thrower.rightStepButtonPressed = true;
    }


    public void OnOnlineStandingsButtonPressed()
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        Dir.mm.ShowOnlineStandingsMenu();
    }


    /// <summary>
    /// Does nothing unless a network client exists and reports being connected.
    /// </summary>
    public void OnDisconnectPressed()
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        if (Dir.nm.client != null && Dir.nm.client.isConnected)
        {
            Network.Disconnect(0);
        }
    }


    /// <summary>
    /// Example: shownCoins is 120 and Coins is 150. The coins counter starts at 120 and counts up
    /// to 150, and shownCoins becomes 150 at once, so the next call starts from 150.
    /// </summary>
    void UpdateCounters()
    {
        coinsCounter.Init(shownCoins);
        coinsCounter.CountTarget = Dir.acco.Coins;
        shownCoins = Dir.acco.Coins;

        // The super-skill counter starts from shownSuperSkill, which Update copies from the
        // counter's ShownValue every frame. It is only set when there is an active player.
        if (Dir.gc != null && Dir.gc.ActivePlayer != null)
        {
            superSkillCounter.Init(shownSuperSkill);
            superSkillCounter.CountTarget = Dir.gc.ActivePlayer.SuperSkill;
        }
    }


    /// <summary>
    /// Subscribes to game, menu and rules events and installs the gesture handlers. Dir.gm, Dir.mm,
    /// Dir.rules and the gesture reader must already exist when this runs.
    /// </summary>
    public void RegisterCallbacks()
    {
        Dir.gm.NewThrowCallbacks += OnNewThrow;
        Dir.gm.HelpEnabledCallbacks += OnHelpEnabled;
        Dir.gm.HelpDisabledCallbacks += OnHelpDisabled;
        Dir.mm.EventCallbacks += OnMenuEvent;
        Dir.rules.RunStartCallbacks += OnRunStart;

        GestureReader.AddPressHandler(PressHandler);
        GestureReader.RegisterMoveHandler(MoveHandler);
        GestureReader.RegisterReleaseHandler(ReleaseHandler);

        callbacksRegistered = true;
    }


    /// <summary>
    /// Removes the game, menu and rules subscriptions so those publishers no longer call into a
    /// destroyed HUD.
    /// </summary>
    void OnDestroy()
    {
        if (!callbacksRegistered)
            return;

        Dir.gm.NewThrowCallbacks -= OnNewThrow;
        Dir.gm.HelpEnabledCallbacks -= OnHelpEnabled;
        Dir.gm.HelpDisabledCallbacks -= OnHelpDisabled;
        Dir.mm.EventCallbacks -= OnMenuEvent;
        Dir.rules.RunStartCallbacks -= OnRunStart;

        callbacksRegistered = false;
    }


    /// <summary>
    /// Hides the heading, menu and fast-forward controls and disables the gesture reader, so no
    /// swipe handlers fire while help is shown.
    /// </summary>
    void OnHelpEnabled()
    {
        helpOn = true;

        headingText.gameObject.SetActive(false);
        menuButton.gameObject.SetActive(false);
        fastForwardButton.gameObject.SetActive(false);
        GestureReader.enabled = false;
    }


    void OnHelpDisabled()
    {
        helpOn = false;

        headingText.gameObject.SetActive(true);

        // Restores only one of the two corner buttons: menu while waiting to start, fast-forward
        // once a throw is under way.
        if (Dir.rules.Phase == ThrowPhase.Waiting)
            menuButton.gameObject.SetActive(true);
        else
            fastForwardButton.gameObject.SetActive(true);

        GestureReader.enabled = true;
    }


    /// <summary>
    /// Reconfigures the whole HUD for the throw that is starting. The first part picks per-mode
    /// visibility and heading colour, and the second part picks which corner buttons are shown.
    /// </summary>
    void OnNewThrow()
    {
        competitorNameText.gameObject.SetActive(Dir.gc.ActivePlayer != Dir.acco);
        competitorNameText.text = Dir.gc.ActivePlayer.PublicName;
        
        // The timeout is shown only in live online play on the local player's own turn. Update
        // hides it again once the throw resolves.
        timeoutText.gameObject.SetActive(Dir.gm.CurrentMode == GameMode.Online && 
            Dir.ogc.CurrentState == OnlineGameState.Playing && !Dir.gc.IsCompetitorsTurn);

        waitingText.gameObject.SetActive(Dir.gm.CurrentMode == GameMode.Online && 
            Dir.ogc.CurrentState == OnlineGameState.WaitingMatchedGame);


        waitingPlayersText.gameObject.SetActive(Dir.gm.CurrentMode == GameMode.Online && 
            Dir.ogc.CurrentState == OnlineGameState.WaitingMatchedGame);


        onlineStandingsButton.gameObject.SetActive(Dir.gm.CurrentMode == GameMode.Online && 
            Dir.ogc.CurrentState == OnlineGameState.Playing && Dir.gc.ActivePlayer != Dir.acco);

        // Fills the waiting-players text straight away when it has just become visible, instead of
        // waiting for Update to detect a count change.
        if (waitingPlayersText.gameObject.activeInHierarchy)
            UpdateWaitingPlayersText();


        // Competition
        if (Dir.gm.CurrentMode == GameMode.Competition && Dir.cgc.IsCompetitorsTurn)
        {
            superSkillVisu.SetActive(false);
            superSkillCounter.gameObject.SetActive(false);

            coinsVisu.SetActive(false);
            coinsCounter.gameObject.SetActive(false);

            throwButton.gameObject.transform.parent.gameObject.SetActive(false);
            leftFootButton.gameObject.transform.parent.gameObject.SetActive(false);
            rightFootButton.gameObject.transform.parent.gameObject.SetActive(false);

            headingText.colorGradient = Dir.mm.redGradient;
        }
        // Online
        else if (Dir.gm.CurrentMode == GameMode.Online && Dir.ogc.IsCompetitorsTurn)
        {
            superSkillVisu.SetActive(false);   
            superSkillCounter.gameObject.SetActive(false);

            coinsVisu.SetActive(false);
            coinsCounter.gameObject.SetActive(false);

            throwButton.gameObject.transform.parent.gameObject.SetActive(false);
            leftFootButton.gameObject.transform.parent.gameObject.SetActive(false);
            rightFootButton.gameObject.transform.parent.gameObject.SetActive(false);

            headingText.colorGradient = Dir.mm.redGradient;

            // Counters are refreshed even though they are hidden, so shownCoins stays current for
            // the next time they are shown.
            UpdateCounters();

            // The chat button is re-evaluated here because OnNewThrow fires again on each online
            // turn.
            if (Dir.acco.ABPoints <= 1)
                chatButton.gameObject.SetActive(true);
            else if (chatButton.gameObject.activeInHierarchy)
                chatButton.gameObject.SetActive(false);
        }
        else
        {
            superSkillVisu.SetActive(true);
            superSkillCounter.gameObject.SetActive(true);

            coinsVisu.SetActive(true);
            coinsCounter.gameObject.SetActive(true);

            throwButton.gameObject.transform.parent.gameObject.SetActive(true);
            leftFootButton.gameObject.transform.parent.gameObject.SetActive(true);
            rightFootButton.gameObject.transform.parent.gameObject.SetActive(true);

            // Dir.cgc.State is read regardless of mode, so the gold gradient applies whenever the
            // competition is not Ongoing, including outside competition mode.
            if (Dir.cgc.State == CompetitionState.Ongoing)
                headingText.colorGradient = Dir.mm.greenGradient;
            else
                headingText.colorGradient = Dir.mm.goldGradient;


            UpdateCounters();
        }


        // On an online competitor's turn only the menu remains. On a competition competitor's turn
        // only fast-forward remains. On the player's own turn menu and super-skill info are shown.
        if (Dir.gm.CurrentMode == GameMode.Online && Dir.gc.IsCompetitorsTurn)
        {
            superSkillInfoButton.gameObject.SetActive(false);
            menuButton.gameObject.SetActive(true);
            fastForwardButton.gameObject.SetActive(false);
        }
        else if (Dir.gm.CurrentMode == GameMode.Competition && Dir.gc.IsCompetitorsTurn)
        {
            superSkillInfoButton.gameObject.SetActive(false);
            menuButton.gameObject.SetActive(false);
            fastForwardButton.gameObject.SetActive(true);
        }
        else
        {
            menuButton.gameObject.SetActive(true);
            superSkillInfoButton.gameObject.SetActive(true);
            fastForwardButton.gameObject.SetActive(false);
        }


        // The bare object test skips the refresh when the console reference is missing or
        // destroyed.
        if (Dir.gm.CurrentMode == GameMode.Online && console)
            console.Refresh(Dir.ncs);
    }


    /// <summary>
    /// Once the run starts in offline modes, or while still waiting for an online match, the menu
    /// and info buttons give way to fast-forward.
    /// </summary>
    void OnRunStart()
    {        
        if (Dir.gm.CurrentMode != GameMode.Online || Dir.ogc.CurrentState == OnlineGameState.WaitingMatchedGame)
        {
            menuButton.gameObject.SetActive(false);
            superSkillInfoButton.gameObject.SetActive(false);
            fastForwardButton.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// Keeps the HUD in step with the menu stack: it reopens when no menu is active and a game is
    /// on, and closes as soon as any menu opens.
    /// </summary>
    void OnMenuEvent(MenuManager.EventType eventType, MenuController menu)
    {
        if (!Dir.mm.IsAnyMenuActive && Dir.gm.CurrentMode != GameMode.None && Dir.gc.IsGameOn)
        {
            // Reactivation also covers a HUD caught mid-deactivation, so closing a menu during the
            // HUD's fade-out brings the HUD back. Counters are set first so they count from the
            // stored values.
            if (!gameObject.activeInHierarchy || currentOperation == WindowOperation.deactivating)
            {
                UpdateCounters();
                ActivateWindow();
            }
        }
        else if (Dir.mm.IsAnyMenuActive && gameObject.activeInHierarchy)
        {
            DeactivateWindow();
        }
    }


    /// <summary>
    /// Turns a touch press into a control-button press. It raycasts the UI at the touch point,
    /// skips the press if it lands on a non-control button, and otherwise presses the nearest
    /// control button under the finger.
    /// </summary>
    void PressHandler(GestureInfo gi)
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        // Get UI element hit by press event
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = gi.LastTouch.position;

        // A world point one unit along the camera ray through the touch. Distances from it to
        // button positions rank overlapping hits.
        Vector3 hitPoint = Dir.cam.ScreenPointToRay(gi.LastTouch.position).GetPoint(1f);

        // Get all raycast results for the hit point
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        graphicsRaycaster.Raycast(pointerEventData, raycastResults);

        Button closestButton = null;
        float closestButtonDistance = -1f;

        // Find the nearest button if there is any
        foreach (RaycastResult r in raycastResults)
        {
            if (r.gameObject != null)
            {
                // Touching the menu, fast-forward, info or chat button aborts the whole press,
                // even if a control button is hit too.
                if (ignoreButtons.ContainsKey(r.gameObject))
                    return;

                if (buttons.ContainsKey(r.gameObject))
                {
                    Button b = buttons[r.gameObject];
                    float d = Vector3.Distance(hitPoint, b.gameObject.transform.position);

                    // Ties keep the first button found, because a later hit must be strictly
                    // closer to replace it.
                    if (closestButton == null || d < closestButtonDistance)
                    {
                        closestButton = b;
                        closestButtonDistance = d;
                    }
                }
            }
        }

        if (closestButton != null)
        {
            // Recording the button per finger lets MoveHandler and ReleaseHandler act on the same
            // button later.
            lastSwipeButtons[gi.FingerId] = closestButton;
            SimulateButtonPress(closestButton);
        }
    }


    /// <summary>
    /// Releases whatever button this finger was holding and forgets the finger. A finger with no
    /// recorded button does nothing.
    /// </summary>
    void ReleaseHandler(GestureInfo gi)
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        Button lastSwipeButton = lastSwipeButtons.ContainsKey(gi.FingerId) ? lastSwipeButtons[gi.FingerId] : null;

        if (lastSwipeButton != null)
        {
            SimulateButtonRelease(lastSwipeButton);
            lastSwipeButtons.Remove(gi.FingerId);
        }
    }


    /// <summary>
    /// Lets a finger slide between control buttons. Each move finds the nearest control button
    /// under the finger and, if it differs from the one this finger holds, switches to it.
    /// </summary>
    void MoveHandler(GestureInfo gi)
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        // Get UI element hit by press event
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = gi.LastTouch.position;

        // Get nearest button when swiping: = "button below finger but not too far"
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        Button b0 = null, b1 = null;
        float b1dist = -1f;
        Vector3 hitPoint = Dir.cam.ScreenPointToRay(gi.LastTouch.position).GetPoint(1f);

        graphicsRaycaster.Raycast(pointerEventData, raycastResults);

        // Get nearest button under or near finger
        foreach (RaycastResult r in raycastResults)
        {
            if (buttons.ContainsKey(r.gameObject))
            {
                Button b = buttons[r.gameObject]; 
                float d = Vector3.Distance(hitPoint, b.gameObject.transform.position);

                if (b1 == null || d < b1dist)
                {
                    b1 = b;
                    b1dist = d;
                }
            }
        }

        // Example: a finger slides from the left foot onto the right foot. The left foot gets a
        // release, which has no effect for foot buttons, and the right foot is pressed again.
        // Sliding off the throw button onto empty space releases the throw.
        Button lastSwipeButton = lastSwipeButtons.ContainsKey(gi.FingerId) ? lastSwipeButtons[gi.FingerId] : null;

        // If button was added or removed since last OnPressedButton()...
        if (b1 != lastSwipeButton)
        {
            // ... release last button
            if (lastSwipeButton != null)
                SimulateButtonRelease(lastSwipeButton);

            // ... and press new button
            if (b1 != null)
            {
                SimulateButtonPress(b1);
                lastSwipeButtons[gi.FingerId] = b1;
            }
            else
                lastSwipeButtons.Remove(gi.FingerId);
        }
    }
    

    /// <summary>
    /// Sends the text only when it is non-empty and Dir.lnp exists. The field is cleared and hidden
    /// in every case.
    /// </summary>
    public void OnChatInputDone()
    {
        if (!string.IsNullOrEmpty(chatInputField.text) && Dir.lnp != null)
        {
            Dir.lnp.SendChatMessage(chatInputField.text);
        }

        chatInputField.text = string.Empty;
        chatInputField.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs every frame. It records the displayed super-skill value, maps Escape to the visible
    /// corner button, maintains the timeout and waiting texts, then rewrites the heading and button
    /// interactability.
    /// </summary>
    void Update()
    {
        // Shown counter value may lag behind influencing the progression of the wand's value. Use only "real" value here.
        shownSuperSkill = superSkillCounter.ShownValue;

        // By unity default, the 'escape' key is a synonym for the "android back button".
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // When both corner buttons are visible, fast-forward takes precedence over the menu.
            if (fastForwardButton.gameObject.activeInHierarchy)
                FastForward();
            else if (menuButton.gameObject.activeInHierarchy)
                OnMenuButtonPressed();
        }

        if (timeoutText.gameObject.activeInHierarchy)
        {
            // Without Dir.ncs the fallback of 15 seconds is above 10, so the timer text stays
            // blank.
            float timeLeft = (Dir.ncs == null) ? 15f : Dir.ncs.ThrowTimeLeft;

            // Example: at 12.4 seconds left the text is empty, and at 7.6 it reads "8". Once the
            // throw resolves or the time goes negative, the text is hidden until OnNewThrow shows
            // it again.
            if (Dir.rules.Phase.In(ThrowPhase.Thrown, ThrowPhase.Overstepped, ThrowPhase.Landed) || timeLeft < 0f)
                timeoutText.gameObject.SetActive(false);
            else if (timeLeft > 10f) // Don't update text for a long time if it is not going to be relevant during a long time.
                timeoutText.text = string.Empty;
            else
                timeoutText.text = timeLeft.ToString("F0");
        }

        if (waitingPlayersText.gameObject.activeInHierarchy && ShownWaitingPlayers != Dir.ogc.WaitingPlayerCount)
            UpdateWaitingPlayersText();
        

        SetHeadingText();
        SetInteractableButtons();
    }


    /// <summary>
    /// A count of zero clears the text instead of showing a zero count. The shown count is stored
    /// even then, so Update stops rewriting it.
    /// </summary>
    void UpdateWaitingPlayersText()
    {
        if (Dir.ogc.WaitingPlayerCount == 0)
            waitingPlayersText.text = string.Empty;
        else
            waitingPlayersText.text = OurTools.Translate("Online_N waiting players", Dir.ogc.WaitingPlayerCount);

        ShownWaitingPlayers = Dir.ogc.WaitingPlayerCount;
    }


    /// <summary>
    /// Builds the heading from the throw phase. It returns without touching the existing text when
    /// rules, game controller or active player are missing.
    /// </summary>
    void SetHeadingText()
    {
        if (Dir.rules == null || Dir.gc == null || Dir.gc.ActivePlayer == null)
            return;

        string text = string.Empty;
        bool isComp = false;

        // isComp is only true on an online competitor's turn. It suppresses the instruction words
        // so the local player is not told to run or throw.
        if (Dir.gm.CurrentMode == GameMode.Online && Dir.gc.IsCompetitorsTurn)
            isComp = true;

        // While waiting, the first matching branch wins: rage, zen and bunny flags from the last
        // throw record, then the competition throw counter, then the aim prompt.
        if (Dir.rules.Phase == ThrowPhase.Waiting)
        {
            if (Dir.gm.CurrentThrowRecord == null)
            {
                
            }
            else if (Dir.gm.CurrentThrowRecord.wasRageOn)
            {
                text += OurTools.Translate("Game_Rage");
            }
            else if (Dir.gm.CurrentThrowRecord.wasZenOn)
            {
                text += OurTools.Translate("Game_Zen");
            }
            else if (Dir.gm.CurrentThrowRecord.wasBunnyOn)
            {
                text += OurTools.Translate("Game_Bunny");
            }
            else if (Dir.gm.CurrentMode == GameMode.Competition && Dir.cgc.State == CompetitionState.Ongoing)
            {
                // Integer division gives two turns per throw number. For example, TurnNumber 5
                // gives 5 / 2 + 1 = 3, shown as "3/" followed by throwsPerPlayer.
                int throwNo = Dir.cgc.TurnNumber / 2 + 1;
                text += OurTools.Translate("Game_Throw") + " " + throwNo + "/" + Dir.cgc.throwsPerPlayer;
            }
            else if (!isComp)
            {
                text += OurTools.Translate("Game_Aim");
            }
        }
        else if (Dir.rules.Phase == ThrowPhase.Running)
        {
            // The instruction switches from run to throw once the thrower passes the throw line on
            // the x axis.
            if (Dir.thrower.transform.position.x < Dir.lev.ThrowLine.transform.position.x)
            {
                if (!isComp)
                    text += OurTools.Translate("Game_Run");
            }
            else
            {
                if (!isComp)
                    text += OurTools.Translate("Game_Throw");
            }
        }
        else if (Dir.rules.Phase == ThrowPhase.Aiming)
        {
            if (!isComp)
                text += OurTools.Translate("Game_Throw");
        }
        else if (Dir.rules.Phase == ThrowPhase.Overstepped)
        {
            text += OurTools.Translate("Game_Overstepped!");
        }
        else if (Dir.rules.Phase == ThrowPhase.Thrown)
        {
            // The score is shown with two decimals, for example 12.345 becomes "12.35 m".
            text += Dir.rules.Score.ToString("F2") + " m";
        }
        else if (Dir.rules.Phase == ThrowPhase.Landed)
        {
            text += Dir.rules.Score.ToString("F2") + " m";
        }

        headingText.text = text;
    }

    /// <summary>
    /// Sets which control buttons accept input in each phase. Each property is written only when it
    /// differs, and phases not listed leave the buttons unchanged.
    /// </summary>
    void SetInteractableButtons()
    {
        if (Dir.rules.Phase == ThrowPhase.Waiting)
        {
            if (throwButton.interactable)
                throwButton.interactable = false;

            if (!leftFootButton.interactable)
                leftFootButton.interactable = true;

            if (!rightFootButton.interactable)
                rightFootButton.interactable = true;
        }
        else if (Dir.rules.Phase == ThrowPhase.Running)
        {
            // When the next foot is fixed, only that foot's button is enabled, so the player must
            // alternate feet.
            if (Dir.thrower.NextRunFoot == Thrower.Foot.Any)
            {
                if (!leftFootButton.interactable)
                    leftFootButton.interactable = true;

                if (!rightFootButton.interactable)
                    rightFootButton.interactable = true;
            }
            else
            {
                bool left = Dir.thrower.NextRunFoot == Thrower.Foot.Left;
                bool right = !left;

                if (leftFootButton.interactable != left)
                    leftFootButton.interactable = left;

                if (rightFootButton.interactable != right)
                    rightFootButton.interactable = right;
            }

            if (!throwButton.interactable)
            {
                // Example: with the throw line at x 100, a thrower at x 81 enables throw and one
                // at x 79 does not. Once enabled during the run it is never turned off until the
                // phase changes.
                bool tLine = Dir.thrower.transform.position.x > Dir.lev.ThrowLine.transform.position.x - 20f;

                if (tLine)
                    throwButton.interactable = true;
            }
        }
        else if (Dir.rules.Phase == ThrowPhase.Aiming)
        {
            if (leftFootButton.interactable)
                leftFootButton.interactable = false;

            if (rightFootButton.interactable)
                rightFootButton.interactable = false;

            if (throwButton.interactable)
                throwButton.interactable = false;
        }
        else if (Dir.rules.Phase == ThrowPhase.Overstepped ||
            Dir.rules.Phase == ThrowPhase.Thrown ||
            Dir.rules.Phase == ThrowPhase.Landed)
        {
            if (leftFootButton.interactable)
                leftFootButton.interactable = false;

            if (rightFootButton.interactable)
                rightFootButton.interactable = false;

            if (throwButton.interactable)
                throwButton.interactable = false;
        }
    }


    /// <summary>
    /// Public entry points for pressing and releasing the control buttons from code. They use the
    /// same path and the same guards as touch input.
    /// </summary>
    public void SimulateThrowButtonPress(float pressTime = 0f)
    {
        SimulateButtonPress(throwButton, pressTime);
    }


    public void SimulateThrowButtonRelease()
    {
        SimulateButtonRelease(throwButton);
    }


    public void SimulateLeftFootButtonPress(float pressTime = 0f)
    {
        SimulateButtonPress(leftFootButton, pressTime);
    }


    public void SimulateLeftFootButtonRelease()
    {
        SimulateButtonRelease(leftFootButton);
    }


    public void SimulateRightFootButtonPress(float pressTime = 0f)
    {
        SimulateButtonPress(rightFootButton, pressTime);
    }


    public void SimulateRightFootButtonRelease()
    {
        SimulateButtonRelease(rightFootButton);
    }


    /// <summary>
    /// Turns a button into its press handler. It skips hidden or missing buttons and is blocked by
    /// help or window operations.
    /// </summary>
    void SimulateButtonPress(Button button, float pressTime = 0f)
    {
        if (helpOn || currentOperation != WindowOperation.none)
            return;

        if (button == null)
            return;

        if (!button.gameObject.activeInHierarchy)
            return;

        if (button == leftFootButton)
            OnLeftFootButtonPressed();
        else if (button == rightFootButton)
            OnRightFootButtonPressed();
        else if (button == throwButton)
            OnThrowButtonPressed();


        // A non-zero pressTime schedules an automatic release after that many seconds, giving a
        // timed hold.
        if (pressTime != 0f)
            StartCoroutine(SimulateButtonReleaseRoutine(button, pressTime));
    }


    /// <summary>
    /// Only the throw button has a release action. Releases on foot buttons are accepted and do
    /// nothing.
    /// </summary>
    void SimulateButtonRelease(Button button)
    {
        if (button == null)
            return;

        if (!button.gameObject.activeInHierarchy)
            return;

        if (button == throwButton)
        {
            OnThrowButtonReleased();
        }
    }


    /// <summary>
    /// WaitForSeconds uses scaled game time, so the simulated hold follows time-scale changes and
    /// pauses with the game.
    /// </summary>
    IEnumerator SimulateButtonReleaseRoutine(Button button, float delay)
    {
        yield return new WaitForSeconds(delay);
        SimulateButtonRelease(button);
    }
}
