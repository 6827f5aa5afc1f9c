/*
 * Shows a popup announcing an unlock. Awake builds the collect particle effect and two shop-ball
 * item views once. OnShow fills the localized texts, freezes the internal legacy animation on its
 * first frame, plays the entrance and starts a coroutine that holds back the continue button.
 * Continue or close sets the shared exiting flag and clears the animator's entering flag. Update
 * then polls the animator until layer 0 reports the PopupStart path, removes the panel through
 * UIRoot and notifies any active UIRewardPage. Setup must run before OnShow, because OnShow reads
 * the static list's Count.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UIUnlockPanel : MonoBehaviour {
	/// <summary>
	/// Full-path hash compared in Update. It is only checked while exiting, so sitting in this
	/// state during the entrance does not remove the panel.
	/// </summary>
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	
	public Text tfTitle;
	public Text tfDescr;
	public GameObject ShopBallItemPrefab;
	public GameObject Item1Root;
	public GameObject Item2Root;
	

	public Text tfShareFacebook;
	public Text tfShareTweet;
	public Button continueBtn;
	public Button shareOnFacebookBtn;
	public Button shareOnTwitterBtn;
	
	public Text tfContinue;
	
	public Animator anim;
	public Animation internalAnim;

	public GameObject collectFxPlaceholder;
	public ParticleSystem collectFxPrefab;	
	private ParticleSystem collectFxParticleSystem;

	private bool exiting;
	private static List<int> itemIdList = null;
	
	public static void Setup(List<int> _itemIdList)
	{
		itemIdList = _itemIdList;
	}

	public void OnShow() {

		if(itemIdList.Count > 2)
		{
		}

		tfTitle.text = LocalizationManager.Instance.GetLocaleString("unlock_title");
		tfDescr.text = LocalizationManager.Instance.GetLocaleString("unlock_descr");
		tfContinue.text = LocalizationManager.Instance.GetLocaleString("menu_continue");

		tfShareFacebook.text = LocalizationManager.Instance.GetLocaleString("menu_share");
		tfShareTweet.text = LocalizationManager.Instance.GetLocaleString("menu_share");


        continueBtn.gameObject.SetActive(true);
		
		// Speed zero with normalizedTime zero poses the clip at its first frame and keeps it there
		// after Play instead of letting it run.
		internalAnim[internalAnim.clip.name].normalizedTime = 0.0f;
		internalAnim[internalAnim.clip.name].speed = 0.0f;
		internalAnim.Sample();
		internalAnim.Play();

		GameAudioManager.Instance.PlaySound("menu_congratulation_panel");
		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		exiting = false;
		
		// The coroutine runs synchronously up to its first yield. With no connection-wait panel
		// showing, the continue button enabled above is hidden again before OnShow returns.
		StartCoroutine(UnlockAnimCoroutine());
	}



	protected void OnBackButtonAction() 
	{
		// While the Facebook share button is active, the back key takes the collect path with its
		// effect and delay; otherwise it takes the plain close.
		if(shareOnFacebookBtn.IsActive())
		{
			Signal_OnContinueRelease();
		}
		else
		{
			Signal_OnCloseRelease();
		}
	}

	public void Signal_OnContinueRelease() {
		if (exiting) {
			return;
		}
		GameAudioManager.Instance.PlaySound("click");
		GameAudioManager.Instance.PlaySound("menu_button_collect");
		
		collectFxParticleSystem.Play();
		continueBtn.gameObject.SetActive(false);

		// The coroutine sets exiting before its first yield, so a second tap is ignored at once.
		// The 0.5 second wait lets the collect effect play before the exit animation starts.
		StartCoroutine(ClosePopupInternalDelayed(0.5f));
	}

	

	public void Signal_OnCloseRelease() {
		if (exiting) {
			return;
		}
		GameAudioManager.Instance.PlaySound("click");
		ClosePopupInternal();
	}

	public void Signal_ShareOnFacebookRelease() {
		GameAudioManager.Instance.PlaySound("click");

		shareOnFacebookBtn.interactable = false;
		//not currently implemented
	}
	public void Signal_ShareOnTweetRelease() {
		GameAudioManager.Instance.PlaySound("click");

		shareOnTwitterBtn.interactable = false;
		//not currently implemented
	}

	private IEnumerator ClosePopupInternalDelayed(float delay) {
		exiting = true;
		
		yield return new WaitForSeconds(delay);
		
		anim.SetBool("entering", false);	
	}

	private void ClosePopupInternal() {
		if (exiting) {
			return;
		}
		exiting = true;
		anim.SetBool("entering", false);		
	}
	
	private IEnumerator UnlockAnimCoroutine() {

		// While the connection-wait panel is visible, the continue button stays as OnShow left it;
		// the check repeats at the end of every frame.
		if (UIRoot.Instance != null && UIRoot.Instance.waitConnectionPanelGo != null) 
		{
			while (UIRoot.Instance.waitConnectionPanelGo.activeInHierarchy) {
				yield return new WaitForEndOfFrame();
			}
		}
		
		
		continueBtn.gameObject.SetActive(false);
		
		// 0.8 s plus 0.6 s: the continue button reappears 1.4 s after the connection-wait panel is
		// gone.
		yield return new WaitForSeconds(0.8f);

		yield return new WaitForSeconds(0.6f);
		continueBtn.gameObject.SetActive(true);
	}
			

	

	private void Awake() {
		collectFxParticleSystem = Instantiate(collectFxPrefab) as ParticleSystem;
		collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
		collectFxParticleSystem.transform.localPosition = Vector3.zero;
		collectFxParticleSystem.transform.localRotation = Quaternion.identity;


		GameObject newUnlockItem = (GameObject)Instantiate(ShopBallItemPrefab, Item1Root.transform.localPosition, Quaternion.identity);
		newUnlockItem.name = "item1";
		// With worldPositionStays false the prefab keeps its local values. The anchoredPosition
		// and scale set below then centre the item at scale one in its root, overriding the
		// position passed to Instantiate.
		newUnlockItem.transform.SetParent(Item1Root.transform, false);
		RectTransform itemRect = newUnlockItem.GetComponent<RectTransform>();
		itemRect.anchoredPosition = new Vector2(0f, 0f);
		itemRect.localScale = Vector3.one;
		
		
		GameObject newUnlockItem2 = (GameObject)Instantiate(ShopBallItemPrefab, Item2Root.transform.localPosition, Quaternion.identity);
		newUnlockItem2.name = "item2";
		newUnlockItem2.transform.SetParent(Item2Root.transform, false);
		RectTransform itemRect2 = newUnlockItem2.GetComponent<RectTransform>();
		itemRect2.anchoredPosition = new Vector2(0f, 0f);
		itemRect2.localScale = Vector3.one;

	}
	
	private void Update() {
		if (exiting) {
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId) {
				UIRoot.Instance.RemoveUnlockPanel();
				
				UIRewardPage existingRewardBasePage = UIManager.Instance.ActivePage.GetComponent<UIRewardPage>();
				if (existingRewardBasePage != null) 
				{
					existingRewardBasePage.OnLevelUpCompleted();
				}
			}
		}
	}

}
