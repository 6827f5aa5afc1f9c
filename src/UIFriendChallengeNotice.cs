// The notice of a friend's challenge (who challenges, accept or decline) or of a friend's decline; it goes away when the challenge is no longer valid or times out.
using SoccerNotification;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendChallengeNotice : Notification
{
	public Text tfName;
	public Button btAccept;
	public float defaultTimeout = 10f;

	private PlayWithFriendsManager.FriendsChallengesRequestData data;
	private float timeout;
	private float shownTime;
	private bool closing;

	public override void OnShow(NotificationData notifData)
	{
		base.OnShow(notifData);
		data = ((FriendChallangeNotifData)notifData).data;

		// A challenge (its request), or a friend's decline of the player's own challenge, with nothing to accept.
		soccer.friend_info friend = PlayWithFriendsManager.Instance.GetFriend(data.matchRequestData != null ? data.matchRequestData.opponent_id : data.declinedData.opponent_id);
		tfName.text = friend != null ? friend.display_name : string.Empty;
		btAccept.interactable = data.matchRequestData != null;
		timeout = notifData.timeout > 0f ? notifData.timeout : defaultTimeout;
		shownTime = Time.realtimeSinceStartup;
		closing = false;
		GameAudioManager.Instance.PlaySound("menu_panel");
	}

	public override void OnChangeTimeOut(float newTimeout)
	{
		base.OnChangeTimeOut(newTimeout);
		timeout = newTimeout;
	}

	public PlayWithFriendsManager.FriendsChallengesRequestData GetData()
	{
		return data;
	}

	public void InvalidRequest()
	{
		btAccept.interactable = false;
		Close();
	}

	public void Signal_OnAcceptRelease()
	{
		if (closing)
			return;

		GameAudioManager.Instance.PlaySound("click");
		if (data.AcceptCallback != null)
			data.AcceptCallback(data.matchRequestData);
		Close();
	}

	public void Signal_OnDeclineRelease()
	{
		if (closing)
			return;

		GameAudioManager.Instance.PlaySound("click");
		Decline();
	}

	void Decline()
	{
		if (data.DeclineCallback != null)
			data.DeclineCallback(data.matchRequestData);
		Close();
	}

	void Close()
	{
		if (closing)
			return;

		closing = true;
		OnHide();
	}

	void Update()
	{
		if (!closing && data != null && Time.realtimeSinceStartup - shownTime > timeout)
			Decline();
	}
}
