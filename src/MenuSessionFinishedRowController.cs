/*
 * Runs on every enable. It sets the super skill counter target and shows a competition-finished or
 * session-finished message with the total score formatted without decimals, so 73.6 shows as 74.
 */
using ElriNex;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using TMPro;
public class MenuSessionFinishedRowController : MonoBehaviour {
  public CounterField superSkillCounter;
  public TextMeshProUGUI text;

  private void OnEnable() {
    superSkillCounter.CountTarget = Dir.gc.SessionSuperSkillBonus;

    if (Dir.cgc.State == CompetitionState.Finished) {
      text.text = OurTools.Translate("Finished_Competition, total X m!", Dir.gc.SessionTotalScore.ToString("F0"));
    } else {
      text.text = OurTools.Translate("Finished_Session, total X m!", Dir.gc.SessionTotalScore.ToString("F0"));
    }
  }
}
