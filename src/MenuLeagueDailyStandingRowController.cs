/*
 * Shows one player's line in the daily league standings: the 1-based rank, the flag, the name, the
 * total score and one score per level. All of these use a single gradient chosen from the row's
 * rank and the player's relation to the account. The profile button opens the profile editor when
 * the row is the account's own and its public name is not valid, and the public player info
 * otherwise, logging an analytics design event either way.
 */
using UnityEngine;

using System;
using UnityEngine.UI;
using TMPro;

using ElriNex;

public class MenuLeagueDailyStandingRowController : MonoBehaviour {
    public TextMeshProUGUI rankText;
    public Image countryFlag;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI[] levelResults;
    public TextMeshProUGUI total;
    public GameObject profileButton;

    int _rank; //Index in the list, zero based.
    public int Rank {
        get { return _rank;}
        set {
            _rank = value;
            // Rank is zero-based, so index 0 shows "1".
            rankText.text = (value+1).ToString();
        }
    }

    public void OpenProfile()
    {
        //Show own profile menu?
        if(Entry.playerId == Dir.acco.PublicId && !Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("LeagueStandings:OpenProfile:"+LeagueStandingsMenuController.CurrentMode);
            Dir.mm.ShowProfileMenu();
        } else {
            Dir.mm.ShowPlayerInfoMenu(Entry.playerId);
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("LeagueStandings:ShowPlayerInfo:"+LeagueStandingsMenuController.CurrentMode);
        }
    }

    OurWebScore _entry;
    public OurWebScore Entry {
        get { return _entry; }
        set {
            if(value == null) {
                SLog.e("MenuLeagueDailyStandingRowController::Entry_set - trying to set Entry to null. This is unsupported.");
                return;
            }

            profileButton.SetActive(true);

            // This reads Rank, so Rank has to be set before Entry: even ranks (0, 2, …) get gold
            // and odd ones get white-gold.
            VertexGradient gradient = (Rank%2==0) ? Dir.mm.goldGradient : Dir.mm.whiteGoldGradient;
            // The account's own row without a valid public name shows, in white, a prompt to set a
            // name instead of the name itself.
            if(value.playerId == Dir.acco.PublicId && !Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
                gradient = Dir.mm.whiteGradient;
                nameText.text = OurTools.Translate("Tops_Set name for lists");
                nameText.colorGradient = gradient;
            } else {
                if(Dir.acco.IsFriendOrSelf(value.playerId)) {
                    gradient = Dir.mm.greenGradient;
                }
                nameText.text = value.playerName;
                nameText.colorGradient = gradient;
            }
            
            _entry = value;
            countryFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.CountryCode);
            total.text = value.score.ToString("F2");
            total.colorGradient = gradient;
            rankText.colorGradient = gradient;

            // levelResults is indexed by level position, so it needs at least as many entries as
            // Dir.gm.levels. A level with no stored "s_"+levelId value shows "-" in silver.
            for(int i = 0; i < Dir.gm.levels.Count; i++) {
                JavelinLevel level = Dir.gm.levels[i];
                float? res = value.PubDataGetFloat ("s_"+level.levelId);
                if(res == null) {
                    levelResults[i].text = "-";
                    levelResults[i].colorGradient = Dir.mm.silverGradient;
                } else {
                    levelResults[i].text = ((float)res).ToString("F2");
                    levelResults[i].colorGradient = gradient;
                }
            }
        }
    }
}
