// An entry of the friends' inbox: a gift or a gift request from a friend, accepted with its button, then leaving the list.
using System.Collections;
using System.Collections.Generic;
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

		Accept();

		UIPlayWithFriendsInboxSection inbox = GetComponentInParent<UIPlayWithFriendsInboxSection>();
		if (giftToken.giftType == GiftToken.GiftType.GIFT_TYPE_GIFT)
			inbox.StartGiftAcceptedAnim(this);
		inbox.StartGiftRequestExitAnim(this);
	}

	void Accept()
	{
		GiftingManager gifting = GiftingManager.Instance;
		if (giftToken.giftType == GiftToken.GiftType.GIFT_TYPE_REQUEST)
		{
			Dictionary<string, soccer.gifting_exchange_party> parties = new Dictionary<string, soccer.gifting_exchange_party>();
			parties[giftToken.facebookId] = giftToken.GetOtherParty();
			gifting.SendGiftToFriends(new List<string> { giftToken.facebookId }, parties, null);
			Remove(gifting.GetGiftRequests());
		}
		else
		{
			PlayerData.Instance.AddSoftCurrency((int)giftToken.amount);
			Remove(gifting.GetGifts());
			Remove(gifting.GetGiftSuggestions());
		}

		GameManager.Instance.UpdateUIForGifts();
	}

	void Remove(Dictionary<string, GiftToken> tokens)
	{
		foreach (KeyValuePair<string, GiftToken> pair in tokens)
		{
			if (pair.Value == giftToken)
			{
				tokens.Remove(pair.Key);
				return;
			}
		}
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
