/*
 * Shows one friend's avatar badge in the 3D career view, with a spinning loading icon until the
 * sprite cache delivers the avatar. Setup binds the badge to a friend_progress entry and its
 * parent group, looks up the friend's info, and starts the avatar load. ToggleVisibility fades the
 * backgrounds, plus sign, avatar and spinner over a quarter second. While the badge is hidden,
 * taps do not open the user-info panel.
 */
using System;
using System.Collections;
using soccer;
using UnityEngine;
using DALTETEC.Core;

public class UIFriendLabel : MonoBehaviour
{
	public SpriteRenderer bg1;
	public SpriteRenderer bg2;
	public SpriteRenderer mask;
	public SpriteRenderer plus;
	public SpriteRenderer avatarImage;
	public SpriteRenderer loading;

	private string avatarUrl;
	private friend_progress friendProgres;
	private friend_info currentFriend;
	private UIFriendsGroup parent;

	[NonSerialized]
	public bool visible = true;

	void Start()
	{
		// Taps are hit-tested against the career 3D camera, so a Click3DController on this object
		// and a ready Career3DManager are required by Start.
		GetComponent<Click3DController>().referenceCamera = Manager<Career3DManager>.Get().career3DCamera.GetComponent<Camera>();
	}

	public void Setup(UIFriendsGroup parent, friend_progress friend)
	{
		// This is a reference comparison: passing the same friend_progress object again returns
		// early and keeps the avatar and any running fade. A different object reloads, even if its
		// contents are equal.
		if((object)friend == (object)this.friendProgres)
		{
			return;
		}

		ToggleBg(true);
		StopAllCoroutines();

		this.friendProgres = friend;
		this.parent = parent;
		this.currentFriend = PlayWithFriendsManager.Instance.GetFriend(this.friendProgres.user_id);

		Sprite defaultSprite = Manager<UIData>.Get().DefaultAvatarSprite;
		this.avatarImage.sprite = defaultSprite;
		// Scales the avatar so it is 0.65 units wide for any sprite size; for example, a sprite
		// 1.3 units wide gets a scale of 0.5. Both axes use the width, so the aspect ratio is
		// kept.
		this.avatarImage.transform.localScale = new Vector3(0.65f / defaultSprite.bounds.size.x, 0.65f / defaultSprite.bounds.size.x);
		this.loading.gameObject.SetActive(true);

		LoadAvatar();
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}

	private void SetupAvatarImage(Sprite sprite, bool assign = true)
	{
		this.avatarImage.sprite = sprite;
		this.avatarImage.transform.localScale = new Vector3(0.65f / sprite.bounds.size.x, 0.65f / sprite.bounds.size.x);
	}

	/// <summary>
	/// Ignores callbacks for any URL other than the last one requested, and returns if the loading
	/// object is already gone.
	/// </summary>
	void OnAvatarReceived(Sprite avatarSprite, string requestedUrl)
	{
		if(this.avatarUrl != requestedUrl)
		{
			return;
		}

		if(this.loading == null)
		{
			return;
		}

		if(this.loading.gameObject == null)
		{
			return;
		}

		this.loading.gameObject.SetActive(false);
		SetupAvatarImage(avatarSprite, true);
	}

	void OnAvatarFailedReceived(string requestedUrl)
	{
		if(this.avatarUrl != requestedUrl)
		{
			return;
		}

		this.loading.gameObject.SetActive(false);
	}

	/// <summary>
	/// Opens the user-info panel only when the badge is visible, career-page taps are allowed, and
	/// the parent group accepts the click.
	/// </summary>
	public void OnShowCurrentPlayer()
	{
		if(visible && UICareer3DPage.canTap && parent.OnFirendLabelClick())
		{
			UIRoot.Instance.ShowUserInfoPanel(currentFriend.user_id);
		}
	}

	public void OnClickDown()
	{
		UIFriendsGroup.willClose = false;
	}

	public void ToggleBg(bool round)
	{
		if(bg1 != null && !bg1.gameObject.activeSelf)
		{
			bg1.gameObject.SetActive(true);
		}

		if(bg2 != null && bg2.gameObject.activeSelf)
		{
			bg2.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Requests the small avatar size. Guests use the shared default URL in the permanent category.
	/// A sprite returned right away shows at once; otherwise the default avatar shows with the
	/// spinner until a callback arrives.
	/// </summary>
	private void LoadAvatar()
	{
		if(currentFriend == null)
		{
			return;
		}

		string cacheCategory = SpriteCacheManager.TEMPORARY_CATEGORY;
		avatarUrl = ServerConnection.Instance.GetAvatarUrl(currentFriend.user_id, ServerConnection.AvatarUrlSizeTier.Small);
		if(currentFriend.display_name.StartsWith(ServerConnection.Instance.guestPrefix))
		{
			avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();
			cacheCategory = SpriteCacheManager.PERMANENT_CATEGORY;
		}

		Sprite avatarSprite = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, cacheCategory, OnAvatarReceived, OnAvatarFailedReceived);
		if(avatarSprite == null)
		{
			SetupAvatarImage(Manager<UIData>.Get().DefaultAvatarSprite, false);
			this.loading.gameObject.SetActive(true);
		}
		else
		{
			SetupAvatarImage(avatarSprite, false);
			this.loading.gameObject.SetActive(false);
		}
	}

	public void ToggleVisibility(bool visible)
	{
		StopAllCoroutines();
		StartCoroutine(ToggleVisiblityInternal(visible));
	}

	public void ToggleOtherFriends(bool value)
	{
		plus.gameObject.SetActive(value);
	}

	/// <summary>
	/// The visible flag changes immediately. Each tint is lerped toward white or clear with t =
	/// elapsed / 0.25, reaching 1 by the last frame. The mask turns on at once when showing, but
	/// turns off only after 0.12 s when hiding.
	/// </summary>
	IEnumerator ToggleVisiblityInternal(bool visible)
	{
		this.visible = visible;
		float duration = 0.25f;
		float elapsed = 0f;

		if(visible && mask != null)
		{
			mask.enabled = true;
		}

		while(elapsed < duration)
		{
			elapsed += TimeManager.deltaTime;

			if(bg1 != null)
			{
				bg1.color = Color.Lerp(bg1.color, visible ? Color.white : Color.clear, elapsed / duration);
			}

			if(bg2 != null)
			{
				bg2.color = Color.Lerp(bg1.color, visible ? Color.white : Color.clear, elapsed / duration);
			}

			if(plus != null)
			{
				plus.color = Color.Lerp(bg1.color, visible ? Color.white : Color.clear, elapsed / duration);
			}

			if(elapsed > 0.12 && mask != null && mask.enabled && !visible)
			{
				mask.enabled = false;
			}

			avatarImage.color = Color.Lerp(bg1.color, visible ? Color.white : Color.clear, elapsed / duration);
			loading.color = Color.Lerp(bg1.color, visible ? Color.white : Color.clear, elapsed / duration);

			yield return null;
		}
	}

	void Update()
	{
		if(this.loading.gameObject.activeSelf)
		{
			// Spins the loading icon at 150 degrees per second of master-clock time while it is
			// shown.
			float angle = TimeManager.Instance.MasterSource.DeltaTime * 150f;
			this.loading.transform.Rotate(-Vector3.forward, angle, Space.Self);
		}
	}
}
