// A row of the send-gifts list: two friends, each with a check to send them a gift.
using UnityEngine;

public class UISendGiftCouple : MonoBehaviour
{
	public UISendGiftItem SendGiftItem1;
	public UISendGiftItem SendGiftItem2;
}
