using UnityEngine;

public class SoccerNewsfeed : MonoBehaviour
{
    public static SoccerNewsfeed Instance = null;

    private bool isPayingUser;

    void Awake()
    {
        Instance = this;
    }

    public void SetPayingUser(bool payingUser)
    {
        if (isPayingUser == payingUser)
        {
            return;
        }
        isPayingUser = payingUser;
        Debug.Log("[Newsfeed] paying user: " + payingUser);
    }
}
