// Counts of the stage being played.
public class Statistics
{
    public int MissionGoalCount;    // how many the goal asks for
    public int MissionCount;        // how many are done
    public int GainKeyBoxCount;     // key boxes burst
    public int BurstCount;          // rows burst
    public int UsedTurnCount;
    public int RemainTurnCount;
    public int Score;

    public CharInfoData characterData;  // the character playing

    float preCharacterSkillRatio;

    // Score bonus (percent) of the character as it was when the stage started.
    public float GetPreCharacterSkillRatio()
    {
        return preCharacterSkillRatio;
    }

    public void init(int goalCount, int turns, CharInfoData charData, float skillRatio)
    {
        MissionGoalCount = goalCount;
        MissionCount = 0;
        GainKeyBoxCount = 0;
        BurstCount = 0;
        UsedTurnCount = 0;
        RemainTurnCount = turns;
        Score = 0;
        characterData = charData;
        preCharacterSkillRatio = skillRatio;
    }

    // base points with the character's bonus
    public int addScore(int basePoint)
    {
        int point = (int)(basePoint * (100f + preCharacterSkillRatio) / 100f);
        Score += point;
        return point;
    }

    public bool isGoalDone()
    {
        return MissionCount >= MissionGoalCount;
    }
}
