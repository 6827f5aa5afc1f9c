// The UI's page and popup flow: pages and popups are its children, found by name; one active page, a stack of popups over it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIManager : Manager<UIManager>
{
	public class OnChangingPageEventArgs : EventArgs
	{
	}

	public static UIManager Instance
	{
		get { return Get(); }
	}

	public event EventHandler<OnChangingPageEventArgs> OnChangingPage;

	private readonly TimeSource uiTimeSource = new TimeSource(true);
	private readonly List<UIPopup> popups = new List<UIPopup>();
	private UIPage activePage;
	private UIPage previousPage;

	public TimeSource UITimeSource
	{
		get { return uiTimeSource; }
	}

	public UIPage ActivePage
	{
		get { return activePage; }
	}

	public string ActivePageName
	{
		get { return activePage != null ? activePage.name : string.Empty; }
	}

	public UIPage PreviousPage
	{
		get { return previousPage; }
	}

	public string PreviousPageName
	{
		get { return previousPage != null ? previousPage.name : string.Empty; }
	}

	public UIPopup FrontPopup
	{
		get { return popups.Count > 0 ? popups[popups.Count - 1] : null; }
	}

	void Update()
	{
		uiTimeSource.Sync();
	}

	public UIPage GetPage(string pageName)
	{
		foreach (UIPage page in GetComponentsInChildren<UIPage>(true))
		{
			if (page.name == pageName)
				return page;
		}
		return null;
	}

	public UIPopup GetPopup(string popupName)
	{
		foreach (UIPopup popup in GetComponentsInChildren<UIPopup>(true))
		{
			if (popup.name == popupName)
				return popup;
		}
		return null;
	}

	public void GoToPage(string pageName)
	{
		UIPage page = GetPage(pageName);
		if (page == null)
		{
			Debug.LogWarning("UIManager: no page named " + pageName);
			return;
		}
		if (OnChangingPage != null)
			OnChangingPage(this, new OnChangingPageEventArgs());
		if (activePage != null)
			activePage.Hide(); // the active page too: going to it again shows it anew (as the shop's back does)
		previousPage = activePage;
		activePage = page;
		page.enabled = true;
		page.Show();
	}

	public void PushPopup(string popupName)
	{
		UIPopup popup = GetPopup(popupName);
		if (popup == null)
		{
			Debug.LogWarning("UIManager: no popup named " + popupName);
			return;
		}
		popups.Remove(popup);
		popups.Add(popup);
		popup.Show();
	}

	public void PopPopup()
	{
		if (popups.Count == 0)
			return;
		UIPopup popup = popups[popups.Count - 1];
		popups.RemoveAt(popups.Count - 1);
		popup.Hide();
	}

	public void RemovePopupFromStack(string popupName)
	{
		for (int i = popups.Count - 1; i >= 0; i--)
		{
			if (popups[i].name == popupName)
			{
				UIPopup popup = popups[i];
				popups.RemoveAt(i);
				popup.Hide();
			}
		}
	}

	public void ClearPopups()
	{
		while (popups.Count > 0)
			PopPopup();
	}

	public void PauseCurrentPage()
	{
		if (activePage != null)
			activePage.enabled = false;
	}

	public void ResumeCurrentPage()
	{
		if (activePage != null)
			activePage.enabled = true;
	}
}
