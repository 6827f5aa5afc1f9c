// The bar showing the player's coins (soft currency) and cash (hard currency), counting to new values, with the "+" buttons to the shop.
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;

public class UICurrencyBar : MonoBehaviour
{
	public static Vector3 COINS_POS;
	public static Vector3 CASH_POS;

	public Text tfSoftCurrency;
	public Text tfHardCurrency;
	public Image softCurrencyIcon;
	public Image hardCurrencyIcon;
	public GameObject softCurrencyPlusButton;
	public GameObject hardCurrencyPlusButton;
	public float lerpSpeed = 4f;

	public bool updateInterfaceEnabled = true;
	public bool LerpingSoftCurrencyEnabled = true;
	public bool LerpingHardCurrencyEnabled = true;

	private double displayedSoft;
	private double displayedHard;
	private ulong targetSoft;
	private ulong targetHard;

	public void UpdateInterface()
	{
		UpdateCurrencyBar();
	}

	public void UpdateCurrencyBar(bool lerp = true)
	{
		UpdateInterfaceCurrency(false, lerp);
		UpdateInterfaceCurrency(true, lerp);
	}

	public void UpdateInterfaceCurrency(bool hardCurrency)
	{
		UpdateInterfaceCurrency(hardCurrency, true);
	}

	private void UpdateInterfaceCurrency(bool hardCurrency, bool lerp)
	{
		if (!updateInterfaceEnabled || PlayerData.Instance == null || PlayerData.Instance.userData == null)
			return;
		if (hardCurrency)
		{
			targetHard = (ulong)PlayerData.Instance.userData.hardCurrency;
			if (!lerp || !LerpingHardCurrencyEnabled)
				displayedHard = targetHard;
		}
		else
		{
			targetSoft = (ulong)PlayerData.Instance.userData.softCurrency;
			if (!lerp || !LerpingSoftCurrencyEnabled)
				displayedSoft = targetSoft;
		}
		ShowValues();
	}

	public void SetSoftCurrencyValue(ulong value)
	{
		targetSoft = value;
		displayedSoft = value;
		ShowValues();
	}

	public void EnableSoftCurrencyPlusButton()
	{
		SetActive(softCurrencyPlusButton, true);
	}

	public void DisableSoftCurrencyPlusButton()
	{
		SetActive(softCurrencyPlusButton, false);
	}

	public void EnableHardCurrencyPlusButton()
	{
		SetActive(hardCurrencyPlusButton, true);
	}

	public void DisableHardCurrencyPlusButton()
	{
		SetActive(hardCurrencyPlusButton, false);
	}

	private static void SetActive(GameObject go, bool active)
	{
		if (go != null)
			go.SetActive(active);
	}

	private void ShowValues()
	{
		if (tfSoftCurrency != null)
			tfSoftCurrency.text = ((ulong)System.Math.Round(displayedSoft)).FormatGroupSeparator();
		if (tfHardCurrency != null)
			tfHardCurrency.text = ((ulong)System.Math.Round(displayedHard)).FormatGroupSeparator();
	}

	private double Approach(double displayed, ulong target)
	{
		double next = displayed + (target - displayed) * Mathf.Clamp01(lerpSpeed * Time.deltaTime);
		return System.Math.Abs(target - next) < 1.0 ? target : next;
	}

	void Update()
	{
		if (softCurrencyIcon != null)
			COINS_POS = softCurrencyIcon.transform.position;
		if (hardCurrencyIcon != null)
			CASH_POS = hardCurrencyIcon.transform.position;
		if (LerpingSoftCurrencyEnabled && displayedSoft != targetSoft)
			displayedSoft = Approach(displayedSoft, targetSoft);
		if (LerpingHardCurrencyEnabled && displayedHard != targetHard)
			displayedHard = Approach(displayedHard, targetHard);
		ShowValues();
	}
}
