/*
 * Shows a swipeable, wrapping carousel over a list of data items, using only two recycled page
 * instances. Each frame, Update turns mouse drags into movementStatus, advances any timed
 * animation, and then ComputePagePositions places the pages from that value. Whenever a full page
 * width is crossed, it swaps main and secondary and moves the index. movementStatus is measured in
 * container widths: 0 shows the main page alone, positive values slide toward the next item and
 * negative values toward the previous one. Setup must run first; the arrow buttons queue
 * animations, and four events report drag start, rejection, end and animation completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ViewPager : MonoBehaviour {
    /// <summary>
    /// Each event is raised with null event args, so listeners get only the sender.
    /// </summary>
    public event EventHandler OnDragStarted;
    public event EventHandler OnDragRejected;
    public event EventHandler OnDragEnded;
    public event EventHandler OnAnimationEnded;

    public RectTransform Container;
    public ViewPagerPage PagePrefab;
    public Button rightButton;
    public Button leftButton;
    public UINavBar navBar;

    /// <summary>
    /// False when there are fewer than two items; it then blocks drags, button animations and
    /// release animations.
    /// </summary>
    private bool canMove = true;

    /// <summary>
    /// Items are handed one at a time to the pages' OnShowPage; Count is the modulus for
    /// wrap-around.
    /// </summary>
    private List<object> pagesData;
    /// <summary>
    /// Index of the item currently shown by mainPage.
    /// </summary>
    private int mainPageIdx;
    /// <summary>
    /// Index shown by the nav dots; it switches to the neighbour once a drag passes half a page,
    /// before mainPageIdx itself changes.
    /// </summary>
    private int navBarIdx;
    /// <summary>
    /// Offset in container widths; after ComputePagePositions wraps it, it lies strictly between -1
    /// and 1.
    /// </summary>
    private float movementStatus;
    /// <summary>
    /// Value at the last ComputePagePositions; a change of sign between this and movementStatus
    /// decides when the secondary page is refilled.
    /// </summary>
    private float previousMovementStatus;
    /// <summary>
    /// Camera of the container's canvas, stored when the pages are created and used for the press
    /// hit test.
    /// </summary>
    private Camera myRefCamera;

    private ViewPagerPage mainPage;
    private ViewPagerPage secondaryPage;
    private RectTransform mainPageTrs;
    private RectTransform secondaryPageTrs;
    /// <summary>
    /// True until the container has a positive width, because OnCreate receives the container rect.
    /// </summary>
    private bool pagesStillToCreate;

    private ManipulationData manipulationData;

    /// <summary>
    /// Recent drag speeds in screen widths per second, averaged at release to detect a fling.
    /// </summary>
    private AverageBuffer speedBuffer;
    private float previousSpeed;

    private AnimationData animationData;
    /// <summary>
    /// Holds at most one queued button animation; another press while animating replaces it.
    /// </summary>
    private AnimationData pendingAnimationData;


    public float animationSwipeDuration = 0.6f;
    public float animationFlingDuration = 0.2f;
    /// <summary>
    /// Average release speed, in screen widths per second, above which the pager flings.
    /// </summary>
    public float flingSpeed = 2.8f;
    /// <summary>
    /// In pixels: vertical movement beyond this rejects a press, while horizontal movement needs
    /// twice this to start a drag.
    /// </summary>
    public float startingManipulationThreashold = 5f;

    /// <summary>
    /// Null or empty data disables movement and builds nothing. Otherwise both page instances are
    /// built, and the main page is created and shown now only when asked and the container already
    /// has a width; in every other case Update does it later.
    /// </summary>
    public void Setup(List<object> pagesData, int initialPage = 0, bool createPagesAtStartupIfPossible = false, int averageSpeedBufferLenth = 5) {
        if (pagesData == null || pagesData.Count == 0) {
            canMove = false;
            return;
        }

        this.pagesData = pagesData;
        speedBuffer = new AverageBuffer().Init(averageSpeedBufferLenth, true);

        if (initialPage < 0) {
            initialPage = 0;
        }
        // Example: with 3 items, initialPage 7 becomes 2 and -1 becomes 0.
        if (initialPage >= pagesData.Count) {
            initialPage = pagesData.Count - 1;
        }

        mainPage = Instantiate(PagePrefab, Container);
        mainPageTrs = mainPage.GetComponent<RectTransform>();
        mainPageTrs.anchoredPosition = new Vector2(0.5f, 0.5f);
        mainPageTrs.localPosition = Vector2.zero;
        mainPageTrs.localScale = Vector3.one;
        mainPage.gameObject.SetActive(false);

        secondaryPage = Instantiate(PagePrefab, Container);
        secondaryPageTrs = secondaryPage.GetComponent<RectTransform>();
        secondaryPageTrs.anchoredPosition = new Vector2(0.5f, 0.5f);
        secondaryPageTrs.localPosition = Vector2.zero;
        secondaryPageTrs.localScale = Vector3.one;
        secondaryPage.gameObject.SetActive(false);

        if (Container.rect.width > 0f && createPagesAtStartupIfPossible) {
            mainPage.OnCreate(Container.rect);
            secondaryPage.OnCreate(Container.rect);
            pagesStillToCreate = false;
            myRefCamera = GameUtils.GetCanvas(Container).worldCamera;
        } else {
            pagesStillToCreate = true;
        }

        mainPageIdx = initialPage;
        navBarIdx = initialPage;
        movementStatus = 0f;
        previousMovementStatus = 0f;

        // With a single item there is nothing to swipe to, so the arrow buttons are hidden.
        canMove = this.pagesData.Count > 1;
        if (rightButton != null) {
            rightButton.onClick.AddListener(AnimateToNext);
            rightButton.gameObject.SetActive(canMove);
        }
        if (leftButton != null) {
            leftButton.onClick.AddListener(AnimateToPrevious);
            leftButton.gameObject.SetActive(canMove);
        }

        if (!pagesStillToCreate) {
            mainPage.OnShowPage(mainPageIdx, this.pagesData[mainPageIdx]);
            mainPage.gameObject.SetActive(true);
        }
        if (navBar != null) {
            navBar.CreateDots(pagesData.Count);
            navBar.UpdateDots(navBarIdx);
        }
    }

    /// <summary>
    /// Slides one page toward the next item, starting from the current movementStatus, or queues
    /// the slide if an animation is running; it is ignored during a drag.
    /// </summary>
    public void AnimateToNext() {
        if (!canMove) {
            return;
        }
        if (manipulationData == null || !manipulationData.manipulationOngoing) {
            if (animationData == null) {
                // Starting a new animation
                animationData = new AnimationData {
                    startMovement = movementStatus,
                    endMovement = 1f,
                    startTime = Time.time,
                    animationDuration = animationSwipeDuration
                };
            } else {
                // Start time and start movement are filled in by HandleAnimations when the current
                // animation ends.
                pendingAnimationData = new AnimationData {
                    endMovement = 1f,
                    animationDuration = animationSwipeDuration
                };
            }
        }
    }

    /// <summary>
    /// Same as AnimateToNext, with an end movement of -1.
    /// </summary>
    public void AnimateToPrevious() {
        if (!canMove) {
            return;
        }
        if (manipulationData == null || !manipulationData.manipulationOngoing) {
            if (animationData == null) {
                // Starting a new animation
                animationData = new AnimationData {
                    startMovement = movementStatus,
                    endMovement = -1f,
                    startTime = Time.time,
                    animationDuration = animationSwipeDuration
                };
            } else {
                pendingAnimationData = new AnimationData {
                    endMovement = -1f,
                    animationDuration = animationSwipeDuration
                };
            }
        }
    }

    /// <summary>
    /// Lets each page release its own resources before its children and object are destroyed; the
    /// one-argument Destroy here is UnityEngine.Object.Destroy.
    /// </summary>
    public void Destroy() {
        if (mainPage != null) {
            mainPage.OnDestroy();
            GameUtils.DestroyChildrenRecursive(mainPage.transform, true);
            Destroy(mainPage.gameObject);
        }
        if (secondaryPage != null) {
            secondaryPage.OnDestroy();
            GameUtils.DestroyChildrenRecursive(secondaryPage.transform, true);
            Destroy(secondaryPage.gameObject);
        }
    }

    private void Start() {
    }

    private void Update() {
        // Page creation waits for layout, since the rect width stays 0 until the container has
        // been sized.
        if (pagesStillToCreate) {
            if (Container.rect.width > 0f) {
                mainPage.OnCreate(Container.rect);
                secondaryPage.OnCreate(Container.rect);
                pagesStillToCreate = false;
                myRefCamera = GameUtils.GetCanvas(Container).worldCamera;
                mainPage.OnShowPage(mainPageIdx, pagesData[mainPageIdx]);
                mainPage.gameObject.SetActive(true);
            }
        }

        // Input and animation update movementStatus before the pages are placed in the same frame.
        HandleInputs();
        HandleAnimations();

        ComputePagePositions();
    }

    /// <summary>
    /// Returns early when movementStatus is unchanged, so an idle pager makes no transform writes.
    /// </summary>
    private void ComputePagePositions() {
        if (previousMovementStatus == movementStatus) {
            return;
        }
        float width = Container.rect.width;
        if (movementStatus == 0) {
            mainPageTrs.localPosition = Vector2.zero;
            if (!mainPage.gameObject.activeSelf) {
                mainPage.gameObject.SetActive(true);
            }
            if (secondaryPage.gameObject.activeSelf) {
                secondaryPage.gameObject.SetActive(false);
            }
            if (navBar != null) {
                navBar.UpdateDots(navBarIdx = mainPageIdx);
            }
        } else {
            if (!mainPage.gameObject.activeSelf) {
                mainPage.gameObject.SetActive(true);
            }
            if (!secondaryPage.gameObject.activeSelf) {
                secondaryPage.gameObject.SetActive(true);
            }
            // Example with width 800: movementStatus 0.25 puts main at -200 and secondary at 600;
            // -0.25 puts main at 200 and secondary at -600.
            mainPageTrs.localPosition = new Vector2(width * (-movementStatus), 0f);
            if (movementStatus > 0f) {
                secondaryPageTrs.localPosition = new Vector2(width * (1f - movementStatus), 0f);
            } else {
                secondaryPageTrs.localPosition = new Vector2(width * (-1f - movementStatus), 0f);
            }
        }

        // Dots switch once the offset passes halfway; the navBarIdx == mainPageIdx test stops this
        // from repeating every frame, and the branch above resets them at 0.
        if (movementStatus > 0.5 && navBarIdx == mainPageIdx) {
            navBarIdx = GetNext();
            if (navBar != null) {
                navBar.UpdateDots(navBarIdx);
            }
        } else if (movementStatus < -0.5 && navBarIdx == mainPageIdx) {
            navBarIdx = GetPrevious();
            if (navBar != null) {
                navBar.UpdateDots(navBarIdx);
            }
        }

        // Crossing a full width moves to the next item. The pages swap roles, so the already
        // filled secondary page becomes main. Both counters drop by 1 so the zero-crossing test
        // below still sees the new position. Example: 4 items, mainPageIdx 3, previous 0.9,
        // movement 1.1 become index 0, previous -0.1, movement 0.1, which refills the new
        // secondary page with item 1.
        while (movementStatus >= 1f) {
            mainPageIdx = GetNext();

            //swap
            ViewPagerPage tmpPage = mainPage;
            RectTransform tmpTrs = mainPageTrs;
            mainPage = secondaryPage;
            mainPageTrs = secondaryPageTrs;
            secondaryPage = tmpPage;
            secondaryPageTrs = tmpTrs;

            movementStatus -= 1f;
            previousMovementStatus -= 1f;
        }
        // Mirror of the loop above, for moving back one item.
        while (movementStatus <= -1f) {
            mainPageIdx = GetPrevious();

            //swap
            ViewPagerPage tmpPage = mainPage;
            RectTransform tmpTrs = mainPageTrs;
            mainPage = secondaryPage;
            mainPageTrs = secondaryPageTrs;
            secondaryPage = tmpPage;
            secondaryPageTrs = tmpTrs;

            movementStatus += 1f;
            previousMovementStatus += 1f;
        }

        // Refills the secondary page only when the offset changes sign across zero, so it is
        // loaded once per direction instead of every frame.
        if (previousMovementStatus <= 0f && movementStatus > 0f) {
            int next = GetNext();
            secondaryPage.OnShowPage(next, pagesData[next]);
        } else if (previousMovementStatus >= 0f && movementStatus < 0f) {
            int previous = GetPrevious();
            secondaryPage.OnShowPage(previous, pagesData[previous]);
        }

        previousMovementStatus = movementStatus;
    }

    /// <summary>
    /// A press inside the container starts a candidate touch. It becomes a drag when the pointer
    /// moves horizontally more than twice the threshold, and is dropped on release or on vertical
    /// movement past the threshold. Horizontal movement is tested first, so a diagonal move that is
    /// far enough on x becomes a drag.
    /// </summary>
    private void HandleInputs() {
        if (!canMove) {
            return;
        }
        if (manipulationData == null || !manipulationData.touchOngoing) {
            // Do we want to start a manipulation?
            if (Input.GetMouseButtonDown(0) && RectTransformUtility.RectangleContainsScreenPoint(Container, Input.mousePosition, myRefCamera)) {
                manipulationData = new ManipulationData {
                    touchOngoing = true,
                    touchOrigin = Input.mousePosition
                };
            }
        }

        if (manipulationData != null && manipulationData.touchOngoing) {
            // A manipulation is ongoing but it hasn't been confirmed yet
            if (!manipulationData.manipulationOngoing) {
                if (Input.GetMouseButtonUp(0)) {
                    // finger has been pressed and released, not a manipulation
                    manipulationData = null;
                } else if (Input.mousePosition.x < (manipulationData.touchOrigin.x - (startingManipulationThreashold * 2))
                           || Input.mousePosition.x > (manipulationData.touchOrigin.x + (startingManipulationThreashold * 2))) {
                    // the finger has moved mainly along the x axis, this is a manipulation
                    manipulationData.manipulationOngoing = true;
                    manipulationData.previousTouchPosition = Input.mousePosition;
                    // Grabbing the pager cancels any running or queued animation and leaves the
                    // pages where they are.
                    animationData = null;
                    pendingAnimationData = null;
                    speedBuffer.Reset();
                    if (OnDragStarted != null) {
                        OnDragStarted(this, null);
                    }
                } else if (Input.mousePosition.y < (manipulationData.touchOrigin.y - startingManipulationThreashold)
                        || Input.mousePosition.y > (manipulationData.touchOrigin.y + startingManipulationThreashold)) {
                    // the finger has moved mainly along the y axis, this is not a manipulation
                    manipulationData = null;
                    if (OnDragRejected != null) {
                        OnDragRejected(this, null);
                    }
                }
            } else {
                // A manipulation is ongoing
                if (Input.GetMouseButton(0)) {
                    // The user is manipulating the control
                    float xMovement = Input.mousePosition.x - manipulationData.previousTouchPosition.x;
                    manipulationData.previousTouchPosition = Input.mousePosition;
                    // Dragging left gives a positive distance, which moves toward the next page.
                    float distance = -xMovement / Screen.width;
                    movementStatus += distance;
                    // Stores the frame's speed in screen widths per second, with weight 1.
                    speedBuffer.Add(distance / Time.deltaTime, 1f);
                } else {
                    // The user has released the widget
                    manipulationData = null;
                    ComputeAnimation();
                    if (OnDragEnded != null) {
                        OnDragEnded(this, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// On release, chooses the target. A fast drag flings, with the shorter fling duration, toward
    /// the side the pages are already offset to. Otherwise an offset within ±0.5 snaps back, and a
    /// larger one completes the page. Example: a slow release at 0.6 animates from 0.6 to 1.
    /// </summary>
    private void ComputeAnimation() {
        if (!canMove) {
            return;
        }
        previousSpeed = speedBuffer.GetAverage(float.NegativeInfinity, float.PositiveInfinity);
        if (Mathf.Abs(previousSpeed) > flingSpeed) {
            // Fling
            if (movementStatus > 0f) {
                animationData = new AnimationData {
                    startMovement = movementStatus,
                    endMovement = 1f,
                    startTime = Time.time,
                    animationDuration = animationFlingDuration
                };
            } else {
                animationData = new AnimationData {
                    startMovement = movementStatus,
                    endMovement = -1f,
                    startTime = Time.time,
                    animationDuration = animationFlingDuration
                };
            }
        } else if (movementStatus >= -0.5f && movementStatus <= 0.5f) {
            // Bring back
            animationData = new AnimationData {
                startMovement = movementStatus,
                endMovement = 0f,
                startTime = Time.time,
                animationDuration = animationSwipeDuration
            };
        } else if (movementStatus > 0.5f) {
            // Go to next
            animationData = new AnimationData {
                startMovement = movementStatus,
                endMovement = 1f,
                startTime = Time.time,
                animationDuration = animationSwipeDuration
            };
        } else {
            // Go to previous
            animationData = new AnimationData {
                startMovement = movementStatus,
                endMovement = -1f,
                startTime = Time.time,
                animationDuration = animationSwipeDuration
            };
        }
    }

    /// <summary>
    /// Progress is linear from startTime. LerpUnclamped can carry the movement slightly past its
    /// end on the last frame, which makes ComputePagePositions wrap past ±1. Example: start 0, end
    /// 1, duration 0.6 and 0.3 s elapsed give 0.5.
    /// </summary>
    private void HandleAnimations() {
        if (animationData != null) {
            float timePerc = (Time.time - animationData.startTime) / animationData.animationDuration;
            movementStatus = Mathf.LerpUnclamped(animationData.startMovement, animationData.endMovement, timePerc);
            if (timePerc > 1f) {
                // Positions are computed here so the page swap happens before movementStatus is
                // reset, or before a queued animation takes the post-swap value as its start.
                ComputePagePositions();

                if (pendingAnimationData != null) {
                    // Chain the queued animation
                    pendingAnimationData.startTime = Time.time;
                    pendingAnimationData.startMovement = movementStatus;
                    animationData = pendingAnimationData;
                    pendingAnimationData = null;
                } else {
                    animationData = null;
                    // Any overshoot left after the swap is dropped; the next ComputePagePositions
                    // centres the main page and hides the secondary one.
                    movementStatus = 0f;
                    if (OnAnimationEnded != null) {
                        OnAnimationEnded(this, null);
                    }
                }
            }
        }
    }

    private bool IsNext(int item) {
        return (mainPageIdx + 1) % pagesData.Count == item;
    }
    /// <summary>
    /// Wraps around: with 5 items, the next of 4 is 0.
    /// </summary>
    private int GetNext() {
        return (mainPageIdx + 1) % pagesData.Count;
    }

    private bool IsPrevious(int item) {
        return (pagesData.Count + mainPageIdx - 1) % pagesData.Count == item;
    }
    /// <summary>
    /// Adding Count keeps the operand non-negative: with 5 items, the previous of 0 is (5+0-1)%5 =
    /// 4.
    /// </summary>
    private int GetPrevious() {
        return (pagesData.Count + mainPageIdx - 1) % pagesData.Count;
    }

    /// <summary>
    /// touchOngoing marks a press inside the container; manipulationOngoing marks that the press
    /// has been confirmed as a horizontal drag.
    /// </summary>
    private class ManipulationData {
        public bool touchOngoing;
        public Vector2 touchOrigin;
        public bool manipulationOngoing;
        public Vector2 previousTouchPosition;
    }

    /// <summary>
    /// Movements are in container widths; startTime is in Time.time seconds.
    /// </summary>
    private class AnimationData {
        public float startMovement;
        public float endMovement;
        public float startTime;
        public float animationDuration;
    }
}
