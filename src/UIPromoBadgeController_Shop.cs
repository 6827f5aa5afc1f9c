/*
 * Only hides the assigned default object when this component wakes.
 */
using UnityEngine;

public class UIPromoBadgeController_Shop : MonoBehaviour {

	public GameObject btDefault;
 
	void Awake () {
		btDefault.SetActive(false);
    }
}
