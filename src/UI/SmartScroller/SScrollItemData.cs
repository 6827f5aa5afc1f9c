/*
 * Plain holder that pairs a scroller item with its RectTransform and an index, all set by the
 * constructor.
 */
using UnityEngine;

namespace UI.SmartScroller 
{
    public class SScrollItemData
    {
        public SScrollItem scrollItem;
        public RectTransform transform;
        public int index;

        public SScrollItemData(int index, SScrollItem item, RectTransform transform)
        {
            this.index = index;
            this.scrollItem = item;
            this.transform = transform;
        }
    }


}
