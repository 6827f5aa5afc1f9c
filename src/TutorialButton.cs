/*
 * Button that gates clicks on the tutorial and connection state inherited from TutorialItem: the
 * button's original click handlers run only when the item allows it.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class TutorialButton : TutorialItem
{
    private Button myButton;
    private Button.ButtonClickedEvent clickFoward;

    public void Awake()
    {
        base.Awake();
        myButton = GetComponent<Button>();
        
        // The inspector-assigned handlers are set aside, and onClick is replaced with a fresh
        // event that holds only OnClick, so nothing fires without passing the checks below.
        clickFoward = myButton.onClick;

        myButton.onClick = new Button.ButtonClickedEvent();
        myButton.onClick.AddListener(OnClick);
    }

    private void OnDestory()
    {
        base.OnDestroy();
    }
    
    private void OnClick()
    {
        // Locked items absorb the click, and the locked_feedback animation plays only when online.
        // forcedActiveOffline passes the click through offline for an unusable item, unless this
        // first branch has already caught it.
        if ((!usable && lockGfxActive) || (!IsConnected && lockedOffline))
        {
            if (myAnimator != null)
            {
                if (IsConnected)
                {
                    myAnimator.Play("locked_feedback");
                }
            }
        } else if (usable || (!IsConnected && forcedActiveOffline))
        {
            clickFoward.Invoke();
        }
    }
}
