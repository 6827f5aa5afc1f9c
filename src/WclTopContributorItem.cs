/*
 * Fills one recycled leaderboard row whenever the scroller gives it a new index, taking the entry
 * from WclManager and showing its name, level, rank title, winnings, flag, rank badge and avatar.
 * The local player's own row uses locally held level data and gets its own background and name
 * colour. Avatars come through the sprite cache with success and failure callbacks. The stored
 * avatarUrl lets a late reply for a previous entry be ignored, and failed loads are retried up to
 * a fixed limit before the default sprite is kept.
 */
using SmartScrollerNamepace = UI.SmartScroller;
using UnityEngine;
using UnityEngine.UI;
using System;
using Mit_Facebook.Utils;

public class WclTopContributorItem : SmartScrollerNamepace.SScrollItem {
	/// <summary>
	/// Ranks up to this value use the medium badge, and higher ranks fall through to the normal
	/// badge.
	/// </summary>
	private const int MAX_RANK = 100;

	public Text name;
	public Text level;
	public Text expType;
	public Text points;
	public Image flag;
	public Image avatar;
	public Image bg;
	public Image bg2;

	// For the players with ranks
	public GameObject rankBG;
	public GameObject rankImportantBG;
	public GameObject importantRankGo;
	public Text tfImportantRank;
	public Image importantRankImage;
	public GameObject mediumRankGo;
	public Text tfMediumRank;
	public GameObject normalRankGo;
	public Text tfNormalRank;
	public Sprite[] ranksSprites;

	private string avatarUrl;
	private int avatarFailReceivedAttempts = 0;
	/// <summary>
	/// Failures allowed before the default avatar is kept; with 7, the first request plus six
	/// retries are tried.
	/// </summary>
	private int avatarFailReceivedMaxAttempts = 7;
	private bool isPlayer;
	private soccer.leaderboard_entry data;

	public override void OnItemIndexChanged(int newIndex) {
		data = Manager<WclManager>.Get().GetTopContributorAt(newIndex);
		isPlayer = data.user_id == PlayerData.Instance.userData.id;
		string levelText = isPlayer ? PlayerData.Instance.userData.level.ToString() : Manager<LevelPerceptionManager>.Get().GetVisiblePlayerLevel(data.user_id, data.level).ToString();
		string expText = isPlayer ? ConfigurationManager.Instance.GetUserRank(PlayerData.Instance.userData.level) : ConfigurationManager.Instance.GetUserRank(data.level);
		string nameText = data.display_name;

		// Guest names keep their full text, and all other names are shortened by the helper using
		// the configured limit.
		if(!nameText.StartsWith(ServerConnection.Instance.guestPrefix)){
			string maxCharacter = ConfigurationManager.Instance.GetUsernameLimitCharacters();
			nameText = GameUtils.GetSubstringBeforeLastOcurrenceOf(nameText,maxCharacter);
		}
		name.text = nameText;

		level.text = levelText;
		expType.text = expText;
		points.text = data.winnings.ToString();
		flag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(data.country_code);

		SetRank((int)data.rank);

		RetrieveData();

		// Each background is toggled only when its state differs; one shows on the player's row
		// and the other on every other row.
		if(bg.gameObject.activeSelf != isPlayer)
			bg.gameObject.SetActive(isPlayer);
		if(bg2.gameObject.activeSelf == isPlayer)
			bg2.gameObject.SetActive(!isPlayer);
		name.color = isPlayer ? Color.white : new Color(0.254f, 0.86f, 0.45f);
	}

	public void SetRank(int rank){
		if(rank <= 3){
			rankImportantBG.SetActive(true);
			importantRankGo.SetActive(true);
			normalRankGo.SetActive(false);
			mediumRankGo.SetActive(false);

			// Ranks 1 to 3 pick sprites 0 to 2, so ranksSprites needs at least three entries and
			// the rank must be positive.
			importantRankImage.sprite = ranksSprites[rank-1];

		}else if(rank <= MAX_RANK){
			rankImportantBG.SetActive(false);
			importantRankGo.SetActive(false);
			normalRankGo.SetActive(false);
			mediumRankGo.SetActive(true);

			tfMediumRank.text = rank.ToString();

		}else{
			rankImportantBG.SetActive(false);
			importantRankGo.SetActive(false);
			mediumRankGo.SetActive(false);
			normalRankGo.SetActive(true);

			tfNormalRank.text = (rank <= MAX_RANK ? "#" : String.Empty) + rank.ToString();
		}
	}

	public void RetrieveData() {
		// Resetting the counter gives each newly shown entry its own retry budget.
		avatarFailReceivedAttempts = 0;
		ComputeAvatar();
	}

	private void OnAvatarReceived(Sprite avatarSprite, string requestedUrl) {
		// A reply for a URL other than the current one belongs to an entry this recycled row no
		// longer shows.
		if (avatarUrl != requestedUrl) { return; }
		avatarFailReceivedAttempts = 0;
		avatar.sprite = avatarSprite;
	}

	private void OnAvatarFailedReceived(string requestedUrl) {
		avatarFailReceivedAttempts++;
		if (avatarFailReceivedAttempts >= avatarFailReceivedMaxAttempts) {
			avatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
		} else {
			ComputeAvatar();
		}
	}

	private void ComputeAvatar() {
		string category = SpriteCacheManager.TEMPORARY_CATEGORY;

		// Create the url based on the type of user.
		if (data.user_id != string.Empty) {
			avatarUrl = ServerConnection.Instance.GetAvatarUrl(data.user_id, ServerConnection.AvatarUrlSizeTier.Small);
			if(data.display_name.StartsWith(ServerConnection.Instance.guestPrefix)){
				avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
				category = SpriteCacheManager.PERMANENT_CATEGORY;
			}
		} else {
			avatarUrl = FacebookUtil.GetGraphApiPictureUrl(data.facebook_id, 128);
		}

		// Get the sprite from the cache
		Sprite avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, category, OnAvatarReceived, OnAvatarFailedReceived);
		// Null means the picture is not in the cache yet; the default shows until a callback
		// supplies the real sprite or the retries run out.
		if (avatarSprite == null) {
			avatar.sprite = Manager<UIData>.Get().DefaultAvatarSprite;
		}
	}

	public void Signal_OnFriendRelease(){
		UIRoot.Instance.ShowUserInfoPanel(data.user_id);
	}
}
