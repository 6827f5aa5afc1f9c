/*
 * A popup that shows another player's profile, either fetched from the server or built locally for
 * a bot. OnShow clears both subcomponents and starts a coroutine that asks the server for the
 * opponent's info. That coroutine polls at the end of each frame until OnDataReceived delivers
 * data for the same user id or 10 seconds pass, and fills the content and header only on a real
 * reply. OnShowForBot fills the subcomponents at once from supplied or generated bot data and
 * returns that data. Closing clears the animator's "entering" flag, and Update finishes teardown
 * once the PopupExit state is reached.
 */
using UnityEngine;
using System.Collections;
using soccer;

public class UIUserDataPanel : MonoBehaviour
{
	[Header("SubComponents")]
	public UIUserDataContent userDataContent;
	public UIUserDataHeader userDataHeader;

	[Header("Panel")]
    public Animator anim;
    /// <summary>
    /// Full-path state hash, computed once for all instances; Update compares it with the current
    /// state of layer 0 to tell that the exit animation has been reached.
    /// </summary>
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupExit");
	/// <summary>
	/// Handle kept so a new OnShow, OnShowForBot or the exit teardown can stop a pending request;
	/// the coroutine clears it itself when it ends.
	/// </summary>
	private Coroutine requestDataCoroutine = null;
	private bool exiting = false;
	private string userId;
	private user_data userData;
	/// <summary>
	/// Set either by OnDataReceived for the matching user or by the timeout; the wait loop ends on
	/// whichever comes first.
	/// </summary>
	private bool dataReceived = false;
	/// <summary>
	/// Stamped with realtimeSinceStartup, which ignores Time.timeScale, so the timeout still runs
	/// while the game is paused.
	/// </summary>
	private float requestTime = -1;
	
	private void StopRequestDataCoroutine()
	{
		if (requestDataCoroutine != null)
		{
			StopCoroutine(requestDataCoroutine);
			requestDataCoroutine = null;
		}
	}
	
	IEnumerator RequestDataCoroutine()
	{
		// Needed because the timeout also sets dataReceived; this flag is what keeps a timed-out
		// request from filling the panel.
		bool failed = false;
		dataReceived = false;
		requestTime = Time.realtimeSinceStartup;
        ServerConnection.Instance.GetOpponentInfo(userId);
		// Example: a request sent at 100.0 s real time with no reply ends on the first frame after
		// 110.0 s, and the subcomponents stay in their reset state.
		while (!dataReceived)
		{
			yield return new WaitForEndOfFrame();
			
			// time out
			if (Time.realtimeSinceStartup - requestTime > 10.0f)
			{
				dataReceived = true;
				failed = true;
			}
		}
		
		if (!failed)
		{
			if (userDataContent != null) userDataContent.FillData(userData);
			if (userDataHeader != null) userDataHeader.FillData(userData);	
		}
		// Cleared so StopRequestDataCoroutine does not try to stop a coroutine that has already
		// finished.
		requestDataCoroutine = null;
	}

	public void OnShow(string _userId)
	{
		if(GameManager.isInCareerMode)
		{
			Manager<Career3DManager>.Get().quantizedDragMovementHandler.SetUserInteractable(false);
			UICareer3DPage.canTap = false;
		}
		
		GameAudioManager.Instance.PlaySound("menu_panel");

		// The old data is dropped and the id replaced before the new request, so a late reply for
		// the previously shown user fails OnDataReceived's id check.
		userData = null;
		userId = _userId;
		if (userDataContent != null) userDataContent.ResetData();
		if (userDataHeader != null) userDataHeader.ResetData();
		
		// clears the previous request
		StopRequestDataCoroutine();
		requestDataCoroutine = StartCoroutine(RequestDataCoroutine());
		
        GameAudioManager.Instance.PlaySound("menu_panel");
		anim.Play("PopupStart");
		anim.SetBool(Animator.StringToHash("entering"), true);
		exiting = false;
	}
	
	/// <summary>
	/// No server request is made here; returning the data lets a caller pass it back as botUserData
	/// on a later call, which skips generation and shows the same profile.
	/// </summary>
	public user_data OnShowForBot(BotRequiredInformations botInfo, GameManager.GameplayTypes gameplayType, ServerConnection.EndGameStatus endGameStatus, TierData tier, user_data botUserData)
	{
		if(GameManager.isInCareerMode)
		{
			Manager<Career3DManager>.Get().quantizedDragMovementHandler.SetUserInteractable(false);
			UICareer3DPage.canTap = false;
		}
		
		GameAudioManager.Instance.PlaySound("menu_panel");

		// Stopping any pending request keeps an earlier opponent fetch from filling the
		// subcomponents over the bot profile.
		StopRequestDataCoroutine();		
		if (botUserData == null)
		{
			userData = BotProfileCreator.GenerateFakeUserData(botInfo, gameplayType, endGameStatus, tier);
			botUserData = userData;
		}
		else
		{
			userData = botUserData;
		}
		
		if (userDataContent != null)
		{
			userDataContent.ResetData();
			userDataContent.FillData(userData);
		}
		if (userDataHeader != null) 
		{
			userDataHeader.ResetData();
			userDataHeader.FillData(userData);
		}
		
        GameAudioManager.Instance.PlaySound("menu_panel");
		anim.Play("PopupStart");
		anim.SetBool(Animator.StringToHash("entering"), true);
		exiting = false;
		
		return userData;
	}
	
	
	public void OnDataReceived(user_data _userData, string equippedBallId)
	{
		// Replies for any other user are dropped; this only stores the data and raises the flag,
		// and the coroutine does the filling on its next frame.
		if (!_userData.user_id.Equals(userId)) return;
		userData = _userData;
		dataReceived = true;
	}


	protected void OnBackButtonAction()
	{
		// this damn function is only called AFTER the back button processing is done
		// we have to use the signal function to handle the back button in the way we want
		Signal_OnCloseRelease();
	}
	
	public void Signal_OnCloseRelease(bool force = false)
    {
		if (exiting) return;
        if (!force) GameAudioManager.Instance.PlaySound("click");
        // While the header shows a zoomed image, a close request only closes the zoom; a second
        // request closes the panel.
        if (userDataHeader.ZoomedImageOpen) userDataHeader.Signal_OnZoomObjectClosed();
        else ClosePopupInternal(force);
    }

    /// <summary>
    /// With force set, the object is deactivated and the header hidden at once, then the usual exit
    /// state is still set below.
    /// </summary>
    private void ClosePopupInternal(bool force = false)
    {
        if (force)
        {
			gameObject.SetActive(false);
			userDataHeader.OnHide();
        }

        if (exiting) return;
        if (!force) GameAudioManager.Instance.PlaySound("menu_panel");
		// Tapping is re-enabled as soon as closing starts, while career drag interaction is
		// restored only in Update when the exit state is reached.
		UICareer3DPage.canTap = true;
		exiting = true;
		anim.SetBool(Animator.StringToHash("entering"), false);
    }

    void Update()
    {
        if (exiting)
        {
            // Runs on every frame in which the exit state is current, until the panel is removed.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
			{
				if(GameManager.isInCareerMode)
				{
					Manager<Career3DManager>.Get().quantizedDragMovementHandler.SetUserInteractable(true);
				}
				StopRequestDataCoroutine();
				userDataHeader.OnHide();
                UIRoot.Instance.RemoveUserInfoPanel(false);
			}
        }
    }
}
