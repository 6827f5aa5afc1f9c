// A friend's place on the career page (above or below the chapter shown): name, stage and avatar.
using soccer;
using UnityEngine;
using UnityEngine.UI;

public class UICareerFriend : MonoBehaviour
{
	public Text tfName;
	public Text tfStage;
	public Image avatarImage;

	string avatarUrl;

	public void Setup(friend_progress friend)
	{
		tfStage.text = friend.stage.ToString();
		avatarImage.sprite = Manager<UIData>.Get().DefaultAvatarSprite;

		friend_info friendInfo = PlayWithFriendsManager.Instance.GetFriend(friend.user_id);
		if (friendInfo == null)
		{
			tfName.text = string.Empty;
			return;
		}

		tfName.text = friendInfo.display_name;
		avatarUrl = ServerConnection.Instance.GetAvatarUrl(friendInfo.user_id, ServerConnection.AvatarUrlSizeTier.Small);
		Sprite avatar = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, SpriteCacheManager.TEMPORARY_CATEGORY, OnAvatarReceived, OnAvatarFailedReceived);
		if (avatar != null)
			avatarImage.sprite = avatar;
	}

	void OnAvatarReceived(Sprite avatar, string requestedUrl)
	{
		if (requestedUrl == avatarUrl)
			avatarImage.sprite = avatar;
	}

	void OnAvatarFailedReceived(string requestedUrl)
	{
	}
}
