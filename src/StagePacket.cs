/*
 * End of a normal stage. flag: 0 = failed, 1 = given up (pause menu), 2 = cleared. Stage and
 * episode are 1-based like the other stage packets. The reply's maxEpisode/maxStage are 1-based
 * like ToC_lounge's; nextStageOpenFlag is 1 when this clear opened the next stage of the same
 * episode, firstEpisodeOpenFlag 1 when it opened the next episode.
 */
public class ToS_stageend : ToS_UBase {                                        // 스테이지 종료
    public int episode;
    public int stage;
    public int flag;
    public int score;
    public int star;
    public int causeOfFail;
    public int key;
    public int lineCrushes;
    public int usedTurns;
}

public class ToC_stageend : ToC_UBase {
    public int stage;
    public int score;
    public int star;
    public int flag;
    public int coin;                // coins rewarded
    public int key;                 // keys rewarded
    public int prevExp;             // character exp before / after the stage
    public int curExp;
    public int maxEpisode;
    public int maxStage;
    public int nextStageOpenFlag;
    public int firstEpisodeOpenFlag;
    public CharacterData myBuddy;
    public EventStageClearData stageClearEvent;    // the event reward this clear earned (sent to the mailbox), else null
}
