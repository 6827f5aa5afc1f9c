// A card of an opened bag: shown face down, turned by a tap to show the item and its quantity.
using UnityEngine;
using UnityEngine.UI;

public class EquipToken : MonoBehaviour
{
	public GameObject back;
	public GameObject front;
	public Text tfQuantity;
	public Text tfType;

	[HideInInspector]
	public bool ForceOpenTest;

	private bool opened;

	public void Setup(BagsProduct item)
	{
		opened = false;
		back.SetActive(true);
		front.SetActive(false);
		tfQuantity.text = "x" + item.quantity;
		tfType.text = item.type.ToString();
	}

	public void OnTokenClick()
	{
		if (opened || (!ForceOpenTest && !UIRoot.IsInputValid))
			return;

		opened = true;
		back.SetActive(false);
		front.SetActive(true);
		GameAudioManager.Instance.PlaySound("click", false);
	}
}
