public struct EndGameResult
{
    public soccer.end_game_status status;

    public int playerPoints;

    public int opponentPoints;

    public void SetScores(int player, int opponent)
    {
        playerPoints = player;
        opponentPoints = opponent;
    }

    public void SetMatchWon()
    {
        status = soccer.end_game_status.won;
    }

    public void SetMatchWon(int player, int opponent)
    {
        SetScores(player, opponent);
        SetMatchWon();
    }

    public void SetMatchLost()
    {
        status = soccer.end_game_status.lost;
    }

    public void SetMatchLost(int player, int opponent)
    {
        SetScores(player, opponent);
        SetMatchLost();
    }

    public void SetMatchDraw()
    {
        status = soccer.end_game_status.draw;
    }

    public bool GetGameWon()
    {
        return status == soccer.end_game_status.won;
    }
}
