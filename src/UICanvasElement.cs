/*
 * Ties the CanvasGroup's interactable and raycast-blocking flags to the component's enabled state,
 * turning both off in Awake before OnEnable turns them on.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class UICanvasElement : MonoBehaviour
{
	private CanvasGroup group;

	private void Awake()
	{
		group = gameObject.GetComponent<CanvasGroup>();
		group.interactable = false;
		group.blocksRaycasts = false;
	}

	private void OnEnable()
	{
		group.interactable = true;
		group.blocksRaycasts = true;
	}

	private void OnDisable()
	{
		group.interactable = false;
		group.blocksRaycasts = false;
	}
}
