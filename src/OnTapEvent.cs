using UnityEngine;

public class OnTapEvent : MonoBehaviour
{
}
