// Asks a guest to sign in with Facebook to play with friends (with the sign-in prize); not signed in, the guest stays as they are.
using UnityEngine;

public class UIFacebookInviteLoginPanel : MonoBehaviour
{
	public void OnShow()
	{
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void OnHide()
	{
	}

	public void Signal_OnLoginRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveFacebookInviteLoginPanel();
		UIRoot.Instance.ShowWaitConnectionPanel(false);
		LoginManager.Instance.LoginWithFacebook(LoginManager.ConnectionSituation.FacebookPrize);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveFacebookInviteLoginPanel();
	}
}
