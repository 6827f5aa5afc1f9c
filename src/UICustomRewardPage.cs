/*
 * Base for reward pages that parse a named reward table. Hiding one clears its fromPOM flag.
 */
using UnityEngine;

public abstract class UICustomRewardPage : MonoBehaviour
{
    [HideInInspector]
    public bool fromPOM = false;

    [HideInInspector]
    public string pomId;

    public abstract void ParseData(string rewardTableName);

    protected void Signal_OnHide()
    {
        fromPOM = false;
    }
}
