using UnityEngine;
using UnityEngine.UI;

public class UISendGiftItem : MonoBehaviour
{
    public Text tfUserName;
    public Toggle check;

    [System.NonSerialized]
    public FriendsData.UIFriendData friendData;

    public void Setup(FriendsData.UIFriendData friendData, bool checkActive)
    {
        this.friendData = friendData;
        if (tfUserName != null)
            tfUserName.text = friendData.friendInfo != null ? friendData.friendInfo.display_name : friendData.facebookUser.Name;
        SetCheckActive(checkActive);
    }

    public void SetCheckActive(bool active)
    {
        check.isOn = active;
    }

    public void Signal_OnCheckRelease()
    {
        check.isOn = !check.isOn;
        GetComponentInParent<UISendGiftsPanel>().OnFriendCheckChanged(friendData, check.isOn);
    }
}
