using System;
using System.Collections;
using UnityEngine;
using soccer;
using Random = UnityEngine.Random;

public class FakeServer : MonoBehaviour
{
    public static FakeServer Instance;

    private const float kStartDelay = 1f;

    private const int kCountdown = 3000;

    private const float kBotSecondsPerPoint = 6f;

    private const int kExtraTime = 10; // a tied race's extra time (s), after its window and countdown, as the game server plays it online

    public BotData botData = new BotData();

    [NonSerialized]
    public bool firstMatchAfterTutorial;

    [NonSerialized]
    public bool isExtraTime;

    private double extraTimeStart; // a tied race's extra time: when it starts (server time, ms)

    private bool extraTimeStarted;

    private bool botActive;

    private string weatherCondition;

    private int positioningType;

    private int playerShotsScored;

    private int botShotsScored;

    private int turnsPlayed;

    private const int kPenaltyTurnsEach = 5;

    private const int kMaxTurns = 20;

    private string botId = string.Empty;

    private int turnTimeout;

    private bool rematch; // the bot accepted a rematch: the next bot match is against it again

    private void Awake()
    {
        Instance = this;
    }

    private void Reset()
    {
        StopAllCoroutines();
        botActive = false;
        isExtraTime = extraTimeStarted = false;
        playerShotsScored = 0;
        botId = string.Empty;
    }

    public void ActivateBot(bool active)
    {
        botActive = active;
        if (!active)
            StopAllCoroutines();
    }

    public void SetWeatherCondition(string weather)
    {
        weatherCondition = weather;
    }

    public void SetPositioningType(int positioning)
    {
        positioningType = positioning;
    }

    public int GetPlayerShotsScored()
    {
        return playerShotsScored;
    }

    public static int GetRandomBotLevel(bool nearPlayerLevel, int minLevel)
    {
        int level = nearPlayerLevel ? PlayerData.Instance.userData.level + Random.Range(-2, 3) : minLevel + Random.Range(0, 10);
        return Mathf.Max(minLevel, level);
    }

    public void BotRandomPointsForMinimize(float secondsPassed)
    {
        if (secondsPassed <= 0f || GameManager.Instance.CurrentGameplay != GameManager.GameplayTypes.TargetRace)
            return;
        int points = Random.Range(0, Mathf.FloorToInt(secondsPassed / kBotSecondsPerPoint) + 1);
        UIRoot.Instance.IngamePage.OpponentHits += points;
        UIRoot.Instance.IngamePage.UpdateTexts();
    }

    public void ReceiveMessages(req r, bool isBot)
    {
        switch (r.type)
        {
            case req.type_enum.ENTER_GAME_QUEUE:
                if (r.enter_game_queue_request_data.is_rematch)
                {
                    AcceptRematch(r, isBot);
                    break;
                }
                ActivateBot(true);
                StartCoroutine(StartBotMatch(r.enter_game_queue_request_data));
                break;
            case req.type_enum.start_game:
                if (botActive)
                    StartCoroutine(StartBotGame());
                break;
            case req.type_enum.END_TURN:
                if (botActive || ServerConnection.Instance.CurrentState == ClientState.Playing)
                    EndTurn(r.turn_end_data, isBot);
                break;
            default:
                // Not the match's: the game server answers it (the game stays in bot mode after a bot match, until its next queue).
                ServerConnection.Instance.SendRequest(r, isBot, true);
                break;
        }
    }

    // The player asks the bot for a rematch: the bot accepts, the client is back in its matching state, and the game server starts a
    // new bot match in the same tier as any other (its BOT_MATCH_START_RESPONSE brings the match's queue here, then GAME_STARTING,
    // which meets the rematch asked).
    private void AcceptRematch(req r, bool isBot)
    {
        rematch = true;
        ServerConnection.Instance.CurrentState = ClientState.Matching;
        r.enter_game_queue_request_data.game_type = enter_game_queue_request.game_type_enum.BOT;
        ServerConnection.Instance.SendRequest(r, isBot, true);
    }

    private IEnumerator StartBotMatch(enter_game_queue_request request)
    {
        TierData tier = ConfigurationManager.Instance.tiersData[GameManager.Instance.CurrentTierId] as TierData;
        turnTimeout = tier != null ? tier.turnTimeout : 0;
        botId = rematch ? TurnManager.Instance.OpponentId : Guid.NewGuid().ToString();
        playerShotsScored = 0;
        botShotsScored = 0;
        turnsPlayed = 0;
        isExtraTime = extraTimeStarted = false;

        game_starting starting = new game_starting();
        starting.match_id = Guid.NewGuid().ToString();
        starting.user_id = 0;
        starting.opponent_id = botId;
        starting.opponent_display_name = rematch ? TurnManager.Instance.OpponentName : botData.name;
        starting.opponent_level = rematch ? TurnManager.Instance.OpponentLevel : GetRandomBotLevel(true, 1);
        rematch = false;
        starting.opponent_client_version = ServerConnection.CLIENT_VERSION.ToString();
        starting.opponent_customization = botData.aspect != null ? botData.aspect : new player_customization();
        starting.opponent_back_writing = botData.writing != null ? botData.writing : new player_customization();
        starting.position_pattern = positioningType;
        starting.random_seed = Random.Range(0, int.MaxValue);
        starting.match_duration = tier != null ? tier.matchDuration : 0;
        starting.game_metadata = new game_metadata { tier_id = GameManager.Instance.CurrentTierId, weather_condition = weatherCondition, eligible_for_leaderboard_winnings = true };
        ServerConnection.Instance.GameStartingReceived(starting);
        yield break;
    }

    // The match page has shown the opponent and loaded the stage: the match starts.
    private IEnumerator StartBotGame()
    {
        yield return new WaitForSeconds(kStartDelay);

        game_started started = new game_started();
        started.starting_player_id = PlayerData.Instance.userData.id;
        started.turn_timeout = turnTimeout;
        started.countdown = kCountdown;
        ServerConnection.Instance.GameStartedReceived(started);
    }

    private void EndTurn(turn_end data, bool isBot)
    {
        bool scored = data != null && data.type == turn_end.turn_end_type.SCORE;
        if (GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
        {
            if (isBot)
                ServerConnection.Instance.AITurnEnded = false;
            else if (scored)
                playerShotsScored++;
            return;
        }
        // Free kicks, as the server stand-in plays them online: the attacker ends each turn; five shots each, then pairs of
        // shots until one leads, at most kMaxTurns turns.
        if (scored && GameManager.Instance.PlayerAttackerDefenderRole == GameManager.AttackerDefenderRoleType.Attacker)
            playerShotsScored++;
        else if (scored)
            botShotsScored++;
        turnsPlayed++;
        if (turnsPlayed >= kMaxTurns || (turnsPlayed % 2 == 0 && turnsPlayed >= 2 * kPenaltyTurnsEach && playerShotsScored != botShotsScored))
        {
            EndMatch(playerShotsScored, botShotsScored, false);
            return;
        }
        turn_start start = new turn_start();
        start.swap_roles = true;
        start.turn_timeout = turnTimeout;
        start.player_points = playerShotsScored;
        start.opponent_points = botShotsScored;
        ServerConnection.Instance.StartTurnReceived(start, 0f, isBot);
    }

    // The race's clock at 0 (TurnManager calls this each frame while it stands there). Tied, the extra time: its window and countdown
    // change nothing, its start runs the clock again for its length, and the clock's next end decides the race.
    public void EndMatch()
    {
        if (isExtraTime && !extraTimeStarted)
        {
            if (PlayerData.Instance.currentServerUnixTimestamp < extraTimeStart)
                return;
            extraTimeStarted = true;
            TurnManager.Instance.ExtendTime(kExtraTime);
            return;
        }
        EndMatch(UIRoot.Instance.IngamePage.PlayerHits, UIRoot.Instance.IngamePage.OpponentHits, true);
    }

    private void EndMatch(int playerPoints, int botPoints, bool extraTimeOnTie)
    {
        shot_outcome outcome = new shot_outcome();
        outcome.final_player_points = playerPoints;
        outcome.final_opponent_points = botPoints;
        if (playerPoints == botPoints && extraTimeOnTie && !isExtraTime)
        {
            isExtraTime = true;
            outcome.type = shot_outcome.type_enum.EXTRA_TIME_WINDOW;
            extraTimeStart = PlayerData.Instance.currentServerUnixTimestamp + 2 * kCountdown; // its notice, then its countdown
            outcome.extra_time_start = (long)extraTimeStart;
            ServerConnection.Instance.OpponentShotOutcome(outcome, 0f);
            return;
        }
        outcome.type = shot_outcome.type_enum.MATCH_ENDED;
        outcome.winner_id = playerPoints > botPoints ? PlayerData.Instance.userData.id : playerPoints < botPoints ? botId : "draw";
        UIRoot.Instance.IngamePage.PlayerHits = playerPoints;
        UIRoot.Instance.IngamePage.OpponentHits = botPoints;
        // The bot match's result goes to the game server, which pays the pot to the winner.
        ServerConnection.Instance.SendBotMatchEnded(playerPoints > botPoints ? 1 : 0, playerPoints, botPoints, playerPoints, botPoints, false,
            careerStage: GameManager.isInCareerMode ? GameManager.Instance.CurrentCareerStageData.ID : -1); // a career match stage's, for its new status
        ServerConnection.Instance.RemovePendingMatch(ServerConnection.PendingMatch.Bot); // sent: no longer to recover at the next session
        ServerConnection.Instance.OpponentShotOutcome(outcome, 0f);
        ServerConnection.Instance.GameEndedReceived(new game_ended { type = game_ended.type_enum.NORMAL });
        ActivateBot(false);
    }
}
