/*
 * Every frame, rewrites only the x of the target's anchored position from the chosen anchor side,
 * keeping its y.
 */
using UnityEngine;

public class RectTransformPositionByDimension : MonoBehaviour {

	public enum AnchorSide {
		Left,
		Right
	}

	public float 	desiredOffsettedValueLeft;
	public float 	desiredOffsettedValueRight;
	public 	AnchorSide   anchorSide;
	public RectTransform 	rectTransform;
	


	private void Update(){
		if(anchorSide == AnchorSide.Left){
			rectTransform.anchoredPosition = new Vector2(-desiredOffsettedValueLeft,rectTransform.anchoredPosition.y);
		}
		else{
			// Example: right value 50 with a rect width of 200 gives x = -150.
			rectTransform.anchoredPosition = new Vector2(desiredOffsettedValueRight - rectTransform.rect.width, rectTransform.anchoredPosition.y);
		}
	}
}
