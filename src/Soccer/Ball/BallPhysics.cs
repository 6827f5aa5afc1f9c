/*
 * Simulates a kicked soccer ball with its own fixed-step integrator and reports what the shot hit.
 * PrepareShot and Shot work out the launch velocity, spin, gravity and lateral acceleration from
 * the shot data. Update then feeds scaled frame time into move, which advances in 1/60 s ticks,
 * sweeps a sphere against colliders, the goal net and targets, bounces the ball, checks goal-line
 * crossings and records every tick in a 64-entry ring buffer. updateGraphics places the visible
 * ball by interpolating that buffer at the current time, and move puts the transform back
 * afterwards so that only the interpolated pose shows. Once the flight time plus a short grace
 * period has passed, Update settles stats, server messages, analytics and achievements, then turns
 * physics off. OnStartGame must run before any shot, because shot setup and ticking read the game
 * state it stores.
 */
using System;
using System.Collections;
using UnityEngine;
using Soccer.Player;
using Soccer.Targets;

using Random = UnityEngine.Random;
using System.Collections.Generic;


namespace Soccer.Ball
{
    [AddComponentMenu("Soccer/Ball/BallPhysics")]
    public class BallPhysics : MonoBehaviour
    {
        /// <summary>
        /// The 0.126f literal used throughout for contact offsets, ground clamping and spin arms
        /// has the same value as this constant.
        /// </summary>
        public const float BALL_RADIUS = 0.126f;

        #region properties

        /// <summary>
        /// Scales the frame time that Update adds to the accumulator, and scales the values
        /// returned by GetVelocity, GetGravity and GetConstantAcceleration. Shot holds it at 1
        /// while it replays any positive time offset, then sets it to the requested multiplier.
        /// </summary>
        public float timeMultiplier { get; private set; }

        /// <summary>
        /// Set when the ball passes through a trigger whose parent is tagged FireRing; Shot clears
        /// it.
        /// </summary>
        public bool hasFireRing { get; private set; }

        public float lastTimeOffset { get; private set; }

        /// <summary>
        /// goalCheck and OutCheck count a crossing only when the signed distance goes from zero or
        /// positive to negative between two ticks.
        /// </summary>
        public Plane goalPlane { get; set; }

        public Plane wallPlane { get; set; }

        /// <summary>
        /// Tested against the point where a tick crosses goalPlane. Rect.Contains with a Vector3
        /// looks only at x and y, so the plane is expected to face along z.
        /// </summary>
        public Rect goalArea { get; set; }

        /// <summary>
        /// Set by goalCheck. Once it is true, move stops running both goal-line checks for the rest
        /// of the shot.
        /// </summary>
        public bool isGoal { get; private set; }

        public bool isOut { get; private set; }

        public bool hasHitTarget { get; private set; }

        public bool hasHitCrossbar { get; private set; }

        public bool gkCollided { get; private set; }

        public bool wallCollided { get; private set; }

        public bool wasWallCollided { get; private set; }

        /// <summary>
        /// Copied from the shot data. A value of 1 makes move force a wall bounce once the ball is
        /// past wallPlane. A value of -1 makes onHit ignore wall colliders until the keeper is
        /// touched or the flight time is over.
        /// </summary>
        public int willHitWall { get; private set; }

        public bool physicsEnabled { get; private set; }

        public bool shotByPlayer { get; private set; }

        public bool replayMode { get; private set; }

        /// <summary>
        /// True from Shot until the end of the first tick that touches the net. Trigger scoring and
        /// target sweeps only run while it is true.
        /// </summary>
        public bool firstNetHit { get; private set; }

        /// <summary>
        /// Side of the net triangle the ball came from on its first net contact. Afterwards it
        /// decides whether move pushes the ball back out of the net.
        /// </summary>
        public bool wasFirstNetHitPosSide { get; private set; }

        /// <summary>
        /// Value of TimeManager.time when the shot begins. Shot shifts it by the time offset and
        /// Rollback shifts it forward.
        /// </summary>
        public float startShotTime { get; private set; }

        public float startShotMatchTime { get; private set; }

        public float endShotTime { get; private set; }

        public float shotTime
        {
            // Seconds since the shot began. It is negative while a shot is scheduled in the
            // future.
            get { return TimeManager.time - startShotTime; }
        }

        public float shotDuration
        {
            get { return endShotTime - startShotTime; }
        }

        /// <summary>
        /// Flight progress: 0 at startShotTime and 1 at endShotTime, clamped at 0 but not above 1.
        /// Example: start 10, end 12, time 11.5 gives 0.75. onHit and move compare it against 1 and
        /// 1.05.
        /// </summary>
        public float normalizedShotTime
        {
            get { return Mathf.Max(0, (TimeManager.time - startShotTime) / (endShotTime - startShotTime)); }
        }

        public bool shouldUpdateCamera
        {
            get
            {                

                // Same ratio as normalizedShotTime. The camera follows only between 1% and 100% of
                // the flight, and not after a goalkeeper impact.
                float sT = Mathf.Max(0, (TimeManager.time - startShotTime) / (endShotTime - startShotTime));

                return sT >= 0.01f && sT <= 1.0f && !disableCamera;
            }
        }

        /// <summary>
        /// Set in Awake from the "Ball" tag. The other ball takes different paths for scoring,
        /// interpolation offsets, scaling and trail colour.
        /// </summary>
        public bool isPlayerBall { get; private set; }
        #endregion

        /// <summary>
        /// Snapshot of the latest contact, sent as the payload of every OnHit message. A single
        /// instance is reused, so later hits overwrite the object that earlier receivers were
        /// given. lastShotData is written only by PrepareShot and survives every contact.
        /// </summary>
        public class Hit
        {
            public ColliderType colliderType;

            public TargetPart targetPart;

            public TargetType targetType;

            public Collider collider;

            public Vector3 point;

            public Vector3 normal;

            public Vector3 relativeVelocity;

            public bool thunderBonus;

            public bool goldBonus;

            public PlayerShots.ShotData lastShotData;
        }

        #region attributes

        /// <summary>
        /// Size of the state ring buffer. Rollback and interpolation can reach back at most this
        /// many ticks.
        /// </summary>
        private const int kStatesCount = 64;

        /// <summary>
        /// Scaled time not yet simulated. move keeps ticking while it is positive and subtracts
        /// each tick, so it can end negative. Example: 0.02 leaves 0.0033 after one 0.0166666 tick,
        /// then -0.0133 after a second; the next frame starts from that deficit.
        /// </summary>
        float accumulator;

        /// <summary>
        /// Remaining flight time, counted down per tick. When it crosses below zero, fake gravity
        /// starts blending to normal and the opponent ball's interpolation offset is gone. Rollback
        /// adds time back to it.
        /// </summary>
        float goalETA;

        private TrailRenderer trail;

        /// <summary>
        /// Layers swept by the sphere cast and the overlap fallback in move. Triggers are included.
        /// </summary>
        public LayerMask collisionsMask;

        /// <summary>
        /// onHit classifies a collider by the first mask that contains its layer, in this order:
        /// ground, no-feedback, wall, pole. Any other layer becomes Other.
        /// </summary>
        public LayerMask groundMask;

        public LayerMask wallMask;

        public LayerMask poleMask;

        public LayerMask noFeedbackMask;

        /// <summary>
        /// Slot of the newest saved state. GetPosition, move and Rollback all read from it.
        /// </summary>
        private int stateIndex;

        /// <summary>
        /// Velocity in simulation time. The public getters multiply it by timeMultiplier to give
        /// real-time rates.
        /// </summary>
        private Vector3 velocity;
        private Vector3 angularVelocity;
        /// <summary>
        /// Starts as the shot-specific gravity from PrepareShot. Every collision resolver resets it
        /// to Physics.gravity, and the state machine in move blends it back after the flight.
        /// </summary>
        private Vector3 gravity;
        /// <summary>
        /// Extra acceleration added to gravity each tick: the shot's lateral force, or wind in the
        /// wind mini-game. Every collision resolver sets it to zero.
        /// </summary>
        private Vector3 constAccel;
        /// <summary>
        /// Flight time of the current shot. It scales the wind strength and the fade of the
        /// interpolation offset.
        /// </summary>
        private float flyingTime;

        /// <summary>
        /// The ball's own friction and bounciness. onHit combines them with the other collider's
        /// material using that collider's combine modes.
        /// </summary>
        public PhysicMaterial material;

        /// <summary>
        /// Fixed four-slot buffer for OverlapSphereNonAlloc, so the wall fallback sees at most four
        /// overlapping colliders.
        /// </summary>
        private Collider[] nearHits = new Collider[4];

        /// <summary>
        /// When false, move skips net contact and collider responses. Goal, out and target sweeps
        /// still run.
        /// </summary>
        private bool canCollide = true;

        [NonSerialized]
        public GoalNetPhysics goalNet;

        [NonSerialized]
        public PlayerShots shots;

        /// <summary>
        /// Receives shot, goal, miss and target counts from the whole shot lifecycle.
        /// </summary>
        public PlayerStats playerStats;

        /// <summary>
        /// Offset added to the opponent ball's rendered position. updateGraphics fades it to zero
        /// by halfway through the flight.
        /// </summary>
        private Vector3 ballInterpolationOffset = Vector3.zero;

        private TargetsManager targetsManager;

        /// <summary>
        /// Per-axis flags from the last goalkeeper impact. When an extra force is applied,
        /// resolveCollision zeroes every velocity axis whose flag is false before adding the force.
        /// Only OnGKImpact assigns it.
        /// </summary>
        private Goalkeeper.UseBounceForce bounceFormGk;

        private struct BallState
        {
            public Vector3 position;
            public Vector3 velocity;
            public Quaternion rotation;
            public Vector3 angularVelocity;
            public float time;
        }

        /// <summary>
        /// Ground, Wall, Pole, NoFeedback and Other come from layer masks in onHit. Net, Target and
        /// Goalkeeper are set by move, onTrigger and OnGKImpact.
        /// </summary>
        public enum ColliderType
        {
            Ground,
            Net,
            Target,
            Other,
            Goalkeeper,
            Wall,
            Pole,
            NoFeedback,
        }

        /// <summary>
        /// Fake is the tuned shot gravity used in flight, LerpToNormal blends toward
        /// Physics.gravity, and Normal leaves gravity alone. Any collision resolver jumps straight
        /// to Normal.
        /// </summary>
        private enum GravityState
        {
            Fake,
            LerpToNormal,
            Normal,
        }

        private enum PhysicsState
        {
            Normal,
            Rolling,
        }

        public Hit lastHit = new Hit();
        /// <summary>
        /// Filled through ref by TargetsManager calls. Shot sets id to -1, so -1 later means no
        /// target was hit this shot.
        /// </summary>
        private TargetHit lastTargetHitData = new TargetHit();
        /// <summary>
        /// Kept across ticks so that the penetration correction in move knows which net triangle
        /// the ball last touched.
        /// </summary>
        private GoalNetPhysics.Hit lastNetHit;

        /// <summary>
        /// Ring buffer of simulated states stamped with state time. updateGraphics interpolates
        /// between neighbouring entries.
        /// </summary>
        BallState[] states = new BallState[kStatesCount];

        /// <summary>
        /// Game mode, mini-game data, wall manager and bonus state, stored by OnStartGame.
        /// </summary>
        private GameplayManager.StateData stateData;

        /// <summary>
        /// Reciprocal of the shot's time multiplier. move uses it to convert each tick into
        /// recorded state time.
        /// </summary>
        float invTimeMultiplier;

        /// <summary>
        /// Stops Update from sending a no-hit outcome after a target hit has already sent one.
        /// </summary>
        bool shotOutcomeSent = false;

        /// <summary>
        /// Makes move record "no target" for the opponent only once per shot.
        /// </summary>
        bool hasPassGoal = false;

        /// <summary>
        /// Number of ticks during which move discards its own integration and restores the newest
        /// saved state. OnGKImpact sets it to 1 for the player ball.
        /// </summary>
        int justGkColided = 0;

        /// <summary>
        /// Read from configuration in OnStartGame. When set, goalCheck receives the position after
        /// the nearest solid hit has moved the ball, instead of the unresolved one.
        /// </summary>
        private bool useGoalCheckFix;

        /// <summary>
        /// While true, only ground contacts get a collision response until the keeper is touched,
        /// and goal and out checks are skipped.
        /// </summary>
        public bool willBeBlocked = false;

        #endregion

        #region Trail

        public Color trailColor;
        public Color trailColor2;
        private Material trailMaterial;

        private Color trailCurrentColor;

        /// <summary>
        /// topPost and pole record which kind of post was hit, for the achievement event only.
        /// </summary>
        private bool topPost = false;

        private bool pole = false;
        #endregion


        /// <summary>
        /// LerpToPosition has an effect only while this is true. Shot resets it to false.
        /// </summary>
        public bool canUseLerp;

        /// <summary>
        /// lerpToPos and its time window drive the position override at the end of each tick in
        /// move. Times are in state time.
        /// </summary>
        private bool lerpToPos;
        private float lerpStartTime;
        private float lerpEndTime;
        private Vector3 startLerpPos;
        private Vector3 lerpToTarget;

        private BallBonus bonuses;

        private GravityState gravityState;
        /// <summary>
        /// Set by a goalkeeper impact and cleared by Shot. It turns shouldUpdateCamera off.
        /// </summary>
        private bool disableCamera = false;

        /// <summary>
        /// windDir and windAcceleration are used only in the add-targets mini-game when wind is
        /// enabled.
        /// </summary>
        public Vector3 windDir;
        public float windAcceleration;

        /// <summary>
        /// Caches components and keeps physics off until a shot. The trail starts with zero time so
        /// that nothing is drawn while the ball waits.
        /// </summary>
        private void Awake()
        {
            trail = GetComponent<TrailRenderer>();
            trail.time = 0.0f;

            trailCurrentColor = trailColor;
            

            // Shot and Update tint this material's _TintColor rather than the trail component.
            trailMaterial = trail.materials[0];


            targetsManager = Manager<TargetsManager>.Get();

            // Decided once here. Every later player/opponent branch reads this flag.
            isPlayerBall = gameObject.CompareTag("Ball");

            physicsEnabled = false;

            bonuses = GetComponent<BallBonus>();
        }

        private void OnEnable()
        {
                        
            // Re-enabling the ball cancels any shot in progress. UndoShot needs the
            // GameplayManager to be reachable at this point.
            UndoShot();
        }

        /// <summary>
        /// Countdown lowered every Update. While it is positive, Update keeps simulating even with
        /// physics off, so after a shot the ball goes on moving for the 2 seconds Update sets.
        /// SetPosition zeroes it.
        /// </summary>
        public float disableTime { get; private set; }

        private GameObject debudSphere;

        #region Collision

        /// <param name="exitAngle">in degrees</param>
        Vector3 calculateBestThrowSpeed(Vector3 origin, Vector3 target, float timeToTarget, float exitAngle, out Vector3 gravity)
        {
            Vector3 dir = target - origin;
            dir.y = 0;
            dir /= timeToTarget;

            float h = Mathf.Sin(exitAngle * Mathf.Deg2Rad) * dir.magnitude;
            float hh = target.y - origin.y;

            float t = 2 * hh / timeToTarget;
            float tt = (exitAngle >= 0) ? (Mathf.Min(t + h, t - h)) : (Mathf.Max(t + h, t - h));

            dir.y = tt;
            gravity = Vector3.up * ((h * h - tt * tt) / (2 * hh));

            return dir;
        }

        /// <summary>
        /// Bounces the ball off a surface and returns the part of the tick used before contact,
        /// clamped to [0, timestep]. A velocity that is not moving into the normal by more than
        /// 0.01 is left alone and the full tick is returned. Tangential speed is scaled by
        /// (1-friction)^timestep, and normal speed is reversed and scaled by restitution. Example:
        /// friction 0.5 over 1/60 s keeps about 98.9% of tangential speed; restitution 0.5 turns
        /// (0,-4,0) into (0,2,0).
        /// </summary>
        private float resolveCollision(Vector3 prevPos, Vector3 point, Vector3 normal, float friction, float restitution, float timestep, Vector3 extraForce, bool resetPos = true)
        {
            float vDotNormal = Vector3.Dot(velocity, normal);
            
            if (vDotNormal >= -0.01f) return timestep;

            Vector3 normalVelocity = vDotNormal * normal;
            Vector3 tangentVelocity = velocity - normalVelocity;

            Vector3 currPos = transform.position;
            float it = 0;

            if (resetPos)
            {
                // reset and adjust position.
                Vector3 correction = normal * 0.126063f;
                currPos = point + correction;
                transform.position = currPos;

                // compute hit time in s.
                it = Vector3.Dot(currPos - prevPos, velocity) / Vector3.Dot(velocity, velocity);
            }

            // compute new state
            Vector3 tangentVelocityFinal = Mathf.Pow(1 - friction, timestep) * tangentVelocity;
            velocity = tangentVelocityFinal - restitution * normalVelocity;

            // The extra force comes only from goalkeeper impacts. The per-axis flags first remove
            // the velocity components the keeper should cancel.
            if(extraForce != Vector3.zero)
            {
                if(bounceFormGk != null)
                {
                    velocity.x = (bounceFormGk.x == true) ? velocity.x : 0f;
                    velocity.y = (bounceFormGk.y == true) ? velocity.y : 0f;
                    velocity.z = (bounceFormGk.z == true) ? velocity.z : 0f;
                }


                velocity += extraForce;
            }

            // Non-direct shots that hit the keeper may be steered back toward the goal.
            if (lastHit.colliderType == ColliderType.Goalkeeper && lastHit.lastShotData.directShot == false)
            {
                resolveGoalkeeperBounceDirection(currPos, extraForce, ref velocity);
            }
            

            // Direct shots saved by the keeper cannot go downward or rise faster than 4 after the
            // bounce.
            if (lastHit.lastShotData.directShot && gkCollided)
                velocity.y = Mathf.Clamp(velocity.y, 0, 4);

            // The pole's x position decides whether the hit counts as topPost or pole for the
            // achievement event. The redirection below is skipped for a pole at x = 0.
            if (lastHit.colliderType == ColliderType.Pole)
            {
                Vector3 polePosition = lastHit.collider.transform.position;                

                if (Mathf.Abs(polePosition.x) < 3.294f)
                    topPost = true;                
                else
                    pole = true;


                if (lastHit.collider.transform.position.x != 0)                
                    resolvePoleBounceDirection(currPos, ref velocity);
                
            }

            // compute angular velocity
            angularVelocity = Vector3.Cross(tangentVelocityFinal, -normal * 0.126f) * 0.25f * 62.988155f;

            // After any bounce the shot-specific gravity and lateral force no longer apply.
            gravity = Physics.gravity;
            gravityState = GravityState.Normal;
            constAccel = Vector3.zero;

            // invalidate state history
            for (int i = 0; i < states.Length; ++i)
            {
                states[stateIndex].angularVelocity = angularVelocity;
                states[stateIndex].position = currPos;
                states[stateIndex].velocity = velocity;
                states[stateIndex].rotation = transform.rotation;
            }

            return Mathf.Clamp(it, 0.0f, timestep);
        }

        /// <summary>
        /// When the ball is heading toward the goal (negative z) and the ballistic path to the goal
        /// depth lands inside the fixed x and y bounds, the bounce is adjusted. If the keeper
        /// pushed it up and back while it is rising, the vertical speed is raised so the ball is at
        /// height 2.692 when it reaches the goal depth. Otherwise it is turned about the vertical
        /// axis toward the corner on the side of the shot's target.
        /// </summary>
        private void resolveGoalkeeperBounceDirection(Vector3 currPos, Vector3 extraForce, ref Vector3 velocity)
        {
            float zGoalPos = Manager<GameplayManager>.Get().GetStateData().goalCenter.position.z;

            if (velocity.z < 0f)
            {
                // Time to reach the goal's z depth at the current z speed. It is positive because
                // velocity.z and the remaining gap are both negative.
                float t = (zGoalPos - currPos.z) / velocity.z;
                Vector3 finalPosition = currPos + (velocity * t + Physics.gravity / 2f * (t * t));
                if (Mathf.Abs(finalPosition.x) < 7.82f && finalPosition.y < 2.94f)
                {
                    if(velocity.y > 0f && extraForce.y > 0f && extraForce.z < 0f)
                    {
                        float minimumHeightToMove = 2.6920002f;
                        if (finalPosition.y < minimumHeightToMove)
                            velocity.y = (minimumHeightToMove - currPos.y) / t - Physics.gravity.y / 2f * t;
                    }
                    else if(lastHit.lastShotData.finalTarget.x > 0f)
                    {
                        //pegar o angulo da bola para o canto direito aonde ela irá entrar
                        //pegar o angulo  de onde ela vai entrar se não mexer em nada
                        //comparar os dois angulos, caso o angulo para o canto seja menor do que o sem mexer, [e eu preciso aumenta-] o para colocar ela no canto certo
                        
                        float angleToRightTopCorner = Vector3.Angle(Vector3.right, new Vector3(3.849f, currPos.y, zGoalPos + 0.189f) - currPos);
                        float angleDefaultGoArround = Vector3.Angle(Vector3.right, velocity);

                        if(angleToRightTopCorner < angleDefaultGoArround)
                        {
                            // Turns the velocity only when the corner direction is at a smaller
                            // angle from +x than the current heading.
                            velocity = Quaternion.AngleAxis(angleToRightTopCorner - angleDefaultGoArround, Vector3.up) * velocity;
                        }
                    }
                    else if(lastHit.lastShotData.finalTarget.x <= 0f)
                    {
                        float angleToRightTopCorner = Vector3.Angle(Vector3.right, new Vector3(-3.849f, currPos.y, zGoalPos + 0.189f) - currPos);
                        float angleDefaultGoArround = Vector3.Angle(Vector3.right, velocity);

                        // Mirror case for the left corner: the velocity turns only when the
                        // current heading is at a smaller angle from +x than the corner.
                        if (angleDefaultGoArround < angleToRightTopCorner)
                        {
                            velocity = Quaternion.AngleAxis(angleToRightTopCorner - angleDefaultGoArround, Vector3.up) * velocity;
                        }
                    }
                }
            }

            

        }

        /// <summary>
        /// After a post hit, a ball heading nearly sideways (70 to 110 degrees from +z) is turned
        /// about the vertical axis toward a point on the far post line, ten ball radii in front of
        /// or behind the goal depth. The turn is used only when it moves the heading toward that
        /// point, and its sign flips with the side of the ball's x.
        /// </summary>
        private void resolvePoleBounceDirection(Vector3 currPos, ref Vector3 velocity)
        {
            float zGoalPos = Manager<GameplayManager>.Get().GetStateData().goalCenter.position.z;
            Vector3 poleCenter = new Vector3(3.66f * (currPos.x > 0 ? -1 : 1), currPos.y, zGoalPos);

            float velocityAngle = Vector3.Angle(Vector3.forward, velocity);

            bool isGoingToLeftBallCorrection = velocityAngle < 110f && velocityAngle >= 90f;
            bool isGoingToRightBallCorrection = velocityAngle > 70f && velocityAngle <= 90f;

            if(isGoingToLeftBallCorrection || isGoingToRightBallCorrection)
            {
                float poleAngleWithBallAdjastment = Vector3.Angle(Vector3.forward, poleCenter + (Vector3.forward * 0.126f * (isGoingToRightBallCorrection ? 10f : -10f)) - currPos);

                if ((poleAngleWithBallAdjastment > velocityAngle && isGoingToLeftBallCorrection) || (velocityAngle > poleAngleWithBallAdjastment && isGoingToRightBallCorrection) )
                    velocity = Quaternion.AngleAxis((poleAngleWithBallAdjastment - velocityAngle) * (currPos.x > 0 ? -1 : 1), Vector3.up) * velocity;
            }
            

        }

        /// <summary>
        /// Wall bounce with the same contact maths as resolveCollision, always snapping to the
        /// contact point. Before the keeper is touched, a ball moving toward negative z is sent
        /// back toward positive z, and the result is halved. Example: (1,2,-6) after the bounce
        /// becomes (1,2,6), then (0.5,1,3).
        /// </summary>
        private float resolveCollisionWithWall(Vector3 prevPos, Vector3 point, Vector3 normal, float friction, float restitution, float timestep)
        {
            float vDotNormal = Vector3.Dot(velocity, normal);

            if (vDotNormal >= -0.01f) return timestep;

            Vector3 normalVelocity = vDotNormal * normal;
            Vector3 tangentVelocity = velocity - normalVelocity;

            // reset and adjust position.
            Vector3 correction = normal * 0.126f;
            Vector3 currPos = point + correction;
            transform.position = currPos;

            // compute hit time in s.
            float it = Vector3.Dot(currPos - prevPos, velocity) / Vector3.Dot(velocity, velocity);

            // compute new state
            Vector3 tangentVelocityFinal = Mathf.Pow(1 - friction, timestep) * tangentVelocity;
            velocity = tangentVelocityFinal - restitution * normalVelocity;

            // compute angular velocity
            angularVelocity = Vector3.Cross(tangentVelocityFinal, -normal * 0.126f) * 0.25f * 62.988155f;

            if (velocity.z < 0f && gkCollided == false)
                velocity = new Vector3(velocity.x, velocity.y, -velocity.z);            

            velocity = velocity * 0.5f;

            gravity = Physics.gravity;
            gravityState = GravityState.Normal;
            constAccel = Vector3.zero;

            return Mathf.Clamp(it, 0.0f, timestep);
        }

        /// <summary>
        /// Responds to a goal-net contact from GoalNetPhysics and returns the contact time within
        /// the tick. The ball is pushed 0.166 off the net, which is the net sweep radius. If that
        /// leaves it below ground radius, it is pulled back horizontally against the normal by at
        /// most 0.1008.
        /// </summary>
        private float resolveNetCollision(Vector3 prevPos, Vector3 prevVel, GoalNetPhysics.Hit netHit, float timestep)
        {
            // reset and adjust position
            Vector3 currPos = netHit.point + netHit.normal * 0.166f;
            if (currPos.y - 0.126f < 0)
            {                
                currPos -= new Vector3(netHit.normal.x, 0, netHit.normal.z) * Mathf.Min(Mathf.Abs(currPos.y - 0.126f), 0.1008f);
            }
            // Moves prevPos by the shift from the last saved state to the corrected position, so
            // the hit time is measured from the shifted start.
            prevPos += states[stateIndex].position - currPos;
            transform.position = currPos;
            // Raises only the local copy used for the hit time. The transform keeps the position
            // set above.
            currPos.y = Mathf.Max(currPos.y, 0.126f);

            // compute hit time for (s)
            float it = Vector3.Dot(currPos - prevPos, prevVel) / Vector3.Dot(prevVel, prevVel);

            // resolve collision
            velocity = prevVel - netHit.j * 2.2222223f;

            Vector3 tangentVelocity = velocity - netHit.normal * Vector3.Dot(velocity, netHit.normal);

            velocity -= tangentVelocity;
            tangentVelocity *= Mathf.Pow(0.5f, timestep);
            velocity += tangentVelocity;

            it = Mathf.Clamp(it, 0, timestep);

            // Kill velocity on first hit, prevents net being resolved before power application
            if (firstNetHit)
            {
                velocity *= 0.125f;
            }

            // Further damping by 0.08^it, so a contact at it = 0.01 keeps about 97.5% of the
            // speed. Gravity for that slice is added afterwards.
            velocity *= Mathf.Pow(0.07999998f, it);

            velocity += gravity * it;

            angularVelocity = Vector3.Cross(tangentVelocity, -netHit.normal * 0.126f) * 0.25f * 62.988155f;

            gravity = Physics.gravity;
            gravityState = GravityState.Normal;
            constAccel = Vector3.zero;

            return it;
        }

        /// <summary>
        /// Handles trigger contacts and never shortens the tick, because the time returned is
        /// always the one passed in. A fire ring grants the thunder bonus whether or not a target
        /// is hit. A target scores only if the ball is not out, no target was hit yet, and the
        /// net-contact tick has not ended. Tag checks short-circuit, so only the first matching
        /// target kind is asked.
        /// </summary>
        private float onTrigger(Vector3 prevPos, Collider other, Vector3 point, Vector3 normal, float timestep, float time, out bool hit)
        {
            hit = false;
            if(other.transform.parent != null && other.transform.parent.tag == "FireRing")
            {
                stateData.ballBonus.SetThunderBonus(true, true);
                hasFireRing = true;

                GetComponent<BallSounds>().PlayFireRing();
                foreach (ParticleSystem particleSystem in other.transform.parent.GetComponentsInChildren<ParticleSystem>())
                {
                    particleSystem.Play();
                }
                

            }

            if(isOut == false && firstNetHit && hasHitTarget == false)
            {
                if ((other.CompareTag("Target") && targetsManager.OnTargetTrigger(shots.playerId, other, point, velocity, ref lastTargetHitData, typeof(Bullseye))) ||
                      (other.CompareTag("AnimatedTarget") && targetsManager.OnTargetTrigger(shots.playerId, other, point, velocity, ref lastTargetHitData, typeof(AnimatedBullseye)) ||
                      (other.CompareTag("AngleTarget") && targetsManager.OnAngleTargetTrigger(shots.playerId, other, point, velocity, ref lastTargetHitData))))
                {
                    hit = true;

                    lastHit.colliderType = ColliderType.Target;
                    lastHit.targetPart = lastTargetHitData.part;
                    lastHit.targetType = lastTargetHitData.target.targetType;
                    lastHit.collider = other;
                    lastHit.point = point;
                    lastHit.normal = normal;
                    lastHit.relativeVelocity = velocity;
                    lastHit.thunderBonus = bonuses.thunderBonus;
                    lastHit.goldBonus = bonuses.goldBonus;

                    // A target hit keeps 38% of speed and spin.
                    velocity *= 0.38f;
                    angularVelocity *= 0.38f;

                    hasHitTarget = true;

                    gameObject.SendMessage("OnHit", lastHit, SendMessageOptions.DontRequireReceiver);

                    if (isPlayerBall)
                        Manager<CrowdManager>.Get().OnPlayerHitTarget(lastHit.targetPart == TargetPart.Inner);
                    else
                        Manager<CrowdManager>.Get().OnOpponentHitTarget(lastHit.targetPart == TargetPart.Inner);

                    //add score
                    if (isPlayerBall || stateData.aiEnabled)
                    {
                        playerStats.AddScore(lastTargetHitData.target.targetType, lastTargetHitData.part);

                        if (UIRoot.Instance != null)
                        {
                            if (isPlayerBall)
                            {
                                UIRoot.Instance.SendPlayerScoreChangedEvent(lastTargetHitData);
                            }
                            else
                            {
                                UIRoot.Instance.SendOpponentScoreChangedEvent(lastTargetHitData.target, lastTargetHitData.part);
                            }
                        }
                    }
                     
                    SoccerAnalyticsEvents.Instance.OnMatchTargetHit(isPlayerBall);                    
                    playerStats.AddTargetHit();
                    
                    // Practice and mini-games send no shot outcome from here. The flag stops
                    // Update from sending a second, no-hit outcome.
                    if (ServerConnection.Instance != null && !stateData.isPractice && stateData.gameType != GameplayManager.GameType.MiniGame)
                    {
                        ServerConnection.Instance.SendShotOutcome(true, false, false, false, lastTargetHitData, !isPlayerBall);
                        shotOutcomeSent = true;
                    }

                    // For a remote opponent the hit is stored on TargetsManager.
                    if (isPlayerBall == false && stateData.aiEnabled == false && stateData.isPractice == false)
                    {
                        Manager<TargetsManager>.Get().lastTargetHit = lastTargetHitData.id;
                        Manager<TargetsManager>.Get().lastTargetHitData = lastTargetHitData;
                    }
                        
                    


                }
            }


            return timestep;
        }

        /// <summary>
        /// Runs the response for one swept contact and returns the tick time left for it. Triggers
        /// go to onTrigger. Only an AnimatedTarget trigger that actually scored continues into the
        /// physical bounce below.
        /// </summary>
        private float onHit(Vector3 prevPos, Collider other, Vector3 point, Vector3 normal, float timestep, float time)
        {
            if(other != null && other.isTrigger)
            {
                bool hitedTrrgger = false;
                float retorno = onTrigger(prevPos, other, point, normal, timestep, time, out hitedTrrgger);
                if (other.CompareTag("AnimatedTarget") == false || hitedTrrgger == false)
                {
                    return retorno;
                }
                
            }

            ColliderType colliderType = ColliderType.Other;
            if (other != null)
            {
                // A layer is in a mask when masking its bit leaves the bit unchanged. The first
                // matching mask wins.
                int otherLayer = 1 << other.gameObject.layer;
                if (otherLayer == (groundMask.value & otherLayer))
                {
                    colliderType = ColliderType.Ground;
                }
                else if (otherLayer == (noFeedbackMask.value & otherLayer))
                {
                    colliderType = ColliderType.NoFeedback;
                }
                else if (otherLayer == (wallMask.value & otherLayer))
                {
                    colliderType = ColliderType.Wall;
                }
                else if (otherLayer == (poleMask.value & otherLayer))
                {
                    colliderType = ColliderType.Pole;
                }
            }

            lastHit.colliderType = colliderType;
            lastHit.collider = other;
            lastHit.point = point;
            lastHit.normal = normal;
            lastHit.relativeVelocity = velocity;
            lastHit.thunderBonus = bonuses.thunderBonus;
            lastHit.goldBonus = bonuses.goldBonus;


            float friction = material.dynamicFriction;
            float restitution = material.bounciness;
            if (other != null)
            {
                PhysicMaterial otherMaterial = other.sharedMaterial;

                if (otherMaterial != null)
                {
                    // Only the other collider's combine modes are consulted. Its Average mode with
                    // bounciness 0.6 and 0.2 gives 0.4.
                    switch (otherMaterial.bounceCombine)
                    {
                        case PhysicMaterialCombine.Average:
                            restitution = (restitution + otherMaterial.bounciness) * 0.5f;
                            break;
                        case PhysicMaterialCombine.Multiply:
                            restitution *= otherMaterial.bounciness;
                            break;
                        case PhysicMaterialCombine.Maximum:
                            restitution = Mathf.Max(restitution, otherMaterial.bounciness);
                            break;
                        case PhysicMaterialCombine.Minimum:
                            restitution = Mathf.Min(restitution, otherMaterial.bounciness);
                            break;
                    }
                    switch (otherMaterial.frictionCombine)
                    {
                        case PhysicMaterialCombine.Average:
                            friction = (friction + otherMaterial.dynamicFriction) * 0.5f;
                            break;
                        case PhysicMaterialCombine.Multiply:
                            friction *= otherMaterial.dynamicFriction;
                            break;
                        case PhysicMaterialCombine.Maximum:
                            friction = Mathf.Max(friction, otherMaterial.dynamicFriction);
                            break;
                        case PhysicMaterialCombine.Minimum:
                            friction = Mathf.Min(friction, otherMaterial.dynamicFriction);
                            break;
                    }
                }
                // Ground contact during the flight time has no friction, so bounces do not lose
                // horizontal speed before endShotTime.
                if (colliderType == ColliderType.Ground && time <= endShotTime)
                {
                    friction = 0f;
                }

            }

            if (colliderType == ColliderType.Wall)
            {
                // The wall is ignored while willHitWall is -1, the keeper is untouched and the
                // flight is not over. Otherwise the wall bounce uses fixed friction 0.2 and
                // restitution 0.4.
                if ((willHitWall == -1 && gkCollided == false && normalizedShotTime <= 1f) == false)
                {
                    wallCollided = true;

                    timestep = resolveCollisionWithWall(prevPos, point, normal, 0.2f, 0.4f, timestep);

                    SoccerAnalyticsEvents.Instance.OnMatchWallHit(isPlayerBall);

                    if (other != null)
                    {
                        other.gameObject.SendMessage("OnBallHit", this, SendMessageOptions.DontRequireReceiver);
                    }    
                }                
            }
            else if (!willBeBlocked || gkCollided || colliderType == ColliderType.Ground)
                timestep = resolveCollision(prevPos, point, normal, Mathf.Clamp01(friction), Mathf.Clamp01(restitution), timestep, Vector3.zero);

            // Feedback is sent for any contact up to 5% past the flight time, and after that only
            // while the ball is faster than 1.25.
            if (normalizedShotTime < 1.05 || (normalizedShotTime >= 1.05 && GetVelocity().magnitude > 1.25f))
                gameObject.SendMessage("OnHit", lastHit, SendMessageOptions.DontRequireReceiver);

            // Crossbar credit accumulates across contacts and is never cleared within a shot.
            hasHitCrossbar |= Manager<CrossbarChallengeManager>.Get().EvaluateHit(base.transform.position, point, normal, velocity, other);

            return timestep;
        }
        #endregion

        #region Movement
        
        /// <summary>
        /// One explicit Euler step of the quaternion derivative 0.5 * (0, w) * q, with the
        /// world-space angular velocity multiplied on the left, followed by renormalisation. A
        /// near-zero result leaves the rotation as it was.
        /// </summary>
        private void integrateAngularVelocity(float timestep)
        {
            Quaternion o = transform.rotation;

            Vector3 w = angularVelocity * 0.5f;
            Vector4 dadt = new Vector4(w.x * o.w + w.y * o.z - w.z * o.y, -w.x * o.z + w.y * o.w + w.z * o.x,
                w.x * o.y - w.y * o.x + w.z * o.w, -w.x * o.x - w.y * o.y - w.z * o.z);

            Vector4 a = new Vector4(o.x, o.y, o.z, o.w);
            a.x += dadt.x * timestep;
            a.y += dadt.y * timestep;
            a.z += dadt.z * timestep;
            a.w += dadt.w * timestep;

            float m2 = Vector4.Dot(a, a);
            if (m2 > Mathf.Epsilon)
            {
                a *= 1.0f / Mathf.Sqrt(m2);
                transform.rotation = new Quaternion(a.x, a.y, a.z, a.w);
            }
        }

        /// <summary>
        /// Searches the ring buffer backward from the newest pair of entries for two consecutive
        /// states whose times bracket the given time, and interpolates position and rotation
        /// between them. With no bracketing pair, the newest state is shown. For the opponent ball
        /// that fallback does not set rotation.
        /// </summary>
        private void updateGraphics(float time)
        {
            // Can we interpolate.
            for (int i = 1; i < kStatesCount; ++i)
            {
                int idx = (stateIndex + kStatesCount - i) % kStatesCount;
                int nextIdx = (idx + 1) % kStatesCount;

                float nextT = states[nextIdx].time;
                float prevT = states[idx].time;
                if (nextT > time && time >= prevT)
                {
                    float lerp = (time - prevT) / (nextT - prevT);
                    if(isPlayerBall)
                    {
                        transform.position = Vector3.Lerp(states[idx].position, states[nextIdx].position, lerp);
                        transform.rotation = Quaternion.Lerp(states[idx].rotation, states[nextIdx].rotation, lerp);
                    }
                    else
                    {
                        Vector3 correctionVector = Vector3.zero;
                        if(goalETA > 0f)
                        {
                            // Lerp clamps to [0,1], so the offset is full at launch and gone
                            // halfway through the flight. Example: flyingTime 1 and goalETA 0.75
                            // give 0.5, which is half the offset.
                            float valueToCorrect = (flyingTime - goalETA) / (flyingTime * 0.5f);
                            correctionVector = Vector3.Lerp(ballInterpolationOffset, Vector3.zero, valueToCorrect);
                        }

                        Vector3 ballCalculatedPosition = Vector3.Lerp(states[idx].position, states[nextIdx].position, lerp);
                        transform.position = ballCalculatedPosition + correctionVector;
                        transform.rotation = Quaternion.Lerp(states[idx].rotation, states[nextIdx].rotation, lerp);
                    }

                    return;
                }
            }

            if (isPlayerBall)
            {
                transform.position = states[stateIndex].position;
                transform.rotation = states[stateIndex].rotation;
            }
            else
            {
                Vector3 correctionVector = Vector3.zero;
                if (goalETA > 0f)
                {
                    float valueToCorrect = (flyingTime - goalETA) / (flyingTime * 0.5f);
                    correctionVector = Vector3.Lerp(ballInterpolationOffset, Vector3.zero, valueToCorrect);
                }

                Vector3 ballCalculatedPosition = states[stateIndex].position;
                transform.position = ballCalculatedPosition + correctionVector;
            }
        }        

        /// <summary>
        /// Finds where the tick's segment crosses goalPlane: prevDist / (prevDist - currDist) of
        /// the way along. Example: distances 0.3 then -0.1 give 0.75. A crossing inside goalArea
        /// counts as a goal.
        /// </summary>
        private void goalCheck(Vector3 prevPos, Vector3 currPos)
        {
            float prevDist = goalPlane.GetDistanceToPoint(prevPos);
            float currDist = goalPlane.GetDistanceToPoint(currPos);

            if (prevDist >= 0 && currDist < 0)
            {
                Vector3 ds = currPos - prevPos;
                Vector3 point = prevPos + ds * (-prevDist / Vector3.Dot(goalPlane.normal, ds));
                if (goalArea.Contains(point))
                {
                    isGoal = true;

                    playerStats.AddGoal();
                }
            }
        }

        /// <summary>
        /// Uses the same crossing test as goalCheck. A crossing outside goalArea marks the shot as
        /// out, so one crossing cannot count as both a goal and out.
        /// </summary>
        private void OutCheck(Vector3 prevPos, Vector3 currPos)
        {
            float prevDist = goalPlane.GetDistanceToPoint(prevPos);
            float currDist = goalPlane.GetDistanceToPoint(currPos);

            if (prevDist >= 0 && currDist < 0)
            {
                Vector3 ds = currPos - prevPos;
                Vector3 point = prevPos + ds * (-prevDist / Vector3.Dot(goalPlane.normal, ds));
                if (goalArea.Contains(point) == false)
                {
                    isOut = true;
                }
            }
        }

        /// <summary>
        /// Consumes dt in fixed ticks, starting from the newest saved state rather than the
        /// interpolated transform. Each tick moves the ball, sweeps for contacts, resolves the net
        /// and at most one solid collider, applies a forced wall, runs goal, out and target checks,
        /// updates the gravity state, then saves the result to the buffer. dt is passed by ref so
        /// that overshoot carries into the next frame.
        /// </summary>
        private void move(ref float dt)
        {
            if (dt <= 0.0f) return;

            transform.position = states[stateIndex].position;
            transform.rotation = states[stateIndex].rotation;

            float totalTime = states[stateIndex].time;

            Vector3 prevPos = transform.position;

            // In replays of shots that had a wall contact, the sweep radius is 1.4 times larger.
            float radius = 0.126f * ((replayMode && wasWallCollided) ? 1.4f : 1.0f);

            while (dt > 0.0f)
            {
                // Nominal 1/60 s tick scaled by Time.timeScale. Collision resolvers may cut it to
                // the contact time, and only the cut value is used for spin, dt and state time.
                float timestep = 0.0166666f * Time.timeScale;

                Vector3 prevStatePos = transform.position;
                Vector3 prevVelocity = velocity;
                bool hasNetHit = false;

                // Integrate velocity to recover current position after collisions have been resolved.
                transform.position += velocity * timestep;

                    // Wind strength falls with the square of flight time. Example:
                    // windAcceleration 1 and flyingTime 1 give windDir * 5.625. During a curved
                    // shot the lateral force blends toward the wind, with the curve added when
                    // both push the same way in x. Direct shots and the time after the flight get
                    // 15% of the wind.
                    if (stateData.gameType  == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.AddTargets && stateData.miniGameData.useWind)
                    {

                        Vector3 constAcceleration = windDir * ((windAcceleration * 2.25f) + 1.5f) / flyingTime / flyingTime * 1.5f;

                    Vector3 windTarget = (Mathf.Sign(lastHit.lastShotData.lateralForce.x) != Mathf.Sign(constAcceleration.x)) ? constAcceleration : constAcceleration + lastHit.lastShotData.lateralForce;
                    constAccel = lastHit.lastShotData.directShot || (shotTime > shotDuration) ? constAcceleration * 0.15f : Vector3.Lerp(lastHit.lastShotData.lateralForce, windTarget, shotTime / shotDuration);
                    }

                // Velocity is updated after the position step, so this tick's move used the
                // velocity from the start of the tick.
                velocity += (gravity + constAccel) * timestep;

                Vector3 currPos = transform.position;
                Vector3 direction = currPos - prevStatePos;

                
                float magnitude = direction.magnitude;
                if (magnitude > Mathf.Epsilon)
                {
                    direction *= 1.0f / magnitude;

                    // Triggers are included so that target and fire-ring triggers are reported as
                    // well.
                    RaycastHit[] hits = Physics .SphereCastAll(prevStatePos, radius, direction, magnitude, (int)collisionsMask, QueryTriggerInteraction.Collide);

                    bool validHit = false;
                    // A sweep that starts inside a collider reports a zero point, so a first hit
                    // at the origin does not count as valid.
                    if(hits != null && hits.Length > 0 && hits[0].point != Vector3.zero)
                    {
                        for (int i = 0; i < hits.Length; i++)
                        {
                            if (hits[i].distance <= magnitude )
                                validHit = true;
                        }
                    }

                    //Hack to detect walls on shots
                    if (validHit == false)                    
                    {
                        hits = new RaycastHit[] { };
                        int nearHitsCount = Physics.OverlapSphereNonAlloc(currPos, radius, nearHits, (int)collisionsMask, QueryTriggerInteraction.Collide);
                        if (nearHitsCount > 0)
                        {
                            RaycastHit hit;
                            Ray ray = new Ray(currPos, direction);
                            for (int i = 0; i < nearHitsCount; ++i)
                            {
                                if (nearHits[i].isTrigger)
                                    continue;
                                
                                ray.origin = nearHits[i].ClosestPointOnBounds(currPos) - direction * 0.01f;                                                                

                                if (nearHits[i].Raycast(ray, out hit, radius))
                                {
                                    if (Vector3.Dot(hit.normal, velocity) <= 0.0f && !validHit)
                                    {
                                        validHit = true;

                                        int size = (hits != null) ? hits.Length + 1 : 1;
                                        Array.Resize(ref hits, size);
                                        hits[size - 1] = hit;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    

                    validHit = canCollide;

                    ///Goalnet collision
                    GoalNetPhysics.Hit physicsHit = new GoalNetPhysics.Hit();
                    // The net is swept with the velocity from the start of the tick and its own
                    // 0.166 radius, separately from the colliders.
                    bool netHit = canCollide && goalNet.SphereCast(prevStatePos, 0.166f, prevVelocity, timestep, out physicsHit);

                    if (netHit)
                    {

                        lastNetHit = physicsHit;
                        if (firstNetHit)
                        {
                            wasFirstNetHitPosSide = goalNet.IsOnPositiveSide(physicsHit.triangleIndex, prevStatePos);
                        }

                        lastHit.colliderType = ColliderType.Net;
                        lastHit.collider = null;
                        lastHit.point = physicsHit.point;
                        lastHit.normal = physicsHit.normal;
                        lastHit.relativeVelocity = physicsHit.relativeVelocity;
                        lastHit.thunderBonus = bonuses.thunderBonus;
                        lastHit.goldBonus = bonuses.goldBonus;

                        timestep = resolveNetCollision(prevStatePos, prevVelocity, physicsHit, timestep);
                        gameObject.SendMessage("OnHit", lastHit, SendMessageOptions.DontRequireReceiver);

                        hasNetHit = true;
                    }
                    else
                    {
                        // After a first net contact from the negative side, the ball is pushed out
                        // of the net triangle on every tick without a new net hit, and kept at
                        // ball height or above.
                        if (!firstNetHit && !wasFirstNetHitPosSide)
                        {
                            Vector3 newPosition = goalNet.FixPenetrationError(lastNetHit.triangleIndex, transform.position, wasFirstNetHitPosSide);
                            newPosition.y = Mathf.Max(0.126f, newPosition.y);
                            transform.position = newPosition;
                        }
                    }


                    if (validHit && canCollide)
                    {
                        //process hits in proper order
                        int selectedMinimum = -1;
                        float minDist = 0f;
                        for (int i = 0; i < hits.Length; ++i)
                        {
                            if (hits[i].distance <= magnitude)
                            {
                                if (!hits[i].collider.isTrigger)
                                {
                                    float dist = Vector3.Distance(transform.position, hits[i].point);
                                    if (selectedMinimum == -1 || (dist < minDist))
                                    {
                                        minDist = dist;
                                        selectedMinimum = i;
                                    }
                                }
                                else
                                {
                                    RaycastHit hit = hits[i];
                                    timestep = onHit(prevStatePos, hit.collider, hit.point, hit.normal, timestep, totalTime);
                                }
                            }
                        }

                        if (selectedMinimum != -1)
                        {
                            RaycastHit hit = hits[selectedMinimum];
                            timestep = onHit(prevStatePos, hit.collider, hit.point, hit.normal, timestep, totalTime);
                            if (useGoalCheckFix)
                            {
                                currPos = transform.position;
                            }
                        }

                    }

                    // firstNetHit is cleared only after the whole tick, so trigger scoring and the
                    // target sweep still see the first net contact.
                    if (hasNetHit)
                    {
                        firstNetHit = false;
                    }
                }

                // A forced wall bounce happens when the shot was marked to hit the wall and the
                // newest saved position lies on the negative side of wallPlane. The nearest child
                // of the wall transform is told about the hit.
                if (willHitWall == 1 && wallCollided == false && stateData.wallManager.showWall)
                {
                    if(wallPlane.GetSide(this.GetPosition()) == false)
                    {
                        wallCollided = true;

                        Transform bestSpot = null;
                        float shorterDistance = float.MaxValue;

                        foreach (Transform spot in stateData.wallManager.wallTransform)
                        {
                            float dist = (transform.position - spot.position).sqrMagnitude;
                            if (bestSpot == null || shorterDistance > dist)
                            {
                                bestSpot = spot;
                                shorterDistance = dist;
                            }
                        }

                        bestSpot.SendMessage("OnBallHit", this);
                        resolveCollisionWithWall(transform.position, GetPrevPosition(), wallPlane.normal, 0.2f, 0.4f, timestep);
                    }
                }

                integrateAngularVelocity(timestep);

                // After a goal, or while a block is expected, the ball no longer counts goal or
                // out crossings.
                if (!isGoal && !willBeBlocked)
                {

                    goalCheck(prevStatePos, currPos);

                    OutCheck(prevStatePos, currPos);

                    if (isGoal && UIRoot.Instance != null)
                    {
                        UIRoot.Instance.SendGoalsChangedEvent(isPlayerBall);
                    }
                }

                // The targets are swept along the tick's segment. A hit has the same effects as a
                // trigger hit: 38% speed, score, OnHit message and server outcome. The reported
                // point is the tick start and the normal is the goal normal.
                if (!hasHitTarget && firstNetHit && targetsManager.SphereCast(shots.playerId, prevStatePos, currPos, velocity, ref lastTargetHitData))
                {
                    velocity *= 0.38f;
                    angularVelocity *= 0.38f;

                    hasHitTarget = true;

                    if (isPlayerBall || stateData.aiEnabled)
                    {
                        playerStats.AddScore(lastTargetHitData.target.targetType, lastTargetHitData.part);

                        if (UIRoot.Instance != null)
                        {
                            if (isPlayerBall)
                            {
                                UIRoot.Instance.SendPlayerScoreChangedEvent(lastTargetHitData);
                            }
                            else
                            {
                                UIRoot.Instance.SendOpponentScoreChangedEvent(lastTargetHitData.target, lastTargetHitData.part);
                            }
                        }
                    }
                    playerStats.AddTargetHit();

                    lastHit.colliderType = ColliderType.Target;
                    lastHit.targetPart = lastTargetHitData.part;
                    lastHit.targetType = lastTargetHitData.target.targetType;
                    lastHit.collider = null;
                    lastHit.point = prevStatePos;
                    lastHit.normal = goalPlane.normal;
                    lastHit.relativeVelocity = velocity;
                    lastHit.thunderBonus = bonuses.thunderBonus;
                    lastHit.goldBonus = bonuses.goldBonus;

                    gameObject.SendMessage("OnHit", lastHit, SendMessageOptions.DontRequireReceiver);

                    if (ServerConnection.Instance != null && !stateData.isPractice)
                    {
                        ServerConnection.Instance.SendShotOutcome(true, false, false, false, lastTargetHitData, !isPlayerBall);
                        shotOutcomeSent = true;
                    }
                }

                // A remote opponent's shot whose flight ran out without a target hit is recorded
                // once, with -1 as its last target.
                if (!hasHitTarget && !hasPassGoal && goalETA < 0f && isPlayerBall == false && stateData.aiEnabled == false && stateData.isPractice == false)
                {
                    hasPassGoal = true;
                    Manager<TargetsManager>.Get().lastTargetHitData = lastTargetHitData;
                    Manager<TargetsManager>.Get().lastTargetHit = -1;
                }

                dt -= timestep;
                // Stamps states in real time. Example: timeMultiplier 0.5 means Update adds 0.5 s
                // per real second, and each of the 30 ticks adds 1/30 s, so state time advances 1
                // s.
                totalTime += timestep * invTimeMultiplier;

                if (stateData.gameType == GameplayManager.GameType.PenaltyKicks && !isPlayerBall && normalizedShotTime < 1.0f)
                {
                    // The opponent ball in penalty kicks shrinks from 1.2 to 1.1 times its size
                    // over the flight.
                    transform.localScale = Vector3.one * (1.1f + .1f * (1 - normalizedShotTime));
                }

                float prevGoalETA = goalETA;
                goalETA -= timestep;

                switch (gravityState)
                {
                    case GravityState.Normal:
                        break;
                    case GravityState.LerpToNormal:
                        gravity = Vector3.Lerp(gravity, Physics.gravity, 24.0f * timestep);
                        if (Vector3.Distance(gravity, Physics.gravity) < 0.01f)
                        {
                            gravity = Physics.gravity;
                            gravityState = GravityState.Normal;
                        }
                        break;
                    case GravityState.Fake:
                        // Fake gravity holds until goalETA crosses zero during a tick.
                        // LerpToNormal then closes about 40% of the gap per 1/60 s tick and snaps
                        // to the real value within 0.01.
                        if (prevGoalETA >= 0.0f && goalETA < 0.0f)
                        {
                            gravityState = GravityState.LerpToNormal;
                        }
                        break;
                }

                // Overrides the simulated position inside the lerp window, starting from wherever
                // the ball is the first time it enters the window.
                if (canUseLerp && lerpToPos && lerpStartTime < totalTime && lerpEndTime >= totalTime)
                {
                    if (startLerpPos == Vector3.zero)
                        startLerpPos = transform.position;

                    transform.position = Vector3.Lerp(startLerpPos, lerpToTarget, Mathf.InverseLerp(lerpStartTime, lerpEndTime, totalTime));
                }

                // A ball that sinks below 0.1134 is lifted back to resting height.
                if (transform.position.y < 0.1134f)
                    transform.position = new Vector3(transform.position.x, 0.126f, transform.position.z);                

                // After a goalkeeper impact the tick's motion is discarded and the state that
                // resolveCollision wrote into the newest slot is restored, so the ball holds at
                // the contact point for that tick.
                if (justGkColided > 0)
                {
                    justGkColided--;
                    transform.position = states[stateIndex].position;
                    transform.rotation = states[stateIndex].rotation;
                    angularVelocity = states[stateIndex].angularVelocity;
                    velocity = states[stateIndex].velocity;
                }

                // Save state.
                stateIndex = (stateIndex + 1) % kStatesCount;
                // The index is advanced first, so each save overwrites the oldest entry. Example:
                // slot 63 wraps to 0.
                states[stateIndex].position = transform.position;
                states[stateIndex].velocity = velocity;
                states[stateIndex].rotation = transform.rotation;
                states[stateIndex].angularVelocity = angularVelocity;
                states[stateIndex].time = totalTime;
            }

            // Restore graphics interpolation.
            transform.position = prevPos;
        }

        #endregion Movement

        /// <summary>
        /// The debug sphere persists across scene loads. moveDebugSphere needs it to exist.
        /// </summary>
        private void createDebugSphere()
        {
            debudSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            debudSphere.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            DontDestroyOnLoad(debudSphere);

            debudSphere.transform.position = Vector3.zero;
        }

        public void moveDebugSphere(Vector3 pos)
        {
            debudSphere.transform.position = pos;
        }

        /// <summary>
        /// Turns off net and collider responses in move. Goal, out and target sweeps are
        /// unaffected.
        /// </summary>
        public void ToggleCollision(bool value)
        {
            canCollide = value;
        }

        #region queries

        /// <summary>
        /// Newest simulated position, which can be ahead of the interpolated transform.
        /// </summary>
        public Vector3 GetPosition()
        {
            return states[stateIndex].position;
        }

        public Vector3 GetPrevPosition()
        {
            int idx = (stateIndex - 1 + kStatesCount) % kStatesCount;
            return states[idx].position;
        }

        /// <summary>
        /// Steps back one smoothed frame from the newest state with constant acceleration: p - v*t
        /// + a*t^2/2. OnGKImpact uses it to find the direction the ball came from.
        /// </summary>
        public Vector3 GetPrevPositionTime()
        {
            float timestep = Time.smoothDeltaTime;

            Vector3 a = GetConstantAcceleration();

            return states[stateIndex].position - GetVelocity() * timestep + 0.5f * (gravity + a) * (timestep * timestep);
            
        }

        /// <summary>
        /// The -1 sentinel selects Time.smoothDeltaTime. The result never goes below ball height.
        /// </summary>
        public Vector3 GetNextPosition(float t = -1)
        {

            if (t == -1) t = Time.smoothDeltaTime;

            Vector3 a = GetConstantAcceleration();

            Vector3 posFinal = states[stateIndex].position + GetVelocity() * t + 0.5f * (gravity + a) * (t * t);
            posFinal.y = Mathf.Max(0.126f, posFinal.y);

            return posFinal;
        }

        public Vector3 GetVelocity()
        {
            // align to a canonical time departure (x'(t) = x(tm0 * t))
            return velocity * timeMultiplier;
        }

        public Vector3 GetConstantAcceleration()
        {
                return constAccel * timeMultiplier;

        }
        
        public Vector3 GetGravity()
        {
            // align to a canonical time departure (x'(t) = x(tm0 * t))
            return gravity * timeMultiplier;
        }

        /// <summary>
        /// Ballistic forecast from the newest state. Direct shots drop vertical speed and lateral
        /// acceleration. Time the shot has yet to wait is removed first: a shot starting in 0.3 s
        /// gives a 0.7 s forecast for t = 1.
        /// </summary>
        public Vector3 GetFuturePositionInTime(float t)
        {
            Vector3 g = (lastHit.lastShotData.directShot ? gravity : (gravity + constAccel));
            Vector3 v = (lastHit.lastShotData.directShot ? new Vector3(velocity.x, 0f, velocity.z) : velocity);

            t -= Mathf.Clamp(startShotTime - TimeManager.time, 0f, float.MaxValue);

            Vector3 posFinal = states[stateIndex].position + v * t + 0.5f * g * (t * t);
            posFinal.y = Mathf.Max(0.126f, posFinal.y);

            return posFinal;
        }

        /// <summary>
        /// Same forecast, but it starts from the current transform and does not remove any pending
        /// start delay.
        /// </summary>
        public Vector3 GetFuturePositionInTimeUnClamped(float t)
        {
            Vector3 g = (lastHit.lastShotData.directShot ? gravity : (gravity + constAccel));
            Vector3 v = (lastHit.lastShotData.directShot ? new Vector3(velocity.x, 0f, velocity.z) : velocity);

            Vector3 posFinal = transform.position + v * t + 0.5f * g * (t * t);
            posFinal.y = Mathf.Max(0.126f, posFinal.y);

            return posFinal;
        }

        /// <summary>
        /// Scans the buffer in slot order for adjacent entries whose times straddle the requested
        /// moment, and returns the earlier slot's position. It returns zero when no pair straddles
        /// it, including an exact time match.
        /// </summary>
        public Vector3 GetHistoryPositionInTime(float t)
        {
            float targetTime = TimeManager.time - t;

            for (int i = 0; i < kStatesCount; ++i)
            {
                if ((states[i].time > targetTime && states[(i + 1) % kStatesCount].time < targetTime) || (states[i].time < targetTime && states[(i + 1) % kStatesCount].time > targetTime))
                    return states[i].position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Divides by the full 3D speed in simulation time, not only the horizontal part.
        /// </summary>
        public float GetTimeFor2dDisplacement(float magnitude)
        {
            float time = magnitude / velocity.magnitude;

            return time;
        }

        #endregion queries

        /// <summary>
        /// Waits timeOffset seconds of scaled time, then shoots with no offset as the player, not a
        /// replay, and not prepared, so PrepareShot runs again.
        /// </summary>
        public IEnumerator ShotDelayed(PlayerShots.ShotData shotData, float timeMult, float timeOffset)
        {
            yield return new WaitForSeconds(timeOffset);

            Shot(shotData, timeMult, 0, true, false, false);
        }

        /// <summary>
        /// Takes effect only if canUseLerp is set, and Shot clears lerpToPos. It must therefore be
        /// called after Shot. The times are compared against state time.
        /// </summary>
        public void LerpToPosition(Vector3 target, float startTime, float endTime, float stayTime)
        {
            lerpToPos = true;
            lerpEndTime = endTime;
            lerpStartTime = startTime;
            lerpToTarget = target;
        }

        #region start shot
        /// <summary>
        /// Sets the launch state used by Shot: start position, velocity, spin, gravity and lateral
        /// acceleration. Shot calls it unless told the shot is prepared. The default start time
        /// keeps Update idle until Shot sets a real one. Reads stateData, so OnStartGame must come
        /// first.
        /// </summary>
        public void PrepareShot(PlayerShots.ShotData shotData, float timeMult = 1, float startShotT = float.MaxValue)
        {            
            timeMultiplier = timeMult;

            startShotTime = startShotT;

            stateIndex = 0;
            states[stateIndex].position = shotData.start;            
                        
            if (shotData.directShot)
            {                
                // Horizontal aim at finalTarget over the flight time. The vertical part is
                // replaced next with a lift tuned by strength.
                velocity = (shotData.finalTarget - shotData.start) / shotData.flyingTime;                
                velocity.y = -Physics.gravity.y * (shotData.flyingTime / (1 + Soccer.directShotSlowdown)) * Soccer.directShotParabolaStrength * shotData.strength;

                // Example: strength 1 gives a spin arm factor of 0.19.
                float radius = 0.08f + 0.11f * shotData.strength;

                angularVelocity = Vector3.Cross(velocity, -Vector3.up * 0.126f * radius) * 62.988155f;

                gravity = Physics.gravity * Soccer.directShotGravityMultiplier;
                gravityState = GravityState.Fake;
            }
            else
            { 
                velocity = calculateBestThrowSpeed(shotData.start, shotData.target, shotData.flyingTime, shotData.exitAngle, out gravity);
                // Strength scales speed by up to the error margin either way. Strength 0.5 leaves
                // it unchanged.
                velocity *= Mathf.Lerp(1f - Soccer.shotMaxStrengthError, 1f + Soccer.shotMaxStrengthError, shotData.strength);

                // Ball spin.
                float radius = 0.0f;
                float timeRad = 0f;
                switch (shotData.distance)
                {
                    case PlayerShots.Distance.Near:
                        timeRad = 0.0015f;
                        // Example: strength 1 with no lateral force gives 0.165 - 0.091 = 0.074.
                        radius = Mathf.Clamp01(0.165f - 0.091f * shotData.strength - shotData.lateralForce.magnitude * 0.005f);
                        break;
                    case PlayerShots.Distance.Mid:
                        timeRad = 0.0017f;
                        radius = Mathf.Clamp01(0.17f - 0.091f * shotData.strength - shotData.lateralForce.magnitude * 0.009f);

                        if (stateData.gameType == GameplayManager.GameType.PenaltyKicks)
                        {
                            radius = Mathf.Clamp01(0.19f - 0.081f * shotData.strength - shotData.lateralForce.magnitude * 0.009f);
                            timeRad = 0.002f;
                        }

                        break;
                    case PlayerShots.Distance.Far:
                        timeRad = 0.0017f;
                        radius = Mathf.Clamp01(0.1f - 0.075f * shotData.strength - shotData.lateralForce.magnitude * 0.01f);
                        break;

                }

                // Backspin comes from the downward arm and sidespin from the lateral force times
                // timeRad.
                angularVelocity = Vector3.Cross(velocity, -Vector3.up * 0.126f * radius + shotData.lateralForce * timeRad) * 62.988155f;

                gravityState = GravityState.Fake;

                // The curve acts as a constant sideways acceleration until the first bounce clears
                // it.
                constAccel = shotData.lateralForce;
            }

            lastHit.lastShotData = shotData;
        }
        
        /// <summary>
        /// Starts a shot, resets all per-shot flags, and clears the history to the start position.
        /// A positive timeOffset backdates the shot and simulates that many seconds at once. A
        /// negative one schedules it that far in the future. timeMultiplier stays at 1 during the
        /// catch-up and is set to timeMult at the end.
        /// </summary>
        public void Shot(PlayerShots.ShotData shotData, float timeMult, float timeOffset, bool isPlayer = true, bool isReplay = false, bool prepared = false)
        {
            Manager<CrossbarChallengeManager>.Get().OnShotStart();

            SoccerAnalyticsEvents.Instance.OnMatchShot(isPlayerBall, shotData);
            playerStats.AddShoot();

            if (!prepared)
                PrepareShot(shotData, 1f);

            ToggleCollision(true);

            shotByPlayer = isPlayer;
            replayMode = isReplay;
            wasWallCollided = wallCollided;
            hasFireRing = false;
            wallCollided = false;
            gkCollided = false;
            isGoal = false;
            isOut = false;
            firstNetHit = true;
            hasHitTarget = false;
            hasHitCrossbar = false;
            lerpToPos = false;
            topPost = false;
            pole = false;
            canUseLerp = false;
            willHitWall = shotData.willHitWall;
            willBeBlocked = false;
            disableCamera = false;
            justGkColided = 0;

            Vector3 ballNormalDir = stateData.wallManager.wallTransform.rotation * Vector3.forward;
            // The wall plane faces along the wall's forward axis and sits 0.4 behind the wall
            // transform.
            wallPlane = new Plane(ballNormalDir, stateData.wallManager.wallTransform.position - ballNormalDir * 0.4f);

            startLerpPos = Vector3.zero;

            trail.time = 0.5f;

            trailMaterial.SetColor("_TintColor", trailColor);
            trailCurrentColor = trailColor;

            physicsEnabled = true;
            
            startShotTime = TimeManager.time;
            startShotMatchTime = Manager<GameplayManager>.Get().GetMatchTime();

            timeMultiplier = 1.0f;
            invTimeMultiplier = 1.0f;

            shotOutcomeSent = false;

            hasPassGoal = false;
            lastTargetHitData.id = -1;

            // Example: flyingTime 1.2 at timeMult 0.5 ends 2.4 s after the start.
            endShotTime = startShotTime + shotData.flyingTime / timeMult;

            StartCoroutine(gameObject.GetComponent<BallSounds>().OnShot(-timeOffset));
            StartCoroutine(gameObject.GetComponent<BallEffects>().OnShot(this, -timeOffset));

            goalETA = shotData.flyingTime;
            flyingTime = shotData.flyingTime;
            ballInterpolationOffset = shotData.ballInterpolationOffset;

            accumulator = 0.0f;
            lastTimeOffset = timeOffset;

            // Invalidate state history.
            
            for (int i = 0; i < kStatesCount; ++i)
            {
                states[i].position = shotData.start;
                states[i].velocity = velocity;
                states[i].rotation = transform.rotation;
                states[i].angularVelocity = angularVelocity;
                states[i].time = startShotTime;
            }
            

            stateIndex = 0;
            // Backdated start: times move earlier and move runs the missed time, so the ball
            // appears where it would be had it left timeOffset seconds ago.
            if (timeOffset > 0)
            {
                float dt = timeOffset;
                startShotTime -= timeOffset;
                endShotTime -= timeOffset;
                startShotMatchTime -= timeOffset;
                for (int i = 0; i < kStatesCount; ++i)
                    states[i].time = startShotTime;

                move(ref dt);
            }
            else if (timeOffset < 0)
            {
                //States in the future
                startShotTime -= timeOffset;
                endShotTime -= timeOffset;
                startShotMatchTime -= timeOffset;
                for (int i = 0; i < kStatesCount; ++i)
                    states[i].time = startShotTime;
            }


            timeMultiplier = timeMult;
            invTimeMultiplier = 1.0f / timeMult;
        }

        public void Shot(PlayerShots.ShotData shotData, bool isPlayer = true, bool isReplay = false)
        {
            Shot(shotData, 1, 0, isPlayer, isReplay);
        }

        public void Shot(PlayerShots.ShotData shotData, float timeMult, bool isPlayer = true, bool isReplay = false)
        {
            Shot(shotData, timeMult, 0, isPlayer, isReplay);
        }
        #endregion

        /// <summary>
        /// Stops the active shot. During a match disableTime is kept, so a ball still in its
        /// post-shot countdown goes on simulating.
        /// </summary>
        public void UndoShot()
        {
            if (trail != null)
                trail.time = 0.0f;
            
            physicsEnabled = false;
            startShotTime = endShotTime = 0f;

            if (!Manager<GameplayManager>.Get().gameStarted)
                disableTime = 0;
        }

        /// <summary>
        /// Moves only the transform. The state buffer keeps its old positions.
        /// </summary>
        public void SetPosition(Vector3 pos)
        {
            disableTime = 0;
            transform.position = pos;
        }

        public void clearTrail()
        {
            trail.time = 0f;
            trail.Clear();
        }

        /// <summary>
        /// Must run before any shot, since PrepareShot, Shot and move read stateData.
        /// </summary>
        public void OnStartGame(GameplayManager.StateData data)
        {
            stateData = data;
            useGoalCheckFix = ConfigurationManager.Instance.GetBool("goalCheckFixEnabled");
            playerStats.OnStartGame();
        }
        
        /// <summary>
        /// Handles a goalkeeper save. The contact point is one radius inward from prevPos along the
        /// normal, then 1.1 radii back toward where the ball came from. OnHit is sent before the
        /// bounce. resolveCollision uses friction 0.5, restitution 0.5 and the keeper's extra
        /// force, and its keeper redirect applies because colliderType is set first.
        /// </summary>
        public float OnGKImpact(Vector3 prevPos, Vector3 normal, float timestep, Vector3 extraForce, Goalkeeper.UseBounceForce useBounceForce)
        {

            lastHit.colliderType = ColliderType.Goalkeeper;
            lastHit.collider = null;
            lastHit.point = prevPos - normal * 0.126f + (GetPrevPositionTime() - GetPosition()).normalized *  0.126f * 1.1f;
            lastHit.normal = normal;
            lastHit.relativeVelocity = velocity;
            lastHit.thunderBonus = bonuses.thunderBonus;
            lastHit.goldBonus = bonuses.goldBonus;

            gkCollided = true;

            bounceFormGk = useBounceForce;

            justGkColided = (isPlayerBall) ? 1 : 0;

            
            

            disableCamera = true;

            gameObject.SendMessage("OnHit", lastHit, SendMessageOptions.DontRequireReceiver);

            return resolveCollision(prevPos, lastHit.point, normal, 0.5f, 0.5f, timestep, extraForce);
        }

        /// <summary>
        /// Rewinds to the newest saved state no later than the newest state time minus offset, and
        /// restores its velocity and spin. The leftover gap is added to offset, and shot times and
        /// goalETA are pushed later by that total. Example: target 4.96 with a state at 4.95 gives
        /// error 0.01, and the times shift 0.06 for an offset of 0.05. Fails if physics is off or
        /// no state is old enough.
        /// </summary>
        public bool Rollback(float offset, out float error)
        {
            error = 0.0f;
            if (!physicsEnabled)
                return false;

            float targetTime = states[stateIndex].time - offset; 
            for(int i = 1; i < kStatesCount; ++i)
            {
                int idx = (stateIndex + kStatesCount - i) % kStatesCount;
                if(states[idx].time <= targetTime)
                {
                    stateIndex = idx;
                    velocity = states[idx].velocity;
                    angularVelocity = states[idx].angularVelocity;
                    error = targetTime - states[idx].time;
                    offset += error;
                    goalETA += offset;
                    startShotTime += offset;
                    endShotTime += offset;
                    return true;                                       
                }
            }

            return false;
        }
        

        private void Update()
        {
            float deltaTime = TimeManager.deltaTime;
            float time = TimeManager.time;
            // Decremented before the pause check, so the countdown runs down during a pause.
            disableTime -= deltaTime;

            if (Time.timeScale < Mathf.Epsilon)
                return;

            // Simulates while physics is on or the countdown runs, but never before the shot's
            // start time.
            if (!physicsEnabled && disableTime <= 0f || time < startShotTime)
                return;

            accumulator += deltaTime * timeMultiplier;
            move(ref accumulator);

            // Notifies the crossbar manager every frame after the flight time ends. The final
            // bookkeeping happens once, because it turns physics off.
            if (time > endShotTime)
            {
                Manager<CrossbarChallengeManager>.Get().OnFlyingTimeEnded();

                // Grace period after the flight before settling: 1 s for penalties and the keeper
                // mini-game, 0.74 s for coin shots without a target hit and the add-targets
                // mini-game, otherwise 0.765 s. The later check overrides the earlier one.
                float normalFinalTime = 0.765f;
                if (stateData.gameType == GameplayManager.GameType.PenaltyKicks || 
                    (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
                {
                    normalFinalTime = 1f;
                }
                if ((!hasHitTarget && stateData.gameType == GameplayManager.GameType.CoinsAndDiamonds) ||
                      (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.AddTargets))
                {
                    normalFinalTime = 0.74f;
                }

                if (time > endShotTime + normalFinalTime && physicsEnabled)
                {
                    Manager<CrossbarChallengeManager>.Get().OnShotEnd();

                    if (!isGoal)
                    {
                        playerStats.AddGoalMiss();
                    }

                    //if not hit the target at all, count as miss for analytics
                    if (!hasHitTarget)
                    {
                        SoccerAnalyticsEvents.Instance.OnMatchTargetMiss(isPlayerBall);

                        playerStats.AddTargetMiss();

                        //remove fire ring bonus if it's not hit
                        bonuses.SetThunderBonus(false, bonuses.thunderBonus);

                        if (stateData.gameType == GameplayManager.GameType.MiniGame &&
                            stateData.miniGameData.minigameType == GameplayManager.MiniGameType.AddTargets && stateData.miniGameData.useLifesLimit)
                        {
                            UIRoot.Instance.IngamePage.UpdateLifes(-1);
                            UIRoot.Instance.IngamePage.ShowGeneralNotice(isGoal ? "ingame_miss" : "ingame_out", UIIngamePage.GeneralNoticeTypes.Negative, 1.0f);
                        }
                    }

                    if (!hasHitCrossbar && stateData.gameType == GameplayManager.GameType.MiniGame &&
                    stateData.miniGameData.minigameType == GameplayManager.MiniGameType.Crossbar && stateData.miniGameData.useLifesLimit)
                    {
                        UIRoot.Instance.IngamePage.UpdateLifes(-1);
                    }

                    trail.time = 0.0f;



                    //Send result
                    disableTime = 2f;
                    bool sendTurnEnd = stateData.gameType == GameplayManager.GameType.PenaltyKicks || stateData.gameType == GameplayManager.GameType.CoinsAndDiamonds ||
                        (stateData.gameType == GameplayManager.GameType.CoinsAndDiamonds && GameManager.BotEnabled);

                    if (!shotOutcomeSent && ServerConnection.Instance != null && !stateData.isPractice && sendTurnEnd)
                    {
                        ServerConnection.Instance.SendShotOutcome(false, false, false, false, !isPlayerBall);
                        shotOutcomeSent = true;
                    }

                    if (ServerConnection.Instance != null && !stateData.isPractice && stateData.gameType == GameplayManager.GameType.PenaltyKicks && physicsEnabled)
                    {
                        if (!isGoal)
                        {
                            ServerConnection.Instance.SendEndTurn(GameManager.EndTurnReason.Out, !isPlayerBall);
                        }
                        else
                        {
                            ServerConnection.Instance.SendEndTurn(GameManager.EndTurnReason.Score, !isPlayerBall);
                        }
                    }

                    if (isPlayerBall && physicsEnabled && stateData.gameType != GameplayManager.GameType.MiniGame && stateData.isPractice == false)
                    {
                        SendShotAchievementEvent();
                    }

                    physicsEnabled = false;
                }
            }

            updateGraphics(time);

            // For the opponent ball in penalty kicks after a save, the trail colour moves toward
            // trailColor2 by a share of the gap that scales with frame time.
            if (!isPlayerBall && gkCollided && stateData.gameType == GameplayManager.GameType.PenaltyKicks)
            {
                trailCurrentColor = Color.Lerp(trailCurrentColor, trailColor2, Time.deltaTime * 1.25f);
                trailMaterial.SetColor("_TintColor", trailCurrentColor);
            }
        }

        /// <summary>
        /// Sends one achievement event describing the finished shot. Goal-based modes report 1 or 0
        /// and -1 for the target fields. Other modes report the target part and type, or -1 when no
        /// target was hit this shot.
        /// </summary>
        private void SendShotAchievementEvent()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("tierMode", (int)GameManager.Instance.CurrentGameplay);
            parameters.Add("thunder", stateData.ballBonus.thunderBonus);
            parameters.Add("lucky", stateData.ballBonus.goldBonus);
            parameters.Add("speed", lastHit.lastShotData.speed);
            parameters.Add("strength", lastHit.lastShotData.strength);
            parameters.Add("lateral", lastHit.lastShotData.lateralForce.magnitude);
            parameters.Add("directShot", lastHit.lastShotData.directShot);
            parameters.Add("distance", (int)lastHit.lastShotData.distance);
            parameters.Add("positionIndex", lastHit.lastShotData.positionIndex);
            parameters.Add("topPost", topPost);
            parameters.Add("pole", pole);
            parameters.Add("isSpecial", lastHit.lastShotData.isSpecial);
            parameters.Add("wallHit", wallCollided);
            parameters.Add("keept", gkCollided);
            parameters.Add("out", isOut);
            // When no current ball is known, the fixed id 5000 and the common category are used.
            parameters.Add("ballId", (Manager<BallsManager>.Get().CurrentBall != null) ? Manager<BallsManager>.Get().CurrentBall.BallData.id: 5000);
            parameters.Add("ballCategory", (Manager<BallsManager>.Get().CurrentBall != null) ? Manager<BallsManager>.Get().CurrentBall.BallData.category: BallJsonData.BallCategory.common);

            if (stateData.gameType == GameplayManager.GameType.PenaltyKicks || (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == GameplayManager.MiniGameType.Goalkeeper))
            {
                parameters.Add("result", (isGoal) ? 1 : 0);
                parameters.Add("targetType", -1);
                parameters.Add("targetMoving", -1);
            }
            else
            {
                parameters.Add("result", (lastTargetHitData.id == -1) ? -1 : (int)lastTargetHitData.part);
                parameters.Add("targetType", (lastTargetHitData.id == -1) ? -1 : (int)lastTargetHitData.target.targetType);

                if ((lastTargetHitData.target as PlaceableTargetBase) != null && lastTargetHitData.id != -1 && lastTargetHitData.movingTarget == true)
                {
                    parameters.Add("targetMoving", true);
                }
                else
                {
                    parameters.Add("targetMoving", false);
                }
            }

            AchievementsManager.Instance.AchievementEvent<shot>(parameters);
        }

    }
}
