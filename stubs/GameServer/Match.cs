using soccer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GameServer
{
    // An online match between two connected players: the server relays shots and keeps turns, points and the clock.
    public class Match
    {
        public const int TurnTimeout = 10000;
        public const int Countdown = 3000;
        public const int Duration = 60000;
        private const int PenaltyTurnsEach = 5;
        private const int MaxTurns = 20;
        private const int ExtraTime = 10000; // a shooting race tied at its clock: its extra time, after its window and countdown
        private const int RespawnDelay = 1000; // a race's hit target replaced that long after its hit, once both games have broken it
        private const int Bullseyes = 3; // a race's bullseyes up at once, beside its two corner targets
        // The goal's cells a race's bullseye stands in: a goal place as the client reads it (across the goal from its centre, up from
        // the ground, in the goal's width and height), five columns by three rows; the top row's outer two are the corners'.
        private static readonly double[] CellX = { -0.4, -0.2, 0, 0.2, 0.4 };
        private static readonly double[] CellY = { 0.28, 0.54, 0.755 };

        public readonly string Id = Guid.NewGuid().ToString();
        public readonly ClientSession[] Players = new ClientSession[2];
        public readonly enter_game_queue_request[] Requests = new enter_game_queue_request[2];
        public readonly int[] Points = new int[2];
        public readonly timed_bag_info[] Bags = new timed_bag_info[2]; // a player's timed bag won, sent with its GAME_ENDED
        public int RaceDuration; // a shooting race's clock (its tier's), 0 for free kicks
        public bool TargetRace { get { return RaceDuration > 0; } }
        private readonly List<target> targets = new List<target>();
        private int nextTargetId;
        private bool extraTime;
        private Timer respawn;
        private Random random;
        private readonly bool[] turnEnded = new bool[2];
        private int turn;
        private int attacker;
        private Timer clock;
        private Action<Match> timeUp;
        private readonly bool[] ready = new bool[2];
        public bool Over;

        public Match(ClientSession first, enter_game_queue_request firstRequest, ClientSession second, enter_game_queue_request secondRequest)
        {
            Players[0] = first;
            Players[1] = second;
            Requests[0] = firstRequest;
            Requests[1] = secondRequest;
        }

        public int IndexOf(ClientSession session)
        {
            return Players[0] == session ? 0 : 1;
        }

        public ClientSession Opponent(ClientSession session)
        {
            return Players[1 - IndexOf(session)];
        }

        public void Start(Random random, Action<Match> timeUp)
        {
            int seed = random.Next();
            int positionPattern = random.Next(0, 2);
            for (int i = 0; i < 2; i++)
            {
                User opponent = Players[1 - i].User;
                game_starting starting = new game_starting
                {
                    match_id = Id,
                    user_id = i,
                    opponent_id = opponent.Id,
                    opponent_display_name = opponent.DisplayName,
                    opponent_level = opponent.Level,
                    opponent_client_version = Players[1 - i].ClientVersion.ToString(),
                    opponent_customization = Requests[1 - i].player_customization ?? new player_customization(),
                    opponent_back_writing = Requests[1 - i].player_back_writing ?? new player_customization(),
                    position_pattern = positionPattern,
                    random_seed = seed,
                    match_duration = TargetRace ? RaceDuration : Duration,
                    game_metadata = new game_metadata { tier_id = Requests[i].tier_id, eligible_for_leaderboard_winnings = true }
                };
                Players[i].Send(new req { type = req.type_enum.GAME_STARTING, game_starting_data = starting });
            }
            this.timeUp = timeUp;
            this.random = random;
        }

        // A player's client has loaded the stage and asks to start (start_game): the match starts once both have.
        public void Ready(ClientSession session)
        {
            ready[IndexOf(session)] = true;
            if (!ready[0] || !ready[1] || clock != null)
                return;
            for (int i = 0; i < 2; i++)
            {
                game_started started = new game_started { server_timestamp = ServerState.Now(), starting_player_id = Players[0].User.Id, turn_timeout = TurnTimeout, countdown = Countdown };
                Players[i].Send(new req { type = req.type_enum.GAME_STARTED, game_started_data = started });
            }
            clock = new Timer(s => timeUp(this), null, (TargetRace ? RaceDuration : Duration) + Countdown, Timeout.Infinite);
            if (!TargetRace)
                return;
            targets.Add(new target { id = nextTargetId++, category = target.class_enum.Fixed, type = target.type_enum.TopLeftAngle });
            targets.Add(new target { id = nextTargetId++, category = target.class_enum.Fixed, type = target.type_enum.TopRightAngle });
            for (int i = 0; i < Bullseyes; i++)
                targets.Add(NewTarget(target.type_enum.Bullseye, null));
            SendTargets(targets.ToList());
        }

        // A race's target hit, as the shooter's game reports it (the other game reports the same hit as its opponent's: not counted
        // twice): one still up counts for the shooter, whose opponent hears it (its page's opponent points); a second later both
        // games get the targets with the hit one replaced (a bullseye in another cell, a corner anew).
        public void ShotOutcome(ClientSession session, shot_outcome data, float rtt)
        {
            int player = IndexOf(session);
            target hit = targets.Find(t => t.id == data.target_id);
            if (Over || hit == null || data.scoring_player_id != session.User.Id)
                return;
            Points[player]++;
            targets.Remove(hit);
            targets.Add(NewTarget(hit.type, hit.pos));
            Opponent(session).Send(new req { type = req.type_enum.SHOT_OUTCOME, rtt_data = rtt, shot_outcome_data = new shot_outcome { type = shot_outcome.type_enum.SHOT_RESOLVED, scoring_player_id = "1", target_id = hit.id, target_type = hit.type, total_points = Points[player], shot_points = 1 } });
            List<target> now = targets.ToList();
            if (respawn != null)
                respawn.Dispose();
            respawn = new Timer(s => { if (!Over) SendTargets(now); }, null, RespawnDelay, Timeout.Infinite);
        }

        private target NewTarget(target.type_enum type, position hitPlace)
        {
            if (type != target.type_enum.Bullseye)
                return new target { id = nextTargetId++, category = target.class_enum.Fixed, type = type };
            List<position> free = new List<position>();
            for (int row = 0; row < CellY.Length; row++)
                for (int column = 0; column < CellX.Length; column++)
                    if (row < CellY.Length - 1 || (column > 0 && column < CellX.Length - 1))
                        free.Add(new position { x = CellX[column], y = CellY[row] });
            free.RemoveAll(p => targets.Any(t => t.pos != null && t.pos.x == p.x && t.pos.y == p.y) || (hitPlace != null && hitPlace.x == p.x && hitPlace.y == p.y));
            return new target { id = nextTargetId++, category = target.class_enum.Placeable, type = type, pos = free[random.Next(free.Count)] };
        }

        private void SendTargets(List<target> up)
        {
            for (int i = 0; i < 2; i++)
                Players[i].Send(new req { type = req.type_enum.UPDATE_STATE, update_state_data = up });
        }

        // A race's clock run out: decided by its hits, or tied, its extra time (the client's window: its notice, then the countdown to
        // the extra time's start; then ExtraTime more), whose own end decides it by hits.
        public bool ClockEnded()
        {
            if (extraTime || Points[0] != Points[1])
                return true;
            extraTime = true;
            shot_outcome window = new shot_outcome { type = shot_outcome.type_enum.EXTRA_TIME_WINDOW, extra_time_start = (long)ServerState.Now() + 2 * Countdown };
            for (int i = 0; i < 2; i++)
                Players[i].Send(new req { type = req.type_enum.SHOT_OUTCOME, shot_outcome_data = window });
            clock.Dispose();
            clock = new Timer(s => timeUp(this), null, 2 * Countdown + ExtraTime, Timeout.Infinite);
            return false;
        }

        public void ShotTaken(ClientSession session, req request)
        {
            Opponent(session).Send(new req { type = req.type_enum.SHOT_TAKEN, shot_taken_data = request.shot_taken_data, rtt_data = request.rtt_data });
        }

        // Returns true when the match is decided.
        public bool TurnEnded(ClientSession session, turn_end data, float rtt)
        {
            int player = IndexOf(session);
            bool scored = data != null && data.type == turn_end.turn_end_type.SCORE;
            if (turnEnded[player])
                return false;
            turnEnded[player] = true;
            if (player == attacker)
            {
                if (scored)
                    Points[player]++;
                Opponent(session).Send(new req { type = req.type_enum.SHOT_OUTCOME, rtt_data = rtt, shot_outcome_data = new shot_outcome { type = shot_outcome.type_enum.SHOT_RESOLVED, scoring_player_id = scored ? "1" : "0", total_points = Points[player], shot_points = scored ? 1 : 0 } });
            }
            if (!turnEnded[1 - player])
                return false;
            turnEnded[0] = turnEnded[1] = false;
            turn++;
            attacker = 1 - attacker;
            bool bothShotEqually = turn % 2 == 0;
            if (turn >= MaxTurns || (bothShotEqually && turn >= 2 * PenaltyTurnsEach && Points[0] != Points[1]))
                return true;
            for (int i = 0; i < 2; i++)
                Players[i].Send(new req { type = req.type_enum.TURN_START, turn_start_data = TurnStart(i, true) });
            return false;
        }

        private turn_start TurnStart(int player, bool swapRoles)
        {
            return new turn_start { swap_roles = swapRoles, turn_timeout = TurnTimeout, player_points = Points[player], opponent_points = Points[1 - player] };
        }

        public void End(ClientSession leaver)
        {
            Over = true;
            if (clock != null)
                clock.Dispose();
            if (respawn != null)
                respawn.Dispose();
            if (leaver != null)
            {
                // The opponent wins by forfeit (its result, then the forfeit's end); a player who quits a started match has lost it, ended as
                // any other (its result, then the end).
                int quitter = IndexOf(leaver);
                if (clock != null)
                {
                    leaver.Send(new req { type = req.type_enum.SHOT_OUTCOME, shot_outcome_data = new shot_outcome { type = shot_outcome.type_enum.MATCH_ENDED, winner_id = Opponent(leaver).User.Id, final_player_points = Points[quitter], final_opponent_points = Points[1 - quitter] } });
                    leaver.Send(new req { type = req.type_enum.GAME_ENDED, game_ended_data = new game_ended { type = game_ended.type_enum.NORMAL, timed_bag_info = Bags[quitter] } });
                    Opponent(leaver).Send(new req { type = req.type_enum.SHOT_OUTCOME, shot_outcome_data = new shot_outcome { type = shot_outcome.type_enum.MATCH_ENDED, winner_id = Opponent(leaver).User.Id, final_player_points = Points[1 - quitter], final_opponent_points = Points[quitter] } });
                }
                Opponent(leaver).Send(new req { type = req.type_enum.GAME_ENDED, game_ended_data = new game_ended { type = game_ended.type_enum.FORFAIT, timed_bag_info = Bags[1 - quitter] } });
                return;
            }
            string winner = Points[0] > Points[1] ? Players[0].User.Id : Points[1] > Points[0] ? Players[1].User.Id : "draw";
            for (int i = 0; i < 2; i++)
            {
                Players[i].Send(new req { type = req.type_enum.SHOT_OUTCOME, shot_outcome_data = new shot_outcome { type = shot_outcome.type_enum.MATCH_ENDED, winner_id = winner, final_player_points = Points[i], final_opponent_points = Points[1 - i] } });
                Players[i].Send(new req { type = req.type_enum.GAME_ENDED, game_ended_data = new game_ended { type = game_ended.type_enum.NORMAL, timed_bag_info = Bags[i] } });
            }
        }
    }
}
