/*
 * Button handlers: request and send open the send-gifts panel with true or false, and invite calls
 * the manager's native-selector invite with null.
 */
using UnityEngine;

public class UIPlayWithFriendsSendSection : MonoBehaviour
{
    void Start()
    {
    }
    
    void Update()
    {
    }

    public void Signal_OnRequestClick()
    {
        UIRoot.Instance.ShowSendGiftsPanel(true);
    }

    public void Signal_OnSendClick()
    {
        UIRoot.Instance.ShowSendGiftsPanel(false);
    }

    public void Signal_OnInviteClick()
    {
        PlayWithFriendsManager.Instance.InviteFriendsByNativeSelector(null);
    }
}
