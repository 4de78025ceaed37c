/*
 * Shows interstitial and rewarded-video ads. Interstitials run only through static calls on an
 * Android Java class; rewarded videos are checked for readiness through Unity Ads and started
 * through both the Java class and Unity Ads. InitializeAds must run first, and it may start a
 * background coroutine that preloads interstitials. Each show call starts a wait coroutine that
 * mutes AudioListener and polls the Java class every 0.1 s until the ad is no longer pending. It
 * then restores the volume, updates the counters, calls the matching Action handlers and sends a
 * GameAnalytics design event.
 */
using System;
using System.Collections;
using GameAnalyticsSDK;
using ElriNex;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : Singleton<AdManager>
{
	public enum InterstitialResult
	{
		Shown = 0,
		Failure = 1
	}

	public enum VideoResult
	{
		Shown = 0,
		Failure = 1
	}

	/// <summary>
	/// Set only at the end of InitializeAds, and checked there so that repeat calls do nothing.
	/// </summary>
	public bool Initialized { get; private set; }

	public int VideoShowCount { get; private set; }

	public int VideoFailCount { get; private set; }

	/// <summary>
	/// Uses Time.time (scaled game time), unlike the realtimeSinceStartup clock the wait routines
	/// use for timing.
	/// </summary>
	public float LastVideoShownTime { get; private set; }

	public int InterstitialShowCount { get; private set; }

	public int InterstitialFailCount { get; private set; }

	public float LastInterstitialShownTime { get; private set; }

	/// <summary>
	/// Public multicast delegates; subscribers attach with += and are called from the wait
	/// coroutines after an ad finishes.
	/// </summary>
	public Action VideoShownHandlers;

	public Action VideoShowFailedHandlers;

	public Action InterstitialShownHandlers;

	public Action InterstitialShowFailedHandlers;

	/// <summary>
	/// Every native call builds a new AndroidJavaClass for this name and disposes it at the end of
	/// its using block.
	/// </summary>
	private string androidActivityClass = "com.selsaren.javelinmasters3.JavelinActivity";

	private string rewardVideoAdZoneId = "rewardedVideoZone";

	public void InitializeAds()
	{
		if (Initialized)
		{
			return;
		}
		string text = "YOUR_UNITY_ADS_GAME_ID";
		bool testMode = false;
		Advertisement.debugMode = Dir.gm.IsDebug;
		// Unity Ads is initialized only when the platform supports it and nothing has initialized
		// it yet.
		if (Advertisement.isSupported && !Advertisement.isInitialized)
		{
			Advertisement.Initialize(text, testMode);
		}
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(androidActivityClass))
		{
			if (Dir.gm.IsDebug)
			{
				androidJavaClass.CallStatic("EnableLogging");
			}
			androidJavaClass.CallStatic("InitAds");
		}
		// The purchase flag is read once here; MaintainInterstitialRoutine never checks it again.
		if (!Dir.acco.HasPurchases)
		{
			StartCoroutine(MaintainInterstitialRoutine());
		}
		else
		{
			SLog.d("AdManager::LoadInterstitial - disabled because ads removed by user");
		}
		Initialized = true;
	}

	/// <summary>
	/// Asks the native side on every read; the value is not cached.
	/// </summary>
	public bool InterstitialAvailable
	{
		get
		{
			bool result = false;
			using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(androidActivityClass))
			{
				result = androidJavaClass.CallStatic<bool>("IsInterstitialAvailable");
			}
			return result;
		}
	}

	public void ShowInterstitial()
	{
		// If ads are not initialized, this only logs; the native show call and the wait routine
		// still run.
		if (!Initialized)
		{
			SLog.e("AdManager::ShowInterstitialAd - ads not initialized!");
		}
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(androidActivityClass))
		{
			androidJavaClass.CallStatic("ShowInterstitialAd");
		}
		StartCoroutine(WaitInterstitialRoutine());
	}

	private void LoadInterstitial()
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(androidActivityClass))
		{
			androidJavaClass.CallStatic("LoadInterstitial");
		}
	}

	/// <summary>
	/// Every 10 s, loads an interstitial when none is available and the next one is due within 90
	/// s. For example, 200 s to go means no load and 60 s means a load. It waits for
	/// GoodTimeForBackgroundWork and then checks the due time again, since the value may change
	/// during the wait. After a load it pauses 120 s so the same load is not requested again right
	/// away.
	/// </summary>
	private IEnumerator MaintainInterstitialRoutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(10f);
			if (!InterstitialAvailable && Dir.gm.TimeToNextInterstitial <= 90f)
			{
				while (!Dir.gm.GoodTimeForBackgroundWork)
				{
					yield return new WaitForSeconds(0.25f);
				}
				if (Dir.gm.TimeToNextInterstitial <= 90f)
				{
					LoadInterstitial();
					yield return new WaitForSeconds(120f);
				}
			}
		}
	}

	private IEnumerator WaitInterstitialRoutine()
	{
		// Real time is used so the 30 s limit still runs when timeScale is 0.
		float waitStartTime = Time.realtimeSinceStartup;
		InterstitialResult result = InterstitialResult.Failure;
		float startVolume = AudioListener.volume;
		// The captured volume is put back when the wait ends, overwriting any change made
		// meanwhile.
		AudioListener.volume = 0f;
		while (true)
		{
			bool isPending = false;
			using (AndroidJavaClass mainClass = new AndroidJavaClass(androidActivityClass))
			{
				isPending = mainClass.CallStatic<bool>("IsInterstitialPending");
			}
			// Stops polling when nothing is pending or 30 s have passed. After a timeout,
			// WasInterstitialShown alone still decides the result.
			if (!isPending || !(Time.realtimeSinceStartup - waitStartTime < 30f))
			{
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		using (AndroidJavaClass mainClass = new AndroidJavaClass(androidActivityClass))
		{
			bool wasInterstitialShown = mainClass.CallStatic<bool>("WasInterstitialShown");
			result = ((!wasInterstitialShown) ? InterstitialResult.Failure : InterstitialResult.Shown);
		}
		AudioListener.volume = startVolume;
		OnInterstitialResult(result);
	}

	private void OnInterstitialResult(InterstitialResult result)
	{
		switch (result)
		{
		case InterstitialResult.Shown:
			LastInterstitialShownTime = Time.time;
			InterstitialShowCount++;
			if (InterstitialShownHandlers != null)
			{
				InterstitialShownHandlers();
			}
			break;
		case InterstitialResult.Failure:
			InterstitialFailCount++;
			if (InterstitialShowFailedHandlers != null)
			{
				InterstitialShowFailedHandlers();
			}
			break;
		}
		// The event name ends with the enum name, e.g. "AdManager:InterstitialResult:Failure", and
		// the value is the show count, sent for failures too.
		GameAnalytics.NewDesignEvent("AdManager:InterstitialResult:" + result, InterstitialShowCount);
	}

	/// <summary>
	/// Depends only on Unity Ads readiness of the zone, not on the native class.
	/// </summary>
	public bool VideoAvailable
	{
		get
		{
			bool result = false;
			if (Advertisement.isSupported && Advertisement.IsReady(rewardVideoAdZoneId))
			{
				result = true;
			}
			return result;
		}
	}

	public void ShowVideo()
	{
		// When no video is ready, the failure result fires at once, with no muting and no wait
		// coroutine.
		if (!VideoAvailable)
		{
			OnVideoResult(VideoResult.Failure);
			return;
		}
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(androidActivityClass))
		{
			androidJavaClass.CallStatic("ShowVideoAd");
		}
		if (Advertisement.IsReady(rewardVideoAdZoneId))
		{
			Advertisement.Show(rewardVideoAdZoneId, new ShowOptions
			{
				resultCallback = OnUnityVideoAdResult
			});
		}
		else
		{
			SLog.w("AdManager::ShowVideoAd - unity video NOT available");
		}
		StartCoroutine(WaitVideoRoutine());
	}

	/// <summary>
	/// The Unity Ads result reaches the native class only through these calls, and WaitVideoRoutine
	/// reads the outcome back from that class. Any result other than Finished or Skipped is
	/// reported as failed.
	/// </summary>
	private void OnUnityVideoAdResult(ShowResult result)
	{
		using (AndroidJavaClass androidJavaClass = new AndroidJavaClass(androidActivityClass))
		{
			switch (result)
			{
			case ShowResult.Finished:
				androidJavaClass.CallStatic("UnityVideoAdFinished");
				break;
			case ShowResult.Failed:
				androidJavaClass.CallStatic("UnityVideoAdFailed");
				break;
			case ShowResult.Skipped:
				androidJavaClass.CallStatic("UnityVideoAdSkipped");
				break;
			default:
				androidJavaClass.CallStatic("UnityVideoAdFailed");
				break;
			}
		}
	}

	/// <summary>
	/// Works like WaitInterstitialRoutine, but the poll has no time limit; it ends only when
	/// IsVideoPending returns false.
	/// </summary>
	private IEnumerator WaitVideoRoutine()
	{
		float waitStartTime = Time.realtimeSinceStartup;
		VideoResult result = VideoResult.Failure;
		float startVolume = AudioListener.volume;
		AudioListener.volume = 0f;
		while (true)
		{
			bool isPending = false;
			using (AndroidJavaClass mainClass = new AndroidJavaClass(androidActivityClass))
			{
				isPending = mainClass.CallStatic<bool>("IsVideoPending");
			}
			if (!isPending)
			{
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		using (AndroidJavaClass mainClass = new AndroidJavaClass(androidActivityClass))
		{
			bool wasVideoShown = mainClass.CallStatic<bool>("WasVideoShown");
			result = ((!wasVideoShown) ? VideoResult.Failure : VideoResult.Shown);
		}
		AudioListener.volume = startVolume;
		OnVideoResult(result);
	}

	private void OnVideoResult(VideoResult result)
	{
		switch (result)
		{
		case VideoResult.Shown:
			LastVideoShownTime = Time.time;
			VideoShowCount++;
			if (VideoShownHandlers != null)
			{
				VideoShownHandlers();
			}
			break;
		case VideoResult.Failure:
			VideoFailCount++;
			if (VideoShowFailedHandlers != null)
			{
				VideoShowFailedHandlers();
			}
			break;
		}
		// The value sent is VideoShowCount, so after a failure it repeats the last show count.
		GameAnalytics.NewDesignEvent("AdManager:VideoResult:" + result, VideoShowCount);
	}

	private void OnApplicationPause(bool paused)
	{
	}
}
