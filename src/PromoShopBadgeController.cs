/*
 * Drives a promo badge's animator in the shop and locks the UIPromoGfx buy buttons while enter and
 * exit animations run. The buttons are unlocked again when the idle state is reached or forced.
 * SetupIdleEnterAnimationEvent adds an event at time 0 of the first clip whose name ends in
 * "idle". That event calls IdleEnterAnimationEvent, which unlocks the buttons and runs the stored
 * callback. Every promoGfx call is skipped while no graphics object has been set.
 */
using System;
using UnityEngine;

public class PromoShopBadgeController : MonoBehaviour, McPromoBadgeShopInterface
{
	[SerializeField] Animator animator = null;

	private UIPromoGfx promoGfx = null;
	private Action idleEnterAction;
	/// <summary>
	/// Makes the clip search run only once per controller, while later calls still replace the
	/// stored callback.
	/// </summary>
	private bool idleEnterAnimationEventWasAssigned = false;
	
	
	public void SetPromoGfx(UIPromoGfx promoGfx)
	{
		if(promoGfx != null)
		{
			this.promoGfx = promoGfx;
		}
	}

	public void SetupIdleEnterAnimationEvent(Action action)
	{
		idleEnterAction = action;

		if(idleEnterAnimationEventWasAssigned)
			return;

		AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;

		for(int i =0; i < clips.Length; i++)
		{
			AnimationClip clip = clips[i];
			// The match is case-insensitive, so a clip named "Badge_Idle" qualifies.
			if(clip.name.EndsWith("idle", StringComparison.InvariantCultureIgnoreCase))
			{
				AnimationEvent enterAnimation = new AnimationEvent();
				enterAnimation.time = 0.0f;
				enterAnimation.functionName = "IdleEnterAnimationEvent";

				// The event is added only to a clip with no events; the flag is set either way, so
				// the search is not repeated.
				if(clip.events.Length == 0)
					clip.AddEvent(enterAnimation);

				idleEnterAnimationEventWasAssigned = true;
				break;
			}
		}
	}

	public void IdleEnterAnimationEvent()
	{
		UnlockBuyButtons();
		if(idleEnterAction != null)
			idleEnterAction();
	}

	public bool IsInIdleState 
	{
		get {return animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"); } 
	}

	public void TriggerEnterAnimation(bool advanceForward)
	{
		// Moving forward enters from the right and exits to the left; moving backward mirrors
		// both.
		if(advanceForward)
			animator.SetTrigger("EnterFromRight");
		else
			animator.SetTrigger("EnterFromLeft");

		// The buttons stay locked until the idle-enter event or ForceIdleState unlocks them.
		LockBuyButtons();
	}

	public void TriggerExitAnimation(bool advanceForward)
	{
		if(advanceForward)
			animator.SetTrigger("ExitToLeft");
		else
			animator.SetTrigger("ExitToRight");

		LockBuyButtons();
	}

	public void ForceIdleState()
	{
		animator.SetTrigger("ForceIdle");
		UnlockBuyButtons();
	}

	public float ExitAnimationDuration 
	{
		get
		{
			AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;

			for(int i =0; i < clips.Length; i++)
			{
				AnimationClip clip = clips[i];
				// Returns the length of the first clip whose name contains "exit" in any case, or
				// 0 if no clip does.
				if(clip.name.ToLowerInvariant().Contains("exit"))
				{
					return clip.length;
				}
			}

			return 0.0f;
		}
	}
	
	
	void McPromoBadgeShopInterface.SetupLanguageContents()
	{
	}
	
	public void SetButtonUnlockedState(bool value)
	{
		if(value)
			UnlockBuyButtons();
		else
			LockBuyButtons();
	}
	
	void McPromoBadgeShopInterface.SetupTimer(double remainingTime)
	{
	}
	
	private void LockBuyButtons()
	{
		if(promoGfx != null)
		{
			promoGfx.LockBuyButtons();
		}	
	}
	
	private void UnlockBuyButtons()
	{
		if(promoGfx != null)
		{
			promoGfx.UnlockBuyButtons();
		}	
	}

	public void SetupPrices(string productId)
	{
		if(promoGfx != null)
		{
			promoGfx.SetupPrices(productId);
		}
	}
	
	
	public void SetupCustomGfx()
	{
		if(promoGfx != null)
		{
			promoGfx.SetupCustomGfx();
		}
	}
	
	
	
	void McPromoBadgeShopInterface.SetupButtonAction(Action action)
	{
	}
}
