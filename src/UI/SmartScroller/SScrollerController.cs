/*
 * Shows a long vertical list while creating only a small pool of item objects, which are moved and
 * rebound as the content scrolls. Setup measures the viewport and item sizes, makes the content as
 * tall as the full list and fills the pool. Each frame, Update maps the content's y offset to a
 * first row and assigns every row near the viewport to a fixed pool slot. Update also fires
 * OnScrolling, applies optional snapping and runs any delayed rebind. Coroutines animate the
 * content to a row, or slide one item to another row while shifting the rows between, with start
 * and finish callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SmartScroller
{
    public class SScrollerController : MonoBehaviour
    {
        public delegate void Listener();

        public delegate void AnimateListener(bool finished);

        public delegate void AnimateToPosListener(int index, float duration, float delay, float pivot, bool finished);

        public delegate void MoveItemListener(int index, int toIndex, float duration, float delay, bool finished);

        /// <summary>
        /// The pool holds this many items beyond the rows that fit in the viewport, so partly
        /// visible rows at both edges and the row above the first visible one still get an item.
        /// </summary>
        protected const int extraItemsCount = 3;

        public Listener OnSetup;

        public Listener OnScrolling;

        public MoveItemListener OnMoveItem;

        public AnimateToPosListener OnAnimateToPosition;

        public SScrollItem.ItemListener OnItemSetup;

        public SScrollItem.ItemListener OnItemClick;

        public RectTransform content;

        public RectTransform parent;

        public bool snappingOn;

        /// <summary>
        /// -1 means no delayed update is pending; RequestUpdate sets a due time here when given a
        /// positive delay, and Update clears it once that time passes.
        /// </summary>
        private float futureUpdateTime = -1f;

        public SScrollItem itemPrefab { get; private set; }

        public Vector2 parentSize { get; private set; }

        public Vector2 childSize { get; private set; }

        public int itemsCount { get; private set; }

        public int visibleCount { get; private set; }

        public int activeCount { get; private set; }

        public int currentIndex { get; private set; }

        protected List<SScrollItemData> poolItems;

        private ScrollRect _scrollRect;

        public ScrollRect scrollRect
        {
            get
            {
                if (_scrollRect == null)
                {
                    _scrollRect = GetComponent<ScrollRect>();
                }

                return _scrollRect;
            }
        }

        /// <summary>
        /// When set, the next Update repositions and rebinds every slot even if its row already
        /// matches; Update clears it at the end.
        /// </summary>
        protected bool forceUpdate;

        /// <summary>
        /// Last content y seen while OnScrolling had a listener, so OnScrolling fires only when the
        /// content has moved.
        /// </summary>
        protected float prevYPos;

        /// <summary>
        /// Sizes must be measured first, because visibleCount depends on them, FillPool depends on
        /// activeCount, and SetCurrentIndex needs both the sizes and the pool.
        /// </summary>
        public virtual void Setup(SScrollItem prefab, int count, int startIndex = 0, float pivot = 0)
        {
            childSize = ((RectTransform) prefab.transform).sizeDelta;
            parentSize = new Vector2(parent.rect.width, parent.rect.height);
            itemPrefab = prefab;
            itemsCount = count;
            // Example: a 500 tall viewport with 120 tall items gives ceil(4.17) = 5 visible rows
            // and an activeCount of 8.
            visibleCount = Mathf.CeilToInt(parentSize.y / childSize.y);
            activeCount = visibleCount + extraItemsCount;
            // The content gets the height of the full list so the ScrollRect range covers every
            // row, though only activeCount objects exist.
            content.sizeDelta = new Vector2(content.sizeDelta.x, childSize.y * itemsCount);
            futureUpdateTime = -1f;
            // The update is forced so that slots reused from an earlier Setup are rebound even
            // when their stored row happens to match.
            forceUpdate = true;
            FillPool();
            SetCurrentIndex(startIndex, pivot);

            if (OnSetup != null)
            {
                OnSetup();
            }
        }

        public void SetCurrentIndex(int index, float pivot)
        {
            // With item height 100, viewport 500, index 10 and pivot 0.5: 1000 - 250 + 50 = 800,
            // which centres row 10 in the viewport. Pivot 0 puts the row at the top and pivot 1 at
            // the bottom. Max keeps the offset from going negative.
            float yOffset = Mathf.Max(childSize.y * index - (parentSize.y * pivot) + (childSize.y * pivot), 0);
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, yOffset);
            // Runs Update at once so the items match the new offset in this frame.
            Update();
        }

        public virtual void AnimateToIndex(int index, float duration, float delay = 0f, float pivot = 0f)
        {
            StartCoroutine(AnimateToIndexInternal(index, duration, delay, pivot));
        }

        public virtual void MoveItem(int index, int toIndex, float duration, float delay = 0f)
        {
            StartCoroutine(MoveItemInternal(index, toIndex, duration, delay));
        }

        /// <summary>
        /// Only the two sizes are re-measured. visibleCount, activeCount and the content height
        /// change only in Setup.
        /// </summary>
        public void SetDirty()
        {
            parentSize = new Vector2(parent.rect.width, parent.rect.height);
            if (itemPrefab != null)
            {
                childSize = ((RectTransform) itemPrefab.transform).sizeDelta;
            }
        }

        /// <summary>
        /// Searches only the pool, so this returns null for any row that currently has no item
        /// bound to it.
        /// </summary>
        public SScrollItem GetItemAt(int index)
        {
            for (int i = 0; i < activeCount; ++i)
            {
                if (poolItems[i].index == index)
                {
                    return poolItems[i].scrollItem;
                }
            }

            return null;
        }

        public void RequestUpdate(float afterTime = 0f)
        {
            if (poolItems != null)
            {
                // Setting every slot's row to -1 makes each one mismatch, so the next Update
                // rebinds all of them.
                foreach (SScrollItemData item in poolItems)
                {
                    item.index = -1;
                }
            }

            // A delay of zero or less forces the next Update. A positive delay is stored as a due
            // time and handled by Update.
            if (afterTime <= 0)
            {
                forceUpdate = true;
            }
            else
            {
                futureUpdateTime = TimeManager.time + afterTime;
            }

            // A negative delay also runs Update right away, so the rebinding is finished before
            // this returns.
            if (afterTime < 0)

            {
                Update();
            }
        }

        protected virtual void Update()
        {
            if (prevYPos != content.anchoredPosition.y && OnScrolling != null)
            {
                prevYPos = content.anchoredPosition.y;
                OnScrolling();
            }

            // For example, a content y of 250 with 100 tall items gives currentIndex 2.
            currentIndex = Mathf.FloorToInt(content.anchoredPosition.y / childSize.y);
            for (int i = 0; i < activeCount; i++)
            {
                // The loop covers rows currentIndex-1 through currentIndex+activeCount-2.
                int currItemIndex = currentIndex + i - 1;
                // Row r always uses slot r mod activeCount, so the slot that leaves one edge is
                // the one reused at the other. C# % keeps the sign, so row -1 gives -1.
                int poolItemIndex = currItemIndex % activeCount;
                // A slot is rebound when it holds a different row that exists in the list, or when
                // the update is forced.
                if (poolItemIndex >= 0 &&
                    ((poolItems[poolItemIndex].index != currItemIndex && currItemIndex < itemsCount) || forceUpdate))
                {
                    Vector2 newPos = new Vector2(poolItems[poolItemIndex].transform.anchoredPosition.x,
                        -currItemIndex * childSize.y);
                    poolItems[poolItemIndex].index = currItemIndex;
                    poolItems[poolItemIndex].transform.anchoredPosition = newPos;

                    // Rows outside 0..itemsCount-1 are positioned but never asked to show data.
                    if (currItemIndex >= 0 && currItemIndex < itemsCount)
                    {
                        poolItems[poolItemIndex].scrollItem.OnItemIndexChanged(currItemIndex);
                    }
                }

                // At currentIndex 0 the loop never reaches row activeCount-1, so slot
                // activeCount-1 would stay visible at its old place. Row -1 is used to hide it.
                if (poolItemIndex < 0)
                {
                    poolItems[poolItemIndex + activeCount].transform.gameObject.SetActive(false);
                }

                // The test currentIndex+i <= itemsCount means row <= itemsCount-1. With 10 items,
                // the slot for row 10 is hidden. SetActive is only called when the state differs.
                if (poolItemIndex >= 0 && poolItems[poolItemIndex].transform.gameObject.activeSelf !=
                    currentIndex + i <= itemsCount)
                {
                    poolItems[poolItemIndex].transform.gameObject.SetActive(currentIndex + i <= itemsCount);
                }
            }

            forceUpdate = false;

            UpdateScrollVelocity();

            if (futureUpdateTime != -1 && TimeManager.time > futureUpdateTime)
            {
                futureUpdateTime = -1;
                RequestUpdate();
            }
        }

        /// <summary>
        /// Snapping only starts once the vertical speed drops below 80. It then pushes the content
        /// toward the nearest row boundary. Any speed below 2 is cut to zero so the motion settles.
        /// </summary>
        private void UpdateScrollVelocity()
        {
            if (snappingOn && scrollRect != null)
            {
                if (Mathf.Abs(scrollRect.velocity.y) < 80)
                {
                    // Example: y 230 with 100 tall items snaps to 200.
                    float correctPos = Mathf.Round(content.anchoredPosition.y / childSize.y) * childSize.y;
                    // No snap is applied toward a boundary at or beyond the maximum scroll offset,
                    // so the last page is not pulled past its end.
                    if (correctPos < content.sizeDelta.y - parentSize.y)
                    {
                        if (Mathf.Abs(correctPos - content.anchoredPosition.y) > 5)
                        {
                            // The velocity is three times the remaining distance: 30 units from
                            // the target gives -90.
                            scrollRect.velocity =
                                new Vector2(scrollRect.velocity.x, (correctPos - content.anchoredPosition.y) * 3);
                        }
                    }
                }
            }

            if (scrollRect != null)
            {
                if (Mathf.Abs(scrollRect.velocity.y) < 2)
                {
                    scrollRect.velocity = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// The pool only grows to activeCount. Existing items are kept and reused by later Setup
        /// calls.
        /// </summary>
        private void FillPool()
        {
            if (poolItems == null)
            {
                poolItems = new List<SScrollItemData>();
            }

            for (int i = poolItems.Count; i < activeCount; i++)
            {
                var scrollItem = Instantiate(itemPrefab, content);
                // Each new item receives the OnItemSetup and OnItemClick values current at the
                // time it is created.
                scrollItem.Init(OnItemSetup, OnItemClick);
                poolItems.Add(new SScrollItemData(-1, scrollItem, (RectTransform) scrollItem.transform));
            }
        }

        /// <summary>
        /// Reports the start, waits for the delay, then interpolates the content y over the
        /// duration while calling OnScrolling each frame, and reports the finish.
        /// </summary>
        private IEnumerator AnimateToIndexInternal(int index, float duration, float delay, float pivot)
        {
            if (OnAnimateToPosition != null)
            {
                OnAnimateToPosition(index, duration, delay, pivot, false);
            }

            yield return new WaitForSeconds(delay);
            float t = 0;
            float startOffset = content.anchoredPosition.y;
            // Uses the same target formula as SetCurrentIndex, computed after the delay.
            float endOffset = Mathf.Max(childSize.y * index - (parentSize.y * pivot) + (childSize.y * pivot), 0);

            // Because the test is <=, the body runs at least one frame.
            while (t <= duration)
            {
                float yOffset = Mathf.Lerp(startOffset, endOffset, t / duration);
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, yOffset);
                if (OnScrolling != null)
                {
                    OnScrolling();
                }

                t += Time.deltaTime;
                yield return null;
            }

            // The last frame usually ends with t/duration below 1, so the end offset is set
            // exactly here.
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, endOffset);
            if (OnScrolling != null)
            {
                OnScrolling();
            }

            if (OnAnimateToPosition != null)
            {
                OnAnimateToPosition(index, duration, delay, pivot, true);
            }
        }

        /// <summary>
        /// Slides the item showing row index toward row toIndex. Rows in between shift one step the
        /// other way while the content offset is held still.
        /// </summary>
        private IEnumerator MoveItemInternal(int index, int toIndex, float duration, float delay)
        {
            if (OnMoveItem != null)
            {
                OnMoveItem(index, toIndex, duration, delay, false);
            }

            yield return new WaitForSeconds(delay);

            // Picks the active pool item whose row is closest to index.
            SScrollItemData itemToMove = GetItemToMove(index);

            // The item's stored row is kept for the distance calculation. Its index field is not
            // changed here even though it is rebound to show index.
            int prevItemToMoveIndex = itemToMove.index;
            itemToMove.scrollItem.OnItemIndexChanged(index);
            //move item to the top so it wont hide other items when moving up/down
            itemToMove.transform.SetAsLastSibling();
            if (itemToMove.transform.gameObject.activeSelf == false)
            {
                //make sure the item is active before moving
                itemToMove.transform.gameObject.SetActive(true);
            }

            // Waits as long as the item's own start-of-move animation lasts.
            yield return new WaitForSeconds(itemToMove.scrollItem.OnItemMoving(true));

            Vector2 initialContentPos = content.anchoredPosition;
            // A positive delta means the item moves up the list, to a smaller row.
            int delta = index - toIndex;
            //we need to know how many index we are moving.. We need to know this so we can animate the "moving" object in the correct "duration" + "y-offset"
            int maxDeltaIndex = Mathf.Min(Mathf.Abs(prevItemToMoveIndex - toIndex), activeCount + 1);
            float fullDuration = maxDeltaIndex * duration;
            float initialItemY = itemToMove.transform.anchoredPosition.y;

            float t = 0;
            while (t < fullDuration)
            {
                t += Time.deltaTime;

                for (int i = 0; i < activeCount; ++i)
                {
                    //item = item in the pool
                    int currentItemIndex = poolItems[i].index;
                    //we only need to update Items that are between index - toIndex
                    if (currentItemIndex > index && currentItemIndex <= toIndex && delta < 0 ||
                        currentItemIndex < index && currentItemIndex >= toIndex && delta > 0)
                    {
                        // Each affected row slides one row away from the gap. With index 5 and
                        // toIndex 2, rows 2 to 4 each move down one row. This and the moving
                        // item's lerp both use t/duration, so they reach their ends after duration
                        // and then hold until fullDuration.
                        float thisY = Mathf.Lerp(-poolItems[i].index * childSize.y,
                            (-poolItems[i].index + (delta > 0 ? -1 : 1)) * childSize.y, t / duration);

                        poolItems[i].transform.anchoredPosition =
                            new Vector2(poolItems[i].transform.anchoredPosition.x, thisY);
                    }
                }

                //lerp change Y position of the itemToMove + add Y offset based on how many item we are moving passing by
                float currentY = initialItemY + Mathf.Lerp(0, (delta > 0 ? 1 : -1) * maxDeltaIndex * childSize.y, t / duration);
                itemToMove.transform.anchoredPosition = new Vector2(itemToMove.transform.anchoredPosition.x, currentY);

                //reset the content position because we are still going to update it based on what the itemToMove is and we should decouple it from the content y pos
                content.anchoredPosition = initialContentPos;
                if (itemToMove.transform.gameObject.activeSelf == false)
                {
                    itemToMove.transform.gameObject.SetActive(true);
                }

                yield return null;
            }

            // Waits for the item's end-of-move animation before reporting the finish.
            yield return new WaitForSeconds(itemToMove.scrollItem.OnItemMoving(false));
            if (OnMoveItem != null)
            {
                OnMoveItem(index, toIndex, duration, delay, true);
            }
        }

        /// <summary>
        /// Ties go to the later slot because the test is &lt;=. If no slot is active, slot 0 is
        /// returned.
        /// </summary>
        private SScrollItemData GetItemToMove(int index)
        {
            int bestItem = 0;
            int minDeltaIndex = 0;
            for (int i = 0; i < activeCount; i++)
            {
                int delta = Mathf.Abs(poolItems[i].index - index);
                if (i == 0 || delta <= minDeltaIndex)
                {
                    if (poolItems[i].transform.gameObject.activeSelf)
                    {
                        bestItem = i;
                        minDeltaIndex = delta;
                    }
                }
            }

            return poolItems[bestItem];
        }
    }
}
