/*
 * The episode quest pairs, in ToCClass.cs's style: the quests of one episode (1-based) with each
 * one's progress and reward, and collecting an achieved quest's reward, which answers the
 * episode's quests again.
 */
using System.Collections.Generic;

public class ToS_episodequest : ToS_UBase {                                     // 에피소드 퀘스트
    public int episode;
}

public class ToC_episodequest : ToC_UBase {
    public int episode;
    public List<QuestData> quest;
}

public class ToS_questreward : ToS_UBase {                                      // 퀘스트 보상 받기
    public int questId;
}

public class ToC_questreward : ToC_UBase {
    public QuestData reward;                    // the quest whose reward was given
    public int episode;
    public List<QuestData> quest;
    public int epQuestRwdCount;                 // achieved quests still to collect, every episode
}
