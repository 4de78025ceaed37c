/*
 * Shows one player's line in the weekly league standings the same way as the daily row, but with
 * seven per-day results read from the keys "s_0" to "s_6" in place of per-level results. The day
 * values are ranked against each other, so only the three best non-zero days keep the row's
 * gradient. Missing, zero and lower days are drawn in silver.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

using ElriNex;

public class MenuLeagueWeeklyStandingRowController : MonoBehaviour {
    public TextMeshProUGUI rankText;
    public Image countryFlag;
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI[] weekDayResults;
    public TextMeshProUGUI total;
    public GameObject profileButton;

    int _rank; //Index in the list, zero based.
    public int Rank {
        get { return _rank;}
        set {
            _rank = value;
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

            // Rank must be set before Entry: an even zero-based rank gives gold and an odd one
            // gives white-gold, unless the own-row or friend rules below override it.
            VertexGradient gradient = (Rank%2==0) ? Dir.mm.goldGradient : Dir.mm.whiteGoldGradient;
            if(value.playerId == Dir.acco.PublicId && !Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
                gradient = Dir.mm.whiteGradient;
                nameText.text = OurTools.Translate("Tops_Set name for lists");
            } else {
                if(Dir.acco.IsFriendOrSelf(value.playerId)) {
                    gradient = Dir.mm.greenGradient;
                }
                nameText.text = value.playerName;
            }

            _entry = value;
            countryFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.CountryCode);
            nameText.colorGradient = gradient;
            total.text = value.score.ToString("F2");
            total.colorGradient = gradient;
            rankText.colorGradient = gradient;

            //Collect the non-zero day results, best first; days outside the three best are shown in silver.
            List<float> results = new List<float>();
            for(int i = 0; i < 7; i++) { //For each day
                float? res = value.PubDataGetFloat ("s_"+i);
                // Missing and zero days are left out of the ranking, so they can never count among
                // the three best.
                if(res == null || (res == 0f && res != null)) {
                    continue;
                }
                
                results.Add((float)res);
            }
            // Sorting and then reversing gives a descending list, so index 0 is the best day.
            results.Sort();
            results.Reverse();

            for(int i = 0; i < 7; i++) { //For each day
                float? res = value.PubDataGetFloat ("s_"+i);
                if(res == null) {
                    weekDayResults[i].text = "-";
                    weekDayResults[i].colorGradient = Dir.mm.silverGradient;
                } else {
                    weekDayResults[i].text = ((float)res).ToString("F0");
                    // IndexOf returns the first match, so equal values share a rank. For example,
                    // days 9, 7, 7, 5, 3 give both sevens index 1, so they keep the gradient,
                    // while 5 gets index 3 and goes silver. A zero is shown as "0" in silver.
                    if(results.IndexOf((float)res) >= 3 || (float)res == 0f) { //Is the day outside the three best days?
                        weekDayResults[i].colorGradient = Dir.mm.silverGradient;
                    } else {
                        weekDayResults[i].colorGradient = gradient;
                    }
                }
            }
        }
    }
}
