// The game's attribution wrapper: tracks installs' milestones and validated purchases through the attribution service.
using AttributionService;
using Dalvitix_ServicesUtils;
using UnityEngine;

public class SoccerAdjust : Manager<SoccerAdjust>
{
	public static SoccerAdjust Instance
	{
		get { return Manager<SoccerAdjust>.Get(); }
	}

	public void ValidateAndTrackPurchase(string fullProductId, string payload, GenericParameters extraParameters)
	{
		string signature = (string)extraParameters.TryGetParamterValue("googlePurchaseSignature", string.Empty);
		if (string.IsNullOrEmpty(payload) || string.IsNullOrEmpty(signature))
		{
			Debug.Log("Attribution: purchase of " + fullProductId + " not tracked, no receipt");
			return;
		}

		string productId = JalneLio.InAppManager.RemoveProductIdHeader(fullProductId);
		Attribution.TrackPurchase(productId, SoccerInApps.Instance.GetLocalizedNumericPrice(productId), SoccerInApps.Instance.GetCurrencyCode(productId), payload);
	}

	public void OnTutorialCompleted()
	{
		Attribution.TrackEvent("tutorial_completed");
	}

	public void OnPlayWithFriendChallengeSent()
	{
		Attribution.TrackEvent("friend_challenge_sent");
	}

	public void OnConnectedToFacebook()
	{
		Attribution.TrackEvent("facebook_connected");
	}
}
