/*
 * Fills one day's row of the super skill breakdown: per-level distances, training bonus, factor
 * and total for the assigned Date. For today, with equipment selected in
 * SuperSkillInfoMenuController, the counters count up from the values without that equipment;
 * otherwise they start at their final values.
 */
using UnityEngine;
using TMPro;
using System;

public class SuperSkillCalculationRowController : MonoBehaviour {
	public TextMeshProUGUI dayName;
	public TextMeshProUGUI[] levelScores;
	public ContinuingCounterField trainingBonus;
	public ContinuingCounterField factor;
	public ContinuingCounterField total;

	OurPlayerAccount _acco;
	/// <summary>
	/// Falls back to Dir.acco while no account has been assigned.
	/// </summary>
	public OurPlayerAccount Acco {
		get {
			if (this._acco != null)
				return this._acco;
			return Dir.acco;
		}
		set {
			_acco = value;
		}
	}

	DateTime _date;
	public DateTime Date {
		get {
			return this._date;
		}
		set {
			this._date = value;
			int dayOfWeek = ElriNex.Times.GetDayOfWeek(value);
			// Counter ids carry the weekday number, for example "bonus3", giving each day's row
			// its own ids.
			trainingBonus.counterId = "bonus" + dayOfWeek;
			factor.counterId = "factor" + dayOfWeek;
			total.counterId = "total" + dayOfWeek;

			if (value.Date == Dir.gm.Now.Date) {
				dayName.text = OurTools.Translate("League_Today");
				JavelinEquipment equipment = SuperSkillInfoMenuController.Equipment;
				if (equipment == null) {
					trainingBonus.Init();
					factor.Init();
					total.Init();
				} else {
					// Start values leave out the equipment's immediate bonus and growth increase.
					// The total starts at (sum of level distances + bonus) × factor, for example
					// (50 + 5) × 1.2 = 66, and the targets below then count up to the values that
					// include the equipment.
					var trainingBonusDouble = Acco.GetSuperSkillBonus(value, Dir.gm.Now, true) - equipment.immediateSuperSkillAdd;
					var factorDouble = Acco.GetSuperSkillFactor(value, Dir.gm.Now, true) - equipment.superSkillGrowthIncrease;
					var sumDouble = 0f;
					for (int i = 0; i < Dir.gm.levels.Count; i++) {
						sumDouble += Acco.GetSuperSkillDistance(Dir.gm.levels[i], value, Dir.gm.Now, true);
					}
					trainingBonus.Init(trainingBonusDouble);
					factor.Init(factorDouble);
					total.Init((sumDouble + trainingBonusDouble) * factorDouble);
				}
			} else {
				dayName.text = OurTools.Translate("DayOfWeek_" + dayOfWeek);
				trainingBonus.Init(Acco.GetSuperSkillBonus(value, Dir.gm.Now, true));
				factor.Init(Acco.GetSuperSkillFactor(value, Dir.gm.Now, true));
				total.Init(Acco.GetTotalSuperSkill(value, Dir.gm.Now));
			}

			trainingBonus.CountTarget = Acco.GetSuperSkillBonus(value, Dir.gm.Now, true);
			factor.CountTarget = Acco.GetSuperSkillFactor(value, Dir.gm.Now, true);
			total.CountTarget = Acco.GetTotalSuperSkill(value, Dir.gm.Now);
			// levelScores is indexed per level, so it needs an entry for every level.
			for (int i = 0; i < Dir.gm.levels.Count; i++) {
				levelScores[i].text = Acco.GetSuperSkillDistance(Dir.gm.levels[i], value, Dir.gm.Now, true).ToString("F2");
			}
		}
	}
}
