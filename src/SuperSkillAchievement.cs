/*
 * Measures the current account's SuperSkill against superSkillTarget.
 */
using UnityEngine;
using ElriNex;

public class SuperSkillAchievement : Achievement
{
    public float superSkillTarget;
    
    public string translationKey = "Achievement_X Super Skill";

    public override int Order()
    {
        // Truncated ratio: a target of 58 gives order 20.
        return (int)(superSkillTarget / 2.9f);
    }

    public override float Completion()
    {
        // Unclamped ratio: SuperSkill 29 against a target of 58 gives 0.5.
        return Dir.acco.SuperSkill / superSkillTarget;
    }

    public override string GetDescription()
    {
        return OurTools.Translate(translationKey, superSkillTarget.ToString("F0"));
    }
}
