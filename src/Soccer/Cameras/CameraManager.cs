/*
 * Drives the gameplay camera through a state machine keyed by CamStates. Awake registers the
 * handlers for each state, takes the Camera, Animation and CameraShake from the same object, and
 * picks a field-of-view set for the screen's aspect ratio; Init then hands over the match state
 * and both balls. Prepare states place the camera once, follow states steer it every frame, and
 * cutscene states set fixed poses. Update restores the unshaken position, runs the machine, stores
 * the result and only then adds the shake offset, so the shake never builds up in the tracked
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DALTETEC.Data;
using Soccer.Ball;
using Soccer.Goalkeeper;
using Soccer.Player;
using DALTETEC.Core;

namespace Soccer.Cameras 
{
    public class CameraManager : MonoBehaviour
    {
		/// <summary>
		/// Each Awake overwrites this, so the most recently woken instance is the one reachable
		/// here.
		/// </summary>
		public static CameraManager Instance = null;

        /// <summary>
        /// Awake sorts this ascending by startFromAspectRatio, and ChooseCamFovSet depends on that
        /// order.
        /// </summary>
        [SerializeField] List<CamFovByAspectRatio> camFovByAspectRatios;

        [NonSerialized] public Camera cam;
        [NonSerialized] public CameraShake shake;
        

        protected FSMObject<CameraManager, CamStates> camFsm;
        protected GameplayManager.StateData stateData;

        protected Animation anim;

        protected BallPhysics otherBall;
        protected BallPhysics ball;

        protected float stateEnterTime;
        protected float stateExitTime;

        protected Vector3 startPos;
        /// <summary>
        /// Camera position without the shake offset; Update puts it back before the machine runs,
        /// so steering works from the clean pose.
        /// </summary>
        protected Vector3 prevPos;

        protected GoalkeeperCamConfig gkCamConfig;
        protected StrikerCamConfig strikerCamConfig;

        protected CamFovByAspectRatio myCamFov;

        void Awake()
        {
            Instance = this;

            camFsm = new FSMObject<CameraManager, CamStates>();
            camFsm.timeSource = TimeManager.Instance.MasterSource;
            camFsm.AddState(CamStates.None, null, null, null, null);
            camFsm.AddState(CamStates.BagCutscene, onBagCutsceneEnter, nullAction, nullAction, onBagCutsceneExit);
            camFsm.AddState(CamStates.FinishGameCutscene, onFinishGameCutsceneEnter, nullAction, nullAction, nullAction);
            camFsm.AddState(CamStates.PrepareStriker, onPrepareStrikerEnter, nullAction, nullAction, nullAction);
            camFsm.AddState(CamStates.PrepareStrikerReplay, onPrepareStrikerReplayEnter, nullAction, nullAction, nullAction);
            camFsm.AddState(CamStates.PrepareGoalkeeper, onPrepareGoalkeeperEnter, nullAction, nullAction, nullAction);
            camFsm.AddState(CamStates.StrikerBallFollow, nullAction, onStrikerBallFollowExec, nullAction, nullAction);
            camFsm.AddState(CamStates.StrikerBallReplayFollow, nullAction, onStrikerBallReplayFollowExec, nullAction, nullAction);
            camFsm.AddState(CamStates.GoalkeeperBallFollow, nullAction, onGoalkeeperBallFollowExec, nullAction, nullAction);
            camFsm.AddState(CamStates.SpecialEventReward, onSpecialEventRewardEnter, nullAction, nullAction, onSpecialEventRewardExit);
            // While the state is None, Update only records the position and ticks the machine, and
            // applies no shake.
            camFsm.State = CamStates.None;

            anim = GetComponent<Animation>();
            cam = GetComponent<Camera>();
            shake = GetComponent<CameraShake>();

            // goalkeeper camera data
            gkCamConfig = new GoalkeeperCamConfig(-19.9f, 2, 10, 55f, 1.3f, 0.85f, 0.25f);
            
            // aspect ratio list
            if (camFovByAspectRatios != null)
                camFovByAspectRatios = camFovByAspectRatios.OrderBy(p => p.startFromAspectRatio).ToList();

            // Must come after the GetComponent calls, because it reads cam.aspect.
            SelectCamFovSet();
        }

        /// <summary>
        /// Must run before entering any state that reads stateData, ball or otherBall.
        /// </summary>
        public void Init(GameplayManager.StateData state)
        {
            stateData = state;
            ball = stateData.ballPhysics;
            otherBall = stateData.otherBallPhysics;
        }

        /// <summary>
        /// Returns the first set whose startFromAspectRatio is at least the given ratio, or the
        /// last set when the ratio is above all of them. With thresholds 1.5, 1.8 and 2.2, a 1.78
        /// screen gets the 1.8 set and a 2.4 screen gets the 2.2 set. A null or empty list gives
        /// null.
        /// </summary>
        public CamFovByAspectRatio ChooseCamFovSet(float aspectRatio)
        {
            if (camFovByAspectRatios != null)
            {
                for (int i = 0; i < camFovByAspectRatios.Count; i++)
                {
                    if (aspectRatio <= camFovByAspectRatios[i].startFromAspectRatio || i == camFovByAspectRatios.Count - 1)
                        return camFovByAspectRatios[i];
                }
            }
            return null;
        }

        private void SelectCamFovSet()
        {
            myCamFov = ChooseCamFovSet(cam.aspect);
            
            if (myCamFov == null)
            {
                myCamFov = new CamFovByAspectRatio();

                myCamFov.shootingRaceFovSet.logicalFov = myCamFov.shootingRaceFovSet.graphicalFov = 52f;
                
                myCamFov.freeKicksFovSet.logicalFov = myCamFov.freeKicksFovSet.graphicalFov = 51f;

                myCamFov.perfectTouchLengths.near = 1.47f;
                myCamFov.perfectTouchLengths.med = 1.535f;
                myCamFov.perfectTouchLengths.far = 1.633f;
            }
        }

        public CamFovByAspectRatio GetCurrentCamFovData()
        {
            return myCamFov;
        }

		//====================================================================
		// bag enter cutscene
		void onBagCutsceneEnter(CameraManager camera, float time)
		{
			anim.Play("OpenBagCamera@");
		}

		void onBagCutsceneExit(CameraManager camera, float time)
		{

		}

        void onSpecialEventRewardEnter(CameraManager camera, float time)
        {
            // Nothing skips clearing, so what is already drawn stays behind this camera's output
            // until the exit handler brings back colour clearing.
            cam.clearFlags = CameraClearFlags.Nothing;
            cam.fieldOfView = 40;
            shake.ResetShake();
            cam.transform.position = new Vector3(0f, 0.52f, -0.83f);
            cam.transform.eulerAngles = new Vector3(346f, 0f, 0f);
        }

        void onSpecialEventRewardExit(CameraManager camera, float time)
        {
            cam.clearFlags = CameraClearFlags.Color;
        }
        
		//====================================================================
		// final game cutscene
		void onFinishGameCutsceneEnter(CameraManager camera, float time)
		{
            cam.fieldOfView = 40;
            transform.position = new Vector3(0, 8, 25);
            transform.rotation = Quaternion.Euler(new Vector3(15, 180f, 0));
            // Switching to None at once stops Update from restoring prevPos or adding shake, so
            // the camera holds this pose.
            camFsm.State = CamStates.None;
		}

        //====================================================================
        // striker prepare states
        void onPrepareStrikerEnter(CameraManager camera, float time)
        {
            Vector3 camOffset, camTarget;
            
            if (stateData.gameType == GameplayManager.GameType.PenaltyKicks)
            {
                // The graphical FOV goes to the camera and is saved for the replay; the logical
                // FOV only feeds the placement maths.
                cam.fieldOfView = strikerCamConfig.camFov = myCamFov.freeKicksFovSet.graphicalFov;

                CameraUtils.GetBallOffsetAndTarget((Soccer.PK_cameraDistance), (Soccer.PK_cameraBallScreenY), (Soccer.PK_cameraAngle),
                    myCamFov.freeKicksFovSet.logicalFov, 
                    out camOffset, out camTarget);
            }
            else
            {
                cam.fieldOfView = strikerCamConfig.camFov = myCamFov.shootingRaceFovSet.graphicalFov;
                CameraUtils.GetBallOffsetAndTarget((stateData.useStriker ? Soccer.cameraDistanceWithStriker : Soccer.cameraDistance), (Soccer.cameraBallScreenY), (Soccer.cameraAngle),
                    myCamFov.shootingRaceFovSet.logicalFov, 
                    out camOffset, out camTarget);
            }

            if (stateData.gameType == GameplayManager.GameType.MiniGame && stateData.miniGameType == MiniGameManager.MiniGameType.Flags)
            {
                // With wind, the offset moves 0.3 further along local -z, which ends up behind the
                // ball once rotated into the shot direction.
                if (stateData.miniGameData.useWind)
                    camOffset -= Vector3.forward * 0.3f;
            }

            // Lifting by 0.126, the radius later passed to ProjectSphere, aims at the ball's
            // centre instead of its ground point.
            Vector3 startPos = stateData.playerShots.startPosition + Vector3.up * 0.126f;
            Quaternion rot = Quaternion.LookRotation(stateData.playerShots.direction, Vector3.up);
            camOffset = startPos + rot * camOffset;
            camTarget = startPos + rot * camTarget;

            // Setting prevPos as well stops Update from moving the camera back to its previous
            // pose.
            transform.position = this.prevPos = camOffset;
            transform.LookAt(camTarget, Vector3.up);

            // The ball's on-screen area from this first pose is the size that
            // updateCameraInShotStriker then keeps constant by changing the FOV.
            strikerCamConfig.ballScreenArea = CameraUtils.ProjectSphere(startPos, 0.126f, cam);
            strikerCamConfig.camVelocity = Vector2.zero;
            strikerCamConfig.camFovVelociy = 0f;
            shake.ResetShake();
        }

        void onPrepareStrikerReplayEnter(CameraManager camera, float time)
        {
            // Reuses the FOV saved by onPrepareStrikerEnter, so that state must have run first for
            // this value to mean anything.
            cam.fieldOfView = strikerCamConfig.camFov;

            // set new random position offset
            Vector3 posOffset, localTargetOffset;
            CameraUtils.GetRandomReplayConfig(out posOffset, out localTargetOffset);

            Vector3 startPos = stateData.playerShots.startPosition + Vector3.up * 0.126f;
            Quaternion rot = Quaternion.LookRotation(stateData.playerShots.direction, Vector3.up);
            posOffset = startPos + rot * posOffset;
            localTargetOffset = rot * localTargetOffset;

            transform.position = this.prevPos = posOffset;

            Vector3 ballWorldPos = stateData.ballPhysics.transform.position;
            transform.LookAt(startPos + localTargetOffset, Vector3.up);

            // Measured after LookAt, so the reference area matches the random replay viewpoint.
            strikerCamConfig.ballScreenArea = CameraUtils.ProjectSphere(startPos, 0.126f, cam);
            strikerCamConfig.camVelocity = Vector2.zero;
            strikerCamConfig.camFovVelociy = 0f;
            shake.ResetShake();
        }

		void onPrepareGoalkeeperEnter(CameraManager camera, float time)
		{
            cam.fieldOfView = gkCamConfig.camFovValue;

            Vector3 gkPos = stateData.goalkeeper.GKCenter;

            // sharedMaterial changes the material asset itself, so every renderer that uses it
            // gets the new back alpha.
            stateData.goalNet.GetComponent<Renderer>().sharedMaterial.SetFloat("_AlphaBack",  gkCamConfig.netAlpha);

            // Index 0 uses the centre displacement and pulls both the camera and its look point in
            // by fixed amounts; index 2 shifts to one side, and any other index shifts to the
            // opposite side.
            if (stateData.otherPlayerShots.ShotStartPosition.index == 0)
            {
                gkCamConfig.displace = new Vector3(gkCamConfig.centerPosDisplace, 0f, 0f);
                // dir points from the displaced shot start towards the goalkeeper; the camera sits
                // back along it and is raised by camPosUp.
                Vector3 dir = (gkPos - stateData.otherPlayerShots.startPosition - gkCamConfig.displace).normalized;
                transform.position = stateData.otherPlayerShots.startPosition + gkCamConfig.displace - dir * (gkCamConfig.camPosDir + -0.55f) + Vector3.up * gkCamConfig.camPosUp;
                transform.LookAt(gkPos - dir * (gkCamConfig.camLookDir -1.4f));
            }
            else
            {
                gkCamConfig.displace = new Vector3(stateData.otherPlayerShots.ShotStartPosition.index == 2 ? gkCamConfig.sidePosDisplace : -gkCamConfig.sidePosDisplace, 0f, 0f);
                Vector3 dir = (gkPos - stateData.otherPlayerShots.startPosition - gkCamConfig.displace).normalized;
                transform.position = stateData.otherPlayerShots.startPosition + gkCamConfig.displace - dir * gkCamConfig.camPosDir + Vector3.up * gkCamConfig.camPosUp;
                transform.LookAt(gkPos - dir * (gkCamConfig.camLookDir));
            }

			// Both the field and prevPos record the placed pose, so Update's restore keeps it.
			prevPos = startPos = transform.position;
			shake.ResetShake ();
        }

        void  onStrikerBallFollowExec(CameraManager camera, float time)
        {
            float dt = TimeManager.deltaTime;

			if (Soccer.moveCamera) 
			{
				if (ball.shouldUpdateCamera) {
					updateCameraInShotStriker (stateData, false);
				} else 
				{
					// With tracking off, the sideways and vertical drift slows by 4 units/s every
					// second, so a velocity of 2 stops after half a second.
					strikerCamConfig.camVelocity = Vector2.MoveTowards(strikerCamConfig.camVelocity, Vector3.zero, 4f * dt);
					transform.position += (transform.right * strikerCamConfig.camVelocity.x + transform.up * strikerCamConfig.camVelocity.y) * dt;

					// The FOV keeps changing at its last rate while that rate decays by 40
					// degrees/s every second; penalty kicks apply only 85% of it.
					strikerCamConfig.camFovVelociy = Mathf.MoveTowards(strikerCamConfig.camFovVelociy, 0f, 40f * dt);

					float camFovCoef = 1f;

					if (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks)
					{
						camFovCoef = 0.85f;
					}

					cam.fieldOfView += strikerCamConfig.camFovVelociy * dt * camFovCoef;
				}
			}
        }

        private void  onStrikerBallReplayFollowExec(CameraManager camera, float time)
        {
			float dt = TimeManager.deltaTime;

			// Repeats Update's restore, track, store and shake sequence from inside the replay
			// follow state.
			transform.position = this.prevPos;
			if (Soccer.moveCamera) 
			{
				if (stateData.ballPhysics.shouldUpdateCamera)
					updateCameraInShotStriker (stateData, true);
			}
			prevPos = transform.position;
			transform.position += transform.TransformVector (shake.GetNoiseOffset());
			shake.UpdateShake (dt);
        }

        private void  onGoalkeeperBallFollowExec(CameraManager camera, float time)
        {
			// The camera stays still until the incoming ball is simulated and flagged for camera
			// tracking.
			if (!otherBall.physicsEnabled || !otherBall.shouldUpdateCamera)
				return;

			Vector3 pt = cam.WorldToViewportPoint (otherBall.transform.position);
			float dist = Vector3.Distance (transform.position, otherBall.shots.startPosition);
			// Dividing the side displacement by the distance to the shot start adjusts the ball's
			// viewport x for the offset camera position.
			float x = pt.x + gkCamConfig.displace.x / dist;

            float goalkeeperDistance = (stateData.goalkeeper.GKGraphics.position - cam.transform.position).magnitude;
            // When closer than 4.31 to the goalkeeper, the camera backs off horizontally at 1.23
            // units per second.
            if(goalkeeperDistance < 4.31f)
            {
                Vector3 dir = transform.forward;
                dir.y = 0;
                transform.position += dir.normalized * -1.23f * TimeManager.deltaTime;
            }
            // Yaw grows with how far the ball is from the screen centre and is not scaled by time:
            // x at 0.6 turns the camera 2 degrees each frame.
            transform.Rotate(Vector3.up, (x - 0.5f) * 20, Space.Self);
        }

        private void nullAction(CameraManager camera, float time)
        { }
        //==============================================================
        private void updateCameraInShotStriker(GameplayManager.StateData data, bool isReplay)
        {
            float dt = TimeManager.deltaTime;
            // A zero frame time would make delta / dt below a division by zero.
            if (dt < Mathf.Epsilon) return;

			Vector3 ballWorldPos = data.ballPhysics.transform.position;

			float fov = cam.fieldOfView;

            // The FOV at which the ball's projected area equals the area recorded on entry, which
            // keeps its apparent size steady as it flies.
            float projFov = CameraUtils.GetFov(ballWorldPos, 0.126f, cam, strikerCamConfig.ballScreenArea);

			// Used below as SmoothDamp's maximum speed in degrees per second: strength 0.5 gives
			// 25, a Mid shot 28, and a live penalty kick 26.04.
			float FOVsmootingTime = Mathf.Lerp (20f, 30f, data.playerShots.lastShot.strength);
			PlayerShots.Distance shotDistance = data.playerShots.GetCurrentDistance ();
			switch (shotDistance)
			{
			case PlayerShots.Distance.Near:
				FOVsmootingTime *= 1f;
                break;
			case PlayerShots.Distance.Mid:
				FOVsmootingTime *= 1.12f;
				if (data.gameType == GameplayManager.GameType.PenaltyKicks && !isReplay)
					FOVsmootingTime *= 0.93f;
                break;
            case PlayerShots.Distance.Far:
                FOVsmootingTime *= 1.135f;
                break;
			}

            // The 23-degree floor stops the zoom from narrowing further once the ball is far away.
            projFov = Mathf.Max(projFov, 23f);

            fov = Mathf.SmoothDamp(fov, projFov, ref strikerCamConfig.camFovVelociy, 0.2f, FOVsmootingTime, dt);
            cam.fieldOfView = fov;
            
			Vector3 viewPt = cam.WorldToViewportPoint(ballWorldPos);

            float depth = viewPt.z;
            // The half-angle tangents turn a viewport fraction at the ball's depth into a sideways
            // distance in world units.
            float focalLengthY = Mathf.Tan(Mathf.Deg2Rad * fov * 0.5f);
			float focalLengthX = focalLengthY * cam.aspect;

			float lerpSpeed = 32.0f * dt;
			float lerpSlowSpeed = 8f * dt;

			float dx = 0f;
			float dy = 0f;

			// The band from 0.4 to 0.6 is a dead zone. Between 0.2 and 0.4, the gap to 0.4 is
			// corrected slowly; beyond 0.2, only the part past 0.2 is corrected, at four times the
			// gain. At dt 0.02, x at 0.3 gives dx of -0.016 and x at 0.1 gives -0.064.
			if (viewPt.x < 0.2f)
				dx -= (0.2f - viewPt.x) * lerpSpeed;
			else if (viewPt.x < 0.4f)
				dx -= (0.4f - viewPt.x) * lerpSlowSpeed;

			else if (viewPt.x > 0.8f)
				dx += (viewPt.x - 0.8f) * lerpSpeed;
			else if (viewPt.x > 0.6f)
				dx += (viewPt.x - 0.6f) * lerpSlowSpeed;

			// Replays keep only a tenth of the sideways correction and instead turn towards the
			// ball at the end.
			if (isReplay)
				dx *= 0.1f;

			Vector2 delta = new Vector2(dx * depth * focalLengthX, dy * depth * focalLengthY);
			Vector2 wantedVelocity = delta / dt;
			// dy stays zero, so vertical motion comes only from this fixed upward rise for each
			// shot distance.
			switch (shotDistance) 
			{

			case PlayerShots.Distance.Near:
				wantedVelocity.y = 2f;
				break;
			case PlayerShots.Distance.Mid:
				wantedVelocity.y = 1.9f;
				break;
			case PlayerShots.Distance.Far:
                wantedVelocity.y = 2f;
                break;
			}

			strikerCamConfig.camVelocity = Vector2.MoveTowards(strikerCamConfig.camVelocity, wantedVelocity, 12.0f * dt);
			transform.position += (transform.right * strikerCamConfig.camVelocity.x + transform.up * strikerCamConfig.camVelocity.y) * dt;

            if (isReplay)
            {
                // manual look at ball
                Quaternion targetDirection = Quaternion.LookRotation(ballWorldPos - transform.position);
                // Uses Unity's Time.deltaTime instead of TimeManager, so this turn follows the
                // engine clock.
                transform.rotation = Quaternion.Slerp(transform.rotation, targetDirection, Time.deltaTime * 11.5f);
            }
        }
		//--------------------------------------------------------------------
		public void SetState(CamStates state)
		{
			camFsm.State = state;
		}
		void Update ()
		{
            // While an Animation clip plays, restore and shake are skipped and only the position
            // is recorded.
            if (camFsm.State != CamStates.None && !anim.isPlaying)
            {
				transform.position = prevPos;
				camFsm.Update ();

				prevPos = transform.position;
				transform.position += transform.TransformVector(shake.GetNoiseOffset());
				shake.UpdateShake (TimeManager.deltaTime);
            }
			else
            {
                prevPos = transform.position;
                camFsm.Update();
            }
		}
	}
}
