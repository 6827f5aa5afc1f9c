// The balls info panel: what the balls' power, accuracy and curve mean.
using UnityEngine;
using UnityEngine.UI;

public class UIInfoBalls : MonoBehaviour
{
	public Text tfPower;
	public Text tfAccuracy;
	public Text tfCurve;

	public void OnShow()
	{
		tfPower.text = LocalizationManager.Instance.GetLocaleString("ball_power");
		tfAccuracy.text = LocalizationManager.Instance.GetLocaleString("ball_accuracy");
		tfCurve.text = LocalizationManager.Instance.GetLocaleString("ball_curve");
		GameAudioManager.Instance.PlaySound("menu_panel", false);
	}

	public void Signal_OnCloseRelease()
	{
		GameAudioManager.Instance.PlaySound("click");
		UIRoot.Instance.RemoveInfoBallsPanel();
	}
}
