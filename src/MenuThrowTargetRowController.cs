/*
 * Shows one throw target: its own flag sprite if it has one, otherwise the player's country flag
 * in a separate object, plus its translated text coloured by its state.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;

using TMPro;

public class MenuThrowTargetRowController : MonoBehaviour {
  public Image visualization;

  public GameObject countryFlagVisu;       // The following two fields are only to be used if the visualization object is not there.
  public Image countryFlagImage;

  public TextMeshProUGUI text;

  private ThrowTarget _target;
  public ThrowTarget Target {
    get {
      return _target;
    }
    set {
      if (value == null) {
        SLog.e("MenuThrowTargetRowController::Target_set - tried to set target to null. No-op.");
        return;
      }

      this._target = value;
      
      // Exactly one of the two flag visuals stays active, so a reused row that switches targets
      // hides the other one.
      if (this._target.flagSprite != null) {
        visualization.gameObject.SetActive(true);
        countryFlagVisu.SetActive(false);

        visualization.sprite = this._target.flagSprite;
      } else {
        visualization.gameObject.SetActive(false);
        countryFlagVisu.SetActive(true);

        countryFlagImage.sprite = PhocaFlags.GetCountryFlagSprite(Dir.acco.CountryCode);
      }
      
      text.text = this._target.TranslatedText;

      // Progressed is checked first, so a target that is both progressed and improved gets green,
      // not gold. On the competitor's turn both cases turn red.
      if (_target.Progressed) {
        if (Dir.cgc.IsCompetitorsTurn) {
          text.colorGradient = Dir.mm.redGradient;
        } else {
          text.colorGradient = Dir.mm.greenGradient;
        }
      } else if (_target.Improved) {
        if (Dir.cgc.IsCompetitorsTurn) {
          text.colorGradient = Dir.mm.redGradient;
        } else {
          text.colorGradient = Dir.mm.goldGradient;
        }
      } else {
        text.colorGradient = Dir.mm.silverGradient;
      }
    }
  }
}
