/*
 * Places a wall of blocks between the ball and the goal and decides when it appears. OnStartGame
 * runs Setup, then sends control to the training, bot-match, single-player or server path. Each
 * show path ends in the ShowWall overload that takes a Transform. That overload turns the wall to
 * face the ball, moves it into a lane and switches each child block on or off from a five-entry
 * 0/1 row. The methods share a seeded rng, lastWallPosition, showWall and showWallFirstTime. In
 * bot matches and goalkeeper mode, the wallTurn counter, checked against the pattern's on/off
 * lengths, alternates shown and hidden turns.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Soccer.Targets;
using Random = UnityEngine.Random;
using Soccer.Player;

namespace Soccer
{
    public class WallManager : Manager<WallManager>
    {
        /// <summary>
        /// Position inside the pattern's on/off cycle. ShowWallForBotMpMatch adds one per call, and
        /// ShowWallInGoalKeeper adds one per call but only acts on even values. Setup may start it
        /// past the "on" phase so the first turn is hidden.
        /// </summary>
        private int wallTurn = 0;
        /// <summary>
        /// Seeded generator for lane and block-row picks, so the same seed gives the same walls.
        /// ShowWall() creates it lazily if it is still null.
        /// </summary>
        private System.Random rng;
        private WallPattern pattern;

        public Transform wallTransform;
        public Wall wall;
        [NonSerialized]
		public Transform goalCenter;
        public bool showWall = false;
        /// <summary>
        /// Current lane as a WallPosition index from 0 to 2. HideWall and ShowWall() use it to
        /// remove the matching block from TargetsManager.
        /// </summary>
        public int lastWallPosition;

        private int movingWallNextDir = 0;

        /// <summary>
        /// Each int[] is one row with an entry per child block of wallTransform, where 1 means the
        /// block is active. A row is picked with rng whenever no explicit configuration is given.
        /// </summary>
        List<int[]> WallConfig = new List<int[]>();
        List<int[]> WallConfigFreeKick = new List<int[]>();

        List<int[]> WallConfigMinigame1 = new List<int[]>();
        List<int[]> WallConfigMinigame2 = new List<int[]>();
        List<int[]> WallConfigMinigame3 = new List<int[]>();
        List<int[]> WallConfigMinigame4 = new List<int[]>();

        /// <summary>
        /// Keeps ShowWall() from removing a TargetsManager wall block before any block has been
        /// added.
        /// </summary>
        private bool showWallFirstTime = true;

        /// <summary>
        /// Count is the number of lanes, which matches the "% 3" used when picking a new lane.
        /// </summary>
        public enum WallPosition
        {
            Left = 0,
            Center = 1,
            Right = 2,
            Count = 3,
        }

        /// <summary>
        /// Drops all target-race rows. The list must be refilled through SetWallConfigTargetRace
        /// before a wall is shown, because the random pick indexes element 0 even when the list is
        /// empty.
        /// </summary>
        public void ResetWallConfigTargetRace()
        {
            WallConfig = new List<int[]>();
        }

        public void SetWallConfigTargetRace(int[] currConfig)
        {
            WallConfig.Add(currConfig);
        }

        /// <summary>
        /// Same contract as the target-race list, but this list is used only for penalty kicks.
        /// </summary>
        public void ResetWallConfigFreeKicks()
        {
            WallConfigFreeKick = new List<int[]>();
        }

        public void SetWallConfigFreeKicks(int[] currConfig)
        {
            WallConfigFreeKick.Add(currConfig);
        }

        /// <summary>
        /// Parses the configured walls first, then builds the fixed mini-game tables. These tables
        /// are chosen by miniGameData.wallConfig.wallConfig values 1 to 4.
        /// </summary>
        void Start()
        {
            ConfigurationManager.Instance.ParseWalls();

            WallConfigMinigame1 = new List<int[]>();
            WallConfigMinigame1.AddRange(new int[][] { new int[] { 0, 0, 1, 0, 0 }, new int[] { 0, 1, 0, 0, 0 }, new int[] { 0, 0, 0, 1, 0 }, new int[] { 0, 1, 0, 0, 1 }, new int[] { 1, 0, 0, 1, 0 } });

            WallConfigMinigame2 = new List<int[]>();
            WallConfigMinigame2.AddRange(new int[][] { new int[] { 0, 1, 1, 0, 0 }, new int[] { 0, 0, 1, 1, 0 }, new int[] { 0, 0, 0, 1, 1 }, new int[] { 1, 1, 0, 0, 0 }, new int[] { 0, 0, 1, 0, 1 }, new int[] { 1, 0, 1, 0, 0 }, new int[] { 0, 1, 1, 0, 0 } });

            WallConfigMinigame3 = new List<int[]>();
            WallConfigMinigame3.AddRange(new int[][] { new int[] { 0, 1, 1, 0, 0 }, new int[] { 0, 0, 1, 1, 0 }, new int[] { 0, 0, 0, 1, 1 }, new int[] { 1, 1, 0, 0, 0 }, new int[] { 1, 0, 1, 0, 1 }, new int[] { 0, 1, 1, 0, 1 }, new int[] { 1, 0, 1, 1, 0 }, new int[] { 1, 1, 0, 0, 1 }, new int[] { 1, 0, 0, 1, 1 } });

            WallConfigMinigame4 = new List<int[]>();
            WallConfigMinigame4.AddRange(new int[][] { new int[] { 0, 1, 1, 0, 0 }, new int[] { 0, 0, 1, 1, 0 },new int[] { 0, 0, 1, 0, 0 },new int[] { 1, 0, 1, 0, 0 },  new int[] { 0, 0, 1, 0, 1 }, new int[] { 0, 1, 1, 0, 1 } });
        }


        void Update()
        {
        }

        /// <summary>
        /// Random.Range(0, 2) with integers returns 0 or 1, so the counter start is an even coin
        /// flip. If on or off is 0, on is forced to 1 so the show test can pass. Example with on=2
        /// in a bot match: wallTurn starts at 0 (shown first) or at 2 (hidden first). Penalty kicks
        /// use 2*on because the goalkeeper cycle counts two per turn.
        /// </summary>
        public void Setup(GameplayManager.StateData data)
        {
            pattern = data.wallPattern;
            if (pattern.off == 0 || pattern.on == 0) {
				pattern.on = 1;
			}
            if (data.useWall && GameManager.BotEnabled && pattern.active) {
                if (data.gameType == GameplayManager.GameType.PenaltyKicks) {
                	wallTurn = Random.Range(0, 2) == 1 ? 0 : 2 * pattern.on;
                } else {
                    wallTurn = Random.Range(0, 2) == 1 ? 0 : pattern.on;
                }
            }
        }

        /// <summary>
        /// Setup must run first because the bot and goalkeeper show paths read pattern and
        /// wallTurn. For penalty kicks the existing rng is kept, and other modes reseed it from the
        /// match seed.
        /// </summary>
        public void OnStartGame(GameplayManager.StateData data)
        {
            Setup(data);
            if (data.gameType != GameplayManager.GameType.PenaltyKicks) 
            {
                rng = null;
                rng = new System.Random(data.randomSeed);
            }

			// The order decides precedence: practice wins over bot, bot over single player, and
			// single player over the server path. WaveModeEnabled is only changed outside single
			// player.
			if (data.isPractice) {
                data.wallManager.ShowWallForTraining ();
            }
            else if (data.useWall) {    
                if (GameManager.BotEnabled) {    
                	data.wallManager.ShowWallForBotMpMatch();
                }
                else if (data.isSinglePlayer) {
                    data.wallManager.ShowWall();
                }
                else {
                    ServerConnection.Instance.SetupWalls();
                }
                if (!data.isSinglePlayer) {
                    GameManager.WaveModeEnabled = true;
                }
            }
            else {
                wallTransform.gameObject.SetActive(false);
                if (!data.isSinglePlayer) {
                    GameManager.WaveModeEnabled = false;
                }
            }
        }

        public void UpdateWalls(GameplayManager.StateData data)
        {
			wall.OnUpdate(data);
        }

        /// <summary>
        /// Clears showWall and removes the block registered for the last lane, so the target logic
        /// stops treating that lane as covered.
        /// </summary>
        public void HideWall()
        {
            if (null == wallTransform) {
                return;
            }
            showWall = false;
            wallTransform.gameObject.SetActive(false);
            Manager<TargetsManager>.Get().removeWallBlock((WallManager.WallPosition)lastWallPosition);
        }

        /// <summary>
        /// Resets the lane, the first-show flag and the cycle counter, and reseeds rng, so a
        /// goalkeeper sequence with the same seed repeats the same lanes.
        /// </summary>
        public void ResetWallCountInGK(int randomSeed)
        {
            lastWallPosition = 0;
            showWallFirstTime = true;
            wallTurn = 0;
            rng = null;
            rng = new System.Random(randomSeed);
        }

        /// <summary>
        /// Acts only on even wallTurn values, so each shot uses two counter steps. Trace with on=1,
        /// off=2: 0 shows, 1 skips, 2 hides, 3 skips, 4 hides and resets the counter to -2, then -1
        /// skips, because -1 % 2 is -1 in C#. The next call is back at 0. The result is one shown
        /// turn, then two hidden turns.
        /// </summary>
        public void ShowWallInGoalKeeper()
        {
            if (wallTurn % 2 == 0)
            {
                if (!pattern.active || wallTurn < (pattern.on * 2))
                {
                    // rng.Next(1, 3) returns 1 or 2, so the new lane always differs from the last
                    // one. Example: last=2 gives (1+2)%3=0 or (2+2)%3=1.
                    int newPos = (rng.Next(1, 3) + lastWallPosition) % 3;
                    lastWallPosition = newPos;

                    showWall = true;
                    Wall.WallData testData = new Wall.WallData();
                    var tierdata = GameManager.Instance.CurrentTierData;
                    testData.displacement = tierdata.movingWallDisplacement;
                    testData.speed = tierdata.movingWallSpeed;
                    testData.position = (WallManager.WallPosition)newPos;
                    ShowWall(testData);
                }
                else
                {
                    // Sets the counter to -2 so that, after the += 1 below and one skipped odd
                    // call, the cycle restarts at 0.
                    if (wallTurn >= (pattern.on + pattern.off) * 2 - 2)
                    {
                        wallTurn = -2;
                    }
                    HideWall();
                }
            }
            wallTurn += 1;
        }


        /// <summary>
        /// Picks a fresh lane different from the last one and moves the TargetsManager block
        /// registration from the old lane to the new one. It then places the wall in front of the
        /// current shooter's ball. In the Goalkeeper mini-game, that is the other player's shot
        /// start.
        /// </summary>
        public void ShowWall()
        {
            if (null == rng) {
                rng = new System.Random(Manager<GameplayManager>.Get().GetStateData().randomSeed);
            }

            if (null == wallTransform)
            {
                return;
            }
            showWall = true;

            if (!showWallFirstTime)
            {
                Manager<TargetsManager>.Get().removeWallBlock((WallManager.WallPosition)lastWallPosition);
            }

            showWallFirstTime = false;

            int position = (rng.Next(1, 3) + lastWallPosition) % 3;
            lastWallPosition = position;

            Manager<TargetsManager>.Get().addWallBlock((WallManager.WallPosition)lastWallPosition);

            GameplayManager.StateData back = Manager<GameplayManager>.Get().GetStateData();
            Transform ball = back.gameType == GameplayManager.GameType.MiniGame && back.miniGameType == GameplayManager.MiniGameType.Goalkeeper ? back.otherPlayerShots.ShotStartPosition.transform : back.playerShots.ShotStartPosition.transform;
            ShowWall(ball, (WallPosition)position);
        }


        /// <summary>
        /// Uses the lane and optional block row carried in walldata instead of picking them. The
        /// wall component is set up before placement, and the ball is always the local player's
        /// shot start.
        /// </summary>
        public void ShowWall(Wall.WallData walldata)
        {
            if (null == wallTransform)
            {
                return;
            }
            showWall = true;
            showWallFirstTime = false;			
			lastWallPosition = (int)walldata.position;
            this.wall.Setup(walldata);
            ShowWall(Manager<GameplayManager>.Get().GetStateData().playerShots.ShotStartPosition.transform, walldata.position, walldata.configuration);
        }

        /// <summary>
        /// If showWall is false, the wall is only hidden. Otherwise it is placed, then blocks are
        /// toggled from the given configuration or a random row. anchorPos is stored last.
        /// </summary>
        public void ShowWall(Transform ball, WallManager.WallPosition blockPosition, List<int> configuration = null)
        {
            if (null == wallTransform)
            {
                return;
            }
            if (!showWall)
            {
                wallTransform.gameObject.SetActive(false);
                return;
            }


            GameplayManager.StateData back = Manager<GameplayManager>.Get().GetStateData();

            Vector3 toBall = ball.position - goalCenter.position;
            // The forward axis points from the goal centre toward the ball, so subtracting forward
            // steps from the ball toward the goal.
            wallTransform.rotation = Quaternion.LookRotation(toBall);

            PlayerShots.Distance distance = Manager<GameplayManager>.Get().GetStateData().playerShots.GetCurrentDistance();
            if (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks)
            {
                switch (distance)
                {
                    case PlayerShots.Distance.Near:
                        wallTransform.position = ball.position - wallTransform.forward * 7;
                        break;
                    case PlayerShots.Distance.Mid:
                        wallTransform.position = ball.position - wallTransform.forward * 7;
                        break;
                    case PlayerShots.Distance.Far:
                        wallTransform.position = ball.position - wallTransform.forward * 7;
                        break;
                }
                // Left and Right shift sideways along the wall's right axis by the same amount in
                // opposite directions, and Center stays on the ball-to-goal line. Example in
                // penalty kicks: Left is +0.9 and Right is -0.9.
                if ((int)blockPosition == 0 || blockPosition == WallManager.WallPosition.Right)
                {
                    float displacement = 0.9f;
                    if (blockPosition == WallManager.WallPosition.Right)
                    {
                        displacement = -displacement;
                    }
                    wallTransform.position = wallTransform.position + wallTransform.right * displacement;
                }
            }
            else
            {
                switch (distance)
                {
                    case PlayerShots.Distance.Near:
                        wallTransform.position = ball.position - wallTransform.forward * 5.8f;
                        break;
                    case PlayerShots.Distance.Mid:
                        wallTransform.position = ball.position - wallTransform.forward * 5.5f;
                        break;
                    case PlayerShots.Distance.Far:
                        wallTransform.position = ball.position - wallTransform.forward * 5.5f;
                        break;
                }
                if ((int)blockPosition == 0 || blockPosition == WallManager.WallPosition.Right)
                {
                    float displacement = 0.0f;
                    switch (distance)
                    {
                        case PlayerShots.Distance.Near:
                            displacement = 0.8f;
                            break;
                        case PlayerShots.Distance.Mid:
                            displacement = 0.8f;
                            break;
                        case PlayerShots.Distance.Far:
                            displacement = 0.8f;
                            break;
                    }
                    if (blockPosition == WallManager.WallPosition.Right)
                    {
                        displacement = -displacement;
                    }
                    wallTransform.position = wallTransform.position + wallTransform.right * displacement;
                }
            }

            // The mini-game speed and displacement come from UnityEngine.Random, not from the
            // seeded rng, so they are not reproduced by the match seed.
            if (back.gameType == GameplayManager.GameType.MiniGame)
            {
                Wall.WallData wallData = new Wall.WallData();
                wallData.position = blockPosition;
                wallData.configuration = configuration;

                if (back.miniGameData.wallConfig.moving)
                {
                    wallData.speed = Random.Range(back.miniGameData.wallConfig.speedMin, back.miniGameData.wallConfig.speedMax);
                    wallData.displacement = Random.Range(back.miniGameData.wallConfig.displacementMin, back.miniGameData.wallConfig.displacementMax);
                }
                else
                {
                    wallData.speed = 0;
                    wallData.displacement = 0;
                }

                this.wall.Setup(wallData);
            }

            // A supplied configuration is used only if it has more than four entries. It is
            // indexed once per child block, so it needs at least as many entries as there are
            // children.
            if ((null != configuration) && (configuration.Count > 4))
            {
                for (int i = 0; i < wallTransform.childCount; i += 1)
                {
                    Transform block = wallTransform.GetChild(i);
                    block.gameObject.SetActive(configuration[i] == 1);
                }
            }
            else
            {
                if (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks)
                {
                    int randomIndex = rng.Next(0, WallConfigFreeKick.Count);
                    for (int i = 0; i < wallTransform.childCount; i += 1)
                    {
                        Transform block = wallTransform.GetChild(i);
                        block.gameObject.SetActive(WallConfigFreeKick[randomIndex][i] == 1);
                    }
                }
                else if (GameManager.isInCareerMode && Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.MiniGame && Manager<GameplayManager>.Get().GetStateData().miniGameData.useWall)
                {
                    List<int[]> wallConfig = WallConfig;
                    if (Manager<GameplayManager>.Get().GetStateData().miniGameData.wallConfig.wallConfig == 1)
                    {
                        wallConfig = WallConfigMinigame1;
                    }
                    if (Manager<GameplayManager>.Get().GetStateData().miniGameData.wallConfig.wallConfig == 2)
                    {
                        wallConfig = WallConfigMinigame2;
                    }
                    if (Manager<GameplayManager>.Get().GetStateData().miniGameData.wallConfig.wallConfig == 3)
                    {
                        wallConfig = WallConfigMinigame3;
                    }
                    if (Manager<GameplayManager>.Get().GetStateData().miniGameData.wallConfig.wallConfig == 4)
                    {
                        wallConfig = WallConfigMinigame4;
                        // For table 4 with an active target, the wall is aimed at the first target
                        // with a random x jitter of ±0.4. If the target is low (y below 0.85), the
                        // jitter becomes 0.1 to 0.4 to a random side and only the centre block is
                        // used. The wall then sits 2.74 units from the ball along the flattened
                        // direction.
                        if (Manager<TargetsManager>.Get().GetActiveTargets().Count > 0)
                        {
                            Vector3 onBallTowardsTarget = Manager<TargetsManager>.Get().GetActiveTargets()[0].transform.position + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0, 0);
                            if (onBallTowardsTarget.y < 0.85f)
                            {
                                float rnd = UnityEngine.Random.Range(0.1f, 0.4f);
                                if (UnityEngine.Random.Range(0, 100) < 50)
                                {
                                    rnd *= -1;
                                }
                                onBallTowardsTarget = Manager<TargetsManager>.Get().GetActiveTargets()[0].transform.position + new Vector3(rnd, 0, 0);

                                wallConfig = new List<int[]>();
                                wallConfig.Add(new int[] { 0, 0, 1, 0, 0 });
                            }


                            Vector3 dirToTowardsPosition = onBallTowardsTarget - ball.position;
                            dirToTowardsPosition.y = 0;
                            wall.transform.position = ball.position + (dirToTowardsPosition.normalized) * (2.74f);
                        }
                        else
                        {
                            
                            // With no active target, only the centre block is used and the wall is
                            // aimed at a point about 20 units down -z. In the Crossbar mini-game
                            // it is aimed at the active centre with ±0.1 jitter, 2 units from the
                            // ball.
                            wallConfig = new List<int[]>();
                            wallConfig.Add(new int[] { 0, 0, 1, 0, 0 });
                            float wallDistance = 2.74f;
                            Vector3 onBallTowardsTarget = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, -20);
                            if (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.MiniGame && Manager<GameplayManager>.Get().GetStateData().miniGameType == GameplayManager.MiniGameType.Crossbar)
                            {
                                Vector3 phonyCenterOnBall = Manager<CrossbarChallengeManager>.Get().GetActiveCenterWorldPosition();
                                phonyCenterOnBall.x += UnityEngine.Random.Range(-0.1f, 0.1f);
                                onBallTowardsTarget = phonyCenterOnBall;
                                wallDistance = 2.00f;
                            }

                            Vector3 dirToTowardsPosition = onBallTowardsTarget - ball.position;
                            dirToTowardsPosition.y = 0;
                            wall.transform.position = ball.position + (dirToTowardsPosition.normalized) * (wallDistance);
                        }
                    }
                    // Row choice uses the seeded rng. Each block's Animation is reset before it is
                    // toggled, so a reused block does not carry an old animation state.
                    int randomIndex = rng.Next(0, wallConfig.Count);
                    for (int i = 0; i < wallTransform.childCount; i += 1)
                    {
                        Transform block = wallTransform.GetChild(i);
                        GameUtils.Reset(block.GetComponentInChildren<Animation>());
                        block.gameObject.SetActive(wallConfig[randomIndex][i] == 1);
                    }
                }
                else
                {
                    int randomIndex = rng.Next(0, WallConfig.Count);

                    for (int i = 0; i < wallTransform.childCount; i += 1)
                    {
                        Transform block = wallTransform.GetChild(i);
                        GameUtils.Reset(block.GetComponentInChildren<Animation>());
                        block.gameObject.SetActive(WallConfig[randomIndex][i] == 1);
                    }
                }
            }

            // Records the final placed position for the wall component, after every positioning
            // step above has run.
            wall.anchorPos = wallTransform.position;
            wallTransform.gameObject.SetActive(true);
        }

        /// <summary>
        /// Follows the same steps as ShowWall(WallData): it takes the lane and block row from
        /// walldata and marks the wall as shown.
        /// </summary>
        public void ShowServerWall(Wall.WallData walldata)
        {
            if (null == wallTransform)
            {
                return;
            }
            showWall = true;
            showWallFirstTime = false;


            lastWallPosition = (int)walldata.position;
            this.wall.Setup(walldata);
            ShowWall(Manager<GameplayManager>.Get().GetStateData().playerShots.ShotStartPosition.transform, walldata.position, walldata.configuration);
        }

        /// <summary>
        /// Counts one step per call. Trace with on=2, off=1: 0 and 1 show, then 2 hides and resets
        /// the counter to -1, which the += 1 below brings back to 0. The result is two shown turns
        /// and one hidden turn. With an inactive pattern the wall is always shown.
        /// </summary>
        public void ShowWallForBotMpMatch()
        {
            if (!pattern.active || wallTurn < pattern.on)
            {
                Wall.WallData testData = new Wall.WallData();
                var tierdata = GameManager.Instance.CurrentTierData;
                testData.displacement = tierdata.movingWallDisplacement;
                testData.speed = tierdata.movingWallSpeed;
                ShowWall(testData);
            }
            else
            {
                if (wallTurn >= (pattern.on + pattern.off) - 1)
                {
                    wallTurn = -1;
                }
                HideWall();
            }
            wallTurn += 1;
        }

        /// <summary>
        /// A training wall never moves, because speed and displacement are both zero.
        /// </summary>
        public void ShowWallForTraining()
        {
            Wall.WallData testData = new Wall.WallData();
            testData.displacement = 0;
            testData.speed = 0;
            ShowWall(testData);
        }
    }
}
