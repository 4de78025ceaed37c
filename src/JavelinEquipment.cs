/*
 * Holds the settings of one equipment item: ids, cost, durations, stat bonuses, forced modes and
 * an optional javelin prefab, all set in the inspector. The name and description are looked up by
 * translationKey through OurTools.Translate, and ToString builds a debug line that omits most
 * zero-valued fields.
 */
using UnityEngine;

public class JavelinEquipment : MonoBehaviour {
	public string equipmentId;
	public string translationKey;
	public EquipmentType equipmentType;
	public int maxConcurrentActive = 1;

	public Sprite menuSprite;

	public bool offerAudioIsMusic;
	public AudioClip[] offerAudio;
	public AudioClip[] equipAudio;

	public int costCoins;

	public int activeSeconds;
	public int lastsSeconds;
	public int lastsDays;

	public int immediateSuperSkillAdd;
	public float superSkillGrowthIncrease;
	public float runForceAdd;
	public float throwForceAdd;
	public float earningAddFactor;

	public bool forceRage;
	public bool forceZen;
	public bool forceBunny;

	public Color shoeColor;

	public JavelinController javelinPrefab;

	public string grandStandAccessLevelId;

	/// <summary>
	/// The key has the form "Equipment &lt;translationKey&gt; Heading"; the description uses the
	/// same key ending in "Description".
	/// </summary>
	public string EquipmentName {
		get {
			return OurTools.Translate("Equipment " + translationKey + " Heading"); 
		}
	}

	public string EquipmentDescription {
		get {
			return OurTools.Translate("Equipment " + translationKey + " Description");
		}
	}

	/// <summary>
	/// Super skill growth is always printed; lastsDays, the super skill add and the force adds
	/// appear only when non-zero.
	/// </summary>
	public override string ToString () {
		string result = "[JavelinEquipment id=" + equipmentId + 
				" translationKey=" + translationKey + " type=" + equipmentType +
						(lastsDays == 0 ? "" : " lastsDays=" + lastsDays) +
						(immediateSuperSkillAdd == 0 ? "" : " ssAdd=" + immediateSuperSkillAdd) +
						 " ssGrowtIncrease=" + superSkillGrowthIncrease +
						(runForceAdd == 0 ? "" : " runForceAdd=" + runForceAdd) +
						(throwForceAdd == 0 ? "" : " throwForceAdd=" + throwForceAdd) +
						"]";
		return result;
	}
}
