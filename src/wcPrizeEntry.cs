/*
 * Pooled scroller row that shows one leaderboard prize line. SetValues takes the boxed
 * wcPrizeEntryData that UIWCInfoPopup hands to the scroller, shows the rank with a "#" prefix, for
 * example "3" becomes "#3", shows both prize texts as given and picks a cash or coin sprite for
 * each column from its flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class wcPrizeEntry : PoolingSliderEntry
{
    [SerializeField]
    Text rank;

    [SerializeField]
    Text top100;

    [SerializeField]
    Text others;

    [SerializeField]
    Image top100Icon;

    [SerializeField]
    Image othersIcon;

    public Sprite cashSprite;
    public Sprite coinSprite;


    public override void SetValues(object obj, int index)
    {
        // The cast throws an InvalidCastException for any object that is not a boxed
        // wcPrizeEntryData.
        wcPrizeEntryData wcPrize = (wcPrizeEntryData)obj;
        rank.text = "#" + wcPrize.rank;
        top100.text = wcPrize.top100;
        others.text = wcPrize.others;

        if (wcPrize.isTop100Cash)
        {
            top100Icon.sprite = cashSprite;
        }
        else
        {
            top100Icon.sprite = coinSprite;
        }

        if (wcPrize.isOthersCash)
        {
            othersIcon.sprite = cashSprite;
        }
        else
        {
            othersIcon.sprite = coinSprite;
        }

        // The index is stored so the row knows which list item it currently shows.
        Index = index;

    }

    /// <summary>
    /// Plain value holder; its strings are shown unformatted except for the rank prefix.
    /// </summary>
    public struct wcPrizeEntryData
    {
        public string rank;
        public string top100;
        public string others;
        public bool isTop100Cash;
        public bool isOthersCash;

        public wcPrizeEntryData(string rank, string top100, string others, bool isTop100Cash, bool isOthersCash)
        {
            this.rank = rank;
            this.top100 = top100;
            this.others = others;
            this.isTop100Cash = isTop100Cash;
            this.isOthersCash = isOthersCash;
        }
    }

}
