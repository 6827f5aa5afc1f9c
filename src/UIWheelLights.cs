/*
 * Drives a ring of light objects in timed patterns: one light stepping round the ring, two groups
 * flashing in turn, or all flashing together. Each Start method sets the pattern and its timing,
 * and Update fires lights once stepTime has passed since lightOnTimer. Firing a light reactivates
 * it and arms its DisableAfterTimeout for 0.1 s, so lights flash briefly rather than stay lit.
 * totLights is read once in Awake, so lights added later are ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using DALTETEC.Core;

public class UIWheelLights : MonoBehaviour {
	public enum EffectType {
		NONE			= 0,
		CIRCULAR		= 1,
		BLINK_ALTERNATE	= 2,
		BLINK_ALL		= 3,
		TURN_ON_ALL		= 4,
	}
	
	public List<GameObject> lights;
	
	private EffectType currentEffectType;
	
	private int totLights;
	private int currentLightId;
	
	private float lightOnTimer;
	private float stepTime;
	
	private bool blink1Center;
	
	public void Reset() {
		currentEffectType 	= EffectType.NONE;
		for(int i = 0; i < totLights; i++) {
			lights[i].SetActive(false);
		}
	}
	
	public void StartCircularEffect(float nextLightStepTime) {
		Reset();
		currentEffectType	= EffectType.CIRCULAR;
		stepTime			= nextLightStepTime;
		// A -1 timer makes the first Update fire at once, and id -1 makes index 0 the first light
		// lit.
		lightOnTimer 		= -1;
		currentLightId 		= -1;
	}
	
	public void StartBlinkAlternateEffect(float nextLightStepTime) {
		Reset();
		currentEffectType	= EffectType.BLINK_ALTERNATE;
		stepTime			= nextLightStepTime;
		// Backdating the timer by 70% of stepTime brings the first flash 0.3·stepTime after the
		// start.
		lightOnTimer 		= TimeManager.time - (stepTime * 0.7f);
		
		blink1Center = true;
	}
	
	public void StartBlinkAllEffect(float nextLightStepTime) {
		Reset();
		currentEffectType	= EffectType.BLINK_ALL;
		stepTime			= nextLightStepTime;
		lightOnTimer 		= -1;
	}
	
	/// <summary>
	/// Unlike the other Start methods this skips Reset, and Update has no branch for TURN_ON_ALL,
	/// so it gives a single 0.1 s flash of every light.
	/// </summary>
	public void StartTurnOnAllLights() {
		currentEffectType	= EffectType.TURN_ON_ALL;
		
		for(int i = 0; i < totLights; i++) {
			lights[i].SetActive(false);
			lights[i].SetActive(true);
			lights[i].GetComponent<DisableAfterTimeout>().Init(0.1f);
		}
	}

	
	private void TurnOn(int lightId) {
		// Deactivating first makes the light's enable cycle run again even while it is still
		// showing.
		lights[lightId].SetActive(false);
		lights[lightId].SetActive(true);
		lights[lightId].GetComponent<DisableAfterTimeout>().Init(0.1f);
	}
	
	private void TurnOffAll() {
		for(int i = 0; i < totLights; i++) {
			lights[i].SetActive(false);
		}
	}
	
	private void TurnOnAll() {
		for(int i = 0; i < totLights; i++) {
			lights[i].SetActive(true);;
		}
	}
	
	private void Awake() {
		totLights = lights.Count;
	}
	
	// Update is called once per frame
	void Update () {
		if(currentEffectType == EffectType.CIRCULAR) {
			if(lightOnTimer < 0 || TimeManager.time - lightOnTimer > stepTime) {
				lightOnTimer = TimeManager.time;
				currentLightId++;
				// Wraps back to the first light after the last, so the chase loops round the ring.
				if(currentLightId >= totLights) {
					currentLightId = 0;
				}
				TurnOn(currentLightId);
			}
		} else  if(currentEffectType == EffectType.BLINK_ALTERNATE) {
			if(lightOnTimer < 0 || TimeManager.time - lightOnTimer > stepTime) {
				// Alternates two groups, and with stepTime 1 s the timing is: outer lights, 0.3 s,
				// centre, 1 s, outer again. The outer group is every index except 5–7, and the
				// backdated timer brings the centre only 0.3·stepTime later. Indices 5–7 require
				// at least eight lights.
				if(blink1Center) {
					blink1Center = false;
					lightOnTimer = TimeManager.time - (stepTime * 0.7f);
					for(int i = 0; i < totLights; i++) {
						if (i < 5 || i > 7)
							TurnOn(i);
					}
				} else {
					blink1Center = true;
					lightOnTimer = TimeManager.time;
					for(int i = 5; i < 8; i++) {
						TurnOn(i);
					}
				}
			}
		} else  if(currentEffectType == EffectType.BLINK_ALL) {
			if(lightOnTimer < 0 || TimeManager.time - lightOnTimer > stepTime) {
				lightOnTimer = TimeManager.time;
				for(int i = 0; i < totLights; i++) {
					TurnOn(i);
				}
			}
		}
	}
}
