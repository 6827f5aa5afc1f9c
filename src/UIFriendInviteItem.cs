using Mit_Facebook.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UIFriendInviteItem : MonoBehaviour
{
    public Text tfUserName;
    public Toggle check;

    private FacebookUser fbUser;

    public void Setup(FacebookUser fbUser, bool checkActive)
    {
        this.fbUser = fbUser;
        if (tfUserName != null)
            tfUserName.text = fbUser.Name;
        SetCheckActive(checkActive);
    }

    public void SetCheckActive(bool active)
    {
        check.isOn = active;
    }

    public void Signal_OnCheckRelease()
    {
        check.isOn = !check.isOn;
        GetComponentInParent<UIFriendsInvitePanel>().OnFriendCheckChanged(fbUser, check.isOn);
    }
}
