/*
 * Keeps a randomly placed crowd of spectator objects whose size follows the player's results, and
 * crossfades a crowd background loop to match its size. RegisterCallbacks hooks the throw and
 * final-score events and runs Init once. A final score above the expected score cheers and raises
 * the target headcount, and any other score lowers it. The next throw then applies that target by
 * spawning or destroying spectators. The target is kept per level id in a static dictionary, so it
 * carries over between instances during the session.
 */
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;


public class GrandStandController: MonoBehaviour2D {

    public GameObject[] spectatorPrefabs;
    public int maxSpectators;
    public int minSpectators;
    /// <summary>
    /// Static, so a later instance on the same level starts from this count instead of a fresh
    /// random one.
    /// </summary>
    private static Dictionary<string, int> sessionSpectators = new Dictionary<string, int>();
    public Transform[] rowStarts;
    public Transform[] rowEnds;
    public AudioClip[] bigCrowdCheers;
    public AudioClip[] smallCrowdCheers;

    public AudioClip[] bigCrowdBackgrounds;
    public AudioClip[] smallCrowdBackgrounds;
    enum BackgroundAudioType
    {
        None,
        BigCrowd,
        SmallCrowd
    };
    /// <summary>
    /// Starts as None, so the first UpdateSpectators call always starts a background loop.
    /// </summary>
    BackgroundAudioType currentBackgroundAudioType = BackgroundAudioType.None;

    /// <summary>
    /// Whichever of bgAudio1 and bgAudio2 plays now; the two alternate so one can fade out while
    /// the other fades in.
    /// </summary>
    public AudioSource activeBgAudio;
    public AudioSource bgAudio1;
    public AudioSource bgAudio2;


    public List<GameObject> spectators = new List<GameObject>();

    // Spectators beyond this many stop animating
    public int maxAnimatedSpectators = 350;

    // Crowd considered big after this many spectators
    public int bigCrowdSpectatorLimit = 500;

    public int maxCrowdChangePerRound = 50;

    /// <summary>
    /// The distance a final score must beat to count as good; never below 70.
    /// </summary>
    private float expectedScore;

    /// <summary>
    /// OnFinalScore sets this, but the crowd only moves to it on the next UpdateSpectators call.
    /// </summary>
    private int newSpectatorCount;

    /// <summary>
    /// Stops repeated RegisterCallbacks calls from adding the handlers twice or rerunning Init.
    /// </summary>
    private bool callbacksRegistered;

    private float currentHappinessLevel = 0.1f;

    public void RegisterCallbacks()
    {
        if ( !callbacksRegistered )
        {
            Dir.gm.NewThrowCallbacks += OnNewThrow;
            Dir.rules.FinalScoreCallbacks += OnFinalScore;
            callbacksRegistered = true;

            Init();
        }
    }

    private void DeregisterCallbacks()
    {
        if ( callbacksRegistered )
        {
            Dir.gm.NewThrowCallbacks -= OnNewThrow;
            Dir.rules.FinalScoreCallbacks -= OnFinalScore;
        }
    }

    void OnDestroy()
    {
        DeregisterCallbacks();
    }

    /// <summary>
    /// Uses the saved count, or a random one: with minSpectators 100 and a change of 50, the
    /// exclusive upper bound of Random.Range gives 100 to 149.
    /// </summary>
    private void Init()
    {
        if ( sessionSpectators.ContainsKey( Dir.lev.levelId ) )
        {
            newSpectatorCount = sessionSpectators[Dir.lev.levelId];
        }
        else
        {
            // First visit to this level, randomize count
            newSpectatorCount = Random.Range( minSpectators, minSpectators + maxCrowdChangePerRound );
        }

        CalculateExpectedScore();
        UpdateSpectators();
    }

    /// <summary>
    /// Applies the target left by the last final score, then recomputes the expectation from the
    /// throw records present now.
    /// </summary>
    private void OnNewThrow()
    {
        if ( !gameObject.activeInHierarchy )
        {
            return;
        }

        UpdateSpectators();

        CalculateExpectedScore();
    }

    private void OnFinalScore()
    {
        Audio.pitch = 1f;
        if ( !gameObject.activeInHierarchy )
        {
            return;
        }

        // A win grows the current crowd by 0 to 49 with the default change of 50, capped at
        // maxSpectators; a loss shrinks it by 0 to 15, since 50 / 3 is 16 and the bound is
        // exclusive, floored at minSpectators.
        if ( Dir.rules.FinalScore > expectedScore )
        {
            // Cheer!

            PlayCheerSound();

            // Let's randomize new height as positive

            newSpectatorCount = Mathf.Min( maxSpectators, spectators.Count + Random.Range( 0, maxCrowdChangePerRound ) );
        }
        else
        {
            // Randomize new height as negative

            newSpectatorCount = Mathf.Max( minSpectators, spectators.Count - Random.Range( 0, maxCrowdChangePerRound / 3 ) );
        }

        sessionSpectators[Dir.lev.levelId] = newSpectatorCount;
    }

    /// <summary>
    /// Takes the best distance B among the last 20 records (not filtered by level), or today's best
    /// if B is zero. It averages the throws above 75% of B and subtracts 3. Example: 60, 80 and 90
    /// give B 90 and a cut of 67.5, so 80 and 90 average 85 and the result is 82.
    /// </summary>
    private void CalculateExpectedScore()
    {
        var totalScore = 0f;
        var validThrows = 0;

        float expectedResultForThisLevel = 0f;
        for ( int i = Mathf.Max( 0, Dir.gm.ThrowRecords.Count - 20 ); i < Dir.gm.ThrowRecords.Count; i++ )
        {
            ThrowRecord record = Dir.gm.ThrowRecords[i];
            if ( record.resultDistance > expectedResultForThisLevel )
            {
                expectedResultForThisLevel = record.resultDistance;
            }
        }
        if ( expectedResultForThisLevel == 0f ) // Hasn't played the level? Go by the best we've seen yet
        {
            expectedResultForThisLevel = Dir.hsm.TodaysBestResult;
        }

        for ( int i = Mathf.Max( 0, Dir.gm.ThrowRecords.Count - 20 ); i < Dir.gm.ThrowRecords.Count; i++ )
        {
            ThrowRecord record = Dir.gm.ThrowRecords[i];
            // Only take into account throws that reach at least 75% of the best recent throw
            if ( record.resultDistance > Mathf.Max( expectedResultForThisLevel * 0.75f, 0f ) )
            {
                totalScore += record.resultDistance;
                validThrows++;
            }
        }

        // This is zero only when B was zero, because any positive best exceeds 75% of itself.
        if ( validThrows > 0 )
        {
            expectedScore = totalScore / (float)validThrows - 3f;
        }
        else
        {
            expectedScore = Dir.hsm.AlltimeBestResult * 0.8f; // No recent throws, expect 80% of the all-time best
        }

        if ( expectedScore < 70f )
        {
            expectedScore = 70f;
        }
    }

    /// <summary>
    /// Uses &gt;= while the background switch uses &gt;, so at exactly bigCrowdSpectatorLimit the
    /// cheer is big but the loop stays small.
    /// </summary>
    private void PlayCheerSound()
    {
        if ( spectators.Count >= bigCrowdSpectatorLimit )
        {
            Audio.PlayOneShot( bigCrowdCheers.RandomSelect() );
        }
        else
        {
            Audio.PlayOneShot( smallCrowdCheers.RandomSelect() );
        }
    }

    private int RandomizeAmountOfSpectators()
    {
        var count = Random.Range( this.minSpectators, this.maxSpectators );
        return count;
    }

    private void UpdateSpectators()
    {
        // Removes random spectators one per pass, so going from 120 to 100 takes 20 removals;
        // removal keeps the order of the rest.
        if ( spectators.Count > newSpectatorCount )
        {
            for ( var i = spectators.Count; i > newSpectatorCount; i-- )
            {
                var spectator = spectators[Random.Range( 0, spectators.Count )];
                spectators.Remove( spectator );
                Destroy( spectator );
            }
        }
        else if ( spectators.Count < newSpectatorCount )
        {
            GameObject newSpectator;

            // Each spectator gets a random row and a random point between that row's start and
            // end; z is drawn from the row's y range minus 10.
            for ( var i = spectators.Count; i < newSpectatorCount; i++ )
            {
                newSpectator = Instantiate( spectatorPrefabs.RandomSelect() );
                var rowNumber = Random.Range( 0, rowStarts.Length );
                var spawnLocation = new Vector3( Random.Range( rowStarts[rowNumber].position.x,
                                                               rowEnds[rowNumber].position.x ),
                                                 Random.Range( rowStarts[rowNumber].position.y,
                                                               rowEnds[rowNumber].position.y ),
                                                 Random.Range( rowStarts[rowNumber].position.y,
                                                               rowEnds[rowNumber].position.y ) - 10.0f
                                               );
                newSpectator.transform.parent = transform;
                newSpectator.transform.position = spawnLocation;
                // Cancels the parent's x scale, e.g. a stand scaled 2 along x gives spectators
                // 0.5.
                newSpectator.transform.localScale = new Vector3( 1 / transform.localScale.x, 1, 1 );
                if ( Random.Range( 0f, 1f ) < 0.5f )
                {
                    newSpectator.transform.localRotation = new Quaternion( 0, 180, 0, 0 );
                }

                // A spectator at local y 10 is divided by 2, so it ends up half size.
                if ( newSpectator.transform.localPosition.y > 5 )
                {
                    // Proper perspective
                    newSpectator.transform.localScale = newSpectator.transform.localScale /
                                                        ( newSpectator.transform.localPosition.y / 5 );
                }

                var newSpectatorAnimator = newSpectator.GetComponent<Animator>();
                if ( newSpectatorAnimator != null )
                {
                    // Randomize animation speeds so they don't all get sync'd
                    newSpectatorAnimator.speed = Random.Range( 1f, 2f );
                }
                spectators.Add( newSpectator );
            }
        }

        if ( spectators.Count > bigCrowdSpectatorLimit )
        {
            // Change to bigCrowdAudio
            if ( currentBackgroundAudioType != BackgroundAudioType.BigCrowd )
            {
                StartCoroutine( SwitchBackgroundAudio() );
                currentBackgroundAudioType = BackgroundAudioType.BigCrowd;
            }
        }
        else
        {
            if ( currentBackgroundAudioType != BackgroundAudioType.SmallCrowd )
            {
                StartCoroutine( SwitchBackgroundAudio() );
                currentBackgroundAudioType = BackgroundAudioType.SmallCrowd;
            }
        }

        // Runs after every resize, so the animator cap is reapplied each time.
        StartCoroutine( DisableExcessAnimators() );
    }

    /// <summary>
    /// Has no yield before its end, so it completes inside StartCoroutine. The old source fades out
    /// over one second. The other restarts at zero volume with a clip for the current crowd size
    /// and fades in over the same second.
    /// </summary>
    private IEnumerator SwitchBackgroundAudio()
    {
        if ( activeBgAudio != null )
        {
            StartCoroutine( FadeOutAudioSource( activeBgAudio, 1f ) );
        }
        // Change the game background audio

        // Select next audio source
        if ( activeBgAudio == bgAudio1 )
        {
            activeBgAudio = bgAudio2;
        }
        else
        {
            activeBgAudio = bgAudio1;
        }

        activeBgAudio.volume = 0f;
        activeBgAudio.loop = true;

        if ( spectators.Count > bigCrowdSpectatorLimit )
        {
            activeBgAudio.clip = bigCrowdBackgrounds.RandomSelect();
        }
        else
        {
            activeBgAudio.clip = smallCrowdBackgrounds.RandomSelect();
        }

        activeBgAudio.Play();

        StartCoroutine( FadeInAudioSource( activeBgAudio, 1f ) );

        yield break;
    }

    private IEnumerator FadeOutAudioSource( AudioSource audioSource, float time )
    {
        yield return StartCoroutine( ChangeVolumeRoutine( audioSource, time, 0f ) );
        yield break;
    }

    private IEnumerator FadeInAudioSource( AudioSource audioSource, float time )
    {
        yield return StartCoroutine( ChangeVolumeRoutine( audioSource, time, 1f ) );
        yield break;
    }

    /// <summary>
    /// Lerps from the current volume by real time elapsed, stepping about every 0.05 seconds, then
    /// sets newVolume exactly; a zero changeTime jumps straight to it.
    /// </summary>
    private IEnumerator ChangeVolumeRoutine( AudioSource audioSource, float changeTime, float newVolume )
    {
        var startTime = Time.realtimeSinceStartup;
        var startVolume = audioSource.volume;

        while ( Time.realtimeSinceStartup - startTime < changeTime )
        {
            audioSource.volume = Mathf.Lerp( startVolume, newVolume, ( Time.realtimeSinceStartup - startTime ) / changeTime );
            yield return new WaitForSeconds( 0.05f );
        }

        audioSource.volume = newVolume;

        yield break;
    }

    /// <summary>
    /// Enables every animator, then after one frame disables those past the first
    /// maxAnimatedSpectators in list order. New spectators are appended, so with 350 allowed and
    /// 400 present the 50 most recently added freeze.
    /// </summary>
    private IEnumerator DisableExcessAnimators()
    {
        if ( spectators == null )
        {
            yield break;
        }

        List<Animator> disableAnimators = new List<Animator>();

        // Turn everybody on
        int foundAnimators = 0;
        foreach ( GameObject spectator in spectators )
        {
            if ( spectator == null )
            {
                continue;
            }

            Animator animator = spectator.GetComponent<Animator>();
            if ( animator != null )
            {
                foundAnimators++;
                animator.enabled = true;
                if ( foundAnimators > maxAnimatedSpectators )
                {
                    disableAnimators.Add( animator );

                    // Jump to a random point of the current animation so the frozen spectators don't share a pose
                    animator.Play( animator.GetCurrentAnimatorStateInfo( 0 ).nameHash, 0, Random.Range( 0f, 1f ) );
                }
            }            
        }

        // Wait one frame so the animators get updated before being disabled
        yield return true;

        // Spectators can be destroyed during the waited frame, hence the null check.
        foreach ( Animator animator in disableAnimators )
        {
            if ( animator != null )
            {
                animator.enabled = false;
            }
        }

        // Let off-screen spectators skip their transform updates
        foreach ( GameObject spectator in spectators )
        {
            if ( spectator == null )
            {
                continue;
            }

            Animator animator = spectator.GetComponent<Animator>();
            if ( animator != null )
            {
                // CullUpdateTransforms keeps state advancing but skips writing transforms while
                // the renderer is not visible.
                animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
            }
        }
        

        yield break;
    }
}
