/*
 * A standings row showing rank, flag, name and three throw scores read from the entry's public
 * data. Setting Rank colours the whole row in alternating gold tones. Setting Entry fills the
 * texts, turns the local player's rank and name green and marks the best throw gold. Entry must
 * therefore be set after Rank, or Rank's colours overwrite those marks.
 */
using UnityEngine;
using ElriNex;
using TMPro;

public class OnlineStandingsTopsRowController : MenuTopsRowController
{
    public TextMeshProUGUI total_throw1;
    public TextMeshProUGUI total_throw2;
    public TextMeshProUGUI total_throw3;

    public override int Rank {
        get {
            return _rank;
        }
        set {
            _rank = value;
            // Zero-based input: a rank of 0 is shown as 1.
            rankText.text = (value + 1).ToString ();

            // Even ranks (displayed 1, 3, 5, ...) get gold, and odd ranks get white-gold.
            VertexGradient gradient = value % 2 == 0 ? Dir.mm.goldGradient : Dir.mm.whiteGoldGradient;
            rankText.colorGradient = gradient;
            nameText.colorGradient = gradient;
            total_throw1.colorGradient = gradient;
            total_throw2.colorGradient = gradient;
            total_throw3.colorGradient = gradient;
        }
    }

    private string formatThrowScore(float? score)
    {
        // A null score means no throw data, so the cell stays blank; a score of 0 is shown as a
        // dash; any other score is formatted with scoreFormat.
        if (!score.HasValue)
            return string.Empty;
        if (score == 0f)
            return "-";
        return score.Value.ToString (scoreFormat);
    }

    public override OurWebScore Entry {
        get {
            return _entry;
        }
        set {
            if (value == null) {
                SLog.e("OnlineStandingsTopsRowController::Entry_set - trying to set Entry to null. This is unsupported.");
                return;
            }
            _entry = value;

            countryFlag.sprite = PhocaFlags.GetCountryFlagSprite (value.CountryCode);
            // A missing flag sprite hides the image instead of showing an empty one.
            if (countryFlag.sprite == null) {
                countryFlag.enabled = false;
            }

            nameText.text = value.playerName;
            float? t1 = value.PubDataGetFloat ("s_t1");
            float? t2 = value.PubDataGetFloat ("s_t2");
            float? t3 = value.PubDataGetFloat ("s_t3");
            total_throw1.text = formatThrowScore (t1);
            total_throw2.text = formatThrowScore (t2);
            total_throw3.text = formatThrowScore (t3);
            // Starts at -1 so that any non-negative throw replaces it. Example: throws 61.2, null
            // and 64.8 give maxThrow 64.8. If all three throws are null, nothing matches below and
            // every cell stays silver.
            float maxThrow = -1f;
            if (t1 != null && t1 > maxThrow) maxThrow = (float)t1;
            if (t2 != null && t2 > maxThrow) maxThrow = (float)t2;
            if (t3 != null && t3 > maxThrow) maxThrow = (float)t3;

            // Overrides the colour Rank set, for the local player's own entry only.
            if (Entry.playerId == Dir.acco.PublicId) {
                rankText.colorGradient = Dir.mm.greenGradient;
                nameText.colorGradient = Dir.mm.greenGradient;
            }

            total_throw1.colorGradient = Dir.mm.silverGradient;
            total_throw2.colorGradient = Dir.mm.silverGradient;
            total_throw3.colorGradient = Dir.mm.silverGradient;
            // Only the first throw equal to the maximum turns gold. With 64.8, 64.8 and 50, only
            // the first cell is marked.
            if (t1 != null && t1 == maxThrow) total_throw1.colorGradient = Dir.mm.goldGradient;
            else if (t2 != null && t2 == maxThrow) total_throw2.colorGradient = Dir.mm.goldGradient;
            else if (t3 != null && t3 == maxThrow) total_throw3.colorGradient = Dir.mm.goldGradient;
        }
    }
}
