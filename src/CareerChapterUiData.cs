using UnityEngine;

public class CareerChapterUiData
{
    public int ID;
    public int configurationId;
    public string TextUiId;
    public string FlagUiId;
    public Color tierLogoColor = Color.white;
}
