/*
 * Hides a UI group through its CanvasGroup until TutorialManager makes its group usable, and can
 * fade it in at a configured tutorial state and step. The manager pushes changes through
 * OnTutorialStateChanged and OnTutorialsEnded. SetUsable either shows the group at once, arms the
 * delay and fade timers, or hides it and blocks input. Update runs the timers: alpha stays 0 for
 * appearDelay and then rises linearly over appearDuration. Outside a tutorial, a partly hidden
 * group is forced fully visible.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

[RequireComponent(typeof(CanvasGroup))]
public class TutorialInvisibleItem : MonoBehaviour, ITutorialAffectedItem {

	public int groupId;
	public int animateEntranceInState;
	public int animateEntranceInStep;
	public float appearDelay;
	public float appearDuration;

	private bool usable;
	private float delayTimer;
	private float appearTimer;
	private bool animationDone;
	
	private CanvasGroup myCanvasGroup;
	
	public int GetGroupId()
	{
		return groupId;
	}
	
	public void OnTutorialsEnded()
	{
		usable = true;
		SetUsable(true, false);
	}
	
	public void OnTutorialStateChanged(bool gfxLocked, bool usable, int tutorialState, int tutorialStep)
	{
		SetUsable(usable, tutorialState == animateEntranceInState && tutorialStep == animateEntranceInStep);
	}
	
	public void Awake()
	{		
		myCanvasGroup = GetComponent<CanvasGroup>();
		animationDone = false;
	}
	
	void Start()
	{
		Manager<TutorialManager>.Get().Subscribe(this);
		usable = Manager<TutorialManager>.Get().IsUsable(this);
		// If the tutorial is already at or past the entrance step of that state, the entrance
		// counts as played, so an item created late appears without fading in.
		animationDone = Manager<TutorialManager>.Get().GetTutorialStateId() == animateEntranceInState && !(Manager<TutorialManager>.Get().GetTutorialStep() < animateEntranceInStep);
		SetUsable(usable, false);
	}
	
	void Update()
	{
		if (gameObject.activeInHierarchy)
		{
			// delayTimer must run out before appearTimer starts counting, so the delay and the
			// fade happen one after the other.
			if (usable && delayTimer > 0)
			{
				delayTimer -= Time.deltaTime;
				myCanvasGroup.alpha = 0;
			}
			else if (usable && appearTimer > 0)
			{
				// Marking the entrance as done once the fade begins keeps a later SetUsable call
				// from restarting the timers.
				animationDone = true;
				appearTimer -= Time.deltaTime;
				if (appearTimer <= 0)
				{
					myCanvasGroup.alpha = 1;
					SetUsable(true, false);
				}
				else
				{
					// Fraction of the fade that has elapsed; for example appearDuration 0.5 with
					// 0.2 left gives alpha 0.6.
					myCanvasGroup.alpha = Mathf.Lerp(0, 1, (appearDuration - appearTimer) / appearDuration);
				}
			}
			else
			{
				// Outside any tutorial, a hidden or half-faded group is made visible and
				// interactive, whatever usable says.
				if (myCanvasGroup.alpha < 1 && !Manager<TutorialManager>.Get().IsInTutorial())
				{
					myCanvasGroup.alpha = 1;
					myCanvasGroup.interactable = true;
					myCanvasGroup.blocksRaycasts = true;
				}
			}
		}			
	}
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	
	void OnDestroy()
	{
	
		if(Manager<TutorialManager>.Get() != null)
		{
			Manager<TutorialManager>.Get().Unsubscribe(this);
		}
	}
	
	public void SetUsable(bool usable, bool animateEntrance)
	{
		// Once the entrance has played, animationDone keeps the group shown even when the manager
		// reports it unusable.
		if (usable || animateEntrance || animationDone)
		{
			// The first entrance request only arms the timers; interactable and raycast blocking
			// stay as they were until Update finishes the fade.
			if (animateEntrance && !animationDone)
			{
				delayTimer = appearDelay;				
				appearTimer = appearDuration;
			}
			else
			{
				myCanvasGroup.alpha = 1;
				myCanvasGroup.interactable = true;
				myCanvasGroup.blocksRaycasts = true;
				delayTimer = 0;
				appearTimer = 0;
			}
			this.usable = true;
		}
		else
		{
			myCanvasGroup.alpha = 0;
			myCanvasGroup.interactable = false;
			myCanvasGroup.blocksRaycasts = false;
			delayTimer = 0;
			appearTimer = 0;
			this.usable = false;
		}
	}
	
	public void OnTutorialSessionStart()
	{
	}
	
	/// <summary>
	/// Accessing gameObject on a destroyed component throws, so the catch reports the item as no
	/// longer alive.
	/// </summary>
	public bool IsAlive()
	{
		try
		{
			return gameObject != null;
		}
		catch
		{
			return false;
		}
	}
}
