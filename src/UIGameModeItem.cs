/*
 * Holds a game-mode entry's label, description and badge references, and in Awake looks up the
 * Button on its child named "bt".
 */
using UnityEngine;
using UnityEngine.UI;

//--------------------------------------------------------------------------------------
// UIGameModeItem
//--------------------------------------------------------------------------------------
public class UIGameModeItem : MonoBehaviour
{
	public Text tfLabel;
	public Text tfDescr;
	public GameObject badge;
	public Text tfBadge;
	
	[HideInInspector]
	public Button button = null;
	
	public Color descrDisabledColor;

	//---------------------------------------------------------------------------------------
	public void SetInteractable(bool value)
	{
	}

	//---------------------------------------------------------------------------------------
	void Awake()
	{
		// transform.Find searches direct children by name, so the button object must sit directly
		// under this item.
		button = transform.Find("bt").GetComponent<Button>();
	}
}
