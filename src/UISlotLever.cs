/*
 * Lets the player pull a lever by dragging the pointer downward, with drag distance mapped onto
 * the lever animation's normalized time. The drag handlers record the start and current positions
 * and set one of three flags: dragging, resetting or completing. Each frame, Update eases the
 * clip's normalizedTime toward that state's target. Start zeroes the clip's speed so only this
 * script moves it. While isDragEnabled is false, the drag handlers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Description of UISlotLever.
/// </summary>
public class UISlotLever : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
#region MEMBERS
	public Animation leverAnim;
	public UIWheelPanel spinAndWinPopup;
	
	private bool isDragging;
	private bool isResetting;
	private bool isCompleting;
	
	private Vector2 startDragPos;
	private Vector2 dragPos;
#endregion

#region PROPERTIES
#endregion

#region ACCESSORS
#endregion

#region METHODS
	private bool isDragEnabled = true;
	
	/// <summary>
	/// Gives the downward travel in pixels, scaled to a 960-pixel-high reference screen, divided by
	/// 200 and clamped to 0..1. For example, a 100 px drag on a 480-high screen gives 100*0.5/200 =
	/// 0.25. Update's drag target uses the same formula without the screen scale.
	/// </summary>
	private float GetDragAmount() {
		float canvasScaleFactor = Screen.height / 960.0f;
		return (Mathf.Clamp01((startDragPos.y - dragPos.y) * canvasScaleFactor / 200f));
	}
	
	public void OnBeginDrag(PointerEventData eventData) {
		if (!isDragEnabled) {
			return;
		}
		
		isDragging 		= true;
		isResetting 	= false;
		isCompleting 	= false;
		startDragPos 	= eventData.position;
		dragPos 		= startDragPos;
	}
	
	public void OnDrag(PointerEventData eventData) {
		if (!isDragEnabled) {
			return;
		}
		
		dragPos = eventData.position;
		// The clip has speed 0 from Start, so playing it leaves its position entirely to Update.
		leverAnim.Play();
	}
	
	public void OnEndDrag(PointerEventData eventData) {
		if (!isDragEnabled) {
			return;
		}
		
		isDragging = false;
		var dragAmount = GetDragAmount();
		// Releasing below three quarters of full travel springs the lever back; anything else
		// completes the pull. For example, 0.5 resets and 0.8 completes.
		isResetting = dragAmount < 0.75f;
		isCompleting = !isResetting;
	}
	
	private void Start () {
		leverAnim[leverAnim.clip.name].speed = 0f;
	}
	
	// Update is called once per frame
	private void Update () {
		float targetNormalizedTime = -1;
		float speed = 0;
		
		if (isDragging) {
			float dragAmount = Mathf.Clamp01((startDragPos.y - dragPos.y) / 200f);
			speed = 9f;
			targetNormalizedTime = dragAmount;
		} else if (isResetting) {
			speed = 9f;
			targetNormalizedTime = 0;
		} else if (isCompleting) {
			speed = 9f;
			targetNormalizedTime = 1;
		}
		
		if (isDragging || isResetting || isCompleting) {
			// Exponential ease: each frame closes deltaTime*9 of the remaining gap to the target,
			// about 15% per frame at 60 fps.
			leverAnim[leverAnim.clip.name].normalizedTime = leverAnim[leverAnim.clip.name].normalizedTime + (targetNormalizedTime - leverAnim[leverAnim.clip.name].normalizedTime) * TimeManager.deltaTime * speed;
			if (isResetting){
				// The ease never reaches its target exactly, so a 0.01 margin ends the state and
				// snaps the clip to the end value.
				if (leverAnim[leverAnim.clip.name].normalizedTime < 0.01f) {
					isResetting = false;
					leverAnim[leverAnim.clip.name].normalizedTime = 0;
				}
			} else if (isCompleting){
				if (leverAnim[leverAnim.clip.name].normalizedTime > 0.99f) {
					isCompleting = false;
					leverAnim[leverAnim.clip.name].normalizedTime = 1;
				}
			}
		}
	}
#endregion

#region EVENT_HANDLERS
#endregion

#region COROUTINES
#endregion
}
