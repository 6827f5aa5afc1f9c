/*
 * Shows stepOn[i] when value is at least i + 1, and stepOff[i] otherwise. For example, a value of
 * 2 over four steps lights the first two.
 */
using UnityEngine;

public class UIStepBar : MonoBehaviour {

    public GameObject[] stepOn;
    public GameObject[] stepOff;

    public void SetValue(int value)
    {
        int len = stepOn.Length;
        for(int i=0; i<len; i++)
        {
            stepOn[i].SetActive(value >= (i+1));
            stepOff[i].SetActive(value < (i+1));
        }
    }
}
