/*
 * Turns a click or tap on this object's own collider into messages sent to Caller. A press whose
 * raycast hits this object arms the tap and may send FunctionDown. A later release sends Function
 * only if the pointer and the camera have barely moved since that press.
 */
using UnityEngine;

public class Click3DController : MonoBehaviour
{
	public Camera referenceCamera;

	public LayerMask mask;

	public GameObject Caller;

	public string Function;

	public string FunctionDown;

	public float maxDistance = 999f;

	public float tapTolerance = 20f;

	public float cameraTolerance = 2f;

	private bool isTapping;

	private Vector3 tappingPoint;

	private Vector3 tappingCameraPosition;

	private void Start()
	{
	}

	private void Update()
	{
		// The release counts only if the pointer stayed within tapTolerance screen pixels and the
		// camera moved less than cameraTolerance world units, so drags and camera pans are not
		// taken as taps.
		if (isTapping && Input.GetMouseButtonUp(0) && Vector3.Distance(tappingPoint, Input.mousePosition) < tapTolerance && Vector3.Distance(tappingCameraPosition, referenceCamera.transform.position) < cameraTolerance)
		{
			isTapping = false;
			Caller.SendMessage(Function);
		}
		else if (Input.GetMouseButtonDown(0) && referenceCamera != null)
		{
			Ray ray = referenceCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, maxDistance, mask))
			{
				GameObject gameObject = hitInfo.collider.gameObject;
				// The hit must be this very object; a collider on another object counts as a miss.
				if (gameObject != null && gameObject == base.gameObject)
				{
					isTapping = true;
					tappingPoint = Input.mousePosition;
					tappingCameraPosition = referenceCamera.transform.position;
					if (!string.IsNullOrEmpty(FunctionDown))
					{
						Caller.SendMessage(FunctionDown, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
}
