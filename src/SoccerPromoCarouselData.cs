/*
 * Tracks the badges shown for one promo and counts down how long they stay visible. Each badge
 * controller maps to its own BadgeData timer. Activate shows the badges and restarts their timers,
 * Update counts them down, starts each exit animation and reports expiry, and Deactivate hides
 * them. SetFixedState freezes the countdown.
 */
using UnityEngine;

public class SoccerPromoCarouselData
{
	public string promoId;
	public System.Collections.Generic.Dictionary<UIPromoBadgeController, BadgeData> badgesByController = new System.Collections.Generic.Dictionary<UIPromoBadgeController, BadgeData>();
	
	/// <summary>
	/// While true, Update returns false without touching any timer.
	/// </summary>
	private bool fix;
	
	public class BadgeData
	{
		public GameObject badgeGo;
		
		public float remainingTime;
		public float cooldown;
		public float exitAnimTime;
		public bool triggeredExitAnim;
		
		public BadgeData()
		{
		}
		
		public void ResetRemainingTime()
		{
			// The full lifetime is the visible cooldown plus the exit animation; e.g. cooldown 3
			// and exitAnimTime 0.4 give 3.4 seconds.
			remainingTime = cooldown + exitAnimTime;
		}
		
		public void DecreaseTime(float deltaTime)
		{
			remainingTime -= deltaTime;
		}
	}
	
	public SoccerPromoCarouselData(string promoId)
	{
		this.promoId = promoId;
	}
	
	public void AddBadge(UIPromoBadgeController promoBadgeController, GameObject badge)
	{
		if (promoBadgeController == null || badge == null)
		{
			return;
		}
		
		// A fresh BadgeData has cooldown 0 until SetCooldown runs, so re-adding an existing
		// controller replaces its timer and drops the earlier cooldown.
		BadgeData data = new BadgeData();
		data.badgeGo = badge;
		data.exitAnimTime = promoBadgeController.GetExitAnimationDuration();
		
		if (badgesByController.ContainsKey (promoBadgeController))
		{
			badgesByController [promoBadgeController] = data;
		}
		else
		{
			badgesByController.Add(promoBadgeController, data);
		}
	}
	
	public void SetCooldown(float cooldown)
	{
		foreach (System.Collections.Generic.KeyValuePair<UIPromoBadgeController, BadgeData> pair in badgesByController)
		{
			pair.Value.cooldown = cooldown;
			
			// The reset uses the new cooldown, so changing it restarts every badge's countdown
			// from the full lifetime.
			pair.Value.ResetRemainingTime();
		}
	}
	
	public void Activate()
	{
		foreach (System.Collections.Generic.KeyValuePair<UIPromoBadgeController, BadgeData> pair in badgesByController)
		{
			UIPromoBadgeController controller = pair.Key;
			BadgeData data = pair.Value;

			data.ResetRemainingTime();

			if (data.badgeGo != null)
			{
				data.badgeGo.SetActive(true);
				controller.OnShow ();
				
				//Activate button as well
				McPromoBtn btn = data.badgeGo.GetComponent<McPromoBtn> ();
				if (btn != null)
				{
					btn.Setup ();
					btn.SetEnabled (true);
				}
			}
		}
	}
	
	public void SetFixedState(bool fix)
	{
		this.fix = fix;
		// Fixing also refills every timer, so once the state is unfixed the countdown starts over
		// from the full lifetime.
		if (fix)
		{
			foreach (System.Collections.Generic.KeyValuePair<UIPromoBadgeController, BadgeData> pair in badgesByController)
				pair.Value.ResetRemainingTime();
		}
	}
	
	//returns if the carousel item has been expired
	public bool Update(float deltaTime)
	{
		if (fix)
			return false;
		
		bool deactivated = false;
		
		foreach (System.Collections.Generic.KeyValuePair<UIPromoBadgeController, BadgeData> pair in badgesByController)
		{
			UIPromoBadgeController controller = pair.Key;
			BadgeData data = pair.Value;

			data.DecreaseTime(deltaTime);
			
			// With 3.4 seconds in total and 0.4 of exit animation, the exit animation starts once
			// 3 seconds have elapsed; the flag stops it from starting again on later frames.
			if(!data.triggeredExitAnim && data.remainingTime <= data.exitAnimTime)
			{
				data.triggeredExitAnim = true;
				controller.StartExitAnim();
			}
			
			if (data.remainingTime <= 0.0f)
			{
				// A single expired badge makes the whole item report expiry, while every badge
				// keeps being counted down.
				deactivated = true;
			}
		}
		
		return deactivated;
	}
	
	public void Deactivate()
	{
		//Actually deactivate the gameobjects
		foreach (System.Collections.Generic.KeyValuePair<UIPromoBadgeController, BadgeData> pair in badgesByController)
		{
			UIPromoBadgeController controller = pair.Key;
			BadgeData data = pair.Value;
			
			controller.Hide ();
			data.badgeGo.SetActive(false);
		}
	}
}
