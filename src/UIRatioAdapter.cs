/*
 * Component with an empty Awake, so attaching it has no runtime effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRatioAdapter : MonoBehaviour
{

    void Awake()
    {
    }
}
