// The login page: sign in as a guest or with Facebook, or play offline with the guest data kept on the device.
using UnityEngine;

public class UILoginPage : MonoBehaviour
{
	public void Signal_OnGuestRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		LoginManager.Instance.PreloaderLogin("LoginPage", true);
	}

	public void Signal_OnFacebookRelease()
	{
		if (!UIRoot.IsInputValid)
			return;

		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.ShowWaitConnectionPanel(true);
		LoginManager.Instance.LoginWithFacebook(LoginManager.ConnectionSituation.Facebook);
	}

	public void OnBtOfflineRelease()
	{
		PlayerData.Instance.loginData = new PlayerData.LoginData();
		PlayerData.Instance.loginData.realm = soccer.create_session.realm_enum.GUEST;
		PlayerData.Instance.loginData.push_notification_token = PluginsUtils.GetRemoteNotificationToken();
		PlayerData.Instance.loginData.authentication_token = PlayerPrefs.GetString(ServerConnection.tokenGuestID, string.Empty);
		PlayerData.Instance.loginData.username = string.Empty;
		PlayerData.Instance.loginData.password = string.Empty;
		PlayerData.Instance.loginData.offlineMode = true;

		PlayerData.Instance.initializeForOffline();
		ConfigurationManager.Instance.InitializeCharacterCustomizationManager();
		Manager<soccer.PlayerCustomizationDataHolder>.Get().ReadPlayerDataFromPrefs(true);

		UIRoot.Instance.RemovePanelsOfflineMode();
		GameManager.Instance.OnChangingToPage("MainPage", false);
		UIManager.Instance.GoToPage("MainPage");
	}
}
