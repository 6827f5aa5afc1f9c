/*
 * Only hides the badge; UpdateBadgeState always deactivates it.
 */
using UnityEngine;

public class UICustomizeButton : MonoBehaviour
{
	public GameObject badge;

	public void UpdateBadgeState()
	{
		badge.SetActive(false);
	}

}
