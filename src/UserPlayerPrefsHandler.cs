// The player's own settings and UI memories (last tiers, new items, shown kits, event popups, gift counter), kept in PlayerPrefs per user.
using System.Collections.Generic;
using UnityEngine;

public class UserPlayerPrefsHandler : Manager<UserPlayerPrefsHandler>
{
	private List<int> newItems;

	private static string Key(string name)
	{
		if (PlayerData.Instance != null && PlayerData.Instance.userData != null)
			return PlayerData.Instance.userData.id + "_" + name;
		return name;
	}

	private static List<int> GetIdList(string name)
	{
		List<int> ids = new List<int>();
		foreach (string entry in PlayerPrefs.GetString(Key(name), string.Empty).Split(','))
		{
			int id;
			if (int.TryParse(entry, out id))
				ids.Add(id);
		}
		return ids;
	}

	private static void SetIdList(string name, List<int> ids)
	{
		PlayerPrefs.SetString(Key(name), string.Join(",", ids));
		PlayerPrefs.Save();
	}

	private List<int> NewItems
	{
		get
		{
			if (newItems == null)
				newItems = GetIdList("new_items");
			return newItems;
		}
	}

	public bool GuestFriendBadgeShown
	{
		get { return PlayerPrefs.GetInt(Key("guest_friend_badge_shown"), 0) == 1; }
		set { PlayerPrefs.SetInt(Key("guest_friend_badge_shown"), value ? 1 : 0); PlayerPrefs.Save(); }
	}

	public int GetLastTierId(GameManager.GameplayTypes gameplayType)
	{
		return PlayerPrefs.GetInt(Key("last_tier_" + gameplayType), 0);
	}

	public void SetLastTierId(GameManager.GameplayTypes gameplayType, int tierId)
	{
		PlayerPrefs.SetInt(Key("last_tier_" + gameplayType), tierId);
		PlayerPrefs.Save();
	}

	public int GetLastCareerChaptersNumber()
	{
		return PlayerPrefs.GetInt(Key("last_career_chapters_number"), 0);
	}

	public void SetGameDataOnCareerEnter()
	{
		PlayerPrefs.SetInt(Key("last_career_chapters_number"), CareerManager.Instance.GetCareerMaxChapterID());
		PlayerPrefs.Save();
	}

	public bool GetWorldChampionshipAutoOpenPopup()
	{
		return PlayerPrefs.GetInt(Key("wc_auto_open_popup_shown"), 0) == 0;
	}

	public void SetWorldChampionshipAutoOpenPopup()
	{
		PlayerPrefs.SetInt(Key("wc_auto_open_popup_shown"), 1);
		PlayerPrefs.Save();
	}

	public bool GetWorldChampionshipSawFireworks(int eventId)
	{
		return PlayerPrefs.GetInt(Key("wc_saw_fireworks_" + eventId), 0) == 1;
	}

	public void SetWorldChampionshipSawFireworks(int eventId)
	{
		PlayerPrefs.SetInt(Key("wc_saw_fireworks_" + eventId), 1);
		PlayerPrefs.Save();
	}

	public bool IsOfficialKitNew(int kitId)
	{
		return !GetIdList("shown_official_kits").Contains(kitId);
	}

	public void SetNewOfficialKitsIdShown(int kitId)
	{
		List<int> shown = GetIdList("shown_official_kits");
		if (!shown.Contains(kitId))
		{
			shown.Add(kitId);
			SetIdList("shown_official_kits", shown);
		}
	}

	public void AddNewItem(int itemId)
	{
		if (!NewItems.Contains(itemId))
			NewItems.Add(itemId);
	}

	public void UpdateItemsList()
	{
		NewItems.RemoveAll(id => !PlayerData.Instance.GetProductInfo(id).isNew);
		SetIdList("new_items", NewItems);
	}

	public bool ItemIsInList(int itemId)
	{
		return NewItems.Contains(itemId);
	}

	public int GetNewItemsCount()
	{
		return NewItems.Count;
	}

	public int GetGiftPopupCounter()
	{
		return PlayerPrefs.GetInt(Key("gift_popup_counter"), 0);
	}

	public void SetGiftPopupCounter(int counter)
	{
		PlayerPrefs.SetInt(Key("gift_popup_counter"), counter);
		PlayerPrefs.Save();
	}

	public int GetGiftPopupLastCounterUpdateDate()
	{
		return PlayerPrefs.GetInt(Key("gift_popup_last_counter_update"), 0);
	}

	public void SetGiftPopupLastCounterUpdateDate(int unixTime)
	{
		PlayerPrefs.SetInt(Key("gift_popup_last_counter_update"), unixTime);
		PlayerPrefs.Save();
	}
}
