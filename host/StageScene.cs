// The stage scene ("Stage_02" and the other stages): the gameplay objects that GameplayManager finds by tag and reads.
using Soccer;
using Soccer.Ball;
using Soccer.Cameras;
using Soccer.Goalkeeper;
using Soccer.Lighting;
using Soccer.Player;
using Soccer.Stage;
using Soccer.Targets;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    public static class StageScene
    {
        public static readonly string[] Names = { UIPreloader.DEFAULT_SCENE };

        // The stage's physics layers, as BallPhysics tells what it hits by its masks.
        public const int GroundLayer = 8, WallLayer = 9, PoleLayer = 10, NoFeedbackLayer = 11, FakeBallLayer = 12;

        public static void Register()
        {
            foreach (string name in Names) HeadlessLoop.RegisterScene(name, () => Build(name));
        }

        // Built inactive, then switched on at once, so that every Awake finds the whole scene as Unity's load does.
        // The root carries the stage's name: StageGraphicManager finds the loaded stage so.
        public static GameObject Build(string name = "Stage_02")
        {
            var stage = new GameObject(name);
            stage.SetActive(false);

            Transform goalCenter = Child(stage, "GoalCenter").transform;
            goalCenter.position = new Vector3(0f, 0f, -20f);
            Transform fieldCenter = Child(stage, "FieldCenter").transform;
            Child(stage, "PenaltyPoint", "PenaltyPoint");
            var fireRing = Child(stage, "FireRing", "FireRing");
            Child(fireRing, "ShadowPlane");
            // The ring's hole, a trigger that a ball passing through meets (BallPhysics reads its parent's tag), and its flames.
            var ringHole = Child(fireRing, "Ring");
            ringHole.layer = NoFeedbackLayer;
            var hole = ringHole.AddComponent<SphereCollider>();
            hole.isTrigger = true;
            hole.radius = 0.5f;
            Child(ringHole, "Flames").AddComponent<ParticleSystem>();

            var sun = Child(stage, "Sun", "SunLight");
            sun.AddComponent<LightingManager>().light = sun.AddComponent<Light>();

            var camGO = Child(stage, "Main Camera", "MainCamera");
            camGO.AddComponent<Camera>();
            camGO.AddComponent<CameraShake>();
            camGO.AddComponent<Animation>();
            camGO.AddComponent<CameraManager>();

            foreach (PlayerShots.Distance distance in new[] { PlayerShots.Distance.Near, PlayerShots.Distance.Mid, PlayerShots.Distance.Far })
                foreach (GameplayManager.GameType type in new[] { GameplayManager.GameType.PenaltyKicks, GameplayManager.GameType.Targets, GameplayManager.GameType.MiniGame })
                    ShotPositions(stage, distance, type, goalCenter);

            // The opponent wakes before GameplayManager (which switches it off), the player's side and the balls after it.
            var other = Side(stage, "OtherPlayer", "OtherPlayer", goalCenter);
            other.AddComponent<PlayerAI>();
            other.AddComponent<GoalkeeperAI>();
            var managerGO = Child(stage, "GameplayManager");
            var wallGO = Child(managerGO, "Wall");
            var wallManager = managerGO.AddComponent<WallManager>();
            wallManager.wallTransform = wallGO.transform;
            wallManager.wall = wallGO.AddComponent<Wall>();
            WallPlayers(wallGO);
            wallManager.goalCenter = goalCenter;
            var targets = managerGO.AddComponent<TargetsManager>();
            TargetPrefabs(managerGO, targets, goalCenter);
            var sounds = managerGO.AddComponent<GameplaySounds>();
            sounds.supportersSound = new AudioClip { name = "supporters" };
            sounds.randomCrowdSounds = new AudioClip[0];
            var gameplay = managerGO.AddComponent<GameplayManager>();
            gameplay.fieldCenter = fieldCenter;
            gameplay.goalCenter = goalCenter;
            gameplay.disableObjectsInGame = new GameObject[0];
            gameplay.shooterModeMats = new[] { new Material((Shader)null), new Material((Shader)null) };
            gameplay.goalKeeperModeMats = new[] { new Material((Shader)null), new Material((Shader)null) };

            var player = Side(stage, "Player", "Player", goalCenter);
            Balls(stage, "Player", "Ball");
            Balls(stage, "OtherPlayer", "OtherBall");

            var managers = Child(stage, "StageManagers");
            managers.AddComponent<GraphicPerformanceManager>();
            Child(stage, "WeatherManager").AddComponent<WeatherManager>(); // on its own: a second one destroys its object
            managers.AddComponent<TurnManager>();
            var crossbar = Child(stage, "CrossbarChallenge").AddComponent<CrossbarChallengeManager>();
            crossbar.CrossbarChallengeSetContainer = crossbar.transform;
            crossbar.CrossbarChallengeSetPrefab = CrossbarSet(crossbar.gameObject, goalCenter);
            crossbar.prolongationScaleFactor = 1f;
            crossbar.CrossbarProlongationFadeDuration = 0.5f;
            Child(stage, "Crowd").AddComponent<CrowdManager>();

            var goalRoot = Child(stage, "GoalRoot");
            var goal = Child(goalRoot, "Goal");
            goal.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            var net = Child(goal, "GoalNet", "GoalNet");
            net.AddComponent<MeshFilter>().sharedMesh = NetMesh(goalCenter.position);
            net.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            var goalNet = net.AddComponent<GoalNetPhysics>();
            gameplay.goal = goalRoot.transform;
            gameplay.net = net;
            GoalFrame(goal, goalCenter.position);
            crossbar.crossbarColliders = new Collider[] { goal.transform.Find("Crossbar").GetComponent<Collider>() }; // the challenge's hits: the goal's crossbar
            foreach (BallPhysics ball in stage.GetComponentsInChildren<BallPhysics>(true))
            {
                ball.groundMask = 1 << GroundLayer;
                ball.wallMask = 1 << WallLayer;
                ball.poleMask = 1 << PoleLayer;
                ball.noFeedbackMask = 1 << NoFeedbackLayer;
                ball.collisionsMask = ball.groundMask | ball.wallMask | ball.poleMask | ball.noFeedbackMask;
                ball.material = new PhysicMaterial { bounciness = 0.6f, dynamicFriction = 0.4f }; // what a hit on the frame reads
            }
            goalNet.balls = stage.GetComponentsInChildren<BallPhysics>(true);

            var level = Child(stage, "LevelManager").AddComponent<LevelManager>();
            level.PlayerStriker = player.GetComponent<PlayerShots>().striker.gameObject;
            level.OpponentStriker = other.GetComponent<PlayerShots>().striker.gameObject;
            level.PlayerGoalkeeper = player.GetComponent<GoalkeeperBehaviour>().GKGraphics.gameObject;
            level.OpponentGoalkeeper = other.GetComponent<GoalkeeperBehaviour>().GKGraphics.gameObject;

            stage.SetActive(true);
            // The gameplay's manager and the player's side stand beside the stage's graphics, which StageGraphicManager switches off
            // between matches: a match's quit and start reach them then (their inputs off, the crowd's sounds faded).
            var gameplayRoot = new GameObject("Gameplay");
            foreach (string part in new[] { "GameplayManager", "Player" })
                stage.transform.Find(part).SetParent(gameplayRoot.transform, true);
            return stage;
        }

        // The posts and the crossbar round the goal mouth (7.32 m by 2.44 m), 12 cm thick.
        static void GoalFrame(GameObject goal, Vector3 center)
        {
            float w = GoalkeeperUtils.kGKCellWidth * (int)GKCellColumn.Count * 0.5f, h = GoalkeeperUtils.kGKCellHeight * (int)GKCellRow.Count;
            foreach (var (name, position, size) in new[] { ("LeftPost", new Vector3(-w - 0.06f, h * 0.5f, 0f), new Vector3(0.12f, h, 0.12f)),
                ("RightPost", new Vector3(w + 0.06f, h * 0.5f, 0f), new Vector3(0.12f, h, 0.12f)), ("Crossbar", new Vector3(0f, h + 0.06f, 0f), new Vector3(2f * w + 0.24f, 0.12f, 0.12f)) })
            {
                var bar = Child(goal, name);
                bar.layer = PoleLayer;
                bar.transform.position = center + position;
                bar.AddComponent<BoxCollider>().size = size;
            }
        }

        // The wall's five players side by side, in the order of the configuration's slots (WallManager switches child i by slot i):
        // each one's body on the wall layer that the ball meets, its graphics under it with the animation a hit plays.
        static void WallPlayers(GameObject wall)
        {
            for (int i = 0; i < 5; i++)
            {
                var player = Child(wall, "WallPlayer" + i);
                player.layer = WallLayer;
                player.transform.localPosition = new Vector3((i - 2) * 0.55f, 0f, 0f);
                var body = player.AddComponent<CapsuleCollider>();
                body.radius = 0.25f;
                body.height = 1.85f;
                body.center = new Vector3(0f, 0.925f, 0f);
                var graphics = Child(player, "Graphics");
                graphics.AddComponent<MeshRenderer>();
                graphics.AddComponent<Animation>().AddClip(new AnimationClip { name = "Take 001", length = 1f }, "Take 001");
                player.AddComponent<BarrierAnimation>();
            }
        }

        static GameObject Child(GameObject parent, string name, string tag = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            if (tag != null) go.tag = tag;
            return go;
        }

        // One side of the match: striker and goalkeeper, with the inputs that drive them on the player's side.
        static GameObject Side(GameObject stage, string name, string tag, Transform goalCenter)
        {
            var side = Child(stage, name, tag);
            var striker = Child(stage, name + "Striker");
            striker.AddComponent<Animator>();
            striker.AddComponent<LookAtShotPos>();
            Child(striker, "EsclamationMark").AddComponent<ParticleSystem>();
            Child(striker, "RedBlueIndicator").AddComponent<ParticleSystem>();
            Child(striker, "HeadJoint").transform.localPosition = new Vector3(0f, 1.7f, 0f); // the rig's head, over which the red/blue indicator shows
            var shots = side.AddComponent<PlayerShots>();
            shots.striker = striker.transform;
            shots.playerId = tag == "Player" ? 0 : 1;

            var gkGraphics = Child(stage, name + "Goalkeeper");
            gkGraphics.AddComponent<Animator>();
            gkGraphics.AddComponent<LookAtTarget>();
            gkGraphics.transform.position = goalCenter.position;
            gkGraphics.transform.rotation = goalCenter.rotation;
            Child(gkGraphics, "Back1Joint").transform.localPosition = new Vector3(0f, 1f, 0f); // the rig's back, where the goalkeeping tutorial's hand starts
            foreach (string hand in new[] { "LeftHand", "RightHand" }) // the hands' colliders, and the ball they are tested against
            {
                var handGO = Child(gkGraphics, hand);
                handGO.SetActive(false);
                handGO.AddComponent<CapsuleCollider>().radius = 0.1f;
            }
            var gk = side.AddComponent<GoalkeeperBehaviour>();
            gk.fakeBall = Child(stage, name + "FakeBall").AddComponent<SphereCollider>();
            gk.fakeBall.gameObject.layer = FakeBallLayer;
            gk.fakeBall.gameObject.SetActive(false);
            gk.GKGraphics = gkGraphics.transform;
            gk.GKPlaneCenter = Child(stage, name + "GKPlaneCenter").transform; // its own: PrepareNewShot moves and turns it each shot, the goal's center stays
            gk.GKPlaneCenter.position = goalCenter.position;
            Saves(gk);

            if (tag == "Player")
            {
                var trailCam = Child(stage, "TouchCamera");
                trailCam.AddComponent<Camera>();
                var inputs = side.AddComponent<PlayerInputs>();
                inputs.touchTrail = Child(trailCam, "TouchTrail").AddComponent<TrailRenderer>();
                inputs.touchLine = Child(trailCam, "TouchLine").AddComponent<LineRenderer>();
                side.AddComponent<GoalkeeperInputs>().touchTrail = Child(trailCam, "GKTouchTrail").AddComponent<TrailRenderer>();
            }

            return side;
        }

        // The goalkeeper's saves: one per row of the goal grid, its main hitbox over every cell of that row, reached at frame 20,
        // and the scan of each (where the hands are at that frame: the middle of the row).
        static void Saves(GoalkeeperBehaviour gk)
        {
            int rows = (int)GKCellRow.Count;
            gk.animations = new GoalkeeperAnimation[rows];
            gk.newAnimations = new KeeperAnim[rows];
            for (int row = 0; row < rows; row++)
            {
                var cells = new HitboxCell[(int)GKCellColumn.Count];
                for (int column = 0; column < cells.Length; column++) cells[column] = new HitboxCell { x = (GKCellColumn)column, y = (GKCellRow)row };
                string clip = "Save_" + (GKCellRow)row;
                gk.animations[row] = new GoalkeeperAnimation { clipName = clip, hitboxes = new[] { new Hitbox { frame = 20, isMain = true, cells = cells } } };
                var scan = ScriptableObject.CreateInstance<KeeperAnim>();
                scan.clipName = clip;
                var hands = new HitBox { scale = 0.3f, offset = new Vector3(0f, (row + 0.5f) * GoalkeeperUtils.kGKCellHeight, 0f) };
                scan.frames = new List<Frame> { new Frame { index = 20, isMain = true, hitBoxes = new List<HitBox> { hands } } };
                gk.newAnimations[row] = scan;
            }
        }

        static void Balls(GameObject stage, string name, string ballTag)
        {
            for (int i = 0; i < 2; i++)
            {
                var ball = Child(stage, name + "Ball" + i, ballTag);
                ball.AddComponent<TrailRenderer>().sharedMaterial = new Material((Shader)null);
                var bonus = ball.AddComponent<BallBonus>();
                bonus.goldEffect = Child(ball, "GoldEffect");
                bonus.thunderEffect = Child(ball, "ThunderEffect");
                ball.AddComponent<MeshRenderer>();
                ball.AddComponent<BallGraphics>().ballMats = new[] { new Material((Shader)null), new Material((Shader)null), new Material((Shader)null) };
                var sounds = ball.AddComponent<BallSounds>();
                foreach (var field in typeof(BallSounds).GetFields())
                    if (field.FieldType == typeof(AudioClip)) field.SetValue(sounds, new AudioClip { name = field.Name });
                    else if (field.FieldType == typeof(AudioClip[])) field.SetValue(sounds, new[] { new AudioClip { name = field.Name + "1" }, new AudioClip { name = field.Name + "2" } });
                var effects = ball.AddComponent<BallEffects>();
                effects.collideEffect = Child(ball, "CollideEffect").AddComponent<ParticleSystem>();
                effects.collideEffectThunder = Child(ball, "CollideEffectThunder").AddComponent<ParticleSystem>();
                effects.collideEffectGold = Child(ball, "CollideEffectGold").AddComponent<ParticleSystem>();
                effects.landingEffect = Child(ball, "LandingEffect").AddComponent<ParticleSystem>();
                effects.netEffect = Child(ball, "NetEffect").AddComponent<ParticleSystem>();
                effects.ballCollisionEffect = Child(ball, "BallCollisionEffect").AddComponent<ParticleSystem>();
                ball.AddComponent<BallPhysics>();
            }
        }

        // One target and one broken target to clone for each target type, kept switched off as prefabs are.
        static void TargetPrefabs(GameObject managerGO, TargetsManager targets, Transform goalCenter)
        {
            var prefabs = Child(managerGO, "TargetPrefabs");
            prefabs.SetActive(false);
            var typeField = typeof(TargetBase).GetField("type", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            int count = System.Enum.GetValues(typeof(TargetType)).Length;
            targets.allTargets = new TargetBase[count];
            targets.allBrokenTargets = new BrokenTarget[count];
            for (int i = 0; i < count; i++)
            {
                var type = (TargetType)i;
                bool angle = type == TargetType.TopLeftAngle || type == TargetType.TopRightAngle;
                bool animated = type == TargetType.AnimatedBullseye;
                var go = Child(prefabs, type.ToString(), angle ? "AngleTarget" : animated ? "AnimatedTarget" : "Target");
                go.AddComponent<MeshRenderer>();
                if (animated) go.AddComponent<Animation>();
                if (angle) // at its top corner (PlayerAI aims the top left one at the goal's +x side), a trigger 0.6 m into the goal where TargetsManager puts its centre
                {
                    float side = type == TargetType.TopLeftAngle ? 1f : -1f, w = GoalkeeperUtils.kGKCellWidth * (int)GKCellColumn.Count * 0.5f;
                    go.layer = NoFeedbackLayer;
                    go.transform.position = goalCenter.TransformPoint(new Vector3(side * w, GoalkeeperUtils.kGKCellHeight * (int)GKCellRow.Count, 0f));
                    var corner = go.AddComponent<BoxCollider>();
                    corner.isTrigger = true;
                    corner.center = new Vector3(-side * 0.3f, -0.3f, 0f);
                    corner.size = new Vector3(0.6f, 0.6f, 0.2f);
                }
                TargetBase target = angle ? go.AddComponent<GoalAngle>() : animated ? (TargetBase)go.AddComponent<AnimatedBullseye>() : go.AddComponent<Bullseye>();
                typeField.SetValue(target, type);
                if (target is MovableTargetBase movable) movable.MovementRail = Child(go, "MovementRail").transform; // the rail a moving target runs on
                targets.allTargets[i] = target;

                var broken = Child(prefabs, "Broken" + type).AddComponent<BrokenTarget>();
                broken.container = Child(broken.gameObject, "Pieces").transform;
                broken.materials = new[] { new Material((Shader)null), new Material((Shader)null) };
                broken.data = new BrokenTargetData { localPositions = new Vector3[0], localRotations = new Quaternion[0], renderers = new Renderer[0] };
                targets.allBrokenTargets[i] = broken;
            }
        }

        // The crossbar challenge set: the crossbar from its left end to its right end ("CrossbarChallengeLimit"), the delimiters of its active part.
        static GameObject CrossbarSet(GameObject parent, Transform goalCenter)
        {
            float w = GoalkeeperUtils.kGKCellWidth * (int)GKCellColumn.Count * 0.5f, h = GoalkeeperUtils.kGKCellHeight * (int)GKCellRow.Count;
            var set = Child(parent, "CrossbarChallengeSet");
            set.SetActive(false);
            set.transform.position = goalCenter.position + new Vector3(-w, h, 0f);
            set.AddComponent<BoxCollider>();
            Child(set, "CrossbarChallengeLimit").transform.position = goalCenter.position + new Vector3(w, h, 0f);
            Child(Child(set, "CrossbarLeftDelimiter"), "LeftProlongation");
            Child(set, "CrossbarRightDelimiter");
            return set;
        }

        // The net behind the goal mouth (the goalkeeper's grid: 7.32 m by 2.44 m), 2 m deep: back, roof and sides, two triangles each.
        static Mesh NetMesh(Vector3 goal)
        {
            float w = GoalkeeperUtils.kGKCellWidth * (int)GKCellColumn.Count * 0.5f, h = GoalkeeperUtils.kGKCellHeight * (int)GKCellRow.Count, d = -2f;
            var mesh = new Mesh();
            mesh.vertices = new[]
            {
                goal + new Vector3(-w, 0f, d), goal + new Vector3(w, 0f, d), goal + new Vector3(w, h, d), goal + new Vector3(-w, h, d),
                goal + new Vector3(-w, h, 0f), goal + new Vector3(w, h, 0f), goal + new Vector3(-w, 0f, 0f), goal + new Vector3(w, 0f, 0f)
            };
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3, 3, 2, 5, 3, 5, 4, 6, 0, 3, 6, 3, 4, 1, 7, 5, 1, 5, 2 };
            return mesh;
        }

        // A ring of shot start spots at one distance from the goal, for one game type: left, middle, right (the shots read
        // index 0 as the middle spot, 1 and 2 as the sides).
        static void ShotPositions(GameObject stage, PlayerShots.Distance distance, GameplayManager.GameType type, Transform goalCenter)
        {
            var groupGO = Child(stage, "ShotStartPositions" + distance + type, "ShotStartPositions" + distance);
            var group = groupGO.AddComponent<ShootPositionsGroup>();
            group.distance = distance;
            group.gameType = type;
            // Free kicks from 18, 20 and 22 m: from 20 m, where a match starts, the keeper's camera (CameraManager's goalkeeper
            // config: 20 m from the kicker toward the goal) stands behind the keeper, 1.2 m before the goal line, as his swipes read it.
            float range = type == GameplayManager.GameType.PenaltyKicks ? 18f + 2f * (int)distance : 18f + 6f * (int)distance;
            ShootPosition prev = null;
            for (int i = 0; i < 3; i++)
            {
                var spotGO = Child(groupGO, "Position" + i);
                spotGO.transform.position = goalCenter.position + new Vector3((i - 1) * 6f, 0f, range);
                spotGO.transform.LookAt(goalCenter.position);
                var spot = spotGO.AddComponent<ShootPosition>();
                spot.index = i == 1 ? 0 : i == 0 ? 1 : 2;
                if (prev == null) group.head = spot; else { prev.next = spot; spot.prev = prev; }
                prev = spot;
            }
            group.tail = prev;
            prev.next = group.head;
            group.head.prev = prev;
        }
    }
}
