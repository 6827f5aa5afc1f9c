/*
 * Turns touch-screen input into short goalkeeper swipes. Update filters the touches, and only
 * finger 0 can start a swipe; startTouch, updateTouch and endTouch then record the start, the
 * longest distance moved and the end. A swipe ends either when the finger lifts or once it has
 * lasted kTouchMaxDuration. Subscribers hear Exec while it runs and End when it finishes, and
 * GameplayManager gets OnStartTouch and OnEndTouch. A TrailRenderer follows the finger, positioned
 * through the camera that is its parent, and fades out after a swipe.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Soccer.Player;

namespace Soccer.Goalkeeper
{
	[AddComponentMenu("Soccer/Goalkeeper/GoalkeeperInputs")]
	public class GoalkeeperInputs : MonoBehaviour
	{
		public struct TouchData
		{
			public Vector2 startPostion;
			public Vector2 endPosition;
			public float duration;
			public float length;
		}

		public enum TouchState
		{
			Start,
			Exec,
			End
		}

		/// <summary>
		/// The isGood argument is passed true on every call in this class.
		/// </summary>
		public delegate void OnTouch(TouchState state,bool isGood);
		private event OnTouch touchHandler;

		/// <summary>
		/// In seconds of real time: once a swipe has lasted this long it is ended automatically,
		/// even while the finger stays down.
		/// </summary>
		private const float	kTouchMaxDuration = 0.08f;
		bool startedSwipe = false;

		public TrailRenderer touchTrail;

		public bool inputsEnabled = false;

		public bool showTrail = true;

		public TouchData lastTouch{ get; private set; }

		/// <summary>
		/// Every subscription is also recorded in delegates so that RemoveAllEvents can unsubscribe
		/// each handler without the subscribers' help.
		/// </summary>
		public event OnTouch touchEvent
		{
			add
			{
				touchHandler+=value;
				delegates.Add( value );
			}
			remove
			{
				touchHandler-=value;
				delegates.Remove(value);
			}
		}

		Vector2 lastTouchStart;
		Vector2 lastTouchEnd;
		float	lastTouchLength;
		float	touchStartTime;

		Camera	trailCam;

		private List<OnTouch> delegates = new List<OnTouch>();

		/// <summary>
		/// The fingerId of the touch being tracked, or -1 when none is tracked; a new swipe can
		/// start only while this is -1.
		/// </summary>
		int lastTouchId = -1;

		public void RemoveAllEvents()
		{
			foreach(var handler in delegates)
			{
				touchHandler -= handler;
			}
			delegates.Clear();
		}

		/// <summary>
		/// Cancels any trail fade, hides the trail and drops the tracked finger, but leaves
		/// startedSwipe and the enable flag unchanged.
		/// </summary>
		public void ResetInputs(){
			StopAllCoroutines ();
			touchTrail.time = 0f;
			lastTouchId = -1;
		}

		public void EnableInputs()
		{
			inputsEnabled = true;
			startedSwipe = false;
		}

		public void DisableInputs()
		{
			inputsEnabled = false;
			startedSwipe = false;
			lastTouchId = -1;
		}

		/// <summary>
		/// Records the start point and time and resets the length. When inputs are enabled the
		/// swipe starts at once; otherwise updateTouch can start it later.
		/// </summary>
		bool startTouch( Vector2 position ){
			lastTouchStart = position;
			touchStartTime = Time.realtimeSinceStartup;
			lastTouchLength = 0f;

			if (inputsEnabled) {
				startedSwipe = true;
			}

			if (showTrail) {
				// Stops a running fade so it cannot shrink the trail time set just below.
				StopAllCoroutines ();
				touchTrail.transform.position = trailCam.ScreenToWorldPoint ( new Vector3 (position.x, position.y, 0.3f) );
				touchTrail.time = 5f;
			}

			return true;
		}

		void updateTouch( Vector2 position ){

			float touchTime = Time.realtimeSinceStartup;

			// The offset is converted with InputUtils.screenToUnits, so the 0.1 and 0.01
			// thresholds are in those units rather than pixels.
			Vector2 movement = (position - lastTouchStart) * InputUtils.screenToUnits;
			lastTouchLength = Mathf.Max ( movement.magnitude, lastTouchLength );

			// A finger that went down while inputs were disabled starts a swipe once inputs are
			// enabled and it moves more than 0.1. The start point and start time are reset to that
			// moment, so the time limit counts from there.
			if ( !startedSwipe && inputsEnabled && movement.magnitude > 0.1f ) {
				startedSwipe = true;
				lastTouchStart = position;
				touchStartTime = Time.realtimeSinceStartup;
				lastTouchLength = 0f;
			}

			if (startedSwipe) {
				if (showTrail) {
					touchTrail.transform.position = trailCam.ScreenToWorldPoint (new Vector3 (position.x, position.y, 0.33f)); // 0.33
				}
				float duration = touchTime - touchStartTime;
				// Example: a swipe started at t=10.00 and updated at t=10.09 has a duration of
				// 0.09, which is at least 0.08, so it ends here. Resetting lastTouchId makes the
				// remaining events from that finger ignored.
				if (duration >= kTouchMaxDuration) {
					endTouch (position);
					lastTouchId = -1;
				}

				// Exec is still raised on the update that ended the swipe, after End.
				if ( touchHandler != null ){
					touchHandler( TouchState.Exec , true );
				}
			}

		}

		/// <summary>
		/// Does nothing while inputs are disabled. A drag that peaked below 0.01 units is treated
		/// as a tap: the trail is hidden and the manager is told the touch failed, and subscribers
		/// get no End event.
		/// </summary>
		void endTouch( Vector2 position ){

			if (!inputsEnabled) {
				return;
			}

			startedSwipe = false;

			lastTouchEnd = position;

			if (lastTouchLength < 0.01f) { 
					touchTrail.time = 0f;
					Manager<GameplayManager>.Get().OnEndTouch( false );
					return; 
			}

			if (showTrail) {
				StartCoroutine ( DisableTrail() );
			}

			// duration is measured up to this call, so it can slightly exceed kTouchMaxDuration
			// when the swipe was ended by the time limit.
			lastTouch = new TouchData() { 
				startPostion = lastTouchStart,
				endPosition = lastTouchEnd,
				duration = Time.realtimeSinceStartup - touchStartTime, 
				length = lastTouchLength 
			};

			if (touchHandler != null) {
				touchHandler(TouchState.End, true );
			}

			if(Manager<GameplayManager>.Get().gameStarted)
			{
				Manager<GameplayManager>.Get().OnEndTouch( true );
			}
		}

		/// <summary>
		/// Shrinks the trail time by a frame-rate dependent lerp. At 60 fps a time of 5 loses about
		/// 8% per frame, and once it is 0.01 or less it is set to 0.
		/// </summary>
		private IEnumerator DisableTrail(){
			var time = touchTrail.time;
			while (time > 0.01f) {
				yield return null;
				time = Mathf.Lerp (time, 0, Time.deltaTime * 4.8f);
				touchTrail.time = time;
			}
			touchTrail.time = 0;
		}

		// Use this for initialization
		void Awake () {
			// The trail's parent transform must carry the Camera used to place the trail from
			// screen positions.
			trailCam = touchTrail.transform.parent.GetComponent<Camera>();

			touchTrail.time = 0f;
		}
		
		// Update is called once per frame
		void Update () {

			// No touches are processed while the in-game countdown runs or while a front popup is
			// open.
			if (UIRoot.Instance != null) {
					if (UIRoot.Instance.IngamePage.IsCountdownActive ()
					    || UIManager.Instance.FrontPopup != null 
					) {
							return;
					}
			}

			foreach ( var touch in Input.touches ){
				// Only finger ids 0 to 3 are considered; the others are skipped.
				if ( touch.fingerId < 0 || touch.fingerId >= 4 ){
					continue;
				}

				switch( touch.phase ){
				case TouchPhase.Began:
					// A swipe can start only with the first finger, only when no touch is being
					// tracked, and only outside UI elements.
					if ( lastTouchId == -1 && touch.fingerId == 0 && !GameUtils.IsPointerOverUIObject( touch.position ) ) {
							if (startTouch (touch.position)) {
									lastTouchId = touch.fingerId;
									Manager<GameplayManager>.Get ().OnStartTouch ();
							}
					}
					break;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					if( touch.fingerId == lastTouchId )
					{
							updateTouch (touch.position);
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					if( touch.fingerId == lastTouchId )
					{
						// The final update can itself end the swipe and reset lastTouchId, so the
						// check below keeps endTouch from running twice for one swipe.
						updateTouch( touch.position );
						if( lastTouchId > -1)
						{
							endTouch( touch.position );
							lastTouchId = -1;
						}
					}
					break;
				}
			}
			
		}
	}
}
