/*
 * Turns a single-finger swipe on the lower part of the screen into a gesture summary for gameplay.
 * Update polls Unity touches and drives startTouch, updateTouch and endTouch for the finger it
 * claims, tracked through lastTouchId. Each stage reports to GameplayManager and to subscribers of
 * touchEvent. updateTouch collects up to 64 speed samples after a short ignore window. endTouch
 * averages those samples into lastTouch, or derives the result from the start and end points alone
 * when none were taken, and a LineRenderer or TrailRenderer chosen by useLineRederer draws the
 * swipe and then fades out through coroutines.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Soccer.Player
{
    [AddComponentMenu("Soccer/Player/PlayerInputs")]
    public class PlayerInputs : MonoBehaviour
    {
        // Variables

        public bool useLineRederer;
        /// <summary>
        /// The Camera used for every screen-to-world conversion is read in Awake from this trail's
        /// parent transform, so that parent must carry one.
        /// </summary>
        public TrailRenderer touchTrail;
        public LineRenderer touchLine;
        public bool isTouching = false;
        /// <summary>
        /// While false, Update ignores all touches; EnableInputs and DisableInputs toggle it.
        /// </summary>
        public bool inputsEnabled = false;

        /// <summary>
        /// While true, Update returns before reading any touch.
        /// </summary>
        public bool isTouchingUI = false;

        /// <summary>
        /// Start is sent once when a touch is accepted, Exec on each update, and End once when the
        /// touch finishes.
        /// </summary>
        public enum TouchState
        {
            Start,
            Exec,
            End
        }

        // Delegates

        public delegate void OnTouch(TouchState state, bool isGood);
        /// <summary>
        /// Holds every handler added through touchEvent so RemoveAllEvents can detach them without
        /// outside references.
        /// </summary>
        private List<OnTouch> delegates = new List<OnTouch>();

        private event OnTouch touchHandler;
        public event OnTouch touchEvent
        {
            // Adding registers the handler on the private event and in the list; removing undoes
            // both.
            add
            {
                touchHandler += value;
                delegates.Add(value);
            }

            remove
            {
                touchHandler -= value;
                delegates.Remove(value);
            }
        }

        // Touch data

        public struct TouchData
        {
            public Vector2 startPostion;
            public Vector2 endPosition;
            public float duration;
            public float length;
            public float speed;
            /// <summary>
            /// Sideways bend of the swipe, averaged per sample and scaled by
            /// Soccer.lateralInputPower; zero when the touch produced no samples.
            /// </summary>
            public float lateralInput;
        }

        /// <summary>
        /// Once 64 samples are stored, further moves are not sampled but still update the length
        /// and the drawn line.
        /// </summary>
        private const int kMaxSamples = 64;
        /// <summary>
        /// During the first 0.03 s of a touch no samples are taken.
        /// </summary>
        private const float kIgnoreTouchAtBeginTime = 0.03f;
        /// <summary>
        /// Update ends a touch that has moved once this much time has passed since movement began.
        /// </summary>
        private const float kTouchMaxDuration = 0.75f;

        private Vector2 lastTouchStart;
        private Vector2 lastTouchEnd;
        private float lastTouchLength;

        /// <summary>
        /// Reset when the first movement is detected, so durations count from movement rather than
        /// from finger down.
        /// </summary>
        private float touchStartTime;
        private float touchEndTime;

        private Vector2 prevTouchPos;
        private float prevTouchTimestamp;

        /// <summary>
        /// Counts down by each update's dt; sampling starts when it reaches zero.
        /// </summary>
        private float touchIgnoreTimer;

        private struct TouchSample
        {
            public float speed;
            /// <summary>
            /// Filled with the offset from the touch start point, not a per-step delta.
            /// </summary>
            public Vector2 absDelta;
            public Vector2 dx;
            public float dt;
            public Vector2 pos;
        };

        private int samplesCount;
        private TouchSample[] touchSamples = new TouchSample[kMaxSamples];

        private bool hasMoved;

        /// <summary>
        /// speedMean accumulates the sum of sample speeds; endTouch divides it by samplesCount, or
        /// replaces it with length over duration when there are no samples.
        /// </summary>
        private float speedMean;
        private float speedStdDeriv;
        private float speedMax;

        public TouchData lastTouch { get; private set; }

        /// <summary>
        /// -1 means no finger is being tracked.
        /// </summary>
        private int lastTouchId = -1;

        private Camera trailCam;

        /// <summary>
        /// Reapplied at each touch start, since DisableLine fades the line's colors.
        /// </summary>
        Color lineColor = new Color(1, 1, 1, 0.8f);

        public bool showTrail = true;

        /// <summary>
        /// Rejects touches starting above 60% of screen height (Unity screen y grows upward), e.g.
        /// on a 1920-pixel-high screen y 1200 exceeds 1152 and is refused. Otherwise it resets all
        /// per-touch state and places the first drawn point; the return value tells Update whether
        /// to claim the finger.
        /// </summary>
        private bool startTouch(Vector2 position)
        {
            if (position.y > Screen.height * 0.6f)
            {
                return false;
            }

            isTouching = true;

            lastTouchStart = position;
            prevTouchPos = lastTouchStart;

            prevTouchTimestamp = touchStartTime = Time.realtimeSinceStartup;

            lastTouchLength = 0;
            hasMoved = false;

            speedMean = speedStdDeriv = speedMax = 0;

            touchIgnoreTimer = kIgnoreTouchAtBeginTime;

            samplesCount = 0;

            if (showTrail)
            {
                // Stops a fade left from the previous touch that would otherwise clear or shorten
                // the new drawing mid-swipe.
                StopAllCoroutines();

                if (useLineRederer)
                {
                    touchLine.startColor = lineColor;
                    touchLine.endColor = lineColor;
                    touchLine.positionCount = 1;
                    // The z of 0.33 is the distance in front of trailCam at which
                    // ScreenToWorldPoint places the point.
                    touchLine.SetPosition(0, trailCam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0.33f)));
                }
                else
                {
                    touchTrail.transform.position = trailCam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0.33f));
                    // A 5 s trail lifetime keeps the whole swipe visible until DisableTrail
                    // shrinks it.
                    touchTrail.time = 5f;
                }
            }

            return true;
        }

        private void updateTouch(Vector2 position)
        {
            float touchTimestamp = Time.realtimeSinceStartup;

            float dt = touchTimestamp - prevTouchTimestamp;

            // Offset from the touch start, used for movement detection, stored samples and the
            // length.
            Vector2 touchDelta = (position - lastTouchStart) * InputUtils.screenToUnits;

            touchIgnoreTimer -= dt;

            if (touchIgnoreTimer <= 0 && samplesCount < kMaxSamples)
            {
                Vector2 dx = (position - prevTouchPos) * InputUtils.screenToUnits;
                // Keeps horizontal motion in either direction but drops downward motion: dx
                // (-0.02, -0.01) becomes (0.02, 0), so speed counts only sideways and upward
                // movement.
                Vector2 absDx = new Vector2(Mathf.Abs(dx.x), Mathf.Max(0, dx.y));

                float dp = absDx.magnitude;
                float speed = dp / dt;

                if (!hasMoved)
                {
                    // The first time the offset exceeds 0.0005 units the touch counts as moved and
                    // its clock restarts.
                    if (touchDelta.magnitude > 0.0005f)
                    {
                        hasMoved = true;
                        touchStartTime = Time.realtimeSinceStartup;
                    }
                }

                // Only frames faster than 0.95 units per second after movement become samples;
                // slower frames still update length and drawing.
                if (speed > 0.95f && hasMoved)
                {
                    speedMean += speed;
                    speedStdDeriv += (speed * speed);
                    speedMax = Mathf.Max(speedMax, speed);

                    touchSamples[samplesCount++] = new TouchSample()
                    {
                        speed = speed,
                        absDelta = touchDelta,
                        dx = dx,
                        dt = dt,
                        pos = position
                    };
                }
            }

            // The furthest distance reached from the start, so pulling back never shrinks it.
            lastTouchLength = Mathf.Max(touchDelta.magnitude, lastTouchLength);

            if (showTrail)
            {
                if (useLineRederer)
                {
                    // Index 0 is the start point; the last index is overwritten with the current
                    // position until another sample is taken.
                    touchLine.positionCount = samplesCount + 1;
                    touchLine.SetPosition(samplesCount, trailCam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0.33f)));
                }
                else
                {
                    touchTrail.transform.position = trailCam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0.33f));
                }
            }

            prevTouchPos = position;
            prevTouchTimestamp = touchTimestamp;

            // Reported as good once at least one sample exists and the touch has reached 0.08
            // units from its start.
            Manager<GameplayManager>.Get().OnExecTouch(samplesCount > 0 && lastTouchLength > 0.08f);

            if (touchHandler != null)
            {
                touchHandler(TouchState.Exec, samplesCount > 0 && lastTouchLength > 0.08f);
            }
        }

        /// <summary>
        /// Has three outcomes: no samples (a result from the endpoints alone, or a failed tap),
        /// samples but too short (failed), or an averaged result from the samples.
        /// </summary>
        public void endTouch(Vector2 position)
        {
            isTouching = false;

            if (showTrail)
            {
                if (useLineRederer)
                {
                    touchLine.positionCount = samplesCount + 2;
                    touchLine.SetPosition(samplesCount + 1, trailCam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0.33f)));

                    StartCoroutine(DisableLine());
                }
                else
                {
                    touchTrail.transform.position = trailCam.ScreenToWorldPoint(new Vector3(position.x, position.y, 0.33f));

                    StartCoroutine(DisableTrail());
                }

            }

            lastTouchEnd = position;

            float touchDuration = 0;
            if (samplesCount == 0)
            {
                if (lastTouchStart != lastTouchEnd)
                {
                    touchDuration = Time.realtimeSinceStartup - touchStartTime;

                    var delta = lastTouchEnd - lastTouchStart;
                    // Lerp weight is delta.sqrMagnitude*0.0035*screenToUnits clamped to 0..1, and
                    // (1 - weight)*delta is added to the end point: with weight 0.25 the end moves
                    // 0.75*delta further, short swipes nearly double, and long ones stay
                    // unchanged.
                    lastTouchEnd = lastTouchEnd + Vector2.Lerp(delta, Vector3.zero, delta.sqrMagnitude * 35.0f * 0.0001f * InputUtils.screenToUnits);

                    if(useLineRederer)
                        touchLine.SetPosition(0, trailCam.ScreenToWorldPoint(new Vector3(lastTouchStart.x, lastTouchStart.y, 0.33f)));

                    Vector2 touchDelta = (lastTouchEnd - lastTouchStart) * InputUtils.screenToUnits;
                    // Same clamping as in updateTouch: downward motion does not add to the length.
                    Vector2 absDelta = new Vector2(Mathf.Abs(touchDelta.x), Mathf.Max(0, touchDelta.y));
                    lastTouchLength = absDelta.magnitude;

                    // Speed here is length over the time since touchStartTime.
                    speedMean = lastTouchLength / touchDuration;

                    lastTouch = new TouchData()
                    {
                        startPostion = lastTouchStart,
                        endPosition = lastTouchEnd,
                        duration = touchDuration,
                        length = lastTouchLength,
                        speed = speedMean,
                        lateralInput = 0
                    };

                    touchLine.SetPosition(samplesCount + 1, trailCam.ScreenToWorldPoint(new Vector3(lastTouchEnd.x, lastTouchEnd.y, 0.33f)));

                    Manager<GameplayManager>.Get().OnEndTouch(lastTouchLength > 0.08f);

                    if (touchHandler != null)
                    {
                        touchHandler(TouchState.End, lastTouchLength > 0.08f);
                    }
                }

                else
                {
                    // Start and end coincide, so the touch is treated as a tap and reported as not
                    // good.
                    Manager<GameplayManager>.Get().OnEndTouch(false);

                    if (touchHandler != null)
                    {
                        touchHandler(TouchState.End, false);
                    }
                }

                return;
            }

            if (Manager<GameplayManager>.Get().GetStateData().gameType == GameplayManager.GameType.PenaltyKicks)
            {
            }

            // Sampled but never reached 0.08 units from the start; samples are dropped and the
            // touch fails.
            if (lastTouchLength < 0.08f)
            {
                samplesCount = 0;

                Manager<GameplayManager>.Get().OnEndTouch(false);

                if (touchHandler != null)
                {
                    touchHandler(TouchState.End, false);
                }

                return;
            }

            // Direction of the whole swipe, against which each sample's offset is measured.
            Vector2 touchDirection = (lastTouchEnd - lastTouchStart).normalized;

            float lateralInput = 0;
            float sampleTime = 0;

            for (int i = 0; i < samplesCount; ++i)
            {
                TouchSample sample = touchSamples[i];
                // 2D cross product of the swipe direction and the sample's offset; its sign shows
                // which side of the straight line the path lies on. Direction (0, 1) and offset
                // (0.1, 0.5) give 0*0.5 - 0.1*1 = -0.1.
                lateralInput += touchDirection.x * sample.absDelta.y - (sample.absDelta.x * touchDirection.y);
                sampleTime += sample.dt;
                touchDuration += sample.speed < kIgnoreTouchAtBeginTime ? 0 : sample.dt;
            }

            lateralInput = lateralInput * Soccer.lateralInputPower;

            // samplesCount is at least one here, so both averages divide by a positive count.
            lastTouch = new TouchData()
            {
                startPostion = lastTouchStart,
                endPosition = lastTouchEnd,
                duration = touchDuration,
                length = lastTouchLength,
                speed = speedMean / samplesCount,
                lateralInput = lateralInput / samplesCount
            };

            Manager<GameplayManager>.Get().OnEndTouch(true);

            if (touchHandler != null)
            {
                touchHandler(TouchState.End, true);
            }
        }

        /// <summary>
        /// Detaches each handler added through touchEvent and empties the list.
        /// </summary>
        public void RemoveAllEvents()
        {
            foreach (OnTouch o in delegates)
            {
                touchHandler -= o;
            }

            delegates.Clear();
        }

        /// <summary>
        /// Stops any fade and hides the trail and line at once, and forgets the tracked finger.
        /// </summary>
        public void ResetInputs()
        {
            StopAllCoroutines();

            touchTrail.time = 0;
            lastTouchId = -1;

            touchLine.positionCount = 0;
        }

        public void EnableInputs()
        {
            inputsEnabled = true;
        }

        /// <summary>
        /// The line fades through DisableLine instead of vanishing.
        /// </summary>
        public void DisableInputs()
        {
            inputsEnabled = false;
            lastTouchId = -1;

            StartCoroutine(DisableLine());
        }

        /// <summary>
        /// Mean of the sample speeds stored so far for the current touch.
        /// </summary>
        public float GetCurrentTouchSpeed()
        {
            return speedMean / samplesCount;
        }

        public float GetCurrentTouchLength()
        {
            return lastTouchLength;
        }

        /// <summary>
        /// Each frame the trail lifetime moves 7*deltaTime of the way to zero (about 11.7% at 60
        /// fps) until below 0.01, then snaps to zero.
        /// </summary>
        private IEnumerator DisableTrail()
        {
            float t = touchTrail.time;

            while (t > 0.01f)
            {
                yield return null;

                t = Mathf.Lerp(t, 0, 7 * Time.deltaTime);

                touchTrail.time = t;
            }

            touchTrail.time = 0;
        }

        /// <summary>
        /// Waits 0.4 s of TimeManager time, fades the line colors toward clear for 0.2 s, then
        /// removes all points.
        /// </summary>
        public IEnumerator DisableLine()
        {
            float t = 0.4f;

            while (t > 0)
            {
                yield return null;

                t -= TimeManager.deltaTime;
            }

            t = 0.2f;
            while (t > 0)
            {
                yield return null;

                Color color = Color.Lerp(lineColor, Color.clear, (0.4f - t) / 0.4f);
                touchLine.SetColors(color, color);

                t -= TimeManager.deltaTime;
            }

            touchLine.positionCount = 0;
        }

        /// <summary>
        /// Enables only the renderer chosen by useLineRederer and starts with an empty trail.
        /// </summary>
        void Awake()
        {
            trailCam = touchTrail.transform.parent.GetComponent<Camera>();

            touchTrail.enabled = !useLineRederer;
            touchLine.enabled = useLineRederer;

            touchTrail.time = 0;
        }

        void Update()
        {
            if (!inputsEnabled || isTouchingUI)
            {
                return;
            }

            // Touches are also ignored during the in-game countdown or while a front popup is
            // shown.
            if (UIRoot.Instance != null)
            {
                if (UIRoot.Instance.IngamePage.IsCountdownActive() || UIManager.Instance.FrontPopup != null)
                {
                    return;
                }
            }

            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);

                // Only finger ids 0 to 3 are considered.
                if (touch.fingerId < 0 || touch.fingerId >= 4)
                {
                    continue;
                }

                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        //check if already touching
                        if (lastTouchId == -1 && touch.fingerId == 0)
                        {
                            if (!GameUtils.IsPointerOverUIObject(touch.position))
                            {
                                if (startTouch(touch.position))
                                {
                                    lastTouchId = touch.fingerId;

                                    if (touchHandler != null)
                                    {
                                        touchHandler(TouchState.Start, true);
                                    }

                                    Manager<GameplayManager>.Get().OnStartTouch();
                                }
                            }
                        }

                        break;
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:

                        if (touch.fingerId == lastTouchId)
                        {
                            if ((Vector2)Input.mousePosition != prevTouchPos)
                                updateTouch(touch.position);

                            // Ends the touch automatically once it has moved and reached
                            // kTouchMaxDuration, even while the finger stays down.
                            float touchDuration = Time.realtimeSinceStartup - touchStartTime;
                            if (touchDuration >= kTouchMaxDuration && hasMoved)
                            {
                                endTouch(touch.position);

                                lastTouchId = -1;
                            }
                        }
                        break;
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:

                        // lastTouchId is reset after endTouch so the next Began can start a new
                        // touch.
                        if (touch.fingerId == lastTouchId && lastTouchId != -1)
                        {
                            endTouch(touch.position);

                            lastTouchId = -1;
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
