// A friend in the send-gifts list: name and a check that tells the panel whether to send them a gift.
using UnityEngine;
using UnityEngine.UI;

public class UISendGiftItem : MonoBehaviour
{
	public Text tfName;
	public GameObject checkGo;

	[HideInInspector]
	public FriendsData.UIFriendData friendData;

	private bool checkActive;

	public void Setup(FriendsData.UIFriendData data, bool isChecked)
	{
		friendData = data;
		tfName.text = data.friendInfo != null ? data.friendInfo.display_name : data.facebookUser.Name;
		SetCheckActive(isChecked);
	}

	public void SetCheckActive(bool value)
	{
		checkActive = value;
		checkGo.SetActive(value);
	}

	public void Signal_OnCheckRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		SetCheckActive(!checkActive);
		GetComponentInParent<UISendGiftsPanel>().OnFriendCheckChanged(friendData, checkActive);
	}
}
