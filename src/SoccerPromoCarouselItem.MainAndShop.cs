using UnityEngine;

/// <summary>
/// General assumptions: a carousel item cannot be activated until is deactivated.
/// There's a constant "cooldown" value which should be the time between two different PromoCarouselItem.
/// Meanwhile, the exit animation time adds to the cooldown, so there are two wait times to take account of.
/// THE KEY OF THE MECHANIC IS:
/// 1. WHEN THE ITEM IS ACTIVATED, THE REMAINING TIME IS SET TO THE COOLDOWN VALUE + THE ANIMATION TIME
/// 2. WHEN THE REMAINING TIME REACHES THE ANIMATION TIME VALUE, WE TELL THE animation TO END.
/// 3. AFTER THE COOLDOWN HAS LAPSED, THE REMAINING TIME IS THE ANIMATION TIME, SO THE EXIT ANIMATION PLAYS OUT
/// 4. AFTER ALL THIS CYCLE, WHEN THE REMAINING TIME IS EQUAL OR LOWER THAN ZERO THE ITEM IS DEACTIVATED AND ANOTHER ITEM ACTIVATED THE CYCLE STARTS AGAIN.
/// </summary>

public class SoccerPromoCarouselItem_Main : SoccerPromoCarouselItem
{
	private UnityEngine.GameObject smallBadge;
	private UIPromoBadgeController badgeController;

	/// <summary>
	/// The exit animation length is read from badgeController, so it must be non-null at
	/// construction.
	/// </summary>
	public SoccerPromoCarouselItem_Main(string itemId, int priority, float cooldown, global::CyveNix.Carousel.Carousel carousel,
		UnityEngine.GameObject smallBadge, UIPromoBadgeController badgeController)
		: base(itemId, priority, cooldown, carousel, badgeController.GetExitAnimationDuration())
	{
		this.smallBadge = smallBadge;
		this.badgeController = badgeController;
	}

	protected override void ShowBadge(bool advanceForward)
	{
		smallBadge.SetActive(true);
		badgeController.OnShow();

		//Activate button as well
		McPromoBtn btn = smallBadge.GetComponent<McPromoBtn>();
		// Badges without a McPromoBtn are shown without button setup.
		if (btn != null)
		{
			btn.Setup();
			btn.SetEnabled(true);
		}
	}

	protected override void TriggerBadgeExitAnimation(bool advanceForward)
	{
		badgeController.StartExitAnim();
	}

	protected override void HideBadge()
	{
		//Actually deactivate the gameobjects
		badgeController.Hide();
		smallBadge.SetActive(false);
	}
}

/// <summary>
/// Shop badges are drawn by SoccerPromotions, looked up by ItemId; this item only holds the prefabs
/// and forwards show, exit and hide calls.
/// </summary>
public class SoccerPromoCarouselItem_Shop : SoccerPromoCarouselItem
{
	private global::UnityEngine.GameObject bigBadgePrefab;
	private global::UnityEngine.GameObject gfxPrefab;

	/// <summary>
	/// Passes a fixed exit animation length instead of asking a controller; SetExitAnimDuration can
	/// replace it later.
	/// </summary>
	public SoccerPromoCarouselItem_Shop(string itemId, int priority, float cooldown, CyveNix.Carousel.Carousel carousel,
		global::UnityEngine.GameObject bigBadgePrefab, global::UnityEngine.GameObject gfxPrefab)
		: base(itemId, priority, cooldown, carousel, 100.2f)
	{
		this.bigBadgePrefab = bigBadgePrefab;
		this.gfxPrefab = gfxPrefab;
	}

	public global::UnityEngine.GameObject BigBadgePrefab
	{
		get { return bigBadgePrefab; }
	}

	public global::UnityEngine.GameObject GfxPrefab
	{
		get { return gfxPrefab; }
	}

	protected override void ShowBadge(bool advanceForward)
	{
		// The direction flag is forwarded unchanged; SoccerPromotions decides how it is shown.
		SoccerPromotions.Instance.ShopBadge_ShowBadge(ItemId, advanceForward);
	}

	protected override void TriggerBadgeExitAnimation(bool advanceForward)
	{
		SoccerPromotions.Instance.ShopBadge_TriggerBadgeExitAnimation(ItemId, advanceForward);
	}

	protected override void HideBadge()
	{
		SoccerPromotions.Instance.ShopBadge_HideBadge(ItemId);
	}
}
