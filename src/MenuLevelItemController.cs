/*
 * Shows a level's name with a counter of today's best result, and starts local play on that level
 * when clicked while the start menu is enabled. Assigning Level seeds the counter through Init,
 * and after that it gets a new target every frame.
 */
using UnityEngine;


using TMPro;
using ElriNex;

public class MenuLevelItemController : MonoBehaviour {
    public TextMeshProUGUI nameText;
    public CounterField resultCounter;

    JavelinLevel _level;
    public JavelinLevel Level {
        get { return _level; }
        set {
            if(value == null) {
                SLog.e ("MenuLevelItemController::Level_set - tried to set level to null. No-op.");
                return;
            }
            _level = value;
            nameText.text = _level.LevelName;
            resultCounter.Init(Dir.hsm.GetTodaysBestResult (_level.levelId));
        }
    }

    public void OnClick()
    {
        if(Dir.mm.IsMenuEnabled(Dir.mm.startMenu)) {
            Dir.gm.StartLocalPlay(Level);
        }
    }

    // Update is called once per frame
    void Update ()
    {
        resultCounter.CountTarget = Dir.hsm.GetTodaysBestResult (_level.levelId);
    }
}
