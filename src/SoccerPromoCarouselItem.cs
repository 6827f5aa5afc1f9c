/*
 * Base carousel entry that owns the visibility timer for one promo badge and leaves showing, exit
 * animation and hiding to derived types. Activation resets the timer to cooldown plus exit
 * animation time. Update counts it down and fires the exit animation when only the animation time
 * remains. At zero the item deactivates, hiding the badge and notifying the base class.
 */
using CyveNix.Carousel;
using UnityEngine;

public abstract class SoccerPromoCarouselItem : CarouselItem
{
	private Carousel carousel;

	private float cooldown;
	private float remainingTime;
	
	private float exitAnimDuration;
	private bool triggeredExitAnim;
	
	private bool logicIsPaused;

	private bool willAutomaticallyAdvanceForward = true;

	public float Cooldown
	{
		get { return cooldown; }
	}

	public SoccerPromoCarouselItem(string itemId, int priority, float cooldown, Carousel carousel, float exitAnimDuration)
		: base(itemId, priority)
	{
		this.carousel = carousel;
		this.cooldown = cooldown;
		this.exitAnimDuration = exitAnimDuration;
	}
	
	public void SetExitAnimDuration(float exitAnimDuration)
	{
		this.exitAnimDuration = exitAnimDuration;
	}
	
	public override void NotifyActivation(bool advanceForward)
	{
		ResetLogic();
		ShowBadge(advanceForward);
	}
	
	public override void ResetLogic()
	{
		remainingTime = cooldown;
		remainingTime += exitAnimDuration;
		
		triggeredExitAnim = false;
		
		logicIsPaused = false;
	}
	
	public override void PauseLogic()
	{
		logicIsPaused = true;
	}
	
	public override void ResumeLogic()
	{
		logicIsPaused = false;
	}
	
	public override void Update(float deltaTime)
	{
		// With only one presentable item there is nothing to rotate to, so the timer is held at
		// its full value and the item never expires.
		if (carousel.GetPresentableItems().Count == 1)
		{
			remainingTime = cooldown + exitAnimDuration;
			return;
		}
		
		if (logicIsPaused)
		{
			return;
		}
		
		remainingTime -= deltaTime;
		
		if(!triggeredExitAnim && remainingTime <= exitAnimDuration)
		{
			triggeredExitAnim = true;
			TriggerBadgeExitAnimation(willAutomaticallyAdvanceForward);
		}
		
		if (remainingTime <= 0.0f)
		{
			Deactivate(willAutomaticallyAdvanceForward);
		}
	}
	
	private void Deactivate(bool advanceForward)
	{
		HideBadge();
		base.OnDeactivated(advanceForward);
		willAutomaticallyAdvanceForward = true;
	}
	
	public override void DeactivateImmediately()
	{
		Deactivate(true);
	}

	public override void Dispose()
	{
	}

	public void RequestNextItem(bool advanceForward)
	{
		// We allow the item to sit in current state until the exit animation is started
		// and then we shorten the remaining time so it disappears automatically.
		if (triggeredExitAnim)
		{
			return;
		}
		
		// Jumping to the exit animation time makes the next Update fire the exit animation, and
		// the item expires once the animation has played out; the requested direction is kept
		// until Deactivate restores forward.
		remainingTime = exitAnimDuration;
		willAutomaticallyAdvanceForward = advanceForward;
	}

	#region Methods to be implemented by derived types
	protected abstract void ShowBadge(bool advanceForward);
	protected abstract void TriggerBadgeExitAnimation(bool advanceForward);
	protected abstract void HideBadge();
	#endregion 
}
