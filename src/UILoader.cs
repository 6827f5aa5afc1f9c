using UnityEngine;
using UnityEngine.UI;
using System;

public class UILoader : Manager<UILoader> {
	public Animator myAnimator;
	public RectTransform loadSpinner;
	public float spinSpeed;

    public GameObject updateBar;
    public CanvasGroup updateBarCanvasGroup;
	public Text updateBarText;
	public UIBar updateBarUIBar;
    public float updateBarFadeSpeed = 2f;
	
	private bool progressBar = false; //determines whether a progress bar should be showed
	private float progressBarPerc = 0f;
    private float oldProgressBarPerc = -1f;
	
	private bool endRequested = false;
    private string updateTextString;
	
	static Vector3 rotationAxis = new Vector3(0f, 0f, -1f);
	
	static int StartLoadingHash;
	static int IdleHash;
	static int StopLoadingHash;
	static int InactiveHash;
	
	/// <summary>
	/// Awake the instance
	/// </summary>
	void Awake() {
		base.Awake();
		
		//Load states' hash
		StartLoadingHash = Animator.StringToHash("Base Layer.Loader_StartLoading");
		IdleHash = Animator.StringToHash("Base Layer.Loader_idle");
		StopLoadingHash = Animator.StringToHash("Base Layer.Loader_StopLoading");
		InactiveHash = Animator.StringToHash("Base Layer.Loader_Inactive");

        //Localized words
        updateTextString = LocalizationManager.Instance.GetLocaleString("menu_updating");

		endRequested = false;			//Mark it as false
		// The loader starts hidden. LoadingStart reactivates it.
		gameObject.SetActive(false);	//Deactivate the loader animator
	}
	
	/// <summary>
	/// Update the instance
	/// </summary>
	void Update() {
		if(!gameObject.activeInHierarchy){ return; } //If it's not in the hierarchy, return

		//Load spinning animation
		if(loadSpinner != null){
			// spinSpeed is in turns per second. For example, 0.5 gives 180 degrees per second.
			loadSpinner.Rotate(rotationAxis, 360f*spinSpeed*TimeManager.deltaTime);
		}
		
		//UI Animation Controller code
		if(myAnimator != null){
			//If the load ended, but the animation hasn't
			if(endRequested){
				//Reset the state only if it's not at the start of the animation. Otherwise glitches would occur
				if(myAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash != StartLoadingHash){
					// A stop requested during the start state is deferred to here, so the start
					// clip is never cut off.
					endRequested = false;						//Reset end request
					myAnimator.Play(StopLoadingHash, 0, 0f);	//Play stop state
				}
			}
			
			//If it's inactive
			if(myAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == InactiveHash){
				// Reaching the Inactive state is the only way the animated loader hides itself.
				gameObject.SetActive(false);					//Disable game object
			}
		}
		
		//Progress bar code
		if(progressBar) {
			if(!updateBar.gameObject.activeSelf){
                updateBar.gameObject.SetActive(true);                           //Activate the bar
			}

			if (updateBarCanvasGroup != null && updateBarCanvasGroup.alpha < 1f) {
				// Alpha changes at updateBarFadeSpeed per second. The default of 2 fades fully in
				// 0.5 s.
				updateBarCanvasGroup.alpha += updateBarFadeSpeed*Time.deltaTime;		//Fade in the bar
			}

            // oldProgressBarPerc starts at -1, so the first visible frame always writes the text.
            // For example, 0.456 shows as "46%".
            if (oldProgressBarPerc != progressBarPerc)
            {
                updateBarText.text = updateTextString + " " + (progressBarPerc * 100f).ToString("0") + "%";   //Load text
                updateBarUIBar.SetValue(progressBarPerc, 1f);                                           //Load bar value
                oldProgressBarPerc = progressBarPerc;
            }
		} else if(updateBarCanvasGroup != null && updateBarCanvasGroup.alpha > 0f) {
			updateBarCanvasGroup.alpha -= updateBarFadeSpeed*Time.deltaTime;		//Fade out the bar
            // The text keeps updating while fading out, so the last value set stays visible.
            if (oldProgressBarPerc != progressBarPerc)
            {
                updateBarText.text = updateTextString + " " + (progressBarPerc * 100f).ToString("0") + "%";   //Load text
                updateBarUIBar.SetValue(progressBarPerc, 1f);                                           //Load bar value
                oldProgressBarPerc = progressBarPerc;
            }
			if(updateBarCanvasGroup.alpha <= 0f){									//Fading complete...
				// The last fade step can push alpha below 0.
				updateBarCanvasGroup.alpha = 0f;										//Zero the value (overflow case)
				updateBar.SetActive(false);											//Remove the bar
			}
		} else if(updateBar.gameObject.activeSelf) {
			updateBar.SetActive(false);												//If there's no fading, just remove the bar
		}
	}
	
	/// <summary>
	/// Start the loading animation
	/// </summary>
	/// <param name='showProgressBar'>
	/// Shows a progress bar that can then be set via UILoader.SetProgressBar
	/// </param>
	/// <param name='noFade'>
	/// Will play the idle state skipping the fade
	/// </param>
	public void LoadingStart(bool showProgressBar = false, bool noFade = false) {
		//If it isn't already active
		if(!gameObject.activeSelf){
			gameObject.SetActive(true); //Activate the game object
		}
		
		//If the controller is present
		if(myAnimator != null){
			//If fade not wanted, jump straight to the idle state
			if(!noFade) {
				myAnimator.Play(StartLoadingHash, 0, 0f);
			}else{
				myAnimator.Play(IdleHash, 0, 0f);
			}
		}

		// This drops a stop left pending from an earlier LoadingEnd, so a restart is not stopped
		// at once.
		endRequested = false;
		progressBar = showProgressBar;
		if(!progressBar) {
			updateBar.SetActive(false);
		}
		// Progress restarts at 0 on every start. Call SetProgressBar afterwards to show a value.
		progressBarPerc = 0f;
	}
	
	/// <summary>
	/// Sets the progress bar.
	/// </summary>
	/// <param name='visibility'>
	/// Sets its visibility.
	/// </param>
	/// <param name='percentage'>
	/// Sets the percentage value.
	/// </param>
	public void SetProgressBar(bool visibility, float percentage = 0f){
		progressBar = visibility;
		progressBarPerc = percentage;
	}
	
	/// <summary>
	/// End the loading animation
	/// </summary>
	public void LoadingEnd() {
		//If it's active
		if(gameObject.activeSelf){
			//If the animation controller is present
			if(myAnimator != null){
				//If it's still in the start state, the stop is requested and played once the start completes
				if(myAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash == StartLoadingHash){
					// This returns before clearing progressBar. The stop state is then played from
					// Update once the animator leaves the start state.
					endRequested = true;	//Request the end
					return;
				}
				myAnimator.Play(StopLoadingHash, 0, 0f);
			} else { //No animation -> disable it
				gameObject.SetActive(false);
			}
			// Clearing this makes Update fade the bar out instead of hiding it at once.
			progressBar = false; //Set the progress bar to false
		}
	}
}
