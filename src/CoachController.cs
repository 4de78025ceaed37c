/*
 * Drives an on-screen coach that reacts to each throw with a talk bubble, a facial pose and ground
 * markers for start timing. The game manager signals a new throw, which starts DoCoaching; that
 * coroutine chooses a message and pose from the previous throw's record and fades the bubble in.
 * When the thrower starts running, or help or a menu opens, FadeoutMessage fades the bubble and
 * the markers away. The fade-in and fade-out coroutines coordinate through the shared
 * fadeoutStarted flag and the throw counter.
 */
using ElriNex;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoachController : Singleton<CoachController>
{
    public GameObject neutralVisualization = null;
    public GameObject instructVisualization = null;
    public GameObject happyVisualization = null;

    public AudioClip[] happySounds = null;
    public AudioClip[] neutralSounds = null;
    public AudioClip[] unhappySounds = null;

    public GameObject talkBubble = null;
    public SpriteRenderer[] talkBubbleRenderers = null;

    public TMPro.TextMeshPro ourMessage = null;

    public PositionHintController positionHintPrefab = null;

    public float talkBubbleFadeTime = 0.5f;

    /// <summary>
    /// Marker objects created by SetPositionHints; this component owns them and destroys them in
    /// ClearPositionHints.
    /// </summary>
    List<PositionHintController> positionHints = new List<PositionHintController>();

    bool helpOn = false;
    /// <summary>
    /// Set by FadeoutMessage and cleared by Say, so a fade-in that is still running stops raising
    /// alpha once a fade-out has begun.
    /// </summary>
    bool fadeoutStarted = false;
    /// <summary>
    /// Guards OnEnable so the handlers are added only once, even though the object is toggled on
    /// and off by OnGameModeChanged.
    /// </summary>
    bool callbacksRegistered = false;

    void Start()
    {
        // The bubble starts hidden until the first Say.
        if (talkBubble != null)
        {
            talkBubble.SetActive(false);
        }
    }

    void OnHelpEnabled()
    {
        helpOn = true;

        // Coroutines cannot be started on an inactive object, so the help state is still recorded
        // but no fade is run.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(FadeoutMessage(0.3f));
    }

    void OnMenuEnabled(MenuController menu)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(FadeoutMessage(0.3f));
    }

    void OnHelpDisabled()
    {
        helpOn = false;
    }

    /// <summary>
    /// Hides the coach entirely in online mode. This works as a toggle because the handlers stay
    /// registered while the object is inactive, so a later mode change can reactivate it.
    /// </summary>
    void OnGameModeChanged()
    {
        if (Dir.gm.CurrentMode == GameMode.Online)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    void OnLevelWasLoaded()
    {
        OnGameModeChanged();
    }

    void OnEnable()
    {
        // Registration happens on the first enable only, and there is no matching removal on
        // disable. Unsubscribing in OnDisable would stop OnGameModeChanged from ever turning the
        // object back on.
        if (!callbacksRegistered)
        {
            Dir.gm.NewThrowCallbacks += OnNewThrow;
            Dir.gm.HelpEnabledCallbacks += OnHelpEnabled;
            Dir.gm.HelpDisabledCallbacks += OnHelpDisabled;
            Dir.gm.GameModeChangedCallbacks += OnGameModeChanged;
            Dir.mm.EnableMenuCallbacks += OnMenuEnabled;

            callbacksRegistered = true;
        }
    }

    void OnDestroy()
    {
        // Dir.gm is checked because it may already be gone during shutdown; the menu handler is
        // removed in the same block.
        if (callbacksRegistered && Dir.gm != null)
        {
            Dir.gm.NewThrowCallbacks -= OnNewThrow;
            Dir.gm.HelpEnabledCallbacks -= OnHelpEnabled;
            Dir.gm.HelpDisabledCallbacks -= OnHelpDisabled;
            Dir.gm.GameModeChangedCallbacks -= OnGameModeChanged;
            Dir.mm.EnableMenuCallbacks -= OnMenuEnabled;
        }

        if (Dir.thrower != null)
        {
            Dir.thrower.StartRunningCallbacks -= OnStartRun;
        }
    }

    void OnNewThrow()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (talkBubble != null)
        {
            talkBubble.SetActive(false);
        }

        // Removing before adding keeps exactly one OnStartRun subscription, however many throws
        // have happened.
        Dir.thrower.StartRunningCallbacks -= OnStartRun;
        Dir.thrower.StartRunningCallbacks += OnStartRun;
        StartCoroutine(DoCoaching());
    }

    void OnStartRun()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        float delay = 0.5f;
        // While an opponent throws in an ongoing competition the message stays up longer: 1.5 s
        // instead of 0.5 s.
        if (Dir.cgc.State == CompetitionState.Ongoing && Dir.cgc.IsCompetitorsTurn)
        {
            delay = 1.5f;
        }
        StartCoroutine(FadeoutMessage(delay));
    }

    enum Feeling { Happy, Neutral, Unhappy };

    IEnumerator DoCoaching()
    {
        // Polls once per frame until the throw has been running for 0.3 s of real time.
        while (Dir.rules.ElapsedThrowRealTime < 0.3f)
        {
            yield return true;
        }

        // If the throw has already left the starting phase by then, no coaching is given for it.
        if (Dir.rules.Phase != ThrowPhase.Starting)
        {
            // Ignore
            yield break;
        }

        // Branches are tried in order: our turn in a competition, a finished competition, the very
        // first throw of the first game, the second throw of that game, and then general feedback.
        // On our turn the coach speaks only when trailing after the first turn; otherwise only the
        // pose changes.
        if (Dir.cgc.State == CompetitionState.Ongoing && !Dir.cgc.IsCompetitorsTurn)
        {
            SetVisu(neutralVisualization);

            if (Dir.cgc.TurnNumber > 0 && !Dir.cgc.PlayerLeads)
            {
                Say(OurTools.RandomSelectTranslated("Coach_A tough position!", "Coach_We need speed and accuracy!", "Coach_Give everything you have got!", "Coach_Just do your best!"));
            }
        }
        else if (Dir.cgc.State == CompetitionState.Finished)
        {
            if (Dir.cgc.PlayerWon)
            {
                Say(OurTools.RandomSelectTranslated("Coach_Great performance!", "Coach_Wohoo we did it!!", "Coach_Way to go champ!!"));
                SetVisu(happyVisualization);
                yield return new WaitForSeconds(2.0f);
                SetVisu(neutralVisualization);
            }
            else
            {
                Say(OurTools.RandomSelectTranslated("Coach_Too bad. Lets win the next one!", "Coach_Uh. Sometimes it goes like that.", "Coach_A silent moment now and then hard practice!"));
                SetVisu(instructVisualization);
                yield return new WaitForSeconds(2.0f);
                SetVisu(neutralVisualization);
            }
        }
        else if (Dir.gm.GameStartCount == 1 && Dir.gm.Throws == 0)
        {
            Say(OurTools.Translate("Coach_Welcome!"));
            SetVisu(happyVisualization);
            yield return new WaitForSeconds(2.0f);
            SetVisu(neutralVisualization);
        }
        else if (Dir.gm.GameStartCount == 1 && Dir.gm.Throws == 1)
        {
            ThrowRecord throwRecord = Dir.gm.PrevThrowRecord;
            // Tip for the second throw of the first game. For example, 35 m is at least 10 and
            // under 50, so the "Ok" tip is shown with a neutral pose.
            if (throwRecord.resultDistance < 10f)
            {
                Say(OurTools.Translate("Coach_HelpTipPoor"));
                SetVisu(neutralVisualization);
            }
            else if (throwRecord.resultDistance < 50f)
            {
                Say(OurTools.Translate("Coach_HelpTipOk"));
                SetVisu(neutralVisualization);
            }
            else
            {
                Say(OurTools.Translate("Coach_Nice first throw!"));
                SetVisu(happyVisualization);
                yield return new WaitForSeconds(2.0f);
                SetVisu(neutralVisualization);
            }
        }
        else
        {
            if (Dir.gm.Throws == 0)
            {
                Say(OurTools.Translate("Coach_Welcome_Let's throw some javelin!"));
                SetVisu(neutralVisualization);
            }
            else
            {
                ThrowRecord throwRecord = Dir.gm.PrevThrowRecord;

                string message = "";

                Feeling feeling = Feeling.Neutral;
                // Distance tiers pick the praise and the pose. Above 80 m gives a happy pose,
                // 70–80 m gives "Decent throw." with a neutral pose, over 50 up to 70 m gives no
                // praise and a neutral pose, and 50 m or less gives the instructing pose. For
                // example, 95 m falls in the >90 tier.
                if (throwRecord.resultDistance > 130f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_EPIC THROW!!!!!");
                    message += "\n";
                    SetVisu(happyVisualization);
                    feeling = Feeling.Happy;
                }
                else if (throwRecord.resultDistance > 120f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_UNBELIEVABLE THROW!!!!", "Coach_MONUMENTAL THROW!!!!");
                    message += "\n";
                    SetVisu(happyVisualization);
                    feeling = Feeling.Happy;
                }
                else if (throwRecord.resultDistance > 110f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_MAGICAL THROW!!!", "Coach_STUNNING THROW!!!");
                    message += "\n";
                    SetVisu(happyVisualization);
                    feeling = Feeling.Happy;
                }
                else if (throwRecord.resultDistance > 100f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_TERRIFIC THROW!!!", "Coach_SUPERIOR THROW!!!", "Coach_AWESOME THROW!!!");
                    message += "\n";
                    SetVisu(happyVisualization);
                    feeling = Feeling.Happy;
                }
                else if (throwRecord.resultDistance > 90f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Great Throw!!", "Coach_Very Good Throw!!", "Coach_Beautiful Throw!!");
                    message += "\n";
                    feeling = Feeling.Happy;
                    SetVisu(happyVisualization);
                }
                else if (throwRecord.resultDistance > 80f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Good throw!");
                    message += "\n";
                    SetVisu(happyVisualization);
                    feeling = Feeling.Happy;
                }
                else if (throwRecord.resultDistance > 50f)
                {
                    if (throwRecord.resultDistance > 70f)
                    {
                        message += OurTools.RandomSelectTranslated("Coach_Decent throw.");
                        message += "\n";
                    }
                    SetVisu(neutralVisualization);
                    feeling = Feeling.Neutral;
                }
                else
                {
                    SetVisu(instructVisualization);
                    feeling = Feeling.Unhappy;
                }

                // Markers from the previous throw are removed even when this throw gets none.
                ClearPositionHints();
                // At most one tip is added, in this priority: start timing, then an angle out of
                // the 20–65° range, then wind versus angle, then running speed for throws under 80
                // m. Positive aimError counts as late and negative as early, and the early band is
                // wider (beyond −0.5 rather than 0.3).
                if (throwRecord.aimError > 0.3f)
                {
                    SetPositionHints(throwRecord.aimError);

                    if (throwRecord.aimError < 0.6f)
                    {
                        message += OurTools.Translate("Coach_You started to throw a bit too late.");
                    }
                    else
                    {
                        // A large timing error overrides the praise pose with the instructing one,
                        // even after a long throw.
                        SetVisu(instructVisualization);
                        message += OurTools.Translate("Coach_You started to throw way too late.");
                    }
                }
                else if (throwRecord.aimError < -0.5f)
                {
                    SetPositionHints(throwRecord.aimError);

                    if (throwRecord.aimError > -1.0f)
                    {
                        message += OurTools.Translate("Coach_You started to throw a bit too early.");
                    }
                    else
                    {
                        SetVisu(instructVisualization);
                        message += OurTools.Translate("Coach_You started to throw way too early.");
                    }
                }
                else if (throwRecord.javelinAngle < 20f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Try to aim higher.", "Coach_Aim higher.", "Coach_Try aiming higher.");
                }
                else if (throwRecord.javelinAngle > 65f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Try to aim lower.", "Coach_Aim lower.", "Coach_Try aiming lower.");
                }
                else if (throwRecord.javelinAngle > 47.5f && throwRecord.wind < -6f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Aim lower in headwind.");
                }
                else if (throwRecord.javelinAngle < 42.5f && throwRecord.wind > 6f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Aim higher in tailwind.");
                }
                else if (throwRecord.resultDistance < 80f)
                {
                    message += OurTools.RandomSelectTranslated("Coach_Work on running faster.", "Coach_Try to run faster.", "Coach_Run as fast as you can.");
                }

                // The message can be empty, for example 60 m with no tip applying, in which case
                // the bubble still fades in with no text.
                Say(message);
                // Whatever the message, the pose reverts to neutral after 2 s.
                yield return new WaitForSeconds(2.0f);
                SetVisu(neutralVisualization);
            }
        }
    }

    void ClearPositionHints()
    {
        for (int i = 0; i < positionHints.Count; ++i)
        {
            Destroy(positionHints[i].gameObject);
        }
        positionHints.Clear();
    }

    void SetPositionHints(float aimError)
    {
        ClearPositionHints();

        // One marker is placed per two sign widths of error, truncated toward zero. For example,
        // signWidth 0.5 and aimError 2.3 gives 2.3 / 1.0 → 2 markers, at x offsets 0 and 1.0 from
        // the start line. An error smaller than two widths yields no markers.
        float signWidth = positionHintPrefab.SRenderer.bounds.extents.x * 2f;
        int numSigns = Mathf.Abs((int)(aimError / (signWidth * 2f)));
        // The markers extend toward positive x for late starts and toward negative x for early
        // ones.
        float sign = Mathf.Sign(aimError);
        for(int n = 0; n < numSigns; ++n)
        {
            PositionHintController posHintController = Instantiate(positionHintPrefab);
            Vector3 pos = Dir.lev.ThrowStartLine.transform.position;
            pos.x += sign * 2f * signWidth * n;
            // Markers sit at the track graphic's height rather than at the start line's y.
            pos.y = Dir.lev.TrackGraphic.transform.position.y;
            posHintController.transform.position = pos;
            positionHints.Add(posHintController);
        }
    }

    /// <summary>
    /// All three pose objects must be assigned. Passing null hides every pose.
    /// </summary>
    void SetVisu(GameObject visualization)
    {
        neutralVisualization.SetActive(false);
        instructVisualization.SetActive(false);
        happyVisualization.SetActive(false);
        if (visualization != null)
        {
            visualization.SetActive(true);
        }
    }

    void Say(string message)
    {
        // The text is updated even when the object is inactive, so it is already in place when the
        // object is shown again.
        ourMessage.text = message;

        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // The coroutine runs synchronously up to its first yield, so the bubble is already visible
        // at alpha 0 before the flag is cleared on the next line. The flag is checked only after
        // that yield, so clearing it here still lets this fade-in run.
        StartCoroutine(FadeinTalkBubble(0f));

        fadeoutStarted = false;
    }

    /// <summary>
    /// Applies the same alpha to every bubble sprite and to the text, so they fade as one.
    /// </summary>
    void SetTalkBubbleAlphas(float alpha)
    {
        foreach (SpriteRenderer spriteRenderer in talkBubbleRenderers)
        {
            spriteRenderer.SetAlpha(alpha);
        }
        ourMessage.alpha = alpha;
    }

    IEnumerator FadeinTalkBubble(float delay)
    {
        SetTalkBubbleAlphas(0f);
        talkBubble.SetActive(true);

        yield return new WaitForSeconds(delay);

        float startTime = Time.unscaledTime;
        // The fade-in gives up as soon as a fade-out starts, leaving the alpha wherever it
        // reached.
        while ((Time.unscaledTime - startTime) < talkBubbleFadeTime && !fadeoutStarted)
        {
            float alpha = Mathf.Lerp(0f, 1f, (Time.unscaledTime - startTime) / talkBubbleFadeTime);
            SetTalkBubbleAlphas(alpha);
            yield return true;
        }

        if (!fadeoutStarted)
        {
            SetTalkBubbleAlphas(1f);
        }
    }

    IEnumerator FadeoutMessage(float delay)
    {
        // Raising the flag first stops any fade-in still in progress from overwriting the
        // fade-out's alpha.
        fadeoutStarted = true;

        float startTime = Time.unscaledTime;

        // Fading starts from the current text alpha, so a half-faded-in bubble fades out from that
        // level.
        float startAlpha = ourMessage.alpha;
        // The throw count is captured so that a throw starting mid-fade can cancel this fade-out.
        int startThrowNum = Dir.gm.Throws;

        // Wait
        yield return new WaitForSeconds(delay);

        for (int i = 0; i < positionHints.Count; ++i)
        {
            positionHints[i].FadeOut();
        }

        // Both the loop and the final hide stop if a new throw has begun, which keeps the next
        // throw's bubble visible.
        while ((Time.unscaledTime - startTime) < talkBubbleFadeTime && (Dir.gm.Throws == startThrowNum))
        {
            float alpha = Mathf.Lerp(startAlpha, 0f, (Time.unscaledTime - startTime) / talkBubbleFadeTime);
            SetTalkBubbleAlphas(alpha);
            yield return true;
        }

        if (Dir.gm.Throws == startThrowNum)
        {
            talkBubble.SetActive(false);
        }
    }
}
