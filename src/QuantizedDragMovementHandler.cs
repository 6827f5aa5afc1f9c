using DALTETEC.Core;
using DALTETEC.Math;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuantizedDragMovementHandler : MonoBehaviour
{
    /// <summary>
    /// Centering covers both the snap after a release and scripted animations; isAnimating tells
    /// them apart.
    /// </summary>
    public enum State
    {
        Still = 0,
        Dragging,
        Centering
    }

    public enum KeyPositionType
    {
        Primary = 0,
        Secondary,
        Animation
    }

    /// <summary>
    /// Manual uses the given vector, AutoFromNearest a unit direction toward the neighbouring key
    /// position, and None a zero handle.
    /// </summary>
    public enum HandleComputeType
    {
        Manual = 0,
        AutoFromNearest,
        None
    }

    public class OnPositionChangedEventArgs : System.EventArgs {
        public Vector3 position;

        public OnPositionChangedEventArgs(Vector3 position) {
            this.position = position;
        }
    }

    public class OnKeyPositionChangedEventArgs : System.EventArgs {
        public int keyPositionId;
        public int keyPositionGroupId;
        public KeyPositionType keyPositionType;

        public OnKeyPositionChangedEventArgs(int keyPositionId, int keyPositionGroupId, KeyPositionType keyPositionType) {
            this.keyPositionId = keyPositionId;
            this.keyPositionGroupId = keyPositionGroupId;
            this.keyPositionType = keyPositionType;
        }
    }

    public class OnActiveKeyPositionChangedEventArgs : System.EventArgs {
        public int activeKeyPositionId;
        public int activeKeyPositionGroupId;
        public KeyPositionType keyPositionType;

        public OnActiveKeyPositionChangedEventArgs(int activeKeyPositionId, int activeKeyPositionGroupId, KeyPositionType keyPositionType) {
            this.activeKeyPositionId = activeKeyPositionId;
            this.activeKeyPositionGroupId = activeKeyPositionGroupId;
            this.keyPositionType = keyPositionType;
        }
    }

    public class OnAnimationEndedEventArgs : System.EventArgs {
        public int animationId;
        public bool hasFinished;

        public OnAnimationEndedEventArgs(int animationId, bool hasFinished) {
            this.animationId = animationId;
            this.hasFinished = hasFinished;
        }
    }

    public enum Ease
    {
        Linear,
        OutSin,
        InSin,
        InOutSin,
        Bounce
    }

    [System.Serializable]
    public class HandleDefinition
    {
        public HandleComputeType type;
        public Vector3 manualHandle;
    }

    [System.Serializable]
    public class KeyPositionDefinition
    {
        public int id;
        public int groupId = 0;
        public bool enabled;
        public float dragPosition;
        public KeyPositionType type = KeyPositionType.Primary;
        public bool countsForAbsolute = false;

        public Vector3 worldPosition;
        public HandleDefinition previousHandle;
        public HandleDefinition nextHandle;
    }

    public class KeyPosition
    {
        public int id;
        public int groupId;
        public bool enabled;
        public float dragPosition;
        public KeyPositionType type;
        public bool countsForAbsolute;

        public Vector3 previousHandle;
        public Vector3 worldPosition;
        public Vector3 nextHandle;

        public KeyPosition next;
        public KeyPosition prev;

        public KeyPosition nextAtLeatSecondary;
        public KeyPosition prevAtLeatSecondary;
        public KeyPosition nextPrimary;
        public KeyPosition prevPrimary;

        /// <summary>
        /// Types rank Primary over Secondary over Animation. The result is true when this key
        /// position ranks at least as high as worstType, so Animation accepts every type and
        /// Primary accepts only Primary.
        /// </summary>
        public bool HasWorstType(KeyPositionType worstType)
        {
            if (worstType == KeyPositionType.Animation) return true;
            else if (worstType == KeyPositionType.Secondary) return (type == KeyPositionType.Secondary || type == KeyPositionType.Primary);
            else return (type == KeyPositionType.Primary);
        }
    }

    public List<KeyPositionDefinition> PositionDefinitions;

    public UnityEngine.UI.Image imageDragTarget;

    private float oodpi;

    private bool userInteraction = false;
    private bool tempBypassUserInteraction = false;

    private System.Func<bool> interactionEnabledEvaluation = null;

    private KeyPosition[] allKeyPositions;

    //key position single id index
    private Dictionary<int, KeyPosition> keyPositionIds;

    private float absoluteMinDrag, minDrag, minExpDrag, absoluteMaxDrag, maxDrag, maxExpDrag,
        currentDragPosition, oldDragPosition;
    private int currentKeyPositionIdx, oldKeyPositionIdx,
        currentActiveKeyPositionIdx, oldActiveKeyPositionIdx; //index

    private Vector3 currentPosition;

    private State currentState;

    public event System.EventHandler<OnPositionChangedEventArgs> OnPositionChanged;
    public event System.EventHandler<OnKeyPositionChangedEventArgs> OnKeyPositionChanged;
    public event System.EventHandler<OnKeyPositionChangedEventArgs> OnKeyPositionChangedType;
    public event System.EventHandler<OnActiveKeyPositionChangedEventArgs> OnActiveKeyPositionChanged;
    public event System.EventHandler<OnActiveKeyPositionChangedEventArgs> OnActiveKeyPositionChangedType;
    public event System.EventHandler OnMovementBegin;
    public event System.EventHandler OnDragBegin;
    public event System.EventHandler OnDragEnded;
    public event System.EventHandler OnMovementEnded;
    public event System.EventHandler<OnAnimationEndedEventArgs> OnAnimationEnded;

    private float beginDragPosition;

    private float centeringTargetDrag;
    private float centeringStartTime;
    private float centeringStartDragPosition;
    private float centeringChange;
    private float centeringTime;
    private Ease centeringEase;

    private bool isAnimating;
    private int animationId;

    private PointerEventData data;
    private Queue<Tuple<float, float>> deltaInputQueue;
    private float lastDragUpdateTime;
    private Dictionary<int, float> normalizedInputData;
    private int draggingFinger;

    private List<Tuple<Vector3, float>> inputPositionQueue;
    private Bezier bezier;
    private float speed;
    private bool wasFlingingBefore;
    private float lastFlingEndTime;
    private float lastFlingDirection;
    private int lastFlingKeyPositionTarget;
    private List<int> keyPositionThatChangedType;

    /// <summary>
    /// Static, so it is shared by every instance.
    /// </summary>
    private static float doubleFlingMaxInterval = 0.3f;


    public void Awake()
    {
        // Touch y is divided by screen height, so thresholds and speeds are measured in screen
        // heights and do not depend on resolution. The height is read only once, here.
        this.oodpi = 1.0f / Screen.height;
        deltaInputQueue = new Queue<Tuple<float, float>>();
        normalizedInputData = new Dictionary<int, float>();

        inputPositionQueue = new List<Tuple<Vector3, float>>();
        bezier = new Bezier();

        keyPositionThatChangedType = new List<int>();
        // -1 means no finger owns the drag.
        draggingFinger = -1;
    }


    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public float startDragNormalizedOffset = 0.03f;
    public float friction = 0.12f;
    public float scrollSpeed = 175f;
    public int samplings = 4;
    public float centeringBaseDuration = 1f;
    public float flingSpeed = 4.5f;

    /// <summary>
    /// Builds the sorted key position array, the id index, the handles, the neighbour links and the
    /// drag limits, replacing any previous configuration. The current drag position and state are
    /// left unchanged.
    /// </summary>
    public void ConfigureViaPositionDefinitions(List<KeyPositionDefinition> positionDefinitions)
    {
        List<float> allPositions = new List<float>();

        // OrderBy builds a sorted copy, so the caller's list keeps its order, and ties keep their
        // definition order. Everything below relies on allKeyPositions being sorted by
        // dragPosition, including the lookups that scan from either end.
        positionDefinitions = positionDefinitions.OrderBy(pd => pd.dragPosition).ToList();

        allKeyPositions = new KeyPosition[positionDefinitions.Count];
        keyPositionIds = new Dictionary<int, KeyPosition>();

        KeyPosition kp = null, prev = null;
        for (int i = 0; i < positionDefinitions.Count; i++)
        {
            kp = new KeyPosition() {
                id = positionDefinitions[i].id,
                groupId = positionDefinitions[i].groupId,
                enabled = positionDefinitions[i].enabled,
                dragPosition = positionDefinitions[i].dragPosition,
                type = positionDefinitions[i].type,
                countsForAbsolute = positionDefinitions[i].countsForAbsolute,
                worldPosition = positionDefinitions[i].worldPosition
            };

            allPositions.Add(kp.dragPosition);

            // previousHandle and nextHandle are read without a null check, so every definition
            // needs both.
            if (positionDefinitions[i].nextHandle.type == HandleComputeType.None || positionDefinitions[i].nextHandle.type == HandleComputeType.AutoFromNearest)
                kp.nextHandle = Vector3.zero;
            else if (positionDefinitions[i].nextHandle.type == HandleComputeType.Manual)
                kp.nextHandle = positionDefinitions[i].nextHandle.manualHandle;

            if (positionDefinitions[i].previousHandle.type == HandleComputeType.None || prev == null)
                kp.previousHandle = Vector3.zero;
            else if (positionDefinitions[i].previousHandle.type == HandleComputeType.Manual)
                kp.previousHandle = positionDefinitions[i].previousHandle.manualHandle;
            else if (positionDefinitions[i].previousHandle.type == HandleComputeType.AutoFromNearest)
                kp.previousHandle = (prev.worldPosition - kp.worldPosition).normalized;

            if(prev != null)
            {
                kp.prev = prev;
                prev.next = kp;

                //let's do the linked lists structures
                if (positionDefinitions[i].nextHandle.type == HandleComputeType.AutoFromNearest)
                    prev.nextHandle = (kp.worldPosition - prev.worldPosition).normalized;

                // prevAtLeatSecondary and prevPrimary are the nearest earlier entries of that
                // rank, or null if there is none. The walks start at prev.prev because prev itself
                // was checked just before.
                if (prev.type == KeyPositionType.Secondary || prev.type == KeyPositionType.Primary)
                    kp.prevAtLeatSecondary = prev;
                else
                {
                    for (KeyPosition it = prev.prev; it != null; it = it.prev)
                    {
                        if (it.type == KeyPositionType.Secondary || it.type == KeyPositionType.Primary)
                        {
                            kp.prevAtLeatSecondary = it;
                            break;
                        }
                    }
                }

                if (prev.type == KeyPositionType.Primary)
                    kp.prevPrimary = prev;
                else
                {
                    for (KeyPosition it = prev.prev; it != null; it = it.prev)
                    {
                        if (it.type == KeyPositionType.Primary)
                        {
                            kp.prevPrimary = it;
                            break;
                        }
                    }
                }

                if (kp.type == KeyPositionType.Secondary || kp.type == KeyPositionType.Primary)
                {
                    KeyPosition it = prev;
                    // Walk back from the new Secondary or Primary and hand it out as the forward
                    // link to earlier, lower-ranked entries. Animation entries get
                    // nextAtLeatSecondary until a Secondary or Primary is met. Animation and
                    // Secondary entries get nextPrimary until a Primary is met. Example: for types
                    // P A S A P, the last P becomes nextAtLeatSecondary of index 3 and nextPrimary
                    // of indices 3, 2 and 1.
                    for (bool shouldCheckAtLeatSecondany = true, shouldCheckPrimary = kp.type == KeyPositionType.Primary; it != null && (shouldCheckAtLeatSecondany || shouldCheckPrimary); it = it.prev)
                    {
                        if (it.type == KeyPositionType.Animation)
                        {
                            if (shouldCheckAtLeatSecondany)
                                it.nextAtLeatSecondary = kp;
                            if (shouldCheckPrimary)
                                it.nextPrimary = kp;
                        }
                        else if (it.type == KeyPositionType.Secondary)
                        {
                            shouldCheckAtLeatSecondany = false;

                            if (shouldCheckPrimary)
                                it.nextPrimary = kp;
                        }
                        else if (it.type == KeyPositionType.Primary)
                        { 
                            shouldCheckAtLeatSecondany = shouldCheckPrimary = false;
                        }
                    }
                }
            }

            allKeyPositions[i] = kp;

            // With duplicate ids, the first one in drag order owns the id for every id-based call.
            // Later ones are reachable only by index.
            if(!keyPositionIds.ContainsKey(kp.id))
                keyPositionIds.Add(kp.id, kp);

            prev = kp;
        }

        allPositions.Sort();

        // With one or two positions, all limits sit on the ends. With no positions, every limit
        // keeps its previous value.
        if (allPositions.Count == 1)
        {
            minDrag = minExpDrag = maxDrag = maxExpDrag = absoluteMinDrag = absoluteMaxDrag = allPositions[0];
        }
        else if (allPositions.Count == 2)
        {
            minDrag = minExpDrag = absoluteMinDrag = allPositions[0];
            maxDrag = maxExpDrag = absoluteMaxDrag = allPositions[1];
        }
        else if (allPositions.Count > 2)
        {
            // With three or more positions, the outermost ones are overscroll room. minDrag and
            // maxDrag are the extremes, minExpDrag and maxExpDrag are the second and
            // second-to-last, and the absolute limits start equal to the exposed ones. Example:
            // positions 0, 1, 5 and 6 give minDrag 0, minExpDrag 1, maxExpDrag 5 and maxDrag 6.
            minDrag = allPositions[0];
            minExpDrag = absoluteMinDrag = allPositions[1];
            maxExpDrag = absoluteMaxDrag = allPositions[allPositions.Count - 2];
            maxDrag = allPositions[allPositions.Count - 1];
        }
    }

    public void Initialize(bool canInteract = true, int? initialPosition = null)
    {
        // The handler must be configured first, and an empty configuration is rejected here.
        if (allKeyPositions == null || allKeyPositions.Length == 0) throw new System.Exception("QuantizedDragMovementHandler must be configured before it can be initialized!");

        currentDragPosition = 0;

        // An unknown initialPosition falls back silently to the lowest Primary, or to drag
        // position 0 if there is no Primary.
        if(initialPosition.HasValue && keyPositionIds.ContainsKey(initialPosition.Value))
        {
            currentDragPosition = keyPositionIds[initialPosition.Value].dragPosition;
        }
        else
        {
            for (int i = 0; i < allKeyPositions.Length; i++)
            {
                if (allKeyPositions[i].type == KeyPositionType.Primary)
                {
                    currentDragPosition = allKeyPositions[i].dragPosition;
                    break;
                }
            }
        }
        

        // oldDragPosition is set to match so the first Update does not repeat these events.
        // Subscribers must be attached before this call to receive the initial state.
        oldDragPosition = currentDragPosition;

        currentPosition = ComputeAbsolutePositionBasedOnDragPosition(currentDragPosition);

        // je peux avertir les différents subscribers au changement d'event OnPositionChanged
        OnPositionChanged?.Invoke(this, new OnPositionChangedEventArgs(currentPosition));

        // This index counts every key position of any type, so after Initialize it is never -1.
        currentKeyPositionIdx = GetClosestPosition(currentDragPosition, KeyPositionType.Animation, true);
        oldKeyPositionIdx = currentKeyPositionIdx;
        OnKeyPositionChanged?.Invoke(this, new OnKeyPositionChangedEventArgs(allKeyPositions[currentKeyPositionIdx].id, allKeyPositions[currentKeyPositionIdx].groupId, allKeyPositions[currentKeyPositionIdx].type));

        // Needs at least one enabled key position, because the index is used without a -1 check.
        currentActiveKeyPositionIdx = GetClosestPosition(currentDragPosition, KeyPositionType.Animation, false);
        oldActiveKeyPositionIdx = currentActiveKeyPositionIdx;
        OnActiveKeyPositionChanged?.Invoke(this, new OnActiveKeyPositionChangedEventArgs(allKeyPositions[currentActiveKeyPositionIdx].id, allKeyPositions[currentActiveKeyPositionIdx].groupId, allKeyPositions[currentActiveKeyPositionIdx].type));

        this.userInteraction = canInteract;
        this.tempBypassUserInteraction = false;
    }

    /// <summary>
    /// Forces Still without sending any event, even if a drag or an animation was running.
    /// draggingFinger is left as it was.
    /// </summary>
    public void Free()
    {
        currentState = State.Still;
        wasFlingingBefore = false;
        isAnimating = false;
        deltaInputQueue.Clear();
        oldDragPosition = currentDragPosition;
    }

    public KeyPosition[] GetKeyPositions()
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return null;
        return allKeyPositions;
    }

    /// <summary>
    /// EventSystems entry point that mirrors DragBegin and also seeds deltaInputQueue.
    /// draggingFinger is not set here.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (tempBypassUserInteraction || !userInteraction || (interactionEnabledEvaluation != null && !interactionEnabledEvaluation.Invoke())) return;

        State prevState = this.currentState;

        currentState = State.Dragging;
        this.beginDragPosition = this.currentDragPosition;

        // Same fling stamp as in DragBegin.
        if (this.wasFlingingBefore)
        {
            lastFlingEndTime = TimeManager.time;
        }

        this.data = eventData;
        deltaInputQueue.Clear();
        deltaInputQueue.Enqueue(new Tuple<float, float>(data.delta.y, TimeManager.deltaTime));
        lastDragUpdateTime = TimeManager.time;

        inputPositionQueue.Clear();

        // OnMovementBegin fires only when coming from Still. Grabbing during a centering continues
        // the same movement.
        if (prevState == State.Still)
            OnMovementBegin?.Invoke(this, null);

        // Grabbing during a scripted animation cancels it, and the cancellation is reported with
        // hasFinished false.
        if (isAnimating)
        {
            isAnimating = false;
            OnAnimationEnded?.Invoke(this, new OnAnimationEndedEventArgs(animationId, false));
        }

        OnDragBegin?.Invoke(this, null);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (currentState != State.Dragging) return;

        this.data = eventData;

        if(deltaInputQueue.Count > 0)
        {
            // A sample whose sign is opposite to the oldest queued one means the finger reversed,
            // so the earlier samples are dropped.
            if (data.delta.y * deltaInputQueue.Peek().First < 0)
                deltaInputQueue.Clear();
        }

        deltaInputQueue.Enqueue(new Tuple<float, float>(data.delta.y, TimeManager.time - lastDragUpdateTime));
        lastDragUpdateTime = TimeManager.time;

        if (deltaInputQueue.Count > samplings)
            deltaInputQueue.Dequeue();
    }

    /// <summary>
    /// EventSystems entry point. Unlike DragEnd, it always snaps, even when the drag position did
    /// not move.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (currentState != State.Dragging) return;


        int nextPosIdx = -1;
        float animationDuration = centeringBaseDuration;

        //speed can be positive or negative here depending on the up-down drag
        //we need to go up or down depending on that, when fling
        if (Mathf.Abs(speed) >= flingSpeed)
        {
            // A quick second fling in the same direction chains from the previous fling's target
            // rather than from the current position. Each repeated fling therefore advances one
            // more Primary, even before the first centering has arrived. lastFlingEndTime is
            // stamped when this drag began, so the test is that this drag lasted at most
            // doubleFlingMaxInterval.
            if (wasFlingingBefore && TimeManager.time - lastFlingEndTime <= doubleFlingMaxInterval && Mathf.Sign(lastFlingDirection) == Mathf.Sign(speed))
            {
                //going up or down
                if (speed > 0)
                    nextPosIdx = GetNextPosition(allKeyPositions[lastFlingKeyPositionTarget].dragPosition, KeyPositionType.Primary);
                else
                    nextPosIdx = GetPreviousPosition(allKeyPositions[lastFlingKeyPositionTarget].dragPosition, KeyPositionType.Primary);
            }


            //if no position found previously, we just got to the next one
            if (nextPosIdx < 0)
            {

                //going up or down
                if (speed > 0)
                    nextPosIdx = GetNextPosition(currentDragPosition, KeyPositionType.Primary);
                else
                    nextPosIdx = GetPreviousPosition(currentDragPosition, KeyPositionType.Primary);
            }

            wasFlingingBefore = true;

            lastFlingDirection = speed;
            lastFlingKeyPositionTarget = nextPosIdx;

            centeringEase = Ease.OutSin;
            // Fling snaps take 70% of the base duration, e.g. 0.7 s when centeringBaseDuration is
            // 1.
            animationDuration = centeringBaseDuration * 0.7f;
        }

        if (nextPosIdx < 0)
        {
            // The snap threshold depends on the drag direction, so a short push is enough to
            // change position. Moving toward higher drag positions only needs to pass 25% of the
            // segment. Moving toward lower ones only needs to leave its upper 25%. Example:
            // enabled Primaries at 0 and 4. Ending at 1.2 after moving up gives norm 0.3 >= 0.25,
            // so the target is 4. Ending at 3.2 after moving down gives 0.8 >= 0.75, so it returns
            // to 4, while ending at 2.8 (0.7) goes to 0.
            nextPosIdx = GetThresholdedPosition(currentDragPosition, KeyPositionType.Primary, ((beginDragPosition - currentDragPosition) > 0 ? .75f : .25f));

            wasFlingingBefore = false;

            // A slow release eases out from its own motion. A zero speed, or a fling that found no
            // Primary ahead, uses InOutSin instead.
            if (Mathf.Abs(speed) < flingSpeed && speed != 0)
                centeringEase = Ease.OutSin;
            else
                centeringEase = Ease.InOutSin;
        }

        this.data = eventData;
        if (nextPosIdx >= 0)
        {
            StartCentering(nextPosIdx, animationDuration, false, 0, centeringEase);
        }
        else
        {
            OnDragEnded?.Invoke(this, null);
        }
    }

    private void StartCentering(int keyPositionIdx, float animationDuration, bool isAnimation, int animationId, Ease animationEase)
    {
        if (keyPositionIdx < 0 || keyPositionIdx >= allKeyPositions.Length) return;

        StartCentering(allKeyPositions[keyPositionIdx].dragPosition, animationDuration, isAnimation, animationId, animationEase);
    }

    private void StartCentering(float dragPosition, float animationDuration, bool isAnimation, int animationId, Ease animationEase)
    {
        // Events fire after the new state is stored, so handlers already see Centering. The order
        // is OnDragEnded, then OnAnimationEnded(false) for a replaced animation, then
        // OnMovementBegin only if coming from Still. Internal snaps pass isAnimation false and
        // carry no animation id.
        State prevState = this.currentState;

        currentState = State.Centering;
        centeringTargetDrag = dragPosition;
        centeringStartTime = TimeManager.time;
        centeringTime = animationDuration;
        centeringStartDragPosition = currentDragPosition;
        // centeringChange is signed. Example: going from 2.5 to 4 gives 1.5, and each ease maps
        // elapsed time onto start + change.
        centeringChange = centeringTargetDrag - centeringStartDragPosition;
        centeringEase = animationEase;

        if (prevState == State.Dragging) OnDragEnded?.Invoke(this, null);

        if(isAnimating)
        {
            isAnimating = false;
            OnAnimationEnded?.Invoke(this, new OnAnimationEndedEventArgs(this.animationId, false));
        }

        if(isAnimation)
        {
            isAnimating = true;
            this.animationId = animationId;
        }

        if (prevState == State.Still)
            OnMovementBegin?.Invoke(this, null);
    }

    /// <summary>
    /// Jumps without animation. Position events are not sent here; Update sends them on its next
    /// run because oldDragPosition now differs. OnMovementEnded fires only when leaving Dragging or
    /// Centering.
    /// </summary>
    private void StartIdleState(float dragPosition)
    {
        currentDragPosition = dragPosition;

        State prevState = this.currentState;

        currentState = State.Still;
        wasFlingingBefore = false;

        if (prevState == State.Dragging) OnDragEnded?.Invoke(this, null);

        if (isAnimating)
        {
            isAnimating = false;
            OnAnimationEnded?.Invoke(this, new OnAnimationEndedEventArgs(animationId, false));
        }

        if (prevState != State.Still)
            OnMovementEnded?.Invoke(this, null);
    }

    private void CheckDragStart()
    {
        if (tempBypassUserInteraction || !userInteraction || (interactionEnabledEvaluation !=null && !interactionEnabledEvaluation.Invoke())) return;


        for (int i = 0; i < Input.touchCount; i++)
        {
            var touch = Input.GetTouch(i);

            // A finger seen for the first time, even mid-move, has its starting y recorded here.
            if(touch.phase == TouchPhase.Began || !normalizedInputData.ContainsKey(touch.fingerId))
            {
                normalizedInputData[touch.fingerId] = touch.position.y * oodpi;
            }
            else if(touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
            {
                //if we have moved a lot, start dragging, as long as it's with the same finger (or if no finger is dragging right now)
                if (Mathf.Abs(touch.position.y * oodpi - normalizedInputData[touch.fingerId]) > startDragNormalizedOffset)
                {
                    if (this.draggingFinger == -1 || touch.fingerId == this.draggingFinger)
                    {
                        this.draggingFinger = touch.fingerId;
                        DragBegin();
                    }
                }
            }
            else if(normalizedInputData.ContainsKey(touch.fingerId))
            {
                normalizedInputData.Remove(touch.fingerId);
            }
        }
    }

    private void CheckDragEnd()
    {
        int touchIdx = GetTouchIndex(this.draggingFinger);
        // The drag ends when its finger is gone, has ended or was canceled. A drag with
        // draggingFinger -1, as after OnBeginDrag, matches no touch, since finger ids are not
        // negative, and ends on the first check.
        if(touchIdx < 0 || Input.GetTouch(touchIdx).phase == TouchPhase.Ended || Input.GetTouch(touchIdx).phase == TouchPhase.Canceled)
        {
            normalizedInputData.Remove(this.draggingFinger);

            DragEnd();
            this.draggingFinger = -1;
        }
    }

    private int GetTouchIndex(int fingerId)
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).fingerId == fingerId) return i;
        }
        return -1;
    }

    private void DragBegin()
    {
        State prevState = this.currentState;

        currentState = State.Dragging;
        this.beginDragPosition = this.currentDragPosition;

        // If the previous release was a fling, stamp the start of this drag. DragEnd treats a drag
        // that ends within doubleFlingMaxInterval of this stamp as a chained fling.
        if (this.wasFlingingBefore)
        {
            lastFlingEndTime = TimeManager.time;
        }

        inputPositionQueue.Clear();

        if (prevState == State.Still)
            OnMovementBegin?.Invoke(this, null);

        if (isAnimating)
        {
            isAnimating = false;
            OnAnimationEnded?.Invoke(this, new OnAnimationEndedEventArgs(animationId, false));
        }

        OnDragBegin?.Invoke(this, null);
    }

    private void DragEnd()
    {
        if (currentState != State.Dragging) return;


        int nextPosIdx = -1;
        float animationDuration = centeringBaseDuration;

        //speed can be positive or negative here depending on the up-down drag
        //we need to go up or down depending on that, when fling
        if (Mathf.Abs(speed) >= flingSpeed)
        {
            if (wasFlingingBefore && TimeManager.time - lastFlingEndTime <= doubleFlingMaxInterval && Mathf.Sign(lastFlingDirection) == Mathf.Sign(speed))
            {
                //going up or down
                if (speed > 0)
                    nextPosIdx = GetNextPosition(allKeyPositions[lastFlingKeyPositionTarget].dragPosition, KeyPositionType.Primary);
                else
                    nextPosIdx = GetPreviousPosition(allKeyPositions[lastFlingKeyPositionTarget].dragPosition, KeyPositionType.Primary);
            }


            //if no position found previously, we just got to the next one
            if (nextPosIdx < 0)
            {

                //going up or down
                if (speed > 0)
                    nextPosIdx = GetNextPosition(currentDragPosition, KeyPositionType.Primary);
                else
                    nextPosIdx = GetPreviousPosition(currentDragPosition, KeyPositionType.Primary);
            }

            wasFlingingBefore = true;

            lastFlingDirection = speed;
            lastFlingKeyPositionTarget = nextPosIdx;

            centeringEase = Ease.OutSin;
            animationDuration = centeringBaseDuration * 0.7f;
        }

        // Unlike OnEndDrag, a touch that never changed the drag position skips the snap and goes
        // straight to Still.
        if (nextPosIdx < 0 && beginDragPosition - currentDragPosition != 0f)
        {
            nextPosIdx = GetThresholdedPosition(currentDragPosition, KeyPositionType.Primary, ((beginDragPosition - currentDragPosition) > 0 ? .75f : .25f));

            wasFlingingBefore = false;

            if (Mathf.Abs(speed) < flingSpeed && speed != 0)
                centeringEase = Ease.OutSin;
            else
                centeringEase = Ease.InOutSin;
        }

        if (nextPosIdx >= 0)
        {
            StartCentering(nextPosIdx, animationDuration, false, 0, centeringEase);
        }
        else
        {
            StartIdleState(currentDragPosition);
        }
    }

    /// <summary>
    /// Each frame starts or ends touch drags, advances Dragging or Centering, and then sends change
    /// events. CheckDragStart and CheckDragEnd run first, so a drag that begins or ends this frame
    /// is moved with this frame's state.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A fresh press clears the speed kept from the previous drag, so it cannot carry over
            // into the next release.
            speed = 0;
            deltaInputQueue.Clear();
        }

        if (currentState != State.Dragging)
            CheckDragStart();
        else
            CheckDragEnd();

        bool forceOnDragPositionChange = false;

        if (currentState == State.Dragging)
        {
            int dragTouchIdx = GetTouchIndex(draggingFinger);
            if (dragTouchIdx >= 0)
                inputPositionQueue.Add(new Tuple<Vector3, float>(Input.GetTouch(dragTouchIdx).position * oodpi, TimeManager.time));

            // At most samplings entries are kept, and the speed spans the oldest to the newest.
            if (inputPositionQueue.Count > samplings) inputPositionQueue.RemoveAt(0);

            // At least two samples with a positive time span are needed. Otherwise speed is 0,
            // which also avoids a division by zero when samples share a timestamp.
            if (inputPositionQueue.Count > 1 && inputPositionQueue[inputPositionQueue.Count - 1].Second - inputPositionQueue[0].Second > 0)
            {
                // Speed is in drag units per second, and its sign is opposite to the finger's:
                // moving the finger up the screen lowers the drag position. Example: oldest y 0.40
                // at t=1.00 and newest y 0.46 at t=1.05 give (0.40 - 0.46) / 0.05 * 175 = -210,
                // far past flingSpeed. The value stays set after the finger lifts. CheckDragEnd
                // runs earlier in the frame, so DragEnd decides the fling with the previous
                // frame's speed.
                this.speed = (inputPositionQueue[0].First.y - inputPositionQueue[inputPositionQueue.Count - 1].First.y) / (inputPositionQueue[inputPositionQueue.Count - 1].Second - inputPositionQueue[0].Second) * scrollSpeed;
            }
            else
            {
                speed = 0;
            }

            float multiplier = 1.0f;
            // Between minDrag and minExpDrag, and likewise between maxExpDrag and maxDrag, further
            // outward movement is damped so the outermost key position acts as an elastic stop.
            // Moving back inward is not damped. Example: minDrag 0, minExpDrag 1 and current 0.5
            // with negative speed give a multiplier of 0.5, which falls to 0 at minDrag. The
            // zero-width checks avoid a division by zero when fewer than three positions make
            // these limits equal.
            if (currentDragPosition < minExpDrag && speed < 0 && minExpDrag - minDrag != 0)
            {
                multiplier = (currentDragPosition - minDrag) / (minExpDrag - minDrag);
            }
            else if (currentDragPosition > maxExpDrag && speed > 0 && maxDrag - maxExpDrag != 0)
            {
                multiplier = 1.0f - ((currentDragPosition - maxExpDrag) / (maxDrag - maxExpDrag));
            }

            // The drag position follows the sampled velocity, not the finger's offset, so it keeps
            // moving the way the last few samples went. It is capped to [minDrag, maxDrag] right
            // after.
            currentDragPosition += speed * TimeManager.deltaTime * multiplier;

            if (currentDragPosition < minDrag)
            {
                currentDragPosition = minDrag;
            }

            if (currentDragPosition > maxDrag)
            {
                currentDragPosition = maxDrag;
            }
        }
        else if (currentState == State.Centering)
        {
            float time = TimeManager.time - centeringStartTime;
            // Ending on elapsed time writes the exact target, so easing rounding never leaves the
            // position short. A centeringTime of zero or less also lands here on the first frame,
            // which keeps the Lerp below from dividing by zero.
            if (time >= centeringTime)
            {
                currentState = State.Still;
                currentDragPosition = centeringTargetDrag;
                forceOnDragPositionChange = true;
            }
            else if (centeringEase == Ease.OutSin)
            {
                currentDragPosition = DALTETECEasing.EaseOutSine(time, centeringStartDragPosition, centeringChange, centeringTime);
            }
            else if (centeringEase == Ease.InSin)
            {
                currentDragPosition = DALTETECEasing.EaseInSine(time, centeringStartDragPosition, centeringChange, centeringTime);
            }
            else if (centeringEase == Ease.InOutSin)
            {
                currentDragPosition = DALTETECEasing.EaseInOutSine(time, centeringStartDragPosition, centeringChange, centeringTime);
            }
            else if (centeringEase == Ease.Bounce)
            {
                currentDragPosition = DALTETECEasing.EaseOutBack(time, centeringStartDragPosition, centeringChange, centeringTime);
            }
            else
            {
                currentDragPosition = Mathf.Lerp(centeringStartDragPosition, centeringStartDragPosition + centeringChange, time / centeringTime);
            }
        }

        bool keyPositionChanged = false;
        bool activeKeyPositionChanged = false;

        // This is an exact float comparison. Position, key position and active key position events
        // fire only on frames where the drag position actually changed. StartIdleState relies on
        // this to have its events sent on the next Update.
        if (currentDragPosition != oldDragPosition)
        {
            oldDragPosition = currentDragPosition;
            currentKeyPositionIdx = GetClosestPosition(currentDragPosition, KeyPositionType.Animation, true);
            currentActiveKeyPositionIdx = GetClosestPosition(currentDragPosition, KeyPositionType.Animation, false);

            currentPosition = ComputeAbsolutePositionBasedOnDragPosition(currentDragPosition);

            OnPositionChanged?.Invoke(this, new OnPositionChangedEventArgs(currentPosition));

            if (oldKeyPositionIdx != currentKeyPositionIdx)
            {
                keyPositionChanged = true; //so this way, if we change the state of a key position, and it also changed the KeyPosition
                oldKeyPositionIdx = currentKeyPositionIdx;
                OnKeyPositionChanged?.Invoke(this, new OnKeyPositionChangedEventArgs(allKeyPositions[currentKeyPositionIdx].id, allKeyPositions[currentKeyPositionIdx].groupId, allKeyPositions[currentKeyPositionIdx].type));
            }

            if (oldActiveKeyPositionIdx != currentActiveKeyPositionIdx)
            {
                activeKeyPositionChanged = true;
                oldActiveKeyPositionIdx = currentActiveKeyPositionIdx;
                OnActiveKeyPositionChanged?.Invoke(this, new OnActiveKeyPositionChangedEventArgs(allKeyPositions[currentActiveKeyPositionIdx].id, allKeyPositions[currentActiveKeyPositionIdx].groupId, allKeyPositions[currentActiveKeyPositionIdx].type));
            }
        }

        // The type-change events fire only when the key position itself did not change this frame,
        // so a subscriber gets one of the two events, never both. The list is cleared every frame,
        // so a type change on a key position that is not current produces no event.
        if (!keyPositionChanged && keyPositionThatChangedType.Count > 0 && currentKeyPositionIdx >= 0 && keyPositionThatChangedType.Contains(allKeyPositions[currentKeyPositionIdx].id))
        {
            OnKeyPositionChangedType?.Invoke(this, new OnKeyPositionChangedEventArgs(allKeyPositions[currentKeyPositionIdx].id, allKeyPositions[currentKeyPositionIdx].groupId, allKeyPositions[currentKeyPositionIdx].type));
        }

        if(!activeKeyPositionChanged && keyPositionThatChangedType.Count > 0 && currentActiveKeyPositionIdx >= 0 && keyPositionThatChangedType.Contains(allKeyPositions[currentActiveKeyPositionIdx].id))
        {
            OnActiveKeyPositionChangedType?.Invoke(this, new OnActiveKeyPositionChangedEventArgs(allKeyPositions[currentActiveKeyPositionIdx].id, allKeyPositions[currentActiveKeyPositionIdx].groupId, allKeyPositions[currentActiveKeyPositionIdx].type));
        }

        keyPositionThatChangedType.Clear();

        // End-of-movement events fire after this frame's position and key position events, so
        // subscribers see the final key position before OnAnimationEnded and OnMovementEnded. Only
        // a centering that reaches its target reports hasFinished true. Interrupted animations
        // report false from the other state changes.
        if (forceOnDragPositionChange)
        {
            if (isAnimating)
            {
                isAnimating = false;
                OnAnimationEnded?.Invoke(this, new OnAnimationEndedEventArgs(animationId, true));
            }
            OnMovementEnded?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Chooses between the nearest enabled positions of at least worstType strictly below and
    /// strictly above dragPosition. If only one side exists, that side is returned; if neither
    /// exists, -1.
    /// </summary>
    private int GetThresholdedPosition(float dragPosition, KeyPositionType worstType, float threshold)
    {
        int prevIdx = GetPreviousPosition(dragPosition, worstType, false);
        int nextIdx = GetNextPosition(dragPosition, worstType, false);

        if (prevIdx < 0) return nextIdx;
        if (nextIdx < 0) return prevIdx;

        float diff = allKeyPositions[nextIdx].dragPosition - allKeyPositions[prevIdx].dragPosition;
        // norm is where dragPosition sits on the segment, 0 at the lower end and 1 at the upper.
        // At or above the threshold, the upper end wins.
        float norm = (dragPosition - allKeyPositions[prevIdx].dragPosition) / diff;

        if (norm >= threshold) return nextIdx;
        else return prevIdx;
    }

    //returns idx
    private int GetClosestPosition(float dragPosition, KeyPositionType worstType, bool includeNotEnabled = false)
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return -1;



        int idx = -1;
        float curDist, bestDist = float.PositiveInfinity;

        for (int i = 0; i < allKeyPositions.Length; i++)
        {
            if (!allKeyPositions[i].enabled && !includeNotEnabled) continue;

            if (!allKeyPositions[i].HasWorstType(worstType)) continue;

            curDist = Mathf.Abs(dragPosition - allKeyPositions[i].dragPosition);
            // Only a strictly smaller distance replaces the best one, so a tie keeps the lower
            // index. The result is -1 when nothing qualifies.
            if (curDist < bestDist)
            {
                idx = i;
                bestDist = curDist;
            }
        }

        return idx;
    }

    //returns idx
    private int GetClosestPositionOfType(float dragPosition, KeyPositionType type, bool includeNotEnabled = false)
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return -1;



        int idx = -1;
        float curDist, bestDist = float.PositiveInfinity;

        for (int i = 0; i < allKeyPositions.Length; i++)
        {
            if (!allKeyPositions[i].enabled && !includeNotEnabled) continue;

            if (allKeyPositions[i].type != type) continue;

            curDist = Mathf.Abs(dragPosition - allKeyPositions[i].dragPosition);
            if (curDist < bestDist)
            {
                idx = i;
                bestDist = curDist;
            }
        }

        return idx;
    }


    //returns idx
    private int GetNextPosition(float dragPosition, KeyPositionType worstType, bool includeNotEnabled = false)
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return -1;


        // The array is sorted ascending, so the first match is the nearest qualifying position
        // strictly above. An exact match is never returned.
        for (int i = 0; i < allKeyPositions.Length; i++)
        {
            if (!allKeyPositions[i].enabled && !includeNotEnabled) continue;
            if (!allKeyPositions[i].HasWorstType(worstType)) continue;

            if (allKeyPositions[i].dragPosition > dragPosition)
            {
                return i;
            }
        }

        return -1;
    }

    //returns idx
    private int GetNextPositionOfType(float dragPosition, KeyPositionType type, bool includeNotEnabled = false)
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return -1;


        for (int i = 0; i < allKeyPositions.Length; i++)
        {
            if (!allKeyPositions[i].enabled && !includeNotEnabled) continue;
            if (allKeyPositions[i].type != type) continue;

            if (allKeyPositions[i].dragPosition > dragPosition)
            {
                return i;
            }
        }

        return -1;
    }

    //returns idx
    private int GetPreviousPosition(float dragPosition, KeyPositionType worstType, bool includeNotEnabled = false)
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return -1;


        // Scanning from the end of the sorted array, the first match is the nearest qualifying
        // position strictly below. An exact match is never returned.
        for (int i = allKeyPositions.Length - 1; i >= 0; i--)
        {
            if (!allKeyPositions[i].enabled && !includeNotEnabled) continue;
            if (!allKeyPositions[i].HasWorstType(worstType)) continue;

            if (allKeyPositions[i].dragPosition < dragPosition)
            {
                return i;
            }
        }

        return -1;
    }

    //returns idx
    private int GetPreviousPositionOfType(float dragPosition, KeyPositionType type, bool includeNotEnabled = false)
    {
        if (allKeyPositions == null || allKeyPositions.Length == 0) return -1;


        for (int i = allKeyPositions.Length - 1; i >= 0; i--)
        {
            if (!allKeyPositions[i].enabled && !includeNotEnabled) continue;
            if (allKeyPositions[i].type != type) continue;

            if (allKeyPositions[i].dragPosition < dragPosition)
            {
                return i;
            }
        }

        return -1;
    }


    /// <summary>
    /// The nearest key position, enabled or not, picks the segment. Below it, the segment runs from
    /// the previous key position; above it, to the next one. Example: keys at 0, 4 and 10 with drag
    /// 6. The nearest is 4, so the segment is 4 to 10 and val = (6 - 4) / 6 ≈ 0.33. Beyond the
    /// first or last key position, that end's world position is returned.
    /// </summary>
    private Vector3 ComputeAbsolutePositionBasedOnDragPosition(float dragPosition)
    {
        //get previous, to know on which segment we are
        //then normalize position on that segment, and compute absolute position based on normalized position

        //segment are computed from kp.next & kp.nextHandle to lastkp.previousHandle & lastkp.pos

        int idx = GetClosestPosition(currentDragPosition, KeyPositionType.Animation, true); // normally we wouldn't have to include not enabled here
        KeyPosition currKP = allKeyPositions[idx];

        //we're between last position and current position
        if (currentDragPosition < currKP.dragPosition && idx > 0)
        {
            float val = (currentDragPosition - allKeyPositions[idx - 1].dragPosition) / (currKP.dragPosition - allKeyPositions[idx - 1].dragPosition);
            // The segment is a straight line only when both of its handles are zero. Otherwise the
            // Bezier receives both handles.
            if (allKeyPositions[idx - 1].nextHandle == Vector3.zero && currKP.previousHandle == Vector3.zero)
            {
                return Vector3.Lerp(allKeyPositions[idx - 1].worldPosition, currKP.worldPosition, val);
            }
            else
            {
                bezier.SetCurve(allKeyPositions[idx - 1].worldPosition, allKeyPositions[idx - 1].nextHandle, currKP.previousHandle, currKP.worldPosition);
                return bezier.GetPointAtTime(val);
            }
        }//we're between current position and next position
        else if (currentDragPosition > currKP.dragPosition && idx < allKeyPositions.Length - 1)
        {
            float val = (currentDragPosition - currKP.dragPosition) / (allKeyPositions[idx + 1].dragPosition - currKP.dragPosition);
            if (currKP.nextHandle == Vector3.zero && allKeyPositions[idx + 1].previousHandle == Vector3.zero)
            {
                return Vector3.Lerp(currKP.worldPosition, allKeyPositions[idx + 1].worldPosition, val);
            }
            else
            {
                bezier.SetCurve(currKP.worldPosition, currKP.nextHandle, allKeyPositions[idx + 1].previousHandle, allKeyPositions[idx + 1].worldPosition);
                return bezier.GetPointAtTime(val);
            }
        }
        else
        {
            return currKP.worldPosition;
        }
    }



    //~~~~~~~~~~~~~functions public de réglages

    /// <summary>
    /// Precises a new key position enabled state.
    /// The active key position is recomputed as the closest enabled key position.
    /// Returns false if the id doesn't exist.
    /// </summary>
    public bool SetKeyPositionEnable(int id, bool enabled)
    {
        if (!keyPositionIds.ContainsKey(id)) return false;

        keyPositionIds[id].enabled = enabled;

        // No event fires here and oldActiveKeyPositionIdx is left as it was.
        // OnActiveKeyPositionChanged therefore fires on the next frame the drag position moves.
        // Disabling every key position sets this to -1, and the active getters index the array
        // with it directly.
        currentActiveKeyPositionIdx = GetClosestPosition(currentDragPosition, KeyPositionType.Animation, false);

        return true;
    }

    /// <summary>
    /// Precises a new key position type (Primary, Secondary or Animation)
    /// Returns false if the id doesn't exist.
    /// </summary>
    public bool SetKeyPositionType(int id, KeyPositionType type)
    {
        if (!keyPositionIds.ContainsKey(id)) return false;

        bool hasChangedType = ! (keyPositionIds[id].type == type);
        keyPositionIds[id].type = type;

        //we don't need to add to the list multiple elements, it makes no sense.
        if (hasChangedType && !keyPositionThatChangedType.Contains(id))
            keyPositionThatChangedType.Add(id);

        return true;
    }

    public void SetCustomInteractionEnabledEvaluation(System.Func<bool> interactionEnabledEvaluation)
    {
        this.interactionEnabledEvaluation = interactionEnabledEvaluation;
    }

    public void SetUserInteractable(bool canInteract)
    {
        // Clears any temporary bypass as well.
        this.tempBypassUserInteraction = false;
        this.userInteraction = canInteract;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the nearest key position of the id (id, not index).
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging"
    /// returns false if already dragging and forceIfDragging is false.
    /// returns true if success
    /// returns false if id doesn't exist.
    /// </summary>
    public bool SetKeyPosition(int keyPositionId, bool forceIfDragging = false)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        if (keyPositionIds.ContainsKey(keyPositionId))
        {
            // A disabled key position can still be reached by id.
            StartIdleState(keyPositionIds[keyPositionId].dragPosition);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the a certain dragPosition (not normalized).
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging"
    /// returns false if already dragging and forceIfDragging is false.
    /// returns true if success
    /// </summary>
    public bool SetDragPosition(float dragPosition, bool forceIfDragging = false)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        // The target is not clamped to [minDrag, maxDrag].
        StartIdleState(dragPosition);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the a certain normalized position (with min and max as drag positions boundaries).
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging"
    /// returns false if already dragging and forceIfDragging is false.
    /// returns true if success
    /// </summary>
    public bool SetNormalizedPosition(float normalizedPosition, bool forceIfDragging = false)
    {
        // Values outside [0, 1] are rejected, even when forceIfDragging is true.
        if (normalizedPosition < 0 || normalizedPosition > 1 || currentState == State.Dragging && !forceIfDragging) return false;

        // Example: minDrag 0, maxDrag 6 and normalizedPosition 0.25 give drag 1.5.
        float drag = minDrag + (maxDrag - minDrag) * normalizedPosition;

        StartIdleState(drag);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the a certain absolute normalized position (with absoluteMinDrag and absoluteMaxDrag as drag positions boundaries).
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging"
    /// If blockIfOutsideEnabledKeyPositions is true, the position position will be resolved between lowest exposed key position and highest exposed position.
    /// returns false if already dragging and forceIfDragging is false.
    /// returns true if success
    /// </summary>
    public bool SetAbsoluteNormalizedPosition(float absoluteNormalizedPosition, bool forceIfDragging = false, bool blockIfOutsideEnabledKeyPositions = false)
    {
        if (absoluteNormalizedPosition < 0 || absoluteNormalizedPosition > 1 || currentState == State.Dragging && !forceIfDragging) return false;

        float drag;

        if (absoluteMinDrag == absoluteMaxDrag)
            drag = 0.5f;
        else
            drag = absoluteMinDrag + (absoluteMaxDrag - absoluteMinDrag) * absoluteNormalizedPosition;


        // Clamps to the exposed range minExpDrag..maxExpDrag, keeping the result off the outermost
        // overscroll positions.
        if (blockIfOutsideEnabledKeyPositions)
        {
            if (drag < minExpDrag)
                drag = minExpDrag;

            if (drag > maxExpDrag)
                drag = maxExpDrag;
        }

        StartIdleState(drag);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the nearest key position of a certain type.
    /// If includeNotEnabled is set to false, disabled key positions of the certain type won't be counted.
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging".
    /// returns false if already dragging and forceIfDragging is false.
    /// returns false if no key position to found, meaning a certain type doesn't exist or that key position of that type is disabled (if includeNotEnabled was false)
    /// returns true if success
    /// </summary>
    public bool SetToClosestKeyPositionOfType(KeyPositionType type, bool includeNotEnabled = false, bool forceIfDragging = false)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        int idx = GetClosestPositionOfType(currentDragPosition, type, includeNotEnabled);

        if (idx < 0) return false;

        StartIdleState(allKeyPositions[idx].dragPosition);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the next key position of a certain type.
    /// If includeNotEnabled is set to false, disabled key positions of the certain type won't be counted.
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging".
    /// returns false if already dragging and forceIfDragging is false.
    /// returns false if no key position to found, meaning a certain type doesn't exist or that key position of that type is disabled (if includeNotEnabled was false)
    /// returns true if success
    /// </summary>
    public bool SetToNextKeyPositionOfType(KeyPositionType type, bool includeNotEnabled = false, bool forceIfDragging = false)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        int idx = GetNextPositionOfType(currentDragPosition, type, includeNotEnabled);

        if (idx < 0) return false;

        StartIdleState(allKeyPositions[idx].dragPosition);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the previous key position of a certain type.
    /// If includeNotEnabled is set to false, disabled key positions of the certain type won't be counted.
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging".
    /// returns false if already dragging and forceIfDragging is false.
    /// returns false if no key position to found, meaning a certain type doesn't exist or that key position of that type is disabled (if includeNotEnabled was false)
    /// returns true if success
    /// </summary>
    public bool SetToPreviousKeyPositionOfType(KeyPositionType type, bool includeNotEnabled = false, bool forceIfDragging = false)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        int idx = GetPreviousPositionOfType(currentDragPosition, type, includeNotEnabled);

        if (idx < 0) return false;

        StartIdleState(allKeyPositions[idx].dragPosition);

        return true;
    }

    /// <summary>
    /// Starts an animation on an specific key position.
    /// If animationDuration is null, centeringBaseDuration will be used instead.
    /// A way of identifying the reason for an animation is necessary (animationId).
    /// To identify which animation has ended, you can subscribe to the OnAnimationEnded event.
    /// Returns true if animation starts, false if already dragging and forceIfDragging is false. Returns false if id doesn't exist.
    /// </summary>
    public bool AnimateToKeyPosition(int animationId, int keyPositionId, bool forceIfDragging = false, float? animationDuration = null, Ease animationEase = Ease.Linear)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        if (keyPositionIds.ContainsKey(keyPositionId))
        {
            // A disabled key position can still be animated to by id. Only reaching the target
            // reports hasFinished true.
            StartCentering(keyPositionIds[keyPositionId].dragPosition, animationDuration == null ? centeringBaseDuration : (float)animationDuration, true, animationId, animationEase);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts an animation on an specific dragPosition.
    /// If animationDuration is null, centeringBaseDuration will be used instead.
    /// A way of identifying the reason for an animation is necessary (animationId). The reason is relative to animations handled by the script that has instantiated
    /// this QuantizedDragMovementHandler. Internal animations handled by mouvement mechanics of the QuantizedDragMovementHandler should not have an animation id,
    /// and should not be considered.
    /// To identify which animation has ended, you can subscribe to the OnAnimationEnded event.
    /// Returns true if animation starts, false if already dragging and forceIfDragging is false
    /// </summary>
    public bool AnimateToDragPosition(int animationId, float dragPosition, bool forceIfDragging = false, float? animationDuration = null, Ease animationEase = Ease.Linear)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        // The target is not clamped to [minDrag, maxDrag].
        StartCentering(dragPosition, animationDuration == null ? centeringBaseDuration : (float)animationDuration, true, animationId, animationEase);

        return true;
    }

    /// <summary>
    /// Starts an animation on an specific normalized position (with min and max as drag positions boundaries).
    /// If animationDuration is null, centeringBaseDuration will be used instead.
    /// A way of identifying the reason for an animation is necessary (animationId).
    /// To identify which animation has ended, you can subscribe to the OnAnimationEnded event.
    /// Returns true if animation starts, false if already dragging and forceIfDragging is false
    /// </summary>
    public bool AnimateToNormalizedPosition(int animationId, float normalizedPosition, bool forceIfDragging = false, float? animationDuration = null, Ease animationEase = Ease.Linear)
    {
        if (normalizedPosition < 0 || normalizedPosition > 1 || currentState == State.Dragging && !forceIfDragging) return false;

        float drag = minDrag + (maxDrag - minDrag) * normalizedPosition;

        StartCentering(drag, animationDuration == null ? centeringBaseDuration : (float)animationDuration, true, animationId, animationEase);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the nearest key position of a certain type.
    /// If includeNotEnabled is set to false, disabled key positions of the certain type won't be counted.
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging".
    /// If animationDuration is null, centeringBaseDuration will be used instead.
    /// A way of identifying the reason for an animation is necessary (animationId).
    /// To identify which animation has ended, you can subscribe to the OnAnimationEnded event.
    /// returns false if already dragging and forceIfDragging is false.
    /// returns false if no key position to found, meaning a certain type doesn't exist or that key position of that type is disabled (if includeNotEnabled was false)
    /// returns true if success
    /// </summary>
    public bool AnimateToClosestKeyPositionOfType(int animationId, KeyPositionType type, bool includeNotEnabled = false, bool forceIfDragging = false, float? animationDuration = null, Ease animationEase = Ease.Linear)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        int idx = GetClosestPositionOfType(currentDragPosition, type, includeNotEnabled);

        if (idx < 0) return false;

        StartCentering(allKeyPositions[idx].dragPosition, animationDuration == null ? centeringBaseDuration : (float)animationDuration, true, animationId, animationEase);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the next key position of a certain type.
    /// If includeNotEnabled is set to false, disabled key positions of the certain type won't be counted.
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging"
    /// If animationDuration is null, centeringBaseDuration will be used instead.
    /// A way of identifying the reason for an animation is necessary (animationId).
    /// To identify which animation has ended, you can subscribe to the OnAnimationEnded event.
    /// returns false if already dragging and forceIfDragging is false.
    /// returns false if no key position to found, meaning a certain type doesn't exist or that key position of that type is disabled (if includeNotEnabled was false)
    /// returns true if success
    /// </summary>
    public bool AnimateToNextKeyPositionOfType(int animationId, KeyPositionType type, bool includeNotEnabled = false, bool forceIfDragging = false, float? animationDuration = null, Ease animationEase = Ease.Linear)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        int idx = GetNextPositionOfType(currentDragPosition, type, includeNotEnabled);

        if (idx < 0) return false;

        StartCentering(allKeyPositions[idx].dragPosition, animationDuration == null ? centeringBaseDuration : (float)animationDuration, true, animationId, animationEase);

        return true;
    }

    /// <summary>
    /// Sets the current state of the drag handler to the previous key position of a certain type.
    /// If includeNotEnabled is set to false, disabled key positions of the certain type won't be counted.
    /// If forceIfDragging is true, will never refuse to comply if the drag handler is being considered as "Dragging"
    /// If animationDuration is null, centeringBaseDuration will be used instead.
    /// A way of identifying the reason for an animation is necessary (animationId).
    /// To identify which animation has ended, you can subscribe to the OnAnimationEnded event.
    /// returns false if already dragging and forceIfDragging is false.
    /// returns false if no key position to found, meaning a certain type doesn't exist or that key position of that type is disabled (if includeNotEnabled was false)
    /// returns true if success
    /// </summary>
    public bool AnimateToPreviousKeyPositionOfType(int animationId, KeyPositionType type, bool includeNotEnabled = false, bool forceIfDragging = false, float? animationDuration = null, Ease animationEase = Ease.Linear)
    {
        if (currentState == State.Dragging && !forceIfDragging) return false;

        int idx = GetPreviousPositionOfType(currentDragPosition, type, includeNotEnabled);

        if (idx < 0) return false;

        StartCentering(allKeyPositions[idx].dragPosition, animationDuration == null ? centeringBaseDuration : (float)animationDuration, true, animationId, animationEase);

        return true;
    }

    /// <summary>
    /// returns the currentDragPosition
    /// </summary>
    public float GetDragPosition()
    {
        return currentDragPosition;
    }

    /// <summary>
    /// returns a normalized version of the currentDragPosition, where 0 equals to min drag, 1 equals to max drag, and anything in between can be computed.
    /// </summary>
    public float GetNormalizedDragPosition()
    {
        if (maxDrag == minDrag) return 0.5f;

        // Example: minDrag 0, maxDrag 6 and current 1.5 give 0.25. Positions beyond the limits
        // give values outside [0, 1].
        return (currentDragPosition - minDrag) / (maxDrag - minDrag);
    }

    /// <summary>
    /// returns a normalized version of the currentPosition based on given position, without clamping nor evaluation.
    /// where 0 equals to min drag, 1 equals to max drag, and anything in between can be computed.
    /// </summary>
    public float GetNormalizedPositionBasedOnDragAbsolutePosition(float dragAbsolute)
    {
        if (maxDrag == minDrag) return 0.5f;

        return (dragAbsolute - minDrag) / (maxDrag - minDrag);
    }

    /// <summary>
    /// returns an absolute normalized version of the currentDragPosition, where 0 equals to absoluteMin drag, 1 equals to absoluteMax drag, and anything in between can be computed.
    /// </summary>
    public float GetAbsoluteNormalizedDragPosition()
    {
        if (absoluteMinDrag == absoluteMaxDrag) return 0.5f; //it's best to return the middle to prevent annoying asymmetries that make things glitch

        return (currentDragPosition - absoluteMinDrag) / (absoluteMaxDrag - absoluteMinDrag);
    }

    /// <summary>
    /// returns a normalized version of the currentDragPosition based on given position, without clamping nor evaluation.
    /// where 0 equals to abs min drag, 1 equals to abs max drag, and anything in between can be computed.
    /// </summary>
    public float GetAbsoluteNormalizedPositionBasedOnDragAbsolutePosition(float dragAbsolute)
    {
        if (absoluteMinDrag == absoluteMaxDrag) return 0.5f; //it's best to return the middle to prevent annoying asymmetries that make things glitch

        return (dragAbsolute - absoluteMinDrag) / (absoluteMaxDrag - absoluteMinDrag);
    }

    /// <summary>
    /// returns an absolute normalized version of the dragPosition requested, where 0 equals to absoluteMin drag, 1 equals to absoluteMax drag, and anything in between can be computed.
    /// Note that this function doesn't perform any checks on the limits, and that you can retrieve a negative value or a greater than 1 value if you request a position that is not within the limits.
    /// Since absolute limits should be different than key positions limits, this function uses absoluteMinDrag and absoluteMaxDrag. (it doesn't use minDrag and maxDrag)
    /// Returns 0.5 if absoluteMinDrag is equal to absoluteMaxDrag
    /// </summary>
    public float GetAbsoluteNormalizedDragPosition(int positionIdx)
    {
        // positionIdx is looked up as an id, not as an array index. Unknown ids return 0, the same
        // value as a key position at absoluteMinDrag.
        if (keyPositionIds.ContainsKey(positionIdx))
        {
            if (absoluteMinDrag == absoluteMaxDrag) return 0.5f; //it's best to return the middle to prevent annoying asymmetries that make things glitch

            return (keyPositionIds[positionIdx].dragPosition - absoluteMinDrag) / (absoluteMaxDrag - absoluteMinDrag);
        }
        return 0;
    }

    /// <summary>
    /// Returns the id of the current key position (wether it is enabled or not).
    /// A key position is considered current when we are the nearest to this key position.
    /// </summary>
    public int GetCurrentKeyPosition()
    {
        // Set by Initialize and on each frame where the drag position changes.
        return allKeyPositions[currentKeyPositionIdx].id;
    }

    /// <summary>
    /// Returns the group id of the current key position group.
    /// </summary>
    public int GetCurrentKeyPositionGroup()
    {
        return allKeyPositions[currentKeyPositionIdx].groupId;
    }

    /// <summary>
    /// Returns the id of the current enabled key position.
    /// A key position is considered current when we the nearest to this key position.
    /// </summary>
    public int GetCurrentActiveKeyPosition()
    {
        return allKeyPositions[currentActiveKeyPositionIdx].id;
    }

    public int GetCurrentActiveKeyPositionGroup()
    {
        return allKeyPositions[currentActiveKeyPositionIdx].groupId;
    }

    /// <summary>
    /// Returns the id of the key position matching the given worst type requirement.
    /// A key position is considered current when we the nearest to this key position.
    /// includeNotEnabled is set to false, disabled key positions won't be counted.
    /// </summary>
    public int GetKeyPositionId(KeyPositionType worstType = KeyPositionType.Animation, bool includeNotEnabled = false)
    {
        int idx = GetClosestPosition(currentDragPosition, worstType, includeNotEnabled);

        if (idx < 0) return -1;

        return allKeyPositions[idx].id;
    }

    /// <summary>
    /// Returns the group id of the key anchor of the key position matching the given worst type requirement.
    /// A key position is considered current when we the nearest to this key position.
    /// includeNotEnabled is set to false, disabled key positions won't be counted.
    /// </summary>
    public int GetKeyPositionGroup(KeyPositionType worstType = KeyPositionType.Animation, bool includeNotEnabled = false)
    {
        int idx = GetClosestPosition(currentDragPosition, worstType, includeNotEnabled);

        if (idx < 0) return -1;

        return allKeyPositions[idx].groupId;
    }

    /// <summary>
    /// Returns the current state of the drag handler.
    /// </summary>
    public State GetState()
    {
        return currentState;
    }

    /// <summary>
    /// Returns wether or not the current state of the drag handler is animating.
    /// </summary>
    public bool GetIsAnimating()
    {
        return isAnimating;
    }

    /// <summary>
    /// Returns the animationId or null if not animating.
    /// </summary>
    public int? GetAnimationId()
    {
        if (!isAnimating) return null;

        return animationId;
    }

    /// <summary>
    /// returns wether or not the drag handler is user interactable.
    /// </summary>
    public bool GetUserInteractable()
    {
        // tempBypassUserInteraction is not part of this result.
        return userInteraction && (interactionEnabledEvaluation == null || interactionEnabledEvaluation.Invoke());
    }

    /// <summary>
    /// Returns the currentPosition computed by the drag handler, that is put in the OnPositionChanged event.
    /// </summary>
    public Vector3 GetAbsolutePosition()
    {
        return currentPosition;
    }

    /// <summary>
    /// Recomputes minDrag, minExpDrag, maxExpDrag, maxDrag, absoluteMinDrag and absoluteMaxDrag based on the list of key positions.
    /// If clampWhenNotEnabled is true, will ignore key positions that are not enabled when computing minDrag, minExpDrag, maxExpDrag and maxDrag.
    /// If the list of key positions has an item tagged as "countsForAbsolute", that item will be considered when computing absoluteMinDrag and absoluteMaxDrag.
    /// If this doesn't happen, absoluteMinDrag and absoluteMaxDrag keep their previous values.
    /// </summary>
    public void RecomputeMinAndMaxDrags(bool clampWhenNotEnabled)
    {
        List<float> allPositions = new List<float>();
        List<float> countsForAbsolutePositions = new List<float>();

        for (int i = 0; i < allKeyPositions.Length; i++)
        {
            // When clampWhenNotEnabled is false, every key position is used, as in configuration.
            // If no position qualifies, the drag limits keep their old values.
            if (!clampWhenNotEnabled || allKeyPositions[i].enabled)
            {
                allPositions.Add(allKeyPositions[i].dragPosition);
            }
            // Unlike configuration, the absolute limits here come only from entries marked
            // countsForAbsolute.
            if (allKeyPositions[i].countsForAbsolute)
            {
                countsForAbsolutePositions.Add(allKeyPositions[i].dragPosition);
            }
        }


        allPositions.Sort();

        if (allPositions.Count == 1)
        {
            minDrag = minExpDrag = maxDrag = maxExpDrag = allPositions[0];
        }
        else if (allPositions.Count == 2)
        {
            minDrag = minExpDrag = allPositions[0];
            maxDrag = maxExpDrag = allPositions[1];
        }
        else if (allPositions.Count > 2)
        {
            minDrag = allPositions[0];
            minExpDrag = allPositions[1];
            maxExpDrag = allPositions[allPositions.Count - 2];
            maxDrag = allPositions[allPositions.Count - 1];
        }

        countsForAbsolutePositions.Sort();

        // A single entry collapses the absolute range, and the absolute normalized getters then
        // return 0.5.
        if (countsForAbsolutePositions.Count == 1)
        {
            absoluteMinDrag = absoluteMaxDrag = countsForAbsolutePositions[0];
        }
        if (countsForAbsolutePositions.Count >= 2)
        {
            absoluteMinDrag = countsForAbsolutePositions[0];
            absoluteMaxDrag = countsForAbsolutePositions[countsForAbsolutePositions.Count - 1];
        }
    }

    /// <summary>
    /// Blocks new drags until it is cleared, and SetUserInteractable and Initialize also clear it.
    /// A drag already in progress continues.
    /// </summary>
    public void TempBypassUserInteraction(bool doNotInteract) {
        this.tempBypassUserInteraction = doNotInteract;
    }

}
