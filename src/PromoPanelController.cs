/*
 * Shows and hides a promo popup panel through its Animator. OnShow refreshes the promo graphics,
 * subscribes to SoccerInApps price refreshes, activates the object and plays the enter animation.
 * Closing clears the "entering" flag, and Update waits until the animator is in the "PopupStart"
 * state before calling OnHide, which unsubscribes and deactivates the panel. The
 * McPromoPanelInterface offer and callback members do nothing.
 */
using System;
using UnityEngine;

public class PromoPanelController : MonoBehaviour, McPromoPanelInterface, SoccerInAppsPricesRefreshListener
{
	public Animator animator;

	private bool exiting;
	/// <summary>
	/// Static, so it is shared by every panel. When true, OnShow skips the sound and jumps to
	/// PopupEnter; OnHide clears it.
	/// </summary>
	private static bool NoEnterAnim = false;

	private UIPromoGfx promoGfx = null;

	/// <summary>
	/// Full-path hash of the state that means the exit animation has finished.
	/// </summary>
	private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	
	public void SetPromoGfx(UIPromoGfx promoGfx)
	{
		if(promoGfx != null)
		{
			this.promoGfx = promoGfx;
		}
	}
	
	public virtual void OnShow()
	{
		// A panel with no child objects ignores OnShow entirely.
		if (transform.childCount == 0)
            return;
		
		if(promoGfx != null)
		{
			promoGfx.RefreshContents();
		}
		
		SoccerInApps.Instance.AddListener(this);
		
		gameObject.SetActive(true);
		
		if (!NoEnterAnim)
			GameAudioManager.Instance.PlaySound("menu_panel", false);
		
		// A normalized time of 1 starts the chosen state at the end of its clip.
		if (NoEnterAnim)
			animator.Play("PopupEnter", 0, 1);
		else
			animator.Play("PopupStart", 0, 1);

		animator.SetBool("entering", true);
		exiting = false;
	}

	public void ClosePanel()
	{
		// The exiting flag makes repeated close requests from any entry point run only once per
		// showing.
		if (exiting) return;

		ClosePopupInternal();
	}

	public void OnClose()
	{
		ClosePopupInternal();
	}
	
	public void OnHide()
	{
		SoccerInApps.Instance.RemoveListener(this);
		NoEnterAnim = false;
		gameObject.SetActive(false);
	}
	
	public bool IsActive()
	{
		return gameObject.activeInHierarchy;
	}
	
	public void OnUnloadBundle()
	{
		GameObject.DestroyImmediate(gameObject);
	}
	
	public void OnOfferDeactivated()
	{
		if (exiting) return;
		ClosePopupInternal();
	}

	void McPromoPanelInterface.SetPromoSystemId(string promoSystemId)
	{}

	void McPromoPanelInterface.SetOfferId(string offerId)
	{}

	string McPromoPanelInterface.GetOfferId()
	{
		return string.Empty;
	}

	void McPromoPanelInterface.SetActionBtnCallback(Action<string, int> actionBtnCallback)
	{}

	void McPromoPanelInterface.SetExitBtnCallback(Action<string> exitBtnCallback)
	{}

	private void ClosePopupInternal()
	{
		if (exiting) return;

		exiting = true;

		animator.SetBool("entering", false);
	}

	public void RefreshPrices()
	{
		// Price refreshes arrive between OnShow, which subscribes this panel, and OnHide, which
		// unsubscribes it.
		promoGfx.RefreshPrices();
	}

	private void Update()
	{
		if (exiting)
		{
			// The panel hides only once the animator actually reaches PopupStart after exiting
			// began.
			if (animator.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				OnHide();
			}
		}
	}
}
