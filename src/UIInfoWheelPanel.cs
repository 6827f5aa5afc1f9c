/*
 * Shows a popup listing the prizes of the free or gold spin wheel. OnShow gets the prize list from
 * ConfigurationManager and grows a reusable pool of prize items from the prefab. It sets up one
 * item per prize, hides the rest, and appends a filler and a description block to the grid. Update
 * keeps the background's preferred height at the item container's height plus a fixed offset. Once
 * closing has started, it also removes the panel through UIRoot when the animator reports the
 * watched state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIInfoWheelPanel : MonoBehaviour {
	
	public Text				tfTitle;
	public RectTransform	bagDescrContainer;
	public Animator 		anim;
	public GameObject 		infoWheelPrizePrefab;
	public RectTransform 	itemsParent;
	public GameObject 		filler;
	public Transform 		root;
	
	/// <summary>
	/// Full-path hash that Update compares with the base layer's current state after closing
	/// starts, to decide when to remove the panel.
	/// </summary>
	private static int		pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	private bool			exiting;


	private List<UIWheelInfoPrizeItem> wheelInfoPrizeList;
	private LayoutElement 	bgLayoutElement;
	private RectTransform	itemsParentRectTransform;

	private const  float 	CONTENT_SIZE_OFFSET = 320;

	private bool 			pageInitialized = false;

	public void OnShow(bool freeSpin)
	{
		

		// The pool list is created on first show and kept afterwards, so items made in earlier
		// shows are reused.
		if(!pageInitialized)
		{
			PageInitialize();
		}
		
		if(freeSpin)
		{
			tfTitle.text = LocalizationManager.Instance.GetLocaleString("spin_info_free_title");
		}
		else
		{
			tfTitle.text = LocalizationManager.Instance.GetLocaleString("spin_info_gold_title");
		}

		List<SpinAndWinData.SpinPrize> spinPrizeList;
		
		if(freeSpin)
		{
			spinPrizeList = ConfigurationManager.Instance.GetSpinPrizesFree();
		}
		else
		{
			spinPrizeList = ConfigurationManager.Instance.GetSpinPrizes();
		}

		//INSTANTIATE MORE PRIZES IF NECESSARY
		if(wheelInfoPrizeList.Count < spinPrizeList.Count)
		{
			for(int i = wheelInfoPrizeList.Count; i < spinPrizeList.Count; i++)
			{
				GameObject infoPrize = GameObject.Instantiate(infoWheelPrizePrefab) as GameObject;
				infoPrize.name = "info_" + i.ToString();
				infoPrize.transform.SetParent(itemsParent,false);
				wheelInfoPrizeList.Add(infoPrize.GetComponent<UIWheelInfoPrizeItem>());
			}
		}

		// Update reads these every frame to resize the background.
		bgLayoutElement = transform.Find("content/root").GetComponent<LayoutElement>();
		itemsParentRectTransform = itemsParent.GetComponent<RectTransform>();

		int totalPrizes = wheelInfoPrizeList.Count;
		int availablePrizes = spinPrizeList.Count;
		
		for(int i = 0; i < totalPrizes; i ++)
		{
			if(i < availablePrizes)
			{
				wheelInfoPrizeList[i].gameObject.SetActive(true);
				wheelInfoPrizeList[i].Setup(spinPrizeList[i]);
			}
			else
			{
				wheelInfoPrizeList[i].gameObject.SetActive(false);
			}
		}
		
		//TOGGLE FILLER IF NECESSARY
		filler.gameObject.SetActive(availablePrizes % 2 == 0 ? false : true);

		// Reparenting depends on the pool size rather than the number of prizes shown.
		if(totalPrizes % 2 != 0)
		{
			filler.GetComponent<RectTransform>().SetParent(itemsParent,false);
			filler.transform.SetAsLastSibling();
		}

		bagDescrContainer.gameObject.SetActive(true);
		// The description is moved into the item container and made the last child, so it follows
		// the prizes and filler; OnHide moves it back under root.
		bagDescrContainer.SetParent(itemsParent, false);

		bagDescrContainer.Find("tfDescription").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("spin_and_win_bags_open_immediately");


		bagDescrContainer.SetAsLastSibling();
		

		anim.Play("PopupStart");
		anim.SetBool("entering", true);
		exiting = false;
	}

	public void OnHide()
	{
		 bagDescrContainer.SetParent(root);
	}

	protected void OnBackButtonAction()
	{
		Signal_OnContinueRelease();
	}
	

	public void Signal_OnContinueRelease()
	{
		GameAudioManager.Instance.PlaySound("click",false);
		ClosePopupInternal();
	}


	private void ClosePopupInternal()
	{
		if (exiting) return;
		exiting = true;
		anim.SetBool("entering", false);
	}

	private void PageInitialize()
	{
		wheelInfoPrizeList = new List<UIWheelInfoPrizeItem>();
		pageInitialized = true;
	}

	private void Update()
	{
		//UPDATE SIZE OF BG CONTENT
		float newBGContentSize = itemsParentRectTransform.sizeDelta.y + CONTENT_SIZE_OFFSET;
		
		// The height is written only when it differs, so an unchanged size is not set again each
		// frame.
		if(bgLayoutElement.preferredHeight != newBGContentSize)
		{
			bgLayoutElement.preferredHeight = newBGContentSize;
		}

		// Page transition anim
		if (exiting)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				UIRoot.Instance.RemoveInfoWheelPanel();
			}
		}
	}



}
