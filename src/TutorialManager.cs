using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs the tutorial as child TutorialState objects keyed by id, with at most one active at a time.
/// Subscribed items are told which groups the active state lists.
/// </summary>
public class TutorialManager : Manager<TutorialManager>, IConnectionStateListener
{
     /// <summary>
     /// When false, every query returns its no-tutorial value, and GetStateDone returns true.
     /// </summary>
     public static readonly bool TUTORIAL = true;

    public List<int> hardTutorialsIds;
    public GameObject tutorialUIItems;
    public Animator tutorialUIAnimations;
    public TutorialUITexts uiTexts;

    private bool tutorialStarted;
    private Dictionary<int, TutorialState> allTutorials;    // this dictionary is created when the manager is initialized.
    private TutorialState tutorialState;
    private int tutorialStep;
    private bool exitedGracefully;  // indicates if the tutorial ended normally or was interrupted

    private List<ITutorialAffectedItem> allAffectedItems;

    private float uiAlphaChangeSpeed = 4f;
    private CanvasGroup uiCanvasGroup;
    private float desiredUiAlpha;
    private string pendingUIAnimation;

    private bool animateItems = true;     //Used for animating text in UI

    private void Awake()
    {
        base.Awake();
        animateItems = true;
        if (!TUTORIAL)
        {
            GameUtils.DestroyChildrenRecursive(this.transform, true);
        }
        else
        {
            // Subscribe, SessionStart and others initialize lazily, so Awake may find the
            // dictionary already built.
            if (allTutorials == null)
                Initialize();
        }
    }

    private void Initialize()
    {
        ServerConnection.Instance.Subscribe(this);

        this.tutorialStarted = false;
        this.allTutorials = new Dictionary<int, TutorialState>();
        this.allAffectedItems = new List<ITutorialAffectedItem>();

        // Starting desiredUiAlpha at the current alpha keeps Update from fading on the first
        // frames.
        this.uiCanvasGroup = this.tutorialUIItems.GetComponent<CanvasGroup>();
        if (this.uiCanvasGroup != null)
        {
            this.desiredUiAlpha = this.uiCanvasGroup.alpha;
        }

        // Inactive children are included. A duplicate id replaces the earlier state in the
        // dictionary. Every state stays inactive until it is entered.
        TutorialState[] states = GetComponentsInChildren<TutorialState>(true);
        for (int i = 0; i < states.Length; ++i)
        {
            this.allTutorials[states[i].id] = states[i];
            states[i].gameObject.SetActive(false);
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (this.uiCanvasGroup != null)
        {
            // Alpha moves toward desiredUiAlpha at 4 per second, so a full fade from 0 to 1 takes
            // 0.25 seconds.
            if (this.uiCanvasGroup.alpha < this.desiredUiAlpha)
            {
                this.uiCanvasGroup.alpha += this.uiAlphaChangeSpeed * TimeManager.deltaTime;
                if (this.uiCanvasGroup.alpha >= this.desiredUiAlpha)
                {
                    this.uiCanvasGroup.alpha = this.desiredUiAlpha;
                }
            }
            else if (this.uiCanvasGroup.alpha > this.desiredUiAlpha)
            {
                this.uiCanvasGroup.alpha -= this.uiAlphaChangeSpeed * TimeManager.deltaTime;
                if (this.uiCanvasGroup.alpha <= this.desiredUiAlpha)
                {
                    this.uiCanvasGroup.alpha = this.desiredUiAlpha;
                    // A pending animation starts only once the fade-out has reached zero, and then
                    // it fades back in.
                    if (!string.IsNullOrEmpty(this.pendingUIAnimation) && this.uiCanvasGroup.alpha <= float.Epsilon)
                    {
                        StartUIAnimation(this.pendingUIAnimation, 0f, 0f);
                        this.desiredUiAlpha = 1f;
                    }
                }
            }
        }
    }

    /*********************************************************************
     * Private methods.
     *********************************************************************/

    private void StateEnter(int stateId)
    {
        // stateId must be a key of allTutorials, or the lookup below throws. A state that ended
        // through StateExit has already run OnExit and been deactivated, so only a state left
        // without exiting is interrupted.
        if (this.tutorialState != null)
        {
            // If we come from another state, interrupt it.
            if (!this.exitedGracefully)
            {
                this.tutorialState.OnInterrupt();
                this.tutorialState.gameObject.SetActive(false);
            }
        }

        // Enter the new state.
        this.tutorialState = this.allTutorials[stateId];
        this.tutorialState.gameObject.SetActive(true);
        // -1 makes the first StateStep enter step 0.
        this.tutorialStep = -1;
        this.exitedGracefully = false;
        // The sync runs before OnEnter and before this state is marked done. It therefore reports
        // the entered id plus the states already completed.
        if (this.tutorialState.saveStateOnServer)
            SynchServer(this.tutorialState.id);
        // OnEnter can call public methods such as EndTutorials that clear tutorialState, which is
        // why it is checked again below.
        this.tutorialState.OnEnter();

        // Check if the state will enter the first step automatically.
        if (this.tutorialState != null && this.tutorialState.autoStepWhenEntered)
        {
            this.animateItems = true;
            this.StateStep();
        }
        else if(this.tutorialState != null)
        {
            this.UpdateAffectedItems();
            this.animateItems = true;
        }
    }

    private void StateStep()
    {
        if (this.tutorialState == null)
            return;

        // With steps = 3, successive calls enter steps 0, 1 and 2, and the fourth call exits. With
        // steps = 0, the first call exits.
        if (this.tutorialState.steps > this.tutorialStep + 1)
        {
            // Enter the new step.
            this.tutorialState.OnStep(++this.tutorialStep);
            this.UpdateAffectedItems();
        }
        else
        {
            // Exit the actual state.
            this.StateExit();
        }
    }

    private void StateExit()
    {
        if(this.tutorialState == null)
            return;

        // This flag stops the next StateEnter from interrupting a state that has already exited.
        // tutorialState keeps pointing at that state, so IsInState still matches it until another
        // state is entered or the tutorials end.
        this.exitedGracefully = true;

        TutorialState actualState = this.tutorialState;

        // done is set before OnExit, so OnExit already sees the state as completed.
        actualState.done = true;
        actualState.OnExit();
        actualState.gameObject.SetActive(false);

        if (actualState.autoNextStateWhenExited)
        {
            // Automatically go to the next state.
            this.GoToNextState();
        }
    }

    private void UpdateAffectedItems()
    {
        string debug = string.Empty;

        if(this.tutorialState != null)
        {
            // Iterating in reverse keeps RemoveAt from skipping the next item.
            for(int itemIndex = this.allAffectedItems.Count - 1; itemIndex >= 0; --itemIndex)
            {
                // Check first if the object has been destroyed or not.
                if(!this.allAffectedItems[itemIndex].IsAlive())
                {
                    this.allAffectedItems.RemoveAt(itemIndex);
                    continue;
                }

                // First check if the item is locked or not.
                int groupId = this.allAffectedItems[itemIndex].GetGroupId();
                // The second argument is false for an item whose group is listed in
                // lockedAffectedItemsGroups and true otherwise. The first is true only for a
                // listed group without dontShowLockedGfx.
                bool locked = true;
                bool lockVisible = false;
                for(int lockedItemGroup = 0; lockedItemGroup < this.tutorialState.lockedAffectedItemsGroups.Count; ++lockedItemGroup)
                {
                    if(this.tutorialState.lockedAffectedItemsGroups[lockedItemGroup].itemId == groupId)
                    {
                        locked = false;
                        lockVisible = !this.tutorialState.lockedAffectedItemsGroups[lockedItemGroup].dontShowLockedGfx;
                        break;
                    }
                }

                debug += itemIndex + "(" + groupId + ")[" + lockVisible + " " + locked + "]; ";

                // Change the state of the item.
                this.allAffectedItems[itemIndex].OnTutorialStateChanged(lockVisible, locked, this.tutorialState.id, this.tutorialStep);
            }
        }
        else
        {
            // Unlock all the items and remove the tutorial mask.
            for(int itemIndex = this.allAffectedItems.Count - 1; itemIndex >= 0; --itemIndex)
            {
                // Check first if the object has been destroyed or not.
                if (!this.allAffectedItems[itemIndex].IsAlive())
                {
                    this.allAffectedItems.RemoveAt(itemIndex);
                    continue;
                }
                // With no active state, every live item receives (false, true, -1, -1).
                int groupId = this.allAffectedItems[itemIndex].GetGroupId();

                debug += itemIndex + "(" + groupId + ")[" + false + " " + true + "]; ";

                // Change the state of the item.
                this.allAffectedItems[itemIndex].OnTutorialStateChanged(false, true, -1, -1);
            }
        }
    }

    private void SynchServer(int actualStateId)
    {
        List<int> completedStates = new List<int>();
        // Every done state id is reported, in dictionary enumeration order, alongside the given
        // id.
        foreach(KeyValuePair<int, TutorialState> it in this.allTutorials)
        {
            if(it.Value.done)
            {
                completedStates.Add(it.Key);
            }
        }
        string debug = string.Empty;
        for(int i = 0; i < completedStates.Count; ++i)
        {
            if(i > 0)
                debug += ", ";
            debug += completedStates[i];
        }

        ServerConnection.Instance.SendTutorialShown(actualStateId, completedStates);
    }

    /*********************************************************************
     * Public methods.
     *********************************************************************/

    public void ResetTutorialOnServer()
    {
        // Sends state 0 with no completed states.
        ServerConnection.Instance.SendTutorialShown(0, new List<int>());
    }

    /// <summary>
    /// Starts the tutorials.
    /// </summary>
    /// <param name="tutorialStateId">Tutorial state identifier.</param>
    /// <param name="completedStates">Completed performance state array.</param>
    public void SessionStart(int tutorialStateId, List<int> completedStates)
    {
        if(!TUTORIAL)
            return;
        if (allTutorials == null)
            Initialize();
        // If there is a tutorial active, gracefully close it.
        if(this.tutorialState != null)
        {
            // This interrupts the current state even when it has already exited through StateExit.
            this.tutorialState.OnInterrupt();
            this.tutorialState.gameObject.SetActive(false);
            this.tutorialState = null;
            this.tutorialStep = 0;
            this.exitedGracefully = false;
            EndAllUIAnimations();
        }

        // Initialize the tutorial states.
        foreach(KeyValuePair<int, TutorialState> it in this.allTutorials)
        {
            // Done flags come only from completedStates. Ids without a matching state are ignored.
            it.Value.done = false;
        }
        this.tutorialStarted = true;

        // Activate the done tutorial states.
        if(completedStates != null)
        {
            for(int id = 0; id < completedStates.Count; ++id)
            {
                if(this.allTutorials.ContainsKey(completedStates[id]))
                    this.allTutorials[completedStates[id]].done = true;
            }
        }
        // Items are not animated while saved progress is restored. StateEnter turns animation back
        // on.
        animateItems = false;

        // Enter current tutorial state.
        if (!IsInTutorial() || !this.allTutorials.ContainsKey(tutorialStateId))
        {
            // When every state is done or the id is unknown, no state is entered and the session
            // counts as not started.
            this.tutorialStarted = false;
            return;
        }

        // Update the affected items.
        for(int itemIndex = this.allAffectedItems.Count - 1; itemIndex >= 0; --itemIndex)
        {
            // Check first if the object has been destroyed or not.
            if (!this.allAffectedItems[itemIndex].IsAlive())
            {
                this.allAffectedItems.RemoveAt(itemIndex);
                continue;
            }
            // Items receive OnTutorialSessionStart before the first state is entered.
            this.allAffectedItems[itemIndex].OnTutorialSessionStart();
        }

        // Enter the actual state.
        this.StateEnter(tutorialStateId);
    }

    /// <summary>
    /// Animate items with a tutorial state from the previous state
    /// </summary>
    /// <param name="animate">If set to <c>true</c> animate.</param>
    public void AnimateItems(bool animate)
    {
        animateItems = animate;
    }

    /// <summary>
    /// Determines whether this instance is in a hard tutorial.
    /// </summary>
    /// <returns><c>true</c> if this instance is in a hard tutorial; otherwise, <c>false</c>.</returns>
    public bool IsInHardTutorial()
    {
        if (!TUTORIAL)
            return false;
        if (!this.tutorialStarted)
            return false;
        // hardTutorialsIds must be assigned whenever a state is active.
        return this.tutorialState != null && this.hardTutorialsIds.Contains(this.tutorialState.id);
    }

    /// <summary>
    /// Determines whether this instance is in tutorial.
    /// </summary>
    /// <returns><c>true</c> if this instance is in tutorial; otherwise, <c>false</c>.</returns>
    public bool IsInTutorial()
    {
        if (!TUTORIAL)
            return false;
        if (!this.tutorialStarted)
            return false;
        // Returns true while any state is not done, even when no state is active.
        foreach (KeyValuePair<int, TutorialState> it in this.allTutorials)
        {
            if (!it.Value.done)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Determines if the state indicated by the id has been completed.
    /// </summary>
    /// <returns><c>true</c> if this instance if the state is completed; otherwise, <c>false</c>.</returns>
    /// <param name="stateId">State identifier.</param>
    public bool GetStateDone(int stateId)
    {
        if (!TUTORIAL)
            return true;
        return this.allTutorials.ContainsKey(stateId) && this.allTutorials[stateId].done;
    }

    /// <summary>
    /// Determines if the state indicated by the type has been completed.
    /// </summary>
    /// <returns><c>true</c> if that state is completed; otherwise, <c>false</c>.</returns>
    /// <param name="stateType">State type.</param>
    public bool GetStateDone(Type stateType)
    {
        if (!TUTORIAL)
            return true;
        foreach(KeyValuePair<int, TutorialState> it in this.allTutorials)
        {
            // Only the exact runtime type matches; subclasses of stateType don't. An unknown type
            // returns false, not true.
            if(it.Value.GetType().Equals(stateType))
            {
                return it.Value.done;
            }
        }
        return false;
    }

    /// <summary>
    /// Gets the tutorial state identifier.
    /// </summary>
    /// <returns>The tutorial state identifier. -1 if not in Tutorial</returns>
    public int GetTutorialStateId()
    {
        if(!TUTORIAL)
            return -1;
        if (this.tutorialState == null)
            return -1;
        return this.tutorialState.id;
    }

    /// <summary>
    /// Gets the tutorial state type.
    /// </summary>
    /// <returns>The tutorial state type. null if not in Tutorial</returns>
    public Type GetTutorialStateType()
    {
        if(!TUTORIAL)
            return null;
        if (this.tutorialState == null)
            return null;
        return this.tutorialState.GetType();
    }

    /// <summary>
    /// Determines if the current tutorial state has the indicated state id.
    /// </summary>
    /// <returns><c>true</c> if it's in the state, otherwise <c>false</c>.</returns>
    /// <param name="stateId">State identifier.</param>
    public bool IsInState(int stateId)
    {
        if(!TUTORIAL)
            return false;
        if (this.tutorialState == null)
            return false;
        return this.tutorialState.id == stateId;
    }

    /// <summary>
    /// Determines if the current tutorial state has the indicated state type.
    /// </summary>
    /// <returns><c>true</c> if it's in the state, otherwise <c>false</c>.</returns>
    /// <param name="stateType">State type.</param>
    public bool IsInState(Type stateType)
    {
        if(!TUTORIAL)
            return false;
        if (this.tutorialState == null)
            return false;
        return this.tutorialState.GetType().Equals(stateType);
    }

    /// <summary>
    /// Gets the id of the current tutorial step.
    /// </summary>
    /// <returns>The tutorial step.</returns>
    public int GetTutorialStep()
    {
        if(!TUTORIAL)
            return -1;
        if (this.tutorialState == null)
            return -1;
        return this.tutorialStep;
    }

    /// <summary>
    /// Determines if the current tutorial state step has the indicated step.
    /// </summary>
    /// <returns><c>true</c> if it's in the step, otherwise <c>false</c>.</returns>
    /// <param name="step">Step.</param>
    public bool IsInStep(int step)
    {
        if(!TUTORIAL)
            return false;
        if (this.tutorialState == null)
            return false;
        return this.tutorialStep == step;
    }

    /// <summary>
    /// Subscribe the specified item to the current tutoral state change.
    /// </summary>
    /// <param name="item">Item.</param>
    public void Subscribe(ITutorialAffectedItem item)
    {
        if(!TUTORIAL)
            return;

        if (this.allTutorials == null)
            Initialize();

        if(!this.allAffectedItems.Contains(item))
        {
            this.allAffectedItems.Add(item);
        }
    }

    /// <summary>
    /// Determines whether the specified item is usable in the current tutorial state.
    /// </summary>
    /// <returns><c>true</c> if the specified item is unlocked; otherwise, <c>false</c>.</returns>
    /// <param name="item">Item.</param>
    public bool IsUsable(ITutorialAffectedItem item)
    {
        if (!TUTORIAL)
            return true;
        if (this.tutorialState == null)
            return true;
        if (this.allTutorials == null)
            Initialize();

        // Items whose group is listed in the active state are unusable. With no active state,
        // every item is usable.
        for (int lockedItemGroup = 0; lockedItemGroup < this.tutorialState.lockedAffectedItemsGroups.Count; ++lockedItemGroup)
        {
            if (this.tutorialState.lockedAffectedItemsGroups[lockedItemGroup].itemId == item.GetGroupId())
                return false;
        }
        return true;
    }

    /// <summary>
    /// Determines whether the specified item is usable but should be shown as locked in the current tutorial state.
    /// </summary>
    /// <returns><c>true</c> if the specified item should be locked; otherwise, <c>false</c>.</returns>
    /// <param name="item">Item.</param>
    public bool IsLockedVisible(ITutorialAffectedItem item)
    {
        if (!TUTORIAL)
            return false;
        if (this.tutorialState == null)
            return false;
        if (this.allTutorials == null)
            Initialize();

        for (int lockedItemGroup = 0; lockedItemGroup < this.tutorialState.lockedAffectedItemsGroups.Count; ++lockedItemGroup)
        {
            if (this.tutorialState.lockedAffectedItemsGroups[lockedItemGroup].itemId == item.GetGroupId())
                return !this.tutorialState.lockedAffectedItemsGroups[lockedItemGroup].dontShowLockedGfx;
        }
        return false;
    }

    /// <summary>
    /// Unsubscribe the specified item from the current tutoral state change.
    /// </summary>
    /// <param name="item">Item.</param>
    public void Unsubscribe(ITutorialAffectedItem item)
    {
        if(!TUTORIAL)
            return;

        if (this.allTutorials == null)
            Initialize();

        if (this.allAffectedItems.Contains(item))
        {
            this.allAffectedItems.Remove(item);
        }
    }

    /// <summary>
    /// Enters the tutorial state with the indicated id and leaves the current one.
    /// </summary>
    public bool GoToState(int stateId)
    {
        if (!TUTORIAL)
            return false;

        if (!this.allTutorials.ContainsKey(stateId))
            return false;

        StateEnter(stateId);
        return true;
    }

    /// <summary>
    /// Enters the tutorial state of the indicated type and leaves the current one.
    /// </summary>
    public bool GoToState(Type stateType)
    {
        if (!TUTORIAL)
            return false;

        foreach (KeyValuePair<int, TutorialState> it in this.allTutorials)
        {
            // The first exact type match in dictionary enumeration order is entered.
            if (it.Value.GetType().Equals(stateType))
            {
                StateEnter(it.Key);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Enters the next tutorial state and leaves the current one. If no more states are available, disable the tutorials.
    /// </summary>
    public bool GoToNextState()
    {
        if (!TUTORIAL)
            return false;

        // The next state is id + 1, so a gap in the ids ends the tutorials.
        if (this.tutorialState != null && this.allTutorials.ContainsKey(this.tutorialState.id + 1))
        {
            StateEnter(this.tutorialState.id + 1);
            return true;
        }
        else
        {
            this.EndTutorials();
            return false;
        }
    }

    /// <summary>
    /// Enters the next step in the tutorial state.
    /// </summary>
    public void Step()
    {
        if (!TUTORIAL)
            return;
        if (this.tutorialState == null)
            return;

        this.StateStep();
    }

    /// <summary>
    /// Finish the execution of tutorial states and closes the tutorial.
    /// </summary>
    public void EndTutorials()
    {
        if (!TUTORIAL)
            return;

        this.tutorialState = null;
        for(int itemIndex = this.allAffectedItems.Count - 1; itemIndex >= 0; --itemIndex)
        {
            // Check first if the object has been destroyed or not.
            if (!this.allAffectedItems[itemIndex].IsAlive())
            {
                this.allAffectedItems.RemoveAt(itemIndex);
                continue;
            }
            this.allAffectedItems[itemIndex].OnTutorialsEnded();
        }
        // Sends one past the largest id, with every state marked done. With ids 0 to 12, that
        // sends 13. maxId starts at 0, so all-negative ids send 1. Items are notified before the
        // done flags are set.
        int maxId = 0;
        foreach (KeyValuePair<int, TutorialState> it in this.allTutorials)
        {
            if (it.Key > maxId)
                maxId = it.Key;
            it.Value.done = true;
        }
        this.tutorialStarted = false;
        SynchServer(maxId + 1);

        EndAllUIAnimations();
        animateItems = true;

        if (SoccerAdjust.Instance != null)
        {
            SoccerAdjust.Instance.OnTutorialCompleted();
        }
    }

    public void ShowTutorialText(string text)
    {
        this.uiTexts.ShowText(text);
    }

    public void HideTutorialText()
    {
        this.uiTexts.HideText();
    }

    public void StartUIAnimation(string name, float alpha = 1f, float normalizedTime = 0f)
    {
        // Shows the animation at the given alpha at once, without fading, and drops any animation
        // waiting on a fade-out.
        this.pendingUIAnimation = null;
        this.desiredUiAlpha = alpha;
        if(this.tutorialUIItems != null && this.tutorialUIAnimations != null)
        {
            this.tutorialUIItems.SetActive(true);
            if(this.uiCanvasGroup != null)
            {
                this.uiCanvasGroup.alpha = alpha;
            }
            this.tutorialUIAnimations.Play(name, 0, normalizedTime);
        }
    }

    public void FadeIntoUIAnimation(string name)
    {
        // If the UI is already invisible, the animation starts at alpha 0 and fades in. Otherwise
        // the UI fades out first, and Update starts the animation once alpha reaches zero.
        if (this.uiCanvasGroup != null && this.uiCanvasGroup.alpha <= float.Epsilon)
        {
            StartUIAnimation(name, 0f);
            this.desiredUiAlpha = 1f;
        }
        else
        {
            this.desiredUiAlpha = 0f;
            this.pendingUIAnimation = name;
        }
    }

    /// <summary>
    /// Hides the UI immediately. FadeOutAllUIAnimations fades instead.
    /// </summary>
    public void EndAllUIAnimations()
    {
        this.desiredUiAlpha = 0f;
        this.pendingUIAnimation = null;
        if (uiCanvasGroup != null)
        {
            this.uiCanvasGroup.alpha = 0f;
        }
        if (tutorialUIItems != null)
        {
            tutorialUIItems.SetActive(false);
        }
        if(tutorialUIAnimations != null)
        {
            tutorialUIAnimations.StopPlayback();
        }
    }

    public void FadeOutAllUIAnimations()
    {
        // A fade-out that isn't already at zero leaves tutorialUIItems active. Only the
        // already-invisible case deactivates it.
        if (this.uiCanvasGroup != null && this.uiCanvasGroup.alpha <= float.Epsilon)
        {
            EndAllUIAnimations();
        }
        else
        {
            this.desiredUiAlpha = 0f;
            this.pendingUIAnimation = null;
        }
    }

    /// <summary>
    /// Returns true if items should animate
    /// </summary>
    /// <returns><c>true</c>, if items should animate on events, <c>false</c> otherwise.</returns>
    public bool CanAnimateItems()
    {
        return animateItems;
    }

    public void OnConnectionAcquired() { }

    public void OnConnectionLost(bool requested)
    {
        // Only the active state is dropped. Done flags and tutorialStarted stay as they are, so
        // IsInTutorial can still return true.
        if (this.tutorialState != null)
        {
            // If there is a tutorial active, gracefully close it.
            this.tutorialState.OnInterrupt();
            this.tutorialState.gameObject.SetActive(false);
            this.tutorialState = null;
            this.tutorialStep = 0;
            this.exitedGracefully = false;
            this.EndAllUIAnimations();
        }
    }

    public enum FreeKicksState { FreeKicksMain = 8 } // the state the timed bags tutorials go back to before the free kicks match (GoToState(8))

    // The ids of named tutorial states: Camp is the first of the hard tutorial's states.
    public static TutorialStateIds TutorialState { get { return new TutorialStateIds(); } }
    public struct TutorialStateIds
    {
        /// <summary>
        /// Returns the first hard tutorial id, or -1 when the list is null or empty. Each access
        /// goes through Manager&lt;TutorialManager&gt;.Get().
        /// </summary>
        public int Camp { get { List<int> ids = Manager<TutorialManager>.Get().hardTutorialsIds; return ids != null && ids.Count > 0 ? ids[0] : -1; } }
    }
}
