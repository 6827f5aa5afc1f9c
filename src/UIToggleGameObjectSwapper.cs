/*
 * Toggles between showing onGo and offGo, and reports each click's new state through
 * OnToggleSignal.
 */
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Core;

public class UIToggleGameObjectSwapper : MonoBehaviour {

    public GameObject onGo;
    public GameObject offGo;

    public Signal OnToggleSignal = Signal.Create<bool>();

    bool isOn = false;
    public bool IsOn
    {
        get{ return isOn; }
        // Setting IsOn directly swaps the objects without firing the signal.
        set
        {
            isOn = value;
            onGo.SetActive(isOn);
            offGo.SetActive(!isOn);
        }
    }

    Button button;

    public void OnToggleClick()
    {
        IsOn = !IsOn;
        // The signal receives the state after the flip.
        OnToggleSignal.Invoke(isOn);
    }

}
