using System.Collections.Generic;
using Soccer;
using UnityEngine;

public class CareerStageData
{
    public int ID;
    public int chapterID;
    public int numIdx;
    public int stageIndexOfChapter;
    public CareerManager.CareerStageTypes stageType;
    public int multiPlayerTierId;
    public AISkillLevel AiSkillLevel;
    public MiniGameData minigameData;
    public List<CareerManager.CareerStarsData> StarsDataList = new List<CareerManager.CareerStarsData>();
    public int entryFee;
    public int winPrize;
    public CareerManager.CareerPrizeTypes specialPrizeType;
    public string specialPrizeID;
    public int specialPrizeAmount;
    public string customTitleId;
    public string infoTitleId;
    public string infoDescrId;
    public string infoImageId;
    public Vector3 scale = Vector3.one;
    public int stars = -1;
    public int starsWon;

    public bool AlreadyPlayed()
    {
        return stars > 0;
    }

    public bool IsCompleted()
    {
        return StarsDataList.Count > 0 && stars >= StarsDataList.Count;
    }

    public bool IsStageUnlocked()
    {
        return CareerManager.Instance.IsStageUnlocked(ID);
    }

    public bool IsStagePlayable()
    {
        return CareerManager.Instance.IsStagePlayable(ID);
    }
}
