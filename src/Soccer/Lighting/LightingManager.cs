/*
 * Drives one scene light and the global RenderSettings through a state machine keyed by
 * LightStates. Awake registers one handler set per state and starts in None. SetState switches
 * states from outside. Update advances the machine every frame. Entry handlers set rotation,
 * intensity, shadows, ambient light and fog, and some states restore values on exit. The two lerp
 * states blend toward their targets over a short time window.
 */
using UnityEngine;
using DALTETEC.Core;

namespace Soccer.Lighting
{
	public class LightingManager : MonoBehaviour
	{
		[HideInInspector]
		public Light light;

		/// <summary>
		/// Handlers receive the manager and the time from TimeManager's master source, which drives
		/// the enter timestamps and the lerp windows.
		/// </summary>
		private FSMObject<LightingManager, LightStates> lightFsm;

		public static LightingManager Instance { get; private set; }
		private Vector3 initialEuler;

		void onNoneStateEnter(LightingManager current, float time)
		{
			// Restores the rotation captured in Awake and turns shadows off.
			transform.eulerAngles = initialEuler;
			light.shadows = LightShadows.None;
		}

		private void onGoalkeeperStateEnter(LightingManager current, float time)
		{
			// Follows the camera, keeping the light's yaw 60 degrees past the camera's yaw.
			transform.eulerAngles = new Vector3(38, global::Soccer.Cameras.CameraManager.Instance.cam.transform.eulerAngles.y + 60, 2.6619f); //2.6619
		}

		private void onStrikerStateEnter(LightingManager current, float time)
		{
			transform.eulerAngles = new Vector3(50, 155, 2.6619f);
		}

		private void onBagsStateEnter(LightingManager current, float time)
		{
			transform.eulerAngles = new Vector3(-1.081f, 331.76f, 0);
			light.intensity = 1.2f;
			light.shadowStrength = 0.75f;
			// Soft shadows only when the device performance mark is at least 1; the same rule is
			// used in both 3D scene states.
			light.shadows = Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark() < 1 ? LightShadows.None : LightShadows.Soft;
		}

		private void onBagsStateExit(LightingManager current, float time)
		{
			// Resets the values changed by the bags state; rotation is left as it was.
			light.intensity = 1;
			light.shadowStrength = 0.252f;
			light.shadows = LightShadows.None;
		}

		private void onCupRewardStateEnter(LightingManager current, float time)
		{
			transform.eulerAngles = new Vector3(-1.081f, 331.76f, 0);
			light.intensity = 1;
			RenderSettings.ambientIntensity = 0.5f;
			RenderSettings.ambientLight = new Color(0.5f,0.5f,0.5f);
		}

		private float cupPresenStartTime;

		private void onCupPresentationStateEnter(LightingManager current, float time)
		{
			cupPresenStartTime = time;
		}

		private void onCupPresentationStateExec(LightingManager current, float time)
		{
			// Blends only from 0.1 s after entry until about 0.87 s, when the factor passes 1.
			// Each frame lerps from the current value, so the values approach the targets faster
			// than linearly.
			float lerpFactor = (time - cupPresenStartTime - 0.1f) * 1.3f;
			if (lerpFactor > 1 || lerpFactor < 0)
				return;

			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(new Vector3(3.871f, -13.784f, 1.933f)), lerpFactor);
			light.intensity = Mathf.Lerp(light.intensity, 1f, lerpFactor);
			RenderSettings.ambientIntensity = Mathf.Lerp(RenderSettings.ambientIntensity, 0.5f, lerpFactor);
			RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, new Color(0.5f, 0.5f, 0.5f), lerpFactor);
		}

		private void onCareerStateEnter(LightingManager current, float time)
		{
			transform.eulerAngles = new Vector3(50, 155, 0);
			light.intensity = 1.1f;
			RenderSettings.ambientIntensity = 1f;
			RenderSettings.ambientLight = new Color(0.8f, 0.89f,1f);
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
			RenderSettings.fog = true;
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogColor = new Color(0.45f, 0.74f, 0.97f);
			RenderSettings.fogStartDistance = 140; 
			RenderSettings.fogEndDistance = 350;
		}

		/// <summary>
		/// Only intensity and fog are reset; ambient and fog settings remain.
		/// </summary>
		private void onCareerStateExit(LightingManager current, float time)
		{
			light.intensity = 1;
			RenderSettings.fog = false;
		}

		private void onScene3DStateEnter(LightingManager current, float time)
		{
			transform.eulerAngles = new Vector3(33, 147, 2.3f);
			light.intensity = 1.45f;
			light.color = Color.white;
			light.shadows = Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark() < 1 ? LightShadows.None : LightShadows.Soft; 
			RenderSettings.ambientLight = new Color(0.38f, 0.38f, 0.38f);
			RenderSettings.ambientIntensity = 0.38f;
			StageGraphicManager.Instance.SetupOffgameAmbientLight();
		}

		private void onScene3DStateExit(LightingManager current, float time)
		{
			light.intensity = 1;
			RenderSettings.fog = false;
			light.shadows = LightShadows.None;
		}

		private float scene3dLerp;

		private void onScene3DLerpStateEnter(LightingManager current, float time)
		{
			scene3dLerp = time;
			light.color = Color.white;
			light.shadows = Manager<DevicePerformanceEvaluator>.Get().GetPerformanceMark() < 1 ? LightShadows.None : LightShadows.Soft;
		}

		private void onScene3DLerpStateUpdate(LightingManager current, float time)
		{
			// The factor reaches 1 about 0.67 s after entry, after which the blend stops.
			float lerpFactor = (time - scene3dLerp) * 1.5f;
			if (lerpFactor > 1 || lerpFactor < 0)
				return;

			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(new Vector3(33, 147, 2.3f)), lerpFactor);
			light.intensity = Mathf.Lerp(light.intensity, 1.45f, lerpFactor);
			RenderSettings.ambientIntensity = Mathf.Lerp(RenderSettings.ambientIntensity, 0.38f, lerpFactor);
			RenderSettings.ambientLight = Color.Lerp(RenderSettings.ambientLight, new Color(0.38f, 0.38f, 0.38f), lerpFactor);
		}

		private void onRewardStateEnter(LightingManager current, float time)
		{
			transform.eulerAngles = new Vector3(50, 155, 2.662f);
		}

		private void nullVoid(LightingManager current, float time)
		{
		
		}

		private void Awake()
		{
			// fist assign the light component
			light = GetComponent<Light>();
			// Captured before any state runs, so the None state can restore this rotation.
			initialEuler = transform.eulerAngles;

			// creates our state machine
			lightFsm = new FSMObject<LightingManager, LightStates>();
			lightFsm.timeSource = TimeManager.Instance.MasterSource;
			// Each state gets its enter handler first, its per-frame handler second where it has
			// one, and its exit handler last; nullVoid fills unused slots.
			lightFsm.AddState(LightStates.None, onNoneStateEnter, nullVoid, nullVoid, nullVoid);
			lightFsm.AddState(LightStates.Goalkeeper, onGoalkeeperStateEnter, nullVoid, nullVoid, nullVoid);
			lightFsm.AddState(LightStates.Striker, onStrikerStateEnter, nullVoid, nullVoid, nullVoid);
			lightFsm.AddState(LightStates.Bags, onBagsStateEnter, nullVoid, nullVoid, onBagsStateExit);
			lightFsm.AddState(LightStates.CupPresentation, onCupPresentationStateEnter, onCupPresentationStateExec, nullVoid, nullVoid);
			lightFsm.AddState(LightStates.CupReward, onCupRewardStateEnter, nullVoid, nullVoid, nullVoid);
			lightFsm.AddState(LightStates.Career, onCareerStateEnter, nullVoid, nullVoid, onCareerStateExit);
			lightFsm.AddState(LightStates.Scene3D, onScene3DStateEnter, nullVoid, nullVoid, onScene3DStateExit);
			lightFsm.AddState(LightStates.Scene3DLerp, onScene3DLerpStateEnter, onScene3DLerpStateUpdate, nullVoid, nullVoid);
			lightFsm.AddState(LightStates.Reward, onRewardStateEnter, nullVoid, nullVoid, nullVoid);

			lightFsm.State = LightStates.None;
			Instance = this;
		}

		private void Update()
		{
			lightFsm.Update();
		}

		public void SetState(LightStates currentState)
		{
			lightFsm.State = currentState;
		}
	}
}
