/*
 * Lock state for a tutorial-driven button, combining what TutorialManager allows, a minimum player
 * level for career-gated items and the server connection into an Animator state (offline, locked,
 * idle or unlock). Changes arrive through OnTutorialStateChanged, OnTutorialsEnded,
 * OnTutorialSessionStart and OnEnable. A change from unusable to usable runs UnlockCoroutine,
 * which holds the item locked for unlockDelay before SetUsable plays the unlock. An unlock
 * requested while the object is inactive is stored in pendingCoroutine and started from OnEnable.
 * SetUsable also refreshes IsConnected, which Update polls so it can redraw once the connection
 * comes up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TutorialItem : MonoBehaviour, ITutorialAffectedItem
{
	public Text unlocksAtLevelTf;
	public int groupId;
	public float unlockDelay;
	public bool forcedActiveOffline;
	/// <summary>
	/// When true and offline, SetUsable shows the offline state and TutorialButton swallows clicks.
	/// </summary>
	public bool lockedOffline = true;
	public UnlockType unlockType;
	public string unlockAudioClipName = string.Empty;

	[HideInInspector]
	public bool lockGfxActive;
	[HideInInspector]
	public bool usable;
	[HideInInspector]
	public bool isUnlocking;
    [HideInInspector]
    public bool IsConnected;
    
	protected bool pendingCoroutine;
	protected Coroutine unlockCoroutine;
	protected Animator myAnimator;
	
	/// <summary>
	/// Set to 0 for every unlock type except MinLevelCareer, which uses the career unlock level; it
	/// is set in both Awake and OnEnable.
	/// </summary>
	private int unlockMinLevel;
    private bool tutorialUsable;
    /// <summary>
    /// Player level seen at the last enable; comparing it with the current level detects a level-up
    /// that happened while the item was inactive.
    /// </summary>
    private int lastPlayerLevel;

    private int tutorialState;
	private bool animate;

    public enum UnlockType
    {
        TutorialOnly,
        MinLevelCareer,
        Network
    }
	
	public int GetGroupId()
	{
		return groupId;
	}
	
	public void OnTutorialsEnded()
	{
        tutorialUsable = true;
        // Tutorials no longer block the item, but nothing changes until the player reaches the
        // level gate.
        if (lastPlayerLevel < unlockMinLevel)
        {
            return;
        }

        if (gameObject.activeInHierarchy)
		{
			pendingCoroutine = false;
			if(unlockCoroutine != null)
			{
				StopCoroutine(unlockCoroutine);
			}
			isUnlocking = true;
			unlockCoroutine = StartCoroutine(UnlockCoroutine());
		}
		else
		{
			// Inactive objects cannot start coroutines, so the unlock is deferred to OnEnable.
			pendingCoroutine = true;
			usable = true;
		}
	}
	
	public void OnTutorialStateChanged(bool gfxLocked, bool usable, int tutorialState, int tutorialStep)
	{
        // animate is re-read only when the tutorial state changes, not on every step.
        if(tutorialState != this.tutorialState)
        {
            this.tutorialState = tutorialState;
			animate = Manager<TutorialManager>.Get().CanAnimateItems();
        }

        this.tutorialUsable = usable;
        // From here the parameter usable combines the tutorial's answer with the level gate, while
        // this.usable still holds the last applied value; comparing the two below detects an
        // unlock.
        usable = tutorialUsable && lastPlayerLevel >= unlockMinLevel;
        // gfxLocked checks the live player level, whereas the gate above uses the level cached at
        // the last enable.
        gfxLocked = gfxLocked || PlayerData.Instance.userData.level < unlockMinLevel;
		
		if(!this.usable && usable)
		{
			if(gameObject.activeInHierarchy)
			{
				// An unlock that is already running is left alone rather than restarted.
				if(isUnlocking)
				{
					return;
				}
				pendingCoroutine = false;
				if(unlockCoroutine != null)
				{
					StopCoroutine(unlockCoroutine);
				}
				isUnlocking = true;
				unlockCoroutine = StartCoroutine(UnlockCoroutine());
			}
			else
			{
				pendingCoroutine = true;
			}
		}
		else
		{
			// Losing usability cancels any running or deferred unlock and applies the locked look
			// at once.
			if(!usable)
			{
				if(unlockCoroutine != null)
				{
					StopCoroutine(unlockCoroutine);
					unlockCoroutine = null;
				}
				
				isUnlocking = false;
				pendingCoroutine = false;
				
				SetUsable(usable, gfxLocked);
			}
			else if(!isUnlocking)
			{
				pendingCoroutine = false;
				SetUsable(usable, gfxLocked);
			}

		}
		
	}
	
	public void Awake()
	{
		if (unlockType == UnlockType.MinLevelCareer)
		{
			unlockMinLevel = CareerManager.CAREER_UNLOCK_LEVEL;
			if (unlocksAtLevelTf != null)
			{
				// The localized text's $1 placeholder is replaced with the level number.
				unlocksAtLevelTf.text  = LocalizationManager.Instance.GetLocaleString("unlocks_at_level").Replace("$1", unlockMinLevel.ToString());
				
			}
		}
		else
		{
			unlockMinLevel = 0;
			if (unlocksAtLevelTf != null)
			{
				unlocksAtLevelTf.text = string.Empty;
				
			}
		}
        
		myAnimator = GetComponent<Animator>();
		pendingCoroutine = false;
		tutorialState = -1;
		animate = Manager<TutorialManager>.Get().CanAnimateItems();
		// The subscription lasts from Awake until OnDestroy, so callbacks also arrive while the
		// object is inactive, and pendingCoroutine covers those.
		Manager<TutorialManager>.Get().Subscribe(this);

        lastPlayerLevel = PlayerData.Instance.userData.level;
	}

    void Update()
    {
        // Polls while the item last saw itself offline; once the server connects outside offline
        // mode, SetUsable redraws the item and sets IsConnected, which stops the polling.
        if(!IsConnected && ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode)
        {
            SetUsable(usable, lockGfxActive);
        }
    }
	
	void OnEnable()
	{
		animate = Manager<TutorialManager>.Get().CanAnimateItems();
		if (unlockType == UnlockType.MinLevelCareer)
		{
			unlockMinLevel = CareerManager.CAREER_UNLOCK_LEVEL;
			if (unlocksAtLevelTf != null)
			{
				unlocksAtLevelTf.text  = LocalizationManager.Instance.GetLocaleString("unlocks_at_level").Replace("$1", unlockMinLevel.ToString());
			}
		}
		else
		{
			unlockMinLevel = 0;
			if (unlocksAtLevelTf != null)
			{
				unlocksAtLevelTf.text = string.Empty;
			}
		}
		// isUnlocking is included because deactivation stops a running coroutine; the unlock then
		// restarts from the beginning.
		if(pendingCoroutine || isUnlocking)
		{
			pendingCoroutine = false;
			if(unlockCoroutine != null)
			{
				StopCoroutine(unlockCoroutine);
			}
			isUnlocking = true;
			unlockCoroutine = StartCoroutine(UnlockCoroutine());
		}
		else
		{
			tutorialUsable = Manager<TutorialManager>.Get().IsUsable(this);
			// A level-up since the last enable (for example cached 4, now 5) with tutorial
			// permission plays the unlock if the new level meets the gate; a cached level of 0
			// never triggers it.
			if(tutorialUsable && lastPlayerLevel > 0 && PlayerData.Instance.userData.level > lastPlayerLevel)
			{
				if (PlayerData.Instance.userData.level >= unlockMinLevel)
				{
					pendingCoroutine = false;
					if(unlockCoroutine != null)
					{
						StopCoroutine(unlockCoroutine);
					}
					isUnlocking = true;
					unlockCoroutine = StartCoroutine(UnlockCoroutine());
				}
			}
			else
			{
				usable = Manager<TutorialManager>.Get().IsUsable(this) && !(PlayerData.Instance.userData.level < unlockMinLevel);
				lockGfxActive = Manager<TutorialManager>.Get().IsLockedVisible(this) || (PlayerData.Instance.userData.level < unlockMinLevel);
				// Passing false as the lock flag when usable keeps SetUsable out of its unlock
				// branch, so a plain refresh never replays the unlock animation.
				SetUsable(usable, usable ? false : lockGfxActive);
			}
		}

        lastPlayerLevel = PlayerData.Instance.userData.level;
	}
	
	void OnDisable()
	{
		// The coroutine stops when the object is deactivated, so the unlock is flagged for
		// OnEnable to restart.
		if(isUnlocking)
		{
			pendingCoroutine = true;
		}
	}

	public virtual void OnDestroy()
	{
	
		if(Manager<TutorialManager>.Get() != null)
		{
			Manager<TutorialManager>.Get().Unsubscribe(this);
		}
	}
	
	public void SetUsable(bool usable, bool lockGfxActive)
    {
        // IsConnected is refreshed on every call, so it is only as current as the last SetUsable.
        IsConnected = ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
        this.usable = usable;
		this.lockGfxActive = lockGfxActive;

        // Only the local copies change here; the stored usable and lockGfxActive fields keep the
        // values that were passed in.
        if(!IsConnected && forcedActiveOffline)
        {
            usable = true;
            lockGfxActive = false;
        }

		if(myAnimator != null)
		{
			// Branch order sets the priority: the offline lock beats every tutorial state, and
			// usable together with lock graphics is the only pair that plays unlock.
			if (!IsConnected && lockedOffline)
			{
				myAnimator.Play("offline", 0, 0);
				// Update(0) applies the new state's first frame at once; the call is skipped for
				// inactive objects.
				if (myAnimator.gameObject.activeInHierarchy)
				{
					myAnimator.Update (0);
				}
			}
			else if(!usable && lockGfxActive)
			{
				myAnimator.Play("locked", 0, 0);
				if (myAnimator.gameObject.activeInHierarchy)
				{
					myAnimator.Update (0);
				}
			}
			else if(!usable && !lockGfxActive)
			{
				myAnimator.Play("idle", 0, 0);
				if (myAnimator.gameObject.activeInHierarchy)
				{
					myAnimator.Update (0);
				}
			}
			else if(usable && !lockGfxActive)
			{
				myAnimator.Play("idle", 0, 0);
				if (myAnimator.gameObject.activeInHierarchy)
				{
					myAnimator.Update (0);
				}
			}
			else if(usable && lockGfxActive)
			{
				// Both the cached animate flag and the manager's current answer must allow
				// animation; otherwise the item jumps to idle with no sound.
				if(animate && Manager<TutorialManager>.Get().CanAnimateItems())
				{
					if (unlockAudioClipName != string.Empty)
					{
						GameAudioManager.Instance.PlaySound(unlockAudioClipName);
					}
					myAnimator.Play("unlock", 0, 0);
				}
				else
				{
					myAnimator.Play("idle", 0, 0);
				}
				if (myAnimator.gameObject.activeInHierarchy)
				{
					myAnimator.Update (0);
				}
			}
		}
		// Every call clears isUnlocking, so the flag stays set only between starting
		// UnlockCoroutine and its first SetUsable call.
		isUnlocking = false;
	}
	
	IEnumerator UnlockCoroutine()
	{
		// When animation is not allowed, the item is unlocked at once with no delay.
		if(!animate || !Manager<TutorialManager>.Get().CanAnimateItems())
		{
			SetUsable(true, lockGfxActive);
			yield break;
		}
		float t = unlockDelay;
		// During the delay the item is redrawn as unusable each frame until t, reduced by
		// TimeManager.deltaTime, reaches 0; the final SetUsable(true) plays unlock only if the
		// lock graphics were on.
		while(t>0)
		{
			yield return null;
			SetUsable(false, lockGfxActive);
			t -= TimeManager.deltaTime;
		}
		SetUsable(true, lockGfxActive);
	}

    public void OnTutorialSessionStart()
    {
        // Resetting tutorialState to -1 makes the next OnTutorialStateChanged re-read animate for
        // any state other than -1.
        tutorialState = -1;
        animate = Manager<TutorialManager>.Get().CanAnimateItems();
        usable = Manager<TutorialManager>.Get().IsUsable(this) && !(PlayerData.Instance.userData.level < unlockMinLevel);
        lockGfxActive = Manager<TutorialManager>.Get().IsLockedVisible(this) || (PlayerData.Instance.userData.level < unlockMinLevel);

        SetUsable(usable, usable ? false : lockGfxActive);
    }

    public bool IsAlive()
	{
		try
		{
			// Accessing gameObject on a destroyed component throws, so the catch reports the item
			// as no longer alive.
			return gameObject != null;
		}
		catch
		{
			return false;
		}
	}

}
