/*
 * Fills a player badge from PlayerData with the level as text and the received avatar. If no
 * avatar has been received yet, it shows the default sprite and a loading indicator. While the
 * indicator is active, Update spins it at 150 degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;
using Mit_Facebook;

public class UIPlayerLabel : MonoBehaviour
{
	public Image avatarImage;
	public GameObject loadingAvatar;
	public RectTransform rectTransform;
	public Animation anim;
	public Text tfLevel;

	public void FillData()
	{
		if (PlayerData.Instance.avatarReceived)
		{
			loadingAvatar.SetActive(false);
			SetupAvatarImage(PlayerData.Instance.userData.avatar);
		}
		else
		{
			loadingAvatar.SetActive(true);
			SetupAvatarImage(UIData.Get().DefaultAvatarSprite);
		}
		var userData = PlayerData.Instance.userData;
		tfLevel.text = userData.level.ToString();
	}

	public void SetAnimEnabled(bool value)
	{
		anim.enabled = value;
	}

	private void SetupAvatarImage(Sprite sprite)
	{
		avatarImage.sprite = sprite;
	}

	void Update()
	{
		if (loadingAvatar.activeSelf)
		{
			var rotAngle = TimeManager.Instance.MasterSource.DeltaTime * 150f;
			loadingAvatar.transform.Rotate(-Vector3.forward, rotAngle, Space.World);
		}
	}
}
