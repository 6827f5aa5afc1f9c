/*
 * A ScrollRect whose drags can be gated: canStartDrag decides whether a drag begins at all and
 * raises OnUserDrag first, while canContinueDrag decides whether drag and end-drag events reach
 * the base scrolling.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllableScrollRect : ScrollRect {

	public event System.EventHandler OnUserDrag;

	public bool canStartDrag = true;
	public bool canContinueDrag = true;
	
	public override void OnBeginDrag (UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (canStartDrag) {
			if (OnUserDrag != null) {
				OnUserDrag(this, null);
			}
			base.OnBeginDrag (eventData);
		}
	}
	
	public override void OnDrag (UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (canContinueDrag) {
			base.OnDrag (eventData);
		}
	}
	
	public override void OnEndDrag (UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (canContinueDrag) {
			base.OnEndDrag (eventData);
		}
	}
}
