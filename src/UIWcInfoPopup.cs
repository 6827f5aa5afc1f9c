/*
 * Tabbed info popup for the active special event. OnShow resets to tab 0, fills the prize scroller
 * with the event's leaderboard prizes from ConfigurationManager, refreshes the info tab and plays
 * the enter animation. Closing only sets exiting and clears the "entering" bool; Update then waits
 * for the animator to reach the state hashed in pageExitId, clears the scroller and the info tab,
 * and pops the popup. SetTabsForIndex keeps tabsList and buttons matched by index and treats tab 0
 * as the info tab, whose animations run only while it is selected.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class UIWCInfoPopup : MonoBehaviour  {

    [SerializeField]
    protected Animator anim;

    [SerializeField]
    List<GameObject> tabsList;

    [SerializeField]
    List<ButtonStateSwapper> buttons;

    [SerializeField]
    PoolingScroller scroller;
    [SerializeField]
    UIWcInfoTab infoTab;
     
    [Header("Selected Colors")]
    [SerializeField]
    ColorBlock selectedColors;

    [Header("Unselected Colors")]
    [SerializeField]
    ColorBlock unselectedColors;

    /// <summary>
    /// Set by ClosePopupInternal; guards against repeated close requests and tells Update to watch
    /// for the end of the animation.
    /// </summary>
    bool exiting = false;

    /// <summary>
    /// Compared against the full path hash of animator layer 0 in Update.
    /// </summary>
    static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    /// <summary>
    /// Index of the selected tab, used to ignore taps on the tab that is already open.
    /// </summary>
    int prevActiveTab = 0;

    void OnShow(UIPopup popup)
    {
        prevActiveTab = 0;
        SetTabsForIndex(prevActiveTab);

        SetupPrizeScroller();
        SetupInfo();

        anim.Play("PopupStart");
        anim.SetBool("entering", true);
        GameAudioManager.Instance.PlaySound("menu_panel");
        exiting = false;
    }


    void SetupPrizeScroller()
    {
        List<object> list = new List<object>();
        // With no active event the scroller is not populated.
        if (Manager<SpecialEventsManager>.Get().HasActiveEvent())
        {
            int eventId = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEventId;
            List<wcPrizeEntry.wcPrizeEntryData> prizeList = ConfigurationManager.Instance.GetSeasonalLeadeboardPrize(eventId);

            // Entries are copied into a List<object> because Populate takes untyped items; each
            // one reaches wcPrizeEntry.SetValues.
            for (int i = 0; i < prizeList.Count; i++)
            {
                list.Add(prizeList[i]);
            }

            scroller.Populate(list, list.Count);
        }

    }

    void SetupInfo()
    {
        infoTab.Show();
    }

    protected void OnBackButtonAction()
    {
        if (exiting)
        {
            return;
        }

        ClosePopupInternal();
    }

    void ClosePopupInternal()
    {
        if (exiting)
        {
            return;
        }

        exiting = true;

        anim.SetBool("entering", false);

    }

    /// <summary>
    /// buttons must have at least as many entries as tabsList, because both are indexed by the same
    /// i.
    /// </summary>
    void SetTabsForIndex(int index)
    {
        for (int i = 0; i < tabsList.Count; i++)
        {
            if (index == i)
            {
                if (!tabsList[i].activeInHierarchy)
                {
                    tabsList[i].SetActive(true);
                }

                // Index 0 is the info tab, so its prize animations start only when it is shown and
                // stop whenever another tab is selected.
                if(i == 0)
                {
                    infoTab.StartAnimations();
                }

                buttons[i].SetSelected(true);
            }
            else
            {
                if (i == 0)
                {
                    infoTab.StopAnimations();
                }

                if (tabsList[i].activeInHierarchy)
                {
                    tabsList[i].SetActive(false);
                }

                buttons[i].SetSelected(false);
            }
        }
    }

    //-------------------------------------------------------------------------------------------------
    public void Signal_OnTabRelease(int index)
    {
        // Tapping the current tab does nothing, not even the click sound.
        if (index == prevActiveTab)
        {
            return;
        }

        GameAudioManager.Instance.PlaySound("click");
        // Indexes past the end of tabsList still play the click but change nothing.
        if (tabsList.Count > index)
        {
            SetTabsForIndex(index);
            prevActiveTab = index;
        }
    }

    //-------------------------------------------------------------------------------------------------
    public void Signal_OnCloseRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    private void Update()
    {
        if (exiting)
        {
            // Only once the animator has reached the hashed state are the scroller and the info
            // tab cleared and the popup removed from the stack.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                scroller.Clear();
                infoTab.Clear();
                Manager<UIManager>.Get().PopPopup();
            }
        }
    }
}
