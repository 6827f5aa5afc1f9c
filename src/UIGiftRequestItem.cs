// An entry of the friends' inbox: a gift or a gift request from a friend, accepted with its button, then leaving the list.
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIGiftRequestItem : MonoBehaviour
{
	public Text tfName;
	public Text tfAmount;
	public Button btAccept;
	public Animator anim;
	public float exitAnimDuration = 0.5f;

	GiftToken giftToken;
	bool accepting;

	public void Setup(GiftToken token)
	{
		giftToken = token;
		accepting = false;
		btAccept.interactable = true;
		tfName.text = token.displayName;
		tfAmount.text = token.giftType == GiftToken.GiftType.GIFT_TYPE_GIFT ? token.amount.ToString() : string.Empty;
	}

	public void Signal_OnAcceptRelease()
	{
		if (!UIRoot.IsInputValid || accepting)
			return;

		accepting = true;
		btAccept.interactable = false;
		GameAudioManager.Instance.PlaySound("click");

		GiftingManager.Instance.OnAccept(giftToken);

		UIPlayWithFriendsInboxSection inbox = GetComponentInParent<UIPlayWithFriendsInboxSection>();
		if (giftToken.giftType == GiftToken.GiftType.GIFT_TYPE_GIFT)
			inbox.StartGiftAcceptedAnim(this);
		inbox.StartGiftRequestExitAnim(this);
	}

	public void StartExitAnim()
	{
		StartCoroutine(ExitAnim());
	}

	IEnumerator ExitAnim()
	{
		anim.Play("Exit");
		yield return new WaitForSeconds(exitAnimDuration);
		UIPlayWithFriendsInboxSection inbox = GetComponentInParent<UIPlayWithFriendsInboxSection>();
		if (inbox != null)
			inbox.OnGiftRequestItemAnimEnded(this);
	}

	public void OnFacebookRequestFailure()
	{
		accepting = false;
		btAccept.interactable = true;
	}
}
