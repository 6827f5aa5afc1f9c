// A loading popup; the server connection keeps a reference to it.
using UnityEngine;

public class UILoadingPopup : MonoBehaviour
{
}
