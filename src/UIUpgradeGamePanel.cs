/*
 * Shows an upgrade prompt whose caller supplies the texts, a prize amount, a currency kind and an
 * icon index. The skippable flag decides whether the close button and danger icon appear or the
 * no-access icon shows instead. It also decides whether continue, which opens a fixed URL, closes
 * the popup too. Closing clears the animator's entering flag, and Update removes the panel through
 * UIRoot once layer 0 reaches the PopupStart path.
 */
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Core;

public class UIUpgradeGamePanel : MonoBehaviour {
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	
	public Text tfTitle;
	public Text tfDescr;
	public Text tfPrize;
	public Text tfBottomDescr;
	public Button continueBtn;
	public Button closeBtn;
	public Text tfContinue;
	public Animator anim;
	
	public Image iconProduct;
	public GameObject iconDanger;
	public GameObject iconNoAccess;

	private bool exiting;
	private int amount;
	private bool isHardCurrency;
	private int productIdx;
	private bool skippable;
	
	public void OnShow(bool _skippable, string _title, string _descr, string _bottom_descr, int _amount, bool _isGold, int _productIdx) {
		skippable = _skippable;
		amount = _amount;
		isHardCurrency = _isGold;
		productIdx = _productIdx;


		tfTitle.text = _title;
		tfDescr.text = _descr;
		tfPrize.text = StringUtils.FormatGroupSeparator(amount) + " " + (isHardCurrency ? LocalizationManager.Instance.GetLocaleString("menu_cash") : LocalizationManager.Instance.GetLocaleString("menu_coins")) + "!";
		tfBottomDescr.text = _bottom_descr;
		
		// DestroyImmediate removes the previous show's icon at once, so childCount is correct
		// before a fresh icon is added. Only the first child is cleared.
		if (iconProduct.transform.childCount > 0) {            
			DestroyImmediate(iconProduct.transform.GetChild(0).gameObject);
		}	

		// productIdx indexes the hard-currency icon list when _isGold is true and the
		// soft-currency list otherwise. The Image itself is disabled below so only the
		// instantiated child shows.
		GameObject goCurrency = (GameObject)Instantiate(isHardCurrency ? Manager<UIData>.Get().hardCurrencyIconGos[productIdx] : Manager<UIData>.Get().softCurrencyIconGos[productIdx]);
		
		goCurrency.transform.SetParent(iconProduct.transform);
		goCurrency.transform.localPosition = Vector3.zero;
		goCurrency.transform.localScale = Vector3.one;
		iconProduct.enabled = false;
		
		tfContinue.text = skippable ? LocalizationManager.Instance.GetLocaleString("upgrade_update_now") : LocalizationManager.Instance.GetLocaleString("upgrade_collect_now");

        continueBtn.gameObject.SetActive(true);
		closeBtn.gameObject.SetActive (skippable);

		iconDanger.gameObject.SetActive(skippable);
		iconNoAccess.gameObject.SetActive(!skippable);
		
		GameAudioManager.Instance.PlaySound("menu_panel");
		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		exiting = false;
	}

	protected void OnBackButtonAction() 
	{
		// Without a visible close button, the back key quits the game rather than leaving the
		// popup.
		if (closeBtn.gameObject.activeInHierarchy) 
		{
			Signal_OnCloseRelease();
		}
		else 
		{
			SoccerBackButton.Instance.QuitGame();
		}
	}

	public void Signal_OnContinueRelease() {
		GameAudioManager.Instance.PlaySound("click");

		Application.OpenURL("https://play.google.com/store/apps/details?id=com.norronor.footballstrike");

		// A non-skippable popup stays open after the URL is opened, so the player cannot get past
		// it from here.
		if (skippable) {
			ClosePopupInternal();
		} else {
		}
	}

	public void Signal_OnCloseRelease() {
		if (exiting) {
			return;
		}
		GameAudioManager.Instance.PlaySound("click");
		ClosePopupInternal();
	}

	private void ClosePopupInternal() {
		if (exiting) {
			return;
		}
		exiting = true;
		anim.SetBool("entering", false);		
	}

	private void Update() {
		if (exiting) {
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
                UIRoot.Instance.RemoveUpgradeGamePanel();
			}
		}
	}
}
