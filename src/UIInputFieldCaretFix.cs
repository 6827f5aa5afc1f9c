/*
 * After one frame, looks next to the input field for an object named after the field plus " Input
 * Caret" and deactivates it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIInputFieldCaretFix : UIBehaviour
{
	public UnityEngine.UI.InputField inputField;

	IEnumerator Start()
	{
		yield return null;

		// Falls back to an InputField on this same object.
		if(inputField == null) inputField = GetComponent<UnityEngine.UI.InputField>();

		if(inputField != null)
		{
			Transform t = inputField.transform.parent.Find(inputField.transform.name + " Input Caret");
			if(t != null)
			{
				t.gameObject.SetActive(false);
			}
		}
	}


}
