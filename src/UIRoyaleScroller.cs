/*
 * Builds a vertical list of UIScrollableArea prefabs inside a scroll rect, creates them in stages
 * over several frames, and shows or hides each one as it enters or leaves the viewport. Configure
 * starts a state machine that Update advances. CreatingStart instantiates every area and fully
 * prepares the first screenful, Creating jumps to the start area, Initializing runs one
 * OnInstantiate phase per frame, and Idle only tracks visibility. Areas that leave view are
 * deactivated, and their heights move into two placeholder elements so the content keeps its
 * height. Showing work is spread across frames, and scroll animations toward an area can be queued
 * before creation ends.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ControllableScrollRect))]
public class UIRoyaleScroller : MonoBehaviour
{
    /// <summary>
    /// One entry per area to build. The name is the key that startAt, AnimateTo(string) and
    /// RefreshData match against, data is handed to OnCreate, and spacing greater than zero adds a
    /// gap element of that height after the area.
    /// </summary>
    public class ScrollableAreaConfiguration
    {
        public string           name;
        public UIScrollableArea prefab;
        public object           data;
        public float            spacing;

        /// <summary>
        /// Produces text such as "header: HeaderPrefab", joining the entry name and the prefab
        /// object's name.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(name);
            sb.Append(": ");
            sb.Append(prefab.name);
            return sb.ToString();
        }
    };

    /// <summary>
    /// Runs in declaration order: Configure moves None to CreatingStart, and Update moves it on to
    /// Creating, Initializing and finally Idle. DeleteAll returns it to None.
    /// </summary>
    private enum GenerationState
    {
        None,
        CreatingStart,
        Creating,
        Initializing,
        Idle
    };

    /// <summary>
    /// Bookkeeping for one created area. instantiationIterationStep and showingIterationStep are
    /// the next phase numbers passed to OnInstantiate and OnShow, and isShowing stays true while
    /// OnShow still has phases left.
    /// </summary>
    private class ScrollableAreaState
    {
        public string                       name;
        public UIScrollableArea             createdScrollableArea;
        public RectTransform                rectTransform;
        public RectTransform                spacingTransform;
        public SARelativePosition           position;
        public bool                         instantiationDone;
        public int                          instantiationIterationStep;
        public bool                         isShowing;
        public int                          showingIterationStep;
    };

    /// <summary>
    /// temp marks an area created but not yet classified against the viewport. The visibility pass
    /// moves it to one of the other three values on its first run.
    /// </summary>
    private enum SARelativePosition
    {
        upperHidden,
        visible,
        lowerHidden,
        temp
    };

    /// <summary>
    /// Positions are anchored Y values of the content layout, and times are in Time.time seconds.
    /// </summary>
    private class AnimationDef
    {
        public float                        animationStartTime;
        public float                        animationduration;
        public float                        initialPosition;
        public float                        finalPosition;
    };

    public ControllableScrollRect   myScroller;
    public RectTransform            myScrollerContentLayout;
    public RectTransform            upperPlaceholder;
    public RectTransform            lowerPlaceholder;

    /// <summary>
    /// Set by Initialize, which every entry point calls lazily, so Configure works even if it runs
    /// before Start.
    /// </summary>
    private bool                                        initialized = false;
    private RectTransform                               myTransform;
    private CanvasGroup                                 myCanvasGroup;
    private GenerationState                             generationState = GenerationState.None;
    private List<ScrollableAreaConfiguration>           scrollableAreasPrefabs;
    private List<ScrollableAreaState>                   createdScrollableAreas;
    /// <summary>
    /// Maps an area name to its index in createdScrollableAreas. With duplicate names the later
    /// area wins the entry.
    /// </summary>
    private Dictionary<string, int>                     nameToScrollableAreas;
    /// <summary>
    /// 1 means the whole scroller is shifted right by its own width, and 0 means it is in place.
    /// Update decays it to 0 after creation.
    /// </summary>
    private float                                       horizontalOffsetPerc = 0f;
    private float                                       heightsCounter = 0f;
    /// <summary>
    /// Total height of areas deactivated above the viewport. Update copies it into upperPlaceholder
    /// so the content below does not jump up.
    /// </summary>
    private float                                       upperMargin = 0f;
    private float                                       lowerMargin = 0f;
    /// <summary>
    /// Snapshot of the content's anchored Y and height from the last visibility pass, used to skip
    /// passes when nothing has moved or resized.
    /// </summary>
    private float                                       scrollerContentAnchorPosition = 0f;
    private float                                       scrollerContentHeight = 0f;
    private string                                      startAt;
    private AnimationDef                                currentAnimation;
    /// <summary>
    /// A single queued AnimateTo target and its duration, kept while areas are still being created.
    /// A later call overwrites an earlier one.
    /// </summary>
    private string                                      pendingAnimation;
    private float                                       pendingAnimationTime;
    private Stopwatch                                   stopwatch;
    /// <summary>
    /// Frames left before HandleScrollableAreaShowing may do more work. It is set from how long the
    /// previous showing step took.
    /// </summary>
    private int                                         framesToWait;
    private RectTransform                               viewportRectTransform;
    /// <summary>
    /// When false, areas are never deactivated and the margins stay at 0. Position states and the
    /// OnShow and OnHide callbacks still change.
    /// </summary>
    public bool                                         handleScrollableAreasDeactivation = true;
    private bool                                        scrollEnabled = true;

    // Use this for initialization
    void Start ()
    {
        // Guarded because Configure, DeleteAll and the other public methods may already have
        // initialized the component.
        if (!initialized)
        {
            Initialize();
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (!initialized)
        {
            Initialize();
        }

        // Only one creation stage runs per frame. The slide-in below is in the same else chain, so
        // it waits until creation has finished.
        if (generationState == GenerationState.CreatingStart)
        {
            HandleCreatingStartState();
        }
        else if (generationState == GenerationState.Creating)
        {
            HandleCreatingState();
        }
        else if (horizontalOffsetPerc > 0)
        {
            // Decays at 4 per second of UI time, so the slide-in lasts about 0.25 s. For example,
            // at 60 fps each frame removes about 0.067.
            horizontalOffsetPerc -= 4 * Manager<UIManager>.Get().UITimeSource.DeltaTime;
            if (horizontalOffsetPerc < 0)
            {
                horizontalOffsetPerc = 0;
            }

            if (myTransform != null)
            {
                if (myTransform.rect.width > 0)
                {
                    // The easing helper maps the decaying fraction onto an X offset between 0 and
                    // the scroller's width. At 1 the X offset equals the width, and at 0 the
                    // scroller is back in place.
                    myTransform.anchoredPosition = new Vector2(DALTETEC.Math.DALTETECEasing.EaseInOutSine(horizontalOffsetPerc, 0, myTransform.rect.width, 1), myTransform.anchoredPosition.y);
                }
            }

            if (myCanvasGroup != null)
            {
                // DeleteAll sets alpha to 0. The scroller becomes visible again once the slide has
                // barely started.
                if (horizontalOffsetPerc < 0.99f)
                {
                    myCanvasGroup.alpha = 1;
                }
            }
        }

        // Checked after the creation branches, so the frame in which HandleCreatingState switches
        // to Initializing also runs the first initialization step.
        if (generationState == GenerationState.Initializing)
        {
            HandleInitializationOfScrollableAreas();
        }

        // Animation and visibility tracking only run after every area exists and the start
        // position has been set.
        if (generationState == GenerationState.Initializing || generationState == GenerationState.Idle)
        {
            if (currentAnimation != null)
            {
                if (HandleAnimation(currentAnimation))
                {
                    currentAnimation = null;
                }
            }

            HandleScrollableAreasVisibility();
            HandleScrollableAreaShowing();
        }

        // Applied every frame, so margin changes made by the visibility pass take effect on the
        // next layout.
        upperPlaceholder.sizeDelta = new Vector2(upperPlaceholder.sizeDelta.x, upperMargin);
        lowerPlaceholder.sizeDelta = new Vector2(lowerPlaceholder.sizeDelta.x, lowerMargin);
    }

    private void MyScroller_OnUserDrag(object sender, System.EventArgs e)
    {
        if (!scrollEnabled)
        {
            return;
        }
        
        // ResetScroll, AnimateTo and SetCanScroll turn dragging off, so a new user drag turns it
        // back on and cancels any running or queued animation. While scrolling is disabled the
        // drag leaves everything as it is.
        myScroller.canContinueDrag = true;
        currentAnimation = null;
        pendingAnimation = null;
    }

    private void Initialize()
    {
        myTransform = transform as RectTransform;
        myCanvasGroup = GetComponent<CanvasGroup>();
        // The viewport is taken to be the content layout's parent. Its rect gives the visible
        // height used for OnScroll ranges.
        viewportRectTransform = myScrollerContentLayout.parent as RectTransform;
        myScroller.OnUserDrag += MyScroller_OnUserDrag;
        createdScrollableAreas = new List<ScrollableAreaState>();
        nameToScrollableAreas = new Dictionary<string, int>();
        stopwatch = new Stopwatch();
        initialized = true;
    }

    private void HandleCreatingStartState()
    {
        // Stays in CreatingStart and retries each frame until layout has given the scroller a
        // height, because the first-screen fill below compares against that height.
        if(myTransform.rect.height == 0)
        {
            return;
        }

        for (int i = 0; i < scrollableAreasPrefabs.Count; ++i)
        {
            UIScrollableArea newArea = Instantiate<UIScrollableArea>(scrollableAreasPrefabs[i].prefab, myScrollerContentLayout);
            
            // Check if this should be displayed
            if(!newArea.ShouldExist())
            {
                // A skipped area gets no state and no name entry, so later lookups by its name do
                // nothing.
                GameUtils.DestroyChildrenRecursive(newArea.transform, /*immediate = */ true);
                Destroy(newArea.gameObject);
                continue;
            }

            // Inserting at the lower placeholder's index keeps areas in configuration order
            // between the two placeholders. The spacing inserted the same way lands directly after
            // its area.
            newArea.transform.SetSiblingIndex(lowerPlaceholder.GetSiblingIndex());

            // Creating spacing
            GameObject spacing = null;
            if(scrollableAreasPrefabs[i].spacing > 0)
            {
                spacing = new GameObject("Spacing");
                RectTransform spacingTransform = spacing.AddComponent<RectTransform>();
                spacingTransform.sizeDelta = new Vector2(0, scrollableAreasPrefabs[i].spacing);
                spacing.gameObject.AddComponent<LayoutElement>();
                spacing.transform.SetParent(myScrollerContentLayout);
                spacing.transform.SetSiblingIndex(lowerPlaceholder.GetSiblingIndex());
                spacing.transform.localScale = Vector3.one;
                spacing.transform.rotation = Quaternion.identity;
            }

            if(newArea.GetComponent<LayoutElement>() == null)
            {
                newArea.gameObject.AddComponent<LayoutElement>();
            }

            ScrollableAreaState state = new ScrollableAreaState();
            state.name                          = scrollableAreasPrefabs[i].name;
            state.createdScrollableArea         = newArea;
            state.rectTransform                 = newArea.transform as RectTransform;
            state.spacingTransform              = spacing != null ? spacing.transform as RectTransform : null;
            state.position                      = SARelativePosition.temp;
            state.instantiationDone             = false;
            state.instantiationIterationStep    = 0;
            createdScrollableAreas.Add(state);
            // Indexes refer to createdScrollableAreas, which holds only the areas that survived
            // ShouldExist, so they can differ from configuration indexes.
            nameToScrollableAreas[scrollableAreasPrefabs[i].name] = createdScrollableAreas.Count - 1;

            // OnCreate runs for every surviving area during this loop, before any area gets
            // OnInstantiate or OnShow.
            newArea.OnCreate(scrollableAreasPrefabs[i].data, this);
        }

        bool calculateVisibleAreas = false;
        for (int i = 0; i < createdScrollableAreas.Count; ++i)
        {
            // Calculate visible areas
            if ((i == 0 && startAt == null) || (startAt != null && startAt.Equals(createdScrollableAreas[i].name)))
            {
                calculateVisibleAreas = true;
                heightsCounter = 0;
            }

            if(calculateVisibleAreas)
            {
                createdScrollableAreas[i].position = SARelativePosition.visible;
                createdScrollableAreas[i].instantiationIterationStep = 0;
                // Runs in this frame until OnInstantiate returns true, so an area's OnInstantiate
                // must finish after a limited number of phases.
                while (!createdScrollableAreas[i].instantiationDone)
                {
                    createdScrollableAreas[i].instantiationDone = createdScrollableAreas[i].createdScrollableArea.OnInstantiate(createdScrollableAreas[i].instantiationIterationStep++);
                }

                // OnShow returns true when finished, so isShowing is its negation. The loop then
                // runs every remaining phase in this frame.
                createdScrollableAreas[i].isShowing = !createdScrollableAreas[i].createdScrollableArea.OnShow(0);
                createdScrollableAreas[i].showingIterationStep = 1;
                while (createdScrollableAreas[i].isShowing)
                {
                    createdScrollableAreas[i].isShowing = !createdScrollableAreas[i].createdScrollableArea.OnShow(createdScrollableAreas[i].showingIterationStep++);
                }

                heightsCounter += (createdScrollableAreas[i].createdScrollableArea.transform as RectTransform).rect.height;
                // Filling stops once the summed heights exceed the scroller's height, and the area
                // that crosses the limit is still prepared. With a 1000 high scroller and 400 high
                // areas, three areas are prepared (1200 > 1000) and the fourth is left for later
                // passes.
                if (heightsCounter > (myScroller.transform as RectTransform).rect.height)
                {
                    calculateVisibleAreas = false;
                }
            }
        }

        // The switch to Creating lets one frame pass, so layout can place the new areas before
        // HandleCreatingState reads their positions.
        generationState = GenerationState.Creating;
    }

    private void HandleCreatingState()
    {
        float startAtPosition = 0f;
        // An unknown or null startAt leaves the content at the top (anchored Y 0).
        if ((startAt != null) && (nameToScrollableAreas.ContainsKey(startAt)))
        {
            startAtPosition = GetScrollPositionForArea(createdScrollableAreas[nameToScrollableAreas[startAt]]);
        }

        myScrollerContentLayout.anchoredPosition = new Vector2(myScrollerContentLayout.anchoredPosition.x, startAtPosition);

        StartInitializingState();
    }

    /// <summary>
    /// Advances only the first unfinished area by a single OnInstantiate phase each frame, in list
    /// order. When none is left, it runs a forced visibility pass and moves to Idle.
    /// </summary>
    private void HandleInitializationOfScrollableAreas()
    {
        bool foundAreaToInitialize = false;
        for (int i=0; i < createdScrollableAreas.Count; ++i)
        {
            if (!createdScrollableAreas[i].instantiationDone)
            {
                createdScrollableAreas[i].instantiationDone = createdScrollableAreas[i].createdScrollableArea.OnInstantiate(createdScrollableAreas[i].instantiationIterationStep);
                createdScrollableAreas[i].instantiationIterationStep++;
                foundAreaToInitialize = true;
                break;            
            }
        }

        if(!foundAreaToInitialize)
        {
            HandleScrollableAreasVisibility(true);
            generationState = GenerationState.Idle;
        }
    }

    public void HandleScrollableAreasVisibility(bool force = false)
    {
        // Without force, the pass is skipped when neither the content's anchored Y nor its height
        // changed since the last snapshot.
        if (!force)
        {
            if (myScrollerContentLayout.anchoredPosition.y == scrollerContentAnchorPosition)
            {
                if (scrollerContentHeight == myScrollerContentLayout.rect.height)
                {
                    return;
                }
            }
        }

        scrollerContentAnchorPosition = myScrollerContentLayout.anchoredPosition.y;
        scrollerContentHeight = myScrollerContentLayout.rect.height;

        // The viewport's top and bottom edges are compared in world space with each area's edges,
        // then widened by 10% of their own world Y. For example, a top edge at 800 becomes 880 and
        // a bottom edge at 100 becomes 90.
        float upperScreenYPosition = myTransform.TransformPoint(myTransform.rect.max).y;
        float margins = upperScreenYPosition * 0.1f; // Don't load elements until they are really close
        upperScreenYPosition += margins;
        
        float lowerScreenYPosition = myTransform.TransformPoint(myTransform.rect.min).y;
        margins = lowerScreenYPosition * 0.1f;
        lowerScreenYPosition -= margins;

        // Calculate total offset
        float totalContentOffset = myScrollerContentLayout.rect.max.y + myScrollerContentLayout.anchoredPosition.y - viewportRectTransform.rect.max.y;

        for (int i=0; i < createdScrollableAreas.Count; ++i)
        {
            RectTransform directCells = createdScrollableAreas[i].createdScrollableArea.transform as RectTransform;
            float directCellUpperPosition = directCells.TransformPoint(directCells.rect.max).y;
            float directCellLowerPosition = directCells.TransformPoint(directCells.rect.min).y;

            // Areas that are visible or still unclassified are checked for leaving the screen.
            // Hidden areas go to the else branch below, which only checks for coming back into
            // view.
            if (createdScrollableAreas[i].position == SARelativePosition.visible || createdScrollableAreas[i].position == SARelativePosition.temp)
            {
                // From visible to HiddenAbove
                if (directCellLowerPosition > upperScreenYPosition)
                {
                    if(handleScrollableAreasDeactivation)
                    {
                        createdScrollableAreas[i].createdScrollableArea.gameObject.SetActive(false);
                        // The deactivated area no longer takes layout space, so its height moves
                        // into the upper placeholder. For example, hiding a 300 high area adds 300
                        // to upperMargin.
                        upperMargin += directCells.rect.height;
                    }

                    // A temp area never received OnShow, so it gets no OnHide either.
                    if (createdScrollableAreas[i].position == SARelativePosition.visible)
                    {
                        createdScrollableAreas[i].isShowing = false;
                        createdScrollableAreas[i].createdScrollableArea.OnHide();
                    }

                    createdScrollableAreas[i].position = SARelativePosition.upperHidden;
                }
                // From visibility to HiddenBelow
                else if (directCellUpperPosition < lowerScreenYPosition)
                {
                    if(handleScrollableAreasDeactivation)
                    {
                        createdScrollableAreas[i].createdScrollableArea.gameObject.SetActive(false);
                        lowerMargin += directCells.rect.height;
                    }

                    if (createdScrollableAreas[i].position == SARelativePosition.visible)
                    {
                        createdScrollableAreas[i].isShowing = false;
                        createdScrollableAreas[i].createdScrollableArea.OnHide();
                    }

                    createdScrollableAreas[i].position = SARelativePosition.lowerHidden;
                }
                // From unknown state to visibility
                else if (createdScrollableAreas[i].position == SARelativePosition.temp)
                {
                    // Runs only the first instantiation phase here. HandleScrollableAreaShowing
                    // catches up the remaining phases before each later OnShow phase.
                    createdScrollableAreas[i].position = SARelativePosition.visible;

                    if (!createdScrollableAreas[i].instantiationDone && createdScrollableAreas[i].instantiationIterationStep == 0)
                    {
                        createdScrollableAreas[i].instantiationDone = createdScrollableAreas[i].createdScrollableArea.OnInstantiate(createdScrollableAreas[i].instantiationIterationStep);
                        ++createdScrollableAreas[i].instantiationIterationStep;
                    }

                    createdScrollableAreas[i].isShowing = !createdScrollableAreas[i].createdScrollableArea.OnShow(0);
                    createdScrollableAreas[i].showingIterationStep = 1;
                }
                // Scrolling visible area
                else if(!createdScrollableAreas[i].isShowing)
                {
                    RectTransform rt            = createdScrollableAreas[i].rectTransform;
                    float         anchor        = rt.anchoredPosition.y + (1 - rt.pivot.y) * rt.rect.height;
                    float         scrollFrom    = Mathf.Max(totalContentOffset + anchor, 0);
                    float         scrollTo      = scrollFrom + viewportRectTransform.rect.height;

                    createdScrollableAreas[i].createdScrollableArea.OnScroll(scrollFrom, scrollTo);
                }
            }      
            // From hidden position to visible
            else if (directCellLowerPosition < upperScreenYPosition
                && directCellUpperPosition > lowerScreenYPosition)
            {
                // Reactivating gives the area its layout space back, so its height is taken out of
                // whichever placeholder had absorbed it when it was hidden.
                if(handleScrollableAreasDeactivation)
                {
                    createdScrollableAreas[i].createdScrollableArea.gameObject.SetActive(true);

                    if (createdScrollableAreas[i].position == SARelativePosition.upperHidden)
                    {
                        upperMargin -= directCells.rect.height;
                    }
                    else // lowerHidden
                    {
                        lowerMargin -= directCells.rect.height;
                    }
                }

                createdScrollableAreas[i].position = SARelativePosition.visible;

                // Same start as the temp case: at most one first OnInstantiate phase, then showing
                // begins at phase 0 and continues in later frames.
                if (!createdScrollableAreas[i].instantiationDone && createdScrollableAreas[i].instantiationIterationStep == 0)
                {
                    createdScrollableAreas[i].instantiationDone = createdScrollableAreas[i].createdScrollableArea.OnInstantiate(createdScrollableAreas[i].instantiationIterationStep);
                    ++createdScrollableAreas[i].instantiationIterationStep;
                }

                createdScrollableAreas[i].isShowing = !createdScrollableAreas[i].createdScrollableArea.OnShow(0);
                createdScrollableAreas[i].showingIterationStep = 1;
            }
        }
    }

    /// <summary>
    /// Does at most one OnShow phase per call, for the first area still showing, and only after
    /// framesToWait has counted down.
    /// </summary>
    private void HandleScrollableAreaShowing()
    {
        --framesToWait;
        if(framesToWait > 0)
        {
            return;
        }

        for (int i = 0; i < createdScrollableAreas.Count; ++i)
        {
            if (createdScrollableAreas[i].isShowing)
            {
                stopwatch.Start();

                // Runs every instantiation phase up to the current showing phase, so OnShow(n)
                // never runs before OnInstantiate(n) unless instantiation is already finished. For
                // example, with showing step 2 and instantiation step 1, phases 1 and 2 run.
                while (!createdScrollableAreas[i].instantiationDone && createdScrollableAreas[i].instantiationIterationStep <= createdScrollableAreas[i].showingIterationStep)
                {
                    createdScrollableAreas[i].instantiationDone = createdScrollableAreas[i].createdScrollableArea.OnInstantiate(createdScrollableAreas[i].instantiationIterationStep++);
                }

                createdScrollableAreas[i].isShowing = !createdScrollableAreas[i].createdScrollableArea.OnShow(createdScrollableAreas[i].showingIterationStep++);

                stopwatch.Stop();

                // Throttles later work by the cost of this step. A 14 ms step gives 14/6+1 = 3, so
                // the next two frames return early and the third one works. Any step under 6 ms
                // allows work on the next frame.
                framesToWait = ((int)stopwatch.Elapsed.TotalMilliseconds / 6) + 1;
                stopwatch.Reset();

                break;
            }
        }
    }

    private bool HandleAnimation(AnimationDef animationDef)
    {
        // Returns true once the duration has elapsed and snaps the content to the exact final
        // position, so the caller can drop the animation. It uses Time.time, not the UI time
        // source used by the slide-in.
        if (Time.time - animationDef.animationStartTime >= animationDef.animationduration)
        { 
            myScrollerContentLayout.anchoredPosition = new Vector2(myScrollerContentLayout.anchoredPosition.x, animationDef.finalPosition);
            return true;
        }

        // Eased as (elapsed time, start, change, duration), so the content slows down as it nears
        // finalPosition.
        float currentPosition = DALTETEC.Math.DALTETECEasing.EaseOutQuad(Time.time - animationDef.animationStartTime, animationDef.initialPosition, animationDef.finalPosition - animationDef.initialPosition, animationDef.animationduration);
        myScrollerContentLayout.anchoredPosition = new Vector2(myScrollerContentLayout.anchoredPosition.x, currentPosition);
        
        return false;
    }

    private void StartCreatingState()
    {
        heightsCounter = 0f;
        upperMargin = 0f;
        lowerMargin = 0f;
        // Starts the slide-in from a full width offset, and upperPlaceholder is cleared at once.
        // Vertical scrolling stays off until StartInitializingState.
        horizontalOffsetPerc = 1f;
        upperPlaceholder.sizeDelta = new Vector2(upperPlaceholder.sizeDelta.x, 0);
        generationState = GenerationState.CreatingStart;
        myScroller.vertical = false;
    }

    private void StartInitializingState()
    {
        generationState = GenerationState.Initializing;
        myScroller.vertical = true;
        // Takes the snapshot right after the content was placed, so the next visibility pass is
        // skipped unless something moves or resizes.
        scrollerContentAnchorPosition = myScrollerContentLayout.anchoredPosition.y;
        scrollerContentHeight = myScrollerContentLayout.rect.height;
        
        // Replays an AnimateTo(string) that was queued during creation. The state is already
        // Initializing, so it now resolves the name.
        if(!string.IsNullOrEmpty(pendingAnimation))
        {
            AnimateTo(pendingAnimation, pendingAnimationTime);
        }
    }

    public void Configure(List<ScrollableAreaConfiguration> scrollableAreaConfigurations, string startAt = null)
    {
        if (!initialized)
        {
            Initialize();
        }

        // Clears earlier areas first. DeleteAll also drops any queued animation, so AnimateTo must
        // be called after Configure for it to take effect.
        DeleteAll();

        myScrollerContentLayout.anchoredPosition = new Vector2(myScrollerContentLayout.anchoredPosition.x, 0);

        // The list is kept by reference and read on the first frame of CreatingStart.
        this.scrollableAreasPrefabs = scrollableAreaConfigurations;
        this.startAt = startAt;
        StartCreatingState();
    }

    /// <summary>
    /// Passes new data to existing areas by name. Names that match no created area are ignored, and
    /// no area is created or removed.
    /// </summary>
    public void RefreshData(List<ScrollableAreaConfiguration> scrollableAreaConfigurations)
    {
        if (!initialized)
        {
            Initialize();
        }

        for (int i = 0; i < scrollableAreaConfigurations.Count; ++i)
        {
            if (nameToScrollableAreas.ContainsKey(scrollableAreaConfigurations[i].name))
            {
                createdScrollableAreas[nameToScrollableAreas[scrollableAreaConfigurations[i].name]].createdScrollableArea.OnRefreshData(scrollableAreaConfigurations[i].data);
            }
        }
    }

    public void DeleteAll()
    {
        if (!initialized)
        {
            Initialize();
        }

        if (myCanvasGroup != null)
        {
            // Hides the whole scroller until the next slide-in starts. Update sets alpha back to 1
            // once horizontalOffsetPerc drops below 0.99.
            myCanvasGroup.alpha = 0;
        }

        for (int i=0; i < createdScrollableAreas.Count; ++i)
        {
            // Only areas classified as visible get OnHide, matching the visibility pass. OnDestroy
            // is then called on every area before its objects are destroyed.
            if (createdScrollableAreas[i].position == SARelativePosition.visible)
            {
                createdScrollableAreas[i].isShowing = false;
                createdScrollableAreas[i].createdScrollableArea.OnHide();
            }

            createdScrollableAreas[i].createdScrollableArea.OnDestroy();

            GameUtils.DestroyChildrenRecursive(createdScrollableAreas[i].createdScrollableArea.transform, true);
            Destroy(createdScrollableAreas[i].createdScrollableArea.gameObject);

            if(createdScrollableAreas[i].spacingTransform != null)
            {
                GameUtils.DestroyChildrenRecursive(createdScrollableAreas[i].spacingTransform, true);
                Destroy(createdScrollableAreas[i].spacingTransform.gameObject);
            }
        }

        createdScrollableAreas.Clear();
        nameToScrollableAreas.Clear();
        currentAnimation = null;
        pendingAnimation = null;

        framesToWait = 0;
        upperMargin = 0f;
        lowerMargin = 0f;
        upperPlaceholder.sizeDelta = new Vector2(upperPlaceholder.sizeDelta.x, upperMargin);
        lowerPlaceholder.sizeDelta = new Vector2(lowerPlaceholder.sizeDelta.x, lowerMargin);

        // Back to None, so Update does no creation, animation or visibility work until Configure
        // runs again.
        generationState = GenerationState.None;
    }

    public void ResetScroll()
    {
        if (!initialized)
        {
            Initialize();
        }

        // Stops inertia and blocks dragging so user movement does not fight the animation. It
        // animates the content back to anchored Y 0 over one second and drops any queued
        // animation.
        myScroller.StopMovement();
        myScroller.canContinueDrag = false;

        AnimationDef adef = new AnimationDef();
        adef.initialPosition = myScrollerContentLayout.anchoredPosition.y;
        adef.finalPosition = 0f;
        adef.animationStartTime = Time.time;
        adef.animationduration = 1.0f;
        currentAnimation = adef;
        pendingAnimation = null;
    }

    public void AnimateTo(int scrollableAreaIdx, float duration = 0.3f)
    {
        if(!initialized)
        {
            Initialize();
        }

        // An index outside the created areas is ignored. Indexes count only the areas that
        // survived ShouldExist.
        if(scrollableAreaIdx < 0 || scrollableAreaIdx >= createdScrollableAreas.Count)
        {
            return;
        }

        myScroller.StopMovement();
        myScroller.canContinueDrag = false;

        // The value is a target anchored Y for the content, computed by GetScrollPositionForArea.
        float scrollPercentage = GetScrollPositionForArea(createdScrollableAreas[scrollableAreaIdx]);
        
        AnimationDef adef       = new AnimationDef();
        adef.initialPosition    = myScrollerContentLayout.anchoredPosition.y;
        adef.finalPosition      = scrollPercentage;
        adef.animationStartTime = Time.time;
        adef.animationduration  = duration;
        currentAnimation        = adef;
        pendingAnimation        = null;
    }

    /// <summary>
    /// Picks the content position that centres the area's scrollAnchor point in the scroller,
    /// clamped to the top or bottom of the content. For example, with a 400 high area, scrollAnchor
    /// 0.58, pivot 0.5 and anchored Y -1000, revLocalPos is 232-200+1000 = 1032. With a 600 high
    /// scroller and 3000 high content, neither clamp applies, so the result is 1032-300 = 732.
    /// </summary>
    private float GetScrollPositionForArea(ScrollableAreaState sas)
    {
        float destinateAnimationPosition    = 0f;
        float revLocalPos                   = sas.rectTransform.rect.height * sas.createdScrollableArea.scrollAnchor 
                                              - sas.rectTransform.rect.height * sas.rectTransform.pivot.y
                                              - sas.rectTransform.anchoredPosition.y;

        // between the anchor point and the top
        if (revLocalPos < myTransform.rect.height / 2)
        {
            destinateAnimationPosition = 0;
        }
        // between the anchor point and the bottom
        else if (myScrollerContentLayout.rect.height - revLocalPos < myTransform.rect.height / 2)
        {
            // The largest scroll, which puts the bottom of the content at the bottom of the
            // scroller.
            destinateAnimationPosition = myScrollerContentLayout.rect.height - myTransform.rect.height;
        }
        // in the middle
        else
        {
            destinateAnimationPosition = revLocalPos - myTransform.rect.height / 2;
        }

        return destinateAnimationPosition;
    }

    public void AnimateTo(string scrollableAreaName, float duration = 0.3f)
    {
        // Before the areas exist, the request is stored and replayed by StartInitializingState. A
        // later queued request replaces an earlier one.
        if(generationState == GenerationState.None
           || generationState == GenerationState.CreatingStart
           || generationState == GenerationState.Creating)
        {
            pendingAnimation = scrollableAreaName;
            pendingAnimationTime = duration;
            return;
        }

        // Names that match no created area are ignored, including areas removed by ShouldExist.
        if (nameToScrollableAreas.ContainsKey(scrollableAreaName))
        {
            AnimateTo(nameToScrollableAreas[scrollableAreaName], duration);
        }
    }

    public void SetCanScroll(bool canScroll)
    {
        scrollEnabled = canScroll;

        // Disabling stops movement and drag at once. Re-enabling only lets the next user drag
        // restore drag continuation.
        if(!scrollEnabled)
        {
            myScroller.StopMovement();
            myScroller.canContinueDrag = false;
        }
    }

    public List<UIScrollableArea> GetScrollableAreas()
    {
        // Returns a new list each call, in layout order, holding only the areas that were actually
        // created.
        List<UIScrollableArea> areas = new List<UIScrollableArea>();

        foreach(ScrollableAreaState state in createdScrollableAreas)
        {
            areas.Add(state.createdScrollableArea);
        }

        return areas;
    }
}
