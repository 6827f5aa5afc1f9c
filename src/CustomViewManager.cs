/*
 * Maps a special-event tag to the UI objects set up in the inspector for that event. It answers
 * with the names of the event's pages and popups, its badge, and the page to open after a gold
 * cup. Awake copies the serialized list into a dictionary keyed by tag. Every getter goes through
 * GetByTag, which falls back to the active event's fallback tag when the given tag is empty or
 * unknown. Single-item getters return null when nothing matches or the item is unassigned; the
 * gold-cup getter instead defaults to "MainPage".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomViewManager : Manager<CustomViewManager>
{
	/// <summary>
	/// One inspector row: a tag, that event's badge, pages and popups, and the page to go to after
	/// a gold cup.
	/// </summary>
	[Serializable]
	private struct SpecialEventUI
	{
		public string tag;

		public UISpecialEventBadgeBase enterBadge;

		public UISpecialEventProgressPage progressPage;

		public UISpecialEventEnterPopup enterPopup;

		public UISpecialEventEnterPage enterPage;

		public UISpecialEventStartPopup startPopup;

		public UIWCBufferRewardPage bufferRewardPage;

		public UIWCEndRewardPage endRewardPage;

		public UISpecialEventCupCollectPopup collectPopup;

		public string pageToGoAfterGoldCup;
	}

	[Header("SpecialEvents")]
	[SerializeField]
	private List<SpecialEventUI> specialEventsUI;

	/// <summary>
	/// Null until Awake runs; until then GetByTag returns null.
	/// </summary>
	private Dictionary<string, SpecialEventUI> specialEventUIDictionary;

	private SpecialEventUI? GetByTag(string tag)
	{
		if (specialEventUIDictionary == null)
		{
			return null;
		}
		// An empty or unknown tag is replaced by the active event's customEventTagFallback; if no
		// event is active, the lookup gives null.
		if (string.IsNullOrEmpty(tag) || !specialEventUIDictionary.ContainsKey(tag))
		{
			if (!Manager<SpecialEventsManager>.Get().HasActiveEvent())
			{
				return null;
			}
			tag = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTagFallback;
		}
		// The fallback is checked the same way, so an unknown fallback also gives null.
		if (string.IsNullOrEmpty(tag) || !specialEventUIDictionary.ContainsKey(tag))
		{
			return null;
		}
		return specialEventUIDictionary[tag];
	}

	public List<string> GetAllPagesNames(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue)
		{
			return null;
		}
		// Only assigned pages are listed, in the order buffer reward, end reward, enter, progress;
		// with none assigned the list is empty, not null.
		List<string> list = new List<string>();
		if (byTag.Value.bufferRewardPage != null)
		{
			list.Add(byTag.Value.bufferRewardPage.name);
		}
		if (byTag.Value.endRewardPage != null)
		{
			list.Add(byTag.Value.endRewardPage.name);
		}
		if (byTag.Value.enterPage != null)
		{
			list.Add(byTag.Value.enterPage.name);
		}
		if (byTag.Value.progressPage != null)
		{
			list.Add(byTag.Value.progressPage.name);
		}
		return list;
	}

	public List<string> GetAllPopupNames(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue)
		{
			return null;
		}
		// Popups are listed the same way, in the order collect, enter, start.
		List<string> list = new List<string>();
		if (byTag.Value.collectPopup != null)
		{
			list.Add(byTag.Value.collectPopup.name);
		}
		if (byTag.Value.enterPopup != null)
		{
			list.Add(byTag.Value.enterPopup.name);
		}
		if (byTag.Value.startPopup != null)
		{
			list.Add(byTag.Value.startPopup.name);
		}
		return list;
	}

	public string GetPageToGoAfterGoldCup(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		// An unmatched tag and an empty page name both lead to "MainPage".
		if (!byTag.HasValue || string.IsNullOrEmpty(byTag.Value.pageToGoAfterGoldCup))
		{
			return "MainPage";
		}
		return byTag.Value.pageToGoAfterGoldCup;
	}

	public UISpecialEventBadgeBase GetSpecialEventBadge(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue)
		{
			return null;
		}
		return byTag.Value.enterBadge;
	}

	public string GetSpecialEventBufferRewardPageName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.bufferRewardPage == null)
		{
			return null;
		}
		return byTag.Value.bufferRewardPage.name;
	}

	public string GetSpecialEventCollectPopupName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.collectPopup == null)
		{
			return null;
		}
		return byTag.Value.collectPopup.name;
	}

	public string GetSpecialEventEndRewardPageName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.endRewardPage == null)
		{
			return null;
		}
		return byTag.Value.endRewardPage.name;
	}

	public string GetSpecialEventEnterPageName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.enterPage == null)
		{
			return null;
		}
		return byTag.Value.enterPage.name;
	}

	public string GetSpecialEventEnterPopupName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.enterPopup == null)
		{
			return null;
		}
		return byTag.Value.enterPopup.name;
	}

	public string GetSpecialEventProgressPageName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.progressPage == null)
		{
			return null;
		}
		return byTag.Value.progressPage.name;
	}

	public string GetSpecialEventStartPopupName(string tag)
	{
		SpecialEventUI? byTag = GetByTag(tag);
		if (!byTag.HasValue || byTag.Value.startPopup == null)
		{
			return null;
		}
		return byTag.Value.startPopup.name;
	}

	private void Awake()
	{
		specialEventUIDictionary = new Dictionary<string, SpecialEventUI>();
		for (int i = 0; i < specialEventsUI.Count; i++)
		{
			// Dictionary.Add throws on a duplicate or null key, so each tag in the list must be
			// set and unique.
			specialEventUIDictionary.Add(specialEventsUI[i].tag, specialEventsUI[i]);
		}
	}
}
