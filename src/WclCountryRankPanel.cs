// The world championship's country ranking: the countries' leaderboard in a smart scroller of rank items.
using UI.SmartScroller;
using UnityEngine;

public class WclCountryRankPanel : MonoBehaviour
{
	public SScrollerController controller;
	public WclCountryRankItem prefab;

	void OnEnable()
	{
		int count = 0;
		while (Manager<WclManager>.Get().GetLeadearboardCountryAt(count) != null)
			count++;

		controller.OnItemClick = (item, index) => Manager<WclManager>.Get().OnCountryTapped(index);
		controller.Setup(prefab, count, 0, 0);
	}
}
