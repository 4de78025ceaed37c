/*
 * Looks up achievements by id in an inspector-filled list and finds those whose Completion has
 * reached 1 but which Dir.acco does not yet report as held.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementsManager : MonoBehaviour {

	public List<Achievement> allAchievements;

	public Achievement GetAchievement (string achievementId) {

		// Linear search in list order; with duplicate ids the first match wins, and an unknown id
		// returns null.
		for (int i = 0 ; i < allAchievements.Count ; ++ i) {

			if (allAchievements[i].achievementId == achievementId) {

				return allAchievements[i];
			}
		}

		return null;
	}

	public List<Achievement> NewAchievements {

		get {

			// Stays null until a match is found, so the property returns null rather than an empty
			// list; HasNewAchievements relies on that.
			List<Achievement> newAchievements = null;

			for (int i = 0 ; i < allAchievements.Count ; ++ i) {

				if (IsNewlyAchieved(allAchievements[i])) {
						
					if (newAchievements == null) {

						newAchievements = new List<Achievement>();
					}

					newAchievements.Add (allAchievements[i]);
				}
			}

			return newAchievements;
		}
	}

	public bool HasNewAchievements {

		get { return NewAchievements != null; }
	}

	public bool IsNewlyAchieved (Achievement achievement) {

        return achievement != null && achievement.Completion () >= 1f && ! Dir.acco.HasAchievement (achievement.achievementId);
	}

	public void RegisterCallbacks () {

	}
}
