/*
 * Describes one special-event notice and decides, from the player's level and the active UI page,
 * whether it may be shown now.
 */
using System.Linq;

public class EventNoticeData {
    private const string PLAYER_PREFS_VISIBILITY_ID = "event_notice_shown_";
    public bool shown;

    public int id;
    public int eventId;
    public string titleId;
    public string descriptionId;
    public float timeQuantity;
    public int minLevel;
    public int maxLevel;
    public string[] pages;
    public EventNoticeTimeAnchor timeAnchor;

    public bool canBeShown {
        get {
            var level = PlayerData.Instance.userData.level;
            // Both level bounds are inclusive.
            bool inLevelRange = level >= minLevel && level <= maxLevel;
            // A null or empty page list accepts every page.
            bool onPage = pages == null || pages.Length <= 0 || pages.Contains(UIManager.Instance.ActivePageName);
            return inLevelRange && onPage;
        }
    }
}
