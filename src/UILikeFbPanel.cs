/*
 * Runs a popup that asks the player to like a social page. OnShow plays the enter animation, and
 * once it finishes Update shows the platform like button and keeps it shown or hidden depending on
 * whether another popup or panel sits above this one in the hierarchy. Close and like presses both
 * start the exit animation, and Update removes the panel when the animator reaches the exit state.
 * While the panel is open, connectivity is checked once per second and a loss is reported to the
 * game manager.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEngine.UI;

public class UILikeFbPanel : MonoBehaviour
{
	public Text tfTitle;
	public Text tfDescr;
	public Text tfLike;
	public Button closeBtn;
	public Button likeBtn;
	public Animator anim;

	/// <summary>
	/// Set once closing begins; it blocks further presses and stops the enter-finished check.
	/// </summary>
	bool exiting = false;
	bool checkIfEnterFinished = false;

	// used to clean, based on hierarchy-sibling for fb-like
	bool isNeedToCheckUIElements = false;

	// check for connection
	private float timeBefore = 0;

	/// <summary>
	/// Starts the timer for the connectivity check and arms the enter-finished check that Update
	/// polls.
	/// </summary>
	public void OnShow()
	{
		checkIfEnterFinished = true;

        tfTitle.text = LocalizationManager.Instance.GetLocaleString("fb_like_title");
        tfDescr.text = LocalizationManager.Instance.GetLocaleString("fb_like_descr");
        likeBtn.interactable = true;

		anim.Play("PopupStart");
		anim.SetBool("entering", true);

		exiting = false;

		timeBefore = Time.realtimeSinceStartup;
	}

	public void OnHide()
	{
		if ( SoccerFacebook.Instance != null)
			SoccerFacebook.Instance.HideFBLikeButton();

		isNeedToCheckUIElements = false;
	}

	protected void OnBackButtonAction()
	{
		Signal_OnCloseRelease();
	}

	public void Signal_OnCloseRelease()
    {
        if (!UIRoot.IsInputValid)
            return;

        if (exiting)
            return;

        GameAudioManager.Instance.PlaySound("click");

		ClosePopupInternal();
	}

	public void Signal_OnLikeRelease()
	{
        if (!UIRoot.IsInputValid)
            return;

        if (exiting)
			return;

		// Disabled at once so a second tap cannot register while the exit animation runs.
		likeBtn.interactable = false;

		GameAudioManager.Instance.PlaySound("click");

		ClosePopupInternal();
    }
	
	void ClosePopupInternal()
	{
		if (exiting)
			return;
		
		isNeedToCheckUIElements = false;
		
		if(SoccerFacebook.Instance != null)
			SoccerFacebook.Instance.HideFBLikeButton();

		exiting = true;
		anim.SetBool("entering", false);
	}
    
    void Update()
    {
		// Update the UI widget, based on the hierarchy of this gameobject (and if some popup/panel goes on top)
		if(isNeedToCheckUIElements)
		{
			UIRoot UI = UIRoot.Instance;

			// check sibling-index of this LIKE
			int likeSibl = base.transform.GetSiblingIndex();

			// check if ON TOP of this LIKE
			bool onTop = (UI.SiblingIndexPopup > likeSibl) || (UI.SiblingIndexPanel > likeSibl);


			if( onTop && SoccerFacebook.Instance.LikeIsVisible)
			{
				// Even when covered, the like button is hidden only while a notification of that
				// type is showing.
				bool isRunningStarterPack = SoccerNotification.NotificationsManager.Instance.IsShowingNotificationOfType(SoccerNotification.NotificationType.FriendChallange);

				if (isRunningStarterPack)
					SoccerFacebook.Instance.HideFBLikeButton();
			}
			else if(!onTop && !SoccerFacebook.Instance.LikeIsVisible)
				SoccerFacebook.Instance.ShowFBLikeButton();
		}
		
		// When the network is unreachable the frame ends here and the timer is not reset, so the
		// report repeats every frame until connectivity returns.
		if(Time.realtimeSinceStartup - timeBefore >= 1f)
		{
			if( Application.internetReachability == NetworkReachability.NotReachable || !ServerConnection.Instance.CanSendRequest())
			{
				GameManager.Instance.OnNetworkNotReachable();
				return;
			}
			else
				timeBefore = Time.realtimeSinceStartup;	
		}
       
		if(exiting)
		{
			// The panel is removed when the animator's current state is the one hashed into
			// pageExitId.
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				UIRoot.Instance.RemoveLikeFacebookPanel();
			}
		}
        
		if(checkIfEnterFinished && !exiting)
		{
			if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageEnterId)
			{
                float normTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
				// Normalized time reaches 1 once the enter state has played through one time.
				if (normTime >= 1f)
				{
					// Animation completed!!!
					if(SoccerFacebook.Instance != null)
						SoccerFacebook.Instance.ShowFBLikeButton();

					isNeedToCheckUIElements = true;

					checkIfEnterFinished = false;
				}
			}
		}
    }
	
	static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
	static int pageEnterId = Animator.StringToHash("Base Layer.PopupEnter");
}
