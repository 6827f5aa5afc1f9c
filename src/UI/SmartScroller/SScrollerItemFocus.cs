/*
 * Pins a copy of a chosen row, the focus, to the top or bottom edge of its own viewport while that
 * row is scrolled out of view in a main scroller. It subscribes to the main scroller's setup,
 * scroll, move and animate events and copies its prefab and item count. On each scroll it compares
 * the two content offsets to pick a state. State changes re-anchor the viewport and fire
 * OnStateChanged.
 */
using UnityEngine;

namespace UI.SmartScroller
{
    public class SScrollerItemFocus : SScrollerController
    {
        public enum State
        {
            Disabled,
            Top,
            Bottom
        }

        public delegate void StateListener(State state, State prevState);

        public StateListener OnStateChanged;

        public SScrollerController mainScroller;

        /// <summary>
        /// -1 means nothing is focused, which forces the Disabled state.
        /// </summary>
        private int focusIndex = -1;

        private int visibleAmount;

        private float focusPivot;
        private State currentState;

        private void Awake()
        {
            // Inside this class, OnScrolling names the private method, which hides the inherited
            // field. The base Update still invokes the field.
            mainScroller.OnSetup += OnMainScrollerSetup;
            mainScroller.OnScrolling += OnScrolling;
            mainScroller.OnMoveItem += OnMainScrollerMovingItem;
            mainScroller.OnAnimateToPosition += OnAnimateToPos;
            // itemPrefab is only set by Setup, so a non-null value means the main scroller is
            // already set up.
            if (mainScroller.itemPrefab != null)
            {
                OnMainScrollerSetup();
            }
        }

        private void OnDisable()
        {
            OnScrolling();
        }

        private void OnEnable()
        {
            OnScrolling();
        }

        public void OnAnimateToPos(int index, float duration, float delay, float pivot, bool finished)
        {
            if (finished)
            {
                Debug.LogWarning("OnAnimateToPos " + index);
                FocusOn(index, visibleAmount, focusPivot);
            }
        }

        public void OnMainScrollerSetup()
        {
            parent.sizeDelta = new Vector2(parent.sizeDelta.x, visibleAmount * mainScroller.childSize.y);
            // With focusIndex -1, the Max in SetCurrentIndex makes the offset 0.
            Setup(mainScroller.itemPrefab, mainScroller.itemsCount, focusIndex, focusPivot);
            OnScrolling();
        }

        private void OnScrolling()
        {
            float overrallY = content.anchoredPosition.y;
            float overrallH = content.anchoredPosition.y + parentSize.y;
            State newState;
            // Example: items 100 tall, main viewport 500, own viewport 100, own y 1000. A main y
            // of 400 gives 600 > 400, so Bottom. A main y of 1200 gives 1200 > 1000, so Top. A
            // main y of 700 gives Disabled.
            if (overrallY - mainScroller.content.anchoredPosition.y > mainScroller.parentSize.y - parentSize.y &&
                overrallY > childSize.y)
            {
                newState = State.Bottom;
            }
            else if (mainScroller.content.anchoredPosition.y > overrallH - parentSize.y)
            {
                newState = State.Top;
            }
            else
            {
                newState = State.Disabled;
            }

            if (focusIndex == -1 || mainScroller.visibleCount >= mainScroller.itemsCount)
            {
                newState = State.Disabled;
            }

            // Re-enabled content is rebound immediately through RequestUpdate(-1).
            if (content.gameObject.activeSelf != (newState != State.Disabled))
            {
                content.gameObject.SetActive(newState != State.Disabled);
                if (newState != State.Disabled)
                {
                    RequestUpdate(-1);
                }
            }

            // This runs after the content toggle, so an inactive object still hides or shows its
            // content but reports Disabled.
            if (!gameObject.activeInHierarchy)
            {
                newState = State.Disabled;
            }

            if (newState != currentState)
            {
                State prevState = currentState;
                currentState = newState;

                // Top sets the y of the pivot and anchors to 1 and Bottom sets them to 0. Disabled
                // leaves the anchoring as it was.
                if (currentState == State.Top)
                {
                    parent.pivot = new Vector2(parent.pivot.x, 1);
                    parent.anchorMax = new Vector2(parent.anchorMax.x, 1);
                    parent.anchorMin = new Vector2(parent.anchorMin.x, 1);
                    parent.anchoredPosition = new Vector2(parent.anchoredPosition.x, 0);
                }
                else if (currentState == State.Bottom)
                {
                    parent.pivot = new Vector2(parent.pivot.x, 0);
                    parent.anchorMax = new Vector2(parent.anchorMax.x, 0);
                    parent.anchorMin = new Vector2(parent.anchorMin.x, 0);
                    parent.anchoredPosition = new Vector2(parent.anchoredPosition.x, 0);
                }

                if (OnStateChanged != null)
                {
                    OnStateChanged(currentState, prevState);
                }
            }
        }

        private void OnMainScrollerMovingItem(int index, int toIndex, float duration, float delay, bool finished)
        {
            if (!finished)
            {
                MoveItem(index, toIndex, duration, delay);
            }
        }

        protected override void Update()
        {
            // This must run before base.Update, which clears forceUpdate.
            if (prevYPos != content.anchoredPosition.y || forceUpdate)
            {
                OnScrolling();
            }

            base.Update();
        }

        public void FocusOn(int index, int visibleCount, float pivot = 0)
        {
            // The upper clamp bound is itemsCount itself, not itemsCount-1.
            focusIndex = Mathf.Clamp(index, 0, mainScroller.itemsCount);
            visibleAmount = visibleCount;
            focusPivot = pivot;
            // The state is reset without an event, so the next non-Disabled result fires
            // OnStateChanged.
            currentState = State.Disabled;
            if (mainScroller.itemPrefab != null)
            {
                OnMainScrollerSetup();
            }
        }
    }
}
