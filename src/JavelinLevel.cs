/*
 * Sets up a level scene. Init subscribes to new throws and spawns random moving clouds under the
 * Level object. Each new throw then adds distance flags once, shows or hides the grandstand by
 * account setting and rebuilds the target flags. Scene objects are looked up by name on access and
 * cached once found, so they resolve whenever the scene has loaded them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using ElriNex;

public class JavelinLevel : MonoBehaviour {

	public string levelId;
	
	public string sceneName;

	public float throwLineX;

	public MovingCloudController[] movingCloudPrefabs;
	public int minMovingClouds = 10;
	public int maxMovingClouds = 20;

	public GameObject distanceFlagPrefab;

	public Sprite overviewSprite;

	public AudioClip[] backgroundMusics;

	private List<GameObject> activeTargetFlags = new List<GameObject>();

	private GameObject _theLevel;
	private GameObject _runStartLine;
	private GameObject _throwLine;
	private GameObject _throwStartLine;
	private GameObject _trackGraphic;

	private GrandStandController _grandStand;

	private GameObject alltimeBestFlag;
	private GameObject todaysBestFlag;
	private GameObject friendAlltimeFlag;
	private GameObject friendDailyTopFlag;
	private GameObject worldDailyTopFlag;
	private GameObject countryDailyTopFlag;
	private GameObject leagueTopFlag;
	private GameObject competitionCompetitorFlag;
	private GameObject competitionPlayerFlag;

	private bool initialized = false;

	private bool distanceFlagsAdded = false;

	public string LevelName {
		get { return OurTools.Translate("LevelName_" + levelId); }
	}

	/// <summary>
	/// GameObject.Find runs again on every access while the result is null, so a missing object
	/// costs a scene search each time.
	/// </summary>
	public GameObject TheLevel {
		get {
			if (_theLevel == null) {
				_theLevel = GameObject.Find ("Level");
			}
			return _theLevel;
		}
	}

	public GameObject RunStartLine {
		get {
			if (_runStartLine == null) {
				_runStartLine = GameObject.Find ("RunStartLine");
			}
			return _runStartLine;
		}
	}

	public GameObject ThrowLine {
		get {
			if (_throwLine == null) {
				_throwLine = GameObject.Find("ThrowLine");
			}
			return _throwLine;
		}
	}

	public GameObject ThrowStartLine {
		get {
			if (_throwStartLine == null) {
				_throwStartLine = GameObject.Find ("ThrowStartLine");
			}
			return _throwStartLine;
		}
	}

	public GameObject TrackGraphic {
		get {
			if (_trackGraphic == null) {
				_trackGraphic = GameObject.Find ("TrackGraphic");
			}
			return _trackGraphic;
		}
	}

	public GrandStandController GrandStand {
		get { 
			if (_grandStand == null) {
				// Callbacks are registered when the grandstand is first found; OnNewThrow
				// registers them again whenever it is enabled.
				_grandStand = (GrandStandController)GameObject.FindObjectOfType (typeof(GrandStandController));
				if (_grandStand != null) {
					_grandStand.RegisterCallbacks ();
				}
			}
			return _grandStand;
		}
	}

	public void Init()
	{
		// Guarded so repeated calls neither subscribe twice nor spawn more clouds; OnDestroy
		// unsubscribes only when this has run.
		if (!initialized) {
			Dir.gm.NewThrowCallbacks += OnNewThrow;
			initialized = true;
			// The integer overload of Random.Range excludes the maximum, so 10 and 20 yield 10 to
			// 19 clouds.
			int cloudCount = UnityEngine.Random.Range (minMovingClouds, maxMovingClouds);
			for(int i = 0; i < cloudCount; i++) {
				var cloud = Instantiate(ICollectionExtensions.RandomSelect(movingCloudPrefabs));
				cloud.transform.parent = TheLevel.transform;
				cloud.Init ();
			}
		}
	}

	void OnDestroy() {
		if (initialized && Dir.gm != null) {
			Dir.gm.NewThrowCallbacks -= OnNewThrow;
		} 
	}
	
	private void OnNewThrow() {
		if (!distanceFlagsAdded) {
			StartCoroutine(SetDistanceFlagsRoutine ());
		}
		if (Dir.acco.IsGrandStandEnabled) {
			GrandStand.gameObject.SetActive(true);
			GrandStand.RegisterCallbacks();
		} else {
			GrandStand.gameObject.SetActive(false);
		}
		AddTargetFlags ();
	}

	private IEnumerator SetDistanceFlagsRoutine() {
		// Yields a frame at a time until the throw line exists, then places 25 flags every 10
		// units, from 10 to 250 past it.
		while (ThrowLine == null) {
			yield return true;
		}
		for (int i = 0; i < 25; i++) {
			var distanceFlag = Instantiate(distanceFlagPrefab);
			var pos = ThrowLine.transform.position;
			pos.x += (i + 1) * 10f;
			pos.y = 0.24f;
			distanceFlag.transform.position = pos;
			distanceFlag.transform.parent = TheLevel.transform;
		}
		distanceFlagsAdded = true;
	}

	private void AddTargetFlags() {
		// Old target flags are destroyed first, so only the current targets have flags after each
		// throw.
		for (int i = 0; i < activeTargetFlags.Count; i++) {
			Destroy(activeTargetFlags[i]);
		}
		activeTargetFlags.Clear ();
		var targets = Dir.hsm.ThrowTargets;
		// Sorts the list returned by Dir.hsm in place by ascending priorityAchieved.
		targets.Sort((x, y) => x.priorityAchieved - y.priorityAchieved);
		Dictionary<float, int> scoreLevels = new Dictionary<float, int>();
		foreach (var tar in targets) {
			// Targets scoring 0 get no flag.
			if (tar.Score == 0) {
				continue;
			}
			tar.Flag = (GameObject) Instantiate (tar.flagPrefab);
			tar.Flag.transform.parent = TheLevel.transform;
			// Flags at the same score are stacked 0.65 apart: the second flag at a score sits at
			// 0.24 + 0.65 = 0.89.
			if (!scoreLevels.ContainsKey(tar.Score)) {
				scoreLevels[tar.Score] = 0;
			}
			var position = ThrowLine.transform.position;
			position.x += tar.Score;
			float baseHeightLevel = 0.24f;
			float relativeHeightLevel = 0.65f;
			position.y = baseHeightLevel + relativeHeightLevel * scoreLevels[tar.Score]++;
			tar.Flag.transform.position = position;
			activeTargetFlags.Add(tar.Flag);
		}
	}
}
