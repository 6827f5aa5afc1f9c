using System.Collections.Generic;

public class CareerChapterData
{
    public int ID;
    public int requiredStars;
    public int thisSessionRequiredStars;
    public int stars;
    public int maxStars;
    public List<CareerStageData> stages = new List<CareerStageData>();

    public void Init()
    {
        stages.Sort((a, b) => a.numIdx.CompareTo(b.numIdx));
        maxStars = 0;
        for (int i = 0; i < stages.Count; i++)
        {
            stages[i].stageIndexOfChapter = i;
            stages[i].chapterID = ID;
            maxStars += stages[i].StarsDataList.Count;
        }
        thisSessionRequiredStars = requiredStars;
    }
}
