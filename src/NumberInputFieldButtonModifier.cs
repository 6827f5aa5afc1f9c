/*
 * Button handlers that step the integer in refInputField up or down by one, leaving the text
 * unchanged when it does not parse or the step would pass maxValue or minValue.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class NumberInputFieldButtonModifier : MonoBehaviour 
{

	public InputField refInputField;
	public int maxValue;
	public int minValue;

	public void Signal_OnIncrementNumber() {
		int num;
		if(refInputField != null && int.TryParse(refInputField.text, out num)) {
			if(num + 1 <= maxValue) {
				refInputField.text = (num + 1).ToString();
			}
			return;
		}
	}

	public void Signal_OnDecrementNumber() {
		int num;
		if(refInputField != null && int.TryParse(refInputField.text, out num)) {
			if(num - 1 >= minValue) {
				refInputField.text = (num - 1).ToString();
			}
			return;
		}
	}
	
}
