using UnityEngine;

public class UIRotator : MonoBehaviour {
	public RectTransform transToRotate;
	public float rotationSpeed;

	// Update is called once per frame
	void Update () {
		if(transToRotate != null)
		{
			// The negated forward axis makes positive speed turn clockwise, in degrees per second
			// independent of frame rate.
			transToRotate.Rotate(-Vector3.forward, rotationSpeed * Time.deltaTime);
		}
	}
}
