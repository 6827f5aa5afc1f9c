// The "free cash" button of a screen: its click is passed to the screen that set it up, as Signal_OnFreeCoinsRelease.
using UnityEngine;
using UnityEngine.UI;

public class UIFreeCashButton : MonoBehaviour
{
	public Button button;

	private GameObject owner;

	void Awake()
	{
		button.onClick.AddListener(OnClick);
	}

	public void Setup(GameObject owner)
	{
		this.owner = owner;
	}

	private void OnClick()
	{
		if (owner != null)
			owner.SendMessage("Signal_OnFreeCoinsRelease", SendMessageOptions.DontRequireReceiver);
	}
}
