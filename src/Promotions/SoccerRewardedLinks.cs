using UnityEngine;

public class SoccerRewardedLinks : MonoBehaviour
{
    public static SoccerRewardedLinks Instance = null;

    void Awake()
    {
        Instance = this;
    }

    public void OnSessionStateReceived()
    {
        Debug.Log("[RewardedLinks] no rewarded link opened this session");
    }
}
