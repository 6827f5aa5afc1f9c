/// <summary>
/// Badge with no members of its own, using all of UISpecialEventBadgeBase's behaviour unchanged.
/// </summary>
public class UISpecialEventBadge : UISpecialEventBadgeBase
{
}
