/*
 * Describes one score target shown against the throw result Dir.rules.FinalScore, made of an Entry
 * from a high-score list and that list. Progressed and Improved classify the result for the target
 * type, and Priority turns that classification into a weight. TranslatedText picks a message by
 * the GameObject name plus a suffix and fills its placeholders. A final score of 0 counts as
 * neither progressed nor improved.
 */
using UnityEngine;
using ElriNex;

public class ThrowTarget : MonoBehaviour
{
    public TargetType targetType;
    public bool personal;

    public GameObject flagPrefab;
    public Sprite flagSprite;

    [Range(1, 100)]
    public int priorityAchieved = 20;

    [Range(1, 100)]
    public int priorityImproved = 10;

    [Range(1, 100)]
    public int priorityNotAchieved = 1;

    public GameObject Flag
    {
        get;
        set;
    }

    public OurHighScoreList TargetHighScoreList
    {
        get;
        set;
    }

    public OurWebScore Entry
    {
        get;
        set;
    }

    public float Score
    {
        get
        {
            if (Entry != null)
            {
                return Entry.score;
            }
            return 0f;
        }
    }

    public bool Progressed
    {
        get
        {
            if (Dir.rules.FinalScore == 0f)
            {
                return false;
            }

            if (targetType != TargetType.Best && TargetHighScoreList != null)
            {
                // A lower index is a better rank, so a previous rank of 5 and a best index of 3
                // now means the player climbed.
                if (TargetHighScoreList.PrevRank != null && TargetHighScoreList.PrevRank > TargetHighScoreList.GetBestIndex(Dir.hsm.EntryId))
                {
                    return true;
                }
            }

            // Beating an entry that belongs to someone else also counts, for any target type.
            if (Entry != null && Entry.playerId != Dir.hsm.EntryId && Dir.rules.FinalScore > Entry.score)
            {
                return true;
            }

            // Own targets also count beating the entry even when it is the player's own.
            if (targetType == TargetType.Own && Entry != null && Dir.rules.FinalScore > Entry.score)
            {
                return true;
            }

            return false;
        }
    }

    public bool Improved
    {
        get
        {
            if (Dir.rules.FinalScore == 0f)
            {
                return false;
            }

            if (targetType == TargetType.Next)
            {
                return false;
            }

            if (targetType != TargetType.Own && targetType != TargetType.Best && TargetHighScoreList != null)
            {
                // Only NextOwn reaches here, since Next returned above; it compares against the
                // list's previous score.
                if (TargetHighScoreList.PrevScore != null && Dir.rules.FinalScore > (float)TargetHighScoreList.PrevScore)
                {
                    return true;
                }
            }

            if (targetType == TargetType.Own || targetType == TargetType.Best)
            {
                if (Entry != null && Dir.rules.FinalScore > Entry.score)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public float Priority
    {
        get
        {
            if (Progressed)
            {
                return priorityAchieved;
            }
            if (Improved)
            {
                return priorityImproved;
            }

            float diff = Entry == null ? 100f : Mathf.Abs(Entry.score - Dir.rules.FinalScore);

            // With priorityNotAchieved 1, entry 50 and final 45, diff is 5 and the result is 1 +
            // 0.001 - 0.05 = 0.951; no entry counts as diff 100, giving 0.001.
            return 1f + (priorityNotAchieved / 1000f) - diff / 100f;
        }
    }

    string TranslationKey
    {
        get
        {
            if (Progressed)
            {
                // The key is the GameObject name plus _Progressed, _Improved or _NoAch, checked in
                // that order.
                return name + "_Progressed";
            }
            if (Improved)
            {
                return name + "_Improved";
            }

            return name + "_NoAch";
        }
    }

    public string TranslatedText
    {
        get
        {
            string tt = OurTools.Translate(TranslationKey);

            if (Entry != null)
            {
                float diff = Mathf.Abs(Entry.score - Dir.rules.FinalScore);

                // Scores and their difference are shown with two decimals; the rank uses GetIndex
                // + 1, so it is 1-based.
                tt = tt.Replace("[TargetScore]", Entry.score.ToString("F2"));
                tt = tt.Replace("[TargetDiff]", diff.ToString("F2"));
                tt = tt.Replace("[TargetName]", Entry.playerName);
                if (TargetHighScoreList != null)
                {
                    tt = tt.Replace("[TargetRank]", (TargetHighScoreList.GetIndex(Entry) + 1).ToString());
                }
            }

            if (Improved)
            {
                if (targetType == TargetType.Own || targetType == TargetType.Best)
                {
                    // Improved is true for Own or Best only when Entry is set, so Entry is
                    // non-null here.
                    float oldscore = Entry.score;
                    float imp = Dir.rules.FinalScore - oldscore;
                    tt = tt.Replace("[Improvement]", imp.ToString("F2"));
                }
                else
                {
                    // Reaching here means NextOwn with a list, since Improved needs
                    // TargetHighScoreList in that case; an absent previous score counts as 0.
                    float oldscore = TargetHighScoreList.PrevScore == null ? 0f : (float)TargetHighScoreList.PrevScore;
                    float imp = Dir.rules.FinalScore - oldscore;
                    tt = tt.Replace("[Improvement]", imp.ToString("F2"));
                }
            }

            if (Progressed)
            {
                // The new rank is looked up by the account's PublicId and shown 1-based.
                tt = tt.Replace("[NewRank]", (TargetHighScoreList.GetBestIndex(Dir.acco.PublicId) + 1).ToString());
            }

            return tt;
        }
    }

    public enum TargetType
    {
        Next,
        NextOwn,
        Own,
        Best,        
    };
}
