/*
 * Shows a localized header and a "current/max" counter. SetUp resets the current value to 0;
 * PlusOne stops at the maximum and MinusOne stops at 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPickerCounter : MonoBehaviour {

    [SerializeField] LocalizedText headerTf;
    [SerializeField] Text counterText;

    int maxAmount;
    int currentAmount;
        
    string colorLabel = "#FFFFFFFF";  //White
    string colorInfo = "#FFDF00FF";   //Yellow
    string sizeInfo = "32";           //Big Size

    public void SetUp(string headerString,int maxVal)
    {
        headerTf.text = LocalizationManager.Instance.GetLocaleString(headerString) + ":";
        currentAmount = 0;
        maxAmount = maxVal;

        UpdateUI();
    }

    public void PlusOne()
    {
        currentAmount++;
        if(currentAmount>maxAmount)
        {
            currentAmount = maxAmount;
        }

        UpdateUI();
    }

    public void MinusOne()
    {
        currentAmount--;
        if(currentAmount<0)
        {
            currentAmount = 0;
        }

        UpdateUI();
    }

    /// <summary>
    /// Unlike PlusOne and MinusOne, this sets the value without clamping.
    /// </summary>
    public void SetCurrentAmount(int val)
    {
        currentAmount = val;
        UpdateUI();
    }

    void UpdateUI()
    {
        // Example: 3 of 10 renders "3" in yellow and "10" in white, both at size 32, separated by
        // a slash.
        string textToShow = "<size=" + sizeInfo + "><color=" + colorInfo + ">" + currentAmount + "</color></size>";
        textToShow += "/<size=" +sizeInfo + "><color=" + colorLabel + ">" + maxAmount + "</color></size>";
        counterText.text = textToShow;
    }

}
