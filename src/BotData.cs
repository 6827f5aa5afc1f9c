/*
 * Plain data record for a bot opponent's name, difficulty and two customization entries.
 */
using UnityEngine;

public class BotData {

    public string name;
    public string difficulty;
    public soccer.player_customization aspect;
    public soccer.player_customization writing;

    public BotData()
    {
    }

}
