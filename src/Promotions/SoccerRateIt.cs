using UnityEngine;

public class SoccerRateIt : MonoBehaviour
{
    public static SoccerRateIt Instance = null;

    private const string ConnectionsKey = "rateit_connections";

    void Awake()
    {
        Instance = this;
    }

    public void OnConnectedToServer()
    {
        int connections = PlayerPrefs.GetInt(ConnectionsKey, 0) + 1;
        PlayerPrefs.SetInt(ConnectionsKey, connections);
        PlayerPrefs.Save();
        Debug.Log("[RateIt] connections: " + connections);
    }
}
