using System;
using System.Collections.Generic;

// Skill of the character playing the stage, set when the stage starts.
public static class SkillManager
{
    public static SKILL_TYPE skillType = SKILL_TYPE.NONE_SKILL;
    public static List<float> list_SkillValue = new List<float>();

    // skillcode: a SKILL_TYPE name; values: the skill's numbers separated by commas.
    public static void setSkill(string skillcode, string values)
    {
        SKILL_TYPE type;
        skillType = Enum.TryParse(skillcode, out type) ? type : SKILL_TYPE.NONE_SKILL;

        list_SkillValue.Clear();
        if (string.IsNullOrEmpty(values))
            return;

        foreach (string v in values.Split(','))
        {
            float f;
            if (float.TryParse(v.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
                list_SkillValue.Add(f);
        }
    }
}
