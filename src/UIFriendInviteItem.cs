// A Facebook friend in the invite list: name and a check that tells the panel whether to invite them.
using Mit_Facebook.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendInviteItem : MonoBehaviour
{
	public Text tfName;
	public GameObject checkGo;

	private FacebookUser facebookUser;
	private bool checkActive;

	public void Setup(FacebookUser user, bool isChecked)
	{
		facebookUser = user;
		tfName.text = user.Name;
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
		GetComponentInParent<UIFriendsInvitePanel>().OnFriendCheckChanged(facebookUser, checkActive);
	}
}
