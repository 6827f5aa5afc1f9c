/*
 * Base component for one scroller item. Init stores the setup and click callbacks.
 * OnItemIndexChanged records the new index and passes it to the setup callback, and subclasses
 * call DispatchClickEvent to report clicks.
 */
using UnityEngine;

namespace UI.SmartScroller 
{
    public abstract class SScrollItem : MonoBehaviour
    {
        public delegate void ItemListener(SScrollItem item, int index);

        protected ItemListener onItemClick;
        protected ItemListener onItemSetup;

        protected int id;

        public void Init(ItemListener onItemSetup, ItemListener onItemClick)
        {
            this.onItemSetup = onItemSetup;
            this.onItemClick = onItemClick;
        }

        public virtual void OnItemIndexChanged(int idx) 
        {
            id = idx;
            if (onItemSetup != null)
            {
                onItemSetup(this, id);
            }
        }
        /// <summary>
        /// The default ignores the flag and returns 0; subclasses can override it to return their
        /// own value.
        /// </summary>
        public virtual float OnItemMoving(bool moving)
        {
            return 0;
        }

        protected void DispatchClickEvent(int index)
        {
            if (onItemClick != null)
            {
                onItemClick(this, index);
            }
        }
    }
}
