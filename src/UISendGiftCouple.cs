using UnityEngine;

public class UISendGiftCouple : MonoBehaviour
{
    public UISendGiftItem SendGiftItem1;
    public UISendGiftItem SendGiftItem2;
}
