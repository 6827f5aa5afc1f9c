/*
 * Runs after movement each frame to keep a shadow flat: this object and the receiver face straight
 * down, and the receiver is snapped to its parent and then dropped onto the y = 0 plane.
 */
using UnityEngine;

public class ProjectedShadow : MonoBehaviour {

	public Transform receiver;

	void LateUpdate () {
		transform.rotation = Quaternion.Euler (90, 0, 0);

		receiver.rotation = Quaternion.Euler (90, 0, 0);
		receiver.localPosition = Vector3.zero;
		receiver.position = new Vector3 (receiver.position.x, 0, receiver.position.z);
	}
}
