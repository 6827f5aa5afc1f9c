using System;
using UnityEngine;

public class ScreenResolutionManager : MonoBehaviour {

	public bool SetMaximumOnAndroid = true;
	public int maximumHeight = 1920;

	public bool SetMaximumOnIOs = false;

	public bool OptimizeOnAndroid = true;

	public bool OptimizeOnIOs = false;

	public int lowFpsEdge = 29;

	public int secondsWithLowFpsBeforeOptimization = 5;
	public float optimizationFactorStepMultiplier = 0.75f;
	public float minimumOptimizationFactor = 0.4f;

	public float maxMonitoringTime = 60f;

	private bool setMaximum;
	private bool optimize;

	// frames for fps status
	private int frameCount = 0;
	// time counter for fps
	private float totalTime = 0;
	// last returned fps
	private int fps = 0;
	// seconds game is running with low fps
	private int secondsWithLowFps;
	// optimization factor for better performance
	private static float optimizationFactor = 1;


	private static int originalWidth;
	private static int originalHeight;

	private void Start() {
		originalWidth = Screen.currentResolution.width;
		originalHeight = Screen.currentResolution.height;
		optimizationFactor = 1;
		secondsWithLowFps = 0;

		setMaximum = SetMaximumOnAndroid;
		optimize = OptimizeOnAndroid;

		#if UNITY_IOS
			setMaximum = SetMaximumOnIOs;
			optimize = OptimizeOnIOs;
		#endif

		if (setMaximum) {
			SetMaximumResolution(maximumHeight);
		}

		if (!optimize) {
			enabled = false;
		}
	}

	private void Update(){
		if (!optimize || TimeManager.time > maxMonitoringTime) {
			enabled = false;
			return;
		}

		if (this.UpdateFPS()) {
			if (fps < lowFpsEdge) {
				secondsWithLowFps ++;
			}
			else{
				secondsWithLowFps = 0;
			}

			if(secondsWithLowFps > secondsWithLowFpsBeforeOptimization)
			{
				if(optimizationFactor * optimizationFactorStepMultiplier >= minimumOptimizationFactor){
					secondsWithLowFps = 0;
					optimizationFactor = optimizationFactorStepMultiplier  * optimizationFactor;
					SetOptimizedResolution(optimizationFactor);
				}
			}
		}
	}

	private bool UpdateFPS(){
		frameCount ++;
		totalTime += TimeManager.Instance.MasterSource.DeltaTime;
		if (totalTime > 2) {
			fps = Mathf.RoundToInt (frameCount / totalTime);
			frameCount = 0;
			totalTime = 0;
			return true;
		}
		return false;
	}

	public static void SetMaximumResolution(int maximumHeight) {

		// currentResolution acquired on Start() function

		if (	originalHeight > maximumHeight 	) {
			int fitToHeightWidth = (int) System.Math.Round((1.0 * maximumHeight) / originalHeight * (originalWidth * 1.0));
			int fitToHeightHeight = maximumHeight;

			Screen.SetResolution(fitToHeightWidth, fitToHeightHeight, Screen.fullScreen);

			originalWidth = fitToHeightWidth;
			originalHeight = fitToHeightHeight;

			optimizationFactor = 1;
		}
	}

	public static void SetOptimizedResolution(float optimizationFactor) {
		Screen.SetResolution((int)System.Math.Round((double)(originalWidth * optimizationFactor)), (int)System.Math.Round((double)(originalHeight * optimizationFactor)), Screen.fullScreen);
	}
}
