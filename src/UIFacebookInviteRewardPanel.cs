// The reward for friends who joined from the player's invites: how many joined and the coins they brought.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIFacebookInviteRewardPanel : MonoBehaviour
{
	public Text tfFriends;
	public Text tfCoins;

	public void OnShow(List<soccer.referral_reward_info> rewards)
	{
		int coins = 0;
		foreach (soccer.referral_reward_info reward in rewards)
			coins += reward.coins;

		tfFriends.text = rewards.Count.ToString();
		tfCoins.text = DALTETEC.Core.StringUtils.FormatGroupSeparator(coins);
		GameAudioManager.Instance.PlaySound("menu_congratulation_panel", false);
	}

	public void OnHide()
	{
		UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
	}

	public void Signal_OnCollectRelease()
	{
		GameAudioManager.Instance.PlaySound("menu_button_collect");
		UIRoot.Instance.RemoveFacebookInviteRewardPanel();
	}
}
